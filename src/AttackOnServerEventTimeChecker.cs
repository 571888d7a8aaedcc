/*
 * Tracks the server's repeating day and week event timers and fetches them again from
 * "/server_times/get" once the day period has passed. SetServerEventTimes, called by the reply
 * handler and callable directly with other server data, sets server time, stores the timers and
 * gives the day revision to the quest manager. It also enables Update. Update waits until timers
 * first arrive and while a request is pending, then requests again once the day event's start is
 * more than a day plus a random offset in the past. The rest-time getters and formatting helpers
 * turn the same timers into countdown text.
 */
using System;
using UnityEngine;

public class AttackOnServerEventTimeChecker : MonoBehaviour {
    private static AttackOnServerEventTimeChecker AttackOnServerEventTimeCheckerInstance;

    /// <summary>
    /// Set once the first timers arrive; Update does nothing before that.
    /// </summary>
    private bool EventTimerIsReceived;
    /// <summary>
    /// True from sending a request until SetServerEventTimes runs, so only one request is
    /// outstanding.
    /// </summary>
    private bool RequestingEventTimers;
    /// <summary>
    /// Random seconds added to the one-day threshold, drawn anew after each set of timers arrives.
    /// </summary>
    private float RequestExtraRandomSec;

    private const int A_DAY_SEC = 24 * 60 * 60;
    private const int A_WEEK_SEC = 7 * 24 * 60 * 60;

    private const int REQUEST_EXTRA_RANDOM_SEC = 10;

    private ServerRepeatingEventTime DailyQuestEventTime;

    public AttackOnServerEventTimeChecker() {
    }

    public static AttackOnServerEventTimeChecker
    GetAttackOnServerEventTimeChecker() {
        if (AttackOnServerEventTimeCheckerInstance == null) {
            GameObject attackOnDailyQuestCheckerObj = new GameObject("AttackOnServerEventTimeChecker");
            AttackOnServerEventTimeCheckerInstance = attackOnDailyQuestCheckerObj.AddComponent<AttackOnServerEventTimeChecker>();
            AttackOnRootSingletone.AttachSingletoneObject(attackOnDailyQuestCheckerObj);
        }
        return AttackOnServerEventTimeCheckerInstance;
    }

    void
    Update() {
        if (!EventTimerIsReceived) {
            return;
        }

        if (RequestingEventTimers) {
            return;
        }

        float pastDayEventTime = ServerTimer.GetPastTime(ServerTimer.EventTimers.day.event_ms);
        // With an offset of 4.3, a request goes out once more than 86404.3 seconds have passed
        // since the day event's start.
        if (A_DAY_SEC + RequestExtraRandomSec < pastDayEventTime) {
            RequestingEventTimers = true;
            RequestEventTimers();
        }
    }

    private void
    RequestEventTimers() {
        AttackOnQuestManager attackOnQuestManager = AttackOnQuestManager.GetAttackOnQuestManager();

        GameInfo gameInfo = GameInfo.GetGameInfo();

        JSONObject requestObject = new JSONObject();
        requestObject.AddField("user_id", GameInfo.GetMyUserId());

        HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/server_times/get", requestObject, on_recv_server_times_get);
    }

    private void
    on_recv_server_times_get(HttpPacket httpPacket) {
        JSONObject jsonObject = new JSONObject(httpPacket.Www.text);

        SetServerEventTimes(jsonObject);
    }

    public void
    SetServerEventTimes(JSONObject jsonServerTimes) {
        ulong now = 0;
        jsonServerTimes.GetField(ref now, "now", 0);
        JSONObject jsonEventTimers = jsonServerTimes.GetField("event_timers");

        ServerTimer.SetServerTime(now);
        ServerTimer.EventTimers = GameLogIn.ReceiveEventTimers(jsonEventTimers);

        AttackOnQuestManager manager = AttackOnQuestManager.GetAttackOnQuestManager();
        manager.SetServerDailyQuestEventId(ServerTimer.EventTimers.day.revision);

        EventTimerIsReceived = true;
        RequestingEventTimers = false;
        // The float overload of Random.Range returns a value from 1 to 10 seconds.
        RequestExtraRandomSec = UnityEngine.Random.Range(1.0f, REQUEST_EXTRA_RANDOM_SEC);
    }

    public bool
    IsInitialized() {
        return EventTimerIsReceived;
    }

    public float
    GetDayEventRestTime() {
        float pastTime = ServerTimer.GetPastTime(ServerTimer.EventTimers.day.event_ms);
        // Goes negative once more than a day has passed since the day event's start and new timers
        // have not yet arrived.
        float restTime = A_DAY_SEC - pastTime;
        return restTime;
    }

    public float
    GetWeekEventRestTime() {
        float pastTime = ServerTimer.GetPastTime(ServerTimer.EventTimers.week.event_ms);
        float restTime = A_WEEK_SEC - pastTime;
        return restTime;
    }

    public static string
    ConvertSecondsToHoursString(int fullSeconds) {
        // 3725 seconds gives "01:02:05"; hours are not capped at 23.
        int hours = fullSeconds / 3600;
        int minutes = (fullSeconds % 3600) / 60;
        int seconds = fullSeconds % 60;

        return hours.ToString("D2") + ":" +
               minutes.ToString("D2") + ":" +
               seconds.ToString("D2");
    }

    public static string
    ConvertSecondsToDaysOrHoursString(int fullSeconds) {
        int days = fullSeconds / A_DAY_SEC;

        // 172800 seconds gives "2" plus the localized day word; anything under a day uses the
        // hh:mm:ss form.
        if (0 < days) {
            return days + " " + MultiLangDictionary.FindText("time_day");
        }

        return ConvertSecondsToHoursString(fullSeconds);
    }
};
