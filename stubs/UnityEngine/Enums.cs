// Stand-in for Unity's plain enums and constant sets, written for this project (Unity's member values).
namespace UnityEngine
{
    /// <summary>The language of the device.</summary>
    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Hungarian = 18,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
    }

    /// <summary>What an animation does when it reaches its end.</summary>
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }

    /// <summary>Which other animations Animation.Play stops.</summary>
    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4,
    }

    /// <summary>The stage of a touch.</summary>
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Ended = 3,
        Canceled = 4,
    }

    /// <summary>The layout of the on-screen keyboard.</summary>
    public enum TouchScreenKeyboardType
    {
        Default = 0,
        NumberPad = 4,
        EmailAddress = 7,
    }

    /// <summary>Whether SendMessage complains when no component has the method.</summary>
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }

    /// <summary>Values for Screen.sleepTimeout.</summary>
    public sealed class SleepTimeout
    {
        /// <summary>The screen never dims.</summary>
        public const int NeverSleep = -1;

        /// <summary>The device's own setting.</summary>
        public const int SystemSetting = -2;
    }
}
