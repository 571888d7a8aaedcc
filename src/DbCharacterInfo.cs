using System;
using System.Xml.Serialization;


[Serializable]


/// <summary>
/// 서버와의 통신 및 클라이언트의 데이터교환을 위한 용도로 사용합니다.
/// </summary>
public class DbCharacterInfo
{
	public ulong	user_id;
	public ulong	character_id;

	public int		character_info_id;	// in CharactersInfos.

	public int		char_acc_exp;
	public int		star_level;
	public int		char_level;
	public int[]	part_levels = new int[2];

	public int		main_skill_level;

	public string	socket_skill_id;
	public int		socket_skill_level;

	public int		character_type;

	public ulong	weapon_id;

	//	Extended fields. ... Being used as a Client-side field.

	[NonSerialized]
	public string	CharacterInfoName;		// i.e. "Character_Maid", type_name + id

	[NonSerialized]
	public string	ShortCharacterInfoName;		// i.e. "Maid", the info name without the "Character_" prefix.

	//	User-defined or maybe carved within a game.
	[NonSerialized]
	public string   CharacterName;			// i.e. "Maid_30157891564140039", the variable is same as others, but cannot be more than concatenating.

	//	A directly reference to a prefab in a disk.
	[NonSerialized]	// can't serialize. need a reference to a prefab.
	public CharacterInfo	PrefabCharacterInfo;

	//	Sub-state management for LevelUp.
	[NonSerialized]
	public int sub_state_level = 1;

	//	Skill tree names.
	[NonSerialized]
	public string	SocketSkillTreeName;

	//	A skill tree reference.
	[NonSerialized]	// can't serialize. need a reference to a prefab.
	public SkillTree	SocketPrefabSkillTree;


	public DbCharacterInfo()
	{

	}

	/// <summary>
	/// part_levels is cloned; prefab and skill tree references stay shared with the original.
	/// </summary>
	public DbCharacterInfo	Duplicate()
	{
		DbCharacterInfo	newCharacterInfo = (DbCharacterInfo)MemberwiseClone();
		newCharacterInfo.part_levels = (int[])part_levels.Clone();

		return newCharacterInfo;
	}


	public void InitAsDefault()
	{
		user_id = 0;
		character_id = 0;
		character_info_id = 0;
		char_acc_exp= 0;
		star_level = 1;
		char_level = 1;

		part_levels[0] = 0;
		part_levels[1] = 0;

		sub_state_level = 1;
	}


	/// <summary>
	/// Drops the "Character_" prefix, e.g. "Character_Maid" gives "Maid"; a shorter name throws.
	/// </summary>
	public static string	ToShortCharacterInfoName(string characterInfoName)
	{
		int	Index = "Character_".Length;
		string	shortName = characterInfoName.Substring(Index);

		return shortName;
	}


	/// <summary>
	/// Fills the client-only fields from the rules and factories; must run before
	/// FindCharacterFullName, which reads PrefabCharacterInfo.
	/// </summary>
	public void ExtendClientRedundantFields()
	{
		string	characterInfoName = Rules.GetRules().characters_ids.FindCharacterInfoName(character_info_id);
		// An empty lookup keeps the previous CharacterInfoName instead of clearing it.
		if (characterInfoName != string.Empty)
		{
			CharacterInfoName = characterInfoName;
		}

		CharacterName = CharacterInfoName + character_id;

		ShortCharacterInfoName = ToShortCharacterInfoName(CharacterInfoName);

		CharacterFactory		factory = CharacterFactory.GetFactory();
		CharacterInfo	prefabCharacterInfo = factory.FindCharacterInfo(CharacterInfoName);
		PrefabCharacterInfo = prefabCharacterInfo;

		sub_state_level = char_level; // 일시적인 코드. 저장되지는 않지만 HUD상에 표시되는 기본 레벨은 서브스테이트레벨로 하되, 그것이 필요할 때
									// 변수를 세팅한다.

		// 소캣스킬이 장착이 되어있을 경우만
		if (socket_skill_id != string.Empty)
		{
			SocketSkillTreeName = SkillTree.ToSkillTreeNameFromShortSocketNameId(socket_skill_id);

			SkillTreeFactory	skillFactory = SkillTreeFactory.GetFactory();
			SkillTree	PrefabSocketSkillTree = skillFactory.FindSkillTree(SocketSkillTreeName);
			SocketPrefabSkillTree = PrefabSocketSkillTree;
		}
		else
		{
			SocketSkillTreeName = string.Empty;
		}
	}


	public bool	IsFullCharacterLevel()
	{
		return Character.IsFullCharacterLevel(star_level, char_level);
	}

	public bool	IsFullReinforcement()
	{
		int	MaxReinforcementLevel = Rules.GetRules().characters_reinforcements.GetMaxReinforcementLevel(star_level);

		// Full only when both parts reach the max reinforcement level for the current star level.
		if (MaxReinforcementLevel <= part_levels[0] && MaxReinforcementLevel <= part_levels[1])
		{
			return true;
		}

		return false;
	}


	public MultiLanguage.ProperLangText	FindCharacterFullName()
	{
		return PrefabCharacterInfo.FindCharacterFullName(star_level);
	}

}
