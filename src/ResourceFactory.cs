using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Base of the factories: hands out the assets of one Resources folder by name. An asset is loaded
/// from "&lt;folder&gt;/&lt;name&gt;" the first time it is asked for and kept until Clear, so later
/// lookups of the same name return the same object.
/// </summary>
public class ResourceFactory
{
    private string FactoryFolder;

    private List<PrefabInfo> LoadedPrefabs = new List<PrefabInfo>();

    /// <summary>
    /// Registers the new factory with ResourceFactories under its folder.
    /// </summary>
    public ResourceFactory(string factoryFolder)
    {
        FactoryFolder = factoryFolder;
        ResourceFactories.AddFactory(this);
    }

    public string GetFactoryFolder()
    {
        return FactoryFolder;
    }

    /// <summary>
    /// Every asset this factory holds, in the order it was loaded.
    /// </summary>
    public List<PrefabInfo> Prefabs
    {
        get { return LoadedPrefabs; }
    }

    public List<PrefabInfo> GetAllPrefabs()
    {
        return LoadedPrefabs;
    }

    /// <summary>
    /// Keeps a loaded asset under its name; an asset of a name already held is ignored.
    /// </summary>
    public void AddObject(Object baseObject)
    {
        if (baseObject == null)
        {
            return;
        }

        if (FindPrefabInfoIndex(baseObject.name) != -1)
        {
            return;
        }

        PrefabInfo prefabInfo = new PrefabInfo();
        prefabInfo.PrefabName = baseObject.name;
        prefabInfo.BaseObject = baseObject;
        LoadedPrefabs.Add(prefabInfo);
    }

    /// <summary>
    /// The held asset of that name, or null when it has not been loaded yet.
    /// </summary>
    public Object FindExistingObject(string prefabName)
    {
        int index = FindPrefabInfoIndex(prefabName);
        if (index == -1)
        {
            return null;
        }
        return LoadedPrefabs[index].BaseObject;
    }

    protected int FindPrefabInfoIndex(string prefabName)
    {
        return LoadedPrefabs.FindIndex(x => x.PrefabName == prefabName);
    }

    /// <summary>
    /// Loads the asset from the folder and keeps it; null when Resources has nothing of that name.
    /// </summary>
    private Object LoadObject(string prefabName)
    {
        Object loadedObject = Resources.Load(FactoryFolder + "/" + prefabName);
        if (loadedObject == null)
        {
            return null;
        }

        AddObject(loadedObject);
        return FindExistingObject(loadedObject.name);
    }

    private Object FindObject(string prefabName)
    {
        Object existingObject = FindExistingObject(prefabName);
        if (existingObject != null)
        {
            return existingObject;
        }
        return LoadObject(prefabName);
    }

    public GameObject LoadPrefab(string prefabName)
    {
        return LoadObject(prefabName) as GameObject;
    }

    /// <summary>
    /// The prefab asset itself (not a copy); callers that change it change it for everyone.
    /// </summary>
    public GameObject FindPrefab(string prefabName)
    {
        return FindObject(prefabName) as GameObject;
    }

    /// <summary>
    /// The component T on the prefab's root, or null when the prefab or the component is missing.
    /// </summary>
    public T FindPrefabComponent<T>(string prefabName) where T : Component
    {
        GameObject prefab = FindPrefab(prefabName);
        if (prefab == null)
        {
            return null;
        }
        return prefab.GetComponent<T>();
    }

    /// <summary>
    /// A new instance of the prefab in the scene, or null when the prefab is missing.
    /// </summary>
    public GameObject CreatePrefab(string prefabName)
    {
        GameObject prefab = FindPrefab(prefabName);
        if (prefab == null)
        {
            return null;
        }
        return GameObject.Instantiate(prefab) as GameObject;
    }

    /// <summary>
    /// Loads every asset of the folder and returns them (assets already held are reused).
    /// </summary>
    public List<PrefabInfo> LoadAll()
    {
        List<PrefabInfo> folderPrefabs = new List<PrefabInfo>();

        Object[] loadedObjects = Resources.LoadAll(FactoryFolder);
        foreach (Object loadedObject in loadedObjects)
        {
            if (loadedObject == null)
            {
                continue;
            }

            AddObject(loadedObject);
            folderPrefabs.Add(LoadedPrefabs[FindPrefabInfoIndex(loadedObject.name)]);
        }

        return folderPrefabs;
    }

    /// <summary>
    /// Drops every held asset; the next lookups load them again.
    /// </summary>
    public virtual void Clear()
    {
        LoadedPrefabs.Clear();
    }

    /// <summary>
    /// The clip of the AnimationClipObject prefab of that name; null when the folder holds no clip of that name.
    /// </summary>
    public AnimationClip FindAnimationClip(string animationName)
    {
        AnimationClipObject clipObject = FindPrefabComponent<AnimationClipObject>(animationName);
        if (clipObject == null)
        {
            return null;
        }
        return clipObject.AnimationClip;
    }
}
