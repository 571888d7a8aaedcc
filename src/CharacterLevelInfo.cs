using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Character level infomation.
/// </summary>
public class CharacterLevelInfo : MonoBehaviour
{
    /// <summary>
    /// Experience table, so any CharacterLevel Component shares 'Experiences' CharacterLevelInfo.
    /// </summary>
    public List<float> ExperienceCounts;

    public List<int> Experiences;

    public bool Initialized;

    /// <summary>
    /// Initialize Component.
    /// </summary>
    private void Awake()
    {
        // invisible it.
        enabled = false;
    }

    /// <summary>
    /// Normalized (0 - 1.0f) to Int (0 - 10000)
    /// </summary>
    /// <param name="floatExperience">float type experience.</param>
    /// <returns>int type experience.</returns>
    static int NormalizedExperienceToIntExperience(float floatExperience)
    {
        // Example: 0.12345 becomes 1234; values are floored, so small fractions below 0.0001 are
        // lost.
        return Mathf.FloorToInt(floatExperience * 10000.0f);
    }

    /// <summary>
    /// Compute 'derivedAccLevelExperiences' from 'ExperienceCounts'.
    /// </summary>
    /// <param name="derivedAccLevelExperiences">accumulated int experience per level.</param>
    private void ComputeDerivedExperiences(List<int> derivedAccLevelExperiences)
    {
        float accExperience = 0.0f;

        derivedAccLevelExperiences.Clear();

        // Each entry is a running total. Example: counts 0.1 and 0.2 give 1000 and 3000 (subject
        // to float rounding).
        for (int i = 0; i < ExperienceCounts.Count; i++) {
            accExperience += ExperienceCounts[i];

            int intExperience = NormalizedExperienceToIntExperience(accExperience);
            derivedAccLevelExperiences.Add(intExperience);
        }
    }

    public void CheckingInitialized()
    {
        List<int> deriviedExperiences = new List<int>();
        ComputeDerivedExperiences(deriviedExperiences);
        // Marks the table as initialized only when the stored Experiences still match what
        // ExperienceCounts produces, so edits to the counts are detected.
        Initialized = IsEqualList(deriviedExperiences, Experiences);
    }

    public bool IsInitialized()
    {
        return Initialized;
    }

    public void Initialize()
    {
        ComputeDerivedExperiences(Experiences);
        Initialized = true;
    }

    private bool IsEqualList(List<int> a, List<int> b)
    {
        if (a == null && b == null) {
            return true;
        }
        if (a == null || b == null) {
            return false;
        }
        if (a.Count != b.Count) {
            return false;
        }
        for (int i = 0; i < a.Count; i++) {
            if (a[i] != b[i]) {
                return false;
            }
        }
        return true;
    }
}
