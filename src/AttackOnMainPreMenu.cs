/*
 * Holds one pending menu id and an arbitrary parameter in a lazily created singleton component so
 * one screen can set them and another read them later. Every static accessor goes through
 * GetAttackOnMainPreMenu, so the first access of any kind creates the holder object under the root
 * singleton. ClearMainPreMenu sets the id back to empty and the parameter to null.
 */
using UnityEngine;

public class AttackOnMainPreMenu : MonoBehaviour {
    private static AttackOnMainPreMenu AttackOnMainPreMenuComponent = null;

    private string MainPreMenuId = string.Empty;
    private object MainPreMenuParam;

    public AttackOnMainPreMenu() {
    }

    public static AttackOnMainPreMenu
    GetAttackOnMainPreMenu() {
        // Creates the component only once; later calls return the stored instance.
        if (AttackOnMainPreMenuComponent == null) {
            GameObject attackOnRegenObject = new GameObject("AttackOnMainPreMenu");
            AttackOnMainPreMenuComponent = attackOnRegenObject.AddComponent<AttackOnMainPreMenu>();
            AttackOnRootSingletone.AttachSingletoneObject(attackOnRegenObject);
        }
        return AttackOnMainPreMenuComponent;
    }

    public static void
    SetMainPreMenu(string mainPreMenuId, object paramObject) {
        AttackOnMainPreMenu attackOnMainPreMenu = GetAttackOnMainPreMenu();
        if (attackOnMainPreMenu == null) {
            return;
        }
        attackOnMainPreMenu.MainPreMenuId = mainPreMenuId;
        attackOnMainPreMenu.MainPreMenuParam = paramObject;
    }

    public static string
    GetMainPreMenuId() {
        AttackOnMainPreMenu attackOnMainPreMenu = GetAttackOnMainPreMenu();
        if (attackOnMainPreMenu == null) {
            return string.Empty;
        }
        return attackOnMainPreMenu.MainPreMenuId;
    }

    public static object
    GetMainPreMenuParam() {
        AttackOnMainPreMenu attackOnMainPreMenu = GetAttackOnMainPreMenu();
        if (attackOnMainPreMenu == null) {
            // If no instance is found this returns an empty string instead of the stored
            // parameter.
            return string.Empty;
        }
        return attackOnMainPreMenu.MainPreMenuParam;
    }

    public static void
    ClearMainPreMenu() {
        SetMainPreMenu(string.Empty, null);
    }
}
