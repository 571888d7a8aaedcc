/*
 * Draws a solid editor gizmo sphere of radius SphereRaius at the object in SphereColor, and
 * disables itself on Start.
 */
using UnityEngine;

public class GizmoSphere : MonoBehaviour 
{
	public float        SphereRaius = 40.0f;
	public Color        SphereColor = Color.white;
	
	void Start () 
	{
		this.enabled = false;
	}

	void Update () 
	{

	}

	void OnDrawGizmos()
	{
		Gizmos.color = SphereColor;
		Gizmos.DrawSphere( this.transform.position, SphereRaius );
	}
}
