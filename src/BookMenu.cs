/*
 * Drives a book menu with four tabs: troop characters, monsters, weapons and scenario stories.
 * Each tab, when shown, rebuilds a scrollable group of spawned cards or lines. Start refreshes
 * user data and the top bar, then focuses the troop tab, or, when restore data was set through
 * SetCinemaRestoreData, reopens the scenario tab at the saved chapter and scroll positions.
 * SetFocusingTab switches the visible body and calls SetSubTab, which destroys the previous
 * groups, rebinds this tab's touch scrollers and regions, then runs the tab's builder. Update
 * polls that input every frame and routes each release, by button id or by current tab name,
 * through OnButtonUp or OnTouchScrollerButton.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BookMenu : MainMenuBase
{
	/// <summary>
	/// Grid layout settings for each card tab; SetSubTab passes the matching one to the card
	/// builders as bookBodyUi.
	/// </summary>
	public TabMenuBodyUiData TroopBookBody = new TabMenuBodyUiData();
	public TabMenuBodyUiData MonsterBookBody = new TabMenuBodyUiData();
	public TabMenuBodyUiData WeaponBookBody = new TabMenuBodyUiData();
	/// <summary>
	/// Prefabs handed to MainMenu.GoMainMenuBaseDirect or DialogBase.SpawnDialog when a card is
	/// released; CardGroupPrefab is instantiated fresh on every card rebuild.
	/// </summary>
	public GameObject CharacterInfoMenuPrefab;
	public GameObject MonsterInfoMenuPrefab;
	public GameObject WeaponInfoDialogPrefab;
	public GameObject CardGroupPrefab;
	public GameObject BookCardIcons;

	public GameObject CharacterBookCardIcons;

	/// <summary>
	/// Entries that AttachCards walks in list order; LoadDefaultSortedTroopCharacters and
	/// LoadDefaultSortedMonsters clear, refill and sort them from the character factory.
	/// </summary>
	public List<AvatarCharacterData> TroopCharacters = new List<AvatarCharacterData>();
	public List<AvatarCharacterData> MonsterCharacters = new List<AvatarCharacterData>();

	/// <summary>
	/// Chapters in display order. Each chapter's DictionaryKeyId is both its text key and the id
	/// stored on its chapter button, and each stage's StageStories are played or reset together.
	/// </summary>
	public List<StoryChapterData> StoryChapters = new List<StoryChapterData>();
	/// <summary>
	/// Vertical step, in local units, between consecutive chapter lines or stage lines; the
	/// accumulated total becomes that scroller's size.
	/// </summary>
	public float StoryChapterLineInterval = 100f;
	public float StoryStageLineInterval = 100f;

	/// <summary>
	/// Scale given to every entry made by the default loaders and forwarded to the info menus when
	/// a card is opened.
	/// </summary>
	public float DefaultLoadingCharacterScale = 1.5f;

	/// <summary>
	/// Scrollers and regions bound to the current tab. SetActiveTouchScrollerComponent rebuilds
	/// them, and Update copies them before polling.
	/// </summary>
	private List<TouchScroller> TouchScrollerComponentList = new List<TouchScroller>();
	private List<TouchRegion> TouchRegionList = new List<TouchRegion>();
	/// <summary>
	/// Spawned roots of the cards and story lines; at most one of each exists, and the old one is
	/// destroyed before a replacement is made.
	/// </summary>
	private GameObject CardGroup;
	private GameObject StoryChapterGroup;
	private GameObject StoryStageGroup;
	/// <summary>
	/// Focused tab and sub tab; comparing against these lets SetFocusingTab and SetSubTab skip
	/// redundant rebuilds. On ScenarioBook the sub tab holds a chapter key or is empty.
	/// </summary>
	private string CurrentTabName = string.Empty;
	private string CurrentSubTabName = string.Empty;
	/// <summary>
	/// Unlock markers built by RefreshTroopCharactersOwnedMarks; SpawnCard reads them for every
	/// troop card to decide its dimmed cover.
	/// </summary>
	private List<CharacterOpenMarker> OpenedTroopCharacters;

	/// <summary>
	/// Set through SetCinemaRestoreData; when non-null, Start reopens the scenario tab instead of
	/// the troop tab.
	/// </summary>
	private CinemaRestoreData CinemaRestoreInfo;
	public enum CHARACTER_SORTING_TYPE
	{
		SORTING_AS_BATTLE_IN = 0,
		SORTING_AS_CHARACTER_TYPE = 1,
	};


	/// <summary>
	/// Unlock record for one character name: stars up to MaxStarLevel count as open, and
	/// AllStarLevel opens every star level regardless of MaxStarLevel.
	/// </summary>
	public class CharacterOpenMarker
	{
		public string CharacterInfoName;
		public int MaxStarLevel = 0;
		public bool AllStarLevel = false;

		/// <summary>
		/// MemberwiseClone copies the int, bool and string fields, so setting AllStarLevel on a
		/// copy leaves the original marker unchanged.
		/// </summary>
		public CharacterOpenMarker Duplicate()
		{
			return (CharacterOpenMarker)this.MemberwiseClone();
		}
	};

	/// <summary>
	/// Return point inside the scenario tab after a story is played: the stage line's story id and
	/// the y offsets of the chapter and stage scrollers.
	/// </summary>
	public class CinemaRestoreData
	{
		public string StoryId;
		public float ChapterScrolledY;
		public float StageScrolledY;
	};

	/// <summary>
	/// CardInterval supplies the per-column x step and per-row y step, MaxHorizontalCards the
	/// columns per row, and the center settings the gap and separator that split each row in two.
	/// </summary>
	[System.Serializable]
	public class TabMenuBodyUiData
	{
		public GameObject CardPrefab;
		public Vector3 CardInterval;
		public int MaxHorizontalCards = 6;
		public float CenterInterval = 2.0f;
		public GameObject CenterSeperatorPrefab;
		public Vector3 CenterSeperatorPosition;
	};

	/// <summary>
	/// Scale and PlusY are passed to the info menu when this entry's card is opened.
	/// </summary>
	[System.Serializable]
	public class AvatarCharacterData
	{
		public GameObject CharacterPrefab;
		public float Scale = 1.0f;
		public float PlusY = 0f;
		bool OwnedItem = false;
		public void SetOwnedItem(bool isOwnedItem)
		{
			this.OwnedItem = isOwnedItem;
		}
		public bool IsOwnedItem()
		{
			return this.OwnedItem;
		}
	};

	/// <summary>
	/// The first id labels the stage line and keys its buttons, and every id must be cleared on the
	/// client for the line to be enabled.
	/// </summary>
	[System.Serializable]
	public class StoryStageData
	{
		public List<string> StageStories = new List<string>();
	}

	[System.Serializable]
	public class StoryChapterData
	{
		public List<StoryStageData> StoryStages;
		public string DictionaryKeyId = string.Empty;
	}

	struct SpawnedCard
	{
		public string ChracterName;
		public GameObject CardObject;
	}

	// Use this for initialization
	override public void Start()
	{
		// The local user data is refreshed before the top bar reads item counts from it. The
		// weapon factory is loaded after the first tab is built, and only the weapon tab, chosen
		// later, reads its prefabs.
		base.Start();

		// 일단 서버 통신을 통해 최신 유저 정보 리프레쉬.
		GameInfo.RefreshLocalUserDataOnEnter();

		RefreshCharacterWealthInfo();
		SpawnSubMenuTopBar();

		if (this.CinemaRestoreInfo != null)
		{
			SetFocusingRestoredCinemaMenu(this.CinemaRestoreInfo);
		}
		else
		{
			SetFocusingTab("TroopBook");
		}

		WeaponFactory factory = WeaponFactory.GetFactory();
		factory.LoadAll();
	}


	void SetFocusingTab(string currentTabName)
	{
		if (this.CurrentTabName == currentTabName)
		{
			return;
		}

		this.CurrentTabName = currentTabName;
		GameObjectActiveSetter.SetActiveOneChildren(this.transform, "TabMenuBodies/" + currentTabName, true);
		// tabMenuIsChanged is true so SetSubTab rebuilds even when the sub tab name is unchanged,
		// e.g. moving from TroopBook "all" to MonsterBook "all". An unknown name still swaps the
		// body and buttons but builds nothing.
		switch (currentTabName)
		{
			case "TroopBook":
				SetSubTab(currentTabName, "all", true);
			break;
			case "MonsterBook":
				SetSubTab(currentTabName, "all", true);
			break;
			case "WeaponBook":
				SetSubTab(currentTabName, "all", true);
			break;
			case "ScenarioBook":
				SetSubTab(currentTabName, string.Empty, true);
			break;
		}

		Transform tabButtons = TransformUtil.GetTransform(this.transform, "TabMenu/TabButtons");
		// Tab button GameObject names must equal the tab names for exactly the focused tab's
		// button to be switched on.
		foreach (Transform childButton in tabButtons)
		{
			GuiButton guiButton = childButton.gameObject.GetComponent<GuiButton>();
			if (guiButton == null)
			{
				continue;
			}

			guiButton.SetSwitchedState(guiButton.name == currentTabName);
		}
	}

	/// <summary>
	/// Nothing is polled while no GuiManager exists.
	/// </summary>
	void Update()
	{
		GuiManager guiManager = GuiManager.GetGuiManager();
		if (guiManager == null)
		{
			return;
		}

		// Scroller에 대한 입력 검사
		{
			// The loops run over copies because a button handler can reach SetSubTab, which clears
			// and refills the live lists; changing a List during foreach would throw.
			List<TouchScroller> touchScrollerCopy = new List<TouchScroller>(this.TouchScrollerComponentList);
			List<TouchRegion> touchRegionCopy = new List<TouchRegion>(this.TouchRegionList);

			foreach (TouchScroller touchScroller in touchScrollerCopy)
			{
				touchScroller.CheckUiInput();
			}

			// A region that backs a scroller is skipped because that scroller already consumed its
			// input in CheckUiInput. Only plain regions, such as the sub tab button region, are
			// polled through CheckGuiInput with OnButton.
			foreach (TouchRegion touchRegion in touchRegionCopy)
			{
				var scrollFound = this.TouchScrollerComponentList.Find(
					delegate (TouchScroller x)
					{ return (x != null && x.PanelRegion == touchRegion.InputButtonName); }
				);

				if (scrollFound != null)
				{
					continue;
				}

				GuiManager.CheckGuiInput(touchRegion.InputButtonName, new GuiButtonDelegate(this.OnButton) );
			}
		}

		// MenuButton is polled every frame whatever the tab.
		GuiManager.CheckGuiInput("MenuButton",			new GuiButtonDelegate(this.OnButton));
	}

	/// <summary>
	/// Runs after every Update, so the sort also covers objects spawned this frame.
	/// </summary>
	void LateUpdate()
	{
		LevelManager.SortAllRenderers();
	}

	/// <summary>
	/// Presses are ignored; only releases reach OnButtonUp.
	/// </summary>
	public void OnButton(GuiButton guiButton, bool buttonDown, System.Object paramObject)
	{
		if (buttonDown == false)
		{
			OnButtonUp(guiButton);
		}
	}

	/// <summary>
	/// Dispatches on the exact ButtonId. Tab ids refocus, class buttons pass their GameObject name
	/// as the sub tab, and story buttons use their UserExtendId. Any other id goes to the base
	/// handler.
	/// </summary>
	public void OnButtonUp(GuiButton button)
	{
		CDebug.Log("on button up " + button.ButtonId);

		string buttonId = button.ButtonId;
		string[] splited = buttonId.Split('.');

		if (buttonId == "TroopBook")
		{
			SetFocusingTab(buttonId);
		}
		else if (buttonId == "MonsterBook")
		{
			SetFocusingTab(buttonId);
		}
		else if (buttonId == "WeaponBook")
		{
			SetFocusingTab(buttonId);
		}
		else if (buttonId == "ScenarioBook")
		{
			SetFocusingTab(buttonId);
		}
		else if ( buttonId == "CharacterClassButton" )
		{
			OnCharacterClassButton(button);
		}
		else if ( buttonId == "WeaponClassButton" )
		{
			OnWeaponClassButton(button);
		}
		else if (buttonId == "ChapterButton")
		{
			OnChapterButton(button);
		}
		else if (buttonId == "ScenarioTrashButton")
		{
			OnScenarioTrashButton(button);
		}
		else if (buttonId == "ScenarioPlayButton")
		{
			OnScenarioPlayButton(button);
		}
		else
		{
			base.OnButtonUp(button);
		}
	}

	/// <summary>
	/// Called by the active scroller for a button touched inside it. It acts only on release and
	/// picks the action by the current tab rather than by the button. On ScenarioBook it forwards
	/// to OnButton, so chapter, trash and play buttons dispatch by ButtonId.
	/// </summary>
	private void OnTouchScrollerButton(TouchScroller touchScroller, GuiButton button, bool buttonDown, System.Object paramObject)
	{
		if (buttonDown == false)
		{
			if (this.CurrentTabName == "TroopBook")
			{
				// Troop and monster cards carry "name.starLevel" in UserExtendId, written by
				// SetBattleCardState.
				SpawnCharacterInfoMenu(button.UserExtendId);
			}
			else if (this.CurrentTabName == "MonsterBook")
			{
				SpawnMonsterInfoMenu(button.UserExtendId);
			}
			else if (this.CurrentTabName == "WeaponBook")
			{
				SpawnWeaponInfoDialog(button);
			}
			else if (this.CurrentTabName == "ScenarioBook")
			{
				OnButton(button, buttonDown, paramObject);
			}
		}
	}

	/// <summary>
	/// Writes three item counts from the local user data into the top bar texts, skipping any
	/// missing bar or child. Sword and diamond get an "x" prefix, e.g. 12 shows as "x12"; gold
	/// shows the bare number.
	/// </summary>
	public void RefreshCharacterWealthInfo()
	{
		UserData myUserData = GameInfo.GetMyUserData();
		Transform wealthBar = base.transform.Find("TroopMenu_TopBar");
		if (wealthBar == null)
		{
			return;
		}

		Transform swordTransform = wealthBar.Find("Sword");
		if (swordTransform != null)
		{
			Transform swordTextTransform = swordTransform.Find("SwordText");
			if (swordTextTransform != null)
			{
				GuiLetterText guiLetterText = swordTextTransform.gameObject.GetComponent<GuiLetterText>();
				int itemCount = myUserData.DbItemInfoList.GetItemCount("Item_Ticket_Meat");
				guiLetterText.SetText("x" + itemCount);
			}
		}

		Transform goldTransform = wealthBar.Find("Gold");
		if (goldTransform != null)
		{
			Transform goldTextTransform = goldTransform.Find("GoldText");
			if (goldTextTransform != null)
			{
				GuiLetterText guiLetterText = goldTextTransform.gameObject.GetComponent<GuiLetterText>();
				int itemCount = myUserData.DbItemInfoList.GetItemCount("Item_Gold");
				guiLetterText.SetText(itemCount.ToString());
			}
		}

		Transform diamondTransform = wealthBar.Find("Diamond");
		if (diamondTransform != null)
		{
			Transform diamondTextTransform = diamondTransform.Find("DiamondText");
			if (diamondTextTransform != null)
			{
				GuiLetterText guiLetterText = diamondTextTransform.gameObject.GetComponent<GuiLetterText>();
				int itemCount = myUserData.DbItemInfoList.GetItemCount("Item_Diamond");
				guiLetterText.SetText("x" + itemCount);
			}
		}
	}

	/// <summary>
	/// Discards the old CardGroup, spawns a new one bound to the tab's scroller, then lays out one
	/// card per character per star level in row-major order and sizes the scroller to the rows
	/// used. characterClassType "all" keeps every class; any other value must equal a ClassType
	/// enum name. With null or empty data an empty group is still created and the scroller keeps
	/// its previous size.
	/// </summary>
	void AttachCards(string tabName, List<AvatarCharacterData> characterDataList, TabMenuBodyUiData bookBodyUi, string characterClassType, bool useAvatarLevel)
	{
		GameObject cardPrefab		= bookBodyUi.CardPrefab;
		Vector3 cardInterval		= bookBodyUi.CardInterval;
		float centerInterval		= bookBodyUi.CenterInterval;
		int maxHorizontalCards		= bookBodyUi.MaxHorizontalCards;
		GameObject centerSeperatorPrefab = bookBodyUi.CenterSeperatorPrefab;
		Vector3 centerSeperatorPosition	= bookBodyUi.CenterSeperatorPosition;


		if (CardGroup != null)
		{
			Destroy(CardGroup);
			CardGroup = null;	
		}

		CardGroup = (GameObject)GameObject.Instantiate(CardGroupPrefab);
		CardGroup.name = "CardGroup";

		TouchScroller scroller = GetScrollerComponent(tabName, "Scroller");
		if(scroller != null)
			scroller.SetScrollingTouchButton(CardGroup);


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

		int halfWidthCardCount = maxHorizontalCards;
		// First column of the right half: 6 columns gives Ceil(3.0) = 3 and 5 columns gives
		// Ceil(2.5) = 3, so in both cases columns 3 and up sit right of the gap.
		int centerSeperatorAtCount = (int)Mathf.Ceil((float)halfWidthCardCount * 0.5f );

		Transform cardPivot = CardGroup.transform.Find("CardPivot");
		int cardOrder = 0;
		int sortingOrder = 0;
		AvatarFactory avatarFactory = AvatarFactory.GetFactory();
		int maxStarLevel = 3;
		if (useAvatarLevel == false)
		{
			maxStarLevel = 1;
		}
		foreach (AvatarCharacterData characterData in characterDataList)
		{
			if (characterData.CharacterPrefab == null)
				continue;

			CharacterInfo characterInfo = characterData.CharacterPrefab.GetComponent<CharacterInfo>();
			if (characterClassType != "all" && characterInfo.ClassType.ToString() != characterClassType)
			{
				continue;
			}

			if (characterData == null)
			{
				CDebug.Log("error: empty data");
				continue;
			}

			int minStarLevel = 0;
			int maxStarLevelValue = 0;
			characterInfo.GetMinMaxStarLevel(out minStarLevel, out maxStarLevelValue);
			// Star range is inclusive: a range of 2..4 yields three consecutive cards, each taking
			// the next cardOrder slot.
			for (int starLevel = minStarLevel; starLevel <= maxStarLevelValue; ++starLevel)
			{
				// With 6 columns, cardOrder 7 lands at column 1 of row 1; rows advance along
				// cardInterval.y.
				int xPos = cardOrder % bookBodyUi.MaxHorizontalCards;
				int yPos = cardOrder / bookBodyUi.MaxHorizontalCards;

				// A separator is spawned each time a card lands in the first right-half column, so
				// once per row that reaches it. It gets the configured x, the row's y step plus
				// the configured y, and keeps those values under cardPivot.
				if (centerSeperatorAtCount == xPos && centerSeperatorPrefab != null )
				{
					GameObject seperator = (GameObject)GameObject.Instantiate(centerSeperatorPrefab);
					if (seperator != null)
					{
						seperator.SetActive(true);
						float centerOffset = xPos * cardInterval.x + centerInterval * 0.5f;
						seperator.transform.position = new Vector3(centerSeperatorPosition.x, yPos * cardInterval.y + centerSeperatorPosition.y, 0f);
						LocalTransformData.AttachKeepingLocal(seperator.transform, cardPivot);
					}
				}

				float xShift = 0f;
				// Right-half cards are pushed right by CenterInterval to open the gap where the
				// separator stands; with 6 columns, columns 3 to 5 get the shift.
				if (centerSeperatorAtCount <= xPos)
				{
					xShift = centerInterval;
				}


				GameObject showCard = SpawnCard(
					characterInfo, cardPrefab, starLevel,
					xPos, yPos,
					cardOrder,
					cardInterval, xShift,
					cardPivot,
					ref sortingOrder);

				// A null card does not advance cardOrder, so the next card takes the same slot.
				if (showCard == null)
					continue;

				SetBattleCardState(showCard, characterInfo, starLevel);

				++cardOrder;
			}
		}

		// Rows used, rounded up: 13 cards in 6 columns gives 12/6 + 1 = 3. With zero cards it is
		// -1/6 + 1 = 1, because integer division truncates toward zero.
		int retRowCount = (cardOrder - 1 ) / maxHorizontalCards + 1;
		if (scroller != null)
		{
			// Abs keeps the size positive whichever sign cardInterval.y has.
			scroller.SetScrollingSize(Mathf.Abs(retRowCount * cardInterval.y));
			scroller.ResetScrollingPoint();
			scroller.ResetScrollingVelocity();
		}
	}

	/// <summary>
	/// Instantiates a card at its slot under parentTransform and fills its body icon, class icon
	/// and star row. Troop cards are dimmed when that star level is not open. sortingOrder is
	/// threaded through the icon spawner so successive icons continue one running order. Returns
	/// null when the card has no CardIconPosition.
	/// </summary>
	private GameObject SpawnCard(CharacterInfo characterInfo, GameObject cardPrefab, int starLevel, int xPos, int yPos, int cardOrder, Vector3 cardInterval, float xShift, Transform parentTransform, ref int sortingOrder)
	{			
		GameObject card = GameObject.Instantiate(cardPrefab) as GameObject;
		card.transform.localPosition = new Vector3(xShift + xPos * cardInterval.x, yPos * cardInterval.y, 0f);
		LocalTransformData.AttachKeepingLocal(card.transform, parentTransform);

		Transform characterIcon = card.transform.Find("CardIconPosition");
		if (characterIcon == null)
		{
			return null;
		}

		GameObject charIconObject = GuiCharacterSpawner.SpawnTypedCharacterIcon(GuiCharacterSpawner.CHARACTER_ICON_TYPE.BODY, characterInfo.name, starLevel, string.Empty, "Gui3d", "GuiSprite", ref sortingOrder);
		if (charIconObject != null)
		{
			LocalTransformData.AttachKeepingLocal(charIconObject.transform, characterIcon);
		}

		string classString = characterInfo.ClassType.ToString();
		GameObjectActiveSetter.SetActiveOneChildren(card.transform, "ClassIcons/" + classString, true);

		Transform starsOfCard = card.transform.Find("Stars");
		if (starsOfCard != null)
		{
			GameObjectActiveSetter.SetActiveOneChildren(starsOfCard, "Star" + starLevel, true);
		}

		// Only troop cards consult OpenedTroopCharacters; monster cards never get their cover set
		// here. With MaxStarLevel 3, stars 1 to 3 are open and 4 is dimmed; with no marker every
		// star is dimmed.
		if (characterInfo.DefaultRoleType == ROLE_TYPE.ROLE_TROOP)
		{
			bool openedCharacter = false;
			CharacterOpenMarker openedMarker = this.OpenedTroopCharacters.Find(x => x.CharacterInfoName == characterInfo.name);
			if (openedMarker != null)
			{
				if (openedMarker.AllStarLevel == true)
				{
					openedCharacter = true;
				}
				else if (starLevel <= openedMarker.MaxStarLevel)
				{
					openedCharacter = true;
				}
			}

			GameObjectActiveSetter.SetActive(card.transform, "DimmedCover", openedCharacter == false);
		}

		return card;
	}

	/// <summary>
	/// Sorts a copy of every weapon prefab by class, minimum star and name, and skips default
	/// weapons and other classes unless weaponClassType is "all". A new row starts whenever the
	/// class changes mid-row, so each class begins at column 0. Unlike AttachCards there is no
	/// separator or center shift, and each weapon gets exactly one card.
	/// </summary>
	void AttachWeaponCards(string tabName, TabMenuBodyUiData bookBodyUi, string weaponClassType, bool useAvatarLevel)
	{
		GameObject cardPrefab		= bookBodyUi.CardPrefab;
		Vector3 cardInterval		= bookBodyUi.CardInterval;
		float centerInterval		= bookBodyUi.CenterInterval;
		int maxHorizontalCards		= bookBodyUi.MaxHorizontalCards;
		GameObject centerSeperatorPrefab = bookBodyUi.CenterSeperatorPrefab;
		Vector3 centerSeperatorPosition	= bookBodyUi.CenterSeperatorPosition;


		if (CardGroup != null)
		{
			Destroy(CardGroup);
			CardGroup = null;	
		}

		CardGroup = (GameObject)GameObject.Instantiate(CardGroupPrefab);
		CardGroup.name = "CardGroup";

		TouchScroller scroller = GetScrollerComponent(tabName, "Scroller");
		if(scroller != null)
			scroller.SetScrollingTouchButton(CardGroup);

		GameInfo gameInfo = GameInfo.GetGameInfo();
		if (gameInfo == null)
		{
			return;
		}

		int halfWidthCardCount = maxHorizontalCards;
		int centerSeperatorAtCount = (int)Mathf.Ceil((float)halfWidthCardCount * 0.5f );

		Transform cardPivot = CardGroup.transform.Find("CardPivot");
		int displayCardCount = 0;
		int displayRowCount = 0;
		WeaponFactory weaponFactory = WeaponFactory.GetFactory();
		List<PrefabInfo> weaponPrefabInfoList = weaponFactory.GetAllPrefabs();
		// Sorting a copy leaves the factory's own list in its order.
		List<PrefabInfo> copiedList = new List<PrefabInfo>(weaponPrefabInfoList);
		copiedList.Sort (CompareCardAsWeaponClass);
		int xPos = 0;
		int yPos = 0;
		string lastWeaponClass = string.Empty;
		foreach (PrefabInfo prefabInfo in copiedList)
		{
			if (prefabInfo == null)
				continue;

			if (prefabInfo.Prefab == null)
				continue;

			WeaponInfo weaponInfo = prefabInfo.Prefab.GetComponent<WeaponInfo>();
			if (weaponInfo == null)
			{
				continue;
			}

			if (weaponClassType != "all" && weaponInfo.WeaponClassType.ToString() != weaponClassType)
			{
				continue;
			}


			if (weaponInfo.IsDefaultWeapon == true)
			{
				continue;
			}

			// Class break: with 6 columns, if one class fills columns 0 to 3 of row 0, the next
			// class starts at column 0 of row 1. A class that ended on a full row leaves xPos at
			// 0, so no empty row is added.
			if (lastWeaponClass != string.Empty)
			{	
				if (lastWeaponClass != weaponInfo.WeaponClassType.ToString() && xPos != 0)
				{
					xPos = 0;
					yPos++;
				}
			}

			// displayCardCount is passed as the ref sortingOrder, so each card's icon sprites
			// continue the order left by the previous card.
			GameObject showCard = SpawnWeaponCard(
				weaponInfo, cardPrefab,
				xPos, yPos,
				cardInterval,
				cardPivot,
				ref displayCardCount);
			
			if (showCard == null)
				continue;

			// The cursor advances only for spawned cards, and a full row wraps to the next.
			++xPos;
			if (halfWidthCardCount <= xPos)
			{
				xPos = 0;
				++yPos;
			}

			if (lastWeaponClass != weaponInfo.WeaponClassType.ToString())
			{
				lastWeaponClass = weaponInfo.WeaponClassType.ToString();
			}
		}

		// Completed rows plus one for a partial last row: ending at yPos 2, xPos 3 gives 3 rows,
		// and ending at yPos 2, xPos 0 gives 2.
		int retRowCount = yPos;
		if (xPos % halfWidthCardCount != 0)
		{
			retRowCount++;
		}
		if (scroller != null)
		{
			scroller.SetScrollingSize(Mathf.Abs(retRowCount * cardInterval.y));
			scroller.ResetScrollingPoint();
			scroller.ResetScrollingVelocity();
		}
	}

	/// <summary>
	/// Places the card without any center shift and attaches a copy of the weapon item's CardIcon.
	/// It sets the class icon, shows the star for the weapon's minimum star level only, dims the
	/// card when the user owns no matching weapon, and stores the weapon name in WeaponButton's
	/// UserExtendId for SpawnWeaponInfoDialog. Returns null when the card has no CardIconPosition
	/// or no icon could be made.
	/// </summary>
	private GameObject SpawnWeaponCard(WeaponInfo weapon, GameObject cardPrefab, int xPos, int yPos, Vector3 cardInterval, Transform parentTransform, ref int sortingOrder)
	{			
		GameObject card = GameObject.Instantiate(cardPrefab) as GameObject;
		card.transform.localPosition = new Vector3(xPos * cardInterval.x, yPos * cardInterval.y, 0f);
		LocalTransformData.AttachKeepingLocal(card.transform, parentTransform);

		Transform cardIconPosition = card.transform.Find("CardIconPosition");
		if (cardIconPosition == null)
		{
			return null;
		}

		GameObject sprite = SpawnWeaponCardIcon(weapon.name);
		if (sprite == null)
		{
			return null;
		}

		// SortSprites returns the next free order, which is written back so the caller's counter
		// advances.
		sortingOrder = SpriteUtil.SortSprites(sprite.transform, sortingOrder);
		if (sprite == null)
		{
			return null;
		}

		LocalTransformData.AttachKeepingLocal(sprite.transform, cardIconPosition);
		LayerUtil.SetDescendantSortingLayer(sprite.transform, "GuiSprite");

		// 무기 분류
		{
			string classString = weapon.WeaponClassType.ToString();
			GameObjectActiveSetter.SetActiveOneChildren(card.transform, "ClassIcons/" + classString, true);
		}

		// 무기 별 표시
		{
			int minStarLevel;
			int maxStarLevel;
			weapon.GetMinMaxStarLevel(out minStarLevel, out maxStarLevel);
			int starLevel = minStarLevel;

			Transform starsOfCard = card.transform.Find("Stars");
			if (starsOfCard != null)
			{
				GameObjectActiveSetter.SetActiveOneChildren(starsOfCard, "Star" + starLevel, true);
			}
		}

		// 무기는 오픈
		{
			bool isOpendWeapon = IsOpenedWeapon(weapon);
			GameObjectActiveSetter.SetActive(card.transform, "DimmedCover", isOpendWeapon == false);
		}

		// 버튼에 userExtendId 설정.
		{
			GuiButtonSetter.SetButtonUserExtendedId(card.transform, "WeaponButton", weapon.name);
		}
		return card;
	}

	/// <summary>
	/// Returns null when the item factory, the item prefab or its CardIcon child is missing. The
	/// clone has no parent, and callers attach it and set its sorting layer.
	/// </summary>
	public GameObject SpawnWeaponCardIcon(string weaponNameId)
	{
		ItemFactory itemFactory = ItemFactory.GetFactory();
		if (itemFactory == null)
		{
			return null;
		}

		// 아이템 Prefab 얻기.
		string weaponItemNameId = Item_Weapon.WeaponNameIdToWeaponItemNameId(weaponNameId);
		GameObject itemPrefab = itemFactory.FindPrefab(weaponItemNameId);
		if (itemPrefab == null)
		{
			return null;
		}

		// 아이템 Prefab의 CardIcon 얻기
		Transform iconPrefabTransform = itemPrefab.transform.Find("CardIcon");
		if (iconPrefabTransform == null)
		{
			return null;
		}

		// CardIcon 스폰하고 이름 설정 후 리턴.
		GameObject iconGameObject = GameObject.Instantiate(iconPrefabTransform.gameObject) as GameObject;
		if (iconGameObject == null)
		{
			return null;
		}

		iconGameObject.name = weaponNameId;
		return iconGameObject;
	}

	/// <summary>
	/// A weapon counts as opened when the user's weapon list has any entry matched by its name.
	/// </summary>
	bool IsOpenedWeapon(WeaponInfo weapon)
	{
		UserData userData = GameInfo.GetMyUserData();
		var weaponOpened = userData.DbWeaponList.FindMatchedWeapon(weapon.name);
		return (weaponOpened != null);
	}

	/// <summary>
	/// Encodes the character name and star into CharacterButton, e.g. star 3 gives "Name.3"; the
	/// info menu spawners split it back on '.'.
	/// </summary>
	void SetBattleCardState(GameObject battleCard, CharacterInfo characterInfo, int starLevel)
	{
		if (battleCard == null)
		{
			return;
		}

		Transform touchArea = battleCard.transform.Find("CharacterButton");
		if (touchArea != null)
		{
			GuiButton guiButton = touchArea.gameObject.GetComponent<GuiButton>();
			guiButton.UserExtendId = characterInfo.name + "." + starLevel.ToString();
		}
	}

	/// <summary>
	/// Opens the character info menu, then parses "name.star". Only the first two parts are read,
	/// so a name containing '.' is cut at its first dot. The menu is configured only when a
	/// TroopCharacters entry has a prefab of that name.
	/// </summary>
	private GameObject SpawnCharacterInfoMenu(string characterInfoNameDotStarLevel)
	{
		MainMenuBase mainMenu = MainMenu.GoMainMenuBaseDirect(this.CharacterInfoMenuPrefab, this);
		if (mainMenu == null)
		{
			return null;
		}

		// The direct cast throws InvalidCastException if the spawned menu is not a
		// BookCharacterInfoMenu.
		BookCharacterInfoMenu bookCharacterInfoMenu = (BookCharacterInfoMenu)mainMenu;
		if (bookCharacterInfoMenu == null)
		{
			return null;
		}

		string[] splitted = characterInfoNameDotStarLevel.Split('.');
		if (2 > splitted.Length)
		{
			return null;
		}

		string characterInfoName = splitted[0];
		string starLevelString = splitted[1];
		int starLevel = 1;
		// On a parse failure TryParse sets starLevel to 0, not to the initial 1.
		int.TryParse(starLevelString, out starLevel);

		{
			AvatarCharacterData avatarData = this.TroopCharacters.Find(x => x.CharacterPrefab != null && x.CharacterPrefab.name == characterInfoName);
			if (avatarData != null)
			{
				bookCharacterInfoMenu.SetCharacterInfoName(characterInfoName, avatarData.Scale, avatarData.PlusY, starLevel);
			}
		}

		return mainMenu.gameObject;
	}

	/// <summary>
	/// Parses the id the same way as SpawnCharacterInfoMenu but looks it up in MonsterCharacters,
	/// and passes the values in the order starLevel, Scale, PlusY.
	/// </summary>
	private GameObject SpawnMonsterInfoMenu(string characterInfoNameDotStarLevel)
	{
		MainMenuBase mainMenu = MainMenu.GoMainMenuBaseDirect(this.MonsterInfoMenuPrefab, this);
		if (mainMenu == null)
		{
			return null;
		}

		BookMonsterInfoMenu bookMonsterInfoMenu = (BookMonsterInfoMenu)mainMenu;
		if (bookMonsterInfoMenu == null)
		{
			return null;
		}

		string[] splitted = characterInfoNameDotStarLevel.Split('.');
		if (2 > splitted.Length)
		{
			return null;
		}

		string characterInfoName = splitted[0];
		string starLevelString = splitted[1];
		int starLevel = 1;
		int.TryParse(starLevelString, out starLevel);

		{
			AvatarCharacterData avatarData = this.MonsterCharacters.Find(x => x.CharacterPrefab != null && x.CharacterPrefab.name == characterInfoName);
			if (avatarData != null)
			{
				bookMonsterInfoMenu.SetCharacterInfoName(characterInfoName, starLevel, avatarData.Scale, avatarData.PlusY);
			}
		}

		return mainMenu.gameObject;
	}


	/// <summary>
	/// Silently does nothing when the text object or its TextMeshStringCopyer is missing.
	/// </summary>
	private void SetTroopCountTextToTextMesh(string countText)
	{
		Transform troopCount = base.transform.Find("TroopStatusBar/TroopCountText");
		if (troopCount == null)
		{
			return;
		}

		TextMeshStringCopyer textMeshStringCopyer = troopCount.gameObject.GetComponent<TextMeshStringCopyer>();
		if (textMeshStringCopyer == null)
		{
			return;
		}

		textMeshStringCopyer.SetText(countText);
	}

	/// <summary>
	/// Plays the warning only when that clip exists on the Animation, so a missing object,
	/// component or clip is a no-op.
	/// </summary>
	private void DisplayFullTroopCount()
	{
		Transform warningObject = base.transform.Find("TroopStatusBar/TroopMaxCountWarning");
		if (warningObject == null)
		{
			return;
		}

		Animation warningAnimation = warningObject.gameObject.GetComponent<Animation>();
		if (warningAnimation == null)
		{
			return;
		}

		AnimationState enemySlotNPlusOneShowState = warningAnimation["TroopMenu_FullTroopCountWarning"];
		if ( enemySlotNPlusOneShowState != null )
		{
			warningAnimation.Play("TroopMenu_FullTroopCountWarning");
		}
	}

	/// <summary>
	/// Toggles a descendant found by relative path; a missing path is ignored.
	/// </summary>
	void SetActiveChild(Transform transformParent, string path, bool active)
	{
		Transform initPosition = transformParent.Find( path );
		if( initPosition != null )
			initPosition.gameObject.SetActive( active );
	}

	/// <summary>
	/// Deactivates every tracked region and destroys the three spawned groups before the base
	/// teardown. The groups are instantiated without a parent, so destroying the menu's own
	/// hierarchy would not remove them.
	/// </summary>
	override protected void DestroyAllMenuObjects()
	{
		foreach (TouchRegion touchRegion in this.TouchRegionList)
		{
			if (touchRegion == null)
			{
				continue;
			}

			GuiRegionManager.ActiveRegion(touchRegion.InputButtonName, false);
		}

		if (CardGroup != null)
		{
			Destroy(CardGroup);
			CardGroup = null;
		}

		if (this.StoryChapterGroup != null)
		{
			Destroy(StoryChapterGroup);
			StoryChapterGroup = null;
		}

		if (this.StoryStageGroup != null)
		{
			Destroy(StoryStageGroup);
			StoryStageGroup = null;
		}

		base.DestroyAllMenuObjects();
	}

	/// <summary>
	/// Before hiding, hands the three spawned groups and each tracked region name to the base
	/// backup helpers, since the groups sit outside the menu's hierarchy. Showing needs no extra
	/// work here.
	/// </summary>
	override public void SetActiveMenu(bool activeMenu)
	{
		if (activeMenu == false)
		{
			BackupActiveObject(CardGroup);
			BackupActiveObject(StoryChapterGroup);
			BackupActiveObject(StoryStageGroup);
			foreach (TouchRegion touchRegion in this.TouchRegionList)
			{
				if (touchRegion == null)
					continue;

				BackupRegion(touchRegion.InputButtonName);
			}
		}
		base.SetActiveMenu(activeMenu);
	}





	/// <summary>
	/// Sort order for List.Sort: entries without a prefab go last, then ascending class enum value,
	/// minimum star level, role enum value, and finally ComputeBaseState power. Each step returns
	/// only the sign, so classes 1 and 4 give -1 and A sorts first; if only A lacks a prefab it
	/// returns 1, placing A after B.
	/// </summary>
	static int CompareCardAsCharacterState(AvatarCharacterData prefabA, AvatarCharacterData prefabB)
	{
		// 로딩되지 않은 인원은 정렬에서 배제하기 위해 앞단에서 조건을 판단한다.
		if (prefabA.CharacterPrefab == null || prefabB.CharacterPrefab == null )
		{
			if (prefabA.CharacterPrefab == null && prefabB.CharacterPrefab == null)
			{
				return 0;
			}

			if (prefabB.CharacterPrefab != null)
			{
				return 1;
			}

			return -1;
		}

		CharacterInfo prefabCharacterInfoA = prefabA.CharacterPrefab.GetComponent<CharacterInfo>();
		CharacterInfo prefabCharacterInfoB = prefabB.CharacterPrefab.GetComponent<CharacterInfo>();

		// 클래스 정렬.
		int classDiff = (int)prefabCharacterInfoA.ClassType - (int)prefabCharacterInfoB.ClassType;
		if ( classDiff != 0 )
			return Math.Sign(classDiff);

		// 출력 가능한 최소 별 수를 기준으로 정렬.
		int minStarLevelA = 0;
		int maxStarLevelA = 0;
		int minStarLevelB = 0;
		int maxStarLevelB = 0;
		prefabCharacterInfoA.GetMinMaxStarLevel( out minStarLevelA, out maxStarLevelA );
		prefabCharacterInfoB.GetMinMaxStarLevel( out minStarLevelB, out maxStarLevelB );
		int decreseStarDiff = minStarLevelA - minStarLevelB;
		if ( decreseStarDiff != 0 )
			return Math.Sign(decreseStarDiff);

		// 적군을 아군보다 앞에 표시
		int defaultRoleTypeA = (int)prefabCharacterInfoA.DefaultRoleType;
		int defaultRoleTypeB = (int)prefabCharacterInfoB.DefaultRoleType;
		int defaultRoleTypeDiff = defaultRoleTypeA - defaultRoleTypeB;
		if ( defaultRoleTypeDiff != 0 )
			return Math.Sign(defaultRoleTypeDiff);

		// 스탯 시트에 의한 계산
		float computedUnitPowerA = prefabCharacterInfoA.ComputeBaseState();
		float computedUnitPowerB = prefabCharacterInfoB.ComputeBaseState();
		float computedUnitPowerDiff = computedUnitPowerA - computedUnitPowerB;
		if ( computedUnitPowerDiff != 0f )
			return Math.Sign(computedUnitPowerDiff);		

		return 0;
	}

	/// <summary>
	/// Uses the same rules as the character comparison for a missing prefab, class and minimum
	/// star, then breaks ties with String.Compare on the prefab name. String.Compare is
	/// culture-sensitive, and the name tie-break fixes the order that List.Sort, being unstable,
	/// would otherwise leave open.
	/// </summary>
	static int CompareCardAsWeaponClass(PrefabInfo prefabA, PrefabInfo prefabB)
	{
		// 로딩되지 않은 인원은 정렬에서 배제하기 위해 앞단에서 조건을 판단한다.
		if (prefabA.Prefab == null || prefabB.Prefab == null )
		{
			if (prefabA.Prefab == null && prefabB.Prefab == null)
			{
				return 0;
			}

			if (prefabB.Prefab != null)
			{
				return 1;
			}

			return -1;
		}

		WeaponInfo prefabWeaponInfoA = prefabA.Prefab.GetComponent<WeaponInfo>();
		WeaponInfo prefabWeaponInfoB = prefabB.Prefab.GetComponent<WeaponInfo>();

		// 클래스 정렬.
		int classDiff = (int)prefabWeaponInfoA.WeaponClassType - (int)prefabWeaponInfoB.WeaponClassType;
		if ( classDiff != 0 )
			return Math.Sign(classDiff);

		// 출력 가능한 최소 별 수를 기준으로 정렬.
		int minStarLevelA = 0;
		int maxStarLevelA = 0;
		int minStarLevelB = 0;
		int maxStarLevelB = 0;
		prefabWeaponInfoA.GetMinMaxStarLevel( out minStarLevelA, out maxStarLevelA );
		prefabWeaponInfoB.GetMinMaxStarLevel( out minStarLevelB, out maxStarLevelB );
		int decreaseStarDiff = minStarLevelA - minStarLevelB;
		if ( decreaseStarDiff != 0 )
			return Math.Sign(decreaseStarDiff);

		int nameDiff = System.String.Compare(prefabWeaponInfoA.name, prefabWeaponInfoB.name);
		return nameDiff;
	}


	/// <summary>
	/// Replaces TroopCharacters with every factory prefab whose default role is troop, each at
	/// DefaultLoadingCharacterScale and PlusY 0, then sorts them. Every loaded prefab must carry a
	/// CharacterInfo, because its role is read before filtering.
	/// </summary>
	public void LoadDefaultSortedTroopCharacters()
	{
		CharacterFactory factory = CharacterFactory.GetFactory();
		List<PrefabInfo> characterPrefabInfoList = factory.LoadAll();

		this.TroopCharacters.Clear();
		foreach (PrefabInfo prefabInfo in characterPrefabInfoList)
		{
			CharacterInfo characterInfo = prefabInfo.Prefab.GetComponent<CharacterInfo>();
			AvatarCharacterData avatarCharacterData = new AvatarCharacterData();
			avatarCharacterData.CharacterPrefab = prefabInfo.Prefab;
			avatarCharacterData.Scale = this.DefaultLoadingCharacterScale;

			if (characterInfo.DefaultRoleType == ROLE_TYPE.ROLE_TROOP)
			{
				this.TroopCharacters.Add(avatarCharacterData);
			}
		}

		this.TroopCharacters.Sort(CompareCardAsCharacterState);
	}

	/// <summary>
	/// Same as the troop loader but keeps monster-role prefabs; a prefab with any other role ends
	/// up in neither list.
	/// </summary>
	public void LoadDefaultSortedMonsters()
	{
		CharacterFactory factory = CharacterFactory.GetFactory();
		List<PrefabInfo> characterPrefabInfoList = factory.LoadAll();

		this.MonsterCharacters.Clear();
		foreach (PrefabInfo prefabInfo in characterPrefabInfoList)
		{
			CharacterInfo characterInfo = prefabInfo.Prefab.GetComponent<CharacterInfo>();
			AvatarCharacterData avatarCharacterData = new AvatarCharacterData();
			avatarCharacterData.CharacterPrefab = prefabInfo.Prefab;
			avatarCharacterData.Scale = this.DefaultLoadingCharacterScale;

			if (characterInfo.DefaultRoleType == ROLE_TYPE.ROLE_MONSTER)
			{
				this.MonsterCharacters.Add(avatarCharacterData);
			}
		}

		this.MonsterCharacters.Sort(CompareCardAsCharacterState);
	}

	/// <summary>
	/// The class button's GameObject name becomes the sub tab, e.g. the "all" button or a name
	/// equal to a class enum value.
	/// </summary>
	private void OnCharacterClassButton(GuiButton button)
	{
		SetSubTab(this.CurrentTabName, button.name, false);
	}

	private void OnWeaponClassButton(GuiButton button)
	{
		SetSubTab(this.CurrentTabName, button.name, false);
	}

	/// <summary>
	/// Chapter buttons carry their DictionaryKeyId in UserExtendId, set in SpawnStoryChapterGroup.
	/// </summary>
	private void OnChapterButton(GuiButton button)
	{
		SetFocusCinemaChapter(this.CurrentTabName, button.UserExtendId);
	}

	/// <summary>
	/// When the key matches a chapter, rebuilds the stage list for it, then switches on the chapter
	/// button whose UserExtendId equals the key. Without a chapter group nothing happens, and with
	/// an unknown key the stage list stays as it was. If several buttons share the key, the last
	/// one found is chosen.
	/// </summary>
	private void SetFocusCinemaChapter(string tabName, string chapterKeyId)
	{
		if (StoryChapterGroup == null)
		{
			return;
		}

		StoryChapterData chapterData = this.StoryChapters.Find(x => x.DictionaryKeyId == chapterKeyId);
		if (chapterData != null)
		{
			SpawnStoryStageGroup(this.CurrentTabName, chapterKeyId);
		}

		// 챕터 버튼 Switch 세팅.
		GuiButton destButton = null;
		foreach (Transform chapterObjectTransform in StoryChapterGroup.transform)
		{
			Transform chapterButtonTransform = chapterObjectTransform.Find("ChapterButton");
			if (chapterButtonTransform == null)
			{
				continue;
			}

			GuiButton guiButton = chapterButtonTransform.gameObject.GetComponent<GuiButton>();
			if (guiButton.UserExtendId == chapterKeyId)
			{
				destButton = guiButton;
			}
		}

		if (destButton != null)
		{
			GuiButtonSetter.SetSwitchedStateOneChildrenWithPattern(StoryChapterGroup.transform, "ChapterButton", destButton.transform, true);
		}
	}

	/// <summary>
	/// Marks every story in the pressed stage group as not cleared on the client, then reports the
	/// storages. The line's dimmed state is refreshed only in the server response callback.
	/// </summary>
	private void OnScenarioTrashButton(GuiButton button)
	{
		StoryStageData storyStageData = FindStoryStageData(button.UserExtendId);
		if (storyStageData == null)
		{
			return;
		}

		StoryManager storyManager = StoryManager.GetStoryManager();
		foreach (string stageStoryId in storyStageData.StageStories)
		{
			StoryManager.StoryStatusData storyStatus = storyManager.FindStoryStatus(stageStoryId);
			storyStatus.StoryIsClearedOnClient = false;
		}

		SendClearedStoryToServer();
	}

	/// <summary>
	/// Posts the client storages together with the user id. When MakeServerReportingSendData
	/// returns null, nothing is sent and no refresh follows. The packet's GameObject is added to a
	/// new HttpEventDialog as a posting object.
	/// </summary>
	private void SendClearedStoryToServer()
	{
		JSONObject jsonObjectStorages = ServerStorageForClient.MakeServerReportingSendData();
		if (jsonObjectStorages == null)
		{
			return;
		}

		JSONObject jsonRequestObject = new JSONObject();
		jsonRequestObject.AddField("user_id", GameInfo.GetMyUserId());
		jsonRequestObject.AddField("client_storages", jsonObjectStorages);

		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot(
			"/storages_for_client/set",
			jsonRequestObject,
			new HttpPacketDelegate(post_storages_for_client_set),
			null, // userPointer
			null
		);

		HttpEventDialog httpDlg = HttpEventDialog.CreateHttpEventDialog();
		httpDlg.AddPostingObject(httpPacket.gameObject);
	}

	/// <summary>
	/// Refreshes regardless of the response content.
	/// </summary>
	private void post_storages_for_client_set(HttpPacket httpPacket)
	{
		RefreshScenarioDimmed();
	}

	/// <summary>
	/// Recomputes each stage line from the story id stored on its trash button, using the same rule
	/// as SpawnStoryStageGroup: both buttons are enabled and Bg/Normal is shown only when the whole
	/// group is cleared, else Bg/Dimmed.
	/// </summary>
	private void RefreshScenarioDimmed()
	{
		if (StoryStageGroup == null)
		{
			return;
		}

		foreach (Transform childTransform in StoryStageGroup.transform)
		{
			Transform bgTransform = childTransform.Find("ScenarioTrashButton");
			if (bgTransform == null)
			{
				continue;
			}

			GuiButton guiButton = bgTransform.gameObject.GetComponent<GuiButton>();
			string stageId = guiButton.UserExtendId;
			bool isCleared = IsClearedStageStory(stageId);

			GuiButtonSetter.SetButtonEnable(childTransform, "ScenarioTrashButton", isCleared);
			GuiButtonSetter.SetButtonEnable(childTransform, "ScenarioPlayButton", isCleared);

			if (isCleared)
			{
				GameObjectActiveSetter.SetActiveOneChildren(childTransform, "Bg/Normal", true);
			}
			else
			{
				GameObjectActiveSetter.SetActiveOneChildren(childTransform, "Bg/Dimmed", true);
			}
		}
	}

	/// <summary>
	/// Linear search over chapters, then stages; returns the first chapter whose stages hold the
	/// id, or null.
	/// </summary>
	private StoryChapterData FindStoryChapterData(string stageStoryId)
	{
		foreach (StoryChapterData chapterData in this.StoryChapters)
		{
			foreach (StoryStageData stageData in chapterData.StoryStages)
			{
				if (stageData.StageStories.FindIndex(x => x == stageStoryId) != -1)
				{
					return chapterData;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Same search as FindStoryChapterData but returns the stage, so an id listed in two stages
	/// resolves to the first in list order.
	/// </summary>
	private StoryStageData FindStoryStageData(string stageStoryId)
	{
		foreach (StoryChapterData chapterData in this.StoryChapters)
		{
			foreach (StoryStageData stageData in chapterData.StoryStages)
			{
				if (stageData.StageStories.FindIndex(x => x == stageStoryId) != -1)
				{
					return stageData;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Clears any queued loading, queues a loading scene for each story of the stage group in list
	/// order, saves the return point, then starts single-play loading. An id that matches no stage
	/// does nothing.
	/// </summary>
	private void OnScenarioPlayButton(GuiButton button)
	{
		StoryStageData storyStageData = FindStoryStageData(button.UserExtendId);
		if (storyStageData == null)
		{
			return;
		}

		// LoadingProgress 중이었으면 종료
		GlobalLoadingScene.ClearFullLoadingScene();

		foreach (string stageStoryId in storyStageData.StageStories)
		{
			GlobalLoadingScene.LoadingSceneInfo loadingSceneInfo = BattleStarter.MakeLoadingSceneInfoForStory(stageStoryId, false);
			GlobalLoadingScene.AddLoadingScene(loadingSceneInfo);
		}

		// 시네마 복귀시점 저장
		CinemaRestoreData cinemaRestoreData = new CinemaRestoreData();
		cinemaRestoreData.StoryId = button.UserExtendId;

		TouchScroller chapterScroller = GetScrollerComponent("ScenarioBook", "ChapterScroller");
		if (chapterScroller != null)
		{
			Vector3 chapterScrollPosition = chapterScroller.GetScrollingPoint();
			cinemaRestoreData.ChapterScrolledY = chapterScrollPosition.y;
		}

		TouchScroller stageScroller = GetScrollerComponent("ScenarioBook", "StageScroller");
		if (stageScroller != null)
		{
			Vector3 stageScrollPosition = stageScroller.GetScrollingPoint();
			cinemaRestoreData.StageScrolledY = stageScrollPosition.y;
		}

		// Registered under the name "BookMenu"; this is the same data type that
		// SetCinemaRestoreData accepts and Start uses to restore the scenario tab.
		AttackOnMainPreMenu.SetMainPreMenu("BookMenu", cinemaRestoreData);

		// EntranceScene 부터 순차적으로 로딩 시작.
		BattleStarter.LoadScenesForSinglePlay(null, false, "MainMenu", true);
	}

	/// <summary>
	/// Destroys whichever of the three spawned groups exist, so no cards or story lines remain from
	/// the previous tab.
	/// </summary>
	private void DestroyPreviousTabGroupObjects()
	{
		if (CardGroup != null)
		{
			Destroy(CardGroup);
			CardGroup = null;	
		}

		if (this.StoryChapterGroup != null)
		{
			Destroy(StoryChapterGroup);
			StoryChapterGroup = null;
		}

		if (this.StoryStageGroup != null)
		{
			Destroy(StoryStageGroup);
			StoryStageGroup = null;
		}
	}

	/// <summary>
	/// A sub-tab-only request with an unchanged name returns early; a tab change always rebuilds.
	/// The steps run in order: destroy old groups, record the sub tab, switch class buttons by
	/// GameObject name, rebind scrollers and regions, then build the content, whose builders use
	/// the freshly bound scrollers.
	/// </summary>
	private void SetSubTab(string tabName, string subTabName, bool tabMenuIsChanged)
	{
		if (tabMenuIsChanged == false && this.CurrentSubTabName == subTabName)
		{
			return;
		}
		DestroyPreviousTabGroupObjects();

		this.CurrentSubTabName = subTabName;

		Transform classTabMenu = TransformUtil.GetTransform(this.transform, "TabMenuBodies/" + tabName + "/TabRightMenu/TabButtons");
		if (classTabMenu != null)
		{
			foreach (Transform childButton in classTabMenu)
			{
				GuiButton guiButton = childButton.gameObject.GetComponent<GuiButton>();
				if (guiButton == null)
				{
					continue;
				}

				guiButton.SetSwitchedState(guiButton.name == subTabName);
			}
		}


		SetActiveTouchScrollerComponent(tabName);

		switch (tabName)
		{
			case "TroopBook":
				// Markers must exist before AttachCards, since SpawnCard reads them for each troop
				// card.
				RefreshTroopCharactersOwnedMarks();
				AttachCards(tabName, this.TroopCharacters, this.TroopBookBody, subTabName, /*useAvatarLevel*/ true);
			break;
			case "MonsterBook":
				// MonsterBook passes "all" whatever subTabName holds, so it always lists every
				// class.
				AttachCards(tabName, this.MonsterCharacters, this.MonsterBookBody, "all", /*useAvatarLevel*/ false);
			break;
			case "WeaponBook":
				AttachWeaponCards(tabName, this.WeaponBookBody, subTabName, /*useAvatarLevel*/ false);
			break;
			case "ScenarioBook":
				SpawnStoryList(tabName, subTabName);
			break;
		}
	}

	/// <summary>
	/// Disables the previous regions, clears both lists, then enables and tracks the "Scroller"
	/// pair for card tabs or the "ChapterScroller" and "StageScroller" pairs for ScenarioBook. Each
	/// scroller routes touched buttons to OnTouchScrollerButton. For an unknown tab name only the
	/// optional sub tab region is bound.
	/// </summary>
	private void SetActiveTouchScrollerComponent(string tabName)
	{
		GuiRegionManager guiRegionManager = GuiRegionManager.GetGuiRegionManager();

		foreach (TouchRegion touchRegion in this.TouchRegionList)
		{
			if (touchRegion == null)
			{
				continue;
			}

			GuiRegionManager.ActiveRegion(touchRegion.InputButtonName, false);
		}
		this.TouchScrollerComponentList.Clear();
		this.TouchRegionList.Clear();

		switch (tabName)
		{
			case "TroopBook":
			case "MonsterBook":
			case "WeaponBook":
			{
				TouchScroller touchScroller = GetScrollerComponent(tabName, "Scroller");
				TouchRegion touchRegion = GetRegionComponent(tabName, "Scroller");

				touchScroller.SetTouchScrollerButtonDelegate(this.OnTouchScrollerButton);
				GuiRegionManager.ActiveRegion(touchRegion.InputButtonName, true);
				guiRegionManager.SetTouchRegion(touchRegion);

				this.TouchScrollerComponentList.Add(touchScroller);
				this.TouchRegionList.Add(touchRegion);
			}
			break;
			case "ScenarioBook":
			{
				TouchScroller touchScroller = GetScrollerComponent(tabName, "ChapterScroller");
				TouchRegion touchRegion = GetRegionComponent(tabName, "ChapterScroller");
				touchScroller.SetTouchScrollerButtonDelegate(this.OnTouchScrollerButton);
				GuiRegionManager.ActiveRegion(touchRegion.InputButtonName, true);
				guiRegionManager.SetTouchRegion(touchRegion);


				TouchScroller stageTouchScroller = GetScrollerComponent(tabName, "StageScroller");
				TouchRegion stageTouchRegion = GetRegionComponent(tabName, "StageScroller");
				stageTouchScroller.SetTouchScrollerButtonDelegate(this.OnTouchScrollerButton);
				GuiRegionManager.ActiveRegion(stageTouchRegion.InputButtonName, true);
				guiRegionManager.SetTouchRegion(stageTouchRegion);

				this.TouchScrollerComponentList.Add(touchScroller);
				this.TouchScrollerComponentList.Add(stageTouchScroller);
				this.TouchRegionList.Add(touchRegion);
				this.TouchRegionList.Add(stageTouchRegion);
			}
			break;
		}

		{
			// This optional region goes only into TouchRegionList, so Update polls it through
			// CheckGuiInput instead of through a scroller.
			TouchRegion bookSubMenuTouchRegion = GetRegionComponent(tabName, "BookSubTabButtonRegion");
			if (bookSubMenuTouchRegion != null)
			{
				GuiRegionManager.ActiveRegion(bookSubMenuTouchRegion.InputButtonName, true);
				guiRegionManager.SetTouchRegion(bookSubMenuTouchRegion);
				this.TouchRegionList.Add(bookSubMenuTouchRegion);
			}
		}
	}

	/// <summary>
	/// The tab body and the named child must both exist; GetRegionComponent, by contrast, returns
	/// null when either is missing.
	/// </summary>
	private TouchScroller GetScrollerComponent(string tabName, string scrollerName)
	{
		Transform tabMenuBody = TransformUtil.GetTransform(this.transform, "TabMenuBodies/" + tabName);
		Transform touchScrollerObject = tabMenuBody.Find(scrollerName);
		TouchScroller touchScroller = touchScrollerObject.gameObject.GetComponent<TouchScroller>();
		return touchScroller;
	}

	private TouchRegion GetRegionComponent(string tabName, string regionName)
	{
		Transform tabMenuBody = TransformUtil.GetTransform(this.transform, "TabMenuBodies/" + tabName);
		if (tabMenuBody == null)
		{
			return null;
		}

		Transform touchRegionObject = tabMenuBody.Find(regionName);
		if (touchRegionObject == null)
		{
			return null;
		}

		TouchRegion touchRegion = touchRegionObject.gameObject.GetComponent<TouchRegion>();
		return touchRegion;
	}

	/// <summary>
	/// Builds unlock markers from the owned characters, then widens them along the character tree.
	/// The first pass keeps one marker per character holding its highest owned star level, e.g.
	/// stars 2 and 4 give MaxStarLevel 4.
	/// </summary>
	void RefreshTroopCharactersOwnedMarks()
	{
		List<CharacterOpenMarker> openedList = new List<CharacterOpenMarker>();

		UserData userData = GameInfo.GetMyUserData();
		foreach (DbCharacterInfo characterInfo in userData.DbCharacterInfoList.DbCharacterInfos)
		{
			int foundIndex = openedList.FindIndex(x => x.CharacterInfoName == characterInfo.PrefabCharacterInfo.name);
			if (foundIndex != -1)
			{
				openedList[foundIndex].MaxStarLevel = Mathf.Max(openedList[foundIndex].MaxStarLevel, characterInfo.star_level);
			}
			else
			{
				CharacterOpenMarker newOpenedCharacter = new CharacterOpenMarker();
				newOpenedCharacter.CharacterInfoName = characterInfo.CharacterInfoName;
				newOpenedCharacter.MaxStarLevel = characterInfo.star_level;
				openedList.Add(newOpenedCharacter);
			}
		}

		// 트리 규칙에 따라, 동일 캐릭터/다른 단계들을 해제 마크 표시 가능하게 처리
		List<CharacterOpenMarker> listCheckmarkCopy = new List<CharacterOpenMarker>();
		foreach (CharacterOpenMarker markerItem in openedList)
		{
			// The pass below appends to this copy list while iterating openedList, so the two must
			// be separate lists.
			listCheckmarkCopy.Add(markerItem.Duplicate());
		}

		// For each owned character, each parent from FindAllParentCharacters gets AllStarLevel on
		// an existing copy and also a new all-star marker appended. SpawnCard's Find takes the
		// first match, which for such a parent always has AllStarLevel set.
		foreach (CharacterOpenMarker markerItem in openedList)
		{
			List<string> parentList = Rules.GetRules().characters_tree.FindAllParentCharacters(markerItem.CharacterInfoName);
			if (parentList == null)
			{
				continue;
			}

			foreach (string openedParentCharacter in parentList)
			{
				var withMarkedItem = listCheckmarkCopy.FindIndex(x => x.CharacterInfoName == openedParentCharacter);
				if (withMarkedItem != -1)
				{
					listCheckmarkCopy[withMarkedItem].AllStarLevel = true;
				}

				CharacterOpenMarker withParentMarkerItem = new CharacterOpenMarker();
				withParentMarkerItem.CharacterInfoName = openedParentCharacter;
				withParentMarkerItem.MaxStarLevel = 0;
				withParentMarkerItem.AllStarLevel = true;
				listCheckmarkCopy.Add(withParentMarkerItem);
			}
		}

		OpenedTroopCharacters = listCheckmarkCopy;
	}

	/// <summary>
	/// Closes on OkButton or CancelButton; buttonDown is not checked, so a press closes as well as
	/// a release.
	/// </summary>
	public void OnDialogButton(DialogBase dialog, GuiButton guiButton, bool buttonDown)
	{
		switch (guiButton.ButtonId)
		{
			case "OkButton":
			case "CancelButton":
				dialog.CloseDilaog();
				break;
		}

	}

	/// <summary>
	/// Shows the weapon's first star level entry, and an empty star table opens nothing. Power and
	/// attack speed come from the entry converted into an AssistStatus, option and socket counts
	/// from the rules for its star level. Only the first fixed status, if any, appears as the
	/// special option: its localized title, " +", and its value text.
	/// </summary>
	private void SpawnWeaponInfoDialog(GuiButton weaponCardButton)
	{
		string weaponNameId = weaponCardButton.UserExtendId;
		WeaponFactory factory = WeaponFactory.GetFactory();
		WeaponInfo weaponInfo = factory.FindPrefabComponent<WeaponInfo>(weaponNameId);

		if (weaponInfo.WeaponBaseStatus.StarLevels.Count <= 0)
		{
			return;
		}

		WeaponInfo.StarWeaponStatus weaponStatus = weaponInfo.WeaponBaseStatus.StarLevels[0];

		AssistStatus assistStatus = new AssistStatus();
		assistStatus.Clear();
		DbWeapon.ToWeaponParamStatus(weaponStatus.WeaponStatus, assistStatus);

		DialogBase spawnedDialog = DialogBase.SpawnDialog(this.WeaponInfoDialogPrefab, OnDialogButton, this.gameObject);
		TextMeshSetter.SetText(spawnedDialog.transform, "WeaponInfo/PowerText",				assistStatus.Pw.ToString());
		// Attack speed is shown as 1 plus As, so As 0.25 displays "1.25".
		TextMeshSetter.SetText(spawnedDialog.transform, "WeaponInfo/AttackSpeedText",			(1f+assistStatus.As).ToString());
		rule_weapons_weapon_options.StarLevelWeapon starLevelData = Rules.GetRules().weapons_weapon_options.GetStarLevelWeapon(weaponStatus.StarLevel);
		TextMeshSetter.SetText(spawnedDialog.transform, "WeaponInfo/WeaponOptionText",			starLevelData.OptionCount.ToString());
		TextMeshSetter.SetText(spawnedDialog.transform, "WeaponInfo/SoulStoneOptionText",		starLevelData.SocketCount.ToString());

		bool specialOption = ( 0 < weaponStatus.FixedWeaponStatus.Count );
		GameObjectActiveSetter.SetActive(spawnedDialog.transform, "WeaponInfo/SpecialOption", specialOption);
		if (specialOption == true)
		{
			WeaponInfo.WeaponState firstFixedWeaponState = weaponStatus.FixedWeaponStatus[0];

			string specialOptionTitleWord = MultiLangDictionary.FindText("weapon_state_" + firstFixedWeaponState.Type.ToString());
			string specialOptionValueWord = WeaponStateType.ToWeaponValueString(firstFixedWeaponState.Type, firstFixedWeaponState.Value);
			string specialOptionString = specialOptionTitleWord + " +" + specialOptionValueWord;
			TextMeshSetter.SetText(spawnedDialog.transform, "WeaponInfo/SpecialOption/SpecialOptionText",	specialOptionString);
		}

		GameObjectActiveSetter.SetActiveOneChildren(spawnedDialog.transform, "WeaponClass/" + weaponInfo.WeaponClassType.ToString(), true);
		GameObjectActiveSetter.SetActiveOneChildren(spawnedDialog.transform, "Stars/Star" + weaponStatus.StarLevel, true);
		MultiLanguage.ProperLangText weaponName = weaponInfo.GetWeaponNameText();
		TextMeshSetter.SetText(spawnedDialog.transform, "WeaponNameText", weaponName);


		// The icon is attached only when the dialog has a WeaponPosition, and is moved to the
		// Dialog sorting layer, unlike card icons, which use GuiSprite.
		GameObject sprite = this.SpawnWeaponCardIcon(weaponNameId);
		if (sprite != null)
		{
			Transform positionTransform = TransformUtil.GetTransform(spawnedDialog.transform, "WeaponPosition");
			if (positionTransform != null)
			{
				LocalTransformData.AttachKeepingLocal(sprite.transform, positionTransform);
				LayerUtil.SetDescendantSortingLayer(sprite.transform, "Dialog");
			}
		}

	}



	/// <summary>
	/// An empty key picks the first chapter, as on the first ScenarioBook focus. With no chapters
	/// the key stays empty, SpawnStoryStageGroup finds nothing, and only the chapter list is built.
	/// </summary>
	private void SpawnStoryList(string tabMenu, string chapterKeyId)
	{
		if (chapterKeyId == string.Empty
		&& 0 < this.StoryChapters.Count )
		{
			chapterKeyId = this.StoryChapters[0].DictionaryKeyId;
		}

		SpawnStoryChapterGroup(tabMenu, chapterKeyId);
		SpawnStoryStageGroup(tabMenu, chapterKeyId);
	}

	/// <summary>
	/// Lays chapter lines from the origin downward, skipping chapters with no stages or whose first
	/// stage has no stories. Each line shows the localized chapter name, stores the key on its
	/// button and is switched on only for chapterKeyId. The scroller size is the total descent,
	/// e.g. 4 lines at 100 gives 400.
	/// </summary>
	void SpawnStoryChapterGroup(string tabMenu, string chapterKeyId)
	{	
		if (this.StoryChapterGroup != null)
		{
			Destroy(StoryChapterGroup);
			StoryChapterGroup = null;
		}

		this.StoryChapterGroup = CreateStoryPrefab("ChapterGroupPrefab");
		this.StoryChapterGroup.name = "StoryChapterGroup";

		TouchScroller scroller = GetScrollerComponent("ScenarioBook", "ChapterScroller");
		if (scroller != null)
		{
			scroller.SetScrollingTouchButton(StoryChapterGroup);
		}

		Vector3 currentLinePosition = Vector3.zero;
		foreach (StoryChapterData chapterData in this.StoryChapters)
		{
			if (chapterData.StoryStages.Count <= 0)
			{
				continue;
			}

			if (chapterData.StoryStages[0].StageStories.Count <= 0)
			{
				continue;
			}

			GameObject storyChapterLine = CreateStoryPrefab("ChapterLinePrefab");
			if (storyChapterLine == null)
			{
				continue;
			}

			LeftTopUi.SetPivotPositionAt(storyChapterLine, currentLinePosition);
			LocalTransformData.AttachKeepingLocal(storyChapterLine.transform, this.StoryChapterGroup.transform);
			currentLinePosition.y -= this.StoryChapterLineInterval;

			string chapterName = MultiLangDictionary.FindText(chapterData.DictionaryKeyId);
			TextMeshSetter.SetText(storyChapterLine.transform, "ChapterButton/ChapterText", chapterName);
			GuiButtonSetter.SetButtonUserExtendedId(storyChapterLine.transform, "ChapterButton", chapterData.DictionaryKeyId);
			GuiButtonSetter.SetSwitchedState(storyChapterLine.transform, "ChapterButton", chapterData.DictionaryKeyId == chapterKeyId);
		}

		if (scroller != null)
		{
			scroller.SetScrollingSize(Mathf.Abs(currentLinePosition.y));
			scroller.ResetScrollingPoint();
			scroller.ResetScrollingVelocity();
		}
	}

	/// <summary>
	/// True only when every story in the group holding the id is cleared on the client; an empty
	/// group returns true. The id must belong to some stage group.
	/// </summary>
	private bool IsClearedStageStory(string stageStoryId)
	{
		StoryManager storyManager = StoryManager.GetStoryManager();

		// 스토리 3개련 클리어된 것을 잠금 해제 조건으로 체크한다.
		StoryStageData stageData = FindStoryStageData(stageStoryId);
		foreach (string stageStoryIdOfGroup in stageData.StageStories)
		{
			StoryManager.StoryStatusData storyStatus = storyManager.FindStoryStatus(stageStoryIdOfGroup);
			if (storyStatus.StoryIsClearedOnClient == false )
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// An unknown key returns before the old stage group is destroyed, so the previous list stays.
	/// Each non-empty stage gets a line keyed by its first story id, placed one interval below the
	/// last. The line is labeled from level design data, enabled with Bg/Normal only when the whole
	/// group is cleared, and given the head icon of the stage's representative character when one
	/// is found.
	/// </summary>
	void SpawnStoryStageGroup(string tabMenu, string chapterKeyId)
	{
		StoryChapterData chapterData = this.StoryChapters.Find(x => x.DictionaryKeyId == chapterKeyId);
		if (chapterData == null)
		{
			return;
		}

		if (this.StoryStageGroup != null)
		{
			Destroy(StoryStageGroup);
			StoryStageGroup = null;
		}

		this.StoryStageGroup = CreateStoryPrefab("StageGroupPrefab");
		TouchScroller scroller = GetScrollerComponent("ScenarioBook", "StageScroller");
		if (scroller != null)
		{
			scroller.SetScrollingTouchButton(StoryStageGroup);
		}

		Vector3 currentLinePosition = Vector3.zero;
		foreach (StoryStageData stageData in chapterData.StoryStages)
		{
			if (stageData.StageStories.Count <= 0)
			{
				continue;
			}

			string firstEpisodeStory = stageData.StageStories[0];
			bool isFirstChapter = IsClearedStageStory(firstEpisodeStory);

			StorySchema.StoryData storyData = StorySchema.FindStory("StorySchema", firstEpisodeStory);

			GameObject storyStageLine = CreateStoryPrefab("StageLinePrefab");
			if (storyStageLine == null)
			{
				continue;
			}

			LeftTopUi.SetPivotPositionAt(storyStageLine, currentLinePosition);
			LocalTransformData.AttachKeepingLocal(storyStageLine.transform, this.StoryStageGroup.transform);
			currentLinePosition.y -= this.StoryStageLineInterval;

			LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(storyData.GameId.BattleId);
			// chapterIndex is zero-based, so the third chapter of the battle is passed as 3.
			int chapterIndex = battleData.Chapters.FindIndex(x => x.ChapterId == storyData.GameId.ChapterId);
			string mapNumberString = MapMenu.GetStageNumberText(battleData.StageNoUiType, chapterIndex + 1, storyData.GameId.StageIndexId );
			TextMeshSetter.SetText(storyStageLine.transform, "MapNumberText", mapNumberString);

			LevelDesign.StageData stageDesignData = AttackOnLevels.FindStageData(storyData.GameId);
			TextMeshSetter.SetText(storyStageLine.transform, "MapTitleText", stageDesignData.MapTitle.ToText());
			GuiButtonSetter.SetButtonUserExtendedId(storyStageLine.transform, "ScenarioTrashButton", firstEpisodeStory);
			GuiButtonSetter.SetButtonUserExtendedId(storyStageLine.transform, "ScenarioPlayButton", firstEpisodeStory);
			GuiButtonSetter.SetButtonEnable(storyStageLine.transform, "ScenarioTrashButton", isFirstChapter);
			GuiButtonSetter.SetButtonEnable(storyStageLine.transform, "ScenarioPlayButton", isFirstChapter);
			if (isFirstChapter)
			{
				GameObjectActiveSetter.SetActiveOneChildren(storyStageLine.transform, "Bg/Normal", true);
			}
			else
			{
				GameObjectActiveSetter.SetActiveOneChildren(storyStageLine.transform, "Bg/Dimmed", true);
			}

			// 대표 캐릭터 얼굴 아이콘 부착
			LevelDesign.SpawnData spawnData = MapMenu.FindStageIconSpawnData(stageDesignData);
			if (spawnData != null)
			{
				var difficultyChapterData = AttackOnLevels.FindChapterData(storyData.GameId.BattleId, storyData.GameId.ChapterId);
				// The icon's star level follows the story difficulty's position among the chapter
				// levels; a difficulty not found there falls back to index 0.
				int difficultyIndex = difficultyChapterData.ChapterLevels.FindIndex(x => x.Difficulty == storyData.GameId.Difficulty);
				if (-1 == difficultyIndex)
				{
					difficultyIndex = 0;
				}

				GameObject characterHeadIcon = GuiCharacterSpawner.SpawnCharacterHeadIcon(spawnData.CharacterName, spawnData.GetStarLevel(difficultyIndex));
				if (characterHeadIcon != null)
				{
					characterHeadIcon.name = "CharacterIcon";
					LayerUtil.SetDescendantSortingLayer(characterHeadIcon.transform, "GuiSprite");
					LocalTransformData.AttachKeepingLocal(characterHeadIcon.transform, TransformUtil.GetTransform(storyStageLine.transform, "MonsterInfo/CharacterIconSlot"));
				}
			}
		}

		// Size equals the total descent, e.g. 5 stage lines at 100 gives 500.
		if (scroller != null)
		{
			scroller.SetScrollingSize(Mathf.Abs(currentLinePosition.y));
			scroller.ResetScrollingPoint();
			scroller.ResetScrollingVelocity();
		}
	}

	/// <summary>
	/// Templates live under TabMenuBodies/ScenarioBook/Prefabs inside this menu. The clone is made
	/// without a parent, so callers attach or destroy it. Returns null when the template is
	/// missing.
	/// </summary>
	private GameObject CreateStoryPrefab(string prefabName)
	{
		GameObject storyChapterLinePrefab = TransformUtil.GetGameObject(this.transform, "TabMenuBodies/ScenarioBook/Prefabs/" + prefabName);
		if (storyChapterLinePrefab == null)
		{
			return null;
		}

		GameObject spawnedGameObject = GameObject.Instantiate(storyChapterLinePrefab) as GameObject;
		return spawnedGameObject;
	}

	/// <summary>
	/// Opens the scenario tab on the first chapter, switches to the chapter holding the saved story
	/// and restores both offsets. The offsets are applied after SetFocusCinemaChapter because
	/// rebuilding the stage list resets the stage scroller's point. An unknown story id keeps the
	/// first chapter at its default scroll.
	/// </summary>
	private void SetFocusingRestoredCinemaMenu(CinemaRestoreData cinemaRestoreData)
	{
		SetFocusingTab("ScenarioBook");

		StoryChapterData chapterData = FindStoryChapterData(cinemaRestoreData.StoryId);
		if (chapterData == null)
		{
			return;
		}

		SetFocusCinemaChapter("ScenarioBook", chapterData.DictionaryKeyId);

		TouchScroller chapterScroller = GetScrollerComponent("ScenarioBook", "ChapterScroller");
		if (chapterScroller != null)
		{
			Vector3 scrollPosition = chapterScroller.GetScrollingPoint();
			scrollPosition.y = cinemaRestoreData.ChapterScrolledY;
			chapterScroller.SetScrollingPoint(scrollPosition);
		}

		TouchScroller stageScroller = GetScrollerComponent("ScenarioBook", "StageScroller");
		if (stageScroller != null)
		{
			Vector3 scrollPosition = stageScroller.GetScrollingPoint();
			scrollPosition.y = cinemaRestoreData.StageScrolledY;
			stageScroller.SetScrollingPoint(scrollPosition);
		}
	}

	/// <summary>
	/// Start reads this once, so it only takes effect when set before Start runs.
	/// </summary>
	public void SetCinemaRestoreData(CinemaRestoreData cinemaRestoreData)
	{
		this.CinemaRestoreInfo = cinemaRestoreData;
	}

}
