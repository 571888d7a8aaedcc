/*
 * Parents an effect object under a shared child of the main camera, creating that child on first
 * use. It then places the effect on the camera's local forward axis, midway between the near and
 * far clip planes. Start applies this to its own object, and the static method serves other
 * objects.
 */
using UnityEngine;

public class CameraEffect : MonoBehaviour
{
    public const string CameraEffectBaseName = "CameraEffectBase";

    private void Start()
    {
        LocateToCamera(transform);
    }

    static public void LocateToCamera(Transform effectObject)
    {
        Camera camera = SceneSystem.GetSystemObject<Camera>("MainCamera");
        if (camera == null) {
            return;
        }

        // Looked up by name so every effect shares one base object.
        Transform base_tm = camera.transform.Find(CameraEffectBaseName);
        if (base_tm == null) {
            GameObject baseObject = new GameObject(CameraEffectBaseName);
            base_tm = baseObject.transform;
            LocalTransformData.AttachKeepingLocal(base_tm, camera.transform);
        }

        LocalTransformData.AttachKeepingLocal(effectObject, base_tm);

        // Example: near 0.3 and far 1000 give z = 500.15 in the base's local space.
        float distancePerScreen = (camera.nearClipPlane + camera.farClipPlane) * 0.5f;

        Vector3 new_pos = Vector3.zero;
        new_pos.z = distancePerScreen;

        effectObject.localPosition = new_pos;
    }
}
