// Replaces Prime31's GoogleIAB: Google In-App Billing. Billing, so it answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Billing that takes no payment: it is supported, offers every queried product at 0.99 USD with no purchases
/// owned, and fails every purchase unless a test sets TestPurchasesSucceed. Events are raised at once.
/// </summary>
public static class GoogleIAB
{
    /// <summary>Set by tests only: purchases then succeed.</summary>
    public static bool TestPurchasesSucceed;

    static readonly Dictionary<string, GooglePurchase> purchases = new Dictionary<string, GooglePurchase>();

    public static void init(string publicKey)
    {
        GoogleIABManager.billingSupportedEvent?.Invoke();
    }

    public static void queryInventory(string[] skus)
    {
        List<GoogleSkuInfo> info = skus.Select(sku => new GoogleSkuInfo { productId = sku, price = "0.99", priceCurrencyCode = "USD" }).ToList();
        GoogleIABManager.queryInventorySucceededEvent?.Invoke(new List<GooglePurchase>(), info);
    }

    public static void purchaseProduct(string sku)
    {
        if (!TestPurchasesSucceed)
        {
            GoogleIABManager.purchaseFailedEvent?.Invoke("Purchase of " + sku + " failed: billing takes no payment here");
            return;
        }
        GooglePurchase purchase = new GooglePurchase { productId = sku, orderId = Guid.NewGuid().ToString(), purchaseToken = Guid.NewGuid().ToString() };
        purchases[sku] = purchase;
        GoogleIABManager.purchaseSucceededEvent?.Invoke(purchase);
    }

    /// <summary>Consumes the purchase of sku made before; without one it raises the failure event.</summary>
    public static void consumeProduct(string sku)
    {
        GooglePurchase purchase;
        if (sku != null && purchases.Remove(sku, out purchase))
        {
            GoogleIABManager.consumePurchaseSucceededEvent?.Invoke(purchase);
        }
        else
        {
            GoogleIABManager.consumePurchaseFailedEvent?.Invoke("No purchase of " + sku + " to consume");
        }
    }

    public static void unbindService()
    {
    }
}
