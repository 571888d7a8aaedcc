/*
 * Describes an effect prefab to spawn for a character and where to put it. EffectOn spawns the
 * prefab through SpawnAndAttachEffect. With DestroyIfSkillOut set, it also hands the instance to
 * the owner's current skill state so the effect shares that state's lifetime. SpawnAndAttachEffect
 * picks a parent transform or a world position from EffectAttachType, then instantiates and places
 * the prefab. It also applies an optional name and caps the lifetime of any DestroyAfterObject on
 * it. The component disables itself in Awake, so it does nothing per frame.
 */
using UnityEngine;

public class EffectOnObject : MonoBehaviour
{
	public enum EFFECT_ATTACH_TYPE
	{
		ATTACH_EFFECT_CHILD,
		ATTACH_EFFECT_BASE,
		ATTACH_EFFECT_BASE_NO_FLIP, // attach EFFECT_BASE No Flip
		DETACH_EFFECT,
        DETACH_EFFECT_TO_CAMERA,
        ATTACH_EFFECT_TO_CAMERA,
	}

    public enum EFFECT_ON_USAGE
    {
        SKILL_EFFECT_ON,
        DESTROY_EFFECT_ON,
    }

	public EFFECT_ATTACH_TYPE EffectAttachType = EFFECT_ATTACH_TYPE.ATTACH_EFFECT_CHILD;
    public string EffectName = string.Empty;

    public EFFECT_ON_USAGE EffectOnUsage = EFFECT_ON_USAGE.SKILL_EFFECT_ON;

	public GameObject EffectObjectPrefab;

    public string EffectParentPathInAvatar;
    /// <summary>
    /// A negative value leaves the spawned object's own DestroyAfterObject timer untouched.
    /// </summary>
    public float DestoryAfterTime = -1.0f;
    public bool DestroyIfSkillOut = false;

	void Awake()
	{
		// Disabled at once so Unity never runs per-frame callbacks for it; its methods are still
		// callable.
		enabled = false;
	}

    public virtual void EffectOn(Character ownerCharacter)
    {
        GameObject spawnedObject = SpawnAndAttachEffect(ownerCharacter);

        if (spawnedObject != null)
        {
            if ( DestroyIfSkillOut )
            {
                CharacterState state = ownerCharacter.StateManager.GetCurrentState();
                if ( state != null )
                {
                    // Only a skill state takes ownership; under any other state the spawned effect
                    // is left alone.
                    CharacterStateSkill skillState = state as CharacterStateSkill;
                    if ( skillState != null )
                    {
                        skillState.AddOnLifetimeObject(spawnedObject);
                    }
                }
            }
        }
    }

    public GameObject SpawnAndAttachEffect(Character ownerCharacter)
    {
        Transform attachParentObject = null;
        Vector3 attachPosition = Vector3.zero;
        switch (EffectAttachType)
        {
        case EFFECT_ATTACH_TYPE.ATTACH_EFFECT_CHILD:
        {
			// find child according to it path
            if (EffectParentPathInAvatar != string.Empty)
            {
				// If the avatar or the path's child is missing, the parent stays null and the
				// effect is later placed at world origin, since attachPosition is still zero.
				GameObject child = ownerCharacter.FindAvatarGameObject();
				if ( child != null )
				{
					Transform foundChild = child.transform.Find(EffectParentPathInAvatar);
					if ( foundChild != null )
					{
						attachParentObject = foundChild;
					}
				}
            }
            else
            {
                // An empty path attaches the effect to this component's own object.
                attachParentObject = this.transform;
            }
        }
        break;

        case EFFECT_ATTACH_TYPE.ATTACH_EFFECT_BASE:
        {
			if ( ownerCharacter != null )
			{
				GameObject child = ownerCharacter.FindEffectBase();
				attachParentObject = child.transform;
			}
        }
		break;

		case EFFECT_ATTACH_TYPE.ATTACH_EFFECT_BASE_NO_FLIP:
		{
			if ( ownerCharacter != null )
			{
				GameObject child = ownerCharacter.FindNoFlipEffectBase();
				attachParentObject = child.transform;
			}
		}
		break;

        case EFFECT_ATTACH_TYPE.DETACH_EFFECT:
        {
            // Parents to this object only long enough to apply its local offsets, then the effect
            // is unparented below and keeps that world placement.
            attachParentObject = this.transform;
        }
        break;

        case EFFECT_ATTACH_TYPE.DETACH_EFFECT_TO_CAMERA:
        {
            attachParentObject = null;
            // The effect is unparented and placed at the screen centre position.
            attachPosition = CameraUtil.GetScreenCenter();
        }
        break;

        case EFFECT_ATTACH_TYPE.ATTACH_EFFECT_TO_CAMERA:
        {
            attachParentObject = null;
        }
        break;

        }

        if ( EffectObjectPrefab != null )
        {
            // This local shadows the component's own gameObject property for the rest of the
            // block.
            GameObject gameObject = Object.Instantiate( EffectObjectPrefab );
            
            if (attachParentObject != null)
            {
                LocalTransformData.AttachKeepingLocal(gameObject.transform, attachParentObject);
                if ( EffectAttachType == EFFECT_ATTACH_TYPE.DETACH_EFFECT )
                {
                    gameObject.transform.parent = null;
                }
            }
            else
            {
                if ( EffectAttachType == EFFECT_ATTACH_TYPE.ATTACH_EFFECT_TO_CAMERA )
                {
                    // The camera case is placed by CameraEffect instead of attachPosition.
                    CameraEffect.LocateToCamera(gameObject.transform);
                }
                else
                {
                    gameObject.transform.position = attachPosition;
                }
            }

            if ( EffectName != string.Empty )
            {
                gameObject.name = EffectName;
            }

            DestroyAfterObject destroyAfterObject = gameObject.GetComponent<DestroyAfterObject>();
            if ( destroyAfterObject != null )
            {
                if ( DestoryAfterTime >= 0.0f )
                {
                    // SetMinDestroyTime can only shorten an existing timer, so this caps the
                    // prefab's lifetime rather than extending it.
                    destroyAfterObject.SetMinDestroyTime(DestoryAfterTime);
                }
            }

            return gameObject;
        }
        // Without a prefab nothing spawns, and EffectOn then skips the skill-state registration.
        return null;
    }
}
