/*
 * Spawns characters by name, team and x position in a freshly reset battle, runs frames, and then
 * reads the AI pattern or calls AiBrain.ThinkAgain for the state parameters the brain picks. The
 * brain's choices are compared with FindSkillToAttack, with flee and fighting lines, and with stun
 * spells put on the characters.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// What the AI (CharacterAi, asked by the character states) makes a character do: when it thinks,
/// which skill and target it attacks with, where it walks, and the stun it is put into.
/// </summary>
public class CharacterAiTests
{
	public CharacterAiTests()
	{
		// xUnit creates a new instance for every test, so each test starts from a reset battle.
		BattleRig.Reset();
	}

	[Fact]
	public void ThinksOnlyOnceItsIntervalHasPassed()
	{
		Character knight = BattleRig.Spawn("Knight", 1, 0);
		BattleRig.Spawn("Goblin", 2, 300);

		// Three frames of 0.06 s (0.18 s) leave the knight idle; the fourth, reaching 0.24 s,
		// passes its think interval.
		for (int i = 0; i < 3; i++)
			Engine.RunFrame(0.06f);
		Assert.Equal(CHARACTER_AI_PATTERN.AI_IDLE, knight.GetAiPattern());

		Engine.RunFrame(0.06f);
		Assert.Equal(CHARACTER_AI_PATTERN.AI_MOVE_TO_FIGHTING_LINE, knight.GetAiPattern());
	}

	[Fact]
	public void AttacksWithTheSkillAndTargetFindSkillToAttackPicks()
	{
		Character archer = BattleRig.Spawn("Archer", 1, 0);
		Character.CharacterOwnedSkill shot = archer.GetOwnedSkills()[0];
		// Placing the goblin at half the shot's final range keeps it in reach.
		Character goblin = BattleRig.Spawn("Goblin", 2, shot.AttachedSkill.GetFinalRangeAttackDistance() * 0.5f);
		Engine.RunFrame(0.02f);
		Character target;
		// Asking FindSkillToAttack first gives the skill and target that ThinkAgain's choice must
		// match.
		Character.CharacterOwnedSkill skill = archer.FindSkillToAttack(SKILL_TRIGGER_TYPE.TRIGGER_ANY, out target);

		CharacterStateSkill.CharacterStateSkillParams attack = Assert.IsType<CharacterStateSkill.CharacterStateSkillParams>(archer.StateManager.AiBrain.ThinkAgain());
		Assert.Equal(CHARACTER_AI_PATTERN.AI_ATTACK_TARGET, attack.AiPattern);
		Assert.Same(skill, attack.AiOwnedSkill);
		Assert.Same(goblin, target);
		Assert.Same(goblin, attack.AiTargetCharacter);
		Assert.Same(goblin.gameObject, archer.StateManager.AiBrain.GetAiTarget());
	}

	[Fact]
	public void RangedCharacterStepsBackFromAnEnemyInsideItsFleeLineAndHoldsBeyondIt()
	{
		// The archer at -10 and the goblin at 0 are 10 apart, inside the flee line of 50.
		Character archer = BattleRig.Spawn("Archer", 1, -10);
		BattleRig.Spawn("Goblin", 2, 0);
		archer.SetFleeLine(50);
		archer.SetFightingLine(100);
		// Setting every skill's attackable time to zero ensures that the choice is made by
		// distance, not by skill timing.
		archer.GetOwnedSkills().ForEach(x => x.AttackableTime = 0);
		Engine.RunFrame(0.02f);

		CharacterStateMoveTo.CharacterStateMoveToParams flee = Assert.IsType<CharacterStateMoveTo.CharacterStateMoveToParams>(archer.StateManager.AiBrain.ThinkAgain());
		Assert.Equal(CHARACTER_AI_PATTERN.AI_MOVE_TO, flee.AiPattern);
		Assert.True(flee.MovingBack);

		// At -80 the goblin is 80 away, beyond the flee line, so ThinkAgain returns null and picks
		// nothing new.
		archer.transform.position = new Vector3(-80, 0, 0);
		Engine.RunFrame(0.02f);
		Assert.Null(archer.StateManager.AiBrain.ThinkAgain());
	}

	[Fact]
	public void StunSpellStunsTheCharacterUnlessAnAntiStunIsOn()
	{
		Character knight = BattleRig.Spawn("Knight", 1, 0);
		Character guarded = BattleRig.Spawn("Knight", 1, -50);
		BattleRig.Spawn("Goblin", 2, 300);
		// The anti-stun is put on the guarded knight itself for 10 seconds before either stun is
		// added.
		AttackExtender antiStun = new GameObject("Steadfast").AddComponent<Skill_AntiStun>();
		antiStun.SpellTarget = AttackExtender.SPELL_TARGET.ToMe;
		antiStun.SpellTime = 10;
		antiStun.AttackByWeapon(guarded, null, null);

		foreach (Character character in new[] { knight, guarded })
		{
			// Both knights get the same 10-second stun; only the unguarded one shows the stun
			// pattern.
			CharacterSpellObject stun = CharacterSpellManager.CreateCharacterSpellObject(CHARACTER_SPELL_TYPE.SPELL_STUN);
			stun.InitSpellObject("Stun", 10, null);
			stun.InitSpellCycleContext(null);
			character.GetSpellManager().AddSpell(stun);
		}
		Engine.RunFrame(0.02f);

		Assert.Equal(CHARACTER_AI_PATTERN.AI_STUN, knight.GetAiPattern());
		Assert.Equal(CHARACTER_AI_PATTERN.AI_IDLE, guarded.GetAiPattern());
	}
}
