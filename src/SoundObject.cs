using UnityEngine;

/// <summary>
/// Sound prefab data: the clip that plays when the prefab's sound is triggered (e.g. a weapon's
/// damage sound).
/// </summary>
public class SoundObject : MonoBehaviour
{
    public AudioClip AudioClipObject;

    void Awake()
    {
        // Data only; nothing to do each frame.
        enabled = false;
    }
}
