/*
 * Shows one owned weapon for remodeling and sends the player's remodeling choices to the game
 * server. SetMenuData supplies the owning EquipmentMenu and the weapon id; Start then builds a
 * root "WeaponGroup" object holding the weapon summary and one line per weapon option. Button-ups
 * either open a cost-checked confirmation dialog or open the socket combine menu. Confirming a
 * dialog posts JSON to a /weapons endpoint. Each reply callback updates the local weapon, item or
 * soulstone lists, and RefreshUi then destroys and rebuilds the whole group from that local data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static MultiLanguage;

////////////////////////////////////////////////////////////////////////////////////////////////////
//
// WeaponRemodelingMenu class.
//
////////////////////////////////////////////////////////////////////////////////////////////////////

public class WeaponRemodelingMenu : MainMenuBase
{
    /// <summary>
    /// Menu prefab opened by the socket combine button; when it is left unassigned, that button
    /// does nothing.
    /// </summary>
    public GameObject WeaponSocketCombineMenuPrefab;

    /// <summary>
    /// Owning equipment menu, used to gather the weapon's option lines and passed on to the combine
    /// menu; it must be set through SetMenuData before Start runs.
    /// </summary>
    EquipmentMenu EquipmentMenuInstance = null;
    /// <summary>
    /// Id of the weapon being remodeled; every lookup and every server request in this menu uses
    /// it.
    /// </summary>
    ulong RemodelingWeaponId = 0;

    /// <summary>
    /// Root of everything spawned for the weapon; it is created without a parent, so destroying it
    /// removes all spawned lines and the info panel at once.
    /// </summary>
    GameObject SpawnGroupObject = null;

    ////////////////////////////////////////////////////////////
    //

    public override void Start()
    {
        // Base setup runs first, then local user data is refreshed, so the spawned group reads
        // current weapon data.
        base.Start();

        // refresh memory game info in this menu enter.
        GameInfo.RefreshLocalUserDataOnEnter();

        SpawnWeaponGroup();
        SpawnSubMenuTopBar();
    }

    void Update()
    {
        // check ui_input.
        CheckUiInput();
    }

    /// <summary>
    /// Must be called before Start, because the weapon group is built in Start from these two
    /// values.
    /// </summary>
    public void SetMenuData(EquipmentMenu equipmentMenu, ulong remodelingWeaponId)
    {
        EquipmentMenuInstance = equipmentMenu;
        RemodelingWeaponId = remodelingWeaponId;
    }

    /// <summary>
    /// Called after each successful server reply, and on returning from a sub menu, to redraw from
    /// the updated local data.
    /// </summary>
    void RefreshUi()
    {
        // refresh.
        SpawnWeaponGroup();
        RefreshCharacterWealthInfo();
    }

    /// <summary>
    /// Destroy leaves the old group in place until the end of the frame, while the new group is
    /// built right away, so both briefly exist together.
    /// </summary>
    void SpawnWeaponGroup()
    {
        if (SpawnGroupObject != null)
        {
            GameObject.Destroy(SpawnGroupObject);
        }

        SpawnGroupObject = new GameObject("WeaponGroup");

        SpawnWeaponInfo();
        SpawnWeaponParamLines();
    }

    void SpawnWeaponInfo()
    {
        // Looks the weapon up in the local user data by RemodelingWeaponId, parents the cloned
        // info panel under the group, then fills it in.
        UserData userData = GameInfo.GetMyUserData();

        DbWeapon dbWeapon = userData.DbWeaponList.DbWeapons.Find(x => x.weapon_id == RemodelingWeaponId);
        GameObject weaponInfoObj = SpawnHiddenPrefab("WeaponInfoPrefab", "WeaponInfo");
        LocalTransformData.AttachKeepingLocal(weaponInfoObj.transform, SpawnGroupObject.transform);
        SetWeaponInfo(weaponInfoObj.transform, dbWeapon);
    }

    DbWeapon GetRemodelingWeapon()
    {
        UserData userData = GameInfo.GetMyUserData();
        DbWeapon remodelingWeapon = userData.DbWeaponList.FindWeapon(RemodelingWeaponId);
        return remodelingWeapon;
    }

    /// <summary>
    /// Fills the info panel from the weapon record, its item definition and its WeaponInfo prefab
    /// component. It also shows or hides the diamond cost and the remodeling-types button, based on
    /// the star-level rules.
    /// </summary>
    void SetWeaponInfo(Transform weaponTransform, DbWeapon dbWeapon)
    {
        UserData userData = GameInfo.GetMyUserData();
        ItemFactory itemFactory = ItemFactory.GetFactory();
        WeaponFactory weaponFactory = WeaponFactory.GetFactory();

        Item_Weapon item = (Item_Weapon)itemFactory.FindItem(dbWeapon.item_name_id);
        string weaponNameId = Item_Weapon.WeaponItemNameIdToWeaponNameId(dbWeapon.item_name_id);

        WeaponInfo weaponInfo = weaponFactory.FindPrefabComponent<WeaponInfo>(weaponNameId);

        MultiLanguage.ProperLangText weaponNameText = item.GetItemNameText();

        // The icon is attached and moved to the Gui sorting layer only when it was spawned.
        GameObject itemIconObj = EquipmentMenu.SpawnItemIcon(dbWeapon.item_name_id, "SmallBoxIcon");
        if (itemIconObj != null)
        {
            Transform iconSlot = weaponTransform.Find("WeaponIcon/Weapon/WeaponIconSlot");
            LocalTransformData.AttachKeepingLocal(itemIconObj.transform, iconSlot);

            // sort sorting layer default to gui.
            SortingLayerConverter.ConvertSortingLayer(itemIconObj.transform, "Default", "Gui");
        }

        TextMeshSetter.SetText(weaponTransform, "WeaponIcon/Weapon/Star/NumberText", dbWeapon.star_level.ToString());

        // The character holding this weapon is found by matching weapon_id; with no holder, all
        // character children are hidden and only the empty frame is shown again.
        DbCharacterInfo dbCharacterInfo = userData.DbCharacterInfoList.DbCharacterInfos.Find(x => x.weapon_id == dbWeapon.weapon_id);
        if (dbCharacterInfo != null)
        {
            // set text.
            TextMeshSetter.SetText(weaponTransform, "BasicWeaponInfo/Character/Star/NumberText", dbCharacterInfo.star_level.ToString());

            // spawn icon.
            GameObject spawnIconObj = GuiCharacterSpawner.SpawnCharacterHeadIcon(dbCharacterInfo.CharacterInfoName, dbCharacterInfo.star_level);
            LocalTransformData.AttachKeepingLocal(spawnIconObj.transform, TransformUtil.GetTransform(weaponTransform, "BasicWeaponInfo/Character/CharacterIconSlot"));
        }
        else
        {
            // inactive character icon and star text.
            GameObjectActiveSetter.SetActiveChildren(weaponTransform, "BasicWeaponInfo/Character", false);
            GameObjectActiveSetter.SetActive(weaponTransform, "BasicWeaponInfo/Character/CharacterFrame", true);
        }

        TextMeshSetter.SetText(weaponTransform, "BasicWeaponInfo/WeaponNameText", weaponNameText);

        // Stats come from the status entry whose star level matches the weapon. If none matches,
        // the method returns here, so the stat texts, the diamond cost and the remodeling-types
        // button stay as they were in the prefab.
        WeaponInfo.StarWeaponStatus starWeaponStatus = weaponInfo.WeaponBaseStatus.StarLevels.Find(x => x.StarLevel == dbWeapon.star_level);
        if (starWeaponStatus == null)
        {
            return;
        }

        WeaponInfo.WeaponState attackPowerState = starWeaponStatus.WeaponStatus.Find(x => x.Type == WEAPON_STATE_TYPE.Pw);
        WeaponInfo.WeaponState attackSpeedState = starWeaponStatus.WeaponStatus.Find(x => x.Type == WEAPON_STATE_TYPE.As);

        // set text.
        if (attackPowerState != null)
        {
            TextMeshSetter.SetText(weaponTransform, "BasicWeaponInfo/AtttackPowerText", attackPowerState.Value.ToString());
        }
        if (attackSpeedState != null)
        {
            // Attack speed is shown as 1 plus the stored value; for example, a stored 0.25 is
            // displayed as "1.25".
            TextMeshSetter.SetText(weaponTransform, "BasicWeaponInfo/AttackSpeedText", (1.0f + attackSpeedState.Value).ToString());
        }

        // set optional status text.
        bool isRemodelingTypesEntry = Rules.GetRules().weapons_weapon_options.RemodelingTypesEntryStarLevel <= dbWeapon.star_level;
        GameObjectActiveSetter.SetActive(weaponTransform, "Diamond", isRemodelingTypesEntry);

        if (isRemodelingTypesEntry == true)
        {
            rule_weapons_weapon_options.StarLevelWeapon starLevelWeapon = Rules.GetRules().weapons_weapon_options.StarLevelWeapons.Find(x => x.StarLevel == dbWeapon.star_level);
            int cost = starLevelWeapon.RemodelingTypesCostDiamond;
            TextMeshSetter.SetText(weaponTransform, "Diamond/NumberText", cost.ToString());
        }

        // This button sits under the menu's own transform, not under the spawned panel, so it
        // survives rebuilds and is re-toggled on each one.
        GameObjectActiveSetter.SetActive(transform, "Modify/RemodelingTypesButton", isRemodelingTypesEntry);
    }

    void SpawnWeaponParamLines()
    {
        // With no slot group in the menu, no option lines are spawned at all.
        Transform slotGroupTransform = TransformUtil.GetTransform(transform, "Modify/OptionSlots");
        if (slotGroupTransform == null)
        {
            return;
        }

        UserData userData = GameInfo.GetMyUserData();
        DbWeapon dbWeapon = userData.DbWeaponList.DbWeapons.Find(x => x.weapon_id == RemodelingWeaponId);

        List<EquipmentMenu.WeaponOptionTextData> weaponOptionDataList = new List<EquipmentMenu.WeaponOptionTextData>();
        // The equipment menu fills the list with one entry per option, in display order; entry i
        // is placed at the child named "Slot" + i.
        EquipmentMenuInstance.GatherWeaponOptions(dbWeapon, weaponOptionDataList);

        for (int i = 0; i < weaponOptionDataList.Count; ++i)
        {
            EquipmentMenu.WeaponOptionTextData weaponOptionData = weaponOptionDataList[i];
            GameObject lineObje = SpawnHiddenPrefab("RemodelingLinePrefab", "RemodelingLine");
            if (lineObje == null)
            {
                continue;
            }

            Transform slotTransform = slotGroupTransform.transform.Find("Slot" + i);
            LeftTopUi leftTopUi = lineObje.GetComponent<LeftTopUi>();
            // Places the line's pivot at the slot's world position; for example, the third option
            // uses "Slot2".
            leftTopUi.SetPivotPositionAt(slotTransform.position);

            string type = weaponOptionData.CombineType.ToString();
            // The combine type's enum name selects the matching child under RemodelingOptionTypes,
            // e.g. "DINAMIC_OPTION" or "SOCKET_OPTION".
            GameObjectActiveSetter.SetActiveOneChildren(lineObje.transform, "RemodelingOptionTypes/" + type, true);

            TextMeshSetter.SetText(lineObje.transform, "Option/TypeText", weaponOptionData.OptionTypeText);
            // When there is no state text, an empty socket shows the "none" label instead of a
            // value, and any other type shows "+0".
            if (weaponOptionData.StateText != null)
            {
                TextMeshSetter.SetText(lineObje.transform, "Option/ValueText", weaponOptionData.StateText);
            }
            else if (weaponOptionData.CombineType == EquipmentMenu.WeaponOptionTextData.COMBINE_TYPE.SOCKET_OPTION)
            {
                GameObjectActiveSetter.SetActive(lineObje.transform, "Option/SocketNoneText", true);
                GameObjectActiveSetter.SetActive(lineObje.transform, "Option/ValueText", false);
            }
            else
            {
                TextMeshSetter.SetText(lineObje.transform, "Option/ValueText", "+0");
            }

            switch (weaponOptionData.CombineType)
            {
            case EquipmentMenu.WeaponOptionTextData.COMBINE_TYPE.DINAMIC_OPTION:
                {
                    // get cost.
                    rule_weapons_weapon_options.StarLevelWeapon starLevelWeapon = Rules.GetRules().weapons_weapon_options.GetStarLevelWeapon(dbWeapon.star_level);
                    // The gold cost shown comes from the star-level rule entry that matches the
                    // weapon's current star level.
                    TextMeshSetter.SetText(lineObje.transform, "RemodelingOptionTypes/DINAMIC_OPTION/Gold/NumberText", starLevelWeapon.RemodelingValueCostGold.ToString());

                    GuiButton guiButton = TransformUtil.GetComponent<GuiButton>(lineObje.transform, "RemodelingOptionTypes/DINAMIC_OPTION/RemodelingWeaponParamButton");
                    // The option's parameter index travels as a string on the button; after the
                    // confirm dialog closes, it is parsed back from the caller button and sent to
                    // the server.
                    guiButton.UserExtendId = weaponOptionData.WeaponParamIndex.ToString();
                    break;
                }
            case EquipmentMenu.WeaponOptionTextData.COMBINE_TYPE.SOCKET_OPTION:
                {
                    ulong soulstoneId = weaponOptionData.SocketSoulstoneId;
                    // A socket id of 0 means an empty socket; the breaking callback writes 0 back
                    // into the socket after the server confirms.
                    if (soulstoneId != 0)
                    {
                        DbSoulstone dbSoulstone = userData.DbSoulstoneList.DbSoulstones.Find(x => x.soulstone_id == soulstoneId);
                        GameObject spawnObj = EquipmentMenu.SpawnScaledSoulstoneIcons(dbSoulstone);
                        if (spawnObj == null)
                        {
                            continue;
                        }

                        Transform slot = TransformUtil.GetTransform(lineObje.transform, "RemodelingOptionTypes/SOCKET_OPTION/Soulstone/SoulstoneIconSlot");
                        LocalTransformData.AttachKeepingLocal(spawnObj.transform, slot);
                        TextMeshSetter.SetText(lineObje.transform, "RemodelingOptionTypes/SOCKET_OPTION/Soulstone/Star/NumberText", dbSoulstone.star_level.ToString());

                        // A filled socket offers breaking the soulstone; an empty socket instead
                        // shows the blank frame and offers combining.
                        GameObjectActiveSetter.SetActiveOneChildren(lineObje.transform, "RemodelingOptionTypes/SOCKET_OPTION/Buttons/BreakingSoulstoneButton", true);
                    }
                    else
                    {
                        GameObjectActiveSetter.SetActiveChildren(lineObje.transform, "RemodelingOptionTypes/SOCKET_OPTION/Soulstone", false);
                        GameObjectActiveSetter.SetActive(lineObje.transform, "RemodelingOptionTypes/SOCKET_OPTION/Soulstone/SoulstoneFrame", true);

                        GameObjectActiveSetter.SetActiveOneChildren(lineObje.transform, "RemodelingOptionTypes/SOCKET_OPTION/Buttons/CombineSoulstoneButton", true);
                    }

                    {
                        // Both socket buttons receive the socket index, whichever one is visible,
                        // so either handler can parse it later.
                        GuiButton guiButton = TransformUtil.GetComponent<GuiButton>(lineObje.transform, "RemodelingOptionTypes/SOCKET_OPTION/Buttons/CombineSoulstoneButton");
                        guiButton.UserExtendId = weaponOptionData.WeaponSocketIndex.ToString();
                    }
                    {
                        GuiButton guiButton = TransformUtil.GetComponent<GuiButton>(lineObje.transform, "RemodelingOptionTypes/SOCKET_OPTION/Buttons/BreakingSoulstoneButton");
                        guiButton.UserExtendId = weaponOptionData.WeaponSocketIndex.ToString();
                    }
                    break;
                }
            }

            // Each line is parented under the group, so the next rebuild destroys it together with
            // the rest.
            LocalTransformData.AttachKeepingLocal(lineObje.transform, SpawnGroupObject.transform);
        }
    }

    void LateUpdate()
    {
        // sort all renderers in level. because some renderer object is disable that it does not sorted.
        LevelManager.SortAllRenderers();
    }


    ////////////////////////////////////////////////////////////
    //
    bool CheckUiInput()
    {
        // Button input is routed through OnButton; the returned flag tells whether the GUI manager
        // handled any input.
        if (GuiManager.CheckGuiInput("MenuButton", new GuiButtonDelegate(OnButton)) == true)
        {
            return true;
        }

        return false;
    }

    // gui button.

    public void OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
    {
        // Only button-up events act; button-down events are ignored here.
        if (buttonDown == true)
        {
            return;
        }

        // on button up.
        OnButtonUp(guiButton);
    }

    public void OnButtonUp(GuiButton button)
    {
        if (button.ButtonId == "RemodelingTypesButton")
        {
            OnRemodelingTypesButton(button);
        }
        else if (button.ButtonId == "RemodelingWeaponParamButton")
        {
            OnRemodelingWeaponParamButton(button);
        }
        else if (button.ButtonId == "BreakingSoulstoneButton")
        {
            OnBreakingSoulstoneButton(button);
        }
        else if (button.ButtonId == "CombineSoulstoneButton")
        {
            OnCombineSoulstoneButton(button);
        }
        else
        {
            // Button ids not handled here fall through to the base menu's handler.
            base.OnButtonUp(button);
        }
    }

    /// <summary>
    /// Compares the player's diamond count with the star-level cost; if it falls short, a price
    /// dialog opens, and otherwise a confirmation dialog opens that remembers this button.
    /// </summary>
    void OnRemodelingTypesButton(GuiButton button)
    {
        // set cost text.
        DbWeapon remodelingWeapon = GetRemodelingWeapon();
        rule_weapons_weapon_options.StarLevelWeapon starLevelWeapon = Rules.GetRules().weapons_weapon_options.GetStarLevelWeapon(remodelingWeapon.star_level);
        int cost = starLevelWeapon.RemodelingTypesCostDiamond;

        UserData userData = GameInfo.GetMyUserData();
        int diamond = userData.DbItemInfoList.GetItemCount("Item_Diamond");
        // For example, with a cost of 50 and 40 diamonds the shortage dialog shows 50; with 50 or
        // more diamonds, the confirmation dialog opens.
        if (diamond < cost)
        {
            DialogBase notEnoughDiamondDialog = SpawnDialogFromHiddenPrefab("Dialog_NotEnoughDiamondPrefab", "Dialog_NotEnoughDiamond");
            TextMeshSetter.SetText(notEnoughDiamondDialog.transform, "Price/NumberText", cost.ToString());
            return;
        }

        DialogBase dialog = SpawnDialogFromHiddenPrefab("WeaponRemodelingOptionsConfirmDialogPrefab", "WeaponRemodelingOptionsConfirmDialog");
        TextMeshSetter.SetText(dialog.transform, "Price/NumberText", cost.ToString());
        dialog.SetCallerButton(button);
    }

    /// <summary>
    /// Same flow as the type remodeling, but it uses gold and the per-star-level value cost; the
    /// caller button keeps the parameter index for the confirm step.
    /// </summary>
    void OnRemodelingWeaponParamButton(GuiButton button)
    {
        DbWeapon remodelingWeapon = GetRemodelingWeapon();
        rule_weapons_weapon_options.StarLevelWeapon starLevelWeapon = Rules.GetRules().weapons_weapon_options.GetStarLevelWeapon(remodelingWeapon.star_level);
        int goldCost = starLevelWeapon.RemodelingValueCostGold;

        UserData userData = GameInfo.GetMyUserData();
        int gold = userData.DbItemInfoList.GetItemCount("Item_Gold");
        if (gold < goldCost)
        {
            SpawnDialogFromHiddenPrefab("Dialog_NotEnoughGoldPrefab", "Dialog_NotEnoughGold");
            return;
        }

        DialogBase dialog = SpawnDialogFromHiddenPrefab("RemodelingWeaponParamConfirmDialogPrefab", "RemodelingWeaponParamConfirmDialog");
        dialog.SetCallerButton(button);
    }

    /// <summary>
    /// No cost check here; the confirmation dialog keeps the button so that its socket index
    /// reaches the confirm handler.
    /// </summary>
    void OnBreakingSoulstoneButton(GuiButton button)
    {
        DialogBase dialog = SpawnDialogFromHiddenPrefab("BreakingSoulstoneConfirmDialogPrefab", "BreakingSoulstoneConfirmDialog");
        dialog.SetCallerButton(button);
    }

    protected override void DestroyAllMenuObjects()
    {
        // The group has no parent in the menu, so it must be destroyed explicitly alongside the
        // base menu objects.
        if (SpawnGroupObject != null)
        {
            GameObject.Destroy(SpawnGroupObject);
        }

        base.DestroyAllMenuObjects();
    }

    public override void SetActiveMenu(bool activeMenu)
    {
        if (activeMenu == false)
        {
            // The group has no parent in the menu, so it is passed to BackupActiveObject before
            // the base class deactivates the menu.
            BackupActiveObject(SpawnGroupObject);
        }

        base.SetActiveMenu(activeMenu);
    }

    public void OnDialogButton(DialogBase dialog, GuiButton guiButton, bool buttonDown)
    {
        if (buttonDown == true)
        {
            return;
        }

        // Only OK runs the dialog's action, chosen by dialog id; every other button-up just closes
        // the dialog, which happens on every button-up path.
        if (guiButton.ButtonId == "OkButton")
        {
            switch (dialog.DialogId)
            {
            case "WeaponRemodelingOptionsConfirmDialog":
                OnWeaponRemodelingOptionsConfirmDialog(dialog.GetCallerButton());
                break;
            case "RemodelingWeaponParamConfirmDialog":
                OnRemodelingWeaponParamConfirmDialog(dialog.GetCallerButton());
                break;
            case "BreakingSoulstoneConfirmDialog":
                OnBreakingSoulstoneConfirmDialog(dialog.GetCallerButton());
                break;
            }
        }

        // close dialog.
        dialog.CloseDilaog();
    }

    GameObject SpawnHiddenPrefab(string path, string name)
    {
        // Templates live under the menu's "Prefabs" child and are cloned without a parent; the
        // clone is renamed so it does not carry Unity's "(Clone)" suffix. A missing template gives
        // null.
        Transform hiddenPrefab = transform.Find("Prefabs/" + path);
        if (hiddenPrefab == null)
        {
            return null;
        }

        GameObject spawnObj = GameObject.Instantiate(hiddenPrefab.gameObject);
        spawnObj.name = name;

        return spawnObj;
    }

    DialogBase SpawnDialogFromHiddenPrefab(string path, string name)
    {
        GameObject spawnObj = SpawnHiddenPrefab(path, name);
        // Expects the template to exist and carry a DialogBase; this menu becomes the caller, and
        // OnDialogButton receives the dialog's button events.
        DialogBase dialog = spawnObj.GetComponent<DialogBase>();
        dialog.SetCaller(gameObject);
        dialog.SetDialogButtonDelegate(new DialogButtonDelegate(OnDialogButton));
        return dialog;
    }

    void OnWeaponRemodelingOptionsConfirmDialog(GuiButton callerButton)
    {
        JSONObject jsonObj = new JSONObject();
        jsonObj.AddField("user_id", GameInfo.GetMyUserId());
        jsonObj.AddField("weapon_id", RemodelingWeaponId);

        // send to weapons.
        HttpPacket postedPacket = HttpToGameServer.SendJsonPacketFromRoot("/weapons/remodeling_types", jsonObj, on_recv_weapon_remodeling_types, null, null);
        // lock game UI controls until finish network transaction.
        HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
        httpEventDialog.AddPostingObject(postedPacket.gameObject);
    }

    // http packet callback.
    void on_recv_weapon_remodeling_types(HttpPacket httpPacket)
    {
        // The reply must contain "weapons"; without it, or if the weapons cannot be read, local
        // data and UI stay unchanged.
        JSONObject jsonObj = new JSONObject(httpPacket.Www.text);
        JSONObject weaponsJson = jsonObj.GetField("weapons");
        if (weaponsJson == null)
        {
            // no data.
            return;
        }

        // receive weapons.
        List<DbWeapon> dbWeapons = GameLogIn.ReceiveDbWeapons(weaponsJson);
        if (dbWeapons == null)
        {
            return;
        }

        // set local memory.
        UserData userData = GameInfo.GetMyUserData();
        userData.DbWeaponList.UpdateWeapons(dbWeapons);

        // get updated item info.
        JSONObject payResultObj = jsonObj.GetField("pay_result");
        // Updated items come from pay_result.updated_items; when present, they replace the whole
        // local item list, which refreshes currency counts before the UI is rebuilt.
        JSONObject updatedItemObj = payResultObj.GetField("updated_items");
        JSONObject itemObj = JsonQueryParser.ArrayToSingleObject(updatedItemObj);
        if (itemObj != null)
        {
            userData.DbItemInfoList.DbItemInfos = GameLogIn.ReceiveItems(itemObj);
        }

        // refresh ui.
        RefreshUi();
    }

    void OnRemodelingWeaponParamConfirmDialog(GuiButton callerButton)
    {
        int remodelingValueIndex = 0;
        // The index set on the RemodelingWeaponParamButton during the line build is read back
        // here; if it does not parse, no request is sent.
        if (int.TryParse(callerButton.UserExtendId, out remodelingValueIndex) == false)
        {
            return;
        }

        JSONObject jsonObj = new JSONObject();
        jsonObj.AddField("user_id", GameInfo.GetMyUserId());
        jsonObj.AddField("weapon_id", RemodelingWeaponId);
        jsonObj.AddField("weapon_param_index", remodelingValueIndex);

        // send to weapons.
        HttpPacket postedPacket = HttpToGameServer.SendJsonPacketFromRoot("/weapons/remodeling_param", jsonObj, on_recv_weapons_remodeling_param, null, null);
        // lock game UI controls until finish network transaction.
        HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
        httpEventDialog.AddPostingObject(postedPacket.gameObject);
    }

    // http packet callback.
    void on_recv_weapons_remodeling_param(HttpPacket httpPacket)
    {
        // Handled exactly like the type remodeling reply: it updates the weapons, replaces the
        // items from pay_result, then rebuilds the UI.
        JSONObject jsonObj = new JSONObject(httpPacket.Www.text);
        JSONObject weaponsJson = jsonObj.GetField("weapons");
        if (weaponsJson == null)
        {
            // no data.
            return;
        }

        // receive weapons.
        List<DbWeapon> dbWeapons = GameLogIn.ReceiveDbWeapons(weaponsJson);
        if (dbWeapons == null)
        {
            return;
        }

        // set local memory.
        UserData userData = GameInfo.GetMyUserData();
        userData.DbWeaponList.UpdateWeapons(dbWeapons);

        // get updated item info.
        JSONObject payResultObj = jsonObj.GetField("pay_result");
        JSONObject updatedItemObj = payResultObj.GetField("updated_items");
        JSONObject itemObj = JsonQueryParser.ArrayToSingleObject(updatedItemObj);
        if (itemObj != null)
        {
            userData.DbItemInfoList.DbItemInfos = GameLogIn.ReceiveItems(itemObj);
        }

        // refresh ui.
        RefreshUi();
    }

    void OnBreakingSoulstoneConfirmDialog(GuiButton callerButton)
    {
        int socketIndex = 0;
        if (int.TryParse(callerButton.UserExtendId, out socketIndex) == false)
        {
            return;
        }

        // The socket index must fall inside the weapon's socket array; the soulstone id sent is
        // read from that socket.
        DbWeapon remodelingWeapon = GetRemodelingWeapon();
        if (remodelingWeapon.sockets.Length <= socketIndex)
        {
            return;
        }

        ulong soulstoneId = remodelingWeapon.sockets[socketIndex];

        JSONObject jsonObj = new JSONObject();
        jsonObj.AddField("user_id", GameInfo.GetMyUserId());
        jsonObj.AddField("weapon_id", RemodelingWeaponId);
        jsonObj.AddField("weapon_socket_index", socketIndex);
        jsonObj.AddField("soulstone_id", soulstoneId);

        // send to weapons.
        HttpPacket postedPacket = HttpToGameServer.SendJsonPacketFromRoot("/weapons/soulstone/break", jsonObj, on_recv_weapons_soulstone_break, null, socketIndex);
        // lock game UI controls until finish network transaction.
        HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
        httpEventDialog.AddPostingObject(postedPacket.gameObject);
    }

    // http packet callback.
    void on_recv_weapons_soulstone_break(HttpPacket httpPacket)
    {
        // The server confirms a break only with the exact body "ok"; any other reply leaves local
        // data untouched.
        if (httpPacket.Www.text != "ok")
        {
            // fail.
            return;
        }

        int socketIndex = (int)httpPacket.ParamObject;

        DbWeapon remodelingWeapon = GetRemodelingWeapon();
        // The bounds are checked again against the current local weapon before that socket is
        // touched.
        if (remodelingWeapon.sockets.Length <= socketIndex)
        {
            return;
        }

        ulong soulstoneId = remodelingWeapon.sockets[socketIndex];

        UserData userData = GameInfo.GetMyUserData();
        // The broken soulstone is removed from the local list if present, and the socket is set to
        // 0 so it redraws as empty.
        int index = userData.DbSoulstoneList.DbSoulstones.FindIndex(x => x.soulstone_id == soulstoneId);
        if (index != -1)
        {
            userData.DbSoulstoneList.DbSoulstones.RemoveAt(index);
        }
        remodelingWeapon.sockets[socketIndex] = 0;

        // refresh ui.
        RefreshUi();
    }

    void OnCombineSoulstoneButton(GuiButton button)
    {
        if (WeaponSocketCombineMenuPrefab == null)
        {
            return;
        }

        // The combine menu opens as a dialog over this menu and then receives the equipment menu,
        // the weapon id and the socket index parsed from the button.
        WeaponSocketCombineMenu nextMenu = (WeaponSocketCombineMenu)MainMenu.GoMainMenuBaseDirectAsDialog(WeaponSocketCombineMenuPrefab, this);
        if (nextMenu == null)
        {
            return;
        }

        int socketIndex = 0;
        if (int.TryParse(button.UserExtendId, out socketIndex) == false)
        {
            return;
        }

        nextMenu.SetSocketCombineData(EquipmentMenuInstance, RemodelingWeaponId, socketIndex);
    }

    /// <summary>
    /// Runs when control comes back to this menu, for example after socket combining, so wealth and
    /// weapon lines reflect any changes made there.
    /// </summary>
    protected override void OnBackwardRefreshMenu()
    {
        // refresh ui.
        RefreshCharacterWealthInfo();
        RefreshUi();
    }
}
