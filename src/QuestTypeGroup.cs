/*
 * Base component for one quest type inside a category. It supplies the shared JSON import and
 * export, text-key lookup and current-step lookup. Derived groups override the virtual list
 * accessors, AppendNewQuest and text building with their own typed quest list. The base versions
 * return null or do nothing. Import therefore needs a subclass that overrides AppendNewQuest. The
 * group sits three levels below the manager, as root, then "Categories", then the category, then
 * the group, and both GetQuestManager and the text lookups rely on that depth.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;

/// <summary>
/// Quest data Script.
/// </summary>
public class QuestTypeGroup : MonoBehaviour		// gameObject of QuestTypeGroup
{
	/// <summary>
	/// Public suffix constant that QuestTextKeyToStepKey does not use; it appends "_Title" instead.
	/// </summary>
	public const string STEP_KEY_POSTFIX = "_step";
	
	//--------------------------------------------------------------
	public virtual List<QuestCategory.QuestBase>	GetQuestBaseList()
	{
		return null;
	}
	public virtual QuestCategory.QuestBase GetQuest(int index)
	{
		return null;
	}
	
	public virtual void	ClearQuestList()
	{
	}
	public virtual QuestCategory.QuestBase AppendNewQuest()
	{
		return null;
	}
	
	//--------------------------------------------------------------
	public string GetQuestTextId(QuestCategory.QuestBase questBase)
	{
		return (questBase.QuestTextId);
	}
	public virtual MultiLanguage.ProperLangText MakeQuestText(QuestCategory.QuestBase questBase, QuestCategory.QuestStep questStep)
	{
		return null;
	}
	
	/// <summary>
	/// Goes through GetQuestManager, so it works only when the group sits at the expected depth
	/// under a QuestManager.
	/// </summary>
	public MultiLanguage.ProperLangText FindQuestTextFormat(string questKey)
	{
		QuestManager questManager = GetQuestManager();
		Transform questTextListTransform = questManager.FindQuestTextListTransform();
		return MultiLanguage.KeyToText(questTextListTransform.gameObject, questKey);
	}
	
	/// <summary>
	/// Builds the title key from the quest's text key; e.g. "CharacterOwned" becomes
	/// "CharacterOwned_Title".
	/// </summary>
	public static string QuestTextKeyToStepKey(string questTextKey)
	{
		return questTextKey + "_Title";
	}
	
	/// <summary>
	/// Default title: the localized format is returned without filling in any placeholders.
	/// </summary>
	public virtual MultiLanguage.ProperLangText MakeQuestTitleText(QuestCategory.QuestBase questBase, QuestCategory.QuestStep questStep)
	{
		string questTextKey = GetQuestTextId(questBase);
		if(questTextKey == string.Empty) return null;
		
		MultiLanguage.ProperLangText textFormat = FindQuestTextFormat(QuestTextKeyToStepKey(questTextKey));
		return textFormat;
	}
	
	/// <summary>
	/// Input that is not an array is ignored and leaves the list untouched. Otherwise the list is
	/// cleared and rebuilt with one new quest per element, in array order.
	/// </summary>
	public void	ImportFromJsonObject(JSONObject jsonData)
	{
		if(!jsonData.IsArray) return;
		
		ClearQuestList();
		for(int i = 0; i < jsonData.list.Count; ++i)
		{
			QuestCategory.QuestBase newBase = AppendNewQuest();
			newBase.ImportFromJsonObject(jsonData.list[i]);
		}
	}
	/// <summary>
	/// Each quest's QuestIndexId is expected to equal its list position, the same index GetQuest
	/// and FindQuest use. A mismatch is only logged, and the quest is still exported. Gives null
	/// when the group has no quest list, and ExportCategory then leaves that group out.
	/// </summary>
	public JSONObject ExportToJsonObject()
	{
		List<JSONObject> jsonObjectArray = new List<JSONObject>();
		List<QuestCategory.QuestBase> questBaseArray = GetQuestBaseList();
		if(questBaseArray == null) return null;
		for(int i = 0; i < questBaseArray.Count; ++i)
		{
			if(questBaseArray[i].QuestIndexId != i)
			{
				string categoryName = string.Empty;
				if(transform.parent != null) categoryName = transform.parent.gameObject.name;
				Debug.Log("!!! QuestIndexId error: category= " + categoryName + ", element index= " + i + ", QuestIndexId= " + questBaseArray[i].QuestIndexId);
				
			}
			JSONObject jsonObject = questBaseArray[i].ExportToJsonObject();
			jsonObjectArray.Add(jsonObject);
		}
		return new JSONObject(jsonObjectArray.ToArray());
	}
	
	//------------------------------------------------------------------------------
	public QuestCategory.QuestStep GetCurrentQuestStep(QuestCategory.QuestBase quest)
	{
		// Progress is keyed by the parent category's name and this group's name, so renaming
		// either GameObject changes which progress entry is read. -1 means no current step, and an
		// index at or past the step count also yields null.
		int currentQuestStepIndex = QuestManager.GetCurrentQuestStepIndex(transform.parent.gameObject.name, gameObject.name, quest);
		if(currentQuestStepIndex == -1) return null;
		if(quest.GetQuestStepListCount() <= currentQuestStepIndex) return null;
		
		QuestCategory.QuestStep step = quest.GetQuestStep(currentQuestStepIndex);
		return step;
	}
	
	//------------------------------------------------------------------------------
	public QuestManager GetQuestManager()
	{
		// Checks each ancestor for null before reaching the third parent, so a shallower hierarchy
		// returns null instead of throwing.
		if(transform.parent != null && transform.parent.parent != null && transform.parent.parent.parent != null)
		{
			QuestManager questManager = transform.parent.parent.parent.gameObject.GetComponent<QuestManager>();
			return questManager;
		}
		return null;
	}
}
