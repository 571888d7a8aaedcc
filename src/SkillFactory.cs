using UnityEngine;

/// <summary>
/// Skill prefabs, each holding a Skill (Resources folder "Skill").
/// </summary>
public class SkillFactory : ResourceFactory
{
    private static SkillFactory FactoryInstance = null;

    private SkillFactory() : base("Skill")
    {
    }

    public static SkillFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new SkillFactory();
        }
        return FactoryInstance;
    }

    public Skill FindSkill(string skillName)
    {
        return FindPrefabComponent<Skill>(skillName);
    }
}
