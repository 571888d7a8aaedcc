/*
 * Fades a captured sprite hierarchy from StartColor to EndColor as its DestroyAfterObject timer
 * changes. It repaints every SpriteRenderer in the hierarchy each frame. SetBlendingColor is
 * called right after AddComponent, before Start runs.
 */
using UnityEngine;

public class CapturedAvatar : MonoBehaviour
{
    private Color StartColor;
    private Color EndColor;

    private DestroyAfterObject DestroyAfterObjectComponent;
    private float FullLifeTime;

    public void SetBlendingColor(Color startColor, Color endColor)
    {
        StartColor = startColor;
        EndColor = endColor;
    }

    private void Start()
    {
        DestroyAfterObjectComponent = GetComponent<DestroyAfterObject>();
        if (DestroyAfterObjectComponent == null) {
            return;
        }

        // The starting value is read once here as the reference for the blend ratio.
        FullLifeTime = DestroyAfterObjectComponent.DestroyAfterTime;
    }

    private void Update()
    {
        if (DestroyAfterObjectComponent == null) {
            return;
        }

        // The ratio is 1 while DestroyAfterTime still equals its value at Start, giving
        // StartColor. At half that value it gives an even mix, and at 0 it gives EndColor.
        float time_ratio = DestroyAfterObjectComponent.DestroyAfterTime / FullLifeTime;

        Color blendedColor = StartColor * time_ratio + EndColor * (1.0f - time_ratio);

        PaintChildSprites(transform, blendedColor);
    }

    /// <summary>
    /// Paints the given object and then recurses depth-first into every descendant.
    /// </summary>
    private void PaintChildSprites(Transform targetTransform, Color blendedColor)
    {
        SpriteRenderer spriteRenderer = targetTransform.gameObject.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.color = blendedColor;
        }

        foreach (Transform child in targetTransform)
        {
            PaintChildSprites(child, blendedColor);
        }
    }
}
