using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Stage map and battle entry through the shipped views: the lobby's adventure button,
/// the scenario card, the chapter map, the party menu and the loading scene, as the player taps them.
/// </summary>
public class StageEntryTests
{
	/// <summary>The first stage of the adventure scenario in the level design.</summary>
	internal static GameInfo.GameId FirstStage()
	{
		return new GameInfo.GameId { BattleId = "adventure_battle", ChapterId = "forest", StageIndexId = 0 };
	}

	/// <summary>From the lobby to the party menu of the stage picked on the adventure map.</summary>
	internal static void OpenParty()
	{
		Views.Tap("AdventureBattleButton");
		Views.Tap("StageEnterButton", "forest.Normal");
		Views.Tap("MapSelectionButton", "0");
		Views.Tap("StageStartButton");
	}

	/// <summary>The adventure path; a reordered party and a new leader are saved, the start pays a ticket and the loading scene's tip leads to the stage map.</summary>
	[Fact]
	public void AdventurePathStartsTheStageThroughTheViews()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			StoredUser me = Menus.Me(client);
			ulong[] party;
			lock (client.Servers.Store.Sync)
				party = me.Lineups["adventure_battle"].Characters.ToArray();
			OpenParty();
			Views.Tap("SelectedCharacterButton", party[0].ToString());
			Views.Tap("SelectedCharacterButton", party[1].ToString());
			Views.Tap("CharacterButton", party[1].ToString());
			Views.Tap("CharacterButton", party[0].ToString());
			Views.Tap("LeaderButton");
			Views.Tap("CharacterSlotButton", "2");
			int tickets = GameInfo.GetMyUserData().DbRegenItems.FindRegenItem("Item_Ticket_Meat").item_count;
			Views.Tap("StartButton");

			lock (client.Servers.Store.Sync)
			{
				Assert.Equal(new[] { party[1], party[0], party[2] }, me.Lineups["adventure_battle"].Characters);
				Assert.Equal(2, me.Lineups["adventure_battle"].Leader);
				Assert.Equal(0, me.Battles.Values.Single().StageIndexId);
			}
			Assert.Equal(tickets - 1, GameInfo.GetMyUserData().DbRegenItems.FindRegenItem("Item_Ticket_Meat").item_count);
			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "LoadingScene"));
			float loaded = Time.time;
			Engine.RunFrame(0.02f);
			Assert.Contains(Object.FindObjectsOfType<GameObject>(), x => x.name.StartsWith("Tip_"));
			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "Map_Field"));
			Assert.True(Time.time - loaded >= 2f);
		}
	}

	/// <summary>The party menu shows the party's creature, the Wolf of a new user.</summary>
	[Fact]
	public void PartyShowsItsCreature()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			OpenParty();
			Assert.Contains("\"Wolf\"", Views.Screen());
		}
	}

	/// <summary>The map opens the stage after the cleared one and focuses it; another open stage can be picked instead.</summary>
	[Fact]
	public void MapFocusesTheStageAfterTheClearedOne()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			lock (client.Servers.Store.Sync)
				Menus.Me(client).ClearedIndex["forest"] = 0;
			Views.EnterLobby(client);
			Views.Tap("AdventureBattleButton");
			Views.Tap("StageEnterButton", "forest.Normal");
			GuiButton[] stages = Object.FindObjectsOfType<GuiButton>().Where(x => x.ButtonId == "MapSelectionButton").OrderBy(x => x.UserExtendId).ToArray();
			Assert.Equal(new[] { false, true }, stages.Select(x => x.ButtonIsSwitched));

			Views.Tap("MapSelectionButton", "0");
			Assert.Equal(new[] { true, false }, stages.Select(x => x.ButtonIsSwitched));
		}
	}

	/// <summary>A stage start is stopped by a dialog while tickets are short, then while weapon slots are full; OK closes it.</summary>
	[Fact]
	public void StageStartWaitsForTicketsAndAFreeWeaponSlot()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			lock (client.Servers.Store.Sync)
				Menus.Me(client).Items["Item_Ticket_Meat"] = 0;
			Views.EnterLobby(client);
			OpenParty();
			Assert.True(Menus.Spawned("Dialog_NotEnoughTicket"));
			Views.Tap("OkButton");
			Assert.False(Menus.Spawned("Dialog_NotEnoughTicket"));

			UserData me = GameInfo.GetMyUserData();
			me.DbRegenItems.FindRegenItem("Item_Ticket_Meat").item_count = 1;
			me.DbUserInfo.max_weapons_count = me.DbWeaponList.DbWeapons.Count;
			Views.Tap("StageStartButton");
			Assert.True(Menus.Spawned("Dialog_NotEnoughEquipmentSlots"));
			Views.Tap("OkButton");
			me.DbUserInfo.max_weapons_count++;
			Views.Tap("StageStartButton");
			Assert.Single(Object.FindObjectsOfType<BattleSettingMenu>());
		}
	}

	/// <summary>The infinite tower plays its Before cinema on the first entry only, then the stage.</summary>
	[Fact]
	public void InfiniteTowerPlaysItsCinemaOnceThenTheStage()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			for (int entry = 0; entry < 2; entry++)
			{
				bool cinema = false;
				Views.Tap("InfiniteBattleButton");
				Views.Tap("StageEnterButton", "tower.Normal");
				Views.Tap("StageStartButton");
				Views.Tap("StartButton");
				Assert.True(StandInClient.RunUntil(() => (cinema |= Engine.CurrentScene == "CinemaScene") && false || BattleJobTests.State() == GameStateContextBattle.STAGE_GAME_STATE.STATE_FIGHT_ENEMY, 10));
				Assert.Equal(entry == 0, cinema);
				Views.Tap("PauseButton");
				Views.Tap("ExitButton");
				Assert.True(StandInClient.RunUntil(() => Object.FindObjectOfType<MainMenu>() != null, 10));
			}
		}
	}

	/// <summary>The back arrow leads from the party menu to the map, the scenario cards and the lobby.</summary>
	[Fact]
	public void BackArrowLeadsFromThePartyToTheLobby()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			OpenParty();
			Views.Tap("BackArrowButton");
			Assert.NotNull(Object.FindObjectOfType<MapMenu>());
			Views.Tap("BackArrowButton");
			Views.Tap("BackArrowButton");
			Assert.NotNull(Object.FindObjectOfType<MainMenu>());
			Assert.Null(Object.FindObjectOfType<MapScenarioMenu>());
		}
	}
}
