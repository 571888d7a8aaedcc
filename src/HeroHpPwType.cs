/// <summary>
/// Index of a reinforced status in DbCharacterInfo.part_levels (0 = part_power, 1 = part_health).
/// </summary>
public enum HeroHpPwType
{
    PW,
    HP,
}
