/*
 * Drives the game client end to end through command strings sent to Do: boot, call a component's
 * method, click an object by its path, or wait some seconds. After each step the tests read the
 * scene back: the cards under a seat's hand ("all") or taken pile ("stake"), the centre and
 * discard places, which bid buttons are enabled, and the end panel's scores. A table is reached in
 * one of several ways: signing in and starting a game, a web random game, watching a web table, or
 * replaying a profile's history entry. Cards are then played with a two-click gesture, and fixed
 * waits let the scripted server answer. Some tests call private game-manager methods by reflection
 * to check labels, button states and Pineapple royalties without a server.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Bridge, King, Preference and Pineapple played from the start against their scripts
/// (stubs/Server/data/games/13, 15, 19, 19-4, 20), and the rules the clients decide themselves.</summary>
public class MoreCardGameTests : PlayerTest
{
    /// <summary>
    /// Path prefixes joined directly to button names such as "2_c" or "btnSend1", so each needs its
    /// trailing slash; only PineUi starts from "UI Root/".
    /// </summary>
    const string BridgeBids = "panelGames/BridgeStakesMob/Stakes/", Pref = "panelGames/PreferenceUI/",
        PineUi = "UI Root/panelGames/PineappleUI/";

    /// <summary>
    /// Signs in with the given credentials and ends with the wait passed in. Tests that sign into a
    /// game already running pass a longer wait so the restored table is built before they assert.
    /// </summary>
    void SignIn(string mail, string password, string wait = "wait 4")
    {
        // Boot(true) is used by the flows that go on to the mobile screens, while the web helpers
        // below call Boot(false).
        Boot(true);
        Do("call UI Root/Loader UIScreenLoader.EnterMail " + mail, "call UI Root/Loader UIScreenLoader.EnterPass " + password,
           "call UI Root/Loader UIScreenLoader.TryEnter", wait);
    }

    /// <summary>The web build's random game of a type, from the games list.</summary>
    void WebRandomGame(int type, string wait)
    {
        // Chooses the game type on the main menu, opens the random tab and starts a random game;
        // the caller's wait is sent as the last command.
        Boot(false);
        Do("wait 2", "call MainMenu MainMenuPage.OnClickGame " + type, "wait 1", "call UI Root/TablesPage TablesPage.OpenRandomTab",
           "wait 1", "call UI Root/TablesPage TablesPage.RunRandomGame", wait);
    }

    /// <summary>The scene's cards, by the card each shows.</summary>
    static Card Face(string face)
    {
        // Searches every scene root for a Card whose _type prints as the face, e.g. "h_2". First
        // throws if no card matches; if two cards show the same face, the first one found is used.
        return Host.Roots().SelectMany(r => r.GetComponentsInChildren<Card>()).First(c => c._type.ToString() == face);
    }

    /// <summary>
    /// Builds the slash-separated path from the scene root, e.g. a card under "all" under "pl01"
    /// gives "pl01/all/&lt;card name&gt;", the form the click command takes.
    /// </summary>
    static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

    /// <summary>A card played as a user plays it: a click lifts it, a second click plays it.</summary>
    void PlayCard(string face)
    {
        // The path is taken once, before the first click, so the second click still targets the
        // same object after the lift.
        string path = PathOf(Face(face).transform);
        Do("click " + path, "wait 1", "click " + path, "wait 1");
    }

    /// <summary>The faces in a place ("pl01/all", "pl01/stake", "posClear"...), sorted.</summary>
    static string[] Faces(string path)
    {
        // Sorting is by string, not by rank: "c_10" comes before "c_7", and the expected arrays in
        // the tests are written in that order.
        return Commands.Find(path).GetComponentsInChildren<Card>().Select(c => c._type.ToString()).OrderBy(s => s).ToArray();
    }

    /// <summary>
    /// Returns null if the named object has no component of type T.
    /// </summary>
    static T Manager<T>(string name) where T : Component { return Commands.Find(name).GetComponent<T>(); }

    static object Invoke(object target, string method, params object[] args)
    {
        // Only non-public instance methods are looked up, so a public or missing method gives null
        // here and the call throws. The return value comes back boxed, as object.
        return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
    }

    /// <summary>
    /// Reads whether the UIButton component is enabled, which is separate from whether the button
    /// is shown.
    /// </summary>
    static bool ButtonOn(string path) { return Commands.Find(path).GetComponent<UIButton>().enabled; }

    /// <summary>The end panel: a win and the final score of each seat.</summary>
    static void AssertWon(string score)
    {
        // The number of seats is the count of comma-separated scores. For "120,0,120,0", n = 4, so
        // the labels countItem4/chet_1 to chet_4 are read and joined back with commas to compare
        // with the whole string.
        int n = score.Split(',').Length;
        // The header of the end panel must read as a win.
        Assert.Equal("Победа!", Text("GUI/GameGUI/panelEnd/gs_stat/txt"));
        Assert.Equal(score, string.Join(",", Enumerable.Range(1, n).Select(i => Text("GUI/GameGUI/panelEnd/prizes/countItem" + n + "/chet_" + i))));
    }

    /// <summary>A web table row by its table id (the row's name is "count,table,game").</summary>
    static string TableRow(string tableId)
    {
        // Rows are children of this grid, so their names, not their labels, carry the table id.
        const string grid = "UI_RootPanels/panelTables/tab02/tables/grid";
        // For a row named "3,15,13", Split(',')[1] is "15". First throws if no row has that id.
        return grid + "/" + Commands.Find(grid).transform.Cast<Transform>().First(r => r.name.Split(',')[1] == tableId).name;
    }

    void WebWatch(int type, string tableId, string wait)
    {
        // The second Boot argument is passed through unchanged. The 2.5-second wait gives the
        // table list time to fill before the row is looked up.
        Boot(false, "test1");
        Do("wait 2", "call MainMenu MainMenuPage.OnClickGame " + type, "call UI Root/TablesPage TablesPage.OpenTables", "wait 2.5");
        // Presses the watch button on the row found by TableRow; the caller's wait decides how far
        // into the scripted game the spectator has got when the asserts run.
        Do("call " + TableRow(tableId) + "/btn Events.TableBtn Смотреть", wait);
    }

    // ------------------------------------------------------------------ Bridge

    [Fact]
    public void BridgeAuctionMarksThePanelAndTheDeclarerPlaysTheDummy()
    {
        SignIn("tester@example.com", "tester123");
        // Game type 13 is started directly through MainManager; the 14-second wait covers the deal
        // before the first bid button is clicked.
        Do("call MainManager MainManager.RunGame 13 \"\" Player", "wait 14", "click " + BridgeBids + "1_n", "wait 8");
        // 1NT (seat 1), 2C, pass, pass: every bid up to 2C is off, the calls stand in each seat's column.
        Assert.False(ButtonOn(BridgeBids + "2_c"));
        // 2_d is the next bid above 2C, so it stays on, as does pass (n_a).
        Assert.True(ButtonOn(BridgeBids + "2_d") && ButtonOn(BridgeBids + "n_a"));
        Assert.Equal(new[] { "1БК", "2", "Пас", "Пас" }, Enumerable.Range(1, 4).Select(i => Text("panelGames/BridgeStakesMob/txt_" + i + "/1/txt")));
        // The column's label shows only the level "2"; the suit of seat 2's call is carried by the
        // clubs icon beside it.
        Assert.Equal("iconClubs", Commands.Find("panelGames/BridgeStakesMob/txt_2/1/Sprite").GetComponent<UISprite>().spriteName);

        // A refused bid brings the panel back.
        Do("click " + BridgeBids + "3_n", "wait 3");
        Assert.True(Shown("panelGames/BridgeStakesMob"));
        // An accepted bid hides the bid panel once the auction ends.
        Do("click " + BridgeBids + "2_n", "wait 14");
        Assert.False(Shown("panelGames/BridgeStakesMob"));
        // Seat 3's hand lies face up for the viewer, as the declarer plays it.
        Assert.All(Commands.Find("pl03/all").GetComponentsInChildren<Card>(), c => Assert.True(c.bShow));

        PlayCard("h_2");
        Do("wait 6");
        PlayCard("h_a");
        Do("wait 8");
        PlayCard("s_6");
        Do("wait 3");
        // The play of s_6 was not accepted: the card is back in the hand, and the next play, s_a,
        // goes through.
        Assert.Equal("all", Face("s_6").transform.parent.name);
        PlayCard("s_a");
        Do("wait 6");
        PlayCard("s_2");
        Do("wait 14");

        // After two four-card tricks, seat 1 keeps eleven cards and its pile holds the eight cards
        // taken.
        Assert.Equal(new[] { "c_2", "c_5", "c_9", "c_k", "d_3", "d_7", "d_q", "h_10", "h_4", "s_6", "s_j" }, Faces("pl01/all"));
        Assert.Equal(new[] { "h_2", "h_5", "h_a", "h_k", "s_2", "s_7", "s_8", "s_a" }, Faces("pl01/stake"));
        Assert.Equal(11, Faces("pl03/all").Length);
        AssertWon("120,0,120,0");
    }

    [Fact]
    public void BridgeSpectatorSeesTheTricksToTheEnd()
    {
        // The 30-second wait lets the watched game reach its end panel.
        WebWatch(13, "15", "wait 30");
        foreach (string seat in new[] { "pl01", "pl02", "pl03", "pl04" })
            Assert.Equal(11, Faces(seat + "/all").Length);
        Assert.Equal(new[] { "c_3", "c_4", "c_6", "d_2", "d_4", "d_9", "h_3", "h_8", "s_3", "s_4", "s_5" }, Faces("pl03/all"));
        Assert.Equal(new[] { "h_2", "h_5", "h_a", "h_k", "s_2", "s_7", "s_8", "s_a" }, Faces("pl01/stake"));
        AssertWon("120,0,120,0");
    }

    /// <summary>A game replayed from the own profile's history on the mobile build (the index-th game of
    /// the profile's list), or from another player's profile.</summary>
    void MobileReplay(int game, string gid, string profileOf = null)
    {
        // With no profile id, the own profile is opened. The index-th game of the list is clicked,
        // the panel slides left twice to reach the history, and the watch button of the history
        // row named by gid starts the replay.
        Do(profileOf == null ? "call UI Root/Main UIScreenMain.BtnMale_Clicked" : "call UI Root/Profile UIScreenProfile.ShowPlayerProfile " + profileOf,
           "wait 2", "click UI Root/Profile/gamesListGrid/GamesListItem(Clone)[" + game + "]", "wait 1",
           "call UI Root/Profile UIScreenProfile.SlideToLeft", "wait 1", "call UI Root/Profile UIScreenProfile.SlideToLeft", "wait 1",
           "call UI Root/Profile/GameInfoSlider/history/historyScroll/historyTable/" + gid + " Profile_HistoryTableItem.WatchBtnClicked");
    }

    [Fact]
    public void BridgeReplayForADefenderPlaysEverySeatsCards()
    {
        SignIn("ivan@example.com", "ivanpass1");
        // Replays the fifth game of profile "1", history entry "105".
        MobileReplay(5, "105", "1");
        Do("wait 50");
        foreach (string seat in new[] { "pl01", "pl02", "pl03", "pl04" })
            Assert.Equal(11, Faces(seat + "/all").Length);
        Assert.Equal(new[] { "h_2", "h_5", "h_a", "h_k", "s_2", "s_7", "s_8", "s_a" }, Faces("pl01/stake"));
        // Even when the viewer is a defender, seat 3's cards are shown face up in the replay.
        Assert.All(Commands.Find("pl03/all").GetComponentsInChildren<Card>(), c => Assert.True(c.bShow));
    }

    [Fact]
    public void BridgeRestoredAfterATrickKeepsItsPileAndPlaysOn()
    {
        // Signing in lands straight in a game in progress, so the wait is longer than the default.
        SignIn("maria@example.com", "mariapass1", "wait 8");
        // The restored trick is shown on its seat's pile.
        Assert.Equal(new[] { "h_2", "h_5", "h_a", "h_k" }, Faces("pl01/stake"));
        PlayCard("s_a");
        Do("wait 4");
        // Playing s_a puts it in the centre next to s_7, which was already on the table when the
        // game was restored.
        Assert.Equal(new[] { "s_7", "s_a" }, Faces("posCenter"));
    }

    [Fact]
    public void BridgeCallsAreLabelledAndOnlyABidDisablesButtons()
    {
        SignIn("tester@example.com", "tester123");
        Do("call MainManager MainManager.RunGame 13 \"\" Player", "wait 8");
        // The manager is found by its object name, and the private MarkState is called with a call
        // code and a seat number.
        BridgeManager bridge = Manager<BridgeManager>("_Bridge");
        Invoke(bridge, "MarkState", "k", 2);
        Invoke(bridge, "MarkState", "rk", 3);
        // Neither "k" nor "rk" turns off any bid button: the lowest, the highest and pass all stay
        // on.
        Assert.All(new[] { "1_c", "7_n", "n_a" }, b => Assert.True(ButtonOn(BridgeBids + b)));
        Invoke(bridge, "MarkState", "3_h", 4);
        Invoke(bridge, "MarkState", "5_n", 2);
        // For the 3_h bid the label shows only the level, "3", while "k" and "rk" are shown as
        // they are.
        Assert.Equal(new[] { "k", "rk", "3" }, new[] { 2, 3, 4 }.Select(pl => Text("panelGames/BridgeStakesMob/txt_" + pl + "/1/txt")));
        // Seat 2's second call fills the next row (2) of its column.
        Assert.Equal("5БК", Text("panelGames/BridgeStakesMob/txt_2/2/txt"));
        // The 3_h bid by seat 4 sets the hearts icon on seat 4's avatar.
        Assert.Equal("iconHearts", bridge._gGUI.trAva_04.Find("trump/icon").GetComponent<UISprite>().spriteName);
        // Bids up to and including 5NT are off after the 5_n call; 6_c and k remain on.
        Assert.False(ButtonOn(BridgeBids + "5_n"));
        Assert.True(ButtonOn(BridgeBids + "6_c") && ButtonOn(BridgeBids + "k"));
        // The player's own avatar fills slot 01.
        Assert.NotNull(bridge._gGUI.trAva_01.Find("timer/avatar/MaskedPanel/avatar").GetComponent<UITexture>().mainTexture);
    }

    // ------------------------------------------------------------------ King

    [Fact]
    public void KingRoundsAnnounceTheRuleTakeTricksAndScore()
    {
        SignIn("tester@example.com", "tester123");
        // Game type 15 is started the same way as Bridge.
        Do("call MainManager MainManager.RunGame 15 \"\" Player", "wait 14");
        // The first round's rule is shown in the Claim panel before any card is played.
        Assert.Equal("Не брать взяток!", Text("panelGames/Claim/txt"));
        PlayCard("c_9");
        Do("wait 3");
        // c_9 stays in the hand: the play was refused, and c_7 is then played instead.
        Assert.Equal("all", Face("c_9").transform.parent.name);
        PlayCard("c_7");
        Do("wait 12");
        PlayCard("d_8");
        Do("wait 25");
        // By then a new round has begun and shows its own rule.
        Assert.Equal("Не брать валетов!", Text("panelGames/Claim/txt"));
        Assert.Equal(new[] { "c_8", "c_j", "d_9", "h_7", "h_8", "s_10", "s_9", "s_q" }, Faces("pl01/all"));
        Assert.All(Commands.Find("pl01/all").GetComponentsInChildren<Card>(), c => Assert.True(c.bShow));
        // All four seats end with negative scores.
        AssertWon("-4,-30,-10,-6");
    }

    [Fact]
    public void KingSpectatorSeesATableCardAtTheSeatThatPlayedIt()
    {
        // The short wait catches the spectator mid-trick, while the led card is still on the
        // table.
        WebWatch(15, "16", "wait 2.8");
        // Seat 2 led d_7: its card lies on seat 2's side of the table (left, as seen from seat 1).
        Assert.Equal("posCenter", Face("d_7").transform.parent.name);
        // A local x below -7 puts the card left of the centre.
        Assert.True(Face("d_7").transform.localPosition.x < -7f);
    }

    [Fact]
    public void KingReplayShowsTheViewersHandInEachRound()
    {
        SignIn("tester@example.com", "tester123");
        MobileReplay(7, "106");
        Do("wait 45");
        // The viewer's hand is the same one the live King test ends with, all face up.
        Assert.Equal(new[] { "c_8", "c_j", "d_9", "h_7", "h_8", "s_10", "s_9", "s_q" }, Faces("pl01/all"));
        Assert.All(Commands.Find("pl01/all").GetComponentsInChildren<Card>(), c => Assert.True(c.bShow));
    }

    // ------------------------------------------------------------------ Preference

    [Fact]
    public void PreferenceDeclarerTakesTheTalonDiscardsAndLeads()
    {
        // Game type 19 is started as a web random game.
        WebRandomGame(19, "wait 10");
        Do("click " + Pref + "Stages/6_c", "wait 8");
        // After the 6_c bid, that button is off while the next bid up, 6_d, stays on.
        Assert.False(ButtonOn(Pref + "Stages/6_c"));
        Assert.True(ButtonOn(Pref + "Stages/6_d"));
        // The declarer holds twelve cards here, two more than a normal hand, and the discard
        // button is shown.
        Assert.Equal(new[] { "c_10", "c_7", "c_8", "c_9", "c_a", "c_j", "c_k", "c_q", "d_7", "d_8", "h_7", "h_8" }, Faces("pl01/all"));
        Assert.True(Shown(Pref + "btnDropCards"));
        // Each card gets one click only, which selects it without playing it; the discard button
        // then drops both.
        foreach (string face in new[] { "h_7", "h_8" })
            Do("click " + PathOf(Face(face).transform), "wait 0.5");
        Do("click " + Pref + "btnDropCards", "wait 12");
        // The dropped cards lie in posClear.
        Assert.Equal(new[] { "h_7", "h_8" }, Faces("posClear"));
        PlayCard("c_7");
        Do("wait 3");
        // c_7 stays in the hand, so c_a is played next.
        Assert.Equal("all", Face("c_7").transform.parent.name);
        PlayCard("c_a");
        Do("wait 14");
        Assert.Equal(9, Faces("pl01/all").Length);
        // The trick taken holds three cards, one per seat.
        Assert.Equal(new[] { "c_a", "d_10", "d_9" }, Faces("pl01/stake"));
        AssertWon("12,-4,-4");
    }

    [Fact]
    public void PreferenceForFourSitsOutInTurnAndWhists()
    {
        SignIn("tester@example.com", "tester123");
        // The game chosen on the main screen; the mobile random game of Preference is for four.
        GlobalData.game_ss_type = 19;
        Do("call UI Root/GameInfo UIScreenGameInfo.Show False", "wait 2", "call UI Root/GameInfo UIScreenGameInfo.Btn_RandomGamePlayClicked", "wait 42");
        // Deal 1 left seat 1 out, deal 2 seat 2: seat 1 holds ten cards, seat 2 none.
        Assert.Equal(10, Faces("pl01/all").Length);
        // Seat 2 sits out the deal the test lands in, so its hand is empty while seat 1 holds ten
        // cards.
        Assert.Empty(Faces("pl02/all"));
        // Passing brings up the pass-or-whist panel, and the whist button is taken.
        Do("click " + Pref + "Stages/n_a", "wait 14");
        Assert.True(Shown(Pref + "PasOrVist"));
        Do("click " + Pref + "PasOrVist/vist", "wait 6");
        PlayCard("c_7");
        Do("wait 10");
        // The trick is taken by seat 3 and holds three cards, since only three seats play the
        // deal.
        Assert.Equal(new[] { "c_7", "s_7", "s_a" }, Faces("pl03/stake"));
        Assert.Equal(9, Faces("pl01/all").Length);
    }

    [Fact]
    public void PreferenceRestoredPlayerSeesHisHandAndTheTableCardTakenInTheTrick()
    {
        SignIn("sergey@example.com", "sergeypass1", "wait 6");
        Assert.Equal(new[] { "c_10", "c_7", "c_8", "c_9", "c_j", "c_k", "c_q", "d_7", "d_8" }, Faces("pl01/all"));
        // Each card in the restored hand is face up and none has bBolvanka set.
        Assert.All(Commands.Find("pl01/all").GetComponentsInChildren<Card>(), c => Assert.True(c.bShow && !c.bBolvanka));
        Do("wait 8");
        // The trick taken after the restore is shown on the seat's pile.
        Assert.Equal(new[] { "c_a", "d_10", "d_9" }, Faces("pl01/stake"));
        // The restored seats count on the end screen.
        Assert.Equal("12", Text("GUI/GameGUI/panelEnd/prizes/countItem3/chet_1"));
    }

    [Fact]
    public void PreferenceReplayDiscardsAndPlaysTheViewersCards()
    {
        SignIn("tester@example.com", "tester123");
        MobileReplay(8, "107");
        Do("wait 40");
        // The replay ends with the same hand, discard and taken trick as the live Preference test.
        Assert.Equal(new[] { "c_10", "c_7", "c_8", "c_9", "c_j", "c_k", "c_q", "d_7", "d_8" }, Faces("pl01/all"));
        Assert.Equal(new[] { "h_7", "h_8" }, Faces("posClear"));
        Assert.Equal(new[] { "c_a", "d_10", "d_9" }, Faces("pl01/stake"));
    }

    [Fact]
    public void PreferenceBidPanelAndCallLabels()
    {
        WebRandomGame(19, "wait 10");
        Preference pref = Manager<Preference>("_Preference");

        // The no-talon toggle leaves the 9 and 10 bids and misère; a second click brings the others back.
        Do("click " + Pref + "Stages/m_m_n");
        Assert.False(ButtonOn(Pref + "Stages/8_n"));
        Assert.True(ButtonOn(Pref + "Stages/9_s") && ButtonOn(Pref + "Stages/m_m"));
        Do("click " + Pref + "Stages/m_m_n");
        Assert.True(ButtonOn(Pref + "Stages/6_s"));

        // After misère only the 9 bids, pass and the toggle stay.
        Invoke(pref, "MarkState", "m_m");
        Assert.False(ButtonOn(Pref + "Stages/10_s") || ButtonOn(Pref + "Stages/8_h"));
        Assert.True(ButtonOn(Pref + "Stages/9_h") && ButtonOn(Pref + "Stages/n_a") && ButtonOn(Pref + "Stages/m_m_n"));

        // Three parallel arrays: each call given to seat 2, the label expected for it, and the
        // suit icon expected, or null when no icon should show.
        string[] calls = { "n_a", "vist", "m_m", "7_h", "10_d", "8_s-n", "6_n" };
        string[] labels = { "Пас", "Вист", "Миз", "7", "10", "8БП", "6" };
        string[] icons = { null, null, null, "iconHearts", "iconDiamonds", "iconPeaks", null };
        for (int i = 0; i < calls.Length; i++)
        {
            // MarkPlState writes into seat 2's avatar, so trAva_02's trump node is read back after
            // each call.
            Invoke(pref, "MarkPlState", calls[i], 2);
            Transform trump = pref._gGUI.trAva_02.Find("trump");
            Assert.Equal(labels[i], trump.Find("txt").GetComponent<UILabel>().text);
            // The icon object is active only for calls that carry a suit.
            Assert.Equal(icons[i] != null, trump.Find("icon").gameObject.activeSelf);
            if (icons[i] != null) Assert.Equal(icons[i], trump.Find("icon").GetComponent<UISprite>().spriteName);
        }
    }

    // ------------------------------------------------------------------ Pineapple

    /// <summary>A card put on a free slot of the own board: the card, then the slot.</summary>
    void Place(string face, int row, int slot)
    {
        // Clicks the card, then the numbered slot of the given row of seat 1's board, waiting half
        // a second after each click.
        Do("click " + PathOf(Face(face).transform), "wait 0.5", "click pl01/line" + row + "/" + slot, "wait 0.5");
    }

    static string[] Bonuses()
    {
        // Only active root objects named imgText(Clone) count; hidden ones from earlier rounds are
        // skipped.
        return Host.Roots().Where(r => r.name == "imgText(Clone)" && r.activeSelf).Select(r => r.transform.Find("txt").GetComponent<UILabel>().text).ToArray();
    }

    [Fact]
    public void PineapplePlacesRowsSendsAndScoresRoyalties()
    {
        WebRandomGame(20, "wait 8");
        // The counter reads game 1 of 3.
        Assert.Equal("1/3", Text("UI Root/gameCount"));
        // Five dealt: sending is offered once all five are placed. The first try puts h_9 and d_7 the other
        // way round: refused, the cards can move again; swapped, it goes.
        Place("d_7", 1, 1);
        Place("h_9", 1, 2);
        Place("c_2", 2, 1);
        Place("s_q", 3, 1);
        Assert.False(Shown(PineUi + "btnSend1"));
        Place("h_q", 3, 2);
        Assert.True(Shown(PineUi + "btnSend1"));
        Do("click " + PineUi + "btnSend1", "wait 2");
        // After the refused send, the send button is still shown and d_7 can move again.
        Assert.True(Shown(PineUi + "btnSend1") && Face("d_7").bCanMove);
        Do("click " + PathOf(Face("d_7").transform), "wait 0.5", "click " + PathOf(Face("h_9").transform), "wait 1",
           "click " + PineUi + "btnSend1", "wait 10");
        // The order is the board's child order, not sorted: h_9, then d_7, after the swap.
        Assert.Equal(new[] { "h_9", "d_7" }, Commands.Find("pl01/line1").GetComponentsInChildren<Card>().Select(c => c._type.ToString()));

        // Three dealt: one stays in the hand.
        Do("wait 4");
        Place("s_3", 1, 3);
        // One of the three cards placed is not enough to show the send button; two are needed.
        Assert.False(Shown(PineUi + "btnSend1"));
        Place("s_2", 2, 2);
        Do("click " + PineUi + "btnSend1", "wait 14");
        // Queens on top pay 7 on each side; three sixes in the opponent's middle row pay 2.
        Assert.Equal(new[] { "2", "7", "7" }, Bonuses().OrderBy(b => b));
        Assert.Equal(new[] { "c_6", "d_6", "h_6" }, Faces("pl02/line2"));
        Place("d_9", 1, 4);
        Place("c_9", 2, 3);
        Do("click " + PineUi + "btnSend1", "wait 14");

        // The fantasy: fourteen cards, thirteen placed, one dropped.
        Assert.Equal("2/3", Text("UI Root/gameCount"));
        string[] rows = { "c_3", "d_4", "h_5", "s_6", "c_7", "d_8", "h_8", "s_8", "c_k", "d_k", "c_a", "d_a", "h_3" };
        for (int i = 0; i < rows.Length; i++)
        {
            Assert.False(Shown(PineUi + "btnSend1"));
            // Row i / 5 + 1 and slot i % 5 + 1: items 0 to 4 fill row 1, items 5 to 9 fill row 2,
            // and item 12, h_3, goes to row 3, slot 3. Send stays hidden until the last card is
            // placed.
            Place(rows[i], i / 5 + 1, i % 5 + 1);
        }
        Do("wait 1");
        Assert.True(Shown(PineUi + "btnSend1"));
        Do("click " + PineUi + "btnSend1", "wait 20");
        // A straight at the bottom pays 2, a full house in the middle 12, aces on top 9.
        Assert.Equal(new[] { "12", "2", "9" }, Bonuses().OrderBy(b => b));
        AssertWon("30,-30");
    }

    [Fact]
    public void PineappleSpectatorSeesTheOpponentsDiscardCleared()
    {
        WebWatch(20, "18", "wait 9.5");
        // Seat 2 kept one of its three cards (c_a); when seat 1 gets its next three, it goes back to the deck.
        Assert.Empty(Faces("pos02"));
        Assert.Equal(new[] { "c_6", "d_6", "h_6" }, Faces("pl02/line2"));
        Assert.Equal(new[] { "c_q", "d_q" }, Faces("pl02/line3"));
    }

    [Fact]
    public void PineappleReplayPlacesTheViewersCardsAndClearsHisDiscard()
    {
        SignIn("tester@example.com", "tester123");
        MobileReplay(9, "108");
        Do("wait 36.5");
        Assert.Equal(new[] { "d_7", "d_9", "h_9", "s_3" }, Faces("pl01/line1"));
        Assert.Equal(new[] { "c_2", "c_9", "s_2" }, Faces("pl01/line2"));
        // The viewer's card that is not placed stays in pos01.
        Assert.Equal(new[] { "s_9" }, Faces("pos01"));
    }

    [Fact]
    public void PineappleRestoredPlayerPlacesHisCards()
    {
        SignIn("olga@example.com", "olgapass1", "wait 3");
        // The restored hand holds three cards waiting to be placed.
        Assert.Equal(new[] { "s_2", "s_3", "s_4" }, Faces("pos01"));
        Assert.Equal(new[] { "c_6", "d_6" }, Faces("pl02/line2"));
        Place("s_3", 1, 3);
        Place("s_2", 2, 2);
        Do("wait 0.5", "click " + PineUi + "btnSend1", "wait 14");
        // Expected faces are sorted too, to match the order Faces returns.
        Assert.Equal(new[] { "d_9", "c_9", "s_9" }.OrderBy(f => f), Faces("pos01"));
        Assert.Equal(new[] { "d_7", "h_9", "s_3" }, Faces("pl01/line1"));
    }

    /// <summary>
    /// Each case checks the royalty for a combination in a given row; the same combination can pay
    /// differently per row, e.g. a straight pays 2 in row 1 and 4 in row 2, and three fives pay 0
    /// in row 1 and 2 in row 2.
    /// </summary>
    [Theory]
    [InlineData(GlobalData.CardCombo.Straight, 1, 2)]
    [InlineData(GlobalData.CardCombo.Straight, 2, 4)]
    [InlineData(GlobalData.CardCombo.FullHouse, 2, 12)]
    [InlineData(GlobalData.CardCombo.RoyalFlush, 1, 25)]
    [InlineData(GlobalData.CardCombo.Set555, 1, 0)]
    [InlineData(GlobalData.CardCombo.Set555, 2, 2)]
    [InlineData(GlobalData.CardCombo.SetAAA, 3, 22)]
    [InlineData(GlobalData.CardCombo.Pair66, 3, 1)]
    [InlineData(GlobalData.CardCombo.PairQQ, 2, 0)]
    [InlineData(GlobalData.CardCombo.Flush, 3, 0)]
    public void PineappleRoyaltiesDependOnTheRow(GlobalData.CardCombo combo, int row, int royalty)
    {
        // A fresh object with a PineappleManager is made for each case, and its private Calcl is
        // called with the combination and row; the boxed result is compared with the expected int.
        PineappleManager game = new GameObject("game").AddComponent<PineappleManager>();
        Assert.Equal(royalty, Invoke(game, "Calcl", combo, row));
    }
}
