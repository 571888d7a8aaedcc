/*
 * On Start it removes only this object's SpriteRenderer, if any, and leaves the GameObject alive.
 */
using UnityEngine;

public class DestroySpriteOnStartingObject : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		if (spriteRenderer != null)
		{
			Destroy(spriteRenderer);
		}
	}
}
