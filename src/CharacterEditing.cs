/*
 * Editor component that collects every skill name a character can use. FindAllSkillNames first
 * builds a working list of skill tree entries. That list holds the character's own entries plus
 * socket-type trees that match its class and that its highest star level can reach. It then turns
 * each entry into skill names: the chain skills for a tree, or the name itself when the entry
 * names a single skill prefab. The result has no duplicates and keeps the order in which names
 * were first found.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterEditing : MonoBehaviour 
{
    public bool CreateUsualAnim = false;

    public List<GameObject> EditingCharacters = null;

    private void Awake()
    {
        enabled = false;
    }

    static public List<string> FindAllSkillNames(CharacterInfo characterInfo)
	{
		List<string> skillList = new List<string> ();

		SkillTreeFactory stFactory = SkillTreeFactory.GetFactory ();
		SkillFactory skillFactory = SkillFactory.GetFactory ();

		// Works on a copy, so adding socket trees below leaves characterInfo.SkillTreeList
		// unchanged.
		List<CharacterInfo.SkillTreeData> skillTreeDataList = new List<CharacterInfo.SkillTreeData>(characterInfo.SkillTreeList);

		// skilltree level list를 구하자.
        List<PrefabInfo> socketTypeSkillTrees = stFactory.LoadAll();

        foreach (PrefabInfo prefabInfo in socketTypeSkillTrees)
        {
            if (prefabInfo.Prefab == null)
                continue;


            SkillTree socketSkillTree = prefabInfo.Prefab.GetComponent<SkillTree>();
			if (!socketSkillTree.IsSocketType)
				continue;


			if (socketSkillTree.SocketTypeCondition.ClassType != characterInfo.ClassType)
				continue;

			int dummyMin = 0, maxStarLevel = 0;
			characterInfo.GetMinMaxStarLevel (out dummyMin, out maxStarLevel);

			// A socket tree is added only when the character's highest star level reaches the
			// tree's base star level. If the character has no non-zero star levels, the max is -1,
			// which excludes every tree whose base is 0 or higher.
			if (maxStarLevel < socketSkillTree.SocketTypeCondition.BaseStarLevel)
				continue;

			// Builds a socket entry with its prefab already resolved, as
			// CharacterInfo.CreateDynamicSocketSkillTreeData does for any caller.
			CharacterInfo.SkillTreeData skillTreeData = CharacterInfo.CreateDynamicSocketSkillTreeData (socketSkillTree.name);

			skillTreeDataList.Add(skillTreeData);
		}


		foreach (CharacterInfo.SkillTreeData skillTreeData in skillTreeDataList) 
		{
			GameObject skillTreePrefab = stFactory.LoadPrefab(skillTreeData.SkillTreeName);
			if (skillTreePrefab == null)
			{
				// skillTree가 아니라 skill인 경우
				// 외부에서 skill만 사용하는 경우.
				GameObject skillGameObject = skillFactory.FindPrefab(skillTreeData.SkillTreeName);
				if (skillGameObject == null)
				{
					CDebug.Log(skillTreeData.SkillTreeName + " is not exist or broken file");
					continue;
				}

				// 중복이 있는 경우.
				if (skillList.FindIndex(x => x == skillGameObject.name) != -1)
					continue;

				skillList.Add(skillGameObject.name);
				continue;
			}

			SkillTree skillTree = skillTreePrefab.GetComponent<SkillTree>();
			// skill name 리스트를 구하자.
			foreach(SkillTree.SkillTreeLevelInfo level in skillTree.SkillTreeLevelList)
			{
				if (level == null)
					continue;

				foreach(SkillTree.ChainSkillInfo chainSkill in level.ChainSkills)
				{
					// Chain slots with an empty name are skipped, so blank entries in a level
					// never reach the list.
					if (chainSkill.SkillName == string.Empty)
						continue;

					string skillName = chainSkill.SkillName;

					// Socket trees hold generic skill names, so each one is prefixed with the
					// character's short name. A chain skill "Fire" becomes "Skill_<short
					// name>_Fire".
					if (skillTree.IsSocketType)
					{
						string avatarName = DbCharacterInfo.ToShortCharacterInfoName(characterInfo.name);
						skillName = "Skill_" + avatarName + "_" + skillName;
					}

					// Duplicates are found by a linear search, so the first occurrence decides the
					// position in the list.
					if (skillList.FindIndex(x => x == skillName) != -1)
						continue;

					skillList.Add(skillName);
				}
			}

		}
		return skillList;
	}

	/// <summary>
	/// Takes a game object name and has an empty body, so calling it spawns nothing.
	/// </summary>
	public void SpawnCharacter(string gameobjectName)
    {
    }
}
