using System;
using System.Collections.Generic;

//
// 유저네임에 관한 룰
//
public class rule_user_names : RuleBase
{
	/// <summary>
	/// Names are compared case-insensitively by IsBadUserName, so entries differing only in case
	/// are redundant.
	/// </summary>
	public List<string> BadUserNames = new List<string>();

	public rule_user_names()
	{
	}

	public override string GetRuleName()
	{
		return "user_names";
	}

	//
	// 서버에 보낼 룰을 만들어 리턴
	//
	public override JSONObject MakeServerRule()
	{
		JSONObject jsonObject = new JSONObject();

		jsonObject.AddField("BadUserNames", MakeBadUserNamesJsonObject());

		return jsonObject;
	}

	private JSONObject MakeBadUserNamesJsonObject()
	{
		// 나쁜유저네임 목록을 오브젝트(key - value로 구성된 object)로 만든다.

		JSONObject jsonObject = new JSONObject();
		foreach (string badName in BadUserNames)
		{
			// The server receives the names as keys of an object with value 1, so a duplicate name
			// yields a repeated key.
			jsonObject.AddField(badName, 1);
		}

		return jsonObject;
	}

	public bool IsBadUserName(string userName)
	{
		// 나쁜 이름인지 리턴
		string lowerUserName = userName.ToLower();

		// Both sides are lowered with ToLower, which follows the current culture.
		int foundIndex = BadUserNames.FindIndex(delegate(string x) { return x.ToLower() == lowerUserName; });
		return foundIndex != -1;
	}
}
