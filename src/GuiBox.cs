/*
 * Holds a box relative to the object; GetBoxBounds and the yellow gizmo move it to the object's
 * position, using extents times two as the size.
 */
using UnityEngine;

public class GuiBox : MonoBehaviour 
{
	public Bounds                   Box = new Bounds();

	public GuiBox()
	{

	}

	public Bounds GetBoxBounds()
	{
		return new Bounds( this.transform.position + Box.center, Box.extents * 2.0f );
	}
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube( this.transform.position + Box.center, Box.extents * 2.0f );
	}
}
