using UnityEngine;

/// <summary>
/// The other part of BoxApproach: where the line from a box's center toward a point leaves the box.
/// </summary>
public partial class BoxApproach
{
	/// <summary>
	/// The point where the segment from the bounds' center to toPoint crosses the bounds' surface.
	/// A toPoint inside the bounds is its own result. A box at the origin with extents (1,1,1)
	/// toward (4,2,0) gives (1,0.5,0).
	/// </summary>
	void ComputeBoundsPointIntersect(Bounds bounds, Vector3 toPoint, out Vector3 outIntersectPoint)
	{
		Vector3 direction = toPoint - bounds.center;
		// The nearest face along the direction decides how far the segment stays inside.
		float ratio = 1.0f;
		if (direction.x != 0) ratio = Mathf.Min(ratio, bounds.extents.x / Mathf.Abs(direction.x));
		if (direction.y != 0) ratio = Mathf.Min(ratio, bounds.extents.y / Mathf.Abs(direction.y));
		if (direction.z != 0) ratio = Mathf.Min(ratio, bounds.extents.z / Mathf.Abs(direction.z));

		outIntersectPoint = bounds.center + direction * ratio;
	}
}
