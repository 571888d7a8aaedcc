/*
 * Collects the names of every character a battle scene will need and passes them, as one batch of
 * load requests, to the PreLoader_Resources component on the same object. LoadAsync first gathers
 * the spawn characters of the stage named by
 * GlobalLoadingScene.DanglingLoadingSceneInfo.BattleGameId. It then appends each player's
 * battle-in characters and creature that are not yet listed, and queues the combined list. Callers
 * then poll IsLoadingDone, which just forwards the preloader's own answer.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// RequireComponent makes Unity add PreLoader_Resources next to this script, and
/// GetPreLoader_Characters relies on that when it calls GetComponent without a null check.
/// </summary>
[RequireComponent(typeof(PreLoader_Resources))]
public class GameScenePreLoader : MonoBehaviour
{
    GameObject PreloadingDialog;
    bool LoadGameResourceFactory = false;

    private PreLoader_Resources GetPreLoader_Characters()
    {
        PreLoader_Resources preloader = gameObject.GetComponent<PreLoader_Resources>();
        return preloader;
    }

    public void LoadAsycn(List<string> characerInfoList)
    {
        List<PreLoader_Resources.LoadingResource> loadingList = new List<PreLoader_Resources.LoadingResource>();
        // The flag defaults to false; when it is set, two non-character entries with FactoryNameId
        // "ManualFactory" are queued ahead of all character entries.
        if (LoadGameResourceFactory == true)
        {
            loadingList.Add(new PreLoader_Resources.LoadingResource()
            {
                IsCharacter = false,
                FactoryNameId = "ManualFactory",
                ResourcePath = "PrefabResources_PrefabFactory"
            });

            loadingList.Add(new PreLoader_Resources.LoadingResource()
            {
                IsCharacter = false,
                FactoryNameId = "ManualFactory",
                ResourcePath = "PrefabResources_GameWorldPrefabFactory"
            });
        }
        

        // Each path becomes a character entry with an empty factory id; duplicates are not removed
        // here, so the list passed in decides exactly what is requested.
        foreach (string characterInfoPath in characerInfoList)
        {
            loadingList.Add(new PreLoader_Resources.LoadingResource()
            {
                IsCharacter = true,
                FactoryNameId = string.Empty,
                ResourcePath = characterInfoPath
            });
        }

        PreLoader_Resources preloader = GetPreLoader_Characters();

        preloader.LoadResources(loadingList);
    }

    public void LoadAsync()
    {
        // Order matters here: scene spawns come first, and AddAllBattleInCharacters then extends
        // that same list in place, so a team member the stage already spawns is not queued twice.
        List<string> battleInCharacterInfoNames = FindAllSceneCharacters();
        AddAllBattleInCharacters(battleInCharacterInfoNames);
        LoadAsycn(battleInCharacterInfoNames);
    }

    public bool IsLoadingDone()
    {
        PreLoader_Resources preloader = GetPreLoader_Characters();
        if (preloader.IsLoadingDone())
        {
            return true;
        }
        return false;
    }

    private void AddAllBattleInCharacters(List<string> battleInCharacterInfoNames)
    {
         PlayerManager playerManager = GameInfo.GetPlayerManager();
        List<Player> players = playerManager.GetPlayers();
        foreach (Player player in players)
        {
            UserData userData = player.ClientUserData;
            // A player without user data is skipped, so later players are still added.
            if (userData == null)
                continue;

            List<DbCharacterInfo> battleInTeamCharacters = userData.FindCurrentGameBattleInCharacters();
            foreach(DbCharacterInfo characterData in battleInTeamCharacters)
            {
                if (characterData == null)
                    continue;

                //만약에 없으면 리스트 목록에 추가하기
                if(battleInCharacterInfoNames.Find(x => x == characterData.CharacterInfoName) == null)
                {
                    // For a string list, List.Find returns null when nothing matches, so a name is
                    // added only on its first occurrence across all players, whether as team
                    // member or creature.
                    battleInCharacterInfoNames.Add(characterData.CharacterInfoName);
                }
            }

            DbCharacterInfo creatureInfo = userData.FindBattleInCreature();
            if(creatureInfo != null)
            {
                //만약에 없으면 리스트 목록에 추가하기
                if (battleInCharacterInfoNames.Find(x => x == creatureInfo.CharacterInfoName) == null)
                {
                    battleInCharacterInfoNames.Add(creatureInfo.CharacterInfoName);
                }
            }
        }
    }

    private List<string> FindAllSceneCharacters()
    {
        List<string> sceneCharacters = new List<string>();
        
        GameInfo.GameId gameId = GlobalLoadingScene.DanglingLoadingSceneInfo.BattleGameId;
        // Without a battle id, or below when no stage data is found, an empty list is returned and
        // only the players' characters end up being loaded.
        if(gameId == null)
        {
            CDebug.Log("loading game id is null");
            return sceneCharacters;
        }

        // Used as a set: only the keys matter, so a character spawned in several parts or at
        // several spawn points is listed once.
        Dictionary<string, int> stageCharacters = new Dictionary<string, int>();

        
        LevelDesign.StageData stageData = AttackOnLevels.FindStageData(gameId);
        if (stageData == null)
            return sceneCharacters;

        foreach (LevelDesign.StagePartData partData in stageData.StageParts)
        {
            if (partData == null)
                continue;

            foreach (LevelDesign.SpawnData spawnData in partData.SpawnList)
            {
                if (!stageCharacters.ContainsKey(spawnData.CharacterName))
                    stageCharacters.Add(spawnData.CharacterName, 0);
            }
        }

        foreach (string characterName in stageCharacters.Keys)
        {
            sceneCharacters.Add(characterName);
        }

        return sceneCharacters;
    }
}
