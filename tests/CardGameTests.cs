/*
 * Plays the card games through both client builds by sending command strings to Do, then reads the
 * scene back from GameObject names, sprite names and label texts under fixed paths. The helpers
 * flatten what is on screen into strings a test can compare: active child names, the faces the
 * cards show, the rows of the score table, the end panel, and the log lines for one request. Each
 * test boots a build and enters a game, whether random, picked from the table list, opened from
 * the history or restored on sign-in. It then clicks through the moves, waiting long enough for
 * the scripted replies to arrive. The inherited Log grows over the whole test, so the last line
 * Sent returns is the newest request and Single checks there was exactly one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;

/// <summary>The in-game GUI of both builds and the card games Fool (classic and transfer), Thousand, Deberch and
/// Belot: scripted games through the server stand-in (data/games/9, 10, 14, 11, 12.txt) played by clicks, their
/// entry modes, and the rules the clients decide themselves.</summary>
public class CardGameTests : PlayerTest
{
    /// <summary>
    /// Seat 1 under My and seat 3 under Opponent hold the two players' widgets in these games;
    /// Fools holds the pass, take and transfer buttons.
    /// </summary>
    const string Hand = "pl01/all", Panel = "panelGames", Fools = Panel + "/Fools", Gui = "GUI/GameGUI", End = Gui + "/panelEnd";
    const string My = "UI Root/avaPoses/2/1", Opponent = "UI Root/avaPoses/2/2";

    static MainManager Manager { get { return Commands.Find("MainManager").GetComponent<MainManager>(); } }

    /// <summary>
    /// Only active children count, so a card hidden in a container is left out. Sorting with the
    /// default string comparer makes deal order irrelevant and puts "s_10" before "s_9".
    /// </summary>
    static string Sorted(string path)
    {
        return string.Join(",", Commands.Find(path).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).OrderBy(n => n));
    }

    /// <summary>
    /// Unlike Sorted, this counts inactive children too.
    /// </summary>
    static int Count(string path) { return Commands.Find(path).transform.childCount; }

    /// <summary>The faces of the cards under path (Thousand swaps faces between card objects).</summary>
    static string Faces(string path)
    {
        // Every child must have an "img" child, or Find returns null and the lookup throws.
        return string.Join(",", Commands.Find(path).transform.Cast<Transform>().Select(t => t.Find("img").GetComponent<UISprite>().spriteName).OrderBy(n => n));
    }

    /// <summary>The path of the hand's card that shows this face.</summary>
    static string Card(string face)
    {
        // Single throws if no card or more than one card in the hand shows the face. The path uses
        // the object's name, which need not match the face.
        return Hand + "/" + Commands.Find(Hand).transform.Cast<Transform>().Single(t => t.Find("img").GetComponent<UISprite>().spriteName == face).name;
    }

    /// <summary>A card is played as a user plays it: a click lifts it, a second click on it plays it.</summary>
    void Play(string face)
    {
        // The path is resolved once, before the lift, so both clicks reach the same object.
        string card = Card(face);
        Do("click " + card, "wait 0.5", "click " + card);
    }

    static string Rows()
    {
        // Each grid row becomes "left|right", and the rows are joined by spaces. A header row of
        // names and one score row of 1 and 0 give "name|name 1|0".
        return string.Join(" ", Commands.Find(Gui + "/panelCount/grid").transform.Cast<Transform>()
            .Select(r => r.Find("chet_1").GetComponent<UILabel>().text + "|" + r.Find("chet_2").GetComponent<UILabel>().text));
    }

    /// <summary>The end panel: result, the two seats' names and prizes, the final score.</summary>
    static string EndPanel()
    {
        // The fields are joined in a fixed order, and an empty label still adds its separator, so
        // a missing text shows up as a double space.
        string prizes = End + "/prizes";
        return string.Join(" ", Text(End + "/gs_stat/txt"), Text(prizes + "/2_1/txtName"), Text(prizes + "/2_1/txtPrize"),
            Text(prizes + "/2_2/txtName"), Text(prizes + "/2_2/txtPrize"), Text(prizes + "/countItem2/chet_1"), Text(prizes + "/countItem2/chet_2"));
    }

    /// <summary>
    /// Keeps the lines that start with "server: " and contain the request text, for example
    /// "do_hod" or "games/9/exit".
    /// </summary>
    string[] Sent(string request) { return Log.ToString().Split('\n').Where(l => l.StartsWith("server: ") && l.Contains(request)).ToArray(); }

    /// <summary>
    /// Opens the game's tables page by its numeric id and starts a random game, then waits 12
    /// seconds for the deal.
    /// </summary>
    void WebRandomGame(int id)
    {
        Boot(false);
        Do("wait 3", "call MainMenu MainMenuPage.OnClickGame " + id, "wait 2.5", "call UI Root/TablesPage TablesPage.OpenRandomTab",
           "call UI Root/TablesPage TablesPage.RunRandomGame", "wait 12");
    }

    /// <summary>
    /// The wait after TryEnter lets the main screen load, or a game the account left running.
    /// </summary>
    void MobileSignIn(string mail, string password)
    {
        Boot(true);
        Do("call UI Root/Loader UIScreenLoader.EnterMail " + mail, "call UI Root/Loader UIScreenLoader.EnterPass " + password,
           "call UI Root/Loader UIScreenLoader.TryEnter", "wait 4");
    }

    // ------------------------------------------------------------------ the in-game GUI and Fool

    [Fact]
    public void FoolClassicFromAWebRandomGameToTheEndScreenAndBackToTheLobby()
    {
        WebRandomGame(9);
        Assert.Equal("c_6,c_8,d_k,h_a,s_10,s_9", Sorted(Hand));
        Assert.Equal(6, Count("pl02/all"));
        Assert.Equal("h_7", Sorted("posKoloda/trump"));
        // The trump indicator object is named diamonds whatever the trump is. Its sprite shows the
        // real suit, here hearts for the turned h_7.
        Assert.Equal("iconHearts", Commands.Find(Panel + "/trumps/diamonds").GetComponent<UISprite>().spriteName);
        Assert.Equal(new[] { "Tester", "Ivan" }, new[] { Text(My + "/1/loginTXT"), Text(Opponent + "/3/loginTXT") });
        Assert.Equal(50, Commands.Find(Opponent + "/3/avatar").GetComponent<UITexture>().mainTexture.width);
        Assert.True(Shown(My + "/1/timer"));

        // Attack; Ivan covers; the attacker may only pass, and does.
        Play("c_6");
        Do("wait 6");
        Assert.Equal("c_6,c_9", Sorted("posCenter"));
        Assert.True(Shown(Fools + "/btnPass"));
        Assert.False(Shown(Fools + "/btnGet"));
        // Passing clears the trick: both cards move to posClear, and the scripted opponent's next
        // attack card appears in posCenter.
        Do("click " + Fools + "/btnPass", "wait 12");
        Assert.Equal("c_6,c_9", Sorted("posClear"));
        Assert.Equal("s_6", Sorted("posCenter"));

        // Ivan attacks: the defender may take, or cover the one uncovered card.
        Assert.True(Shown(Fools + "/btnGet"));
        Assert.True(Shown(My + "/1/ramkaGreen"));
        Play("s_9");
        Do("wait 16");
        // A cover is sent as "cover-target", here s_9 on s_6.
        Assert.Contains("hod=s_9-s_6 -> ok", Sent("do_hod").Last());
        // Two cards were played and c_7 and d_7 were drawn, so the hand is back to six.
        Assert.Equal("c_7,c_8,d_7,d_k,h_a,s_10", Sorted(Hand));
        Assert.Equal("c_6,c_9,s_6,s_9", Sorted("posClear"));
        Assert.Equal("Tester|Ivan 1|0", Rows());
        Assert.Equal("Победа! Tester 100 Ivan 0 1 0", EndPanel());

        // Leaving from the end panel sends exactly one exit request, returns to the game list and
        // clears _baseGame.
        Do("click " + End + "/btnExit", "wait 3");
        Assert.Single(Sent("games/9/exit"));
        Assert.True(Shown("UI_RootPanels/panelGame/listGames"));
        Assert.True(Manager._baseGame == null);
    }

    [Fact]
    public void WebGameAvatarsLikeBefriendShowTheProfileAndListTheGuests()
    {
        WebRandomGame(9);
        string ivan = Opponent + "/3";
        // This opponent is already a friend, so the friend button sends friends_del and its
        // tooltip then offers to add him.
        Do("click " + ivan + "/btnAddLikes", "click " + ivan + "/btnAddFriend", "wait 1");
        Assert.Equal("icoSmile", Commands.Find(ivan + "/btnAddLikes/likes").GetComponent<UISprite>().spriteName);
        Assert.Equal("Добавить в друзья", Text(ivan + "/btnAddFriend/tip/txt"));
        Assert.Contains("guid=3 -> ok", Sent("user/friends_del").Single());

        // Anna comes to watch; the guests panel polls the list and shows her.
        using (HttpClient http = new HttpClient())
            http.PostAsync(Server.Url + "/api.php", new FormUrlEncodedContent(new Dictionary<string, string>
                { { "api", "games" }, { "api_2", "9" }, { "func", "init_guest" }, { "hash", "hash_anna" }, { "gid", "500" } })).Wait();
        // The guest joined by a direct api call, so the panel learns of her only when it polls
        // after it opens.
        Do("click " + Gui + "/btnGuests", "wait 3");
        Assert.Equal("Anna", Text(Gui + "/panelGuests/grid/4/login"));

        Do("click " + ivan + "/avatar", "wait 2");
        Assert.Equal("Ivan Petrov", Text("GuiMenuController/ProfilePage/_modalProfile/loginTXT"));

        // Giving up asks first; "no" goes back to the game, "yes" leaves it.
        Do("click " + Gui + "/btnExit");
        // Exit does not leave at once; it asks first.
        Assert.True(Shown(Gui + "/panelGiveUp"));
        Do("click " + Gui + "/panelGiveUp/btnNo");
        Assert.False(Shown(Gui + "/panelGiveUp"));
        // After "no", clicks on the board are enabled again.
        Assert.True(GlobalData.game_3d_click);
        Do("click " + Gui + "/btnExit", "click " + Gui + "/panelGiveUp/btnYes", "wait 3");
        Assert.Single(Sent("games/9/exit"));
        Assert.True(Shown("UI_RootPanels/panelGame/listGames"));
    }

    [Fact]
    public void MobileFoolShowsTurnsAndTheOpponentsCardsAndGivingUpLeavesForTheLobby()
    {
        MobileSignIn("tester@example.com", "tester123");
        // The roulette entry opens the game info screen, and its random play button starts the
        // game.
        Do("click " + Roulette("Дурак\nклассический"), "wait 2",
           "call UI Root/GameInfo UIScreenGameInfo.Btn_RandomGamePlayClicked", "wait 14");
        Assert.Equal("c_6,c_8,d_k,h_a,s_10,s_9", Sorted(Hand));
        Assert.Equal(new[] { "Ivan Petrov", "6" }, new[] { Text(Opponent + "/3/txtLogin"), Text(Opponent + "/3/bonesCount/txtNum") });
        Assert.True(Shown("UI Root/Cards/plTimer"));

        Play("c_6");
        Do("wait 6");
        // The mobile build shows the opponent's card count instead of his cards; covering takes it
        // from 6 to 5.
        Assert.Equal("5", Text(Opponent + "/3/bonesCount/txtNum"));
        Assert.Equal("c_6,c_9", Sorted("posCenter"));

        // On mobile the back button opens the same give-up panel as the web exit button.
        Do("call UI Root/Cards UIScreenCards.BackButtonClicked");
        Assert.True(Shown(Gui + "/panelGiveUp"));
        Do("click " + Gui + "/panelGiveUp/btnYes", "wait 3");
        Assert.Single(Sent("games/9/exit"));
        Assert.True(Shown("UI Root/Main"));
        // Leaving the game unloads its scene and returns to EmptyScene.
        Assert.Equal("EmptyScene", Application.loadedLevelName);
    }

    [Fact]
    public void FoolTransferIsOfferedForTheAttacksRankAndCoversFindTheirTargets()
    {
        WebRandomGame(10);
        Assert.Equal("c_6", Sorted("posCenter"));
        // Lifting a card offers the transfer only if it matches the attack's rank: c_8 does not,
        // s_6 does.
        Do("click " + Hand + "/c_8", "wait 0.5");
        Assert.False(Shown(Fools + "/btnCardTransfer"));
        Do("click " + Hand + "/s_6", "wait 0.5");
        Assert.True(Shown(Fools + "/btnCardTransfer"));
        Do("click " + Fools + "/btnCardTransfer", "wait 7");
        // The opponent transfers back with d_6, so three cards wait to be covered.
        Assert.Equal("Перевёл", Text(Panel + "/thinks_2/txt"));
        Assert.Equal("c_6,d_6,s_6", Sorted("posCenter"));

        // Three cards to beat: a cover goes to the card of its suit, to the card clicked on the table, or to the
        // only one left.
        Play("c_8");
        Do("wait 4", "click posCenter/s_6", "wait 0.5");
        Play("h_a");
        Do("wait 4");
        Play("d_k");
        Do("wait 18");
        // The transfer is sent as a move onto n_a, which parses to NoType (see GameRulesTests).
        // The covers follow in the order they were played, each naming the card it landed on.
        Assert.Equal(new[] { "hod=s_6-n_a", "hod=c_8-c_6", "hod=h_a-s_6", "hod=d_k-d_6" },
            Sent("do_hod").Select(l => l.Split(' ').First(w => w.StartsWith("hod="))).ToArray());
        Assert.Equal("c_7,d_7,h_8,s_10,s_8,s_9", Sorted(Hand));
        Assert.Equal("c_6,c_8,d_6,d_k,h_a,s_6", Sorted("posClear"));
        Assert.Equal("Победа! Tester 100 Ivan 0 1 0", EndPanel());
    }

    // ------------------------------------------------------------------ Thousand, Deberch, Belot

    [Fact]
    public void ThousandBidsTakesThePrikupDiscardsAndClaimsAMarriage()
    {
        WebRandomGame(14);
        Assert.Equal("c_10,c_9,c_k,c_q,d_10,d_a,h_k,h_q,s_9,s_a,s_j", Faces(Hand));
        string stakes = Panel + "/ThousandStakes";
        Do("click " + stakes + "/btnMinus", "click " + stakes + "/btnPlus");
        // The stake's value is what btnStake bids, and it then shows on the player's seat.
        Assert.Equal("105", Text(stakes + "/txtStake"));
        Do("click " + stakes + "/btnStake", "wait 10");
        Assert.Equal(new[] { "105", "Пас" }, new[] { Text(My + "/1/trump/txt"), Text(Opponent + "/3/trump/txt") });
        // Winning the bid adds the prikup to the hand: c_a and h_a join, taking it from 11 to 13.
        Assert.Equal("c_10,c_9,c_a,c_k,c_q,d_10,d_a,h_a,h_k,h_q,s_9,s_a,s_j", Faces(Hand));

        // Two players discard one card: a second pick replaces the first.
        Do("click " + Card("s_9"), "wait 0.5", "click " + Card("c_9"), "wait 0.5", "click " + Panel + "/btnThousandDropCards", "wait 5");
        Assert.Contains("hod=c_9 -> ok", Sent("do_hod").Last());
        // The discarded card goes to the opponent's hand, which grows to 12.
        Assert.Equal(12, Count("pl02/all"));
        Assert.Contains("c_9", Faces("pl02/all"));

        // No marriage before the first trick.
        Do("click " + Card("h_k"), "wait 0.5");
        // A king lifted before the first trick offers no marriage.
        Assert.False(Shown(Panel + "/ClaimMarjag"));
        Play("s_a");
        Do("wait 10", "click " + Card("s_9"), "wait 0.5");
        Assert.False(Shown(Panel + "/ClaimMarjag"));
        Do("click " + Card("h_k"), "wait 0.5");
        // After a trick, lifting h_k with h_q still in hand shows the claim; lifting s_9 does not.
        Assert.True(Shown(Panel + "/ClaimMarjag"));
        Do("click " + Panel + "/ClaimMarjag/btnClaim", "wait 2");
        // A marriage claim is sent as the card followed by its suit letter.
        Assert.Contains("hod=h_k,h -> ok", Sent("do_hod").Last());
        Do("wait 12");
        Assert.Equal("iconHearts", Commands.Find(Panel + "/trumps/diamonds").GetComponent<UISprite>().spriteName);
        // lastStake holds the faces of the last trick played.
        Assert.Equal("h_9,h_k,s_10,s_a", Faces(Panel + "/lastStake"));
        Assert.Equal("Tester|Ivan 120|0", Rows());
        Assert.Equal("Победа! Tester 100 Ivan 0 120 0", EndPanel());
    }

    [Fact]
    public void DeberchRedealsFourSevensExchangesTheSevenAndAnnouncesBella()
    {
        MobileSignIn("tester@example.com", "tester123");
        Do("click " + Roulette("Деберц"), "wait 2",
           "call UI Root/GameInfo UIScreenGameInfo.Btn_RandomGamePlayClicked", "wait 12");
        Do("click " + Panel + "/PasOrPlayMob/btnPlay", "wait 10");
        Assert.Equal("c_7,c_a,d_7,h_7,h_8,h_q,s_7,s_8,s_k", Sorted(Hand));
        // A hand holding all four sevens offers a redeal.
        Assert.True(Shown(Panel + "/ReSetAgain"));
        Do("click " + Panel + "/ReSetAgain/btnYes", "wait 16");
        Assert.Equal("Перераздача у игрока 4ре семёрки", Text(Panel + "/ClaimText/txt"));
        // After the redeal the hand is new and holds only six cards until the next deal step.
        Assert.Equal("c_7,c_8,d_a,h_7,h_q,s_k", Sorted(Hand));

        Do("click " + Panel + "/PasOrPlayMob/btnPlay", "wait 10");
        Assert.True(Shown(Panel + "/Exchange7"));
        // Taking the exchange swaps the player's trump seven for the turned card. h_7 becomes the
        // trump card and h_9 enters the hand.
        Do("click " + Panel + "/Exchange7/btnYes", "wait 6");
        Assert.Equal("h_7", Sorted("posKoloda/trump"));
        Assert.Equal("c_7,c_8,c_a,d_a,h_9,h_k,h_q,s_7,s_k", Sorted(Hand));

        Play("h_q");
        Do("wait 0.5");
        // Playing h_q with h_k in hand, h being trump, asks about the bella.
        Assert.Equal("Объявить Беллу?", Text(Panel + "/ClaimBella/txt"));
        Do("click " + Panel + "/ClaimBella/btnYes", "wait 10");
        // A bella is sent as the card with the letter b.
        Assert.Contains("hod=h_q,b -> ok", Sent("do_hod").Last());
        Assert.Equal("13", Text(My + "/my/txtCount"));
        Play("c_a");
        Do("wait 14");
        Assert.Equal("c_7,c_8,d_a,h_9,h_k,s_7,s_k", Sorted(Hand));
        Assert.Equal("Tester|Ivan 24|0", Rows());
        Assert.Equal("Победа! Tester 100 Ivan 0 24 0", EndPanel());
    }

    [Fact]
    public void BelotChoosesAllTrumpsInTheSecondRoundAndShowsATerz()
    {
        WebRandomGame(12);
        // Passing in the first round moves bidding to the second, where the turned card's suit is
        // no longer offered.
        Do("click " + Panel + "/PasOrPlayToBelot/btnPass", "wait 8");
        string suits = Panel + "/ShuitsNoAndAll";
        // The table's suit (hearts, of the turned card) is not offered again.
        Assert.Equal(new[] { "iconClubs", "iconDiamonds", "iconPeaks" }, new[] { "btn_01", "btn_02", "btn_03" }
            .Select(b => Commands.Find(suits + "/" + b).GetComponent<UISprite>().spriteName).ToArray());
        Do("click " + suits + "/btnAll", "wait 12");
        // All trumps is sent as "a".
        Assert.Contains("hod=a -> ok", Sent("do_hod").Last());
        Assert.Equal("ВК", Text(Panel + "/trumps/txt"));
        Assert.Equal("Объявить терц?", Text(Panel + "/ClaimBellaBelot/txt"));
        Do("click " + Panel + "/ClaimBellaBelot/btnYes", "wait 8");
        // The announced terz is sent as "combo", without naming its cards.
        Assert.Contains("hod=combo -> ok", Sent("do_hod").Last());
        Assert.Equal("c_7,c_8,c_a,d_a,d_j,d_k,d_q,s_7,s_k", Sorted(Hand));
        Play("c_a");
        Do("wait 14");
        // The last trick is read unsorted, in the order it was played: the player's c_a, then the
        // reply c_9.
        Assert.Equal("c_a,c_9", string.Join(",", Commands.Find(Panel + "/lastStake").transform.Cast<Transform>().Select(t => t.name)));
        Assert.Equal("Tester|Ivan 31|0", Rows());
        Assert.Equal("Победа! Tester 100 Ivan 0 31 0", EndPanel());
    }

    // ------------------------------------------------------------------ entry modes

    [Fact]
    public void AGuestWatchesATableFromItsStateToTheEnd()
    {
        Boot(false);
        Do("wait 3", "call MainMenu MainMenuPage.OnClickGame 9", "wait 2.5", "call UI Root/TablesPage TablesPage.OpenTables", "wait 2.5");
        // A row's name holds comma-separated fields, and the second is the table id; Single fails
        // unless exactly one row has id 13.
        string row = Commands.Find("UI_RootPanels/panelTables/tab02/tables/grid").transform.Cast<Transform>().Single(r => r.name.Split(',')[1] == "13").name;
        Do("call UI_RootPanels/panelTables/tab02/tables/grid/" + row + "/btn Events.TableBtn Смотреть", "wait 12");
        // The guest joins mid-game and gets the whole state: two hands of 6, 19 cards in the deck
        // and 4 discarded.
        Assert.Equal(new[] { 6, 6, 19, 4 }, new[] { Count(Hand), Count("pl02/all"), Count("posKoloda/all"), Count("posClear") });
        Assert.Equal("h_7", Sorted("posKoloda/trump"));
        // The score table already holds one finished game before the guest came.
        Assert.Equal("Tester|Ivan 0|0 1|0", Rows());
        Assert.Equal("Выйти", Text(Gui + "/btnExit/tip/txt"));
        // A guest gets no board clicks.
        Assert.False(GlobalData.game_3d_click);
        Do("wait 6");
        Assert.Equal("Победа! Tester 100 Ivan 0 1 0", EndPanel());
    }

    [Fact]
    public void AReplayFromTheProfileHistoryPlaysTheWholeGame()
    {
        MobileSignIn("guest@example.com", "guest1234");
        string profile = "UI Root/Profile";
        Do("call UI Root/Main UIScreenMain.BtnMale_Clicked", "wait 2");
        // The second entry of the profile's games list is clicked directly, since no command path
        // names it.
        Commands.Click(Commands.Find(profile + "/gamesListGrid").transform.GetChild(1).gameObject);
        // Two slides reach the history page, where row 1071 is the game to watch.
        Do("wait 1", "call " + profile + " UIScreenProfile.SlideToLeft", "wait 1", "call " + profile + " UIScreenProfile.SlideToLeft", "wait 1",
           "call " + profile + "/GameInfoSlider/history/historyScroll/historyTable/1071 Profile_HistoryTableItem.WatchBtnClicked", "wait 10");
        Assert.Equal(BaseGame.ENTER_STATUS.History, Manager._baseGame.enterStatus);
        Do("wait 25");
        Assert.Equal(new[] { 6, 6, 4 }, new[] { Count(Hand), Count("pl02/all"), Count("posClear") });
        Assert.Equal("Tester|Ivan 1|0", Rows());
        Assert.Equal("Победа! Tester 100 Ivan 0 1 0", EndPanel());
        // A replay only shows moves; it must never send one.
        Assert.Empty(Sent("do_hod"));
    }

    [Fact]
    public void ARestoredGameGoesOnAndARefusedCardGoesBackToTheHand()
    {
        MobileSignIn("anna@example.com", "annapass1");
        Do("wait 8");
        // Signing in with a game still running drops the player straight into it as a player.
        Assert.Equal(BaseGame.ENTER_STATUS.Player, Manager._baseGame.enterStatus);
        Assert.Equal("c_8,d_7,d_k,h_a,s_10,s_9", Sorted(Hand));
        Assert.Equal("s_6", Sorted("posCenter"));
        Assert.True(Shown(Fools + "/btnGet"));

        Play("d_k");
        Do("wait 2");
        // The illegal cover is answered with an error. The card returns to the hand and the table
        // is unchanged.
        Assert.Contains("hod=d_k-s_6 -> error", Sent("do_hod").Single());
        Assert.Equal("c_8,d_7,d_k,h_a,s_10,s_9", Sorted(Hand));
        Assert.Equal("s_6", Sorted("posCenter"));

        Play("s_9");
        Do("wait 16");
        Assert.Equal(4, Count("posClear"));
        Assert.Equal("Победа! Anna 100 Ivan 0 1 0", EndPanel());
    }
}
