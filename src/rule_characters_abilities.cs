/*
 * Exports HeroBaseHpPwAbility as the only field of this sub-rule's server object.
 */
using UnityEngine;

public class rule_characters_abilities : SubRuleBase
{	
	public float HeroBaseHpPwAbility;
	
	public override JSONObject MakeServerRule()
	{
		JSONObject rule = new JSONObject();
		rule.AddField("HeroBaseHpPwAbility", HeroBaseHpPwAbility);
		return rule;
	}
}
