using UnityEngine;

/// <summary>
/// Entry of a battle stage scene, on the object named "SceneEnter". Once every object of the scene
/// is awake it builds the stage's interface boxes (when the scene has a StageGuiRoot) and
/// controller, registers the cameras and starts the GameStage. StageGui lets the player leave the
/// stage only while this entry is present.
/// </summary>
public class StageEnter : MonoBehaviour
{
    void Start()
    {
        GameStage gameStage = GameStage.InitGameStageInstance();
        if (gameStage == null)
        {
            return;
        }

        // A stage scene without a GUI root (the developers' scenario stage) gets no interface boxes.
        if (FindObjectOfType<StageGuiRoot>() != null)
        {
            StageGuiRoot.StaticAttachUiBoxes();
        }

        // GameStage.InitUserController and StageGui find the pad under this name.
        PrefabFactory prefabFactory = PrefabFactory.GetFactory();
        if (prefabFactory != null)
        {
            GameObject controllerObject = prefabFactory.CreatePrefab("VirtualPad");
            if (controllerObject != null)
            {
                SceneSystem.AddSystemObject("UserController", controllerObject);
            }
        }

        gameStage.InitCameras();
        gameStage.StartGameStage();
    }
}
