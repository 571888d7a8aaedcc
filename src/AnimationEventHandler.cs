using UnityEngine;

public class AnimationEventHandler : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}

	/// <summary>
	/// Called by name from an animation event, so its name must match the event's function name.
	/// </summary>
	void AnimEventTestFunction()
	{
		Animation compo = gameObject.GetComponent<Animation>();
		compo.Play("TestAnimation2");
		CDebug.Log("animation event is occured");
	}

}
