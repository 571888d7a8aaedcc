/*
 * Error dialog shown at battle end whose OK button deactivates the dialog's GUI region, destroys
 * the dialog and creates the main menu from MainMenuPrefab.
 */
using UnityEngine;

public class BattleEndErrorDialog : MessageDialog {
    public GameObject MainMenuPrefab;

    public BattleEndErrorDialog() {
    }

    public override void
    OnButton(GuiButton guiButton, bool buttonDown, object paramObject) {
            // Acts on button release only; press events return at once.
            if (buttonDown == true) {
                return;
            }

            if (guiButton.ButtonId == "OkButton") {
                GuiRegionManager.ActiveRegion(RegionId, false);
                Destroy(gameObject);
                Instantiate(MainMenuPrefab);
                return;
            }
    }
}
