/*
 * Base behaviour for a stack of menus in which each menu may hold a back menu set through
 * SetBackMenu. Going forward hides the current menu with SetActiveMenu(false), along with any
 * regions and objects recorded by BackupRegion and BackupActiveObject, and spawns the next menu
 * with this one as its back menu. Going back waits for NetworkClearingWaiter on the root HTTP
 * packet, then either reactivates the back menu or instantiates MainMenuPrefab, and destroys this
 * menu and its top bar. Every forward and backward step is deferred through that wait, so the
 * current menu is swapped only after pending requests have been handled.
 */
using UnityEngine;
using System.Collections.Generic;

public class MainMenuBase : MonoBehaviour
{
	public string MenuTitle;

	public GameObject MainMenuPrefab;
	public GameObject SubMenuTopBarPrefab;
	public GameObject ShopMenuPrefab;
	/// <summary>
	/// When true, OnBackKey tears down the whole back-menu chain and spawns the main menu instead
	/// of returning one level.
	/// </summary>
	public bool BackToMainMenuDireclty;

	private SubMenuTopBar SubMenuTopBarComponent;
	/// <summary>
	/// The menu to reactivate when this one exits; when it is null, exiting instantiates
	/// MainMenuPrefab instead.
	/// </summary>
	private MainMenuBase BackMenuComponent;
	/// <summary>
	/// Set by OnBackKey and not reset here, so extra back presses during the network wait cannot
	/// start a second exit.
	/// </summary>
	protected bool IsExitingMenu;

	/// <summary>
	/// Looked up inside the spawned top bar; OnBackKey does nothing while this button is missing,
	/// hidden or not center-available.
	/// </summary>
	protected GuiButton BackArrowButton;

	/// <summary>
	/// Regions and objects that were active when recorded; SetActiveMenu toggles them together with
	/// this menu and forgets them after it is shown again.
	/// </summary>
	protected List<string> BackupRegions = new List<string>();
	protected List<GameObject> BackupActiveObjects = new List<GameObject>();

	/// <summary>
	/// Empty means GetTicketItemId falls back to the back menu's id, then to a default battle.
	/// </summary>
	protected string TicketBattleId = string.Empty;

	// Use this for initialization
	public virtual void Start ()
	{
		// OnCallByAppExiter handles the "SetTopGui" and "OnBackKey" messages for this menu.
		AppExiter.SetTopGui (gameObject);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Polled every frame, but each label is rewritten only when its text has changed.
		RefreshCharacterWealthInfo ();
	}

	/// <summary>
	/// Reactivates the back menu first, restoring its backed-up regions and objects, before this
	/// menu and its top bar are destroyed.
	/// </summary>
	protected virtual void OnExitAfterNetwrokClearing(HttpPacket httpPacket)
	{
		if(BackMenuComponent != null)
		{
			BackMenuComponent.SetActiveMenu(true);
			AppExiter.SetTopGui (BackMenuComponent.gameObject);
		}
		else
		{
			Instantiate (MainMenuPrefab);
		}
		
		DestroyAllMenuObjects ();
		Destroy (gameObject);
	}

	public void OnExitToMainMenuAfterNetwrokClearing(HttpPacket httpPacket)
	{
		OnExitToMainMenu (this);
	}

	/// <summary>
	/// Captures the prefab from the starting menu, then walks the back-menu chain and destroys each
	/// menu with its top bar. For example, with Shop whose back menu is Quest, whose back menu is
	/// null, it destroys Shop, then Quest, and then spawns the main menu once.
	/// </summary>
	static private void OnExitToMainMenu(MainMenuBase lastChildMenu)
	{
		MainMenuBase currentMainMenu = lastChildMenu;
		GameObject mainMenuPrefab = lastChildMenu.MainMenuPrefab;
		while (currentMainMenu)
		{
			// Fetched before destroying the current menu, so the chain can still be followed.
			MainMenuBase nextMainMenu = currentMainMenu.GetBackMenu();
			currentMainMenu.DestroyAllMenuObjects();
			Destroy(currentMainMenu.gameObject);
			currentMainMenu = nextMainMenu;
		}
		
		if(mainMenuPrefab != null)
		{
			Instantiate (mainMenuPrefab);
		}
	}

	public void ExitMainBaseMenu()
	{
		NetworkClearingWaiter.WaitNetworkClearing (HttpToGameServer.GetRootHttpPacket (), OnExitAfterNetwrokClearing);
	}

	public void ExitToMainMenu()
	{
		NetworkClearingWaiter.WaitNetworkClearing (HttpToGameServer.GetRootHttpPacket (), OnExitToMainMenuAfterNetwrokClearing);
	}
	
	/// <summary>
	/// Only four ids are handled and any other id is ignored.
	/// </summary>
	public void OnButtonUp(GuiButton button)
	{
		string buttonId = button.ButtonId;
		string[] split = buttonId.Split ('.');
		if (button.ButtonId == "BackArrowButton") 
		{
			OnBackKey();
		} 
		else if(button.ButtonId == "SwordShopButton")
		{
			GoShopMenu(Product.SHOP_CATEGORY.ITEM);
		}
		else if(button.ButtonId == "GoldShopButton")
		{
			GoShopMenu(Product.SHOP_CATEGORY.GOLD);
		}
		else if(button.ButtonId == "DiamondShopButton")
		{
			GoShopMenu(Product.SHOP_CATEGORY.DIAMOND);
		}
	}

	/// <summary>
	/// Subclasses override this to destroy more objects; the base version removes only the top bar
	/// and clears the reference.
	/// </summary>
	protected virtual void DestroyAllMenuObjects()
	{
		if(SubMenuTopBarComponent != null)
		{
			Destroy (SubMenuTopBarComponent.gameObject);
			SubMenuTopBarComponent = null;
		}
	}
	/// <summary>
	/// Example: with 5 meat tickets, 1200 gold and 30 diamonds the labels read "x5", "1200" and
	/// "x30", because only gold has no "x" prefix. A missing child or text object skips that label.
	/// </summary>
	public void RefreshCharacterWealthInfo()
	{
		UserData userData = GameInfo.GetMyUserData ();
		Transform thisTransform = transform;
		if(thisTransform == null)
		{
			return;
		}
		
		Transform swordTransform = thisTransform.Find("Sword");
		if(swordTransform != null)
		{
			Transform swordTextTransform = swordTransform.Find("SwordText");
			if(swordTextTransform != null)
			{
				GuiLetterText guiLetterText = swordTextTransform.gameObject.GetComponent<GuiLetterText>();
				int itemCount = userData.DbItemInfoList.GetItemCount("Item_Ticket_Meat");
				string swordText = "x" + itemCount;
				if(guiLetterText.CurrentText != swordText)
				{
					guiLetterText.SetText(swordText);
				}
			}
		}

		Transform goldTransform = thisTransform.Find("Gold");
		if(goldTransform != null)
		{
			Transform goldTextTransform = goldTransform.Find("GoldText");
			if(goldTextTransform != null)
			{
				GuiLetterText guiLetterText = goldTextTransform.gameObject.GetComponent<GuiLetterText>();
				int itemCount = userData.DbItemInfoList.GetItemCount("Item_Gold");
				string goldText = "" + itemCount;
				if(guiLetterText.CurrentText != goldText)
				{
					guiLetterText.SetText(goldText);
				}
			}
		}

		Transform diamondTransform = thisTransform.Find("Diamond");
		if(diamondTransform != null)
		{
			Transform diamondTextTransform = diamondTransform.Find("DiamondText");
			if(diamondTextTransform != null)
			{
				GuiLetterText guiLetterText = diamondTextTransform.gameObject.GetComponent<GuiLetterText>();
				int itemCount = userData.DbItemInfoList.GetItemCount("Item_Diamond");
				string diamondText = "x" + itemCount;
				if(guiLetterText.CurrentText != diamondText)
				{
					guiLetterText.SetText(diamondText);
				}
			}
		}
	}
	
	/// <summary>
	/// Must run before OnBackKey or the shop buttons can work, since both depend on the top bar or
	/// the back arrow that it sets up. The title is translated from MenuTitle.
	/// </summary>
	protected void SpawnSubMenuTopBar()
	{
		if (SubMenuTopBarPrefab != null)
		{
			GameObject SubMenuTopBarObject = Instantiate (SubMenuTopBarPrefab) as GameObject;
			if(SubMenuTopBarObject == null)
			{
				return;
			}
			
			if(SubMenuTopBarObject != null)
			{
				SubMenuTopBarComponent = SubMenuTopBarObject.GetComponent <SubMenuTopBar>();
				if(SubMenuTopBarComponent != null)
				{
					SubMenuTopBarComponent.SetMenuTitle(MultiLanguage.ToText(gameObject, MenuTitle));
					SubMenuTopBarComponent.SetTicketItemId(GetTicketItemId());
					SubMenuTopBarComponent.RefreshCharacterWealthInfo();

					BackArrowButton = TransformUtil.GetComponent <GuiButton>(SubMenuTopBarComponent.transform, "BackArrowButton");
				}
			}
		}
	}
	/// <summary>
	/// The category travels as the wait's parameter object and is read back in OnSpawnedShopMenu.
	/// </summary>
	protected void GoShopMenu(Product.SHOP_CATEGORY shopCategory)
	{
		NetworkClearingWaiter.WaitNetworkClearing (HttpToGameServer.GetRootHttpPacket (), OnSpawnedShopMenu, shopCategory);
	}
	
	private void OnSpawnedShopMenu(HttpPacket httpPacket)
	{
		Product.SHOP_CATEGORY shopCategory = (Product.SHOP_CATEGORY)httpPacket.ParamObject;

		// Without a top bar or a shop prefab the request is silently dropped.
		if(SubMenuTopBarComponent != null && ShopMenuPrefab != null)
		{
			// Hides this menu before opening the shop with this menu as its owner.
			SetActiveMenu (false);
			MainMenu.GoShopDirect(ShopMenuPrefab, shopCategory, this);
		}
	}


	/// <summary>
	/// The backup lists are applied both when hiding and when showing, but they are cleared only
	/// after showing. A menu must therefore record its backups again before each hide.
	/// </summary>
	public virtual void SetActiveMenu(bool activeMenu)
	{
		gameObject.SetActive (activeMenu);
		if(SubMenuTopBarComponent != null)
		{
			SubMenuTopBarComponent.gameObject.SetActive (activeMenu);
		}

		foreach (string regionName in BackupRegions)
		{
			GuiRegionManager.ActiveRegion(regionName, activeMenu);
		}

		foreach (GameObject backupActiveObject in BackupActiveObjects)
		{
			GameObjectActiveSetter.SetActive(backupActiveObject, activeMenu);
		}

		if(activeMenu)
		{
			BackupRegions.Clear ();
			BackupActiveObjects.Clear();
			// Subclass hook that runs after each reactivation, for example when the user returns
			// from a child menu.
			OnBackwardRefreshMenu ();
		}

	}

	public void SetBackMenu(MainMenuBase backMenu)
	{
		BackMenuComponent = backMenu;
	}
	public MainMenuBase GetBackMenu()
	{
		return BackMenuComponent;
	}

	protected virtual void OnBackwardRefreshMenu()
	{

	}

	/// <summary>
	/// Records only regions that are active at call time, so showing the menu again does not switch
	/// on regions that were already off.
	/// </summary>
	protected void BackupRegion(string regionName)
	{
		GuiRegionManager regionManager = GuiRegionManager.GetGuiRegionManager();
		TouchRegion touchRegion = regionManager.FindTouchRegion (regionName);
		if(touchRegion.ActiveRegion)
		{
			BackupRegions.Add (regionName);
		}
	}
	/// <summary>
	/// Null or inactive objects are not recorded, for the same reason as the regions.
	/// </summary>
	protected void BackupActiveObject(GameObject backupActiveObject)
	{
		if(backupActiveObject == null)
		{
			return;
		}
		
		if(backupActiveObject.activeSelf == false)
		{
			return;
		}

		BackupActiveObjects.Add (backupActiveObject);
	}

	protected void SetTicketBattleId(string ticketBattleId)
	{
		TicketBattleId = ticketBattleId;
	}
	protected string GetTicketBattleId()
	{
		return TicketBattleId;
	}
	/// <summary>
	/// Resolution order is this menu's id, then the direct back menu's id, then "adventure_battle".
	/// For example, an empty own id with a back menu holding "x" looks up "x". An unknown battle
	/// gives an empty item id.
	/// </summary>
	private string GetTicketItemId()
	{
		string ticketBattleId = TicketBattleId;
		if (ticketBattleId == string.Empty)
		{
			MainMenuBase backMenu = GetBackMenu();
			if(backMenu != null)
			{
				ticketBattleId = backMenu.GetTicketBattleId();
			}
			
			if(ticketBattleId == string.Empty)
			{
				ticketBattleId = "adventure_battle";
			}
		}

		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData (ticketBattleId);
		if(battleData == null)
		{
			return string.Empty;
		}

		return battleData.EntryTicketItem;
	}

	/// <summary>
	/// Bundles the prefab, id and parameter into one ParamObject so they survive the
	/// network-clearing wait.
	/// </summary>
	private struct GoingMenuParams
	{
		public GameObject MenuPrefab;
		public string MenuId;
		public object ParamObject;
	}

	protected virtual void GoMainMenuBase(GameObject menuPrefab, string menuId, object paramObject)
	{
		if(menuPrefab == null)
		{
			return;
		}

		var goingMenuParams = new GoingMenuParams ();
		goingMenuParams.MenuPrefab = menuPrefab;
		goingMenuParams.MenuId = menuId;
		goingMenuParams.ParamObject = paramObject;

		NetworkClearingWaiter.WaitNetworkClearing (HttpToGameServer.GetRootHttpPacket (), SpawnGoingMenu, goingMenuParams);
	}
	
	protected virtual void SpawnGoingMenu(HttpPacket httpPacket)
	{
		var goingMenuParams = (GoingMenuParams)httpPacket.ParamObject;

		// The new menu gets this menu as its back menu. OnSpawnedGoingMenu then lets a subclass
		// configure it using menuId and paramObject.
		MainMenuBase inMainMenu = MainMenu.GoMainMenuBaseDirect(goingMenuParams.MenuPrefab, this);
		OnSpawnedGoingMenu(inMainMenu, goingMenuParams.MenuId, goingMenuParams.ParamObject);
	}

	protected virtual void OnSpawnedGoingMenu(MainMenuBase mainMenuBase, string menuId, object paramObject)
	{

	}

	/// <summary>
	/// All four checks must pass: the button exists, is active in the hierarchy, a GuiManager
	/// exists, and the button is center-available.
	/// </summary>
	private bool IsAvailableBackArrowButton()
	{
		if(BackArrowButton == null)
		{
			return false;
		}

		if(BackArrowButton.gameObject.activeInHierarchy == false)
		{
			return false;
		}
		
		GuiManager guiManager = GuiManager.GetGuiManager ();
		if(guiManager == null)
		{
			return false;
		}
		
		if(guiManager.IsCenterAvailableRegionButton(BackArrowButton) == false)
		{
			return false;
		}

		return true;
	}

	public void OnCallByAppExiter(string message)
	{
		if(message == "SetTopGui")
		{

		}
		else if(message == "OnBackKey")
		{
			OnBackKey();
		}
	}

	protected virtual void OnPreBackKey()
	{

	}

	/// <summary>
	/// The availability check runs before the guard. The flag is set before OnPreBackKey, so the
	/// hook and the exit run once per menu.
	/// </summary>
	public void OnBackKey()
	{
		if(IsAvailableBackArrowButton() == false)
		{
			return;
		}

		if (IsExitingMenu) 
		{
			return;
		}

		IsExitingMenu = true;

		OnPreBackKey ();

		if(BackToMainMenuDireclty)
		{
			ExitToMainMenu();
		}
		else
		{
			ExitMainBaseMenu();		
		}

	}
}
