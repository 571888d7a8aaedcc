/*
 * Builds the "events" server rule, whose only section is the "monthly" sub-rule.
 */
using UnityEngine;

public class rule_events : RuleBase {
	
	public rule_events()
	{		
	}
	
	public override string GetRuleName()
	{
		return "events";
	}
	
	public override JSONObject MakeServerRule()
	{
		JSONObject rule = new JSONObject();
		rule.AddField("monthly", MakeSubRule("monthly"));
		return rule;
	}
}
