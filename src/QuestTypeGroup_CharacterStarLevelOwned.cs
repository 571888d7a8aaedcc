/*
 * Quest type whose steps require owning characters of a given star level. Each step adds
 * CharacterStarLevel to the common step fields and round-trips it through JSON. Text is filled in
 * only for one specific text key. The typed QuestList backs the overrides of the base list
 * accessors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestTypeGroup_CharacterStarLevelOwned : QuestTypeGroup
{
	[System.Serializable]
	public class QuestCharacterStarLevelOwnedStep : QuestCategory.QuestStep
	{
		public int CharacterStarLevel;
		
		//--------------------------------------------------------------
		public override JSONObject ExportToJsonObject()
		{
			JSONObject jsonObject = base.ExportToJsonObject();
			jsonObject.AddField("CharacterStarLevel", CharacterStarLevel);
			return jsonObject;
		}
		public override void ImportFromJsonObject(JSONObject jsonData)
		{
			base.ImportFromJsonObject(jsonData);
			// A missing field sets the level to 0.
			jsonData.GetField(ref CharacterStarLevel, "CharacterStarLevel", 0);
		}
	}

	[System.Serializable]
	public class QuestCharacterStarLevelOwned : QuestCategory.QuestBase
	{
		public List<QuestCharacterStarLevelOwnedStep> QuestSteps = new List<QuestCharacterStarLevelOwnedStep>();
		
		//--------------------------------------------------------------
		public override int GetQuestStepListCount()
		{
			return QuestSteps.Count;
		}
		public override QuestCategory.QuestStep GetQuestStep(int index)
		{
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
			QuestCharacterStarLevelOwnedStep newStep = new QuestCharacterStarLevelOwnedStep();
			QuestSteps.Add(newStep);
			return newStep;
		}
	}
	public List<QuestCharacterStarLevelOwned> QuestList = new List<QuestCharacterStarLevelOwned>();
	
	//--------------------------------------------------------------
	public override MultiLanguage.ProperLangText MakeQuestText(QuestCategory.QuestBase questBase, QuestCategory.QuestStep questStep)
	{
		string questTextKey = GetQuestTextId(questBase);
		if(questTextKey == string.Empty) return null;
		
		MultiLanguage.ProperLangText textFormat = FindQuestTextFormat(questTextKey);
		
		if(questTextKey == "CharacterStarLevelOwned")
		{
			QuestCharacterStarLevelOwned questValue = (QuestCharacterStarLevelOwned)questBase;
			QuestCharacterStarLevelOwnedStep starLevelStep = (QuestCharacterStarLevelOwnedStep)questStep;
			textFormat.Text = string.Format(textFormat.Text, questStep.TargetCount, starLevelStep.CharacterStarLevel);
		}
		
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
		QuestCharacterStarLevelOwned newQuestBase = new QuestCharacterStarLevelOwned();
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
	public override QuestCategory.QuestBase	GetQuest(int index)
	{
		// Only the upper bound is checked; an index at or past Count gives null.
		if(index < QuestList.Count)
			return QuestList[index];
		return null;
	}
}
