/*
 * Plays the animation named AnimationName on every character registered under CharacterId when the
 * action enters. Ids with no objects and objects without a Character are skipped. The action does
 * not wait for the animation; its exit is left to the base class update.
 */
using System.Collections.Generic;
using UnityEngine;

public class CinemaAction_CharacterPlayAnim : CinemaAction
{
    //------------------------------------------------------------------------------------
    public string CharacterId;
    public string AnimationName;

    //------------------------------------------------------------------------------------
    public CinemaAction_CharacterPlayAnim()
    {
    }

    //------------------------------------------------------------------------------------
    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        base.EnterCinemaAction(cinemaDialog, sequence, parentAction);

        PlayCharacterAnimation(cinemaDialog, CharacterId, AnimationName);
    }

    //------------------------------------------------------------------------------------
    private void PlayCharacterAnimation(CinemaDialog cinemaDialog, string cinemaObjectId, string animationName)
    {
        List<CinemaDialog.CinemaObject> cinemaObjectList = cinemaDialog.FindCinemaObjects(cinemaObjectId);
        if (cinemaObjectList == null)
            return;

        foreach (CinemaDialog.CinemaObject cinemaObject in cinemaObjectList)
        {
            if (cinemaObject.SpawnedObject == null)
                continue;

            Character targetCharacter = cinemaObject.SpawnedObject.GetComponent<Character>();
            if (targetCharacter == null)
                continue;

            // The same name is sent to each matching character, in the order the dialog returns
            // them.
            targetCharacter.PlayAnimation(animationName);
        }
    }
}
