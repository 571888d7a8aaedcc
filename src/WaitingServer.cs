/*
 * A single, lazily created component shows a waiting dialog while at least one task handle is
 * outstanding. CreateDialogTask adds a numbered handle and opens the dialog if it is not already
 * shown. ReleaseDialogTask only removes the handle. Update closes the dialog once the list is
 * empty, so the dialog goes away in the frame after the last release. Opening and closing also
 * switch the "WaitingServerButton" GUI region on and off.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaitingServer : MonoBehaviour
{
	/// <summary>
	/// Shared instance, created on first use by GetWaitingServer; both static task methods go
	/// through it.
	/// </summary>
	private static WaitingServer WaitingServerInstance = null;

	/// <summary>
	/// Number given to the next task; it grows by one per created task and is never reset.
	/// </summary>
	private int TaskNo = 0;
	private GameObject WaitingServerDialogPrefab = null;
	private GameObject WaitingServerDialogObject = null;

	public class WaitingServerTask
	{
		public int TaskNo;
	}

	/// <summary>
	/// Handles not yet released; the dialog stays open while this list has entries.
	/// </summary>
	private List<WaitingServerTask> WaitingServerTaskList = new List<WaitingServerTask>();

    private void Start()
    {
    }

	private void Update()
	{
		// Walks backward so that RemoveAt does not shift entries that have not been visited yet.
		for (int i = WaitingServerTaskList.Count - 1; 0 <= i; i--) {
			if (WaitingServerTaskList[i] == null) {
				WaitingServerTaskList.RemoveAt(i);
			}
		}

		if ((WaitingServerTaskList.Count == 0) && IsOpen() == true) {
			CloseWaitingServerDialog();
		}
	}

	public static WaitingServer GetWaitingServer()
	{
		if (WaitingServerInstance == null) {
			GameObject ownerObject = new GameObject("WaitingServer");
			WaitingServerInstance = ownerObject.AddComponent<WaitingServer>();

			ManualFactory manualFactory = ManualFactory.GetFactory();
			// The prefab is looked up only once, when the instance is created; if it is null,
			// OpenWaitingServerDialog shows nothing but tasks are still counted.
			WaitingServerInstance.WaitingServerDialogPrefab = manualFactory.FindPrefab("WaitingServerDialog");

			// Keeps the owner and its task list alive across scene loads.
			GameObject.DontDestroyOnLoad(ownerObject);
		}

		return WaitingServerInstance;
	}

	private bool IsOpen()
	{
		if (WaitingServerDialogObject != null) {
			return true;
		}
		return false;
	}

	private void OpenWaitingServerDialog()
	{
	    if (WaitingServerDialogPrefab == null) {
			return;
		}

		WaitingServerDialogObject = (GameObject ) Instantiate(WaitingServerDialogPrefab);
		GameObject.DontDestroyOnLoad(WaitingServerDialogObject);

		GuiRegionManager.ActiveRegion("WaitingServerButton", true);
	}

	private void CloseWaitingServerDialog()
	{
		if (WaitingServerDialogObject != null) {
			Destroy(WaitingServerDialogObject);
			WaitingServerDialogObject = null;

			GuiRegionManager.ActiveRegion("WaitingServerButton", false);
		}
	}

	public static WaitingServerTask CreateDialogTask()
	{
		WaitingServer waitingServer = WaitingServer.GetWaitingServer();
		if (waitingServer == null) {
			return null;
		}

		WaitingServerTask waitingServerTask = new WaitingServerTask();
		waitingServerTask.TaskNo = waitingServer.TaskNo;
		waitingServer.WaitingServerTaskList.Add(waitingServerTask);

		waitingServer.TaskNo++;

		// Only a task created while no dialog is shown opens one; later tasks share that dialog.
		if (waitingServer.IsOpen() == false) {
			waitingServer.OpenWaitingServerDialog();
		}

		return waitingServerTask;
	}

	public static void ReleaseDialogTask(WaitingServerTask waitingServerTask)
	{
		WaitingServer waitingServer = WaitingServer.GetWaitingServer();
		if (waitingServer == null) {
			return;
		}

		// Matches the handle by reference, so a handle that is unknown or already released changes
		// nothing.
		int index = waitingServer.WaitingServerTaskList.FindIndex(
			delegate(WaitingServerTask x) {
				return (x == waitingServerTask);
			}
		);
		if (index != -1) {
			waitingServer.WaitingServerTaskList.RemoveAt(index);
		}
	}
}
