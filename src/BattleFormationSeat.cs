/*
 * Gives a formation seat the index of its left battle line.
 */
using UnityEngine;

public class BattleFormationSeat : MonoBehaviour
{
	public const string BattleFormationSeatNamePrefix = "Seat";

    public int LineId = 0;
}
