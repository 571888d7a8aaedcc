/*
 * Moves a point toward a wanted position at a speed proportional to the remaining distance, but
 * never below CameraMinSpeed. ComputeNewPosition only returns the next position, so the caller
 * must store it with UpdateCurrentPosition every frame.
 */
using UnityEngine;

sealed public class FollowDestination
{
	public float CameraMinSpeed;
	public float SpeedRatioToDistance;
	public Vector3 CurrentPosition;

    public FollowDestination()
    {
    }
	//
	// compute by wanted destination
	// need to call invocations per frame mannually
	//
	public Vector3 ComputeNewPosition(Vector3 wantedPosition, float deltaTime )
	{
		Vector3 offsetPosition = wantedPosition - CurrentPosition;

		float distanceMagnitude = offsetPosition.magnitude;
		float cameraSpeed = distanceMagnitude*SpeedRatioToDistance;
		{
			if ( cameraSpeed < CameraMinSpeed )
			{
				cameraSpeed = CameraMinSpeed;
			}
		}

		Vector3 computedPosition;

		Vector3 wantedOffset = wantedPosition - CurrentPosition;
		// Snaps when this frame's step would reach the target. With ratio 2, minimum 5 and dt 0.1,
		// a distance of 10 gives speed 20 and a step of 2. A distance of 0.1 gives speed 0.2,
		// which is raised to 5; the step of 0.5 covers it, so the result is the wanted position.
		if ( wantedOffset.magnitude <= cameraSpeed*deltaTime )
		{
			computedPosition = wantedPosition;
		}
		else
		{
			computedPosition = CurrentPosition + offsetPosition.normalized*cameraSpeed*deltaTime;
		}

		return computedPosition;
	}

	public void UpdateCurrentPosition(Vector3 newPosition)
	{
		CurrentPosition = newPosition;
	}
}
