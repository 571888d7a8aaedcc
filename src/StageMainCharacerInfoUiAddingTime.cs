/*
 * Switches the info panel's remaining-time display into counting mode while time is being added,
 * then back to the live stage clock.
 */
using UnityEngine;

public class StageMainCharacerInfoUiAddingTime : MonoBehaviour 
{ 
	// Use this for initialization
	void Awake() {
		enabled = false;
	}

	// AddingTimeText 변경. GameStage에서 필요한 변수를 받아옴.
	void OnAddingAnim() 
	{
        StageGameInfoUi stageGameInfoUi = StageGameInfoUi.StaticGetComponent();
        if (stageGameInfoUi != null)
        {
            GameStage gameStage = GameStage.GetGameStage();
            if (gameStage != null)
            {
                // Rounded up so a partial second counts; for example, 42.1 seconds remaining gives
                // 43.
                int remainedPlayTimeSec = Mathf.CeilToInt(gameStage.GetRemaindPlayTime());

                stageGameInfoUi.SetRemainedTime(StageGameInfoUi.REMAINED_TIME_DISPLAY_MODE.GAME_UPDATING_TIME, remainedPlayTimeSec);
            }
        }
	}

	void OnEndAddingAnim() 
	{
        StageGameInfoUi stageGameInfoUi = StageGameInfoUi.StaticGetComponent();
        if(stageGameInfoUi != null)
            stageGameInfoUi.SetRemainedTime(StageGameInfoUi.REMAINED_TIME_DISPLAY_MODE.GAME_TIME, 0);
	} 

	void OnEnd() 
	{
	}
}
