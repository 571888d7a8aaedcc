/*
 * Counts down to a server break announced by the regular check and quits the app when it arrives.
 * OnRecvServerBreak stores the break flag, seconds until the break and its length in minutes; for
 * a user marked by AllowThisUser it clears them instead. While a break is pending, Update
 * subtracts unscaled frame time and creates the notice dialog from the prefab if it is absent. It
 * then rewrites the dialog text each frame with the time left and the duration. When the countdown
 * reaches zero, Update calls Application.Quit.
 */
using UnityEngine;

public class AttackOnServerBreak : MonoBehaviour {
    private static AttackOnServerBreak AttackOnServerBreakInstance;

    private bool WillBeServerBreakTime;
    /// <summary>
    /// Seconds left until the break; counts down in Update.
    /// </summary>
    private float BreakAfterTimeSeconds;
    private int BreakDurationTimeMinutes;

    private bool ThisUserIsAllowedIp;

    private GameObject BreakTimeNoticeObject;

    /// <summary>
    /// Filled from the ManualFactory's "ServerBreakGuideDialog" prefab when the instance is
    /// created.
    /// </summary>
    public GameObject BreakTimeNoticePrefab;

    private AttackOnServerBreak() {
    }

    public static AttackOnServerBreak
    GetAttackOnServerBreak() {
        if (AttackOnServerBreakInstance == null) {
            GameObject attackOnServerBreakObj = new GameObject("AttackOnServerBreak");
            AttackOnServerBreakInstance = attackOnServerBreakObj.AddComponent<AttackOnServerBreak>();

            ManualFactory factory = ManualFactory.GetFactory();
            AttackOnServerBreakInstance.BreakTimeNoticePrefab = factory.FindPrefab("ServerBreakGuideDialog");

            AttackOnRootSingletone.AttachSingletoneObject(attackOnServerBreakObj);
        }
        return AttackOnServerBreakInstance;
    }

    public void
    AllowThisUser() {
        ThisUserIsAllowedIp = true;
    }

    void
    Update() {
        if (!WillBeServerBreakTime) {
            // 아직은 서버 점검이 아닙니다.
            return;
        }

        // 점검이 시작하면 자동으로 앱을 종료시킵니다.
        if (BreakAfterTimeSeconds <= 0.0f) {
            CDebug.Log("quit");
            Application.Quit();
            return;
        }

        BreakAfterTimeSeconds -= Time.unscaledDeltaTime;

        SpawnNoticeIfNeed();

        UpdateBreakAfterTime();
    }

    private void
    SpawnNoticeIfNeed() {
        // Creates the dialog only while none exists; if it is destroyed, the next frame creates it
        // again.
        if (BreakTimeNoticeObject == null) {
            BreakTimeNoticeObject = (GameObject)Instantiate(BreakTimeNoticePrefab);
        }
    }

    private void
    UpdateBreakAfterTime() {
        GameObject breakTimeNoticeObject = BreakTimeNoticeObject;
        if (breakTimeNoticeObject == null) {
            return;
        }

        // Seconds are dropped: 3725 gives hour 1 and minute 2, shown as "01:02", while 1500 gives
        // just "25" with no hours or padding.
        int beforeTimeSec = (int)BreakAfterTimeSeconds;
        string beforeTimeText = string.Empty;
        int beforeTimeHour = (beforeTimeSec/60)/60;
        int beforeTimeMinute = (beforeTimeSec/60)%60;
        if (beforeTimeHour == 0) {
            beforeTimeText = beforeTimeMinute.ToString();
        } else {
            beforeTimeText = beforeTimeHour.ToString("D2") + ":" + beforeTimeMinute.ToString("D2");
        }

        int durationTimeHour = BreakDurationTimeMinutes / 60;
        int durationTimeMinute = BreakDurationTimeMinutes % 60;
        // A 90-minute break shows as "01:30".
        string durationText = durationTimeHour.ToString("D2") + ":" + durationTimeMinute.ToString("D2");

        ServerBreakGuideDialog serverBreakGuideDialog = breakTimeNoticeObject.GetComponent<ServerBreakGuideDialog>();

        MultiLanguage.ProperLangText properText = MultiLanguage.ToText(serverBreakGuideDialog.gameObject, serverBreakGuideDialog.GuideTextFormat);
        if (properText != null) {
            // The localized format takes the time until the break as item 0 and the duration as
            // item 1.
            properText.Text = string.Format(properText.Text, beforeTimeText, durationText);
            TextMeshSetter.SetText(serverBreakGuideDialog.transform, "GuideLine/GuideText", properText);
        }
    }

    public void
    OnRecvServerBreak(JSONObject jsonServerBreak) {
        if (jsonServerBreak == null) {
            WillBeServerBreakTime = false;
            return;
        }

        bool isBreak = false;
        int breakAfter = 0;
        int breakDuration = 0;

        jsonServerBreak.GetField(ref isBreak, "is_break", false);
        jsonServerBreak.GetField(ref breakAfter, "break_after", 0);
        jsonServerBreak.GetField(ref breakDuration, "break_duration", 0);

        // An allowed user never counts down, whatever the server sent.
        if (ThisUserIsAllowedIp) {
            WillBeServerBreakTime = false;
            BreakAfterTimeSeconds = 0.0f;
            BreakDurationTimeMinutes = 0;
            return;
        }
        
        // break_after is kept as seconds and break_duration as minutes, matching how Update and
        // UpdateBreakAfterTime use them.
        WillBeServerBreakTime = isBreak;
        BreakAfterTimeSeconds = breakAfter;
        BreakDurationTimeMinutes = breakDuration;
    }
};
