/// <summary>
/// How a GuiButton behaves: a plain push button, or a switch that stays on or off.
/// </summary>
public enum BUTTON_STYLE
{
    STYLE_NORMAL,
    STYLE_SWITCH,
}
