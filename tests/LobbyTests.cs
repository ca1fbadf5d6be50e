/*
 * Drives the lobby screens of the web and mobile builds through the PlayerTest harness. Each test
 * boots a build, either with a session hash or by signing in with mail and password. It then runs
 * scripted commands through Do (click, call, type, wait in seconds) and checks the shown texts,
 * the MainManager and NetworkManager state, and the requests the server wrote to the shared log.
 * Table rows are found by the table id in their names, and sent requests by filtering the log
 * lines that start with "server: ". Expected counts, labels and ids come from the seeded server
 * data, so a changed seed changes them. Tests that count polls read the log before and after a
 * wait and compare the difference.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The lobby jobs of both builds: the games list, random games, tables, tournaments, the footer
/// people list, settings, and starting and leaving a game.</summary>
public class LobbyTests : PlayerTest
{
    /// <summary>
    /// Widget paths of both builds; NewGame, WebGrid and MobileGrid are built from their parent
    /// paths, so a moved panel is renamed in one place.
    /// </summary>
    const string Preload = "UI_RootPanels/panelPreload", Tables = "UI_RootPanels/panelTables", WebGrid = Tables + "/tab02/tables/grid",
        NewGame = Tables + "/tabNewGame", TablesPage = "UI Root/TablesPage", Tournaments = "UI Root/TournamentList/grid",
        Info = "UI Root/GameInfo", MobileGrid = Info + "/middlePanel/GameTable/GamesTableWrapper/grid";

    /// <summary>
    /// Looked up by name on every read, so it returns whichever MainManager exists at that moment,
    /// including after a scene change.
    /// </summary>
    static MainManager Manager { get { return Commands.Find("MainManager").GetComponent<MainManager>(); } }

    /// <summary>Whether the game info screen's banner is on screen.</summary>
    static bool AdShown { get { return Host.Roots().Single(r => r.name.StartsWith("GoogleMobileAdBanner")).GetComponent<GoogleMobileAdBanner>().IsOnScreen; } }

    /// <summary>The server's log line of each request, in order, that contains the text.</summary>
    string[] Sent(string request) { return Log.ToString().Split('\n').Where(l => l.StartsWith("server: ") && l.Contains(request)).ToArray(); }

    /// <summary>The id of the table the player has created.</summary>
    string Created() { return Sent("stols/create").Last().Split(',').Last().Trim(); }

    /// <summary>The path of a table row, found by its table id (the row's name starts with the list's count).</summary>
    static string Row(string grid, string tableId)
    {
        // A row's name is comma-separated and its second field is the table id, e.g. a row named
        // "1,12,..." matches "12".
        foreach (Transform row in Commands.Find(grid).transform)
            if (row.name.Split(',')[1] == tableId) return grid + "/" + row.name;
        // Null when no row matches, which the tests use with Assert.Null to prove a left table is
        // gone from the list.
        return null;
    }

    /// <summary>
    /// Boots the web build with the given session and opens the tables page of game type id; the
    /// 2.5 s wait lets the first table list arrive.
    /// </summary>
    void WebGame(int id, string webHash = "hash_tester")
    {
        // The default session is the one whose requests the tests match as hash=hash_tester.
        Boot(false, webHash);
        Do("wait 3", "call MainMenu MainMenuPage.OnClickGame " + id, "wait 2.5");
    }

    /// <summary>
    /// Signs in on the mobile build and opens the game info screen of a roulette item picked by its
    /// label; tableGames first switches the roulette to the table games.
    /// </summary>
    void MobileGameInfo(string mail, string password, bool tableGames = false)
    {
        Boot(true);
        Do("call UI Root/Loader UIScreenLoader.EnterMail " + mail, "call UI Root/Loader UIScreenLoader.EnterPass " + password,
           "call UI Root/Loader UIScreenLoader.TryEnter", "wait 4");
        // Without this click the roulette holds the card games, and the table-game label would not
        // be found.
        if (tableGames) Do("click UI Root/Main/btnTable", "wait 1");
        Do("click " + Roulette(tableGames ? "Шахматы" : "Дурак\nклассический"), "wait 2");
    }

    /// <summary>
    /// Checks both which game the manager runs and how the player entered it (player, guest or
    /// history).
    /// </summary>
    void AssertGameStarted(GlobalData.GAME_TYPE type, BaseGame.ENTER_STATUS status)
    {
        Assert.Equal(type, Manager._game);
        Assert.Equal(status, Manager._baseGame.enterStatus);
    }

    // ------------------------------------------------------------------ web build

    [Fact]
    public void GamesListShowsPlayersPerGameAndPerCategory()
    {
        Boot(false);
        Do("wait 5");
        // Per-game player counts on the cards come from the server's counts for each game type.
        Assert.Equal("7", Text("UI_RootPanels/panelGame/listGames/cardGames/9/players"));
        Assert.Equal("6", Text("UI_RootPanels/panelGame/listGames/tableGames/18/players"));
        // The two category totals of the main menu, card games then table games.
        Assert.Equal(new[] { "13", "17" }, new[] { Text("MainMenu/_txtPlsCards"), Text("MainMenu/_txtPlsDesc") });
    }

    [Fact]
    public void ChoosingAGameOpensItsPreloadPageUntilTheListIsShownAgain()
    {
        Boot(false);
        // The card list is shown before the game is chosen, as a player would reach it.
        Do("wait 3", "call MainMenu MainMenuPage.ShowCardsGame", "call MainMenu MainMenuPage.OnClickGame 9", "wait 2.5");
        Assert.False(Shown("UI_RootPanels/panelGame/listGames"));
        Assert.Equal(new[] { "Дурак классический", "7 - игроков", "5", "30 / 120" }, new[] { Text(Preload + "/imgGameType/txtType"),
            Text(Preload + "/imgGameType/playersTXT"), Text(Preload + "/levels/backLvl/txt"), Text(Preload + "/levels/imgLevel/txtLevel") });
        Assert.Equal(48, Commands.Find(Preload + "/levels/imgLevel/level").GetComponent<UISprite>().width);
        Assert.Equal(2, Commands.Find(WebGrid).transform.childCount);

        // Counts the table-list polls so far; the count must not grow once the games list is shown
        // again, which proves the poll stopped.
        int polls = Sent("stols/list").Length;
        Do("call MainMenu MainMenuPage.ShowGamesList", "wait 2.5");
        Assert.True(Shown("UI_RootPanels/panelGame/listGames/cardGames"));
        Assert.False(Shown(Preload));
        Assert.Equal(polls, Sent("stols/list").Length);
    }

    [Fact]
    public void RandomGameWithBetAndSeatsStartsTheChosenGame()
    {
        WebGame(9);
        // The bet scroll bar at 0.1 gives a bet of 250, and choosing Pl_03 asks for three players;
        // both show in the request as chips=250 cp=3.
        Do("call " + TablesPage + " TablesPage.OpenRandomTab", "call " + NewGame + "/bet/scrollBar UIScrollBar.set_value 0.1",
           "call " + TablesPage + " TablesPage.OnClickRandomGameAva Pl_03", "call " + TablesPage + " TablesPage.RunRandomGame");
        Assert.Equal("250", Text(NewGame + "/bet/txt"));
        Assert.True(Shown(NewGame + "/randomGame/Pl_03/select"));
        Assert.True(Shown(NewGame + "/btnCansel"));
        Do("wait 3");
        // Only the first games_go line is read: one search is started.
        Assert.Contains("tid=9 cp=3 chips=250 -> ok", Sent("games_go")[0]);
        AssertGameStarted(GlobalData.GAME_TYPE.FoolClassic, BaseGame.ENTER_STATUS.Player);
        Assert.False(Shown(Preload));
    }

    [Fact]
    public void CancelledSearchOffersPlayAgainAndABetOverTheChipsShowsTheirCountdown()
    {
        // Uses the test1 session, whose chips are too few for the larger bet below.
        WebGame(9, "test1");
        Do("call " + TablesPage + " TablesPage.OpenRandomTab", "call " + TablesPage + " TablesPage.RunRandomGame",
           "call " + TablesPage + " TablesPage.CanselRandomGame", "wait 0.5");
        Assert.True(Shown(NewGame + "/btnRun"));
        // Cancelling the search sends games_exit exactly once, and the run button comes back.
        Assert.Single(Sent("games_exit"));

        // At 0.3 the bet is 2.5k; the server answers energy_low and the countdown to the free
        // chips is shown.
        Do("call " + NewGame + "/bet/scrollBar UIScrollBar.set_value 0.3", "call " + TablesPage + " TablesPage.RunRandomGame", "wait 1.5");
        Assert.Contains("chips=2.5k -> energy_low", Sent("games_go")[1]);
        // The countdown reads hours, minutes and seconds, e.g. 01:05:42.
        Assert.Matches(new Regex(@"^01:0\d:\d\d$"), Text(Tables + "/trNoEnergy/txt"));
        Assert.True(Shown(NewGame + "/btnRun"));
    }

    [Fact]
    public void TablesListShowsSeatsAndLetsThePlayerCreateAndLeaveATable()
    {
        WebGame(9);
        Do("call " + TablesPage + " TablesPage.OpenTables", "wait 2.5");
        // Table 12 has one free seat and table 13 is full, so one offers to sit and the other to
        // watch.
        string free = Row(WebGrid, "12"), full = Row(WebGrid, "13");
        Assert.Equal(new[] { "1/2", "Ivan", "пусто", "Сесть" }, new[] { Text(free + "/txtPlayers"), Text(free + "/0/login"),
            Text(free + "/1/login"), Text(free + "/btn/txt") });
        Assert.Equal(new[] { "Смотреть", "500", "Oleg" }, new[] { Text(full + "/btn/txt"), Text(full + "/numBet"), Text(full + "/1/login") });

        // NewTable followed by RunRandomGame creates a table; Created reads its id from the last
        // field of the last stols/create log line.
        Do("call " + TablesPage + " TablesPage.NewTable", "call " + TablesPage + " TablesPage.RunRandomGame", "wait 2.5");
        string mine = Row(WebGrid, Created());
        Assert.Equal(new[] { "Tester", "Встать", "100" }, new[] { Text(mine + "/0/login"), Text(mine + "/btn/txt"), Text(mine + "/numBet") });
        // While the player sits at his own table, the sit button of the other tables is hidden.
        Assert.False(Shown(free + "/btn"));

        // Standing up removes the created table from the list and brings the new-table button
        // back.
        Do("call " + mine + "/btn Events.TableBtn Встать", "wait 2.5");
        Assert.Null(Row(WebGrid, Created()));
        Assert.Equal("Сесть", Text(Row(WebGrid, "12") + "/btn/txt"));
        Assert.True(Shown(Tables + "/tab02/btnNewTable"));
    }

    [Fact]
    public void SwitchingToAnotherTableLeavesTheFirstAndStartsTheGameWhenItFills()
    {
        WebGame(9);
        Do("call " + TablesPage + " TablesPage.OpenTables", "call " + TablesPage + " TablesPage.NewTable",
           "call " + TablesPage + " TablesPage.RunRandomGame", "wait 2.5");
        // Sitting at table 12 while at his own table leaves the own table first (stols/exit), then
        // adds him to 12, which fills it and starts the game.
        Do("call " + Row(WebGrid, "12") + "/btn Events.TableBtn Сесть", "wait 2");
        Assert.Contains("sid=" + Created() + " -> ok", Sent("stols/exit")[0]);
        Assert.Contains("sid=12 -> ok", Sent("stols/add")[0]);
        AssertGameStarted(GlobalData.GAME_TYPE.FoolClassic, BaseGame.ENTER_STATUS.Player);
    }

    [Fact]
    public void WatchingAFullTableEntersItsGameAsAGuest()
    {
        WebGame(9);
        // A full table offers watching only; its game id 77 comes back in init_guest and is kept
        // in game_ss_idnt.
        Do("call " + TablesPage + " TablesPage.OpenTables", "wait 2.5", "call " + Row(WebGrid, "13") + "/btn Events.TableBtn Смотреть", "wait 1");
        Assert.Contains("gid=77", Sent("init_guest")[0]);
        Assert.Equal(77, GlobalData.game_ss_idnt);
        AssertGameStarted(GlobalData.GAME_TYPE.FoolClassic, BaseGame.ENTER_STATUS.Guest);
    }

    [Fact]
    public void TournamentsOfEachGameAreListedWithDetailsOnAClick()
    {
        Boot(false);
        // Tournament rows are named "id,gameType,max,registered", so "7,9,4,3" shows 3 of 4 places
        // taken.
        Do("wait 5", "call UI Root/TournamentList TournamentList.ShowTournamentDetail 7,9,4,3", "wait 0.5");
        Assert.Equal("Турнир по дураку на 8х", Text("UI Root/newsTournament/_tableGride/8,9,8,1/txtTourn"));
        Assert.Equal("Турнир по домино на 4х", Text("UI Root/newsTournament/_tableGride/10,18,4,4/txtTourn"));
        Assert.Equal(new[] { "Турнир по дураку", "3/4" }, new[] { Text(Tournaments + "/7,9,4,3/txtNameTour"), Text(Tournaments + "/7,9,4,3/txtNumPls") });
        Assert.Equal("3/4", Text(Tournaments + "/7,9,4,3/full/btnEnter/txtPlsReg"));
        Assert.Equal(4, Commands.Find(Tournaments).transform.childCount);
    }

    [Fact]
    public void RegisteringAndWithdrawingChangeTheButtonAndTheCount()
    {
        Boot(false);
        Do("wait 5", "call UI Root/TournamentList TournamentList.ShowTournamentDetail 8,9,8,1", "wait 0.5",
           "call " + Tournaments + "/8,9,8,1/full/btnRegistration Events.TournGoOn 1", "wait 1");
        // After registering, the row of tournament 8 is renamed from 8,9,8,1 to 8,9,8,2, so the
        // later paths use the new name.
        Assert.Equal(new[] { "Отказаться", "2/8" }, new[] { Text(Tournaments + "/8,9,8,2/full/btnRegistration/txt"), Text(Tournaments + "/8,9,8,2/txtNumPls") });
        // The manager keeps the id of the tournament the player is registered in, and -1 when
        // there is none.
        Assert.Equal(8, Manager._tournIdSitAndPlay);

        // A second click on the same button withdraws, and the row name and count go back to one
        // player.
        Do("call " + Tournaments + "/8,9,8,2/full/btnRegistration Events.TournGoOn 1", "wait 1");
        Assert.Equal(new[] { "Регистрация", "1/8" }, new[] { Text(Tournaments + "/8,9,8,1/full/btnRegistration/txt"), Text(Tournaments + "/8,9,8,1/txtNumPls") });
        Assert.Equal(-1, Manager._tournIdSitAndPlay);
    }

    [Fact]
    public void RegisteringInAnotherTournamentWithdrawsFromTheFirst()
    {
        Boot(false);
        Do("wait 5", "call UI Root/TournamentList TournamentList.ShowTournamentDetail 8,9,8,1", "wait 0.5",
           "call " + Tournaments + "/8,9,8,1/full/btnRegistration Events.TournGoOn 1", "wait 1",
           "call UI Root/TournamentList TournamentList.ShowTournamentDetail 7,9,4,3", "wait 0.5",
           "call " + Tournaments + "/7,9,4,3/full/btnRegistration Events.TournGoOn 1", "wait 2");
        // Registering for tournament 7 while in 8 sends exactly one tournaments/exit, for 8,
        // before the go request for 7.
        Assert.Contains("tid=8 -> ok", Sent("tournaments/exit").Single());
        Assert.Contains("go tid=7 hash=hash_tester -> ok", Sent("tournaments/go").Last());
    }

    [Fact]
    public void OpeningTheTournamentTabAgainListsItsTournamentsFromTheTop()
    {
        WebGame(9);
        // The tournament tab is opened twice; the second opening must list the same three
        // tournaments again with the list scrolled to the top.
        Do("wait 3", "call " + TablesPage + " TablesPage.OpenTab ico01", "wait 0.5", "call " + TablesPage + " TablesPage.OpenTab ico01", "wait 0.5");
        Transform grid = Commands.Find("UI Root/TournamentPage/tourGrid").transform;
        Assert.Equal(new[] { "7,9,4,3", "8,9,8,1", "11,9,4,2" }, grid.Cast<Transform>().Select(r => r.name).ToArray());
        Assert.Equal(0f, grid.GetChild(0).localPosition.y);
    }

    [Fact]
    public void ATournamentThatFillsStartsItsGame()
    {
        Boot(false);
        // Tournament 7 holds 3 of 4 players, so this registration fills it and the check request
        // leads into the game.
        Do("wait 5", "call UI Root/TournamentList TournamentList.ShowTournamentDetail 7,9,4,3", "wait 0.5",
           "call " + Tournaments + "/7,9,4,3/full/btnRegistration Events.TournGoOn 1", "wait 3");
        Assert.Contains("tid=7 -> ok", Sent("tournaments/check")[0]);
        AssertGameStarted(GlobalData.GAME_TYPE.FoolClassic, BaseGame.ENTER_STATUS.Player);
    }

    [Fact]
    public void AFinishedTournamentShowsItsResultAndEndsTheRegistration()
    {
        Boot(false);
        // Tournament 11 is already over, so the registration click leads to the result instead.
        Do("wait 5", "call UI Root/TournamentList TournamentList.ShowTournamentDetail 11,9,4,2", "wait 0.5",
           "call " + Tournaments + "/11,9,4,2/full/btnRegistration Events.TournGoOn 1", "wait 0.5");
        // The bracket's header names the winner (12): the player (1) has not won.
        Assert.False(Shown("UI Root/TournamentPage/modalWinLoss"));
        // The result modal appears only after the extra wait, and the registration is cleared
        // (-1).
        Do("wait 2");
        Assert.Equal("Поражение!", Text("UI Root/TournamentPage/modalWinLoss/txtOnLogo"));
        Assert.Equal(-1, Manager._tournIdSitAndPlay);
    }

    [Fact]
    public void TheBracketShowsTheRegisteredPlayers()
    {
        Boot(false);
        Do("wait 5", "call UI Root/TournamentList TournamentList.ShowTournamentDetail 7,9,4,3", "wait 0.5",
           "call " + Tournaments + "/7,9,4,3/full/btnEnter Events.TournLookOnTable 1", "wait 0.5");
        // A tournament of four uses the bracket for four; the bracket for eight stays hidden.
        const string bracket = "UI Root/TournamentPage/trInTournament/tour_4/";
        Assert.Equal(new[] { "Ivan Petrov", "Anna", "Oleg" }, new[] { Text(bracket + "pl_left_02/loginTXT"),
            Text(bracket + "pl_left_03/loginTXT"), Text(bracket + "pl_right_02/loginTXT") });
        // The avatar texture loaded for a bracket seat is 50 pixels wide.
        Assert.Equal(50, Commands.Find(bracket + "pl_left_02/3").GetComponent<UITexture>().mainTexture.width);
        Assert.False(Shown("UI Root/TournamentPage/trInTournament/tour_8"));
    }

    [Fact]
    public void FooterListsThePeopleOfEachTabAllOrOnline()
    {
        // The footer lists people per tab: the default tab, the btnDown05 tab, and the online
        // filter of a tab.
        const string down = "UI_RootPanels/panelDown";
        Boot(false);
        Do("wait 2");
        Assert.Contains("Tester", People(down));
        Assert.DoesNotContain("Guest", People(down));
        Do("call " + down + " DownListOnMainPage.onClickDownList btnDown05", "wait 1");
        Assert.Contains("Guest", People(down));
        Assert.DoesNotContain("Tester", People(down));
        // The online toggle narrows the tab's list and switches the toggle's sprite to plashka_06.
        Do("click " + down + "/btnDown05/online", "wait 1");
        Assert.Contains("Anna", People(down));
        Assert.DoesNotContain("Guest", People(down));
        Assert.Equal("plashka_06", Commands.Find(down + "/btnDown05/online").GetComponent<UISprite>().spriteName);
    }

    /// <summary>
    /// Reads the first label of each footer row, which holds the person's name.
    /// </summary>
    static string[] People(string down)
    {
        return Commands.Find(down + "/_tableGride").transform.Cast<Transform>().Select(t => t.GetComponentInChildren<UILabel>().text).ToArray();
    }

    [Fact]
    public void SettingsAreReadAtStartAndEachChangeIsSaved()
    {
        // The settings page, and the sound and music buttons of the top panel.
        const string settings = "UI Root/SettingPage", up = "GuiMenuController/UpPanel/wSoundMusicScreen";
        Boot(false);
        Do("wait 2", "call " + settings + " SettingPage.OnOpen", "wait 1.5");
        Assert.True(Shown(settings + "/trPanel/tab01"));
        Assert.Equal("btnSoundOn", Commands.Find(up + "/btnSound").GetComponent<UISprite>().spriteName);

        // With the server's "help;view;music;sound" order, the sound click sets the fourth field
        // to 0 and SetView3D then sets the second to 1. Each change sends its own user_params_set.
        Do("click " + up + "/btnSound", "call " + settings + " SettingPage.SetView3D", "call " + settings + " SettingPage.SetCardsType backDolphin",
           "call " + settings + " SettingPage.OnClose", "wait 1.5");
        Assert.Equal("btnSoundOff", Commands.Find(up + "/btnSound").GetComponent<UISprite>().spriteName);
        Assert.Equal(new[] { "value=1;0;1;0 -> ok", "value=1;1;1;0 -> ok" }, Sent("user_params_set").Select(l => l.Substring(l.IndexOf("value="))));
        Assert.True(GlobalData.showAs2D);
        // The chosen card back is saved locally under CardType and not sent to the server.
        Assert.Equal(1, PlayerPrefs.GetInt("CardType"));
        Assert.False(Shown(settings + "/trPanel"));
    }

    [Fact]
    public void AFirstTimePlayerGetsTheDefaultSettingsAndTheTutorial()
    {
        Boot(false, "test1");
        Do("wait 2");
        // The account has no saved settings yet, so exactly one user_params_set carries the
        // defaults "0;0;1;1" and the tutorial opens.
        Assert.Contains("value=0;0;1;1 -> ok", Sent("user_params_set").Single());
        Assert.True(Shown("UI Root/TutorialPage/trPanel"));
    }

    [Fact]
    public void HelpAndRulesOpenAndCloseAndTheScreenCanBeSavedOrEnlarged()
    {
        Boot(false);
        // Game 17 is chosen first, so the rules modal shows only that game's rules page.
        Do("wait 2", "call MainMenu MainMenuPage.OnClickGame 17", "call MainMenu MainMenuPage.OpenRules", "call MainMenu MainMenuPage.OpenHelp", "wait 1.5");
        Assert.True(Shown("MainMenu/modalHelp"));
        Assert.True(Shown("MainMenu/modalRules/Games/Reversi"));
        Assert.False(Shown("MainMenu/modalRules/Games/Chess"));
        Do("call MainMenu MainMenuPage.ClothRules", "call MainMenu MainMenuPage.ClothHelp", "wait 1.5");
        Assert.False(Shown("MainMenu/modalRules"));
        Assert.False(Shown("MainMenu/modalHelp"));

        Do("call GuiMenuController/UpPanel UpPage.OnClickScreenShot", "click GuiMenuController/UpPanel/wSoundMusicScreen/btnResize", "wait 1.5");
        // On the web, the screenshot is handed to the page as a base64 PNG data URI through
        // ExternalEval.
        Assert.Contains("ExternalEval document.location.href='data:image/octet-stream;filename=screenshot.png;base64,", Log.ToString());
        Assert.Equal("btnResizeOn", Commands.Find("GuiMenuController/UpPanel/wSoundMusicScreen/btnResize").GetComponent<UISprite>().spriteName);
    }

    [Fact]
    public void LeavingAWebGameBringsTheMenuBack()
    {
        WebGame(9);
        Do("call " + TablesPage + " TablesPage.OpenRandomTab", "call " + TablesPage + " TablesPage.RunRandomGame", "wait 3");
        Assert.False(Shown("UI_RootPanels/panelGame"));
        // Leaving a web game returns to the menu page, shows the games list and chat again, and
        // drops the running game.
        Do("call MainManager MainManager.GoToEmptySceneFromWeb", "wait 1");
        Assert.True(Shown("UI_RootPanels/panelGame/listGames"));
        Assert.True(Shown("GuiMenuController/ChatPage"));
        Assert.True(Manager._baseGame == null);
        Assert.Equal(GlobalData.PAGES.MainMenu, Manager._page);
        // The session is polled every 15 s again, by one loop.
        int polls = Sent("user/update").Length;
        Do("wait 45");
        Assert.Equal(3, Sent("user/update").Length - polls);
    }

    // ------------------------------------------------------------------ mobile build

    [Fact]
    public void MainScreenShowsCountsCategoriesBonusAndLocksItsButtonsForASecond()
    {
        Boot(true);
        // A guest sign-in opens the main screen with the daily bonus, fetched by a single
        // user/bonus request.
        Do("call UI Root/Loader UIScreenLoader.BtnGuestClicked", "wait 5");
        Assert.Equal("3", Text("UI Root/Main/txtNumGamers"));
        Assert.Equal("7 игроков", Text("UI Root/Main/roulette/itemsParent/RouletteItem(Clone)/lbl_playersCount"));
        Assert.True(Shown("UI Root/Bonus"));
        Assert.Single(Sent("user/bonus"));

        Do("click UI Root/Main/btnTable", "wait 2.5");
        // After switching to table games the roulette's first item is chess, and each item's
        // second label holds its player count.
        Assert.Equal("Шахматы", Text("UI Root/Main/roulette/itemsParent/RouletteItem(Clone)/lbl_name"));
        Assert.Equal("3 игроков", Commands.Find("UI Root/Main/roulette/itemsParent").transform.Cast<Transform>()
            .Single(t => t.GetComponentsInChildren<UILabel>()[0].text == "Шашки").GetComponentsInChildren<UILabel>()[1].text);

        // Two chat clicks in a row: the second falls in the one-second lock, so the chat stays
        // open.
        Do("call UI Root/Main UIScreenMain.BtnChatClicked", "call UI Root/Main UIScreenMain.BtnChatClicked");
        Assert.True(Shown("UI Root/Chat"));
        // After the lock has passed, the same button closes the chat.
        Do("wait 1.5", "call UI Root/Main UIScreenMain.BtnChatClicked", "wait 1");
        Assert.False(Shown("UI Root/Chat"));
    }

    [Fact]
    public void GameInfoScreenShowsTheGameAndItsModes()
    {
        MobileGameInfo("tester@example.com", "tester123");
        // The game info screen shows the name, players, level and level progress of the chosen
        // game.
        Assert.Equal(new[] { "Дурак\nклассический", "7", "5", "30/120" }, new[] { Text(Info + "/lbl_gameName"), Text(Info + "/PlayersNum"),
            Text(Info + "/LevelNum"), Text(Info + "/LevelGamePercent") });
        Assert.False(Shown(Info + "/playerAmount"));
        // Sliding left reveals the player-count slider with its three choices and the table list.
        Do("call " + Info + " UIScreenGameInfo.SlideToLeft", "wait 1");
        Assert.True(Shown(Info + "/playerAmount"));
        Assert.Equal(3, Commands.Find(Info + "/playerAmount/slider").GetComponent<VerticalSlider>().items.Count);
        Assert.Equal(2, Commands.Find(MobileGrid).transform.childCount);
    }

    [Fact]
    public void MobileRandomGameWaitsWithATimerUntilCancelledAndShowsAnAdMeanwhile()
    {
        MobileGameInfo("tester@example.com", "tester123", true);
        // After 2.5 s of searching the timer reads 0:02 and the ad banner is on screen.
        Do("call " + Info + " UIScreenGameInfo.Btn_RandomGamePlayClicked", "wait 2.5");
        Assert.Equal("0:02", Text(Info + "/downPanel/txtTimer"));
        Assert.True(AdShown);
        Do("call " + Info + " UIScreenGameInfo.BtnCancelRandomGame", "wait 1");
        // Cancelling sends one games_exit for game type 1, shows the middle panel again and clears
        // the search state to -1.
        Assert.Matches("games_exit tid=1 .* -> ok", Sent("games_exit").Single());
        Assert.True(Shown(Info + "/middlePanel"));
        Assert.Equal(-1, NetworkManager.Instance.IsRunRandomGame());
        Assert.False(AdShown);
    }

    [Fact]
    public void NoAdIsShownToAProPlayer()
    {
        // This account is a PRO one, so the search shows its panel but no banner.
        MobileGameInfo("ivan@example.com", "ivanpass1", true);
        Do("call " + Info + " UIScreenGameInfo.Btn_RandomGamePlayClicked", "wait 2");
        Assert.True(Shown(Info + "/downPanel"));
        Assert.False(AdShown);
    }

    [Fact]
    public void MobileTablesCreateAndLeaveAndOfferWatchingOnlyToPro()
    {
        MobileGameInfo("tester@example.com", "tester123");
        Do("call " + Info + " UIScreenGameInfo.SlideToLeft", "call " + Info + " UIScreenGameInfo.Btn_CreateTableClicked");
        Assert.True(Shown(Info + "/middlePanel/GameTable/CreatingTable"));
        // A created table shows the stand-up label on its row, the new-table button turns into
        // cancel, and the other rows' labels are hidden.
        Do("call " + Info + " UIScreenGameInfo.CreateTable", "wait 2.5");
        Assert.Equal("Встать", Text(Row(MobileGrid, Created()) + "/btn_play/lbl"));
        Assert.Equal("Отмена игры", Text(Info + "/_txtNewtable"));
        Assert.False(Shown(Row(MobileGrid, "12") + "/btn_play/lbl"));

        // Standing up removes the row and restores the create label.
        Do("click " + Row(MobileGrid, Created()) + "/btn_play", "wait 2");
        Assert.Null(Row(MobileGrid, Created()));
        Assert.Equal("+ Создать стол", Text(Info + "/_txtNewtable"));
        // A player without PRO who taps a full table gets the PRO offer instead of watching.
        Do("click " + Row(MobileGrid, "13") + "/btn_play");
        Assert.True(Shown(Info + "/InfoAccPro"));
    }

    [Fact]
    public void AProPlayerWatchesAGameAsAGuestAndLeavesIt()
    {
        MobileGameInfo("ivan@example.com", "ivanpass1");
        Do("call " + Info + " UIScreenGameInfo.SlideToLeft", "wait 1");
        Assert.Equal("Встать", Text(Row(MobileGrid, "12") + "/btn_play/lbl"));
        // The PRO player first takes a seat at 12, then watches 13; only one init_guest is sent,
        // for game 77.
        Do("click " + Row(MobileGrid, "12") + "/btn_play", "wait 2");
        Do("click " + Row(MobileGrid, "13") + "/btn_play", "wait 2");
        Assert.Contains("gid=77", Sent("init_guest").Single());
        AssertGameStarted(GlobalData.GAME_TYPE.FoolClassic, BaseGame.ENTER_STATUS.Guest);
        Assert.False(Shown("UI Root/GameInfo"));

        // Leaving on mobile loads EmptyScene and drops the game.
        Do("call MainManager MainManager.GoToEmptyScene", "wait 1");
        Assert.Equal("EmptyScene", Application.loadedLevelName);
        Assert.True(Manager._baseGame == null);
    }

    [Fact]
    public void JoiningATableStartsTheMobileGameWhenItFills()
    {
        MobileGameInfo("tester@example.com", "tester123");
        // Taking the free seat of table 12 fills it, so the game starts and the MobilePlaying
        // scene is loaded.
        Do("call " + Info + " UIScreenGameInfo.SlideToLeft", "wait 1", "click " + Row(MobileGrid, "12") + "/btn_play", "wait 2");
        Assert.Contains("sid=12 -> ok", Sent("stols/add").Single());
        AssertGameStarted(GlobalData.GAME_TYPE.FoolClassic, BaseGame.ENTER_STATUS.Player);
        Assert.Equal("MobilePlaying", Application.loadedLevelName);
    }

    [Fact]
    public void MobileBetOverTheChipsShowsTheFreeChipsCountdown()
    {
        Boot(true);
        // The daily bonus is hidden first so that it does not cover the roulette.
        Do("call UI Root/Loader UIScreenLoader.BtnGuestClicked", "wait 4", "call UI Root/Bonus UIScreenBonus.Hide true");
        Do("click " + Roulette("Дурак\nклассический"), "wait 2",
           "call " + Info + "/_BetScrollBar UIScrollBar.set_value 0.3", "call " + Info + " UIScreenGameInfo.Btn_RandomGamePlayClicked", "wait 1.5");
        Assert.Equal("2.5k", Text(Info + "/_betTxt"));
        Assert.Matches(new Regex(@"^01:0\d:\d\d$"), Text(Info + "/panelNoEnergy/txt"));
        Assert.True(Shown(Info + "/middlePanel"));
    }

    // ------------------------------------------------------------------ rules the jobs rest on

    [Fact]
    public void MatchmakingIgnoresASecondTableAndLeavesTheTableBeforeOneSearchThatAlonePolls()
    {
        MobileGameInfo("tester@example.com", "tester123", true);
        Do("call " + Info + " UIScreenGameInfo.SlideToLeft", "call " + Info + " UIScreenGameInfo.Btn_CreateTableClicked",
           "call " + Info + " UIScreenGameInfo.CreateTable", "wait 1.5");
        Assert.Equal(1, NetworkManager.Instance.IsTableGameType());
        Do("call " + Info + " UIScreenGameInfo.CreateTable", "wait 1");
        Assert.Single(Sent("stols/create"));

        Do("call " + Info + " UIScreenGameInfo.SlideToRight", "call " + Info + " UIScreenGameInfo.Btn_RandomGamePlayClicked", "wait 0.5");
        // Starting a random game while seated sends exactly two requests: stols/exit first, then
        // games_go.
        string[] sent = Log.ToString().Split('\n').Where(l => l.Contains("stols/exit") || l.Contains("games_go")).ToArray();
        Assert.Equal(2, sent.Length);
        Assert.Contains("stols/exit", sent[0]);
        // Afterwards no table is marked and the search for game type 1 is running.
        Assert.Equal(new[] { -1, 1 }, new[] { NetworkManager.Instance.IsTableGameType(), NetworkManager.Instance.IsRunRandomGame() });
        // The table's check loop has ended: one poll a second, and the timer counts them.
        int polls = Sent("games_check").Length;
        Do("wait 4");
        // In 4 s the single search loop polls three or four times, and the search timer counts
        // exactly those polls.
        Assert.InRange(Sent("games_check").Length - polls, 3, 4);
        Assert.Equal(Sent("games_check").Length - polls, (int)NetworkManager.Instance.GetTimerOfRandomGame());
    }

    [Fact]
    public void TablesOfAGameChosenRightAfterAnotherAreItsOwn()
    {
        WebGame(9);
        int polls = Sent("stols/list hash=hash_tester tid=9").Length;
        // Switching to game 3 right after game 9: no further table-list requests for game 9 may
        // follow.
        Do("call MainMenu MainMenuPage.ShowGamesList", "call MainMenu MainMenuPage.OnClickGame 3", "call " + TablesPage + " TablesPage.OpenTables", "wait 4.5");
        Assert.Equal(polls, Sent("stols/list hash=hash_tester tid=9").Length);
        // Only game 3's tables, 14 and 60, fill the grid.
        Assert.Equal(new[] { "14", "60" }, Commands.Find(WebGrid).transform.Cast<Transform>().Select(r => r.name.Split(',')[1]).ToArray());
    }

    [Fact]
    public void AnEmptyTableListShowsNoRows()
    {
        // Game 12 has no tables, so the grid is empty and its player count reads 0.
        WebGame(12);
        Do("call " + TablesPage + " TablesPage.OpenTables", "wait 2.5");
        Assert.Equal(0, Commands.Find(WebGrid).transform.childCount);
        Assert.Equal("0 - игроков", Text(Preload + "/imgGameType/playersTXT"));
    }

    [Fact]
    public void TheWinnerIsAnyOfTheThreePlaces()
    {
        Boot(false);
        // The player is user 1, so 5 1 0 is a win because 1 is among the three, and 12 3 4 is a
        // loss.
        Do("wait 2", "call UI Root/TournamentPage TournamentPage.ShowWinLoss 5 1 0");
        Assert.Equal("Победа!", Text("UI Root/TournamentPage/modalWinLoss/txtOnLogo"));
        Do("call UI Root/TournamentPage TournamentPage.ShowWinLoss 12 3 4");
        Assert.Equal("Поражение!", Text("UI Root/TournamentPage/modalWinLoss/txtOnLogo"));
    }

    [Theory]
    [InlineData("hash_tester", "Готово. Заберите фишки в магазине!")]
    [InlineData("hash_petr", "Недоступны")]
    public void FreeChipsAreReadyOrUnavailable(string hash, string shown)
    {
        // The bet at 0.5 exceeds the chips; the message depends on the account's free-chips state,
        // either ready to take or unavailable.
        WebGame(9, hash);
        Do("call " + TablesPage + " TablesPage.OpenRandomTab", "call " + NewGame + "/bet/scrollBar UIScrollBar.set_value 0.5",
           "call " + TablesPage + " TablesPage.RunRandomGame", "wait 1");
        Assert.Equal(shown, Text(Tables + "/trNoEnergy/txt"));
    }

    [Fact]
    public void MusicSavedAsOffIsTurnedOnByItsToggle()
    {
        // This account's saved music is off; the toggle turns it on and sends 1;1;1;1 once.
        Boot(false, "hash_anna");
        Do("wait 2");
        Assert.False(GlobalData.stat_music);
        Do("click GuiMenuController/UpPanel/wSoundMusicScreen/btnMusic", "wait 1.5");
        Assert.Contains("value=1;1;1;1 -> ok", Sent("user_params_set").Single());
        // The sprite name is spelled as in the atlas.
        Assert.Equal("btnMusinOn", Commands.Find("GuiMenuController/UpPanel/wSoundMusicScreen/btnMusic").GetComponent<UISprite>().spriteName);
    }
}
