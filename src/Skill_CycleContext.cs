/*
 * Returns the serialized SpellContext field as the cycle context for spells built by derived
 * skills.
 */
using UnityEngine;

public class Skill_CycleContext : AttackExtender
{
	public AttackExtender.SpellContext SpellCycleContext;

	public override AttackExtender.SpellContext GetSpellCycleContext()
	{
		return SpellCycleContext;
	}
}
