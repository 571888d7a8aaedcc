/*
 * Quest type whose steps each name one battle by BattleId. Each step exports and imports that id
 * on top of the common step fields. Text is built by looking up a localized stage name from the
 * id. FindMatchedQuest picks out quests whose current step, as reported by the progress lookup,
 * targets a given battle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestTypeGroup_AnyStageClear : QuestTypeGroup
{
	[System.Serializable]
	public class QuestAnyStageClearStep : QuestCategory.QuestStep
	{
		/// <summary>
		/// Compared with GameId.BattleId when matching, and combined with the "BattleId_" prefix to
		/// look up a stage name.
		/// </summary>
		public string BattleId;
		
		//--------------------------------------------------------------
		public override JSONObject ExportToJsonObject()
		{
			JSONObject jsonObject = base.ExportToJsonObject();
			jsonObject.AddField("BattleId", BattleId);
			return jsonObject;
		}
		public override void ImportFromJsonObject(JSONObject jsonData)
		{
			base.ImportFromJsonObject(jsonData);
			
			// A missing field leaves BattleId as string.Empty.
			jsonData.GetField(ref BattleId, "BattleId", string.Empty);
		}
	}

	[System.Serializable]
	public class QuestAnyStageClear : QuestCategory.QuestBase
	{
		public List<QuestAnyStageClearStep> QuestSteps = new List<QuestAnyStageClearStep>();
		
		//--------------------------------------------------------------
		public override int	GetQuestStepListCount()
		{
			return QuestSteps.Count;
		}
		public override QuestCategory.QuestStep GetQuestStep(int index)
		{
			// Only the upper bound is checked; an index at or past Count gives null.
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
			QuestAnyStageClearStep newStep = new QuestAnyStageClearStep();
			QuestSteps.Add(newStep);
			return newStep;
		}
	}
	public List<QuestAnyStageClear> QuestList = new List<QuestAnyStageClear>();
	
	//--------------------------------------------------------------
	public override MultiLanguage.ProperLangText MakeQuestText(QuestCategory.QuestBase questBase, QuestCategory.QuestStep questStep)
	{
		string questTextKey = GetQuestTextId(questBase);
		if(questTextKey == string.Empty) return null;
		
		MultiLanguage.ProperLangText textFormat = FindQuestTextFormat(questTextKey);
		
		// The cast throws InvalidCastException if a step of another quest type is passed in.
		QuestAnyStageClearStep step = (QuestAnyStageClearStep)questStep;
		
		if(questTextKey != string.Empty)
		{
			string stageName = MultiLangDictionary.FindText("BattleId_" + step.BattleId);
			textFormat.Text = string.Format(textFormat.Text, questStep.TargetCount, stageName);
		}
		return textFormat;
	}

	//--------------------------------------------------------------
	public override MultiLanguage.ProperLangText MakeQuestTitleText(QuestCategory.QuestBase questBase, QuestCategory.QuestStep questStep)
	{
		string questTextKey = GetQuestTextId(questBase);
		if(questTextKey == string.Empty) return null;
		
		MultiLanguage.ProperLangText textFormat = FindQuestTextFormat(QuestTypeGroup.QuestTextKeyToStepKey(questTextKey));
		
		QuestAnyStageClearStep step = (QuestAnyStageClearStep)questStep;
		
		if(questTextKey != string.Empty)
		{
			string stageName = MultiLangDictionary.FindText("BattleId_" + step.BattleId);
			textFormat.Text = string.Format(textFormat.Text, stageName);
		}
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
		QuestAnyStageClear newQuestBase = new QuestAnyStageClear();
		QuestList.Add(newQuestBase);
		return newQuestBase;
	}
	
	//--------------------------------------------------------------
	public override List<QuestCategory.QuestBase>	GetQuestBaseList()
	{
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
	public List<QuestCategory.QuestBase> FindMatchedQuest(GameInfo.GameId gameId)
	{
		List<QuestCategory.QuestBase> outQuestList = null;
		string questType = transform.parent.gameObject.name;
		foreach(QuestAnyStageClear quest in QuestList)
		{
			QuestCategory.QuestStep step = GetCurrentQuestStep(quest);
			if(step == null) continue;
			
			if(step is QuestAnyStageClearStep)
			{
				QuestAnyStageClearStep anyStageClearStep = (QuestAnyStageClearStep)step;
				bool foundQuest = false;
				if(anyStageClearStep.BattleId == gameId.BattleId) foundQuest = true;

				if(foundQuest)
				{
					if(outQuestList == null) outQuestList = new List<QuestCategory.QuestBase>();
					outQuestList.Add(quest);
				}
			}
		}
		return outQuestList;
	}
}
