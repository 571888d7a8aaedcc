/*
 * Receives animation events fired from the avatar's clips and passes each one on to the Character
 * that owns this avatar, or to that character's currently playing skill. Every handler looks the
 * owner up again through Character.FindCharacterFromAvatar on each call and keeps no state of its
 * own. When no owner, skill or matching state is found, the handler does nothing. Three handlers
 * work without a character: prefab spawning goes to the prefab factory, and the frame and
 * animation events drive the legacy Animation component on this object. Awake switches the
 * component off, since it has no per-frame work.
 */
using UnityEngine;

public class CharacterAnimNotifier : MonoBehaviour
{
    private void Awake()
    {
        enabled = false;
    }

    /// <summary>
    /// Returns null when the avatar has no owning Character or nothing is playing. Each
    /// skill-forwarding handler below checks for that null, so an event that fires after the skill
    /// has ended is simply dropped.
    /// </summary>
    private Skill GetPlayingSkill()
    {
        Character character = Character.FindCharacterFromAvatar(gameObject);
        if (character == null) return null;

        Skill playingSkill = character.GetPlayingSkill();

        return playingSkill;
    }

    public void AnimToAttack(string weaponPath)
    {
        Skill skill = GetPlayingSkill();
        if (skill != null)
            skill.AnimToAttack(weaponPath);
    }

    public void AnimToAttackEnd(string weaponPath)
    {
        Skill skill = GetPlayingSkill();
        if (skill != null)
            skill.AnimToAttackEnd(weaponPath);
    }

    public void AnimToSkillEnd()
    {
        Skill skill = GetPlayingSkill();
        if (skill != null)
            skill.AnimToSkillEnd();
    }

    public void AnimToSoundOn(string soundPath)
    {
        Skill skill = GetPlayingSkill();
        if (skill != null)
            skill.AnimToSoundOn(soundPath);
	}

    public void AnimToEffectOn(string effectPath)
    {
        Skill skill = GetPlayingSkill();
        if (skill != null)
            skill.AnimToEffectOn(effectPath);
    }

    public void AnimToInputOn(int useDirection)
    {
        Skill skill = GetPlayingSkill();
        if (skill != null)
        {
            // Animation events here carry an int rather than a bool. Only 1 counts as true; 0, 2
            // or -1 all become false.
            bool animDirection = (useDirection == 1);
            skill.AnimToInputOn(animDirection);
        }
    }

    public void AnimToNextActionOn(float jumpToTime)
    {
        Skill skill = GetPlayingSkill();
        if (skill != null)
            skill.AnimToNextActionOn(jumpToTime);
    }

    public void AnimToInputOff()
    {
        Skill skill = GetPlayingSkill();
        if (skill != null)
            skill.AnimToInputOff();
    }

    /// <summary>
    /// Takes a comment event and does nothing with it, so clips that carry notes don't need a
    /// receiver anywhere else.
    /// </summary>
    public void AnimToComment(string comment)
    {
    }

    /// <summary>
    /// Goes to the Character rather than to a skill, so it still reaches the character when no
    /// skill is playing.
    /// </summary>
    public void AnimToAnimEnd()
    {
        Character character = Character.FindCharacterFromAvatar(gameObject);
        if (character != null)
            character.AnimToAnimEnd();
    }

    public void AnimToDeathVanish()
    {
        Character character = Character.FindCharacterFromAvatar(gameObject);
        if (character != null)
            character.AnimToDeathVanish();
    }

    /// <summary>
    /// Serializable pair of a skill path and a velocity, so it can be edited in the Inspector.
    /// </summary>
    [System.Serializable]
    public class MoveParam
    {
        public string SkillPath;
        public Vector3 Velocity;
    }

    public void AnimToMovingPivotOn(string pivotPath)
    {
        // pivotPath is looked up under this avatar's own transform as a child path. If the path
        // matches nothing, the handler returns before it looks up the character.
        Transform pivot = transform.Find(pivotPath);
        if (pivot == null) return;

        Character character = Character.FindCharacterFromAvatar(gameObject);
        if (character != null)
        {
            CharacterState currentState = character.StateManager.GetCurrentState();

            // Only the attack-target AI pattern is handled, and the cast below relies on that
            // pattern's state being a CharacterStateSkill. The same check guards
            // AnimToMovingPivotOff and AnimToDirectingSkillEnd.
            if (currentState.GetAiPattern() == CHARACTER_AI_PATTERN.AI_ATTACK_TARGET)
            {
                CharacterStateSkill skillState = (CharacterStateSkill)currentState;
                skillState.SetMovingPivotOn(pivot.gameObject);
            }
        }
    }

    public void AnimToMovingPivotOff()
    {
        Character character = Character.FindCharacterFromAvatar(gameObject);
        if (character != null)
        {
            CharacterState currentState = character.StateManager.GetCurrentState();

            if (currentState.GetAiPattern() == CHARACTER_AI_PATTERN.AI_ATTACK_TARGET)
            {
                CharacterStateSkill skillState = (CharacterStateSkill)currentState;
                skillState.SetMovingPivotOff();
            }
        }
    }

    public void AnimToDirectingSkillEnd()
    {
        Character character = Character.FindCharacterFromAvatar(gameObject);
        if (character != null)
        {
            CharacterState currentState = character.StateManager.GetCurrentState();

            if (currentState.GetAiPattern() == CHARACTER_AI_PATTERN.AI_ATTACK_TARGET)
            {
                CharacterStateSkill skillState = (CharacterStateSkill)currentState;
                skillState.OnDirectingSkillEnd();
            }
        }
    }

    public void AnimToFlipOn()
    {
        // Flip on and flip off share one skill method and differ only in the bool they pass.
        Skill skill = GetPlayingSkill();
        if (skill != null)
            skill.AnimToFlipOn(true);
    }

    public void AnimToFlipOff()
    {
        Skill skill = GetPlayingSkill();
        if (skill != null)
            skill.AnimToFlipOn(false);
    }

    public void AnimToSpawnPrefab(string prefabName)
    {
        // Uses the prefab factory directly, so this works even when the avatar has no owning
        // Character.
        PrefabFactory factory = PrefabFactory.GetFactory();
        factory.CreatePrefab(prefabName);
    }

    public void EventGotoFrame(float frame)
    {
        int frameInteger = (int)frame;
        float frameRemainder = frame - frameInteger;
        // The whole part is kept and the fractional part is divided by 0.6, so a fraction of .6
        // becomes one whole unit. For example, frame 2.3 gives 2 + 0.3 / 0.6 = 2.5, and frame -1.3
        // gives -1 + (-0.5) = -1.5.
        float timeLine = frameInteger + frameRemainder / 0.6f;

        GotoTimeline(timeLine);
    }

    public void EventPlayAnimation(string animationName)
    {
        if (GetComponent<Animation>() == null)
            return;

        GetComponent<Animation>().Play(animationName);
    }

    private void GotoTimeline(float timeLine)
    {
        Animation animation = GetComponent<Animation>();
        if (animation == null)
            return;

        // Every enabled AnimationState gets the same time value, so all playing clips jump
        // together. Disabled states keep their current time.
        foreach (AnimationState state in animation)
        {
            if (state != null && state.enabled)
                state.time = timeLine;
        }
    }
}
