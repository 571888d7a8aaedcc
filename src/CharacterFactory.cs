/*
 * Keeps one shared factory over the "Character" resources, built on the first GetFactory call, and
 * finds the CharacterInfo component on a named prefab through the base class's
 * FindPrefabComponent.
 */
using UnityEngine;

/// <summary>
/// Character prefabs, each holding a CharacterInfo (Resources folder "Character").
/// </summary>
public class CharacterFactory : ResourceFactory
{
    private static CharacterFactory FactoryInstance = null;

    private CharacterFactory() : base("Character")
    {
    }

    public static CharacterFactory GetFactory()
    {
        // The first call builds the factory, and every later call returns that same object.
        if (FactoryInstance == null)
        {
            FactoryInstance = new CharacterFactory();
        }
        return FactoryInstance;
    }

    public CharacterInfo FindCharacterInfo(string characterInfoName)
    {
        return FindPrefabComponent<CharacterInfo>(characterInfoName);
    }
}
