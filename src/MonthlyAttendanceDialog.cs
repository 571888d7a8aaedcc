/*
 * Shows a monthly attendance reward calendar. On start it fills numbered day slots with reward
 * cards drawn from the events_monthly rules, marking past, current and future days. On each update
 * it refreshes a countdown to the next daily reward in the top bar. Both passes treat the last
 * entry of the reward list as the final day and compare it with the user's rewarded day. Reward
 * cards are cloned from a hidden prefab, get an icon copied from the product or item prefab, and
 * show either a count or a star-level label.
 */
using UnityEngine;

public class MonthlyAttendanceDialog : DialogBase
{
    protected override void OnStart()
    {
        base.OnStart();

        SpawnAttendanceList();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        UpdateMonthlyAttendance();
    }

    void UpdateMonthlyAttendance()
    {
        AttackOnServerEventTimeChecker checker = AttackOnServerEventTimeChecker.GetAttackOnServerEventTimeChecker();
        bool isActivated = true;

        rule_events_monthly monthlyRule = Rules.GetRules().events_monthly;
        // Takes the last list entry as the final day, so the reward list is expected in ascending
        // Day order; an empty list is skipped, as in SpawnAttendanceList.
        if (monthlyRule.AttendanceRewardList.Count == 0)
            return;
        int maxDay = monthlyRule.AttendanceRewardList[monthlyRule.AttendanceRewardList.Count - 1].Day;
        UserData userData = GameInfo.GetMyUserData();
        // Once the final day has been rewarded the countdown is hidden, e.g. a list ending at Day
        // 28 with rewarded day 28.
        if (maxDay == userData.DbUserInfo.monthly_attendance_rewarded_day)
        {
            isActivated = false;
        }

        // The countdown is also hidden until the server event time checker is initialized.
        if (checker.IsInitialized() == false)
            isActivated = false;

        GameObjectActiveSetter.SetActive(transform, "TopBar/GuideBar/DailyAttendance", isActivated);

        if (isActivated)
        {
            int restTime = 0;
            // The remaining day-event time is shown only when the last reward was taken in the
            // current day revision; otherwise the text shows zero seconds converted to the hours
            // format.
            if (userData.DbUserInfo.get_monthly_attendance_rewarded_date_revision()
                == ServerTimer.EventTimers.day.revision)
            {
                // Rounded up, so 3599.2 seconds left becomes 3600 before conversion to an hours
                // string.
                restTime = Mathf.CeilToInt(checker.GetDayEventRestTime());
            }
            string strTime
                = AttackOnServerEventTimeChecker.ConvertSecondsToHoursString(restTime);
            TextMeshSetter.SetText(transform, "TopBar/GuideBar/DailyAttendance/NextTimeText", strTime);
        }
    }

    void SpawnAttendanceList()
    {
        UserData userData = GameInfo.GetMyUserData();

        int childCount = TransformUtil.GetChildCount(transform, "Slots");
        rule_events_monthly monthlyRule = Rules.GetRules().events_monthly;
        if (monthlyRule.AttendanceRewardList.Count == 0)
            return;
        int maxDay = monthlyRule.AttendanceRewardList[monthlyRule.AttendanceRewardList.Count - 1].Day;
        int rewardedDay = userData.DbUserInfo.monthly_attendance_rewarded_day;

        // Days run from 1 up to the last list Day and stop at the first missing "DayN" slot, so a
        // screen with fewer slots fills only its first days.
        for (int day = 1; day <= maxDay; day++)
        {
            Transform slotTransform = transform.Find("Slots/Day" + day);
            if (slotTransform == null)
                return;
            rule_events_monthly.AttendanceReward attendanceReward
                = monthlyRule.AttendanceRewardList.Find(x => x.Day == day);
            string rewardState = string.Empty;
            // With rewarded day 3, days 1-2 are Dimmed, day 3 is Focused and days 4 onward are
            // Normal; a rewarded day of 0 leaves every day Normal.
            if (day == rewardedDay)
            {
                rewardState = "Focused";
            }
            else if (day < rewardedDay)
            {
                rewardState = "Dimmed";
            }
            else
            {
                rewardState = "Normal";
            }

            GameObject rewardObject = SpawnRewardCard(attendanceReward, rewardState);
            if (rewardObject != null)
            {
                LocalTransformData.AttachKeepingLocal(rewardObject.transform, slotTransform);
            }
        }
    }

    GameObject SpawnRewardCard(rule_events_monthly.AttendanceReward attendanceReward, string rewardState)
    {
        Transform itemPrefabTransform = transform.Find("Prefabs/RewardCard");
        if (itemPrefabTransform == null)
            return null;

        GameObject itemPrefab = itemPrefabTransform.gameObject;
        GameObject itemObject = GameObject.Instantiate(itemPrefab) as GameObject;
        itemObject.name = "RewardCard";

        Transform cardIconTransform = null;
        Vector2 starLevelRange = Vector2.zero;
        // Products supply an icon and a star range; plain items supply only an icon, so their star
        // range stays zero.
        if (attendanceReward.IsProduct)
        {
            ProductFactory productFactory = ProductFactory.GetFactory();
            Product product = productFactory.FindPrefabComponent<Product>(attendanceReward.RewardItem);
            if (product != null)
            {
                cardIconTransform = product.transform.Find("CardIcon");
                starLevelRange = product.FindStarLevelRange();
            }
        }
        else
        {
            ItemFactory itemFactory = ItemFactory.GetFactory();
            GameObject itemPrefabObject = itemFactory.FindPrefab(attendanceReward.RewardItem);
            if (itemPrefabObject != null)
            {
                cardIconTransform = itemPrefabObject.transform.Find("CardIcon");
            }
        }

        if (cardIconTransform != null)
        {
            GameObject itemIcon
                = GameObject.Instantiate(cardIconTransform.gameObject) as GameObject;
            if (itemIcon != null)
            {
                // The copied icon is moved to the Dialog sorting layer before it is placed under
                // ItemInfo/ItemIconSlot.
                LayerUtil.SetDescendantSortingLayer(itemIcon.transform, "Dialog");
                LocalTransformData.AttachKeepingLocal(itemIcon.transform, itemObject.transform,
                    "ItemInfo/ItemIconSlot");
            }
        }

        // A zero star range selects the count label; any other range selects the star label, e.g.
        // (4,4) shows "4" and (3,5) shows "3-5", with each component truncated to int.
        if (starLevelRange == Vector2.zero)
        {
            GameObjectActiveSetter.SetActiveOneChildren(itemObject.transform, "ItemInfo/ItemDesc/ItemCount", true);
            TextMeshSetter.SetText(itemObject.transform, "ItemInfo/ItemDesc/ItemCount/ItemCountText", attendanceReward.ItemCount.ToString());
        }
        else
        {
            GameObjectActiveSetter.SetActiveOneChildren(itemObject.transform, "ItemInfo/ItemDesc/StarLevel", true);
            string starLevelText = string.Empty;
            if (starLevelRange.x == starLevelRange.y)
            {
                starLevelText = ((int)starLevelRange.x).ToString();
            }
            else
            {
                starLevelText = ((int)starLevelRange.x).ToString() + "-" + ((int)starLevelRange.y).ToString();
            }
            TextMeshSetter.SetText(itemObject.transform, "ItemInfo/ItemDesc/StarLevel/StarLevelText", starLevelText);
        }

        // State
        GameObjectActiveSetter.SetActiveOneChildren(itemObject.transform, "State/" + rewardState, true);

        return itemObject;
    }
}
