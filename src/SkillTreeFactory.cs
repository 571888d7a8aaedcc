using UnityEngine;

/// <summary>
/// Skill tree prefabs, each holding a SkillTree (Resources folder "SkillTree").
/// </summary>
public class SkillTreeFactory : ResourceFactory
{
    private static SkillTreeFactory FactoryInstance = null;

    private SkillTreeFactory() : base("SkillTree")
    {
    }

    public static SkillTreeFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new SkillTreeFactory();
        }
        return FactoryInstance;
    }

    public SkillTree FindSkillTree(string skillTreeName)
    {
        return FindPrefabComponent<SkillTree>(skillTreeName);
    }
}
