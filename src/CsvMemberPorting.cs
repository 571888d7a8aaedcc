/*
 * Exports a component's data, or the member reached from it by a dotted path, to a CSV text file
 * made of sections, and imports that text back. CsvSheet holds a list of CsvParagraph sections. A
 * plain object becomes one VertialMembers paragraph of key and value lines, and each list found
 * along the way becomes its own List paragraph with a header row and one row per element. Export
 * runs GameObject, then CsvSheet.ReadFromGameObject, then ExportToCsvText, then TextFileUtil.
 * Import runs TextFileUtil, then ImportFromCsvText, which splits the text on "[Paragraph]"
 * markers, then WriteToGameObject, which resolves each paragraph's MemberPath on the component and
 * writes into it. The static helpers handle dotted paths, type checks and text conversion, and
 * CsvListPorting uses GetListElementType.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Text;

public class CsvMemberPorting : MonoBehaviour
{

    /// <summary>
    /// Cell separator; GetSperator maps COMMA to ',' and TAB to '\t'.
    /// </summary>
    public enum PORTING_SEPERATOR
    {
        COMMA,
        TAB
    }
    public PORTING_SEPERATOR Seperator = PORTING_SEPERATOR.COMMA;

    /// <summary>
    /// Section kinds; each section is written as a marker line such as "[List]".
    /// </summary>
    public enum PARAGRAPH_TYPE
    {
        VertialMembers,
        HorizontalMembers,
        List
    }

    /// <summary>
    /// Dotted path of public fields from the component to the data to export, e.g. "Stats.Levels";
    /// empty exports the whole component. Import does not read it and uses the MemberPath stored in
    /// each paragraph instead.
    /// </summary>
    public string TargetMemberPath = string.Empty;
    public string ComponentTypeName = string.Empty;
    public string PortingFileName = "noname";
    /// <summary>
    /// Folder passed to TextFileUtil for both saving and loading.
    /// </summary>
    private const string ExportedPath = "ResourceForge/data_porting";

    // 설정된 입출력 구분자 문자를 반환한다.
    private char GetSperator()
    {
        if (PORTING_SEPERATOR.COMMA == Seperator) return ',';
        if (PORTING_SEPERATOR.TAB == Seperator) return '\t';
        // Any other enum value falls back to a space.
        return ' ';
    }

    // Support Functions -------------------------------------
    public static string PathToStringPath(List<string> path)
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
    /// Inverse of PathToStringPath: "Stats.Hp" gives ["Stats", "Hp"]. An empty string gives one
    /// empty segment, not an empty list, so callers check for empty before calling.
    /// </summary>
    public static List<string> StringPathToPath(string stringPath)
    {
        string[] strings = stringPath.Split(new char[] { '.' });
        List<string> path = new List<string>(strings);
        return path;
    }

    public static bool IsStruct(Type type)
    {
        if (type.IsPrimitive || type.IsEnum || type.IsValueType == false) return false;
        return true;
    }

    public static bool IsString(Type type)
    {
        return TypeCode.String == Type.GetTypeCode(type);
    }

    /// <summary>
    /// Unlike the CsvListPorting version, this checks the three terminal kinds directly, so
    /// structs, classes and interfaces are all non-terminal.
    /// </summary>
    public static bool IsTerminalType(Type type)
    {
        // String counts as terminal here, as in CsvListPorting.
        if ( IsString(type) || type.IsPrimitive || type.IsEnum ) return true;
        return false;
    }

    /// <summary>
    /// The element type of an array, or the T of a generic List&lt;T&gt;.
    /// </summary>
    public static Type GetListElementType(Type listType)
    {
        return listType.IsArray ? listType.GetElementType() : listType.GetGenericArguments()[0];
    }

    public static object StringToData(Type type, string valueString)
    {
        if (type.IsEnum)
        {
            return EnumTryParse.TryParse(type, valueString);
        }
        else
        {
            return Convert.ChangeType(valueString, type);
        }
    }

    /// <summary>
    /// An empty path returns the root itself; otherwise the path is resolved one public instance
    /// field per segment.
    /// </summary>
    public static object FindMemberPathData( object data, string memberStringPath )
    {
        if (memberStringPath == string.Empty) return data;
        List<string> path = StringPathToPath(memberStringPath);
        return FindMemberPathData(data, path, 0);
    }

    /// <summary>
    /// Returns null when a segment names no public instance field. pathIndex counts the segments
    /// already used, e.g. ["A", "B"] reads field A at index 0, then field B of that value at index
    /// 1, and returns it. A numeric segment is looked up as a field name, not as a list index.
    /// </summary>
    public static object FindMemberPathData(object data, List<string> memberPath, int pathIndex)
    {
        FieldInfo[] fieldInfos = data.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
        int index = Array.FindIndex(fieldInfos, x => x.Name == memberPath[pathIndex]);
        if (index == -1) return null;
        object fieldValue = fieldInfos[index].GetValue(data);
        if (pathIndex + 1 == memberPath.Count) return fieldValue;
        ++pathIndex;
        return FindMemberPathData(fieldValue, memberPath, pathIndex);
    }

    /// <summary>
    /// Same walk as in CsvListPorting with two differences: a null data returns at once, and a null
    /// reference-type field is not created, so its subfields are skipped. Reference fields are
    /// filled in place on their current object, while structs are rebuilt from defaults and
    /// assigned back.
    /// </summary>
    public static void SetFiledDataFromCsvLineObject(ref object data, JSONObject csvLineObject, List<string> path)
    {
        if (data == null) return;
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
                string fieldPath = PathToStringPath(path);
                JSONObject csvField = csvLineObject.GetField(fieldPath);

                if (csvField != null)
                {
                    object fieldValue = StringToData(fieldType, csvField.str);
                    field.SetValue(data, fieldValue);
                }
            }
            else
            {
                object fieldValue = field.GetValue(data);
                SetFiledDataFromCsvLineObject(ref fieldValue, csvLineObject, path);
            }

            path.RemoveAt(path.Count - 1);
        }
    }

    // Exporting Section -------------------
    public void ExportToCsvFormat()
    {
        CsvSheet csvSheet = new CsvSheet();
        csvSheet.ReadFromGameObject( gameObject, ComponentTypeName, TargetMemberPath );
        if (csvSheet == null) return;

        // The paragraphs are joined into one text with the chosen separator and saved as the file
        // name plus ".csv".
        string csvText = csvSheet.ExportToCsvText(GetSperator());
        TextFileUtil.SaveText(csvText, ExportedPath, GetFileName() + ".csv");
    }

    private string GetFileName()
    {
        // Only an empty PortingFileName switches to the GameObject's name.
        if (PortingFileName == string.Empty) return gameObject.name;
        return PortingFileName;
    }

    // Importing Section -------------------
    public bool ImportFromCsvFormat()
    {
        // Export and import share the separator setting, so a file exported with TAB must be
        // imported with TAB.
        string csvText = TextFileUtil.LoadText(ExportedPath, GetFileName() + ".csv");
        CsvSheet csvSheet = new CsvSheet();
        csvSheet.ImportFromCsvText(csvText, GetSperator());

        // Each paragraph is written through its own MemberPath, resolved on the named component.
        csvSheet.WriteToGameObject( gameObject, ComponentTypeName );

        return false;
    }

    // Single Paragraph Class
    public class CsvParagraph
    {
        public PARAGRAPH_TYPE ParagraphType = PARAGRAPH_TYPE.VertialMembers;

        // 이 문단의 데이터가 적용될 Path
        public string MemberPath = string.Empty;
        
        /// <summary>
        /// A VertialMembers paragraph keeps one record of key to text. A List paragraph keeps one
        /// record per element, keyed by column name.
        /// </summary>
        public JSONObject Lines = new JSONObject(JSONObject.Type.ARRAY);

        /// <summary>
        /// Checks only the first record; true when there are no records or the first one has no
        /// field list.
        /// </summary>
        public bool IsEmptyLines()
        {
            if (Lines.list.Count == 0) return true;
            if ( Lines.list[0] == null ) return true;
            if (Lines.list[0].list == null) return true;
            return false;
        }

        /// <summary>
        /// Returns empty text when the paragraph has no records. VertialMembers writes its marker,
        /// then one key and value line per field of the first record. List writes its marker and
        /// MemberPath, a header from the first record's keys, and then one row per record.
        /// </summary>
        public string ExportToCsvText( char spChar )
        {
            string csvText = string.Empty;
            if (Lines.list.Count <= 0) return csvText;

            if (PARAGRAPH_TYPE.VertialMembers == ParagraphType)
            {
                csvText = "[VertialMembers]";
                csvText += "\n";

                JSONObject csvRecord = Lines.list[0];
                for (int i = 0; i < csvRecord.keys.Count; ++i)
                {
                    // Values are not quoted. Import rejoins everything after the first separator,
                    // so a value "a,b" under key "Name" reads back whole.
                    csvText += csvRecord.keys[i] + spChar + csvRecord.list[i].str + "\n";
                }
            }
            else if (PARAGRAPH_TYPE.List == ParagraphType)
            {
                csvText += "[List]";
                csvText += spChar + MemberPath + "\n";

                // CSV 제목을 적어준다. 일단 해당 리스트의 첫 쨰 레코드의 필드 구성으로 가정한다.
                // 다른 레코드의 필드 구성은 모두 같은 것으로 가정한다.
                JSONObject firstRecord = Lines.list[0];
                for (int i = 0; i < firstRecord.keys.Count; ++i)
                {
                    if (i != 0) csvText += spChar;
                    // Header cells are not quoted, and import splits the header without quote
                    // handling.
                    csvText += firstRecord.keys[i];
                }
                csvText += "\n";

                // List안의 Values를 CsvText에 Copy
                for (int lineIndex = 0; lineIndex < Lines.list.Count; ++lineIndex)
                {
                    JSONObject csvRecord = Lines.list[lineIndex];
                    // Cells follow each record's own key order and are matched to the header only
                    // by position.
                    for (int recordIndex = 0; recordIndex < csvRecord.list.Count; ++recordIndex)
                    {
                        if (recordIndex != 0) csvText += spChar;
                        csvText += ToCsvCell(csvRecord.list[recordIndex].str, spChar);
                    }

                    csvText += "\n";
                }
            }

            return csvText;
        }

        // A list cell holding the separator, or starting with a quote, is written in quotes with
        // its quotes doubled, so it reads back as one cell.
        private static string ToCsvCell(string text, char spChar)
        {
            if (text == null || (text.IndexOf(spChar) < 0 && !text.StartsWith("\""))) return text;
            // E.g. with a comma separator, you,me becomes "you,me", and a cell starting with a
            // quote keeps it by doubling it inside the added quotes.
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        // Splits a list row on the separators outside quotes; a quoted cell loses its quotes.
        private static string[] SplitCsvCells(string line, char spChar)
        {
            List<string> cells = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; ++i)
            {
                char c = line[i];
                // Inside quotes, a doubled quote adds one literal quote and skips its partner. A
                // quote opens quoting only at the start of a cell; outside quotes anywhere else it
                // is kept as text.
                if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"') { cell.Append(c); ++i; }
                else if (c == '"' && (quoted || cell.Length == 0)) quoted = !quoted;
                else if (c == spChar && !quoted) { cells.Add(cell.ToString()); cell.Length = 0; }
                else cell.Append(c);
            }
            // The last cell has no separator after it, so it is added after the loop; an empty
            // line gives one empty cell.
            cells.Add(cell.ToString());
            return cells.ToArray();
        }

        /// <summary>
        /// Finds the first marker line, then parses the lines after it. Returns false when no
        /// marker is found, leaving the paragraph with its defaults and no records.
        /// </summary>
        public bool ImportFromCsvText(string csvText, char spChar)
        {
            string[] lines = csvText.Split(new char[] { '\n' });
            if (lines.Length <= 0) return false;
            for (int i = 0; i < lines.Length; ++i)
            {
                // Strips carriage returns so text with CRLF line endings splits the same way as
                // text with LF endings.
                lines[i] = lines[i].Trim(new char[] { '\r' });
            }

            // 문단을 파악한다.
            string paraTitle = string.Empty;
            int paraIndex = -1;
            for (int index = 0; index < lines.Length; ++index)
            {
                string line = lines[index];
                // A "[List]" marker line also carries the separator and the member path, so only
                // its first cell is compared.
                string[] split = line.Split(new char[] { spChar });
                if (split.Length > 0)
                {
                    if (split[0] == "[VertialMembers]" || split[0] == "[HorizontalMembers]" || split[0] == "[List]")
                    {
                        paraTitle = split[0];
                        paraIndex = index;
                        break;
                    }
                }
            }

            if (paraIndex == -1) return false;

            if (paraTitle == "[VertialMembers]")
            {
                ParagraphType = PARAGRAPH_TYPE.VertialMembers;
                Lines.Clear();

                // 이 문단은 고정적으로 1개의 레코드만을 가질 수 있다.
                JSONObject firstRecord = new JSONObject();
                Lines.Add(firstRecord);
                // Every later line in this block is read as a key and a value. Lines with an empty
                // first cell are skipped, such as the blank line the exporter adds after each
                // paragraph.
                for (int i = paraIndex + 1; i < lines.Length; ++i)
                {
                    string line = lines[i];
                    string[] split = line.Split(new char[] { spChar });

                    if (split.Length < 1) continue;
                    if (split[0] == string.Empty) continue; 

                    // A key with no separator after it gets an empty value.
                    if (split.Length < 2)
                    {
                        firstRecord.AddField(split[0], string.Empty);
                    }
                    else
                    {
                        firstRecord.AddField(split[0], string.Join(spChar.ToString(), split, 1, split.Length - 1));
                    }
                }
            }
            else if (paraTitle == "[List]")
            {
                ParagraphType = PARAGRAPH_TYPE.List;
                Lines.Clear();

                string inform = lines[paraIndex];
                string[] informSplit = inform.Split(new char[] { spChar });

                MemberPath = string.Empty;
                if (1 < informSplit.Length) MemberPath = informSplit[1];

                // A "[List]" marker with no header line after it leaves the paragraph with no
                // records.
                if (lines.Length < paraIndex + 2) return true;
                string title = lines[paraIndex + 1];
                string[] columns = title.Split(new char[] { spChar });

                // Rows are read until the first empty line, or until a row whose first cell is
                // empty. Exported rows start with ArrayIndex, which always has text.
                for (int lineIndex = paraIndex+2; lineIndex < lines.Length; ++lineIndex)
                {
                    string line = lines[lineIndex];
                    if (line == string.Empty) break;

                    string[] records = SplitCsvCells(line, spChar);
                    if (records.Length == 0) break;
                    if (records[0] == string.Empty ) break;

                    JSONObject newJsonObj = new JSONObject();
                    for (int recordIndex = 0; recordIndex < records.Length; ++recordIndex)
                    {
                        // Each cell is keyed by the header cell at the same position.
                        newJsonObj.AddField(columns[recordIndex], records[recordIndex]);
                    }
                    Lines.Add(newJsonObj);
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves MemberPath on the component to the object to fill, and returns true without
        /// changes when the paragraph has no records.
        /// </summary>
        public bool WriteToComponent(Component component)
        {
            if (IsEmptyLines()) return true;
            object rootObject = CsvMemberPorting.FindMemberPathData((object)component, MemberPath);

            if (PARAGRAPH_TYPE.HorizontalMembers == ParagraphType || PARAGRAPH_TYPE.VertialMembers == ParagraphType)
            {
                // Member paragraphs use only their first record.
                JSONObject csvRecord = Lines.list[0];
                WriteToObject(ref rootObject, csvRecord);
            }

            else if (PARAGRAPH_TYPE.List == ParagraphType)
            {
                WriteToList(ref rootObject, Lines);
                // For an array target WriteToList builds a new array, which must then be stored in
                // the field that owns it; a List<T> was refilled in place and needs no store.
                if (rootObject is Array) SetArrayToOwner(component, rootObject);
            }
            return true;
        }

        /// <summary>
        /// Starts the field walk from the MemberPath segments, because export keyed each field
        /// under the full path. E.g. MemberPath "Stats" and field Hp give the column "Stats.Hp".
        /// </summary>
        private bool WriteToObject(ref object data, JSONObject fieldsData)
        {
            List<string> path = MemberPath == string.Empty ? new List<string>() : StringPathToPath(MemberPath);

            SetFiledDataFromCsvLineObject(ref data, fieldsData, path);

            return true;
        }

        /// <summary>
        /// Rebuilds the list from the records: rows of terminal elements read the "Element" column,
        /// and other rows fill a new element from columns keyed by paths relative to the element.
        /// Records that are null or have no fields are skipped. Returns false when data is not a
        /// list.
        /// </summary>
        private bool WriteToList(ref object data, JSONObject lines)
        {
            if (data is IList == false) return false;
            IList list = data as IList;
            Type listType = list.GetType();
            Type elementType = GetListElementType(listType); // List<T>에서 Generic Argument한 T의 특성 정보를 가져온다.
            // Arrays have fixed length, so elements are first collected in a temporary List<T> and
            // copied into a new array at the end, which is handed back through data.
            if (listType.IsArray) list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            // For a List<T> target this empties the caller's own list before it is refilled.
            list.Clear();

            List<string> path = new List<string>();
            for (int lineIndex = 0; lineIndex < lines.list.Count; ++lineIndex)
            {
                JSONObject fieldsData = lines.list[lineIndex];
                if (IsEmptyLine(fieldsData) == true) continue;

                if (IsTerminalType(elementType))
                {
                    JSONObject jsonElement = fieldsData.GetField("Element");
                    object element = StringToData(elementType, jsonElement.str);
                    list.Add(element);
                }
                else
                {
                    object element = Activator.CreateInstance(elementType);
                    path.Clear();
                    SetFiledDataFromCsvLineObject(ref element, fieldsData, path);
                    list.Add(element);
                }
            }

            if (listType.IsArray)
            {
                Array array = Array.CreateInstance(elementType, list.Count);
                list.CopyTo(array, 0);
                data = array;
            }

            return true;
        }

        /// <summary>
        /// Splits MemberPath into the owner's path and the last segment, e.g. "Stats.Levels" gives
        /// owner "Stats" and field "Levels". An owner path of "" resolves to the component itself.
        /// </summary>
        private void SetArrayToOwner(Component component, object array)
        {
            List<string> path = StringPathToPath(MemberPath);
            string fieldName = path[path.Count - 1];
            path.RemoveAt(path.Count - 1);
            object owner = FindMemberPathData((object)component, PathToStringPath(path));
            FieldInfo field = owner.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public);
            field.SetValue(owner, array);
        }
    }

    // 여러 CsvParagrahp들로 구성된 Sheet Class
    public class CsvSheet
    {
        public List<CsvParagraph> ParagraphList = new List<CsvParagraph>();

        /// <summary>
        /// Each paragraph is preceded by a "[Paragraph]" line and followed by a blank line, which
        /// ends a List paragraph's rows on import.
        /// </summary>
        public string ExportToCsvText(char spChar)
        {
            string totalCsvText = string.Empty;
            foreach (CsvParagraph paragrahp in ParagraphList)
            {
                totalCsvText += "[Paragraph]\n";
                totalCsvText += paragrahp.ExportToCsvText(spChar);
                totalCsvText += "\n";
            }
            return totalCsvText;
        }

        public bool ImportFromCsvText(string csvText, char spChar)
        {
            // Splitting on the marker and dropping empty pieces gives one block per paragraph. A
            // block with no section marker still adds a paragraph, but with no records it writes
            // nothing.
            string[] paragraphcCsvTexts = csvText.Split(new string[] { "[Paragraph]" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string paragraphCsvText in paragraphcCsvTexts)
            {
                CsvParagraph paragraph = new CsvParagraph();
                paragraph.ImportFromCsvText(paragraphCsvText, spChar);
                ParagraphList.Add(paragraph);
            }

            return true;
        }

        public bool WriteToGameObject( GameObject game_object, string componentTypeName )
        {
            // Paragraphs are applied in file order, so a later paragraph overwrites fields that an
            // earlier one also set.
            Component component = game_object.GetComponent(componentTypeName);
            foreach ( CsvParagraph paragraph in ParagraphList)
            {
                paragraph.WriteToComponent(component);
            }
            
            return true;
        }

        public bool ReadFromGameObject( GameObject game_object, string componentTypeName, string targetMemberPath )
        {
            Component component = game_object.GetComponent(componentTypeName);
            ParagraphList.Clear();

            // With an empty path the component itself is exported, and keys start at its own field
            // names.
            object rootObject = component;
            List<string> path = null;
            if (targetMemberPath != string.Empty)
            {
                rootObject = CsvMemberPorting.FindMemberPathData((object)component, targetMemberPath);
                path = CsvMemberPorting.StringPathToPath(targetMemberPath);
            }
            else
            {
                path = new List<string>();
            }

            return ReadFromRootData(rootObject, path);
        }

        /// <summary>
        /// A list becomes one List paragraph, and terminal values and structs are refused with a
        /// log message and false. Anything else is read as an object.
        /// </summary>
        private bool ReadFromRootData(object data, List<string> path)
        {
            ParagraphList.Clear();
            Type type = data.GetType();
            if ( data is IList )
            {
                return ReadFromList((IList)data, path);
            }
            else if (IsTerminalType(type) || IsStruct(type))
            {
                Debug.Log("Not supporting type");
                return false;
            }
            
            return ReadFromObject(data, path);
        }

        /// <summary>
        /// The member paragraph is added before the fields are read, so lists found inside the
        /// object add their List paragraphs after it.
        /// </summary>
        private bool ReadFromObject(object data, List<string> path)
        {
            CsvParagraph paragraph = new CsvParagraph();
            paragraph.ParagraphType = PARAGRAPH_TYPE.VertialMembers;
            paragraph.MemberPath = PathToStringPath(path);
            ParagraphList.Add(paragraph);
            JSONObject csvLines = paragraph.Lines;

            JSONObject csvLineObject = new JSONObject();
            csvLines.Add(csvLineObject);

            GetFiledDataFromObject(data, csvLineObject, path);

            // 만일 읽어들인 필드가 하나도 없다면 이 문단을 취소한다.
            if (paragraph.IsEmptyLines()) ParagraphList.Remove(paragraph);

            return true;
        }

        /// <summary>
        /// Writes one row per element with "ArrayIndex" first, followed by "Element" for terminal
        /// elements or by field-path columns for other elements. Element paths start empty, so the
        /// columns are relative to the element, as WriteToList expects.
        /// </summary>
        private bool ReadFromList(IList list, List<string> path)
        {
            CsvParagraph paragraph = new CsvParagraph();
            paragraph.ParagraphType = PARAGRAPH_TYPE.List;
            paragraph.MemberPath = PathToStringPath(path);
            JSONObject csvLines = paragraph.Lines;

            // 리스트 안의 값을 읽어들인다. CSV로 구성된다.
            List<string> objectPath = new List<string>();
            for (int listIndex = 0; listIndex < list.Count; ++listIndex)
            {
                path.Add(listIndex.ToString());
                object element = list[listIndex];
                // A null element is exported as an empty string in a string list, and otherwise as
                // a default-constructed element, so its row still gets columns.
                if (element == null) element = list is IList<string> ? (object)string.Empty : Activator.CreateInstance(GetListElementType(list.GetType()));
                Type elementType = element.GetType();

                JSONObject csvLineObject = new JSONObject();
                csvLineObject.AddField("ArrayIndex", listIndex.ToString());

                if (IsTerminalType(elementType))
                {
                    csvLineObject.AddField("Element", element.ToString());
                }
                else
                {
                    objectPath.Clear();
                    GetFiledDataFromObject(element, csvLineObject, objectPath);
                }

                csvLines.Add(csvLineObject);
                path.RemoveAt(path.Count - 1);
            }

            // The List paragraph is added after its elements are read, so paragraphs for lists
            // nested inside the elements come before it.
            ParagraphList.Add(paragraph);

            return true;
        }

        /// <summary>
        /// Differs from the CsvListPorting walk: null strings are written as empty text, and other
        /// null fields are skipped with no column. List-valued fields are not flattened into this
        /// record; they are exported as separate List paragraphs whose MemberPath is the current
        /// path.
        /// </summary>
        private void GetFiledDataFromObject(object data, JSONObject jsonFields, List<string> path)
        {
            FieldInfo[] fields = data.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
            foreach (var field in fields)
            {
                object fieldValue = field.GetValue(data);
                if (fieldValue == null && IsString(field.FieldType)) fieldValue = string.Empty;
                if (fieldValue == null) continue;
                Type fieldType = fieldValue.GetType();
                string fieldName = field.Name;
                // 현대 경로에 추가하고
                path.Add(fieldName);

                if (IsTerminalType(fieldType))
                {
                    jsonFields.AddField(PathToStringPath(path), fieldValue.ToString());
                }
                else if (fieldValue is IList)
                {
                    ReadFromList((IList)fieldValue, path);
                }
                else
                {
                    GetFiledDataFromObject(fieldValue, jsonFields, path);
                }
                // 현재 경로에서 제거한다.
                path.RemoveAt(path.Count - 1);
            }
        }
    }

    /// <summary>
    /// Used by WriteToList to skip records that are null or have no fields.
    /// </summary>
    public static bool IsEmptyLine(JSONObject csvLineObject)
    {
        if (csvLineObject == null) return true;
        if (csvLineObject.list == null) return true;
        if (csvLineObject.list.Count == 0) return true;

        return false;
    }

}
