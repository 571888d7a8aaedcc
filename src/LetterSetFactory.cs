using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Keeps one measured instance of each letter set prefab, shared by every text that draws with it.
/// </summary>
public class LetterSetFactory
{
    private static Dictionary<string, GameObject> RegisteredLetterSets = new Dictionary<string, GameObject>();

    /// <summary>
    /// Returns the registered instance of the prefab, making it on first use: the copy measures its
    /// letters (GuiLetterSet.InitChildLetters) while active and is then hidden. A copy destroyed by
    /// a scene change is made again.
    /// </summary>
    public static GameObject StaticRegisterLetterSet(GameObject letterSetPrefab)
    {
        if (letterSetPrefab == null)
        {
            return null;
        }

        GameObject letterSetObject;
        if (RegisteredLetterSets.TryGetValue(letterSetPrefab.name, out letterSetObject) && letterSetObject != null)
        {
            return letterSetObject;
        }

        letterSetObject = GameObject.Instantiate(letterSetPrefab) as GameObject;
        letterSetObject.name = letterSetPrefab.name;
        letterSetObject.SetActive(true);

        GuiLetterSet letterSet = letterSetObject.GetComponent<GuiLetterSet>();
        if (letterSet != null)
        {
            letterSet.InitChildLetters();
        }
        letterSetObject.SetActive(false);

        RegisteredLetterSets[letterSetPrefab.name] = letterSetObject;
        return letterSetObject;
    }
}
