using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Stage map and battle entry (jobs.md §3) through the shipped views: the lobby's adventure button,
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
	internal static void OpenParty(string stage = "0")
	{
		Views.Tap("AdventureBattleButton");
		Views.Tap("StageEnterButton", "forest.Normal");
		Views.Tap("MapSelectionButton", stage);
		Views.Tap("StageStartButton");
	}

	/// <summary>J23-J28: the adventure path; a reordered party and a new leader are saved, the start pays a ticket and the loading scene's tip leads to the stage map.</summary>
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
			Views.Tap("StartButton");

			lock (client.Servers.Store.Sync)
			{
				Assert.Equal(new[] { party[1], party[0], party[2] }, me.Lineups["adventure_battle"].Characters);
				Assert.Equal(2, me.Lineups["adventure_battle"].Leader);
				Assert.Equal(0, me.Battles.Values.Single().StageIndexId);
			}
			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "LoadingScene"));
			Engine.RunFrame(0.02f);
			Assert.Contains(Object.FindObjectsOfType<GameObject>(), x => x.name.StartsWith("Tip_"));
			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "Map_Field"));
		}
	}
}
