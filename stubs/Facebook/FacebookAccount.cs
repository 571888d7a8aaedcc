// Stand-in data for the Facebook SDK, written for this project: the local account that logs in and the accounts of its friends.
using System.Collections.Generic;

namespace Facebook.Unity
{
    /// <summary>A Facebook account known to the stand-in SDK.</summary>
    public class FacebookAccount
    {
        public string Id;

        public string Name;

        public bool HasPicture;

        /// <summary>Ids of this account's friends.</summary>
        public List<string> FriendIds = new List<string>();

        /// <summary>Every account the stand-in knows; the first is the one that logs in.</summary>
        public static readonly List<FacebookAccount> Accounts = new List<FacebookAccount>
        {
            new FacebookAccount { Id = "100000000000001", Name = "Local Player", HasPicture = true, FriendIds = { "100000000000002", "100000000000003" } },
            new FacebookAccount { Id = "100000000000002", Name = "Local Friend 1", HasPicture = true, FriendIds = { "100000000000001" } },
            new FacebookAccount { Id = "100000000000003", Name = "Local Friend 2", HasPicture = false, FriendIds = { "100000000000001" } },
        };

        /// <summary>The account that logs in ("me").</summary>
        public static FacebookAccount Local
        {
            get { return Accounts[0]; }
        }

        public static FacebookAccount Find(string id)
        {
            return Accounts.Find(account => account.Id == id);
        }

        public List<FacebookAccount> Friends()
        {
            List<FacebookAccount> friends = new List<FacebookAccount>();
            foreach (string friendId in FriendIds)
            {
                FacebookAccount friend = Find(friendId);
                if (friend != null)
                    friends.Add(friend);
            }
            return friends;
        }

        /// <summary>The requested fields ("id,name"; both when none is named) of this account.</summary>
        internal Dictionary<string, object> Fields(string fields)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            List<string> wanted = new List<string>(string.IsNullOrEmpty(fields) ? new[] { "id", "name" } : fields.Split(','));
            if (wanted.Contains("id"))
                result["id"] = Id;
            if (wanted.Contains("name"))
                result["name"] = Name;
            return result;
        }
    }
}
