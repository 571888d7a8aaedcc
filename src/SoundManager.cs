/*
 * Plays audio clips through a fixed pool of AudioSource child objects, created together with the
 * prefab-based manager instance. Each category method multiplies the volume by an inspector
 * setting and then calls PlaySound. PlaySound takes the first idle pool entry, reserves it for the
 * clip's full length and plays the clip with PlayOneShot. Update counts those reservations down in
 * unscaled time. When every entry is busy, the sound is dropped.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour
{
    [System.Serializable]
    public class AudioSourceObject
    {
        public GameObject AudioSourceNode;
        public AudioSource AudioSourceComponent;
        public AudioClip AudioClipObject;
        /// <summary>
        /// Seconds the entry stays reserved; while this is above zero, AllocAudioSource skips the
        /// entry even if the source has stopped.
        /// </summary>
        public float RemainedPlayingTime;
        /// <summary>
        /// A non-null Owner keeps this entry from being handed out by AllocAudioSource.
        /// </summary>
        public GameObject Owner;

        /// <summary>
        /// Clears any loop, volume or clip left over from a manual play, so a reused entry starts
        /// from a known state.
        /// </summary>
        public void InitAudioSourceComponent()
        {
            if (AudioSourceComponent == null)
            {
                return;
            }

            AudioSourceComponent.loop = false;
            AudioSourceComponent.volume = 1.0f;
            AudioSourceComponent.clip = null;
            AudioSourceComponent.playOnAwake = false;
        }
    }

    // 동시에 몇 개의 소리를 내는 제약인가? Sound를 관리하는 Component를 이만큼 생성할 것.
    public const int MAX_AUDIO_SOURCE_COUNT = 200;

    /// <summary>
    /// Created on first request by GetSoundManager and reused afterward.
    /// </summary>
    private static SoundManager SoundManagerInstance = null;

    // Skill이 원인인 Sound의 Volume을 조절함
    public float SkillVolumeBasic = 1.0f;
    public float SkillVolumeMain = 1.0f;
    public float SkillVolumeUltra = 1.0f;
    public float SkillVolumeSocket = 1.0f;
    public float SkillVolumeDynamicAttached = 1.0f;

    // None Skill Sound는 스킬과 관련되지 않은 모든 Sound
    // (물론 혹시 나중에 공격과 전혀 관련되지 않은 스킬도 생길 수 있으나 더 이상 신경쓰지 않기로 한다.)
    public float NoneSkillVolume = 1.0f;

    // Damage의 원인이 Skill이 아닌 Effect임.
    public float DamageVolumeBasic = 1.0f;
    public float DamageVolumeMain = 1.0f;
    public float DamageVolumeUltra = 1.0f;
    public float DamageVolumeSocket = 1.0f;
    public float DamageVolumeDynamicAttached = 1.0f;

    // Ui Sound는 Scene을 이동할 때도 끊기지 않음.
    public float UiVolume = 1.0f;

    // 블록 소리
    public float PuzzleBlockVolume = 1.0f;

    // Back Ground Music은 현재 예외로 둠...
    // Test 영향
    public float BackMusicVolume = 1.0f;

    List<AudioSourceObject> AudioSourceList = new List<AudioSourceObject>();

    // 본 스킬에 사용된 Sound 재생. SkillAttachedType에 따라 Volume이 변화한다.
    public void PlaySkillSound(AudioClip audioClip, SKILL_ATTACHED_TYPE skillAttachedType, float volume)
    {
        if(audioClip == null)
        {
            return;
        }

        // Attached types that no case handles keep a multiplier of 1.
        float multiplyFactor = 1.0f;

        // skillAttachedType에 따라 설정된 배율 호출
        switch (skillAttachedType)
        {
        case SKILL_ATTACHED_TYPE.SKILL_ATTACHED_BASIC:
            multiplyFactor = SkillVolumeBasic;
            break;
        case SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN:
            multiplyFactor = SkillVolumeMain;
            break;
        case SKILL_ATTACHED_TYPE.SKILL_ATTACHED_ULTRA:
            multiplyFactor = SkillVolumeUltra;
            break;
        case SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET:
            multiplyFactor = SkillVolumeSocket;
            break;
        // The BACKGROUND attached type uses the DynamicAttached multiplier.
        case SKILL_ATTACHED_TYPE.SKILL_ATTACHED_BACKGROUND:
            multiplyFactor = SkillVolumeDynamicAttached;
            break;
        }
        PlaySound(audioClip, multiplyFactor * volume);
    }

    public void PlayNoneSkillSound(AudioClip audioClip, float volume)
    {
        // A null clip is handled inside PlaySound.
        PlaySound(audioClip, NoneSkillVolume * volume);
    }
    
    public void PlayPuzzleBlockSound(SoundClipObject soundClipObject)
    {
        PlaySoundClipObject(soundClipObject, PuzzleBlockVolume);
    }

    void PlaySoundClipObject(SoundClipObject soundClipObject, float multiplyFactor)
    {
        if (soundClipObject == null)
        {
            return;
        }

        if(soundClipObject.AudioClipObject == null)
        {
            return;
        }

        // The clip's own volume is multiplied by the category setting.
        PlaySound(soundClipObject.AudioClipObject, soundClipObject.Volume * multiplyFactor);
    }

    public void PlayDamageSound(AudioClip audioObject, SKILL_ATTACHED_TYPE skillAttachedType)
    {
        if(audioObject == null)
        {
            return;
        }

        float multiplyFactor = 1.0f;

        // 어디서 데미지를 입었는지에 따라 volume 변화.
        switch (skillAttachedType)
        {
        case SKILL_ATTACHED_TYPE.SKILL_ATTACHED_BASIC:
            multiplyFactor = DamageVolumeBasic;
            break;
        case SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN:
            multiplyFactor = DamageVolumeMain;
            break;
        case SKILL_ATTACHED_TYPE.SKILL_ATTACHED_ULTRA:
            multiplyFactor = DamageVolumeUltra;
            break;
        case SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET:
            multiplyFactor = DamageVolumeSocket;
            break;
        case SKILL_ATTACHED_TYPE.SKILL_ATTACHED_BACKGROUND:
            multiplyFactor = DamageVolumeDynamicAttached;
            break;
        }

        // Damage sounds take no caller volume. For example, with DamageVolumeMain at 0.5, a MAIN
        // hit plays at 0.5.
        PlaySound(audioObject, multiplyFactor);
    }

    public void PlayUiSound(AudioClip audioClip, float buttonVolume)
    {
        PlaySound(audioClip, UiVolume * buttonVolume);
    }

    public void PlaySound(AudioClip audioClip, float volume)
    {
        if(audioClip == null)
        {
            return;
        }

        // Returns null when all entries are busy; the sound is then silently skipped.
        AudioSourceObject audioSourceObject = AllocAudioSource();

        if(audioSourceObject == null)
        {
            return;
        }

        audioSourceObject.InitAudioSourceComponent();
        // A 1.5-second clip keeps this entry reserved for at least 1.5 unscaled seconds, even if
        // isPlaying turns false earlier.
        audioSourceObject.RemainedPlayingTime = audioClip.length;
        audioSourceObject.AudioClipObject = audioClip;
      
        // PlayOneShot scales the source's volume, which InitAudioSourceComponent has just set to
        // 1, so the volume passed in is the effective level.
        audioSourceObject.AudioSourceComponent.PlayOneShot(audioClip, volume);
    }

    /// <summary>
    /// Performs no null checks. Unlike PlaySound, it assigns the clip and volume to the source
    /// itself, so the loop flag takes effect and Play can be used.
    /// </summary>
    public void PlaySoundManualy(AudioSourceObject audioSourceObject, AudioClip audioClip, float volume, bool loop)
    {
        audioSourceObject.InitAudioSourceComponent();
        audioSourceObject.RemainedPlayingTime = audioClip.length;
        audioSourceObject.AudioClipObject = audioClip;
        audioSourceObject.AudioSourceComponent.loop = loop;
        audioSourceObject.AudioSourceComponent.volume = volume;
        audioSourceObject.AudioSourceComponent.clip = audioClip;
        audioSourceObject.AudioSourceComponent.playOnAwake = false;
        audioSourceObject.AudioSourceComponent.Play();
    }

    public static void StaticPlaySound(AudioClip audioClip, float volume)
    {
        if(audioClip == null)
        {
            return;
        }

        SoundManager soundManager = GetSoundManager();

        if(soundManager == null)
        {
            return;
        }

        soundManager.PlaySound(audioClip, volume);
    }

    public static SoundManager GetSoundManager()
    {
        if (SoundManagerInstance == null)
        {
            var manualFactory = ManualFactory.GetFactory();
            
            // The prefab is instantiated once, filled with 200 sources, and then handed to the
            // singleton helper.
            GameObject soundNode = manualFactory.CreatePrefab("SoundManager");
            SoundManagerInstance = soundNode.GetComponent<SoundManager>();

            SoundManagerInstance.CreateMaxAudioSource(MAX_AUDIO_SOURCE_COUNT);

            // 파괴되지 않도록 Singleton 처리
            AttackOnRootSingletone.AttachSingletoneObject(soundNode);
        }

        return SoundManagerInstance;
    }

    void Update()
    {
        foreach (AudioSourceObject audioSourceObject in AudioSourceList)
        {
            // 정지한 이후 Sound가 pop되는 것을 방지하기 위해, Play를 실시간 시간으로 하지 않고, audioclip의 길이를 보고 유지해주는 시간을 설정한다.
            audioSourceObject.RemainedPlayingTime -= Time.unscaledDeltaTime;

            if (audioSourceObject.RemainedPlayingTime < 0.0f)
            {
                // Clamped at zero so the value never drifts further negative while the entry sits
                // idle.
                audioSourceObject.RemainedPlayingTime = 0.0f;
            }
        }
    }

    AudioSourceObject CreateAudioSource()
    {
        int childCount = transform.childCount;
        // The name comes from the current child count; with 5 children the new source is named
        // "AudioSource5".
        GameObject audioGameObject = new GameObject("AudioSource" + childCount);

        audioGameObject.transform.parent = transform;

        AudioSource audioSourceComponent = audioGameObject.AddComponent<AudioSource>();

        AudioSourceObject audioSourceObject = new AudioSourceObject();
        audioSourceObject.AudioSourceNode = audioGameObject;
        audioSourceObject.AudioSourceComponent = audioSourceComponent;
        audioSourceObject.AudioClipObject = null;
        audioSourceObject.RemainedPlayingTime = 0.0f;
        audioSourceObject.Owner = null;

        audioSourceObject.InitAudioSourceComponent();

        return audioSourceObject;
    }

    public void CreateMaxAudioSource(int maxAudioSourceCount)
    {
        for(int i = 0 ; i < maxAudioSourceCount ; i++)
        {
            var audioSourceObject = CreateAudioSource();

            AudioSourceList.Add(audioSourceObject);
        }
    }

    public AudioSourceObject AllocAudioSource()
    {
        foreach (AudioSourceObject audioSource in AudioSourceList)
        {
            // An entry is free only when all three conditions hold: not playing, no reserved time
            // left, and no owner.
            if (audioSource.AudioSourceComponent.isPlaying != true && audioSource.RemainedPlayingTime <= 0.0f && audioSource.Owner == null)
            {
                return audioSource;
            }
        }

        return null;
    }

    public AudioSourceObject AllocAudioSourceManualy()
    {
        AudioSourceObject audioSourceObject = AllocAudioSource();
        if (audioSourceObject == null)
        {
            // The extra source is parented under the manager but not added to AudioSourceList, so
            // Update never counts it down and AllocAudioSource never returns it.
            audioSourceObject = CreateAudioSource();
        }

        return audioSourceObject;
    }
}
