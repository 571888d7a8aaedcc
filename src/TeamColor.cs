/// <summary>
/// Team ids by colour: blue is the first user team, red the second.
/// </summary>
public class TeamColor
{
    public const int TEAM_BLUE = PlayerTeamIdDefine.UserTeam0;
    public const int TEAM_RED = PlayerTeamIdDefine.UserTeam1;
}
