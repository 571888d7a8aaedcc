/*
 * Hits through trigger contacts while the weapon moves. An attack event turns contact checks on
 * and clears the list of objects hit so far. While checks are on, every trigger enter or stay is
 * tested against characters and, if enabled, geometry. Each object is counted at most once per
 * attack window, and each accepted contact fires Attack at full power. A contact of the configured
 * destroy type stops all later hits and may destroy the object. The attack end event passes the
 * collected list to EndAttack and then turns checks off.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponMoving : WeaponObject
{
    public enum COLLISION_ACTIVE_TYPE
    {
        ACTIVE_STARTING = 0,
        ACTIVE_EVENT
    }

    public enum MOVING_COLLISION_TO_CHARACTER_TYPE
    {
        NONE = 0,
        CHARACTER,
        EXACT,
        EXACT_BUT_ANY_IF_DEAD,
    }

    public bool                             AttackByWeaponIsNeed = true;

    public COLLISION_ACTIVE_TYPE			MovingCollisionActiveType;
    public bool                             CollisionToGeometry = false;
    /// <summary>
    /// Gate read by OnInTrigger; Start sets it from MovingCollisionActiveType and the attack events
    /// toggle it.
    /// </summary>
    private bool							MovingCollisionIsOn = false;

    public DESTROY_ON_COLLISION_TYPE		DestroyOnCollisionType;
    public float							DestoryTimeAfterCollision = 0.0f;
    /// <summary>
    /// Once SetDestoryAfterCollision sets this, nothing here clears it, so all later triggers are
    /// ignored.
    /// </summary>
    private bool							DestroyIsSuspended = false;

    public MOVING_COLLISION_TO_CHARACTER_TYPE    CollisionToCharacter = MOVING_COLLISION_TO_CHARACTER_TYPE.CHARACTER;

    public GameObject                       DamageSoundPrefab;

    
    /// <summary>
    /// Characters and geometry already hit in the current window; this prevents repeated hits from
    /// OnTriggerStay.
    /// </summary>
    private List<GameObject>				MovingCollisionColliderList = new List<GameObject>();

	private WeaponMoving()
	{
		bProcessDamageOnAttack = true;
	}

    private void Start()
	{
		if (MovingCollisionActiveType == COLLISION_ACTIVE_TYPE.ACTIVE_STARTING) {
			MovingCollisionIsOn = true;
		}
		else {
            MovingCollisionIsOn = false;
		}

        enabled = false;
    }
	 
    public override void HandleEventAttack()
	{
        SetMovingCollisionOn(true);

		// 전체 충돌 대상 리스트 초기화.
		this.MovingCollisionColliderList.Clear();
    }

	public override void HandleEventAttackEnd()
	{
        // 충돌된 Character들만을 Target 으로 하여 공격 처리(ProcessDamage).
        EndAttack( this.MovingCollisionColliderList );

		SetMovingCollisionOn(false);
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

	private void SetMovingCollisionOn(bool movingDamageOn)
	{
		this.MovingCollisionIsOn = movingDamageOn;
	}

    // object 가 충돌 리스트에 포함되어 있는 지 확인하고 포함되어 있지 않다면 추가
    private bool AddColliderList(GameObject toAddObject)
    {
        // Reference search; returns false for an object already in the list so that it is counted
        // once.
        int index = MovingCollisionColliderList.FindIndex(
               delegate(GameObject colliderObject)
               {
                   return colliderObject == toAddObject;
               }
           );

        if (index != -1) {
            return false;
        }

        MovingCollisionColliderList.Add(toAddObject);
        return true;
    }


	private void OnTriggerEnter(Collider other)
    {
        OnInTrigger(other);
    }

	private void OnTriggerStay(Collider other)
    {
        // Stay is handled too, so an object already inside the trigger when checks turn on is
        // still caught.
        OnInTrigger(other);
    }

    void CollisionCheckToCharacter(Collider other, out bool collision, out bool destroyCollider)
    {
        collision = false;
        destroyCollider = false;

        // 캐릭터와의 충돌 체크
        if( CollisionToCharacter == MOVING_COLLISION_TO_CHARACTER_TYPE.NONE)
        {
            return;
        }

        // Filters run in order: no component, dead, creature role, wrong side, then the rule for
        // the traced target.
        Character attackTarget = other.gameObject.GetComponent<Character>();
        if (attackTarget == null) {
            return;
        }

        if (attackTarget.IsDead() == true) {
            return;
        }

        if (attackTarget.CharacterGameData.PrefabCharacterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE) {
            return;
        }

        // 상대 진영 아니라면 공격을 수행하지 않는다.
        if (IsTargetSideCharacter(attackTarget) == false) {
            return;
        }

        // 타겟이 지정된 스킬
        if (CollisionToCharacter == MOVING_COLLISION_TO_CHARACTER_TYPE.EXACT && other.gameObject != WeaponParamData.TargetActor) {
            return;
        }
        else if (CollisionToCharacter == MOVING_COLLISION_TO_CHARACTER_TYPE.EXACT_BUT_ANY_IF_DEAD) {
            // The traced target counts as dead when it is null or has no Character, and in that
            // case any character that passed the filters is accepted.
            bool traceTargetIsDead = true;
            if (WeaponParamData.TargetActor != null) {
                Character traceCharacter = WeaponParamData.TargetActor.GetComponent<Character>();
                if (traceCharacter != null) {
                    traceTargetIsDead = traceCharacter.IsDead();
                }
            }
            if(traceTargetIsDead == false && other.gameObject != WeaponParamData.TargetActor) {
                return;
            }
        }

        // Registered only after every filter passes, so a rejected object can still be accepted
        // later, for example once the traced target dies.
        bool addColliderList = AddColliderList(other.gameObject);
        if (addColliderList == false) {
            return;
        }

        if (DestroyOnCollisionType == DESTROY_ON_COLLISION_TYPE.DESTROY_ON_COLLISION_CHARACTER) {
            // 충돌 허용.
            destroyCollider = true;
        }

        collision = true;
    }

    void CollisionCheckToGeometry(Collider other, out bool collision, out bool destroyCollider)
    {
        collision = false;
        destroyCollider = false;

        // 개체와의 충돌 체크
        if (CollisionToGeometry) {
            // Geometry is recognised only by its tag.
            if (other.gameObject.tag != "Geometry") {
                return;
            }

            // Uses the same once-per-window list as the character check.
            bool addColliderList = AddColliderList(other.gameObject);
            if (addColliderList == false) {
                return;
            }

            if (DestroyOnCollisionType == DESTROY_ON_COLLISION_TYPE.DESTROY_ON_COLLISION_GEOMETRY) {
                // 충돌 허용.
                destroyCollider = true;
            }

            collision = true;
        }
    }

    private void OnInTrigger(Collider other)
    {
		if (MovingCollisionIsOn == false) {
			return;
		}

        if (DestroyIsSuspended) {
            return;
        }
		 
        bool characterCollision;
        bool destroyByCharacter;
        CollisionCheckToCharacter(other, out characterCollision, out destroyByCharacter );

        bool geometryCollision;
        bool destroyByGeometry;
        CollisionCheckToGeometry(other, out geometryCollision, out destroyByGeometry);

        if (characterCollision || geometryCollision) {
            WeaponParamData.TargetActor = other.gameObject;
            WeaponParamData.TargetLocation = other.gameObject.transform.position;
            // Each contact uses the full AttackPower and resets the count, so each hit is a
            // separate attack.
            WeaponParamData.OnAttackPower = WeaponParamData.AttackPower;

            WeaponParamData.OnAttackCount = 0;

            Attack();

            if (destroyByCharacter || destroyByGeometry) {
                // 사라짐 보류 처리.
                SetDestoryAfterCollision();
            }
        }
    }

    /// <summary>
    /// Sends OnSuspendedDestroy to components on this object. With a DestroyAfterObject it only
    /// sets a minimum lifetime. Without one, the object is destroyed at once only when the delay is
    /// 0; otherwise it stays alive but ignores triggers.
    /// </summary>
    private void SetDestoryAfterCollision()
    {
        this.DestroyIsSuspended = true;
        gameObject.SendMessage("OnSuspendedDestroy", null, SendMessageOptions.DontRequireReceiver);

        // DestroyAfter 확장을 보고, 보류 처리한다.
        DestroyAfterObject destroyAfterObject = gameObject.GetComponent<DestroyAfterObject>();
        if (destroyAfterObject != null) {
            destroyAfterObject.SetMinDestroyTime(this.DestoryTimeAfterCollision);
        }
        else {
			if (this.DestoryTimeAfterCollision == 0.0f) {
				Destroy(this.gameObject);
			}
        }
    }
}
