/*
 * Runs a three-tab equipment screen for weapons, soulstones and creatures. Each list is cloned
 * from hidden template objects under TabMenuBodies/<tab>/Prefabs, and button releases are routed
 * by ButtonId through OnButtonUp. Server requests go out through HttpToGameServer; their replies
 * edit the UserData returned by GetUserData and then call RefreshUi, which rebuilds only the
 * focused tab. The handlers share FocusingTabName, the two selection-mode strings,
 * CurrentCharacterInfo, the four ComposingSoulstoneSlots and the three group objects.
 * SetDisplayUserData, SetSelectingCreatureIsEnabled and SetInitialCharacterId are read in Start,
 * so they must be called before it runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;



public class EquipmentMenu : MainMenuBase
{

	/// <summary>
	/// Menu opened as a child menu when a weapon's remodeling button is released; while it is
	/// unassigned, that button does nothing.
	/// </summary>
	public GameObject WeaponRemodelingMenuPrefab;
	public GameObject MainCharacterIconsPrefabs;


	public GameObject Dialog_CannotRemoveFriendInTimePrefab;
	public GameObject Dialog_AlertUserFriendsAreFullPrefab;
	public GameObject Dialog_AlertFriendFriendsAreFullPrefab;
	
	
	/// <summary>
	/// Roots of the three spawned lists. Each is destroyed and replaced whenever its list is
	/// rebuilt, and the new instance is handed to the matching scroller in
	/// RefreshTouchScrollerComponent.
	/// </summary>
	private GameObject CharacterGroupObject;
	private GameObject WeaponGroupObject;
	private GameObject SoulstoneGroupObject;
	
	/// <summary>
	/// Found by path in InitTouchScrollers. Start skips that call in creature-selection mode, so
	/// these stay null there, which is why input and region code checks them before use.
	/// </summary>
	private TouchScroller TouchScroller_Character;
	private TouchScroller TouchScroller_Weapon;
	private TouchScroller TouchScroller_Soulstone;

	
	/// <summary>
	/// When true, Start opens directly on the creature tab, and creature lines show check icons and
	/// the equip button. Set through SetSelectingCreatureIsEnabled.
	/// </summary>
	private bool SelectingCreatureIsEnabled = false;

	private enum WEAPON_VIEW_MODE
	{
		NORMAL,
		SELECTION,
	}

	private WEAPON_VIEW_MODE WeaponViewMode = WEAPON_VIEW_MODE.NORMAL;


	/// <summary>
	/// Character whose weapon is being managed. Equip and detach require it, and SetWeaponInfo
	/// compares it with a weapon's holder to choose between the equip and detach buttons. It is set
	/// to null whenever a class filter button is pressed.
	/// </summary>
	private DbCharacterInfo CurrentCharacterInfo = null;

	/// <summary>
	/// Character to focus on entry. The value 0 means none, and Start then opens the weapon tab
	/// with the "all" class.
	/// </summary>
	private ulong InitialCharacterId = 0;


	/// <summary>
	/// Vertical step between character lines: line k is placed at y = CharacterLineInterval * k,
	/// and the character scroll size is the line count times this value.
	/// </summary>
	public float CharacterLineInterval;

	/// <summary>
	/// Number of columns in the soulstone grid. Item k goes to column k % HorizontalSoulstoneCount
	/// and row k / HorizontalSoulstoneCount, so a value of zero would divide by zero.
	/// </summary>
	public int HorizontalSoulstoneCount = 3;

	/// <summary>
	/// Localization keys indexed by the integer value of WEAPON_OPTION_TYPE in
	/// GetWeaponParamTypeProperText, so the order of entries has to follow that enum.
	/// </summary>
	public List<String>	WeponOptionTypes = new List<String>();

	/// <summary>
	/// Localization key used as the label of every socket option row.
	/// </summary>
	public String SocketTypeText = String.Empty;


	/// <summary>
	/// Only the y components of the two weapon intervals are used: WeaponIntervalExpanded.y for an
	/// expanded line and WeaponInterval.y for any other line. SoulstoneInterval uses x for grid
	/// columns and y for grid rows.
	/// </summary>
	public Vector3		WeaponInterval;
	public Vector3		WeaponIntervalExpanded;
	public Vector3		SoulstoneInterval;

	/// <summary>
	/// Added to the spawn position after each creature line, so creature n sits at n *
	/// CreatureInterval.
	/// </summary>
	public Vector3		CreatureInterval;

	/// <summary>
	/// Four composition slots holding soulstone ids, where 0 means empty. OnSoulstoneButton fills
	/// the first empty slot, and InitComposingSoulstoneSlots resets all four to 0.
	/// </summary>
	public List<ulong> ComposingSoulstoneSlots = new List<ulong>();
	/// <summary>
	/// Prefab names searched by FindCreatures; names whose prefab does not default to the creature
	/// role are dropped.
	/// </summary>
	public List<String> CreatureList = new List<String>();

	/// <summary>
	/// Id returned by the last composition. SpawnSoulstone shows the new-mark icon on the matching
	/// grid item. It stays 0 until a composition succeeds.
	/// </summary>
	public ulong		LastComposedSoulstoneId = 0;

	/// <summary>
	/// When set, GetUserData returns this object instead of the local player's data, so every
	/// lookup and every local edit below targets it.
	/// </summary>
	private UserData	DisplayUserData = null;


	/// <summary>
	/// Name of the visible tab body. SetFocusingTabButton returns early when the same name is
	/// requested again. RefreshUi, CheckUiInput and RefreshTouchScrollerComponent all switch on
	/// this name.
	/// </summary>
	private String	FocusingTabName = String.Empty;
	/// <summary>
	/// Class filter last applied on the weapon tab. RefreshWeaponTab does nothing while it is
	/// empty.
	/// </summary>
	private String	FocusingCharacterClassTabName = String.Empty;


	/// <summary>
	/// Either "MODE_NORMAL" or "MODE_DECOMPOSE_WEAPON", matching child names under the weapon tab's
	/// BottomModes. Decompose mode shows a selection toggle on each weapon line and keeps the
	/// character scroll region off.
	/// </summary>
	private String	WeaponSelectionMode = "MODE_NORMAL";
	/// <summary>
	/// Either "MODE_NORMAL" or "MODE_SELL_SOULSTONE". In normal mode, a grid press fills or clears
	/// a composition slot; in sell mode, it only toggles the stone for the sell total.
	/// </summary>
	private String	SoulstoneSelectionMode = "MODE_NORMAL";


	/// <summary>
	/// Battle id sent with the creature equip request. While it is empty, OnEquipCreatureButton
	/// sends nothing.
	/// </summary>
	private String	SelectingCreatureBattleId = String.Empty;


	
	public override void Start()
	{
		base.Start();

		// Runs before anything reads user data, so the lists below are built from refreshed data.
		GameInfo.RefreshLocalUserDataOnEnter();

		SpawnSubMenuTopBar();
		

		// Creature-selection entry skips the composition slots and scroller setup entirely and
		// shows only the creature tab.
		if (SelectingCreatureIsEnabled) {
			SetFocusingTabButton("CreatureTab", "all");
		}
		else {
			InitComposingSoulstoneSlots();
			
			InitTouchScrollers();
			
			// With an initial character, the weapon tab opens filtered to that character's class
			// and focused on that character, so its equipped weapon is spawned expanded and both
			// lists scroll to it.
			if (InitialCharacterId != 0) {
				UserData userData = GetUserData();
				DbCharacterInfo dbCharacterInfo = userData.FindCharacter(InitialCharacterId);
				SetFocusingTabButton("WeaponTab", dbCharacterInfo.PrefabCharacterInfo.ClassType.ToString(), dbCharacterInfo);
			}
			else {
				SetFocusingTabButton("WeaponTab", "all");
			}
		}
		

		// Shows "owned/max" counts for weapons and soulstones on the two plus buttons.
		RefreshSlotNumberText();

	}


	public void SetDisplayUserData(UserData userData)
	{
		DisplayUserData = userData;
	}


	/// <summary>
	/// Every read and every local update in this menu goes through here. When display data has been
	/// set, server replies therefore change that object and not the player's own data.
	/// </summary>
	private UserData GetUserData()
	{
		if (DisplayUserData != null) {
			return DisplayUserData;
		}

		return GameInfo.GetMyUserData();
	}


	private void InitComposingSoulstoneSlots()
	{
		// Clearing and re-adding keeps exactly four entries. RefreshComposingSoulsonesUi draws one
		// UI slot per entry (Soulstone0 to Soulstone3), and OnSoulstoneButton allows at most four
		// switched stones.
		ComposingSoulstoneSlots.Clear();
		
		for (int i = 0; i < 4; ++i) {
			ComposingSoulstoneSlots.Add(0);
		}
	}


	private void InitTouchScrollers()
	{
		// All three paths are required: a missing one makes Find return null, and the lines below
		// then throw.
		Transform touchScrollerTransform_Character = transform.Find("TabMenuBodies/WeaponTab/EquipmentMenuCharacterScroller");
		Transform touchScrollerTransform_Weapon = transform.Find("TabMenuBodies/WeaponTab/EquipmentMenuWeaponScroller");
		Transform touchScrollerTransform_Soulstone = transform.Find("TabMenuBodies/SoulstoneTab/EquipmentMenuSoulstoneScroller");
		
		TouchScroller_Character = touchScrollerTransform_Character.gameObject.GetComponent<TouchScroller>();
		TouchScroller_Weapon = touchScrollerTransform_Weapon.gameObject.GetComponent<TouchScroller>();
		TouchScroller_Soulstone = touchScrollerTransform_Soulstone.gameObject.GetComponent<TouchScroller>();
		
	}


	/// <summary>
	/// Overload without a focus character; the weapon tab then opens with no character chosen and
	/// no weapon expanded.
	/// </summary>
	private void SetFocusingTabButton(String tabName, String className)
	{
		SetFocusingTabButton(tabName, className, null);
	}


	/// <summary>
	/// Only a change of tab does work. The steps run in this order: switch scroll regions off,
	/// destroy all three lists, switch the matching tab button, show only the chosen tab body, then
	/// rebuild that tab. The rebuild calls switch back on only the regions of the lists they
	/// create.
	/// </summary>
	private void SetFocusingTabButton(String tabName, String className, DbCharacterInfo focusingCharacterData)
	{
		if (FocusingTabName == tabName) {
			return;
		}

		FocusingTabName = tabName;

		ResetAllScrollRegions();

		if (CharacterGroupObject != null) {
			Destroy(CharacterGroupObject);
			CharacterGroupObject = null;
		}

		if (WeaponGroupObject != null) {
			Destroy(WeaponGroupObject);
			WeaponGroupObject = null;
		}

		if (SoulstoneGroupObject != null) {
			Destroy(SoulstoneGroupObject);
			SoulstoneGroupObject = null;
		}

		// Tab buttons are matched by GameObject name against tabName, so the button objects must
		// be named "WeaponTab", "SoulstoneTab" and "CreatureTab".
		Transform tabButtons = TransformUtil.GetTransform(transform, "TabMenu/TabButtons");
		if (tabButtons != null) {
			foreach (Transform child in tabButtons) {
				GuiButton button = child.gameObject.GetComponent<GuiButton>();
				if (button == null) {
					continue;
				}

				button.SetSwitchedState(button.name == tabName);
			}
		}


		Transform tabMenuBodies = transform.Find("TabMenuBodies");

		// Hides every tab body, then shows only the requested one.
		GameObjectActiveSetter.SetActiveChildren(transform, "TabMenuBodies", false);
		GameObjectActiveSetter.SetActive(transform, "TabMenuBodies/" + tabName, true);

		switch (FocusingTabName)
		{
			case "WeaponTab":

				// Entering the weapon tab always returns to normal mode. forceRefresh is true so
				// that the lists are rebuilt even when the class filter is the same as before.
				WeaponSelectionMode = "MODE_NORMAL";
				GameObjectActiveSetter.SetActiveOneChildren(transform, "TabMenuBodies/WeaponTab/BottomMenu/BottomModes/MODE_NORMAL", true);

				SetFocusingCharacterClassButton(className, true, focusingCharacterData);
				break;

			case "SoulstoneTab":
				SoulstoneSelectionMode = "MODE_NORMAL";
				GameObjectActiveSetter.SetActiveOneChildren(transform, "TabMenuBodies/SoulstoneTab/BottomMenu/BottomModes/MODE_NORMAL", true);

				// Entering the soulstone tab empties the composition slots. The forced refresh
				// also resets the grid scroll position.
				InitComposingSoulstoneSlots();
				SetFocusingSoulstoneClassButton(className, true);
				break;

			case "CreatureTab":
				SetFocusingCreatureTab();
				break;
		}
	}


	/// <summary>
	/// Looks up each name in CreatureList through the character factory and keeps, in list order,
	/// only prefabs whose default role is the creature role.
	/// </summary>
	private List<CharacterInfo> FindCreatures()
	{
		List<CharacterInfo> creatures = new List<CharacterInfo>();

		CharacterFactory factory = CharacterFactory.GetFactory();

		foreach (var creatureName in CreatureList) {
			CharacterInfo creature = factory.FindPrefabComponent<CharacterInfo>(creatureName);
			if (creature.DefaultRoleType != ROLE_TYPE.ROLE_CREATURE) {
				continue;
			}

			creatures.Add(creature);
		}

		return creatures;
	}


	/// <summary>
	/// Clones CreatureTab/Prefabs/CreatureAvatarPrefabs/&lt;avatarName&gt;, or returns null when no
	/// template has that name.
	/// </summary>
	private GameObject SpawnCreatureAvatar(String avatarName)
	{
		return SpawnHiddenPrefab("CreatureTab", "CreatureAvatarPrefabs/" + avatarName, avatarName);
	}


	/// <summary>
	/// Builds the creature list. In selection mode, only the creature tab button is shown and it is
	/// moved to the first tab position. Any existing group is replaced, lines are stacked by
	/// CreatureInterval, and a line's button is enabled only when the user owns a character with
	/// that prefab name. The switched line and the explanation text come from the battle's current
	/// creature in selection mode, and otherwise from the first listed creature.
	/// </summary>
	private void SetFocusingCreatureTab()
	{
		Transform originTransform = TransformUtil.GetTransform(transform, "TabMenu/FirstTabPosition");

		if (originTransform != null && SelectingCreatureIsEnabled) {
			GameObjectActiveSetter.SetActiveOneChildren(transform, "TabMenu/TabButtons/CreatureTab", true);
			Transform tabButtons = TransformUtil.GetTransform(transform, "TabMenu/TabButtons/CreatureTab");
			tabButtons.position = originTransform.position;
		}


		GameObject existingGroup = TransformUtil.GetGameObject(transform, "TabMenuBodies/CreatureTab/CreatureGroupSlot/CreatureGroup");
		if (existingGroup != null) {
			// Destroy takes effect at the end of the frame, so the old group is unparented first;
			// otherwise it would still sit under CreatureGroupSlot next to the new group for the
			// rest of this frame.
			existingGroup.transform.parent = null;
			Destroy(existingGroup);
		}

	
		GameObject groupObject = SpawnHiddenPrefab("CreatureTab", "CreatureGroupPrefab", "CreatureGroup");
		if (groupObject == null) {
			return;
		}


		Transform groupSlot = TransformUtil.GetTransform(transform, "TabMenuBodies/CreatureTab/CreatureGroupSlot");
		if (groupSlot == null) {
			return;
		}

		groupObject.transform.position = Vector3.zero;
		LocalTransformData.AttachKeepingLocal(groupObject.transform, groupSlot);

		Transform slotsTransform = groupObject.transform.Find("Slots");
		if (slotsTransform == null) {
			return;
		}


		AvatarFactory factory = AvatarFactory.GetFactory();


		List<CharacterInfo> creatures = FindCreatures();
		Vector3	spawnPosition = Vector3.zero;
		
		UserData userData = GetUserData();


		int charIndex = 0;

		// In selection mode, this is preset to the battle's current creature, so the loop switches
		// the line whose CharacterInfo is that same object. Otherwise it stays null and the first
		// creature in the list becomes the switched one.
		CharacterInfo firstCharacter = null;
		if (SelectingCreatureIsEnabled) {
			DbCharacterInfo battleInCreature = userData.FindBattleInCreature(SelectingCreatureBattleId);
			if (battleInCreature != null) {
				firstCharacter = battleInCreature.PrefabCharacterInfo;
			}
		}


		foreach (var creature in creatures)
		{
			GameObject listLine = SpawnHiddenPrefab("CreatureTab", "CreaturePrefab", "Creature" + charIndex);
			if (listLine == null) {
				continue;
			}

			// Check icons on all three button visuals appear only when a creature is being picked
			// for a battle.
			GameObjectActiveSetter.SetActive(listLine.transform, "Normal/Back/icon_check", SelectingCreatureIsEnabled);
			GameObjectActiveSetter.SetActive(listLine.transform, "Dimmed/Back/icon_check", SelectingCreatureIsEnabled);
			GameObjectActiveSetter.SetActive(listLine.transform, "Pressed/Back/icon_check", SelectingCreatureIsEnabled);

			// Incremented only for lines that were spawned, so names run Creature0, Creature1 and
			// so on without gaps.
			charIndex++;



			LeftTopUi lineUi = listLine.GetComponent<LeftTopUi>();
			lineUi.SetPivotPositionAt(spawnPosition);

			LocalTransformData.AttachKeepingLocal(listLine.transform, slotsTransform);

			spawnPosition += CreatureInterval;


			TextMeshSetter.SetText(listLine.transform, "CreatureText", creature.FindCharacterBasicName());
			GameObject avatarObj = SpawnCreatureAvatar(creature.AvatarName);
			if (avatarObj == null) {
				continue;
			}

			Transform avatarSlotTransform = listLine.transform.Find("CreatureAvatarSlot");
			if (avatarSlotTransform == null) {
				continue;
			}


			LocalTransformData.AttachKeepingLocal(avatarObj.transform, avatarSlotTransform);
	


			GuiButton button = listLine.GetComponent<GuiButton>();
			// The creature prefab name is stored here; OnCreatureButton and OnEquipCreatureButton
			// read it back.
			button.UserExtendId = creature.name;

			DbCharacterInfo findDbCharacterInfoOfCreature = userData.DbCharacterInfoList.FindByCharacterInfoName(creature.name);
			// Creatures the user does not own stay listed but disabled.
			button.SetButtonEnable((findDbCharacterInfoOfCreature != null) ? true : false);


			if (firstCharacter == null) {
				firstCharacter = creature;
			}

			button.SetSwitchedState(firstCharacter == creature);


		}

		// A null creature, or one without skill trees, leaves the title and sub text unchanged.
		SetCreatureExplaneTextUi(firstCharacter);

		GameObjectActiveSetter.SetActive(transform, "TabMenuBodies/CreatureTab/EquipCreatureButton", SelectingCreatureIsEnabled);

	}


	private void SetCreatureExplaneTextUi(CharacterInfo selectedCreature)
	{
		// Only the first skill tree of the creature supplies the title and explanation shown.
		if (selectedCreature != null && 0 < selectedCreature.SkillTreeList.Count) {
			
			SkillTreeFactory skillTreeFactory = SkillTreeFactory.GetFactory();
			SkillTree skillTree = skillTreeFactory.FindSkillTree(selectedCreature.SkillTreeList[0].SkillTreeName);

			MultiLanguage.ProperLangText nameLangText = MultiLanguage.ToText(skillTree.gameObject, skillTree.ExplanationName);
			MultiLanguage.ProperLangText textLangText = MultiLanguage.ToText(skillTree.gameObject, skillTree.ExplanationText);

			TextMeshSetter.SetText(transform, "TabMenuBodies/CreatureTab/TitleText", nameLangText);
			TextMeshSetter.SetText(transform, "TabMenuBodies/CreatureTab/SubText", textLangText);

		}
	}



	/// <summary>
	/// Unless forced, repeating the current class is ignored. CurrentCharacterInfo is overwritten
	/// with focusingCharacterData, so class buttons, which pass null, clear the character choice.
	/// Both lists are then rebuilt: the character list scrolled to that character, and the weapon
	/// list with that character's weapon expanded and scrolled to. The id 0 means no focus.
	/// </summary>
	private void SetFocusingCharacterClassButton(String characterClassTabName, bool forceRefresh, DbCharacterInfo focusingCharacterData)
	{
		if (forceRefresh == false)
		{
			if (FocusingCharacterClassTabName == characterClassTabName) {
				return;
			}
		}

		FocusingCharacterClassTabName = characterClassTabName;

		CurrentCharacterInfo = focusingCharacterData;



		Transform tabRightMenu = TransformUtil.GetTransform(transform, "TabMenuBodies/WeaponTab/TabRightMenu");

		if (tabRightMenu != null)
		{
			foreach (Transform child in tabRightMenu)
			{
				GuiButton button = child.gameObject.GetComponent<GuiButton>();
				if (button == null) {
					continue;
				}

				// Right-menu class buttons are matched by GameObject name against the class
				// string, which is also the filter compared with ClassType.ToString().
				button.SetSwitchedState(button.name == characterClassTabName);
			}
		}


		ulong characterId = 0;
		ulong selectedWeaponId = 0;
		if (focusingCharacterData != null)
		{
			characterId = focusingCharacterData.character_id;
			selectedWeaponId = focusingCharacterData.weapon_id;
		}
		SpawnCharacters(characterClassTabName, characterId);
		SpawnWeaponGroup(characterClassTabName, selectedWeaponId);
	}


	/// <summary>
	/// Unless forced, the class already switched in the UI is ignored. Otherwise the composition
	/// slots are emptied, the class button is switched, and the grid is rebuilt. Because
	/// forceRefresh is passed on as resetPosition, a class press keeps the scroll point while a tab
	/// change resets it.
	/// </summary>
	private void SetFocusingSoulstoneClassButton(String characterClassTabName, bool forceRefresh)
	{

		if (forceRefresh == false) {

			GuiButton guiButton = TransformUtil.GetComponent<GuiButton>(transform, "TabMenuBodies/SoulstoneTab/TabRightMenu/" + characterClassTabName);
			if (guiButton.ButtonIsSwitched == true) {
				return;
			}
		}

		InitComposingSoulstoneSlots();

		GuiButtonSetter.SetSwitchedStateOneChildren(transform, "TabMenuBodies/SoulstoneTab/TabRightMenu/" + characterClassTabName, true);


		SpawnSoulstoneGroup(characterClassTabName, forceRefresh);


		RefreshComposingSoulsonesUi();
		RefreshSellingSoulstoneGoldTextUi();

	}


	/// <summary>
	/// Gives the focused tab's scrollers the current group objects and routes their button presses
	/// to OnTouchScrollerButton. The groups are new instances after every rebuild, so each Spawn*
	/// method ends by calling this.
	/// </summary>
	private void RefreshTouchScrollerComponent()
	{
		switch (FocusingTabName)
		{
			case "WeaponTab":
				if (TouchScroller_Weapon != null) {
					TouchScroller_Weapon.SetScrollingTouchButton(WeaponGroupObject);
					TouchScroller_Weapon.SetTouchScrollerButtonDelegate(OnTouchScrollerButton);
				}

				if (TouchScroller_Character != null) {
					TouchScroller_Character.SetScrollingTouchButton(CharacterGroupObject);
					TouchScroller_Character.SetTouchScrollerButtonDelegate(OnTouchScrollerButton);
				}

				break;

			case "SoulstoneTab":
				if (TouchScroller_Soulstone != null) {
					TouchScroller_Soulstone.SetScrollingTouchButton(SoulstoneGroupObject);
					TouchScroller_Soulstone.SetTouchScrollerButtonDelegate(OnTouchScrollerButton);
				}
				break;
		}
	}
	

	void LateUpdate()
	{
		// Re-sorts all renderers every frame after Update has run, so newly spawned icons draw in
		// order.
		LevelManager.SortAllRenderers();
	}



	void Update()
	{
		CheckUiInput();
	}


	bool CheckUiInput()
	{
		// A menu-level button handled this frame stops the scroller checks. The creature tab has
		// no scroller, so its buttons arrive only through this check.
		if (GuiManager.CheckGuiInput("MenuButton", this.OnButton)) {
			return true;
		}

		switch (FocusingTabName)
		{
			case "WeaponTab":
				if (TouchScroller_Weapon != null) {
					TouchScroller_Weapon.CheckUiInput();
				}

				if (TouchScroller_Character != null) {
					TouchScroller_Character.CheckUiInput();
				}

				break;

			case "SoulstoneTab":
				if (TouchScroller_Soulstone != null) {
					TouchScroller_Soulstone.CheckUiInput();
				}
				break;


			case "CreatureTab":
				break;

		}

		return false;
	}



	

	public void OnButton(GuiButton guiButton, bool buttonDown, System.Object paramObject)
	{
		// Only releases trigger actions; presses are ignored.
		if (buttonDown == false)
		{
			OnButtonUp(guiButton);
		}
	}


	public void OnButtonUp(GuiButton button)
	{

		// Routes by ButtonId, so many line buttons share one id and carry the target object's id
		// in UserExtendId. Ids not listed here go to the base menu.
		switch (button.ButtonId)
		{
			case "WeaponTabButton":
				SetFocusingTabButton("WeaponTab", "all");
				break;

			case "SoulstoneTabButton":
				SetFocusingTabButton("SoulstoneTab", "all");
				break;

			case "CreatureTabButton":
				SetFocusingTabButton("CreatureTab", "all");
				break;

			case "WeaponBasicButton":
				OnWeaponBasicButton(button);
				break;

			case "WeaponExpandedButton":
				OnWeaponExpandedButton(button);
				break;

			case "WeaponSelectionButton":
				OnWeaponSelectionButton(button);
				break;

			case "WeaponRemodelingButton":
				OnWeaponRemodelingButton(button);
				break;

			case "WeaponEquipButton":
				OnWeaponEquipButton(button);
				break;

			case "WeaponDetachButton":
				OnWeaponDetachButton(button);
				break;

			case "DecomposeWeaponButton":
				OnDecomposeWeaponButton(button);
				break;

			case "CancelSellingWeaponButton":
				OnCancelSellingWeaponButton(button);
				break;

			case "DecompositionModeButton":
				OnDecompositionModeButton(button);
				break;

			case "CharacterClassButton":
				OnCharacterClassButton(button);
				break;

			case "CharacterButton":
				OnCharacterButton(button);
				break;

			case "SoulstoneButton":
				OnSoulstoneButton(button);
				break;

			case "SoulstoneClassButton":
				OnSoulstoneClassButton(button);
				break;

			case "SellSoulstoneModeButton":
				OnSellSoulstoneModeButton(button);
				break;

			case "ComposingSoulstoneButton":
				OnComposingSoulstoneButton(button);
				break;

			case "ComposeSoulstoneButton":
				OnComposeSoulstoneButton(button);
				break;

			case "CancelSellingSoulstonesButton":
				OnCancelSellingSoulstonesButton(button);
				break;

			case "SellSoulstonesButton":
				OnSellSoulstonesButton(button);
				break;

			case "CreatureButton":
				OnCreatureButton(button);
				break;

			case "EquipCreatureButton":
				OnEquipCreatureButton(button);
				break;

			case "WeaponNumberPlusButton":
				OnWeaponNumberPlusButton(button);
				break;

			case "SoulstoneNumberPlusButton":
				OnSoulstoneNumberPlusButton(button);
				break;

			
			default:
				base.OnButtonUp(button);
				break;
			

		}
	}


	/// <summary>
	/// State buttons sit at &lt;line&gt;/State/&lt;mode&gt;/&lt;button&gt;, so the weapon line is
	/// the great-grandparent. Returns null when the parent or grandparent is missing.
	/// </summary>
	private Transform GetWeaponLineFromStateButton(GuiButton button)
	{
		if (button.transform.parent == null) {
			return null;
		}

		if (button.transform.parent.parent == null) {
			return null;
		}

		return button.transform.parent.parent.parent;
	}


	/// <summary>
	/// Checks Normal, then Expanded, then Selection, and returns the first state whose own active
	/// flag is set. Parent activity is not considered, and an empty string means none of the three
	/// is active.
	/// </summary>
	private String GetWeaponLineState(Transform weaponLineTransform)
	{
		Transform normalTrasform = weaponLineTransform.Find("State/Normal");
		if (normalTrasform != null && normalTrasform.gameObject.activeSelf) {
			return "Normal";
		}

		Transform expandedTransform = weaponLineTransform.Find("State/Expanded");
		if (expandedTransform != null && expandedTransform.gameObject.activeSelf) {
			return "Expanded";
		}

		Transform slectionTransform = weaponLineTransform.Find("State/Selection");
		if (slectionTransform != null && slectionTransform.gameObject.activeSelf) {
			return "Selection";
		}

		return String.Empty;
	}



	/// <summary>
	/// Re-stacks existing weapon lines from y = 0, moving down by the expanded or normal height of
	/// each line. Example: with WeaponInterval.y = -100 and WeaponIntervalExpanded.y = -250, where
	/// the second of three lines is expanded, the lines land at 0, -100 and -350. The first line
	/// without a GuiValueObject or with an unparsable id stops the pass, leaving later lines where
	/// they were.
	/// </summary>
	private void RefreshWeapnLinePositions()
	{
		if (WeaponGroupObject == null) {
			return;
		}


		UserData userData = GetUserData();


		float yIterator = 0;

		Transform groupSlot = WeaponGroupObject.transform.Find("Slots");
		foreach (Transform weaponLine in groupSlot)
		{
			GuiValueObject valueObject = weaponLine.gameObject.GetComponent<GuiValueObject>();
			if (valueObject == null) {
				return;
			}

			ulong weaponId = 0;
			if (ulong.TryParse(valueObject.ValueString, out weaponId) == false) {
				return;
			}


			GameObject lineObject = weaponLine.gameObject;
			LeftTopUi lineUi = lineObject.GetComponent<LeftTopUi>();


			Vector3 position = new Vector3(0, yIterator, 0);

			lineUi.SetPivotPositionAt(position);


			if (GetWeaponLineState(lineObject.transform) == "Expanded") {
				yIterator += WeaponIntervalExpanded.y;
			}
			else {
				yIterator += WeaponInterval.y;
			}
		}
	}



	/// <summary>
	/// BasicWeaponInfo stays visible in both cases; only the Normal/Expanded state and
	/// ExpandedWeaponInfo are swapped. The Selection state and SelectedWeaponInfo are left
	/// untouched.
	/// </summary>
	private void ExpandWeaponLine(Transform weaponLine, bool expand)
	{
		GameObjectActiveSetter.SetActive(weaponLine, "BasicWeaponInfo", true);

		if (expand == false) {
			GameObjectActiveSetter.SetActive(weaponLine, "State/Normal", true);
			
			GameObjectActiveSetter.SetActive(weaponLine, "State/Expanded", false);
			GameObjectActiveSetter.SetActive(weaponLine, "ExpandedWeaponInfo", false);
		}
		else {
			GameObjectActiveSetter.SetActive(weaponLine, "State/Normal", false);
			
			GameObjectActiveSetter.SetActive(weaponLine, "State/Expanded", true);
			GameObjectActiveSetter.SetActive(weaponLine, "ExpandedWeaponInfo", true);
		}
	}



	/// <summary>
	/// Expands the pressed line and collapses every other line, so at most one line is expanded,
	/// then re-stacks the lines to fit the taller one.
	/// </summary>
	private void OnWeaponBasicButton(GuiButton button)
	{
		if (WeaponGroupObject == null) {
    		return;
		}

		Transform selectedWeaponLine = GetWeaponLineFromStateButton(button);
		if (selectedWeaponLine == null) {
			return;
		}


		Transform groupSlot = WeaponGroupObject.transform.Find("Slots");
		if (groupSlot == null) {
			return;
		}

		foreach (Transform weaponLine in groupSlot)
		{
			ExpandWeaponLine(weaponLine, weaponLine.gameObject == selectedWeaponLine.gameObject);
		}

		RefreshWeapnLinePositions();
	}


	/// <summary>
	/// Pressing an expanded line collapses every line, not only the pressed one.
	/// </summary>
	private void OnWeaponExpandedButton(GuiButton button)
	{
		if (WeaponGroupObject == null) {
    		return;
		}

		Transform selectedWeaponLine = GetWeaponLineFromStateButton(button);
		if (selectedWeaponLine == null) {
			return;
		}


		Transform groupSlot = WeaponGroupObject.transform.Find("Slots");
		if (groupSlot == null) {
			return;
		}

		foreach (Transform weaponLine in groupSlot) {
			GameObjectActiveSetter.SetActive(weaponLine, "State/Normal", true);
			GameObjectActiveSetter.SetActive(weaponLine, "State/Expanded", false);
			GameObjectActiveSetter.SetActive(weaponLine, "ExpandedWeaponInfo", false);
		}

		RefreshWeapnLinePositions();
	}


	/// <summary>
	/// Toggles the pressed weapon for decomposition, showing SelectedWeaponInfo instead of the
	/// basic info while it is selected. The sell total is then recomputed from every switched
	/// toggle: for example, selected weapons whose star levels sell for 100 and 300 gold show 400,
	/// and the sell button is enabled. Ids that are not numbers, and weapons missing from user
	/// data, are skipped.
	/// </summary>
	private void OnWeaponSelectionButton(GuiButton button)
	{
		if (WeaponGroupObject == null) {
    		return;
		}


		// The toggle is flipped before the line visuals and the total are computed, so both
		// reflect the new state.
		button.SetSwitchedState(!button.ButtonIsSwitched);



		if (button.transform.parent == null) {
			return;
		}


		if (button.transform.parent.parent == null) {
			return;
		}


		if (button.transform.parent.parent.parent == null) {
			return;
		}

		GameObjectActiveSetter.SetActive(button.transform.parent.parent.parent, "BasicWeaponInfo", (button.ButtonIsSwitched == false));
		GameObjectActiveSetter.SetActive(button.transform.parent.parent.parent, "ExpandedWeaponInfo", false);
		GameObjectActiveSetter.SetActive(button.transform.parent.parent.parent, "SelectedWeaponInfo", button.ButtonIsSwitched);


		Transform groupSlot = WeaponGroupObject.transform.Find("Slots");
		if (groupSlot == null) {
			return;
		}


		UserData userData = GetUserData();

		int sellingWeaponCount = 0;
		int sellingWeaponGoldSum = 0;

		foreach (Transform weaponLine in groupSlot)
		{
			GuiButton selectionButton = TransformUtil.GetComponent<GuiButton>(weaponLine, "State/Selection/WeaponSelectionButton");
			if (selectionButton == null) {
				continue;
			}

			if (selectionButton.ButtonIsSwitched == true) {

				ulong weaponId = 0;
				if (ulong.TryParse(selectionButton.UserExtendId, out weaponId) == false) {
					continue;
				}

				DbWeapon dbWeapon = userData.DbWeaponList.DbWeapons.Find(x => x.weapon_id == weaponId);
				if (dbWeapon == null) {
					continue;
				}

				rule_weapons_weapon_options.StarLevelWeapon starLevelWeapon = Rules.GetRules().weapons_weapon_options.GetStarLevelWeapon(dbWeapon.star_level);

				sellingWeaponGoldSum += starLevelWeapon.SellingGold;

				sellingWeaponCount++;

			}

		}


		TextMeshSetter.SetText(transform, "TabMenuBodies/WeaponTab/BottomMenu/BottomModes/MODE_DECOMPOSE_WEAPON/SellText/NumberText", sellingWeaponGoldSum.ToString());

		GuiButtonSetter.SetButtonEnable(transform, "TabMenuBodies/WeaponTab/BottomMenu/BottomModes/MODE_DECOMPOSE_WEAPON/SellWeaponButton", (0 < sellingWeaponCount));


	}


	/// <summary>
	/// The weapon id comes from the remodeling button's UserExtendId, which SetWeaponInfo set. The
	/// remodeling menu is opened with this menu as its caller, and OnBackwardRefreshMenu redraws
	/// this menu when it returns.
	/// </summary>
	private void OnWeaponRemodelingButton(GuiButton button)
	{
		ulong weaponId = 0;
		if (ulong.TryParse(button.UserExtendId, out weaponId) == false) {
			return;
		}

		if (WeaponRemodelingMenuPrefab == null) {
			return;
		}


		WeaponRemodelingMenu weaponRemodelingMenu = (WeaponRemodelingMenu)MainMenu.GoMainMenuBaseDirect(WeaponRemodelingMenuPrefab, this);
		weaponRemodelingMenu.SetMenuData(this, weaponId);
	}


	/// <summary>
	/// Needs a chosen character. The weapon id is passed as ParamObject so that the reply handler
	/// knows which weapon was equipped.
	/// </summary>
	private void OnWeaponEquipButton(GuiButton button)
	{
		if (CurrentCharacterInfo == null) {
			return;
		}

		ulong weaponId = 0;
		if (ulong.TryParse(button.UserExtendId, out weaponId) == false) {
			return;
		}

		JSONObject submitJsonObject = new JSONObject();
		submitJsonObject.AddField("user_id", GameInfo.GetMyUserId());
		submitJsonObject.AddField("weapon_id", weaponId);
		submitJsonObject.AddField("character_id", CurrentCharacterInfo.character_id);

		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/characters/weapon/equip", submitJsonObject, this.on_recv_characters_weapon_equip, null, weaponId);

		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(httpPacket.gameObject);
	}


	/// <summary>
	/// On a plain "ok" reply, any character that held this weapon is cleared first and the current
	/// character then takes it, so locally the weapon ends up on a single character. RefreshUi also
	/// runs on any other reply, redrawing from unchanged data.
	/// </summary>
	private void on_recv_characters_weapon_equip(HttpPacket httpPacket)
	{
		CDebug.Log(httpPacket.Www.text);

		if (httpPacket.Www.text == "ok")
		{
			ulong weaponId = (ulong)httpPacket.ParamObject;

			if (CurrentCharacterInfo == null) {
				return;
			}
			
			UserData userData = GetUserData();

			DbCharacterInfo prevItornCharacterInfo = userData.DbCharacterInfoList.DbCharacterInfos.Find(x => x.weapon_id == weaponId);
			if (prevItornCharacterInfo != null) {
				prevItornCharacterInfo.weapon_id = 0;
			}
			
			CurrentCharacterInfo.weapon_id = weaponId;
			

		}

		RefreshUi();
	}


	/// <summary>
	/// Only the weapon id is sent; the chosen-character check acts as a gate and nothing from that
	/// character goes into the request.
	/// </summary>
	private void OnWeaponDetachButton(GuiButton button)
	{
		if (CurrentCharacterInfo == null) {
			return;
		}

		ulong weaponId = 0;
		if (ulong.TryParse(button.UserExtendId, out weaponId) == false) {
			return;
		}

		JSONObject submitJsonObject = new JSONObject();
		submitJsonObject.AddField("user_id", GameInfo.GetMyUserId());
		submitJsonObject.AddField("weapon_id", weaponId);

		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/characters/weapon/detach", submitJsonObject, this.on_recv_characters_weapon_detach, null, weaponId);

		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(httpPacket.gameObject);
	}



	private void on_recv_characters_weapon_detach(HttpPacket httpPacket)
	{
		CDebug.Log(httpPacket.Www.text);

		// On "ok", whichever character holds the weapon is cleared.
		if (httpPacket.Www.text == "ok")
		{
			ulong weaponId = (ulong)httpPacket.ParamObject;

			UserData userData = GetUserData();

			DbCharacterInfo prevItornCharacterInfo = userData.DbCharacterInfoList.DbCharacterInfos.Find(x => x.weapon_id == weaponId);
			if (prevItornCharacterInfo != null) {
				prevItornCharacterInfo.weapon_id = 0;
			}

		}

		RefreshUi();
	}




	private void OnDecomposeWeaponButton(GuiButton button)
	{
		// Opens the sell confirmation dialog; its OK button reaches OnWeaponSellConfirmDialog
		// through OnDialogButton.
		SpawnDialogFromHiddenPrefab("WeaponTab", "WeaponSellConfirmDialogPrefab", "WeaponSellConfirmDialog");
	}


	private void OnCancelSellingWeaponButton(GuiButton button)
	{
		ChangeToNormalModeFromSellingWeapons();
	}


	/// <summary>
	/// Leaves decompose mode: switches the character scroll region back on and puts every line into
	/// the Normal state with only the basic info shown, so no line is left expanded or selected.
	/// </summary>
	private void ChangeToNormalModeFromSellingWeapons()
	{
		WeaponSelectionMode = "MODE_NORMAL";
		GuiRegionManager.ActiveRegion("EquipmentMenuCharacterScrollButton", true);

		if (WeaponGroupObject != null) {

			Transform groupSlot = WeaponGroupObject.transform.Find("Slots");
			if (groupSlot == null) {
				return;
			}

			foreach (Transform weaponLine in groupSlot) {
				GameObjectActiveSetter.SetActiveOneChildren(weaponLine, "State/Normal", true);
				GameObjectActiveSetter.SetActive(weaponLine, "BasicWeaponInfo", true);
				GameObjectActiveSetter.SetActive(weaponLine, "ExpandedWeaponInfo", false);
				GameObjectActiveSetter.SetActive(weaponLine, "ExpandedWeaponInfo", false);
				GameObjectActiveSetter.SetActive(weaponLine, "SelectedWeaponInfo", false);
			}
			
		}


		GameObjectActiveSetter.SetActiveOneChildren(transform, "TabMenuBodies/WeaponTab/BottomMenu/BottomModes/MODE_NORMAL", true);
		
	}



	/// <summary>
	/// Enters decompose mode: disables the character scroll region, and for each line shows the
	/// Selection state with an enabled toggle that starts off. Since no line is expanded any more,
	/// the re-stack uses normal spacing. The bottom bar switches to the sell controls with a total
	/// of 0 and a disabled sell button until a weapon is selected.
	/// </summary>
	private void OnDecompositionModeButton(GuiButton button)
	{
		WeaponSelectionMode = "MODE_DECOMPOSE_WEAPON";
		GuiRegionManager.ActiveRegion("EquipmentMenuCharacterScrollButton", false);

		if (WeaponGroupObject != null) {

			Transform groupSlot = WeaponGroupObject.transform.Find("Slots");
			if (groupSlot == null) {
				return;
			}


			foreach (Transform weaponLine in groupSlot)
			{
				GameObjectActiveSetter.SetActiveOneChildren(weaponLine, "State/Selection", true);
				GuiButtonSetter.SetButtonEnable(weaponLine, "State/Selection/WeaponSelectionButton", true);
				GuiButtonSetter.SetSwitchedState(weaponLine, "State/Selection/WeaponSelectionButton", false);

				GameObjectActiveSetter.SetActive(weaponLine, "BasicWeaponInfo", true);
				GameObjectActiveSetter.SetActive(weaponLine, "ExpandedWeaponInfo", false);
				GameObjectActiveSetter.SetActive(weaponLine, "SelectedWeaponInfo", false);
			}

		}

		RefreshWeapnLinePositions();


		GameObjectActiveSetter.SetActiveOneChildren(transform, "TabMenuBodies/WeaponTab/BottomMenu/BottomModes/MODE_DECOMPOSE_WEAPON", true);

		TextMeshSetter.SetText(transform, "TabMenuBodies/WeaponTab/BottomMenu/BottomModes/MODE_DECOMPOSE_WEAPON/SellText/NumberText", "0");
		GuiButtonSetter.SetButtonEnable(transform, "TabMenuBodies/WeaponTab/BottomMenu/BottomModes/MODE_DECOMPOSE_WEAPON/SellWeaponButton", false);

	}



	private void OnCharacterClassButton(GuiButton button)
	{
		// The class name comes from UserExtendId. Not forcing means pressing the current class
		// again does nothing; otherwise the character choice is cleared.
		SetFocusingCharacterClassButton(button.UserExtendId, false, null);
	}


	/// <summary>
	/// Makes the pressed character current, moves the highlight to its line by comparing each
	/// line's id string, and rebuilds the weapon list filtered to its class with its equipped
	/// weapon expanded and scrolled to.
	/// </summary>
	private void OnCharacterButton(GuiButton button)
	{
		if (CharacterGroupObject == null) {
    		return;
		}

		ulong characterId = 0;
		if (ulong.TryParse(button.UserExtendId, out characterId) == false) {
    		return;
		}

		
		UserData userData = GetUserData();
		DbCharacterInfo dbCharacterInfo = userData.FindCharacter(characterId);
		CurrentCharacterInfo = dbCharacterInfo;


		// 캐릭터 버튼 선택지정을 다시 한다.

		if (CharacterGroupObject != null) {
			Transform groupSlot = CharacterGroupObject.transform.Find("CharacterSlots");
			if (groupSlot != null) {
				foreach (Transform child in groupSlot)
				{
					Transform childCharacterButton = child.Find("CharacterButton");
					if (childCharacterButton == null) {
						continue;
					}

					GuiButton buttonOfCharacter = childCharacterButton.gameObject.GetComponent<GuiButton>();

					String soulstoneIdString = CurrentCharacterInfo.character_id.ToString();

					bool switchedState = (buttonOfCharacter.UserExtendId == soulstoneIdString);
					// Only buttons whose switched state actually changes are updated.
					if (switchedState != buttonOfCharacter.ButtonIsSwitched) {
						buttonOfCharacter.SetSwitchedState(switchedState);
					}
				}
			}
		}


		SpawnWeaponGroup(dbCharacterInfo.PrefabCharacterInfo.ClassType.ToString(), dbCharacterInfo.weapon_id);
	}


	/// <summary>
	/// A press on a filled composition slot removes that stone from the slot list. The slot
	/// button's UserExtendId, written by RefreshComposingSoulsonesUi, names the stone and is set to
	/// "0" here. The stone's toggle in the grid is then switched off so that the grid and the slots
	/// stay matched. An empty slot carries 0 and is ignored.
	/// </summary>
	private void OnComposingSoulstoneButton(GuiButton button)
	{
		ulong soulstoneId = 0;
		ulong.TryParse(button.UserExtendId, out soulstoneId);
		if (soulstoneId == 0) {
			return;
		}


		int slotIndex = ComposingSoulstoneSlots.FindIndex(x => x == soulstoneId);
		if (slotIndex != -1) {
			ComposingSoulstoneSlots[slotIndex] = 0;
			button.UserExtendId = "0";
		}



		// 소울스톤 그룹 버튼을 잠금해제 한다.

		if (SoulstoneGroupObject == null) {
			return;
		}

		Transform groupSlot = SoulstoneGroupObject.transform.Find("Slots");
		if (groupSlot == null) {
			return;
		}


		int searchedCount = 0;
		foreach (Transform child in groupSlot)
		{
			GuiButton guiButton = TransformUtil.GetComponent<GuiButton>(child, "SoulstoneButton");
			if (guiButton.UserExtendId == soulstoneId.ToString()) {
				guiButton.SetSwitchedState(false);
				break;
			}
		}



		RefreshComposingSoulsonesUi();
	}


	/// <summary>
	/// Checks the cost before asking for confirmation. The cost comes from the highest star level
	/// among the chosen stones: for stones of star 2 and 4, the honor and gold costs of entry 4 are
	/// used. Too little of either opens the error dialog; otherwise the confirm dialog opens, and
	/// its OK button calls OnComposeSoulstone. RefreshComposingSoulsonesUi enables the compose
	/// button only when at least two slots are filled.
	/// </summary>
	private void OnComposeSoulstoneButton(GuiButton button)
	{
		if (ComposingSoulstoneSlots.Count < 2) {
			return;
		}


		UserData userData = GetUserData();

		rule_soulstones_composition soulstonesCompositionRule = Rules.GetRules().soulstones_composition;
	

		int maxStarLevel = 0;
		for (int i = 0; i < ComposingSoulstoneSlots.Count; ++i) {
			ulong soulstoneId = ComposingSoulstoneSlots[i];
			if (soulstoneId != 0) {
				DbSoulstone dbSoulstone = userData.DbSoulstoneList.FindSoulstone(soulstoneId);
				if (dbSoulstone == null) {
					continue;
				}

				if (maxStarLevel < dbSoulstone.star_level) {
					maxStarLevel = dbSoulstone.star_level;
				}
			}
		}


		// CapacityStarLevels is indexed by position here, while the selling lookups use Find on
		// StarLevel. The two agree only if entry i has StarLevel i.
		int honorCost = soulstonesCompositionRule.CapacityStarLevels[maxStarLevel].CompositionHonorCost;
		int goldCost = soulstonesCompositionRule.CapacityStarLevels[maxStarLevel].CompositionGoldCost;

		int haveHonorCost = userData.DbItemInfoList.GetItemCount("Item_Honor");
		int haveGoldCost = userData.DbItemInfoList.GetItemCount("Item_Gold");

		if (haveHonorCost < honorCost || haveGoldCost < goldCost) {

			SpawnDialogFromHiddenPrefab("SoulstoneTab", "Dialog_NotEnoughGoldOrHonorPrefab", "Dialog_NotEnoughGoldOrHonor");

			return;
		}



		SpawnDialogFromHiddenPrefab("SoulstoneTab", "Dialog_ConfirmSoulstoneComposingPrefab", "Dialog_ConfirmSoulstoneComposing");

	}


	/// <summary>
	/// Sends only the filled slot ids; the reply is read back from ComposingSoulstoneSlots, so the
	/// slots must not change while the request is pending.
	/// </summary>
	private void OnComposeSoulstone()
	{
		if (ComposingSoulstoneSlots.Count < 2) {
			return;
		}




		JSONObject submitJsonObject = new JSONObject();

		submitJsonObject.AddField("user_id", GameInfo.GetMyUserId());

		JSONObject arrayObject = new JSONObject(JSONObject.Type.ARRAY);
		submitJsonObject.AddField("soulstone_ids", arrayObject);

		foreach (ulong soulstoneId in ComposingSoulstoneSlots) {
			if (soulstoneId != 0) {
				arrayObject.Add(soulstoneId);
			}
		}


		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/soulstones/compose", submitJsonObject, this.soulstones_compose, null, null);
		
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(httpPacket.gameObject);


	}

	/// <summary>
	/// Stops without changes when composed_result is missing. Otherwise it removes consumed stones
	/// from the local list, empties the slots, merges returned stones for remodeling or level up,
	/// replaces the item list from pay_result, then rebuilds and shows the result.
	/// </summary>
	private void soulstones_compose(HttpPacket httpPacket)
	{

		JSONObject jsonObject = new JSONObject(httpPacket.Www.text);

		String composeResult = String.Empty;
		jsonObject.GetField(ref composeResult, "composed_result", String.Empty);
		if (composeResult == String.Empty) {
			return;
		}


		ulong composedSoulstoneId = 0;
		jsonObject.GetField(ref composedSoulstoneId, "composed_soulstone_id", 0);
		

		UserData userData = GetUserData();


		foreach (ulong composingSoulstoneId in ComposingSoulstoneSlots)
		{
			if (composingSoulstoneId == 0) {
				continue;
			}

			if (composedSoulstoneId == composingSoulstoneId) {
				// 개량인 경우 기존 영혼석도 개량되는 케이스입니다.
				// DB 상에는 지워지지 않았기 때문에 아래의 지우는 루틴은 실행하면 안됩니다.
				continue;
			}

			int slotIndex = userData.DbSoulstoneList.DbSoulstones.FindIndex(x => x.soulstone_id == composingSoulstoneId);
			if (slotIndex == -1) {
				continue;
			}

			userData.DbSoulstoneList.DbSoulstones.RemoveAt(slotIndex);
		}

		// The slots are cleared before RefreshUi so that the rebuilt composition panel shows empty
		// slots.
		InitComposingSoulstoneSlots();


		if (composeResult == "remodeling" || composeResult == "level_up")
		{
			JSONObject composedSoulstonesObject = jsonObject.GetField("composed_soulstones");
			List<DbSoulstone> dbSoulstones = GameLogIn.ReceiveDbSoulstones(composedSoulstonesObject);

			userData.DbSoulstoneList.UpdateSoulstones(dbSoulstones);
		}
		else if (composeResult == "no_changed")
		{
			// nop;
		}


		// 재화 변경 내용 갱신
		JSONObject payResult = jsonObject.GetField("pay_result");
		JSONObject updatedItemList = payResult.GetField("updated_items");
		JSONObject singleObject = JsonQueryParser.ArrayToSingleObject(updatedItemList);
		if (singleObject != null) {
			userData.DbItemInfoList.DbItemInfos = GameLogIn.ReceiveItems(singleObject);
		}

		// Must be set before RefreshUi so that the rebuilt grid marks the new stone.
		LastComposedSoulstoneId = composedSoulstoneId;


		RefreshUi();



		// Runs after the local list has been updated, because the dialog reads the composed stone
		// from it.
		SpawnSoulstoneComposedResultDialog(composedSoulstoneId);
	}


	/// <summary>
	/// Fills the result dialog from the local soulstone record. If the record is missing, the
	/// dialog stays open with its template contents. Only the star child named Star&lt;level&gt; is
	/// left active.
	/// </summary>
	private void SpawnSoulstoneComposedResultDialog(ulong composed_soulstone_id)
	{
		DialogBase dialogBase = SpawnDialogFromHiddenPrefab("SoulstoneTab", "Dialog_SoulstoneComposedResultPrefab", "Dialog_SoulstoneComposedResult");
		if (dialogBase == null) {
			return;
		}


		UserData userData = GetUserData();

		DbSoulstone dbSoulstone = userData.DbSoulstoneList.FindSoulstone(composed_soulstone_id);
		if (dbSoulstone == null) {
			return;
		}



		String typeText = GetSoulstoneTypeText(dbSoulstone);
		String valueText = GetSoulstoneValueText(dbSoulstone);


		TextMeshSetter.SetText(dialogBase.transform, "Soulstone/SoulstoneInfo/TypeText", typeText);
		TextMeshSetter.SetText(dialogBase.transform, "Soulstone/SoulstoneInfo/ValueText", valueText);
		TextMeshSetter.SetText(dialogBase.transform, "Soulstone/SoulstoneInfo/SoulstoneFrame/Star/NumberText", dbSoulstone.star_level.ToString());

		GameObject iconObject = SpawnSoulstoneIcon(dbSoulstone);
		if (iconObject != null) {
			Transform groupSlot = TransformUtil.GetTransform(dialogBase.transform, "Soulstone/SoulstoneInfo/SoulstoneFrame/SoulstoneIconSlot");
			if (groupSlot != null) {
				LocalTransformData.AttachKeepingLocal(iconObject.transform, groupSlot);
				LayerUtil.SetDescendantSortingLayer(iconObject.transform, "Dialog");
			}
		}

		GameObjectActiveSetter.SetActiveOneChildren(dialogBase.transform, "Soulstone/SoulstoneInfo/SoulstoneFrame/Star/Star" + dbSoulstone.star_level, true);

	}


	/// <summary>
	/// Leaves sell mode, clears every toggle, and rebuilds the soulstone tab.
	/// </summary>
	private void OnCancelSellingSoulstonesButton(GuiButton button)
	{
		SoulstoneSelectionMode = "MODE_NORMAL";

		GameObjectActiveSetter.SetActiveOneChildren(transform, "TabMenuBodies/SoulstoneTab/BottomMenu/BottomModes/MODE_NORMAL", true);

		ClearSelectedSoulstonesUi();
		RefreshUi();

	}


	private void OnSellSoulstonesButton(GuiButton button)
	{
		// The confirmation dialog opens only when at least one stone is selected.
		List<ulong> selectedSoulstoneIdList = FindSelectedSoulstonesFromSoulstoneGroupUi();
		if (selectedSoulstoneIdList == null) {
			return;
		}

		if (selectedSoulstoneIdList.Count <= 0) {
			return;
		}


		SpawnDialogFromHiddenPrefab("SoulstoneTab", "Dialog_ConfirmSoulstoneSellingPrefab", "Dialog_ConfirmSoulstoneSelling");
		
	}


	/// <summary>
	/// Re-reads the selection at confirm time. The same id list is passed as ParamObject, so the
	/// reply removes exactly the stones that were sent.
	/// </summary>
	private void OnSellSoulstones()
	{
		List<ulong> selectedSoulstoneIdList = FindSelectedSoulstonesFromSoulstoneGroupUi();
		if (selectedSoulstoneIdList == null) {
			return;
		}

		if (selectedSoulstoneIdList.Count <= 0) {
			return;
		}


		JSONObject submitJsonObject = new JSONObject();

		submitJsonObject.AddField("user_id", GameInfo.GetMyUserId());

		JSONObject arrayObject = new JSONObject(JSONObject.Type.ARRAY);
		submitJsonObject.AddField("soulstone_ids", arrayObject);

		foreach (ulong soulstoneId in selectedSoulstoneIdList) {
			if (soulstoneId != 0) {
				arrayObject.Add(soulstoneId);
			}
		}


		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/soulstones/sell", submitJsonObject, this.soulstones_sell, null, selectedSoulstoneIdList);
		
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(httpPacket.gameObject);
	}



	/// <summary>
	/// Only a sold_result of "ok" changes local data. Sold ids are removed from the soulstone list,
	/// and the item list is replaced when item_result is present.
	/// </summary>
	private void soulstones_sell(HttpPacket httpPacket)
	{

		JSONObject jsonObject = new JSONObject(httpPacket.Www.text);

		String soldResult = String.Empty;
		jsonObject.GetField(ref soldResult, "sold_result", String.Empty);
		if (soldResult == String.Empty) {
			return;
		}

		if (soldResult == "ok") {
			;
		}
		else {
			return;
		}


		UserData userData = GetUserData();

		List<ulong> sellingSoulstoneIdList = (List<ulong>)httpPacket.ParamObject;

		foreach (ulong sellingSoulstoneId in sellingSoulstoneIdList)
		{
			if (sellingSoulstoneId == 0) {
				continue;
			}

			int slotIndex = userData.DbSoulstoneList.DbSoulstones.FindIndex(x => x.soulstone_id == sellingSoulstoneId);
			if (slotIndex == -1) {
				continue;
			}

			userData.DbSoulstoneList.DbSoulstones.RemoveAt(slotIndex);
		}


		// 재화 변경 내용 갱신
		JSONObject itemResult = jsonObject.GetField("item_result");
		if (itemResult != null) {
			JSONObject updatedItemList = itemResult.GetField("updated_items");
			JSONObject singleObject = JsonQueryParser.ArrayToSingleObject(updatedItemList);
			if (singleObject != null) {
				userData.DbItemInfoList.DbItemInfos = GameLogIn.ReceiveItems(singleObject);
			}
		}


		RefreshUi();

	}


	/// <summary>
	/// Returns the ids of switched grid buttons in grid order. It returns null when the grid or its
	/// Slots child is missing, and an empty list when nothing is selected.
	/// </summary>
	private List<ulong> FindSelectedSoulstonesFromSoulstoneGroupUi()
	{
		if (SoulstoneGroupObject == null) {
			return null;
		}

		Transform groupSlot = SoulstoneGroupObject.transform.Find("Slots");
		if (groupSlot == null) {
			return null;
		}

		List<ulong> selectedSoulstoneIds = new List<ulong>();

		foreach (Transform child in groupSlot)
		{
			GuiButton guiButton = TransformUtil.GetComponent<GuiButton>(child, "SoulstoneButton");

			if (guiButton.ButtonIsSwitched) {
				ulong soulstoneId = 0;
				if (ulong.TryParse(guiButton.UserExtendId, out soulstoneId) == false) {
					continue;
				}

				selectedSoulstoneIds.Add(soulstoneId);


			}
		}


		return selectedSoulstoneIds;
	}



	/// <summary>
	/// In normal mode, a press that would switch a fifth stone is ignored, while a press on a
	/// switched stone always switches it off. The slot list is then updated: a stone switched on
	/// takes the first empty slot, and a stone switched off frees its slot. Example: slots [12, 0,
	/// 7, 0] plus stone 30 become [12, 30, 7, 0]. Sell mode has no cap and only updates the gold
	/// total.
	/// </summary>
	private void OnSoulstoneButton(GuiButton button)
	{
		switch (SoulstoneSelectionMode)
		{
			case "MODE_NORMAL":
			{
				if (SoulstoneGroupObject == null) {
					return;
				}
				
				Transform groupSlot = SoulstoneGroupObject.transform.Find("Slots");
				if (groupSlot == null) {
					return;
				}
			
			
				int count = 0;
				foreach (Transform child in groupSlot)
				{
					GuiButton guiButton = TransformUtil.GetComponent<GuiButton>(child, "SoulstoneButton");
					
					if (guiButton.ButtonIsSwitched) {
						count++;
					}
				}
			
			
				if ((count < 4 && !button.ButtonIsSwitched) || button.ButtonIsSwitched)
				{
					button.SetSwitchedState(!button.ButtonIsSwitched);
					
					
					ulong soulstoneId = 0;
					if (ulong.TryParse(button.UserExtendId, out soulstoneId) == false) {
						return;
					}
					
					
					if (button.ButtonIsSwitched) {
					
						int emptySlotIndex = ComposingSoulstoneSlots.FindIndex(x => x == 0);
						if (emptySlotIndex == -1) {
							return;
						}
						
						ComposingSoulstoneSlots[emptySlotIndex] = soulstoneId;
					}
					else {
					
						int composingSlotIndex = ComposingSoulstoneSlots.FindIndex(x => x == soulstoneId);
						if (composingSlotIndex == -1) {
							return;
						}
						
						ComposingSoulstoneSlots[composingSlotIndex] = 0;
					}

					RefreshComposingSoulsonesUi();
				}

			}
				break;

			case "MODE_SELL_SOULSTONE":
				button.SetSwitchedState(!button.ButtonIsSwitched);
				RefreshSellingSoulstoneGoldTextUi();
				break;

		}
	}


	private void OnCreatureButton(GuiButton button)
	{
		// OnEquipCreatureButton later takes the first switched line's UserExtendId, which holds
		// the creature prefab name set in SetFocusingCreatureTab.
		GuiButtonSetter.SetSwitchedStateOneChildren(button.transform, true);

		// 설명을 교체합니다.
		String creatureName = button.UserExtendId;

		CharacterFactory factory = CharacterFactory.GetFactory();
		CharacterInfo creatureCharacterInfo = factory.FindCharacterInfo(creatureName);
		SetCreatureExplaneTextUi(creatureCharacterInfo);
	}


	/// <summary>
	/// Finds the switched creature line, matches its prefab name to an owned character, and sends
	/// that character's id with the battle id. The menu exits right after sending rather than after
	/// the reply.
	/// </summary>
	private void OnEquipCreatureButton(GuiButton button)
	{
		Transform groupSlot = TransformUtil.GetTransform(transform, "TabMenuBodies/CreatureTab/CreatureGroupSlot/CreatureGroup/Slots");

		String characterInfoName = String.Empty;
		foreach (Transform child in groupSlot)
		{
			GuiButton guiButton = child.gameObject.GetComponent<GuiButton>();
			if (guiButton.ButtonIsSwitched) {
				characterInfoName = guiButton.UserExtendId;

				break;
			}
		}

		if (characterInfoName == String.Empty) {
			return;
		}


		JSONObject summitJson = new JSONObject();

		UserData userData = GetUserData();
		DbCharacterInfo dbCharacterInfo = userData.DbCharacterInfoList.DbCharacterInfos.Find(x => x.CharacterInfoName == characterInfoName);
		if (dbCharacterInfo == null) {
			return;
		}

		if (SelectingCreatureBattleId == String.Empty) {
			return;
		}

		if (dbCharacterInfo.character_id == 0) {
			return;
		}

		summitJson.AddField("user_id", GameInfo.GetMyUserId());
		summitJson.AddField("creature_id", dbCharacterInfo.character_id);
		summitJson.AddField("battle_id", SelectingCreatureBattleId);

		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/battle_characters/creature/set", summitJson, this.on_recv_battle_characters_creature_set, null, dbCharacterInfo.character_id);

		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(httpPacket.gameObject);

		ExitMainBaseMenu();
	}


	private void on_recv_battle_characters_creature_set(HttpPacket httpPacket)
	{
		CDebug.Log(httpPacket.Www.text);


		// On "ok", the creature id carried in ParamObject is recorded as the battle's creature.
		if (httpPacket.Www.text == "ok") {
			ulong characterId = (ulong)httpPacket.ParamObject;
			UserData userData = GetUserData();
			userData.DbBattleCharacters.SetBattleInCreature(SelectingCreatureBattleId, characterId);
		}
	}


	/// <summary>
	/// Sums, over switched grid stones, the SellingGold of the capacity entry whose StarLevel
	/// matches the stone. Example: stones of star 1, 1 and 3 selling for 10, 10 and 50 show 70.
	/// Outside sell mode, or with no grid, the text is set to 0; a missing Slots child returns
	/// without touching the text.
	/// </summary>
	private void RefreshSellingSoulstoneGoldTextUi()
	{
		int goldSum = 0;

		if (SoulstoneGroupObject != null)
		{
			if (SoulstoneSelectionMode == "MODE_SELL_SOULSTONE")
			{
				Transform groupSlot = SoulstoneGroupObject.transform.Find("Slots");
				if (groupSlot == null) {
					return;
				}


				UserData userData = GetUserData();


				foreach (Transform child in groupSlot)
				{
					GuiButton guiButton = TransformUtil.GetComponent<GuiButton>(child, "SoulstoneButton");

					if (guiButton.ButtonIsSwitched) {

						ulong soulstoneId = 0;
						if (ulong.TryParse(guiButton.UserExtendId, out soulstoneId)) {
							DbSoulstone soulstone = userData.DbSoulstoneList.FindSoulstone(soulstoneId);
							if (soulstone == null) {
								continue;
							}


							rule_soulstones_composition.StarSoulstoneCapacity starCapacity = Rules.GetRules().soulstones_composition.CapacityStarLevels.Find(x => x.StarLevel == soulstone.star_level);
							if (starCapacity != null) {
								goldSum += starCapacity.SellingGold;
							}

						}
					}
				}
				
			}
		}


		String goldSumString = goldSum.ToString();

		TextMeshSetter.SetText(transform, "TabMenuBodies/SoulstoneTab/BottomMenu/BottomModes/MODE_SELL_SOULSTONE/SellingPriceText", goldSumString);
	}
	
	
	/// <summary>
	/// Weapon slot expansion runs in order: when the current maximum has reached the rule maximum,
	/// the full-slots dialog opens; with too few diamonds, the not-enough dialog shows the price;
	/// otherwise the extension dialog opens. Its message is formatted with {0} as the slots gained
	/// and {1} as the rule maximum. Its OK button reaches OnExpandWeaponSlotButton.
	/// </summary>
	private void OnWeaponNumberPlusButton(GuiButton button)
	{
		UserData userData = GetUserData();

		if (Rules.GetRules().weapons_db_slots.SlotCapacity.max_slot_count <= userData.DbUserInfo.max_weapons_count) {
			SpawnDialogFromHiddenPrefab("WeaponTab", "Dialog_WeaponFullSlotsPrefab", "Dialog_WeaponFullSlots");

			return;
		}


		int haveDiamondCount = userData.DbItemInfoList.GetItemCount("Item_Diamond");
		int requiredDiamondCount = Rules.GetRules().weapons_db_slots.SlotCapacity.expanding_diamond_pay;
		if (haveDiamondCount < requiredDiamondCount) {

			// The not-enough-diamond template is stored under the soulstone tab's Prefabs, so it
			// is looked up there even for weapons.
			DialogBase diaglogBase = SpawnDialogFromHiddenPrefab("SoulstoneTab", "Dialog_NotEnoughDiamondPrefab", "Dialog_NotEnoughDiamond");
			if (diaglogBase != null) {
				TextMeshSetter.SetText(diaglogBase.transform, "Price/NumberText", Rules.GetRules().weapons_db_slots.SlotCapacity.expanding_diamond_pay.ToString());
			}

			return;
		}


		DialogBase dialogBase = SpawnDialogFromHiddenPrefab("WeaponTab", "Dialog_WeaponSlotExtentionPrefab", "Dialog_WeaponSlotExtention");
		if (dialogBase != null) {
			MultiLanguage.ProperLangText guideText = MultiLanguage.KeyToText(dialogBase.gameObject, "Message");
			guideText.Text = String.Format(guideText.Text, Rules.GetRules().weapons_db_slots.SlotCapacity.expanding_slot_count, Rules.GetRules().weapons_db_slots.SlotCapacity.max_slot_count);
			TextMeshSetter.SetText(dialogBase.transform, "MainText", guideText);
			TextMeshSetter.SetText(dialogBase.transform, "Price/NumberText", Rules.GetRules().weapons_db_slots.SlotCapacity.expanding_diamond_pay.ToString());
		}
	}
	
	
	
	/// <summary>
	/// The extension dialog is passed as ParamObject so the reply handler can close it.
	/// </summary>
	private void OnExpandWeaponSlotButton(DialogBase dialog)
	{
		JSONObject submitJsonObject = new JSONObject();
		
		submitJsonObject.AddField("user_id", GameInfo.GetMyUserId());
		submitJsonObject.AddField("slot_type", "weapons");

		
		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/users/user/max_slots/expand", submitJsonObject, this.on_recv_users_user_max_slots_expand_weapons, null, dialog);
		
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(httpPacket.gameObject);
	}


	/// <summary>
	/// Acts only when result is "ok". The new maximum is taken from max_weapons_count, which
	/// defaults to 0 when absent. The opened-product data is applied, the counters are redrawn, and
	/// the dialog that asked for expansion is closed.
	/// </summary>
	private void on_recv_users_user_max_slots_expand_weapons(HttpPacket httpPacket)
	{
		String responseString = httpPacket.Www.text;
		JSONObject responseRootJsonObject = new JSONObject(responseString);
		
		String result = String.Empty;
		if (responseRootJsonObject.GetField(ref result, "result", String.Empty) == false)
		{
			return;
		}
		
		if (result != "ok")
		{
			return;
		}
		
		
		int maxWeaponsCount = 0;
		responseRootJsonObject.GetField(ref maxWeaponsCount, "max_weapons_count", 0);
		
		UserData userData = GetUserData();
		userData.UpdateOpenedProductResult(responseRootJsonObject);
		userData.DbUserInfo.max_weapons_count = maxWeaponsCount;
		
		RefreshSlotNumberText();
		
		DialogBase dialogOfHttp = (DialogBase)httpPacket.ParamObject;
		if (dialogOfHttp != null) {
			dialogOfHttp.CloseDilaog();
		}
		
	}	
	
	
	/// <summary>
	/// Shows counts as "owned/max", for example "37/50"; the weapon count includes equipped
	/// weapons.
	/// </summary>
	private void RefreshSlotNumberText()
	{
		UserData userData = GetUserData();
		
		string weaponSlotText = userData.DbWeaponList.DbWeapons.Count.ToString() + "/" + userData.DbUserInfo.max_weapons_count.ToString();
		TextMeshSetter.SetText(transform, "TabMenuBodies/WeaponTab/WeaponNumberPlusButton/NumberText", weaponSlotText);
		
		string soulstoneSlotText = userData.DbSoulstoneList.DbSoulstones.Count.ToString() + "/" + userData.DbUserInfo.max_soulstones_count.ToString();
		TextMeshSetter.SetText(transform, "TabMenuBodies/SoulstoneTab/SoulstoneNumberPlusButton/NumberText", soulstoneSlotText);
	}
	
	
	
	/// <summary>
	/// Same three-step check as OnWeaponNumberPlusButton, using the soulstone slot rules and
	/// max_soulstones_count.
	/// </summary>
	private void OnSoulstoneNumberPlusButton(GuiButton button)
	{
		UserData userData = GetUserData();

		if (Rules.GetRules().soulstones_db_slots.SlotCapacity.max_slot_count <= userData.DbUserInfo.max_soulstones_count) {
			SpawnDialogFromHiddenPrefab("SoulstoneTab", "Dialog_SoulstoneFullSlotsPrefab", "Dialog_SoulstoneFullSlots");

			return;
		}


		int haveDiamondCount = userData.DbItemInfoList.GetItemCount("Item_Diamond");
		int requiredDiamondCount = Rules.GetRules().soulstones_db_slots.SlotCapacity.expanding_diamond_pay;
		if (haveDiamondCount < requiredDiamondCount) {

			DialogBase diaglogBase = SpawnDialogFromHiddenPrefab("SoulstoneTab", "Dialog_NotEnoughDiamondPrefab", "Dialog_NotEnoughDiamond");
			if (diaglogBase != null) {
				TextMeshSetter.SetText(diaglogBase.transform, "Price/NumberText", Rules.GetRules().soulstones_db_slots.SlotCapacity.expanding_diamond_pay.ToString());
			}

			return;
		}


		DialogBase dialogBase = SpawnDialogFromHiddenPrefab("SoulstoneTab", "Dialog_SoulstoneSlotExtentionPrefab", "Dialog_SoulstoneSlotExtention");
		if (dialogBase != null) {
			MultiLanguage.ProperLangText guideText = MultiLanguage.KeyToText(dialogBase.gameObject, "Message");
			guideText.Text = String.Format(guideText.Text, Rules.GetRules().soulstones_db_slots.SlotCapacity.expanding_slot_count, Rules.GetRules().soulstones_db_slots.SlotCapacity.max_slot_count);
			TextMeshSetter.SetText(dialogBase.transform, "MainText", guideText);
			TextMeshSetter.SetText(dialogBase.transform, "Price/NumberText", Rules.GetRules().soulstones_db_slots.SlotCapacity.expanding_diamond_pay.ToString());
		}
	}
	
	
	
	/// <summary>
	/// The extension dialog travels as ParamObject so the reply handler can close it.
	/// </summary>
	private void OnExpandSoulstoneSlotButton(DialogBase dialog)
	{
		JSONObject submitJsonObject = new JSONObject();
		
		submitJsonObject.AddField("user_id", GameInfo.GetMyUserId());
		submitJsonObject.AddField("slot_type", "soulstones");
		
		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/users/user/max_slots/expand", submitJsonObject, this.on_recv_users_user_max_slots_expand_soulstones, null, dialog);
		
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(httpPacket.gameObject);
	}
	
	
	/// <summary>
	/// Same handling as the weapon expansion reply, applied to max_soulstones_count.
	/// </summary>
	private void on_recv_users_user_max_slots_expand_soulstones(HttpPacket httpPacket)
	{
		String responseString = httpPacket.Www.text;
		JSONObject responseRootJsonObject = new JSONObject(responseString);
		
		String result = String.Empty;
		if (responseRootJsonObject.GetField(ref result, "result", String.Empty) == false)
		{
			return;
		}
		
		if (result != "ok")
		{
			return;
		}
		
		
		int maxSoulstonesCount = 0;
		responseRootJsonObject.GetField(ref maxSoulstonesCount, "max_soulstones_count", 0);
		
		UserData userData = GetUserData();
		userData.UpdateOpenedProductResult(responseRootJsonObject);
		userData.DbUserInfo.max_soulstones_count = maxSoulstonesCount;
		
		RefreshSlotNumberText();
		
		DialogBase dialogOfHttp = (DialogBase)httpPacket.ParamObject;
		if (dialogOfHttp != null) {
			dialogOfHttp.CloseDilaog();
		}
		
	}	


	/// <summary>
	/// Redraws the four slot widgets from ComposingSoulstoneSlots and computes the success chance.
	/// Each slot's old icon is removed, and the slot button gets the slot's id. Filled slots show
	/// star text and an icon, add their star level's StoneCapacity to a sum, and track the highest
	/// star. Empty slots show only Frame.
	/// </summary>
	private void RefreshComposingSoulsonesUi()
	{
		UserData userData = GetUserData();


		float starCapacitySum = 0.0f;
		int maxStarLevel = 0;
		for (int i = 0; i < ComposingSoulstoneSlots.Count; ++i)
		{

			Transform composeSoulstoneGroupSlot = TransformUtil.GetTransform(transform, "TabMenuBodies/SoulstoneTab/Composition/ComposingSoulstones/Soulstone" + i);
			if (composeSoulstoneGroupSlot == null) {
				continue;
			}



			Transform composingIconTransform = TransformUtil.GetTransform(composeSoulstoneGroupSlot, "IconSlot/Icon");
			if (composingIconTransform != null) {
				// Unparented before the deferred Destroy so that the lookup of "IconSlot/Icon" on
				// the next redraw does not find the old icon.
				composingIconTransform.parent = null;
				Destroy(composingIconTransform.gameObject);
			}


			ulong soulstoneId = ComposingSoulstoneSlots[i];
			
			GuiButton guiButton = composeSoulstoneGroupSlot.gameObject.GetComponent<GuiButton>();
			guiButton.UserExtendId = soulstoneId.ToString();

			if (soulstoneId != 0) {
				
				DbSoulstone selectedSoulstone = userData.DbSoulstoneList.FindSoulstone(soulstoneId);
				if (selectedSoulstone == null) {
					continue;
				}

				GameObjectActiveSetter.SetActiveChildren(composeSoulstoneGroupSlot, true);
				GameObjectActiveSetter.SetActive(composeSoulstoneGroupSlot, "Star", true);
				TextMeshSetter.SetText(composeSoulstoneGroupSlot, "Star/NumberText", selectedSoulstone.star_level.ToString());

				GameObject icon = SpawnSoulstoneIcon(selectedSoulstone);
				icon.name = "Icon";
				if (icon != null) {
					Transform groupSlot = TransformUtil.GetTransform(composeSoulstoneGroupSlot, "IconSlot");
					LocalTransformData.AttachKeepingLocal(icon.transform, groupSlot);
					LayerUtil.SetDescendantSortingLayer(icon.transform, "Gui");
				}

				rule_soulstones_composition.StarSoulstoneCapacity starCapacity = Rules.GetRules().soulstones_composition.CapacityStarLevels.Find(x => x.StarLevel == selectedSoulstone.star_level);
				starCapacitySum += starCapacity.StoneCapacity;
				if (maxStarLevel < selectedSoulstone.star_level) {
					maxStarLevel = selectedSoulstone.star_level;
				}

			}
			else {
				GameObjectActiveSetter.SetActiveOneChildren(composeSoulstoneGroupSlot, "Frame", true);
			}
		}

		List<ulong> composablueSoulstones = ComposingSoulstoneSlots.FindAll(x => x != 0);


		rule_soulstones_composition  soulstonesComposition = Rules.GetRules().soulstones_composition;
		int probability = 0;
		if (2 <= composablueSoulstones.Count)
		{
			rule_soulstones soulstones = Rules.GetRules().soulstones;

			// Example: two star-2 stones, where entry 2 has capacity 10 and entry 3 has capacity
			// 30. The sum is 20, the excess over entry 2 is 10 and the gap to entry 3 is 20,
			// giving 0.5, which is shown as 50%. At the maximum star level, the divisor becomes
			// ToRemodelingRatio times the gap; entry maxStarLevel + 1 is read in both cases.
			float starCapacityExcess = starCapacitySum - soulstonesComposition.CapacityStarLevels[maxStarLevel].StoneCapacity;
			float starCapacityDifference = soulstonesComposition.CapacityStarLevels[(maxStarLevel + 1)].StoneCapacity - soulstonesComposition.CapacityStarLevels[maxStarLevel].StoneCapacity;

			float toRemodelingCapacity = soulstonesComposition.ToRemodelingRatio * starCapacityDifference;
			float chance = 0.0f;

			if (maxStarLevel < soulstones.MaxSoulstoneStarLevel) {
				chance = starCapacityExcess / starCapacityDifference;
			}
			else {
				chance = starCapacityExcess / toRemodelingCapacity;
			}

			probability = Mathf.Min(100, Mathf.FloorToInt(chance * 100)); // 정수 바닥값으로 표기합니다.
		}

		String probabilityText = probability.ToString() + "%";
		TextMeshSetter.SetText(transform, "TabMenuBodies/SoulstoneTab/Composition/ProbabilityText", probabilityText);


		GuiButtonSetter.SetButtonEnable(transform, "TabMenuBodies/SoulstoneTab/BottomMenu/Compose/ComposeSoulstoneButton", (2 <= composablueSoulstones.Count));

		// With no stones selected, maxStarLevel stays 0, so entry 0's costs are shown.
		int sellHonorCost = soulstonesComposition.CapacityStarLevels[maxStarLevel].CompositionHonorCost;
		int sellGoldCost = soulstonesComposition.CapacityStarLevels[maxStarLevel].CompositionGoldCost;

		TextMeshSetter.SetText(transform, "TabMenuBodies/SoulstoneTab/BottomMenu/Compose/SellHonorText", sellHonorCost.ToString());
		TextMeshSetter.SetText(transform, "TabMenuBodies/SoulstoneTab/BottomMenu/Compose/SellGoldText", sellGoldCost.ToString());

	}


	private void OnSoulstoneClassButton(GuiButton button)
	{
		// The class key here is the button's GameObject name, which must also be a child name
		// under SoulstoneTab/TabRightMenu.
		SetFocusingSoulstoneClassButton(button.name, false);
	}



	/// <summary>
	/// Switches off every grid toggle; the composition slots are left as they are.
	/// </summary>
	private void ClearSelectedSoulstonesUi()
	{
		if (SoulstoneGroupObject != null) {

			Transform groupSlot = SoulstoneGroupObject.transform.Find("Slots");
			if (groupSlot == null) {
				return;
			}

			foreach (Transform child in groupSlot) {
				GuiButtonSetter.SetSwitchedState(child, "SoulstoneButton", false);
			}

	
		}
	}


	/// <summary>
	/// In normal mode, each switched toggle matches a filled composition slot. Entering sell mode
	/// therefore clears both the toggles and the slots so that they start matched and empty.
	/// </summary>
	private void OnSellSoulstoneModeButton(GuiButton button)
	{
		SoulstoneSelectionMode = "MODE_SELL_SOULSTONE";

		ClearSelectedSoulstonesUi();

		GameObjectActiveSetter.SetActiveOneChildren(transform, "TabMenuBodies/SoulstoneTab/BottomMenu/BottomModes/MODE_SELL_SOULSTONE", true);

		// 합성창을 비워준다.

		InitComposingSoulstoneSlots();
		RefreshComposingSoulsonesUi();

	}


	/// <summary>
	/// Clones the child named iconType, for example "SmallBoxIcon", from the item's prefab and
	/// moves the clone's renderers to the Gui sorting layer. It returns null when the item or the
	/// child is missing, and the caller has to parent the result.
	/// </summary>
	public static GameObject SpawnItemIcon(String itemNameId, String iconType) 
	{

		ItemFactory factory = ItemFactory.GetFactory();

		Item item = factory.FindItem(itemNameId);
		if (item == null) {
			return null;
		}

		Transform iconTransform = item.gameObject.transform.Find(iconType);
		if (iconTransform == null) {
			return null;
		}


		GameObject spawnedIcon = (GameObject)Instantiate(iconTransform.gameObject);
		if (spawnedIcon == null) {
			return null;
		}

		LayerUtil.SetDescendantSortingLayer(spawnedIcon.transform, "Gui");

		return spawnedIcon;
	}


	/// <summary>
	/// Maps the state type to its option type and uses that enum value as an index into
	/// WeponOptionTypes.
	/// </summary>
	public MultiLanguage.ProperLangText GetWeaponParamTypeProperText(WEAPON_STATE_TYPE weaponType)
	{
		WEAPON_OPTION_TYPE optionType = WeaponStateType.ToOptionType(weaponType);

		MultiLanguage.ProperLangText rootText = MultiLanguage.ToText(gameObject, WeponOptionTypes[(int)optionType]);

		return rootText;
	}


	/// <summary>
	/// Builds the localized state name plus a value. For "int", the value is truncated: 12.7
	/// becomes " +12". For "percent", it is scaled and truncated: 0.155 becomes " +15%". Any other
	/// number type leaves just the name.
	/// </summary>
	public MultiLanguage.ProperLangText GetWeaponParamStateProperText(WEAPON_STATE_TYPE weaponType, float weaponValue)
	{
		MultiLanguage.ProperLangText resultText = MultiLanguage.CreateEmptyProperLangText();
		
		resultText.Text = MultiLangDictionary.FindText("weapon_state_" + weaponType.ToString());



		String numberType = WeaponStateType.ToNumberType(weaponType);

		if (numberType == "int") {

			resultText.Text = resultText.Text + " +" + ((int)weaponValue).ToString();

		}
		else if (numberType == "percent") {

			resultText.Text = resultText.Text + " +" + ((int)(weaponValue * 100)).ToString() + "%";

		}

		return resultText;
	}



	/// <summary>
	/// GatherWeaponOptions fills one instance per option. StateText stays null for empty sockets,
	/// and the display code shows such entries as "+0".
	/// </summary>
	public class WeaponOptionTextData // 무기 옵션 정보입니다. 고정 옵션, 가변 옵션, 소켓 옵션을 모두 처리할 수 있는 일반 형태의 정보입니다.
	{

		public COMBINE_TYPE			CombineType;

		public MultiLanguage.ProperLangText	OptionTypeText;

		public MultiLanguage.ProperLangText	StateText;

		
		public int					WeaponParamIndex; // 가변 옵션 타입

		public int					WeaponSocketIndex; // 소켓 옵션 타입

		public ulong				SocketSoulstoneId; // 소울스톤이 이미 삽입된 상태라면 소울스톤 아이디가 있습니다.


		public enum COMBINE_TYPE
		{
			DINAMIC_OPTION,
			FIXED_OPTION,
			SOCKET_OPTION,
		}
	
	}


	/// <summary>
	/// Appends options in a fixed order: the weapon's own variable params, then the fixed statuses
	/// for its star level, then one entry per socket, up to the smaller of the rule's socket count
	/// and the sockets array length. Nothing is added when the weapon prefab has no entry for its
	/// star level. A socket entry's text comes from the first param of its stone.
	/// </summary>
	public void GatherWeaponOptions(DbWeapon dbWeapon, List<WeaponOptionTextData> options)
	{
		UserData userData = GetUserData();


		WeaponFactory weaponFactory = WeaponFactory.GetFactory();

		String weaponNameId = Item_Weapon.WeaponItemNameIdToWeaponNameId(dbWeapon.item_name_id);

		WeaponInfo weaponInfo = weaponFactory.FindPrefabComponent<WeaponInfo>(weaponNameId);


		WeaponInfo.StarWeaponStatus starInfo = weaponInfo.WeaponBaseStatus.StarLevels.Find(x => x.StarLevel == dbWeapon.star_level);
		if (starInfo == null) {
			return;
		}



		for (int i = 0; i < dbWeapon.WeaponParams.Count; ++i) {

			WEAPON_STATE_TYPE weaponType = dbWeapon.WeaponParams[i].Type;
			float weaponValue = dbWeapon.WeaponParams[i].Value;

			MultiLanguage.ProperLangText weaponTypeText = GetWeaponParamTypeProperText(weaponType);
			MultiLanguage.ProperLangText weaponValueText = GetWeaponParamStateProperText(weaponType, weaponValue);

			WeaponOptionTextData dynamicOption = new WeaponOptionTextData();
			dynamicOption.CombineType = WeaponOptionTextData.COMBINE_TYPE.DINAMIC_OPTION;
			dynamicOption.OptionTypeText = weaponTypeText;
			dynamicOption.StateText = weaponValueText;
			dynamicOption.WeaponParamIndex = i;

			options.Add(dynamicOption);
		}



		for (int i = 0; i < starInfo.FixedWeaponStatus.Count; ++i) {

			WEAPON_STATE_TYPE weaponType = starInfo.FixedWeaponStatus[i].Type;
			float weaponValue = starInfo.FixedWeaponStatus[i].Value;

			MultiLanguage.ProperLangText weaponTypeText = GetWeaponParamTypeProperText(weaponType);
			MultiLanguage.ProperLangText weaponValueText = GetWeaponParamStateProperText(weaponType, weaponValue);

			WeaponOptionTextData fixedOption = new WeaponOptionTextData();
			fixedOption.CombineType = WeaponOptionTextData.COMBINE_TYPE.FIXED_OPTION;
			fixedOption.OptionTypeText = weaponTypeText;
			fixedOption.StateText = weaponValueText;

			options.Add(fixedOption);

		}



		int soulstoneSocketCount = Rules.GetRules().weapons_weapon_options.GetSocketCount(dbWeapon.star_level);

		for (int i = 0; i < soulstoneSocketCount && i < dbWeapon.sockets.Length; ++i) {

			MultiLanguage.ProperLangText surceText = MultiLanguage.ToText(gameObject, SocketTypeText);
			MultiLanguage.ProperLangText valueText = null;


			ulong soulstoneId = dbWeapon.sockets[i];
			if (soulstoneId != 0) {

				DbSoulstone dbSoulstone = userData.DbSoulstoneList.DbSoulstones.Find(x => x.soulstone_id == soulstoneId);
				if (dbSoulstone != null) {
					if (0 < dbSoulstone.SoulstoneParams.Count) {

						WeaponInfo.WeaponState soulstoneParam = dbSoulstone.SoulstoneParams[0];
						valueText = GetWeaponParamStateProperText(soulstoneParam.Type, soulstoneParam.Value);
					}
				}
			}

			WeaponOptionTextData socketOption = new WeaponOptionTextData();
			socketOption.CombineType = WeaponOptionTextData.COMBINE_TYPE.SOCKET_OPTION;
			socketOption.OptionTypeText = surceText;
			socketOption.StateText = valueText;
			socketOption.WeaponSocketIndex = i;
			socketOption.SocketSoulstoneId = soulstoneId;

			options.Add(socketOption);
		}
	}





	/// <summary>
	/// Fills one weapon line: icon, star, holder portrait or empty frame, visible action buttons,
	/// attack stats, option rows, socket icons and button ids. Attack speed is shown as 1 plus the
	/// stored value, so 0.25 displays 1.25. The early return on a missing star entry also skips the
	/// option rows, the sockets and the button ids.
	/// </summary>
	public void SetWeaponInfo(Transform weaponTransform, DbWeapon dbWeapon)
	{
		UserData userData = GetUserData();


		int enableStarLevel = Rules.GetRules().weapons_weapon_options.RemodelingValuesEntryStarLevel;


		ItemFactory itemFactory = ItemFactory.GetFactory();

		Item_Weapon item = itemFactory.FindPrefabComponent<Item_Weapon>(dbWeapon.item_name_id);




		MultiLanguage.ProperLangText itemNameText = item.GetItemNameText();

		WeaponFactory weaponFactory = WeaponFactory.GetFactory();

		String weaponNameId = Item_Weapon.WeaponItemNameIdToWeaponNameId(dbWeapon.item_name_id);

		WeaponInfo weaponInfo = weaponFactory.FindPrefabComponent<WeaponInfo>(weaponNameId);



		GameObject iconObject = SpawnItemIcon(dbWeapon.item_name_id, "SmallBoxIcon");
		if (iconObject != null) {
			Transform groupSlot = weaponTransform.Find("WeaponIcon/Weapon/WeaponIconSlot");
			LocalTransformData.AttachKeepingLocal(iconObject.transform, groupSlot);
			LayerUtil.SetDescendantSortingLayer(iconObject.transform, "Gui");
		}


		TextMeshSetter.SetText(weaponTransform, "WeaponIcon/Weapon/Star/NumberText", dbWeapon.star_level.ToString());


		DbCharacterInfo itorCharacter = userData.DbCharacterInfoList.DbCharacterInfos.Find(x => x.weapon_id == dbWeapon.weapon_id);

		if (itorCharacter != null) {
			TextMeshSetter.SetText(weaponTransform, "BasicWeaponInfo/Character/Star/NumberText", itorCharacter.star_level.ToString());
			GameObject iconObject2 = GuiCharacterSpawner.SpawnCharacterHeadIcon(itorCharacter.CharacterInfoName, itorCharacter.star_level);
			LocalTransformData.AttachKeepingLocal(iconObject2.transform, TransformUtil.GetTransform(weaponTransform, "BasicWeaponInfo/Character/CharacterIconSlot"));
		}
		else {
			GameObjectActiveSetter.SetActiveChildren(weaponTransform, "BasicWeaponInfo/Character", false);
			GameObjectActiveSetter.SetActive(weaponTransform, "BasicWeaponInfo/Character/CharacterFrame", true);
		}

		// The weapon counts as equipped only when it is held by the current character, so an
		// unheld weapon, or one held by someone else, shows the equip button instead of detach.
		bool itorCharacterEquipped = (CurrentCharacterInfo == itorCharacter) && (itorCharacter != null);

		// Remodeling is offered from the rule's entry star level upward.
		GameObjectActiveSetter.SetActive(weaponTransform, "ExpandedWeaponInfo/WeaponRemodelingButton", (enableStarLevel <= dbWeapon.star_level));
		GameObjectActiveSetter.SetActive(weaponTransform, "ExpandedWeaponInfo/WeaponEquipButton", (itorCharacterEquipped == false));
		GameObjectActiveSetter.SetActive(weaponTransform, "ExpandedWeaponInfo/WeaponDetachButton", ((itorCharacterEquipped) ? true : false));


	
		TextMeshSetter.SetText(weaponTransform, "BasicWeaponInfo/WeaponNameText", itemNameText);

		WeaponInfo.StarWeaponStatus starInfo = weaponInfo.WeaponBaseStatus.StarLevels.Find(x => x.StarLevel == dbWeapon.star_level);
		if (starInfo == null) {
			return;
		}

		WeaponInfo.WeaponState atkPowerType = starInfo.WeaponStatus.Find(x => x.Type == WEAPON_STATE_TYPE.Pw);
		WeaponInfo.WeaponState atkSpeedType = starInfo.WeaponStatus.Find(x => x.Type == WEAPON_STATE_TYPE.As);

		if (atkPowerType != null) {
			TextMeshSetter.SetText(weaponTransform, "BasicWeaponInfo/AtttackPowerText", atkPowerType.Value.ToString());
		}

		if (atkSpeedType != null) {
			TextMeshSetter.SetText(weaponTransform, "BasicWeaponInfo/AttackSpeedText", (1f + atkSpeedType.Value).ToString());
		}


		List<WeaponOptionTextData> options = new List<WeaponOptionTextData>();
		GatherWeaponOptions(dbWeapon, options);


		GameObjectActiveSetter.SetActiveChildren(weaponTransform, "SelectedWeaponInfo/Options", false);
		GameObjectActiveSetter.SetActiveChildren(weaponTransform, "SelectedWeaponInfo/Sockets", false);

		// SelectedWeaponInfo numbers stat options and socket options separately, while
		// ExpandedWeaponInfo lists everything in one run. Example: two variable, one fixed and two
		// socket options fill Options/Option0 to Option2 and Sockets/Option0 to Option1 in the
		// first, and Option0 to Option4 in the second.
		int optionIndex = 0;
		int socketIndex = 0;


		foreach (var option in options)
		{
			if (option.CombineType == WeaponOptionTextData.COMBINE_TYPE.DINAMIC_OPTION || option.CombineType == WeaponOptionTextData.COMBINE_TYPE.FIXED_OPTION) {
				int iterator = optionIndex;
				GameObjectActiveSetter.SetActive(weaponTransform, "SelectedWeaponInfo/Options/Option" + iterator, true);
				TextMeshSetter.SetText(weaponTransform, "SelectedWeaponInfo/Options/Option" + iterator + "/Type", option.OptionTypeText);

				if (option.StateText == null) {
					TextMeshSetter.SetText(weaponTransform, "SelectedWeaponInfo/Options/Option" + iterator + "/Value", "+0");
				}
				else {
					TextMeshSetter.SetText(weaponTransform, "SelectedWeaponInfo/Options/Option" + iterator + "/Value", option.StateText);
				}

				++optionIndex;
			}
			else if (option.CombineType == WeaponOptionTextData.COMBINE_TYPE.SOCKET_OPTION) {
				int iterator = socketIndex;
				GameObjectActiveSetter.SetActive(weaponTransform, "SelectedWeaponInfo/Sockets/Option" + iterator, true);
				TextMeshSetter.SetText(weaponTransform, "SelectedWeaponInfo/Sockets/Option" + iterator + "/Type", option.OptionTypeText);

				if (option.StateText == null) {
					TextMeshSetter.SetText(weaponTransform, "SelectedWeaponInfo/Sockets/Option" + iterator + "/Value", "+0");
				}
				else {
					TextMeshSetter.SetText(weaponTransform, "SelectedWeaponInfo/Sockets/Option" + iterator + "/Value", option.StateText);
				}

				++socketIndex;
			}
		}
		

		GameObjectActiveSetter.SetActiveChildren(weaponTransform, "ExpandedWeaponInfo/Options", false);

		for (int i = 0; i < options.Count; ++i) 
		{
			WeaponOptionTextData option = options[i];

			GameObjectActiveSetter.SetActive(weaponTransform, "ExpandedWeaponInfo/Options/Option" + i, true);
			TextMeshSetter.SetText(weaponTransform, "ExpandedWeaponInfo/Options/Option" + i + "/Type", option.OptionTypeText);

			if (option.StateText == null) {
				TextMeshSetter.SetText(weaponTransform, "ExpandedWeaponInfo/Options/Option" + i + "/Value", "+0");
			}
			else {
				TextMeshSetter.SetText(weaponTransform, "ExpandedWeaponInfo/Options/Option" + i + "/Value", option.StateText);
			}
		}


		GameObjectActiveSetter.SetActiveChildren(weaponTransform, "BasicWeaponInfo/Soulstones", false);

		// Socket widgets follow the rule count for the star level. A widget whose index is past
		// the sockets array stays active with its template contents, and an empty socket shows
		// only its frame.
		int currentSoulstoneSocketCount = Rules.GetRules().weapons_weapon_options.GetSocketCount(dbWeapon.star_level);
		for (int i = 0; i < currentSoulstoneSocketCount; ++i) {

			GameObjectActiveSetter.SetActive(weaponTransform, "BasicWeaponInfo/Soulstones/Soulstone" + i, true);

			if (i < dbWeapon.sockets.Length) {
				ulong soulstoneId = dbWeapon.sockets[i];
				if (soulstoneId != 0) {

					DbSoulstone itorSoulstone = userData.DbSoulstoneList.DbSoulstones.Find(x => x.soulstone_id == soulstoneId);
					GameObject scaledSoulstoneIconObject = SpawnScaledSoulstoneIcons(itorSoulstone);
					if (scaledSoulstoneIconObject == null) {
						continue;
					}


					Transform soulstoneIconSlot = TransformUtil.GetTransform(weaponTransform, "BasicWeaponInfo/Soulstones/Soulstone" + i + "/SoulstoneIconSlot");
					LocalTransformData.AttachKeepingLocal(scaledSoulstoneIconObject.transform, soulstoneIconSlot);

					TextMeshSetter.SetText(weaponTransform, "BasicWeaponInfo/Soulstones/Soulstone" + i + "/Star/NumberText", itorSoulstone.star_level.ToString());
				}
				else {
					GameObjectActiveSetter.SetActiveChildren(weaponTransform, "BasicWeaponInfo/Soulstones/Soulstone" + i, false);
					GameObjectActiveSetter.SetActive(weaponTransform, "BasicWeaponInfo/Soulstones/Soulstone" + i + "/SoulstoneFrame", true);
				}
			}
		}



		// 아이디 기입
		GuiButton basicButton = TransformUtil.GetComponent<GuiButton>(weaponTransform, "State/Normal/WeaponBasicButton");
		GuiButton remodelingButton = TransformUtil.GetComponent<GuiButton>(weaponTransform, "ExpandedWeaponInfo/WeaponRemodelingButton");
		GuiButton equipButton = TransformUtil.GetComponent<GuiButton>(weaponTransform, "ExpandedWeaponInfo/WeaponEquipButton");
		GuiButton detachButton = TransformUtil.GetComponent<GuiButton>(weaponTransform, "ExpandedWeaponInfo/WeaponDetachButton");
		GuiButton selectionButton = TransformUtil.GetComponent<GuiButton>(weaponTransform, "State/Selection/WeaponSelectionButton");

		// Every line button carries the weapon id as a string; the handlers parse it back with
		// ulong.TryParse.
		String weaponIdString = dbWeapon.weapon_id.ToString();

		basicButton.UserExtendId = weaponIdString;
		remodelingButton.UserExtendId = weaponIdString;
		equipButton.UserExtendId = weaponIdString;
		detachButton.UserExtendId = weaponIdString;
		selectionButton.UserExtendId = weaponIdString;


		// In decompose mode, a rebuilt line starts in the Selection state with only basic info,
		// which matches what OnDecompositionModeButton sets.
		if (WeaponSelectionMode == "MODE_DECOMPOSE_WEAPON")
		{
			GameObjectActiveSetter.SetActiveOneChildren(weaponTransform, "State/Selection", true);
			GameObjectActiveSetter.SetActive(weaponTransform, "BasicWeaponInfo", true);
			GameObjectActiveSetter.SetActive(weaponTransform, "ExpandedWeaponInfo", false);
			GameObjectActiveSetter.SetActive(weaponTransform, "ExpandedWeaponInfo", false);
			GameObjectActiveSetter.SetActive(weaponTransform, "SelectedWeaponInfo", false);

		}

	}



	/// <summary>
	/// Places the new list at the weapon scroller's top-left and scrolls to the selected weapon.
	/// </summary>
	private void SpawnWeaponGroup(String weaponClassType, ulong selectedWeaponId)
	{
		Vector3	weaponGroupPosition = TouchScroller_Weapon.GetLeftTopPosition();

		SpawnWeaponGroup(weaponClassType, selectedWeaponId, weaponGroupPosition, true);
	}

	
	
	/// <summary>
	/// Replaces the weapon list: the old group is destroyed, a new group is placed at
	/// weaponGroupPosition, and its scroll region is enabled. Lines are stacked in sorted order for
	/// weapons matching the class, where "all" matches every class. The selected weapon's line gets
	/// the expanded height. Example: with heights -100 and -250 and the second of three lines
	/// selected, the lines sit at 0, -100 and -350, the scroll size is 450 and the scroll point y
	/// becomes 100.
	/// </summary>
	private void SpawnWeaponGroup(String weaponClassType, ulong selectedWeaponId, Vector3 weaponGroupPosition, bool relocateToSelectedWeapon)
	{

		if (WeaponGroupObject != null) {
			Destroy(WeaponGroupObject);
			WeaponGroupObject = null;
		}


		WeaponGroupObject = SpawnHiddenPrefab("WeaponTab", "WeaponGroupPrefab", "WeaponGroup");


		WeaponGroupObject.transform.position = weaponGroupPosition;


		if (WeaponGroupObject == null) {
			return;
		}

		GuiRegionManager.ActiveRegion(TouchScroller_Weapon.PanelRegion, true);


		ItemFactory itemFactory = ItemFactory.GetFactory();
		WeaponFactory weaponFactory = WeaponFactory.GetFactory();
		UserData userData = GetUserData();
		int lineCount = 0;
		float yShift = 0;


		Transform groupSlot = TransformUtil.GetTransform(WeaponGroupObject.transform, "Slots");


		float selectedWeaponLineShift = 0;

		// Sorting runs on a copy, so the stored weapon order in UserData is not changed.
		List<DbWeapon> sortedWeapons = new List<DbWeapon>(userData.DbWeaponList.DbWeapons);

		DbObjectSortingUtil.SortWeapons(sortedWeapons, false);

		for (int i = 0; i < sortedWeapons.Count; ++i)
		{
			DbWeapon dbWeapon = sortedWeapons[i];

			Item_Weapon weaponItem = itemFactory.FindPrefabComponent<Item_Weapon>(dbWeapon.item_name_id);


            String weaponNameId = Item_Weapon.WeaponItemNameIdToWeaponNameId(dbWeapon.item_name_id);
            WeaponInfo weaponInfo = weaponFactory.FindPrefabComponent<WeaponInfo>(weaponNameId);


			if (weaponItem == null) {
				continue;
			}

			if (weaponClassType != "all" && weaponInfo.WeaponClassType.ToString() != weaponClassType) {
				continue;
			}

			WeaponInfo.StarWeaponStatus starInfo = weaponInfo.WeaponBaseStatus.StarLevels.Find(xx => xx.StarLevel == dbWeapon.star_level);
			if (starInfo == null) {
				continue;
			}


			GameObject weaponLine = SpawnHiddenPrefab("WeaponTab", "WeaponInfoLinePrefab", "WeaponInfoLine");
			if (weaponLine == null) {
				return;
			}

			// Stores the weapon id on the line; RefreshWeapnLinePositions and RefreshWeaponTab
			// read it back.
			GuiValueObject guiValue = weaponLine.AddComponent<GuiValueObject>();
			guiValue.ValueString = dbWeapon.weapon_id.ToString();


			// The index i is the position in the sorted list, so filtered-out weapons leave gaps
			// in these names.
			weaponLine.name = "weapon_" + i;

			GameObjectActiveSetter.SetActive(weaponLine.transform, true);


			bool weaponIsSelectedOne = (dbWeapon.weapon_id == selectedWeaponId);


			Vector3 position = new Vector3(0, yShift, 0);
			if (weaponIsSelectedOne) {
				selectedWeaponLineShift = yShift;

				yShift += WeaponIntervalExpanded.y;

				// Equipping needs a chosen character, so the selected line's equip button stays
				// disabled without one.
				GuiButtonSetter.SetButtonEnable(weaponLine.transform, "ExpandedWeaponInfo/WeaponEquipButton", (CurrentCharacterInfo == null) ? false : true);
			}
			else {
				yShift += WeaponInterval.y;
			}


			LeftTopUi lineUi = weaponLine.GetComponent<LeftTopUi>();
			lineUi.SetPivotPositionAt(position);
			

			LocalTransformData.AttachKeepingLocal(weaponLine.transform, groupSlot);


			SetWeaponInfo(weaponLine.transform, dbWeapon);


			// In decompose mode, SetWeaponInfo has already put the line into its selection state,
			// so the expand and collapse step is skipped.
			if (WeaponSelectionMode == "MODE_NORMAL") {
				ExpandWeaponLine(weaponLine.transform, (dbWeapon.weapon_id == selectedWeaponId));
			}

		}


		if (relocateToSelectedWeapon && selectedWeaponId != 0) {
			Vector3 scrollingPoint = TouchScroller_Weapon.GetScrollingPoint();
			scrollingPoint.y = -selectedWeaponLineShift;
			TouchScroller_Weapon.SetScrollingPoint(scrollingPoint);
		}

		if (TouchScroller_Weapon != null) {
			TouchScroller_Weapon.SetScrollingSize(Mathf.Abs(yShift));
		}

		RefreshTouchScrollerComponent();


	}


	/// <summary>
	/// Overload that also resets the grid's scroll point and velocity.
	/// </summary>
	private void SpawnSoulstoneGroup(String soulstoneClassType)
	{
		SpawnSoulstoneGroup(soulstoneClassType, true);
	}


	/// <summary>
	/// Rebuilds the grid from a sorted copy of the soulstones, leaving out every stone set in a
	/// weapon socket and, unless the class is "all", every stone whose first param maps to a
	/// different option type. With no soulstones at all it returns before spawning, so neither the
	/// grid nor the scroll size is updated.
	/// </summary>
	private void SpawnSoulstoneGroup(String soulstoneClassType, bool resetPosition)
	{
		if (SoulstoneGroupObject != null) {
			Destroy(SoulstoneGroupObject);
		}


		UserData userData = GetUserData();

		if (userData.DbSoulstoneList.DbSoulstones.Count <= 0) {
			return;
		}



		List<DbSoulstone> sortedSoulstones = new List<DbSoulstone>(userData.DbSoulstoneList.DbSoulstones);

		DbObjectSortingUtil.SortSoulstones(sortedSoulstones, false);


		// Each non-zero socket id removes one matching stone from the copy, so socketed stones
		// never appear in the grid.
		foreach (DbWeapon weapon in userData.DbWeaponList.DbWeapons)
		{
			for (int i = 0; i < weapon.sockets.Length; ++i)
			{
				if (weapon.sockets[i] == 0) {
					continue;
				}

				int removingIndex = sortedSoulstones.FindIndex(x => x.soulstone_id == weapon.sockets[i]);
				if (removingIndex == -1) {
					continue;
				}

				sortedSoulstones.RemoveAt(removingIndex);
			}
		}


		SoulstoneGroupObject = SpawnHiddenPrefab("SoulstoneTab", "SoulstoneGroupPrefab", "SoulstoneGroup");

		if (SoulstoneGroupObject == null) {
			return;
		}

		GuiRegionManager.ActiveRegion(TouchScroller_Soulstone.PanelRegion, true);

		Transform groupSlot = SoulstoneGroupObject.transform.Find("Slots");

		int validSoulstoneCount = 0;
		for (int i = 0; i < sortedSoulstones.Count; ++i)
		{
			DbSoulstone soulstone = sortedSoulstones[i];

			// Stones without params are logged and skipped without taking a grid cell.
			if (soulstone.SoulstoneParams.Count <= 0) {
				CDebug.Log("Error!!! No parameter soulstone:" + soulstone.soulstone_id);
			}
			else {

				if (soulstoneClassType != "all")
				{
					WeaponInfo.WeaponState weaponState = soulstone.SoulstoneParams[0];
					WEAPON_STATE_TYPE weaponType = weaponState.Type;

					if (WeaponStateType.ToOptionType(weaponType).ToString() != soulstoneClassType) {
						continue;
					}
				}
			
	
				GameObject spawnedSoulstone = SpawnSoulstone(soulstone);
				if (spawnedSoulstone == null) {
					continue;
				}


				// Example: with 3 columns, the eighth valid stone (k = 7) goes to column 1, row 2,
				// at (SoulstoneInterval.x, 2 * SoulstoneInterval.y).
				int horizontalIndex = validSoulstoneCount % HorizontalSoulstoneCount;
				int VerticalIndex = validSoulstoneCount / HorizontalSoulstoneCount;

				Vector3 spawnPosition = new Vector3(horizontalIndex * SoulstoneInterval.x, VerticalIndex * SoulstoneInterval.y, 0);
				
				LeftTopUi lineUi = spawnedSoulstone.GetComponent<LeftTopUi>();
				lineUi.SetPivotPositionAt(spawnPosition);
								

				LocalTransformData.AttachKeepingLocal(lineUi.transform, groupSlot);


				++validSoulstoneCount;
				
				
			}

		}


		if (TouchScroller_Soulstone != null) {
			int totalSoulstonesCount = validSoulstoneCount;

			// The row count rounds up: 7 stones in 3 columns make 3 rows, giving a scroll size of
			// |3 * SoulstoneInterval.y|.
			int virtualScrollingLine = totalSoulstonesCount / HorizontalSoulstoneCount;

			if (0 < totalSoulstonesCount % HorizontalSoulstoneCount) {
				virtualScrollingLine++;
			}


			TouchScroller_Soulstone.SetScrollingSize(Mathf.Abs(virtualScrollingLine * SoulstoneInterval.y));


			if (resetPosition)
			{
				TouchScroller_Soulstone.ResetScrollingPoint();
				TouchScroller_Soulstone.ResetScrollingVelocity();
			}

		}

		RefreshTouchScrollerComponent();

	}




	/// <summary>
	/// Uses the first param's state type for the localized name and wraps it in the color text
	/// found for that type's option type. Returns an empty string for a stone without params.
	/// </summary>
	public static String GetSoulstoneTypeText(DbSoulstone soulstone)
	{

		if (soulstone.SoulstoneParams.Count <= 0) {
			return String.Empty;
		}



		WeaponInfo.WeaponState weaponState = soulstone.SoulstoneParams[0];

		WEAPON_STATE_TYPE weaponType = weaponState.Type;
		WEAPON_OPTION_TYPE weaponOptionType = WeaponStateType.ToOptionType(weaponType);
		String resultString = MultiLangDictionary.FindText("weapon_state_" + weaponType.ToString());


		String colorString = StringDictionary.FindText("weapon_state_option_color_" + weaponOptionType.ToString());
		resultString = WeaponSocketCombineMenu.AddColorToRichText(colorString, resultString);

		return resultString;
	}


	/// <summary>
	/// Returns "+" followed by the first param's value formatted for its type, or an empty string
	/// when the stone has no params.
	/// </summary>
	public static String GetSoulstoneValueText(DbSoulstone soulstone)
	{

		if (soulstone.SoulstoneParams.Count <= 0) {
			return String.Empty;
		}



		WeaponInfo.WeaponState weaponState = soulstone.SoulstoneParams[0];

		WEAPON_STATE_TYPE weaponType = weaponState.Type;

		String valueText = "+" + WeaponStateType.ToWeaponValueString(weaponType, weaponState.Value);

		return valueText;

	}


	/// <summary>
	/// Returns null for a stone without params or when the template is missing. The
	/// SoulstoneButton's UserExtendId receives the stone id, which every selection handler parses.
	/// The new mark shows only for the last composed stone.
	/// </summary>
	private GameObject SpawnSoulstone(DbSoulstone soulstone)
	{

		if (soulstone.SoulstoneParams.Count <= 0) {
			return null;
		}



		GameObject listLine = SpawnHiddenPrefab("SoulstoneTab", "SoulstonePrefabs", "Soulstone");
		if (listLine == null) {
			return null;
		}




		String typeText = GetSoulstoneTypeText(soulstone);
		String valueText = GetSoulstoneValueText(soulstone);




		TextMeshSetter.SetText(listLine.transform, "SoulstoneInfo/TypeText", typeText);
		TextMeshSetter.SetText(listLine.transform, "SoulstoneInfo/ValueText", valueText);

		GuiButtonSetter.SetButtonUserExtendedId(TransformUtil.GetGameObject(listLine.transform, "SoulstoneButton"), soulstone.soulstone_id.ToString());
		
		
		TextMeshSetter.SetText(listLine.transform, "SoulstoneInfo/SoulstoneFrame/Star/NumberText", soulstone.star_level.ToString());

		GameObject iconObject = SpawnSoulstoneIcon(soulstone);
		if (iconObject != null) {
			Transform groupSlot = TransformUtil.GetTransform(listLine.transform, "SoulstoneInfo/SoulstoneFrame/SoulstoneIconSlot");
			LocalTransformData.AttachKeepingLocal(iconObject.transform, groupSlot);
			LayerUtil.SetDescendantSortingLayer(iconObject.transform, "Gui");
		}

		GameObjectActiveSetter.SetActive(listLine.transform, "SoulstoneInfo/SoulstoneFrame/NewMarkIcon", (soulstone.soulstone_id == LastComposedSoulstoneId));

		return listLine;

	}


	/// <summary>
	/// Turns off the three scroll regions by name and destroys the three lists before the base
	/// cleanup.
	/// </summary>
	protected override void DestroyAllMenuObjects()
	{
		GuiRegionManager.ActiveRegion("EquipmentMenuCharacterScrollButton", false);
		GuiRegionManager.ActiveRegion("EquipmentMenuWeaponScrollButton", false);
		GuiRegionManager.ActiveRegion("EquipmentMenuSoulstoneScrollButton", false);


		if (CharacterGroupObject != null) {
			Destroy(CharacterGroupObject);
		}

		if (WeaponGroupObject != null) {
			Destroy(WeaponGroupObject);
		}

		if (SoulstoneGroupObject != null) {
			Destroy(SoulstoneGroupObject);
		}

		base.DestroyAllMenuObjects();
	}


	/// <summary>
	/// On deactivation, registers the three list roots and the three scroll regions with the base
	/// backup calls before the base call deactivates the menu.
	/// </summary>
	public override void SetActiveMenu(bool activeMenu)
	{
		if (!activeMenu)
		{
			BackupActiveObject(CharacterGroupObject);
			BackupActiveObject(WeaponGroupObject);
			BackupActiveObject(SoulstoneGroupObject);


			BackupRegion("EquipmentMenuCharacterScrollButton");
			BackupRegion("EquipmentMenuWeaponScrollButton");
			BackupRegion("EquipmentMenuSoulstoneScrollButton");

		}

		base.SetActiveMenu(activeMenu);
	}



	/// <summary>
	/// Collects the switched decomposition toggles. For each weapon still in user data, it adds the
	/// id to "weapons" and, when a character holds it, that character's id to "characters". Nothing
	/// is sent when no weapon is selected; the id list goes with the packet for the reply.
	/// </summary>
	private void OnWeaponSellConfirmDialog()
	{
		if (WeaponGroupObject == null) {
			return;
		}

		UserData userData = GetUserData();

		Transform groupSlot = WeaponGroupObject.transform.Find("Slots");
		if (groupSlot == null) {
			return;
		}


		JSONObject summitJson = new JSONObject();
		
		JSONObject weaponIds = new JSONObject(JSONObject.Type.ARRAY);
		JSONObject characterIds = new JSONObject(JSONObject.Type.ARRAY);

		summitJson.AddField("weapons", weaponIds);
		summitJson.AddField("characters", characterIds);


		List<ulong> selectedWeaponIds = new List<ulong>();
		
		
		foreach (Transform weaponLine in groupSlot)
		{
			GuiButton weaponButton = TransformUtil.GetComponent<GuiButton>(weaponLine, "State/Selection/WeaponSelectionButton");
			if (weaponButton == null) {
				continue;
			}
			
			if (weaponButton.ButtonIsSwitched) {
				ulong weaponId = 0;
				if (ulong.TryParse(weaponButton.UserExtendId, out weaponId) == false) {
					continue;
				}


				DbWeapon dbWeapon = userData.DbWeaponList.DbWeapons.Find(x => x.weapon_id == weaponId);
				if (dbWeapon == null) {
					continue;
				}


				weaponIds.Add(weaponId);
				selectedWeaponIds.Add(weaponId);


				DbCharacterInfo characterInfoOfWeapon = userData.DbCharacterInfoList.DbCharacterInfos.Find(x => x.weapon_id == weaponId);
				if (characterInfoOfWeapon != null) {
					characterIds.Add(characterInfoOfWeapon.character_id);
				}
				

			}

		}


		if (selectedWeaponIds.Count <= 0) {
			return;
		}


		summitJson.AddField("user_id", GameInfo.GetMyUserId());


		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/weapons/sell", summitJson, this.on_recv_weapons_sell, null, selectedWeaponIds);
		
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(httpPacket.gameObject);

	}



	/// <summary>
	/// Acts only when result is "ok" and selling_result is present. The item list is replaced, each
	/// sold weapon is removed, and its holder's weapon_id is cleared.
	/// </summary>
	private void on_recv_weapons_sell(HttpPacket httpPacket)
	{
		JSONObject jsonObject = new JSONObject(httpPacket.Www.text);

		String resultString = String.Empty;
		jsonObject.GetField(ref resultString, "result", String.Empty);
		if (resultString != "ok") {
			return;
		}


		JSONObject sellingResultObject = jsonObject.GetField("selling_result");
		if (sellingResultObject == null) {
			return;
		}


		JSONObject updatedItemList = sellingResultObject.GetField("updated_items");
		JSONObject singleObject = JsonQueryParser.ArrayToSingleObject(updatedItemList);


		UserData userData = GetUserData();


		if (singleObject != null) {
			userData.DbItemInfoList.DbItemInfos = GameLogIn.ReceiveItems(singleObject);
		}


		List<ulong> sellingWeaponIds = (List<ulong>)httpPacket.ParamObject;

		foreach (ulong sellingWeaponId in sellingWeaponIds)
		{
			int searchedWeaponIndex = userData.DbWeaponList.DbWeapons.FindIndex(x => x.weapon_id == sellingWeaponId);
			if (searchedWeaponIndex == -1) {
				continue;
			}

			userData.DbWeaponList.DbWeapons.RemoveAt(searchedWeaponIndex);


			// 무기를 장착한 캐릭터는 장착 무기 정보를 초기화 합니.

			DbCharacterInfo findCharacterInfo = userData.DbCharacterInfoList.DbCharacterInfos.Find(x => x.weapon_id == sellingWeaponId);
			if (findCharacterInfo != null) {
				findCharacterInfo.weapon_id = 0;

			}
		}


		// RefreshUi rebuilds the list while still in decompose mode, so lines spawn in the
		// selection state; ChangeToNormalModeFromSellingWeapons then turns them back to normal.
		RefreshUi();


		ChangeToNormalModeFromSellingWeapons();

	}



	/// <summary>
	/// Ignores presses. The dialog is identified by DialogId, and only its OkButton starts the
	/// action; any released button, Cancel included, then closes the dialog.
	/// </summary>
	private void OnDialogButton(DialogBase dialog, GuiButton guiButton, bool buttonDown)
	{
		if (buttonDown) {
			return;
		}


		if (dialog.DialogId == "WeaponSellConfirmDialog") {
			if (guiButton.ButtonId == "OkButton") {
				OnWeaponSellConfirmDialog();
			}
		}
		else if (dialog.DialogId == "Dialog_WeaponSlotExtention") {
			if (guiButton.ButtonId == "OkButton") {
				OnExpandWeaponSlotButton(dialog);
			}
		}
		else if (dialog.DialogId == "Dialog_SoulstoneSlotExtention") {
			if (guiButton.ButtonId == "OkButton") {
				OnExpandSoulstoneSlotButton(dialog);
			}
		}
		else if (dialog.DialogId == "Dialog_ConfirmSoulstoneComposing") {
			if (guiButton.ButtonId == "OkButton") {
				OnComposeSoulstone();
			}
		}
		else if (dialog.DialogId == "Dialog_ConfirmSoulstoneSelling") {
			if (guiButton.ButtonId == "OkButton") {
				OnSellSoulstones();
			}
		}

		dialog.CloseDilaog();

	}




	/// <summary>
	/// Button presses from inside a scroller arrive here; only releases are forwarded to OnButton.
	/// </summary>
	private void OnTouchScrollerButton(TouchScroller touchScroller, GuiButton button, bool buttonDown, System.Object paramObject)
	{
		if (buttonDown) {
			return;
		}

		OnButton(button, buttonDown, paramObject);
	}


	/// <summary>
	/// Overload that rebuilds without scrolling to any character.
	/// </summary>
	private void SpawnCharacters(String classType)
	{
		SpawnCharacters(classType, 0);
	}


	/// <summary>
	/// Switches off the panel regions of whichever scrollers exist.
	/// </summary>
	private void ResetAllScrollRegions()
	{
		if (TouchScroller_Character != null) {
			GuiRegionManager.ActiveRegion(TouchScroller_Character.PanelRegion, false);
		}

		if (TouchScroller_Weapon != null) {
			GuiRegionManager.ActiveRegion(TouchScroller_Weapon.PanelRegion, false);
		}
		if (TouchScroller_Soulstone != null) {
			GuiRegionManager.ActiveRegion(TouchScroller_Soulstone.PanelRegion, false);
		}
	}


	/// <summary>
	/// Rebuilds the character list from the user's characters, keeping those of the class ("all"
	/// keeps every class) and leaving out creatures. Line k goes to y = CharacterLineInterval * k.
	/// Example: with an interval of -120, the fourth line sits at -360, and focusing it sets the
	/// scroll point y to 360. The region is enabled only in normal weapon mode.
	/// </summary>
	private void SpawnCharacters(String classType, ulong relocatingCharacterId)
	{
		if (CharacterGroupObject != null) {
			Destroy(CharacterGroupObject);
		}


		CharacterGroupObject = SpawnHiddenPrefab("WeaponTab", "CharacterGroupPrefab", "CharacterGroup");
		CharacterGroupObject.transform.position = TouchScroller_Character.GetLeftTopPosition();

		GuiRegionManager.ActiveRegion(TouchScroller_Character.PanelRegion, (WeaponSelectionMode == "MODE_NORMAL"));


		UserData userData = GetUserData();

		List<DbCharacterInfo> sortedCharacters = userData.DbCharacterInfoList.DbCharacterInfos;
		DbObjectSortingUtil.SortCharacters(sortedCharacters, false);



		int characterCount = 0;
		float relocatingPositionY = 0;
		for (int i = 0; i < sortedCharacters.Count; ++i)
		{
			DbCharacterInfo dbCharacterInfo = sortedCharacters[i];
			if (classType != "all" && dbCharacterInfo.PrefabCharacterInfo.ClassType.ToString() != classType) {
				continue;
			}

			if (dbCharacterInfo.PrefabCharacterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE) {
				continue;
			}


			GameObject characterLine = SpawnCharacterLine(dbCharacterInfo);
			

			LeftTopUi characterLineUi = characterLine.GetComponent<LeftTopUi>();
			
			// 캐릭터 세로 간격 정렬을 위해 TransformUtil.MoveChildVerticalLeftTop를 사용하지 않고 수동 정렬 합니다.
			Vector3 offsetPosition = Vector3.zero;


			offsetPosition.y = CharacterLineInterval * characterCount;

			characterLineUi.SetPivotPositionAt(offsetPosition);


			LocalTransformData.AttachKeepingLocal(characterLine.transform, TransformUtil.GetTransform(CharacterGroupObject.transform, "CharacterSlots"));


			if (dbCharacterInfo.character_id == relocatingCharacterId) {
				relocatingPositionY = offsetPosition.y;
			}


			++characterCount;
		}


		if (TouchScroller_Character != null) {
			// Scroll size is the line count times the interval, without a sign.
			TouchScroller_Character.SetScrollingSize(Mathf.Abs(characterCount * CharacterLineInterval));
		}


		if (relocatingCharacterId != 0) {
			Vector3 scrollingPoint = TouchScroller_Character.GetScrollingPoint();
			scrollingPoint.y = -relocatingPositionY;
			TouchScroller_Character.SetScrollingPoint(scrollingPoint);
		}


		RefreshTouchScrollerComponent();

	}


	/// <summary>
	/// Picks a size suffix from the star level: 5 or more gives "l", 3 or 4 gives "m" and anything
	/// lower gives "s". It then clones the child "&lt;option type&gt;_&lt;suffix&gt;" of the
	/// ScaledSoulstoneIcons prefab, returning null when the prefab or child is missing. Weapon and
	/// character socket widgets use this version.
	/// </summary>
	public static GameObject SpawnScaledSoulstoneIcons(DbSoulstone soulstone)
	{
		WEAPON_OPTION_TYPE weaponOptionType = soulstone.GetSoulstoneType();

		String sizeType = String.Empty;
		if (5 <= soulstone.star_level) {
			sizeType = "l";
		}
		else if (3 <= soulstone.star_level) {
			sizeType = "m";
		}
		else {
			sizeType = "s";
		}



		String roleName = weaponOptionType.ToString() + "_" + sizeType;

		OutgamePrefabFactory prefbFactory = OutgamePrefabFactory.GetFactory();

		GameObject soulstoneIconsPrefab = prefbFactory.FindPrefab("ScaledSoulstoneIcons");
		if (soulstoneIconsPrefab == null) {
			return null;
		}


		Transform foundChildOfPrefab = soulstoneIconsPrefab.transform.Find(roleName);
		if (foundChildOfPrefab == null) {
			return null;
		}


		GameObject resultObject = (GameObject)Instantiate(foundChildOfPrefab.gameObject);

		return resultObject;
	}



	/// <summary>
	/// Same naming as SpawnScaledSoulstoneIcons, but it reads the SoulstoneIcons prefab; the grid,
	/// the composition slots and the result dialog use this version.
	/// </summary>
	public static GameObject SpawnSoulstoneIcon(DbSoulstone soulstone)
	{
		WEAPON_OPTION_TYPE weaponOptionType = soulstone.GetSoulstoneType();

		String sizeType = String.Empty;
		if (5 <= soulstone.star_level) {
			sizeType = "l";
		}
		else if (3 <= soulstone.star_level) {
			sizeType = "m";
		}
		else {
			sizeType = "s";
		}

		String roleName = weaponOptionType.ToString() + "_" + sizeType;
		
		OutgamePrefabFactory prefbFactory = OutgamePrefabFactory.GetFactory();
		
		GameObject soulstoneIconsPrefab = prefbFactory.FindPrefab("SoulstoneIcons");
		if (soulstoneIconsPrefab == null) {
			return null;
		}


		Transform foundChildOfPrefab = soulstoneIconsPrefab.transform.Find(roleName);
		if (foundChildOfPrefab == null) {
			return null;
		}


		GameObject resultObject = (GameObject)Instantiate(foundChildOfPrefab.gameObject);

		return resultObject;
	}


	/// <summary>
	/// Builds one character line: head icon, level and star. When the equipped weapon is found, its
	/// icon, star and socket widgets are shown; otherwise the weapon area shows only its frame and
	/// the sockets are hidden. The line button carries the character id and is switched for the
	/// current character. Returns null when the equipped weapon's prefab has no entry for its star
	/// level.
	/// </summary>
	private GameObject SpawnCharacterLine(DbCharacterInfo character)
	{
		GameObject characterLine = SpawnHiddenPrefab("WeaponTab", "CharacterInfoLinePrefab", "CharacterInfoLine");


		GameObject characterHeadIcon = GuiCharacterSpawner.SpawnCharacterHeadIcon(character.CharacterInfoName, character.star_level);

		LocalTransformData.AttachKeepingLocal(characterHeadIcon.transform, TransformUtil.GetTransform(characterLine.transform, "CharacterInfo/CharacterIconSlot"));

		TextMeshSetter.SetText(characterLine.transform, "CharacterInfo/CharacterLevelText", "Lv " + character.char_level.ToString());
		TextMeshSetter.SetText(characterLine.transform, "CharacterInfo/Star/NumberText", character.star_level.ToString());




		UserData userData = GetUserData();

		DbWeapon equippedWeapon = null;
		if (character.weapon_id != 0) {
			equippedWeapon = userData.DbWeaponList.DbWeapons.Find(x => x.weapon_id == character.weapon_id);
		}

		if (equippedWeapon == null) {

			GameObjectActiveSetter.SetActiveChildren(characterLine.transform, "Weapon", false);
			GameObjectActiveSetter.SetActive(characterLine.transform, "Weapon/WeaponFrame", true);
			GameObjectActiveSetter.SetActive(characterLine.transform, "SoulstoneSockets", false);

		}
		else {

			GameObject icon = SpawnItemIcon(equippedWeapon.item_name_id, "SmallBoxIcon");
			if (icon != null) {
				LocalTransformData.AttachKeepingLocal(icon.transform, TransformUtil.GetTransform(characterLine.transform, "Weapon/WeaponIconSlot"));
				SortingLayerConverter.ConvertSortingLayer(icon.transform, "Default", "Gui");
			}
			
			TextMeshSetter.SetText(characterLine.transform, "Weapon/Star/NumberText", equippedWeapon.star_level.ToString());
			
			
			GameObjectActiveSetter.SetActiveChildren(characterLine.transform, "SoulstoneSockets", false);
			
			int soulstoneSocketCount = Rules.GetRules().weapons_weapon_options.GetSocketCount(equippedWeapon.star_level);
			// Socket widgets SoulstoneSocket0 to SoulstoneSocket(N-1) are enabled for the rule's
			// socket count. Empty sockets then show only their frame, and stones missing from user
			// data leave the template contents in place.
			for (int i = 0; i < soulstoneSocketCount; ++i) {
				GameObjectActiveSetter.SetActive(characterLine.transform, "SoulstoneSockets/SoulstoneSocket" + i, true);
			}
			
			
			for (int i = 0; i < equippedWeapon.sockets.Length && i < soulstoneSocketCount; ++i) {
				ulong soulstoneId = equippedWeapon.sockets[i];
				if (soulstoneId == 0) {
					GameObjectActiveSetter.SetActiveChildren(characterLine.transform, "SoulstoneSockets/SoulstoneSocket" + i, false);
					GameObjectActiveSetter.SetActive(characterLine.transform, "SoulstoneSockets/SoulstoneSocket" + i + "/SoulstoneFrame", true);
				}
				else {
					DbSoulstone dbSoulstone = userData.DbSoulstoneList.FindSoulstone(soulstoneId);
					if (dbSoulstone == null) {
						continue;
					}
					
					GameObject scaledSoulstoneIconObject = SpawnScaledSoulstoneIcons(dbSoulstone);
					if (scaledSoulstoneIconObject == null) {
						continue;
					}
					
					
					Transform soulstoneIconSlot = TransformUtil.GetTransform(characterLine.transform, "SoulstoneSockets/SoulstoneSocket" + i + "/SoulstoneIconSlot");
					LocalTransformData.AttachKeepingLocal(scaledSoulstoneIconObject.transform, soulstoneIconSlot);

					TextMeshSetter.SetText(characterLine.transform, "SoulstoneSockets/SoulstoneSocket" + i + "/Star/NumberText", dbSoulstone.star_level.ToString());
				}
			}

	

			ItemFactory itemFactory = ItemFactory.GetFactory();

			Item_Weapon item = itemFactory.FindPrefabComponent<Item_Weapon>(equippedWeapon.item_name_id);


			WeaponFactory weaponFactory = WeaponFactory.GetFactory();


			String weaponNameId = Item_Weapon.WeaponItemNameIdToWeaponNameId(equippedWeapon.item_name_id);

			WeaponInfo weaponInfo = weaponFactory.FindPrefabComponent<WeaponInfo>(weaponNameId);



			WeaponInfo.StarWeaponStatus starInfo = weaponInfo.WeaponBaseStatus.StarLevels.Find(x => x.StarLevel == equippedWeapon.star_level);
			if (starInfo == null) {
				return null;
			}
		}





		GuiButton button = TransformUtil.GetComponent<GuiButton>(characterLine.transform, "CharacterButton");
		if (button != null) {

			bool switchedState = false;
			
			if (CurrentCharacterInfo != null && CurrentCharacterInfo.character_id == character.character_id) {
				switchedState = true;
			}


			button.UserExtendId = character.character_id.ToString();
			button.SetSwitchedState(switchedState);
			button.SetButtonEnable(true);
		}



		return characterLine;
	}



	/// <summary>
	/// Clones the template at TabMenuBodies/&lt;tabMenu&gt;/Prefabs/&lt;path&gt; and renames the
	/// clone. The clone has no parent and keeps the template's active state, so callers attach it
	/// and, like SpawnWeaponGroup, activate it if needed. Returns null when the path does not
	/// exist.
	/// </summary>
	public GameObject SpawnHiddenPrefab(String tabMenu, String path, String name)
	{
		Transform prefabTransform = transform.Find("TabMenuBodies/" + tabMenu + "/Prefabs/" + path);
		if (prefabTransform == null) {
			return null;
		}


		GameObject groupObject = (GameObject)Instantiate(prefabTransform.gameObject);

		groupObject.name = name;

		return groupObject;
	}


	/// <summary>
	/// Every data-changing reply ends here: only the focused tab is rebuilt, then the wealth
	/// display and slot counters are updated.
	/// </summary>
	private void RefreshUi()
	{
		switch (FocusingTabName)
		{
			case "WeaponTab":
				RefreshWeaponTab();
				break;

			case "SoulstoneTab":
				RefreshSoulstoneTab();
				break;

			case "CreatureTab":
				RefreshCreatureTab();
				break;
		}

		RefreshCharacterWealthInfo();
		RefreshSlotNumberText();
	}


	/// <summary>
	/// Skips the rebuild when no class is focused or no character list exists. Otherwise the
	/// character list is rebuilt without scrolling. The id of the currently expanded weapon is
	/// kept, and the filter is narrowed to the current character's class when a character is
	/// chosen. The weapon list is rebuilt at its current position without relocating, so the scroll
	/// point stays.
	/// </summary>
	private void RefreshWeaponTab()
	{
		if (FocusingCharacterClassTabName == String.Empty) {
			return;
		}


		if (CharacterGroupObject == null) {
			return;
		}


		SpawnCharacters(FocusingCharacterClassTabName);


		if (WeaponGroupObject == null) {
			return;
		}


		ulong emphasisWeaponId = 0;


		Transform groupSlot = WeaponGroupObject.transform.Find("Slots");
		foreach (Transform weaponLine in groupSlot)
		{
			if(GetWeaponLineState(weaponLine) == "Expanded")
			{
				GuiValueObject valueObject = weaponLine.gameObject.GetComponent<GuiValueObject>();
				if (valueObject == null) {
					continue;
				}

				if (ulong.TryParse(valueObject.ValueString, out emphasisWeaponId) == false) {
					continue;
				}

				break;
			}
		}

		String characterClassType = FocusingCharacterClassTabName;
		if (CurrentCharacterInfo != null) {

			characterClassType = CurrentCharacterInfo.PrefabCharacterInfo.ClassType.ToString();
		}

		
		
		SpawnWeaponGroup(characterClassType, emphasisWeaponId, WeaponGroupObject.transform.position, false);
	}


	private void RefreshSoulstoneTab()
	{
		// With an existing grid, the grid is rebuilt for the class button currently switched,
		// keeping the scroll point; otherwise it is built for "all" with a reset. The composition
		// and sell totals are redrawn in both cases.
		if (SoulstoneGroupObject != null) {
			GuiButton switchedClassButton = GuiButtonSetter.FindSwitchedButton(transform, "TabMenuBodies/SoulstoneTab/TabRightMenu");
			SpawnSoulstoneGroup(switchedClassButton.gameObject.name, false);

			RefreshComposingSoulsonesUi();
			RefreshSellingSoulstoneGoldTextUi();
		}
		else {
			SpawnSoulstoneGroup("all");
			RefreshComposingSoulsonesUi();
			RefreshSellingSoulstoneGoldTextUi();
		}

	}


	private void RefreshCreatureTab()
	{

	}



	/// <summary>
	/// Every dialog spawned through here reports its buttons to OnDialogButton, with this menu set
	/// as its caller.
	/// </summary>
	private DialogBase SpawnDialogFromHiddenPrefab(String tabName, String path, String name)
	{

		GameObject newDialog = SpawnHiddenPrefab(tabName, path, name);

		DialogBase dialogBase = newDialog.GetComponent<DialogBase>();

		dialogBase.SetCaller(gameObject);
		dialogBase.SetDialogButtonDelegate(OnDialogButton);

		return dialogBase;
	}


	/// <summary>
	/// Called when returning from a child menu such as weapon remodeling; redraws the wealth
	/// display and the focused tab from current data.
	/// </summary>
	protected override void OnBackwardRefreshMenu()
	{
		RefreshCharacterWealthInfo();
		RefreshUi();
	}


	/// <summary>
	/// Must be called before Start, which decides between creature selection and the weapon tab
	/// from these values.
	/// </summary>
	public void SetSelectingCreatureIsEnabled(bool selectingCreatureIsEnabled, String selectingCreatureBattleId)
	{
		SelectingCreatureIsEnabled = selectingCreatureIsEnabled;
		SelectingCreatureBattleId = selectingCreatureBattleId;

	}


	/// <summary>
	/// Must be called before Start to take effect; the value 0 leaves the weapon tab unfocused.
	/// </summary>
	public void SetInitialCharacterId(ulong initialCharacterId)
	{
		InitialCharacterId = initialCharacterId;
	}



}
