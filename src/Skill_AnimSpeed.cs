/*
 * On a weapon hit, builds an animation speed spell holding AnimSpeed, with the attacker as sender
 * and this skill's id, duration and cycle context, and adds it to the chosen target's spell
 * manager, doing nothing without a target.
 */
using UnityEngine;

public class Skill_AnimSpeed : AttackExtender
{
	public float AnimSpeed = 1.0f;

	public override void AttackByWeapon(Character attackCharacter, Character victimCharacter, WeaponObject weaponObject)
	{
		Character tagetCharacter = GetTargetCharacter(attackCharacter, victimCharacter);
		if (tagetCharacter == null)
		{
			return;
		}

		CharacterSpellAnimSpeed characterSpellAnimSpeed = CharacterSpellManager.CreateSpellObject<CharacterSpellAnimSpeed>(CHARACTER_SPELL_TYPE.SPELL_ANIM_SPEED );
		characterSpellAnimSpeed.InitSpellObject(SpellId, SpellTime, attackCharacter);
		characterSpellAnimSpeed.InitSpellCycleContext(GetSpellCycleContext());
		characterSpellAnimSpeed.SpeedValue = AnimSpeed;
		tagetCharacter.GetSpellManager().AddSpell(characterSpellAnimSpeed, GetSpellEffect() );
	}
}
