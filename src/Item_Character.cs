/*
 * Item for a character, linked by CharacterInfoName to the CharacterFactory's character info. Its
 * JSON export adds the character's numeric id from the rules and whether the default role is
 * creature. The sub class and star level checks read the same factory info, and icon spawning puts
 * a character head, body or animated avatar inside the cloned icon frame.
 */
using UnityEngine;

public class Item_Character : Item
{
    public string CharacterInfoName;

	/// <summary>
	/// Logs an error and returns null when the name has no id in the rules, so the caller gets no
	/// record for this item. A missing factory entry only sets is_creature to false.
	/// </summary>
	public override JSONObject ToItemDbRuleJsonData()
	{
		JSONObject resultJson = base.ToItemDbRuleJsonData();
		
        int characterInfoId = Rules.GetRules().characters_ids.FindCharacterInfoId(CharacterInfoName);
        if (characterInfoId == -1)
		{
			Debug.LogError("CharacterInfoName is not exist:" + CharacterInfoName);
			return null;
		}
		resultJson.AddField("character_info_id", characterInfoId);

		CharacterFactory factory = CharacterFactory.GetFactory();
		CharacterInfo characterInfo = factory.FindCharacterInfo(CharacterInfoName);
		bool isCreature = false;
		if (characterInfo != null)
		{
			isCreature = (characterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE);
		}
		resultJson.AddField("is_creature", isCreature);

		return resultJson;
	}

	public override string GetItemClassType()
	{
		return "ItemClass_Character";
	}
	
	public override string GetItemSubClassType()
	{
		CharacterFactory factory = CharacterFactory.GetFactory();
		CharacterInfo characterInfo = factory.FindCharacterInfo(CharacterInfoName);
		if (characterInfo == null)
		{
			Debug.Log("Wrong ClassInfoName: " + CharacterInfoName);
			return string.Empty;
		}

		return characterInfo.ClassType.ToString();
	}

	/// <summary>
	/// The range check is inclusive: with min 3 and max 5, levels 3 to 5 pass and 6 fails. An
	/// unknown character has no star levels.
	/// </summary>
	public override bool HasStarLevel(int starLevel)
	{
		CharacterFactory factory = CharacterFactory.GetFactory();
		CharacterInfo characterInfo = factory.FindCharacterInfo(CharacterInfoName);
		if (characterInfo == null)
		{
			return false;
		}
		int min, max;
		characterInfo.GetMinMaxStarLevel(out min, out max);
		if ((min <= starLevel && starLevel <= max))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// SmallBoxIcon gets a head icon, CardIcon a body icon and OpenCardIcon an avatar looping its
	/// Idle animation. Any other icon type returns the bare clone.
	/// </summary>
	public override GameObject SpawnItemIcon(string iconType, int starLevel, string layerName, string sortingLayerName)
	{
		Transform iconTr = transform.Find(iconType);
		if (iconTr == null)
		{
			return null;
		}

		GameObject outIcon = GameObject.Instantiate(iconTr.gameObject) as GameObject;
		if (outIcon == null)
		{
			return null;
		}
						
		GameObject characterIcon = null;
		if (iconType == "SmallBoxIcon")
		{
			int resultRarityType = -1;
			characterIcon = GuiCharacterSpawner.SpawnTypedCharacterIcon(GuiCharacterSpawner.CHARACTER_ICON_TYPE.HEAD, CharacterInfoName, starLevel, string.Empty, layerName, sortingLayerName, ref resultRarityType);
		}
		else if (iconType == "CardIcon")
		{
			int resultRarityType = -1;
			characterIcon = GuiCharacterSpawner.SpawnTypedCharacterIcon(GuiCharacterSpawner.CHARACTER_ICON_TYPE.BODY, CharacterInfoName, starLevel, string.Empty, layerName, sortingLayerName, ref resultRarityType);	
		}
		else if (iconType == "OpenCardIcon")
		{
			int resultRarityType = 0;
			characterIcon = GuiCharacterSpawner.SpawnCharacterAvatar(CharacterInfoName, starLevel, string.Empty, 0, layerName, sortingLayerName, out resultRarityType);
			if (characterIcon != null)
			{
				GuiCharacterSpawner.PlayAvatarAnimation(characterIcon, "Idle", WrapMode.Loop);
			}

		}

		if (characterIcon != null)
		{
			LocalTransformData.AttachKeepingLocal(characterIcon.transform, outIcon.transform);
		}

		return outIcon;
	}
}
