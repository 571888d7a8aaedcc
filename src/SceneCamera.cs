using UnityEngine;

/// <summary>
/// Base of the scene's main camera (StageCamera, SkillViewerCamera). CameraDirector moves it each
/// frame: by its own logic or by a directing animation, then by a shaking animation, and last clips
/// it to the focusing box set by the stage.
/// </summary>
public abstract class SceneCamera : MonoBehaviour
{
    /// <summary>
    /// World x range the camera's view is kept within; unset, it is unlimited.
    /// </summary>
    private float CameraFocusingBoxMin = float.MinValue;
    private float CameraFocusingBoxMax = float.MaxValue;

    /// <summary>
    /// The SceneCamera on the scene's registered "MainCamera", or null.
    /// </summary>
    public static SceneCamera GetSceneCamera()
    {
        return SceneSystem.GetSystemObject<SceneCamera>("MainCamera");
    }

    public abstract void SetFocusToTroop();

    public abstract void UpdateLogicalMoving();

    public abstract void ApplyDirectingAnimationCamera(Transform animationTransform);

    public abstract void ApplyShakingAnimationCamera(Transform shakingTransform);

    public void SetCameraFocusingBoxMin(float cameraFocusingBoxMin)
    {
        CameraFocusingBoxMin = cameraFocusingBoxMin;
    }

    public void SetCameraFocusingBoxMax(float cameraFocusingBoxMax)
    {
        CameraFocusingBoxMax = cameraFocusingBoxMax;
    }

    /// <summary>
    /// Moves the camera on x so an orthographic view stays inside the focusing box; a view wider
    /// than the box is centred on it. Example: box 0..1000 and a view 400 wide keep x in 200..800.
    /// </summary>
    public void ForceClipCameraLocation()
    {
        float viewHalfWidth = 0.0f;
        Camera cameraComponent = GetComponent<Camera>();
        if (cameraComponent != null && cameraComponent.orthographic)
        {
            viewHalfWidth = cameraComponent.orthographicSize * cameraComponent.aspect;
        }

        float minX = CameraFocusingBoxMin + viewHalfWidth;
        float maxX = CameraFocusingBoxMax - viewHalfWidth;

        Vector3 position = transform.position;
        if (maxX < minX)
        {
            position.x = (CameraFocusingBoxMin + CameraFocusingBoxMax) * 0.5f;
        }
        else
        {
            position.x = Mathf.Clamp(position.x, minX, maxX);
        }
        transform.position = position;
    }
}
