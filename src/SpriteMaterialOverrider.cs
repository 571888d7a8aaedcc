/*
 * Supplies one shared replacement material stored on a prefab that ManualFactory finds by name,
 * caching that prefab in a static field after the first successful lookup.
 */
using UnityEngine;

public class SpriteMaterialOverrider : MonoBehaviour
{
    public Material ReplacingMaterial;

    static GameObject SpriteMaterialOverriderPrefab = null;

    public static Material GetReplacingMaterial()
    {
        if (SpriteMaterialOverriderPrefab == null)
        {
            ManualFactory factory = ManualFactory.GetFactory();
            SpriteMaterialOverriderPrefab = factory.FindPrefab("SpriteMaterialOverrider");
        }
        // A failed lookup is retried on every call until it succeeds; afterwards every caller gets
        // the material assigned on the prefab's component.
        if (SpriteMaterialOverriderPrefab == null)
        {
            return null;
        }
        SpriteMaterialOverrider overrider = SpriteMaterialOverriderPrefab.GetComponent<SpriteMaterialOverrider>();
        return overrider.ReplacingMaterial;
    }
}
