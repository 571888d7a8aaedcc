/*
 * Saves an object's local position, scale and rotation the first time it is initialized, either in
 * Awake or in the first getter call, whichever comes first. After that it returns the saved values
 * however the transform moves. The static helpers read those values from any transform and fall
 * back to one for scale and zero for position when the transform or component is missing.
 */
using UnityEngine;

public class DefaultLocalTransform : MonoBehaviour
{

    bool Initialized = false;
    Vector3 LocalPosition;
    Vector3 LocalScale;
    Quaternion LocalRotation;

    void Awake()
    {
        Initialize();
    }

    void Initialize()
    {
        if (Initialized == false)
        {
            LocalPosition = transform.localPosition;
            LocalScale = transform.localScale;
            LocalRotation = transform.localRotation;
            Initialized = true;

            // Disabling the component does not affect the getters, which read the saved fields
            // directly.
            enabled = false;
        }
    }


    /// <summary>
    /// Each getter initializes first, so values exist even if it is called before Awake has run.
    /// </summary>
    public Vector3 GetDefaultLocalPosition()
    {
        Initialize();
        return LocalPosition;
    }

    public Vector3 GetDefaultLocalScale()
    {
        Initialize();
        return LocalScale;
    }

    public Quaternion GetDefaultLocalRotation()
    {
        Initialize();
        return LocalRotation;
    }




    public static Vector3 GetDefaultLocalScale(Transform targetTransform)
    {
        if(targetTransform == null)
        {
            // A null transform and a missing component both yield unit scale.
            return Vector3.one;
        }


        DefaultLocalTransform defaultLocalTransform = targetTransform.gameObject.GetComponent<DefaultLocalTransform>();
        if(defaultLocalTransform == null)
        {
            return Vector3.one;
        }

        return defaultLocalTransform.GetDefaultLocalScale();

    }


    public static Vector3 GetDefaultLocalPosition(Transform targetTransform)
    {
        if (targetTransform == null)
        {
            // A null transform and a missing component both yield the zero position.
            return Vector3.zero;
        }


        DefaultLocalTransform defaultLocalTransform = targetTransform.gameObject.GetComponent<DefaultLocalTransform>();
        if (defaultLocalTransform == null)
        {
            return Vector3.zero;
        }

        return defaultLocalTransform.GetDefaultLocalPosition();

    }



}
