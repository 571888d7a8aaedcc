using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>What the menu tests of §9-§13 share: buttons and dialogs as the menus receive them, and waiting for the requests.</summary>
internal static class Menus
{
	/// <summary>A button as a menu's OnButtonUp receives it.</summary>
	public static GuiButton Button(string buttonId, string userExtendId = null)
	{
		GuiButton button = new GameObject(buttonId).AddComponent<GuiButton>();
		button.ButtonId = buttonId;
		button.UserExtendId = userExtendId;
		return button;
	}

	/// <summary>The object at path under parent, made (with the objects on the way) where missing: the layout a menu finds by path.</summary>
	public static GameObject Child(GameObject parent, string path)
	{
		Transform at = parent.transform;
		foreach (string name in path.Split('/'))
		{
			Transform next = at.Find(name);
			if (next == null)
			{
				next = new GameObject(name).transform;
				next.parent = at;
			}
			at = next;
		}
		return at.gameObject;
	}

	/// <summary>A blank prefab of that name: an asset outside the scene (its scripts run only in copies), for a test's own data.</summary>
	public static GameObject Asset(string name)
	{
		return Resources.Load<GameObject>("TestPrefabs/" + name);
	}

	/// <summary>A dialog prefab (an object holding a MessageDialog of that id) for a menu's dialog field.</summary>
	public static GameObject DialogPrefab(string dialogId)
	{
		GameObject prefab = new GameObject(dialogId);
		prefab.AddComponent<MessageDialog>().DialogId = dialogId;
		return prefab;
	}

	/// <summary>Whether a dialog of that id has been spawned (a copy of its prefab) and is still up.</summary>
	public static bool Spawned(string dialogId)
	{
		return Object.FindObjectsOfType<DialogBase>().Any(x => x.DialogId == dialogId && x.name.EndsWith("(Clone)"));
	}

	/// <summary>Presses OK on the dialog of that id spawned last, as its button region would.</summary>
	public static void PressOk(string dialogId)
	{
		Object.FindObjectsOfType<DialogBase>().Last(x => x.DialogId == dialogId).OnButton(Button("OkButton"), false, null);
	}

	/// <summary>A press on a button of a touch scroller's panel, as the scroller hands it to the menu's delegate.</summary>
	public static void TouchScrollerButton(TouchScroller scroller, GuiButton button)
	{
		typeof(TouchScroller).GetMethod("OnButton", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(scroller, new object[] { button, false, null });
	}

	/// <summary>Runs frames until every request queued on the root packet has been answered and handled.</summary>
	public static void Settle()
	{
		Engine.RunFrame(0.02f);
		Assert.True(StandInClient.RunUntil(() => HttpToGameServer.GetRootHttpPacket().GetLastChildPacket() == null), "requests still pending");
		Engine.RunFrame(0.02f);
	}

	/// <summary>The logged-in user in the stand-in's store (lock Store.Sync to read it while requests run).</summary>
	public static StoredUser Me(StandInClient client)
	{
		lock (client.Servers.Store.Sync)
			return client.Servers.Store.Find(GameInfo.GetMyUserId());
	}
}

/// <summary>Shop and purchases (jobs.md §9). Each test makes its own products (and their server rules) and puts them in the ProductFactory.</summary>
public class ShopTests
{
	/// <summary>A product prefab of the shop category; itemName, when given, is the one item it holds.</summary>
	static Product AddProduct(string name, Product.SHOP_CATEGORY category, Product.PRICE_UNIT unit, int price, int order = 0, string itemName = null, bool isEquipment = false)
	{
		Product product = new GameObject(name).AddComponent<Product>();
		product.ShopCategory = category;
		product.PriceUnit = unit;
		product.Price = price;
		product.DisplayOrder = order;
		if (itemName != null)
		{
			Item item = new GameObject(itemName).AddComponent<Item>();
			item.IsEquipment = isEquipment;
			Product.ProductItem slot = new Product.ProductItem();
			slot.OneOfItems.Add(new Product.ProductItemData { ItemObject = item.gameObject, Probability = 1f });
			product.ProductItemList.Add(slot);
		}
		ProductFactory.GetFactory().AddObject(product.gameObject);
		return product;
	}

	const string Dialogs = "Dialog_ConfirmBuyProduct,Dialog_NotEnoughGold,Dialog_NotEnoughDiamond,Dialog_BoughProduct_SentToMail,Dialog_BoughProduct_OpenDirectly,Dialog_FailedToBuyInAppProduct,Dialog_SucceededToBuyInAppProduct";

	/// <summary>The shop menu with the gold and item shops (two slots each), its product button and dialog prefabs; started, then its products emptied for the test's own.</summary>
	static ShopMenu OpenShop()
	{
		GameObject prefabs = new GameObject("ShopMenuPrefabs");
		Menus.Child(prefabs, "ProductButton").AddComponent<GuiButton>();
		Menus.Child(prefabs, "ProductButton/ProductPriceText").AddComponent<TextMesh>();
		Menus.Child(prefabs, "ProductButton/EquipButton").AddComponent<GuiButton>().ButtonId = "EquipButton";
		Menus.Child(prefabs, "PriceIcons");
		foreach (string dialogId in Dialogs.Split(','))
			Menus.Child(prefabs, dialogId).AddComponent<MessageDialog>().DialogId = dialogId;
		GameObject menuObject = new GameObject("ShopMenu");
		foreach (string shop in new[] { "Shop_GOLD", "Shop_ITEM" })
		{
			Menus.Child(menuObject, "Shop_Tab_Menu/TabButtons/" + shop).AddComponent<GuiButton>();
			Menus.Child(menuObject, "Shops/" + shop + "/Slots/Slot0");
			Menus.Child(menuObject, "Shops/" + shop + "/Slots/Slot1");
		}
		ShopMenu menu = menuObject.AddComponent<ShopMenu>();
		menu.ShopMenuPrefabs = prefabs;
		menu.ProductBuyTexts = new ShopMenu.BuyTexts { ConfirmBuyProductTextFormat = "Buy {0}?", BoughtProductTextFormat = "{0} bought.", ConfirmOnMailText = "See the mail.", ConfirmOnDirectText = "Opened." };
		Menus.Settle();
		ProductFactory.GetFactory().Clear();
		return menu;
	}

	static GuiButton ProductButton(int index)
	{
		return GameObject.Find("ShopProductGroup").transform.Find("ProductButton" + index).GetComponent<GuiButton>();
	}

	static int Items(string itemName)
	{
		return GameInfo.GetMyUserData().DbItemInfoList.GetItemCount(itemName);
	}

	[Fact]
	public void ShopTabShowsItsProductsInOrderWithPrices()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			ShopMenu menu = OpenShop();
			AddProduct("Gold_Small", Product.SHOP_CATEGORY.GOLD, Product.PRICE_UNIT.DIAMOND, 12345, 2);
			AddProduct("Gold_Large", Product.SHOP_CATEGORY.GOLD, Product.PRICE_UNIT.DIAMOND, 50, 1);
			AddProduct("Potion", Product.SHOP_CATEGORY.ITEM, Product.PRICE_UNIT.GOLD, 10);

			menu.OnButtonUp(Menus.Button("TabButton.Shop_GOLD"));

			Assert.Equal("Gold_Large", ProductButton(0).UserExtendId);
			Assert.Equal("Gold_Small", ProductButton(1).UserExtendId);
			Assert.Equal("12,345", ProductButton(1).transform.Find("ProductPriceText").GetComponent<TextMesh>().text);
			Assert.True(ProductButton(0).ButtonIsSwitched);
			Assert.Null(GameObject.Find("ShopMenu/Shops/Shop_ITEM"));

			menu.OnButtonUp(Menus.Button("ProductButton.1", "Gold_Small"));
			Assert.True(ProductButton(1).ButtonIsSwitched);
			Assert.False(ProductButton(0).ButtonIsSwitched);
		}
	}

	/// <summary>
	/// OnConfirmOkBuyProduct picks the store by platform (GameInfo.IsPcDevice/IsAndroidDevice/IsIosDevice);
	/// while no UNITY_* platform is defined in the build it does nothing, and the test then calls the
	/// game-currency purchase (BuyProduct) that every platform runs for a product that is not in-app.
	/// </summary>
	static void ConfirmAndBuy(ShopMenu menu)
	{
		menu.OnButtonUp(Menus.Button("BuyButton"));
		Menus.PressOk("Dialog_ConfirmBuyProduct");
		if (HttpToGameServer.GetRootHttpPacket().GetLastChildPacket() == null)
			typeof(ShopMenu).GetMethod("BuyProduct", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, null);
		Menus.Settle();
	}

	[Fact]
	public void BuyingWithGameCurrencyPaysAndOpensOrMailsTheProduct()
	{
		using (StandInClient client = new StandInClient())
		{
			client.Servers.Settings.Products["Gold_Pack"] = new ProductRule { PriceItem = "Item_Diamond", Price = 30, Items = { Grant.Item("Item_Gold", 500) } };
			client.Servers.Settings.Products["Gold_Mail"] = new ProductRule { PriceItem = "Item_Diamond", Price = 20, SendToMail = true, Items = { Grant.Item("Item_Gold", 100) } };
			client.LogIn();
			ShopMenu menu = OpenShop();
			AddProduct("Gold_Pack", Product.SHOP_CATEGORY.GOLD, Product.PRICE_UNIT.DIAMOND, 30, 0, "Item_Gold");
			AddProduct("Gold_Mail", Product.SHOP_CATEGORY.GOLD, Product.PRICE_UNIT.DIAMOND, 20, 1, "Item_Gold");
			int gold = Items("Item_Gold"), diamonds = Items("Item_Diamond");
			menu.OnButtonUp(Menus.Button("TabButton.Shop_GOLD"));

			ConfirmAndBuy(menu);
			Assert.Equal(gold + 500, Items("Item_Gold"));
			Assert.Equal(diamonds - 30, Items("Item_Diamond"));
			Assert.True(Menus.Spawned("Dialog_BoughProduct_OpenDirectly"));

			menu.OnButtonUp(Menus.Button("ProductButton.1", "Gold_Mail"));
			ConfirmAndBuy(menu);
			Assert.Equal(gold + 500, Items("Item_Gold"));
			Assert.True(Menus.Spawned("Dialog_BoughProduct_SentToMail"));
			lock (client.Servers.Store.Sync)
				Assert.Equal("Gold_Mail", Menus.Me(client).Mails.Single().ProductId);
		}
	}

	[Fact]
	public void ProductBeyondTheWalletAsksForMoreInsteadOfConfirming()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			ShopMenu menu = OpenShop();
			AddProduct("Gold_Huge", Product.SHOP_CATEGORY.GOLD, Product.PRICE_UNIT.GOLD, Items("Item_Gold") + 1);
			menu.OnButtonUp(Menus.Button("TabButton.Shop_GOLD"));

			menu.OnButtonUp(Menus.Button("BuyButton"));

			Assert.True(Menus.Spawned("Dialog_NotEnoughGold"));
			Assert.False(Menus.Spawned("Dialog_ConfirmBuyProduct"));
		}
	}

	[Fact]
	public void EquippingAnItemIsSavedWhenLeavingTheShop()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			ShopMenu menu = OpenShop();
			AddProduct("Potion_Pack", Product.SHOP_CATEGORY.ITEM, Product.PRICE_UNIT.GOLD, 10, 0, "Item_PotionHp", true);
			menu.OnButtonUp(Menus.Button("TabButton.Shop_ITEM"));
			GuiButton equip = ProductButton(0).transform.Find("EquipButton").GetComponent<GuiButton>();
			Assert.False(equip.ButtonIsSwitched);

			menu.OnButtonUp(Menus.Button("EquipButton.0", equip.UserExtendId));
			menu.SendChangedEquipments(); // what leaving the shop (OnPreBackKey) sends; the back arrow needs the top bar's layout
			Menus.Settle();

			lock (client.Servers.Store.Sync)
				Assert.Equal(1, Menus.Me(client).Equipments["Item_PotionHp"]);
		}
	}

	[Fact]
	public void InAppPurchaseCarriesTheServersPayloadAndAnUnconfirmedReceiptGrantsNothing()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			OpenShop();
			int diamonds = Items("Item_Diamond");
			List<object[]> bought = new List<object[]>();
			AndroidJavaObject.ActivityHandler = (method, args) =>
			{
				if (method == "buyProduct")
					bought.Add(args);
				if (method == "getJsonAllPurchases" && bought.Count > 0)
					return "[{\"orderId\":\"order-1\",\"productId\":\"Product_Diamond\",\"purchaseState\":\"0\",\"purchaseToken\":\"token-1\",\"developerPayload\":\"" + bought[0][2] + "\"}]";
				return null;
			};

			GoogleBuyer.GetGoogleBuyer().BuyProduct("Product_Diamond");
			Menus.Settle();

			object[] call = bought.Single();
			Assert.Equal("Product_Diamond", call[0]);
			lock (client.Servers.Store.Sync)
				Assert.Equal(GameInfo.GetMyUserId(), client.Servers.Store.IssuedPayloads[(string)call[2]]);

			GameObject.Find("GoogleBuyer").SendMessage("OnPurchaseGoogleProduct", "succeeded");
			Menus.Settle();
			Assert.True(Menus.Spawned("Dialog_SucceededToBuyInAppProduct"));
			Assert.Equal(diamonds, Items("Item_Diamond"));
			lock (client.Servers.Store.Sync)
				Assert.Empty(Menus.Me(client).Mails);

			GameObject.Find("GoogleBuyer").SendMessage("OnPurchaseGoogleProduct", "canceled");
			Assert.True(Menus.Spawned("Dialog_FailedToBuyInAppProduct"));
		}
	}

	[Fact]
	public void IosPurchaseWithoutAStoreFails()
	{
		using (StandInClient client = new StandInClient())
		{
			client.LogIn();
			OpenShop();

			Assert.False(AppleBuyer.GetAppleBuyer().CanMakePayments());
			AppleBuyer.GetAppleBuyer().BuyProduct("Product_Diamond");

			Assert.True(Menus.Spawned("Dialog_FailedToBuyInAppProduct"));
		}
	}
}
