/*
 * Holds per-star-level battle balance data for the current battle in one lazily created instance
 * that is attached through AttackOnRootSingletone. SetBalanceStatus loads six entries, for star
 * levels 1 to 6, from the battle's data. GetBattleBalanceStatus returns the entry for a star
 * level, or a default whose InitValues runs once at creation.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleSceneBalaceConfig : MonoBehaviour
{
	static BattleSceneBalaceConfig BattleSceneBalaceConfigInstance = null;

	LevelDesign.BattleBalanceStatus DefaultBattleBalanceStatus = new LevelDesign.BattleBalanceStatus();
	/// <summary>
	/// Index is star level minus 1.
	/// </summary>
	List<LevelDesign.BattleBalanceStatus> StarLevelsBattleBalanceStatus = new List<LevelDesign.BattleBalanceStatus>();

	public static BattleSceneBalaceConfig GetBattleSceneBalaceConfig()
	{
		if(null == BattleSceneBalaceConfigInstance)
		{
			GameObject _gameObject = new GameObject("BattleSceneBalaceConfig");
			BattleSceneBalaceConfigInstance = _gameObject.AddComponent<BattleSceneBalaceConfig>();
			AttackOnRootSingletone.AttachSingletoneObject(_gameObject);

			BattleSceneBalaceConfigInstance.DefaultBattleBalanceStatus.InitValues();
		}

		return BattleSceneBalaceConfigInstance;
	}

	public static void ClearBalance()
	{
		BattleSceneBalaceConfig battleSceneBalaceConfig = GetBattleSceneBalaceConfig();

		battleSceneBalaceConfig.StarLevelsBattleBalanceStatus.Clear();
	}

	public static void SetBalanceStatus(string battleId)
	{
		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(battleId);

		BattleSceneBalaceConfig battleSceneBalaceConfig = GetBattleSceneBalaceConfig();
		if(null == battleData)
		{
			battleSceneBalaceConfig.StarLevelsBattleBalanceStatus.Clear();
			return;
		}

		battleSceneBalaceConfig.StarLevelsBattleBalanceStatus.Clear();
		// Star levels without a range get the shared default object itself, so all such entries
		// refer to the same instance.
		for(int iStar=1; iStar<=6; ++iStar)
		{
			int nStarLevel = iStar;
			LevelDesign.StarRangeBattleBalanceStatus starRangeBattleBalanceStatus = battleData.OnBattleBalanceStatusInfo.FindBattleBalanceStatus(nStarLevel);

			if(null == starRangeBattleBalanceStatus)
			{
				// just add DefaultBattleBalanceStatus
				battleSceneBalaceConfig.StarLevelsBattleBalanceStatus.Add(battleSceneBalaceConfig.DefaultBattleBalanceStatus);
			}
			else
			{
				// set range values
				battleSceneBalaceConfig.StarLevelsBattleBalanceStatus.Add(starRangeBattleBalanceStatus.BattleBalanceStatus);
			}
		}
	}

	public static LevelDesign.BattleBalanceStatus GetBattleBalanceStatus(int starLevel)
	{
		BattleSceneBalaceConfig battleSceneBalaceConfig = GetBattleSceneBalaceConfig();

		// Example: star 4 reads index 3. Levels out of range, or any level before SetBalanceStatus
		// has run, get the default.
		int listStarIndex = starLevel - 1;
		if( 0 <= listStarIndex && listStarIndex < battleSceneBalaceConfig.StarLevelsBattleBalanceStatus.Count )
		{
			return battleSceneBalaceConfig.StarLevelsBattleBalanceStatus[listStarIndex];
		}

		// Default
		return battleSceneBalaceConfig.DefaultBattleBalanceStatus;
	}
};
