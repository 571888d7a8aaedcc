/*
 * Holds stage clear quests whose steps name one stage by battle, chapter, difficulty and
 * zero-based stage index. Steps save to JSON after the base step fields, with the difficulty
 * written as its enum name. MakeQuestText and MakeQuestTitleText fill text formats with names
 * looked up from the step's ids. IsMatchedStep compares a step with a GameInfo.GameId on all four
 * fields. FindMatchedQuest applies that test only to each quest's current step, while
 * FindAllMatchedQuestSteps applies it to every step of every quest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stage clear quests; a step matches only when battle, chapter, difficulty and stage index all
/// agree with the cleared stage.
/// </summary>
public class QuestTypeGroup_StageClear : QuestTypeGroup
{
	[System.Serializable]
	public class QuestStageClearStep : QuestCategory.QuestStep
	{
		public string BattleId;
		public string ChapterId;
		/// <summary>
		/// Exported as the member's name through ToString rather than as its number.
		/// </summary>
		public LevelDesign.GAME_DIFFICULTY_TYPE Difficulty;
		/// <summary>
		/// Zero-based. Text shows it plus one, while IsMatchedStep compares the stored value as it
		/// is.
		/// </summary>
		public int StageIndexId;
		
		//--------------------------------------------------------------
		public override JSONObject ExportToJsonObject()
		{
			JSONObject jsonObject = base.ExportToJsonObject();
			jsonObject.AddField("BattleId", BattleId);
			jsonObject.AddField("ChapterId", ChapterId);
			jsonObject.AddField("Difficulty", Difficulty.ToString());
			jsonObject.AddField("StageIndexId", StageIndexId);
			return jsonObject;
		}
		public override void ImportFromJsonObject(JSONObject jsonData)
		{
			base.ImportFromJsonObject(jsonData);
			
			jsonData.GetField(ref BattleId, "BattleId", string.Empty);
			jsonData.GetField(ref ChapterId, "ChapterId", string.Empty);
			
			// Read into a local string first because the field is an enum, not a string.
			string difficultyString = string.Empty;
			jsonData.GetField(ref difficultyString, "Difficulty", string.Empty);
			// An unknown or missing difficulty name leaves Difficulty at its current value.
			object parsedDifficulty = EnumTryParse.TryParse(typeof(LevelDesign.GAME_DIFFICULTY_TYPE), difficultyString);
			if(parsedDifficulty != null)
				Difficulty = (LevelDesign.GAME_DIFFICULTY_TYPE)parsedDifficulty;
			
			// A missing index loads as 0, the first stage.
			jsonData.GetField(ref StageIndexId, "StageIndexId", 0);
		}
	}

	[System.Serializable]
	public class QuestStageClear : QuestCategory.QuestBase
	{
		public List<QuestStageClearStep> QuestSteps = new List<QuestStageClearStep>();
		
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
			QuestStageClearStep newStep = new QuestStageClearStep();
			QuestSteps.Add(newStep);
			return newStep;
		}
	}
	public List<QuestStageClear> QuestList = new List<QuestStageClear>();
	
	//--------------------------------------------------------------
	public override MultiLanguage.ProperLangText MakeQuestText(QuestCategory.QuestBase questBase, QuestCategory.QuestStep questStep)
	{
		string questTextKey = GetQuestTextId(questBase);
		if(questTextKey == string.Empty) return null;
		
		MultiLanguage.ProperLangText textFormat = FindQuestTextFormat(questTextKey);
		
		// The step must be a QuestStageClearStep, or this cast throws InvalidCastException.
		QuestStageClearStep step = (QuestStageClearStep)questStep;
		
		// {0} target count, {1} stage name, {2} difficulty, {3} chapter, {4} stage number from 1;
		// the names are looked up as in the other groups.
		string stageName = MultiLangDictionary.FindText("BattleId_" + step.BattleId);
		string difficultyName = MultiLangDictionary.FindText("Difficulty_" + step.Difficulty.ToString());
		string chapterName = MultiLangDictionary.FindText("ChapterId_" + step.ChapterId);
		// Example: StageIndexId 2 shows as 3 in {4}, and TargetCount 1 fills {0} with 1.
		textFormat.Text = string.Format(textFormat.Text, questStep.TargetCount, stageName, difficultyName, chapterName, step.StageIndexId + 1);
		return textFormat;
	}

	//--------------------------------------------------------------
	public override MultiLanguage.ProperLangText MakeQuestTitleText(QuestCategory.QuestBase questBase, QuestCategory.QuestStep questStep)
	{
		string questTextKey = GetQuestTextId(questBase);
		// This is the same empty-key exit as in MakeQuestText. The title format is then fetched
		// with the key passed through QuestTextKeyToStepKey rather than with the quest key itself.
		if(questTextKey == string.Empty) return null;
		
		// The title takes only the stage name as {0}.
		MultiLanguage.ProperLangText textFormat = FindQuestTextFormat(QuestTypeGroup.QuestTextKeyToStepKey(questTextKey));
		
		// Only BattleId is used here, so chapter and difficulty stay out of the title. Any other
		// step type makes this cast throw.
		QuestStageClearStep step = (QuestStageClearStep)questStep;
		string stageName = MultiLangDictionary.FindText("BattleId_" + step.BattleId);
		// Only the stage name is passed, so a title format that uses {1} or higher makes
		// string.Format throw.
		textFormat.Text = string.Format(textFormat.Text, stageName);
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
		QuestStageClear newQuestBase = new QuestStageClear();
		QuestList.Add(newQuestBase);
		return newQuestBase;
	}
	
	//--------------------------------------------------------------
	public override List<QuestCategory.QuestBase>	GetQuestBaseList()
	{
		// A new list is built on each call, so adding to it or removing from it leaves QuestList
		// unchanged. Its items are the same quest objects.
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
		// Only an index at or past the end gives null instead of throwing.
		if(index < QuestList.Count)
			return QuestList[index];
		return null;
	}
	
	//------------------------------------------------------------------------------
	private static bool IsMatchedStep(QuestStageClearStep step, GameInfo.GameId gameId)
	{
		// All four fields must be equal. The ids compare as strings by value and are
		// case-sensitive, so "A" and "a" count as different ids.
		return (step.BattleId == gameId.BattleId
			&& step.ChapterId == gameId.ChapterId
			&& step.Difficulty == gameId.Difficulty
			&& step.StageIndexId == gameId.StageIndexId);
	}
	
	//------------------------------------------------------------------------------
	/// <summary>
	/// Quests whose current step is the cleared stage; null when none matches.
	/// </summary>
	public List<QuestCategory.QuestBase> FindMatchedQuest(GameInfo.GameId gameId)
	{
		List<QuestCategory.QuestBase> outQuestList = null;
		foreach(QuestStageClear quest in QuestList)
		{
			QuestCategory.QuestStep step = GetCurrentQuestStep(quest);
			if(step == null) continue;
			
			// The type test runs before the cast, so a step of another type is skipped and never
			// reaches IsMatchedStep.
			if(step is QuestStageClearStep && IsMatchedStep((QuestStageClearStep)step, gameId))
			{
				// The list is made only on the first match, so callers get null rather than an
				// empty list.
				if(outQuestList == null) outQuestList = new List<QuestCategory.QuestBase>();
				outQuestList.Add(quest);
			}
		}
		return outQuestList;
	}
	
	//------------------------------------------------------------------------------
	/// <summary>
	/// Every step of every quest that names the cleared stage, whatever the player's current step;
	/// null when none matches.
	/// </summary>
	public List<QuestCategory.QuestStep> FindAllMatchedQuestSteps(GameInfo.GameId gameId)
	{
		List<QuestCategory.QuestStep> outQuestStepList = null;
		foreach(QuestStageClear quest in QuestList)
		{
			// This reads QuestSteps directly, so a quest that names the same stage in several
			// steps adds each of those steps.
			foreach(QuestStageClearStep step in quest.QuestSteps)
			{
				if(IsMatchedStep(step, gameId))
				{
					// The list is made lazily, as in FindMatchedQuest.
					if(outQuestStepList == null) outQuestStepList = new List<QuestCategory.QuestStep>();
					outQuestStepList.Add(step);
				}
			}
		}
		return outQuestStepList;
	}
}
