/*
 * Scripted Domino and Mahjong sessions are driven through UI commands, and the test then reads the
 * resulting scene and request log. Each scenario test calls Boot, then passes Do a series of
 * click, call, drag, type and wait steps. It then checks child names, child counts, label text,
 * material names and logged requests through the helpers at the top. Boot, Do, Text, Shown,
 * Roulette, Log and Host come from PlayerTest. The last three tests use reflection to call private
 * DominoManager and MahjongManager members directly, with no session at all.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Domino and Mahjong: a scripted game of each through the server stand-in (data/games/18.txt,
/// 16.txt), and the rules the client decides itself.</summary>
public class TileGameTests : PlayerTest
{
    /// <summary>
    /// Flags for reading instance non-public members; only the reflection tests at the end use
    /// them.
    /// </summary>
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    /// <summary>
    /// Keeps hierarchy order, so laying order shows: "35,45,44" lists the left branch from the
    /// centre outwards as children were added.
    /// </summary>
    static string Names(string path) { return string.Join(",", Commands.Find(path).transform.Cast<Transform>().Select(t => t.name)); }
    /// <summary>
    /// Sorts by the default string comparer so the order of tiles in a hand does not matter;
    /// duplicates stay, as in "c_1,c_1".
    /// </summary>
    static string Sorted(string path) { return string.Join(",", Commands.Find(path).transform.Cast<Transform>().Select(t => t.name).OrderBy(n => n)); }
    /// <summary>
    /// The tests expect "domino" after a tap the rules refuse, so the tile keeps this body
    /// material.
    /// </summary>
    static string Material(string tile) { return Commands.Find(tile + "/body").GetComponent<Renderer>().sharedMaterial.name; }
    /// <summary>
    /// Tells which of the two ends is highlighted for the held tile; a tile that fits both ends
    /// lights both.
    /// </summary>
    static bool[] Tracks() { return new[] { Shown("posCenter/track1/effects"), Shown("posCenter/track2/effects") }; }

    static string Rows()
    {
        // One entry per grid row, "chet_1|chet_2", with rows separated by spaces: a header row of
        // the two names, then one row per round.
        return string.Join(" ", Commands.Find("GUI/GameGUI/panelCount/grid").transform.Cast<Transform>()
            .Select(r => r.Find("chet_1").GetComponent<UILabel>().text + "|" + r.Find("chet_2").GetComponent<UILabel>().text));
    }

    [Fact]
    public void DominoLaysTheOpeningTileBothEndsAPassAndADrawAndShowsTheCounts()
    {
        Boot(true);
        Do("call UI Root/Loader UIScreenLoader.EnterMail tester@example.com", "call UI Root/Loader UIScreenLoader.EnterPass tester123",
           "call UI Root/Loader UIScreenLoader.TryEnter", "wait 4");
        // A drag stops the turning roulette where it settles; Domino, past its first eight games, is turned into sight.
        Do("click UI Root/Main/btnTable", "wait 1", "drag UI Root/Main/roulette/itemsParent/RouletteItem(Clone) 10 10", "wait 1");
        // Roulette returns the path of the named item; the position read twice a second apart
        // proves the roulette has stopped.
        string domino = Roulette("Домино");
        Vector3 at = Commands.Find(domino).transform.localPosition;
        Do("wait 1");
        Assert.Equal(at, Commands.Find(domino).transform.localPosition);
        // The wait of ten seconds lets the deal arrive before the first tap, which the rules
        // refuse.
        Do("click " + domino, "wait 2", "call UI Root/GameInfo UIScreenGameInfo.Btn_RandomGamePlayClicked",
           "wait 10", "click pl01/23", "wait 0.3");
        Assert.Equal("domino", Material("pl01/23"));            // the chain must open with 3_3
        // Laying 33 and waiting eight seconds lets the opponent answer before 01 is tapped.
        Do("click pl01/33", "wait 8", "click pl01/01", "wait 0.3");
        Assert.Equal("domino", Material("pl01/01"));            // ends 5 and 3: 0_1 fits neither
        // A tap lays a tile that fits one end: 4_5 on the 5, then 2_3 on the 3.
        Do("click pl01/45", "wait 10", "click pl01/23", "wait 12");
        // Ends 4 and 4: nothing fits, the client passes by itself and draws 0_4, which fits both ends.
        Assert.Contains(Log.ToString().Split('\n'), l => l.Contains("games/18/do_hod") && l.Contains("hod=n_a -> ok"));
        Do("click pl01/04", "wait 0.5");
        Assert.Equal(new[] { true, true }, Tracks());
        // Tapping track2 picks the right end, so 04 ends up at the tail of posCenter/Right.
        Do("click posCenter/track2", "wait 12");

        Assert.Equal("35,45,44", Names("posCenter/Left"));
        Assert.Equal("23,24,04", Names("posCenter/Right"));
        // The hand keeps its "last" child ahead of the remaining tiles.
        Assert.Equal("last,01,16,22,56", Names("pl01"));
        Assert.Equal("5", Text("UI Root/avaPoses/2/2/3/bonesCount/txtNum"));
        Assert.Equal("12", Text("UI Root/GameField/marketDomino/txtShapes"));
        Assert.Equal("Tester|Ivan 0|12", Rows());
        Assert.Equal("Поражение", Text("GUI/GameGUI/panelEnd/gs_stat/txt"));
    }

    /// <summary>
    /// The child of line01 with the highest y is taken as the tile to draw; one frame lets the
    /// click be handled before the next step.
    /// </summary>
    static void ClickTheWall()
    {
        Transform top = Commands.Find("posCenter(Clone)/line01").transform.Cast<Transform>().OrderByDescending(t => t.localPosition.y).First();
        Commands.Click(top.gameObject);
        Host.Frame();
    }

    /// <summary>
    /// Sums the four wall lines: 136 - 26 right after the deal of two 13-tile hands.
    /// </summary>
    static int Wall() { return new[] { 1, 2, 3, 4 }.Sum(i => Commands.Find("posCenter(Clone)/line0" + i).transform.childCount); }

    [Fact]
    public void MahjongRoundsDrawTakeDiscardAndShowMelds()
    {
        Boot(false);
        Do("wait 3", "call MainMenu MainMenuPage.OnClickGame 16", "wait 2.5", "call UI Root/TablesPage TablesPage.OpenRandomTab",
           "call UI Root/TablesPage TablesPage.RunRandomGame", "wait 12");
        Assert.Equal("b_1,b_2,b_3,b_4,b_5,b_6,b_7,b_8,b_9,c_1,c_1,c_2,c_3", Sorted("pl01"));
        Assert.Equal(136 - 26, Wall());
        // One poll a second while the player thinks: the loop that read the deal has handed over to one new loop.
        Assert.InRange(Log.ToString().Split('\n').Count(l => l.Contains("games/16/do_wait") && l.Contains("lid=1 ")), 5, 10);
        ClickTheWall();
        // Each discard is two taps on the same tile; d_5 is then taken from the discard pile.
        Do("wait 5", "click pl01/c_3", "wait 0.5", "click pl01/c_3", "wait 10", "click posCenter(Clone)/reset/d_5", "wait 3");
        Assert.Equal("Комбо!", Text("panelGames/thinks_1/txt"));
        Do("click pl01/c_1", "wait 0.5", "click pl01/c_1", "wait 2");
        // Ten tiles: 13 + c_4 drawn - c_3 + d_5 taken - c_1 - b_1, b_2, b_3, which leave the hand.
        Assert.Equal("b_4,b_5,b_6,b_7,b_8,b_9,c_1,c_2,c_4,d_5", Sorted("pl01"));
        Assert.Equal(13, Commands.Find("pl02").transform.childCount);
        Assert.Equal("c_3,c_1", Names("posCenter(Clone)/reset"));
        // Two tiles fewer than after the deal: the player's draw and one more.
        Assert.Equal(136 - 28, Wall());

        // The second round is dealt on the same tiles and plays as the first.
        Do("wait 10");
        Assert.Equal("d_1,d_2,d_3,d_4,d_5,d_6,d_7,d_8,d_9,r_1,r_2,w_1,w_1", Sorted("pl01"));
        ClickTheWall();
        Do("wait 5", "click pl01/r_1", "wait 0.5", "click pl01/r_1", "wait 12");
        // r_1 is discarded and r_3 drawn, so the hand stays at 13.
        Assert.Equal("d_1,d_2,d_3,d_4,d_5,d_6,d_7,d_8,d_9,r_2,r_3,w_1,w_1", Sorted("pl01"));
        Assert.Equal(13, Commands.Find("pl02").transform.childCount);
        Assert.Equal("r_1,b_9", Names("posCenter(Clone)/reset"));
        Assert.Equal(136 - 28, Wall());
        // A header row, then the two rounds' scores.
        Assert.Equal("Tester|Ivan 10|0 0|5", Rows());
        // The second round's score keeps the score panel open.
        Assert.Equal(Vector3.one, Commands.Find("GUI/GameGUI/panelCount").transform.localScale);
        Assert.Equal("Победа!", Text("GUI/GameGUI/panelEnd/gs_stat/txt"));
    }

    [Fact]
    public void DominoReplayFromTheProfileLaysThePlayersOwnTilesToo()
    {
        Boot(false);
        const string page = "GuiMenuController/ProfilePage";
        Do("wait 3", "call " + page + " ProfilePage.onClickAva 1", "wait 2", "type " + page + "/_modalProfile/_popupGameType Домино",
           "call " + page + " ProfilePage.OnClickTab Tab_4", "wait 1", "call " + page + " ProfilePage.OnSelectGameFromHistory 777", "wait 2",
           "call " + page + " ProfilePage.OnLookGameFromHistory", "wait 45");
        // The last child of posCenter is the opening 33, which the replay lays like a live game.
        Assert.Equal("33", Commands.Find("posCenter").transform.Cast<Transform>().Last().name);
        Assert.Equal("35,45,44", Names("posCenter/Left"));
        Assert.Equal("23,24,04", Names("posCenter/Right"));
        Assert.Equal("last,01,16,22,56", Names("pl01"));
        Assert.Equal(6, Commands.Find("pl02").transform.childCount);
        // A replay only shows moves and never sends one.
        Assert.DoesNotContain("do_hod", Log.ToString());
    }

    [Fact]
    public void MahjongReplayFromTheProfileShowsEveryDiscardOfBothRounds()
    {
        Boot(true);
        Do("call UI Root/Loader UIScreenLoader.EnterMail tester@example.com", "call UI Root/Loader UIScreenLoader.EnterPass tester123",
           "call UI Root/Loader UIScreenLoader.TryEnter", "wait 4", "call UI Root/Main UIScreenMain.BtnMale_Clicked", "wait 2");
        // GetChild(19) is zero-based: the twentieth entry in the games list.
        Commands.Click(Commands.Find("UI Root/Profile/gamesListGrid").transform.GetChild(19).gameObject);
        Do("wait 1", "call UI Root/Profile UIScreenProfile.SlideToLeft", "wait 1", "call UI Root/Profile UIScreenProfile.SlideToLeft", "wait 1",
           "call UI Root/Profile/GameInfoSlider/history/historyScroll/historyTable/888 Profile_HistoryTableItem.WatchBtnClicked", "wait 17");
        Assert.Equal("b_4,b_5,b_6,b_7,b_8,b_9,c_1,c_2,c_4,d_5", Sorted("pl01"));
        Assert.Equal("c_3,c_1", Names("posCenter(Clone)/reset"));
        Do("wait 20");
        Assert.Equal("d_1,d_2,d_3,d_4,d_5,d_6,d_7,d_8,d_9,r_2,r_3,w_1,w_1", Sorted("pl01"));
        Assert.Equal(13, Commands.Find("pl02").transform.childCount);
        Assert.Equal("r_1,b_9", Names("posCenter(Clone)/reset"));
        Assert.Equal(136 - 28, Wall());
    }

    [Fact]
    public void MahjongSpectatorSeesTheSavedPileAndHandsThenTheNextRound()
    {
        Boot(false);
        Do("wait 3", "call MainMenu MainMenuPage.OnClickGame 16", "wait 2.5", "call UI Root/TablesPage TablesPage.OpenTables", "wait 2.5",
           "call UI_RootPanels/panelTables/tab02/tables/grid/1,20,888/btn Events.TableBtn Смотреть", "wait 3");
        // The spectator first sees the saved state: two full hands and the pile c_3,d_5.
        Assert.Equal(new[] { 13, 13 }, new[] { "pl01", "pl02" }.Select(p => Commands.Find(p).transform.childCount).ToArray());
        Assert.Equal("c_3,d_5", Names("posCenter(Clone)/reset"));
        Do("wait 2");
        // Two seconds later the take and discard are played, leaving the player ten tiles and c_1
        // on the pile.
        Assert.Equal(new[] { 10, 13 }, new[] { "pl01", "pl02" }.Select(p => Commands.Find(p).transform.childCount).ToArray());
        Assert.Equal("c_3,c_1", Names("posCenter(Clone)/reset"));
        Do("wait 20");
        Assert.Equal(new[] { 13, 13 }, new[] { "pl01", "pl02" }.Select(p => Commands.Find(p).transform.childCount).ToArray());
        Assert.Equal("r_1,b_9", Names("posCenter(Clone)/reset"));
        Assert.Equal(136 - 28, Wall());
    }

    [Fact]
    public void MahjongRestoredPlayerHoldsTheSavedHandAndTakesTheDiscard()
    {
        // Boot is given a session hash here, so the game opens on a saved hand instead of a new
        // deal.
        Boot(false, "hash_marina");
        Do("wait 20");
        Assert.Equal("b_1,b_2,b_3,b_4,b_5,b_6,b_7,b_8,b_9,c_1,c_1,c_2,c_4", Sorted("pl01"));
        Assert.Equal("c_3,d_5", Names("posCenter(Clone)/reset"));
        Do("click posCenter(Clone)/reset/d_5", "wait 5");
        // Eleven tiles: 13 + d_5 - b_1, b_2, b_3.
        Assert.Equal("b_4,b_5,b_6,b_7,b_8,b_9,c_1,c_1,c_2,c_4,d_5", Sorted("pl01"));
        Assert.Equal("c_3", Names("posCenter(Clone)/reset"));
    }

    [Fact]
    public void DominoTileNamesReadEitherHalfFirstAndAreWrittenLowFirst()
    {
        // A bare component with no scene is enough for the name conversions.
        DominoManager dm = new GameObject("Domino").AddComponent<DominoManager>();
        Func<string, GlobalData.DOMINO_TYPE> read = s => (GlobalData.DOMINO_TYPE)typeof(DominoManager).GetMethod("StringToDomino", Private).Invoke(dm, new object[] { s });
        Func<GlobalData.DOMINO_TYPE, string> write = t => (string)typeof(DominoManager).GetMethod("DominoToString", Private).Invoke(dm, new object[] { t });
        // The loop steps through every enum value from _00 to _66, so each one must have a digit
        // at positions 1 and 2 of its name.
        for (GlobalData.DOMINO_TYPE t = GlobalData.DOMINO_TYPE._00; t <= GlobalData.DOMINO_TYPE._66; t++)
        {
            string name = write(t);
            // Written low half first, e.g. _25 gives "2_5".
            Assert.Equal(t.ToString()[1] + "_" + t.ToString()[2], name);
            Assert.Equal(t, read(name));
            // Read back in either order: "5_2" is also _25.
            Assert.Equal(t, read(name[2] + "_" + name[0]));
        }
        Assert.Equal(GlobalData.DOMINO_TYPE.No, read("n_a"));
        // A half outside 0 to 6 reads as No, like the pass name n_a.
        Assert.Equal(GlobalData.DOMINO_TYPE.No, read("3_7"));
        Assert.Equal("No", write(GlobalData.DOMINO_TYPE.No));
    }

    [Fact]
    public void DominoOpenEndsFollowTheTilesLaidOnEachSide()
    {
        Scenes.Register();
        Host.LoadScene("WebPlaying");
        // Instantiating the Domino prefab from Scenes.BuildGames and calling StartGame gives a
        // live manager without a session.
        DominoManager dm = UnityEngine.Object.Instantiate(Scenes.BuildGames()[GlobalData.GAME_TYPE.Domino]).GetComponent<DominoManager>();
        dm.StartGame();
        // Lays a tile on a track through PutDiceToPath, then returns the open ends as
        // "_numLeft,_numRight".
        Func<string, int, string> lay = (tile, track) =>
        {
            // Without a MainManager the table deals itself a test hand: the tile may be in any hand.
            Shape shape = Host.Roots().SelectMany(r => r.GetComponentsInChildren<Shape>()).First(s => s.name == tile);
            // The first tile goes on track 0; later tiles go on track 1 or track 2.
            typeof(DominoManager).GetMethod("PutDiceToPath", Private).Invoke(dm, new object[] { shape, -1, track, false });
            return typeof(DominoManager).GetField("_numLeft", Private).GetValue(dm) + "," + typeof(DominoManager).GetField("_numRight", Private).GetValue(dm);
        };
        Assert.Equal("6,2", lay("26", 0));      // a first tile turned round: its right half opens track 1
        Assert.Equal("3,2", lay("36", 1));      // the matching half joins, the other one opens
        // The 2 joins the right end and its 5 opens.
        Assert.Equal("3,5", lay("25", 2));
        Assert.Equal("3,5", lay("55", 2));      // a double keeps its end
        // The 3 joins the left end and its 1 opens.
        Assert.Equal("1,5", lay("13", 1));
    }

    [Fact]
    public void MahjongTurnGoesFromDrawingToDiscardingWhileTheLinesNameThePlayer()
    {
        // The test reads the public _uState after each line; the same instance keeps state from
        // one line to the next, so the order of lines matters.
        MahjongManager mm = new GameObject("Mahjong").AddComponent<MahjongManager>();
        MethodInfo readHod = typeof(MahjongManager).GetMethod("ReadHod", Private);
        Func<string, MahjongManager.UserState> line = l =>
        {
            // ReadHod is a coroutine; draining MoveNext runs it to the end at once, with no frame
            // waits between yields.
            IEnumerator run = (IEnumerator)readHod.Invoke(mm, new object[] { l });
            while (run.MoveNext()) { }
            return mm._uState;
        };
        // Each line ends in a player number: with 1 the state moves from Get to Put and back to
        // Get, and with 2 it becomes No.
        Assert.Equal(MahjongManager.UserState.Get, line("1;0;chet,0-0;1"));
        Assert.Equal(MahjongManager.UserState.Put, line("2;0;chet,0-0;1"));
        Assert.Equal(MahjongManager.UserState.Put, line("3;0;chet,0-0;1"));
        Assert.Equal(MahjongManager.UserState.No, line("4;0;chet,0-0;2"));
        Assert.Equal(MahjongManager.UserState.Get, line("5;0;chet,0-0;1"));
    }
}
