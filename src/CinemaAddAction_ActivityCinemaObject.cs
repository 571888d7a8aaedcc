/*
 * Toggles cinema objects named by id rather than by reference, so objects spawned at runtime and
 * registered with the dialog can be targeted. Ids are resolved through FindCinemaObjects, so a
 * family id affects every member object. Entry activates and then deactivates; exit only
 * deactivates.
 */
using UnityEngine;
using System.Collections.Generic;

public class CinemaAddAction_ActivityCinemaObject : CinemaAddAction
{
    public List<string> ActivesOnEnter = new List<string>();
    public List<string> InactivesOnEnter = new List<string>();

    public List<string> InactivesOnExit = new List<string>();

    public override void EnterAddAction(CinemaDialog cinemaDialog)
    {
        foreach(string actiev in ActivesOnEnter)
        {
            if (actiev == null)
            {
                continue;
            }

            // Active ON
            SetActivityCinemaObject(cinemaDialog, actiev, true);
        }

        // Runs after the activations, so an id in both enter lists ends up inactive.
        foreach (string inactive in InactivesOnEnter)
        {
            if (inactive == null)
            {
                continue;
            }

            // Active OFF
            SetActivityCinemaObject(cinemaDialog, inactive, false);
        }
    }

    public override void ExitAddAction(CinemaDialog cinemaDialog)
    {
        foreach (string inactives in InactivesOnExit)
        {
            if (inactives == null)
            {
                continue;
            }

            // Active OFF
            SetActivityCinemaObject(cinemaDialog, inactives, false);
        }
    }

    /// <summary>
    /// Does nothing when the id matches neither a family nor an object, since FindCinemaObjects
    /// then returns null rather than an empty list; entries whose SpawnedObject is null are
    /// skipped.
    /// </summary>
    private void SetActivityCinemaObject(CinemaDialog cinemaDialog, string objectId, bool active)
    {
        // Family에 속해 있는 모든 객체를 찾는다 (Influence)
        List<CinemaDialog.CinemaObject> influenceObjects = cinemaDialog.FindCinemaObjects(objectId);
        if (influenceObjects == null)
        {
            return;
        }

        foreach (CinemaDialog.CinemaObject influenceObject in influenceObjects)
        {
            if (influenceObject.SpawnedObject == null)
            {
                continue;
            }

            influenceObject.SpawnedObject.SetActive(active);
        }
    }
}
