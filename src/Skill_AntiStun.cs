/*
 * On a weapon hit, adds a plain base spell typed SPELL_ANTI_STUN to the chosen target. It holds
 * only the type, this skill's id, duration and cycle context, and the attacker as sender.
 */
using UnityEngine;

public class Skill_AntiStun : AttackExtender
{
	// no data

	public override void AttackByWeapon(Character attackCharacter, Character victimCharacter, WeaponObject weaponObject)
	{
		Character tagetCharacter = GetTargetCharacter(attackCharacter, victimCharacter);
		if (tagetCharacter == null)
		{
			return;
		}

		CharacterSpellObject characterSpellAntiStun = CharacterSpellManager.CreateSpellObject<CharacterSpellObject>(CHARACTER_SPELL_TYPE.SPELL_ANTI_STUN );
		if (characterSpellAntiStun != null)
		{
			characterSpellAntiStun.InitSpellObject(SpellId, SpellTime, attackCharacter);
			characterSpellAntiStun.InitSpellCycleContext(GetSpellCycleContext());
			tagetCharacter.GetSpellManager().AddSpell(characterSpellAntiStun, GetSpellEffect() );
		}
	}

}
