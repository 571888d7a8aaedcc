using UnityEngine;

/// <summary>
/// Single prefabs the code asks for by fixed name: configs, schemas, managers (Resources folder "Manual").
/// </summary>
public class ManualFactory : ResourceFactory
{
    private static ManualFactory FactoryInstance = null;

    private ManualFactory() : base("Manual")
    {
    }

    public static ManualFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new ManualFactory();
        }
        return FactoryInstance;
    }

    /// <summary>
    /// A new instance of the named manual prefab, or null when there is none.
    /// </summary>
    public static GameObject CreateManualObject(string prefabName)
    {
        return GetFactory().CreatePrefab(prefabName);
    }
}
