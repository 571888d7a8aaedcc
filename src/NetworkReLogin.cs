/*
 * Recovers from network failures by switching to a dedicated scene that offers either a relogin or
 * an exit. The static ReLogin logs the reason, clears pending game-server packets and loads that
 * scene. In that scene, Start sets up the cameras and shows the relogin dialog, or the exit dialog
 * when GameInfo's bStartScene flag is set. Each dialog reports its buttons to
 * OnMessageDialogButton, which reloads the Start scene or quits the application.
 */
using UnityEngine;

public class NetworkReLogin : MonoBehaviour
{
	/// <summary>
	/// Assigned in the scene. When a prefab is null, its Display method returns without showing
	/// anything.
	/// </summary>
	public GameObject ReLogInDialogPrefab = null;
	public GameObject ExitDialogPrefab = null;

	public static void ReLogin(string resonError)
	{
		Debug.Log(resonError);

		// Pending packets are cleared here before the scene change, and again before the OK button
		// returns to Start.
		HttpToGameServer.ClearPackets();
		Application.LoadLevel("NetworkReLogin");
	}

	void Start()
	{
		InitCameras();

		GameInfo gameInfo = GameInfo.GetGameInfo();
		if (gameInfo.bStartScene == false)
		{
			DisplayReLoginDialog();
		}
		else
		{
			DisplayExitDialog();
		}
	}
	void InitCameras()
	{
		// main
		GameObject mainCameraObject = GameObject.FindGameObjectWithTag("MainCamera");
		// Each camera is optional. A camera found by its tag is registered with SceneSystem under
		// that tag name and fitted to the screen ratio.
		if (mainCameraObject != null)
		{
			SceneSystem.AddSystemObject("MainCamera", mainCameraObject);
			Camera mainCamera = mainCameraObject.GetComponent<Camera>();
			ScreenRatioCamera.FixCameraToScreenRatio(mainCamera);
		}

		// gui
		GameObject guiCameraObject = GameObject.FindGameObjectWithTag("GuiCamera");
		if (guiCameraObject != null)
		{
			SceneSystem.AddSystemObject("GuiCamera", guiCameraObject);
			Camera guiCamera = guiCameraObject.GetComponent<Camera>();
			ScreenRatioCamera.FixCameraToScreenRatio(guiCamera);
		}
	}

	public void DisplayReLoginDialog()
	{
		if (ReLogInDialogPrefab == null)
		{
			return;
		}

		GameObject messageDialogObject = (GameObject)Instantiate(ReLogInDialogPrefab);
		if (messageDialogObject != null)
		{
			MessageDialog messageDialog = messageDialogObject.GetComponent<MessageDialog>();
			if (messageDialog != null)
			{
				messageDialog.SetDialogButtonDelegate(OnMessageDialogButton);
			}
		}
	}

	public void DisplayExitDialog()
	{
		if (ExitDialogPrefab == null)
		{
			return;
		}

		GameObject messageDialogObject = (GameObject)Instantiate(ExitDialogPrefab);
		if (messageDialogObject != null)
		{
			MessageDialog messageDialog = messageDialogObject.GetComponent<MessageDialog>();
			if (messageDialog != null)
			{
				// Only the exit dialog is given this object as its caller. Both dialogs send their
				// buttons to the same handler.
				messageDialog.SetCaller(gameObject);
				messageDialog.SetDialogButtonDelegate(OnMessageDialogButton);
			}
		}
	}

	void OnMessageDialogButton(DialogBase messageDialog, GuiButton guiButton, bool buttonDown)
	{
		// Acts on button release only. The DialogId and ButtonId strings must match the ids set in
		// the prefabs, and any other button leaves the dialog open.
		if (buttonDown == true)
		{
			return;
		}

		if (messageDialog.DialogId == "Dialog_NetworkReLogin")
		{
			if (guiButton.ButtonId == "OkButton")
			{
				// Re Login..
				messageDialog.CloseDilaog();
				HttpToGameServer.ClearPackets();
				Application.LoadLevel("Start");
			}
		}
		else if (messageDialog.DialogId == "Dialog_NetworkExit")
		{
			if (guiButton.ButtonId == "OkButton")
			{
				messageDialog.CloseDilaog();
				CDebug.Log("quit");
				Application.Quit();
			}
		}
	}

}
