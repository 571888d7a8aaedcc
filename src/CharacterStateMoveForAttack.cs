/*
 * Steers the owner character toward a target actor until the chosen skill says it is close enough,
 * then hands control back to idle. On entry it also enters the parent move state, computes an
 * approach direction and issues a move-toward command. Each update re-aims that command about
 * every 0.3 seconds and checks the skill's IsApproached test. Otherwise it lets the AI brain
 * propose a different state. The nested params class carries the skill, target actor and target
 * location, and writes them to and reads them from JSON under matching keys.
 */
using UnityEngine;

public class CharacterStateMoveForAttack : CharacterState
{
    public class CharacterStateMoveForAttackParams : CharacterState.CharacterStateParams
    {
        public Character.CharacterOwnedSkill OwnedSkillToAttack;
        public GameObject TargetActor;
        public Vector3 TargetLocation;

        /// <summary>
        /// Adds no copying of its own, so whether the skill, target and location are carried into
        /// the copy depends entirely on the base Duplicate.
        /// </summary>
        public override CharacterStateParams Duplicate()
        {
            return base.Duplicate();
        }

        public override JSONObject ExportToJsonObject(Character ownerCharacter)
        {
            JSONObject retObj = base.ExportToJsonObject(ownerCharacter);
            // The keys written here must match the ones ImportFromJsonObject reads back.
            retObj.AddField("OwnedSkillToAttack", CharacterOwnedSkillToJSONObject(OwnedSkillToAttack));
            retObj.AddField("TargetActor", ActorToJSONObject(TargetActor));
            retObj.AddField("TargetLocation", Vector3ToJSONObject(TargetLocation));
            return retObj;
        }

        public override void ImportFromJsonObject(Character ownerCharacter, JSONObject jsonData)
        {
            base.ImportFromJsonObject(ownerCharacter, jsonData);
            OwnedSkillToAttack = CharacterOwnedSkillFromJSONObject(ownerCharacter, jsonData.GetField("OwnedSkillToAttack"));
            TargetActor = ActorFromJSONObject(jsonData.GetField("TargetActor"));
            TargetLocation = Vector3FromJSONObject(jsonData.GetField("TargetLocation"));
        }
    }

    /// <summary>
    /// Typed view of StateParams, set in OnEnterState and cleared in OnExitState.
    /// </summary>
    CharacterStateMoveForAttackParams ThisStateParams;
    /// <summary>
    /// The parent state, which this state enters and exits alongside itself.
    /// </summary>
    CharacterStateMove StateMove;

    /// <summary>
    /// Countdown timer. It is set to the interval, decreased by Time.deltaTime each update, and the
    /// approach is re-aimed on the first update after it drops below zero.
    /// </summary>
    const float ApproachMotionUpdateInterval = 0.3f;
    float ApproachMotionUpdateTime = 0;
    /// <summary>
    /// Last computed approach vector. Only its normalized form reaches the movement command, so its
    /// length does not matter.
    /// </summary>
    Vector3 ApproachMotion;

    public CharacterStateMoveForAttack()
    {
    }

    public override CharacterStateParams OnEnterState()
    {
        // The cast assumes StateParams was built for this state; any other params type throws
        // InvalidCastException.
        ThisStateParams = (CharacterStateMoveForAttackParams)StateParams;
        StateMove = (CharacterStateMove)ParentState;
        // The parent is entered before the target check, so it has been entered even when this
        // state immediately requests idle.
        StateMove.OnEnterState();

        if (ThisStateParams.TargetActor == null)
        {
            // A non-null return asks the state manager to switch to the returned state; null keeps
            // this one.
            return CharacterStateIdle.MakeStateParams();
        }

        // Resetting the timer here delays the first re-aim by one full interval after the initial
        // command.
        ApproachMotionUpdateTime = ApproachMotionUpdateInterval;
        Character targetCharacter = ThisStateParams.TargetActor.GetComponent<Character>();
        ApproachMotion = ComputeApproachMotionForAttack(StateManager.OwnerCharacter, targetCharacter);
        StateManager.OwnerCharacter.CharacterMovement.Command_MoveToward(ApproachMotion.normalized, CharacterMovement.GetCurrentSpeed(StateManager.OwnerCharacter), 10.0f, 1.0f, true, CharacterMovement.FLIP_COMMAND_TYPE.FLIP_UNKNWON);

        return null;
    }

    public override CharacterStateParams OnUpdateState()
    {
        if (StateManager.OwnerCharacter == null) return null;
        if (ThisStateParams.TargetActor == null)
        {
            return CharacterStateIdle.MakeStateParams();
        }

        // While an unmovable spell is active, the method returns before the timer countdown. The
        // timer freezes, and the range and AI checks are skipped.
        if (StateManager.OwnerCharacter.HasUnmovableSpell())
        {
            // cannot moving.
            return null;
        }

        // With 0.1 s frames, the timer goes 0.3, 0.2, 0.1, about 0. The re-aim fires on the first
        // update where it reads below zero.
        if (ApproachMotionUpdateTime < 0)
        {
            ApproachMotionUpdateTime = ApproachMotionUpdateInterval;
            Character targetCharacter = ThisStateParams.TargetActor.GetComponent<Character>();
            ApproachMotion = ComputeApproachMotionForAttack(StateManager.OwnerCharacter, targetCharacter);
            StateManager.OwnerCharacter.CharacterMovement.Command_MoveToward(ApproachMotion.normalized, CharacterMovement.GetCurrentSpeed(StateManager.OwnerCharacter), 10.0f, 1.0f, true, CharacterMovement.FLIP_COMMAND_TYPE.FLIP_UNKNWON);
        }
        ApproachMotionUpdateTime -= Time.deltaTime;


        // The range check runs every update, not only on re-aim frames, and it requires
        // OwnedSkillToAttack to be set.
        if (ThisStateParams.OwnedSkillToAttack.AttachedSkill.IsApproached(StateManager.OwnerCharacter, ThisStateParams.TargetActor))
        {
            return CharacterStateIdle.MakeStateParams();
        }

        // If the brain proposes this same pattern again, the proposal is dropped and the current
        // approach continues instead of restarting. Any other proposal, or null, is returned as
        // is.
        CharacterStateParams ret = StateManager.AiBrain.Think();
        if (ret != null && ret.AiPattern == CHARACTER_AI_PATTERN.AI_MOVE_FOR_ATTACK)
        {
            return null;
        }
        return ret;
    }

    public override void OnExitState()
    {
        // Clears both the typed and the base reference, so the params are not reused on a later
        // entry.
        ThisStateParams = null;
        StateParams = null;
        StateMove.OnExitState();
    }

    /// <summary>
    /// Melee characters aim straight at the target's position, y included. Others use the skill's
    /// ComputeApproachMotion, which reads the owner and target from the state manager and params
    /// rather than from the two arguments.
    /// </summary>
    private Vector3 ComputeApproachMotionForAttack(Character ownerCharacter, Character targetCharacter)
    {
        Vector3 retMotion = Vector3.zero;
        if (ownerCharacter.IsMeleeCharacter())
        {
            retMotion = targetCharacter.transform.position - ownerCharacter.transform.position;
        }
        else
        {
            retMotion = ThisStateParams.OwnedSkillToAttack.AttachedSkill.ComputeApproachMotion(StateManager.OwnerCharacter, ThisStateParams.TargetActor);
        }

        return retMotion;
    }

    public override CHARACTER_AI_PATTERN GetClassAiPattern()
    {
        return CHARACTER_AI_PATTERN.AI_MOVE_FOR_ATTACK;
    }

    public static CharacterStateMoveForAttackParams MakeStateParams(Character.CharacterOwnedSkill ownedSkillToAttack, GameObject targetActor, Vector3 targetLocation)
    {
        return new CharacterStateMoveForAttackParams()
        {
            AiPattern = CHARACTER_AI_PATTERN.AI_MOVE_FOR_ATTACK,
            OwnedSkillToAttack = ownedSkillToAttack,
            TargetActor = targetActor,
            TargetLocation = targetLocation
        };
    }

    /// <summary>
    /// Leaves the skill and target unset. Entering the state with these params returns idle at once
    /// because TargetActor is null.
    /// </summary>
    public static CharacterState.CharacterStateParams NewStateParams()
    {
        return new CharacterStateMoveForAttackParams()
        {
            AiPattern = CHARACTER_AI_PATTERN.AI_MOVE_FOR_ATTACK
        };
    }
}
