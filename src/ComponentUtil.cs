/*
 * Finds a component on a node reached by a path under a given transform. It returns null if the
 * root, the node or the component is absent.
 */
using UnityEngine;

public class ComponentUtil
{
	public ComponentUtil()
	{
	}

	public static T FindComponent<T>(Transform targetTransform,string path) where T : Component
	{
		if( targetTransform == null )
		{
			return null;
		}
		
		Transform gotTransform = targetTransform.Find(path);
		
		if( gotTransform == null )
		{
			return null;
		}
		return gotTransform.gameObject.GetComponent<T>();
	}
}
