/*
 * Serializable records of one player's saved state (login, characters, items, equipment, weapons,
 * soulstones, socket skills, friends, battle results, regen items), with helpers to copy, search
 * and merge them. Each Duplicate builds a copy: flat records use MemberwiseClone, and list
 * wrappers build a new list that holds each element's own Duplicate and keeps null slots. The
 * update methods merge incoming records into a list by key, either replacing a match in place or
 * appending, and they store the incoming objects themselves. Weapon and soulstone stats are folded
 * into an AssistStatus through DbWeapon's static ToWeaponParamStatus, and the prefab-based weapon
 * and socket-skill queries read fields that ExtendClientRedundantFields fills in first.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class DbLoginUserInfo
{
    public ulong user_id = 0;
    public string user_name = string.Empty;
    public int user_name_editable_count = 0;

    public int front_login_id = 0;

    public DbLoginUserInfo()
    {
    }

    /// <summary>
    /// Every field is a value type or a string, so the memberwise clone shares no mutable state
    /// with the original.
    /// </summary>
    public DbLoginUserInfo Duplicate()
    {
        return (DbLoginUserInfo)MemberwiseClone();
    }
}

[System.Serializable]
public class DbCharacterInfoList
{
    public const int MaxCharacterNameCount = 3;

    public List<DbCharacterInfo> DbCharacterInfos = new List<DbCharacterInfo>();

    public DbCharacterInfoList()
    {
    }

    /// <summary>
    /// Builds a new list rather than cloning the wrapper, so adding or removing entries on the copy
    /// leaves this list alone; each entry is copied through its own Duplicate, and null slots stay
    /// null at the same index.
    /// </summary>
    public DbCharacterInfoList Duplicate()
    {
        DbCharacterInfoList duplicatedObject = new DbCharacterInfoList();

        for (int i = 0; i < this.DbCharacterInfos.Count; ++i)
        {
            if (this.DbCharacterInfos[i] == null)
            {
                duplicatedObject.DbCharacterInfos.Add(null);
            }
            else
            {
                duplicatedObject.DbCharacterInfos.Add(this.DbCharacterInfos[i].Duplicate());
            }
        }

        return duplicatedObject;
    }

    /// <summary>
    /// Removes only the first entry whose CharacterName matches, and returns false without changing
    /// anything when there is none.
    /// </summary>
    public bool RemoveCharacter(string characterName)
    {
        int foundIndex = FindCharacterIndex(characterName);

        if (foundIndex == -1)
        {
            return false;
        }

        DbCharacterInfos.RemoveAt(foundIndex);
        
        return true;
    }

    /// <summary>
    /// Returns -1 when no entry matches, as List.FindIndex does; callers test for that value before
    /// indexing.
    /// </summary>
    int FindCharacterIndex(string characterName)
    {
        int foundIndex = DbCharacterInfos.FindIndex(x => x.CharacterName == characterName);
        return foundIndex;
    }

    /// <summary>
    /// Returns the first entry with this name, or null when there is none; the entry itself is
    /// returned, not a copy, so changes made through it alter the list.
    /// </summary>
    public DbCharacterInfo FindCharacter(string characterName)
    {
        int foundIndex = FindCharacterIndex(characterName);

        if (foundIndex == -1)
        {
            return null;
        }

        return DbCharacterInfos[foundIndex];
    }

    /// <summary>
    /// The range check returns false for any index outside 0 to Count-1, e.g. index 3 in a list of
    /// three. On success the entry's char_acc_exp grows by experience, which may be negative, and
    /// the entry is written back at the same index.
    /// </summary>
    private bool AddExperience(
        int characterIndex,
        int experience
    )
    {
        if (
            0 <= characterIndex &&
            characterIndex < this.DbCharacterInfos.Count
        )
        {
            DbCharacterInfo toBeChange = this.DbCharacterInfos[characterIndex];
            toBeChange.char_acc_exp += experience;
            this.DbCharacterInfos[characterIndex] = toBeChange;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds the first entry with the given name and passes its index to the index-based overload;
    /// an unknown name gives false and changes nothing.
    /// </summary>
    public bool AddExperience(
        string characterName,
        int experience
    )
    {
        int foundIndex = this.DbCharacterInfos.FindIndex(x => x.CharacterName == characterName);

        if (foundIndex == -1)
        {
            return false;
        }

        return AddExperience(foundIndex, experience);
    }

    /// <summary>
    /// Uses the same name lookup as AddExperience, then hands the index to the index-based
    /// AddLevel.
    /// </summary>
    public bool AddLevel(
        string characterName,
        int addLevel
    )
    {
        int foundIndex = this.DbCharacterInfos.FindIndex(x => x.CharacterName == characterName);

        if (foundIndex == -1)
        {
            return false;
        }

        return AddLevel(foundIndex, addLevel);
    }

    /// <summary>
    /// Returns false for an index outside 0 to Count-1; otherwise it adds addLevel to char_level of
    /// the entry read at that index and returns true.
    /// </summary>
    public bool AddLevel(
        int characterIndex,
        int addLevel
    )
    {
        if (
            0 <= characterIndex &&
            characterIndex < this.DbCharacterInfos.Count
        )
        {
            DbCharacterInfo toBeChange = this.DbCharacterInfos[characterIndex];
            toBeChange.char_level += addLevel;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gives the same result as FindCharacter(string): the first entry with that name, or null.
    /// </summary>
    public DbCharacterInfo GetCharacterData(string characterName)
    {
        int foundIndex = this.DbCharacterInfos.FindIndex(x => x.CharacterName == characterName);

        if (foundIndex == -1)
        {
            return null;
        }

        return this.DbCharacterInfos[foundIndex];
    }

    /// <summary>
    /// Matches on character_id rather than on name; List.Find returns null when no entry has the
    /// id.
    /// </summary>
    public DbCharacterInfo FindCharacter(ulong characterId)
    {
        return this.DbCharacterInfos.Find(x => x.character_id == characterId);
    }

    // Id による更新を行う
    public void SetForceUserId(ulong userId) {
        // Overwrites user_id on every entry in place; an empty list is left unchanged.
        foreach (DbCharacterInfo info in this.DbCharacterInfos) {
            info.user_id = userId;
        }
    }
    
    /// <summary>
    /// Upserts by character_id: a match is replaced by the incoming object, and an unknown id is
    /// appended. Within one call a repeated id ends with the later object; e.g. two entries with id
    /// 7 first append the first one and then replace it with the second. Entries not named in the
    /// input are kept.
    /// </summary>
    public void UpdateCharacterInfos(List<DbCharacterInfo> toUpdateCharacterInfos) {
        foreach (DbCharacterInfo info in toUpdateCharacterInfos) {
            int foundIndex = this.DbCharacterInfos.FindIndex(x => x.character_id == info.character_id);
            
            if (foundIndex == -1) {
                this.DbCharacterInfos.Add(info);
            } else {
                this.DbCharacterInfos[foundIndex] = info;
            }
        }
    }

    /// <summary>
    /// Matches CharacterInfoName, not CharacterName, and returns the first such entry or null.
    /// </summary>
    public DbCharacterInfo FindByCharacterInfoName(string characterInfoName) {
        return DbCharacterInfos.Find(
            delegate (DbCharacterInfo x) {
                return (x.CharacterInfoName == characterInfoName);
            }
        );
    }

    /// <summary>
    /// Returns the first entry with that CharacterInfoName whose star_level is at least starLevel;
    /// e.g. starLevel 3 matches a star-4 entry but not a star-2 one. Returns null when none
    /// qualifies.
    /// </summary>
    public DbCharacterInfo FindMatchedCharacter(string characterInfoName, int starLevel) {
        DbCharacterInfo matched = DbCharacterInfos.Find(
            delegate (DbCharacterInfo x) {
                return x.CharacterInfoName == characterInfoName && starLevel <= x.star_level;
            }
        );

        return matched;
    }

    /// <summary>
    /// Same rule as the name overload, but it matches the class type of each entry's
    /// PrefabCharacterInfo, so any character of that class with enough stars qualifies.
    /// </summary>
    public DbCharacterInfo FindMatchedCharacter(CharacterClassType.CLASS_TYPE classType, int starLevel) {
        DbCharacterInfo matched = DbCharacterInfos.Find(
            delegate(DbCharacterInfo x) {
                return x.PrefabCharacterInfo.ClassType == classType && starLevel <= x.star_level;
            }
        );

        return matched;
    }

    /// <summary>
    /// Counts every entry whose PrefabCharacterInfo default role is anything other than
    /// ROLE_CREATURE; e.g. two heroes and one creature give 2, and an empty list gives 0.
    /// </summary>
    public int ComputeHeroCharactersCount() {
        int heroCount = 0;

        foreach (DbCharacterInfo info in DbCharacterInfos) {
            if (info.PrefabCharacterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE) {
                continue;
            }

            ++heroCount;
        }

        return heroCount;
    }
}

[System.Serializable]
public class DbEquipmentInfo
{
    public string item_name_id;
    public bool is_equip;
    
    public DbEquipmentInfo()
    {
    }
    
    /// <summary>
    /// The fields are a string and a bool, so the clone is fully independent of this record.
    /// </summary>
    public DbEquipmentInfo Duplicate()
    {
        return (DbEquipmentInfo)MemberwiseClone();
    }
}

[System.Serializable]
public class DbEquipmentInfoList
{
    public List<DbEquipmentInfo> DbEquipmentInfos = new List<DbEquipmentInfo>();

    public DbEquipmentInfoList()
    {
    }

    public DbEquipmentInfoList Duplicate()
    {
        DbEquipmentInfoList duplicatedObject = new DbEquipmentInfoList();

        for (int i = 0; i < this.DbEquipmentInfos.Count; ++i)
        {
            if (this.DbEquipmentInfos[i] == null)
            {
                duplicatedObject.DbEquipmentInfos.Add(null);
            }
            else
            {
                duplicatedObject.DbEquipmentInfos.Add(this.DbEquipmentInfos[i].Duplicate());
            }
        }

        return duplicatedObject;
    }
}

[System.Serializable]
public class DbFriendshipRequest
{
	public ulong friendship_id;
	public ulong from_id;
	public ulong to_id;
	
	public DbFriendshipRequest()
	{
	}
}

[System.Serializable]
public class DbFacebook
{
	public string facebook_id = string.Empty;
	public ulong facebook_share_time = 0;
	
	public DbFacebook()
	{
	}
	
	public DbFacebook Duplicate()
	{
		return (DbFacebook)MemberwiseClone();
	}
}

[System.Serializable]
public class DbFriendInfo
{
	public ulong user_id = 0;
	public ulong friend_id = 0;
	public ulong created_time = 0;
	public ulong honor_sent_time = 0;
	public int honor_received = 0;
	
	public DbFriendInfo()
	{
	}
	
	public DbFriendInfo Duplicate()
	{
		return (DbFriendInfo)MemberwiseClone();
	}
}

[System.Serializable]
public class DbTroopBattleInfo
{
	public ulong user_id = 0;
	public int battle_point = 0;
    // UI上で定義しているTier Index
	public int battle_tier_index = 0;
	public string battle_revision = string.Empty;
	public int battle_win = 0;
	public int battle_lose = 0;
    public int battle_rank_in_tier = 0;
    public int battle_user_count_in_tier = 0;
    public int successive_victories = 0;

	
	public DbTroopBattleInfo()
	{
	}

	/// <summary>
	/// Every field is a number or a string, so the clone shares no mutable state with this record.
	/// </summary>
	public DbTroopBattleInfo Duplicate()
	{
		DbTroopBattleInfo duplicatedObject = (DbTroopBattleInfo)MemberwiseClone();
		return duplicatedObject;
	}
}

[System.Serializable]
public class DbSetting
{
	public string gcm_token = string.Empty;
	
	public DbSetting()
	{
	}
	
	public DbSetting Duplicate()
	{
		return (DbSetting)MemberwiseClone();
	}
}

[System.Serializable]
public class DbLifetimeItem
{
	public string item_name_id;
	public ulong lifetime = 0;
	
	public DbLifetimeItem()
	{
	}
	
	public DbLifetimeItem Duplicate()
	{
		return (DbLifetimeItem)MemberwiseClone();
	}
}

[System.Serializable]
public class DbLifetimeItemList
{
	public List<DbLifetimeItem> DbLifetimeItems = new List<DbLifetimeItem>();
	
	public DbLifetimeItemList()
	{
	}
	
	public DbLifetimeItemList Duplicate()
	{
		DbLifetimeItemList duplicatedObject = new DbLifetimeItemList();
		
		for (int i = 0; i < this.DbLifetimeItems.Count; ++i)
		{
			if (this.DbLifetimeItems[i] == null)
			{
				duplicatedObject.DbLifetimeItems.Add(null);
			}
			else
			{
				duplicatedObject.DbLifetimeItems.Add(this.DbLifetimeItems[i].Duplicate());
			}
		}
		
		return duplicatedObject;
	}

    /// <summary>
    /// Returns the first entry with that item_name_id, or null.
    /// </summary>
    public DbLifetimeItem FindItem(string itemNameId) {
        return DbLifetimeItems.Find (x => x.item_name_id == itemNameId);
    }
    
    /// <summary>
    /// A null list is ignored. Otherwise each incoming item replaces the entry with the same
    /// item_name_id or is appended, and entries missing from the input stay as they are.
    /// </summary>
    public void UpdateItems(List<DbLifetimeItem> toUpdateItems) {
        if (toUpdateItems == null) {
            return;
        }
        
        foreach (DbLifetimeItem lifetimeItem in toUpdateItems) {
            int foundIndex = this.DbLifetimeItems.FindIndex(x => x.item_name_id == lifetimeItem.item_name_id);
            
            if (foundIndex == -1) {
                this.DbLifetimeItems.Add(lifetimeItem);
            } else {
                DbLifetimeItems[foundIndex] = lifetimeItem;
            }
        }
    }
}

[System.Serializable]
public class DbItemInfo
{
	public string item_name_id;
	public int item_count = 0;
    
    public DbItemInfo()
    {
    }
    
    public DbItemInfo Duplicate()
    {
        return (DbItemInfo)MemberwiseClone();
    }
}

[System.Serializable]
public class DbItemInfoList
{
    public List<DbItemInfo> DbItemInfos = new List<DbItemInfo>();

    public DbItemInfoList()
    {
    }

    public DbItemInfoList Duplicate()
    {
        DbItemInfoList duplicatedObject = new DbItemInfoList();

        for (int i = 0; i < this.DbItemInfos.Count; ++i)
        {
            if (this.DbItemInfos[i] == null)
            {
                duplicatedObject.DbItemInfos.Add(null);
            }
            else
            {
                duplicatedObject.DbItemInfos.Add(this.DbItemInfos[i].Duplicate());
            }
        }

        return duplicatedObject;
    }

    /// <summary>
    /// Returns the first entry with that item_name_id, or null when the item has never been stored.
    /// </summary>
    public DbItemInfo FindItem(string itemNameId) {
        return DbItemInfos.Find (x => x.item_name_id == itemNameId);
    }
    
    /// <summary>
    /// Overwrites the count of the first matching entry; an unknown id gets a new entry that holds
    /// itemCount. No range check is made, so zero and negative counts are stored as given.
    /// </summary>
    public void SetItemCount(string itemId, int itemCount) {
        int foundIndex = DbItemInfos.FindIndex (x => x.item_name_id == itemId);
        
        if (foundIndex == -1) {
            DbItemInfo itemInfo = new DbItemInfo();
            
            itemInfo.item_name_id = itemId;
            itemInfo.item_count = itemCount;

            DbItemInfos.Add(itemInfo);

            return;
        }
        
        DbItemInfos[foundIndex].item_count = itemCount;
    }

    /// <summary>
    /// For an existing entry the count grows by itemCount, e.g. 5 plus 3 gives 8, and a negative
    /// itemCount lowers it with no floor at zero. An unknown id gets a new entry whose count is
    /// itemCount itself.
    /// </summary>
    public void AddItemCount(string itemId, int itemCount) {
        int foundIndex = DbItemInfos.FindIndex (x => x.item_name_id == itemId);

        if (foundIndex == -1) {
			DbItemInfo itemInfo = new DbItemInfo();

			itemInfo.item_name_id = itemId;
			itemInfo.item_count = itemCount;

			DbItemInfos.Add(itemInfo);

			return;
		}

		DbItemInfos[foundIndex].item_count += itemCount;
    }

    /// <summary>
    /// Returns 0 both when the item is unknown and when its stored count is 0, so callers cannot
    /// tell the two cases apart from this value.
    /// </summary>
    public int GetItemCount(string itemId) {
        int foundIndex = DbItemInfos.FindIndex (x => x.item_name_id == itemId);

        if (foundIndex == -1)
        {
            return 0;
        }

        return DbItemInfos[foundIndex].item_count;
    }
    
    /// <summary>
    /// Uses the same merge as DbLifetimeItemList.UpdateItems, keyed by item_name_id, with the
    /// incoming objects stored by reference.
    /// </summary>
    public void UpdateItems(List<DbItemInfo> toUpdateItems) {
        if (toUpdateItems == null) {
            return;
        }
        
        foreach (DbItemInfo itemInfo in toUpdateItems) {
            int foundIndex = this.DbItemInfos.FindIndex(x => x.item_name_id == itemInfo.item_name_id);
            
            if (foundIndex == -1) {
                this.DbItemInfos.Add(itemInfo);
            } else {
                DbItemInfos[foundIndex] = itemInfo;
            }
        }
    }
}

[System.Serializable]
public class DbUserInfo
{
    /// <summary>
    /// Pairs a scenario id with the progress index reached in it; GetClearedIndex and
    /// SetClearedIndex look records up by ScenarioId.
    /// </summary>
    public class ClearedScenario
    {
        public string ScenarioId;
        public int ClearedIndex = 0;
    }

    public ulong user_id = 0;
    public int auto_play = 0;

    public ulong user_character_id = 0;

    public int user_level = 0;
    public int user_acc_exp = 0;
    public List<ClearedScenario> ClearedScenarioList = new List<ClearedScenario>();

    public ulong login_time = 0;
    public int login_count = 0;
    public string lang = string.Empty;

    public float sound_volume = 0.0f;

    public int max_characters_count = 0;
    public int max_weapons_count = 0;
    public int max_soulstones_count = 0;

    public string monthly_attendance_rewarded_month_revision;
    public int monthly_attendance_rewarded_date = 0;
    public int monthly_attendance_rewarded_day = 0;    
    private bool monthly_attendance_rewarded_login = false;
    private string monthly_attendance_rewarded_date_revision;

    /// <summary>
    /// Resolves the battle and chapter to a scenario through AttackOnLevels, then reads that
    /// scenario's cleared index. A result of -1 means either that no scenario exists for the pair
    /// or that no record exists for it.
    /// </summary>
    public int GetClearedIndexByBattleChapterId(string battleId, string chapterId) {
        LevelDesign.ScenarioData findScenarioData = AttackOnLevels.FindScenarioDataByBattleChapterId(battleId, chapterId);

        if (findScenarioData == null)
        {
            return -1;
        }

        return GetClearedIndex(findScenarioData.ScenarioId);
    }

    /// <summary>
    /// Returns -1 when the list holds no record for scenarioId, so -1 also marks a scenario that
    /// has never been recorded.
    /// </summary>
    public int GetClearedIndex(string scenarioId) {
        ClearedScenario foundScenario = this.ClearedScenarioList.Find(
            delegate(ClearedScenario x) {
                return (x.ScenarioId == scenarioId);
            }
        );

        if (foundScenario == null)
        {
            return -1;
        }

        return foundScenario.ClearedIndex;
    }

    /// <summary>
    /// Only updates an existing record; for an unknown scenarioId it returns without adding one, so
    /// new scenarios must be added to ClearedScenarioList directly.
    /// </summary>
    public void SetClearedIndex(string scenarioId, int openedIndex) {
        ClearedScenario foundScenario = this.ClearedScenarioList.Find(
            delegate(ClearedScenario x) {
                return (x.ScenarioId == scenarioId);
            }
        );

        if (foundScenario == null)
        {
            return;
        }
        
        foundScenario.ClearedIndex = openedIndex;
    }

    public DbUserInfo()
    {
    }

    /// <summary>
    /// MemberwiseClone copies the ClearedScenarioList reference, so the copy and this object share
    /// one list and the same ClearedScenario records; SetClearedIndex called on either one is seen
    /// by both.
    /// </summary>
    public DbUserInfo Duplicate()
    {
        DbUserInfo duplicatedObject = (DbUserInfo)MemberwiseClone();
        return duplicatedObject;
    }

    public bool is_monthly_attendance_rewarded_login() {
        return this.monthly_attendance_rewarded_login;
    }

    public void set_monthly_attendance_rewarded_login(bool rewarded_login) {
        this.monthly_attendance_rewarded_login = rewarded_login;
    }

    /// <summary>
    /// Joins the month revision and the date with an underscore; e.g. revision "A" and date 7 give
    /// "A_7". A null month revision becomes empty in the concatenation, which gives "_7".
    /// </summary>
    public string get_monthly_attendance_rewarded_date_revision() {
        return monthly_attendance_rewarded_month_revision + "_" + monthly_attendance_rewarded_date;
    }
}

[System.Serializable]
public class DbSocketSkills
{
    [System.Serializable]
    public class DbSocketSkill
    {
        public string SkillTreeName = string.Empty;
        public int SkillLevel = 0;

        // NOTE: ソケットする場合は、必ず指定する。
        // それ以外の場合は、NULLでOK。
        public string ShortSocketNameId = string.Empty;

        // ExtendClientRedundantFields() 時に作られる冗長フィールド。
        [System.NonSerializedAttribute]
        public SkillTree PrefabSkillTree = null;

        public DbSocketSkill()
        {
        }

        /// <summary>
        /// The copy keeps the same PrefabSkillTree reference as this skill.
        /// </summary>
        public DbSocketSkill Duplicate()
        {
            return (DbSocketSkill)MemberwiseClone();
        }

        /// <summary>
        /// Caches the SkillTree prefab for SkillTreeName so that GetNeedStarLevelForLevelUp,
        /// FindLevelUpReasonCharacter and CanBeEquip can read it; an empty name clears the cache
        /// instead of looking anything up.
        /// </summary>
        public void ExtendClientRedundantFields() {
            if (this.SkillTreeName == string.Empty) {
                this.PrefabSkillTree = null;
                return;
            }
            
            SkillTreeFactory factory = SkillTreeFactory.GetFactory();
            this.PrefabSkillTree = factory.FindPrefabComponent<SkillTree>(SkillTreeName);
        }
        
        public bool IsZeroLevel() {
            return this.SkillLevel == 0;
        }
        
        /// <summary>
        /// Looks the SkillTree up through the factory itself instead of using PrefabSkillTree. The
        /// skill is full when no level entry is above SkillLevel: with levels 1 to 5, SkillLevel 5
        /// is full but SkillLevel 3 is not, because level 4 exists. An empty level list counts as
        /// full.
        /// </summary>
        public bool IsFullLevel() {
            SkillTreeFactory factory = SkillTreeFactory.GetFactory();
            SkillTree skillTree = factory.FindPrefabComponent<SkillTree>(SkillTreeName);

            return (skillTree.SkillTreeLevelList.Find(
                delegate(SkillTree.SkillTreeLevelInfo x) {
                    return (this.SkillLevel < x.SkillTreeLevel);
                }
            ) == null);
        }
        
        /// <summary>
        /// Returns -1 until ExtendClientRedundantFields has resolved PrefabSkillTree; after that,
        /// the socket condition supplies the star level needed at the current SkillLevel.
        /// </summary>
        public int GetNeedStarLevelForLevelUp() {
            if (this.PrefabSkillTree == null)
            {
                return -1;
            }
            
            int needStarLevel = this.PrefabSkillTree.SocketTypeCondition.GetNeedStarLevelForLevelUp(SkillLevel);
            return needStarLevel;
        }
        
        /// <summary>
        /// True when some owned character meets the star requirement for the next level, as decided
        /// by FindLevelUpReasonCharacter.
        /// </summary>
        public bool CanBeLevelUp(UserData userData)
        {
            DbCharacterInfo charInfo = FindLevelUpReasonCharacter(userData);

            return (charInfo != null);
        }

        /// <summary>
        /// Returns null when the skill is already at full level. Otherwise it reads
        /// PrefabSkillTree, so ExtendClientRedundantFields must have run first. It then returns the
        /// first character that meets the star level needed for the next level, matched by class
        /// type when the socket condition is class-based and by character info name otherwise.
        /// </summary>
        public DbCharacterInfo FindLevelUpReasonCharacter(UserData userData)
        {
            if (IsFullLevel())
            {
                return null;
            }

            int needStarLevel = this.PrefabSkillTree.SocketTypeCondition.GetNeedStarLevelForLevelUp(SkillLevel);

            if (this.PrefabSkillTree.SocketTypeCondition.IsClassBaseCondition)
            {
                return userData.DbCharacterInfoList.FindMatchedCharacter(
                    this.PrefabSkillTree.SocketTypeCondition.ClassType,
                    needStarLevel
                );
            }

            return userData.DbCharacterInfoList.FindMatchedCharacter(
                this.PrefabSkillTree.SocketTypeCondition.CharacterInfoName,
                needStarLevel
            );
        }

        /// <summary>
        /// The checks run in order: a null character, a tree that is not socket-type, and level 0
        /// each give false. Otherwise the character needs a star_level of at least BaseStarLevel;
        /// e.g. base 3 accepts star 3 and rejects star 2. PrefabSkillTree must already be set.
        /// </summary>
        public bool CanBeEquip(UserData userData, DbCharacterInfo dbCharacterInfo) {
            if (dbCharacterInfo == null) {
                return false;
            }

            if (this.PrefabSkillTree.IsSocketType == false) {
                return false;
            }

            if (SkillLevel == 0) {
                return false;
            }

            return (this.PrefabSkillTree.SocketTypeCondition.BaseStarLevel <= dbCharacterInfo.star_level);
        }
    }

    public ulong user_id = 0;
    public List<DbSocketSkill> SocketSkills = new List<DbSocketSkill>();

    public DbSocketSkills()
    {
    }

    /// <summary>
    /// The clone gets a new list filled with each skill's own Duplicate, so changing a skill level
    /// on the copy leaves this object's skills alone; user_id is copied as is.
    /// </summary>
    public DbSocketSkills Duplicate()
    {
        DbSocketSkills duplicatedObject = (DbSocketSkills)MemberwiseClone();

        duplicatedObject.SocketSkills = new List<DbSocketSkill>();

        foreach (DbSocketSkill socketSkill in this.SocketSkills)
        {
            duplicatedObject.SocketSkills.Add(socketSkill.Duplicate());
        }

        return duplicatedObject;
    }
    
    /// <summary>
    /// Compares the given id with SkillTreeName and returns the first hit or null.
    /// </summary>
    public DbSocketSkill FindSocketSkill(string socketNameId) {
        return SocketSkills.Find (x => x.SkillTreeName == socketNameId);
    }

    /// <summary>
    /// For an empty argument this returns the first skill whose ShortSocketNameId is still empty.
    /// </summary>
    public DbSocketSkill FindSocketSkillByShortSocketNameId(string shortSocketNameId) {
        return SocketSkills.Find (x => x.ShortSocketNameId == shortSocketNameId);
    }
}

[System.Serializable]
public class DbWeapon
{
    public ulong weapon_id = 0;

    public int star_level = 0;

    public string item_name_id = string.Empty;

    // デッキセット済みの一つのソケット内で同じスキルを重複させない排他処理。
    // 同一のユーザーに対しては、すべてのアイテムにて排他処理を行いたいため、
    // DbWeapon に冗長フィールドとして保持しておく。
    public ulong[] sockets = new ulong[2];

    public List<WeaponInfo.WeaponState> WeaponParams = new List<WeaponInfo.WeaponState>();

    /// <summary>
    /// Filled by ExtendClientRedundantFields and read by both status methods; it is not public, so
    /// only this class's methods set it.
    /// </summary>
    WeaponInfo WeaponInfoPrefab = null;

    public DbWeapon()
    {
    }

    /// <summary>
    /// The sockets array and WeaponParams get their own copies, so changes on the clone do not
    /// reach this weapon. Null params stay null at their index, and WeaponInfoPrefab stays the same
    /// shared reference.
    /// </summary>
    public DbWeapon Duplicate()
    {
        DbWeapon duplicatedObject = (DbWeapon)MemberwiseClone();
        duplicatedObject.sockets = (ulong[])sockets.Clone();

        duplicatedObject.WeaponParams = new List<WeaponInfo.WeaponState>();
        for (int i = 0; i < WeaponParams.Count; ++i)
        {
            if (WeaponParams[i] == null)
            {
                duplicatedObject.WeaponParams.Add(null);
            }
            else
            {
                duplicatedObject.WeaponParams.Add(WeaponParams[i].Duplicate());
            }
        }

        return duplicatedObject;
    }

    public string GetItemNameId() {
        return this.item_name_id;
    }

    /// <summary>
    /// Drops the first five characters, the length of "Item_", without checking that they are that
    /// prefix; e.g. "Item_Sword" gives "Sword". An item_name_id shorter than five characters makes
    /// Substring throw.
    /// </summary>
    public string GetWeaponNameId() {
        const string ITEM = "Item_";

        return this.item_name_id.Substring(ITEM.Length);
    }

    /// <summary>
    /// Returns early once the prefab is cached, so repeat calls cost nothing. A lookup that found
    /// nothing leaves the field null, and it is tried again on the next call.
    /// </summary>
    public void ExtendClientRedundantFields() {
        if (this.WeaponInfoPrefab != null)
        {
            return;
        }

        WeaponFactory factory = WeaponFactory.GetFactory();
        this.WeaponInfoPrefab = factory.FindPrefabComponent<WeaponInfo>(GetWeaponNameId());
    }
    
    /// <summary>
    /// Uses the prefab's base status for the entry whose StarLevel equals star_level. When no entry
    /// matches, it returns before touching assistStatus, so the caller's previous values remain;
    /// otherwise assistStatus is cleared and refilled. WeaponInfoPrefab must be set first.
    /// </summary>
    public void ToWeaponTypicalStatus(AssistStatus assistStatus) {
        WeaponInfo.StarWeaponStatus starWeaponStatus = this.WeaponInfoPrefab.WeaponBaseStatus.StarLevels.Find(
            delegate (WeaponInfo.StarWeaponStatus x) {
                return (x.StarLevel == star_level); 
            }
        );

        if (starWeaponStatus == null) {
            return;
        }

        ToWeaponParamStatus(starWeaponStatus.WeaponStatus, assistStatus);
    }

    /// <summary>
    /// Clears assistStatus first, then adds each param's Value to the field for its type, so
    /// several params of one type sum; e.g. Hp 10 and Hp 5 give 15. Types without a case are
    /// ignored.
    /// </summary>
    static public void ToWeaponParamStatus(List<WeaponInfo.WeaponState> weaponParams, AssistStatus assistStatus) {
        assistStatus.Clear();

        for (int i = 0; i < weaponParams.Count; ++i)
        {
            WeaponInfo.WeaponState state = weaponParams[i];

            switch (state.Type)
            {
            case WEAPON_STATE_TYPE.Hp:
                assistStatus.Hp += state.Value;
                break;
            case WEAPON_STATE_TYPE.Pw:
                assistStatus.Pw += state.Value;
                break;
            case WEAPON_STATE_TYPE.Speed:
                assistStatus.Speed += state.Value;
                break;
            case WEAPON_STATE_TYPE.Pd:
                assistStatus.Pd += state.Value;
                break;
            case WEAPON_STATE_TYPE.Md:
                assistStatus.Md += state.Value;
                break;
            case WEAPON_STATE_TYPE.Cri:
                assistStatus.Cri += state.Value;
                break;
            case WEAPON_STATE_TYPE.Bs:
                assistStatus.Bs += state.Value;
                break;
            case WEAPON_STATE_TYPE.As:
                assistStatus.As += state.Value;
                break;
            case WEAPON_STATE_TYPE.HpRatio:
                assistStatus.HpRatio += state.Value;
                break;
            case WEAPON_STATE_TYPE.PwRatio:
                assistStatus.PwRatio += state.Value;
                break;
            case WEAPON_STATE_TYPE.DfRatio:
                // DfRatio is applied by multiplying both reduction ratios: values 0.2 and 0.1
                // scale them by 0.8 and then 0.9, which is 0.72 overall. Mathf.Min caps the factor
                // at 1, so a negative Value never raises them.
                float maxShoriAmount = Mathf.Min(1.0f, (1.0f - state.Value));
                assistStatus.RvRatio_Pd *= maxShoriAmount;
                assistStatus.RvRatio_Md *= maxShoriAmount;
                break;
            case WEAPON_STATE_TYPE.Dodge:
                assistStatus.Dodge += state.Value;
                break;
            case WEAPON_STATE_TYPE.Pdp:
                assistStatus.Pdp += state.Value;
                break;
            case WEAPON_STATE_TYPE.Mdp:
                assistStatus.Mdp += state.Value;
                break;
            default:
                break;
            }
        }
    }

    // WeaponList がなくても、DbWeapon で独立して計算できること
    public void ToWeaponParamStatus(AssistStatus assistStatus)
    {
        // The rolled WeaponParams go in first because the static overload clears its target. The
        // fixed stats for the current star level are then summed into a separate AssistStatus and
        // added with Plus, so that second clear does not wipe the rolled values.
        ToWeaponParamStatus(this.WeaponParams, assistStatus);

        // Reads WeaponInfoPrefab without a null check, so ExtendClientRedundantFields must have
        // run before this.
        WeaponInfo.StarWeaponStatus starWeaponStatus = this.WeaponInfoPrefab.WeaponBaseStatus.StarLevels.Find(
            delegate(WeaponInfo.StarWeaponStatus x)
            {
                return (x.StarLevel == this.star_level);
            }
        );

        if (starWeaponStatus != null && starWeaponStatus.FixedWeaponStatus.Count != 0)
        {
            AssistStatus fixedAssistStatus = new AssistStatus();                 
            ToWeaponParamStatus(starWeaponStatus.FixedWeaponStatus, fixedAssistStatus);
            assistStatus.Plus(fixedAssistStatus);
        }
    }
}

[System.Serializable]
public class DbWeaponList
{
    public List<DbWeapon> DbWeapons = new List<DbWeapon>();

    public DbWeaponList()
    {
    }

    public DbWeaponList Duplicate()
    {
        DbWeaponList duplicatedObject = new DbWeaponList();

        for (int i = 0; i < this.DbWeapons.Count; ++i)
        {
            if (this.DbWeapons[i] == null)
            {
                duplicatedObject.DbWeapons.Add(null);
            }
            else
            {
                duplicatedObject.DbWeapons.Add(this.DbWeapons[i].Duplicate());
            }
        }

        return duplicatedObject;
    }

    /// <summary>
    /// Returns the first weapon with that weapon_id, or null.
    /// </summary>
    public DbWeapon FindWeapon(ulong weaponId) {
        return this.DbWeapons.Find(x => x.weapon_id == weaponId);
    }
    
    /// <summary>
    /// Upserts by weapon_id and stores the incoming objects; weapons absent from the input remain
    /// in the list.
    /// </summary>
    public void UpdateWeapons(List<DbWeapon> toUpdateWeapons) {
        foreach (DbWeapon dbWeapon in toUpdateWeapons) {
            int foundIndex = this.DbWeapons.FindIndex(x => x.weapon_id == dbWeapon.weapon_id);
            
            if (foundIndex == -1) {
                this.DbWeapons.Add(dbWeapon);
            } else {
                this.DbWeapons[foundIndex] = dbWeapon;
            }
        }
    }
    
    /// <summary>
    /// Compares names with the "Item_" prefix removed, so weaponNameId must be given without it;
    /// returns the first match or null.
    /// </summary>
    public DbWeapon FindMatchedWeapon(string weaponNameId) {
        DbWeapon matched = DbWeapons.Find(
            delegate(DbWeapon x) {
                return (x.GetWeaponNameId() == weaponNameId);
            }
        );

        return matched;
    }
}

[System.Serializable]
public class DbSoulstone
{
	public ulong soulstone_id = 0;

	public int star_level = 0;

	public List<WeaponInfo.WeaponState> SoulstoneParams = new List<WeaponInfo.WeaponState>();

    public DbSoulstone()
    {
    }

	public DbSoulstone Duplicate()
	{
		DbSoulstone duplicatedObject = (DbSoulstone)MemberwiseClone();
		
		duplicatedObject.SoulstoneParams = new List<WeaponInfo.WeaponState>();
		for (int i = 0; i < SoulstoneParams.Count; ++i)
		{
			if (SoulstoneParams[i] == null)
			{
				duplicatedObject.SoulstoneParams.Add(null);
			}
			else
			{
				duplicatedObject.SoulstoneParams.Add(SoulstoneParams[i].Duplicate());
			}
		}

        return duplicatedObject;
    }

    /// <summary>
    /// An empty param list reports attack; otherwise only the first param's type decides, mapped
    /// through WeaponStateType.ToOptionType.
    /// </summary>
    public WEAPON_OPTION_TYPE GetSoulstoneType() {
        if (SoulstoneParams.Count < 1) {
            return WEAPON_OPTION_TYPE.attack;
        }

        WEAPON_STATE_TYPE stateType = SoulstoneParams[0].Type;
        WEAPON_OPTION_TYPE optionType = WeaponStateType.ToOptionType(stateType);

        return optionType;
    }

    /// <summary>
    /// Clears assistStatus and sums only the soulstone's own params; there is no star-level fixed
    /// status as there is on weapons.
    /// </summary>
    public void ToWeaponStatus(AssistStatus assistStatus) {
        DbWeapon.ToWeaponParamStatus(this.SoulstoneParams, assistStatus);
    }
}

[System.Serializable]
public class DbSoulstoneList
{
	public List<DbSoulstone> DbSoulstones = new List<DbSoulstone>();
	
    public DbSoulstoneList()
    {
    }    

	public DbSoulstoneList Duplicate()
	{
		DbSoulstoneList duplicatedObject = new DbSoulstoneList();
		
		for (int i = 0; i < this.DbSoulstones.Count; ++i)
		{
			if (this.DbSoulstones[i] == null)
			{
				duplicatedObject.DbSoulstones.Add(null);
			}
			else
			{
				duplicatedObject.DbSoulstones.Add(this.DbSoulstones[i].Duplicate());
			}
		}

		return duplicatedObject;
	}

	public DbSoulstone FindSoulstone(ulong soulstoneId) {
		return this.DbSoulstones.Find(x => x.soulstone_id == soulstoneId);
	}
	
	/// <summary>
	/// Applies UpdateSoulstone to each entry in order, so a later entry with a repeated
	/// soulstone_id replaces an earlier one.
	/// </summary>
	public void UpdateSoulstones(List<DbSoulstone> toUpdateSoulstones) {
        foreach (DbSoulstone dbSoulstone in toUpdateSoulstones) {
            UpdateSoulstone(dbSoulstone);
        }
	}

	/// <summary>
	/// Replaces the entry with the same soulstone_id or appends; the incoming object itself is
	/// stored.
	/// </summary>
	public void UpdateSoulstone(DbSoulstone toUpdateSoulstone) {
        int foundIndex = this.DbSoulstones.FindIndex(x => x.soulstone_id == toUpdateSoulstone.soulstone_id);
        
        if (foundIndex == -1) {
            this.DbSoulstones.Add(toUpdateSoulstone);
        } else {
            this.DbSoulstones[foundIndex] = toUpdateSoulstone;
        }
	}
}

[System.Serializable]
public class DbRegenItems
{
	public class DbRegenItem
	{
		public ulong regen_id;
		public ulong user_id;
		public string item_name_id;
		public int item_count;
		public ulong regen_time;

        public DbRegenItem()
		{
        }

		public DbRegenItem Duplicate()
		{
			DbRegenItem duplicatedObject = (DbRegenItem)MemberwiseClone();
			return duplicatedObject;
		}
	}
	
	public List<DbRegenItem> RegenItems = new List<DbRegenItem>();
	
    public DbRegenItems()
    {
    }     

	/// <summary>
	/// Each regen item is copied through its own Duplicate into a fresh list, so the copy's list
	/// and items can change independently.
	/// </summary>
	public DbRegenItems Duplicate()
	{
		DbRegenItems duplicatedObject = (DbRegenItems)MemberwiseClone();
		
		duplicatedObject.RegenItems = new List<DbRegenItem>();
		foreach (DbRegenItem dbRegenItem in RegenItems)
		{
			duplicatedObject.RegenItems.Add(dbRegenItem.Duplicate());
		}

		return duplicatedObject;
	}

	/// <summary>
	/// Returns the first entry for that item_name_id, or null.
	/// </summary>
	public DbRegenItem FindRegenItem(string itemNameId) {
		return RegenItems.Find (x => x.item_name_id == itemNameId);
	}
	
	/// <summary>
	/// Merges a partial set keyed by item_name_id, not regen_id. Each incoming item replaces the
	/// entry for the same item or is appended, and items not in newPartialRegenItems are kept.
	/// </summary>
	public void UpdateRegenItems(DbRegenItems newPartialRegenItems) {
		foreach (DbRegenItem newRegenItem in newPartialRegenItems.RegenItems) {
			int foundIndex = RegenItems.FindIndex (x => x.item_name_id == newRegenItem.item_name_id);
			
			if (foundIndex == -1) {
				RegenItems.Add(newRegenItem);
			} else {
				RegenItems[foundIndex] = newRegenItem;
			}
		}
	}
}

[System.Serializable]
public class DbRevisions
{
	public ulong last_mail_id;

	public DbRevisions()
	{
	}
	
	public DbRevisions Duplicate()
	{
		return (DbRevisions)MemberwiseClone();
	}
}
