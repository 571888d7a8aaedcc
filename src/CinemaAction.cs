/*
 * Runs a cinematic step whose child CinemaAction objects play one after another, in transform
 * child order. A dialog, sequence or parent action drives it through Enter, then Update once per
 * tick, then Exit. Enter collects the CinemaAddAction components on the same object and the child
 * actions, activates the children, enters the first child and then the add actions. Each Update
 * ticks the add actions and the current child. When a child reports it is done, that child is
 * exited and the next one is entered. The step itself reports done once every child has finished
 * and every add action reports its end.
 */
using UnityEngine;
using System.Collections.Generic;

public class CinemaAction : MonoBehaviour
{
	public enum CINEMA_TARGET_TYPE
	{
		CINEMA_OBJECT = 0,
		CINEMA_DIALOG,
		CINEMA_SEQUENCE,
		CINEMA_ACTION,
	}
	
	/// <summary>
	/// Filled during Enter from direct children that carry a CinemaAction. CinemaSubActionIndex
	/// points at the running child, and an index equal to Count means every child has finished.
	/// </summary>
	private List<CinemaAction>	SubActions = new List<CinemaAction>();
	/// <summary>
	/// Chooses whether Enter activates the children through SetActiveOneChildren or activates the
	/// whole transform through SetActive.
	/// </summary>
	public bool				SingleOn = true;

	/// <summary>
	/// Stays null until Enter fetches it. The helpers below treat null as having no add actions.
	/// </summary>
	private CinemaAddAction[]		CinemaAddActions;
	private int					CinemaSubActionIndex;

    #region add actions

	private void EnterAddActions(CinemaDialog cinemaDialog)
	{
		if(CinemaAddActions == null)
			return;

		foreach(CinemaAddAction addAction in CinemaAddActions)
		{
			addAction.EnterAddAction(cinemaDialog);
		}
	}

	private void UpdateAddActions(CinemaDialog cinemaDialog)
	{
		if(CinemaAddActions == null)
			return;

		foreach(CinemaAddAction addAction in CinemaAddActions)
		{
			addAction.UpdateAddAction(cinemaDialog);
		}
	}

	private void ExitAddActions(CinemaDialog cinemaDialog)
	{
		if(CinemaAddActions == null)
			return;

		foreach(CinemaAddAction addAction in CinemaAddActions)
		{
			addAction.ExitAddAction(cinemaDialog);
		}
	}

	/// <summary>
	/// Returns true only when every add action reports its end. A null or empty array counts as
	/// ended, so a step without add actions ends as soon as its children do.
	/// </summary>
	private bool IsEndAddActions(CinemaDialog cinemaDialog)
	{
		if(CinemaAddActions == null)
			return true;

		foreach(CinemaAddAction addAction in CinemaAddActions)
		{
			if(addAction.IsEndAddAction() == false)
				return false;
		}
		return true;
	}

    #endregion

    #region interface
	
	/// <summary>
	/// Sub actions are gathered before EnterSubAction so that the child at the current index
	/// exists. Add actions are entered last, after the first child.
	/// </summary>
	public virtual void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
	{
	    CinemaAddActions = gameObject.GetComponents<CinemaAddAction>();

		foreach(Transform subActionTransform in transform)
		{
			CinemaAction subActionComponent = subActionTransform.GetComponent< CinemaAction >();

			if( subActionComponent == null )
			{
				continue;
			}

			SubActions.Add(subActionComponent);
		}
		
		// Pairs with the switch-off in ExitCinemaAction. Subclasses that return true from
		// IsRegionControlAction skip both calls and manage regions themselves.
		if(IsRegionControlAction() == false)
		    cinemaDialog.SetActiveDefaultCinemaDialogRegion(true);

		if(SingleOn)
		{
			GameObjectActiveSetter.SetActiveOneChildren( transform, true );
		}
		else
		{
			GameObjectActiveSetter.SetActive( transform, true );
		}
		
		EnterSubAction(cinemaDialog, sequence);

		EnterAddActions(cinemaDialog);
	}
	
	/// <summary>
	/// The exit test runs before any ticking. With two children: child 0 finishes, so it is exited,
	/// the index becomes 1 and child 1 is entered. Child 1 finishes, so the index becomes 2. On the
	/// next call 2 &lt;= 2 and, if the add actions have ended, exitAction is true. Until they end,
	/// only the add actions keep being updated.
	/// </summary>
	public virtual void UpdateCinemaAction(CinemaDialog cinemaDialog, CinemaSequence cinemaSequence, out bool exitAction)
	{
		exitAction = false;
		
		if(SubActions.Count <= CinemaSubActionIndex && IsEndAddActions(cinemaDialog) == true)
		{
			exitAction = true;
			return;
		}

		UpdateAddActions(cinemaDialog);
		
		// The index can already equal Count while the step waits for its add actions, so this
		// guard is needed.
		if(CinemaSubActionIndex < SubActions.Count)
		{
            bool childExitAction = false;

		    SubActions[CinemaSubActionIndex].UpdateCinemaAction(cinemaDialog, cinemaSequence, out childExitAction);

			if(childExitAction)
			{
			    // Exiting before the index advances, and entering the next child in the same call,
			    // leaves no tick without a running child.
			    SubActions[CinemaSubActionIndex].ExitCinemaAction(cinemaDialog, cinemaSequence);
                CinemaSubActionIndex++;
			    if(CinemaSubActionIndex < SubActions.Count)
			    {
				    SubActions[CinemaSubActionIndex].EnterCinemaAction(cinemaDialog, cinemaSequence, this);
			    }
			}
		}
	}

	/// <summary>
	/// Winds down only the add actions and the default region. Children are exited by the Update
	/// loop or by ExitForcelyByExtenal.
	/// </summary>
	public virtual void ExitCinemaAction(CinemaDialog cinemaDialog, CinemaSequence cinemaSequence)
	{
		ExitAddActions(cinemaDialog);

		if(IsRegionControlAction() == false)
		    cinemaDialog.SetActiveDefaultCinemaDialogRegion(false);
	}
	
	public virtual void CloseCinemaAction(CinemaDialog cinemaDialog)
	{
	}
	
	public virtual bool IsRegionControlAction()
	{
	    return false;
    }
    
    #endregion
	
	#region helper function
	
	/// <summary>
	/// Checks this transform first, then each ancestor, and returns the first CinemaDialog found,
	/// or null at the root.
	/// </summary>
	public CinemaDialog FindCinemaDialog()
	{
		Transform currentTransform = this.transform;
		while(currentTransform)
		{
	        CinemaDialog component = currentTransform.GetComponent<CinemaDialog>();
	        
	        if(component != null)  return component;
	        		
			currentTransform = currentTransform.parent;
		}
		
		return null;
	}
	
	public Transform FindSubActions()
	{
		if( 0 < transform.childCount )
	    {
			return transform.GetChild( 0 );
		}
		return null;
	}
	
	/// <summary>
	/// Looks only at the immediate parent, not further ancestors.
	/// </summary>
	public CinemaAction FindParentAction()
	{
		if(transform.parent == null)
			return null;
		
		CinemaAction parentActionComponent = transform.parent.gameObject.GetComponent< CinemaAction >();

		return parentActionComponent;
	}

	/// <summary>
	/// Does nothing once the index has reached Count.
	/// </summary>
	public void EnterSubAction(CinemaDialog cinemaDialog, CinemaSequence cinemaSequence)
	{	
		if(SubActions.Count <= CinemaSubActionIndex)
			return;
			
		SubActions[CinemaSubActionIndex].EnterCinemaAction(cinemaDialog, cinemaSequence, this);
	}
	
	/// <summary>
	/// Only advances the index; callers pair it with EnterSubAction to start the next child.
	/// </summary>
	public int IncSubActionIndex()
	{
		CinemaSubActionIndex++;
		return CinemaSubActionIndex;
	}
    
    /// <summary>
    /// Ends this step early. It exits the running child and marks every child finished, then hands
    /// control onward. The sequence advances if this step sits directly under the sequence's
    /// "Actions" child. Otherwise the parent action's next child is entered.
    /// </summary>
    public void ExitForcelyByExtenal(CinemaDialog cinemaDialog, CinemaSequence cinemaSequence)
    {
		if(CinemaSubActionIndex < SubActions.Count)
		{
		    SubActions[CinemaSubActionIndex].ExitCinemaAction(cinemaDialog, cinemaSequence);
		    CinemaSubActionIndex = SubActions.Count;
		}
		
		Transform actionsTransform = cinemaSequence.transform.Find("Actions");
		// The non-null check keeps a step with no parent from matching a missing "Actions"
		// transform.
		if(transform.parent == actionsTransform && actionsTransform != null)
		{
		    ExitCinemaAction(cinemaDialog, cinemaSequence);
		    cinemaSequence.IncActionIndex();
		    CinemaAction nextAction = cinemaSequence.GetCurrentAction();
		    if(nextAction != null)
		        nextAction.EnterCinemaAction(cinemaDialog, cinemaSequence, null);
		}
		else
		{
		    ExitCinemaAction(cinemaDialog, cinemaSequence);
		    CinemaAction parentAction = FindParentAction();
		    if(parentAction != null)
		    {
		        parentAction.IncSubActionIndex();
		        parentAction.EnterSubAction(cinemaDialog, cinemaSequence);
	        }
	    }
    }
    
    #endregion
}
