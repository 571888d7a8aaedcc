/*
 * Runs a shop screen that lists the products of one category on fixed slots, shows details of the
 * focused product, and takes a purchase from a confirmation dialog to a game-server request or a
 * platform store. Start reloads product data and picks a default shop. SetFocusingShop then
 * rebuilds the buttons through SpawnShopProducts, which refreshes the equipment toggles and calls
 * SetAutoFocusProduct to fill the description panel. CurrentShopName and CurrentProductId are the
 * shared state behind these steps. A purchase runs from OnBuyButton through OnConfirmOkBuyProduct
 * to BuyProduct, and post_product_buy_result updates local user data and opens a result dialog.
 * Equipment toggles only change local data until OnPreBackKey sends the differences.
 */
using UnityEngine;
using System.Collections.Generic;



public class ShopMenu : MainMenuBase
{
	/// <summary>
	/// First dot-separated token of a tab button id; the second token is the shop to open, so
	/// "TabButton.Shop_GOLD" opens Shop_GOLD.
	/// </summary>
	const string TAB_BUTTON_PREFIX = "TabButton";

	/// <summary>
	/// Localizable purchase messages, each resolved with MultiLanguage.ToText; the fields named
	/// *Format are passed to string.Format with one argument, the product name.
	/// </summary>
	[System.Serializable]
	public class BuyTexts
	{
		public string ConfirmBuyProductTextFormat;

		/// <summary>
		/// Formatted with the product name, then joined by a newline to ConfirmOnMailText or
		/// ConfirmOnDirectText, depending on how the server delivered the product.
		/// </summary>
		public string BoughtProductTextFormat;

		public string ConfirmOnMailText;

		public string ConfirmOnDirectText;

		public string ReceivedItemsTextFormat;
	}
	public BuyTexts ProductBuyTexts = new BuyTexts();





	/// <summary>
	/// Runtime parent of every product button in the current shop, created with new GameObject and
	/// so not under this menu's transform. SpawnShopProducts destroys and recreates it. It stays
	/// null when nothing matched, and the focus and equipment methods then do nothing.
	/// </summary>
	GameObject ShopProductGroupObject = null;


	/// <summary>
	/// Container whose named children are cloned on demand: the dialogs by id, "ProductButton",
	/// "FakeProductButton" and the "PriceIcons" group.
	/// </summary>
	public GameObject ShopMenuPrefabs;

	public GameObject MailPrefab;

	public const int MaxProductButtons = 18;

	/// <summary>
	/// Always of the form "Shop_" plus a category name, and compared by object name against both
	/// the tab buttons and the children of "Shops".
	/// </summary>
	string CurrentShopName = string.Empty;

	/// <summary>
	/// Prefab name of the focused product, or empty when nothing is focused; BuyProduct and
	/// FindCurrentProduct resolve the purchase target from it.
	/// </summary>
	string CurrentProductId = string.Empty;

	/// <summary>
	/// Key resolved with MultiLanguage.ToText for the label of the current shop's buy button.
	/// </summary>
	public string BuyButtonText = string.Empty;

	/// <summary>
	/// Font size given to the price text of in-app products only; every other product passes 0.
	/// </summary>
	public int InAppProductFontSize = 0;



	/// <summary>
	/// Only has an effect when called before Start, which reads CurrentShopName. CHARACTER leaves
	/// the value unchanged, and when it is empty Start falls back to "Shop_CHARACTER" anyway.
	/// </summary>
	public void SetInitialFocusingShop(Product.SHOP_CATEGORY category)
	{
		if (category == Product.SHOP_CATEGORY.CHARACTER)
		{
			return;
		}

		CurrentShopName = ProductCategoryToShopName(category);
	}

	void Awake()
	{
		SetTicketBattleId("adventure_battle");
	}

	public override void Start()
	{
		base.Start();

		// もしかしたらユーザーデータが更新されているかもしれないので取得しなおす。
		// メインメニューを抜ける際にサーバーにユーザデータは送信するのでローカルデータで色々操作をしていてよい
		GameInfo.RefreshLocalUserDataOnEnter();

		// プロダクトの情報をロードしておく
		ProductFactory productFactory = ProductFactory.GetFactory();
		// The factory is emptied and reloaded on every start of this menu, before any lookup by
		// SpawnShopProducts or the purchase methods.
		productFactory.Clear();
		productFactory.LoadAll();

		if ((CurrentShopName == default(string)) || (CurrentShopName == string.Empty))
		{
			CurrentShopName = "Shop_CHARACTER";
		}
		// With no product focused, SetAutoFocusProduct will pick the first button of the opened
		// shop.
		CurrentProductId = string.Empty;

		SpawnSubMenuTopBar();

		SetFocusingShop(CurrentShopName);

		// The test tab is shown only when the configured server target is not REAL_SERVER.
		bool fake_show = (GameServerUrl.GetServerTargetType() != GameServerUrl.SERVER_TARGET_TYPE.REAL_SERVER);
		GameObjectActiveSetter.SetActive(transform, "Shop_Tab_Menu/TabButtons/Shop_FAKE", fake_show);
	}



	/// <summary>
	/// In-app products show the store's price string when GetSkuDetail returns one. All other
	/// products, and in-app products without SKU data, fall back to Price formatted with "N0":
	/// digits grouped by the current culture and no decimals, so 12000 becomes "12,000" under a
	/// comma-grouping culture.
	/// </summary>
	string GetProductPrice(Product product)
	{
		GameInfo gameInfo = GameInfo.GetGameInfo();

		if (product.IsInAppProduct() == true)
		{
			string sku_price = gameInfo.GetSkuDetail(product.name, "price");
			if (sku_price != default(string))
			{
				return sku_price;
			}
		}

		string price = product.Price.ToString("N0");
		return price;
	}

	/// <summary>
	/// The prefab object name is the product id everywhere here: it is stored in button
	/// UserExtendId, kept in CurrentProductId and posted as product_id.
	/// </summary>
	string GetProductId(Product product)
	{
		return product.gameObject.name;
	}

	void LateUpdate()
	{
		// 表示物のソーティングを調整。
		LevelManager.SortAllRenderers();
	}

	void Update()
	{
		if (CheckUiInput() == true)
		{
			return;
		}
	}

	bool CheckUiInput()
	{
		if (GuiManager.CheckGuiInput("MenuButton", OnButton) == true)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Acts only on release, so each click is handled once, when the button goes up.
	/// </summary>
	public void OnButton(GuiButton guiButton, bool buttonDown, object paramObject)
	{
		if (buttonDown == true)
		{
			return;
		}

		OnButtonUp(guiButton);
	}

	/// <summary>
	/// Every dialog closes on OK. Only the purchase confirmation also closes on any other button,
	/// and only its OK goes on to buy. The ids compared here must match the DialogId values of the
	/// spawned dialogs; SpawnBoughtProductDialog sets them explicitly.
	/// </summary>
	public void OnDialogButton(DialogBase messageDialog, GuiButton guiButton, bool buttonDown)
	{
		if (buttonDown == true)
		{
			return;
		}

		if (messageDialog.DialogId == "Dialog_ConfirmBuyProduct") 
		{
			if (guiButton.ButtonId == "OkButton") 
			{
				// The confirmation is closed before the purchase starts, so any dialog opened by
				// the purchase steps is not shown alongside it.
				messageDialog.CloseDilaog ();
				OnConfirmOkBuyProduct ();
			} 
			else 
			{
				messageDialog.CloseDilaog ();
			}
		} 
		else if (messageDialog.DialogId == "Dialog_BoughProduct_SentToMail") 
		{
			if (guiButton.ButtonId == "OkButton") 
			{
				messageDialog.CloseDilaog ();
			}
		} 
		else if (messageDialog.DialogId == "Dialog_BoughProduct_OpenDirectly") 
		{
			if (guiButton.ButtonId == "OkButton") 
			{
				messageDialog.CloseDilaog();
			}
		}
		else if (messageDialog.DialogId == "Dialog_CharacterChoosedResult") 
		{
			if (guiButton.ButtonId == "OkButton") 
			{
				messageDialog.CloseDilaog();
			}
		}
		else 
		{
			if (guiButton.ButtonId == "OkButton") 
			{
				messageDialog.CloseDilaog ();
			}
		}
	}

	/// <summary>
	/// The id is split on '.' and the first token chooses product, equip, buy or tab handling. The
	/// shop shortcut and mail buttons are compared by their whole id, and anything else goes to the
	/// base menu. For example, "TabButton.Shop_ITEM" splits into two tokens and opens Shop_ITEM,
	/// while a bare "TabButton" does nothing.
	/// </summary>
	public void OnButtonUp(GuiButton button)
	{
		string buttonId = button.ButtonId;
		string[] split_tokens = buttonId.Split('.');

		if (split_tokens[0] == "ProductButton") 
		{
			OnClickProduct (button);
		} 
		else if (split_tokens [0] == "EquipButton") 
		{
			// The toggle is flipped first because OnEquipButton reads ButtonIsSwitched as the new
			// equip state.
			button.SetSwitchedState (!button.ButtonIsSwitched);

			OnEquipButton (button);
		} 
		else if (split_tokens[0] == "BuyButton") 
		{
			OnBuyButton (button);
		} 
		else if (split_tokens [0] == TAB_BUTTON_PREFIX)
		{
			if (split_tokens.Length == 2)
			{
				OnClickTabButton (split_tokens [1]);
			}
		} 
		else if (button.ButtonId == "SwordShopButton")
		{
			// The sword shop is the ITEM category, so this opens "Shop_ITEM".
			SetFocusingShop (ProductCategoryToShopName (Product.SHOP_CATEGORY.ITEM));
		}
		else if (button.ButtonId == "GoldShopButton")
		{
			SetFocusingShop (ProductCategoryToShopName (Product.SHOP_CATEGORY.GOLD));
		} 
		else if (button.ButtonId == "DiamondShopButton")
		{
			SetFocusingShop (ProductCategoryToShopName (Product.SHOP_CATEGORY.DIAMOND));
		}
		else if (button.ButtonId == "FakeShopButton")
		{
			SetFocusingShop (ProductCategoryToShopName (Product.SHOP_CATEGORY.FAKE));
		}

		// メール画面に飛ぶ
		else if (button.ButtonId == "MailButton") 
		{
			if (MailPrefab != null)
			{
				GoMainMenuBase (MailPrefab, "MailPrefab", null);
			}
		}
		else 
		{
			base.OnButtonUp (button);
		}
	}

	void OnClickTabButton(string shopName)
	{
		SetFocusingShop (shopName);
	}

	/// <summary>
	/// Tab buttons and shop panels are matched to shopName by object name: the match is switched on
	/// and every other one is switched off. For a name with no matching panel, all panels are
	/// hidden and SpawnShopProducts removes the old buttons without creating new ones.
	/// </summary>
	void SetFocusingShop(string shopName)
	{
		CurrentShopName = shopName;

		Transform tabButtonsTr = transform.Find ("Shop_Tab_Menu/TabButtons");
		Transform shopsTr = transform.Find ("Shops");

		foreach (Transform obj in tabButtonsTr) 
		{
			GuiButton guiButton = obj.gameObject.GetComponent<GuiButton> ();

			if (obj.gameObject.name != shopName) 
			{
				guiButton.SetSwitchedState (false);
			}
			else
			{
				guiButton.SetSwitchedState (true);
			}
		}
		foreach (Transform obj in shopsTr) 
		{
			if (obj.gameObject.name != shopName) 
			{
				obj.gameObject.SetActive (false);
			}
			else
			{
				obj.gameObject.SetActive (true);
			}
		}

		// Cleared so that the newly built shop focuses its first product rather than one from the
		// previous shop.
		CurrentProductId = string.Empty;
		SpawnShopProducts ();
	}

	void OnClickProduct(GuiButton button)
	{
		// UserExtendId holds the product prefab name that SpawnShopProducts assigned to this
		// button.
		string productId = button.UserExtendId;

		SetFocusProduct (productId);
	}

	/// <summary>
	/// Changes only the local user data. The server learns of it when SendChangedEquipments
	/// compares against the snapshot taken on entry. When the user has no equipment entry for the
	/// item, the toggle changes nothing.
	/// </summary>
	void OnEquipButton(GuiButton button)
	{
		UserData userData = GameInfo.GetMyUserData ();

		Product product = FindProduct (button.UserExtendId);

		int itemCount = 0;
		Item equipmentItem = null;
		if (IsEquipmentProduct (product, out itemCount, out equipmentItem) == true) 
		{
			int index = userData.DbEquipmentInfoList.DbEquipmentInfos.FindIndex
				(x => x.item_name_id == equipmentItem.gameObject.name);

			if (index == -1) 
			{
				return;
			}
			DbEquipmentInfo equipInfo = userData.DbEquipmentInfoList.DbEquipmentInfos [index];
			equipInfo.is_equip = button.ButtonIsSwitched;
		}
	}

	/// <summary>
	/// The checks run in order: enough currency, then a free character slot, then the confirmation
	/// dialog; each failure opens its own dialog and stops. Nothing is bought here, because the
	/// purchase only starts from the confirmation's OK.
	/// </summary>
	void OnBuyButton(GuiButton button)
	{
		Product product = FindCurrentProduct ();

		if (product == null)
		{
			return;
		}
		if (HasMoneyToBuyProduct (product) == false) 
		{
			DialogBase notEnough = null;
			// Only DIAMOND and GOLD have a "not enough" dialog. For other units
			// HasMoneyToBuyProduct returns true, so this branch is not reached.
			if (product.PriceUnit == Product.PRICE_UNIT.DIAMOND) 
			{
				notEnough = SpawnChildPrefabDialog (this.ShopMenuPrefabs, "Dialog_NotEnoughDiamond");
			} 
			else if (product.PriceUnit == Product.PRICE_UNIT.GOLD) 
			{
				notEnough = SpawnChildPrefabDialog (this.ShopMenuPrefabs, "Dialog_NotEnoughGold");
			}

			if (notEnough != null)
			{
				notEnough.SetCaller (this.gameObject);
				notEnough.SetDialogButtonDelegate (OnDialogButton);
			}
			return;
		}

		if (IsFullCharacterSlotsToBuyProduct (product) == true) 
		{
			DialogBase fullChar = SpawnChildPrefabDialog (this.ShopMenuPrefabs, "Dialog_FullCharacterSlot");
			if (fullChar != null)
			{
				fullChar.SetCaller (this.gameObject);
				fullChar.SetDialogButtonDelegate (OnDialogButton);
			}
			return;
		}

		DialogBase dialogBase = SpawnChildPrefabDialog (this.ShopMenuPrefabs, "Dialog_ConfirmBuyProduct");
		if (dialogBase == null)
		{
			return;
		}
		// The confirmation prefab must carry a MessageDialog, because the DialogBase is cast
		// directly.
		MessageDialog messageDialog = (MessageDialog)dialogBase;
		messageDialog.SetCaller (this.gameObject);
		messageDialog.SetDialogButtonDelegate (OnDialogButton);
		MultiLanguage.ProperLangText text = MultiLanguage.ToText(this.gameObject, this.ProductBuyTexts.ConfirmBuyProductTextFormat);
		text.Text = string.Format (text.Text, GetProductName (product));
		messageDialog.SetMessage (text);
	}


	/// <summary>
	/// Chooses the purchase route by platform. PC always uses the game-server purchase. On Android
	/// and iOS, in-app products go to the platform store under the product's object name, which is
	/// the same value as the product id, and all other products use the server purchase. On iOS,
	/// when payments are not possible, a dialog is shown instead. A device that matches none of the
	/// checks does nothing.
	/// </summary>
	void OnConfirmOkBuyProduct()
	{
		if (GameInfo.IsPcDevice() == true)
		{
			// デバッグメニュ以外では使わない
			BuyProduct ();
		}
		else if (GameInfo.IsAndroidDevice() == true)
		{
			Product product = FindCurrentProduct ();
			if (product == null)
			{
				return;
			}

			if (product.IsInAppProduct() == true)
			{
				GoogleBuyer iapObject = GoogleBuyer.GetGoogleBuyer();

				iapObject.BuyProduct (product.name);
				// おそらくここには帰ってこない
			} 
			else 
			{
				BuyProduct ();
			}
		}
		else if (GameInfo.IsIosDevice() == true) 
		{
			Product product = FindCurrentProduct ();
			if (product == null) 
			{
				return;
			}

			if (product.IsInAppProduct () == true) 
			{
				AppleBuyer appleBuyer = AppleBuyer.GetAppleBuyer ();
				if (appleBuyer.CanMakePayments () == true) {
					appleBuyer.BuyProduct (product.name);
					// おそらくここには帰ってこない
				} else 
				{
					DialogBase notEnough = SpawnChildPrefabDialog (this.ShopMenuPrefabs, "Dialog_CanNotMakePayments");
					if (notEnough == null)
					{
						return;
					}
					notEnough.SetCaller (this.gameObject);
					notEnough.SetDialogButtonDelegate (OnDialogButton);
				}
			} else 
			{
				BuyProduct ();
			}
		}
	}

	/// <summary>
	/// Resolves the product again from CurrentProductId and returns silently if any lookup fails.
	/// It then posts user_id and product_id to "/products/buy" with this object as owner, so
	/// post_product_buy_result can find this menu when the reply arrives.
	/// </summary>
	void BuyProduct()
	{
		string productId = CurrentProductId;

		if (productId == string.Empty)
		{
			return;
		}

		GameInfo gameInfo = GameInfo.GetGameInfo();

		if (gameInfo == null) {
			return;
		}

		ProductFactory productFactory = ProductFactory.GetFactory ();
		if (productFactory == null) {
			return;
		}
		GameObject productPrefab = productFactory.FindPrefab (productId);
		if (productPrefab == null) {
			return;
		}
		Product product = productPrefab.GetComponent<Product> ();
		if (product == null) {
			return;
		}

		JSONObject jsonObject = new JSONObject();
		jsonObject.AddField ("user_id", GameInfo.GetMyUserId ().ToString());
		jsonObject.AddField ("product_id", GetProductId (product));

		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot
			("/products/buy", jsonObject, post_product_buy_result, this.gameObject, null);

		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog ();
		httpEventDialog.AddPostingObject(httpPacket.gameObject);
	}

	/// <summary>
	/// Handles the purchase reply. A "mail_product" object takes precedence over "opened_result",
	/// and a reply with neither changes nothing. It stops early when the owner has no ShopMenu or
	/// the returned product id is unknown to the factory. Otherwise it updates local user data and
	/// opens one of three result dialogs.
	/// </summary>
	void post_product_buy_result(HttpPacket httpPacket)
	{
		WWW www = httpPacket.Www;

		ShopMenu shopMenu = httpPacket.OwnerObject.GetComponent<ShopMenu>();
		if (shopMenu == null) {
			return;
		}

		string text = www.text;
		JSONObject jsonObject = new JSONObject(text);
		CDebug.Log(jsonObject.print(true));

		JSONObject jsonMail = jsonObject.GetField ("mail_product");
		JSONObject jsonOpened = jsonObject.GetField ("opened_result");

		ProductFactory productFactory = ProductFactory.GetFactory();
		ItemFactory itemFactory = ItemFactory.GetFactory ();

		AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail ();

		// メールに送られた場合
		if (jsonMail != null) 
		{
			string mailId = string.Empty;
			string productId = string.Empty;
			// Missing fields default to empty strings, which then fail the product lookup below
			// and end the handler.
			jsonMail.GetField (ref mailId, "mail_id", string.Empty);
			jsonMail.GetField (ref productId, "product_id", string.Empty);

			Product product = productFactory.FindProduct (productId);
			if (product == null) 
			{
				return;
			}

			// 購入完了的なポップアップ、OKで上の画面に帰ったら
			MultiLanguage.ProperLangText text1 = MultiLanguage.ToText(shopMenu.gameObject, shopMenu.ProductBuyTexts.BoughtProductTextFormat);
			text1.Text = string.Format(text1.Text, GetProductName (product));

			string text2 = MultiLanguage.ToText (shopMenu.gameObject, shopMenu.ProductBuyTexts.ConfirmOnMailText).Text;
			// The dialog text is two lines: the formatted "bought" message, then the mail notice.
			text1.Text = text1.Text + "\n" + text2;

			attackOnMail.RefreshMails ();

			// The mail object itself is passed on, so its "new_characters" and "updated_items"
			// fields decide which part of the UI is refreshed.
			UpdateOpenedResult (jsonMail);

			GameObject boughDialog = shopMenu.SpawnBoughtProductDialog (text1, "Dialog_BoughProduct_SentToMail");
		}
		// 直接開いた場合
		else if(jsonOpened != null)
		{
			string productId = string.Empty;
			jsonOpened.GetField (ref productId, "product_id", string.Empty);
			JSONObject jsonOpenedItems = jsonOpened.GetField ("opened_items");

			Product product = productFactory.FindProduct(productId);
			if (product == null) 
			{
				return;
			}

			// Products without a random item get the plain "bought" message; products with a
			// random item get a result dialog that lists what was opened.
			if (product.HasRandomItem() == false)
			{
				UpdateOpenedResult (jsonOpened);
				
				MultiLanguage.ProperLangText text1 = MultiLanguage.ToText(shopMenu.gameObject, shopMenu.ProductBuyTexts.BoughtProductTextFormat);
				text1.Text = string.Format(text1.Text, GetProductName (product));
				string text2 = MultiLanguage.ToText (shopMenu.gameObject, shopMenu.ProductBuyTexts.ConfirmOnDirectText).Text;
				text1.Text = text1.Text + "\n" + text2;

				GameObject boughDialog = shopMenu.SpawnBoughtProductDialog (text1, "Dialog_BoughProduct_OpenDirectly");
			}
			else
			{
				ServerOpenedResult serverOpenedResult = ServerOpenedResult.CreateOpenedResult (jsonOpened);

				List<ServerOpenedResult.OpenedItem> openedItems = serverOpenedResult.OpenedItems;
				// With no opened items the handler returns before UpdateOpenedResult, so local
				// user data is also left unchanged.
				if(openedItems.Count <= 0)
				{
					return;
				}

				string openedItemsText = MakeOpenedItemsText (openedItems);
				string text2 = MultiLanguage.ToText (shopMenu.gameObject, shopMenu.ProductBuyTexts.ConfirmOnDirectText).Text;

				UpdateOpenedResult (jsonOpened);

				GameObject resultDialog = ShopMenu.SpawnItemPickResultDialog
					(serverOpenedResult, openedItemsText, text2, shopMenu.OnDialogButton, this.gameObject);
			}
		}
	}

	/// <summary>
	/// Applies the result to the local user data, then refreshes the UI. New characters cause a
	/// full rebuild of the buttons, which keeps CurrentProductId and so refocuses the same product.
	/// Otherwise, updated items only refresh the equipment toggles and counts. When both fields are
	/// present only the rebuild runs, and the rebuild ends with the same equipment refresh.
	/// </summary>
	void UpdateOpenedResult(JSONObject jsonOpenedResult)
	{
		UserData userData = GameInfo.GetMyUserData ();

		userData.UpdateOpenedProductResult (jsonOpenedResult);

		JSONObject jsonNewChars = jsonOpenedResult.GetField ("new_characters");
		JSONObject jsonUpdatedItems = jsonOpenedResult.GetField ("updated_items");

		if (jsonNewChars != null) 
		{
			SpawnShopProducts ();
		} 
		else if (jsonUpdatedItems != null) 
		{
			UpdateEquipmentItemUi ();
		}
	}

	/// <summary>
	/// Rebuilds the product buttons without clearing CurrentProductId, so the focused product stays
	/// selected if it is still listed.
	/// </summary>
	public void ShopItemsAreChangedByExternal()
	{
		// ショップ競り場アイテムを引いて所持数の変速があったため、UIを更新する
		SpawnShopProducts ();
	}

	/// <summary>
	/// Joins the product-style names of the opened items with ", ", adding the separator only
	/// before the second and later items. Items named N1, N2 and N3 give "N1, N2, N3", and an empty
	/// list gives an empty string.
	/// </summary>
	public static string MakeOpenedItemsText(List<ServerOpenedResult.OpenedItem> openedItems)
	{
		string openedItemsText = string.Empty;
		foreach (ServerOpenedResult.OpenedItem openedItem in openedItems) 
		{
			if(openedItemsText != string.Empty)
			{
				openedItemsText += ", ";
			}
			openedItemsText += openedItem.ItemObject.MakeToProductName (openedItem.item_count).Text;
		}

		return openedItemsText;
	}

	/// <summary>
	/// Clones the dialog named dialogId from ShopMenuPrefabs and returns null when it is not found.
	/// The dialog reports its buttons to OnDialogButton.
	/// </summary>
	GameObject SpawnBoughtProductDialog(MultiLanguage.ProperLangText messageLangText, string dialogId)
	{
		DialogBase dialogBase = SpawnChildPrefabDialog (this.ShopMenuPrefabs, dialogId);
		if (dialogBase == null) {
			return null;
		}

		MessageDialog messageDialog = (MessageDialog)dialogBase;
		if (messageDialog != null) 
		{
			// ダイアログのOK押したら閉じる必要がある。
			// なぜならショップメニューを閉じないと「メール」ボタンが押せないから
			// これは成功やプルダウンリフレッシュも同じ

			messageDialog.SetCaller (this.gameObject);
			messageDialog.SetDialogButtonDelegate (OnDialogButton);
			messageDialog.SetMessage (messageLangText);

			// Assigned so that OnDialogButton recognizes the dialog by the same id it was spawned
			// with.
			messageDialog.DialogId = dialogId;
		}


		return dialogBase.gameObject;
	}

	/// <summary>
	/// The kind of dialog depends only on the first opened item: a character item opens
	/// "Dialog_CharacterChoosedResult", anything else opens "Dialog_ItemChoosedResult". Both come
	/// from OutgamePrefabFactory rather than ShopMenuPrefabs. The message comes from the prefab's
	/// "choosed_text_format" key formatted with the item list, and confirmText is added as a second
	/// line only when it is non-empty.
	/// </summary>
	public static GameObject SpawnItemPickResultDialog
		(ServerOpenedResult serverOpenedResult, 
		 string openedItemsText, string confirmText, DialogButtonDelegate buttonDelegate,
		 GameObject caller)
	{
		if (serverOpenedResult.OpenedItems.Count <= 0)
		{
			return null;
		}
		ServerOpenedResult.OpenedItem openedItem = serverOpenedResult.OpenedItems [0];
		if (openedItem.ItemObject == null) 
		{
			return null;
		}

		ItemFactory itemFactory = ItemFactory.GetFactory ();
		Item item = itemFactory.FindItem (openedItem.item_name_id);
		// The item is looked up by item_name_id in the item factory before its class type is read.
		string itemClassType = item.GetItemClassType ();

		string dialogId = string.Empty;
		switch (itemClassType) 
		{
		case "ItemClass_Character":
			dialogId = "Dialog_CharacterChoosedResult";
			break;
		default:
			dialogId = "Dialog_ItemChoosedResult";
			break;
		}

		OutgamePrefabFactory outgamePrefabFactory = OutgamePrefabFactory.GetFactory();
		GameObject prefab = outgamePrefabFactory.FindPrefab (dialogId);
		if (prefab == null)
		{
			return null;
		}

		MultiLanguage.ProperLangText choosedText = MultiLanguage.KeyToText (prefab, "choosed_text_format");
		choosedText.Text = string.Format (choosedText.Text, openedItemsText);
		if (string.IsNullOrEmpty (confirmText) == false) {
			choosedText.Text = choosedText.Text + "\n" + confirmText;
		}
		MultiLanguage.ProperLangText messageLangText = choosedText;

		GameObject dialogGameObject = GameObject.Instantiate (prefab) as GameObject;
		if (dialogGameObject == null)
		{
			return null;
		}

		ItemPickResultDialog itemPickResultDialog = dialogGameObject.GetComponent<ItemPickResultDialog> ();
		if (itemPickResultDialog != null) {
			itemPickResultDialog.SetCaller (caller);
			itemPickResultDialog.SetDialogButtonDelegate (buttonDelegate);
			itemPickResultDialog.SetMessage (messageLangText);
			itemPickResultDialog.SetOpenedCharacterItem (openedItem);
		}
		return null;
	}

	/// <summary>
	/// Plain data holder for one opened item: its table and name ids, a row id, the count and the
	/// resolved Item.
	/// </summary>
	public class OpenedItem
	{
		public string table_type;
		public string item_name_id;
		public ulong row_id;
		public int item_count;
		public Item ItemObject;
	};

	/// <summary>
	/// Builds a shop name from a category, for example GOLD gives "Shop_GOLD". These names must
	/// equal the tab button and shop panel object names.
	/// </summary>
	string ProductCategoryToShopName(Product.SHOP_CATEGORY productCategory)
	{
		return "Shop_" + productCategory.ToString ();
	}

	bool IsMatchedCategory(string shopName, Product.SHOP_CATEGORY productCategory)
	{
		if (shopName == ProductCategoryToShopName (productCategory)) 
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sorts by DisplayOrder in ascending order by returning the difference; orders 3 and 10 give
	/// -7, so the product with 3 comes first.
	/// </summary>
	int ProductSorter(Product x, Product y)
	{
		return x.DisplayOrder - y.DisplayOrder;
	}

	/// <summary>
	/// Rebuilds the buttons of the current shop. It destroys the old group, keeps only the factory
	/// products whose category matches CurrentShopName, sorts them and clones one button per
	/// product onto the slot with the same index. It ends by refreshing the equipment toggles and
	/// the focus. If any required piece is missing it returns after the old group is gone, so no
	/// buttons are shown.
	/// </summary>
	void SpawnShopProducts()
	{
		if(ShopProductGroupObject != null)
		{
			GameObject.Destroy (ShopProductGroupObject);
			ShopProductGroupObject = null;
		}

		ProductFactory productFactory = ProductFactory.GetFactory();
		if (productFactory == null)
		{
			return;
		}

		Transform shopTransform = transform.Find("Shops/" + CurrentShopName);
		if (shopTransform == null)
		{
			return;
		}

		Transform shopSlots = shopTransform.Find ("Slots");
		if (shopSlots == null)
		{
			return;
		}


		if (ShopMenuPrefabs == null)
		{
			return;
		}
		Transform productButtonPrefab = ShopMenuPrefabs.transform.Find ("ProductButton");
		if (productButtonPrefab == null)
		{
			return;
		}

		// Optional: the test shop uses this prefab when it exists and falls back to the normal
		// product button when it does not.
		Transform productFakeButtonPrefab = ShopMenuPrefabs.transform.Find ("FakeProductButton");

		Transform priceIconTransform = ShopMenuPrefabs.transform.Find ("PriceIcons");
		if (priceIconTransform == null)
		{
			return;
		}

		List<PrefabInfo> allPrefabs = productFactory.GetAllPrefabs ();
		if ((allPrefabs == null) || (allPrefabs.Count == 0))
		{
			return;
		}

		List<Product> productList = new List<Product> ();

		foreach(PrefabInfo prefabInfo in allPrefabs)
		{
			GameObject prefab = prefabInfo.Prefab;
			if (prefab == null)
			{
				continue;
			}

			Product product = prefab.GetComponent<Product> ();
			if (product == null)
			{
				continue;
			}

			// 今開いているショップと違うならスキップ
			if (IsMatchedCategory (CurrentShopName, product.ShopCategory) == false) 
			{
				continue;
			}

			productList.Add (product);
		}

		// When no product matches, no group is created, so the focus and the description panel are
		// not updated either.
		if (productList.Count <= 0)
		{
			return;
		}

		// ソート
		productList.Sort((Product x, Product y) => ProductSorter(x, y));

		ShopProductGroupObject = new GameObject("ShopProductGroup");

		for (int i = 0; i < productList.Count; i++)
		{
			Product product = productList [i];
			GameObject productButtonObject = null;

			if (CurrentShopName == "Shop_FAKE")
			{
				if (productFakeButtonPrefab != null)
				{
					productButtonObject = GameObject.Instantiate (productFakeButtonPrefab.gameObject) as GameObject;
				}
			}
			if (productButtonObject == null)
			{
				productButtonObject = GameObject.Instantiate (productButtonPrefab.gameObject) as GameObject;
			}
			if (productButtonObject == null) {
				continue;
			}

			GuiButton productGuiButton = productButtonObject.GetComponent<GuiButton>();
			if (productGuiButton == null) {
				continue;
			}
			// The index in the name follows the sort order. UpdateEquipmentItemUi finds buttons by
			// this name, and SetAutoFocusProduct treats "ProductButton0" as the first product.
			productButtonObject.name = "ProductButton" + i;
			productGuiButton.UserExtendId = product.gameObject.name;

			// Product i goes to the slot child named "Slot" plus i, so the third sorted product
			// lands on Slot2.
			Transform positionTransform = shopSlots.Find ("Slot" + i);
			if (positionTransform == null) 
			{
				continue;
			}

			productGuiButton.transform.position = positionTransform.position;
			// Parenting under the group lets one Destroy of the group remove every button.
			productGuiButton.transform.parent = ShopProductGroupObject.transform;

			AttachProductCardIcon (product.gameObject, "ShopCardIcon", productButtonObject.transform);
			Transform productNameTransform = productButtonObject.transform.Find ("ProductNameText");
			if (productNameTransform != null)
			{
				TextMeshStringCopyer textMeshProCopyer = productNameTransform.gameObject.GetComponent<TextMeshStringCopyer>();
				if (textMeshProCopyer != null) 
				{
					textMeshProCopyer.SetText (GetShopCardName (product));
				}
			}
			Transform productPriceTransform = productButtonObject.transform.Find ("ProductPriceText");
			if (productPriceTransform != null) 
			{
				string priceText = string.Empty;
				int inAppProductFontSize = 0;

				priceText = GetProductPrice (product);

				if (product.IsInAppProduct () == true)
				{
					inAppProductFontSize = InAppProductFontSize;
				}

				TextMeshSetter.SetTextWithFontSize(productPriceTransform, priceText, inAppProductFontSize);
			}

			Transform priceUnitTransform = productButtonObject.transform.Find ("PriceIcon");
			if (priceUnitTransform != null) 
			{
				bool is_in_app = product.IsInAppProduct ();

				// In-app products show a store-formatted price, so their currency icon is hidden.
				// Other products get a clone of the icon for their PriceUnit.
				priceUnitTransform.gameObject.SetActive (!is_in_app);

				if (!is_in_app)
				{
					GameObject spawnedGameObject = SpawnPriceUnitIcon (product.PriceUnit);
					if (spawnedGameObject != null) {
						LocalTransformData.AttachKeepingLocal (spawnedGameObject.transform, priceUnitTransform.transform);
					}
				}
			}
		}

		// Runs after all buttons exist, because both calls look the buttons up under the group.
		UpdateEquipmentItemUi ();

		// 商品選択中の商品を考慮しつつ、フォーカスをフィールドに合わせ、商品紹介パネルを更新する
		SetAutoFocusProduct ();
	}

	/// <summary>
	/// For each button named "ProductButton" plus i, shows EquipButton only for equipment products.
	/// It gives that button the product id, switches it on when the user's equipment entry has
	/// is_equip set (off when there is no entry) and writes the owned count into ItemCountText.
	/// </summary>
	void UpdateEquipmentItemUi()
	{
		if (ShopProductGroupObject == null)
		{
			return;
		}

		UserData userData = GameInfo.GetMyUserData ();

		ProductFactory productFactory = ProductFactory.GetFactory();
		if (productFactory == null)
		{
			return;
		}

		for (int i = 0; i < ShopProductGroupObject.transform.childCount; i++) 
		{
			Transform eachTransform = ShopProductGroupObject.transform.Find ("ProductButton" + i);
			if(eachTransform == null)
			{
				continue;
			}
			GuiButton guiButton = eachTransform.gameObject.GetComponent<GuiButton> ();
			if (guiButton == null)
			{
				continue;
			}
			
			string productId = guiButton.UserExtendId;
			Product product = productFactory.FindProduct (productId);
			if (product == null)
			{
				continue;
			}

			int itemCount = 0;
			Item equipmentItem = null;
			bool isEquipment = IsEquipmentProduct (product, out itemCount, out equipmentItem);

			// 装備アイテムなら所持数表示とチェックボックスを
			Transform equipButtonTransform = guiButton.transform.Find ("EquipButton");
			if (equipButtonTransform != null) 
			{
				equipButtonTransform.gameObject.SetActive (isEquipment);

				if (isEquipment)
				{
					// 装備状態に合わせてチェックボックスをON/OFF

					GuiButton equipGuiButton =  equipButtonTransform.gameObject.GetComponent<GuiButton>();
					if (equipGuiButton != null)
					{
						equipGuiButton.UserExtendId = GetProductId (product);

						int index = userData.DbEquipmentInfoList.DbEquipmentInfos.FindIndex
							(x => x.item_name_id == equipmentItem.gameObject.name);

						bool isEquip = false;
						if (index != -1)
						{
							if (userData.DbEquipmentInfoList.DbEquipmentInfos [index].is_equip) 
							{
								isEquip = true;
							}
						}
						equipGuiButton.SetSwitchedState (isEquip);
					}

					TextMeshSetter.SetText (equipButtonTransform, "ItemCountText", itemCount.ToString());
				}
			}
		}
	}

	/// <summary>
	/// Keeps the current focus when there is one; otherwise it focuses the product of
	/// "ProductButton0". If the stored id is no longer among the buttons, SetFocusProduct leaves
	/// CurrentProductId empty.
	/// </summary>
	void SetAutoFocusProduct()
	{
		if(ShopProductGroupObject == null)
		{
			return;
		}

		string focusingProductId = CurrentProductId;

		if (focusingProductId == string.Empty) 
		{
			// 0番目のボタンを取得する
			Transform button0Transform = ShopProductGroupObject.transform.Find ("ProductButton0");
			if (button0Transform == null) 
			{
				return;
			}

			if (button0Transform != null)
			{
				GuiButton guiButton = button0Transform.gameObject.GetComponent<GuiButton> ();
				if (guiButton != null) 
				{
					focusingProductId = guiButton.UserExtendId;
				}
			}
		}

		SetFocusProduct (focusingProductId);
	}

	/// <summary>
	/// Fills the current shop's description panel with the focused product's name, explanation,
	/// price and buy label, and replaces the price unit icon. In-app products end up with no icon.
	/// </summary>
	void SetFocusingProductDescription()
	{
		if ((CurrentProductId == default(string) || CurrentProductId == string.Empty))
		{
			return;
		}

		ProductFactory productFactory = ProductFactory.GetFactory();
		if (productFactory == null)
		{
			return;
		}

		GameObject productObj = productFactory.FindPrefab (CurrentProductId);
		if(productObj == null)
		{
			return;
		}
		Product product = productObj.gameObject.GetComponent<Product> ();
		if (product == null) 
		{
			return;
		}

		string shopPath = "Shops/" + CurrentShopName;

		TextMeshSetter.SetText (transform, shopPath + "/ProductNameText", GetProductExplanationName (product));
		TextMeshSetter.SetText (transform, shopPath + "/ProductExplationText", GetProductExplanationText (product));
		TextMeshSetter.SetText (transform, shopPath + "/ProductPriceText", GetProductPrice (product));
		Transform priceUnitTransform = transform.Find (shopPath + "/ProductPriceUnitIcon");

		if (priceUnitTransform != null)
		{
			if (0 < priceUnitTransform.childCount)
			{
				Transform childTransform = priceUnitTransform.transform.GetChild (0);
				// The old icon is detached before Destroy because Unity destroys objects only at
				// the end of the frame; this way it no longer counts as a child right away.
				childTransform.parent = null;
				GameObject.Destroy (childTransform.gameObject);
			}

			if (!product.IsInAppProduct ())
			{
				GameObject spawnedGameObject = SpawnPriceUnitIcon (product.PriceUnit);
				if (spawnedGameObject != null) {
					LocalTransformData.AttachKeepingLocal (spawnedGameObject.transform, priceUnitTransform);
				}
			}
		}
		
		TextMeshSetter.SetText (transform, shopPath + "/BuyButton/ButtonText", MultiLanguage.ToText (this.gameObject, BuyButtonText));
	}


	/// <summary>
	/// Clears the focus, then sets it only if a button's UserExtendId equals productId; that button
	/// is switched on and every other one off. The description is then refreshed, and it returns
	/// early when nothing matched. The buy button is enabled in both cases.
	/// </summary>
	void SetFocusProduct(string productId)
	{
		CurrentProductId = string.Empty;

		if(ShopProductGroupObject == null)
		{
			return;
		}

		foreach (Transform eachTransform in ShopProductGroupObject.transform) 
		{
			GuiButton guiButton = eachTransform.gameObject.GetComponent<GuiButton> ();
			if (guiButton == null)
			{
				continue;
			}

			if (guiButton.UserExtendId == productId) 
			{
				guiButton.SetSwitchedState (true);
				CurrentProductId = guiButton.UserExtendId;
			} 
			else
			{
				guiButton.SetSwitchedState (false);
			}
		}

		SetFocusingProductDescription ();

		string shopPath = "Shops/" + CurrentShopName;
		Transform buyButtonTransform = transform.Find (shopPath + "/BuyButton");
		if(buyButtonTransform != null)
		{
			GuiButton guiButton = buyButtonTransform.gameObject.GetComponent<GuiButton>();
			if (guiButton != null)
			{
				guiButton.SetButtonEnable(true);
			}
		}
	}


	/// <summary>
	/// The product group is not a child of this menu, so it is destroyed here before the base
	/// cleanup.
	/// </summary>
	protected override void DestroyAllMenuObjects()
	{
		if (ShopProductGroupObject != null)
		{
			GameObject.Destroy (ShopProductGroupObject);
			ShopProductGroupObject = null;
		}

		base.DestroyAllMenuObjects ();
	}

	public override void SetActiveMenu(bool activeMenu)
	{
		if(activeMenu == false)
		{
			// The group sits outside this object's hierarchy, so it is handed to
			// BackupActiveObject separately, and only when the menu is deactivated.
			BackupActiveObject (ShopProductGroupObject);
		}

		base.SetActiveMenu (activeMenu);
	}

	/// <summary>
	/// Clones the PriceIcons child named after the unit, so GOLD looks up "GOLD". The clone has no
	/// parent, and the caller attaches it.
	/// </summary>
	GameObject SpawnPriceUnitIcon(Product.PRICE_UNIT priceUnit)
	{
		Transform iconRootTransform = ShopMenuPrefabs.transform.Find ("PriceIcons");
		if (iconRootTransform == null) 
		{
			return null;
		}
		string iconName = priceUnit.ToString ();
		Transform iconTransform = iconRootTransform.gameObject.transform.Find (iconName);
		if (iconTransform != null) 
		{
			GameObject spawnedGameObject = GameObject.Instantiate (iconTransform.gameObject) as GameObject;
			return spawnedGameObject;
		}

		return null;
	}

	/// <summary>
	/// Returns null when no product is focused or when GameInfo, the factory or the prefab cannot
	/// be found.
	/// </summary>
	Product FindCurrentProduct()
	{
		string productId = CurrentProductId;

		if (productId == string.Empty)
		{
			return null;
		}

		GameInfo gameInfo = GameInfo.GetGameInfo();

		if (gameInfo == null) {
			return null;
		}

		ProductFactory productFactory = ProductFactory.GetFactory ();
		if (productFactory == null) {
			return null;
		}
		GameObject productPrefab = productFactory.FindPrefab (productId);
		if (productPrefab == null) {
			return null;
		}
		Product product = productPrefab.GetComponent<Product> ();

		return product;
	}

	Product FindProduct(string productId)
	{
		ProductFactory productFactory = ProductFactory.GetFactory ();
		if (productFactory == null) {
			return null;
		}
		GameObject productPrefab = productFactory.FindPrefab (productId);
		if (productPrefab == null) {
			return null;
		}
		Product product = productPrefab.GetComponent<Product> ();

		return product;
	}

	/// <summary>
	/// Clones the child at path under prefab without giving the clone a parent; a missing prefab or
	/// path gives null.
	/// </summary>
	public static GameObject SpawnChildPrefab(GameObject prefab, string path)
	{
		if (prefab == null) {
			return null;
		}

		Transform tr = prefab.transform.Find (path);
		if (tr == null) {
			return null;
		}

		GameObject go = GameObject.Instantiate (tr.gameObject) as GameObject;
		return go;
	}

	/// <summary>
	/// Same lookup and clone as SpawnChildPrefab, but it returns the clone's DialogBase component,
	/// or null when there is none.
	/// </summary>
	public static DialogBase SpawnChildPrefabDialog(GameObject prefab, string path)
	{
		if (prefab == null) {
			return null;
		}

		Transform tr = prefab.transform.Find (path);
		if (tr == null) {
			return null;
		}

		GameObject go = GameObject.Instantiate (tr.gameObject) as GameObject;
		if (go == null) {
			return null;
		}

		return go.GetComponent<DialogBase>();
	}

	/// <summary>
	/// True when any candidate item of any product entry carries an Item_Character component.
	/// </summary>
	static bool IsCharacterProduct(Product product)
	{
		if (product == null)
		{
			return false;
		}

		foreach (Product.ProductItem productItem in product.ProductItemList) 
		{
			foreach (Product.ProductItemData itemData in productItem.OneOfItems) 
			{
				Item_Character item_Character = itemData.ItemObject.GetComponent<Item_Character>();
				if (item_Character != null)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Stops at the first candidate whose Item is marked as equipment. It reports that item and the
	/// user's owned count for it, looked up by the item object name. Both outputs stay 0 and null
	/// when the product has no equipment candidate.
	/// </summary>
	bool IsEquipmentProduct(Product product, out int itemCount, out Item item)
	{
		itemCount = 0;
		item = null;

		UserData userData = GameInfo.GetMyUserData();

		foreach (Product.ProductItem productItem in product.ProductItemList) 
		{
			foreach (Product.ProductItemData itemData in productItem.OneOfItems) 
			{
				Item wear = itemData.ItemObject.GetComponent<Item>();
				if (wear != null && wear.IsEquipment == true)
				{
					itemCount = userData.DbItemInfoList.GetItemCount (wear.gameObject.name);
					item = wear;
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Compares the user's diamond or gold balance with Price; every other unit counts as
	/// affordable. For example, Price 300 against 250 gold returns false.
	/// </summary>
	bool HasMoneyToBuyProduct(Product product)
	{
		if (product == null)
		{
			return false;
		}

		UserData userData = GameInfo.GetMyUserData();
		if (product.PriceUnit == Product.PRICE_UNIT.DIAMOND) 
		{
			DbItemInfo diamond = userData.DbItemInfoList.FindItem ("Item_Diamond");
			if (diamond.item_count < product.Price) 
			{
				return false;
			}
		}
		if (product.PriceUnit == Product.PRICE_UNIT.GOLD) 
		{
			DbItemInfo gold = userData.DbItemInfoList.FindItem ("Item_Gold");
			if (gold.item_count < product.Price) 
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Blocks only character products: they are refused when one more hero would exceed
	/// max_characters_count. With a maximum of 20, having 20 heroes gives 20 &lt; 21, so the slots
	/// are full; having 19 gives 20 &lt; 20, which is false, so the purchase is allowed.
	/// </summary>
	bool IsFullCharacterSlotsToBuyProduct(Product product)
	{
		bool isCharacterProduct = false;

		foreach (Product.ProductItem productItem in product.ProductItemList) 
		{
			foreach (Product.ProductItemData itemData in productItem.OneOfItems) 
			{
				Item_Character item_Character = itemData.ItemObject.GetComponent<Item_Character>();
				if (item_Character != null)
				{
					isCharacterProduct = true;
					break;
				}
			}
		}

		if(isCharacterProduct == true)
		{
			UserData userData = GameInfo.GetMyUserData();

			int heroCount = userData.DbCharacterInfoList.ComputeHeroCharactersCount();
			if (userData.DbUserInfo.max_characters_count < heroCount + 1)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Clones the product prefab's child called iconName, keeps that name on the clone and attaches
	/// it to parentTransform with its local transform preserved.
	/// </summary>
	static GameObject AttachProductCardIcon(GameObject productObject, string iconName, Transform parentTransform)
	{
		Transform icon = productObject.transform.Find(iconName);
		if (icon != null)
		{
			GameObject instance = GameObject.Instantiate(icon.gameObject) as GameObject;
			instance.name = iconName;
			if (instance != null)
			{
				LocalTransformData.AttachKeepingLocal (instance.transform, parentTransform);
			}
			return instance;
		}
		return null;
	}

	/// <summary>
	/// Spawns the item's icon of the given type and star level for the "DialogSprite" layer and
	/// attaches it under parentTransform, keeping its local transform.
	/// </summary>
	public static GameObject AttachItemIcon(Item item, string iconType, int starLevel, Transform parentTransform)
	{
		GameObject instance = item.SpawnItemIcon(iconType, starLevel, string.Empty, "DialogSprite");
		instance.name = iconType;
		if (instance != null)
		{
			LocalTransformData.AttachKeepingLocal (instance.transform, parentTransform);
			return instance;
		}
		return null;
	}

	/// <summary>
	/// Compares every local equipment entry with the snapshot taken on entry, which Start refreshes
	/// through RefreshLocalUserDataOnEnter. Entries missing from the snapshot are skipped. Only
	/// entries whose is_equip changed are posted to "/equipments/set", and nothing is sent when the
	/// user is not logged in or nothing changed.
	/// </summary>
	public void SendChangedEquipments()
	{
		if (GameInfo.IsLogIn () == false)
		{
			return;
		}

		List<JSONObject> jsonEquipmentList = new List<JSONObject> ();

		UserData userData = GameInfo.GetMyUserData();
		for (int i = 0; i < userData.DbEquipmentInfoList.DbEquipmentInfos.Count; i++) 
		{
			int index = GameInfo.GetLocalUserDataOnEnter().DbEquipmentInfoList.DbEquipmentInfos.FindIndex
				(x => x.item_name_id == userData.DbEquipmentInfoList.DbEquipmentInfos [i].item_name_id);
			if (index == -1) 
			{
				continue;
			}

			if (GameInfo.GetLocalUserDataOnEnter ().DbEquipmentInfoList.DbEquipmentInfos [index].is_equip != userData.DbEquipmentInfoList.DbEquipmentInfos [i].is_equip) 
			{
				JSONObject jsonEquipment = new JSONObject ();
				jsonEquipment.AddField ("item_name_id", userData.DbEquipmentInfoList.DbEquipmentInfos [i].item_name_id);
				jsonEquipment.AddField ("is_equip", userData.DbEquipmentInfoList.DbEquipmentInfos [i].is_equip);

				jsonEquipmentList.Add (jsonEquipment);
			}
		}

		if (jsonEquipmentList.Count == 0) {
			return;
		}

		JSONObject jsonRoot = new JSONObject ();
		jsonRoot.AddField ("user_id", GameInfo.GetMyUserId ());
		jsonRoot.AddField ("equipments", new JSONObject(jsonEquipmentList.ToArray()));

		// A copy of the request travels as the packet's parameter, so the result handler applies
		// exactly the states that were sent.
		JSONObject jsonCopyRoot = jsonRoot.Copy ();

		HttpPacket httpPacket = HttpToGameServer.SendJsonPacketFromRoot
			("/equipments/set", jsonRoot, post_equipments_set_result, this.gameObject, jsonCopyRoot);

		HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog ();
		httpEventDialog.AddPostingObject (httpPacket.gameObject);
	}

	/// <summary>
	/// Writes the sent is_equip values back into the local equipment entries, matched by
	/// item_name_id; it reads the parameter copy, not the reply body, and skips unknown items.
	/// </summary>
	static void post_equipments_set_result(HttpPacket httpPacket)
	{
		UserData userData = GameInfo.GetMyUserData ();

		JSONObject jsonObject = (JSONObject)httpPacket.ParamObject;
		JSONObject equipList = jsonObject.GetField ("equipments");

		for (int j = 0; j < equipList.list.Count; j++) 
		{
			string item_name_id = string.Empty;
			bool is_equip = false;

			equipList.list [j].GetField (ref item_name_id, "item_name_id", string.Empty);
			equipList.list [j].GetField (ref is_equip, "is_equip", false);

			int index = userData.DbEquipmentInfoList.DbEquipmentInfos.FindIndex
				(x => x.item_name_id == item_name_id);
			if (index == -1) {
				continue;
			}

			userData.DbEquipmentInfoList.DbEquipmentInfos[index].is_equip = is_equip;
		}
	}

	/// <summary>
	/// These helpers return the Text of the product's localized name, shop card name, explanation
	/// name and explanation text.
	/// </summary>
	static string GetProductName(Product product)
	{
		return product.FindProductName ().Text;
	}

	static string GetShopCardName(Product product)
	{
		return product.FindShopCardName ().Text;
	}

	static string GetProductExplanationName(Product product)
	{
		return product.FindExplanationName ().Text;
	}

	static string GetProductExplanationText(Product product)
	{
		string productName = product.FindExplanationText ().Text;		

		return productName;
	}

	/// <summary>
	/// Shows the purchase-failure dialog. It has no custom DialogId branch, so OnDialogButton
	/// closes it on OK through the generic case.
	/// </summary>
	public void OnFaileToBuyInAppProduct()
	{
		GameObject dialogBase = SpawnChildPrefab (this.ShopMenuPrefabs, "Dialog_FailedToBuyInAppProduct");
		if(dialogBase != null)
		{
			MessageDialog messageDialog = dialogBase.GetComponent<MessageDialog>();
			if (messageDialog != null) 
			{
				messageDialog.SetCaller (this.gameObject);
				messageDialog.SetDialogButtonDelegate (OnDialogButton);
			}
		}
	}
	/// <summary>
	/// Shows the purchase-success dialog, wired the same way as the failure dialog.
	/// </summary>
	public void OnSucceededToBuyInAppProduct()
	{
		GameObject dialogBase = SpawnChildPrefab (this.ShopMenuPrefabs, "Dialog_SucceededToBuyInAppProduct");
		if(dialogBase != null)
		{
			MessageDialog messageDialog = dialogBase.GetComponent<MessageDialog>();
			if (messageDialog != null) 
			{
				messageDialog.SetCaller (this.gameObject);
				messageDialog.SetDialogButtonDelegate (OnDialogButton);
			}
		}
	}

	protected override void OnPreBackKey()
	{
		// Sends the equipment changes made in this menu before the pending quest reports.
		SendChangedEquipments ();

		// やったクエストでサーバーに記録してないものがあれば送信しておく
		QuestManager questManager = AttackOnQuestManager.GetQuestManager();
		questManager.OnCheckKeepingQuests();

		AttackOnQuestManager attackOnQuestManager = AttackOnQuestManager.GetAttackOnQuestManager();

		HttpPacket httpPacket = attackOnQuestManager.SendToReportingQuest();
		if (httpPacket != null) 
		{
			HttpEventDialog httpEventDialog = HttpEventDialog.CreateHttpEventDialog ();
			httpEventDialog.AddPostingObject (httpPacket.gameObject);
		}
	}




	/// <summary>
	/// Value pairing an item from the factory with a count and a flag for delivery by mail.
	/// </summary>
	public struct ExtendedItem
	{
		public Item ItemInFactory;
		public int item_count;
		public bool to_mail;
	}
}
