/*
 * Drives the camera by manually advancing two independent animation states, a directing one and a
 * shaking one, on the object's Animation component. It moves each state forward by frame time and
 * samples the component whenever UpdateCameraDirector is called, so it never relies on automatic
 * playback. The play methods register the clip on the component if needed and wrap its state
 * together with an optional event object. Starting a new animation of the same kind destroys the
 * previous event object. Each update passes the animated child points to SceneCamera, falls back
 * to logical camera movement when no directing animation runs, and then clips the camera. Finished
 * animations are cleared, and their event objects destroyed, only after that.
 */
using UnityEngine;

/// <summary>
/// Manual Animation Controllerwith event.
/// </summary>
public class CameraDirector : MonoBehaviour
{
    /// <summary>
    /// A manul animation controller.
    /// </summary>
    private class ManualAnimation
    {
        /// <summary>
        /// Not set by CreateManualAnimation; the clip is identified through PlayingAnimationState
        /// instead.
        /// </summary>
        public string AnimationName;
        /// <summary>
        /// Destroyed when this animation ends or is replaced; may be null, as with the name-based
        /// shaking overload.
        /// </summary>
        public GameObject ControllingEventObject;
        /// <summary>
        /// State taken from the shared Animation component and driven by hand through
        /// normalizedTime and Sample.
        /// </summary>
        public AnimationState PlayingAnimationState;
        /// <summary>
        /// Seconds accumulated since creation; UpdateAnimation divides it by the clip length to get
        /// normalizedTime.
        /// </summary>
        public float PlayingTime;
        public Transform CameraPoint;
    }

    /// <summary>
    /// Null while no directing animation runs; during that time logical camera movement may take
    /// over.
    /// </summary>
    private ManualAnimation DirectingAnimation;
    /// <summary>
    /// Kept separate from DirectingAnimation so a shake can be layered on top of a directed shot or
    /// on logical movement.
    /// </summary>
    private ManualAnimation ShakingAnimation;

    private GameObject ControllingEvent;

    /// <summary>
    /// Shared by both animations; a single Sample call evaluates every enabled state on it.
    /// </summary>
    private Animation AnimationComponent;

    private Transform AnimationCameraPoint;
    private Transform ShakingCameraPoint;

    private bool UpdateLogicalMovingIsEnabled = true;

    void Awake()
    {
        AnimationComponent = GetComponent<Animation>();

        // Child points posed by the clips and read by SceneCamera after each sample; Find returns
        // null if a child is absent.
        AnimationCameraPoint = transform.Find("AnimationCameraPoint");
        ShakingCameraPoint = transform.Find("ShakingCameraPoint");
    }

    /// <summary>
    /// Update current animation.
    /// </summary>
    public void UpdateCameraDirector()
    {
        SceneCamera sceneCamera = SceneCamera.GetSceneCamera();
        if (sceneCamera == null) {
            return;
        }

        // These stay false when a slot is empty or its state is null, so that slot is not cleared
        // this frame.
        bool isEndDirectingAnimation = false;
        bool isEndShakingAnimation = false;

        if (DirectingAnimation != null)
        {
            UpdateAnimation(DirectingAnimation, out isEndDirectingAnimation);
            // Applied right after sampling, so the camera uses this frame's animated pose.
            sceneCamera.ApplyDirectingAnimationCamera(AnimationCameraPoint);
        }
        else if (UpdateLogicalMovingIsEnabled)
        {
            // Logical movement runs only when no directing animation owns the camera, and
            // SetUpdateLogicalMovingIsEnabled can suspend it as well.
            sceneCamera.UpdateLogicalMoving();
        }

        if (ShakingAnimation != null)
        {
            UpdateAnimation(ShakingAnimation, out isEndShakingAnimation);
            sceneCamera.ApplyShakingAnimationCamera(ShakingCameraPoint);
        }

        // Runs after both directing and shaking poses are applied, so it acts on the frame's final
        // camera location.
        sceneCamera.ForceClipCameraLocation();

        // Cleanup is deferred until after the camera is applied, so the last frame (normalizedTime
        // at or above 1) is still shown before the slot is cleared.
        if (isEndDirectingAnimation)
        {
            if (DirectingAnimation.ControllingEventObject != null)
            {
                Destroy(DirectingAnimation.ControllingEventObject);
            }

            DirectingAnimation = null;
        }

        if (isEndShakingAnimation)
        {
            if (ShakingAnimation.ControllingEventObject != null)
            {
                Destroy(ShakingAnimation.ControllingEventObject);
            }

            ShakingAnimation = null;
        }
    }

    /// <summary>
    /// Update manual-animation's state and tell is it end?
    /// </summary>
    /// <param name="manualAnimation">update it.</param>
    /// <param name="animationIsEnd">animation is end</param>
    private void UpdateAnimation(ManualAnimation manualAnimation, out bool animationIsEnd)
    {
        // Defaults to not ended; an animation with no state therefore keeps its slot until it is
        // replaced.
        animationIsEnd = false;

        if (manualAnimation.PlayingAnimationState == null)
        {
            return;
        }

        // update playing tim
        manualAnimation.PlayingTime += Time.deltaTime;
        // Example: a 2-second clip at PlayingTime 0.5 gives normalizedTime 0.25, and at 2.0 it
        // reaches 1. A zero-length clip is held at 0, so it never reports an end.
        if (manualAnimation.PlayingAnimationState.length != 0) {
            manualAnimation.PlayingAnimationState.normalizedTime = manualAnimation.PlayingTime / manualAnimation.PlayingAnimationState.length;
        } else {
            manualAnimation.PlayingAnimationState.normalizedTime = 0.0f;
        }

        // enable
        manualAnimation.PlayingAnimationState.enabled = true;
        // Full weight is set every frame so the sampled pose is not blended down with other
        // states.
        manualAnimation.PlayingAnimationState.weight = 1.0f;

        // update animation
        AnimationComponent.Sample();

        // Checked after sampling, so the final pose has been applied before the caller clears the
        // slot.
        if (1.0f <= manualAnimation.PlayingAnimationState.normalizedTime)
        {
            // end.
            animationIsEnd = true;
        }
    }

    /// <summary>
    /// Play animation with event.
    /// </summary>
    /// <param name="controllingEventObject">control event is done by this object.</param>
    /// <param name="animationCip">animation to play</param>
    public void PlayDirectingAnimation(GameObject controllingEventObject, AnimationClip animationCip)
    {
        // A running directing animation is replaced immediately: its event object is destroyed
        // without waiting for the clip to finish.
        if (DirectingAnimation != null)
        {
            Destroy(DirectingAnimation.ControllingEventObject);
            DirectingAnimation.ControllingEventObject = null;
        }

        DirectingAnimation = CreateManualAnimation(controllingEventObject, animationCip);
    }

    /// <summary>
    /// Play shaking animation.
    /// </summary>
    /// <param name="controllingEventObject">controll event by this object.</param>
    /// <param name="animationCip">animation clip</param>
    public void PlayShakingAnimation(GameObject controllingEventObject, AnimationClip animationCip)
    {
        // Replaces only the shaking slot; a directing animation keeps running.
        if (ShakingAnimation != null)
        {
            Destroy(ShakingAnimation.ControllingEventObject);
            ShakingAnimation.ControllingEventObject = null;
        }

        ShakingAnimation = CreateManualAnimation(controllingEventObject, animationCip);
    }

    /// <summary>
    /// Play shaking animation.
    /// </summary>
    /// <param name="animationClipName">animation clip name.</param>
    public void PlayShakingAnimation(string animationClipName)
    {
        // Resolves a named prefab carrying an AnimationClipObject; if any link is missing, the
        // call returns without playing.
        PrefabFactory factory = PrefabFactory.GetFactory();
        if (factory == null) {
            return;
        }

        GameObject effectObject = factory.FindPrefab(animationClipName);
        if (effectObject == null) {
            return;
        }

        AnimationClipObject animationClipObject = effectObject.GetComponent<AnimationClipObject>();
        if (animationClipObject == null) {
            return;
        }

        // No event object is passed, so nothing is destroyed when this shake ends.
        PlayShakingAnimation(null, animationClipObject.AnimationClip);
    }


    /// <summary>
    /// States are keyed by clip name. The clip is added under its own name on first use, so a later
    /// clip with the same name reuses the state registered first.
    /// </summary>
    private ManualAnimation CreateManualAnimation(GameObject controllingEventObject, AnimationClip animationCip)
    {
        var animation = GetComponent<Animation>();
        var state = animation[animationCip.name];
        if (state == null)
        {
            animation.AddClip(animationCip, animationCip.name);
            state = animation[animationCip.name];
        }

        ManualAnimation manualAnimation = new ManualAnimation();
        manualAnimation.ControllingEventObject = controllingEventObject;
        manualAnimation.PlayingAnimationState = state;
        // Starting from 0 means replaying the same clip restarts it from the beginning.
        manualAnimation.PlayingTime = 0.0f;

        return manualAnimation;
    }

    /// <summary>
    /// Set to sync-troop-position.
    /// </summary>
    private void SetCameraFocusToTroop()
    {
        SceneCamera sceneCamera = SceneCamera.GetSceneCamera();
        if (sceneCamera == null) {
            return;
        }
        sceneCamera.SetFocusToTroop();
    }

    /// <summary>
    /// Takes effect only while no directing animation is active.
    /// </summary>
    public void SetUpdateLogicalMovingIsEnabled(bool enableLogicalCamera)
    {
        UpdateLogicalMovingIsEnabled = enableLogicalCamera;
    }
}
