/*
 * Maps server timestamps, read as milliseconds, onto the local unscaled clock through one anchor
 * pair stored by SetServerTime. GetClientTime shifts the anchor's client time by the millisecond
 * gap, and GetPastTime gives seconds elapsed since a server moment; both return zero until an
 * anchor exists.
 */
using UnityEngine;

public class ServerTimer
{
    public static bool IsInitialized;
    public static float ClientTime;
    private static ulong ServerTime;
    public static ServerTimer.EventTimersData EventTimers = new ServerTimer.EventTimersData();

    public static void SetServerTime(ulong serverTime)
    {
        ServerTimer.IsInitialized = true;
        // Captured in the same call as ServerTime so both values describe one instant.
        ServerTimer.ClientTime = Time.unscaledTime;
        ServerTimer.ServerTime = serverTime;
    }

    public static ulong GetServerTime() => ServerTimer.ServerTime;

    public static float GetClientTime(ulong serverTime)
    {
        if (!ServerTimer.IsInitialized)
            return 0.0f;

        var num = 0.0f;
        // The branch avoids ulong wraparound; anchor 10000 and serverTime 7500 gives -2.5 seconds
        // added to ClientTime.
        if (ServerTimer.ServerTime <= serverTime)
        {
            var i = serverTime - ServerTimer.ServerTime;
            num = i * 0.001f;
        }
        else
        {
            var i = ServerTimer.ServerTime - serverTime;
            num = i * -0.001f;
        }

        return ServerTimer.ClientTime + num;
    }

    public static float GetPastTime(ulong startingServerTime, float currentClientTime)
    {
        if (!ServerTimer.IsInitialized)
            return 0.0f;

        var clientTime = ServerTimer.GetClientTime(startingServerTime);
        // Positive once the current client time passes the mapped start.
        var num = currentClientTime - clientTime;
        return num;
    }

    public static float GetPastTime(ulong startingServerTime) =>
        ServerTimer.GetPastTime(startingServerTime, Time.unscaledTime);

    public class EventTimersData
    {
        public DayEventTimerData day = new DayEventTimerData();
        public DayEventTimerData week = new DayEventTimerData();
    }

    public class DayEventTimerData
    {
        public ulong event_ms;
        public string revision = string.Empty;
    }
}
