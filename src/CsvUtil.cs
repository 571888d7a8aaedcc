/*
 * Walks a game object's component with reflection and records every enum or primitive value it
 * reaches, along with the path that led to it. TraverseGameObject adds "/name", TraverseObject
 * adds a "@Type" or ".field" segment per nested object, and TraverseList adds ".field[i]". All of
 * them share one path list, and each call pops its segment before returning. Each value goes to
 * TraverseDataList, where DataInfo splits its path into a head path without indices plus the
 * indices themselves, and also to PrintingText as a log line.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Reflection;

public class CsvUtil {
    public class DataInfo {
        public List<string> Path = new List<string>();
        public string Value = string.Empty;

        public string HeadStringPath = string.Empty;
        public List<string> HeadPath = new List<string>();
        public List<int> HeadElementIndices = new List<int>();
        public void ExpandToHeadInfo() {

            HeadStringPath = string.Empty;
            HeadElementIndices.Clear();
            for( int i = 1; i < Path.Count ; ++i ) {
                string name = Path[i];

                int bidx = name.IndexOf( '[' );
                if ( bidx != -1 ) {
                    int eidx = name.IndexOf( ']' );
                    if ( eidx == -1 ) break;

                    int len = eidx - bidx - 1;
                    if ( len <= 0 ) break;

                    string text = name.Substring( bidx+1, len );

                    int newele = 0;
                    if ( !int.TryParse( text, out newele ) ) break;

                    // list index
                    HeadElementIndices.Add( newele );

                    // remove
                    name = name.Remove( bidx );
                }

                // name list
                HeadStringPath += name;

                if ( name.IndexOf('.')== 0 ) {
                    name = name.Remove( 0, 1 );
                }
                HeadPath.Add( name );


            }
        }
    };
    public class TraverseDataList {
        public List<DataInfo> DataInfoList = new List<DataInfo>();
        public void AddDataInfo( List<string> path, string value ) {

            DataInfo info = new DataInfo();
            // The path is copied because the traversal keeps changing the same list after this
            // call.
            info.Path = new List<string>( path );
            info.Value = value;
            info.ExpandToHeadInfo();

            DataInfoList.Add( info );
        }
    };
    JSONObject ExportGameObject( GameObject game_object, string componentType ) {
        Component component = game_object.GetComponent( componentType );

        return null;
    }

    /// <summary>
    /// Each recorded value appends one "path: ..., value: ..." line here, and nothing in this class
    /// resets it.
    /// </summary>
    public static string PrintingText = string.Empty;

    public delegate void TraverseCallback( GameObject game_object, List<string> path, object data, out string resultText, ref bool targetIsChanged );

    /// <summary>
    /// Only enums and primitive types count as leaf values; strings, structs and other objects are
    /// walked as objects instead.
    /// </summary>
    public static bool IsSingleDataType( object data ) {
        Type type = data.GetType();
        if ( type.IsEnum || type.IsPrimitive ) {
            return true;
        }
        return false;
    }
    public static void PrintData( string eleName, object data ) {
        PrintingText = PrintingText + "path: " + eleName + ", value:" + data.ToString() + "\n";
    }

    /// <summary>
    /// Concatenates segments as stored, since each already carries its "/", "@" or "." prefix.
    /// </summary>
    public static string PathToString( List<string> path ) {

        string text = string.Empty;

        foreach( string name in path ) {
            text += name;
        }

        return text;
    }
    /// <summary>
    /// Leaf elements get a ".name[i]" segment and are recorded. Other elements are walked with the
    /// index in their own segment name, so values nested in them carry the index too. No segment is
    /// added for the list itself.
    /// </summary>
    public static void TraverseList( GameObject game_object, IList listObject, string name, List<string> path, TraverseCallback traverseCallback, ref bool targetObjectIsChanged, TraverseDataList traverseDataList ) {

        for( int idx = 0; idx < listObject.Count ; ++idx ) {

            if ( IsSingleDataType( listObject[idx] ) ) {
                path.Add( "." + name + "[" + idx + "]" );
                string ip = PathToString( path );
                PrintData( ip, listObject[idx] );
                traverseDataList.AddDataInfo( path, listObject[idx].ToString() );
                path.RemoveAt( path.Count-1 );
            }
            else {
                TraverseObject( game_object, listObject[idx], ".", name + "[" + idx + "]", path, traverseCallback, ref targetObjectIsChanged, traverseDataList );
            }
        }
    }

    /// <summary>
    /// Adds one segment to path while the fields are walked and removes it at the end, so the
    /// caller's path is left as it was. A null public field value is passed on to
    /// TraverseObject, which returns at once.
    /// </summary>
    public static void TraverseObject( GameObject game_object, object data, string scope, string name, List<string> path, TraverseCallback traverseCallback, ref bool targetObjectIsChanged, TraverseDataList traverseDataList ) {

        if ( data == null ) return;

        // list
        if ( data is IList ) {
            // Lists are handed over before any segment is pushed, because TraverseList puts the
            // index into each element's own segment.
            TraverseList( game_object, ( IList )data, name, path, traverseCallback, ref targetObjectIsChanged, traverseDataList );
            return;
        }

        // normal
        path.Add( scope + name );

        Type type = data.GetType();
        // Only public instance fields are read; properties and non-public fields are not visited.
        FieldInfo[] fieldInfos = type.GetFields( BindingFlags.Public | BindingFlags.Instance );
        foreach( FieldInfo fieldInfo in fieldInfos ) {

            // value
            object value = fieldInfo.GetValue( data );

            if ( value != null && IsSingleDataType( value ) ) {
                path.Add( "." + fieldInfo.Name );
                string ip = PathToString( path );
                PrintData( ip, value );
                traverseDataList.AddDataInfo( path, value.ToString() );
                path.RemoveAt( path.Count-1 );
            }
            else {
                TraverseObject( game_object, value, ".", fieldInfo.Name, path, traverseCallback, ref targetObjectIsChanged, traverseDataList );
            }
        }

        path.RemoveAt( path.Count-1 );
    }

    /// <summary>
    /// Looks the component up by type name. If the object has no such component, TraverseObject
    /// receives null and only the "/name" segment is pushed and popped.
    /// </summary>
    public static void TraverseGameObject( GameObject targetObject, string componentType, List<string> path, TraverseCallback traverseCallback, ref bool targetObjectIsChanged, TraverseDataList traverseDataList ) {
        path.Add( "/" + targetObject.name );

        Component componentObject = targetObject.GetComponent( componentType );

        // path info
        TraverseObject( targetObject, componentObject, "@", componentType, path, traverseCallback, ref targetObjectIsChanged, traverseDataList );

        path.RemoveAt( path.Count-1 );
    }
}
