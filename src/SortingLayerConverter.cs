/*
 * Moves renderers in a transform hierarchy from one sorting layer to another, visiting the given
 * transform first and then each child recursively.
 */
using UnityEngine;

public class SortingLayerConverter : MonoBehaviour {
    public string SourceLayer = string.Empty;
    public string TargetLayer = string.Empty;

    public void ConvertSortingLayer() {
        ConvertSortingLayer( gameObject.transform, SourceLayer, TargetLayer );
    }

    /// <summary>
    /// A renderer is moved when its layer name matches sourceLayer, or when the name is empty and
    /// sourceLayer is "Default". A SortingLayer component on the same object is moved only on an
    /// exact name match.
    /// </summary>
    public static void ConvertSortingLayer( Transform targetTransform, string sourceLayer, string targetLayer ) {

        Renderer renderer = targetTransform.gameObject.GetComponent<Renderer>();
        if ( renderer != null ) {
            if ( renderer.sortingLayerName == sourceLayer ) {
                renderer.sortingLayerName = targetLayer;
            }
            else if ( renderer.sortingLayerName == string.Empty  && sourceLayer == "Default" ) {
                renderer.sortingLayerName = targetLayer;
            }
        }

        SortingLayer cel2dSortingLayer = targetTransform.gameObject.GetComponent<SortingLayer>();
        if ( cel2dSortingLayer != null ) {
            if ( cel2dSortingLayer.SortingLayerName == sourceLayer ) {
                cel2dSortingLayer.SortingLayerName = targetLayer;
            }
        }

        foreach( Transform child in targetTransform ) {
            ConvertSortingLayer( child, sourceLayer, targetLayer );
        }
    }
}
