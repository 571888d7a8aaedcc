/*
 * Draws a green wire box in the editor at this object's position, sized from its lossy scale with
 * y and z swapped and then doubled.
 */
using UnityEngine;

public class TransparentGroundGizmo : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}

	void OnDrawGizmos(){
		Gizmos.color = Color.green;
		//引数のサイズは半分サイズ
		Vector3 boundSize = transform.lossyScale;
		boundSize.y = transform.lossyScale.z;
		boundSize.z = transform.lossyScale.y;
		Gizmos.DrawWireCube(transform.position, boundSize * 2.0f);
	}
}
