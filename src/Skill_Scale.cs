/*
 * Adds a timed scale spell carrying ScaleValue to the character picked by GetTargetCharacter on
 * each weapon hit. Nothing happens when there is no target or the spell object cannot be created.
 */
using UnityEngine;

/// <summary>
/// scale 을 조절한다
/// </summary>
public class Skill_Scale : AttackExtender
{
	public float ScaleValue;

	//===============================================================
	// attack 
	//===============================================================
	public override void AttackByWeapon(Character attackCharacter, Character victimCharacter, WeaponObject weaponObject)
	{
		// 실제 timer 속성 처리 대상을 찾는다
		Character targetCharacter = GetTargetCharacter(attackCharacter, victimCharacter);
		if (null == targetCharacter) return;

		// skill spell 할당
		CharacterSpellScale spell_state = CharacterSpellManager.CreateSpellObject<CharacterSpellScale>(CHARACTER_SPELL_TYPE.SPELL_SCALE);
		if (null != spell_state)
		{
			// The attacker is passed as the spell's source, whereas Skill_Status passes the
			// target.
			spell_state.InitSpellObject(SpellId, SpellTime, attackCharacter);
			spell_state.InitSpellCycleContext(GetSpellCycleContext());
			spell_state.ScaleValue = ScaleValue;

			CharacterSpellManager spell_manager = targetCharacter.GetSpellManager();
			spell_manager.AddSpell(spell_state, GetSpellEffect());
		}
	}
}
