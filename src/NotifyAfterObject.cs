/*
 * Counts a delay down each frame and calls the registered callback once, passing this component,
 * when the delay reaches zero; a negative NotifyAfterTime means idle, and firing resets it to -1.
 */
using UnityEngine;

public class NotifyAfterObject : MonoBehaviour 
{
	public delegate void OnNotifyDelegate(NotifyAfterObject notifyAfterObject);
	
	OnNotifyDelegate OnNotifyDelegateObject;

	public float NotifyAfterTime = -1;

	void Start () 
	{
	}

	public void SetNotifyDelegate(OnNotifyDelegate onNotifyDelegate)
	{
		OnNotifyDelegateObject = onNotifyDelegate;
	}

	// Update is called once per frame
	void Update () 
	{
		if (NotifyAfterTime < 0)
		{
			return;
		}

		NotifyAfterTime -= Time.deltaTime;
		if (NotifyAfterTime <= 0)
		{
			if (OnNotifyDelegateObject != null)
			{
				OnNotifyDelegateObject(this);
			}

			NotifyAfterTime = -1;
		}
	}

	/// <summary>
	/// Starts an idle timer or shortens a running one, and never lengthens it: with 5 left, a value
	/// of 3 sets 3 but 8 keeps 5. Negative values are ignored.
	/// </summary>
	public void SetMinDestroyTime(float newNotifyAfterTime)
	{
		if (newNotifyAfterTime < 0)
		{
			return;
		}

		if (0 <= NotifyAfterTime)
		{
			if (newNotifyAfterTime < NotifyAfterTime)
			{
				NotifyAfterTime = newNotifyAfterTime;
			}
		}
		else
		{
			NotifyAfterTime = newNotifyAfterTime;
		}
	}
}
