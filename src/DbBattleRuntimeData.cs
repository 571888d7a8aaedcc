using System;
using System.Collections.Generic;




[Serializable]


/// <summary>
/// 배틀 실행시 참고할 데이터를 정의한다.
/// </summary>
public class DbBattleRuntimeData
{
	public ulong	user_id;

	//	Configure data, in start.
	public int		game_key;
	public ulong	begin_time;

	public ulong	battle_id;
	public string	chapter_id;
	public string	difficulty;
	public int		stage_index_id;
	
	//	check this reward is provided, after finish stage.
	public int		is_rewarded;	// 0 = not rewarded yet. 1 = rewarded.


	public int		exp_up_item;	//	drop as reward of last stage.
	public int		monster_gold;	//	Except this, other are coming from server drop rules.
	public int		monster_exp;

	public List<int>	drop_item_indices = new List<int>();		//	start with main items, and then add some items.

	public List<int>	UserCaughtRewardItems = new List<int>();


	public DbBattleRuntimeData()
	{

	}

	/// <summary>
	/// Lists are copied so the copy's drops can change without affecting this record.
	/// </summary>
	public DbBattleRuntimeData	Duplicate()
	{
		DbBattleRuntimeData	newBattleRuntimeData = (DbBattleRuntimeData)MemberwiseClone();
		newBattleRuntimeData.drop_item_indices = new List<int>(drop_item_indices);
	
		newBattleRuntimeData.UserCaughtRewardItems = new List<int>(UserCaughtRewardItems);

		return newBattleRuntimeData;
	}


	/// <summary>
	/// Entries of -1 mark an empty drop and are not counted, e.g. {5, -1, 7} gives 2.
	/// </summary>
	public int	ComputeDropItemCount()
	{
		int	ItemCount = 0;

		foreach (int DropItemIndex in drop_item_indices)
		{
			if (DropItemIndex != -1)
			{
				++ItemCount;
			}
		}

		return ItemCount;
	}
}
