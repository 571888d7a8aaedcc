/*
 * Holds a skill tree's per-level chain data on a Unity component and moves it to and from JSON
 * through nested classes that each export and import their own fields, nesting level entries,
 * chain entries and next-attack data. SetSkillTreeFromSkillPrefab builds a single-level tree from
 * a Skill prefab. Level lookups turn a 1-based level number into a level entry. The text helpers
 * combine that entry with skill data from SkillFactory and damage-shape data to produce a debug
 * report and localized descriptions with damage percentages filled in.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillTree : MonoBehaviour
{
	/// <summary>
	/// Number of chain entries, numbered 1 to 3, that SetSkillTreeFromSkillPrefab creates for its
	/// single level.
	/// </summary>
	public const int	MAX_MAIN_SKILL_CHAIN_COUNT = 3;

    public DAMAGE_ATTRIBUTE_TYPE DisplayDamageAttributeType;

    public bool IsSocketType;
    /// <summary>
    /// Exported and imported only when IsSocketType is true; otherwise an import leaves whatever
    /// value it already had.
    /// </summary>
    public SocketTypeConditionData SocketTypeCondition = new SocketTypeConditionData();

	// 캐릭터 정보에서 체인 정보들이 붙변하므로 보통 빈 칸으로 두지만
	// SkillLevel_SocketName 과 같은 형식의 이름을 사용할 수도 있다.
	public string			ExplanationName = string.Empty;

	// 설명 텍스트를 이용하면 된다.
	public string			ExplanationText = string.Empty;

	// 스킬 레벨에 대한 목록.
	public List<SkillTreeLevelInfo>	SkillTreeLevelList = new List<SkillTreeLevelInfo>();

	[System.Serializable]
	public class	NextAttackSkillTree
	{
		// 공격횟수에 따른 확률.
		public float		Probability;		// Probability, ex. 0.2%.
		// 다음 공격 스킬.
		public string		SkillTreeName;
		// 해당 공격 횟수.
		public int			ChainCount;

        /// <summary>
        /// Writes the three fields under keys equal to their names, which ImportFromJsonObject
        /// reads back.
        /// </summary>
        public JSONObject ExportToJsonObject()
        {
            JSONObject jsonObject = new JSONObject();
            jsonObject.AddField("Probability", Probability);
            jsonObject.AddField("SkillTreeName", SkillTreeName);
            jsonObject.AddField("ChainCount", ChainCount);
            return jsonObject;
        }
        /// <summary>
        /// Reads each field by key with defaults of 0, empty string and 0, and always reports
        /// success.
        /// </summary>
        public bool ImportFromJsonObject(JSONObject jsonObject)
        {
            jsonObject.GetField(ref Probability, "Probability", 0f);
            jsonObject.GetField(ref SkillTreeName, "SkillTreeName", string.Empty);
            jsonObject.GetField(ref ChainCount, "ChainCount", 0);
            return true;
        }
    };

	[System.Serializable]
	public class	ChainSkillInfo
	{
		public int		ChainCount;		// 몇 번째 공격인가?, 기존 스킬은 동적인 데이터이므로.
		public string	SkillName;		// Skill name.

		/// <summary>
		/// Per-chain multiplier applied on top of the skill's own damage ratio in PrintDamageRatio
		/// and MakeSkillDescText; 1.0 leaves it unchanged.
		/// </summary>
		public float	DamageRatio = 1.0f;

		public float	SkillCoolTime;	    // 스킬 쿨타임.
		public float	SkillAttackPoint;   // SkillAttackPoint, 스킬이 발동하는 시각, 체인에는 적용되지 않음.
        
        // 다음 연결 스킬 트리.
        public NextAttackSkillTree	NextAttackSkillTree = new NextAttackSkillTree();

        // Generator 소켓에서 사용.
        public float    GenSocketAttackPoint;
        // Generator가 몬스터 생성.
        public float    GenCreatureAttackPoint;

        /// <summary>
        /// Not part of the JSON form, so export and import never carry it;
        /// SetSkillTreeFromSkillPrefab sets it to null.
        /// </summary>
        public GameObject SkillExtendedAbilityPrefab;		// 확장되는 스킬 능력, 능력 프리팹을 생성.

        /// <summary>
        /// Writes every field except SkillExtendedAbilityPrefab, with the next-attack data nested
        /// as its own object.
        /// </summary>
        public JSONObject ExportToJsonObject()
        {
            JSONObject jsonObject = new JSONObject();
            jsonObject.AddField("ChainCount", ChainCount);
            jsonObject.AddField("SkillName", SkillName);
            jsonObject.AddField("DamageRatio", DamageRatio);
            jsonObject.AddField("SkillCoolTime", SkillCoolTime);
            jsonObject.AddField("SkillAttackPoint", SkillAttackPoint);
            jsonObject.AddField("GenSocketAttackPoint", GenSocketAttackPoint);
            jsonObject.AddField("GenCreatureAttackPoint", GenCreatureAttackPoint);
            jsonObject.AddField("NextAttackSkillTree", NextAttackSkillTree.ExportToJsonObject());
            return jsonObject;
        }
        public bool ImportFromJsonObject(JSONObject jsonObject)
        {
            jsonObject.GetField(ref ChainCount, "ChainCount", 0);
            jsonObject.GetField(ref SkillName, "SkillName", string.Empty);
            jsonObject.GetField(ref DamageRatio, "DamageRatio", 0f);
            jsonObject.GetField(ref SkillCoolTime, "SkillCoolTime", 0f);
            jsonObject.GetField(ref SkillAttackPoint, "SkillAttackPoint", 0f);
            jsonObject.GetField(ref GenSocketAttackPoint, "GenSocketAttackPoint", 0f);
            jsonObject.GetField(ref GenCreatureAttackPoint, "GenCreatureAttackPoint", 0f);
            // The nested object goes straight to NextAttackSkillTree, which reads its own fields
            // by key.
            JSONObject nextAttackSkillJsonData = jsonObject.GetField("NextAttackSkillTree");
            NextAttackSkillTree.ImportFromJsonObject(nextAttackSkillJsonData);
            return true;
        }
    };

	[System.Serializable]
	public class	SkillTreeLevelInfo
	{
        // 스킬 레벨.
        public int		    SkillTreeLevel;
        // 체인 정보.
        public List<ChainSkillInfo>	ChainSkills = new List<ChainSkillInfo>();

        public JSONObject ExportToJsonObject()
        {
            JSONObject jsonObject = new JSONObject();
            jsonObject.AddField("SkillTreeLevel", SkillTreeLevel);

            // Chain entries go into a JSON array in list order, and import rebuilds them in that
            // same order.
            JSONObject jsonChainSkillsData = new JSONObject(JSONObject.Type.ARRAY);
            jsonObject.AddField("ChainSkills", jsonChainSkillsData);
            foreach (var chain in ChainSkills)
            {
                jsonChainSkillsData.Add(chain.ExportToJsonObject());
            }

            return jsonObject;
        }

        public bool ImportFromJsonObject(JSONObject jsonObject)
        {
            jsonObject.GetField(ref SkillTreeLevel, "SkillTreeLevel", 0);

            JSONObject chainJsonList = jsonObject.GetField("ChainSkills");
            // Existing chains are discarded before the array is read, so an import replaces the
            // list rather than appending to it.
            ChainSkills.Clear();
            foreach (var js in chainJsonList.list)
            {
                ChainSkillInfo chainSkill = new ChainSkillInfo();
                chainSkill.ImportFromJsonObject(js);
                ChainSkills.Add(chainSkill);
            }
            return true;
        }
    };

	[System.Serializable]
	public class	SocketTypeConditionData
	{
		public CharacterClassType.CLASS_TYPE		ClassType;

        public bool IsClassBaseCondition;
        public int BaseStarLevel;

        public string	CharacterInfoName = string.Empty;

        /// <summary>
        /// The needed star level rises by one per socket skill level, e.g. BaseStarLevel 2 at
        /// socket level 3 gives 5.
        /// </summary>
        public int GetNeedStarLevelForLevelUp(int socketSkillLevel)
        {
            return BaseStarLevel + socketSkillLevel;
        }

        public JSONObject ExportToJsonObject()
        {
            JSONObject jsonObject = new JSONObject();
            // The class type is stored by enum name, so import parses the name back rather than
            // reading a number.
            jsonObject.AddField("ClassType", ClassType.ToString());

            jsonObject.AddField("CharacterInfoName", CharacterInfoName);
            jsonObject.AddField("IsClassBaseCondition", IsClassBaseCondition);
            jsonObject.AddField("BaseStarLevel", BaseStarLevel);
            return jsonObject;
        }

        public bool ImportFromJsonObject(JSONObject jsonObject)
        {
            string classType = string.Empty;
            jsonObject.GetField(ref classType, "ClassType", string.Empty);
            object result = EnumTryParse.TryParse(typeof(CharacterClassType.CLASS_TYPE), classType);
            // An unknown class name stops the import here, leaving CharacterInfoName,
            // IsClassBaseCondition and BaseStarLevel as they were.
            if (result == null)
                return false;
            ClassType = (CharacterClassType.CLASS_TYPE)result;

            jsonObject.GetField(ref CharacterInfoName, "CharacterInfoName", string.Empty);
            jsonObject.GetField(ref IsClassBaseCondition, "IsClassBaseCondition", false);
            jsonObject.GetField(ref BaseStarLevel, "BaseStarLevel", 0);
            return true;
        }
    };

	/// <summary>
	/// Disables the component as soon as it loads, so Unity runs no per-frame callbacks on it.
	/// </summary>
	void	Awake()
	{
		enabled = false;
	}

	/// <summary>
	/// Replaces all levels with one level of three chains (ChainCount 1 to 3), each naming the
	/// prefab's skill and copying its cool time; the prefab name also becomes both explanation
	/// strings.
	/// </summary>
	public void		SetSkillTreeFromSkillPrefab(Skill skillPrefab)
	{
		ExplanationName = skillPrefab.name;
		ExplanationText = skillPrefab.name;
		SkillTreeLevelList.Clear();

		SkillTreeLevelInfo	skillTreeLevelInfo = new SkillTreeLevelInfo();
		for (int chainIndex = 0; chainIndex < MAX_MAIN_SKILL_CHAIN_COUNT; chainIndex++)
		{
			ChainSkillInfo	chainSkillInfo = new ChainSkillInfo();
			chainSkillInfo.ChainCount = chainIndex + 1;
			chainSkillInfo.SkillName = skillPrefab.name;
            chainSkillInfo.SkillCoolTime = skillPrefab.Cooltime;
            chainSkillInfo.SkillExtendedAbilityPrefab = null;

			skillTreeLevelInfo.ChainSkills.Add(chainSkillInfo);
		}
		SkillTreeLevelList.Add(skillTreeLevelInfo);
	}

	// 소켓 형태로 등장했을 때의 콤비네이션 소켓 이름을 돌려준다.
	public static string		ToShortSocketNameId(string skillTreeName)
	{
		// Cuts the prefix off by length without checking that it is there, e.g.
		// SkillTree_Socket_Fire gives Fire; a name shorter than the prefix throws
		// ArgumentOutOfRangeException.
		int		prefixLength = "SkillTree_Socket_".Length;
		string	skillTreeNameId = skillTreeName.Substring(prefixLength);
		return skillTreeNameId;
	}

	public static string		ToSkillTreeNameFromShortSocketNameId(string shortSocketNameId)
	{
		// Inverse of ToShortSocketNameId: Fire becomes SkillTree_Socket_Fire.
		return "SkillTree_Socket_" + shortSocketNameId;
	}

	public int						GetSkillTreeLevelInfoCount()
	{
		return SkillTreeLevelList.Count;
	}

	public SkillTreeLevelInfo		GetSkillTreeLevelInfo(int skillLevel)
	{
		// Skill levels are 1-based, so level 1 reads index 0; an empty list gives null for any
		// level.
		if (SkillTreeLevelList.Count == 0)
        {
            return null;
        }

		// Level 0 or below gives a negative index and returns null.
		int	index = skillLevel - 1;
		if (index < 0)
        {
            return null;
        }

        // Requests past the end clamp to the last entry; with three entries, levels 3, 4 and 5 all
        // return the third.
        if (SkillTreeLevelList.Count <= skillLevel)
        {
            return SkillTreeLevelList[SkillTreeLevelList.Count - 1];
        }

        return SkillTreeLevelList[index];
	}

	// 스킬 트리 중 가장 높은 레벨의 SkillTreeLevelInfo 를 찾는다.
	public SkillTreeLevelInfo	FindMaxSkillLevelInfo()
	{
		// Seeds with the first entry and replaces it only on a strictly higher SkillTreeLevel, so
		// ties keep the earliest; an empty list returns null.
		SkillTreeLevelInfo	maxSkillTreeLevelInfo = null;
		foreach (var s in SkillTreeLevelList)
		{
			if (maxSkillTreeLevelInfo == null)
				maxSkillTreeLevelInfo = s;
			if (maxSkillTreeLevelInfo.SkillTreeLevel < s.SkillTreeLevel)
				maxSkillTreeLevelInfo = s;
		}
		return maxSkillTreeLevelInfo;
	}


    public JSONObject ExportToJsonObject()
    {
        JSONObject jsonObject = new JSONObject();
        jsonObject.AddField("IsSocketType", IsSocketType);
        // The damage attribute is stored by enum name and parsed back from that name on import.
        jsonObject.AddField("DamageAttributeType", DisplayDamageAttributeType.ToString());
        // SocketTypeCondition is written only for socket-type trees, which matches the
        // IsSocketType check in ImportFromJsonObject.
        if (IsSocketType)
        {
            jsonObject.AddField("SocketTypeCondition", SocketTypeCondition.ExportToJsonObject());
        }

        jsonObject.AddField("ExplanationName", ExplanationName);
        jsonObject.AddField("ExplanationText", ExplanationText);

        JSONObject jsonSkillTreeLevelListData = new JSONObject(JSONObject.Type.ARRAY);
        jsonObject.AddField("SkillTreeLevelList", jsonSkillTreeLevelListData);
        foreach (var level in SkillTreeLevelList)
        {
            jsonSkillTreeLevelListData.Add(level.ExportToJsonObject());
        }

        return jsonObject;
    }

    public bool ImportFromJsonObject(JSONObject jsonObject)
    {
        // IsSocketType is read first because it decides below whether SocketTypeCondition is read
        // at all.
        jsonObject.GetField(ref IsSocketType, "IsSocketType", false);

        string damageAttributeTypeName = string.Empty;
        jsonObject.GetField(ref damageAttributeTypeName, "DamageAttributeType", string.Empty);
        object resultDamageAttributeType = EnumTryParse.TryParse(typeof(DAMAGE_ATTRIBUTE_TYPE), damageAttributeTypeName);
        // An unparsable attribute name stops the import here; IsSocketType has already been
        // updated, but nothing after it has.
        if (resultDamageAttributeType == null)
        {
            return false;
        }
        DisplayDamageAttributeType = (DAMAGE_ATTRIBUTE_TYPE)resultDamageAttributeType;


        if (IsSocketType)
        {
            JSONObject socketTypeConditionJsonData = jsonObject.GetField("SocketTypeCondition");
            // The condition's own return value is not consulted, so the import goes on even when
            // its class type fails to parse.
            SocketTypeCondition.ImportFromJsonObject(socketTypeConditionJsonData);
        }

        jsonObject.GetField(ref ExplanationName, "ExplanationName", string.Empty);
        jsonObject.GetField(ref ExplanationText, "ExplanationText", string.Empty);
        
        JSONObject skillTreeLevelListJsonData = jsonObject.GetField("SkillTreeLevelList");
        // Existing levels are cleared before reading, so the imported list replaces the current
        // one.
        SkillTreeLevelList.Clear();
        foreach (var levelJsonData in skillTreeLevelListJsonData.list)
        {
            SkillTreeLevelInfo skillTreeLevel = new SkillTreeLevelInfo();
            skillTreeLevel.ImportFromJsonObject(levelJsonData);
            SkillTreeLevelList.Add(skillTreeLevel);
        }
        return true;
    }
    
    /// <summary>
    /// Builds a multi-line report with one line per chain giving its rounded main and splash damage
    /// percentages, and after each level a line with that level's filled-in description from
    /// MakeSkillDescText. Chains whose skill is not registered are logged and skipped; chains with
    /// no damage-shape data are skipped without a log.
    /// </summary>
    public string   PrintDamageRatio()
	{
		string textString = string.Empty;
		SkillFactory					skillFactory = SkillFactory.GetFactory();
		ManualFactory					manualFactory = ManualFactory.GetFactory();

		SkillDamageShapeManager		skillDamageShapeManager = manualFactory.FindPrefabComponent<SkillDamageShapeManager>("SkillDamageShapeManager");

		foreach (var skillTreeLevelInfo in SkillTreeLevelList)
		{
			foreach (var chainSkillInfo in skillTreeLevelInfo.ChainSkills)
			{
				// 체인 정보.
				string		skillName = chainSkillInfo.SkillName;
				// Socket skills are found by a composed name: CharacterInfoName Character_Knight
				// with SkillName Slash becomes Skill_Knight_Slash; a CharacterInfoName shorter
				// than the prefix throws.
				if (IsSocketType)
				{
					// 소켓 종류이면 캐릭터 이름을 소켓 이름에서 땐 것에 '접두사'로 붙인다.
					string		characterInfoName = SocketTypeCondition.CharacterInfoName.Substring("Character_".Length);
					skillName = "Skill_" + characterInfoName + "_" + chainSkillInfo.SkillName;
				}

				Skill			skill = skillFactory.FindSkill(skillName);
				if (skill == null)
				{
					Debug.Log("not existing skill: " + skillName + " on " + name);
					continue;
				}
				SkillDamageShapeManager.DamageShapeData	damageShapeData = SkillDamageShapeManager.GetDamageShapeData(skill.DamgeShapeType);
				if (damageShapeData == null)
				{
					continue;
				}

				// Percent rounded half up: SkillDamageRatio 1.25, DamageRatio 1 and
				// MainDamageRatio 0.5 give 62.5 + 0.5, which floors to 63.
				int		damageRatio = Mathf.FloorToInt(skill.SkillDamageRatio * chainSkillInfo.DamageRatio * damageShapeData.MainDamageRatio * 100f + 0.5f);
				// Splash also multiplies by the shape's SplashDamageRatio; with 0.5, the same
				// inputs give 31.25 + 0.5, which floors to 31.
				int		splashDamageRatio = Mathf.FloorToInt(skill.SkillDamageRatio * chainSkillInfo.DamageRatio * damageShapeData.MainDamageRatio * damageShapeData.SplashDamageRatio * 100f + 0.5f);

				textString += name + ": type = " + skill.DamgeShapeType + ", skill level = " + skillTreeLevelInfo.SkillTreeLevel + ", chain= " + chainSkillInfo.ChainCount + ", ratio= " + damageRatio + "%, splash ratio = " + splashDamageRatio + "%,\tname: " + chainSkillInfo.SkillName + "\n";
			}
            // Each level's description is resolved through MakeSkillDescText, so its placeholders
            // show the same percentages as the lines above.
            textString += "    " + MakeSkillDescText(skillTreeLevelInfo.SkillTreeLevel) + "\n";
        }
		return textString;
	}


	/// <summary>
	/// Fetches the localized text under desc_lv plus the level, e.g. desc_lv2, then replaces each
	/// chain's (chN) placeholder with that chain's rounded main damage percent. The level lookup
	/// clamps as in GetSkillTreeLevelInfo, so levels past the list use the last entry's chains; for
	/// levels below 1 the text comes back unchanged.
	/// </summary>
	public string	MakeSkillDescText(int skillTreeLevel)
	{
		string skillDescText = MultiLanguage.KeyToText(gameObject, "desc_lv" + skillTreeLevel).Text;
		SkillTreeLevelInfo skillTreeLevelInfo = GetSkillTreeLevelInfo(skillTreeLevel);
		if (skillTreeLevelInfo == null)
		{
			return skillDescText;
		}

		SkillFactory					skillFactory = SkillFactory.GetFactory();
		ManualFactory					manualFactory = ManualFactory.GetFactory();
		SkillDamageShapeManager			skillDamageShapeManager = manualFactory.FindPrefabComponent<SkillDamageShapeManager>("SkillDamageShapeManager");

		string	resultString = skillDescText;
		for (int index = 0; index < skillTreeLevelInfo.ChainSkills.Count; index++)
		{
			// 체인 정보.
			ChainSkillInfo chainSkillInfo = skillTreeLevelInfo.ChainSkills[index];
			string		skillName = chainSkillInfo.SkillName;
			// Socket skills use the same composed name as in PrintDamageRatio.
			if (IsSocketType)
			{
				// 소켓 종류이면 캐릭터 이름을 소켓 이름에서 땐 것에 '접두사'로 붙인다.
				string		characterInfoName = SocketTypeCondition.CharacterInfoName.Substring("Character_".Length);
				skillName = "Skill_" + characterInfoName + "_" + chainSkillInfo.SkillName;
			}

			Skill			skill = skillFactory.FindSkill(skillName);
			if (skill == null)
			{
				// 등록되지 않은 스킬.
				Debug.Log("not existing skill: " + skillName + " on " + name);
				// A skill that is not registered leaves its placeholder in the text untouched.
				continue;
			}
			SkillDamageShapeManager.DamageShapeData	damageShapeData = SkillDamageShapeManager.GetDamageShapeData(skill.DamgeShapeType);
			if (damageShapeData == null)
			{
				// A skill with no damage-shape data also leaves its placeholder untouched.
				continue;
			}

			int		damageRatio = Mathf.FloorToInt(skill.SkillDamageRatio * chainSkillInfo.DamageRatio * damageShapeData.MainDamageRatio * 100f + 0.5f);
			int		splashDamageRatio = Mathf.FloorToInt(skill.SkillDamageRatio * chainSkillInfo.DamageRatio * damageShapeData.MainDamageRatio * damageShapeData.SplashDamageRatio * 100f + 0.5f);

			// 파라미터 교체?
			string	findString = "(ch" + skillTreeLevelInfo.ChainSkills[index].ChainCount + ")";
			// Placeholders are keyed by ChainCount, not list position: ChainCount 2 matches (ch2),
			// and every occurrence of it is replaced.
			string	replaceString = damageRatio.ToString();

			resultString = resultString.Replace(findString, replaceString);
		}
		return resultString;
	}
};
