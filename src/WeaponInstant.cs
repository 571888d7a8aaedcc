/*
 * Resolves a weapon hit at a single moment rather than through physics contacts. On an attack
 * event it builds a target list, either from the weapon's target-side setting (the owner, a whole
 * team, or the one friend missing the most health) or from an axis-aligned box around the
 * transform. It then sets the attack power for each target and runs the extender and damage steps.
 * Targets with nonzero aggro change how that power is shared. With ACTIVE_STARTING the attack
 * fires once from Start; otherwise an outside call to HandleEventAttack starts it.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponInstant : WeaponObject
{
    public enum COLLISION_ACTIVE_TYPE
    {
        ACTIVE_STARTING = 0,
        ACTIVE_EVENT
    }

    /// <summary>
    /// Value returned by IsAttackByWeaponNeed.
    /// </summary>
    public bool								AttackByWeaponIsNeed = true;
    public COLLISION_ACTIVE_TYPE			CollisionActiveType = COLLISION_ACTIVE_TYPE.ACTIVE_EVENT;

    public GameObject                       DamageSoundPrefab;

    /// <summary>
    /// Box size before scaling; GetInstantCollisonBounds multiplies it by the world scale.
    /// </summary>
    public Vector3							InstantCollisionBoxSize;

	private WeaponInstant()
	{
		// Sets the inherited flag to true; WeaponNotifier sets the same flag to false.
		bProcessDamageOnAttack = true;
	}

    private void Start()
    {
        // The component needs no per-frame work, so it is disabled; HandleEventAttack is still
        // called directly.
        enabled = false;
        
        if (CollisionActiveType == COLLISION_ACTIVE_TYPE.ACTIVE_STARTING) {
            HandleEventAttack();
        }
	}

    public override void HandleEventAttack()
	{
		// Targets are chosen again on every attack event, so they reflect positions and health at
		// that moment.
		List<Character> targetActors = RetargetingTargetActors();
		AttackTargetActors(targetActors);
    }

	public override void HandleEventAttackEnd()
	{
    }

    public override bool CheckCollision()
    {
        return false;
    }

    public override bool IsAttackByWeaponNeed()
    {
        return AttackByWeaponIsNeed;
    }

    public override GameObject GetDamageSoundPrefab()
    {
        return DamageSoundPrefab;
    }

	// 공격 대상을 재설정한다.
	private List<Character> RetargetingTargetActors()
	{
		Character ownerCharacter = GetOwnerCharacter();

		List<Character> resultTargetActors = new List<Character>();

		WEAPON_TARGET_SIDE_TYPE weaponTargetSideType = GetWeaponTargetSide();
		OPPOSITE_TEAM_TYPE skillTargetingTeam = GetSkillTargetingTeam();

		// ME yields only the owner, or an empty list if there is no owner.
		if (weaponTargetSideType == WEAPON_TARGET_SIDE_TYPE.ME) {
			if (ownerCharacter != null) {
				resultTargetActors.Add(ownerCharacter);
			}

            return resultTargetActors;
		}
		else if (weaponTargetSideType == WEAPON_TARGET_SIDE_TYPE.ALL_ENEMY ||
			weaponTargetSideType == WEAPON_TARGET_SIDE_TYPE.ALL_FRIEND_EXCEPT_ME ||
			weaponTargetSideType == WEAPON_TARGET_SIDE_TYPE.ALL_FRIEND_INCLUDE_ME) {

			SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();

			Character exceptCharacter = null;
			// Only ALL_FRIEND_EXCEPT_ME passes the owner as the character to leave out; the team
			// to search comes from GetSkillTargetingTeam in every case.
			if (weaponTargetSideType == WEAPON_TARGET_SIDE_TYPE.ALL_FRIEND_EXCEPT_ME) {
				exceptCharacter = ownerCharacter;
			}

			List<Character> allFriendsAlive = spawnedCharacters.FindAliveTeamCharacters(exceptCharacter, ownerCharacter, skillTargetingTeam, SpawnedCharacters.UNBEATABLE_TYPE.ALL);
			foreach (Character friendCharacter in allFriendsAlive) {
				resultTargetActors.Add(friendCharacter);
			}

            return resultTargetActors;
		}
		else if (weaponTargetSideType == WEAPON_TARGET_SIDE_TYPE.ONE_WEAK_FRIEND ||
			weaponTargetSideType == WEAPON_TARGET_SIDE_TYPE.ONE_WEAK_FRIEND_EXCEPT_ME) {

            SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();

			// Score is missing HP squared over base HP. Example: base 100 and current 40 give 60 *
			// 0.6 = 36; base 200 and current 140 give 60 * 0.3 = 18, so equal missing HP favours
			// the smaller pool. On a tie the earlier candidate stays. If everyone is at full
			// health, the first candidate is chosen with score 0.
			List<Character> allFriendsAlive = spawnedCharacters.FindAliveTeamCharacters(null, ownerCharacter, skillTargetingTeam, SpawnedCharacters.UNBEATABLE_TYPE.ALL);

			// 가장 흡수 가능 체력이 높은 Actor 선택.
			float weakestScore = 0;
			Character weakestCharacter = null;
			foreach (Character friendCharacter in allFriendsAlive) {
				// The EXCEPT_ME variant leaves out the owner here, because the query above does
				// not exclude anyone.
				if (weaponTargetSideType == WEAPON_TARGET_SIDE_TYPE.ONE_WEAK_FRIEND_EXCEPT_ME && ownerCharacter == friendCharacter) {
					continue;
				}

                float curHp = 0;
                float curMana = 0;
				friendCharacter.GetCurrentHp(out curHp, out curMana);

				AssistStatus baseStatus = friendCharacter.GetBaseStatus();
				float absorbableAmountRate = baseStatus.Hp - curHp;
				if (absorbableAmountRate < 0) {
					absorbableAmountRate = 0;
				}

				float absorbableAmount = 0;
				if (baseStatus.Hp != 0) {
					float absorbableAmountRatio = absorbableAmountRate / baseStatus.Hp;
					absorbableAmount = absorbableAmountRate * absorbableAmountRatio;
				}

				if (weakestCharacter == null) {
					weakestCharacter = friendCharacter;
					weakestScore = absorbableAmount;
				}
				else {
					if (weakestScore < absorbableAmount) {
						weakestCharacter = friendCharacter;
						weakestScore = absorbableAmount;
					}
				}
			}

			if (weakestCharacter != null) {
				resultTargetActors.Add(weakestCharacter);
			}

			return resultTargetActors;
		}

		// Every other side type falls through to a box query around the weapon.
		Bounds instantCollisionBounds = GetInstantCollisonBounds();

        SkillDamageShapeManager.DamageShapeData damageShapeData;
        damageShapeData = SkillDamageShapeManager.GetDamageShapeData(WeaponParamData.SkillPrefab.DamgeShapeType);

        // A nonzero splash ratio collects every attackable actor in the box; otherwise only a
        // single actor is taken.
        if (damageShapeData.SplashDamageRatio != 0) {
            resultTargetActors = Skill.FindAttackableActorsByBounds(ownerCharacter, instantCollisionBounds.center, instantCollisionBounds, WeaponParamData.AttackerTeamId, GetSkillTargetingTeam());
        }
        else {
			Character targetCharacter = Skill.FindAttackableActorByBounds(ownerCharacter, instantCollisionBounds.center, instantCollisionBounds, WeaponParamData.AttackerTeamId, GetSkillTargetingTeam());

			if (targetCharacter != null) {
				resultTargetActors.Add(targetCharacter);
			}
        }

		return resultTargetActors;
	}

	private void AttackTargetActors(List<Character> targetCharacters)
	{
		if (targetCharacters == null) {
			return;
		}

		// Targets with any nonzero aggro, positive or negative, count toward the divisor used
		// below.
		List<Character> aggroedTargetCharacters = targetCharacters.FindAll(
			delegate(Character x) {
				return (x != null && x.GetAggro() != 0.0f);
			}
		);

		float aggroUpByOthers = 0;

        SkillDamageShapeManager.DamageShapeData fanDamageShapeData;
        fanDamageShapeData = SkillDamageShapeManager.GetDamageShapeData(WeaponParamData.SkillPrefab.DamgeShapeType);

        if (fanDamageShapeData == null) {
            return;
        }

		if (aggroedTargetCharacters != null) {
			if (aggroedTargetCharacters.Count == 0) {
				aggroedTargetCharacters = null;
			}
			else {
				float splashDamageRatio = 0.0f;
				// Sums the share of each non-null, non-unbeatable target: 1 for index 0 and
				// SplashDamageRatio after that. The loop stops at the first later index whose
				// ratio is 0.
				for (int i = 0; i < targetCharacters.Count; ++i) {
					Character aimingTargetCharacter = targetCharacters[i];
					if (aimingTargetCharacter == null) {
						continue;
                    }

					if (aimingTargetCharacter.IsUnbeatable() == true) {
						continue;
					}

					float calcSplashDamageRatio = 1.0f;
					if (i != 0) {
						calcSplashDamageRatio = fanDamageShapeData.SplashDamageRatio;
						if (calcSplashDamageRatio == 0) {
							break;
						}
					}

					splashDamageRatio += calcSplashDamageRatio;
				}

				// Example: three targets, splash 0.5, one with aggro: (1 + 0.5 + 0.5) / 1 = 2, so
				// that target alone receives twice AttackPower.
				aggroUpByOthers = splashDamageRatio / aggroedTargetCharacters.Count;
			}
		}

		// Counts the targets processed so far during this call.
		WeaponParamData.OnAttackCount = 0;

		for (int i = 0; i < targetCharacters.Count; ++i) {
			Character aimingTargetCharacter = targetCharacters[i];

			if (aimingTargetCharacter == null) {
				continue;
			}
 
			float splashDamageRatio = 1.0f;
			if (i != 0) {
				splashDamageRatio = fanDamageShapeData.SplashDamageRatio;
			}

            // Target and location are set before ComputeWeaponRandomResult and the extender run,
            // because both read WeaponParamData.
            WeaponParamData.TargetActor = aimingTargetCharacter.gameObject;
            WeaponParamData.TargetLocation = aimingTargetCharacter.transform.position;


			if (aggroedTargetCharacters != null) {
				// Only positive aggro gets the pooled power; the other targets get 0 but still go
				// through the steps below.
				if (0.0 < aimingTargetCharacter.GetAggro()) {
					WeaponParamData.OnAttackPower = WeaponParamData.AttackPower * aggroUpByOthers;
				}
				else {
					WeaponParamData.OnAttackPower = 0.0f;
				}
			}
			else {
            	WeaponParamData.OnAttackPower = WeaponParamData.AttackPower * splashDamageRatio;
			}

            WeaponParamData.ComputeWeaponRandomResult(aimingTargetCharacter, this);

            Attack_ByAttackExtender();

            // A later target with a splash ratio of 0 still runs the extender but takes no damage
            // step.
            if (splashDamageRatio != 0) {
                Attack_Damage(aimingTargetCharacter);
            }

			WeaponParamData.OnAttackCount++;
		}
	}

	/// <summary>
	/// Centred on the transform position. The size is the world scale times the box size, component
	/// by component; rotation is ignored. Example: scale (2,1,1) with box (1,2,3) gives size
	/// (2,2,3) and extents (1,1,1.5).
	/// </summary>
	public override Bounds GetInstantCollisonBounds()
	{
		// 가중치 적용.
		Vector3 calcBoundsSize = Vector3.Scale(transform.lossyScale, InstantCollisionBoxSize);

		Bounds result = new Bounds();
		result.center = transform.position;
		result.extents = calcBoundsSize * 0.5f;

		return result;
    }

    private void OnDrawGizmosSelected()
    {
		Bounds instantCollisionBounds = GetInstantCollisonBounds();
		Gizmos.color = Color.red;
        // Extents times 2 is the full box size, so the gizmo matches the query box.
        Gizmos.DrawWireCube(instantCollisionBounds.center, instantCollisionBounds.extents * 2);
    }
}
