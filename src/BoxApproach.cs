/*
 * Draws, as editor gizmos, the motion that brings this object's collider box to the target
 * object's collider box, with the measurement chosen by AttackType. OnDrawGizmos first shrinks the
 * source bounds by FromBoundsCheckingSizeRatio. It may then replace them with the nearer of two
 * boxes (GetHeadBoundsFromTwoBounds) or with a head block at the end facing the target
 * (MakeHeadBounds). The motion comes from the clamped per-axis gap, from
 * ComputeBoundsToBoundsCenterMotion, or straight to the target centre, and is drawn from the
 * source corner facing the target.
 */
using UnityEngine;

/// <summary>
/// 점 A가 이동하여 도달하는 상대 위치를 결정하고자 할 때 사용하는 스크립트
/// </summary>
public partial class BoxApproach : MonoBehaviour
{
	public GameObject TargetObject;
	public GameObject SecondBoundsObject;
	/// <summary>
	/// 이동거리를 계산해내는 방법
	/// </summary>
	public BoxAttackType AttackType;
	/// <summary>
	/// Selects the source box and the motion formula used by OnDrawGizmos; each value has its own
	/// branch there.
	/// </summary>
	public enum BoxAttackType
	{
		BoundToBound,
		BoundDoubleToBound,
		BoundHeadToBound,
		BoundCenterToBoundCenter,
		BoundHeadCenterPointToBound
	}

	/// <summary>
	/// Scales the source extents about their centre before any measurement; 0.9 makes extents
	/// (1,1,1) count as (0.9,0.9,0.9). The second box in BoundDoubleToBound is scaled the same way.
	/// </summary>
	public float FromBoundsCheckingSizeRatio = 0.9f;

	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}
	
	/// <summary>
	/// Returns the per-axis gap between the boxes, zero on overlapping axes and signed toward the
	/// target; it follows the same rule as ApproachBox.ComputeBoundsToBoundsMotion.
	/// </summary>
	Vector3 ComputeBoundsToBoundsMotion(Bounds fromBounds, Bounds toBounds)
	{
		
		Vector3 directionVec = toBounds.center - fromBounds.center;
		Vector3 absDir = new Vector3(Mathf.Abs(directionVec.x),
		                             Mathf.Abs(directionVec.y),
		                             Mathf.Abs(directionVec.z));
		Vector3 diff = absDir - (fromBounds.extents + toBounds.extents);
		if (diff.x < 0) diff.x = 0.0f;
		if (diff.y < 0) diff.y = 0.0f;
		if (diff.z < 0) diff.z = 0.0f;
		
		if (directionVec.x < 0) diff.x = -diff.x;
		if (directionVec.y < 0) diff.y = -diff.y;
		if (directionVec.z < 0) diff.z = -diff.z;
		
		return diff;
	}

	/// <summary>
	/// Uses ComputeBoundsPointIntersect to get a point on each box aimed at the other box's centre,
	/// and returns the vector from the source's point to the target's point.
	/// </summary>
	Vector3 ComputeBoundsToBoundsCenterMotion(Bounds fromBounds, Bounds toBounds)
	{
		Vector3 outIntersectPointFrom;
		ComputeBoundsPointIntersect(fromBounds,
		                            toBounds.center,
		                            out outIntersectPointFrom);
		
		Vector3 outIntersectPointTo;
		ComputeBoundsPointIntersect(toBounds,
		                            fromBounds.center,
		                            out outIntersectPointTo);
		
		return outIntersectPointTo - outIntersectPointFrom;
	}

	
	/// <summary>
	/// Returns the offset from the centre to the corner facing toPoint; zero direction components
	/// take the positive corner.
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
	/// Picks the box whose centre is nearer toPoint. Squared distance orders the boxes the same as
	/// true distance without needing a square root, and a tie picks index 1. One box gives 0; any
	/// other length gives -1.
	/// </summary>
	int GetHeadBoundsFromTwoBounds(Bounds[] fromBounds, Vector3 toPoint)
	{
		if (fromBounds.Length == 1)
		{
			return 0;
		}
		else if (fromBounds.Length == 2)
		{
			if ((fromBounds[0].center - toPoint).sqrMagnitude <
			    (fromBounds[1].center - toPoint).sqrMagnitude)
			{
				return 0;
			}
			else 
			{
				return 1;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Cuts the box along its longer horizontal axis down to the shorter axis's extent and slides
	/// it to the end nearest toPoint, giving a block at the head of the box. Example: centre
	/// (0,0,0), extents (1,1,3), toPoint z 5: the z extent becomes 1 and centre z becomes 0+3-1 =
	/// 2. Equal x and z extents take the x branch and leave the box unchanged.
	/// </summary>
	Bounds MakeHeadBounds(Bounds fromBounds,
	                   Vector3 toPoint)
	{
		Vector3 otherCenter = fromBounds.center;
		Vector3 extents = fromBounds.extents;
		if (fromBounds.extents.x < fromBounds.extents.z)
		{
			extents.z = fromBounds.extents.x;
			if (toPoint.z - fromBounds.center.z < 0)
			{
				otherCenter.z = fromBounds.center.z - fromBounds.extents.z + extents.z;
			}
			else
			{
				otherCenter.z = fromBounds.center.z + fromBounds.extents.z - extents.z;
			}
		}
		else
		{
			extents.x = fromBounds.extents.z;
			if (toPoint.x - fromBounds.center.x < 0)
			{
				otherCenter.x = fromBounds.center.x - fromBounds.extents.x + extents.x;
			}
			else
			{
				otherCenter.x = fromBounds.center.x + fromBounds.extents.x - extents.x;
			}
			
		}
		// The Bounds constructor takes a full size, so the extents are doubled.
		return new Bounds(otherCenter, extents *2.0f);
	}
	void OnDrawGizmos()
	{
		if (TargetObject != null)
		{
			Collider boxCollider = TargetObject.GetComponent<Collider>();
			Collider fromCollider = GetComponent<Collider>();
			Bounds boxBounds = boxCollider.bounds;
			Bounds fromBounds = fromCollider.bounds;
			// Bounds is a struct, so this shrinks only the local copy and not the collider.
			fromBounds.extents = fromBounds.extents *
				FromBoundsCheckingSizeRatio;
			
			if (AttackType == BoxAttackType.BoundToBound)
			{
				Vector3 m = ComputeBoundsToBoundsMotion(fromBounds, boxBounds);
				Vector3 extent = ComputeBoundsExtentPoint(fromBounds, boxBounds.center);
				Gizmos.DrawLine (fromBounds.center + extent,
				                 fromBounds.center + extent + m);
			}
			else if (AttackType == BoxAttackType.BoundDoubleToBound)
			{
				if (SecondBoundsObject != null)
				{
					Collider other = SecondBoundsObject.GetComponent<Collider>();
					Bounds otherBounds = other.bounds;
					
					Bounds[] bounds = new Bounds[2];
					bounds[0] = fromBounds;
					bounds[1] = otherBounds;
					bounds[1].extents = bounds[1].extents *
						FromBoundsCheckingSizeRatio;
					
					// The array always holds two boxes here, so the index is 0 or 1.
					int candIndex = GetHeadBoundsFromTwoBounds(bounds, boxBounds.center);
					
					fromBounds = bounds[candIndex];
					
					Vector3 m = ComputeBoundsToBoundsMotion(fromBounds, boxBounds);
					Vector3 extent = ComputeBoundsExtentPoint(fromBounds, boxBounds.center);
					Gizmos.DrawWireCube(fromBounds.center, fromBounds.extents * 2.0f);
					Gizmos.DrawLine (fromBounds.center + extent,
					                 fromBounds.center + extent + m);
				}
			}
			else if (AttackType == BoxAttackType.BoundHeadToBound)
			{
				fromBounds = MakeHeadBounds(fromBounds, boxBounds.center);

				Vector3 m = ComputeBoundsToBoundsCenterMotion(fromBounds, boxBounds);
				Vector3 extent = ComputeBoundsExtentPoint(fromBounds, boxBounds.center);
				Gizmos.DrawWireCube(fromBounds.center, fromBounds.extents * 2.0f);
				Gizmos.DrawLine (fromBounds.center + extent,
				                 fromBounds.center + extent + m);
			}
			else if (AttackType == BoxAttackType.BoundCenterToBoundCenter)
			{
				// Unlike BoundToBound, the motion here comes from points aimed at the centres, not
				// from the clamped gap.
				Vector3 m = ComputeBoundsToBoundsCenterMotion(fromBounds, boxBounds);
				Vector3 extent = ComputeBoundsExtentPoint(fromBounds,
				                                          boxBounds.center);
				Gizmos.DrawWireCube(fromBounds.center, fromBounds.extents * 2.0f);
				Gizmos.DrawLine(fromBounds.center + extent,
				                fromBounds.center + extent + m);
			}
			else if (AttackType == BoxAttackType.BoundHeadCenterPointToBound)
			{
				fromBounds = MakeHeadBounds(fromBounds, boxBounds.center);

				Vector3 extent = ComputeBoundsExtentPoint(fromBounds,
				                                          boxBounds.center);
				// The motion here ends at the target centre itself, not at its surface.
				Vector3 m = boxBounds.center - (fromBounds.center + extent);
				Gizmos.DrawWireCube(fromBounds.center, fromBounds.extents * 2.0f);
				Gizmos.DrawLine(fromBounds.center + extent,
				                fromBounds.center + extent + m);

			}
		}
	}
}
