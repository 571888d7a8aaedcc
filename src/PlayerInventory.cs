/// <summary>
/// Names of what a player's characters hold.
/// </summary>
public class PlayerInventory
{
    /// <summary>
    /// Reinforced parts of a character; the value indexes DbCharacterInfo.part_levels.
    /// </summary>
    public enum CHARACTER_PART_IDS
    {
        HEAD,
        BODY,
    }
}
