/*
 * Counts down a server-sent remaining time by measuring Time.unscaledTime since it arrived, so
 * pausing or time scaling does not stretch it. Callers set RestTimeOnReceived and
 * ClientTimeOnReceived, then StartEvent; UpdateEventTime then returns true on every call once time
 * is up, until SetEventOff.
 */
using UnityEngine;

public class ServerRepeatingEventTime
{
    public string ServerEventId;
    public float RestTimeOnReceived;
    public float ClientTimeOnReceived;
    private float RestTime;
    private bool EventIsOn;

    public void StartEvent()
    {
        EventIsOn = true;
        this.RestTime = this.RestTimeOnReceived;
    }

    public void SetEventOff()
    {
        EventIsOn = false;
    }

    public bool UpdateEventTime()
    {
        if (EventIsOn == false)
            return false;

        float ClientTimeOfNow = Time.unscaledTime;
        float PastTime = ClientTimeOfNow - this.ClientTimeOnReceived;
        // 60 seconds received at client time 100 leaves 30 at time 130.
        this.RestTime = this.RestTimeOnReceived - PastTime;

        if (this.RestTime <= 0.0f)
            return true;

        return false;
    }

    public bool IsEventOn()
    {
        return EventIsOn;
    }

    public float GetRestTime()
    {
        return this.RestTime;
    }
};
