using UnityEngine;

/// <summary>
/// One asset held by a ResourceFactory: its name, the loaded object, and the object as a prefab
/// GameObject (null when the asset is not a GameObject, e.g. an AnimationClip).
/// </summary>
public class PrefabInfo
{
    public string PrefabName = string.Empty;
    public Object BaseObject;

    public GameObject Prefab
    {
        get { return BaseObject as GameObject; }
    }
}
