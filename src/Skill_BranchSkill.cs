/*
 * On a weapon hit, adds a plain base spell typed SPELL_BRANCH_SKILL to the chosen target. It holds
 * this skill's id, duration and cycle context, with the attacker as sender.
 */
using UnityEngine;

public class Skill_BranchSkill : AttackExtender
{
	public override void AttackByWeapon(Character attackCharacter, Character victimCharacter, WeaponObject weaponObject)
	{
		Character tagetCharacter = GetTargetCharacter(attackCharacter, victimCharacter);
		if (tagetCharacter == null)
		{
			return;
		}

		CharacterSpellObject characterSpellBranchSkill = CharacterSpellManager.CreateSpellObject<CharacterSpellObject>(CHARACTER_SPELL_TYPE.SPELL_BRANCH_SKILL );
		if (characterSpellBranchSkill != null)
		{
			characterSpellBranchSkill.InitSpellObject(SpellId, SpellTime, attackCharacter);
			characterSpellBranchSkill.InitSpellCycleContext(GetSpellCycleContext());
			tagetCharacter.GetSpellManager().AddSpell(characterSpellBranchSkill, GetSpellEffect() );
		}
	}
}
