/*
 * Shows the troop-battle leaderboard menu, with friends, total and reward-info tabs, a panel with
 * the local player's own standing, and a way to visit the troop of any listed user. Start builds
 * MyScore from the local user data, hooks up the touch scroller and requests the top rankers. Each
 * ranking callback copies the cached lists from AttackOnRanking, zeroes entries from an earlier
 * week revision, computes ranks, and spawns one scrolling line per ranker under
 * RankingGroupObject. Switching tabs destroys the current group before requesting the other list.
 * Visit buttons carry the ranker's user id, which either reuses the last fetched UserData or posts
 * a visit request and opens the troop menu from the reply.
 */
using System.Collections.Generic;
using UnityEngine;

public class RankingMenu : MainMenuBase
{
    /// <summary>
    /// One leaderboard row. The menu edits copies of these rows, never the cached entries.
    /// </summary>
    public class Ranker
    {
        public ulong user_id = 0;
        public string battle_revision = string.Empty;
        public int battle_point = 0;
        public int battle_win = 0;
        public int battle_lose = 0;
        public int battle_tier_index = 0;
        public string user_name = string.Empty;
        public int user_character_info_id = 0;
        public int user_star_level = 0;
        public int rank = 0;

        public Ranker() {}

        public void Init()
        {
            user_id = 0;
            battle_revision = string.Empty;
            battle_point = 0;
            battle_win = 0;
            battle_lose = 0;
            battle_tier_index = 0;
            user_name = string.Empty;
            user_character_info_id = 0;
            // Init resets the star level to 1, not the field default of 0, matching the fallback
            // InitMyScore uses when no character is found.
            user_star_level = 1;
            rank = 0;
        }

        /// <summary>
        /// Every field is a value type or an immutable string, so the memberwise clone is
        /// independent. Zeroing and ranking the copy leave the cached ranker untouched.
        /// </summary>
        public Ranker ShallowCopy()
        {
            return (Ranker)(MemberwiseClone());
        }
    }

    public GameObject RankingMenuPrefabs;
    public GameObject TroopMenuPrefabs;

    private GameObject RankingGroupObject;
    private UserData VisitingUserData;

    /// <summary>
    /// Vertical gap between ranking lines. Line n is lowered by n times this value, and the scroll
    /// size is the line count times this value.
    /// </summary>
    public float RankingLineInterval = 0.0f;

    /// <summary>
    /// Both lists are replaced with fresh copies on every ranking callback.
    /// </summary>
    private List<Ranker> FriendsRankingList = new List<Ranker>();
    private List<Ranker> TotalRankingList = new List<Ranker>();
    /// <summary>
    /// Built once in Start. It is not refreshed when a tab changes.
    /// </summary>
    private Ranker MyScore;

    private const int MaxRankingIconCount = 3;

    private TouchScroller TouchScrollerComponent;

    private void Awake()
    {
        SetTicketBattleId("troop_battle");
    }

    public override void Start()
    {
        base.Start();

        // Runs before InitMyScore and UpdateMyRankingInfo, which both read the local user data.
        GameInfo.RefreshLocalUserDataOnEnter();

        InitMyScore();

        TouchScrollerComponent = GetComponent<TouchScroller>();

        TouchScrollerComponent.SetTouchScrollerButtonDelegate(OnTouchScrollerButton);

        GuiRegionManager.ActiveRegion(TouchScrollerComponent.PanelRegion, true);

        SpawnSubMenuTopBar();

        // The total tab is the first list shown.
        RequestTopRankers();

        // Needs MyScore, so it must come after InitMyScore.
        UpdateMyRankingInfo();
    }

    private void Update()
    {
        CheckUiInput();

        UpdateRankingTime();
    }

    private void UpdateRankingTime()
    {
        AttackOnServerEventTimeChecker attackOnServerEventTimeChecker = AttackOnServerEventTimeChecker.GetAttackOnServerEventTimeChecker();

        // The rest time is rounded up to whole seconds, so 59.2 seconds displays as 60. This runs
        // every frame.
        int restTime = Mathf.CeilToInt(attackOnServerEventTimeChecker.GetWeekEventRestTime());
        string restTimeString = AttackOnServerEventTimeChecker.ConvertSecondsToDaysOrHoursString(restTime);

        TextMeshSetter.SetText(transform, "TabMenu/Time/TimeNumberText", restTimeString);
    }

    private void InitMyScore()
    {
        UserData myUserData = GameInfo.GetMyUserData();

        MyScore = new Ranker();

        MyScore.user_id = myUserData.GetUserId();
        MyScore.battle_revision = myUserData.DbTroopBattleInfo.battle_revision;
        MyScore.battle_point = myUserData.DbTroopBattleInfo.battle_point;
        MyScore.battle_tier_index = myUserData.DbTroopBattleInfo.battle_tier_index;
        MyScore.user_name = myUserData.DbLoginUserInfo.user_name;

        MyScore.user_character_info_id = 0;
        MyScore.user_star_level = 1;

        // If the user's selected character cannot be found, the defaults above stay: character
        // info id 0 and star level 1.
        DbCharacterInfo userCharacter = myUserData.FindCharacter(myUserData.DbUserInfo.user_character_id);
        if (userCharacter != null)
        {
            MyScore.user_character_info_id = userCharacter.character_info_id;
            MyScore.user_star_level = userCharacter.star_level;
        }
        MyScore.rank = myUserData.DbTroopBattleInfo.battle_rank_in_tier;

        // A stored revision that differs from the current week revision belongs to an earlier
        // week, so the player's standing is shown as zero. Win and lose counts are never copied
        // into MyScore; UpdateMyRankingInfo reads them from the user data directly.
        if (MyScore.battle_revision != ServerTimer.EventTimers.week.revision)
        {
            MyScore.battle_point = 0;
            MyScore.battle_tier_index = 0;
            MyScore.rank = 0;
            MyScore.battle_win = 0;
            MyScore.battle_lose = 0;
        }
    }

    private void SetButtonEnable(string buttonPath, bool enableButton)
    {
        Transform buttonTransform = transform.Find(buttonPath);

        if (buttonTransform != null)
        {
            GuiButton guiButton = buttonTransform.gameObject.GetComponent<GuiButton>();
            if (guiButton != null)
            {
                guiButton.SetButtonEnable(enableButton);
            }
        }
    }

    private void LateUpdate()
    {
        LevelManager.SortAllRenderers();
    }

    /// <summary>
    /// Scroller input is checked first, then MenuButton input is dispatched to OnButton. Update
    /// ignores the return value.
    /// </summary>
    private bool CheckUiInput()
    {
        if (TouchScrollerComponent != null)
        {
            TouchScrollerComponent.CheckUiInput();
        }

        if (GuiManager.CheckGuiInput("MenuButton", OnButton))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Acts only on release; presses do nothing.
    /// </summary>
    public void OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
    {
        if (!buttonDown)
        {
            OnButtonUp(guiButton);
        }
    }

    /// <summary>
    /// Each tab button returns early when it is already switched, so tapping the active tab does
    /// not refetch. The reward tab shows the RewardInfo panel and the two list tabs hide it. Any
    /// unhandled button id falls through to the base menu.
    /// </summary>
    public void OnButtonUp(GuiButton button)
    {
        if (button.ButtonId == "FriendsRankingButton")
        {
            if (button.ButtonIsSwitched)
                return;

            GuiButtonSetter.SetSwitchedStateOneChildren(transform, "TabMenu/TabButtons/" + button.ButtonId, true);

            GameObjectActiveSetter.SetActive(transform, "RewardInfo", false);

            OnFriendsRankingButton();
        }
        else if (button.ButtonId == "TotalRankingButton")
        {
            if (button.ButtonIsSwitched)
                return;

            GuiButtonSetter.SetSwitchedStateOneChildren(transform, "TabMenu/TabButtons/" + button.ButtonId, true);

            GameObjectActiveSetter.SetActive(transform, "RewardInfo", false);

            OnTotalRankingButton();
        }
        else if (button.ButtonId == "RewardInfoButton")
        {
            if (button.ButtonIsSwitched)
                return;

            GuiButtonSetter.SetSwitchedStateOneChildren(transform, "TabMenu/TabButtons/" + button.ButtonId, true);

            GameObjectActiveSetter.SetActive(transform, "RewardInfo", true);

            OnRewardInfoButton();
        }
        else if (button.ButtonId == "VisitButton")
        {
            OnVisitButton(button);
        }
        else
        {
            base.OnButtonUp(button);
        }
    }

    /// <summary>
    /// Does nothing if the tab or its GuiButton is missing.
    /// </summary>
    private void SetSwitchButton(string buttonId, bool switched)
    {
        Transform tabButton = this.transform.Find("TabMenu/TabButtons/" + buttonId);
        if (tabButton == null)
            return;

        GuiButton guiButton = tabButton.gameObject.GetComponent<GuiButton>();

        if (guiButton == null)
            return;

        guiButton.SetSwitchedState(switched);
    }

    /// <summary>
    /// When polling returns no packet, the callback runs at once with null and builds the list from
    /// the current cache. Otherwise the callback is attached to the root packet, and the root's
    /// last child packet is given to a wait dialog.
    /// </summary>
    private void RequestFriendsRanking()
    {
        AttackOnRanking attackOnRanking = AttackOnRanking.GetAttackOnRanking();

        HttpPacket httpPacket = attackOnRanking.PollingFriendsRanking();

        if (httpPacket == null)
        {
            on_complete_post_friends_ranking_get_result(null);
        }
        else
        {
            HttpToGameServer.GetRootHttpPacket().SendDelegatePacket(on_complete_post_friends_ranking_get_result, null, null);

            HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
            httpEventDialog.AddPostingObject(HttpToGameServer.GetRootHttpPacket().GetLastChildPacket().gameObject);
        }
    }

    /// <summary>
    /// A null source gives null, and an empty source gives an empty list. Each ranker is
    /// shallow-copied so later edits stay local.
    /// </summary>
    private List<Ranker> DuplicateRnakerList(List<Ranker> source)
    {
        if (source == null)
            return null;

        List<Ranker> target = new List<Ranker>();

        foreach (Ranker oneRanker in source)
        {
            target.Add(oneRanker.ShallowCopy());
        }

        return target;
    }

    private void PullDataFromCachedData()
    {
        AttackOnRanking attackOnRanking = AttackOnRanking.GetAttackOnRanking();

        FriendsRankingList = DuplicateRnakerList(attackOnRanking.GetCachedFriends());
        TotalRankingList = DuplicateRnakerList(attackOnRanking.GetCachedTotalRankers());
    }

    /// <summary>
    /// Works in three passes over the list.
    /// </summary>
    private void SortRanking(List<Ranker> rankerList)
    {
        UserData userData = GameInfo.GetMyUserData();

        foreach (Ranker oneRanker in rankerList)
        {
            // Rankers with an empty revision are left as they are.
            if (oneRanker.battle_revision == string.Empty)
                continue;

            if (oneRanker.battle_revision != ServerTimer.EventTimers.week.revision)
            {
                oneRanker.battle_point = 0;
                oneRanker.battle_tier_index = 0;
                oneRanker.rank = 0;
                oneRanker.battle_win = 0;
                oneRanker.battle_lose = 0;
            }
        }

        // Competition ranking: each rank is 1 plus the number of entries with strictly more
        // points, so ties share a rank. For example, points 500, 300, 300 and 100 give ranks 1, 2,
        // 2 and 4. The pass is quadratic in list length.
        for (int i = 0; i < rankerList.Count; i++)
        {
            rankerList[i].rank = 1;
            for (int j = 0; j < rankerList.Count; j++)
            {
                if (rankerList[i].battle_point < rankerList[j].battle_point)
                    rankerList[i].rank++;
            }
        }

        // Sorts by points, highest first, because y is compared against x. List.Sort is not
        // stable, so the order among equal points is not fixed.
        rankerList.Sort((x, y) => { return BasicCompare.CompareFloat(y.battle_point, x.battle_point); });
    }

    private void on_complete_post_friends_ranking_get_result(HttpPacket httpPacket)
    {
        PullDataFromCachedData();

        // The player's own score is appended so it appears among friends. MyScore is the same
        // object, not a copy, so SortRanking overwrites MyScore.rank with the friends rank. The
        // MyInfo panel filled in Start is not redrawn.
        FriendsRankingList.Add(MyScore);

        UserData userData = GameInfo.GetMyUserData();
        SortRanking(FriendsRankingList);

        SpawnRankingGroup(FriendsRankingList);
    }

    /// <summary>
    /// Returns a new clone of RankingIcons/Icon plus the index, or null when the prefab or that
    /// child is missing. The caller owns the clone.
    /// </summary>
    private GameObject SpawnRankingIcon(int rankingIconIndex)
    {
        if (RankingMenuPrefabs == null)
            return null;

        Transform iconTransform = RankingMenuPrefabs.transform.Find("RankingIcons/Icon" + rankingIconIndex);
        if (iconTransform == null)
            return null;

        GameObject iconObject = (GameObject)Instantiate(iconTransform.gameObject);

        return iconObject;
    }

    /// <summary>
    /// Replaces any existing group with a fresh clone of the RankingGroup prefab and registers it
    /// with the scroller. It then adds one positioned RankingLine clone per ranker, in list order.
    /// If RankingLine is missing, the group stays empty and the scroll size is not reset.
    /// </summary>
    private void SpawnRankingGroup(List<Ranker> rankingList)
    {
        if (RankingGroupObject != null)
        {
            Destroy(RankingGroupObject);
            RankingGroupObject = null;
        }

        if (RankingMenuPrefabs == null)
            return;

        Transform rankingGroupTransform = RankingMenuPrefabs.transform.Find("RankingGroup");
        if (rankingGroupTransform == null)
            return;

        RankingGroupObject = (GameObject)Instantiate(rankingGroupTransform.gameObject);

        if (TouchScrollerComponent != null)
        {
            TouchScrollerComponent.SetScrollingTouchButton(RankingGroupObject);
        }

        Transform rankingLineTransform = RankingMenuPrefabs.transform.Find("RankingLine");
        if (rankingLineTransform == null)
            return;

        int lineIndex = 0;
        foreach (Ranker oneRanker in rankingList)
        {
            GameObject rankingLineObject = (GameObject)Instantiate(rankingLineTransform.gameObject);
            // Each line is named after the user id.
            rankingLineObject.name = oneRanker.user_id.ToString();

            if (rankingLineObject == null)
                return;

            TextMeshSetter.SetText(rankingLineObject.transform, "UserRankingText", oneRanker.rank.ToString("N0"));
            TextMeshSetter.SetText(rankingLineObject.transform, "UserNameText", oneRanker.user_name);
            TextMeshSetter.SetText(rankingLineObject.transform, "BattlePointText", oneRanker.battle_point.ToString("N0"));
            TextMeshSetter.SetText(rankingLineObject.transform, "RankNumberText", oneRanker.rank.ToString("N0"));

            // The user id is stored on the line's VisitButton; OnVisitButton parses it back.
            GuiButtonSetter.SetButtonUserExtendedId(rankingLineObject.transform, "VisitButton", oneRanker.user_id.ToString());

            Transform characterInfoTransform = rankingLineObject.transform.Find("CharacterInfo/CharacterIcon");
            if (characterInfoTransform != null)
            {
                string characterInfoName = Rules.GetRules().characters_ids.FindCharacterInfoName(oneRanker.user_character_info_id);
                GameObject characterIconObject = GuiCharacterSpawner.SpawnCharacterHeadIcon(characterInfoName, oneRanker.user_star_level);
                if (characterIconObject != null)
                {
                    LocalTransformData.AttachKeepingLocal(characterIconObject.transform, characterInfoTransform);
                }
            }

            Transform leaguesTransform = rankingLineObject.transform.Find("Leagues");
            if (leaguesTransform != null)
            {
                string battleTierId = AttackOnLevels.TroopBattleTierIndexToTierId(oneRanker.battle_tier_index);
                // All league badges are hidden first, then the child named by the tier id is
                // shown, so at most one badge is visible.
                GameObjectActiveSetter.SetActiveChildren(leaguesTransform, false);
                GameObjectActiveSetter.SetActive(leaguesTransform, battleTierId, true);
            }

            Vector3 localPosition = rankingLineObject.transform.localPosition;
            // With an interval of 1.5, the fourth line (index 3) is lowered by 4.5.
            localPosition.y -= RankingLineInterval * lineIndex;
            rankingLineObject.transform.localPosition = localPosition;

            // The offset is set on the local position before parenting, and relies on
            // AttachKeepingLocal to keep it under the group.
            LocalTransformData.AttachKeepingLocal(rankingLineObject.transform, RankingGroupObject.transform);

            lineIndex++;
        }

        if (TouchScrollerComponent != null)
        {
            // With 10 lines and an interval of 1.5, the scroll size is 15. The scroll point and
            // velocity are reset so the new list starts at the top.
            TouchScrollerComponent.SetScrollingSize(Mathf.Abs(lineIndex * -RankingLineInterval));
            TouchScrollerComponent.ResetScrollingPoint();
            TouchScrollerComponent.ResetScrollingVelocity();
        }
    }

    /// <summary>
    /// Same null-packet and wait-dialog flow as RequestFriendsRanking, but for the top-ranker list.
    /// </summary>
    private void RequestTopRankers()
    {
        AttackOnRanking attackOnRanking = AttackOnRanking.GetAttackOnRanking();

        HttpPacket httpPacket = attackOnRanking.PollingTopRankersRanking();

        if (httpPacket == null)
        {
            on_complete_ranking_users_result(null);
        }
        else
        {
            HttpToGameServer.GetRootHttpPacket().SendDelegatePacket(on_complete_ranking_users_result, null, null);

            HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
            httpEventDialog.AddPostingObject(HttpToGameServer.GetRootHttpPacket().GetLastChildPacket().gameObject);
        }
    }

    /// <summary>
    /// Unlike the friends list, the total list does not get MyScore added.
    /// </summary>
    private void on_complete_ranking_users_result(HttpPacket httpPacket)
    {
        PullDataFromCachedData();
        SortRanking(TotalRankingList);

        SpawnRankingGroup(TotalRankingList);
    }

    /// <summary>
    /// The old list is destroyed right away so it is not shown while the new request is pending.
    /// </summary>
    private void OnFriendsRankingButton()
    {
        if (RankingGroupObject != null && RankingGroupObject != null)
        {
            Destroy(RankingGroupObject);
            RankingGroupObject = null;
        }

        RequestFriendsRanking();
    }

    private void OnTotalRankingButton()
    {
        if (RankingGroupObject != null && RankingGroupObject != null)
        {
            Destroy(RankingGroupObject);
            RankingGroupObject = null;
        }

        RequestTopRankers();
    }

    /// <summary>
    /// Only clears the list; OnButtonUp shows the RewardInfo panel.
    /// </summary>
    private void OnRewardInfoButton()
    {
        if (RankingGroupObject != null && RankingGroupObject != null)
        {
            Destroy(RankingGroupObject);
            RankingGroupObject = null;
        }
    }

    private void UpdateMyRankingInfo()
    {
        UserData userData = GameInfo.GetMyUserData();

        TextMeshSetter.SetText(transform, "MyInfo/UserNameText", MyScore.user_name);
        TextMeshSetter.SetText(transform, "MyInfo/BattlePointText", MyScore.battle_point.ToString("N0"));
        TextMeshSetter.SetText(transform, "MyInfo/RankNumberText", MyScore.rank.ToString("N0"));
        // Win and lose counts come from the user data even in a stale week, while points, rank and
        // tier come from the zeroed MyScore.
        TextMeshSetter.SetText(transform, "MyInfo/WinNumberText", userData.DbTroopBattleInfo.battle_win.ToString("N0"));
        TextMeshSetter.SetText(transform, "MyInfo/LoseNumberText", userData.DbTroopBattleInfo.battle_lose.ToString("N0"));

        string battleTierId = AttackOnLevels.TroopBattleTierIndexToTierId(MyScore.battle_tier_index);
        // Activates the badge under MyInfo/Leagues that is named by the tier id.
        GameObjectActiveSetter.SetActiveOneChildren(transform, "MyInfo/Leagues/" + battleTierId, true);

        string battleRewardId = string.Empty;
        int battleRewardPieces = 0;

        // The reward is looked up only for the current week revision, from tier, points, wins,
        // rank in tier and user count in tier. Otherwise the piece count stays 0 and shows as "0".
        if (userData.DbTroopBattleInfo.battle_revision == ServerTimer.EventTimers.week.revision)
        {
            Rules.GetRules().levels_battle_weekly_rewards.FindMatchedReward(battleTierId, MyScore.battle_point, userData.DbTroopBattleInfo.battle_win, userData.DbTroopBattleInfo.battle_rank_in_tier, userData.DbTroopBattleInfo.battle_user_count_in_tier, out battleRewardId, out battleRewardPieces);
        }

        TextMeshSetter.SetText(transform, "MyInfo/RewardText/NumberText", battleRewardPieces.ToString());

        string characterInfoName = Rules.GetRules().characters_ids.FindCharacterInfoName(MyScore.user_character_info_id);
        GameObject characterIconObject = GuiCharacterSpawner.SpawnCharacterHeadIcon(characterInfoName, MyScore.user_star_level);
        if (characterIconObject != null)
        {
            LocalTransformData.AttachKeepingLocal(characterIconObject.transform, transform.Find("MyInfo/CharacterInfo/CharacterIcon"));
        }
    }

    /// <summary>
    /// Deactivates the scroller's panel region activated in Start and destroys the list before the
    /// base teardown.
    /// </summary>
    protected override void DestroyAllMenuObjects()
    {
        if (TouchScrollerComponent != null)
        {
            GuiRegionManager.ActiveRegion(TouchScrollerComponent.PanelRegion, false);
        }

        if (RankingGroupObject != null)
        {
            Destroy(RankingGroupObject);
            RankingGroupObject = null;
        }

        base.DestroyAllMenuObjects();
    }

    public override void SetActiveMenu(bool activeMenu)
    {
        // Before the menu is hidden, the list group and the RankingScrollButton region are handed
        // to the base backup calls.
        if (!activeMenu)
        {
            BackupActiveObject(RankingGroupObject);
            BackupRegion("RankingScrollButton");
        }

        base.SetActiveMenu(activeMenu);
    }

    /// <summary>
    /// Buttons inside the scrolled lines, such as VisitButton, arrive here. Presses are dropped,
    /// and releases go through OnButton to OnButtonUp.
    /// </summary>
    private void OnTouchScrollerButton(TouchScroller touchScroller, GuiButton button, bool buttonDown, object paramObject)
    {
        if (buttonDown)
            return;

        OnButton(button, buttonDown, paramObject);
    }

    private void SpawnVisitMenu(UserData visitingUserData)
    {
        if (TroopMenuPrefabs == null)
            return;

        // The visited user's data is passed as the parameter object that OnSpawnedGoingMenu
        // receives.
        GoMainMenuBase(TroopMenuPrefabs, string.Empty, visitingUserData);
    }

    protected override void OnSpawnedGoingMenu(MainMenuBase mainMenuBase, string menuId, object paramObject)
    {
        // Casts directly, so the spawned menu must be a TroopMenu and the parameter a UserData.
        // The troop menu gets that user's troop_battle character ids.
        TroopMenu troopMenu = (TroopMenu)mainMenuBase;
        UserData userData = (UserData)paramObject;
        troopMenu.SetDisplayUserData(userData, userData.DbBattleCharacters.FindBattleInCharacterIds("troop_battle"));
    }

    private void OnVisitButton(GuiButton button)
    {
        // If the last fetched user matches this button's id, the menu opens without a new request.
        if (VisitingUserData != null)
        {
            if (VisitingUserData.GetUserId().ToString() == button.UserExtendId)
            {
                SpawnVisitMenu(VisitingUserData);
                return;
            }
        }

        ulong visitUserId = 0;

        // An id that does not parse as an unsigned number leaves the button with no effect.
        if (!ulong.TryParse(button.UserExtendId, out visitUserId))
            return;

        JSONObject postParam = new JSONObject();
        postParam.AddField("user_id", visitUserId);
        postParam.AddField("visitor_id", GameInfo.GetMyUserId());

        // Posts the visited user id and the local user's id, with the reply handled by
        // on_recv_users_user_visit.
        HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/users/user/visit", postParam, on_recv_users_user_visit, gameObject, null);
        HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
        httpEventDialog.AddPostingObject(httpPacket.gameObject);
    }

    private void on_recv_users_user_visit(HttpPacket httpPacket)
    {
        WWW www = httpPacket.Www;
        string strWww = www.text;

        JSONObject responseObject = new JSONObject(strWww);
        // The parsed user is kept, so visiting the same ranker again skips the request. A null
        // result opens nothing.
        VisitingUserData = TroopBattleMatchingMenu.ReceiveVisitUserData(responseObject);

        if (VisitingUserData == null)
            return;

        SpawnVisitMenu(VisitingUserData);
    }
}
