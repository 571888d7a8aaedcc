using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 스토리 시스템 관리자. Ownerless 스토리에 대해서 관리함.
/// </summary>
public class OwnerlessStoryManager : ServerKeyStorageManager
{
	/// <summary>
	/// Cleared on client but not on server means the story is still to be reported.
	/// </summary>
	public class StoryStatusData
	{
		public bool StoryIsClearedOnClient = false;
		public bool StoryIsClearedOnServer = false;
		public string StoryId = string.Empty;
	}

	public static string StorageKeyName = "ownerless_story";
	public static int KeyStorageVersion = 1;

	static OwnerlessStoryManager OwnerlessStoryManagerComponent;
	List<StoryStatusData> StoryStatusList = new List<StoryStatusData>();

	/// <summary>
	/// Lazily creates one persistent instance and fills it from the schema, so every story starts
	/// as not cleared until server data arrives.
	/// </summary>
	public static OwnerlessStoryManager GetOwnerlessStoryManager()
	{
		if (OwnerlessStoryManagerComponent == null)
		{
			GameObject storyManagerObject = new GameObject("OwnerlessStoryManager");
			OwnerlessStoryManagerComponent = storyManagerObject.AddComponent<OwnerlessStoryManager>();
			AttackOnRootSingletone.AttachSingletoneObject(storyManagerObject);

			// StorySchema 기반으로 초기화함
			OwnerlessStoryManagerComponent.InitializeStoryDataFromStorySchema();
		}
		return OwnerlessStoryManagerComponent;
	}

	// KeyStorageManager 에서 정의된 Key 메쏘드 구현 시작
	/// <summary>
	/// 서버로 전송할 데이터가 존재 하는가?
	/// </summary>
	/// <returns><c>true</c>, if reporting data was hased, <c>false</c> otherwise.</returns>
	bool HasServerReportingData()
	{
		foreach (StoryStatusData statusData in this.StoryStatusList)
		{
			if (statusData.StoryIsClearedOnClient != statusData.StoryIsClearedOnServer)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Stories the manager as string.
	/// {
	///		"Version":1
	///		"Contents":[
	///			"battle_01_1-1_1",
	///			"battle_02_1-1_1"
	///		]
	/// }
	/// </summary>
	/// <returns>The server reporting send data.</returns>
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

		LevelDesign levelDesign = AttackOnLevels.GetLevelDesign();
		Dictionary<string, StorySchema.StoryData> reduceStoryList = new Dictionary<string, StorySchema.StoryData>();

		// battle / chapter 가 같고 스테이지가 높은 것만 남기고 reduce 클리어로 보고함.
		// 한번 같이 보내두면 다른 스토리를 읽었는지 서버에서 알 수 없으므로... 굳이 보낼 필요가 없음
		// Ownerless는 Last Stage의 ScenarioData. Story는 ScenarioId
		foreach (StoryStatusData statusData in this.StoryStatusList)
		{
			if (statusData.StoryIsClearedOnClient == false)
			{
				continue;
			}
			if (statusData.StoryIsClearedOnClient == statusData.StoryIsClearedOnServer)
			{
				continue;
			}

			// 해당 스토리가 서버에서 가진 비교 Story를 찾음
			StorySchema.StoryData storyData = StorySchema.FindStory("OwnerlessStorySchema", statusData.StoryId);
			// storyData and the scenario lookup are used without null checks, so every listed
			// StoryId must exist in the schema and map to a scenario.
			LevelDesign.ScenarioData clearedScenarioData = AttackOnLevels.FindScenarioDataByBattleChapterId(storyData.GameId.BattleId, storyData.GameId.ChapterId);

			// 동일한 스테이지에서 발생하는 스토리 목록을 가져옴
			if (reduceStoryList.ContainsKey(clearedScenarioData.ScenarioId) == false)
			{
				reduceStoryList[clearedScenarioData.ScenarioId] = storyData;
				// The first story seen for a scenario is kept as it is; later ones replace it only
				// when their index is strictly higher.
				continue;
			}

			// 기존 저장된 Story를 가져옴
			StorySchema.StoryData savedStoryData = reduceStoryList[clearedScenarioData.ScenarioId];
			// 기존 Story 가 클리어한 ScenarioData Index Id
			int savedScenarioDataIndexId = levelDesign.GameIdToScenarioStageIndexId(savedStoryData.GameId);
			// 현재 추가되는 Story 가 클리어한 ScenarioData Index Id
			int currentScenarioDataIndexId = levelDesign.GameIdToScenarioStageIndexId(storyData.GameId);

			// 지금 추가하는 스토리가 이미 있는 처리정보 스토리보다 높은 스테이지 값을 갖고 있다면.
			if (savedScenarioDataIndexId < currentScenarioDataIndexId)
			{
				// 리듀스 리스트 갱신
				reduceStoryList[clearedScenarioData.ScenarioId] = storyData;
			}
		}

		// 전송해야할 스토리의 마지막만 날림
		foreach (KeyValuePair<string, StorySchema.StoryData> element in reduceStoryList)
		{
			jsonContents.AddField(element.Key, element.Value.StoryId);
		}

		return jsonRootObject;
	}

	public override int GetKeyStorageVersion()
	{
		return KeyStorageVersion;
	}

	public override string GetStorageKeyName()
	{
		return StorageKeyName;
	}
	// KeyStorageManager 에서 정의된 Key 메쏘드 정의 끝.

	// Story 데이터 초기화 - StorySchema 에서 생성하는 테이블을 가지고 초기화함.

	/// <summary>
	/// story data 를 초기화 함. 
	/// 저장될 때는 StoryData.StoryId 만 저장함. StoryData 는 읽기전용 테이블임.
	/// </summary>
	public void InitializeStoryDataFromStorySchema()
	{
		StorySchema storySchema = ManualFactory.GetFactory().FindPrefabComponent<StorySchema>("OwnerlessStorySchema");
		StoryStatusList.Clear();
		foreach (StorySchema.StoryData storyElement in storySchema.StoryList)
		{
			StoryStatusData storyStatus = new StoryStatusData();
			storyStatus.StoryId = storyElement.StoryId;
			storyStatus.StoryIsClearedOnClient = false;
			storyStatus.StoryIsClearedOnServer = false;
			StoryStatusList.Add(storyStatus);
		}
	}
	// Story 데이터 초기화 끝 - StorySchema에서 생성하는 테이블을 가지고 초기화함.
	//-------------------------------------------------------------------------------------------

	/// <summary>
	/// 해당 스토리 까지 처리
	/// </summary>
	void ClearLessEqualStoryStatusData(StorySchema.StoryData clearedStoryData, bool clearedOnCllient, bool clearedOnServer)
	{
		// 클리어정보로 주어진 스토리 어디까지 처리함.
		GameInfo.GameId clearedGameId = clearedStoryData.GameId;
		LevelDesign levelDesign = AttackOnLevels.GetLevelDesign();
		int clearedStageIndexId = levelDesign.GameIdToScenarioStageIndexId(clearedGameId);

		// Cleared 된 상태이기 때문에 이 ScenarioData는 chaper/battle이 유효함.
		// 참고: ScenarioData는 scenario / stage / game chpater / game battle 4개의 토큰이 필요함.
		// ScenarioData + ChapterDesignData를 통해 chpater/battle 은 파생됨.
		LevelDesign.ScenarioData clearedScenarioData = AttackOnLevels.FindScenarioDataByBattleChapterId(clearedGameId.BattleId, clearedGameId.ChapterId);

		// 모든 스토리 상태값을 읽음
		foreach (StoryStatusData clearedElem in StoryStatusList)
		{
			StorySchema.StoryData storyData = StorySchema.FindStory("OwnerlessStorySchema", clearedElem.StoryId);
			LevelDesign.ScenarioData compareScenarioData = AttackOnLevels.FindScenarioDataByBattleChapterId(storyData.GameId.BattleId, storyData.GameId.ChapterId);
			if (clearedScenarioData.ScenarioId != compareScenarioData.ScenarioId)
			{
				continue;
			}

			int clearedOtherStageIndexId = levelDesign.GameIdToScenarioStageIndexId(storyData.GameId);
			// With less than or equal, the given story itself is always included.
			if (clearedOtherStageIndexId <= clearedStageIndexId)
			{
				clearedElem.StoryIsClearedOnClient = clearedOnCllient;
				clearedElem.StoryIsClearedOnServer = clearedOnServer;
			}
		}
	}

	/// <summary>
	/// 서버에서 받아온 story 정보로 StoryStatusList를 생성.
	/// 이 함수는 로그인 직후 서버에서 받아온 상태값을 설정함.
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

		// 클리어 Story가 Array 형태로 존재함.
		for (int index = 0; index < jsonContents.keys.Count; index++)
		{
			string battleChapterId = jsonContents.keys[index];
			string lastClearedStoryId = jsonContents.list[index].str;
			StoryStatusData findStoryStatus = StoryStatusList.Find(x => x.StoryId == lastClearedStoryId);
			if (findStoryStatus == null)
			{
				// Hacking!?
				// 기존에 없어진 key 들은 Skip 함.
				continue;
			}

			StorySchema.StoryData storyData = StorySchema.FindStory("OwnerlessStorySchema", lastClearedStoryId);
			// Marks them cleared on the server too, so this restored state is not reported back.
			ClearLessEqualStoryStatusData(storyData, true, true);
		}
	}

	/// <summary>
	/// story 식별정보로 스토리 상태정보를 구함.
	///
	/// </summary>
	/// <returns>The story status.</returns>
	/// <param name="storyId">Store identifier.</param>
	public StoryStatusData FindStoryStatus(string storyId)
	{
		StoryStatusData findData = this.StoryStatusList.Find(x => x.StoryId == storyId);
		return findData;
	}

	/// <summary>
	/// 해당 StoryId 가 처리되었는지 여부를 리턴함.
	/// </summary>
	/// <returns>The story identifier status.</returns>
	/// <param name="storyId">Story identifier.</param>
	public bool IsClearedStory(string storyId)
	{
		bool markCleared = true;
		StoryStatusData findData = this.StoryStatusList.Find(x => x.StoryId == storyId);
		if (findData == null)
		{
			return false;
		}
		// Only the client flag counts, so a cleared story reads as cleared before it is reported.
		return findData.StoryIsClearedOnClient == markCleared;
	}

	/// <summary>
	/// 해당 스토리를 클리어 처리함.
	/// </summary>
	/// <param name="storyId">Story identifier.</param>
	public bool ClearStory(string storyId)
	{
		StoryStatusData findData = this.StoryStatusList.Find(x => x.StoryId == storyId);
		if (findData == null)
		{
			return false;
		}

		findData.StoryIsClearedOnClient = true;
		return true;
	}

	//-------------------------------------------------------------------------------------------
	// 게임 진행단계에 따라 사전에 정의된 스토리 정보를 사용해 트레이싱함.

	/// <summary>
	/// ownerless story에서 해당 스테이지 최종 보스가 등장할 때 호출함. 스토리 정보 업데이트.
	/// </summary>
	/// <param name="gameId">Game identifier.</param>
	public void OnBossMeet(GameInfo.GameId gameId)
	{
		// battle. chapter, stage, type 으로 story 식별자를 획득
		StorySchema.StoryData storyData = StorySchema.FindStory("OwnerlessStorySchema", gameId, StorySchema.STORY_TYPE.Boss);
		if (storyData == null)
		{
			return;
		}
		ClearStory(storyData.StoryId);
	}
	//-------------------------------------------------------------------------------------------

	// ServerCommand Response Handler

	/// <summary>
	/// 서버로 데이터 send 성공했을 때 호출됨.
	/// 'story_update' 또는 'getstatus' 성공했을 때.
	/// battle_update 또는 account_query를 통해 Last Story 정보를 얻어옴.
	/// </summary>
	public override void OnReportedToServer()
	{
		// 전달한 정보는 전달되었다고 처리
		foreach (StoryStatusData element in this.StoryStatusList)
		{
			element.StoryIsClearedOnServer = element.StoryIsClearedOnClient;
		}
	}
}
