/*
 * Holds two plain cooldown records. Each UpdateTime call counts the remaining time down by the
 * delta, and IsCoolTime is true while that time is above zero.
 */
using UnityEngine;

public class InGameActivePotion
{
	// Memory
	public Item_Active	ActiveItem;
	public float		CoolTime;
	public float		RemainedUsabelTime;
	public int			ItemCount;

	public InGameActivePotion()
	{
	}
	
	public void	InitPotion(Item_Active activeItem, float coolTime, int itemCount)
	{
		ActiveItem = activeItem;
		CoolTime = coolTime;
		RemainedUsabelTime = 0;
		ItemCount = itemCount;
	}

	public void UpdateTime(float deltaTime)
	{
		if( 0 < RemainedUsabelTime )
		{
			// The count can drop below zero on its last step, and the next call resets it to 0.
			// For example, 0.1 remaining with a delta of 0.3 gives -0.2, then 0.
			RemainedUsabelTime -= deltaTime;
		}
		else
		{
			RemainedUsabelTime = 0;
		}
	}

	public bool	IsCoolTime()
	{
		if( RemainedUsabelTime <= 0 )
		{
			return false;
		}
		return true;
	}
}

public class InGameUltimateSkillPotion
{
	// DB
	public string		ItemName;
	
	// Memory
	public string		CharacterInfoName;
	public float		CoolTime;
	public float		RemainedAttackableTime;
	public bool			Used = true;

	public InGameUltimateSkillPotion()
	{
		RemainedAttackableTime = 0;
		// The constructor overrides Used's true initializer, so new instances start with Used
		// false.
		Used = false;
	}

	public void UpdateTime(float deltaTime)
	{
		if( 0 < RemainedAttackableTime )
		{
			RemainedAttackableTime -= deltaTime;
		}
		else
		{
			RemainedAttackableTime = 0;
		}
	}

	public bool	IsCoolTime()
	{
		if( RemainedAttackableTime <= 0 )
		{
			return false;
		}
		return true;
	}
}
