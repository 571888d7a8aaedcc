/*
 * Level design data for battles, kept as nested serializable classes: a battle holds chapters and
 * scenarios, a chapter holds per-difficulty tuning and stages, and a stage holds parts whose spawn
 * lists carry per-difficulty levels, alongside reward, balance and monster-status tables. Most
 * classes have an ExportToServerRule that builds a JSONObject from their own fields and those of
 * their children. Stage numbering across a scenario runs difficulty by difficulty, then chapter by
 * chapter in the scenario's order, and the conversion methods in LevelDesign and BattleData
 * translate between that flat index and a GameId. The first GetStages call on a chapter derives
 * character levels for the spawns in it, turning per-part ability budgets into levels through
 * StateCalculator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Root of the design data; nested types below are reached as LevelDesign.X, and the static
/// IsOpenedStage reads the current design through AttackOnLevels rather than through an instance.
/// </summary>
[Serializable]
public class LevelDesign
{
	/// <summary>
	/// Looked up by BattleId with List.Find, so when two battles share an id only the first is
	/// found.
	/// </summary>
	public List<BattleData> Battles = new List<BattleData>();
	public MonsterStatusInfoData MonsterStatusInfo = new MonsterStatusInfoData();

	/// <summary>
	/// Produces one JSON object keyed by BattleId, each value being that battle's own export with
	/// its chapters, scenarios and stage indices.
	/// </summary>
	public JSONObject ExportToServerRule()
	{
		JSONObject json = new JSONObject();

		foreach (BattleData battle in Battles)
		{
			JSONObject battleJson = battle.ExportToServerRule();
			json.AddField(battle.BattleId, battleJson);
		}

		return json;
	}

	/// <summary>
	/// Unpacks the four GameId fields and delegates to the string-based overload below.
	/// </summary>
	public int GameIdToScenarioStageIndexId(GameInfo.GameId gameId)
	{
		return GameIdToScenarioStageIndexId(gameId.BattleId, gameId.ChapterId, gameId.Difficulty, gameId.StageIndexId);
	}

	/// <summary>
	/// Walks the scenario's chapters in order, adding each chapter's stage count to a running
	/// total; the first chapter whose total passes the index holds the stage. With chapters of 3
	/// and 4 stages and index 5, the first gives total 3, the second total 7, so the stage is 5 - 3
	/// = 2 of the second chapter. Returns null when the index is at or past the sum of all stages.
	/// </summary>
	public GameInfo.GameId DifficultyLevelStageIndexIdToGameId(BattleData battleData, ScenarioData scenario, GAME_DIFFICULTY_TYPE difficultyType, int stageIndexInDifficultyLevel)
	{
		int accumulatedStageCount = 0;
		int previousStageCount = 0;

		for (int i = 0; i < scenario.ChapterList.Count; i++)
		{
			string chapterId = scenario.ChapterList[i];
			// Chapter ids in the scenario are matched against the battle's Chapters; an id with no
			// match is logged and contributes no stages to the count.
			ChapterData chapter = battleData.Chapters.Find(delegate (ChapterData x) { return (x.ChapterId == chapterId); });
			if (null == chapter)
			{
				Debug.Log("wrong chapter id: " + chapterId);
				continue;
			}

			// GetStages fills spawn levels on its first call for a chapter, so this lookup can
			// trigger that computation.
			List<StageData> stages = chapter.GetStages();
			accumulatedStageCount += stages.Count;

			if (stageIndexInDifficultyLevel < accumulatedStageCount)
			{
				int stageIndexInChapter = stageIndexInDifficultyLevel - previousStageCount;
				int stageIndexId = stageIndexInChapter % stages.Count;

				return new GameInfo.GameId()
				{
					BattleId = battleData.BattleId,
					ChapterId = chapter.ChapterId,
					Difficulty = difficultyType,
					StageIndexId = stageIndexId
				};
			}

			// Remembers the total before the next chapter so the subtraction above gives a
			// position inside that chapter.
			previousStageCount = accumulatedStageCount;
		}

		return null;
	}

	/// <summary>
	/// Splits a scenario-wide index into a difficulty and an index within that difficulty. Every
	/// difficulty block has the same size, the scenario's stage count, and blocks are tried in enum
	/// order. With 12 stages per difficulty and index 27, the totals are 12, 24, 36, so difficulty
	/// index 2 (VeryHard) is chosen with 27 - 24 = 3 inside it. Returns null past the last block.
	/// </summary>
	public GameInfo.GameId ScenarioStageIndexIdToGameId(BattleData battleData, ScenarioData scenario, int stageIndexInScenario)
	{
		int accumulatedStageCount = 0;
		int previousStageCount = 0;
		// The block count comes from the enum itself, not from the chapters' ChapterLevels, so
		// every enum value reserves a block.
		int difficultyCount = Enum.GetValues(typeof(GAME_DIFFICULTY_TYPE)).Length;

		for (int difficultyIndex = 0; difficultyIndex < difficultyCount; difficultyIndex++)
		{
			accumulatedStageCount += battleData.ComputeTotalStageCountInDifficultyLevel(scenario);

			if (stageIndexInScenario < accumulatedStageCount)
			{
				int stageIndexInDifficultyLevel = stageIndexInScenario - previousStageCount;
				// The cast relies on the enum values running 0, 1, 2, ... in declaration order.
				return DifficultyLevelStageIndexIdToGameId(battleData, scenario, (GAME_DIFFICULTY_TYPE)difficultyIndex, stageIndexInDifficultyLevel);
			}

			previousStageCount = accumulatedStageCount;
		}

		return null;
	}

	/// <summary>
	/// Resolves both the battle and the scenario through AttackOnLevels by scenario id before
	/// converting.
	/// </summary>
	public GameInfo.GameId ScenarioStageIndexIdToGameId(string scenarioId, int scenarioStageIndexId)
	{
		BattleData battleData = AttackOnLevels.FindBattleDataByScenarioId(scenarioId);
		ScenarioData scenario = AttackOnLevels.FindScenarioData(scenarioId);

		return ScenarioStageIndexIdToGameId(battleData, scenario, scenarioStageIndexId);
	}

	/// <summary>
	/// Precondition: battleId must name a battle in Battles, since a missing one leaves battleData
	/// null before the call below.
	/// </summary>
	public int GameIdToScenarioStageIndexId(string battleId, string chapterId, GAME_DIFFICULTY_TYPE difficulty, int stageIndexId)
	{
		BattleData battleData = Battles.Find(delegate (BattleData x) { return (x.BattleId == battleId); });

		return battleData.GameIdToScenarioStageIndexId(chapterId, difficulty, stageIndexId);
	}

	/// <summary>
	/// A stage is open when it exists and its scenario-wide index is no more than one past the
	/// user's cleared index for that battle and chapter. With a cleared index of 4, indices 0 to 5
	/// are open and 6 is not.
	/// </summary>
	public static bool IsOpenedStage(GameInfo.GameId gameId)
	{
		LevelDesign levelDesign = AttackOnLevels.GetLevelDesign();

		// Unknown stages are reported closed before any index conversion runs.
		if (null == AttackOnLevels.FindStageData(gameId))
			return false;

		int scenarioStageIndexId = levelDesign.GameIdToScenarioStageIndexId(gameId);
		UserData myUserData = GameInfo.GetMyUserData();
		int clearedIndex = myUserData.DbUserInfo.GetClearedIndexByBattleChapterId(gameId.BattleId, gameId.ChapterId);

		if (scenarioStageIndexId <= clearedIndex + 1)
			return true;

		return false;
	}

	public enum PLAYER_TYPE
	{
		USER,
		COMPUTER,
	};

	/// <summary>
	/// Player counts for one side; Duplicate is a full copy because both fields are ints.
	/// </summary>
	[Serializable]
	public class BattleTeam
	{
		public int UserCount;
		public int ComputerCount;

		public BattleTeam Duplicate()
		{
			BattleTeam clone = (BattleTeam)MemberwiseClone();

			return clone;
		}

		public JSONObject ExportToServerRule()
		{
			JSONObject json = new JSONObject();

			json.AddField("UserCount", UserCount);
			json.AddField("ComputerCount", ComputerCount);

			return json;
		}
	}

	/// <summary>
	/// Pd and Md default to 0 and the three factors to 1; InitValues restores exactly these
	/// field-initializer values.
	/// </summary>
	[Serializable]
	public class BattleBalanceStatus
	{
		public float Pd = 0.0f;					// add player pd
		public float Md = 0.0f;					// add player md
		public float HpHealRefactor = 1.0f;			// player hp heal
		public float HpRatioStateFactor = 1.0f;		// hp ratio state
		public float ApCooltimeFactor = 1.0f;		// ap cool time cut

		public BattleBalanceStatus Duplicate()
		{
			BattleBalanceStatus clone;

			clone = (BattleBalanceStatus)MemberwiseClone();

			return clone;
		}

		public void InitValues()
		{
			HpHealRefactor = 1.0f;
			HpRatioStateFactor = 1.0f;
			ApCooltimeFactor = 1.0f;
			Pd = 0.0f;
			Md = 0.0f;
		}
	}

    /// <summary>
    /// StarLevelRange is read as an inclusive range, x as lower bound and y as upper, by
    /// FindBattleBalanceStatus.
    /// </summary>
    [Serializable]
	public class StarRangeBattleBalanceStatus
	{
		public Vector2 	StarLevelRange = Vector2.zero;
		public BattleBalanceStatus BattleBalanceStatus = new BattleBalanceStatus();

		public StarRangeBattleBalanceStatus Duplicate()
		{
			StarRangeBattleBalanceStatus clone;

			clone = (StarRangeBattleBalanceStatus)MemberwiseClone();
			// MemberwiseClone would share the nested status object, so it is copied separately to
			// keep edits on the clone apart from the original.
			clone.BattleBalanceStatus = BattleBalanceStatus.Duplicate();

			return clone;
		}
	}

	[Serializable]
	public class BattleBalanceStatusInfo
	{
		public List<StarRangeBattleBalanceStatus> BalanceStatusList = new List<StarRangeBattleBalanceStatus>();

		/// <summary>
		/// Rebuilds the list with copied entries so the clone and the original share no
		/// StarRangeBattleBalanceStatus.
		/// </summary>
		public BattleBalanceStatusInfo Duplicate()
		{
			BattleBalanceStatusInfo clone;

			clone = (BattleBalanceStatusInfo)MemberwiseClone();

			clone.BalanceStatusList = new List<StarRangeBattleBalanceStatus>();

			foreach (StarRangeBattleBalanceStatus balanceStatus in BalanceStatusList)
			{
				clone.BalanceStatusList.Add(balanceStatus.Duplicate());
			}

			return clone;
		}

		/// <summary>
		/// Returns the first entry whose inclusive range holds starLevel, or null when none does.
		/// With ranges (1,3) and (3,5), star level 3 yields the first entry.
		/// </summary>
		public StarRangeBattleBalanceStatus FindBattleBalanceStatus(int starLevel)
		{
			return BalanceStatusList.Find(delegate (StarRangeBattleBalanceStatus x)
			{
				return (x.StarLevelRange.x <= starLevel &&
						x.StarLevelRange.y >= starLevel);
			});
		}
	}

	/// <summary>
	/// One spawn's values for a single difficulty; a SpawnData keeps one per chapter level, in the
	/// chapter's ChapterLevels order.
	/// </summary>
	[Serializable]
	public class SpawnLevelData
	{
		public LevelDesign.GAME_DIFFICULTY_TYPE	Difficulty;

		public int						StarLevel;
		public int						CharacterLevel;
		public float					HpRefactor = 1.0f;
		public float					PwRefactor = 1.0f;

		/// <summary>
		/// CharacterLevel is not written; the difficulty is written as its enum name.
		/// </summary>
		public JSONObject ExportToServerRule()
		{
			JSONObject		json = new JSONObject();

			json.AddField("Difficulty", this.Difficulty.ToString());
			json.AddField("StarLevel", this.StarLevel);
			json.AddField("HpRefactor", this.HpRefactor);
			json.AddField("PwRefactor", this.PwRefactor);

			return json;
		}

		public SpawnLevelData Duplicate()
		{
			SpawnLevelData clone;

			clone = (SpawnLevelData)MemberwiseClone();

			return clone;
		}
	}

	/// <summary>
	/// One authored spawn entry; its SpawnLevels are indexed by position in the owning chapter's
	/// ChapterLevels list.
	/// </summary>
	[Serializable]
	public class SpawnData
	{
		public SpawnPoint.SPWN_STATE_TYPE 	SpawnStateType;
		public string						CharacterName;
		public CharacterInfo			 	PrefabCharacterInfo;

		public float						SpawnPosition;
		public int							SpawnRepeatCount = 1;

		public List<SpawnLevelData>			SpawnLevels = new List<SpawnLevelData>();
		public bool							IsStandingSpawn;
		public int							StageIconIndex;
		public bool							IsBoss;
		public int							SpawnLine = -1;
		public string						AiPrefab = string.Empty;

		/// <summary>
		/// Returns 0 when the index is past the authored levels, and FillSpawnLevels treats 0 as
		/// "use the chapter level's MonsterStarLevel".
		/// </summary>
		public int GetStarLevel(int chapterLevelIndex)
		{
			if (chapterLevelIndex < SpawnLevels.Count)
			{
				return SpawnLevels[chapterLevelIndex].StarLevel;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Returns 0 when no level is authored at this index; FillSpawnList later overwrites the
		/// copied value with a computed level.
		/// </summary>
		public int GetCharacterLevel(int chapterLevelIndex)
		{
			if (chapterLevelIndex < SpawnLevels.Count)
			{
				return SpawnLevels[chapterLevelIndex].CharacterLevel;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Both outputs start at 1 so a missing level entry leaves the stats unscaled.
		/// </summary>
		public void GetHpPwRefactor(int chapterLevelIndex, out float hpRefactor, out float pwRefactor)
		{
			hpRefactor = 1.0f;
			pwRefactor = 1.0f;

			if (chapterLevelIndex < SpawnLevels.Count)
			{
				hpRefactor = SpawnLevels[chapterLevelIndex].HpRefactor;
				pwRefactor = SpawnLevels[chapterLevelIndex].PwRefactor;
			}
		}

		/// <summary>
		/// PrefabCharacterInfo is not exported; the spawn is identified by CharacterName.
		/// </summary>
		public JSONObject ExportToServerRule()
		{
			JSONObject		json = new JSONObject();

			json.AddField("SpawnStateType", SpawnStateType.ToString());
			json.AddField("CharacterName", CharacterName);
			json.AddField("SpawnRepeatCount", SpawnRepeatCount);
			json.AddField("SpawnLine", SpawnLine);
			json.AddField("SpawnPosition", SpawnPosition);
			json.AddField("IsStandingSpawn", IsStandingSpawn);
			json.AddField("StageIconIndex", StageIconIndex);
			json.AddField("IsBoss", IsBoss);
			json.AddField("AiPrefab", AiPrefab);

			JSONObject	levelDatalist = new JSONObject(JSONObject.Type.ARRAY);
			// The array is attached before it is filled; the entries still appear because json
			// holds the same JSONObject instance.
			json.AddField("SpawnLevels", levelDatalist);

			foreach (SpawnLevelData spawnLevel in SpawnLevels)
			{
				levelDatalist.Add(spawnLevel.ExportToServerRule());
			}

			return json;
		}

		/// <summary>
		/// SpawnLevels entries are copied one by one, while PrefabCharacterInfo, a reference copied
		/// by MemberwiseClone, is shared with the original.
		/// </summary>
		public SpawnData Duplicate()
		{
			SpawnData clone;

			clone = (SpawnData)MemberwiseClone();

			clone.SpawnLevels = new List<SpawnLevelData>();

			foreach (SpawnLevelData spawnLevel in SpawnLevels)
			{
				clone.SpawnLevels.Add(spawnLevel.Duplicate());
			}

			return clone;
		}

		/// <summary>
		/// Same fields with an empty level list; FillSpawnLevels uses this to build SpawnedList
		/// entries and then adds one freshly computed level per chapter level.
		/// </summary>
		public SpawnData DuplicateExceptSpawnLevels()
		{
			SpawnData clone;

			clone = (SpawnData)MemberwiseClone();

			clone.SpawnLevels = new List<SpawnLevelData>();

			return clone;
		}

		/// <summary>
		/// Resolves the prefab component by CharacterName through the character factory;
		/// FillSpawnList feeds the copied PrefabCharacterInfo to StateCalculator, so the level math
		/// uses whatever this set.
		/// </summary>
		public void		ExtendClientRedundantFields()
		{
			CharacterFactory		characterFactory = CharacterFactory.GetFactory();
			this.PrefabCharacterInfo = characterFactory.FindPrefabComponent<CharacterInfo>(CharacterName);
		}
	}

	/// <summary>
	/// SpawnList holds the authored spawns; SpawnedList holds derived copies at the same indices
	/// whose levels are computed per difficulty.
	/// </summary>
	[Serializable]
	public class StagePartData
	{
		public List<SpawnData> SpawnList = new List<SpawnData>();
		/// <summary>
		/// Each FillSpawnLevels call appends SpawnList.Count entries here; ChapterData.GetStages
		/// runs that fill once per chapter through its flag.
		/// </summary>
		public List<SpawnData> SpawnedList = new List<SpawnData>();

		/// <summary>
		/// Only the authored SpawnList is exported, not the derived SpawnedList.
		/// </summary>
		public JSONObject ExportToServerRule()
		{
			JSONObject		json = new JSONObject();
			JSONObject		spawnListJson = new JSONObject(JSONObject.Type.ARRAY);

			json.AddField("SpawnList", spawnListJson);

			foreach (SpawnData spawnData in SpawnList)
			{
				JSONObject	spawnJson = spawnData.ExportToServerRule();
				spawnListJson.list.Add(spawnJson);
			}

			return json;
		}

		/// <summary>
		/// Assigns CharacterLevel, HpRefactor and PwRefactor in SpawnedList for one difficulty.
		/// SpawnedList must already hold one entry per SpawnList entry, at the same index, each
		/// with a SpawnLevels entry for chapterLevelData.Difficulty. FillSpawnLevels sets this
		/// up.
		/// </summary>
		public void FillSpawnList(float stagePartAbility, ChapterLevelData chapterLevelData, MonsterStatusData monsterStatusData, int stageIndexId, bool isBoss, bool isBossStage)
		{
			float	totalBaseAbility = 0.0f;
			// Copied so the scaling by the status factor below does not change the argument.
			float	partAbility = stagePartAbility;
			// SpawnLevels follow the chapter's level list, so the index is where this difficulty
			// stands in it.
			int		levelIndex = SpawnedList[0].SpawnLevels.FindIndex(x => x.Difficulty == chapterLevelData.Difficulty);

			// sum base ability of all matching monsters
			for (int i = 0; i < SpawnList.Count; i++)
			{
				// Both lists are read at the same index, which is why SpawnedList must line up
				// with SpawnList.
				SpawnData	spawnData = SpawnList[i];
				SpawnData	spawnedData = SpawnedList[i];
				int			starLevel = spawnedData.GetStarLevel(levelIndex);

				// Each call handles only bosses or only normal monsters; FillSpawnLevels calls it
				// once for each group.
				if (spawnData.IsBoss != isBoss)
					continue;

				float	baseAbility = StateCalculator.ComputeCharacterBaseAbility(spawnedData.PrefabCharacterInfo, starLevel);
				// The repeat count weights the sum, so a spawn repeated 3 times counts three times
				// in the total.
				totalBaseAbility += baseAbility * spawnedData.SpawnRepeatCount;
			}

			if (null != monsterStatusData)
			{
				// The budget is scaled by MonsterCount × AbilityPerMonster; with no status entry
				// the budget stays as given.
				partAbility *= monsterStatusData.ComputeAbilityFactor();
			}

			// distribute part ability to each monster
			for (int i = 0; i < SpawnList.Count; i++)
			{
				SpawnData	spawnData = SpawnList[i];
				SpawnData	spawnedData = SpawnedList[i];
				int			starLevel = spawnedData.GetStarLevel(levelIndex);

				if (spawnData.IsBoss != isBoss)
					continue;

				float	baseAbility = StateCalculator.ComputeCharacterBaseAbility(spawnedData.PrefabCharacterInfo, starLevel);
				// Each spawn gets its share of the budget by base ability, per single copy. With
				// base abilities 10 and 30, repeats 1 and 2, the total is 10 + 60 = 70; a budget
				// of 140 gives 20 to the first and 60 to each copy of the second, and 20 + 2 × 60
				// = 140.
				float	monsterAbility = baseAbility / totalBaseAbility * partAbility;
				// The HP factor depends only on stage and boss flags, so it is the same for every
				// spawn in this loop.
				float	hpFactor = chapterLevelData.ComputeMonsterHpFactor(stageIndexId, isBoss, isBossStage);
				float	powerFactor = 1.0f;

				// StageStatus fields default to 0, so an unconfigured HP factor comes out as 0 and
				// is replaced by 1 here.
				if (0.0f == hpFactor)
					hpFactor = 1.0f;

				if (null != monsterStatusData)
					powerFactor = monsterStatusData.PowerFactor;

				float	diffLevel = StateCalculator.ComputeCharacterDiffLevel(monsterAbility, spawnedData.PrefabCharacterInfo, starLevel);
				// The level is the difference level plus one, clamped to at least 1 and rounded
				// half up by adding 0.5 before truncating. A difference of 3.6 gives 4.6, then
				// 5.1, then level 5; a difference of -2 gives -1, clamped to 1, then level 1.
				float	characterLevel = diffLevel + 1.0f;

				SpawnLevelData	levelData = spawnedData.SpawnLevels[levelIndex];
				levelData.CharacterLevel = (int)(Mathf.Max(characterLevel, 1.0f) + 0.5f);
				levelData.HpRefactor = hpFactor;
				levelData.PwRefactor = powerFactor;
			}
		}

		/// <summary>
		/// Builds SpawnedList from SpawnList with one level entry per chapter level, then for each
		/// chapter level computes this part's ability budget and fills levels for normal monsters
		/// and bosses separately. Counts are weighted by SpawnRepeatCount and pick the monster
		/// status entry.
		/// </summary>
		public void FillSpawnLevels(MonsterStatusInfoData monsterStatusInfoData, ChapterData chapterData, int stageIndexId, int partIndexId, bool isBossStage)
		{
			int		bossCount = 0;
			int		normalCount = 0;

			foreach (SpawnData spawnData in SpawnList)
			{
				SpawnData	spawnedData = spawnData.DuplicateExceptSpawnLevels();
				SpawnedList.Add(spawnedData);

				if (spawnedData.IsBoss)
					bossCount += spawnedData.SpawnRepeatCount;
				else
					normalCount += spawnedData.SpawnRepeatCount;

				for (int levelIndex = 0; levelIndex < chapterData.ChapterLevels.Count; levelIndex++)
				{
					SpawnLevelData	levelData = new SpawnLevelData();
					levelData.Difficulty = chapterData.ChapterLevels[levelIndex].Difficulty;

					// The authored level at the same index supplies the star level; a missing or
					// zero value falls back to the chapter level's MonsterStarLevel.
					int		starLevel = spawnData.GetStarLevel(levelIndex);
					if (0 == starLevel)
						levelData.StarLevel = chapterData.ChapterLevels[levelIndex].MonsterStarLevel;
					else
						levelData.StarLevel = starLevel;

					levelData.CharacterLevel = spawnData.GetCharacterLevel(levelIndex);
					spawnedData.SpawnLevels.Add(levelData);
				}
			}

			for (int levelIndex = 0; levelIndex < chapterData.ChapterLevels.Count; levelIndex++)
			{
				ChapterLevelData	chapterLevel = chapterData.ChapterLevels[levelIndex];
				// Part index and stage index select the budget from the chapter's per-difficulty
				// tuning; a difficulty absent from the chapter yields 0.
				float				partAbility = chapterData.ComputePartMonsterAbility(chapterLevel.Difficulty, stageIndexId, partIndexId);
				// Any boss spawn marks the whole part as a boss part, which also switches normal
				// monsters to the in-boss-part status table.
				bool				isBossPart = 0 < bossCount;

				if (isBossStage && isBossPart)
					partAbility *= 1.0f + chapterLevel.BossStatusPlusRatio.MonsterAbility;

				if (0 < normalCount)
				{
					MonsterStatusData	normalStatus = monsterStatusInfoData.FindStatusData(false, isBossPart, normalCount);
					// Normal monsters and bosses each receive the full partAbility; the budget is
					// not split between the two groups.
					FillSpawnList(partAbility, chapterLevel, normalStatus, stageIndexId, false, isBossStage);
				}

				if (0 < bossCount)
				{
					MonsterStatusData	bossStatus = monsterStatusInfoData.FindStatusData(true, isBossPart, bossCount);
					FillSpawnList(partAbility, chapterLevel, bossStatus, stageIndexId, true, isBossStage);
				}
			}
		}
	}

	/// <summary>
	/// One drop slot whose OneOfItems are alternatives for the same slot.
	/// </summary>
	[Serializable]
	public class DropItemSlot
	{
		public List<STAGE_REWARD_TYPE>	OneOfItems = new List<STAGE_REWARD_TYPE>();

		public JSONObject ExportToServerRule()
		{
			JSONObject		json = new JSONObject();

			string	dropClassType = string.Empty;
			string	dropItemType = string.Empty;

			// Every item's type data is compared with the first item's; mismatches are only
			// logged, and the exported class and type come from the last item that resolves. If
			// the first item does not resolve, every item is skipped and both values stay empty.
			foreach (STAGE_REWARD_TYPE item in OneOfItems)
			{
				rule_levels_reward_types.StageRewardItemTypeData	type = rule_levels_reward_types.RewardTypeToStageRewardItemTypeData(item);
				rule_levels_reward_types.StageRewardItemTypeData	firstType = rule_levels_reward_types.RewardTypeToStageRewardItemTypeData(OneOfItems[0]);

				if (null == type)
				{
					Debug.Log("not exist type:" + item);
					continue;
				}

				if (null == firstType)
				{
					Debug.Log("not exist type:" + OneOfItems[0]);
					continue;
				}

				if (type.ItemClass != firstType.ItemClass)
					Debug.Log("all drop items class must be equal:" + item);

				if (type.DropItemType != firstType.DropItemType)
					Debug.Log("all drop item types must be equal:" + item);

				dropClassType = type.ItemClass;
				dropItemType = type.DropItemType.ToString();
			}

			json.AddField("DropClassType", dropClassType);
			json.AddField("DropItemType", dropItemType);

			JSONObject		dropItemArray = new JSONObject(JSONObject.Type.ARRAY);
			json.AddField("OneOfItems", dropItemArray);

			foreach (STAGE_REWARD_TYPE item in OneOfItems)
			{
				dropItemArray.list.Add(JSONObject.StringObject(item.ToString()));
			}

			return json;
		}

		/// <summary>
		/// Items are enum values, so copying the list gives a fully independent clone.
		/// </summary>
		public DropItemSlot Duplicate()
		{
			DropItemSlot clone = (DropItemSlot)MemberwiseClone();
			clone.OneOfItems = new List<LevelDesign.STAGE_REWARD_TYPE>(OneOfItems);

			return clone;
		}
	}

	/// <summary>
	/// An item with inclusive-looking star and count ranges exported as range objects; all fields
	/// are value types, so Duplicate is a full copy.
	/// </summary>
	[Serializable]
	public class RewardItem
	{
		// 전체 슬롯이 채워 졌을 경우, 같은 그룹에 있는 슬롯게 최종 확률의 비율
		public float RelativeProbability = 0.0f;
		public Vector2 ItemStarRange;
		public Vector2 ItemCountRange;
		public STAGE_REWARD_TYPE Item;

		public JSONObject ExportToServerRule()
		{
			JSONObject		json = new JSONObject();

			json.AddField("RelativeProbability", RelativeProbability);
			json.AddField("ItemStarRange", Vector2JSONObject.ToRangeJSONObject(ItemStarRange));
			json.AddField("ItemCountRange", Vector2JSONObject.ToRangeJSONObject(ItemCountRange));
			// The enum name is written, so renaming a STAGE_REWARD_TYPE member changes the
			// exported string.
			json.AddField("Item", this.Item.ToString());

			return json;
		}

		public RewardItem Duplicate()
		{
			RewardItem clone = (RewardItem)MemberwiseClone();

			return clone;
		}
	}

	[Serializable]
	public class RewardItemSlot
	{
		// 전체 슬롯의 채움 확률
		public float Probability;
		public List<RewardItem>	OneOfItems = new List<RewardItem>();

		/// <summary>
		/// Writes the items and, in a parallel array with the same order, each item's
		/// RelativeProbability divided by the slot's sum. Relative values 1 and 3 give 0.25 and
		/// 0.75; when all are zero every entry is 0 instead of dividing by zero.
		/// </summary>
		public JSONObject ExportToServerRule()
		{
			JSONObject		json = new JSONObject();

			json.AddField("Probability", Probability);

			JSONObject		rewardItemArray = new JSONObject(JSONObject.Type.ARRAY);
			json.AddField("OneOfItems", rewardItemArray);	// item
			foreach (RewardItem item in OneOfItems)
			{
				rewardItemArray.list.Add(item.ExportToServerRule());
			}
			
			JSONObject		generateProbArray = new JSONObject(JSONObject.Type.ARRAY);
			json.AddField("OneOfItemsProbabilities", generateProbArray);	// item generation probability

			// compute sum of all item's RelativeProbability
			float	generateProbSum = 0.0f;

			foreach (RewardItem item in OneOfItems)
			{
				generateProbSum += item.RelativeProbability;
			}

			// generate probability of each items
			foreach (RewardItem item in OneOfItems)
			{
				float	probability = 0.0f;
				if (0.0f != generateProbSum)
				{
					probability = item.RelativeProbability / generateProbSum;
				}

				generateProbArray.list.Add(new JSONObject(probability));
			}

			return json;
		}

		/// <summary>
		/// Copies each RewardItem so the clone's list shares no items with the original.
		/// </summary>
		public RewardItemSlot Duplicate()
		{
			RewardItemSlot clone = (RewardItemSlot)MemberwiseClone();
			clone.OneOfItems = new List<RewardItem>();

			foreach (RewardItem item in OneOfItems)
			{
				clone.OneOfItems.Add(item.Duplicate());
			}

			return clone;
		}
	}

	/// <summary>
	/// Rewards for one player position: a battle point value and a list of reward slots, each
	/// rolled by the consumer of the exported JSON.
	/// </summary>
	[Serializable]
	public class PlayerReward
	{
		public int	BattlePoint;
		public List<RewardItemSlot> RewardItemSlots = new List<RewardItemSlot>();

		public JSONObject ExportToServerRule()
		{
			JSONObject				json = new JSONObject();
			JSONObject				rewardItemSlots = new JSONObject(JSONObject.Type.ARRAY);

			json.AddField("BattlePoint", this.BattlePoint);
			json.AddField("RewardItemSlots", rewardItemSlots);

			foreach (RewardItemSlot slot in RewardItemSlots)
			{
				rewardItemSlots.list.Add(slot.ExportToServerRule());
			}

			return json;
		}

		public PlayerReward Duplicate()
		{
			PlayerReward	clone = (PlayerReward)MemberwiseClone();

			clone.RewardItemSlots = new List<RewardItemSlot>();

			foreach (RewardItemSlot slot in RewardItemSlots)
			{
				clone.RewardItemSlots.Add(slot.Duplicate());
			}

			return clone;
		}
	}

	// Config Commands
	public enum STAGE_REWARD_TYPE
	{
		gold,
		honor,
		reserved0,			// 연속전투 시 총합 kill 수... 필요없어짐
		soulstone,			// 영혼석
		ticket_meat,
		ticket_key,
		ticket_vs,			// 이벤트 입장권
		character_knight,	// 나이트 영웅
		character_striker,	// 타격가 영웅
		character_archer,	// 궁수 영웅
		character_gunner,	// 거너 영웅
		character_magician,	// 마법사 영웅
		weapon_knight,		// 나이트 활성 속성석
		weapon_striker,		// 타격가 활성 속성석
		weapon_archer,		// 궁수 활성 속성석
		weapon_gunner,		// 거너 활성 속성석
		weapon_magician,	// 마법사 활성 속성석
	};

	/// <summary>
	/// One stage; its position in the chapter's Stages list is the stage index used by all
	/// chapter-level formulas.
	/// </summary>
	[Serializable]
	public class StageData
	{
		public string StageId = string.Empty;
		/// <summary>
		/// Not exported; ExportToServerRule writes the position passed in instead.
		/// </summary>
		public int IndexId;
		public bool IsBossStage = false;
		public int TicketCost = 1;
		public string MapName = string.Empty;
		public float PlusMonsterAbility = 0.0f;
		public Vector2 FakedUserGpRange = Vector2.zero;

		public MultiLanguage.TargetMultiText MapTitle = new MultiLanguage.TargetMultiText();

		public List<Vector2>		LevelsDropItemStarRange = new List<Vector2>();
		public List<DropItemSlot>	DropItemSlots = new List<DropItemSlot>();

		public List<PlayerReward>	WonTeamPlayersRewards = new List<PlayerReward>();
		public List<PlayerReward>	LostTeamPlayersRewards = new List<PlayerReward>();

		/// <summary>
		/// Part order gives the partIndexId used to scale each part's ability budget.
		/// </summary>
		public List<StagePartData> StageParts = new List<StagePartData>();

		public JSONObject ExportToServerRule(int indexId)
		{
			JSONObject ret = new JSONObject();

			ret.AddField("StageId", StageId.ToString());
			ret.AddField("IndexId", indexId);
			ret.AddField("IsBossStage", IsBossStage);
			ret.AddField("TicketCost", TicketCost);
			ret.AddField("MapName", MapName);
			ret.AddField("PlusMonsterAbility", PlusMonsterAbility);
			// A zero range is treated as unset and the field is left out of the JSON.
			if (FakedUserGpRange != Vector2.zero)
				ret.AddField("FakedUserGpRange", Vector2JSONObject.ToRangeJSONObject(FakedUserGpRange));

			JSONObject levelsDropItemStarRange = new JSONObject(JSONObject.Type.ARRAY);
			ret.AddField("LevelsDropItemStarRange", levelsDropItemStarRange);
			foreach (Vector2 starRange in LevelsDropItemStarRange)
				levelsDropItemStarRange.Add(Vector2JSONObject.ToRangeJSONObject(starRange));

			JSONObject	dropItems = new JSONObject(JSONObject.Type.ARRAY);
			ret.AddField("DropItems", dropItems);
			foreach (DropItemSlot dropItem in DropItemSlots)
			{
				dropItems.list.Add(dropItem.ExportToServerRule());
			}

			JSONObject				wonTeamPlayersRewards = new JSONObject(JSONObject.Type.ARRAY);
			ret.AddField("WonTeamPlayersRewards", wonTeamPlayersRewards);
			foreach (PlayerReward reward in WonTeamPlayersRewards)
			{
				wonTeamPlayersRewards.list.Add(reward.ExportToServerRule());
			}
			
			JSONObject				lostTeamPlayersRewards = new JSONObject(JSONObject.Type.ARRAY);
			ret.AddField("LostTeamPlayersRewards", lostTeamPlayersRewards);
			foreach (PlayerReward reward in LostTeamPlayersRewards)
			{
				lostTeamPlayersRewards.list.Add(reward.ExportToServerRule());
			}

			JSONObject	stagePartsJson = new JSONObject(JSONObject.Type.ARRAY);
			ret.AddField("StageParts", stagePartsJson);
			foreach (StagePartData stagePart in StageParts)
			{
				JSONObject	partJson = stagePart.ExportToServerRule();
				stagePartsJson.list.Add(partJson);
			}

			return ret;
		}
	}

	/// <summary>
	/// Used three ways by ChapterLevelData: as base values, as per-stage increments, and as
	/// boss-stage ratios. All fields default to 0.
	/// </summary>
	[Serializable]
	public class StageStatus
	{
		public float MonsterAbility = 0.0f;
		public float MonsterGold = 0.0f;
		public float DropGold = 0.0f;
		public float MonsterExp = 0.0f;
		public float UserExp = 0.0f;
		public float NormalMonsterHpFactor = 0.0f;
		public float BossMonsterHpFactor = 0.0f;

		public JSONObject ExportToServerRule()
		{
			JSONObject	ret = new JSONObject();

			// MonsterAbility is written under the key "MonsterState".
			ret.AddField("MonsterState", this.MonsterAbility);

			ret.AddField("MonsterGold", this.MonsterGold);
			ret.AddField("DropGold", this.DropGold);

			ret.AddField("MonsterExp", this.MonsterExp);
			ret.AddField("UserExp", this.UserExp);

			ret.AddField("NormalMonsterHpFactor", this.NormalMonsterHpFactor);
			ret.AddField("BossMonsterHpFactor", this.BossMonsterHpFactor);

			return ret;
		}

		public StageStatus Duplicate()
		{
			StageStatus clone = (StageStatus)MemberwiseClone();

			return clone;
		}
	}

	// ProbabilityLevelData
	[Serializable]
	public class ChapterLevelData
	{
		public GAME_DIFFICULTY_TYPE Difficulty = GAME_DIFFICULTY_TYPE.Normal;
		public int LevelTicketCost = 0;
		public int MonsterStarLevel = 0;

		public StageStatus BaseStatus = new StageStatus();
		public StageStatus IncStatus = new StageStatus();
		public StageStatus BossStatusPlusRatio = new StageStatus();

		public float PlusMonsterGoldRandomRatio = 0.0f;
		public float PlusDropGoldRandomRatio = 0.0f;
		public float PlusMonsterExpRandomRatio = 0.0f;
		public float PlusUserExpRandomRatio = 0.0f;
		public float PlusPartMonsterStateRatio = 0.0f;
		public float PlusDropItemProbabilityRatio = 0.0f;

		/// <summary>
		/// The stage's extra ability is added before the boss ratio applies. If ComputeStageAbility
		/// returned 100, with extra 20 and boss ratio 0.5 on a boss stage, the result is (100 + 20)
		/// × 1.5 = 180.
		/// </summary>
		public float ComputeStageMonsterBaseAbility(int stageIndexId, bool isBossStage, float plusStageMonsterAbility)
		{
			float isBossStageToInt = 0.0f;
			if (isBossStage) isBossStageToInt = 1.0f;

			float baseStatus =
				(StateCalculator.ComputeStageAbility(BaseStatus.MonsterAbility, IncStatus.MonsterAbility, stageIndexId) +
				plusStageMonsterAbility) *
				(1f + BossStatusPlusRatio.MonsterAbility * isBossStageToInt);

			return baseStatus;
		}

		/// <summary>
		/// Each later part is stronger by PlusPartMonsterStateRatio per index; with ratio 0.1, part
		/// 2 gets 1.2 times the stage ability and part 0 gets it unchanged.
		/// </summary>
		public float ComputePartMonsterAbility(int stageIndexId, bool isBossStage, int partIndexId, float plusStageMonsterAbility)
		{
			float	stageMonsterBaseAbility = ComputeStageMonsterBaseAbility(stageIndexId, isBossStage, plusStageMonsterAbility);
			float	partMonsterBaseAbility = stageMonsterBaseAbility * (1.0f + PlusPartMonsterStateRatio * partIndexId);

			return partMonsterBaseAbility;
		}

		/// <summary>
		/// Unlike the other formulas the boss-stage term is added, not multiplied. With all fields
		/// at their 0 defaults the result is 0, which FillSpawnList replaces with 1.
		/// </summary>
		public float ComputeMonsterHpFactor(int stageIndexId, bool isBoss, bool isBossStage)
		{
			float isBossStageToInt = 0.0f;
			if (isBossStage) isBossStageToInt = 1.0f;

			float hpFactor = 1.0f;

			if (isBoss)
			{
				// Factor = base + inc × stage index + boss-stage bonus. With base 1, inc 0.1,
				// stage 5 and no boss stage, this gives 1.5.
				hpFactor = BaseStatus.BossMonsterHpFactor + IncStatus.BossMonsterHpFactor * (float)stageIndexId + isBossStageToInt * BossStatusPlusRatio.BossMonsterHpFactor;
			}
			else
			{
				hpFactor = BaseStatus.NormalMonsterHpFactor + IncStatus.NormalMonsterHpFactor * (float)stageIndexId + isBossStageToInt * BossStatusPlusRatio.NormalMonsterHpFactor;
			}

			return hpFactor;
		}

		/// <summary>
		/// Sums the part abilities over totalPartCount parts. With stage ability 100, ratio 0.1 and
		/// 3 parts: 100 + 110 + 120 = 330.
		/// </summary>
		public float	ComputeStageMonsterAbility(int stageIndexId, bool isBossStage, int totalPartCount, float plusStageMonsterAbility)
		{
			float maxMonsterBaseAbility = 0;

			for (int j = 0; j < totalPartCount; j++)
			{
				maxMonsterBaseAbility += ComputePartMonsterAbility(stageIndexId, isBossStage, j, plusStageMonsterAbility);
			}

			return maxMonsterBaseAbility;
		}

		/// <summary>
		/// With base 10, increment 2 and stage 5 the lower bound is 20; on a boss stage with ratio
		/// 0.5 it becomes 30, and a random ratio of 0.2 makes the upper bound 36.
		/// </summary>
		public Vector2 ComputeStageMonsterExpRange(int stageIndexId, bool isBossStage, int totalPartCount)
		{
			float isBossStageToInt = 0.0f;
			if (isBossStage) isBossStageToInt = 1.0f;

			Vector2 baseExpRange;
			baseExpRange = new Vector2();
			baseExpRange.x = (BaseStatus.MonsterExp + IncStatus.MonsterExp * stageIndexId) * (1.0f + BossStatusPlusRatio.MonsterExp * isBossStageToInt);
			baseExpRange.y = baseExpRange.x * (1.0f + PlusMonsterExpRandomRatio);

			return baseExpRange;
		}

		/// <summary>
		/// Same shape as the exp range, using the MonsterGold fields and
		/// PlusMonsterGoldRandomRatio.
		/// </summary>
		public Vector2 ComputeStageMonsterGoldRange(int stageIndexId, bool isBossStage)
		{
			float isBossStageToInt = 0.0f;
			if (isBossStage) isBossStageToInt = 1.0f;

			Vector2 baseGoldRange;
			baseGoldRange = new Vector2();
			baseGoldRange.x = (BaseStatus.MonsterGold + IncStatus.MonsterGold * stageIndexId) * (1.0f + BossStatusPlusRatio.MonsterGold * isBossStageToInt);
			baseGoldRange.y = baseGoldRange.x * (1.0f + PlusMonsterGoldRandomRatio);

			return baseGoldRange;
		}

		/// <summary>
		/// Same shape, using the UserExp fields and PlusUserExpRandomRatio.
		/// </summary>
		public Vector2 ComputeStageUserExpRange(int stageIndexId, bool isBossStage)
		{
			float isBossStageToInt = 0.0f;
			if (isBossStage) isBossStageToInt = 1.0f;

			Vector2 baseExpRange;
			baseExpRange = new Vector2();
			baseExpRange.x = (BaseStatus.UserExp + IncStatus.UserExp * stageIndexId) * (1.0f + BossStatusPlusRatio.UserExp * isBossStageToInt);
			baseExpRange.y = baseExpRange.x * (1.0f + PlusUserExpRandomRatio);

			return baseExpRange;
		}

		/// <summary>
		/// Same shape, using the DropGold fields and PlusDropGoldRandomRatio.
		/// </summary>
		public Vector2	ComputeStageDropGoldRange(int stageIndexId, bool isBossStage)
		{
			float isBossStageToInt = 0.0f;
			if (isBossStage) isBossStageToInt = 1.0f;

			Vector2 baseGoldRange;
			baseGoldRange = new Vector2();
			baseGoldRange.x = (BaseStatus.DropGold + IncStatus.DropGold * stageIndexId) * (1.0f + BossStatusPlusRatio.DropGold * isBossStageToInt);
			baseGoldRange.y = baseGoldRange.x * (1.0f + PlusDropGoldRandomRatio);

			return baseGoldRange;
		}

		/// <summary>
		/// MonsterStarLevel, the exp random ratios and PlusPartMonsterStateRatio are not written,
		/// and PlusDropItemProbabilityRatio goes out under "PlusDropItemProbability".
		/// </summary>
		public JSONObject ExportToServerRule()
		{
			JSONObject ret = new JSONObject();

			ret.AddField("Difficulty", this.Difficulty.ToString());
			ret.AddField("LevelTicketCost", this.LevelTicketCost);

			ret.AddField("BaseStatus", this.BaseStatus.ExportToServerRule());
			ret.AddField("IncStatus", this.IncStatus.ExportToServerRule());
			ret.AddField("BossStatusPlusRatio", this.BossStatusPlusRatio.ExportToServerRule());

			ret.AddField("PlusMonsterGoldRandomRatio", this.PlusMonsterGoldRandomRatio);
			ret.AddField("PlusDropGoldRandomRatio", this.PlusDropGoldRandomRatio);
			ret.AddField("PlusDropItemProbability", this.PlusDropItemProbabilityRatio);

			return ret;
		}

		/// <summary>
		/// The three StageStatus objects are copied so the clone's tuning can change without
		/// touching the original.
		/// </summary>
		public ChapterLevelData Duplicate()
		{
			ChapterLevelData clone = (ChapterLevelData)MemberwiseClone();

			clone.BaseStatus = this.BaseStatus.Duplicate();
			clone.IncStatus = this.IncStatus.Duplicate();
			clone.BossStatusPlusRatio = this.BossStatusPlusRatio.Duplicate();

			return clone;
		}
	}

	/// <summary>
	/// The order of ChapterList defines the chapter order used in scenario-wide stage numbering.
	/// </summary>
	[Serializable]
	public class ScenarioData
	{
		public string ScenarioId = string.Empty;
		public List<string> ChapterList = new List<string>();

		public JSONObject ExportToServerRule()
		{
			JSONObject json = new JSONObject();

			json.AddField("ScenarioId", ScenarioId);

			JSONObject chapterList = new JSONObject(JSONObject.Type.ARRAY);
			json.AddField("ChapterList", chapterList);
			foreach (string chapterId in ChapterList)
				chapterList.Add(chapterId);

			return json;
		}

		public ScenarioData Duplicate()
		{
			ScenarioData clone;

			clone = (ScenarioData)MemberwiseClone();
			clone.ChapterList = new List<string>(ChapterList);

			return clone;
		}
	}

	/// <summary>
	/// A chapter with per-difficulty tuning and a private stage list that is only added to through
	/// AddStageData.
	/// </summary>
	[Serializable]
	public class ChapterData
	{
		public string ChapterId = string.Empty;
		public int EntryBattlePoint = 0;

		/// <summary>
		/// Set by GetStages after the first spawn fill, so the fill runs at most once through that
		/// path.
		/// </summary>
		bool StageIsFilledSpawnData = false;

		public List<ChapterLevelData> ChapterLevels = new List<ChapterLevelData>();

		List<StageData> Stages = new List<StageData>();


		/// <summary>
		/// The first call fills spawn levels for every stage already added; stages added afterwards
		/// are returned but not filled by this path.
		/// </summary>
		public List<StageData> GetStages()
		{
			if (false == StageIsFilledSpawnData)
			{
				FillSpawnLevelData();
				StageIsFilledSpawnData = true;
			}

			return (Stages);
		}

		public void AddStageData(StageData stageData)
		{
			Stages.Add(stageData);
		}

		/// <summary>
		/// Reads Stages directly rather than through GetStages, so exporting a chapter does not
		/// trigger the spawn fill.
		/// </summary>
		public JSONObject ExportToServerRule()
		{
			JSONObject ret = new JSONObject();

			ret.AddField("ChapterId", this.ChapterId);
			ret.AddField("EntryBattlePoint", this.EntryBattlePoint);

			JSONObject chpaterLevels = new JSONObject();
			ret.AddField("ChapterLevels", chpaterLevels);
			foreach (ChapterLevelData chapterLevel in ChapterLevels)
			{
				JSONObject chapterLevelJson = chapterLevel.ExportToServerRule();

				// Levels are keyed by difficulty name rather than kept as an array.
				chpaterLevels.AddField(chapterLevel.Difficulty.ToString(), chapterLevelJson);
			}

			JSONObject stages = new JSONObject(JSONObject.Type.ARRAY);
			ret.AddField("Stages", stages);

			for (int i = 0; i < Stages.Count; i++)
			{
				StageData sd = Stages[i];
				// The stage's list position is written as its IndexId.
				JSONObject stage = sd.ExportToServerRule(i);

				JSONObject levelsStatusJson = new JSONObject();
				stage.AddField("LevelsStatus", levelsStatusJson);
				foreach (ChapterLevelData chapterLevel in ChapterLevels)
				{
					JSONObject statusJson = new JSONObject();

					levelsStatusJson.AddField(chapterLevel.Difficulty.ToString(), statusJson);

					// Each stage gets one status block per difficulty the chapter defines, with
					// every range rounded up to whole numbers.
					Vector2 levelDropGoldRandomGoldRange = ComputeStageMonsterGoldRange(chapterLevel.Difficulty, i);
					statusJson.AddField("MonsterGoldRange", Vector2JSONObject.ToRangeJSONObject(levelDropGoldRandomGoldRange));

					Vector2 levelDropGoldRandomExpRange = ComputeStageMonsterExpRange(chapterLevel.Difficulty, i);
					statusJson.AddField("MonsterExpRange", Vector2JSONObject.ToRangeJSONObject(levelDropGoldRandomExpRange));

					Vector2 levelDropGoldRange = ComputeStageDropGoldRange(chapterLevel.Difficulty, i);
					statusJson.AddField("DropGoldRange", Vector2JSONObject.ToRangeJSONObject(levelDropGoldRange));

					Vector2 userExpRange = ComputeStageUserExpRange(chapterLevel.Difficulty, i);
					statusJson.AddField("UserExpRange", Vector2JSONObject.ToRangeJSONObject(userExpRange));
				}

				stages.list.Add(stage);
			}

			return ret;
		}

		/// <summary>
		/// Returns 0 when the chapter has no tuning for this difficulty; stageIndexId must be a
		/// valid position in Stages.
		/// </summary>
		public float ComputePartMonsterAbility(GAME_DIFFICULTY_TYPE difficulty, int stageIndexId, int partIndexId)
		{
			ChapterLevelData chapterLevel = ChapterLevels.Find(delegate (ChapterLevelData x) { return (x.Difficulty == difficulty); });
			if (null == chapterLevel)
				return (0.0f);

			StageData stageData = Stages[stageIndexId];
			float monsterBaseAbility = chapterLevel.ComputePartMonsterAbility(stageIndexId, stageData.IsBossStage, partIndexId, stageData.PlusMonsterAbility);

			return (monsterBaseAbility);
		}


		/// <summary>
		/// Both ends are rounded up, so 36.2 becomes 37; a missing difficulty gives a zero range.
		/// </summary>
		public Vector2	ComputeStageMonsterExpRange(GAME_DIFFICULTY_TYPE difficulty, int stageIndexId)
		{
			ChapterLevelData chapterLevel = ChapterLevels.Find(delegate (ChapterLevelData x) { return (x.Difficulty == difficulty); });
			if (null == chapterLevel)
				return (Vector2.zero);

			StageData stageData = Stages[stageIndexId];
			Vector2 expRange = chapterLevel.ComputeStageMonsterExpRange(stageIndexId, stageData.IsBossStage, stageData.StageParts.Count);
			expRange.x = Mathf.CeilToInt(expRange.x);
			expRange.y = Mathf.CeilToInt(expRange.y);

			return (expRange);
		}

		public Vector2	ComputeStageMonsterGoldRange(GAME_DIFFICULTY_TYPE difficulty, int stageIndexId)
		{
			ChapterLevelData chapterLevel = ChapterLevels.Find(delegate (ChapterLevelData x) { return (x.Difficulty == difficulty); });
			if (null == chapterLevel)
				return (Vector2.zero);

			StageData stageData = Stages[stageIndexId];
			Vector2 goldRange = chapterLevel.ComputeStageMonsterGoldRange(stageIndexId, stageData.IsBossStage);
			goldRange.x = Mathf.CeilToInt(goldRange.x);
			goldRange.y = Mathf.CeilToInt(goldRange.y);
	
			return (goldRange);
		}

		public Vector2 ComputeStageDropGoldRange(GAME_DIFFICULTY_TYPE difficulty, int stageIndexId)
		{
			ChapterLevelData chapterLevel = ChapterLevels.Find(delegate (ChapterLevelData x) { return (x.Difficulty == difficulty); });
			if (null == chapterLevel)
				return (Vector2.zero);

			StageData stageData = Stages[stageIndexId];
			Vector2 dropGoldRange = chapterLevel.ComputeStageDropGoldRange(stageIndexId, stageData.IsBossStage);
			dropGoldRange.x = Mathf.CeilToInt(dropGoldRange.x);
			dropGoldRange.y = Mathf.CeilToInt(dropGoldRange.y);

			return (dropGoldRange);
		}

		public Vector2	ComputeStageUserExpRange(GAME_DIFFICULTY_TYPE difficulty, int stageIndexId)
		{
			ChapterLevelData chapterLevel = ChapterLevels.Find(delegate (ChapterLevelData x) { return (x.Difficulty == difficulty); });
			if (null == chapterLevel)
				return (Vector2.zero);

			StageData stageData = Stages[stageIndexId];
			Vector2 accumulateUserExpRange = chapterLevel.ComputeStageUserExpRange(stageIndexId, stageData.IsBossStage);
			accumulateUserExpRange.x = Mathf.CeilToInt(accumulateUserExpRange.x);
			accumulateUserExpRange.y = Mathf.CeilToInt(accumulateUserExpRange.y);

			return (accumulateUserExpRange);
		}

		/// <summary>
		/// Walks backwards from the given stage to the nearest stage with a map name, so a stage
		/// with an empty MapName uses the map of the closest earlier one. With names "A", "", ""
		/// index 2 gives "A"; with no named stage at or before the index the result is empty.
		/// </summary>
		public string FindStageMapName(int stageIndexId)
		{
			for (int i = stageIndexId; 0 <= i; --i)
			{
				if (Stages[i].MapName != string.Empty)
				{
					return Stages[i].MapName;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Runs FillSpawnLevels on every part of every stage, passing each stage's and part's
		/// position; the monster status table comes from the rules via Rules.GetRules().
		/// </summary>
		public void		FillSpawnLevelData()
		{
			MonsterStatusInfoData	monsterStatusData = Rules.GetRules().levels_monster_status.MonsterStatusInfo;

			for (int stageIndexId = 0; stageIndexId < Stages.Count; ++stageIndexId)
			{
				StageData stageData = Stages[stageIndexId];

				for (int partIndexId = 0; partIndexId < stageData.StageParts.Count; ++partIndexId)
				{
					StagePartData	part = stageData.StageParts[partIndexId];

					part.FillSpawnLevels(monsterStatusData, this, stageIndexId, partIndexId, stageData.IsBossStage);
				}
			}
		}
	}

	public enum REWARD_UI_TYPE
	{
		DROP_ITEM,
		RESULT_REWARD_ITEM,
	}

	/// <summary>
	/// HP and power multipliers for heroes whose star level lies inside StarLevelRange, read
	/// inclusively at both ends.
	/// </summary>
	[Serializable]
	public class HpPwRefactors
	{
		public float 	HpRefactor;
		public float	PwRefactor;
		public Vector2 	StarLevelRange = Vector2.zero;

		public HpPwRefactors Duplicate()
		{
			HpPwRefactors ret = (HpPwRefactors)MemberwiseClone();
			return ret;
		}
	}

	public enum STAGE_NO_UI_TYPE
	{
		CHAPTER_DASH_STAGE,
		NUMBER_STAGE,
	}

	/// <summary>
	/// A battle: its chapters with their stages, the scenarios that order them, and battle-wide
	/// tuning and UI flags.
	/// </summary>
	[Serializable]
	public class BattleData
	{
		// base
		public string BattleId = string.Empty;
		public int EntryUserLevel;
		public string EntryTicketItem;
		public bool ContinuousChapters = false;
		public bool UseBattlePoint = false;
		public List<BattleTeam> BattleTeams = new List<BattleTeam>();
		public string BattleBoxNameId = string.Empty;

		// rule
		public List<ChapterData> Chapters = new List<ChapterData>();
		/// <summary>
		/// A chapter is associated with the first scenario whose ChapterList contains its id.
		/// </summary>
		public List<ScenarioData> Scenarios = new List<ScenarioData>();

		// userinfo
		public List<HpPwRefactors> HeroHpPwRefactors = new List<HpPwRefactors>();

		// monsterstatus
		public float MonsterHpRefactor = 1.0f;
		public float MonsterPwRefactor = 1.0f;

		// onbattlebalance
		public BattleBalanceStatusInfo OnBattleBalanceStatusInfo = new BattleBalanceStatusInfo();

		// ui
		public REWARD_UI_TYPE RewardUiType;
		public STAGE_NO_UI_TYPE StageNoUiType;
		public bool UiEventWave;
		public bool UiEventLastPartWarning;
		public bool UiShowBossHeadHpBar;
		public bool UiShowStageDifficulty;

		// etc
		public bool ServerUseClearedIndex = false;
		public int OnStartingCreatureAp;
		public int OnStartingBlockCount;

		// difficulty
		public float HeroDifficultyFactor;
		public Vector2 HeroDifficultyFactorRange = Vector2.one;

		/// <summary>
		/// Writes the battle fields, then chapters keyed by id, then battle points when enabled,
		/// then for each chapter and difficulty the scenario-wide index of that chapter's first
		/// stage.
		/// </summary>
		public JSONObject ExportToServerRule()
		{
			JSONObject ret = new JSONObject();

			ret.AddField("BattleId", this.BattleId);
			ret.AddField("EntryUserLevel", this.EntryUserLevel);
			ret.AddField("EntryTicketItem", this.EntryTicketItem);

			JSONObject battleTeamsArray = new JSONObject(JSONObject.Type.ARRAY);
			ret.AddField("BattleTeams", battleTeamsArray);
			foreach (BattleTeam team in BattleTeams)
			{
				battleTeamsArray.list.Add(team.ExportToServerRule());
			}

			ret.AddField("ServerUseClearedIndex", this.ServerUseClearedIndex);

			JSONObject chaptersJson = new JSONObject();
			ret.AddField("Chapters", chaptersJson);
			foreach (ChapterData chapter in Chapters)
			{
				JSONObject chapterJson = chapter.ExportToServerRule();
				chaptersJson.AddField(chapter.ChapterId, chapterJson);

				// Precondition: each chapter must appear in some scenario, since a null scenario
				// is dereferenced on the next line.
				var scenario = FindScenarioDataByChapterId(chapter.ChapterId);
				chapterJson.AddField("ScenarioId", scenario.ScenarioId);
			}

			if (true == UseBattlePoint)
			{
				JSONObject battlePointsArray = MakeJsonBattlePoints();
				ret.AddField("battle_points", battlePointsArray);

				JSONObject tierIdToIndex = MakeJsonTierIdToIndex();
				ret.AddField("tier_id_to_index", tierIdToIndex);
			}

			// stage indices
			JSONObject scenarioStageIndicesJson = new JSONObject();
			ret.AddField("ScenarioStageIndices", scenarioStageIndicesJson);

			foreach (ChapterData chapter in Chapters)
			{
				// calc stage index
				JSONObject chapterStageIndexJson = new JSONObject();
				scenarioStageIndicesJson.AddField(chapter.ChapterId, chapterStageIndexJson);
				foreach (ChapterLevelData chapterLevel in chapter.ChapterLevels)
				{

					// Stage 0 gives the index at which this chapter starts within this
					// difficulty's block; this walks scenario chapters with GetStages and so can
					// trigger spawn fills.
					int stageIndex = GameIdToScenarioStageIndexId(chapter.ChapterId, chapterLevel.Difficulty, 0);
					chapterStageIndexJson.AddField(chapterLevel.Difficulty.ToString(), stageIndex);

				}
			}
			return ret;
		}

		/// <summary>
		/// Both outputs default to 1; otherwise the first entry whose inclusive star range holds
		/// starLevel supplies them.
		/// </summary>
		public void GetHeroHpPwRefactors(int starLevel, out float hpRefactor, out float pwRefactor)
		{
			hpRefactor = 1f;
			pwRefactor = 1f;

			if (HeroHpPwRefactors.Count == 0)
			{
				return;
			}

			HpPwRefactors data = HeroHpPwRefactors.Find(delegate (HpPwRefactors x) { return (x.StarLevelRange.x <= starLevel && starLevel <= x.StarLevelRange.y); });
			if (data == null)
				return;

			hpRefactor = data.HpRefactor;
			pwRefactor = data.PwRefactor;
		}

		/// <summary>
		/// Returns -1 when the chapter belongs to no scenario. Otherwise it takes the 1-based
		/// position from ComputeStageCountInScenario and subtracts one.
		/// </summary>
		public int GameIdToScenarioStageIndexId(string chapterId, GAME_DIFFICULTY_TYPE difficulty, int stageIndexId)
		{
			var scenario = FindScenarioDataByChapterId(chapterId);
			if (scenario == null)
				return (-1);

			int result = ComputeStageCountInScenario(scenario, chapterId, difficulty, stageIndexId);
			int zeroBasedResult = result - 1;

			return zeroBasedResult;
		}

		public ScenarioData FindScenario(string scenarioId)
		{
			return Scenarios.Find(delegate (ScenarioData x) { return (x.ScenarioId == scenarioId); });
		}

		/// <summary>
		/// Scenarios are scanned in list order, so a chapter listed in several scenarios resolves
		/// to the first.
		/// </summary>
		public ScenarioData FindScenarioDataByChapterId(string chapterId)
		{
			foreach (ScenarioData data in Scenarios)
			{
				int index = data.ChapterList.FindIndex(delegate (string x) { return (x == chapterId); });
				if (index == -1)
					continue;

				return data;
			}

			return null;
		}

		/// <summary>
		/// Counts each chapter's stages once per chapter level it defines, so it sums per chapter
		/// rather than assuming one block per enum value.
		/// </summary>
		public int ComputeTotalStageCountInScenario(ScenarioData scenario)
		{
			int totalStageCount = 0;
			for (int i = 0; i < scenario.ChapterList.Count; i++)
			{
				string chapterId = scenario.ChapterList[i];
				var chapter = Chapters.Find(delegate (ChapterData x) { return (x.ChapterId == chapterId); });

				var stages = chapter.GetStages();
				int stageCount = stages.Count * chapter.ChapterLevels.Count;

				totalStageCount += stageCount;
			}
			return (totalStageCount);
		}

		/// <summary>
		/// Returns the 1-based position: one full difficulty block for each difficulty before the
		/// given one, plus the position inside the given block. With chapters of 5 and 7 stages
		/// (block 12), stage 2 of the second chapter on Hard gives 12 + 5 + 3 = 20, which the
		/// zero-based conversion turns into 19; ScenarioStageIndexIdToGameId maps 19 back to the
		/// same stage.
		/// </summary>
		public int ComputeStageCountInScenario(ScenarioData scenario, string chapterId, GAME_DIFFICULTY_TYPE difficulty, int stageIndexId)
		{
			int stageCount = 0;

			// Difficulty enum values are used directly as block positions, so Normal gives 1 pass
			// and Nightmare gives 5.
			int difficultyLevelCount = (int)difficulty + 1;

			int totalStageCountInDifficultyLevel = ComputeTotalStageCountInDifficultyLevel(scenario);
			for (int i = 0; i < difficultyLevelCount; i++)
			{
				int difficultyIndex = i;
				if (difficultyIndex < difficultyLevelCount - 1)
				{
					stageCount += totalStageCountInDifficultyLevel;
				}
				else
				{
					stageCount += ComputeStageCountInDifficultLevel(scenario, chapterId, stageIndexId);
				}
			}

			return (stageCount);
		}

		/// <summary>
		/// Precondition: every chapter id in the scenario must exist in Chapters, since the found
		/// chapter is used without a null check.
		/// </summary>
		public int ComputeTotalStageCountInDifficultyLevel(ScenarioData scenario)
		{
			int totalStageCount = 0;
			for (int i = 0; i < scenario.ChapterList.Count; i++)
			{
				string chapterId = scenario.ChapterList[i];
				var chapter = Chapters.Find(delegate (ChapterData x) { return (x.ChapterId == chapterId); });

				var stages = chapter.GetStages();
				int stageCount = stages.Count;

				totalStageCount += stageCount;
			}
			return (totalStageCount);
		}

		/// <summary>
		/// Adds the full stage counts of the chapters before chapterId, then stageIndexId + 1 for
		/// the chapter itself. If chapterId is not in the scenario, every chapter is counted and
		/// the stage term is never added.
		/// </summary>
		public int ComputeStageCountInDifficultLevel(ScenarioData scenario, string chapterId, int stageIndexId)
		{
			int stageCount = 0;

			foreach (string chapterIdInScenario in scenario.ChapterList)
			{
				if (chapterIdInScenario == chapterId)
				{
					stageCount += (stageIndexId + 1);
					break;
				}

				var chapterInScenario = Chapters.Find(delegate (ChapterData x) { return (x.ChapterId == chapterIdInScenario); });

				var stages = chapterInScenario.GetStages();
				stageCount += stages.Count;
			}

			return stageCount;
		}

		/// <summary>
		/// Chapters without any chapter level are left out of the tier list.
		/// </summary>
		private JSONObject MakeJsonBattlePoints()
		{
			JSONObject		ret = new JSONObject(JSONObject.Type.ARRAY);

			foreach (ChapterData chapter in Chapters)
			{
				if (chapter.ChapterLevels.Count <= 0)
					continue;

				JSONObject		tierJson = new JSONObject();
				tierJson.AddField("tier", chapter.ChapterId);
				tierJson.AddField("entry_battle_point", chapter.EntryBattlePoint);

				ret.list.Add(tierJson);
			}

			return (ret);
		}

		/// <summary>
		/// The value is the chapter's position in Chapters counting skipped ones, so indices can
		/// have gaps: with chapters A, B (no levels) and C, the result maps A to 0 and C to 2.
		/// </summary>
		private JSONObject MakeJsonTierIdToIndex()
		{
			JSONObject		ret = new JSONObject();

			for (int i = 0; i < Chapters.Count; ++i)
			{
				if (Chapters[i].ChapterLevels.Count <= 0)
					continue;

				ret.AddField(Chapters[i].ChapterId, i);
			}

			return (ret);
		}
	}

	// 서버만 사용
	public enum ENTER_TICKET_TYPE
	{
		Item_Ticket_Meat,
		Item_Ticket_Key,
		Item_Ticket_Vs,
	};

	/// <summary>
	/// One candidate row of monster scaling for a given monster count.
	/// </summary>
	[Serializable]
	public	class MonsterStatusData
	{
		public int MonsterCount;
		public float AbilityPerMonster;
		public float PowerFactor;

		public MonsterStatusData Duplicate()
		{
			MonsterStatusData ret = (MonsterStatusData)MemberwiseClone();

			return ret;
		}

		/// <summary>
		/// With 4 monsters and 0.3 per monster the factor is 1.2; FillSpawnList multiplies the part
		/// budget by it.
		/// </summary>
		public float ComputeAbilityFactor()
		{
			return (MonsterCount * AbilityPerMonster);
		}
	}

	[Serializable]
	public	class MonsterTypeStatusData
	{
		public List<MonsterStatusData>	StatusList = new List<MonsterStatusData>();

		public MonsterTypeStatusData Duplicate()
		{
			MonsterTypeStatusData ret = (MonsterTypeStatusData)MemberwiseClone();

			ret.StatusList = new List<MonsterStatusData>();

			foreach (MonsterStatusData statusData in StatusList)
			{
				ret.StatusList.Add(statusData.Duplicate());
			}

			return ret;
		}
	}

	/// <summary>
	/// Three candidate tables: bosses, normal monsters in a part that has a boss, and other normal
	/// monsters.
	/// </summary>
	[Serializable]
	public	class MonsterStatusInfoData
	{
		public MonsterTypeStatusData NormalMonsterStatusData = new MonsterTypeStatusData();
		public MonsterTypeStatusData NormalMonsterInBossPartStatusData = new MonsterTypeStatusData();
		public MonsterTypeStatusData BossMonsterStatusData = new MonsterTypeStatusData();

		public MonsterStatusInfoData Duplicate()
		{
			MonsterStatusInfoData ret = (MonsterStatusInfoData)MemberwiseClone();

			ret.NormalMonsterStatusData = NormalMonsterStatusData.Duplicate();
			ret.NormalMonsterInBossPartStatusData = NormalMonsterInBossPartStatusData.Duplicate();
			ret.BossMonsterStatusData = BossMonsterStatusData.Duplicate();

			return ret;
		}

		/// <summary>
		/// The boss flag wins over isBossPart when picking the table. The entry with the
		/// MonsterCount nearest to characterCount is returned, or null when the table is empty.
		/// </summary>
		public  MonsterStatusData FindStatusData(bool isBoss, bool isBossPart, int characterCount)
		{
			MonsterTypeStatusData	possibleList = null;

			// find possible list
			if (isBoss)
			{
				possibleList = BossMonsterStatusData;
			}
			else if (isBossPart)
			{
				possibleList = NormalMonsterInBossPartStatusData;
			}
			else
			{
				possibleList = NormalMonsterStatusData;
			}

			// find closest value from characterCount
			MonsterStatusData	resultStatus = null;

			foreach (MonsterStatusData status in possibleList.StatusList)
			{
				// The first entry is taken without comparison so later entries always have
				// something to beat.
				if (null == resultStatus)
				{
					resultStatus = status;
					continue;
				}

				// A later exact match replaces any earlier choice, while among equally distant
				// non-matches the earlier one is kept. With counts 2, 5, 8 and characterCount 6, 5
				// is chosen.
				if (status.MonsterCount == characterCount)
				{
					resultStatus = status;
				}
				else if (Mathf.Abs(status.MonsterCount - characterCount) < Mathf.Abs(resultStatus.MonsterCount - characterCount))
				{
					resultStatus = status;
				}
			}

			return resultStatus;
		}
	}

	/// <summary>
	/// Values are used as integers 0 to 4 for block positions in scenario numbering, and their
	/// count sets how many blocks exist, so inserting or reordering members shifts every scenario
	/// stage index.
	/// </summary>
	public enum GAME_DIFFICULTY_TYPE
	{
		Normal, //노멀
		Hard, //하드
		VeryHard, // 매우 어려움
		UltraHard, // 아주 어려움
		Nightmare // 지옥
	}
}
