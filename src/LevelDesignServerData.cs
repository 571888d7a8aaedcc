/*
 * Builds the JSON rule data sent to the server for experience curves, items and their class
 * groupings, level rewards and drop rates, skills, soulstones, products and quests. Each RuleBase
 * class names its rule through GetRuleName and builds it from factory prefabs and from named
 * sub-rules fetched with MakeSubRule. Each SubRuleBase component turns its own inspector-set
 * fields into JSON in MakeServerRule. Some components also answer runtime lookups, such as mapping
 * experience to a level and a progress ratio, or a weekly ranking to a reward. The item, class and
 * skill exports skip null entries, missing prefabs and missing components, while the product,
 * level and quest exports return null when their source data is absent.
 */
using UnityEngine;
using System.Collections.Generic;


public class rule_experiences_char_exps : SubRuleBase
{
    /// <summary>
    /// Experience thresholds where the index is the character level. The lookups below treat the
    /// values as ascending totals: each value is the experience at which its level is reached.
    /// </summary>
    public List<int> LevelExperiences;

    public rule_experiences_char_exps()
    {
    }

    /// <summary>
    /// Writes the thresholds as a flat JSON array in index order, so the position in the array
    /// matches the level index used by the lookups below.
    /// </summary>
    public override JSONObject MakeServerRule()
    {
        JSONObject ret = new JSONObject(JSONObject.Type.ARRAY);
        for (int i = 0; i < LevelExperiences.Count; i++)
        {
            ret.list.Add(new JSONObject(LevelExperiences[i]));
        }

        return ret;
    }

    private void Awake()
    {
        // Turning the component off stops Unity from running its per-frame callbacks, so the
        // object only serves as a data holder and export source.
        this.enabled = false;
    }

    /// <summary>
    /// Reads the list directly by level. Any level at or past the end of the list yields 0 instead
    /// of an index error.
    /// </summary>
    public int ComputeCharacterLevelExperience(int characterLevel)
    {
        if (characterLevel < LevelExperiences.Count)
        {
            return LevelExperiences[characterLevel];
        }
        else
        {
            return 0;
        }
    }


    /// <summary>
    /// Returns the highest level whose threshold does not exceed the experience, plus the progress
    /// toward the next level. Example with thresholds [0,100,250,450] and 180 experience: the scan
    /// skips 450 and 250, stops at 100, and returns level 1 with ratio 80/150 ≈ 0.53.
    /// </summary>
    public int FindExperienceCharacterLevel(int experience, out float ratioInLevel)
    {
        ratioInLevel = 0f;
        // Scanning from the top means the first threshold that is not above the experience gives
        // the highest level reached, as long as the values are ascending.
        for (int i = LevelExperiences.Count - 1; i >= 0; i--)
        {
            int levelExp = LevelExperiences[i];
            if (levelExp <= experience)
            {
                // The last level has no next threshold to measure against, so it always reports a
                // full bar of 1.
                if (i == LevelExperiences.Count - 1)
                {
                    ratioInLevel = 1f;
                }
                else
                {
                    int curPoint = experience - LevelExperiences[i];
                    // This is the width of the current level's band, from its own threshold to the
                    // next one.
                    int maxPoint = LevelExperiences[i + 1] - LevelExperiences[i];
                    ratioInLevel = (float)curPoint / (float)maxPoint;
                }
                return i;
            }
        }
        // Experience below every threshold, or an empty list, ends here with level 0 and ratio 0.
        return 0;
    }
}

/// <summary>
/// Experience curve for the user level. It uses the same array export and the same top-down lookup
/// as the character curve, and adds a max-level check.
/// </summary>
public class rule_experiences_user_exps : SubRuleBase
{
    // UNITY COMPONENT

    public List<int> LevelExperiences = new List<int>();

    // PUBLIC METHODS

    public rule_experiences_user_exps()
    {
    }

    public override JSONObject MakeServerRule()
    {
        JSONObject ret = new JSONObject(JSONObject.Type.ARRAY);
        for (int i = 0; i < LevelExperiences.Count; i++)
        {
            ret.list.Add(new JSONObject(LevelExperiences[i]));
        }

        return ret;
    }

    /// <summary>
    /// This works the same way as FindExperienceCharacterLevel. With thresholds [0,100,250], 300
    /// experience returns level 2 with ratio 1, and 50 experience returns level 0 with ratio 0.5.
    /// </summary>
    public int FindExperienceUserLevel(int userExperience, out float ratioInLevel)
    {
        ratioInLevel = 0f;
        int exp = userExperience;

        for (int i = LevelExperiences.Count - 1; i >= 0; i--)
        {
            int levelExp = LevelExperiences[i];
            if (levelExp <= exp)
            {
                if (i == LevelExperiences.Count - 1)
                {
                    ratioInLevel = 1f;
                }
                else
                {
                    int curPoint = exp - LevelExperiences[i];
                    int maxPoint = LevelExperiences[i + 1] - LevelExperiences[i];
                    ratioInLevel = (float)curPoint / (float)maxPoint;
                }
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Returns true once the level reaches the last index. For example, with 30 thresholds, level
    /// 29 or higher counts as full. An empty list makes every level from -1 upward count as full.
    /// </summary>
    public bool IsFullUserLevel(int userLevel)
    {
        int maxLevel = LevelExperiences.Count - 1;
        if (maxLevel <= userLevel)
        {
            return true;
        }
        return false;
    }
}

public class rule_items : RuleBase
{
    public rule_items()
    {
    }

    public override string GetRuleName()
    {
        return "items";
    }

    /// <summary>
    /// Puts three things under one object: each item's JSON keyed by prefab name, the regen items
    /// that refill on a user level-up, and the "classes" sub-rule.
    /// </summary>
    public override JSONObject MakeServerRule()
    {
        JSONObject json = new JSONObject();

        // ItemInfo
        // thers is no rule for ItemInfo

        // items
        json.AddField("items", ExportItemToItemDbRuleJsonData());

        // regen_items
        json.AddField("regen_items_on_user_level", ExportRegenItemsOnUserLevel());

        // classes
        json.AddField("classes", MakeSubRule("classes"));

        return json;
    }

    /// <summary>
    /// Builds an array, in factory order, of the JSON for each Item_Regen prefab flagged
    /// FillOnUserLevelUp. Null entries, prefabs that failed to load, and prefabs without the
    /// component are skipped.
    /// </summary>
    private JSONObject ExportRegenItemsOnUserLevel()
    {
        var factory = ItemFactory.GetFactory();
        var allItems = factory.LoadAll();
        var json = new JSONObject(JSONObject.Type.ARRAY);
        foreach (var prefabInfo in allItems)
        {
            if (prefabInfo == null)
                continue;

            if (prefabInfo.Prefab == null)
                continue;

            var regen = prefabInfo.Prefab.GetComponent<Item_Regen>();
            if (regen == null)
                continue;

            if (!regen.FillOnUserLevelUp)
                continue;

            var itemRegenJson = regen.ToItemDbRuleJsonData();
            json.Add(itemRegenJson);
        }
        return json;
    }

    /// <summary>
    /// Each Item's JSON is keyed by its GameObject name, the same name used in the class groupings
    /// and product data.
    /// </summary>
    private JSONObject ExportItemToItemDbRuleJsonData()
    {
        var factory = ItemFactory.GetFactory();
        var allItems = factory.LoadAll();
        var json = new JSONObject();
        foreach (var prefabInfo in allItems)
        {
            if (prefabInfo == null)
                continue;

            if (prefabInfo.Prefab == null)
                continue;

            var item = prefabInfo.Prefab.GetComponent<Item>();
            if (item == null)
                continue;

            var itemJson = item.ToItemDbRuleJsonData();
            json.AddField(item.gameObject.name, itemJson);
        }
        return json;
    }
}

/// <summary>
/// Groups item prefab names by class type, then by subclass, then by star level, and gives the
/// server one object per class type.
/// </summary>
public class rule_items_classes : SubRuleBase
{
    [System.Serializable]
    public class StarFamilyData
    {
        /// <summary>
        /// This is a star level from 1 to MAX_STAR_LEVEL, and it becomes the text key of its bucket
        /// in the export.
        /// </summary>
        public int StarLevel;
        public List<string> Items = new List<string>(); // UnitId[]
    }

    [System.Serializable]
    public class ItemSubClass // array<item_class>
    {
        // UNITY COMPONENTS

        public string ItemClassType = string.Empty;
        public string ItemSubClassType = string.Empty;

        /// <summary>
        /// After MakeItemClass runs, this list holds exactly one entry for each star level from 1
        /// to MAX_STAR_LEVEL, in ascending order.
        /// </summary>
        public List<StarFamilyData> StarLevels = new List<StarFamilyData>(); // key: star_level(Int), value: array<UnitId>
        /// <summary>
        /// Every prefab matching the class and subclass is listed once here, whatever its star
        /// levels.
        /// </summary>
        public List<string> Items = new List<string>();
        /// <summary>
        /// Rebuilds both lists from scratch for one class and subclass pair, so calling it again on
        /// the same object replaces the earlier result instead of adding to it.
        /// </summary>
        public void MakeItemClass(string itemClassType, string itemSubClassType, List<PrefabInfo> allItemPrefabs)
        {
            ItemClassType = itemClassType;
            ItemSubClassType = itemSubClassType;

            StarLevels.Clear();
            Items.Clear();

            // The lists were just cleared, so this adds one empty bucket for each star level from
            // 1 to 6 in order. Because of this, the Find inside the item loop below always finds a
            // bucket.
            for (int i = 0; i < MAX_STAR_LEVEL; ++i)
            {
                int starLevel = i + 1;
                var res = StarLevels.Find(x => x.StarLevel == starLevel);
                if (res == null)
                {
                    var starLevelData = new StarFamilyData();
                    starLevelData.StarLevel = starLevel;
                    StarLevels.Add(starLevelData);
                }
            }

            foreach (PrefabInfo info in allItemPrefabs)
            {
                // Like the item export, this path skips null entries and missing prefabs.
                if (info == null || info.Prefab == null)
                    continue;

                Item item = info.Prefab.GetComponent<Item>();
                if (item == null)
                    continue;

                // An item is grouped only when both its class type and its subclass type match
                // exactly.
                if (item.GetItemClassType() != itemClassType)
                    continue;
                
                if (item.GetItemSubClassType() != itemSubClassType)
                    continue;

                // An item is added under every star level it reports through HasStarLevel, so one
                // name can appear in several buckets.
                for (int i = 0; i < MAX_STAR_LEVEL; ++i)
                {
                    int starLevel = i + 1;

                    if (item.HasStarLevel(starLevel))
                    {
                        var starLevelData = StarLevels.Find(x => x.StarLevel == starLevel);

                        // check wrong data
                        if (starLevelData.Items.Find(x => x == item.name) != null)
                        {
                            continue;
                        }

                        starLevelData.Items.Add(item.name);
                    }
                }

                Items.Add(item.name);
            }
        }

        /// <summary>
        /// StarLevels becomes an object keyed by the star number as text ("1" to "6"), with each
        /// value an array of item names. Items stays a flat array.
        /// </summary>
        public JSONObject ExportToServerRule()
        {
            JSONObject result = new JSONObject();
            result.AddField("ItemClassType", ItemClassType);
            result.AddField("ItemSubClassType", ItemSubClassType);

            JSONObject starLevelRules = new JSONObject();
            result.AddField("StarLevels", starLevelRules);
            for (int i = 0; i < StarLevels.Count; ++i)
            {
                JSONObject rule = new JSONObject(JSONObject.Type.ARRAY);
                starLevelRules.AddField(StarLevels[i].StarLevel.ToString(), rule);
                foreach (string itemName in StarLevels[i].Items)
                {
                    rule.list.Add(JSONObject.StringObject(itemName));
                }
            }

            JSONObject items = new JSONObject(JSONObject.Type.ARRAY);
            result.AddField("Items", items);
            foreach (string itemName in Items)
            {
                items.list.Add(JSONObject.StringObject(itemName));
            }

            return result;
        }
    }

    /// <summary>
    /// Star levels run from 1 up to and including this value. Both the bucket setup and the
    /// per-item star check loop up to it.
    /// </summary>
    public const int MAX_STAR_LEVEL = 6;

    // PUBLIC METHODS

    public rule_items_classes()
    {
    }

    /// <summary>
    /// Returns the distinct subclass types found for one class, in order of first appearance. Each
    /// one later gets its own ItemSubClass build.
    /// </summary>
    private List<string> FindSubClasses(string itemClassType, List<PrefabInfo> allItemPrefabs)
    {
        List<string> subClasses = new List<string>();
        foreach (PrefabInfo itemInfo in allItemPrefabs)
        {
            // Null entries, missing prefabs and prefabs without an Item component are skipped.
            if (itemInfo == null || itemInfo.Prefab == null)
                continue;

            var item = itemInfo.Prefab.GetComponent<Item>();
            if (item == null)
                continue;

            if (item.GetItemClassType() == itemClassType)
            {
                string subClass = item.GetItemSubClassType();

                // FindIndex returns -1 when the subclass is not yet in the list, so each subclass
                // is added only once.
                var iter = subClasses.FindIndex(x => x == subClass);
                if (iter == -1)
                {
                    subClasses.Add(subClass);
                }
            }
        }

        return subClasses;
    }

    /// <summary>
    /// Each subclass scans the whole prefab list again inside MakeItemClass. The keys are unique
    /// because FindSubClasses has already removed duplicates.
    /// </summary>
    private JSONObject MakeItemClassToJsonObject(string itemClassType, List<PrefabInfo> allItemPrefabs)
    {
        JSONObject jsonObject = new JSONObject();

        List<string> subClasses = FindSubClasses(itemClassType, allItemPrefabs);
        foreach (string subClass in subClasses)
        {
            var newItemType = new ItemSubClass();
            newItemType.MakeItemClass(itemClassType, subClass, allItemPrefabs);
            JSONObject jsonSubItemClass = newItemType.ExportToServerRule();
            jsonObject.AddField(newItemType.ItemSubClassType, jsonSubItemClass);
        }

        return jsonObject;
    }

    /// <summary>
    /// Loads the prefab list once and reuses it for the three fixed class types. A class type with
    /// no matching items exports an empty object.
    /// </summary>
    public override JSONObject MakeServerRule()
    {
        JSONObject jsonObject = new JSONObject();
        var itemFactory = ItemFactory.GetFactory();
        List<PrefabInfo> allItemPrefabs = itemFactory.LoadAll();
        jsonObject.AddField("ItemClass_Weapon", MakeItemClassToJsonObject("ItemClass_Weapon", allItemPrefabs));
        jsonObject.AddField("ItemClass_Character", MakeItemClassToJsonObject("ItemClass_Character", allItemPrefabs));
        jsonObject.AddField("ItemClass_Regen", MakeItemClassToJsonObject("ItemClass_Regen", allItemPrefabs));

        return jsonObject;
    }
}

public class rule_levels : RuleBase
{
    public rule_levels()
    {
    }

    public override string GetRuleName()
    {
        return "levels";
    }
    /// <summary>
    /// Returns null when the LevelDesign_Game child is missing, so none of this rule is exported,
    /// sub-rules included. The battle data comes from that child, and the other fields come from
    /// the named sub-rules.
    /// </summary>
    public override JSONObject MakeServerRule()
    {
        var levelDesign = GetLevelDesign_Game();
        if (levelDesign == null)
        {
            return null;
        }

        var json = new JSONObject();
        var battles = levelDesign.MakeServerRule();
        json.AddField("reward_types", MakeSubRule("reward_types"));
        json.AddField("dropping_items", MakeSubRule("dropping_items"));
        json.AddField("battle_matching", MakeSubRule("battle_matching"));
        json.AddField("battles", battles);
        json.AddField("battle_weekly_rewards", MakeSubRule("battle_weekly_rewards"));

        return json;
    }

    /// <summary>
    /// Looks for a child transform named LevelDesign_Game. Returns null if that child is missing or
    /// if it has no LevelDesign_Game component.
    /// </summary>
    public LevelDesign_Game GetLevelDesign_Game()
    {
        var gameLevel = transform.Find("LevelDesign_Game");
        if (gameLevel == null)
        {
            return null;
        }

        var levelDesign = gameLevel.gameObject.GetComponent<LevelDesign_Game>();

        return levelDesign;
    }
}



public class rule_levels_battle_matching : SubRuleBase
{
    // UNITY COMPONENTS

    public Vector2 TroopBattleMatchingRange = Vector2.zero;

    // PUBLIC METHODS

    public rule_levels_battle_matching()
    {
    }

    public override JSONObject MakeServerRule()
    {
        JSONObject json = new JSONObject();
        // The Vector2 is written in range form through Vector2JSONObject.ToRangeJSONObject.
        json.AddField("TroopBattleMatchingRange", Vector2JSONObject.ToRangeJSONObject(TroopBattleMatchingRange));

        return json;
    }
}

public class rule_levels_battle_weekly_rewards : SubRuleBase
{
    [System.Serializable]
    public class RankedTierReward
    {
        /// <summary>
        /// A nonzero value makes this reward a cutoff on rank divided by ranked player count. Zero
        /// makes RankedNo an absolute rank cutoff instead.
        /// </summary>
        public float RankedPercent = 0f;
        /// <summary>
        /// This is only compared when RankedPercent is zero. A reward matches when the user's rank
        /// is at or below this number.
        /// </summary>
        public int RankedNo = 0;
        public string RewardItemId = string.Empty;
        public int RewardItemCount = 0;

        public RankedTierReward()
        {
        }

        public JSONObject ExportToServerRule()
        {
            JSONObject result = new JSONObject();

            result.AddField("RankedPercent", RankedPercent);
            result.AddField("RankedNo", RankedNo);
            result.AddField("RewardItemId", RewardItemId);
            result.AddField("RewardItemCount", RewardItemCount);

            return result;
        }
    }

    [System.Serializable]
    public class UnrankedTierReward
    {
        public string TierId = string.Empty;
        public string RewardItemId = string.Empty;
        public int RewardItemCount = 0;

        public UnrankedTierReward()
        {
        }

        public JSONObject ExportToServerRule()
        {
            JSONObject result = new JSONObject();

            result.AddField("TierId", TierId);
            result.AddField("RewardItemId", RewardItemId);
            result.AddField("RewardItemCount", RewardItemCount);

            return result;
        }
    }

    [System.Serializable]
    public class RankedTierRewardList
    {
        public string RankedTierId = string.Empty;
        public List<RankedTierReward> RankedTierRewards = new List<RankedTierReward>();

        public RankedTierRewardList()
        {
        }

        /// <summary>
        /// Ranked rewards stay an array, which keeps the list order that FindMatchedReward walks
        /// from first to last.
        /// </summary>
        public JSONObject ExportToServerRule()
        {
            JSONObject result = new JSONObject();

            result.AddField("RankedTierId", RankedTierId);
            
            JSONObject jsonRewards = new JSONObject(JSONObject.Type.ARRAY);
            result.AddField("RankedTierRewards", jsonRewards);

            foreach (RankedTierReward reward in RankedTierRewards)
            {
                jsonRewards.list.Add(reward.ExportToServerRule());
            }

            return result;
        }
    }  

    [System.Serializable]
    public class UnrankedTierRewardList
    {
        public List<UnrankedTierReward> UnrankedTierRewards = new List<UnrankedTierReward>();

        public UnrankedTierRewardList()
        {
        }

        /// <summary>
        /// Unranked rewards become an object keyed by TierId rather than an array.
        /// </summary>
        public JSONObject ExportToServerRule()
        {
            JSONObject result = new JSONObject();

            JSONObject jsonRewards = new JSONObject();
            result.AddField("UnrankedTierRewards", jsonRewards);

            foreach (UnrankedTierReward reward in UnrankedTierRewards)
            {
                jsonRewards.AddField(reward.TierId, reward.ExportToServerRule());
            }

            return result;
        }
    }   

    // UNITY COMPONENTS

    public int RewardMinWinCount = 0;
    /// <summary>
    /// Only users whose tier id equals RankedTierId are checked against these rewards. Every other
    /// tier goes to UnrankedTierRewardSet.
    /// </summary>
    public RankedTierRewardList RankedTierRewardSet = new RankedTierRewardList();
    public UnrankedTierRewardList UnrankedTierRewardSet = new UnrankedTierRewardList();

    // PUBLIC METHODS

    public rule_levels_battle_weekly_rewards()
    {
    }

    public override JSONObject MakeServerRule()
    {
        JSONObject result = new JSONObject();

        result.AddField("RewardMinWinCount", RewardMinWinCount);
        result.AddField("RankedTierRewardSet", RankedTierRewardSet.ExportToServerRule());
        result.AddField("UnrankedTierRewardSet", UnrankedTierRewardSet.ExportToServerRule());

        return result;
    }

    /// <summary>
    /// Works out one weekly reward. The outputs start empty and stay that way when no rule matches.
    /// Ranked users are matched by rank order, and everyone else by an exact tier id lookup.
    /// </summary>
    public void FindMatchedReward(string userTierId, int battlePoint, int winCount, int rankedNo, int rankedUserFullCount, out string rewardItemId, out int rewardItemCount)
    {
        rewardItemId = string.Empty;
        rewardItemCount = 0;

        if (winCount < RewardMinWinCount)
        {
            return;
        }

        if (userTierId == RankedTierRewardSet.RankedTierId)
        {
            RankedTierReward matchedReward = null;

            // A ranked player count of zero skips matching, so the user gets no reward and no
            // division by zero happens.
            if (rankedUserFullCount != 0)
            {
                // For example, rank 30 of 200 gives 0.15. Min caps the ratio at 1 when the rank is
                // greater than the count.
                float matchedRatio = (float)rankedNo / (float)rankedUserFullCount;
                matchedRatio = Mathf.Min(1.0f, matchedRatio);

                // The first matching reward wins, so list order decides the outcome. With rewards
                // {RankedNo 10}, {RankedPercent 0.1} and {RankedPercent 0.3}, rank 30 of 200 fails
                // 30 ≤ 10 and 0.15 ≤ 0.1, then matches 0.3.
                foreach (RankedTierReward reward in RankedTierRewardSet.RankedTierRewards)
                {
                    if (reward.RankedPercent == 0f)
                    {
                        // NORMAL

                        if (rankedNo <= reward.RankedNo)
                        {
                            matchedReward = reward;
                            break;
                        }
                        else
                        {
                            // FIND NEXT REWARD TIER
                        }
                    }
                    else
                    {
                        // USER

                        if (matchedRatio <= reward.RankedPercent)
                        {
                            matchedReward = reward;
                            break;
                        }
                        else
                        {
                            // FIND NEXT REWARD TIER
                        }
                    }
                }
            }
            else
            {
                // ERROR, CONTINUE THE LOGIC
            }

            // If no listed reward matches, for example a rank worse than every cutoff, the outputs
            // stay empty.
            if (matchedReward != null)
            {
                rewardItemId = matchedReward.RewardItemId;
                rewardItemCount = matchedReward.RewardItemCount;
            }
        }
        else
        {
            // The first entry with the user's tier id wins. If no entry has that id, the user gets
            // no reward.
            UnrankedTierReward reward = UnrankedTierRewardSet.UnrankedTierRewards.Find(x => x.TierId == userTierId);
            if (reward != null)
            {
                rewardItemId = reward.RewardItemId;
                rewardItemCount = reward.RewardItemCount;
            }
        }
    }
}

public class rule_levels_dropping_items : SubRuleBase
{
    public enum DROP_ITEM_TYPE
    {
        character,
        weapon,
        soulstone,
        gold,
        none
    }

    [System.Serializable]
    public class DropItemProbability
    {
        public DROP_ITEM_TYPE DropItemType;
        /// <summary>
        /// Exported as a plain array in list order. The JSON carries no indices, so the position in
        /// the list is all that separates the entries.
        /// </summary>
        public List<float> Probabilities = new List<float>(); // star_rule differ

        public DropItemProbability()
        {

        }

        public JSONObject ExportToJsonObject()
        {
            JSONObject result = new JSONObject(JSONObject.Type.ARRAY);

            for (int i = 0; i < Probabilities.Count; ++i)
            {
                result.Add(Probabilities[i]);
            }

            return result;
        }
    }

    public List<DropItemProbability> DropItemProbabilities = new List<DropItemProbability>();

    public rule_levels_dropping_items()
    {
    }

    /// <summary>
    /// Each probability list is keyed by the enum name of its DropItemType, for example "gold".
    /// </summary>
    public override JSONObject MakeServerRule()
    {
        JSONObject json = new JSONObject();
        JSONObject jsonDropItemProbabilities = new JSONObject();

        for (int i = 0; i < DropItemProbabilities.Count; ++i)
        {
            jsonDropItemProbabilities.AddField(DropItemProbabilities[i].DropItemType.ToString(), DropItemProbabilities[i].ExportToJsonObject());
        }
        json.AddField("drop_item_probabilities", jsonDropItemProbabilities);

        return json;
    }
}


/// <summary>
/// Holds a LevelDesign.MonsterStatusInfoData instance set in the inspector. It defines no export of
/// its own.
/// </summary>
public class rule_levels_monster_status : SubRuleBase
{
    public LevelDesign.MonsterStatusInfoData MonsterStatusInfo = new LevelDesign.MonsterStatusInfoData();

    // PUBLIC METHODS

    public rule_levels_monster_status()
    {
    }
}

public class rule_levels_reward_types : SubRuleBase
{
    [System.Serializable]
    public class StageRewardItemTypeData
    {
        public LevelDesign.STAGE_REWARD_TYPE RewardType;
        public string ItemNameId = string.Empty;
        public string ItemClass = string.Empty;
        public string ItemSubClass = string.Empty;
        /// <summary>
        /// This reuses the drop item enum from rule_levels_dropping_items and is exported as its
        /// enum name.
        /// </summary>
        public rule_levels_dropping_items.DROP_ITEM_TYPE DropItemType;

        public StageRewardItemTypeData()
        {
        }

        public JSONObject ExportToServerRule()
        {
            JSONObject json = new JSONObject();

            json.AddField("RewardType", this.RewardType.ToString());
            json.AddField("ItemNameId", this.ItemNameId);
            json.AddField("ItemClass", this.ItemClass);
            json.AddField("ItemSubClass", this.ItemSubClass);
            json.AddField("DropItemType", this.DropItemType.ToString());

            return json;
        }
    }

    public List<StageRewardItemTypeData> RewardItemTypes = new List<StageRewardItemTypeData>();

    public rule_levels_reward_types()
    {
    }

    /// <summary>
    /// Each entry is keyed by the enum name of its RewardType. The result is a single object, not
    /// an array.
    /// </summary>
    public override JSONObject MakeServerRule()
    {
        JSONObject jsonsRewardItemTypes = new JSONObject();

        for (int i = 0; i < RewardItemTypes.Count; ++i)
        {
            var rule = RewardItemTypes[i];
            jsonsRewardItemTypes.AddField(RewardItemTypes[i].RewardType.ToString(), rule.ExportToServerRule());
        }

        return jsonsRewardItemTypes;
    }

    /// <summary>
    /// Follows the path RuleFactory prefab "rule_levels", then child "reward_types", then its
    /// component, and returns the first entry for the reward type. It returns null if any step is
    /// missing or no entry matches.
    /// </summary>
    static public StageRewardItemTypeData RewardTypeToStageRewardItemTypeData(LevelDesign.STAGE_REWARD_TYPE rewardType)
    {
        RuleFactory factory = RuleFactory.GetFactory();
        var levels = factory.FindPrefab("rule_levels");
        if (levels == null)
            return null;

        var rewardTypes = levels.transform.Find("reward_types");
        if (rewardTypes == null)
            return null;

        var ruleRewardTypes = rewardTypes.gameObject.GetComponent<rule_levels_reward_types>();
        if (ruleRewardTypes == null)
            return null;

        return ruleRewardTypes.RewardItemTypes.Find(x => x.RewardType == rewardType);
    }
}

public class rule_skills : RuleBase
{
    public rule_skills()
    {
    }

    public override string GetRuleName()
    {
        return "skills";
    }

    public override JSONObject MakeServerRule()
    {
        JSONObject json = new JSONObject();

        // main skills
        json.AddField("main_skills", MakeSubRule("main_skills"));

        // soulstone skills
        json.AddField("socket_skills", MakeSubRule("socket_skills"));

        // SkillTrees
        json.AddField("SkillTrees", MakeJsonSkillTrees());
        return json;
    }

    /// <summary>
    /// Writes one object per skill tree, keyed by the tree's name. Each object holds IsSocketType
    /// and the level count, and socket trees also get a SocketTypeCondition object.
    /// </summary>
    private JSONObject MakeJsonSkillTrees()
    {
        var ret = new JSONObject();
        var treeFactory = SkillTreeFactory.GetFactory();
        var charFactory = CharacterFactory.GetFactory();
        var allTrees = treeFactory.LoadAll();
        foreach (PrefabInfo pi in allTrees)
        {
            if (pi.Prefab == null) continue;

            var skillTree = pi.Prefab.GetComponent<SkillTree>();
            if (skillTree == null) continue;

            var skillTreeJson = new JSONObject();
            skillTreeJson.AddField("IsSocketType", skillTree.IsSocketType);
            skillTreeJson.AddField("SkillLevelCount", skillTree.SkillTreeLevelList.Count);
            ret.AddField(skillTree.name, skillTreeJson);

            if (skillTree.IsSocketType)
            {
                // socket type

                if (skillTree.SocketTypeCondition.CharacterInfoName == string.Empty)
                    continue;

                // If the named character is not in the character factory, both names are logged
                // and the tree is left without a condition object.
                var charInfo = charFactory.FindPrefabComponent<CharacterInfo>(skillTree.SocketTypeCondition.CharacterInfoName);
                if (charInfo == null)
                {
                    Debug.Log("wrong skill tree: " + skillTree.name);
                    Debug.Log("wrong CharacterInfoName: " + skillTree.SocketTypeCondition.CharacterInfoName);
                    continue;
                }
                var SocketTypeCondition = new JSONObject();
                skillTreeJson.AddField("SocketTypeCondition", SocketTypeCondition);
                SocketTypeCondition.AddField("ShortSocketNameId", SkillTree.ToShortSocketNameId(skillTree.name));
                SocketTypeCondition.AddField("ClassType", charInfo.ClassType.ToString());
                SocketTypeCondition.AddField("CharacterInfoName", skillTree.SocketTypeCondition.CharacterInfoName);
                SocketTypeCondition.AddField("IsBaseClassCharacter", skillTree.SocketTypeCondition.IsClassBaseCondition);
                // The star range starts at the base star level and covers one step per tree level.
                // For example, base 3 with 4 levels gives (3, 7).
                var starRange = new Vector2();
                starRange.x = skillTree.SocketTypeCondition.BaseStarLevel;
                starRange.y = starRange.x + skillTree.SkillTreeLevelList.Count;
                SocketTypeCondition.AddField("StarLevelRange", Vector2JSONObject.ToRangeJSONObject(starRange));
            }
        }
        return ret;
    }
}

public class rule_skills_main_skills : SubRuleBase
{
    [System.Serializable]
    public class LevelUpCondition
    {
        public int StarLevel = 0;
        public int GoldCost = 0;

        public JSONObject ToJsonObject()
        {
            var ret = new JSONObject();
            ret.AddField("StarLevel", StarLevel);
            ret.AddField("GoldCost", GoldCost);
            return ret;
        }
    }

    public List<LevelUpCondition> LevelUpConditions = new List<LevelUpCondition>();

    /// <summary>
    /// Conditions are keyed by star level as text, for example "2". The whole set is nested under
    /// LevelUpConditions.
    /// </summary>
    public override JSONObject MakeServerRule()
    {
        JSONObject json = new JSONObject();
        var subJson = new JSONObject();
        json.AddField("LevelUpConditions", subJson);
        foreach (var cond in LevelUpConditions)
        {
            subJson.AddField(cond.StarLevel.ToString(), cond.ToJsonObject());
        }
        return json;
    }
}

public class rule_skills_socket_skills : SubRuleBase
{
    [System.Serializable]
    public class AttachCondition
    {
        public int StarLevel = 0;
        public int GoldCost = 0;

        public JSONObject ToJsonObject()
        {
            var ret = new JSONObject();
            ret.AddField("StarLevel", StarLevel);
            ret.AddField("GoldCost", GoldCost);
            return ret;
        }
    }

    public List<AttachCondition> AttachConditions = new List<AttachCondition>();

    public override JSONObject MakeServerRule()
    {
        JSONObject json = new JSONObject();
        json.AddField("AttachConditions", MakeAttachConditions());
        return json;
    }

    /// <summary>
    /// Keyed by star level as text, the same way the main skill LevelUpConditions are.
    /// </summary>
    public JSONObject MakeAttachConditions()
    {
        JSONObject ret = new JSONObject();
        foreach (var cond in AttachConditions)
        {
            ret.AddField(cond.StarLevel.ToString(), cond.ToJsonObject());
        }
        return ret;
    }
}

public class rule_soulstones : RuleBase
{
    /// <summary>
    /// Defaults to 6, the same number as MAX_STAR_LEVEL in rule_items_classes, but the two are
    /// separate values. It is exported as it is set.
    /// </summary>
    public int MaxSoulstoneStarLevel = 6;

    public rule_soulstones()
    {
    }

    public override string GetRuleName()
    {
        return "soulstones";
    }

    public override JSONObject MakeServerRule()
    {
        JSONObject json = new JSONObject();

        json.AddField("MaxSoulstoneStarLevel", MaxSoulstoneStarLevel);
        json.AddField("params", MakeSubRule("params"));
        json.AddField("composition", MakeSubRule("composition"));
        json.AddField("db_slots", MakeSubRule("db_slots"));

        return json;
    }
}

public class rule_soulstones_composition : SubRuleBase
{
    [System.Serializable]
    public class StarSoulstoneCapacity
    {
        public int StarLevel = 0;
        public float StoneCapacity = 0f;
        public int CompositionGoldCost = 0;
        public int CompositionHonorCost = 0;
        public int SellingGold = 0;

        public JSONObject ToJsonObject()
        {
            JSONObject ret = new JSONObject();
            ret.AddField("StarLevel", StarLevel);
            ret.AddField("StoneCapacity", StoneCapacity);
            ret.AddField("CompositionGoldCost", CompositionGoldCost);
            ret.AddField("CompositionHonorCost", CompositionHonorCost);
            ret.AddField("SellingGold", SellingGold);
            return ret;
        }
    }

    public float ToRemodelingRatio = 0f;
    public List<StarSoulstoneCapacity> CapacityStarLevels = new List<StarSoulstoneCapacity>();

    /// <summary>
    /// CapacityStarLevels is written as an array in list order. The star level is carried inside
    /// each entry, not used as a key.
    /// </summary>
    public override JSONObject MakeServerRule()
    {
        JSONObject json = new JSONObject();
        json.AddField("ToRemodelingRatio", ToRemodelingRatio);

        JSONObject jsonSubRules = new JSONObject(JSONObject.Type.ARRAY);
        json.AddField("CapacityStarLevels", jsonSubRules);
        for (int i = 0; i < CapacityStarLevels.Count; ++i)
        {
            var rule = CapacityStarLevels[i];
            jsonSubRules.Add(rule.ToJsonObject());
        }

        return json;
    }
}

public class rule_products : RuleBase
{
    public rule_products()
    {
    }

    public override string GetRuleName()
    {
        return "products";
    }

    /// <summary>
    /// Returns null as soon as any factory entry is not a GameObject or has no Product component.
    /// MakeServerRule then exports nothing for products.
    /// </summary>
    private List<Product> LoadAllPrefabs()
    {
        var productFactory = ProductFactory.GetFactory();
        var allProducts = productFactory.LoadAll();
        var ret = new List<Product>();
        foreach (var pi in allProducts)
        {
            GameObject go = (GameObject)pi.BaseObject;
            if (go == null)
            {
                CDebug.Log("fatal error: " + pi.BaseObject.name + " is not a GameObject");
                return null;
            }
            var productInfo = go.GetComponent<Product>();
            if (productInfo == null)
            {
                CDebug.Log("fatal error: " + pi.BaseObject.name + " doen't have a Product type");
                return null;
            }
            ret.Add(productInfo);
        }
        return ret;
    }

    public override JSONObject MakeServerRule()
    {
        var pis = this.LoadAllPrefabs();

        if (pis == null)
        {
            return null;
        }

        var listSubJson = new List<JSONObject>();
        
        foreach (Product product in pis)
        {
            var itemArray = new List<JSONObject>();

            // The three item-kind flags start false and are only set by alternatives below that
            // produce JSON.
            bool has_random_item = product.HasRandomItem();
            bool has_weapon_item = false;
            bool has_soulstone_item = false;
            bool has_character_item = false;

            // Each ProductItemList entry becomes an inner array of alternatives taken from
            // OneOfItems. Alternatives that are skipped still leave that inner array in place,
            // even if it ends up empty.
            foreach (var item in product.ProductItemList)
            {
                // product_item array
                var productItem_array = new JSONObject(JSONObject.Type.ARRAY);
                foreach (var productItemData in item.OneOfItems)
                {
                    if (productItemData.ItemObject == null)
                    {
                        Debug.LogError("productItemData.ItemObject is null:" + product.name);
                        continue;
                    }

                    var itemInfo = productItemData.ItemObject.GetComponent<Item>();
                    if (itemInfo == null)
                    {
                        continue;
                    }

                    var jsonData = itemInfo.ToProductDbRuleJsonData();
                    if (jsonData == null)
                    {
                        Debug.Log("item.ToProductDbRuleJsonData() result is null");
                        continue;
                    }

                    // Item_Character is checked first. An Item_Weapon whose GameObject is named
                    // Item_Weapon_Soulstone counts as a soulstone, not a weapon, and other item
                    // kinds set no flag.
                    if (itemInfo is Item_Character) 
                    {
                        has_character_item = true;
                    } 
                    else if (itemInfo is Item_Weapon) 
                    {
                        if (itemInfo.gameObject.name == "Item_Weapon_Soulstone")
                        {
                            has_soulstone_item = true;
                        }
                        else
                        {
                            has_weapon_item = true;
                        }
                    }

                    // V2 Json
                    jsonData.AddField("probability", productItemData.Probability);
                    var item_count_range = new JSONObject();
                    jsonData.AddField("item_count_range", Vector2JSONObject.ToRangeJSONObject(productItemData.CountRange));
                    jsonData.AddField("item_star_range", Vector2JSONObject.ToRangeJSONObject(productItemData.ItemStarRange));

                    // extended params
                    if (productItemData.ExtendedParams != null)
                    {
                        ProductItemParams productItemInfo = productItemData.ExtendedParams.GetComponent<ProductItemParams>();
                        productItemInfo.AddProductDbRuleJsonData(jsonData);
                    }
                    productItem_array.Add(jsonData);
                }
                itemArray.Add(productItem_array);
            }

            var json = new JSONObject();
            
            // V1 Json
            json.AddField("product_id", product.gameObject.name);
            // Enum names are lowercased, so a value named Gold would be written as "gold".
            json.AddField("send_place", product.SendPlace.ToString().ToLower());
            json.AddField("price_unit", product.PriceUnit.ToString().ToLower());
            json.AddField("price", product.Price);
            json.AddField("has_random_item", has_random_item); 
            json.AddField("has_weapon_item", has_weapon_item); 
            json.AddField("has_soulstone_item", has_soulstone_item); 
            json.AddField("has_character_item", has_character_item); 
            json.AddField("product_items", new JSONObject(itemArray.ToArray()));

            listSubJson.Add(json);
        }

        // The result is a JSON array of product objects in factory order.
        return new JSONObject(listSubJson.ToArray());
    }
}

public class rule_quests : RuleBase
{
    public rule_quests()
    {
    }

    public override string GetRuleName()
    {
        return "quests";
    }

    /// <summary>
    /// Hands the whole rule to the QuestManager prefab found by name in the manual factory. It logs
    /// and returns null when that prefab is missing.
    /// </summary>
    public override JSONObject MakeServerRule()
    {
        var manualFactory = ManualFactory.GetFactory();
        var questManagerObj = manualFactory.FindPrefab("QuestManager");
        if (questManagerObj == null)
        {
            Debug.Log ("QuestManager does not exist");
            return null;
        }
        var questManager = questManagerObj.GetComponent<QuestManager>();
        
        // quests
        return questManager.MakeServerRule();
    }
}
