/*
 * Makes every character registered under CharacterId run a skill, chosen either by name or by the
 * slot it is attached to. Enter starts the skill through RunSkill. When WaitingToFinish is set,
 * UpdateCinemaAction polls CheckFinish until no target is playing an owned skill. The action exits
 * only once that and the base delay are both done.
 */
using System.Collections.Generic;
using UnityEngine;

public class CinemaAction_CharacterRunSkill : CinemaAction
{
    /// <summary>
    /// NAMED_SKILL runs SkillName as given; BASIC_SKILL and MAIN_SKILL ignore SkillName and run
    /// whatever skill the character has in that slot.
    /// </summary>
    public enum SKILL_NAME_TYPE
    {
        NAMED_SKILL,
        BASIC_SKILL,
        MAIN_SKILL,
    }

    //------------------------------------------------------------------------------------
    public string CharacterId;
    public SKILL_NAME_TYPE SkillNameType;
    public string SkillName;

    //------------------------------------------------------------------------------------
    public bool WaitingToFinish = false;

    //------------------------------------------------------------------------------------
    private bool IsFinished = false;

    //------------------------------------------------------------------------------------
    public CinemaAction_CharacterRunSkill()
    {
    }

    //------------------------------------------------------------------------------------
    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        base.EnterCinemaAction(cinemaDialog, sequence, parentAction);

        RunSkill(cinemaDialog, CharacterId, SkillName);

        if (WaitingToFinish)
        {
            // Reset on every entry so that a finished flag from an earlier run does not end this
            // one at once.
            IsFinished = false;
        }
    }

    //------------------------------------------------------------------------------------
    private void RunSkill(CinemaDialog cinemaDialog, string cinemaObjectId, string skillName)
    {
        List<CinemaDialog.CinemaObject> cinemaObjectList = cinemaDialog.FindCinemaObjects(cinemaObjectId);
        if (cinemaObjectList == null)
            return;

        foreach (CinemaDialog.CinemaObject cinemaObject in cinemaObjectList)
        {
            if (cinemaObject.SpawnedObject == null)
                continue;

            Character targetCharacter = cinemaObject.SpawnedObject.GetComponent<Character>();
            if (targetCharacter == null)
                continue;

            switch (SkillNameType)
            {
                case SKILL_NAME_TYPE.NAMED_SKILL:
                    // Every case calls ForceRunSkillManualyFaked with a raw skill name; the slot
                    // cases only change how that name is found.
                    targetCharacter.ForceRunSkillManualyFaked(skillName);
                    break;
                case SKILL_NAME_TYPE.BASIC_SKILL:
                    Character.CharacterOwnedSkill characterSkillBasic = targetCharacter.FindCharacterOnwedSkill(SKILL_ATTACHED_TYPE.SKILL_ATTACHED_BASIC);
                    // A character with no skill in the requested slot is left alone.
                    if (characterSkillBasic != null)
                        targetCharacter.ForceRunSkillManualyFaked(characterSkillBasic.RawSkillName);
                    break;
                case SKILL_NAME_TYPE.MAIN_SKILL:
                    Character.CharacterOwnedSkill characterSkillMain = targetCharacter.FindCharacterOnwedSkill(SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN);
                    if (characterSkillMain != null)
                        targetCharacter.ForceRunSkillManualyFaked(characterSkillMain.RawSkillName);
                    break;
            }
        }
    }

    //------------------------------------------------------------------------------------
    private bool CheckFinish(CinemaDialog cinemaDialog, string cinemaObjectId)
    {
        // An id with no objects counts as finished, so a waiting action does not stall on it.
        List<CinemaDialog.CinemaObject> cinemaObjectList = cinemaDialog.FindCinemaObjects(cinemaObjectId);
        if (cinemaObjectList == null)
            return true;

        foreach (CinemaDialog.CinemaObject cinemaObject in cinemaObjectList)
        {
            if (cinemaObject.SpawnedObject == null)
                continue;

            Character targetCharacter = cinemaObject.SpawnedObject.GetComponent<Character>();
            if (targetCharacter == null)
                continue;

            // A single target still playing an owned skill keeps the whole group unfinished;
            // objects without a Character are ignored.
            if (targetCharacter.GetPlayingOwnedSkill() != null)
                return false;
        }

        return true;
    }

    //------------------------------------------------------------------------------------
    public override void UpdateCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, out bool exitAction)
    {
        exitAction = false;

        bool delayFinished = false;
        base.UpdateCinemaAction(cinemaDialog, sequence, out delayFinished);

        bool skillFinished = true;
        // Without WaitingToFinish, skillFinished stays true and only the base delay decides when
        // the action exits.
        if (WaitingToFinish)
        {
            // Once CheckFinish reports true, the result is kept and the dialog is not queried
            // again for this run.
            if (IsFinished == false)
            {
                IsFinished = CheckFinish(cinemaDialog, CharacterId);
            }

            skillFinished = IsFinished;
        }

        if (delayFinished && skillFinished)
        {
            exitAction = true;
        }
    }
}
