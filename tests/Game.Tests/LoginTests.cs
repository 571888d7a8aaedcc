using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GameServer;
using GooglePlay;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The client and the stand-in servers in one process: a fresh engine, the game's singletons
/// reset as a new start leaves them, the GameServerUrl data pointed at the in-process servers.
/// </summary>
internal sealed class StandInClient : IDisposable
{
	public readonly StandInServers Servers;

	private readonly List<string> scenes = new List<string>();

	public StandInClient()
	{
		Engine.Reset();
		ResourceFactories.RemoveOldResources();
		HttpToGameServer.RootHttpPacket = null;
		GlobalLoadingScene.ClearFullLoadingScene();
		GameInfo.RebootGameInfo();
		GameInfo.GameIsLogIn = false;
		ServerTimer.IsInitialized = false;
		// What the skill viewer's scene sets for the whole program.
		ApplicationConfig.ApplicationName = string.Empty;
		CharacterMaker.AttachAllSkillsForEditor = false;
		AndroidJavaObject.ActivityHandler = null;
		Servers = StandInServers.Start(versionCode: VersionCode.GetNewVersionCode());
		GameServerUrl.GetGameServerUrlObject();
		GameServerUrl.TargetServerData target = GameServerUrl.GetTargetServerData();
		target.GameServer = Servers.GameUrl;
		target.MaintenanceServer = Servers.MaintenanceUrl;
		target.RelayServerTcpPort = Servers.RelayPort;
		target.ChatServerWebSocket = Servers.ChatUrl;
	}

	/// <summary>Runs frames until done holds or the time is up (5 s); whether it held.</summary>
	public static bool RunUntil(Func<bool> done, double seconds = 5)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done())
		{
			if (watch.Elapsed.TotalSeconds > seconds)
				return false;
			Engine.RunFrame(0.02f);
			Thread.Sleep(2);
		}
		return true;
	}

	/// <summary>Logs in as the program does on Android (GameLogIn.LoginAsAutoOnAndroid) and waits for the result.</summary>
	public GameLogIn LogIn(string email = "player@localhost")
	{
		GameLogIn login = new GameObject("GameLogIn").AddComponent<GameLogIn>();
		login.LoginAsAutoOnAndroid(email, "id-token");
		RunUntil(() => login.LogInState != GameLogIn.LOGIN_STATE.LOGGING);
		return login;
	}

	/// <summary>
	/// Makes the scene loadable by name as the player does (its objects from Resources/Scenes, or
	/// from build when given) for the rest of this test.
	/// </summary>
	public void AddScene(string name, Action build = null)
	{
		scenes.Add(name);
		Engine.Scenes[name] = build ?? (() =>
		{
			GameObject scene = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Scenes/" + name));
			while (scene.transform.childCount > 0)
				scene.transform.GetChild(0).parent = null;
			UnityEngine.Object.DestroyImmediate(scene);
		});
	}

	/// <summary>One tap (Fire1 pressed and released over the next two frames).</summary>
	public static void Tap()
	{
		StandInPlayer.Phone.PressAndRelease("Fire1");
	}

	public void Dispose()
	{
		foreach (string name in scenes)
			Engine.Scenes.Remove(name);
		Servers.Dispose();
		Engine.Reset();
	}
}

/// <summary>Start-up, login and session.</summary>
public class LoginTests
{
	[Fact]
	public void AndroidLoginFillsUserData()
	{
		using (StandInClient client = new StandInClient())
		{
			GameLogIn login = client.LogIn();

			Assert.Equal(GameLogIn.LOGIN_STATE.LOGIN_SUCCEEDED, login.LogInState);
			Assert.True(GameInfo.GameIsLogIn);
			UserData user = GameInfo.GetMyUserData();
			Assert.NotEqual(0UL, user.GetUserId());
			Assert.Equal("player", user.DbLoginUserInfo.user_name);
			Assert.Equal(1, user.DbUserInfo.login_count);
			Assert.NotEmpty(user.DbCharacterInfoList.DbCharacterInfos);
			Assert.Equal(1000, user.DbItemInfoList.GetItemCount("Item_Gold"));
			Assert.NotEmpty(user.DbRegenItems.RegenItems);
			Assert.NotEqual(0, GameInfo.GetGameInfo().LoginId);
			Assert.True(ServerTimer.IsInitialized);
		}
	}

	/// <summary>Title, maintenance check, Google sign-in, login, leftover purchase sent and refused (unpaid), tap to the lobby.</summary>
	[Fact]
	public void StartSceneSignsInAndATapEntersTheLobby()
	{
		using (StandInClient client = new StandInClient())
		{
			GooglePlayActivity activity = GooglePlayActivity.Install();
			activity.Call("buyProduct", new object[] { "diamond_10", null, string.Empty });
			activity.CompletePendingPurchase();
			client.AddScene("Start");
			client.AddScene("MainMenu", () => { });
			Engine.LoadScene("Start");

			Assert.True(StandInClient.RunUntil(() =>
			{
				StandInClient.Tap();
				return Engine.CurrentScene == "MainMenu";
			}, 10));
			Assert.True(GameInfo.GameIsLogIn);
			Assert.Equal("player", GameInfo.GetMyUserData().DbLoginUserInfo.user_name);
			Assert.DoesNotContain("consumeInAppPurchase", activity.Calls);
			Assert.NotNull(GameObject.Find("GoogleBuyer"));
		}
	}

	[Fact]
	public void MaintenanceBreakHoldsSignInAndCountsDown()
	{
		using (StandInClient client = new StandInClient())
		{
			GooglePlayActivity activity = GooglePlayActivity.Install();
			client.Servers.Settings.MaintenanceBreak = true;
			client.Servers.Settings.MaintenanceEndMs = UserStore.NowMs() + 3725000;
			client.AddScene("Start");
			Engine.LoadScene("Start");

			Assert.True(StandInClient.RunUntil(() => GameObject.Find("MaintenanceBreak(Clone)") != null));
			Engine.RunFrame(0.02f);
			string timeText = GameObject.Find("MaintenanceBreak(Clone)").transform.Find("TimeText").GetComponent<TextMesh>().text;
			Assert.StartsWith("01:02:0", timeText);
			Assert.Equal(0f, Time.timeScale);
			Assert.DoesNotContain("connectGoogle", activity.Calls);
		}
	}

	[Fact]
	public void AllowedIpSignsInDuringMaintenance()
	{
		using (StandInClient client = new StandInClient())
		{
			GooglePlayActivity.Install();
			client.Servers.Settings.MaintenanceBreak = true;
			client.Servers.Settings.AllowedIps.Add("127.0.0.1");
			client.AddScene("Start");
			Engine.LoadScene("Start");

			Assert.True(StandInClient.RunUntil(() => GameInfo.GameIsLogIn, 10));
			Assert.Null(GameObject.Find("MaintenanceBreak(Clone)"));
		}
	}

	/// <summary>A newer version on the server sends the client to the update scene, whose OK opens the store and quits.</summary>
	[Fact]
	public void NewerServerVersionForcesTheUpdate()
	{
		using (StandInClient client = new StandInClient())
		{
			GooglePlayActivity activity = GooglePlayActivity.Install();
			client.Servers.Settings.VersionCode = VersionCode.GetNewVersionCode() + 1;
			client.AddScene("Start");
			client.AddScene("ClientVersionUpScene");
			Engine.LoadScene("Start");

			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "ClientVersionUpScene", 10));
			Assert.DoesNotContain("connectGoogle", activity.Calls);
			Engine.RunFrame(0.02f);
			Views.Tap("OkButton");
			Engine.RunFrame(1f);
			Assert.False(Engine.QuitRequested);
			Assert.True(StandInClient.RunUntil(() => Engine.QuitRequested));
		}
	}

	/// <summary>A sign-in without an account fails the login; the next tap quits.</summary>
	[Fact]
	public void SignInWithoutAccountFailsAndATapQuits()
	{
		using (StandInClient client = new StandInClient())
		{
			GooglePlayActivity activity = GooglePlayActivity.Install();
			activity.AccountEmail = string.Empty;
			client.AddScene("Start");
			Engine.LoadScene("Start");

			Assert.True(StandInClient.RunUntil(() =>
			{
				StandInClient.Tap();
				return Engine.QuitRequested;
			}, 10));
			Assert.DoesNotContain("connectBilling", activity.Calls);
			Assert.False(GameInfo.GameIsLogIn);
		}
	}

	/// <summary>The lobby scene starts the background services, opens the pending pre-menu (once) instead of the lobby and refreshes the tickets.</summary>
	[Fact]
	public void LobbySceneStartsServicesAndOpensThePendingMenu()
	{
		using (StandInClient client = new StandInClient())
		{
			lock (client.Servers.Store.Sync)
				client.Servers.Store.CreateUser("android", "player@localhost", string.Empty, "player").Items["Item_Ticket_Meat"] = 1;
			AttackOnMainPreMenu.SetMainPreMenu("BattleEndErrorDialog", null);
			Views.EnterLobby(client);

			Assert.DoesNotContain("MainMenu(Clone)", Views.Screen());
			Assert.Equal(string.Empty, AttackOnMainPreMenu.GetMainPreMenuId());
			Assert.Equal(1, GameInfo.GetMyUserData().DbRegenItems.FindRegenItem("Item_Ticket_Meat").item_count);
			Assert.NotNull(GameObject.Find("AttackOnRootSingletone/AttackOnRegularChecker"));
			Assert.NotNull(GameObject.Find("AttackOnRootSingletone/AttackOnChatting"));
			Views.Tap("OkButton");
			Assert.Contains("MainMenu(Clone): ", Views.Screen());
			Assert.DoesNotContain("BattleEndErrorDialog", Views.Screen());
		}
	}

	/// <summary>The language saved with the account is used; an unsupported one falls back to Korean.</summary>
	[Fact]
	public void SavedLanguageIsUsedElseKorean()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			StoredUser me = Menus.Me(client);
			lock (client.Servers.Store.Sync)
				me.Lang = "jpn";
			client.LogIn();
			Assert.Equal("jpn", GameInfo.GetGameInfo().Language);

			lock (client.Servers.Store.Sync)
				me.Lang = "xx";
			client.LogIn();
			Assert.Equal("kor", GameInfo.GetGameInfo().Language);
		}
	}

	/// <summary>The iOS auto-login (unreachable from the start scene, which is fixed to Android) signs in by the Game Center token.</summary>
	[Fact]
	public void IosLoginSignsInByTheGameCenterToken()
	{
		using (StandInClient client = new StandInClient())
		{
			GameLogIn login = new GameObject("GameLogIn").AddComponent<GameLogIn>();
			login.LoginAsAutoOnIos("{\"playerID\":\"G:1\"}", "ios-player");
			Assert.True(StandInClient.RunUntil(() => login.LogInState != GameLogIn.LOGIN_STATE.LOGGING));

			Assert.Equal(GameLogIn.LOGIN_STATE.LOGIN_SUCCEEDED, login.LogInState);
			Assert.Equal("ios-player", GameInfo.GetMyUserData().DbLoginUserInfo.user_name);
		}
	}

	[Fact]
	public void RefusedLoginFails()
	{
		using (StandInClient client = new StandInClient())
		{
			client.Servers.Settings.VersionCode = VersionCode.GetNewVersionCode() + 1;
			GameLogIn login = client.LogIn();

			Assert.Equal(GameLogIn.LOGIN_STATE.LOGIN_FAILED, login.LogInState);
			Assert.False(GameInfo.GameIsLogIn);
		}
	}

	/// <summary>[dev] The custom account made by LoginAsCustomNew refuses another password.</summary>
	[Fact]
	public void CustomAccountRefusesAnotherPassword()
	{
		using (StandInClient client = new StandInClient())
		{
			GameLogIn login = new GameObject("GameLogIn").AddComponent<GameLogIn>();
			login.LoginAsCustomNew("tester", "secret");
			Assert.True(StandInClient.RunUntil(() => login.LogInState == GameLogIn.LOGIN_STATE.LOGIN_SUCCEEDED));
			Assert.Equal("tester", GameInfo.GetMyUserData().DbLoginUserInfo.user_name);

			login.LoginAsCustum("tester", "wrong");
			Assert.True(StandInClient.RunUntil(() => login.LogInState != GameLogIn.LOGIN_STATE.LOGGING));
			Assert.Equal(GameLogIn.LOGIN_STATE.LOGIN_FAILED, login.LogInState);
			Assert.False(GameInfo.GameIsLogIn);
		}
	}

	/// <summary>An unreachable server is tried three times, 2 s apart, then the re-login scene's OK restarts.</summary>
	[Fact]
	public void UnreachableServerIsRetriedThenReLogsIn()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			GameInfo.GetGameInfo().bStartScene = false;
			client.AddScene("NetworkReLogin");
			client.AddScene("Start", () => { });
			HttpToGameServer.GetRootHttpPacket().BaseUrl = "http://127.0.0.1:1";
			AttackOnRegularChecker.GetAttackOnRegularChecker();

			Assert.True(StandInClient.RunUntil(() => Engine.CurrentScene == "NetworkReLogin"));
			Assert.True(Time.unscaledTime >= 4f);
			Engine.RunFrame(0.02f);
			Assert.True(StandInPlayer.Phone.Tap("OkButton"));
			Engine.RunFrame(0.02f);
			Engine.RunFrame(0.02f);
			Assert.Equal("Start", Engine.CurrentScene);
		}
	}
}
