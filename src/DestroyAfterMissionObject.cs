using UnityEngine;

/// <summary>
/// Runs its mission, then removes itself, once DestroyAfterTime seconds have passed.
/// </summary>
public class DestroyAfterMissionObject : MissionObject
{
	public float DestroyAfterTime;

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
		DestroyAfterTime -= Time.deltaTime;
		if ( DestroyAfterTime <= 0.0f )
		{
			DoMission();
			Destroy(gameObject);
		}
	}
}
