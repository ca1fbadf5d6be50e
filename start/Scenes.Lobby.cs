// The lobby part of the menu scenes: on the web build the games list, the preload and tables pages,
// tournaments, the footer people list and the settings; on the mobile build the game info screen.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>Builders and names of this part (nested, so that they stay apart from the other parts').</summary>
    static class Lobby
    {
        /// <summary>Game ids of the web list's two tabs; MainMenuPage counts 1-8 and 16-18 as board games.</summary>
        public static readonly int[] BoardGames = { 1, 2, 3, 4, 5, 6, 7, 8, 16, 17, 18 };
        public static readonly int[] CardGames = { 9, 10, 11, 12, 13, 14, 15, 19, 20 };

        /// <summary>The rules pages of MainMenuPage.OpenRules, by the names it looks for.</summary>
        public static readonly string[] RulesPages =
        {
            "Chess", "ChessGiveaway", "Checkers", "CheckersGiveaway", "CheckersTwoSteps", "Corners", "NardsShort", "NardsLong",
            "FoolClassic", "FoolTransfer", "Deberch", "Belot", "Bridge", "Thousand", "King", "Mahjong", "Reversi", "Domino", "Preferance",
        };

        /// <summary>TablesPage's per-game settings panels, each with the time inputs that AddTable reads.</summary>
        public static readonly string[] TableSettings =
        {
            "chessGame", "cornerGame", "nardsShot", "nardsLong", "mahjongGame", "dominoGame", "pineapple", "foolClasicGame",
            "foolTransferGame", "bridgeGame", "kingGame", "thousandGame", "deberchGame", "belotGame", "preferanceGame",
        };

        public static GameObject Off(Transform parent, string name)
        {
            GameObject go = Node(parent, name);
            go.SetActive(false);
            return go;
        }

        /// <summary>A tween that waits to be played and calls the page's finish handler, as the inspector wires it.</summary>
        public static void Tween<T>(GameObject go, MonoBehaviour page, string onFinished) where T : UITweener
        {
            T tween = go.AddComponent<T>();
            tween.enabled = false;
            tween.onFinished.Add(new EventDelegate(page, onFinished));
        }

        /// <summary>A button whose click calls page.method with the button itself.</summary>
        public static UIButton Button(Transform parent, string name, MonoBehaviour page, string method)
        {
            UIButton button = Add<UIButton>(parent, name);
            button.gameObject.AddComponent<UISprite>();
            EventDelegate click = new EventDelegate(page, method);
            if (click.parameters.Length > 0) click.parameters[0] = new EventDelegate.Parameter(button, null);
            button.onClick.Add(click);
            return button;
        }

        public static List<GameObject> GameTiles(Transform parent, int[] ids, UILabel[] counts)
        {
            List<GameObject> tiles = new List<GameObject>();
            foreach (int id in ids)
            {
                GameObject tile = Node(parent, id.ToString());
                tile.AddComponent<TweenScale>();
                counts[id - 1] = Add<UILabel>(tile.transform, "players");
                tiles.Add(tile);
            }
            return tiles;
        }

        /// <summary>The tables panel: the random game tab with its seats and bet, the tables tab with its list,
        /// the tournament and journal tabs, and the free-chips notice.</summary>
        public static void WebTables(TablesPage tables, Transform panels)
        {
            tables.panelTables = Off(panels, "panelTables");
            Transform panel = tables.panelTables.transform;
            Tween<TweenPosition>(tables.panelTables, tables, "FinishTableTween");
            tables.tabNewGame = Node(panel, "tabNewGame").transform;
            Off(tables.tabNewGame, "btnCansel");
            tables.randomGame = Node(tables.tabNewGame, "randomGame").transform;
            tables.randomGame.gameObject.AddComponent<TweenScale>();
            // The seat marks are off until SetNumPlayers turns on those of the game's seats.
            foreach (string seat in new[] { "Pl_02", "Pl_03", "Pl_04" }) Off(Node(tables.randomGame, seat).transform, "select");
            Off(tables.randomGame, "imageFind");
            Off(tables.randomGame, "txt");
            tables.txtRandomTimer = Add<UILabel>(tables.randomGame, "txtRandomTimer");
            tables.txtRandomTimer.gameObject.SetActive(false);
            tables._bet = Node(tables.tabNewGame, "bet");
            tables._BetScrollBar = Add<UIScrollBar>(tables._bet.transform, "scrollBar");
            tables._BetScrollBar.onChange.Add(new EventDelegate(tables, "BetChange"));
            tables._betTxt = Add<UILabel>(tables._bet.transform, "txt");
            tables._betTxt.text = "100";
            foreach (string name in TableSettings)
            {
                Transform game = Off(panel, name).transform;
                Transform back = Node(Node(game, "btnConventions").transform, "back").transform;
                foreach (string input in new[] { "chatTxt", "txtTime", "txtMaxTime", "txtTimeR", "txtTimeGrap", "txtTimeHouse" })
                    Add<UIInput>(back, input).value = "30";
                typeof(TablesPage).GetField(name).SetValue(tables, game);
            }
            tables.tab01 = Node(panel, "tab01");
            tables.tab02 = Node(panel, "tab02");
            tables.tab03 = Node(panel, "tab03");
            tables.tab04 = Node(panel, "tab04");
            tables._tableScroll = Add<UIScrollView>(tables.tab02.transform, "tables");
            tables._tableGride = Add<UIGrid>(tables._tableScroll.transform, "grid");
            Node(Node(tables.tab02.transform, "backTables").transform, "panelScrollTables").AddComponent<BoxCollider>();
            tables.ico01 = Node(panel, "ico01");
            tables.ico02 = Node(panel, "ico02");
            tables.ico03 = Node(panel, "ico03");
            tables.ico04 = Node(panel, "ico04");
            tables.trNoEnergy = Off(panel, "trNoEnergy").transform;
            tables._txtFishkaFree = Add<UILabel>(tables.trNoEnergy, "txt");

            // A table row (selected by a click on it): its button, the bet, and four seats with login and avatar.
            GameObject row = tables._tableItemPrefab = Prefab<UIWidget>("TableItem").gameObject;
            row.AddComponent<Events>();
            Add<Events>(row.transform, "btn").trShow = row.transform;
            Off(row.transform, "selection");
            Off(row.transform, "icoBet");
            for (int seat = 0; seat < 4; seat++) Add<UITexture>(Node(row.transform, seat.ToString()).transform, "ava");
        }

        /// <summary>Tournaments: the news column, the list with its expanding rows, and the tournament page with
        /// the 4- and 8-player brackets and the win/loss notice.</summary>
        public static void WebTournaments(Transform ui, PreLoadGame preload)
        {
            newsTournament news = Add<newsTournament>(ui, "newsTournament");
            news._ItemPrefab = Prefab<UIWidget>("NewsItem").gameObject;

            TournamentList list = Add<TournamentList>(ui, "TournamentList");
            list._grideSmart = Add<UISmartGrid>(list.transform, "grid");
            list.itemTnmInList = Prefab<UIWidget>("TournamentItem").gameObject;
            list.itemTournament = TournamentDetail("TournamentFull", true);
            list.itemTournament.AddComponent<TweenScale>();

            TournamentPage page = preload._tourPage = Add<TournamentPage>(ui, "TournamentPage");
            page._itemDescTour = TournamentDetail("TournamentDesc", false);
            page.trInTournament = Off(page.transform, "trInTournament").transform;
            foreach (int size in new[] { 4, 8 })
            {
                Transform bracket = Off(page.trInTournament, "tour_" + size).transform;
                for (int seat = 1; seat < size; seat++)
                    foreach (string side in new[] { "pl_left_0", "pl_right_0" })
                    {
                        InfoId place = Add<InfoId>(bracket, side + seat);
                        place._itemAva = Add<UITexture>(place.transform, "ava").gameObject;
                    }
            }
            page.modalWinLoss = Off(page.transform, "modalWinLoss");
        }

        /// <summary>A tournament's details: its register button and its enter button carry Events, which read
        /// the tournament from the row's name.</summary>
        public static GameObject TournamentDetail(string name, bool enterShown)
        {
            GameObject item = Prefab<UIWidget>(name).gameObject;
            Add<Events>(item.transform, "btnRegistration");
            Add<Events>(item.transform, "btnEnter").gameObject.SetActive(enterShown);
            return item;
        }

        /// <summary>The footer people list: its tabs, each (but the rating tab) with an all/online filter.</summary>
        public static void WebPeople(DownListOnMainPage down, ChatPage chat, PreLoadGame preload)
        {
            down._chatPage = chat;
            down._preLoadPage = preload;
            down._ItemPrefab = Prefab<UIWidget>("PeopleItem").gameObject;
            down.btnDown01 = Add<UIButton>(down.transform, "btnDown01");
            down.btnDown02 = Add<UIButton>(down.transform, "btnDown02");
            down.btnDown03 = Add<UIButton>(down.transform, "btnDown03");
            down.btnDown04 = Add<UIButton>(down.transform, "btnDown04");
            down.btnDown05 = Add<UIButton>(down.transform, "btnDown05");
            down.btnDown06 = Add<UIButton>(down.transform, "btnDown06");
            foreach (UIButton tab in new[] { down.btnDown01, down.btnDown02, down.btnDown03, down.btnDown05, down.btnDown06 })
                foreach (string filter in new[] { "all", "online" })
                    Button(tab.transform, filter, down, "AllOrOnline");
        }
    }

    static partial void WebLobby(WebScene scene)
    {
        // The menu lives on through a web game: WebPrepareGameScene and WebRestoreFromGame use its panels and pages.
        foreach (GameObject root in new[] { scene.Menu, scene.UIRoot, scene.Panels, scene.Gui })
            root.AddComponent<DontDestroyObject>();
        Transform ui = scene.UIRoot.transform, panels = scene.Panels.transform;
        MainMenuPage menu = scene.MainMenu;

        // The games list: a tile per game (named by its id, as OnClickGame takes it) with its player count.
        GameObject list = Node(Node(panels, "panelGame").transform, "listGames");
        menu._listGames = list;
        menu._cardGames = Node(list.transform, "cardGames");
        menu._tableGames = Node(list.transform, "tableGames");
        UILabel[] counts = new UILabel[20];
        menu._gameCards = Lobby.GameTiles(menu._cardGames.transform, Lobby.CardGames, counts);
        menu._gameBoard = Lobby.GameTiles(menu._tableGames.transform, Lobby.BoardGames, counts);
        menu._txtNumPlayers = new List<UILabel>(counts);
        menu._modalHelp = Lobby.Off(menu.transform, "modalHelp");
        Lobby.Tween<TweenPosition>(menu._modalHelp, menu, "FinishTweenPosHelp");
        menu._modalRules = Lobby.Off(menu.transform, "modalRules");
        Lobby.Tween<TweenPosition>(menu._modalRules, menu, "FinishTweenPosRules");
        Transform rules = Node(menu._modalRules.transform, "Games").transform;
        foreach (string page in Lobby.RulesPages) Node(rules, page);

        // The preload page of the chosen game (Events reach it as "UI Root/PreloadGame").
        PreLoadGame preload = menu._preLoader = Add<PreLoadGame>(ui, "PreloadGame");
        preload._listGames = list;
        preload.panelPreload = menu.panelPreload = Lobby.Off(panels, "panelPreload");
        Transform pp = preload.panelPreload.transform;
        preload.trBtnRandom = Node(pp, "btnRandom").transform;
        preload.trBtnChampionat = Node(pp, "btnChampionat").transform;
        preload.trBtnTurnaments = Node(pp, "btnTurnaments").transform;
        preload.trBtnTables = Node(pp, "btnTables").transform;
        preload.imgGameType = Add<UISprite>(pp, "imgGameType").transform;
        preload.trLevels = Node(pp, "levels").transform;

        Lobby.WebTables(Add<TablesPage>(ui, "TablesPage"), panels);
        Lobby.WebTournaments(ui, preload);
        Lobby.WebPeople(Add<DownListOnMainPage>(panels, "panelDown"), scene.Chat, preload);

        SettingPage settings = Add<SettingPage>(ui, "SettingPage");
        settings.trPanel = Lobby.Off(settings.transform, "trPanel").transform;
        Lobby.Tween<TweenPosition>(settings.trPanel.gameObject, settings, "TweenPosFinish");
        UpPage up = scene.Up;
        Transform screen = Node(up.transform, "wSoundMusicScreen").transform;
        up._sprResize = Lobby.Button(screen, "btnResize", up, "Resize");
        up._btnSound = Lobby.Button(screen, "btnSound", up, "SoundToggle");
        up._btnMusic = Lobby.Button(screen, "btnMusic", up, "MusicToggle");
    }

    static partial void MobileLobby(MobileScene scene)
    {
        UIScreenGameInfo info = scene.GameInfo;
        info.screenName = "GameInfo";
        info.sliderGameModes = Slider<GameInfo_GameType>(info.transform, "sliderGameModes",
            p => { p.name = "random"; p.type = GameInfo_GameType.Type.Random; },
            p => { p.name = "table"; p.type = GameInfo_GameType.Type.Table; },
            p => { p.name = "tournament"; p.type = GameInfo_GameType.Type.Tournament; });
        info.sliderPlayerAmount = Slider<GameInfo_Opponents>(Node(info.transform, "playerAmount").transform, "slider",
            p => p.opponentsCount = 1, p => p.opponentsCount = 2, p => p.opponentsCount = 3);
        info._opponentsAmount = info.sliderPlayerAmount.items.ConvertAll(item => (GameInfo_Opponents)item);

        info.middlePanel = Node(info.transform, "middlePanel").transform;
        Transform table = Node(info.middlePanel, "GameTable").transform;
        info.GamesTableWrapper = Node(table, "GamesTableWrapper");
        info.tableItems_grid = Add<UIGrid>(info.GamesTableWrapper.transform, "grid");
        Lobby.Off(table, "CreatingTable");
        Add<UIPanel>(info.middlePanel, "GameRandom");
        info.downPanel = Lobby.Off(info.transform, "downPanel").transform;
        info.InfoAccPro = Lobby.Off(info.transform, "InfoAccPro");
        info._panelNoErergy = Lobby.Off(info.transform, "panelNoEnergy");
        info._txtFishkaFree = Add<UILabel>(info._panelNoErergy.transform, "txt");
        info._BetScrollBar = Add<UIScrollBar>(info.transform, "_BetScrollBar");
        info._BetScrollBar.onChange.Add(new EventDelegate(info, "SetBet"));
        info._betTxt = Add<UILabel>(info.transform, "_betTxt");
        info._betTxt.text = "100";

        // A table row: number, bet or bot mark, the seats of a 2-, 3- or 4-player table (each avatar's
        // texture named by the player it shows, "0" when empty), and the play button. TablesInfo asks every
        // group for four avatars: those past the table's size are there but draw nothing.
        GameObject row = info.prefab_TableItem = Prefab<UIWidget>("TableItem").gameObject;
        Transform rowInfo = Node(row.transform, "info").transform;
        for (int size = 2; size <= 4; size++)
        {
            Transform seats = Node(rowInfo, "Players" + size).transform;
            for (int seat = 1; seat <= 4; seat++) Add<UITexture>(Node(seats, "avatar" + seat).transform, "0").enabled = seat <= size;
        }
        Add<UIButton>(row.transform, "btn_play");
    }
}
