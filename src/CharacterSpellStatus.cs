/*
 * A spell that carries a list of stat changes. AssignSkillStatus stores the list and turns
 * ratio-of-HP entries into flat HP using the owner's base stats. ComputeStatus folds every status
 * spell in a list into one value per status type. Flat HP entries are added to the owner as
 * instant spell HP on each cycle tick and taken back when the spell is removed.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterSpellStatus : CharacterSpellObject
{
	public List<Skill_Status.State>	Status = new List<Skill_Status.State>();
	/// <summary>
	/// Holds the amount added by the latest tick so RemoveSpell can subtract exactly that.
	/// </summary>
	private int						appliedInstantHp = 0;




	/* assign status */
	public void		AssignSkillStatus(List<Skill_Status.State> skillStatus, Character ownerCharacter)
	{
		AssistStatus baseStatus = ownerCharacter.GetBaseStatus();

		this.Status = skillStatus;
		foreach (Skill_Status.State state in skillStatus)
		{
			STATUS_SPELL_TYPE spellType = state.Type;

		    if (spellType != STATUS_SPELL_TYPE.Ratio_Hp)
            {}
            else
            {
                state.Type = STATUS_SPELL_TYPE.Hp;
                state.Value = baseStatus.Hp * state.Value;	// spell value refers to hp status value
            }
		}
	}


	/// <summary>
	/// Sums only the Hp entries and returns 0 when there are none.
	/// </summary>
	public float	ComputeInstantHpState()
	{
		float instantHpValue = 0;
		foreach (Skill_Status.State state in Status)
		{
			STATUS_SPELL_TYPE spellType = state.Type;
			if (spellType != STATUS_SPELL_TYPE.Hp)
			{
				continue;
			}

			instantHpValue = instantHpValue + state.Value;
		}

		return instantHpValue;
	}


	//--------------------------
	// Computing status
	//--------------------------

	public static float[]	ComputeStatus(List<CharacterSpellObject> speedSpells)
	{
		// One slot per status type, indexed by the enum value and starting from the cleared
		// values.
		float[] statusValueBuffer = StatusSpellInfo.CreateStatusClearBuffer();

		foreach (CharacterSpellObject spellObject in speedSpells)
		{
			CharacterSpellStatus statusSpellObject = spellObject as CharacterSpellStatus;
			if (statusSpellObject == null)
			{
				continue;
			}

			foreach (Skill_Status.State state in statusSpellObject.Status)
			{
				StatusSpellInfo.StateInfo stateInfo = StatusSpellInfo.GetStateInfo(state.Type);
				// The offset is added to the stored value before use. PLUS adds the result,
				// MULTIPLY multiplies by it, and RV_MULTIPLY multiplies by one minus it, so 0.2
				// scales the slot by 0.8. Other operation types leave the slot unchanged.
				float spellValue = stateInfo.ZeroBaseToSpellValue + state.Value;

				switch ( stateInfo.OpType )
				{
				case STATUS_SPELL_OP_TYPE.PLUS :
					statusValueBuffer[(int)state.Type] += spellValue;
					break;

				case STATUS_SPELL_OP_TYPE.MULTIPLY :
					statusValueBuffer[(int)state.Type] *= spellValue;
					break;

				case STATUS_SPELL_OP_TYPE.RV_MULTIPLY :
					statusValueBuffer[(int)state.Type] *= (1.0f - spellValue);
					break;
				}
			}
		}

		return statusValueBuffer;
	}


	/// <summary>
	/// Adds the instant Hp once per cycle tick. The character caps the held spell Hp at the spells'
	/// total, so repeated ticks refill it rather than stack.
	/// </summary>
	public override void ApplySpellContext(CharacterSpellManager spellManager)
	{
		Character ownerCharacter = spellManager.GetOwnerCharacter();

		// The int cast truncates, so 99.9 becomes 99.
		int instantHp = (int)ComputeInstantHpState();
		// This is overwritten, not accumulated.
		appliedInstantHp = instantHp;
		ownerCharacter.AddInstantSpellHp( instantHp );
	}
	/// <summary>
	/// Subtracts one tick's amount, or nothing if the spell never ticked.
	/// </summary>
	public override void RemoveSpell (CharacterSpellManager spellManager)
	{
		Character ownerCharacter = spellManager.GetOwnerCharacter();

		ownerCharacter.AddInstantSpellHp( -appliedInstantHp );
		appliedInstantHp = 0;

		if (SpawnedEffect != null)
		{
			/* Destroy spawned effect */
			RemoveSpellEffectObject(spellManager.GetOwnerCharacter());
		}
	}
}
