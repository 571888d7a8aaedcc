/*
 * Moves one character registered under CharacterId to this action's position, either instantly or
 * by switching it into a move-to state. Enter picks the mode from MovingSpeed and sets IsArrived.
 * UpdateCinemaAction exits once the base delay is done and, when WaitingToFinish is set, once the
 * character's movement reports done. A missing character counts as already arrived.
 */
using UnityEngine;

public class CinemaAction_CharacterMove : CinemaAction
{
    // declare constant
    public const float ArrivedEpsilon = 5.0f;
    public const float DoneOnAfterTime = 5.0f;

    //------------------------------------------------------------------------------------
    public string CharacterId;
    public float MovingSpeed = 100.0f;

    //------------------------------------------------------------------------------------
    public bool WaitingToFinish = false;

    //------------------------------------------------------------------------------------
    private Character TargetCharacter = null;

    //------------------------------------------------------------------------------------
    private bool IsArrived = false;

    //------------------------------------------------------------------------------------
    public CinemaAction_CharacterMove()
    {
    }

    //------------------------------------------------------------------------------------
    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        base.EnterCinemaAction(cinemaDialog, sequence, parentAction);
        
        TargetCharacter = FindTargetCharacter(cinemaDialog, CharacterId);
        if (TargetCharacter == null)
        {
            // Marking arrival keeps a waiting action from blocking on a character that is not
            // there.
            IsArrived = true;
            return;
        }

        if (IsLocatedDirectly())
        {
            // The action's position is converted into the character's center position, and y is
            // raised by 1 before the character is placed there directly.
            Vector3 moveCenter = TargetCharacter.GetCharacterCenterPositionFromBasePosition(transform.position);
            moveCenter.y += 1;

            TargetCharacter.transform.position = moveCenter;
            IsArrived = true;
        }
        else
        {
            float doneOnAfterTime = DoneOnAfterTime;
            if (WaitingToFinish)
            {
                // A very large time limit, so the move-to state runs until the character reaches
                // the point; Update detects this through MovementIsDone.
                doneOnAfterTime = 1000000.0f;
                IsArrived = false;
            }

            Vector3 moveCenter = TargetCharacter.GetCharacterCenterPositionFromBasePosition(transform.position);


            // The state starts from the character's current position and uses the FLIP_TOWARD flip
            // command, and AI_IDLE is given as the behavior when the movement is done.
            CharacterStateMoveTo.CharacterStateMoveToParams moveParams = CharacterStateMoveTo.MakeStateParams_MoveToPoint(TargetCharacter.transform.position, moveCenter, MovingSpeed, ArrivedEpsilon, doneOnAfterTime, true,
                CharacterMovement.FLIP_COMMAND_TYPE.FLIP_TOWARD,
                CharacterStateMoveTo.AI_ON_MOVEMENT_IS_DONE.AI_IDLE);
            TargetCharacter.StateManager.ChangeState(moveParams);
        }
    }

    //------------------------------------------------------------------------------------
    private Character FindTargetCharacter(CinemaDialog cinemaDialog, string cinemaObjectId)
    {
        CinemaDialog.CinemaObject cinemaObject = cinemaDialog.FindCinemaObject(cinemaObjectId);
        if (cinemaObject == null)
            return null;

        if (cinemaObject.SpawnedObject == null)
            return null;

        Character targetCharacter = cinemaObject.SpawnedObject.GetComponent<Character>();

        return targetCharacter;
    }

    //------------------------------------------------------------------------------------
    public override void UpdateCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, out bool exitAction)
    {
        exitAction = false;

        bool delayFinished = false;
        base.UpdateCinemaAction(cinemaDialog, sequence, out delayFinished);

        bool moveFinished = true;
        if (WaitingToFinish)
        {
            if (IsArrived == false)
            {
                // The character is looked up again on each update while not arrived. If it is
                // missing, IsArrived keeps its value and the action keeps waiting.
                TargetCharacter = FindTargetCharacter(cinemaDialog, CharacterId);
                if (TargetCharacter != null)
                    IsArrived = TargetCharacter.CharacterMovement.InternalForce.MovementIsDone;
            }

            // Without WaitingToFinish, moveFinished stays true and only the base delay decides
            // when the action exits.
            moveFinished = IsArrived;
        }
        
        if(delayFinished && moveFinished)
        {
            exitAction = true;
        }
    }

    //------------------------------------------------------------------------------------
    private bool IsLocatedDirectly()
    {
        // Exact float comparison: only a speed of exactly 0 places the character directly.
        return (MovingSpeed == 0.0f);
    }
}
