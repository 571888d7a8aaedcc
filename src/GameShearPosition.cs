/*
 * Every frame, moves each direct child to this object's own position, with the y coordinate
 * multiplied by 1.414.
 */
using UnityEngine;

public class GameShearPosition : MonoBehaviour {
	// Use this for initialization
	void Start () {
		
	}
	
	void Update ()
	{
		foreach(var OneTransform in transform)
		{
			Vector3 NewPosition = transform.position;
			NewPosition.y = NewPosition.y * 1.414f;
			
			((Transform)OneTransform).transform.position = NewPosition;
		}
	}
}
