/*
 * Builds game objects in code, writes them out through an export tool, changes them, reads them
 * back and asserts that the written values return. The constructor creates a fresh temporary
 * folder with ResourceForge/data_porting inside it and makes it the process's current directory,
 * so relative paths the tools write land there. Dispose restores the directory, deletes the folder
 * and resets the engine. Because the current directory is process-wide, it holds the temporary
 * folder for the whole time a test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Data export/import tools [dev], run in a temporary working directory holding the folders they write to.</summary>
public class DataPortingTests : IDisposable
{
	/// <summary>
	/// Saved at construction so Dispose can put the process's current directory back.
	/// </summary>
	readonly string previousDirectory = Environment.CurrentDirectory;
	/// <summary>
	/// The Guid in "N" form gives a name of hex digits without hyphens that differs for each test
	/// instance.
	/// </summary>
	readonly string folder = Path.Combine(Path.GetTempPath(), "porting-" + Guid.NewGuid().ToString("N"));

	public DataPortingTests()
	{
		Engine.Reset();
		ResourceFactories.RemoveOldResources();
		GameInfo.RebootGameInfo();
		// CreateDirectory also creates the parent folders; the skill tree test reads its dump from
		// this relative path.
		Directory.CreateDirectory(Path.Combine(folder, "ResourceForge", "data_porting"));
		Environment.CurrentDirectory = folder;
	}

	public void Dispose()
	{
		Environment.CurrentDirectory = previousDirectory;
		// A recursive delete removes every file the tools wrote.
		Directory.Delete(folder, true);
		Engine.Reset();
	}

	/// <summary>
	/// Holds three experience values and two counts, which are the values a round trip must bring
	/// back.
	/// </summary>
	static CharacterLevelInfo LevelInfo(string name)
	{
		CharacterLevelInfo info = new GameObject(name).AddComponent<CharacterLevelInfo>();
		info.Experiences = new List<int> { 10, 25, 60 };
		info.ExperienceCounts = new List<float> { 1.5f, 2f };
		return info;
	}

	[Fact]
	public void LocalisationTextListAndThinXmlReadBackTheSame()
	{
		MultiLanguage languages = new GameObject("MultiLanguage").AddComponent<MultiLanguage>();
		MultiLanguage.TargetPathMultiText text = new MultiLanguage.TargetPathMultiText { Path = "Menu/Title", Key = "title" };
		text.MultiCountyText.Add(new MultiLanguage.CountryText { Code = "kor", Text = "제목" });
		text.MultiCountyText.Add(new MultiLanguage.CountryText { Code = "eng", Text = "Title" });
		languages.TextList.Add(text);

		languages.ExportTextList();
		languages.ExportThinXml("eng");
		languages.TextList.Clear();
		// Import rebuilds the list cleared above from the exported file, giving one entry with key
		// title.
		languages.ImportTextList();
		Assert.Single(languages.TextList);
		Assert.Equal("title", languages.TextList[0].Key);
		Assert.Equal("Title", languages.TextList[0].MultiCountyText.Find(x => x.Code == "eng").Text);

		languages.TextList[0].MultiCountyText.Find(x => x.Code == "eng").Text = "changed";
		// The English text changed in memory reverts to Title, read back from the thin XML written
		// for eng.
		languages.ImportThinXml("kor", "eng");
		Assert.Equal("Title", languages.TextList[0].MultiCountyText.Find(x => x.Code == "eng").Text);
	}

	/// <summary>The texts of a prefab family read into the list, printed, changed there, written back.</summary>
	[Fact]
	public void LocalisationTextsAreReadFromPrefabsAndWrittenBack()
	{
		GameObject menu = new GameObject("Menu");
		GameObject title = new GameObject("Title");
		title.transform.parent = menu.transform;
		MultiLangText titleText = title.AddComponent<MultiLangText>();
		titleText.TextList.Add(new MultiLanguage.TargetMultiText { Key = "title" });
		titleText.TextList[0].MultiCountyText.Add(new MultiLanguage.CountryText { Code = "eng", Text = "Title" });
		MultiLangTextSource source = new GameObject("Dialog").AddComponent<MultiLangTextSource>();
		source.MultiCountyText.Add(new MultiLanguage.CountryText { Code = "eng", Text = "Close" });
		MultiLanguage languages = new GameObject("MultiLanguage").AddComponent<MultiLanguage>();
		languages.PrefabFamilyList.Add(new MultiLanguage.PrefabFamily { FamilyName = "Menus", Prefabs = new List<GameObject> { menu, source.gameObject } });

		languages.ReadFromPrefabs();
		// Each path is "/", the object's path in its hierarchy, "@" and the component type, in the
		// order of the family's prefabs.
		Assert.Equal(new[] { "/Menu/Title@MultiLangText", "/Dialog@MultiLangTextSource" }, languages.TextList.ConvertAll(x => x.Path));
		languages.Print();

		languages.TextList[0].MultiCountyText.Add(new MultiLanguage.CountryText { Code = "kor", Text = "제목" });
		languages.TextList[1].MultiCountyText.Add(new MultiLanguage.CountryText { Code = "kor", Text = "닫기" });
		// The kor texts added to the list are written onto the components they were read from.
		languages.WriteToPrefabs();
		Assert.Equal("제목", titleText.TextList[0].MultiCountyText.Find(x => x.Code == "kor").Text);
		Assert.Equal("닫기", source.MultiCountyText.Find(x => x.Code == "kor").Text);
	}

	[Fact]
	public void ComponentListAndMembersRoundTripThroughCsv()
	{
		CharacterLevelInfo info = LevelInfo("Levels");
		CsvListPorting listPorting = info.gameObject.AddComponent<CsvListPorting>();
		listPorting.ComponentTypeName = "CharacterLevelInfo";
		listPorting.MemberName = "Experiences";
		listPorting.ExportToCsvFormat();
		info.Experiences = new List<int> { 1 };
		// Only the member named Experiences is ported; the import reports success and restores the
		// three values.
		Assert.True(listPorting.ImportFromCsvFormat());
		Assert.Equal(new List<int> { 10, 25, 60 }, info.Experiences);

		CsvMemberPorting memberPorting = info.gameObject.AddComponent<CsvMemberPorting>();
		memberPorting.ComponentTypeName = "CharacterLevelInfo";
		memberPorting.PortingFileName = "members";
		// Member porting writes every member of the component to the file named members, so both
		// lists come back.
		memberPorting.ExportToCsvFormat();
		info.Experiences = new List<int> { 1 };
		info.ExperienceCounts = new List<float>();
		memberPorting.ImportFromCsvFormat();
		Assert.Equal(new List<int> { 10, 25, 60 }, info.Experiences);
		Assert.Equal(new List<float> { 1.5f, 2f }, info.ExperienceCounts);

		// List cells holding the separator or a quote read back whole.
		TextList texts = info.gameObject.AddComponent<TextList>();
		texts.Texts = new List<string> { "Hello, world", "\"quoted\"", "plain" };
		CsvMemberPorting textPorting = info.gameObject.AddComponent<CsvMemberPorting>();
		textPorting.ComponentTypeName = "TextList";
		textPorting.PortingFileName = "texts";
		// The cells hold a comma and quote characters, which the CSV file must escape so each cell
		// reads back whole.
		textPorting.ExportToCsvFormat();
		texts.Texts = new List<string>();
		textPorting.ImportFromCsvFormat();
		Assert.Equal(new List<string> { "Hello, world", "\"quoted\"", "plain" }, texts.Texts);
	}

	[Fact]
	public void SkillTreesAreDumpedToJsonAndImportIsRefused()
	{
		DataPorting porter = new GameObject("SkillTreePorter").AddComponent<DataPorting_SkillTree>();
		porter.ExportToJsonFile();

		// The dump file is named after the porter's game object.
		JSONObject dump = new JSONObject(File.ReadAllText("ResourceForge/data_porting/SkillTreePorter.json"));
		List<PrefabInfo> trees = SkillTreeFactory.GetFactory().LoadAll();
		Assert.Equal(trees.Count, dump.Count);
		// The dump holds one field per skill tree, keyed by prefab name, and each field equals
		// that tree's own export.
		Assert.Equal(trees[0].Prefab.GetComponent<SkillTree>().ExportToJsonObject().print(), dump.GetField(trees[0].PrefabName).print());
		Assert.False(porter.ImportFromJsonObject(dump));
	}

	[Fact]
	public void ComponentFieldsOfEachTargetAreLoggedAsOneCsvTable()
	{
		CsvUtilObject dumper = new GameObject("Dumper").AddComponent<CsvUtilObject>();
		dumper.ComponentType = "CharacterLevelInfo";
		dumper.TargetList.Add(LevelInfo("First").gameObject);
		CharacterLevelInfo second = LevelInfo("Second");
		// Only the second target holds 99, so finding both 60 and 99 in the log shows both targets
		// were logged.
		second.Experiences[2] = 99;
		dumper.TargetList.Add(second.gameObject);

		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		// The finally block restores the console even if the traversal throws.
		try
		{
			dumper.TraverseGameObject();
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Contains("60", log.ToString());
		Assert.Contains("99", log.ToString());
	}

	[Fact]
	public void QuestSchemaFileReadsBackIntoTheQuestPrefab()
	{
		QuestManager quests = AttackOnQuestManager.GetQuestManager();
		string exported = quests.ExportQuestSchema().print();
		quests.ExportQuestSchemaToFile();
		QuestTypeGroup group = quests.FindQuestCategory("Normal").FindQuestTypeGroup(QuestCategory.QUEST_TYPE.StageClear);
		// Replacing StageClear with an empty array changes the schema, which proves that the later
		// import restores it.
		group.ImportFromJsonObject(new JSONObject(JSONObject.Type.ARRAY));
		Assert.NotEqual(exported, quests.ExportQuestSchema().print());

		// Reading the file back gives exactly the schema printed before the change.
		quests.ImportQuestSchemaFromFile();
		Assert.Equal(exported, quests.ExportQuestSchema().print());
	}
}
