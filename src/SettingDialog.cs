using UnityEngine;

/// <summary>
/// The lobby's settings dialog. "LanguageButton" opens the language dialog over it; OK and Cancel
/// close it, after which the close delegate set by the opener is called.
/// </summary>
public class SettingDialog : DialogBase
{
	public delegate void OnCloseDialogDelegate( SettingDialog settingDialog );

	public GameObject LanguageDialogPrefab;

	private OnCloseDialogDelegate OnCloseDialog;

	public SettingDialog()
	{
	}

	public void SetOnCloseDialogDelegateObject( OnCloseDialogDelegate onCloseDialog )
	{
		OnCloseDialog = onCloseDialog;
	}

	/// <summary>
	/// Acts on release only; the owner delegate is not used.
	/// </summary>
	public override void OnButton( GuiButton guiButton, bool buttonDown, System.Object paramObject )
	{
		if( buttonDown == true )
		{
			return;
		}

		if( guiButton.ButtonId == "OkButton" || guiButton.ButtonId == "CancelButton" )
		{
			CloseDilaog();
		}
		else if( guiButton.ButtonId == "LanguageButton" )
		{
			if( LanguageDialogPrefab != null )
			{
				GameObject.Instantiate( LanguageDialogPrefab );
			}
		}
	}

	public override void CloseDilaog()
	{
		base.CloseDilaog();

		if( OnCloseDialog != null )
		{
			OnCloseDialog( this );
		}
	}
}
