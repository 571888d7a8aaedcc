using UnityEngine;

/// <summary>
/// Look-ups over the level design: battles, their chapters, stages and scenarios. The design is
/// built once from the "LevelDesign_Game" child of the rule_levels prefab (see rule_levels).
/// </summary>
public class AttackOnLevels
{
	private static LevelDesign LevelDesignInstance = null;
	
	/// <summary>
	/// Id of the troop battle, whose chapters are its tiers (leagues).
	/// </summary>
	private const string TroopBattleId = "troop_battle";
	
	/// <summary>
	/// Builds the design on the first call; null (logged, and tried again on the next call) when
	/// the rule_levels prefab or its LevelDesign_Game child is missing.
	/// </summary>
	public static LevelDesign GetLevelDesign()
	{
		if(LevelDesignInstance == null)
		{
			GameObject levelsPrefab = RuleFactory.GetFactory().FindPrefab("rule_levels");
			rule_levels levels = (levelsPrefab != null) ? levelsPrefab.GetComponent<rule_levels>() : null;
			LevelDesign_Game levelDesignGame = (levels != null) ? levels.GetLevelDesign_Game() : null;
			if(levelDesignGame == null)
			{
				Debug.LogError("level design does not exist: rule_levels/LevelDesign_Game");
				return null;
			}
			LevelDesignInstance = levelDesignGame.MakeLevelDesign_Battles();
		}
		return LevelDesignInstance;
	}
	
	//--------------------------------------------------------------
	/// <summary>
	/// Null when no battle has that id.
	/// </summary>
	public static LevelDesign.BattleData FindBattleData(string battleId)
	{
		LevelDesign levelDesign = GetLevelDesign();
		if(levelDesign == null) return null;
		
		// Battle children without LevelDesign_Battle leave null entries in the list.
		return levelDesign.Battles.Find(x => x != null && x.BattleId == battleId);
	}
	
	public static LevelDesign.ChapterData FindChapterData(string battleId, string chapterId)
	{
		LevelDesign.BattleData battleData = FindBattleData(battleId);
		if(battleData == null) return null;
		
		return battleData.Chapters.Find(x => x.ChapterId == chapterId);
	}
	
	/// <summary>
	/// The chapter's settings for one difficulty; null when the chapter does not list it.
	/// </summary>
	public static LevelDesign.ChapterLevelData FindChapterLevelData(string battleId, string chapterId, LevelDesign.GAME_DIFFICULTY_TYPE difficulty)
	{
		LevelDesign.ChapterData chapterData = FindChapterData(battleId, chapterId);
		if(chapterData == null) return null;
		
		return chapterData.ChapterLevels.Find(x => x.Difficulty == difficulty);
	}
	
	/// <summary>
	/// The stage at that zero-based index of the chapter (the same stages at every difficulty);
	/// null when the index is out of range.
	/// </summary>
	public static LevelDesign.StageData FindStageData(string battleId, string chapterId, int stageIndexId)
	{
		LevelDesign.ChapterData chapterData = FindChapterData(battleId, chapterId);
		if(chapterData == null) return null;
		
		var stages = chapterData.GetStages();
		if(stageIndexId < 0 || stages.Count <= stageIndexId) return null;
		return stages[stageIndexId];
	}
	
	public static LevelDesign.StageData FindStageData(GameInfo.GameId gameId)
	{
		return FindStageData(gameId.BattleId, gameId.ChapterId, gameId.StageIndexId);
	}
	
	//--------------------------------------------------------------
	/// <summary>
	/// The scenario of that id in whichever battle holds it; null when none does.
	/// </summary>
	public static LevelDesign.ScenarioData FindScenarioData(string scenarioId)
	{
		LevelDesign.BattleData battleData = FindBattleDataByScenarioId(scenarioId);
		if(battleData == null) return null;
		
		return battleData.FindScenario(scenarioId);
	}
	
	public static LevelDesign.BattleData FindBattleDataByScenarioId(string scenarioId)
	{
		LevelDesign levelDesign = GetLevelDesign();
		if(levelDesign == null) return null;
		
		return levelDesign.Battles.Find(x => x != null && x.FindScenario(scenarioId) != null);
	}
	
	/// <summary>
	/// The scenario of the battle that lists the chapter; null when none does.
	/// </summary>
	public static LevelDesign.ScenarioData FindScenarioDataByBattleChapterId(string battleId, string chapterId)
	{
		LevelDesign.BattleData battleData = FindBattleData(battleId);
		if(battleData == null) return null;
		
		return battleData.FindScenarioDataByChapterId(chapterId);
	}
	
	//--------------------------------------------------------------
	/// <summary>
	/// A tier index (the server's battle_tier_index) is a position in the troop battle's chapter
	/// list, and the tier id is that chapter's id; empty when there is no such chapter.
	/// </summary>
	public static string TroopBattleTierIndexToTierId(int tierIndex)
	{
		LevelDesign.BattleData battleData = FindBattleData(TroopBattleId);
		if(battleData == null) return string.Empty;
		if(tierIndex < 0 || battleData.Chapters.Count <= tierIndex) return string.Empty;
		
		return battleData.Chapters[tierIndex].ChapterId;
	}
}
