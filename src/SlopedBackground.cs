using UnityEngine;

public class SlopedBackground : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Fixed 45 degree tilt around x, overwriting any rotation set in the scene.
        transform.rotation = Quaternion.Euler(45, 0, 0);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
