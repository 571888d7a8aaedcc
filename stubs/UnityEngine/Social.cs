// Stand-in for Unity's Social API (Social, UnityEngine.SocialPlatforms.IUserProfile and ILocalUser), written for this project: one local user, not signed in; the achievements screen is only logged.
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    /// <summary>The platform's social services: the local user and the achievements screen.</summary>
    public static class Social
    {
        private class LocalUser : ILocalUser
        {
            public string userName { get; set; }
            public bool authenticated { get; set; }
        }

        private static readonly LocalUser user = new LocalUser { userName = "", authenticated = false };

        public static ILocalUser localUser
        {
            get { return user; }
        }

        public static void ShowAchievementsUI()
        {
            Debug.Log("Social.ShowAchievementsUI");
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>A user of the social platform.</summary>
    public interface IUserProfile
    {
        string userName { get; }
    }

    /// <summary>The user signed in on this device.</summary>
    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
    }
}
