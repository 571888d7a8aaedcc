/*
 * Quest type whose steps count kills of one monster in a given battle, chapter and difficulty.
 * Steps round-trip those four fields through JSON, with the difficulty stored as its enum name.
 * Text combines the monster's display name from CharacterFactory with localized difficulty and
 * chapter names. Two finders match a game id and monster name, one against current steps only and
 * one against every step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestTypeGroup_MonsterKill : QuestTypeGroup
{
	[System.Serializable]
	public class QuestMonsterKillStep : QuestCategory.QuestStep
	{
		public string BattleId;
		public string ChapterId;
		/// <summary>
		/// Exported as the enum name string and parsed back by name on import.
		/// </summary>
		public LevelDesign.GAME_DIFFICULTY_TYPE Difficulty;
		public string MonsterName;
		
		//--------------------------------------------------------------
		public override JSONObject ExportToJsonObject()
		{
			JSONObject jsonObject = base.ExportToJsonObject();
			jsonObject.AddField("BattleId", BattleId);
			jsonObject.AddField("ChapterId", ChapterId);
			jsonObject.AddField("Difficulty", Difficulty.ToString());
			jsonObject.AddField("MonsterName", MonsterName);
			return jsonObject;
		}
		public override void ImportFromJsonObject(JSONObject jsonData)
		{
			base.ImportFromJsonObject(jsonData);
			
			jsonData.GetField(ref BattleId, "BattleId", string.Empty);
			
			string difficultyString = string.Empty;
			jsonData.GetField(ref difficultyString, "Difficulty", string.Empty);
			// An unparsable or missing name leaves Difficulty unchanged, so a freshly appended
			// step keeps the enum's default value.
			object parsedDifficulty = EnumTryParse.TryParse(typeof(LevelDesign.GAME_DIFFICULTY_TYPE), difficultyString);
			if(parsedDifficulty != null)
				Difficulty = (LevelDesign.GAME_DIFFICULTY_TYPE)parsedDifficulty;
			
			jsonData.GetField(ref ChapterId, "ChapterId", string.Empty);
			jsonData.GetField(ref MonsterName, "MonsterName", string.Empty);
		}
	}

	[System.Serializable]
	public class QuestMonsterKill : QuestCategory.QuestBase
	{
		public List<QuestMonsterKillStep> QuestSteps = new List<QuestMonsterKillStep>();
		
		//--------------------------------------------------------------
		public override int	GetQuestStepListCount()
		{
			return QuestSteps.Count;
		}
		public override QuestCategory.QuestStep GetQuestStep(int index)
		{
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
			QuestMonsterKillStep newStep = new QuestMonsterKillStep();
			QuestSteps.Add(newStep);
			return newStep;
		}
	}
	public List<QuestMonsterKill> QuestList = new List<QuestMonsterKill>();
	
	//--------------------------------------------------------------
	public override MultiLanguage.ProperLangText MakeQuestText(QuestCategory.QuestBase questBase, QuestCategory.QuestStep questStep)
	{
		string questTextKey = GetQuestTextId(questBase);
		if(questTextKey == string.Empty) return null;
		
		MultiLanguage.ProperLangText textFormat = FindQuestTextFormat(questTextKey);
		
		if(questTextKey == "MonsterKill_Normal_adventure_battle" || questTextKey == "MonsterKill_Boss_adventure_battle")
		{
			CharacterFactory characterFactory = CharacterFactory.GetFactory();
			
			QuestMonsterKill questValue = (QuestMonsterKill)questBase;
			QuestMonsterKillStep monsterStep = (QuestMonsterKillStep)questStep;
			
			// MonsterName must be a name CharacterFactory knows, because the result is
			// dereferenced straight away.
			CharacterInfo monsterCharInfo = characterFactory.FindCharacterInfo(monsterStep.MonsterName);
			MultiLanguage.ProperLangText monsterName = monsterCharInfo.FindCharacterBasicName();
			string monsterNameText = monsterName.Text;
			
			string difficultyName = MultiLangDictionary.FindText("Difficulty_" + monsterStep.Difficulty.ToString());
			
			string chapterName = MultiLangDictionary.FindText("ChapterId_" + monsterStep.ChapterId);

			textFormat.Text = string.Format(textFormat.Text, questStep.TargetCount, monsterNameText, difficultyName, chapterName);
		}
		
		return textFormat;
	}
	
	//--------------------------------------------------------------
	public override MultiLanguage.ProperLangText MakeQuestTitleText(QuestCategory.QuestBase questBase, QuestCategory.QuestStep questStep)
	{
		string questTextKey = GetQuestTextId(questBase);
		if(questTextKey == string.Empty) return null;
		
		MultiLanguage.ProperLangText textFormat = FindQuestTextFormat(QuestTypeGroup.QuestTextKeyToStepKey(questTextKey));
		
		QuestMonsterKillStep step = (QuestMonsterKillStep)questStep;
		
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
		QuestMonsterKill newQuestBase = new QuestMonsterKill();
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
	public List<QuestCategory.QuestBase> FindMatchedQuest(GameInfo.GameId gameId, string monsterCharacterInfoName)
	{
		List<QuestCategory.QuestBase> outQuestList = null;
		string questType = transform.parent.gameObject.name;
		foreach(QuestMonsterKill quest in QuestList)
		{
			QuestCategory.QuestStep step = GetCurrentQuestStep(quest);
			if(step == null) continue;
			
			if(step is QuestMonsterKillStep)
			{
				QuestMonsterKillStep monsterKillStep = (QuestMonsterKillStep)step;
				if(monsterKillStep.BattleId == gameId.BattleId
					&& monsterKillStep.Difficulty == gameId.Difficulty
					&& monsterKillStep.ChapterId == gameId.ChapterId
					&& monsterKillStep.MonsterName == monsterCharacterInfoName)
				{
					if(outQuestList == null) outQuestList = new List<QuestCategory.QuestBase>();
					outQuestList.Add(quest);
				}
			}
		}
		return outQuestList;
	}
	
	//------------------------------------------------------------------------------
	public List<QuestCategory.QuestStep> FindAllMatchedQuestSteps(GameInfo.GameId gameId, string monsterCharacterInfoName)
	{
		List<QuestCategory.QuestStep> outQuestStepList = null;
		string questType = transform.parent.gameObject.name;
		foreach(QuestMonsterKill quest in QuestList) {
			foreach(QuestCategory.QuestStep iteratorStep in quest.QuestSteps)
			{
				if(iteratorStep is QuestMonsterKillStep)
				{
					QuestMonsterKillStep monsterKillStep = (QuestMonsterKillStep)iteratorStep;
					if(monsterKillStep.BattleId == gameId.BattleId
						&& monsterKillStep.Difficulty == gameId.Difficulty
						&& monsterKillStep.ChapterId == gameId.ChapterId
						&& monsterKillStep.MonsterName == monsterCharacterInfoName)
					{
						if(outQuestStepList == null) outQuestStepList = new List<QuestCategory.QuestStep>();
						outQuestStepList.Add(iteratorStep);
					}
				}
			}
		}
		return outQuestStepList;
	}
}
