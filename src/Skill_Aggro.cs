/*
 * On a weapon hit, builds an aggro spell holding AggroValue, with the attacker as sender and this
 * skill's id, duration and cycle context, and adds it to the chosen target's spell manager.
 * Nothing happens without a target or when creation returns null.
 */
using UnityEngine;
using static LevelDesign;

public class Skill_Aggro : AttackExtender
{
	public float AggroValue = 0.0f;

	public override void AttackByWeapon(Character attackCharacter, Character victimCharacter, WeaponObject weaponObject)
	{
		Character tagetCharacter = GetTargetCharacter(attackCharacter, victimCharacter);
		if (tagetCharacter == null)
		{
			return;
		}

		CharacterSpellAggro characterSpellCommon = CharacterSpellManager.CreateSpellObject<CharacterSpellAggro>(CHARACTER_SPELL_TYPE.SPELL_AGGRO);
		if (characterSpellCommon != null)
		{
			characterSpellCommon.InitSpellObject(SpellId, SpellTime, attackCharacter);
			characterSpellCommon.InitSpellCycleContext(GetSpellCycleContext());
			characterSpellCommon.AggroValue = AggroValue;
			tagetCharacter.GetSpellManager().AddSpell(characterSpellCommon, GetSpellEffect());
		}
	}
}
