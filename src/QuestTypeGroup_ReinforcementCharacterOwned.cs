/*
 * Holds the quests of one group whose steps each add a reinforcement level to the shared step
 * fields. That level is exported and imported under "ReinforcementLevel" after the base fields.
 * Quests and steps are appended with AppendNewQuest and AppendNewQuestStep and read back by index.
 * MakeQuestText fills a quest's text format with the step's target count and level. Unlike the
 * kill and stage groups, this group has no lookup of quests by event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owning characters reinforced to a level; each step pairs a target count with the reinforcement
/// level it requires.
/// </summary>
public class QuestTypeGroup_ReinforcementCharacterOwned : QuestTypeGroup
{
	[System.Serializable]
	public class QuestReinforcementCharacterOwnedStep : QuestCategory.QuestStep
	{
		public int ReinforcementLevel;
		
		//--------------------------------------------------------------
		public override JSONObject ExportToJsonObject()
		{
			JSONObject jsonObject = base.ExportToJsonObject();
			// ImportFromJsonObject reads this same key back. If one side is renamed, saved levels
			// load as 0.
			jsonObject.AddField("ReinforcementLevel", ReinforcementLevel);
			return jsonObject;
		}
		public override void ImportFromJsonObject(JSONObject jsonData)
		{
			base.ImportFromJsonObject(jsonData);
			// A missing "ReinforcementLevel" field loads as 0.
			jsonData.GetField(ref ReinforcementLevel, "ReinforcementLevel", 0);
		}
	}

	[System.Serializable]
	public class QuestReinforcementCharacterOwned : QuestCategory.QuestBase
	{
		public List<QuestReinforcementCharacterOwnedStep> QuestSteps = new List<QuestReinforcementCharacterOwnedStep>();
		
		//--------------------------------------------------------------
		public override int GetQuestStepListCount()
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
		
		public override void	ClearQuestStepList()
		{
			QuestSteps.Clear();
		}
		
		//--------------------------------------------------------------
		public override QuestCategory.QuestStep AppendNewQuestStep()
		{
			QuestReinforcementCharacterOwnedStep newStep = new QuestReinforcementCharacterOwnedStep();
			QuestSteps.Add(newStep);
			return newStep;
		}
	}
	/// <summary>
	/// Owns the quests. GetQuestBaseList hands out a new list that holds these same objects.
	/// </summary>
	public List<QuestReinforcementCharacterOwned> QuestList = new List<QuestReinforcementCharacterOwned>();
	
	//--------------------------------------------------------------
	public override MultiLanguage.ProperLangText MakeQuestText(QuestCategory.QuestBase questBase, QuestCategory.QuestStep questStep)
	{
		string questTextKey = GetQuestTextId(questBase);
		// An empty text key ends here with null, before any format is looked up.
		if(questTextKey == string.Empty) return null;
		
		MultiLanguage.ProperLangText textFormat = FindQuestTextFormat(questTextKey);
		
		// {0} is the target count, {1} the reinforcement level.
		QuestReinforcementCharacterOwnedStep reinforcementStep = (QuestReinforcementCharacterOwnedStep)questStep;
		// Example: TargetCount 3 and ReinforcementLevel 5 fill {0} with 3 and {1} with 5. The cast
		// just above throws InvalidCastException for a step of any other type.
		textFormat.Text = string.Format(textFormat.Text, questStep.TargetCount, reinforcementStep.ReinforcementLevel);
		return textFormat;
	}

	//--------------------------------------------------------------
	public override void	ClearQuestList()
	{
		QuestList.Clear();
	}
	
	//--------------------------------------------------------------
	public override QuestCategory.QuestBase AppendNewQuest()
	{
		// The new quest starts with no steps, and AppendNewQuestStep on it adds them in order.
		QuestReinforcementCharacterOwned newQuestBase = new QuestReinforcementCharacterOwned();
		QuestList.Add(newQuestBase);
		return newQuestBase;
	}
	
	//--------------------------------------------------------------
	public override List<QuestCategory.QuestBase>	GetQuestBaseList()
	{
		List<QuestCategory.QuestBase> questBaseList = new List<QuestCategory.QuestBase>();
		// Only the list is new; changing a quest in it changes the quest held in QuestList.
		for(int i = 0; i < QuestList.Count; ++i)
		{
			questBaseList.Add(QuestList[i]);
		}
		return questBaseList;
	}
	
	//--------------------------------------------------------------
	public override QuestCategory.QuestBase	GetQuest(int index)
	{
		// Only an index at or past the end gives null instead of throwing.
		if(index < QuestList.Count)
			return QuestList[index];
		return null;
	}
}
