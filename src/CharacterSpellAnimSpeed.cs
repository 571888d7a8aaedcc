/*
 * Multiplies the SpeedValue of every anim-speed spell, starting from 1, so an empty list leaves
 * speed unchanged. Example: 0.5 and 2.0 give 1.0, and any single 0 gives 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterSpellAnimSpeed : CharacterSpellObject
{
	public float SpeedValue;
	
	public static float ComputeCharacterAnimSpeed(List<CharacterSpellObject> speedSpells)
	{
		float subtotalSpeed = 1.0f;
		foreach (CharacterSpellObject spellObject in speedSpells)
		{
			CharacterSpellAnimSpeed AnimSpellObject = spellObject as CharacterSpellAnimSpeed;
			if (AnimSpellObject != null)
			{
				subtotalSpeed *= AnimSpellObject.SpeedValue;
			}
		}
		
		return subtotalSpeed;
	}
}
