// Stand-in for the Prime31 Google In-App Billing plug-in. No billing service is reached and no one
// pays: init succeeds, the inventory holds only what a test has set with SetPurchasesForTests, and
// buying anything else fails as an unavailable item. Each answer is raised, like the plug-in's
// native callbacks, on a later frame of the engine's loop, in the order of the calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Prime31
{
    public class GooglePurchase
    {
        public string productId;
        public string originalJson;
        public string signature;
    }

    public class GoogleSkuInfo
    {
        public string productId;
        public string title;
        public string description;
        public string price;
    }

    public static class GoogleIAB
    {
        // The store's answer when asked for an item it does not sell (BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE).
        const int ItemUnavailable = 4;
        static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

        // For tests only: the purchases the user has paid for and not consumed, replacing any set
        // before; no product ids clears them. Nothing in the game or the host calls this.
        public static void SetPurchasesForTests(params string[] productIds)
        {
            owned.Clear();
            foreach (string id in productIds)
            {
                string token = Guid.NewGuid().ToString("N");
                string json = JsonSerializer.Serialize(new Dictionary<string, object> { ["productId"] = id, ["purchaseToken"] = token, ["purchaseState"] = 0 });
                owned.Add(new GooglePurchase { productId = id, originalJson = json, signature = "" });
            }
        }

        public static void init(string publicKey) => GoogleIABManager.Post(m => m.billingSupported());

        // Every owned purchase; no product details, since the stand-in store sells nothing.
        public static void queryInventory(string[] skus)
        {
            var purchases = owned.ToList();
            GoogleIABManager.Post(m => m.queryInventorySucceeded(purchases, new List<GoogleSkuInfo>()));
        }

        public static void purchaseProduct(string sku, string developerPayload)
        {
            GooglePurchase paid = owned.FirstOrDefault(p => p.productId == sku);
            if (paid != null) GoogleIABManager.Post(m => m.purchaseSucceeded(paid));
            else GoogleIABManager.Post(m => m.purchaseFailed("Item unavailable: " + sku, ItemUnavailable));
        }

        public static void consumeProduct(string sku)
        {
            GooglePurchase paid = owned.FirstOrDefault(p => p.productId == sku);
            owned.Remove(paid);
            if (paid != null) GoogleIABManager.Post(m => m.consumePurchaseSucceeded(paid));
            else GoogleIABManager.Post(m => m.consumePurchaseFailed("Item not owned: " + sku));
        }
    }

    // The plug-in's receiver object: it raises the events one frame after the calls that cause them.
    public class GoogleIABManager : MonoBehaviour
    {
#pragma warning disable CS0067  // subscribed to by the code; this stand-in has no case that raises them
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
#pragma warning restore CS0067
        public static event Action billingSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        static GoogleIABManager instance;
        readonly Queue<Action<GoogleIABManager>> pending = new Queue<Action<GoogleIABManager>>();

        internal static void Post(Action<GoogleIABManager> raise)
        {
            if (!instance)
            {
                var go = new GameObject("GoogleIABManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<GoogleIABManager>();
            }
            instance.pending.Enqueue(raise);
        }

        // Answers posted while these run wait for the next frame.
        void Update()
        {
            for (int n = pending.Count; n > 0; n--) pending.Dequeue()(this);
        }

        internal void billingSupported() => billingSupportedEvent?.Invoke();
        internal void queryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) => queryInventorySucceededEvent?.Invoke(purchases, skus);
        internal void purchaseSucceeded(GooglePurchase purchase) => purchaseSucceededEvent?.Invoke(purchase);
        internal void purchaseFailed(string error, int response) => purchaseFailedEvent?.Invoke(error, response);
        internal void consumePurchaseSucceeded(GooglePurchase purchase) => consumePurchaseSucceededEvent?.Invoke(purchase);
        internal void consumePurchaseFailed(string error) => consumePurchaseFailedEvent?.Invoke(error);
    }
}
