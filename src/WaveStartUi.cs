/*
 * Stage-start UI that disables its own component on Awake. InitUi writes the stage number into a
 * GuiLetterText found at root/StageText.
 */
using UnityEngine;

public class WaveStartUi : MonoBehaviour {

	void Awake(){
		//画像・３Dオブジェクトではなくレイアウトの表示を前提
		//初期表示はしない(フェードイン時には表示でおｋ)
		enabled = false;
	}

	public void InitUi(int stageNo){
		//レイアウトオブジェクトのルートからそれぞれのテキストオブジェクトを取得
		Transform stageTextTransform = transform.Find("root/StageText");
		// If the path or the component is missing, it returns without error.
		if(stageTextTransform == null){
			return;
		}
		GuiLetterText guiLetterText = stageTextTransform.gameObject.GetComponent<GuiLetterText>();
		if(guiLetterText == null){
			return;
		}
		guiLetterText.SetText(stageNo.ToString());
	}
}
