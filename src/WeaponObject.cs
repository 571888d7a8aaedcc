/*
 * Carries a skill's attack data from the casting character to weapon objects and turns it into
 * attack extenders, damage and spawned follow-up objects. CopyWeaponParamsFromSkill snapshots the
 * owner's stats, targets and random state into WeaponParamData. Attack then rolls dodge, critical
 * and extender chances against the target, runs the playing attack extenders, spawns the fire-on
 * prefab and applies damage when a subclass asks for it. A spawned prefab's WeaponObject gets a
 * duplicated parameter set and a child random state from its parent, so a chain of weapons keeps
 * the same attacker snapshot. SkillTreeWeaponInfo values, when set, take precedence over the
 * inspector fields for extenders, their probability and the fire-on prefab.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class WeaponObject : MonoBehaviour
{
	/// <summary>
	/// Launch angle passed with RangeAttackDistance to Projectile.MakeInitialForceByDistance, and
	/// only when the skill enabled initial projectile force.
	/// </summary>
	private const float			RangeAttackHighestDegreeAngle = 35;

	protected Character			OwnerCharacter = null;

	/// <summary>
	/// Stat fields are copied as values from the owner in CopyWeaponParamsFromSkill, so later
	/// changes to the owner's status do not alter a weapon already spawned.
	/// </summary>
	public class WeaponParams
	{
		public WEAPON_TARGET_SIDE_TYPE	TargetSide;
		public GameObject				TargetActor;
		public List<GameObject>			MultiTargetActors;
		public Vector3					TargetLocation;
		public Skill					SkillPrefab;
		public Character.CharacterOwnedSkill
										CharacterOwnedSkill;

		public float					AttackerPdp;
		public float					AttackerMdp;
		public float					AttackerCri;
		public float					AttackerBs;
		public float					AttackerBaseHp;
		public int						AttackerTeamId;
		public float					AttackerCharLevel;
		public int						AttackerStarLevel;
		public float					AttackPower;
		public ulong					AttackerCharacterId;
		public ulong					AttackerPlayerId;
		public float					OnAttackPower;
		public int						OnAttackCount;

		public SkillRandom				WeaponRandom = new SkillRandom();
		/// <summary>
		/// A struct, so copying WeaponParams copies the last roll results by value along with it.
		/// </summary>
		public SkillRandomResult		WeaponRandomResult = new SkillRandomResult();


		/// <summary>
		/// Shallow copy, then a separate target list and random state so a follow-up weapon does
		/// not share them with its parent; the target list is copied only when MultiTargetActors is
		/// non-null.
		/// </summary>
		public WeaponParams Duplicate()
		{
			// MemberwiseClone leaves reference fields shared, which is why the list and the random
			// object are replaced right after.
			WeaponParams copiedParam = (WeaponParams)MemberwiseClone();
			
			if (null != MultiTargetActors)
			{
				copiedParam.MultiTargetActors = new List<GameObject>(MultiTargetActors);
			}
			copiedParam.WeaponRandom = WeaponRandom.Duplicate();
			return copiedParam;
		}

		public uint GetRandomSeed()
		{
			return WeaponRandom.MyRandomSeed;
		}

		/// <summary>
		/// Results are first reset to no dodge, no critical and extenders on, so with a null victim
		/// every extender may still run. Each roll is keyed by the victim's character_id and a
		/// state type: dodge uses the victim's current Dodge, critical uses the attacker's
		/// snapshotted Cri, and the extender roll uses the weapon's playing probability, with the
		/// skill-tree value taking precedence.
		/// </summary>
		public void ComputeWeaponRandomResult(Character victim, WeaponObject weaponObject)
		{
			WeaponRandomResult.IsDodge = false;
			WeaponRandomResult.IsCri = false;
			WeaponRandomResult.IsAttackExtenders = true;

			if (null == victim)
				return;

			AssistStatus victimCurrentStatus = victim.GetCurrentCharacterStatus();
			WeaponRandomResult.IsDodge = WeaponRandom.IsStateRandomChoosed(victim.CharacterGameData.character_id, (int)SkillRandom.STATE_TYPE.DODGE, victimCurrentStatus.Dodge);
			WeaponRandomResult.IsCri = WeaponRandom.IsStateRandomChoosed(victim.CharacterGameData.character_id, (int)SkillRandom.STATE_TYPE.CRI, (float)AttackerCri);
			WeaponRandomResult.IsAttackExtenders = WeaponRandom.IsStateRandomChoosed(victim.CharacterGameData.character_id, (int)SkillRandom.STATE_TYPE.ATTACK_EXTENDER, weaponObject.GetPlayingAttackExtendersProbability());
		}
	}

	public struct SkillRandomResult
	{
		public bool		IsDodge;
		public bool		IsCri;
		public bool		IsAttackExtenders;
	}

	protected WeaponParams		WeaponParamData = new WeaponParams();
	protected bool				bProcessDamageOnAttack = false;

	public GameObject			FireOnPrefab;
	public FIRE_ON_SPAWN_POINT_TYPE
								SpawnPointType = FIRE_ON_SPAWN_POINT_TYPE.WEAPON_LOCATION;
	public GameObject			DamageEffectLocationObject;
	/// <summary>
	/// Scales incoming attack power: a skill power of 100 with ratio 1.5 gives 150, and a child
	/// weapon with ratio 0.5 then gets 75.
	/// </summary>
	public float				DamageRatio = 1.0f;

	/// <summary>
	/// Size of a box centred on the spawn point; with x = 2 the x offset falls between -1 and 1,
	/// and a zero size leaves the position unchanged.
	/// </summary>
	public Vector3				SpawnRandomBoxSize = Vector3.zero;
	/// <summary>
	/// When false, the spawned object gets back its prefab rotation or scale instead of the one
	/// taken from this weapon.
	/// </summary>
	public bool					SpawnedObjectInheritRotation = true;
	public bool					SpawnedObjectInheritScale = true;

	/// <summary>
	/// Chance handed to the ATTACK_EXTENDER roll, ignored while the skill-tree probability is zero
	/// or more.
	/// </summary>
	public float				AttackExtendersProbability = 1.0f;
	public List<GameObject>		AttackExtenders = new List<GameObject>();

	/// <summary>
	/// Both are copied from the skill in CopyWeaponParamsFromSkill and used only when spawning a
	/// Projectile.
	/// </summary>
	private bool				bInitProjectileForce = false;
	private float				RangeAttackDistance;

	/// <summary>
	/// INHERITED means the side stored in WeaponParamData, taken from the skill, is used.
	/// </summary>
	public WEAPON_TARGET_SIDE_TYPE
								WeaponTargetSide = WEAPON_TARGET_SIDE_TYPE.INHERITED;

	/// <summary>
	/// Per-instance overrides: a null prefab, a negative probability or an empty list each mean the
	/// inspector value is used instead.
	/// </summary>
	public class SkillTreeWeaponData
	{
		public GameObject			FireOnPrefab;
		public float				AttackExtendersProbability = -1.0f;
		public List<GameObject>		AttackExtenders = new List<GameObject>();

		public void Clear()
		{
			FireOnPrefab = null;
			AttackExtendersProbability = -1.0f;
			AttackExtenders.Clear();
		}
		/// <summary>
		/// True when at least one override is set; a probability of exactly 0 counts as set.
		/// </summary>
		public bool IsExtendedData()
		{
			if (null != FireOnPrefab)
				return true;
			if (0 <= AttackExtendersProbability)
				return true;

			return (0 < AttackExtenders.Count);
		}
	}

	private SkillTreeWeaponData	SkillTreeWeaponInfo = new SkillTreeWeaponData();


	public enum FIRE_ON_SPAWN_POINT_TYPE
	{
		WEAPON_LOCATION,
		TARGET_CHARACTER_BASE_LOCATION,
		TARGET_CHARACTER_GROUND_LOCATION,
	}

	public enum WEAPON_RANDOM_GEN_TYPE
	{
		COPY,
		GEN_NEXT_WEAPON,
		GEN_BRANCH_WEAPON,
	}

	/// <summary>
	/// SkillTargetSideToWeaponTargetSide converts by numeric cast, so the values here are tied to
	/// those of SKILL_TARGET_SIDE_TYPE.
	/// </summary>
	public enum WEAPON_TARGET_SIDE_TYPE
	{
		INHERITED,
		COLLIDED_ENEMY,
		COLLIDED_FRIEND_EXCEPT_ME,
		COLLIDED_FRIEND_INCLUDE_ME,
		ME,
		ALL_ENEMY,
		ALL_FRIEND_EXCEPT_ME,
		ALL_FRIEND_INCLUDE_ME,
		ONE_WEAK_FRIEND,
		ONE_WEAK_FRIEND_EXCEPT_ME,
	}

	public enum WEAPON_TYPE
	{
		WEAPON_NONE,

		WEAPON_NOTIFER,

		WEAPON_INSTANT,

		WEAPON_ANIMATING,

		WEAPON_PROJECTILE_TO_CHARACTER,

		WEAPON_PROJECTILE_TO_GEOMETRY,
	}

	public enum DESTROY_ON_COLLISION_TYPE
	{
		DESTROY_NONE = 0,
		DESTROY_ON_COLLISION_CHARACTER,
		DESTROY_ON_COLLISION_GEOMETRY,
		DESTROY_ON_COLLISION_TARGET_CHARACTER,
	}

	public WeaponObject()
	{
		bInitProjectileForce = false;
	}

	virtual public void HandleEventAttack ()
	{}

	virtual public void HandleEventAttackEnd()
	{}

	/// <summary>
	/// The base returns false, so Attack_Damage applies no damage unless a subclass overrides this.
	/// </summary>
	virtual public bool IsAttackByWeaponNeed()
	{
		return false;
	}

	virtual public GameObject GetDamageSoundPrefab()
	{
		return null;
	}

	public WEAPON_TARGET_SIDE_TYPE GetWeaponTargetSide()
	{
		if (WEAPON_TARGET_SIDE_TYPE.INHERITED == WeaponTargetSide)
			return WeaponParamData.TargetSide;
		return WeaponTargetSide;
	}

	/// <summary>
	/// The random transfer has to follow the copy: SimpleCopyWeaponParamsToWeapon replaces this
	/// weapon's WeaponParamData, so a transfer done first would land on the discarded object.
	/// </summary>
	virtual public void CopyWeaponParamsFromWeapon(WeaponObject fromWeaponObject)
	{
		fromWeaponObject.SimpleCopyWeaponParamsToWeapon(this);

		fromWeaponObject.TransferRandomToChild(this);
	}

	virtual public bool		CheckCollision()
	{
		return false;
	}

	/// <summary>
	/// Zero-size bounds at the origin serve as the no-collision default.
	/// </summary>
	virtual public Bounds		GetInstantCollisonBounds()
	{
		Bounds	nothingBounds = new Bounds();
		nothingBounds.center = Vector3.zero;
		nothingBounds.extents = Vector3.zero;

		return nothingBounds;
	}

	/// <summary>
	/// Rolls are recomputed only when there is a TargetActor; otherwise the previous
	/// WeaponRandomResult, possibly copied from a parent weapon, stays in use. Extenders and the
	/// fire-on spawn run before damage.
	/// </summary>
	public void		Attack()
	{
		Character victimCharacter = null;
		
		if (null != WeaponParamData.TargetActor)
		{
			victimCharacter = WeaponParamData.TargetActor.GetComponent<Character>();
			
			WeaponParamData.ComputeWeaponRandomResult(victimCharacter, this);
		}
		
		Attack_ByAttackExtender();
	
		Attack_Damage(victimCharacter);
	}

	public void		Attack_ByAttackExtender()
	{
		Character victimCharacter = null;

		if (null != WeaponParamData.TargetActor)
		{
			victimCharacter = WeaponParamData.TargetActor.GetComponent<Character>();
		}

		List<GameObject> attackExtenders = GetPlayingAttackExtenders();
		for (int i = 0; i < attackExtenders.Count; ++i)
		{
			GameObject extenderObject = attackExtenders[i];
			if (null == extenderObject)
				continue;

			AttackExtender attackExtender = extenderObject.GetComponent<AttackExtender>();
			if (null != attackExtender)
			{
				// A failed extender roll skips the extender unless it is marked ForceRun.
				if (!WeaponParamData.WeaponRandomResult.IsAttackExtenders && !attackExtender.ForceRun)
					continue;

				bool isVictimGod = false;
				if (null != victimCharacter)
				{
					isVictimGod = victimCharacter.IsUnbeatable();
				}
				bool isVictimEnemy = false;
				// A dodge only counts against an enemy, so a friendly target that rolled a dodge
				// still receives the extender.
				if (WeaponParamData.WeaponRandomResult.IsDodge && null != victimCharacter)
				{
					isVictimEnemy = victimCharacter.IsEnemy(WeaponParamData.AttackerTeamId);
				}
				// Extenders aimed at the caster always run; any other extender is skipped when the
				// victim is unbeatable or is an enemy that dodged.
				if (AttackExtender.SPELL_TARGET.ToMe != attackExtender.SpellTarget &&
				    (isVictimEnemy || isVictimGod))
				{
					continue;
				}

				attackExtender.AttackByWeapon(OwnerCharacter, victimCharacter, this);
			}
		}

		// The fire-on object spawns after the loop whether or not any extender ran.
		SpawnFireOnObject();
	}

	public void		Attack_Damage(Character victimCharacter)
	{
		if (IsAttackByWeaponNeed())
		{
			bool isVictimEnemy;

			// The victim may be null here; the reported enemy flag is not used.
			Character.AttackByWeapon(OwnerCharacter, victimCharacter, this, out isVictimEnemy);
		}
	}

	public void		EndAttack (List<GameObject> victimActors)
	{
		List<GameObject> attackExtenders = GetPlayingAttackExtenders();
		// Each extender is told the attack ended, walking the playing list from last to first.
		for (int i = attackExtenders.Count - 1; i >= 0; --i)
		{
			GameObject extenderObject = attackExtenders[i];
			if (null == extenderObject)
				continue;
			
			AttackExtender attackExtender = extenderObject.GetComponent<AttackExtender>();
			if (null != attackExtender)
			{
				attackExtender.EndAttackByWeapon(OwnerCharacter, victimActors, this);
			}
		}
	}

	/// <summary>
	/// Parameters are copied to the spawned weapon before its transform is placed. It is attached
	/// under this weapon, moved to the spawn position and then detached; clearing transform.parent
	/// keeps world values, so it ends with the rotation and scale it had under this weapon unless
	/// the inherit flags say otherwise.
	/// </summary>
	void	SpawnFireOnObject()
	{
		GameObject	playingFireOnPrefab = GetPlayingFireOnPrefab();
		if (null == playingFireOnPrefab)
			return;

		GameObject spawnedFireObject = (GameObject)GameObject.Instantiate(playingFireOnPrefab);
		if (null == spawnedFireObject)
			return;

		WeaponObject	spawnedWeapon = spawnedFireObject.GetComponent<WeaponObject>();
		if (null != spawnedWeapon)
		{
			spawnedWeapon.CopyWeaponParamsFromWeapon(this);
		}

		Quaternion spawnedObjectLocalRotation = spawnedFireObject.transform.localRotation;
		Vector3 spawnedObjectLocalScale = spawnedFireObject.transform.localScale;

		LocalTransformData.AttachKeepingLocal(spawnedFireObject.transform, gameObject.transform);

		spawnedFireObject.transform.position = GenerateSpawningWeaponPosition();

		spawnedFireObject.transform.parent = null;
		
		// With no parent left, local rotation and scale are world values, so this restores the
		// prefab's own.
		if (!SpawnedObjectInheritRotation)
			spawnedFireObject.transform.localRotation = spawnedObjectLocalRotation;

		if (!SpawnedObjectInheritScale)
			spawnedFireObject.transform.localScale = spawnedObjectLocalScale;
	
		Projectile	projectileObject = spawnedFireObject.GetComponent<Projectile>();
		if (null != projectileObject)
		{
			projectileObject.TargetGameObject = WeaponParamData.TargetActor;
			projectileObject.TargetLocation = WeaponParamData.TargetLocation;

			if (bInitProjectileForce)
			{
				projectileObject.MakeInitialForceByDistance(RangeAttackDistance, RangeAttackHighestDegreeAngle);
			}
		}
	}


	/// <summary>
	/// With INHERITED the skill side is cast to the weapon enum by value; any other setting on the
	/// weapon wins over the skill.
	/// </summary>
	WEAPON_TARGET_SIDE_TYPE SkillTargetSideToWeaponTargetSide(SKILL_TARGET_SIDE_TYPE skillTargetSide)
	{
		if (WEAPON_TARGET_SIDE_TYPE.INHERITED == WeaponTargetSide)
		{
			WEAPON_TARGET_SIDE_TYPE weaponTargetSide = (WEAPON_TARGET_SIDE_TYPE)skillTargetSide;
			return weaponTargetSide;
		}
		return WeaponTargetSide;
	}

	/// <summary>
	/// ONE_WEAK_FRIEND, ONE_WEAK_FRIEND_EXCEPT_ME and an INHERITED side that is still unresolved
	/// all fall to TARGET_NONE.
	/// </summary>
	SKILL_TARGET_SIDE_TYPE GetTargetTeamSide()
	{
		switch(GetWeaponTargetSide())
		{
		case WEAPON_TARGET_SIDE_TYPE.INHERITED:
		default:
			return SKILL_TARGET_SIDE_TYPE.TARGET_NONE;
		case WEAPON_TARGET_SIDE_TYPE.COLLIDED_ENEMY:
		case WEAPON_TARGET_SIDE_TYPE.ALL_ENEMY:
			return SKILL_TARGET_SIDE_TYPE.TARGET_ENEMY;
		case WEAPON_TARGET_SIDE_TYPE.COLLIDED_FRIEND_EXCEPT_ME:
		case WEAPON_TARGET_SIDE_TYPE.ALL_FRIEND_EXCEPT_ME:
			return SKILL_TARGET_SIDE_TYPE.TARGET_FRIEND;
		case WEAPON_TARGET_SIDE_TYPE.COLLIDED_FRIEND_INCLUDE_ME:
		case WEAPON_TARGET_SIDE_TYPE.ALL_FRIEND_INCLUDE_ME:
			return SKILL_TARGET_SIDE_TYPE.TARGET_FRIEND_INCLUDE_ME;
		case WEAPON_TARGET_SIDE_TYPE.ME:
			return SKILL_TARGET_SIDE_TYPE.TARGET_ME;
		}
	}

	/// <summary>
	/// The skill's owner must be set, since it is dereferenced right away; combat stats come from
	/// the current status, while Hp comes from the base status.
	/// </summary>
	public void		CopyWeaponParamsFromSkill(Skill skill)
	{
		OwnerCharacter = skill.GetOwnerCharacter();

		WeaponParamData.TargetSide = SkillTargetSideToWeaponTargetSide(skill.TargetSide);
		WeaponParamData.TargetActor = skill.GetTargetActor();
		WeaponParamData.MultiTargetActors = skill.DuplicateMultiTargetActors();
		WeaponParamData.TargetLocation = skill.GetTargetLocation();
		WeaponParamData.CharacterOwnedSkill = skill.GetPlayingCharacterOwnedSkill();
		WeaponParamData.SkillPrefab = WeaponParamData.CharacterOwnedSkill.SkillPrefab;
		
		AssistStatus statusRef = OwnerCharacter.GetCurrentCharacterStatus();
		WeaponParamData.AttackerPdp = statusRef.Pdp;
		WeaponParamData.AttackerMdp = statusRef.Mdp;
		WeaponParamData.AttackerCri = statusRef.Cri;
		WeaponParamData.AttackerBs = statusRef.Bs;

		AssistStatus baseStatusRef = OwnerCharacter.GetBaseStatus();
		WeaponParamData.AttackerBaseHp = baseStatusRef.Hp;

		WeaponParamData.AttackerTeamId = OwnerCharacter.TeamId;
		WeaponParamData.AttackerCharLevel = OwnerCharacter.CharacterGameData.char_level;
		WeaponParamData.AttackerStarLevel = OwnerCharacter.CharacterGameData.star_level;
		WeaponParamData.AttackerCharacterId = OwnerCharacter.CharacterGameData.character_id;
		WeaponParamData.AttackerPlayerId = OwnerCharacter.GetPlayerId();
		// OnAttackPower starts equal to the scaled power and the attack counter starts at zero.
		WeaponParamData.AttackPower = skill.GetSkillAttackPower() * DamageRatio;
		WeaponParamData.OnAttackPower = WeaponParamData.AttackPower;
		WeaponParamData.OnAttackCount = 0;

		// 스킬 랜덤의 현재 상태가 새 Weapon의 Random 초기 데이터가 된다.
		skill.GetSkillRandom().TransferRandomToChild(WeaponParamData.WeaponRandom);

		bInitProjectileForce = skill.bInitProjectileForce;
		RangeAttackDistance = skill.GetFinalRangeAttackDistance();
	}

	/// <summary>
	/// The position starts at this weapon, may move to the target's base position, and then gets
	/// the random box offset.
	/// </summary>
	public Vector3		GenerateSpawningWeaponPosition()
	{
		Vector3 spawningWeaponPosition = transform.position;
		
		if (FIRE_ON_SPAWN_POINT_TYPE.WEAPON_LOCATION == SpawnPointType)
		{
		}
		else if (FIRE_ON_SPAWN_POINT_TYPE.TARGET_CHARACTER_BASE_LOCATION == SpawnPointType)
		{
			if (null != WeaponParamData.TargetActor)
			{
				Character	targetCharacter = WeaponParamData.TargetActor.GetComponent<Character>();
				if (null != targetCharacter)
				{
					spawningWeaponPosition = targetCharacter.GetCharacterBasePosition();
				}
			}
		}
		else if (FIRE_ON_SPAWN_POINT_TYPE.TARGET_CHARACTER_GROUND_LOCATION == SpawnPointType)
		{
			if (null != WeaponParamData.TargetActor)
			{
				Character targetCharacter = WeaponParamData.TargetActor.GetComponent<Character>();
				if (null != targetCharacter)
				{
					spawningWeaponPosition = targetCharacter.GetCharacterBasePosition();
				}
			}
			// Ground placement forces y to 0 even without a target, so this weapon's position is
			// then dropped to the ground plane.
			spawningWeaponPosition.y = 0;
		}
		
		spawningWeaponPosition.x += UnityEngine.Random.Range(0, SpawnRandomBoxSize.x) - (SpawnRandomBoxSize.x * 0.5f);
		spawningWeaponPosition.y += UnityEngine.Random.Range(0, SpawnRandomBoxSize.y) - (SpawnRandomBoxSize.y * 0.5f);
		spawningWeaponPosition.z += UnityEngine.Random.Range(0, SpawnRandomBoxSize.z) - (SpawnRandomBoxSize.z * 0.5f);

		return spawningWeaponPosition;
	}

	/// <summary>
	/// The out flag tells a real location apart from the Vector3.zero returned when no location
	/// object is set.
	/// </summary>
	public Vector3 GetDamageEffectLocation(out bool useDamageEffectLocation)
	{
		useDamageEffectLocation = false;
		if (null != DamageEffectLocationObject)
		{
			useDamageEffectLocation = true;
			return DamageEffectLocationObject.transform.position;
		}
		return Vector3.zero;
	}

	public GameObject GetDamageEffectLocationObject()
	{
		return DamageEffectLocationObject;
	}

	public Character	GetOwnerCharacter()
	{
		return OwnerCharacter;
	}

	public WeaponParams	GetWeaponParamData()
	{
		return WeaponParamData;
	}

	/// <summary>
	/// Enemy sides require an enemy of the attacker's team and friend sides require a non-enemy;
	/// other sides skip the team check. The owner passes only for TARGET_ME or
	/// TARGET_FRIEND_INCLUDE_ME, and any other character that passes the team check is accepted.
	/// </summary>
	protected bool	IsTargetSideCharacter(Character otherCharacter)
	{
		SKILL_TARGET_SIDE_TYPE targetSide = GetTargetTeamSide();
		if (SKILL_TARGET_SIDE_TYPE.TARGET_ENEMY == targetSide)
		{
			if (!otherCharacter.IsEnemy(WeaponParamData.AttackerTeamId))
				return false;
		}
		else if (SKILL_TARGET_SIDE_TYPE.TARGET_FRIEND == targetSide ||
		         SKILL_TARGET_SIDE_TYPE.TARGET_FRIEND_INCLUDE_ME == targetSide)
		{
			if (otherCharacter.IsEnemy(WeaponParamData.AttackerTeamId))
				return false;
		}
		
		if (otherCharacter == OwnerCharacter)
		{
			if (SKILL_TARGET_SIDE_TYPE.TARGET_ME == targetSide ||
			    targetSide == SKILL_TARGET_SIDE_TYPE.TARGET_FRIEND_INCLUDE_ME)
			{
				return true;
			}
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Attack power is rescaled by the receiver's DamageRatio on every hop, so ratios multiply
	/// along a chain of spawned weapons.
	/// </summary>
	public void		SimpleCopyWeaponParamsToWeapon(WeaponObject toWeaponObject)
	{
		toWeaponObject.OwnerCharacter = OwnerCharacter;

		toWeaponObject.WeaponParamData	= WeaponParamData.Duplicate();
		toWeaponObject.WeaponParamData.AttackPower
					= WeaponParamData.AttackPower * toWeaponObject.DamageRatio;
	}

	public void		TransferRandomToChild(WeaponObject toWeaponObject)
	{
		WeaponParamData.WeaponRandom.TransferRandomToChild(toWeaponObject.WeaponParamData.WeaponRandom);
	}

	/// <summary>
	/// Every side other than TARGET_ENEMY, TARGET_NONE included, counts as targeting friends.
	/// </summary>
	public OPPOSITE_TEAM_TYPE		GetSkillTargetingTeam()
	{
		SKILL_TARGET_SIDE_TYPE	targetSide = GetTargetTeamSide();
		if (SKILL_TARGET_SIDE_TYPE.TARGET_ENEMY == targetSide)
			return OPPOSITE_TEAM_TYPE.OPPOSITE_TEAM_ENEMY;

		return OPPOSITE_TEAM_TYPE.OPPOSITE_TEAM_FRIEND;
	}

	/// <summary>
	/// Cycles through the target list: with 3 targets, cycleIndex 4 gives index 1. With a null or
	/// empty list the single TargetActor is used.
	/// </summary>
	protected GameObject GetMultiTargetActor(int cycleIndex)
	{
		if (null == WeaponParamData.MultiTargetActors || 0 == WeaponParamData.MultiTargetActors.Count)
			return WeaponParamData.TargetActor;

		int targetActorIndex = cycleIndex % WeaponParamData.MultiTargetActors.Count;
		return WeaponParamData.MultiTargetActors[targetActorIndex];
	}

	public SkillTreeWeaponData GetSkillTreeWeaponInfo()
	{
		return SkillTreeWeaponInfo;
	}

	/// <summary>
	/// A non-empty skill-tree list replaces the inspector list entirely rather than adding to it.
	/// </summary>
	protected List<GameObject> GetPlayingAttackExtenders()
	{
		if (0 != SkillTreeWeaponInfo.AttackExtenders.Count)
			return SkillTreeWeaponInfo.AttackExtenders;

		return AttackExtenders;
	}

	protected GameObject GetPlayingFireOnPrefab()
	{
		if (null != SkillTreeWeaponInfo.FireOnPrefab)
			return SkillTreeWeaponInfo.FireOnPrefab;
		return FireOnPrefab;
	}

	protected float GetPlayingAttackExtendersProbability()
	{
		if (0 <= SkillTreeWeaponInfo.AttackExtendersProbability)
			return SkillTreeWeaponInfo.AttackExtendersProbability;
		return AttackExtendersProbability;
	}
}
