/// <summary>
/// Called when a button inside a touch scroller is pressed (buttonDown true) or released.
/// </summary>
public delegate void TouchScrollerButtonDelegate(TouchScroller touchScroller, GuiButton guiButton, bool buttonDown, object paramObject);
