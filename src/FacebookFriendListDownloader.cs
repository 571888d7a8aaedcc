/*
 * Fetches the current user's friend list through the Facebook Graph API and turns each returned
 * entry into a FacebookFriendInfo. Download spawns a host GameObject with this component, and
 * StartDownload stores the packet, registers a manual packet on it tied to a temporary handle
 * object, and then sends the request. The callback destroys that handle whatever the outcome, then
 * either sets IsError or refills FacebookFriends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

public class FacebookFriendListDownloader : MonoBehaviour
{
	public bool IsError;
	/// <summary>
	/// Exists only while the Graph request is pending; its lifetime is what the manual packet is
	/// tied to.
	/// </summary>
	private GameObject FacebookCallbackHandle;
	public List<AttackOnFriends.FacebookFriendInfo> FacebookFriends = new List<AttackOnFriends.FacebookFriendInfo>();

	private HttpPacket InputHttpPacket;

	public static GameObject Download(HttpPacket httpPacket)
	{
		GameObject result_obj = new GameObject("FacebookFriendListDownloader");
		FacebookFriendListDownloader result_component = result_obj.AddComponent<FacebookFriendListDownloader>();

		result_component.StartDownload(httpPacket);
		
		return result_obj;
	}

	private HttpPacket StartDownload(HttpPacket httpPacket)
	{
		InputHttpPacket = httpPacket;
		
		FacebookCallbackHandle = new GameObject("FacebookCallbackHandle");
		// The handle is created and the manual packet registered before FB.API is called, so the
		// packet exists even if the reply arrives at once.
		HttpPacket manualHttpPacket = httpPacket.SendManualPacket(FacebookCallbackHandle, null, gameObject, null);

		FB.API("/me/friends?fields=id,name", HttpMethod.GET, CallbackFacebookFriends);

		return manualHttpPacket;
	}

	private void CallbackFacebookFriends(IResult result)
	{
		// The handle is destroyed before the error check, so it goes away on failure as well as on
		// success.
		Destroy(FacebookCallbackHandle);
		FacebookCallbackHandle = null;
		// Clearing first means a failed reply leaves the list empty rather than holding friends
		// from an earlier call.
		FacebookFriends.Clear();
		
		if(string.IsNullOrEmpty(result.Error) == false)
		{
			IsError = true;
			return;
		}
		
		List<JSONObject> friends_list = new List<JSONObject>();
		IDictionary<string,object> resultDictionary = result.ResultDictionary;
		// Indexing a missing "data", "id" or "name" key throws, and a value of another type fails
		// the cast.
		List<object> dataList =(List<object>)resultDictionary["data"];
		foreach(object data_obj in dataList)
		{
			Dictionary<string,object> friend = (Dictionary<string,object>)data_obj;
			string facebook_id = (string)friend["id"];
			string facebook_name = (string)friend["name"];
			
			CDebug.Log("facebook_id:" + facebook_id + ", name:" + facebook_name);
			
			AttackOnFriends.FacebookFriendInfo new_friend = new AttackOnFriends.FacebookFriendInfo();
			new_friend.FacebookId = facebook_id;
			new_friend.FacebookName = facebook_name;
			FacebookFriends.Add(new_friend);
		}
	}

}
