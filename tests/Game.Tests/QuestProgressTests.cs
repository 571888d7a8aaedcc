/*
 * Seeds the server quest string with Normal StageClear at index 0 unstarted, reports a lost and
 * then a cleared first forest stage to OnQuest_BattleEnd, and checks the client count and the
 * report that MakeReportingQuests builds. The constructor resets the engine, resources and game
 * info so each test starts from fresh quest state.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Quest progress from a battle's end (QuestManager.OnQuest_BattleEnd, as the battle's end state
/// calls it) over the quest schema in Resources/Manual/QuestManager.
/// </summary>
public class QuestProgressTests
{
	public QuestProgressTests()
	{
		Engine.Reset();
		ResourceFactories.RemoveOldResources();
		GameInfo.RebootGameInfo();
	}

	[Fact]
	public void ClearedBattleAdvancesTheStageClearQuestAndALostOneDoesNot()
	{
		QuestManager.AssignServerQuestString("{\"Normal\":{\"StageClear\":{\"status\":[0],\"counts\":[0]}}}");
		QuestManager questManager = AttackOnQuestManager.GetQuestManager();
		GameInfo.GameId firstStage = new GameInfo.GameId { BattleId = "adventure_battle", ChapterId = "forest", Difficulty = LevelDesign.GAME_DIFFICULTY_TYPE.Normal, StageIndexId = 0 };
		// The same client_counts object is read again after each battle end, so it is updated in
		// place.
		JSONObject clientCounts = GameInfo.GetGameInfo().Quests.GetField("Normal").GetField("StageClear").GetField("client_counts");

		questManager.OnQuest_BattleEnd(firstStage, GameStage.GAME_END_TYPE.battle_end_failed);
		Assert.Equal(0UL, clientCounts.list[0].ToUlong());
		// A lost battle leaves the count at 0 and gives nothing to report, so the result is null.
		Assert.Null(AttackOnQuestManager.MakeReportingQuests());

		questManager.OnQuest_BattleEnd(firstStage, GameStage.GAME_END_TYPE.battle_end_clear);
		Assert.Equal(1UL, clientCounts.list[0].ToUlong());
		// After the clear, the report lists quest index 0 with a count of 1.
		JSONObject report = AttackOnQuestManager.MakeReportingQuests().GetField("Normal").GetField("StageClear").list[0];
		Assert.Equal(0UL, report.GetField("index_id").ToUlong());
		Assert.Equal(1UL, report.GetField("count").ToUlong());
	}
}
