/// <summary>
/// Marks a character layer in a cinematic and registers its GameObject in the dialog under the
/// object's own name, which spawn actions give as CharacterLayerId. The spawn action reads
/// IsGuiCharacter to choose between a GUI avatar and a world character. For GUI spawns it passes on
/// LayerName, SortingLayerName and the sorting order held here.
/// </summary>
public class CinemaAction_CharacterLayer : CinemaAction
{
    //-------------------------------------------------------------------------------------
    public static int AutoCharacterNumber = 0;

    public bool IsGuiCharacter = false;
    private int GuiCharacterSortingOrder = 0;

    public string LayerName = string.Empty;
    public string SortingLayerName = string.Empty;

    //-------------------------------------------------------------------------------------
    public int GetGuiCharacterSortingOrder()
    {
        return GuiCharacterSortingOrder;
    }

    //-------------------------------------------------------------------------------------
    public void SetGuiCharacterSortingOrder(int sortingOrder)
    {
        GuiCharacterSortingOrder = sortingOrder;
    }

    //-------------------------------------------------------------------------------------
    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        base.EnterCinemaAction(cinemaDialog, sequence, parentAction);

        cinemaDialog.SetCinemaObject(gameObject.name, gameObject);
    }
}
