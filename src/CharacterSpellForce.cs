/*
 * Handles push forces on a character: an instant push, and the vector sum of all lasting force
 * spells.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterSpellForce : CharacterSpellObject
{
	public Vector3 ForceValue = Vector3.zero;
	
	/// <summary>
	/// Forwards the velocity straight to the owner at once, without going through any stored spell
	/// object.
	/// </summary>
	public static void ApplyInstantSpellContext(Character ownerCharacter, Vector3 pushedVelocity, AttackExtender.SPELL_TARGET spellTarget)
	{
		ownerCharacter.SetPushedVelocity(pushedVelocity, spellTarget);
	}

	/// <summary>
	/// Other spell classes in the list are ignored. Example: (1,0,0) plus (0,2,0) gives (1,2,0),
	/// and an empty list gives zero.
	/// </summary>
	public static Vector3 ComputeCharacterForce(List<CharacterSpellObject> forceSpells)
	{
		Vector3 subtotalForce = Vector3.zero;
		foreach (CharacterSpellObject spellObject in forceSpells)
		{
			CharacterSpellForce forceSpellObject = spellObject as CharacterSpellForce;
			if (forceSpellObject != null)
			{
				subtotalForce += forceSpellObject.ForceValue;
			}
		}
		
		return subtotalForce;
	}
}
