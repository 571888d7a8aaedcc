/*
 * Damage reaction state. On entry it restarts the damage animation from its first frame and arms a
 * 0.2 second minimum hold. Each update counts that hold down with frame time, then asks the AI
 * brain for a next state, and falls back to idle once the animation-end callback has fired. On
 * exit the animation is jumped to its end and the movement's ground collision impact is cleared.
 */
using UnityEngine;


public class CharacterStateDamage : CharacterState
{
    private const float MinDamageMotionTime = 0.2f;
    private float RemainedMinDamageMotionTime;

    private bool DamageAnimationIsEnd;


    public override CharacterStateParams OnEnterState()
    {
        DamageAnimationIsEnd = false;

        if (StateManager.OwnerCharacter == null) {
            return null;
        }
        StateManager.OwnerCharacter.PlayAnimation("Damage");
        StateManager.OwnerCharacter.JumpAnimationTo("Damage", 0.0f);

        // Reset on every entry, so each new hit holds the pose again for MinDamageMotionTime; for
        // example, 0.2 s at 60 fps is about 12 updates before the brain is consulted.
        RemainedMinDamageMotionTime = MinDamageMotionTime;

        return null;
    }

    public override CharacterStateParams OnUpdateState()
    {
        if (StateManager.OwnerCharacter == null) {
            return null;
        }

        // The damage motion is held for its minimum time before the AI may take the character on.
        if (0.0f < RemainedMinDamageMotionTime)
        {
            RemainedMinDamageMotionTime -= Time.deltaTime;
            return null;
        }

        CharacterStateParams stateParams = StateManager.AiBrain.Think();
        if (stateParams != null)
        {
            return stateParams;
        }

        // Idle is chosen only when the brain proposes nothing and OnDamageAnimationEnd has been
        // called; otherwise the character stays in damage and the brain is asked again next
        // update.
        if (stateParams == null && DamageAnimationIsEnd)
        {
            return CharacterStateIdle.MakeStateParams();
        }

        return null;
    }

    public override void OnExitState()
    {
        StateManager.OwnerCharacter.JumpAnimationTo("Damage", 1.0f);

        if (StateManager.OwnerCharacter != null) {
            StateManager.OwnerCharacter.CharacterMovement.GroundCollisionImpact = 0.0f;
        }
    }

    /// <summary>
    /// True while the countdown armed in OnEnterState is still positive; it becomes false once
    /// OnUpdateState has subtracted at least 0.2 s of frame time.
    /// </summary>
    public bool IsInMinimumDamageMotion()
    {
        if (0.0f < RemainedMinDamageMotionTime) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Set by an external animation-end callback and cleared on every entry, so a callback from an
    /// earlier hit does not carry over to a new one.
    /// </summary>
    public void OnDamageAnimationEnd()
    {
        DamageAnimationIsEnd = true;
    }

    public override CHARACTER_AI_PATTERN GetClassAiPattern() { return CHARACTER_AI_PATTERN.AI_DAMAGE; }

    public static CharacterStateParams MakeStateParams()
    {
        return new CharacterStateParams { AiPattern = CHARACTER_AI_PATTERN.AI_DAMAGE };
    }

    // packet sniffing for PvP
    public static CharacterStateParams NewStateParams() {
        return new CharacterStateParams { AiPattern = CHARACTER_AI_PATTERN.AI_DAMAGE };
    }
} // CharacterStateDamage
