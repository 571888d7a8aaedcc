/*
 * Drives Facebook login as a per-frame command machine. Login queues StartLogin as a delegate
 * packet, and StartLogin registers a manual packet tied to HttpManualHandle and sets COMMAND_INIT.
 * Update then runs INIT, LOGIN and GET_ME one step at a time. Each callback from the asynchronous
 * SDK sets the next command. Every ending path reaches OnCompletedFacebookLogin, which destroys
 * the handle, may queue a server registration of a changed Facebook id, and finishes in
 * OnCompleted. OnCompleted reports to AttackOnFriends and destroys this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

public class FacebookLogin : MonoBehaviour
{

	/// <summary>
	/// Kept after the handle is destroyed so the registration and completion packets can still be
	/// queued on it.
	/// </summary>
	private HttpPacket ManualHttpPacket;
	private GameObject HttpManualHandle;

	public enum FACEBOOK_LOGIN_COMMAND
	{
		COMMAND_NONE,
		COMMAND_INIT,
		COMMAND_LOGIN,
		COMMAND_GET_ME,
		COMMAND_WAIT,
	};

	/// <summary>
	/// Starts at COMMAND_NONE, the default enum value, so Update does nothing until StartLogin
	/// runs.
	/// </summary>
	private FACEBOOK_LOGIN_COMMAND LoginCommand;

	private bool SucceededLogIn;

	private string FacebookId;
	private string FacebookName;

	public static void Login(HttpPacket httpPacket)
	{
		GameObject facebook_obj = new GameObject("FacebookLogin");
		FacebookLogin facebook = facebook_obj.AddComponent<FacebookLogin>();

		httpPacket.SendDelegatePacket(facebook.StartLogin, null, null);
	}

	private void StartLogin(HttpPacket httpPacket)
	{
		HttpManualHandle = new GameObject("ManualHandle");
		ManualHttpPacket = httpPacket.SendManualPacket(HttpManualHandle, null, null, null);

		LoginCommand = FACEBOOK_LOGIN_COMMAND.COMMAND_INIT;
	}

	void Update()
	{
		switch(LoginCommand)
		{
			case FACEBOOK_LOGIN_COMMAND.COMMAND_NONE:
				break;
			case FACEBOOK_LOGIN_COMMAND.COMMAND_WAIT:
				break;
			case FACEBOOK_LOGIN_COMMAND.COMMAND_INIT:
				// WAIT is set before the call so that a callback firing during the call can set
				// the next command without being overwritten, and so the step is not repeated on
				// later frames.
				LoginCommand = FACEBOOK_LOGIN_COMMAND.COMMAND_WAIT;
				FacebookInit();
				break;
			case FACEBOOK_LOGIN_COMMAND.COMMAND_LOGIN:
				LoginCommand = FACEBOOK_LOGIN_COMMAND.COMMAND_WAIT;
				FacebookLogIn();
				break;
			case FACEBOOK_LOGIN_COMMAND.COMMAND_GET_ME:
				LoginCommand = FACEBOOK_LOGIN_COMMAND.COMMAND_WAIT;
				FacebookGetMe();
				break;
		}
	}

	private void FacebookInit()
	{
		try
		{
			if(FB.IsInitialized == false)
			{
				FB.Init(this.OnInitComplete, this.OnHideUnity);
			}
			else
			{
				// With the SDK already initialized, Init is skipped and the login step runs on the
				// next frame.
				LoginCommand = FACEBOOK_LOGIN_COMMAND.COMMAND_LOGIN;
			}
		}
		catch(Exception e)
		{
			Debug.Log(e.Message);
			OnCompletedFacebookLogin(false);
		}
	}
	
	private void OnInitComplete()
	{
		LoginCommand = FACEBOOK_LOGIN_COMMAND.COMMAND_LOGIN;
	}

	private void OnHideUnity(bool isGameShown)
	{
		CDebug.Log("Is game showing? " + isGameShown);
	}

	private void FacebookLogIn()
	{
		// An existing session skips the permission dialog and goes straight to fetching the
		// profile.
		if(FB.IsLoggedIn)
		{
			LoginCommand = FACEBOOK_LOGIN_COMMAND.COMMAND_GET_ME;
			return;
		}

		try
		{
			List<string> permission_list = new List<string>();
			permission_list.Add("public_profile");

			// https://developers.facebook.com/docs/facebook-login/permissions/v2.4#reapprove
			permission_list.Add("user_friends");

			FB.LogInWithReadPermissions(permission_list, LoginCallback);
		}
		catch(Exception)
		{
			OnCompletedFacebookLogin(false);

		}
	}

	private void LoginCallback(IResult result)
	{
		// Any non-null Error, even an empty string, counts as failure here.
		if(result.Error != null)
		{
			OnCompletedFacebookLogin(false);

			return;
		}

		// A reply with no error but no active session is also treated as a failed login.
		if(FB.IsLoggedIn == false)
		{
			OnCompletedFacebookLogin(false);

			return;
		}

		LoginCommand = FACEBOOK_LOGIN_COMMAND.COMMAND_GET_ME;
	}

	private void FacebookGetMe()
	{
		try
		{
			FB.API("/me?fields=id,name", HttpMethod.GET, FacebookMeCallback);
		}
		catch(Exception e)
		{
			Debug.Log(e.Message);
			OnCompletedFacebookLogin(false);
		}
	}
	
	private void FacebookMeCallback(IResult result)
	{
		if(result.Error != null)
		{
			OnCompletedFacebookLogin(false);
			return;
		}

		IDictionary<string,object> resultDictionary = result.ResultDictionary;
		
		// A missing key or a non-string value throws here, outside any try block.
		FacebookId = (string)resultDictionary["id"];
		FacebookName = (string)resultDictionary["name"];
		
		OnCompletedFacebookLogin(true);
	}

	private void OnCompletedFacebookLogin(bool succeeded)
	{
		SucceededLogIn = succeeded;

		if(HttpManualHandle != null)
		{
			UnityEngine.GameObject.Destroy(HttpManualHandle);
			HttpManualHandle = null;
		}

		if(succeeded)
		{
			// ユーザーを調べる
			UserData my_user_data = GameInfo.GetMyUserData();

			AttackOnFriends attack_on_friend = AttackOnFriends.GetAttackOnFriends();

			// Registration happens only for a non-empty id that differs from the stored one. For
			// example, stored "" and fetched "123" registers, while stored "123" and fetched "123"
			// goes straight to OnCompleted.
			if((my_user_data.DbFacebook.facebook_id != FacebookId) &&
			   (FacebookId != string.Empty))
			{
				// 登録
				ManualHttpPacket.SendDelegatePacket(RegisterFacebookIdToServer, null, null);
				// Completion is queued behind the registration packet instead of being called
				// directly, so this object is not destroyed here.
				ManualHttpPacket.SendDelegatePacket(OnCompleted, null, null);

				// The local copy is updated right away, before the queued registration packet has
				// run.
				my_user_data.DbFacebook.facebook_id = FacebookId;
				return;
			}

		}

		// 終了
		OnCompleted(null);
	}

	private void OnCompleted(HttpPacket httpPacket)
	{
		// Reports the flag stored in OnCompletedFacebookLogin, since the packet parameter is null
		// on the direct path.
		AttackOnFriends.OnCompletedFacebookLogin(SucceededLogIn, this);
		UnityEngine.GameObject.Destroy(gameObject);
	}

	private void RegisterFacebookIdToServer(HttpPacket httpPacket)
	{
		JSONObject register_json = new JSONObject();
		register_json.AddField("user_id", GameInfo.GetMyUserId());
		register_json.AddField("facebook_id", FacebookId);

		HttpPacket manual = httpPacket.SendJsonPacket("/facebook/register", register_json, null, null, null);
	}	

}
