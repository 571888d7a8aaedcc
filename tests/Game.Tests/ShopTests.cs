using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>What the menu tests share: buttons and dialogs as the menus receive them, and waiting for the requests.</summary>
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

/// <summary>Shop and purchases, through the shipped shop view and the products in Resources/Product.</summary>
public class ShopTests
{
	static int Items(string itemName)
	{
		return GameInfo.GetMyUserData().DbItemInfoList.GetItemCount(itemName);
	}

	/// <summary>From the lobby, that product of the item shop's sword tab bought with the buy dialog's OK.</summary>
	internal static void Buy(string productId)
	{
		Views.Tap("ItemShopButton");
		Views.Tap("SwordShopButton");
		Views.Tap("ProductButton", productId);
		Views.Tap("BuyButton");
		Views.Tap("OkButton");
	}

	/// <summary>The lobby, then the shop from its item shop button, on the tab of that button id.</summary>
	static void OpenShop(StandInClient client, string tabButtonId = null)
	{
		Views.EnterLobby(client);
		GameInfo.GetGameInfo().Language = "eng"; // the player's device language (StartSceneAnimation), the one the products are named in
		Views.Tap("ItemShopButton");
		if (tabButtonId != null)
			Views.Tap(tabButtonId);
	}

	[Fact]
	public void ShopOpensOnEachTab()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenShop(client);
			Assert.Contains("ProductButton Product_Character", Views.Screen());

			Views.Tap("TabButton.Shop_GOLD");
			Assert.Contains("ProductButton Product_Gold", Views.Screen());
			Assert.Contains("\"1000 gold for 10 diamonds.\"", Views.Screen());
			Views.Tap("SwordShopButton");
			Assert.Contains("ProductButton Product_PotionHp", Views.Screen());
			Assert.Contains("ProductButton Product_Sword", Views.Screen());
			Views.Tap("DiamondShopButton");
			Assert.Contains("ProductButton Product_Diamond", Views.Screen());
			Views.Tap("GoldShopButton");
			Assert.Contains("ProductButton Product_Gold", Views.Screen());
			Assert.DoesNotContain("Product_Diamond", Views.Screen());
		}
	}

	[Fact]
	public void ShopOpensOnItsTabFromTheLobbysAndAMenusTopBarAndGoesBack()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);

			Views.Tap("DiamondShopButton");
			Assert.Contains("ProductButton Product_Diamond", Views.Screen());
			Views.Tap("BackArrowButton");
			Views.Tap("MailButton");
			Views.Tap("GoldShopButton");
			Assert.Contains("ProductButton Product_Gold", Views.Screen());
			Assert.DoesNotContain("AcceptAllButton", Views.Screen());
			Views.Tap("BackArrowButton");

			Assert.Contains("AcceptAllButton", Views.Screen());
			Assert.DoesNotContain("ProductButton", Views.Screen());
		}
	}

	[Fact]
	public void ProductIsBoughtWithGameCurrencyAndShown()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenShop(client, "TabButton.Shop_GOLD");
			int gold = Items("Item_Gold"), diamonds = Items("Item_Diamond");

			Views.Tap("BuyButton");
			Assert.Contains("Buy 1000 gold?", Views.Screen());
			Views.Tap("OkButton");

			Assert.Equal(gold + 1000, Items("Item_Gold"));
			Assert.Equal(diamonds - 10, Items("Item_Diamond"));
			Assert.Contains("1000 gold bought.\nIt is yours now.", Views.Screen());
			lock (client.Servers.Store.Sync)
				Assert.Equal(diamonds - 10, Menus.Me(client).Items["Item_Diamond"]);
			Views.Tap("OkButton");
			Assert.DoesNotContain("OkButton", Views.Screen());
		}
	}

	[Fact]
	public void BoughtBoxsResultNamesWhatItHeld()
	{
		using (StandInClient client = new StandInClient())
		{
			Views.EnterLobby(client);
			GameInfo.GetGameInfo().Language = "eng";
			Buy("Product_Sword");

			Assert.Contains("\"You got Sword.\nIt is yours now.\"", Views.Screen());
		}
	}

	[Fact]
	public void PurchaseNotAffordedShowsItsNotEnoughDialog()
	{
		using (StandInClient client = new StandInClient())
		{
			client.Servers.Settings.StartItems["Item_Gold"] = 50;
			OpenShop(client, "SwordShopButton");

			Views.Tap("BuyButton");

			Assert.True(Menus.Spawned("Dialog_NotEnoughGold"));
			Assert.DoesNotContain("Buy ", Views.Screen());
			Views.Tap("OkButton");
			Assert.False(Menus.Spawned("Dialog_NotEnoughGold"));
		}
	}

	/// <summary>The store answers the in-app purchase unpaid, and the shop says it failed.</summary>
	[Fact]
	public void InAppProductGoesToTheStoreWhichRefusesItUnpaid()
	{
		using (StandInClient client = new StandInClient())
		{
			GooglePlay.GooglePlayActivity store = GooglePlay.GooglePlayActivity.Install();
			OpenShop(client, "DiamondShopButton");
			int diamonds = Items("Item_Diamond");

			Views.Tap("BuyButton");
			Views.Tap("OkButton");

			Assert.Contains("buyProduct", store.Calls);
			Assert.True(Menus.Spawned("Dialog_FailedToBuyInAppProduct"));
			Assert.Contains("\"The purchase failed.\"", Views.Screen());
			lock (client.Servers.Store.Sync)
			{
				Assert.Single(client.Servers.Store.IssuedPayloads);
				Assert.DoesNotContain(Menus.Me(client).Mails, x => x.ProductId == "Product_Diamond");
			}
			Assert.Equal(diamonds, Items("Item_Diamond"));
		}
	}

	[Fact]
	public void BattleItemEquippedInTheShopIsSavedOnLeaving()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenShop(client, "SwordShopButton");
			Assert.Contains("EquipButton Product_PotionHp", Views.Screen());

			Views.Tap("EquipButton", "Product_PotionHp");
			Views.Tap("BackArrowButton");

			lock (client.Servers.Store.Sync)
				Assert.Equal(1, Menus.Me(client).Equipments["Item_PotionHp"]);
			Assert.Contains("ItemShopButton", Views.Screen());
		}
	}

	[Fact]
	public void InAppPurchaseCarriesTheServersPayloadAndAnUnconfirmedReceiptGrantsNothing()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenShop(client);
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
				Assert.DoesNotContain(Menus.Me(client).Mails, x => x.ProductId == "Product_Diamond");

			GameObject.Find("GoogleBuyer").SendMessage("OnPurchaseGoogleProduct", "canceled");
			Assert.True(Menus.Spawned("Dialog_FailedToBuyInAppProduct"));
		}
	}

	[Fact]
	public void IosPurchaseWithoutAStoreFails()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenShop(client);

			Assert.False(AppleBuyer.GetAppleBuyer().CanMakePayments());
			AppleBuyer.GetAppleBuyer().BuyProduct("Product_Diamond");

			Assert.True(Menus.Spawned("Dialog_FailedToBuyInAppProduct"));
		}
	}

	/// <summary>An exp boost bought for gold lasts its hour, and the lobby shows the time left.</summary>
	[Fact]
	public void BoughtExpBoostShowsItsTimerInTheLobby()
	{
		using (StandInClient client = new StandInClient())
		{
			OpenShop(client, "SwordShopButton");

			Views.Tap("ProductButton", "Product_ExpBoost");
			Views.Tap("BuyButton");
			Views.Tap("OkButton");
			Views.Tap("OkButton");
			Views.Tap("BackArrowButton");

			Assert.Matches("^(00:59|01:00)$", GameObject.Find("ExpUpTimeText").GetComponent<TextMesh>().text);
			Assert.Equal(700, Items("Item_Gold"));
		}
	}
}
