/// <summary>
/// Called when a button of a dialog is pressed (buttonDown true) or released.
/// </summary>
public delegate void DialogButtonDelegate(DialogBase dialog, GuiButton guiButton, bool buttonDown);
