// Stand-in for VoodooSauce, the publisher's ads, billing and cross-promotion SDK. There is no
// store here: purchases answer unpaid (only a test's own call completes one), ads "play" at once
// and call back, and the rest prints what it was asked.
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public interface IPurchaseDelegate
{
    void OnInitializeSuccess();
    void OnInitializeFailure(InitializationFailureReason reason);
    void OnPurchaseComplete(string productId);
    void OnPurchaseFailure(string productId, PurchaseFailureReason reason);
}

public static class VoodooSauce
{
    private static IPurchaseDelegate purchaseDelegate;

    // Set only by a completed purchase, for this run.
    private static bool premium;

    // There is no store to initialise, so the delegate hears that at once.
    public static void RegisterPurchaseDelegate(IPurchaseDelegate d)
    {
        purchaseDelegate = d;
        d.OnInitializeFailure(InitializationFailureReason.PurchasingUnavailable);
    }

    public static void Purchase(string productId)
    {
        Debug.Log("VoodooSauce: purchase " + productId + " (no store here)");
        if (purchaseDelegate != null)
        {
            purchaseDelegate.OnPurchaseFailure(productId, PurchaseFailureReason.PurchasingUnavailable);
        }
    }

    public static void RestorePurchases()
    {
        Debug.Log("VoodooSauce: restore purchases: nothing to restore");
    }

    // Only a test calls this: it stands in for the store completing a paid purchase.
    public static void CompletePurchaseForTest(string productId)
    {
        if (purchaseDelegate != null)
        {
            purchaseDelegate.OnPurchaseComplete(productId);
        }
    }

    public static void EnablePremium()
    {
        premium = true;
    }

    public static bool IsPremium()
    {
        return premium;
    }

    public static bool IsRewardedVideoAvailable()
    {
        return true;
    }

    public static void ShowRewardedVideo(Action<bool> callback)
    {
        Debug.Log("VoodooSauce: rewarded video watched");
        if (callback != null)
        {
            callback(true);
        }
    }

    // Premium removes the ads; the callback comes either way.
    public static void ShowInterstitial(Action callback)
    {
        if (IsPremium())
        {
            Debug.Log("VoodooSauce: interstitial skipped (premium)");
        }
        else
        {
            Debug.Log("VoodooSauce: interstitial shown");
        }
        if (callback != null)
        {
            callback();
        }
    }

    public static void ShowCrossPromo()
    {
        Debug.Log("VoodooSauce: show cross promo");
    }

    public static void HideCrossPromo()
    {
        Debug.Log("VoodooSauce: hide cross promo");
    }

    public static void OnGameStarted()
    {
        Debug.Log("VoodooSauce: game started");
    }

    public static void OnGameFinished(float score)
    {
        Debug.Log("VoodooSauce: game finished, score " + score);
    }
}
