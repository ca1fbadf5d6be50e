// The game side of the scenes: the playing scenes with the in-game GUI, and the game prefabs that
// MainManager starts (the mobile PrebabGames list and the web asset bundles).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>A playing scene while it is being wired: the GUI root (tag "GUI") with its child "GameGUI".</summary>
    public class GameScene
    {
        public GameObject Gui, PanelGames, UIRoot;
        public GameGUI WebGui;
        public GameGuiMobile MobileGui;
    }

    // The in-game GUI of each build (Scenes.GameGui.cs) and each group of games' prefabs (Scenes.*Games.cs).
    static partial void WebGameGui(GameScene scene);
    static partial void MobileGameGui(GameScene scene);
    static partial void CardGames(Dictionary<GlobalData.GAME_TYPE, GameObject> games);
    static partial void MoreCardGames(Dictionary<GlobalData.GAME_TYPE, GameObject> games);
    static partial void BoardGames(Dictionary<GlobalData.GAME_TYPE, GameObject> games);
    static partial void TileGames(Dictionary<GlobalData.GAME_TYPE, GameObject> games);

    static Dictionary<GlobalData.GAME_TYPE, GameObject> _games;

    /// <summary>The game prefabs by type, built once, and the web bundles that hold them; the object names
    /// are those MainManager looks up in the bundles (GetObjectName).</summary>
    public static Dictionary<GlobalData.GAME_TYPE, GameObject> BuildGames()
    {
        if (_games != null) return _games;
        _games = new Dictionary<GlobalData.GAME_TYPE, GameObject>();
        CardGames(_games);
        MoreCardGames(_games);
        BoardGames(_games);
        TileGames(_games);
        RegisterBundles();
        return _games;
    }

    /// <summary>The order of UIScreenManager.PrebabGames that MainManager.GoToPage indexes.</summary>
    static readonly GlobalData.GAME_TYPE[] MobileOrder =
    {
        GlobalData.GAME_TYPE.Chess, GlobalData.GAME_TYPE.ChessGiveaway, GlobalData.GAME_TYPE.Checkers,
        GlobalData.GAME_TYPE.CheckersGiveaway, GlobalData.GAME_TYPE.CheckersTwoSteps, GlobalData.GAME_TYPE.Corners,
        GlobalData.GAME_TYPE.Domino, GlobalData.GAME_TYPE.Mahjong, GlobalData.GAME_TYPE.Backgammon,
        GlobalData.GAME_TYPE.BackgammonShort, GlobalData.GAME_TYPE.Reversi, GlobalData.GAME_TYPE.Belot,
        GlobalData.GAME_TYPE.Bridge, GlobalData.GAME_TYPE.Deberch, GlobalData.GAME_TYPE.FoolClassic,
        GlobalData.GAME_TYPE.FoolTransfer, GlobalData.GAME_TYPE.King, GlobalData.GAME_TYPE.Pineapple,
        GlobalData.GAME_TYPE.Preference, GlobalData.GAME_TYPE.Thousand,
    };

    /// <summary>The mobile list; a game without a prefab here (chess, corners) stays null, as the code checks.</summary>
    static List<GameObject> PrebabGames()
    {
        List<GameObject> list = new List<GameObject>();
        foreach (GlobalData.GAME_TYPE type in MobileOrder)
            list.Add(BuildGames().TryGetValue(type, out GameObject go) ? go : null);
        return list;
    }

    /// <summary>The web build's bundles hold the same prefabs, by the bundle files MainManager downloads.</summary>
    static void RegisterBundles()
    {
        foreach (KeyValuePair<GlobalData.GAME_TYPE, GameObject> game in _games)
        {
            int id = GlobalData.GetGameType(game.Key);
            string bundle = id >= 1 && id <= 6 ? "chesscheckerscorner.unity3d"
                          : id == 7 || id == 8 ? "nards.unity3d"
                          : id == 17 ? "reversi.unity3d"
                          : id == 18 ? "domino.unity3d"
                          : id == 16 ? "mahjong.unity3d"
                          : "cards.unity3d";
            AssetBundle.Register(bundle, game.Value);
        }
    }

    static GameScene PlayingScene(bool mobile)
    {
        GameObject kept = GameObject.FindWithTag("UI Root");
        GameScene scene = new GameScene
        {
            Gui = Inactive("GUI", "GUI"),
            PanelGames = Inactive("panelGames", "panelGames"),
            // The web build's menu UI Root stays through the game (the menu comes back after it); the
            // mobile menu's root is not tagged, so the playing scene brings its own.
            UIRoot = kept ?? Inactive("UI Root", "UI Root"),
        };
        List<Transform> menuParts = scene.UIRoot.transform.Cast<Transform>().ToList();
        if (scene.UIRoot.GetComponents<UIRoot>().Length == 0) scene.UIRoot.AddComponent<UIRoot>();
        GameObject gameGui = Node(scene.Gui.transform, "GameGUI", "GameGUI");
        if (mobile)
        {
            scene.MobileGui = gameGui.AddComponent<GameGuiMobile>();
            MobileGameGui(scene);
        }
        else
        {
            scene.WebGui = gameGui.AddComponent<GameGUI>();
            WebGameGui(scene);
        }
        // The game's parts on the menu's kept UI Root go with this scene.
        if (kept != null)
            foreach (Transform part in scene.UIRoot.transform)
                if (!menuParts.Contains(part)) _sceneParts.Add(part.gameObject);
        foreach (GameObject root in new[] { scene.UIRoot, scene.PanelGames, scene.Gui }) root.SetActive(true);
        return scene;
    }
}
