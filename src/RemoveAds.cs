/*
 * Forwards remove-ads purchase and restore requests to VoodooSauce; Purchaser handles the results.
 */
using UnityEngine;

public class RemoveAds : MonoBehaviour
{
    public void PurchaseRemoveAds()
    {
        VoodooSauce.Purchase("twistyroad.removeads");
    }

    public void RestoreTransactions()
    {
        VoodooSauce.RestorePurchases();
    }
}
