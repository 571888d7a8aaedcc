/*
 * Holds camera values as data only; Awake disables the component at once.
 */
using UnityEngine;

public class StageCameraSetting : MonoBehaviour
{
    public float StageCameraOthographicSize = 240;
    public Vector3 CameraEulerAngle = Vector3.zero;
    public float CameraToFocusDistance = 2000;
    public float CameraFocusingBoxMaxY = 495;

    void Awake()
    {
        enabled = false;
    }
}
