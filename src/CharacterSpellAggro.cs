/*
 * Adds up the AggroValue of every aggro spell on a character. An empty list gives 0, and entries
 * of other spell classes are skipped by the as-cast.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterSpellAggro : CharacterSpellObject
{
	public float AggroValue = 0;
	
	public static float ComputeCharacterAggro(List<CharacterSpellObject> aggroSpells)
	{
		float subtotalAggro = 0.0f;
		foreach (CharacterSpellObject spellObject in aggroSpells)
		{
			CharacterSpellAggro aggroSpellObject = spellObject as CharacterSpellAggro;
			if (aggroSpellObject != null)
			{
				subtotalAggro += aggroSpellObject.AggroValue;
			}
		}
		

		return subtotalAggro;
	}
}
