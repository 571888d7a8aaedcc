using UnityEngine;

/// <summary>
/// A GUI object (list line, slot) positioned by its left-top corner: LeftTopPivot is that corner's
/// offset from the object's origin.
/// </summary>
public class LeftTopUi : MonoBehaviour
{
    public Vector3 LeftTopPivot = Vector3.zero;

    void Awake()
    {
        // Data only; nothing to do each frame.
        enabled = false;
    }

    /// <summary>
    /// Moves the object so its left-top corner is at position, in its parent's space.
    /// </summary>
    public void SetPivotPositionAt(Vector3 position)
    {
        transform.localPosition = position - LeftTopPivot;
    }

    /// <summary>
    /// Same for the LeftTopUi of pivotObject; an object without one is placed by its origin.
    /// </summary>
    public static void SetPivotPositionAt(GameObject pivotObject, Vector3 position)
    {
        LeftTopUi leftTopUi = pivotObject.GetComponent<LeftTopUi>();
        if (leftTopUi == null)
        {
            pivotObject.transform.localPosition = position;
            return;
        }
        leftTopUi.SetPivotPositionAt(position);
    }
}
