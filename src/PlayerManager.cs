/*
 * Registry for a match's teams and players, plus the local player and the game master id. Players
 * enter the shared list through PlayTeam.CreatePlayer and leave through RemovePlayer, which goes
 * through the teams; lookups by id, team or character all return the first match. It also reports
 * whether all players are ready and how many real users take part.
 */
using System.Collections.Generic;
using System;

public class PlayerManager
{
    public class RefreshPlayerData
    {
        public UInt64   user_id;
        public int      user_entry_id;
        public int      team_id;
        public UserData user_data;
    }

    /// <summary>
    /// Zero means no game master is set; then readiness is immediate and no player counts as
    /// remote. Clear resets it to 0.
    /// </summary>
    public UInt64 GameMasterUserId;

	private Player MyPlayUser;
	
    public List<PlayTeam> PlayTeams = new List<PlayTeam>();

	private List<Player> Players = new List<Player>();

    public PlayerManager()
    {
    }

	public void SetMe(Player player)
	{
		MyPlayUser  = player;
	}

	public PlayTeam CreatePlayTeam(int teamId)
	{
		PlayTeam playTeam = new PlayTeam();
        playTeam.TeamId = teamId;

		PlayTeams.Add(playTeam);

		return playTeam;
	}

    public PlayTeam FindPlayTeam(int teamId)
	{
        return PlayTeams.Find(x => x != null && x.TeamId == teamId);
    }

    /// <summary>
    /// Returns the first team whose id differs, so with more than two teams only one of the others
    /// is found.
    /// </summary>
    public PlayTeam FindEnemyTeam(int teamId)
    {
        return PlayTeams.Find(x => x != null && x.TeamId != teamId);
    }

	public PlayTeam FindPlayTeamByTeamPlace(PlayTeam.TEAM_PLACE teamPlace)
	{
        return PlayTeams.Find(x => x != null && x.TeamPlace == teamPlace);
    }

	/// <summary>
	/// Stops at the first team that held the id, and that team also removes the player from the
	/// shared list; the undefined id 0 is ignored.
	/// </summary>
	public void RemovePlayer(UInt64 userId)
	{
		if (userId == PlayerIdDefine.UndefinedPlayerId)
		{
			return;
		}

        foreach (PlayTeam playTeam in PlayTeams)
        {
			if (playTeam.RemovePlayer(userId) == true)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Returns the live list, which PlayTeam adds to and removes from directly.
	/// </summary>
	public List<Player> GetPlayers()
	{
		return Players;
	}
	
    public Player FindPlayer(UInt64 playerId)
    {
        return Players.Find(x => x.PlayerId == playerId);
    }

    public Player FindPlayerByTeam(int teamId)
    {
        return Players.Find(x => x.GetTeamId() == teamId);
    }

    public List<Player> FindPlayersByTeam(int teamId)
	{
        return Players.FindAll(x => x.GetTeamId() == teamId);
    }
	
	public Player FindPlayerByCharacterId(UInt64 characterId)
	{
        foreach (var player in Players)
        {
            DbCharacterInfo dbCharacterInfo = player.FindCharacter(characterId);
            if (dbCharacterInfo != null)
			{
                return player;
            }
        }
        return null;
	}
    
    public Player GetMe()
	{
		return MyPlayUser;
	}
    
    public PlayTeam GetMyTeam()
    {
        if (MyPlayUser == null)
        {
            return null;
        }

        return MyPlayUser.OwnerTeam;
    }

    /// <summary>
    /// Without a local player, the result is PlayerTeamIdDefine.UndefinedTeam.
    /// </summary>
    public int GetMyTeamId()
    {
        PlayTeam playTeam = GetMyTeam();

		if (playTeam == null)
		{
			return PlayerTeamIdDefine.UndefinedTeam;
		}

		return playTeam.TeamId;
    }

    public UInt64 GetMyUserId()
    {
        return MyPlayUser.ClientUserData.DbLoginUserInfo.user_id;
    }
    
    /// <summary>
    /// Returns the first player not on the given team, in list order.
    /// </summary>
    public Player FindEnemyPlayer(int teamId)
	{
        return Players.Find(x => x.GetTeamId() != teamId);
    }
    
    public Player FindEnemyPlayer()
    {
		return FindEnemyPlayer(GetMyTeamId());
    }

    public DbCharacterInfo FindCharacter(UInt64 characterId)
    {
        foreach (Player player in Players)
        {
            DbCharacterInfo dbCharacterInfo = player.FindCharacter(characterId);
            if (dbCharacterInfo != null)
            {
                return dbCharacterInfo;
            }
        }

        return null;
    }
    
    public void Clear()
    {
        PlayTeams.Clear();
        Players.Clear();

        MyPlayUser = null;

        GameMasterUserId = 0;
    }

    public void SetGameMasterUserId(UInt64 gameMasterUserId)
    {
        GameMasterUserId = gameMasterUserId;
    }

    /// <summary>
    /// With no game master, everyone counts as ready at once. Otherwise it needs at least one
    /// player, the master user of each remote player (looked up as a player by MasterUserId) to be
    /// ready, and the local player to exist and be ready.
    /// </summary>
    public bool IsReadyToPlayAll()
    {
        if (GameMasterUserId == 0)
        {
            return true;
        }

        if(Players.Count == 0)
        {
            return false;
        }
        
        foreach(Player player in Players)
        {
            if(player.IsRemotePlayer() == true)
            {
                Player remotePlayerDataOnMasterClient = FindPlayer(player.MasterUserId);

                if(remotePlayerDataOnMasterClient.PlayerIsReadyToPlay == false)
                {
                    return false;
                }
            }
        }

        if(MyPlayUser == null)
        {
            return false;
        }

        if(MyPlayUser.PlayerIsReadyToPlay == false)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Counts user-range players that are either the local user or remote; a user-range player that
    /// is neither is left out. With the local user, one remote user and one computer, the count is
    /// 2.
    /// </summary>
    public int ComputeRealUserCount()
    {
        int realUserCount = 0;
        foreach (Player player in Players)
        {
            if (player.IsUser())
            {
                if(player.GetPlayerId() != GameInfo.GetMyUserId())
                {
                    if (player.IsRemotePlayer())
                    {
                        realUserCount++;
                    }
                }
                else
                {
                    realUserCount++;
                }
            }
        }

        return realUserCount;
    }
}
