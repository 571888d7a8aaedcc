/*
 * On a weapon hit, adds a plain base spell typed SPELL_EFFECT, with this skill's id, duration,
 * cycle context and visual effect, to the chosen target's spell manager.
 */
using UnityEngine;

public class Skill_Effect : AttackExtender
{
	public override void AttackByWeapon(Character attackCharacter, Character victimCharacter, WeaponObject weaponObject)
	{
		Character tagetCharacter = GetTargetCharacter(attackCharacter, victimCharacter);
		if (tagetCharacter == null)
		{
			return;
		}

		CharacterSpellManager spellManager = tagetCharacter.GetSpellManager();

		CharacterSpellObject characterSpellEffect = CharacterSpellManager.CreateSpellObject<CharacterSpellObject>(CHARACTER_SPELL_TYPE.SPELL_EFFECT );
		if (characterSpellEffect == null)
		{
			return;
		}
		// The target itself is recorded as sender, unlike the other skills, which pass the
		// attacker.
		characterSpellEffect.InitSpellObject(SpellId, SpellTime, tagetCharacter);
		characterSpellEffect.InitSpellCycleContext(GetSpellCycleContext());
		spellManager.AddSpell(characterSpellEffect, GetSpellEffect() );
	}
}
