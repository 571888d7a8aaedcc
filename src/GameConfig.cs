using UnityEngine;

/// <summary>
/// Shared game settings read from the "GameConfig" prefab.
/// </summary>
public class GameConfig : MonoBehaviour
{
    public float Gravity;

    //
    // 파티 간 이동할 때, 속도는 거리에 걸려서 구간이 정해진다.
    //
    public Vector2 InterPartSpeedRange;

    public float VictoryFormationSpeed;

    //
    // 첫번째 파티에서 대결 하는 위치
    //
    public float FirstPartFightingDistanceX;

    //
    // Inter-part 이동 후, 대결 하는 위치
    //
    public float InterPartFightingDistanceX;

	//
	// Wave UI 가 보여질 위치
	//
	public float PreWaveUiDistanceX;
    /// <summary>
    /// Cached after the first find; returns null if the prefab is missing, and keeps retrying until
    /// it is found.
    /// </summary>
    public static GameConfig GetGameConfig()
    {
		// is exist, so return
		if ( GlobalGameConfig != null )
		{
			return GlobalGameConfig;
		}

		// create prefab
		ManualFactory factory = ManualFactory.GetFactory();
		GameObject prefabObject = factory.FindPrefab("GameConfig");
		if ( prefabObject == null )
		{
			return null;
		}

		// The component on the prefab asset itself is used, without instantiating it.
		GlobalGameConfig = prefabObject.GetComponent<GameConfig>();
		return GlobalGameConfig;
    }

    private static GameConfig GlobalGameConfig = null;
}
