/*
 * Keeps one persistent GameObject that starts native Game Center sign-in and stores the strings it
 * receives for the connection result and the auth payload. Static getters read that stored state.
 * ConnectGameCenter marks the state "connecting" before calling the native plugin. The player name
 * is handed out only after the state becomes "succeeded".
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class AppleGameCenter : MonoBehaviour {
	[DllImport("__Internal")]
	private static extern void ConnectIosGameCenter();
	
	static AppleGameCenter AppleGameCenterInstance = null;
	
	string ConnectionResult = string.Empty;
	string AuthPayload = string.Empty;
	
	/// <summary>
	/// Created lazily on first use and marked DontDestroyOnLoad, so the stored result and payload
	/// survive scene loads.
	/// </summary>
	public static AppleGameCenter GetAppleGameCenter()
	{
		if (AppleGameCenterInstance == null)
		{
			GameObject go = new GameObject("AppleGameCenter");
			AppleGameCenterInstance = go.AddComponent<AppleGameCenter>();
			DontDestroyOnLoad(go);
			
			return AppleGameCenterInstance;
		}
		
		return AppleGameCenterInstance;
	}
	
	public static void ConnectGameCenter()
	{
		AppleGameCenter appleGameCenter = GetAppleGameCenter();
		
		appleGameCenter.ConnectionResult = "connecting";
		ConnectIosGameCenter();
	}
	
	void OnAuthPayload(string authPayload)
	{
		AuthPayload = authPayload;
		CDebug.Log("OnAuthPayload");
		CDebug.Log(authPayload);
	}
	
	/// <summary>
	/// Only "succeeded" and "failed" overwrite the state. Any other string leaves the previous
	/// value, such as "connecting", in place.
	/// </summary>
	void OnConnectionResult(string connectionResult)
	{
		// 실패할 경우 failed 임.
		if (connectionResult == "succeeded")
		{
			ConnectionResult = connectionResult;
		}
		else if (connectionResult == "failed")
		{
			ConnectionResult = connectionResult;
		}
		
		CDebug.Log("OnConnectionResult");
		CDebug.Log(connectionResult);
	}
	
	public static string GetConnectionResult()
	{
		AppleGameCenter appleGameCenter = GetAppleGameCenter();
		return appleGameCenter.ConnectionResult;
	}
	
	/// <summary>
	/// Returns the payload and clears it, so each payload is handed out once and later calls get an
	/// empty string.
	/// </summary>
	public static string PopAuthPayload()
	{
		AppleGameCenter appleGameCenter = GetAppleGameCenter();
		string strTempAuthPayload = appleGameCenter.AuthPayload;
		appleGameCenter.AuthPayload = string.Empty;
		
		return strTempAuthPayload;
	}
	
	/// <summary>
	/// Clears nothing. It returns Social.localUser.userName only while the state is "succeeded",
	/// and an empty string otherwise.
	/// </summary>
	public static string PopPlayerName()
	{
		AppleGameCenter appleGameCenter = GetAppleGameCenter();
		if (appleGameCenter.ConnectionResult == "succeeded")
		{
			return Social.localUser.userName;
		}
		
		return string.Empty;
	}
}
