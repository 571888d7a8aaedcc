/*
 * Drives the shipped lobby as a player would, through Views taps, typed text and the back key,
 * against a StandInClient whose server store each test seeds under Store.Sync before entering the
 * lobby. Results are read from the Views.Screen text, from GameObjects found in the scene, from
 * the stored user and from Engine flags. A module initializer clears MainMenu's two first-lobby
 * flags once before any test runs, so the attendance and notice dialogs stay shut and taps reach
 * the lobby. Only the attendance test sets the flags back, through FirstLobbyOfSession.
 */
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using GameServer;
using GooglePlay;
using UnityEngine;
using Xunit;

/// <summary>Lobby and account settings: the shipped lobby and its dialogs, reached by taps.</summary>
public class LobbyTests
{
	/// <summary>A prefab (an asset outside the scene: a blank one from Resources) holding T.</summary>
	internal static GameObject Prefab<T>(string name) where T : Component
	{
		// No Instantiate happens here, so T is added to the loaded asset itself.
		GameObject prefab = Resources.Load<GameObject>("TestPrefabs/" + name);
		prefab.AddComponent<T>();
		return prefab;
	}

	/// <summary>
	/// The attendance and notice dialogs open by themselves on the first lobby of a session only
	/// (MainMenu's static flags): the tests run as a session that has shown them, so that their
	/// taps reach the lobby; FirstLobbyOfSession makes the next lobby the first one.
	/// </summary>
	[ModuleInitializer]
	internal static void SessionHasShownTheFirstDialogs()
	{
		// Passing false marks the session as having already shown both dialogs.
		FirstLobbyOfSession(false);
	}

	internal static void FirstLobbyOfSession(bool first)
	{
		// The names are MainMenu's private static fields as spelled there, "Dialg" included. If
		// GetField finds no field it returns null, and SetValue then throws.
		foreach (string flag in new[] { "IsFirstNoticeDialog", "IsFirstMonthlyAttendanceDialg" })
			typeof(MainMenu).GetField(flag, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, first);
	}

	/// <summary>The player's `back`: the back key pressed and released over two frames.</summary>
	internal static void Back()
	{
		// Both the press and the release are queued before the frames run, and two frames let the
		// lobby handle the key before the caller reads the screen.
		Input.SetButton("Cancel", true);
		Input.SetButton("Cancel", false);
		Engine.RunFrame(0.02f);
		Engine.RunFrame(0.02f);
	}

	static void SendNickname(string typed)
	{
		Views.Tap("NicknameInputButton");
		Views.Type(typed);
		Views.Tap("SendNicknameButton");
	}

	[Fact]
	public void NewUserSetsANicknameAndARefusedOneIsRefused()
	{
		using (StandInClient client = new StandInClient())
		{
			// Every store change in these tests is made under Store.Sync; the user "Taken" makes
			// that nickname a duplicate.
			lock (client.Servers.Store.Sync)
				client.Servers.Store.CreateUser("android", "other@localhost", string.Empty, "Taken");
			// With NameNewUsers off, the new user has no name, so the lobby opens the nickname
			// input.
			client.Servers.Settings.NameNewUsers = false;
			Views.EnterLobby(client);
			Assert.Contains("NicknameInputDialog:", Views.Screen());

			// "ADMIN" is refused by the bad-nickname dialog and "Taken" by the duplicate one;
			// after both, the stored name is still empty.
			SendNickname("ADMIN");
			Assert.Contains("BadNicknameDialogPrefab(Clone): OkButton", Views.Screen());
			Views.Tap("OkButton");
			SendNickname("Taken");
			Assert.Contains("OverlappedNicknameDialogPrefab(Clone): OkButton", Views.Screen());
			Views.Tap("OkButton");
			Assert.Equal(string.Empty, Menus.Me(client).UserName);

			// "Hero 1!" is stored as "Hero1": the space and the '!' are dropped, and the lobby
			// shows the same filtered name.
			SendNickname("Hero 1!");
			Assert.Equal("Hero1", Menus.Me(client).UserName);
			Assert.DoesNotContain("NicknameInputDialog", Views.Screen());
			Assert.Contains("\"Hero1\"", Views.Screen());
		}
	}

	[Fact]
	public void SettingsSwitchTheLanguage()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			Views.Tap("SettingButton");
			// The settings dialog first shows its title in the default language.
			Assert.Contains("\"설정\"", Views.Screen());

			// Choosing English redraws the open dialog at once, and OK stores "eng" on the server
			// user.
			Views.Tap("LanguageButton");
			Views.Tap("LanguageButton.eng");
			Assert.Contains("\"Settings\"", Views.Screen());
			Views.Tap("OkButton");
			Assert.Equal("eng", Menus.Me(client).Lang);

			// Japanese is only a preview: Cancel brings the English title back, and the local
			// DbUserInfo.lang stays "eng".
			Views.Tap("LanguageButton");
			Views.Tap("LanguageButton.jpn");
			Assert.Contains("\"設定\"", Views.Screen());
			Views.Tap("CancelButton");
			Assert.Contains("\"Settings\"", Views.Screen());
			Assert.Equal("eng", GameInfo.GetMyUserData().DbUserInfo.lang);
			Views.Tap("OkButton");
			Assert.DoesNotContain("SettingDialog", Views.Screen());
		}
	}

	/// <summary>The first lobby of a session opens the attendance, then the notice, which pages to its second banner, opens the cafe's page and closes.</summary>
	[Fact]
	public void AttendanceAndNoticeOpenOnTheFirstLobbyAndClose()
	{
		using (StandInClient client = new StandInClient())
		{
			lock (client.Servers.Store.Sync)
				client.Servers.Store.Notices = System.Text.Json.Nodes.JsonNode.Parse("[{\"code\":\"kor\",\"text\":\"k\"},{\"code\":\"eng\",\"text\":\"e\"}]");
			FirstLobbyOfSession(true);
			Views.EnterLobby(client);
			// One more frame lets the dialogs open after entering the lobby.
			Engine.RunFrame(0.02f);

			Transform calendar = GameObject.Find("MonthlyAttendanceDialog(Clone)").transform;
			// Day 1, today's reward, is focused while day 3 is still normal, and the next-time
			// text is an hh:mm:ss countdown.
			Assert.True(calendar.Find("Slots/Day1/RewardCard/State/Focused").gameObject.activeSelf);
			Assert.True(calendar.Find("Slots/Day3/RewardCard/State/Normal").gameObject.activeSelf);
			Assert.Matches("^\\d\\d:\\d\\d:\\d\\d$", calendar.Find("TopBar/GuideBar/DailyAttendance/NextTimeText").GetComponent<TextMesh>().text);
			Views.Tap("OkButton");
			Assert.DoesNotContain("MonthlyAttendanceDialog", Views.Screen());
			Assert.Contains("NoticeDialog(Clone): NextButton, OkButton, NaverCafeButton, \"k\"", Views.Screen());
			// Application.OpenURL writes its address to the console here, so the console is
			// captured to check the cafe link.
			System.IO.TextWriter console = System.Console.Out;
			System.IO.StringWriter log = new System.IO.StringWriter();
			System.Console.SetOut(log);
			try
			{
				Views.Tap("NaverCafeButton");
			}
			finally
			{
				System.Console.SetOut(console);
			}
			Assert.Contains("Application.OpenURL: " + Object.FindObjectOfType<NoticeDialog>().NaverCafeUrl, log.ToString());
			Views.Tap("NextButton");
			// Appending "\n" makes the match require that nothing follows NaverCafeButton on that
			// line, so the second page lists neither NextButton nor a text.
			Assert.Contains("NoticeDialog(Clone): OkButton, NaverCafeButton\n", Views.Screen() + "\n");
			Views.Tap("OkButton");
			Assert.DoesNotContain("NoticeDialog", Views.Screen());

			// The attendance dialog also opens from its lobby button, and OK leaves no dialog
			// clone at all.
			Views.Tap("MonthlyAttendanceButton");
			Views.Tap("OkButton");
			Assert.DoesNotContain("Dialog(Clone)", Views.Screen());
		}
	}

	/// <summary>`back` opens the exit dialog (Cancel closes it), whose OK quits; the quit button quits at once.</summary>
	[Fact]
	public void BackOpensTheExitDialogWhoseOkQuits()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			// The first back opens the exit dialog, and Cancel only closes it.
			Back();
			Views.Tap("CancelButton");
			Assert.DoesNotContain("ExitDialog", Views.Screen());

			Back();
			Assert.Contains("ExitDialog(Clone): OkButton, CancelButton", Views.Screen());
			Views.Tap("OkButton");
			Assert.True(Engine.QuitRequested);

			// The flag is cleared so that the assertion below checks the GameQuitButton's own
			// quit.
			Engine.QuitRequested = false;
			Views.Tap("GameQuitButton");
			Assert.True(Engine.QuitRequested);
		}
	}

	[Fact]
	public void StatusTextsShowTheUsersWealthTicketsAndTimers()
	{
		using (StandInClient client = new StandInClient())
		{
			lock (client.Servers.Store.Sync)
			{
				StoredUser user = client.Servers.Store.CreateUser("android", "player@localhost", string.Empty, "player");
				user.Items["Item_Ticket_Meat"] = 2;
				// The lifetime item ends 3600000 + 30000 ms from now, one hour and 30 seconds.
				user.LifetimeItems["Item_Lifetime_Exp"] = UserStore.NowMs() + 3600000 + 30000;
			}
			Views.EnterLobby(client);

			string screen = Views.Screen();
			// N0 formats 1000 with the current culture's group separator, as the lobby does,
			// followed by the other two wealth texts.
			Assert.Contains("\"" + 1000.ToString("N0") + "\", \"100\", \"0\"", screen);
			// The meat ticket count 2 is followed by a two-part timer.
			Assert.Matches("\"2\", \"\\d\\d:\\d\\d\"", screen);
			Assert.Contains("\"Lv 1\", \"0%\", \"player\"", screen);
			// 3630 seconds left shows as "01:00", hours and minutes; the extra 30 seconds keep it
			// from reaching 00:59 while the test runs.
			Assert.Contains("\"01:00\"", screen);
		}
	}

	[Fact]
	public void BattleModeBelowItsEntryLevelShowsTheGuide()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			int entryLevel = AttackOnLevels.FindBattleData("troop_battle").EntryUserLevel;
			// Only the local level drops to one below the entry level, after login, so the tap
			// meets the guide.
			GameInfo.GetMyUserData().DbUserInfo.user_level = entryLevel - 1;

			Views.Tap("TroopBattleButton");
			Assert.Contains("BattleEntryLevelGuideDialog(Clone): OkButton, \"레벨 " + entryLevel, Views.Screen());
			Views.Tap("OkButton");
			Assert.DoesNotContain("BattleEntryLevelGuideDialog", Views.Screen());
		}
	}

	[Fact]
	public void AnnouncedServerBreakShowsItsGuideOverTheLobby()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			lock (client.Servers.Store.Sync)
			{
				client.Servers.Settings.ServerBreak = true;
				// The break starts 600000 ms (ten minutes) ahead and lasts 30 minutes; the
				// 120-second frame lets the lobby pick up the settings.
				client.Servers.Settings.ServerBreakStartMs = UserStore.NowMs() + 600000;
				client.Servers.Settings.ServerBreakDurationMin = 30;
			}
			Engine.RunFrame(120f);
			Menus.Settle();

			// [89] accepts either digit for the minutes left, and 00:30 is the 30-minute duration.
			Assert.Matches("ServerBreakGuideDialog\\(Clone\\): OkButton, \"서버 점검까지 [89], 점검 시간 00:30\"", Views.Screen());
		}
	}

	[Fact]
	public void AndroidAchievementsButtonOpensThePlayGamesList()
	{
		using (StandInClient client = new StandInClient())
		{
			// The activity is installed before the lobby opens, so the button's call is recorded.
			GooglePlayActivity activity = GooglePlayActivity.Install();
			Views.EnterLobby(client);

			Views.Tap("Archivements_Android_Button");

			Assert.Contains("startAchievementsActivity", activity.Calls);
		}
	}

	/// <summary>A developer button replays its tutorial and saves it as cleared.</summary>
	[Fact]
	public void TutorialButtonReplaysTheTutorialAndSavesIt()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			Assert.Empty(Object.FindObjectsOfType<CinemaDialog>());

			Views.Tap("Tutorial_NewUser_Button");

			Assert.Single(Object.FindObjectsOfType<CinemaDialog>());
			lock (client.Servers.Store.Sync)
				Assert.Contains("Tutorial_NewUser", StringUtil.Base64StringToString(Menus.Me(client).Storages["tutorial"]));
		}
	}

	/// <summary>The developer story button clears the saved stories and rebuilds them unplayed.</summary>
	[Fact]
	public void StoryClearButtonResetsStoryProgress()
	{
		using (StandInClient client = new StandInClient())
		{
			StoryTests.UseStories();
			lock (client.Servers.Store.Sync)
				client.Servers.Store.CreateUser("android", "player@localhost", string.Empty, "player").Storages["story"] =
					StringUtil.StringToBase64String("{\"Version\":1,\"Contents\":{\"Story_Enter\":{\"characters\":[[2,3,\"\"]]}}}");
			Views.EnterLobby(client);
			Assert.True(StoryManager.GetStoryManager().IsClearedStory("Story_Enter"));

			Views.Tap("Story_Clear_Button");

			Assert.False(StoryManager.GetStoryManager().IsClearedStory("Story_Enter"));
			// Clearing removes the whole "story" storage from the server user, not just its
			// entries.
			lock (client.Servers.Store.Sync)
				Assert.False(Menus.Me(client).Storages.ContainsKey("story"));
		}
	}

	/// <summary>The first login of the day brings the day's attendance reward of the calendar's table (day 1: 100 gold) to the mailbox.</summary>
	[Fact]
	public void FirstLoginOfTheDayMailsTheAttendanceReward()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			string mailId;
			lock (client.Servers.Store.Sync)
				mailId = Menus.Me(client).Mails.Single().MailId.ToString();

			Views.Tap("MailButton");
			Views.Tap("AcceptButton", mailId);

			// 1000 starting gold plus the 100 gold day-1 reward.
			Assert.Equal(1100, GameInfo.GetMyUserData().DbItemInfoList.GetItemCount("Item_Gold"));
		}
	}

	/// <summary>The lobby stands the week's troop battle leaders on their pedestals and the adventure party on its points.</summary>
	[Fact]
	public void LobbyShowsTheTopRankersAndTheParty()
	{
		using (StandInClient client = new StandInClient())
		{
			lock (client.Servers.Store.Sync)
			{
				StoredUser ranker = client.Servers.Store.CreateUser("android", "ranker@localhost", string.Empty, "Ranker");
				(ranker.TroopBattleWin, ranker.TroopBattlePoint) = (2, 30);
			}
			Views.EnterLobby(client);

			Transform rankers = GameObject.Find("MainMenu(Clone)/TopRankersStatue/Rankers").transform;
			Assert.Equal(new[] { true, false, false }, rankers.Cast<Transform>().Select(x => x.gameObject.activeSelf));
			Assert.Equal("Ranker", rankers.Find("RankerNo1/UserNameText").GetComponent<TextMesh>().text);
			Assert.Equal("Character_Knight", rankers.Find("RankerNo1/CharacterSlot").GetChild(0).name);
			Transform points = GameObject.Find("MainMenu(Clone)/BattleInCharacterPoints").transform;
			// Every battle point must hold an Avatar child.
			Assert.All(points.Cast<Transform>(), x => Assert.NotNull(x.Find("Avatar")));
		}
	}

	/// <summary>The waiting dialog holds the taps while a request runs: a lobby button tapped then does nothing.</summary>
	[Fact]
	public void TapWhileARequestRunsDoesNothing()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			// Holding the store lock keeps the story-clear request from finishing, so the waiting
			// dialog is still up when SettingButton is tapped; both taps are delivered, yet the
			// second opens nothing.
			lock (client.Servers.Store.Sync)
			{
				Assert.True(StandInPlayer.Phone.Tap("Story_Clear_Button"));
				Engine.RunFrame(0.02f);
				Engine.RunFrame(0.02f);
				Assert.True(StandInPlayer.Phone.Tap("SettingButton"));
				Engine.RunFrame(0.02f);
				Engine.RunFrame(0.02f);
			}
			// Settle runs after the lock is released, so the held request completes before the
			// screen is read.
			Menus.Settle();

			Assert.DoesNotContain("SettingDialog", Views.Screen());
		}
	}
}
