/*
 * Runs a loading screen as a small state machine that moves forward once per frame. Start reads
 * the pending battle id from GlobalLoadingScene. With no battle, it loads the target level at
 * once. With a battle, it shows a tip prefab if a tip manager exists and starts preloading
 * resources asynchronously. It also turns on the matching child object. Update then moves from
 * resource loading to the tip wait to the level load, and no step is repeated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LoadingScene : MonoBehaviour
{
    private enum PRELOADING_STEP
    {
        STEP_NONE,
        STEP_LOAD_RESOURCE,
        STEP_WAIT_GAME_TIP,
        STEP_LOAD_SCENE,
    }

    private GameScenePreLoader GameScenePreLoaderComponent;
    private PRELOADING_STEP PreloadingStep = PRELOADING_STEP.STEP_NONE;

    private bool DisplayingGameTip = false;
    /// <summary>
    /// The countdown runs in every Update from the first frame, so the tip wait overlaps resource
    /// loading; with 2 seconds and a 3-second preload, the level starts as soon as loading is done.
    /// </summary>
    public float GameTipTime = 2f;

    // Use this for initialization
    void Start()
    {
        GuiManager.SetInputIsEnabled(true);
        // guarantee that the game time scale is correct
        Time.timeScale = 1f;
        PreloadingStep = PRELOADING_STEP.STEP_NONE;

        GameInfo.GameId battleId = GlobalLoadingScene.DanglingLoadingSceneInfo.BattleGameId;
        string childGameObjectName = "EmptyScene";

        // Without a battle no preloader is created, so GameScenePreLoaderComponent stays null;
        // Update never reads it because the state is already STEP_LOAD_SCENE.
        if (battleId == null)
        {
            PreloadingStep = PRELOADING_STEP.STEP_LOAD_SCENE;
            PreloadScene();
        }
        else
        {

            TipManager tipManager = TipManager.GetTipManager();
            if (tipManager != null)
            {
                TipManager.TipData tipData = tipManager.ChooseTipData(battleId);
                TipFactory tipFactory = TipFactory.GetFactory();
                tipFactory.CreatePrefab(tipData.TipId);
                DisplayingGameTip = true;
                childGameObjectName = "BattleScene";
            }
            // Set even without a tip manager; DisplayingGameTip then stays false and the tip wait
            // passes on the first frame after loading finishes.
            PreloadingStep = PRELOADING_STEP.STEP_LOAD_RESOURCE;
            PreloadResources();
        }

        GameObjectActiveSetter.SetActiveOneChildren(transform, childGameObjectName,true);
    }

    // Update is called once per frame
    void Update()
    {
        GameTipTime -= Time.deltaTime;

        switch (PreloadingStep)
        {
            case PRELOADING_STEP.STEP_NONE:
                break;
            case PRELOADING_STEP.STEP_LOAD_RESOURCE:
                        if (GameScenePreLoaderComponent.IsLoadingDone())
                        {
                            PreloadingStep = PRELOADING_STEP.STEP_WAIT_GAME_TIP;
                        }
                break;
            case PRELOADING_STEP.STEP_WAIT_GAME_TIP:
                if (DisplayingGameTip)
                {
                    if (GameTipTime < 0f)
                    {
                        // The state changes before PreloadScene, so later frames do nothing and
                        // only one load coroutine starts.
                        PreloadingStep = PRELOADING_STEP.STEP_LOAD_SCENE;
                        PreloadScene();
                    }
                }
                else
                {
                    PreloadingStep = PRELOADING_STEP.STEP_LOAD_SCENE;
                    PreloadScene();
                }
                break;
            case PRELOADING_STEP.STEP_LOAD_SCENE:
                break;
        }
    }

    private void PreloadResources()
    {
        GameObject preloaderObj = new GameObject("preloader");
        GameScenePreLoaderComponent = preloaderObj.AddComponent<GameScenePreLoader>();
        GameScenePreLoaderComponent.LoadAsync();
    }

    private void PreloadScene()
    {
        string levelName = GlobalLoadingScene.DanglingLoadingSceneInfo.GetLoadingSceneName();
        // With an empty name the state stays STEP_LOAD_SCENE and nothing loads, so the screen
        // stays as it is.
        if (levelName == string.Empty)
        {
            return;
        }
        StartCoroutine(StartLoad(levelName));
    }

    IEnumerator StartLoad(string levelName)
    {
        AsyncOperation async = Application.LoadLevelAsync(levelName);
        // Yielding the AsyncOperation resumes the coroutine only after the level finishes loading.
        yield return async;
        CDebug.Log("Loading complete");
    }
}
