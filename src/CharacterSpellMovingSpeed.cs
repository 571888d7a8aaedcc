/*
 * Adds up the MovingSpeed of every moving-speed spell in a list. It starts from 0, so an empty
 * list gives 0, and other spell classes are skipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterSpellMovingSpeed : CharacterSpellObject
{
	public float MovingSpeed = 0.0f;

	public static float ComputeCharacterMovingSpeed(List<CharacterSpellObject> speedSpells)
	{
		float subtotalSpeed = 0.0f;
		foreach (CharacterSpellObject spellObject in speedSpells)
		{
			CharacterSpellMovingSpeed movingSpeedSpellObject = spellObject as CharacterSpellMovingSpeed;
			if (movingSpeedSpellObject != null)
			{
				subtotalSpeed += movingSpeedSpellObject.MovingSpeed;
			}
		}
		
		return subtotalSpeed;
	}
}
