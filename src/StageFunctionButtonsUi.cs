/*
 * Keeps the auto-play button under UiBoxes/FunctionButtons in step with the local player's stored
 * auto_play flag. The static entry point finds the container and then its own component, and
 * RefreshUi reads the flag and swaps which normal-layer object is visible.
 */
using UnityEngine;

public class StageFunctionButtonsUi : MonoBehaviour {

    public static GameObject GetStageFunctionButtonsUi()
    {
        Transform uiBoxesTransform = UiBoxes.GetUiBoxes();
        if (uiBoxesTransform == null)
            return null;

        Transform stageFunctionButtonsUiTransform = uiBoxesTransform.Find("FunctionButtons");
        if (stageFunctionButtonsUiTransform == null)
            return null;

        return stageFunctionButtonsUiTransform.gameObject;
    }

    // 버튼의 상태(Normal, Pressed, Dimmed)만 바꾸고 ON/OFF같은 GUI State는 바꾸지 않기 때문에 따로 호출해주어야 함.
    public static void StaticRefreshUi()
    {
        GameObject stageFindFunctionButtonsUi = StageFunctionButtonsUi.GetStageFunctionButtonsUi();
        if (stageFindFunctionButtonsUi != null)
        {
            StageFunctionButtonsUi stageFunctionButtonsUi = stageFindFunctionButtonsUi.GetComponent<StageFunctionButtonsUi>();

            // Assumes the FunctionButtons object carries this component; no null check is made on
            // it.
            stageFunctionButtonsUi.RefreshUi();
        }
    }

    public void RefreshUi()
    {
        GameStage gameStage = GameStage.GetGameStage();
        // Without a running stage there is nothing to reflect, so the button is left as it is.
        if (gameStage == null)
            return;

        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player me = playerManager.GetMe();

        // 스스로
        Transform autoButtonTransform = transform.Find("AutoPlayButton");
        if (autoButtonTransform != null)
        {
            GuiButton guiButton = autoButtonTransform.gameObject.GetComponent<GuiButton>();
            if (guiButton != null)
            {
                // Only the value 1 counts as on; any other stored value shows the off look.
                bool bAutoPlay = me.ClientUserData.DbUserInfo.auto_play == 1;
                StaticSetAutoButtonState(guiButton, bAutoPlay);
            }
        }
    }

    public static void StaticSetAutoButtonState(GuiButton guiButton, bool autoPlay)
    {
        // With auto-play on, the front normal object is shown and the back one hidden; off swaps
        // them, and a missing layer object is just skipped.
        GameObject normalFrontObject = guiButton.FindFrontLayerObject(GuiButton.NormalObjectName);
        GameObject normalBackObject = guiButton.FindBackLayerObject(GuiButton.NormalObjectName);
        if (autoPlay == true)
        {
            if (normalFrontObject != null)
                normalFrontObject.SetActive(true);

            if (normalBackObject != null)
                normalBackObject.SetActive(false);
        }
        else
        {
            if (normalFrontObject != null)
                normalFrontObject.SetActive(false);

            if (normalBackObject != null)
                normalBackObject.SetActive(true);
        }
    }
};
