/*
 * A component whose virtual InputOn and InputOff do nothing unless overridden.
 */
using UnityEngine;

public class InputOnObject:MonoBehaviour
{
	public InputOnObject()
	{
		
	}
	
	public virtual void InputOn(Skill skill, float jumpingTime)
	{
 
	}
	
	public virtual void InputOff(Skill skill)
	{
 
	}
}
