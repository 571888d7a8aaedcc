using UnityEngine;

/// <summary>
/// No behaviour yet; camera shaking is played through CameraDirector.PlayShakingAnimation.
/// </summary>
public class CameraShaking : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
	}
}
