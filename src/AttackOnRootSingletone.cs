using UnityEngine;

/// <summary>
/// The one root object that lives across scene loads (DontDestroyOnLoad); singleton objects are
/// attached under it so they survive scene changes too.
/// </summary>
public class AttackOnRootSingletone
{
    public const string RootObjectName = "AttackOnRootSingletone";

    private static GameObject RootObject = null;

    /// <summary>
    /// Finds the root by name, making it on first use.
    /// </summary>
    private static GameObject GetRootObject()
    {
        if (RootObject == null)
        {
            RootObject = GameObject.Find(RootObjectName);
            if (RootObject == null)
            {
                RootObject = new GameObject(RootObjectName);
                Object.DontDestroyOnLoad(RootObject);
            }
        }
        return RootObject;
    }

    /// <summary>
    /// Moves the object under the root, keeping its local placement.
    /// </summary>
    public static void AttachSingletoneObject(GameObject singletoneObject)
    {
        if (singletoneObject == null)
        {
            return;
        }

        LocalTransformData.AttachKeepingLocal(singletoneObject.transform, GetRootObject().transform);
    }

    /// <summary>
    /// Destroys the singleton object of that name under the root, if there is one.
    /// </summary>
    public static void DestroySingletoneObject(string singletoneObjectName)
    {
        Transform singletoneTransform = GetRootObject().transform.Find(singletoneObjectName);
        if (singletoneTransform == null)
        {
            return;
        }

        Object.Destroy(singletoneTransform.gameObject);
    }
}
