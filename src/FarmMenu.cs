/*
 * Farm screen built on MainMenuBase. Start refreshes user data, wealth info and the top bar, then
 * lays out field slots from TestFieldList. Update feeds input to the touch scroller, if any, and
 * to the "MenuButton" GUI handler. Button releases route through OnButtonUp, where SeedMenuButton
 * opens the seed selection panel filled with SeedCard copies. Each spawned object is a clone of a
 * child under "Prefabs".
 */
using System.Collections.Generic;
using UnityEngine;

public class FarmMenu : MainMenuBase
{
	[System.Serializable]
	public class FieldData
	{
		public FarmSchema.SEED_NAME SeedName;
		public int PlantStep;
		public bool Locked;
	}

	public const int MaxProductButtons = 18;
	/// <summary>
	/// Number of field slots built by InitFields, whatever the length of TestFieldList.
	/// </summary>
	public int MaxFieldsCount = 10;

	//--------------------------------
	private const int FieldBaseStep = 0;
	private const int FieldFullStep = 5;

	public List<FieldData> TestFieldList = new List<FieldData>();

	private TouchScroller TouchScrollerComponent;
	private GameObject SeedGroupObject;

	public override void Start()
	{
		base.Start();

		GameInfo.RefreshLocalUserDataOnEnter();
		RefreshCharacterWealthInfo();
		SpawnSubMenuTopBar();

		InitFields();
	}

	private void LateUpdate()
	{
		// Renderers are sorted in LateUpdate, after every Update this frame has moved or spawned
		// objects.
		LevelManager.SortAllRenderers();
	}

	private void Update()
	{
		if(TouchScrollerComponent != null)
		{
			TouchScrollerComponent.CheckUiInput();
		}
		
		CheckMenuUiInput();
	}

	//---------------------------------

	private bool CheckMenuUiInput()
	{
		return GuiManager.CheckGuiInput("MenuButton", OnButton);
	}

	public void OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
	{
		
		// Only the release of a button acts; presses are ignored.
		if(buttonDown == false)
		{
			OnButtonUp(guiButton);
		}
	}

	public void OnButtonUp(GuiButton button)
	{
		CDebug.Log("on button up " + button.ButtonId);
		string[] tokens = button.ButtonId.Split('.');

		if(button.ButtonId == "SeedMenuButton")
		{
			OnSeedMenuButton(button);
		}
		
		// The base handler still receives every button, SeedMenuButton included.
		base.OnButtonUp(button);
	}
	//------------------------------------

	protected override void DestroyAllMenuObjects()
	{
		if(TouchScrollerComponent != null)
		{
			// The scroller's region is deactivated before the base class destroys the menu
			// objects.
			GuiRegionManager.ActiveRegion(TouchScrollerComponent.PanelRegion, false);
		}

		if(SeedGroupObject != null)
		{
			GameObject.Destroy(SeedGroupObject);
			SeedGroupObject = null;
		}
		
		base.DestroyAllMenuObjects();
	}
	//------------------------------------

	private void OnTouchScrollerButton(TouchScroller touchScroller, GuiButton button, bool buttonDown, object paramObject)
	{
		if(buttonDown)
		{
			return;
		}
		OnButtonUp(button);
	}
	
	//--------------------------------------
	
	public void OnDialogButton(DialogBase dialog, GuiButton guiButton, bool buttonDown)
	{
		if(buttonDown)
		{
			return;
		}
		dialog.CloseDilaog();
	}
	
	//-------------------------------------

	public override void SetActiveMenu(bool activeMenu)
	{
		// To make invisible
		if(activeMenu == false)
		{
			// The seed group and scroller region are backed up before the base class hides the
			// menu.
			BackupActiveObject(SeedGroupObject);
			
			if(TouchScrollerComponent != null)
			{
				BackupRegion(TouchScrollerComponent.PanelRegion);
			}
		}
		base.SetActiveMenu(activeMenu);
	}

	//-------------------------------------

	public void InitFields()
	{
		Transform fields_origin_trans = transform.Find("Fields");
		if(fields_origin_trans == null)
		{
			return;
		}

		// With MaxFieldsCount 10 and three entries in TestFieldList, fields 0 to 2 use those
		// entries and fields 3 to 9 are spawned empty.
		for(int i=0; i<MaxFieldsCount; i++)
		{
			FieldData field_data;
			if(i < TestFieldList.Count)
			{
				field_data = TestFieldList[i];
				SpawnField(i, field_data, fields_origin_trans);
			}
			else
			{
				SpawnField(i, null, fields_origin_trans);
			}
		}
	}

	private void SpawnField(int fieldIndex, FieldData fieldData, Transform fieldsTransform)
	{
		// An entry whose seed is None is laid out the same as an empty field.
		if(fieldData != null && fieldData.SeedName == FarmSchema.SEED_NAME.None)
		{
			fieldData = null;
		}

		GameObject new_field_obj = SpawnPrefab("Field");
		if(new_field_obj == null)
		{
			// A missing "Field" prefab skips this slot without stopping the loop.
			return;
		}
		// Renaming drops the "(Clone)" suffix that Instantiate adds to the name.
		new_field_obj.name = "Field";

		// The anchor name is built from the index, for example "Field3" for index 3.
		LocalTransformData.AttachKeepingLocal(new_field_obj.transform, fieldsTransform, "Field" + fieldIndex);

		if(fieldData == null)
		{
			//EMPTY
			GuiButtonSetter.SetSwitchedState(new_field_obj.transform, "FieldButton", true);
		}
		else
		{
			// ロック確認
			GuiButtonSetter.SetSwitchedState(new_field_obj.transform, "FieldButton", fieldData.Locked);

			// プランツの球を取る
			FarmSchema farm_schema = ManualFactory.GetFactory().FindPrefabComponent<FarmSchema>("FarmSchema");
			// A null icon, with neither a seed-specific nor a common prefab found, leaves the
			// field without a plant.
			GameObject plant_icon_prefab = farm_schema.FindPlantIconPrefab(fieldData.SeedName, fieldData.PlantStep);
			if(plant_icon_prefab != null)
			{
				GameObject new_plant_obj = GameObject.Instantiate(plant_icon_prefab) as GameObject;
				LocalTransformData.AttachKeepingLocal(new_plant_obj.transform, new_field_obj.transform, "PlantSlot");
			}
		}
	}
	
	private GameObject SpawnPrefab(string prefabName)
	{
		// Returns null when the prefab child is missing, and callers then skip or stop.
		Transform seed_card_trans = transform.Find("Prefabs/" + prefabName);
		if(seed_card_trans == null)
		{
			return null;
		}
		
		GameObject result_obj = GameObject.Instantiate(seed_card_trans.gameObject) as GameObject;

		return result_obj;
	}

	//-------------------------------------

	public MultiLanguage.ProperLangText FindSeedTypeText(FarmSchema.SEED_TYPE seedType)
	{
		return MultiLanguage.KeyToText(gameObject, seedType.ToString());
	}

	//------------------------------------
	
	private void OnSeedMenuButton(GuiButton button)
	{
		GameObjectActiveSetter.SetActive(transform, "SeedSelectionMenu", true);

		// シードパネルに挟み込む
		// スクロールパネルを探す
		TouchScrollingGrid seed_panel = TransformUtil.GetComponent<TouchScrollingGrid>(transform, "SeedSelectionMenu/SeedPanelOrigin/SeedPanel");
		if(seed_panel == null)
		{
			return;
		}
		// Clearing first keeps repeated presses from piling up cards.
		seed_panel.ClearItems();

		// Three cards are always requested. If the prefab is missing, the loop stops and the cards
		// already added stay.
		for(int i=0; i<3; i++)
		{
			GameObject seed_card_obj = SpawnPrefab("SeedCard");
			if(seed_card_obj == null)
			{
				return;
			}

			seed_panel.AddItem(seed_card_obj.transform);
		}

	}

}
