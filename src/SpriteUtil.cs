/*
 * Collects a transform subtree into a list, sorts it by renderer sortingOrder and renumbers the
 * renderers consecutively. It also tints sprites while keeping each sprite's own alpha.
 * SortSprites chains GatherAllTransforms, SortSpriteObject and the renumbering loop.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteUtil
{
	public SpriteUtil()
	{
	}

	static public void GatherAllTransforms(Transform targetTransform,List<Transform> transforms)
	{
		// The root is added before its children, giving a depth-first pre-order.
		transforms.Add(targetTransform);	
		foreach (Transform child in targetTransform)
		{
			GatherAllTransforms(child,transforms);
		}
	}
	
	static public int SortSpriteObject(Transform a,Transform b)
	{
		// Transforms without a Renderer sort before those with one, and two renderers compare by
		// sortingOrder ascending.
		if( a.transform.gameObject.GetComponent<Renderer>() == null	&&	b.transform.gameObject.GetComponent<Renderer>() == null )
		{
			return 0;
		}
		else if( a.transform.gameObject.GetComponent<Renderer>() != null	&&	b.transform.gameObject.GetComponent<Renderer>() == null )
		{
			return 1;
		}
		else if( a.transform.gameObject.GetComponent<Renderer>() == null	&&	b.transform.gameObject.GetComponent<Renderer>() != null )
		{
			return -1;
		}
		else
		{
			return a.transform.gameObject.GetComponent<Renderer>().sortingOrder - b.transform.gameObject.GetComponent<Renderer>().sortingOrder;
		}
	}
	
	static public int SortSprites(Transform rootTransform,int baseOrder)
	{
		List<Transform> allTransforms = new List<Transform>();
		GatherAllTransforms(rootTransform,allTransforms);
		// List.Sort is not stable, so renderers with equal sortingOrder may end up in either
		// order.
		allTransforms.Sort(SortSpriteObject);
		
		
		// For example, baseOrder 10 and renderers with orders 5, 2 and 9 become 10, 11 and 12 in
		// the order 2, 5, 9. The method then returns 13 for the next call.
		foreach (Transform child in allTransforms)
		{
			if(child.gameObject.GetComponent<Renderer>() != null)
			{
				child.GetComponent<Renderer>().sortingOrder = baseOrder;
				baseOrder++;
			}
		}
		
		return baseOrder;
	}
	
	static public void PaintSpritesExceptAlpha(Transform targetTransform,Color color)
	{
		if( targetTransform.GetComponent<Renderer>() != null )
		{
			if(targetTransform.GetComponent<Renderer>() is SpriteRenderer)
			{
				SpriteRenderer spriteRenderer = (SpriteRenderer)targetTransform.GetComponent<Renderer>();
				// color is a by-value copy, so only the local alpha changes. Each sprite keeps its
				// own alpha and takes the new RGB.
				color.a = spriteRenderer.color.a;				
				spriteRenderer.color = color;
			}
		}

		foreach (Transform child in targetTransform)
		{
			PaintSpritesExceptAlpha(child,color);
		}
	}
}
