/*
 * Runs one prepared movement command on the owner character and, when it finishes, chooses the
 * next state according to AiOnMovementIsDone. The params bundle the command, that follow-up rule
 * and a moving-back flag. Duplicate gives the copy its own duplicated command. Import rebuilds the
 * command by reading its MovementType first, so the matching command class is created before its
 * fields are filled. The static MakeStateParams_* helpers build specific InternalMovement command
 * params (a direction, a point, or formation targets) and wrap them with fixed or given follow-up
 * rules. Entry passes the moving-back flag to the parent move state before entering it.
 */
using UnityEngine;
using System;

public class CharacterStateMoveTo : CharacterState
{
    public enum AI_ON_MOVEMENT_IS_DONE
    {
        AI_NULL,            // does nothing, parent idle state must do.
        AI_IDLE,
        AI_THINK,
        /// <summary>
        /// Uses ThinkAgain rather than Think, and falls back to idle when it returns null.
        /// </summary>
        AI_THINK_DIRECT,
        AI_THINK_AND_IDLE,
        /// <summary>
        /// OnUpdateState's switch has no case for this value, so when movement is done it returns
        /// null exactly as AI_NULL does.
        /// </summary>
        AI_THINK_DIRECT_AND_IDLE,
    }

    public class CharacterStateMoveToParams : CharacterState.CharacterStateParams
    {
        /// <summary>
        /// Concrete command class chosen by the factory that built it; Import recreates it from its
        /// MovementType.
        /// </summary>
        public InternalMovement.CommandParams		MovementCommandParams;
        public AI_ON_MOVEMENT_IS_DONE				AiOnMovementIsDone;
        /// <summary>
        /// Handed to the parent move state before the parent's OnEnterState runs.
        /// </summary>
        public bool									MovingBack;

        public override CharacterStateParams Duplicate()
        {
            // The cast requires the base Duplicate to return this same runtime type. The copy then
            // gets the command's own duplicate instead of whatever the base copy holds.
            CharacterStateMoveToParams stateParams = (CharacterStateMoveToParams)base.Duplicate();
            stateParams.MovementCommandParams = MovementCommandParams.Duplicate();
            return stateParams;
        }

        public override JSONObject ExportToJsonObject(Character ownerCharacter)
        {
            JSONObject retObj = base.ExportToJsonObject(ownerCharacter);
            retObj.AddField("MovementCommandParams", MovementCommandParams.ExportToJsonObject());
            // Stored by name and parsed back with Enum.Parse, so renaming a member stops saved
            // data from loading. A missing key yields an empty string, which Enum.Parse rejects
            // with an exception.
            retObj.AddField("AiOnMovementIsDone", AiOnMovementIsDone.ToString());
            retObj.AddField("MovingBack", MovingBack);

            return retObj;
        }

        public override void ImportFromJsonObject(Character ownerCharacter, JSONObject jsonData)
        {
            base.ImportFromJsonObject(ownerCharacter, jsonData);

            JSONObject movementCommandParamsJsonObj = jsonData.GetField("MovementCommandParams");
            string movementTypeString = string.Empty;
            // The type must be known first because CreateCommandParams picks the command class
            // from it before the remaining fields are imported.
            movementCommandParamsJsonObj.GetField(ref movementTypeString, "MovementType", string.Empty);
            CharacterMovement.MOVEMENT_TYPE movementType = (CharacterMovement.MOVEMENT_TYPE)System.Enum.Parse(typeof(CharacterMovement.MOVEMENT_TYPE), movementTypeString);
            MovementCommandParams = InternalMovement.CreateCommandParams(movementType);
            MovementCommandParams.ImportFromJsonObject(movementCommandParamsJsonObj);

            string aiOnMovementIsDoneString = string.Empty;
            jsonData.GetField(ref aiOnMovementIsDoneString, "AiOnMovementIsDone", string.Empty);
            AiOnMovementIsDone = (AI_ON_MOVEMENT_IS_DONE)System.Enum.Parse(typeof(AI_ON_MOVEMENT_IS_DONE), aiOnMovementIsDoneString);
            jsonData.GetField(ref MovingBack, "MovingBack", false);
        }
    }

    CharacterStateMoveToParams ThisStateParams;
    CharacterStateMove StateMove;

    public CharacterStateMoveTo()
    {
    }

    public override CharacterState.CharacterStateParams OnEnterState()
    {
        ThisStateParams = (CharacterStateMoveToParams)StateParams;
        StateMove = (CharacterStateMove)ParentState;
        // Set before the parent's OnEnterState so the flag is already in place when the parent
        // enters.
        StateMove.SetMovingBack(ThisStateParams.MovingBack);
        StateMove.OnEnterState();

        // The parent has already been entered even when the owner is missing, but no command is
        // issued in that case.
        if (StateManager.OwnerCharacter == null) return null;

        // The command is handed over once; after this, the state only watches MovementIsDone.
        StateManager.OwnerCharacter.CharacterMovement.Command_MoveInternal(ThisStateParams.MovementCommandParams);

        return null;
    }

    public override CharacterState.CharacterStateParams OnUpdateState()
    {
        // The animation is refreshed every update, before the params and unmovable-spell guards.
        StateMove.UpdateMovingAnimation();

        if (StateParams == null)
        {
            return null;
        }

        // While the owner cannot move, finishing is never evaluated, so the state simply waits.
        if (StateManager.OwnerCharacter.HasUnmovableSpell())
        {
            // cannot moving.
            return null;
        }

        // AI_IDLE always goes idle. AI_THINK returns Think's result, which may be null and keep
        // this state. AI_THINK_AND_IDLE and AI_THINK_DIRECT fall back to idle when their brain
        // call returns null.
        if (StateManager.OwnerCharacter.CharacterMovement.InternalForce.MovementIsDone == true)
        {
            switch (ThisStateParams.AiOnMovementIsDone)
            {
                // The state stays even though movement has finished, leaving the next change to
                // other code.
                case AI_ON_MOVEMENT_IS_DONE.AI_NULL:
                    break;
                case AI_ON_MOVEMENT_IS_DONE.AI_IDLE:
                    return CharacterStateIdle.MakeStateParams();
                case AI_ON_MOVEMENT_IS_DONE.AI_THINK:
                    return StateManager.AiBrain.Think();
                case AI_ON_MOVEMENT_IS_DONE.AI_THINK_AND_IDLE:
                    {
                        CharacterStateParams retState = StateManager.AiBrain.Think();
                        if (retState != null)
                        {
                            return retState;
                        }
                        return CharacterStateIdle.MakeStateParams();
                    }
                case AI_ON_MOVEMENT_IS_DONE.AI_THINK_DIRECT:
                    {
                        CharacterStateParams retState = StateManager.AiBrain.ThinkAgain();
                        if (retState != null)
                        {
                            return retState;
                        }
                        return CharacterStateIdle.MakeStateParams();
                    }
            }
        }
        return null;
    }

    public override void OnExitState()
    {
        // Only the typed reference is cleared here; StateParams is left as it is.
        ThisStateParams = null;
        StateMove.OnExitState();
    }

    public override CHARACTER_AI_PATTERN GetClassAiPattern()
    {
        return CHARACTER_AI_PATTERN.AI_MOVE_TO;
    }

    /// <summary>
    /// The command object is stored as given, not copied.
    /// </summary>
    public static CharacterStateMoveToParams MakeStateParams(InternalMovement.CommandParams commandParams, bool movingBack, AI_ON_MOVEMENT_IS_DONE aiOnMovementIsDone)
    {
        return new CharacterStateMoveToParams()
        {
            AiPattern = CHARACTER_AI_PATTERN.AI_MOVE_TO,
            MovementCommandParams = commandParams,
            MovingBack = movingBack,
            AiOnMovementIsDone = aiOnMovementIsDone
        };
    }

    public static CharacterState.CharacterStateParams NewStateParams()
    {
        return new CharacterStateMoveToParams()
        {
            AiPattern = CHARACTER_AI_PATTERN.AI_MOVE_TO,
        };
    }

    /// <summary>
    /// Moves along world +x regardless of facing, passing 1000000 as both the arrival radius and
    /// the done-after time, with FLIP_TOWARD. It goes idle when the movement reports done.
    /// </summary>
    public static CharacterState.CharacterStateParams MakeStateParams_MoveForward(float speed)
    {
        InternalMovement.MoveTowardParams moveParam = InternalMovement.MoveTowardParams.MakeParams(Vector3.right, speed, 1000000.0f, 1000000.0f, true, CharacterMovement.FLIP_COMMAND_TYPE.FLIP_TOWARD);
        return CharacterStateMoveTo.MakeStateParams(moveParam, false, AI_ON_MOVEMENT_IS_DONE.AI_IDLE);
    }

    /// <summary>
    /// Speed 120, arrival radius 10 and done-after time 0.3, with MovingBack set. When done,
    /// ThinkAgain picks the next state, or idle if it returns null.
    /// </summary>
    public static CharacterStateMoveToParams MakeStateParams_MoveFlee(Vector3 fleeDirection)
    {
        InternalMovement.MoveTowardParams moveParam = InternalMovement.MoveTowardParams.MakeParams(fleeDirection, 120.0f, 10.0f, 0.3f, true, CharacterMovement.FLIP_COMMAND_TYPE.FLIP_UNKNWON);
        return CharacterStateMoveTo.MakeStateParams(moveParam, true, AI_ON_MOVEMENT_IS_DONE.AI_THINK_DIRECT);
    }

    /// <summary>
    /// Same as the flee helper except for speed 100 and MovingBack left false.
    /// </summary>
    public static CharacterStateMoveToParams MakeStateParams_MoveFlocking(Vector3 flockingDirection)
    {
        InternalMovement.MoveTowardParams moveParam = InternalMovement.MoveTowardParams.MakeParams(flockingDirection, 100.0f, 10.0f, 0.3f, true, CharacterMovement.FLIP_COMMAND_TYPE.FLIP_UNKNWON);
        return CharacterStateMoveTo.MakeStateParams(moveParam, false, AI_ON_MOVEMENT_IS_DONE.AI_THINK_DIRECT);
    }

    /// <summary>
    /// The direction is passed through unchanged; it is not normalized here.
    /// </summary>
    public static CharacterStateMoveToParams MakeStateParams_MoveToward(Vector3 towardUnitDir, float speed, float doneOnArrivedRadius, float doneOnTimeAfter, bool ignoreYDistance, CharacterMovement.FLIP_COMMAND_TYPE flipType, AI_ON_MOVEMENT_IS_DONE aiOnMovementIsDoen)
    {
        InternalMovement.MoveTowardParams moveParam = InternalMovement.MoveTowardParams.MakeParams(towardUnitDir, speed, doneOnArrivedRadius, doneOnTimeAfter, ignoreYDistance, flipType);
        return CharacterStateMoveTo.MakeStateParams(moveParam, false, aiOnMovementIsDoen);
    }

    /// <summary>
    /// The current location is passed into the command params along with the target point.
    /// </summary>
    public static CharacterStateMoveToParams MakeStateParams_MoveToPoint(Vector3 currentLocation, Vector3 targetLocation, float speed, float doneOnArrivedRadius, float doneOnTimeAfter, bool ignoreYDistance, CharacterMovement.FLIP_COMMAND_TYPE flipType, AI_ON_MOVEMENT_IS_DONE aiOnMovementIsDoen)
    {
        InternalMovement.MoveToPositionParams moveParam = InternalMovement.MoveToPositionParams.MakeParams(currentLocation, targetLocation, speed, doneOnArrivedRadius, doneOnTimeAfter, ignoreYDistance, flipType);
        return CharacterStateMoveTo.MakeStateParams(moveParam, false, aiOnMovementIsDoen);
    }

    /// <summary>
    /// Builds formation-movement params with a separate tracingSpeed alongside the base speed.
    /// </summary>
    public static CharacterStateMoveToParams MakeStateParams_MoveToCharacterFormation(Vector3 towardUnitDir, float speed, float tracingSpeed, float doneOnArrivedRadius, float doneOnTimeAfter, bool ignoreYDistance, CharacterMovement.FLIP_COMMAND_TYPE flipType, AI_ON_MOVEMENT_IS_DONE aiOnMovementIsDoen)
    {
        InternalMovement.MoveToCharacterFormationParams moveParam = InternalMovement.MoveToCharacterFormationParams.MakeParams(towardUnitDir, speed, tracingSpeed, doneOnArrivedRadius, doneOnTimeAfter, ignoreYDistance, flipType);
        return CharacterStateMoveTo.MakeStateParams(moveParam, false, aiOnMovementIsDoen);
    }

    /// <summary>
    /// Defaults to FLIP_UNKNWON facing and going idle when done.
    /// </summary>
    public static CharacterStateMoveToParams MakeStateParams_MoveToTargetCharacterFormation(Character targetCharacter, Character ownerCharacter, float speed, float doneOnArrivedRadius,float doneOnTimeAfter, bool ignoreYDistance, CharacterMovement.FLIP_COMMAND_TYPE flipType = CharacterMovement.FLIP_COMMAND_TYPE.FLIP_UNKNWON, AI_ON_MOVEMENT_IS_DONE aiOnMovementIsDoen = AI_ON_MOVEMENT_IS_DONE.AI_IDLE)
    {
        InternalMovement.MoveToTargetCharacterFormationParams moveParam = InternalMovement.MoveToTargetCharacterFormationParams.MakeParams(targetCharacter, ownerCharacter, speed, doneOnArrivedRadius,  doneOnTimeAfter, ignoreYDistance, flipType);
        return CharacterStateMoveTo.MakeStateParams(moveParam, false, aiOnMovementIsDoen);
    }

    /// <summary>
    /// Uses the owner's current speed, an arrival radius of 1000000, a done-after time of 0.3 and
    /// ignored y distance, then goes idle.
    /// </summary>
    public static CharacterStateMoveToParams MakeStateParams_MoveToTargetCharacterFormationShortTime(Character targetCharacter, Character ownerCharacter)
    {
        InternalMovement.MoveToTargetCharacterFormationParams moveParam = InternalMovement.MoveToTargetCharacterFormationParams.MakeParams(targetCharacter, ownerCharacter, CharacterMovement.GetCurrentSpeed(ownerCharacter), 1000000.0f, 0.3f, true, CharacterMovement.FLIP_COMMAND_TYPE.FLIP_UNKNWON);
        return CharacterStateMoveTo.MakeStateParams(moveParam, false, AI_ON_MOVEMENT_IS_DONE.AI_IDLE);
    }

}
