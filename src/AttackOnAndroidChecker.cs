/*
 * Polls the Android push token every ten seconds of unscaled time. When the token is non-empty and
 * differs from the copy in the user's settings, it stores the new value locally and posts it to
 * the game server. Because unscaled time is used, polling continues while the game's time scale is
 * zero.
 */
using UnityEngine;

/// <summary>
/// gcm token 이 변했는지를 체크 계속 해서 체크.
/// Aos 만 쓰이고 Ios 쪽에서는 쓰이지 않음.
/// </summary>
public class AttackOnAndroidChecker : MonoBehaviour
{
	static AttackOnAndroidChecker AttackOnAndroidCheckerInstance;
	
	const float CheckingInterval = 10.0f;
	
	float CheckingTime;
	
	public static AttackOnAndroidChecker GetAttackOnAndroidChecker()
	{
		if (AttackOnAndroidCheckerInstance == null)
		{
			GameObject go = new GameObject("AttackOnAndroidChecker");
			AttackOnAndroidCheckerInstance = go.AddComponent<AttackOnAndroidChecker>();

			AttackOnRootSingletone.AttachSingletoneObject(go);
		}
		
		return AttackOnAndroidCheckerInstance;
	}
	
	void Start()
	{
		CheckingTime = CheckingInterval;
	}
	
	void Update()
	{
		// Subtracts unscaled time, so pausing through Time.timeScale does not stop the countdown.
		CheckingTime -= Time.unscaledDeltaTime;
		if (CheckingTime < 0.0f)
		{
			CheckingTime = CheckingInterval;
			UpdateGcmToken();
		}
	}
	
	void UpdateGcmToken()
	{
		UserData myUserInfo = GameInfo.GetMyUserData();

		string gcmToken = AndroidGpgs.getGcmToken();
		if (myUserInfo.DbSetting.gcm_token == gcmToken)
		{
			return;
		}

		// An empty token, which AndroidGpgs returns on any failure, is ignored, so a failed lookup
		// never clears the stored token.
		if (gcmToken == string.Empty)
		{
			return;
		}
		
		CDebug.Log("Gcm Token: " + gcmToken);
		
		// The local copy is updated before the request is sent. The next poll therefore sees no
		// change even if the request fails, because the response handler only logs.
		myUserInfo.DbSetting.gcm_token = gcmToken;
		
		JSONObject sendJsonData = new JSONObject();
		sendJsonData.AddField("user_id", GameInfo.GetMyUserId());
		sendJsonData.AddField("gcm_token", gcmToken);

		HttpPacket sendPacket = HttpToGameServer.SendJsonPacketFromRoot(

			"/settings/gcm_token/set",
			sendJsonData,
			on_recv_settings_gcm_token_set,
			this.gameObject,
			null);
	}
	
	void on_recv_settings_gcm_token_set(HttpPacket httpPacket)
	{
		CDebug.Log("on_recv_settings_gcm_token_set");
	}
}
