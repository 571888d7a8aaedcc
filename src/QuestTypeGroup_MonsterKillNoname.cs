/*
 * Holds the quests of one group that count monster kills without naming a monster. Each quest owns
 * an ordered list of steps that add only a boss flag to the shared step fields. Steps save to JSON
 * by running the base export or import and then writing or reading "IsBoss". Quests and steps are
 * made by AppendNewQuest and AppendNewQuestStep, read back by index, and given display text from
 * the step's target count. FindMatchedQuest takes one kill and picks the quests whose current
 * step, as the base class's GetCurrentQuestStep gives it, wants that kind of kill.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Monster kill quests that name no monster; a step counts either boss kills or kills of other
/// monsters.
/// </summary>
public class QuestTypeGroup_MonsterKillNoname : QuestTypeGroup
{
	[System.Serializable]
	public class QuestMonsterKillNonameStep : QuestCategory.QuestStep
	{
		/// <summary>
		/// True makes the step count boss kills, and false makes it count kills of any other
		/// monster.
		/// </summary>
		public bool IsBoss;
		
		//--------------------------------------------------------------
		public override JSONObject ExportToJsonObject()
		{
			// The base fields go in first and "IsBoss" goes into the same object.
			// ImportFromJsonObject must read the same key, or a saved true would load as false.
			JSONObject jsonObject = base.ExportToJsonObject();
			jsonObject.AddField("IsBoss", IsBoss);
			return jsonObject;
		}
		public override void ImportFromJsonObject(JSONObject jsonData)
		{
			base.ImportFromJsonObject(jsonData);
			
			// A missing "IsBoss" loads as false, so the step counts non-boss kills.
			jsonData.GetField(ref IsBoss, "IsBoss", false);
		}
	}

	[System.Serializable]
	public class QuestMonsterKillNoname : QuestCategory.QuestBase
	{
		public List<QuestMonsterKillNonameStep> QuestSteps = new List<QuestMonsterKillNonameStep>();
		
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
			QuestMonsterKillNonameStep newStep = new QuestMonsterKillNonameStep();
			QuestSteps.Add(newStep);
			return newStep;
		}
	}
	/// <summary>
	/// Owns the quests. AppendNewQuest adds to the end, so a new quest's index for GetQuest is the
	/// count before the call.
	/// </summary>
	public List<QuestMonsterKillNoname> QuestList = new List<QuestMonsterKillNoname>();
	
	//--------------------------------------------------------------
	public override MultiLanguage.ProperLangText MakeQuestText(QuestCategory.QuestBase questBase, QuestCategory.QuestStep questStep)
	{
		string questTextKey = GetQuestTextId(questBase);
		// An empty text key ends here with null, before any format is looked up.
		if(questTextKey == string.Empty) return null;
		
		// The format gets {0} as the target count.
		MultiLanguage.ProperLangText textFormat = FindQuestTextFormat(questTextKey);
		// With TargetCount 10 every {0} becomes 10. Only one argument is passed, so a format that
		// uses {1} or higher makes string.Format throw.
		textFormat.Text = string.Format(textFormat.Text, questStep.TargetCount);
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
		QuestMonsterKillNoname newQuestBase = new QuestMonsterKillNoname();
		QuestList.Add(newQuestBase);
		return newQuestBase;
	}
	
	//--------------------------------------------------------------
	public override List<QuestCategory.QuestBase>	GetQuestBaseList()
	{
		// A new list is built on each call, so adding to it or removing from it leaves QuestList
		// unchanged. Its items are still the same quest objects.
		List<QuestCategory.QuestBase> questBaseList = new List<QuestCategory.QuestBase>();
		for(int i = 0; i < QuestList.Count; ++i)
		{
			questBaseList.Add(QuestList[i]);
		}
		return questBaseList;
	}
	
	//--------------------------------------------------------------
	public override QuestCategory.QuestBase GetQuest(int index)
	{
		if(index < QuestList.Count)
			return QuestList[index];
		return null;
	}
	
	//------------------------------------------------------------------------------
	/// <summary>
	/// Quests whose current step counts this kind of kill (boss or not); null when none matches.
	/// </summary>
	public List<QuestCategory.QuestBase> FindMatchedQuest(bool isBoss)
	{
		List<QuestCategory.QuestBase> outQuestList = null;
		foreach(QuestMonsterKillNoname quest in QuestList)
		{
			QuestCategory.QuestStep step = GetCurrentQuestStep(quest);
			if(step == null) continue;
			
			// A step of any other type is passed over instead of being cast.
			if(step is QuestMonsterKillNonameStep)
			{
				QuestMonsterKillNonameStep monsterKillStep = (QuestMonsterKillNonameStep)step;
				if(monsterKillStep.IsBoss == isBoss)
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
