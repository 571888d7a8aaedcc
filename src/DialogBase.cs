/*
 * Base behaviour for a dialog prefab. On Start it may pass its own object to AppExiter.SetTopGui,
 * then activates its RegionId region. Each Update then polls GuiManager.CheckGuiInput for that
 * region with OnButton as the callback. OnButton lets a subclass react through OnSelfDialogButton
 * before forwarding to the owner's delegate. SpawnDialog sets the caller and delegate right after
 * instantiation, before Start runs, and CloseDilaog undoes Start: it hands the top GUI back to the
 * caller, deactivates the region and destroys the object.
 */
using UnityEngine;
using System;

public class DialogBase : MonoBehaviour
{
	public string       DialogId;
	public string       RegionId;
	public string		UserExtendId;
    
	/// <summary>
	/// Owner callback that receives the dialog, the button and the down flag; while it is null,
	/// OnButton logs a warning after the self handler and forwards nothing.
	/// </summary>
	protected DialogButtonDelegate OwnerButtonDelegate;
	
	private GameObject Caller;
	private GuiButton CallerButton;
	
	/// <summary>
	/// Read in both Start and CloseDilaog, so SetDialogUseAppExiter must run before Start to keep
	/// registration and hand-back matched.
	/// </summary>
	private bool DialogUseAppExiter = true;

	public DialogBase()
	{

	}

	void Start () 
	{
		if( DialogUseAppExiter )
		{
			AppExiter.SetTopGui( this.gameObject );
		}

		OnStart();
	}

	/// <summary>
	/// Overrides should call the base, otherwise the region is never activated for input.
	/// </summary>
	protected virtual void OnStart()
	{
		GuiRegionManager.ActiveRegion( RegionId, true );
	}
	
	void Update () 
	{
		OnUpdate();
	}

	protected virtual void OnUpdate()
	{
		CheckUiInput();
	}

	public bool CheckUiInput()
	{
      		// The delegate wraps the virtual OnButton, so subclass overrides receive the input.
      		return GuiManager.CheckGuiInput( 
		                        RegionId, 
		                        new GuiButtonDelegate( OnButton ) );
	}

	public virtual void OnButton( GuiButton guiButton, bool buttonDown, System.Object paramObject )
	{
		// Runs on both press and release, before the owner delegate; paramObject is not passed on.
		OnSelfDialogButton( guiButton, buttonDown );

		if( OwnerButtonDelegate == null )
		{
			Debug.LogWarning("MessageDialog has no ButtonDelegate");
			return;
		}

		OwnerButtonDelegate( this, guiButton, buttonDown ); 
	}

	public virtual void OnSelfDialogButton( GuiButton guiButton, bool buttonDown )
	{

	}

	public void SetDialogButtonDelegate( DialogButtonDelegate buttonDelegate )
	{
		OwnerButtonDelegate = buttonDelegate;
	}

	public virtual void CloseDilaog()
	{
		if( DialogUseAppExiter )
		{
			// Caller may be null when SpawnDialog was given none.
			AppExiter.SetTopGui( Caller );
		}

		GuiRegionManager.ActiveRegion( RegionId, false );
		GameObject.Destroy( this.gameObject );
	}

	/// <summary>
	/// Returns null when the prefab is null, instantiation yields no GameObject, or the root has no
	/// DialogBase-derived component.
	/// </summary>
	static public DialogBase SpawnDialog( GameObject dialogPrefab, 
		                                  DialogButtonDelegate dialogButtonDelegate, 
		                                  GameObject caller = null )
	{
		if( dialogPrefab == null )
		{
			return null;
		}

		GameObject dialogObject = GameObject.Instantiate(dialogPrefab) as GameObject;

		if( dialogObject != null )
		{
			DialogBase dialog = dialogObject.GetComponent<DialogBase>();

			if( dialog != null )
			{
			    dialog.SetCaller( caller );
				dialog.SetDialogButtonDelegate( dialogButtonDelegate );
				return dialog;
			}
		}

		return null;
	}

	public void SetCaller( GameObject caller )
	{
		Caller = caller;
	}

	public GameObject GetCaller()
	{
		return Caller;
	}

	public void SetCallerButton( GuiButton callerButton )
	{
		CallerButton = callerButton;
	}

	public GuiButton GetCallerButton()
	{
		return CallerButton;
	}

	static public bool SetCallerButtonToDialogObject( GuiButton callerButton, GameObject dialogBaseObject )
	{
		DialogBase dialog = dialogBaseObject.GetComponent<DialogBase>();
		if( dialog == null )
		{
			return false;
		}

		dialog.SetCallerButton( callerButton );

		return true;
	}

	static public GuiButton GetCallerButtonToDialogObject( GameObject dialogBaseObject )
	{
		DialogBase dialog = dialogBaseObject.GetComponent<DialogBase>();
		if( dialog == null )
		{
			return null;
		}

		return dialog.GetCallerButton();
	}

	public virtual GuiButton GetOkButton()
	{
		// Transform.Find with a plain name searches direct children only, so the button must sit
		// right under the dialog root.
		Transform okButtonTransform = this.transform.Find( "OkButton" );
		if( okButtonTransform != null )
		{
			return okButtonTransform.gameObject.GetComponent<GuiButton>();
		}
		return null;
	}

	public virtual GuiButton GetCancelButton()
	{
		Transform cancelButtonTransform = this.transform.Find( "CancelButton" );
		if( cancelButtonTransform != null )
		{
			return cancelButtonTransform.gameObject.GetComponent<GuiButton>();
		}
		return null;
	}

	public void OnCallByAppExiter( string message )
	{
		if( message == "SetTopGui" )
		{
			// Do Nothing
		}
		else if( message == "OnBackKey" )
		{
			OnBackKey();
		}
	}

	public virtual void OnBackKey()
	{
		GuiButton cancelButton = GetCancelButton();
		GuiButton okButton     = GetOkButton();

		// A button counts only when it is active in the hierarchy; cancel wins over OK, and a
		// buttonDown of false reports a release.
		if( cancelButton != null && cancelButton.gameObject.activeInHierarchy )
		{
			OnButton( cancelButton, false, null );
			return;
		}
		else if( okButton != null && okButton.gameObject.activeInHierarchy )
		{
			OnButton( okButton, false, null );
			return;
		}
		else
		{
			Debug.Log( "Not implemented BackKeyMenu: "
			           + this.gameObject.name );
		}
	}

	public void SetDialogUseAppExiter( bool dialogUseAppExiter )
	{
		DialogUseAppExiter = dialogUseAppExiter;
	}

	public bool GetDialogUseAppExiter()
	{
		return DialogUseAppExiter;
	}
}
