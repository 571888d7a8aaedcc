/*
 * Sets text and font size on this object's TextMesh and mirrors both to the TextMesh of each
 * object in CopyToObjects, skipping null entries and objects without a TextMesh.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextMeshStringCopyer : MonoBehaviour
{
    public List<GameObject> CopyToObjects;

    private TextMesh TextMeshObject;

    void Awake()
    {
        // The component has no per-frame work, so it is disabled; its TextMesh is looked up lazily
        // on first use and then cached.
        this.enabled = false;

        // 캐시
        TextMeshObject = null;
    }

    private TextMesh GetTextMesh()
    {
        if (TextMeshObject == null)
        {
            TextMeshObject = gameObject.GetComponent<TextMesh>();
        }

        return TextMeshObject;
    }

    public string GetText()
    {
        TextMesh textMesh = GetTextMesh();

        if (textMesh == null)
        {
            return string.Empty;
        }

        return textMesh.text;
    }

    public void SetText(string text)
    {
        // A font size of 0 means each mesh keeps its current size.
        SetText(text, 0);
    }

    public void SetText(string text, int fontSize)
    {
        TextMesh textMesh = GetTextMesh();

        if (textMesh == null)
        {
            // Without its own TextMesh, nothing is copied to the other objects either.
            return;
        }

        textMesh.text = text;

        if (fontSize != 0)
        {
            textMesh.fontSize = fontSize;
        }

        foreach (GameObject copyToObject in CopyToObjects)
        {
            if (copyToObject == null)
            {
                continue;
            }

            TextMesh copyToTextMesh
                = copyToObject.GetComponent<TextMesh>();
            if (copyToTextMesh == null)
            {
                continue;
            }

            copyToTextMesh.text = text;

            if (fontSize != 0)
            {
                copyToTextMesh.fontSize = fontSize;
            }
        }
    }
}
