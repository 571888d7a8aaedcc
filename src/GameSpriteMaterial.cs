/*
 * At start, when the scene config enables sprite shear, gives renderers the override material.
 * Depending on SetType, it sets this object, its direct children, or all descendants, then
 * disables the component so this runs once.
 */
using UnityEngine;

public class GameSpriteMaterial : MonoBehaviour
{
	public enum MATERIAL_SET_TYPE
	{
		SET_ONESELF = 0,
		SET_CHILDREN = 1,
		SET_DESCENDANT = 2,
	}
	
	public MATERIAL_SET_TYPE SetType;
	
	// Use this for initialization
	void Start ()
	{
		SceneConfig SceneConfigObject = SceneConfig.GetSceneConfig();
		if(SceneConfigObject.SpriteIsShear == true)
		{
			Material OverrideMaterial = SpriteMaterialOverrider.GetReplacingMaterial();
			if(OverrideMaterial != null)
			{
				if(SetType == MATERIAL_SET_TYPE.SET_ONESELF)
				{
					if(GetComponent<Renderer>() != null)
					{
						GetComponent<Renderer>().material = OverrideMaterial;
					}
				}
				else if(SetType == MATERIAL_SET_TYPE.SET_CHILDREN)
				{
					foreach(Transform OneTransform in gameObject.transform)
					{
						if(OneTransform.gameObject.GetComponent<Renderer>() != null)
						{
							OneTransform.gameObject.GetComponent<Renderer>().material = OverrideMaterial;
						}
					}
				}
				else if(SetType == MATERIAL_SET_TYPE.SET_DESCENDANT)
				{
					SetDescendantMaterial(transform, OverrideMaterial);
				}
			}
		}
		
		// This runs on every path, including when shear is off or no override material is
		// returned.
		enabled = false;
	}
	
	public static void SetDescendantMaterial
	(
		Transform parentTransform,
		Material overrideMaterial
	)
	{
		foreach(Transform OneTransform in parentTransform)
		{
			if(OneTransform.gameObject.GetComponent<Renderer>() != null)
			{
				OneTransform.gameObject.GetComponent<Renderer>().material = overrideMaterial;
			}
			
			// The recursion reaches renderers at any depth below the starting transform, but the
			// starting object's own renderer is not changed.
			SetDescendantMaterial(OneTransform, overrideMaterial);
		}
	}
}
