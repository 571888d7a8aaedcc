using UnityEngine;

//--[[ LevelManager
//-- 스테이지 흐름을 총괄한다.
//--]]
public class LevelManager : MonoBehaviour
{
	//--[[ 프레임 업데이트 함수
	//-- 모든 오브젝트의 업데이트가 끝난 후 호출된다
	//--]]
	void LateUpdate()
	{
		//-- 카메라 연출자를 업데이트한다
		UpdateCameraDirector();

		//-- 게임 오브젝트 레이어 순서를 설정한다
		SortAllRenderers();
	}

	//--[[ 프레임 업데이트 함수
	//-- 그래픽 랜더링 전에 호출된다.
	//--]]
	void Update()
	{
		//-- 스테이지 GUI 입력을 확인한다
		CheckUiInput();
	}

	//--[[ 카메라 연출자를 업데이트 한다
	//--]]
	void UpdateCameraDirector()
	{
		// The camera director is looked up by name every frame; when the object is absent this
		// frame's camera update is skipped.
		var cameraDirectorObject = SceneSystem.GetSystemObject("CameraDirector");
		if (null != cameraDirectorObject)
		{
			var cameraDirector = cameraDirectorObject.GetComponent<CameraDirector>();
			cameraDirector.UpdateCameraDirector();
		}
	}

	//--[[ 모든 랜더러 자식을 레이어 순서대로 정렬한다
	//--]]
	public static void SortAllRenderers()
	{
		//-- 씬에 등록된 레이어 순서에 따른다
		var sortingManager = SortingManager.GetSortingManager();
		// A null list means no sorting this frame; every renderer keeps its previous sortingOrder.
		var sortedLayerList = sortingManager.GetNoNullSortedLayser();
		if (null == sortedLayerList)
		{
			return;
		}

		//-- 레이어 순서에 따라 모든 캐릭터 자식의 sortingOrder값을 계산한다
		int layerSortingOrder = 0;
		// The running order value is threaded through each layer, so later layers in the list
		// always draw above earlier ones.
		foreach (SortingLayer sortingLayer in sortedLayerList)
		{
			//-- 캐릭터 레이어인 경우 캐릭터 단위로 자식 오브젝트 sortingOrder값을 바꾼다
			if (sortingLayer.IsCharacterSortingLayer())
			{
				var characterObject = sortingLayer.gameObject.GetComponent<Character>();
				if (null != characterObject)
				{
					// A character layer consumes a block of order values for its own sprites and
					// skips the generic layer pass.
					layerSortingOrder = characterObject.SortSpriteOrder(layerSortingOrder);
					continue;
				}
			}

			//-- SortingLayer에 설정된 자식 오브젝트들의 sortingOrder값을 바꾼다
			layerSortingOrder = sortingLayer.SetSortingLayer(layerSortingOrder);
		}
	}

	//--[[ 스테이지 GUI에대한 입력을 체크한다
	//-- Returns : 가상버튼이 눌려졌으면 true, 그렇지 않으면 false
	//--]]
	bool CheckUiInput()
	{
		return CheckStageGuiInput();
	}

	//--[[ Gui 입력이 되었는지 PC사용자 입력을 체크한다
	//--]]
	void CheckUserController()
	{
		var userObject = SceneSystem.GetSystemObject("UserController");
		if (null != userObject)
		{
			var userController = userObject.GetComponent<UserController>();
			if (null != userController)
			{
				userController.LastUpdateInput();
			}
		}
	}

	//--[[ 스테이지 GUI에대한 입력을 체크한다
	//-- Returns : 가상버튼이 눌려졌으면 true, 그렇지 않으면 false
	//--]]
	bool CheckStageGuiInput()
	{
		// Controller input is read before the virtual buttons so both are handled within the same
		// Update.
		CheckUserController();
		
		GuiButtonDelegate onButton = new GuiButtonDelegate(OnButton);
 
		// Buttons are checked in this order and the first one that reports input ends the scan, so
		// at most one button is handled per frame.
		if (GuiManager.CheckGuiInput("PuzzleButton", onButton)) return true;

		if (GuiManager.CheckGuiInput("AppExitButton", onButton)) return true;
		if (GuiManager.CheckGuiInput("DialogButton", onButton)) return true;
		if (GuiManager.CheckGuiInput("ActiveSkillButton", onButton)) return true;
		if (GuiManager.CheckGuiInput("MainSkillButton", onButton)) return true;
		if (GuiManager.CheckGuiInput("SubSkillButton", onButton)) return true;
		if (GuiManager.CheckGuiInput("FunctionButton", onButton)) return true;
		if (GuiManager.CheckGuiInput("ItemButton", onButton)) return true;
		if (GuiManager.CheckGuiInput("NextPartButton", onButton)) return true;

		return false;
	}

	//--[[ 가상버튼이 눌려졌을때 호출된다
	//--]]
	public void OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
	{
		// A false buttonDown is treated as a release.
		if (true == buttonDown) 
		{
			StageGui.OnButtonDown(guiButton);
		}
		else
		{
			StageGui.OnButtonUp(guiButton);
		}
	}
}
