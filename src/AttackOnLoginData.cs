/*
 * Holds the top-ranker records received at login in a lazily created singleton component.
 * SetTopRankersRecorded parses a JSON array into TopRankerRecorded entries and keeps only entries
 * from the newest week that have a user. Entries without a character get a default character at
 * star level 4 before the stored list is replaced.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackOnLoginData : MonoBehaviour
{
    private static AttackOnLoginData AttackOnLoginDataInstance;

    public class TopRankerRecorded
    {
        public ulong user_id;
        public string user_name = string.Empty;
        public int ranked_no;
        public int ranked_tier_index;
        public int ranked_battle_point;
        public int ranked_win;
        public int ranked_lose;

        public ulong character_id;
        public int character_info_id;
        public int star_level;
        public string weapon_name_id = string.Empty;
        public int week_revision;

        public TopRankerRecorded()
        {
        }

        /// <summary>
        /// Missing numeric fields default to 0 and missing strings to empty. week_revision arrives
        /// as a string and goes through int.TryParse, which leaves 0 when it is absent or not
        /// numeric. weapon_name_id is converted through Item_Weapon only when non-empty.
        /// </summary>
        public void ImportFromJsonObject(JSONObject jsonData)
        {
            jsonData.GetField(ref user_id, "user_id", (ulong)0);
            jsonData.GetField(ref ranked_no, "ranked_no", (int)0);
            jsonData.GetField(ref ranked_tier_index, "ranked_tier_index", (int)0);
            jsonData.GetField(ref ranked_battle_point, "ranked_battle_point", (int)0);
            jsonData.GetField(ref ranked_win, "ranked_win", (int)0);
            jsonData.GetField(ref ranked_lose, "ranked_lose", (int)0);
            
            jsonData.GetField(ref character_id, "character_id", (ulong)0);
            jsonData.GetField(ref character_info_id, "character_info_id", (int)0);
            jsonData.GetField(ref star_level, "star_level", (int)0);

			jsonData.GetField(ref user_name, "user_name", string.Empty);
			jsonData.GetField(ref weapon_name_id, "weapon_name_id", string.Empty);

            string szWeekRevision = string.Empty;
            jsonData.GetField(ref szWeekRevision, "week_revision", string.Empty);
            int.TryParse(szWeekRevision, out this.week_revision);

            if (weapon_name_id != string.Empty)
            {
                weapon_name_id = Item_Weapon.WeaponItemNameIdToWeaponNameId(weapon_name_id);
            }
        }

    }

    private List<TopRankerRecorded> TopRankersRecorded = new List<TopRankerRecorded>();

    public AttackOnLoginData()
    {
    }

    public static AttackOnLoginData GetAttackOnLoginData()
    {
        if (AttackOnLoginDataInstance == null)
        {
            GameObject gameObject = new GameObject("AttackOnLoginData");
            AttackOnLoginDataInstance = gameObject.AddComponent<AttackOnLoginData>();
            AttackOnRootSingletone.AttachSingletoneObject(gameObject);
        }
        return AttackOnLoginDataInstance;
    }

    public List<TopRankerRecorded> GetTopRankersRecorded()
    {
        return TopRankersRecorded;
    }

    public void SetTopRankersRecorded(JSONObject jsonTopRankersRecorded)
    {
        // Built in a local list that shadows the field and is assigned only at the end, so readers
        // of GetTopRankersRecorded never see a half-built list.
        List<TopRankerRecorded> TopRankersRecorded = new List<TopRankerRecorded>();
        for (int iLoop = 0; iLoop < jsonTopRankersRecorded.list.Count; iLoop += 1)
        {
            JSONObject jsonData = jsonTopRankersRecorded.list[iLoop];
            TopRankerRecorded topRanker = new TopRankerRecorded();
            topRanker.ImportFromJsonObject(jsonData);
            TopRankersRecorded.Add(topRanker);
        }

        // maxWeekRevision starts at 0. For example, revisions 12, 13 and 13 keep only the two
        // entries with 13. Entries whose revision failed to parse (0) survive only when every
        // entry is 0.
        int maxWeekRevision = 0;
        foreach (TopRankerRecorded topRanker in TopRankersRecorded)
        {
            if (maxWeekRevision < topRanker.week_revision)
            {
                maxWeekRevision = topRanker.week_revision;
            }
        }

        // 古い週のランクデータを削除 && そのランクのキャラがいない場合は、ホーリーナイトに差し替える。
        for (int iLoop = TopRankersRecorded.Count - 1; iLoop >= 0; iLoop--)
        {
            // The loop runs from the end, so each RemoveAt shifts only entries that have already
            // been visited.
            TopRankerRecorded topRanker = TopRankersRecorded[iLoop];
            if (topRanker.week_revision < maxWeekRevision) // 最も新しい週のデータでない場合
            {
                TopRankersRecorded.RemoveAt(iLoop);
            }
            else if (topRanker.user_id == 0) // 対戦相手がいない場合
            {
                TopRankersRecorded.RemoveAt(iLoop);
            }
			else if (topRanker.character_id == 0) // 使用キャラクターがいない場合
            {
                SetAsDefaultCharacter(topRanker);
            }
        }
        
        this.TopRankersRecorded = TopRankersRecorded;
    }

    /// <summary>
    /// Leaves character_id at 0 and changes only character_info_id, looked up through the rules by
    /// its string id, and star_level.
    /// </summary>
    private void SetAsDefaultCharacter(TopRankerRecorded topRankerRecorded)
    {
        // 使用キャラクターのデフォルト値

        // ホーリーナイト になる。
        topRankerRecorded.character_info_id = Rules.GetRules().characters_ids.FindCharacterInfoId("Character_HolyKnight");

        // ★４
        topRankerRecorded.star_level = 4;
    }
}
