using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>Admin and operations tools, as their inspector buttons call them, against the stand-in servers.</summary>
public class AdminToolTests
{
	/// <summary>
	/// Passed as the admin id and password to every tool call below.
	/// </summary>
	const string Id = "admin";
	const string Password = "admin";

	/// <summary>A message prefab: an asset holding a MultiMessage with one English text.</summary>
	static GameObject Message(string text)
	{
		GameObject prefab = Resources.Load<GameObject>("TestPrefabs/Message");
		prefab.AddComponent<MultiMessage>().Languages.Add(new LanguageText { Code = "eng", Text = text });
		return prefab;
	}

	static T Tool<T>() where T : Component
	{
		// Each call creates a new GameObject named after the component type, so every test works
		// on its own tool instance with default field values.
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	static StoredUser OtherUser(StandInClient client)
	{
		// Takes the store lock and adds a second user next to the logged-in player, which is why
		// later counts start at 2.
		lock (client.Servers.Store.Sync)
			return client.Servers.Store.CreateUser("android", "other@localhost", string.Empty, "other");
	}

	[Fact]
	public void MailIsSentToTheListedUserWithItsMessage()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser me = Menus.Me(client);
			SendMailToUsers tool = Tool<SendMailToUsers>();
			// The mail is addressed to the logged-in user's own id, cast to int because that is
			// the MailEvent field's type.
			tool.MailEvents.Add(new SendMailToUsers.MailEvent { UserId = (int)me.UserId, ItemId = "Item_Gold", ItemCount = 50, MessagePrefab = Message("welcome") });

			tool.CommitToDbServer(Id, Password);
			Menus.Settle();

			// Only the message text is checked here, not the gold item or its count of 50.
			lock (client.Servers.Store.Sync)
			{
				Assert.Contains(me.Mails, x => x.Message.Contains("welcome"));
			}
		}
	}

	[Fact]
	public void RemovingUsersStopsAtABadNumericId()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser other = OtherUser(client);
			RemoverUserDb tool = Tool<RemoverUserDb>();
			tool.EmailsToRemove = new List<string> { "player@localhost" };
			// 12x does not parse as a number, and the count of 2 checked next shows the whole
			// commit is dropped, including the removal by email.
			tool.UserNumberIdToRemove = new List<string> { "12x" };

			tool.CommitToDbServer(Id, Password);
			Menus.Settle();
			lock (client.Servers.Store.Sync)
				Assert.Equal(2, client.Servers.Store.Users.Count);

			// The email list is left as it was, so this commit removes both the emailed user and
			// the one given by id, and the store ends up empty.
			tool.UserNumberIdToRemove = new List<string> { other.UserId.ToString() };
			tool.CommitToDbServer(Id, Password);
			Menus.Settle();
			lock (client.Servers.Store.Sync)
				Assert.Empty(client.Servers.Store.Users);
		}
	}

	[Fact]
	public void RemovingARangeRemovesOnlyTheUsersInIt()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser me = Menus.Me(client);
			StoredUser other = OtherUser(client);
			RemoveUserRangeDb tool = Tool<RemoveUserRangeDb>();
			// The range runs from the second user's id to that id plus 10. For ids 1 and 2 it
			// covers 2 through 12, so only user 1 is left. The test relies on the logged-in user's
			// id lying outside the range.
			tool.RemovingUserRangeBase = (int)other.UserId;
			tool.RemovingUserRangeEnd = (int)other.UserId + 10;

			tool.CommitToDbServer(Id, Password);
			Menus.Settle();

			lock (client.Servers.Store.Sync)
				Assert.Equal(new[] { me.UserId }, client.Servers.Store.Users.Keys.ToArray());
		}
	}

	[Fact]
	public void ReloadedHackUserListSendsThatUserToReLogin()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			// An empty NetworkReLogin scene is registered so that a switch to it shows up in
			// Engine.CurrentScene.
			client.AddScene("NetworkReLogin", () => { });
			lock (client.Servers.Store.Sync)
				Menus.Me(client).IsHackUser = true;

			Tool<RefreshHackUserListDb>().CommitToDbServer(Id, Password);
			Menus.Settle();
			// Reloading the list does not move the client on its own. The forced regen-item poll
			// below is what leads to NetworkReLogin, and RunUntil waits for that.
			Assert.NotEqual("NetworkReLogin", Engine.CurrentScene);
			AttackOnRegenItems.GetAttackOnRegenItems().ForcePollingRegenItems();

			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "NetworkReLogin"));
		}
	}

	/// <summary>The data migrations are sent to paths the server knows (an unknown one ends in re-login).</summary>
	[Fact]
	public void MigrationsAreAccepted()
	{
		using (StandInClient client = new StandInClient())
		{
			client.AddScene("NetworkReLogin", () => { });
			ChangeToStarLevelDb starLevels = Tool<ChangeToStarLevelDb>();
			starLevels.ChangeLevelAndExperience(Id, Password);
			starLevels.ChangeReinforcementLevels(Id, Password);
			Tool<ExtendedDb>().CommitToDbServer(Id, Password);
			Menus.Settle();

			// Staying off NetworkReLogin is the only check; the migrated data itself is never
			// read.
			Assert.NotEqual("NetworkReLogin", Engine.CurrentScene);
		}
	}

	[Fact]
	public void PublishedNoticesReachTheNextLogin()
	{
		using (StandInClient client = new StandInClient())
		{
			NoticeTextDb notices = Tool<NoticeTextDb>();
			notices.Languages.Add(new LanguageText { Code = "eng", Text = "maintenance tonight" });

			// The notice is committed before LogIn, so the login that follows is the one expected
			// to carry it into GameInfo.
			notices.CommitToDbServer(Id, Password);
			Menus.Settle();
			client.LogIn();

			// The lookup asks for eng, with kor as the second code, while the notice was stored
			// with eng only.
			Assert.Equal("maintenance tonight", MultiMessage.FindMatchedText(GameInfo.GetGameInfo().DbNotices, "eng", "kor"));
		}
	}

	[Fact]
	public void QuestSchemaIsUploaded()
	{
		using (StandInClient client = new StandInClient())
		{
			QuestManager questManager = ManualFactory.GetFactory().FindPrefabComponent<QuestManager>("QuestManager");
			lock (client.Servers.Store.Sync)
				client.Servers.Store.QuestSchema = null; // a server without the schema it starts with

			questManager.CommitToDbServer(Id, Password);
			Menus.Settle();

			lock (client.Servers.Store.Sync)
			{
				// Both the Daily key and the version must come back after the schema was set to
				// null above.
				Assert.True(client.Servers.Store.QuestSchema.ContainsKey("Daily"));
				Assert.Equal(questManager.QuestSchemaVersion, client.Servers.Store.QuestSchemaVersion);
			}
		}
	}

	/// <summary>Each user's exported quest steps are logged keyed by the old schema's quest ids.</summary>
	[Fact]
	public void ExportedQuestsAreReKeyedByQuestId()
	{
		using (StandInClient client = new StandInClient())
		{
			StoredUser other = OtherUser(client);
			// Seeds one quest with two steps: status [2,1] and counts [10,4].
			lock (client.Servers.Store.Sync)
				other.Quests = System.Text.Json.Nodes.JsonNode.Parse("{\"Daily\":{\"MonsterKillNoname\":{\"status\":[2,1],\"counts\":[10,4]}}}").AsObject();
			// Console output is redirected to capture what the converter logs. The finally block
			// restores it even if the conversion throws, so later tests still write to the real
			// console.
			System.IO.TextWriter console = System.Console.Out;
			System.IO.StringWriter log = new System.IO.StringWriter();
			System.Console.SetOut(log);
			try
			{
				Tool<QuestConverterDb>().ConvertAllDbQuests(Id, Password);
				Menus.Settle();
			}
			finally
			{
				System.Console.SetOut(console);
			}

			// All whitespace is stripped, so the match does not depend on how the JSON is
			// indented. Step i takes status[i] and counts[i]: step 0 becomes state 2 and count 10,
			// step 1 becomes state 1 and count 4.
			string logged = System.Text.RegularExpressions.Regex.Replace(log.ToString(), @"\s", string.Empty);
			Assert.Contains("{\"user_id\":" + other.UserId + ",\"quests\":{\"Daily_MonsterKillNoname_0\":{\"state\":2,\"count\":10},\"Daily_MonsterKillNoname_1\":{\"state\":1,\"count\":4}}}", logged);
		}
	}

	/// <summary>Runs the tool with the target servers of TEST_SERVER (the only targets that have a maintenance server).</summary>
	static void WithMaintenanceServer(System.Action<MaintenanceServerManager> use)
	{
		GameServerUrl urls = GameServerUrl.GetGameServerUrlObject();
		// Read before the target type changes, so it holds the current target's servers, which the
		// added TEST_SERVER entry reuses.
		GameServerUrl.TargetServerData local = GameServerUrl.GetTargetServerData();
		GameServerUrl.SERVER_TARGET_TYPE targetType = urls.ServerTargetType;
		urls.TargetServers.Add(new GameServerUrl.TargetServerData { ServerTargetType = GameServerUrl.SERVER_TARGET_TYPE.TEST_SERVER, GameServer = local.GameServer, MaintenanceServer = local.MaintenanceServer });
		urls.ServerTargetType = GameServerUrl.SERVER_TARGET_TYPE.TEST_SERVER;
		try
		{
			MaintenanceServerManager tool = Tool<MaintenanceServerManager>();
			use(tool);
		}
		finally
		{
			urls.ServerTargetType = targetType;
			// Removes the last entry, which is the one added above only as long as use added none
			// itself.
			urls.TargetServers.RemoveAt(urls.TargetServers.Count - 1);
		}
	}

	[Fact]
	public void MaintenanceBreakIsScheduledOnBothServersOnlyOnceStarted()
	{
		using (StandInClient client = new StandInClient())
		{
			ServerSettings settings = client.Servers.Settings;
			WithMaintenanceServer(tool =>
			{
				// This first call leaves both flags off; only the second, identical call below
				// schedules the break.
				tool.StartMaintenanceBreak(Id, Password, 10, 30);
				Menus.Settle();
				Assert.False(settings.MaintenanceBreak || settings.ServerBreak);

				long now = UserStore.NowMs();
				tool.StartMaintenanceBreak(Id, Password, 10, 30);
				Assert.True(StandInClient.RunUntil(() => settings.MaintenanceBreak));
				Menus.Settle();
				// The end lies 10 + 30 = 40 minutes ahead, so between 2,400,000 and 2,460,000 ms
				// allowing a minute of slack. The server break starts 10 minutes (600,000 ms)
				// ahead and lasts 30 minutes.
				Assert.InRange(settings.MaintenanceEndMs - now, 40 * 60000L, 41 * 60000L);
				Assert.True(settings.ServerBreak);
				Assert.InRange(settings.ServerBreakStartMs - now, 10 * 60000L, 11 * 60000L);
				Assert.Equal(30, settings.ServerBreakDurationMin);

				// Stopping clears the maintenance flag, which RunUntil waits for, and the server
				// break flag as well.
				tool.StopMaintenanceBreak(Id, Password);
				Assert.True(StandInClient.RunUntil(() => !settings.MaintenanceBreak));
				Menus.Settle();
				Assert.False(settings.ServerBreak);
			});
		}
	}

	[Fact]
	public void NewVersionCodeAndTestIpsArePublished()
	{
		using (StandInClient client = new StandInClient())
		{
			ServerSettings settings = client.Servers.Settings;
			// Starting from 0 makes a successful publish visible as a change to
			// GetNewVersionCode's value.
			settings.VersionCode = 0;
			WithMaintenanceServer(tool =>
			{
				Engine.RunFrame(0.02f);
				tool.UpdateNewVersionCode(Id, Password);
				tool.AddTestIp(Id, Password, "10.0.0.7");
				Assert.True(StandInClient.RunUntil(() => settings.AllowedIps.Contains("10.0.0.7")));
				Assert.Equal(VersionCode.GetNewVersionCode(), settings.VersionCode);

				tool.RemoveTestIp(Id, Password, "10.0.0.7");
				// An empty list after the removal shows the added address was the only allowed IP.
				Assert.True(StandInClient.RunUntil(() => settings.AllowedIps.Count == 0));
			});
		}
	}

	[Fact]
	public void PushGoesToAllUsersWithATokenOrToTheListedOnes()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser me = Menus.Me(client);
			StoredUser other = OtherUser(client);
			lock (client.Servers.Store.Sync)
			{
				me.GcmToken = "token-me";
				other.GcmToken = "token-other";
			}
			PushMessageManager tool = Tool<PushMessageManager>();
			tool.MessageObject = Message("come back");

			tool.SendToAll(Id, Password);
			Menus.Settle();
			tool.UserIds.Add(other.UserId.ToString());
			tool.SendToUsers(Id, Password);
			Menus.Settle();

			lock (client.Servers.Store.Sync)
			{
				// The three entries are two from SendToAll, one for each user with a token,
				// followed last by the targeted send that carries only the other user's id.
				List<PushMessage> sent = client.Servers.Store.PushMessages;
				Assert.Equal(3, sent.Count);
				Assert.Equal(new[] { other.UserId }, sent[2].UserIds);
				Assert.Contains("come back", sent[2].Text);
			}
		}
	}

	[Fact]
	public void GameEventsAreSetAllOrNoneAndRemovedWhenFlagged()
	{
		using (StandInClient client = new StandInClient())
		{
			GameEventManager tool = Tool<GameEventManager>();
			GameObject message = Message("event reward");
			tool.GameEvents.Add(new GameEventManager.GameEvent { event_name_id = "login", event_date_id = "0101", start_now = true, duration_hours = 24, reward_item_id = "Item_Gold", reward_item_count = 100, messag_prefab = message });
			// This second event has no event_name_id, and the empty store after the commit shows
			// that one incomplete event blocks both.
			tool.GameEvents.Add(new GameEventManager.GameEvent { messag_prefab = message });

			tool.CommitToDbServer(Id, Password);
			Menus.Settle();
			lock (client.Servers.Store.Sync)
				Assert.Empty(client.Servers.Store.Events);

			tool.GameEvents[1].event_name_id = "attendance";
			tool.CommitToDbServer(Id, Password);
			Menus.Settle();
			// EventFullId is the name and date joined by a dot, so the event with no date gives
			// attendance.
			lock (client.Servers.Store.Sync)
				Assert.Equal(new[] { "login.0101", "attendance." }, client.Servers.Store.Events.Select(x => x.EventFullId).ToArray());

			// Only events flagged remove_event are taken out by RemoveEvents; the unflagged
			// attendance event stays.
			tool.GameEvents[0].remove_event = true;
			tool.RemoveEvents(Id, Password);
			Menus.Settle();
			lock (client.Servers.Store.Sync)
				Assert.Equal("attendance.", Assert.Single(client.Servers.Store.Events).EventFullId);
		}
	}
}
