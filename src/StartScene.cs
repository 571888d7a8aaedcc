using UnityEngine;

public class StartScene : MonoBehaviour
{
	public GameObject CompanyTitlePrefab = null;

	// MonoBehaviour methods..
	void Awake()
	{
		// Keeps the screen awake during startup and loading.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		GameObject compangTitleObject = (GameObject)Instantiate(CompanyTitlePrefab);

		// Seeds Unity's random generator from the clock so each launch gets a different sequence.
		Random.seed = (int)System.DateTime.Now.Ticks;

		SceneConfig sceneConfig = SceneConfig.GetSceneConfig();

		// Gui camera
		sceneConfig.SpriteIsShear = false;
		GameObject guiCameraObject = GameObject.FindGameObjectWithTag("GuiCamera");
		if (guiCameraObject != null)
		{
			SceneSystem.AddSystemObject("GuiCamera", guiCameraObject);
			Camera guiCamera = guiCameraObject.GetComponent<Camera>();
			ScreenRatioCamera.FixCameraToScreenRatio(guiCamera);
		}

		// unity4.1 dll반영으로 첫 씬이 로딩될때 로딩화면이 바로 뜨지 않는 문제가 생김
		// 로딩 컴포넌트만 들어가 있는 리소스를 여기서 로딩함
		AttackOnSceneInfo.StartSceneInfo();
	}
}
