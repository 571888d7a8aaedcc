/// <summary>
/// Position of a character in its team's line. HEAD to TAIL index PlayTeamUtil's cache of
/// MAX_COUNT entries; RANDOM picks one of them.
/// </summary>
public enum CHARACTER_LOCATED_TYPE
{
    HEAD,
    MIDDLE,
    TAIL,
    MAX_COUNT,
    RANDOM,
}
