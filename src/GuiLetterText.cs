using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Text drawn with the letter sprites of a GuiLetterSet: one SpriteRenderer child per letter, laid
/// out in a row from this object's origin by AlignHorizon. Letters the set lacks are skipped.
/// </summary>
public class GuiLetterText : MonoBehaviour
{
    public enum ALIGN_HORIZON
    {
        ALIGN_LEFT,
        ALIGN_CENTER,
        ALIGN_RIGHT,
    }

    public GuiLetterSet LetterSetPrefab;
    public ALIGN_HORIZON AlignHorizon = ALIGN_HORIZON.ALIGN_LEFT;
    public float LetterWidthSpace;
    public Color TextColor = Color.white;
    public string SortingLayerName = string.Empty;
    public int SortingOrder = 0;

    string ShownText = string.Empty;
    List<SpriteRenderer> LetterRenderers = new List<SpriteRenderer>();

    /// <summary>
    /// The text last given to SetText.
    /// </summary>
    public string CurrentText
    {
        get { return ShownText; }
    }

    void Awake()
    {
        // Laid out only by SetText.
        enabled = false;
    }

    /// <summary>
    /// Lays the letters out again; renderers are reused and the spare ones hidden.
    /// </summary>
    public void SetText(string text)
    {
        ShownText = text;

        if (LetterSetPrefab == null)
        {
            return;
        }

        GameObject letterSetObject = LetterSetFactory.StaticRegisterLetterSet(LetterSetPrefab.gameObject);
        GuiLetterSet letterSet = letterSetObject.GetComponent<GuiLetterSet>();
        List<GuiLetterSet.LetterInfo> letterInfos = letterSet.GetLetterInfoArray(text);

        while (LetterRenderers.Count < letterInfos.Count)
        {
            LetterRenderers.Add(CreateLetterRenderer(LetterRenderers.Count));
        }

        float textWidth = 0.0f;
        foreach (GuiLetterSet.LetterInfo letterInfo in letterInfos)
        {
            textWidth += letterInfo.Letter.GetLetterWidth() + LetterWidthSpace;
        }

        float currentX = 0.0f;
        if (AlignHorizon == ALIGN_HORIZON.ALIGN_CENTER)
        {
            currentX = -textWidth * 0.5f;
        }
        else if (AlignHorizon == ALIGN_HORIZON.ALIGN_RIGHT)
        {
            currentX = -textWidth;
        }

        for (int i = 0; i < letterInfos.Count; ++i)
        {
            SpriteRenderer letterRenderer = LetterRenderers[i];
            letterRenderer.gameObject.SetActive(true);
            letterRenderer.sprite = letterInfos[i].Sprite;
            letterRenderer.color = TextColor;
            letterRenderer.sortingOrder = SortingOrder;

            // Sprites are centred, so each sits half its width past the cursor.
            float letterWidth = letterInfos[i].Letter.GetLetterWidth();
            Vector3 localPosition = letterRenderer.transform.localPosition;
            localPosition.x = currentX + letterWidth * 0.5f;
            letterRenderer.transform.localPosition = localPosition;

            currentX += letterWidth + LetterWidthSpace;
        }

        for (int i = letterInfos.Count; i < LetterRenderers.Count; ++i)
        {
            LetterRenderers[i].gameObject.SetActive(false);
        }
    }

    SpriteRenderer CreateLetterRenderer(int letterIndex)
    {
        GameObject letterObject = new GameObject("Letter" + letterIndex);
        letterObject.layer = gameObject.layer;
        SpriteRenderer letterRenderer = letterObject.AddComponent<SpriteRenderer>();
        if (SortingLayerName != string.Empty)
        {
            letterRenderer.sortingLayerName = SortingLayerName;
        }
        LocalTransformData.AttachKeepingLocal(letterObject.transform, transform);
        return letterRenderer;
    }
}
