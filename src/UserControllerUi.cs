/*
 * Attaches as a component, but its Start and Update bodies are empty.
 */
using UnityEngine;

public class UserControllerUi : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}
