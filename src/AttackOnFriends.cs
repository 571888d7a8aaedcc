/*
 * Caches friend data for the local player and refreshes it by polling the game server and
 * Facebook. Each stream has its own timer, which must reach 300 unscaled seconds before a new
 * request is queued. The Polling methods reset their timer, attach requests to the HttpPacket the
 * caller passes in and return the resulting packet, or null while throttled. The reply callbacks
 * parse the JSON through ReceiveFriendsRepresent and replace or clear the cached lists. Profile
 * pictures are downloaded by a manager component on the same GameObject and stored by Facebook id
 * through AddFacebookPicture. RefreshFriends and RefreshFriendFacebookRequestTime push timers up
 * to the interval so the next poll sends at once.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;

public class AttackOnFriends : MonoBehaviour
{
    /// <summary>
    /// Number of friendship requests addressed to the local player. It is set by the friendship
    /// poll callback or recounted from the cached list by RefreshRequestedFriendsCountByOldList.
    /// </summary>
    private int RequestedFriendsCount;

    /// <summary>
    /// One friend or candidate as assembled by ReceiveFriendsRepresent. The snake-case fields are
    /// filled from server JSON of the same key names, except honor_received, which arrives as an
    /// integer.
    /// </summary>
    public class FriendInfo
    {
        public ulong user_id;
        public string user_name;
		public int user_level;
		public string facebook_id;
		public ulong honor_sent_time;
		public bool honor_received;
		public ulong login_time;

        public DbCharacterInfo represent_character = new DbCharacterInfo();
        /// <summary>
        /// Holds the Time.unscaledTime of the last visit request for this friend. The starting
        /// value of minus one year in seconds (-31536000) puts it far in the past for the
        /// elapsed-time check in PollingFriendVisitCharacters.
        /// </summary>
        public float FriendVisitRequestedTime = -60.0f * 60.0f * 24.0f * 365.0f;
        /// <summary>
        /// Filled by on_recv_users_user_visit and null until that reply arrives for this friend.
        /// </summary>
        public UserData friend_user_data;

        public FriendInfo()
        {
        }

        /// <summary>
        /// MemberwiseClone copies references as they are. The character, and the user data when
        /// present, are replaced by their own Duplicate results so the clone does not keep the
        /// original's objects.
        /// </summary>
        public FriendInfo Duplicate()
        {
            FriendInfo friendInfo = (FriendInfo)this.MemberwiseClone();
            friendInfo.represent_character = represent_character.Duplicate();
            if (this.friend_user_data != null)
            {
                friendInfo.friend_user_data = this.friend_user_data.Duplicate();
            }
            return friendInfo;
        }

		/// <summary>
		/// Resets the server-provided fields before parsing. user_level starts at 1, so a friend
		/// with no friends_users row keeps level 1. represent_character, the visit time and
		/// friend_user_data are left untouched.
		/// </summary>
		public void InitFriendInfo()
		{
			user_id = 0;
			user_name = string.Empty;
			user_level = 1;
			facebook_id = string.Empty;
			honor_sent_time = 0;
			honor_received = false;
			login_time = 0;
		}
    }

    /// <summary>
    /// Pairs one friendship request with a private copy of the other party's FriendInfo.
    /// </summary>
    public class FriendshipInfo
    {
        public FriendInfo Friend;
        public DbFriendshipRequest Friendship;

        public FriendshipInfo()
        {
        }
    }

    /// <summary>
    /// A Facebook friend as copied from FacebookFriendListDownloader.FacebookFriends, before any
    /// matching to game users.
    /// </summary>
    public class FacebookFriendInfo
    {
        public string FacebookId = string.Empty;
        public string FacebookName = string.Empty;

        public FacebookFriendInfo()
        {
        }

        public FacebookFriendInfo Duplicate()
        {
            FacebookFriendInfo friendInfo = (FacebookFriendInfo)this.MemberwiseClone();
            return friendInfo;
        }
    }

    /// <summary>
    /// Entry of FacebookPictures. AddFacebookPicture updates it in place when the same id is added
    /// again.
    /// </summary>
    public class FacebookPicture
    {
        public bool FacebookHasProfilePicture;
        public Texture FacebookTexture;
    }

    /// <summary>
    /// Starts all four timers at the interval so the first poll of each stream sends immediately
    /// instead of waiting 300 seconds.
    /// </summary>
    private AttackOnFriends()
    {
        FriendRequestTime = FriendRequestInterval;
        FriendshipRequestTime = FriendRequestInterval;
        FriendFacebookRequestTime = FriendRequestInterval;
        FriendRecommendedRequestTime = FriendRequestInterval;
    }

    private static AttackOnFriends AttackOnFriendsInstance;
    /// <summary>
    /// Static so the instance methods can reach the downloader added next to the singleton. It is
    /// assigned only when GetAttackOnFriends creates the GameObject.
    /// </summary>
    private static FacebookPictureDownloaderManager FacebookPictureDownloaderManager;
    private const float FriendRequestInterval = 300.0f;


    /// <summary>
    /// Lazily creates one GameObject carrying both this component and the picture downloader, then
    /// passes it to AttackOnRootSingletone.AttachSingletoneObject.
    /// </summary>
    public static AttackOnFriends GetAttackOnFriends()
    {
        if (AttackOnFriendsInstance == null)
        {
            GameObject gameObject = new GameObject("AttackOnFriends");
            AttackOnFriendsInstance = gameObject.AddComponent<AttackOnFriends>();
            FacebookPictureDownloaderManager = gameObject.AddComponent<FacebookPictureDownloaderManager>();
            AttackOnRootSingletone.AttachSingletoneObject(gameObject);
        }
        return AttackOnFriendsInstance;
    }

	public void LogInFacebook(HttpPacket httpPacket)
	{
		FacebookLogin.Login(httpPacket);
	}

	/// <summary>
	/// Game friends of the local player. post_friends_represent_get replaces or clears this list,
	/// and AddFriend extends it.
	/// </summary>
	private List<FriendInfo> FriendsInfos = new List<FriendInfo>();
	/// <summary>
	/// Candidates from /recommended_friends/get, replaced or cleared by
	/// on_recv_recommended_friends_get.
	/// </summary>
	private List<FriendInfo> RecommendedFriendsInfos = new List<FriendInfo>();
    /// <summary>
    /// Raw Facebook friend list from the last download, refilled by OnCompleteFacebookFriendList.
    /// </summary>
    private List<FacebookFriendInfo> FacebookFriendsInfosInFacebook = new List<FacebookFriendInfo>();

    private float FriendRequestTime;

	void Update()
	{
        // All four throttles advance together in unscaled time. Each is reset to 0 only by its own
        // Polling method.
        FriendRequestTime += Time.unscaledDeltaTime;
        FriendshipRequestTime += Time.unscaledDeltaTime;
        FriendFacebookRequestTime += Time.unscaledDeltaTime;
        FriendRecommendedRequestTime += Time.unscaledDeltaTime;
    }

    /// <summary>
    /// Facebook friends who are game users but not yet game friends, as returned by
    /// /facebook/friends/represent/get. Their ids also feed RequestFacebookPictures.
    /// </summary>
    private List<FriendInfo> FacebookFrinedsInfos = new List<FriendInfo>();
    private float FriendFacebookRequestTime;

    /// <summary>
    /// When logged in to Facebook, queues the friend list download, the server lookup of those ids
    /// and the picture download, in that order. RequestFacebookFriendsInfo reads the list the
    /// download fills, and RequestFacebookPictures reads FacebookFrinedsInfos. Without a Facebook
    /// login it falls back to the plain friend list and pictures.
    /// </summary>
    public HttpPacket PollingFacebookFriendsInfo(HttpPacket httpPacket)
    {
        if (FriendFacebookRequestTime < FriendRequestInterval)
        {
            // ポーリング結果の取得中
            return null;
        }

        // The timer is reset before sending, so the next attempt waits a full interval whatever
        // the outcome of this request.
        FriendFacebookRequestTime = 0.0f;
        if (FB.IsLoggedIn == true)
        {
            httpPacket.SendDelegatePacket(RequestFacebookFriendList);
            httpPacket.SendDelegatePacket(RequestFacebookFriendsInfo);
            httpPacket.SendDelegatePacket(RequestFacebookPictures);
        }
        else
        {
            httpPacket.SendDelegatePacket(RequestFriendsInfo);
            httpPacket.SendDelegatePacket(RequestFacebookPictures);
        }

        return httpPacket.GetLastChildPacket();
    }

    /// <summary>
    /// Sends only Facebook ids not already held by a known game friend. For example, ids A, B and C
    /// with one friend whose facebook_id is B send [A, C]. If every id belongs to a friend, an
    /// empty array is still sent. With no downloaded Facebook friends, nothing is sent.
    /// </summary>
    private void RequestFacebookFriendsInfo(HttpPacket httpPacket)
    {
        if (FacebookFriendsInfosInFacebook.Count == 0)
        {
            return;
        }

        JSONObject jsonResult = new JSONObject();
        jsonResult.AddField("user_id", GameInfo.GetMyUserId());

        JSONObject jsonFacebookIds = new JSONObject(JSONObject.Type.ARRAY);
        jsonResult.AddField("facebook_ids", jsonFacebookIds);
        for (int iLoop = 0; iLoop < FacebookFriendsInfosInFacebook.Count; ++iLoop)
        {
            if (FriendsInfos.Find(x => x.facebook_id == FacebookFriendsInfosInFacebook[iLoop].FacebookId) != null)
            {
                continue;
            }
            jsonFacebookIds.list.Add(JSONObject.StringObject(FacebookFriendsInfosInFacebook[iLoop].FacebookId));
        }
        httpPacket.SendJsonPacket("/facebook/friends/represent/get",
            jsonResult,
            this.on_recv_facebook_friends_represent_get,
            this.gameObject);
    }

    private void on_recv_facebook_friends_represent_get(HttpPacket httpPacket)
    {
        WWW www = httpPacket.Www;
        string szResult = www.text;
        JSONObject jsonResult = new JSONObject(szResult);

        List<FriendInfo> friends_infos = ReceiveFriendsRepresent(jsonResult);
        // A reply without friends_login_users makes ReceiveFriendsRepresent return null, which
        // clears the cached list instead of keeping stale entries.
        if (friends_infos == null)
        {
            FacebookFrinedsInfos.Clear();
        }
        else
        {
            FacebookFrinedsInfos = friends_infos;
        }
    }

    private float FriendshipRequestTime;
	private List<FriendshipInfo> FriendshipInfos = new List<FriendshipInfo>();

    /// <summary>
    /// Throttled like the other polls. The callback rebuilds FriendshipInfos and the requested
    /// count from the reply.
    /// </summary>
    public HttpPacket PollingFriendshipInfo(HttpPacket httpPacket)
    {
        if (FriendshipRequestTime < FriendRequestInterval)
        {
            // ポーリング結果の取得中
            return null;
        }

        FriendshipRequestTime = 0.0f;

        JSONObject jsonResult = new JSONObject();
        jsonResult.AddField("user_id", GameInfo.GetMyUserId());
        httpPacket.SendJsonPacket("/friendship_requests/represent/get",
            jsonResult,
            this.on_recv_friendship_requests_represent_get,
            this.gameObject);
        return httpPacket.GetLastChildPacket();
    }

    /// <summary>
    /// Joins each request to the other party's friend record. The Find skips the local user's own
    /// entry and matches either end of the request, so both sent and received requests are kept.
    /// Requests with no matching friend data are dropped. Only requests whose to_id is the local
    /// user count toward the requested total.
    /// </summary>
    private void on_recv_friendship_requests_represent_get(HttpPacket httpPacket)
    {
        WWW www = httpPacket.Www;
        string szResult = www.text;
        CDebug.Log("on_friendship_requests_represent_get:");
        
        JSONObject jsonResult = new JSONObject(szResult);

        JSONObject jsonFriendshipRequests = jsonResult.GetField("friendship_requests");
        JSONObject jsonFriendsData = jsonResult.GetField("friends_data");
        
        // The list is cleared before the null check. A reply missing either field therefore leaves
        // an empty list, while RequestedFriendsCount keeps its previous value.
        FriendshipInfos.Clear();
        if (jsonFriendsData == null || jsonFriendshipRequests == null)
        {
            return;
        }

        List<FriendInfo> friendsInfo = ReceiveFriendsRepresent(jsonFriendsData);
        List<DbFriendshipRequest> friendshipRequests = ReceiveFriendshipRequests(jsonFriendshipRequests);
        ulong myUserId = GameInfo.GetMyUserId();
        int receivedRequestedCount = 0;
        foreach (DbFriendshipRequest friendshipRequest in friendshipRequests)
        {
            FriendInfo friendInfo = friendsInfo.Find(x => (x.user_id != myUserId && (x.user_id == friendshipRequest.from_id || x.user_id == friendshipRequest.to_id)));
            if (friendInfo == null)
            {
                continue;
            }
            if (friendshipRequest.to_id == myUserId)
            {
                receivedRequestedCount += 1;
            }

            FriendshipInfo addInfo = new FriendshipInfo();
            // Each request gets its own copy, so two requests involving the same user do not share
            // one FriendInfo.
            addInfo.Friend = friendInfo.Duplicate();
            addInfo.Friendship = friendshipRequest;

            FriendshipInfos.Add(addInfo);
        }
        SetRequestedFriendsCount(receivedRequestedCount);
    }

    /// <summary>
    /// Recounts received requests from the cached FriendshipInfos without a server call, using the
    /// same to_id rule as the poll callback.
    /// </summary>
    public void RefreshRequestedFriendsCountByOldList()
    {
        ulong myUserId = GameInfo.GetMyUserId();
        int receivedRequestedCount = 0;
        foreach (FriendshipInfo friendshipInfo in FriendshipInfos)
        {
            if (friendshipInfo.Friendship.to_id == myUserId)
            {
                receivedRequestedCount += 1;
            }
        }
        SetRequestedFriendsCount(receivedRequestedCount);
    }

    /// <summary>
    /// Returns null when the input is not a JSON array. Each id missing from an element defaults to
    /// 0.
    /// </summary>
    public static List<DbFriendshipRequest> ReceiveFriendshipRequests(JSONObject jsonFriendshipRequests)
    {
        if (jsonFriendshipRequests.IsArray == false)
        {
            return null;
        }

        List<DbFriendshipRequest> friendshipRequests = new List<DbFriendshipRequest>();
        for (int index = 0; index < jsonFriendshipRequests.list.Count; ++index)
        {
            DbFriendshipRequest addInfo = new DbFriendshipRequest();

            jsonFriendshipRequests.list[index].GetField(ref addInfo.friendship_id, "friendship_id", (ulong)0);
            jsonFriendshipRequests.list[index].GetField(ref addInfo.from_id, "from_id", (ulong)0);
            jsonFriendshipRequests.list[index].GetField(ref addInfo.to_id, "to_id", (ulong)0);

            friendshipRequests.Add(addInfo);
        }
        return friendshipRequests;
    }

    private float FriendRecommendedRequestTime;
    /// <summary>
    /// Sends the player's current level along with the user id.
    /// </summary>
    public HttpPacket PollingRecommendedFriendsInfo(HttpPacket httpPacket)
    {
        if (FriendRecommendedRequestTime < FriendRequestInterval)
        {
            // ポーリング結果の取得中
            return null;
        }

        FriendRecommendedRequestTime = 0.0f;

        UserData myUserData = GameInfo.GetMyUserData();

        JSONObject jsonResult = new JSONObject();
        jsonResult.AddField("user_id", GameInfo.GetMyUserId());
        jsonResult.AddField("user_level", myUserData.DbUserInfo.user_level);
        httpPacket.SendJsonPacket("/recommended_friends/get",
            jsonResult,
            this.on_recv_recommended_friends_get);
        return httpPacket.GetLastChildPacket();
    }

    /// <summary>
    /// Same rule as the other list callbacks: a reply without friends_login_users clears
    /// RecommendedFriendsInfos.
    /// </summary>
    private void on_recv_recommended_friends_get(HttpPacket httpPacket)
    {
        WWW www = httpPacket.Www;
        string szResult = www.text;

        JSONObject jsonResult = new JSONObject(szResult);

        List<FriendInfo> recommendedInfoList = ReceiveFriendsRepresent(jsonResult);
        if (recommendedInfoList == null)
        {
            RecommendedFriendsInfos.Clear();
        }
        else
        {
            RecommendedFriendsInfos = recommendedInfoList;
        }
    }

    /// <summary>
    /// Throttled per friend through FriendVisitRequestedTime rather than by a shared timer. Returns
    /// null for a user id not in FriendsInfos, or while that friend's last request is under 300
    /// seconds old.
    /// </summary>
    public HttpPacket PollingFriendVisitCharacters(HttpPacket httpPacket, ulong friendUserId)
    {
        FriendInfo friend = FriendsInfos.Find(x => x.user_id == friendUserId);
        if (friend == null)
        {
            return null;
        }

        float pastTime = ClientTimer.GetPastTime(friend.FriendVisitRequestedTime);
        CDebug.Log(pastTime);
        if (pastTime < FriendRequestInterval)
        {
            // ポーリング結果の取得中
            return null;
        }

        // Stamped when the request is sent, not when the reply arrives. Repeated calls within the
        // interval are therefore refused even while a request is still in flight.
        friend.FriendVisitRequestedTime = Time.unscaledTime;

        JSONObject jsonResult = new JSONObject();
        jsonResult.AddField("user_id", friendUserId);
        jsonResult.AddField("visitor_id", GameInfo.GetMyUserId());
        // The request is sent from the root with the friend id as its parameter, so the reply can
        // be matched to the friend; the returned packet is this request.
        HttpPacket friendVisitCharactersPacket = HttpToGameServer.SendJsonPacketFromRoot("/users/user/visit",
            jsonResult,
            this.on_recv_users_user_visit,
            this.gameObject,
            friendUserId);
        return friendVisitCharactersPacket;
    }

    /// <summary>
    /// ParamObject holds the friend id boxed by PollingFriendVisitCharacters, and unboxing requires
    /// exactly a ulong. If the friend is no longer in FriendsInfos when the reply comes, the data
    /// is dropped.
    /// </summary>
    private void on_recv_users_user_visit(HttpPacket httpPacket)
    {
        WWW www = httpPacket.Www;
        string szResult = www.text;
        CDebug.Log("on_friendship_requests_represent_get:");

        JSONObject jsonResult = new JSONObject(szResult);
        ulong friendUserId = (ulong)httpPacket.ParamObject;
        FriendInfo friend = FriendsInfos.Find(x => x.user_id == friendUserId);
        if (friend == null)
        {
            return;
        }
        friend.friend_user_data = TroopBattleMatchingMenu.ReceiveVisitUserData(jsonResult);


        CDebug.Log("end: on_recv_characters_friend_visit_get");
    }

    /// <summary>
    /// Queues the friend list request and then the picture download, which collects its ids from
    /// FriendsInfos.
    /// </summary>
    public HttpPacket PollingFriendsInfo(HttpPacket httpPacket)
    {
        if (FriendRequestTime < FriendRequestInterval)
        {
            // ポーリング結果の取得中
            return null;
        }

        FriendRequestTime = 0.0f;
        httpPacket.SendDelegatePacket(RequestFriendsInfo);
        httpPacket.SendDelegatePacket(RequestFacebookPictures);
        return httpPacket.GetLastChildPacket();
    }

	private void RequestFriendsInfo(HttpPacket httpPacket)
    {
        UserData myUserData = GameInfo.GetMyUserData();

        JSONObject jsonResult = new JSONObject();
        jsonResult.AddField("user_id", myUserData.DbUserInfo.user_id);
        httpPacket.SendJsonPacket("/friends/represent/get",
            jsonResult,
            post_friends_represent_get,
            this.gameObject);
    }
    
    /// <summary>
    /// Static callback, so it reaches the cache through GetAttackOnFriends. A null result from
    /// ReceiveFriendsRepresent clears FriendsInfos in place instead of assigning a new list.
    /// </summary>
    private static void post_friends_represent_get(HttpPacket httpPacket)
    {
        WWW www = httpPacket.Www;
        AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
        if (attackOnFriends == null)
        {
            return;
        }

        string szResult = www.text;
        CDebug.Log("post_friends_represent_get:");
        
        // get_friends
        JSONObject jsonResult = new JSONObject(szResult);
        List<FriendInfo> friends_infos = ReceiveFriendsRepresent(jsonResult);

        if (friends_infos == null)
        {
            attackOnFriends.FriendsInfos.Clear();
        }
        else
        {
            attackOnFriends.FriendsInfos = friends_infos;
        }
    }

    /// <summary>
    /// Builds one FriendInfo per entry in friends_login_users, then enriches them from optional
    /// arrays keyed by user id. These are represent characters, Facebook ids, honor state from
    /// friends (keyed by friend_id), and login time plus level from friends_users. Rows with no
    /// matching login user are skipped, so friends_login_users alone decides who is listed. For
    /// example, a user 7 present only in friends_users is ignored. Returns null only when
    /// friends_login_users is absent. Each lookup is a linear search over the growing list.
    /// </summary>
    public static List<FriendInfo> ReceiveFriendsRepresent(JSONObject jsonResult)
    {
        JSONObject jsonLoginUsers = jsonResult.GetField("friends_login_users");
        if (jsonLoginUsers == null)
        {
            return null;
        }

        JSONObject jsonFriendsCharacters = jsonResult.GetField("friends_represent_characters");
        JSONObject jsonFriendsFacebooks = jsonResult.GetField("friends_facebooks");
        JSONObject jsonFriends = jsonResult.GetField("friends");
        JSONObject jsonFriendsUsers = jsonResult.GetField("friends_users");

		List<FriendInfo> friends_infos = new List<FriendInfo>();
		for (int i = 0; i < jsonLoginUsers.list.Count; ++i)
		{
            FriendInfo addInfo = new FriendInfo();
            addInfo.InitFriendInfo();

            jsonLoginUsers.list[i].GetField(ref addInfo.user_id, "user_id", (ulong)0);
            jsonLoginUsers.list[i].GetField(ref addInfo.user_name, "user_name", string.Empty);

			friends_infos.Add(addInfo);
		}

        if (jsonFriendsCharacters != null)
        {
            List<DbCharacterInfo> dbCharacterInfos = GameLogIn.ReceiveDbCharacterInfos(jsonFriendsCharacters);
            if (dbCharacterInfos != null)
            {
                for (int i = 0; i < dbCharacterInfos.Count; i += 1)
                {
                    ulong userId = dbCharacterInfos[i].user_id;
                    FriendInfo friendInfo = friends_infos.Find(x => x.user_id == userId);
                    if (friendInfo == null)
                    {
                        continue;
                    }
                    friendInfo.represent_character = dbCharacterInfos[i];
                }
            }
        }

        if (jsonFriendsFacebooks != null)
        {
            for (int i = 0; i < jsonFriendsFacebooks.list.Count; i += 1)
            {
                ulong user_id = 0;
                jsonFriendsFacebooks.list[i].GetField(ref user_id, "user_id", (ulong)0);
                int index = friends_infos.FindIndex(x => x.user_id == user_id);
                if (index == -1)
                {
                    continue;
                }
                FriendInfo friendInfo = friends_infos[index];
                jsonFriendsFacebooks.list[i].GetField(ref friendInfo.facebook_id, "facebook_id", string.Empty);
            }
        }

        if (jsonFriends != null)
        {
            for (int i = 0; i < jsonFriends.list.Count; i += 1)
            {
                ulong friend_id = 0;
                jsonFriends.list[i].GetField(ref friend_id, "friend_id", (ulong)0);
                int index = friends_infos.FindIndex(x => x.user_id == friend_id);
                if (index == -1)
                {
                    continue;
                }
                FriendInfo friendInfo = friends_infos[index];
                
                ulong honor_sent_time = 0;
                jsonFriends.list[i].GetField(ref honor_sent_time, "honor_sent_time", (ulong)0);
                friendInfo.honor_sent_time = honor_sent_time;

                int honor_received = 0;
                jsonFriends.list[i].GetField(ref honor_received, "honor_received", (int)0);
                // Only the integer 1 counts as received. 0, 2 or any other value gives false.
                friendInfo.honor_received = (honor_received == 1);
            }
        }

        if (jsonFriendsUsers != null)
        {
            for (int i = 0; i < jsonFriendsUsers.list.Count; i += 1)
            {
                ulong user_id = 0;
                jsonFriendsUsers.list[i].GetField(ref user_id, "user_id", (ulong)0);
                int index = friends_infos.FindIndex(x => x.user_id == user_id);
                if (index == -1)
                {
                    continue;
                }
                FriendInfo friendInfo = friends_infos[index];
                jsonFriendsUsers.list[i].GetField(ref friendInfo.login_time, "login_time", (ulong)0);
                jsonFriendsUsers.list[i].GetField(ref friendInfo.user_level, "user_level", (int)0);
            }
        }
        
        return friends_infos;
    }

    /// <summary>
    /// Returns the cached list itself. A successful refresh assigns a new list, so a reference held
    /// here stops seeing updates. A failed refresh clears this same list in place.
    /// </summary>
    public List<FriendInfo> GetFriendsInfos()
    {
        return FriendsInfos;
    }

    /// <summary>
    /// Skips a friend whose user_id is already listed, so this method never adds a duplicate id.
    /// </summary>
    public void AddFriend(FriendInfo friendInfo)
    {
        if (FriendsInfos.FindIndex(x => x.user_id == friendInfo.user_id) == -1)
        {
            FriendsInfos.Add(friendInfo);
        }
    }

	/// <summary>
	/// Posts each Facebook id as a {facebook_id} object under friends for the local user, with no
	/// reply handler. An empty list sends nothing.
	/// </summary>
	private void RegisterUnregisteredFacebookFriendsToServer(List<string> unregisteredFacebookFriends, HttpPacket httpPacket)
	{
		if (unregisteredFacebookFriends.Count == 0)
		{
			return;
		}
		
		List<JSONObject> jsonFriends = new List<JSONObject>();
		foreach (string facebookId in unregisteredFacebookFriends)
		{
			// フレンドのfacebook_idを登録するパケット
			JSONObject jsonFriend = new JSONObject();
			jsonFriend.AddField("facebook_id", facebookId);
			
			jsonFriends.Add(jsonFriend);
		}
		
        GameInfo gameInfo = GameInfo.GetGameInfo();
        
        JSONObject jsonResult = new JSONObject();
        jsonResult.AddField("user_id", GameInfo.GetMyUserId());
        jsonResult.AddField("friends", new JSONObject(jsonFriends.ToArray()));
        HttpPacket lastChildPacket = httpPacket.SendJsonPacket("/friends/register/by/facebook_id",
			jsonResult);
	}

	/// <summary>
	/// Does nothing until the Facebook SDK is initialized. Non-empty ids are gathered from
	/// FriendsInfos first. Ids from FacebookFrinedsInfos are added only if not already gathered,
	/// and the full set is then downloaded.
	/// </summary>
	public void RequestFacebookPictures(HttpPacket httpPacket)
	{
        if (FB.IsInitialized == false)
        {
            return;
        }

		List<string> facebookIds = new List<string>();
		foreach (FriendInfo friendInfo in FriendsInfos)
		{
			if (friendInfo.facebook_id != string.Empty)
			{
				facebookIds.Add(friendInfo.facebook_id);
			}
		}
        foreach (FriendInfo friendInfo in FacebookFrinedsInfos)
        {
            if (friendInfo.facebook_id != string.Empty &&
                facebookIds.FindIndex(x => x == friendInfo.facebook_id) == -1)
            {
                facebookIds.Add(friendInfo.facebook_id);
            }
        }
        DownloadFacebookPictures(facebookIds);
	}
	
    /// <summary>
    /// Uses the static downloader, which exists only after GetAttackOnFriends has created the
    /// singleton.
    /// </summary>
    public void DownloadFacebookPictures(List<string> facebookIds)
    {
        if (FB.IsInitialized == false)
        {
            return;
        }
        FacebookPictureDownloaderManager.DownloadPictures(facebookIds);
    }

	/// <summary>
	/// Returns null until AddFacebookPicture has stored an entry for this id.
	/// </summary>
	public FacebookPicture GetFacebookPicture(string facebookId)
	{
		if (FacebookPictures.ContainsKey(facebookId) == true)
		{
			return FacebookPictures[facebookId];
		}
		return null; // 初回ロード中
	}

	// AttackOnFriendsの内部変数
	private Dictionary<string, FacebookPicture> FacebookPictures = new Dictionary<string, FacebookPicture>();

    
    /// <summary>
    /// An existing entry is updated in place, so a FacebookPicture obtained earlier from
    /// GetFacebookPicture sees the new texture and flag.
    /// </summary>
    public void AddFacebookPicture(string facebookId, Texture texture, bool hasProfilePicture)
    {
        if (FacebookPictures.ContainsKey(facebookId) == true)
        {
            FacebookPictures[facebookId].FacebookHasProfilePicture = hasProfilePicture;
            FacebookPictures[facebookId].FacebookTexture = texture;
        }
        else
        {
            FacebookPicture facebookPicture = new FacebookPicture();
            facebookPicture.FacebookHasProfilePicture = hasProfilePicture;
            facebookPicture.FacebookTexture = texture;
            FacebookPictures.Add(facebookId, facebookPicture);
        }
    }

    /// <summary>
    /// Starts the download, then queues OnCompleteFacebookFriendList with the downloader's
    /// GameObject as ParamObject. The follow-up can then read the results and destroy that
    /// GameObject.
    /// </summary>
    private void RequestFacebookFriendList(HttpPacket httpPacket)
    {
        GameObject facebookFriendListDownloaderGameObject = FacebookFriendListDownloader.Download(httpPacket);
        httpPacket.SendDelegatePacket(OnCompleteFacebookFriendList,
            this.gameObject,
            facebookFriendListDownloaderGameObject);
    }

    /// <summary>
    /// Copies each entry so the cache keeps its own objects once the downloader's GameObject is
    /// destroyed. The previous list is cleared first, so an empty download empties the cache.
    /// </summary>
    private void OnCompleteFacebookFriendList(HttpPacket httpPacket)
    {
        GameObject facebookFriendListDownloaderGameObject = (GameObject)httpPacket.ParamObject;
        FacebookFriendListDownloader facebookFriendListDownloader = facebookFriendListDownloaderGameObject.GetComponent<FacebookFriendListDownloader>();
        FacebookFriendsInfosInFacebook.Clear();
        foreach (FacebookFriendInfo facebookFriendInfo in facebookFriendListDownloader.FacebookFriends)
        {
            FacebookFriendsInfosInFacebook.Add(facebookFriendInfo.Duplicate());
        }
        Destroy(facebookFriendListDownloaderGameObject);
    }

    /// <summary>
    /// On success, pushes the Facebook timer to the interval so the next PollingFacebookFriendsInfo
    /// sends immediately. A failed login leaves all timers as they are.
    /// </summary>
    public static void OnCompletedFacebookLogin(bool isSucceeded, FacebookLogin facebookLogin)
    {
        AttackOnFriends attackOnFriends = GetAttackOnFriends();
        if (attackOnFriends == null)
        {
            return;
        }
        if (isSucceeded == true)
        {
            attackOnFriends.RefreshFriendFacebookRequestTime();
        }
    }

	/// <summary>
	/// Forces the friend, friendship and Facebook polls to send on their next call. The
	/// recommended-friends timer keeps running.
	/// </summary>
	public void RefreshFriends()
	{
		FriendRequestTime = FriendRequestInterval;
		FriendshipRequestTime = FriendRequestInterval;
        FriendFacebookRequestTime = FriendRequestInterval;
	}

    public void RefreshFriendFacebookRequestTime()
    {
        FriendFacebookRequestTime = FriendRequestInterval;
    }

    /// <summary>
    /// Like GetFriendsInfos, these getters return the live lists, which the poll callbacks replace
    /// or clear.
    /// </summary>
    public List<FriendshipInfo> GetFriendshipsInfoList()
    {
        return FriendshipInfos;
    }

    public List<FriendInfo> GetFacebookFrinedsInfoList()
    {
        return FacebookFrinedsInfos;
    }

    public List<FacebookFriendInfo> GetFacebookFrinedsInfoListInFacebook()
    {
        return FacebookFriendsInfosInFacebook;
    }

    public List<FriendInfo> GetRecommendedFriendsInfoList()
    {
        return RecommendedFriendsInfos;
    }
	
    public int GetRequestedFriendsCount()
    {
        return RequestedFriendsCount;
    }

    public void SetRequestedFriendsCount(int requestedFriendsCount)
    {
        RequestedFriendsCount = requestedFriendsCount;
    }
	
}
