/*
 * Makes a cinematic step wait for a GUI button press as well as for its children and add actions.
 * On enter it resolves ButtonPath to a GuiButton. A CINEMA_OBJECT button becomes the only
 * focusable button and is registered with the dialog's button events. Any other button is moved
 * temporarily into the dialog's region and polled for input on each update. Exit clears the
 * dialog's button event and restores the button's region and focus.
 */
using UnityEngine;

public class CinemaAction_Button : CinemaAction
{
	public enum ACTION_BUTTON_TYPE
	{
		CINEMA_OBJECT_BUTTON = 0,
		DIALOG_BUTTON,
		SEQUENCE_BUTTON,
		ACTION_BUTTON,
	}

	/// <summary>
	/// Picks how FindTargetObjectByFullPath resolves ButtonPath, and which setup and polling branch
	/// applies.
	/// </summary>
	public	CinemaAction.CINEMA_TARGET_TYPE		ButtonType = CinemaAction.CINEMA_TARGET_TYPE.CINEMA_SEQUENCE;
	public	string ButtonPath;
	
	/// <summary>
	/// Holds the button's region from before it was moved. An empty string means there is nothing
	/// to restore, which is what the menu path sets.
	/// </summary>
	private	string	BackupRegionId;
	private GuiButton	TargetButton;
	
	/// <summary>
	/// Reused on every poll. CheckGuiInput passes it back to OnCinemaActionButton, which flags
	/// ExitAction on it.
	/// </summary>
	CinemaDialog.CinemaActionParam InstantInputActionParam = new CinemaDialog.CinemaActionParam();
	
	private bool	ButtonIsPressed	= false;
	
    #region button control
	
	/// <summary>
	/// Ignores a null button. Clearing BackupRegionId makes RecoverActionButton leave the button's
	/// region alone later.
	/// </summary>
	public void SetMenuAtionButton(GuiButton targetButton, string cinemaDialogRegionId)
	{
		if(targetButton == null)
			return;
		
		BackupRegionId = string.Empty;
		TargetButton = targetButton;

		GuiManager guiManager = GuiManager.GetGuiManager();
		guiManager.SetFocusingOnlyButton(TargetButton, cinemaDialogRegionId);
	}
	
	/// <summary>
	/// Activates the dialog region, then saves the button's current region before reassigning it,
	/// so that RecoverActionButton can put it back.
	/// </summary>
	public void SetCinemaActionButton(GuiButton targetButton, string cinemaDialogRegionId)
	{
		if(targetButton == null)
			return;
		
		GuiRegionManager.ActiveRegion(cinemaDialogRegionId, true);

		BackupRegionId = targetButton.RegionId;
		targetButton.RegionId = cinemaDialogRegionId;

		TargetButton = targetButton;
	}
	
	/// <summary>
	/// Deactivates the dialog region and restores the saved region only for buttons that were
	/// moved. It removes the focus-only button in both cases.
	/// </summary>
	private void RecoverActionButton()
	{
		if(TargetButton == null)
			return;
		
		if(BackupRegionId != string.Empty)
		{
		    GuiRegionManager.ActiveRegion(TargetButton.RegionId, false);
			TargetButton.RegionId = BackupRegionId;
		}
		
		TargetButton = null;
		
		GuiManager guiManager = GuiManager.GetGuiManager();
		guiManager.RemoveFocusingOnlyButton();
	}
	
	private void SetActionButton(CinemaDialog cinemaDialog, CinemaSequence cinemaSequence)
	{
		Transform buttonTransform = CinemaDialog.FindTargetObjectByFullPath(ButtonType, ButtonPath, cinemaDialog, cinemaSequence, this);
		
		// When the path fails to resolve, TargetButton is left as it was and no input is ever
		// seen.
		if(buttonTransform == null)
		{
			Debug.Log("wrong button path: ButtonType = " + ButtonType + ", ButtonPath = " + ButtonPath );
			return;
		}
		
		if(ButtonType == CinemaAction.CINEMA_TARGET_TYPE.CINEMA_OBJECT)
		{
			GuiButton actionButton = buttonTransform.gameObject.GetComponent<GuiButton>();
			SetMenuAtionButton(actionButton, cinemaDialog.RegionId);
			
			// ButtonIsPressed is never set for CINEMA_OBJECT buttons in this class, so Update
			// never reports exit for them. This registration with the dialog is their only link.
			cinemaDialog.AddCinemaActionButtonEvent(cinemaSequence, this, actionButton);
			
		}
		else
		{
			GuiButton ActionButton = buttonTransform.gameObject.GetComponent<GuiButton>();
			SetCinemaActionButton(ActionButton, cinemaDialog.RegionId);
		}
	}
	
    #endregion
    
    #region action interface
    
    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        // Base runs first, so children and add actions are entered before the button is set up.
        // The pressed flag is reset on every entry.
        base.EnterCinemaAction(cinemaDialog, sequence,  parentAction);
        
		ButtonIsPressed = false;
		
	    SetActionButton(cinemaDialog, sequence);
    }

	private void CheckActionButtonInput(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction action, out bool exitAction)
	{
		exitAction = false;

		InstantInputActionParam.Sequence = sequence;
		InstantInputActionParam.Action = action;
		InstantInputActionParam.ExitAction = false;

		// OnCinemaActionButton sets ExitAction on the same param object, which is read back right
		// after the call.
		GuiManager.CheckGuiInput(cinemaDialog.RegionId, new GuiButtonDelegate(OnCinemaActionButton), InstantInputActionParam);

		if(InstantInputActionParam.ExitAction)
		{
			exitAction = true;
		}
	}

	public void OnCinemaActionButton(GuiButton guiButton, bool buttonDown, object paramObject)
	{
		// Reacts to the release (buttonDown false), not to the press.
		if(buttonDown == false)
		{
			CinemaDialog.CinemaActionParam actionParam = (CinemaDialog.CinemaActionParam)paramObject;
			actionParam.ExitAction = true;
		}
	}
   
	/// <summary>
	/// The press is latched and the base update always runs, so either order finishes the step. A
	/// press at tick 3 with children done at tick 10 exits at 10. Children done at tick 2 with a
	/// press at tick 5 exits at 5.
	/// </summary>
	public override void UpdateCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, out bool exitAction)
	{
        exitAction = false;
        
 		bool exitActionCalled = false;
		base.UpdateCinemaAction(cinemaDialog, sequence, out exitActionCalled);

		if(ButtonIsPressed == false)
		{
			if(ButtonType != CINEMA_TARGET_TYPE.CINEMA_OBJECT)
			{
				bool inputIsChecked = false;
				CheckActionButtonInput(cinemaDialog, sequence, this, out inputIsChecked);
				
				if(inputIsChecked)
				{
					ButtonIsPressed = true;
				}
			}
		}
		
		if(exitActionCalled && ButtonIsPressed)
		{
			exitAction = true;
		}
	}

	/// <summary>
	/// Copies only x and y from the leader and keeps the follower's own z.
	/// </summary>
	private void UpdateUiPosition(GameObject buttonFollower, Transform leaderTransform)
	{
		Vector3 followerPos = buttonFollower.transform.position;
		followerPos.x = leaderTransform.position.x;
		followerPos.y = leaderTransform.position.y;
		buttonFollower.transform.position = followerPos;
	}

	public override void ExitCinemaAction(CinemaDialog cinemaDialog, CinemaSequence cinemaSequence)
	{
	    base.ExitCinemaAction(cinemaDialog, cinemaSequence);

		// Must run before RecoverActionButton, which nulls TargetButton.
		cinemaDialog.ResetCinemaActionButtonEvent(TargetButton);
		
		RecoverActionButton();
	}

	/// <summary>
	/// Returning true makes the base class skip switching the default dialog region.
	/// </summary>
	public override bool IsRegionControlAction()
	{
	    return true;
    }
    
    #endregion
}
