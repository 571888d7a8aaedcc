/*
 * Converts between values gathered by a reflection walk over components and a CSV text table. The
 * head is a list of dotted field paths, one per column after two fixed columns for the game object
 * path and the list indices; each table line holds those two values plus one cell per head.
 * ImportFromTraverseDataList fills head and lines from CsvUtil's collected data. ExportToCsvText
 * writes head rows, a "<Data>" marker and data rows, and ImportFromCsvText reads that layout back
 * through CsvLines into the same head and lines.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CsvTable {
    /// <summary>
    /// One column's field path as separate segments; StringPath caches the dotted form and is set
    /// only by ExpandToStringPath, so it stays empty until that is called.
    /// </summary>
    public class HeadPath {
        public List<string> Path = new List<string>();
        public string StringPath = string.Empty;
        public string ToStringPath() {
            string path = string.Empty;
            bool begin = true;
            foreach( string name in Path ) {
                if ( begin ) {
                    path = name;
                    begin = false;
                }
                else {
                    path = path + "." + name;
                }
            }

            return path;
        }
        public void ExpandToStringPath() {
            StringPath = ToStringPath();
        }
    };
    public class CsvTableHead {
        public List<HeadPath> Heads = new List<HeadPath>();
        /// <summary>
        /// Writes the heads as one comma-separated line of dotted paths, without the two fixed
        /// columns that ExportToCsvHeadLines adds.
        /// </summary>
        public string PrintToText() {
            string text = string.Empty;
            bool begin = true;
            foreach( HeadPath head in Heads ) {
                if ( begin ) {
                    begin = false;
                    text = head.ToStringPath();

                }
                else {
                    text = text + "," + head.ToStringPath();
                }
            }

            return text;
        }
        /// <summary>
        /// Rebuilds Heads from header rows in the ExportToCsvHeadLines layout. The column count
        /// comes from the first row less the two fixed columns, and each row appends its non-empty
        /// cell to that column's path, so blank padding cells are dropped. Returns false on no
        /// rows, or when a later row is wider than the first, leaving Heads partly filled.
        /// </summary>
        public bool ImportFromCsvHeadLines( List<CsvLine> csvHeadLines ) {
            if ( csvHeadLines.Count <= 0 ) return false;

            // allock heads
            int fieldStartIdx = 2;
            Heads.Clear();

            // Columns 0 and 1 hold the fixed labels, so head k is read from field k + 2.
            for( int idx = fieldStartIdx; idx < csvHeadLines[0].Fields.Count ; ++idx ) {
                HeadPath headPath = new HeadPath();
                Heads.Add( headPath );
            }

            // make header's path
            for( int lidx = 0; lidx < csvHeadLines.Count ; ++lidx ) {
                CsvLine line = csvHeadLines[lidx];

                for( int fidx = fieldStartIdx; fidx < line.Fields.Count ; ++fidx ) {
                    if ( Heads.Count <= fidx - fieldStartIdx ) {
                        Debug.Log( "Exceeded head index: " + fidx );
                        return false;
                    }
                    if ( line.Fields[fidx] != string.Empty ) {
                        Heads[fidx - fieldStartIdx].Path.Add( line.Fields[fidx] );
                    }
                }
            }

            return true;
        }
        public List<CsvLine> ExportToCsvHeadLines() {
            List<CsvLine> csvHeadLines = new List<CsvLine>();

            // find maximum length
            int maxLength = 0;
            for( int idx = 0; idx < Heads.Count ; ++idx ) {
                maxLength = Mathf.Max( Heads[idx].Path.Count, maxLength );
            }

            // Export line
            for( int lidx = 0; lidx < maxLength ; ++lidx ) {
                CsvLine line = new CsvLine();
                csvHeadLines.Add( line );

                // Every header row repeats the two labels so that the head columns line up with
                // data columns 2 onward.
                line.Fields.Add( "GameObject" );
                line.Fields.Add( "Element" );

                for( int fidx = 0; fidx < Heads.Count ; ++fidx ) {
                    string text = string.Empty;
                    if ( lidx < Heads[fidx].Path.Count ) {
                        text = Heads[fidx].Path[lidx];
                    }
                    line.Fields.Add( text );
                }
            }

            return csvHeadLines;
        }
    };
    /// <summary>
    /// One data row: the object path and the list indices the value was found at, then one cell per
    /// head in head order.
    /// </summary>
    public class CsvTableLine {
        public string GameObjectPath = string.Empty;
        public List<int> Element = new List<int>();
        public List<string> Fields = new List<string>();
        /// <summary>
        /// Appends fieldCount empty cells; existing cells are kept and the new ones come after
        /// them.
        /// </summary>
        public void AllockFields( int fieldCount ) {
            for( int i = 0; i < fieldCount ; ++i ) {
                Fields.Add( string.Empty );
            }
        }
        /// <summary>
        /// Writes each index in brackets, e.g. [2, 0] gives "[2][0]"; an empty list gives an empty
        /// string.
        /// </summary>
        public string ElementToString() {
            string str = string.Empty;
            for( int i = 0; i < Element.Count; ++i ) {
                str = str + "[" + Element[i] + "]";
            }

            return str;
        }
        /// <summary>
        /// Reads bracketed integers left to right until a bracket pair is missing, empty or not an
        /// integer, and returns what was read so far. Tracing "[3][12]": the first pass reads "3"
        /// and moves begin to 3, the second reads "12" and moves begin to 7, and the third finds no
        /// '[' and stops with [3, 12].
        /// </summary>
        public List<int> StringToElement( string eleIndicesString ) {
            List<int> ret = new List<int>();

            int begin = 0;
            for( ;; ) {
                int bidx = eleIndicesString.IndexOf( '[', begin);
                if ( bidx == -1 ) break;

                int eidx = eleIndicesString.IndexOf( ']', begin );
                if ( eidx == -1 ) break;

                int len = eidx - bidx - 1;
                if ( len <= 0 ) break;

                string text = eleIndicesString.Substring( bidx+1, len );

                int newele = 0;
                if ( !int.TryParse( text, out newele ) ) break;

                ret.Add( newele );

                begin = eidx + 1;
            }

            return ret;
        }
        /// <summary>
        /// Lays out the row as path, index string, then the cells, matching the header rows' column
        /// order.
        /// </summary>
        public CsvLine ToCsvDatLine() {
            CsvLine line = new CsvLine();

            line.Fields.Add( GameObjectPath );
            string text = ElementToString();
            line.Fields.Add( text );

            line.Fields.AddRange( Fields );

            return line;
        }

        /// <summary>
        /// Expects at least two fields. Cells from index 2 are appended to Fields rather than
        /// replacing them, and the result is always true.
        /// </summary>
        public bool FromCsvDatLine( CsvLine csvLine ) {

            GameObjectPath = csvLine.Fields[0];
            Element = StringToElement( csvLine.Fields[1] );

            for( int i = 2; i < csvLine.Fields.Count ; ++i ) {
                Fields.Add( csvLine.Fields[i] );
            }

            return true;
        }
        public string PrintText() {
            string line = string.Empty;
            line = GameObjectPath;
            line = line + "," + ElementToString();
            foreach( string field in Fields ) {
                line = line + "," + field;
            }
            return line;
        }
    };
    public class CsvLine {
        public List<string> Fields = new List<string>();
        /// <summary>
        /// The cloned line gets its own copy of Fields, so changing one line's cells leaves the
        /// other's alone.
        /// </summary>
        public CsvLine Duplicate() {
            CsvLine line = ( CsvLine )MemberwiseClone();
            line.Fields = new List<string>( Fields );
            return line;
        }
        public string ExportToCsvLineText() {
            string linetext = string.Empty;
            bool begin = true;
            foreach( string field in Fields ) {
                if ( begin ) {
                    begin = false;
                    linetext = field;
                }
                else {
                    linetext = linetext + "," + field;
                }
            }

            return linetext;
        }
        /// <summary>
        /// Strips line breaks from both ends, then splits at every comma with no quote handling and
        /// appends the parts to Fields. An empty string still adds one empty field.
        /// </summary>
        public bool ImportFromCsvLineText( string csvText ) {
            csvText = csvText.Trim(  new char[]{'\n','\r'}  );

            string[] fields = csvText.Split( ',' );
            foreach( string field in fields ) {
                Fields.Add( field );
            }
            return true;
        }
        public string PrintText() {
            string line = ExportToCsvLineText();
            return line;
        }
    };

    /// <summary>
    /// Raw rows split into the header rows found before "&lt;Data&gt;" and the data rows found
    /// after it.
    /// </summary>
    public class CsvLines {
        public List<CsvLine> CsvHeadLines = new List<CsvLine>();
        public List<CsvLine> CsvDataLines = new List<CsvLine>();
    };
    public CsvTableHead TableHead = new CsvTableHead();
    public List<CsvTableLine> TableLines = new List<CsvTableLine>();

    /// <summary>
    /// Header rows come first from the head, then one row per table line in list order.
    /// </summary>
    CsvLines ExportToCsvLines() {
        CsvLines csvLines = new CsvLines();
        csvLines.CsvHeadLines = TableHead.ExportToCsvHeadLines();
        foreach( CsvTableLine line in TableLines ) {
            csvLines.CsvDataLines.Add( line.ToCsvDatLine() );
        }

        return csvLines;

    }

    /// <summary>
    /// Data rows are appended after any existing TableLines, and true is returned whatever the head
    /// import gave.
    /// </summary>
    bool ImportFromCsvLines( CsvLines csvLines ) {
        TableHead.ImportFromCsvHeadLines( csvLines.CsvHeadLines );

        foreach( CsvLine csvLine in csvLines.CsvDataLines ) {
            CsvTableLine tableLine = new CsvTableLine();
            tableLine.FromCsvDatLine( csvLine );

            TableLines.Add( tableLine );
        }


        return true;
    }

    /// <summary>
    /// Produces header rows, a "&lt;Data&gt;" line, then data rows, each ending in a newline;
    /// ImportFromCsvText splits the text at that marker.
    /// </summary>
    public string ExportToCsvText() {

        string csvText = string.Empty;

        CsvLines csvLines = ExportToCsvLines();

        foreach( CsvLine line in csvLines.CsvHeadLines ) {
            csvText = csvText + line.ExportToCsvLineText() + "\n";
        }
        csvText = csvText + "<Data>" + "\n";
        foreach( CsvLine line in csvLines.CsvDataLines ) {
            csvText = csvText + line.ExportToCsvLineText() + "\n";
        }

        return csvText;
    }
    /// <summary>
    /// Splits on newlines and sorts lines into header or data by whether "&lt;Data&gt;" has been
    /// seen yet; "&lt;Comment&gt;" lines are skipped wherever they appear. Lines are compared
    /// whole, so a marker must stand alone on its line.
    /// </summary>
    public bool ImportFromCsvText( string csvText ) {
        string[] lines = csvText.Split( '\n' );

        bool dataSegment = false;
        CsvLines csvLines = new CsvLines();
        foreach( string line in lines ) {

            if ( line == "<Comment>" ) {
                continue;
            }

            // The "<Data>" line itself only switches to the data segment and is not stored.
            if ( line == "<Data>" ) {
                dataSegment = true;
                continue;
            }

            // The empty string after the final "\n" is skipped.
            if ( line == string.Empty ) {
                continue;
            }
            CsvLine csvLine = new CsvLine();
            csvLine.ImportFromCsvLineText( line );

            if ( dataSegment ) {
                csvLines.CsvDataLines.Add( csvLine );
            }
            else {
                csvLines.CsvHeadLines.Add( csvLine );
            }

        }

        return ImportFromCsvLines( csvLines );
    }

    /// <summary>
    /// Joins the head line and each line's text with no separator between them.
    /// </summary>
    public string PrintToText() {
        string text = string.Empty;

        text = TableHead.PrintToText();

        foreach( CsvTableLine line in TableLines ) {
            text = text + line.PrintText() ;
        }

        return text;
    }

    /// <summary>
    /// Builds columns and rows from collected values in two passes. The first adds one head per
    /// distinct HeadStringPath in first-seen order, with the dictionary serving only as a seen set.
    /// The second makes one row per value with every cell empty except the one under its own head,
    /// so n values give n rows however many columns there are.
    /// </summary>
    public void ImportFromTraverseDataList( CsvUtil.TraverseDataList traverseDataList ) {

        Dictionary<string,int> headstringPathSet = new Dictionary<string, int>();
            
        foreach( CsvUtil.DataInfo dataInfo in traverseDataList.DataInfoList ) {

            string headStringPath = dataInfo.HeadStringPath;
            bool isExist = headstringPathSet.ContainsKey( headStringPath );
            if ( isExist ) continue;

            headstringPathSet.Add( headStringPath, 0 );

            // export header
            HeadPath headPath = new HeadPath();
            headPath.Path = dataInfo.HeadPath;
            headPath.ExpandToStringPath();
            TableHead.Heads.Add( headPath );
        }

        // export data
        foreach( CsvUtil.DataInfo dataInfo in traverseDataList.DataInfoList ) {

            // make tableline
            CsvTableLine tableLine = new CsvTableLine();
            // Path[0] is the "/" plus object name segment that CsvUtil.TraverseGameObject adds
            // first.
            if ( 0 < dataInfo.Path.Count ) {
                tableLine.GameObjectPath = dataInfo.Path[0];
            }
            tableLine.Element = new List<int>( dataInfo.HeadElementIndices );
            tableLine.AllockFields( TableHead.Heads.Count );
            // StringPath is the head's segments joined with dots, which equals HeadStringPath when
            // each segment after the first began with one dot. A value whose path finds no head
            // gets no row.
            int orgIndex = TableHead.Heads.FindIndex( x => x.StringPath == dataInfo.HeadStringPath );
            if (orgIndex == -1) {
                continue;
            }
            tableLine.Fields[orgIndex] = dataInfo.Value;

            // Add list
            TableLines.Add( tableLine );
        }
    }
        
}
