/*
 * Every frame, applies one color to each object in TargetObjects, copying all channels, only RGB,
 * or only alpha, as CopyColorType selects. The static CopyColorToTargetObject does the work and
 * can also be called directly. It first forwards to a DamageNumberText if one is present. It then
 * sets a SpriteRenderer's color, or, for any other renderer, a TextMesh's color. Null list entries
 * are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorCopyer : MonoBehaviour
{
    public enum COPY_COLOR_TYPE
    {
        RGBA,
        RGB,
        A
    }

    public COPY_COLOR_TYPE CopyColorType = COPY_COLOR_TYPE.RGBA;
    public Color Color = Color.white;
    public List<GameObject> TargetObjects = new List<GameObject>();

    void Update()
    {
        foreach (GameObject targetObject in TargetObjects) {
            CopyColorToTargetObject(CopyColorType, Color, targetObject);
        }

    }


    public static void CopyColorToTargetObject(COPY_COLOR_TYPE copyColorType, Color color, GameObject targetObject)
    {
        if (targetObject == null)
        {
            return;
        }

        DamageNumberText damageNumberText = targetObject.GetComponent<DamageNumberText>();
        if (damageNumberText != null)
        {
            damageNumberText.SetLettersColor(copyColorType, color);
        }


        // Objects without a Renderer stop here, but any DamageNumberText on them has already been
        // recolored.
        if (targetObject.GetComponent<Renderer>() == null)
        {
            return;
        }


        if (targetObject.GetComponent<Renderer>() is SpriteRenderer)
        {
            SpriteRenderer spriteRenderer = (SpriteRenderer)targetObject.GetComponent<Renderer>();
            // RGBA replaces the whole color. The RGB and A checks below are a separate chain that
            // RGBA never matches. For example, an RGB copy of (0,1,0,1) onto (1,0,0,0.5) gives
            // (0,1,0,0.5).
            if (copyColorType == COPY_COLOR_TYPE.RGBA)
            {
                spriteRenderer.color = color;
            }


            if (copyColorType == COPY_COLOR_TYPE.RGB)
            {
                Color targetColor = spriteRenderer.color;
                targetColor.r = color.r;
                targetColor.g = color.g;
                targetColor.b = color.b;
                spriteRenderer.color = targetColor;
            }

            else if (copyColorType == COPY_COLOR_TYPE.A)
            {
                Color targetColor = spriteRenderer.color;
                targetColor.a = color.a;
                spriteRenderer.color = targetColor;
            }

        }

        else
        {
            // A renderer that is not a sprite is only recolored through a TextMesh on the same
            // object.
            TextMesh textMesh = targetObject.GetComponent<TextMesh>();
            if (textMesh != null)
            {
                if (copyColorType == COPY_COLOR_TYPE.RGBA)
                {
                    textMesh.color = color;
                }


                if (copyColorType == COPY_COLOR_TYPE.RGB)
                {
                    Color targetColor = textMesh.color;
                    targetColor.r = color.r;
                    targetColor.g = color.g;
                    targetColor.b = color.b;
                    textMesh.color = targetColor;
                }

                else if (copyColorType == COPY_COLOR_TYPE.A)
                {
                    Color targetColor = textMesh.color;
                    targetColor.a = color.a;
                    textMesh.color = targetColor;
                }
            }
        }
    }

}
