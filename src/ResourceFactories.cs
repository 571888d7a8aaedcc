using System.Collections.Generic;

/// <summary>
/// Registry of every ResourceFactory created so far, found by folder or by factory class name
/// (e.g. "ManualFactory").
/// </summary>
public static class ResourceFactories
{
    private static List<ResourceFactory> Factories = new List<ResourceFactory>();

    public static void AddFactory(ResourceFactory resourceFactory)
    {
        if (Factories.Contains(resourceFactory) == false)
        {
            Factories.Add(resourceFactory);
        }
    }

    /// <summary>
    /// Null when no factory of that folder or class name has been created.
    /// </summary>
    public static ResourceFactory FindFactory(string factoryNameId)
    {
        return Factories.Find(x => x.GetType().Name == factoryNameId || x.GetFactoryFolder() == factoryNameId);
    }

    /// <summary>
    /// Called before a scene change: every factory drops the assets it holds, so the next scene
    /// loads only what it asks for.
    /// </summary>
    public static void RemoveOldResources()
    {
        foreach (ResourceFactory resourceFactory in Factories)
        {
            resourceFactory.Clear();
        }
    }
}
