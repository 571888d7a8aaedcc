/*
 * Sets up one battle stage and then drives it every frame. It is a scene singleton that holds a
 * static reference to itself. StartGameStage builds the state context, pauses regen items, and
 * prepares the music, user controller, puzzle pipe, bottom collider and back-key routing. Only
 * after that does it start the context and flag multiplayer readiness. The battle box, cameras,
 * spells and collision layers have separate public init methods that StartGameStage does not call.
 * LateUpdate then ticks the potion cooldowns, the state context, the remaining-time countdown and
 * the combo window, while most game rules are passed on to the GameStateContext.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static LevelDesign;

public class GameStage : MonoBehaviour
{
    /// <summary>
    /// Inspector-editable battle id, chapter, difficulty and one-based stage number. ToGameId
    /// converts it into a GameInfo.GameId with a zero-based stage index.
    /// </summary>
    public TestStageGameId TestGameId = new TestStageGameId();

    /// <summary>
    /// Shared instance returned by GetGameStage. Awake overwrites it with each instance that wakes,
    /// and InitGameStageInstance searches the scene only while it is still null.
    /// </summary>
    private static GameStage GameStageObject;

    /// <summary>
    /// Stored and returned as is; only SetCurrentPart changes it.
    /// </summary>
    private int CurrentPart;
    private const float GameStartBackMusicFadeInTime = 3;
    /// <summary>
    /// Seconds passed to SetPlayStateFadeOut by FadeOutBackMusic, which fades to a volume of 0.
    /// </summary>
    private const float PartClearBackMusicFadeOutTime = 3;
    /// <summary>
    /// Threshold in seconds. Once RemainedPlayTime is 10 or less, UpdateWarningRemainedTime plays
    /// the warning animation a single time.
    /// </summary>
    private const float WarningRemainedTime = 10;
	/// <summary>
	/// Latch that keeps the short-time warning animation from replaying every frame. Only
	/// SetRemainedTimeIsWarning clears it.
	/// </summary>
	private bool RemainedTimeWarningIsSet;

    /// <summary>
    /// Gates both the potion cooldown ticking in LateUpdate and the RemainedPlayTime countdown. It
    /// starts true, so both run as soon as the game is started.
    /// </summary>
    private bool PlayingTimerIsOn = true;

    /// <summary>
    /// World-unit offset along x: RelocateBattleBox puts the box at the head character's x minus
    /// 500.
    /// </summary>
    public const float PartStartingDistance = 500;
    /// <summary>
    /// Margin added to each side of the battle box's bottom points when SetCameraFocusingBox sets
    /// the camera's x range.
    /// </summary>
    private float CameraSideSpaceToBattleBox = 10;

    /// <summary>
    /// Cached by InitUserController. It stays null when no "UserController" system object is
    /// registered.
    /// </summary>
    private UserController GameUserController;

    /// <summary>
    /// Found or created by InitStateContext. Several queries below return defaults when it is null.
    /// OnExitStageByUser, OnStageEventButton, GetPartCount and GetSpawner call it directly, so
    /// StartGameStage must have run first.
    /// </summary>
    private GameStateContext StateContext;

    /// <summary>
    /// Reused result buffer that RaycastBlockContainer fills through its out parameter in
    /// OnPuzzleButtonDown.
    /// </summary>
    private CombinePuzzleBlockPipe.BlockCollsionResult BlockCollsionResult = new CombinePuzzleBlockPipe.BlockCollsionResult();

    private float PlayTime;
    /// <summary>
    /// Counts down by Time.deltaTime each frame while the playing timer is on. Nothing here clamps
    /// it, so it can go below zero.
    /// </summary>
    private float RemainedPlayTime;
    private int PlayScore;

    public struct CharacterExperience
    {
        public string CharacterName;
        public int Experience;
    }

    /// <summary>
    /// Built by StartActivePotions and ticked in LateUpdate. GetDisplayedActivePotions hands out
    /// this same list, not a copy.
    /// </summary>
    private List<InGameActivePotion> DisplayedActivePotions = new List<InGameActivePotion>();

    /// <summary>
    /// Combo window in seconds: each counted hit resets ComboCountingTime to 3.
    /// </summary>
    private const float ComboDelayTime = 3;
    /// <summary>
    /// When less than 1.5 seconds of the combo window remain, the hurry animation plays once.
    /// </summary>
    private const float ComboWarningTime = 1.5f;

    /// <summary>
    /// Starts at 0 and becomes -1 after a window expires. The next counted hit then resets it to 0,
    /// calls InitComboCount(0) and increments. Example: three hits one second apart give 3, and
    /// three quiet seconds later the scoring animation plays and it becomes -1.
    /// </summary>
    private int ComboCount;
    /// <summary>
    /// Seconds left in the current combo window. It is only decremented while ComboCount is
    /// positive.
    /// </summary>
    private float ComboCountingTime;
    /// <summary>
    /// Latch so the hurry animation plays once per window; every counted hit clears it.
    /// </summary>
    private bool ComboWarning;

    private CombinePuzzleBlockPipe PuzzleBlockPipeComponent;


    /// <summary>
    /// Set by InitBattleBox. DetermineZone, the over-wall computations, both relocation methods and
    /// SetCameraFocusingBox dereference it, so InitBattleBox must have succeeded first.
    /// </summary>
    private BattleBox BattleBoxInstance;

    private BattlefieldSpells BattlefieldSpellsInstance;

    /// <summary>
    /// Set by StartGameStage. Until then LateUpdate returns immediately, so no timers, combos or
    /// state updates run.
    /// </summary>
    private bool GameIsStarted;

    private UserData UserDataOnEnter;

    /// <summary>
    /// Returns the static instance without searching, so it is null until some GameStage has run
    /// Awake or InitGameStageInstance has found one.
    /// </summary>
    public static GameStage GetGameStage()
    {
        return GameStageObject;
    }

    /// <summary>
    /// Lazy lookup for callers that run before Awake. It uses FindObjectOfType only while the
    /// static field is empty and returns null if the scene has no GameStage.
    /// </summary>
    public static GameStage InitGameStageInstance()
    {
        if (GameStageObject == null)
        {
            GameStage StageToFind = FindObjectOfType<GameStage>();
            GameStageObject = StageToFind;
        }

        return GameStageObject;
    }

    /// <summary>
    /// The most recently woken instance becomes the shared one, replacing any earlier value.
    /// </summary>
    void Awake()
    {
        GameStageObject = this;
    }


    /// <summary>
    /// The state context is initialized first, but StartContext runs only after the music, user
    /// controller, puzzle pipe, bottom collider and back-key routing are set up. The local user
    /// data snapshot and the multiplayer readiness flag come last, after the context has started.
    /// </summary>
    public void StartGameStage()
    {
        GameIsStarted = true;

        InitStateContext();
        PauseRegenItems();

        InitBackMusic();
        InitUserController();
        InitPuzzleBlockPipe();
        InitBottomCollider();

        InitAppExiter();

        // StateContext is null when there is no "GameStateContext" child and the factory could not
        // create one; the game then runs without state updates.
        if ( StateContext != null )
        {
            StateContext.StartContext();
        }

        SaveUserData();

        InitMultiplayGame();
    }

    public bool IsGameStarted()
    {
        return GameIsStarted;
    }

    /// <summary>
    /// Does nothing when GetMultiplayGame returns null; otherwise it marks the stage as initialized
    /// for the multiplayer game.
    /// </summary>
    public void InitMultiplayGame()
    {
        MultiplayGame multiplayGame = MultiplayGame.GetMultiplayGame();
        if ( multiplayGame != null )
        {
            multiplayGame.SetGameStageIsInitialized(true);
        }
    }

    /// <summary>
    /// Refreshes the potion, skill, function-button and game-info panels, then builds the active
    /// potions. StartActivePotions refreshes the potion panel again once its list is filled.
    /// </summary>
    public void StartGameUi()
    {
        StagePotionUi.StaticRefreshUi();
        StageSkillUis.StaticRefreshUi();
        StageFunctionButtonsUi.StaticRefreshUi();
        StageGameInfoUi.StaticRefreshUi();
        StartActivePotions();
    }

    /// <summary>
    /// Searches only the direct children of the stage and returns the first SlopedBackground found,
    /// or null if none has one.
    /// </summary>
    public SlopedBackground FindSlopedBackground()
    {
        foreach ( Transform child in transform )
        {
            SlopedBackground component = child.GetComponent<SlopedBackground>();
            if ( component == null )
            {
                continue;
            }

            return component;
        }

        return null;
    }

    /// <summary>
    /// Creates the "BottomCollider" prefab and renames the instance to match. Without a
    /// GameWorldPrefabFactory it returns without creating anything.
    /// </summary>
    void InitBottomCollider()
    {
        GameWorldPrefabFactory factory = GameWorldPrefabFactory.GetFactory();
        if ( factory == null )
        {
            return;
        }

        GameObject colliderInstance = factory.CreatePrefab("BottomCollider");


        colliderInstance.name = "BottomCollider";
    }

    /// <summary>
    /// Looks up the battle data for the current game's BattleId and clones the BattleBox prefab it
    /// names. It keeps a link from the clone back to its prefab, parents the clone under the stage,
    /// calls InitPlayerIds and registers the clone as the "BattleBox" system object. Missing battle
    /// data or a missing factory leave BattleBoxInstance unchanged.
    /// </summary>
    public void InitBattleBox()
    {
        BattleData battleData = AttackOnLevels.FindBattleData(GameInfo.GetCurrentGameId().BattleId);
        if ( battleData == null )
        {
            return;
        }

        GameWorldPrefabFactory factory = GameWorldPrefabFactory.GetFactory();
        if ( factory == null )
        {
            return;
        }

        BattleBox battleBoxPrefapComponent = factory.FindPrefabComponent<BattleBox>( battleData.BattleBoxNameId );

        GameObject battleBoxInstance = Instantiate( battleBoxPrefapComponent.gameObject );
        // Unity appends "(Clone)" to instantiated names, so the clone is renamed to the plain
        // name.
        battleBoxInstance.name = "BattleBox";

        BattleBox battleBoxComponent = battleBoxInstance.GetComponent<BattleBox>();
        battleBoxComponent.SetPrefabBattleBox( battleBoxPrefapComponent );


        // A "BattleBoxSlot" child takes the box through AttachKeepingLocal. Without that child the
        // box is parented straight to the stage through transform.parent.
        Transform battleBoxSlot = transform.Find( "BattleBoxSlot" );
        if ( battleBoxSlot != null )
        {
            battleBoxInstance.transform.AttachKeepingLocal(battleBoxSlot);
        }
        else
        {
            battleBoxInstance.transform.parent = transform;
        }

        BattleBoxInstance = battleBoxInstance.GetComponent<BattleBox>();
        BattleBoxInstance.InitPlayerIds();

        if ( BattleBoxInstance != null )
        {
            SceneSystem.AddSystemObject("BattleBox", battleBoxInstance);
        }
    }

    /// <summary>
    /// Reports the world position of "BattleBoxSlot/FixedBattleLocation". If that child path is
    /// absent it returns false, with fixedLocation left at Vector3.zero.
    /// </summary>
    public bool FindBattleBoxFixedBattleLocation(out Vector3 fixedLocation)
    {
        fixedLocation = Vector3.zero;

        Transform battleBoxFixedBattleLocation = transform.Find("BattleBoxSlot/FixedBattleLocation");
        if ( battleBoxFixedBattleLocation == null )
        {
            return false;
        }

        fixedLocation = battleBoxFixedBattleLocation.position;

        return true;
    }

    /// <summary>
    /// Caches the BattlefieldSpells component of the "BattlefieldSpells" child. Without that child
    /// the field keeps its previous value.
    /// </summary>
    public void InitBattlefieldSpells()
    {
        Transform battlefieldSpellsTrans = transform.Find("BattlefieldSpells");
        if ( battlefieldSpellsTrans == null )
        {
            return;
        }

        BattlefieldSpellsInstance = battlefieldSpellsTrans.gameObject.GetComponent<BattlefieldSpells>();
    }

    public BattlefieldSpells GetBattlefieldSpells()
    {
        return BattlefieldSpellsInstance;
    }

    /// <summary>
    /// Loads the "BattleMusic" prefab and sets its clip on the back music manager. The volume is
    /// forced to 0 before the fade-in so the track starts silent and rises to the prefab's fade
    /// settings. If the prefab is not found, no music is started.
    /// </summary>
    void InitBackMusic()
    {
        BackMusicManager backMusicManager = BackMusicManager.GetBackMusicManager();

        PrefabFactory prefabFactory = PrefabFactory.GetFactory();
        BackMusicObject backMusicObject = prefabFactory.FindPrefabComponent<BackMusicObject>("BattleMusic");
        if ( backMusicObject != null )
        {
            backMusicManager.SetBackMusicAudioClip(backMusicObject.AudioClipObject);
            backMusicManager.SetVolume(0);
            backMusicManager.SetPlayStateFadeIn( backMusicObject.FadeInTime, backMusicObject.FadeMinVolume );
            backMusicManager.PlayAudio();
        }
    }

    /// <summary>
    /// Registers the MainCamera- and GuiCamera-tagged objects as system objects, fitting each
    /// camera to the screen ratio. It also registers a "CameraDirector" child. Each step is skipped
    /// on its own when its object is not found.
    /// </summary>
    public void InitCameras()
    {
        GameObject mainCameraObject = GameObject.FindGameObjectWithTag("MainCamera");
        if ( mainCameraObject != null )
        {
            SceneSystem.AddSystemObject("MainCamera", mainCameraObject);

            Camera mainCameraComponent = mainCameraObject.GetComponent<Camera>();

            ScreenRatioCamera.FixCameraToScreenRatio( mainCameraComponent );
        }

        GameObject guiCameraObject = GameObject.FindGameObjectWithTag("GuiCamera");
        if ( guiCameraObject != null )
        {
            SceneSystem.AddSystemObject("GuiCamera", guiCameraObject);

            Camera guiCameraComponent = guiCameraObject.GetComponent<Camera>();

            ScreenRatioCamera.FixCameraToScreenRatio( guiCameraComponent );
        }

        Transform cameraDirector = transform.Find("CameraDirector");
        if ( cameraDirector != null )
        {
            SceneSystem.AddSystemObject("CameraDirector", cameraDirector.gameObject);
        }
    }

    /// <summary>
    /// Caches the registered UserController component, then moves its object to the UiBoxes path
    /// "UserController/UserControllerPosition". If UiBoxes or that path is missing, the controller
    /// stays cached but is not moved.
    /// </summary>
    void InitUserController()
    {
        GameObject userControllerObject = SceneSystem.GetSystemObject("UserController");
        if ( userControllerObject != null )
        {
            UserController userController = userControllerObject.GetComponent<UserController>();
            GameUserController = userController;

            Transform uiBoxes = UiBoxes.GetUiBoxes();
            if ( uiBoxes == null )
            {
                return;
            }

            Transform userControllerPositionTransform = uiBoxes.Find("UserController/UserControllerPosition");
            if ( userControllerPositionTransform == null )
            {
                return;
            }

            userControllerObject.transform.AttachKeepingLocal( userControllerPositionTransform );
        }
    }

    /// <summary>
    /// Looks up the controller system object on every call instead of using the cached field, so it
    /// works whether or not InitUserController has run.
    /// </summary>
    public void SetUserControlCharacter(Character character)
    {
        GameObject userControllerObject = SceneSystem.GetSystemObject("UserController");
        if ( userControllerObject != null )
        {
            UserController userController = userControllerObject.GetComponent<UserController>();
            if ( userController != null )
            {
                userController.SetOwnerCharacter(character);
            }
        }
    }

    public UserController GetUserController()
    {
        return GameUserController;
    }

    /// <summary>
    /// Initializes the pipe and immediately pauses it, so blocks stay paused until something
    /// outside this method unpauses them. The pipe's skill trees are cleared at the end. Without a
    /// "PuzzleBlockPipe" UI component the field stays null and the rest is skipped.
    /// </summary>
    void InitPuzzleBlockPipe()
    {
        PuzzleBlockPipeComponent = UiBoxes.FindUiComponent<CombinePuzzleBlockPipe>("PuzzleBlockPipe");
        if ( PuzzleBlockPipeComponent == null )
        {
            return;
        }

        PuzzleBlockPipeComponent.InitializePuzzleBlockPipe();
        PuzzleBlockPipeComponent.PausePuzzle(true);

        GameInfo gameInfo = GameInfo.GetGameInfo();

        //Get skill data by a player's data
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player myPlayer = playerManager.GetMe();

        List<DbCharacterInfo> dbCharacterInfo = myPlayer.ClientUserData.FindBattleInCharacters(GameInfo.GetCurrentGameId().BattleId);

        PuzzleBlockPipeComponent.ClearSkillTrees();
    }

    public CombinePuzzleBlockPipe GetPuzzleBlockPipe()
    {
        return PuzzleBlockPipeComponent;
    }

    /// <summary>
    /// Potion cooldowns and the countdown move only while PlayingTimerIsOn. The state context and
    /// the combo window update every frame once the game has started.
    /// </summary>
    void LateUpdate()
    {
        if ( !GameIsStarted )
        {
            return;
        }

        if ( PlayingTimerIsOn )
        {
            foreach( InGameActivePotion potion in DisplayedActivePotions )
            {
                potion.UpdateTime(Time.deltaTime);
            }
        }

        if ( StateContext != null )
        {
            StateContext.UpdateGameState();
        }

        UpdateRemainedTime();

        UpdateComboCount();
    }

    public void SetStageCameraFocousToTroop()
    {
        SceneCamera sceneCamera = SceneCamera.GetSceneCamera();
        if ( sceneCamera == null )
        {
            return;
        }

        sceneCamera.SetFocusToTroop();
    }

    public enum GAME_END_TYPE
    {
        battle_end_clear,
        battle_end_failed,
        battle_end_exit,
        battle_end_error,
    };

    public enum GAME_CLEAR_TYPE
    {
        GAME_CLEAR_STAGE,
        GAME_CLEAR_ALL_WAVE,
		GAME_CLEAR_WIN_TROOP,
    };

    public enum GAME_FAILED_TYPE
    {
        GAME_FAILED_DEATH,
        GAME_FAILED_TIME_OVER,
    };

    /// <summary>
    /// Runs in two passes. The first keeps the equipped items whose usage type is active and whose
    /// count is positive. The second builds one InGameActivePotion per kept item, using its
    /// CoolTime and the count from the matching equipped entry. Early returns for a missing factory
    /// or a null or empty equipped list leave DisplayedActivePotions untouched and skip the UI
    /// refresh. Example: equipped A (active, 2), B (passive, 5) and C (active, 0) yield one potion,
    /// A, with a count of 2.
    /// </summary>
    void StartActivePotions()
    {
        ItemFactory factory = ItemFactory.GetFactory();
        if ( factory == null )
        {
            return;
        }

        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player myPlayer = playerManager.GetMe();

        List<DbItemInfo> itemsList = myPlayer.ClientUserData.FindEquippedItems();

        if ( itemsList == null )
        {
            return;
        }

        if ( itemsList.Count == 0 )
        {
            return;
        }

        List<Item> activeItems = new List<Item>();

        foreach( DbItemInfo itemInfo in itemsList)
        {
            Item item = factory.FindItem(itemInfo.item_name_id);

            if ( item.UsageType != ITEM_USAGE_TYPE.ITEM_ACTIVE )
            {
                continue;
            }

            if ( itemInfo.item_count <= 0 )
            {
                continue;
            }

            activeItems.Add(item);
        }

        int count = 0;


        // The list is cleared only once there is at least one equipped item, so each rebuild
        // replaces the previous potions instead of appending to them.
        DisplayedActivePotions.Clear();

        foreach( Item item in activeItems )
        {
            Item_Active activeItem = (Item_Active)item;

            if ( activeItem == null )
            {
                continue;
            }

            // Matches the item prefab's game object name against item_name_id and takes the first
            // matching entry. If two equipped entries share a name, the first entry's count is
            // used for both.
            int idx = itemsList.FindIndex(x => x.item_name_id == item.gameObject.name);
            if ( idx == -1 )
            {
                continue;
            }

            DbItemInfo itemInfo = itemsList[idx];

            if ( itemInfo.item_count <= 0 )
            {
                continue;
            }

            InGameActivePotion potion = new InGameActivePotion();

            potion.InitPotion( activeItem,
                               activeItem.CoolTime,
                               itemInfo.item_count );

            DisplayedActivePotions.Add(potion);

            count++;
        }

        StagePotionUi.StaticRefreshUi();
    }

    public List<InGameActivePotion> GetDisplayedActivePotions()
    {
        return DisplayedActivePotions;
    }

    /// <summary>
    /// Reuses an existing "GameStateContext" child, or else creates one from the
    /// "GameStateContextBattle" manual object, renames it and parents it under the stage. Both
    /// paths call SetOwnerGame before InitContext. If creation fails, StateContext stays null.
    /// </summary>
    private void InitStateContext()
    {
        Transform contextTransform = transform.Find("GameStateContext");
        if ( contextTransform == null )
        {
            GameObject contextInstance = ManualFactory.CreateManualObject("GameStateContextBattle");

            if ( contextInstance != null )
            {
                contextInstance.gameObject.name = "GameStateContext";

                contextInstance.transform.parent = transform;

                StateContext = contextInstance.GetComponent<GameStateContext>();

                StateContext.SetOwnerGame(this);
                StateContext.InitContext();
            }
        }
        else
        {
            StateContext = contextTransform.gameObject.GetComponent<GameStateContext>();
            StateContext.SetOwnerGame(this);
            StateContext.InitContext();
        }
    }

    public GameStateContext GetGameStateContext()
    {
        return StateContext;
    }

    public Transform FindSpawnerTransform()
    {
        return null;
    }

    /// <summary>
    /// Passes the user's exit to the state context as the external state change "ExitStageByUser".
    /// </summary>
    public void OnExitStageByUser()
    {
        StateContext.ChangeGameStateByExternal("ExitStageByUser");
    }

    /// <summary>
    /// Called at game start; nothing in this class resumes regen item updating.
    /// </summary>
    void PauseRegenItems()
    {
        AttackOnRegenItems.PauseUpdating(true);
    }

    /// <summary>
    /// This and the next two queries return false or do nothing when there is no state context;
    /// otherwise they return the context's answer.
    /// </summary>
    public bool IsUserControllerbaleGameState()
    {
        if ( StateContext == null )
        {
            return false;
        }

        return StateContext.IsUserControllerbaleGameState();
    }

    public bool IsSkillUsefulState()
    {
        if ( StateContext == null )
        {
            return false;
        }

        return StateContext.IsSkillUsefulState();
    }

    public void OnMainCharacterIsControlling()
    {
        if ( StateContext == null )
        {
            return;
        }

        StateContext.OnMainCharacterIsControlling();
    }

    /// <summary>
    /// Fades the back music to volume 0 over PartClearBackMusicFadeOutTime seconds, if a manager
    /// exists.
    /// </summary>
    public void FadeOutBackMusic()
    {
        BackMusicManager backMusicManager = BackMusicManager.GetBackMusicManager();
        if ( backMusicManager != null )
        {
            backMusicManager.SetPlayStateFadeOut( PartClearBackMusicFadeOutTime, 0 );
        }
    }

    public int GetCurrentPart()
    {
        return CurrentPart;
    }

    public void SetCurrentPart(int currentPart)
    {
        CurrentPart = currentPart;
    }

    /// <summary>
    /// Returns null when the factory or the created instance is missing. It also returns null when
    /// the prefab has no StageAudioListener component.
    /// </summary>
    public StageAudioListener SpawnStageAudioListener()
    {
        PrefabFactory factory = PrefabFactory.GetFactory();
        if ( factory != null )
        {
            GameObject instance = factory.CreatePrefab("StageAudioListener");
            if ( instance != null )
            {
                StageAudioListener stageAudioListener = instance.GetComponent<StageAudioListener>();

                return stageAudioListener;
            }
        }

        return null;
    }

    public Troop GetMyTroop()
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player player = playerManager.GetMe();

        return player.PlayerTroop;
    }

    /// <summary>
    /// Resolves the enemy of the local player's team through FindEnemyPlayer and returns that
    /// player's troop.
    /// </summary>
    public Troop GetMyEnemyTroop()
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player myPlayer = playerManager.GetMe();

        Player enemyPlayer = playerManager.FindEnemyPlayer(myPlayer.GetTeamId());

        return enemyPlayer.PlayerTroop;
    }

    public float GetPlayTime()
    {
        return PlayTime;
    }

    public void SetPlayTime(float playTime)
    {
        PlayTime = playTime;
    }

    public float GetRemaindPlayTime()
    {
        return RemainedPlayTime;
    }

    public void SetRemainedPlayTime(float remainedPlayTime)
    {
        RemainedPlayTime = remainedPlayTime;
    }

    /// <summary>
    /// Example: 10.02 seconds remaining with a 0.03-second frame gives 9.99, which is at or below
    /// WarningRemainedTime, so the warning check then fires.
    /// </summary>
    public void UpdateRemainedTime()
    {
        if ( PlayingTimerIsOn == false )
        {
            return;
        }

        RemainedPlayTime -= Time.deltaTime;

        UpdateWarningRemainedTime();
    }

    public void SetPlayingTimerIsOn(bool palying)
    {
        PlayingTimerIsOn = palying;
    }

    /// <summary>
    /// Switches the TROOP_STATE skill buttons and the per-character updating of skill attackable
    /// times together, so the buttons and the timers stay in step.
    /// </summary>
    public void SetSkillButtonsEnable(bool enable)
    {
        StageSkillUis.StaticSetAllButtonsEnable(StageSkillUis.ENABLE_ALL_BUTTONS_TYPE.TROOP_STATE, enable);

        SetUpdatingSkillAttackableTimes(enable);
    }

    /// <summary>
    /// Does nothing when the local troop or its character list is null.
    /// </summary>
    public void SetUpdatingSkillAttackableTimes(bool updating)
    {
        Troop troop = GetMyTroop();
        if ( troop == null )
        {
            return;
        }

        List<Character> characters = troop.GetCharacters();
        if ( characters == null )
        {
            return;
        }

        foreach( Character character in characters )
        {
            character.SetUpdatingSkillAttackableTimes(updating);
        }
    }

    public bool IsPlayingTimerOn()
    {
        return PlayingTimerIsOn;
    }

    public int GetPlayScore()
    {
        return PlayScore;
    }

    public void SetPlayScore(int playScore)
    {
        PlayScore = playScore;
    }

    public void OnCharacterIsDead(ulong attackerCharacterId, Character victimCharacter)
    {
        if ( StateContext != null )
        {
           StateContext.OnCharacterIsDead(attackerCharacterId, victimCharacter);
        }
    }

    /// <summary>
    /// Only the weapon's owning character is used, to drive the combo count; the damage amounts are
    /// not read here.
    /// </summary>
    public void OnCharacterIsDamaged(WeaponObject weapon, Character victimCharacter, int damage, int realDamage)
    {
        UpdateComboCountOnDamaged(weapon.GetOwnerCharacter());
    }

    /// <summary>
    /// Turns off physics contacts within each of the five layers and between most pairs of them. Of
    /// the fifteen pairs among these layers, only TroopCharacters, MonsterCharacters and
    /// FreeCharacters against WallCollider still collide. WallFreeCharacters ignores all five
    /// layers, including WallCollider.
    /// </summary>
    public void InitCollisionLayer()
    {
        int troopCharactersLayer = LayerMask.NameToLayer("TroopCharacters");
        int monsterCharactersLayer = LayerMask.NameToLayer("MonsterCharacters");
        int freeCharactersLayer = LayerMask.NameToLayer("FreeCharacters");
        int wallFreeCharactersLayer = LayerMask.NameToLayer("WallFreeCharacters");
        int wallColliderLayer = LayerMask.NameToLayer("WallCollider");


        Physics.IgnoreLayerCollision(troopCharactersLayer, troopCharactersLayer);

        Physics.IgnoreLayerCollision(monsterCharactersLayer, monsterCharactersLayer);

        Physics.IgnoreLayerCollision(wallFreeCharactersLayer, wallFreeCharactersLayer);

        Physics.IgnoreLayerCollision(wallColliderLayer, wallColliderLayer);

        Physics.IgnoreLayerCollision(freeCharactersLayer, freeCharactersLayer);

        Physics.IgnoreLayerCollision(troopCharactersLayer, monsterCharactersLayer);


        Physics.IgnoreLayerCollision(freeCharactersLayer, troopCharactersLayer);

        Physics.IgnoreLayerCollision(freeCharactersLayer, monsterCharactersLayer);

        Physics.IgnoreLayerCollision(freeCharactersLayer, wallFreeCharactersLayer);

        Physics.IgnoreLayerCollision(wallFreeCharactersLayer, troopCharactersLayer);

        Physics.IgnoreLayerCollision(wallFreeCharactersLayer, monsterCharactersLayer);

        Physics.IgnoreLayerCollision(wallFreeCharactersLayer, wallColliderLayer);
    }

    /// <summary>
    /// Returns 0 when there is no state context.
    /// </summary>
    public int GetStageEarningGold()
    {
        if ( StateContext == null )
        {
            return 0;
        }

        return StateContext.GetStageEarningGold();
    }

    public bool IsFixedZeroWall()
    {
        if ( StateContext != null )
        {
            return StateContext.IsFixedZeroWall();
        }

        return false;
    }

    /// <summary>
    /// Bit flags that DetermineZone combines. For example, a character past the left side and the
    /// front gives LEFT | FRONT = 0x05.
    /// </summary>
    public enum ZONE_FLAG
    {
        LEFT  = 0x01,
        RIGHT = 0x02,
        FRONT = 0x04,
        BACK  = 0x08,
    };

    /// <summary>
    /// The x tests include the character's controller radius, but the z tests compare only the
    /// center position. Left and right cannot both be set, and neither can front and back, because
    /// each pair is an if/else. Example: box center x 0 with extents x 10 gives leftX -10 and
    /// rightX 10, so a character at x 9.5 with radius 1 reaches 10.5 and gets RIGHT (0x02).
    /// </summary>
    int DetermineZone(Character character)
    {
        float characterRadius = character.GetCharacterControllerRadius();

        float characterX = character.transform.position.x;
        float characterZ = character.transform.position.z;

        Bounds battleBoxBounds = BattleBoxInstance.GetBounds();

        float leftX  = battleBoxBounds.center.x - battleBoxBounds.extents.x;
        float rightX = battleBoxBounds.center.x + battleBoxBounds.extents.x;

        float frontZ = battleBoxBounds.center.z - battleBoxBounds.extents.z;
        float backZ  = battleBoxBounds.center.z + battleBoxBounds.extents.z;

        int zoneFlags = 0x00;

        if ( characterX - characterRadius < leftX )
        {
            zoneFlags |= (int)ZONE_FLAG.LEFT;
        }
        else
        if ( rightX < characterX + characterRadius )
        {
            zoneFlags |= (int)ZONE_FLAG.RIGHT;
        }

        if ( characterZ < frontZ )
        {
            zoneFlags |= (int)ZONE_FLAG.FRONT;
            CDebug.Log("out of front:" + character.gameObject.name);
        }
        else
        if ( backZ < characterZ )
        {
            zoneFlags |= (int)ZONE_FLAG.BACK;
            CDebug.Log("out of back:" + character.gameObject.name);
        }

        return zoneFlags;
    }

    /// <summary>
    /// Zone 0 returns the position unchanged. Otherwise x is pulled in until the character's edge
    /// touches the inner wall (leftX + radius or rightX - radius), while z is set exactly onto the
    /// front or back plane. Continuing the example, x 9.5 becomes 10 - 1 = 9.
    /// </summary>
    Vector3 DetermineOverWallFightingPoint(Character character, int zone)
    {
        if ( zone == 0 )
        {
            return character.transform.position;
        }

        float characterRadius = character.GetCharacterControllerRadius();

        float characterX = character.transform.position.x;
        float characterZ = character.transform.position.z;

        Bounds battleBoxBounds = BattleBoxInstance.GetBounds();

        float leftX  = battleBoxBounds.center.x - battleBoxBounds.extents.x;
        float rightX = battleBoxBounds.center.x + battleBoxBounds.extents.x;

        float frontZ = battleBoxBounds.center.z - battleBoxBounds.extents.z;
        float backZ  = battleBoxBounds.center.z + battleBoxBounds.extents.z;

        Vector3 overWallFightingLocation = character.transform.position;

        if ( (zone & (int)ZONE_FLAG.LEFT) != 0 )
        {
            overWallFightingLocation.x = leftX + characterRadius;
        }
        else
        if ( (zone & (int)ZONE_FLAG.RIGHT) != 0 )
        {
            overWallFightingLocation.x = rightX - characterRadius;
        }
      
        if ( (zone & (int)ZONE_FLAG.FRONT) != 0 )
        {
            overWallFightingLocation.z = frontZ;
        }
        else
        if ( (zone & (int)ZONE_FLAG.BACK) != 0 )
        {
            overWallFightingLocation.z = backZ;
        }


        return overWallFightingLocation;
    }

    /// <summary>
    /// outOfWall is true for any nonzero zone. The point is snapped to the nearest
    /// RIGHT_BATTLE_LINE position in both cases, so even a character inside the box gets a
    /// line-aligned point.
    /// </summary>
    public Vector3 ComputeOverWallFightingPoint(Character character, out bool outOfWall)
    {
        Vector3 overWallFightingPoint = character.transform.position;

        int zoneFlag = DetermineZone(character);

        outOfWall = (zoneFlag != 0);

        if ( outOfWall )
        {
            overWallFightingPoint = DetermineOverWallFightingPoint(character, zoneFlag);
        }

        overWallFightingPoint = BattleBoxInstance.FindNearestLine(overWallFightingPoint, BattleBox.BATTLE_LINE_TYPE.RIGHT_BATTLE_LINE);

        return overWallFightingPoint;
    }

    /// <summary>
    /// Uses the play team's head character location and keeps the box's current z, with y set to 0
    /// and x set PartStartingDistance behind the head. Example: head at x 1200 puts the box at x
    /// 700. If there is no head character, the box is not moved.
    /// </summary>
    public void RelocateBattleBox(int teamId, int part)
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();

        PlayTeam playTeam = playerManager.FindPlayTeam( teamId );

        Vector3 headLocation;
        Character headCharacter = playTeam.PlayTeamUtil.GetLocatedCharacter(CHARACTER_LOCATED_TYPE.HEAD, null, out headLocation);
        if ( headCharacter == null )
        {
            return;
        }

        Vector3 reloatedLocation = headLocation;

        reloatedLocation.z = BattleBoxInstance.transform.position.z;
        reloatedLocation.y = 0;
        reloatedLocation.x -= PartStartingDistance;

        BattleBoxInstance.LocateBattleBox(reloatedLocation);
    }

    /// <summary>
    /// A "FixedBattleLocation" child takes priority and is passed to LocateBattleBox. Otherwise the
    /// box's bottom center goes half the formation's spawn point distance ahead of the head
    /// character. Example: head x 100 and distance 20 give x 110, with z kept from the box and y at
    /// 0.
    /// </summary>
    public void RelocateBattleBoxToFightingCenter(int teamId)
    {
        Vector3 fixedLocation;
        if ( FindBattleBoxFixedBattleLocation(out fixedLocation) )
        {
            BattleBoxInstance.LocateBattleBox( fixedLocation );
        }
        else
        {
            PlayerManager playerManager = GameInfo.GetPlayerManager();

            PlayTeam playTeam = playerManager.FindPlayTeam( teamId );

            Vector3 headLocation;
            Character headCharacter = playTeam.PlayTeamUtil.GetLocatedCharacter(CHARACTER_LOCATED_TYPE.HEAD, null, out headLocation);
            if ( headCharacter == null )
            {
                return;
            }

            ManualFactory factory = ManualFactory.GetFactory();
            CharactersToFormation formation = factory.FindPrefabComponent<CharactersToFormation>("CharactersToFormation");
            float spawnPointDistance = formation.SpawningFormation.SpawnPointDistance;

            Vector3 reloatedLocation = new Vector3();

            reloatedLocation.z = BattleBoxInstance.transform.position.z;
            reloatedLocation.y = 0;
            reloatedLocation.x = headLocation.x + spawnPointDistance * 0.50f;

            BattleBoxInstance.LocateBattleBoxByBottomCenter(reloatedLocation);
        }
    }

    /// <summary>
    /// Sets the camera's focus range in x to the box's bottom-left x minus 10 through its
    /// bottom-right x plus 10. Example: -50 and 50 give -60 to 60.
    /// </summary>
    public void SetCameraFocusingBox(int activePart)
    {

        if ( IsFixedZeroWall() )
        {
            activePart = 0;
        }


        SceneCamera sceneCamera = SceneCamera.GetSceneCamera();
        if ( sceneCamera == null )
        {
            return;
        }

        sceneCamera.SetCameraFocusingBoxMin( BattleBoxInstance.GetLeftBottomPoint().x - CameraSideSpaceToBattleBox );
        sceneCamera.SetCameraFocusingBoxMax( BattleBoxInstance.GetRightBottomPoint().x + CameraSideSpaceToBattleBox );

    }

    /// <summary>
    /// Records the local user data as it stands when the stage starts.
    /// </summary>
    void SaveUserData()
    {
        GameInfo.RefreshLocalUserDataOnEnter();
    }

    /// <summary>
    /// Runs only while a combo is active (count above 0). When the window runs out, the scoring
    /// animation plays, the count becomes -1 and the warning latch clears. Between 0 and 1.5
    /// seconds remaining, the hurry animation plays once. Example: 1.6 seconds after the last hit,
    /// 1.4 seconds remain, so the hurry animation plays; after 3 seconds the scoring animation
    /// plays.
    /// </summary>
    void UpdateComboCount()
    {
        if ( 0 < ComboCount )
        {
            ComboCountingTime -= Time.deltaTime;

            if ( ComboCountingTime < 0 )
            {
                PlayComboCountAnim(ComboCount);
                            
                ComboCount = -1;
                ComboWarning = false;
            }
            else
            if ( ComboCountingTime < ComboWarningTime )
            {
                if ( ComboWarning == false )
                {
                    PlayWarningComboCountAnim();

                    ComboWarning = true;
                }
            }
        }
    }

    public int GetComboCount()
    {
        return ComboCount;
    }

    void PlayComboCountAnim(int comboCount)
    {
        StageGameInfoUi stageGameInfoUi = StageGameInfoUi.StaticGetComponent();
        if ( stageGameInfoUi != null )
        {
            stageGameInfoUi.PlayComboAnim("SkillCombo_Scoring");
        }
    }

    void PlayWarningComboCountAnim()
    {
        StageGameInfoUi stageGameInfoUi = StageGameInfoUi.StaticGetComponent();
        if ( stageGameInfoUi != null )
        {
            stageGameInfoUi.PlayComboAnim("SkillCombo_Hurry");
        }
    }

    /// <summary>
    /// Hits whose attacker reports IsMyTeam are not counted. Each counted hit refills the window,
    /// restarts from 0 if the last combo had ended, increments the count and clears the warning
    /// latch so the hurry animation can play again. The UI shows the new count with the counting
    /// animation.
    /// </summary>
    void UpdateComboCountOnDamaged(Character attackCharacter)
    {
        if ( attackCharacter.IsMyTeam() )
        {
            return;
        }

        StageGameInfoUi stageGameInfoUi = StageGameInfoUi.StaticGetComponent();

        ComboCountingTime = ComboDelayTime;

        if ( ComboCount == -1 )
        {
            ComboCount = 0;

            if ( stageGameInfoUi != null )
            {
                stageGameInfoUi.InitComboCount(0);
            }
        }

        ComboCount++;
        ComboWarning = false;

        if ( stageGameInfoUi != null )
        {
            stageGameInfoUi.SetComboCount(ComboCount);

            stageGameInfoUi.PlayComboAnim("SkillCombo_Counting");
        }

    }

	public bool IsRemainedTimeWarning()
	{
		return RemainedTimeWarningIsSet;
	}

	public void SetRemainedTimeIsWarning( bool warning )
	{
		RemainedTimeWarningIsSet = warning;
	}

    /// <summary>
    /// The latch is set only when the UI component exists, so while it is missing the warning is
    /// retried each frame below the threshold.
    /// </summary>
    void UpdateWarningRemainedTime()
    {
        if ( GetRemaindPlayTime() <= WarningRemainedTime )
        {
            if ( IsRemainedTimeWarning() == false )
            {
                StageGameInfoUi stageGameInfoUi = StageGameInfoUi.StaticGetComponent();
                if ( stageGameInfoUi != null )
                {
                    stageGameInfoUi.PlayTimeAnim("UiBoxes_WarningShortRemainedTime");
                    SetRemainedTimeIsWarning(true);
                }
            }
        }
    }

    /// <summary>
    /// Restores the default time animation but leaves RemainedTimeWarningIsSet as it is;
    /// SetRemainedTimeIsWarning resets that separately.
    /// </summary>
    public void StopRemainedTimeAnimation()
    {
        StageGameInfoUi stageGameInfoUi = StageGameInfoUi.StaticGetComponent();
        if ( stageGameInfoUi != null )
        {
            stageGameInfoUi.PlayTimeAnim("UiBoxes_DefaultTime");
        }
    }

    /// <summary>
    /// Every non-null living spawned character is sent to idle and has its AI disallowed. Dead
    /// characters are left as they are.
    /// </summary>
    public void EndAllAi()
    {
        SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
        List<Character> allCharacters = spawnedCharacters.GetAllCharacters();
        foreach( Character character in allCharacters )
        {
            if ( character == null )
            {
                continue;
            }

            if ( character.IsDead() )
            {
                continue;
            }

            character.AiGoIdle();
            character.SetAiIsAllowed(false);
        }
    }

    /// <summary>
    /// Converts the zero-based StageIndexId to a one-based stage number, the reverse of ToGameId.
    /// For example, index 0 gives stage 1.
    /// </summary>
    public int GetCurrentStage()
    {
        GameInfo.GameId gameId = GameInfo.GetCurrentGameId();

        int currentStage = gameId.StageIndexId + 1;

        return currentStage;
    }

    public bool HasDefenseRatioToDiffLevel()
    {
        if ( StateContext == null )
        {
            return false;
        }

        return StateContext.HasDefenseRatioToDiffLevel();
    }

    /// <summary>
    /// True only when every non-null living character has finished its internal-force movement. A
    /// null list, an empty list, or a troop with no living characters all count as reached.
    /// </summary>
    public bool IsTroopHeadReachedTeamPoint(Troop troop)
    {
        List<Character> troopCharacters = troop.GetCharacters();
        if ( troopCharacters == null )
        {
            return true;
        }

        foreach( Character character in troopCharacters )
        {
            if ( character == null )
            {
                continue;
            }

            if ( !character.IsAlive() )
            {
                continue;
            }

            if ( !character.CharacterMovement.InternalForce.MovementIsDone )
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Ignores presses while the pipe is missing or block breaking is paused. A hit container
    /// supplies the special or normal skill tree name, depending on the block kind, along with its
    /// block count and character id, all read before the container is broken. The container is
    /// broken even when that character is not in the local troop; the skill is added only if the
    /// character is found.
    /// </summary>
    public void OnPuzzleButtonDown(GuiButton button)
    {
        if ( PuzzleBlockPipeComponent == null )
        {
            return;
        }

        if ( PuzzleBlockPipeComponent.GetPausedBreakingBlock() )
        {
            return;
        }


        Vector2 eventPosition = button.GetEventPosition();
        if ( PuzzleBlockPipeComponent.RaycastBlockContainer(eventPosition, out BlockCollsionResult) )
        {
            string skillTreeNameToFind = null;
            if ( BlockCollsionResult.BlockContainer.IsBlockSpecial() )
            {
                skillTreeNameToFind = BlockCollsionResult.BlockData.SpecialSkillTreePrefab.name;
            }
            else
            {
                skillTreeNameToFind = BlockCollsionResult.BlockData.NormalSkillTreePrefab.name;
            }
        
            int blockCount = BlockCollsionResult.BlockContainer.GetPuzzleBlockCount();
            ulong characterId = BlockCollsionResult.BlockData.CharacterId;

            PuzzleBlockPipeComponent.BreakPuzzleBlockContainer( BlockCollsionResult.ContainerIndex );

            PlayerManager playerManager = GameInfo.GetPlayerManager();
            Player me = playerManager.GetMe();

            Character characterToFind = me.PlayerTroop.FindCharacter(characterId);
            if ( characterToFind == null )
            {
                return;
            }

            characterToFind.AddPuzzleSkill(skillTreeNameToFind, blockCount);
        }
    }

    /// <summary>
    /// Returns null without a scene camera. Otherwise the explicit cast requires the scene camera
    /// to actually be a StageCamera.
    /// </summary>
    public StageCamera GetStageCamera()
    {
        SceneCamera sceneCamera = SceneCamera.GetSceneCamera();
        if ( sceneCamera == null )
        {
            return null;
        }

        StageCamera stageCamera = (StageCamera)sceneCamera;
        
        return stageCamera;
    }

    public BattleBox GetBattleBox()
    {
        return BattleBoxInstance;
    }

    /// <summary>
    /// Scans every player on the local player's team and skips creatures. A character that is alive
    /// or still spawning counts, so the team is not treated as wiped out during a respawn.
    /// </summary>
    public bool HasAliveMyTeamCharacter()
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        
        Player myPlayer = playerManager.GetMe();
        int teamId = myPlayer.GetTeamId();

        List<Player> players = playerManager.GetPlayers();

        foreach( Player player in players )
        {
            if ( player.GetTeamId() != teamId )
            {
                continue;
            }

            foreach( Character character in player.PlayerTroop.Characters )
            {
                if ( character == null )
                {
                    continue;
                }

                if ( character.IsCreature() )
                {
                    continue;
                }

                if ( character.IsAlive() || character.IsSpawnning() )
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same scan as HasAliveMyTeamCharacter, but over every player whose team differs from the
    /// local player's.
    /// </summary>
    public bool HasAliveEnemyTeamCharacter()
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        
        Player myPlayer = playerManager.GetMe();
        int teamId = myPlayer.GetTeamId();

        List<Player> players = playerManager.GetPlayers();

        foreach( Player player in players )
        {
            if ( player.GetTeamId() == teamId )
            {
                continue;
            }

            foreach( Character character in player.PlayerTroop.Characters )
            {
                if ( character == null )
                {
                    continue;
                }

                if ( character.IsCreature() )
                {
                    continue;
                }

                if ( character.IsAlive() || character.IsSpawnning() )
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Takes the first non-null character in the local troop whose default role is creature. It
    /// does nothing if that character is already playing a skill. Only the first socket-attached
    /// skill is considered, and it must have an attackable point. The skill is run manually with 1
    /// as the second argument, and then one attack point is consumed.
    /// </summary>
    public void OnCreatureSkill()
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();

        Player player = playerManager.GetMe();

        Troop troop = player.PlayerTroop;
        if ( troop == null )
        {
            return;
        }

        List<Character> characters = troop.GetCharacters();

        Character creatureCharacter = characters.Find(x => x != null && x.CharacterGameData.PrefabCharacterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE);
        if ( creatureCharacter == null )
        {
            return;
        }

        Character.CharacterOwnedSkill playingSkill = creatureCharacter.GetPlayingOwnedSkill();
        if ( playingSkill != null )
        {
            return;
        }

        List<Character.CharacterOwnedSkill> attachedSkills = creatureCharacter.FindCharacterOnwedSkills( SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET );
        if ( attachedSkills == null )
        {
            return;
        }

        if ( attachedSkills.Count == 0 )
        {
            return;
        }

        Character.CharacterOwnedSkill ownedSkill = attachedSkills[0];
        if ( !ownedSkill.HasAttackablePoint() )
        {
            return;
        }

        creatureCharacter.ForceRunSkillManualy( ownedSkill.SkillTreeDataPrefab.SkillTreeName, 1 );

        ownedSkill.UseAttackPoint();
    }

    /// <summary>
    /// This and the next two methods call the state context without a null check.
    /// </summary>
    public void OnStageEventButton(GuiButton button)
    {
        StateContext.OnStageEventButton(button);
    }

    public int GetPartCount()
    {
        return StateContext.GetPartCount();
    }

    public Spawner GetSpawner()
    {
        return StateContext.GetSpawner();
    }

    /// <summary>
    /// Unknown player ids and zero scores are ignored. Only local (non-remote) players have the
    /// score added to their RuntimeScore, and a negative score lowers it.
    /// </summary>
    public void AddScoreToPlayer(ulong playerId, int score)
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player player = playerManager.FindPlayer(playerId);
        if ( player == null )
        {
            return;
        }

        if ( score == 0 )
        {
            return;
        }

        if ( !player.IsRemotePlayer() )
        {
            Player.PlayerBattleData battleData = player.BattleData;

            battleData.RuntimeScore += score;
        }


    }

    /// <summary>
    /// The attacker and victim scores are applied independently, so either one may be skipped for
    /// being zero or for an unknown id.
    /// </summary>
    public void AddPlayerDamageScore(ulong attackerPlayerId, int attackerScore, ulong victimPlayerId, int victimScore)
    {
        AddScoreToPlayer(attackerPlayerId, attackerScore);

        AddScoreToPlayer(victimPlayerId, victimScore);
    }

    /// <summary>
    /// The real heal amount is added one to one as score for the healer.
    /// </summary>
    public void AddPlayerHealScore(ulong healerPlayerId, int realHealAmount)
    {
        AddScoreToPlayer(healerPlayerId, realHealAmount);
    }

    /// <summary>
    /// Registers the stage's game object with AppExiter as the top GUI.
    /// </summary>
    void InitAppExiter()
    {
        AppExiter.SetTopGui( this.gameObject );
    }

    /// <summary>
    /// "SetTopGui" is accepted and does nothing, "OnBackKey" runs OnBackKey, and any other message
    /// is ignored.
    /// </summary>
    public void OnCallByAppExiter( string message )
    {
        if ( message == "SetTopGui" )
        {
        }
        else
        if ( message == "OnBackKey" )
        {
            OnBackKey();
        }
    }

    /// <summary>
    /// Acts only when the pause dialog object is found; it then runs the same action as the pause
    /// button.
    /// </summary>
    public void OnBackKey()
    {
        GameObject pauseDialogUi = StagePauseDialogUi.GetStagePauseDialogUi();
        if ( pauseDialogUi != null )
        {
            //We just run the pause button logic
            StageGui.OnPauseButton();
        }
    }

    [System.Serializable]
    public class TestStageGameId
    {
        public string BattleId = string.Empty;
        public string ChapterId = string.Empty;
        public GAME_DIFFICULTY_TYPE Difficulty;
        public int StageNo;

        public TestStageGameId()
        {
        }

        public GameInfo.GameId ToGameId()
        {
            GameInfo.GameId gameId = new GameInfo.GameId();
            gameId.BattleId = BattleId;
            gameId.ChapterId = ChapterId;
            gameId.Difficulty = Difficulty;
            // StageNo is one-based, so StageNo 3 gives StageIndexId 2; GetCurrentStage adds the 1
            // back.
            gameId.StageIndexId = StageNo - 1;

            return gameId;
        }
    }

}
