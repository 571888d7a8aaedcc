/*
 * Describes character trees per class: each class has a root CharacterTree node, and its
 * Characters and child nodes nest recursively. MakeServerRule exports every node with its star
 * range, characters, children and the names found in its direct children. Parent links are held in
 * a private field that Unity does not serialise. FindAllParentCharacters therefore rebuilds them
 * with LinkCharacterTree before walking upward from the node that holds a given name.
 */
using UnityEngine;
using System.Collections.Generic;

public class rule_characters_tree : SubRuleBase
{
	[System.Serializable]
	public class CharacterTree
	{	
		private CharacterTree ParentCharacterTree = null;
		
		/// <summary>
		/// Vector3.one converts to a Vector2 of (1, 1), so a new node's range starts at 1–1.
		/// </summary>
		public Vector2 StarLevelRange = Vector3.one;
		public List<string>	Characters = new List<string>();
		public List<CharacterTree> ChildCharacterTrees = new List<CharacterTree>();
		
		public void LinkCharacterTree(CharacterTree parentCharacterTree)
		{
			// Recursively sets each child's parent to this node; the class roots are linked with
			// null.
			ParentCharacterTree = parentCharacterTree;
			
			foreach (CharacterTree childCharacterTree in ChildCharacterTrees)
			{		
				childCharacterTree.LinkCharacterTree(this);
			}
		}
		
		/// <summary>
		/// Depth-first search that checks this node before its children and returns the first node
		/// listing the name, or null.
		/// </summary>
		public CharacterTree	FindCharacter(string characterInfoName)
		{
			int index = Characters.FindIndex(x => x == characterInfoName);
			if (index != -1)
			{
				return this;
			}
			
			foreach (CharacterTree childCharacterTree in ChildCharacterTrees)
			{			
				CharacterTree searched = childCharacterTree.FindCharacter(characterInfoName);
				if (searched != null)
				{
					return searched;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Collects only the direct children's characters, not those of grandchildren.
		/// </summary>
		public List<string> FindChildCharacters()
		{
			List<string> childCharacterInfoNames = new List<string>();
			
			foreach (CharacterTree childCharacterTree in ChildCharacterTrees)
			{			
				childCharacterInfoNames.AddRange(childCharacterTree.Characters);
			}			
			
			return childCharacterInfoNames;
		}
		
		public JSONObject ToJsonObject()
		{
			JSONObject treeObject = new JSONObject();
			treeObject.AddField("StarLevelRange", Vector2JSONObject.ToRangeJSONObject(StarLevelRange));
			JSONObject characters= new JSONObject(JSONObject.Type.ARRAY);
			treeObject.AddField("Characters", characters);
			foreach(string character in Characters)
			{		
				characters.Add(JSONObject.StringObject(character));
			}
			JSONObject childCharacterTree = new JSONObject(JSONObject.Type.ARRAY);
			treeObject.AddField("ChildCharacterTrees", childCharacterTree);
			foreach(CharacterTree tree in ChildCharacterTrees)
			{		
				childCharacterTree.Add(tree.ToJsonObject());
			}
			
			JSONObject childCharacters = new JSONObject(JSONObject.Type.ARRAY);
			treeObject.AddField("ChildCharacters", childCharacters);
			List<string> allChildCharacters = FindChildCharacters();
				foreach (string childCharacter in allChildCharacters)
			{		
				childCharacters.Add(childCharacter);
			}
			
			return treeObject;
		}
		
		public void SetParentCharacterTree(CharacterTree parentCharacterTree)
		{
			ParentCharacterTree = parentCharacterTree;
		}
		
		public CharacterTree GetParentCharacterTree()
		{
			return ParentCharacterTree;
		}
	}
	[System.Serializable]
	public class CharacterClass
	{
		public CharacterClassType.CLASS_TYPE ClassType;
		public CharacterTree CharacterTree = new CharacterTree();		
		
		public JSONObject ToJsonObject()
		{
			JSONObject classObject = new JSONObject();
			classObject.AddField("ClassType", ClassType.ToString());				
			classObject.AddField("CharacterTree", CharacterTree.ToJsonObject());
			
			return classObject;
		}
	}	
	
	public List<CharacterClass> CharacterClasses = new List<CharacterClass>();
	
	
	public override JSONObject MakeServerRule()
	{
		JSONObject output = new JSONObject();
		for (int i = 0; i < CharacterClasses.Count; ++i)
		{
			CharacterClass character_class =  CharacterClasses[i];
			output.AddField(character_class.ClassType.ToString(), character_class.ToJsonObject());
		}
		return output;
	}
	
	private void LinkCharacterTree()
	{
		foreach (CharacterClass characterClass in CharacterClasses)
		{
			characterClass.CharacterTree.LinkCharacterTree(null);
		}
	}
	
	/// <summary>
	/// Searches below each class root but not the root node itself, so names listed only in a
	/// root's own Characters are not found.
	/// </summary>
	public CharacterTree	FindCharacterTree(string characterInfoName)
	{
		foreach (CharacterClass characterClass in CharacterClasses)
		{
			foreach (CharacterTree childCharacterTree in characterClass.CharacterTree.ChildCharacterTrees)
			{			
				CharacterTree searched = childCharacterTree.FindCharacter(characterInfoName);
				if (searched != null)
				{
					return searched;
				}
			}
		}
		return null;
	} 
	
	
	/// <summary>
	/// Returns null when the name is not found. Otherwise it returns the characters of every
	/// ancestor node, nearest first and ending with the class root's. Example: a name in a
	/// grandchild of the root yields the child's characters, then the root's.
	/// </summary>
	public List<string> FindAllParentCharacters(string characterInfoName)
	{
		LinkCharacterTree();
		CharacterTree targetCharacterTree = FindCharacterTree(characterInfoName);
		if (targetCharacterTree == null)
			return null;
		
		targetCharacterTree = targetCharacterTree.GetParentCharacterTree();
		List<string> parentCharacterInfoNames = new List<string>();
		while (targetCharacterTree != null)
		{
			parentCharacterInfoNames.AddRange(targetCharacterTree.Characters);
			targetCharacterTree = targetCharacterTree.GetParentCharacterTree();
		}
		return parentCharacterInfoNames;
	}
}
