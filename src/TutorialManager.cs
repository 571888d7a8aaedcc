using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// 튜토리얼 관리자
/// </summary>
public class TutorialManager : ServerKeyStorageManager 
{
    /// <summary>
    /// 튜토리얼 상태를 나타내는 정보. TutorialStatus 를 데이터화함
    /// </summary>
    public class TutorialStatusData
    {
		public bool TutorialIsClearedOnClient = false;
		public bool TutorialIsClearedOnServer = false;
		public string TutorialId = string.Empty;
    }

	public static string StorageKeyName = "tutorial";
	public static int KeyStorageVersion = 1;

	static TutorialManager TutorialManagerComponent = null;
	List<TutorialStatusData> TutorialStatusList = new List<TutorialStatusData>();

	public static TutorialManager GetTutorialManager()
	{
		if (TutorialManagerComponent == null)
		{
			GameObject tutorialManagerObject = new GameObject("TutorialManager");
			TutorialManagerComponent = tutorialManagerObject.AddComponent<TutorialManager>();
			AttackOnRootSingletone.AttachSingletoneObject(tutorialManagerObject);

			// TutorialStatusData 초기화
			TutorialManagerComponent.InitializeFromTutorialSchema();
		}
		return TutorialManagerComponent;
	}

	// KeyStorageManager 에서 정의된 Key 메쏘드 구현 시작
	public override int GetKeyStorageVersion()
	{
		return KeyStorageVersion;
	}

	public override string GetStorageKeyName()
	{
		return StorageKeyName;
	}

	/// <summary>
	/// Cleared Tutorial list to string
	/// { "Version": 1,
	///		"Contents": [
	///			"Tutorial_NewUser",
	///			"Tutorial_UpgradeCharacter",
	///			"Tutorial_UpgradeSkill"
	///		] 
	/// }
	/// </summary>
	/// <returns>The tutorial json string.</returns>
	public override JSONObject MakeServerReportingSendData()
	{
		// 전송해야할 데이터 없음
		if (HasServerReportingData() == false)
		{
			return null;
		}

		// 전송할 값을 JSON Object로 구성함
		JSONObject jsonRootObject = new JSONObject();
		jsonRootObject.AddField("Version", KeyStorageVersion);
		JSONObject jsonContents = new JSONObject(JSONObject.Type.ARRAY);
		jsonRootObject.AddField("Contents", jsonContents);

		foreach (TutorialStatusData status in TutorialStatusList)
		{
			if (status.TutorialIsClearedOnClient == true)
			{
				jsonContents.Add(status.TutorialId);
			}
		}

		return jsonRootObject;
	}

	/// <summary>
	/// CLEAR 처리된 tutorial 정보로 TutorialStatusList를 생성
	/// </summary>
	/// <param name="serverData">Server data.</param>
	public override void BuildKeyStorageFromServer(JSONObject jsonKeyStorage)
	{
		int version = 0;
		jsonKeyStorage.GetField(ref version, "Version", 0);
		if (KeyStorageVersion != version)
		{
			return;
		}

		JSONObject jsonContents = jsonKeyStorage.GetField("Contents");
		if (jsonContents == null)
		{
			return;
		}

		// Unknown ids are skipped, so tutorials taken out of the schema are dropped quietly.
		for (int index = 0; index < jsonContents.list.Count; index++)
		{
			string tutorialId = jsonContents.list[index].str;
			TutorialStatusData findData = TutorialStatusList.Find(x => x.TutorialId == tutorialId);
			if (findData == null)
			{
				// 동일한 구글 계정이 여러 클라이언트를 가지고 있다면 발생할 수 있음.
				// 다른 클라이언트에서 실행한 튜토리얼 정보로 중첩되는 문제가 있음..
				continue;
			}
			findData.TutorialId = tutorialId;
			findData.TutorialIsClearedOnClient = true;
			findData.TutorialIsClearedOnServer = true;
		}
	}
	// KeyStorageManager 에서 정의된 Key 메쏘드 정의 끝.

	// 데이터 초기화 - TutoriaSchema 를 가지고 초기화함.

	/// <summary>
	/// 서버로 전송할 데이터가 존재하는가?
	/// </summary>
	/// <returns><c>true</c>, if server reporting data was hased, <c>false</c> otherwise.</returns>
	bool HasServerReportingData()
	{
		foreach (TutorialStatusData statusData in TutorialStatusList)
		{
			if (statusData.TutorialIsClearedOnClient != statusData.TutorialIsClearedOnServer)
			{
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// 튜토리얼 상태값을 초기화함.
    /// </summary>
    /// <remarks>
	/// TutorialSchema를 이용해 초기화함.
    /// </remarks>
    public void InitializeFromTutorialSchema()
    {
		TutorialSchema tutorialSchema = ManualFactory.GetFactory().FindPrefabComponent<TutorialSchema>("TutorialSchema");
		TutorialStatusList.Clear();
		foreach (string tutorialElement in tutorialSchema.TutorialList)
		{
			TutorialStatusData tutoiralStatus = new TutorialStatusData();
			tutoiralStatus.TutorialId = tutorialElement;
			tutoiralStatus.TutorialIsClearedOnClient = false;
			tutoiralStatus.TutorialIsClearedOnServer = false;
			TutorialStatusList.Add(tutoiralStatus);
        }
    }
	// 스토리 데이터 초기화 끝 - TutorialSchema에서 생성하는 테이블을 가지고 초기화함.

	//-------------------------------------------------------------------------------------------

	/// <summary>
	/// 해당 tutorial 식별정보를 이용해 tutorial 처리 정보를 확인함.
	/// </summary>
	/// <param name="tutorialId">Tutorial identifier.</param>
	public bool IsClearedTutorial(string tutorialId)
	{
		bool checkMarkPoint = true;
		TutorialStatusData findData = TutorialStatusList.Find(x => x.TutorialId == tutorialId);
		if (findData == null)
		{
			return false;
		}
		return findData.TutorialIsClearedOnClient == checkMarkPoint;
	}

	/// <summary>
	/// 해당 tutorial식별정보를 이용해 클리어 처리함.
	/// </summary>
	/// <param name="tutorialId">Tutorial identifier.</param>
	public bool ClearTutorial(string tutorialId)
	{
		TutorialStatusData findData = TutorialStatusList.Find(x => x.TutorialId == tutorialId);
		if (findData == null)
		{
			return false;
		}
		findData.TutorialIsClearedOnClient = true;

		return true;
	}

	//-------------------------------------------------------------------------------------------

	/// <summary>
	/// 메인 메뉴 진입할 때 튜토리얼 식별자 리턴. 없으면 빈칸 리턴
	/// </summary>
	/// <returns>The tutorial in lobby.</returns>
	public string FindTutorialOnMainMenu()
	{
		string tutorialId = string.Empty;

		if (CheckNewUserTutorial("Tutorial_NewUser") == true)
		{
			return "Tutorial_NewUser";
		}

		if (CheckUpgradeCharacterTutorial("Tutorial_UpgradeCharacter") == true)
		{
			return "Tutorial_UpgradeCharacter";
		}

		if (CheckUpgradeSkillTutorial("Tutorial_UpgradeSkill") == true)
		{
			return "Tutorial_UpgradeSkill";
		}
		return string.Empty;
	}

	/// <summary>
	/// 신규유저 튜토리얼이 진행될 시점인가 여부를 리턴함.
	/// </summary>
	/// <returns><c>true</c> if this instance check new user tutorial the specified tutorialId; otherwise, <c>false</c>.</returns>
	/// <param name="tutorialId">Tutorial identifier.</param>
	public bool CheckNewUserTutorial(string tutorialId)
	{
		if (IsClearedTutorial(tutorialId) == true)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// 캐릭터 레벨업 처리 시점이 될 때까지 대기해야함.
	/// </summary>
	/// <returns><c>true</c> if this instance check upgrade character tutorial the specified tutorialId; otherwise, <c>false</c>.</returns>
	/// <param name="tutorialId">Tutorial identifier.</param>
	public bool CheckUpgradeCharacterTutorial(string tutorialId)
	{
		// 처리 완료된 시점 체크
		if (IsClearedTutorial(tutorialId) == true)
		{
			return false;
		}

		// 이벤트 발동 시점을 체크 - Main Vehicle 캐릭터가 최대 레벨에 도달한 시점
		UserData userData = GameInfo.GetMyUserData();
		List<DbCharacterInfo> allCharacter = userData.DbCharacterInfoList.DbCharacterInfos;
		foreach (DbCharacterInfo character in allCharacter)
		{
			// character_type 0 is the type these checks treat as the main vehicle.
			if (character.character_type != 0)
			{
				// Not Main Vehicle
				continue;
			}

			if (character.IsFullCharacterLevel() == true)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// SKILL UPGRADE (스킬 업그레이드 다이얼로그 오픈시)
	/// '스킬은 장기간 전투시 캐릭터의 필살기 기술입니다. 현재 보유한 여유자금을 사용하여 펠루를 강화하여 스킬의 위력을 높여봅시다.'
	/// </summary>
	/// <returns><c>true</c> if this instance check upgrade skill tutorial the specified tutorialId; otherwise, <c>false</c>.</returns>
	/// <param name="tutorialId">Tutorial identifier.</param>
	public bool CheckUpgradeSkillTutorial(string tutorialId)
	{
		// 처리 완료된 시점 체크
		if (IsClearedTutorial(tutorialId) == true)
		{
			return false;
		}

		// 이벤트 발동 시점을 체크 - Main Vehicle 캐릭터가 2진화 도달한 시점
		UserData userData = GameInfo.GetMyUserData();
		List<DbCharacterInfo> allCharacter = userData.DbCharacterInfoList.DbCharacterInfos;
		foreach (DbCharacterInfo character in allCharacter)
		{
			if (character.character_type != 0)
			{
				// Not Main Vehicle
				continue;
			}

			if ( 2 <= character.star_level)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// macro 로 필요한 태그를 가진 튜토리얼 다이얼로그를 초기화함.
	/// </summary>
	/// <param name="cinemaDialog">Cinema dialog.</param>
	void FillTutorialMacroString(CinemaDialog cinemaDialog)
	{
		// Both macros get the same plain user name; any colouring must come from the dialog's own
		// macro settings.
		string userName= GameInfo.GetMyUserData().DbLoginUserInfo.user_name;
		cinemaDialog.SetStringMacro("(user_name)", userName);
		cinemaDialog.SetStringMacro("(user_name_color)", userName);
	}

	/// <summary>
	/// Cinema 튜토리얼 Dialog를 생성해서 리턴함.
	/// </summary>
	/// <returns>The newbie tutorial.</returns>
	public CinemaDialog SpawnTutorialDialog(string tutorialId)
	{
		GameObject tutorialPrefab = CinemaFactory.GetFactory().FindPrefab(tutorialId);
		if (tutorialPrefab == null)
		{
			return null;
		}

		// The cast throws if the spawned dialog is not a CinemaDialog, before the null check runs.
		CinemaDialog newbieTutorialDialog = (CinemaDialog)DialogBase.SpawnDialog(tutorialPrefab, null);
		if (newbieTutorialDialog == null)
		{
			return null;
		}

		string storageUserName = GameInfo.GetMyUserData().DbLoginUserInfo.user_name;
		CinemaDialog cinemaDialog = newbieTutorialDialog.gameObject.GetComponent<CinemaDialog>();
		// Macros are filled before the dialog is returned, so callers receive a dialog with the
		// user name already set.
		FillTutorialMacroString(cinemaDialog);
		return cinemaDialog;
	}
	//-------------------------------------------------------------------------------------------
	// ServerCommand Response Handler
	/// <summary>
	/// 서버로 데이터 send 성공했을 때 호출됨.
	/// 'tutorial_update' 또는 'getstatus' 성공했을 때.
	/// tutorial_update 또는 account_query 를 통해 io.getstatus2 / io.getstatus_end 얻어옴
	/// </summary>
	public override void OnReportedToServer()
	{
		// 전송 성공
		foreach (TutorialStatusData statusData in TutorialStatusList)
		{
			statusData.TutorialIsClearedOnServer = statusData.TutorialIsClearedOnClient;
		}
	}
}
