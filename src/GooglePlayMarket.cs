using UnityEngine;

/// <summary>
/// Google Play purchases of the shop's dolphin packs (UIScreenManager._GooglePlayMarket), through
/// the billing plug-in.
/// </summary>
public class GooglePlayMarket : MonoBehaviour
{
    public void BuyProduct(string productId)
    {
        Debug.Log("BuyProduct: " + productId);
        SA_Singleton<AndroidInAppPurchaseManager>.Instance.Purchase(productId);
    }
}
