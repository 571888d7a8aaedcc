/*
 * Holds the stage fade overlay fully opaque for FadeBlackTime seconds, then destroys its own game
 * object. Start finds the StageFadeUi component, activates the dialog buttons region and sets
 * alpha to 1. Update counts the timer down each frame unless PauseFadingTime(true) is in effect.
 */
using UnityEngine;

public class StageEvent_PartFadeBlackUi : MonoBehaviour
{

    public float FadeBlackTime = 0;

    float FadingTime;

    StageFadeUi StageFadeUiObjectComponent;
    bool FadingTimeIsPaused = false;
    
	// Use this for initialization
	void Start () 
    {
        // The timer is set before the lookups, so it still runs even when an early return skips
        // the overlay and region setup.
        FadingTime = FadeBlackTime;

        var UiBoxesObject = UiBoxes.GetUiBoxes();
        if (UiBoxesObject == null) return;

        var StageFadeUiObject = UiBoxesObject.Find("StageFadeUi");
        if (StageFadeUiObject == null) return;

        if (StageFadeUiObject.gameObject == null) return;

        var gameStage = GameStage.GetGameStage();
        if (gameStage == null) return;

        GuiRegionManager.ActiveRegion("DialogButtonsRegion", true);

        StageFadeUiObjectComponent = StageFadeUiObject.gameObject.GetComponent<StageFadeUi>();
        if (StageFadeUiObjectComponent != null)
        {
            StageFadeUiObjectComponent.SetFadeAlpha(1.0f);
        }
	}

    public void PauseFadingTime(bool pauseFadingTime)
    {
        FadingTimeIsPaused = pauseFadingTime;
    }
	
	// Update is called once per frame
	void Update () 
    {
        // While paused the timer keeps its value, so resuming continues where it stopped.
        if (FadingTimeIsPaused == true) return;

        FadingTime -= Time.deltaTime;
        // With FadeBlackTime 0, the first frame with a positive deltaTime ends it.
        if (FadingTime < 0.0f)
        {
            // time over
            Destroy(gameObject);
            return;
        }
        
	}
}
