using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Finds the scene's single object of a tag (e.g. "MainCamera", "GuiCamera", "SceneEnter") and
/// remembers it until it is destroyed.
/// </summary>
public class TagFactory
{
    private static Dictionary<string, GameObject> NamedObjects = new Dictionary<string, GameObject>();

    /// <summary>
    /// The object tagged with the name, else the object of that name; null when there is neither.
    /// </summary>
    public static GameObject GetNamedObject(string objectName)
    {
        GameObject namedObject;
        if (NamedObjects.TryGetValue(objectName, out namedObject) && namedObject != null)
        {
            return namedObject;
        }

        namedObject = GameObject.FindGameObjectWithTag(objectName);
        if (namedObject == null)
        {
            namedObject = GameObject.Find(objectName);
        }

        if (namedObject != null)
        {
            NamedObjects[objectName] = namedObject;
        }
        return namedObject;
    }
}
