using UnityEngine;

/// <summary>
/// Item prefabs, each holding an Item (Resources folder "Item"). Items can also be addressed by
/// their index in the factory's list (FindPrefabIndex, then GetItem).
/// </summary>
public class ItemFactory : ResourceFactory
{
    private static ItemFactory FactoryInstance = null;

    private ItemFactory() : base("Item")
    {
    }

    public static ItemFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new ItemFactory();
        }
        return FactoryInstance;
    }

    public Item FindItem(string itemNameId)
    {
        return FindPrefabComponent<Item>(itemNameId);
    }

    /// <summary>
    /// Loads the item if needed; -1 when there is no item of that name. The index stays valid
    /// until the factory is cleared.
    /// </summary>
    public int FindPrefabIndex(string itemNameId)
    {
        if (FindItem(itemNameId) == null)
        {
            return -1;
        }
        return FindPrefabInfoIndex(itemNameId);
    }

    public Item GetItem(int prefabIndex)
    {
        GameObject prefab = Prefabs[prefabIndex].Prefab;
        if (prefab == null)
        {
            return null;
        }
        return prefab.GetComponent<Item>();
    }
}
