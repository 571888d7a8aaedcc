/*
 * Drives a skill menu: the player's characters appear in one scrolling list, filtered by a class
 * tab, and a second scrolling list shows the main and socket skills of the selected character or
 * class. Tab, character and skill-row button releases all reach OnButtonUp, which switches tabs,
 * selects characters or starts skill requests. Each list is a group of clones made from hidden
 * templates under the Prefabs child. Main-skill upgrades and equips check gold first and ask for
 * confirmation in a message dialog. Socket-skill level-ups post directly. The response handlers
 * patch the cached user data, then call RefreshUi. CurrentTabName and CurrentCharacterInfo are the
 * shared state the rebuild methods read and write.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// スキルメニュー.
/// </summary>
public class SkillMenu : MainMenuBase
{
	//========================================================================
	// Type.
	//========================================================================

	/// <summary>
	/// キャラクター・アイコンの間隔.
	/// </summary>
	public float CharacterLineInterval;

	/// <summary>
	/// タイトル・ラベルの間隔.
	/// </summary>
	public float SkillFrameTitleLableInterval;

	/// <summary>
	/// スキル・アイコンの間隔.
	/// </summary>
	public float SkillFrameInfoLineInterval;

	//========================================================================
	// Variable.
	//========================================================================

	/// <summary>
	/// 現在のタブ名.
	/// </summary>
	string CurrentTabName = string.Empty;

	/// <summary>
	/// キャラクター・ファイルーム・スクロール.
	/// </summary>
	TouchScroller CharacterScrollerComponent;

	/// <summary>
	/// スキル・フレーム・スクロール.
	/// </summary>
	TouchScroller SkillScrollerComponent;

	/// <summary>
	/// キャラクター・グループ.
	/// </summary>
	GameObject CharacterGroupObject;

	/// <summary>
	/// スキル・グループ.
	/// </summary>
	GameObject SkillGroupObject;

	/// <summary>
	/// Character whose skills fill the skill frame and whose row is drawn switched on.
	/// SpawnCharacters sets it to the focused character or the first one listed, and a
	/// CharacterButton release also sets it. The upgrade and equip handlers use it as their target
	/// character. It is null when the current tab lists no characters.
	/// </summary>
	DbCharacterInfo CurrentCharacterInfo;
	/// <summary>
	/// Skill tree name stored when a confirmation dialog opens, so the OK handling in
	/// OnMessageDialogButton knows which skill the dialog was about. OnConfirmEquip does nothing
	/// while it is empty.
	/// </summary>
	string ConfirmSkillTreeId = string.Empty;
	/// <summary>
	/// Character to focus when the menu first opens. Zero means none, and the menu then opens the
	/// 'all' tab. Only Start reads it, so SetInitialCharacterId must be called before Start runs.
	/// </summary>
	ulong InitialCharacterId = 0;


	//========================================================================
	// Protected.
	//========================================================================

	/// <summary>
	/// 開始時.
	/// </summary>
	public override void Start()
	{
		base.Start();

		// Refreshes the local user data before any list is built, because every later step reads
		// GameInfo.GetMyUserData().
		GameInfo.RefreshLocalUserDataOnEnter();

		// Both scrollers are children of this menu and route their button events to
		// OnTouchScrollerButton. Their panel regions are switched on here and switched off again
		// in DestroyAllMenuObjects.
		CharacterScrollerComponent = TransformUtil.GetComponent<TouchScroller>(transform, "CharacterFrame");
		SkillScrollerComponent = TransformUtil.GetComponent<TouchScroller>(transform, "SkillFrame");
		CharacterScrollerComponent.SetTouchScrollerButtonDelegate(OnTouchScrollerButton);
		SkillScrollerComponent.SetTouchScrollerButtonDelegate(OnTouchScrollerButton);
		GuiRegionManager.ActiveRegion(CharacterScrollerComponent.PanelRegion, true);
		GuiRegionManager.ActiveRegion(SkillScrollerComponent.PanelRegion, true);

		SpawnSubMenuTopBar();

		// With a preset character, opens the tab named after that character's class, with the
		// character focused and scrolled into view. FindCharacter's result is used directly, so
		// the id must belong to one of the player's characters.
		if (InitialCharacterId != 0)
		{
			UserData UserData = GameInfo.GetMyUserData();
			DbCharacterInfo DbCharacterInfo = UserData.FindCharacter(InitialCharacterId);
			CharacterInfo PrefabCharacterInfo = DbCharacterInfo.PrefabCharacterInfo;
			SetFocusingTab(PrefabCharacterInfo.ClassType.ToString(), DbCharacterInfo, true);
		}
		else
		{
			// 'all' is the tab name that SpawnCharacters treats as no class filter.
			SetFocusingTab("all");
		}
	}

	/// <summary>
	/// 更新時.
	/// </summary>
	void Update()
	{
		// Polls input every frame. The menu reacts only through the callbacks reached from
		// CheckUiInput.
		CheckUiInput();
	}

	/// <summary>
	/// Unity calls LateUpdate after every Update of the frame, so objects spawned by this frame's
	/// button handling are included when the renderers are sorted.
	/// </summary>
	void LateUpdate()
	{
		LevelManager.SortAllRenderers();
	}

	/// <summary>
	/// UIの入力をチェックする.
	/// </summary>
	bool CheckUiInput()
	{
		// Both scrollers are polled before the GUI buttons. The result is whatever
		// GuiManager.CheckGuiInput reports for the 'MenuButton' input, which it handles through
		// OnButton.
		if (CharacterScrollerComponent != null)
		{
			CharacterScrollerComponent.CheckUiInput();
		}
		if (SkillScrollerComponent != null)
		{
			SkillScrollerComponent.CheckUiInput();
		}
		if (GuiManager.CheckGuiInput("MenuButton", OnButton))
		{
			return true;
		}
		return false;
	}


	/// <summary>
	/// ボタンが押された通知.
	/// </summary>
	public void OnButton(GuiButton guiButton, bool buttonDown, System.Object paramObject)
	{
		// Only releases act, and the press half of a click is ignored, the same as in
		// OnTouchScrollerButton.
		if (buttonDown == false)
		{
			OnButtonUp(guiButton);
		}
	}

	/// <summary>
	/// Dispatches on ButtonId. Dotted ids are tested first, so a dotted id never reaches the
	/// named-button branches below.
	/// </summary>
	public void OnButtonUp(GuiButton button)
	{
		string buttonName = button.ButtonId;
		string[] splits = buttonName.Split('.');

		// Ids are split on dots. 'TabButton.knight' gives ['TabButton','knight'] and switches to
		// the knight tab. Any other dotted id also lands in this branch and is ignored, rather
		// than being passed to the base class.
		if (1 < splits.Length)
		{
			if (splits[0] == "TabButton")
			{
				SetFocusingTab(splits[1]);
			}
		}
		else if (buttonName == "CharacterButton")
		{
			// CharacterButton's UserExtendId holds the character id as text, written by
			// SpawnCharacterLine. If that text does not parse, the handler ends with nothing
			// changed.
			ulong characterId = 0;
			if (!ulong.TryParse(button.UserExtendId, out characterId))
			{
				return;
			}

			// The character found here becomes current, and it drives both the row highlight below
			// and the skill frame rebuild.
			UserData UserData = GameInfo.GetMyUserData();
			DbCharacterInfo DbCharacterInfo = UserData.FindCharacter(characterId);
			CurrentCharacterInfo = DbCharacterInfo;

			// Updates the highlight in place instead of rebuilding the character list, so that
			// list keeps its scroll position. A slot's button is switched on only if its id text
			// equals the selected character's id, and SetSwitchedState is called only when the
			// state actually changes.
			if (CharacterGroupObject != null)
			{
				Transform CharacterSlots = CharacterGroupObject.transform.Find("CharacterSlots");
				if (CharacterSlots != null)
				{
					foreach (Transform Child in CharacterSlots)
					{
						Transform CharacterButton = Child.Find("CharacterButton");
						if (CharacterButton == null)
						{
							continue;
						}
						GuiButton GuiButton = CharacterButton.gameObject.GetComponent<GuiButton>();
						bool Selected = CurrentCharacterInfo.character_id.ToString() == GuiButton.UserExtendId;
						if (Selected != GuiButton.ButtonIsSwitched)
						{
							GuiButton.SetSwitchedState(Selected);
						}
					}
				}
			}
			// The skill frame is rebuilt from nothing at its default position for the newly
			// selected character.
			SpawnSkillFrameSkills(DbCharacterInfo);
		}
		else if (buttonName == "UpgradeButton")
		{
			// UpgradeButton ids are 'MainSkill.<tree>' or 'SocketSkill.<tree>', as the skill-row
			// builders write them. extends[1] is the text after the first dot, and ids with fewer
			// than two parts do nothing.
			string buttonNameExtend = button.UserExtendId;
			string[] extends = buttonNameExtend.Split('.');
			if (2 <= extends.Length)
			{
				if (extends[0] == "MainSkill")
				{
					OnMainSkillUpgradeButton(extends[1]);
				}
				else if (extends[0] == "SocketSkill")
				{
					OnSocketSkillUpgradeButton(extends[1]);
				}
			}
		}
		else if (buttonName == "EquipButton")
		{
			// Equip and acquisition ids are the bare skill tree name.
			OnEquipButton(button.UserExtendId);
		}
		else if (buttonName == "AcquisitionButton")
		{
			OnAcquisitionButton(button.UserExtendId);
		}
		else
		{
			// Any other undotted id falls through to MainMenuBase's handling.
			base.OnButtonUp(button);
		}
	}

	/// <summary>
	/// スイッチ・ボタンを設定する.
	/// </summary>
	private void SetSwitchButton(string buttonId, bool switched)
	{
		// Finds the button by GameObject name under TabMenu/TabButtons. If either the object or
		// its GuiButton is missing, it silently does nothing.
		Transform ButtonObject = transform.Find("TabMenu/TabButtons/" + buttonId);
		if (ButtonObject == null)
		{
			return;
		}
		GuiButton GuiButton = ButtonObject.gameObject.GetComponent<GuiButton>();
		if (GuiButton == null)
		{
			return;
		}
		GuiButton.SetSwitchedState(switched);
	}

	/// <summary>
	/// 全てのメニュー・オブジェクトを破棄する.
	/// </summary>
	protected override void DestroyAllMenuObjects()
	{
		// Switches off the regions Start turned on and destroys both clone groups. It clears the
		// fields so later null checks see the groups as gone, then runs the base teardown.
		if (CharacterScrollerComponent != null)
		{
			GuiRegionManager.ActiveRegion(CharacterScrollerComponent.PanelRegion, false);
		}
		if (SkillScrollerComponent != null)
		{
			GuiRegionManager.ActiveRegion(SkillScrollerComponent.PanelRegion, false);
		}
		if (CharacterGroupObject != null)
		{
			Destroy(CharacterGroupObject);
			CharacterGroupObject = null;
		}
		if (SkillGroupObject != null)
		{
			Destroy(SkillGroupObject);
			SkillGroupObject = null;
		}
		base.DestroyAllMenuObjects();
	}

	/// <summary>
	/// メニューのアクティブを設定する.
	/// </summary>
	public override void SetActiveMenu(bool activeMenu)
	{
		// On deactivation, saves the active state of both clone groups and both scroller regions
		// before the base class hides the menu. Both scrollers are used here directly, so Start
		// must already have assigned them.
		if (activeMenu == false)
		{
			BackupActiveObject(CharacterGroupObject);
			BackupActiveObject(SkillGroupObject);
			BackupRegion(CharacterScrollerComponent.PanelRegion);
			BackupRegion(SkillScrollerComponent.PanelRegion);
		}
		base.SetActiveMenu(activeMenu);
	}

	//========================================================================
	// Event.
	//========================================================================

	/// <summary>
	/// タッチスクローラーのボタンが押されたとき.
	/// </summary>
	void OnTouchScrollerButton(TouchScroller touchScroller, GuiButton button, bool buttonDown, System.Object paramObject)
	{
		// Scroller buttons report both press and release. Only the release is forwarded, and
		// OnButton then passes it to OnButtonUp like any other button.
		if (buttonDown)
		{
			return;
		}
		OnButton(button, buttonDown, paramObject);
	}

	//========================================================================
	// Event event.
	//========================================================================

	private void SpawnCharacters(string classType)
	{
		// Overload with no focused character and no scroll relocation, so the first listed
		// character becomes current.
		SpawnCharacters(classType, null, false);
	}

	/// <summary>
	/// キャラクター一覧を生成する.
	/// </summary>
	private void SpawnCharacters(string classType, DbCharacterInfo focusingCharacterInfo, bool relocateFocusingCharacter)
	{
		// The old list is destroyed. A fresh CharacterGroup clone is placed at the
		// CharacterGroupPosition marker and handed to the scroller as its scrolling content.
		if (CharacterGroupObject != null)
		{
			GameObject.Destroy(CharacterGroupObject);
		}
		CharacterGroupObject = SpawnHiddenPrefab("CharacterFramePrefabs/CharacterGroupPrefab", "CharacterGroup");
		CharacterGroupObject.transform.position = TransformUtil.GetTransform(transform, "CharacterFrame/CharacterGroupPosition").position;
		if (CharacterScrollerComponent != null)
		{
			CharacterScrollerComponent.SetScrollingTouchButton(CharacterGroupObject);
		}

		// Reads the player's own character list and sorts it with DbObjectSortingUtil before
		// laying out rows, so the row order follows that sort.
		UserData UserData = GameInfo.GetMyUserData();
		List<DbCharacterInfo> DbCharacterInfos = UserData.DbCharacterInfoList.DbCharacterInfos;
		DbObjectSortingUtil.SortCharacters(DbCharacterInfos, false);

		// slotCount counts only the rows actually spawned, so filtered-out characters leave no
		// gaps. CurrentCharacterInfo is set to the focus, which may be null, before any row is
		// built, because SpawnCharacterLine reads it to decide each row's switched state.
		int slotCount = 0;
		CurrentCharacterInfo = focusingCharacterInfo;
		float FocusPosition = 0.0f;

		for (int i = 0; i < DbCharacterInfos.Count; i++)
		{
			DbCharacterInfo DbCharacterInfo = DbCharacterInfos[i];

			// 'all' skips the class filter. On any other tab, the class enum's name must equal the
			// tab name exactly.
			if (classType != "all" && DbCharacterInfo.PrefabCharacterInfo.ClassType.ToString() != classType)
			{
				continue;
			}

			// Characters whose default role is creature never get a row on any tab.
			if (DbCharacterInfo.PrefabCharacterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE)
			{
				continue;
			}

			// Without a focus, the first character that passes the filters becomes current, so its
			// row is highlighted and its skills are shown.
			if (CurrentCharacterInfo == null)
			{
				CurrentCharacterInfo = DbCharacterInfo;
			}

			GameObject characterLineObject = SpawnCharacterLine(DbCharacterInfo);
			Vector3 pos = characterLineObject.transform.localPosition;
			// Row n is moved n intervals from the template's own local y. With an interval of
			// -1.5, the third row (slotCount 2) moves by -3.0. The row is then reparented under
			// CharacterSlots, keeping that local position.
			pos.y += CharacterLineInterval * slotCount;
			characterLineObject.transform.localPosition = pos;
			LocalTransformData.AttachKeepingLocal(characterLineObject.transform, TransformUtil.GetTransform(CharacterGroupObject.transform, "CharacterSlots"));

			// Remembers the focused character's row y for the relocation below. It stays 0 if the
			// focused character was filtered out.
			if (focusingCharacterInfo != null && focusingCharacterInfo.character_id == DbCharacterInfo.character_id)
			{
				FocusPosition = pos.y;
			}

			slotCount++;
		}

		if (CharacterScrollerComponent != null)
		{
			// The scroll extent is the absolute total height, so a negative interval still gives a
			// positive size. For example, 4 rows at -1.5 give 6.
			CharacterScrollerComponent.SetScrollingSize(Mathf.Abs(slotCount * CharacterLineInterval));
		}

		// Sets the scroll point's y to the negated y of the focused row, so a row at -3.0 gives a
		// scroll y of 3.0. The x stays as it was.
		if (relocateFocusingCharacter && focusingCharacterInfo != null)
		{
			Vector3 ScrollingPoint = CharacterScrollerComponent.GetScrollingPoint();
			ScrollingPoint.y = -FocusPosition;
			CharacterScrollerComponent.SetScrollingPoint(ScrollingPoint);
		}
	}

	/// <summary>
	/// キャラクター一覧ラインを生成する.
	/// </summary>
	private GameObject SpawnCharacterLine(DbCharacterInfo characterData)
	{
		// Each row is a clone of the hidden CharacterInfoLine template, filled with a head icon
		// built from the character's name and star level.
		GameObject characterInfoLineObject = SpawnHiddenPrefab("CharacterFramePrefabs/CharacterInfoLinePrefab", "CharacterInfoLine");

		GameObject characterIconObject = GuiCharacterSpawner.SpawnCharacterHeadIcon(characterData.CharacterInfoName, characterData.star_level);
		LocalTransformData.AttachKeepingLocal(characterIconObject.transform, TransformUtil.GetTransform(characterInfoLineObject.transform, "CharacterIconSlot"));

		// キャラクター情報.
		TextMeshSetter.SetText(characterInfoLineObject.transform, "CharacterInfo/CharacterLevelText", "Lv " + characterData.char_level.ToString());
		TextMeshSetter.SetText(characterInfoLineObject.transform, "CharacterInfo/Star/NumberText", characterData.star_level.ToString());

		// スキル情報.
		TextMeshSetter.SetText(characterInfoLineObject.transform, "MainSkill/SkillLevelText", "Lv " + characterData.main_skill_level.ToString());

		// The main skill icon comes from the first entry in the character prefab's SkillTreeList
		// that is attached as main. The icon is skipped when its tree or block child is missing.
		CharacterFactory CharacterFactory = CharacterFactory.GetFactory();
		CharacterInfo CharacterInfo = CharacterFactory.FindPrefabComponent<CharacterInfo>(characterData.CharacterInfoName);
		CharacterInfo.SkillTreeData SkillTreeData = CharacterInfo.SkillTreeList.Find(x => x.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN);
		string skillTreeName = SkillTreeData.SkillTreeName;
		GameObject skillIconObject = SpawnSkillTreeIcon(skillTreeName);
		if (skillIconObject != null)
		{
			LocalTransformData.AttachKeepingLocal(skillIconObject.transform, TransformUtil.GetTransform(characterInfoLineObject.transform, "MainSkill/SkillIconSlot"));
		}

		// ソケットスキル情報.
		UserData UserData = GameInfo.GetMyUserData();
		// The socket skill area is shown only for characters above 1 star. Its level text is shown
		// when socket_skill_id is non-empty. The level text and icon are filled in only when
		// SocketSkillTreeName is non-empty.
		GameObjectActiveSetter.SetActive(characterInfoLineObject.transform, "SocketSkill", 1 < characterData.star_level);
		GameObjectActiveSetter.SetActive(characterInfoLineObject.transform, "SocketSkill/SkillLevelText", characterData.socket_skill_id != string.Empty);
		if (characterData.SocketSkillTreeName != string.Empty)
		{
			TextMeshSetter.SetText(characterInfoLineObject.transform, "SocketSkill/SkillLevelText", "Lv " + characterData.socket_skill_level.ToString());
			GameObject socketSkillIconObject = SpawnSkillTreeIcon(characterData.SocketSkillTreeName);
			if (socketSkillIconObject != null)
			{
				LocalTransformData.AttachKeepingLocal(socketSkillIconObject.transform, TransformUtil.GetTransform(characterInfoLineObject.transform, "SocketSkill/SkillIconSlot"));
			}
		}

		// The row button carries the character id as text for OnButtonUp's CharacterButton branch.
		// It starts switched on only for CurrentCharacterInfo's row.
		GuiButton GuiButton = TransformUtil.GetComponent<GuiButton>(characterInfoLineObject.transform, "CharacterButton");
		if (GuiButton != null)
		{
			bool Switched = false;
			if (CurrentCharacterInfo != null)
			{
				if (CurrentCharacterInfo.character_id == characterData.character_id)
				{
					Switched = true;
				}
			}
			GuiButton.UserExtendId = characterData.character_id.ToString();
			GuiButton.SetSwitchedState(Switched);
			GuiButton.SetButtonEnable(true);
		}

		return characterInfoLineObject;
	}

	/// <summary>
	/// Public and static, so other code can clone a skill icon without this menu. Socket-type trees
	/// use their SpecialPuzzleBlock child and other trees use NormalPuzzleBlock. The clone is an
	/// unparented object named after the tree. It returns null when the tree prefab or the block
	/// child is missing, so callers check the result before attaching it.
	/// </summary>
	public static GameObject SpawnSkillTreeIcon(string skillTreeName)
	{
		SkillTreeFactory Factory = SkillTreeFactory.GetFactory();
		SkillTree SkillTree = Factory.FindPrefabComponent<SkillTree>(skillTreeName);
		if (SkillTree == null)
		{
			return null;
		}

		Transform blockTransform = null;
		if (SkillTree.IsSocketType == true)
		{
			blockTransform = SkillTree.transform.Find("SpecialPuzzleBlock");
		}
		else
		{
			blockTransform = SkillTree.transform.Find("NormalPuzzleBlock");
		}
		if (blockTransform == null)
		{
			return null;
		}

		GameObject newBlockObject = (GameObject)GameObject.Instantiate(blockTransform.gameObject);
		newBlockObject.name = skillTreeName;
		return newBlockObject;
	}

	private void SpawnSkillFrameSkills(DbCharacterInfo dbChracterInfo)
	{
		// Rebuilds at the default SkillGroupPosition marker. RefreshUi uses the other overload to
		// keep the current offset.
		SpawnSkillFrameSkills(dbChracterInfo, TransformUtil.GetTransform(transform, "SkillFrame/SkillGroupPosition").position);
	}

	/// <summary>
	/// スキル・フレームのスキルを生成する.
	/// </summary>
	private void SpawnSkillFrameSkills(DbCharacterInfo dbChracterInfo, Vector3 skillGroupPosition)
	{
		// Unlike SpawnCharacters, a missing template is tolerated here: the method returns with
		// SkillGroupObject null, and the scroller is not given new content.
		if (SkillGroupObject != null)
		{
			GameObject.Destroy(SkillGroupObject);
		}
		SkillGroupObject = SpawnHiddenPrefab("SkillFramePrefabs/SkillGroupPrefab", "SkillGroup");
		if (SkillGroupObject == null)
		{
			return;
		}
		SkillGroupObject.transform.position = skillGroupPosition;
		if (SkillScrollerComponent != null)
		{
			SkillScrollerComponent.SetScrollingTouchButton(SkillGroupObject);
		}

		// y holds the stacked height as rows are appended. Both Add methods advance it by
		// reference, and its absolute final value becomes the scroll size.
		float y = 0;

		// With a character, the frame shows its main skill followed by the socket skills of its
		// class. Without a character, it shows the socket skills of the current tab's class. The
		// 'all' tab names no class, so it leaves the frame empty and does not update the scroll
		// size.
		if (dbChracterInfo != null)
		{
			AddMainSkillsToSkillFrameGroup(SkillGroupObject, dbChracterInfo, ref y);

			{
				CharacterFactory Factory = CharacterFactory.GetFactory();
				CharacterInfo CharacterInfo = Factory.FindPrefabComponent<CharacterInfo>(dbChracterInfo.CharacterInfoName);
				AddSocketSkillsToSkillFrameGroup(SkillGroupObject, dbChracterInfo, CharacterInfo.ClassType.ToString(), ref y);
			}
		}
		else
		{
			if (CurrentTabName == "all")
			{
				return;
			}
			AddSocketSkillsToSkillFrameGroup(SkillGroupObject, null, CurrentTabName, ref y);
		}

		if (SkillScrollerComponent != null)
		{
			SkillScrollerComponent.SetScrollingSize(Mathf.Abs(y));
		}
	}

	/// <summary>
	/// Returns the star level needed to reach a given main skill level. Level 1 needs the
	/// character's minimum star level, and each further level needs one more star. With a minimum
	/// of 2, level 3 needs 2 + 3 - 1 = 4 stars.
	/// </summary>
	private int GetMainSkillNeedStarLevel(CharacterInfo characterInfo, int mainSkillLevel)
	{
		int MinStarLevel, MaxStarLevel;
		characterInfo.GetMinMaxStarLevel(out MinStarLevel, out MaxStarLevel);
		int CurrentStarLevel = MinStarLevel + mainSkillLevel - 1;
		return CurrentStarLevel;
	}

	/// <summary>
	/// Appends the main-skill header and one info row, advancing y by the title interval and then
	/// by the info-line interval. With intervals of 1 and 2 and a start of 0, the header sits at 0,
	/// the row at 1, and y ends at 3.
	/// </summary>
	private void AddMainSkillsToSkillFrameGroup(GameObject skillFrameGroup, DbCharacterInfo dbChracterInfo, ref float y)
	{
		// 見出し.
		GameObject skillTitleLabelObject = SpawnHiddenPrefab("SkillFramePrefabs/MainSkillTitleLabel", "MainSkillTitleLabel");
		LocalTransformData.SetLocalPositionY(skillTitleLabelObject.transform, y);
		LocalTransformData.AttachKeepingLocal(skillTitleLabelObject.transform, SkillGroupObject.transform);
		y += SkillFrameTitleLableInterval;

		// スキルの各情報行.
		GameObject skillInfoLineObject = SpawnHiddenPrefab("SkillFramePrefabs/SkillInfoLinePrefab", "SkillInfoLine");
		LocalTransformData.SetLocalPositionY(skillInfoLineObject.transform, y);
		LocalTransformData.AttachKeepingLocal(skillInfoLineObject.transform, SkillGroupObject.transform);

		CharacterFactory CharacterFactory = CharacterFactory.GetFactory();
		CharacterInfo CharacterInfo = CharacterFactory.FindPrefabComponent<CharacterInfo>(dbChracterInfo.CharacterInfoName);
		// The main tree is the first entry of the character prefab's SkillTreeList with main
		// attachment. Its prefab supplies the level count, name, damage type and description.
		CharacterInfo.SkillTreeData SkillTreeData = CharacterInfo.SkillTreeList.Find(x => x.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN);
		GameObject skillIconObject = SpawnSkillTreeIcon(SkillTreeData.SkillTreeName);
		if (skillIconObject != null)
		{
			LocalTransformData.AttachKeepingLocal(skillIconObject.transform, TransformUtil.GetTransform(skillInfoLineObject.transform, "SkillInfo/SkillIconSlot"));
		}

		y += SkillFrameInfoLineInterval;

		SkillTreeFactory skillFactory = SkillTreeFactory.GetFactory();
		SkillTree skillTree = skillFactory.FindPrefabComponent<SkillTree>(SkillTreeData.SkillTreeName);

		GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "SkillInfo/SkillIconFrames/MainIconFrame", true);
		GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "SkillInfo/SkillIconFrames/SocketIconFrame", false);
		// The level text reads current over maximum, for example 'Lv 2/5' when main_skill_level is
		// 2 and the tree lists five levels.
		string skillLevelText = "Lv " + dbChracterInfo.main_skill_level + "/" + skillTree.SkillTreeLevelList.Count;

		TextMeshSetter.SetText(skillInfoLineObject.transform, "SkillInfo/SkillLevelText", skillLevelText);
		string skillNameText = MultiLanguage.KeyToText(skillTree.gameObject, "title").Text;
		TextMeshSetter.SetText(skillInfoLineObject.transform, "SkillInfo/SkillNameText", skillNameText);

		GameObjectActiveSetter.SetActiveOneChildren(skillInfoLineObject.transform, "SkillInfo/SkillAttackTypes/" + skillTree.DisplayDamageAttributeType, true);

		// A level of 0 shows the level-1 description.
		int SkillLevel = dbChracterInfo.main_skill_level;
		if (SkillLevel == 0)
		{
			SkillLevel = 1;
		}
		string mainSkillDescText = skillTree.MakeSkillDescText(SkillLevel);
		TextMeshSetter.SetText(skillInfoLineObject.transform, "SkillInfo/SkillExplainText", mainSkillDescText);

		// ボタン.
		GuiButton guiButton = TransformUtil.GetComponent<GuiButton>(skillInfoLineObject.transform, "SkillButtons/UpgradeButton");
		guiButton.UserExtendId = "MainSkill." + SkillTreeData.SkillTreeName;

		// 強化ボタン.
		bool FullLevel = skillTree.SkillTreeLevelList.Count <= dbChracterInfo.main_skill_level;
		// The next level's star need is compared with the character's stars. With a minimum of 2
		// and main level 2, the next level needs 4 stars, so a 3-star character sees the button
		// disabled. At full level the button stays visible but disabled, showing MaxText instead
		// of ButtonText.
		int MainSkillNextNeedStarLevel = GetMainSkillNeedStarLevel(CharacterInfo, dbChracterInfo.main_skill_level + 1);
		bool IsEnable = (MainSkillNextNeedStarLevel <= dbChracterInfo.star_level) && (FullLevel == false);

		// Every skill button is hidden first, so only UpgradeButton shows on a main-skill row.
		GameObjectActiveSetter.SetActiveChildren(skillInfoLineObject.transform, "SkillButtons", false);
		GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "SkillButtons/UpgradeButton", true);
		// テキスト表示を設定する.
		{
			GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "SkillButtons/UpgradeButton/ButtonText", !FullLevel);
			GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "SkillButtons/UpgradeButton/MaxText", FullLevel == true);
		}
		GuiButtonSetter.SetButtonEnable(skillInfoLineObject.transform, "SkillButtons/UpgradeButton", IsEnable);

		GameObjectActiveSetter.SetActiveChildren(skillInfoLineObject.transform, "ConditionLabels", false);
		GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "Condition/CharacterNameText", false);
		GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "Gold", (FullLevel == false));
		GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "Honor", (FullLevel == false));
		GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "Condition", (FullLevel == false));
		// Below full level, the gold cost is looked up in the main-skill rules by the needed star
		// level, the same rule row HasEnoughMoneyToUpgradeMainSkill checks. If no rule row
		// matches, the gold text keeps whatever the template had.
		if (FullLevel == false)
		{
			rule_skills_main_skills rule_skills_main_skills = Rules.GetRules().skills_main_skills;
			rule_skills_main_skills.LevelUpCondition LevelUpCondition = rule_skills_main_skills.LevelUpConditions.Find(x => x.StarLevel == MainSkillNextNeedStarLevel);
			if (LevelUpCondition != null)
			{
				TextMeshSetter.SetText(skillInfoLineObject.transform, "Gold/NumberText", LevelUpCondition.GoldCost.ToString());
			}

			GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "ConditionLabels/LevelUpConditionLabel", true);
			TextMeshSetter.SetText(skillInfoLineObject.transform, "Condition/Star/NumberText", MainSkillNextNeedStarLevel.ToString());
		}
	}

	/// <summary>
	/// Compares by BaseStarLevel first and then by name, both in reverse (b against a).
	/// </summary>
	private int SortSocketSkillTree(SkillTree a, SkillTree b)
	{
		if (a.SocketTypeCondition.BaseStarLevel != b.SocketTypeCondition.BaseStarLevel)
		{
			return System.Math.Sign(b.SocketTypeCondition.BaseStarLevel - a.SocketTypeCondition.BaseStarLevel);
		}
		return string.Compare(b.name, a.name);
	}

	private void SortSocketSkillTrees(List<SkillTree> skillTrees)
	{
		// Calling the comparer with its arguments swapped undoes that reversal. The list ends in
		// ascending BaseStarLevel, with ties in ascending name order: bases 3, 1, 2 sort to 1, 2,
		// 3.
		skillTrees.Sort((x, y) => { return SortSocketSkillTree(y, x); });
	}

	/// <summary>
	/// Appends the socket-skill header, then one row for each socket-type skill tree whose
	/// condition names a character of the given class. Each row's buttons reflect the player's own
	/// record of that socket skill: acquire at level 0, upgrade when a level-up is possible,
	/// otherwise equip for the selected character.
	/// </summary>
	private void AddSocketSkillsToSkillFrameGroup(GameObject skillFrameGroup, DbCharacterInfo dbCharacterInfo, string classType, ref float y)
	{
		// 見出し.
		GameObject skillTitleLabelObject = SpawnHiddenPrefab("SkillFramePrefabs/SocketSkillTitleLabel", "SocketSkillTitleLabel");
		LocalTransformData.SetLocalPositionY(skillTitleLabelObject.transform, y);
		LocalTransformData.AttachKeepingLocal(skillTitleLabelObject.transform, SkillGroupObject.transform);
		y += SkillFrameTitleLableInterval;

		// クラス別ごとのスキル.
		CharacterFactory CharacterFactory = CharacterFactory.GetFactory();
		SkillTreeFactory skillTreeFactory = SkillTreeFactory.GetFactory();
		// Scans the prefabs LoadAll returns. A tree is skipped if it is not socket type, if its
		// condition's character prefab is missing, or if that character's class name differs from
		// classType.
		List<PrefabInfo> PrefabInfos = skillTreeFactory.LoadAll();
		List<SkillTree> SocketSkillTrees = new List<SkillTree>();
		foreach (PrefabInfo PrefabInfo in PrefabInfos)
		{
			SkillTree SkillTree = PrefabInfo.Prefab.GetComponent<SkillTree>();
			if (SkillTree.IsSocketType == false)
			{
				continue;
			}
			CharacterInfo CharacterInfo = CharacterFactory.FindPrefabComponent<CharacterInfo>(SkillTree.SocketTypeCondition.CharacterInfoName);
			if (CharacterInfo == null)
			{
				continue;
			}
			if (CharacterInfo.ClassType.ToString() != classType)
			{
				continue;
			}
			SocketSkillTrees.Add(SkillTree);
		}

		// 表示順序でソートする.
		SortSocketSkillTrees(SocketSkillTrees);

		foreach (SkillTree skillTree in SocketSkillTrees)
		{
			// The condition's character is looked up again for each row, and its display name
			// fills the star condition text below.
			CharacterInfo CharacterInfo = CharacterFactory.FindPrefabComponent<CharacterInfo>(skillTree.SocketTypeCondition.CharacterInfoName);

			// スキルの各情報行.
			GameObject skillInfoLineObject = SpawnHiddenPrefab("SkillFramePrefabs/SkillInfoLinePrefab", "SkillInfoLine");
			LocalTransformData.SetLocalPositionY(skillInfoLineObject.transform, y);
			LocalTransformData.AttachKeepingLocal(skillInfoLineObject.transform, SkillGroupObject.transform);

			GameObject skillIconObject = SpawnSkillTreeIcon(skillTree.name);
			if (skillIconObject != null)
			{
				LocalTransformData.AttachKeepingLocal(skillIconObject.transform, TransformUtil.GetTransform(skillInfoLineObject.transform, "SkillInfo/SkillIconSlot"));
			}

			y += SkillFrameInfoLineInterval;

			UserData UserData = GameInfo.GetMyUserData();
			// The player's socket skill record is matched by tree name and used directly, so every
			// listed socket tree must have a record in DbSocketSkills.
			DbSocketSkills.DbSocketSkill socketSkill = UserData.DbSocketSkills.SocketSkills.Find(x => (x.SkillTreeName == skillTree.name));
			GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "SkillInfo/SkillIconFrames/MainIconFrame", false);
			GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "SkillInfo/SkillIconFrames/SocketIconFrame", true);
			string skillLevelText = "Lv " + socketSkill.SkillLevel + "/" + skillTree.SkillTreeLevelList.Count;
			TextMeshSetter.SetText(skillInfoLineObject.transform, "SkillInfo/SkillLevelText", skillLevelText);
			string skillNameText = MultiLanguage.KeyToText(skillTree.gameObject, "title").Text;
			TextMeshSetter.SetText(skillInfoLineObject.transform, "SkillInfo/SkillNameText", skillNameText);
			GameObjectActiveSetter.SetActiveOneChildren(skillInfoLineObject.transform, "SkillInfo/SkillAttackTypes/" + skillTree.DisplayDamageAttributeType, true);
			int SkillLevel = socketSkill.SkillLevel;
			if (SkillLevel == 0)
			{
				SkillLevel = 1;
			}
			string socketSkillDescText = skillTree.MakeSkillDescText(SkillLevel);
			TextMeshSetter.SetText(skillInfoLineObject.transform, "SkillInfo/SkillExplainText", socketSkillDescText);

			GameObjectActiveSetter.SetActiveChildren(skillInfoLineObject.transform, "SkillButtons", false);
			GameObjectActiveSetter.SetActiveChildren(skillInfoLineObject.transform, "ConditionLabels", false);
			GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "Condition", false);

			// ボタン.
			GuiButton upgradeButton = TransformUtil.GetComponent<GuiButton>(skillInfoLineObject.transform, "SkillButtons/UpgradeButton");
			// All three buttons get their ids here, although only one of them is shown below.
			// UpgradeButton uses the 'SocketSkill.' prefix that OnButtonUp splits on, and the
			// other two use the bare tree name.
			upgradeButton.UserExtendId = "SocketSkill." + skillTree.name;
			GuiButton equipButton = TransformUtil.GetComponent<GuiButton>(skillInfoLineObject.transform, "SkillButtons/EquipButton");
			equipButton.UserExtendId = skillTree.name;
			GuiButton acquisitionButton = TransformUtil.GetComponent<GuiButton>(skillInfoLineObject.transform, "SkillButtons/AcquisitionButton");
			acquisitionButton.UserExtendId = skillTree.name;

			// Defaults: the chosen button starts disabled and the star condition is shown. The
			// branches below pick the button and its label and decide whether the button is
			// enabled.
			string showingButtonObjectName = string.Empty;
			string showingLabelObjectName = string.Empty;
			bool disableButton = true;
			bool needStar = true;
			bool switchingEquipButton = false;

			// At level 0 the row shows AcquisitionButton, enabled only when CanBeLevelUp allows
			// it. Above level 0 it shows UpgradeButton when a level-up is possible, otherwise
			// EquipButton.
			if (socketSkill.IsZeroLevel())
			{
				showingButtonObjectName = "AcquisitionButton";
				showingLabelObjectName = "AcquisitionConditionLabel";

				if (socketSkill.CanBeLevelUp(UserData) == true)
				{
					disableButton = false;
				}
			}
			else
			{
				if (socketSkill.CanBeLevelUp(UserData) == true)
				{
					showingButtonObjectName = "UpgradeButton";
					disableButton = false;
				}
				else
				{
					showingButtonObjectName = "EquipButton";
					switchingEquipButton = true;
					// Equip is enabled only when a character is selected, CanBeEquip accepts it,
					// and the character's equipped socket skill differs from this one by id or by
					// level. Re-equipping the exact same skill at the same level therefore stays
					// disabled.
					if (dbCharacterInfo != null && socketSkill.CanBeEquip(UserData, dbCharacterInfo))
					{
						if ((dbCharacterInfo.socket_skill_id != socketSkill.ShortSocketNameId) || (dbCharacterInfo.socket_skill_level != socketSkill.SkillLevel))
						{
							disableButton = false;
						}
					}

					// At full level there is no next star requirement, so the condition block is
					// hidden.
					if (socketSkill.IsFullLevel())
					{
						needStar = false;
					}
				}
				showingLabelObjectName = "LevelUpConditionLabel";
			}

			GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "Condition", false);
			GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "SkillButtons/" + showingButtonObjectName, true);
			GuiButtonSetter.SetButtonEnable(skillInfoLineObject.transform, "SkillButtons/" + showingButtonObjectName, (disableButton == false));
			// Reached only when the equip button is disabled and the selected character's socket
			// id matches this skill. That happens when it is already equipped at the same level,
			// or when CanBeEquip refused it.
			if (dbCharacterInfo != null && showingButtonObjectName == "EquipButton" && disableButton == true && dbCharacterInfo.socket_skill_id == socketSkill.ShortSocketNameId)
			{
				// 装備中の場合は装備中の表示を行う.
				GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "SkillButtons/" + showingButtonObjectName + "/Dimmed/Backboard_Dimmed", false);
			}
			// The gold cost is shown only with the equip button. The attach star level is
			// BaseStarLevel plus the skill level minus 1, floored at 0: base 3 at skill level 2
			// gives 4, and at level 0 or 1 gives 3. The cost comes from the socket attach rule for
			// that star level, the same lookup HasEnoughMoneyToEquip does.
			GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "Gold", switchingEquipButton);
			if (switchingEquipButton)
			{
				int AttachStarLevelOffset = socketSkill.SkillLevel - 1;
				if (AttachStarLevelOffset < 0)
				{
					AttachStarLevelOffset = 0;
				}
				int attachStarLevel = skillTree.SocketTypeCondition.BaseStarLevel + AttachStarLevelOffset;
				rule_skills_socket_skills.AttachCondition AttachCondition = Rules.GetRules().skills_socket_skills.AttachConditions.Find(x => x.StarLevel == attachStarLevel);
				TextMeshSetter.SetText(skillInfoLineObject.transform, "Gold/NumberText", AttachCondition.GoldCost.ToString());
			}

			// The condition block names the character tied to this socket skill and shows the star
			// level from GetNeedStarLevelForLevelUp. It also turns on the label picked above,
			// either acquisition or level-up.
			GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "Condition", needStar);
			if (needStar)
			{
				GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "Condition/CharacterNameText", true);
				TextMeshSetter.SetText(skillInfoLineObject.transform, "Condition/CharacterNameText", CharacterInfo.FindCharacterBasicName());
				int needStarLevel = socketSkill.GetNeedStarLevelForLevelUp();
				TextMeshSetter.SetText(skillInfoLineObject.transform, "Condition/Star/NumberText", needStarLevel.ToString());
				GameObjectActiveSetter.SetActive(skillInfoLineObject.transform, "ConditionLabels/" + showingLabelObjectName, true);
			}
		}
	}

	/// <summary>
	/// 隠しプレハブを生成する.
	/// </summary>
	private GameObject SpawnHiddenPrefab(string path, string name)
	{
		// Templates are found by path under this menu's Prefabs child and cloned with Instantiate.
		// The clone is renamed but not parented, so callers position and attach it themselves.
		Transform LoadTransform = transform.Find("Prefabs/" + path);
		if (LoadTransform == null)
		{
			return null;// 使いたい時もあるのでnullExceptionNoneで返す.
		}

		GameObject NewObject = (GameObject)GameObject.Instantiate(LoadTransform.gameObject);
		NewObject.name = name;
		return NewObject;
	}

	private void SpawnDialogFromHiddenPrefab(string path, string name)
	{
		// Clones a dialog template, points it back at this menu and routes its buttons to
		// OnMessageDialogButton. The template must carry a MessageDialog component, because it is
		// used without a check.
		GameObject DialogObject = SpawnHiddenPrefab(path, name);
		MessageDialog MessageDialog = DialogObject.GetComponent<MessageDialog>();
		MessageDialog.SetCaller(gameObject);
		MessageDialog.SetDialogButtonDelegate(OnMessageDialogButton);
	}

	/// <summary>
	/// フォーカスされたタブを設定する.
	/// </summary>
	private void SetFocusingTab(string tabName)
	{
		// Overload used by the tab buttons: no focused character, and the character list's scroll
		// point is reset.
		SetFocusingTab(tabName, null, false);
	}

	private void SetFocusingTab(string tabName, DbCharacterInfo focusingCharacterData, bool relocateFocusingCharacter)
	{
		// Re-selecting the current tab does nothing. CurrentTabName starts empty, so the first
		// call from Start always builds.
		if (CurrentTabName == tabName)
		{
			return;
		}

		// Both groups are destroyed and cleared before the new tab name is stored, so the rebuild
		// below starts from nothing.
		if (CharacterGroupObject != null)
		{
			Destroy(CharacterGroupObject);
			CharacterGroupObject = null;
		}
		if (SkillGroupObject != null)
		{
			Destroy(SkillGroupObject);
			SkillGroupObject = null;
		}
		CurrentTabName = tabName;

		Transform tabButtonsTransform = TransformUtil.GetTransform(transform, "TabMenu/TabButtons");
		if (tabButtonsTransform != null)
		{
			// A tab button is switched on only when its GameObject name equals the tab name, so
			// tab objects must be named like the part after 'TabButton.' in their ids.
			foreach (Transform child in tabButtonsTransform)
			{
				GuiButton TabButton = child.gameObject.GetComponent<GuiButton>();
				if (TabButton == null)
				{
					continue;
				}
				TabButton.SetSwitchedState(TabButton.name == tabName);
			}
		}
		// Characters are built first, because SpawnCharacters picks CurrentCharacterInfo and the
		// skill frame then shows that character.
		SpawnCharacters(tabName, focusingCharacterData, relocateFocusingCharacter);
		SpawnSkillFrameSkills(CurrentCharacterInfo);

		if (CharacterScrollerComponent != null)
		{
			// When a character was focused, the character list keeps the scroll point set by the
			// relocation. Otherwise both lists reset their point, and both always drop leftover
			// scroll velocity.
			if (!relocateFocusingCharacter)
			{
				CharacterScrollerComponent.ResetScrollingPoint();
			}
			CharacterScrollerComponent.ResetScrollingVelocity();
		}
		if (SkillScrollerComponent != null)
		{
			SkillScrollerComponent.ResetScrollingPoint();
			SkillScrollerComponent.ResetScrollingVelocity();
		}
	}
	/// <summary>
	/// Rebuilds both lists after a server change without switching tab, keeping the same character
	/// current but not scrolling to it. The skill frame is rebuilt where its old group stood, so
	/// the player keeps their place in it. With no old group, the default marker is used.
	/// </summary>
	private void RefreshUi()
	{
		if (CharacterGroupObject != null)
		{
			Destroy(CharacterGroupObject);
			CharacterGroupObject = null;
		}

		Vector3 SkillGroupPosition = TransformUtil.GetTransform(transform, "SkillFrame/SkillGroupPosition").position;
		if (SkillGroupObject != null)
		{
			SkillGroupPosition = SkillGroupObject.transform.position;
			Destroy(SkillGroupObject);
			SkillGroupObject = null;
		}

		// 現在のタブでキャラクター一覧とスキル一覧を作成する.
		SpawnCharacters(CurrentTabName, CurrentCharacterInfo, false);
		SpawnSkillFrameSkills(CurrentCharacterInfo, SkillGroupPosition);

		// エラー表示やダイアログ表示をし、所持金を減らしても、所持金が再表示されないため、ここで再表示させる.
		RefreshCharacterWealthInfo();
	}

	/// <summary>
	/// Checks gold first. With enough gold, it opens the confirmation dialog and records the tree
	/// id. The request is sent only when OnMessageDialogButton sees OK.
	/// </summary>
	private void OnMainSkillUpgradeButton(string skillTreeId)
	{
		if (CurrentCharacterInfo == null)
		{
			return;
		}

		if (HasEnoughMoneyToUpgradeMainSkill(CurrentCharacterInfo, skillTreeId) == false)
		{
			SpawnNotEnoughMoneyDialog();
			return;
		}

		SpawnDialogFromHiddenPrefab("MainSkillUpgradeConfirmDialogPrefab", "MainSkillUpgradeConfirmDialog");
		ConfirmSkillTreeId = skillTreeId;
	}

	private void OnConfirmMainSkillUpgrade()
	{
		string skillTreeId = ConfirmSkillTreeId;

		// The request carries the user id and the current character id. While it is in flight, the
		// packet object is handed to an HttpEventDialog.
		JSONObject Json = new JSONObject();
		Json.AddField("user_id", GameInfo.GetMyUserId());
		Json.AddField("character_id", CurrentCharacterInfo.character_id);

		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/characters/main_skill_level_up/set", Json, on_recv_characters_main_skill_level_up_set, null, null);
		HttpEventDialog HttpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		HttpEventDialog.AddPostingObject(httpPacket.gameObject);
	}

	/// <summary>
	/// メインスキルレベルアップ結果通知.
	/// </summary>
	private void on_recv_characters_main_skill_level_up_set(HttpPacket httpPacket)
	{
		// A result other than 'ok', or a missing pay_result, leaves the local data and the UI
		// untouched.
		JSONObject json = new JSONObject(httpPacket.Www.text);

		string Result = string.Empty;
		json.GetField(ref Result, "result", string.Empty);
		if (Result != "ok")
		{
			return;
		}

		JSONObject PayResult = json.GetField("pay_result");
		if (PayResult == null)
		{
			return;
		}

		// The updated items array is reduced to one object, which, when present, replaces the
		// player's cached item list.
		JSONObject UpdatedItems = PayResult.GetField("updated_items");
		JSONObject singleItem = JsonQueryParser.ArrayToSingleObject(UpdatedItems);
		if (singleItem != null)
		{
			UserData UserData = GameInfo.GetMyUserData();
			UserData.DbItemInfoList.DbItemInfos = GameLogIn.ReceiveItems(singleItem);
		}

		// The main skill level is raised by one locally rather than read back from the response,
		// then both lists are rebuilt.
		CurrentCharacterInfo.main_skill_level++;

		RefreshUi();
	}

	/// <summary>
	/// 装備ボタンが押されたとき.
	/// </summary>
	private void OnEquipButton(string skillTreeId)
	{
		// Equipping needs a selected character. Gold is checked before the confirmation dialog
		// opens, and the tree id waits in ConfirmSkillTreeId until OK.
		if (CurrentCharacterInfo == null)
		{
			return;
		}

		if (HasEnoughMoneyToEquip(skillTreeId) == false)
		{
			SpawnNotEnoughMoneyDialog();
			return;
		}

		SpawnDialogFromHiddenPrefab("SkillChangeConfirmDialogPrefab", "SkillChangeConfirmDialog");
		ConfirmSkillTreeId = skillTreeId;

		return;
	}

	/// <summary>
	/// Uses the same star arithmetic as GetMainSkillNeedStarLevel: a minimum of 2 and main level 2
	/// give a current level of 3 and a next level of 4, and the rule row for 4 stars sets the gold
	/// cost. If no rule row exists for that star level, the upgrade counts as not affordable.
	/// </summary>
	private bool HasEnoughMoneyToUpgradeMainSkill(DbCharacterInfo dbCharacterInfo, string skillTreeId)
	{
		// レベルアップに必要なゴールドを計算する.
		int MinStarLevel, MaxStarLevel;
		dbCharacterInfo.PrefabCharacterInfo.GetMinMaxStarLevel(out MinStarLevel, out MaxStarLevel);
		int CurrentStarLevel = MinStarLevel + dbCharacterInfo.main_skill_level - 1;
		int NextStarLevel = CurrentStarLevel + 1;
		rule_skills_main_skills.LevelUpCondition LevelUpCondition = Rules.GetRules().skills_main_skills.LevelUpConditions.Find(x => x.StarLevel == NextStarLevel);
		if (LevelUpCondition == null)
		{
			return false;
		}

		UserData UserData = GameInfo.GetMyUserData();
		// Compares the player's Item_Gold count with the cost. The item must exist, because its
		// count is read directly.
		DbItemInfo GoldItemInfo = UserData.DbItemInfoList.FindItem("Item_Gold");
		DbItemInfo HonorItemInfo = UserData.DbItemInfoList.FindItem("Item_Honor");
		if (GoldItemInfo.item_count < LevelUpCondition.GoldCost)
		{
			return false;
		}
		return true;
	}

	private bool HasEnoughMoneyToEquip(string skillTreeId)
	{// 装備するのに必要なゴールド.
		SkillTreeFactory skillFactory = SkillTreeFactory.GetFactory();
		SkillTree skillTree = skillFactory.FindPrefabComponent<SkillTree>(skillTreeId);

		// ユーザーの所持金.
		UserData UserData = GameInfo.GetMyUserData();
		DbItemInfo GoldItemInfo = UserData.DbItemInfoList.FindItem("Item_Gold");

		// ゴールドを計算する.
		DbSocketSkills.DbSocketSkill socketSkill = UserData.DbSocketSkills.FindSocketSkill(skillTreeId);
		// The attach star level is BaseStarLevel plus the skill level minus 1, floored at 0, which
		// matches the gold shown on the equip row.
		int CurrentSocketSkillLevel = socketSkill.SkillLevel - 1;
		if (CurrentSocketSkillLevel < 0)
		{
			CurrentSocketSkillLevel = 0;
		}
		int attachStarLevel = skillTree.SocketTypeCondition.BaseStarLevel + CurrentSocketSkillLevel;
		rule_skills_socket_skills.AttachCondition AttachCondition = Rules.GetRules().skills_socket_skills.AttachConditions.Find(x => x.StarLevel == attachStarLevel);
		if (GoldItemInfo.item_count < AttachCondition.GoldCost)
		{
			return false;
		}
		return true;
	}

	private void SpawnNotEnoughMoneyDialog()
	{
		SpawnDialogFromHiddenPrefab("NotEnoughGoldDialogPrefab", "NotEnoughGoldDialog");
	}

	/// <summary>
	/// Sends the equip request for the selected character with the tree's short socket id. That
	/// same short id travels as the packet's ParamObject, so the response handler knows what was
	/// equipped.
	/// </summary>
	private void OnConfirmEquip()
	{
		if (ConfirmSkillTreeId == string.Empty)
		{
			return;
		}
		string shortSkillTreeName = SkillTree.ToShortSocketNameId(ConfirmSkillTreeId);

		JSONObject json = new JSONObject();
		json.AddField("user_id", GameInfo.GetMyUserId());
		json.AddField("character_id", CurrentCharacterInfo.character_id);
		json.AddField("socket_skill_id", shortSkillTreeName);
		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/characters/socket_skill/set", json, on_recv_characters_socket_skill_set, null, shortSkillTreeName);
		HttpEventDialog HttpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		HttpEventDialog.AddPostingObject(httpPacket.gameObject);
	}

	/// <summary>
	/// ソケットスキル装備結果通知.
	/// </summary>
	private void on_recv_characters_socket_skill_set(HttpPacket httpPacket)
	{
		// Uses the same result and pay_result gating and the same item refresh as the main-skill
		// response.
		string jsonText = httpPacket.Www.text;
		JSONObject json = new JSONObject(jsonText);

		string result = string.Empty;
		json.GetField(ref result, "result", string.Empty);
		if (result != "ok")
		{
			return;
		}

		JSONObject PayResult = json.GetField("pay_result");
		if (PayResult == null)
		{
			return;
		}

		JSONObject UpdatedItems = PayResult.GetField("updated_items");
		JSONObject singleItem = JsonQueryParser.ArrayToSingleObject(UpdatedItems);
		UserData UserData = GameInfo.GetMyUserData();
		if (singleItem != null)
		{
			UserData.DbItemInfoList.DbItemInfos = GameLogIn.ReceiveItems(singleItem);
		}

		// The short id from the request is written to the character, together with the player's
		// current level of that socket skill. ExtendClientRedundantFields is then called on the
		// character before the lists are rebuilt.
		string shortSocketNameId = (string)httpPacket.ParamObject;
		DbSocketSkills.DbSocketSkill socketSkill = UserData.DbSocketSkills.FindSocketSkillByShortSocketNameId(shortSocketNameId);
		CurrentCharacterInfo.socket_skill_id = shortSocketNameId;
		CurrentCharacterInfo.socket_skill_level = socketSkill.SkillLevel;
		CurrentCharacterInfo.ExtendClientRedundantFields();

		RefreshUi();
	}

	/// <summary>
	/// ソケットスキル強化ボタンが押されたとき.
	/// </summary>
	private void OnSocketSkillUpgradeButton(string skillTreeId)
	{
		// Upgrade and acquisition share one request path, with no confirmation dialog and no local
		// gold check.
		OnSocketSkillLevelUp(skillTreeId);
	}

	/// <summary>
	/// ソケットスキル取得ボタンが押されたとき.
	/// </summary>
	private void OnAcquisitionButton(string skillTreeId)
	{
		OnSocketSkillLevelUp(skillTreeId);
	}

	/// <summary>
	/// ソケットスキルレベルアップ.
	/// </summary>
	private void OnSocketSkillLevelUp(string skillTreeId)
	{
		// The level-up request names the socket skill by its short id, plus a reason character
		// chosen by FindLevelUpReasonCharacter.
		JSONObject json = new JSONObject();
		json.AddField("user_id", GameInfo.GetMyUserId());
		json.AddField("socket_skill_id", SkillTree.ToShortSocketNameId(skillTreeId));

		UserData userData = GameInfo.GetMyUserData();
		DbSocketSkills.DbSocketSkill socketSkill = userData.DbSocketSkills.SocketSkills.Find(x => x.SkillTreeName == skillTreeId);
		DbCharacterInfo DbCharacterInfo = socketSkill.FindLevelUpReasonCharacter(userData);
		// With no reason character, nothing is sent and the UI stays as it was.
		if (DbCharacterInfo == null)
		{
			return;
		}
		json.AddField("reason_character_id", DbCharacterInfo.character_id);

		// The socket skill record itself travels as ParamObject, so the response handler can raise
		// its level.
		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot("/socket_skills/level_up/set", json, socket_skills_level_up_set, null, socketSkill);
		HttpEventDialog HttpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		HttpEventDialog.AddPostingObject(httpPacket.gameObject);
	}

	/// <summary>
	/// ダイアログのボタンが押されたとき.
	/// </summary>
	public void OnMessageDialogButton(DialogBase messageDialog, GuiButton guiButton, bool buttonDown)
	{
		// Only releases act. OK on either confirmation dialog closes it and sends the matching
		// request. Any other button, or any other dialog such as the not-enough-gold one, just
		// closes the dialog.
		if (buttonDown == true)
		{
			return;
		}
		if (messageDialog.DialogId == "SkillChangeConfirmDialog")
		{
			if (guiButton.ButtonId == "OkButton")
			{
				messageDialog.CloseDilaog();
				OnConfirmEquip();
			}
			else
			{
				messageDialog.CloseDilaog();
			}
		}
		else if (messageDialog.DialogId == "MainSkillUpgradeConfirmDialog")
		{
			if (guiButton.ButtonId == "OkButton")
			{
				messageDialog.CloseDilaog();
				OnConfirmMainSkillUpgrade();
			}
			else
			{
				messageDialog.CloseDilaog();
			}
		}
		else
		{
			messageDialog.CloseDilaog();
		}
	}

	private void socket_skills_level_up_set(HttpPacket httpPacket)
	{
		CDebug.Log(httpPacket.Www.text);
		// Unlike the other handlers, this one compares the raw response text itself with 'ok'. On
		// 'ok' the record's level rises by one locally, and the lists are rebuilt whatever the
		// answer.
		if (httpPacket.Www.text == "ok")
		{
			// サーバーのスキルを加算させる.
			DbSocketSkills.DbSocketSkill socketSkillData = (DbSocketSkills.DbSocketSkill)httpPacket.ParamObject;
			socketSkillData.SkillLevel++;
		}

		RefreshUi();
	}

	/// <summary>
	/// Takes effect only if called before Start, which is the only reader. Zero means no initial
	/// character.
	/// </summary>
	public void SetInitialCharacterId(ulong initialCharacterId)
	{
		InitialCharacterId = initialCharacterId;
	}
}
