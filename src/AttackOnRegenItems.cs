/*
 * Watches the player's regenerating items and asks the server to refresh them when one should have
 * regenerated or when ten minutes pass without a refresh. Each Update, once ServerTimer is
 * initialized and requests are not paused, checks every item below its level-based cap. It flags a
 * refresh when more than the item's regen minutes plus one second have passed since its
 * regen_time. PollingRegenItems allows only one refresh request in flight at a time. The reply
 * sets server time and replaces the user's DbRegenItems, which GetSwordRegenRemainedTime reads to
 * show a countdown.
 */
using UnityEngine;

public class AttackOnRegenItems : MonoBehaviour {
    private static AttackOnRegenItems AttackOnReginItemsInstance;

    private const float PollingDelay = 1.0f;
    /// <summary>
    /// 600 seconds of game time between fallback refreshes.
    /// </summary>
    private const float RegenPollingInterval = 60.0f * 10.0f;

    /// <summary>
    /// Set through PauseUpdating; while true, Update sends nothing, though ForcePollingRegenItems
    /// still can.
    /// </summary>
    public bool RequestIsPaused = false;
    public float LastPollingTime = 0.0f;
    /// <summary>
    /// True from sending a refresh until its reply arrives; ForcePollingRegenItems drops calls made
    /// meanwhile.
    /// </summary>
    private bool PollingRegenItems = false;

    public AttackOnRegenItems() {
    }

    public static AttackOnRegenItems
    GetAttackOnRegenItems()
    {
        if (AttackOnReginItemsInstance == null) {
            GameObject attackOnRegenObject = new GameObject("AttackOnRegenItems");
            AttackOnReginItemsInstance = attackOnRegenObject.AddComponent<AttackOnRegenItems>();
            AttackOnRootSingletone.AttachSingletoneObject(attackOnRegenObject);
        }
        return AttackOnReginItemsInstance;
    }

    public static void
    PauseUpdating(bool updatingIsPaused) {
        AttackOnRegenItems attackOnRegenItems = GetAttackOnRegenItems();
        attackOnRegenItems.RequestIsPaused = updatingIsPaused;
    }

    private Item_Regen
    GetRegenItemOnFactory(string itemNameId) {
        ItemFactory factory = ItemFactory.GetFactory();
        Item item = factory.FindItem(itemNameId);
        if (!(item is Item_Regen)) {
            return null;
        }
        Item_Regen regenItem = (Item_Regen)item;
        return regenItem;
    }

    void
    Update() {
        if (ServerTimer.IsInitialized == false) {
            return;
        }

        if (RequestIsPaused) {
            return;
        }

        UserData myUserData = GameInfo.GetMyUserData();

        bool needRefreshRegenItems = false;

        foreach (DbRegenItems.DbRegenItem dbRegenItem in myUserData.DbRegenItems.RegenItems) {
            Item_Regen regenItem = GetRegenItemOnFactory(dbRegenItem.item_name_id);
            if (regenItem == null) {
                continue;
            }

            int regenMaxCount = regenItem.ComputeRegenMaxCount(myUserData.DbUserInfo.user_level);
            // Items already at or above their cap do not regenerate and are skipped.
            if (regenMaxCount <= dbRegenItem.item_count) {
                continue;
            }

            float pastTime = ServerTimer.GetPastTime(dbRegenItem.regen_time);
            // With RegenMiniutes 5, a refresh is flagged once more than 301 seconds have passed
            // since regen_time.
            if (regenItem.RegenMiniutes * 60 + 1 < pastTime) {
                needRefreshRegenItems = true;
            }
        }

        if (!needRefreshRegenItems) {
            // Time.time is scaled game time since startup; this refreshes even when no item is
            // due.
            if (RegenPollingInterval < Time.time - LastPollingTime) {
                needRefreshRegenItems = true;
            }
        }

        if (needRefreshRegenItems) {
            ForcePollingRegenItems();
        }
    }

    public void
    ForcePollingRegenItems() {
        if (PollingRegenItems) {
            return;
        }

        RequestsRegenItems();
    }

    private void
    RequestsRegenItems() {
        PollingRegenItems = true;
        // The fallback interval counts from when the request was sent.
        LastPollingTime = Time.time;

        UserData userData = GameInfo.GetMyUserData();

        JSONObject requestObject = new JSONObject();
        requestObject.AddField("user_id", userData.DbUserInfo.user_id);

        HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/regen_items/refresh", requestObject, on_recv_regen_items_refresh, gameObject);
    }

    private void
    on_recv_regen_items_refresh(HttpPacket httpPacket) {
        // Cleared before any early return below, so a later refresh can be sent whatever this
        // reply contains.
        PollingRegenItems = false;

        WWW www = httpPacket.Www;

        GameObject gameObject = httpPacket.OwnerObject as GameObject;
        // The reply is dropped if the owner object passed when sending no longer exists.
        if (gameObject == null) {
            return;
        }

        JSONObject jsonObject = new JSONObject(www.text);

        ulong now = 0;
        // Without "now" the reply is ignored and the stored regen data is kept.
        if (!jsonObject.GetField(ref now, "now", 0)) {
            return;
        }
        ServerTimer.SetServerTime(now);

        JSONObject jsonRegenItems = jsonObject.GetField("regen_items");

        UserData userData = GameInfo.GetMyUserData();
        userData.DbRegenItems = GameLogIn.ReceiveRegenItems(jsonRegenItems);
    }

    public int
    GetSwordRegenRemainedTime(string itemNameId, out bool doingRegen) {
        // Before server time is known there is no base to count from, so a fixed 60 seconds in
        // progress is reported.
        if (!ServerTimer.IsInitialized) {
            // 서버에 요청하고 응답을 기다린다. 적당히 걸리는 시간을 임의로 판단하여 반환한다.
            doingRegen = true;
            return 60;
        }

        UserData userData = GameInfo.GetMyUserData();

        DbRegenItems.DbRegenItem dbRegenItem = userData.DbRegenItems.RegenItems.Find(x => x.item_name_id == itemNameId);
        if (dbRegenItem != null) {
            Item_Regen regenItem = GetRegenItemOnFactory(itemNameId);
            if (regenItem == null) {
                // 아이템이 없다. 적당한 정도의 시간을 반환한다.
                doingRegen = true;
                return 60;
            }

            int regenMaxCount = regenItem.ComputeRegenMaxCount(userData.DbUserInfo.user_level);
            // With RegenMiniutes 5 and 200.2 seconds passed, 99.8 remain and CeilToInt returns
            // 100; past 300 seconds the value is clamped to 0.
            if (dbRegenItem.item_count < regenMaxCount) {
                float pastTime = ServerTimer.GetPastTime(dbRegenItem.regen_time);
                float remainedTime = regenItem.RegenMiniutes * 60 - pastTime;
                if (remainedTime < 0)
                    remainedTime = 0;

                doingRegen = true;
                return Mathf.CeilToInt(remainedTime);
            }
        }

        // An item not in the user's list, or one at its cap, reports no regen and 0 seconds.
        doingRegen = false;
        return 0;
    }

    public string
    ConvertRegenTimeToString(int remainedTime) {
        // For 125 seconds this gives "02:05"; minutes are not capped at 59, so 3700 gives "61:40".
        int remainedMin = remainedTime / 60;
        int remainedSec = remainedTime % 60;
        string timeString = remainedMin.ToString("D2") + ":" + remainedSec.ToString("D2");
        return timeString;
    }
};
