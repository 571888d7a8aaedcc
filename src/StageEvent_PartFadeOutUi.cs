/*
 * Fades the stage overlay from clear to opaque over FadeOutTime seconds and starts a background
 * music fade-out. Start locates StageFadeUi, activates the dialog buttons region and starts the
 * music fade. Update raises alpha as time passes. When time runs out, Update sets alpha 1 and
 * destroys its own game object without deactivating the region.
 */
using UnityEngine;


public class StageEvent_PartFadeOutUi : MonoBehaviour
{

    public float FadeOutTime = 0;

    float FadingTime;

    int NextPart;

    StageFadeUi StageFadeUiObjectComponent;

    // Use this for initialization
    void Start()
    {
        FadingTime = FadeOutTime;

        var UiBoxesObject = UiBoxes.GetUiBoxes();
        if (UiBoxesObject == null) return;

        var StageFadeUiObject = UiBoxesObject.Find("StageFadeUi");
        if (StageFadeUiObject == null) return;

        if (StageFadeUiObject.gameObject == null) return;

        StageFadeUiObjectComponent = StageFadeUiObject.gameObject.GetComponent<StageFadeUi>();

        GuiRegionManager.ActiveRegion("DialogButtonsRegion", true);


        BackMusicManager backMusicManager = BackMusicManager.GetBackMusicManager();
        if (backMusicManager != null)
        {
            // Gets the same FadeOutTime as the overlay and the shared minimum volume constant.
            backMusicManager.SetPlayStateFadeOut(FadeOutTime, StageEvent_PartFadeInUi.FadeMinVoluem);
        }
    }

    // Update is called once per frame
    void Update()
    {
        FadingTime -= Time.deltaTime;
        if (FadingTime < 0.0f)
        {
            // time over
            StageFadeUiObjectComponent.SetFadeAlpha(1.0f);

            Destroy(gameObject);
            return;
        }
        // Guards the division below against a zero duration.
        if (FadeOutTime == 0.0f)
        {
            return;
        }
        // This is the inverse of the fade-in formula: with FadeOutTime 2 and 0.5 s left, alpha is
        // 0.75.
        float fadeAlpha = 1.0f - FadingTime / FadeOutTime;
        StageFadeUiObjectComponent.SetFadeAlpha(fadeAlpha);
    }
}
