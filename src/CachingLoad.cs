using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What MainManager keeps about the game waiting for its bundle.
/// </summary>
public struct BungleInfo
{
    public GlobalData.GAME_TYPE gameType;
    public string bundleName;
    public string startData;
    public BaseGame.ENTER_STATUS entrStatus;
}

/// <summary>
/// A downloaded bundle and the game prefabs MainManager has loaded from it so far.
/// </summary>
public class AssetBundleContainer
{
    public string bundleName;
    public int version;
    public AssetBundle bundle;
    public List<GameObject> objectList = new List<GameObject>();
}

/// <summary>
/// Web build: downloads the games' asset bundles once per run (a newer version is downloaded
/// again) and tells MainManager when the active bundle is ready.
/// </summary>
public class CachingLoad : MonoBehaviour
{
    public static CachingLoad Instance;

    /// <summary>Bundle of the game being started; MainManager loads its prefabs from it.</summary>
    public AssetBundle _bundleActive;

    private readonly List<AssetBundleContainer> _bundles = new List<AssetBundleContainer>();

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// True when the bundle is already here; otherwise it is downloaded from url and
    /// MainManager.BundleActiveReady is called once it has arrived.
    /// </summary>
    public bool DownloadAndCache(string url, string bundleName, int version)
    {
        AssetBundleContainer container = GetAssetBundle(bundleName);
        if (container != null && container.version >= version)
        {
            _bundleActive = container.bundle;
            return true;
        }
        StartCoroutine(Downloading(url, bundleName, version));
        return false;
    }

    IEnumerator Downloading(string url, string bundleName, int version)
    {
        WWW www = new WWW(url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("DownloadAndCache: " + url + " " + www.error);
            www.Dispose();
            yield break;
        }
        AssetBundle bundle = www.assetBundle;
        www.Dispose();
        if (bundle == null)
        {
            Debug.Log("DownloadAndCache: not a bundle: " + url);
            yield break;
        }

        _bundles.RemoveAll(a => a.bundleName == bundleName);
        _bundles.Add(new AssetBundleContainer { bundleName = bundleName, version = version, bundle = bundle });
        _bundleActive = bundle;

        GameObject goMain = GameObject.FindGameObjectWithTag("MainManager");
        if (goMain != null)
        {
            goMain.GetComponent<MainManager>().BundleActiveReady();
        }
    }

    public AssetBundleContainer GetAssetBundle(string bundleName)
    {
        return _bundles.Find(a => a.bundleName == bundleName);
    }
}
