/*
 * Computes and draws, as editor gizmos, how far this object's collider box must move to reach the
 * target object's collider box. OnDrawGizmos reads the world bounds of both colliders and uses
 * DetermineSide to pick which X faces look at each other. Depending on ApproachType, it then
 * measures either the per-axis gap between the two boxes or the gap between two face segments
 * built by GetApproachBase. The motion vector is drawn starting at the corner of the source box
 * that faces the target, found by ComputeBoundsExtentPoint. Start and Update are empty, so nothing
 * runs at play time.
 */
using UnityEngine;

/// <summary>
/// 점 A가 이동하여 도달하는 상대 위치를 결정하고자 할 때 사용하는 스크립트
/// </summary>
public class ApproachBox : MonoBehaviour
{
	/// <summary>
	/// 도달시키려고 하는 타겟 큐브 인스턴스
	/// </summary>
	public GameObject TargetCube;

	/// <summary>
	/// 이동거리를 계산해내는 방법
	/// </summary>
	public ApproachBoxType ApproachType;
	/// <summary>
	/// Chooses how OnDrawGizmos measures the motion; only these two values are handled there.
	/// </summary>
	public enum ApproachBoxType
	{
		/// <summary>
		/// X축의 한 점이 평행이동하여 도착하는 위치를 결정한다.
		/// </summary>
		APPROACH_X,

		/// <summary>
		/// 실제 두 객체 간의 거리를 고려함
		/// </summary>
		APPROACH_BOUND
	}
	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}
	
	/// <summary>
	/// Returns the per-axis gap between two axis-aligned boxes, signed toward the target. On each
	/// axis the centre distance minus both half-sizes is clamped at zero, so an axis where the
	/// boxes already overlap needs no motion. Example: from centre (0,0,0) extents (1,1,1) to
	/// centre (5,0,-4) extents (2,1,1) gives (5,0,4) minus (3,2,2) = (2,-2,2), clamped to (2,0,2),
	/// then signed to (2,0,-2).
	/// </summary>
	public static Vector3 ComputeBoundsToBoundsMotion(Bounds fromBounds,
	                                                 Bounds toBounds)
	{

		Vector3 directionVec = toBounds.center - fromBounds.center;
		Vector3 absDir = new Vector3(Mathf.Abs(directionVec.x),
		                             Mathf.Abs(directionVec.y),
		                             Mathf.Abs(directionVec.z));
		Vector3 diff = absDir - (fromBounds.extents + toBounds.extents);
		// Clamping comes before the sign is restored, so an overlap can never turn into motion.
		if (diff.x < 0) diff.x = 0.0f;
		if (diff.y < 0) diff.y = 0.0f;
		if (diff.z < 0) diff.z = 0.0f;

		if (directionVec.x < 0) diff.x = -diff.x;
		if (directionVec.y < 0) diff.y = -diff.y;
		if (directionVec.z < 0) diff.z = -diff.z;

		return diff;
	}
	
	/// <summary>
	/// Uses the same gap rule as ComputeBoundsToBoundsMotion, but each box is a segment: its
	/// midpoint is the centre and half its start-to-end vector is the extent.
	/// </summary>
	Vector3 ComputeLineToLineMotion(Vector3 line0s,
	                              Vector3 line0e,
	                              Vector3 line1s,
	                              Vector3 line1e
	                              )
	{
		Vector3 line0Center = (line0s + line0e) *0.5f;
		Vector3 line1Center = (line1s + line1e) *0.5f;

		Vector3 line0Extent = (line0e - line0s) * 0.5f;
		Vector3 line1Extent = (line1e - line1s) * 0.5f;
		
		// Components where the end lies below the start are zeroed, so a segment has extent only
		// on axes where it runs in the positive direction; GetApproachBase orders its points so z
		// grows from min to max.
		if (line0Extent.x < 0) line0Extent.x = 0.0f;
		if (line0Extent.y < 0) line0Extent.y = 0.0f;
		if (line0Extent.z < 0) line0Extent.z = 0.0f;
		
		if (line1Extent.x < 0) line1Extent.x = 0.0f;
		if (line1Extent.y < 0) line1Extent.y = 0.0f;
		if (line1Extent.z < 0) line1Extent.z = 0.0f;

		// Example: faces at x=1 and x=4, both running z -1..1, give centres (1,0,0) and (4,0,0)
		// with extents (0,0,1) each; the gap (3,0,-2) clamps to (3,0,0).
		Vector3 directionVec = line1Center - line0Center;
		Vector3 absDir = new Vector3(Mathf.Abs(directionVec.x),
		                             Mathf.Abs(directionVec.y),
		                             Mathf.Abs(directionVec.z));
		Vector3 diff = absDir - (line0Extent + line1Extent);
		if (diff.x < 0) diff.x = 0.0f;
		if (diff.y < 0) diff.y = 0.0f;
		if (diff.z < 0) diff.z = 0.0f;
		
		if (directionVec.x < 0) diff.x = -diff.x;
		if (directionVec.y < 0) diff.y = -diff.y;
		if (directionVec.z < 0) diff.z = -diff.z;
		
		return diff;
	}

	/// <summary>
	/// Which X face of a box a segment is taken from: the face at centre plus extents.x or the one
	/// at centre minus it.
	/// </summary>
	enum ApproachBasePlaneType
	{
		BaseIsPlusSide,
		BaseIsMinusSide
	}

	/// <summary>
	/// Builds the X face of the bounds as a segment at centre height, running from -extents.z to
	/// +extents.z on the chosen side. Only APPROACH_X fills the points; for any other type, both
	/// stay Vector3.zero.
	/// </summary>
	void GetApproachBase(Bounds bounds,
	                     out Vector3 minP,
	                     out Vector3 maxP,
	                     ApproachBasePlaneType approachPlane,
	                     ApproachBoxType approachBoxType)
	{
		minP = Vector3.zero; maxP = Vector3.zero;
		if (approachBoxType == ApproachBoxType.APPROACH_X)
		{
			if (approachPlane == ApproachBasePlaneType.BaseIsMinusSide)
			{
				minP = bounds.center + new Vector3(-bounds.extents.x,
				                                   0.0f,
				                                   -bounds.extents.z);
				maxP = bounds.center + new Vector3(-bounds.extents.x,
				                                   0.0f,
				                                   bounds.extents.z);
			}
			else if (approachPlane == ApproachBasePlaneType.BaseIsPlusSide)
			{
				minP = bounds.center + new Vector3(bounds.extents.x,
				                                   0.0f,
				                                   -bounds.extents.z);
				maxP = bounds.center + new Vector3(bounds.extents.x,
				                                   0.0f,
				                                   bounds.extents.z);
			}

		}
	}

	/// <summary>
	/// Returns the offset from the box centre to the corner nearest toPoint by giving each extent
	/// the sign of the direction; a zero component counts as positive. Example: extents (1,2,3)
	/// with direction (4,0,-1) yield (1,2,-3).
	/// </summary>
	Vector3 ComputeBoundsExtentPoint(Bounds fromBounds, Vector3 toPoint)
	{
		Vector3 absDir = toPoint - fromBounds.center;
		if (absDir.x < 0) absDir.x = -1.0f; else absDir.x = 1.0f;
		if (absDir.y < 0) absDir.y = -1.0f; else absDir.y = 1.0f;
		if (absDir.z < 0) absDir.z = -1.0f; else absDir.z = 1.0f;
		
		Vector3 ret = Vector3.Scale(fromBounds.extents, absDir);
		return ret;
	}
	/// <summary>
	/// Puts the source on the side facing toPoint and the target on the opposite side, separately
	/// for X and Z; a zero difference counts as the plus side for the source.
	/// </summary>
	void DetermineSide(Bounds fromBounds,
	                   Vector3 toPoint,
	                   out ApproachBasePlaneType fromBaseSideX,
	                   out ApproachBasePlaneType toBaseSideX,
	                   out ApproachBasePlaneType fromBaseSideZ,
	                   out ApproachBasePlaneType toBaseSideZ)
	{
		Vector3 absDir = toPoint - fromBounds.center;
		if (absDir.x < 0)
		{
			fromBaseSideX = ApproachBasePlaneType.BaseIsMinusSide;
			toBaseSideX = ApproachBasePlaneType.BaseIsPlusSide;
		}
		else
		{
			fromBaseSideX = ApproachBasePlaneType.BaseIsPlusSide;
			toBaseSideX = ApproachBasePlaneType.BaseIsMinusSide;
		}

		if (absDir.z < 0)
		{
			fromBaseSideZ = ApproachBasePlaneType.BaseIsMinusSide;
			toBaseSideZ = ApproachBasePlaneType.BaseIsPlusSide;
		}
		else
		{
			fromBaseSideZ = ApproachBasePlaneType.BaseIsPlusSide;
			toBaseSideZ = ApproachBasePlaneType.BaseIsMinusSide;
		}
	}

	void OnDrawGizmos()
	{
		// Without a target there is nothing to measure, so nothing is drawn.
		if (TargetCube == null)
		{
			return;
		}

		// Both objects are expected to carry a Collider, because its world bounds drive every
		// calculation below.
		Collider fromCol = GetComponent<Collider>();
		Collider toCol = TargetCube.GetComponent<Collider>();
		Bounds fromBounds = fromCol.bounds;
		Bounds toBounds = toCol.bounds;

		// compute proper side
		ApproachBasePlaneType fromSideX, fromSideZ, toSideX, toSideZ;
		DetermineSide(fromBounds, toBounds.center,
		              out fromSideX,
		              out toSideX,
		              out fromSideZ,
		              out toSideZ);
		if (ApproachType == ApproachBoxType.APPROACH_BOUND)
		{
			Vector3 m = ComputeBoundsToBoundsMotion(fromBounds, toBounds);
			Vector3 extent = ComputeBoundsExtentPoint(fromBounds, toBounds.center);
			// The line starts on the source corner that faces the target, so its end marks where
			// that corner lands after the motion.
			Gizmos.DrawLine (fromBounds.center + extent,
			                 fromBounds.center + extent + m);
		}
		else if (ApproachType == ApproachBoxType.APPROACH_X)
		{
			Vector3 fromMinP, fromMaxP;
			GetApproachBase(fromBounds, out fromMinP, out fromMaxP, fromSideX, ApproachType);
			Vector3 toMinP, toMaxP;
			// The target uses the opposite face, so the two segments are the faces that look at
			// each other.
			GetApproachBase(toBounds, out toMinP, out toMaxP, toSideX, ApproachType);

			Vector3 m = ComputeLineToLineMotion(fromMinP, fromMaxP, toMinP, toMaxP);

			Vector3 extent = ComputeBoundsExtentPoint(fromBounds, toBounds.center);

			Gizmos.color = Color.white;
			// Unlike the bounds mode, this line starts from the transform position rather than the
			// bounds centre.
			Gizmos.DrawLine (transform.position + extent,
			                 transform.position + extent + m);
			Gizmos.color = Color.red;
			Gizmos.DrawLine (fromMinP, fromMaxP);
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(toMinP, toMaxP);
		}
	}
}
