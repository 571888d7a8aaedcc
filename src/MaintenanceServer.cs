/*
 * Decides whether the client may enter the game by asking a maintenance server, and exposes the
 * outcome for polling through GetCheckingResult. StartChecking either grants play at once or
 * creates a root HTTP packet and posts a request. The response handler sets ResultType, asks for a
 * relogin when the maintenance flag can't be read, and starts a client download when the version
 * code differs. While the result is under maintenance, Update counts the remaining time down and
 * sends the request again, unless the response gave no remaining time.
 */
using UnityEngine;

public class MaintenanceServer : MonoBehaviour
{
#pragma warning disable 0219
	public enum CHECKING_RESULT_TYPE
	{
		RESULT_NONE = 0,
		RESULT_PLAYING_GAME,
		RESULT_UNDER_MAINTENANCE,
	};

    /// <summary>
    /// Stays RESULT_NONE while a request is pending or a new version is downloading, so a caller
    /// polling GetCheckingResult waits until this leaves RESULT_NONE.
    /// </summary>
    CHECKING_RESULT_TYPE ResultType = CHECKING_RESULT_TYPE.RESULT_NONE;

	HttpPacket RootHttpPacket = null;

	/// <summary>
	/// Seconds left in the maintenance break. Update keeps lowering it, so it can go negative.
	/// </summary>
	float MaintenanceRemainedTime = 0;
	bool IsLazyOpen = false;

	/// <summary>
	/// Seconds after the remaining time reaches zero before Update sends the next request.
	/// </summary>
	const float RequestDelay = 1.0f;
	// Methods..

	public void StartChecking()
	{
		GameServerUrl gameServerUrl = GameServerUrl.GetGameServerUrlObject();

		// The REAL_SERVER target or the SkipMaintenanceServer flag skips the network round trip
		// and marks the user as allowed straight away.
		if ((GameServerUrl.GetServerTargetType() == GameServerUrl.SERVER_TARGET_TYPE.REAL_SERVER) || gameServerUrl.SkipMaintenanceServer == true)
		{
			ResultType = CHECKING_RESULT_TYPE.RESULT_PLAYING_GAME;
			AttackOnServerBreak attackOnServerBreak = AttackOnServerBreak.GetAttackOnServerBreak();
			attackOnServerBreak.AllowThisUser();
			return;
		}

		// The root packet is owned by this component and is freed only through
		// DestroyRootHttpPacket. ResultType is reset so a repeated StartChecking polls as pending
		// again.
		RootHttpPacket = HttpPacket.CreateRootHttpPacket();
		RootHttpPacket.BaseUrl = GameServerUrl.GetMaintenanceServerUrl();
		RootHttpPacket.gameObject.name = "MaintenanceServerRootHttpPacket";
		ResultType = CHECKING_RESULT_TYPE.RESULT_NONE;

		RequestMaintenanceBreak();
	}

	void RequestMaintenanceBreak()
	{
		JSONObject Jo = new JSONObject();
		Jo.AddField("game_id", "attackon");

		RootHttpPacket.SendJsonPacket("/maintenance_break/get", Jo, on_recv_maintenance_break_get, null, null);
	}

	void on_recv_maintenance_break_get(HttpPacket httpPacket)
	{
		JSONObject Jo = new JSONObject(httpPacket.Www.text);

		bool maintenanceBreak = false;
		float maintenanceRemainedSec = 0;
		int newVersionCode = 0;
		bool isAllowedIp = false;

		// Only the is_maintenance_break lookup sets parsed. The other three fields silently keep
		// their defaults when they are absent.
		bool parsed = Jo.GetField(ref maintenanceBreak, "is_maintenance_break", false);
		Jo.GetField(ref maintenanceRemainedSec, "maintenance_remained_sec", (float)0);
		Jo.GetField(ref newVersionCode, "new_version_code", 0);
		Jo.GetField(ref isAllowedIp, "is_allowed_ip", false);
		

		// An allowed IP bypasses both the maintenance and the version checks. RESULT_PLAYING_GAME
		// is set before parsed is checked, so an unreadable reply still triggers a relogin
		// afterwards.
		if (isAllowedIp == true)
		{
			ResultType = CHECKING_RESULT_TYPE.RESULT_PLAYING_GAME;
			AttackOnServerBreak attackOnServerBreak = AttackOnServerBreak.GetAttackOnServerBreak();
			attackOnServerBreak.AllowThisUser();
			
			Debug.Log("**** maintenance server status ****");
			Debug.Log("parsed:" + parsed);
			Debug.Log("is_maintenance_break:" + maintenanceBreak);
			Debug.Log("client version code:" + VersionCode.GetNewVersionCode());
			Debug.Log("maintenance server version code:" + newVersionCode);
			Debug.Log("***********************************");

			if (parsed == false)
			{
				NetworkReLogin.ReLogin("maintenance_error");
				return;
			}

			return;
		}
		// A version code of -1 forces maintenance with zero seconds, which then takes the
		// lazy-open path below.
		if (newVersionCode == -1)
		{
			maintenanceBreak = true;
			maintenanceRemainedSec = 0;
		}

		if (parsed == false)
		{
			NetworkReLogin.ReLogin("maintenance_error");
			return;
		}

		if (maintenanceBreak == true)
		{
			ResultType = CHECKING_RESULT_TYPE.RESULT_UNDER_MAINTENANCE;
			MaintenanceRemainedTime = maintenanceRemainedSec;
			// With no remaining time, IsLazyOpen stops Update from counting and retrying, so the
			// result stays RESULT_UNDER_MAINTENANCE with 0 seconds.
			if (maintenanceRemainedSec <= 0)
			{
				CDebug.Log("Lazy open....");
				IsLazyOpen = true;
				MaintenanceRemainedTime = 0;
			}
		}
		else
		{
			// On a mismatch ResultType stays RESULT_NONE while the new version downloads.
			if (VersionCode.GetNewVersionCode() != newVersionCode)
			{
				ClientVersionUp.DownloadNewVersion();
			}
			else
			{
				ResultType = CHECKING_RESULT_TYPE.RESULT_PLAYING_GAME;
			}
		}
	}

	public CHECKING_RESULT_TYPE GetCheckingResult(out float maintenanceRemainedTime)
	{
		maintenanceRemainedTime = MaintenanceRemainedTime;

		return ResultType;
	}

	void Update()
	{
		if (IsLazyOpen == true)
		{
			return;
		}

		// For example, a reply of 5 seconds sends the next request about 6 unscaled seconds later,
		// once the value drops below -1.
		MaintenanceRemainedTime -= Time.unscaledDeltaTime;
		if (ResultType == CHECKING_RESULT_TYPE.RESULT_UNDER_MAINTENANCE)
		{
			// retry..
			if (MaintenanceRemainedTime < -RequestDelay)
			{
				// Resetting to RESULT_NONE first keeps this branch from sending a request every
				// frame while the reply is pending.
				ResultType = CHECKING_RESULT_TYPE.RESULT_NONE;
				RequestMaintenanceBreak();
			}
		}
	}

	public void DestroyRootHttpPacket()
	{
		if (RootHttpPacket != null)
		{
			Destroy(RootHttpPacket.gameObject);
		}
	}
}
