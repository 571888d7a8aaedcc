/*
 * Spreads an attack out to child weapons instead of processing damage itself. On an attack event
 * it runs its own Attack, then copies its parameters into each child WeaponObject in ChildWeapons.
 * It gives each child a target from GetMultiTargetActor, taken in order, and triggers it.
 * Parameter copies also run down the tree, so nested notifiers pass values on to their own
 * children. Methods that take a string attack, end, spawn, play effects or destroy objects named
 * by child path.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponNotifier : WeaponObject
{
	public List<GameObject>					ChildWeapons;

	private WeaponNotifier()
	{
		bProcessDamageOnAttack = false;
	}

    private void Start()
    {
        enabled = false;
    }

    public override void HandleEventAttack()
	{
        WeaponParamData.OnAttackPower = WeaponParamData.AttackPower;
        WeaponParamData.OnAttackCount = 0;

        // 데미지 처리.
        Attack();

        // ChildWeapons 인스턴스에 자신의 WeaponParam을 설정(WeaponParamData.TargetActor 설정 포함)하고 HandleEventAttack을 호출하여, 각각의 연출에 따른 공격처리.
        if (ChildWeapons != null && 0 < ChildWeapons.Count) {
			// The index grows only for entries that carry a WeaponObject. Example: [A, null, B]
			// gives A index 0 and B index 1.
			int childTargetIndex = 0;
			foreach(GameObject aimingWeaponObject in ChildWeapons) {
				if (aimingWeaponObject != null) {
					WeaponObject childWeaponObject = aimingWeaponObject.GetComponent<WeaponObject>();

					if (childWeaponObject != null) {
						// The copy runs before TargetActor is set, so the copy does not overwrite
						// the per-child target.
						childWeaponObject.CopyWeaponParamsFromWeapon(this);
						GameObject multiTargetActor = GetMultiTargetActor(childTargetIndex); 

						WeaponObject.WeaponParams weaponParamData = childWeaponObject.GetWeaponParamData();
						weaponParamData.TargetActor = multiTargetActor;

						childWeaponObject.HandleEventAttack();

						childTargetIndex++;
					}
				}
			}
		}
    }

	public override void HandleEventAttackEnd()
    {

    }

    /// <summary>
    /// Takes a shallow copy and the random state from the parent, then pushes the result to its own
    /// children, so values reach every level.
    /// </summary>
    public override void CopyWeaponParamsFromWeapon(WeaponObject fromWeaponObject)
    {
		fromWeaponObject.SimpleCopyWeaponParamsToWeapon(this);
		fromWeaponObject.TransferRandomToChild(this);

		if (ChildWeapons != null && 0 < ChildWeapons.Count) {			
			foreach(GameObject aimingWeaponObject in ChildWeapons) {
				if (aimingWeaponObject != null) {
					WeaponObject childWeaponObject = aimingWeaponObject.GetComponent<WeaponObject>();

					if (childWeaponObject != null) {
						childWeaponObject.CopyWeaponParamsFromWeapon(this);
					}
				}
			}
		}
	}

    public override bool CheckCollision()
    {
        return false;
    }



	#region 구체화된 그룹 이펙트 지정을 위한 이벤트 제어.
    public void EventAttack(string weaponPath)
    {
		// The path is relative to this transform; a path or component that is not found is
		// ignored.
		Transform targetTransform = gameObject.transform.Find(weaponPath);
		if (targetTransform != null) {
			WeaponObject targetWeaponObject = targetTransform.gameObject.GetComponent<WeaponObject>();
			if (targetWeaponObject != null) {
				// Parameters are refreshed before the attack; EventAttackEnd does not copy them.
				targetWeaponObject.CopyWeaponParamsFromWeapon(this);
				targetWeaponObject.HandleEventAttack();
			}
		}
    }

    public void EventAttackEnd(string weaponPath)
    {
		Transform targetTransform = gameObject.transform.Find(weaponPath);
		if (targetTransform != null) {
			WeaponObject targetWeaponObject = targetTransform.gameObject.GetComponent<WeaponObject>();
			if (targetWeaponObject != null) {
				targetWeaponObject.HandleEventAttackEnd();
			}
		}
    }

	public void EventToSpawnPrefab(string prefabName)
	{
		PrefabFactory prefabFactory = PrefabFactory.GetFactory();
		// The created object is not kept or parented here.
		prefabFactory.CreatePrefab(prefabName);
	}

	public void EventToEffectList(string effectPath)
	{
		Transform targetTransform = gameObject.transform.Find(effectPath);
		if (targetTransform != null) {
			EffectObjectList effectObjectList = targetTransform.GetComponent<EffectObjectList>();
			if (effectObjectList != null) {
				foreach(GameObject effectObject in effectObjectList.Objects) {
					if (effectObject == null) {
						continue;
					}
					// Each effect object in the list is instantiated as is, with no parent or
					// position given.
					Instantiate(effectObject);
				}
			}
		}
	}

	public void EventDestroy(string destroyPath)
	{
        // An empty path or "self" destroys this object; "root" destroys the top of the hierarchy,
        // this object included; any other value is looked up as a child path.
        if (destroyPath == string.Empty || destroyPath == "self") {
			Destroy( this.gameObject );
        }
        else if (destroyPath == "root") {
			Destroy(this.gameObject.transform.root.gameObject);
		}
		else {
			Transform destroyTransform = gameObject.transform.Find(destroyPath);
			if (destroyTransform != null) {
				Destroy(destroyTransform.gameObject);
			}
		}
	}
	#endregion 구체화된 그룹 이펙트 지정을 위한 이벤트 제어.
}
