/*
 * Holds spawn settings for one character, edited in the inspector, and converts them into a
 * LevelDesign.SpawnData record. ToSpawnData copies the public scalar fields and stores the AI
 * prefab by name. It also pairs the two level lists index by index into SpawnLevelData entries.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SpawnPoint : MonoBehaviour
{
    public enum SPWN_STATE_TYPE
    {
        SPWN_STATE_NORMAL = 0,
        SPWN_STATE_LEVEL_BOSS,
        SPWN_STATE_FULL_BOSS,
    }
    
    public SPWN_STATE_TYPE SpawnStateType = SPWN_STATE_TYPE.SPWN_STATE_NORMAL;
    public string CharacterName;
    public int SpawnRepeatCount = 1;
    public bool IsStandingSpawn = false;
    public int SpawnLine = -1;
    public int StageIconIndex = -1;
    public bool IsBoss = false;

    // SpawnData 사용을 위해서는 꼭 필요함.
    public GameObject AiPrefab = null;

    #region Character Param

    long Pw = 0;
    long Hp = 1;
    int Speed = 100;
    float CharacterState = 0.0f;
    float CharacterLevel = 1.0f;

    #endregion
    #region PuzzleAI Param

    Vector3 SeatedPosition = Vector3.zero;
    int SeatedSpawnLine = -1;
    #endregion

    #region LevelListData 

    public List<int> StarLevels = new List<int>();
    public List<int> CharacterLevels = new List<int>();
    #endregion

    /*==================================================================================================*/
    public LevelDesign.SpawnData ToSpawnData()
    {
        LevelDesign.SpawnData sd = new LevelDesign.SpawnData();
        sd.SpawnStateType = SpawnStateType;
        sd.CharacterName = CharacterName;
        sd.SpawnRepeatCount = SpawnRepeatCount;
        sd.SpawnLine = SpawnLine;
        sd.IsStandingSpawn = IsStandingSpawn;
        sd.StageIconIndex = StageIconIndex;
        sd.IsBoss = IsBoss;

        if(AiPrefab != null)
        {
            sd.AiPrefab = AiPrefab.name;
        }
        else
        {
            sd.AiPrefab = string.Empty;
        }

        // Produces one entry per index of the longer list and fills missing values with 0. For
        // example, StarLevels [1,2,3] and CharacterLevels [10] give (1,10), (2,0) and (3,0).
        int count = Mathf.Max(StarLevels.Count, CharacterLevels.Count);
        for(int i = 0; i < count; ++i)
        {
            LevelDesign.SpawnLevelData levelData = new LevelDesign.SpawnLevelData();

            if(i < StarLevels.Count)
            {
                levelData.StarLevel = StarLevels[i];
            }
            else
            {
                levelData.StarLevel = 0;
            }

            if(i < CharacterLevels.Count)
            {
                levelData.CharacterLevel = CharacterLevels[i];
            }
            else
            {
                levelData.CharacterLevel = 0;
            }

            // Entries are appended in index order, so the list order matches the source lists.
            sd.SpawnLevels.Add(levelData);
        }

        return sd;
    }
}
