/*
 * Holds a character's static definition as a component: class and attack types, role, physics,
 * base HP and Pw, speed, AI prefab, skill trees, per-star-level stats and usual animations.
 * SkillTreeData and CharacterStatusInfo each convert to and from JSONObject. The CSV forms tag
 * every row with the character's object name, and the JSON form is a plain array of star levels.
 * SkillTreeData finds its SkillTree prefab only when first asked and then caches it. Helpers
 * derive the star-level range and a base state value, look up localized names, and map attached
 * types to user skill tree types.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CharacterInfo : MonoBehaviour
{
    private void Awake()
    {
        enabled = false;
    }

    public string AvatarName;
    public CharacterClassType.CLASS_TYPE ClassType = CharacterClassType.CLASS_TYPE.unknown;
    public bool IsSkyUnit = false;

    public ATTACK_TYPE AttackType;
    public CHARACTER_LOCATED_TYPE AttackTargetType;
    
    public ROLE_TYPE DefaultRoleType;
    public CHAIN_CHARACTER_TYPE ChainCharacterType;

    [Multiline]
    public string DescriptionText;

    public CHARACTER_PHYSICS_TYPE CharacterPhysicsType;
    public float Weight = 1f;
    public float FlyingHeight = 0f;

    public float RoleRatio = 0; 

    public float CharacterBaseHp = 0;
    public float CharacterBasePw = 0;

    public float Speed = 0;

    public GameObject AiPrefab = null;

    // 캐릭터의 스킬들을 가지고 있는 SkillTree 프리팹의 리스트.
    [System.Serializable]
    public class SkillTreeData
    {
        public string   SkillTreeName;

        public SKILL_ATTACHED_TYPE SkillAttachedType;
        public int SkillUsingOrder = 0;

        public bool CooltimeOnStarting;

        /// <summary>
        /// These cache fields are not serialized. SkillTreePrefab holds the looked-up tree, and
        /// ExtendedRedundantFields records that the lookup has run, even when it found nothing.
        /// </summary>
        [NonSerialized]
        private SkillTree SkillTreePrefab = null;
		[NonSerialized]
		private bool ExtendedRedundantFields = false;
        public SkillTreeData()
        {
            ExtendedRedundantFields = false;
        }

		public void ExtendClientRedundantFields()
		{
			SkillTreeFactory stFactory = SkillTreeFactory.GetFactory ();
			// Searches the skill tree prefab factory first, then falls back to the memory skill
			// tree factory with the same name. The result may still be null.
			this.SkillTreePrefab = stFactory.FindPrefabComponent<SkillTree>(SkillTreeName);
            if (this.SkillTreePrefab == null)
            {
                MemorySkillTreeFactory msFactory = MemorySkillTreeFactory.GetFactory();
                this.SkillTreePrefab = msFactory.FindMemorySkillTreePreafabFromSkillName(SkillTreeName);
            }

			// The flag is set whether or not the lookup succeeded, so FindSkillTree does not retry
			// a failed name and keeps returning null for it.
			ExtendedRedundantFields = true;
		}

		public SkillTree FindSkillTree()
		{
			if (ExtendedRedundantFields == false)
				ExtendClientRedundantFields();

			return SkillTreePrefab;
		}

		/// <summary>
		/// SkillAttachedType, SkillUsingOrder and CooltimeOnStarting are written as strings, for
		/// example "SKILL_ATTACHED_MAIN", "2" and "True".
		/// </summary>
		public JSONObject ExportToCsvObjet(string characterInfoName)
		{
			JSONObject result = new JSONObject ();
			result.AddField ("Character", characterInfoName);
			result.AddField ("SkillTreeName", SkillTreeName);
			result.AddField ("SkillAttachedType", SkillAttachedType.ToString ());
			result.AddField ("SkillUsingOrder", SkillUsingOrder.ToString ());
			result.AddField ("CooltimeOnStarting", CooltimeOnStarting.ToString ());
			return result;
		}

		public void ImportFromCsvObjet(JSONObject csvSkillTreeData)
		{
			csvSkillTreeData.GetField (ref SkillTreeName, "SkillTreeName", string.Empty);

			string skillTreeTypeInCsvData = string.Empty;
			csvSkillTreeData.GetField (ref skillTreeTypeInCsvData, "SkillAttachedType", string.Empty);
			// Enum.Parse needs the exact member name and throws ArgumentException for an empty
			// string or an unknown name, so that row's import stops at this point.
			SkillAttachedType = (SKILL_ATTACHED_TYPE)Enum.Parse (typeof(SKILL_ATTACHED_TYPE), (string)skillTreeTypeInCsvData);

			csvSkillTreeData.GetField (ref SkillUsingOrder, "SkillUsingOrder", 0);
			csvSkillTreeData.GetField (ref CooltimeOnStarting, "CooltimeOnStarting", false);
		}
    }
    public List<SkillTreeData> SkillTreeList = new List<SkillTreeData>();

    /// <summary>
    /// A separate skill tree entry that is kept outside SkillTreeList, so
    /// ExportSkillTreeListToCsvObjet does not write it.
    /// </summary>
    public SkillTreeData DynamicSkillTreeOnBoss = new SkillTreeData();
    

    [System.Serializable]
    public class CharacterStatusInfo
	{
		public List<StarLevelStatus> StarLevels = new List<StarLevelStatus>();

		public JSONObject ExportToJsonObjet()
		{
			// JSON form: an array with one object per star level, each produced by
			// StarLevelStatus's own exporter.
			JSONObject result = new JSONObject (JSONObject.Type.ARRAY);
			foreach(StarLevelStatus starLevel in StarLevels)
			{
				JSONObject jsonLevel = starLevel.ExportToJsonObjet();
				result.list.Add(jsonLevel);
			}
			return result;
		}

		public JSONObject ExportToCsvObjet(string characterInfoName)
		{
			// CSV form: one flat row per star level. Each stat appears as a Base.X and Inc.X pair,
			// followed by the character name and the star level.
			JSONObject result = new JSONObject (JSONObject.Type.ARRAY);
			foreach(StarLevelStatus starLevel in StarLevels)
			{
				JSONObject starLevelObject = new JSONObject();
				starLevelObject.AddField("Character", characterInfoName);
				starLevelObject.AddField("StarLevel", starLevel.StarLevel);
				starLevelObject.AddField("Base.Hp",  starLevel.Base.Hp);
				starLevelObject.AddField("Inc.Hp",   starLevel.Inc.Hp);
				starLevelObject.AddField("Base.Pw",  starLevel.Base.Pw);
				starLevelObject.AddField("Inc.Pw",   starLevel.Inc.Pw);
				starLevelObject.AddField("Base.Speed",starLevel.Base.Speed);
				starLevelObject.AddField("Inc.Speed", starLevel.Inc.Speed);
				starLevelObject.AddField("Base.Pd",  starLevel.Base.Pd);
				starLevelObject.AddField("Inc.Pd",   starLevel.Inc.Pd);
				starLevelObject.AddField("Base.Md",  starLevel.Base.Md);
				starLevelObject.AddField("Inc.Md",   starLevel.Inc.Md);
				starLevelObject.AddField("Base.Cri", starLevel.Base.Cri);
				starLevelObject.AddField("Inc.Cri",  starLevel.Inc.Cri);
				starLevelObject.AddField("Base.Bs",  starLevel.Base.Bs);
				starLevelObject.AddField("Inc.Bs",   starLevel.Inc.Bs);
				starLevelObject.AddField("Base.Dodge",starLevel.Base.Dodge);
				starLevelObject.AddField("Inc.Dodge", starLevel.Inc.Dodge);
				starLevelObject.AddField("Base.Pdp", starLevel.Base.Pdp);
				starLevelObject.AddField("Inc.Pdp",  starLevel.Inc.Pdp);
				starLevelObject.AddField("Base.Mdp", starLevel.Base.Mdp);
				starLevelObject.AddField("Inc.Mdp",  starLevel.Inc.Mdp);
				
				result.list.Add(starLevelObject);
			}
			return result;
		}

		public void ImportFromCsvObjet(JSONObject jsonStatusList)
		{
			// The table is replaced completely, in row order. An empty input leaves an empty
			// table.
			StarLevels.Clear ();
			for (int i = 0; i < jsonStatusList.list.Count; i++) 
			{
				StarLevelStatus star = new StarLevelStatus ();
				// Added before it is filled in. star is a reference, so the GetField writes below
				// land in the stored entry.
				StarLevels.Add (star);

				JSONObject jsonStarObject = jsonStatusList.list[i];
				jsonStarObject.GetField(ref star.StarLevel, "StarLevel", 0);
				jsonStarObject.GetField(ref star.Base.Hp, "Base.Hp", 0f);
				jsonStarObject.GetField(ref star.Base.Pw, "Base.Pw", 0f);
				jsonStarObject.GetField(ref star.Base.Speed, "Base.Speed", 0f);
				jsonStarObject.GetField(ref star.Base.Pd, "Base.Pd", 0f);
				jsonStarObject.GetField(ref star.Base.Md, "Base.Md", 0f);
				jsonStarObject.GetField(ref star.Base.Cri, "Base.Cri", 0f);
				jsonStarObject.GetField(ref star.Base.Bs, "Base.Bs", 0f);
				jsonStarObject.GetField(ref star.Base.Dodge, "Base.Dodge", 0f);
				jsonStarObject.GetField(ref star.Base.Pdp, "Base.Pdp", 0f);
				jsonStarObject.GetField(ref star.Base.Mdp, "Base.Mdp", 0f);

				jsonStarObject.GetField(ref star.Inc.Hp, "Inc.Hp", 0f);
				jsonStarObject.GetField(ref star.Inc.Pw, "Inc.Pw", 0f);
				jsonStarObject.GetField(ref star.Inc.Speed, "Inc.Speed", 0f);
				jsonStarObject.GetField(ref star.Inc.Pd, "Inc.Pd", 0f);
				jsonStarObject.GetField(ref star.Inc.Md, "Inc.Md", 0f);
				jsonStarObject.GetField(ref star.Inc.Cri, "Inc.Cri", 0f);
				jsonStarObject.GetField(ref star.Inc.Bs, "Inc.Bs", 0f);
				jsonStarObject.GetField(ref star.Inc.Dodge, "Inc.Dodge", 0f);
				jsonStarObject.GetField(ref star.Inc.Pdp, "Inc.Pdp", 0f);
				jsonStarObject.GetField(ref star.Inc.Mdp, "Inc.Mdp", 0f);
			}
		}

		public void ImportFromJsonObject(JSONObject jsonStarLevels)
		{
			// Input that is not an array is logged and ignored, and the existing StarLevels stay
			// as they were. An array input clears them before importing.
			if (jsonStarLevels.IsArray == false) 
			{
				Debug.Log("import error: CharacterStatusInfo.jsonStarLevels, StarLevels is not array");
				return;
			}

			this.StarLevels.Clear();
			for(int i = 0; i < jsonStarLevels.list.Count; i++)
			{
				StarLevelStatus starLevel = new StarLevelStatus();
				starLevel.ImportFromJsonObjet(jsonStarLevels.list[i]);
				this.StarLevels.Add(starLevel);
			}
		}

        public StarLevelStatus FindStarLevelStatus(int starLevel)
        {
            // The first entry with that star level wins. Null means the level is missing from the
            // table.
            int foundIndex = this.StarLevels.FindIndex(x => x.StarLevel == starLevel);
            if (foundIndex == -1)
                return null;

            return this.StarLevels[foundIndex];
        }
	}

	public CharacterStatusInfo StatusInfo = new CharacterStatusInfo();

	public bool CharacterIsMovable = true;

    [System.Serializable]
    public class UsualAnimation
    {
        public string Name;
        public string ClipName;
    }
    public List<UsualAnimation> UsualAnimations = new List<UsualAnimation>();
    public List<string> PassiveSkillTreeList = new List<string>();

    public void CopyToGameInfoCharacterData(DbCharacterInfo characterData)
    {
        // Only the object name is copied into the DB record.
        characterData.CharacterInfoName = this.name;
    }

    public float ComputeBaseState()
    {
        // Geometric mean of base HP and Pw. For example, HP 100 and Pw 400 give sqrt(40000) = 200.
        // If either value is negative and the other positive, the result is NaN.
        return Mathf.Sqrt(this.CharacterBaseHp * this.CharacterBasePw);
    }

    /// <summary>
    /// Scans StarLevels and ignores entries with level 0. For the levels [0, 3, 1, 5] it returns
    /// min 1, max 5 and true. A null status, an empty table or a table of zeros returns false with
    /// both values at -1.
    /// </summary>
    public bool GetMinMaxStarLevel(out int minStarLevel, out int maxStarLevel)
    {
        minStarLevel = -1;
        maxStarLevel = -1;

        if (StatusInfo == null)
            return false;

        if (StatusInfo.StarLevels == null)
            return false;
        

        for (int i = 0; i < StatusInfo.StarLevels.Count; i++)
        {
            // 이전버전의 csv파일의 경우 값을 하나만 집어넣는 방식이어서 0이 들어가있을 수 있다.
            if (StatusInfo.StarLevels[i].StarLevel == 0)
                continue;

            // The first non-zero level seeds both min and max. After that, each level only widens
            // the range.
            if (minStarLevel == -1)
            {
                minStarLevel = StatusInfo.StarLevels[i].StarLevel;
                maxStarLevel = StatusInfo.StarLevels[i].StarLevel;
            }
            else
            {
                if (StatusInfo.StarLevels[i].StarLevel < minStarLevel)
                    minStarLevel = StatusInfo.StarLevels[i].StarLevel;

                if (maxStarLevel < StatusInfo.StarLevels[i].StarLevel)
                    maxStarLevel= StatusInfo.StarLevels[i].StarLevel;
            }
        }

        if (maxStarLevel == -1) 
            return false;

        return true;
    }

    public static USER_SKILL_TREE_TYPE SkillAttachedTypeToUserSkillTreeType(SKILL_ATTACHED_TYPE skillAttachedType)
    {
        switch (skillAttachedType)
        {
            case SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN:
                return USER_SKILL_TREE_TYPE.USER_SKILL_TREE_MAIN;

            case SKILL_ATTACHED_TYPE.SKILL_ATTACHED_ULTRA:
                return USER_SKILL_TREE_TYPE.USER_SKILL_TREE_ULTRA;

            case SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET:
                return USER_SKILL_TREE_TYPE.USER_SKILL_TREE_SOCKET;
        }

        // Any attached type without a case above maps to USER_SKILL_TREE_MAX.
        return USER_SKILL_TREE_TYPE.USER_SKILL_TREE_MAX;
    }
	static public bool IsMeleeCharacter(ATTACK_TYPE attackType)
	{
		// Body-throw attackers count as melee along with ATTACK_MELEE.
		return attackType == ATTACK_TYPE.ATTACK_MELEE || attackType == ATTACK_TYPE.ATTACK_BODY_THROW;
    }   

	public static CharacterInfo.SkillTreeData CreateDynamicSocketSkillTreeData (string skillTreeName)
	{
		CharacterInfo.SkillTreeData skillTreeData = new CharacterInfo.SkillTreeData ();
		skillTreeData.SkillTreeName = skillTreeName;
		skillTreeData.SkillAttachedType = SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET;
		skillTreeData.SkillUsingOrder = 0;
		// Socket entries start with their cooltime on and use order 0. Their prefab is resolved
		// right away instead of on first use.
		skillTreeData.CooltimeOnStarting = true;

		skillTreeData.ExtendClientRedundantFields ();
        return skillTreeData;
	}

	public JSONObject ExportSkillTreeListToCsvObjet()
	{
		JSONObject result = new JSONObject (JSONObject.Type.ARRAY);
		foreach (SkillTreeData skillTreeData in SkillTreeList) 
		{
			JSONObject csvSkillTreeData = skillTreeData.ExportToCsvObjet(this.name);
			// Each row carries this object's name, which ImportSkillTreeListFromCsvObjet does not
			// read back.
			result.Add(csvSkillTreeData);
		}

		return result;
	}

	public void ImportSkillTreeListFromCsvObjet(JSONObject csvSkillTreeList)
	{
		// Replaces the whole list with the CSV rows, in order.
		SkillTreeList.Clear ();
		for (int stIndex = 0; stIndex < csvSkillTreeList.list.Count; stIndex++) 
		{
			SkillTreeData skillTreeData = new SkillTreeData();
			skillTreeData.ImportFromCsvObjet(csvSkillTreeList.list[stIndex]);
			SkillTreeList.Add(skillTreeData);
        } 
	}

    public MultiLanguage.ProperLangText FindCharacterBasicName()
    {
        MultiLanguage.ProperLangText langText =  MultiLanguage.KeyToText(this.gameObject, "name");
        return langText;

    }
    public MultiLanguage.ProperLangText FindCharacterFullName(int starLevel)
    {
        MultiLanguage.ProperLangText baseText = MultiLanguage.KeyToText(this.gameObject, "name");
        // The prefix key is built from the star level, so star 3 looks up "prename_s3".
        MultiLanguage.ProperLangText prename = MultiLanguage.KeyToText(this.gameObject, "prename_s" + starLevel);

		bool hasKey = MultiLanguage.HasKeyText(this.gameObject, "prename_s" + starLevel);
        MultiLanguage.ProperLangText langText = null;
        // When the prefix key exists, the result reads as the prefix, a space, then the base name.
        // Otherwise it is the base name alone.
        if (hasKey)
        {
            prename.Text = prename.Text + " " + baseText.Text;
            langText = prename;
        }
        else
        {
            langText = baseText;
        }
        return langText;
    }
}
