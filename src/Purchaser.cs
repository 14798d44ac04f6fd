/*
 * Acts as the single VoodooSauce purchase delegate: the first instance to wake registers itself
 * and persists across scene loads. A completed purchase of either casing of the remove-ads id
 * enables premium and refreshes the game manager's button if one exists; other events are only
 * logged.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class Purchaser : MonoBehaviour, IPurchaseDelegate
{
    public static Purchaser Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            VoodooSauce.RegisterPurchaseDelegate(this);
        }
    }

    public void OnInitializeSuccess()
    {
        // intentionally empty
    }

    public void OnInitializeFailure(InitializationFailureReason reason)
    {
        print("IAP init failed: " + reason.ToString());
    }

    public void OnPurchaseComplete(string productId)
    {
        // String equality is case-sensitive, so both casings are listed; RemoveAds buys the
        // lowercase one.
        if (productId == "TwistyRoad.RemoveAds" || productId == "twistyroad.removeads")
        {
            VoodooSauce.EnablePremium();

            if (GameManager.instance != null)
            {
                GameManager.instance.RefreshRemoveAdsButton();
            }
        }
        print("purchase complete: " + productId);
    }

    public void OnPurchaseFailure(string productId, PurchaseFailureReason reason)
    {
        print("purchase failed: " + reason.ToString());
    }
}
