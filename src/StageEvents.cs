/*
 * Spawns stage event prefabs by name. Each static method passes one fixed prefab name to
 * EventCommander.SpawnPrefabEvent and returns whatever comes back, with no checks or setup of its
 * own. Any work on the spawned event, and handling of a spawn that yields nothing, is up to the
 * caller. The class holds no state.
 */
using UnityEngine;

public class StageEvents
{
    /// <summary>
    /// The three fade methods differ only in the prefab name, which is passed on verbatim and so
    /// must match the prefab's registered name exactly.
    /// </summary>
    public static GameObject SpawnStageEvent_PartFadeOutUi()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_PartFadeOutUi");
        
        return spawnedObject;
    }

    public static GameObject SpawnStageEvent_PartFadeBlackUi()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_PartFadeBlackUi");

        return spawnedObject;
    }

    public static GameObject SpawnStageEvent_PartFadeInUi()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_PartFadeInUi");

        return spawnedObject;
    }

    /// <summary>
    /// Every result alarm is a separate prefab, and the method is chosen by the caller, not here.
    /// </summary>
    public static GameObject SpawnStageEvent_ResultAlarmStageClearUi()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_ResultAlarmStageClearUi");

        return spawnedObject;
    }

    public static GameObject SpawnStageEvent_ResultAlarmAllWaveClearUi()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_ResultAlarmAllWaveClearUi");

        return spawnedObject;
    }

    public static GameObject SpawnStageEvent_ResultAlarmBossClearUi()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_ResultAlarmBossClearUi");

        return spawnedObject;
    }

    public static GameObject SpawnStageEvent_ResultAlarmTroopClearUi()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_ResultAlarmTroopClearUi");

        return spawnedObject;
    }

    public static GameObject SpawnStageEvent_ResultAlarmStageFailedUi()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_ResultAlarmStageFailedUi");

        return spawnedObject;
    }

    /// <summary>
    /// Like the other failure alarms, this only spawns the prefab; stopping or pausing play is not
    /// done in this method.
    /// </summary>
    public static GameObject SpawnStageEvent_ResultAlarmWaveFailedUi()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_ResultAlarmWaveFailedUi");

        return spawnedObject;
    }

    public static GameObject SpawnStageEvent_ResultAlarmTroopFailedUi()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_ResultAlarmTroopFailedUi");

        return spawnedObject;
    }

    public static GameObject SpawnStageEvent_ResultAlarmTimeOverUi()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_ResultAlarmTimeOverUi");

        return spawnedObject;
    }

    /// <summary>
    /// The four result screens are separate prefabs told apart only by the name suffix; this class
    /// never chooses between them.
    /// </summary>
    public static GameObject SpawnStageEvent_StageResultUi_Adventure()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_StageResultUi_Adventure");

        return spawnedObject;
    }

    public static GameObject SpawnStageEvent_StageResultUi_Infinite()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_StageResultUi_Infinite");

        return spawnedObject;
    }

    public static GameObject SpawnStageEvent_StageResultUi_Troop()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_StageResultUi_Troop");

        return spawnedObject;
    }

    public static GameObject SpawnStageEvent_StageResultUi_Raid()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_StageResultUi_Raid");

        return spawnedObject;
    }


    /// <summary>
    /// Returns the spawned object directly so the caller can keep or destroy it.
    /// </summary>
    public static GameObject SpawnStageEvent_BossWarning()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_BossWarning");

        return spawnedObject;
    }

    public static GameObject SpawnStageEvent_StageClearRewardUi()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_StageClearRewardUi");

        return spawnedObject;
    }

    /// <summary>
    /// Spawning this prefab is all that happens here; any ending of the stage has to come from the
    /// prefab or the caller.
    /// </summary>
    public static GameObject SpawnStageEvent_EndStage()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_EndStage");

        return spawnedObject;
    }

    public static GameObject SpawnStageEvent_OpenCharacterUi()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("StageEvent_OpenCharacterUi");

        return spawnedObject;
    }

    /// <summary>
    /// Names with TroopBattleEvent and InfiniteBattleEvent prefixes go through the same call as the
    /// StageEvent ones, so all prefixes share one lookup.
    /// </summary>
    public static GameObject SpawnTroopBattleEvent_CameraSweep()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("TroopBattleEvent_CameraSweep");

        return spawnedObject;
    }

    public static GameObject SpawnInfiniteBattleEvent_TimeOutWaveUi()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("InfiniteBattleEvent_TimeOutWaveUi");

        return spawnedObject;
    }

    /// <summary>
    /// Adding another event means copying one of these methods with a new prefab name; nothing else
    /// has to be registered.
    /// </summary>
    public static GameObject SpawnInfiniteBattleEvent_CameraSweep()
    {
        GameObject spawnedObject =
        EventCommander.SpawnPrefabEvent("InfiniteBattleEvent_CameraSweep");

        return spawnedObject;
    }
}
