/*
 * Offers path-based lookups under a transform that return null or 0 when the root or the path is
 * missing, plus a subtree walk and a detach-then-destroy helper. GetComponent builds on
 * GetGameObject, which builds on GetTransform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TransformUtil
{
    public TransformUtil()
    {
    }

	static public void FindAllDescendant(Transform targetTransform,List<Transform> transformList)
	{
		// The root itself is included, and nodes are added depth first, with each parent before
		// its children.
		transformList.Add(targetTransform);
		
		foreach (Transform child in targetTransform)
		{
			FindAllDescendant(child,transformList);
		}
	}

	static public int GetChildCount(Transform targetTransform, String path)
	{
		if (targetTransform == null)
		{
			return 0;
		}
		
		// Find takes a slash-separated path of child names relative to this transform.
		Transform gotTransform = targetTransform.Find(path);
		
		if (gotTransform == null)
		{
			return 0;
		}
		
		// A found node with no children also gives 0, so a 0 alone does not show that the path
		// exists.
		return gotTransform.childCount;
	}

	static public Transform GetTransform(Transform targetTransform, String path)
	{
		if (targetTransform == null)
		{
			return null;
		}
		
		Transform gotTransform = targetTransform.Find(path);

		return gotTransform;
	}

	static public GameObject GetGameObject(Transform targetTransform, String path)
	{
		Transform gotTransform = GetTransform(targetTransform,path);
		
		if (gotTransform == null)
		{
			return null;
		}
		
		return gotTransform.gameObject;
	}

	static public T GetComponent<T>(Transform targetTransform, String path) where T : Component
	{
		GameObject gotGameObject = GetGameObject(targetTransform,path);
		
		if (gotGameObject == null)
		{
			return null;
		}
		
		return gotGameObject.GetComponent<T>();
	}

	static public void DetachAndDestroyGameObject(Transform targetTransform)
	{
		if (targetTransform == null)
		{
			return;
		}

		// Destroy only takes effect after the current frame, so the object is detached first to
		// remove it from its parent's children right away.
		targetTransform.parent = null;

		UnityEngine.Object.Destroy(targetTransform.gameObject);
	}

	static public void DetachAndDestroyGameObject(Transform targetTransform, String path)
	{
		// A null root or a missing path makes GetTransform return null, and the null check above
		// then turns the call into a no-op.
		DetachAndDestroyGameObject(GetTransform(targetTransform,path));
	}
}
