/*
 * Fills the result dialog for an opened item. The child named after the item's class type is
 * activated. Soulstones get type and value texts plus scaled icons, and other classes get a plain
 * card icon. The star row shows the level, or is hidden when the level is 0.
 */
using UnityEngine;

public class Dialog_ItemChoosedResult : ItemPickResultDialog {
	public Dialog_ItemChoosedResult() {
	}

	// Set opened item.
	public override void SetOpenedCharacterItem(
			ServerOpenedResult.OpenedItem openedItem) {
		// The class type string doubles as a child name, so "ItemClass_Soulstone" selects
		// ResultDialog/ItemClassTypes/ItemClass_Soulstone.
		string classType = openedItem.ItemObject.GetItemClassType();
		GameObjectActiveSetter.SetActiveOneChildren(
				transform, ("ResultDialog/ItemClassTypes/" + classType), true);

		// Set up UIs.
		Transform itemClassTypeTransform = TransformUtil.GetTransform(
				transform, ("ResultDialog/ItemClassTypes/" + classType));
		switch (classType) {
			case "ItemClass_Soulstone":
				SetSoulstoneInfoUi(openedItem, itemClassTypeTransform);
				break;

			default:
				SetDefaultItemInfoUi(openedItem, itemClassTypeTransform);
				break;
		}

		// A level of 0 hides the whole star row; level 2 selects Stars/Star2.
		if (openedItem.StarLevel == 0) {
			GameObjectActiveSetter.SetActive(
					transform, "ResultDialog/Stars"
					, false);
		}
		else {
			GameObjectActiveSetter.SetActiveOneChildren(
					transform, ("ResultDialog/Stars/Star" + openedItem.StarLevel)
					, true);
		}
	}

	// Sets default item info UI.
	void SetDefaultItemInfoUi(ServerOpenedResult.OpenedItem openedItem
			, Transform itemClassTypeTransform) {
		// Items and icons.
		Transform itemSlotTransform = transform.Find("ResultDialog/ItemIconSlot");
		ShopMenu.AttachItemIcon(openedItem.ItemObject, "OpenCardIcon"
				, openedItem.StarLevel, itemSlotTransform);
	}

	// Sets soulstone info UI.
	void SetSoulstoneInfoUi(ServerOpenedResult.OpenedItem openedItem
			, Transform itemClassTypeTransform) {
		// Without a database object, the texts and icon stay unset.
		if (openedItem.DbObject == null) {
			return;
		}

		// Acuire soulstone.
		DbSoulstone soulstone = (DbSoulstone)openedItem.DbObject;

		// Texts.
		string soulstoneTypeText = EquipmentMenu.GetSoulstoneTypeText(soulstone);
		string soulstoneValueText = EquipmentMenu.GetSoulstoneValueText(soulstone);
		TextMeshSetter.SetText(itemClassTypeTransform, "SoulstoneInfo/TypeText", soulstoneTypeText);
		TextMeshSetter.SetText(itemClassTypeTransform, "SoulstoneInfo/ValueText", soulstoneValueText);

		// Implant soulstone icon.
		GameObject iconParent = EquipmentMenu.SpawnScaledSoulstoneIcons(soulstone);
		if (iconParent == null) {
			return;
		}
		// The icon group is attached under ResultDialog/ItemIconSlot with its local values kept,
		// then its descendants get the Dialog sorting layer.
		LocalTransformData.AttachKeepingLocal(iconParent.transform
				, transform, "ResultDialog/ItemIconSlot");

		// Set layer dialog.
		LayerUtil.SetDescendantSortingLayer(iconParent.transform, "Dialog");
	}
}
