/*
 * On a Fire1 press, casts a ray from the camera tagged GuiCamera through the mouse position and
 * tests it against this object's sprite bounds.
 */
using UnityEngine;

public class StageUnitButton : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {
        if (Input.GetButtonDown("Fire1") == true)
        {
            GameObject guiCameraObject
                = GameObject.FindGameObjectWithTag("GuiCamera");
            Camera guiCamera
                = guiCameraObject.GetComponent<Camera>();

            Ray ray = guiCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit ul;

            SpriteRenderer unitShadowRenderer = GetComponent<SpriteRenderer>();
            // The test uses the sprite's world-space, axis-aligned bounds.
            if (unitShadowRenderer.bounds.IntersectRay(ray))
            {
            }
        }
    }
}
