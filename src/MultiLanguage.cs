/*
 * Gathers localized texts from the MultiLangText and MultiLangTextSource components on a set of
 * prefabs into one flat list, and later writes edited texts back into those components.
 * TraverseGameObject walks each prefab depth-first, builds a path of "/name" and "@Component"
 * segments, and passes each component to a callback that reads, writes or prints it. The flat
 * TextList can be exported and imported as JSON, as plain per-language lists, or as an XML
 * resource file whose names are the underscore-joined path and key. Static helpers look up a key
 * in the current game language, falling back to DefaultLang, and push the result into TextMesh
 * components at runtime.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Linq;

public class MultiLanguage : MonoBehaviour
{
	/// <summary>
	/// AddLanguage copies this code's text into each language it adds to an entry.
	/// </summary>
	public const string DefaultCode = "def";
	/// <summary>
	/// Fallback code for lookups: it is used when the requested code is empty or has no entry.
	/// </summary>
	public const string DefaultLang = "kor";
	public const LANGUAGE_TYPE DefaultLangType = LANGUAGE_TYPE.kor;
	public const string MultiStringTag = "m$";
	public const char MultiStringIndexTag = '$';
	/// <summary>
	/// A UI string that starts with this tag and contains MultiStringCloseTag carries a key between
	/// the two. For example, "m$(title)" gives the key "title".
	/// </summary>
	public const string MultiStringOpenTag = "m$(";
	public const string MultiStringCloseTag = ")";

	/// <summary>
	/// Relative directory that every export and import file is joined to with a backslash, so it
	/// resolves against the process working directory.
	/// </summary>
	private const string exportedPath = @"ResourceForge\languages\exported";


	/// <summary>
	/// Text in one language. Code is compared by exact string equality everywhere, and a FontSize
	/// of 0 means "use the owning entry's DefaultFontSize".
	/// </summary>
	[System.Serializable]
	public class CountryText
	{
		public string Code;
		public int FontSize;
		[Multiline]
		public string Text;

		/// <summary>
		/// A memberwise copy is enough here because every field is a value type or an immutable
		/// string, so the copy shares nothing mutable.
		/// </summary>
		public CountryText Duplicate()
		{
			return MemberwiseClone() as CountryText;
		}
		public JSONObject ToJsonObject()
		{
			JSONObject jsonObject = new JSONObject();
			jsonObject.AddField("Code", Code);
			jsonObject.AddField("FontSize", FontSize);
			jsonObject.AddField("Text", Text);
			return jsonObject;
		}
	}

	/// <summary>
	/// A keyed entry as it is stored inside a MultiLangText component, with one CountryText per
	/// language.
	/// </summary>
	[System.Serializable]
	public class TargetMultiText
	{
		public string Key = string.Empty;
		public int DefaultFontSize;
		public List<CountryText> MultiCountyText = new List<CountryText>();

		/// <summary>
		/// MemberwiseClone alone would share the language list, so a new list of duplicated
		/// CountryTexts is built. Edits to the copy then never reach the original.
		/// </summary>
		public TargetMultiText Duplicate()
		{
			TargetMultiText targetMultiText = MemberwiseClone() as TargetMultiText;
			targetMultiText.MultiCountyText = new List<CountryText>();
			foreach (CountryText text in MultiCountyText)
			{
				CountryText duplicatedText = text.Duplicate();
				targetMultiText.MultiCountyText.Add(duplicatedText);
			}
			return targetMultiText;
		}
	
		/// <summary>
		/// Uses the language of the current GameInfo. When there is no GameInfo it returns empty
		/// text with size 0.
		/// </summary>
		public ProperLangText ToText()
		{
			GameInfo gameInfo = GameInfo.GetGameInfo();
			if (gameInfo != null)
			{
				return ToProperLangText(this, gameInfo.Language);
			}
			return new ProperLangText() { Text = string.Empty, FontSize = 0 };
		}
	}

	/// <summary>
	/// Flat-list form of an entry, identified by Path and Key together. Entries read from a
	/// MultiLangTextSource get the literal Key "MultiLangTextSource".
	/// </summary>
	[System.Serializable]
	public class TargetPathMultiText
	{
		public string Path = string.Empty;			// combined path
		public string Key = string.Empty;

		public int DefaultFontSize;
		public List<CountryText> MultiCountyText = new List<CountryText>();

		/// <summary>
		/// The target keeps its own list instance: the list is cleared and refilled with copies, so
		/// it shares no CountryText objects with this entry.
		/// </summary>
		public void CopyTo(TargetMultiText targetMultiText)
		{
			// path is excepted
			targetMultiText.Key = Key;
			targetMultiText.DefaultFontSize = DefaultFontSize;
			targetMultiText.MultiCountyText.Clear();
			foreach (CountryText text in MultiCountyText)
			{
				CountryText duplicatedText = text.Duplicate();
				targetMultiText.MultiCountyText.Add(duplicatedText);
			}
		}
	}

	/// <summary>
	/// A named group of prefabs to traverse. When LoadAllFromFolder is set, LoadFamilyPrefabs
	/// replaces Prefabs with the GameObjects in the Resources folder named FamilyName.
	/// </summary>
	[System.Serializable]
	public class PrefabFamily
	{
		public bool LoadAllFromFolder;
		public string FamilyName = string.Empty;
		public List<GameObject> Prefabs = new List<GameObject>();
	}

	/// <summary>
	/// The root set that every print, read and write pass walks over.
	/// </summary>
	public List<PrefabFamily> PrefabFamilyList = new List<PrefabFamily>();

	public List<TargetPathMultiText> TextList = new List<TargetPathMultiText>();		// will read from prefabs.

	/// <summary>
	/// Disabling stops Unity's per-frame callbacks on this component. The public methods still run
	/// when called directly.
	/// </summary>
	void Awake()
	{
		enabled = false;
	}
	/// <summary>
	/// Full paths already met during one ReadFromPrefabs pass. It exists only to log repeated paths
	/// and is cleared before and after each pass.
	/// </summary>
	List<string> ReadingTextListPathList = new List<string>();

	private string PathToStringPath(List<string> path)
	{
		string pathString = string.Empty;
		foreach (string t in path)
			pathString += t;
		return pathString;
	}

	private string PathToMemberStringPath(List<string> path)
	{
		string pathString = string.Empty;

		foreach (string t in path)
		{
			string firstLetter = t.Substring(0, 1);
			if (firstLetter != "@" &&
				firstLetter != ".")
				continue;

			pathString += t;
		}
		return pathString;
	}

	/// <summary>
	/// Returns true only for a string value that begins with the open tag and contains a close tag
	/// anywhere after it.
	/// </summary>
	private bool IsMultiString(object data)
	{
		if (data == null)
			return false;
		if (typeof(string) != data.GetType())
			return false;

		string multiString = (string)data;

		if (multiString.IndexOf(MultiStringOpenTag) != 0)
			return false;
		if (multiString.IndexOf(MultiStringCloseTag) == -1)
			return false;

		return true;
	}
	/// <summary>
	/// Splits on '$': "m$3$Hello" gives ["m", "3", "Hello"], so this returns "3". Input with fewer
	/// than two slices returns an empty string.
	/// </summary>
	private string GetLinkedIndexFromUiText(string text)
	{
		string[] slices = text.Split(MultiStringIndexTag);
		if (1 < slices.Length)
		{
			return slices[1];
		}
		return string.Empty;
	}
	/// <summary>
	/// For "m$3$Hello" this returns "Hello". A '$' inside the displayed text would cut it at that
	/// point, because only slice 2 is returned.
	/// </summary>
	private string GetDisplayingTextFromUiText(string text)
	{
		string[] slices = text.Split(MultiStringIndexTag);
		if (2 < slices.Length)
		{
			return slices[2];
		}
		return string.Empty;
	}

	/// <summary>
	/// FontSize is left at 0, so lookups fall back to the entry's DefaultFontSize.
	/// </summary>
	private CountryText MakeCountryText(string countryCode, string text)
	{
		CountryText newCountryText = new CountryText();
		newCountryText.Code = countryCode;
		newCountryText.Text = text;
		return newCountryText;
	}
	/// <summary>
	/// Reads a code written as a "&lt;xxx&gt;" prefix. "&lt;eng&gt;Hello" gives "eng"; input
	/// shorter than five characters, or without the brackets at positions 0 and 4, gives an empty
	/// string.
	/// </summary>
	private string GetCountryCodeFromCountryText(string text)
	{
		if (text.Length < 5)
		{
			return string.Empty;
		}
		if (text.Substring(0, 1) != "<" ||
			text.Substring(4, 1) != ">")
		{
			return string.Empty;
		}
		return text.Substring(1, 3);
	}
	/// <summary>
	/// Builds the form that the two split helpers above read: (3, "Hello") gives "m$3$Hello".
	/// </summary>
	private string MakeUiText(int elementIndex, string text)
	{
		return MultiStringTag + elementIndex + MultiStringIndexTag + text;
	}

	/// <summary>
	/// One path list is shared by the whole walk. "/name" is pushed on entry and popped on exit,
	/// and each component segment is present only during its own callback. MultiLangText is visited
	/// before MultiLangTextSource, and both before the children. The change flag is passed by ref
	/// so any callback can set it.
	/// </summary>
	void TraverseGameObject(GameObject targetObject, List<string> path, TraverseCallback traverseCallback, ref bool targetObjectIsChanged)
	{
		path.Add("/" + targetObject.name);
		{
			MultiLangText multiLangText = targetObject.GetComponent<MultiLangText>();
			if (multiLangText != null)
			{
				path.Add("@MultiLangText");

				string resultText;
				traverseCallback(targetObject, path, multiLangText, out resultText, ref targetObjectIsChanged);
				// Pops the component segment before the next component or child is visited;
				// without it the segments would pile up into every later path.
				path.RemoveAt(path.Count - 1);
			}
		}

		{
			MultiLangTextSource multiLangTextSource = targetObject.GetComponent<MultiLangTextSource>();
			if (multiLangTextSource != null)
			{
				path.Add("@MultiLangTextSource");
				string resultText;
				traverseCallback(targetObject, path, multiLangTextSource, out resultText, ref targetObjectIsChanged);
				path.RemoveAt(path.Count - 1);
			}
		}

		// Enumerating a Transform yields only its direct children, and the recursion covers deeper
		// levels.
		foreach (Transform traformChild in targetObject.transform)
		{
			TraverseGameObject(traformChild.gameObject, path, traverseCallback, ref targetObjectIsChanged);
		}
		path.RemoveAt(path.Count - 1);
	}

	/// <summary>
	/// Each prefab gets a fresh path and change flag. The flag is not read after the traversal.
	/// </summary>
	void TraverseAllGameObject(TraverseCallback traverseCallback)
	{
		foreach (PrefabFamily prefabFamily in PrefabFamilyList)
		{
			foreach (GameObject prefab in prefabFamily.Prefabs)
			{
				bool prefabIsChanged = false;
				TraverseGameObject(prefab, new List<string>(), traverseCallback, ref prefabIsChanged);
			}
		}
	}

	public void Print()
	{
		TraverseAllGameObject(PrintCallback);
	}

	/// <summary>
	/// Logs the object, its full and member paths and the component's string form. resultText is
	/// assigned only because the delegate declares it as an out parameter.
	/// </summary>
	void PrintCallback(GameObject game_object, List<string> path, object data, out string resultText, ref bool targetObjectIsChanged)
	{
		resultText = data.ToString();
		CDebug.Log("GameObject:" + game_object);
		CDebug.Log("path:" + PathToStringPath(path));
		CDebug.Log("member path:" + PathToMemberStringPath(path));
		CDebug.Log("string value:" + data.ToString());
	}

	/// <summary>
	/// Prefabs is replaced only when the folder yields at least one GameObject, so an empty or
	/// missing folder leaves the hand-assigned list in place.
	/// </summary>
	public void LoadFamilyPrefabs()
	{
		foreach (PrefabFamily prefabFamily in PrefabFamilyList)
		{
			if (true == prefabFamily.LoadAllFromFolder)
			{
				List<GameObject> loadedAssets = new List<GameObject>();
				LoadAll(prefabFamily.FamilyName, loadedAssets);
				if (0 < loadedAssets.Count)
				{
					prefabFamily.Prefabs = loadedAssets;
				}
			}
		}
	}
	/// <summary>
	/// Appends to the given list without clearing it, and skips loaded assets that are not
	/// GameObjects.
	/// </summary>
	public void LoadAll(string folderName, List<GameObject> prefabs)
	{
		Object[] objects = Resources.LoadAll(folderName);

		foreach (Object o in objects)
		{
			GameObject prefabObject = o as GameObject;
			if (prefabObject != null)
			{
				prefabs.Add(prefabObject);
			}
		}
	}


	/// <summary>
	/// Rebuilds TextList from scratch. Any edits in TextList that were not written back with
	/// WriteToPrefabs are discarded.
	/// </summary>
	public void ReadFromPrefabs()
	{
		TextList.Clear();
		ReadingTextListPathList.Clear();
		TraverseAllGameObject(ReadFromMultiLangTextCallback);
		ReadingTextListPathList.Clear();
	}


	/// <summary>
	/// Merges TextList into the components. Component entries and languages that have no
	/// counterpart in TextList stay as they are.
	/// </summary>
	public void WriteToPrefabs()
	{
		TraverseAllGameObject(WriteToMultiLangTextCallback);
	}

	/// <summary>
	/// Returns the index of the first CountryText with this exact code, or -1. Later entries with
	/// the same code are never seen by lookups.
	/// </summary>
	private static int FindCountryStringIndex(List<CountryText> textList, string countryCode)
	{
		return textList.FindIndex(x => x.Code == countryCode);
	}

	/// <summary>
	/// Applies each text of texts1 to texts0 in order. The flag is true if at least one of them
	/// added or changed something.
	/// </summary>
	private void MergeMultiTextList(List<CountryText> texts0, List<CountryText> texts1, out bool targetIsChanged)
	{
		targetIsChanged = false;
		
		for (int i = 0; i < texts1.Count; ++i)
		{
			bool isChanged;
			MergeMultiTextList(texts0, texts1[i], out isChanged);

			if (isChanged == true)
				targetIsChanged = true;
		}
	}

	/// <summary>
	/// A code that is missing is appended as a copy. A code that exists has only its Text
	/// overwritten; its FontSize and all other codes in texts0 stay as they are. For example, with
	/// texts0 {kor:"A"}, merging {eng:"B"} appends eng, and merging {kor:"C"} turns kor into "C".
	/// </summary>
	private void MergeMultiTextList(List<CountryText> texts0, CountryText text, out bool targetIsChanged)
	{
		targetIsChanged = false;

		int index = FindCountryStringIndex(texts0, text.Code);
		if (index == -1)
		{
			CountryText newText = text.Duplicate() as CountryText;
			texts0.Add(newText);
			targetIsChanged = true;
		}
		else
		{
			if (texts0[index].Text != text.Text)
			{
				texts0[index].Text = text.Text;
				targetIsChanged = true;
			}
		}
	}

	/// <summary>
	/// The write direction: TextList is the source and the component is the target. The flag is
	/// raised when an entry is added or any text changes.
	/// </summary>
	void WriteToMultiLangTextCallback(GameObject game_object, List<string> path, object data, out string resultText, ref bool targetObjectIsChanged)
	{
		resultText = string.Empty;

		// find current object
		if (typeof(MultiLangText) == data.GetType())
		{
			MultiLangText multiLangText = (MultiLangText)data;
			if (multiLangText == null)
				return;

			string fullPath = PathToStringPath(path);
			string memberPath = PathToMemberStringPath(path);

			// for every duplicated path...
			for (int index = 0; index < TextList.Count; ++index)
			{
				// Searches from position index onward and stops the loop at the first pass that
				// finds no further entry with this path. Because merging is repeatable, finding
				// the same entry again makes no further change.
				int textListIndex = TextList.FindIndex(index, x => x.Path == fullPath);
				if (textListIndex == -1)
					break;

				// The component's entry is matched by Key alone, because the path is already fixed
				// to this component.
				int currentIndex = multiLangText.TextList.FindIndex(x => x.Key == TextList[textListIndex].Key);
				if (currentIndex == -1)
				{
					// add new
					TargetMultiText newTargetMulitLang = new TargetMultiText();
					multiLangText.TextList.Add(newTargetMulitLang);
					currentIndex = multiLangText.TextList.Count - 1;				// tricky

					newTargetMulitLang.Key = TextList[textListIndex].Key;			// update key!!
					targetObjectIsChanged = true;
				}

				bool isChanged;
				// Copies the TextList texts into the component entry. Languages present only on
				// the component are kept.
				MergeMultiTextList(multiLangText.TextList[currentIndex].MultiCountyText, TextList[textListIndex].MultiCountyText, out isChanged);

				if (isChanged == true)
				{
					Debug.Log(fullPath);
					targetObjectIsChanged = true;
				}

				// Checks the TextList side for repeated codes, because that side was just merged
				// in.
				PrintWarningForDuplicatedCountry(TextList[textListIndex].MultiCountyText, fullPath);
			}
		}
		else if (typeof(MultiLangTextSource) == data.GetType())
		{
			MultiLangTextSource multiLangTextSource = (MultiLangTextSource)data;
			if (multiLangTextSource == null)
				return;

			string fullPath = PathToStringPath(path);
			string memberPath = PathToMemberStringPath(path);

			int textListIndex = TextList.FindIndex(x => x.Path == fullPath);
			if (textListIndex == -1)
				return;

			bool isChanged;
			MergeMultiTextList(multiLangTextSource.MultiCountyText, TextList[textListIndex].MultiCountyText, out isChanged);

			if (isChanged == true)
			{
				Debug.Log(fullPath);
				targetObjectIsChanged = true;
			}

			PrintWarningForDuplicatedCountry(TextList[textListIndex].MultiCountyText, fullPath);
		}
	}
	/// <summary>
	/// The read direction: component texts are merged into TextList. The flag parameter is not
	/// touched here.
	/// </summary>
	void ReadFromMultiLangTextCallback(GameObject game_object, List<string> path, object data, out string resultText, ref bool targetObjectIsChanged)
	{
		resultText = string.Empty;

		// find current object
		if (typeof(MultiLangText) == data.GetType())
		{
			MultiLangText multiLangText = (MultiLangText)data;
			if (multiLangText == null)
				return;
			string fullPath = PathToStringPath(path);

			// Two objects reach the same full path when siblings share a name. The path is still
			// processed, so both components feed the same TextList entries.
			if (ReadingTextListPathList.FindIndex(x => x == fullPath) != -1)
			{
				Debug.Log("error: same path" + fullPath);
			}
			ReadingTextListPathList.Add(fullPath);

			foreach (TargetMultiText targetMultiText in multiLangText.TextList)
			{
				// An empty key cannot be told apart from other entries, so such entries are left
				// out of TextList.
				if (targetMultiText.Key == string.Empty)
				{
					Debug.Log("Skip empty key: " + fullPath);
					continue;
				}

				// Since TextList is cleared before the pass, a match here means the same path and
				// key were already read earlier in this pass.
				int textIndex = TextList.FindIndex(x => x.Path == fullPath && x.Key == targetMultiText.Key);
				if (textIndex == -1)
				{
					textIndex = TextList.Count;
					TargetPathMultiText newTargetPathMultiText = new TargetPathMultiText();

					newTargetPathMultiText.Path = fullPath;
					newTargetPathMultiText.Key = targetMultiText.Key;
					TextList.Add(newTargetPathMultiText);
				}
				else
				{
					Debug.Log("error: same path and key. path=" + fullPath + ", key=" + targetMultiText.Key);
				}


				bool isChanged;
				// On a repeated path and key, the later object's texts overwrite the shared codes
				// and its extra codes are appended.
				MergeMultiTextList(TextList[textIndex].MultiCountyText, targetMultiText.MultiCountyText, out isChanged);

				PrintWarningForDuplicatedCountry(targetMultiText.MultiCountyText, fullPath);

			}
		}
		else if (typeof(MultiLangTextSource) == data.GetType())
		{
			MultiLangTextSource multiLangTextSource = (MultiLangTextSource)data;
			if (multiLangTextSource == null)
				return;
			string fullPath = PathToStringPath(path);

			// Source entries are matched by Path only, and new ones get the fixed Key
			// "MultiLangTextSource".
			int textIndex = TextList.FindIndex(x => x.Path == fullPath);
			if (textIndex == -1)
			{
				textIndex = TextList.Count;
				TargetPathMultiText targetPathMultiText = new TargetPathMultiText();
				targetPathMultiText.Path = fullPath;
				targetPathMultiText.Key = "MultiLangTextSource";
				TextList.Add(targetPathMultiText);
			}

			bool isChanged;
			MergeMultiTextList(TextList[textIndex].MultiCountyText, multiLangTextSource.MultiCountyText, out isChanged);

			if (isChanged == true)
			{
				CDebug.Log(fullPath);
			}

			PrintWarningForDuplicatedCountry(multiLangTextSource.MultiCountyText, fullPath);
		}
	}



	/// <summary>
	/// For "m$(title)" the begin index is 3 and the end index is 8, so the key is Substring(3, 5),
	/// which is "title". Text that does not start with the open tag gives an empty key.
	/// </summary>
	private static string GetKeyFromUiText(string uiText)
	{
		if (uiText.IndexOf(MultiStringOpenTag) != 0)
			return string.Empty;
		if (uiText.IndexOf(MultiStringCloseTag) == -1)
			return string.Empty;

		int begin = MultiStringOpenTag.Length;
		int end = uiText.IndexOf(MultiStringCloseTag);
		string key = uiText.Substring(begin, end - begin);
		return key;
	}

	/// <summary>
	/// The text and font size resolved for one language.
	/// </summary>
	public class ProperLangText
	{
		public string Text = string.Empty;
		public int FontSize;
	}

	/// <summary>
	/// If no text is found, the result is empty text with size 0. A DefaultFontSize of 0 forces
	/// size 0 even when the language has its own size. Otherwise a language size of 0 is replaced
	/// by the default. For example, default 24 with eng size 0 gives 24; default 24 with eng size
	/// 30 gives 30; default 0 with eng size 30 gives 0.
	/// </summary>
	private static ProperLangText ToProperLangText(TargetMultiText targetMultiText, string countryCode)
	{
		ProperLangText properLangText = MultiListToProperLangText(targetMultiText.MultiCountyText, countryCode);

		if (properLangText == null)
		{
			properLangText = new ProperLangText();
			properLangText.Text = string.Empty;
			properLangText.FontSize = 0;
			return properLangText;
		}

		if (targetMultiText.DefaultFontSize == 0)
		{
			properLangText.FontSize = 0;
		}
		else
		{
			if (properLangText.FontSize == 0)
			{
				properLangText.FontSize = targetMultiText.DefaultFontSize;
			}
		}
		return properLangText;
	}

	/// <summary>
	/// Applies the same size rule as the TargetMultiText overload, using the source component's own
	/// list and DefaultFontSize.
	/// </summary>
	private static ProperLangText ToProperLangText(MultiLangTextSource multiLangTextSource, string countryCode)
	{
		ProperLangText properLangText = MultiListToProperLangText(multiLangTextSource.MultiCountyText, countryCode);

		if (properLangText == null)
		{
			properLangText = new ProperLangText();
			properLangText.Text = string.Empty;
			properLangText.FontSize = 0;
			return properLangText;
		}

		if (multiLangTextSource.DefaultFontSize == 0)
		{
			properLangText.FontSize = 0;
		}
		else
		{
			if (properLangText.FontSize == 0)
			{
				properLangText.FontSize = multiLangTextSource.DefaultFontSize;
			}
		}
		return properLangText;
	}

	/// <summary>
	/// An empty code is treated as DefaultLang. The requested code is tried first, then
	/// DefaultLang. For example, with "jpn" missing and "kor" present, the index of "kor" is
	/// returned. If DefaultLang itself was requested and is missing, the result is -1 with no
	/// second search.
	/// </summary>
	private static int FindProperLangTextIndex(List<CountryText> multiCountryText, string countryCode, out string foundCountryCode)
	{
		foundCountryCode = string.Empty;
		if (countryCode == string.Empty)
			countryCode = DefaultLang;

		int index = FindCountryStringIndex(multiCountryText, countryCode);
		if (index == -1)
		{
			if (countryCode == DefaultLang)
				return -1;
			index = FindCountryStringIndex(multiCountryText, DefaultLang);
		}

		if (index != -1)
		{
			foundCountryCode = countryCode;
		}

		return index;
	}

	/// <summary>
	/// Returns a new ProperLangText copied from the found entry, or null when neither the code nor
	/// DefaultLang is present.
	/// </summary>
	private static ProperLangText MultiListToProperLangText(List<CountryText> multiCountryText, string countryCode)
	{
		// query target index
		string foundCountryCode;
		int index = FindProperLangTextIndex(multiCountryText, countryCode, out foundCountryCode);

		if (index == -1)
			return null;

		ProperLangText properLangText = new ProperLangText();
		properLangText.Text = multiCountryText[index].Text;
		properLangText.FontSize = multiCountryText[index].FontSize;
		return properLangText;
	}

	/// <summary>
	/// Checks only the exact game language, without the DefaultLang fallback that KeyToText uses.
	/// It returns false when the component, the key or GameInfo is missing.
	/// </summary>
	public static bool HasKeyText(GameObject game_object, string key)
	{
		MultiLangText multiLangText = game_object.GetComponent<MultiLangText>();
		if (multiLangText != null)
		{
			TargetMultiText targetMultiText = multiLangText.TextList.Find(x => x.Key == key);
			if (targetMultiText != null)
			{
				GameInfo gameInfo = GameInfo.GetGameInfo();
				if (gameInfo != null)
				{
					int foundIndex = FindCountryStringIndex(targetMultiText.MultiCountyText, gameInfo.Language);
					return foundIndex != -1;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// A missing component, key or GameInfo gives back the key itself as the text, with size 0. A
	/// found key whose language and DefaultLang are both absent gives empty text instead.
	/// </summary>
	public static ProperLangText KeyToText(GameObject game_object, string key)
	{
		MultiLangText multiLangText = game_object.GetComponent<MultiLangText>();
		if (multiLangText != null)
		{
			TargetMultiText targetMultiText = multiLangText.TextList.Find(x => x.Key == key);
			if (targetMultiText != null)
			{
				GameInfo gameInfo = GameInfo.GetGameInfo();
				if (gameInfo != null)
				{
					return ToProperLangText(targetMultiText, gameInfo.Language);
				}
			}
		}
		return new ProperLangText() { FontSize = 0, Text = key };
	}


	/// <summary>
	/// Uses the same fallback as KeyToText but returns only the text, and an empty string on any
	/// miss.
	/// </summary>
	public static string KeyToPlainText(GameObject game_object, string key)
	{
		MultiLangText multiLangText = game_object.GetComponent<MultiLangText>();
		if (multiLangText != null)
		{
			TargetMultiText targetMultiText = multiLangText.TextList.Find(x => x.Key == key);
			if (targetMultiText != null)
			{
				GameInfo gameInfo = GameInfo.GetGameInfo();
				if (gameInfo != null)
				{
					string foundCountryCode = string.Empty;
					int foundIndex = FindProperLangTextIndex(targetMultiText.MultiCountyText, gameInfo.Language, out foundCountryCode);
					if (foundIndex == -1)
						return string.Empty;

					return targetMultiText.MultiCountyText[foundIndex].Text;
				}
			}
		}
		return string.Empty;
	}



	/// <summary>
	/// A string without the marker is returned unchanged as the text, with size 0.
	/// </summary>
	public static ProperLangText ToText(GameObject game_object, string uiText)
	{
		string key = GetKeyFromUiText(uiText);
		if (key != string.Empty)
		{
			return KeyToText(game_object, key);
		}
		return new ProperLangText() { FontSize = 0, Text = uiText };
	}


	/// <summary>
	/// FindObjectsOfType returns only active objects, so inactive roots and everything under them
	/// are skipped. Objects under an active root are reached through the recursion whether or not
	/// they are active.
	/// </summary>
	public static void SwitchTextMeshText(string countryCode)
	{
		GameObject[] rootObjects = GameObject.FindObjectsOfType<GameObject>();
		foreach (GameObject o in rootObjects)
		{
			if (o != o.transform.root.gameObject)
				continue;

			SwitchTextMeshText(o.transform, countryCode);
		}
	}

	/// <summary>
	/// Handles this transform's MultiLangText and MultiLangTextSource, then recurses into every
	/// child.
	/// </summary>
	private static void SwitchTextMeshText(Transform targetTransform, string countryCode)
	{
		MultiLangText multiLangText = targetTransform.gameObject.GetComponent<MultiLangText>();
		if (multiLangText != null)
		{
			SwitchTextMeshText(multiLangText, countryCode);
		}
		MultiLangTextSource multiLangTextSource = targetTransform.gameObject.GetComponent<MultiLangTextSource>();
		if (multiLangTextSource != null)
		{
			SwitchMultiLangTextSource(multiLangTextSource, countryCode);
		}
		foreach (Transform childTransform in targetTransform)
		{
			SwitchTextMeshText(childTransform, countryCode);
		}
	}

	/// <summary>
	/// Only the entry whose Key is "TextMesh" is applied. The language comes from the argument, not
	/// from GameInfo.
	/// </summary>
	public static void SwitchTextMeshText(MultiLangText multiLangText, string countryCode)
	{
		if (multiLangText != null)
		{
			int index = multiLangText.TextList.FindIndex(x => x.Key == "TextMesh");
			if (index != -1)
			{
				TextMesh textMesh = multiLangText.gameObject.GetComponent<TextMesh>();
				ProperLangText properLangText = ToProperLangText(multiLangText.TextList[index], countryCode);

				SwitchTextMeshText(textMesh, properLangText.Text, properLangText.FontSize);
			}	
		}
	}

	/// <summary>
	/// When a TextMeshStringCopyer is present it gets both the text and the font size. A plain
	/// TextMesh gets only the text, and the size is dropped.
	/// </summary>
	private static void SwitchTextMeshText(TextMesh textMesh, string langText, int fontSize)
	{
		if (textMesh == null)
		{
			return;
		}
			
		TextMeshStringCopyer textMeshStr = textMesh.gameObject.GetComponent(typeof(TextMeshStringCopyer)) as TextMeshStringCopyer;
		if (textMeshStr != null)
		{
			textMeshStr.SetText(langText, fontSize);
			return;
		}
		else
		{
			textMesh.text = langText;
		}
	}


	/// <summary>
	/// Resolves the text once and applies it to every target. Null targets and targets without a
	/// TextMesh are skipped.
	/// </summary>
	public static void SwitchMultiLangTextSource(MultiLangTextSource multiLangTextSource, string countryCode)
	{
		if (multiLangTextSource == null)
			return;

		ProperLangText properLangText = ToProperLangText(multiLangTextSource, countryCode);

		foreach (GameObject targetObject in multiLangTextSource.TargetObjects)
		{
			if (targetObject == null)
				continue;

			TextMesh textMesh = targetObject.GetComponent<TextMesh>();
			if (textMesh == null)
				continue;

			SwitchTextMeshText(textMesh, properLangText.Text, properLangText.FontSize);
		}
	}

	private static void PrintWarningForDuplicatedCountry(List<CountryText> multiCountyText, string fullPath)
	{
		if (HasDuplicatedCountry(multiCountyText))
		{
			Debug.Log("!!! Duplicated Country code:" + fullPath);
		}
	}

	/// <summary>
	/// Compares every pair of entries, so it finds any repeated code wherever it sits in the list.
	/// </summary>
	private static bool HasDuplicatedCountry(List<CountryText> multiCountyText)
	{
		for (int i = 0; i < multiCountyText.Count; ++i)
		{
			for (int j = i + 1; j < multiCountyText.Count; ++j)
			{
				if (multiCountyText[i].Code == multiCountyText[j].Code)
					return true;
			}
		}
		return false;
	}



	/// <summary>
	/// Writes Path, Key and each language's Code and Text. No font sizes are written, so entries
	/// read back through JsonToTextList have every size at 0.
	/// </summary>
	private JSONObject ToJsonTargetMultiText(TargetPathMultiText targetPathMultiText)
	{
		JSONObject singleText = new JSONObject();
		singleText.AddField("Path", targetPathMultiText.Path);
		singleText.AddField("Key", targetPathMultiText.Key);
		
		List<JSONObject> countryTexts = new List<JSONObject>();
		foreach (CountryText countryText in targetPathMultiText.MultiCountyText)
		{
			JSONObject jsonObject = new JSONObject();
			jsonObject.AddField("Code", countryText.Code);
			jsonObject.AddField("Text", countryText.Text);
			countryTexts.Add(jsonObject);
		}
		singleText.AddField("MultiCountyText", new JSONObject(countryTexts.ToArray()));
		return singleText;
	}
	/// <summary>
	/// Writes all entries as one pretty-printed JSON array to languages.txt, replacing any earlier
	/// file.
	/// </summary>
	public void ExportTextList()
	{
		List<JSONObject> jsonSingleObjects = new List<JSONObject>();
		foreach (TargetPathMultiText targetPathMultiText in TextList)
		{
			JSONObject jsonSingleText = ToJsonTargetMultiText(targetPathMultiText);
			jsonSingleObjects.Add(jsonSingleText);
		}
		JSONObject jsonTargetMultiText = new JSONObject(jsonSingleObjects.ToArray());
		string textList = jsonTargetMultiText.print(true);
		SaveTextList(textList);
	}

	/// <summary>
	/// An empty or missing file ends the import. Entries that are new by Path and Key are added
	/// exactly as parsed.
	/// </summary>
	public void ImportTextList()
	{
		string textList = LoadTextList("languages.txt");
		if (textList == string.Empty)
		{
			CDebug.Log("not exist language.txt");
			return;
		}

		JSONObject jsonObject = new JSONObject(textList);
		List<TargetPathMultiText> importingObjects = JsonToTextList(jsonObject);

		CDebug.Log("text list");
		foreach (TargetPathMultiText importingObject in importingObjects)
		{
			if (importingObject == null)
				continue;

			// Imported entries are matched by Path and Key together, and only their texts are
			// merged.
			int originalIndex = TextList.FindIndex(x => x != null && x.Path == importingObject.Path && x.Key == importingObject.Key);
			if (originalIndex == -1)
			{
				TextList.Add(importingObject);
			}
			else
			{
				bool isChanged;
				MergeMultiTextList(TextList[originalIndex].MultiCountyText, importingObject.MultiCountyText, out isChanged);
			}
		}

	}

	/// <summary>
	/// Builds a table from the keyCode text to the valueCode text, keeping only the first entry for
	/// each key text. An entry without keyCode uses "" as its key. For example, two entries with
	/// kor "A" mapping to "X" and then "Y" keep only "X". The values are written one per line to
	/// valueCode.txt, and the same values in brackets to valueCode_p.txt.
	/// </summary>
	public void ExportThinTextList(string keyCode, string valueCode)
	{
		// for key
		Dictionary<string, string> uniqTextList = new Dictionary<string, string>();
		foreach (TargetPathMultiText targetPathMultiText in TextList)
		{
			string firstCode = string.Empty;
			string secondCode = string.Empty;
			{
				int firstIndex = FindCountryStringIndex(targetPathMultiText.MultiCountyText, keyCode);
				if (firstIndex != -1)
				{
					firstCode = targetPathMultiText.MultiCountyText[firstIndex].Text;
				}
			}
			{
				int secondIndex = FindCountryStringIndex(targetPathMultiText.MultiCountyText, valueCode);
				if (secondIndex != -1)
				{
					secondCode = targetPathMultiText.MultiCountyText[secondIndex].Text;
				}
			}
			if (uniqTextList.ContainsKey(firstCode))
				continue;
			uniqTextList.Add(firstCode, secondCode);
		}

		string exportingText = string.Empty;
		string exportingPlainText = string.Empty;
		foreach (KeyValuePair<string, string> pair in uniqTextList)
		{
			exportingText += pair.Value + "\r\n";
			exportingPlainText += "[" + pair.Value + "]" + "\r\n";
		}
		SaveTextList(exportingText, valueCode + ".txt");
		SaveTextList(exportingPlainText, valueCode + "_p.txt");
	}

	/// <summary>
	/// For example, "/Root/Label@MultiLangText" with key "TextMesh" becomes
	/// "_Root_Label_MultiLangText_TextMesh". Different paths that differ only in these characters
	/// collapse to the same name.
	/// </summary>
	private string ToUnderBarPath(string path, string lastKey)
	{
		path = path.Replace('/', '_');
		path = path.Replace('|', '_');
		path = path.Replace('@', '_');
		path = path.Replace('.', '_');
		path = path + "_" + lastKey;
		return path;

	}

	/// <summary>
	/// For example, "&lt;color=#abc123&gt;Hi&lt;/color&gt;" becomes "(s_color=abc123)Hi(e_color)".
	/// The search restarts after the inserted text so the same tag is not found again, and a tag
	/// with no closing "&gt;" is logged and stops the loop.
	/// </summary>
	private string ReplaceXmlColorToUglyXmlColor(string inputText)
	{
		string replaced = inputText;
		int searchPosition = 0;
		for (; ; )
		{
			int found = replaced.IndexOf("<color=#", searchPosition);
			if (found == -1)
				break;
			int end = replaced.IndexOf(">", found);
			if (end == -1)
			{
				Debug.Log("wrong color format:" + replaced);
				break;
			}
			int valueBegin = found + ("<color=#").Length;
			string colorHex = replaced.Substring(valueBegin, end - valueBegin);
			replaced = replaced.Remove(found, (end - found) + (">").Length);

			string changed = "(s_color=" + colorHex + ")";
			replaced = replaced.Insert(found, changed);
			searchPosition = found + changed.Length;
			if (replaced.Length <= searchPosition) // securely
				break;
		}

		replaced = replaced.Replace("</color>", "(e_color)");
		return replaced;
	}

	/// <summary>
	/// The inverse of ReplaceXmlColorToUglyXmlColor: "(s_color=abc123)Hi(e_color)" becomes
	/// "&lt;color=#abc123&gt;Hi&lt;/color&gt;".
	/// </summary>
	private string ReplaceUglyXmlColorToXmlColor(string inputText)
	{
		string replaced = inputText;
		int searchPosition = 0;
		for (; ; )
		{
			int found = replaced.IndexOf("(s_color=", searchPosition);
			if (found == -1)
				break;
			int end = replaced.IndexOf(")", found);
			if (end == -1)
			{
				Debug.Log("wrong color format:" + replaced);
				break;
			}
			int valueBegin = found + ("(s_color=").Length;
			string colorHex = replaced.Substring(valueBegin, end - valueBegin);
			replaced = replaced.Remove(found, (end - found) + (")").Length);
		
			string changed = "<color=#" + colorHex + ">";
			replaced = replaced.Insert(found, changed);
			searchPosition = found + changed.Length;

			if (replaced.Length <= searchPosition) // securely
				break;
		}

		replaced = replaced.Replace("(e_color)", "</color>");

		return replaced;
	}

	/// <summary>
	/// The first pass maps each distinct targetCode text to the underscore name of the first entry
	/// that has it. Entries lacking targetCode contribute the empty text once. The second pass
	/// inverts the map to name → text and writes it to targetCode.xml.
	/// </summary>
	public void ExportThinXml(string targetCode)
	{
		Dictionary<string, string> textList = new Dictionary<string, string>();
		foreach (TargetPathMultiText targetPathMultiText in TextList)
		{
			string langText = string.Empty;
			int langTextIndex = FindCountryStringIndex(targetPathMultiText.MultiCountyText, targetCode);
			if (langTextIndex != -1)
			{
				langText = targetPathMultiText.MultiCountyText[langTextIndex].Text;
				// Color tags are rewritten to the "(s_color=...)" form so that exported texts
				// carry no angle brackets. Other markup characters are escaped when the XML is
				// written.
				langText = ReplaceXmlColorToUglyXmlColor(langText);
			}

			if (textList.ContainsKey(langText))
				continue;

			string keyPath = ToUnderBarPath(targetPathMultiText.Path, targetPathMultiText.Key);
			textList.Add(langText, keyPath);

		}

		//langText to keyPath monophonic.
		Dictionary<string, string> monophonicPath = new Dictionary<string, string>();
		foreach (KeyValuePair<string, string> pair in textList)
		{
			// duplicated,... skip....
			if (textList.ContainsKey(pair.Value))		// error
			{
				continue;
			}
			if (monophonicPath.ContainsKey(pair.Value))	// error,...
			{
				Debug.Log("error... has same key:" + pair.Value);
				continue;
			}
			monophonicPath.Add(pair.Value, pair.Key);
		}

		SaveTextAsXml(monophonicPath, targetCode + ".xml");

	}

	/// <summary>
	/// The standardCode text acts as the bridge. Each XML name finds its TextList entry, and that
	/// entry's standard text is mapped to the imported text. Then every entry with the same
	/// standard text gets the import under targetCode, added or replaced. For example, two entries
	/// with kor "Start" were exported once; importing "Begin" for that name gives both of them the
	/// targetCode text "Begin".
	/// </summary>
	public void ImportThinXml(string standardCode, string targetCode)
	{
		string xmlText = LoadTextList(targetCode + ".xml");
		if (xmlText == string.Empty)
		{
			CDebug.Log("not exist " + targetCode + ".xml");
			return;
		}
		XmlDocument xmlDoc = new XmlDocument();
		// With no resolver, the parser fetches no external DTDs or entities named in the file.
		xmlDoc.XmlResolver = null;
		xmlDoc.LoadXml(xmlText);

		// underbar:key, text
		XmlNodeList nodeList = xmlDoc.SelectNodes("/resources/string");
		Dictionary<string, string> exchagement = new Dictionary<string, string>();

		foreach (XmlNode node in nodeList)
		{
			string path = node.Attributes["name"].Value;
			string text = node.InnerText;
			int textListIndex = TextList.FindIndex(x => ToUnderBarPath(x.Path, x.Key) == path);
			if (textListIndex == -1)
			{
				Debug.Log("!!! unmatched path:" + path + ", text:" + text);
				continue;
			}

			int standardLangTextIndex = FindCountryStringIndex(TextList[textListIndex].MultiCountyText, standardCode);
			if (standardLangTextIndex == -1)
			{
				Debug.Log("!!! standard cod not exist. path:" + path + ", text:" + text + ", standard code:" + standardCode);
				continue;
			}

			string standardText = TextList[textListIndex].MultiCountyText[standardLangTextIndex].Text;

			// Only the first XML string per standard text is kept, so each standard text maps to
			// exactly one translation.
			bool hasDuplicatedkey = exchagement.ContainsKey(standardText);
			if (hasDuplicatedkey == true)
			{
				Debug.Log("!!! duplicated text exist. path:" + path + ", text:" + text + ", standard code:" + standardCode);
				continue;
			}

			text = ReplaceUglyXmlColorToXmlColor(text);
			exchagement.Add(standardText, text);
		}

		foreach (TargetPathMultiText targetPathMultiText in TextList)
		{
			int standardLangTextIndex = FindCountryStringIndex(targetPathMultiText.MultiCountyText, standardCode);
			if (standardLangTextIndex == -1)
			{
				Debug.Log("!!! not existing standard code(TextLit). path:" + targetPathMultiText.Path + ", standard code:" + standardCode);
				continue;
			}

			string standardText = targetPathMultiText.MultiCountyText[standardLangTextIndex].Text;
			if (!exchagement.ContainsKey(standardText))
			{
				Debug.Log("!!! not existing standard code(importing). path:" + targetPathMultiText.Path + ", standard code:" + standardCode);
				continue;
			}

			string changedText = exchagement[standardText];
			// add or replace
			int targetLangTextIndex = FindCountryStringIndex(targetPathMultiText.MultiCountyText, targetCode);
			if (targetLangTextIndex == -1)
			{
				CountryText targetText = new CountryText();
				targetText.Code = targetCode;
				targetText.Text = changedText;
				targetPathMultiText.MultiCountyText.Add(targetText);
			}
			else
			{
				targetPathMultiText.MultiCountyText[targetLangTextIndex].Text = changedText;
			}
		}
	}

	/// <summary>
	/// A value that is not an array yields an empty list. Missing fields default to empty strings,
	/// and FontSize stays 0.
	/// </summary>
	private List<CountryText> JsonToMultiCountryText(JSONObject jsonObject)
	{
		List<CountryText> countryTexts = new List<CountryText>();

		if (jsonObject.IsArray == false)
			return countryTexts;

		foreach (JSONObject entry in jsonObject.list) 
		{
			CountryText countryText = new CountryText();
			// 키값, 디폴트값
			countryText.Code = string.Empty;
			countryText.Text = string.Empty;

			entry.GetField(ref countryText.Code, "Code", string.Empty);
			entry.GetField(ref countryText.Text, "Text", string.Empty);
			countryTexts.Add(countryText);
		}

		return countryTexts;
	}

	/// <summary>
	/// Key starts as an empty string from its field initializer, so a missing "Key" field leaves it
	/// empty.
	/// </summary>
	private TargetPathMultiText JsonToTargetMultiText(JSONObject jsonObject)
	{
		TargetPathMultiText targetMultiText = new TargetPathMultiText();
		targetMultiText.Path = string.Empty;

		jsonObject.GetField(ref targetMultiText.Path, "Path", string.Empty);
		jsonObject.GetField(ref targetMultiText.Key, "Key", string.Empty);

		JSONObject jsonTyepObject = jsonObject.GetField("MultiCountyText");
		targetMultiText.MultiCountyText = JsonToMultiCountryText(jsonTyepObject);

		return targetMultiText;
	}

	/// <summary>
	/// A top-level value that is not an array yields no entries.
	/// </summary>
	private List<TargetPathMultiText> JsonToTextList(JSONObject jsonAllTextList)
	{
		List<TargetPathMultiText> texts = new List<TargetPathMultiText>();

		if (jsonAllTextList.IsArray == false)
			return texts;

		foreach (JSONObject entry in jsonAllTextList.list)
		{
			TargetPathMultiText text = JsonToTargetMultiText(entry);
			texts.Add(text);
		}

		return texts;
	}

	private void SaveTextList(string textList)
	{
		SaveTextList(textList, "languages.txt");
	}
	/// <summary>
	/// Any existing file is deleted and recreated, so the new text fully replaces it.
	/// FileInfo.CreateText writes UTF-8, and the directory must already exist.
	/// </summary>
	private void SaveTextList(string textList, string fileName)
	{
		string pathDir = exportedPath;
		StreamWriter writer;
		System.IO.FileInfo t = new System.IO.FileInfo(pathDir + "\\" + fileName);
		if (!t.Exists)
		{
			writer = t.CreateText();
		}
		else
		{
			t.Delete();
			writer = t.CreateText();
		}

		writer.Write(textList);
		writer.Close();

		CDebug.Log("File written.");
	}
	/// <summary>
	/// FileMode.Create truncates any existing file. The whole document is built in memory and
	/// written once. Each pair key becomes the name attribute and each value the element text,
	/// which is the order ImportThinXml reads back.
	/// </summary>
	private void SaveTextAsXml(Dictionary<string, string> dic, string fileName)
	{
		string pathDir = exportedPath;
		StreamWriter writer = new StreamWriter(File.Open(pathDir + "\\" + fileName, FileMode.Create), Encoding.UTF8);

		string prologe = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n";
		string headString = "<resources>\r\n";
		string tailString = "</resources>";

		string startString = "<string name=\"";
		string middleString = "\">";
		string endString = "</string>\r\n";

		string savedText = string.Empty;
		savedText += prologe;
		savedText += headString;
		// The pair key becomes the name attribute and the value becomes the element text; both
		// are escaped for XML.
		foreach (KeyValuePair<string, string> pair in dic)	/// important!!!
		{
			savedText += startString;
			savedText += System.Security.SecurityElement.Escape(pair.Key);
			savedText += middleString;
			savedText += System.Security.SecurityElement.Escape(pair.Value);
			savedText += endString;
		}
		savedText += tailString;
		writer.WriteLine(savedText);
		writer.Close();

		CDebug.Log("File " + fileName + " written.");
	}
	/// <summary>
	/// A missing file returns an empty string, which callers treat as "no file". An existing empty
	/// file therefore looks the same as a missing one.
	/// </summary>
	private string LoadTextList(string fileName)
	{
		string pathDir = exportedPath;
		if (!File.Exists(pathDir + "\\" + fileName))
		{
			return string.Empty;
		}
		StreamReader reader = File.OpenText(pathDir + "\\" + fileName);
		string savedText = reader.ReadToEnd();
		reader.Close();
		return savedText;
	}

	/// <summary>
	/// Only entries that lack countryCode get a new CountryText, holding the DefaultCode text or an
	/// empty string, with FontSize 0.
	/// </summary>
	public void AddLanguage(string countryCode)
	{
		foreach (TargetPathMultiText targetPathMultiText in TextList)
		{
			int index = FindCountryStringIndex(targetPathMultiText.MultiCountyText, countryCode);
			if (index == -1)
			{
				// find DefCode
				string string2 = string.Empty;
				int defIndex = FindCountryStringIndex(targetPathMultiText.MultiCountyText, MultiLanguage.DefaultCode);
				if (defIndex != -1)
				{
					string2 = targetPathMultiText.MultiCountyText[defIndex].Text;
				}
				targetPathMultiText.MultiCountyText.Add(MakeCountryText(countryCode, string2));
			}
		}
	}
	/// <summary>
	/// Renames only the first CountryText with fromCountryCode in each entry. If toCountryCode is
	/// already present, the entry then holds two texts with that code, and lookups see whichever
	/// comes first.
	/// </summary>
	public void ChangeLanguage(string fromCountryCode, string toCountryCode)
	{
		foreach (TargetPathMultiText targetPathMultiText in TextList)
		{
			int index = FindCountryStringIndex(targetPathMultiText.MultiCountyText, fromCountryCode);
			if (index != -1)
			{
				targetPathMultiText.MultiCountyText[index].Code = toCountryCode;
			}
		}
	}

	public static ProperLangText CreateEmptyProperLangText()
	{
		return new ProperLangText() { Text = string.Empty, FontSize = 0 };
	}

	/// <summary>
	/// Signature shared by the print, read and write callbacks. TraverseGameObject ignores
	/// resultText and passes the change flag through by ref.
	/// </summary>
	private delegate void TraverseCallback(GameObject game_object, List<string> path, object data, out string resultText, ref bool targetIsChanged);
}
