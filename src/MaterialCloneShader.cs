/*
 * Base component that gives this object's SpriteRenderer, and optionally every descendant
 * SpriteRenderer, one shared material, normally a clone of MaterialPrefab. Subclasses override
 * CacheParameterChanged to detect changes in their inputs and UpdateParameters() to write those
 * inputs into MaterialInstance. The base calls UpdateParameters unconditionally after Start or
 * ChangeMaterialPrefab, and during Update only when a change is reported. With ApplyOnStart off,
 * nothing is assigned until ChangeMaterialPrefab is called.
 */
using UnityEngine;

public class MaterialCloneShader : MonoBehaviour
{
    public Material MaterialPrefab;
    /// <summary>
    /// The material given to every renderer. When ChangeMaterialPrefab is told not to clone, this
    /// is the prefab material itself, so writes to it reach every user of that material.
    /// </summary>
    protected Material MaterialInstance;

    public bool ClipSelf = true;
    public bool ClipAllDescendant = true;
    /// <summary>
    /// Subclasses use this name to find their camera through SceneSystem.
    /// </summary>
    public string CameraName = "GuiCamera";

    public bool ApplyOnStart = true;
    //===========================================================================================
    // CACHE PARAMETERS && UPDATE PARAMETERS
    //===========================================================================================
    public virtual void CacheParameterChanged(out bool isChanged)
    {
        // By default no change is reported, so parameters are written only on forced updates.
        isChanged = false;
    }
   
    //================================================================================
    // CACHE PARAMETERS && UPDATE PARAMETERS END
    //================================================================================



    void Start()
    {
        if (ApplyOnStart == true)
        {
            CreateMaterialInstance();

            AssignParametersToMaterial();
            // Forcing the update writes parameters even when the subclass cache reports no change.
            UpdateParameters(true);
        }

    }

    public void ChangeMaterialPrefab(Material clipperMaterialPrefab, bool makeMaterialInstance)
    {
        MaterialPrefab = clipperMaterialPrefab;
        if (makeMaterialInstance == true)
        {
            CreateMaterialInstance();
        }

        else
        {
            MaterialInstance = clipperMaterialPrefab;
        }

        AssignParametersToMaterial();
        UpdateParameters(true);
    }


    void Update()
    {
        UpdateParameters(false);
    }

    void CreateMaterialInstance()
    {
        if (MaterialPrefab == null)
        {
            // Without a prefab, MaterialInstance keeps its previous value. UpdateParameters then
            // returns early while that value is still null.
            return;
        }

        MaterialInstance = Instantiate(MaterialPrefab);
    }

    public void AssignParametersToMaterial()
    {
        if (ClipSelf == true)
        {
            AssignPropertyBlockToRenderer(gameObject);
        }

        if (ClipAllDescendant == true)
        {
            // Enumerating a Transform yields direct children only; AssignDescendant recurses to
            // deeper levels.
            foreach (Transform childTransform in transform)
            {
                AssignDescendant(childTransform);
            }
        }
    }

    void AssignDescendant(Transform parent)
    {
        AssignPropertyBlockToRenderer(parent.gameObject);

        foreach (Transform child in parent)
        {
            AssignDescendant(child);
        }
    }

    void AssignPropertyBlockToRenderer(GameObject targetObject)
    {
        SpriteRenderer realRenderer = targetObject.GetComponent<SpriteRenderer>();
        if (realRenderer == null)
        {
            return;
        }


        // Only SpriteRenderers are given the material; objects with other renderers are skipped.
        realRenderer.material = MaterialInstance;

    }


    void UpdateParameters(bool forceUpdate)
    {
        if (MaterialInstance == null)
        {
            return;
        }


        bool isChanged = false;
        // The change check runs even when forced, so subclass caches stay current.
        CacheParameterChanged(out isChanged);
        if (isChanged == false && forceUpdate == false)
        {
            return;
        }



        UpdateParameters();

   
    }




    public virtual void UpdateParameters()
    {

    }



}
