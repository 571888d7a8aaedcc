/*
 * On a weapon hit, adds AttackPoint to every socket-attached skill of the target and extends every
 * ultra skill's attackable time. The extension is SkillCoolTime scaled by the balance factor for
 * the target's star level.
 */
using UnityEngine;
using static LevelDesign;

public class Skill_AttackPoint : AttackExtender
{
	public float AttackPoint = 0.0f;
	public float SkillCoolTime = 0.0f;

	public override void AttackByWeapon(Character attackCharacter, Character victimCharacter, WeaponObject weaponObject)
	{
		Character tagetCharacter = GetTargetCharacter(attackCharacter, victimCharacter);
		if (tagetCharacter == null)
		{
			return;
		}

        System.Collections.Generic.List<Character.CharacterOwnedSkill> skills = tagetCharacter.FindCharacterOnwedSkills(SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET);
        foreach (Character.CharacterOwnedSkill skill in skills)
        {
            skill.AddAttackPoint(AttackPoint);
        }

        System.Collections.Generic.List<Character.CharacterOwnedSkill> ultraSkills = tagetCharacter.FindCharacterOnwedSkills(SKILL_ATTACHED_TYPE.SKILL_ATTACHED_ULTRA);
        foreach (Character.CharacterOwnedSkill ultraSkill in ultraSkills)
        {
            // The lookup uses the same star level on every pass. For example, SkillCoolTime 2 with
            // factor 0.5 adds 1 to each ultra skill.
            BattleBalanceStatus battleBalance = BattleSceneBalaceConfig.GetBattleBalanceStatus(tagetCharacter.CharacterGameData.star_level);
            ultraSkill.AddAttackableTime(SkillCoolTime * battleBalance.ApCooltimeFactor);
        }
	}
}
