using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Characters spawned as a stage spawns them (CharacterMaker.SpawnCharacter over the character,
/// skill tree and skill data in Resources/) on two teams. What Resources/ does not hold (avatars are
/// art; the state manager, AI and hit effect prefabs) is handed to the factories as blank objects
/// carrying the components the code reads, and the characters' skill trees serve as basic attacks,
/// the skills the AI plays on its own.
/// </summary>
internal static class BattleRig
{
	public static void Reset()
	{
		Engine.Reset();
		ResourceFactories.RemoveOldResources();
		GameInfo.RebootGameInfo();
		GameTimer.SetTimeScale(1.0f);
		GameTimer.SetPause(false);
		ApplicationConfig.ApplicationName = string.Empty;
		CharacterMaker.AttachAllSkillsForEditor = false;

		GameObject ai = new GameObject("CharacterAi");
		ai.AddComponent<CharacterAi>();
		GameObject stateManager = new GameObject("CharacterStateManager");
		stateManager.AddComponent<CharacterStateManager>();
		AddStates(stateManager, typeof(CharacterStateNone), typeof(CharacterStateIdle), typeof(CharacterStateStun), typeof(CharacterStateDamage), typeof(CharacterStateSkill), typeof(CharacterStateDeath));
		GameObject move = AddStates(stateManager, typeof(CharacterStateMove));
		AddStates(move, typeof(CharacterStateMoveTo), typeof(CharacterStateMoveToFightingLine), typeof(CharacterStateMoveBackMyPosition), typeof(CharacterStateMoveForAttack));
		PrefabFactory.GetFactory().AddObject(stateManager);
		GameObject hitEffect = new GameObject("DamageEffectCenter");
		hitEffect.AddComponent<DestroyAfterObject>();
		GameWorldPrefabFactory.GetFactory().AddObject(hitEffect);

		foreach (string name in new[] { "Character_Knight", "Character_Goblin", "Character_Archer" })
		{
			CharacterInfo info = CharacterFactory.GetFactory().FindCharacterInfo(name);
			info.AiPrefab = ai;
			info.SkillTreeList[0].SkillAttachedType = SKILL_ATTACHED_TYPE.SKILL_ATTACHED_BASIC;
			GameObject avatar = new GameObject(info.AvatarName);
			avatar.AddComponent<AvatarInfo>();
			AvatarFactory.GetFactory().AddObject(avatar);
		}

		PlayerManager players = GameInfo.GetPlayerManager();
		players.CreatePlayTeam(1).TeamPlace = PlayTeam.TEAM_PLACE.LEFT_TEAM;
		players.CreatePlayTeam(2).TeamPlace = PlayTeam.TEAM_PLACE.RIGHT_TEAM;
	}

	private static GameObject AddStates(GameObject parent, params Type[] states)
	{
		GameObject child = null;
		foreach (Type state in states)
		{
			child = new GameObject(state.Name);
			child.transform.parent = parent.transform;
			child.AddComponent(state);
		}
		return child;
	}

	/// <summary>A "Character_" + name of star and level 1, at x on the team, idle.</summary>
	public static Character Spawn(string name, int teamId, float x)
	{
		ulong characterId = (ulong)SpawnedCharacters.GetSpawnedCharacters().GetAllCharacters().Count + 1;
		Character character = CharacterMaker.SpawnCharacter("Character_" + name, teamId, 1, 1, 1, 1, 0, false, 0, characterId, CHARACTER_CONTROL_TYPE.AUTO_TIMER);
		character.transform.position = new Vector3(x, 0, 0);
		character.StateManager.ChangeState(CharacterStateIdle.MakeStateParams());
		return character;
	}

	/// <summary>A weapon of the attacker's first skill that hits with that power.</summary>
	public static WeaponObject Weapon(Character attacker, float power)
	{
		WeaponObject weapon = new GameObject("Weapon").AddComponent<WeaponObject>();
		Character.CharacterOwnedSkill ownedSkill = attacker.GetOwnedSkills()[0];
		weapon.GetWeaponParamData().CharacterOwnedSkill = ownedSkill;
		weapon.GetWeaponParamData().SkillPrefab = ownedSkill.SkillPrefab;
		weapon.GetWeaponParamData().OnAttackPower = power;
		return weapon;
	}

	/// <summary>A Skill_Status add-on (its object's name is the spell id) giving the values for seconds.</summary>
	public static Skill_Status StatusAddOn(string name, AttackExtender.SPELL_TARGET target, float seconds, params (STATUS_SPELL_TYPE, float)[] values)
	{
		Skill_Status addOn = new GameObject(name).AddComponent<Skill_Status>();
		addOn.SpellTarget = target;
		addOn.SpellTime = seconds;
		foreach ((STATUS_SPELL_TYPE type, float value) in values)
			addOn.Status.Add(new Skill_Status.State { Type = type, Value = value });
		return addOn;
	}
}

/// <summary>Damage of a weapon hit (Character.AttackByWeapon): defence, critical, dodge and death.</summary>
public class BattleRuleTests
{
	public BattleRuleTests()
	{
		BattleRig.Reset();
	}

	[Fact]
	public void DefenceOf200HalvesTheDamageTaken()
	{
		Assert.Equal(0.5f, AssistStatus.ToDamageReceiveRatio(200, 1));
		// The damage-received factor multiplies what defence lets through; negative defence counts as none.
		Assert.Equal(1f, AssistStatus.ToDamageReceiveRatio(200, 2));
		Assert.Equal(1f, AssistStatus.ToDamageReceiveRatio(-100, 1));
	}

	[Fact]
	public void WeaponHitLosesTheShareTheVictimsDefenceStops()
	{
		Character knight = BattleRig.Spawn("Knight", 1, 0);
		Character goblin = BattleRig.Spawn("Goblin", 2, 0);
		goblin.ApplyBaseStatus(1000, 10, 100);
		goblin.SetShowDamgeText(false);
		WeaponObject sword = BattleRig.Weapon(knight, 100);
		bool destroyed;

		Character.AttackByWeapon(knight, goblin, sword, out destroyed);
		Assert.Equal(900, goblin.GetCurrentCharacterStatus().Hp);
		Assert.Equal(CHARACTER_AI_PATTERN.AI_DAMAGE, goblin.GetAiPattern());

		BattleRig.StatusAddOn("Guard", AttackExtender.SPELL_TARGET.TO_TARGET, 10, (STATUS_SPELL_TYPE.Pd, 200)).AttackByWeapon(knight, goblin, sword);
		Engine.RunFrame(0.02f);
		Character.AttackByWeapon(knight, goblin, sword, out destroyed);
		Assert.Equal(850, goblin.GetCurrentCharacterStatus().Hp);

		// A damage-received factor above 1 does not make a hit stronger than its power.
		BattleRig.StatusAddOn("Curse", AttackExtender.SPELL_TARGET.TO_TARGET, 10, (STATUS_SPELL_TYPE.RvRatio_Pd, -3)).AttackByWeapon(knight, goblin, sword);
		Engine.RunFrame(0.02f);
		Character.AttackByWeapon(knight, goblin, sword, out destroyed);
		Assert.Equal(750, goblin.GetCurrentCharacterStatus().Hp);
	}

	[Fact]
	public void CriticalHitsDodgesAndTheKillingBlow()
	{
		Character knight = BattleRig.Spawn("Knight", 1, 0);
		Character goblin = BattleRig.Spawn("Goblin", 2, 0);
		goblin.ApplyBaseStatus(1000, 10, 100);
		goblin.SetShowDamgeText(false);
		WeaponObject sword = BattleRig.Weapon(knight, 100);
		bool destroyed;

		sword.GetWeaponParamData().WeaponRandomResult.IsCri = true;
		Character.AttackByWeapon(knight, goblin, sword, out destroyed);
		Assert.Equal(850, goblin.GetCurrentCharacterStatus().Hp);

		sword.GetWeaponParamData().WeaponRandomResult.IsDodge = true;
		Character.AttackByWeapon(knight, goblin, sword, out destroyed);
		Assert.Equal(850, goblin.GetCurrentCharacterStatus().Hp);

		sword.GetWeaponParamData().WeaponRandomResult = new WeaponObject.SkillRandomResult();
		sword.GetWeaponParamData().OnAttackPower = 5000;
		Character.AttackByWeapon(knight, goblin, sword, out destroyed);
		Assert.Equal(0, goblin.GetCurrentCharacterStatus().Hp);
		Assert.True(goblin.IsDead());
		Assert.Equal(CHARACTER_AI_PATTERN.AI_DEATH, goblin.GetAiPattern());
	}

	/// <summary>A hit character holds the damage motion for its minimum 0.2 s, though its damage animation has ended; then, with nothing for its AI to do, it goes idle.</summary>
	[Fact]
	public void HitCharacterHoldsTheDamageMotionThenGoesIdle()
	{
		Character goblin = BattleRig.Spawn("Goblin", 2, 0);
		goblin.SetAiIsAllowed(false);
		goblin.AiGoDamage();
		for (int frame = 0; frame < 3; frame++)
			Engine.RunFrame(0.05f);
		Assert.Equal(CHARACTER_AI_PATTERN.AI_DAMAGE, goblin.GetAiPattern());

		for (int frame = 0; frame < 3; frame++)
			Engine.RunFrame(0.05f);
		Assert.Equal(CHARACTER_AI_PATTERN.AI_IDLE, goblin.GetAiPattern());
	}
}
