using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 스토리 시스템 관리자. Normal/Epic 캐릭터 스토리에 대해서 관리함.
/// </summary>
public class StoryManager : ServerKeyStorageManager
{
    public class StoryCharacterData
    {
		public int ChracterId;
        public int StarLevel = 1;
        public string Weapon = string.Empty;

		/// <summary>
		/// The array order is id, star level, weapon; FromStoryObject reads the same positions.
		/// </summary>
		public JSONObject ToStoryObject()
		{
			JSONObject storyObject = new JSONObject(JSONObject.Type.ARRAY);
			storyObject.Add(ChracterId);
			storyObject.Add(StarLevel);
			storyObject.Add(Weapon);
			return storyObject;
		}

		public void FromStoryObject(JSONObject jsonData)
		{
			ChracterId = jsonData.list[0].ToInt();
			StarLevel = jsonData.list[1].ToInt();
			Weapon = jsonData.list[2].str;
		}

		public void FromCharacter(DbCharacterInfo dbCharacterInfo)
		{
			ChracterId = dbCharacterInfo.character_info_id;
			StarLevel = dbCharacterInfo.star_level;
			// A weapon_id of 0 leaves Weapon unchanged, so a reused instance can keep an old
			// weapon name.
			if (dbCharacterInfo.weapon_id != 0)
			{
				UserData userData = GameInfo.GetMyUserData();
				DbWeapon dbWeapon = userData.DbWeaponList.FindWeapon(dbCharacterInfo.weapon_id);
				Weapon = dbWeapon.GetWeaponNameId();
			}
		}
    }

	public class StoryStatusData
	{
		public bool StoryIsClearedOnClient = false;
		public bool StoryIsClearedOnServer = false;
		public string StoryId = string.Empty;
		public List<StoryCharacterData> StoryCharacters = new List<StoryCharacterData>();

		/// <summary>
		/// StoryStatusData -> JSONObject 로 변경함
		/// </summary>
		/// <returns>The story object.</returns>
		public JSONObject ToStoryValueObject()
		{
			JSONObject storyObject = new JSONObject();
			JSONObject storyCharacters = new JSONObject(JSONObject.Type.ARRAY);
			storyObject.AddField("characters", storyCharacters);
			foreach (StoryCharacterData storyCharacter in StoryCharacters)
			{
				storyCharacters.Add(storyCharacter.ToStoryObject());
			}
			return storyObject;
		}

		/// <summary>
		/// 서버에서 전송된 Data를 StoryCharcterInfo List를 설정함.
		public void FromStoryValueObject(JSONObject jsonStoryValue)
		{
			JSONObject jsonStoryCharacters = jsonStoryValue.GetField("characters");
			// When characters is not an array, the existing list is left untouched rather than
			// cleared.
			if ( ! jsonStoryCharacters.IsArray )
			{
				// 빈 리스트는 그냥 Return...
				return;
			}

			this.StoryCharacters.Clear();
			for (int index = 0; index < jsonStoryCharacters.list.Count; index++)
			{
				StoryCharacterData storyCharacter = new StoryCharacterData();
				storyCharacter.FromStoryObject(jsonStoryCharacters[index]);
				this.StoryCharacters.Add(storyCharacter);
			}
		}

		public void FromBattleInCharacters(List<DbCharacterInfo> characters)
		{
			this.StoryCharacters.Clear();

			foreach (DbCharacterInfo dbCharacter in characters)
			{
				StoryCharacterData storyCharacter = new StoryCharacterData();
				storyCharacter.FromCharacter(dbCharacter);
				this.StoryCharacters.Add(storyCharacter);
			}
		}
	}

	public static string StorageKeyName = "story";
	public static int KeyStorageVersion = 1;

	static StoryManager StoryManagerComponent;
    List<StoryStatusData> StoryStatusList = new List<StoryStatusData>();

	public static StoryManager GetStoryManager()
	{
		if (StoryManagerComponent == null)
		{
			GameObject storyManagerObject = new GameObject("StoryManager");
			StoryManagerComponent = storyManagerObject.AddComponent<StoryManager>();
			AttackOnRootSingletone.AttachSingletoneObject(storyManagerObject);

			// StorySchema 기반으로 초기화함
			StoryManagerComponent.InitializeStoryDataFromStorySchema();
		}
		return StoryManagerComponent;
	}

	// KeyStorageManager 에서 정의된 Key 메쏘드 구현 시작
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
		JSONObject jsonContents = new JSONObject(JSONObject.Type.OBJECT);
		jsonRootObject.AddField("Contents", jsonContents);

		foreach (StoryStatusData statusData in this.StoryStatusList)
		{
			if (statusData.StoryIsClearedOnClient == true)
			{
				JSONObject jsonStoryValue = statusData.ToStoryValueObject();
				jsonContents.AddField(statusData.StoryId, jsonStoryValue);
			}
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

	// Story 데이터 초기화 - StorySchema 에서 생성하는 테이블을 가지고 초기화함.

    /// <summary>
    /// story data 를 초기화 함. 
    /// 저장될 때는 StoryData.StoryId 만 저장함. StoryData 는 읽기전용 테이블임.
    /// </summary>
    public void InitializeStoryDataFromStorySchema()
    {
		StorySchema storySchema = ManualFactory.GetFactory().FindPrefabComponent<StorySchema>("StorySchema");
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

		for (int index = 0; index < jsonContents.keys.Count; index++)
		{
			string storyId = jsonContents.keys[index];
			JSONObject jsonStoryValue = jsonContents.list[index];
			StoryStatusData findStoryStatus = StoryStatusList.Find(x => x.StoryId == storyId);
			if (findStoryStatus == null)
			{
				continue;
			}
			findStoryStatus.FromStoryValueObject(jsonStoryValue);
			findStoryStatus.StoryIsClearedOnClient = true;
			findStoryStatus.StoryIsClearedOnServer = true;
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
		return findData.StoryIsClearedOnClient == markCleared;
	}

	/// <summary>
	/// 해당 스토리를 클리어 처리함. client는 커넥션이 없어도 클리어 처리를 살시간으로 해야함.
	/// </summary>
	/// <param name="storyId">Story identifier.</param>
	public bool ClearStory(string storyId)
	{
		StoryStatusData findData = this.StoryStatusList.Find(x => x.StoryId == storyId);
		if (findData == null)
		{
			return false;
		}

		StorySchema.StoryData storyData = StorySchema.FindStory("StorySchema", storyId);
		if (storyData == null)
		{
			return false;
		}

		// 완결형태의 네트워크를 사용 중이니 해당 캐릭터의 정보를 갱신해줘야함.
		// 현재 진행중인 전투에 참여하는 캐릭터가 최신 정보이므로...
		UserData userData = GameInfo.GetMyUserData();
		if (userData != null)
		{
			DbCharacterInfo leader = userData.FindBattleInLeader(storyData.GameId.BattleId);
			List<DbCharacterInfo> characters = userData.FindBattleInCharacters(storyData.GameId.BattleId);
			// Remove and Insert move the leader to index 0. If the leader is not in the list, it
			// is added, which changes the count.
			characters.Remove(leader);
			characters.Insert(0, leader);

			// 전투에 나온 캐릭터 정보도 가져와야함.
			if (characters.Count != 3)
			{
				return false;
			}

			findData.FromBattleInCharacters(characters);
		}

		findData.StoryIsClearedOnClient = true;
		return true;
	}

	//-------------------------------------------------------------------------------------------
	// 게임 진행단계에 따라 사전에 정의된 스토리 정보를 사용해 트레이싱함.

	/// <summary>
	/// 배틀 입장할 때 호출. 스토리 정보 업데이트.
	/// </summary>
	/// <param name="battleGameId">Battle game identifier.</param>
	public void OnEnterBattle(GameInfo.GameId gameId)
	{
		// battle. chapter, stage, type 으로 story 식별자를 획득
		StorySchema.StoryData storyData = StorySchema.FindStory("StorySchema", gameId, StorySchema.STORY_TYPE.Enter);
		if (storyData == null)
		{
			return;
		}
		ClearStory(storyData.StoryId);
	}

	/// <summary>
	/// 보스가 등장할 때 호출함. 스토리 정보 업데이트
	/// </summary>
	/// <param name="gameId">Game identifier.</param>
	public void OnBossMeet(GameInfo.GameId gameId)
	{
		// battle. chapter, stage, type 으로 story 식별자를 획득
		StorySchema.StoryData storyData = StorySchema.FindStory("StorySchema", gameId, StorySchema.STORY_TYPE.Boss);
		if (storyData == null)
		{
			return;
		}
		ClearStory(storyData.StoryId);
	}

	/// <summary>
	/// 배틀 전투 종료시 승리 스토리가 진행되지 않았으면 On 함. (승리했을 때만 호출하도록 할 것)
	/// </summary>
	/// <param name="gameId">Game identifier.</param>
	/// <param name="battleResult">Battle result.</param>
	public string OnEndBattle(GameInfo.GameId gameId, GameStage.GAME_END_TYPE battleResult)
	{
		if (battleResult != GameStage.GAME_END_TYPE.battle_end_clear)
		{
			return string.Empty;
		}
		// battle. chapter, stage, type 으로 story 식별자를 획득
		StorySchema.StoryData storyData = StorySchema.FindStory("StorySchema", gameId, StorySchema.STORY_TYPE.After);
		if (storyData == null)
		{
			return string.Empty;
		}

		StoryStatusData storyStatusData = FindStoryStatus(storyData.StoryId);
		// FindStoryStatus returns null for an id that is in the schema but missing from the status
		// list, and this line would then throw.
		if (storyStatusData.StoryIsClearedOnClient == false)
		{
			// 클리어 안된 story가 있을 경우에만 클리어
			ClearStory(storyData.StoryId);
			return storyData.StoryId;
		}
		return string.Empty;
	}

	// ServerCommand Response Handler

	/// <summary>
	/// 서버로 데이터 send 성공했을 때 호출됨.
	/// 'story_update' 또는 'getstatus' 성공했을 때.
	/// battle_update 또는 account_query를 통해 Last Story 정보를 얻어옴.
	/// </summary>
	public override void OnReportedToServer()
	{
		foreach (StoryStatusData element in this.StoryStatusList)
		{
			element.StoryIsClearedOnServer = element.StoryIsClearedOnClient;
		}
	}
}
