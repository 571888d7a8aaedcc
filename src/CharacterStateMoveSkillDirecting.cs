/*
 * Moves the owner character to a fixed point while an ultimate-skill presentation runs, then
 * launches the skill. Entry enters the parent move state and registers the owner with
 * UltimateSkillDirector's time-scale handling. It then commands a very fast move to the stored
 * point. Each update refreshes the move animation; once the internal movement reports done, the
 * character is turned toward SkillDir and skill-state params are returned. Exit removes the
 * time-scale registration and exits the parent, so every entry must be matched by an exit. A
 * separate per-frame path moves the transform directly and launches the skill within 10 units of
 * the point.
 */
using System;
using UnityEngine;

public class CharacterStateMoveSkillDirecting : CharacterState
{
    public const float DirectingSlowSpeed = 0.001f;
    /// <summary>
    /// Scales the per-frame step in MoveDirectingSkillLocation together with deltaTime.
    /// </summary>
    public const float DirectingCharacterSpeed = 1000.0f;
    /// <summary>
    /// Multiplied by 1000 on entry, giving a command speed of 400000. In MoveDirectingSkillLocation
    /// it sets the step cap.
    /// </summary>
    public const float DirectingCharacterMovingSpeed = 400.0f;

    /// <summary>
    /// Copy of the params' MovePoint taken on entry. OnExitState does not reset it.
    /// </summary>
    Vector3 DirectingMovePoint = new Vector3();

    public class CharacterStateMoveSkillDirectingParams : CharacterState.CharacterStateParams
    {
        public Vector3 MovePoint;
        public Character.CharacterOwnedSkill OwnedSkillToAttack;
        public Vector3 SkillTargetPoint;
        public int SkillDir;

        public override CharacterStateParams Duplicate()
        {
            return base.Duplicate();
        }

        public override JSONObject ExportToJsonObject(Character ownerCharacter)
        {
            JSONObject retObj = base.ExportToJsonObject(ownerCharacter);

            retObj.AddField("MovePoint", Vector3ToJSONObject(MovePoint));
            retObj.AddField("OwnedSkillToAttack", CharacterOwnedSkillToJSONObject(OwnedSkillToAttack));
            retObj.AddField("SkillTargetPoint", Vector3ToJSONObject(SkillTargetPoint));
            // Stored as a plain number; import reads it back with 0 as the fallback value.
            retObj.AddField("SkillDir", SkillDir);

            return retObj;
        }

        public override void ImportFromJsonObject(Character ownerCharacter, JSONObject jsonData)
        {
            base.ImportFromJsonObject(ownerCharacter, jsonData);

            MovePoint = Vector3FromJSONObject(jsonData.GetField("MovePoint"));
            OwnedSkillToAttack = CharacterOwnedSkillFromJSONObject(ownerCharacter, jsonData.GetField("OwnedSkillToAttack"));
            SkillTargetPoint = Vector3FromJSONObject(jsonData.GetField("SkillTargetPoint"));
            jsonData.GetField(ref SkillDir, "SkillDir", 0);
        }
    }

    CharacterStateMoveSkillDirectingParams ThisStateParams;
    CharacterStateMove StateMove;

    public CharacterStateMoveSkillDirecting()
    {
    }

    public override CharacterStateParams OnEnterState()
    {
        ThisStateParams = (CharacterStateMoveSkillDirectingParams)StateParams;
        StateMove = (CharacterStateMove)ParentState;
        StateMove.OnEnterState();

        // Cached so the manual move path can keep working from the field.
        DirectingMovePoint = ThisStateParams.MovePoint;

        UltimateSkillDirector director = UltimateSkillDirector.GetUltimateSkillDirector();
        // Paired with RemoveUltimateSkillTimeScale in OnExitState; skipping the exit would leave
        // the owner registered.
        director.AddUltimateSkillTimeScale(StateManager.OwnerCharacter);

        // The difference includes y; only its direction goes to the command, along with the point
        // itself.
        Vector3 motion = DirectingMovePoint - StateManager.OwnerCharacter.transform.position;
        StateManager.OwnerCharacter.CharacterMovement.Command_MoveToAxisPosition(motion.normalized, DirectingMovePoint, CharacterStateMoveSkillDirecting.DirectingCharacterMovingSpeed * 1000, 10.0f, 1.0f, true, CharacterMovement.FLIP_COMMAND_TYPE.FLIP_UNKNWON);

        return null;
    }

    public override CharacterStateParams OnUpdateState()
    {
        StateMove.UpdateMovingAnimation();

        // The skill is launched on the first update where the movement reports done; until then,
        // null keeps this state.
        if (StateManager.OwnerCharacter.CharacterMovement.InternalForce.MovementIsDone == true)
        {
            return AttackWithSkill();
        }

        return null;
    }

    private CharacterStateParams AttackWithSkill()
    {
        // Negative SkillDir flips the character, positive unflips it, and zero leaves the facing
        // the movement produced.
        if (ThisStateParams.SkillDir != 0)
        {
            if (ThisStateParams.SkillDir < 0)
            {
                StateManager.OwnerCharacter.SetFlipped(true);
            }
            else
            {
                StateManager.OwnerCharacter.SetFlipped(false);
            }
        }
        // The target is chosen by the skill at launch time rather than stored in the params.
        Character targetActor = ThisStateParams.OwnedSkillToAttack.AttachedSkill.FindAttackableActor(StateManager.OwnerCharacter);
        // DateTime.Now.Ticks is a long, so this unchecked cast to uint keeps only its low 32 bits.
        return CharacterStateSkill.MakeStateParams(targetActor, ThisStateParams.SkillTargetPoint, ThisStateParams.OwnedSkillToAttack, true, true, (uint)DateTime.Now.Ticks);
    }

    public override void OnExitState()
    {
        UltimateSkillDirector director = UltimateSkillDirector.GetUltimateSkillDirector();
        director.RemoveUltimateSkillTimeScale(StateManager.OwnerCharacter);

        // Cleared after the director call; the parent exit runs last.
        ThisStateParams = null;
        StateParams = null;
        StateMove.OnExitState();
    }

    /// <summary>
    /// Steps toward DirectingMovePoint on the horizontal plane. Example at deltaTime 0.016: the cap
    /// is 400 × 0.016 × 1000 = 6400. A remaining distance of 300 is covered in one call, but 300 is
    /// not under 10, so that call returns null. The next call measures 0 and launches the skill.
    /// </summary>
    private CharacterStateParams MoveDirectingSkillLocation()
    {
        if (StateManager.OwnerCharacter == null)
        {
            return null;
        }

        Vector3 tMovePosition = DirectingMovePoint;
        Vector3 retMotion = tMovePosition - StateManager.OwnerCharacter.transform.position;
        // Zeroing y keeps both the step and the arrival distance horizontal.
        retMotion.y = 0;

        Vector3 moveMotion = retMotion;
        float speed = CharacterStateMoveSkillDirecting.DirectingCharacterMovingSpeed;
        speed *= Time.deltaTime * CharacterStateMoveSkillDirecting.DirectingCharacterSpeed;

        if (speed < moveMotion.magnitude)
        {
            moveMotion = moveMotion.normalized * speed;
        }

        MoveForceCharacter(moveMotion);

        // The distance tested is the one measured before the step, so arrival and launch happen on
        // separate calls unless the character was already within 10.
        if (retMotion.magnitude < 10.0f)
        {
            return AttackWithSkill();
        }

        return null;
    }

    /// <summary>
    /// Writes the transform directly instead of going through a movement command. It then sets
    /// facing from the sign of motion.x and forces the flip to apply.
    /// </summary>
    private void MoveForceCharacter(Vector3 motion)
    {
        StateManager.OwnerCharacter.transform.position += motion;
        StateManager.OwnerCharacter.CharacterMovement.SetFlipStateToDirection(motion.x, 0.0f);
        StateManager.OwnerCharacter.CharacterMovement.ForceUpdateFlip(StateManager.OwnerCharacter);
    }

    public override CHARACTER_AI_PATTERN GetClassAiPattern()
    {
        return CHARACTER_AI_PATTERN.AI_SKILL_DIRECTING_READY;
    }

    public static CharacterStateMoveSkillDirectingParams MakeStateParams(Vector3 movePoint, Character.CharacterOwnedSkill owndSkillToAttack, Vector3 skillTargetPoint, int skillDir)
    {
        return new CharacterStateMoveSkillDirectingParams()
        {
            AiPattern = CHARACTER_AI_PATTERN.AI_SKILL_DIRECTING_READY,
            MovePoint = movePoint,
            OwnedSkillToAttack = owndSkillToAttack,
            SkillTargetPoint = skillTargetPoint,
            SkillDir = skillDir
        };
    }

    /// <summary>
    /// Only the pattern is set; every other field keeps its default.
    /// </summary>
    public static CharacterState.CharacterStateParams NewStateParams()
    {
        return new CharacterStateMoveSkillDirectingParams()
        {
            AiPattern = CHARACTER_AI_PATTERN.AI_SKILL_DIRECTING_READY
        };
    }
}
