/*
 * Clips the SpriteRenderers on this object, and optionally its descendants, to a screen rectangle
 * passed as "_Clipper" through per-renderer MaterialPropertyBlocks. Every frame it takes a box at
 * the transform position plus Center with extent Size. It projects the box's minimum and maximum
 * corners through the camera named by CameraName and divides the results by that camera's pixel
 * size. The blocks are rewritten only when the packed rectangle has changed. If the camera is
 * missing or its pixel rect is empty, nothing is written that frame.
 */
using UnityEngine;

public class ShaderClipper : MonoBehaviour
{
    public Vector3 Center;
    public Vector3 Size;

    private bool RenderingBlockIsWritten = false;

    public bool ClipSelf = true;
    public bool ClipAllDescendant = true;

    /// <summary>
    /// This name is looked up through SceneSystem to find the projecting camera.
    /// </summary>
    public string CameraName = "GuiCamera";

    /// <summary>
    /// Packed as (xmin, xmax, ymin, ymax), each a fraction of the camera's pixel width or height,
    /// not as x, y, width and height.
    /// </summary>
    private Vector4 CachedClipperRect = Vector4.zero;

    void CacheClippingRect(out bool isChanged)
    {
        isChanged = false;
        Camera mainCamera = SceneSystem.GetSystemObject<Camera>(CameraName);
        if (mainCamera == null)
        {
            return;
        }

        Vector3 center = transform.position + Center;
        // Size is the full extent, so half of it offsets each corner. The transform's scale and
        // rotation are ignored.
        Vector3 size = Size * 0.5f;

        Vector3 minPos = center - size;
        Vector3 maxPos = center + size;
        Vector3 minScreenPos = mainCamera.WorldToScreenPoint(minPos);
        Vector3 maxScreenPos = mainCamera.WorldToScreenPoint(maxPos);

        // Taking the per-component min and max keeps the rectangle ordered even if the projection
        // flips an axis.
        Vector3 minVector = Vector3.Min(minScreenPos, maxScreenPos);
        Vector3 maxVector = Vector3.Max(minScreenPos, maxScreenPos);

        Vector4 cachedClipperRect;
        Rect pixelRect = mainCamera.pixelRect;
        // This guard prevents dividing by a zero or negative width or height.
        if (pixelRect.width <= 0f || pixelRect.height <= 0f)
        {
            return;
        }

        // For example, in an 800x600 pixel rect, corners projected to (200,150) and (600,450) give
        // (0.25, 0.75, 0.25, 0.75).
        cachedClipperRect.x = minVector.x / pixelRect.width;
        cachedClipperRect.y = maxVector.x / pixelRect.width;
        cachedClipperRect.z = minVector.y / pixelRect.height;
        cachedClipperRect.w = maxVector.y / pixelRect.height;


      

        if (CachedClipperRect != cachedClipperRect)
        {
            CachedClipperRect = cachedClipperRect;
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
        // has set, so only _Clipper changes.
        materialPropertyBlock.Clear();
        realRenderer.GetPropertyBlock(materialPropertyBlock);

        materialPropertyBlock.SetVector("_Clipper", CachedClipperRect);
        realRenderer.SetPropertyBlock(materialPropertyBlock);
    }


    void OnDrawGizmos()
    {

        // The gizmo draws the same unscaled box that is projected.
        Gizmos.DrawWireCube(transform.position + Center, Size);

    }
    


}
