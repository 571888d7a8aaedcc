using UnityEngine;

/// <summary>
/// Character ID define
/// </summary>
public class CharacterIdDefine
{
    /// <summary>
    /// CHARACTER ID base.
    /// </summary>
    public const ulong COMPUTER_CHARACTER_ID_BASE = 100000000000L;

    /// <summary>
    /// COMPUTER character ID.
    /// </summary>
    public const ulong COMPUTER_CHARACTER0 = 100000000000L;
}
