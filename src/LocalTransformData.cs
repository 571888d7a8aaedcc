using UnityEngine;

/// <summary>
/// Helpers that move transforms between parents or copy placements. Callable as static helpers or
/// as extensions, e.g. child.AttachKeepingLocal(parent).
/// </summary>
public static class LocalTransformData
{
    /// <summary>
    /// Parents the child keeping its local position, rotation and scale (instead of its world
    /// placement), so a prefab's offsets apply under the new parent.
    /// </summary>
    public static void AttachKeepingLocal(this Transform child, Transform parent)
    {
        Vector3 localPosition = child.localPosition;
        Quaternion localRotation = child.localRotation;
        Vector3 localScale = child.localScale;

        child.parent = parent;

        child.localPosition = localPosition;
        child.localRotation = localRotation;
        child.localScale = localScale;
    }

    /// <summary>
    /// Same as above, under the descendant of parent at parentPath (e.g. "ResultDialog/ItemIconSlot").
    /// </summary>
    public static void AttachKeepingLocal(this Transform child, Transform parent, string parentPath)
    {
        AttachKeepingLocal(child, parent.Find(parentPath));
    }

    /// <summary>
    /// Gives target the local position, rotation and scale of source.
    /// </summary>
    public static void CopyLocalToLocal(Transform source, Transform target)
    {
        target.localPosition = source.localPosition;
        target.localRotation = source.localRotation;
        target.localScale = source.localScale;
    }

    /// <summary>
    /// Gives target, as its local values, the world position, rotation and scale of source.
    /// </summary>
    public static void CopyWorldToLocal(Transform source, Transform target)
    {
        target.localPosition = source.position;
        target.localRotation = source.rotation;
        target.localScale = source.lossyScale;
    }

    public static void SetLocalPositionY(Transform target, float y)
    {
        Vector3 localPosition = target.localPosition;
        localPosition.y = y;
        target.localPosition = localPosition;
    }
}
