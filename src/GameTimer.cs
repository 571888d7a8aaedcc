using UnityEngine;

public class GameTimer
{
	/// <summary>
	/// Kept non-zero so that GetUnscaledDeltaTime passes time through until SetPause(true) is
	/// called.
	/// </summary>
	static private float	PauseTimeScale = 1;	// 0이 아닌 값으로 초기화.
	static private float	GameTimeScale = 1;
    
    static public void SetTimeScale( float timeScale )
    {
		// The requested scale is stored separately so that unpausing can restore it instead of
		// resetting to 1.
		GameTimeScale = timeScale;
		if( PauseTimeScale != 0 )
		{
			Time.timeScale = timeScale;
		}
	}

	// 현재 TimeScale에 영향을 받지 않는 DeltaTime을 반환한다.
	// 현재 Pause 상태라면 0을 반환한다.
	static public float GetUnscaledDeltaTime()
	{
		// PauseTimeScale is only ever 0 or 1, so this gives the raw unscaled delta or zero.
		return Time.unscaledDeltaTime * PauseTimeScale;
	}
	
	static public void SetPause( bool bPause )
	{
		if( bPause )
		{
			PauseTimeScale = 0;
			Time.timeScale = 0;
		}
		else
		{
			PauseTimeScale = 1;
			// Restores the last value passed to SetTimeScale; a scale set while paused is held
			// until this point.
			Time.timeScale = GameTimeScale;
		}
	}

	static public bool IsPause()
	{
		if( PauseTimeScale == 0 )
		{
			return true;
		}
		return false;
	}
	
	// 정지돼도 TimeScale의 영향을 받지 않는 Timer를 만든다.
	static public GameObject CreateTimerEvent( float timeLength )
	{
		GameObject timer = new GameObject();
		DestroyAfterObject destroy = timer.AddComponent<DestroyAfterObject>();
		// With unscaled time, the timer keeps running even though SetPause sets Time.timeScale to
		// 0.
		destroy.SetDeltaTimeIsUnscaled(true);
		destroy.DestroyAfterTime = timeLength;
		return timer;
	}
}
