/*
 * Runs a stage result dialog. Start builds one ResultPlayer for each player whose IsUser() is
 * true, spawns their character cards and avatars, seeds animated counters for gold, account exp
 * and character exp, fills the league and troop-battle texts, then sets button states. Update then
 * advances whichever counters the OnEvent handlers have switched on, and redraws texts and bars
 * from the counters' current display values. Other OnEvent handlers play poses, reveal level-up
 * markers, open treasure boxes and spawn level-up dialogs. Treasure box contents come from two
 * virtual hooks; the base versions report no boxes and no result.
 */
using UnityEngine;
using System.Collections.Generic;

public class StageEvent_StageResultUi : MonoBehaviour
{
    /// <summary>
    /// Per-player result state. ResultCharacters and CharacterExps are parallel lists: entry i of
    /// each, and the UI node Slot&lt;i&gt;, describe the same character. Null characters keep their
    /// place so the indices stay aligned.
    /// </summary>
    public class ResultPlayer
    {
        /// <summary>
        /// Selects the Players/Player&lt;n&gt; UI node. The local player gets 0 and the others get
        /// 1, 2, ... in the order PlayerManager lists them.
        /// </summary>
        public int                      PlayerIndex;
        public Player                   Player;
        public List<DbCharacterInfo>    ResultCharacters;
        public List<GuiIntUpdater>      CharacterExps = new List<GuiIntUpdater>();
        /// <summary>
        /// Avatars spawned for this player's characters, kept so that PlayResultPose can switch
        /// their animation later.
        /// </summary>
        public List<GameObject>         CharacterAvatars = new List<GameObject>();

        /// <summary>
        /// Set once this player's opened rewards have been drawn, so OpenTreasureBoxes, which
        /// Update calls every frame after the box event, draws each player's rewards only once.
        /// </summary>
        public bool                     TreasureBoxIsOpened;
    }

    private static StageEvent_StageResultUi StageResultUiObject = null;

    /// <summary>
    /// When false, the buttons start disabled, and Update enables them on the first frame after the
    /// treasure-box event.
    /// </summary>
    public bool EnableButtonsOnStart = false;
    public bool ShowTreasureBox = true;
    public bool ShowCharacterExpNumber = true;
    public bool ShowCharacterExpBar = true;            
    public GuiIntUpdater GoldNumberUpdater = new GuiIntUpdater();
    public GuiIntUpdater UserExpNumberUpdater = new GuiIntUpdater();
    /// <summary>
    /// ExpNumberUpdater is never advanced itself; it is a template that InitResultPlayers
    /// duplicates once per character.
    /// </summary>
    public GuiIntUpdater ExpNumberUpdater = new GuiIntUpdater();

    protected List<ResultPlayer>    ResultPlayers = new List<ResultPlayer>();

    /// <summary>
    /// These flags are switched on by OnEventResultNumbersUp and OnEventCharacterExpUp. Until then,
    /// UpateUiTime leaves the matching counters untouched.
    /// </summary>
    private bool    UpdatingGoldNumberTime = false;
    private bool    UpdatingUserExpNumberTime = false;
    private bool    UpdatingExpNumberTime = false;

    /// <summary>
    /// Set through SetVictory. It chooses between the Success and Failed poses in PlayResultPose.
    /// </summary>
    protected bool  IsVictory = false;

    /// <summary>
    /// Set by OnEventOpendTreasureBoxes. From then on, Update retries opening boxes every frame and
    /// enables the buttons once.
    /// </summary>
    protected bool  OnEventOpendTreasureBoxesIsOn = false;
    private bool    AllButtonIsEnabled = false;

	// Use this for initialization
    private void Start()
    {
        // Order matters here. ResultPlayers and their PlayerIndex values must exist before
        // spawning and league setup look players up, and the counters must be seeded before the
        // first UpdateUi draws them. DestroyResultDialog deactivates the DialogButton region
        // again.
        GuiRegionManager.ActiveRegion("DialogButton", true);        
        InitResultPlayers();
        SpawnUserCharacter();
        SpawnPlayers();
        InitResultNumbers();
        InitLeagues();
        EnableAllButtons(EnableButtonsOnStart);
        UpdateUi();
	}

    private void InitResultNumbers()
    {
        // InitUpdater runs before the numbers are set for the gold and account exp counters.
        // Character counters are duplicated and seeded in InitResultPlayers instead.
        GoldNumberUpdater.InitUpdater();
        UserExpNumberUpdater.InitUpdater();
        InitGoldNumber();
        InitUserExpNumber();
    }

    /// <summary>
    /// Advances only the counters whose flags are set, by this frame's Time.deltaTime. All
    /// character counters of all players share one flag.
    /// </summary>
    private void UpateUiTime()
    {
        if (UpdatingGoldNumberTime)
            {
            GoldNumberUpdater.UpdateTime(Time.deltaTime);
            }
        if(UpdatingUserExpNumberTime)
            {
            UserExpNumberUpdater.UpdateTime(Time.deltaTime);
            }
        if (UpdatingExpNumberTime)
            {
            UpdateExpDisplayTime();
            }
    }

    private void UpdateUi()
    {
        // Gold uses the N0 format, which adds group separators; for example, 12345 shows as 12,345
        // in an English culture.
        int displayGold = GoldNumberUpdater.GetDisplayNumber();
        TextMeshSetter.SetText(transform, "ResultDialog/ResultGroup/GoldEarnedText", displayGold.ToString("N0"));
        UpdateUserExpDisplay();
        UpdateCharacterExpDisplay();
    }

    private void InitGoldNumber()
    {
        // Gold counts up from 0 to the gold earned this stage. Without a GameStage, the counter
        // keeps only what InitUpdater gave it.
        GameStage gameStage = GameStage.GetGameStage();   
        if (gameStage == null)
            return;

        int stageEarnedGold = gameStage.GetStageEarningGold();
        GoldNumberUpdater.InitNumber(0);
        GoldNumberUpdater.SetNewEventNumber(stageEarnedGold);

    }

    protected virtual ServerOpenedResult GetTreasureBoxOpenedResult(Player player)
    {
        return null;
    }

    protected virtual int GetTreasureBoxCount(Player player)
    {
        return 0;
    }

    private  void InitUserExpNumber()
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player player = playerManager.GetMe();
        // Account exp counts from the snapshot taken on entering the stage up to the player's
        // current value, for example from 1000 to 1250.
        DbUserInfo oldUserInfo = GameInfo.GetLocalUserDataOnEnter().DbUserInfo;
        DbUserInfo newUserInfo = player.ClientUserData.DbUserInfo;
        UserExpNumberUpdater.InitNumber(oldUserInfo.user_acc_exp);
        UserExpNumberUpdater.SetNewEventNumber(newUserInfo.user_acc_exp);
    }

    void InitLeagues()
    {
        // The league UI is optional. If either container is missing, the whole league and
        // troop-battle section is skipped, InitTroopBattlePointUi included.
        if(TransformUtil.GetTransform(transform, "ResultDialog/ResultGroup/UserInfo/LeagueNames") == null)
            {
            return;
            }
        if(TransformUtil.GetTransform(transform, "ResultDialog/ResultGroup/UserInfo/LeagueIcons") == null)
        {
            return;
        }
        
        // Every league name and icon is hidden first. Then only the pair whose child name equals
        // the current tier's ChapterId is shown.
        GameObjectActiveSetter.SetActiveChildren(transform, "ResultDialog/ResultGroup/UserInfo/LeagueNames", false);
        GameObjectActiveSetter.SetActiveChildren(transform, "ResultDialog/ResultGroup/UserInfo/LeagueIcons", false);

        UserData myUserData = GameInfo.GetMyUserData();
        LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData("troop_battle");
        // A tier index past the end of the chapter list leaves all names and icons hidden and
        // stops here.
        if(battleData.Chapters.Count <= myUserData.DbTroopBattleInfo.battle_tier_index)
            {
            return;
            }
        LevelDesign.ChapterData chapterData = battleData.Chapters[myUserData.DbTroopBattleInfo.battle_tier_index];
        
        GameObjectActiveSetter.SetActive(transform, "ResultDialog/ResultGroup/UserInfo/LeagueNames/" + chapterData.ChapterId, true);
        GameObjectActiveSetter.SetActive(transform, "ResultDialog/ResultGroup/UserInfo/LeagueIcons/" + chapterData.ChapterId, true);

        // A chapter without levels stops here after its name and icon are shown, leaving the
        // texts, the bar and the win/lose lines untouched.
        if(chapterData.ChapterLevels.Count < 1)
            {
            return;
            }
        // Progress is measured within the tier. With entry point 100, a next-tier entry of 300 and
        // 160 points, the text is "60/200" and the bar gets 0.3 of its default width. On the top
        // tier the text would be "60/..." and the bar is full.
        int tierMinPoint = chapterData.EntryBattlePoint;
        float expProgress = 0.0f;
        if(myUserData.DbTroopBattleInfo.battle_tier_index + 1 < battleData.Chapters.Count)
            {
            LevelDesign.ChapterData nextChapterData = battleData.Chapters[myUserData.DbTroopBattleInfo.battle_tier_index + 1];
            
            // If the next chapter has no levels, the league texts, the bar, the win/lose lines and
            // the troop-battle texts are all left as they are.
            if(nextChapterData.ChapterLevels.Count < 1)
                {
                return;
                }
            int tierMaxPoint = nextChapterData.EntryBattlePoint;
            int nextMinPoint = tierMaxPoint - tierMinPoint;
            int diffPoint = myUserData.DbTroopBattleInfo.battle_point - tierMinPoint;        
            string leagueExpText = diffPoint + "/" + nextMinPoint;
            TextMeshSetter.SetText(transform, "ResultDialog/ResultGroup/UserInfo/LeagueExpText", leagueExpText);

            expProgress = (float)diffPoint / (float)nextMinPoint;
            }
        else
            {
            int diffPoint = myUserData.DbTroopBattleInfo.battle_point - tierMinPoint;        
            string leagueExpText = diffPoint + "/...";
            TextMeshSetter.SetText(transform, "ResultDialog/ResultGroup/UserInfo/LeagueExpText", leagueExpText);

            expProgress = 1.0f;
            }
        
        UserData localUserData = GameInfo.GetLocalUserDataOnEnter();
        // This is the change in battle points since entering the stage. Gains and zero get a "+":
        // 150 to 160 shows "+10", no change shows "+0", and a loss of 5 shows "-5".
        int diffBattlePoint = myUserData.DbTroopBattleInfo.battle_point - localUserData.DbTroopBattleInfo.battle_point;
        string diffText = string.Empty;
        if(0 <= diffBattlePoint)
            {
            diffText = "+" + diffBattlePoint;
            }
        else
            {
            diffText = diffBattlePoint.ToString();
            }
        TextMeshSetter.SetText(transform, "ResultDialog/ResultGroup/UserInfo/LeagueDiffExpText", diffText);
        Transform leagueExpBar = TransformUtil.GetTransform(transform, "ResultDialog/ResultGroup/UserInfo/LeagueExpBar");
        if(leagueExpBar != null)
            {
            Vector3 defaultScale = DefaultLocalTransform.GetDefaultLocalScale(leagueExpBar);
            leagueExpBar.localScale = new Vector3(defaultScale.x * expProgress, 1.0f, 1.0f);
            }

        GameObject winNumberObject = TransformUtil.GetGameObject(transform, "ResultDialog/ResultGroup/WinNumber_Result_Text");
        // The localized template is looked up by key and formatted with the total win count as
        // argument 0. The loss line below works the same way with battle_lose.
        MultiLanguage.ProperLangText winText = MultiLanguage.KeyToText(winNumberObject, "WinText");
        winText.Text = string.Format(winText.Text, myUserData.DbTroopBattleInfo.battle_win);
        TextMeshSetter.SetText(transform, "ResultDialog/ResultGroup/WinNumber_Result_Text", winText);

        GameObject loseNumberObject = TransformUtil.GetGameObject(transform, "ResultDialog/ResultGroup/LoseNumber_Result_Text");
        MultiLanguage.ProperLangText loseText = MultiLanguage.KeyToText(loseNumberObject, "LoseText");
        loseText.Text = string.Format(loseText.Text, myUserData.DbTroopBattleInfo.battle_lose);
        TextMeshSetter.SetText(transform, "ResultDialog/ResultGroup/LoseNumber_Result_Text", loseText);

        InitTroopBattlePointUi();
    }

    void InitTroopBattlePointUi()
    {
        // Runs only for the troop_battle battle id, and only once the hook returns a result for
        // the local player. With the base-class hook it always stops at the null check.
        if(GameInfo.GetCurrentGameId().BattleId != "troop_battle")
            {
            return;
            }

        ResultPlayer resultPlayer = ResultPlayers.Find(x => x.Player.PlayerId == GameInfo.GetMyUserId());
        if(resultPlayer == null)
            {
            return;
            }

        ServerOpenedResult openedResult = GetTreasureBoxOpenedResult(resultPlayer.Player);
        if(openedResult == null)
            {
            return;
            }

        string bpPlusString = string.Empty;
        // Unlike the league diff text, a reward of 0 gets no plus sign: 0 shows "0", 12 shows
        // "+12" and -8 shows "-8". The bonus text always has "+" prefixed.
        if(0 < openedResult.troop_battle_reward_battle_point)
            {
            bpPlusString = "+" + openedResult.troop_battle_reward_battle_point;
            }
        else
            {
            bpPlusString = openedResult.troop_battle_reward_battle_point.ToString();
            }
        TextMeshSetter.SetText(transform, "ResultDialog/ResultGroup/Winning_Number_Text", bpPlusString);
        TextMeshSetter.SetText(transform, "ResultDialog/ResultGroup/WinningStreak_Bonus_Bp_Text", "+" + openedResult.troop_battle_bonus_battle_point);
        TextMeshSetter.SetText(transform, "ResultDialog/ResultGroup/WinningStreak_Number_Text", openedResult.troop_battle_successive_victories.ToString());

        GameObject winningInfoObject = TransformUtil.GetGameObject(transform, "ResultDialog/ResultGroup/WinningInfo");
        if(winningInfoObject != null)
            {
            // The WinningInfo template is formatted with the rule values for bonus and maximum
            // successive victories as arguments 0 and 1.
            int bonusVictoryCount = Rules.GetRules().battles_troop_battle.BonusSuccessiveVictoryCount;
            int maxVictoryCount = Rules.GetRules().battles_troop_battle.MaxSuccessiveVictoryCount;
            MultiLanguage.ProperLangText winningText = MultiLanguage.KeyToText(winningInfoObject, "WinningText");
            winningText.Text = string.Format(winningText.Text, bonusVictoryCount, maxVictoryCount);
            TextMeshSetter.SetText(winningInfoObject.transform, winningText);
            }
    }

    private void InitCharacterExpNumbers(ResultPlayer resultPlayer)
    {
        // Only the local player's counters are seeded. Other players' counters keep what Duplicate
        // gave them, and their display reads the result values directly.
        if(resultPlayer.Player.PlayerId != GameInfo.GetMyUserId())
            {
            return;
            }
        // The start exp for each character comes from the snapshot taken on entering the stage,
        // matched by character_id. The target is the exp in the result list.
        DbCharacterInfoList dbInfos = GameInfo.GetLocalUserDataOnEnter().DbCharacterInfoList;
        // CharacterExps holds one updater per entry of ResultCharacters, null entries included, so
        // index i matches ResultCharacters[i].
        for(int i=0; i < resultPlayer.CharacterExps.Count; i++)
            {
            if(resultPlayer.ResultCharacters[i] == null)
                {
                continue;
                }
            int characterIndex = dbInfos.DbCharacterInfos.FindIndex(x => x.character_id == resultPlayer.ResultCharacters[i].character_id);           
            DbCharacterInfo refDbInfo = dbInfos.DbCharacterInfos[characterIndex];
            if(refDbInfo == null)
                {
                continue;
                }
            GuiIntUpdater characterExpNumberUpdater = resultPlayer.CharacterExps[i];
            characterExpNumberUpdater.InitNumber(refDbInfo.char_acc_exp);
            characterExpNumberUpdater.SetNewEventNumber(resultPlayer.ResultCharacters[i].char_acc_exp);
            }
    }

    /// <summary>
    /// Advances every character counter of every result player, including counters for null
    /// characters and other players, although only the local player's counters are displayed.
    /// </summary>
    private void UpdateExpDisplayTime()
    {
        foreach(ResultPlayer resultPlayer in ResultPlayers)
            {
            for (int i=0; i < resultPlayer.CharacterExps.Count; i++)
                {
                GuiIntUpdater characterExp = resultPlayer.CharacterExps[i];
                characterExp.UpdateTime(Time.deltaTime);
                }
            }
    }

    public void SpawnUserCharacter()
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player player = playerManager.GetMe();
        // Shows the head icon of the character from FindUserRepresentCharacter in the user info
        // slot. A missing character, slot or icon stops it without error.
        DbCharacterInfo characterData = player.FindUserRepresentCharacter();
        if (characterData == null)
            return;

        Transform characterSlot = transform.Find("ResultDialog/ResultGroup/UserInfo/UserCharacterSlot");
        if (characterSlot == null)
            return;

        GameObject character = GuiCharacterSpawner.SpawnCharacterHeadIcon(characterData.CharacterInfoName, characterData.star_level);
        if (character == null)
            return;

        // The icon and all its descendants are put on the dialog's Gui3d layer and DialogSprite
        // sorting layer before being attached.
        LayerUtil.SetDescendantLayer(character.transform, "Gui3d");
        LayerUtil.SetDescendantSortingLayer(character.transform, "DialogSprite");

        // Attach the character in the UI in the character's slot.
        LocalTransformData.AttachKeepingLocal(character.transform, characterSlot);
    }

    private void UpdateUserExpDisplay()
    {
        Transform resultDialog = transform.Find("ResultDialog/ResultGroup");
        if (resultDialog == null)
            return;

        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player player = playerManager.GetMe();
        DbUserInfo oldUserInfo = GameInfo.GetLocalUserDataOnEnter().DbUserInfo;

        // The level and the bar fill come from the animated display value, so both move while the
        // counter runs. The "+N" text is the gain over the entry snapshot: with 1000 on entry and
        // 1250 displayed, it shows "+250".
        int displayExp = UserExpNumberUpdater.GetDisplayNumber();
        float expCoefficient = 0.0f;
        rule_experiences_user_exps rule = Rules.GetRules().experiences_user_exps;
        int level = rule.FindExperienceUserLevel(displayExp, out expCoefficient);

        int needExp = displayExp - oldUserInfo.user_acc_exp;

        string levelText = "Lv " + level;
        TextMeshSetter.SetText(resultDialog, "UserInfo/UserLevelText", levelText);

        string displayText = string.Empty;
        // Check Max user level.
        if (rule.IsFullUserLevel(level))
        {
            // At max level, the bar is shown full and the gain text is replaced by MAX.
            expCoefficient = 1.0f;
            displayText = "MAX";
        }
        else
        {
            displayText = "+" + needExp.ToString();
        }

        TextMeshSetter.SetText(resultDialog, "UserInfo/ExpText", displayText);
        Transform expBar = resultDialog.Find("UserInfo/ExpBar");
        if (expBar != null)
        {
            Vector3 defaultScale = DefaultLocalTransform.GetDefaultLocalScale(expBar);
            expBar.localScale = new Vector3(defaultScale.x * expCoefficient, 1.0f, 1.0f);
        }
    }    

    private void UpdateCharacterExpDisplay()
    {
        UpdateMyCharacterExpDisplay();
        UpdateOtherCharactersExpDisplay();
    }

    private void UpdateMyCharacterExpDisplay()
    {
        // Only the local player's characters get animated values. Level, bar and gain are
        // recomputed from each counter's current display number on every frame.
        ResultPlayer resultPlayer = ResultPlayers.Find(x => x.Player.PlayerId == GameInfo.GetMyUserId());            
        if(resultPlayer == null)
            {
            return;
            }
        DbCharacterInfoList dbInfos = GameInfo.GetLocalUserDataOnEnter().DbCharacterInfoList;

        Transform characterSlots = TransformUtil.GetTransform(GetPlayerTransform(resultPlayer), "CharacterSlots");
        for (int i=0; i < resultPlayer.CharacterExps.Count; i++)
        {           
            if(resultPlayer.ResultCharacters[i] == null)
                {
                continue;
                }
            int displayExp = resultPlayer.CharacterExps[i].GetDisplayNumber();
            float expCoefficient = 0.0f;
            int level = Rules.GetRules().experiences_char_exps.FindExperienceCharacterLevel(displayExp, out expCoefficient);

            // The entry-snapshot record supplies the base exp for the "+N" text and the star level
            // for the max-level check.
            int characterIndex = dbInfos.DbCharacterInfos.FindIndex(x => x.character_id == resultPlayer.ResultCharacters[i].character_id);
            DbCharacterInfo refDbInfo = dbInfos.DbCharacterInfos[characterIndex];
            if(refDbInfo == null)
                {
                continue;
                }

            string levelText = "Lv " + level;
            TextMeshSetter.SetText(characterSlots, "Slot" + i + "/ExpCharacter/LevelNumberText", levelText);
            TextMeshSetter.SetText(characterSlots, "Slot" + i + "/ExpCharacter/StarLevelNumber/StarLevelText", resultPlayer.ResultCharacters[i].star_level.ToString());
            GameObjectActiveSetter.SetActiveOneChildren(characterSlots, "Slot" + i + "/ExpCharacter/Stars/Star" + resultPlayer.ResultCharacters[i].star_level, true);

            string displayText = string.Empty;
            // Check Max character level.
            if (Character.IsFullCharacterLevel(refDbInfo.star_level, level))
            {
                // A character at max level for its snapshot star level shows MAX and a full bar,
                // whatever the counter currently shows.
                expCoefficient = 1.0f;
                displayText = "MAX";
            }
            else
            {
                // With 500 exp on entry and a display value of 620, this shows "+120".
                int nowNeedExp = displayExp -  refDbInfo.char_acc_exp;// Farming Character Exp.
                displayText = "+" + nowNeedExp;
            }

            // The bar and the text are switched on or off every frame from the inspector flags
            // before they are updated.
            GameObjectActiveSetter.SetActive(characterSlots, "Slot" + i + "/ExpCharacter/ExperienceBar/ResultExperienceBar", ShowCharacterExpBar);
            if (ShowCharacterExpBar)
            {
                Transform expBar = TransformUtil.GetTransform(characterSlots, "Slot" + i + "/ExpCharacter/ExperienceBar/ResultExperienceBar");
                if (expBar != null)
                {
                    Vector3 defaultScale = DefaultLocalTransform.GetDefaultLocalScale(expBar);
                    Vector3 localScale = expBar.localScale;
                    localScale.x = expCoefficient * defaultScale.x;
                    expBar.localScale = localScale;
                }
            }

            GameObjectActiveSetter.SetActive(characterSlots, "Slot" + i + "/ExpCharacter/ExperienceText", ShowCharacterExpNumber);
            if (ShowCharacterExpNumber)
            {
                GameObjectActiveSetter.SetActive(characterSlots, "Slot" + i + "/ExpCharacter/ExperienceText", true);
                TextMeshSetter.SetText(characterSlots, "Slot" + i + "/ExpCharacter/ExperienceText", displayText);
            }
        }
    }
    
    private void UpdateOtherCharactersExpDisplay()
    {
        // Other players' characters are drawn from the result values only. The level is
        // char_level, the bar uses the coefficient for their total exp, and no exp text is
        // written.
        foreach(ResultPlayer resultPlayer in ResultPlayers)
            {
            if(resultPlayer.Player.PlayerId == GameInfo.GetMyUserId())
                {
                continue;
                }

            DbCharacterInfoList dbInfos = GameInfo.GetLocalUserDataOnEnter().DbCharacterInfoList;
            Transform characterSlots = TransformUtil.GetTransform(GetPlayerTransform(resultPlayer), "CharacterSlots");
            
            for (int i=0; i < resultPlayer.CharacterExps.Count; i++)
                {
                if(resultPlayer.ResultCharacters[i] == null)
                    {
                    continue;
                    }
                int displayExp = resultPlayer.ResultCharacters[i].char_acc_exp;
                float expCoefficient = 0.0f;
                // Only the out coefficient is used here. The returned level is not used;
                // char_level from the result is shown instead.
                Rules.GetRules().experiences_char_exps.FindExperienceCharacterLevel(displayExp, out expCoefficient);
                int level = resultPlayer.ResultCharacters[i].char_level;
                
                string levelText = "Lv " + level;
                TextMeshSetter.SetText(characterSlots, "Slot" + i + "/ExpCharacter/LevelNumberText", levelText);
                TextMeshSetter.SetText(characterSlots, "Slot" + i + "/ExpCharacter/StarLevelNumber/StarLevelText", resultPlayer.ResultCharacters[i].star_level.ToString());
                GameObjectActiveSetter.SetActiveOneChildren(characterSlots, "Slot" + i + "/ExpCharacter/Stars/Star" + resultPlayer.ResultCharacters[i].star_level, true);
                if (Character.IsFullCharacterLevel(resultPlayer.ResultCharacters[i].star_level, level))
                    {
                    expCoefficient = 1.0f;
                    }

                GameObjectActiveSetter.SetActive(characterSlots, "Slot" + i + "/ExpCharacter/ExperienceBar/ResultExperienceBar", ShowCharacterExpBar);
                if (ShowCharacterExpBar)
                {
                    Transform expBar = TransformUtil.GetTransform(characterSlots, "Slot" + i + "/ExpCharacter/ExperienceBar/ResultExperienceBar");
                    if (expBar != null)
                    {
                        Vector3 defaultScale = DefaultLocalTransform.GetDefaultLocalScale(expBar);
                        Vector3 localScale = expBar.localScale;
                        localScale.x = expCoefficient * defaultScale.x;
                        expBar.localScale = localScale;
                    }
                }
                }
            }
    }

    // Update is called once per frame
	private void Update ()
    {
        // Counters advance first and the UI is redrawn after, so each frame shows that frame's
        // step.
        UpateUiTime();
        UpdateUi();

        // After the treasure-box event, boxes are retried every frame. Players whose hook still
        // returns null are skipped and tried again on the next frame, and the buttons are enabled
        // on the first such frame.
        if (OnEventOpendTreasureBoxesIsOn)
        {
            OpenTreasureBoxes();
            
            if(AllButtonIsEnabled == false)
                {
                EnableAllButtons(true);
                }
        }
	}

    private bool HasAginThisSceneTicket()
    {
        // Playing again needs an entry ticket for the current game id, and
        // FindEquipmentFullSlotItems must return null.
        bool hasTicket = BattleStarter.HasTicketToEnter(GameInfo.GetCurrentGameId());
        bool isEquipmentFull = BattleStarter.FindEquipmentFullSlotItems() == null;
        return hasTicket && isEquipmentFull;
    }

    private bool HasNextSceneTicket()
    {
        bool boolIndicator = true;
        // The id from Duplicate has its stage index raised by one, so stage index 4 checks stage
        // 5. That stage must have a ticket and be opened, and FindEquipmentFullSlotItems must
        // return null.
        GameInfo.GameId nextGameId = GameInfo.GetCurrentGameId().Duplicate();
        nextGameId.StageIndexId = nextGameId.StageIndexId + 1;
        bool hasTicket = BattleStarter.HasTicketToEnter(nextGameId);
        bool isEquipmentFull = BattleStarter.FindEquipmentFullSlotItems() == null;
        bool isOpenedStage = LevelDesign.IsOpenedStage(nextGameId);

        return hasTicket && isEquipmentFull && isOpenedStage == boolIndicator;
    }

    private string FindMainMenuTutorialNow()
    {
        TutorialManager tutorialManager = TutorialManager.GetTutorialManager();
        string tutorialId = tutorialManager.FindTutorialOnMainMenu();
        return tutorialId;
    }

    private bool CanBeEnterThisSceneAgain()
    {
        // Both Again and Next require the tutorial manager to report an empty main-menu tutorial
        // id. Any other id disables both buttons.
        if (HasAginThisSceneTicket() && FindMainMenuTutorialNow() == string.Empty)
        {
            return true;
        }

        return false;
    }

    private bool CanBeEnterNextScene()
    {
        if (HasNextSceneTicket() && FindMainMenuTutorialNow() == string.Empty)
        {
            return true;
        }

        return false;
    }
    
    void EnableAllButtons(bool enableButton)
    {
        // The state is recorded so that Update enables the buttons only once. Again and Next also
        // need their entry checks. The quest button is shown or hidden rather than enabled, and it
        // appears only when ComputeHasNewQuest is true.
        AllButtonIsEnabled = enableButton;

        GuiButtonSetter.SetButtonEnable(transform, "ResultDialog/StageResultAgainButton", enableButton && CanBeEnterThisSceneAgain());
        GuiButtonSetter.SetButtonEnable(transform, "ResultDialog/StageResultNextButton", enableButton && CanBeEnterNextScene());
        GuiButtonSetter.SetButtonEnable(transform, "ResultDialog/StageResultHomeButton", enableButton);
        GuiButtonSetter.SetButtonEnable(transform, "ResultDialog/StageResultTroopBattleButton", enableButton);
        bool hasNewQuest = MainMenu.ComputeHasNewQuest();
        GameObjectActiveSetter.SetActive(transform, "ResultDialog/StageResultQuestButton", enableButton && hasNewQuest);
    }

    GameObject SpawnHiddenPrefab(string path)
    {
        // Clones a template child of ResultDialog/Prefabs, or returns null if no such child
        // exists. The clone is created without a parent.
        Transform goSource = transform.Find("ResultDialog/Prefabs/" + path);
        if (goSource == null)
            return null;

        GameObject character = GameObject.Instantiate(goSource.gameObject) as GameObject;
        return character;
    }

    void SpawnCharacterAvatar(ResultPlayer resultPlayer, DbCharacterInfo characterData, Transform characterSlot, ref int avatarSortingOrder)
    {
        // avatarSortingOrder is passed by ref. The spawner reports the order it used in
        // modifiedOrder, and that value is handed to the next avatar spawned for the same player.
        int modifiedOrder = 0;
        GameObject characterAvatarForAnimation = GuiCharacterSpawner.SpawnCharacterAvatar(resultPlayer.Player.ClientUserData, characterData, avatarSortingOrder, "Gui3d", "DialogSprite", out modifiedOrder);
        avatarSortingOrder = modifiedOrder;
        
        // Play the animation before attaching. And save it into a list.
        if(characterAvatarForAnimation != null)
            {
            GuiCharacterSpawner.PlayAvatarAnimation(characterAvatarForAnimation, "Idle", WrapMode.Loop);
            resultPlayer.CharacterAvatars.Add(characterAvatarForAnimation);
            }

        if (characterSlot != null && characterAvatarForAnimation != null)
            {
            LocalTransformData.AttachKeepingLocal(characterAvatarForAnimation.transform, characterSlot);
            }
    }

    void InitResultPlayers()
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        List<Player> players = playerManager.GetPlayers();
        // Non-local players are numbered from 1 in list order; for example, players [ally, me,
        // ally] get 1, 0 and 2. Players whose IsUser() is false get no entry and no UI.
        int teamPlayerIndex = 1;
        foreach(Player player in players)
            {
            if(player.IsUser() == false)
                {
                continue;
                }
            ResultPlayer resultPlayer = new ResultPlayer();
            resultPlayer.Player = player;
            resultPlayer.ResultCharacters = player.ClientUserData.FindCurrentGameBattleInCharacters();
            resultPlayer.CharacterExps = new List<GuiIntUpdater>();
            resultPlayer.CharacterAvatars = new List<GameObject>();
            resultPlayer.CharacterExps.Clear();
            foreach(DbCharacterInfo dbInfo in resultPlayer.ResultCharacters)
                {
                // Each character, null or not, gets its own duplicate of the ExpNumberUpdater
                // template. This keeps CharacterExps the same length and order as
                // ResultCharacters.
                if(dbInfo == null)
                    {
                    resultPlayer.CharacterExps.Add(ExpNumberUpdater.Duplicate());
                    continue;
                    }
                GuiIntUpdater characterExpNumberUpdater = ExpNumberUpdater.Duplicate();
                resultPlayer.CharacterExps.Add(characterExpNumberUpdater);
                }
            if(player.PlayerId == GameInfo.GetMyUserId())
                {
                resultPlayer.PlayerIndex = 0;
                }
            else
                {
                resultPlayer.PlayerIndex = teamPlayerIndex;
                teamPlayerIndex++;
                }
            // The player is added before InitTreasureBoxes and InitCharacterExpNumbers run. Its
            // PlayerIndex is already set at this point, which InitTreasureBoxes needs to find its
            // UI node.
            ResultPlayers.Add(resultPlayer);
            InitTreasureBoxes(resultPlayer);
            InitCharacterExpNumbers(resultPlayer);
            }
    }

    void SpawnPlayers()
    {
        foreach(ResultPlayer resultPlayer in ResultPlayers)
            {
            SpawnPlayer(resultPlayer);
            }
    }

    void SpawnPlayer(ResultPlayer resultPlayer)
    {
        SpawnBattleCharacters(resultPlayer);
        // The name and score go on the Player<n> node selected by PlayerIndex. The score uses the
        // group-separated N0 format.
        TextMeshSetter.SetText(GetPlayerTransform(resultPlayer), "UserNameText", resultPlayer.Player.ClientUserData.DbLoginUserInfo.user_name);
        TextMeshSetter.SetText(GetPlayerTransform(resultPlayer), "ScoreText", resultPlayer.Player.BattleData.Scored.ToString("N0"));
    }

    Transform GetPlayerTransform(ResultPlayer resultPlayer)
    {
        // Maps PlayerIndex to its node; for example, index 2 gives
        // ResultDialog/ResultGroup/Players/Player2.
        return TransformUtil.GetTransform(transform, "ResultDialog/ResultGroup/Players/Player" + resultPlayer.PlayerIndex);
    }

    void SpawnBattleCharacters(ResultPlayer resultPlayer)
    {
        // The sorting order starts at 0 for each player and is threaded through every avatar
        // spawn.
        int avatarSortingOrder = default(int);

        int charactersCount = resultPlayer.ResultCharacters.Count;
        for (int characterIndex = 0; characterIndex < charactersCount; characterIndex++)
        {
            // Slot numbers follow the list index, so a null entry leaves its slot empty instead of
            // shifting later characters.
            if(resultPlayer.ResultCharacters[characterIndex] == null)
                {
                continue;
                }
            Transform characterSlot = TransformUtil.GetTransform(GetPlayerTransform(resultPlayer), "CharacterSlots/Slot" + characterIndex);
            if(characterSlot == null)
                {
                continue;
                }
            // Spawn the battleResultCharacter, so it is placed in the scene already attached.
            GameObject character = SpawnHiddenPrefab("ExpCharacter");
            // The clone is renamed so that paths such as Slot<i>/ExpCharacter/... in the display
            // and event methods find it.
            character.name = "ExpCharacter";
            character.transform.localPosition = Vector3.zero;

            // Attach the battleResultCharacter in the UI in the character slot.
            LocalTransformData.AttachKeepingLocal(character.transform, characterSlot);

            // Find the avatar slot.
            Transform characterHeadSlot = character.transform.Find("CharacterAvatarSlot");

            SpawnCharacterAvatar(resultPlayer, resultPlayer.ResultCharacters[characterIndex], characterHeadSlot, ref avatarSortingOrder);


            TextMeshSetter.SetText(characterSlot, "ExpCharacter/CharacterNameText", resultPlayer.ResultCharacters[characterIndex].FindCharacterFullName());
        }
    }

    private void OnEventResultNumbersUp()
    {
        // Starts the gold and account exp counters. UpateUiTime advances them from the next Update
        // on.
        UpdatingGoldNumberTime = true;
        UpdatingUserExpNumberTime = true;
    }

    private void OnEventPlayResultPose()
    {
        // IsVictory is read at this moment, so a later SetVictory call does not change poses
        // already started.
        foreach(ResultPlayer resultPlayer in ResultPlayers)
            {
            PlayResultPose(resultPlayer);
            }
    }
    
    private void OnEventCharacterExpUp()
    {
        // Timer for character exp & level up numbers.
        UpdatingExpNumberTime = true;

        // Shows the exp text and label for every slot index of the local player, including slots
        // of null characters. The ExpItemUsed marker follows the player's IsExpItemUsed flag.
        ResultPlayer resultPlayer = ResultPlayers.Find(x => x.Player.PlayerId == GameInfo.GetMyUserId());            
        if(resultPlayer == null)
            {
            return;
            }
        for(int characterIndex = 0; characterIndex < resultPlayer.CharacterExps.Count; characterIndex++)
            {
            Transform characterExpText = TransformUtil.GetTransform(GetPlayerTransform(resultPlayer), "CharacterSlots/Slot" + characterIndex + "/ExpCharacter/ExperienceText");
            Transform characterExpLabel = TransformUtil.GetTransform(GetPlayerTransform(resultPlayer), "CharacterSlots/Slot" + characterIndex + "/ExpCharacter/ExperienceLabel");
            if(characterExpText != null)
                {
                characterExpText.gameObject.SetActive(true);
                }
            if(characterExpLabel != null)
                {
                characterExpLabel.gameObject.SetActive(true);
                }            

            GameObjectActiveSetter.SetActive(GetPlayerTransform(resultPlayer), "CharacterSlots/Slot" + characterIndex + "/ExpCharacter/ExpItemUsed", resultPlayer.Player.BattleData.IsExpItemUsed);
            }
    }

    private void OnEventLevelUp()
    {
        ResultPlayer resultPlayer = ResultPlayers.Find(x => x.Player.PlayerId == GameInfo.GetMyUserId());            
        if(resultPlayer == null)
            {
            return;
            }

        // Compares each character's level on entry with its result level. For example, 12 before
        // and 14 after shows "Lv +2" on that slot's LevelUpText. Characters whose level did not
        // change get no marker.
        DbCharacterInfoList oldInfos = GameInfo.GetLocalUserDataOnEnter().DbCharacterInfoList;
        for(int i=0; i < resultPlayer.CharacterExps.Count; i++)
            {
            if(resultPlayer.ResultCharacters[i] == null)
                {
                continue;
                }

            int characterIndex = oldInfos.DbCharacterInfos.FindIndex(x => x.character_id == resultPlayer.ResultCharacters[i].character_id);           
            DbCharacterInfo refOldInfo = oldInfos.DbCharacterInfos[characterIndex];                
            if(refOldInfo == null)
                {
                continue;
                }
            // For character level up period.
            if (refOldInfo.char_level != resultPlayer.ResultCharacters[i].char_level)
            {
                Transform levelUpText = TransformUtil.GetTransform(GetPlayerTransform(resultPlayer), "CharacterSlots/Slot" + i + "/ExpCharacter/LevelUpText");
                if(levelUpText != null)
                    {
                    int levelUpNumber = resultPlayer.ResultCharacters[i].char_level - refOldInfo.char_level;
                    TextMeshSetter.SetText(levelUpText, "AnimRoot/LevelUpText", "Lv +" + levelUpNumber);
                    levelUpText.gameObject.SetActive(true);
                    }
            }
            }
    }

    void PlayResultPose(ResultPlayer resultPlayer)
    {
        // On victory the Success pose loops. On defeat Failed plays once and holds its last frame
        // through ClampForever.
        if (IsVictory)
        {
            foreach(GameObject avatar in resultPlayer.CharacterAvatars)
                {
                GuiCharacterSpawner.PlayAvatarAnimation(avatar, "Success", WrapMode.Loop);
                }
            
        }
        else
        {
            foreach(GameObject avatar in resultPlayer.CharacterAvatars)
                {
                GuiCharacterSpawner.PlayAvatarAnimation(avatar, "Failed", WrapMode.ClampForever);
                }
        }
    }

    protected void PlayOpenedTreasureBoxes(ServerOpenedResult openedResult, ResultPlayer resultPlayer)
    {
        // Boxes are capped by the slot count, and cards by the opened items. With 5 boxes, 3 slots
        // and 2 items, slots 0-2 hide the box and get an effect, and only slots 0 and 1 get a card
        // and labels.
        Transform rewardSlots = TransformUtil.GetTransform(GetPlayerTransform(resultPlayer), "RewardSlots");
        if (rewardSlots == null)
            return;
        
        int rewardSlotsCount = rewardSlots.childCount;
        int treasureBoxCount = GetTreasureBoxCount(resultPlayer.Player);
        treasureBoxCount = Mathf.Min(treasureBoxCount, rewardSlotsCount);

        int itemCount = Mathf.Min(openedResult.OpenedItems.Count, treasureBoxCount);

        PrefabFactory prefabFactory = PrefabFactory.GetFactory();
        ItemFactory itemFactory = ItemFactory.GetFactory();

        for (int openedIndex = 0; openedIndex < treasureBoxCount; openedIndex++)
        {
            GameObjectActiveSetter.SetActive(rewardSlots, "RewardSlot" + openedIndex + "/Reward/TreasureBox", false);

            // Spawn and attach an effect.
            Transform effectSlot = TransformUtil.GetTransform(rewardSlots, "RewardSlot" + openedIndex + "/Reward/OpenTreasureBoxEffectPosition");
            GameObject openTreasureBoxEffect = prefabFactory.CreatePrefab("OpenTreasureBoxEffect");
            if (openTreasureBoxEffect != null)
            {
                // The effect is placed at the slot's world position but is not parented to it.
                openTreasureBoxEffect.transform.position = effectSlot.position;
            }

            if (itemCount <= openedIndex)
                continue;

            Item item = itemFactory.FindItem(openedResult.OpenedItems[openedIndex].item_name_id);
            // Only the item's CardIcon child is cloned into the slot. Items without one get no
            // card but still get their labels.
            Transform cardIcon = item.transform.Find("CardIcon");
            if (cardIcon != null)
            {
                GameObject card = UnityEngine.Object.Instantiate(cardIcon.gameObject) as GameObject;
                Transform slot = TransformUtil.GetTransform(rewardSlots, "RewardSlot" + openedIndex + "/Reward/OpenedItemSlot");
                if (card != null && slot != null)
                {
                    LayerUtil.SetDescendantLayer(card.transform, "Gui3d");
                    LayerUtil.SetDescendantSortingLayer(card.transform, "DialogSprite");
                    LocalTransformData.AttachKeepingLocal(card.transform, slot);
                }
            }

            int starLevel = 0;
            int itemCount1 = 0;
            // Character, weapon and soulstone rewards show the star level of the new record that
            // matches row_id. Any other table type, items included, shows item_count.
            switch (openedResult.OpenedItems[openedIndex].table_type)
            {
                case "":
                    break;
                case "characters":
                    DbCharacterInfo characterInfo = openedResult.NewCharacters.Find(x => x.character_id == openedResult.OpenedItems[openedIndex].row_id);
                    if (characterInfo != null)
                    {
                        starLevel = characterInfo.star_level;
                    }
                    break;
                case "weapons":
                    DbWeapon weaponInfo = openedResult.NewWeapons.Find(x => x.weapon_id == openedResult.OpenedItems[openedIndex].row_id);
                    if (weaponInfo != null)
                    {
                        starLevel = weaponInfo.star_level;
                    }
                    break;
                case "soulstones":
                    DbSoulstone soulstoneInfo = openedResult.NewSoulstones.Find(x => x.soulstone_id == openedResult.OpenedItems[openedIndex].row_id);
                    if (soulstoneInfo != null)
                    {
                        starLevel = soulstoneInfo.star_level;
                    }
                    break;            
                case "items":
                default:
                    itemCount1 = openedResult.OpenedItems[openedIndex].item_count;
                    break;
            }
            // Each label is shown only for a positive value, so a reward with star level 0 and
            // count 0 shows neither label.
            GameObjectActiveSetter.SetActive(rewardSlots, "RewardSlot" + openedIndex + "/Reward/StarLevel", (0 < starLevel));
            if(0 < starLevel)
                {
                TextMeshSetter.SetText(rewardSlots, "RewardSlot" + openedIndex + "/Reward/StarLevel/StarLevelText", starLevel.ToString());
                }
            GameObjectActiveSetter.SetActive(rewardSlots, "RewardSlot" + openedIndex + "/Reward/ItemCount", (0 < itemCount1));
            if(0 < itemCount1)
                {
                TextMeshSetter.SetText(rewardSlots, "RewardSlot" + openedIndex + "/Reward/ItemCount/ItemCountText", itemCount1.ToString());
                }
        }
    }

    private void OnEventTouchScreen()
    {
    }

    private void OnEventEnd()
    {
    }

    public void DestroyResultDialog()
    {
        // Undoes the region activation from Start before the dialog object is destroyed.
        GuiRegionManager.ActiveRegion("DialogButton", false);
        Destroy(gameObject);
    }

    /// <summary>
    /// PlayResultPose reads this value when OnEventPlayResultPose fires.
    /// </summary>
    public void SetVictory(bool isVictory)
    {
        IsVictory = isVictory;
    }

    void InitTreasureBoxes(ResultPlayer resultPlayer)
    {
        // Each reward slot, up to the smaller of the box count and the slot count, gets a new
        // StageResultRewardPrefab named Reward, which matches the RewardSlot<i>/Reward/... paths
        // used when opening. The box follows ShowTreasureBox, and the star and count labels start
        // hidden.
        if(GetPlayerTransform(resultPlayer) == null)
            {
            return;
            }

        Transform rewardSlots = TransformUtil.GetTransform(GetPlayerTransform(resultPlayer), "RewardSlots");
        
        int rewardSlotsCount = rewardSlots.childCount;
        int treasureBoxCount = GetTreasureBoxCount(resultPlayer.Player);
        treasureBoxCount = Mathf.Min(treasureBoxCount, rewardSlotsCount);

        PrefabFactory prefabFactory = PrefabFactory.GetFactory();

        // spawn the reward dots
        for (int treasureBoxIndex = 0; treasureBoxIndex < treasureBoxCount; treasureBoxIndex++)
        {
            Transform rewardSlot = TransformUtil.GetTransform(rewardSlots, "RewardSlot" + treasureBoxIndex);
            if (rewardSlot == null)
                continue;

            // spawn the reward dot
            GameObject rewardDot = prefabFactory.CreatePrefab("StageResultRewardPrefab");
            if (rewardDot == null)
                continue;
            rewardDot.name = "Reward";

            GameObjectActiveSetter.SetActive(rewardDot.transform, "TreasureBox", ShowTreasureBox);
            GameObjectActiveSetter.SetActive(rewardDot.transform, "StarLevel", false);
            GameObjectActiveSetter.SetActive(rewardDot.transform, "ItemCount", false);

            // attach the reward dot
            LocalTransformData.AttachKeepingLocal(rewardDot.transform, rewardSlot);
            
            // Set ranked-index.
            if(resultPlayer.Player != null)
                {
                // The TreasureBox child named Ranked<RankedIndex> is activated through
                // SetActiveOneChildren; for example, RankedIndex 2 selects Ranked2.
                GameObjectActiveSetter.SetActiveOneChildren(rewardDot.transform, "TreasureBox/Ranked" + resultPlayer.Player.BattleData.RankedIndex, true);
                }
        }
    }

    private void OnEventOpendTreasureBoxes()
    {
        // Opens boxes once right away, then sets the flag that makes Update retry for players
        // whose results were not available yet.
        OpenTreasureBoxes();
        OnEventOpendTreasureBoxesIsOn = true;        
    }

    void OpenTreasureBoxes()
    {
        foreach(ResultPlayer resultPlayer in ResultPlayers)
            {
            // A null result leaves TreasureBoxIsOpened false, so that player is tried again on a
            // later call.
            if(resultPlayer.TreasureBoxIsOpened == false)
                {
                ServerOpenedResult serverOpenedResult = GetTreasureBoxOpenedResult(resultPlayer.Player);
                if(serverOpenedResult == null)
                    {
                    continue;
                    }
                PlayOpenedTreasureBoxes(serverOpenedResult, resultPlayer);
                resultPlayer.TreasureBoxIsOpened = true;
                }
            }
    }

    private void OnEventUserLevelUp()
    {
        DbUserInfo originalUserInfo = GameInfo.GetLocalUserDataOnEnter().DbUserInfo;
        DbUserInfo refUserInfo = GameInfo.GetMyUserData().DbUserInfo;

        // Fires only when the account level rose since entering the stage. Each battle whose
        // EntryUserLevel equals the new level gets its own opened-battle dialog. A jump from 4 to
        // 6 therefore shows battles unlocked at 6 but not those at 5.
        if (originalUserInfo.user_level < refUserInfo.user_level)
            {
            SpawnUserLevelUpDialog();

            // Battle ids are visited by casting 0..count-1 to BATTLE_ID. Each value's name is
            // passed to FindBattleData and SpawnOpenedBattle.
            int battleIdCount = System.Enum.GetValues(typeof(ServerDefine.BATTLE_ID)).Length;
            for(int i=0; i < battleIdCount; i++)
                {
                ServerDefine.BATTLE_ID battleId = (ServerDefine.BATTLE_ID)i;
                LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(battleId.ToString());
                if(battleData.EntryUserLevel == refUserInfo.user_level)
                    {
                    SpawnOpenedBattle(battleId.ToString());
                    }
                }
            }
    }
       
    void SpawnUserLevelUpDialog()
    {
        PrefabFactory prefabFactory = PrefabFactory.GetFactory();
        prefabFactory.CreatePrefab("Dialog_UserExpLevelUp");
    }

    void SpawnOpenedBattle(string battleId)
    {
        GameObject gameObject = PrefabFactory.GetFactory().CreatePrefab("Dialog_OpenedBattle");
        if(gameObject == null)
            {
            return;
            }
        // The dialog's Battles/<battleId> child is activated through SetActiveOneChildren.
        GameObjectActiveSetter.SetActiveOneChildren(gameObject.transform, "Battles/" + battleId, true);
    }
}
