using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Skill trees built in memory for names that are a single skill rather than a skill tree prefab:
/// the tree holds one level whose chains all use that skill (SkillTree.SetSkillTreeFromSkillPrefab).
/// Built trees are kept for the rest of the run.
/// </summary>
public class MemorySkillTreeFactory
{
    private static MemorySkillTreeFactory FactoryInstance = null;

    private Dictionary<string, SkillTree> MemorySkillTrees = new Dictionary<string, SkillTree>();

    public static MemorySkillTreeFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new MemorySkillTreeFactory();
        }
        return FactoryInstance;
    }

    /// <summary>
    /// Null when SkillFactory has no skill of that name.
    /// </summary>
    public SkillTree FindMemorySkillTreePreafabFromSkillName(string skillName)
    {
        SkillTree skillTree;
        if (MemorySkillTrees.TryGetValue(skillName, out skillTree) && skillTree != null)
        {
            return skillTree;
        }

        Skill skillPrefab = SkillFactory.GetFactory().FindSkill(skillName);
        if (skillPrefab == null)
        {
            return null;
        }

        // The tree object stays inactive and outlives scene loads, as a prefab would.
        GameObject skillTreeObject = new GameObject(skillName);
        skillTreeObject.SetActive(false);
        Object.DontDestroyOnLoad(skillTreeObject);

        skillTree = skillTreeObject.AddComponent<SkillTree>();
        skillTree.SetSkillTreeFromSkillPrefab(skillPrefab);

        MemorySkillTrees[skillName] = skillTree;
        return skillTree;
    }
}
