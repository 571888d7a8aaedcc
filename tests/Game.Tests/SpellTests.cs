/*
 * Checks how status spells given by a Skill_Status add-on change a character's current status.
 * Each test spawns characters through BattleRig and builds an add-on with BattleRig.StatusAddOn
 * from a name, a spell target, a number and pairs of spell type and value. It applies the add-on
 * with AttackByWeapon, then runs an Engine frame so that the status is recomputed before
 * GetCurrentCharacterStatus is read.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Status spells as the Skill_Status add-on gives them (AttackExtender, CharacterSpellManager,
/// CharacterSpellStatus.ComputeStatus through StatusSpellInfo) and what they do to a character's status.
/// </summary>
public class SpellTests
{
	/// <summary>
	/// xUnit builds a new instance for every Fact, so this reset runs before each test.
	/// </summary>
	public SpellTests()
	{
		BattleRig.Reset();
	}

	[Fact]
	public void StatusSpellsAddFlatValuesAndMultiplyFactorsAndARepeatedOneReplacesItself()
	{
		Character knight = BattleRig.Spawn("Knight", 1, 0);
		float basePd = knight.GetCurrentCharacterStatus().Pd;
		Skill_Status haste = BattleRig.StatusAddOn("Haste", AttackExtender.SPELL_TARGET.ToMe, 10,
			(STATUS_SPELL_TYPE.Pd, 10), (STATUS_SPELL_TYPE.Ratio_Cooltime, 0.2f), (STATUS_SPELL_TYPE.Ratio_SkillSpeed, 0.5f));
		Skill_Status rush = BattleRig.StatusAddOn("Rush", AttackExtender.SPELL_TARGET.ToMe, 10,
			(STATUS_SPELL_TYPE.Pd, 10), (STATUS_SPELL_TYPE.Ratio_Cooltime, 0.2f), (STATUS_SPELL_TYPE.Ratio_SkillSpeed, 0.5f));

		// Haste is applied twice, yet the cooltime ratio is 0.8, which is one factor of 1 − 0.2.
		// The second Haste replaced the first rather than stacking.
		haste.AttackByWeapon(knight, null, null);
		haste.AttackByWeapon(knight, null, null);
		Engine.RunFrame(0.02f);
		Assert.Equal(0.8f, knight.GetCurrentCharacterStatus().ToCooltimeRatio(), 4);

		rush.AttackByWeapon(knight, null, null);
		Engine.RunFrame(0.02f);
		AssistStatus status = knight.GetCurrentCharacterStatus();
		Assert.Equal(basePd + 20, status.Pd, 4);
		// Rush has its own name, so it stacks with Haste: Pd gains 10 + 10, cooltime becomes 0.8 ×
		// 0.8 = 0.64, and skill speed becomes 1.5 × 1.5 = 2.25.
		Assert.Equal(0.64f, status.ToCooltimeRatio(), 4);
		Assert.Equal(2.25f, status.ToSkillSpeed(), 4);
	}

	[Fact]
	public void RatioHpSpellGivesAShareOfBaseHpUntilItRunsOut()
	{
		Character knight = BattleRig.Spawn("Knight", 1, 0);
		knight.ApplyBaseStatus(1000, 10, 100);

		BattleRig.StatusAddOn("Blessing", AttackExtender.SPELL_TARGET.ToMe, 0.5f, (STATUS_SPELL_TYPE.Ratio_Hp, 0.3f)).AttackByWeapon(knight, null, null);
		Engine.RunFrame(0.02f);
		// A Ratio_Hp of 0.3 on a base HP of 1000 adds 300, giving 1300.
		Assert.Equal(1300, knight.GetCurrentCharacterStatus().Hp, 3);

		// This test passes 0.5 where the others pass 10. Thirty frames of 0.02 s (0.6 s) must end
		// the spell, bringing HP back to 1000 and removing the spell.
		for (int i = 0; i < 30; i++)
			Engine.RunFrame(0.02f);
		Assert.Equal(1000, knight.GetCurrentCharacterStatus().Hp, 3);
		Assert.False(knight.HasSpell(CHARACTER_SPELL_TYPE.SPELL_STATUS));
	}

	[Fact]
	public void AddOnWorksOnTheVictimOrOnTheAttacker()
	{
		foreach ((AttackExtender.SPELL_TARGET target, bool onVictim) in new[] {
			(AttackExtender.SPELL_TARGET.TO_TARGET, true), (AttackExtender.SPELL_TARGET.ToMe, false), (AttackExtender.SPELL_TARGET.PUSH_ONLY_INTERNAL, false) })
		{
			Character knight = BattleRig.Spawn("Knight", 1, 0);
			Character goblin = BattleRig.Spawn("Goblin", 2, 0);
			BattleRig.StatusAddOn("Mark", target, 10, (STATUS_SPELL_TYPE.Pw, 5)).AttackByWeapon(knight, goblin, null);

			// Only TO_TARGET puts the spell on the victim. ToMe and PUSH_ONLY_INTERNAL put it on
			// the attacker, so exactly one of the two characters holds it.
			Assert.Equal(onVictim, goblin.HasSpell(CHARACTER_SPELL_TYPE.SPELL_STATUS));
			Assert.Equal(!onVictim, knight.HasSpell(CHARACTER_SPELL_TYPE.SPELL_STATUS));
		}
	}
}
