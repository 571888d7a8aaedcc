/// <summary>
/// State of a GuiButton: usable, held down, or greyed out and unusable.
/// </summary>
public enum BUTTON_STATE
{
    NORMAL,
    PRESSED,
    DIMMED,
}
