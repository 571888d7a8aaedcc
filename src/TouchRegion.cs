/*
 * Defines a box input region offset from this object's position, optionally widened to the GUI
 * camera's full width. At Start it registers its GameObject with GuiManager and then disables
 * itself.
 */
using UnityEngine;

public class TouchRegion : MonoBehaviour
{
    // Members =========================================================

    public string InputButtonName;
    public bool ExtendWidthToScreen;

    private const float AddingExtendWidthPixel = 2f;

    public Vector3 RegionBoundCenter = Vector3.zero;
    public Vector3 RegionBoundSize = new Vector3(1f, 1f, 1f);

    public bool ActiveRegion = true;

    // Events ==========================================================

    void Start()
    {
        // 화면 폭에 맞추어 영역을 넓힌다.
        if (ExtendWidthToScreen == true)
        {
            Camera guiCamera
                = SceneSystem.GetSystemObject<Camera>("GuiCamera");

            if (guiCamera != null)
            {
                // Orthographic size is half the view height: a size of 5 with a 16:9 aspect gives
                // a width of 17.78, and adding 2 units makes 19.78.
                float screenHeight = guiCamera.orthographicSize * 2f;
                float screenWidth = screenHeight * guiCamera.aspect;

                RegionBoundSize.x = screenWidth + AddingExtendWidthPixel;
            }
        }

        GuiManager guiManager = GuiManager.GetGuiManager();
        if (guiManager != null)
        {
            guiManager.AddGui(this.gameObject);
        }

        this.enabled = false;
    }

    // Member Methods ==================================================

    public Bounds GetRegionBounds()
    {
        // The centre offset and size are applied in world units, ignoring the object's rotation
        // and scale.
        Bounds regionBounds
            = new Bounds(this.transform.position + RegionBoundCenter, RegionBoundSize);

        return regionBounds;
    }

    void OnDrawGizmosSelected()
    {
        Bounds regionBounds = GetRegionBounds();

        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(regionBounds.center, regionBounds.size);
    }
}
