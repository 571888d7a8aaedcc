/*
 * Finds the single object named UiBoxes through TagFactory, caches its transform in a static
 * field, and resolves UI paths relative to it.
 */
using UnityEngine;

public class UiBoxes
{
	static Transform UiBoxesTransform = null;

	public static Transform GetUiBoxes(){
		if(UiBoxesTransform != null){
			return UiBoxesTransform;
		}

		//ゲームオブジェクトは購買１つ
		GameObject uiBoxesObject = TagFactory.GetNamedObject(
				"UiBoxes"
			);

		if(uiBoxesObject != null){
			UiBoxesTransform = uiBoxesObject.transform;
		}
		return UiBoxesTransform;
	}
	
	public static Transform FindUi(string path){
		Transform uiBoxesTransform = GetUiBoxes();
		if(uiBoxesTransform == null){
			return null;
		}
		return uiBoxesTransform.Find(path);
	}

	//パスからコンポーネントまで一気に取る
	public static T FindUiComponent<T>(string path)where T :Component{
		Transform uiBoxesTransform = GetUiBoxes();
		if(uiBoxesTransform == null){
			return (T)null;
		}
		Transform findedTransform = uiBoxesTransform.Find(path);
		if(findedTransform == null){
			return (T)null;
		}
		return findedTransform.gameObject.GetComponent<T>();
	}

	//表示オブジェクトのアクティブを失って、１フレーム目が表示されると行儀よろしくない為
	public static void InitUiBoxes(){
		// Turning the black screen on at start avoids an unfaded first frame.
		Transform stageBlackScreen = FindUi("StageFadeUi/BlackScreen");
		if(stageBlackScreen != null){
			stageBlackScreen.gameObject.SetActive(true);
		}
	}
}
