using UnityEngine;

/// <summary>
/// Animation prefab data: one clip played by whoever looks the prefab up (e.g. a camera shake).
/// </summary>
public class AnimationClipObject : MonoBehaviour
{
    public AnimationClip AnimationClip;

    void Awake()
    {
        // Data only; nothing to do each frame.
        enabled = false;
    }
}
