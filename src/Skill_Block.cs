/*
 * On a weapon hit, makes the player who owns the target generate puzzle blocks for the characters
 * chosen by each BlockData entry. It stops early when there is no target or game stage, when the
 * target is dead, or when the owner is remote. GenerateDirectPuzzleBlock sends each request to the
 * player's own generator when one is set, and otherwise to the stage's block pipe.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Skill_Block : AttackExtender
{
	/// <summary>
	/// One request: which characters get blocks, and how many blocks each.
	/// </summary>
	[Serializable]
	public class BlockData
	{
		public BLOCK_TYPE		BlockType;
		public int				BlockCont;
	};

	/// <summary>
	/// The chosen characters are the target, the owner's current battle leader, every current
	/// battle character, or those same characters minus the attacker.
	/// </summary>
	public enum BLOCK_TYPE
	{
		MY_BLOCK,
		LEADER_BLOCK,
		ALL_BLOCKS,
		ALL_BLOCKS_EXCEPT_ME
	};

	public List<BlockData> Blocks = new List<BlockData>();

	public override void AttackByWeapon(Character attackCharacter, Character victimCharacter, WeaponObject weaponObject)
	{
		Character tagetCharacter = GetTargetCharacter(attackCharacter, victimCharacter);
		if (tagetCharacter == null)
		{
			return;
		}
		GameStage gameStage = GameStage.GetGameStage();
		if (gameStage == null)
		{
			return;
		}

		if (tagetCharacter.IsDead() == true)
		{
			return;
		}

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		Player targetPlayer = tagetCharacter.GetOwnerTroop().GetOwnerPlayer();

		// Blocks are generated only for local players.
		if (targetPlayer.IsRemotePlayer() == true)
		{
			return;
		}

		// Entries are processed in list order, and repeated entries each generate blocks again.
		foreach (BlockData _blockData in Blocks)
		{
			switch (_blockData.BlockType)
			{
			case BLOCK_TYPE.MY_BLOCK :
				if (tagetCharacter != null)
				{
					GenerateDirectPuzzleBlock(targetPlayer, tagetCharacter.CharacterGameData.character_id, _blockData.BlockCont);
				}
				break;

			case BLOCK_TYPE.LEADER_BLOCK :
				DbCharacterInfo currLeaderCharacter = targetPlayer.FindCurrentGameBattleInLeader();
				if (currLeaderCharacter != null)
				{
					GenerateDirectPuzzleBlock(targetPlayer, currLeaderCharacter.character_id, _blockData.BlockCont);
				}
				break;

			case BLOCK_TYPE.ALL_BLOCKS :
				List<DbCharacterInfo> currBattleCharacters1 = targetPlayer.FindCurrentGameBattleInCharacters();
				if (currBattleCharacters1 != null)
				{
					foreach(DbCharacterInfo characterInfo in currBattleCharacters1)
					{
						if (characterInfo != null)
						{
							GenerateDirectPuzzleBlock(targetPlayer, characterInfo.character_id, _blockData.BlockCont);
						}
					}
				}
				break;

			case BLOCK_TYPE.ALL_BLOCKS_EXCEPT_ME :
				List<DbCharacterInfo> currBattleCharacters2 = targetPlayer.FindCurrentGameBattleInCharacters();
				if (currBattleCharacters2 != null)
				{
					foreach(DbCharacterInfo characterInfo in currBattleCharacters2)
					{
						if (characterInfo != null)
						{
							// The match is on the attacker's id, so nobody is skipped when the
							// attacker is not in the target player's battle list.
							if (characterInfo.character_id == attackCharacter.CharacterGameData.character_id)
							{
								continue;
							}
							GenerateDirectPuzzleBlock(targetPlayer, characterInfo.character_id, _blockData.BlockCont);
						}
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Uses AutoUserPuzzle when the player has one; otherwise it uses the current game stage's
	/// puzzle block pipe.
	/// </summary>
	void GenerateDirectPuzzleBlock(Player targetPlayer, ulong characterId, int blockCount)
	{
		CombinePuzzleAutoGen auto_user_puzzle_exe = targetPlayer.AutoUserPuzzle;
		if (auto_user_puzzle_exe != null)
		{
			auto_user_puzzle_exe.GenerateDirectPuzzleBlock(characterId, blockCount);
		}
		else
		{
			GameStage gameStage = GameStage.GetGameStage();
			CombinePuzzleBlockPipe combinePuzzlePipe = gameStage.GetPuzzleBlockPipe();
			combinePuzzlePipe.GenerateDirectPuzzleBlock(characterId, blockCount);
		}
	}
}
