using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Slows the battle while ultimate skills are directed: as long as at least one character is
/// directing, every other spawned character plays at UltimateSkillTimeScale (a directing speed
/// spell); when the last one ends, they all return to normal speed.
/// </summary>
public class UltimateSkillDirector : MonoBehaviour
{
    private static UltimateSkillDirector UltimateSkillDirectorInstance = null;

    public float UltimateSkillTimeScale = 0.2f;

    List<Character> DirectingCharacters = new List<Character>();
    List<Character> SlowedCharacters = new List<Character>();

    /// <summary>
    /// Made on first use in the current scene, like the other per-stage objects.
    /// </summary>
    public static UltimateSkillDirector GetUltimateSkillDirector()
    {
        if (UltimateSkillDirectorInstance == null)
        {
            GameObject directorObject = new GameObject("UltimateSkillDirector");
            UltimateSkillDirectorInstance = directorObject.AddComponent<UltimateSkillDirector>();
        }
        return UltimateSkillDirectorInstance;
    }

    void Awake()
    {
        // Works only when called; no per-frame work.
        enabled = false;
    }

    public void AddUltimateSkillTimeScale(Character directingCharacter)
    {
        DirectingCharacters.Add(directingCharacter);
        ApplyTimeScale();
    }

    /// <summary>
    /// Each Add is matched by one Remove; a character that added twice still directs after one.
    /// </summary>
    public void RemoveUltimateSkillTimeScale(Character directingCharacter)
    {
        DirectingCharacters.Remove(directingCharacter);
        ApplyTimeScale();
    }

    /// <summary>
    /// Slows whoever should be slow and not yet is, and restores whoever is slow and should not be.
    /// </summary>
    void ApplyTimeScale()
    {
        DirectingCharacters.RemoveAll(x => x == null);
        SlowedCharacters.RemoveAll(x => x == null);

        bool directing = DirectingCharacters.Count > 0;

        foreach (Character slowedCharacter in SlowedCharacters.ToArray())
        {
            if (directing == false || DirectingCharacters.Contains(slowedCharacter))
            {
                slowedCharacter.GetSpellManager().RemoveDirectingSpeedSpell();
                SlowedCharacters.Remove(slowedCharacter);
            }
        }

        if (directing == false)
        {
            return;
        }

        foreach (Character character in SpawnedCharacters.GetSpawnedCharacters().GetAllCharacters())
        {
            if (character == null || DirectingCharacters.Contains(character) || SlowedCharacters.Contains(character))
            {
                continue;
            }

            CharacterSpellManager spellManager = character.GetSpellManager();
            if (spellManager == null)
            {
                continue;
            }

            spellManager.AddDirectingSpeedSpell(UltimateSkillTimeScale);
            SlowedCharacters.Add(character);
        }
    }
}
