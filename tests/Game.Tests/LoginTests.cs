using System;
using System.Diagnostics;
using System.Threading;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The client and the stand-in servers in one process: a fresh engine, the game's singletons
/// reset as a new start leaves them, the GameServerUrl data pointed at the in-process servers.
/// </summary>
internal sealed class StandInClient : IDisposable
{
	public readonly StandInServers Servers;

	public StandInClient()
	{
		Engine.Reset();
		ResourceFactories.RemoveOldResources();
		HttpToGameServer.RootHttpPacket = null;
		GameInfo.RebootGameInfo();
		GameInfo.GameIsLogIn = false;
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

	public void Dispose()
	{
		Servers.Dispose();
		Engine.Reset();
	}
}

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
			Assert.NotEqual(0, GameInfo.GetGameInfo().LoginId);
		}
	}
}
