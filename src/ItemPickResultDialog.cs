using UnityEngine;

/// <summary>
/// Message dialog showing what was obtained from an opened card or box; each result layout fills
/// its own part in SetOpenedCharacterItem.
/// </summary>
public abstract class ItemPickResultDialog : MessageDialog
{
	public abstract void SetOpenedCharacterItem( ServerOpenedResult.OpenedItem openedItem );
}
