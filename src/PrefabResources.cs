/*
 * Keeps a list of prefab objects, optionally refilled from the Resources path in FamilyName, and
 * hands each non-null one to a ResourceFactory.
 */
using System.Collections.Generic;

using UnityEngine;

public class PrefabResources : MonoBehaviour
{
    public bool LoadAllFromFolder = false;

    public string FamilyName = string.Empty;

    public List<Object> Prefabs = new List<Object>();

    /// <summary>
    /// Returns null and leaves Prefabs untouched when folder loading is off; otherwise it replaces
    /// the list with the non-null loaded objects.
    /// </summary>
    public List<Object> LoadAll()
    {
        if(LoadAllFromFolder == false)
        {
            return null;
        }

        Object[] loadedResources = Resources.LoadAll(FamilyName);
        
        Prefabs.Clear();

        foreach (Object prefab in loadedResources)
        {
            if (prefab != null)
            {
                Prefabs.Add(prefab);
            }
        }

        return Prefabs;
    }

    public void ResolveToFactory(ResourceFactory resourceFactory)
    {
        foreach (Object prefab in Prefabs)
        {
            if (prefab == null)
            {
                continue;
            }

            resourceFactory.AddObject(prefab);
        }
    }
}
