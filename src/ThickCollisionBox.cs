using UnityEngine;

/// <summary>
/// Base of the boxes laid out from an anchor corner rather than from their centre (FightingBox;
/// BattleBox uses its anchor maths).
/// </summary>
public class ThickCollisionBox : MonoBehaviour
{
    public enum ANCHOR_TYPE
    {
        /// <summary>
        /// The anchor is the box's left (min x) bottom (min y) edge, halfway along z.
        /// </summary>
        BOTTOM_LEFT,
    }

    /// <summary>
    /// Centre of a box of the given size, relative to its anchor. Example: BOTTOM_LEFT with size
    /// (100, 20, 60) gives (50, 10, 0).
    /// </summary>
    public static Vector3 GetBoxLocalCenterPosition(ANCHOR_TYPE anchorType, Vector3 boxSize)
    {
        switch (anchorType)
        {
            case ANCHOR_TYPE.BOTTOM_LEFT:
                return new Vector3(boxSize.x * 0.5f, boxSize.y * 0.5f, 0.0f);
        }
        return Vector3.zero;
    }
}
