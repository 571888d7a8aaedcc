/*
 * Overwrites the base HP of every character registered under CharacterId when the action enters,
 * and keeps its power and speed as they were.
 */
using UnityEngine;
using System.Collections.Generic;

public class CinemaAction_CharacterHp : CinemaAction
{
    //------------------------------------------------------------------------------------
    public string CharacterId = string.Empty;
    /// <summary>
    /// Passed unchanged as the new base HP, so the default leaves each target with 1 HP.
    /// </summary>
    public int Hp = 1;

    //------------------------------------------------------------------------------------
    public CinemaAction_CharacterHp()
    {
    }

    //------------------------------------------------------------------------------------
    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        base.EnterCinemaAction(cinemaDialog, sequence, parentAction);

        SetHp(cinemaDialog, CharacterId, Hp);
    }

    //------------------------------------------------------------------------------------
    private void SetHp(CinemaDialog cinemaDialog, string cinemaObjectId, int hp)
    {
        List<CinemaDialog.CinemaObject> cinemaObjectList = cinemaDialog.FindCinemaObjects(cinemaObjectId);
        if (cinemaObjectList == null)
            return;

        foreach(CinemaDialog.CinemaObject cinemaObject in cinemaObjectList)
        {
            if (cinemaObject.SpawnedObject == null)
                continue;

            Character existCharacter = cinemaObject.SpawnedObject.GetComponent<Character>();
            if (existCharacter == null)
                continue;

            // The current base status is read first so that ApplyBaseStatus, which takes all three
            // values, keeps Pw and Speed. For example, a status of 500/30/2 with Hp 1 becomes
            // 1/30/2.
            AssistStatus prevStatus = existCharacter.GetBaseStatus();
            existCharacter.ApplyBaseStatus(hp, prevStatus.Pw, prevStatus.Speed);
        }
    }
}
