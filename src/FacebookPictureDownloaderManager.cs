/*
 * Queues Facebook ids and fetches their pictures one at a time. Update starts a
 * FacebookPictureDownloader for the front id, polls it until it completes, stores a successful
 * result in AttackOnFriends, and destroys the downloader object. Ids whose picture is already
 * cached are dropped without a download.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Facebookの画像をダウンロードするものです。
//
public class FacebookPictureDownloaderManager : MonoBehaviour
{
	public delegate void OnCompletedDownloadDelegate(string facebookId, Texture texture, int downloadRevision);
	private FacebookPictureDownloader DownLoader;

	private List<string> FacebookIds = new List<string>();

	public void DownloadPictures(List<string> facebookIds)
	{
		foreach (string facebookId in facebookIds)
		{
			// Ids already queued are skipped, so each id appears at most once.
			int index = FacebookIds.FindIndex(x => x == facebookId);
			if(index == -1)
			{
				FacebookIds.Add(facebookId);
			}
		}
	}

	private void DownloadPicture(string facebookId)
	{
		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();

		AttackOnFriends.FacebookPicture picture = attackOnFriends.GetFacebookPicture(facebookId);
		if(picture == null)
		{
			DownLoader = FacebookPictureDownloader.Download(facebookId);
		}
		else
		{
			// The id is removed here, and the next Update moves on to the following id.
			FacebookIds.Remove(facebookId);
		}
	}

	void Update()
	{
		if(DownLoader != null)
		{
			if(DownLoader.DownloadIsCompleted)
			{
				OnCompletedDownload();

				GameObject.Destroy(DownLoader.gameObject);
				DownLoader = null;
			}

			// Returning while a downloader exists keeps at most one request in flight.
			return;
		}

		if(FacebookIds.Count <= 0)
		{
			return;
		}

		DownloadPicture(FacebookIds[0]);



	}
	
	private void OnCompletedDownload()
	{
		if(DownLoader.DownloadIsError)
		{
			// On error the id stays at the front of the queue, so the next Update requests it
			// again.
			return;
		}

		AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
		
		// The third argument is true only when a real picture, not a silhouette, was returned.
		attackOnFriends.AddFacebookPicture(DownLoader.FacebookId, DownLoader.ResultTexture, DownLoader.PictureIsSilhouette == false);

		// ID消去
		int index = FacebookIds.FindIndex(x => x == DownLoader.FacebookId);
		if(index != -1)
		{
			FacebookIds.RemoveAt(index);
		}
	}

}
