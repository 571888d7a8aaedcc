using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// iOS twin of GoogleBuyer. The store is reached through native calls, and its callbacks arrive
/// as messages to the object named "AppleBuyer", so that name must stay as it is. Where the native
/// side is absent a call fails, is logged, and counts as "failed": nothing is bought.
/// </summary>
public class AppleBuyer : MonoBehaviour {
	[DllImport("__Internal")]
	private static extern void ConnectIosBilling(string productIds);
	[DllImport("__Internal")]
	private static extern bool CanMakeIosPayments();
	[DllImport("__Internal")]
	private static extern void BuyIosProduct(string productId);

	static AppleBuyer AppleBuyerInstance = null;

	List<string> ProductIdQueryList = new List<string>();
	string BillingConnectionResult = string.Empty;
	string AllSkuDetails = string.Empty;

	/// <summary>
	/// Lazily creates the single instance and keeps it across scene loads so callbacks still find
	/// it.
	/// </summary>
	public static AppleBuyer GetAppleBuyer()
	{
		if (AppleBuyerInstance == null)
		{
			GameObject go = new GameObject("AppleBuyer");
			AppleBuyerInstance = go.AddComponent<AppleBuyer>();
			DontDestroyOnLoad(go);

			return AppleBuyerInstance;
		}

		return AppleBuyerInstance;
	}

	/// <summary>
	/// Loads every product prefab and keeps the name of each in-app product as the ids that
	/// ConnectBilling asks the store about. Prefabs without an object or a Product are skipped.
	/// </summary>
	public static void AddInAppProductIdListToQueryList()
	{
		AppleBuyer appleBuyer = GetAppleBuyer();
		appleBuyer.ProductIdQueryList.Clear();

		ProductFactory productFactory = ProductFactory.GetFactory();
		productFactory.LoadAll();

		foreach (PrefabInfo prefabInfo in productFactory.Prefabs)
		{
			GameObject productObject = prefabInfo.Prefab;
			if (productObject == null)
			{
				continue;
			}

			Product product = productObject.GetComponent<Product>();
			if (product == null)
			{
				continue;
			}

			if (product.IsInAppProduct())
			{
				appleBuyer.ProductIdQueryList.Add(product.name);
			}
		}
	}

	/// <summary>
	/// Sets "connecting" before the native call so polling sees a pending state until a callback
	/// arrives; the queried ids go to the store comma-separated.
	/// </summary>
	public static void ConnectBilling()
	{
		AppleBuyer appleBuyer = GetAppleBuyer();

		appleBuyer.BillingConnectionResult = "connecting";
		try
		{
			ConnectIosBilling(string.Join(",", appleBuyer.ProductIdQueryList.ToArray()));
		}
		catch (System.Exception ex)
		{
			Debug.Log(ex.Message);
			appleBuyer.BillingConnectionResult = "failed";
		}
	}

	/// <summary>
	/// Native callback with the store's product details as a JSON array text.
	/// </summary>
	void OnAllSkuDetails(string allSkuDetails)
	{
		AllSkuDetails = allSkuDetails;
		CDebug.Log("OnAllSkuDetails");
		CDebug.Log(allSkuDetails);
	}

	/// <summary>
	/// Only "succeeded" or "failed" overwrite the state; any other value leaves it as it was.
	/// </summary>
	void OnBillingConnectionResult(string connectionResult)
	{
		if (connectionResult == "succeeded" || connectionResult == "failed")
		{
			BillingConnectionResult = connectionResult;
		}

		CDebug.Log("OnBillingConnectionResult");
		CDebug.Log(connectionResult);
	}

	public static string GetBillingConnectionResult()
	{
		AppleBuyer appleBuyer = GetAppleBuyer();
		return appleBuyer.BillingConnectionResult;
	}

	public static string GetAllSkuDetails()
	{
		AppleBuyer appleBuyer = GetAppleBuyer();
		return appleBuyer.AllSkuDetails;
	}

	/// <summary>
	/// False when the device forbids payments or the store cannot be asked.
	/// </summary>
	public bool CanMakePayments()
	{
		try
		{
			return CanMakeIosPayments();
		}
		catch (System.Exception ex)
		{
			Debug.Log(ex.Message);
		}

		return false;
	}

	/// <summary>
	/// The store answers through OnPurchaseAppleProduct; a store that cannot be reached answers
	/// "failed" at once.
	/// </summary>
	public void BuyProduct(string productId)
	{
		try
		{
			BuyIosProduct(productId);
		}
		catch (System.Exception ex)
		{
			Debug.Log(ex.Message);
			OnPurchaseAppleProduct("failed");
		}
	}

	/// <summary>
	/// On "succeeded" the mails are refreshed and the shop is told, as GoogleBuyer does after a
	/// purchase; any other result counts as a failure.
	/// </summary>
	void OnPurchaseAppleProduct(string purchasingResult)
	{
		CDebug.Log("OnPurchaseAppleProduct:" + purchasingResult);

		ShopMenu shopMenu = FindObjectOfType<ShopMenu>();
		if (purchasingResult == "succeeded")
		{
			AttackOnMail attackOnMail = AttackOnMail.GetAttackOnMail();
			attackOnMail.RefreshMails();

			if (null != shopMenu)
			{
				shopMenu.OnSucceededToBuyInAppProduct();
			}
		}
		else
		{
			if (null != shopMenu)
			{
				shopMenu.OnFaileToBuyInAppProduct();
			}
		}
	}
}
