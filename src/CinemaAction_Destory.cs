/*
 * Destroys the spawned GameObject of every cinema object registered under each id in
 * CinemaObjectIds when the action enters.
 */
using System.Collections.Generic;

public class CinemaAction_Destory : CinemaAction
{
    public List<string> CinemaObjectIds = new List<string>();

    //------------------------------------------------------------------------------------
    public CinemaAction_Destory()
    {
    }

    //------------------------------------------------------------------------------------
    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        base.EnterCinemaAction(cinemaDialog, sequence, parentAction);

        foreach(string cinemaObjectId in CinemaObjectIds)
        {
            List<CinemaDialog.CinemaObject> targetCinemaObjects = cinemaDialog.FindCinemaObjects(cinemaObjectId);

            foreach (CinemaDialog.CinemaObject existCinemaObject in targetCinemaObjects)
            {
                if (existCinemaObject.SpawnedObject != null)
                {
                    // Unity's Object.Destroy takes effect after the current update, so the objects
                    // still exist for the rest of this frame. Entries whose object is already gone
                    // are skipped.
                    UnityEngine.Object.Destroy(existCinemaObject.SpawnedObject);
                }
            }
        }
    }
}
