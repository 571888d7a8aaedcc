/*
 * Halts every character registered under CharacterId and puts it into the idle state when the
 * action enters. StopType then decides whether the halted character may still be pushed by
 * external forces. Targets come from FindTargetCharacter, which skips missing objects and objects
 * without a Character.
 */
using System.Collections.Generic;

public class CinemaAction_CharacterIdle : CinemaAction
{
    /// <summary>
    /// DONT_MOVE also makes the character ignore external pushes; IDLE allows them again.
    /// </summary>
    public enum STOP_TYPE
    {
        DONT_MOVE,
        IDLE,
    }

    public string CharacterId;
    public STOP_TYPE StopType = STOP_TYPE.IDLE;

    //------------------------------------------------------------------------------------
    public CinemaAction_CharacterIdle()
    {
    }

    //------------------------------------------------------------------------------------
    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        base.EnterCinemaAction(cinemaDialog, sequence, parentAction);

        List<Character> targetCharacterList = FindTargetCharacter(cinemaDialog, CharacterId);
        if (targetCharacterList != null)
        {
            foreach (Character targetCharacter in targetCharacterList)
            {
                // Both external and internal movement commands are stopped before the state
                // change, so no pending movement carries into idle.
                targetCharacter.CharacterMovement.Command_ExternalStop();
                targetCharacter.CharacterMovement.Command_InternalStop();

                targetCharacter.StateManager.ChangeState(CharacterStateIdle.MakeStateParams());

                // The push flag is always set explicitly, so a later IDLE undoes an earlier
                // DONT_MOVE on the same character.
                if (StopType == STOP_TYPE.DONT_MOVE)
                    targetCharacter.CharacterMovement.IgnoreExternalPush = true;
                else if (StopType == STOP_TYPE.IDLE)
                    targetCharacter.CharacterMovement.IgnoreExternalPush = false;
            }
        }
    }

    //------------------------------------------------------------------------------------
    private List<Character> FindTargetCharacter(CinemaDialog cinemaDialog, string cinemaObjectId)
    {
        // Returns null, not an empty list, when no Character is found.
        List<Character> characterList = null;
        List<CinemaDialog.CinemaObject> cinemaObjectList = cinemaDialog.FindCinemaObjects(cinemaObjectId);
        if (cinemaObjectList == null)
            return null;

        foreach (CinemaDialog.CinemaObject cinemaObject in cinemaObjectList)
        {
            if (cinemaObject.SpawnedObject == null)
                continue;

            Character targetCharacter = cinemaObject.SpawnedObject.GetComponent<Character>();
            if (targetCharacter == null)
                continue;

            if (characterList == null)
                characterList = new List<Character>();

            characterList.Add(targetCharacter);
        }

        return characterList;
    }
}
