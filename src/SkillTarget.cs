/*
 * Lets a skill choose a preferred target. The base class has no preference and always returns
 * null. SkillTarget_Healing picks, from the skill's attackable targets, the character below full
 * health with the lowest health ratio.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillTarget : MonoBehaviour 
{
	public virtual GameObject FindAttackablePriorityTarget(Skill skill)
	{
		return null;
	}
	
	public virtual GameObject FindPriorityTarget(Skill skill)
	{
		return null;
	}
}

public class SkillTarget_Healing : SkillTarget
{
	public float MainCharacter_RemainedHealthRatio;
	const float MeleeCharacterVirtualDecayHealthRatio = 0.7f;

	/// <summary>
	/// True only when the current ratio is strictly above remainedRatio.
	/// </summary>
	private bool IsHealthOverRatio(Character character, float remainedRatio)
	{
		AssistStatus currentHp = character.GetCurrentCharacterStatus();
		AssistStatus baseHp = character.GetBaseStatus();
		float currentRatio = currentHp.Hp / baseHp.Hp;
		
		if (remainedRatio < currentRatio)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Characters at full health or above are skipped, and the search starts from 1.0, so only
	/// injured characters can win. A melee character's ratio is multiplied by 0.7, so a melee at
	/// 0.8 (0.56) wins over a ranged character at 0.6. On a tie, the earlier character in the list
	/// is kept.
	/// </summary>
	private GameObject FindMinHealthRatioCharacter(List<Character> attackableTagets)
	{
		if (attackableTagets == null)
		{
			return null;
		}
		
		float minHealthRatio = 1.0f;
		Character minHealthRatioCharacter = null;
		foreach (Character character in attackableTagets)
		{
			AssistStatus currentHp = character.GetCurrentCharacterStatus();
			AssistStatus baseHp = character.GetBaseStatus();
			float currentRatio = currentHp.Hp / baseHp.Hp;
			if (1.0f <= currentRatio)
			{
				continue;
			}
			
			if (character.IsMeleeCharacter())
			{
				currentRatio *= MeleeCharacterVirtualDecayHealthRatio;
			}
			
			if (currentRatio < minHealthRatio)
			{
				minHealthRatioCharacter = character;
				minHealthRatio = currentRatio;
			}
		}
		
		if (minHealthRatioCharacter != null)
		{
			return minHealthRatioCharacter.gameObject;
		}
		
		return null;
	}
	
	public override GameObject FindAttackablePriorityTarget(Skill skill)
	{
		List<Character> attackableTagets = skill.FindAttackableTargets();
		if (attackableTagets == null)
		{
			return null;
		}
		
		return FindMinHealthRatioCharacter(attackableTagets);
	}

	/// <summary>
	/// Uses the same selection as FindAttackablePriorityTarget.
	/// </summary>
	public override GameObject FindPriorityTarget(Skill skill)
	{
		List<Character> attackableTagets = skill.FindAttackableTargets();
		if (attackableTagets == null)
		{
			return null;
		}

		return FindMinHealthRatioCharacter(attackableTagets);
	}
}
