/*
 * Tracks a set of GameObjects that stand for pending HTTP posts and keeps a WaitingServer dialog
 * task open while any of them still exists. Callers create it with one of the two factories,
 * register objects with AddPostingObject or AddManualPostingObject, and destroy those objects when
 * their work ends. Each Update drops destroyed entries, releases the task once the list is empty,
 * and by default then destroys its own GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class HttpEventDialog : MonoBehaviour {

	WaitingServer.WaitingServerTask WaitingTask = null;
	/// <summary>
	/// False only for the hidden variant, which never creates a waiting task.
	/// </summary>
	bool ShowWaitingTask = true;

	bool AutoDestroy = true;
	List<GameObject>	HttpPostingObjects = new List<GameObject>();

	
	public static HttpEventDialog CreateHttpEventDialog()
	{
		GameObject gameObject = new GameObject("HttpEventDialog");
		HttpEventDialog httpEventDialog = gameObject.AddComponent<HttpEventDialog>();

		httpEventDialog.ShowWaitingTask = true;

		DontDestroyOnLoad(httpEventDialog);

		return httpEventDialog;
	}

	public static HttpEventDialog CreateHttpEventDialogHidden()
	{
		GameObject gameObject = new GameObject("HttpEventDialogHidden");
		HttpEventDialog httpEventDialog = gameObject.AddComponent<HttpEventDialog>();

		httpEventDialog.ShowWaitingTask = false;

		DontDestroyOnLoad(httpEventDialog);

		return httpEventDialog;
	}

	public void SetAutoDestroy(bool autoDestroy)
	{
		AutoDestroy = autoDestroy;
	}

	public void AddPostingObject(GameObject httpPostingObject)
	{
		// The task is created lazily by the first object added, and one task is shared by every
		// later object until the list empties.
		if (WaitingTask == null && ShowWaitingTask)
		{
			WaitingTask = WaitingServer.CreateDialogTask();
		}
		HttpPostingObjects.Add(httpPostingObject);
	}

	public GameObject AddManualPostingObject()
	{
		if (WaitingTask == null && ShowWaitingTask)
		{
			WaitingTask = WaitingServer.CreateDialogTask();
		}

		GameObject makeObject = new GameObject("ManualHttpPostingObject");

		HttpPostingObjects.Add(makeObject);
		return makeObject;
	}


	// Update is called once per frame
	void Update ()  {

		// Walks backwards so RemoveAt does not shift unvisited entries, and relies on Unity's
		// overloaded == so destroyed GameObjects compare equal to null.
		for (int count = HttpPostingObjects.Count - 1; count >= 0; count--)
		{
			if (HttpPostingObjects[count] == null)
			{
				HttpPostingObjects.RemoveAt(count);
			}
		}

		if (HttpPostingObjects.Count == 0 && WaitingTask != null)
		{
			WaitingServer.ReleaseDialogTask(WaitingTask);
			WaitingTask = null;
		}

		// An empty dialog with no task already counts as completed, so with AutoDestroy on,
		// objects must be added before the first Update runs or the dialog closes at once.
		if (IsCompleted() && AutoDestroy)
		{
			CloseEvent();
		}
	}

	public bool IsCompleted()
	{
		if (HttpPostingObjects.Count == 0 && WaitingTask == null)
		{
			return true;
		}
		return false;
	}

	public void CloseEvent()
	{
		Destroy(gameObject);
	}
}
