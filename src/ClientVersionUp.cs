using UnityEngine;

public class ClientVersionUp : MonoBehaviour
{
	public GameObject GameUpdateDialogPrefab;
	private GameObject DestroyAfterQuit;

	public string GooglePlayUrl = "market://details?id=com.norlavia.attackon";

	#region Method

	public static void DownloadNewVersion()
	{
		HttpToGameServer.ClearPackets();
		
		// 다운로드 씬을 보여준다.
		Application.LoadLevel("ClientVersionUpScene");
	}

	#endregion Method

    void Start()
    {
		InitCameras();
		
		// 현재 버젼, 패치버젼 받기
		GameInfo gameInfo = GameInfo.GetGameInfo();

		DisplayDialog();

		GameObject destroyAfterApp = new GameObject("AutoDestroyApp");
		destroyAfterApp.AddComponent<DestroyAfterObject>();
		DestroyAfterQuit = destroyAfterApp;
    }

    void Update()
    {
		if (DestroyAfterQuit == null)
		{
			Application.Quit();
			CDebug.Log("quit");

			Destroy(gameObject);
			return;
		}
	}

	private void InitCameras()
	{
		GameObject mainCameraObject = GameObject.FindGameObjectWithTag("MainCamera");
		if (mainCameraObject != null)
		{
			SceneSystem.AddSystemObject("MainCamera", mainCameraObject);
			
			Camera mainCamera = mainCameraObject.GetComponent<Camera>();
			ScreenRatioCamera.FixCameraToScreenRatio(mainCamera);
		}
		
		GameObject guiCameraObject = GameObject.FindGameObjectWithTag("GuiCamera");
		if (guiCameraObject != null)
		{
			SceneSystem.AddSystemObject("GuiCamera", guiCameraObject);
			
			Camera guiCamera = guiCameraObject.GetComponent<Camera>();
			ScreenRatioCamera.FixCameraToScreenRatio(guiCamera);
		}
	}

	#region Dialog

	public void DisplayDialog()
	{
		if (GameUpdateDialogPrefab == null)
		{
			return;
		}

		GameObject dialogObject = (GameObject)Instantiate(GameUpdateDialogPrefab);
		if (dialogObject != null)
		{
			MessageDialog dialog = dialogObject.GetComponent<MessageDialog>();
			if (dialog != null)
			{
				dialog.SetCaller(gameObject);
				dialog.SetDialogButtonDelegate(OnMessageDialogButton);
			}
		}
	}

	private void OnMessageDialogButton(DialogBase dialog, GuiButton guiButton, bool buttonDown)
	{
		if (buttonDown)
		{
			// 버튼 다운엔 무시함
			return;
		}

		if (dialog.DialogId == "Dialog_GameUpdate")
		{
			if (guiButton.ButtonId == "OkButton")
			{
				dialog.CloseDilaog();

				// 종료
				DestroyAfterObject destory = DestroyAfterQuit.GetComponent<DestroyAfterObject>();
				destory.SetMinDestroyTime(3f);

				Application.OpenURL(GooglePlayUrl);
			}
		}
	}

	#endregion Dialog

	#region AppExiter Listener

    public void OnCallByAppExiter(string message)
    {
        if ("SetTopGui" == message)
        {
#if UNITY_STANDALONE
            Screen.showCursor = true;
#endif
        }
        else if ("OnBackKey" == message)
        {
        }
    }

	#endregion AppExiter Listener
}
