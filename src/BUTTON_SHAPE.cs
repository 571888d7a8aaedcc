/// <summary>
/// Shape of a GuiButton's touch area.
/// </summary>
public enum BUTTON_SHAPE
{
    SHAPE_RECT,
    SHAPE_CIRCLE,
}
