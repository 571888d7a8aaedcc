using UnityEngine;

/// <summary>
/// Background music data on a prefab: the clip, how it fades in, and its volume factor.
/// </summary>
public class BackMusicObject : MonoBehaviour
{
    public AudioClip AudioClipObject;
    public float FadeInTime = 1.0f;
    public float FadeMinVolume = 0.0f;
    public float VolumeFactor = 1.0f;

    void Awake()
    {
        // Data only; nothing to do each frame.
        enabled = false;
    }
}
