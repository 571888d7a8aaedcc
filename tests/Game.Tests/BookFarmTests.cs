/*
 * Walks the book and farm screens from the lobby by tapping buttons by id, optionally narrowed by
 * an extended id such as a card's "name.star". Results are read from TextMesh texts, from dimmed
 * covers, or from the Views.Screen text dump. Story tests first mark stories cleared and reported
 * through StoryManager, so the book's story tab lists them for replay or reset. Class filter tests
 * read back the extended ids of the shown cards.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Book (collection) and farm, through the shipped views from the lobby.</summary>
public class BookFarmTests
{
	const string Story = "infinite_Normal_tower_1_Before"; // the story and cinema shipped in Resources

	/// <summary>The lobby, then the book from its button (troop tab).</summary>
	static void OpenBook(StandInClient client)
	{
		Views.EnterLobby(client);
		Views.Tap("BookButton");
	}

	static string Text(string path)
	{
		// Finds the object by its full hierarchy path; if the path is missing, Find returns null
		// and the call fails.
		return GameObject.Find(path).GetComponent<TextMesh>().text;
	}

	/// <summary>Whether the card of that button id is dimmed (a hero not owned at that star).</summary>
	static bool Dimmed(string cardButtonId)
	{
		// Single fails unless exactly one button has that extended id; the cover is found beside
		// the button, under its parent.
		return Object.FindObjectsOfType<GuiButton>().Single(x => x.UserExtendId == cardButtonId).transform.parent.Find("DimmedCover").gameObject.activeSelf;
	}

	[Fact]
	public void HeroBookDimsHeroesNotOwnedAndOpensTheTappedOne()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenBook(client);
			// Card ids are hero name and star joined by '.', so the same knight is owned at star 1
			// but dimmed at star 2.
			Assert.False(Dimmed("Character_Knight.1"));
			Assert.True(Dimmed("Character_Knight.2"));

			Views.Tap("CharacterButton", "Character_Knight.2");

			int level = StateCalculator.GetMaxCharacterLevel(2);
			// An unowned hero is shown at the star's max level as both current and max, for
			// example "Lv 20/20" if that max were 20.
			Assert.Contains("\"Lv " + level + "/" + level + "\"", Views.Screen());
			Assert.DoesNotContain("CharacterButton", Views.Screen());
		}
	}

	[Fact]
	public void HeroIsPreviewedAtOtherStarsAndReinforcementLevels()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenBook(client);
			Views.Tap("CharacterButton", "Character_Knight.1");
			System.Action<string, int> tap = (id, times) => { for (int i = 0; i < times; i++) Views.Tap(id); };

			// Four taps up stop at 3/3, so reinforcement is capped by the star's maximum of 3 at
			// star 1.
			tap("ReinforcementUpButton", 4);
			Assert.Equal("3/3", Text("BookCharacterInfoMenu(Clone)/Reinforcement/NumberText"));
			tap("StarLevelUpButton", 2);
			int level = StateCalculator.GetMaxCharacterLevel(2);
			Assert.Equal("Lv " + level + "/" + level, Text("BookCharacterInfoMenu(Clone)/CharacterLevelInfo/LevelText"));
			// After two stars up, three more taps end at 5/5, the higher cap there.
			tap("ReinforcementUpButton", 3);
			Assert.Equal("5/5", Text("BookCharacterInfoMenu(Clone)/Reinforcement/NumberText"));
			// Going one star down clamps the shown reinforcement back to that star's cap, 3/3.
			tap("StarLevelDownButton", 1);
			Assert.Equal("3/3", Text("BookCharacterInfoMenu(Clone)/Reinforcement/NumberText"));
			// Four taps down from 3 stop at 0, never going below zero.
			tap("ReinforcementDownButton", 4);
			Assert.Equal("0/3", Text("BookCharacterInfoMenu(Clone)/Reinforcement/NumberText"));
		}
	}

	[Fact]
	public void MonsterBookOpensTheTappedMonster()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenBook(client);

			Views.Tap("MonsterBook");
			Views.Tap("CharacterButton", "Character_Goblin.1");

			// The expected name comes from the goblin's data at star 1, matching the tapped card
			// "Character_Goblin.1".
			string name = CharacterFactory.GetFactory().FindCharacterInfo("Character_Goblin").FindCharacterFullName(1).Text;
			Assert.Equal(name, Text("BookMonsterInfoMenu(Clone)/MonsterInfo/NameText"));
		}
	}

	[Fact]
	public void WeaponBookShowsTheTappedWeaponsPower()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenBook(client);

			Views.Tap("WeaponBook");
			Views.Tap("WeaponButton", "Sword");

			WeaponInfo sword = WeaponFactory.GetFactory().FindPrefabComponent<WeaponInfo>("Sword");
			// The shown power is the first status value of the sword's first star level.
			Assert.Equal(sword.WeaponBaseStatus.StarLevels[0].WeaponStatus[0].Value.ToString(), Text("WeaponInfoDialog(Clone)/WeaponInfo/PowerText"));
			Views.Tap("OkButton");
			Assert.Null(GameObject.Find("WeaponInfoDialog(Clone)"));
		}
	}

	/// <summary>The lobby with the shipped stories cleared and reported (as their battles do), then the book's story tab.</summary>
	static void OpenClearedStory(StandInClient client, params string[] stories)
	{
		Views.EnterLobby(client);
		foreach (string story in stories)
			Assert.True(StoryManager.GetStoryManager().ClearStory(story));
		// Reporting the cleared stories to the server is done here, before the book opens.
		StoryManager.GetStoryManager().OnReportedToServer();
		Views.Tap("BookButton");
		Views.Tap("ScenarioBook");
	}

	[Fact]
	public void ClearedStoryIsReplayedAndTheBookComesBack()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenClearedStory(client, Story);

			Views.Tap("ScenarioPlayButton", Story);

			// Replaying goes through the cinema scene and back to the main menu with the book
			// open; the last wait passes 10 to RunUntil.
			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "CinemaScene"));
			Assert.True(StandInClient.RunUntil(() => Views.Screen().Contains("Welcome, player.")));
			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "MainMenu" && Object.FindObjectOfType<BookMenu>() != null, 10));
			Menus.Settle();
			Assert.Contains("ScenarioPlayButton " + Story, Views.Screen());
		}
	}

	/// <summary>The forest chapter lists the second forest stage once its three stories are seen, and replays them in turn.</summary>
	[Fact]
	public void ForestChapterReplaysTheSecondForestStagesStories()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenClearedStory(client, "adventure_Normal_forest_2_Enter", "adventure_Normal_forest_2_Boss", "adventure_Normal_forest_2_After");
			Views.Tap("ChapterButton", "ScenarioId_forest");

			Views.Tap("ScenarioPlayButton", "adventure_Normal_forest_2_Enter");

			// Each pair is a story suffix and a line it must show; tapping ends that cinema so the
			// next of the three plays in order.
			foreach ((string story, string line) in new[] { ("Enter", "player: 고블린들이 이 숲을 지키고 있다. 몰아내자!"), ("Boss", "고블린: 아무도 내 숲에서 못 나간다!"), ("After", "player: 고블린들이 물러갔다. 숲이 다시 조용해졌다.") })
			{
				CinemaDialog cinema = StoryTests.Playing("adventure_Normal_forest_2_" + story);
				StoryTests.Holds(cinema, line);
				StoryTests.TapOn(cinema);
			}
			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "MainMenu" && Object.FindObjectOfType<BookMenu>() != null, 10));
		}
	}

	[Fact]
	public void ClearedStoryIsResetAndSavedAsUnplayed()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenClearedStory(client, Story);

			Views.Tap("ScenarioTrashButton", Story);

			Assert.False(StoryManager.GetStoryManager().IsClearedStory(Story));
			lock (client.Servers.Store.Sync)
				Assert.Null(new JSONObject(StringUtil.Base64StringToString(Menus.Me(client).Storages["story"])).GetField("Contents").GetField(Story));
			// Logging in again checks that saved data with the reset story still loads.
			Assert.Equal(GameLogIn.LOGIN_STATE.LOGIN_SUCCEEDED, client.LogIn().LogInState); // a stage reset to no story still loads
		}
	}

	[Fact]
	public void FarmShowsItsPlotsAndTheSeedPicker()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			Views.Tap("FarmButton");
			Transform[] plots = Enumerable.Range(0, 3).Select(i => GameObject.Find("FarmMenu(Clone)/Fields/Field" + i + "/Field")).Select(x => x.transform).ToArray();
			// Of the three farm plots, only the first button is not switched.
			Assert.Equal(new[] { false, true, true }, plots.Select(x => x.Find("FieldButton").GetComponent<GuiButton>().ButtonIsSwitched));

			Views.Tap("SeedMenuButton");

			// The seed picker lists three seeds.
			Assert.Equal(3, GameObject.Find("FarmMenu(Clone)/SeedSelectionMenu/SeedPanelOrigin/SeedPanel/ItemGroup").transform.childCount);
		}
	}

	/// <summary>The book's class buttons list the heroes and the weapons of that class only.</summary>
	[Fact]
	public void BookListsHeroesAndWeaponsOfThePickedClass()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenBook(client);
			Views.Tap("CharacterClassButton", "archer");
			// Splitting at '.' drops the star, so every shown card is an archer.
			Assert.Equal(new[] { "Character_Archer" }, Cards("CharacterButton").Select(x => x.Split('.')[0]).Distinct());

			Views.Tap("WeaponBook");
			Views.Tap("WeaponClassButton", "archer");
			// Archer has no weapons, while knight shows only Sword.
			Assert.Empty(Cards("WeaponButton"));
			Views.Tap("WeaponClassButton", "knight");
			Assert.Equal(new[] { "Sword" }, Cards("WeaponButton"));
		}
	}

	/// <summary>The shown cards' ids of that button.</summary>
	static string[] Cards(string buttonId)
	{
		// Unlike Dimmed, this tolerates no match and returns an empty array.
		return Object.FindObjectsOfType<GuiButton>().Where(x => x.ButtonId == buttonId).Select(x => x.UserExtendId).ToArray();
	}

	/// <summary>The hero's detail dialog shows its class, origin and description texts.</summary>
	[Fact]
	public void HeroDetailDialogShowsTheHerosTexts()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenBook(client);
			Views.Tap("CharacterButton", "Character_Knight.1");

			Views.Tap("CharacterDetailButton");

			Assert.Contains("\"직업: 기사\", \"출신: 부대\", \"기사 영웅\"", Views.Screen());
		}
	}

	/// <summary>The weapon dialog closes on its OK after the hero detail dialog (the same dialog region) was open.</summary>
	[Fact]
	public void WeaponDialogClosesAfterTheHeroDetailDialog()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenBook(client);
			Views.Tap("CharacterButton", "Character_Knight.1");
			Views.Tap("CharacterDetailButton");
			// The detail dialog is closed and the character menu left before the weapon tab, so
			// the weapon dialog opens where the detail dialog was.
			Views.Tap("OkButton");
			Views.Tap("BackArrowButton");

			Views.Tap("WeaponBook");
			Views.Tap("WeaponButton", "Sword");
			Views.Tap("OkButton");

			Assert.Null(GameObject.Find("WeaponInfoDialog(Clone)"));
		}
	}
}
