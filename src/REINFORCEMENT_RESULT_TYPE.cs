/// <summary>
/// Outcome of a reinforcement roll.
/// </summary>
public enum REINFORCEMENT_RESULT_TYPE
{
    RESULT_LEVEL_UP,
    RESULT_LEVEL_DOWN,
    RESULT_LEVEL_OFF,
}
