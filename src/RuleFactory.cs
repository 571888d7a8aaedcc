using UnityEngine;

/// <summary>
/// The rule prefabs, one per server rule table, named "rule_" plus the table name (Resources
/// folder "Rule"); each holds its sub-rules on children named by sub-rule key.
/// </summary>
public class RuleFactory : ResourceFactory
{
    private static RuleFactory FactoryInstance = null;

    private RuleFactory() : base("Rule")
    {
    }

    public static RuleFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new RuleFactory();
        }
        return FactoryInstance;
    }
}
