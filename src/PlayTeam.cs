/*
 * Holds one side's players and its place on the field; a RIGHT_TEAM place marks the team as
 * flipped. Created players are added both to this team and to the PlayerManager's shared list, and
 * RemovePlayer takes them out of both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayTeam
{
	public enum TEAM_PLACE
	{
		LEFT_TEAM = 0,
		RIGHT_TEAM = 1,
	}

	public int                  TeamId;
	public PlayTeamUtil         PlayTeamUtil;
	public TEAM_PLACE			TeamPlace;

	private List<Player> Players = new List<Player>();

	public PlayTeam()
	{
		PlayTeamUtil = new PlayTeamUtil(this);
	}

	public bool IsFlipped()
	{
		return (TeamPlace == TEAM_PLACE.RIGHT_TEAM);
	}

	public Player CreatePlayer(UInt64 userId)
	{
		Player player = new Player(this);
		player.PlayerId = userId;

		Players.Add(player);

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		playerManager.GetPlayers().Add(player);

		return player;
	}

	/// <summary>
	/// Returns false when this team has no player with the id, and then the shared list is left
	/// untouched.
	/// </summary>
	public bool RemovePlayer(UInt64 userId)
	{
		int removeIndex = Players.FindIndex(x => x.PlayerId == userId);
		if (removeIndex == -1)
		{
			return false;
		}

		Players.RemoveAt(removeIndex);

		PlayerManager playerManager = GameInfo.GetPlayerManager();
		List<Player> allPlayers = playerManager.GetPlayers();
		int allPlayerIndex = allPlayers.FindIndex(x => x.PlayerId == userId);
		if (allPlayerIndex != -1)
		{
			allPlayers.RemoveAt(allPlayerIndex);
		}
		
		return true;
	}

	public List<Player> GetPlayers()
	{
		return Players;
	}
}
