/*
 * Reads damage ratio settings for each damage shape from a prefab component that the inspector
 * fills in. The first lookup finds that prefab through ManualFactory and caches it in a static
 * field. Entries in DamageShapeList are found by the enum's integer value, so the list order must
 * follow the enum order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkillDamageShapeManager : MonoBehaviour
{
    [Serializable]
    public class DamageShapeData
    {
        public SKILL_DAMAGE_SHAPE_TYPE DamageShapeType;		// damage shape type
        public float MainDamageRatio = 1.0f;                // 1.0f;    주몹 기준
        public float SplashDamageRatio = 0.0f;              // 0.0f;    보조몹 기준, 메인 몹이 없으면 원본기준으로 보조몹에게 적용된다.
    }

    private static SkillDamageShapeManager SkillDamageShapeManagerPrefab = null;
    public List<DamageShapeData> DamageShapeList = new List<DamageShapeData>();
    
    /// <summary>
    /// Returns null when the prefab cannot be found or the list is too short. For example, an enum
    /// value of 3 with only 3 entries falls past the end and yields null.
    /// </summary>
    public static DamageShapeData GetDamageShapeData(SKILL_DAMAGE_SHAPE_TYPE skillDamageType)
    {
        SkillDamageShapeManager skillDamageShapeManager = GetSkillDamageShapeManager();

        if (skillDamageShapeManager == null)
        {
            return null;
        }

        int skillIndex = (int)skillDamageType;

        if (skillIndex < skillDamageShapeManager.DamageShapeList.Count)
        {
            return skillDamageShapeManager.DamageShapeList[skillIndex];
        }

        return null;
    }

    public static SkillDamageShapeManager GetSkillDamageShapeManager()
    {
        // The factory is searched again on every call until a prefab is found; after that the
        // cached component is reused.
        if (SkillDamageShapeManagerPrefab == null)
        {
            SkillDamageShapeManagerPrefab = ManualFactory.GetFactory().FindPrefabComponent<SkillDamageShapeManager>("SkillDamageShapeManager");
        }

        return SkillDamageShapeManagerPrefab;
    }
}
