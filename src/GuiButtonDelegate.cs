/// <summary>
/// Called when a GUI button is pressed (buttonDown true) or released.
/// </summary>
public delegate void GuiButtonDelegate(GuiButton guiButton, bool buttonDown, object paramObject);
