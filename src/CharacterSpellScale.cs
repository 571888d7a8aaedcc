/*
 * Scales the character while the spell lasts. ApplyUpdatingSpell runs every update and eases
 * ScalingValue from 1 toward ScaleValue over the first second after the spell starts, then back
 * toward 1 during its last second. ComputeCharacterScale multiplies the current values of every
 * scale spell in a list.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterSpellScale : CharacterSpellObject
{
	//--------------------------
	// Constant
	//--------------------------
	const float ScalingUpTime = 1.0f;
	const float ScalingDownTime = 1.0f;

	//--------------------------
	// Inner spell data
	//--------------------------
	public float ScaleValue;
	float ScalingValue = 1.0f;


	/* Updating Override */
	public override void ApplyUpdatingSpell (CharacterSpellManager spellManager)
	{
		// During the last second the ratio equals the remaining time. For example, with ScaleValue
		// 2 and 0.25 seconds left, the value is 1.25.
		if ( 0.0f <= SpellRecoverAfterTime && SpellRecoverAfterTime < ScalingUpTime )
		{
			float updatingRatioForScalingUp = 1.0f - (1.0f - SpellRecoverAfterTime) / ScalingUpTime;
			if (updatingRatioForScalingUp <= 0.0f)
			{
				ScalingValue = 1.0f;
			}
			else
			{
				ScalingValue = (ScaleValue - 1.0f) * updatingRatioForScalingUp + 1.0f;
			}
		}
		/* already spell is enough to scaling character */
		else if (ScaleValue != ScalingValue)
		{
			// The ratio grows with SpellPastTime. With ScaleValue 2 and 0.5 seconds elapsed, the
			// value is 1.5. Once the ratio reaches 1 the value snaps to ScaleValue, and this
			// branch stops running.
			float updatingRatioForScalingDown = SpellPastTime / ScalingDownTime;
			if ( ScalingDownTime <= updatingRatioForScalingDown )
			{
				ScalingValue = ScaleValue;
			}
			else
			{
				ScalingValue = (ScaleValue - 1.0f) * updatingRatioForScalingDown + 1.0f;
			}
		}
	}

	/// <summary>
	/// Spells of other types are skipped, and an empty list gives 1. For example, values 1.5 and 2
	/// give 3.
	/// </summary>
	public static float ComputeCharacterScale(List<CharacterSpellObject> scaleSpells )
	{
		float charScaling = 1.0f;
		foreach (CharacterSpellObject scaleSpell in scaleSpells)
		{
			CharacterSpellScale scaleSpellObject = scaleSpell as CharacterSpellScale;
			if ( scaleSpellObject != null )
			{
				charScaling = charScaling * scaleSpellObject.ScalingValue;
			}
		}

		return charScaling;
	}
}
