/*
 * Draws an editor wire cube of CubeSize, offset by CubeCenter from the object, in CubeColor, and
 * disables itself on Start.
 */
using UnityEngine;

public class GizmoCube : MonoBehaviour 
{
	public Color   CubeColor  = Color.white;
	public Vector3 CubeCenter = Vector3.zero;
	public Vector3 CubeSize   = Vector3.zero;

	void Start () 
	{
		this.enabled = false;
	}

	void Update () 
	{

	}

	void OnDrawGizmos()
	{
		Gizmos.color = CubeColor;
		Gizmos.DrawWireCube( this.transform.position + CubeCenter, CubeSize );
	}
}
