/*
 * A latching box trigger: once its region overlaps other bounds, it stays on until ForceTriggerOn
 * clears it. The component disables itself at Start, so the check runs only when UpdateTrigger is
 * called.
 */
using UnityEngine;

public class BoxTrigger : MonoBehaviour
{

	public Vector3 TriggerRegionSize = Vector3.zero;

	bool TriggerIsOn = false;

	void Start () {
		enabled = false; // disable this component.
	}

	bool IsIntersects(Bounds otherBounds)
	{
		// Box centred on the transform, with TriggerRegionSize as its full size.
		Bounds myBounds = new Bounds();

		myBounds.center = transform.position;
		myBounds.extents = TriggerRegionSize*0.5f;

		return myBounds.Intersects(otherBounds);
	}

	public bool IsTriggerOn()
	{
		return TriggerIsOn;
	}

	public void ForceTriggerOn(bool triggerIsOn)
	{
		TriggerIsOn = triggerIsOn;
	}

	public bool UpdateTrigger(Bounds otherBounds)
	{
		if(TriggerIsOn)
		{
			return true;
		}

		TriggerIsOn = IsIntersects(otherBounds);
		
		return TriggerIsOn;
	}

	void OnDrawGizmos()
	{
		if (TriggerRegionSize == Vector3.zero)
		{
			return;
		}

		Gizmos.color = Color.red;
		Gizmos.DrawWireCube(transform.position, TriggerRegionSize);
	}
}
