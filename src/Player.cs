/*
 * Represents one match participant: its id, owning team, troop of spawned characters, user data
 * and per-battle results. Character lookups are forwarded to the user data, while the troop maps
 * character ids to live characters. The id range decides user versus computer, and the master user
 * ids decide whether the player is remote. The player can also build an automatic puzzle driver
 * and choose a living leader when the current one falls.
 */
using System;
using System.Collections.Generic;

public class Player
{
    /// <summary>
    /// Per-battle results; Clear resets scores, rank and flags but leaves the two
    /// ServerOpenedResult fields as they are.
    /// </summary>
    public class PlayerBattleData
    {
        public float KilledRatio;
        public int RuntimeScore;
        public int SentRuntimeScore;
        public bool IsWon;
        public int RankedIndex;
        public int Scored;
        public ServerOpenedResult DroppedResult;
        public ServerOpenedResult RewardedResult;
        public bool IsExpItemUsed;

        public PlayerBattleData()
        {
        }

        public void Clear()
        {
            KilledRatio = 0;
            RuntimeScore = 0;
            SentRuntimeScore = 0;

            IsWon = false;
            RankedIndex = 0;
            Scored = 0;

            IsExpItemUsed = false;
        }

        /// <summary>
        /// The battle score is simply the runtime score, widened to float.
        /// </summary>
        public float ComputeBattleScore()
        {
            return RuntimeScore;
        }
    }

    public UInt64 PlayerId;
    public UInt64 MasterUserId;
    public int PlayerEntryId;
    public PlayTeam OwnerTeam;
    public Troop PlayerTroop;
    public DbCharacterInfo PlayingLeader;
    public bool PlayerIsReadyToPlay;

    public CombinePuzzleAutoGen AutoUserPuzzle;

    public UserData ClientUserData = new UserData();
    public PlayerBattleData BattleData = new PlayerBattleData();

    /// <summary>
    /// The troop is created with a back reference to this player, so it exists from construction
    /// on.
    /// </summary>
    public Player(PlayTeam playTeam)
    {
		OwnerTeam  = playTeam;
        PlayerTroop = new Troop(this);
    }
    
    public UInt64 GetPlayerId()
    {
        return PlayerId;
    }

	/// <summary>
	/// Ids below COMPUTER_PLAYER_ID_BASE are users, the same test as PlayerIdDefine.IsUserPlayer,
	/// so an unset id of 0 also counts as a user.
	/// </summary>
	public bool IsUser()
	{
		if (PlayerId < PlayerIdDefine.COMPUTER_PLAYER_ID_BASE)
		{
			return true;
		}

		return false;
	}

    /// <summary>
    /// PlayerId is taken from the user data and overrides the id given when the player was created.
    /// </summary>
    public void SetUserData(UserData userData)
    {
        ClientUserData = userData;
        PlayerId = userData.GetUserId();
    }
    
    public int GetTeamId()
    {
        return OwnerTeam.TeamId;
    }

	public void SetMasterUserId(UInt64 masterUserId)
	{
		MasterUserId = masterUserId;
	}

	public void SetPlayerEntryId(int playerEntryIdOnRoom)
	{
		PlayerEntryId = playerEntryIdOnRoom;
	}
    
    public DbCharacterInfo FindCharacter(UInt64 characterId)
    {
        return ClientUserData.FindCharacter(characterId);
    }

    public DbCharacterInfo FindCurrentGameBattleInLeader()
    {
        return ClientUserData.FindCurrentGameBattleInLeader();
    }

    public List<DbCharacterInfo> FindCurrentGameBattleInCharacters()
    {
        return ClientUserData.FindCurrentGameBattleInCharacters();
    }

    public DbCharacterInfo FindBattleInCreature()
    {
        return ClientUserData.FindBattleInCreature();
    }
    
    public DbCharacterInfo FindUserRepresentCharacter()
    {
        return ClientUserData.FindUserRepresentCharacter();
    }
    
    /// <summary>
    /// A player is remote only when a game master is set, the player has a master user id, and that
    /// id differs from the local user's; a zero in either id means local.
    /// </summary>
    public bool IsRemotePlayer()
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();

        if (playerManager.GameMasterUserId == 0)
        {
            return false;
        }

        if (MasterUserId == 0)
        {
            return false;
        }

        if (MasterUserId == GameInfo.GetMyUserId())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Creates a fresh puzzle driver and registers each battle character that has a main skill
    /// tree, together with its troop character and its socket tree (null when none is found). Only
    /// after all skill trees are added does it set up the block deck, from the battle's initial
    /// leader index and the level's starting block count.
    /// </summary>
    public void SetAsAutoUserPuzzleBlockPipeSkillTree(string battleId)
    {
        AutoUserPuzzle = new CombinePuzzleAutoGen();

        List<DbCharacterInfo> charactersInfo = FindCurrentGameBattleInCharacters();

        foreach (var characterInfo in charactersInfo)
        {
            if (characterInfo == null)
            {
                continue;
            }

            var mainSkillTreeGroup = characterInfo.PrefabCharacterInfo.SkillTreeList.Find(x => x.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN);
            var socketSkillTreeGroup = characterInfo.PrefabCharacterInfo.SkillTreeList.Find(x => x.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET);

            if (mainSkillTreeGroup == null)
            {
                continue;
            }

            Character character = PlayerTroop.FindCharacter(characterInfo.character_id);

            AutoUserPuzzle.AddPuzzleSkillTree(character, characterInfo.character_id, mainSkillTreeGroup, socketSkillTreeGroup);
        }
        
        int initialLeaderIndex = ClientUserData.DbBattleCharacters.GetLeaderIndex(battleId);

        LevelDesign.BattleData levelDesignBattleData = AttackOnLevels.FindBattleData(battleId);
        int startingBlockCount = levelDesignBattleData.OnStartingBlockCount;
        AutoUserPuzzle.InitializeBlockDeck(initialLeaderIndex, startingBlockCount);
    }

    public void SetReadyToPlay(bool ready)
    {
        PlayerIsReadyToPlay = ready;
    }

    public void SetPlayingLeader(DbCharacterInfo playingLeader)
    {
        PlayingLeader = playingLeader;
    }

    /// <summary>
    /// Keeps the current leader while it is alive in the troop. Otherwise it scans the battle
    /// characters from the initial leader index with wrap-around (a start of 2 out of 4 checks 2,
    /// 3, 0, 1) and returns the first one alive in the troop. It returns null when none is alive or
    /// the list is empty, and it does not store the result, so callers set it through
    /// SetPlayingLeader.
    /// </summary>
    public DbCharacterInfo ComputeNewPlayingLeader()
    {
        if (PlayerTroop == null)
        {
            return null;
        }

        if (PlayingLeader != null)
        {
            Character playingLeader = PlayerTroop.FindCharacter(PlayingLeader.character_id);

            if (playingLeader != null && false == playingLeader.IsDead())
            {
                return PlayingLeader;
            }
        }

        int initialLeaderIndex = ClientUserData.DbBattleCharacters.GetLeaderIndex(GameInfo.GetCurrentGameId().BattleId);

        List<DbCharacterInfo> currentBattleCharactersInfo = FindCurrentGameBattleInCharacters();

        for (int indexing = initialLeaderIndex; indexing < initialLeaderIndex + currentBattleCharactersInfo.Count; indexing++)
        {
            int realIndex = indexing % currentBattleCharactersInfo.Count;

            if (currentBattleCharactersInfo[realIndex] == null)
            {
                continue;
            }

            Character character = PlayerTroop.FindCharacter(currentBattleCharactersInfo[realIndex].character_id);

            if (character == null)
            {
                continue;
            }

            if (character.IsDead())
            {
                continue;
            }

            return currentBattleCharactersInfo[realIndex];
        }

        return null;
    }
}
