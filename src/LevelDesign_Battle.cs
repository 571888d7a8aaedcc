/*
 * Holds the designer-edited settings of one battle on a GameObject whose children are chapter
 * objects, each carrying a LevelDesign_Chapter and having children named Stage1 upward.
 * LevelDesign_Game copies these public fields into a LevelDesign.BattleData when it builds the
 * export. PrintMonsterStartingStage walks the same hierarchy to report, for each chapter and
 * difficulty, the first stage where each monster appears and the base ability it would start with
 * there.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelDesign_Battle : MonoBehaviour
{
    public int EntryUserLevel = 0;
    public string EntryTicketItem = string.Empty;

    public List<LevelDesign.BattleTeam> BattleTeams = new List<LevelDesign.BattleTeam>();

    public string BattleBoxNameId = string.Empty;

    public bool UseBattlePoint = false;
    public List<LevelDesign.HpPwRefactors> HeroHpPwRefactors = new List<LevelDesign.HpPwRefactors>();
    public float MonsterHpRefactor = 1.0f;
    public float MonsterPwRefactor = 1.0f;
    public LevelDesign.BattleBalanceStatusInfo OnBattleBalanceStatusInfo = new LevelDesign.BattleBalanceStatusInfo();

    public List<LevelDesign.ScenarioData> Scenarios = new List<LevelDesign.ScenarioData>();

    public bool ContinuousChapters = false;
    public LevelDesign.REWARD_UI_TYPE RewardUiType;
    public LevelDesign.STAGE_NO_UI_TYPE StageNoUiType;
    public bool UiEventWave = false;
    public bool UiEventLastPartWarning = false;
    public bool UiShowBossHeadHpBar = false;
    public bool UiShowStageDifficulty = false;
    public bool ServerUseClearedIndex = false;
    public int OnStartingCreatureAp = 0;
    public int OnStartingBlockCount = 0;
    public Vector2 HeroDifficultyFactorRange = Vector2.one;

    public string PrintMonsterStartingStage()
    {
        // Keyed by character name plus difficulty, so each monster is reported once per difficulty
        // level, at the first stage, part and spawn point the walk reaches.
        Dictionary<string, int> checkMonsterCharacters = new Dictionary<string, int>();
        string returnMessage = string.Empty;
        foreach (Transform chapterChild in transform)
        {
            LevelDesign_Chapter chapterScript = chapterChild.gameObject.GetComponent<LevelDesign_Chapter>();
            // The full stage walk repeats once for each entry in the chapter's Levels list, and
            // each entry supplies its own Difficulty, BaseStatus and IncStatus.
            foreach (LevelDesign.ChapterLevelData chapterLevelData in chapterScript.Levels)
            {
                returnMessage += "[  " + chapterChild.name + ", " + chapterLevelData.Difficulty.ToString() + "  ]\n";

                // Stages are looked up by name, Stage1 to StageN, where N is the chapter's child
                // count, so every chapter child must follow that naming; stageIndex itself stays
                // 0-based.
                for (int stageIndex = 0; stageIndex < chapterChild.childCount; ++stageIndex)
                {
                    string stageString = "Stage" + (stageIndex + 1).ToString();
                    Transform stageTransform = chapterChild.Find(stageString);
                    int myStageIndex0based = stageIndex;
                    LevelDesign_Stage stageScript = stageTransform.gameObject.GetComponent<LevelDesign_Stage>();

                    // Stage parts (part1, part2, ...)
                    foreach (Transform stagePartTransform in stageTransform)
                    {
                        foreach (Transform spawnChild in stagePartTransform)
                        {
                            SpawnPoint spawnPoint = spawnChild.gameObject.GetComponent<SpawnPoint>();
                            if (spawnPoint == null)
                                continue;

                            string checkString = spawnPoint.CharacterName + "_" + chapterLevelData.Difficulty.ToString();
                            if (checkMonsterCharacters.ContainsKey(checkString))
                                continue;

                            // Monster ability grows linearly with the stage index: with BaseStatus
                            // 100 and IncStatus 10, Stage15 (index 14) gives 240, and that index
                            // also selects the high grade below.
                            float comuptedMonsterAbility = chapterLevelData.BaseStatus.MonsterAbility + (chapterLevelData.IncStatus.MonsterAbility * myStageIndex0based);
                            float monsterBaseAbility = 0f;
                            string monsterGrade = string.Empty;
                            // The grade is chosen in priority order: a boss spawn in a boss stage
                            // uses 0.7, otherwise stages from Stage15 on use 0.45 and earlier ones
                            // 0.3, with each result floored.
                            if (stageScript.IsBossStage && spawnPoint.IsBoss)
                            {
                                monsterBaseAbility = Mathf.Floor(comuptedMonsterAbility * 0.7f);
                                monsterGrade = "boss";
                            }
                            else if (14 <= myStageIndex0based)
                            {
                                monsterBaseAbility = Mathf.Floor(comuptedMonsterAbility * 0.45f);
                                monsterGrade = "high";
                            }
                            else
                            {
                                monsterBaseAbility = Mathf.Floor(comuptedMonsterAbility * 0.3f);
                                monsterGrade = "low";
                            }

                            //몬스터이름, 스테이지, difficulty
                            returnMessage += spawnPoint.CharacterName + ":  monster base ability =" + monsterBaseAbility + ", " + chapterChild.gameObject.name + ", " + stageTransform.gameObject.name + ", " + stagePartTransform.gameObject.name + ", monster grade = " + monsterGrade + "\n";
                            checkMonsterCharacters.Add(checkString, 0);
                        }
                    }
                }
            }
        }

        return returnMessage;
    }
}
