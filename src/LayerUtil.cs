/*
 * Applies a layer or a renderer sorting layer to a transform and to every descendant, recursing
 * depth first.
 */
using UnityEngine;

public class LayerUtil
{
    public LayerUtil()
    {
    }

    static public void SetDescendantLayer(Transform targetTransform, string layerName)
    {
        // NameToLayer gives -1 for an unknown name, and that value is passed down unchanged.
        SetDescendantLayer(targetTransform, LayerMask.NameToLayer(layerName));
    }

	static private void SetDescendantLayer(Transform targetTransform, int layerId)
	{
		targetTransform.gameObject.layer = layerId;
		foreach (Transform child in targetTransform)
		{
			SetDescendantLayer(child,layerId);
		}
	}

	static public void SetDescendantSortingLayer(Transform targetTransform, string layerName)
	{
		// Nodes without a Renderer are skipped, but their children are still visited.
		if( targetTransform.gameObject.GetComponent<Renderer>() != null )
		{
			targetTransform.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		}

		foreach (Transform child in targetTransform)
		{
			SetDescendantSortingLayer(child,layerName);
		}
	}
}
