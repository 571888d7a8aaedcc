using UnityEngine;

/// <summary>
/// Base of the rule tables, one per server rule (the root of a rule prefab); its sub-rules are
/// SubRuleBase components on children named by sub-rule key.
/// </summary>
public abstract class RuleBase : MonoBehaviour
{
	/// <summary>
	/// The server's name of this rule, e.g. "characters" for rule_characters.
	/// </summary>
	public abstract string GetRuleName();
	
	/// <summary>
	/// The whole rule as the server reads it.
	/// </summary>
	public abstract JSONObject MakeServerRule();
	
	/// <summary>
	/// The export of the sub-rule on the child of that name; null (logged) when the child or its
	/// SubRuleBase is missing.
	/// </summary>
	public JSONObject MakeSubRule(string subRuleName)
	{
		Transform subRuleTransform = transform.Find(subRuleName);
		if(subRuleTransform == null)
		{
			Debug.Log("sub rule does not exist: " + GetRuleName() + "/" + subRuleName);
			return null;
		}
		
		SubRuleBase subRule = subRuleTransform.gameObject.GetComponent<SubRuleBase>();
		if(subRule == null)
		{
			Debug.Log("not a sub rule: " + GetRuleName() + "/" + subRuleName);
			return null;
		}
		return subRule.MakeServerRule();
	}
}
