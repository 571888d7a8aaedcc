/// <summary>
/// How a skill starts: through the skill state, or at once without changing the character's state.
/// </summary>
public enum SKILL_STARTING_TYPE
{
    STARTING_NORMAL,
    STARTING_INSTANT,
}
