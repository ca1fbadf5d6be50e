// Stand-in for Stan's Assets plug-ins (Android Native, Google Mobile Ad, Play Service): SA_Singleton<T>,
// AndroidGoogleAnalytics, GoogleMobileAd, GoogleMobileAdBanner, GADBannerSize, AndroidInAppPurchaseManager
// with its inventory and GoogleProductTemplate, GooglePlayConnection, GPConnectionState.
// Only the members the scripts call. Analytics only log; ads never show paid content; billing knows no
// product unless a caller adds it to the inventory; Google Play never signs anyone in.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SA_Singleton<T> where T : SA_Singleton<T>, new()
{
    static T _instance;

    public static T Instance { get { return _instance ?? (_instance = new T()); } }
}

public class AndroidGoogleAnalytics : SA_Singleton<AndroidGoogleAnalytics>
{
    public void SendView(string screen)
    {
        Debug.Log("Analytics view: " + screen);
    }

    public void SendEvent(string category, string action, params string[] labels)
    {
        Debug.Log("Analytics event: " + category + " " + action + " " + string.Join(" ", labels));
    }
}

public enum GADBannerSize { BANNER, SMART_BANNER }

public static class GoogleMobileAd
{
    public static GoogleMobileAdBanner CreateAdBanner(TextAnchor anchor, GADBannerSize size)
    {
        return GoogleMobileAdBanner.Create(size + " at " + anchor);
    }

    public static GoogleMobileAdBanner CreateAdBanner(int x, int y, GADBannerSize size)
    {
        return GoogleMobileAdBanner.Create(size + " at " + x + "," + y);
    }

    public static void StartInterstitialAd()
    {
        Debug.Log("Ads: interstitial skipped (no ads here)");
    }
}

// A banner that loads on its first frame and reports it through OnLoadedAction; it shows nothing.
public class GoogleMobileAdBanner : MonoBehaviour
{
    public Action<GoogleMobileAdBanner> OnLoadedAction;
    public bool ShowOnLoad = true;
    public bool IsOnScreen { get; private set; }
    bool _loaded;

    internal static GoogleMobileAdBanner Create(string place)
    {
        GameObject go = new GameObject("GoogleMobileAdBanner " + place);
        DontDestroyOnLoad(go);
        return go.AddComponent<GoogleMobileAdBanner>();
    }

    void Update()
    {
        if (_loaded) return;
        _loaded = true;
        if (ShowOnLoad) Show();
        if (OnLoadedAction != null) OnLoadedAction(this);
    }

    public void Show()
    {
        IsOnScreen = true;
        Debug.Log("Ads: " + name + " shown (blank)");
    }

    public void Hide()
    {
        IsOnScreen = false;
    }
}

public class GoogleProductTemplate
{
    public string SKU;
    public string priceAmountMicros;
    public string priceCurrencyCode;
}

public class AndroidInventory
{
    // Empty: nothing is bought or priced unless a caller adds a product here.
    public readonly List<GoogleProductTemplate> Products = new List<GoogleProductTemplate>();

    public GoogleProductTemplate GetProductDetails(string sku)
    {
        return Products.Find(p => p.SKU == sku);
    }
}

public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
    public AndroidInventory Inventory { get; } = new AndroidInventory();

    // Billing is not available here: nothing is bought or reported as paid.
    public void Purchase(string sku)
    {
        Debug.Log("Billing: purchase of " + sku + " is not available");
    }
}

public enum GPConnectionState { STATE_UNCONFIGURED, STATE_DISCONNECTED }

public class GooglePlayConnection : SA_Singleton<GooglePlayConnection>
{
    public static GPConnectionState State { get; private set; } = GPConnectionState.STATE_DISCONNECTED;

    // Sign-in is not available here: the state stays disconnected.
    public void Connect()
    {
        Debug.Log("Google Play: sign-in is not available");
    }
}
