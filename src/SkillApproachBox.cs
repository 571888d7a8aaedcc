/*
 * Computes how far a skill box must move on the x/z plane to touch a target box. In APPROACH_BOUND
 * mode, each axis of the gap between the two boxes is measured separately. In APPROACH_X mode,
 * DetermineSide picks the facing x faces, GetApproachBase turns each face into a segment along z,
 * and ComputeLineToLineMotion measures the gap between the two segments. The vertical part of the
 * result is always zeroed.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class SkillApproachBox : SkillBox
{
	#region Constant
	const float DefaultApproachBoxCollisionReduceRate = 0.5f;
	const float DefaultApproachBoxCollisionExpandRate = 1.0f;
	#endregion

	public enum ApproachBoxType
	{
		APPROACH_X,
		APPROACH_BOUND
	}

	public GameObject TargetCube = null;
	public ApproachBoxType ApproachType;
	
	//from bounds가 from center to target center로 이동하려고 할 때 그 이동 motion
	public static Vector3 ComputeBoundsToBoundsMotion(Bounds fromBounds, Bounds toBounds)
	{        
        Vector3 boundsDelta = toBounds.center - fromBounds.center;

		//from bounds가 collision 되지 않고 지나갈 수 있는 얼마만큼의 보행 경로가 있는지 판단
		//이동할 values
        Vector3 motion = new Vector3(Mathf.Abs(boundsDelta.x), Mathf.Abs(boundsDelta.y), Mathf.Abs(boundsDelta.z)) - (fromBounds.extents + toBounds.extents);
        if (motion.x < 0.0f)
        {
            motion.x = 0.0f;
        }
        if (motion.y < 0.0f)
        {
            motion.y = 0.0f;
        }
        if (motion.z < 0.0f)
        {
            motion.z = 0.0f;
        }

        if (boundsDelta.x < 0.0f)
        {
            motion.x = -motion.x;
        }
        if (boundsDelta.y < 0.0f)
        {
            motion.y = -motion.y;
        }
        if (boundsDelta.z < 0.0f)
        {
            motion.z = -motion.z;
        }

        return motion;
	}

	//line to line간의 접근으로, 겹치는 구간이 있으면 그 축의 motion을 zero로 한다.
	private Vector3 ComputeLineToLineMotion(Vector3 line0s, Vector3 line0e, Vector3 line1s, Vector3 line1e)
	{
		Vector3 linecenter0 = (line0s + line0e) * 0.5f;
		Vector3 linecenter1 = (line1s + line1e) * 0.5f;
		Vector3 linext0 = (line0e - line0s) * 0.5f;
		Vector3 linext1 = (line1e - line1s) * 0.5f;
		
		if (linext0.x < 0.0f)
		{
			linext0.x = 0.0f;
		}
		if (linext0.y < 0.0f)
		{
			linext0.y = 0.0f;
		}
		if (linext0.z < 0.0f)
		{
			linext0.z = 0.0f;
		}

		if (linext1.x < 0.0f)
		{
			linext1.x = 0.0f;
		}
		if (linext1.y < 0.0f)
		{
			linext1.y = 0.0f;
		}
		if (linext1.z < 0.0f)
		{
			linext1.z = 0.0f;
		}

		Vector3 boundsDelta = linecenter1 - linecenter0;
		
		//from bounds가 collision 되지 않고 지나갈 수 있는 얼마만큼의 보행 경로가 있는지 판단
		//이동할 values
		Vector3 motion = new Vector3(Mathf.Abs(boundsDelta.x), Mathf.Abs(boundsDelta.y), Mathf.Abs(boundsDelta.z)) - (linext0 + linext1);
		if (motion.x < 0.0f)
		{
			motion.x = 0.0f;
		}
		if (motion.y < 0.0f)
		{
			motion.y = 0.0f;
		}
		if (motion.z < 0.0f)
		{
			motion.z = 0.0f;
		}
		
		if (boundsDelta.x < 0.0f)
		{
			motion.x = -motion.x;
		}
		if (boundsDelta.y < 0.0f)
		{
			motion.y = -motion.y;
		}
		if (boundsDelta.z < 0.0f)
		{
			motion.z = -motion.z;
		}
		
		return motion;
	}

	enum ApproachBasePlaneType
	{
		BaseIsPlusSide,
		BaseIsMinusSide,
	}	

	/// <summary>
	/// Only APPROACH_X yields a segment. It lies on the minus or plus x face at the center height
	/// and spans the box's full z depth. Any other type leaves both points at zero.
	/// </summary>
	private void GetApproachBase(Bounds bounds, out Vector3 minP, out Vector3 maxP, ApproachBasePlaneType approachPlane, ApproachBoxType approachBoxType)
	{
		minP = Vector3.zero;
		maxP = Vector3.zero;
		
		if (approachBoxType == ApproachBoxType.APPROACH_X)
		{
			if (approachPlane == ApproachBasePlaneType.BaseIsMinusSide)
			{
				minP = bounds.center + new Vector3(-bounds.extents.x, 0.0f, -bounds.extents.z);
				maxP = bounds.center + new Vector3(-bounds.extents.x, 0.0f, bounds.extents.z);
			}else if (approachPlane == ApproachBasePlaneType.BaseIsPlusSide)
			{
				minP = bounds.center + new Vector3(bounds.extents.x, 0.0f, -bounds.extents.z);
				maxP = bounds.center + new Vector3(bounds.extents.x, 0.0f, bounds.extents.z);
			}
		}
	}
	
	//to point 상대로 from bounds가 있는 쿼드런트에서 그 extent point를 취한다.
	private Vector3 ComputeBoundsExtentPoint(Bounds fromBounds, Vector3 toPoint)
	{
		Vector3 direction = (toPoint - fromBounds.center);
		if (direction.x < 0.0f)
		{
			direction.x = -1.0f;
		}else
		{
			direction.x = 1.0f;
		}

		if (direction.y < 0.0f)
		{
			direction.y = -1.0f;
		}else
		{
			direction.y = 1.0f;
		}

		if (direction.z < 0.0f)
		{
			direction.z = -1.0f;
		}else
		{
			direction.z = 1.0f;
		}

		Vector3 extentPoint = Vector3.Scale(fromBounds.extents, direction);

		return extentPoint;
	}
	
	//cc (center to center)
	//fromBounds가 toPoint 대비 어느 면에 치우쳐져 있는 가를 판단한다.
	private void DetermineSide(Bounds fromBounds, Vector3 toPoint, out ApproachBasePlaneType fromBaseSideX, out ApproachBasePlaneType toBaseSideX, out ApproachBasePlaneType fromBaseSideZ, out ApproachBasePlaneType toBaseSideZ)
	{
		Vector3 direction = (toPoint - fromBounds.center);
		if (direction.x < 0.0f)
		{
			fromBaseSideX = ApproachBasePlaneType.BaseIsMinusSide;
			toBaseSideX = ApproachBasePlaneType.BaseIsPlusSide;
		}else
		{
			fromBaseSideX = ApproachBasePlaneType.BaseIsPlusSide;
			toBaseSideX = ApproachBasePlaneType.BaseIsMinusSide;
		}

		if (direction.z < 0.0f)
		{
			fromBaseSideZ = ApproachBasePlaneType.BaseIsMinusSide;
			toBaseSideZ = ApproachBasePlaneType.BaseIsPlusSide;
		}else
		{
			fromBaseSideZ = ApproachBasePlaneType.BaseIsPlusSide;
			toBaseSideZ = ApproachBasePlaneType.BaseIsMinusSide;
		}
	}

	//approach하고자 되는 target bounds에 대해 approach motion을 구한다.
	public Vector3 ComputeApproachMotion(Bounds toBounds)
	{
		Bounds actualCollisionBounds = GetScaledCollisionBounds();

		Vector3 approachMotion = Vector3.zero;

		if (ApproachType == ApproachBoxType.APPROACH_BOUND)
		{
			approachMotion = ComputeBoundsToBoundsMotion(actualCollisionBounds, toBounds);
		}else if (ApproachType == ApproachBoxType.APPROACH_X)
		{
			ApproachBasePlaneType fromBaseSideX;
			ApproachBasePlaneType toBaseSideX;
			
			ApproachBasePlaneType fromBaseSideZ;
			ApproachBasePlaneType toBaseSideZ;
			
			// Only the x sides are used below; the z sides are computed but not read here.
			DetermineSide(actualCollisionBounds, toBounds.center, out fromBaseSideX, out toBaseSideX, out fromBaseSideZ, out toBaseSideZ);

			Vector3 minOriginP;
			Vector3 maxOriginP;
			GetApproachBase(actualCollisionBounds, out minOriginP, out maxOriginP, fromBaseSideX, ApproachType);
			
			Vector3 minTatgetP;
			Vector3 maxTatgetP;
			GetApproachBase(toBounds, out minTatgetP, out maxTatgetP, toBaseSideX, ApproachType);

			approachMotion = ComputeLineToLineMotion(minOriginP, maxOriginP, minTatgetP, maxTatgetP);
		}

		approachMotion.y = 0.0f;

		return approachMotion;
	}
}
