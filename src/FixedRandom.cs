/// <summary>
/// Deterministic pseudo-random helpers built on 32-bit linear congruential steps, which wrap modulo
/// 2^32 under C#'s default unchecked arithmetic. GenNextSeed and GenBranchSeed advance a seed with
/// different constants. GenStateSeed mixes in a state index so one seed yields separate streams.
/// GetFixedRandom reduces a seed to 0..RandomRange−1, which is 0..9999 by default.
/// </summary>
public class FixedRandom
{
	public static uint FirstSeed = 1;
	public static int RandomRange = 10000;
	public static uint GenNextSeed(uint seed)
	{
		const uint a = 1103515245;
		const uint c = 12345;
		seed = a * seed + c;		// std.C-rand
		return seed;
	}

	public static uint GenBranchSeed(uint seed)
	{
		const uint a = 22695477;
		const uint c = 1;
		seed = a * seed + c;		// HRNG
		return seed;
	}

	public static uint GenStateSeed(uint seed, int stateIndex)
	{
		const uint a = 1103515245;
		const uint c = 12345;
		// Each index adds a different offset: index 0 adds 13579 and index 1 adds 27158, so states
		// sharing a seed get different results.
		seed = a * seed + (uint)( ((int) stateIndex + 1) * 13579) + c;		// std.C-rand
		return seed;
	}

	public static int GetFixedRandom(uint seed)
	{
		// Takes bits 16–30 of the seed, giving 0..32767; seed 0x00050000 gives 5, and 5 % 10000 =
		// 5.
		int shiftedSeed = (int)((seed>>16)%(32*1024));
		return (int) (shiftedSeed % RandomRange);
	}

	public static int GetFixedStateRandom(uint seed, int stateIndex)
	{
		return GetFixedRandom( GenStateSeed(seed, stateIndex) );
	}
};
