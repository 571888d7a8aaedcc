/*
 * Turns a scene hierarchy of design objects into LevelDesign data and then into server-rule JSON.
 * The expected tree is this object, then one child per battle with LevelDesign_Battle, then
 * chapters with LevelDesign_Chapter, then stages named Stage1 upward with LevelDesign_Stage, then
 * parts, then spawn points. MakeLevelDesign_Battles starts the walk, and each Make method builds
 * one level by reading its component and recursing into the children. MakeServerRule and
 * PrintLevelDesign export the result, PrintMonsters renders it as text, and SetLastCharacterAsIcon
 * writes back into the hierarchy instead of reading it.
 */
using System.Collections.Generic;
using UnityEngine;

//클라이언트의 정보를 서버로 다시 넘겨주는 클래스
public class LevelDesign_Game : MonoBehaviour
{
    public void PrintLevelDesign()
    {
        LevelDesign levelDesign = MakeLevelDesign_Battles();
        JSONObject battleJson = levelDesign.ExportToServerRule();
        // The exported JSON is turned into text and written to the Unity console log.
        string txtString = battleJson.print(true);
        Debug.Log(txtString);
    }

    public string PrintMonsters()
    {
        Transform monsterStatusTransform = transform.parent.Find("monster_status");
        rule_levels_monster_status monsterStatus = monsterStatusTransform.gameObject.GetComponent<rule_levels_monster_status>();

        LevelDesign levelDesign = MakeLevelDesign_Battles();


        string printMonster = string.Empty;
         // battle(계급) 추출
        foreach (LevelDesign.BattleData battleData in levelDesign.Battles)
        {
            printMonster += "\n**** " + battleData.BattleId + " ***\n";

            // The difficulty count comes from the first chapter's ChapterLevels, so each battle
            // needs at least one chapter, and every chapter is read with those same difficulty
            // indices.
            for (int diffLv = 0; diffLv < battleData.Chapters[0].ChapterLevels.Count; diffLv++)
            {
                printMonster += "\n[ difficulty level = " + diffLv + " ] \n";

                // chapter 추출
                foreach (LevelDesign.ChapterData chapterData in  battleData.Chapters)
                {
                    printMonster += "\n--- " + chapterData.ChapterId + " ---\n";

                    // stage 추출
                    List<LevelDesign.StageData> stageList = chapterData.GetStages();
                    foreach (LevelDesign.StageData stageData in stageList)
                    {
                        printMonster += "\nstage: " + stageData.StageId + "\n";

                        // part 추출
                        for (int partIdx = 0; partIdx < stageData.StageParts.Count; partIdx++)
                        {
                            // partIdx is 0-based, so the first part prints as part0.
                            LevelDesign.StagePartData partData = stageData.StageParts[partIdx];
                            printMonster += "  part" + partIdx + ":\n";

                            // spawn 추출
                            foreach (LevelDesign.SpawnData spawnData in partData.SpawnedList)
                            {
                                // Each spawn is listed SpawnRepeatCount times, using the level
                                // GetCharacterLevel gives for the current difficulty index; a
                                // count of zero or less prints nothing.
                                for (int i = 0; i < spawnData.SpawnRepeatCount; i++)
                                {
                                    printMonster += "    Lv" + spawnData.GetCharacterLevel(diffLv) + " " + spawnData.CharacterName + "\n";
                                }
                            }
                        }
                    }                  
                }
            }          
        }

        return printMonster;
    }

    public void SetLastCharacterAsIcon()
    {
        // Walks the battle, chapter and stage children directly, so it relies on the same tree
        // layout as the export.
        foreach (Transform battleChild in transform)
        {
            foreach (Transform chapterChild in battleChild)
            {
                foreach (Transform stageChild in chapterChild)
                {
                    if (stageChild.childCount <= 0)
                        continue;

                    // Only the stage's last child, its final part, is used; stages with no
                    // children are skipped above.
                    Transform parts = stageChild.GetChild(stageChild.childCount - 1);
                    int count = 0;
                    foreach (Transform spawnTransform in parts)
                    {
                        SpawnPoint spawn = spawnTransform.gameObject.GetComponent<SpawnPoint>();
                        if (spawn != null)
                        {
                            // Numbers SpawnPoint children 0, 1, 2 and 3 in child order and stops
                            // after the fourth; children without a SpawnPoint neither get an index
                            // nor use up a slot.
                            spawn.StageIconIndex = count;
                            count++;
                            if (3 < count)
                                break;
                        }
                    }
                }
            }
        }
    }

    public JSONObject MakeServerRule()
    {
        LevelDesign levelDesign = MakeLevelDesign_Battles();

        JSONObject battleJson = levelDesign.ExportToServerRule();
        return battleJson;
    }

    //BattleData를 만든다.
    public LevelDesign MakeLevelDesign_Battles()
    {
        // Each direct child is treated as a battle, in hierarchy order.
        LevelDesign levelDesign = new LevelDesign();
        // battle(계급) 추출
        foreach (Transform battleChild in transform)
        {
            LevelDesign.BattleData battleData = MakeLevelDesign_Battle(battleChild);
            levelDesign.Battles.Add(battleData);
        }
        return levelDesign;
    }

    private static LevelDesign.BattleData MakeLevelDesign_Battle(Transform battleTransform)
    {
        LevelDesign.BattleData battleData = new LevelDesign.BattleData();
        // BattleId comes from the GameObject name; a child without LevelDesign_Battle yields null.
        battleData.BattleId = battleTransform.name;

        LevelDesign_Battle chapterScript = battleTransform.gameObject.GetComponent<LevelDesign_Battle>();
        if (chapterScript == null)
            return null;

        battleData.EntryUserLevel = chapterScript.EntryUserLevel;
        battleData.EntryTicketItem = chapterScript.EntryTicketItem;
        // Teams, hero refactors, scenarios and balance info are added through their Duplicate();
        // HeroDifficultyFactorRange is a Vector2 and is copied by value.
        foreach (LevelDesign.BattleTeam owner in chapterScript.BattleTeams)
        {
            battleData.BattleTeams.Add(owner.Duplicate());
        }

        battleData.BattleBoxNameId = chapterScript.BattleBoxNameId;
        battleData.UseBattlePoint = chapterScript.UseBattlePoint;
        battleData.MonsterHpRefactor = chapterScript.MonsterHpRefactor;
        battleData.MonsterPwRefactor = chapterScript.MonsterPwRefactor;
        battleData.OnBattleBalanceStatusInfo = chapterScript.OnBattleBalanceStatusInfo.Duplicate();
        battleData.ContinuousChapters = chapterScript.ContinuousChapters;
        battleData.RewardUiType = chapterScript.RewardUiType;
        battleData.StageNoUiType = chapterScript.StageNoUiType;
        battleData.UiEventWave = chapterScript.UiEventWave;
        battleData.UiEventLastPartWarning = chapterScript.UiEventLastPartWarning;
        battleData.UiShowBossHeadHpBar = chapterScript.UiShowBossHeadHpBar;
        battleData.UiShowStageDifficulty = chapterScript.UiShowStageDifficulty;
        battleData.ServerUseClearedIndex = chapterScript.ServerUseClearedIndex;
        battleData.OnStartingCreatureAp = chapterScript.OnStartingCreatureAp;
        battleData.OnStartingBlockCount = chapterScript.OnStartingBlockCount;
        battleData.HeroDifficultyFactorRange = chapterScript.HeroDifficultyFactorRange;
        for (int i = 0; i < chapterScript.HeroHpPwRefactors.Count; i++)
            battleData.HeroHpPwRefactors.Add(chapterScript.HeroHpPwRefactors[i].Duplicate());
        for (int i = 0; i < chapterScript.Scenarios.Count; i++)
            battleData.Scenarios.Add(chapterScript.Scenarios[i].Duplicate());

        // Every child of the battle object becomes a chapter, in hierarchy order.
        foreach (Transform chapterTranform in battleTransform)
        {
            LevelDesign.ChapterData chapterData = MakeLevelDesign_Chapter(chapterTranform);
            battleData.Chapters.Add(chapterData);
        }

        return battleData;
    }

    /// <summary>
    /// Public and static so that LevelDesign_Chapter can export a single chapter with the same
    /// logic used for whole battles.
    /// </summary>
    public static LevelDesign.ChapterData MakeLevelDesign_Chapter(Transform chapterTransform)
    {
        LevelDesign_Chapter chapterScript = chapterTransform.gameObject.GetComponent<LevelDesign_Chapter>();

        LevelDesign.ChapterData chapterData = new LevelDesign.ChapterData();
        chapterData.ChapterId = chapterTransform.name;
        chapterData.EntryBattlePoint = chapterScript.EntryBattlePoint;
        foreach (LevelDesign.ChapterLevelData owner in chapterScript.Levels)
        {
            chapterData.ChapterLevels.Add(owner.Duplicate());
        }

        // Stage objects are fetched by name, not by child position: index 0 looks up Stage1 and is
        // stored as IndexId 0, so StageData numbering is 0-based while object names are 1-based.
        for (int stageIndex = 0; stageIndex < chapterTransform.childCount; ++stageIndex)
        {
            int stageChildIndex = stageIndex + 1;
            string stageString = "Stage" + stageChildIndex;
            Transform stageTransform = chapterTransform.Find(stageString);
            LevelDesign.StageData stageData = MakeLevelDesign_Stage(stageTransform, stageIndex);
            chapterData.AddStageData(stageData);
        }

        return chapterData;
    }

    //스테이지에 대한 정보를 만든다.
    private static LevelDesign.StageData MakeLevelDesign_Stage(Transform stageTransform, int stageIndexId)
    {
        LevelDesign.StageData stageData = new LevelDesign.StageData();
        stageData.StageId = stageTransform.name;
        stageData.IndexId = stageIndexId;
        LevelDesign_Stage stageScript = stageTransform.gameObject.GetComponent<LevelDesign_Stage>();
        stageData.IsBossStage = stageScript.IsBossStage;
        stageData.TicketCost = stageScript.TicketCost;
        stageData.MapName = stageScript.MapName;
        stageData.PlusMonsterAbility = stageScript.PlusMonsterAbility;
        stageData.FakedUserGpRange = stageScript.FakedUserGpRange;

        // MapTitle is set only when the stage has a MultiLangText with a "title" target; otherwise
        // it keeps whatever StageData starts it with.
        MultiLangText multiLangText = stageTransform.gameObject.GetComponent<MultiLangText>();
        if(multiLangText != null)
        {
            MultiLanguage.TargetMultiText targetMultiText = multiLangText.FindTargetMultiText("title");
            if(targetMultiText != null)
            {
                stageData.MapTitle = targetMultiText.Duplicate();
            }
        }

        // A new list is built so that StageData does not share the component's list; Vector2
        // elements are values, so later edits to the component do not reach the export.
        stageData.LevelsDropItemStarRange = new List<Vector2>(stageScript.LevelsDropItemStarRange);
        foreach (LevelDesign.DropItemSlot dropItem in stageScript.DropItemSlots)
        {
            stageData.DropItemSlots.Add(dropItem.Duplicate());
        }
        foreach (LevelDesign.PlayerReward item in stageScript.WonTeamPlayersRewards)
        {
            stageData.WonTeamPlayersRewards.Add(item.Duplicate());
        }
        foreach (LevelDesign.PlayerReward item in stageScript.LostTeamPlayersRewards)
        {
            stageData.LostTeamPlayersRewards.Add(item.Duplicate());
        }

        // Every child of a stage is a part, kept in child order.
        foreach (Transform partTransform in stageTransform)
        {
            LevelDesign.StagePartData partData = MakeLevelDesign_Part(partTransform);
            stageData.StageParts.Add(partData);
        }

        return stageData;
    }

    private static LevelDesign.StagePartData MakeLevelDesign_Part(Transform partTransform)
    {
        LevelDesign.StagePartData partData = new LevelDesign.StagePartData();
        foreach (Transform spawnTransform in partTransform)
        {
            LevelDesign.SpawnData spawnData = MakeLevelDesign_SpawnPoint(spawnTransform);
            // Children without a SpawnPoint log a warning and are left out of the part rather than
            // stored as null.
            if (spawnData == null)
                continue;
            partData.SpawnList.Add(spawnData);

        }
        return partData;
    }

    private static LevelDesign.SpawnData MakeLevelDesign_SpawnPoint(Transform partTransform)
    {
        SpawnPoint sp = partTransform.gameObject.GetComponent<SpawnPoint>();
        if (sp == null)
        {
            Debug.LogWarning("Wrong SpawnPoint");
            return null;
        }

        LevelDesign.SpawnData spawnData = sp.ToSpawnData();
        spawnData.ExtendClientRedundantFields();
        return spawnData;
    }
}
