/// <summary>
/// 스테이터스 효과 부여 스킬
/// </summary>
using System.Collections.Generic;
using System;
using UnityEngine;
using static LevelDesign;

public class Skill_Status : AttackExtender
{
	[Serializable]
	public class State
	{
		public STATUS_SPELL_TYPE Type;
		public float Value;

		/// <summary>
		/// MemberwiseClone makes a shallow copy, and both fields are value types, so the copy is
		/// independent of the original.
		/// </summary>
		public State Duplicate()
		{
			return (State)MemberwiseClone();
		}
	}

	/// <summary>
	/// The configured effects; attacks work on copies, so this list keeps its values between hits.
	/// </summary>
	public List<State> Status = new List<State>();

	//===============================================================
	// util
	//===============================================================
	static public List<State> DuplicateStatus(List<State> status)
	{
		// An empty input yields an empty list.
		List<State> result = new List<State>();

		foreach (State src_state in status)
		{
			result.Add(src_state.Duplicate());
		}

		return result;
	}

	//===============================================================
	// attack 
	//===============================================================
	public override void AttackByWeapon(Character attackCharacter, Character victimCharacter, WeaponObject weaponObject)
	{
		// 실제 timer 속성 처리 대상을 찾는다
		Character targetCharacter = GetTargetCharacter(attackCharacter, victimCharacter);
		if (null == targetCharacter) return;

		CharacterSpellManager spell_manager = targetCharacter.GetSpellManager();

		// skill spell 할당
		CharacterSpellStatus spell_state = CharacterSpellManager.CreateSpellObject<CharacterSpellStatus>(CHARACTER_SPELL_TYPE.SPELL_STATUS);
		if (null == spell_state) return;
		// The target itself is passed as the spell's source here.
		spell_state.InitSpellObject(SpellId, SpellTime, targetCharacter);
		spell_state.InitSpellCycleContext(GetSpellCycleContext());

		// Copied so the HP factor below scales this hit only and never compounds in the shared
		// Status list.
		List<State> dest_status = DuplicateStatus(Status);
		{
			// The balance factor is looked up by the target's star level; a factor of exactly 1
			// skips the adjustment.
			BattleBalanceStatus battle_balance = BattleSceneBalaceConfig.GetBattleBalanceStatus(targetCharacter.CharacterGameData.star_level);
			if (1.0f != battle_balance.HpRatioStateFactor)
			{
				// Find returns only the first Ratio_Hp entry, so any later Ratio_Hp entries stay
				// unscaled; e.g. a Value of 0.2 with a factor of 0.5 becomes 0.1.
				State hp_state = dest_status.Find(x => (STATUS_SPELL_TYPE.Ratio_Hp == x.Type));
				if (null != hp_state)
				{
					hp_state.Value *= battle_balance.HpRatioStateFactor;
				}
			}
		}

		spell_state.AssignSkillStatus(dest_status, targetCharacter);

		spell_manager.AddSpell(spell_state, GetSpellEffect());
	}
}
