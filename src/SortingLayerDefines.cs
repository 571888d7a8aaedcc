/// <summary>
/// Names of the sprite sorting layers the GUI draws on.
/// </summary>
public class SortingLayerDefines
{
    public const string Gui = "Gui";
    public const string GuiSprite = "GuiSprite";
    public const string DialogSprite = "DialogSprite";
}
