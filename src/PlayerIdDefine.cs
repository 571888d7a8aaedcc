/*
 * Player id constants: 0 is undefined, computer players start at COMPUTER_PLAYER_ID_BASE, and any
 * id below that base, 0 included, counts as a human user.
 */
using System;

public class PlayerIdDefine
{
	public const UInt64 UndefinedPlayerId = 0;

	public const UInt64 COMPUTER_PLAYER_ID_BASE = 100000000000;
	public const UInt64 COMPUTER0 = (COMPUTER_PLAYER_ID_BASE + 0);
	public const UInt64 COMPUTER1 = (COMPUTER_PLAYER_ID_BASE + 1);
	public const UInt64 COMPUTER2 = (COMPUTER_PLAYER_ID_BASE + 2);
	public const UInt64 COMPUTER3 = (COMPUTER_PLAYER_ID_BASE + 3);

    public static bool IsUserPlayer(UInt64 playerId)
    {
        if (playerId < PlayerIdDefine.COMPUTER_PLAYER_ID_BASE)
        {
            return true;
        }

        return false;
    }
}
