/*
 * Controls one pooled floating damage number. On reuse it takes sorting orders and a colour from
 * DamageTextManager, plays its animation, counts down its lifetime and then hands itself back to
 * the manager's pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageText : MonoBehaviour
{
    public DamageTextManager.DAMAGE_SHAPE_TYPE DamageShapeType = DamageTextManager.DAMAGE_SHAPE_TYPE.DAMAGE_NORMAL;
    public DamageNumberText NumberText;
    /// <summary>
    /// The source prefab, kept so each reuse can reset the lifetime to the prefab's value.
    /// </summary>
    DamageText PrefabDamageText;

    public float DestroyAfterTime = 1.0f;

    public List<SpriteRenderer> OrderingSpriteRenderers = new List<SpriteRenderer>();

    public void SetPrefabDamageText(GameObject prefabDamageText)
    {
        PrefabDamageText = prefabDamageText.GetComponent<DamageText>();
    }

    public void SetDamageNumberText(string damageNumberText)
    {
        NumberText.SetNumberText(damageNumberText);
    }

	/// <summary>
	/// Returns the next free rendering order so the manager can keep one running counter across all
	/// texts.
	/// </summary>
	public int InitDamageText( int renderingOrder, Color textColor )
    {
		renderingOrder = InitColor( textColor, renderingOrder );

        // The lifetime is reset here because Update uses it up.
        DestroyAfterTime = PrefabDamageText.DestroyAfterTime;

        gameObject.SetActive(true);
        if (GetComponent<Animation>() != null)
        {
            GetComponent<Animation>().Play();
        }

		return renderingOrder;
    }

	int InitColor(Color colorRgb, int renderingOrder)
	{
		// Each non-null renderer takes the next order in turn. Starting at 10 with two renderers
		// gives 10 and 11, the number text gets 12, and 13 is returned.
		foreach( SpriteRenderer ordering in OrderingSpriteRenderers )
		{
			if( ordering == null )
			{
				continue;
			}
			
			ordering.GetComponent<Renderer>().sortingOrder = renderingOrder;
			
			++ renderingOrder;
		}

		if( NumberText != null )
		{
			Color textColor = NumberText.TextColor;
			// Only RGB is taken from the colour, so the number text keeps its own alpha.
			textColor.r = colorRgb.r;
			textColor.g = colorRgb.g;
			textColor.b = colorRgb.b;
			NumberText.TextColor = textColor;
			NumberText.RenderingOrder = renderingOrder;
			++ renderingOrder;
		}

		return renderingOrder;
	}

    void Update()
    {
        DestroyAfterTime -= Time.deltaTime;
        // When time runs out the object is returned to the pool instead of destroyed; deactivation
        // there stops Update.
        if (DestroyAfterTime < 0.0f)
        {
            DamageTextManager damageTextManager = DamageTextManager.GetDamageTextManager();
            damageTextManager.RestoreDamageText(this);
            return;
        }

    }
}
