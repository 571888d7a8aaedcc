/*
 * Draws a number string as a row of SpriteRenderer children, using glyphs from a letter set
 * registered through LetterSetFactory. It adds more children when a longer string needs them,
 * places each glyph by its letter width and the chosen alignment, and hides any children left
 * over.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageNumberText : MonoBehaviour
{
    public GuiLetterSet LetterSetPrefab;
    /// <summary>
    /// Fetched on the first SetNumberText call when a prefab is set.
    /// </summary>
    GuiLetterSet ManagingLetterSet = null;
    /// <summary>
    /// Starts as "0", so a first call with "0" returns before any sprite is built.
    /// </summary>
    string NumberText = "0";
    public GuiLetterText.ALIGN_HORIZON AlignHorizon = GuiLetterText.ALIGN_HORIZON.ALIGN_LEFT;
    public int RenderingOrder = 0;
	public string LetterLayerName = string.Empty;
	public string SortingLayerName = string.Empty;
    List<SpriteRenderer> SpriteRenderers = new List<SpriteRenderer>();
    public Color TextColor = Color.white;
    public Material DamageTextMaterial = null;
    public float LetterWidthSpace;
    bool RegisteredLetterSet = false;
    public void SetNumberText(string numberText)
    {
        // With no letter set prefab nothing is drawn.
        if (LetterSetPrefab == null) return;

        if (ManagingLetterSet == null)
        {
            var letterObject = LetterSetFactory.StaticRegisterLetterSet(LetterSetPrefab.gameObject);
            if (letterObject != null)
            {
                ManagingLetterSet = letterObject.GetComponent<GuiLetterSet>();
            }
        }

        // Setting the same text skips layout, so changes to TextColor or RenderingOrder only take
        // effect with the next different text.
        if (NumberText == numberText) return;
        
        NumberText = numberText;
        

        // Children are only ever added, never removed; shorter text hides the extras instead.
        if (SpriteRenderers.Count < NumberText.Length)
        {
            AppendNumberObject(NumberText.Length - SpriteRenderers.Count);
        }
        
        // Layout follows the count of returned letter infos, which may differ from the string
        // length.
        var letterInfos = ManagingLetterSet.GetLetterInfoArray(NumberText);
        
        int letterCount = letterInfos.Count;
        
        if (letterCount <= 0)
        {
            return;
        }

        float totalWidth = 0.0f;
        float letterWidth = letterInfos[0].Letter.GetLetterWidth();
        foreach (var LetterInfo in letterInfos)
        {
            totalWidth += LetterInfo.Letter.GetLetterWidth();
        }

        float letterStartX = 0.0f;
		// One spacing is counted per character, including after the last one.
		float NumberTextWidth = totalWidth + LetterWidthSpace * NumberText.Length;
        if (AlignHorizon == GuiLetterText.ALIGN_HORIZON.ALIGN_LEFT)
        {
            letterStartX = 0.0f;
        }
        else if (AlignHorizon == GuiLetterText.ALIGN_HORIZON.ALIGN_RIGHT)
        {
            // Right alignment ends the text at x=0. With two glyphs 20 wide and a spacing of 2,
            // the width is 44, so the glyph centres land at -34 and -12.
            letterStartX -= NumberTextWidth;
        }
        else if (AlignHorizon == GuiLetterText.ALIGN_HORIZON.ALIGN_CENTER)
        {
            letterStartX -= NumberTextWidth * 0.5f;
        }

        float CurrentX = letterStartX;

        for (int i = 0; i < letterInfos.Count; ++i)
        {
            SpriteRenderers[i].gameObject.SetActive(true);
            SpriteRenderers[i].sprite = letterInfos[i].Sprite;

            SpriteRenderers[i].GetComponent<Renderer>().sortingOrder = RenderingOrder;
            SpriteRenderers[i].color = TextColor;

            Vector3 localPos = SpriteRenderers[i].transform.localPosition;
			float LetterWidth = letterInfos[i].Letter.GetLetterWidth();
			// Sprites are placed by their centre, so half the glyph width is added to the running
			// left edge.
			localPos.x = CurrentX + LetterWidth * 0.5f;
            SpriteRenderers[i].transform.localPosition = localPos;

			CurrentX += ( LetterWidth + LetterWidthSpace );
        }

        // Children beyond the current text stay pooled but hidden.
        for (int i = letterInfos.Count; i < SpriteRenderers.Count; ++i)
        {
            SpriteRenderers[i].gameObject.SetActive(false);
        }
    }

    void AppendNumberObject(int appendCount)
    {
        int beforeCount = SpriteRenderers.Count;
        for (int i = 0; i < appendCount; ++i)
        {
            int createNum = beforeCount + i;
            // Each new child is named after its index in SpriteRenderers.
            GameObject numberObj = new GameObject(createNum.ToString());
            SpriteRenderer spriteRenderer = numberObj.AddComponent<SpriteRenderer>();
            spriteRenderer.material = DamageTextMaterial;
            LocalTransformData.AttachKeepingLocal(numberObj.transform, transform);
            SpriteRenderers.Add(spriteRenderer);

            SetLayers(numberObj);
        }
    }

    /// <summary>
    /// RGBA replaces the whole colour; RGB keeps each sprite's alpha; A changes only alpha, which
    /// suits fades.
    /// </summary>
    public void SetLettersColor(ColorCopyer.COPY_COLOR_TYPE CopyColorType, Color c)
    {
        foreach (var spriteRenderer in SpriteRenderers)
        {
            if (CopyColorType == ColorCopyer.COPY_COLOR_TYPE.RGBA)
            {
                spriteRenderer.color = c;
            }
            else if (CopyColorType == ColorCopyer.COPY_COLOR_TYPE.RGB)
            {
                Color c2 = spriteRenderer.color;
                c2.r = c.r;
                c2.g = c.g;
                c2.b = c.b;
                spriteRenderer.color = c2;
            }
            else if (CopyColorType == ColorCopyer.COPY_COLOR_TYPE.A)
            {
                Color c2 = spriteRenderer.color;
                c2.a = c.a;
                spriteRenderer.color = c2;
            }
        }
    }

	/// <summary>
	/// An empty name leaves the default layer or sorting layer unchanged.
	/// </summary>
	void SetLayers( GameObject letterObject )
	{
		if( LetterLayerName != string.Empty )
		{
			int Layer = LayerMask.NameToLayer( LetterLayerName);
			letterObject.layer = Layer;
		}

		if( SortingLayerName != string.Empty )
		{
			letterObject.GetComponent< Renderer >().sortingLayerName = SortingLayerName;
		}
	}
}
