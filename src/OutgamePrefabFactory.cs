using UnityEngine;

/// <summary>
/// Prefabs of the menus outside battle: dialogs, icons, list lines (Resources folder "OutgamePrefab").
/// </summary>
public class OutgamePrefabFactory : ResourceFactory
{
    private static OutgamePrefabFactory FactoryInstance = null;

    private OutgamePrefabFactory() : base("OutgamePrefab")
    {
    }

    public static OutgamePrefabFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new OutgamePrefabFactory();
        }
        return FactoryInstance;
    }
}
