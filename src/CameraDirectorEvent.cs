/*
 * On Start, passes its own GameObject and its clip once to the CameraDirector system object, as a
 * directing or a shaking animation. Nothing happens if SceneSystem finds no such object.
 */
using UnityEngine;

public class CameraDirectorEvent : MonoBehaviour
{
    public enum CAMERA_ANIMATION_TYPE
    {
        DIRECTING_ANIMATION,
        SHAKING_ANIMATION
    };

    public AnimationClip EventAnimationClip;
    public CAMERA_ANIMATION_TYPE CameraAnimationType;


    void Start()
    {
        GameObject targetObject = SceneSystem.GetSystemObject("CameraDirector");
        if (targetObject != null)
        {
            CameraDirector cameraDirector = targetObject.GetComponent<CameraDirector>();
            if (CameraAnimationType == CAMERA_ANIMATION_TYPE.DIRECTING_ANIMATION)
            {
                cameraDirector.PlayDirectingAnimation(gameObject, EventAnimationClip);
            }

            else
            {
                cameraDirector.PlayShakingAnimation(gameObject, EventAnimationClip);
            }

        }
    }

   
}
