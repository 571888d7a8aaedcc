/*
 * Closes itself when the "OkButton" button is released, ignoring presses and never calling the
 * owner delegate.
 */
using UnityEngine;

public class DialogCloseSelf : DialogBase 
{
	public DialogCloseSelf()
	{

	}

	public override void OnButton( GuiButton guiButton, bool buttonDown, System.Object paramObject )
	{
		if( buttonDown == true )
		{
			return;
		}

		if( guiButton.ButtonId == "OkButton" )
		{
			CloseDilaog();
		}
	}
}
