using System.Linq;
using GameServer;
using GooglePlay;
using UnityEngine;
using Xunit;

/// <summary>Lobby and account settings (jobs.md §2): the lobby's handlers as its buttons call them.</summary>
public class LobbyTests
{
	/// <summary>The lobby after an Android login, its Start run.</summary>
	internal static MainMenu Lobby(StandInClient client)
	{
		client.LogIn();
		MainMenu lobby = new GameObject("MainMenu").AddComponent<MainMenu>();
		Engine.RunFrame(0.02f);
		return lobby;
	}

	/// <summary>A prefab (an asset outside the scene: a blank one from Resources) holding T.</summary>
	internal static GameObject Prefab<T>(string name) where T : Component
	{
		GameObject prefab = Resources.Load<GameObject>("TestPrefabs/" + name);
		prefab.AddComponent<T>();
		return prefab;
	}

	/// <summary>A child object at the path under parent, made with its parents.</summary>
	internal static GameObject Child(Transform parent, string path)
	{
		foreach (string name in path.Split('/'))
		{
			Transform child = parent.Find(name);
			if (child == null)
			{
				child = new GameObject(name).transform;
				child.parent = parent;
			}
			parent = child;
		}
		return parent.gameObject;
	}

	[Fact]
	public void SubMenuOpensWhenRequestsClearAndTheLobbyCloses()
	{
		using (StandInClient client = new StandInClient())
		{
			MainMenu lobby = Lobby(client);
			lobby.MailPrefab = Prefab<MailMenu>("MailMenu");
			AttackOnRegenItems.GetAttackOnRegenItems().ForcePollingRegenItems();

			lobby.OnButtonUp(Menus.Button("MailButton"));
			MailMenu menu = Object.FindObjectsOfType<MailMenu>().FirstOrDefault();
			Assert.Null(menu);
			Menus.Settle();

			Assert.NotNull(Object.FindObjectsOfType<MailMenu>().FirstOrDefault());
			Assert.True(lobby == null);
		}
	}

	[Fact]
	public void BattleModeBelowItsEntryLevelShowsTheGuideInstead()
	{
		using (StandInClient client = new StandInClient())
		{
			MainMenu lobby = Lobby(client);
			lobby.TroopBattlePrefab = Prefab<MapScenarioMenu>("TroopBattleMenu");
			lobby.BattleEntryLevelDialgPrefab = Menus.DialogPrefab("BattleEntryLevelGuideDialg");
			int entryLevel = AttackOnLevels.FindBattleData("troop_battle").EntryUserLevel;
			GameInfo.GetMyUserData().DbUserInfo.user_level = entryLevel - 1;

			lobby.OnButtonUp(Menus.Button("TroopBattleButton"));
			Menus.Settle();
			Assert.Equal(2, Object.FindObjectsOfType<MessageDialog>().Count(x => x.DialogId == "BattleEntryLevelGuideDialg"));
			Assert.True(lobby != null);

			GameInfo.GetMyUserData().DbUserInfo.user_level = entryLevel;
			lobby.OnButtonUp(Menus.Button("TroopBattleButton"));
			Menus.Settle();
			Assert.True(lobby == null);
			Assert.True(GameObject.Find("TroopBattleMenu(Clone)") != null);
		}
	}

	/// <summary>Types the text into the dialog's keyboard (opened by its NicknameInputButton) and presses SendNicknameButton.</summary>
	static void SendNickname(NicknameInputDialog dialog, string typed)
	{
		dialog.OnButton(Menus.Button("NicknameInputButton"), false, null);
		TouchScreenKeyboard.Current.text = typed;
		TouchScreenKeyboard.Current.done = true;
		Engine.RunFrame(0.02f);
		dialog.OnButton(Menus.Button("SendNicknameButton"), false, null);
		Menus.Settle();
	}

	static int OpenDialogs(string dialogId)
	{
		return Object.FindObjectsOfType<DialogBase>().Count(x => x.DialogId == dialogId);
	}

	[Fact]
	public void NicknameIsCleanedCheckedAndSet()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			lock (client.Servers.Store.Sync)
				client.Servers.Store.CreateUser("android", "other@localhost", string.Empty, "Taken");
			GameObject dialogObject = new GameObject("NicknameInputDialog");
			Child(dialogObject.transform, "OkButton").AddComponent<GuiButton>().ButtonId = "OkButton";
			GameObject hidden = Child(dialogObject.transform, "Prefabs");
			Child(hidden.transform, "OverlappedNicknameDialogPrefab").AddComponent<MessageDialog>().DialogId = "OverlappedNicknameDialog";
			Child(hidden.transform, "BadNicknameDialogPrefab").AddComponent<MessageDialog>().DialogId = "BadNicknameDialog";
			hidden.SetActive(false);
			NicknameInputDialog dialog = dialogObject.AddComponent<NicknameInputDialog>();
			bool closedWithOk = false;
			dialog.SetDialogButtonDelegate((owner, button, down) => closedWithOk = button.ButtonId == "OkButton");
			Engine.RunFrame(0.02f);
			UserData me = GameInfo.GetMyUserData();
			int editable = me.DbLoginUserInfo.user_name_editable_count;

			SendNickname(dialog, "ADMIN");
			Assert.Equal(1, OpenDialogs("BadNicknameDialog"));
			SendNickname(dialog, "Taken");
			Assert.Equal(1, OpenDialogs("OverlappedNicknameDialog"));
			Assert.Equal("player", me.DbLoginUserInfo.user_name);
			Assert.False(closedWithOk);

			SendNickname(dialog, "Hero 1!");
			Assert.True(closedWithOk);
			Assert.Equal("Hero1", me.DbLoginUserInfo.user_name);
			Assert.Equal(editable - 1, me.DbLoginUserInfo.user_name_editable_count);
			Assert.Equal("Hero1", Menus.Me(client).UserName);
		}
	}

	[Fact]
	public void AttendanceCalendarMarksTodaysRewardAndCountsDown()
	{
		using (StandInClient client = new StandInClient())
		{
			MainMenu lobby = Lobby(client);
			GameObject prefab = Prefab<MonthlyAttendanceDialog>("MonthlyAttendanceDialog");
			foreach (string day in new[] { "Day1", "Day2", "Day3" })
				Child(prefab.transform, "Slots/" + day);
			foreach (string state in new[] { "Normal", "Focused", "Dimmed" })
				Child(prefab.transform, "Prefabs/RewardCard/State/" + state);
			Child(prefab.transform, "TopBar/GuideBar/DailyAttendance/NextTimeText").AddComponent<TextMesh>();
			lobby.MonthlyAttendancePrefab = prefab;

			lobby.OnButtonUp(Menus.Button("MonthlyAttendanceButton"));
			Engine.RunFrame(0.02f);
			Engine.RunFrame(0.02f);

			Transform calendar = GameObject.Find("MonthlyAttendanceDialog(Clone)").transform;
			Assert.Equal(1, GameInfo.GetMyUserData().DbUserInfo.monthly_attendance_rewarded_day);
			Assert.True(calendar.Find("Slots/Day1/RewardCard/State/Focused").gameObject.activeSelf);
			Assert.False(calendar.Find("Slots/Day1/RewardCard/State/Normal").gameObject.activeSelf);
			Assert.True(calendar.Find("Slots/Day3/RewardCard/State/Normal").gameObject.activeSelf);
			Assert.Matches("^\\d\\d:\\d\\d:\\d\\d$", calendar.Find("TopBar/GuideBar/DailyAttendance/NextTimeText").GetComponent<TextMesh>().text);
		}
	}

	[Fact]
	public void LanguagePickedIsSavedOnOkAndRestoredOnCancel()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			LanguageDialog dialog = new GameObject("LanguageDialog").AddComponent<LanguageDialog>();
			Engine.RunFrame(0.02f);
			dialog.OnButtonUp(Menus.Button("LanguageButton.eng"));
			dialog.OnButtonUp(Menus.Button("OkButton"));
			Menus.Settle();
			Assert.Equal("eng", GameInfo.GetGameInfo().Language);
			Assert.Equal("eng", Menus.Me(client).Lang);

			dialog = new GameObject("LanguageDialog").AddComponent<LanguageDialog>();
			Engine.RunFrame(0.02f);
			dialog.OnButtonUp(Menus.Button("LanguageButton.jpn"));
			Assert.Equal("jpn", GameInfo.GetGameInfo().Language);
			dialog.OnButtonUp(Menus.Button("CancelButton"));
			Menus.Settle();
			Assert.Equal("eng", GameInfo.GetGameInfo().Language);
			Assert.Equal("eng", GameInfo.GetMyUserData().DbUserInfo.lang);
			Assert.Equal("eng", Menus.Me(client).Lang);
		}
	}

	[Fact]
	public void NoticeShowsTheTextOfTheUsersLanguageElseKorean()
	{
		using (StandInClient client = new StandInClient())
		{
			lock (client.Servers.Store.Sync)
				client.Servers.Store.Notices = System.Text.Json.Nodes.JsonNode.Parse("[{\"code\":\"kor\",\"text\":\"k\"},{\"code\":\"eng\",\"text\":\"e\"}]");
			client.LogIn();
			GameObject dialog = new GameObject("NoticeDialog");
			TextMesh text = Child(dialog.transform, "Banners/Banner0/NoticeText").AddComponent<TextMesh>();
			dialog.AddComponent<NoticeDialog>();

			GameInfo.GetGameInfo().Language = "eng";
			Engine.RunFrame(0.02f);
			Assert.Equal("e", text.text);
			GameInfo.GetGameInfo().Language = "jpn";
			Engine.RunFrame(0.02f);
			Assert.Equal("k", text.text);
		}
	}

	[Fact]
	public void SettingsOpenOnceAtATimeAndLeadToTheLanguageDialog()
	{
		using (StandInClient client = new StandInClient())
		{
			MainMenu lobby = Lobby(client);
			GameObject settingPrefab = Prefab<SettingDialog>("SettingDialog");
			settingPrefab.GetComponent<SettingDialog>().LanguageDialogPrefab = Prefab<LanguageDialog>("LanguageDialog");
			lobby.SettingPrefab = settingPrefab;

			lobby.OnButtonUp(Menus.Button("SettingButton"));
			lobby.OnButtonUp(Menus.Button("SettingButton"));
			SettingDialog[] open = Object.FindObjectsOfType<SettingDialog>();
			Assert.Single(open);

			open[0].OnButton(Menus.Button("LanguageButton"), false, null);
			Assert.Single(Object.FindObjectsOfType<LanguageDialog>());
			open[0].OnButton(Menus.Button("OkButton"), false, null);
			Engine.RunFrame(0.02f);
			lobby.OnButtonUp(Menus.Button("SettingButton"));
			Assert.Single(Object.FindObjectsOfType<SettingDialog>());
		}
	}

	[Fact]
	public void AndroidAchievementsButtonOpensThePlayGamesList()
	{
		using (StandInClient client = new StandInClient())
		{
			MainMenu lobby = Lobby(client);
			GooglePlayActivity activity = GooglePlayActivity.Install();

			lobby.OnButtonUp(Menus.Button("Archivements_Android_Button"));

			Assert.Contains("startAchievementsActivity", activity.Calls);
		}
	}

	[Fact]
	public void TopBarShopButtonOpensTheShopOnItsTab()
	{
		using (StandInClient client = new StandInClient())
		{
			MainMenu lobby = Lobby(client);
			GameObject shopPrefab = new GameObject("ShopMenu");
			shopPrefab.SetActive(false);
			shopPrefab.AddComponent<ShopMenu>();
			foreach (string shop in new[] { "Shop_ITEM", "Shop_GOLD" })
			{
				Child(shopPrefab.transform, "Shop_Tab_Menu/TabButtons/" + shop).AddComponent<GuiButton>();
				Child(shopPrefab.transform, "Shops/" + shop);
			}
			lobby.ItemShopPrefab = shopPrefab;

			lobby.OnButtonUp(Menus.Button("GoldShopButton"));
			Menus.Settle();

			Transform shops = GameObject.Find("ShopMenu(Clone)").transform.Find("Shops");
			Assert.True(shops.Find("Shop_GOLD").gameObject.activeSelf);
			Assert.False(shops.Find("Shop_ITEM").gameObject.activeSelf);
			Assert.True(lobby == null);
		}
	}

	[Fact]
	public void TopBarFollowsTheUsersWealth()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			GameObject lobbyObject = new GameObject("MainMenu");
			TextMesh gold = Child(lobbyObject.transform, "TopBar/Gold/GoldText").AddComponent<TextMesh>();
			TextMesh tickets = Child(lobbyObject.transform, "TopBar/Sword/SwordText").AddComponent<TextMesh>();
			lobbyObject.AddComponent<MainMenu>();
			Engine.RunFrame(0.02f);
			Assert.Equal(1000.ToString("N0"), gold.text);
			Assert.Equal(GameInfo.GetMyUserData().DbRegenItems.FindRegenItem("Item_Ticket_Meat").item_count.ToString("N0"), tickets.text);

			GameInfo.GetMyUserData().DbItemInfoList.DbItemInfos.Find(x => x.item_name_id == "Item_Gold").item_count = 12345;
			Engine.RunFrame(0.02f);
			Assert.Equal(12345.ToString("N0"), gold.text);
		}
	}

	/// <summary>J127: a developer button replays its tutorial and saves it as cleared.</summary>
	[Fact]
	public void TutorialButtonReplaysTheTutorialAndSavesIt()
	{
		using (StandInClient client = new StandInClient())
		{
			MainMenu lobby = Lobby(client);
			StoryTests.Cinema("Tutorial_UpgradeCharacter", "Upgrade your hero.");
			Assert.Empty(Object.FindObjectsOfType<CinemaDialog>());

			lobby.OnButtonUp(Menus.Button("Tutorial_UpgradeCharacter_Button"));
			Menus.Settle();

			Assert.Single(Object.FindObjectsOfType<CinemaDialog>());
			Assert.True(TutorialManager.GetTutorialManager().IsClearedTutorial("Tutorial_UpgradeCharacter"));
			lock (client.Servers.Store.Sync)
				Assert.Contains("Tutorial_UpgradeCharacter", StringUtil.Base64StringToString(Menus.Me(client).Storages["tutorial"]));
		}
	}

	/// <summary>J128: the developer story button clears the saved stories and rebuilds them unplayed.</summary>
	[Fact]
	public void StoryClearButtonResetsStoryProgress()
	{
		using (StandInClient client = new StandInClient())
		{
			StoryTests.UseStories();
			lock (client.Servers.Store.Sync)
				client.Servers.Store.CreateUser("android", "player@localhost", string.Empty, "player").Storages["story"] =
					StringUtil.StringToBase64String("{\"Version\":1,\"Contents\":{\"Story_Enter\":{\"characters\":[[2,3,\"\"]]}}}");
			MainMenu lobby = Lobby(client);
			Assert.True(StoryManager.GetStoryManager().IsClearedStory("Story_Enter"));

			lobby.OnButtonUp(Menus.Button("Story_Clear_Button"));
			Menus.Settle();

			Assert.False(StoryManager.GetStoryManager().IsClearedStory("Story_Enter"));
			lock (client.Servers.Store.Sync)
				Assert.False(Menus.Me(client).Storages.ContainsKey("story"));
		}
	}
}
