/*
 * Feeds each battle character's StageMainSkillUi, found as child SkillUiN, where N is the
 * character's position in the player's current battle list. RefreshUi does a full setup for each
 * slot, and RefreshRealtimeUi runs every frame from Update. A separate set of enable flags, one
 * per ENABLE_ALL_BUTTONS_TYPE, records whether each type allows the buttons. The static helpers
 * reach the instance by name under UiBoxes.
 */
using UnityEngine;
using System.Collections.Generic;

public class StageSkillUis : MonoBehaviour
{
    // Static Members ==================================================

    public enum ENABLE_ALL_BUTTONS_TYPE : int
    {
        /// <summary>
        /// These values index EnableAllButtons. MAX is the count of real types and the loop bound
        /// in IsEnabledAllButtons, so a new type needs a matching array entry.
        /// </summary>
        ULTIMATE_SKILL = 0,
        TROOP_STATE,

        MAX
    };

    // Static Methods ==================================================

    public static void StaticSetAllButtonsEnable(
        ENABLE_ALL_BUTTONS_TYPE allButtonsType, bool enableButton)
    {
        // Does nothing when the panel is not found under UiBoxes.
        GameObject stageSkillUis
            = GetStagekillUis();

        if (stageSkillUis != null)
        {
            StageSkillUis stageSkills
                = stageSkillUis.GetComponent<StageSkillUis>();

            stageSkills.SetAllButtonsEnable(allButtonsType, enableButton);
        }
    }

    // Members =========================================================

    private bool[] EnableAllButtons = new bool[] { true, true };

    // Member Methods ==================================================

    public void SetAllButtonsEnable(ENABLE_ALL_BUTTONS_TYPE allButtonsType, bool enableButton)
    {
        // The realtime refresh runs at once, so the change shows this frame rather than at the
        // next Update.
        EnableAllButtons[(int)allButtonsType] = enableButton;

        RefreshRealtimeUi();
    }

    public bool IsEnabledAllButtons()
    {
        // Returns true only if no type has disabled the buttons; a single false flag makes it
        // return false.
        for (int typeIndex = 0; typeIndex < (int)ENABLE_ALL_BUTTONS_TYPE.MAX; ++typeIndex)
        {
            if (EnableAllButtons[typeIndex] == false)
            {
                return false;
            }
        }

        return true;
    }

    // Ui 관련 =========================================================

    public static GameObject GetStagekillUis()
    {
        Transform uiBoxes = UiBoxes.GetUiBoxes();

        if (uiBoxes == null)
        {
            return null;
        }

        Transform stageSkillUis = uiBoxes.Find("StageSkillUis");
        if (stageSkillUis == null)
        {
            return null;
        }

        return stageSkillUis.gameObject;
    }

    // Events ==========================================================

    void Update()
    {
        RefreshRealtimeUi();
    }

    // Member Methods ==================================================

    private void RefreshRealtimeUi()
    {
        PlayerManager playerManager
            = GameInfo.GetPlayerManager();

        Player player = playerManager.GetMe();

        List<DbCharacterInfo> troop
            = player.ClientUserData.FindCurrentGameBattleInCharacters();

        // Null troop entries are skipped without shifting later indexes, so each character keeps
        // the slot of its list position.
        for (int index = 0; index < troop.Count; ++index)
        {
            DbCharacterInfo dbCharacterInfo = troop[index];

            if (dbCharacterInfo == null)
            {
                continue;
            }

            Transform skillUiTr = this.transform.Find("SkillUi"+index);
            if(skillUiTr != null)
            {
                GameObject skillUiObject = skillUiTr.gameObject;

                StageMainSkillUi skillUi
                    = skillUiObject.GetComponent<StageMainSkillUi>();

                Character character
                    = player.PlayerTroop.FindCharacter(dbCharacterInfo.character_id);

                // A listed character with no matching Character in the troop leaves its slot
                // untouched this frame.
                if (character == null)
                {
                    continue;
                }

                skillUi.RefreshRealtimeUi(character);
            }
        }
    }

    public static void StaticRefreshUi()
    {
        GameObject stageSkillUis = GetStagekillUis();

        if (stageSkillUis != null)
        {
            StageSkillUis stageSkills = stageSkillUis.GetComponent<StageSkillUis>();

            stageSkills.RefreshUi();
        }
    }

    public void RefreshUi()
    {
        PlayerManager playerManager
            = GameInfo.GetPlayerManager();

        Player player = playerManager.GetMe();
        List<DbCharacterInfo> troop
            = player.ClientUserData.FindCurrentGameBattleInCharacters();
        DbCharacterInfo troopLeader
            = player.ClientUserData.FindCurrentGameBattleInLeader();

        for (int index = 0; index < troop.Count; ++index)
        {
            DbCharacterInfo dbCharacterInfo = troop[index];

            if (dbCharacterInfo == null)
            {
                continue;
            }

            Transform skillUiTr = this.transform.Find("SkillUi"+index);
            if (skillUiTr != null)
            {
                GameObject skillUiObject = skillUiTr.gameObject;

                StageMainSkillUi skillUi
                    = skillUiObject.GetComponent<StageMainSkillUi>();

                Character character
                    = player.PlayerTroop.FindCharacter(dbCharacterInfo.character_id);
                // Unlike the realtime path, the lookup result is passed on even when no character
                // is found.
                skillUi.RefreshUi(character);
            }
        }
    }
}
