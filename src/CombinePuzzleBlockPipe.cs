/*
 * Runs a queue of puzzle block containers. Blocks spawn on a timer from a shuffled, weighted deck
 * and slide from the pipe's last slot to the first empty one. Once everything ahead has arrived, a
 * block merges into an equal left neighbour, and it is removed when tapped. PuzzleBlockContainers
 * is the shared ordered queue, and a container's index in it is also its slot index into
 * BlockPositions, so every insert, removal and shift must keep the two in step. Call
 * InitializePuzzleBlockPipe, then AddPuzzleSkillTree for each character, then InitializeBlockDeck
 * (which also builds the container pool), then UpdatePuzzleBlockPipe every frame. Taps go through
 * RaycastBlockContainer and then BreakPuzzleBlockContainer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CombinePuzzleBlockPipe : MonoBehaviour
{
    /// <summary>
    /// Passed unchanged to the pool's MakeContainerPool when InitializeBlockDeck builds it.
    /// </summary>
    public CombinePuzzleBlockContainer.BLOCK_CONTAINER_TYPE BlockContainerType = CombinePuzzleBlockContainer.BLOCK_CONTAINER_TYPE.BLOCK_CONTAINER_COUNT;
    public GameObject PuzzleBlockContainerPrefab;
    /// <summary>
    /// The default prefabs are fallbacks for AddPuzzleSkillTree when a skill tree prefab has no
    /// NormalPuzzleBlock or SpecialPuzzleBlock child.
    /// </summary>
    public GameObject DefaultNormalPuzzleBlockPrefab;
    public GameObject DefaultNormalPuzzleBlockDimmedPrefab;
    public GameObject DefaultSpecialPuzzleBlockPrefab;
    public GameObject DefaultSpecialPuzzleBlockDimmedPrefab;

    /// <summary>
    /// While fewer deck-drawn normal blocks than this have been generated,
    /// UpdatePuzzleBlockGeneration waits StartingBlockGenerationIntervalTime instead of
    /// BlockGenerationIntervalTime.
    /// </summary>
    public int StartingPuzzleBlockCount = 5;                // 초기 생성될 퍼즐 블록 수
    public float NewBlockScrollTime = 0.25f;                // 새로운 블록이 생성될 때 파이프의 전체 길이를 이동하는데 걸리는 시간
    public float BrokenBlockScrollTime = 0.1f;              // 게임 유저에 의해 폭파될 때 뒤쪽에 있는 블록들이 밀릴 때 걸리는 시간
    /// <summary>
    /// Floor for both scroll speed helpers: a 100-unit move over 0.25 s gives 400, which is raised
    /// to 1000, so short moves do not crawl.
    /// </summary>
    public float BlockScrollMinSpeed = 1000f;               // 파이프에서 블록의 최소 이동 속도
    /// <summary>
    /// InitializePuzzleBlockPipe reads exactly this many slot positions, the pool is sized to it,
    /// and IsFullBlocks compares the queue length against it.
    /// </summary>
    public int FullPipeBlockCount = 8;                      // 파이프의 전체에 줄을 설 수 있는 블록의 수
    public float BlockGenerationIntervalTime = 1.5f;        // 주기에 따라 새로운 블록을 생성하도록 만들기 위해 사용
    public float StartingBlockGenerationIntervalTime = 0.2f;// 초기 생성하는 주기
    public int SpecialBlockCount = 3;                       // 특수 블록이 생성되는 횟수

    /// <summary>
    /// Each entry's position in this list equals its BlockIndexId, and that same number indexes
    /// BlockColors and is what RandomDeck stores.
    /// </summary>
    public List<BlockPrefabData> BlockPrefabDataList = new List<BlockPrefabData>();
    // 퍼즐 블록
    public Vector3 BlockButtonSize = Vector3.zero; // 블록의 크기
    /// <summary>
    /// Index 0 is the head of the queue, where merging and tapping start; the last slot is where
    /// new containers are placed before they move.
    /// </summary>
    private List<Vector3> BlockPositions = new List<Vector3>();  // 블록 위치 - 파이프의 하단에서 상단으로 n개의 위치를 가진다.
    private List<float> BlockScrollTimes = new List<float>();
    /// <summary>
    /// Indexed by BlockIndexId, so it needs at least as many entries as BlockPrefabDataList has
    /// characters.
    /// </summary>
    public List<Color> BlockColors = new List<Color>();         // 블록 색상
    public Color DimmedBlockColor = Color.gray;                 // 도달하지 못한 블록의 출력 색상
    public Color DimmedNumberColor = Color.gray;                // 도달하지 못한 추가 공격력 텍스트의 출력 색상

    // 퍼즐 블록 출력 관리
    public int MainBlockGenerationChance = 10;
    /// <summary>
    /// Both chances are entry counts in RandomDeck, not percentages: a leader plus two others gives
    /// 10 + 5 + 5 = 20 entries, so half of each deck pass draws the leader.
    /// </summary>
    public int SubBlockGenerationChance = 5;
    /// <summary>
    /// Consumed in order through DeckCounter and reshuffled once every entry has been drawn, so
    /// each character appears exactly GenerationChance times per pass.
    /// </summary>
    public List<int> RandomDeck = new List<int>(); // 퍼즐 블록 컨테이너 인덱스
    private List<CombinePuzzleBlockContainer> PuzzleBlockContainers = new List<CombinePuzzleBlockContainer>(); // 출력되는 퍼즐 블록의 리스트
    public SoundClipObject BlockReachedSound;
    public SoundClipObject BlockBreakSound;

    /// <summary>
    /// Read position into RandomDeck; GenerateDeckIndexId keeps it below RandomDeck.Count.
    /// </summary>
    private int DeckCounter;
    /// <summary>
    /// Countdown to the next generation; it starts at 0, so the first update after initialisation
    /// generates at once.
    /// </summary>
    private float BlockGenerationTime;
    private int BlockGenerationUniqueId = 0;
    private UnityEngine.Camera GuiCamera;
    /// <summary>
    /// Counts only deck-drawn normal blocks, not special blocks or GenerateDirectPuzzleBlock
    /// blocks, and ends the fast starting phase.
    /// </summary>
    private int GeneratedNormalBlockCount = 0;
    /// <summary>
    /// When true, UpdatePuzzleBlockGeneration returns early and the countdown freezes; movement and
    /// merging still run.
    /// </summary>
    private bool PausedGeneratingBlock;
    private bool PausedBreakingBlock;
    /// <summary>
    /// Null until InitializeBlockDeck runs; GeneratePuzzleBlockContainer and every removal path go
    /// through it.
    /// </summary>
    private CombinePuzzleBlockContainerPool PuzzleBlockContainerPool;

    // 타임블록 관련 코드
    public void AddTimeBlocks( int timeBlockCount, float timeFactor)
    {
        // Queues a run of timeBlockCount generations whose intervals are multiplied by timeFactor;
        // UpdatePuzzleBlockGeneration uses runs first-in first-out. Counts of zero or less are
        // ignored.
        if(timeBlockCount <= 0)
        {
            return;
        }
        TimeBlocks block = new TimeBlocks();
        block.BlockCount = timeBlockCount;
        block.TimeFactor = timeFactor;
        TimeBlocksList.Add(block);
    }

    /// <summary>
    /// Only the head entry is applied; InitializePuzzleBlockPipe clears it.
    /// </summary>
    private List<TimeBlocks> TimeBlocksList = new List<TimeBlocks>();

    /// <summary>
    /// A class rather than a struct, so decrementing BlockCount on the reference taken from the
    /// list updates the queued entry in place.
    /// </summary>
    public class TimeBlocks
    {
        public int BlockCount;
        public float TimeFactor;
    }

    /// <summary>
    /// The out overload of RaycastBlockContainer sets every field on both the hit and the miss
    /// path.
    /// </summary>
    public struct BlockCollsionResult
    {
        public bool Collided;
        public CombinePuzzleBlockContainer BlockContainer;
        public int ContainerIndex;
        public BlockPrefabData BlockData;
    }

    private enum CONTINUOUS_BLOCK_CHECK_TYPE
    {
        CHECK_TYPE,
        CHECK_CHAINED,
        CHECK_REACHED,
    }

    /// <summary>
    /// Per-character block setup; GenerationChance is overwritten every time the deck is rebuilt.
    /// </summary>
    [System.Serializable]
    public class BlockPrefabData
    {
        public int BlockIndexId;
        public Character OwnerCharacter;
        /// <summary>
        /// Cached alive state that UpdateCharacterState compares against, so effects rerun only
        /// when the state changes.
        /// </summary>
        public bool CharacterIsDead;
        public UInt64 CharacterId;
        public SkillTree NormalSkillTreePrefab;
        public SkillTree SpecialSkillTreePrefab;
        public GameObject NormalBlockPrefab;
        public GameObject SpecialBlockPrefab;
        public int GenerationChance;
    }

    // 블록 초기화
    public void InitializePuzzleBlockPipe()
    {
        // Slots come from children named BlockPositions/Block0 upward; if one is missing, the
        // method returns at once and leaves the countdown, time blocks and camera as they were.
        BlockPositions.Clear();
        for (int i = 0; i < FullPipeBlockCount; ++i)
        {
            Transform trBlock = this.transform.Find("BlockPositions/Block" + i);
            if (trBlock == null)
            {
                return;
            }
            BlockPositions.Add(trBlock.position);
        }
        BlockGenerationTime = 0.0f;
        TimeBlocksList.Clear();

        // RaycastBlockContainer returns -1 while this is null.
        GuiCamera = SceneSystem.GetSystemObject<Camera>("GuiCamera");
    }

    public void ClearSkillTrees()
    {
        // After clearing, the next AddPuzzleSkillTree starts BlockIndexId again at 0.
        BlockPrefabDataList.Clear();
    }

    /// <summary>
    /// A character is registered only if its normal skill tree resolves and a normal block prefab
    /// exists, either its own child or the default; otherwise nothing is added. The special tree
    /// and block are optional and may stay null.
    /// </summary>
    public void AddPuzzleSkillTree(Character character, UInt64 characterId, CharacterInfo.SkillTreeData normalSkillTreeData, CharacterInfo.SkillTreeData specialSkillTreeData)
    {
        // normal skill
        SkillTree skillPrefab = null;
        SkillTree specialSkillTreePrefab = null;

        if (normalSkillTreeData != null)
        {
            skillPrefab = normalSkillTreeData.FindSkillTree();
        }

        if (skillPrefab == null)
        {
            return;
        }

        Transform trBlock = skillPrefab.transform.Find("NormalPuzzleBlock");
        if (trBlock == null && DefaultNormalPuzzleBlockPrefab != null)
        {
            trBlock = DefaultNormalPuzzleBlockPrefab.transform;
        }
        if (trBlock == null)
        {
            return;
        }

        GameObject specialPrefab = null;
        if (specialSkillTreeData != null)
        {
            specialSkillTreePrefab = specialSkillTreeData.FindSkillTree();

            Transform specialBlock = specialSkillTreePrefab.transform.Find("SpecialPuzzleBlock");
            if (specialBlock == null && DefaultSpecialPuzzleBlockPrefab != null)
            {
                specialBlock = DefaultSpecialPuzzleBlockPrefab.transform;
            }
            if (specialBlock != null)
            {
                specialPrefab = specialBlock.gameObject;
            }
        }

        // oder skill
        {
            BlockPrefabData prefabData = new BlockPrefabData();
            // Taken before Add, so it equals the entry's list index, which later lookups rely on.
            prefabData.BlockIndexId = BlockPrefabDataList.Count;
            prefabData.OwnerCharacter = character;
            prefabData.CharacterIsDead = false;
            prefabData.CharacterId = characterId;
            prefabData.NormalSkillTreePrefab = skillPrefab;
            prefabData.SpecialSkillTreePrefab = specialSkillTreePrefab;
            prefabData.NormalBlockPrefab = trBlock.gameObject;
            prefabData.SpecialBlockPrefab = specialPrefab;

            BlockPrefabDataList.Add(prefabData);
        }
    }

    /// <summary>
    /// The merge cap equals the number of registered characters: with 3 characters, one container
    /// holds at most 3 blocks.
    /// </summary>
    private int GetMaxChainedBlockCount()
    {
        int iBlockCount = BlockPrefabDataList.Count;
        return iBlockCount;
    }

    /// <summary>
    /// Derived from the time to cover the move: 2000 units over 0.25 s gives 8000.
    /// </summary>
    private float ComputeNewBlockScrollSpeed(float distance)
    {
        float speed = distance / NewBlockScrollTime;
        return Mathf.Max(BlockScrollMinSpeed, speed);
    }

    private float ComputeBrokenBlockScrollSpeed(float distance)
    {
        float speed = distance / BrokenBlockScrollTime;
        return Mathf.Max(BlockScrollMinSpeed, speed);
    }

    private Vector3 GetFixedBlockPosition(int blockIndex)
    {
        return BlockPositions[blockIndex];
    }

    /// <summary>
    /// Full once the queue has as many containers as there are slots.
    /// </summary>
    private bool IsFullBlocks()
    {
        if (FullPipeBlockCount <= GetBlankBlockIndex())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Containers fill slots from 0 without gaps, so the queue length is the first empty slot.
    /// </summary>
    private int GetBlankBlockIndex()
    {
        return PuzzleBlockContainers.Count;
    }

    // 블록 생성 
    CombinePuzzleBlockContainer GeneratePuzzleBlockContainer(bool characterIsDead, int blockIndexId, bool blockIsSpecial)
    {
        // Read before the new container is appended, so it names the slot the container will
        // occupy.
        int blankBlockIndex = GetBlankBlockIndex();

        CombinePuzzleBlockContainer blockContainer = PuzzleBlockContainerPool.GenerateContainer(blockIndexId, blockIsSpecial);

        // 블록 시작위치 구하기 
        blockContainer.transform.position = BlockPositions[BlockPositions.Count - 1];

        blockContainer.SetBlockIndexId(blockIndexId);
        blockContainer.SetBlockIsSpecial(blockIsSpecial);
        // The colour comes from BlockColors at the character's index.
        blockContainer.SetBlockColor(BlockColors[blockIndexId], DimmedBlockColor, DimmedNumberColor);
        blockContainer.AddBlock();

        // 이동위치 구하기 
        blankBlockIndex = Mathf.Min(blankBlockIndex, FullPipeBlockCount - 1);

        // 시작위치가 판단되지 않으면 시작점의 고정좌표 시작 
        Vector3 startPosition = GetFixedBlockPosition(FullPipeBlockCount - 1);
        // The move starts one button width left of the spawn slot and ends at the empty slot,
        // capped at the last slot; e.g. spawn x 800, width 100, target x 200 gives start 700,
        // distance 500 and speed 500 / 0.25 = 2000.
        Vector3 movePosition = GetFixedBlockPosition(blankBlockIndex);

        startPosition.x -= BlockButtonSize.x;
        float distance = Mathf.Abs(movePosition.x - startPosition.x);

        // Only the x distance feeds the speed.
        blockContainer.MoveToPosition(startPosition, movePosition, ComputeNewBlockScrollSpeed(distance));

        // Appended only after the target slot was taken from the old length.
        PuzzleBlockContainers.Add(blockContainer);

        // 캐릭터에게 블록 상태 알림 
        blockContainer.RunChainedEffect(1, characterIsDead);
        PrintCurrentContainerState();

        return blockContainer;
    }

    void GenerateSpecialBlock(int blockIndexId)
    {
        // Does nothing when the character has no special tree or special block prefab.
        if (BlockPrefabDataList[blockIndexId].SpecialSkillTreePrefab == null || BlockPrefabDataList[blockIndexId].SpecialBlockPrefab == null)
        {
            return;
        }

        CombinePuzzleBlockContainer blockContainer = GeneratePuzzleBlockContainer(BlockPrefabDataList[blockIndexId].CharacterIsDead, blockIndexId, true);
    }

    void GenerateNormalBlock(int blockIndexId)
    {
        GeneratePuzzleBlockContainer(BlockPrefabDataList[blockIndexId].CharacterIsDead, blockIndexId, false);
    }

    public void InitializeBlockDeck( int leaderBlockIndex )
    {
        // Creates a new pool GameObject on every call, sized to FullPipeBlockCount and built from
        // the current BlockPrefabDataList, so characters must be registered first.
        AddCombinePuzzleBlockContainerPool();

        // 리더를 제외한 콜라보 캐릭터의 블록 확률을 항상 균일하게 적용해야함.

        RandomDeck.Clear();
        // The leader index gets the main chance and every other index the sub chance; an
        // out-of-range leader index gives all the sub chance.
        for (int i = 0; i < BlockPrefabDataList.Count; ++i)
        {
            if ( i == leaderBlockIndex )
            {
                BlockPrefabDataList[i].GenerationChance = MainBlockGenerationChance;
            }
            else
            {
                BlockPrefabDataList[i].GenerationChance = SubBlockGenerationChance;
            }
        }

        // With two characters and leader 0, the deck is ten 0s then five 1s (15 entries) before
        // the shuffle.
        for (int i = 0; i < BlockPrefabDataList.Count; ++i)
        {
            for (int j = 0; j < BlockPrefabDataList[i].GenerationChance; j++)
            {
                RandomDeck.Add(i);
            }
        }

        RandomUtil.ShuffleSeats(RandomDeck);
        // Drawing restarts at the head of the newly shuffled deck.
        DeckCounter = 0;
    }

    public void SetLeaderCharacter( ulong leaderCharacterId )
    {
        // Returns early when the found character already holds the main chance, leaving the deck
        // and counter untouched.
        BlockPrefabData prefabData = BlockPrefabDataList.Find(x => x.CharacterId == leaderCharacterId);
        if (prefabData.GenerationChance == MainBlockGenerationChance)
        {
            return;
        }

        // 리더 캐릭터를 제외하고 균일도를 맞추어야한다.
        RandomDeck.Clear();
        // Same rebuild as InitializeBlockDeck, but keyed by CharacterId; the pool is not rebuilt.
        for (int i = 0; i < BlockPrefabDataList.Count; ++i)
        {
            if (BlockPrefabDataList[i].CharacterId == leaderCharacterId)
            {
                BlockPrefabDataList[i].GenerationChance = MainBlockGenerationChance;
            }
            else
            {
                BlockPrefabDataList[i].GenerationChance = SubBlockGenerationChance;
            }
        }

        for (int i = 0; i < BlockPrefabDataList.Count; ++i)
        {
            for (int j = 0; j < BlockPrefabDataList[i].GenerationChance; j++)
            {
                RandomDeck.Add(i);
            }
        }

        RandomUtil.ShuffleSeats(RandomDeck);
        DeckCounter = 0;
    }

    int GenerateDeckIndexId()
    {
        // Returns the current entry and then advances; reaching the end reshuffles and resets the
        // counter. An empty deck makes the list indexer throw ArgumentOutOfRangeException.
        int deckIndex = RandomDeck[DeckCounter];
        DeckCounter++;

        if (RandomDeck.Count <= DeckCounter)
        {
            RandomUtil.ShuffleSeats(RandomDeck);
            DeckCounter = 0;
        }
        return deckIndex;
    }

    int PredictDeckIndexId()
    {
        // Peeks at the next draw without advancing DeckCounter.
        int deckIndex = RandomDeck[DeckCounter];
        return deckIndex;
    }

    void GeneratePuzzleBlock()
    {
        if (IsFullBlocks())
        {
            return;
        }

        // 로직변경 : 수집 가능한 기술이 눈앞에 있는 경우 선수집
        for (int i = 0; i < BlockPrefabDataList.Count; ++i)
        {
            // The first character in list order whose special skill has an attack point spends it
            // and gets a special block instead of a deck draw; the counters do not move.
            if (CheckAndClearCharacterFullAttackPoint(i))
            {
                GenerateSpecialBlock(i);
                return;
            }
        }

        // 블록 생성
        int blockIndex = GenerateDeckIndexId();
        GenerateNormalBlock(blockIndex);
        // Only deck-drawn normal blocks count toward the starting phase.
        ++GeneratedNormalBlockCount;
    }

    public void GenerateDirectPuzzleBlock(ulong characterId, int blockCount)
    {
        // Adds up to blockCount normal blocks for that character and stops early when the pipe
        // fills; it draws nothing from the deck and changes no counter.
        BlockPrefabData prefabData = BlockPrefabDataList.Find(x => x.CharacterId == characterId);
        if (prefabData == null)
        {
            return;
        }

        for (int i = 0; i < blockCount; ++i)
        {
            if (IsFullBlocks())
            {
                break;
            }
            GenerateNormalBlock(prefabData.BlockIndexId);
        }
    }

    public int RaycastBlockContainer(Vector2 screenPoint)
    {
        // Scans from the head and stops at the first null or unarrived container, so only the
        // settled prefix can be hit; each container takes one slot, so startIndex tracks i.
        int containerIndex = -1;
        if (GuiCamera == null)
        {
            return containerIndex;
        }

        int startIndex = 0;
        for (int i = 0; i < PuzzleBlockContainers.Count; ++i)
        {
            if (PuzzleBlockContainers[i] == null)
            {
                break;
            }

            if (PuzzleBlockContainers[i].IsBlockReached() == false)
            {
                break;
            }

            int chainedCount = 1;
            bool collided = CheckButtonCollision(screenPoint, startIndex, chainedCount);
            if (collided)
            {
                containerIndex = i;
                break;
            }

            startIndex += chainedCount;
        }

        return containerIndex;
    }

    public bool RaycastBlockContainer(Vector2 screenPoint, out BlockCollsionResult collisionResult)
    {
        // Reuses the index overload and fills every result field on both outcomes.
        collisionResult.ContainerIndex = RaycastBlockContainer(screenPoint);
        if (collisionResult.ContainerIndex == -1)
        {
            collisionResult.Collided = false;
            collisionResult.BlockContainer = null;
            collisionResult.BlockData = null;
            return false;
        }

        collisionResult.Collided = true;
        collisionResult.BlockContainer = PuzzleBlockContainers[collisionResult.ContainerIndex];
        // The character data is looked up through the container's BlockIndexId.
        collisionResult.BlockData = BlockPrefabDataList[collisionResult.BlockContainer.GetBlockIndexId()];
        return true;
    }

    // (public) 블록을 파괴한다.
    public void BreakPuzzleBlockContainer(int containerIndex)
    {
        // A normal container credits as many attack points as it holds blocks to its character's
        // normal skill; a special container credits nothing.
        CombinePuzzleBlockContainer blockContainer = PuzzleBlockContainers[containerIndex];

        if (blockContainer.IsBlockSpecial() == false)
        {
            // 기력 펀쳐 추가
            int puzzleBlockCount = blockContainer.GetPuzzleBlockCount();
            AddSpritPoint(blockContainer.GetBlockIndexId(), puzzleBlockCount);
        }

        // 폭파 진행
        BreakBlockContainers(containerIndex);
       
        // The break sound plays after removal, on every break.
        SoundManager soundManager = SoundManager.GetSoundManager();
        soundManager.PlayPuzzleBlockSound(BlockBreakSound);
    }

    void BreakBlockContainers(int breakContainerIndex)
    {
        // Followers are shifted while the broken container is still in the list, so FindBlockIndex
        // gives their current slots; only then is the container removed, exploded and returned to
        // the pool.
        CombinePuzzleBlockContainer blockContainer = PuzzleBlockContainers[breakContainerIndex];

        // 파괴된 컨테이너 이후의 컨테이너의 위치가 변경
        int shiftingBlockCount = 1;
        ShiftingBlockContainers(breakContainerIndex + 1, shiftingBlockCount);

        PuzzleBlockContainers.RemoveAt(breakContainerIndex);

        blockContainer.RunExplosionEffect();
        PuzzleBlockContainerPool.DestoryContainer(blockContainer);
    }

    void ShiftingBlockContainers(int shiftingContainerIndex, int shiftingBlockCount)
    {
        // 파괴된 블럭의 다음에 있는 블럭들의 재배치
        for (int i = shiftingContainerIndex; i < PuzzleBlockContainers.Count; ++i)
        {
            // Moves each container from index shiftingContainerIndex onward back by
            // shiftingBlockCount slots.
            if (PuzzleBlockContainers[i] == null)
            {
                continue;
            }

            // 이전 위치
            int currBlockIndex = FindBlockIndex(PuzzleBlockContainers[i]);
            // A container in slot 4 shifted by 1 targets slot 3.
            int nextBlockIndex = currBlockIndex - shiftingBlockCount;
            Vector3 currPosition = GetFixedBlockPosition(currBlockIndex);
            Vector3 movePosition = GetFixedBlockPosition(nextBlockIndex);

            float distance = (currPosition - movePosition).magnitude;
            float speed = ComputeBrokenBlockScrollSpeed(distance);

            // A container at rest is marked unreached and restarted from its slot, so it cannot
            // merge until it arrives again; a moving one is retargeted in flight.
            if (PuzzleBlockContainers[i].IsBlockReached())
            {
                PuzzleBlockContainers[i].SetBlockReached(false);
                PuzzleBlockContainers[i].MoveToPosition(currPosition, movePosition, speed);
            }
            else
            {
                PuzzleBlockContainers[i].RetargetPosition(movePosition, speed);
            }
        }

    }

    /// <summary>
    /// Editor-only outline of the button size at the pipe's origin.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(this.transform.position, BlockButtonSize);
    }

    /// <summary>
    /// Spans the start and end slots, padded by half a button on x and y; e.g. slot (300, 50) with
    /// size 100×80 gives x 250..350 and y 10..90.
    /// </summary>
    Bounds ComputeBlockButtonRect(int startBlockIndex, int chainedBlockCount)
    {
        int endBlockIndex = (startBlockIndex + chainedBlockCount - 1);

        float halfButtonWidth = BlockButtonSize.x * 0.5f;
        float halfButtonHeight = BlockButtonSize.y * 0.5f;

        Vector3 startBlockPos = BlockPositions[startBlockIndex];
        Vector3 endBlockPos = BlockPositions[endBlockIndex];

        Vector3 min = Vector3.Min(startBlockPos, endBlockPos);
        Vector3 max = Vector3.Max(startBlockPos, endBlockPos);

        min.x -= halfButtonWidth;
        min.y -= halfButtonHeight;

        max.x += halfButtonWidth;
        max.y += halfButtonHeight;

        Bounds buttonRect = new Bounds();
        buttonRect.SetMinMax(min, max);
        return buttonRect;
    }

    bool CheckButtonCollision(Vector2 eventPosition, int startBlockIndex, int chainCount)
    {
        {
            int totalChainedCount = 1;
            Bounds buttonRect = ComputeBlockButtonRect(startBlockIndex, totalChainedCount);
            Vector3 screenPoint = new Vector3(eventPosition.x, eventPosition.y, 0.0f);

            // A ray from the GUI camera through the screen point is tested against the box, so the
            // camera must be set.
            Ray ray = GuiCamera.ScreenPointToRay(screenPoint);
            bool collided = buttonRect.IntersectRay(ray);
            return collided;
        }
    }

    void AddCombinePuzzleBlockContainerPool()
    {
        // One pooled container per slot.
        int poolCount = FullPipeBlockCount;
        GameObject poolObject = new GameObject("PuzzleBlockContainerPool");

        PuzzleBlockContainerPool = poolObject.AddComponent<CombinePuzzleBlockContainerPool>();
        PuzzleBlockContainerPool.MakeContainerPool(poolCount, PuzzleBlockContainerPrefab, BlockPrefabDataList, BlockContainerType);
    }    

    /// <summary>
    /// Looks the pipe up under the UI name PuzzleBlockPipe.
    /// </summary>
    public static CombinePuzzleBlockPipe StaticFindComponent()
    {
        return UiBoxes.FindUiComponent<CombinePuzzleBlockPipe>("PuzzleBlockPipe");
    }

    public void PauseGeneratingBlock(bool pause)
    {
        PausedGeneratingBlock = pause;
    }

    public bool GetPausedGeneratingBlock()
    {
        return PausedGeneratingBlock;
    }

    public void PauseBreakingBlock(bool pause)
    {
        PausedBreakingBlock = pause;
    }

    public bool GetPausedBreakingBlock()
    {
        return PausedBreakingBlock;
    }

    /// <summary>
    /// Sets both pause flags together.
    /// </summary>
    public void PausePuzzle(bool pause)
    {
        PausedGeneratingBlock = pause;
        PausedBreakingBlock = pause;
    }

    // (private) 블록의 생성 주기를 설정한다.
    private void UpdatePuzzleBlockGeneration(float deltaTime)
    {
        if (PausedGeneratingBlock)
        {
            return;
        }

        if (BlockPrefabDataList.Count == 0)
        {
            return;
        }

        // The countdown only runs while not paused and with at least one character registered.
        BlockGenerationTime -= deltaTime;
        if (BlockGenerationTime <= 0.0f)
        {
            GeneratePuzzleBlock();

            // With StartingPuzzleBlockCount 5, the sixth generation onward waits 1.5 s instead of
            // 0.2 s.
            if (GeneratedNormalBlockCount < StartingPuzzleBlockCount)
            {
                BlockGenerationTime = StartingBlockGenerationIntervalTime;
            }
            else
            {
                BlockGenerationTime = BlockGenerationIntervalTime;
            }

            // The head run scales the new interval (1.5 × 0.5 = 0.75) and loses one count per
            // generation, even when the pipe was full and no block appeared.
            if (TimeBlocksList.Count != 0)
            {
                TimeBlocks block = TimeBlocksList[0];
                BlockGenerationTime = BlockGenerationTime * block.TimeFactor;
                block.BlockCount--;
                if (block.BlockCount <= 0)
                {
                    TimeBlocksList.RemoveAt(0);
                }
            }
        }
    }

    /// <summary>
    /// True only for two arrived, non-special containers of the same character.
    /// </summary>
    private bool IsEqualReachedNormalBlock(CombinePuzzleBlockContainer a, CombinePuzzleBlockContainer b)
    {
        if (a.IsBlockSpecial() || b.IsBlockSpecial())
        {
            return false;
        }

        if (a.IsBlockReached() == false || b.IsBlockReached() == false)
        {
            return false;
        }

        return (a.GetBlockIndexId() == b.GetBlockIndexId());
    }

    private int FindBlockIndex(CombinePuzzleBlockContainer blockContainer)
    {
        for (int i = 0; i < PuzzleBlockContainers.Count; ++i)
        {
            if (PuzzleBlockContainers[i] == blockContainer)
            {
                return i;
            }
        }
        return -1;
    }

    private void PrintCurrentContainerState()
    {
        string strResult = string.Empty;
        for (int i = 0; i < PuzzleBlockContainers.Count; ++i)
        {
            CombinePuzzleBlockContainer container = PuzzleBlockContainers[i];
            strResult += "[container " + i + ":" + container.GetCurrentState() + "], ";
        }
    }

    /// <summary>
    /// Merges only into the neighbour at index − 1, returned in outRightContainer. leftMergingCount
    /// is how many blocks move there, capped so the neighbour never exceeds the character count;
    /// e.g. cap 3 with 2 and 2 gives 4, capped to 3, so 1 moves, and a neighbour already at the cap
    /// gives 0 and false.
    /// </summary>
    private bool CheckBlockContainerMerge(CombinePuzzleBlockContainer blockContainer,  out CombinePuzzleBlockContainer outRightContainer, out int leftMergingCount)
    {
        outRightContainer = null;
        leftMergingCount = 0;

        // (성자)병합판정이 일치함에도 Merge하지 않고 블록이 사라지는 문제 해결하기
        int currentBlockContainerIndex = PuzzleBlockContainers.FindIndex(x => x == blockContainer);

        // 왼쪽에 블록이 없는 경우
        if (currentBlockContainerIndex == 0)
        {
            return false;
        }

        // 같은 종류의 블록이고, 왼쪽의 블록과 타일이 같은 경우
        CombinePuzzleBlockContainer leftBlockContainer = PuzzleBlockContainers[currentBlockContainerIndex - 1];
        if (IsEqualReachedNormalBlock(blockContainer, leftBlockContainer))
        {
            int maxChainedCount = GetMaxChainedBlockCount();
            int blockContainerBlockCount = blockContainer.GetPuzzleBlockCount();
            int leftBlockContainerBlockCount = leftBlockContainer.GetPuzzleBlockCount();
            int totalBlockCount =(blockContainerBlockCount + leftBlockContainerBlockCount);
            if (maxChainedCount < totalBlockCount)
            {
                totalBlockCount = maxChainedCount;
            }
            leftMergingCount = (totalBlockCount - leftBlockContainerBlockCount);
            if (0 < leftMergingCount)
            {
                outRightContainer = leftBlockContainer;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks only indices below containerCount, so index 0 always passes.
    /// </summary>
    private bool AreAllContainersReachedFromHead(int containerCount)
    {
        for (int i = 0; (i < PuzzleBlockContainers.Count && i < containerCount); ++i)
        {
            if (PuzzleBlockContainers[i].IsBlockReached() == false)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Every container is advanced each frame, but arrival and merging are handled only for a
    /// container whose predecessors have all arrived, so merges settle from the head backward.
    /// </summary>
    private void UpdatePuzzleBlockMovement(float deltaTime)
    {
        bool noticeBlockReavched = false;
        for (int i = 0; i < PuzzleBlockContainers.Count; ++i)
        {
            if (PuzzleBlockContainers[i] == null)
            {
                continue;
            }

            // Reaching 하지 않은 블록이 있으면, 이후의 블록은 Status update 만 수행
            bool reached = false;
            PuzzleBlockContainers[i].UpdateMovement(deltaTime, out reached);
            if (reached == false)
            {
                continue;
            }

            if (AreAllContainersReachedFromHead(i) == false)
            {
                continue;
            }

            noticeBlockReavched = true;

            // 모든 container가 도착했다면 merging 조사
            // merge는 왼쪽 방향에서만 됨
            CombinePuzzleBlockContainer reachedContainer = PuzzleBlockContainers[i];
            // Arrival is marked here rather than on the moving frame, so a container behind an
            // unarrived one stays unreached.
            reachedContainer.SetBlockReached(true);

            CombinePuzzleBlockContainer rightContainer = null;
            int leftMergingCount = 0;
            bool canMerge = CheckBlockContainerMerge(reachedContainer, out rightContainer, out leftMergingCount);
            if (canMerge == false)
            {
                continue;
            }

            bool characterIsDead = BlockPrefabDataList[rightContainer.GetBlockIndexId()].CharacterIsDead;
            // The effect count is the neighbour's total after the merge.
            rightContainer.RunChainedEffect(leftMergingCount + rightContainer.GetPuzzleBlockCount(), characterIsDead);

            // 병합이 완료되면 place holder를 하나 더 추가하고, container 정리
            reachedContainer.PopHeadBlocks(leftMergingCount);
            
            // The blocks leave the arriving container and join the neighbour in the same step, so
            // the total block count is unchanged.
            rightContainer.AddMergingBlocks(leftMergingCount);

            // container가 모두 소진되었는지 확인
            if (reachedContainer.GetPuzzleBlockCount() == 0)
            {
                // 다음 container 왼쪽에 position holder를 삽입
                int currentContainerIndex = i;
                // An emptied container frees its slot: followers are shifted one slot before it is
                // pooled and removed.
                if ((currentContainerIndex + 1 < PuzzleBlockContainers.Count))
                {
                    ShiftingBlockContainers(currentContainerIndex + 1, 1);
                }

                PuzzleBlockContainerPool.DestoryContainer(PuzzleBlockContainers[currentContainerIndex]);
                PuzzleBlockContainers.RemoveAt(currentContainerIndex);
            }
            else
            {
                bool characterIsDead2 = BlockPrefabDataList[reachedContainer.GetBlockIndexId()].CharacterIsDead;
                reachedContainer.RunChainedEffect(reachedContainer.GetPuzzleBlockCount(), characterIsDead2);
            }

            PrintCurrentContainerState();
        }

        // The arrival sound plays at most once per frame, however many containers arrived.
        if (noticeBlockReavched)
        {
            SoundManager soundManager = SoundManager.GetSoundManager();
            soundManager.PlayPuzzleBlockSound(BlockReachedSound);
        }
    }

    // (public) 시스템에 따라 퍼즐 블록 파이프를 갱신한다.
    public void UpdatePuzzleBlockPipe(float deltaTime)
    {
        // Generation runs before movement, so a block spawned this frame also gets its first
        // movement update now.
        this.UpdatePuzzleBlockGeneration(deltaTime);
        this.UpdatePuzzleBlockMovement(deltaTime);
        this.UpdateCharacterState();
    }

    private void UpdateCharacterState()
    {
        // A missing owner counts as dead; a newly dead character's containers get the dead effect.
        foreach (BlockPrefabData prefabData in BlockPrefabDataList)
        {
            bool characterIsDead = (prefabData.OwnerCharacter == null) ||
                                   ((prefabData.OwnerCharacter != null) && prefabData.OwnerCharacter.GetAliveState() == CHARACTER_ALIVE_STATE.DEAD);
            if (characterIsDead != prefabData.CharacterIsDead)
            {
                prefabData.CharacterIsDead = characterIsDead;
                if (characterIsDead)
                {
                    // container의 모든 블록에 effect를 적용시킨다.
                    foreach (CombinePuzzleBlockContainer blockContainer in PuzzleBlockContainers)
                    {
                        if (blockContainer.GetBlockIndexId() != prefabData.BlockIndexId)
                        {
                            continue;
                        }
                        blockContainer.RunChainedEffect(blockContainer.GetPuzzleBlockCount(), true);
                    }
                }
                else
                {
                    foreach (CombinePuzzleBlockContainer blockContainer in PuzzleBlockContainers)
                    {
                        blockContainer.RunChainedEffect(blockContainer.GetPuzzleBlockCount(), false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when the living owner's special skill has an attack point, and spends that
    /// point, so a true result must lead to a special block.
    /// </summary>
    bool CheckAndClearCharacterFullAttackPoint( int blockIndexId )
    {
        if (BlockPrefabDataList[blockIndexId].OwnerCharacter == null)
        {
            return false;
        }

        if (BlockPrefabDataList[blockIndexId].OwnerCharacter.IsDead())
        {
            return false;
        }

        if (BlockPrefabDataList[blockIndexId].CharacterIsDead)
        {
            return false;
        }

        if (BlockPrefabDataList[blockIndexId].SpecialSkillTreePrefab == null)
        {
            return false;
        }

        Character.CharacterOwnedSkill specialSkill = BlockPrefabDataList[blockIndexId].OwnerCharacter.FindCharacterOnwedSkill(BlockPrefabDataList[blockIndexId].SpecialSkillTreePrefab.name, 1);
        if (specialSkill == null)
        {
            return false;
        }

        if (specialSkill.HasAttackablePoint() == false)
        {
            return false;
        }

        specialSkill.UseAttackPoint();
        return true;
    }

    /// <summary>
    /// Credits chainCount points to the skill named after the character's normal skill tree; it is
    /// skipped without an owner or normal tree.
    /// </summary>
    void AddSpritPoint( int blockIndexId, int chainCount )
    {
        if (BlockPrefabDataList[blockIndexId].OwnerCharacter == null || BlockPrefabDataList[blockIndexId].NormalSkillTreePrefab == null)
        {
            return;
        }

        BlockPrefabDataList[blockIndexId].OwnerCharacter.AddAttackPoint(BlockPrefabDataList[blockIndexId].NormalSkillTreePrefab.name, chainCount);
    }
}
