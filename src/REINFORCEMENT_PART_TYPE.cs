/// <summary>
/// The part a reinforcement raises. The value indexes DbCharacterInfo.part_levels
/// (0 = part_power, 1 = part_health); PART_MAX is the count.
/// </summary>
public enum REINFORCEMENT_PART_TYPE
{
    PART_POWER,
    PART_HEALTH,
    PART_MAX,
}
