/*
 * Drives a full-screen fade by toggling and tinting the BlackScreen child; an alpha of exactly
 * zero hides it, and any other value shows it with that alpha.
 */
using UnityEngine;

public class StageFadeUi : MonoBehaviour 
{
	// Use this for initialization
	void Awake() {
		enabled = false;
	}

	public void SetFadeAlpha(float alpha)
    {
        // Exact zero hides the object instead of drawing a transparent sprite; values just above
        // zero still activate it.
        if (alpha == 0.0f)
        {
            Transform blackScreenTransform = transform.Find("BlackScreen");
            if (blackScreenTransform != null && blackScreenTransform.gameObject.activeSelf)
                blackScreenTransform.gameObject.SetActive(false);
        }
        else
        {
            Transform blackScreenTransform = transform.Find("BlackScreen");
            if (blackScreenTransform != null)
            {
                if (!blackScreenTransform.gameObject.activeSelf)
                    blackScreenTransform.gameObject.SetActive(true);

                if (blackScreenTransform.GetComponent<Renderer>() != null)
                {
                    // The renderer on BlackScreen must be a SpriteRenderer, as this cast would
                    // throw for another renderer type.
                    SpriteRenderer imageRenderer = (SpriteRenderer)blackScreenTransform.GetComponent<Renderer>();
                    if (imageRenderer != null)
                    {
                        Color color = imageRenderer.color;
                        color.a = alpha;
                        imageRenderer.color = color;
                    }
                }
            }
        }
	}
}
