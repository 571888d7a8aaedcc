using UnityEngine;
using System;

public class CinemaScene : MonoBehaviour
{
	public GameObject FadeOutPrefab;
	public GameObject FadeOutTimerPrefab;
	private GameObject FadeOutTimerInstance;

	private string StoryId = string.Empty;

	private string PlayingState = "playing";
	
	private void Start()
	{
		StartCinemaScene();
	}
	
	private void LateUpdate()
	{
		LevelManager.SortAllRenderers();
	}

	private void StartCinemaScene()
	{
		// 터치 풀어줌
		GuiManager.SetInputIsEnabled(true);

		// 시간 정지 풀어줌.
		Time.timeScale = 1.0f;

		//
		// Cinema Dialog를 찾음
		//

		CinemaDialog cinemaDialog = null;

		bool dialogIsDangling = false;

		if (GlobalLoadingScene.DanglingLoadingSceneInfo != null && GlobalLoadingScene.DanglingLoadingSceneInfo.LoadingSceneParamData != null)
		{
			StoryId = GlobalLoadingScene.DanglingLoadingSceneInfo.LoadingSceneParamData as string;

			GameObject cinemaDialogPrefab = CinemaFactory.GetFactory().FindPrefab(StoryId);
			if (cinemaDialogPrefab == null)
			{
				return;
			}

			DialogBase dialog = DialogBase.SpawnDialog(cinemaDialogPrefab, OnDialogButton, gameObject);
			dialog.gameObject.name = StoryId;

			cinemaDialog = dialog.gameObject.GetComponent<CinemaDialog>();
		}
		else
		{
			cinemaDialog = (CinemaDialog)FindObjectOfType(typeof(CinemaDialog));
			if (cinemaDialog == null)
			{
				return;
			}
			StoryId = cinemaDialog.name;

			dialogIsDangling = true;
		}

		// App Exiter에서 처리되도록 한다.
		cinemaDialog.SetDialogUseAppExiter(true);

		// 뒤 배경을 그림
		cinemaDialog.SpawnCinemaBackground();

		// OK버튼
		cinemaDialog.DialogExitType = CinemaDialog.DIALOG_EXIT_TYPE.PressOkButton;

		//
		// Camera를 찾음
		//
		CinemaDialog.InitCameras();
		
		
		if (dialogIsDangling == false)
		{
			SetStoryMacroStrings(cinemaDialog, StoryId);
		}
	}

	//
	// DialogButtonDelegate
	//
	public void OnDialogButton(DialogBase dialog, GuiButton guiButton, bool buttonDown)
	{
		switch (guiButton.ButtonId)
		{
		case "OkButton":
			if (PlayingState == "playing")
			{
				// 페이드 연출이 있으면 Instance화시켜 실행시킴
				if (FadeOutPrefab != null)
				{
					GameObject Instance = (GameObject)Instantiate(FadeOutPrefab);
				}
				
				// 페이드 아웃이 끝나는 타이머를 Instance화하여
				// 이 오브젝트가 파괴될때까지 기다림.
				if (FadeOutTimerPrefab != null)
				{
					FadeOutTimerInstance = (GameObject)Instantiate(FadeOutTimerPrefab);
				}
				
				PlayingState = "fading";
			}
			break;
		}
	}
	
	void Update()
	{
		if (PlayingState == "fading")
		{
			if (FadeOutTimerInstance == null)
			{
				// 로딩씬 로드
				LoadNextScene();
				
				PlayingState = "exiting";
			}
		}
		
		if (PlayingState == "exiting")
		{
			// 로딩씬 로드가 될때까지 기다림.
		}
	}

	public void LoadNextScene()
	{
		// 다음로딩씬을 연다.
		GlobalLoadingScene.LoadScene();
	}

	private static string FindStoryCharacterName(string storyId, int characterIndex)
	{
		// 스토리 캐릭터 가져옴
		StoryManager storyManager = StoryManager.GetStoryManager();
		StoryManager.StoryStatusData storyStatus = storyManager.FindStoryStatus(storyId);

		if (characterIndex < storyStatus.StoryCharacters.Count)
		{
			StoryManager.StoryCharacterData storyCharacter = storyStatus.StoryCharacters[characterIndex];

			string characterName = Rules.GetRules().characters_ids.FindCharacterInfoName(storyCharacter.ChracterId);
			CharacterInfo characterInfo = CharacterFactory.GetFactory().FindCharacterInfo(characterName);

			string characterFullName = characterInfo.FindCharacterFullName(storyCharacter.StarLevel).Text;
			return characterFullName;
		}

		return string.Empty;
	}

	public static void SetStoryMacroStrings(CinemaDialog cinemaDialog, string storyId)
	{
		//
		// 스토리 캐릭터 Label
		//
		string userName = GameInfo.GetMyUserData().DbLoginUserInfo.user_name;
		
		// Character0 --> (Character0)
		cinemaDialog.SetStringMacro("(Character0)", userName);
		cinemaDialog.SetStringMacro("(Character0_color)", userName);

		cinemaDialog.SetStringMacro("(Character1)", FindStoryCharacterName(storyId, 1));
		cinemaDialog.SetStringMacro("(Character1_color)", FindStoryCharacterName(storyId, 1));
		cinemaDialog.SetStringMacro("(Character2)", FindStoryCharacterName(storyId, 2));
		cinemaDialog.SetStringMacro("(Character2_color)", FindStoryCharacterName(storyId, 2));
	}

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
            // 백키 눌려져도 아무것도 하지 않는다.

        }
    }
}
