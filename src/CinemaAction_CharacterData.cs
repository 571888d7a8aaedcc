/*
 * Chooses the character stats a cinematic uses and makes them available to spawn actions. On
 * entering, RegisterCharacterData picks either the scene-local CharacterData or, for CHARACTER0 to
 * CHARACTER2, data built from the story's recorded characters. It stamps the chosen data with this
 * action's team and keeps it as the registered data. It then registers this GameObject in the
 * dialog under the action's name. Spawn actions later fetch this component from the dialog and
 * call GetRegisteredCharacterData, so this action must enter before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CinemaAction_CharacterData : CinemaAction
{
    //---------------------------------------------------------------------------
    static int AutoCharacterNumber = 0;

    /// <summary>
    /// Dialog object id of the component whose registered data FindDefaultPredefinedCharacterData
    /// returns.
    /// </summary>
    public const string PredefinedDefaultCharacter = "default_character";

    //---------------------------------------------------------------------------
    public enum TEAM_ID
    {
        TEAM_LEFT = 0,
        TEAM_RIGHT = 1,
    }

    /// <summary>
    /// Cast to int and copied into the chosen CharacterData during registration, so TEAM_LEFT gives
    /// 0 and TEAM_RIGHT gives 1.
    /// </summary>
    public TEAM_ID TeamId = TEAM_ID.TEAM_LEFT;

    //---------------------------------------------------------------------------
    public enum CHARACTER_DATA_TYPE
    {
        LOCAL_CHARACTER,
        /// <summary>
        /// CHARACTER0 to CHARACTER2 select story character indexes 0 to 2 in RegisterCharacterData.
        /// </summary>
        CHARACTER0,
        CHARACTER1,
        CHARACTER2,
    }

    public CHARACTER_DATA_TYPE CharacterDataType = CHARACTER_DATA_TYPE.LOCAL_CHARACTER;

    //---------------------------------------------------------------------------
    public class SocketSkillData
    {
        public string SkillName;
        public int SkillLevel;
    }

    /// <summary>
    /// Holds the stats a spawn action needs to build a character. The public fields are set per
    /// action through Unity serialization, and the private team id is set at runtime.
    /// </summary>
    [System.Serializable]
    public class CharacterData
    {
        public string CharacterInfoName = string.Empty;

        public int StarLevel = 1;
        public int CharacterLevel = 1;
        public int MainSkillLevel = 1;

        public string SocketSkillTreeName = string.Empty;
        public int SocketSkillLevel = 1;

        public string UltraSkillTreeNameId = string.Empty;

        public string WeaponName = string.Empty;

        /// <summary>
        /// Uniform scale applied to avatars spawned on GUI layers; 1 keeps the avatar's own size.
        /// </summary>
        public float GuiScale = 1.0f;

        //-----------------------------------------------------------------------
        int TeamId = 0;

        //-----------------------------------------------------------------------
        // for private or free
        public CharacterData()
        {
        }

        //-----------------------------------------------------------------------
        public CharacterData(DbCharacterInfo dbCharacterInfo)
        {
            // Copies identity, star, level and socket skill values from the database record;
            // weapon, ultra tree and GuiScale keep their field defaults.
            CharacterInfoName = dbCharacterInfo.CharacterInfoName;
            StarLevel = dbCharacterInfo.star_level;

            CharacterLevel = dbCharacterInfo.char_level;

            MainSkillLevel = dbCharacterInfo.main_skill_level;

            SocketSkillTreeName = dbCharacterInfo.SocketSkillTreeName;
            SocketSkillLevel = dbCharacterInfo.socket_skill_level;
        }

        //-----------------------------------------------------------------------
        public void SetTeamId(int teamId)
        {
            TeamId = teamId;
        }

        //-----------------------------------------------------------------------
        public int GetTeamId()
        {
            return TeamId;
        }

        //-----------------------------------------------------------------------
        public CharacterData Duplicate()
        {
            // MemberwiseClone copies every field, including the private team id. All fields are
            // strings, ints and floats, so later edits to the copy never reach the source.
            return MemberwiseClone() as CharacterData;
        }
    }

    //---------------------------------------------------------------------------
    public CharacterData LocalCharacterData = new CharacterData();

    //---------------------------------------------------------------------------
    private CharacterData RegisteredCharacterData;

    //---------------------------------------------------------------------------
    public CinemaAction_CharacterData()
    {
    }

    //---------------------------------------------------------------------------
    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        base.EnterCinemaAction(cinemaDialog, sequence, parentAction);

        // Registers under this component's own object name, which spawn actions give as their
        // CharacterDataId.
        RegisterCharacterData(cinemaDialog, name);
    }

    //---------------------------------------------------------------------------
    public void RegisterCharacterData(CinemaDialog cinemaDialog, string registerCinemaObjectId)
    {
        CharacterData targetCharacterData = null;

        switch(CharacterDataType)
        {
            case CHARACTER_DATA_TYPE.LOCAL_CHARACTER:
                targetCharacterData = LocalCharacterData;
                break;
            case CHARACTER_DATA_TYPE.CHARACTER0:
                targetCharacterData = FindStoryCharacter(0);
                break;
            case CHARACTER_DATA_TYPE.CHARACTER1:
                targetCharacterData = FindStoryCharacter(1);
                break;
            case CHARACTER_DATA_TYPE.CHARACTER2:
                targetCharacterData = FindStoryCharacter(2);
                break;
        }

        // The else branch clears data kept from an earlier entry, so GetRegisteredCharacterData
        // does not return values from a previous run.
        if(targetCharacterData != null)
        {
            // When a story lookup falls back, the target is LocalCharacterData itself, so the team
            // id is written onto this action's own instance rather than onto a copy.
            targetCharacterData.SetTeamId((int)TeamId);
            RegisteredCharacterData = targetCharacterData;
        }
        else
        {
            RegisteredCharacterData = null;
        }

        // The GameObject is registered even when no data was chosen, so lookups by id still find
        // it and a spawn action then reads null data.
        cinemaDialog.SetCinemaObject(registerCinemaObjectId, gameObject);
    }

    //---------------------------------------------------------------------------
    public CharacterData GetRegisteredCharacterData()
    {
        return RegisteredCharacterData;
    }

    //---------------------------------------------------------------------------
    private DbCharacterInfo GetServerCharacter(int characterIndex)
    {
        UserData myUserData = GameInfo.GetMyUserData();
        List<DbCharacterInfo> dbCharacterList = myUserData.FindCurrentGameBattleInCharacters();
        // List indexing throws ArgumentOutOfRangeException when characterIndex is not below the
        // list's count.
        DbCharacterInfo myCharacter = dbCharacterList[characterIndex];

        return myCharacter;
    }

    //---------------------------------------------------------------------------
    private DbCharacterInfo GetServerFollowingCharacter(int characterIndex)
    {
        UserData myUserData = GameInfo.GetMyUserData();
        DbCharacterInfo myLeaderCharacter = myUserData.FindCurrentGameBattleInLeader();

        List<DbCharacterInfo> dbCharacterList = myUserData.FindCurrentGameBattleInCharacters();
        // Counts only non-null entries that are not the leader. For example, with [leader, null,
        // B, C] and index 1, the leader and the null entry are skipped and B is passed at count 0.
        // C is returned at count 1. An index past the end returns null.
        int findIndex = 0;
        foreach(DbCharacterInfo dbCharacterInfo in dbCharacterList)
        {
            if (dbCharacterInfo == null)
                continue;

            if (dbCharacterInfo.character_id == myLeaderCharacter.character_id)
                continue;

            if (findIndex == characterIndex)
                return dbCharacterInfo;
            findIndex++;
        }

        return null;
    }

    //---------------------------------------------------------------------------
    private CharacterData ConvertDbCharacterInfoToCharacterData(DbCharacterInfo dbCharacterInfo)
    {
        if (dbCharacterInfo == null)
        {
            // A null record falls back to the data registered by the object with id
            // default_character.
            CharacterData predefinedDefaultCharacterData = FindDefaultPredefinedCharacterData();
            // 예를 들어서 현재 캐릭터가/만약 연이어 계속 LOCAL_CHARACTER 로 등장하는 컷신이라면
            // 값 복사 형태로 Duplicate 를 하고
            // 변경된 값은 json 에 write back 을 하지 않아야 한다.
            return predefinedDefaultCharacterData.Duplicate();
        }

        CharacterData characterData = new CharacterData(dbCharacterInfo) as CharacterData;

        return characterData;
    }

    //---------------------------------------------------------------------------
    private CharacterData FindDefaultPredefinedCharacterData()
    {
        CinemaDialog currentCinemaDialog = FindCinemaDialog();
        CinemaAction_CharacterData defaultCharacter = currentCinemaDialog.FindCinemaSpawnedObjectComponent<CinemaAction_CharacterData>(PredefinedDefaultCharacter);
        // Returns null until that component's RegisterCharacterData has run.
        return defaultCharacter.RegisteredCharacterData;
    }

    //---------------------------------------------------------------------------
    private CharacterData FindStoryCharacter(int characterIndex)
    {
        CinemaDialog cinemaDialog = FindCinemaDialog();
        // The dialog's object name is used as the story key for the status lookup.
        string storyName = cinemaDialog.name;
        StoryManager storyManager = StoryManager.GetStoryManager();
        StoryManager.StoryStatusData storyStatusData = storyManager.FindStoryStatus(storyName);

        // Falls back when the story has no status, is not cleared on the client, or has too few
        // characters. With two recorded characters, index 2 falls back because 2 <= 2.
        if (storyStatusData == null || storyStatusData.StoryIsClearedOnClient == false || storyStatusData.StoryCharacters.Count <= characterIndex)
        {
            // there is no character in winner's list. Return predefined character.
            return LocalCharacterData;
        }

        StoryManager.StoryCharacterData storyCharacterData = storyStatusData.StoryCharacters[characterIndex];
        string characterInfoName = Rules.GetRules().characters_ids.FindCharacterInfoName(storyCharacterData.ChracterId);

        // Builds a fresh instance on each call. Star level and weapon come from the story record,
        // levels are fixed at 1, and there is no socket or ultra tree. GuiScale follows
        // LocalCharacterData.
        CharacterData characterData = new CharacterData()
        {
            CharacterInfoName = characterInfoName,
            StarLevel = storyCharacterData.StarLevel,
            CharacterLevel = 1,
            MainSkillLevel = 1,
            SocketSkillTreeName = string.Empty,
            SocketSkillLevel = 0,
            UltraSkillTreeNameId = string.Empty,
            WeaponName = storyCharacterData.Weapon,
            GuiScale = LocalCharacterData.GuiScale,
        };

        return characterData;
    }



}
