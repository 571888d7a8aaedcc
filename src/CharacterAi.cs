using UnityEngine;
using System;

/// <summary>
/// The brain a CharacterStateManager thinks with, on the character's "CharacterAi" child made from
/// its AI prefab. The states ask it what to do next: Think answers at most once every
/// ThinkingInterval seconds of unscaled time, ThinkAgain answers at once. In order it picks: the
/// way back to its height for a flier knocked off it, a ready skill with a target in reach, a step
/// back for a ranged character the enemy came too close to, the walk to the fighting line, and for
/// a melee character the approach to the target of its ready basic attack. ThinkRealtime runs
/// every frame and puts a stunned character into the stun state.
/// </summary>
public class CharacterAi : MonoBehaviour
{
    public float ThinkingInterval = 0.2f;

    protected CharacterStateManager StateManager;
    private float ThinkingTime;
    private GameObject AiTarget;

    public void SetOwner(CharacterStateManager stateManager)
    {
        StateManager = stateManager;
        ThinkingTime = 0.0f;
        AiTarget = null;
    }

    /// <summary>
    /// The actor the last decision aimed at, or null.
    /// </summary>
    public GameObject GetAiTarget()
    {
        return AiTarget;
    }

    public void UpdateThinkingTime(float deltaTime)
    {
        ThinkingTime += deltaTime;
    }

    /// <summary>
    /// Forgets a target that is gone or dead. A stun spell, unless an anti-stun spell is also on,
    /// sends the character into the stun state from any state that a hit may interrupt, and from a
    /// skill whose Skill.AntiStun is off.
    /// </summary>
    public void ThinkRealtime()
    {
        if (AiTarget != null)
        {
            Character targetCharacter = AiTarget.GetComponent<Character>();
            if (targetCharacter == null || targetCharacter.IsDead())
            {
                AiTarget = null;
            }
        }

        Character owner = GetOwnerCharacter();
        if (owner == null || owner.IsDead() || !owner.IsAiIsAllowed())
        {
            return;
        }
        if (!IsStunned(owner))
        {
            return;
        }

        CharacterState currentState = StateManager.GetCurrentState();
        if (currentState == null)
        {
            return;
        }

        switch (currentState.GetAiPattern())
        {
            case CHARACTER_AI_PATTERN.AI_IDLE:
            case CHARACTER_AI_PATTERN.AI_DAMAGE:
            case CHARACTER_AI_PATTERN.AI_USER_CONTROL:
            case CHARACTER_AI_PATTERN.AI_MOVE_FOR_ATTACK:
            case CHARACTER_AI_PATTERN.AI_MOVE_TO:
            case CHARACTER_AI_PATTERN.AI_MOVE_TO_FIGHTING_LINE:
            case CHARACTER_AI_PATTERN.AI_MOVE_BACK_MY_POSITION:
                break;
            case CHARACTER_AI_PATTERN.AI_ATTACK_TARGET:
                {
                    Skill playingSkill = owner.GetPlayingSkill();
                    if (playingSkill != null && playingSkill.AntiStun)
                    {
                        return;
                    }
                }
                break;
            default:
                return;
        }

        StateManager.ChangeState(CharacterStateStun.MakeStateParams());
    }

    /// <summary>
    /// Null until ThinkingInterval has passed since the last decision.
    /// </summary>
    public CharacterState.CharacterStateParams Think()
    {
        if (ThinkingTime < ThinkingInterval)
        {
            return null;
        }
        return ThinkAgain();
    }

    /// <summary>
    /// Null means nothing to do: the AI is off, the owner is dead or remote, or no enemy is left.
    /// </summary>
    public CharacterState.CharacterStateParams ThinkAgain()
    {
        ThinkingTime = 0.0f;

        Character owner = GetOwnerCharacter();
        if (owner == null || owner.IsDead() || owner.IsRemoteCharacter() || !owner.IsAiIsAllowed())
        {
            return null;
        }

        // A flier knocked more than an interval off its height first flies back to it.
        if (owner.CharacterPhysicsType == CHARACTER_PHYSICS_TYPE.CHARACTER_PHYSICS_FLY
            && Character.FlyingHeightInterval < Mathf.Abs(owner.transform.position.y - owner.FlyingHeight))
        {
            return CharacterStateMoveBackMyPosition.MakeStateParams();
        }

        Character target;
        Character.CharacterOwnedSkill ownedSkill = owner.FindSkillToAttack(SKILL_TRIGGER_TYPE.TRIGGER_ANY, out target);
        if (ownedSkill != null)
        {
            AiTarget = target.gameObject;

            // Instant skills fire without leaving the current state.
            if (ownedSkill.AttachedSkill.SkillStartingType == SKILL_STARTING_TYPE.STARTING_INSTANT)
            {
                ownedSkill.AttachedSkill.RunInstantStartingSkill(ownedSkill);
                return null;
            }

            return CharacterStateSkill.MakeStateParams(target, target.transform.position, ownedSkill, false, false, (uint)DateTime.Now.Ticks);
        }

        bool fleeLineIsComputed;
        if (CharacterStateMoveToFightingLine.IsInFleeLine(owner, out fleeLineIsComputed))
        {
            return CharacterStateMoveTo.MakeStateParams_MoveFlee(-owner.GetFlipDirection());
        }

        bool fightingLineIsComputed;
        bool isInFightingLine = CharacterStateMoveToFightingLine.IsInFightingLine(owner, out fightingLineIsComputed);
        if (!fightingLineIsComputed)
        {
            return null;
        }
        if (!isInFightingLine)
        {
            return CharacterStateMoveToFightingLine.MakeStateParams();
        }

        if (owner.IsMeleeCharacter())
        {
            return ThinkApproachForAttack(owner);
        }

        return null;
    }

    /// <summary>
    /// Heads for the target of the first ready basic melee attack, unless already close enough to
    /// it for that skill.
    /// </summary>
    private CharacterState.CharacterStateParams ThinkApproachForAttack(Character owner)
    {
        foreach (Character.CharacterOwnedSkill ownedSkill in owner.GetOwnedSkills())
        {
            if (!ownedSkill.SkillIsActivated || ownedSkill.AttachedSkill == null)
            {
                continue;
            }
            if (ownedSkill.SkillTreeDataPrefab.SkillAttachedType != SKILL_ATTACHED_TYPE.SKILL_ATTACHED_BASIC)
            {
                continue;
            }
            if (ownedSkill.AttachedSkill.AttackType != ATTACK_TYPE.ATTACK_MELEE)
            {
                continue;
            }
            // Basic attacks are ready by cooldown in every control type.
            if (!ownedSkill.IsAttackableNow(CHARACTER_CONTROL_TYPE.AUTO_TIMER))
            {
                continue;
            }

            Character target = ownedSkill.AttachedSkill.FindTargetCharacter();
            if (target == null || target == owner)
            {
                continue;
            }
            if (ownedSkill.AttachedSkill.IsApproached(owner, target.gameObject))
            {
                continue;
            }

            AiTarget = target.gameObject;
            return CharacterStateMoveForAttack.MakeStateParams(ownedSkill, target.gameObject, target.transform.position);
        }

        return null;
    }

    private Character GetOwnerCharacter()
    {
        if (StateManager == null)
        {
            return null;
        }
        return StateManager.OwnerCharacter;
    }

    private static bool IsStunned(Character owner)
    {
        return owner.HasSpell(CHARACTER_SPELL_TYPE.SPELL_STUN) && !owner.HasSpell(CHARACTER_SPELL_TYPE.SPELL_ANTI_STUN);
    }
}
