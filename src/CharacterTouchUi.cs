/*
 * Keeps a GUI-camera panel at a fixed offset from an owner character and draws a line from the
 * character's name plate to the panel's LinePoint child. InitializeUiPosition must run once after
 * the panel is placed, because it records the offset that UpdatePosition reapplies every frame.
 * The two static helpers convert positions between main-camera world space and GUI-camera world
 * space by way of screen coordinates. The panel destroys itself once its owner is gone.
 * CheckUiInput reports whether a click hit the LevelUp or SellCharacter back panel.
 */
using UnityEngine;


public class CharacterTouchUi : MonoBehaviour
{
    public GameObject OwnerCharacterObject;

   
    /// <summary>
    /// This is the offset from the owner to the panel in main-camera world space, and
    /// InitializeUiPosition sets it.
    /// </summary>
    public Vector3 OwnerToUiPositionInMainCamera;
    void Start()
    {
        
    }

    void Update()
    {
        // The owner check comes first because both later steps dereference OwnerCharacterObject.
        if (OwnerCharacterObject == null)
        {
            Destroy(gameObject);
            return;
        }
        UpdatePosition();


        UpdateLineUi();
   
    }

    public void InitializeUiPosition()
    {
        Vector3 myLocation = transform.position;

        // Projects the panel onto the z plane through the owner. When the ray hits, the offset's z
        // is therefore 0.
        Vector3 to = GuiWorldToWorld(myLocation, OwnerCharacterObject.transform.position);

        OwnerToUiPositionInMainCamera = to - OwnerCharacterObject.transform.position;
        // The measured x is replaced by a fixed 50, so only the measured y is kept.
        OwnerToUiPositionInMainCamera.x = 50f;
    }

    void UpdatePosition()
    {
        Vector3 toLocation = OwnerCharacterObject.transform.position + OwnerToUiPositionInMainCamera;

        Vector3 from2d = WorldToGuiWorld(toLocation);
        // Keeps the panel's own GUI depth, so only x and y follow the projection.
        from2d.z = transform.position.z;
        transform.position = from2d;
    }

    void UpdateLineUi()
    {
        Character ownerCharacter = OwnerCharacterObject.GetComponent<Character>();
        if (ownerCharacter == null)
        {
            return;
        }


        Vector3 targetPos = ownerCharacter.GetNamePlatePos();

        Vector3 from2d = WorldToGuiWorld(targetPos);
        from2d.z = transform.position.z;

        Vector3 to2d = transform.Find("LinePoint").transform.position;

        Transform lineTransform = transform.Find("Line");
        // The line is centered between its two ends, then rotated, and its local x scale is set to
        // their distance.
        lineTransform.position = (to2d + from2d) * 0.5f;

        //==================================================
        Vector3 from_to2d = to2d - from2d;
        // Vector3.Angle is unsigned (0 to 180). Rotating by -angle about the normalized cross of
        // the direction with x turns local x onto the direction.
        float angle =  Vector3.Angle(from_to2d, new Vector3(1, 0, 0));
        Vector3 cross = Vector3.Cross(from_to2d, new Vector3(1, 0, 0));
        float magnitude = cross.magnitude;
        // When the direction is parallel or opposite to x, or has zero length, the axis is
        // undefined, so the previous rotation is kept.
        if (magnitude >= 0.001f)
        {
            lineTransform.rotation = Quaternion.AngleAxis(-angle, cross / magnitude);
        }
       
        Vector3 from2d_to2d_length = lineTransform.localScale;
        from2d_to2d_length.x = from_to2d.magnitude;
        lineTransform.localScale = from2d_to2d_length;
    }


    public static Vector3 WorldToGuiWorld(Vector3 worldPosition)
    {
        // The main camera's screen z (depth from that camera) is reused by ScreenToWorldPoint as
        // the depth in front of the GUI camera.
        GameObject mainCamera = TagFactory.GetNamedObject("MainCamera");
        Camera mainCameraCamera = mainCamera.GetComponent<Camera>();
        Vector3 guiScreenPosition = mainCameraCamera.WorldToScreenPoint(worldPosition);

        GameObject guiCamera = TagFactory.GetNamedObject("GuiCamera");
        Camera guiCameraCamera = guiCamera.GetComponent<Camera>();
        Vector3 guiWorldPosition = guiCameraCamera.ScreenToWorldPoint(guiScreenPosition);
       
        return guiWorldPosition;
    }

    public static Vector3 GuiWorldToWorld(Vector3 guiWorldPosition, Vector3 planePoint)
    {
        GameObject guiCamera = TagFactory.GetNamedObject("GuiCamera");
        Camera guiCameraCamera = guiCamera.GetComponent<Camera>();
        Vector3 screenPosition = guiCameraCamera.WorldToScreenPoint(guiWorldPosition);
        screenPosition.z = 0;

        GameObject mainCamera = TagFactory.GetNamedObject("MainCamera");
        Camera mainCameraCamera = mainCamera.GetComponent<Camera>();
        Ray ray = mainCameraCamera.ScreenPointToRay(screenPosition);

        // The plane faces -z through planePoint, so a hit always has z equal to planePoint.z. A
        // miss returns the zero vector.
        Plane plane = new Plane(new Vector3(0, 0, -1), planePoint);
        float enter;
        if (plane.Raycast(ray, out enter))
        {
            return ray.origin + ray.direction * enter;
        }

    
        return new Vector3(0, 0, 0);
    }


    public bool CheckUiInput()
    {
        // Only the frame in which Fire1 goes down counts.
        if (Input.GetButtonDown("Fire1") == false)
        {
            return false;
        }


        GameObject guiCamera = GameObject.FindGameObjectWithTag("GuiCamera");
        Camera guiCameraCamera = guiCamera.GetComponent<Camera>();

        if (guiCameraCamera == null)
        {
            return false;
        }

        Ray ray = guiCameraCamera.ScreenPointToRay(Input.mousePosition);


        Transform uiTransform = transform.Find("LevelUp");
        Transform backPannelTransform = uiTransform.Find("BackPannel");

        // The ray is tested against the renderer's world-space bounding box. LevelUp is checked
        // before SellCharacter, and only a sell hit is logged.
        if (backPannelTransform.GetComponent<Renderer>().bounds.IntersectRay(ray) == true)
        {
         
            return true;
        }

        
        Transform sellCharacterTransform = transform.Find("SellCharacter");
        Transform backPannelTransform2 = sellCharacterTransform.Find("BackPannel");

        if (backPannelTransform2.GetComponent<Renderer>().bounds.IntersectRay(ray) == true)
        {
            CDebug.Log("Sell Character " + OwnerCharacterObject.name);
            return true;
        }

        return false;

    }
}
