using UnityEngine;

/// <summary>
/// Vector3 helpers.
/// </summary>
public class Vector3Util
{
    /// <summary>
    /// Clamps each axis on its own between min and max.
    /// </summary>
    public static Vector3 Clamp(Vector3 value, Vector3 min, Vector3 max)
    {
        return new Vector3(
            Mathf.Clamp(value.x, min.x, max.x),
            Mathf.Clamp(value.y, min.y, max.y),
            Mathf.Clamp(value.z, min.z, max.z));
    }
}
