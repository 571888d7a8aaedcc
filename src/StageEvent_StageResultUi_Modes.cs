/*
 * Supplies the stage-result screen with per-mode treasure box data by overriding two hooks of
 * StageEvent_StageResultUi: which server result holds the opened items, and how many boxes to
 * show. The adventure variant reads the player's dropped result, and the other three read the
 * rewarded result. Counts come either from the opened items of that result or, in the infinite and
 * raid variants, from the stage's reward table, picked by win or loss and the player's rank.
 */
using UnityEngine;

////////////////////////////////////////////////////////////////////////////////////////
// 스테이지 후
//
// 모험/인피/레이드/공성
////////////////////////////////////////////////////////////////////////////////////////

// 모험
public class StageEvent_StageResultUi_Adventure : StageEvent_StageResultUi
{
	private static StageEvent_StageResultUi_Adventure StageResultUiObject;

	protected override ServerOpenedResult GetTreasureBoxOpenedResult(Player player)
	{
		// droped reward
		return player.BattleData.DroppedResult;
	}

	protected override int GetTreasureBoxCount(Player player)
	{
		// No dropped result means nothing was dropped, so zero boxes are shown rather than reading
		// a null list.
		if (player.BattleData.DroppedResult == null)
			return 0;

		return player.BattleData.DroppedResult.OpenedItems.Count;
	}
}

// 인피
public class StageEvent_StageResultUi_Infinite : StageEvent_StageResultUi
{
	private static StageEvent_StageResultUi_Raid StageResultUiObject;

	protected override ServerOpenedResult GetTreasureBoxOpenedResult(Player player)
	{
		// stage reward
		return player.BattleData.RewardedResult;
	}

	protected override int GetTreasureBoxCount(Player player)
	{
		LevelDesign.StageData stageData = AttackOnLevels.FindStageData(GameInfo.GetCurrentGameId());

		int itemCountSlot = 0;
		if (player.BattleData.IsWon) {
			// Ranks past the end of the table get no slots. For example, a win at RankedIndex 3
			// with three won-team entries falls through and returns 0, while RankedIndex 1 returns
			// the slot count of the second entry.
			if (player.BattleData.RankedIndex < stageData.WonTeamPlayersRewards.Count) {
				itemCountSlot = stageData.WonTeamPlayersRewards[player.BattleData.RankedIndex].RewardItemSlots.Count;
			}
		} else {
			if (player.BattleData.RankedIndex < stageData.LostTeamPlayersRewards.Count) {
				itemCountSlot = stageData.LostTeamPlayersRewards[player.BattleData.RankedIndex].RewardItemSlots.Count;
			}
		}

		return itemCountSlot;
	}
}

// 레이드
public class StageEvent_StageResultUi_Raid : StageEvent_StageResultUi
{
	private static StageEvent_StageResultUi_Raid StageResultUiObject;

	protected override ServerOpenedResult GetTreasureBoxOpenedResult(Player player)
	{
		// stage reward
		return player.BattleData.RewardedResult;
	}

	protected override int GetTreasureBoxCount(Player player)
	{
		// Only the local user and remote players get boxes; a player that is neither gets zero
		// before the stage data is looked up.
		if (player.PlayerId != GameInfo.GetMyUserId() && !player.IsRemotePlayer())
			return 0;

		LevelDesign.StageData stageData = AttackOnLevels.FindStageData(GameInfo.GetCurrentGameId());

		int itemCountSlot = 0;
		if (player.BattleData.IsWon) {
			if (player.BattleData.RankedIndex < stageData.WonTeamPlayersRewards.Count) {
				itemCountSlot = stageData.WonTeamPlayersRewards[player.BattleData.RankedIndex].RewardItemSlots.Count;
			}
		} else {
			if (player.BattleData.RankedIndex < stageData.LostTeamPlayersRewards.Count) {
				itemCountSlot = stageData.LostTeamPlayersRewards[player.BattleData.RankedIndex].RewardItemSlots.Count;
			}
		}
		return itemCountSlot;
	}
}

// 공성
public class StageEvent_StageResultUi_Troop : StageEvent_StageResultUi
{
	private static StageEvent_StageResultUi_Troop StageResultUiObject;

	protected override ServerOpenedResult GetTreasureBoxOpenedResult(Player player)
	{
		// stage reward
		return player.BattleData.RewardedResult;
	}

	protected override int GetTreasureBoxCount(Player player)
	{
		// Same null guard as the adventure variant, but over the rewarded result.
		if (player.BattleData.RewardedResult == null)
			return 0;

		return player.BattleData.RewardedResult.OpenedItems.Count;
	}
}
