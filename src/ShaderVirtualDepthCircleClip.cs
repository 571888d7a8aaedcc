/*
 * Writes both "_VirtualDepth" and a world-space "_ClippingCircle" into the material instance. A
 * change in either input makes the base class rewrite both, and nothing is reported while the
 * CameraName camera is missing.
 */
using UnityEngine;

public class ShaderVirtualDepthCircleClip : MaterialCloneShader
{
    public Vector3 Center;
    public float Radius;

    public float VirtualDepth;


    private float CachedVirtualDepth = 0f;

    private Vector4 CachedClippingCircle = Vector4.zero;

    public override void CacheParameterChanged(out bool isChanged)
    {
        isChanged = false;


        Camera mainCamera = SceneSystem.GetSystemObject<Camera>(CameraName);
        if (mainCamera == null)
        {
            return;
        }


        Vector3 center = transform.position + Vector3.Scale(transform.lossyScale, Center);
        // The radius is scaled by lossyScale.x only. For example, x scale 2 and Radius 3 give 6,
        // stored squared as 36 in w.
        float circleScale = transform.lossyScale.x * Radius;
        Vector4 cachedClippingCircle = new Vector4(center.x, center.y, center.z, circleScale * circleScale);
        if (CachedClippingCircle != cachedClippingCircle)
        {
            CachedClippingCircle = cachedClippingCircle;
            isChanged = true;
        }



        // Both checks always run, so both caches are refreshed in the same call.
        if (CachedVirtualDepth != VirtualDepth)
        {
            CachedVirtualDepth = VirtualDepth;
            isChanged = true;
        }
    }

    public override void UpdateParameters()
    {

        MaterialInstance.SetFloat("_VirtualDepth", VirtualDepth);
        MaterialInstance.SetVector("_ClippingCircle", CachedClippingCircle);

    }

    void OnDrawGizmos()
    {
        Vector3 center = transform.position + Vector3.Scale(transform.lossyScale, Center);
        // The gizmo uses the unsquared, x-scaled radius, matching the circle sent to the shader.
        float radius = transform.lossyScale.x * Radius;

        Gizmos.DrawWireSphere(center, radius);

    }
}
