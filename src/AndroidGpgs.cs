/*
 * Bridges static calls from Unity scripts to Java methods on the current Android activity,
 * covering Google sign-in, account email and token, billing inventory and purchases, the push
 * token and achievements. Each wrapper looks the activity up afresh, invokes one named Java method
 * and catches any exception after logging its message. Callers therefore get an empty string,
 * false or no effect instead of an exception. Several getters pass the Java string through
 * StringUtil.UTF8ToString, while the rest return it as received. The product query list is built
 * in a fixed order: it is initialised first, then each in-app product id is appended.
 */
using UnityEngine;

public class AndroidGpgs : MonoBehaviour {
	
	/// <summary>
	/// Reads the static currentActivity field of com.unity3d.player.UnityPlayer. The using block
	/// disposes only the class handle, not the activity it returns. Any exception from the lookup
	/// propagates to the caller, and every wrapper in this class catches it.
	/// </summary>
	private static AndroidJavaObject GetCurrentActivity()
	{
		using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			if (unityPlayer != null)
			{
				AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				return activity;
			}
		}
		return null;
	}

	public static void ConnectGoogle()
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return;
            }
            
            // Starts the Java-side connection and returns at once, without reporting any status to
            // the caller.
            activity.Call("connectGoogle");
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }
	}
	
	/// <summary>
	/// Returns the Java string as received, with no UTF-8 conversion. It returns an empty string
	/// when no activity is found or when the call throws.
	/// </summary>
	public static string GetConnectionResult()
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return string.Empty;
            }
            
            // Unlike the Pop methods, this string is not passed through StringUtil.UTF8ToString.
            string strResult = activity.Call<string>("getConnectionResult");
			return strResult;
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }

        return string.Empty;
	}

	public static string GetAccountTokenResult()
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return string.Empty;
            }
            
            string strResult = activity.Call<string>("getAccountTokenResult");
			return strResult;
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }

        return string.Empty;
	}

	public static void RequestAccount()
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return;
            }
            
            activity.Call("requestAccount");
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }
	}

	public static string PopAccountEmail()
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return string.Empty;
            }
            
            string strResult = activity.Call<string>("popAccountEmail");
			// The Java string is converted by StringUtil.UTF8ToString before it reaches callers.
			// The account token getter below does the same.
			return StringUtil.UTF8ToString(strResult);
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }

        return string.Empty;
	}

	public static string PopAccountToken()
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return string.Empty;
            }
            
            string strResult = activity.Call<string>("popAccountToken");
			return StringUtil.UTF8ToString(strResult);
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }

        return string.Empty;
	}
	
	public static void ConnectBilling()
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return;
            }
            
            activity.Call("connectBilling");
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }
	}
	
	/// <summary>
	/// Returns the Java inventory result as a raw string, or an empty string on a missing activity
	/// or an exception.
	/// </summary>
	public static string GetInventoryResult()
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return string.Empty;
            }
            
            string strResult = activity.Call<string>("getInventoryResult");
			return strResult;
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }

        return string.Empty;
	}
	
	public static string GetAllSkuDetails()
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return string.Empty;
            }

			// The SKU details arrive as one JSON string and are UTF-8 converted before return.
			// GetAllPurchases follows the same path.
			string strJson = activity.Call<string>("getJsonAllSkuDetails");
			return StringUtil.UTF8ToString(strJson);
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }

        return string.Empty;
	}
	
	public static string GetAllPurchases()
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return string.Empty;
            }

			string strJson = activity.Call<string>("getJsonAllPurchases");
			return StringUtil.UTF8ToString(strJson);
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }

        return string.Empty;
	}
	
	/// <summary>
	/// Private step of AddInAppProductIdListToQueryList. It runs once before any id is appended.
	/// </summary>
	private static void InitProductQueryList()
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return;
            }
            
            activity.Call("initProductQueryList");
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }
	}
	
	/// <summary>
	/// Appends a single id to the Java-side list. It is called once for each qualifying prefab.
	/// </summary>
	private static void AddProductIdToQueryList(string productId)
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return;
            }
            
            activity.Call("addProductIdToQueryList", productId);
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }
	}
	
	/// <summary>
	/// Loads every product prefab and sends the GameObject name of each one whose Product component
	/// reports IsInAppProduct. Prefabs with no GameObject or no Product component are skipped. If
	/// an exception is thrown partway through, the ids appended before it remain on the Java side.
	/// </summary>
	public static void AddInAppProductIdListToQueryList()
	{
        try
        {
            ProductFactory productFactory = ProductFactory.GetFactory();
            productFactory.LoadAll();
            
            // Called before the loop, so the appends below build on a freshly initialised list.
            InitProductQueryList();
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
                    AddProductIdToQueryList(product.name);
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }
	}
	
	public static void ConsumeInAppPurchase(string productId)
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return;
            }
            
            activity.Call("consumeInAppPurchase", productId);
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }
	}
	
	/// <summary>
	/// Forwards the product id, request code and payload to Java unchanged. No purchase result is
	/// returned here.
	/// </summary>
	public static void BuyProduct(string productId, int requestCode, string payload)
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return;
            }
            
            activity.Call("buyProduct", productId, requestCode, payload);
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }
	}
	
	/// <summary>
	/// The Java method answers with text, not a boolean. Only the exact string "true" yields true.
	/// Any other text, a missing activity or an exception yields false.
	/// </summary>
	public static bool ConnectGcm()
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return false;
            }
            
			
			string result = activity.Call<string>("connectGcm");
			if (result == "true")
			{
				return true;
			}
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }

		return false;
	}
	
	public static string getGcmToken()
	{
		// Starts empty, so an exception thrown by the Java call still returns an empty string.
		string gcmToken = string.Empty;
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return string.Empty;
            }

			gcmToken = activity.Call<string>("getGcmToken");
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }
		
		return gcmToken;
	}
	
	/// <summary>
	/// Returns false only when no activity is found. In every other path the result is true.
	/// </summary>
	public static bool StartAchievementsActivity()
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return false;
            }

			activity.Call("startAchievementsActivity");
			return true;
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }

		return true;
	}
	
	/// <summary>
	/// Returns the Java string as received, without UTF-8 conversion. The result is empty when the
	/// activity is missing or the call throws.
	/// </summary>
	public static string getAchievements()
	{
		string achievementsJson = string.Empty;
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return string.Empty;
            }

			achievementsJson = activity.Call<string>("getAchievements");
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }
		
		return achievementsJson;
	}
	
	/// <summary>
	/// Returns true once the Java call comes back without throwing. It returns false on a missing
	/// activity or an exception.
	/// </summary>
	public static bool UnlockArchivement(string archivementId)
	{
        try
        {
            AndroidJavaObject activity = GetCurrentActivity();
            if (activity == null)
            {
                return false;
            }
            
            
			activity.Call("unlockArchivement", archivementId);
			return true;
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }
		
		return false;
	}
}
