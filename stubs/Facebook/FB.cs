// Stand-in for the Facebook SDK's FB entry points, written for this project: no network; one local account answers the game's requests at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>The HTTP method of a Graph API request.</summary>
    public enum HttpMethod
    {
        GET,
    }

    /// <summary>
    /// The SDK's static API. Init, log-in, Graph API requests and feed shares complete at once and call
    /// back before returning; the answers come from FacebookAccount.
    /// </summary>
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get; private set; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
                onInitComplete();
        }

        /// <summary>Logs the local account in; the permissions are all granted.</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            IsLoggedIn = true;
            if (callback != null)
                callback(new Result(new Dictionary<string, object>()));
        }

        /// <summary>
        /// Answers "me" and "{id}" (fields id, name), "{id}/friends" (data: the friends' id and name)
        /// and "{id}/picture" (redirect=false: is_silhouette; otherwise the picture as Texture) for
        /// the local account and its friends; anything else answers an Error.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Result result = Answer(query);
            if (callback != null)
                callback(result);
        }

        /// <summary>Posts to the feed; the post always succeeds.</summary>
        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            if (callback != null)
                callback(new Result(new Dictionary<string, object>()));
        }

        private static Result Answer(string query)
        {
            string path = query;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            int questionMark = query.IndexOf('?');
            if (questionMark >= 0)
            {
                path = query.Substring(0, questionMark);
                foreach (string pair in query.Substring(questionMark + 1).Split('&'))
                {
                    int equals = pair.IndexOf('=');
                    if (equals > 0)
                        parameters[Uri.UnescapeDataString(pair.Substring(0, equals))] = Uri.UnescapeDataString(pair.Substring(equals + 1));
                }
            }

            string[] parts = path.Trim('/').Split('/');
            FacebookAccount account = parts[0] == "me" ? FacebookAccount.Local : FacebookAccount.Find(parts[0]);
            if (account == null || parts.Length > 2)
                return new Result("Unsupported get request: " + query);

            string fields;
            parameters.TryGetValue("fields", out fields);
            if (parts.Length == 1)
                return new Result(account.Fields(fields));

            switch (parts[1])
            {
                case "friends":
                    List<object> data = new List<object>();
                    foreach (FacebookAccount friend in account.Friends())
                        data.Add(friend.Fields(fields));
                    Dictionary<string, object> friends = new Dictionary<string, object>();
                    friends["data"] = data;
                    return new Result(friends);

                case "picture":
                    string redirect;
                    if (parameters.TryGetValue("redirect", out redirect) && redirect == "false")
                    {
                        Dictionary<string, object> info = new Dictionary<string, object>();
                        info["is_silhouette"] = !account.HasPicture;
                        return new Result(info);
                    }
                    Result picture = new Result(new Dictionary<string, object>());
                    picture.Texture = new Texture();
                    picture.Texture.name = account.Id + "/picture";
                    return picture;

                default:
                    return new Result("Unsupported get request: " + query);
            }
        }
    }
}
