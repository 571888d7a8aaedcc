/*
 * Tracks player quest progress by matching game events against quest definitions and recording the
 * results in the per-category JSON held in GameInfo.Quests. Events include monster kills, battle
 * ends, reinforcement results and character ownership. For each category and quest type, that JSON
 * holds three parallel arrays indexed by a quest's QuestIndexId: "status" (the current step
 * index), "counts" and "client_counts". Event handlers either add to client_counts, clamped at the
 * current step's target, or overwrite it with a total recomputed from the player's characters.
 * Rewarding advances status and resets both count arrays. AssignServerQuestString must load the
 * server data first; until then GameInfo.Quests is null and the event handlers change nothing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

/// <summary>
/// Inherits from QuestSchema, whose lookups (FindQuestTypeGroupList, FindQuest, FindQuestCategory,
/// ExportQuestSchema, VerifyQuests) supply the quest definitions that every handler below matches
/// against.
/// </summary>
public class QuestManager : QuestSchema
{
	public QuestManager()
	{
	}

	/// <summary>
	/// Adds one to each monster-kill quest whose group matches this game and monster name, in every
	/// category that has a MonsterKill group.
	/// </summary>
	public void OnQuest_MonsterKill(
		GameInfo.GameId gameId,
		string monsterCharacterInfoName)
	{
		QuestCategory.QUEST_TYPE questType
			= QuestCategory.QUEST_TYPE.MonsterKill;
		List<QuestTypeGroup> questTypeGroupList
			= FindQuestTypeGroupList(questType.ToString());

		foreach (QuestTypeGroup questTypeGroup in questTypeGroupList)
		{
			// The category key is the name of the group's parent GameObject, so that name must
			// equal a category key in GameInfo.Quests or the progress helper finds nothing to
			// update.
			string questCategoryName = questTypeGroup.transform.parent.name;

			// 퀘스트 카테고리를 찾는다.
			if (!(questTypeGroup is QuestTypeGroup_MonsterKill))
			{
				continue;
			}

			QuestTypeGroup_MonsterKill monsterKillGroup
				= (QuestTypeGroup_MonsterKill)questTypeGroup;

			List<QuestCategory.QuestBase> questMonsterKillList
				= monsterKillGroup.FindMatchedQuest(gameId, monsterCharacterInfoName);

			// A null list means this group had nothing matching the kill, so the category is
			// skipped.
			if(questMonsterKillList == null)
			{
				continue;
			}

			foreach (QuestCategory.QuestBase quest in questMonsterKillList)
			{
				// The helper clamps at the current step's target, so kills after the target is
				// reached leave the count at the target.
				AddQuestProgressCountConditionally(
					questCategoryName,
					questType.ToString(),
					quest,
					1);
			}
		}

		PrintQuestStates();
	}

	/// <summary>
	/// Same flow as the monster-kill handler, but the only thing a group can match on is whether
	/// the kill was a boss.
	/// </summary>
	public void OnQuest_MonsterKillNoname(
		bool isBoss)
	{
		QuestCategory.QUEST_TYPE questType
			= QuestCategory.QUEST_TYPE.MonsterKillNoname;
		List<QuestTypeGroup> questTypeGroupList
			= FindQuestTypeGroupList(questType.ToString());

		foreach (QuestTypeGroup questTypeGroup in questTypeGroupList)
		{
			string questCategoryName = questTypeGroup.transform.parent.name;

			// 퀘스트 카테고리를 찾는다.
			if (!(questTypeGroup is QuestTypeGroup_MonsterKillNoname))
			{
				continue;
			}

			QuestTypeGroup_MonsterKillNoname monsterKillNonameGroup
				= (QuestTypeGroup_MonsterKillNoname)questTypeGroup;

			List<QuestCategory.QuestBase> questMonsterKillList
				= monsterKillNonameGroup.FindMatchedQuest(isBoss);

			if (questMonsterKillList == null)
			{
				continue;
			}

			foreach (QuestCategory.QuestBase quest in questMonsterKillList)
			{
				AddQuestProgressCountConditionally(
					questCategoryName,
					questType.ToString(),
					quest,
					1);
			}
		}

		PrintQuestStates();
	}

	/// <summary>
	/// The "troop_battle" id is routed to the troop handler whatever the result. Any other battle
	/// advances quests only when it was cleared.
	/// </summary>
	public void OnQuest_BattleEnd(
		GameInfo.GameId gameId,
		GameStage.GAME_END_TYPE battleResult)
	{
		// 협력 스테이지는 별도 처리.
		if(gameId.BattleId == "troop_battle")
		{
			// A clear credits both the won and the played quests, and a failure credits the played
			// quests only. Any other end type credits nothing.
			if(battleResult == GameStage.GAME_END_TYPE.battle_end_clear)
			{
				OnQuest_TroopBattle(true);
			}
			else if(battleResult == GameStage.GAME_END_TYPE.battle_end_failed)
			{
				OnQuest_TroopBattle(false);
			}

			return;
		}

		// Non-clear endings of ordinary stages advance no stage quest.
		if (battleResult != GameStage.GAME_END_TYPE.battle_end_clear)
		{
			return;
		}

		// 스테이지 클리어 퀘스트를 처리한다.
		OnQuest_StageClear(gameId);

		// 무슨 스테이지든 하나만 클리어하면 되는 퀘스트를 처리한다.
		OnQuest_AnyStageClear(gameId);
	}

	public void OnQuest_StageClear(GameInfo.GameId gameId)
	{
		QuestCategory.QUEST_TYPE questType
			= QuestCategory.QUEST_TYPE.StageClear;
		// Set as soon as any StageClear group returns a list, even an empty one. This flag decides
		// whether the chapter-clear follow-up runs.
		bool stageCleared = false;
		List<QuestTypeGroup> questTypeGroupList
			= FindQuestTypeGroupList(questType.ToString());

		foreach (QuestTypeGroup questTypeGroup in questTypeGroupList)
		{
			string questCategoryName = questTypeGroup.transform.parent.name;

			// 퀘스트 카테고리를 찾는다.
			if (!(questTypeGroup is QuestTypeGroup_StageClear))
			{
				continue;
			}

			QuestTypeGroup_StageClear stageClearGroup
				= (QuestTypeGroup_StageClear)questTypeGroup;

			List<QuestCategory.QuestBase> questStageClearList
				= stageClearGroup.FindMatchedQuest(gameId);

			if (questStageClearList == null)
			{
				continue;
			}

			foreach (QuestCategory.QuestBase quest in questStageClearList)
			{
				AddQuestProgressCountConditionally(
					questCategoryName,
					questType.ToString(),
					quest,
					1);
			}

			stageCleared = true;
		}

		// 최종 스테이지 클리어 퀘스트는 별도 처리한다.
		if (stageCleared)
		{
			OnFollowedQuest_TotalChapterClear(gameId);
		}

		PrintQuestStates();
	}

	/// <summary>
	/// Adds one to every quest that any StageClear-independent group matches for this game id, in
	/// every category with an AnyStageClear group.
	/// </summary>
	public void OnQuest_AnyStageClear(GameInfo.GameId gameId)
	{
		QuestCategory.QUEST_TYPE questType
			= QuestCategory.QUEST_TYPE.AnyStageClear;
		List<QuestTypeGroup> questTypeGroupList
			= FindQuestTypeGroupList(questType.ToString());

		foreach (QuestTypeGroup questTypeGroup in questTypeGroupList)
		{
			string questCategoryName = questTypeGroup.transform.parent.name;

			// 퀘스트 카테고리를 찾는다.
			if (!(questTypeGroup is QuestTypeGroup_AnyStageClear))
			{
				continue;
			}

			QuestTypeGroup_AnyStageClear anyStageClearGroup
				= (QuestTypeGroup_AnyStageClear)questTypeGroup;

			List<QuestCategory.QuestBase> questAnyStageClearList
				= anyStageClearGroup.FindMatchedQuest(gameId);

			if (questAnyStageClearList == null)
			{
				continue;
			}

			foreach (QuestCategory.QuestBase quest in questAnyStageClearList)
			{
				AddQuestProgressCountConditionally(
					questCategoryName,
					questType.ToString(),
					quest,
					1);
			}
		}

		PrintQuestStates();
	}

	/// <summary>
	/// Handles the end of a cooperative battle. The played quests are always credited, and the won
	/// quests only when isWin is true.
	/// </summary>
	public void OnQuest_TroopBattle(
		bool isWin)
	{
		// 협력전 승리 조건의 퀘스트
		if(isWin)
		{
			QuestCategory.QUEST_TYPE questTypeWon
				= QuestCategory.QUEST_TYPE.TroopBattleWon;
			List<QuestTypeGroup> questTypeGroupListWon
				= FindQuestTypeGroupList(questTypeWon.ToString());

			foreach(QuestTypeGroup questTypeGroupWon in questTypeGroupListWon)
			{
				string questCategoryName = questTypeGroupWon.transform.parent.name;

				// Unlike the kill and stage handlers, the group is cast directly without an
				// is-check, so every group found under this type name must be of this class.
				QuestTypeGroup_TroopBattleWon questTypeGroupTroopBattleWon
					= (QuestTypeGroup_TroopBattleWon)questTypeGroupWon;
				List<QuestCategory.QuestNormal> questListWon
					= questTypeGroupTroopBattleWon.QuestList;

				if(questListWon == null)
				{
					continue;
				}

				foreach(QuestCategory.QuestBase quest in questListWon)
				{
					AddQuestProgressCountConditionally(
						questCategoryName,
						QuestCategory.QUEST_TYPE.TroopBattleWon.ToString(),
						quest,
						1);
				}
			}
		}

		// 협력전 참여 조건의 퀘스트
		{
			// This block runs for wins and losses alike, so a won battle increments both the won
			// and the played quests.
			QuestCategory.QUEST_TYPE questTypePlayed
				= QuestCategory.QUEST_TYPE.TroopBattlePlayed;
			List<QuestTypeGroup> questTypeGroupListPlayed
				= FindQuestTypeGroupList(questTypePlayed.ToString());

			foreach(QuestTypeGroup questTypeGroupPlayed in questTypeGroupListPlayed)
			{
				string questCategoryName = questTypeGroupPlayed.transform.parent.name;

				QuestTypeGroup_TroopBattlePlayed questTypeGroupTroopBattlePlayed
					= (QuestTypeGroup_TroopBattlePlayed)questTypeGroupPlayed;
				List<QuestCategory.QuestNormal> questListPlayed
					= questTypeGroupTroopBattlePlayed.QuestList;

				if(questListPlayed == null)
				{
					continue;
				}

				foreach(QuestCategory.QuestBase quest in questListPlayed)
				{
					AddQuestProgressCountConditionally(
						questCategoryName,
						QuestCategory.QUEST_TYPE.TroopBattlePlayed.ToString(),
						quest,
						1);
				}
			}
		}

		PrintQuestStates();
	}

	/// <summary>
	/// Each reinforcement attempt credits exactly one of the two quest types, chosen by
	/// isSucceeded, with one point per quest in every matching group.
	/// </summary>
	public void OnQuest_Reinforcement(
		bool isSucceeded)
	{
		if(isSucceeded)
		{
			QuestCategory.QUEST_TYPE questType
				= QuestCategory.QUEST_TYPE.ReinforcementSucceeded;
			List<QuestTypeGroup> questTypeGroupList
				= FindQuestTypeGroupList(questType.ToString());

			foreach (QuestTypeGroup questTypeGroup in questTypeGroupList)
			{
				string questCategoryName = questTypeGroup.transform.parent.name;

				QuestTypeGroup_ReinforcementSucceeded reinforcementSucceededGroup
					= (QuestTypeGroup_ReinforcementSucceeded)questTypeGroup;
				List<QuestCategory.QuestNormal> questReinforcementSucceededList
					= reinforcementSucceededGroup.QuestList;

				if(questReinforcementSucceededList == null)
				{
					continue;
				}

				foreach(QuestCategory.QuestBase quest in questReinforcementSucceededList)
				{
					AddQuestProgressCountConditionally(
						questCategoryName,
						questType.ToString(),
						quest,
						1);
				}
			}
		}
		else
		{
			QuestCategory.QUEST_TYPE questType = QuestCategory.QUEST_TYPE.ReinforcementFailed;
			List<QuestTypeGroup> questTypeGroupList = FindQuestTypeGroupList(questType.ToString());

			foreach (QuestTypeGroup questTypeGroup in questTypeGroupList)
			{
				string questCategoryName = questTypeGroup.transform.parent.name;

				QuestTypeGroup_ReinforcementFailed reinforcementFailedGroup
					= (QuestTypeGroup_ReinforcementFailed)questTypeGroup;
				List<QuestCategory.QuestNormal> questReinforcementFailedList
					= reinforcementFailedGroup.QuestList;

				if(questReinforcementFailedList == null)
				{
					continue;
				}

				foreach(QuestCategory.QuestBase quest in questReinforcementFailedList)
				{
					AddQuestProgressCountConditionally(
						questCategoryName,
						questType.ToString(),
						quest,
						1);
				}
			}
		}

		PrintQuestStates();
	}

	/// <summary>
	/// Decides whether every Daily quest, apart from CompletedDaily itself, is finished. A quest
	/// counts as finished when it sits on its last step and its client count has reached that
	/// step's target. Returns false when no quest data is loaded.
	/// </summary>
	private bool IsDailyCategoryCompleted()
	{
		GameInfo gameInfo = GameInfo.GetGameInfo();

		if (gameInfo.Quests == null)
		{
			return false;
		}

		JSONObject categoryDaily
			= gameInfo.Quests.GetField("Daily");
		// keys and list of a JSON object are parallel, so index i pairs each quest type name with
		// its entry.
		for(int i = 0; i < categoryDaily.keys.Count; ++i)
		{
			string key = categoryDaily.keys[i];
			JSONObject value = categoryDaily.list[i];
			JSONObject countField = value.GetField("counts");
			JSONObject countClientField = value.GetField("client_counts");

			// 만일 DailyCheck를 만났다면 넘어간다.
			if(key == QuestCategory.QUEST_TYPE.CompletedDaily.ToString())
			{
				// CompletedDaily is excluded so that its own state does not decide whether it can
				// be completed.
				continue;
			}

			// Daily내의 모든 QUEST가 COMPLETED 상태라면
			// COMPLETED_DAILY 퀘스트가 COMPLETED 상태 가능함.
			for(int count = 0; count < countClientField.list.Count; ++count)
			{
				// The length of client_counts sets how many quests of this type are checked, and
				// each position doubles as the quest's index id.
				int indexId = count;

				QuestCategory.QuestBase quest
					= FindQuest("Daily", key, indexId);
				if(quest == null)
				{
					continue;
				}

				int currentStepIndex
					= GetCurrentQuestStepIndex("Daily", key, quest);
				if(currentStepIndex == -1)
				{
					// Quests whose step cannot be resolved are ignored rather than treated as
					// unfinished.
					continue;
				}

				if(quest.GetQuestStepListCount() <= currentStepIndex)
				{
					continue;
				}

				// 마지막 스탭이 아니면 완료되지 않았다고 처리.
				if(currentStepIndex + 1 < quest.GetQuestStepListCount())
				{
					return false;
				}

				QuestCategory.QuestStep step
					= quest.GetQuestStep(currentStepIndex);

				// Only the client count is compared. Example: on the last step with TargetCount 5,
				// a client count of 3 returns false, while a count of 5 lets the loop continue.
				int progressCount = (int)countClientField.list[indexId].ToUlong();
				if(progressCount < step.TargetCount)
				{
					return false;
				}
			}
		}

		// Reached when every resolvable Daily quest is on its last step with a full count, or when
		// Daily holds no other quest types.
		return true;
	}

	/// <summary>
	/// Fills the client count of CompletedDaily quest index 0 to its target when all Daily quests
	/// are done. If they are not, nothing is changed or reset.
	/// </summary>
	public void OnQuest_CompletedDaily()
	{
		// 모든 데일리 퀘스트가 완료된 상태인지 계산
		if(IsDailyCategoryCompleted())
		{
			// 데일리 퀘스트가 모두 클리어 상태와 보상 전 상태

			QuestCategory.QUEST_TYPE questType
				= QuestCategory.QUEST_TYPE.CompletedDaily;
			QuestCategory.QuestBase quest
				= FindQuest("Daily", questType.ToString(), 0);

			if(quest != null)
			{
				SetQuestStateToCompleted("Daily", questType.ToString(), quest);
			}
		}

		PrintQuestStates();
	}

	/// <summary>
	/// Counts owned characters whose first or second part level reaches the target, skipping null
	/// rows and character_type 1. Example: with a target of 3 and part levels 2 and 4, the
	/// character is counted once; the break stops the second part from counting it again.
	/// </summary>
	private int CountReinforcementLevelCharacters(
		int targetReinforcementLevel)
	{
		UserData myUserData = GameInfo.GetMyUserData();
		List<DbCharacterInfo> characters = myUserData.DbCharacterInfoList.DbCharacterInfos;

		int count = 0;
        foreach (DbCharacterInfo row in characters)
        {
            if (row == null)
                continue;
            if (row.character_type == 1)
                continue;

            // Only the first two entries of part_levels are examined.
            for (int i = 0; i < 2; ++i)
            {
                int partLevel = row.part_levels[i];
                if (targetReinforcementLevel <= partLevel)
                {
                    ++count;
                    break;
                }
            }
        }

        return count;
	}

	/// <summary>
	/// Recomputes progress from the current roster instead of adding to it, so the stored client
	/// count reflects what the player owns at the time of the call, capped at the target.
	/// </summary>
	public void OnQuest_ReinforcementCharacterOwned()
	{
		QuestCategory.QUEST_TYPE questType
			= QuestCategory.QUEST_TYPE.ReinforcementCharacterOwned;
		List<QuestTypeGroup> questTypeGroupList
			= FindQuestTypeGroupList(questType.ToString());
		foreach(QuestTypeGroup questTypeGroup in questTypeGroupList)
		{
			string questCategoryName = questTypeGroup.transform.parent.name;

			QuestTypeGroup_ReinforcementCharacterOwned reinforcementCharacterOwnedGroup
				= (QuestTypeGroup_ReinforcementCharacterOwned)questTypeGroup;
			List<QuestTypeGroup_ReinforcementCharacterOwned.QuestReinforcementCharacterOwned> questList
				= reinforcementCharacterOwnedGroup.QuestList;

			if(questList == null)
			{
				continue;
			}

			UserData myUserData = GameInfo.GetMyUserData();
			List<DbCharacterInfo> characters = myUserData.DbCharacterInfoList.DbCharacterInfos;

			foreach(QuestTypeGroup_ReinforcementCharacterOwned.QuestReinforcementCharacterOwned quest in questList)
			{
				// The level threshold comes from the step the quest is currently on, read from the
				// status array, not from the quest as a whole.
				QuestCategory.QuestStep step
					= GetCurrentQuestStep(questCategoryName, questType.ToString(), quest);

				if(step == null)
				{
					continue;
				}

				if(!(step is QuestTypeGroup_ReinforcementCharacterOwned.QuestReinforcementCharacterOwnedStep))
				{
					continue;
				}

				QuestTypeGroup_ReinforcementCharacterOwned.QuestReinforcementCharacterOwnedStep
					reinforcementCharacterOwnedStep
					= (QuestTypeGroup_ReinforcementCharacterOwned.QuestReinforcementCharacterOwnedStep)step;

				int count
					= CountReinforcementLevelCharacters(reinforcementCharacterOwnedStep.ReinforcementLevel);

				// Reaching the target writes TargetCount itself through the completion helper, so
				// a larger count is stored as exactly the target. Example: with a target of 2,
				// five qualifying characters store 2, while one qualifying character stores 1.
				if (step.TargetCount <= count)
				{
					SetQuestStateToCompleted(
						questCategoryName,
						questType.ToString(),
						quest);
				}
				else
				{
					SetQuestProgressCount(
						questCategoryName,
						questType.ToString(),
						quest,
						count);
				}
			}
		}

		PrintQuestStates();
	}

	/// <summary>
	/// Counts characters whose star_level is at or above the target, skipping null rows and
	/// character_type 1.
	/// </summary>
	private int CountStarLevelCharacters(
		int targetCharacterStarLevel)
	{
		UserData myUserData = GameInfo.GetMyUserData();
		List<DbCharacterInfo> characters = myUserData.DbCharacterInfoList.DbCharacterInfos;

		int count = 0;
		foreach (DbCharacterInfo row in characters)
		{
			if (row == null)
				continue;
			if (row.character_type == 1)
				continue;

			if (targetCharacterStarLevel <= row.star_level)
			{
				++count;
			}
		}

		return count;
	}

	/// <summary>
	/// Counts every non-null character whose character_type is not 1, regardless of level or stars.
	/// </summary>
	private int CountHeroCharacters()
	{
		UserData myUserData = GameInfo.GetMyUserData();
		List<DbCharacterInfo> characters = myUserData.DbCharacterInfoList.DbCharacterInfos;

		int count = 0;
        foreach (DbCharacterInfo row in characters)
        {
            if (row == null)
                continue;
            if (row.character_type == 1)
                continue;

            // 캐릭터 갯수만 센다.
            ++count;
        }

        return count;
	}

	/// <summary>
	/// Same recompute-and-overwrite pattern as the reinforcement ownership handler, but the
	/// threshold is the current step's CharacterStarLevel.
	/// </summary>
	public void OnQuest_QuestCharacterStarLevelOwned()
	{
		QuestCategory.QUEST_TYPE questType
			= QuestCategory.QUEST_TYPE.CharacterStarLevelOwned;
		List<QuestTypeGroup> questTypeGroupList
			= FindQuestTypeGroupList(questType.ToString());

		foreach (QuestTypeGroup questTypeGroup in questTypeGroupList)
		{
			string questCategoryName = questTypeGroup.transform.parent.name;

			QuestTypeGroup_CharacterStarLevelOwned characterStarLevelOwnedGroup
				= (QuestTypeGroup_CharacterStarLevelOwned)questTypeGroup;
			List<QuestTypeGroup_CharacterStarLevelOwned.QuestCharacterStarLevelOwned> questList
				= characterStarLevelOwnedGroup.QuestList;

			if (questList == null)
			{
				continue;
			}

			UserData myUserData = GameInfo.GetMyUserData();
			List<DbCharacterInfo> characters = myUserData.DbCharacterInfoList.DbCharacterInfos;

			foreach (QuestTypeGroup_CharacterStarLevelOwned.QuestCharacterStarLevelOwned quest in questList)
			{
				QuestCategory.QuestStep step
					= GetCurrentQuestStep(questCategoryName, questType.ToString(), quest);

				if(step == null)
				{
					continue;
				}

				if(!(step is QuestTypeGroup_CharacterStarLevelOwned.QuestCharacterStarLevelOwnedStep))
				{
					continue;
				}

				QuestTypeGroup_CharacterStarLevelOwned.QuestCharacterStarLevelOwnedStep characterStarLevelOwnedStep
					= (QuestTypeGroup_CharacterStarLevelOwned.QuestCharacterStarLevelOwnedStep) step;

				int count = CountStarLevelCharacters(
					characterStarLevelOwnedStep.CharacterStarLevel);

				if (step.TargetCount <= count)
				{
					SetQuestStateToCompleted(
						questCategoryName, questType.ToString(), quest);
				}
				else
				{
					SetQuestProgressCount(
						questCategoryName, questType.ToString(), quest, count);
				}
			}
		}

		PrintQuestStates();
	}

	public void OnQuest_QuestCharacterOwned()
	{
		// 캐릭터 소유하기 퀘스트
		QuestCategory.QUEST_TYPE questType
			= QuestCategory.QUEST_TYPE.CharacterOwned;
		List<QuestTypeGroup> questTypeGroupList
			= FindQuestTypeGroupList(questType.ToString());

		foreach (QuestTypeGroup questTypeGroup in questTypeGroupList)
		{
			string questCategoryName = questTypeGroup.transform.parent.name;

			QuestTypeGroup_CharacterOwned characterOwnedGroup
				= (QuestTypeGroup_CharacterOwned)questTypeGroup;
			List<QuestCategory.QuestNormal> questList
				= characterOwnedGroup.QuestList;

			if (questList == null)
			{
				continue;
			}

			UserData myUserData = GameInfo.GetMyUserData();
			List<DbCharacterInfo> characters = myUserData.DbCharacterInfoList.DbCharacterInfos;

			foreach (QuestCategory.QuestNormal quest in questList)
			{
				QuestCategory.QuestStep step
					= GetCurrentQuestStep(questCategoryName, questType.ToString(), quest);

				if(step == null)
				{
					continue;
				}

				// The count does not depend on the step; only the target it is compared with does.
				int count = CountHeroCharacters();

				if (step.TargetCount <= count)
				{
					SetQuestStateToCompleted(
						questCategoryName, questType.ToString(), quest);
				}
				else
				{
					SetQuestProgressCount(
						questCategoryName, questType.ToString(), quest, count);
				}
			}
		}

		PrintQuestStates();
	}

	/// <summary>
	/// Runs from the stage-clear handler once a StageClear group has returned a list. It matches
	/// quests by chapter id alone and adds one to each.
	/// </summary>
	public void OnFollowedQuest_TotalChapterClear(
		GameInfo.GameId gameId)
	{
		QuestCategory.QUEST_TYPE questType
			= QuestCategory.QUEST_TYPE.TotalChapterClear;
		List<QuestTypeGroup> questTypeGroupList
			= FindQuestTypeGroupList(questType.ToString());

		foreach (QuestTypeGroup questTypeGroup in questTypeGroupList)
		{
			string questCategoryName = questTypeGroup.transform.parent.name;

			QuestTypeGroup_TotalChapterClear totalChapterClearGroup
				= (QuestTypeGroup_TotalChapterClear)questTypeGroup;

			List<QuestCategory.QuestBase> questTotalChapterClearList
				= totalChapterClearGroup.FindMatchedQuest(gameId.ChapterId);

			if(questTotalChapterClearList == null)
			{
				continue;
			}

			foreach(QuestCategory.QuestBase quest in questTotalChapterClearList)
			{
				AddQuestProgressCountConditionally(
					questCategoryName,
					questType.ToString(),
					quest,
					1);
			}
		}

		PrintQuestStates();
	}

	/// <summary>
	/// Re-evaluates the quests that depend on what the player currently owns. CompletedDaily runs
	/// last so that its check sees any Daily counts the three ownership handlers have just written.
	/// </summary>
	public void OnCheckKeepingQuests()
	{
		OnQuest_ReinforcementCharacterOwned();
		OnQuest_QuestCharacterStarLevelOwned();
		OnQuest_QuestCharacterOwned();
		OnQuest_CompletedDaily();
	}

	/// <summary>
	/// Builds a fresh category entry in the server layout. Each quest type group under the category
	/// gets "status", "counts" and "client_counts" arrays, with one zero per quest.
	/// </summary>
	public JSONObject CreateInitializedServerQuestCategory(
		string questCategoryName)
	{
		JSONObject newServerQuestCategoryJsonObject = new JSONObject();

		QuestCategory questCategory
			= FindQuestCategory(questCategoryName);

		// Each child of the category's transform is expected to carry a QuestTypeGroup, and the
		// child's GameObject name becomes the type key.
		foreach(Transform questType in questCategory.transform)
		{
			QuestTypeGroup questTypeGroup
				= questType.gameObject.GetComponent<QuestTypeGroup>();

			JSONObject questTypeGroupJsonObject
				= new JSONObject(JSONObject.Type.OBJECT);
			newServerQuestCategoryJsonObject.AddField(
				questTypeGroup.gameObject.name, questTypeGroupJsonObject);

			JSONObject stepProgressArray = new JSONObject(JSONObject.Type.ARRAY);
			JSONObject progressCounts = new JSONObject(JSONObject.Type.ARRAY);
			JSONObject clientProgressCounts = new JSONObject(JSONObject.Type.ARRAY);

			questTypeGroupJsonObject.AddField("status", stepProgressArray);
			questTypeGroupJsonObject.AddField("counts", progressCounts);
			questTypeGroupJsonObject.AddField("client_counts", clientProgressCounts);

			List<QuestCategory.QuestBase> questBaseList
				= questTypeGroup.GetQuestBaseList();
			// Example: a group with three quests yields status [0,0,0], counts [0,0,0] and
			// client_counts [0,0,0], which keeps the three arrays the same length as the other
			// methods require.
			for (int i = 0; i < questBaseList.Count; i++)
			{
				JSONObject stepProgressValue = new JSONObject((ulong)0);
				JSONObject progressCountValue = new JSONObject((ulong)0);
				JSONObject clientProgressCountValue = new JSONObject((ulong)0);

				stepProgressArray.list.Add(stepProgressValue);
				progressCounts.list.Add(progressCountValue);
				clientProgressCounts.list.Add(clientProgressCountValue);
			}
		}

		return newServerQuestCategoryJsonObject;
	}

	/// <summary>
	/// Sends the exported quest schema and its version, together with the given credentials, to the
	/// game server. Nothing is sent when VerifyQuests fails.
	/// </summary>
	public void CommitToDbServer(
		string dbUserId, string dbUserPassword)
	{
		// 서버로 보낼 내용이 없으면 보내지 않는다.
		if(!VerifyQuests())
		{
			return;
		}

		JSONObject allServerQuestJsonObject = new JSONObject();

		JSONObject quests
			= ExportQuestSchema();

		allServerQuestJsonObject.AddField("schema", quests);
		allServerQuestJsonObject.AddField("schema_version",
			QuestSchemaVersion);

		// 아래 jsonObject가 서버로 전송된다.
		JSONObject jsonObject = new JSONObject();
		jsonObject.AddField("db_user_id", dbUserId);
		jsonObject.AddField("db_user_password", dbUserPassword);
		jsonObject.AddField("quests", allServerQuestJsonObject);

		// The reply handler only logs, so GameInfo.Quests is not updated from the response.
		HttpToGameServer.SendJsonPacketFromRoot(
			"/rules/quests/set",
			jsonObject,
			on_recv_rules_quests_set);
	}

	private void on_recv_rules_quests_set(
		HttpPacket httpPacket)
	{
		Debug.Log("ok");
	}

	/// <summary>
	/// Builds the same schema-and-version payload as CommitToDbServer, without credentials. Returns
	/// null when VerifyQuests fails.
	/// </summary>
	public JSONObject MakeServerRule()
	{
		if(!VerifyQuests())
		{
			return null;
		}

		JSONObject allServerQuestJsonObject = new JSONObject();

		JSONObject quests
			= ExportQuestSchema();

		allServerQuestJsonObject.AddField("schema", quests);
		allServerQuestJsonObject.AddField("schema_version",
			QuestSchemaVersion);

		return allServerQuestJsonObject;
	}

	/// <summary>
	/// Parses the server's quest progress and installs it as GameInfo.Quests. Top-level keys are
	/// categories, and each category's keys are quest type names.
	/// </summary>
	public static void AssignServerQuestString(string serverQuests)
	{
		JSONObject questsJsonObject = new JSONObject(serverQuests);

		for (int i = 0; i < questsJsonObject.keys.Count; ++i)
		{
			string key = questsJsonObject.keys[i];
			JSONObject valueJsonObject = questsJsonObject.list[i];

			// 각 QUEST 묶음에 대해...
			for (int count = 0; count < valueJsonObject.keys.Count; ++count)
			{
				string questCategoryTopName = valueJsonObject.keys[count];
				JSONObject questCategoryTopJsonObject = valueJsonObject.list[count];

				JSONObject serverCountsField = questCategoryTopJsonObject.GetField("counts");
				// The print-and-parse round trip gives client_counts its own copy, so later local
				// edits to client_counts leave counts as the server sent it.
				JSONObject severCountsFieldClone = new JSONObject(serverCountsField.print());
				questCategoryTopJsonObject.AddField("client_counts", severCountsFieldClone);
			}
		}

		GameInfo gameInfo = GameInfo.GetGameInfo();
		// The whole progress tree is replaced, so any client counts advanced before this call are
		// discarded.
		gameInfo.Quests = questsJsonObject;
	}

	/// <summary>
	/// Replaces one category's entry by key. Nothing happens if quest data is not loaded or the key
	/// is absent, so this cannot add new categories. The new object is stored as given, without the
	/// client_counts copy that AssignServerQuestString adds.
	/// </summary>
	public static void ChangeServerQuestCategoryString(
		string questCategoryName, JSONObject newQuestCategory)
	{
		GameInfo gameInfo = GameInfo.GetGameInfo();

		if(gameInfo.Quests == null)
		{
			return;
		}

		int index = gameInfo.Quests.keys.FindIndex(
			x => x == questCategoryName);

		if(index == -1)
		{
			return;
		}

		gameInfo.Quests.list[index] = newQuestCategory;	
	}

	/// <summary>
	/// Adds plusCount to one quest's client count, capped at its current step's target. Returns
	/// without writing when any part of the stored data for this quest is missing or out of range.
	/// </summary>
	private void AddQuestProgressCountConditionally(
		string catetoryName,
		string typeName,
		QuestCategory.QuestBase quest,
		int plusCount)
	{
		GameInfo gameInfo
			= GameInfo.GetGameInfo();

		// 진행된 퀘스트가 없음.
		if (gameInfo.Quests == null)
		{
			return;
		}

		int currentStepIndex
			= GetCurrentQuestStepIndex(catetoryName, typeName, quest);

		if (currentStepIndex == -1)
		{
			return;
		}

		// 클라이언트에서 '최신 퀘스트' 기준으로 다른 퀘스트가 돌아왔을 때,
		// 인덱스 범위 초과에러 처리.
		if (quest.GetQuestStepListCount() <= currentStepIndex)
		{
			return;
		}

		QuestCategory.QuestStep currentStep
			= quest.GetQuestStep(currentStepIndex);

		JSONObject questsJsonObject = gameInfo.Quests.GetField(catetoryName);

		if (questsJsonObject == null)
		{
			return;
		}

		JSONObject typeJsonObject = questsJsonObject.GetField(typeName);

		if (typeJsonObject == null)
		{
			return;
		}

		// progress 타입명으로 JSON field를 구한다.
		// 각 타입명 하나에 대응되는 배열을 가짐.
		JSONObject statusField = typeJsonObject.GetField("status");
		JSONObject clientCountsField = typeJsonObject.GetField("client_counts");

		// QuestIndexId is the quest's position in each of the three parallel arrays.
		int indexId = quest.QuestIndexId;

		// client_counts는 원격에서 저장/로드한 정보를 저장하는 곳으로 기능.
		if (statusField.list.Count <= indexId)
		{
			return;
		}

		// When status and client_counts differ in length, the stored arrays do not line up with
		// each other, so nothing is written.
		if (statusField.list.Count != clientCountsField.list.Count)
		{
			return;
		}

		// 카운트를 계산. plusCount만큼 현재 카운트를 증가시킨다.
		int newCount = (int)clientCountsField.list[indexId].ToUlong() + plusCount;

		// 넘친 카운트를 계산한다.
		if(currentStep.TargetCount < newCount)
		{
			newCount = currentStep.TargetCount;
		}

		// Only client_counts changes; the counts array is left untouched.
		clientCountsField.list[indexId].str = newCount.ToString();
	}

	/// <summary>
	/// Passes -1 as a sentinel that the next method turns into the current step's TargetCount, so a
	/// literal count of -1 can never be stored this way.
	/// </summary>
	private void SetQuestStateToCompleted(
		string categoryName, string typeName, QuestCategory.QuestBase quest)
	{
		SetQuestProgressCount(categoryName, typeName, quest, -1);
	}

	/// <summary>
	/// Overwrites one quest's client count with progressCount, or with the step target when given
	/// -1. Unlike the add helper it does not clamp, so callers pass counts below the target.
	/// Callers here reach it only after a step lookup that needs GameInfo.Quests to be loaded.
	/// </summary>
	private void SetQuestProgressCount(
		string categoryName, string typeName, QuestCategory.QuestBase quest,
		int progressCount)
	{
		GameInfo gameInfo
			= GameInfo.GetGameInfo();

		JSONObject questsJsonObject = gameInfo.Quests.GetField(categoryName);

		if (questsJsonObject == null)
		{
			return;
		}

		JSONObject typeJsonObject = questsJsonObject.GetField(typeName);

		if (typeJsonObject == null)
		{
			return;
		}

		// progress 타입명으로 JSON field를 구한다.
		// 각 타입명 하나에 대응되는 배열을 가짐.
		JSONObject statusField = typeJsonObject.GetField("status");
		JSONObject clientCountsField = typeJsonObject.GetField("client_counts");

		int indexId = quest.QuestIndexId;

		// client_counts는 원격에서 저장/로드한 정보를 저장하는 곳으로 기능.
		if (statusField.list.Count <= indexId)
		{
			return;
		}

		if (statusField.list.Count != clientCountsField.list.Count)
		{
			return;
		}

		int currentStepIndex
			= GetCurrentQuestStepIndex(categoryName, typeName, quest);

		if (currentStepIndex == -1)
		{
			return;
		}

		if (quest.GetQuestStepListCount() <= currentStepIndex)
		{
			return;
		}

		QuestCategory.QuestStep currentStep
			= quest.GetQuestStep(currentStepIndex);

		// 인자로 전달된 progressCount가 -1이면
		// 최대 목표치 설정으로 완료 상태로 전환
		if(progressCount == -1)
		{
			clientCountsField.list[indexId].str
				= currentStep.TargetCount.ToString();
		}
		// 전달된 값으로 카운트를 설정한다.
		else
		{
			clientCountsField.list[indexId].str
				= progressCount.ToString();
		}
	}

	/// <summary>
	/// Marks a quest as rewarded by moving its status to the next step and zeroing both counts.
	/// Static, so the quest definition is looked up through the manager returned by
	/// AttackOnQuestManager.
	/// </summary>
	public static void SetQuestStateToRewarded(
		string categoryName, string typeName, int questIndexId)
	{
		GameInfo gameInfo
			= GameInfo.GetGameInfo();

		JSONObject questsJsonObject = gameInfo.Quests.GetField(categoryName);

		if (questsJsonObject == null)
		{
			return;
		}

		JSONObject typeJsonObject = questsJsonObject.GetField(typeName);

		if (typeJsonObject == null)
		{
			return;
		}

		// progress 타입명으로 JSON field를 구한다.
		// 각 타입명 하나에 대응되는 배열을 가짐.
		JSONObject statusField = typeJsonObject.GetField("status");
		JSONObject countsField = typeJsonObject.GetField("counts");
		JSONObject clientCountsField = typeJsonObject.GetField("client_counts");

		int indexId = questIndexId;

		// client_counts는 원격에서 저장/로드한 정보를 저장하는 곳으로 기능.
		if (statusField.list.Count <= indexId)
		{
			return;
		}

		if (statusField.list.Count != clientCountsField.list.Count)
		{
			return;
		}

		QuestManager questManager
			= AttackOnQuestManager.GetQuestManager();

		QuestCategory.QuestBase quest
			= questManager.FindQuest(categoryName, typeName, questIndexId);

		if (quest == null)
		{
			return;
		}

		int currentStepIndex
			= GetCurrentQuestStepIndex(categoryName, typeName, quest);

		if (currentStepIndex == -1)
		{
			return;
		}

		if (quest.GetQuestStepListCount() <= currentStepIndex)
		{
			return;
		}

		// 다음 Step을 할당.
		statusField.list[indexId].str
			= (currentStepIndex + 1).ToString();

		// 보상을 받은 상태이므로 카운트를 초기화한다.
		countsField.list[indexId].str = "0";
		clientCountsField.list[indexId].str = "0";
	}

	/// <summary>
	/// Reads a quest's current step index from the "status" array. Returns -1 when the data,
	/// category, type or position is missing, or when status is not an array.
	/// </summary>
	public static int GetCurrentQuestStepIndex(
		string categoryName, string typeName, QuestCategory.QuestBase quest)
	{
		GameInfo gameInfo
			= GameInfo.GetGameInfo();

		// 진행된 퀘스트가 없음.
		if (gameInfo.Quests == null)
		{
			return -1;
		}

		JSONObject questsJsonObject = gameInfo.Quests.GetField(categoryName);

		if (questsJsonObject == null)
		{
			return -1;
		}

		JSONObject typeJsonObject = questsJsonObject.GetField(typeName);

		if (typeJsonObject == null)
		{
			return -1;
		}

		// progress 타입명으로 JSON field를 구한다.
		// 각 타입명 하나에 대응되는 배열을 가짐.
		JSONObject progressField = typeJsonObject.GetField("status");

		if (!progressField.IsArray)
		{
			return -1;
		}

		if (progressField.list.Count <= quest.QuestIndexId)
		{
			return -1;
		}

		int currentStepIndex
			= (int)progressField.list[quest.QuestIndexId].ToUlong();

		return currentStepIndex;
	}

	/// <summary>
	/// Resolves the current step definition, or null when the index is unavailable or lies past the
	/// quest's last step, as happens after the final step has been rewarded.
	/// </summary>
	public static QuestCategory.QuestStep GetCurrentQuestStep(
		string categoryName, string typeName, QuestCategory.QuestBase quest)
	{
		int currentStepIndex = GetCurrentQuestStepIndex(categoryName,
			typeName,
			quest);

		if (currentStepIndex == -1)
		{
			return null;
		}

		// 클라이언트에서 '최신 퀘스트' 기준으로 다른 퀘스트가 돌아왔을 때,
		// 인덱스 범위 초과에러 처리.
		if (quest.GetQuestStepListCount() <= currentStepIndex)
		{
			return null;
		}

		QuestCategory.QuestStep currentStep
			= quest.GetQuestStep(currentStepIndex);

		return currentStep;
	}

	/// <summary>
	/// True as soon as any loaded category has a quest ready for its reward, checked category by
	/// category in key order.
	/// </summary>
	public static bool HasNewQuest()
	{
		GameInfo gameInfo = GameInfo.GetGameInfo();

		if (gameInfo.Quests == null)
		{
			return false;
		}

		for (int i = 0; i < gameInfo.Quests.keys.Count; ++i)
		{
			string key = gameInfo.Quests.keys[i];

			// 신규 퀘스트가 있으면 true 리턴
			if(HasNewQuest(key))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Looks for a quest in this category whose client count has reached the target of its current
	/// step, meaning a reward can be claimed.
	/// </summary>
	public static bool HasNewQuest(string categoryName)
	{
		QuestManager questManager
			= AttackOnQuestManager.GetQuestManager();

		GameInfo gameInfo = GameInfo.GetGameInfo();

		if (gameInfo.Quests == null)
		{
			return false;
		}

		JSONObject questCategory
			= gameInfo.Quests.GetField(categoryName);

		if (questCategory == null)
		{
			return false;
		}

		if (!questCategory.isContainer)
		{
			return false;
		}

		for(int i = 0; i < questCategory.list.Count; ++i)
		{
			string key = questCategory.keys[i];
			JSONObject value = questCategory.list[i];
			JSONObject statusField = value.GetField("status");
			JSONObject clientCountsField = value.GetField("client_counts");

			if(!statusField.IsArray)
			{
				continue;
			}

			for(int count = 0; count < statusField.list.Count; ++count)
			{
				int indexId = count;
				int currentStepIndex = (int)statusField.list[indexId].ToUlong();
				// client_counts is read at the same position as status, relying on the two arrays
				// having the same length.
				int progressCount = (int)clientCountsField.list[indexId].ToUlong();

				QuestCategory.QuestBase quest
					= questManager.FindQuest(categoryName, key, indexId);

				if (quest == null)
				{
					continue;
				}

				QuestCategory.QuestStep currentStep
					= quest.GetQuestStep(currentStepIndex);

				if(currentStep == null)
				{
					continue;
				}

				// 보상 수령 가능한 퀘스트가 존재하는지 확인
				if(currentStep.TargetCount <= progressCount)
				{
					return true;
				}
			}
		}

		return false;
	}
}
