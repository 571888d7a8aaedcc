/*
 * Sets up two teams with one player each: blue on the left with id 100000000000 and red on the
 * right with id 100000000001. When the start state is entered, both troops are set idle and their
 * AI is disabled. StartContext must run first, since CreatePlayers is what lets FindTroop resolve
 * those ids. User control and skill use are reported as allowed in every state.
 */
using UnityEngine;


public class GameStateContextSkillViewer : GameStateContext
{
    public enum SKILL_VIEWER_STATE
    {
        STATE_NONE = 0,
        STATE_START,
    };

    void Start()
    {
        // The component switches itself off on Start; its work happens through StartContext and
        // OnEnterGameState.
        enabled = false;

    }


    public override void StartContext()
    {
        CreatePlayers();
        // The enum is passed to the base as an int, and OnEnterGameState casts GameState back to
        // read it.
        ChangeGameState((int)SKILL_VIEWER_STATE.STATE_START);

    }

    public override void OnEnterGameState()
    {
        switch ((SKILL_VIEWER_STATE)GameState)
        {
            case SKILL_VIEWER_STATE.STATE_NONE:
                break;

            case SKILL_VIEWER_STATE.STATE_START:
                // These ids must match those registered in CreatePlayers. FindTroop reads
                // PlayerTroop from the lookup result without any check.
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
    /// Returns the troop of the player with this id, taken from the shared PlayerManager.
    /// </summary>
    Troop FindTroop(ulong playerId)
    {

        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player ownerPlayer = playerManager.FindPlayer(playerId);
        return ownerPlayer.PlayerTroop;
    }




}
