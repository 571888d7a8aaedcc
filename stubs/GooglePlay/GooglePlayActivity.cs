// Stand-in for the game's Android activity (the Java side of AndroidGpgs), written for this project:
// Google sign-in of one local account, billing with nothing bought (unpaid), a push token and
// achievements kept in memory. Callbacks go to GameObjects by name, as UnitySendMessage does.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace GooglePlay
{
    /// <summary>
    /// Answers the activity calls that AndroidGpgs makes through AndroidJavaObject. Poll results are
    /// the plugin's strings ("succeeded", or "" before the matching request). No purchase is ever
    /// completed by the store here: buyProduct keeps the request and answers it unpaid, and only a
    /// test's own call to CompletePendingPurchase turns it into a purchase.
    /// </summary>
    public class GooglePlayActivity
    {
        /// <summary>The one Google account on this device (empty: none signed in).</summary>
        public string AccountEmail = "player@localhost";

        /// <summary>The sign-in token of that account.</summary>
        public const string AccountToken = "local-google-id-token";

        /// <summary>The push token the device registers.</summary>
        public string GcmToken = "local-gcm-token";

        /// <summary>The names of the activity methods called, in order.</summary>
        public readonly List<string> Calls = new List<string>();

        private string ConnectionResult = string.Empty;
        private string AccountTokenResult = string.Empty;
        private string InventoryResult = string.Empty;
        private string PoppedEmail = string.Empty;
        private string PoppedToken = string.Empty;

        /// <summary>Purchases owned and not yet consumed, as the store's purchase JSON.</summary>
        private readonly List<string> Purchases = new List<string>();

        private string PendingProductId;
        private string PendingPayload;
        private int OrderCount;

        private readonly List<string> UnlockedAchievements = new List<string>();

        /// <summary>The activity that the installed handler answers with.</summary>
        public static GooglePlayActivity Current { get; private set; }

        /// <summary>Makes a new activity the current one and hands it the Java bridge's activity calls.</summary>
        public static GooglePlayActivity Install()
        {
            GooglePlayActivity activity = new GooglePlayActivity();
            Current = activity;
            AndroidJavaObject.ActivityHandler = activity.Call;
            return activity;
        }

        /// <summary>Runs one Java method of the activity; null for the void ones.</summary>
        public object Call(string methodName, object[] args)
        {
            Calls.Add(methodName);
            switch (methodName)
            {
                case "connectGoogle":
                    ConnectionResult = "succeeded";
                    return null;
                case "getConnectionResult":
                    return ConnectionResult;
                case "requestAccount":
                    PoppedEmail = AccountEmail;
                    PoppedToken = AccountToken;
                    AccountTokenResult = "succeeded";
                    Debug.Log("[GooglePlay] signed in as " + AccountEmail);
                    return null;
                case "getAccountTokenResult":
                    return AccountTokenResult;
                case "popAccountEmail":
                    return Pop(ref PoppedEmail);
                case "popAccountToken":
                    return Pop(ref PoppedToken);
                case "connectBilling":
                    InventoryResult = "succeeded";
                    Debug.Log("[GooglePlay] billing connected, " + Purchases.Count + " purchases owned");
                    return null;
                case "getInventoryResult":
                    return InventoryResult;
                case "getJsonAllSkuDetails":
                    return "[]";
                case "getJsonAllPurchases":
                    return "[" + string.Join(",", Purchases) + "]";
                case "initProductQueryList":
                case "addProductIdToQueryList":
                    // The details of the queried products are not looked up: getJsonAllSkuDetails lists none.
                    return null;
                case "consumeInAppPurchase":
                    ConsumeInAppPurchase((string)args[0]);
                    return null;
                case "buyProduct":
                    PendingProductId = (string)args[0];
                    PendingPayload = (string)args[2];
                    Debug.Log("[GooglePlay] purchase flow opened for " + PendingProductId + "; nothing is bought here");
                    // The store's answer: not paid (only CompletePendingPurchase completes it).
                    SendMessage("GoogleBuyer", "OnPurchaseGoogleProduct", "unpaid");
                    return null;
                case "connectGcm":
                    return "true";
                case "getGcmToken":
                    return GcmToken;
                case "startAchievementsActivity":
                    Debug.Log("[GooglePlay] achievements activity: " + UnlockedAchievements.Count + " unlocked");
                    return null;
                case "getAchievements":
                    string achievements = AchievementsJson();
                    SendMessage("GoogleArchivements", "OnLoadAchievements", achievements);
                    return achievements;
                case "unlockArchivement":
                    if (UnlockedAchievements.Contains((string)args[0]) == false)
                    {
                        UnlockedAchievements.Add((string)args[0]);
                    }
                    return null;
            }
            throw new System.Exception("java.lang.NoSuchMethodError: no method " + methodName + " in the activity");
        }

        /// <summary>
        /// For tests only: the store completes the purchase that buyProduct opened (the product is
        /// then owned until consumed) and tells GoogleBuyer it succeeded. False when none is open.
        /// </summary>
        public bool CompletePendingPurchase()
        {
            if (PendingProductId == null)
            {
                return false;
            }
            OrderCount++;
            StringBuilder purchase = new StringBuilder();
            purchase.Append("{\"orderId\":\"local.order.").Append(OrderCount).Append('"');
            purchase.Append(",\"packageName\":\"local.package\"");
            purchase.Append(",\"productId\":").Append(Quote(PendingProductId));
            purchase.Append(",\"purchaseTime\":\"").Append(System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()).Append('"');
            purchase.Append(",\"purchaseState\":\"0\"");
            purchase.Append(",\"developerPayload\":").Append(Quote(PendingPayload));
            purchase.Append(",\"purchaseToken\":\"local.token.").Append(OrderCount).Append("\"}");
            Purchases.Add(purchase.ToString());
            PendingProductId = null;
            PendingPayload = null;
            SendMessage("GoogleBuyer", "OnPurchaseGoogleProduct", "succeeded");
            return true;
        }

        /// <summary>The owned purchase of that product leaves the inventory and comes back to GoogleBuyer; "error" when none is owned.</summary>
        private void ConsumeInAppPurchase(string productId)
        {
            string productField = "\"productId\":" + Quote(productId);
            string purchase = Purchases.Find(x => x.Contains(productField));
            if (purchase == null)
            {
                SendMessage("GoogleBuyer", "OnConsumeInAppPurchse", "error");
                return;
            }
            Purchases.Remove(purchase);
            SendMessage("GoogleBuyer", "OnConsumeInAppPurchse", purchase);
        }

        private string AchievementsJson()
        {
            List<string> entries = new List<string>();
            foreach (string achievementId in UnlockedAchievements)
            {
                entries.Add("{\"id\":" + Quote(achievementId) + ",\"unlocked\":true}");
            }
            return "[" + string.Join(",", entries) + "]";
        }

        private static string Pop(ref string value)
        {
            string popped = value;
            value = string.Empty;
            return popped;
        }

        private static string Quote(string text)
        {
            return System.Text.Json.JsonSerializer.Serialize(text ?? string.Empty);
        }

        /// <summary>What UnitySendMessage does: the method on the active GameObject of that name, if there is one.</summary>
        private static void SendMessage(string objectName, string methodName, string message)
        {
            GameObject target = GameObject.Find(objectName);
            if (target == null)
            {
                Debug.Log("[GooglePlay] no GameObject " + objectName + " for " + methodName);
                return;
            }
            target.SendMessage(methodName, message);
        }
    }
}
