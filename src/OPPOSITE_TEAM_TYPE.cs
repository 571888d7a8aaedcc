/// <summary>
/// Which team, seen from a given team, a search looks in.
/// </summary>
public enum OPPOSITE_TEAM_TYPE
{
    OPPOSITE_TEAM_ENEMY,
    OPPOSITE_TEAM_FRIEND,
}
