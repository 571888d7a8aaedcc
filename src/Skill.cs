/*
 * Describes one attack or buff skill that sits on a skill object. It chooses targets, measures
 * reach, works out how far the owner must move toward a target, and passes animation events on to
 * weapons, effects and the owner's skill state. StartSkill stores the target and aim point for a
 * cast, and for range skills it can also collect nearby extra targets. The AnimTo… events open and
 * close a chain-input window that TriggerContinuousAction and RunContinuousAction consume.
 * EndSkill resets that window and calls InitBoxTurnOn on every child SkillBox. Most queries need
 * SetOwnerCharacter called first. Without an owner they return null, false or zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Skill :
	MonoBehaviour
{
	/// <summary>
	/// IsApproached treats a melee or forward-range skill as in position when the remaining
	/// approach motion is shorter than this.
	/// </summary>
	private const float MeleeApproachThreshold = 10;	// 근거리 공격 한방의 거리
	/// <summary>
	/// ComputeApproachMotion moves a range attacker until it stands this far inside
	/// RangeAttackDistance. With range 100 and a target 120 away, the excess is 120 - 100 + 30 =
	/// 50, so the attacker moves 50 and ends at 70.
	/// </summary>
	private const float RangeApproachThreshold = 30;	// 원거리 공격 한방의 거리
	/// <summary>
	/// IsApproached accepts a range attacker below range minus 30 * 0.5. With range 100 that limit
	/// is 85, so the attacker that moved to 70 counts as approached without needing to stop exactly
	/// at 70.
	/// </summary>
	private const float RangeApproachThresholdCheckRatio = 0.5f;	// 원거리 공격 한방의 거리의 check ratio
	/// <summary>
	/// Multiplies the x offset in FindFrontNearestCharacter so that horizontal distance outweighs
	/// depth and height.
	/// </summary>
	private const float FrontNearWeight = 3;

	public enum SKILL_PRIORITY : int
	{
		PRIORITY_NORMAL = 0,
		PRIORITY_FORCE = 1
	}

	public SKILL_PRIORITY SkillPriority = SKILL_PRIORITY.PRIORITY_NORMAL;

	[HideInInspector]
	public bool AntiStun = false;

	[HideInInspector]
	public bool bUseTargetBaseLocation = false; // 타겟에 맞추어서 이펙트 위치를 수정해준다.

	/// <summary>
	/// Both fields are written by StartSkill. UpdateMultiTargetActors uses them to filter and order
	/// the extra targets.
	/// </summary>
	private GameObject TargetActor;
	private Vector3 TargetLocation;

	public ATTACK_TYPE AttackType;
	public SKILL_TARGET_SIDE_TYPE TargetSide = SKILL_TARGET_SIDE_TYPE.TARGET_ENEMY;
	public SKILL_DAMAGE_SHAPE_TYPE DamgeShapeType;
	public DAMAGE_ATTRIBUTE_TYPE DamageAttributeType;
	public SKILL_TARGET_CHARACTER_TYPE TargetCharacterType;
	public string DisplayName;
	public float Cooltime;
	public float RangeAttackDistance;
	public bool bInitProjectileForce;
	public SKILL_STARTING_TYPE SkillStartingType;
	public BRANCH_SKILL_TYPE BranchSkillType;
	public List<AudioClip> AudioList = new List<AudioClip>();

	/// <summary>
	/// Found by child name in Awake and stays null if the child is missing. GetPlayingInvokeBox
	/// picks the branch box instead of this one while the owner is in branch skill mode.
	/// </summary>
	private SkillBox SingleSkillInvokeBox;
	private SkillBox BranchSkillInvokeBox;

	private Character OwnerCharacter;

	/// <summary>
	/// Chain-input state. A chain fires only when InputInterval, which marks the open input window,
	/// and IsReady, which marks the jump point reached, are both true. InputIsOn records that the
	/// input already arrived.
	/// </summary>
	bool ContinuousActionIsIgnored;
	bool ContinuousActionInputUseDirection;
	float ContinuousActionInputDirectionX;
	bool ContinuousActionInputIsOn;
	bool ContinuousActionInputInterval;

	bool ContinuousActionIsReady;
	/// <summary>
	/// Animation time handed to JumpPlayingAnimation when the chain fires. AnimToNextActionOn sets
	/// it and firing or closing the window resets it to 0.
	/// </summary>
	float ContinuousActionJumpingTime;

	SkillTree OwnerSkillTree;

	public bool bRangeNeedMultiTargeting;
	public float MultiTargetRadius;
	/// <summary>
	/// Becomes null when there is no owner or the radius search fails. Otherwise it holds the
	/// result of the last UpdateMultiTargetActors call.
	/// </summary>
	List<GameObject> MultiTargetActors = new List<GameObject>();

	/// <summary>
	/// Read and written only through SetAttachedSkillIsChecked and IsAttachedSkillChecked.
	/// </summary>
	bool OptimizingBool;

	/// <summary>
	/// GetSkillAttackPower reads its ChainSkillInfoPrefab with no null check, so this must be set
	/// before attack power is requested.
	/// </summary>
	Character.CharacterOwnedSkill PlayingCharacterOwnedSkill;	// 특정 CharacterOwnedSkill에 의해 실행된

	public float SkillDamageRatio = 1.0f;
	/// <summary>
	/// SetSkillRandomSeed seeds it and GetSkillRandom hands it out.
	/// </summary>
	SkillRandom WeaponRandom = new SkillRandom();

	protected Skill()
	{
		ContinuousActionIsIgnored = false;
		ContinuousActionInputUseDirection = false;
		ContinuousActionInputDirectionX = 0;
		ContinuousActionInputIsOn = false;
		ContinuousActionInputInterval = false;
		ContinuousActionIsReady = false;
	}

	/// <summary>
	/// The two lookups use exact child names. A box missing here later makes bounds queries log a
	/// message and return zero-size bounds.
	/// </summary>
	void Awake()
	{
		Transform t = gameObject.transform.Find("SkillInvokeBox");
		if (t != null)
			SingleSkillInvokeBox = t.gameObject.GetComponent<SkillBox>();

		Transform bt = gameObject.transform.Find("SkillInvokeBox_Branch");	// 스킬 트리에서 ㄱ자 모양의 판정을 위한 Sword Invoke Box
		if (bt != null)
			BranchSkillInvokeBox = bt.gameObject.GetComponent<SkillBox>();
	}


	/// <summary>
	/// Resets the chain-input state and records the aim for this cast. It must run before
	/// UpdateMultiTargetActors-dependent calls such as DuplicateMultiTargetActors, because
	/// filtering uses the TargetLocation set here.
	/// </summary>
	public void StartSkill(GameObject targetActor, Vector3 targetLocation, CharacterStateSkill stateSkill)
	{
		// Clearing these flags stops a pending input from the previous cast from firing a chain in
		// this one.
		ContinuousActionIsIgnored = false;	// Continuous Action이 Ignore되는 flag
		ContinuousActionInputUseDirection = false;
		ContinuousActionInputDirectionX = 0;
		ContinuousActionInputIsOn = false;	// Continuous Action Input을 On하는 flag
		ContinuousActionInputInterval = false;	// Continuous Action Input 범위에 있는 flag
		ContinuousActionIsReady = false;	// Continuous Action이 진행될 준비 됨을 알리는 flag

		TargetActor = targetActor;		// 타겟의 맨 처음 지점에 스킬의 범위를 공격
		if (targetActor != null)
		{
			// With bUseTargetBaseLocation set, the target must carry a Character component,
			// because GetCharacterBasePosition is called on it without a null check.
			if (bUseTargetBaseLocation == false)
			{
				TargetLocation = targetActor.transform.position;
			}
			else
			{
				// 타격 기준을 바닥에 둔다.
				Character Target = targetActor.GetComponent<Character>();
				TargetLocation = Target.GetCharacterBasePosition();	//aim player
			}
		}
		else
			TargetLocation = targetLocation;	// 타겟이 없으면, 위치를 정확히 지정


		// A target Character with positive aggro counts here as a boss. In that case the
		// extra-target list is not refreshed and only TargetActor is used.
		bool IsBoss = false;
		Character Boss = TargetActor != null ? TargetActor.GetComponent<Character>() : null;
		if (Boss != null && 0 < Boss.GetAggro())
			IsBoss = true;

		// Only ATTACK_RANGE and ATTACK_RANGE_FORWARED skills collect extra targets. For other
		// types MultiTargetActors keeps whatever the last update left.
		if (this.bRangeNeedMultiTargeting == true)
		{
			if (this.AttackType == ATTACK_TYPE.ATTACK_RANGE || this.AttackType == ATTACK_TYPE.ATTACK_RANGE_FORWARED)
			{
				if (IsBoss == false)
					this.UpdateMultiTargetActors();		// multi targeting할 배열을 업데이트 한다.
			}
		}
		
	}

	/// <summary>
	/// Mirrors the reset in StartSkill, then restores every child SkillBox through
	/// RecoverSkillBoxTurnningOnOff.
	/// </summary>
	public void EndSkill()
	{
		ContinuousActionIsIgnored = false;
		ContinuousActionInputUseDirection = false;
		ContinuousActionInputDirectionX = 0;
		ContinuousActionInputIsOn = false;
		ContinuousActionInputInterval = false;
		ContinuousActionIsReady = false;
		RecoverSkillBoxTurnningOnOff();
	}

	public GameObject GetTargetActor()
	{
		return TargetActor;
	}

	public Vector3 GetTargetLocation()
	{
		return TargetLocation;
	}

	/// <summary>
	/// Returns a new list so callers can change it without touching the stored one. Returns null
	/// when the last update found no owner or no registry.
	/// </summary>
	public List<GameObject> DuplicateMultiTargetActors()
	{
		if (MultiTargetActors == null)
			return null;

		return new List<GameObject>(this.MultiTargetActors);
	}

	/// <summary>
	/// Builds the ordered extra-target list in four steps. It collects targetable actors within
	/// RangeAttackDistance of the owner, drops those farther than MultiTargetRadius from
	/// TargetLocation, moves TargetActor to the front (adding it if absent), and finally sorts by
	/// offset from TargetLocation using BasicCompare.CompareVector3.
	/// </summary>
	void UpdateMultiTargetActors()
	{
		if (OwnerCharacter == null)
		{
			MultiTargetActors = null;
			return;
		}

		// 원거리 스킬 공격 범위로 멀티타겟팅할 target을 획득
		MultiTargetActors = FindAttackableActorsByRadius(OwnerCharacter, OwnerCharacter.transform.position, GetFinalRangeAttackDistance(), OwnerCharacter.TeamId, GetSkillTargetingTeam());

		// Radius로 1차 선별
		if (MultiTargetActors != null)
		{
			// Walks backwards so that RemoveAt does not shift entries that have not been checked
			// yet.
			for (int i = MultiTargetActors.Count - 1; i >= 0; --i)
			{
				

				// Compares squared distances to avoid a square root. With radius 5, an actor 6
				// away gives 36 > 25 and is removed, while one 5 away stays.
				if (MultiTargetRadius * MultiTargetRadius < (MultiTargetActors[i].transform.position - TargetLocation).sqrMagnitude)
				{
					MultiTargetActors.RemoveAt(i);
				}
			}
		}


		// target을 0 index에 오도록 swap
		if (MultiTargetActors != null && TargetActor != null)
		{
			int targetIndex = MultiTargetActors.FindIndex(x => x == this.TargetActor);
			if (targetIndex == -1)
			{
				MultiTargetActors.Insert(0, TargetActor);
			}
			else
			{
				MultiTargetActors.RemoveAt(targetIndex);
				MultiTargetActors.Insert(0, TargetActor);
			}
		}

		// TargetLocation 기준으로 sorting
		if (MultiTargetActors != null)
		{
			// The sort runs after the move to index 0, so the final order, including where
			// TargetActor ends up, is decided by the comparator.
			MultiTargetActors.Sort((x, y) =>
			{
				return BasicCompare.CompareVector3(x.transform.position - TargetLocation, y.transform.position - TargetLocation);
			});
		}



	}

	/// <summary>
	/// Checks whether one given target can be hit right now. A TARGET_ME skill passes as soon as
	/// both arguments are non-null. Otherwise the target must be a Character on the side this skill
	/// aims at and be inside the invoke box (melee and forward-range) or inside the radius (range
	/// and body throw). The team test uses the stored OwnerCharacter, not the argument.
	/// </summary>
	public bool IsAttackableRange(Character skillOwnerCharacter, GameObject targetActor)
	{
		if (skillOwnerCharacter == null)
			return false;

		// 공격할 대상 검출
		if (targetActor == null)
			return false;

		// 버프와 같은 경우는 owner 자신을 공격한다.
		if (this.TargetSide == SKILL_TARGET_SIDE_TYPE.TARGET_ME)
		{
			return true;
		}

		// Character 확인
		Character other_character = targetActor.GetComponent<Character>();
		if (other_character == null)
			return false;

		// 상대 팀인지 확인
		if (IsTargetableTeamCharacter(other_character) == false)
			return false;


		// 공격할 object가 존재하면 target으로 결정
		if (AttackType == ATTACK_TYPE.ATTACK_MELEE || AttackType == ATTACK_TYPE.ATTACK_RANGE_FORWARED)
		{
			if (other_character.CharacterBoundIntersectBound(GetInvokeBoxBounds()) == true)
				return true;
		}
		else if (AttackType == ATTACK_TYPE.ATTACK_RANGE || AttackType == ATTACK_TYPE.ATTACK_BODY_THROW)
		{
			float rangeAttackDistance = GetFinalRangeAttackDistance();
			// The boundary counts as in range. With range 10 and an offset of (6, 8, 0), 100 <=
			// 100 returns true.
			if ((skillOwnerCharacter.transform.position - targetActor.transform.position).sqrMagnitude <= rangeAttackDistance * rangeAttackDistance)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Picks one target from FindAttackableTargets with the front-weighted nearest rule. The
	/// candidate search uses the stored OwnerCharacter, while the argument supplies the null check
	/// and the position used to rank candidates. An empty candidate list yields null.
	/// </summary>
	public Character FindAttackableActor(Character skillOwnerCharacter)
	{
		if (skillOwnerCharacter == null)
			return null;

		if (TargetSide == SKILL_TARGET_SIDE_TYPE.TARGET_ME)
		{
			// 버프와 같은 경우는 owner 자신을 공격한다.
			return skillOwnerCharacter;
		}

		SpawnedCharacters spawned_characters = SpawnedCharacters.GetSpawnedCharacters();
		if (spawned_characters == null)
			return null;

		OPPOSITE_TEAM_TYPE oppTeam = GetSkillTargetingTeam();

		GameObject target_game_object = null;

		// 1. 공격할 범위 내에 여러 개 캐릭터가 있을 경우 선별
		List<Character> living_character = FindAttackableTargets();
		if (living_character == null)
			return null;	// Target을 찾을 수 없다면 null

		// 플레이어의 앞쪽에 있는 몬스터 간의 거리 탐색 (HOTFIX)
		Character caNear = FindFrontNearestCharacter(living_character, skillOwnerCharacter.gameObject.transform.position, Skill.FrontNearWeight);
		if (caNear != null)
			return caNear;

		return null;
	}

	/// <summary>
	/// Returns every candidate target for the current attack type, or null for an attack type not
	/// handled below or when the owner or registry is missing. TARGET_ME returns a one-element list
	/// holding the owner.
	/// </summary>
	public List<Character> FindAttackableTargets()
	{
		Character skillOwnerCharacter = OwnerCharacter;
		if (skillOwnerCharacter == null)
			return null;

		if (TargetSide == SKILL_TARGET_SIDE_TYPE.TARGET_ME)
		{
			// 버프와 같은 경우는 owner 자신을 공격한다.
			List<Character> targetlist = new List<Character>();
			targetlist.Add(skillOwnerCharacter);
			return targetlist;
		}

		SpawnedCharacters spawned_characters = SpawnedCharacters.GetSpawnedCharacters();
		if (spawned_characters == null)
			return null;

		OPPOSITE_TEAM_TYPE oppTeam = GetSkillTargetingTeam();

		GameObject target_game_object = null;

		// 1. 공격할 범위 내에 여러 개 캐릭터가 있을 경우 선별
		if (AttackType == ATTACK_TYPE.ATTACK_MELEE)
		{
			// 현재 근접 공격인 경우 : 지금 충돌하고 있으면서 가장 가까운 놈을 target으로 한다.
			Bounds hit_invoke_box_bounds = GetInvokeBoxBounds();

			List<Character> found_characters = spawned_characters.FindBoundInstersectCharacters(skillOwnerCharacter, hit_invoke_box_bounds,
				skillOwnerCharacter.TeamId, oppTeam
				, SpawnedCharacters.UNBEATABLE_TYPE.BEATABLE);

			return found_characters;

		}
		else if (AttackType == ATTACK_TYPE.ATTACK_RANGE_FORWARED)
		{
			// 현재 근접 공격인 경우 : 지금 충돌하고 있으면서 가장 가까운 놈을 target으로 한다.
			Bounds hit_invoke_box_bounds = MakeRangeForwardInvokeBoxBounds();

			List<Character> found_characters = spawned_characters.FindBoundInstersectCharacters(skillOwnerCharacter, hit_invoke_box_bounds,
				skillOwnerCharacter.TeamId, oppTeam
				, SpawnedCharacters.UNBEATABLE_TYPE.BEATABLE);

			return found_characters;
		}
		else if (AttackType == ATTACK_TYPE.ATTACK_RANGE || AttackType == ATTACK_TYPE.ATTACK_BODY_THROW)
		{
			// 원거리 공격인 경우 : 원거리 공격의 대상을 먼저 찾는다. 반경 내의 캐릭터 수집
			List<Character> found_characters = spawned_characters.FindRadiusCharacters(
				skillOwnerCharacter, skillOwnerCharacter.gameObject.transform.position, GetFinalRangeAttackDistance()
				, skillOwnerCharacter.TeamId, oppTeam
				, true
				, SpawnedCharacters.UNBEATABLE_TYPE.BEATABLE);

			return found_characters;
		}

		return null;
	}

	/// <summary>
	/// Sets each negative component to zero and leaves the others as they are.
	/// </summary>
	Vector3 ClameZeroToPlusValue(Vector3 vectorValue)
	{
		if (vectorValue.x < 0)
			vectorValue.x = 0;

		if (vectorValue.y < 0)
			vectorValue.y = 0;

		if (vectorValue.z < 0)
			vectorValue.z = 0;

		return vectorValue;
	}

	/// <summary>
	/// Returns the per-axis gap between two boxes, signed toward toBounds, with 0 on axes where
	/// they overlap. For from center 0 with extents 1 and to center (5,0,0) with extents (2,1,1),
	/// the result is (5-3, 0-2, 0-2), clamped to (2,0,0). Mirroring the target to x = -5 gives
	/// (-2,0,0).
	/// </summary>
	Vector3 ComputeBoundsToBoundsMotion(Bounds fromBounds, Bounds toBounds) { 
		Vector3 diff = toBounds.center - fromBounds.center;
		Vector3 distance =
			new Vector3()
			{
				x = Mathf.Abs(diff.x),
				y = Mathf.Abs(diff.y),
				z = Mathf.Abs(diff.z)
			}
			- (fromBounds.extents + toBounds.extents);

		distance = ClameZeroToPlusValue(distance);

		if (diff.x < 0)
			distance.x = -distance.x;
		if (diff.y < 0)
			distance.y = -distance.y;
		if (diff.z < 0)
			distance.z = -distance.z;

		return distance;
	}

	/// <summary>
	/// Melee and forward-range skills compare the length of ComputeApproachMotion with
	/// MeleeApproachThreshold. Range and body-throw skills compare straight-line distance with
	/// range minus 15. Other attack types are never approached.
	/// </summary>
	public bool IsApproached(Character character, GameObject actorToApproach)
	{
		if (AttackType == ATTACK_TYPE.ATTACK_MELEE || AttackType == ATTACK_TYPE.ATTACK_RANGE_FORWARED)
		{
			float get_attackable_range = ComputeApproachMotion(character, actorToApproach).magnitude;
			if (get_attackable_range < MeleeApproachThreshold)
			{
				return true;
			}
		}
		else if (AttackType == ATTACK_TYPE.ATTACK_RANGE || AttackType == ATTACK_TYPE.ATTACK_BODY_THROW)
		{
			float rangeAttackDistance = GetRangeUnitAttackDistance();
			float get_attackable_range = (actorToApproach.transform.position - character.transform.position).magnitude;

			if (get_attackable_range < (rangeAttackDistance - RangeApproachThreshold * RangeApproachThresholdCheckRatio))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns how far, and in which direction, the character should move to attack
	/// actorToApproach. A zero vector means no move is needed or no move could be computed.
	/// </summary>
	public Vector3 ComputeApproachMotion(Character character, GameObject actorToApproach)
	{
		Vector3 distance = Vector3.zero;	// 다가가는 거리

		if (AttackType == ATTACK_TYPE.ATTACK_MELEE)
		{
			// Without a collider, or without a SkillApproachBox child, melee returns zero motion.
			// The missing approach box is logged.
			if (actorToApproach.GetComponent<Collider>() == null)
			{
				return Vector3.zero;
			}

			Bounds targetBounds = actorToApproach.GetComponent<Collider>().bounds;
			Transform t = gameObject.transform.Find("SkillApproachBox");
			if (t != null)
			{
				SkillApproachBox skApproach = t.gameObject.GetComponent<SkillApproachBox>();
				Vector3 dist = skApproach.ComputeApproachMotion(targetBounds);
				return dist;
			}
			else
			{
				CDebug.Log("Add SkillApproachBox to " + gameObject.name);
			}
			return Vector3.zero;
		}
		else if (AttackType == ATTACK_TYPE.ATTACK_RANGE_FORWARED)
		{
			Bounds invokeBounds = GetInvokeBoxBounds();
			// The forward-range path calls GetComponent<Collider>() without a null check, so the
			// target must have a collider.
			Bounds targetBounds = actorToApproach.GetComponent<Collider>().bounds;	//shortcut

			Vector3 dist = SkillApproachBox.ComputeBoundsToBoundsMotion(invokeBounds, targetBounds);
			return dist;
		}
		else if (AttackType == ATTACK_TYPE.ATTACK_RANGE || AttackType == ATTACK_TYPE.ATTACK_BODY_THROW)
		{
			// For a flying owner, the vertical offset is removed before measuring. Height
			// difference therefore neither counts toward distance nor adds vertical motion.
			if (OwnerCharacter && OwnerCharacter.CharacterPhysicsType == CHARACTER_PHYSICS_TYPE.CHARACTER_PHYSICS_FLY)
			{
				float rangeAttackDistance = GetRangeUnitAttackDistance();

				Vector3 dist = actorToApproach.transform.position - character.transform.position;
				dist[1] = 0;
				float excessDist = dist.magnitude - rangeAttackDistance + RangeApproachThreshold;

				// Motion is produced only while the target is farther than range minus 30. Closer
				// targets return Vector3.zero.
				if (0 < excessDist)
				{
					distance = dist.normalized * excessDist;	// 다가가는 거리
				}
			}
			else
			{
				float rangeAttackDistance = GetRangeUnitAttackDistance();

				Vector3 dist = actorToApproach.transform.position - character.transform.position;
				float excessDist = dist.magnitude - rangeAttackDistance + RangeApproachThreshold;

				if (0 < excessDist)
				{
					distance = dist.normalized * excessDist;	// 다가가는 거리
				}
			}
		}

		return distance;
	}

	/// <summary>
	/// Picks the character with the smallest plain squared distance to me. On a tie the earlier
	/// entry is kept, and a one-element list returns its only entry without measuring.
	/// </summary>
	private Character FindNearestCharacter(List<Character> characters, Character me)
	{
		if(characters == null)
		{
            return null;
		}

		if(characters.Count == 1)
		{
            return characters[0];
		}

		// multiple finding
		Character selected = characters[0];
		float minimumSqrMagnitude = (me.gameObject.transform.position - characters[0].gameObject.transform.position).sqrMagnitude;

		for(int i=1; i < characters.Count; ++i)
		{
			float sqrMagnitude = (me.gameObject.transform.position - characters[i].gameObject.transform.position).sqrMagnitude;
			if(sqrMagnitude < minimumSqrMagnitude)
			{
				minimumSqrMagnitude = sqrMagnitude;
				selected = characters[i];
			}
		}

		return selected;
	}

	/// <summary>
	/// Finds beatable characters whose bounds intersect myCollisionBounds, excluding
	/// exceptCharacter. It returns the front-weighted nearest of them to myPosition, or null if
	/// there are none.
	/// </summary>
	public static Character FindAttackableActorByBounds(Character exceptCharacter, Vector3 myPosition, Bounds myCollisionBounds, int teamId, OPPOSITE_TEAM_TYPE oppTeamType)
	{
		SpawnedCharacters spawned_characters = SpawnedCharacters.GetSpawnedCharacters();
		if (spawned_characters == null)
			return null;


		List<Character> found_characters = spawned_characters.FindBoundInstersectCharacters(exceptCharacter, myCollisionBounds,
			teamId, oppTeamType
			, SpawnedCharacters.UNBEATABLE_TYPE.BEATABLE);

		if (found_characters == null)
			return null;


		// 플레이어의 앞쪽에 있는 몬스터 간의 거리 탐색 (HOTFIX)
		Character caNear = FindFrontNearestCharacter(found_characters, myPosition, Skill.FrontNearWeight);

		return caNear;
	}

	public static List<Character> FindAttackableActorsByBounds(Character exceptCharacter, Vector3 myPosition, Bounds myCollisionBounds, int teamId, OPPOSITE_TEAM_TYPE oppTeamType)
	{
		SpawnedCharacters spawned_characters = SpawnedCharacters.GetSpawnedCharacters();
		if (spawned_characters == null)
			return null;


		List<Character> found_characters = spawned_characters.FindBoundInstersectCharacters(exceptCharacter, myCollisionBounds,
			teamId, oppTeamType
			, SpawnedCharacters.UNBEATABLE_TYPE.BEATABLE);

		return found_characters;
	}


	/// <summary>
	/// The radius search is centred on myPosition. The result is the front-weighted nearest match,
	/// returned as its GameObject.
	/// </summary>
	public static GameObject FindAttackableActorByRadius(Character exceptCharacter, Vector3 myPosition, Vector3 targetLocation, float attackRadius, int ownerTeamId, OPPOSITE_TEAM_TYPE oppositeTeamType)
	{
		SpawnedCharacters spawned_characters = SpawnedCharacters.GetSpawnedCharacters();
		if (spawned_characters == null)
			return null;


		// 반경 내의 캐릭터 수집
		List<Character> found_characters = spawned_characters.FindRadiusCharacters(
			exceptCharacter, myPosition, attackRadius
			, ownerTeamId, oppositeTeamType
			, true
			, SpawnedCharacters.UNBEATABLE_TYPE.BEATABLE);

		if (found_characters == null)
			return null;

		// 플레이어의 앞쪽에 있는 몬스터 간의 거리 탐색 (HOTFIX)
		Character caNear = FindFrontNearestCharacter(found_characters, myPosition, Skill.FrontNearWeight);
		if (caNear == null)
			return null;

		return caNear.gameObject;
	}

	/// <summary>
	/// Keeps the order that FindRadiusCharacters returned and only converts each Character to its
	/// GameObject.
	/// </summary>
	public static List<GameObject> FindAttackableActorsByRadius(Character exceptCharacter, Vector3 myPosition, float attackRadius, int ownerTeamId, OPPOSITE_TEAM_TYPE oppositeTeamType)
	{
		SpawnedCharacters spawned_characters = SpawnedCharacters.GetSpawnedCharacters();
		if (spawned_characters == null)
			return null;


		// 반경 내의 캐릭터 수집
		List<Character> found_characters = spawned_characters.FindRadiusCharacters(
			exceptCharacter, myPosition, attackRadius
			, ownerTeamId, oppositeTeamType
			, true
			, SpawnedCharacters.UNBEATABLE_TYPE.BEATABLE);

		if (found_characters == null)
			return null;

		List<GameObject> resultList = new List<GameObject>();

		foreach (var found in found_characters)
		{
			resultList.Add(found.gameObject);
		}


		return resultList;
	}


	// 플레이어의 앞쪽에 있는 몬스터 간의 거리 탐색 (HOTFIX)
	static private Character FindFrontNearestCharacter(List<Character> characters, Vector3 mePosition, float frontWeight)
	{
		if (characters == null || characters.Count == 0)
			return null;

		if (characters.Count == 1)
			return characters[0];

		// 나의 앞 몬스터 탐색을 위한 계산 (가중값 Weight를 부여하여 계산)
		Character selectChar = characters[0];
		Vector3 frontPos = mePosition - characters[0].gameObject.transform.position;
		frontPos.x = frontPos.x * frontWeight;
		float minimumSqrMagnitude = frontPos.sqrMagnitude;

		for (int i = 1; i < characters.Count; ++i)
		{
			Vector3 frontPosNext = mePosition - characters[i].gameObject.transform.position;
			frontPosNext.x = frontPosNext.x * frontWeight;
			float sqrMagnitude = frontPosNext.sqrMagnitude;
			if (sqrMagnitude < minimumSqrMagnitude)
			{
				minimumSqrMagnitude = sqrMagnitude;
				selectChar = characters[i];
			}
		}

		return selectChar;
	}

	/// <summary>
	/// Melee reach is measured from the invoke box toward the facing side. All range-style types
	/// use RangeAttackDistance, and any other type returns 0.
	/// </summary>
	public float GetPlayingAttackableRange(bool isFlipped)
	{
		if (AttackType == ATTACK_TYPE.ATTACK_MELEE)
		{
			// 근접 공격 : arc의 폭
			return GetPlayingMeleeAttackRoughDistance(isFlipped);
		}
		else if (AttackType == ATTACK_TYPE.ATTACK_RANGE || AttackType == ATTACK_TYPE.ATTACK_BODY_THROW || AttackType == ATTACK_TYPE.ATTACK_RANGE_FORWARED)
		{
			return GetFinalRangeAttackDistance();
		}

		return 0;
	}

	/// <summary>
	/// Grows the invoke box to include this skill object's position, then measures from that
	/// position to the far edge on the facing side. With the position at x=0 and a box spanning
	/// 2..6, the result is 6 when not flipped and 0 when flipped. A missing box gives 0.
	/// </summary>
	float ComputeMeleeRoughApprochDistance(SkillBox skillInvokeBox, bool isFlipped)
	{
		float distance = 0;

		if (skillInvokeBox != null)
		{
			Bounds dangerBounds = skillInvokeBox.GetScaledCollisionBounds();
			Vector3 minPos = dangerBounds.min;
			Vector3 maxPos = dangerBounds.max;

			minPos = Vector3.Min(minPos, transform.position);
			maxPos = Vector3.Max(maxPos, transform.position);

			if (!isFlipped)
			{
				distance = Mathf.Abs(maxPos.x - transform.position.x);
			}
			else
			{
				distance = Mathf.Abs(minPos.x - transform.position.x);
			}
		}

		return distance;
	}


	public float GetRangeUnitAttackDistance()
	{
		return GetFinalRangeAttackDistance();
	}

	/// <summary>
	/// foreach over a Transform visits only direct children, so SkillBoxes nested deeper are not
	/// restored.
	/// </summary>
	void RecoverSkillBoxTurnningOnOff()
	{
		foreach (Transform child in transform)
		{
			SkillBox skillBox = child.gameObject.GetComponent<SkillBox>();
			if (skillBox != null)
				skillBox.InitBoxTurnOn();
		}
	}



	// 스킬에서 호출해야 하는 함수
	public void AnimToSoundOn(string soundName)
	{
		foreach (AudioClip clip in AudioList)
		{
			if (clip != null && clip.name == soundName)
			{
				AudioSource EffectBgs = gameObject.GetComponent<AudioSource>();
				EffectBgs.PlayOneShot(clip);
				break;
			}
		}
	}

	// 무기에서 호출해야 하는 함수
	public void AnimToAttack(string weaponObjectString)
	{
		// The weapon is a child looked up by name. Its parameters are copied from this skill
		// before the attack event so the hit uses this skill's settings.
		Transform t = gameObject.transform.Find(weaponObjectString);
		if (t != null)
		{
			WeaponObject wo = t.gameObject.GetComponent<WeaponObject>();
			if(wo != null)
			{
				wo.CopyWeaponParamsFromSkill(this);
				wo.HandleEventAttack();
			}
		}

		if (this.OwnerCharacter == null)
			return;

		CharacterState state = this.OwnerCharacter.StateManager.GetCurrentState();
		if (!(state is CharacterStateSkill))
			return;

		CharacterStateSkill SkillState = (CharacterStateSkill)state;
		if (SkillState == null)
			return;
	}

	public void AnimToAttackEnd(string weaponObjectString)
	{
		Transform t = gameObject.transform.Find(weaponObjectString);
		if (t != null)
		{
			WeaponObject wo = t.gameObject.GetComponent<WeaponObject>();
			if (wo != null)
			{
				wo.HandleEventAttackEnd();
			}
		}
	}

	/// <summary>
	/// Passes OwnerCharacter, which may be null if no owner has been set.
	/// </summary>
	public void AnimToEffectOn(string effectOnObjectString)
	{
		Transform t = gameObject.transform.Find(effectOnObjectString);
		if (t != null)
		{
			EffectOnObject wo = t.gameObject.GetComponent<EffectOnObject>();
			if (wo != null)
			{
				wo.EffectOn(OwnerCharacter);
			}
		}
	}

	/// <summary>
	/// Opens the chain-input window. It clears any input received earlier, so only input arriving
	/// after this event counts, and it clears the ready state until AnimToNextActionOn.
	/// </summary>
	public void AnimToInputOn(bool useDirection)
	{
		SetContinuousActionInputOn(false);	// key 입력 시 this->ContinuousActionInputIsOn = true로 변경
		SetContinuousActionInputInterval(true);	// Action 실행가능 범위
		SetContinuousActionInputUseDirection(useDirection);
		SetContinuousActionReady(false, 0);
	}

	public void AnimToFlipOn(bool flipOn)
	{
		Character character = this.OwnerCharacter;
		if (character == null)
			return;

		if (character.StateManager == null)
			return;

		CharacterState state = character.StateManager.GetCurrentState();
		CharacterStateSkill SkillState = state as CharacterStateSkill;
		if (SkillState == null)
			return;

		SkillState.SetFlipOn(flipOn);
	}

	/// <summary>
	/// Marks the jump point as reached and stores its time. It fires the chain at once if input
	/// already arrived inside the window, or if the owner is on auto-play. Either way
	/// RunContinuousAction still requires the window to be open.
	/// </summary>
	public void AnimToNextActionOn(float jumpingTime)
	{
		Character character = this.OwnerCharacter;
		if (character == null)
			return;

		if (IsContinuousActionIgnored())	// escaping from function
			return;

		SetContinuousActionReady(true, jumpingTime);	// 연계입력 가능 범위

		if (IsContinuousActionInputInterval() && IsContinuousActionInputOn())
		{
			TriggerContinuousAction();
		} else if (character.IsCharacterAutoPlay()) {
            TriggerContinuousAction();
        }
    }

	/// <summary>
	/// Closes the window, so input after this is ignored until the next AnimToInputOn.
	/// </summary>
	public void AnimToInputOff()
	{
		SetContinuousActionInputInterval(false);    //# 연계 액션 입력 가능 범위 종료
		SetContinuousActionInputOn(false);
		SetContinuousActionReady(false, 0);
	}

	/// <summary>
	/// Acts only while the owner's current state is CharacterStateSkill. StateManager is used here
	/// without a null check.
	/// </summary>
	public void AnimToSkillEnd()
	{
		Character character = this.OwnerCharacter;
		if (character == null)
			return;

		CharacterState state = character.StateManager.GetCurrentState();
		if (!(state is CharacterStateSkill))
			return;

		CharacterStateSkill SkillState = (CharacterStateSkill)state;

		SkillState.OnSkillAnimationEnd();
		character.AiGoIdle();
	}

	public static Skill GameObjectToSkill(GameObject gameObject)
	{
		Skill s = gameObject.GetComponent<Skill>();
		return s;
	}

	/// <summary>
	/// When one candidate is null the other is returned, and on equal distance b wins. me must not
	/// be null.
	/// </summary>
	GameObject GetNearObject(GameObject me, GameObject a, GameObject b)
	{
		if (a == null)
			return b;

		if (b == null)
			return a;

		// return near object
		float dist1 = (a.transform.position - me.transform.position).magnitude;
		float dist2 = (b.transform.position - me.transform.position).magnitude;

		if (dist1 < dist2)
			return a;

		return b;
	}

	public void SetOwnerCharacter(Character ownerCharacter)
	{
		this.OwnerCharacter = ownerCharacter;
	}

	public Character GetOwnerCharacter()
	{
		return this.OwnerCharacter;
	}

	/// <summary>
	/// Shows the current attackable range as a red sphere around the skill object, using the
	/// owner's facing. Nothing is drawn without an owner.
	/// </summary>
	void OnDrawGizmosSelected()
	{
		if (OwnerCharacter == null)
			return;

		Gizmos.color = Color.red;

		Gizmos.DrawWireSphere(gameObject.transform.position, GetPlayingAttackableRange(OwnerCharacter.IsFlipped()));
	}

	/// <summary>
	/// The skill object's own name is always included. Branch types also add the same name with
	/// "_Branch".
	/// </summary>
	public List<string> FindAllAnimationNames()
	{
		List<string> names = new List<string>();

		names.Add(this.name);

		if (this.BranchSkillType == BRANCH_SKILL_TYPE.BRANCH || this.BranchSkillType == BRANCH_SKILL_TYPE.BRANCH_AND_MOVING)
			names.Add(this.name + "_Branch");

		return names;
	}

	public void SetOwnerSkillTree(SkillTree ownerSkillTree)
	{
		this.OwnerSkillTree = ownerSkillTree;
	}

	public SkillTree GetOwnerSkillTree()
	{
		return this.OwnerSkillTree;
	}

	public void SetContinuousActionIsIgnored(bool continuousActionIsIgnored)
	{
		this.ContinuousActionIsIgnored = continuousActionIsIgnored;
    }

	public void SetContinuousActionInputUseDirection(bool continuousActionInputUseDirection)
	{
		// Resetting the stored direction keeps a direction captured for an earlier window from
		// steering the next chain.
		this.ContinuousActionInputUseDirection = continuousActionInputUseDirection;
		this.ContinuousActionInputDirectionX = 0;
	}

	public void SetContinuousActionInputOn(bool continuousActionInputIsOn)
	{
		this.ContinuousActionInputIsOn = continuousActionInputIsOn;
	}

	public void SetContinuousActionInputInterval(bool continuousActionInputInterval)
	{
		this.ContinuousActionInputInterval = continuousActionInputInterval;
	}

	public void SetContinuousActionReady(bool continuousActionIsReady, float jumpingTime)
	{
		this.ContinuousActionIsReady = continuousActionIsReady;
		this.ContinuousActionJumpingTime = jumpingTime;
	}

	public bool IsContinuousActionInputUseDirection()
	{
		return this.ContinuousActionInputUseDirection;
	}

	public bool IsContinuousActionIgnored()
	{
		return this.ContinuousActionIsIgnored;
	}

	public bool IsContinuousActionInputOn()
	{
		return this.ContinuousActionInputIsOn;
	}

	public bool IsContinuousActionInputInterval()
	{
		return this.ContinuousActionInputInterval;
	}

	public bool IsContinuousActionReady()
	{
		return this.ContinuousActionIsReady ;
	}

	/// <summary>
	/// Uses the jump time stored by AnimToNextActionOn. It must run before
	/// SetContinuousActionReady(false, 0) clears that time.
	/// </summary>
	public void JumpToContinuousAction()
	{
		Character character = GetOwnerCharacter();
		if (character != null)
		{
			character.JumpPlayingAnimation(ContinuousActionJumpingTime);
		}
	}

    /// <summary>
    /// Attack power is Pw × SkillDamageRatio × chain DamageRatio × MainDamageRatio. For example 100
    /// × 1.0 × 1.5 × 0.8 = 120. It returns 0 when there is no owner or no shape data for
    /// DamgeShapeType.
    /// </summary>
    public float GetSkillAttackPower()
    {
		if (OwnerCharacter == null)
			return 0;
		AssistStatus status = OwnerCharacter.GetCurrentCharacterStatus();

		SkillDamageShapeManager.DamageShapeData damageShapeData = SkillDamageShapeManager.GetDamageShapeData(this.DamgeShapeType);
		if (damageShapeData == null)
			return 0;

		return status.Pw * this.SkillDamageRatio * this.PlayingCharacterOwnedSkill.ChainSkillInfoPrefab.DamageRatio * damageShapeData.MainDamageRatio;
    }

	/// <summary>
	/// Records the horizontal input only for skills whose window uses direction.
	/// RunContinuousAction later turns the owner to face it.
	/// </summary>
	public void TriggerContinuousActionInput()
	{
		if (this.IsContinuousActionInputUseDirection())
		{
			Character character = GetOwnerCharacter();
			if (character != null)
			{
				bool isArrowKeyDirection;
				Vector2 movingInput = character.GetMovingInput(out isArrowKeyDirection);

				this.ContinuousActionInputDirectionX = movingInput.x;
			}
		}
	}


	/// <summary>
	/// Marks input as received, then tries to fire. If the jump point has not been reached yet, the
	/// flag stays set and AnimToNextActionOn fires the chain when it arrives.
	/// </summary>
	public bool TriggerContinuousAction()
	{
		SetContinuousActionInputOn(true);
		return RunContinuousAction();
	}

	public bool RunContinuousAction()
	{
		Character character = GetOwnerCharacter();
		if (character == null)
			return false;

		// Fires only when the window is open and the jump point is reached. Afterwards both are
		// cleared, so one window yields at most one chain.
		if (IsContinuousActionInputInterval() && IsContinuousActionReady())	// ready to fire
		{
			// Flipping comes before the jump so the next action starts already facing the chosen
			// direction.
			if (IsContinuousActionInputUseDirection())
			{
				character.CharacterMovement.SetFlipStateToDirection(this.ContinuousActionInputDirectionX);
				character.CharacterMovement.ForceUpdateFlip(character);
			}

			JumpToContinuousAction();	// status update : 다음 action으로 이동하게 한다.
			SetContinuousActionInputInterval(false);	// Action 실행가능 범위 : false

			SetContinuousActionReady(false, 0);	// 연계입력 가능 범위 : false

			return true;
		}

		return false;
	}


	/// <summary>
	/// Only an ENEMY team type maps to enemies. FRIEND, and also UNKNOWN (for example TARGET_NONE),
	/// map to the friendly side.
	/// </summary>
	public OPPOSITE_TEAM_TYPE GetSkillTargetingTeam()
	{
		if (GetTargetTeamType() == SKILL_TARGET_TEAM_TYPE.ENEMY)
			return OPPOSITE_TEAM_TYPE.OPPOSITE_TEAM_ENEMY;
		else
			return OPPOSITE_TEAM_TYPE.OPPOSITE_TEAM_FRIEND;
	}

	/// <summary>
	/// In friend mode, every character the owner does not consider an enemy passes. Without an
	/// owner, nothing passes.
	/// </summary>
	public bool IsTargetableTeamCharacter(Character otherCharacter)
	{
		if (OwnerCharacter == null)
			return false;

		if (GetSkillTargetingTeam() == OPPOSITE_TEAM_TYPE.OPPOSITE_TEAM_ENEMY)
		{
			if (OwnerCharacter.IsEnemy(otherCharacter))	// 적대 관계라면...
			{
				return true;
			}
		}
		else
		{
			if (OwnerCharacter.IsEnemy(otherCharacter) == false)	// 비적대 관계인 팀이라면... 나와 적대 관계가 아닌 모든 캐릭터
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Melee and body-throw skills use the scaled invoke box, and forward-range skills use the
	/// stretched box. For any other type the result is a zero-size box at the origin.
	/// </summary>
	public Bounds GetInvokeBoxBounds()
	{
		if (AttackType == ATTACK_TYPE.ATTACK_MELEE || AttackType == ATTACK_TYPE.ATTACK_BODY_THROW)
		{
			return GetMeleeInvokeBoxBounds();
		}
		else if (AttackType == ATTACK_TYPE.ATTACK_RANGE_FORWARED)
		{
			return MakeRangeForwardInvokeBoxBounds();
		}
		return new Bounds() { center = Vector3.zero, extents = Vector3.zero };	// null if error
	}

	/// <summary>
	/// The branch box wins only when the owner exists, is in branch skill mode, and the branch
	/// child was found.
	/// </summary>
	SkillBox GetPlayingInvokeBox()
	{
		if (OwnerCharacter != null && OwnerCharacter.HasBranchSkillMode() && BranchSkillInvokeBox != null)
			return this.BranchSkillInvokeBox;

		return this.SingleSkillInvokeBox;
	}

	float GetPlayingMeleeAttackRoughDistance(bool isFlipped)
	{
		if (OwnerCharacter != null && OwnerCharacter.HasBranchSkillMode() && BranchSkillInvokeBox != null)
		{
			float distacne = ComputeMeleeRoughApprochDistance(this.BranchSkillInvokeBox, isFlipped);
			return distacne;
		}

		float result = ComputeMeleeRoughApprochDistance(this.SingleSkillInvokeBox, isFlipped);
		return result;
	}

	Bounds GetMeleeInvokeBoxBounds()
	{
		SkillBox invokeBox = GetPlayingInvokeBox();

		if (invokeBox != null)
		{
			return invokeBox.GetScaledCollisionBounds();
		}
		CDebug.Log("undefine invoke box in " + gameObject.name);
		return new Bounds() { center = Vector3.zero, extents = Vector3.zero };	// null if error
	}

	/// <summary>
	/// Keeps the invoke box's y and z span and replaces its x span with the forward strip. With the
	/// owner at x=10 and range 30, the strip is 10..40 when not flipped and -20..10 when flipped.
	/// OwnerCharacter must be set whenever an invoke box exists.
	/// </summary>
	Bounds MakeRangeForwardInvokeBoxBounds()
	{
		SkillBox invokeBox = GetPlayingInvokeBox();

		if (invokeBox != null)
		{
			Bounds invokeBounds = invokeBox.GetScaledCollisionBounds();

			if (OwnerCharacter.IsFlipped() == false)
			{
				// Each Bounds corner setter keeps the opposite corner fixed, so setting min and
				// then max yields the exact x span.
				Vector3 forwardMin = invokeBounds.min;
				forwardMin.x = OwnerCharacter.transform.position.x;
				invokeBounds.min = forwardMin;

				Vector3 forwardMax = invokeBounds.max;
				forwardMax.x = OwnerCharacter.transform.position.x + GetFinalRangeAttackDistance();
				invokeBounds.max = forwardMax;
			}
			else
			{
				Vector3 forwardMin = invokeBounds.min;
				forwardMin.x = OwnerCharacter.transform.position.x - GetFinalRangeAttackDistance();
				invokeBounds.min = forwardMin;

				Vector3 forwardMax = invokeBounds.max;
				forwardMax.x = OwnerCharacter.transform.position.x;
				invokeBounds.max = forwardMax;
			}
			return invokeBounds;
		}
		CDebug.Log("undefine invoke box in " + gameObject.name);
		return new Bounds() { center = Vector3.zero, extents = Vector3.zero };	// null if error
	}

	public float GetFinalRangeAttackDistance()
	{
		return this.RangeAttackDistance;
	}

	/// <summary>
	/// Starts a skill that attacks at once. It consumes the owned skill's attackable time, starts
	/// the chain skill on the owner, then fires the "Attack" child weapon directly instead of
	/// waiting for an animation event.
	/// </summary>
	public void RunInstantStartingSkill(Character.CharacterOwnedSkill ownedSkill)
	{
		ownedSkill.UseAttackableTime();

		if (OwnerCharacter != null)
			OwnerCharacter.StartChainSkill(ownedSkill);

		Transform t = transform.Find("Attack");
		if (t == null)
			return;

		WeaponObject wo = t.gameObject.GetComponent<WeaponObject>();
		if (wo == null)
			return;

		wo.CopyWeaponParamsFromSkill(this);
		wo.HandleEventAttack();
	}

	// 몹 스킬인지
	public void SetAttachedSkillIsChecked(bool set)
	{
		this.OptimizingBool = set;
	}

	// 몹 스킬인지
	public bool IsAttachedSkillChecked()
	{
		return this.OptimizingBool;
	}

	/// <summary>
	/// Chooses a target by team position instead of by distance. The enemy or own team comes from
	/// PlayerManager, NEAR is treated as HEAD, and only TARGET_FRIEND_INCLUDE_ME allows the owner
	/// to be picked. The returned location is discarded, and other character types or an unknown
	/// team give null.
	/// </summary>
	public Character FindTargetCharacter()
	{
		if (OwnerCharacter == null)
			return null;

		if (TargetSide == SKILL_TARGET_SIDE_TYPE.TARGET_ME)
		{
			return OwnerCharacter;
		}

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		PlayTeam team = null;
		SKILL_TARGET_TEAM_TYPE teamType = GetTargetTeamType();
		if (teamType == SKILL_TARGET_TEAM_TYPE.ENEMY)
		{
			team = playerManager.FindEnemyTeam(OwnerCharacter.TeamId);
		}
		else if (teamType == SKILL_TARGET_TEAM_TYPE.FRIEND)
		{
			team = playerManager.FindPlayTeam(OwnerCharacter.TeamId);
		}
		else
		{
			team = null;
		}

		if (team == null)
			return null;

		Vector3 targetLocation = Vector3.zero;

		Character exceptCharacter = OwnerCharacter;
		if (TargetSide == SKILL_TARGET_SIDE_TYPE.TARGET_FRIEND_INCLUDE_ME)
			exceptCharacter = null;

		switch (TargetCharacterType)
		{
			case SKILL_TARGET_CHARACTER_TYPE.NEAR:
			case SKILL_TARGET_CHARACTER_TYPE.HEAD:
				return team.PlayTeamUtil.GetLocatedCharacter(CHARACTER_LOCATED_TYPE.HEAD, exceptCharacter, out targetLocation);

			case SKILL_TARGET_CHARACTER_TYPE.MIDDLE:
				return team.PlayTeamUtil.GetLocatedCharacter(CHARACTER_LOCATED_TYPE.MIDDLE, exceptCharacter, out targetLocation);

			case SKILL_TARGET_CHARACTER_TYPE.TAIL:
				return team.PlayTeamUtil.GetLocatedCharacter(CHARACTER_LOCATED_TYPE.TAIL, exceptCharacter, out targetLocation);

			case SKILL_TARGET_CHARACTER_TYPE.RANDOM:
				return team.PlayTeamUtil.GetLocatedCharacter(CHARACTER_LOCATED_TYPE.RANDOM, exceptCharacter, out targetLocation);
			default:
				break;
		}

		return null;
	}

	/// <summary>
	/// Compares only the horizontal gap. Melee adds the target's controller radius. With reach 6,
	/// radius 1 and a gap of 6.5, melee passes (6.5 &lt;= 7) while other types fail (6.5 &gt; 6).
	/// </summary>
	public bool IsAttackableRangeX(Character attacker, Character targetCharacter)
	{
		if (attacker == null)
			return false;

		float RangeAttack = GetPlayingAttackableRange(attacker.IsFlipped());
		float IntervalX = Mathf.Abs(targetCharacter.transform.position.x - attacker.transform.position.x);
		if (AttackType == ATTACK_TYPE.ATTACK_MELEE)
		{
			if(IntervalX <= RangeAttack + targetCharacter.GetCharacterControllerRadius())
			{
				return true;
			}
		} else
		{
			if (IntervalX <= RangeAttack)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Both friend variants and TARGET_ME map to FRIEND. TARGET_NONE and unlisted values map to
	/// UNKNOWN.
	/// </summary>
	public SKILL_TARGET_TEAM_TYPE GetTargetTeamType()
	{
		switch (TargetSide) {
		case SKILL_TARGET_SIDE_TYPE.TARGET_NONE:
			return SKILL_TARGET_TEAM_TYPE.UNKNOWN;
		case SKILL_TARGET_SIDE_TYPE.TARGET_ENEMY:
			return SKILL_TARGET_TEAM_TYPE.ENEMY;
		case SKILL_TARGET_SIDE_TYPE.TARGET_FRIEND:
			return SKILL_TARGET_TEAM_TYPE.FRIEND;
		case SKILL_TARGET_SIDE_TYPE.TARGET_FRIEND_INCLUDE_ME:
			return SKILL_TARGET_TEAM_TYPE.FRIEND;
		case SKILL_TARGET_SIDE_TYPE.TARGET_ME:
			return SKILL_TARGET_TEAM_TYPE.FRIEND;
		default:
			return SKILL_TARGET_TEAM_TYPE.UNKNOWN;
		}

	}

	public bool IsMeleeDamageAttack()
	{
		// Body throw counts as melee damage here and also as long range in HasLongAttackRange.
		if (this.AttackType == ATTACK_TYPE.ATTACK_MELEE || this.AttackType == ATTACK_TYPE.ATTACK_BODY_THROW) {
			return true;
		}
		return false;
	}

	public bool HasLongAttackRange()
	{
		if (this.AttackType == ATTACK_TYPE.ATTACK_RANGE || this.AttackType == ATTACK_TYPE.ATTACK_BODY_THROW || this.AttackType == ATTACK_TYPE.ATTACK_RANGE_FORWARED) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Stores the owned skill whose chain damage ratio GetSkillAttackPower multiplies in.
	/// ResetPlayingSkillParamsToToAttachedSkill clears it.
	/// </summary>
	public void SetPlayingSkillParamsToToAttachedSkill(Character.CharacterOwnedSkill characterOwnedSkill)
	{
		PlayingCharacterOwnedSkill = characterOwnedSkill;
	}

	public Character.CharacterOwnedSkill GetPlayingCharacterOwnedSkill()
	{
		return PlayingCharacterOwnedSkill;
	}


	public void ResetPlayingSkillParamsToToAttachedSkill()
	{
		PlayingCharacterOwnedSkill = null;
	}

	public void SetSkillRandomSeed(uint randomSeed)
	{
		this.WeaponRandom.SetRandomSeed(randomSeed);
	}

	public SkillRandom GetSkillRandom()
	{
		return WeaponRandom;
	}


	/// <summary>
	/// Rebuilds the weapon's skill-tree data from newAttackExtenders. It clears the data, merges
	/// the extenders, and copies FireOnPrefab and the probability from a SkillExtender when one is
	/// present. It returns IsExtendedData, or false when either argument, the WeaponObject, or its
	/// data is missing.
	/// </summary>
	public bool ChangeSkillTreeWeaponInfo(Transform targetWeapon, GameObject newAttackExtenders)
	{
		if (targetWeapon == null || (newAttackExtenders == null))
			return false;

		WeaponObject weaponObject = targetWeapon.gameObject.GetComponent<WeaponObject>();
		if (weaponObject == null)
			return false;

		WeaponObject.SkillTreeWeaponData weaponSkillTreeData = weaponObject.GetSkillTreeWeaponInfo();
		if (weaponSkillTreeData == null)
			return false;

		weaponSkillTreeData.Clear();

		ChangeSkillTreeAttackExtenders(weaponObject, weaponSkillTreeData.AttackExtenders, newAttackExtenders);

		SkillExtender skillExtender = newAttackExtenders.GetComponent<SkillExtender>();
		if (skillExtender != null)
		{
			weaponSkillTreeData.FireOnPrefab = skillExtender.FireOnPrefab;
			weaponSkillTreeData.AttackExtendersProbability = skillExtender.AttackExtendersProbability;
		}

		return weaponSkillTreeData.IsExtendedData();
	}

	public void ClearSkillTreeWeaponInfo(WeaponObject targetWeaponObject)
	{
		WeaponObject.SkillTreeWeaponData weaponSkillTreeData = targetWeaponObject.GetSkillTreeWeaponInfo();
		if (weaponSkillTreeData == null)
			return;

		weaponSkillTreeData.Clear();
	}

	/// <summary>
	/// Copies the weapon's base extenders, then overrides them by child name. With base [A, B] and
	/// new children B' and C, the result is [A, B', C]. The index found in the base list is used in
	/// the copy, which lines up when the copy started empty. With no children the list is left
	/// unchanged and false is returned.
	/// </summary>
	bool ChangeSkillTreeAttackExtenders(WeaponObject weaponObject, List<GameObject> skillTreeAttackExtenders, GameObject newAttackExtenders)
	{
		if (newAttackExtenders.transform.childCount == 0)
			return false;	// do nothing

		// save multiple prob info
		foreach (GameObject obj in weaponObject.AttackExtenders)
		{
			skillTreeAttackExtenders.Add(obj);
		}

		// replace same name extenders
		foreach (Transform child in newAttackExtenders.transform)
		{
			string attackExtenderName = child.gameObject.name;

			int found = weaponObject.AttackExtenders.FindIndex(x => x != null && x.name == attackExtenderName);
			if (found == -1)
			{
				skillTreeAttackExtenders.Add(child.gameObject);
			}
			else
			{
				skillTreeAttackExtenders[found] = child.gameObject;
			}
		}

		return true;
	}
}
