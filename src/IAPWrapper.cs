/*
 * Wraps the Prime31 Google Play billing plugin as a persistent singleton that reports results
 * through three public Action fields. Init subscribes to the plugin's events once and starts the
 * plugin. When billing is reported as supported, the inventory is queried, the SKU details are
 * cached for GetName and GetPrice, and any products still in the Purchased state are consumed.
 * Consumption runs in a coroutine that sends one consume request at a time, waiting on the
 * consumeProcess flag that the consume success and failure callbacks clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using ExtensionMethods;

public class IAPWrapper : Immortal<IAPWrapper>
{
    /// <summary>
    /// Set only by the billing supported and not-supported callbacks; PurchaseProduct does nothing
    /// while it is false.
    /// </summary>
    private bool billingAvailable { get; set; }
    /// <summary>
    /// True while a consume request is outstanding; ConsumeProduct waits on it, and
    /// onConsumeSuccess and onConsumeFail reset it.
    /// </summary>
    private bool consumeProcess { get; set; }
    private bool initialized { get; set; }

    public Action<string> OnErrorEvent;
    public Action<string> OnPurchasedEvent;
    public Action<string, string> OnReceiptEvent;

    private string[] mSkus;
    /// <summary>
    /// SKU details from the last successful inventory query; while it is null, GetName and GetPrice
    /// return an empty string.
    /// </summary>
    private List<GoogleSkuInfo> gsi;

    private readonly string pk = @"YOUR_GOOGLE_PLAY_PUBLIC_KEY";

    public void Init(string[] skus)
    {
        // Repeated calls neither register the handlers again nor restart the plugin, and any later
        // SKU list is ignored.
        if (initialized)
            return;

        mSkus = skus;

        GoogleIABManager.billingSupportedEvent += onBillingSupported;
        GoogleIABManager.billingNotSupportedEvent += onBillingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent += onQueryInventorySuccess;
        GoogleIABManager.queryInventoryFailedEvent += onQueryInventoryFail;
        GoogleIABManager.consumePurchaseSucceededEvent += onConsumeSuccess;
        GoogleIABManager.consumePurchaseFailedEvent += onConsumeFail;
        GoogleIABManager.purchaseSucceededEvent += onPurchaseSuccess;
        GoogleIABManager.purchaseFailedEvent += onPurchaseFail;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += onReceiptReceived;

        GoogleIAB.enableLogging(Debug.isDebugBuild);
        GoogleIAB.init(pk);

        initialized = true;
    }

    public void PurchaseProduct(string productid)
    {
        if (!billingAvailable)
            return;

        Logger.Log("PurchaseProduct : " + productid);
        GoogleIAB.purchaseProduct(productid);
    }

    public string GetName(string productid)
    {
        if (null == gsi)
            return string.Empty;

        GoogleSkuInfo info = gsi.Find(
            (GoogleSkuInfo r) =>
            {
                return r.productId == productid;
            }
        );

        if (null != info)
        {
            // Keeps the text before the first '(' in the store title, e.g. "Gems (My Game)"
            // becomes "Gems " with its trailing space.
            return info.title.Remove(info.title.IndexOf('('));
        }

        return string.Empty;
    }

    public string GetPrice(string productid)
    {
        if (null == gsi)
            return string.Empty;

        GoogleSkuInfo info = gsi.Find(
            (GoogleSkuInfo r) =>
            {
                return r.productId == productid;
            }
        );

        if (null != info)
        {
            // Example: currency code USD and price $0.99 give "USD $0.99".
            return string.Format("{0} {1}", info.priceCurrencyCode, info.price);
        }

        return string.Empty;
    }

    #region Inventory Process

    void QueryInventory()
    {
        Logger.Log("-------------------------------------------QueryInventory");
        Logger.Log(mSkus.ToJsonString());
        GoogleIAB.queryInventory(mSkus);
    }

    IEnumerator ConsumeProduct(List<string> skus)
    {
        foreach (var s in skus)
        {
            // Yields one frame at a time until the previous consume request has been answered, so
            // requests go out strictly one after another.
            while (consumeProcess)
                yield return null;
            consumeProcess = true;
            Logger.Log("Consume Product : " + s);
            GoogleIAB.consumeProduct(s);
        }
    }

    public void ConsumePurchased(string productid)
    {
        List<string> consumes = new List<string>();
        consumes.Add(productid);
        // Goes through the same coroutine, so this request waits behind any consumption still in
        // progress.
        StartCoroutine(ConsumeProduct(consumes));
    }

    void onBillingSupported()
    {
        Logger.Log("-------------------------------------------onBillingSupported");
        billingAvailable = true;
        QueryInventory();
    }


    void onBillingNotSupported(string error)
    {
        Logger.Log("-------------------------------------------onBillingNotSupported : " + error);
        billingAvailable = false;
        if (null != OnErrorEvent)
            OnErrorEvent(error);
    }


    void onQueryInventorySuccess(List<GooglePurchase> gp, List<GoogleSkuInfo> sku)
    {
        gsi = sku;
        Logger.Log("-------------------------------------------onQueryInventorySuccess : " + sku.ToJsonString());

        List<string> consumes = new List<string>();

        foreach (var purchase in gp)
        {
            // Only entries in the Purchased state are consumed; entries in other states are left
            // alone.
            if (purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
            {
                consumes.Add(purchase.productId);
            }
        }

        if (0 < consumes.Count)
        {
            StartCoroutine(ConsumeProduct(consumes));
        }
    }


    void onQueryInventoryFail(string error)
    {
        Logger.Log("-------------------------------------------onQueryInventoryFail : " + error);
        if (null != OnErrorEvent)
            OnErrorEvent(error);
    }


    void onConsumeSuccess(GooglePurchase gp)
    {
        consumeProcess = false;
    }


    void onConsumeFail(string error)
    {
        consumeProcess = false;
        if (null != OnErrorEvent)
            OnErrorEvent(error);
    }

    void onPurchaseSuccess(GooglePurchase purchased)
    {
        if (null != OnPurchasedEvent)
            OnPurchasedEvent(purchased.productId);
    }

    void onPurchaseFail(string error, int response)
    {
        if (null != OnErrorEvent)
            OnErrorEvent(string.Format("{0}({1})", error, response));
    }

    void onReceiptReceived(string receipt, string signature)
    {
        if (null != OnReceiptEvent)
            OnReceiptEvent(receipt, signature);
    }

    #endregion
}
