/*
 * Sets up two teams with one player each: blue on the left with id 100000000000 and red on the
 * right with id 100000000001. On entering its start state it makes both troops idle and turns
 * their AI off. StartContext must run before the start state, because creating the players is what
 * lets FindTroop find them. Every state reports both user control and skill use as allowed.
 */
using UnityEngine;


public class GameStateContextScenario : GameStateContext
{
    public enum CONTEXT_STATE
    {
        STATE_NONE = 0,
        STATE_START,
    };

    void Start()
    {
        // Turns the component off as soon as it starts; the context is driven through StartContext
        // and state changes.
        enabled = false;

    }


    public override void StartContext()
    {
        CreatePlayers();
        // The enum is cast to int for the base class's state, and OnEnterGameState casts GameState
        // back.
        ChangeGameState((int)CONTEXT_STATE.STATE_START);
      
    }

    public override void OnEnterGameState()
    {
        switch ((CONTEXT_STATE)GameState)
        {
            case CONTEXT_STATE.STATE_NONE:
                break;
          
            case CONTEXT_STATE.STATE_START:
                // These ids must match the ones CreatePlayers uses. FindTroop reads PlayerTroop
                // from whatever FindPlayer returns, without checking it.
                Troop player1Troop = FindTroop(100000000000);
                Troop player2Troop = FindTroop(100000000001);

                player1Troop.SetTroopAsIdle();
                player1Troop.AllowAi(false);

                player2Troop.SetTroopAsIdle();
                player2Troop.AllowAi(false);
                break;
        }
    }


    public override bool IsUserControllerbaleGameState()
    {
        return true;
    }



    public override bool IsSkillUsefulState()
    {
        return true;
    }


    void CreatePlayers()
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();

        PlayTeam playTeamLeft = playerManager.CreatePlayTeam(TeamColor.TEAM_BLUE);
        playTeamLeft.TeamPlace = PlayTeam.TEAM_PLACE.LEFT_TEAM;
        Player playerLeft = playTeamLeft.CreatePlayer(100000000000);

        PlayTeam playTeamRight = playerManager.CreatePlayTeam(TeamColor.TEAM_RED);
        playTeamRight.TeamPlace = PlayTeam.TEAM_PLACE.RIGHT_TEAM;
        Player playerRight = playTeamRight.CreatePlayer(100000000001);
    }
    /// <summary>
    /// Looks a player up in the shared PlayerManager by id and returns that player's troop.
    /// </summary>
    Troop FindTroop(ulong plyaerId)
    {

        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player ownerPlayer = playerManager.FindPlayer(plyaerId);
        return ownerPlayer.PlayerTroop;
    }



 
}
