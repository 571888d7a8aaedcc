using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Stage map and battle entry (jobs.md §3): the scenario, map and party menus driven through their
/// handlers (their layouts are art: the objects the code finds by path are built here), the ticket
/// checks, and the start of a single-player stage against the stand-in server up to the stage scene.
/// </summary>
public class StageEntryTests
{
	/// <summary>The first stage of the adventure scenario in the level design.</summary>
	internal static GameInfo.GameId FirstStage()
	{
		return new GameInfo.GameId { BattleId = "adventure_battle", ChapterId = "forest", StageIndexId = 0 };
	}

	/// <summary>A prefab asset (outside the scene, as Resources gives one) with the objects at paths under it.</summary>
	internal static GameObject Prefab(string name, params string[] paths)
	{
		return Tree(Resources.Load<GameObject>("TestPrefabs/" + name), paths);
	}

	/// <summary>The prefab asset root with the objects at paths under it, made (as blank assets) where missing.</summary>
	internal static GameObject Tree(GameObject root, params string[] paths)
	{
		foreach (string path in paths)
		{
			Transform at = root.transform;
			string key = "TestPrefabs/" + root.name;
			foreach (string part in path.Split('/'))
			{
				key += "/" + part;
				Transform next = at.Find(part);
				if (next == null)
				{
					next = Resources.Load<GameObject>(key).transform;
					next.parent = at;
				}
				at = next;
			}
		}
		return root;
	}

	/// <summary>
	/// The map menu's prefab: its chapter tab and panel, the map group and line it fills, the party menu
	/// it opens; and the outgame MapMenu prefab that stage numbers are formatted from.
	/// </summary>
	static GameObject MapMenuPrefab()
	{
		GameObject prefab = Prefab("MapMenu", "TabMenu/TabButtons/TabButton0", "MapPanel");
		prefab.transform.Find("TabMenu/TabButtons/TabButton0").gameObject.AddComponent<GuiButton>();
		prefab.transform.Find("MapPanel").gameObject.AddComponent<TouchRegion>().InputButtonName = "MapPanel";
		prefab.AddComponent<TouchScroller>().PanelRegion = "MapPanel";
		MapMenu menu = prefab.AddComponent<MapMenu>();
		menu.MapMenuPrefabs = Prefab("MapMenuPrefabs", "MapGroup", "MapLine/SelectionButton");
		menu.MapMenuPrefabs.transform.Find("MapGroup").gameObject.AddComponent<TouchScrollingPanel>();
		menu.MapMenuPrefabs.transform.Find("MapLine/SelectionButton").gameObject.AddComponent<GuiButton>().ButtonId = "MapSelectionButton";
		menu.BattleSettingMenuPrefab = Prefab("BattleSettingMenu");
		menu.BattleSettingMenuPrefab.AddComponent<TouchScroller>();
		menu.BattleSettingMenuPrefab.AddComponent<BattleSettingMenu>();
		Resources.Load<MapMenu>("OutgamePrefab/MapMenu");
		return prefab;
	}

	/// <summary>The party menu for the entry stage, as the map menu opens it (its panel, card group and leader dialog), its Start run.</summary>
	static BattleSettingMenu PartyMenu(GameInfo.GameId entry)
	{
		GameObject prefab = Prefab("BattleSettingMenu", "Panel");
		prefab.transform.Find("Panel").gameObject.AddComponent<TouchRegion>().InputButtonName = "Panel";
		prefab.AddComponent<TouchScroller>().PanelRegion = "Panel";
		GameObject parts = Prefab("BattleSettingMenuPrefabs", "CardGroupPrefab/CardPivot", "BattleCardPrefab/CharacterButton", "Dialog_SelectLeaderPrefab");
		parts.transform.Find("CardGroupPrefab").gameObject.AddComponent<TouchScrollingPanel>();
		parts.transform.Find("BattleCardPrefab/CharacterButton").gameObject.AddComponent<GuiButton>().ButtonId = "CharacterButton";
		parts.transform.Find("Dialog_SelectLeaderPrefab").gameObject.AddComponent<MessageDialog>().DialogId = "Dialog_SelectLeader";
		prefab.AddComponent<BattleSettingMenu>().BattleSettingMenuPrefabs = parts;
		BattleSettingMenu menu = ((GameObject)Object.Instantiate(prefab)).GetComponent<BattleSettingMenu>();
		menu.SetEntryGameId(entry);
		Engine.RunFrame(0.02f);
		return menu;
	}

	/// <summary>J23: a scenario card per difficulty, open for a new player; its button opens the chapter map on that scenario.</summary>
	[Fact]
	public void ScenarioCardOpensTheChapterMapOfItsScenario()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			GameObject menuObject = new GameObject("MapScenarioMenu");
			Menus.Child(menuObject, "Prefabs/ScenarioCardPrefab/StageEnterButton").AddComponent<GuiButton>().ButtonId = "StageEnterButton";
			Menus.Child(menuObject, "Prefabs/ScenarioCardPrefab/DimmedCover");
			Menus.Child(menuObject, "ScenarioSlots/ScenarioSlot0");
			MapScenarioMenu menu = menuObject.AddComponent<MapScenarioMenu>();
			menu.SetBattleId("adventure_battle");
			menu.MapChapterMenuPrefab = MapMenuPrefab();
			Engine.RunFrame(0.02f);

			Transform card = menuObject.transform.Find("ScenarioSlots/ScenarioSlot0/ScenarioCard");
			GuiButton enter = card.Find("StageEnterButton").GetComponent<GuiButton>();
			Assert.True(enter.IsButtonEnabled());
			Assert.False(card.Find("DimmedCover").gameObject.activeSelf);

			menu.OnButtonUp(enter);
			Engine.RunFrame(0.02f);
			MapMenu map = Object.FindObjectsOfType<MapMenu>().Single();
			Assert.Equal("forest", map.transform.Find("TabMenu/TabButtons/TabButton0").GetComponent<GuiButton>().UserExtendId);
		}
	}

	/// <summary>J24: the chapter map lists its stages, opens the one after the cleared one and focuses it; another open stage can be picked and started.</summary>
	[Fact]
	public void MapOpensTheStageAfterTheClearedOneAndStartsThePickedStage()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			lock (client.Servers.Store.Sync)
				Menus.Me(client).ClearedIndex["forest"] = 0;
			client.LogIn();
			MapMenu map = ((GameObject)Object.Instantiate(MapMenuPrefab())).GetComponent<MapMenu>();
			map.SetBattleId("adventure_battle", "forest", LevelDesign.GAME_DIFFICULTY_TYPE.Normal);
			Engine.RunFrame(0.02f);

			GuiButton[] stages = Object.FindObjectsOfType<GuiButton>().Where(x => x.ButtonId == "MapSelectionButton" && x.UserExtendId != null).OrderBy(x => x.UserExtendId).ToArray();
			Assert.Equal(2, stages.Length);
			Assert.True(stages.All(x => x.IsButtonEnabled()));
			Assert.Equal(new[] { false, true }, stages.Select(x => x.ButtonIsSwitched));

			map.OnButtonUp(stages[0]);
			Assert.Equal(new[] { true, false }, stages.Select(x => x.ButtonIsSwitched));
			map.OnButtonUp(Menus.Button("StageStartButton"));
			Assert.Single(Object.FindObjectsOfType<BattleSettingMenu>());
		}
	}

	/// <summary>J25: a stage start is stopped by a dialog while tickets are short of the chapter and stage cost, then while weapon slots are full.</summary>
	[Fact]
	public void StageStartWaitsForTicketsAndAFreeWeaponSlot()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			MapMenu map = ((GameObject)Object.Instantiate(MapMenuPrefab())).GetComponent<MapMenu>();
			map.SetBattleId("adventure_battle", "forest", LevelDesign.GAME_DIFFICULTY_TYPE.Normal);
			Engine.RunFrame(0.02f);
			UserData me = GameInfo.GetMyUserData();
			me.DbRegenItems.FindRegenItem("Item_Ticket_Meat").item_count = 0;
			me.DbUserInfo.max_weapons_count = me.DbWeaponList.DbWeapons.Count;

			map.OnButtonUp(Menus.Button("StageStartButton"));
			me.DbRegenItems.FindRegenItem("Item_Ticket_Meat").item_count = 1;
			map.OnButtonUp(Menus.Button("StageStartButton"));
			Assert.NotNull(GameObject.Find("Dialog_NotEnoughTicket(Clone)"));
			Assert.NotNull(GameObject.Find("Dialog_NotEnoughEquipmentSlots(Clone)"));
			Assert.Empty(Object.FindObjectsOfType<BattleSettingMenu>());

			me.DbUserInfo.max_weapons_count++;
			map.OnButtonUp(Menus.Button("StageStartButton"));
			Assert.Single(Object.FindObjectsOfType<BattleSettingMenu>());
		}
	}

	/// <summary>J26: a reordered party and a new leader are saved on the server when the start is asked for, even when tickets then stop it.</summary>
	[Fact]
	public void ChangedPartyAndLeaderAreSavedWhenStarting()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			UserData me = GameInfo.GetMyUserData();
			int row = DbBattleCharacters.BattleIdToIndex("adventure_battle");
			ulong[] party = Enumerable.Range(0, 3).Select(i => me.DbBattleCharacters.battle_characters[row, i]).ToArray();
			me.DbRegenItems.FindRegenItem("Item_Ticket_Meat").item_count = 0;
			BattleSettingMenu menu = PartyMenu(FirstStage());

			menu.OnButtonUp(Menus.Button("SelectedCharacterButton", party[0].ToString()));
			menu.OnButtonUp(Menus.Button("SelectedCharacterButton", party[1].ToString()));
			menu.OnButtonUp(Menus.Button("CharacterButton", party[1].ToString()));
			menu.OnButtonUp(Menus.Button("CharacterButton", party[0].ToString()));
			menu.OnButtonUp(Menus.Button("LeaderButton"));
			Object.FindObjectsOfType<DialogBase>().Single(x => x.DialogId == "Dialog_SelectLeader").OnButton(Menus.Button("CharacterSlotButton", "2"), false, null);
			menu.OnButtonUp(Menus.Button("StartButton"));
			Menus.Settle();

			StoredUser stored = Menus.Me(client);
			lock (client.Servers.Store.Sync)
			{
				Assert.Equal(new[] { party[1], party[0], party[2] }, stored.Lineups["adventure_battle"].Characters);
				Assert.Equal(2, stored.Lineups["adventure_battle"].Leader);
				Assert.Empty(stored.Battles);
			}
			Assert.NotNull(GameObject.Find("Dialog_NotEnoughTicket(Clone)"));
			Assert.Equal(2, me.DbBattleCharacters.GetLeaderIndex("adventure_battle"));
		}
	}

	/// <summary>J27, J28: the start pays a ticket for the server's battle runtime, then the loading scene shows a tip, preloads the stage's characters and loads the stage's map.</summary>
	[Fact]
	public void StartLoadsTheStageMapThroughTheLoadingScene()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			client.AddScene("LoadingScene");
			client.AddScene("Map_Field", () => { });
			int tickets = GameInfo.GetMyUserData().DbRegenItems.FindRegenItem("Item_Ticket_Meat").item_count;
			BattleSettingMenu menu = PartyMenu(FirstStage());

			menu.OnButtonUp(Menus.Button("StartButton"));
			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "LoadingScene"));
			float loaded = Time.time;
			lock (client.Servers.Store.Sync)
				Assert.Equal(Menus.Me(client).Battles.Keys.Single(), GameInfo.GetGameInfo().BattleRuntime.game_key);
			Assert.Equal(tickets - 1, GameInfo.GetMyUserData().DbRegenItems.FindRegenItem("Item_Ticket_Meat").item_count);
			Assert.True(GameInfo.GetCurrentGameId().IsEqual(FirstStage()));
			Engine.RunFrame(0.02f);
			Assert.Contains(Object.FindObjectsOfType<GameObject>(), x => x.name.StartsWith("Tip_"));

			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "Map_Field"));
			Assert.True(Time.time - loaded >= 2f);
			Assert.NotNull(CharacterFactory.GetFactory().FindExistingObject("Character_Goblin"));
		}
	}
}
