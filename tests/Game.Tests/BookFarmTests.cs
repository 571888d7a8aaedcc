using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>Book (collection) and farm (jobs.md §12): the menus' handlers on test layouts, their data from Resources.</summary>
public class BookFarmTests
{
	/// <summary>The book with its tabs, card and info prefabs, the Resources heroes and goblin, the stories of StoryTests' stage; started (troop tab).</summary>
	static BookMenu OpenBook()
	{
		GameObject menuObject = new GameObject("BookMenu");
		foreach (string tab in new[] { "TroopBook", "MonsterBook", "WeaponBook" })
		{
			Menus.Child(menuObject, "TabMenu/TabButtons/" + tab).AddComponent<GuiButton>().ButtonId = tab;
			Menus.Child(menuObject, "TabMenuBodies/" + tab + "/Scroller").AddComponent<TouchScroller>();
			Menus.Child(menuObject, "TabMenuBodies/" + tab + "/Scroller").AddComponent<TouchRegion>().InputButtonName = tab;
		}
		Menus.Child(menuObject, "TabMenuBodies/ScenarioBook/ChapterScroller").AddComponent<TouchScroller>();
		Menus.Child(menuObject, "TabMenuBodies/ScenarioBook/StageScroller").AddComponent<TouchScroller>();
		BookMenu menu = menuObject.AddComponent<BookMenu>();
		BookMenu.StoryStageData stage = new BookMenu.StoryStageData { StageStories = { "Story_Enter", "Story_After" } };
		menu.StoryChapters.Add(new BookMenu.StoryChapterData { DictionaryKeyId = "forest", StoryStages = new List<BookMenu.StoryStageData> { stage } });
		menu.CardGroupPrefab = Menus.Asset("CardGroup");
		Menus.Child(menu.CardGroupPrefab, "CardPivot");
		GameObject card = Menus.Asset("Card");
		Menus.Child(card, "CardIconPosition");
		Menus.Child(card, "DimmedCover");
		Menus.Child(card, "CharacterButton").AddComponent<GuiButton>();
		Menus.Child(card, "WeaponButton").AddComponent<GuiButton>();
		menu.TroopBookBody.CardPrefab = menu.MonsterBookBody.CardPrefab = menu.WeaponBookBody.CardPrefab = card;
		foreach (string hero in new[] { "Character_Knight", "Character_Archer" })
			menu.TroopCharacters.Add(new BookMenu.AvatarCharacterData { CharacterPrefab = CharacterFactory.GetFactory().FindPrefab(hero) });
		menu.MonsterCharacters.Add(new BookMenu.AvatarCharacterData { CharacterPrefab = CharacterFactory.GetFactory().FindPrefab("Character_Goblin") });
		menu.CharacterInfoMenuPrefab = Menus.Asset("BookCharacterInfoMenu");
		BookCharacterInfoMenu info = menu.CharacterInfoMenuPrefab.AddComponent<BookCharacterInfoMenu>();
		info.PlusStateNumberFormatText = "{0}+{1}";
		info.MaxDamageFormatText = "{0}%";
		info.CharacterPosition = Menus.Child(menu.CharacterInfoMenuPrefab, "CharacterPosition");
		foreach (string look in new[] { "Avatar_Knight", "Avatar_Goblin" }) // the characters' looks are art, not in Resources
		{
			GameObject avatar = Menus.Asset(look);
			avatar.AddComponent<AvatarInfo>();
			avatar.AddComponent<CharacterController>();
			AvatarFactory.GetFactory().AddObject(avatar);
		}
		Menus.Child(menu.CharacterInfoMenuPrefab, "CharacterLevelInfo/LevelText").AddComponent<TextMesh>();
		Menus.Child(menu.CharacterInfoMenuPrefab, "Reinforcement/NumberText").AddComponent<TextMesh>();
		menu.MonsterInfoMenuPrefab = Menus.Asset("BookMonsterInfoMenu");
		menu.MonsterInfoMenuPrefab.AddComponent<BookMonsterInfoMenu>().CharacterPosition = Menus.Child(menu.MonsterInfoMenuPrefab, "CharacterPosition");
		Menus.Child(menu.MonsterInfoMenuPrefab, "MonsterInfo/NameText").AddComponent<TextMesh>();
		menu.WeaponInfoDialogPrefab = Menus.Asset("WeaponInfoDialog");
		menu.WeaponInfoDialogPrefab.AddComponent<MessageDialog>();
		Menus.Child(menu.WeaponInfoDialogPrefab, "WeaponInfo/PowerText").AddComponent<TextMesh>();
		Menus.Settle();
		return menu;
	}

	/// <summary>The book's cards now, by their button's id ("name.star" or the weapon name), with whether each is dimmed.</summary>
	static Dictionary<string, bool> Cards(string button)
	{
		return GameObject.Find("CardGroup").transform.Find("CardPivot").Cast<Transform>()
			.ToDictionary(x => x.Find(button).GetComponent<GuiButton>().UserExtendId, x => x.Find("DimmedCover").gameObject.activeSelf);
	}

	/// <summary>A touch on a card of the current tab, as its scroller hands it to the book.</summary>
	static void Touch(string tab, string id)
	{
		Menus.TouchScrollerButton(GameObject.Find("BookMenu/TabMenuBodies/" + tab + "/Scroller").GetComponent<TouchScroller>(), Menus.Button("Card", id));
		Menus.Settle();
	}

	static string Text(string path)
	{
		return GameObject.Find(path).GetComponent<TextMesh>().text;
	}

	[Fact]
	public void HeroBookDimsHeroesNotOwnedAndOpensTheTouchedOne()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			BookMenu book = OpenBook();

			Assert.Equal(new Dictionary<string, bool> { { "Character_Knight.1", false }, { "Character_Knight.2", true }, { "Character_Archer.1", false }, { "Character_Archer.2", true } }, Cards("CharacterButton"));
			Touch("TroopBook", "Character_Knight.2");

			Assert.Equal("Lv " + StateCalculator.GetMaxCharacterLevel(2) + "/" + StateCalculator.GetMaxCharacterLevel(2), Text("BookCharacterInfoMenu(Clone)/CharacterLevelInfo/LevelText"));
			Assert.False(book.gameObject.activeSelf);
		}
	}

	[Fact]
	public void HeroPreviewStepsThroughItsStarsAndReinforcementLevels()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			OpenBook();
			Touch("TroopBook", "Character_Knight.1");
			BookCharacterInfoMenu preview = Object.FindObjectsOfType<BookCharacterInfoMenu>().Single();
			System.Action<string, int> press = (id, times) => { for (int i = 0; i < times; i++) preview.OnButtonUp(Menus.Button(id)); };

			press("ReinforcementUpButton", 9);
			Assert.Equal("3/3", Text("BookCharacterInfoMenu(Clone)/Reinforcement/NumberText"));
			press("StarLevelUpButton", 2);
			Assert.Equal("Lv " + StateCalculator.GetMaxCharacterLevel(2) + "/" + StateCalculator.GetMaxCharacterLevel(2), Text("BookCharacterInfoMenu(Clone)/CharacterLevelInfo/LevelText"));
			press("ReinforcementUpButton", 9);
			Assert.Equal("5/5", Text("BookCharacterInfoMenu(Clone)/Reinforcement/NumberText"));
			press("StarLevelDownButton", 2);
			Assert.Equal("3/3", Text("BookCharacterInfoMenu(Clone)/Reinforcement/NumberText"));
			press("ReinforcementDownButton", 9);
			Assert.Equal("0/3", Text("BookCharacterInfoMenu(Clone)/Reinforcement/NumberText"));
		}
	}

	[Fact]
	public void MonsterBookOpensTheTouchedMonster()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			BookMenu book = OpenBook();

			book.OnButtonUp(Menus.Button("MonsterBook"));
			Assert.Equal(new[] { "Character_Goblin.1" }, Cards("CharacterButton").Keys);
			Touch("MonsterBook", "Character_Goblin.1");

			string name = CharacterFactory.GetFactory().FindCharacterInfo("Character_Goblin").FindCharacterFullName(1).Text;
			Assert.Equal(name, Text("BookMonsterInfoMenu(Clone)/MonsterInfo/NameText"));
		}
	}

	[Fact]
	public void WeaponBookShowsTheTouchedWeaponsPower()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			BookMenu book = OpenBook();

			book.OnButtonUp(Menus.Button("WeaponBook"));
			Touch("WeaponBook", "Sword");

			WeaponInfo sword = WeaponFactory.GetFactory().FindPrefabComponent<WeaponInfo>("Sword");
			Assert.Equal(sword.WeaponBaseStatus.StarLevels[0].WeaponStatus[0].Value.ToString(), Text("WeaponInfoDialog(Clone)/WeaponInfo/PowerText"));
		}
	}

	[Fact]
	public void ReplayingAStageQueuesItsStoriesAndReturnsToTheBook()
	{
		using (StandInClient client = new StandInClient())
		{
			StoryTests.UseStories();
			client.LogIn();
			client.AddScene("CinemaScene", () => { });
			BookMenu book = OpenBook();

			book.OnButtonUp(Menus.Button("ScenarioPlayButton", "Story_Enter"));

			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "CinemaScene"));
			Assert.Equal("Story_Enter", GlobalLoadingScene.DanglingLoadingSceneInfo.LoadingSceneParamData);
			Assert.Equal(new object[] { "Story_After", null }, GlobalLoadingScene.LoadingSceneList.Select(x => x.LoadingSceneParamData));
			Assert.Equal("MainMenu", GlobalLoadingScene.LoadingSceneList[1].LoadingSceneName);
			Assert.Equal("BookMenu", AttackOnMainPreMenu.GetMainPreMenuId());
			Assert.Equal("Story_Enter", ((BookMenu.CinemaRestoreData)AttackOnMainPreMenu.GetMainPreMenuParam()).StoryId);
		}
	}

	/// <summary>Every story of the stage played, then the stage reset with the book's trash button.</summary>
	static void ResetStage(StandInClient client)
	{
		StoryTests.UseStories();
		client.LogIn();
		StoryManager.GetStoryManager().OnEnterBattle(StoryTests.Stage);
		StoryManager.GetStoryManager().OnEndBattle(StoryTests.Stage, GameStage.GAME_END_TYPE.battle_end_clear);
		StoryManager.GetStoryManager().OnReportedToServer();
		OpenBook().OnButtonUp(Menus.Button("ScenarioTrashButton", "Story_After"));
		Menus.Settle();
	}

	[Fact]
	public void ResettingAStagesStoriesSavesThemAsUnplayed()
	{
		using (StandInClient client = new StandInClient())
		{
			ResetStage(client);

			Assert.False(StoryManager.GetStoryManager().IsClearedStory("Story_Enter"));
			Assert.False(StoryManager.GetStoryManager().IsClearedStory("Story_After"));
			lock (client.Servers.Store.Sync)
				Assert.Null(new JSONObject(StringUtil.Base64StringToString(Menus.Me(client).Storages["story"])).GetField("Contents").GetField("Story_Enter"));
		}
	}

	[Fact]
	public void StagesResetToNoStoryStillLoadAtTheNextLogin()
	{
		using (StandInClient client = new StandInClient())
		{
			ResetStage(client);

			Assert.Equal(GameLogIn.LOGIN_STATE.LOGIN_SUCCEEDED, client.LogIn().LogInState);
		}
	}

	[Fact]
	public void FarmShowsItsPlotsAndTheSeedPicker()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			GameObject schema = Menus.Asset("FarmSchema");
			schema.AddComponent<FarmSchema>();
			Menus.Child(schema, "CommonPlantIcons/Step2");
			ManualFactory.GetFactory().AddObject(schema);
			GameObject menuObject = new GameObject("FarmMenu");
			Menus.Child(menuObject, "Prefabs/Field/FieldButton").AddComponent<GuiButton>();
			Menus.Child(menuObject, "Prefabs/Field/PlantSlot");
			Menus.Child(menuObject, "Prefabs/SeedCard").AddComponent<PivotUi>();
			Menus.Child(menuObject, "SeedSelectionMenu/SeedPanelOrigin/SeedPanel").AddComponent<TouchScrollingGrid>();
			Menus.Child(menuObject, "SeedSelectionMenu").SetActive(false);
			for (int i = 0; i < 3; i++)
				Menus.Child(menuObject, "Fields/Field" + i);
			FarmMenu farm = menuObject.AddComponent<FarmMenu>();
			farm.MaxFieldsCount = 3;
			farm.TestFieldList.Add(new FarmMenu.FieldData { SeedName = FarmSchema.SEED_NAME.Wheat, PlantStep = 2 });
			farm.TestFieldList.Add(new FarmMenu.FieldData { SeedName = FarmSchema.SEED_NAME.Tomato, PlantStep = 1, Locked = true });
			Menus.Settle();

			Transform[] plots = Enumerable.Range(0, 3).Select(i => menuObject.transform.Find("Fields/Field" + i + "/Field")).ToArray();
			Assert.Equal(new[] { false, true, true }, plots.Select(x => x.Find("FieldButton").GetComponent<GuiButton>().ButtonIsSwitched));
			Assert.Equal(new[] { 1, 0, 0 }, plots.Select(x => x.Find("PlantSlot").childCount));

			farm.OnButtonUp(Menus.Button("SeedMenuButton"));
			Assert.True(menuObject.transform.Find("SeedSelectionMenu").gameObject.activeSelf);
			Assert.Equal(3, menuObject.transform.Find("SeedSelectionMenu/SeedPanelOrigin/SeedPanel/ItemGroup").childCount);
		}
	}
}
