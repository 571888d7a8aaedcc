/*
 * Every two minutes of unscaled time, posts "/regular_check/get" and passes parts of the reply to
 * the mail, server-break and friends singletons. Start and RefreshRegularChecker both set the
 * timer to the full interval, so the first Update after either sends a request at once. The reply
 * gives AttackOnMail the latest mail id, AttackOnServerBreak the break info, and AttackOnFriends
 * the count of requested friends.
 */
using UnityEngine;

public class AttackOnRegularChecker : MonoBehaviour {
    /// <summary>
    /// 120 seconds.
    /// </summary>
    private const float RequestInterval = 2.0f * 60.0f;

    private float RequestTime;

    private static AttackOnRegularChecker AttackOnRegularCheckerInstance;

    public AttackOnRegularChecker() {
    }

    public static AttackOnRegularChecker
    GetAttackOnRegularChecker() {
        if (AttackOnRegularCheckerInstance == null) {
            GameObject attackOnRegularCheckerObj = new GameObject("AttackOnRegularChecker");
            AttackOnRegularCheckerInstance = attackOnRegularCheckerObj.AddComponent<AttackOnRegularChecker>();
            AttackOnRootSingletone.AttachSingletoneObject(attackOnRegularCheckerObj);
        }
        return AttackOnRegularCheckerInstance;
    }

    public void
    RefreshRegularChecker() {
        RequestTime = RequestInterval;
    }

    void
    Start() {
        RequestTime = RequestInterval;
    }

    void
    Update() {
        RequestTime += Time.unscaledDeltaTime;

        // Resetting to zero rather than subtracting the interval means each wait counts from the
        // frame that sent the last request.
        if (RequestInterval <= RequestTime) {
            RequestTime = 0.0f;
            RequestRegularCheck();
        }
    }

    private void
    RequestRegularCheck() {
        AttackOnQuestManager attackOnQuestManager = AttackOnQuestManager.GetAttackOnQuestManager();

        GameInfo gameInfo = GameInfo.GetGameInfo();

        JSONObject requestObject = new JSONObject();
        requestObject.AddField("user_id", GameInfo.GetMyUserId());

        HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/regular_check/get", requestObject, on_recv_regular_check_get);
    }

    private void
    on_recv_regular_check_get(HttpPacket httpPacket) {
        JSONObject jsonObject = new JSONObject(httpPacket.Www.text);

        JSONObject jsonMailId = jsonObject.GetField("last_mail_id_list");
        // The mail id list is reduced to one object before being handed to
        // AttackOnMail.OnRecvLastMailId.
        JSONObject jsonCheckedMailId = JsonQueryParser.ArrayToSingleObject(jsonMailId);
        JSONObject jsonServerBreaks = jsonObject.GetField("server_break_list");
        JSONObject jsonRequestedFriends = jsonObject.GetField("requested_friends_count");
        
        // Mail Polling 시간을 지나지 않았어도 최신 메일을 한 번 체크하고 업데이트한다.
        AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail();
        attackOnMail.OnRecvLastMailId(jsonCheckedMailId);

        // Server Break 여부 체크
        AttackOnServerBreak attackOnServerBreak = AttackOnServerBreak.GetAttackOnServerBreak();
        attackOnServerBreak.OnRecvServerBreak(jsonServerBreaks);

        AttackOnFriends attackOnFriends = AttackOnFriends.GetAttackOnFriends();
        // The friend request count is read as a plain integer from its field.
        attackOnFriends.SetRequestedFriendsCount(jsonRequestedFriends.ToInt());
    }
};
