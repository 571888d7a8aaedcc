/*
 * Drives the pre-battle party screen: the player picks three of their characters for the battle in
 * EntryGameId, sees the opponent line-up, and starts the fight or goes to related menus. Start
 * copies the stored party into the three-slot LocalBattleInCharacters array, and every click edits
 * that array and then redraws the scrolling card grid, the slot strip and the Start button from
 * it. SendChangedBattleCharacters writes the array and LocalLeaderIndex back to the local user
 * data and posts them to the game server. It runs on Start, on raid entry and on the back key, and
 * only when all three slots are filled and something changed. SetEntryGameId, and SetOtherUserData
 * if used, must be called before Start, because Start already reads both.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using static LevelDesign;

public class BattleSettingMenu : MainMenuBase
{
	public enum CHARACTER_SELECTION_MODE
	{
		SELECT_MY_CHARACTER = 0,
		SELECT_FRIEND_CHARACTER,
		SELECT_LEADER_CHARACTER,
	}

	/// <summary>
	/// Container whose child objects are cloned by SpawnPrefab, looked up by child name such as
	/// "CardGroupPrefab", "BattleCardPrefab" or the leader dialog prefab.
	/// </summary>
	public GameObject	BattleSettingMenuPrefabs;
	public GameObject	RaidBattleMatchingMenuPrefab;
	public GameObject	FriendsMenuPrefab;
	public GameObject	TroopMenuPrefab;
	public GameObject	EquipmentMenuPrefab;

	/// <summary>
	/// Spacing between grid cards. x is multiplied by the column and y by the row. Only the
	/// magnitude of y is used for the scroll length, so y may be negative.
	/// </summary>
	public Vector3		CardInterval;

	/// <summary>
	/// Root of the current card grid. It is rebuilt by SpawnCards on every tab, sort or return from
	/// a sub-menu, and destroyed by DestroyCardGroup and DestroyAllMenuObjects.
	/// </summary>
	private GameObject	CardGroup;
	/// <summary>
	/// Battle the party is edited for. Its BattleId selects which stored party row is read and
	/// written, and it decides between raid matching and single play.
	/// </summary>
	private GameInfo.GameId EntryGameId;
	private bool		SortCardAsAscendant;

	/// <summary>
	/// Only SELECT_MY_CHARACTER leads to any action in OnCharacterButton; the other two cases do
	/// nothing.
	/// </summary>
	private CHARACTER_SELECTION_MODE CharacterSelectionMode = 
		CHARACTER_SELECTION_MODE.SELECT_MY_CHARACTER;

	/// <summary>
	/// Cards per grid row; it also sets the row count (see SpawnCardsByCharacterData).
	/// </summary>
	public int			MaxHorizontalCards = 6;
	/// <summary>
	/// Editable copy of the party. Each element holds a character id, or 0 for an empty slot. Add
	/// fills the first 0 slot, and Remove resets a slot back to 0.
	/// </summary>
	private UInt64[] 	LocalBattleInCharacters = new UInt64[ 3 ] ;  // 初期値が0ならセレクト
	/// <summary>
	/// Slot position, from 0 to 2, of the leader among the three party slots. It stays -1 until
	/// BackupBattleInCharacters loads the stored value.
	/// </summary>
	private int			LocalLeaderIndex = -1;

	/// <summary>
	/// Tab last passed to SetFocusTab; OnBackwardRefreshMenu respawns the grid for this tab.
	/// </summary>
	private string			CurrentTabName = string.Empty ;

	/// <summary>
	/// When set, the opponent strip shows this user's party instead of stage monsters.
	/// </summary>
	private UserData		OtherUserData = null;

	private TouchScroller	TouchScrollerComponent = null ;

	private CinemaDialog			TutorialDialog = null ;


	/// <summary>
	/// Order matters here: the party must be loaded from user data before SetFocusTab builds the
	/// cards, so the cards' switched states and the slot strip reflect the stored selection.
	/// </summary>
	public override void Start()
	{
		base.Start();

		GameInfo.RefreshLocalUserDataOnEnter();

		// スクローラーコンポーネント
		TouchScrollerComponent = GetComponent<TouchScroller>();
		// Presses on scrolled cards arrive through OnTouchScrollerButton rather than through
		// CheckUiInput's GuiManager call.
		TouchScrollerComponent.SetTouchScrollerButtonDelegate( OnTouchScrollerButton );

		// スクローラーの有効化
		GuiRegionManager.ActiveRegion( TouchScrollerComponent.PanelRegion, true );

		SpawnSubMenuTopBar();

		BackupBattleInCharacters();
		SetFocusTab( "all" );

		// Reads OtherUserData and EntryGameId, so both must be set before this point.
		SpawnOppCharacterIcons();
		RefreshCreatureIcon();

		RefreshBattleInCharactersUi();
	}


	/// <summary>
	/// Re-sorts all renderers every frame after other updates, so spawned icons and cards draw in
	/// the right order.
	/// </summary>
	void LateUpdate()
	{
		LevelManager.SortAllRenderers();
	}

	void Update()
	{
		CheckUiInput();
	}
	

	/// <summary>
	/// Polls the scroller first and then the "MenuButton" GUI group, which routes clicks to
	/// OnButton. It returns true when the GUI group handled input.
	/// </summary>
	private bool CheckUiInput()
	{
		// スクローラーコンポーネントをチェックする
		if( TouchScrollerComponent != null )
		{
			TouchScrollerComponent.CheckUiInput();
		}

		if ( GuiManager.CheckGuiInput ("MenuButton", OnButton) == true) return true;

		return false;
	}
	
	/// <summary>
	/// Acts on release only; presses that are still held are ignored.
	/// </summary>
	public void OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
	{
		if ( !buttonDown ) OnButtonUp ( guiButton ) ;
	}

	/// <summary>
	/// Dispatches on the button's ButtonId. Ids it doesn't know, such as the shared top bar
	/// buttons, fall through to MainMenuBase.
	/// </summary>
	public void OnButtonUp(GuiButton button)
	{
		switch( button.ButtonId )
		{
		case "CharacterButton":
			OnCharacterButton( button );
			break;

		case "SelectedCharacterButton":
			OnSelectedCharacterButton( button );
			break;

		case "StartButton":
			OnStartButton(button );
			break;

		case "TabButton":
			OnTabButton(button);
			break;

		case "LeaderButton":
			OnLeaderButton(button);
			break;

		case "FriendsMenuButton":
			OnFriendsMenuButton(button);
			break;

		case "TroopMenuButton":
			OnTroopMenuButton(button);
			break;

		case "CreatureButton":
			OnCreatureButton();
			break;

		case "SortingButton":
			OnSortingButton();
			break;
			
		default:
			base.OnButtonUp( button );
			break;
		}
	}

	/// <summary>
	/// Card grid clicks; only the my-character mode has a handler.
	/// </summary>
	private void OnCharacterButton( GuiButton button )
	{
		switch( CharacterSelectionMode )
		{
		case CHARACTER_SELECTION_MODE.SELECT_MY_CHARACTER:
			OnClickMyCharacter(button);
			break;

		case CHARACTER_SELECTION_MODE.SELECT_FRIEND_CHARACTER:
			break;

		case CHARACTER_SELECTION_MODE.SELECT_LEADER_CHARACTER:
			break;
		}
	}
	
	/// <summary>
	/// Click on a slot in the strip removes that character from the party. Empty slots carry id "0"
	/// (set in RefreshBattleInSelectedCharactersUi), and a failed parse also leaves 0, so those
	/// clicks do nothing.
	/// </summary>
	private void OnSelectedCharacterButton( GuiButton button )
	{
		UInt64 characterId = 0;
		UInt64.TryParse( button.UserExtendId, out characterId);
		if( characterId == 0 )
		{
			return;
		}

		RemoveLocalBattleInCharacter( characterId );
		RefreshBattleInCharactersUi();
	}

	private void OnTabButton(GuiButton button)
	{
		SetFocusTab( button.name );
	}
	
	/// <summary>
	/// Saves party changes first, before any checks. A not-enough-ticket or
	/// not-enough-equipment-slot dialog, if one is spawned, stops the start, and its buttons only
	/// close it (see OnDialogButton).
	/// </summary>
	private void OnStartButton( GuiButton button )
	{
		SendChangedBattleCharacters ();

		MessageDialog magiStoneMessageDialog = BattleStarter.SpawnNotEnoughTicketDialog( EntryGameId, OnDialogButton, gameObject );
		if ( magiStoneMessageDialog != null ) return;

		MessageDialog slotMessageDialog = BattleStarter.SpawnNotEnoughEquipmentSlotDialog( OnDialogButton, gameObject );
		if ( slotMessageDialog != null ) return;

		//レイド戦
		if ( EntryGameId.BattleId == "raid_battle" )  {
			// Raid battles go through the matching menu; SpawnRaidBattleMatchingMenu calls
			// SendChangedBattleCharacters again before switching menus.
			SpawnRaidBattleMatchingMenu ();
		}
		else {
			// Every other battle id clears the full loading scene and loads single-play scenes for
			// EntryGameId directly.
			GlobalLoadingScene.ClearFullLoadingScene ();
			BattleStarter.LoadScenesForSinglePlay(EntryGameId, false, string.Empty, false);
			
		}
	}

	/// <summary>
	/// Toggles one card. A selected character is removed and the card is unswitched. Otherwise it
	/// is added, but when all three slots are full Add returns false and the card stays unswitched.
	/// The strip and Start button are redrawn in both cases.
	/// </summary>
	private void OnClickMyCharacter(GuiButton button)
	{
		UInt64 characterId = 0;
		if( ! UInt64.TryParse(button.UserExtendId, out characterId))
		{
			return;
		}

		if( IsLocalBattleInCharacter( characterId ) )
		{
			RemoveLocalBattleInCharacter( characterId );
			button.SetSwitchedState( false );
		}
		else
		{
			if( AddLocalBattleInCharacter( characterId ) )
			{
				button.SetSwitchedState( true );
			}
		}

		RefreshBattleInCharactersUi();
	}

	/// <summary>
	/// Linear scan of the three slots; an id of 0 matches any empty slot.
	/// </summary>
	public bool IsLocalBattleInCharacter( UInt64 characterId )
	{
		for( int i=0; i<LocalBattleInCharacters.Length; i++ )
		{
			if( LocalBattleInCharacters[i] == characterId )
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Clears only the first slot holding the id and leaves the others in place, so a removed
	/// middle slot leaves a gap. Example: {A,B,C} minus B gives {A,0,C}, and the next Add fills
	/// slot 1.
	/// </summary>
	public bool RemoveLocalBattleInCharacter( UInt64 characterId )
	{
		for( int i=0; i<LocalBattleInCharacters.Length; i++ )
		{
			if( LocalBattleInCharacters[i] == characterId )
			{
				LocalBattleInCharacters[i] = 0;
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Rejects duplicates, then puts the id into the first empty slot. It returns false when the id
	/// is already present or no slot is 0.
	/// </summary>
	public bool AddLocalBattleInCharacter( UInt64 characterId )
	{
		if( IsLocalBattleInCharacter( characterId ) )
		{
			return false;
		}

		for( int i=0; i<LocalBattleInCharacters.Length; i++ )
		{
			if( LocalBattleInCharacters[i] == 0 )
			{
				LocalBattleInCharacters[i] = characterId;
				return true;
			}
		}
		return false;
	}



	
	/// <summary>
	/// Returns one entry per slot, always three, in slot order. An empty slot, or an id missing
	/// from the user's character list, becomes null, because List.Find returns null for a reference
	/// type when nothing matches.
	/// </summary>
	public List<DbCharacterInfo> FindLocalBattleInCharacters()
	{
		UserData userData = GameInfo.GetMyUserData();
		List< DbCharacterInfo > ret = new List<DbCharacterInfo>();

		for( int i=0; i<LocalBattleInCharacters.Length; i++ )
		{
			UInt64 battleCharacterId = LocalBattleInCharacters[i];

			ret.Add( 
			        userData.DbCharacterInfoList.DbCharacterInfos.Find( x => x.character_id == battleCharacterId ) );
		}
		
		return ret;
	}

	// 出撃可否
	private	void RefreshBattleInCharactersUi()
	{
		//プレイ可能フラグ
		bool TRUELimit = true ;

		// Redraws the card switched states and the slot strip. The Start button is enabled only
		// when none of the three slots is 0.
		RefreshBattleInCardCharactersUi();
		RefreshBattleInSelectedCharactersUi();

		// Start中央
		GuiButtonSetter.SetButtonEnable( this.transform , "RightButton/StartButton" , IsFullSetBattleInCharacters() == TRUELimit );
	}

	// カードに出撃フラグ反映
	private void RefreshBattleInCardCharactersUi()
	{
		// Syncs every card's switched state with the party by reading the character id stored on
		// its CharacterButton. The walk returns at the first card that has no such button or whose
		// id does not parse to a non-zero value.
		if( CardGroup == null )
		{
			return;
		}
		
		Transform cardPivotTransform = CardGroup.transform.Find( "CardPivot" );
		if( cardPivotTransform == null )
		{
			return ;
		}
		
		foreach( Transform battleCard in cardPivotTransform )
		{
			Transform characterObjTransform = battleCard.Find( "CharacterButton" );
			if( characterObjTransform == null )
			{
				return ;
			}
			
			GuiButton characterButton = characterObjTransform.gameObject.GetComponent<GuiButton>();
			
			UInt64 characterId = 0 ;
			UInt64.TryParse( characterButton.UserExtendId, out characterId);
			if( characterId == 0 )
			{
				return ;
			}
			
			bool isIn = IsLocalBattleInCharacter( characterId );
			characterButton.SetSwitchedState( isIn );
		}
	}

	//リーダー・アバターウィンドウ
	private	void RefreshBattleInSelectedCharactersUi()
	{
		// First clears every slot in the strip by removing its icon and setting its button id to
		// "0". Then it fills slots in order from FindLocalBattleInCharacters. Null entries hide
		// the star and level, and the leader icon shows only at LocalLeaderIndex.
		List< DbCharacterInfo > selectedCharacters = FindLocalBattleInCharacters();  // characterdata 

		int leaderIndex = LocalLeaderIndex;
		int firstObjectType = TransformUtil.GetChildCount( this.transform , "VsInfo/UserCharacters" ); // CharacterXの数
		
		for( int li=0; li<firstObjectType; li++ )
		{
			// Clearing before refilling is needed because spawned head icons would otherwise pile
			// up under the same slot across refreshes.
			TransformUtil.DetachAndDestroyGameObject( this.transform , "VsInfo/UserCharacters/Character" + li + "/CharacterIconSlot/CharacterIcon");
			GuiButtonSetter.SetButtonUserExtendedId( this.transform , "VsInfo/UserCharacters/Character" + li , "0" );
		}

		for( int objectId=0; objectId<firstObjectType && objectId < selectedCharacters.Count; objectId++ )
		{
			if( selectedCharacters[objectId] != null )
			{
				GameObject characterIconObj = GuiCharacterSpawner.SpawnCharacterHeadIcon ( selectedCharacters[objectId].CharacterInfoName , selectedCharacters[objectId].star_level ) ;
				
				characterIconObj.name = "CharacterIcon";
				
				GameObject characterIconSlotObj = TransformUtil.GetTransform (this.transform , "VsInfo/UserCharacters/Character" + objectId + "/CharacterIconSlot").gameObject;
				LocalTransformData.AttachKeepingLocal (characterIconObj.transform, characterIconSlotObj.transform );
				LayerUtil.SetDescendantSortingLayer ( characterIconObj.transform, SortingLayerDefines.GuiSprite);

				GuiButtonSetter.SetButtonUserExtendedId( this.transform , "VsInfo/UserCharacters/Character" + objectId , selectedCharacters[objectId].character_id.ToString() );
				
				// レベル表示有効化
				GameObjectActiveSetter.SetActive( this.transform , "VsInfo/UserCharacters/Character" + objectId + "/Star" , true );

				TextMeshSetter.SetText( this.transform , "VsInfo/UserCharacters/Character" + objectId + "/Star/NumberText", "" + selectedCharacters[objectId].star_level ) ;
				
				GameObjectActiveSetter.SetActive( this.transform ,
				                         "VsInfo/UserCharacters/Character" + objectId + "/Level/LevelText",
				                         true
				);

				TextMeshSetter.SetText( this.transform , "VsInfo/UserCharacters/Character" + objectId + "/Level/LevelText", "Lv " + selectedCharacters[objectId].char_level.ToString() ) ;

			}
			else
			{
				// レベル表示無効化
				GameObjectActiveSetter.SetActive( this.transform , "VsInfo/UserCharacters/Character" + objectId + "/Star" , false );

				GameObjectActiveSetter.SetActive( this.transform ,"VsInfo/UserCharacters/Character" + objectId + "/Level/LevelText", false );
			}
			
			GameObjectActiveSetter.SetActive( transform, "VsInfo/UserCharacters/Character" + objectId + "/LeaderIcon", (leaderIndex == objectId) );
		}
	}

	/// <summary>
	/// Sets the switched state of a direct or path child button, and does nothing when either the
	/// child or its GuiButton is missing.
	/// </summary>
	private void SetSwitchButton( string buttonId, bool switched )
	{
		Transform switchTransform = transform.Find( buttonId );
		if( switchTransform == null )
		{
			return ;
		}
		
		GuiButton switchButton = switchTransform.gameObject.GetComponent<GuiButton>();
		if( switchButton == null )
		{
			return ;
		}
		
		switchButton.SetSwitchedState( switched );
	}
	
	/// <summary>
	/// Disables the scroller's input region and destroys the card grid before the base class tears
	/// down its own objects.
	/// </summary>
	protected override void DestroyAllMenuObjects()
	{
		if( TouchScrollerComponent != null )
		{
			GuiRegionManager.ActiveRegion( TouchScrollerComponent.PanelRegion, false );
		}

		// カードグループ
		if ( CardGroup != null )
		{
			GameObject.Destroy( CardGroup );
			CardGroup = null;
		}

		base.DestroyAllMenuObjects();
	}
	
	/// <summary>
	/// When the menu is hidden, the card grid and the scroll region are handed to the base backup
	/// helpers first, so they are treated like the other menu objects.
	/// </summary>
	public override void SetActiveMenu(bool activeMenu)
	{
		if( ! activeMenu )
		{
			BackupActiveObject( CardGroup );
			BackupRegion( "BattleSettingScrollButton" );
		}

		base.SetActiveMenu( activeMenu );
	}
	
	/// <summary>
	/// Forwards only releases from scrolled cards into the normal OnButton dispatch.
	/// </summary>
	private void OnTouchScrollerButton(TouchScroller touchScroller, GuiButton button, bool buttonDown, object paramObject)
	{
		if( buttonDown )
		{
			return;
		}

		OnButton( button, buttonDown, paramObject );
	}
	
	private void DestroyCardGroup()
	{
		if ( CardGroup != null ) 
		{
			GameObject.Destroy( CardGroup );
			CardGroup = null;
		}
	}
	
	/// <summary>
	/// tabName is the tab button's object name, such as "all" or a class type name. It switches
	/// that tab on, rebuilds the grid with the current sort order, and records the name only after
	/// the rebuild.
	/// </summary>
	private void SetFocusTab( string tabName )
	{
		GuiButtonSetter.SetSwitchedStateOneChildren( transform , "TabButtons/" + tabName, true );

		SpawnCards( tabName, SortCardAsAscendant );
		RefreshBattleInCharactersUi();

		CurrentTabName = tabName;
	}
	
	/// <summary>
	/// The old grid is always destroyed first, so at most one CardGroup exists.
	/// </summary>
	private void SpawnCards( string classType, bool ascendant )
	{
		DestroyCardGroup();

		UserData userData = GameInfo.GetMyUserData();
		List< DbCharacterInfo > characterDataList = userData.DbCharacterInfoList.DbCharacterInfos;

		// The "all" tab shows every character except those whose default role is creature.
		if( classType == "all" )
		{
			// ドラゴンを排除
			List< DbCharacterInfo > sortedList = characterDataList.FindAll( x => x.PrefabCharacterInfo.DefaultRoleType != ROLE_TYPE.ROLE_CREATURE );

			
			DbObjectSortingUtil.SortCharacters( sortedList, ascendant );
			SpawnCardsByCharacterData( sortedList );
		}
		else
		{
			// Any other tab keeps characters whose class type name equals the tab name exactly; an
			// unmatched name gives an empty grid.
			List< DbCharacterInfo > sortedList = characterDataList.FindAll( x => x.PrefabCharacterInfo.ClassType.ToString() == classType );
			
			DbObjectSortingUtil.SortCharacters( sortedList, ascendant );
			SpawnCardsByCharacterData( sortedList );

		}
	}

	/// <summary>
	/// The new CardGroup is spawned and registered with the scroller even when the list is null or
	/// empty, so an empty tab shows an empty grid. The scroll length is only updated when cards are
	/// laid out.
	/// </summary>
	private void SpawnCardsByCharacterData( List<DbCharacterInfo> characterDataList )
	{
		CardGroup = SpawnPrefab ( "CardGroupPrefab", "CardGroup" ) ;

		// スクローラーコンポーネントにリニューアル後のカードグループを登録する => 生ボタンは登録しない
		if( TouchScrollerComponent != null )
		{
			TouchScrollerComponent.SetScrollingTouchButton( CardGroup );
		}

		GameInfo gameInfo = GameInfo.GetGameInfo();
		if ( gameInfo == null) return;
		
		if( characterDataList == null )
		{
			return;
		}
		if( characterDataList.Count <= 0 )
		{
			return;
		}

		// Rows are the ceiling of count over the row width. Example: 13 cards at 6 per row gives
		// (13-1)/6+1 = 3 rows, the last holding one card. The scroll length then becomes 3 times
		// the magnitude of CardInterval.y.
		int hSize = MaxHorizontalCards;
		int vSize = (characterDataList.Count - 1) / MaxHorizontalCards + 1;
		
		Transform cardPivot = CardGroup.transform.Find ("CardPivot");

		int cardIndex = 0;

		for ( int vi = 0 ; vi < vSize ; vi ++ )   // vIndex
		{
			for ( int hi = 0 ; hi < hSize ; hi ++ )  // hIndex
			{
				if ( characterDataList.Count <= cardIndex ) break;

				DbCharacterInfo characterData = characterDataList[ cardIndex ];
				if ( characterData == null )
				{
					CDebug.Log( "error: empty data" );
					continue;
				}


				cardIndex ++ ;

				// hi and vi become the card's column and row, which set its local position inside
				// CardPivot.
				GameObject battleCard = SpawnCard ( characterData, hi, vi, cardPivot );

				// Stores the character id on the card's button; clicks and refreshes read it back.
				SetCharacterIdToBattleCard ( battleCard , characterData ) ;
			}
		}

		//カードグループの拡大処理

		if ( TouchScrollerComponent != null ) TouchScrollerComponent.SetScrollingSize( Mathf.Abs(vSize * CardInterval.y) );
	}

	/// <summary>
	/// Builds one card. It returns null when there is no character factory or the card has no
	/// CardIconPosition child, and the caller then skips setting the id. The local position is set
	/// before attaching, and AttachKeepingLocal keeps it under the pivot.
	/// </summary>
	private GameObject SpawnCard( DbCharacterInfo characterData, int x, int y
	                              , Transform parentTransform )
	{
		CharacterFactory factory = CharacterFactory.GetFactory();
		if( factory == null )
		{
			return null;
		}
		
		GameObject ret = SpawnPrefab( "BattleCardPrefab", "BattleCard" );

		ret.transform.localPosition = new Vector3( x * CardInterval.x, y * CardInterval.y, 0f );
		LocalTransformData.AttachKeepingLocal( ret.transform, parentTransform );
		
		Transform cardIconPosition = ret.transform.Find("CardIconPosition") ;
		if( cardIconPosition == null )
		{
			return null;
		}
		
		GameObject characterIconObj = GuiCharacterSpawner.SpawnCharacterBodyIcon( characterData.CharacterInfoName, characterData.star_level );
		if( characterIconObj != null )
		{
			LocalTransformData.AttachKeepingLocal (characterIconObj.transform, cardIconPosition);
		}

		// スター表示
		GameObjectActiveSetter.SetActiveOneChildren( ret.transform, "Stars/Star" + characterData.star_level , true );

		//表示を修正
		string displayLvText = "Lv " + characterData.char_level.ToString () + "/" + StateCalculator.GetMaxCharacterLevel(characterData.star_level).ToString ();
		// Shows the current level and the cap for the star level, for example "Lv 30/40" when
		// char_level is 30 and GetMaxCharacterLevel gives 40 for that star level.
		TextMeshSetter.SetText( ret.transform, "CharacterLevelText/NumberText", displayLvText );

		// 強化状態
		int maxLevel = 0;
		// Looks at part_levels 0 and 1, tracking the highest level and how many are at or above
		// the star level's reinforcement cap. Both at cap shows the Max label; otherwise it shows
		// "+" and the highest part level. Example: cap 5 with parts 5 and 3 counts 1, so the card
		// shows "+5".
		int reinforcementNum = 0 ;
		int maxReinforcementLevel = Rules.GetRules().characters_reinforcements.GetMaxReinforcementLevel( characterData.star_level ) ;
		for ( int charaPartId = 0 ; charaPartId < 2 ; charaPartId ++ )
		{
			maxLevel = Mathf.Max( maxLevel, characterData.part_levels[charaPartId] );
			if ( maxReinforcementLevel <= characterData.part_levels [ charaPartId ] ) { reinforcementNum ++ ; } 
		}
		if ( 2 <= reinforcementNum ) 
		{
			GameObjectActiveSetter.SetActive( ret.transform, "CharacterUpgradeText", false );
			GameObjectActiveSetter.SetActive( ret.transform, "CharacterMaxText", true );
		}
		else
		{
			GameObjectActiveSetter.SetActive( ret.transform, "CharacterUpgradeText", true );
			GameObjectActiveSetter.SetActive( ret.transform, "CharacterMaxText", false );
			
			string upgradeLevel = "+" + maxLevel.ToString();
			TextMeshSetter.SetText( ret.transform, "CharacterUpgradeText/NumberText", upgradeLevel );
		}


		// アバター表示
		UserData userData = GameInfo.GetMyUserData();
		// Marks the card whose id equals the user's representative character id.
		if( characterData.character_id == userData.DbUserInfo.user_character_id )
		{
			GameObjectActiveSetter.SetActive( ret.transform, "RepresentativeCharacter", true );
		}
		else
		{
			GameObjectActiveSetter.SetActive( ret.transform, "RepresentativeCharacter", false );
		}

		// クラスアイコン
		GameObjectActiveSetter.SetActiveOneChildren( ret.transform, "ClassIcons/" + characterData.PrefabCharacterInfo.ClassType.ToString() , true );

		// 武器アイコン
		DbWeapon weapon = userData.DbWeaponList.FindWeapon( characterData.weapon_id );
		// A weapon icon is added only when the weapon id is found in the user's weapon list and an
		// icon could be spawned.
		if( weapon != null )
		{
			GameObject equipmentIcon = EquipmentMenu.SpawnItemIcon( weapon.GetItemNameId(), "SmallBoxIcon" );
			if( equipmentIcon != null )
			{
				LocalTransformData.AttachKeepingLocal( equipmentIcon.transform, TransformUtil.GetTransform( ret.transform, "Weapon/WeaponIconSlot" ) );
				LayerUtil.SetDescendantSortingLayer ( equipmentIcon.transform, SortingLayerDefines.Gui);
			}
		}
		
		// ソケットスキル
		if( characterData.SocketSkillTreeName != string.Empty )
		{
			// An empty SocketSkillTreeName means no socket skill, and no icon is added.
			GameObject skillIcon = SkillMenu.SpawnSkillTreeIcon( characterData.SocketSkillTreeName );
			if( skillIcon != null )
			{
				LocalTransformData.AttachKeepingLocal( skillIcon.transform, TransformUtil.GetTransform( ret.transform, "SocketSkill/SkillIconSlot" ) );
				LayerUtil.SetDescendantSortingLayer ( skillIcon.transform, SortingLayerDefines.Gui);
			}
		}
		
		return ret;
	}
	
	/// <summary>
	/// The id is written as decimal text into the button's UserExtendId, the field parsed by
	/// OnClickMyCharacter and RefreshBattleInCardCharactersUi.
	/// </summary>
	private void SetCharacterIdToBattleCard( GameObject battleCard, DbCharacterInfo characterData )
	{
		if( battleCard == null )
		{
			return ;
		}

		GameInfo gameInfo = GameInfo.GetGameInfo ();
		
		Transform characterObjTransform = battleCard.transform.Find( "CharacterButton" );
		
		if( characterObjTransform != null )
		{
			GuiButton characterButton = characterObjTransform.gameObject.GetComponent<GuiButton>();
			characterButton.UserExtendId = characterData.character_id.ToString();
		
		}
	}

	/// <summary>
	/// Also forwards the battle id to SetTicketBattleId.
	/// </summary>
	public void SetEntryGameId( GameInfo.GameId gameId )
	{
		EntryGameId = gameId;

		SetTicketBattleId( gameId.BattleId );
	}

	/// <summary>
	/// Position-by-position comparison of character ids. Two nulls at the same position count as
	/// equal, while a null against a character, or a difference in length, counts as a difference.
	/// </summary>
	private bool isEqualBattleCharacters( List< DbCharacterInfo > a, List< DbCharacterInfo > b )
	{
		if( a.Count != b.Count )
		{
			return false;
		}

		for( int i=0; i<a.Count; i++ )
		{
			if( a[i] == null &&
			   b[i] == null )
			{
				continue;
			}
			if( a[i] == null ||
			   b[i] == null )
			{
				return false;
			}
			if( a[i].character_id != b[i].character_id )
			{
				return false;
			}


		}

		return true;
	}

	/// <summary>
	/// Exits without sending when offline, when any slot is empty, when the list isn't three long,
	/// or when both the leader and the ordered ids equal the stored party.
	/// </summary>
	public void SendChangedBattleCharacters()
	{
		if( ! GameInfo.IsLogIn() )
		{
			return;
		}
		
		if( ! IsFullSetBattleInCharacters() )
		{
			return;
		}
		
		List< JSONObject > httpData = new List<JSONObject>() ;
		GameInfo gameInfo = GameInfo.GetGameInfo();
		
		UserData userData = GameInfo.GetMyUserData();
		List< DbCharacterInfo > userBattleCharacters = userData.FindBattleInCharacters( EntryGameId.BattleId );
		List< DbCharacterInfo > localBattleInCharacters = FindLocalBattleInCharacters ();
		
		int userLeaderIndex = userData.DbBattleCharacters.GetLeaderIndex (EntryGameId.BattleId);
		int localLeaderIndex = LocalLeaderIndex;
		
		if( localBattleInCharacters.Count != 3 )
		{
			return;
		}
		
		// 変更がないならば送信しない
		if( userLeaderIndex == localLeaderIndex &&
		   isEqualBattleCharacters( userBattleCharacters, localBattleInCharacters ) )
		{
			return;
		}
		
		// Builds character_ids with one key per slot, made from the battle id and the slot
		// position. Example: BattleId "raid_battle" gives keys "raid_battle0" to "raid_battle2". A
		// null slot aborts the send before anything is saved.
		JSONObject json = new JSONObject ();
		for (int ci=0; ci<3; ci++) {
			if (ci < localBattleInCharacters.Count && localBattleInCharacters [ci] != null) {
				json.AddField ((EntryGameId.BattleId + ci), localBattleInCharacters [ci].character_id);
			} else {
				return;
			}
		}
		

		//サーバー反映前にローカルに保存
		userData.DbBattleCharacters.SetLeaderIndex ( LocalLeaderIndex , EntryGameId.BattleId);
		// The local user data is updated before the request is sent, so screens reading it see the
		// new party even while the request is still pending.
		for( int ci=0; ci<3; ci++ )
		{
			userData.DbBattleCharacters.SetBattleInCharacterId(EntryGameId.BattleId , ci, LocalBattleInCharacters[ci]);
		}
		
		// HTTP
		JSONObject http = new JSONObject ();
		// Payload: the user id, the battle id, the per-slot ids, and the leader as a slot
		// position. The response is only logged by on_recv_battle_characters_set.
		http.AddField ("user_id", GameInfo.GetMyUserId ());
		http.AddField ("battle_id" , EntryGameId.BattleId);
		http.AddField ("character_ids", json);
		http.AddField ("leader", localLeaderIndex);
		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot(
			"/battle_characters/set"
			, http,
			new HttpPacketDelegate (on_recv_battle_characters_set)
			, null, null);
		
		// HTTPイベントダイアログ
		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog();
		httpEventDialog.AddPostingObject( httpPacket.gameObject );
	}
	
	// 出撃キャラの設定関係
	private void on_recv_battle_characters_set(HttpPacket httpPacket)
	{
		// Only logs the response text and applies nothing from it; the data was saved locally
		// before sending.
		CDebug.Log( httpPacket.Www.text );
	}
	
	/// <summary>
	/// Handles releases only. In the leader dialog, a slot button sets the leader and closes it,
	/// and Cancel closes it. Any other dialog, such as the ticket or slot warnings, closes on any
	/// button.
	/// </summary>
	private void OnDialogButton( DialogBase dialog, GuiButton guiButton, bool buttonDown )
	{
		if( buttonDown )
		{
			return;
		}

		if( dialog.DialogId == "Dialog_SelectLeader" )
		{
			if( guiButton.ButtonId == "CharacterSlotButton" )
			{
				GuiButtonSetter.SetSwitchedStateOneChildren( guiButton.transform , true );
				OnCharacterSlotButton( guiButton );
				RefreshBattleInCharactersUi();

				dialog.CloseDilaog();
			}
			else if( guiButton.ButtonId == "CancelButton" )
			{
				dialog.CloseDilaog();
			}
		}
		else
		{
			dialog.CloseDilaog();
		}
	}
	
	/// <summary>
	/// The slot's UserExtendId holds its position (set in OnLeaderButton). A failed parse leaves 0,
	/// which makes slot 0 the leader.
	/// </summary>
	private void OnCharacterSlotButton( GuiButton button )
	{
		int userExtendId = 0;
		int.TryParse( button.UserExtendId, out userExtendId );

		LocalLeaderIndex = userExtendId;
	}

	/// <summary>
	/// Fills the leader dialog slots from the current party, the same way as the main strip. Each
	/// slot button gets its position as id, and the current leader's slot is switched on.
	/// </summary>
	private void OnLeaderButton( GuiButton button )
	{
		DialogBase dialog = SpawnDialogPrefab( "Dialog_SelectLeaderPrefab", "Dialog_SelectLeader" );
		if( dialog == null )
		{
			return;
		}

		List< DbCharacterInfo > selectedCharacters = FindLocalBattleInCharacters ();
		int leaderIndex = LocalLeaderIndex;
		
		int firstObjectType = TransformUtil.GetChildCount( dialog.transform, "UserCharacters");
		for( int objectId=0; objectId<firstObjectType && objectId < selectedCharacters.Count; objectId++ )
		{
			if( selectedCharacters[objectId] != null )
			{
				//098 キャラ画像適用

				GameObject characterIconObj = GuiCharacterSpawner.SpawnCharacterHeadIcon ( selectedCharacters[objectId].CharacterInfoName , selectedCharacters[objectId].star_level ) ;
				
				characterIconObj.name = "CharacterIcon";
				
				GameObject characterIconSlotObj = TransformUtil.GetTransform ( dialog.transform , "UserCharacters/Character" + objectId + "/CharacterIconSlot").gameObject;
				LocalTransformData.AttachKeepingLocal (characterIconObj.transform, characterIconSlotObj.transform );
				LayerUtil.SetDescendantSortingLayer ( characterIconObj.transform, SortingLayerDefines.DialogSprite);
				
				//★、Lvを表示
				GameObjectActiveSetter.SetActive ( dialog.transform, "UserCharacters/Character"+objectId+"/Star" , true ) ;
				
				TextMeshSetter.SetText ( dialog.transform , "UserCharacters/Character" + objectId + "/Star/NumberText" , "" + selectedCharacters[objectId].star_level ) ; 
				

				GameObjectActiveSetter.SetActive (dialog.transform,
				                         "UserCharacters/Character" + objectId + "/Level/LevelText",
				                         true
				);

				TextMeshSetter.SetText ( dialog.transform , "UserCharacters/Character" + objectId + "/Level/LevelText", "Lv " + selectedCharacters[objectId].char_level.ToString() ) ;
			}
			else
			{
				GameObjectActiveSetter.SetActive( dialog.transform , "UserCharacters/Character" + objectId + "/Star" , false ) ;

				GameObjectActiveSetter.SetActive (dialog.transform,
				                         "UserCharacters/Character" + objectId + "/Level/LevelText",
				                         false
				);
			}
			
			GuiButtonSetter.SetButtonUserExtendedId( dialog.transform, "UserCharacters/Character" + objectId, objectId.ToString() );
			GuiButtonSetter.SetSwitchedState( dialog.transform, "UserCharacters/Character" + objectId, (leaderIndex == objectId) );
		}
	}

	/// <summary>
	/// Flips ascending or descending order and rebuilds the grid for whichever tab button is
	/// switched on.
	/// </summary>
	private void OnSortingButton()
	{
		SortCardAsAscendant = ! SortCardAsAscendant;

		GuiButton switchedButton = GuiButtonSetter.FindSwitchedButton( this.transform, "TabButtons" );
		SetFocusTab( switchedButton.name );
	}

	/// <summary>
	/// Clones a named child of BattleSettingMenuPrefabs and renames the copy. It returns null when
	/// the container or the child is missing.
	/// </summary>
	private GameObject SpawnPrefab(string prefabName, string newName)
	{
		if( BattleSettingMenuPrefabs == null )
		{
			return null;
		}

		Transform prefabTransform = BattleSettingMenuPrefabs.transform.Find( prefabName );
		if( prefabTransform == null )
		{
			return null;
		}
		
		GameObject retObj = GameObject.Instantiate( prefabTransform.gameObject ) as GameObject;
		retObj.name = newName;
		return retObj;
	}
	
	/// <summary>
	/// Wires the dialog back to this menu so its button events reach OnDialogButton.
	/// </summary>
	private DialogBase SpawnDialogPrefab(string prefabName, string newName)
	{
		GameObject dialogObj = SpawnPrefab( prefabName, newName );

		DialogBase dialog = dialogObj.GetComponent<DialogBase>();
		dialog.SetCaller( gameObject );
		dialog.SetDialogButtonDelegate( OnDialogButton );

		return dialog;
	}

	/// <summary>
	/// True only when no slot holds 0; this gates both the Start button and sending.
	/// </summary>
	private bool IsFullSetBattleInCharacters()
	{
		for( int i=0; i<LocalBattleInCharacters.Length; i++ )
		{
			if( LocalBattleInCharacters[i] == 0 )
			{
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Copies the stored party row for EntryGameId's battle into the three local slots, and loads
	/// the stored leader.
	/// </summary>
	private void BackupBattleInCharacters()
	{
		UserData userData = GameInfo.GetMyUserData();
		int index = DbBattleCharacters.BattleIdToIndex( EntryGameId.BattleId  );
		for( int i=0; i<3; i++ )
		{
			LocalBattleInCharacters[i] = userData.DbBattleCharacters.battle_characters[ index , i ];
		}
		LocalLeaderIndex = userData.DbBattleCharacters.GetLeaderIndex( EntryGameId.BattleId  );
	}
	
	/// <summary>
	/// Collects every spawn, across all stage parts, whose StageIconIndex is not -1, meaning it is
	/// shown as a stage icon.
	/// </summary>
	private List<SpawnData> FindStageIconSpawnedDataList( StageData stageData, GAME_DIFFICULTY_TYPE difficulty) {
		List<SpawnData> spawnedList = new List<SpawnData>();
		int diff = (int)difficulty;
		foreach( StagePartData stagePart in stageData.StageParts )
		{
			foreach( SpawnData spawn in stagePart.SpawnedList )
			{
				if( spawn.StageIconIndex != -1 )
				{
					spawnedList.Add( spawn );
				}
			}
		}
		
		return spawnedList;
	}
	
	private void SpawnOppCharacterIcons()
	{
		// Fills as many opponent slots as the MonsterCharacters node has children, hiding the star
		// and level where there is nothing to show.
		int firstObjectType = TransformUtil.GetChildCount( this.transform , "VsInfo/MonsterCharacters");

		if ( OtherUserData == null )
		{
			// ステージアイコン
			StageData stageData = AttackOnLevels.FindStageData( EntryGameId );
			if( stageData == null )
			{
				return ;
			}
			List<SpawnData> spawnedStageIconList = FindStageIconSpawnedDataList( stageData, EntryGameId.Difficulty );

			// Orders the icons by StageIconIndex ascending, so index order decides which opponent
			// slot each monster takes.
			spawnedStageIconList.Sort( (x, y) => (x.StageIconIndex - y.StageIconIndex) );
			// SpawnLevels follow the chapter's level list; a missing difficulty falls back to the first entry.
			int difficulty = Mathf.Max(0, AttackOnLevels.FindChapterData(EntryGameId.BattleId, EntryGameId.ChapterId).ChapterLevels.FindIndex(x => x.Difficulty == EntryGameId.Difficulty));

			for( int objectId=0; objectId<firstObjectType; objectId++ )
			{
				bool isSpawned = false;
				if( objectId < spawnedStageIconList.Count )
				{
					if( spawnedStageIconList[objectId] != null )
					{
						isSpawned = true;
					}
				}

				if( isSpawned )
				{
					// A null icon skips the slot with continue, which leaves its star and level in
					// whatever state they already had.
					GameObject characterIconObj = GuiCharacterSpawner.SpawnCharacterHeadIcon ( spawnedStageIconList[objectId].CharacterName , spawnedStageIconList[objectId].GetStarLevel( difficulty ) );
					if ( characterIconObj == null ) continue ;
					
					characterIconObj.name = "CharacterIcon";
					
					GameObject characterIconSlotObj = TransformUtil.GetTransform (this.transform , "VsInfo/MonsterCharacters/Character" + objectId + "/CharacterIconSlot").gameObject;
					LocalTransformData.AttachKeepingLocal (characterIconObj.transform, characterIconSlotObj.transform );
					LayerUtil.SetDescendantSortingLayer ( characterIconObj.transform, SortingLayerDefines.GuiSprite);
					
					GameObjectActiveSetter.SetActive (this.transform , "VsInfo/MonsterCharacters/Character"+objectId+"/Star" , true ) ;
					
					TextMeshSetter.SetText ( this.transform , "VsInfo/MonsterCharacters/Character" + objectId + "/Star/NumberText" , "" + spawnedStageIconList[objectId].GetStarLevel( difficulty ) ) ;
					
					GameObjectActiveSetter.SetActive( this.transform , "VsInfo/MonsterCharacters/Character" + objectId + "/Level/LevelText",true );
					TextMeshSetter.SetText (this.transform , "VsInfo/MonsterCharacters/Character" + objectId + "/Level/LevelText", "Lv " + spawnedStageIconList[objectId].GetCharacterLevel( difficulty ) ) ;
				}
				else
				{
					GameObjectActiveSetter.SetActive (this.transform , "VsInfo/MonsterCharacters/Character"+objectId +"/Star", false ) ;

					GameObjectActiveSetter.SetActive( this.transform , "VsInfo/MonsterCharacters/Character" + objectId + "/Level/LevelText",false);
				}
			}
		}
		else
		{
			//enemy	
			List< DbCharacterInfo > selectedCharacters = OtherUserData.FindBattleInCharacters( EntryGameId.BattleId );
			// In the user-versus-user case the opponent's leader icon is shown, which the stage
			// branch never does.
			int leaderIndex = OtherUserData.DbBattleCharacters.GetLeaderIndex( EntryGameId.BattleId );
			for( int objectId=0; objectId<firstObjectType; objectId++ )
			{
				bool isSpawned = false;
				if( objectId < selectedCharacters.Count )
				{
					if( selectedCharacters[objectId] != null )
					{
						isSpawned = true;
					}
				}
				
				if( isSpawned )
				{
					GameObject characterIconObj = GuiCharacterSpawner.SpawnCharacterHeadIcon ( selectedCharacters[objectId].CharacterInfoName , selectedCharacters[objectId].star_level ) ;
					
					characterIconObj.name = "CharacterIcon";
					
					GameObject characterIconSlotObj = TransformUtil.GetTransform (this.transform , "VsInfo/MonsterCharacters/Character" + objectId + "/CharacterIconSlot").gameObject;
					LocalTransformData.AttachKeepingLocal (characterIconObj.transform, characterIconSlotObj.transform );
					LayerUtil.SetDescendantSortingLayer ( characterIconObj.transform, SortingLayerDefines.GuiSprite);
					
					//★、Lvを表示
					GameObjectActiveSetter.SetActive ( this.transform , "VsInfo/MonsterCharacters/Character"+objectId+"/Star" , true ) ;
					
					TextMeshSetter.SetText ( this.transform , "VsInfo/MonsterCharacters/Character" + objectId + "/Star/NumberText" , "" + selectedCharacters[objectId].star_level ) ;

					GameObjectActiveSetter.SetActive( this.transform , "VsInfo/MonsterCharacters/Character" + objectId + "/Level/LevelText",true );
					TextMeshSetter.SetText ( this.transform , "VsInfo/MonsterCharacters/Character" + objectId + "/Level/LevelText", "Lv " + selectedCharacters[objectId].char_level.ToString() ) ;

					GameObjectActiveSetter.SetActive( this.transform , "VsInfo/MonsterCharacters/Character" + objectId + "/LeaderIcon", (leaderIndex == objectId) );
				}
				else
				{
					GameObjectActiveSetter.SetActive (this.transform , "VsInfo/MonsterCharacters/Character"+objectId +"/Star" ,false ) ;
					GameObjectActiveSetter.SetActive( this.transform , "VsInfo/MonsterCharacters/Character" + objectId + "/Level/LevelText" , false );
				}
			}

			// Troop Battle 出撃キャラの表示部分に VS表示。

			bool isActive = ( EntryGameId.BattleId == "troop_battle" );
			// The VS icon is shown only in this branch, and only for "troop_battle".
			GameObjectActiveSetter.SetActive( transform, "VsInfo/Icon_VS" , isActive == true );

		}
	}

	public void SetOtherUserData( UserData otherUserData )
	{
		OtherUserData = otherUserData;
	}
	
	/// <summary>
	/// Activates the one child under CreatureIcons named after the selected creature's prefab, and
	/// leaves the icons untouched when no creature is set for this battle.
	/// </summary>
	private void RefreshCreatureIcon()
	{
		UserData userData = GameInfo.GetMyUserData();

		DbCharacterInfo creature = userData.FindBattleInCreature( EntryGameId.BattleId );
		if( creature == null )
		{
			return ;
		}
		GameObjectActiveSetter.SetActiveOneChildren( transform, "RightButton/CreatureButton/CreatureIcons/" + creature.PrefabCharacterInfo.name, true );
	}

	private	void SpawnRaidBattleMatchingMenu ()
	{
		SendChangedBattleCharacters ();
		GoMainMenuBase ( RaidBattleMatchingMenuPrefab , "RaidBattleMatchingMenuPrefab" , null ) ;
	}

	private void OnFriendsMenuButton( GuiButton button )
	{
		GoMainMenuBase( FriendsMenuPrefab, "FriendsMenuPrefab", null );
	}

	private void OnTroopMenuButton( GuiButton button )
	{
		GoMainMenuBase( TroopMenuPrefab, "TroopMenuPrefab", null );
	}
	
	private void OnCreatureButton()
	{
		GoMainMenuBase( EquipmentMenuPrefab, "EquipmentMenuPrefab", null );
	}
	
	/// <summary>
	/// Passes state into the menu just spawned. Raid matching gets a duplicate of the game id,
	/// troop gets a copy of the three slot ids, and equipment is opened in creature selection for
	/// this battle.
	/// </summary>
	protected override void OnSpawnedGoingMenu( MainMenuBase mainMenuBase, string menuId, object paramObject )
	{
		switch( menuId )
		{
		case "RaidBattleMatchingMenuPrefab":
			RaidBattleMatchingMenu raidMenu = (RaidBattleMatchingMenu)mainMenuBase ;
			raidMenu.SetGameId( EntryGameId.Duplicate() ) ;
			break ;

		case "FriendsMenuPrefab":
			break;

		case "TroopMenuPrefab":
			{
				TroopMenu troopMenu = (TroopMenu)mainMenuBase;

				UserData userData = GameInfo.GetMyUserData();
				List< UInt64 > characterIdList = new List<UInt64>( LocalBattleInCharacters );
				troopMenu.SetDisplayUserData( userData, characterIdList );
			}
			break;

		case "EquipmentMenuPrefab":
			EquipmentMenu equipmentMenu = (EquipmentMenu)mainMenuBase;
			equipmentMenu.SetSelectingCreatureIsEnabled( true, EntryGameId.BattleId );
			break;

		}
	}
	
	/// <summary>
	/// Runs when returning from a sub-menu. It refreshes the wealth display and creature icon,
	/// rebuilds the grid for the same tab and sort order, and redraws the party UI.
	/// </summary>
	protected override void OnBackwardRefreshMenu()
	{
		RefreshCharacterWealthInfo();
		RefreshCreatureIcon();
		SpawnCards( CurrentTabName, SortCardAsAscendant );
		RefreshBattleInCharactersUi();
	}

	protected override void OnPreBackKey()
	{
		// Tears down any multiplayer game and clears the player manager before leaving, and still
		// saves any party change.
		MultiplayGame.DestoryMultiplayGame ();
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		playerManager.Clear();
		//サーバー通信で送っている
		SendChangedBattleCharacters();
	}
		
	public void SetTutorialDialog( CinemaDialog tutorialDialog )
	{
		TutorialDialog = tutorialDialog;
	}
}
