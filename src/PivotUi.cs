using UnityEngine;

/// <summary>
/// A GUI object placed by its pivot: LocalPivot is the pivot's offset from the object's origin, so
/// the object can be attached with its pivot (not its origin) at a given point.
/// </summary>
public class PivotUi : MonoBehaviour
{
    public Vector3 LocalPivot = Vector3.zero;

    void Awake()
    {
        // Data only; nothing to do each frame.
        enabled = false;
    }

    /// <summary>
    /// The pivot in world space (follows the position, ignores rotation and scale).
    /// </summary>
    public Vector3 GetPivotPosition()
    {
        return transform.position + LocalPivot;
    }

    /// <summary>
    /// Attaches pivotObject under parent with its pivot at localPosition in parent's space.
    /// </summary>
    public static void AttachPivotTo(GameObject pivotObject, Transform parent, Vector3 localPosition)
    {
        PivotUi pivotUi = pivotObject.GetComponent<PivotUi>();

        LocalTransformData.AttachKeepingLocal(pivotObject.transform, parent);
        pivotObject.transform.localPosition = localPosition - pivotUi.LocalPivot;
    }
}
