using UnityEngine;

/// <summary>
/// Plays the looping background music on one AudioSource that lives across scenes, and fades its
/// volume in or out over time. The source's volume is the fade volume times the volume factor.
/// </summary>
public class BackMusicManager : MonoBehaviour
{
    enum PLAY_STATE
    {
        PLAY_STATE_NORMAL,
        PLAY_STATE_FADE_IN,
        PLAY_STATE_FADE_OUT,
    }

    private static BackMusicManager BackMusicManagerInstance = null;

    AudioSource MusicSource;
    PLAY_STATE PlayState = PLAY_STATE.PLAY_STATE_NORMAL;

    float Volume = 1.0f;
    float VolumeFactor = 1.0f;

    float FadeTime;
    float FadeElapsedTime;
    float FadeFromVolume;
    float FadeToVolume;

    /// <summary>
    /// The first call makes the music object and hands it to AttackOnRootSingletone.
    /// </summary>
    public static BackMusicManager GetBackMusicManager()
    {
        if (BackMusicManagerInstance == null)
        {
            GameObject backMusicObject = new GameObject("BackMusicManager");
            BackMusicManagerInstance = backMusicObject.AddComponent<BackMusicManager>();
            BackMusicManagerInstance.MusicSource = backMusicObject.AddComponent<AudioSource>();
            BackMusicManagerInstance.MusicSource.playOnAwake = false;
            BackMusicManagerInstance.MusicSource.loop = true;

            AttackOnRootSingletone.AttachSingletoneObject(backMusicObject);
        }
        return BackMusicManagerInstance;
    }

    public void SetBackMusicAudioClip(AudioClip audioClip)
    {
        MusicSource.clip = audioClip;
    }

    public void SetVolume(float volume)
    {
        Volume = volume;
        ApplyVolume();
    }

    public void SetVolumeFactor(float volumeFactor)
    {
        VolumeFactor = volumeFactor;
        ApplyVolume();
    }

    /// <summary>
    /// Raises the volume to full over fadeInTime, starting no lower than minVolume.
    /// </summary>
    public void SetPlayStateFadeIn(float fadeInTime, float minVolume)
    {
        StartFade(PLAY_STATE.PLAY_STATE_FADE_IN, fadeInTime, Mathf.Max(Volume, minVolume), 1.0f);
    }

    /// <summary>
    /// Lowers the volume from where it is to minVolume over fadeOutTime; the music keeps playing.
    /// </summary>
    public void SetPlayStateFadeOut(float fadeOutTime, float minVolume)
    {
        StartFade(PLAY_STATE.PLAY_STATE_FADE_OUT, fadeOutTime, Volume, minVolume);
    }

    /// <summary>
    /// Starts the clip from its beginning, looping.
    /// </summary>
    public void PlayAudio()
    {
        MusicSource.loop = true;
        ApplyVolume();
        MusicSource.Play();
    }

    void StartFade(PLAY_STATE fadeState, float fadeTime, float fromVolume, float toVolume)
    {
        PlayState = fadeState;
        FadeTime = fadeTime;
        FadeElapsedTime = 0.0f;
        FadeFromVolume = fromVolume;
        FadeToVolume = toVolume;
        SetVolume(fromVolume);
    }

    void Update()
    {
        if (PlayState == PLAY_STATE.PLAY_STATE_NORMAL)
        {
            return;
        }

        // Unscaled, so pausing the game does not hold the fade.
        FadeElapsedTime += Time.unscaledDeltaTime;
        if (FadeTime <= 0.0f || FadeElapsedTime >= FadeTime)
        {
            SetVolume(FadeToVolume);
            PlayState = PLAY_STATE.PLAY_STATE_NORMAL;
            return;
        }

        SetVolume(Mathf.Lerp(FadeFromVolume, FadeToVolume, FadeElapsedTime / FadeTime));
    }

    void ApplyVolume()
    {
        MusicSource.volume = Volume * VolumeFactor;
    }
}
