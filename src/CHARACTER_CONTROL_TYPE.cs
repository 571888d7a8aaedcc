/// <summary>
/// How a character's skills are fired: by their cooldown, or by the puzzle.
/// </summary>
public enum CHARACTER_CONTROL_TYPE
{
    AUTO_TIMER,
    AUTO_PUZZLE,
    MANUAL_PUZZLE,
}
