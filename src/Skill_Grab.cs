/*
 * On a weapon hit, puts the victim into the grabbed state. That state receives the attacker, the
 * direction to the victim in the attacker's model space, the attacker's position, SpellTime and
 * the skill prefab name. When the attack ends, every listed victim still in the grabbed AI pattern
 * is returned to idle.
 */
using UnityEngine;
using System.Collections.Generic;

public class Skill_Grab : AttackExtender
{
	public override void AttackByWeapon(Character attackCharacter, Character victimCharacter, WeaponObject weaponObject)
	{
		if ( ( attackCharacter != null ) && ( victimCharacter != null ) )
		{
			// The offset between base positions is turned into a direction in the attacker's model
			// frame before it is handed to the grabbed state.
			Vector3 characterToCharacterInWorld = victimCharacter.GetCharacterBasePosition() - attackCharacter.GetCharacterBasePosition();
			Vector3 characterToCharacterInGrounded = attackCharacter.ComputeCharacterDirectionInModel( characterToCharacterInWorld);

			CharacterStateGrabbed.CharacterStateGrabbedParams grabbedStateParam =
				CharacterStateGrabbed.MakeStateParams(attackCharacter, characterToCharacterInGrounded, attackCharacter.transform.position, SpellTime, weaponObject.GetWeaponParamData().SkillPrefab.name);
			victimCharacter.StateManager.ChangeState(grabbedStateParam);
		}
	}

	// called for 'victim' victims
	public override void EndAttackByWeapon(Character attackCharacter, List<GameObject> victimActors, WeaponObject weaponObject)
	{
		// Null entries and objects without a Character component are skipped.
		foreach (GameObject victimActor in victimActors)
		{
			if (victimActor != null)
			{
				Character	victimCharacter = victimActor.GetComponent<Character>();
				if (victimCharacter != null)
				{
					// Only victims still grabbed are reset, so a victim that has already left the
					// state is not forced to idle.
					CharacterState currState = victimCharacter.StateManager.GetCurrentState();
					if ((currState != null) && (currState.GetAiPattern() == CHARACTER_AI_PATTERN.AI_GRABBED))
					{
						victimCharacter.StateManager.ChangeState( CharacterStateIdle.MakeStateParams() );
					}
				}
			}
		}
	}
}
