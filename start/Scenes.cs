// The scenes and prefabs the start registers, as the missing scene files would hold them: the root
// objects with the project's components that the code looks up, and the fields of the project's own
// types wired where a job needs them. Engine and library fields get blank placeholders from the engine.
using System;
using UnityEngine;

public static class Scenes
{
    /// <summary>The scene that the player loads first on the mobile build.</summary>
    public const string MobileMenu = "MobileMenu";

    public static void Register()
    {
        Host.RegisterScene("MainMenu", WebMenu);
        Host.RegisterScene(MobileMenu, MobileMenuScene);
        Host.RegisterScene("WebPlaying", () => { });
        Host.RegisterScene("MobilePlaying", () => { });
        Host.RegisterScene("EmptyScene", () => { });
    }

    /// <summary>A new object under parent (a root when null), made inactive until the scene is wired.</summary>
    static GameObject Node(Transform parent, string name, string tag = null)
    {
        GameObject go = new GameObject(name);
        if (tag != null) go.tag = tag;
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static T Add<T>(Transform parent, string name, string tag = null) where T : Component
    {
        return Node(parent, name, tag).AddComponent<T>();
    }

    /// <summary>Builds a root inactive, lets build wire it, then wakes it as a loaded scene wakes.</summary>
    static GameObject Root(string name, string tag, Action<GameObject> build)
    {
        GameObject root = Node(null, name, tag);
        root.SetActive(false);
        build(root);
        root.SetActive(true);
        return root;
    }

    /// <summary>The managers that the menu scenes make or hold: MainManager (with the saved settings and
    /// the bundle cache) and NetworkManager.</summary>
    static GameObject _mainManagerPrefab, _networkManagerPrefab;

    static GameObject MainManagerPrefab()
    {
        if (_mainManagerPrefab != null) return _mainManagerPrefab;
        _mainManagerPrefab = Host.NewAsset("MainManager");
        _mainManagerPrefab.tag = "MainManager";
        _mainManagerPrefab.AddComponent<MainManager>();
        _mainManagerPrefab.AddComponent<CachingLoad>();
        _mainManagerPrefab.AddComponent<PlayerConf>();
        return _mainManagerPrefab;
    }

    static GameObject NetworkManagerPrefab()
    {
        if (_networkManagerPrefab != null) return _networkManagerPrefab;
        _networkManagerPrefab = Host.NewAsset("NetworkManager");
        _networkManagerPrefab.tag = "NetworkManager";
        _networkManagerPrefab.AddComponent<NetworkManager>();
        return _networkManagerPrefab;
    }

    static void SoundManagerRoot()
    {
        Root("SoundManager", null, go =>
        {
            SoundManager sm = go.AddComponent<SoundManager>();
            sm._sounds = Add<Sounds>(go.transform, "sounds");
            sm._sounds02 = Add<Sounds>(go.transform, "sounds02");
            sm._music = Add<Sounds>(go.transform, "music");
        });
    }

    static void WebMenu()
    {
        SoundManagerRoot();
        MessagerPage messager = null;
        Root("GuiMenuController", "GuiMenuController", go =>
        {
            Add<ChatPage>(go.transform, "ChatPage");
            messager = Add<MessagerPage>(go.transform, "MessagerPage", "Messager");
            UpPage up = Add<UpPage>(go.transform, "UpPanel");
            up._messPages = messager;
            up._sound = SoundManager.Instance._sounds;
        });
        Root("MainMenu", null, go =>
        {
            MainMenuPage menu = go.AddComponent<MainMenuPage>();
            menu.mainManagerPrefab = MainManagerPrefab();
            menu.PrefabNetworkManager = NetworkManagerPrefab();
        });
    }

    static void MobileMenuScene()
    {
        SoundManagerRoot();
        Root("MainManager", "MainManager", go =>
        {
            go.AddComponent<MainManager>();
            go.AddComponent<CachingLoad>();
            go.AddComponent<PlayerConf>();
        });
        Root("NetworkManager", "NetworkManager", go => go.AddComponent<NetworkManager>());
        Root("UI Root", null, go =>
        {
            go.AddComponent<DontDestroyObject>();
            UIScreenManager screens = go.AddComponent<UIScreenManager>();
            screens._Messager = go.AddComponent<Messager>();
            screens._GooglePlayMarket = go.AddComponent<GooglePlayMarket>();
            Add<UIScreenLoader>(go.transform, "Loader");
            UIScreenMain main = Add<UIScreenMain>(go.transform, "Main");
            main.screenName = "Main";
            main.roulette = Add<GameRoulette>(main.transform, "roulette");
            main.roulette.prefab_RouletteItem = Host.NewAsset("RouletteItem");
            main.roulette.prefab_RouletteItem.AddComponent<GameRouletteItem>();
            main.gameTypesBtns = new System.Collections.Generic.List<GameRow_TypeButton>();
            foreach (GameRow_TypeButton.GameType type in new[] { GameRow_TypeButton.GameType.Card, GameRow_TypeButton.GameType.Table })
            {
                GameRow_TypeButton btn = Add<GameRow_TypeButton>(main.transform, "btn" + type);
                btn.type = type;
                main.gameTypesBtns.Add(btn);
            }
            Add<UIScreenProfile>(go.transform, "Profile").screenName = "Profile";
            Add<UIScreenChat>(go.transform, "Chat");
            Add<UIScreenGameInfo>(go.transform, "GameInfo");
            Add<UIScreenShop>(go.transform, "Shop");
            Add<UIScreenStatistics>(go.transform, "Statistics");
            Add<UIScreenMessages>(go.transform, "Messages");
            Add<UIScreenPrivateChat>(go.transform, "PrivateChat");
            Add<UIScreenContacts>(go.transform, "Contacts");
            main.BonusPage = Add<UIScreenBonus>(go.transform, "Bonus");
        });
    }
}
