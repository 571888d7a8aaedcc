/*
 * Shows a player's characters as a scrollable grid of cards, filtered by class tabs, with a bottom
 * menu whose mode decides what tapping a card does: open the character info dialog, pick the
 * representative character, or mark cards for sale. Start needs DisplayUserData, set through
 * SetDisplayUserData, because the count text and the first card spawn read it without a null
 * check. Selection state is not kept in a list: each card's active "SelectedCard" child is the
 * selection, and FindSelectedCharacters reads it back by parsing the id stored in the card's
 * button. Selling, changing the representative and expanding slots each post to the game server;
 * the sell and expand responses update local user data and refresh the cards or count text.
 */
using UnityEngine;
using System.Collections.Generic;


public class TroopMenu : MainMenuBase
{
	/// <summary>
	/// Each value's name must match a child object under BottomMenu/BottomModes, because
	/// SetButtonMenuFocus activates the child whose name equals the enum value's ToString().
	/// </summary>
	public enum BOTTOM_MENU_MODE
	{
		MODE_NONE,
		MODE_NORMAL,
		MODE_SELECT_USER_CHARACTER,
		MODE_SELL_CHARACTERS
	};

	public enum CHARACTER_SORTING_TYPE
	{
		SORTING_AS_BATTLE_IN,
		SORTING_AS_CHARACTER_TYPE
	};


	public GameObject CharacterInfoDialogPrefab = null;
	public GameObject Dialog_SlotExtentionPrefab = null;
	public GameObject Dialog_NotEnoughDiamondToExpandSlotPrefab = null;
	public GameObject Dialog_SlotIsFullPrefab = null;
	public GameObject Dialog_Confirm_SellCharactersPrefab = null;
	public GameObject Dialog_FullSellingCharactersPrefab = null;
	public GameObject Dialog_RemainedCharacterLackCountPrefab = null;
	public GameObject BattleCardPrefab = null;
	public GameObject CardGroupPrefab = null;
	/// <summary>
	/// The x and y spacing between grid columns and rows; the absolute y value times the row count
	/// also sets the scroll size.
	/// </summary>
	public Vector3 CardInterval;

	/// <summary>
	/// Decides in OnTouchScrollerButton whether a card tap opens info, toggles sale selection or
	/// sets the representative.
	/// </summary>
	private BOTTOM_MENU_MODE BottomMenuMode;

	/// <summary>
	/// Either "Character_All" or one of the GUI_MENU_GROUP_CHARACTER_* tab names; SpawnCards reads
	/// it to decide between sorting everyone and filtering by class.
	/// </summary>
	private string CharacterBaseName = string.Empty;
	/// <summary>
	/// The user whose characters are shown, which can be another player; IsMe and user id checks
	/// gate every server-changing action on it.
	/// </summary>
	private UserData DisplayUserData = null;

	/// <summary>
	/// Column count of the grid; used as a divisor and modulus when placing cards, so it must not
	/// be zero.
	/// </summary>
	public int MaxHorizontalCards = 6;

	/// <summary>
	/// Ids moved to the front of the list; while non-empty, those cards show as selected without a
	/// check mark, the representative star is hidden and the bottom menu is hidden.
	/// SetDisplayUserData may replace it with null.
	/// </summary>
	private List<System.UInt64> UpSortingCharacterIds = new List<System.UInt64>();

	// 機能アンロックイベント用.
	private CinemaDialog TutorialDialog = null;

	/// <summary>
	/// Root object of all current cards; only one exists at a time, since SpawnCards destroys the
	/// old one before building a new one.
	/// </summary>
	private GameObject CardGroup = null;

	// タッチスクローラーコンポーネント.
	private TouchScroller TouchScrollerComponent = null;

	public TroopMenu ()
	{
	}

	/// <summary>
	/// Null and empty lists both count as no up-sorted characters.
	/// </summary>
	private bool HasUpSortingCharacters() {
		if (this.UpSortingCharacterIds == null) {
			return false;
		}
		return (0 < this.UpSortingCharacterIds.Count);
	}

	/// <summary>
	/// Resolves each id against DisplayUserData, skipping ids it does not hold, so the result can
	/// be shorter than the id list or empty; it is null only when there are no ids at all.
	/// </summary>
	private List<DbCharacterInfo> FindUpSortingCharacters() {
		if (!this.HasUpSortingCharacters()) {
			return null;
		}
		List<DbCharacterInfo> characters = new List<DbCharacterInfo>();
		foreach (System.UInt64 id in this.UpSortingCharacterIds) {
			DbCharacterInfo character = this.DisplayUserData.FindCharacter(id);
			if (character == null) {
				continue;
			}
			characters.Add(character);
		}
		return characters;
	}

	public override void Start()
	{
		// Base setup runs first; the steps after it read the touch scroller and DisplayUserData,
		// so the order is fixed.
		base.Start();

		// メニュー開始時にサーバーからユーザデータを取得する.
		GameInfo.RefreshLocalUserDataOnEnter();

		// タッチスクローラーのコンポーネントを検索する.
		this.TouchScrollerComponent = GetComponent<TouchScroller>();
		// The TouchScroller must sit on the same object; this line dereferences it without the
		// null checks used elsewhere.
		this.TouchScrollerComponent.SetTouchScrollerButtonDelegate(this.OnTouchScrollerButton);

		// リージョンをアクティブにする.
		GuiRegionManager.ActiveRegion(this.TouchScrollerComponent.PanelRegion, true);

		// 所持金の情報を更新する.
		this.RefreshCharacterWealthInfo();

		// 兵数(最大数/最大格納数)を更新する.
		this.RefreshTroopCountTextUi();

		// Spawns the first set of cards, showing every character.
		this.SetFocusGroup("Character_All");

		// 下メニューはボタンメニューにする.
		this.SetButtonMenuFocus(BOTTOM_MENU_MODE.MODE_NORMAL);

		// サブメニューの上部バーのスパウン.
		this.SpawnSubMenuTopBar();
	}

	/// <summary>
	/// Stores the tab, switches the tab buttons and rebuilds the cards, then scrolls back to the
	/// top so a new list does not open at the old scroll position.
	/// </summary>
	private void SetFocusGroup(string characterBaseName)
	{
		this.CharacterBaseName = characterBaseName;
		string characterClass = ConvertCharacterBaseNameToCharacterClassName(characterBaseName);
		this.SpawnCardGroup(characterBaseName, characterClass);

		// スクローラーを最初に戻す.
		if (this.TouchScrollerComponent != null)
		{
			this.TouchScrollerComponent.ResetScrollingPoint();
			this.TouchScrollerComponent.ResetScrollingVelocity();
		}
	}

	/// <summary>
	/// Marks as switched on only the tab button whose object name equals the base name. If
	/// "Character_Tab_Menu/TabButtons" is missing it returns before SpawnCards, so no cards are
	/// built at all.
	/// </summary>
	private void SpawnCardGroup(string characterBaseName, string characterClass)
	{
		// タブのボタンのステート変更.
		Transform tabButtons = transform.Find("Character_Tab_Menu/TabButtons");
		if (tabButtons == null)
		{
			return;
		}
		foreach (Transform child in tabButtons)
		{
			GuiButton child_GuiButton_Component = child.gameObject.GetComponent<GuiButton>();
			if (child_GuiButton_Component == null)
			{
				continue;
			}
			if (child.gameObject.name == characterBaseName)
			{
				child_GuiButton_Component.SetSwitchedState(true);
			}
			else
			{
				child_GuiButton_Component.SetSwitchedState(false);
			}
		}

		this.SpawnCards();
	}

	/// <summary>
	/// Lets other code force the cards to be rebuilt after it has changed the displayed characters.
	/// </summary>
	public void CharactersAreChangedByExternal()
	{
		this.SpawnCards();
	}

	private void LateUpdate()
	{
		// Re-sorts all renderers every frame after updates so card layers draw in the right order.
		LevelManager.SortAllRenderers();
	}


	// GUIの更新.
	private void Update()
	{
		this.CheckMenuUiInput();
	}
	/// <summary>
	/// Checks scroller input before the menu buttons each frame, so scroll gestures are handled
	/// first; returns the result of the menu button check, or false with no GUI manager.
	/// </summary>
	private bool CheckMenuUiInput()
	{
		GuiManager guiManager = GuiManager.GetGuiManager();
		if (guiManager == null)
		{
			return false;
		}

		// スクローラーを優先.
		if (this.TouchScrollerComponent != null)
		{
			this.TouchScrollerComponent.CheckUiInput();
		}

		return GuiManager.CheckGuiInput(GUI_MENU_BUTTON, this.OnButton);
	}

	public void OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
	{
		// Only button release does anything; presses are ignored.
		if (!buttonDown)
		{
			this.OnButtonUp(guiButton);
		}
	}
	public void OnButtonUp(GuiButton button)
	{
		CDebug.Log("on button up " + button.ButtonId);

		string buttonId = button.ButtonId;
		// Tab button ids carry the group after a dot, e.g. "TabButton.Character_Knight" splits
		// into "TabButton" and "Character_Knight", and the second token is passed to
		// SetFocusGroup; extra tokens are ignored.
		string[] tokens = buttonId.Split('.');

		if (buttonId == "Normal_UserCharacterButton")
		{
			this.SetButtonMenuFocus(BOTTOM_MENU_MODE.MODE_SELECT_USER_CHARACTER);
		}
		else if (buttonId == "Normal_SellCharactersButton")
		{
			this.SetButtonMenuFocus(BOTTOM_MENU_MODE.MODE_SELL_CHARACTERS);
		}
		else if (buttonId == "SellCharacters_CancelButton")
		{
			// Selection visuals live on the cards, so leaving sell mode must clear them or they
			// would stay marked in normal mode.
			this.DeselectAllBattleCardBackground();
			this.SetButtonMenuFocus(BOTTOM_MENU_MODE.MODE_NORMAL);
		}
		else if (buttonId == "SellCharacters_SellButton")
		{
			this.OnSellCharacters_SellButton(button);
		}
		else if (buttonId == "SelectUserCharacter_CancelButton")
		{
			this.DeselectAllBattleCardBackground();
			this.SetButtonMenuFocus(BOTTOM_MENU_MODE.MODE_NORMAL);
		}
		else if (buttonId == "HeroNumberPlusButton")
		{
			this.OnHeroNumberPlusButton(button);
		}
		else if (2 <= tokens.Length && tokens[0] == "TabButton")
		{
			this.SetFocusGroup(tokens[1]);
		}
		else
		{
			// Any id not matched here is left to the base menu.
			base.OnButtonUp(button);
		}
	}

	/// <summary>
	/// Maps a tab name to the class type name compared against PrefabCharacterInfo.ClassType, e.g.
	/// "Character_Archer" gives "archer"; any other name, including "Character_All", comes back
	/// unchanged.
	/// </summary>
	private static string ConvertCharacterBaseNameToCharacterClassName(string characterBaseName)
	{
		switch (characterBaseName)
		{
		case TroopMenu.GUI_MENU_GROUP_CHARACTER_KNIGHT:
			return CharacterClassType.CLASS_TYPE.knight.ToString();
		case TroopMenu.GUI_MENU_GROUP_CHARACTER_STRIKER:
			return CharacterClassType.CLASS_TYPE.striker.ToString();
		case TroopMenu.GUI_MENU_GROUP_CHARACTER_ARCHER:
			return CharacterClassType.CLASS_TYPE.archer.ToString();
		case TroopMenu.GUI_MENU_GROUP_CHARACTER_GUNNER:
			return CharacterClassType.CLASS_TYPE.gunner.ToString();
		case TroopMenu.GUI_MENU_GROUP_CHARACTER_MAGICIAN:
			return CharacterClassType.CLASS_TYPE.magician.ToString();
		default:
			return characterBaseName;
		}
	}


	/// <summary>
	/// Handles taps on cards inside the scroller, and only on release; what happens depends on
	/// BottomMenuMode.
	/// </summary>
	private void OnTouchScrollerButton(TouchScroller touchScroller, GuiButton button, bool buttonDown, object paramObject)
	{
		if (buttonDown)
		{
			return;
		}

		if (button.ButtonId == "CharacterButton")
		{
			// カードの親はカードピボットなので、カードピボットの一つ上の親から子のステートを設定する.
			Transform cardPivotTransform = button.transform.parent;
			// The button's parent holds the NormalCard, SelectedCard and RepresentativeCharacter
			// children that the cases below switch.
			if (cardPivotTransform == null)
			{
				return;
			}

			switch (this.BottomMenuMode)
			{
			case BOTTOM_MENU_MODE.MODE_NORMAL:
				{
					GameObject spawnedDialogObject = this.SpawnCharacterInfoDialog();
					if (spawnedDialogObject != null)
					{
						CharacterInfoMenu characterInfoMenu = spawnedDialogObject.GetComponent<CharacterInfoMenu>();
						if (characterInfoMenu != null)
						{
							// UserExtendId holds the character id written by SetBattleCardState;
							// if parsing fails the id stays 0.
							System.UInt64 userCharacterId = 0;
							System.UInt64.TryParse(button.UserExtendId, out userCharacterId);
							characterInfoMenu.SetSelectedCharacterId(userCharacterId);
						}
					}
				}
				break;
			case BOTTOM_MENU_MODE.MODE_SELL_CHARACTERS:
				{
					Transform selectedCard = cardPivotTransform.Find("SelectedCard");
					if (selectedCard == null)
					{
						break;
					}
					// The current state is read so the tap can toggle it; the limits below are
					// only checked when a card is about to become selected, so deselecting always
					// works.
					bool selectedState = selectedCard.gameObject.activeSelf;
					if (!selectedState)
					{
						// Refuses a 31st selection: with 30 cards already selected the
						// full-selection dialog appears and nothing toggles.
						if (IsFullSellingCharacterSelected()) {
							DialogBase.SpawnDialog(this.Dialog_FullSellingCharactersPrefab, this.OnMessageDialogButton, this.gameObject);
							return;
						}
						if (IsRemainedCharactersLackCount()) {
							DialogBase.SpawnDialog(this.Dialog_RemainedCharacterLackCountPrefab, this.OnMessageDialogButton, this.gameObject);
							return;
						}
					}
					// Swaps the two visuals: a selected card goes back to normal and a normal card
					// becomes selected.
					GameObjectActiveSetter.SetActive(cardPivotTransform, "NormalCard", selectedState);
					GameObjectActiveSetter.SetActive(cardPivotTransform, "SelectedCard", !selectedState);

					// The price is recomputed from every selected card after the toggle, so it
					// always matches the current selection.
					int burningHonors = this.characters_to_honors();
					TextMeshSetter.SetText(this.transform, "BottomMenu/BottomModes/MODE_SELL_CHARACTERS/PriceHonorsText", burningHonors.ToString());
				}
				break;
			case BOTTOM_MENU_MODE.MODE_SELECT_USER_CHARACTER:
				{
					// Clears the star on every card and puts it on this one before the id is
					// checked, so an id of 0 leaves the star moved but the mode unchanged.
					this.DeselectRepresentativeCharacterIcon();
					GameObjectActiveSetter.SetActive(cardPivotTransform, "RepresentativeCharacter", true);

					System.UInt64 userCharacterId = 0;
					System.UInt64.TryParse(button.UserExtendId, out userCharacterId);

					if (userCharacterId == 0)
					{
						break;
					}

					DbCharacterInfo selectedCharacter = this.DisplayUserData.DbCharacterInfoList.FindCharacter(userCharacterId);
					// Picking the current representative again just returns to normal mode with
					// nothing sent. Otherwise the change is made locally first and the send below
					// compares it against the data captured when the menu opened, as updated by
					// each send.
					if (selectedCharacter.character_id == this.DisplayUserData.DbUserInfo.user_character_id)
					{
						this.SetButtonMenuFocus(BOTTOM_MENU_MODE.MODE_NORMAL);
					}
					else
					{
						// The local change is made first; SendToServerChangedUserCharacter then
						// compares it with the baseline user data to decide whether to post.
						this.DisplayUserData.DbUserInfo.user_character_id = selectedCharacter.character_id;

						// サーバーに送る.
						this.SendToServerChangedUserCharacter();
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Counts the cards already selected before this tap; 30 or more means the limit is reached.
	/// </summary>
	private bool IsFullSellingCharacterSelected() {
		List<DbCharacterInfo> characters = this.FindSelectedCharacters();
		if (characters != null && 30 <= characters.Count) {
			return true;
		}
		return false;
	}

	private bool IsRemainedCharactersLackCount() {
		List<DbCharacterInfo> characters = this.FindSelectedCharacters();
		UserData userData = GameInfo.GetMyUserData();
		int heroCounts = userData.DbCharacterInfoList.ComputeHeroCharactersCount();
		// With 10 heroes and 7 selected, 10 - 7 = 3 and the next selection is refused, so a sale
		// can never leave fewer than 3 heroes. The count comes from the local user's data, not the
		// displayed one.
		int selectedCount = (characters != null) ? characters.Count : 0;
		if (heroCounts - selectedCount <= 3) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sets every card back to its normal visual; does nothing when no card group exists.
	/// </summary>
	private void DeselectAllBattleCardBackground()
	{
		if (this.CardGroup == null)
		{
			return;
		}

		Transform cardPivotRoot = this.CardGroup.transform.Find("CardPivot");
		foreach (Transform cardPivot in cardPivotRoot)
		{
			GameObjectActiveSetter.SetActive(cardPivot, "NormalCard", true);
			GameObjectActiveSetter.SetActive(cardPivot, "SelectedCard", false);
		}
	}

	/// <summary>
	/// Hides the representative star on every card so only one can show.
	/// </summary>
	private void DeselectRepresentativeCharacterIcon()
	{
		if (this.CardGroup == null)
		{
			return;
		}

		Transform cardPivotRoot = this.CardGroup.transform.Find("CardPivot");
		foreach (Transform cardPivot in cardPivotRoot)
		{
			GameObjectActiveSetter.SetActive(cardPivot, "RepresentativeCharacter", false);
		}
	}


	/// <summary>
	/// Writes three counters from DisplayUserData's items into the top bar; the sword and diamond
	/// counts get an "x" prefix, e.g. 12 diamonds show as "x12", while gold shows the bare number.
	/// Any missing bar object just skips that counter.
	/// </summary>
	public void RefreshCharacterWealthInfo()
	{
		Transform statusBarTransform = this.transform.Find("TroopMenu_TopBar");
		if (statusBarTransform == null)
		{
			return;
		}

		Transform swordTransform = statusBarTransform.Find("Sword");
		if (swordTransform != null)
		{
			Transform swordTextTransform = swordTransform.Find("SwordText");
			if (swordTextTransform != null)
			{
				GuiLetterText swordGuiLetterText = swordTextTransform.gameObject.GetComponent<GuiLetterText>();
				int swordCount = this.DisplayUserData.DbItemInfoList.GetItemCount("Item_Ticket_Meat");
				swordGuiLetterText.SetText( "x" + swordCount );
			}
		}

		Transform goldTransform = statusBarTransform.Find("Gold");
		if (goldTransform != null)
		{
			Transform goldTextTransform = goldTransform.Find("GoldText");
			if (goldTextTransform != null)
			{
				GuiLetterText goldGuiLetterText = goldTextTransform.gameObject.GetComponent<GuiLetterText>();
				int goldCount = this.DisplayUserData.DbItemInfoList.GetItemCount("Item_Gold");
				goldGuiLetterText.SetText(goldCount.ToString());
			}
		}

		Transform diamondTransform = statusBarTransform.Find("Diamond");
		if (diamondTransform != null)
		{
			Transform diamondTextTransform = diamondTransform.Find("DiamondText");
			if (diamondTextTransform != null)
			{
				GuiLetterText diamondGuiLetterText = diamondTextTransform.gameObject.GetComponent<GuiLetterText>();
                int diamondCount = this.DisplayUserData.DbItemInfoList.GetItemCount("Item_Diamond");
				diamondGuiLetterText.SetText( "x" + diamondCount );
			}
		}
	}

	private void DestroyCardGroup()
	{
		if (this.CardGroup != null)
		{
			GameObject.Destroy(this.CardGroup);
			this.CardGroup = null;
		}
	}

	/// <summary>
	/// Builds a new card group, hands it to the tutorial dialog and scroller, then lays out one
	/// card per usable character in rows of MaxHorizontalCards. The group is created before the
	/// empty checks, so an empty list still leaves an empty group and skips the scroll size update.
	/// </summary>
	private void SpawnCardsByCharacterData(List<DbCharacterInfo> characterDataList)
	{
		this.CardGroup = GameObject.Instantiate(this.CardGroupPrefab) as GameObject;
		this.CardGroup.name = "CardGroup";

		// 機能アンロックイベント用.
		if (this.TutorialDialog != null)
		{
			this.TutorialDialog.SetCinemaObject("TroopMenuCardGroup", this.CardGroup);
		}

		// スクローラーにカードグループを設定.
		if (this.TouchScrollerComponent != null)
		{
			this.TouchScrollerComponent.SetScrollingTouchButton(this.CardGroup);
		}

		GameInfo gameInfo = GameInfo.GetGameInfo();
		if (gameInfo == null)
		{
			return;
		}

		if (characterDataList == null)
		{
			return;
		}
		if (characterDataList.Count <= 0)
		{
			return;
		}

		int battleCardIndex = 0;

		int maxHorizontalCards = this.MaxHorizontalCards;
		Transform cardPivotRoot = this.CardGroup.transform.Find("CardPivot");
		int sortingOrder = 0;
		int spawnedH = 0;
		int spawnedV = 0;
		int icount = 0;

		List<DbCharacterInfo> upSortingCharacters = this.FindUpSortingCharacters();

		foreach (DbCharacterInfo characterData in characterDataList)
		{
			if (characterData == null)
			{
				CDebug.Log("error: empty data");
				continue;
			}

			// Creature-role characters and those without prefab info are skipped; icount only
			// advances for cards that are spawned, so the grid has no gaps.
			if (characterData.PrefabCharacterInfo == null || characterData.PrefabCharacterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE) {
				continue;
			}

			// 横に複数スパウンドするかどうかのカウント.
			spawnedH = icount % this.MaxHorizontalCards;

			// 縦にスパウンドするかどうかのカウント.
			spawnedV = icount / this.MaxHorizontalCards;

			// カードのスパウン.
			GameObject battleCard = this.SpawnCard(battleCardIndex, characterData, spawnedH, spawnedV, cardPivotRoot, ref sortingOrder);

			// Counts spawned cards and gives each a unique name, "BattleCard0", "BattleCard1" and
			// so on.
			battleCardIndex++;

			// 上ソート中の編成キャラクターにセットする.
			bool battleInSelectedCharacter = false;
			// A card is shown as selected when its character id is among the up-sorted characters.
			if (upSortingCharacters != null && upSortingCharacters.Find(
													(DbCharacterInfo d) =>
													{
														if (d == null) {
															return false;
														}
														return (d.character_id == characterData.character_id);
													}
												) != null)
			{
				battleInSelectedCharacter = true;
			}
			this.SetBattleCardState(battleCard, characterData, battleInSelectedCharacter);

			icount++;
		}

		// スクローラーサイズのセット.
		if (this.TouchScrollerComponent != null)
		{
			// Uses the column and row of the last spawned card: with 6 columns and 8 cards the
			// last one has icount 7, so spawnedH is 1 and spawnedV is 1, giving 2 rows of scroll
			// height.
			int scrollHeight = spawnedV;
			if (0 < spawnedH)
			{
				scrollHeight += 1;
			}
			this.TouchScrollerComponent.SetScrollingSize(Mathf.Abs(scrollHeight * this.CardInterval.y));
		}
	}

	/// <summary>
	/// Creates one card at grid cell (x, y) under the card pivot root and fills in its icon, stars,
	/// level, upgrade text, representative star and class icon. Returns null if there is no
	/// character factory or the card has no icon position; a null card is then skipped by
	/// SetBattleCardState. sortingOrder is passed by ref but not changed here.
	/// </summary>
	private GameObject SpawnCard(int battleCardIndex, DbCharacterInfo characterData, int x, int y, Transform parentTransform, ref int sortingOrder)
	{
		CharacterFactory factory = CharacterFactory.GetFactory();
		if (factory == null)
		{
			return null;
		}

		// カードをスパウンド.
		GameObject battleCard = GameObject.Instantiate(this.BattleCardPrefab) as GameObject;
		battleCard.name = "BattleCard" + battleCardIndex;
		// The position is set as a local offset from the pivot, e.g. cell (2, 1) goes to (2 *
		// CardInterval.x, 1 * CardInterval.y).
		battleCard.transform.localPosition = new Vector3(x * this.CardInterval.x, y * this.CardInterval.y, 0.0f);
		LocalTransformData.AttachKeepingLocal(battleCard.transform, parentTransform);

		// キャラアイコンのスパウン.
		Transform characterPosition = battleCard.transform.Find("CardIconPosition");
		if (characterPosition == null)
		{
			return null;
		}
		GameObject iconObject = GuiCharacterSpawner.SpawnCharacterBodyIcon(characterData.CharacterInfoName, characterData.star_level);
		if (iconObject != null)
		{
			LocalTransformData.AttachKeepingLocal(iconObject.transform, characterPosition);
		}

		// スター数を設定.
		Transform starsTransform = battleCard.transform.Find("Stars");
		if (starsTransform != null)
		{
			string star_level_name = "Star" + characterData.star_level;	// 例 "Star4" : 星四つ表示.
			// Only the star child named for the level stays active; every other star child is
			// hidden.
			foreach (Transform star in starsTransform)
			{
				if (star.gameObject.name == star_level_name)
				{
					GameObjectActiveSetter.SetActive(star, true);
				}
				else
				{
					GameObjectActiveSetter.SetActive(star, false);
				}
			}
		}

		// レベル数を設定.
		string charLevelText = "Lv " + characterData.char_level + "/" + StateCalculator.GetMaxCharacterLevel(characterData.star_level);
		// Shows the current level over the star level's maximum, e.g. level 12 with a maximum of
		// 40 reads "Lv 12/40".
		TextMeshSetter.SetText(battleCard.transform, "CharacterLevelText/NumberText", charLevelText);

		// アップグレードレベル数を設定.
		int minPartLevel = 0;
		int fullUpgradePartCount = 0;
		int limitedLevel = Rules.GetRules().characters_reinforcements.GetMaxReinforcementLevel(characterData.star_level);
        for (int iPart = 0; iPart < 2; iPart++)
		{
			minPartLevel = Mathf.Max(minPartLevel, characterData.part_levels[iPart]);
			if (limitedLevel <= characterData.part_levels[iPart])
			{
				fullUpgradePartCount++;
			}
		}
		// Both parts at or above the star level's reinforcement limit show the max label instead
		// of a number; e.g. with a limit of 10, parts 10 and 12 show max, while parts 10 and 4
		// show "+10".
		if (2 <= fullUpgradePartCount)
		{
			GameObjectActiveSetter.SetActive(battleCard.transform, "CharacterUpgradeText", false);	// 非アクティブに)
			GameObjectActiveSetter.SetActive(battleCard.transform, "CharacterMaxText", true);	// 上限到達
		}
		else
		{
			GameObjectActiveSetter.SetActive(battleCard.transform, "CharacterUpgradeText", true);	// アクティブに)
			GameObjectActiveSetter.SetActive(battleCard.transform, "CharacterMaxText", false);	// 非アクティブ

			string upgradeLevel = "+" + minPartLevel;
			TextMeshSetter.SetText(battleCard.transform, "CharacterUpgradeText/NumberText", upgradeLevel);
		}

		// 代表キャラクターを星で表わす.
        if (
            (characterData.character_id == this.DisplayUserData.DbUserInfo.user_character_id) &&
            !this.HasUpSortingCharacters()
        ) {
			// The star marks the displayed user's representative character, but never while an
			// up-sorted list is shown.
			GameObjectActiveSetter.SetActive(battleCard.transform, "RepresentativeCharacter", true);
		}
		else
		{
			GameObjectActiveSetter.SetActive(battleCard.transform, "RepresentativeCharacter", false);
		}

		// 兵科タイプを設定.
		GameObjectActiveSetter.SetActiveOneChildren(battleCard.transform, "ClassIcons/" + characterData.PrefabCharacterInfo.ClassType.ToString(), true);

		return battleCard;
	}

	/// <summary>
	/// Stores the character id on the card's button, which is how taps and FindSelectedCharacters
	/// find the character again, and shows up-sorted cards as selected with the check mark hidden.
	/// A false flag leaves the card as spawned.
	/// </summary>
	private void SetBattleCardState(GameObject battleCard, DbCharacterInfo characterData, bool battleInSelectedCharacter)
	{
		if (battleCard == null)
		{
			return;
		}

		GameInfo gameInfo = GameInfo.GetGameInfo();

		// クリック時のユーザキャラクターIDの保持.
		Transform characterButton = battleCard.transform.Find("CharacterButton");
		if (characterButton != null)
		{
			GuiButton characterButtonComponent = characterButton.gameObject.GetComponent<GuiButton>();
			characterButtonComponent.UserExtendId = characterData.character_id.ToString();
		}

		// 編成キャラクターが編成されているかどうかによって切り替える.
		if (battleInSelectedCharacter)
		{
			GameObjectActiveSetter.SetActive(battleCard.transform, "NormalCard", false);
			GameObjectActiveSetter.SetActive(battleCard.transform, "SelectedCard", true);

			// チェックマークを非アクティブに.
			GameObjectActiveSetter.SetActive(battleCard.transform, "SelectedCard/icon_check", false);
		}
	}


	/// <summary>
	/// Opens the character info menu as a child of this one and gives it the same DisplayUserData;
	/// returns its object, or null if nothing was spawned.
	/// </summary>
	private GameObject SpawnCharacterInfoDialog()
	{
		MainMenuBase spawnedMenu = MainMenu.GoMainMenuBaseDirect(this.CharacterInfoDialogPrefab, this);
		if (spawnedMenu == null)
		{
			return null;
		}

	CharacterInfoMenu characterInfoMenu = (CharacterInfoMenu)spawnedMenu;
	if (characterInfoMenu == null)
	{
		return null;
	}

    characterInfoMenu.SetDisplayUserData(DisplayUserData);

		return spawnedMenu.gameObject;
	}

	/// <summary>
	/// The hero count comes from the local user's data while the maximum comes from
	/// DisplayUserData; e.g. 25 heroes with a maximum of 40 show "25/40", and a maximum of 0 shows
	/// just "25".
	/// </summary>
	private void RefreshTroopCountTextUi()
	{
		UserData userData = GameInfo.GetMyUserData();

		int heroCounts = userData.DbCharacterInfoList.ComputeHeroCharactersCount();
		string heroCountsText = heroCounts.ToString();
		if (this.DisplayUserData.DbUserInfo.max_characters_count != 0)
		{
			heroCountsText = heroCountsText + "/" + this.DisplayUserData.DbUserInfo.max_characters_count;
		}

		TextMeshSetter.SetText(this.transform, "HeroNumberPlusButton/HeroNumberText",  heroCountsText);
	}

	private void DisplayFullTroopCount()
	{
		// Plays the full-troop warning animation, but only if the warning object, its Animation
		// and the named clip all exist.
		Transform warningTransform = this.transform.Find("TroopStatusBar/TroopMaxCountWarning");
		if (warningTransform == null)
		{
			return;
		}

		Animation warningAnimation = warningTransform.gameObject.GetComponent<Animation>();
		if (warningAnimation == null)
		{
			return;
		}
		AnimationState animationState = warningAnimation[TroopMenu.TROOP_MENU_FULL_TROOP_COUNT_WARNING_ANIMATION_NAME];
		if (animationState != null)
		{
			warningAnimation.Play(TroopMenu.TROOP_MENU_FULL_TROOP_COUNT_WARNING_ANIMATION_NAME);
		}
	}

	/// <summary>
	/// Rebuilds the cards from DisplayUserData's character list: the "Character_All" tab shows a
	/// sorted copy of everything, any other tab only characters of its class that are not
	/// creatures. Up-sorted ids are then moved to the front in either case.
	/// </summary>
	private void SpawnCards()
	{
		this.DestroyCardGroup();

		List<DbCharacterInfo> dbCharacterList = this.DisplayUserData.DbCharacterInfoList.DbCharacterInfos;

		List<System.UInt64> upIds = null;
		if (this.HasUpSortingCharacters()) {
			upIds = this.UpSortingCharacterIds;
		}

		// トループメニュー専用のソートを行う.
		if (this.CharacterBaseName == "Character_All")
		{
			//キャラクターをクラス名で昇順でソートする.
			List<DbCharacterInfo> sortedCharacters = new List<DbCharacterInfo>(dbCharacterList);
			// Sorting a copy leaves the order of the user data's own list unchanged.
			DbObjectSortingUtil.SortCharacters(sortedCharacters, false);
			if (upIds != null)
			{
				DbObjectSortingUtil.SortingUpCharacters(sortedCharacters, upIds);
			}

			this.SpawnCardsByCharacterData(sortedCharacters);
		}
		else
		{
			// The class name is derived again from the stored tab name so the filter below matches
			// PrefabCharacterInfo.ClassType strings.
			string characterClass = ConvertCharacterBaseNameToCharacterClassName(this.CharacterBaseName);
			// キャラクター名にマッチするキャラクターを検索する.
			List<DbCharacterInfo> searchedCharacters = dbCharacterList.FindAll(
												(DbCharacterInfo x) =>
												{
													if (x == null) {
														return false;
													}
													if (x.PrefabCharacterInfo == null) {
														return false;
													}
													return (
															(x.PrefabCharacterInfo.ClassType.ToString() == characterClass) &&
															(x.PrefabCharacterInfo.DefaultRoleType != ROLE_TYPE.ROLE_CREATURE)
															);
												}
											);

			DbObjectSortingUtil.SortCharacters(searchedCharacters, false);
			if (upIds != null)
			{
				DbObjectSortingUtil.SortingUpCharacters(searchedCharacters, upIds);
			}

			this.SpawnCardsByCharacterData(searchedCharacters);
		}
	}

	public static List<DbCharacterInfo> SortCharacterAs(
														TroopMenu.CHARACTER_SORTING_TYPE sortingType, UserData userData)
	{
		// Returns a new list, so callers can reorder it without touching the user data's own list.
		List<DbCharacterInfo> sortedCharacters = new List<DbCharacterInfo> (userData.DbCharacterInfoList.DbCharacterInfos);
		if (sortingType == TroopMenu.CHARACTER_SORTING_TYPE.SORTING_AS_BATTLE_IN)
		{
		}
		else if (sortingType == TroopMenu.CHARACTER_SORTING_TYPE.SORTING_AS_CHARACTER_TYPE)
		{
		}

		return sortedCharacters;
	}

	private struct SpawnedCard
	{
		public string ChracterName;
		public GameObject CardObject;
	};

	/// <summary>
	/// Sets the child at the path active or inactive; a missing child is silently ignored.
	/// </summary>
	private void SetActiveChild(Transform transformParent, string path, bool active)
	{
		Transform transformToActive = transformParent.Find(path);
		if (transformToActive != null)
		{
			transformToActive.gameObject.SetActive(active);
		}
	}

	/// <summary>
	/// Called when this menu becomes current again, so the cards and hero count are rebuilt from
	/// the user data as it is now.
	/// </summary>
	protected override void OnBackwardRefreshMenu()
	{
		this.SpawnCards();
		this.RefreshTroopCountTextUi();
	}


	/// <summary>
	/// Deactivates the scroller's input region and destroys the card group before the base menu
	/// removes the rest.
	/// </summary>
	protected override void DestroyAllMenuObjects()
	{
		if (this.TouchScrollerComponent != null)
		{
			GuiRegionManager.ActiveRegion(this.TouchScrollerComponent.PanelRegion, false);
		}

		// カードグループの削除.
		if (this.CardGroup != null)
		{
			GameObject.Destroy(this.CardGroup);
			this.CardGroup = null;
		}

		base.DestroyAllMenuObjects();
	}


	/// <summary>
	/// Only when the menu is deactivated, the card group and card button region are backed up
	/// before the base call, so the base menu can bring them back later.
	/// </summary>
	public override void SetActiveMenu(bool activeMenu)
	{
		if (!activeMenu)
		{
			this.BackupActiveObject(this.CardGroup);
			this.BackupRegion(GUI_MENU_CARD_BUTTON);
		}

		base.SetActiveMenu(activeMenu);
	}


	/// <summary>
	/// Posts the new representative only when logged in, viewing your own data, and different from
	/// the baseline user data. When not logged in or viewing someone else it returns early, so the
	/// bottom menu stays in selection mode.
	/// </summary>
	private void SendToServerChangedUserCharacter()
	{
		if (!GameInfo.IsLogIn())
		{
			return;
		}

		GameInfo gameInfo = GameInfo.GetGameInfo();

		// 他人を表示中であれば送らない.
		if (this.DisplayUserData.GetUserId() != GameInfo.GetMyUserId())
		{
			return;
		}

		// オンメニュー開始時に取得し送信ごとに更新するユーザデータの代表キャラクターIDが今入れ替えたキャラクターと違っていたらサーバーに送る.
		if (GameInfo.GetLocalUserDataOnEnter().DbUserInfo.user_character_id != this.DisplayUserData.DbUserInfo.user_character_id)
		{
			// 送り先のサーバーのメソッドのJSONオブジェクトの作成.
			JSONObject json = new JSONObject();
			json.AddField("user_id", GameInfo.GetMyUserId());
			json.AddField("user_character_id", this.DisplayUserData.DbUserInfo.user_character_id);
			// The response handler only logs, so the local change stays even if the server refuses
			// it.
			HttpPacket postedPacket = HttpToGameServer.SendJsonPacketFromRoot("/users/user/user_character_id/set", json, this.on_recv_users_user_user_character_id_set);

			HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
			httpEventDialog.AddPostingObject(postedPacket.gameObject);

			// The baseline is updated right after posting rather than on the reply, so selecting
			// the same character again does not post twice.
			GameInfo.GetLocalUserDataOnEnter().DbUserInfo.user_character_id = this.DisplayUserData.DbUserInfo.user_character_id;
		}

		// 下メニューを通常に戻す.
		this.SetButtonMenuFocus(BOTTOM_MENU_MODE.MODE_NORMAL);
	}

	/// <summary>
	/// Only logs the response text; local data was already changed before sending.
	/// </summary>
	private void on_recv_users_user_user_character_id_set(HttpPacket httpPacket)
	{
		CDebug.Log(httpPacket.Www.text);
	}

	//===========================================
	// ボタンメニュー

	private void SetButtonMenuFocus(BOTTOM_MENU_MODE bottomMenuMode)
	{
		// The mode is stored before the lookup, so taps follow the new mode even if the
		// BottomModes object is missing. Only the child named after the mode stays active;
		// entering sell mode also resets the price text to "0", matching the empty selection.
		this.BottomMenuMode = bottomMenuMode;
		Transform bottomMenus = this.transform.Find("BottomMenu/BottomModes");
		if (bottomMenus == null)
		{
			return;
		}
		foreach (Transform child in bottomMenus)
		{
			if (child.gameObject.name == bottomMenuMode.ToString())
			{
				GameObjectActiveSetter.SetActive(child, true);
			}
			else
			{
				GameObjectActiveSetter.SetActive(child, false);
			}
		}

		switch (bottomMenuMode)
		{
		case BOTTOM_MENU_MODE.MODE_SELL_CHARACTERS:
			{
				TextMeshSetter.SetText(this.transform, "BottomMenu/BottomModes/MODE_SELL_CHARACTERS/PriceHonorsText", "0");
			}
			break;
		default:
			break;
		}
	}

	
	/// <summary>
	/// With nothing selected, FindSelectedCharacters returns null and no dialog opens; OK in the
	/// confirm dialog leads to OnSellCharacters_Sell through OnMessageDialogButton.
	/// </summary>
	private void OnSellCharacters_SellButton(GuiButton button)
	{
		List<DbCharacterInfo> characters = this.FindSelectedCharacters();
		if (characters == null)
		{
			return;
		}

		DialogBase.SpawnDialog(this.Dialog_Confirm_SellCharactersPrefab, this.OnMessageDialogButton, this.gameObject);
	}

	private void OnSellCharacters_Sell()
	{
		// The selection is read again at confirm time, from the card visuals.
		List<DbCharacterInfo> characters = this.FindSelectedCharacters();
		if (characters == null)
		{
			return;
		}

		JSONObject charactersObj = new JSONObject(JSONObject.Type.ARRAY);
		foreach (DbCharacterInfo character in characters) {
			charactersObj.list.Add(new JSONObject(character.character_id));
		}

		GameInfo gameInfo = GameInfo.GetGameInfo();
		JSONObject json = new JSONObject();
		json.AddField("user_id", GameInfo.GetMyUserId());
        json.AddField("characters", charactersObj);

		CDebug.Log(json.print(true));

		// The selected characters travel with the packet as its param object, so the reply handler
		// knows which ones to remove locally.
		HttpPacket postedPacket = HttpToGameServer.SendJsonPacketFromRoot(
			"/characters/sell", json, this.on_recv_characters_sell, null, characters);
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(postedPacket.gameObject);
	}

	/// <summary>
	/// Clears selection and returns to normal mode before looking at the result, so a failed sale
	/// still resets the UI.
	/// </summary>
	private void on_recv_characters_sell(HttpPacket httpPacket)
	{
		// カードのチェックを全部解除.
		this.DeselectAllBattleCardBackground();
		// デフォルトの表示.
		this.SetButtonMenuFocus(BOTTOM_MENU_MODE.MODE_NORMAL);

		string resultString = httpPacket.Www.text;
		// The server can answer with these plain strings instead of JSON; both end handling here.
		if (resultString == "error" || resultString == "param error")
		{
			return;
		}

		List<DbCharacterInfo> removedCharacters = (List<DbCharacterInfo>) httpPacket.ParamObject;
		if (removedCharacters == null) {
			return;
		}

		JSONObject json = new JSONObject(resultString);

		// Items received for the sale go into the local user's data.
		UserData userData = GameInfo.GetMyUserData();
		// 獲得したアイテムをローカルのユーザデータに反映する.
		userData.UpdateOpenedProductResult(json);

		// ローカルのユーザデータのキャラクター一覧から削除する.
		List<DbCharacterInfo> remainedCharacters = this.DisplayUserData.DbCharacterInfoList.DbCharacterInfos;
		foreach (DbCharacterInfo removedCharacterData in removedCharacters) {
			int n = remainedCharacters.FindIndex(
				(DbCharacterInfo x) =>
				{
					if (x == null) {
						return false;
					}
					return (x.character_id == removedCharacterData.character_id);
				});
			remainedCharacters.RemoveAt(n);
		}

		// 編成キャラクターを設定したものを取得する.
		JSONObject battleCharactersArrayJson = json.GetField("battle_characters");
		if (battleCharactersArrayJson != null)
		{
			// The server can send a new battle lineup, which replaces DisplayUserData's battle
			// characters.
			JSONObject battleCharactersJson = JsonQueryParser.ArrayToSingleObject(battleCharactersArrayJson);
			// 編成キャラクターをセットする.
			this.DisplayUserData.DbBattleCharacters = GameLogIn.ReceiveBattleCharacters(battleCharactersJson);
		}

		// 現在設定している自身(育成キャラクター)を持っていない場合にリセットする.
		DbCharacterInfo dbCharacter = this.DisplayUserData.DbCharacterInfoList.DbCharacterInfos.Find(
			(DbCharacterInfo x) =>
			{
				return (x.character_id == this.DisplayUserData.DbUserInfo.user_character_id);
			});
		if (dbCharacter == null)
		{
			this.DisplayUserData.DbUserInfo.user_character_id = 0;
		}

		this.SpawnCards();

		this.RefreshTroopCountTextUi();
	}

	/// <summary>
	/// Collects the characters whose cards currently show the SelectedCard child, resolving each
	/// card's stored id in DisplayUserData. Cards without the needed children, with an id of 0 or
	/// with an unknown id are skipped. Returns null, not an empty list, when none are selected or
	/// no card group exists.
	/// </summary>
	private List<DbCharacterInfo> FindSelectedCharacters()
	{
		if (this.CardGroup == null)
		{
			return null;
		}

		List<DbCharacterInfo> characters = this.DisplayUserData.DbCharacterInfoList.DbCharacterInfos;
		List<DbCharacterInfo> selectedCharacters = new List<DbCharacterInfo>();

		Transform cardPivotRoot = this.CardGroup.transform.Find("CardPivot");
		foreach (Transform cardPivot in cardPivotRoot)
		{
			Transform selectButton = cardPivot.Find("CharacterButton");
			if (selectButton == null)
			{
				continue;
			}

			// The button is a direct child of the card, so its parent is the card itself.
			Transform idSheet = selectButton.parent;
			if (idSheet == null)
			{
				continue;
			}

			Transform selectedCard = idSheet.Find("SelectedCard");
			if (selectedCard == null)
			{
				continue;
			}

			bool selectedState = selectedCard.gameObject.activeSelf;
			if (!selectedState)
			{
				continue;
			}

			GuiButton selectGuiButton = selectButton.gameObject.GetComponent<GuiButton>();
			if (selectGuiButton == null)
			{
				continue;
			}

			System.UInt64 userCharacterId = 0;
			System.UInt64.TryParse(selectGuiButton.UserExtendId, out userCharacterId);
			if (userCharacterId == 0)
			{
				continue;
			}

			DbCharacterInfo character = this.DisplayUserData.DbCharacterInfoList.FindCharacter(userCharacterId);
			if (character == null)
			{
				continue;
			}
			selectedCharacters.Add(character);
		}

		if (selectedCharacters.Count == 0) {
			return null;
		}

		return selectedCharacters;
	}

	//===========================================
	// ユーザ

	public void SetDisplayUserData(UserData userData, List<System.UInt64> upSortingCharacterIds)
	{
		this.DisplayUserData = userData;
		this.UpSortingCharacterIds = upSortingCharacterIds;

		bool isMe = this.IsMe();
		bool hasUpSortingCharacters = this.HasUpSortingCharacters();

        GuiButtonSetter.SetButtonEnable(this.transform, "HeroNumberPlusButton", isMe);
        GameObjectActiveSetter.SetActive(this.transform, "BottomMenu", (!hasUpSortingCharacters && (isMe == true)));
	}

	/// <summary>
	/// Null display data counts as not yours.
	/// </summary>
	private bool IsMe()
	{
		if (this.DisplayUserData == null) {
			return false;
		}

		return this.DisplayUserData.IsMe();
	}

	//==============================
	// ビルドキャラクター
	private int characters_to_honors() {
		int totalHonors = 0;

		List<DbCharacterInfo> characters = this.FindSelectedCharacters();
		if (characters != null)
		{
			foreach (DbCharacterInfo character in characters) {
				totalHonors += Rules.GetRules().characters_worth.ComputeCharacterWorth(
									character.star_level, character.char_level);
			}
		}

		return totalHonors;
	}


	/// <summary>
	/// On release, OK in the slot expansion dialog expands slots and OK in the sell confirmation
	/// sells; any dialog and any button then closes it, so cancel just closes.
	/// </summary>
	private void OnMessageDialogButton(DialogBase messageDialog, GuiButton guiButton, bool buttonDown)
	{
		if (buttonDown)
		{
			return;
		}

		if (messageDialog.DialogId == "Dialog_SlotExtention")
		{
			if (guiButton.ButtonId == "OkButton")
			{
				this.OnExpandSlot();
			}
			messageDialog.CloseDilaog();
		}
		else if (messageDialog.DialogId == "Dialog_Confirm_SellCharacters")
		{
			if (guiButton.ButtonId == "OkButton")
			{
				this.OnSellCharacters_Sell();
			}
			messageDialog.CloseDilaog();
		}
		else
		{
			messageDialog.CloseDilaog();
		}
	}

	/// <summary>
	/// Only for your own data. Diamonds are checked before the slot cap, so a player short of
	/// diamonds sees that dialog even at the cap. Otherwise the expansion dialog shows the slots
	/// gained and the cap filled into its localized text, plus the diamond price.
	/// </summary>
	private void OnHeroNumberPlusButton(GuiButton button)
	{
		// 他人を見ている時は表示しない.
		if (this.DisplayUserData.GetUserId() != GameInfo.GetMyUserId())
		{
			return;
		}

		// 資金貨(ダイヤ)が足りない.
		int diamonds = this.DisplayUserData.DbItemInfoList.GetItemCount("Item_Diamond");
		if (diamonds < Rules.GetRules().characters_db_slots.SlotCapacity.expanding_diamond_pay)
		{
			DialogBase.SpawnDialog(this.Dialog_NotEnoughDiamondToExpandSlotPrefab, this.OnMessageDialogButton, this.gameObject);
		}
		else if (Rules.GetRules().characters_db_slots.SlotCapacity.max_slot_count <= this.DisplayUserData.DbUserInfo.max_characters_count)	// 最大数の拡張.
		{
			DialogBase.SpawnDialog(this.Dialog_SlotIsFullPrefab, this.OnMessageDialogButton, this.gameObject);
		}
		else
		{
			DialogBase messageDialog = DialogBase.SpawnDialog(this.Dialog_SlotExtentionPrefab, this.OnMessageDialogButton, this.gameObject);
			if (messageDialog != null)
			{
				MultiLanguage.ProperLangText langText = MultiLanguage.KeyToText(messageDialog.gameObject, "ExpandSlots");
				langText.Text = string.Format(langText.Text, Rules.GetRules().characters_db_slots.SlotCapacity.expanding_slot_count, Rules.GetRules().characters_db_slots.SlotCapacity.max_slot_count);
				TextMeshSetter.SetText(messageDialog.transform, "MainText", langText);
				TextMeshSetter.SetText(messageDialog.transform, "Price/NumberText", Rules.GetRules().characters_db_slots.SlotCapacity.expanding_diamond_pay.ToString());
			}
		}
	}

	// 兵数スロットの拡張.
	private void OnExpandSlot()
	{
		// 上限増加値は、サーバーの方でデータベースから取ってくるのでここでは必要ない.

		JSONObject json = new JSONObject();
		// Only the user and slot type are sent; the server decides the new maximum.
		json.AddField("user_id", GameInfo.GetMyUserId());
		json.AddField("slot_type", "characters");
		HttpPacket postedPacket = HttpToGameServer.SendJsonPacketFromRoot(
			"/users/user/max_slots/expand", json, this.on_recv_users_user_max_slots_expand);
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject(postedPacket.gameObject);
	}
	/// <summary>
	/// Needs a "result" of "ok" before changing anything; the new maximum goes into the local
	/// user's data, and a missing "max_characters_count" field yields 0.
	/// </summary>
	private void on_recv_users_user_max_slots_expand(HttpPacket httpPacket)
	{
		string responseString = httpPacket.Www.text;
		JSONObject json = new JSONObject(responseString);

		string resultString = string.Empty;
		if (!json.GetField(ref resultString, "result", string.Empty))
		{
			return;
		}
		if (resultString != "ok")
		{
			return;
		}

		int maxCharactersCount = 0;
		json.GetField(ref maxCharactersCount, "max_characters_count", 0);

		// ユーザー用
		UserData userData = GameInfo.GetMyUserData();
		userData.UpdateOpenedProductResult(json);
		userData.DbUserInfo.max_characters_count = maxCharactersCount;

		// The count text reads the maximum from DisplayUserData.
		this.RefreshTroopCountTextUi();
	}

	/// <summary>
	/// Must be set before cards are spawned for the tutorial to receive the card group.
	/// </summary>
	public void SetTutorialDialog(CinemaDialog tutorialDialog)
	{
		this.TutorialDialog = tutorialDialog;
	}

    /// <summary>
    /// Tab names; they must match the tab button object names and the part after the dot in
    /// "TabButton." ids.
    /// </summary>
    private const string GUI_MENU_GROUP_CHARACTER_KNIGHT = "Character_Knight";
    private const string GUI_MENU_GROUP_CHARACTER_STRIKER = "Character_Striker";
    private const string GUI_MENU_GROUP_CHARACTER_ARCHER = "Character_Archer";
    private const string GUI_MENU_GROUP_CHARACTER_GUNNER = "Character_Gunner";
    private const string GUI_MENU_GROUP_CHARACTER_MAGICIAN = "Character_Magician";

    /// <summary>
    /// Name of the GUI input region checked each frame for menu buttons.
    /// </summary>
    private const string GUI_MENU_BUTTON = "MenuButton";
    /// <summary>
    /// Name of the card button region backed up when the menu is deactivated.
    /// </summary>
    private const string GUI_MENU_CARD_BUTTON = "CardButton";

    private const string TROOP_MENU_FULL_TROOP_COUNT_WARNING_ANIMATION_NAME = "TroopMenu_FullTroopCountWarning";
}
