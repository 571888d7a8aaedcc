// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener), written for this project: no sound is played; a source counts as playing for its clip's length.
namespace UnityEngine
{
    /// <summary>A sound asset: its length in seconds (data field).</summary>
    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>
    /// Plays clips in silence. isPlaying is true from Play until the clip's length has passed in
    /// unscaled time (for ever while looping), and while a one-shot clip's length has not passed.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public bool loop;

        public bool playOnAwake = true;

        public float volume = 1f;

        [System.NonSerialized]
        private bool playing;

        [System.NonSerialized]
        private float playEnd;

        [System.NonSerialized]
        private float oneShotEnd;

        public bool isPlaying
        {
            get
            {
                if (playing && (loop || Time.unscaledTime < playEnd))
                    return true;
                return Time.unscaledTime < oneShotEnd;
            }
        }

        public void Play()
        {
            playing = clip != null;
            playEnd = Time.unscaledTime + (clip != null ? clip.length : 0f);
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
                return;
            oneShotEnd = Mathf.Max(oneShotEnd, Time.unscaledTime + clip.length);
        }
    }

    /// <summary>The listener; volume is the master volume (0..1).</summary>
    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }
}
