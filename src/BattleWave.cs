using UnityEngine;

public class BattleWave : MonoBehaviour {

	void Start () {
		// The component turns itself off on start, so it never receives Update.
		enabled = false; // disable this component.
	}
}
