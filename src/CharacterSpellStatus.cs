using System.Collections.Generic;
using UnityEngine;

public class CharacterSpellStatus : CharacterSpellObject
{
	public List<Skill_Status.State>	Status = new List<Skill_Status.State>();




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
	/// Sums only Hp entries, which after assignment includes the converted Ratio_Hp ones.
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
	/// Adds the instant Hp once per cycle tick. RemoveSpell subtracts only a single amount, so a
	/// count above one leaves extra Hp.
	/// </summary>
	public override void ApplySpellContext(CharacterSpellManager spellManager)
	{
		Character ownerCharacter = spellManager.GetOwnerCharacter();

		ownerCharacter.AddInstantSpellHp( (int)ComputeInstantHpState() );
	}
	/// <summary>
	/// The cast to int truncates in both directions, so the amount removed equals the amount added
	/// per tick.
	/// </summary>
	public override void RemoveSpell (CharacterSpellManager spellManager)
	{
		Character ownerCharacter = spellManager.GetOwnerCharacter();

		ownerCharacter.AddInstantSpellHp( -(int)ComputeInstantHpState() );

		if (SpawnedEffect != null)
		{
			/* Destroy spawned effect */
			RemoveSpellEffectObject(spellManager.GetOwnerCharacter());
		}
	}
}
