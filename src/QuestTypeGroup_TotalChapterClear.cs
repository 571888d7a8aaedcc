/*
 * Holds chapter clear quests whose steps each add a chapter id to the shared step fields. That id
 * is saved to and loaded from JSON under "ChapterId". Quests and steps are appended and read back
 * by index, as in the other groups. MakeQuestText shows a step's target count and chapter name.
 * FindMatchedQuest picks the quests whose current step, as GetCurrentQuestStep gives it, names a
 * given chapter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chapter clear quests; each cleared stage of the step's chapter counts towards it, so the target
/// count is the number of stages to clear.
/// </summary>
public class QuestTypeGroup_TotalChapterClear : QuestTypeGroup
{
	[System.Serializable]
	public class QuestTotalChapterClearStep : QuestCategory.QuestStep
	{
		/// <summary>
		/// Compared with the chapter id passed to FindMatchedQuest by exact, case-sensitive string
		/// equality.
		/// </summary>
		public string ChapterId;
		
		//--------------------------------------------------------------
		public override JSONObject ExportToJsonObject()
		{
			JSONObject jsonObject = base.ExportToJsonObject();
			// ImportFromJsonObject reads this same key back, so the two names must stay equal.
			jsonObject.AddField("ChapterId", ChapterId);
			return jsonObject;
		}
		public override void ImportFromJsonObject(JSONObject jsonData)
		{
			base.ImportFromJsonObject(jsonData);
			
			jsonData.GetField(ref ChapterId, "ChapterId", string.Empty);
		}
	}

	[System.Serializable]
	public class QuestTotalChapterClear : QuestCategory.QuestBase
	{
		public List<QuestTotalChapterClearStep> QuestSteps = new List<QuestTotalChapterClearStep>();
		
		//--------------------------------------------------------------
		public override int	GetQuestStepListCount()
		{
			return QuestSteps.Count;
		}
		public override QuestCategory.QuestStep GetQuestStep(int index)
		{
			// Only an index at or past the end gives null instead of throwing.
			if(index < QuestSteps.Count)
				return QuestSteps[index];
			return null;
		}
		
		//--------------------------------------------------------------
		public override void	ClearQuestStepList()
		{
			QuestSteps.Clear();
		}
		
		//--------------------------------------------------------------
		public override QuestCategory.QuestStep	 AppendNewQuestStep()
		{
			QuestTotalChapterClearStep newStep = new QuestTotalChapterClearStep();
			QuestSteps.Add(newStep);
			return newStep;
		}
	}
	/// <summary>
	/// Owns the quests. AppendNewQuest adds to the end, so a new quest's index for GetQuest is the
	/// count before the call.
	/// </summary>
	public List<QuestTotalChapterClear> QuestList = new List<QuestTotalChapterClear>();
	
	//--------------------------------------------------------------
	public override MultiLanguage.ProperLangText MakeQuestText(QuestCategory.QuestBase questBase, QuestCategory.QuestStep questStep)
	{
		string questTextKey = GetQuestTextId(questBase);
		// An empty text key ends here with null, before any format is looked up.
		if(questTextKey == string.Empty) return null;
		
		MultiLanguage.ProperLangText textFormat = FindQuestTextFormat(questTextKey);
		
		// {0} target count, {1} chapter name, looked up under "ChapterId_" plus the id.
		QuestTotalChapterClearStep step = (QuestTotalChapterClearStep)questStep;
		// The step must be a QuestTotalChapterClearStep, or the cast just above throws. Example:
		// TargetCount 4 fills {0} with 4.
		string chapterName = MultiLangDictionary.FindText("ChapterId_" + step.ChapterId);
		// Only two arguments are passed, so a format that uses {2} or higher makes string.Format
		// throw.
		textFormat.Text = string.Format(textFormat.Text, questStep.TargetCount, chapterName);
		return textFormat;
	}
	
	//--------------------------------------------------------------
	public override void ClearQuestList()
	{
		QuestList.Clear();
	}
	//--------------------------------------------------------------
	public override QuestCategory.QuestBase AppendNewQuest()
	{
		QuestTotalChapterClear newQuestBase = new QuestTotalChapterClear();
		QuestList.Add(newQuestBase);
		return newQuestBase;
	}
	
	//--------------------------------------------------------------
	public override List<QuestCategory.QuestBase>	GetQuestBaseList()
	{
		List<QuestCategory.QuestBase> questBaseList = new List<QuestCategory.QuestBase>();
		// A new list is built on each call, so changes to it leave QuestList unchanged. Its items
		// are the same quest objects.
		for(int i = 0; i < QuestList.Count; ++i)
		{
			questBaseList.Add(QuestList[i]);
		}
		return questBaseList;
	}
	
	//--------------------------------------------------------------
	public override QuestCategory.QuestBase GetQuest(int index)
	{
		// Only an index at or past the end gives null instead of throwing.
		if(index < QuestList.Count)
			return QuestList[index];
		return null;
	}
	
	//------------------------------------------------------------------------------
	/// <summary>
	/// Quests whose current step names this chapter; null when none matches.
	/// </summary>
	public List<QuestCategory.QuestBase> FindMatchedQuest(string chapterId)
	{
		List<QuestCategory.QuestBase> outQuestList = null;
		foreach(QuestTotalChapterClear quest in QuestList)
		{
			QuestCategory.QuestStep step = GetCurrentQuestStep(quest);
			if(step == null) continue;
			
			// A step of any other type is passed over instead of being cast.
			if(step is QuestTotalChapterClearStep)
			{
				QuestTotalChapterClearStep chapterClearStep = (QuestTotalChapterClearStep)step;
				// Only the step that GetCurrentQuestStep gives is checked. A quest whose other
				// steps name this chapter is not returned on their account.
				if(chapterClearStep.ChapterId == chapterId)
				{
					// The list is made only on the first match, so callers get null rather than an
					// empty list.
					if(outQuestList == null) outQuestList = new List<QuestCategory.QuestBase>();
					outQuestList.Add(quest);
				}
			}
		}
		return outQuestList;
	}
}
