using UnityEngine;

/// <summary>
/// A sound set in the inspector: the clip and the volume it plays at.
/// </summary>
[System.Serializable]
public class SoundClipObject
{
    public AudioClip AudioClipObject;
    public float Volume = 1.0f;
}
