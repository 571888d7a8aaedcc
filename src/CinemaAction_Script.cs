/*
 * Shows the localized text of a list of script objects, with macro keys replaced by their values,
 * either all at once or typed out character by character. On entry, if TypingSpeed times the
 * dialog's ScriptTypingSpeed is zero, the full text with colored macro values is written at once.
 * Otherwise the objects are emptied, the longest expanded text length becomes the typing target,
 * and one partial-color text is built per object. Each update then turns accumulated frame time
 * into a shared character count and rewrites every object with that many characters. The action
 * exits once the base update reports it is waiting and typing is over.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Use Script List. Multi language.
/// </summary>
public class CinemaAction_Script : CinemaAction 
{
    //---------------
    public const string MultiLanguageKey = "Script";

    //--------
    // Script objects
    public List<GameObject> ScriptObjects;

    //--------
    // Typing
    /// 초당 출력글자수
    public float TypingSpeed;
    /// <summary>
    /// One entry per ScriptObjects element, in the same order, with null standing in for null
    /// objects so indices stay aligned; UpdateTyping writes nothing unless both lists have equal
    /// counts.
    /// </summary>
    private List<CinemaUtil_TypingText.CombinedPartialColorText> ScriptObjectsCombinedPartialColorTextList = new List<CinemaUtil_TypingText.CombinedPartialColorText>();
    /// <summary>
    /// Length of the longest macro-expanded script text, measured without color tags; typing is
    /// over when DisplayTypingCount reaches it.
    /// </summary>
    private int MaxTypingCount;
    /// <summary>
    /// Characters currently shown; the same single count is passed to every script object.
    /// </summary>
    private int DisplayTypingCount;
    /// <summary>
    /// Frame time carried between updates that has not yet been turned into whole characters.
    /// </summary>
    private float AccTime;    

    #region Set Script

    /// <summary>
    /// Script Object에서 스크립트 텍스트를 가져온다.
    /// </summary>
    private MultiLanguage.ProperLangText GetScriptText(GameObject scriptObject, List<CinemaDialog.MacroString> macros, bool paintColor)
    {
        // Text를 읽어온다.
        MultiLanguage.ProperLangText properText = MultiLanguage.KeyToText(scriptObject, MultiLanguageKey);

        // 매크로를 반영한다.
        if (macros != null)
        {
            // Macros are applied in list order and each Replace swaps every occurrence of the key,
            // so a value containing another macro's key can be expanded again by a later macro.
            foreach (CinemaDialog.MacroString macro in macros)
            {
                string value = macro.Value;

                // 색을 칠한다. 
                if (paintColor && macro.HasColor)
                {
                    // Only the substituted value is wrapped in a color tag; the rest of the text
                    // carries no markup.
                    value = PaintColor(macro.Value, macro.Color);
                }

                properText.Text = properText.Text.Replace(macro.Key, value);
            }
        }

        return properText;
    }

    /// <summary>
    /// Writes each channel as two uppercase hex digits in RGBA order, so opaque red gives FF0000FF;
    /// a Color argument reaches here through Unity's implicit conversion to 0-255 channels.
    /// </summary>
    public static string colorToHex(Color32 color)
    {
        string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
        return hex;
    }

    public static string PaintColor(string text, Color color)
    {
        // Builds a rich text color tag, e.g. PaintColor("Bob", Color.red) returns
        // <color=#FF0000FF>Bob</color>.
        return "<color=#" + colorToHex(color) + ">" + text + "</color>";
    }

    /// <summary>
    /// Script text중의 가장 긴 text 길이를 구한다.
    /// </summary>
    private int ComputeMaxScriptTextLength(List<CinemaDialog.MacroString> macros)
    {
        if (ScriptObjects == null)
        {
            return 0;
        }

        int maxLength = 0;

        foreach (GameObject scriptObject in ScriptObjects)
        {
            if (scriptObject == null)
            {
                continue;
            }

            // Colors are not painted here, so tag characters do not count toward the length; a
            // macro value "Bob" adds 3 characters, not 3 plus the tag length.
            MultiLanguage.ProperLangText properText = GetScriptText(scriptObject, macros, false);

            maxLength = Mathf.Max(maxLength, properText.Text.Length);
        }

        return maxLength;
    }

    /// <summary>
    /// Script Objects의 Text를 모두 설정한다.(타이핑 효과를 적용하지 않는 경우)
    /// </summary>
    private void SetSquenceScriptText(List<CinemaDialog.MacroString> macros)
    {
        if (ScriptObjects == null)
        {
            return;
        }
        
        foreach (GameObject scriptObject in ScriptObjects)
        {
            if (scriptObject == null)
            {
                continue;
            }

            MultiLanguage.ProperLangText properText = GetScriptText(scriptObject, macros, true);

            // Non-typing path: the full text, with colored macro values, is written in one step.
            TextMeshSetter.SetText(scriptObject.transform, properText);
        }
    }

    /// <summary>
    /// Script Objects의 Text를 비워 놓는다.
    /// </summary>
    private void SetSquenceScriptTextToEmpty()
    {
        if (ScriptObjects == null)
        {
            return;
        }

        foreach (GameObject scriptObject in ScriptObjects)
        {
            if (scriptObject == null)
            {
                continue;
            }

            // Cleared before typing starts so none of the full text shows on the first frame.
            TextMeshSetter.SetText(scriptObject.transform, string.Empty);
        }
    }

    private void MakeCombinedPartialColorText(List<CinemaDialog.MacroString> macros)
    {
        ScriptObjectsCombinedPartialColorTextList.Clear();

        if (ScriptObjects == null)
        {
            return;
        }        

        foreach (GameObject scriptObject in ScriptObjects)
        {
            if (scriptObject == null)
            {
                // The null placeholder keeps this list index-aligned with ScriptObjects;
                // UpdateTyping skips the same index because the object itself is null.
                ScriptObjectsCombinedPartialColorTextList.Add(null);
                continue;
            }

            MultiLanguage.ProperLangText properText = MultiLanguage.KeyToText(scriptObject, MultiLanguageKey);

            // Unlike the non-typing path, the raw localized text is passed together with the macro
            // list instead of the output of GetScriptText.
            CinemaUtil_TypingText.CombinedPartialColorText combinedPartialColorText = CinemaUtil_TypingText.MakeCombinedPartialColorText(properText.Text, macros);

            ScriptObjectsCombinedPartialColorTextList.Add(combinedPartialColorText);
        }
    }

    #endregion

    #region Close

    public override void CloseCinemaAction(CinemaDialog cinemaDialog)
    {
        // Within this class, only this override hides the script objects; ExitCinemaAction leaves
        // them active.
        SetActiveScripts(false);
    }

    private void SetActiveScripts(bool active)
    {
        if (ScriptObjects == null)
        {
            return;
        }

        foreach (GameObject scriptObject in ScriptObjects)
        {
            if (scriptObject == null)
            {
                continue;
            }

            GameObjectActiveSetter.SetActive(scriptObject, active);
        }
    }
    #endregion

    #region Typing

    /// <summary>
    /// 타이핑 효과를 사용하는지 체크한다.
    /// </summary>
    private bool IsTypingText(CinemaDialog cinemaDialog)
    {
        // Typing is used only when both speeds are non-zero; a zero in either factor shows the
        // whole text at once.
        return (TypingSpeed * cinemaDialog.ScriptTypingSpeed == 0 ? false : true);
    }

    #endregion

    #region CinemaAction override functions

    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        base.EnterCinemaAction(cinemaDialog, sequence, parentAction);

        if (IsTypingText(cinemaDialog) == false)
        {
            SetSquenceScriptText(cinemaDialog.MacroStringList);
        }
        else
        {
            // typing text 초기화
            SetSquenceScriptTextToEmpty();
            // The target is the longest text across all objects, so typing continues until the
            // longest one is complete.
            MaxTypingCount = ComputeMaxScriptTextLength(cinemaDialog.MacroStringList);
            DisplayTypingCount = 0;
            // Built from the dialog's current MacroStringList, so macros set through
            // SetStringMacro before entry are included.
            MakeCombinedPartialColorText(cinemaDialog.MacroStringList);
        }
        
        // Objects are activated only after their text has been set or cleared.
        SetActiveScripts(true);
    }

    private void UpdateTyping(CinemaDialog cinemaDialog)
    {
        // 타이핑 효과를 사용하지 않으면 그냥 넘어간다.
        if (IsTypingText(cinemaDialog) == false)
        {
            return;
        }

        // 타이핑 카운트가 최대값인경우는 그냥 넘어간다.
        if (MaxTypingCount <= DisplayTypingCount)
        {
            // Once the target is reached, the text is no longer rewritten each frame.
            return;
        }

        AccTime += Time.deltaTime;

        // Characters earned since the last advance, whole plus fraction: elapsed seconds times
        // characters per second.
        float nextCalcTypingCount = (AccTime) * TypingSpeed * cinemaDialog.ScriptTypingSpeed;

        int incTypingCount = (int)nextCalcTypingCount;

        // The count advances only when at least two whole characters have accrued, and the
        // fractional remainder is turned back into seconds. E.g. speeds 20 and 1 with AccTime 0.13
        // give 2.6, so 2 characters are added and AccTime becomes 0.6 / 20 = 0.03.
        if (1 < incTypingCount)
        {
            AccTime = (nextCalcTypingCount - incTypingCount) / (TypingSpeed * cinemaDialog.ScriptTypingSpeed);
            DisplayTypingCount += incTypingCount;
        }
                
        if (MaxTypingCount <= DisplayTypingCount)
        {
            // Clamps overshoot so MakeLengthText is never asked for more than the longest text
            // length.
            DisplayTypingCount = MaxTypingCount;
        }

        // 타이핑 효과 적용.
        UpdateTyping(DisplayTypingCount);
    }

    /// <summary>
    /// 주어진 길이 만큼만 스크립트를 설정함으로써 타이핑 효과를 내도록 한다.
    /// </summary>
    private void UpdateTyping(int typingTextLength)
    {
        if (ScriptObjects == null || ScriptObjectsCombinedPartialColorTextList.Count == 0)
        {
            return;
        }

        // If ScriptObjects no longer matches the partial text list in length, nothing is written.
        if (ScriptObjects.Count != ScriptObjectsCombinedPartialColorTextList.Count)
        {
            return;
        }

        // 주어진 길이 만큼만 스크립트를 설정한다.
        for (int index = 0; index < ScriptObjects.Count; ++index)
        {
            if (ScriptObjects[index] == null)
            {
                continue;
            }

            CinemaUtil_TypingText.CombinedPartialColorText combinedPartialColorText = ScriptObjectsCombinedPartialColorTextList[index];

            // The shared count is applied to every object, whatever the length of its own text.
            string text = combinedPartialColorText.MakeLengthText(typingTextLength);

            TextMeshSetter.SetText(ScriptObjects[index].transform, text);
        }
    }

    /// <summary>
    /// 타이핑 효과가 끝났는지 체크한다.
    /// </summary>
    private bool IsTypingOver(CinemaDialog cinemaDialog)
    {
        if (IsTypingText(cinemaDialog))
        {
            return MaxTypingCount <= DisplayTypingCount;
        }

        // Without typing the whole text was written at entry, so typing counts as over.
        return true;
    }

    public override void UpdateCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, out bool exitAction)
    {
        exitAction = false;

        bool isWaitAddAction = false;

        // add action이 없을 때는 바로 exit한다.
        base.UpdateCinemaAction(cinemaDialog, sequence, out isWaitAddAction);

        // Exit needs both the base update's isWaitAddAction flag and finished typing.
        if (isWaitAddAction)
        {
            // typing이 끝날 때 exit한다.
            if (IsTypingOver(cinemaDialog))
            {
                // Typing is still advanced below in this same call, after the exit decision.
                exitAction = true;
            }
        }

        // 타이핑 효과
        UpdateTyping(cinemaDialog);
    }
    
    public override void ExitCinemaAction(CinemaDialog cinemaDialog, CinemaSequence cinemaSequence)
    {
        // Only forwards to the base; the script objects stay active and keep their text.
        base.ExitCinemaAction(cinemaDialog, cinemaSequence);
    }
    #endregion
}
