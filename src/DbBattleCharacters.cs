/*
 * Holds, for each of four battles, a three-seat character lineup, one creature id and a leader
 * seat index, all keyed by a battle id string that BattleIdToIndex turns into an array row. A seat
 * value of 0 means empty: AddBattleInCharacter fills the first zero seat and
 * RemoveBattleInCharacter writes 0 back. Duplicate gives a copy with arrays of its own.
 */
using System;
using System.Collections.Generic;


[Serializable]

/// <summary>
/// 배틀캐릭터를 정의한다.
/// </summary>
/// <remarks>DB로부터 가져온다.</remarks>
public class DbBattleCharacters
{
	/// <summary>
	/// Rows are battles, as indexed by BattleIdToIndex, and columns are the three seats; 0 marks an
	/// empty seat.
	/// </summary>
	public ulong[,]	battle_characters = new ulong[4, 3];
	public ulong[]	battle_creatures = new ulong[4];
	public int[]	battle_leaders = new int[4];


	public DbBattleCharacters()
	{

	}

	/// <summary>
	/// MemberwiseClone would leave the copy sharing all three arrays, so each one is cloned; writes
	/// to the copy's seats, creatures or leaders leave this object unchanged.
	/// </summary>
	public DbBattleCharacters	Duplicate()
	{
		DbBattleCharacters	newBattleCharacters = (DbBattleCharacters)MemberwiseClone();
		newBattleCharacters.battle_characters = (ulong[,])battle_characters.Clone();
		newBattleCharacters.battle_creatures = (ulong[])battle_creatures.Clone();
		newBattleCharacters.battle_leaders = (int[])battle_leaders.Clone();

		return newBattleCharacters;
	}


	/// <summary>
	/// Compares battleId with the enum names of ServerDefine.BATTLE_ID values 0 to 3 and returns
	/// the first match. Any string that matches none of them maps to 0, so every caller then works
	/// on the first battle row.
	/// </summary>
	public	static	int	BattleIdToIndex(string battleId)
	{
		for (int i = 0; i < 4; i++)
		{
			if (battleId == ((ServerDefine.BATTLE_ID)i).ToString())
			{
				return i;
			}
		}

		return 0;
	}


	public ulong GetBattleInIndexCharacterId(int battleInIndex, string battleId)
	{
		int BattleIndex = BattleIdToIndex(battleId);
		return battle_characters[BattleIndex, battleInIndex];
	}

	/// <summary>
	/// Returns the first seat from 0 to 2 holding characterId, or -1 if none does; searching for 0
	/// finds the first empty seat.
	/// </summary>
	public int FindBattleInCharacterIndex(ulong characterId, string battleId)
	{
		int	BattleIndex = BattleIdToIndex(battleId);

		for (int i = 0; i < 3; i++)
		{
			if (battle_characters[BattleIndex, i] == characterId)
			{
				return i;
			}
		}

		return -1;
	}


	/// <summary>
	/// Always returns three entries, with empty seats included as 0.
	/// </summary>
	public List<ulong> FindBattleInCharacterIds(string battleId)
	{
		List<ulong>	BattleCharacterIds = new List<ulong>();

		int	BattleIndex = BattleIdToIndex(battleId);

		for (int i = 0; i < 3; i++)
		{
			BattleCharacterIds.Add(battle_characters[BattleIndex, i]);
		}

		return BattleCharacterIds;
	}

	public bool IsBattleInCharacter(ulong characterId, string gameId)
	{
		return (FindBattleInCharacterIndex(characterId, gameId) == -1) ? false : true;
	}

	/// <summary>
	/// Rejects a character already seated in this battle, and returns false when no seat is 0.
	/// Example: seats {5, 0, 7} with 9 added become {5, 9, 7}.
	/// </summary>
	public bool AddBattleInCharacter(ulong characterId, string battleId)
	{
		if (IsBattleInCharacter(characterId, battleId))
		{
			return false;
		}

		int	BattleIndex = BattleIdToIndex(battleId);

		for (int i = 0; i < 3; i++)
		{
			if (battle_characters[BattleIndex, i] == 0)
			{
				battle_characters[BattleIndex, i] = characterId;

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Overwrites the seat directly, without the duplicate check that AddBattleInCharacter makes; a
	/// seatIndex of 3 or more returns false.
	/// </summary>
	public bool SetBattleInCharacterId(string battleId, int seatIndex, ulong characterId)
	{
		int BattleIndex = BattleIdToIndex(battleId);
		if (BattleIndex == -1)
			return false;

		if (seatIndex < 3)
		{
			battle_characters[BattleIndex, seatIndex] = characterId;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clears only the first seat holding characterId.
	/// </summary>
	public bool RemoveBattleInCharacter(ulong characterId, string battleId)
	{
		int	index = FindBattleInCharacterIndex(characterId, battleId);

		if (index == -1)
		{
			return false;
		}

		int BattleIndex = BattleIdToIndex(battleId);

		battle_characters[BattleIndex, index] = 0;

		return true;
	}

	public void SetBattleInCreature(string battleId, ulong creatureid)
	{
		battle_creatures[BattleIdToIndex(battleId)] = creatureid;
	}

	public ulong GetBattleInCreature(string battleId)
	{
		return battle_creatures[BattleIdToIndex(battleId)];
	}


	/// <summary>
	/// The leader is a seat index into the battle's row, which GetLeaderCharacterId reads through;
	/// the default of 0 points at the first seat.
	/// </summary>
	public int GetLeaderIndex(string battleId)
	{
		int BattleIndex = BattleIdToIndex(battleId);
		return battle_leaders[BattleIndex];
	}

	public void SetLeaderIndex(int slotIndex, string battleId)
	{
		int BattleIndex = BattleIdToIndex(battleId);
		battle_leaders[BattleIndex] = slotIndex;
	}

	public ulong GetLeaderCharacterId(string battleId)
	{
		int BattleIndex = BattleIdToIndex(battleId);
		int SlotIndex = battle_leaders[BattleIndex];
		return battle_characters[BattleIndex, SlotIndex];
	}

}
