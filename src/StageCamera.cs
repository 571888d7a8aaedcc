using UnityEngine;

/// <summary>
/// The battle stage's main camera. It looks at the centre of the user's troop from the angle and
/// distance in the StageCameraSetting prefab and follows it smoothly.
/// </summary>
public class StageCamera : SceneCamera
{
    const float CameraMinSpeed = 100f;
    const float SpeedRatioToDistance = 4f;

    Quaternion CameraRotation = Quaternion.identity;
    Vector3 CameraDirection = Vector3.forward;
    float CameraToFocusDistance = 2000f;
    /// <summary>
    /// The focus never rises above this height.
    /// </summary>
    float CameraFocusingBoxMaxY = 495f;

    FollowDestination FollowPoint = new FollowDestination();

    /// <summary>
    /// Without the setting prefab the field defaults stay.
    /// </summary>
    void Start()
    {
        PrefabFactory factory = PrefabFactory.GetFactory();
        if (factory != null)
        {
            StageCameraSetting stageCameraSetting = factory.FindPrefabComponent<StageCameraSetting>("StageCameraSetting");
            if (stageCameraSetting != null)
            {
                CameraRotation = Quaternion.Euler(stageCameraSetting.CameraEulerAngle);
                CameraDirection = CameraRotation * Vector3.forward;
                CameraToFocusDistance = stageCameraSetting.CameraToFocusDistance;
                CameraFocusingBoxMaxY = stageCameraSetting.CameraFocusingBoxMaxY;

                Camera cameraComponent = GetComponent<Camera>();
                if (cameraComponent != null)
                {
                    cameraComponent.orthographicSize = stageCameraSetting.StageCameraOthographicSize;
                }
            }
        }

        FollowPoint.CameraMinSpeed = CameraMinSpeed;
        FollowPoint.SpeedRatioToDistance = SpeedRatioToDistance;

        transform.rotation = CameraRotation;
        FollowPoint.UpdateCurrentPosition(transform.position);
        SetFocusToTroop();
    }

    /// <summary>
    /// False while the user has no troop or no living character to look at.
    /// </summary>
    bool ComputeFocusLocation(out Vector3 focusedLocation)
    {
        focusedLocation = Vector3.zero;

        PlayerManager playerManager = GameInfo.GetPlayerManager();
        if (playerManager == null)
        {
            return false;
        }
        Player me = playerManager.GetMe();
        if (me == null || me.PlayerTroop == null)
        {
            return false;
        }
        if (me.PlayerTroop.IsAllCharactersDead())
        {
            return false;
        }

        focusedLocation = me.PlayerTroop.GetTroopCharactersCenter();
        focusedLocation.y = Mathf.Min(focusedLocation.y, CameraFocusingBoxMaxY);
        return true;
    }

    Vector3 ComputeCameraLocation(Vector3 focusedLocation)
    {
        return focusedLocation - CameraDirection * CameraToFocusDistance;
    }

    public override void UpdateLogicalMoving()
    {
        transform.rotation = CameraRotation;

        Vector3 focusedLocation;
        if (ComputeFocusLocation(out focusedLocation))
        {
            Vector3 newPosition = FollowPoint.ComputeNewPosition(ComputeCameraLocation(focusedLocation), Time.deltaTime);
            FollowPoint.UpdateCurrentPosition(newPosition);
            transform.position = newPosition;
        }
    }

    public override void ApplyDirectingAnimationCamera(Transform animationTransform)
    {
        transform.rotation = animationTransform.rotation;
        transform.position = animationTransform.position;
    }

    /// <summary>
    /// Adds to the position set for this frame.
    /// </summary>
    public override void ApplyShakingAnimationCamera(Transform shakingTransform)
    {
        transform.position += shakingTransform.localPosition;
    }

    /// <summary>
    /// The next logical move lands on the troop at once instead of travelling there.
    /// </summary>
    public override void SetFocusToTroop()
    {
        Vector3 focusedLocation;
        if (ComputeFocusLocation(out focusedLocation))
        {
            FollowPoint.UpdateCurrentPosition(ComputeCameraLocation(focusedLocation));
        }
    }
}
