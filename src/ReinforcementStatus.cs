// 곱해 주는 값.
[System.Serializable]
public class ReinforcementStatus
{
	/// <summary>
	/// Copies both ratio fields from a; a null argument throws NullReferenceException.
	/// </summary>
	public float	Ratio_Hp;
	public float	Ratio_Pw;

	public ReinforcementStatus()
	{
	}

	public void	Assign(ReinforcementStatus a)
	{
		Ratio_Hp = a.Ratio_Hp;
		Ratio_Pw = a.Ratio_Pw;
	}
};
