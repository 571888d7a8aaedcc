/*
 * Holds a character's stat values and offers copying, clearing, adding and JSON round-tripping of
 * all eleven fields, with each JSON key equal to its field name.
 */
using UnityEngine;

/// <summary>
/// 캐릭터의 능력치.
/// </summary>
[System.Serializable]
public class	Status
{
	/// <summary>
	/// Dodge ceiling of 0.7 (70%); nothing in this class applies it.
	/// </summary>
	public const float	MaxDodgeValue = 0.7f;	// 닷지율은 70% 까지.

    public float    Hp;
    public float    Pw;

    public float Speed;
    public float Pd;
    public float Md;
    public float Cri;
    public float Bs;
    public float As;
    public float Dodge;

    // 팬시브 스킬.
    public float Pdp;
    public float Mdp;

    public Status()
    {
    }

	/// <summary>
	/// MemberwiseClone keeps the runtime type, so the cast succeeds only when this instance is an
	/// AssistStatus.
	/// </summary>
	public AssistStatus ShallowCopy()
	{
		return (AssistStatus)this.MemberwiseClone();
	}

	public void Clear()
	{
		Hp = 0f;
		Pw = 0f;
		Speed = 0f;
		Pd = 0f;
		Md = 0f;
		Cri = 0f;
		Bs = 0f;
		As = 0f;
		Dodge = 0f;
		Pdp = 0f;
		Mdp = 0f;
	}


	/// <summary>
	/// Overwrites all eleven fields from a, while Plus adds them, so Plus accumulates bonuses onto
	/// an existing total.
	/// </summary>
	public void		Assign(Status a)
	{
		Hp = a.Hp;
		Pw = a.Pw;
		Speed = a.Speed;
		Pd = a.Pd;
		Md = a.Md;
		Cri = a.Cri;
		Bs = a.Bs;
		As = a.As;
		Dodge = a.Dodge;
		Pdp = a.Pdp;
		Mdp = a.Mdp;
	}

	public void		Plus(Status a)
	{
		Hp += a.Hp;
		Pw += a.Pw;
		Speed += a.Speed;
		Pd += a.Pd;
		Md += a.Md;
		Cri += a.Cri;
		Bs += a.Bs;
		As += a.As;
		Dodge += a.Dodge;
		Pdp += a.Pdp;
		Mdp += a.Mdp;
	}

	public JSONObject		ExportToJsonObjet()
	{
		JSONObject jsonObject = new JSONObject();
		jsonObject.AddField("Hp", Hp);
		jsonObject.AddField("Pw", Pw);
		jsonObject.AddField("Speed", Speed);
		jsonObject.AddField("Pd", Pd);
		jsonObject.AddField("Md", Md);
		jsonObject.AddField("Cri", Cri);
		// Fields are paired by key on import, so their order here does not matter.
		jsonObject.AddField("As", As);
		jsonObject.AddField("Bs", Bs);
		jsonObject.AddField("Dodge", Dodge);
		jsonObject.AddField("Pdp", Pdp);
		jsonObject.AddField("Mdp", Mdp);
		return jsonObject;
	}

	public void		ImportFromJsonObjet(JSONObject jsonData)
	{
		jsonData.GetField(ref Hp, "Hp", 0f);
		jsonData.GetField(ref Pw, "Pw", 0f);
		jsonData.GetField(ref Speed, "Speed", 0f);
		jsonData.GetField(ref Pd, "Pd", 0f);
		jsonData.GetField(ref Md, "Md", 0f);
		jsonData.GetField(ref Cri, "Cri", 0f);
		jsonData.GetField(ref As, "As", 0f);
		jsonData.GetField(ref Bs, "Bs", 0f);
		jsonData.GetField(ref Dodge, "Dodge", 0f);
		jsonData.GetField(ref Pdp, "Pdp", 0f);
		jsonData.GetField(ref Mdp, "Mdp", 0f);
	}
};
