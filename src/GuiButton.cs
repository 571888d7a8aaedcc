/*
 * A GUI button whose look follows direct children named "Normal", "Pressed" and "Dimmed": the
 * child for CurrentButtonState is made active when that child exists. Awake sets up those children
 * and the switch style, and Start registers the object with GuiManager.AddGui and turns off its
 * own Update. IsIntersect hit-tests a ray against a box or circle. OnButtonDown and OnButtonUp
 * move the state from NORMAL to PRESSED and back to NORMAL or DIMMED, with optional sounds, and
 * OnButtonDelegateList calls the registered delegates. SetButtonState and SetButtonEnable keep
 * ButtonIsEnabled and CurrentButtonState in step.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuiButton : GuiBaseComponent
{
	static public string NormalObjectName = "Normal";
	static public string PressedObjectName = "Pressed";
	static public string DimmedObjectName = "Dimmed";
	
	public string ButtonId;
	public string RegionId;
	public BUTTON_SHAPE ButtonShape;
	public BUTTON_STYLE ButtonStyle;
	/// <summary>
	/// Read only by the STYLE_SWITCH style: true shows the Back layers and false the Front ones;
	/// change it through SetSwitchedState so the layers refresh.
	/// </summary>
	public bool ButtonIsSwitched;
	public FlatSound    OnDownSound;
	public FlatSound    OnUpSound;
	
	[System.Serializable]
	public class FlatSound
	{
	    public AudioClip  SoundClip;
		public float      Volume;
	}

	/// <summary>
	/// Offset of the hit area from the transform; ButtonBoundSize is its full size, and circles use
	/// only size x as the diameter.
	/// </summary>
	public Vector3 ButtonBoundCenter = Vector3.zero;
	public Vector3 ButtonBoundSize = new Vector3( 1.0f, 1.0f, 1.0f );

	/// <summary>
	/// Serialized, so the value set on the prefab picks which state child Awake activates.
	/// </summary>
	public BUTTON_STATE CurrentButtonState = BUTTON_STATE.NORMAL;

	/// <summary>
	/// Cleared by DIMMED or SetButtonEnable(false); on release it decides between NORMAL and
	/// DIMMED.
	/// </summary>
	private bool ButtonIsEnabled = true;
	private List < GuiButtonDelegateData > ButtonDelegateList;
	/// <summary>
	/// Name of a system camera; when set, hit tests project the button's position from that camera
	/// into the GUI camera's space.
	/// </summary>
	public string CullingCamera = string.Empty;
	private Vector2 EventPosition = Vector2.zero;
		
	public GuiButton()
	{
		
	}
	
	public class GuiButtonDelegateData
	{
		public string DelegateId;
		public GuiButtonDelegate ButtonDelegate;
		public System.Object DelegateParamObject;
	}
	
	void Awake()
	{
		// Done in Awake so the state children and switch layers are set before any Start runs.
		InitButtonState();
		ApplyButtonStyle();
	}

	void Start() 
	{
		GuiManager guiManager = GuiManager.GetGuiManager();
		if( guiManager != null )
		{
			guiManager.AddGui( this.gameObject );
		}
		
		// This only stops Update; delegates, hit tests and state changes still work.
		this.enabled = false;
	}
	
	private void DisableCurrentButton()
	{
		string buttonStateString = GetButtonStateObjectString( CurrentButtonState );
	    if( buttonStateString != string.Empty )
		{
			SetActiveButton( buttonStateString, false );
		}
	}
	
	private void SetActiveButton( string buttonStateName, bool active )
	{	
		Transform    buttonStateTransform = this.gameObject.transform.Find( buttonStateName );
		if( buttonStateTransform != null )
		{
			GameObject buttonStateObject = buttonStateTransform.gameObject;
			if( buttonStateObject != null )
			{
				buttonStateObject.SetActive( active );
			}
		}
	}
	
	public string GetButtonStateObjectString( BUTTON_STATE buttonState )
	{
		switch( buttonState )
		{
		case BUTTON_STATE.NORMAL:
			return GuiButton.NormalObjectName;
		case BUTTON_STATE.PRESSED:
			return GuiButton.PressedObjectName;
		case BUTTON_STATE.DIMMED:
			return GuiButton.DimmedObjectName;
		}
		return string.Empty;
	}
	
	/// <summary>
	/// PRESSED leaves ButtonIsEnabled as it is, so a button disabled while held still knows to drop
	/// to DIMMED on release.
	/// </summary>
	public void SetButtonState( BUTTON_STATE buttonState )
	{
		if( buttonState == BUTTON_STATE.DIMMED )
		{
			ButtonIsEnabled = false;
		}
		else if( buttonState == BUTTON_STATE.NORMAL )
		{
			ButtonIsEnabled = true;
		}

		// The active child is swapped only when the target state's child exists; otherwise only
		// the state is recorded. For example, a button without a "Pressed" child keeps showing
		// "Normal" while pressed.
		if( DoesExistButtonsStateObject( buttonState ) )
		{
			DisableCurrentButton();
			CurrentButtonState = buttonState;
			string buttonStateString = GetButtonStateObjectString( buttonState );
			if( buttonStateString != string.Empty )
			{
				SetActiveButton( buttonStateString, true );
			}
		}
		else
		{
			CurrentButtonState = buttonState;
		}
	}
	
	private bool DoesExistButtonsStateObject( BUTTON_STATE buttonState )
	{
		string buttonStateString = GetButtonStateObjectString( buttonState );
		return this.transform.Find( buttonStateString ) != null;
	}
	
	/// <summary>
	/// Only moves between NORMAL and DIMMED; while PRESSED, just the flag changes and OnButtonUp
	/// applies it on release.
	/// </summary>
	public void SetButtonEnable( bool enableButton )
	{
		ButtonIsEnabled = enableButton;
		
		if( enableButton == true )
		{
			if( CurrentButtonState == BUTTON_STATE.DIMMED )
			{
				SetButtonState( BUTTON_STATE.NORMAL );
			}
		}
		else
		{
			if( CurrentButtonState == BUTTON_STATE.NORMAL )
			{
				SetButtonState( BUTTON_STATE.DIMMED );
			}
		}
	}
	
	public bool IsButtonEnabled()
	{
		return ButtonIsEnabled;
	}
	
	public BUTTON_STATE GetButtonState()
	{
		return CurrentButtonState;
	}
	
	public bool OnButtonDown()
	{
		// Only a NORMAL button accepts a press; a PRESSED or DIMMED button returns false.
		if( CurrentButtonState == BUTTON_STATE.NORMAL )
		{
			SetButtonState( BUTTON_STATE.PRESSED );
			
			if( OnDownSound != null )
			{
		        // UnityEngine.Object converts to bool, giving false for a missing or destroyed
		        // clip, so no sound plays then.
		        if( OnDownSound.SoundClip )
			    {
                    SoundManager soundManager = SoundManager.GetSoundManager();
		            if( soundManager != null )
			        {
                        soundManager.PlayUiSound( OnDownSound.SoundClip, OnDownSound.Volume );
				    }
				}
			}
			
			return true;
		}
		return false;
	}
	
	public bool OnButtonUp()
	{
		// A release counts only after an accepted press; a button disabled in the meantime goes to
		// DIMMED silently, but the result is still true.
		if( CurrentButtonState == BUTTON_STATE.PRESSED )
		{
			if( ButtonIsEnabled == true )
			{
				SetButtonState( BUTTON_STATE.NORMAL );
				
			    if( OnUpSound != null )
			    {
		            if( OnUpSound.SoundClip )
			        {
                        SoundManager soundManager = SoundManager.GetSoundManager();
		                if( soundManager != null )
			            {
                            soundManager.PlayUiSound( OnUpSound.SoundClip, OnUpSound.Volume );
				        }
				    }
				}
			}
			else
			{
				SetButtonState( BUTTON_STATE.DIMMED );
			}
			
			return true;
		}
		return false;
	}
	
	public void OnMouseButtonUpByCancel()
	{
		// Same state change as OnButtonUp, without the sound or a result.
		if( CurrentButtonState == BUTTON_STATE.PRESSED )
		{
			if( ButtonIsEnabled == true )
			{
				SetButtonState( BUTTON_STATE.NORMAL );
			}
			else
			{
				SetButtonState( BUTTON_STATE.DIMMED );
			}
		}
	}
	
	public void SetButtonLayerChild( BUTTON_STATE buttonState, string layerName, GameObject layerChildObject )
	{
		string buttonStateString = GetButtonStateObjectString( buttonState );
		if( buttonStateString != string.Empty )
		{
			SetLayerChild( buttonStateString, layerName, layerChildObject );
		}
	}
	
	public void RemoveButtonLayerChild( BUTTON_STATE buttonState, string layerName )
	{
		string buttonStateString = GetButtonStateObjectString( buttonState );
		if( buttonStateString != string.Empty )
		{
			RemoveLayerChild( buttonStateString, layerName );
		}
	}
	
	public Bounds GetGuiBounds( Camera fromCamera, Camera toCamera )
	{
		// The position goes to screen space through fromCamera and back to world space through
		// toCamera; z is then reset to the transform's own z so the box keeps its depth.
		Vector3 screenPosition = fromCamera.WorldToScreenPoint( this.transform.position );
		Vector3 worldPosition  = toCamera.ScreenToWorldPoint( screenPosition );

		worldPosition.z = this.transform.position.z;
		
		Bounds bounds = new Bounds( worldPosition + this.ButtonBoundCenter, this.ButtonBoundSize );
		return bounds;
	}

	public Vector3 GetGuiCenter( Camera fromCamera, Camera toCamera )
	{
		Vector3 screenPosition = fromCamera.WorldToScreenPoint( this.transform.position );
		Vector3 worldPosition  = toCamera.ScreenToWorldPoint( screenPosition );
		// Here z comes from the conversion rather than the transform.
		return worldPosition + this.ButtonBoundCenter;
	}

	public Bounds GetGuiBounds()
	{
		Bounds bounds = new Bounds( this.transform.position + this.ButtonBoundCenter, this.ButtonBoundSize );
		return bounds;
	}

	public Vector3 GetGuiCenter()
	{
		return this.transform.position + this.ButtonBoundCenter;
	}

	void OnDrawGizmos()
	{
		switch( ButtonShape )
		{
		case BUTTON_SHAPE.SHAPE_RECT:
			Bounds rectBounds = this.GetGuiBounds();
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireCube( rectBounds.center, rectBounds.extents * 2.0f );
			break;
		case BUTTON_SHAPE.SHAPE_CIRCLE:
			Vector3 circleCenter = this.GetGuiCenter();
			Gizmos.color = Color.yellow;
			// The radius is half of ButtonBoundSize.x, matching IsIntersect.
			Gizmos.DrawWireSphere( circleCenter, this.ButtonBoundSize.x * 0.5f );
			break;
		}
		
	}

	public void SetEventPosition( float x, float y )
	{
		EventPosition.x = x;
		EventPosition.y = y;
	}

	public Vector2 GetEventPosition()
	{
		return EventPosition;
	}

	private void ApplyButtonStyle()
	{
		// Other styles leave the layers untouched; all three states are set so the look holds when
		// the state changes.
		if( ButtonStyle == BUTTON_STYLE.STYLE_SWITCH )
		{
			GameObject normalFront  = FindFrontLayerObject( NormalObjectName );
			GameObject normalBack   = FindBackLayerObject( NormalObjectName );
			GameObject pressedFront = FindFrontLayerObject( PressedObjectName );
			GameObject pressedBack  = FindBackLayerObject( PressedObjectName );
			GameObject dimmedFront  = FindFrontLayerObject( DimmedObjectName );
			GameObject dimmedBack   = FindBackLayerObject( DimmedObjectName );

			if( normalFront != null )
			{
				normalFront.SetActive( !ButtonIsSwitched );
			}

			if( normalBack != null )
			{
				normalBack.SetActive( ButtonIsSwitched );
			}

			if( pressedFront != null )
			{
				pressedFront.SetActive( !ButtonIsSwitched );
			}

			if( pressedBack != null )
			{
				pressedBack.SetActive( ButtonIsSwitched );
			}

			if( dimmedFront != null )
			{
				dimmedFront.SetActive( !ButtonIsSwitched );
			}

			if( dimmedBack != null )
			{
				dimmedBack.SetActive( ButtonIsSwitched );
			}
		}
	}

	public void SetSwitchedState( bool switchedState )
	{
		ButtonIsSwitched = switchedState;
		ApplyButtonStyle();
	}

	private void InitButtonState()
	{
		Transform normalTransform = this.gameObject.transform.Find( NormalObjectName );
		Transform pressedTransform = this.gameObject.transform.Find( PressedObjectName );
		Transform dimmedTransform  = this.gameObject.transform.Find( DimmedObjectName );
		
		bool enableNormal  = false;
		bool enablePressed = false;
		bool enableDimmed = false;
		
		// Only the child matching the state is activated and the others are deactivated; missing
		// children are skipped.
		switch( CurrentButtonState )
		{
		case BUTTON_STATE.NORMAL:
			enableNormal = true;
		    break;
		case BUTTON_STATE.PRESSED:
			enablePressed = true;
		    break;
	    case BUTTON_STATE.DIMMED:
			enableDimmed = true;
		    break;
		}
		
		if( normalTransform != null )
		{
			normalTransform.gameObject.SetActive( enableNormal );
		}
		if( dimmedTransform != null )
		{
			dimmedTransform.gameObject.SetActive( enableDimmed );
		}
		if( pressedTransform != null )
		{
			pressedTransform.gameObject.SetActive( enablePressed );
		}
	}
	
	/// <summary>
	/// Ids are not checked for duplicates, so adding the same id twice makes the delegate fire
	/// twice.
	/// </summary>
	public void AddButtonDelegate( string delegateId, GuiButtonDelegate guiButtonDelegate, System.Object paramObject )
	{
		if( ButtonDelegateList == null )
		{
			ButtonDelegateList = new List<GuiButtonDelegateData>();
		}
		
		GuiButtonDelegateData delegateData = new GuiButtonDelegateData();
		delegateData.DelegateId = delegateId;
		delegateData.ButtonDelegate = guiButtonDelegate;
		delegateData.DelegateParamObject = paramObject;
		ButtonDelegateList.Add( delegateData );
	}
	
	public void RemoveButtonDelegate( string delegateId )
	{
		if( ButtonDelegateList == null )
		{
			return;
		}
		
		// Removes only the first entry with this id.
		int findIndex = ButtonDelegateList.FindIndex( delegate(GuiButtonDelegateData x) { return x.DelegateId == delegateId; } );
		if( findIndex == -1 )
		{	
			return;
		}
		
		ButtonDelegateList.RemoveAt(findIndex);
	}
	
	public void OnButtonDelegateList( bool buttonDown )
	{
		if( ButtonDelegateList == null )
		{
			return;
		}
		
		if( ButtonDelegateList.Count == 0 )
		{
			return;
		}

		for( int i = 0 ; i < ButtonDelegateList.Count; i++)
		{
			GuiButtonDelegateData buttonDelegateData = ButtonDelegateList[i];
			if( buttonDelegateData == null )
			{
				continue;
			}
		
			// Each delegate gets its own stored param object, in the order the delegates were
			// added.
			buttonDelegateData.ButtonDelegate( this, buttonDown, buttonDelegateData.DelegateParamObject );
		}
	}
	
	/// <summary>
	/// With a unit rayDir, the squared cross product is the squared distance from the point to the
	/// infinite line. For example, dir (0,0,1), origin at zero and point (3,4,10) give a cross
	/// product of (-4,3,0), so 25, a distance of 5.
	/// </summary>
	public static float SqrDistanceToLine( Vector3 rayDir, Vector3 rayPoint, Vector3 point )
	{
		
		return Vector3.Cross( rayDir, (point - rayPoint) ).sqrMagnitude;  
	}
	
	public bool IsIntersect( Ray mouseRay, Camera guiCamera )
	{
		bool intersected = false;
		switch( ButtonShape )
		{
		case BUTTON_SHAPE.SHAPE_RECT:
			Bounds rectBounds;
			rectBounds = new Bounds();
			// If the named camera is not found, the bounds stay zero-sized at the world origin.
			if( this.CullingCamera == string.Empty )
			{
				rectBounds = this.GetGuiBounds();
			}
			else
			{
				Camera cullingCamera = SceneSystem.GetSystemObject<Camera>( this.CullingCamera );
			    if( cullingCamera != null )
			    {
					rectBounds = this.GetGuiBounds( cullingCamera, guiCamera );
				}
			}

			intersected = rectBounds.IntersectRay( mouseRay );
			break;
		case BUTTON_SHAPE.SHAPE_CIRCLE:
			
			// Likewise, a missing culling camera leaves the centre at the world origin.
			Vector3 circleCenter = Vector3.zero;
			if( this.CullingCamera == string.Empty )
			{
				circleCenter = this.GetGuiCenter();
			}
			else
			{
				Camera cullingCamera = SceneSystem.GetSystemObject<Camera>( this.CullingCamera );
			    if( cullingCamera != null )
				{
					circleCenter = this.GetGuiCenter( cullingCamera, guiCamera );
				}
			}
	
			
			float radius = this.ButtonBoundSize.x * 0.5f;
			
			float dist = SqrDistanceToLine( mouseRay.direction, mouseRay.origin, circleCenter );
			// Squared values are compared to skip a square root; a size x of 2 gives radius 1, so
			// a hit needs a squared distance of at most 1.
			intersected = dist <= radius * radius;
			break;
		}
		
		return intersected;
	}
}
