using UnityEngine;

/// <summary>
/// Static helpers that put text on a GUI object: on its TextMesh (through its TextMeshStringCopyer
/// when it has one, so the copies follow), else on its GuiLetterText. Missing objects are ignored.
/// </summary>
public class TextMeshSetter
{
    public static void SetText(Transform textTransform, string text)
    {
        SetTextWithFontSize(textTransform, text, 0);
    }

    /// <summary>
    /// A font size of 0 keeps the current size.
    /// </summary>
    public static void SetText(Transform textTransform, MultiLanguage.ProperLangText langText)
    {
        if (langText == null)
        {
            return;
        }
        SetTextWithFontSize(textTransform, langText.Text, langText.FontSize);
    }

    /// <summary>
    /// Sets the text of the descendant at path (e.g. "Price/NumberText").
    /// </summary>
    public static void SetText(Transform transform, string path, string text)
    {
        if (transform == null)
        {
            return;
        }
        SetText(transform.Find(path), text);
    }

    public static void SetText(Transform transform, string path, MultiLanguage.ProperLangText langText)
    {
        if (transform == null)
        {
            return;
        }
        SetText(transform.Find(path), langText);
    }

    /// <summary>
    /// Sets the descendant at path to the text that transform's MultiLangText holds under key.
    /// </summary>
    public static void SetKeyToText(Transform transform, string path, string key)
    {
        if (transform == null)
        {
            return;
        }
        SetText(transform, path, MultiLanguage.KeyToText(transform.gameObject, key));
    }

    /// <summary>
    /// A font size of 0 keeps the current size.
    /// </summary>
    public static void SetTextWithFontSize(Transform textTransform, string text, int fontSize)
    {
        if (textTransform == null)
        {
            return;
        }

        TextMeshStringCopyer textMeshCopyer = textTransform.gameObject.GetComponent<TextMeshStringCopyer>();
        if (textMeshCopyer != null)
        {
            textMeshCopyer.SetText(text, fontSize);
            return;
        }

        TextMesh textMesh = textTransform.gameObject.GetComponent<TextMesh>();
        if (textMesh != null)
        {
            textMesh.text = text;
            if (fontSize != 0)
            {
                textMesh.fontSize = fontSize;
            }
            return;
        }

        GuiLetterText letterText = textTransform.gameObject.GetComponent<GuiLetterText>();
        if (letterText != null)
        {
            letterText.SetText(text);
        }
    }

    /// <summary>
    /// Sets the text of the object's GuiLetterText.
    /// </summary>
    public static void SetLetterText(Transform letterTransform, string text)
    {
        if (letterTransform == null)
        {
            return;
        }

        GuiLetterText letterText = letterTransform.gameObject.GetComponent<GuiLetterText>();
        if (letterText != null)
        {
            letterText.SetText(text);
        }
    }

    public static void SetLetterText(Transform transform, string path, string text)
    {
        if (transform == null)
        {
            return;
        }
        SetLetterText(transform.Find(path), text);
    }

    /// <summary>
    /// Cuts characters off the end of text until the object's TextMesh, holding it, is no wider
    /// than the object's Collider (the text box). The TextMesh keeps its own text. Without a
    /// TextMesh, renderer or collider the text is returned whole.
    /// </summary>
    public static string ComputeFittingText(GameObject textMeshObject, string text)
    {
        if (textMeshObject == null)
        {
            return text;
        }

        TextMesh textMesh = textMeshObject.GetComponent<TextMesh>();
        Renderer textRenderer = textMeshObject.GetComponent<Renderer>();
        Collider textBox = textMeshObject.GetComponent<Collider>();
        if (textMesh == null || textRenderer == null || textBox == null)
        {
            return text;
        }

        float maxWidth = textBox.bounds.size.x;
        string shownText = textMesh.text;

        string fittingText = text;
        textMesh.text = fittingText;
        while (fittingText.Length > 0 && textRenderer.bounds.size.x > maxWidth)
        {
            fittingText = fittingText.Substring(0, fittingText.Length - 1);
            textMesh.text = fittingText;
        }

        textMesh.text = shownText;
        return fittingText;
    }
}
