/*
 * Builds the UiBoxes prefab and parents it under the scene's StageGuiRoot, keeping its local
 * transform. A StageGuiRoot must exist in the scene, and nothing is built without a prefab
 * factory.
 */
using UnityEngine;

public class StageGuiRoot : MonoBehaviour
{
	void Awake() {
		enabled = false;
	}

    public static void StaticAttachUiBoxes()
	{
		StageGuiRoot stageGuiRoot = GameObject.FindObjectOfType<StageGuiRoot>();
		GameObject parentGameObject = stageGuiRoot.gameObject;

        // UiBoxes
        PrefabFactory prefabFactory = PrefabFactory.GetFactory();
        if(prefabFactory == null) return;
		GameObject uiboxesGameObject = prefabFactory.CreatePrefab("UiBoxes");
		uiboxesGameObject.name = "UiBoxes";
		LocalTransformData.AttachKeepingLocal(uiboxesGameObject.transform, parentGameObject.transform);
    }
}
