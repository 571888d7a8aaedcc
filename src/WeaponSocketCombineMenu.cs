/*
 * Lets the player pick one soulstone that is not already socketed and combine it into a chosen
 * weapon socket. SetSocketCombineData records the target weapon and socket index. SpawnSoulstones
 * filters the user's soulstones, builds a grid inside a touch scroller and labels each entry with
 * its id. Selecting an entry switches it on alone and enables the combine button. The confirmation
 * dialog then sends the combine request, and an "ok" reply writes the id into the local weapon's
 * socket before leaving the menu.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponSocketCombineMenu : MainMenuBase
{
	// body menu
	TouchScroller TouchScroller_Soulstone = null;	
	/// <summary>
	/// The spawned grid root, rebuilt each time the option-type filter changes. Its "Slots" child
	/// holds one object per soulstone.
	/// </summary>
	GameObject SoulstoneGroupObject = null;

	public Vector3 SoulstoneInterval = Vector3.zero;
	/// <summary>
	/// Number of soulstones per grid row. Both the layout and the scroll height divide by it, so it
	/// must not be zero.
	/// </summary>
	public int HorizontalSoulstoneCount = 3;

	// Menus..

	EquipmentMenu EquipmentMenuInstance = null;

	/// <summary>
	/// Set by SetSocketCombineData before the player combines. They name the target of the request
	/// and of the local socket update.
	/// </summary>
	ulong WeaponId;
	int WeaponSocketIndex;

	// MonoBehaviour methods..
	public override void Start()
	{
		base.Start();

		GameInfo.RefreshLocalUserDataOnEnter();

		GuiRegionManager.ActiveRegion("Menu2Button", true);
		TouchScroller_Soulstone = gameObject.GetComponent<TouchScroller>();
		// Start expects a TouchScroller on this same object. The region activated here is switched
		// off again in DestroyAllMenuObjects.
		GuiRegionManager.ActiveRegion(TouchScroller_Soulstone.PanelRegion, true);
		
		SpawnSoulstones("all");

		BackArrowButton = TransformUtil.GetComponent<GuiButton>(transform, "BackArrowButton");
		SpawnSubMenuTopBar();
	}

	void Update()
	{
		CheckUiInput();
	}

	void LateUpdate()
	{
		LevelManager.SortAllRenderers();
	}

	bool CheckUiInput()
	{
		// Buttons in the Menu2Button region take priority. The scroller only gets input in a frame
		// where no such button handled it.
		if (GuiManager.CheckGuiInput("Menu2Button", OnButton) == true)
		{
			return true;
		}

		if (TouchScroller_Soulstone != null)
		{
			TouchScroller_Soulstone.CheckUiInput();
		}

		return false;
	}

	public void OnButton(GuiButton guiButton, bool buttonDown, System.Object paramObject)
	{
		if (buttonDown == false)
		{
			OnButtonUp(guiButton);
		}
	}

	// Button methods..

	public void OnButtonUp(GuiButton button)
	{
		if (button.ButtonId == "CombineButton")
		{
			OnCombineButton(button);
		}
		else if (button.ButtonId == "SoulstoneButton")
		{
			OnSoulstoneButton(button);
		}
		else if (button.ButtonId == "OptionTypeButton")
		{
			OptionTypeButton(button);
		}
		else
		{
			base.OnButtonUp(button);
		}
	}
	
	protected override void DestroyAllMenuObjects()
	{
		if (SoulstoneGroupObject != null)
		{
			Object.Destroy(SoulstoneGroupObject);
		}

		GuiRegionManager.ActiveRegion("Menu2Button", false);
		GuiRegionManager.ActiveRegion(TouchScroller_Soulstone.PanelRegion, false);

		base.DestroyAllMenuObjects();
	}

	// Methods..
	public override void SetActiveMenu(bool activeMenu)
	{
		if (activeMenu == false)
		{
			// Only on deactivation is the "Menu2Button" region passed to BackupRegion, before the
			// base class handles the change.
			BackupRegion("Menu2Button");
		}

		base.SetActiveMenu(activeMenu);
	}

	void SpawnSoulstones(string soulstoneClassType)
	{
		if (SoulstoneGroupObject != null)
		{
			Object.Destroy(SoulstoneGroupObject);
		}

		UserData myUserData = GameInfo.GetMyUserData();
		if (myUserData.DbSoulstoneList.DbSoulstones.Count <= 0)
		{
			return;
		}

		// The list is copied so that sorting and removing socketed stones leave the user's data
		// untouched.
		List<DbSoulstone> copySoulstones = new List<DbSoulstone>(myUserData.DbSoulstoneList.DbSoulstones);

		DbObjectSortingUtil.SortSoulstones(copySoulstones, false);

		// remove equipped soulstones..
		foreach (DbWeapon weapon in myUserData.DbWeaponList.DbWeapons)
		{
			for (int i = 0; i < weapon.sockets.Length; i++ )
			{
				if (weapon.sockets[i] == 0UL)
				{
					continue;
				}

				// Each nonzero socket removes one matching entry. A socket id with no match in the
				// list is skipped.
				int findIndex = copySoulstones.FindIndex(delegate(DbSoulstone x) { return x.soulstone_id == weapon.sockets[i]; });
				if (findIndex == -1)
				{
					continue;
				}

				copySoulstones.RemoveAt(findIndex);
			}
		}

		// spawn group..
		SoulstoneGroupObject = SpawnHiddenPrefab("SoulstoneGroupPrefab", "SoulstoneGroup");

		if (SoulstoneGroupObject == null)
		{
			return;
		}

		// The group is placed at the scroller's top-left and registered as its scrolling content,
		// so its buttons report through OnTouchScrollerButton.
		SoulstoneGroupObject.transform.position = TouchScroller_Soulstone.GetLeftTopPosition();
		TouchScroller_Soulstone.SetScrollingTouchButton(SoulstoneGroupObject);
		TouchScroller_Soulstone.SetTouchScrollerButtonDelegate(OnTouchScrollerButton);

		Transform soulstoneSlots = SoulstoneGroupObject.transform.Find("Slots");

		int slotCount = 0;
		for (int i = 0; i < copySoulstones.Count; i++)
		{
			DbSoulstone soulstone = copySoulstones[i];

			// An entry with no params ends the whole layout here, leaving later entries unspawned
			// and the scroll size unchanged.
			if (soulstone.SoulstoneParams.Count <= 0)
			{
				return;
			}

			// Condition : show type..
			if (soulstoneClassType != "all")
			{
				// The filter compares the name of the first param's option type with the string
				// taken from the tab button's UserExtendId.
				WeaponInfo.WeaponState weaponSoulstoneParam = soulstone.SoulstoneParams[0];
				WEAPON_STATE_TYPE stateType = weaponSoulstoneParam.Type;
				if (WeaponStateType.ToOptionType(stateType).ToString() != soulstoneClassType)
				{
					continue;
				}
			}

			// spawn..
			GameObject soulstoneObject = SpawnSoulstone(soulstone);
			if (soulstoneObject == null)
			{
				continue;
			}

			// slotCount counts only spawned entries, so filtered stones leave no gaps. With 3 per
			// row, the fifth stone (slotCount 4) gets pivotLine 1 and pivotColumn 1, so it sits at
			// (SoulstoneInterval.x, SoulstoneInterval.y).
			int pivotLine = slotCount % HorizontalSoulstoneCount;
			int pivotColumn = slotCount / HorizontalSoulstoneCount;

			Vector3 soulstonePosition = new Vector3(pivotLine * SoulstoneInterval.x,
													pivotColumn * SoulstoneInterval.y,
													0.0f);
			
			LeftTopUi leftTopUi = soulstoneObject.GetComponent<LeftTopUi>();
			leftTopUi.SetPivotPositionAt(soulstonePosition);

			LocalTransformData.AttachKeepingLocal(leftTopUi.transform, soulstoneSlots);
			++slotCount;
		}

		if (TouchScroller_Soulstone != null)
		{
			int soulstoneCount = slotCount;
			// This is the row count rounded up. For example, 7 stones with 3 per row give 7 / 3 =
			// 2 plus one for the remainder, so the scroll size is |3 * SoulstoneInterval.y|.
			int soulstoneColumn = soulstoneCount / HorizontalSoulstoneCount;

			if (0 < soulstoneCount % HorizontalSoulstoneCount)
			{
				++soulstoneColumn;
			}
			TouchScroller_Soulstone.SetScrollingSize(Mathf.Abs(soulstoneColumn * SoulstoneInterval.y));
		}
	}

	GameObject SpawnSoulstone(DbSoulstone soulstone)
	{
		if (soulstone.SoulstoneParams.Count <= 0)
		{
			return null;
		}

		GameObject soulstoneObject = SpawnHiddenPrefab("SoulstonePrefabs", "Soulstone");

		if (soulstoneObject == null)
		{
			return null;
		}

		// Only the first param drives the label, the colour and the filter.
		WeaponInfo.WeaponState weaponSoulstoneParam = soulstone.SoulstoneParams[0];
		WEAPON_STATE_TYPE stateType = weaponSoulstoneParam.Type;
		string numberType = WeaponStateType.ToNumberType(stateType);
		WEAPON_OPTION_TYPE optionType = WeaponStateType.ToOptionType(stateType);
		// Both lookups are keyed by enum names. The colour string is a hex code that
		// AddColorToRichText wraps around the state text.
		string stateTypeText = MultiLangDictionary.FindText("weapon_state_" + stateType.ToString());
		string stateOptionColorString = StringDictionary.FindText("weapon_state_option_color_" + optionType.ToString());

		stateTypeText = AddColorToRichText(stateOptionColorString, stateTypeText);
		string valueStateText = WeaponStateType.ToWeaponValueString(stateType, weaponSoulstoneParam.Value);

		TextMeshSetter.SetText(soulstoneObject.transform, "SoulstoneInfo/TypeText", "+" + stateTypeText);
		TextMeshSetter.SetText(soulstoneObject.transform, "SoulstoneInfo/ValueText", "+" + valueStateText);

		// The soulstone id is stored as the button's extended id. OnCombineSoulstone parses it
		// back to know which stone was chosen.
		GuiButtonSetter.SetButtonUserExtendedId(TransformUtil.GetGameObject(soulstoneObject.transform, "SoulstoneButton"), soulstone.soulstone_id.ToString());

		TextMeshSetter.SetText(soulstoneObject.transform, "SoulstoneInfo/SoulstoneFrame/Star/NumberText", soulstone.star_level.ToString());

		GameObject soulstoneIconObject = EquipmentMenu.SpawnSoulstoneIcon(soulstone);
		if (soulstoneIconObject != null)
		{
			Transform soulstoneIconSlot = TransformUtil.GetTransform(soulstoneObject.transform, "SoulstoneInfo/SoulstoneFrame/SoulstoneIconSlot");
			LocalTransformData.AttachKeepingLocal(soulstoneIconObject.transform, soulstoneIconSlot);
			// The icon's descendants are moved to the "Dialog" sorting layer.
			LayerUtil.SetDescendantSortingLayer(soulstoneIconObject.transform, "Dialog");
		}

		return soulstoneObject;
	}

	void OnTouchScrollerButton(TouchScroller touchScroller, GuiButton button, bool buttonDown, System.Object paramObject)
	{
		// Only releases pass through, and OnButton forwards them to OnButtonUp.
		if (buttonDown != false)
		{
			return;
		}

		OnButton(button, buttonDown, paramObject);
	}

	public void OnDialogButton(DialogBase dialog, GuiButton guiButton, bool buttonDown)
	{
		if (buttonDown == true)
		{
			return;
		}


		// A release on any dialog button closes the dialog. Only OK on the combine confirmation
		// sends the request first.
		if (dialog.DialogId == "Dialog_ConfirmCombineSoulstone")
		{
			if (guiButton.ButtonId == "OkButton")
			{
				OnCombineSoulstone();
			}

			dialog.CloseDilaog();
		}
		else
		{
			dialog.CloseDilaog();
		}
	}

	GameObject SpawnHiddenPrefab(string path, string name)
	{
		// Templates are child objects under this menu's "Prefabs/" path and are cloned here. A
		// missing path returns null, and callers check for that.
		Transform prefabInfoTransform = transform.Find("Prefabs/" + path);
		if (prefabInfoTransform == null)
		{
			return null;
		}
		GameObject spawnedObject = (GameObject)Object.Instantiate(prefabInfoTransform.gameObject);
		spawnedObject.name = name;

		return spawnedObject;
	}

	DialogBase SpawnDialogFromHiddenPrefab(string path, string name)
	{
		GameObject dialogObject = SpawnHiddenPrefab(path, name);
		// The MessageDialog is given this object as caller, and its buttons are routed to
		// OnDialogButton.
		DialogBase dialog = dialogObject.GetComponent<MessageDialog>();
		dialog.SetCaller(gameObject);
		dialog.SetDialogButtonDelegate(OnDialogButton);

		return dialog;
	}

	public void SetSocketCombineData(EquipmentMenu equipmentMenuInstance, ulong weaponId, int weaponSocketIndex)
	{
		EquipmentMenuInstance = equipmentMenuInstance;
		WeaponId = weaponId;
		WeaponSocketIndex = weaponSocketIndex;
	}

	void OnCombineButton(GuiButton button)
	{
		DialogBase dialog = SpawnDialogFromHiddenPrefab("Dialog_ConfirmCombineSoulstonePrefab", "Dialog_ConfirmCombineSoulstone");
	}

	void OnCombineSoulstone()
	{
		if (SoulstoneGroupObject == null)
		{
			return;
		}
		Transform soulstoneSlots = SoulstoneGroupObject.transform.Find("Slots");

		ulong combineSoulstoneId = 0;
		// The first switched-on slot wins. OnSoulstoneButton keeps at most one switched on.
		foreach (Transform soulstoneSlot in soulstoneSlots)
		{
			GuiButton soulstoneButton = TransformUtil.GetComponent<GuiButton>(soulstoneSlot, "SoulstoneButton");

			if (soulstoneButton.ButtonIsSwitched == true)
			{
				ulong.TryParse(soulstoneButton.UserExtendId, out combineSoulstoneId);
				break;
			}
		}

		// Zero means no slot was selected or its id failed to parse, since TryParse writes 0 on
		// failure. In that case no request is sent.
		if (combineSoulstoneId == 0)
		{
			return;
		}

		JSONObject Jo = new JSONObject();

		Jo.AddField("user_id", GameInfo.GetMyUserId());
		Jo.AddField("weapon_id", WeaponId);
		Jo.AddField("weapon_socket_index", WeaponSocketIndex);
		Jo.AddField("soulstone_id", combineSoulstoneId);

		// The chosen id travels as the packet's ParamObject and is unboxed in
		// on_recv_weapons_soulstone_combine. The packet object is also handed to an
		// HttpEventDialog.
		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/weapons/soulstone/combine", Jo, on_recv_weapons_soulstone_combine, null, combineSoulstoneId);
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(httpPacket.gameObject);
	}

	void on_recv_weapons_soulstone_combine(HttpPacket httpPacket)
	{
		// Any reply other than the exact text "ok" leaves local data unchanged and keeps the menu
		// open.
		if (httpPacket.Www.text != "ok")
		{
			return;
		}

		UserData myUserData = GameInfo.GetMyUserData();
		ulong combindSoulstoneId = (ulong)httpPacket.ParamObject;
		DbWeapon combinedWeapon = myUserData.DbWeaponList.FindWeapon(WeaponId);

		// The index is bounds-checked against the weapon's socket array before the local copy is
		// updated.
		if (WeaponSocketIndex < combinedWeapon.sockets.Length)
		{
			combinedWeapon.sockets[WeaponSocketIndex] = combindSoulstoneId;
		}

		ExitMainBaseMenu();
	}

	void OnSoulstoneButton(GuiButton button)
	{
		if (button.transform.parent == null)
		{
			return;
		}
		if (SoulstoneGroupObject == null)
		{
			return;
		}

		// The clicked button's state is inverted, and every other slot is switched off. Tapping
		// the selected stone again clears all slots and disables CombineButton.
		bool SoulstoneSwitchedSate = !button.ButtonIsSwitched;
		Transform soulstoneSlots = SoulstoneGroupObject.transform.Find("Slots");
		foreach (Transform soulstoneSlot in soulstoneSlots)
		{
			bool switchedSate = false;
			if (button.transform.parent == soulstoneSlot)
			{
				if (SoulstoneSwitchedSate)
				{
					switchedSate = true;
				}
			}

			GuiButtonSetter.SetSwitchedState(soulstoneSlot, "SoulstoneButton", switchedSate);
		}

		GuiButtonSetter.SetButtonEnable(transform, "CombineButton", SoulstoneSwitchedSate);
	}

	void OptionTypeButton(GuiButton button)
	{
		string optionTypeString = button.UserExtendId;
		SpawnSoulstones(optionTypeString);
		// Switches on this tab's button under Body/TabRightMenu.
		GuiButtonSetter.SetSwitchedStateOneChildren(transform, "Body/TabRightMenu/" + button.name, true);
	}

	public static string AddColorToRichText(string colorCode, string text)
	{
		return "<color=#" + colorCode + ">" + text + "</color>";
	}

	public static string AddColorToRichText(Color color, string text)
	{
		Color32 color32 = color;
		// Converting to Color32 gives 0–255 channels written as lowercase hex in RRGGBBAA order.
		// For example, opaque red becomes "ff0000ff".
		string colorCode = color32.r.ToString("x2") + color32.g.ToString("x2") + color32.b.ToString("x2") + color32.a.ToString("x2");
		return AddColorToRichText(colorCode, text);
	}
}
