/*
 * Writes a viewport-space clipping rectangle into the material instance as "_Clipper". The box is
 * offset from the transform position by Center, and both Center and Size are scaled per axis by
 * lossyScale. It is projected through the CameraName camera on every change check, and the base
 * class pushes it to the material only when the packed value differs.
 */
using UnityEngine;

public class ShaderRectClipper : MaterialCloneShader
{
    public Vector3 Center;
    public Vector3 Size;

    


    /// <summary>
    /// Packed as (xmin, xmax, ymin, ymax) in viewport units, where 0 to 1 spans the camera view.
    /// </summary>
    private Vector4 CachedClipperRect = Vector4.zero;
    //===========================================================================================
    // CACHE PARAMETERS && UPDATE PARAMETERS
    //===========================================================================================
    public override void CacheParameterChanged(out bool isChanged)
    {
        isChanged = false;
       

        Camera mainCamera = SceneSystem.GetSystemObject<Camera>(CameraName);
        if (mainCamera == null)
        {
            return;
        }

       
        // Scaling is per component and rotation is ignored. For example, lossyScale (2,2,1),
        // Center (1,0,0) and Size (4,2,0) give a center offset of (2,0,0) and a size of (8,4,0).
        Vector3 center = transform.position + Vector3.Scale(transform.lossyScale, Center);
        Vector3 size = Vector3.Scale(transform.lossyScale, Size);


     
        Vector3 sizeHalf = size * 0.5f  ;
        Vector3 minPos = center - sizeHalf;
        Vector3 maxPos = center + sizeHalf;

       
        // Viewport points are already normalized, so unlike the pixel-based clipper no division is
        // needed.
        Vector3 minViewportPos = mainCamera.WorldToViewportPoint(minPos);
        Vector3 maxViewportPos = mainCamera.WorldToViewportPoint(maxPos);
        Vector3 minVector = Vector3.Min(minViewportPos, maxViewportPos);
        Vector3 maxVector = Vector3.Max(minViewportPos, maxViewportPos);

        Vector4 cachedClipperRect;
        cachedClipperRect.x = minVector.x;
        cachedClipperRect.y = maxVector.x;
        cachedClipperRect.z = minVector.y;
        cachedClipperRect.w = maxVector.y;



        if (CachedClipperRect != cachedClipperRect)
        {
            CachedClipperRect = cachedClipperRect;
            isChanged = true;
        }
    }
   
    
    public override void UpdateParameters()
    {
        // The base calls this only after confirming that MaterialInstance is not null.
        MaterialInstance.SetVector("_Clipper", CachedClipperRect);

    }

    void OnDrawGizmos()
    {
        Vector3 center = transform.position + Vector3.Scale(transform.lossyScale, Center);
        Vector3 size = Vector3.Scale(transform.lossyScale, Size);


        // The gizmo draws the same scaled box that is projected.
        Gizmos.DrawWireCube(center, size);

    }

    
    
}
