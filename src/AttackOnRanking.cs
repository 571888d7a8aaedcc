/*
 * Caches friend and global rankings and limits how often each is requested. Update adds unscaled
 * frame time to two separate timers. Each Polling method sends its request only once its timer
 * reaches PollingInterval, resets that timer to zero, and otherwise returns null. Refresh sets
 * both timers to the interval so the next polls fire at once. Replies rebuild the cached lists,
 * which the getters return directly.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackOnRanking : MonoBehaviour {
    private static AttackOnRanking AttackOnRankingComponent = null;

    /// <summary>
    /// Seconds between requests of each ranking kind.
    /// </summary>
    private const float PollingInterval = 300f;
    private float PollingFriendsTime;
    private float PollingTopRankersTime;

    private RankingMenu.Ranker CachedMyScore;
    private List<RankingMenu.Ranker> CachedFriendsRankingList = new List<RankingMenu.Ranker>();
    private List<RankingMenu.Ranker> CachedTotalRankingList = new List<RankingMenu.Ranker>();

    private AttackOnRanking() {
        // Starting both timers at the full interval makes the first poll of each kind after
        // creation send immediately.
        Refresh();
    }

    public static AttackOnRanking
    GetAttackOnRanking() {
        if (AttackOnRankingComponent == null) {
            GameObject attackOnRegenObject = new GameObject("AttackOnRankingComponent");
            AttackOnRankingComponent = attackOnRegenObject.AddComponent<AttackOnRanking>();
            AttackOnRootSingletone.AttachSingletoneObject(attackOnRegenObject);
        }
        return AttackOnRankingComponent;
    }

    void
    Update() {
        // Unscaled time keeps the timers counting when Time.timeScale is changed or zero.
        PollingFriendsTime += Time.unscaledDeltaTime;
        PollingTopRankersTime += Time.unscaledDeltaTime;
    }

    public void
    Refresh() {
        PollingFriendsTime = PollingInterval;
        PollingTopRankersTime = PollingInterval;
    }

    public HttpPacket
    PollingFriendsRanking() {
        // After Refresh the timer is 300, so the request goes out and the timer drops to 0; later
        // calls return null until about 300 more seconds of frames pass.
        if (PollingInterval <= PollingFriendsTime) {
            PollingFriendsTime = 0.0f;
            return RequestFriendsRanking();
        }

        return null;
    }

    public HttpPacket
    PollingTopRankersRanking() {
        if (PollingInterval <= PollingTopRankersTime) {
            PollingTopRankersTime = 0.0f;
            return RequestTopRankers();
        }

        return null;
    }

    public List<RankingMenu.Ranker>
    GetCachedFriends() {
        return CachedFriendsRankingList;
    }

    public List<RankingMenu.Ranker>
    GetCachedTotalRankers() {
        return CachedTotalRankingList;
    }

    public RankingMenu.Ranker
    GetCachedMyScore() {
        return CachedMyScore;
    }

    private HttpPacket
    RequestFriendsRanking() {
        // The list is emptied before the request goes out, and even when GameInfo is missing, so
        // GetCachedFriends returns an empty list until the reply arrives.
        CachedFriendsRankingList.Clear();

        GameInfo gameInfo = GameInfo.GetGameInfo();
        if (gameInfo == null) {
            return null;
        }

        JSONObject requestObject = new JSONObject();
        requestObject.AddField("user_id", GameInfo.GetMyUserId());

        HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/friends/ranking/get", requestObject, post_friends_ranking_get_result);
        return httpPacket;
    }

    private void
    post_friends_ranking_get_result(HttpPacket httpPacket) {
        WWW www = httpPacket.Www;
        string text = www.text;

        JSONObject jsonObject = new JSONObject(text);
        JSONObject jsonRankers = jsonObject.GetField("friends_ranking");

        // If "friends_ranking" is absent, the list stays empty.
        CachedFriendsRankingList.Clear();

        if (jsonRankers != null) {
            for (int i = 0; i < jsonRankers.list.Count; ++i) {
                RankingMenu.Ranker ranker = new RankingMenu.Ranker();
                ranker.Init();

                jsonRankers[i].GetField(ref ranker.user_id, "user_id", 0);
                jsonRankers[i].GetField(ref ranker.battle_revision, "battle_revision", string.Empty);
                jsonRankers[i].GetField(ref ranker.battle_point, "battle_point", 0);
                jsonRankers[i].GetField(ref ranker.battle_win, "battle_win", 0);
                jsonRankers[i].GetField(ref ranker.battle_lose, "battle_lose", 0);
                jsonRankers[i].GetField(ref ranker.battle_tier_index, "battle_tier_index", 0);
                jsonRankers[i].GetField(ref ranker.user_name, "user_name", string.Empty);
                jsonRankers[i].GetField(ref ranker.user_character_info_id, "character_info_id", 0);
                // Star level defaults to 1 where the other numeric fields default to 0.
                jsonRankers[i].GetField(ref ranker.user_star_level, "user_star_level", 1);

                CachedFriendsRankingList.Add(ranker);
            }
        }
    }

    private HttpPacket
    RequestTopRankers() {
        GameInfo gameInfo = GameInfo.GetGameInfo();
        if (gameInfo == null) {
            return null;
        }

        JSONObject requestObject = new JSONObject();
        requestObject.AddField("user_id", GameInfo.GetMyUserId());

        HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/ranking/get", requestObject, on_recv_ranking_get);
        return httpPacket;
    }

    private void
    on_recv_ranking_get(HttpPacket httpPacket) {
        WWW www = httpPacket.Www;
        string text = www.text;

        JSONObject jsonArray = new JSONObject(text);
        // A reply that is not an array leaves the previous cached list in place. battle_revision
        // is not read below, so it keeps whatever Init set.
        if (!jsonArray.IsArray) {
            return;
        }

        CachedTotalRankingList.Clear();

        foreach (JSONObject jsonRanker in jsonArray.list) {
            RankingMenu.Ranker ranker = new RankingMenu.Ranker();
            ranker.Init();

            jsonRanker.GetField(ref ranker.user_id, "user_id", 0);
            jsonRanker.GetField(ref ranker.battle_point, "troop_battle_point", 0);
            jsonRanker.GetField(ref ranker.battle_win, "troop_battle_win", 0);
            jsonRanker.GetField(ref ranker.battle_lose, "troop_battle_lose", 0);
            jsonRanker.GetField(ref ranker.battle_tier_index, "troop_battle_tier_index", 0);
            jsonRanker.GetField(ref ranker.user_name, "user_name", string.Empty);
            jsonRanker.GetField(ref ranker.user_character_info_id, "user_character_info_id", 0);
            jsonRanker.GetField(ref ranker.user_star_level, "user_star_level", 1);

            CachedTotalRankingList.Add(ranker);
        }
    }
};
