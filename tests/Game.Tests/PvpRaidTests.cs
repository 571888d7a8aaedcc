using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GameServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Another raid player on the relay: a plain socket speaking the relay's framing (built and read by
/// the client's own TcpPacket/TcpToRelayServer/TcpParser), keeping every packet it receives.
/// </summary>
internal sealed class RelayPeer : System.IDisposable
{
	readonly System.Net.Sockets.TcpClient socket;
	readonly List<TcpPacket.RecvPacket> received = new List<TcpPacket.RecvPacket>();

	public RelayPeer(int port)
	{
		socket = new System.Net.Sockets.TcpClient("127.0.0.1", port);
		new Thread(Receive) { IsBackground = true }.Start();
	}

	void Receive()
	{
		List<byte> buffer = new List<byte>();
		byte[] chunk = new byte[4096];
		try
		{
			for (int read; (read = socket.GetStream().Read(chunk, 0, chunk.Length)) > 0;)
			{
				buffer.AddRange(chunk.Take(read));
				for (TcpPacket.RecvPacket packet; (packet = TcpPacket.GetRecvPacket(buffer.ToArray())) != null;)
				{
					buffer.RemoveRange(0, packet.PacketSize);
					lock (received)
						received.Add(packet);
				}
			}
		}
		catch (System.Exception)
		{
		}
	}

	public void Send(byte[] frame)
	{
		socket.GetStream().Write(frame, 0, frame.Length);
	}

	public void Control(string controlId, params (string, object)[] fields)
	{
		JSONObject head = new JSONObject();
		head.AddField("control_id", controlId);
		foreach ((string name, object value) in fields)
		{
			if (value is string text)
				head.AddField(name, text);
			else
				head.AddField(name, System.Convert.ToUInt64(value));
		}
		Send(TcpToRelayServer.MakeControlPacket(head));
	}

	/// <summary>The control messages received so far, by control_id.</summary>
	public List<JSONObject> Controls(string controlId)
	{
		lock (received)
			return received.Where(x => x.PacketId == 0).Select(TcpToRelayServer.ParseControlPacket)
				.Where(x => x.GetField("control_id").str == controlId).ToList();
	}

	public List<TcpPacket.RecvPacket> Packets(RelayPacketIds packetId)
	{
		lock (received)
			return received.Where(x => x.PacketId == (ushort)packetId).ToList();
	}

	public void Dispose()
	{
		socket.Close();
	}
}

/// <summary>PvP troop battle and multiplayer raid through the shipped views: matching through the in-process game server, the raid room through its TCP relay.</summary>
public class PvpRaidTests
{
	static StoredUser Player(StandInClient client, string name)
	{
		lock (client.Servers.Store.Sync)
			return client.Servers.Store.CreateUser("android", name + "@localhost", string.Empty, name);
	}

	static string Text(Component menu, string path)
	{
		return menu.transform.Find(path).GetComponent<TextMesh>().text;
	}

	/// <summary>Taps the button once it is enabled (the raid menu enables Start a few frames after the partner shows).</summary>
	static void TapWhenEnabled(string buttonId)
	{
		// The waiting dialog of a request the menu polls with holds the taps while it is up.
		Assert.True(StandInClient.RunUntil(() => Object.FindObjectsOfType<GuiButton>().Single(x => x.ButtonId == buttonId).IsButtonEnabled() && Object.FindObjectOfType<WaitingServerDialog>() == null));
		Views.Tap(buttonId);
	}

	/// <summary>From the lobby through the raid's scenario card, map and party menu to the raid matching menu.</summary>
	static RaidBattleMatchingMenu OpenRaid(StandInClient client)
	{
		Views.EnterLobby(client);
		Views.Tap("RaidBattleButton");
		Views.Tap("StageEnterButton", "lair.Normal");
		Views.Tap("StageStartButton");
		Views.Tap("StartButton");
		return Object.FindObjectOfType<RaidBattleMatchingMenu>();
	}

	/// <summary>The channel dialog: the number typed on the keyboard, then OK.</summary>
	static void JoinChannel(string typed)
	{
		Views.Tap("ChannelMatchingButton");
		Views.Tap("ChannelButton");
		Views.Type(typed);
		Views.Tap("OkButton");
	}

	/// <summary>The lobby's troop battle menu with an opponent matched.</summary>
	static TroopBattleMatchingMenu Match(StandInClient client)
	{
		Views.EnterLobby(client);
		Views.Tap("TroopBattleButton");
		Views.Tap("RandomMatchingButton");
		return Object.FindObjectOfType<TroopBattleMatchingMenu>();
	}

	/// <summary>A match shows the opponent; Ready puts him on the right-hand team of the party menu, the fight is won (its reward, 100 gold, given), the result shows the BP won and the record, and returns to the troop battle menu.</summary>
	[Fact]
	public void TroopBattleMatchesFightsAndReturnsToItsMenu()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser rival = Player(client, "rival");
			TroopBattleMatchingMenu menu = Match(client);
			Assert.Equal("rival", Text(menu, "Players/OppPlayer/UserInfo/UserNameText"));

			Views.Tap("ReadyButton");
			Player opponent = GameInfo.GetPlayerManager().FindPlayer(rival.UserId);
			Assert.Equal(PlayTeam.TEAM_PLACE.RIGHT_TEAM, GameInfo.GetPlayerManager().FindPlayTeam(opponent.GetTeamId()).TeamPlace);
			Views.Tap("StartButton");
			Assert.True(StandInClient.RunUntil(() => BattleJobTests.State() == GameStateContextBattle.STAGE_GAME_STATE.STATE_FIGHT_ENEMY, 10));
			Assert.Contains("TroopBattleEvent_VsTroop(Clone): \"player\", \"rival\"", Views.Screen());
			Assert.True(StandInClient.RunUntil(() => !Views.Screen().Contains("TroopBattleEvent_VsTroop"), 10), Views.Screen());
			Assert.Equal(GameStateContextBattle.STAGE_GAME_STATE.STATE_FIGHT_ENEMY, BattleJobTests.State());
			lock (client.Servers.Store.Sync)
				Assert.Equal("troop_battle", Menus.Me(client).Battles.Values.Single().BattleId);

			BattleJobTests.Kill(GameStage.GetGameStage(), GameStage.GetGameStage().GetMyEnemyTroop().Characters);
			BattleJobTests.WaitFor("StageResultTroopBattleButton");
			ServerOpenedResult.OpenedItem reward = GameInfo.GetPlayerManager().GetMe().BattleData.RewardedResult.OpenedItems.Single();
			Assert.Equal(("Item_Gold", 100), (reward.item_name_id, reward.item_count));
			StageEvent_StageResultUi result = Object.FindObjectOfType<StageEvent_StageResultUi>();
			string won = "+" + client.Servers.Settings.TroopBattleWinPoint;
			Assert.True(StandInClient.RunUntil(() => Text(result, "ResultDialog/ResultGroup/UserInfo/LeagueDiffExpText") == won));
			Assert.Equal(won, Text(result, "ResultDialog/ResultGroup/Winning_Number_Text"));
			Assert.StartsWith("1", Text(result, "ResultDialog/ResultGroup/WinNumber_Result_Text"));
			Assert.StartsWith("0", Text(result, "ResultDialog/ResultGroup/LoseNumber_Result_Text"));
			Assert.Contains("\"3연승부터 보너스 (최대 5연승)\"", Views.Screen());
			Views.Tap("StageResultTroopBattleButton");
			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "MainMenu" && Object.FindObjectOfType<TroopBattleMatchingMenu>() != null, 10));
			lock (client.Servers.Store.Sync)
				Assert.Empty(Menus.Me(client).Battles);
		}
	}

	/// <summary>Visit shows the opponent's heroes in a troop menu that cannot sell or expand.</summary>
	[Fact]
	public void VisitShowsTheOpponentsHeroesReadOnly()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser rival = Player(client, "rival");
			Match(client);
			Views.Tap("VisitButton");

			TroopMenu troop = Object.FindObjectsOfType<TroopMenu>().Single(x => x.name.EndsWith("(Clone)"));
			Assert.Equal(rival.Characters.Where(x => x.CharacterInfoId != 4).Select(x => x.CharacterId).OrderBy(x => x), HeroTests.Cards().OrderBy(x => x));
			Assert.False(troop.transform.Find("BottomMenu").gameObject.activeSelf);
		}
	}

	/// <summary>Alone in a random room, the relay gives a made-up partner, who is shown and always ready; my ready starts the raid.</summary>
	[Fact]
	public void RandomRaidRoomGetsAStandInPartnerAndStarts()
	{
		using (StandInClient client = new StandInClient())
		{
			client.Servers.Settings.FakePartnerAfterSeconds = 0.2;
			RaidBattleMatchingMenu menu = OpenRaid(client);

			Views.Tap("RandomMatchingButton");
			Assert.NotNull(GameObject.Find("FindingUserMessage(Clone)"));
			Assert.True(StandInClient.RunUntil(() => Text(menu, "Players/OtherPlayer/UserNameText") != string.Empty));
			Assert.StartsWith("Player", Text(menu, "Players/OtherPlayer/UserNameText"));
			Assert.Equal(1, MultiplayGame.GetMultiplayGame().GetRoom().fake_user_count);
			Assert.Null(GameObject.Find("FindingUserMessage(Clone)"));

			TapWhenEnabled("StartButton");
			Assert.True(StandInClient.RunUntil(() => BattleJobTests.State() == GameStateContextBattle.STAGE_GAME_STATE.STATE_FIGHT_ENEMY, 10));
			lock (client.Servers.Store.Sync)
				Assert.Equal("raid_battle", Menus.Me(client).Battles.Values.Single().BattleId);
		}
	}

	/// <summary>The raid menu in channel 7 (after a typed non-number that joins nothing) with rival entered through the peer, shown on the menu.</summary>
	static RelayPeer ChannelWithPeer(StandInClient client, RaidBattleMatchingMenu menu, StoredUser rival)
	{
		JoinChannel("abc");
		Assert.Equal(string.Empty, GameInfo.GetGameInfo().MultiplayRoomType);
		JoinChannel("007");
		Assert.True(StandInClient.RunUntil(() => MultiplayGame.GetMultiplayGame().GetRoom() != null));
		Assert.Equal(7, GameInfo.GetGameInfo().MultiplayRoomNo);
		RelayPeer peer = new RelayPeer(client.Servers.RelayPort);
		peer.Control("connected_channel_matching_room", ("room_id", GameInfo.GetGameInfo().MultiplayRoomId), ("user_id", rival.UserId));
		Assert.True(StandInClient.RunUntil(() => Text(menu, "Players/OtherPlayer/UserNameText") == "rival"));
		return peer;
	}

	/// <summary>A typed channel room shows the player who enters; his ready is shown, and the battle starts (ticket paid, both players in one team) once I am ready too.</summary>
	[Fact]
	public void ChannelRaidRoomStartsWhenBothAreReady()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser rival = Player(client, "rival");
			RaidBattleMatchingMenu menu = OpenRaid(client);
			using (RelayPeer peer = ChannelWithPeer(client, menu, rival))
			{
				peer.Control("ready_in_room");
				Assert.True(StandInClient.RunUntil(() => menu.transform.Find("Players/OtherPlayer/ReadyText").gameObject.activeSelf));
				int tickets = Menus.Me(client).GetItem("Item_Ticket_Meat");

				TapWhenEnabled("StartButton");

				Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "LoadingScene"));
				Assert.Equal(tickets - 1, Menus.Me(client).GetItem("Item_Ticket_Meat"));
				PlayerManager players = GameInfo.GetPlayerManager();
				Player partner = players.FindPlayer(rival.UserId);
				Assert.Equal(0, partner.GetTeamId());
				Assert.NotEqual(players.FindPlayer(GameInfo.GetMyUserId()).PlayerEntryId, partner.PlayerEntryId);
			}
		}
	}

	/// <summary>In the play room the score goes both ways through the relay; the partner leaving hands its player to me, the remaining master.</summary>
	[Fact]
	public void PlayRoomRelaysScoresAndHandsTheLeaverToTheMaster()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser rival = Player(client, "rival");
			RaidBattleMatchingMenu menu = OpenRaid(client);
			// The play room as the loading scene finds it, with no stage loaded after it.
			client.AddScene("LoadingScene", () => { });
			using (RelayPeer peer = ChannelWithPeer(client, menu, rival))
			{
				peer.Control("ready_in_room");
				TapWhenEnabled("StartButton");
				Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "LoadingScene"));
				MultiplayGame multiplay = MultiplayGame.GetMultiplayGame();
				Player partner = GameInfo.GetPlayerManager().FindPlayer(rival.UserId);

				multiplay.SendRelay_Score(GameInfo.GetMyUserId(), 5);
				multiplay.SetGamePlayIsReady(true);
				multiplay.SendRelay_Score(GameInfo.GetMyUserId(), 42);
				peer.Send(TcpParser.Serialize((ushort)RelayPacketIds.Score, new RelayPackets.Score { player_id = rival.UserId, score = 7 }));

				Assert.True(StandInClient.RunUntil(() => partner.BattleData.RuntimeScore == 7 && peer.Packets(RelayPacketIds.Score).Count > 0));
				RelayPackets.Score sent = TcpParser.Deserialize<RelayPackets.Score>(peer.Packets(RelayPacketIds.Score).Single());
				Assert.Equal((GameInfo.GetMyUserId(), 42), (sent.player_id, sent.score));

				peer.Control("exit_room");
				Assert.True(StandInClient.RunUntil(() => partner.MasterUserId == GameInfo.GetMyUserId()));
				Assert.Equal(GameInfo.GetMyUserId(), GameInfo.GetPlayerManager().GameMasterUserId);
			}
		}
	}
}
