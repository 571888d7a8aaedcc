/*
 * Places the camera at a set distance behind a focus object, along a configured viewing direction.
 * Start reads the rotation, direction, distance and orthographic size from a StageCameraSetting
 * prefab and positions the camera once. After that, each logical update snaps the camera to the
 * computed spot, but only while a player with a fixed id exists. The FollowDestination helper can
 * ease the camera toward that spot instead; SetFocusToTroop resets where that easing starts from.
 */
using UnityEngine;

public class SkillViewerCamera : SceneCamera
{
    [SerializeField]
    float CameraMinOthographicSize = 270f;		// 이 화면 크기에 토르/두 캐릭터가 들어가면 최대 Size까지 Orthographic size가 줄어든다.
    [SerializeField]
    float CameraMaxOthographicSize = 270f;

    public float CameraEventStopInterval = 1f;

    // 카메라의 y축 회전값
    Quaternion CameraRotation = Quaternion.identity;
    // 카메라가 바라보는 방향의 단위 벡터
    Vector3 CameraDirection = Vector3.forward;
    // 카메라와 포커스 설정된 object 간의 거리
    float CameraToFocusDistance = 2000f;

    // 포커스(토르의 위치)
    public GameObject FocusedGameObject = null;
    /// <summary>
    /// Smooths the camera's movement toward a target position; its speed parameters are set at the
    /// end of Start.
    /// </summary>
    FollowDestination FollowPoint = new FollowDestination();
    public bool UpdateCameraLocationIsUsed = true;		// 카메라 자동 위치 업데이트 유무(false면 카메라 위치는 고정)

    // 현재까지 최고 기록 스테이지
    public int GameLevel = 0;

    const float NoMoveDistance = 40f;
    const float CameraMinSpeed = 100f;
    const float SpeedRatioToDistance = 4f;

    void Start()
    {
        // 카메라의 회전 초기화하고 회전값, 카메라 방향 initial
        PrefabFactory factory = PrefabFactory.GetFactory();

        // If the factory, the prefab or its component is missing, the serialized defaults and the
        // current transform stay unchanged, but the follow speeds are still set.
        if (factory != null)
        {
            GameObject stageCameraSettingObject = factory.FindPrefab("StageCameraSetting");

            if (stageCameraSettingObject != null)
            {
                StageCameraSetting stageCameraSetting = stageCameraSettingObject.GetComponent<StageCameraSetting>();

                if (stageCameraSetting != null)
                {
                    CameraMinOthographicSize = stageCameraSetting.StageCameraOthographicSize;
                    CameraMaxOthographicSize = stageCameraSetting.StageCameraOthographicSize;
                    CameraRotation = Quaternion.Euler(stageCameraSetting.CameraEulerAngle);
                    // Rotating the forward vector gives the camera's viewing axis, so placing the
                    // camera back along this axis keeps the focus at the centre of the view.
                    CameraDirection = CameraRotation * Vector3.forward;
                    CameraToFocusDistance = stageCameraSetting.CameraToFocusDistance;

                    transform.rotation = CameraRotation;

                    Vector3 focusedLocation;
                    // ComputeFocusLocation always returns true; with no focus object it reports
                    // the world origin.
                    if (ComputeFocusLocation(out focusedLocation))
                    {
                        Vector3 cameraLocation = ComputeCameraLocation(focusedLocation);

                        transform.position = cameraLocation;
                    }
                }
            }
        }

        FollowPoint.CameraMinSpeed = CameraMinSpeed;
        FollowPoint.SpeedRatioToDistance = SpeedRatioToDistance;
    }

    public void OnSetScroll()
    {
        SetFocusToTroop();
    }

    // focusedLocation의 포커스 위치를 리턴하는 함수
    public bool ComputeFocusLocation(out Vector3 focusedLoation)
    {
        focusedLoation = Vector3.zero;

        if (FocusedGameObject != null)
        {
            focusedLoation = FocusedGameObject.transform.position;
        }

        return true;
    }

    // ComputeFocusLoation에서 설정된 포커스 위치 이용 카메라 위치 재설정 함수
    public Vector3 ComputeCameraLocation(Vector3 focusedLocation)
    {
        // The focus height is forced to 120 whatever the object's y is. For example, focus
        // (500,0,300), direction (0,-0.707,0.707) and distance 2000 place the camera at
        // (500,1534,-1114).
        focusedLocation.y = 120f;

        // 토르 위치+카메라의 반대 방향*카메라와 포커스간 거리
        Vector3 cameraLocation = focusedLocation + -CameraDirection * CameraToFocusDistance;

        return cameraLocation;
    }

    void UpdateAsTroopFollowingCamera()
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        // The player is only checked for existence; the position itself comes from
        // FocusedGameObject.
        Player player = playerManager.FindPlayer(100000000000ul);

        Vector3 focusedLocation;
        if (player != null && ComputeFocusLocation(out focusedLocation))
        {
            Vector3 cameraLocation = ComputeCameraLocation(focusedLocation);

            // Moves part of the way toward the target this frame, then stores the result so the
            // next frame continues from there.
            Vector3 newPosition = FollowPoint.ComputeNewPosition(cameraLocation, Time.deltaTime);
            FollowPoint.UpdateCurrentPosition(newPosition);
            transform.position = newPosition;
        }
    }

    void UpdateAsTroopFixedCamera()
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player player = playerManager.FindPlayer(100000000000ul);

        Vector3 focusedLocation;
        if (player != null && ComputeFocusLocation(out focusedLocation))
        {
            Vector3 cameraLocation = ComputeCameraLocation(focusedLocation);
            transform.position = cameraLocation;
        }
    }

    public override void UpdateLogicalMoving()
    {
        // Uses the snapping variant, so the camera jumps straight to the target with no easing.
        UpdateAsTroopFixedCamera();
    }

    public override void ApplyDirectingAnimationCamera(Transform animationTransform)
    {
        // Copies the whole animated transform, replacing the computed placement until the next
        // update recomputes it.
        transform.rotation = animationTransform.rotation;
        transform.position = animationTransform.position;
        transform.localScale = animationTransform.localScale;
    }

    public override void ApplyShakingAnimationCamera(Transform shakingTransform)
    {
        // The shake offset is added rather than assigned, so offsets pile up unless the position
        // is recomputed between calls.
        transform.position += shakingTransform.localPosition;
    }

    public override void SetFocusToTroop()
    {
        Vector3 focusedLocation;

        if (ComputeFocusLocation(out focusedLocation))
        {
            Vector3 newCameraLocation = ComputeCameraLocation(focusedLocation);
            // Only resets where the follow smoothing starts; the transform itself does not move
            // here.
            FollowPoint.UpdateCurrentPosition(newCameraLocation);
        }
    }
}
