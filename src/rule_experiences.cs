/*
 * Builds the "experiences" server rule from the "char_exps" and "user_exps" sub-rule sections,
 * each produced by MakeSubRule.
 */
using UnityEngine;

public class rule_experiences : RuleBase {
	
	public rule_experiences()
	{		
	}
	
	public override string GetRuleName()
	{
		return "experiences";
	}
	
	public override JSONObject MakeServerRule()
	{
		JSONObject rule = new JSONObject();
		rule.AddField("char_exps", MakeSubRule("char_exps"));
		rule.AddField("user_exps", MakeSubRule("user_exps"));
		return rule;
	}
}
