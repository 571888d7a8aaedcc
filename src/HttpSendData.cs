/*
 * Holds one request body in one of three forms (JSON, a WWWForm or a string dictionary) and turns
 * it into a Unity WWW POST to a given url. Each constructor fills only its own field.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

public class HttpSendData
{
	public JSONObject JsonData;
	public WWWForm WWWFormData;
	public Dictionary<string, string> DictionaryData;

	public HttpSendData(JSONObject jsonObject)
	{
		JsonData = jsonObject;
	}

	public HttpSendData(WWWForm wwwForm)
	{
		WWWFormData = wwwForm;
	}

	public HttpSendData(Dictionary<string,string> dictionaryData)
	{
		DictionaryData = dictionaryData;
	}

	/// <summary>
	/// The first non-null field wins, checked in the order JSON, form, dictionary. When all three
	/// are null, the result is null.
	/// </summary>
	public WWW ConvertToWWW(string url, ulong userId, int loginId, int packetId)
	{
		if (JsonData != null)
		{
			string postText = JsonData.ToString();

			CDebug.Log("post url: " + url);
			CDebug.Log("post text: " + postText);

			Dictionary<string, string> postHeader = new Dictionary<string, string>();

			// The extra header is added only when userId and loginId are both nonzero. Its value
			// joins userId, loginId and packetId with commas, so 42, 7 and 3 give "42,7,3".
			if ((loginId != 0) && (userId != 0))
			{
				string headerValue = userId.ToString() + "," + loginId.ToString () + "," + packetId.ToString();
				string emptyText = string.Empty;
				string headerName = 't' + emptyText; 
				headerName += 'e' + emptyText;
				headerName += 'r' + emptyText + 'r' + emptyText;
				headerName += 'a';
				postHeader.Add(headerName, headerValue);
			}

			postHeader.Add("Content-Type", "application/json");
			
			// The JSON text is sent as a UTF-8 body, which matches the Content-Type header added
			// above.
			byte[] postBytes = Encoding.UTF8.GetBytes(postText);
			
			WWW www = new WWW(url, postBytes, postHeader);

			return www;
		}
		else if (WWWFormData != null)
		{
			WWW www = new WWW(url, WWWFormData);

			return www;
		}
		else if (DictionaryData != null)
		{
			// Each dictionary pair becomes one form field, so the dictionary path posts the same
			// way as a WWWForm.
			WWWForm form = new WWWForm();

			foreach(KeyValuePair<string, string> each in DictionaryData)
			{
				form.AddField(each.Key, each.Value);
			}


			WWW www = new WWW(url, form);
			return www;
		}

		return null;
	}
}
