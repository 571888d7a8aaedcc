/*
 * Adds each id in CinemaObjectIds to the dialog family named FamilyId when the action enters, with
 * one call per id in list order.
 */
using System.Collections.Generic;
using UnityEngine;

public class CinemaAction_Family : CinemaAction
{
    public string FamilyId;
    public List<string> CinemaObjectIds = new List<string>();

    //------------------------------------------------------------------------------------
    public CinemaAction_Family()
    {
    }

    //------------------------------------------------------------------------------------
    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        base.EnterCinemaAction(cinemaDialog, sequence, parentAction);
        
        foreach(string cinemaObjectId in CinemaObjectIds)
        {
            // Only membership is recorded here; nothing is spawned or moved.
            cinemaDialog.AddCinemaObjectIdToFamily(FamilyId, cinemaObjectId);
        }
    }
}
