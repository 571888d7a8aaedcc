/*
 * Returns the point where a ray through the main camera's viewport center meets the plane y = 0,
 * or the origin if no main camera is found.
 */
using UnityEngine;

public class CameraUtil
{
    public static Vector3 GetScreenCenter()
    {
        Camera camera = SceneSystem.GetSystemObject<Camera>("MainCamera");
        if (camera == null)
        {
            return Vector3.zero;
        }

        Ray ray = camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0.0f));
        Plane plane = new Plane(Vector3.up, Vector3.zero);
        float dist;
        plane.Raycast(ray, out dist);
        Vector3 center = ray.GetPoint(dist);
        return center;
    }
}
