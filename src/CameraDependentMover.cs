/*
 * Moves the object along x in proportion to how far the main camera is from the object's starting
 * x. Example: start x 10, ratio 0.5, camera at x 30 gives x 20; a ratio of 1 keeps pace with the
 * camera, and 0 holds the object still.
 */
using UnityEngine;

public class CameraDependentMover : MonoBehaviour
{
    Vector3 StartingPoint;
    public float SpeedRatioToCamera;

	void Awake () {
        StartingPoint = transform.position;
	}

	void Start () {
	    
	}
	
	void Update () {
        Camera camera = SceneSystem.GetSystemObject<Camera>("MainCamera");

	    if(null == camera)
        {
            return ;
        }

        float distanceBetweenCamera = camera.transform.position.x - StartingPoint.x;

        Vector3 nextPosition = transform.position;
        nextPosition.x = StartingPoint.x + (distanceBetweenCamera * SpeedRatioToCamera);

        transform.position = nextPosition;
	}
};
