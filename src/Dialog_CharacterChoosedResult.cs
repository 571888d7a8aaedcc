/*
 * Fills the result dialog for an opened character: its full name, the star marker picked by name
 * from its level (level 3 selects FormWindow/Stars/Star3), and a card icon attached through
 * ShopMenu.
 */
using UnityEngine;

public class Dialog_CharacterChoosedResult : ItemPickResultDialog
{
	public Dialog_CharacterChoosedResult() {
	}

	// Set opened item.
	public override void SetOpenedCharacterItem(
			ServerOpenedResult.OpenedItem openedItem) {
		// Name text.
		TextMeshSetter.SetText(transform, "FormWindow/NameText"
				, openedItem.OpenedItemFullName);

		// Stars.
		GameObjectActiveSetter.SetActiveOneChildren(
				transform, "FormWindow/Stars/Star" + openedItem.StarLevel, true);

		// Items and icons.
		Transform cardTransform = transform.Find("FormWindow/CardSlot/Card");
		ShopMenu.AttachItemIcon(openedItem.ItemObject, "OpenCardIcon"
				, openedItem.StarLevel, cardTransform);
	}
}
