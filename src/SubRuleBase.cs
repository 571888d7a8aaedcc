using UnityEngine;

/// <summary>
/// Base of the sub-rule tables. A sub-rule sits on a child of its rule object, and the rule puts
/// its export under the child's name (see RuleBase.MakeSubRule).
/// </summary>
public class SubRuleBase : MonoBehaviour
{
	/// <summary>
	/// The table as the server reads it; a table that holds client-only data sends nothing (null).
	/// </summary>
	public virtual JSONObject MakeServerRule()
	{
		return null;
	}
}
