/*
 * Holds one star level's base stats and per-level increments, round-trips them through JSON, and
 * computes a character's stats linearly from its character level and sub-state level.
 */
using UnityEngine;

// 별 등급에 따른 증가값. 캐릭터 능력치 등을 수정.
[System.Serializable]
public class	StarLevelStatus
{
	public int		StarLevel;
	public string	PrefixTitle = string.Empty;
	public Status	Base = new Status();
	public Status	Inc = new Status();

	public			StarLevelStatus()
	{
	}

	public JSONObject		ExportToJsonObjet()
	{
		JSONObject jsonObject = new JSONObject();
		jsonObject.AddField("StarLevel", StarLevel);
		// PrefixTitle is wrapped as a JSON string object; Base and Inc nest as objects under their
		// own keys.
		jsonObject.AddField("PrefixTitle", JSONObject.StringObject(PrefixTitle));
		jsonObject.AddField("Base", Base.ExportToJsonObjet());
		jsonObject.AddField("Inc", Inc.ExportToJsonObjet());
		return jsonObject;
	}

	public void		ImportFromJsonObjet(JSONObject jsonData)
	{
		jsonData.GetField(ref StarLevel, "StarLevel", 0);
		jsonData.GetField(ref PrefixTitle, "PrefixTitle", string.Empty);
		JSONObject baseData = jsonData.GetField("Base");
		JSONObject incData = jsonData.GetField("Inc");
		Base.ImportFromJsonObjet(baseData);
		Inc.ImportFromJsonObjet(incData);
	}

	/// <summary>
	/// HP and power grow with characterLevel and the other stats with subStateLevel, each as Base +
	/// Inc × (level − 1), so level 1 yields Base. Example: Base.Hp 100, Inc.Hp 10 and level 5 give
	/// 140. The results are written into the given status's fields.
	/// </summary>
	public void		ComputeLevelStatus(int characterLevel, int subStateLevel, AssistStatus status)
	{
		status.Hp = Base.Hp + Inc.Hp * (characterLevel - 1);
		status.Pw = Base.Pw + Inc.Pw * (characterLevel - 1);
		status.Speed = Base.Speed + Inc.Speed * (subStateLevel - 1);
		status.Pd = Base.Pd + Inc.Pd * (subStateLevel - 1);		// 레벨이 계속 추가되면 어차피 Base 에 따라 비율은 비슷한 결과가 나올 거란 예상.
		status.Md = Base.Md + Inc.Md * (subStateLevel - 1);
		status.Cri = Base.Cri + Inc.Cri * (subStateLevel - 1);
		status.Bs = Base.Bs + Inc.Bs * (subStateLevel - 1);
		status.As = Base.As + Inc.As * (subStateLevel - 1);
		status.Dodge = Base.Dodge + Inc.Dodge * (subStateLevel - 1);

        status.Pdp = Base.Pdp + Inc.Pdp * (subStateLevel - 1);
        status.Mdp = Base.Mdp + Inc.Mdp * (subStateLevel - 1);
    }
};
