/*
 * On a weapon hit, works out a heal amount from the attacker's attack power, the attacker's base
 * HP or the victim's base HP, scaled by HealingRatio. It then sends a heal spell carrying that
 * amount to the chosen target, using the cycle context configured on Skill_CycleContext.
 */
using UnityEngine;
using static LevelDesign;

public class Skill_CastHealing : Skill_CycleContext
{
	/// <summary>
	/// Attack power is multiplied by 1.5 on a critical hit. Both HP sources are also multiplied by
	/// the heal refactor for the matching star level.
	/// </summary>
	public enum HEAL_RATIO_FROM
	{
		ATTACKER_POWER,
		ATTACKER_HP,
		VICTIM_HP
	};

	public HEAL_RATIO_FROM HealRatioFrom = HEAL_RATIO_FROM.ATTACKER_POWER;
	public float HealingRatio = 1.0f;

	/*
	 * 타겟에게 체력 보충 스펠을 SpellManager를 통해 전달한다.
	 */
	public override void AttackByWeapon(Character attackCharacter, Character victimCharacter, WeaponObject weaponObject)
	{
		WeaponObject.WeaponParams weaponParam = weaponObject.GetWeaponParamData();
		Character tagetCharacter = GetTargetCharacter(attackCharacter, victimCharacter);
		if (tagetCharacter == null)
		{
			return;
		}

		// The amount uses the hit victim, not the chosen target, so VICTIM_HP reads the hit
		// character's HP even when the spell goes to someone else.
		int healingHp = ComputeHealingHp(weaponObject, victimCharacter);
		CastHealingTo(weaponObject, weaponParam.SkillPrefab.name, attackCharacter, tagetCharacter, healingHp);
	}

	public int ComputeHealingHp(WeaponObject weaponObject, Character victimCharacter)
	{
		WeaponObject.WeaponParams weaponParam = weaponObject.GetWeaponParamData();

		float baseValue = 0;
		float	healRefactor = 1.0f;

		switch (HealRatioFrom)
		{
		case HEAL_RATIO_FROM.ATTACKER_POWER :
			float coeAttribute = 1.0f;
			if (weaponParam.WeaponRandomResult.IsCri == true)
			{
				coeAttribute = 1.5f;
			}
			
			baseValue = (weaponParam ).OnAttackPower * coeAttribute;
			break;

		case HEAL_RATIO_FROM.ATTACKER_HP :
			baseValue = weaponParam.AttackerBaseHp;
			BattleBalanceStatus attackerBalanceStatus = BattleSceneBalaceConfig.GetBattleBalanceStatus( weaponParam.AttackerStarLevel );
			healRefactor = attackerBalanceStatus.HpHealRefactor;
			break;

		case HEAL_RATIO_FROM.VICTIM_HP :
			AssistStatus victimStatus = victimCharacter.GetBaseStatus();
			baseValue = victimStatus.Hp;
			BattleBalanceStatus victimBalanceStatus = BattleSceneBalaceConfig.GetBattleBalanceStatus( victimCharacter.CharacterGameData.star_level );
			healRefactor = victimBalanceStatus.HpHealRefactor;
			break;
		}
		
		// Rounded up. For example, attack power 101 with no critical hit and ratio 0.1 gives 10.1,
		// which becomes 11.
		return Mathf.CeilToInt(baseValue * HealingRatio * healRefactor );
	}

	/// <summary>
	/// The spell goes to the character passed as victimCharacter; AttackByWeapon passes the chosen
	/// target here.
	/// </summary>
	public void CastHealingTo(WeaponObject weaponObject, string skillName, Character attackCharacter, Character victimCharacter, int healingHp)
	{
		Character toTarget = victimCharacter;

		CharacterSpellHeal characterSpellHeal = CharacterSpellManager.CreateSpellObject<CharacterSpellHeal>(CHARACTER_SPELL_TYPE.SPELL_HEAL );
		if (characterSpellHeal != null)
		{
			characterSpellHeal.InitSpellObject(	SpellId, SpellTime, attackCharacter);
			characterSpellHeal.InitSpellCycleContext(GetSpellCycleContext());
			characterSpellHeal.HealingHp = healingHp;
			toTarget.GetSpellManager().AddSpell(characterSpellHeal, GetSpellEffect() );
		}
	}
}
