/*
 * Moves the object once on Start to one of nine points of the GUI camera's pixel viewport, keeping
 * its own z. The viewport's minimum and maximum pixel corners are turned into world points, and
 * AnchorType picks x and y from them or from their average. SituateGuiAnchor is public, so it can
 * be run again. Without a "GuiCamera" system object, the object stays where it is.
 */
using UnityEngine;

public class GuiAnchor : MonoBehaviour 
{
	public enum ANCHOR_TYPE
	{
		LEFT_TOP,
		LEFT_CENTER,
		LEFT_BOTTOM,
		MIDDLE_TOP,
		MIDDLE_CENTER,
		MIDDLE_BOTTOM,
		RIGHT_TOP,
		RIGHT_CENTER,
		RIGHT_BOTTOM
	}

	public ANCHOR_TYPE  AnchorType;

	void Start () 
	{
		SituateGuiAnchor();
	}

	public void SituateGuiAnchor()
	{
		Vector3 position = this.transform.position;
		Camera guiCamera = SceneSystem.GetSystemObject<Camera>( "GuiCamera" );

		if( guiCamera == null )
		{
			return;
		}

		Rect viewportRect = guiCamera.pixelRect;
		// Screen y grows upward, so max gives the top-right corner; for example, a full 1280x720
		// rect gives (0,0) and (1280,720).
		Vector2 screenPosMin = new Vector2( viewportRect.min.x, viewportRect.min.y );
		Vector2 screenPosMax = new Vector2( viewportRect.max.x, viewportRect.max.y );

		Vector2 worldPosMin  = ScreenToToGuiCameraWorld( guiCamera, screenPosMin, position.z );
		Vector2 worldPosMax  = ScreenToToGuiCameraWorld( guiCamera, screenPosMax, position.z );

		float  xLeft         = worldPosMin.x;
		// Midpoints average the two world corners; with world x running from -5 to 5, xMiddle is
		// 0.
		float  xMiddle       = (worldPosMin.x + worldPosMax.x) * 0.5f;
		float  xRight        = worldPosMax.x;

		float  yTop          = worldPosMax.y;
		float  yCenter       = (worldPosMin.y + worldPosMax.y) * 0.5f;
		float  yBottom       = worldPosMin.y;
		
		// There is no default case, so an out-of-range value leaves x and y unchanged.
		switch( AnchorType )
		{
		case ANCHOR_TYPE.LEFT_TOP:
			position.x = xLeft;
			position.y = yTop;
			break;
		case ANCHOR_TYPE.LEFT_CENTER:
			position.x = xLeft;
			position.y = yCenter;
			break;
		case ANCHOR_TYPE.LEFT_BOTTOM:
			position.x = xLeft;
			position.y = yBottom;
			break;
		case ANCHOR_TYPE.MIDDLE_TOP:
			position.x = xMiddle;
			position.y = yTop;
			break;
		case ANCHOR_TYPE.MIDDLE_CENTER:
			position.x = xMiddle;
			position.y = yCenter;
			break;
		case ANCHOR_TYPE.MIDDLE_BOTTOM:
			position.x = xMiddle;
			position.y = yBottom;
			break;
		case ANCHOR_TYPE.RIGHT_TOP:
			position.x = xRight;
			position.y = yTop;
			break;
		case ANCHOR_TYPE.RIGHT_CENTER:
			position.x = xRight;
			position.y = yCenter;
			break;
		case ANCHOR_TYPE.RIGHT_BOTTOM:
			position.x = xRight;
			position.y = yBottom;
			break;
		}

		this.transform.position = position;
	}

	Vector3 ScreenToToGuiCameraWorld( Camera guiCamera, Vector2 screenPosition, float z )
	{
		// Only x and y of the conversion are kept; z is replaced by the object's z.
		Vector3 result = guiCamera.ScreenToWorldPoint( new Vector3( screenPosition.x, screenPosition.y, 0.0f ) );
		result.z = z;
		return result;
	}
}
