/*
 * Reads a list or array field from a component on the same GameObject and writes it to a CSV file
 * under the data_porting folder, or reads that file back into the field. The component is found by
 * ComponentTypeName and the field by MemberName. Export turns each element into one JSON record.
 * For a terminal element the record holds "[Index]" and the element's text under MemberName; for
 * any other element it holds "[Index]" and one column per public field reached by recursion, keyed
 * by a dotted path such as "Stats.Hp". CsvTextUtil turns the records into text and TextFileUtil
 * saves it. Import parses the file the same way, builds one element per record, fills the fields
 * whose dotted path matches a column, and then replaces the target's contents.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

public class CsvListPorting : MonoBehaviour
{
    /// <summary>
    /// Type name passed to GetComponent; both import and export stop early when the GameObject has
    /// no such component.
    /// </summary>
    public string ComponentTypeName = string.Empty;
    /// <summary>
    /// Name of the public instance field on that component that holds the list or array; also the
    /// column header for lists of terminal elements.
    /// </summary>
    public string MemberName = string.Empty;
    /// <summary>
    /// Base name of the .csv file; only an empty string switches to the GameObject's name, see
    /// GetFileName.
    /// </summary>
    public string PortingFileName = "noname";
    /// <summary>
    /// Folder passed to TextFileUtil for both saving and loading.
    /// </summary>
    private const string ExportedPath = "ResourceForge/data_porting";

    /// <summary>
    /// Joins segments with dots, e.g. ["Stats", "Hp"] gives "Stats.Hp"; an empty path gives an
    /// empty string. The result is the column key on export and the lookup key on import.
    /// </summary>
    private string PathToStriingPath(List<string> path )
    {
        if (path.Count < 1) return string.Empty;
        string stringPath = path[0];
        for (int i = 1; i < path.Count; ++i)
        {
            stringPath += "." + path[i];
        }
        return stringPath;
    }

    /// <summary>
    /// True only for value types that are neither primitive nor enum, such as Vector3; these are
    /// rebuilt field by field rather than converted from one text cell.
    /// </summary>
    private bool IsStruct(Type type)
    {
        if (type.IsPrimitive || type.IsEnum || type.IsValueType == false) return false;
        return true;
    }

    private bool IsTerminalType(Type type)
    {
        // Primitives, enums and string count as terminal here.
        if (type == typeof(string)) return true;
        // The string check must come first because string is a class and would otherwise be walked
        // into instead of written as one cell.
        if (type.IsClass || IsStruct(type)) return false;
        return true;
    }

    /// <summary>
    /// Depth-first walk that adds one column per terminal public instance field, in GetFields
    /// order. The path list is shared: each field pushes its name before its value is handled and
    /// pops it after, so on return the path holds what it held on entry. A null terminal value is
    /// written as empty text; a null non-terminal value adds no columns.
    /// </summary>
    private void GetFiledDataFromObject(object data, JSONObject jsonFields, List<string> path)
    {
        FieldInfo[] fields = data.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
        foreach (var field in fields)
        {
            object fieldValue = field.GetValue(data);
            // The type comes from the runtime value, or from the declared field type when the
            // value is null.
            Type fieldType = fieldValue == null ? field.FieldType : fieldValue.GetType();
            string fieldName = field.Name;
            // 현대 경로에 추가하고
            path.Add(fieldName);

            if (IsTerminalType(fieldType) )
            {
                jsonFields.AddField(PathToStriingPath(path), fieldValue == null ? string.Empty : fieldValue.ToString());
            }
            else if (fieldValue != null)
            {
                GetFiledDataFromObject(fieldValue, jsonFields, path);
            }
            // 현재 경로에서 제거한다.
            path.RemoveAt(path.Count - 1);
        }
    }

    // Exporting -----------------------------

    private JSONObject ExportToCsvObjet()
    {
        // Returns null when the component or the field is missing, or when the field is not an
        // IList; ExportToCsvFormat treats null as nothing to save.
        Component component = gameObject.GetComponent(ComponentTypeName);
        if (component == null) return null;
        object data = component;

        // Only public instance fields are searched, so a property or a private field named
        // MemberName is not found.
        FieldInfo[] fieldInfos = data.GetType().GetFields(BindingFlags.Default | BindingFlags.Public | BindingFlags.Instance);
        int index = Array.FindIndex(fieldInfos, x => x.Name == MemberName);
        if (index == -1) return null;
        object fieldValue = fieldInfos[index].GetValue(data);
        if ( fieldValue is IList == false )
        {
            return null;
        }

        IList list = fieldValue as IList;

        JSONObject csvLines = new JSONObject(JSONObject.Type.ARRAY);
        List<string> path = new List<string>();

        for (int listIndex = 0; listIndex < list.Count; ++listIndex)
        {
            object element = list[listIndex];
            Type elementType = element.GetType();
            // Each record starts with its position, e.g. the third element gets "[Index]" = 2;
            // import never reads this column, because no field path matches it.
            JSONObject lineFields = new JSONObject(JSONObject.Type.ARRAY);
            lineFields.AddField("[Index]", listIndex);

            if (IsTerminalType(elementType))
            {
                // Primitive type Exporting-------------------
                lineFields.AddField(MemberName, list[listIndex].ToString());
            }
            else // Class type Export------------------------
            {
                // The path is reused across elements; clearing it makes each element's keys start
                // at its own top-level field names.
                path.Clear();
                GetFiledDataFromObject(element, lineFields, path);
            }
            csvLines.Add(lineFields);
        }

        return csvLines;
    }

    /// <summary>
    /// Returns before SaveText when nothing was built or the list has no elements, so no file is
    /// written in those cases.
    /// </summary>
    public void ExportToCsvFormat()
    {
        JSONObject csvLinesJsonObj = ExportToCsvObjet();
        if (csvLinesJsonObj == null || csvLinesJsonObj.list.Count <= 0) return;

        string csvText = CsvTextUtil.CsvObjectToCsvText(csvLinesJsonObj);
        TextFileUtil.SaveText(csvText, ExportedPath, GetFileName() + ".csv" );
    }

    // Importing -----------------------------
    public class FieldData
    {
        public string Path = string.Empty;
        public string Value = string.Empty;
    }

    /// <summary>
    /// Fills the fields of data from one record, matching each terminal field to the column named
    /// by its dotted path. A struct field is replaced by a new default instance that is filled and
    /// then assigned back, so any of its fields without a matching column end up at their default
    /// values.
    /// </summary>
    private void SetFiledDataFromCsvLineObject(ref object data, JSONObject csvLineObject, List<string> path)
    {
        FieldInfo[] fields = data.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);

        foreach (var field in fields)
        {
            Type fieldType = field.FieldType;
            string fieldName = field.Name;
            path.Add(fieldName);

            if (IsStruct(fieldType))
            {
                object structObject = Activator.CreateInstance(fieldType);
                SetFiledDataFromCsvLineObject(ref structObject, csvLineObject, path);
                field.SetValue(data, structObject);
            }
            else if (IsTerminalType(fieldType))
            {
                string fieldPath = PathToStriingPath(path);
                // A path with no matching column gives null here, and the field keeps its value.
                JSONObject csvField = csvLineObject.GetField(fieldPath);
                
                if (csvField != null)
                {
                    // For non-enum types Convert.ChangeType throws on text that does not parse,
                    // e.g. "abc" into int. Because that happens before the target is changed, the
                    // list stays as it was.
                    object fieldValue = StringToData(fieldType, csvField.str);
                    field.SetValue(data, fieldValue);
                }
            }
            else
            {
                // Reference-type fields are filled in place on their existing object; a null
                // field gets a new instance first when its type has a plain constructor and is no
                // engine object, and otherwise stays null.
                object fieldValue = field.GetValue(data);
                if (fieldValue == null && fieldType.GetConstructor(Type.EmptyTypes) != null
                    && typeof(UnityEngine.Object).IsAssignableFrom(fieldType) == false)
                {
                    fieldValue = Activator.CreateInstance(fieldType);
                    field.SetValue(data, fieldValue);
                }
                if (fieldValue != null)
                    SetFiledDataFromCsvLineObject(ref fieldValue, csvLineObject, path);
            }

            path.RemoveAt(path.Count - 1);
        }
    }

    /// <summary>
    /// E.g. PortingFileName "weapons" gives weapons.csv; the default "noname" is used as it is.
    /// </summary>
    private string GetFileName()
    {
        if( PortingFileName == string.Empty ) return gameObject.name;
        return PortingFileName;
    }

    public bool ImportFromCsvFormat()
    {
        // The file is loaded and parsed before the component and field are checked.
        string csvText = TextFileUtil.LoadText(ExportedPath, GetFileName() + ".csv");
        JSONObject csvLinesJsonObj = CsvTextUtil.CsvTextToCsvObject( csvText );
        

        Component component = gameObject.GetComponent(ComponentTypeName);
        if (component == null) return false;
        object data = component;
        FieldInfo[] fieldInfos = data.GetType().GetFields(BindingFlags.Default | BindingFlags.Public | BindingFlags.Instance);
        int index = Array.FindIndex(fieldInfos, x => x.Name == MemberName);
        // Returns false when the component or field is missing or the field is not a list, and
        // true once the target has been rewritten.
        if (index == -1) return false;
        object fieldValue = fieldInfos[index].GetValue(data);
        if (fieldValue is IList == false)
        {
            return false;
        }

        IList list = fieldValue as IList;
        // The target list is replaced only after every line has parsed.
        Type listType = list.GetType();
        // Arrays give their element type directly; other lists are assumed to be a generic List<T>.
        Type elementType = CsvMemberPorting.GetListElementType(listType); // List<T>에서 Generic Argument한 T의 특성 정보를 가져온다.

        List<object> parsedElements = new List<object>();
        List<string> path = new List<string>();
        // Elements are created in line order; the "[Index]" column plays no part in ordering.
        for (int listIndex = 0; listIndex < csvLinesJsonObj.list.Count; ++listIndex)
        {
            JSONObject csvLine = csvLinesJsonObj.list[listIndex];
            if (IsTerminalType(elementType))
            {
                // Lists of terminal elements read only the single column named MemberName.
                JSONObject jsonElement = csvLine.GetField(MemberName);
                object element = StringToData(elementType, jsonElement.str);
                parsedElements.Add(element);
            }
            else
            {
                // Class elements need a parameterless constructor for Activator.CreateInstance;
                // value types always have one.
                object element = Activator.CreateInstance(elementType);
                path.Clear();
                SetFiledDataFromCsvLineObject(ref element, csvLine, path);
                parsedElements.Add(element);
            }
           
        }
        // An array cannot change length, so a new array of the parsed size is built and assigned
        // to the field. A List<T> is cleared and refilled in place, so the field keeps the same
        // list object.
        if (listType.IsArray)
        {
            Array array = Array.CreateInstance(elementType, parsedElements.Count);
            for (int i = 0; i < parsedElements.Count; ++i) array.SetValue(parsedElements[i], i);
            fieldInfos[index].SetValue(data, array);
        }
        else
        {
            list.Clear();
            foreach (object element in parsedElements) list.Add(element);
        }
        return true;
    }

    /// <summary>
    /// Reads the first generic argument of the list's runtime type, e.g. int for a List&lt;int&gt;.
    /// </summary>
    public Type GetGenericArgument(IList list)
    {
        Type listType = list.GetType();
        Type elementType = listType.GetGenericArguments()[0]; // List<T>에서 Generic Argument한 T의 특성 정보를 가져온다.
        return elementType;
    }

    /// <summary>
    /// Enums are parsed by EnumTryParse with the type and text; every other type goes through
    /// Convert.ChangeType.
    /// </summary>
    public object StringToData(Type type, string valueString)
    {
        if( type.IsEnum )
        {
            return EnumTryParse.TryParse( type, valueString);
        }
        else
        {
            return Convert.ChangeType(valueString, type);
        }
    }
}
