/*
 * Scene entry point for the main menu, doing all of its work in Awake. It starts the Facebook SDK
 * if needed and loads stage game info. It touches a set of game-wide accessors, starts the
 * background music, and registers both cameras. Then it spawns either a pending menu recorded in
 * AttackOnMainPreMenu or the normal main menu. Finally it forces a regen-items poll and clears the
 * player manager.
 */
using UnityEngine;
using Facebook.Unity;

public class MainMenuScene : MonoBehaviour
{
	public GameObject MainMenuPrefab;
	public GameObject TroopBattleMenuPrefab;
	public GameObject BattleEndErrorDialogPrefab;
	public GameObject QuestMenuPrefab;
	public GameObject BookMenuPrefab;

	public GameObject BackMusicPrefab;
	
	void Awake()
	{
		InitFacebook ();

		GameInfo.LoadStageGameInfo ();
		// Return values are discarded; only the side effects of these calls matter here.
		AttackOnFacebookItemsUpdator.GetAttackOnFacebookItemsUpdator ();
		AttackOnFriends.GetAttackOnFriends ();
		AttackOnMail.GetAttackOnMail ();
		AttackOnRanking.GetAttackOnRanking ();
		AttackOnRegenItems.GetAttackOnRegenItems ();
		AttackOnRegularChecker.GetAttackOnRegularChecker ();
		AttackOnServerBreak.GetAttackOnServerBreak ();
		AttackOnAndroidChecker.GetAttackOnAndroidChecker ();
		AttackOnChatting.GetAttackOnChatting ();

		AppExiter appExiter = AppExiter.GetAppExiter ();

		BattleSceneBalaceConfig.ClearBalance ();

		InitBackMusic ();
		InitCameras ();

		// A non-empty id is read and cleared before spawning, so a pending menu is shown once and
		// later loads fall back to the main menu.
		string mainPreMenuId = AttackOnMainPreMenu.GetMainPreMenuId ();
		if(mainPreMenuId != string.Empty)
		{
			object mainPreMenuParam = AttackOnMainPreMenu.GetMainPreMenuParam ();
			AttackOnMainPreMenu.ClearMainPreMenu ();
			SpawnPreMainMenu(mainPreMenuId, mainPreMenuParam);
		}
		else
		{
			if (MainMenuPrefab != null)
			{
				Instantiate (MainMenuPrefab);
			}
		}

		SceneConfig sceneConfig = SceneConfig.GetSceneConfig();
		sceneConfig.SpriteIsShear = false;

		AttackOnRegenItems attackOnRegenItems = AttackOnRegenItems.GetAttackOnRegenItems ();
		attackOnRegenItems.ForcePollingRegenItems ();

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		playerManager.Clear ();

	}

	void InitBackMusic()
	{
		BackMusicManager backMusicManager = BackMusicManager.GetBackMusicManager ();
		UserData userData = GameInfo.GetMyUserData ();
		// Global listener volume comes from the user's stored sound setting.
		AudioListener.volume = userData.DbUserInfo.sound_volume;

		if(BackMusicPrefab != null)
		{
			BackMusicObject backMusicObject = BackMusicPrefab.GetComponent<BackMusicObject>();
			if(backMusicObject != null)
			{
				backMusicManager.SetBackMusicAudioClip(backMusicObject.AudioClipObject);
				// Starts silent and fades in using the prefab's own fade time and minimum volume.
				backMusicManager.SetVolume(0.0f);
				backMusicManager.SetVolumeFactor(backMusicObject.VolumeFactor);
				backMusicManager.SetPlayStateFadeIn(backMusicObject.FadeInTime, backMusicObject.FadeMinVolume);
				backMusicManager.PlayAudio();
			}
		}
	}
	
	void InitCameras()
	{
		// Each camera is registered and fitted to the screen ratio only if an object with its tag
		// exists.
		GameObject mainCameraObject = GameObject.FindGameObjectWithTag("MainCamera");
		if(mainCameraObject != null)
		{
			SceneSystem.AddSystemObject("MainCamera", mainCameraObject);

			Camera mainCamera = mainCameraObject.GetComponent<Camera>();
			ScreenRatioCamera.FixCameraToScreenRatio(mainCamera);
		}
		
		GameObject guiCameraObject = GameObject.FindGameObjectWithTag("GuiCamera");
		if(guiCameraObject != null)
		{
			SceneSystem.AddSystemObject("GuiCamera", guiCameraObject);
			
			Camera guiCamera = guiCameraObject.GetComponent<Camera>();
			ScreenRatioCamera.FixCameraToScreenRatio(guiCamera);
		}
	}

	private void InitFacebook()
	{
		// Initializes only once per app run; the completion callback does nothing.
		if(FB.IsInitialized == false)
		{
			FB.Init(OnFacebookInitComplete);
		}
	}

	private static void OnFacebookInitComplete()
	{
	}

	private void SpawnPreMainMenu(string preMainMenuId, object preMainMenuParam)
	{
		// An unknown id spawns nothing, so the scene then shows no menu at all.
		switch (preMainMenuId) {
		case "TroopBattleMenu":
			if(TroopBattleMenuPrefab != null)
			{
				Instantiate (TroopBattleMenuPrefab);
			}
			break;
		case "BattleEndErrorDialog":
			if(BattleEndErrorDialogPrefab != null)
			{
				Instantiate (BattleEndErrorDialogPrefab);
			}
			break;
		case "QuestMenu":
			if(QuestMenuPrefab != null)
			{
				Instantiate (QuestMenuPrefab);
			}
			break;
		case "BookMenu":
			if(BookMenuPrefab != null)
			{
				GameObject bookMenuObject = (GameObject)Instantiate(BookMenuPrefab);
				if(bookMenuObject != null)
				{
					// The parameter must be a CinemaRestoreData or null. It is handed to the book
					// menu only when present.
					BookMenu.CinemaRestoreData cinemaRestoreData = (BookMenu.CinemaRestoreData)preMainMenuParam;
					if(cinemaRestoreData != null )
					{
						BookMenu bookMenu = bookMenuObject.GetComponent<BookMenu>();
						bookMenu.SetCinemaRestoreData(cinemaRestoreData);
					}
				}
			}
			break;
		}
	}
}
