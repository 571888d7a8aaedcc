/*
 * Keeps quest data in a child hierarchy: a "Categories" child holds one child per category, and
 * each of those holds type-group children that carry a QuestTypeGroup component. Lookups build
 * slash paths such as "Categories/<category>" or "<category>/<type>" and resolve them with
 * Transform.Find. Export walks categories, then groups, into a JSON object keyed first by category
 * name and then by group name. That object is written to quest.json. Import reads the same file
 * and matches keys back to children by name, so the file and the hierarchy must share names.
 * VerifyQuests checks every step's reward against the product or item factory.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

/// <summary>
/// Quest list.
/// </summary>
public class QuestSchema : MonoBehaviour
{
	/// <summary>
	/// Relative path, so File and FileInfo resolve it against the process's current working
	/// directory; the directory itself must already exist for writing.
	/// </summary>
	private const string exportedPath = "ResourceForge/data_porting";
	public string QuestSchemaVersion = string.Empty;
	//--------------------------------------------------------------
	public Transform FindCategoriesTransform()
	{
		Transform categoriesTransform = transform.Find("Categories");
		return categoriesTransform;
	}
	
	public Transform FindQuestTextListTransform()
	{
		Transform questTextListTransform = transform.Find("QuestTextList");
		return questTextListTransform;
	}

	//--------------------------------------------------------------
	public GameObject FindQuestTypeIcon(string questIconId)
	{
		// Icons are looked up by the id as a child name under "QuestIcons", so the id must equal
		// the icon object's name.
		GameObject questTypeIconObject = TransformUtil.GetGameObject(transform, "QuestIcons/"+questIconId);
		return questTypeIconObject;
	}
	
	public QuestCategory FindQuestCategory(string questCategoryName)
	{
		// Gives null both when the category child is absent and, through GetComponent, when it
		// lacks a QuestCategory.
		Transform categoriesTransform = transform.Find("Categories/"+questCategoryName);
		if(categoriesTransform == null) return null;
		
		QuestCategory questCategory = categoriesTransform.gameObject.GetComponent<QuestCategory>();
		return questCategory;
	}
	
	/// <summary>
	/// Resolves "Categories/&lt;categoryName&gt;/&lt;questType&gt;" step by step; any missing level
	/// gives null, and the final index lookup is delegated to the group, whose list position is the
	/// quest index.
	/// </summary>
	public QuestCategory.QuestBase FindQuest(string categoryName, string questType, int questIndexId)
	{
		Transform categoriesTransform = FindCategoriesTransform();
		if(categoriesTransform == null) return null;
		Transform questTransform = categoriesTransform.Find(categoryName+"/"+questType);
		if(questTransform == null) return null;
		
		QuestTypeGroup questTypeGroup = questTransform.gameObject.GetComponent<QuestTypeGroup>();
		if(questTypeGroup == null) return null;
		return questTypeGroup.GetQuest(questIndexId);
	}
	/// <summary>
	/// Searches exactly two levels below "Categories" and matches groups by GameObject name, so one
	/// type name can return a group from each category; requires the Categories child to exist.
	/// </summary>
	protected List<QuestTypeGroup> FindQuestTypeGroupList(string typeName)
	{
		List<QuestTypeGroup> outList = new List<QuestTypeGroup>();
		
		Transform categoriesTransform = FindCategoriesTransform();
		
		foreach(Transform subController in categoriesTransform)
		{
			foreach(Transform subController2 in subController)
			{
				if(subController2.gameObject.name == typeName)
				{
					QuestTypeGroup questTypeGroup = subController2.gameObject.GetComponent<QuestTypeGroup>();
					if(questTypeGroup != null)
					{
						outList.Add(questTypeGroup);
					}
				}
			}
		}
		return outList;
	}
	
	//------------------------------------------------------------------------------
	protected List<QuestCategory.QuestBase> GatherQuests()
	{
		List<QuestCategory.QuestBase> questList = new List<QuestCategory.QuestBase>();
		
		Transform categoriesTransform = FindCategoriesTransform();
		
		foreach(Transform subController in categoriesTransform)
		{
			// subController2: a child Of minimum Category
			foreach(Transform subController2 in subController)
			{
				QuestTypeGroup questTypeGroup = subController2.gameObject.GetComponent<QuestTypeGroup>();
				if(questTypeGroup == null) continue;
				
				List<QuestCategory.QuestBase> subQuestList = questTypeGroup.GetQuestBaseList();
				if(subQuestList == null) continue;
				questList.AddRange(subQuestList);
			}
		}
		return questList;
	}
	
	//------------------------------------------------------------------------------
	public void PrintQuestStates()
	{
		JSONObject questSchemaJson = AttackOnQuestManager.MakeReportingQuests();
	}
	//------------------------------------------------------------------------------
	protected JSONObject ExportCategory(GameObject categoryGameObject)
	{
		JSONObject jsonObject = new JSONObject();
		foreach(Transform child in categoryGameObject.transform)
		{
			QuestTypeGroup questTypeGroup = child.gameObject.GetComponent<QuestTypeGroup>();
			if(questTypeGroup == null) continue;
			
			JSONObject jsonArray = questTypeGroup.ExportToJsonObject();
			if(jsonArray == null) continue;
			
			jsonObject.AddField(child.gameObject.name, jsonArray);
		}
		return jsonObject;
	}
	
	//------------------------------------------------------------------------------
	protected void	ImportCategory(GameObject categoryGameObject, JSONObject jsonCategoryData)
	{
		for(int i = 0; i < jsonCategoryData.keys.Count; ++i)
		{
			Transform childTransform = categoryGameObject.transform.Find(jsonCategoryData.keys[i]);
			if(childTransform == null)
			{
				Debug.LogError("has no child: " + jsonCategoryData.keys[i]);
				continue;
			}
			
			QuestTypeGroup questTypeGroup = childTransform.gameObject.GetComponent<QuestTypeGroup>();
			if(questTypeGroup == null)
			{
				Debug.LogError("not a QuestTypeGroup: " + childTransform.gameObject.name);
				continue;
			}
			// Replaces the group's whole quest list with the file's contents.
			questTypeGroup.ImportFromJsonObject(jsonCategoryData.list[i]);
		}
		
	}
	
	//------------------------------------------------------------------------------
	public bool VerifyQuests()
	{
		bool verifyResult = true;
		
		ProductFactory productFactory = ProductFactory.GetFactory();
		ItemFactory itemFactory = ItemFactory.GetFactory();
		
		List<QuestCategory.QuestBase> questList = GatherQuests();
		foreach(QuestCategory.QuestBase questBase in questList)
		{
			// Always equal to i; it only feeds the log messages.
			int stepIndex = 0;
			for(int i = 0, iend = questBase.GetQuestStepListCount(); i < iend; ++i)
			{
				QuestCategory.QuestStep step =questBase.GetQuestStep(i);
				// IsProduct decides which factory the reward name must exist in; the same
				// RewardItem string is checked against only one of them.
				if(step.IsProduct)
				{
					if(productFactory.FindProduct(step.RewardItem) == null)
					{
						Debug.Log("not a product:"+step.RewardItem + ", QuestIndexId = "+questBase.QuestIndexId+ ", QuestStep = "+stepIndex);
						verifyResult = false;
					}
				}
				else
				{
					if(itemFactory.FindItem(step.RewardItem) == null)
					{
						Debug.Log("not a item:"+step.RewardItem + ", QuestIndexId = "+questBase.QuestIndexId+ ", QuestStep = "+stepIndex);
						verifyResult = false;
					}
				}
				++stepIndex;
			}
		}
		return verifyResult;
	}
	//------------------------------------------------------------------------------
	public JSONObject ExportQuestSchema()
	{
		
		Transform categoriesTransform = FindCategoriesTransform();
		
		if(categoriesTransform == null) return null;
		
		JSONObject jsonObject = new JSONObject();
		
		foreach(Transform subController in categoriesTransform)
		{
			JSONObject categoryJsonObjects = ExportCategory(subController.gameObject);
			
			if(categoryJsonObjects == null) continue;
			
			jsonObject.AddField(subController.gameObject.name, categoryJsonObjects);
		}
		
		return jsonObject;
	}
	//--------------------------------------------------------------
	public void	ExportQuestSchemaToFile()
	{
		JSONObject jsonObject = ExportQuestSchema();
		// Any existing quest.json is replaced by the text rather than merged with it.
		SaveTextList(jsonObject.print(true));
	}
	//--------------------------------------------------------------
	public void	ImportQuestSchemaFromFile()
	{
		string textList = LoadTextList("quest.json");
		// An empty file is handled the same way as a missing one, because LoadTextList returns
		// string.Empty in both cases.
		if(textList == string.Empty)
		{
			CDebug.Log("not exist quest.json");
			return;
		}
		
		Transform categoriesTransform = FindCategoriesTransform();
		if(categoriesTransform == null) return;
		
		JSONObject jsonCategoryController = new JSONObject(textList);
		
		// Top-level keys are category names; each value is handed to ImportCategory, which matches
		// group names one level down.
		for(int i = 0; i < jsonCategoryController.keys.Count; ++i)
		{
			Transform childTransform = categoriesTransform.Find(jsonCategoryController.keys[i]);
			
			// A category key in the file that has no matching child gives a null transform, and
			// that category is skipped.
			if(childTransform == null)
			{
				Debug.LogError("has no child: " + jsonCategoryController.keys[i]);
				continue;
			}
			ImportCategory(childTransform.gameObject, jsonCategoryController.list[i]);
		}
		
		Debug.Log("imported qust data.");
	}
	protected void	SaveTextList(string textList)
	{
		string directoryPath = exportedPath;
		StreamWriter sw;
		// The file name is fixed, so every export overwrites the one quest.json that import reads.
		FileInfo t = new FileInfo(directoryPath+"/quest.json");
		if(!t.Exists)
		{
			sw = t.CreateText();
		}
		else
		{
			// The old file is deleted first so that CreateText starts from an empty file.
			t.Delete();
			sw = t.CreateText();
		}
		sw.Write(textList);
		sw.Close();
		CDebug.Log("File written."); 
	}
	protected string LoadTextList(string fileName)
	{
		string filePath = exportedPath;
		string textList = string.Empty;
		// A missing file yields string.Empty instead of an exception, and callers test for that
		// value.
		if (!File.Exists(filePath+"/"+fileName))
		{
			return textList;
		}
		
		StreamReader r = File.OpenText(filePath+"/"+fileName);
		textList = r.ReadToEnd();
		r.Close();
		
		return textList;
	}
}
