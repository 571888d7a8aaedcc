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

/// <summary>PvP troop battle and multiplayer raid (jobs.md §6): matching through the in-process game server, the raid room through its TCP relay.</summary>
public class PvpRaidTests
{
	static StoredUser Player(StandInClient client, string name)
	{
		lock (client.Servers.Store.Sync)
			return client.Servers.Store.CreateUser("android", name + "@localhost", string.Empty, name);
	}

	static string Text(GameObject menu, string path)
	{
		return menu.transform.Find(path).GetComponent<TextMesh>().text;
	}

	static GameInfo.GameId RaidGameId()
	{
		return new GameInfo.GameId { BattleId = "raid_battle", ChapterId = "lair", Difficulty = LevelDesign.GAME_DIFFICULTY_TYPE.Normal, StageIndexId = 0 };
	}

	/// <summary>The raid matching menu for the raid's one stage, with the parts its handlers show and hide (hidden prefabs under an inactive "Prefabs"); started (it makes the MultiplayGame).</summary>
	static RaidBattleMatchingMenu OpenRaid()
	{
		GameObject menuObject = new GameObject("RaidBattleMatchingMenu");
		Menus.Child(menuObject, "Players/OtherPlayer/UserNameText").AddComponent<TextMesh>();
		Menus.Child(menuObject, "Players/OtherPlayer/ReadyText");
		Menus.Child(menuObject, "Players/MyPlayer/ReadyText");
		Menus.Child(menuObject, "MatchButton");
		Menus.Child(menuObject, "StartButton").AddComponent<GuiButton>();
		Menus.Child(menuObject, "Prefabs").SetActive(false);
		Menus.Child(menuObject, "Prefabs/FindingUserMessage");
		Menus.Child(menuObject, "Prefabs/WaitingUserMessage");
		Menus.Child(menuObject, "Prefabs/Dialog_InputRaidChannel").AddComponent<Dialog_InputRaidChannel>().DialogId = "Dialog_InputRaidChannel";
		RaidBattleMatchingMenu menu = menuObject.AddComponent<RaidBattleMatchingMenu>();
		menu.SetGameId(RaidGameId());
		Menus.Settle();
		return menu;
	}

	/// <summary>Joins the raid channel as the menu's channel dialog does: typed on the keyboard, then OK.</summary>
	static void JoinChannel(RaidBattleMatchingMenu menu, string typed)
	{
		menu.OnButtonUp(Menus.Button("ChannelMatchingButton"));
		Dialog_InputRaidChannel dialog = Object.FindObjectsOfType<Dialog_InputRaidChannel>().Last(x => x.name.EndsWith("(Clone)"));
		dialog.OnButton(Menus.Button("ChannelButton"), false, null);
		TouchScreenKeyboard.Current.text = typed;
		TouchScreenKeyboard.Current.done = true;
		Engine.RunFrame(0.02f);
		dialog.OnButton(Menus.Button("OkButton"), false, null);
		Menus.Settle();
	}

	/// <summary>The troop battle matching menu with the parts its handlers show and hide; started.</summary>
	static TroopBattleMatchingMenu OpenMatching()
	{
		GameObject menuObject = new GameObject("TroopBattleMatchingMenu");
		Menus.Child(menuObject, "Players/OppPlayer/UserInfo/UserNameText").AddComponent<TextMesh>();
		Menus.Child(menuObject, "ReadyButton").SetActive(false);
		Menus.Child(menuObject, "RandomMatchingButton");
		TroopBattleMatchingMenu menu = menuObject.AddComponent<TroopBattleMatchingMenu>();
		Menus.Settle();
		return menu;
	}

	/// <summary>J54: without an entry ticket only a dialog shows; with one, random matching shows the opponent and offers Ready.</summary>
	[Fact]
	public void RandomMatchingShowsAnOpponentOnlyWithATicket()
	{
		using (StandInClient client = new StandInClient())
		{
			OutgamePrefabFactory.GetFactory().AddObject(Menus.DialogPrefab("Dialog_NotEnoughTicket"));
			client.LogIn();
			Player(client, "rival");
			TroopBattleMatchingMenu menu = OpenMatching();
			DbRegenItems.DbRegenItem tickets = GameInfo.GetMyUserData().DbRegenItems.FindRegenItem("Item_Ticket_Meat");
			tickets.item_count = 0;

			menu.OnButtonUp(Menus.Button("RandomMatchingButton"));
			Menus.Settle();
			Assert.Equal(2, Object.FindObjectsOfType<MessageDialog>().Count(x => x.DialogId == "Dialog_NotEnoughTicket"));
			Assert.Equal(string.Empty, Text(menu.gameObject, "Players/OppPlayer/UserInfo/UserNameText"));

			tickets.item_count = 1;
			menu.OnButtonUp(Menus.Button("RandomMatchingButton"));
			Menus.Settle();
			Assert.Equal("rival", Text(menu.gameObject, "Players/OppPlayer/UserInfo/UserNameText"));
			Assert.True(menu.transform.Find("ReadyButton").gameObject.activeSelf);
			Assert.False(menu.transform.Find("RandomMatchingButton").gameObject.activeSelf);
		}
	}

	/// <summary>J55: Ready puts the opponent on the right-hand team and opens the battle setting menu for the league's stage.</summary>
	[Fact]
	public void ReadyPutsTheOpponentOnTheRightTeamAndOpensTheBattleSetting()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser rival = Player(client, "rival");
			TroopBattleMatchingMenu menu = OpenMatching();
			menu.BattleSettingMenuPrefab = LobbyTests.Prefab<BattleSettingMenu>("BattleSettingMenu");
			menu.OnButtonUp(Menus.Button("RandomMatchingButton"));
			Menus.Settle();

			menu.OnButtonUp(Menus.Button("ReadyButton"));

			Player opponent = GameInfo.GetPlayerManager().FindPlayer(rival.UserId);
			Assert.Equal(1, opponent.GetTeamId());
			Assert.Equal(PlayTeam.TEAM_PLACE.RIGHT_TEAM, GameInfo.GetPlayerManager().FindPlayTeam(1).TeamPlace);
			Assert.Equal("rival", opponent.ClientUserData.DbLoginUserInfo.user_name);
			Assert.Single(Object.FindObjectsOfType<BattleSettingMenu>(), x => x.name.EndsWith("(Clone)"));
		}
	}

	/// <summary>J56: Visit shows the opponent's heroes in a troop menu that cannot sell or expand.</summary>
	[Fact]
	public void VisitShowsTheOpponentsHeroesReadOnly()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser rival = Player(client, "rival");
			TroopBattleMatchingMenu menu = OpenMatching();
			menu.TroopMenuPrefabs = HeroTests.TroopMenuPrefab();
			menu.OnButtonUp(Menus.Button("RandomMatchingButton"));
			Menus.Settle();

			menu.OnButtonUp(Menus.Button("VisitButton"));
			Menus.Settle();

			TroopMenu troop = Object.FindObjectsOfType<TroopMenu>().Single(x => x.name.EndsWith("(Clone)"));
			Assert.Equal(rival.Characters.Select(x => x.CharacterId).OrderBy(x => x), HeroTests.Cards().OrderBy(x => x));
			Assert.False(troop.transform.Find("BottomMenu").gameObject.activeSelf);
		}
	}

	/// <summary>J57, J59: alone in a random room, the relay gives a made-up partner, whom the menu fetches and shows.</summary>
	[Fact]
	public void RandomRaidRoomGetsAFakePartner()
	{
		using (StandInClient client = new StandInClient())
		{
			client.Servers.Settings.FakePartnerAfterSeconds = 0.2;
			client.LogIn();
			RaidBattleMatchingMenu menu = OpenRaid();

			menu.OnButtonUp(Menus.Button("RandomMatchingButton"));
			Engine.RunFrame(0.02f);
			Assert.NotNull(GameObject.Find("FindingUserMessage(Clone)"));
			Assert.True(StandInClient.RunUntil(() => Text(menu.gameObject, "Players/OtherPlayer/UserNameText") != string.Empty));

			MultiplayGame.PlayRoomInfo room = MultiplayGame.GetMultiplayGame().GetRoom();
			Assert.Equal(1, room.fake_user_count);
			Assert.Equal(GameInfo.GetMyUserId(), room.master_user_id);
			Assert.StartsWith("Player", Text(menu.gameObject, "Players/OtherPlayer/UserNameText"));
			Assert.Null(GameObject.Find("FindingUserMessage(Clone)"));
		}
	}

	/// <summary>J58, J59: a channel number typed in the dialog (not other text) joins that room; another player entering it is fetched and shown, and leaving it resets the match.</summary>
	[Fact]
	public void ChannelRoomShowsThePlayerWhoEnters()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser rival = Player(client, "rival");
			RaidBattleMatchingMenu menu = OpenRaid();

			JoinChannel(menu, "abc");
			Assert.Equal(string.Empty, GameInfo.GetGameInfo().MultiplayRoomType);
			JoinChannel(menu, "007");
			Assert.True(StandInClient.RunUntil(() => MultiplayGame.GetMultiplayGame().GetRoom() != null));
			Assert.Equal(7, GameInfo.GetGameInfo().MultiplayRoomNo);
			using (RelayPeer peer = new RelayPeer(client.Servers.RelayPort))
			{
				peer.Control("connected_channel_matching_room", ("room_id", GameInfo.GetGameInfo().MultiplayRoomId), ("user_id", rival.UserId));

				Assert.True(StandInClient.RunUntil(() => Text(menu.gameObject, "Players/OtherPlayer/UserNameText") == "rival"));
				MultiplayGame multiplay = MultiplayGame.GetMultiplayGame();
				Assert.Equal(2, multiplay.GetRoom().Users.Count);

				peer.Control("exit_room");
				Assert.True(StandInClient.RunUntil(() => Text(menu.gameObject, "Players/OtherPlayer/UserNameText") == string.Empty));
				Assert.NotSame(multiplay, MultiplayGame.GetMultiplayGame());
			}
		}
	}

	/// <summary>The menu in channel 7 with rival entered through the peer, shown on the menu.</summary>
	static RelayPeer ChannelWithPeer(StandInClient client, RaidBattleMatchingMenu menu, StoredUser rival)
	{
		JoinChannel(menu, "7");
		Assert.True(StandInClient.RunUntil(() => MultiplayGame.GetMultiplayGame().GetRoom() != null));
		RelayPeer peer = new RelayPeer(client.Servers.RelayPort);
		peer.Control("connected_channel_matching_room", ("room_id", GameInfo.GetGameInfo().MultiplayRoomId), ("user_id", rival.UserId));
		Assert.True(StandInClient.RunUntil(() => Text(menu.gameObject, "Players/OtherPlayer/UserNameText") == "rival"));
		return peer;
	}

	/// <summary>J60: the partner's ready is shown; the battle starts (ticket paid, loading scene entered, both players in one team) only once I am ready too.</summary>
	[Fact]
	public void RaidStartsWhenBothAreReady()
	{
		using (StandInClient client = new StandInClient())
		{
			client.AddScene("LoadingScene", () => { });
			client.LogIn();
			StoredUser rival = Player(client, "rival");
			RaidBattleMatchingMenu menu = OpenRaid();
			using (RelayPeer peer = ChannelWithPeer(client, menu, rival))
			{
				peer.Control("ready_in_room");
				Assert.True(StandInClient.RunUntil(() => menu.transform.Find("Players/OtherPlayer/ReadyText").gameObject.activeSelf));
				Menus.Settle();
				Assert.Equal(5, Menus.Me(client).GetItem("Item_Ticket_Meat"));

				menu.OnButtonUp(Menus.Button("StartButton"));

				Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "LoadingScene"));
				Assert.Equal(4, Menus.Me(client).GetItem("Item_Ticket_Meat"));
				Assert.Equal("raid_battle", GlobalLoadingScene.DanglingLoadingSceneInfo.BattleGameId.BattleId);
				PlayerManager players = GameInfo.GetPlayerManager();
				Player partner = players.FindPlayer(rival.UserId);
				Assert.Equal(0, partner.GetTeamId());
				Assert.Equal(rival.UserId, partner.MasterUserId);
				Assert.NotEqual(players.FindPlayer(GameInfo.GetMyUserId()).PlayerEntryId, partner.PlayerEntryId);
			}
		}
	}

	/// <summary>J61: in the play room the score goes both ways through the relay; the partner leaving hands its player to me, the remaining master.</summary>
	[Fact]
	public void PlayRoomRelaysScoresAndHandsTheLeaverToTheMaster()
	{
		using (StandInClient client = new StandInClient())
		{
			client.AddScene("LoadingScene", () => { });
			client.LogIn();
			StoredUser rival = Player(client, "rival");
			RaidBattleMatchingMenu menu = OpenRaid();
			using (RelayPeer peer = ChannelWithPeer(client, menu, rival))
			{
				peer.Control("ready_in_room");
				menu.OnButtonUp(Menus.Button("StartButton"));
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
