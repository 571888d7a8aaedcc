/*
 * Gives the SpriteRenderers on this object, and optionally all of its descendants, a world-space
 * clipping circle through per-renderer MaterialPropertyBlocks. The shared materials themselves are
 * not touched. Every frame it recomputes the circle from the transform position plus Center and
 * rewrites the blocks only when the packed value has changed. Each block is kept in a
 * MaterialPropertyBlockComponent on the renderer's object, which is added on demand.
 */
using UnityEngine;

public class ShaderCircleClipper : MonoBehaviour
{
    public Vector3 Center;
    public float Radius;

    private bool RenderingBlockIsWritten = false;

    public bool ClipSelf = true;
    public bool ClipAllDescendant = true;

   

    /// <summary>
    /// Packs the center in x, y and z and the squared radius in w. For example, center (1,2,0) with
    /// Radius 3 gives (1,2,0,9).
    /// </summary>
    private Vector4 CachedClippingCircle = Vector4.zero;

    void CacheClippingRect(out bool isChanged)
    {
        isChanged = false;
       

        // Center is added as a plain world offset; the transform's scale and rotation are ignored.
        Vector3 center = transform.position + Center;


        Vector4 cachedClippingCircle = new Vector4(center.x, center.y, center.z, Radius*Radius);
        if (CachedClippingCircle != cachedClippingCircle)
        {
            CachedClippingCircle = cachedClippingCircle;
            isChanged = true;
        }


    }


    
    void Start()
    {
        AssignClipperToMaterial();
    }

    void Update()
    {
        AssignClipperToMaterial();
    }




    //===================================================================
    // Clipping Assignment
    //===================================================================

    public void AssignClipperToMaterial()
    {
        bool isChanged = false;
        CacheClippingRect(out isChanged);
        // When the circle is unchanged, the whole walk over renderers is skipped.
        if (isChanged == false)
        {
            return;
        }

       
        if (ClipSelf == true)
        {
            AssignPropertyBlockToRenderer(gameObject);
        }

        if (ClipAllDescendant == true)
        {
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

        MaterialPropertyBlockComponent cacheComponent = targetObject.GetComponent<MaterialPropertyBlockComponent>();
        if (cacheComponent == null)
        {
            cacheComponent = targetObject.AddComponent<MaterialPropertyBlockComponent>();
        }


        if (cacheComponent.MaterialPropertyBlock == null)
        {
            cacheComponent.InitPropertyBlock();
        }

        MaterialPropertyBlock materialPropertyBlock = cacheComponent.MaterialPropertyBlock;
        // Clearing and then reading the renderer's current block keeps properties that other code
        // has set, so only _ClippingCircle is replaced.
        materialPropertyBlock.Clear();
        realRenderer.GetPropertyBlock(materialPropertyBlock);
      
        materialPropertyBlock.SetVector("_ClippingCircle", CachedClippingCircle);



        realRenderer.SetPropertyBlock(materialPropertyBlock);
    }


    void OnDrawGizmos()
    {

        // The gizmo uses the unsquared Radius, matching the circle sent to the shader.
        Gizmos.DrawWireSphere(transform.position + Center, Radius);

    }
    


}
