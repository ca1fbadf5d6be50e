// The scenes and prefabs the start registers, as the missing scene files would hold them: the root
// objects with the project's components that the code looks up, and the fields of the project's own
// types wired where a job needs them. Engine and library fields get blank placeholders from the engine.
using System;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>The scene that the player loads first on the mobile build.</summary>
    public const string MobileMenu = "MobileMenu";

    public static void Register()
    {
        // Prefabs of an earlier run of the player in this process are gone (Host.Reset).
        _games = null;
        _mainManagerPrefab = _networkManagerPrefab = null;
        _sceneParts.Clear();
        Scene("MainMenu", WebMenu);
        Scene(MobileMenu, MobileMenuScene);
        Scene("WebPlaying", () => PlayingScene(false));
        Scene("MobilePlaying", () => PlayingScene(true));
        Scene("EmptyScene", () => { });
    }

    /// <summary>What a playing scene put on a kept root (the web menu's UI Root, where the code finds the game's
    /// parts by tag): it belongs to that scene and goes when the next scene loads.</summary>
    static readonly System.Collections.Generic.List<GameObject> _sceneParts = new System.Collections.Generic.List<GameObject>();

    static void Scene(string name, Action build)
    {
        Host.RegisterScene(name, () =>
        {
            foreach (GameObject part in _sceneParts)
            {
                part.transform.SetParent(null, false);
                UnityEngine.Object.Destroy(part);
            }
            _sceneParts.Clear();
            build();
        });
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

    /// <summary>A slider of pages named and set up in order, each linked to its neighbours.</summary>
    static VerticalSlider Slider<T>(Transform parent, string name, params Action<T>[] pages) where T : VerticalSliderItem
    {
        VerticalSlider slider = Add<VerticalSlider>(parent, name);
        slider.items = new System.Collections.Generic.List<VerticalSliderItem>();
        foreach (Action<T> setUp in pages)
        {
            T item = Add<T>(slider.transform, "page" + slider.items.Count);
            setUp(item);
            if (slider.items.Count > 0)
            {
                item.leftItem = slider.items[slider.items.Count - 1];
                item.leftItem.rightItem = item;
            }
            slider.items.Add(item);
        }
        slider.currentItem = slider.items[0];
        return slider;
    }

    /// <summary>A prefab: an object kept out of the scene with one component of the project's.</summary>
    static T Prefab<T>(string name) where T : Component
    {
        return Host.NewAsset(name).AddComponent<T>();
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

    /// <summary>The menu scene of the web build, its roots wired before any of them wakes.</summary>
    public class WebScene
    {
        public GameObject UIRoot, Panels, Gui, Menu;
        public MainMenuPage MainMenu;
        public UpPage Up;
        public ChatPage Chat;
        public MessagerPage Messager;
    }

    /// <summary>The menu scene of the mobile build: the screens under one root kept across scene loads.</summary>
    public class MobileScene
    {
        public GameObject UIRoot;
        public UIScreenManager Screens;
        public UIScreenLoader Loader;
        public UIScreenMain Main;
        public UIScreenProfile Profile;
        public UIScreenChat Chat;
        public UIScreenGameInfo GameInfo;
        public UIScreenShop Shop;
        public UIScreenStatistics Statistics;
        public UIScreenMessages Messages;
        public UIScreenPrivateChat PrivateChat;
        public UIScreenContacts Contacts;
        public UIScreenBonus Bonus;
    }

    // Each part of the program wires what its jobs need (Scenes.*.cs).
    static partial void WebLobby(WebScene scene);
    static partial void WebSocial(WebScene scene);
    static partial void WebProfile(WebScene scene);
    static partial void MobileLobby(MobileScene scene);
    static partial void MobileSocial(MobileScene scene);
    static partial void MobileProfile(MobileScene scene);

    static GameObject Inactive(string name, string tag)
    {
        GameObject go = Node(null, name, tag);
        go.SetActive(false);
        return go;
    }

    static void WebMenu()
    {
        SoundManagerRoot();
        BuildGames();
        WebScene scene = new WebScene
        {
            UIRoot = Inactive("UI Root", "UI Root"),
            Panels = Inactive("UI_RootPanels", "UI_RootPanels"),
            Gui = Inactive("GuiMenuController", "GuiMenuController"),
            Menu = Inactive("MainMenu", null),
        };
        scene.Chat = Add<ChatPage>(scene.Gui.transform, "ChatPage");
        scene.Messager = Add<MessagerPage>(scene.Gui.transform, "MessagerPage", "Messager");
        scene.Up = Add<UpPage>(scene.Gui.transform, "UpPanel");
        scene.Up._messPages = scene.Messager;
        scene.Up._sound = SoundManager.Instance._sounds;
        scene.MainMenu = scene.Menu.AddComponent<MainMenuPage>();
        scene.MainMenu.mainManagerPrefab = MainManagerPrefab();
        scene.MainMenu.PrefabNetworkManager = NetworkManagerPrefab();
        WebLobby(scene);
        WebSocial(scene);
        WebProfile(scene);
        foreach (GameObject root in new[] { scene.Menu, scene.UIRoot, scene.Panels, scene.Gui }) root.SetActive(true);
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
        MobileScene scene = new MobileScene { UIRoot = Inactive("UI Root", null) };
        GameObject go = scene.UIRoot;
        go.AddComponent<DontDestroyObject>();
        scene.Screens = go.AddComponent<UIScreenManager>();
        scene.Screens._Messager = go.AddComponent<Messager>();
        scene.Screens._GooglePlayMarket = go.AddComponent<GooglePlayMarket>();
        scene.Screens.PrebabGames = PrebabGames();

        scene.Loader = Add<UIScreenLoader>(go.transform, "Loader");
        // The "don't save my login" mark is off until the player sets it.
        scene.Loader.btnSaveData = Node(scene.Loader.transform, "btnSaveData");
        scene.Loader.btnSaveData.SetActive(false);
        scene.Loader._vkRegit = Add<VkRegistration>(scene.Loader.transform, "vkRegistration");
        // The sliding button groups; the code names only [5], the VK container (BtnVKClicked, VkCancel).
        scene.Loader.buttonsTweens = new System.Collections.Generic.List<TweenPosition>();
        foreach (string name in new[] { "buttons1", "buttons2", "buttons3", "buttons4", "buttons5", "vkContainer" })
        {
            TweenPosition tween = Add<TweenPosition>(scene.Loader.transform, name);
            tween.enabled = false;
            scene.Loader.buttonsTweens.Add(tween);
        }

        UIScreenMain main = scene.Main = Add<UIScreenMain>(go.transform, "Main");
        main.screenName = "Main";
        main.roulette = Add<GameRoulette>(main.transform, "roulette");
        // The wheel's items lie on a circle of radius 500 round its centre (0, 0), the chosen one at 144 degrees,
        // where GameRoulette draws it full size; its panel clips all but the five round it (two on each side), so
        // that items leave at either end as it turns.
        float chosen = 144f * Mathf.Deg2Rad;
        main.roulette.circle_selectedItem = Node(main.roulette.transform, "circle_selectedItem").transform;
        main.roulette.circle_selectedItem.localPosition = new Vector3(Mathf.Cos(chosen), Mathf.Sin(chosen)) * 500f;
        main.roulette.gameObject.AddComponent<UIPanel>().baseClipRegion = new Vector4(-400f, 320f, 600f, 760f);
        GameRouletteItem rouletteItem = Prefab<GameRouletteItem>("RouletteItem");
        // An item takes the pointer's press and drag itself and hands them to the wheel.
        rouletteItem.eventForwarder_drag = rouletteItem.gameObject.AddComponent<UIForwardEvents>();
        main.roulette.prefab_RouletteItem = rouletteItem.gameObject;
        main.gameTypesBtns = new System.Collections.Generic.List<GameRow_TypeButton>();
        foreach (GameRow_TypeButton.GameType type in new[] { GameRow_TypeButton.GameType.Card, GameRow_TypeButton.GameType.Table })
        {
            GameRow_TypeButton btn = Add<GameRow_TypeButton>(main.transform, "btn" + type);
            btn.type = type;
            main.gameTypesBtns.Add(btn);
        }

        UIScreenProfile profile = scene.Profile = Add<UIScreenProfile>(go.transform, "Profile");
        profile.screenName = "Profile";
        profile.popup_profile_actions = Add<UIPopupList>(profile.transform, "popup_profile_actions");
        profile.popup_profile_actions.onChange.Add(new EventDelegate(profile, "HandleDropdownAction"));
        profile.GameInfoSlider = Slider<Profile_SliderItem>(profile.transform, "GameInfoSlider",
            p => p.type = Profile_SliderItem.Type.Stats, p => p.type = Profile_SliderItem.Type.Achievements,
            p => p.type = Profile_SliderItem.Type.History);
        profile.prefab_gamesListItem = Prefab<Profile_GamesListItem>("GamesListItem").gameObject;

        scene.Chat = Add<UIScreenChat>(go.transform, "Chat");
        scene.GameInfo = Add<UIScreenGameInfo>(go.transform, "GameInfo");
        scene.Shop = Add<UIScreenShop>(go.transform, "Shop");
        scene.Statistics = Add<UIScreenStatistics>(go.transform, "Statistics");
        scene.Messages = Add<UIScreenMessages>(go.transform, "Messages");
        scene.PrivateChat = Add<UIScreenPrivateChat>(go.transform, "PrivateChat");
        scene.Contacts = Add<UIScreenContacts>(go.transform, "Contacts");
        main.BonusPage = scene.Bonus = Add<UIScreenBonus>(go.transform, "Bonus");
        MobileLobby(scene);
        MobileSocial(scene);
        MobileProfile(scene);
        go.SetActive(true);
    }
}
