/*
 * Moves the owner vertically back to its flying height, reusing its parent CharacterStateMove for
 * animation on entry and cleanup on exit. It returns to idle when the owner has an unmovable spell
 * or the internal force reports the movement done.
 */
using UnityEngine;

public class CharacterStateMoveBackMyPosition : CharacterState
{
    private CharacterStateMove StateMove;

    public override CharacterStateParams OnEnterState()
    {
        if (StateManager.OwnerCharacter == null) {
            return null;
        }

        // ParentState is cast to CharacterStateMove, so this state must be nested under a move
        // state; the parent's enter and exit are called directly from here.
        StateMove = (CharacterStateMove)ParentState;
        StateMove.OnEnterState();

        // The axis follows the sign of the height difference. For example, a FlyingHeight of 3 at
        // y 1 gives (0,2,0), normalized to (0,1,0), so the owner moves up toward y 3; a zero
        // difference normalizes to a zero axis.
        float movePositionY = (StateManager.OwnerCharacter.FlyingHeight - StateManager.OwnerCharacter.transform.position.y);
        Vector3 moveAxis = new Vector3(0, movePositionY, 0);
        StateManager.OwnerCharacter.CharacterMovement.Command_MoveToAxisPosition(moveAxis.normalized,
                                                                                 new Vector3(0, StateManager.OwnerCharacter.FlyingHeight, 0),
                                                                                 CharacterMovement.GetCurrentSpeed(StateManager.OwnerCharacter),
                                                                                 14.0f);
        return null;
    }

    public override CharacterStateParams OnUpdateState()
    {
        // Without params the state only waits, checking neither spells nor movement.
        if (StateParams == null) {
            return null;
        }

        if (StateManager.OwnerCharacter.HasUnmovableSpell()) {
            return CharacterStateIdle.MakeStateParams();
        }

        if (StateManager.OwnerCharacter.CharacterMovement.InternalForce.MovementIsDone) {
            return CharacterStateIdle.MakeStateParams();
        }

        return null;
    }

    public override void OnExitState()
    {
        StateMove.OnExitState();
    }

    public override CHARACTER_AI_PATTERN GetClassAiPattern() { return CHARACTER_AI_PATTERN.AI_MOVE_BACK_MY_POSITION; }

    public static CharacterStateParams MakeStateParams()
    {
        return new CharacterStateParams { AiPattern = CHARACTER_AI_PATTERN.AI_MOVE_BACK_MY_POSITION };
    }

    // packet sniffing for PvP
    public static CharacterStateParams NewStateParams()
    {
        return new CharacterStateParams { AiPattern = CHARACTER_AI_PATTERN.AI_MOVE_BACK_MY_POSITION };
    }
} // CharacterStateMoveBackMyPosition
