/*
 * Builds a list of seat numbers from 0 to n-1 and shuffles it in place, giving a random
 * permutation.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomUtil
{
	public RandomUtil()
	{
	}

	static public void InitSeats(List<int> seats,int fullSeatsCount)
	{
		seats.Clear();

		for(int i=0;i<fullSeatsCount;i++)
		{
			seats.Add(i);
		}
	}

	static public void ShuffleSeats(List<int> seats)
	{
		for(int i=0;i<seats.Count;i++)
		{
			// Random.Range with int arguments excludes the max, so the index lies in [i, Count-1].
			// With 3 seats, i=0 picks from 0 to 2, and i=2 always swaps with itself.
			int otherIndex = Random.Range(i,seats.Count);

			int otherSeat = seats[otherIndex];

			seats[otherIndex] = seats[i];

			seats[i] = otherSeat;

		}
	}
}
