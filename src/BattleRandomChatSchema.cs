/*
 * Picks chat text from a hierarchy of child nodes holding MultiLangText: one node per character
 * under Characters, plus TroopShared and MonsterShared nodes whose lines are shared by a role. A
 * line is picked uniformly from the shared and personal lines combined, then resolved to the
 * current game language.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleRandomChatSchema : MonoBehaviour
{
	const string SchemaNameCharacters = "Characters";
	const string SchemaNameMonsterShared = "MonsterShared";
	const string SchemaNameTroopShared = "TroopShared";

	public string ChooseRandomChat(CharacterInfo characterInfo)
	{
		Transform sharedSchema = null;
		if( ROLE_TYPE.ROLE_TROOP == characterInfo.DefaultRoleType )
		{
			sharedSchema = transform.Find(SchemaNameTroopShared);
		}
		else if( ROLE_TYPE.ROLE_MONSTER == characterInfo.DefaultRoleType )
		{
			sharedSchema = transform.Find(SchemaNameMonsterShared);
		}

		if(null == sharedSchema)
		{
			return string.Empty;
		}

		Transform transformCharacter = transform.Find(SchemaNameCharacters + "/" + characterInfo.name);
		MultiLangText multiLangText = transformCharacter.gameObject.GetComponent<MultiLangText>();
		if(null == multiLangText)
		{
			return string.Empty;
		}

		if(0 == multiLangText.TextList.Count)
		{
			return string.Empty;
		}

		MultiLangText sharedText = sharedSchema.gameObject.GetComponent<MultiLangText>();
		int nSharedCount = (null == sharedText) ? 0 : sharedText.TextList.Count;
		int nChatChoseRange = nSharedCount + multiLangText.TextList.Count;
		int nChatChose = Random.Range(0, nChatChoseRange);

		string randomText = string.Empty;
		if( nChatChose < nSharedCount )
		{
			randomText = GetChatText(sharedSchema, nChatChose);
		}
		else
		{
			randomText = GetChatText(transformCharacter, nChatChose- nSharedCount);
		}

		return randomText;
	}

	/// <summary>
	/// Looks up text for gameInfo.Language and, failing that, for the code def; an empty string
	/// comes back if neither exists.
	/// </summary>
	public string GetChatText(Transform transformCharacter, int chatIndex)
	{
		MultiLangText multiLangText = transformCharacter.gameObject.GetComponent<MultiLangText>();
		if(null == multiLangText)
		{
			return string.Empty;
		}
		
		if(0 == multiLangText.TextList.Count)
		{
			return string.Empty;
		}

		// chatIndex must be below TextList.Count, and it counts MultiLangText entries. Shared
		// picks index by the shared node's own TextList.Count.
		MultiLanguage.TargetMultiText targetMulitiText = multiLangText.TextList[chatIndex];

		GameInfo gameInfo = GameInfo.GetGameInfo();
		if(null == gameInfo)
		{
			return string.Empty;
		}

		MultiLanguage.CountryText countryText = targetMulitiText.MultiCountyText.Find(x => x.Code == gameInfo.Language);
		if(null == countryText)
		{				
			countryText = targetMulitiText.MultiCountyText.Find(x => x.Code == "def");
		}

		if(null == countryText)
		{
			return string.Empty;
		}

		return countryText.Text;
	}

	/// <summary>
	/// Returns the names of the Characters node's direct children; ChatRandomCharacter matches
	/// these against CharacterInfoName.
	/// </summary>
	public List<string> GatherRandomChatCharacters()
	{
		List<string> listString = new List<string>();

		Transform transformCharacters = transform.Find(SchemaNameCharacters);
		foreach (Transform transformCharacter in transformCharacters) {
			listString.Add(transformCharacter.gameObject.name);
		}

		return listString;
	}

};
