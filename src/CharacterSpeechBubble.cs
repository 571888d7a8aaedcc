/*
 * Shows a timed speech bubble under the child object "SpeechBubble". StartBubbleSpeech turns it
 * on, sets the text, sizes the backboard to the text width and starts a countdown of
 * SpeechDuration seconds. Update then counts down using GameTimer's unscaled delta and hides the
 * bubble when the countdown reaches zero. While the bubble is shown, Update also cancels out the
 * owner's X scale.
 */
using UnityEngine;

public class CharacterSpeechBubble : MonoBehaviour 
{
    public Character OwnerCharacter = null;

    /// <summary>
    /// 0 means no bubble is showing, and Update returns immediately in that state.
    /// </summary>
    private float SpeechTime = 0;
    public float SpeechDuration = 1.5f;
    
    void Update()
    {
        if (SpeechTime == 0) return;

        float deltaTime = GameTimer.GetUnscaledDeltaTime();

        SpeechTime -= deltaTime;
        

        // An overshoot below zero is reset to exactly 0, which returns the component to its idle
        // early-out.
        if (SpeechTime <= 0)
        {
            GameObjectActiveSetter.SetActive(transform, "SpeechBubble", false);
            SpeechTime = 0;
        }
        else
        {
            // 문제: 캐릭터가 oscilateObject같은걸로 움직일 경우에는 의도와는 달리 배율변환이 일어남
            // 해결: 별도로 캐릭터가 말풍선을 소유하게 하자.
            if (OwnerCharacter != null)
            {
                // Scale is corrected when either the owner or the bubble is not at X scale 1. An
                // owner at 2 gives the bubble 0.5. An owner back at 1 resets a bubble at 0.5 to 1.
                // An owner at 0 falls back to one. Only the owner's X is read, but all three axes
                // are set.
                if (OwnerCharacter.transform.localScale.x != 1 || this.transform.localScale.x != 1)
                {
                    float scaleX = OwnerCharacter.transform.localScale.x;
                    if (scaleX != 0)
                        this.transform.localScale = 1 / scaleX * Vector3.one;
                    else
                        this.transform.localScale = Vector3.one;
                }
            }
        }
    }

    public void StartBubbleSpeech(string text)
    {
        GameObjectActiveSetter.SetActive(transform, "SpeechBubble", true);
        
        MakeBubbleSpeech(text);

        // The countdown starts only after the text and layout are done, so a second call restarts
        // the full duration with the new text.
        SpeechTime = SpeechDuration;
    }

    private void MakeBubbleSpeech(string text)
    {
        Transform centerBar = transform.Find("SpeechBubble/Backboard/SpeechBody_Center");
        Transform leftBar = transform.Find("SpeechBubble/Backboard/SpeechBody_Left");
        Transform rightBar = transform.Find("SpeechBubble/Backboard/SpeechBody_Right");

        // Reads the stored default positions rather than the current ones, because the side bars
        // are moved below and the current values would carry over the previous text's layout.
        Vector3 defaultLeftBarPosition = DefaultLocalTransform.GetDefaultLocalPosition(leftBar);
        Vector3 defaultRightBarPosition = DefaultLocalTransform.GetDefaultLocalPosition(rightBar);
        float defaultBarDistnace = Mathf.Abs(defaultRightBarPosition.x - defaultLeftBarPosition.x);

        TextMeshSetter.SetText(transform, "SpeechBubble/Text", text);

        // speech bubble의 mesh크기와, text 크기를 비교하여, 픽스된 배율을 찾아내자
        Transform speechTextTransform = transform.Find("SpeechBubble/Text");
        if (speechTextTransform == null) return;
        TextMesh textMesh = speechTextTransform.gameObject.GetComponent<TextMesh>();
        if (textMesh == null) return;

        // Renderer.bounds is in world space, so this width includes any scaling above the text
        // object.
        float textMeshWidth = textMesh.GetComponent<Renderer>().bounds.size.x;

        Vector3 centerBarDefaultScale = DefaultLocalTransform.GetDefaultLocalScale(centerBar);

        float centerBarNewScaleX = 1;
        // If the default scale or the text width is zero, the scale stays at 1.
        if(centerBarDefaultScale.x * textMeshWidth != 0)
            centerBarNewScaleX = centerBarDefaultScale.x * textMeshWidth / defaultBarDistnace;
            
        // The center bar never shrinks below scale 1. A short text whose result would be 0.5 still
        // gets 1.
        centerBarNewScaleX = Mathf.Max(1, centerBarNewScaleX);
        Vector3 centerBarNewScale = new Vector3(centerBarNewScaleX, centerBarDefaultScale.y, centerBarDefaultScale.z);
        
        centerBar.transform.localScale = centerBarNewScale;

        Vector3 leftBarPos = leftBar.localPosition;
        Vector3 rightBarPos = rightBar.localPosition;

        // The side bars are placed symmetrically at half the text width on each side, so a width
        // of 3 puts them at -1.5 and 1.5. Their y and z keep their current values.
        leftBarPos.x = - textMeshWidth * 0.5f;
        rightBarPos.x = textMeshWidth * 0.5f;

        leftBar.localPosition = leftBarPos;
        rightBar.localPosition = rightBarPos;
    }
}
