using System;
using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class GameInfo
{
    public static GameInfo GlobalGameInfo = null;

    public bool IsTroopRandomMatched = false;
    public int PlaySpeedLevel = 0;
    public static bool GameIsLogIn = false;
    public static GameId   CurrentGameId = null;
    public const int MaxCharacterNameCount = 3;

    public bool   FakeMainMenu = false;
    public bool   RealMainMenu = false;
    public int    LoginId = 0;
    public int    PacketId = 0;

    public DbLoginUserInfo  OppDbServerUserInfoData = new DbLoginUserInfo();
    public DbUserInfo       OppClientUserInfoData = new DbUserInfo();
    public List<DbCharacterInfo>  OppCharacters = new List<DbCharacterInfo>();

    public string Language = "kor";
    public bool bStartScene = true;
    public string AllPurchses = string.Empty;


    private JSONObject AllSkuDetails = null;

    // db server telegrams.
    public JSONObject DbNotices = null;
    public JSONObject Quests = null;

    public string     MultiplayRoomType = string.Empty;
    public int        MultiplayRoomKey = 0;
    public int        MultiplayRoomNo = 0;
    public string     MultiplayRoomId = string.Empty;

    public DbBattleRuntimeData BattleRuntime = new DbBattleRuntimeData();

    PlayerManager PlayerManager = new PlayerManager();
    public UserData  MyUserData = new UserData();

    UserData MyUserDataOnEnter;
    GameId FocusingGameId;
    public GameInfo()
    {
    }

    private void SetStartingGameInfo()
    {
        PlaySpeedLevel = 0;
    }

    public static void RebootGameInfo()
    {
        GlobalGameInfo = null;
    }

    public static GameInfo GetGameInfo()
    {
        if (GlobalGameInfo == null)
        {
            return NewGameInfo();
        }
        return GlobalGameInfo;
    }

    public static void LoadStageGameInfo()
    {
        if (GlobalGameInfo != null)
            return;

        if (IsLogIn() == false)
            NewLocalGameInfo();
        else NewGameInfo();
    }

    static public UserData MakeTestLocalUserData(ulong userId)
    {
        ulong character_id = userId * 100;
        ulong weapon_id = userId * 100;

        UserData userData = new UserData();

        userData.DbLoginUserInfo.user_id = userId;
        userData.DbLoginUserInfo.user_name = "Y-Fighter" + userId;

        userData.DbUserInfo.user_id = userId;
        userData.DbUserInfo.user_character_id = character_id;
        DbUserInfo.ClearedScenario cs = new DbUserInfo.ClearedScenario();
        cs.ClearedIndex = 37;
        cs.ScenarioId = "Forest";
        userData.DbUserInfo.ClearedScenarioList.Add(cs);

        userData.DbUserInfo.auto_play = 1;

        DbWeapon dbWeapon = new DbWeapon();
        dbWeapon.weapon_id = weapon_id;
        dbWeapon.item_name_id = "Item_Weapon_Knight_S5_GoldSword";
        dbWeapon.star_level = 1;
        dbWeapon.sockets[0] = 0;
        dbWeapon.sockets[1] = 0;

        WeaponInfo.WeaponState weaponState = new WeaponInfo.WeaponState();
        weaponState.Type = WEAPON_STATE_TYPE.As;
        weaponState.Value = 1;
        dbWeapon.WeaponParams.Add(weaponState);

        dbWeapon.ExtendClientRedundantFields();

        userData.DbWeaponList.DbWeapons.Add(dbWeapon);

        DbCharacterInfo dbCharacter = new DbCharacterInfo();
        dbCharacter.InitAsDefault();
        dbCharacter.user_id = userId;

        dbCharacter.character_id = 0;  // outward id

        dbCharacter.character_info_id = 0;

        dbCharacter.char_acc_exp = 0;
        dbCharacter.star_level = 4;
        dbCharacter.char_level = 2;
        dbCharacter.part_levels[0] = 0;
        dbCharacter.part_levels[1] = 0;

        
        dbCharacter.character_info_id = 0;
        dbCharacter.character_id = character_id;
        dbCharacter.weapon_id = dbWeapon.weapon_id;
        dbCharacter.ExtendClientRedundantFields();
        DbCharacterInfo dbCharacter1 = dbCharacter.Duplicate();
        userData.DbCharacterInfoList.DbCharacterInfos.Add(dbCharacter1);

        // socket skill part
        {
            DbSocketSkills socketSkills = new DbSocketSkills();
            socketSkills.user_id = userId;
            DbSocketSkills.DbSocketSkill socketSkill = new DbSocketSkills.DbSocketSkill();
            socketSkill.SkillLevel = 1;
            socketSkills.SocketSkills.Add(socketSkill);
        }

        dbCharacter.character_info_id = 4;
        dbCharacter.character_id = character_id + 1;
        dbCharacter.weapon_id = 0;
        dbCharacter.ExtendClientRedundantFields();
        DbCharacterInfo dbCharacter2 = dbCharacter.Duplicate();
        userData.DbCharacterInfoList.DbCharacterInfos.Add(dbCharacter2);

        dbCharacter.character_info_id = 6;
        dbCharacter.character_id = character_id + 2;
        dbCharacter.ExtendClientRedundantFields();
        DbCharacterInfo dbCharacter3 = dbCharacter.Duplicate();
        userData.DbCharacterInfoList.DbCharacterInfos.Add(dbCharacter3);

        dbCharacter.character_info_id = 17;
        dbCharacter.character_id = character_id + 3;
        dbCharacter.star_level = 0;
        dbCharacter.ExtendClientRedundantFields();
        DbCharacterInfo dbCharacter4 = dbCharacter.Duplicate();
        userData.DbCharacterInfoList.DbCharacterInfos.Add(dbCharacter4);

        // battle characters
        userData.DbBattleCharacters.battle_characters[0, 0] = character_id;
        userData.DbBattleCharacters.battle_characters[0, 1] = character_id + 1;
        userData.DbBattleCharacters.battle_characters[0, 2] = character_id + 2;

        userData.DbBattleCharacters.battle_characters[1, 0] = character_id;
        userData.DbBattleCharacters.battle_characters[1, 1] = character_id + 1;
        userData.DbBattleCharacters.battle_characters[1, 2] = character_id + 2;

        userData.DbBattleCharacters.battle_characters[2, 0] = character_id;
        userData.DbBattleCharacters.battle_characters[2, 1] = character_id + 1;
        userData.DbBattleCharacters.battle_characters[2, 2] = character_id + 2;

        userData.DbBattleCharacters.battle_characters[3, 0] = character_id;
        userData.DbBattleCharacters.battle_characters[3, 1] = character_id + 1;
        userData.DbBattleCharacters.battle_characters[3, 2] = character_id + 2;

        userData.DbBattleCharacters.battle_creatures[0] = character_id + 3;
        userData.DbBattleCharacters.battle_creatures[1] = character_id + 3;
        userData.DbBattleCharacters.battle_creatures[2] = character_id + 3;
        userData.DbBattleCharacters.battle_creatures[3] = character_id + 3;

        return userData;
    }

    static private void AddTestReward(GameInfo gameInfo)
    {
        gameInfo.BattleRuntime.drop_item_indices.Add(0);
        gameInfo.BattleRuntime.drop_item_indices.Add(0);
        gameInfo.BattleRuntime.drop_item_indices.Add(0);

        GameId gameId = GetCurrentGameId();
        LevelDesign.ChapterData chapterData = AttackOnLevels.FindChapterData(gameId.BattleId, gameId.ChapterId);

        Vector2 gold_range = chapterData.ComputeStageMonsterGoldRange(gameId.Difficulty, gameId.StageIndexId);
        int goldValue = UnityEngine.Random.Range((int)gold_range.x, (int)gold_range.y + 1);

        gameInfo.BattleRuntime.monster_gold = goldValue;
    }

    static public GameInfo NewLocalGameInfo()
    {
        GameInfo newGameInfo = new GameInfo();
        GlobalGameInfo = newGameInfo;

        newGameInfo.SetStartingGameInfo();

        PlayerManager playerManager = GetPlayerManager();
        GameId currentGameId = GetCurrentGameId();

        if (currentGameId == null)
            return GlobalGameInfo;

        LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(currentGameId.BattleId);

        ulong userId = 10;
        newGameInfo.MyUserData = MakeTestLocalUserData(userId);
        userId++;

        for (int i = 0; i < battleData.BattleTeams.Count; i++)
        {
            if (battleData.BattleTeams[i].UserCount <= 0)
                continue;

            PlayTeam playTeam = playerManager.CreatePlayTeam(i);

            playTeam.TeamPlace = (PlayTeam.TEAM_PLACE)i;
            for (int j = 0; j < battleData.BattleTeams[i].UserCount; j++)
            {
                if (playerManager.GetMe() == null)
                {
                    Player myPlayer = playTeam.CreatePlayer(newGameInfo.MyUserData.GetUserId());
                    myPlayer.SetUserData(newGameInfo.MyUserData);
                    playerManager.SetMe(myPlayer);
                }
                else
                {
                    Player otherPlayer = playTeam.CreatePlayer(userId);
                    otherPlayer.SetUserData(MakeTestLocalUserData(userId));
                    userId++;
                }
            }
        }

        AddTestReward(GlobalGameInfo);

        return GlobalGameInfo;
    }

    static public GameInfo NewGameInfo()
    {
        GameInfo newGameInfo = new GameInfo();
        GlobalGameInfo = newGameInfo;

        newGameInfo.SetStartingGameInfo();

        return GlobalGameInfo;
    }

    static public void SaveGameInfo()
    {
        if (GlobalGameInfo != null)
        {
            FileScript.SaveObject(GlobalGameInfo, "saved.xml");
        }
    }

    public void SetAutoPlayMode(bool troopIsAutoPlay)
    {
        UserData myUserData = GetMyUserData();
        myUserData.SetAutoPlayMode(troopIsAutoPlay);
    }


    public static string MakeCharacterName(int character_info_id, int character_id)
    {
        return Rules.GetRules().characters_ids.FindCharacterInfoName(character_info_id) + character_id.ToString();
    }

    public void ApplyReinforcementResult(ulong characterId, REINFORCEMENT_PART_TYPE partType, REINFORCEMENT_RESULT_TYPE resultType, int resultLevel)
    {
        UserData myUserData = GetMyUserData();
        CDebug.Log("reinforcement result:characer="+characterId+", part="+partType+", result type="+resultType+", result level ="+resultLevel);
        DbCharacterInfo character = myUserData.DbCharacterInfoList.FindCharacter(characterId);
        if (character == null)
            return;

        character.part_levels[(int)partType] = resultLevel;
    }

    public void TestDuplicateOppTroop()
    {
    }

    public static LANGUAGE_TYPE LanguageStringToLanguageEnum(string language)
    {
        for (int i = 0; i < (int)LANGUAGE_TYPE.TypeCount; i++)
        {
            if (((LANGUAGE_TYPE)i).ToString() == language)
                return (LANGUAGE_TYPE)i;
        }
        return LANGUAGE_TYPE.kor;
    }

    public static bool IsSupportingLanguage(string language)
    {
        for (int i = 0; i < (int)LANGUAGE_TYPE.TypeCount; i++)
        {
            if (((LANGUAGE_TYPE)i).ToString() == language)
                return true;
        }
        return false;
    }

    public void InitSkuDetails(string allSkuDetails)
    {
        AllSkuDetails = new JSONObject(allSkuDetails);
    }

    public string GetSkuDetail(string productId, string keyData)
    {
        if (AllSkuDetails == null)
            return null;

        if (AllSkuDetails.IsArray == false)
            return null;

        for (int i = 0; i < AllSkuDetails.list.Count; i++)
        {
            if (AllSkuDetails.list[i] == null)
                continue;

            string productId1 = string.Empty;
            AllSkuDetails.list[i].GetField(ref productId1, "productId", string.Empty);

            if (productId1 == productId)
            {
                string value = string.Empty;
                AllSkuDetails.list[i].GetField(ref value, keyData, string.Empty);
                return value;
            }
        }

        return null;
    }

    public static bool IsAndroidDevice()
    {
#if UNITY_EDITOR
        return EditorUserBuildSettings.selectedBuildTargetGroup == BuildTargetGroup.Android;
#elif UNITY_ANDROID
        return true;
#else
        return false;
#endif
    }

    public static bool IsPcDevice()
    {
#if UNITY_EDITOR
        return EditorUserBuildSettings.selectedBuildTargetGroup == BuildTargetGroup.Standalone;
#elif UNITY_STANDALONE
        return true;
#else
        return false;
#endif
    }

    public static bool IsIosDevice()
    {
#if UNITY_EDITOR
        return EditorUserBuildSettings.selectedBuildTargetGroup == BuildTargetGroup.iOS;
#elif UNITY_IOS
        return true;
#else
        return false;
#endif
    }

    public static bool IsLogIn()
    {
        return GameIsLogIn;
    }

    public string GetCurrentBattleId()
    {
        return CurrentGameId.BattleId;
    }

    public static void ClearCurrentGameId()
    {
        CurrentGameId = null;
    }

    public static void SetCurrentGameId(GameId currentGameId)
    {
        CurrentGameId = currentGameId;
    }

    public static GameId GetCurrentGameId()
    {
        return CurrentGameId;
    }

    public static PlayerManager GetPlayerManager()
    {
        GameInfo gameInfo = GetGameInfo();
        
        return gameInfo.PlayerManager;
    }

    public static UserData GetMyUserData()
    {
        GameInfo gameInfo = GetGameInfo();
        return gameInfo.MyUserData;
    }
    
    public static ulong GetMyUserId()
    {
        UserData myUserData = GetMyUserData();
        return myUserData.GetUserId();
    }

    [Serializable()]
    public class GameId
    {
        public string BattleId = string.Empty;
        public string ChapterId = string.Empty;        
        public LevelDesign.GAME_DIFFICULTY_TYPE Difficulty = LevelDesign.GAME_DIFFICULTY_TYPE.Normal;
        public int StageIndexId = 0;

        public GameId()
        {}

        public bool IsEqual(GameId gameId)
        {
            if (BattleId == gameId.BattleId &&
                ChapterId == gameId.ChapterId &&
                Difficulty == gameId.Difficulty &&
                StageIndexId == gameId.StageIndexId)
                return true;

            return false;
        }

        public JSONObject ToJsonObject()
        {
            JSONObject jsonGameId = new JSONObject();
            jsonGameId.AddField("BattleId", BattleId);
            jsonGameId.AddField("ChapterId", ChapterId);
            jsonGameId.AddField("Difficulty", Difficulty.ToString());
            jsonGameId.AddField("StageIndexId", StageIndexId);

            return jsonGameId;
        }

        public void FromJsonObject(JSONObject jsonGameId)
        {
            jsonGameId.GetField(ref BattleId, "BattleId", string.Empty);
            jsonGameId.GetField(ref ChapterId, "ChapterId", string.Empty);
            string difficulty = string.Empty;
            jsonGameId.GetField(ref difficulty, "Difficulty", string.Empty);
            try
            {
                Difficulty = (LevelDesign.GAME_DIFFICULTY_TYPE)Enum.Parse(typeof(LevelDesign.GAME_DIFFICULTY_TYPE), difficulty);
            }
            catch (Exception)
            {
                Difficulty = LevelDesign.GAME_DIFFICULTY_TYPE.Normal;
            }
            jsonGameId.GetField(ref StageIndexId, "StageIndexId", 0);
        }

        public GameId Duplicate()
        {
            GameId newGameId = (GameId)this.MemberwiseClone();
            return newGameId;
        }
    }

    public static UserData GetLocalUserDataOnEnter()
    {
        GameInfo gameInfo = GetGameInfo();
        return gameInfo.MyUserDataOnEnter;
    }

    public static UserData RefreshLocalUserDataOnEnter()
    {
        GameInfo gameInfo = GetGameInfo();
        gameInfo.MyUserDataOnEnter = gameInfo.MyUserData.Duplicate();

        return gameInfo.MyUserDataOnEnter;
    }

    public void SetMapCursorGameId(GameId focusingGameId)
    {
        FocusingGameId = focusingGameId;
    }

    public GameId GetMapCursorGameId()
    {
        return FocusingGameId;
    }
}
