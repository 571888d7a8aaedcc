using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The scene's touch regions in priority order: a region later in Regions is above the earlier
/// ones (GameInput tests them from last to first). Each region is a TouchRegion found by its
/// InputButtonName; a region asked for that is not listed yet is looked up among the scene's
/// TouchRegions and appended.
/// </summary>
public class GuiRegionManager : MonoBehaviour
{
    [System.Serializable]
    public class GuiRegion
    {
        public string RegionId = string.Empty;
        public GameObject RegionObject;
    }

    private static GuiRegionManager GuiRegionManagerInstance = null;

    public List<GuiRegion> Regions = new List<GuiRegion>();

    /// <summary>
    /// The scene's manager; one is made when the scene has none.
    /// </summary>
    public static GuiRegionManager GetGuiRegionManager()
    {
        if (GuiRegionManagerInstance == null)
        {
            GuiRegionManagerInstance = FindObjectOfType<GuiRegionManager>();
            if (GuiRegionManagerInstance == null)
            {
                GameObject regionManagerObject = new GameObject("GuiRegionManager");
                GuiRegionManagerInstance = regionManagerObject.AddComponent<GuiRegionManager>();
            }
        }
        return GuiRegionManagerInstance;
    }

    void Awake()
    {
        // Works only when called; no per-frame work.
        enabled = false;
    }

    /// <summary>
    /// Turns the region's touch area on or off; an unknown region is ignored.
    /// </summary>
    public static void ActiveRegion(string regionId, bool active)
    {
        TouchRegion touchRegion = GetGuiRegionManager().FindTouchRegion(regionId);
        if (touchRegion == null)
        {
            return;
        }

        touchRegion.ActiveRegion = active;
    }

    /// <summary>
    /// Makes touchRegion the region of its InputButtonName, appending it on top when the id is new.
    /// </summary>
    public void SetTouchRegion(TouchRegion touchRegion)
    {
        GuiRegion region = Regions.Find(x => x.RegionId == touchRegion.InputButtonName);
        if (region == null)
        {
            region = new GuiRegion();
            region.RegionId = touchRegion.InputButtonName;
            Regions.Add(region);
        }
        region.RegionObject = touchRegion.gameObject;
    }

    /// <summary>
    /// Null when neither the list nor the scene has a TouchRegion of that id.
    /// </summary>
    public TouchRegion FindTouchRegion(string regionId)
    {
        GuiRegion region = Regions.Find(x => x.RegionId == regionId);
        if (region != null && region.RegionObject != null)
        {
            TouchRegion listedRegion = region.RegionObject.GetComponent<TouchRegion>();
            if (listedRegion != null)
            {
                return listedRegion;
            }
        }

        foreach (TouchRegion sceneRegion in FindObjectsOfType<TouchRegion>())
        {
            if (sceneRegion.InputButtonName == regionId)
            {
                SetTouchRegion(sceneRegion);
                return sceneRegion;
            }
        }

        return null;
    }
}
