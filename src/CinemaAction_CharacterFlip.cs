/*
 * Sets the facing of every character registered under CharacterId when the action enters.
 * FindTargetCharacter turns the dialog's object list into Character components, and Enter applies
 * Flip to each one's movement. Unknown ids and objects without a Character are skipped without a
 * message.
 */
using System.Collections.Generic;

public class CinemaAction_CharacterFlip : CinemaAction
{
    public string CharacterId;
    public bool Flip;
    

    //------------------------------------------------------------------------------------
    public CinemaAction_CharacterFlip()
    {
    }

    //------------------------------------------------------------------------------------
    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        base.EnterCinemaAction(cinemaDialog, sequence, parentAction);

        List<Character> targetCharacterList = FindTargetCharacter(cinemaDialog, CharacterId);
        if(targetCharacterList != null)
        {
            foreach(Character targetCharacter in targetCharacterList)
            {
                // Only the movement flip is set here; the spawn action also calls SetFlipped on
                // the character.
                targetCharacter.CharacterMovement.SetFlip(Flip);
            }
        }
    }

    //------------------------------------------------------------------------------------
    private List<Character> FindTargetCharacter(CinemaDialog cinemaDialog, string cinemaObjectId)
    {
        // Stays null until a Character is found, so the caller receives null rather than an empty
        // list when nothing matches.
        List<Character> characterList = null;
        List<CinemaDialog.CinemaObject> cinemaObjectList = cinemaDialog.FindCinemaObjects(cinemaObjectId);
        if (cinemaObjectList == null)
            return null;

        foreach (CinemaDialog.CinemaObject cinemaObject in cinemaObjectList)
        {
            if (cinemaObject.SpawnedObject == null)
                continue;

            Character targetCharacter = cinemaObject.SpawnedObject.GetComponent<Character>();
            if (targetCharacter == null)
                continue;

            if (characterList == null)
                characterList = new List<Character>();

            characterList.Add(targetCharacter);
        }

        return characterList;
    }
}
