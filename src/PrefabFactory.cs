using UnityEngine;

/// <summary>
/// Prefabs of the stage's effects and UI (Resources folder "Prefab").
/// </summary>
public class PrefabFactory : ResourceFactory
{
    private static PrefabFactory FactoryInstance = null;

    private PrefabFactory() : base("Prefab")
    {
    }

    public static PrefabFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new PrefabFactory();
        }
        return FactoryInstance;
    }
}
