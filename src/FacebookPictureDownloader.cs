/*
 * Downloads one user's square profile picture with two Graph API calls. The first call, with
 * redirect=false, only asks whether the picture is a silhouette. If it is not, the second call,
 * with redirect=true, fetches a 50x50 image and keeps its texture. Callers poll the public flags.
 * DownloadIsCompleted becomes true on every ending path, and DownloadIsError and
 * PictureIsSilhouette tell which outcome occurred.
 */
using System;
using UnityEngine;
using Facebook.Unity;

// Facebookの画像をダウンロードするものです。
// 一人分は、 FacebookPictureDownloader.Download(facebook_id); でOK
//
public class FacebookPictureDownloader : MonoBehaviour
{
	// ダウンロードリビジョン
	public int DownloadRevision;

	// ダウンロードが終わったらtrue
	public bool DownloadIsCompleted;

	// 画像が設定されていない場合はtrue
	public bool PictureIsSilhouette;

	// ダウンロードが失敗したらtrue
	public bool DownloadIsError;

	// ダウンロード結果画像のFacebook_id
	public string FacebookId = string.Empty;

	// ダウンロード結果画像
	public Texture ResultTexture;

	// デフォルト指定の場合は、自動でFacebookから画像が取得される
	public static FacebookPictureDownloader Download(string facebookId)
	{
		GameObject result_obj = new GameObject("FacebookPictureDownloader");
		FacebookPictureDownloader result_component = result_obj.AddComponent<FacebookPictureDownloader>();
		
		result_component.FacebookId = facebookId;
		
		result_component.DownloadFacebookPicture();
		
		return result_component;
	}

	// Facebook画像のダウンロード
	public void DownloadFacebookPicture()
	{
		try
		{
			// An empty FacebookId yields a path starting with "/picture".
			FB.API(FacebookId + "/picture?redirect=false&fields=is_silhouette&type=square", HttpMethod.GET, CallbackDownloadFacebookPictureCheck);
		}
		catch(Exception e)
		{
			Debug.Log(e.Message);
			// A synchronous exception ends the download at once, with the same flags as a failed
			// reply.
			DownloadIsError = true;
			ResultTexture = null;
			DownloadIsCompleted = true;
			PictureIsSilhouette = false;
		}
	}

	// Facebook画像のダウンロードの結果
	private void CallbackDownloadFacebookPictureCheck(IGraphResult result)
	{
		if(string.IsNullOrEmpty(result.Error))
		{
			//FBから登録イメージ情報を取得.
			var dictionary = result.ResultDictionary;
			
			//画像が設定されているかどうか
			bool profile_silhouette = true;
			
			if(dictionary.ContainsKey ("is_silhouette"))
			{
				profile_silhouette = (bool) dictionary["is_silhouette"];
			}
			
			//FBイメージが設定されていたらダウンロード
			if (profile_silhouette == false)
			{
				FB.API(FacebookId + "/picture?redirect=true&height=50&width=50&type=square", HttpMethod.GET, CallbackDownloadFacebookPicture);
			}
			else
			{
				// On the silhouette path ResultTexture is not assigned, so it keeps whatever it
				// held before, null on a fresh downloader.
				DownloadIsError = false;
				DownloadIsCompleted = true;
				PictureIsSilhouette = true;
			}
		}
		else
		{
			DownloadIsError = true;
			ResultTexture = null;
			DownloadIsCompleted = true;
			PictureIsSilhouette = false;
		}
	}

	// Facebook画像のダウンロードの結果
	private void CallbackDownloadFacebookPicture(IGraphResult result)
	{
		if(string.IsNullOrEmpty(result.Error))
		{
			DownloadIsError = false;
			// The texture comes from the redirected image response.
			ResultTexture = result.Texture;
			DownloadIsCompleted = true;
			PictureIsSilhouette = false;
		}
		else
		{
			DownloadIsError = true;
			ResultTexture = null;
			DownloadIsCompleted = true;
			PictureIsSilhouette = false;
		}
	}
}
