/*
 * Keeps a per-scene registry from names to GameObjects behind static methods, lazily creating a
 * GameObject named SceneSystem to hold it. The instance is found through a static field; once
 * Unity destroys that object, as on a scene load, the null check builds a fresh one with an empty
 * registry.
 */
using UnityEngine;
using System.Collections.Generic;

//SceneSystem is scene depended.
public class SceneSystem : MonoBehaviour
{
    private static SceneSystem SceneSystemComponent;

    private Dictionary<string, GameObject> SystemObjects = new Dictionary<string, GameObject>();

    public static SceneSystem GetSceneSystem()
    {
        if(SceneSystemComponent == null)
        {
            GameObject newSceneSystem = new GameObject("SceneSystem");
            SceneSystemComponent = newSceneSystem.AddComponent<SceneSystem>();
        }

        return SceneSystemComponent;
    }

    public static void AddSystemObject(string objectName, GameObject systemObject)
    {
        SceneSystem foundSceneSystem = GetSceneSystem();
        
        if (foundSceneSystem != null)
        {
            // Dictionary.Add throws on a name already registered, so the old entry must be removed
            // first.
            foundSceneSystem.SystemObjects.Add(objectName, systemObject);
        }
    }

    public static void RemoveSystemObject(string objectName)
    {
        SceneSystem foundSceneSystem = GetSceneSystem();

        if (foundSceneSystem != null)
        {
            foundSceneSystem.SystemObjects.Remove(objectName);
        }
    }

    public static GameObject GetSystemObject(string objectName)
    {
        SceneSystem foundSceneSystem = GetSceneSystem();

        // An unknown name returns null rather than throwing.
        if (foundSceneSystem != null && foundSceneSystem.SystemObjects.ContainsKey(objectName))
        {
            return foundSceneSystem.SystemObjects[objectName];
        }

        return null;
    }

    public static T GetSystemObject<T>(string objectName) where T : Component
    {
        SceneSystem foundSceneSystem = GetSceneSystem();

        if (foundSceneSystem != null && foundSceneSystem.SystemObjects.ContainsKey(objectName))
        {
            GameObject foundGameObject = foundSceneSystem.SystemObjects[objectName];
            if (foundGameObject != null)
            {
                // Returns null when the registered object has no T component; a destroyed object
                // is caught by the null check above.
                T result = foundGameObject.GetComponent(typeof(T)) as T;
                return result;
            }
        }

        return null;
    }

    // Use this for initialization
    void Start()
    {
        // Disabled after setup, since the registry works through static calls rather than
        // per-frame callbacks.
        this.enabled = false;
    }
}
