using UnityEngine;

/// <summary>
/// Removes its object on the first frame, so it never shows at run time.
/// </summary>
public class DestroyOnStartingObject : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		Destroy(gameObject);
	}

	// Update is called once per frame
	void Update()
	{
	}
}
