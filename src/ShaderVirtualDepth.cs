/*
 * Writes VirtualDepth into the material instance's "_VirtualDepth" float. The base class rewrites
 * it whenever the value differs from the cached one, and always on a forced update.
 */
using UnityEngine;

public class ShaderVirtualDepth : MaterialCloneShader
{
    public float VirtualDepth;
   
   
    private float CachedVirtualDepth = 0f;
    //===========================================================================================
    // CACHE PARAMETERS && UPDATE PARAMETERS
    //===========================================================================================
    public override void CacheParameterChanged(out bool isChanged)
    {
        isChanged = false;


        // The camera is used only as a gate: if none is found under CameraName, no change is
        // reported.
        Camera mainCamera = SceneSystem.GetSystemObject<Camera>(CameraName);
        if (mainCamera == null)
        {
            return;
        }


        // The cache starts at 0, so a VirtualDepth of 0 alone reports no change. The forced update
        // after Start or ChangeMaterialPrefab still writes it.
        if (CachedVirtualDepth != VirtualDepth)
        {
            CachedVirtualDepth = VirtualDepth;
            isChanged = true;
        }
    }

    public override void UpdateParameters()
    {
        MaterialInstance.SetFloat("_VirtualDepth", VirtualDepth);
    }   
   
}
