/*
 * Runs the in-stage info panel: gold, combo, remaining time, wave count, treasure box count and
 * passive item icons. Values arrive through the Init and Set methods into GuiIntUpdater counters,
 * and Update advances those counters by the frame delta and redraws gold, combo and time every
 * frame. Child transforms for combo and time are looked up once, lazily, on the first RefreshUi
 * call, so RefreshUi must run before those texts and the combo and time animations work. The
 * remaining time has three sources chosen by SetRemainedTime, and the panel hides itself in the
 * troop and raid battles.
 */
using System.Collections.Generic;
using UnityEngine;
using static MultiLanguage;

public class StageGameInfoUi : MonoBehaviour {

    /// <summary>
    /// Set once EstablishChildrenId has cached the child transforms and animations below; until
    /// then those fields are null.
    /// </summary>
    private bool bEstablishedChildrenId = false;
    private Transform RemainedPlayTimeTextTransform;
    private Transform ComboTextTransform;
    private Animation ComboAnimation;
    private Animation TimeAnimation;

    // 보물 상자 개수
    private int TreasureBoxCount;
    /// <summary>
    /// Running total of gold added by AddDeathGold; the gold updater is given this total, not each
    /// increment.
    /// </summary>
    private int DeathGold;

    public GuiIntUpdater GoldNumberUpdater = new GuiIntUpdater();
    public GuiIntUpdater ScoreNumberUpdater = new GuiIntUpdater();
    public GuiIntUpdater ComboNumberUpdater = new GuiIntUpdater();
    public GuiIntUpdater TimeNumberUpdater = new GuiIntUpdater();

    /// <summary>
    /// GAME_TIME reads the stage clock live, GAME_HARD_FIXED_TIME shows a stored number of seconds,
    /// and GAME_UPDATING_TIME shows TimeNumberUpdater's display value, which only advances in this
    /// mode.
    /// </summary>
    public enum REMAINED_TIME_DISPLAY_MODE { GAME_TIME, GAME_HARD_FIXED_TIME, GAME_UPDATING_TIME };

    private REMAINED_TIME_DISPLAY_MODE RemainedTimeDisplayMode;
    /// <summary>
    /// The updating mode seeds its counter from this value, so that counter begins at -1 unless a
    /// fixed time was set first.
    /// </summary>
    private int HardFixedRemainedTime = -1;

    private void InitNumberUpdatoers()
    {
        GoldNumberUpdater.InitUpdater();
        ScoreNumberUpdater.InitUpdater();
        ComboNumberUpdater.InitUpdater();
        TimeNumberUpdater.InitUpdater();
    }

    void Start () {
        // 피흘리는 전장에서는 숨긴다
        if (GameInfo.GetCurrentGameId().BattleId == "troop_battle" ||
            GameInfo.GetCurrentGameId().BattleId == "raid_battle")
        {
            GameObjectActiveSetter.SetActive(transform, false);
            return;
        }

        // Counters are reset before the passive icons and treasure text are drawn, and only in
        // modes that keep the panel visible.
        InitNumberUpdatoers();
        UpatePassiveItemsUi();

        RefreshTreasureText();
    }

    public static StageGameInfoUi StaticFindComponent()
    {
        return UiBoxes.FindUiComponent<StageGameInfoUi>("StageGameInfoUi");
    }

    void Update()
    {
        RefreshRealtimeUi();

        // Text Number Updating
        GoldNumberUpdater.UpdateTime(UnityEngine.Time.deltaTime);
        ScoreNumberUpdater.UpdateTime(UnityEngine.Time.deltaTime);
        ComboNumberUpdater.UpdateTime(UnityEngine.Time.deltaTime);

        // The time counter is stepped only while in updating mode, so it holds its last value in
        // the other two modes.
        if (RemainedTimeDisplayMode == REMAINED_TIME_DISPLAY_MODE.GAME_UPDATING_TIME)
            TimeNumberUpdater.UpdateTime(UnityEngine.Time.deltaTime);
    }

    private static StageGameInfoUi StageGameInfoUiComponent = null;
    public static StageGameInfoUi StaticGetComponent()
    {
        // Unity's null comparison treats a destroyed component as null, so a stale cache left by a
        // destroyed panel falls through to a fresh lookup.
        if (StageGameInfoUiComponent != null)
            return StageGameInfoUiComponent;

        StageGameInfoUiComponent = UiBoxes.FindUiComponent<StageGameInfoUi>("StageGameInfoUi");

        return StageGameInfoUiComponent;
    }

    public static void StaticRefreshUi()
    {
        StageGameInfoUi stageGameInfoUi = StageGameInfoUi.StaticGetComponent();
        if (stageGameInfoUi != null)
        {
            stageGameInfoUi.RefreshUi();
        }
    }

    public void RefreshUi()
    {
        if(bEstablishedChildrenId == false)
            EstablishChildrenId();

        RefreshRealtimeUi();
    }

    private void RefreshGoldText()
    {
        int displayGold = GoldNumberUpdater.GetDisplayNumber();
        TextMeshSetter.SetLetterText(transform, "DeathGold/GoldText", displayGold.ToString("N0"));
    }

    private void RefreshComboText()
    {
        int displayComboCount = ComboNumberUpdater.GetDisplayNumber();
        // Zero and -1 leave the label untouched, so it keeps the last nonzero combo shown.
        if (displayComboCount == -1 || displayComboCount == 0) return;

        TextMeshSetter.SetLetterText(ComboTextTransform, displayComboCount.ToString());
    }

    private void RefreshRemainedPlayTimeText()
    {
        int remainedPlayTimeSec = 0;
        switch(RemainedTimeDisplayMode)
        {
            case REMAINED_TIME_DISPLAY_MODE.GAME_TIME:
                GameStage gameStage = GameStage.GetGameStage();
                if(gameStage != null)
                    remainedPlayTimeSec = (int)gameStage.GetRemaindPlayTime();

                break;
            case REMAINED_TIME_DISPLAY_MODE.GAME_HARD_FIXED_TIME:
                remainedPlayTimeSec = HardFixedRemainedTime;
                break;
            case REMAINED_TIME_DISPLAY_MODE.GAME_UPDATING_TIME:
                remainedPlayTimeSec = TimeNumberUpdater.GetDisplayNumber();
                break;
        }

        // Seconds are split into minutes and seconds; for example, 125 gives 2 and 5 and the text
        // 02:05.
        int minute = remainedPlayTimeSec / 60;
        int second = remainedPlayTimeSec % 60;
        string playTimeString = minute.ToString("D2") + ":" + second.ToString("D2");
        TextMeshSetter.SetLetterText(RemainedPlayTimeTextTransform, playTimeString);
    }

    private void RefreshRealtimeUi()
    {
        RefreshGoldText();
        RefreshComboText();
        RefreshRemainedPlayTimeText();
    }

    private void EstablishChildrenId()
    {
        ComboTextTransform = transform.Find("ComboGroup/Combo/ComboText");

        Transform comboGroupTransform = transform.Find("ComboGroup");
        if(comboGroupTransform != null)
            ComboAnimation = comboGroupTransform.gameObject.GetComponent<Animation>();

        Transform timeGroupTransform = transform.Find("TimeGroup");
        if(timeGroupTransform != null)
            TimeAnimation = timeGroupTransform.gameObject.GetComponent<Animation>();

        RemainedPlayTimeTextTransform = transform.Find("TimeGroup/Time/TimeText");

        bEstablishedChildrenId = true;
    }

    public void PlayComboAnim(string comboAnim)
    {
        if (ComboAnimation == null)
            return;
        
        ComboAnimation.Play(comboAnim);
    }

    public void PlayTimeAnim(string animName)
    {
        if (TimeAnimation == null)
            return;

        // Stopping first makes a clip that is already playing restart from its beginning.
        TimeAnimation.Stop();
        TimeAnimation.Play(animName);
    }

    public void StopTimeAnim(string animName)
    {
        if (TimeAnimation == null)
            return;

        TimeAnimation.Stop();
        TimeAnimation.Play(animName);
        // Forcing the state to full weight at normalized time 1 and sampling poses the object at
        // the clip's last frame at once, instead of letting the clip play out.
        AnimationState ani = TimeAnimation[animName];
        if (ani != null)
        {
            ani.enabled = true;
            ani.weight = 1;
            ani.normalizedTime = 1;
            TimeAnimation.Sample();
        }
    }

    public void SetAddingTimeText(int addingTime) 
    {
        string addingTimeText = string.Empty;
        // Only times above 60 use the minute form: 90 gives +01:30, while 60 gives +60 and 5 gives
        // +05.
        if(60 < addingTime)
        {
            int minute = addingTime / 60;
            int second = addingTime % 60;
            addingTimeText = "+" + minute.ToString("D2") + ":" + second.ToString("D2");
        }
        else
            addingTimeText = "+" + addingTime.ToString("D2");

        TextMeshSetter.SetLetterText(transform, "AddingTimeGroup/AddingTime/AddingTimeText", addingTimeText);
    }
    
    public void InitComboCount(int comboCount) 
    {
        ComboNumberUpdater.InitNumber(comboCount);
    }
    
    public void SetComboCount(int comboCount) 
    {
        ComboNumberUpdater.SetNewEventNumber(comboCount);
    }

    public void InitScoreCount(int scoreCount) 
    {
        ScoreNumberUpdater.InitNumber(scoreCount);
    }
    
    public void SetScoreCount(int scoreCount) 
    {
        ScoreNumberUpdater.SetNewEventNumber(scoreCount);
    }

    public void InitGoldCount(int goldCount) 
    {
        GoldNumberUpdater.InitNumber(goldCount);
    }

    private void SetGoldCount(int goldCount) 
    {
        GoldNumberUpdater.SetNewEventNumber(goldCount);
    }

    public void SetRemainedTime(REMAINED_TIME_DISPLAY_MODE displayMode, int settingTime)
    {
        switch(displayMode)
        {
            // The live clock needs no stored value, so settingTime is ignored here.
            case REMAINED_TIME_DISPLAY_MODE.GAME_TIME:
                break;
            case REMAINED_TIME_DISPLAY_MODE.GAME_HARD_FIXED_TIME:
                HardFixedRemainedTime = settingTime;
                break;
            case REMAINED_TIME_DISPLAY_MODE.GAME_UPDATING_TIME:
                // The counter is seeded from the last hard-fixed time, not from the current
                // display, and is then given settingTime as its new value.
                TimeNumberUpdater.InitNumber(HardFixedRemainedTime);
                TimeNumberUpdater.SetNewEventNumber(settingTime);
                break;
        }

        RemainedTimeDisplayMode = displayMode;

    }

    public void UpatePassiveItemsUi()
    {
        ItemFactory itemFactory = ItemFactory.GetFactory();
        if (itemFactory == null)
            return;

        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player player = playerManager.GetMe();
        if (player == null)
            return;

		List<DbItemInfo> itemSlots = player.ClientUserData.FindEquippedItems();
		if(itemSlots == null)
			return;

		if(itemSlots.Count == 0)
			return;

        // 패시브 아이템을 찾아
        List<Item> passiveList = new List<Item>();
		// Gathers passive items with a positive count, in equipped order. FindItem must resolve
		// every equipped id, because its result is read without a null check.
		for (int i = 0; i < itemSlots.Count; ++i)
		{
			DbItemInfo dbItemInfo = itemSlots[i];
            Item item = itemFactory.FindItem(dbItemInfo.item_name_id);
            if (item.UsageType != ITEM_USAGE_TYPE.ITEM_PASSIVE || dbItemInfo.item_count <= 0)
                continue;
                
            passiveList.Add(item);
        }

        for(int i = 0; i < passiveList.Count; ++i)
        {
            Item item = passiveList[i];
            // Slot numbers follow the passive list, so an item that lacks an InGameIcon still uses
            // up its slot index. Each call instantiates new icon copies, and nothing here removes
            // earlier ones.
            Transform iconTransform = item.gameObject.transform.Find("InGameIcon");
            if(iconTransform != null)
            {
                GameObject iconGameObject = GameObject.Instantiate(iconTransform.gameObject) as GameObject;

                Transform passiveItemSlotTransform = transform.Find("PassiveItems/Item" + i);
                if(passiveItemSlotTransform != null && iconGameObject != null)
                    LocalTransformData.AttachKeepingLocal(iconGameObject.transform, passiveItemSlotTransform);
            }

        }
    }

    public void PlayTreasureBoxAnimation()
    {
        Transform treasureTransform = transform.Find("TreasureBox");
        // Expects a TreasureBox child; without an Animation component on it the call does nothing.
        if (treasureTransform.GetComponent<Animation>() == null)
            return;

        treasureTransform.GetComponent<Animation>().Play();
    }

    public void AddTreasureText ()
    {
        // Boxes are counted one at a time and the label is redrawn immediately, without going
        // through a counter.
        TreasureBoxCount += 1;

        RefreshTreasureText();
    }

    public void RefreshTreasureText ()
    {
        string countText = TreasureBoxCount.ToString();

        TextMeshSetter.SetLetterText(transform, "TreasureBox/TreasureText", countText);
    }

    public void PlayDeathGoldAnimation()
    {
        Transform deathGoldTransform = transform.Find("DeathGold");
        if (deathGoldTransform.GetComponent<Animation>() == null)
            return;

        deathGoldTransform.GetComponent<Animation>().Play();
    }

    public void AddDeathGold (int deathGold)
    {
        // For example, adding 100 and then 50 passes 150 to the gold counter.
        DeathGold += deathGold;

        SetGoldCount(DeathGold);
    }

    public void UpdateWaveInfo()
    {
        GameStage gameStageScript = GameStage.GetGameStage();
        if(gameStageScript != null)
        {
            int currentPart = gameStageScript.GetCurrentPart();
            int partCount = gameStageScript.GetPartCount();
            // The current part is zero-based, so part 0 of 3 shows as 1/3.
            string currentWave = (currentPart + 1).ToString() + "/" + partCount.ToString();
            TextMeshSetter.SetLetterText(transform, "Wave/WaveCount", currentWave);
        }
    }
}
