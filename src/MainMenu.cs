/*
 * Runs the main menu screen: it polls the top-bar counters, timers, mail and chat preview each
 * frame, scrolls a background camera between a town region and a battle region, and routes button
 * releases to other menus, dialogs, shops and server requests. Awake and Start set it up, and
 * static flags carry the chosen region and the first-time dialogs over when the menu is destroyed
 * and re-created. Most menu changes go through GoOtherMenu or GoShopMenu, which create the next
 * menu, wait for pending HTTP traffic to clear, and then destroy this menu. Dialog buttons from
 * nickname, notice, attendance, battle-guide and exit dialogs all come back through
 * OnDialogButton.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MainMenu : MonoBehaviour {
    // using timeout since before s/w-fault exit
    private const float ForceExitTimeOut = 5f;

    /// <summary>
    /// Menu and dialog prefabs assigned in the inspector. OnButtonUp null-checks most of them
    /// before use, and GoOtherMenu also returns null for a null prefab.
    /// </summary>
    public GameObject TroopManagementPrefab;
    public GameObject ItemShopPrefab;
    public GameObject GameMapPrefab;
    public GameObject RankingPrefab;
    public GameObject CharacterInfoDialogPrefab;
    public GameObject NoticeDialogPrefab;
    public GameObject BattleEntryLevelDialgPrefab;
    public GameObject AdventureBattlePrefab;
    public GameObject TroopBattlePrefab;
    public GameObject InfiniteBattlePrefab;
    public GameObject RiadBattlePrefab;
    public GameObject FriendsPrefab;
    public GameObject MailPrefab;
    public GameObject SettingPrefab;
    public GameObject BookPrefab;
    public GameObject QuestPrefab;
    public GameObject SkillMenuPrefab;
    public GameObject EquipmentPrefab;
    public GameObject ChattingPrefab;
    public GameObject MonthlyAttendancePrefab;
    public GameObject ExitDialogPrefab;
    public GameObject FarmMenuPrefab;

    /// <summary>
    /// Scroll x positions of the two regions: x is the town end and y the battle end. GoTownRegion
    /// and GoBattleRegion jump to these values, and UpdateStartButton switches regions at 77% and
    /// 33% of the span between them.
    /// </summary>
    public Vector2 CameraHorizontalRange = Vector2.zero;
    public float TownPointX;
    public float AdventurePointX;
    public GameObject NicknameDialogPrefab;

    private CharacterInfoMenu CharacterInfoDialogComponent;
    private SettingDialog SettingDialogComponent;

    /// <summary>
    /// Regen item whose count is shown under TopBar/Sword and whose regeneration countdown is shown
    /// in TopBar/Sword/RegenTimeText.
    /// </summary>
    public string TicketItemId = "Item_Ticket_Meat";
    /// <summary>
    /// Full-width x scale of the exp bar, captured in EstablishChildObject. It stays 1 if the bar
    /// is missing. RefreshUserCharacterInfo multiplies it by the exp ratio, so it must be captured
    /// before the first refresh shrinks the bar.
    /// </summary>
    private float ExpBarOriginalScale = 1f;

    /// <summary>
    /// Set in EstablishChildObject from BottomBar children. Each stays null when its path is not
    /// found.
    /// </summary>
    private GameObject InfiniteBattleButtonObject;
    private GameObject TroopBattleButtonObject;
    private GameObject RaidBattleButtonObject;

    /// <summary>
    /// Looked up once in Awake. GoTownRegion and GoBattleRegion do nothing while it is null.
    /// UpdateStartButton dereferences it directly, so it must be found before the first Update.
    /// </summary>
    private Camera BackgroundCamera;

    /// <summary>
    /// TouchScroller on this same GameObject. Its scrolling point is the source of truth for the
    /// camera's x, which UpdateStartButton copies onto the camera every frame.
    /// </summary>
    private TouchScroller MainMenuCameraScrollerComponent;

    /// <summary>
    /// Static, so they outlive this menu instance. Each is cleared once its dialog has been spawned
    /// through the first-time path, which keeps a re-created main menu from showing it again.
    /// </summary>
    private static bool IsFirstNoticeDialog = true;
    private static bool IsFirstMonthlyAttendanceDialg = true;

    /// <summary>
    /// Last chat revision shown in the preview text. It starts at 0, so the first Update rebuilds
    /// the text whenever the chat revision differs from 0.
    /// </summary>
    private int ChatInternalRevision;

    /// <summary>
    /// Static region flag: true while the camera counts as being in the town region. Awake reads it
    /// to put a re-created menu back in the region it left, and UpdateStartButton flips it as the
    /// camera crosses the thresholds.
    /// </summary>
    private static bool BackgraoundIsTown = true;
    /// <summary>
    /// Menu created by GoOtherMenu or GoShopMenu. OnExitAfterNetwrokClearing activates it just
    /// before this menu is destroyed.
    /// </summary>
    private GameObject GoingMenuInstance;
    /// <summary>
    /// Current tutorial cinema dialog. It is handed on to the troop and adventure menus so the
    /// cinema can keep driving them after this menu is gone.
    /// </summary>
    private CinemaDialog TutorialDialog;

    /// <summary>
    /// Guards DisplayExitDialog against stacking. Unity's == null is true for a destroyed object,
    /// so once the dialog's object has been destroyed a new one can be spawned.
    /// </summary>
    private GameObject ExitDialog;

    /// <summary>
    /// Order matters here: the menu registers as top GUI first, user data is refreshed, the
    /// scroller and camera are found, and only then is the camera placed, because the region
    /// methods need both.
    /// </summary>
    void Awake() {
        AppExiter.SetTopGui(gameObject);

        GameInfo myGameInfo = GameInfo.GetGameInfo();
        UserData myUserData = GameInfo.GetMyUserData();

        // do refresh myUserData from LoginUserData since external US cached saved state
        GameInfo.RefreshLocalUserDataOnEnter();

        // initiate background camera
        MainMenuCameraScrollerComponent = gameObject.GetComponent<TouchScroller>();
        // Must run before GoTownRegion or GoBattleRegion below, since both return early while
        // BackgroundCamera is null.
        InitBackgroundCamera();

        // init user level buttons
        InitUserLevelButtons();

        // before entering, camera position initialization
        if (BackgraoundIsTown) {
            // Restores the region stored in the static flag, so returning from another menu keeps
            // the previous region.
            GoTownRegion();
        } else {
            GoBattleRegion();
        }
    }

    /// <summary>
    /// Polling refresh, once per frame. UpdateStartButton runs after the scroller's input check, so
    /// the camera follows a drag in the same frame it happens.
    /// </summary>
    void Update() {
        RefreshCharacterWealthInfo();
        RefreshRegenItemInfo();
        RefreshMailIcon();
        RefreshExpUpTimeText();

        // PC 조작에 대한 TouchScroller 입력 체크. 동작 방식은 모바일과 같다.
        if (null != MainMenuCameraScrollerComponent) {
            MainMenuCameraScrollerComponent.CheckUiInput();
        }
        UpdateStartButton();
        UpdateChattingText();
    }

    /// <summary>
    /// Runs after every Update, so sorting sees the camera and objects at their final positions for
    /// the frame.
    /// </summary>
    void LateUpdate() {
        LevelManager.SortAllRenderers();
    }

    /// <summary>
    /// Marks each dungeon button as switched when the user is below that battle's entry level. For
    /// example, user level 5 against an entry level of 10 gives true, so the button shows its
    /// switched state. The battle data lookups are not null-checked.
    /// </summary>
    private void InitUserLevelButtons() {
        UserData myUserData = GameInfo.GetMyUserData();
        
        LevelDesign.BattleData troopBattle = AttackOnLevels.FindBattleData("troop_battle");
        LevelDesign.BattleData raidBattle = AttackOnLevels.FindBattleData("raid_battle");
        LevelDesign.BattleData infiniteBattle = AttackOnLevels.FindBattleData("infinite_battle");

        GuiButtonSetter.SetSwitchedState(transform, "BackForest_Dungeon/TroopBattleButton", myUserData.DbUserInfo.user_level < troopBattle.EntryUserLevel);
        GuiButtonSetter.SetSwitchedState(transform, "BackForest_Dungeon/RaidBattleButton", myUserData.DbUserInfo.user_level < raidBattle.EntryUserLevel);
        GuiButtonSetter.SetSwitchedState(transform, "BackForest_Dungeon/InfiniteBattleButton", myUserData.DbUserInfo.user_level < infiniteBattle.EntryUserLevel);
    }

    /// <summary>
    /// Runs after every Awake. It hooks the scroller, refreshes the HUD, then shows at most one
    /// start-up popup chain: the nickname dialog for an unnamed user; otherwise a pending tutorial
    /// cinema; otherwise the monthly attendance dialog or the notice dialog. Everything after the
    /// scroller setup is skipped when GameInfo is null.
    /// </summary>
    private void Start() {
        // 처음 시작 시 화면 전체를 차지하는 region 이 활성화되도록 한다.
        if (null != MainMenuCameraScrollerComponent) {
            GuiRegionManager.ActiveRegion(MainMenuCameraScrollerComponent.PanelRegion, true);
            MainMenuCameraScrollerComponent.SetTouchScrollerButtonDelegate(OnTouchScrollerButton);
        }

        GameInfo gameInfo = GameInfo.GetGameInfo();
        if (null == gameInfo) {
            return;
        }
        // Clearing the game id marks that no battle is in progress while the main menu is up.
        gameInfo.RealMainMenu = true;
        GameInfo.ClearCurrentGameId();

        // Must come before RefreshUserCharacterInfo so ExpBarOriginalScale holds the bar's
        // unshrunk width.
        EstablishChildObject();
        RefreshCharacterWealthInfo();
        RefreshRegenItemInfo();
        RefreshUserCharacterInfo();
        RefreshItems();

        UserData myUserData = GameInfo.GetMyUserData();
        // An empty name means the user has not set a nickname. The tutorial is then deferred until
        // the nickname dialog's OK button, in OnDialogButton.
        if (myUserData.DbLoginUserInfo.user_name == string.Empty) { // 닉네임 설정 창 표시됨.
            SpawnNicknameDialog();
        } else {
            var tutorialManager = TutorialManager.GetTutorialManager();

            // ALWAYS. Clear Tutorial_NewUser for new user
            tutorialManager.ClearTutorial("Tutorial_NewUser");

            // A non-empty id means a main-menu tutorial is due. It takes priority over the
            // attendance and notice dialogs for this start.
            string nowCinemaId = FindMainMenuTutorialNow();
            if (nowCinemaId != string.Empty) {
                // Cineam start
                this.TutorialDialog = tutorialManager.SpawnTutorialDialog(nowCinemaId);
                // Do not see it again
                tutorialManager.ClearTutorial(nowCinemaId);

                // Registers this menu with the cinema under "MainMenu", so the cinema can refer to
                // its objects.
                this.TutorialDialog.SetCinemaObject("MainMenu", this.gameObject);

                // Reports the tutorial state to the server right after ClearTutorial, as every
                // tutorial path in this class does.
                this.SendClearedTutorialToServer();
            } else {
                // Will skip on tutorialing
                if (IsFirstMonthlyAttendanceDialg && myUserData.DbUserInfo.is_monthly_attendance_rewarded_login() == true) {
                    // When attendance wins, the notice dialog is not lost: OnDialogButton spawns
                    // it once the attendance dialog closes if IsFirstNoticeDialog is still true.
                    this.SpawnMonthlyAttendanceDialog();

                    IsFirstMonthlyAttendanceDialg = false;
                } else if (IsFirstNoticeDialog) {
                    // look into notices from server
                    SpawnNoticeDialog();
                    IsFirstNoticeDialog = false;
                }
            }
        }

        // The quest and friend-request badges are computed once here and are not refreshed by
        // Update.
        SetNewQuestIcon(ComputeHasNewQuest());
        SetNewRequestedFriendIcon(HasNewRequestedFriends());
    }

    /// <summary>
    /// Delegate for buttons that live inside the scroll region. Only releases act, which lets a
    /// press that turns into a drag scroll the camera without firing anything on the way down.
    /// </summary>
    void OnTouchScrollerButton(TouchScroller touchScroller, GuiButton button, bool buttonDown, System.Object paramObject) {
        if (true == buttonDown) {
            return;
        }

        OnButtonUp(button);
    }

    /// <summary>
    /// Caches ExpBarOriginalScale and the three BottomBar battle buttons. Each do/while(false)
    /// block uses break to skip just its own assignment when the child is missing.
    /// </summary>
    private void EstablishChildObject() {
        Transform expBarTransform = transform.Find("UserInfo/ExpBar");
        if (null != expBarTransform) {
            ExpBarOriginalScale = expBarTransform.localScale.x;
        }

        do {
            Transform t = transform.Find("BottomBar/InfiniteBattleButton");
            if (t == null) {
                break;
            }
            // game battle button
            InfiniteBattleButtonObject = t.gameObject;
        } while (false);

        do {
            Transform t = transform.Find("BottomBar/TroopBattleButton");
            if (t == null) {
                break;
            }
            // game battle button
            TroopBattleButtonObject = t.gameObject;
        } while (false);

        do {
            Transform t = transform.Find("BottomBar/RaidBattleButton");
            if (t == null) {
                break;
            }
            // game battle button
            RaidBattleButtonObject = t.gameObject;
        } while (false);
    }

    /// <summary>
    /// Polls GUI input on the "MenuButton" channel and routes it to OnButton.
    /// </summary>
    private bool CheckUiInput() {
        return GuiManager.CheckGuiInput("MenuButton", OnButton);
    }

    /// <summary>
    /// Acts on release only, like OnTouchScrollerButton.
    /// </summary>
    public void OnButton(GuiButton guiButton, bool buttonDown, System.Object paramObject) {
        if (buttonDown == false) {
            OnButtonUp(guiButton);
        }
    }

    /// <summary>
    /// Returns true when the user level is at or above the entry level. For example, level 10
    /// against entry 10 passes, and level 9 fails.
    /// </summary>
    bool IsEntryUserLevel(string battleId) {
        LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(battleId);
        UserData myUserData = GameInfo.GetMyUserData();
        if (myUserData.DbUserInfo.user_level < battleData.EntryUserLevel) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Re-checks the level and spawns the guide dialog only when it is too low. string.Format fills
    /// format items such as {0} in the localized "Message" text with the entry level, and the
    /// result is written back through SetMessage.
    /// </summary>
    void SpawnBattleGuideDialog(string battleId) {
        LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(battleId);
        UserData myUserData = GameInfo.GetMyUserData();
        if (myUserData.DbUserInfo.user_level < battleData.EntryUserLevel) {
            DialogBase guideSpawnedDialog = DialogBase.SpawnDialog(BattleEntryLevelDialgPrefab, OnDialogButton, gameObject);
            if (null != guideSpawnedDialog) {
                MessageDialog messageDialog = (MessageDialog)guideSpawnedDialog;
                MultiLanguage.ProperLangText text = MultiLanguage.KeyToText(messageDialog.gameObject, "Message");
                if (null != text) {
                    text.Text = string.Format(text.Text, battleData.EntryUserLevel);
                    messageDialog.SetMessage(text);
                }
            }
        }
    }

    /// <summary>
    /// Dispatches a released button by ButtonId. The first matching branch runs, and ids with no
    /// branch are ignored.
    /// </summary>
    public void OnButtonUp(GuiButton button) {
        if (button.ButtonId == "GameQuitButton") {
            // Quits at once, without waiting for network clearing the way the exit dialog does.
            Application.Quit();
        }
        // Button channel "TroopManagementButton" has been changed to TroopMenu button
        else if (button.ButtonId == "TroopManagementButton") {
            if (null != TroopManagementPrefab) {
                // GoOtherMenu returns the new menu while it is still inactive, so the user data
                // and tutorial dialog are set on it before it becomes active.
                GameObject goingMenuInstance = GoOtherMenu(TroopManagementPrefab);
                if (null != goingMenuInstance) {
                    TroopMenu troopMenu = goingMenuInstance.GetComponent<TroopMenu>();
                    if (null != troopMenu) {
                        UserData displayUserData = GameInfo.GetMyUserData();
                        troopMenu.SetDisplayUserData(displayUserData, null);

                        if (null != TutorialDialog) {
                            troopMenu.SetTutorialDialog(TutorialDialog);
                        }
                    }
                }
            }
        } else if (button.ButtonId == "ItemShopButton") {
            if (null != ItemShopPrefab) {
                GoOtherMenu(ItemShopPrefab);
            }
        } else if (button.ButtonId == "GameStartButton") {
            OnGameStartButton(button);
        } else if (button.ButtonId == "TownButton") {
            OnTownButton(button);
        } else if (button.ButtonId == "RankingButton") {
            if (null != RankingPrefab) {
                GoOtherMenu(RankingPrefab);
            }
        } else if (button.ButtonId == "CharacterButton") {
            // UserExtendId is filled with the user's character id in RefreshUserCharacterInfo.
            // TryParse leaves 0 on failure, and 0 is treated as no character, so no menu change
            // starts.
            ulong selectedCharacterId = 0;
            ulong.TryParse(button.UserExtendId, out selectedCharacterId);
            if (0 == selectedCharacterId) {
                return;
            }
            GameObject goingMenuInstance = GoOtherMenu(CharacterInfoDialogPrefab);
            if (null != goingMenuInstance) {
                CharacterInfoMenu characterInfoMenu = goingMenuInstance.GetComponent<CharacterInfoMenu>();
                UserData displayUserData = GameInfo.GetMyUserData();
                characterInfoMenu.SetDisplayUserData(displayUserData);
                characterInfoMenu.SetSelectedCharacterId(selectedCharacterId);
            }
        } else if (button.ButtonId == "AdventureBattleButton") {
            if (null != AdventureBattlePrefab) {
                GameObject goingMenuInstance = GoOtherMenu(AdventureBattlePrefab);
                // The battle menus share one MapScenarioMenu component and are told which battle
                // to show by id.
                MapScenarioMenu mapScenarioMenu = goingMenuInstance.GetComponent<MapScenarioMenu>();
                if (null != mapScenarioMenu) {
                    mapScenarioMenu.SetBattleId("adventure_battle");

                    if (null != TutorialDialog) {
                        // Re-registers the cinema object under "MapScenarioMenu", so the running
                        // tutorial can reach the new menu.
                        this.TutorialDialog.SetCinemaObject("MapScenarioMenu", mapScenarioMenu.gameObject);
                        mapScenarioMenu.SetTutorialDialog(TutorialDialog);
                    }
                }
            }
        } else if (button.ButtonId == "TroopBattleButton") {
            // Below the entry level, the level-guide dialog is shown and the menu stays put.
            if (IsEntryUserLevel("troop_battle") == false) {
                SpawnBattleGuideDialog("troop_battle");
                return;
            }

            if (null != TroopBattlePrefab) {
                GameObject goingMenuInstance = GoOtherMenu(TroopBattlePrefab);
                MapScenarioMenu mapScenarioMenu = goingMenuInstance.GetComponent<MapScenarioMenu>();
                if (null != mapScenarioMenu) {
                    mapScenarioMenu.SetBattleId("troop_battle");
                }
            }
        } else if (button.ButtonId == "InfiniteBattleButton") {
            if (IsEntryUserLevel("infinite_battle") == false) {
                SpawnBattleGuideDialog("infinite_battle");
                return;
            }
            if (null != InfiniteBattlePrefab) {
                GameObject goingMenuInstance = GoOtherMenu(InfiniteBattlePrefab);
                MapScenarioMenu mapScenarioMenu = goingMenuInstance.GetComponent<MapScenarioMenu>();
                if (null != mapScenarioMenu) {
                    mapScenarioMenu.SetBattleId("infinite_battle");
                }
            }
        } else if (button.ButtonId == "RaidBattleButton") {
            if (IsEntryUserLevel("raid_battle") == false) {
                SpawnBattleGuideDialog("raid_battle");
                return;
            }
            if (null != RiadBattlePrefab) {
                GameObject goingMenuInstance = GoOtherMenu(RiadBattlePrefab);
                MapScenarioMenu mapScenarioMenu = goingMenuInstance.GetComponent<MapScenarioMenu>();
                if (null != mapScenarioMenu) {
                    mapScenarioMenu.SetBattleId("raid_battle");
                }
            }
        } else if (button.ButtonId == "FriendsButton") {
            if (null != FriendsPrefab) {
                GoOtherMenu(FriendsPrefab);
            }
        } else if (button.ButtonId == "MailButton") {
            if (null != MailPrefab) {
                GoOtherMenu(MailPrefab);
            }
        } else if (button.ButtonId == "SettingButton") {
            // The settings dialog is opened over this menu rather than through GoOtherMenu, so the
            // main menu stays alive. The non-null component check stops a second copy from
            // opening, and the close delegate refreshes the user info panel.
            if (null != SettingPrefab && null == SettingDialogComponent) {
                GameObject instance = Instantiate(SettingPrefab) as GameObject;
                if (null != instance) {
                    SettingDialogComponent = instance.GetComponent<SettingDialog>();
                    SettingDialogComponent.SetCaller(gameObject);
                    SettingDialogComponent.SetOnCloseDialogDelegateObject(OnCloseSettingDialog);
                }
            }
        } else if (button.ButtonId == "BookButton") {
            if (null != BookPrefab) {
                GoOtherMenu(BookPrefab);
            }
        } else if (button.ButtonId == "QuestButton") {
            if (null != QuestPrefab) {
                GoOtherMenu(QuestPrefab);
            }
        } else if (button.ButtonId == "Tutorial_NewUser_Button") {
            TutorialManager tutorialManager = TutorialManager.GetTutorialManager();
            {
                // The tutorial is cleared before it is spawned so it is not offered again, and the
                // cleared state is then reported to the server.
                tutorialManager.ClearTutorial("Tutorial_NewUser");

                TutorialDialog = tutorialManager.SpawnTutorialDialog("Tutorial_NewUser");
                TutorialDialog.SetCinemaObject("MainMenu", gameObject);

                SendClearedTutorialToServer();
            }
        } else if (button.ButtonId == "Tutorial_UpgradeCharacter_Button") {
            TutorialManager tutorialManager = TutorialManager.GetTutorialManager();
            {
                tutorialManager.ClearTutorial("Tutorial_UpgradeCharacter");

                TutorialDialog = tutorialManager.SpawnTutorialDialog("Tutorial_UpgradeCharacter");
                TutorialDialog.SetCinemaObject("MainMenu", gameObject);

                SendClearedTutorialToServer();
            }
        } else if (button.ButtonId == "Tutorial_UpgradeSkill_Button") {
            TutorialManager tutorialManager = TutorialManager.GetTutorialManager();
            {
                tutorialManager.ClearTutorial("Tutorial_UpgradeSkill");

                TutorialDialog = tutorialManager.SpawnTutorialDialog("Tutorial_UpgradeSkill");
                TutorialDialog.SetCinemaObject("MainMenu", gameObject);

                SendClearedTutorialToServer();
            }
        }
        else if (button.ButtonId == "Story_Clear_Button") // Story Clear button
        {
            // Asks the server to clear the story storage key. Local story data is reset only in
            // the reply handler.
            SendClearStoryToServer();
        }
        else if (button.ButtonId == "SkillButton") {
            if (null != SkillMenuPrefab) {
                GoOtherMenu(SkillMenuPrefab);
            }
        } else if (button.ButtonId == "EquipmentButton") {
            if (null != EquipmentPrefab) {
                GoOtherMenu(EquipmentPrefab);
            }
        } else if (button.ButtonId == "ChattingButton") {
            if (null != ChattingPrefab) {
                GoOtherMenu(ChattingPrefab);
            }
        } else if (button.ButtonId == "MonthlyAttendanceButton") {
            if (null != MonthlyAttendancePrefab) {
                // This button spawns the attendance dialog without checking or clearing
                // IsFirstMonthlyAttendanceDialg. Closing it can still trigger the first notice
                // dialog.
                this.SpawnMonthlyAttendanceDialog();
            }
        } else if (button.ButtonId == "SwordShopButton") {
            // The three shop buttons open the same ItemShopPrefab, each focused on a different
            // category.
            GoShopMenu(Product.SHOP_CATEGORY.ITEM);
        } else if (button.ButtonId == "GoldShopButton") {
            GoShopMenu(Product.SHOP_CATEGORY.GOLD);
        } else if (button.ButtonId == "DiamondShopButton") {
            GoShopMenu(Product.SHOP_CATEGORY.DIAMOND);
        } else if (button.ButtonId == "Archivements_Unity_Button") {
            // Opens the achievements UI through Unity's Social API. The next branch opens it
            // through the Android games service helper.
            Social.ShowAchievementsUI();
        } else if (button.ButtonId == "Archivements_Android_Button") {
            AndroidGpgs.StartAchievementsActivity();
        } else if (button.ButtonId == "FarmButton") {
            if (null != FarmMenuPrefab) {
                this.GoOtherMenu(FarmMenuPrefab);
            }
        }
    }

    /// <summary>
    /// Shows the ticket regeneration countdown, and returns silently if the text object, its copier
    /// component or the regen manager is missing.
    /// </summary>
    public void RefreshRegenItemInfo() {
        Transform regenTimeTransform = transform.Find("TopBar/Sword/RegenTimeText");
        if (null == regenTimeTransform) {
            return;
        }

        TextMeshStringCopyer stringCopyer = regenTimeTransform.gameObject.GetComponent<TextMeshStringCopyer>();
        if (null == stringCopyer) {
            return;
        }

        AttackOnRegenItems regenItems = AttackOnRegenItems.GetAttackOnRegenItems();
        if (null == regenItems) {
            return;
        }

        bool isRegenerating = false;
        // The countdown text is shown only while the ticket is regenerating, and otherwise the
        // text is cleared.
        int remainedTimeSec = regenItems.GetSwordRegenRemainedTime(TicketItemId, out isRegenerating);
        string remainedText = string.Empty;
        if (true == isRegenerating) {
            remainedText = regenItems.ConvertRegenTimeToString(remainedTimeSec);
        }
        // Writes the text only when it has changed, since this runs every frame.
        if (stringCopyer.GetText() != remainedText) {
            stringCopyer.SetText(remainedText);
        }
    }

    /// <summary>
    /// The new-mail badge follows HasNewMail every frame.
    /// </summary>
    private void RefreshMailIcon() {
        AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail();
        GameObjectActiveSetter.SetActive(transform, "TopBar/MailButton/NewIcon", attackOnMail.HasNewMail());
    }

    /// <summary>
    /// Shows the remaining time of the lifetime exp item, or hides the panel when the item is
    /// absent or expired. GetPastTime is negative while the stored time is still ahead, so its
    /// negation is the time left. For example, a past time of -3725 gives 3725 seconds and "01:02".
    /// </summary>
    private void RefreshExpUpTimeText() {
        UserData myUserData = GameInfo.GetMyUserData();
        if (null == myUserData) {
            return;
        }

        DbLifetimeItem lifetimeExpItem = myUserData.DbLifetimeItemList.FindItem("Item_Lifetime_Exp");
        if (null == lifetimeExpItem) {
            GameObjectActiveSetter.SetActive(transform, "ExpItemUsed", false);
            return;
        }

        float pastTime = ServerTimer.GetPastTime(lifetimeExpItem.lifetime);
        float leftTimeSec = -pastTime;
        if (leftTimeSec <= 0f) {
            GameObjectActiveSetter.SetActive(transform, "ExpItemUsed", false);
        } else {
            // The cast truncates toward zero, so 59.9 seconds left gives 59, which shows as
            // "00:00".
            int intLeftTimeSec = (int)leftTimeSec;
            string remainedText = ConvertExpUpTimeToString(intLeftTimeSec);

            GameObjectActiveSetter.SetActive(transform, "ExpItemUsed", true);
            TextMeshSetter.SetText(transform, "ExpItemUsed/ExpUpTimeText", remainedText);
        }
    }

    /// <summary>
    /// Writes each top-bar counter whose holder and text children exist, and skips any that are
    /// missing. "N0" adds group separators for the current culture, so 12345 shows as "12,345"
    /// under en-US. The do/while(false) only scopes the locals here; nothing breaks out of it.
    /// </summary>
    public void RefreshCharacterWealthInfo() {
        UserData myUserData = GameInfo.GetMyUserData();

        Transform topBarTransform = transform.Find("TopBar");
        if (null == topBarTransform) {
            return;
        }

        do {
            Transform stoneTransform = topBarTransform.Find("Sword");
            if (null != stoneTransform) {
                Transform swordTextTransform = stoneTransform.Find("SwordText");
                if (null != swordTextTransform) {
                    // The ticket count comes from the regen item list, not from DbItemInfoList
                    // like the other counters, and nothing is written when that regen item is not
                    // found.
                    DbRegenItems.DbRegenItem swordRegenItem = myUserData.DbRegenItems.FindRegenItem(TicketItemId);
                    if (null != swordRegenItem) {
                        int swordCount = swordRegenItem.item_count;
                        string countText = swordCount.ToString("N0");
                        TextMeshSetter.SetText(swordTextTransform, countText);
                    }
                }
            }
            Transform goldTransform = topBarTransform.Find("Gold");
            if (null != goldTransform) {
                Transform goldTextTransform = goldTransform.Find("GoldText");
                if (null != goldTextTransform) {
                    int goldCount = myUserData.DbItemInfoList.GetItemCount("Item_Gold");
                    string countText = goldCount.ToString("N0");
                    TextMeshSetter.SetText(goldTextTransform, countText);
                }
            }
            Transform diaTransform = topBarTransform.Find("Diamond");
            if (null != diaTransform) {
                Transform diaTextTransform = diaTransform.Find("DiamondText");
                if (null != diaTextTransform) {
                    int diaCount = myUserData.DbItemInfoList.GetItemCount("Item_Diamond");
                    string countText = diaCount.ToString("N0");
                    TextMeshSetter.SetText(diaTextTransform, countText);
                }
            }
            Transform honorTransform = topBarTransform.Find("Honor");
            if (null != honorTransform) {
                Transform honorTextTransform = honorTransform.Find("HonorText");
                if (null != honorTextTransform) {
                    int honorCount = myUserData.DbItemInfoList.GetItemCount("Item_Honor");
                    string countText = honorCount.ToString("N0");
                    TextMeshSetter.SetText(honorTextTransform, countText);
                }
            }
        } while (false);
    }

    /// <summary>
    /// Rebuilds the user info panel: level text, exp percentage and bar, nickname and character
    /// head icon. It is called from Start, after the nickname dialog's OK, and when the settings
    /// dialog closes.
    /// </summary>
    public void RefreshUserCharacterInfo() {
        UserData myUserData = GameInfo.GetMyUserData();
        int userExp = myUserData.DbUserInfo.user_acc_exp;

        TextMeshSetter.SetText(transform, "UserInfo/UserLevelText", "Lv " + myUserData.DbUserInfo.user_level.ToString());

        do {
            Transform expBarTransform = transform.Find("UserInfo/ExpBar");
            if (null == expBarTransform) {
                break;
            }

            float remainedExpRatio = 0f;
            rule_experiences_user_exps expUserExp = Rules.GetRules().experiences_user_exps;
            // The level derived from accumulated exp is used only for the full-level check. The
            // text above shows the stored user_level. For example, a ratio of 0.456 shows "45%"
            // and scales the bar to 0.456 of its full width.
            int userLevel = expUserExp.FindExperienceUserLevel(userExp, out remainedExpRatio);
            int displayPercent = (int)(remainedExpRatio * 100f);
            // At the maximum level the bar is forced full and shows 100%, whatever ratio came
            // back.
            if (true == expUserExp.IsFullUserLevel(userLevel)) {
                displayPercent = 100;
                remainedExpRatio = 1f;
            }
            TextMeshSetter.SetText(transform, "UserInfo/ExpText", displayPercent.ToString() + "%");

            expBarTransform.localScale = new Vector3(ExpBarOriginalScale * remainedExpRatio, 1f, 1f);

        } while (false);

        Transform userNameTextTransform = transform.Find("UserInfo/UserNameText");
        if (null != userNameTextTransform) {
            TextMeshStringCopyer textStringCopyer = userNameTextTransform.GetComponent<TextMeshStringCopyer>();
            textStringCopyer.SetText(myUserData.DbLoginUserInfo.user_name);
        }

        Transform userIconSlotTransform = transform.Find("UserInfo/UserCharacterIconSlot");
        if (null != userIconSlotTransform) {
            do {
                // Removes the previous icon first, so repeated refreshes replace the head icon
                // instead of stacking copies.
                Transform iconTransform = userIconSlotTransform.Find("CharacterIcon");
                if (null != iconTransform) {
                    // we have to detach in order to guarantee the world position after instantiate!!
                    iconTransform.parent = null;
                    Destroy(iconTransform.gameObject);
                }

                DbCharacterInfo userCharacterInfo = myUserData.FindCharacter(myUserData.DbUserInfo.user_character_id);
                if (null != userCharacterInfo) {
                    // Stores the character id on CharacterButton, which OnButtonUp parses to open
                    // the character info menu.
                    GuiButtonSetter.SetButtonUserExtendedId(transform, "CharacterButton", myUserData.DbUserInfo.user_character_id.ToString());
                    GameObject characterHeadIconPrefab = GuiCharacterSpawner.SpawnCharacterHeadIcon(userCharacterInfo.CharacterInfoName, userCharacterInfo.star_level);
                    if (null != characterHeadIconPrefab) {
                        // Named "CharacterIcon" so the next refresh can find it and remove it.
                        characterHeadIconPrefab.name = "CharacterIcon";
                        // we should use attch since we need to set local transform...

                        LocalTransformData.AttachKeepingLocal(characterHeadIconPrefab.transform, userIconSlotTransform);
                    }
                }
            } while (false);
        }
    }

    /// <summary>
    /// Looks up each equipped item in the item factory and collects those with a positive count. It
    /// returns early when the factory is missing or the equipped list is null or empty.
    /// </summary>
    public void RefreshItems() {
        ItemFactory itemFactory = ItemFactory.GetFactory();
        if (null == itemFactory) {
            return;
        }
        UserData myUserData = GameInfo.GetMyUserData();
        List<DbItemInfo> noCharacterItemInfos = myUserData.FindEquippedItems();
        if (null == noCharacterItemInfos) {
            return;
        }
        if (0 == noCharacterItemInfos.Count) {
            return;
        }
        List<Item> noCharacterItems = new List<Item>();
        foreach (DbItemInfo noCharDbItemInfo in noCharacterItemInfos) {
            Item noCharItem = itemFactory.FindItem(noCharDbItemInfo.item_name_id);
            if (noCharDbItemInfo.item_count <= 0) // unpacked item
            {
                continue;
            }
            noCharacterItems.Add(noCharItem);
        }
    }

    /// <summary>
    /// Enables each battle button when its battle's EntryUserLevel is zero or more, and disables it
    /// when negative. The state is set only when it differs from the current one. It returns at the
    /// first missing GuiButton, which leaves later buttons untouched.
    /// </summary>
    private void RefreshBattleButtons() {
        GuiButton infiniteBattleButton = InfiniteBattleButtonObject.GetComponent<GuiButton>();
        if (null == infiniteBattleButton) {
            return;
        }

        GuiButton troopBattleButton = TroopBattleButtonObject.GetComponent<GuiButton>();
        if (null == troopBattleButton) {
            return;
        }

        GuiButton raidBattleButton = RaidBattleButtonObject.GetComponent<GuiButton>();
        if (null == raidBattleButton) {
            return;
        }

        LevelDesign.BattleData infiniteBattleData = AttackOnLevels.FindBattleData("infinite_battle");
        LevelDesign.BattleData troopBattleData = AttackOnLevels.FindBattleData("troop_battle");
        LevelDesign.BattleData raidBattleData = AttackOnLevels.FindBattleData("raid_battle");

        // infinite
        if (0 <= infiniteBattleData.EntryUserLevel) {
            if (false == infiniteBattleButton.IsButtonEnabled()) {
                infiniteBattleButton.SetButtonEnable(true);
            }
        } else {
            if (true == infiniteBattleButton.IsButtonEnabled()) {
                infiniteBattleButton.SetButtonEnable(false);
            }
        }

        // troop
        if (0 <= troopBattleData.EntryUserLevel) {
            if (false == troopBattleButton.IsButtonEnabled()) {
                troopBattleButton.SetButtonEnable(true);
            }
        } else {
            if (true == troopBattleButton.IsButtonEnabled()) {
                troopBattleButton.SetButtonEnable(false);
            }
        }

        // raid
        if (0 <= raidBattleData.EntryUserLevel) {
            if (false == raidBattleButton.IsButtonEnabled()) {
                raidBattleButton.SetButtonEnable(true);
            }
        } else {
            if (true == raidBattleButton.IsButtonEnabled()) {
                raidBattleButton.SetButtonEnable(false);
            }
        }
    }

    /// <summary>
    /// Enables the GuiButton on the direct child named FriendsButton.
    /// </summary>
    private void EnableFriendsMenu() {
        Transform returnBattleViewTransform = transform.Find("FriendsButton");
        GuiButton friendBattleViewButton = returnBattleViewTransform.GetComponent<GuiButton>();
        friendBattleViewButton.SetButtonEnable(true);
    }

    /// <summary>
    /// Opens the shop focused on a category and then leaves this menu through the same
    /// network-clearing exit as GoOtherMenu. Here the shop instance is not deactivated while the
    /// network clears.
    /// </summary>
    private void GoShopMenu(Product.SHOP_CATEGORY shopCategory) {
        ShopMenu goingMenuInstance = GoShopDirect(ItemShopPrefab, shopCategory);
        if (null != goingMenuInstance) {
            GoingMenuInstance = goingMenuInstance.gameObject;
        }

        NetworkClearingWaiter.WaitNetworkClearing(HttpToGameServer.GetRootHttpPacket(), OnExitAfterNetwrokClearing);
    }

    /// <summary>
    /// Overload for callers with no menu to return to. It passes a null back menu.
    /// </summary>
    public static ShopMenu GoShopDirect(GameObject itemShopPrefab, Product.SHOP_CATEGORY shpCategory) {
        return GoShopDirect(itemShopPrefab, shpCategory, null);
    }
    /// <summary>
    /// Instantiates the shop prefab, focuses the requested category and records the back menu. It
    /// returns null if the prefab is null, instantiation fails or the ShopMenu component is
    /// missing.
    /// </summary>
    public static ShopMenu GoShopDirect(GameObject itemShopPrefab, Product.SHOP_CATEGORY shpCategory, MainMenuBase backMenu) {
        if (null == itemShopPrefab) {
            return null;
        }

        GameObject goingMenuInstance = Instantiate(itemShopPrefab) as GameObject;
        if (null == goingMenuInstance) {
            return null;
        }

        ShopMenu shopMenuCom = goingMenuInstance.GetComponent<ShopMenu>();
        if (null == shopMenuCom) {
            return null;
        }

        shopMenuCom.SetInitialFocusingShop(shpCategory);
        shopMenuCom.SetBackMenu(backMenu);

        return shopMenuCom;
    }

    /// <summary>
    /// Opens another MainMenuBase-derived menu as a full menu. The AsDialog variant below passes
    /// true instead.
    /// </summary>
    public static MainMenuBase GoMainMenuBaseDirect(GameObject goingMenuPrefab, MainMenuBase currentMenu) {
        return GoMainMenuBaseDirect(goingMenuPrefab, currentMenu, false);
    }
    public static MainMenuBase GoMainMenuBaseDirectAsDialog(GameObject goingMenuPrefab, MainMenuBase currentMenu) {
        return GoMainMenuBaseDirect(goingMenuPrefab, currentMenu, true);
    }
    /// <summary>
    /// SetActiveMenu is called on the current menu before the prefab check, so it runs even when no
    /// menu is created. The new menu gets currentMenu as its back menu so it can return there.
    /// </summary>
    private static MainMenuBase GoMainMenuBaseDirect(GameObject goingMenuPrefab, MainMenuBase currentMenu, bool asDialog) {
        currentMenu.SetActiveMenu(asDialog);

        if (null == goingMenuPrefab) {
            return null;
        }

        GameObject goingMenuInstance = Instantiate(goingMenuPrefab) as GameObject;
        if (null == goingMenuInstance) {
            return null;
        }

        MainMenuBase mainMenuBaseCom = goingMenuInstance.GetComponent<MainMenuBase>();
        if (null == mainMenuBaseCom) {
            return null;
        }
        mainMenuBaseCom.SetBackMenu(currentMenu);

        return mainMenuBaseCom;
    }

    /// <summary>
    /// Refreshes the user info panel when the settings dialog closes.
    /// </summary>
    private void OnCloseSettingDialog(SettingDialog settingDialog) {
        RefreshUserCharacterInfo();
    }

    /// <summary>
    /// Spawns the nickname prompt from OutgamePrefabFactory and wires it to OnDialogButton. The
    /// one-time-change guide and the Cancel button are hidden, so the prompt can only be closed
    /// with OK.
    /// </summary>
    private void SpawnNicknameDialog() {
        OutgamePrefabFactory prefabs = OutgamePrefabFactory.GetFactory();

        GameObject dialogPrefab = prefabs.FindPrefab("NicknameInputDialogPrefab");
        if (null == dialogPrefab) {
            return;
        }

        GameObject dialogInstance = Instantiate(dialogPrefab) as GameObject;
        if (null == dialogInstance) {
            return;
        }

        DialogBase dialogBase = dialogInstance.GetComponent<DialogBase>();
        if (null == dialogBase) {
            return;
        }

        dialogBase.gameObject.name = "NicknameInputDialog";
        dialogBase.SetCaller(gameObject);
        dialogBase.SetDialogButtonDelegate(OnDialogButton);

        GameObjectActiveSetter.SetActive(dialogBase.transform, "GuideText_ChangeOnlyOneTime", false);
        GameObjectActiveSetter.SetActive(dialogBase.transform, "CancelButton", false);
    }

    /// <summary>
    /// Shared button callback for every dialog this menu spawns. It acts only on release and
    /// dispatches by DialogId. The nickname OK starts the first tutorial; closing attendance may
    /// chain to notices; the exit OK quits after the network clears.
    /// </summary>
    private void OnDialogButton(DialogBase dialog, GuiButton guiButton, bool buttonDown) {
        if (buttonDown) {
            return;
        }

        if (dialog.DialogId == "NicknameInputDialog") {
            if (guiButton.ButtonId == "OkButton") {
                // Refreshes first so the new nickname appears, then starts the main-menu tutorial
                // that Start deferred.
                RefreshUserCharacterInfo();
                dialog.CloseDilaog();

                // Run First Tutorial
                string forMainMenuTutorialId = FindMainMenuTutorialNow();
                if (forMainMenuTutorialId != string.Empty) {
                    var tutorialManager = TutorialManager.GetTutorialManager();
                {
                    tutorialManager.ClearTutorial(forMainMenuTutorialId);

                    TutorialDialog = tutorialManager.SpawnTutorialDialog(forMainMenuTutorialId);

                    TutorialDialog.SetCinemaObject("MainMenu", this.gameObject);

                    SendClearedTutorialToServer();
                }
                }
            }
        } else if (dialog.DialogId == "TutorialGuideDialog") {
        } else if (dialog.DialogId == "MonthlyAttendanceDialog") {
            dialog.CloseDilaog();

            // Chains the first notice dialog after the attendance dialog closes, on any of its
            // buttons.
            if (IsFirstNoticeDialog) {
                SpawnNoticeDialog();

                IsFirstNoticeDialog = false;
            }
        } else if (dialog.DialogId == "NoticeDialog") {
            if (guiButton.ButtonId == "OkButton" || guiButton.ButtonId == "CancelButton") {
                dialog.CloseDilaog();
            }
        } else if (dialog.DialogId == "BattleEntryLevelGuideDialg") {
            dialog.CloseDilaog();
        }
        else if (dialog.DialogId == "Dialog_ExitApplication")
        {
            if (guiButton.ButtonId == "OkButton")
            {
                dialog.CloseDilaog();

                // Quitting waits for pending HTTP traffic to clear, with ForceExitTimeOut passed
                // as the limit.
                NetworkClearingWaiter.WaitNetworkClearing(HttpToGameServer.GetRootHttpPacket(), QuitAfterNetworkClearing, ForceExitTimeOut);    
            }
            else
            {
                dialog.CloseDilaog();
            }
        }
    }

    private void SpawnNoticeDialog() {
        DialogBase.SpawnDialog(NoticeDialogPrefab, OnDialogButton, gameObject);
    }

    private void SpawnMonthlyAttendanceDialog() {
        DialogBase.SpawnDialog(MonthlyAttendancePrefab, OnDialogButton, gameObject);
    }

    /// <summary>
    /// Lets the quest manager re-evaluate kept quests before asking whether any quest is new.
    /// </summary>
    public static bool ComputeHasNewQuest() {
        // 새로운 퀘스트가 없어도 추가해볼 수 있는 퀘스트가 있을 수 있음
        QuestManager qm = AttackOnQuestManager.GetQuestManager();
        qm.OnCheckKeepingQuests();

        if (true == QuestManager.HasNewQuest()) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when there is at least one pending friend request.
    /// </summary>
    public static bool HasNewRequestedFriends() {
        AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
        return 0 < attackOnFriends.GetRequestedFriendsCount();
    }

    private void SetNewQuestIcon(bool displayNewIcon) {
        GameObjectActiveSetter.SetActive(transform, "QuestButton/NewIcon", displayNewIcon);
    }

    private void SetNewRequestedFriendIcon(bool displayNewIcon) {
        GameObjectActiveSetter.SetActive(transform, "BottomBar/Bottom/FriendsButton/NewIcon", displayNewIcon);
    }
    /// <summary>
    /// Formats seconds as HH:MM and drops leftover seconds. For example, 3725 gives 62 minutes,
    /// which is hour 1 and minute 2, so "01:02". Hours are not capped, so 360000 gives "100:00".
    /// </summary>
    public string ConvertExpUpTimeToString(int remainedTimeSecs) {
        int allMins = remainedTimeSecs / 60;
        int minute = allMins % 60;
        int hour = allMins / 60;

        return hour.ToString("D2") + ":" + minute.ToString("D2");
    }

    // functions for camera moving
    private void InitBackgroundCamera() {
        // Fetches the scene's system camera named "MainCamera"; this can leave BackgroundCamera
        // null.
        BackgroundCamera = SceneSystem.GetSystemObject<Camera>("MainCamera");
    }

    private Camera GetBackgroundCamera() {
        return BackgroundCamera;
    }

    private void OnGameStartButton(GuiButton button) {
        GoBattleRegion();
    }

    void OnTownButton(GuiButton button) {
        GoTownRegion();
    }

    /// <summary>
    /// Jumps the scroll point to the battle end of the range. UpdateStartButton then moves the
    /// camera and may flip BackgraoundIsTown, and SetActiveStartButton re-syncs the start and town
    /// buttons with the flag.
    /// </summary>
    private void GoBattleRegion() {
        if (null == BackgroundCamera) {
            return;
        }

        var cameraPos = MainMenuCameraScrollerComponent.GetScrollingPoint();
        cameraPos.x = CameraHorizontalRange.y;
        MainMenuCameraScrollerComponent.SetScrollingPoint(cameraPos);
        UpdateStartButton();
        this.SetActiveStartButton();
    }

    /// <summary>
    /// Mirror of GoBattleRegion: it jumps the scroll point to the town end of the range.
    /// </summary>
    private void GoTownRegion() {
        if (null == BackgroundCamera) {
            return;
        }

        var cameraPos = MainMenuCameraScrollerComponent.GetScrollingPoint();
        cameraPos.x = CameraHorizontalRange.x;
        MainMenuCameraScrollerComponent.SetScrollingPoint(cameraPos);
        UpdateStartButton();
        this.SetActiveStartButton();
    }

    /// <summary>
    /// Copies the scroll x onto the camera, then flips the region flag with hysteresis. With a
    /// range of (0, 100), the town region switches to battle once x passes 77, and the battle
    /// region switches back to town once x drops below 33. Between those points the flag keeps its
    /// value, so small drags do not flicker the buttons.
    /// </summary>
    private void UpdateStartButton() {
        // Actuall moving camera
        if (null != MainMenuCameraScrollerComponent) {
            var pos = BackgroundCamera.transform.position;
            pos.x = MainMenuCameraScrollerComponent.GetScrollingPoint().x;
            BackgroundCamera.transform.position = pos;
        }

        if (BackgraoundIsTown) {
            var ApproxTargetX = CameraHorizontalRange.x + (CameraHorizontalRange.y - CameraHorizontalRange.x) * 0.77f;
            if (ApproxTargetX < BackgroundCamera.transform.position.x) {
                BackgraoundIsTown = false;
                SetActiveStartButton();
            }
        } else {
            var ApproxTargetX = CameraHorizontalRange.x + (CameraHorizontalRange.y - CameraHorizontalRange.x) * 0.33f;
            if (BackgroundCamera.transform.position.x < ApproxTargetX) {
                BackgraoundIsTown = true;
                SetActiveStartButton();
            }
        }
    }

    /// <summary>
    /// Shows the start button only in the town region and the town button only in the battle
    /// region.
    /// </summary>
    private void SetActiveStartButton() {
        GameObjectActiveSetter.SetActive(transform, "RightTopAnchor/GameStartButton", BackgraoundIsTown);
        GameObjectActiveSetter.SetActive(transform, "TownButton", !BackgraoundIsTown);
    }

    /// <summary>
    /// Rebuilds the chat preview only when the chat revision changes. When there is no last
    /// message, or no text can be made from it, the preview is cleared to an empty string.
    /// </summary>
    private void UpdateChattingText() {
        AttackOnChatting attackOnChatting = AttackOnChatting.GetAttackOnChatting();
        if (ChatInternalRevision == attackOnChatting.GetChatInternalRevision()) {
            return;
        }
        ChatInternalRevision = attackOnChatting.GetChatInternalRevision();

        string chattingText = string.Empty;
        AttackOnChatting.Message recentMessage = attackOnChatting.GetLastMessage();
        if (null != recentMessage) {
            MultiLanguage.ProperLangText textResource = ChattingMenu.StaticMakeMessageToChattingText(recentMessage);
            if (null != textResource) {
                chattingText = textResource.Text;
            }
        }

        TextMeshSetter.SetText(transform, "ChattingButton/ChattingText", chattingText);
    }

    /// <summary>
    /// Creates the target menu inactive, so the caller can configure it before it appears. Once the
    /// root HTTP packet's traffic clears, OnExitAfterNetwrokClearing activates it and destroys this
    /// main menu.
    /// </summary>
    public GameObject GoOtherMenu(GameObject menuPrefab) {
        if (null == menuPrefab) {
            return null;
        }

        GoingMenuInstance = Instantiate(menuPrefab) as GameObject;
        GoingMenuInstance.SetActive(false);

        NetworkClearingWaiter.WaitNetworkClearing(HttpToGameServer.GetRootHttpPacket(), OnExitAfterNetwrokClearing);

        return GoingMenuInstance;
    }

    // Make back if goingMenu is controlled by GoOtherMenu function
    private void OnExitAfterNetwrokClearing(HttpPacket httpPacket) {
        if (null != GoingMenuInstance) {
            GoingMenuInstance.SetActive(true);
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Returns the id of the tutorial due on the main menu. Callers treat string.Empty as none due.
    /// </summary>
    private string FindMainMenuTutorialNow() {
        var tutorialManager = TutorialManager.GetTutorialManager();

        var needTutorialId = tutorialManager.FindTutorialOnMainMenu();

        return needTutorialId;
    }

    /// <summary>
    /// Posts the client-side storage report built by ServerStorageForClient together with the user
    /// id, and nothing is sent when the report is null. The packet is handed to an HttpEventDialog,
    /// which tracks it while it is posting.
    /// </summary>
    private void SendClearedTutorialToServer() {
        JSONObject sendData = ServerStorageForClient.MakeServerReportingSendData();
        if (null == sendData) {
            return;
        }

        JSONObject rootJson = new JSONObject();
        rootJson.AddField("user_id", GameInfo.GetMyUserId());
        rootJson.AddField("client_storages", sendData);

        HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/storages_for_client/set", rootJson, post_storages_for_client_set);

        HttpEventDialog eventDialog = HttpEventDialog.CreateHttpEventDialog();
        eventDialog.AddPostingObject(httpPacket.gameObject);
    }

    private void post_storages_for_client_set(HttpPacket httpPacket) {
    }

    //
    // Send clear story
    //
    private void SendClearStoryToServer() {
        // Posts the story storage key so the server clears it. The reply handler below then
        // rebuilds local story data from the schema.
        JSONObject rootJson = new JSONObject();
        rootJson.AddField("user_id", GameInfo.GetMyUserId());

        rootJson.AddField("storage_key", StoryManager.StorageKeyName);

        HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/storages_for_client/key_storage/clear", rootJson, post_storages_for_client_key_storage_clear);

        HttpEventDialog eventDialog = HttpEventDialog.CreateHttpEventDialog();
        eventDialog.AddPostingObject(httpPacket.gameObject);
    }

    private void post_storages_for_client_key_storage_clear(HttpPacket httpPacket) {
        // Resets local story progress only after the server has answered the clear request.
        StoryManager.GetStoryManager().InitializeStoryDataFromStorySchema();
    }

    /// <summary>
    /// Receives messages from AppExiter. "SetTopGui" needs no action here, and "OnBackKey" opens
    /// the exit dialog.
    /// </summary>
    public void OnCallByAppExiter(string message) {
        switch (message) {
            case "SetTopGui":
                break;
            case "OnBackKey":
                OnBackKey();
                break;
        }
    }

    public void OnBackKey() {
        DisplayExitDialog();
    }

    /// <summary>
    /// Spawns the exit confirmation dialog unless the prefab is missing or a dialog is already
    /// open. Its buttons come back through OnDialogButton under the id "Dialog_ExitApplication".
    /// </summary>
    public void DisplayExitDialog()
    {
        if (null == ExitDialogPrefab) {
            return;
        }

        if (null != ExitDialog) {
            // already exist
            return;
        }

        ExitDialog = GameObject.Instantiate(ExitDialogPrefab) as GameObject;
        if (null != ExitDialog) {
            MessageDialog messageDialog = ExitDialog.GetComponent<MessageDialog>();
            if (null != messageDialog) {
                messageDialog.SetCaller(gameObject);
                messageDialog.SetDialogButtonDelegate(OnDialogButton);
            }
        }
    }

    /// <summary>
    /// Network-clearing callback for the exit dialog's OK button. The packet argument is not used.
    /// </summary>
    private void QuitAfterNetworkClearing(HttpPacket httpPacket) {
        Application.Quit();
        CDebug.Log("application is quit");
    }
}
