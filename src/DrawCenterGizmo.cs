/*
 * Draws a red sphere of radius 2 at the object's position in the Unity editor, but only while
 * bDrawCenterGizemo is set.
 */
using UnityEngine;

public class DrawCenterGizmo : MonoBehaviour
{
    public bool bDrawCenterGizemo = false;

    public DrawCenterGizmo()
    {
    }

    void OnDrawGizmos()
	{
        if ( this.bDrawCenterGizemo )
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(transform.position, 2.0f);
        }
	}
};
