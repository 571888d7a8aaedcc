/*
 * Counts DestroyAfterTime down each frame using scaled or unscaled time. When it reaches zero, it
 * calls the optional delegate and then destroys its GameObject. A negative time means no timer is
 * running.
 */
using UnityEngine;

public class DestroyAfterObject : MonoBehaviour
{
    public delegate void OnDestroyDelegate(DestroyAfterObject destroyAfterObject);

	OnDestroyDelegate OnDestroyDelegateObject;

    public bool DeltaTimeIsUnscaled;
    public float DestroyAfterTime = -1.0f;

    // Use this for initialization
	private void Start()
	{
	}

    public void SetDestroyDelegate(OnDestroyDelegate onDestroyDelegate)
    {
        OnDestroyDelegateObject = onDestroyDelegate;
    }

    public void SetDeltaTimeIsUnscaled(bool deltaTimeIsUnscaled)
    {
        DeltaTimeIsUnscaled = deltaTimeIsUnscaled;
    }

	// Update is called once per frame
	private void Update()
	{
        // A negative time disables the countdown entirely.
        if ( DestroyAfterTime < 0.0f )
        {
            return;
        }

        float deltaTime = 0.0f;
        if ( DeltaTimeIsUnscaled )
        {
            deltaTime = Time.unscaledDeltaTime;
        }
        else
        {
            deltaTime = Time.deltaTime;
        }

        DestroyAfterTime -= deltaTime;
		if ( DestroyAfterTime <= 0.0f )
        {
            if ( OnDestroyDelegateObject != null )
            {
                // The delegate runs before Destroy is requested, so the object is still intact
                // when the callback sees it.
                OnDestroyDelegateObject(this);
            }
			Destroy(gameObject);
            DestroyAfterTime = 0.0f;
		}
	}

    /// <summary>
    /// Can only shorten a running timer or start a stopped one. With the current time 5, passing 3
    /// gives 3 and passing 7 keeps 5; with the current time −1, passing 7 gives 7. Negative
    /// arguments are ignored.
    /// </summary>
    public void SetMinDestroyTime(float newDestroyAfterTime)
    {
        if ( newDestroyAfterTime < 0.0f )
        {
            return;
        }

        if (0.0f <= DestroyAfterTime)
        {
            if ( newDestroyAfterTime < DestroyAfterTime)
            {
                DestroyAfterTime = newDestroyAfterTime;
            }
        }
        else
        {
            DestroyAfterTime = newDestroyAfterTime;
        }
    }
}
