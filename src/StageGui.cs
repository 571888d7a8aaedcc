/*
 * Dispatches GUI button presses by ButtonId to stage, timer, player settings and virtual pad
 * handlers. OnButtonDown handles the puzzle, character skill and creature skill buttons, splitting
 * compound IDs on dots. OnButtonUp matches whole IDs for the quit, pause, speed, result and pad
 * buttons. Stage-level work is forwarded to the current GameStage when one exists. Speed and
 * auto-play state live in GameInfo and the user data, so each press reads the current value and
 * writes the next one.
 */
using UnityEngine;

// Stage와 함께 사는 GUI는 여기에 처리한다.
public class StageGui
{
    //---------------------------------------------------------------------
    public static void OnButtonDown(GuiButton button)
    {
        string buttonId = button.ButtonId;

        // Splitting lets compound IDs carry arguments: "SkillButton.1.2" gives ["SkillButton",
        // "1", "2"]. An ID without a dot gives one section holding the whole ID.
        string[] sections = buttonId.Split(new char[] { '.' });

        // The full ID is tested first, so only an exact "PuzzleButton" goes to the stage.
        if (button.ButtonId == "PuzzleButton")
        {
            GameStage gameStage = GameStage.GetGameStage();
            if (gameStage != null)
            {
                gameStage.OnPuzzleButtonDown(button);
            }
        }

        else if (sections[0] == "SkillButton")
        {
            // Exactly three sections are required. TryParse yields 0 on failure, so
            // "SkillButton.a.2" still runs with troopIndex 0 instead of being rejected.
            if (sections.Length == 3)
            {
                int troopIndex;
                int.TryParse(sections[1], out troopIndex);
                int skillIndex;
                int.TryParse(sections[2], out skillIndex);

                // OnCharacterSkill identifies the character and skill from the button's
                // UserExtendId.
                OnCharacterSkill(button, troopIndex, skillIndex);
            }
        }

        else if(sections[0] == "CreatureSkillButton")
        {
            // Any ID whose first section is CreatureSkillButton matches, whatever follows the
            // first dot.
            OnCreatureSkill(button);
        }
    }
    //---------------------------------------------------------------------
    public static void OnButtonUp(GuiButton button)
    {
        // Release events compare whole IDs without splitting.
        string buttonId = button.ButtonId;

        if (buttonId == "QuitButton")
        {
            OnQuitButton();
        }

        else if (buttonId == "AutoPlayButton")
        {
            OnAutoPlayButton(button);
        }

        else if (buttonId == "PauseButton")
        {
            OnPauseButton();
        }
        else if (buttonId == "ContinueButton")
        {
            OnContinueInPausedDialog();
        }

        else if (buttonId == "ExitButton")
        {
            OnExitInPausedDialog();
        }


        else if (buttonId == "X2Button")
        {
            OnX2Button();
        }

        else if (buttonId == "X16Button")
        {
            OnX16Button();
        }

        else if (buttonId == "StageResultNextButton" ||
            buttonId == "StageResultAgainButton" ||
            buttonId == "StageResultHomeButton" ||
            buttonId == "StageResultTroopBattleButton" ||
            buttonId == "StageResultQuestButton")
        {
            GameStage gameStage = GameStage.GetGameStage();
            if (gameStage != null)
            {
                // All five result buttons are forwarded with the button itself, and GameStage
                // tells them apart.
                gameStage.OnStageEventButton(button);
            }
        }

        else if (buttonId == "VPadFixedButton")
        {
            VPadFixedButton(button);
        }

        else if (buttonId == "VPadDirButton")
        {
            VPadDirButton(button);
        }

        else if (buttonId == "VPadDisplayButton")
        {
            VPadDisplayButton(button);
        }

    }

    //---------------------------------------------------------------------
    static void OnQuitButton()
    {
        Application.Quit();
    }

    static void OnAutoPlayButton(GuiButton button)
    {
        bool bNowAutoPlayMode = false;
        GameInfo gameInfo = GameInfo.GetGameInfo();
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player me = playerManager.GetMe();
        if(gameInfo != null)
        {            
            // The current mode is read from the user's stored auto_play value, where 1 means on,
            // and the press flips it. The button visual is updated to match.
            bNowAutoPlayMode = me.ClientUserData.DbUserInfo.auto_play == 1;
        }

        Troop troop = me.PlayerTroop;

        if (bNowAutoPlayMode == true)
        {
            gameInfo.SetAutoPlayMode(false);
            StageFunctionButtonsUi.StaticSetAutoButtonState(button, false);

            CDebug.Log("auto play Off");
        }
        else
        {
            gameInfo.SetAutoPlayMode(true);
            CDebug.Log("auto play On");
            StageFunctionButtonsUi.StaticSetAutoButtonState(button, true);
        }
    }

    // 버튼용 진짜 Pause 기능
    static public void OnPauseButton()
    {
        MultiplayGame multiplayGame = MultiplayGame.GetMultiplayGame();
        if (multiplayGame == null)
        {
            // Time is frozen only when no MultiplayGame exists; in multiplayer the dialog opens
            // but play keeps running.
            GameTimer.SetPause(true);
        }

        GameObject dialogUiObject = StagePauseDialogUi.GetStagePauseDialogUi();
        if (dialogUiObject == null) return;

        StagePauseDialogUi pausedDialog = dialogUiObject.GetComponent<StagePauseDialogUi>();
        if (pausedDialog == null) return;

        // An already open dialog returns early, so EnterDialogUi is not run twice; the timer pause
        // above has already happened by then.
        if (pausedDialog.gameObject.activeSelf == true) return;

        pausedDialog.gameObject.SetActive(true);
        pausedDialog.EnterDialogUi();

    }
    //---------------------------------------------------------------------
    public static void OnContinueInPausedDialog()
    {
        GameObject dialogUiObject = StagePauseDialogUi.GetStagePauseDialogUi();
        if (dialogUiObject == null) return;

        StagePauseDialogUi pausedDialog = dialogUiObject.GetComponent<StagePauseDialogUi>();
        if (pausedDialog == null) return;

        pausedDialog.gameObject.SetActive(false);

        pausedDialog.ExitDialogUi();

        // This unpauses every time, including in multiplayer where OnPauseButton did not pause.
        GameTimer.SetPause(false);
    }

    static void OnExitInPausedDialog()
    {        
        // Leaving the stage needs a SceneEnter object with a StageEnter component; without one,
        // the press does nothing.
        GameObject stageEnterObject = TagFactory.GetNamedObject("SceneEnter");
        if (stageEnterObject == null) return;

        StageEnter stageEnter = stageEnterObject.GetComponent<StageEnter>();
        if (stageEnter == null) return;

        GameStage gameStage = GameStage.GetGameStage();
        if (gameStage != null)
        {
            gameStage.OnExitStageByUser();
        }
    }

    //---------------------------------------------------------------------
    static void OnX2Button()
    {
        // Each press steps one level. The level goes 0 to 1 to 2 to 3, and 3 wraps to 0, giving
        // 1x, 1.5x, 2x, 4x and back to 1x.
        float[] speedLevels = new float[]{1.0F, 1.5F, 2.0F, 4.0F};

        int curLevel = 0;
        GameInfo gameInfo = GameInfo.GetGameInfo();
        if (gameInfo != null)
        {
            curLevel = gameInfo.PlaySpeedLevel;
        }

        curLevel++;
        if (curLevel > 3) curLevel = 0;

        float timeScale = speedLevels[curLevel];
        GameTimer.SetTimeScale(timeScale);

        // Storing the level in GameInfo lets the next press continue from it.
        gameInfo.PlaySpeedLevel = curLevel;

        CDebug.Log("Speed = " + timeScale);
    }

    //---------------------------------------------------------------------
    static void OnX16Button()
    {
        // 16배속은 기본 x2에서는 나오지 못 하도록 편의상 했다.
        GameTimer.SetTimeScale(16.0F);
    }

    //---------------------------------------------------------------------
    // user extended Id 는 character_id.skilltree.chainCount 형태로 되어있다
    static void OnCharacterSkill(GuiButton button, int characterIndex, int skillButtonIndex)
    {
        // Checks run from the cheapest to the most specific: button state, stage state, troop, ID
        // parsing, character, input enable, owned tree. Each failed check drops the press
        // silently.
        if (button.GetButtonState() == BUTTON_STATE.DIMMED) return;

        GameStage gameStage = GameStage.GetGameStage();
        if (gameStage == null) return;

        // 스킬을 사용할 수 없는 상태
        if (!gameStage.IsSkillUsefulState()) return;

        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player me = playerManager.GetMe();
        Troop troop = me.PlayerTroop;
        if (troop == null) return;

        // Extra sections past the third are ignored. For example, "42.TreeA.1" gives character 42,
        // skill tree TreeA and chain count 1.
        string[] sections = button.UserExtendId.Split(new char[] { '.' });
        if (sections.Length < 3) return;
        string strCharacterId = sections[0];
        ulong characterId = 0;
        if (!ulong.TryParse(strCharacterId, out characterId)) return;
        string skillTreeName = sections[1];
        string strChainCount = sections[2];
        int chainCount = 0;
        if (!int.TryParse(strChainCount, out chainCount)) return;

        Character character = troop.FindCharacter(characterId);
        if (character == null) return;

        // The stage is told about the controlled character before the input-enable check, so this
        // happens even when the skill is then refused.
        if (character.IsControllingCharacter == true)
        {
            gameStage.OnMainCharacterIsControlling();
        }

        if (character.IsSkillInputEnable() == false) return;

        if (skillTreeName == string.Empty) return;

        SkillTree skillTree = character.FindCharacterOnwedSkillTree(skillTreeName);
        if (skillTree == null) return;

        bool bPlayingNextContinuousSkill = false;
        Character.CharacterOwnedSkill playingOwnedSkill = character.GetPlayingOwnedSkill();
        if (playingOwnedSkill != null)
        {
            SkillTree playingSkillTree = playingOwnedSkill.SkillTreeDataPrefab.FindSkillTree();
            if (playingSkillTree != null)
            {
                // The playing skill counts as the same skill only when its tree GameObject name
                // and its chain count both match the request.
                if (playingSkillTree.gameObject.name == skillTreeName)
                {
                    if (playingOwnedSkill.ChainSkillInfoPrefab.ChainCount == chainCount)
                    {
                        // 스킬이 막 끝났는데 연계스킬 발동중.....이면 다른 곳에서 처리한다.
                        playingOwnedSkill.AttachedSkill.TriggerContinuousActionInput();

                        bPlayingNextContinuousSkill = playingOwnedSkill.AttachedSkill.TriggerContinuousAction();
                    }
                }
            }
        }

        // Any other case, including a continuous action that reports false, starts the requested
        // skill directly.
        if(bPlayingNextContinuousSkill == false)
        {
            character.ForceRunSkillManualy(skillTreeName, chainCount);
        }
    }
    //---------------------------------------------------------------------
    static void OnCreatureSkill(GuiButton button)
    {
        if (button.GetButtonState() == BUTTON_STATE.DIMMED) 
        {
            return; 
        }
        GameStage gameStage = GameStage.GetGameStage();
        if (gameStage == null) return;

        // 스킬을 사용할 수 없는 상태
        if (!gameStage.IsSkillUsefulState()) 
        {
            return; 
        }
        
        // The SP bar is refreshed right after the skill so the button UI reflects the cost.
        gameStage.OnCreatureSkill();
        StageCreatureSkillUi ui = StageCreatureSkillUi.StaticGetComponent();
        if (ui != null)
        {
            ui.UpdateSpBar();
        }
    }

    //---------------------------------------------------------------------
    static void SpawnStageLevelUpUi()
    {
        PrefabFactory factory = PrefabFactory.GetFactory();
        GameObject dialogUi = factory.CreatePrefab("StageLevelUpUi");
        if (dialogUi != null)
        {
            // The new UI is placed relative to the UiBoxes anchor.
            LocateToGuid3d(dialogUi);
        }
    }

    //---------------------------------------------------------------------
    static void LocateToGuid3d(GameObject spawnedObject)
    {
        Transform uiBoxTrans = UiBoxes.GetUiBoxes();
        if (uiBoxTrans == null) return;

        // The spawned object's own position is treated as an offset. For example, a prefab at (0,
        // 10, 0) with the UI box at (500, 0, 0) ends up at (500, 10, 0). Without UiBoxes it stays
        // where it spawned.
        Vector3 guid3dPos = uiBoxTrans.position + spawnedObject.transform.position;

        spawnedObject.transform.position = guid3dPos;
    }

    //-------------------------------------------------------------------------
    static void VPadFixedButton(GuiButton button)
    {
        VirtualPad virtualPad = SceneSystem.GetSystemObject<VirtualPad>("UserController");
        if (virtualPad == null) return;

        // Toggles between fixed and floating, and any other value becomes FIXED.
        if (virtualPad.PadCenterType == VirtualPad.PAD_CENTER_TYPE.PAD_CENTER_FIXED)
        {
            virtualPad.PadCenterType = VirtualPad.PAD_CENTER_TYPE.PAD_CENTER_FLOATING;
        }
        else
        {
            virtualPad.PadCenterType = VirtualPad.PAD_CENTER_TYPE.PAD_CENTER_FIXED;
        }

        TextMeshSetter.SetText(button.transform, "Text", virtualPad.PadCenterType.ToString());
    }

    //-------------------------------------------------------------------------
    static void VPadDirButton(GuiButton button)
    {
        VirtualPad virtualPad = SceneSystem.GetSystemObject<VirtualPad>("UserController");
        if (virtualPad == null) return;

        // Toggles between eight-direction and free; any value other than PAD_DIR_8 becomes
        // PAD_DIR_8.
        if (virtualPad.PadDirType == VirtualPad.PAD_DIR_TYPE.PAD_DIR_8)
        {
            virtualPad.PadDirType = VirtualPad.PAD_DIR_TYPE.PAD_DIR_FREE;
        }
        else
        {
            virtualPad.PadDirType = VirtualPad.PAD_DIR_TYPE.PAD_DIR_8;
        }

        TextMeshSetter.SetText(button.transform, "Text", virtualPad.PadDirType.ToString());
    }

    static void VPadDisplayButton(GuiButton button)
    {
        VirtualPad virtualPad = SceneSystem.GetSystemObject<VirtualPad>("UserController");
        if (virtualPad == null) return;

        // Cycles NONE, CURSOR, DIR_CURSOR, DIR; from DIR no branch matches, so the value stays
        // DIR.
        if (virtualPad.PadDisplayType == VirtualPad.PAD_DISPLAY_TYPE.PAD_DISPLAY_NONE)
        {
            virtualPad.PadDisplayType = VirtualPad.PAD_DISPLAY_TYPE.PAD_DISPLAY_CURSOR;
        }
        else if (virtualPad.PadDisplayType == VirtualPad.PAD_DISPLAY_TYPE.PAD_DISPLAY_CURSOR)
        {
            virtualPad.PadDisplayType = VirtualPad.PAD_DISPLAY_TYPE.PAD_DISPLAY_DIR_CURSOR;
        }
        else if (virtualPad.PadDisplayType == VirtualPad.PAD_DISPLAY_TYPE.PAD_DISPLAY_DIR_CURSOR)
        {
            virtualPad.PadDisplayType = VirtualPad.PAD_DISPLAY_TYPE.PAD_DISPLAY_DIR;
        }

        // The label shows the raw enum name produced by ToString.
        TextMeshSetter.SetText(button.transform, "Text", virtualPad.PadDisplayType.ToString());
    }
}
