/*
 * Keeps a frame counter that starts at 1 and rises by one in each LateUpdate of one lazily created
 * component, so callers can compare GetTick values to tell whether frames have passed.
 */
using UnityEngine;

// 존재하면  매 Frame 업데이트를 담당하는 객체.
public class GameUpdatingTicker:MonoBehaviour
{
	static private GameUpdatingTicker	GameUpdatingTickerComponent;
	private int 						GameUpdatingTick = 1;
	
	/// <summary>
	/// The host object is created on the first call, so the counter only starts advancing after
	/// something has asked for it.
	/// </summary>
	static private GameUpdatingTicker GetGameUpdatingTicker()
	{
		if( null == GameUpdatingTickerComponent )
		{
			GameObject gameUpdatingTickerComponentObject = new GameObject("GameUpdatingTicker");
			GameUpdatingTickerComponent = gameUpdatingTickerComponentObject.AddComponent<GameUpdatingTicker>();
			AttackOnRootSingletone.AttachSingletoneObject(gameUpdatingTickerComponentObject);
		}
		return GameUpdatingTickerComponent;
	}
	
	void LateUpdate()
	{
		GameUpdatingTick++;
	}
	
	static public int GetTick()
	{
		return GetGameUpdatingTicker().GameUpdatingTick;
	}
}
