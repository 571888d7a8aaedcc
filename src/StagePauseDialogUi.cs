/*
 * Pause dialog that holds AppExiter's top-GUI slot while open and routes the back key to continue.
 * EnterDialogUi shows the AppExitButton region and registers this object; ExitDialogUi gives the
 * slot back to the GameStage object and hides the region.
 */
using UnityEngine;

public class StagePauseDialogUi : MonoBehaviour
{
    void Awake()
    {
        // The component has no per-frame work; its public methods can still be called while it is
        // disabled.
        this.enabled = false;
    }

    public static GameObject GetStagePauseDialogUi()
    {
        Transform uiBoxes = UiBoxes.GetUiBoxes();

        if (uiBoxes == null)
        {
            return null;
        }

        Transform stagePauseDialogUi = uiBoxes.Find("StagePauseDialogUi");
        if (stagePauseDialogUi == null)
        {
            return null;
        }

        return stagePauseDialogUi.gameObject;
    }
    
    public void EnterDialogUi()
    {
        GuiRegionManager.ActiveRegion("AppExitButton", true);

        // 이 클래스를 AppExiter에 등록하여, 이하에서 오는 메시지를 처리한다.
        AppExiter.SetTopGui(this.gameObject);
    }

    public void ExitDialogUi()
    {
        GameStage gameStage = GameStage.GetGameStage();
        // Without a GameStage the slot is not handed back, but the region is still hidden.
        if (gameStage != null)
        {
            // 이 객체를 AppExiter에서 해제한다.
            AppExiter.SetTopGui(gameStage.gameObject);
        }

        GuiRegionManager.ActiveRegion("AppExitButton", false);
    }

    public static void ContinueGame()
    {
    }

    public static void ExitGame()
    {
    }
    
    public void OnCallByAppExiter(string message)
    {
        if (message == "SetTopGui")
        {
            // AppExiter에서 해제됨, 특별히 할 것이 없다.
        }
        else if (message == "OnBackKey")
        {
            // Android의 Back 버튼
            OnBackKey();
        }
    }

    public void OnBackKey()
    {
        // 뒤로 버튼은 계속하기와 동일하다.
        StageGui.OnContinueInPausedDialog();
    }
}
