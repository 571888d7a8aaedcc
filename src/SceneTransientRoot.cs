/*
 * Lazily creates one empty GameObject named SceneTransientRoot at the world origin and returns it;
 * after it is destroyed, the next call makes a new one.
 */
using UnityEngine;

public class SceneTransientRoot : MonoBehaviour
{
    private static GameObject SceneTransientRootObject;

    void Awake()
    {
        this.enabled = false;
    }

    public static GameObject GetSceneTransientRoot()
    {
        if(SceneTransientRootObject == null)
        {
            SceneTransientRootObject = new GameObject("SceneTransientRoot");
            SceneTransientRootObject.transform.position = Vector3.zero;
        }

        return SceneTransientRootObject;
    }
}
