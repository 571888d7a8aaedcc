/*
 * Keeps an in-memory locked flag for every quest step, keyed by the step's UserExtendId, and
 * reports first-time unlocks to GoogleArchivements. GetArchivementsManager builds the single
 * instance from a prefab and fills the list from GatherQuests, so every id starts locked. Game
 * events arrive through the OnQuest_ methods. Each one looks up the quest type groups for its
 * QUEST_TYPE name, asks every group of the right concrete type which steps the event satisfies,
 * and hands those steps to UnlockQuests. UnlockQuests clears Locked after reporting, so repeated
 * events for one step report it only once per instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArchivementsManager : QuestSchema
{
	/// <summary>
	/// Set only by GetArchivementsManager, and null until its first call.
	/// </summary>
	private static ArchivementsManager ArchivementsManagerInstance = null;

	public class Archivement
	{
		public string ArchivementId;
		public bool Locked;
	}
	/// <summary>
	/// Filled by InitArchivementList and searched linearly by id in FindArchivement.
	/// </summary>
	private List<Archivement> Archivements = new List<Archivement>();

	public static ArchivementsManager GetArchivementsManager()
	{
		// The prefab creation, the root attachment and the list fill all happen only on a call
		// that finds no instance.
		if (ArchivementsManagerInstance == null)
		{
			ManualFactory factory = ManualFactory.GetFactory();

			GameObject newGameObject = factory.CreatePrefab("ArchivementsManager");
			ArchivementsManagerInstance = newGameObject.GetComponent<ArchivementsManager>();

			// 씬에 상관없이 한번만 생성하게한다
			AttackOnRootSingletone.AttachSingletoneObject(newGameObject);

			if (ArchivementsManagerInstance != null)
			{
				// Filling the list here puts every id from GatherQuests in place, locked, before
				// any OnQuest_ call on this instance can reach UnlockQuests.
				ArchivementsManagerInstance.InitArchivementList();
			}
		}

		return ArchivementsManagerInstance;
	}

	/// <summary>
	/// Adds one entry per quest step, in quest order and then step order. Calling it again appends
	/// a second locked copy of every id.
	/// </summary>
	public void InitArchivementList()
	{
		List<QuestCategory.QuestBase> allQuests = GatherQuests();

		foreach (QuestCategory.QuestBase questBase in allQuests)
		{
			int count = questBase.GetQuestStepListCount();
			for (int s = 0; s < count; ++s)
			{
				QuestCategory.QuestStep questStep = questBase.GetQuestStep(s);

				Archivement newArchivement = new Archivement();
				newArchivement.ArchivementId = questStep.UserExtendId;
				newArchivement.Locked = true;

				Archivements.Add(newArchivement);
			}
		}
	}

	/// <summary>
	/// Returns the first entry whose id equals archivementId, or null when no entry matches.
	/// </summary>
	private Archivement FindArchivement(string archivementId)
	{
		Archivement foundArchivement =
			Archivements.Find(delegate(Archivement x)
		                  {
			return x.ArchivementId == archivementId;
		}
		);

		return foundArchivement;
	}

	public void OnQuest_BattleEnd(GameInfo.GameId gameId, GameStage.GAME_END_TYPE battleResult)
	{
		// Only a cleared battle counts as a stage clear, and every other end type is ignored.
		if (battleResult == GameStage.GAME_END_TYPE.battle_end_clear)
		{
			OnQuest_StageClear(gameId);
		}
	}

	public void OnQuest_StageClear(GameInfo.GameId gameId)
	{
		QuestCategory.QUEST_TYPE questType = QuestCategory.QUEST_TYPE.StageClear;

		// Groups are keyed by the enum's name string, here "StageClear".
		List<QuestTypeGroup> questTypeGroupList = FindQuestTypeGroupList(questType.ToString());

		foreach (QuestTypeGroup questTypeGroup in questTypeGroupList)
		{
			// Groups of another concrete type under the same key are skipped. A null step list
			// means nothing matched in that group.
			if ((questTypeGroup is QuestTypeGroup_StageClear) == false)
				continue;

			QuestTypeGroup_StageClear specificQuestTypeGroup = (QuestTypeGroup_StageClear)questTypeGroup;
			List<QuestCategory.QuestStep> matchedQuestSteps = specificQuestTypeGroup.FindAllMatchedQuestSteps(gameId);
			if (matchedQuestSteps == null)
				continue;

			UnlockQuests(matchedQuestSteps);
		}
	}

	// GameInfo.GameId gameId : 강제 단계 지정, GameInfo.CreateCompatibleCharacterGameId() : 대표 지정
	// string monsterCharacterInfoName : CharacterInfo_m0801_toy_monster_SOLDIER.CharacterName와 같이 사용
	public void OnQuest_MonsterKill(GameInfo.GameId gameId, string monsterCharacterInfoName)
	{
		QuestCategory.QUEST_TYPE questType = QuestCategory.QUEST_TYPE.MonsterKill;
		
		List<QuestTypeGroup> questTypeGroupList = FindQuestTypeGroupList(questType.ToString());
		
		foreach (QuestTypeGroup questTypeGroup in questTypeGroupList)
		{
			if ((questTypeGroup is QuestTypeGroup_MonsterKill) == false)
				continue;
			
			QuestTypeGroup_MonsterKill specificQuestTypeGroup = (QuestTypeGroup_MonsterKill)questTypeGroup;
			List<QuestCategory.QuestStep> matchedQuestSteps = specificQuestTypeGroup.FindAllMatchedQuestSteps(gameId, monsterCharacterInfoName);
			if (matchedQuestSteps == null)
				continue;
			
			UnlockQuests(matchedQuestSteps);
		}
	}

	private void UnlockQuests(List<QuestCategory.QuestStep> matchedQuestSteps)
	{
		foreach (QuestCategory.QuestStep questStep in matchedQuestSteps)
		{
			// Each matched step is expected to have an entry from InitArchivementList. When ids
			// are duplicated, only the first entry is found and flipped, so a later event for the
			// same id is not reported again.
			Archivement foundArchivement = FindArchivement(questStep.UserExtendId);

			if (foundArchivement.Locked)
			{
				GoogleArchivements googleArchivements = GoogleArchivements.GetGoogleArchivements();
				googleArchivements.UnlockArchivement(foundArchivement.ArchivementId);

				foundArchivement.Locked = false;
			}
		}
	}
}
