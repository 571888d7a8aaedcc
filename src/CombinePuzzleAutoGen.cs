/*
 * Models block generation and skill firing by counting blocks per character rather than placing
 * them. Characters are registered with AddPuzzleSkillTree. InitializeBlockDeck then builds a
 * shuffled deck holding one entry per point of generation chance, and it must run before any
 * update because drawing indexes into that deck. On each UpdatePuzzleAi tick a countdown may
 * expire, and a deck draw then credits one block to that character's BlockStatus. After that,
 * socket attack points are spent, and the first character whose blocks meet its random chain goal
 * fires its normal skill at that chain length. Firing feeds attack points to that character's
 * socket skill and to the creature's socket skill.
 */
using System.Collections.Generic;
using UnityEngine;
using System;



public class CombinePuzzleAutoGen
{
    #region NESTED_CLASS

    /// <summary>
    /// Tuning values copied from the settings prefab. Every field is a value type, so Duplicate's
    /// memberwise copy is complete, and InitializeBlockDeck can overwrite StartingPuzzleBlockCount
    /// without touching the prefab's instance.
    /// </summary>
    [Serializable]
    public class AutoGenSetting
    {
        public int MainBlockGenerationChance = 10;                      // 시퀀스의 주인의 블록 생성 확률
        public int SubBlockGenerationChance = 5;                        // 시퀀스의 하인의 블록 생성 확률
        public int StartingPuzzleBlockCount = 5;                        // 시작시, 이 개수만큼 블럭이 생성 될 때까지는 속도가 매우 빨라진다.
        public float BlockGenerationIntervalTime = 1.5f;                // 블럭이 생성되는 간격
        public float StartingBlockGenerationIntervalTime = 0.2f;        // 처음 블럭이 생성되는 간격

        public AutoGenSetting Duplicate()
        {
            return (AutoGenSetting)this.MemberwiseClone();
        }
    }
    

    /// <summary>
    /// Per-character block counter paired with a target chain length. Blocks accumulate until the
    /// count reaches the goal; the goal's worth is then removed and a new goal is drawn.
    /// </summary>
    public class BlockStatus
    {
        public int GoalChainCount;                                  // 몇개의 블록을 모아야 하는 목표인지?
        public int CombinedBlockCount;                              // 몇개의 블록이 쌓였는가?


        public void SetUpNewGoal(CombinePuzzleAutoGenSetting.ChainCharacterBlockGoal chainCharacterBlockGoal)
        {
            // The default goal is 1 to 3, because the int overload of Random.Range excludes its
            // maximum. It stays in force when there is no goal table or when the draw exceeds the
            // table's total probability.
            GoalChainCount = UnityEngine.Random.Range(1, 4);

            if (chainCharacterBlockGoal != null)
            {
                // Walks the cumulative distribution. With probabilities [0.5, 0.3, 0.2] and a draw
                // of 0.7, the running total first reaches 0.7 at index 1 (0.8), so the goal
                // becomes 2 blocks.
                float random = UnityEngine.Random.Range(0f, 1f);
                float totalProbability = 0.0f;
                for (int index = 0; index < chainCharacterBlockGoal.ChainBlockProbabilities.Count; ++index)
                {
                    totalProbability += chainCharacterBlockGoal.ChainBlockProbabilities[index];
                    if (random <= totalProbability)
                    {
                        GoalChainCount = index + 1;
                        break;
                    }
                }
            }
            
        }

        public void AddNewBlock(CombinePuzzleAutoGen.AutoGenSetting setting)
        {
            CombinedBlockCount++;
        }

        public int PopChainedBlockCount(CombinePuzzleAutoGenSetting.ChainCharacterBlockGoal chainCharacterBlockGoal)
        {
            // GoalChainCount is 0 only before the first goal; SetUpNewGoal always yields at least
            // 1 afterwards.
            if (GoalChainCount == 0)
            {
                SetUpNewGoal(chainCharacterBlockGoal);
            }

            // Fires at most one goal per call even if enough blocks for several have built up.
            // Example: goal 3 with 4 blocks returns 3, leaves 1, and draws a new goal.
            if (GoalChainCount <= CombinedBlockCount)
            {
                CombinedBlockCount -= GoalChainCount;
                int chainCount = GoalChainCount;
                SetUpNewGoal(chainCharacterBlockGoal);

                return chainCount;
            }

            return 0;
        }
    }

    /// <summary>
    /// One registered character: its skill trees, deck weight and block counter.
    /// </summary>
    public class BlockPrefabData
    {
        public int BlockIndexId;                                                    // 블록 인덱스

        public Character OwnerCharacter;
        public CharacterInfo CharacterInfoPrefab;
        public bool CharacterIsDead;
        public UInt64 CharacterId;

        public SkillTree NormalSkillTreePrefab;
        public SkillTree SpecialSkillTreePrefab;

        public int GenerationChance;                                                // 블록 생성 확률

        public BlockStatus BlockStatus = new BlockStatus();
    }

    #endregion


    #region PROTECTED_VARIABLE

    /// <summary>
    /// Holds defaults until InitConfig replaces it with the prefab's copy.
    /// </summary>
    private AutoGenSetting Setting = new AutoGenSetting();

    private bool PausedGeneratingBlock;                         // 블럭 생성을 멈추는가?
    private bool PausedBreakingBlock;                           // 블럭 스킬의 발동을 멈추는가?

    /// <summary>
    /// Queue of interval modifiers; only the front entry applies, and each generated block uses up
    /// one of its count.
    /// </summary>
    private List<CombinePuzzleBlockPipe.TimeBlocks> TimeBlocksList = new List<CombinePuzzleBlockPipe.TimeBlocks>();
    private List<BlockPrefabData> BlockPrefabDataList = new List<BlockPrefabData>();                // 캐리터 정보 리스트

    private int DeckCounter;                                    // 덱에 몇번 돌았는지 카운트
    /// <summary>
    /// Character list positions, each repeated GenerationChance times; DeckCounter is the next
    /// position to draw.
    /// </summary>
    public List<int> RandomDeck = new List<int>();              // 균등하게 결과를 조정해 줄 때 사용하는 덱

	/// <summary>
	/// Counts down in seconds to the next block; starting at 0 makes the first update generate at
	/// once.
	/// </summary>
	private float BlockGenerationTime;                          // 블록 생성한 시각
    /// <summary>
    /// Counts only deck-drawn blocks, so GenerateDirectPuzzleBlock does not shorten the fast
    /// starting phase.
    /// </summary>
    private int GeneratedNormalBlockCount;                      // 생성된 일반 블록의 숫자

    private CombinePuzzleAutoGenSetting CombinePuzzleAutoGenSettingPrefab;
    private float TestingTime;                                  // 시험의 경과시간

	#endregion


	public CombinePuzzleAutoGen()
	{


	}

    #region INITIALIZE_BLOCK
    
    /**
     * 
     * 자동 생성 셋업 정보를 불러온다
     * 
     */
    private void InitConfig()
	{
        ManualFactory manualFactory = ManualFactory.GetFactory();
        CombinePuzzleAutoGenSettingPrefab = manualFactory.FindPrefabComponent<CombinePuzzleAutoGenSetting>("CombinePuzzleAutoGenSetting");
        // PopPuzzleBlock reads CombinePuzzleAutoGenSettingPrefab, so skill updates need this
        // lookup to have succeeded.
        if (CombinePuzzleAutoGenSettingPrefab == null) return;
        Setting = CombinePuzzleAutoGenSettingPrefab.Setting.Duplicate();        
	}    

    /// <summary>
    /// Builds the deck only from characters registered so far, so call it after every
    /// AddPuzzleSkillTree. leaderBlockIndex is a list position, not a character id. Example: with
    /// chances 10 and 5, three characters and leader 0, the deck holds ten 0s, five 1s and five 2s.
    /// </summary>
    public void InitializeBlockDeck(int leaderBlockIndex, int startingBlockCount)
    {
        InitConfig();

        // Overrides the starting count on the copy made by InitConfig just above.
        Setting.StartingPuzzleBlockCount = startingBlockCount;

        RandomDeck.Clear();
        for (int index = 0; index < BlockPrefabDataList.Count; ++index)
        {
            if (index == leaderBlockIndex)
            {
                BlockPrefabDataList[index].GenerationChance = Setting.MainBlockGenerationChance;
            }
            else
            {
                BlockPrefabDataList[index].GenerationChance = Setting.SubBlockGenerationChance;
            }
        }


        for (int i = 0; i < BlockPrefabDataList.Count; ++i)
        {
            for (int j = 0; j < BlockPrefabDataList[i].GenerationChance; ++j)
            {
                RandomDeck.Add(i);
            }
        }

        RandomUtil.ShuffleSeats(RandomDeck);
        // Drawing restarts at the front of the freshly shuffled deck.
        DeckCounter = 0;
    }
    
    #endregion


    #region INITIALIZE_SKILL    

    /// <summary>
    /// Registers a character as a block source only if its normal skill tree resolves; a missing
    /// special tree is allowed. GenerationChance stays 0 until InitializeBlockDeck or
    /// SetLeaderCharacter sets it.
    /// </summary>
    public void AddPuzzleSkillTree(Character character, UInt64 characterId, CharacterInfo.SkillTreeData normalSkillTreeData, CharacterInfo.SkillTreeData specialSkillTreeData)
    {
        SkillTree normalSkillTreePrefab = null;
        SkillTree specialSkillTreePrefab = null;        

        if (normalSkillTreeData != null) normalSkillTreePrefab = normalSkillTreeData.FindSkillTree();
        if (specialSkillTreeData != null) specialSkillTreePrefab = specialSkillTreeData.FindSkillTree();

        if (normalSkillTreePrefab == null) return;

        BlockPrefabData blockPrefabData = new BlockPrefabData();        
        // Equals the entry's position in BlockPrefabDataList, which is what the deck stores.
        blockPrefabData.BlockIndexId = BlockPrefabDataList.Count;
        blockPrefabData.OwnerCharacter = character;
        blockPrefabData.CharacterInfoPrefab = character.CharacterGameData.PrefabCharacterInfo;
        blockPrefabData.CharacterIsDead = false;
        blockPrefabData.CharacterId = characterId;
        blockPrefabData.NormalSkillTreePrefab = normalSkillTreePrefab;
        blockPrefabData.SpecialSkillTreePrefab = specialSkillTreePrefab;
        BlockPrefabDataList.Add(blockPrefabData);
    }

    #endregion


    #region UPDATE_PUZZLE

    /*
     * 
     * 인덱스를 얻는다
     */
    private int GenerateDeckIndexId()
    {
        // Draws without replacement and needs a non-empty deck. After the last entry the deck is
        // reshuffled, so each full pass yields every character exactly GenerationChance times.
        int deckCharacterIndexId = RandomDeck[DeckCounter];
        DeckCounter++;
        if (RandomDeck.Count <= DeckCounter)
        {            
            RandomUtil.ShuffleSeats(RandomDeck);
            DeckCounter = 0;
        }

        return deckCharacterIndexId;
    }


	/**
     * 
     * 퍼즐 블럭 생성
     * 
     */
	private void GeneratePuzzleBlock()
	{
        int deckCharacterIndexId = GenerateDeckIndexId();

        BlockPrefabData characterInfoData = BlockPrefabDataList[deckCharacterIndexId];
        characterInfoData.BlockStatus.AddNewBlock(Setting);
        GeneratedNormalBlockCount++;
    }

    /*
     * 특정 맴버인 경우, 직접 생성한다
     */ 
    public void GenerateDirectPuzzleBlock(UInt64 characterId, int blockCount)
    {
        // find
        BlockPrefabData characterInfoData = BlockPrefabDataList.Find(x => x.CharacterId == characterId);
        // Unknown ids are ignored. Added blocks bypass the deck and the timer and do not advance
        // GeneratedNormalBlockCount.
        if (characterInfoData == null)
            return;

        // setting
        for (int i = 0; i < blockCount; ++i)
        {
            characterInfoData.BlockStatus.AddNewBlock(Setting);
        }
    }

    /*
     * 긴 경과 시간을 0.1초 단위로 나누어 갱신한다
     */ 
    public void ForceUpdatePuzzleBlockPipeOnce(float longDeltaTime)
    {
        // Advances generation only, never skill firing, in 0.1 s steps while time <=
        // longDeltaTime. Example: 0.25 runs steps at 0, 0.1 and 0.2, so three steps; 0 still runs
        // one.
        float randomDeltaTime = 0.1f;

        float time = 0;
        while (time <= longDeltaTime)
        {
            UpdatePuzzleBlockPipe(randomDeltaTime);
            time += randomDeltaTime;
        }
    }

	/**
     * 
     * 퍼즐 파이프 갱신
     * 
     */
	public void UpdatePuzzleBlockPipe(float deltaTime)
	{
        // Pausing also freezes the countdown, so the remaining time carries over when unpaused.
        if (PausedGeneratingBlock) return;
        if (BlockPrefabDataList.Count == 0) return;

        BlockGenerationTime -= deltaTime;
        // At most one block per call, even when deltaTime spans several intervals. The timer is
        // reset rather than added to, so any overshoot is dropped.
        if (BlockGenerationTime <= 0.0f)
        {
            GeneratePuzzleBlock();
            // Example with StartingPuzzleBlockCount 5: blocks 1 to 4 are followed by the short
            // interval, and block 5 onward by the normal one.
            if (GeneratedNormalBlockCount < Setting.StartingPuzzleBlockCount)
            {
                BlockGenerationTime = Setting.StartingBlockGenerationIntervalTime;
            }
            else
            {
                BlockGenerationTime = Setting.BlockGenerationIntervalTime;
            }

            // The front entry scales the interval for its block count; factor 0.5 turns the
            // default 1.5 s into 0.75 s. When its count runs out, the next entry takes over.
            if (TimeBlocksList.Count != 0)
            {
                CombinePuzzleBlockPipe.TimeBlocks timeBlocks = TimeBlocksList[0];
                BlockGenerationTime *= timeBlocks.TimeFactor;

                timeBlocks.BlockCount--;
                if (timeBlocks.BlockCount <= 0) TimeBlocksList.RemoveAt(0);
            }        
        }
	}

    public void SetLeaderCharacter(UInt64 leaderCharacterId)
    {
        // find
        BlockPrefabData characterInfoData = BlockPrefabDataList.Find(x => x.CharacterId == leaderCharacterId);
        if (characterInfoData == null) return;
        // Skips the rebuild if this character already has the main chance, which also happens
        // whenever main and sub chances are equal. A rebuild resets DeckCounter, discarding the
        // rest of the current pass.
        if (characterInfoData.GenerationChance == Setting.MainBlockGenerationChance) return;

        RandomDeck.Clear();
        for (int index = 0; index < BlockPrefabDataList.Count; ++index)
        {
            if (BlockPrefabDataList[index].CharacterId == leaderCharacterId)
            {
                BlockPrefabDataList[index].GenerationChance = Setting.MainBlockGenerationChance;
            }
            else
            {
                BlockPrefabDataList[index].GenerationChance = Setting.SubBlockGenerationChance;
            }
        }


        for (int i = 0; i < BlockPrefabDataList.Count; ++i)
        {
            for (int j = 0; j < BlockPrefabDataList[i].GenerationChance; ++j)
            {
                RandomDeck.Add(i);
            }
        }

        RandomUtil.ShuffleSeats(RandomDeck);
        DeckCounter = 0;
    }



    /// <summary>
    /// Scans in registration order and fires at most one chain per call, so earlier characters win
    /// when several are ready. The out values stay -1 and 0 when none is ready.
    /// </summary>
    private BlockPrefabData PopPuzzleBlock(out int blockIndexId, out int chainCount)
    {
        blockIndexId = -1;
        chainCount = 0;
        for (int index = 0; index < BlockPrefabDataList.Count; ++index)
        {
            // A null goal, meaning no entry for this type, makes SetUpNewGoal fall back to a
            // uniform 1 to 3.
            CombinePuzzleAutoGenSetting.ChainCharacterBlockGoal chainCharacterBlockGoal = CombinePuzzleAutoGenSettingPrefab.FindChainCharacterBlockGoal(BlockPrefabDataList[index].CharacterInfoPrefab.ChainCharacterType);
            chainCount = BlockPrefabDataList[index].BlockStatus.PopChainedBlockCount(chainCharacterBlockGoal);
            if (chainCount == 0) continue;

            blockIndexId = index;

            return BlockPrefabDataList[index];
        }

        return null;
    }

    /*
     * 
     * 퍼즐 블럭을 생성하는 것을 멈춘다
     * 
     */
    public void PauseGeneratingBlock(bool pause)
    {
        PausedGeneratingBlock = pause;
    }

    /*
     * 
     * 블럭을 생성하는가?
     * 
     */
    private bool GetPausedGeneratingBlock()
    {
        return PausedGeneratingBlock;
    }

    /*
     * 
     * 블럭을 부수는 것을 멈춘다
     * 
     */
    public void PauseBreakingBlock(bool pause)
    {
        PausedBreakingBlock = pause;
    }

    /*
     * 
     * 블럭을 부수는가?
     * 
     */
    private bool GetPausedBreakingBlock()
    {
        return PausedBreakingBlock;
    }


    /*
     * 
     * 블럭을 멈춘다
     * 
     */
    public void PausePuzzle(bool pause)
    {
        // Sets both flags together; the separate setters let generation and firing pause
        // independently.
        PausedGeneratingBlock = pause;
        PausedBreakingBlock = pause;
    }

    /*
     * 
     * 퍼즐 스킬 발동을 Update한다.
     * 
     */
    private void UpdatePuzzleSkillUsing(Player player)
    {
        // Only firing stops here; UpdatePuzzleAi still runs generation, so blocks keep
        // accumulating while breaking is paused.
        if (PausedBreakingBlock) return;

        // Each character's socket skill spends one point per tick. Points granted below in this
        // same call are spent on the next tick at the earliest.
        for (int index = 0; index < BlockPrefabDataList.Count; ++index)
        {
            Character character = BlockPrefabDataList[index].OwnerCharacter;
            if (character == null) continue;
                        
            Character.CharacterOwnedSkill socketSkill = character.FindCharacterOnwedSkill(SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET);
            if(socketSkill != null)
            {
                if(socketSkill.HasAttackablePoint()) // 있다면 부딪쳐서 사라진다
                {
                    socketSkill.UseAttackPoint();
                    character.AddPuzzleSkill(socketSkill.SkillTreeDataPrefab.SkillTreeName, 1); // attacked point를 올리는 스킬
                }
            }
        }

        // Creature 소켓 스킬을 강제 사용
        Character.CharacterOwnedSkill uniqueSocketSkill = FindCreatureSocketSkill(player);            
        // The creature's socket skill is run on the creature itself, only when the creature is
        // found in the troop.
        if (uniqueSocketSkill != null && uniqueSocketSkill.HasAttackablePoint())
        {
            Character creature = FindCreature(player);
            if (creature != null)
            {
				creature.ForceRunSkillManualy(uniqueSocketSkill.SkillTreeDataPrefab.SkillTreeName, 1);
                uniqueSocketSkill.UseAttackPoint();
            }
        }

        int blockIndexId;
        int chainCount;
        BlockPrefabData characterInfoPrefab = PopPuzzleBlock(out blockIndexId, out chainCount);
        
        if (characterInfoPrefab == null) return;

        if (characterInfoPrefab.OwnerCharacter == null) return;        

        Character character2 = characterInfoPrefab.OwnerCharacter;     
        character2.AddPuzzleSkill(characterInfoPrefab.NormalSkillTreePrefab.name, chainCount);

		CDebug.Log("time:" + TestingTime + ", main skill:" + characterInfoPrefab.NormalSkillTreePrefab.name + ", chain:" + chainCount);

		// The chain length selects the owned skill entry whose ChainSkillInfoPrefab decides the
		// attack points granted below.
		Character.CharacterOwnedSkill chainCharacterMainSkill = character2.FindCharacterOnwedSkill(characterInfoPrefab.NormalSkillTreePrefab.name, chainCount);
        Character.CharacterOwnedSkill chainCharacterSocketSkill = character2.FindCharacterOnwedSkill(SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET);

        if(chainCharacterSocketSkill != null)
        {
            // Points go to the firing character's own socket skill; the creature's socket skill
            // gets its share separately.
            chainCharacterSocketSkill.AddAttackPoint(chainCharacterMainSkill.ChainSkillInfoPrefab.GenSocketAttackPoint);
			CDebug.Log("time:" + TestingTime  + ", add socket skill ap:" + chainCharacterSocketSkill.SkillPrefab.name +", " + chainCharacterMainSkill.ChainSkillInfoPrefab.GenSocketAttackPoint);
            
        }

        if(uniqueSocketSkill != null)
        {
            uniqueSocketSkill.AddAttackPoint(chainCharacterMainSkill.ChainSkillInfoPrefab.GenCreatureAttackPoint);
			CDebug.Log("time:" + TestingTime + ", add creature skill ap:" + uniqueSocketSkill.SkillPrefab.name + ", " + chainCharacterMainSkill.ChainSkillInfoPrefab.GenCreatureAttackPoint);
        }
    }

    public void UpdatePuzzleAi(float deltaTime, Player player)
    {
        // TestingTime only labels log lines.
        TestingTime += deltaTime;

        // Generation runs before firing, so a block added in this tick can complete a chain in the
        // same tick.
        UpdatePuzzleBlockPipe(deltaTime);
        UpdatePuzzleSkillUsing(player);
    }

    #endregion


    #region FIND_CHARACTER_SKILL_SOCKET

    /*
     * 크리쳐를 찾는다
     */
    private Character FindCreature(Player player)
    {
        // Maps the creature in battle, through its database character id, to the troop's
        // Character. Returns null if there is none or it is not in the troop.
        DbCharacterInfo dbInfo = player.FindBattleInCreature();
        if (dbInfo == null) return null;
        return player.PlayerTroop.FindCharacter(dbInfo.character_id);
    }

    /*
     * 크리쳐의 소켓 스킬을 찾는다
     */
    private Character.CharacterOwnedSkill FindCreatureSocketSkill(Player player)
    {
        Character character = FindCreature(player);
        if (character == null) return null;

        Character.CharacterOwnedSkill uniqueSocketSkill = character.FindCharacterOnwedSkill(SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET);

        return uniqueSocketSkill;
    }

    #endregion

    #region TIME_BLOCKS
    // 시간 블록을 추가한다.
    public void AddTimeBlocks(int timeBlockCount, float timeFactor)
    {
        // Non-positive counts are ignored. New entries queue behind existing ones, so a new factor
        // applies only after earlier entries are used up.
        if (timeBlockCount <= 0) return;

        CombinePuzzleBlockPipe.TimeBlocks timeBlocks = new CombinePuzzleBlockPipe.TimeBlocks();
        timeBlocks.BlockCount = timeBlockCount;
        timeBlocks.TimeFactor = timeFactor;
        TimeBlocksList.Add(timeBlocks);
    }

    #endregion


}
