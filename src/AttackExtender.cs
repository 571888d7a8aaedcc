using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Base of the Skill_* add-ons a weapon runs when it hits: each one works on the attacker or on
/// the victim (SpellTarget), usually by giving it a spell that lasts SpellTime seconds. The spell id
/// is the add-on object's name, so a second hit of the same add-on replaces the first spell.
/// </summary>
public class AttackExtender : MonoBehaviour
{
    /// <summary>
    /// Who the add-on works on.
    /// </summary>
    public enum SPELL_TARGET
    {
        /// <summary>
        /// The victim of the hit.
        /// </summary>
        TO_TARGET,
        /// <summary>
        /// The attacker itself. These add-ons still run when the victim dodges or cannot be hurt.
        /// </summary>
        ToMe,
        /// <summary>
        /// The attacker, pushed through its own movement, which super armor does not stop.
        /// </summary>
        PUSH_ONLY_INTERNAL,
    }

    /// <summary>
    /// How often a spell applies itself: SpellContextCount times, the first after
    /// SpellContextAfterTime seconds and then every SpellContextCycleTime seconds.
    /// </summary>
    [Serializable]
    public class SpellContext
    {
        public int SpellContextCount = 1;
        public float SpellContextAfterTime = 0.0f;
        public float SpellContextCycleTime = 1.0f;
    }

    /// <summary>
    /// Effect shown on the spelled character while the spell lasts; none when EffectPrefab is empty.
    /// </summary>
    [Serializable]
    public class SpellEffect
    {
        public GameObject EffectPrefab;
        public CHARACTER_ANCHOR_POSITION_TYPE EffectAnchor;
        /// <summary>
        /// Attaches the effect under the base that does not turn with the character.
        /// </summary>
        public bool EffectIsUnflip;
    }

    public SPELL_TARGET SpellTarget = SPELL_TARGET.TO_TARGET;
    /// <summary>
    /// Seconds the spell lasts; a negative time never runs out.
    /// </summary>
    public float SpellTime;
    /// <summary>
    /// Runs even when the weapon's add-on roll fails.
    /// </summary>
    public bool ForceRun;
    public SpellEffect SpellEffectInfo = new SpellEffect();

    public string SpellId
    {
        get { return gameObject.name; }
    }

    /// <summary>
    /// Called for each hit of the weapon. The victim is null when the weapon hit no character.
    /// </summary>
    public virtual void AttackByWeapon(Character attackCharacter, Character victimCharacter, WeaponObject weaponObject)
    {
    }

    /// <summary>
    /// Called once when the weapon's attack ends, with every actor it hit.
    /// </summary>
    public virtual void EndAttackByWeapon(Character attackCharacter, List<GameObject> victimActors, WeaponObject weaponObject)
    {
    }

    /// <summary>
    /// Null means the spell applies once, at once.
    /// </summary>
    public virtual SpellContext GetSpellCycleContext()
    {
        return null;
    }

    public SpellEffect GetSpellEffect()
    {
        return SpellEffectInfo;
    }

    public Character GetTargetCharacter(Character attackCharacter, Character victimCharacter)
    {
        if (SpellTarget == SPELL_TARGET.TO_TARGET)
        {
            return victimCharacter;
        }
        return attackCharacter;
    }
}
