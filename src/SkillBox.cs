/*
 * Describes a skill's collision box: its size, type and whether it is switched on. Start switches
 * on every box type except ATTACK_BOX, finds the optional damage effect point child, and disables
 * the component. The owner character and skill are looked up on first request and then cached. The
 * bounds helpers combine SkillBoxSize with the transform to give world-space boxes, which are also
 * drawn as gizmos in the editor.
 */
using UnityEngine;

public class SkillBox : MonoBehaviour
{
	#region Constant
	const string DamageEffectLocationName = "DamageEffectPoint";
	const float DefaultAttackBoxCollisionGap = -15.0f;
	const float DefaultInvokeBoxCollisionGap = -15.0f;
	#endregion

	public Vector3 SkillBoxSize = Vector3.one;//width, height, depth
	public SKILL_BOX_TYPE SkillBoxType = SKILL_BOX_TYPE.ATTACK_BOX;

	private Character OwnerCharacter = null;
	private Skill OwnerSkill = null;

    public bool BoxIsTurnOn = false;

    GameObject DamageEffectLocationObject = null;

	private void Start()
	{
        InitBoxTurnOn();
        InitDamageEffectLocation();
        // Disabling the component stops per-frame callbacks on this box. The box state set above
        // stays usable through its public methods.
        enabled = false;
	}

    private void InitDamageEffectLocation()
    {
        // transform.Find searches direct children by name, so a deeper descendant with that name
        // is not found.
        Transform child = transform.Find(DamageEffectLocationName);
        if (child != null)
        {
            DamageEffectLocationObject = child.gameObject;
        }
    }

	//attack box만 꺼진 상태로 시작한다.
	public void InitBoxTurnOn()
	{
		if(SkillBoxType == SKILL_BOX_TYPE.ATTACK_BOX)
		{
			TurnOnBox(false);
		}else
		{
			TurnOnBox(true);
		}
	}

	public void TurnOnBox(bool turnOn)
	{
		if (turnOn == true)
		{
			this.BoxIsTurnOn = true;
		}else
		{
			this.BoxIsTurnOn = false;
		}		
	}

	/// <summary>
	/// A null lookup result is not cached, so the search runs again on the next call.
	/// </summary>
	public Character GetOwnerCharacter()
	{
		if (OwnerCharacter == null)
		{
			OwnerCharacter = Character.FindCharacterFromSkillBox(this.gameObject);
		}
		
		return OwnerCharacter;
	}
	
	public Skill GetOwnerSkill()
	{
		if (OwnerSkill == null)
		{
			OwnerSkill = Character.FindSkillFromSkillBox(this.gameObject);
		}
		
		return OwnerSkill;
	}

    /// <summary>
    /// Vector3.zero is only a filler value; callers should check the out flag before using it.
    /// </summary>
    public Vector3 GetDamageEffectLocation(out bool useDamageEffectLocation)
    {
        useDamageEffectLocation = false;
        if (DamageEffectLocationObject != null)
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
	
	/// <summary>
	/// The size is scaled by the world scale, and abs keeps the extents positive under a mirroring
	/// scale. Example: size (2,4,2) with lossyScale (-1,1,1) gives (-1,2,1), which becomes extents
	/// (1,2,1).
	/// </summary>
	public Bounds GetScaledCollisionBounds()
	{
		Bounds bounds = new Bounds();
		bounds.center = transform.position;
		Vector3 extents = 0.5f * Vector3.Scale(SkillBoxSize,  gameObject.transform.lossyScale);
		extents.x = Mathf.Abs(extents.x);
		extents.y = Mathf.Abs(extents.y);
		extents.z = Mathf.Abs(extents.z);
		
		bounds.extents = extents;
		return bounds;
	}
	
	/// <summary>
	/// Unlike the scaled version, this ignores every scale on the transform.
	/// </summary>
	public Bounds GetUnscaledCollisionBounds()
	{
		return new Bounds(transform.position, SkillBoxSize);
	}

	/// <summary>
	/// Only the size is kept; the given center is dropped because the box always centers on its
	/// transform.
	/// </summary>
	public void SetCollisionBounds(Bounds collisionBounds)
	{
		SkillBoxSize = collisionBounds.size;
	}

	void OnDrawGizmosSelected()
	{
		if(SkillBoxType == SKILL_BOX_TYPE.ATTACK_BOX)
		{
			Gizmos.color = Color.red;
		}else if(SkillBoxType == SKILL_BOX_TYPE.INVOKE_BOX)
		{
			Gizmos.color = Color.yellow;
		}else if (SkillBoxType == SKILL_BOX_TYPE.APPROACH_BOX)
		{
			Gizmos.color = Color.gray;
		}

		Bounds collisionBounds = GetScaledCollisionBounds();
		Gizmos.DrawWireCube(collisionBounds.center, 2.0f * collisionBounds.extents);

		if (SkillBoxType == SKILL_BOX_TYPE.INVOKE_BOX)
		{
			Gizmos.color = Color.white;
		}
	}

	//긴 축의 toPoint 쪽 끝에 짧은 축 크기의 정사각 head bounds를 만든다.
	private Bounds MakeHeadBounds(Bounds fromBounds, Vector3 toPoint)
	{
		Vector3 headCenter = fromBounds.center;
		Vector3 headExtents = fromBounds.extents;

		if (fromBounds.extents.x < fromBounds.extents.z)
		{
			headExtents.z = fromBounds.extents.x;
			if (toPoint.z - fromBounds.center.z < 0.0f)
			{
				headCenter.z = fromBounds.center.z - fromBounds.extents.z + headExtents.z;
			}else
			{
				headCenter.z = fromBounds.center.z + fromBounds.extents.z - headExtents.z;
			}
		}else
		{
			headExtents.x = fromBounds.extents.z;
			if (toPoint.x - fromBounds.center.x < 0.0f)
			{
				headCenter.x = fromBounds.center.x - fromBounds.extents.x + headExtents.x;
			}else
			{
				headCenter.x = fromBounds.center.x + fromBounds.extents.x - headExtents.x;
			}
		}

		return new Bounds(headCenter, 2.0f * headExtents);
	}
}
