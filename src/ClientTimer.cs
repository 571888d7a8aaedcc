/*
 * Measures elapsed seconds against Time.unscaledTime, so time scale changes have no effect.
 */
using UnityEngine;

public class ClientTimer {

	/// <summary>
	/// Minus one year in seconds; a start time set to this reads as more than a year old.
	/// </summary>
	public const float OLD_CLIENT_TIME = - 365.0f * 24.0f * 3600.0f;

	public static float GetPastTime( float startingClientTime, float currentClientTime )
	{
		float PastTime = currentClientTime - startingClientTime;

		return PastTime;
	}

	public static float GetPastTime( float startingClientTime )
	{
		float CurrentClientTime = Time.unscaledTime;

		return GetPastTime( startingClientTime, CurrentClientTime );
	}
}
