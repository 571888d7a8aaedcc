/*
 * Fades the stage overlay from opaque to clear over FadeInTime seconds. Start only locates the
 * StageFadeUi component. Update sets alpha from the remaining time. When time runs out, Update
 * deactivates the dialog buttons region, sets alpha 0 and destroys its own game object.
 */
using UnityEngine;

public class StageEvent_PartFadeInUi : MonoBehaviour
{
    /// <summary>
    /// StageEvent_PartFadeOutUi passes this as the minimum volume for its music fade-out.
    /// </summary>
    public const float FadeMinVoluem = 0.2f;


    public float FadeInTime = 0;

    float FadingTime;

    StageFadeUi StageFadeUiObjectComponent;

    // Use this for initialization
    void Start()
    {
        FadingTime = FadeInTime;

        var UiBoxesObject = UiBoxes.GetUiBoxes();
        if (UiBoxesObject == null) return;

        var StageFadeUiObject = UiBoxesObject.Find("StageFadeUi");
        if (StageFadeUiObject == null) return;

        if (StageFadeUiObject.gameObject == null) return;

        StageFadeUiObjectComponent = StageFadeUiObject.gameObject.GetComponent<StageFadeUi>();
    }

    // Update is called once per frame
    void Update()
    {
        FadingTime -= Time.deltaTime;
        if (FadingTime < 0.0f)
        {
            // time over
            GuiRegionManager.ActiveRegion("DialogButtonsRegion", false);
            
            StageFadeUiObjectComponent.SetFadeAlpha(0.0f);


            Destroy(gameObject);
            return;
        }
        // Guards the division below; a zero duration ends on the first frame with a positive
        // deltaTime.
        if (FadeInTime == 0.0f)
        {
            return;
        }


        // With FadeInTime 2 and 0.5 s left, alpha is 0.25.
        float fadeAlpha = FadingTime / FadeInTime;
        StageFadeUiObjectComponent.SetFadeAlpha(fadeAlpha);
    }
}
