/*
 * Holds one set of combat stats as plain float fields and combines several such sets. Additive
 * fields start at zero and are summed, while the cooldown, skill speed and damage-received
 * multipliers start at one and are multiplied, so Clear gives a neutral value for either rule.
 * Sets are filled from another set or a spell status buffer, merged with PlusExceptHp or Plus,
 * have their Hp, Pw and Speed percentages folded in by ResolveHpPwSpeed, and are then read through
 * the ratio helpers and the score.
 */
using UnityEngine;

/// <summary>
/// ボスキャラクターのステータスを扱うために. 
/// ボスは通常個々のステータスが変動し, その値する一時的に保持するために.
/// </summary>
public class AssistStatus
{
    private const float MinAs = 0.5f;
    private const float MaxDodge = 0.5f; // 既存スキルでほぼ50%になっている。
    private const float DefenseBaseFactor = 200.0f;

    public float Hp, Pw, Speed;
    public float Pd, Md;				// 物防と魔防
    public float Cri, Bs, As;
    public float HpRatio, PwRatio, SpeedRatio; // こちらは最初の基礎にせず、最後に掛ける倍率
    public float Ratio_Cooltime = 1.0f;
    public float Ratio_SkillSpeed = 1.0f;
    public float RvRatio_Pd = 1.0f; // ダメージを受ける際の倍率 0.5だと被ダメージ0.5倍, 2だと2倍
    public float RvRatio_Md = 1.0f; // ダメージを受ける際の倍率 
    public float Dodge;             // 回避率。上限は暫定50%で。
    public float Pdp, Mdp;
    /// <summary>
    /// Every field is a float, so the memberwise copy shares no state with this instance.
    /// </summary>
    public AssistStatus ShallowCopy()
    {
        return (AssistStatus)this.MemberwiseClone();
    }

	public AssistStatus()
	{
		Clear();
	}
	
	public void Clear()
	{
		Hp			= 0.0f;
		Pw			= 0.0f;
		Speed		= 0.0f;
		Pd			= 0.0f;
		Md			= 0.0f;
		Cri			= 0.0f;
		Bs			= 0.0f;
		As			= 0.0f;
		HpRatio		= 0.0f;
		PwRatio		= 0.0f;
		SpeedRatio	= 0.0f;
		Ratio_Cooltime = 1.0f;
		Ratio_SkillSpeed = 1.0f;
		RvRatio_Pd	= 1.0f;
		RvRatio_Md	= 1.0f;
		Dodge = 0.0f;
        Pdp = 0.0f;
        Mdp = 0.0f;
	}
	
	public void Assign( AssistStatus a )
	{
		Hp			= a.Hp;
		Pw			= a.Pw;
		Speed		= a.Speed;
		Pd			= a.Pd;
		Md			= a.Md;
		Cri			= a.Cri;
		Bs			= a.Bs;
		As			= a.As;
		HpRatio		= a.HpRatio;
		PwRatio		= a.PwRatio;
		SpeedRatio  = a.SpeedRatio;
		RvRatio_Pd	= a.RvRatio_Pd;
		RvRatio_Md  = a.RvRatio_Md;
		Ratio_Cooltime = a.Ratio_Cooltime;
		Ratio_SkillSpeed = a.Ratio_SkillSpeed;
		Dodge = a.Dodge;
        Pdp = a.Pdp;
        Mdp = a.Mdp;
	}
	
	public void AssignFromSpells( float[] statusBuffer )
	{
		Hp			= statusBuffer[ (int)SPELL_STATUS.HP ];
		Pw			= statusBuffer[ (int)SPELL_STATUS.PW ];
		Speed		= statusBuffer[ (int)SPELL_STATUS.SPEED ];
		Pd			= statusBuffer[ (int)SPELL_STATUS.PD ];
		Md			= statusBuffer[ (int)SPELL_STATUS.MD ];
		Cri			= statusBuffer[ (int)SPELL_STATUS.CRI ];
		Bs			= statusBuffer[ (int)SPELL_STATUS.BS ];
		As			= statusBuffer[ (int)SPELL_STATUS.AS ];
		// The buffer is not read for Hp percentage, so any HP percentage coming from spells is
		// dropped here.
		HpRatio		= 0.0f;
		PwRatio		= statusBuffer[ (int)SPELL_STATUS.PWRATIO ];
		SpeedRatio	= statusBuffer[ (int)SPELL_STATUS.SPEEDRATIO ];
		Ratio_Cooltime = statusBuffer[ (int)SPELL_STATUS.RATIO_COOLTIME ];
		Ratio_SkillSpeed = statusBuffer[ (int)SPELL_STATUS.RATIO_SKILLSPEED ];
		RvRatio_Pd	= statusBuffer[ (int)SPELL_STATUS.RVRATIO_PD ];
		RvRatio_Md	= statusBuffer[ (int)SPELL_STATUS.RVRATIO_MD ];
		Dodge		= statusBuffer[ (int)SPELL_STATUS.DODGE ];
        Pdp         = statusBuffer[(int)SPELL_STATUS.PDP];
        Mdp = statusBuffer[(int)SPELL_STATUS.MDP];
    }
	
	public void PlusExceptHp( AssistStatus a )
	{
		Pw			+= a.Pw;
		Speed		+= a.Speed;
		Pd			+= a.Pd;
		Md			+= a.Md;
		Cri			+= a.Cri;
		Bs			+= a.Bs;
		As			+= a.As;
		HpRatio		+= a.HpRatio;
		PwRatio		+= a.PwRatio;
		SpeedRatio  += a.SpeedRatio;
		
		// These four are multipliers, so stacking multiplies them: two 0.8 cooldown ratios give
		// 0.64, not 1.6.
		Ratio_Cooltime *= a.Ratio_Cooltime;
		Ratio_SkillSpeed *= a.Ratio_SkillSpeed;
		RvRatio_Pd	   *= a.RvRatio_Pd;
		RvRatio_Md	*= a.RvRatio_Md;
		Dodge += a.Dodge;
        Pdp += a.Pdp;
        Mdp += a.Mdp;
	}
	
	public void Plus( AssistStatus a )
	{
		// Hp is added last and separately so that callers needing every other stat merged can
		// leave Hp as it is.
		PlusExceptHp( a );
		
		Hp += a.Hp;
	}

	// 強化スキルは基礎ステータスから掛け算で計算する.
	// ただし,改修倍率は最後にしか反映しない.
	public void Plus( ReinforcementStatus b )
	{
		Hp *= 1.0f + b.Ratio_Hp;
		Pw *= 1.0f + b.Ratio_Pw;
	}
	
	// HP,PW,SPEEDの倍率をベースに乗算
	public void ResolveHpPwSpeed()
	{
		Hp		*= (1.0f + HpRatio);
		Pw		*= (1.0f + PwRatio);
		Speed	*= (1.0f + SpeedRatio);
		// The ratios are reset after being applied, so a second call does not scale the values
		// again.
		HpRatio		= 0.0f;
		PwRatio		= 0.0f;
		SpeedRatio	= 0.0f;
	}
	
	// 回避率を上限で切り詰める
	public void ClipLimitedDodge()
	{
		Dodge = Mathf.Min( Dodge, MaxDodge );
	}
	
	public float ToPdRatio()
	{
		// Converts Pd into the share of damage blocked: Pd 200 with RvRatio_Pd 1 receives 0.5 and
		// blocks 0.5.
		return 1.0f - ToDamageReceiveRatio( Pd, RvRatio_Pd );
	}
	
	public float ToMdRatio()
	{
		return 1.0f - ToDamageReceiveRatio( Md, RvRatio_Md );
	}
	
	public static float ToDamageReceiveRatio( float defenseValue, float rvRatio_pd)
	{
		float r = DefenseValueToRatio( defenseValue );
		// The received share is the unblocked part scaled by the multiplier: Md 600 blocks 0.75,
		// so with RvRatio 2 the result is 0.25 × 2 = 0.5.
		return ( 1.0f - r ) * rvRatio_pd;
	}
	
	// 防御値を軽減率に変換する
	public static float DefenseValueToRatio( float statusVlaue )
	{
		// Negative defense counts as zero, so the result stays between 0 and 1, approaching 1 only
		// as defense grows without bound.
		statusVlaue = Mathf.Max( 0.0f, statusVlaue );
		return statusVlaue / ( statusVlaue + DefenseBaseFactor );
	}
	
	public static float ToRvRatio( float ratio )
	{
		return 1.0f - ratio;
	}
	
	public static float FromRvRatio( float rvA )
	{
		return 1.0f - rvA;
	}
	
	/// <summary>
	/// As値によるRatio値の補正-0.5ｆ～0ｆ
	/// </summary>
	public float ToCooltimeRatio()
	{
		// As値がマイナス値ならば補正する
		float r = Ratio_Cooltime;
		// One plus As is clamped below at 0.5: As 1 halves the cooldown ratio, As -0.8 gives 0.2,
		// raised to 0.5, so the ratio doubles rather than growing fivefold.
		float denominator = Mathf.Max( MinAs, 1.0f + As );
		if(denominator != 0){
			r *= 1.0f / denominator;
		}
		return r;
	}
	
	/// <summary>
	/// As値によるRatio値の補正0.0ｆ～2.0ｆ
	/// </summary>
	public float ToSkillSpeed()
	{
		// As値でマイナス値ならば補正する
		float r = Ratio_SkillSpeed;
		// Uses the same clamped factor as the cooldown, but multiplies instead of divides: As 1
		// doubles skill speed, and As -0.8 at most halves it.
		float denominator = Mathf.Max( MinAs, 1.0f + As );
		if(denominator != 0){
			r *= denominator;
		}
		return r;
	}
	
	public float ComputeStateScore()
	{
		// Averages the physical and magical blocked shares; Pd = Md = 200 gives 0.5, so
		// defenceFactor is 2.
		float pmRatio = (ToMdRatio() + ToPdRatio()) * 0.5f;
		float dodge = Dodge;
		float defenceFactor = 1.0f / (1.0f - pmRatio);
		float dodgeFactor = 1.0f / (1.0f - dodge);
		// Offense term: power with its pending ratio, half the critical value, and the average
		// penetration converted the same way as defense.
		float r0 = this.Pw * (1.0f + PwRatio) * (1.0f + Cri * 0.5f) * (1.0f + (DefenseValueToRatio(Pdp) + DefenseValueToRatio(Mdp))*0.5f);
		// Defense term: effective HP scaled by how much mitigation and dodge stretch it, so dodge
		// 0.5 doubles it.
		float r1 = this.Hp * (1.0f + HpRatio) * defenceFactor * dodgeFactor * (1.0f + Bs );
		// The geometric mean of offense and defense, so doubling either term raises the score by a
		// factor of about 1.41.
		float b = (float)Mathf.Sqrt( r0 ) * (float)Mathf.Sqrt( r1 );
		return b;
	}
}
