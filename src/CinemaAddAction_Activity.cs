/*
 * Toggles GameObjects referenced directly in four lists, one pair applied on entry and one on
 * exit, skipping null entries. On exit it also calls CloseCinemaAction on each listed action,
 * after the object toggles. Within each pair the activation list runs first, so an object listed
 * in both ends up inactive.
 */
using UnityEngine;
using System.Collections.Generic;

public class CinemaAddAction_Activity : CinemaAddAction
{    
    public List<GameObject> ActivesOnEnter = new List<GameObject>();
    public List<GameObject> InactivesOnEnter = new List<GameObject>();
    public List<GameObject> ActivesOnExit = new List<GameObject>();
    public List<GameObject> InactivesOnExit = new List<GameObject>();

    // 외부에서 종료시킬 action을 등록한다.
    public List<CinemaAction> ClosingActionsOnExit = new List<CinemaAction>();    
    
    /// <summary>
    /// This nested enum is a separate type from CinemaAction.CINEMA_TARGET_TYPE, which
    /// FindTargetObjectByFullPath switches on.
    /// </summary>
    public enum CINEMA_TARGET_TYPE
    {
        CINEMA_OBJECT,
        CINEMA_DIALOG,
        CINEMA_SEQUENCE,
        CINEMA_ACTION,
    }    

    public override void EnterAddAction(CinemaDialog cinemaDialog)
    {
        foreach (GameObject actiev in ActivesOnEnter)
        {
            if (actiev == null)
            {
                continue;
            }

            // Active ON
            actiev.SetActive(true);
        }

        // Runs after the activations, so an object in both enter lists is left inactive.
        foreach(GameObject inactive in InactivesOnEnter)
        {
            if (inactive == null)
            {
                continue;
            }

            // Active OFF
            inactive.SetActive(false);
        }
    }

    public override void ExitAddAction(CinemaDialog cinemaDialog)
    {
        foreach (GameObject activies in ActivesOnExit)
        {
            if (activies == null)
            {
                continue;
            }

            // Active ON
            activies.SetActive(true);
        }

        foreach (GameObject inactives in InactivesOnExit)
        {
            if (inactives == null)
            {
                continue;
            }

            // Active OFF
            inactives.SetActive(false);
        }

        foreach (CinemaAction closingAction in ClosingActionsOnExit)
        {
            if (closingAction == null)
            {
                continue;
            }

            // For a CinemaAction_Script this hides its script objects; it happens after the exit
            // toggles.
            closingAction.CloseCinemaAction(cinemaDialog);
        }
    }
}
