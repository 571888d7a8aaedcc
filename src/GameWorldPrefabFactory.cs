using UnityEngine;

/// <summary>
/// Prefabs placed in the battle world: bubbles, hp bars, glows, colliders (Resources folder "GameWorldPrefab").
/// </summary>
public class GameWorldPrefabFactory : ResourceFactory
{
    private static GameWorldPrefabFactory FactoryInstance = null;

    private GameWorldPrefabFactory() : base("GameWorldPrefab")
    {
    }

    public static GameWorldPrefabFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new GameWorldPrefabFactory();
        }
        return FactoryInstance;
    }
}
