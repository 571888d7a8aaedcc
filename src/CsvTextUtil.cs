/*
 * Converts between a JSON array of flat records and a typed CSV text. The text has a type row
 * (Number, String or Bool per column), a name row, then one row per record; the first record's
 * keys and value kinds decide both header rows. CsvTextToCsvObject reads the same layout back into
 * an array of objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class CsvTextUtil{

    /// <summary>
    /// Needs an array of at least two records, else it logs and returns an empty string. For
    /// [{"id":1,"name":"a"}, ...] the text begins "Number,String", then "id,name", then "1,a".
    /// </summary>
    public static string CsvObjectToCsvText( JSONObject csvObject ) {

        if ( !csvObject.IsArray ) {
            Debug.Log( "csvObject is not a arrray");
            return string.Empty;
        }

        if ( csvObject.list.Count < 2 ) {
            Debug.Log( "csvObject has no header");
            return string.Empty;
        }

        string csvText = string.Empty;
        string lineText = string.Empty;

        // type
        lineText = string.Empty;
        for( int i = 0; i < csvObject.list[0].keys.Count ; ++i ) {
            string typeName = string.Empty;
            // A value of any other kind gets an empty type name, which CsvTextToCsvObject rejects
            // as unsupported.
            if ( csvObject.list[0].list[i].IsNumber ) {            
                typeName = "Number";
            }
            else if ( csvObject.list[0].list[i].IsString ) {
                typeName = "String";
            }
            else if ( csvObject.list[0].list[i].IsBool ) {
                typeName = "Bool";
            }

            if ( lineText != string.Empty ) {
                lineText += ",";
            }
            lineText += typeName;
        }

        csvText += lineText + "\n";

        // name
        lineText = string.Empty;
        for( int i = 0; i < csvObject.list[0].keys.Count ; ++i ) {
            string keyName = csvObject.list[0].keys[i];

            if ( lineText != string.Empty ) {
                lineText += ",";
            }
            lineText += keyName;
        }

        csvText += lineText + "\n";

        // data
        lineText = string.Empty;
        // Data rows start at the first record, the same one the header rows came from. Each row
        // follows that record's own value order, and no quoting is added, so a string containing a
        // comma splits into two cells on reading.
        for( int i = 0; i < csvObject.list.Count ; ++i ) {
            lineText = string.Empty;

            for( int j = 0; j < csvObject.list[i].Count ; ++j ) {
                JSONObject jsonObject = csvObject.list[i].list[j];

                if ( lineText != string.Empty ) {
                    lineText += ",";
                }

                string text = string.Empty;
                if ( jsonObject.IsString ) {
                    // Strings are written as raw text without quotes; other values use their
                    // printed JSON form.
                    text = jsonObject.str;
                }
                else {
                    text = jsonObject.print( false );
                }
                lineText += text;

            }
            lineText += "\n";

            csvText += lineText;
        }

        return csvText;
    }

    /// <summary>
    /// The first two non-empty lines become the types and names, and each later line becomes one
    /// object. Returns null when a row has more cells than there are types, or when a type name is
    /// not one of the three.
    /// </summary>
    public static JSONObject CsvTextToCsvObject( string csvText ) {
        char[] trimChar = new char[]{'"'};

        string[] lines = csvText.Split( '\n' );

        List<string> paramTypes = null;
        List<string> paramNames = null;

        JSONObject csvObject = new JSONObject(JSONObject.Type.ARRAY);

        for( int i = 0; i < lines.Length ; ++i ) {
            string line = lines[i];

            // Removing '\r' lets files with CRLF endings parse the same as files with LF endings.
            line = line.Trim( new char[]{'\r'}  );
            if ( line == string.Empty ) continue;

            string[] terms = line.Split( ',' );

            if ( paramTypes == null ) {
                paramTypes = new List<string>( terms );
            }
            else if ( paramNames == null ) {
                paramNames = new List<string>( terms ) ;
            }
            else {
                JSONObject newParam = new JSONObject();

                for( int termIdx = 0; termIdx < terms.Length ; ++termIdx ) {

                    if ( paramTypes.Count <= termIdx ) {
                        Debug.Log( "Exceeded index" );
                        return null;
                    }

                    if ( paramTypes[termIdx] == "Number" ) {
                        string text = terms[termIdx];

                        // The cell's text is stored as given, without being parsed here.
                        JSONObject arg = new JSONObject( JSONObject.Type.NUMBER );
                        arg.str = text;
                        newParam.AddField( paramNames[termIdx], arg );

                    }
                    else if ( paramTypes[termIdx] == "String" ) {
                        string text = terms[termIdx];
                        // Double quotes are removed from both ends of the cell only.
                        text = text.Trim( trimChar );

                        JSONObject arg = JSONObject.StringObject( text );
                        newParam.AddField( paramNames[termIdx], arg );
                    }
                    else if ( paramTypes[termIdx] == "Bool" ) {
                        string text = terms[termIdx];

                        JSONObject arg = new JSONObject( JSONObject.Type.BOOL );
                        // Any text other than "true", in any letter case, reads as false.
                        arg.b = ( text.ToLower() == "true" );
                        newParam.AddField( paramNames[termIdx], arg );
                    }
                    else {
                        Debug.Log( "unsupported type" );
                        return null;
                    }

                }

                csvObject.list.Add( newParam );
            }
        }

        return csvObject;
    }

}
