/*
 * Drives the mobile and web builds through the start's command language against the base class's
 * test server, and asserts on label texts, shown objects, widget sizes, web page calls and the
 * log. Mobile tests sign in through SignIn, which boots the mobile build and fills the loader's
 * form. Web tests sign in through Web or Boot with a page hash, which the base class runs for 10.5
 * s so the menu knows the player. Helpers build scene paths from shared constants and return texts
 * in the order asked, so assertions compare arrays position by position. xUnit builds a new
 * instance per test and the base constructor resets the game's statics, so each test relies only
 * on the accounts the test server serves.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Profiles, tops, the shops, gifts, the daily bonus, quests and the tutorial of both builds.</summary>
public class ProfileShopTests : PlayerTest
{
    /// <summary>
    /// Path of the mobile profile screen; most of the mobile screen paths below are built from it
    /// or from their own constants.
    /// </summary>
    const string Profile = "UI Root/Profile";
    /// <summary>
    /// The profile's paged slider: in the tests below one SlideToLeft shows the achievements page
    /// and a second one the history page.
    /// </summary>
    const string Pages = Profile + "/GameInfoSlider";

    void SignIn(string mail, string password)
    {
        // The mobile boot skips Boot's 10.5 s web run, so the loader is filled at once; the wait 3
        // lets sign-in finish before the test reads the main screen.
        Boot(true);
        Do("call UI Root/Loader UIScreenLoader.EnterMail " + mail, "call UI Root/Loader UIScreenLoader.EnterPass " + password,
           "call UI Root/Loader UIScreenLoader.TryEnter", "wait 3");
    }

    /// <summary>Leaves the account from the profile's menu and signs another one in.</summary>
    void SwitchTo(string mail, string password)
    {
        // The popup item is chosen by its visible text through the type command. The loader steps
        // then repeat SignIn's steps without booting again.
        Do("call UI Root/Main UIScreenMain.BtnMale_Clicked", "wait 2", "type " + Profile + "/popup_profile_actions Сменить аккаунт", "wait 1",
           "call UI Root/Loader UIScreenLoader.EnterMail " + mail, "call UI Root/Loader UIScreenLoader.EnterPass " + password,
           "call UI Root/Loader UIScreenLoader.TryEnter", "wait 3");
    }

    /// <summary>A tap on the index-th row of a list whose rows share one name.</summary>
    static void Tap(string list, int index)
    {
        // GetChild goes by sibling order, so index is the row's position in the list, not its
        // name; Host.Frame runs one frame so the click has taken effect before the caller reads
        // the screen.
        Commands.Click(Commands.Find(list).transform.GetChild(index).gameObject);
        Host.Frame();
    }

    static string[] Texts(string path, params string[] labels)
    {
        // Labels are read in the order given, so a test can compare the result to an expected
        // array position by position.
        return labels.Select(l => Text(path + "/" + l)).ToArray();
    }

    /// <summary>
    /// Achievement sprites are told apart by this tint: in the tests below white marks a lit one
    /// and black an unlit one.
    /// </summary>
    static Color SpriteColor(string path) { return Commands.Find(path).GetComponent<UISprite>().color; }

    // ------------------------------------------------------------------ mobile profile

    /// <summary>Opens the index-th game of the profile's list and the history page.</summary>
    void ProfileHistory(int game)
    {
        // Picking the game first makes the history page list that game's rows; the waits let each
        // slide finish before the next call.
        Tap(Profile + "/gamesListGrid", game);
        Do("wait 1", "call " + Profile + " UIScreenProfile.SlideToLeft", "wait 1", "call " + Profile + " UIScreenProfile.SlideToLeft", "wait 1");
    }

    /// <summary>
    /// History rows are named by game id, so tests address a row as History plus "/" plus the id.
    /// </summary>
    const string History = Pages + "/history/historyScroll/historyTable";

    /// <summary>
    /// A replay counts as running only when a scene root named _FoolClassic exists; a hidden
    /// profile alone doesn't show that.
    /// </summary>
    static bool GameRuns() { return Host.Roots().Any(r => r.name == "_FoolClassic"); }

    [Fact]
    public void MobileOwnProfileShowsStatisticsAchievementsAndHistoryOfTheChosenGame()
    {
        // The guest account is expected to have 1000 stars, no likes, 10 games and 4 wins on its
        // own profile.
        SignIn("guest@example.com", "guest1234");
        Do("call UI Root/Main UIScreenMain.BtnMale_Clicked", "wait 2");
        Assert.Equal(new[] { "Guest", "1000", "0" }, Texts(Profile, "lbl_playerInfo_name", "lbl_playerInfo_starsCount", "lbl_playerInfo_likesCount"));
        Assert.Equal(new[] { "10", "4", "0", "0" }, Texts(Pages + "/stats", "lbl_stats_totalGamesCount", "lbl_stats_winGamesCount",
            "lbl_stats_weeklyTournamentCount", "lbl_stats_standardTournamentCount"));
        // The present button showing is what later tests use to tell the own profile from another
        // player's.
        Assert.True(Shown(Profile + "/actions/BtnPresent"));

        // Second row of the games list: 40 of 100 experience shows as "40 / 100" and as a slider
        // value of 0.4, compared to three decimals.
        Tap(Profile + "/gamesListGrid", 1);
        Do("wait 1");
        Assert.Equal("Дурак\nклассический", Text(Profile + "/lbl_selectedGameName"));
        Assert.Equal("40 / 100", Text(Pages + "/stats/statsProgressBar/bar/lbl"));
        Assert.Equal(0.4f, Commands.Find(Profile + "/slider_stats_playerExp").GetComponent<UISlider>().value, 3);
        // Picking the same game again shows its statistics again.
        Tap(Profile + "/gamesListGrid", 1);
        Do("wait 1");
        Assert.True(Shown(Pages + "/stats/statsProgressBar"));

        // Two slides left reach the history page, where row names are game ids in display order,
        // 1071 before 1070.
        Do("call " + Profile + " UIScreenProfile.SlideToLeft", "wait 1", "call " + Profile + " UIScreenProfile.SlideToLeft", "wait 1");
        Assert.Equal(new[] { "1071", "1070" }, Commands.Find(History).transform.Cast<Transform>().Select(r => r.name).ToArray());
        Assert.Equal("win", Text(History + "/1071/info/lbl_status"));

        string row = History + "/1071";
        // SelectMessage toggles the row: the first call selects it and grows it to 120 high, the
        // second deselects it back to 67. Object arrays let one assertion check both state and
        // height.
        Do("call " + row + " Profile_HistoryTableItem.SelectMessage", "wait 0.5");
        Assert.Equal(new object[] { true, 120 }, new object[] { Shown(row + "/state_selected"), Commands.Find(row).GetComponent<UIWidget>().height });
        Do("call " + row + " Profile_HistoryTableItem.SelectMessage", "wait 0.5");
        Assert.Equal(new object[] { false, 67 }, new object[] { Shown(row + "/state_selected"), Commands.Find(row).GetComponent<UIWidget>().height });
    }

    [Fact]
    public void MobileReplayIsForOnesOwnGamesUnlessThePlayerIsPro()
    {
        SignIn("guest@example.com", "guest1234");
        // Row 1081 on player 3's history isn't the guest's own game, so the guest, who has no Pro,
        // gets the Pro info panel and no game starts.
        Do("call " + Profile + " UIScreenProfile.ShowPlayerProfile 3", "wait 2");
        ProfileHistory(1);
        Do("call " + History + "/1081 Profile_HistoryTableItem.WatchBtnClicked", "wait 2");
        Assert.True(Shown(Profile + "/InfoAccPro"));
        Assert.False(GameRuns());
        Do("click " + Profile + "/InfoAccPro/btnClose");
        Assert.False(Shown(Profile + "/InfoAccPro"));

        // Back on the own profile, the guest's own game 1071 does replay: the game scene appears
        // and the profile closes. The longer wait lets the replay load.
        Do("call UI Root/Main UIScreenMain.BtnMale_Clicked", "wait 2");
        ProfileHistory(1);
        Do("call " + History + "/1071 Profile_HistoryTableItem.WatchBtnClicked", "wait 5");
        Assert.True(GameRuns());
        Assert.False(Shown(Profile));
    }

    [Fact]
    public void MobileProPlayerReplaysAnotherPlayersGame()
    {
        // Ivan's account is Pro, so another player's game 1070 replays, unlike the guest's try on
        // player 3's game.
        SignIn("ivan@example.com", "ivanpass1");
        Do("call " + Profile + " UIScreenProfile.ShowPlayerProfile 2", "wait 2");
        ProfileHistory(1);
        Do("call " + History + "/1070 Profile_HistoryTableItem.WatchBtnClicked", "wait 5");
        Assert.True(GameRuns());
    }

    [Fact]
    public void MobileFriendButtonsFollowRemovingAndAddingAFriend()
    {
        SignIn("tester@example.com", "tester123");
        // Player 4 is Anna, a friend of the tester at the start, so the remove button shows and
        // the add button is hidden.
        Do("call " + Profile + " UIScreenProfile.ShowPlayerProfile 4", "wait 2");
        Assert.Equal("Anna", Text(Profile + "/lbl_playerInfo_name"));
        Assert.True(Shown(Profile + "/actions/BtnRemove"));
        Assert.False(Shown(Profile + "/actions/BtnAdd"));

        // Choosing the popup's remove item unfriends her. Afterwards the popup is expected to hold
        // only its two other items.
        Do("type " + Profile + "/popup_profile_actions Удалить", "wait 1");
        Assert.True(Shown(Profile + "/actions/BtnAdd"));
        Assert.False(Shown(Profile + "/actions/BtnRemove"));
        Assert.Equal(new[] { "Пожаловаться", "Заблокировать" }, Commands.Find(Profile + "/popup_profile_actions").GetComponent<UIPopupList>().items);

        // The profile is loaded again after BtnAddClicked, so the check sees the friendship after
        // a fresh load and not only the button's state.
        Do("call " + Profile + " UIScreenProfile.BtnAddClicked", "wait 1", "call " + Profile + " UIScreenProfile.ShowPlayerProfile 4", "wait 2");
        Assert.True(Shown(Profile + "/actions/BtnRemove"));
    }

    [Fact]
    public void MobileProfileActionsOpenTheirScreens()
    {
        SignIn("tester@example.com", "tester123");
        // On another player's profile the message and present buttons open the private chat and
        // the shop.
        Do("call " + Profile + " UIScreenProfile.ShowPlayerProfile 3", "wait 2", "call " + Profile + " UIScreenProfile.BtnSelfMessages_Clicked", "wait 1");
        Assert.True(Shown("UI Root/PrivateChat"));
        Do("call " + Profile + " UIScreenProfile.BtnPresentClicked", "wait 1");
        Assert.True(Shown("UI Root/Shop"));

        // On the own profile the popup's items open the messages and contacts screens. The quit
        // item is checked through Application.isQuitting and comes last, since it ends the game.
        Do("call UI Root/Main UIScreenMain.BtnMale_Clicked", "wait 2", "type " + Profile + "/popup_profile_actions Сообщения", "wait 1");
        Assert.True(Shown("UI Root/Messages"));
        Do("type " + Profile + "/popup_profile_actions Контакты", "wait 1");
        Assert.True(Shown("UI Root/Contacts"));
        Do("type " + Profile + "/popup_profile_actions Выход из игры");
        Assert.True(Application.isQuitting);
    }

    [Fact]
    public void MobileProfileShowsTheGiftsThePlayerGot()
    {
        SignIn("tester@example.com", "tester123");
        Do("call UI Root/Main UIScreenMain.BtnMale_Clicked", "wait 2");
        // The tester has two gifts, so the no-gifts text stays hidden. Player 4 has none, so the
        // grid empties and the text shows; the longer wait covers that profile's load.
        Assert.Equal(2, Commands.Find(Profile + "/presentsGrid").transform.childCount);
        Assert.False(Shown(Profile + "/_txtNoGifts"));
        Do("call " + Profile + " UIScreenProfile.ShowPlayerProfile 4", "wait 5");
        Assert.Equal(0, Commands.Find(Profile + "/presentsGrid").transform.childCount);
        Assert.True(Shown(Profile + "/_txtNoGifts"));
    }

    [Fact]
    public void MobileAchievementCodesLightTheirSprites()
    {
        SignIn("ivan@example.com", "ivanpass1");
        // One slide left shows the achievements page.
        Do("call UI Root/Main UIScreenMain.BtnMale_Clicked", "wait 2", "call " + Profile + " UIScreenProfile.SlideToLeft", "wait 1");
        string grid = Pages + "/achievements/achievementsGrid/";
        // Sprites are named by code pairs. The lit ones are collected in grid order and must be
        // exactly these four, while 1,10 stays black.
        string[] lit = Commands.Find(Pages + "/achievements/achievementsGrid").transform.Cast<Transform>()
            .Where(s => s.GetComponent<UISprite>().color == Color.white).Select(s => s.name).ToArray();
        Assert.Equal(new[] { "6,6m", "1,1000", "2,100", "3,8" }, lit);
        Assert.Equal(Color.black, SpriteColor(grid + "1,10"));
    }

    [Fact]
    public void MobileOneGameHistoryAndOneAchievementAreShown()
    {
        SignIn("tester@example.com", "tester123");
        // Player 4 has one lit achievement and one history row, so single entries must show.
        Do("call " + Profile + " UIScreenProfile.ShowPlayerProfile 4", "wait 2", "call " + Profile + " UIScreenProfile.SlideToLeft", "wait 1");
        Assert.Equal(Color.white, SpriteColor(Pages + "/achievements/achievementsGrid/6,5d"));
        ProfileHistory(1);
        Assert.Equal(new[] { "1081" }, Commands.Find(History).transform.Cast<Transform>().Select(r => r.name).ToArray());
    }

    // ------------------------------------------------------------------ mobile tops, shop, bonus, roulette

    const string Tops = "UI Root/Statistics";

    [Fact]
    public void MobileTopsHighlightThePlayerAndOpenAProfile()
    {
        // BtnGear opens the tops screen; in the first game's top 100 players 3, 4 and 1 come
        // first.
        SignIn("tester@example.com", "tester123");
        Do("call UI Root/Main UIScreenMain.BtnGear_Clicked", "wait 2");
        Tap(Tops + "/gamesListGrid", 0);
        Do("wait 1");
        string grid = Tops + "/_backTop100/scrollTop100/gridTop100";
        Assert.Equal(new[] { "3", "4", "1" }, Commands.Find(grid).transform.Cast<Transform>().Take(3).Select(r => r.name).ToArray());
        // The tester's row, 1, is third: the own-place label gives 3 and only that row's selection
        // background shows. Player 3's progress label is expected as 90/300.
        Assert.Equal("Вы на 3", Text(Tops + "/_MyPlace"));
        Assert.True(Shown(grid + "/1/tweenWrapper/bgSelect"));
        Assert.False(Shown(grid + "/3/tweenWrapper/bgSelect"));
        Assert.Equal("90/300", Text(grid + "/3/Info/ProgressBar/txtPercent"));

        // TopMy switches to the list around the player, where the own row is again highlighted;
        // clicking row 3 opens Ivan Petrov's profile.
        Do("call " + Tops + " UIScreenStatistics.TopMy", "wait 1");
        Assert.True(Shown(Tops + "/_backTopMy/scrollTopMy/gridTopMy/1/tweenWrapper/bgSelect"));
        Do("click " + Tops + "/_backTopMy/scrollTopMy/gridTopMy/3", "wait 2");
        Assert.True(Shown(Profile));
        Assert.Equal("Ivan Petrov", Text(Profile + "/lbl_playerInfo_name"));
    }

    [Fact]
    public void MobileTopsCloseAProfileOpenedFromThemAtTheSecondPressEachTime()
    {
        SignIn("tester@example.com", "tester123");
        Do("call UI Root/Main UIScreenMain.BtnGear_Clicked", "wait 2");
        Tap(Tops + "/gamesListGrid", 0);
        string row = Tops + "/_backTop100/scrollTop100/gridTop100/3";
        // The first profile opened from tops is closed by a single Gear press.
        Do("wait 1", "click " + row, "wait 2", "call UI Root/Main UIScreenMain.BtnGear_Clicked", "wait 2");
        Assert.False(Shown(Profile));
        // In each of two later rounds the first Gear press leaves the reopened profile shown and
        // only the second hides it, and the tops screen is shown at the end.
        for (int time = 0; time < 2; time++)
        {
            Do("click " + row, "wait 2", "call UI Root/Main UIScreenMain.BtnGear_Clicked", "wait 2");
            Assert.True(Shown(Profile));
            Do("call UI Root/Main UIScreenMain.BtnGear_Clicked", "wait 2");
            Assert.False(Shown(Profile));
        }
        Assert.True(Shown(Tops));
    }

    [Fact]
    public void MobileTopsOfAnotherGameShowOnlyTheRowsOfItsReply()
    {
        SignIn("guest@example.com", "guest1234");
        // The grid Transform is taken once, so both games' replies are read from the same object.
        Do("call UI Root/Main UIScreenMain.BtnGear_Clicked", "wait 2", "call " + Tops + " UIScreenStatistics.TopMy", "wait 1");
        Transform grid = Commands.Find(Tops + "/_backTopMy/scrollTopMy/gridTopMy").transform;
        // The eighteenth game's reply fills 8 rows. Switching back to the first game must leave
        // exactly its ten rows, so none of the 8 remain.
        Tap(Tops + "/gamesListGrid", 17);
        Do("wait 1");
        Assert.Equal(8, grid.childCount);
        Tap(Tops + "/gamesListGrid", 0);
        Do("wait 1");
        Assert.Equal(new[] { "3", "4", "1", "5", "2", "12", "31", "60", "61", "62" }, grid.Cast<Transform>().Select(r => r.name).ToArray());
    }

    [Fact]
    public void MobileTopsOwnRowOpensTheOwnProfile()
    {
        SignIn("guest@example.com", "guest1234");
        Do("call UI Root/Main UIScreenMain.BtnGear_Clicked", "wait 2");
        Tap(Tops + "/gamesListGrid", 0);
        string grid = Tops + "/_backTop100/scrollTop100/gridTop100";
        // Row 4 opens another player's profile first; clicking the guest's own row 2 must replace
        // it with the own profile, told by the present button showing and the add button hidden.
        Do("wait 1", "click " + grid + "/4", "wait 2", "click " + grid + "/2", "wait 2");
        Assert.True(Shown(Profile + "/actions/BtnPresent"));
        Assert.False(Shown(Profile + "/actions/BtnAdd"));
    }

    const string Shop = "UI Root/Shop";
    const string ShopPages = Shop + "/state_normal/sliderPage";

    /// <summary>
    /// Returns the shop's status label, which holds either the balance or a notice, depending on
    /// the account and the store.
    /// </summary>
    string OpenShop()
    {
        Do("call UI Root/Main UIScreenMain.BtnBuy_Clicked", "wait 2");
        return Text(Shop + "/_txtError");
    }

    [Fact]
    public void MobileShopShowsTheBalance()
    {
        SignIn("tester@example.com", "tester123");
        // For the tester the label shows chips and dolphins; for Ivan the first line is the Pro
        // account's days left instead of chips.
        Assert.Equal("[ffab6e]Ваши фишки: [b]1500[/b][-]\n[FEEF52FF]Ваши дельфины: [b]250[/b][-]", OpenShop());
        SwitchTo("ivan@example.com", "ivanpass1");
        // The returned text isn't checked here, since the store's notice is up at first.
        OpenShop();
        // The store's notice stays 5 s before the balance comes back.
        Do("wait 6");
        Assert.Equal("[FF0000FF]Аккаунт Про: [b]5[/b] дней[-]\n[FEEF52FF]Ваши дельфины: [b]500[/b][-]", Text(Shop + "/_txtError"));
    }

    [Fact]
    public void MobileShopAsksTheBillingForDolphinsThatItDoesNotPay()
    {
        // The billing inventory is reached through the singleton, so the product is added before
        // sign-in and the shop builds a tile named by its SKU.
        AndroidInventory store = SA_Singleton<AndroidInAppPurchaseManager>.Instance.Inventory;
        store.Products.Add(new GoogleProductTemplate { SKU = "android.dolphin.25", priceAmountMicros = "4990000", priceCurrencyCode = "USD" });
        try
        {
            SignIn("tester@example.com", "tester123");
            OpenShop();
            string tile = ShopPages + "/coins/coinsScroll/coinsGrid/android.dolphin.25";
            // 4990000 micros become 4.99 followed by the currency code; the amount label adds the
            // shop's bonus for the pack.
            Assert.Equal(new[] { "25 + 3 в подарок", "4.99 USD" }, Texts(tile, "lbl_amount", "lbl_price"));
            // Clicking the tile selects it before CoinBtnBuyClicked. The billing's message is read
            // from Log, which the base class made the target of Debug.Out and Console.Error.
            Do("click " + tile, "call " + Shop + " UIScreenShop.CoinBtnBuyClicked");
            Assert.Equal("[FF0000FF]Запрос на покупку голосов отправлен![-]", Text(Shop + "/_txtError"));
            Assert.Contains("Billing: purchase of android.dolphin.25 is not available", Log.ToString());
            // After 12 s the dolphins still read 250, so nothing was credited.
            Do("wait 12");
            Assert.Equal("250", Text("UI Root/Main/lbl_playerGold"));
        }
        finally
        {
            // Runs even when an assertion fails, so the added product doesn't stay in the
            // inventory.
            store.Products.Clear();
        }
    }

    [Fact]
    public void CoinPricesAreTheStoresMicrosAsAmounts()
    {
        AndroidInventory store = SA_Singleton<AndroidInAppPurchaseManager>.Instance.Inventory;
        // Prices are micros divided by a million with trailing zeros dropped: 990000 is 0.99,
        // 1000000 is 1 and 12345678 is 12.345678.
        string[] micros = { "990000", "4990000", "1000000", "12345678" };
        string[] skus = { "android.dolphin.5", "android.dolphin.25", "android.dolphin.50", "android.dolphin.100" };
        for (int i = 0; i < 4; i++)
            store.Products.Add(new GoogleProductTemplate { SKU = skus[i], priceAmountMicros = micros[i], priceCurrencyCode = "RUB" });
        try
        {
            SignIn("tester@example.com", "tester123");
            OpenShop();
            Assert.Equal(new[] { "0.99 RUB", "4.99 RUB", "1 RUB", "12.345678 RUB" },
                skus.Select(s => Text(ShopPages + "/coins/coinsScroll/coinsGrid/" + s + "/lbl_price")).ToArray());
        }
        finally
        {
            store.Products.Clear();
        }
    }

    [Fact]
    public void MobileShopWithoutAStoreAccountSaysSo()
    {
        SignIn("tester@example.com", "tester123");
        OpenShop();
        // The first opening isn't checked. After leaving and opening again, the label starts with
        // the store-account notice, and with no products added the coin grid is empty.
        Do("call " + Shop + " UIScreenShop.BackButtonClicked", "wait 1");
        Assert.StartsWith("[FF0000FF]У вас нету/неактивирован аккаунт Google Play!", OpenShop());
        Assert.Equal(0, Commands.Find(ShopPages + "/coins/coinsScroll/coinsGrid").transform.childCount);
    }

    const string Chips = ShopPages + "/energy";

    [Fact]
    public void MobileChipsAreBoughtWithDolphinsOrTakenFree()
    {
        SignIn("tester@example.com", "tester123");
        // The chips page's first row holds the free chips; selecting it turns the buy button's
        // label into the claim text.
        Do("call " + Shop + " UIScreenShop.OpenEnergyPage", "wait 1");
        Assert.Equal("Готовы", Text(Chips + "/energyScroll/energyGrid/0/right/timer"));
        Do("click " + Chips + "/energyScroll/energyGrid/0");
        Assert.Equal("Забрать!", Text(Chips + "/btnFishkaGet/lbl_buy"));
        // Claiming marks the row as taken; 3 s later a countdown shows, starting with 03:59:5.
        Do("call " + Shop + " UIScreenShop.EnergyBtnBuyClicked", "wait 1");
        Assert.Equal("Взяты!", Text(Chips + "/energyScroll/energyGrid/0/right/timer"));
        Do("wait 3");
        Assert.StartsWith("03:59:5", Text(Chips + "/energyScroll/energyGrid/0/right/timer"));

        // Row 1 is a paid pack: after it the tester has 246 of 250 dolphins, so it costs 4, and
        // the chips read 2050.
        Do("click " + Chips + "/energyScroll/energyGrid/1", "call " + Shop + " UIScreenShop.EnergyBtnBuyClicked", "wait 1");
        Assert.Equal("[FF0000FF]Покупка прошла успешно![-]", Text(Shop + "/_txtError"));
        Assert.Equal(new[] { "246", "2050" }, Texts("UI Root/Main", "lbl_playerGold", "lbl_playerEnergy"));
    }

    [Fact]
    public void MobilePurchasesWithTooFewDolphinsFail()
    {
        SignIn("guest@example.com", "guest1234");
        // Chips row 5 and Pro row 1 both fail for the guest, and the balance stays at 20 dolphins.
        Do("call " + Shop + " UIScreenShop.OpenEnergyPage", "wait 1", "click " + Chips + "/energyScroll/energyGrid/5",
           "call " + Shop + " UIScreenShop.EnergyBtnBuyClicked", "wait 1");
        Assert.Equal("[FF0000FF]Покупка НЕ прошла![-]", Text(Shop + "/_txtError"));
        Do("wait 2", "call " + Shop + " UIScreenShop.OpenProPage", "wait 1", "click " + ShopPages + "/proAcc/proAccScroll/proAccGrid/1",
           "call " + Shop + " UIScreenShop.ProAccBtnBuyClicked", "wait 1");
        Assert.Equal("[FF0000FF]Покупка НЕ прошла![-]", Text(Shop + "/_txtError"));
        Assert.Equal("20", Text("UI Root/Main/lbl_playerGold"));
    }

    [Fact]
    public void MobileProAccountIsBoughtWithDolphins()
    {
        SignIn("tester@example.com", "tester123");
        // Pro row 2 is bought out of 250 dolphins, leaving 200, and the main screen shows the PRO
        // mark.
        Do("call " + Shop + " UIScreenShop.OpenProPage", "wait 1", "click " + ShopPages + "/proAcc/proAccScroll/proAccGrid/2",
           "call " + Shop + " UIScreenShop.ProAccBtnBuyClicked", "wait 1");
        Assert.Equal("[FF0000FF]Покупка прошла успешно![-]", Text(Shop + "/_txtError"));
        Assert.Equal(new[] { "200", "PRO" }, Texts("UI Root/Main", "lbl_playerGold", "lbl_playerName_Pro"));
    }

    /// <summary>
    /// Three accounts cover three replies: petr's free chips are unavailable on both labels, the
    /// guest's have a running timer and an unavailable claim, and boris's are ready to take.
    /// </summary>
    [Fact]
    public void FreeChipsRepliesSetTheLabelAndTheClaimButton()
    {
        SignIn("petr@example.com", "petrpass1");
        Do("call " + Shop + " UIScreenShop.OpenEnergyPage", "wait 1", "click " + Chips + "/energyScroll/energyGrid/0");
        Assert.Equal(new[] { "Недоступны", "Недоступны" }, new[] { Text(Chips + "/energyScroll/energyGrid/0/right/timer"), Text(Chips + "/btnFishkaGet/lbl_buy") });

        SwitchTo("guest@example.com", "guest1234");
        Do("call " + Shop + " UIScreenShop.OpenEnergyPage", "wait 1.5");
        // The guest's timer is expected between 01:02:00 and 01:02:09, so the wait stays short at
        // 1.5 s.
        Assert.StartsWith("01:02:0", Text(Chips + "/energyScroll/energyGrid/0/right/timer"));
        Do("click " + Chips + "/energyScroll/energyGrid/0");
        Assert.Equal("Недоступны", Text(Chips + "/btnFishkaGet/lbl_buy"));

        SwitchTo("boris@example.com", "borispass1");
        // Boris needs a longer wait, 4 s, before the ready label is checked.
        Do("call " + Shop + " UIScreenShop.OpenEnergyPage", "wait 4");
        Assert.Equal("Готовы", Text(Chips + "/energyScroll/energyGrid/0/right/timer"));
        Do("click " + Chips + "/energyScroll/energyGrid/0");
        Assert.Equal("Забрать!", Text(Chips + "/btnFishkaGet/lbl_buy"));
    }

    const string Confirm = Shop + "/state_gift_confirm/giftsConfirm";

    [Fact]
    public void MobileGiftGoesToTheReceiverPickedInTheList()
    {
        SignIn("tester@example.com", "tester123");
        // BtnSelfPresents opens the gift shop from the own profile with no receiver set, so the
        // first confirm press opens the list for adding one.
        Do("call " + Profile + " UIScreenProfile.BtnSelfPresents_Clicked", "wait 2", "click " + ShopPages + "/gifts/giftsScroll/giftsGrid/12",
           "call " + Shop + " UIScreenShop.GiftBtnBuyClicked", "wait 2", "call " + Confirm + " Shop_GiftsConfirm.BtnBuyClicked", "wait 1");
        Assert.True(Shown(Confirm + "/go_addUser"));
        // Picking row 3 adds Ivan Petrov as receiver. The second confirm press sends gift 12;
        // player 3 then has one gift and the tester 240 of 250 dolphins.
        Do("click " + Confirm + "/go_addUser/grid_addUser/3", "wait 1");
        Assert.Equal("Ivan Petrov", Text(Confirm + "/grid_recievers/3/lbl_name"));
        Do("call " + Confirm + " Shop_GiftsConfirm.BtnBuyClicked", "wait 1");
        Assert.Equal("[FF0000FF]Подарок отправлен успешно[-]", Text(Shop + "/_txtError"));
        Assert.False(Shown(Shop + "/state_gift_confirm"));

        Do("call " + Profile + " UIScreenProfile.ShowPlayerProfile 3", "wait 2");
        Assert.Equal(1, Commands.Find(Profile + "/presentsGrid").transform.childCount);
        Assert.Equal("240", Text("UI Root/Main/lbl_playerGold"));
    }

    [Fact]
    public void MobileGiftDearerThanTheDolphinsIsNotSent()
    {
        SignIn("guest@example.com", "guest1234");
        // Opened from player 3's profile, the receiver is already set; gift 31 costs more than the
        // guest's dolphins, so sending fails.
        Do("call " + Profile + " UIScreenProfile.ShowPlayerProfile 3", "wait 2", "call " + Profile + " UIScreenProfile.BtnPresentClicked", "wait 2",
           "click " + ShopPages + "/gifts/giftsScroll/giftsGrid/31", "call " + Shop + " UIScreenShop.GiftBtnBuyClicked", "wait 2");
        Assert.Equal("Ivan Petrov", Text(Confirm + "/grid_recievers/3/lbl_name"));
        Do("call " + Confirm + " Shop_GiftsConfirm.BtnBuyClicked", "wait 1");
        Assert.Equal("[FF0000FF]Недостаточно дельфинов![-]", Text(Shop + "/_txtError"));
    }

    const string Bonus = "UI Root/Bonus";

    [Fact]
    public void MobileDailyBonusMarksTheDayAndEndsInTheSuperBonus()
    {
        // The guest gets the daily bonus screen at sign-in: five rows with these sprite names, a
        // take button only on the second row, and the scroll bar at 0.25.
        SignIn("guest@example.com", "guest1234");
        Assert.True(Shown(Bonus));
        Transform rows = Commands.Find(Bonus + "/_Grid").transform;
        Assert.Equal(new[] { "bet200", "bet400", "bet600", "bet1000", "bet2" },
            rows.Cast<Transform>().Select(r => r.Find("bonusSize").GetComponent<UISprite>().spriteName).ToArray());
        Assert.Equal(new[] { false, true, false, false, false }, rows.Cast<Transform>().Select(r => r.Find("btnGet").gameObject.activeSelf).ToArray());
        Assert.Equal(0.25f, Commands.Find(Bonus + "/_ScrollBar").GetComponent<UIScrollBar>().value, 3);

        // Taking the day's bonus closes the screen and shows the main screen with the super bonus
        // window on it, which its own button closes.
        Commands.Click(rows.GetChild(1).Find("btnGet").gameObject);
        Do("wait 1");
        Assert.False(Shown(Bonus));
        Assert.True(Shown("UI Root/Main"));
        Assert.True(Shown("UI Root/superBonuses"));
        Do("click UI Root/superBonuses/btnClose");
        Assert.False(Shown("UI Root/superBonuses"));
    }

    [Fact]
    public void MobileRouletteOpensTheChosenGamesInfo()
    {
        SignIn("tester@example.com", "tester123");
        // Roulette drags until the named item is visible. Clicking Бридж leaves the info screen
        // closed, while the classic fool opens it and sets game_ss_type to 9.
        Do("click " + Roulette("Бридж"));
        Assert.False(Shown("UI Root/GameInfo"));
        Do("click " + Roulette("Дурак\nклассический"), "wait 1");
        Assert.Equal(9, GlobalData.game_ss_type);
        Assert.True(Shown("UI Root/GameInfo"));
        Assert.Equal("Дурак\nклассический", Text("UI Root/GameInfo/lbl_gameName"));
    }

    // ------------------------------------------------------------------ web profile

    const string WebPage = "GuiMenuController/ProfilePage";
    /// <summary>
    /// The web profile modal; its children are read with the same Text and Shown helpers as the
    /// mobile screens.
    /// </summary>
    const string Modal = WebPage + "/_modalProfile";

    /// <summary>The web build, signed in by the page's hash and online.</summary>
    void Web(string hash = "hash_tester")
    {
        // Boot(false) already runs 10.5 s; the extra 6 s lets the player come online before the
        // test acts.
        Boot(false, hash);
        Do("wait 6");
    }

    /// <summary>The web page's side of ExternalCall, recorded.</summary>
    System.Collections.Generic.List<string> PageCalls()
    {
        System.Collections.Generic.List<string> calls = new System.Collections.Generic.List<string>();
        // The current handler is kept and still called, so the page's side goes on while each call
        // is recorded as name(args), for example order(item2).
        System.Action<string, object[]> page = Application.externalCall;
        Application.externalCall = (name, args) =>
        {
            calls.Add(name + "(" + string.Join(",", args) + ")");
            page(name, args);
        };
        // The list fills as calls happen, so the caller reads it after its commands have run.
        return calls;
    }

    static string[] Lit(string grid)
    {
        // An achievement button counts as lit when its img child is active; names come in grid
        // order.
        return Commands.Find(grid).transform.Cast<Transform>().Where(b => b.Find("img").gameObject.activeSelf).Select(b => b.name).ToArray();
    }

    [Fact]
    public void WebOwnProfileShowsTheCountersAndStatistics()
    {
        Web();
        // The own profile shows the tester's counters and statistics, 250 dolphins and 1500 chips,
        // the friends list button, and no block button.
        Do("call " + WebPage + " ProfilePage.onClickMyAva", "wait 2");
        Assert.True(Shown(Modal));
        Assert.Equal(new[] { "Tester", "1500", "3", "2", "The web build's test account", "120", "64" },
            Texts(Modal, "loginTXT", "rateTXT", "heatTXT", "friendsTXT", "aboutTXT", "_txtGameAll", "_txtGameWin"));
        Assert.Equal(new[] { "250", "1500" }, Texts(Modal, "imgDelp/txtNum", "imgEnergy/txtNum"));
        Assert.Equal(new[] { "120", "64", "5", "2" }, Enumerable.Range(1, 4).Select(i => Text(Modal + "/Content_1/line_0" + i + "/imgNumGame/txt")).ToArray());
        Assert.True(Shown(Modal + "/_btnFriends/list"));
        Assert.False(Shown(Modal + "/btnBlock"));

        Do("call " + WebPage + " ProfilePage.onCloseProfile", "wait 2");
        Assert.False(Shown(Modal));
    }

    [Fact]
    public void WebProfileTabsFollowTheChosenGame()
    {
        Web();
        // Player 3's achievements tab lists four lit codes, and another player's dolphin count
        // shows as -.
        Do("call " + WebPage + " ProfilePage.onClickAva 3", "wait 2", "call " + WebPage + " ProfilePage.OnClickTab Tab_2", "wait 1");
        Assert.Equal(new[] { "1000vk", "100win", "8ws", "6m" }, Lit(Modal + "/Content_2/_viewAchiev/_grideAchiev"));
        Assert.Equal("-", Text(Modal + "/imgDelp/txtNum"));

        // Picking the classic fool changes the statistics to that game's numbers, level 5 and 30 /
        // 120 experience; its history tab lists three games.
        Do("type " + Modal + "/_popupGameType Дурак классический", "wait 1", "call " + WebPage + " ProfilePage.OnClickTab Tab_1", "wait 1");
        Assert.Equal(new[] { "600", "350", "12", "4" }, Enumerable.Range(1, 4).Select(i => Text(Modal + "/Content_1/line_0" + i + "/imgNumGame/txt")).ToArray());
        Assert.Equal("900", Text(Modal + "/_txtGameAll"));
        Assert.Equal(new[] { "5", "30 / 120" }, Texts(Modal + "/trLevel", "_levelTXT", "_levelTXT_present"));

        Do("call " + WebPage + " ProfilePage.OnClickTab Tab_4", "wait 1");
        Assert.Equal(new[] { "1057", "1060", "1081" }, Commands.Find(Modal + "/Content_4/_viewGameInfo/_grideHistory").transform.Cast<Transform>().Select(r => r.name).ToArray());
        // The popup's prompt item clears the history and hides the level row.
        Do("type " + Modal + "/_popupGameType Выберите игру", "wait 1");
        Assert.Empty(Commands.Find(Modal + "/Content_4/_viewGameInfo/_grideHistory").transform.Cast<Transform>());
        Assert.False(Shown(Modal + "/trLevel"));
    }

    [Fact]
    public void WebLevelBarIsTheExperienceShareOf150PixelsAtLeast6()
    {
        Web();
        Do("call " + WebPage + " ProfilePage.onClickMyAva", "wait 2");
        // Each game is chosen by its popup text, then the level sprite's width is read.
        int[] widths = new[] { "Дурак классический", "Домино", "Реверси" }.Select(game =>
        {
            Do("type " + Modal + "/_popupGameType " + game, "wait 1");
            return Commands.Find(Modal + "/trLevel/_imageLevel").GetComponent<UISprite>().width;
        }).ToArray();
        // 30/120 and 10/60 of 150 (37.5 rounds to even), and no experience.
        Assert.Equal(new[] { 38, 25, 6 }, widths);
    }

    [Fact]
    public void WebFriendButtonAddsOrRemovesByTheServersAnswer()
    {
        Web();
        // Player 4 is a friend, so remove shows, add is hidden and the block button shows.
        Do("call " + WebPage + " ProfilePage.onClickAva 4", "wait 2");
        Assert.True(Shown(Modal + "/_btnFriends/remove"));
        Assert.False(Shown(Modal + "/_btnFriends/add"));
        Assert.True(Shown(Modal + "/btnBlock"));

        // The first call removes the friend, so add shows and TipAddUser True sets the tip's text.
        // The second call adds her back, which the test server logs as friends_add for guid 4.
        Do("call " + WebPage + " ProfilePage.ProfileAddToFriends", "wait 1", "call " + WebPage + " ProfilePage.TipAddUser True");
        Assert.True(Shown(Modal + "/_btnFriends/add"));
        Assert.Equal("Добавить\nв друзья", Text(Modal + "/tipFriends/txt"));
        Do("call " + WebPage + " ProfilePage.ProfileAddToFriends", "wait 1");
        Assert.True(Shown(Modal + "/_btnFriends/remove"));
        Assert.Contains("user/friends_add hash=hash_tester guid=4 -> ok", Log.ToString());
    }

    [Fact]
    public void WebMessageButtonWritesToTheShownPlayer()
    {
        Web();
        // For another player the message button opens the short message window addressed to them;
        // for the own profile it opens the message list.
        Do("call " + WebPage + " ProfilePage.onClickAva 3", "wait 2", "call " + WebPage + " ProfilePage.MsgButton", "wait 1");
        Assert.True(Shown("GuiMenuController/MessagerPage/_modalMessageShort"));
        Assert.Equal("Ivan Petrov", Text("GuiMenuController/MessagerPage/_modalMessageShort/back/backUsers/txt"));

        Do("call " + WebPage + " ProfilePage.onClickMyAva", "wait 2", "call " + WebPage + " ProfilePage.MsgButton", "wait 1");
        Assert.True(Shown("GuiMenuController/MessagerPage/_modalMessages"));
    }

    [Fact]
    public void WebLikeRaisesThePlayersHeatOnce()
    {
        Web();
        // Two likes are sent back to back before the profile loads, and the heat is expected at 38
        // afterwards.
        Do("call " + WebPage + " ProfilePage.LikeIt 3", "call " + WebPage + " ProfilePage.LikeIt 3", "wait 1",
           "call " + WebPage + " ProfilePage.onClickAva 3", "wait 2");
        Assert.Equal("38", Text(Modal + "/heatTXT"));
    }

    [Fact]
    public void WebGiftsTabListsTheGiftsReceived()
    {
        Web();
        // Tab 3 holds the gifts and OnGiftTab loads them; each row gets a texture, checked on
        // Rose.
        Do("call " + WebPage + " ProfilePage.onClickMyAva", "wait 2", "call " + WebPage + " ProfilePage.OnClickTab Tab_3",
           "call " + WebPage + " ProfilePage.OnGiftTab", "wait 1");
        string grid = Modal + "/Content_3/_tableGiftScroll/_tableGiftGride";
        Assert.Equal(new[] { "Rose", "Cake" }, Commands.Find(grid).transform.Cast<Transform>().Select(g => g.name).ToArray());
        Assert.NotNull(Commands.Find(grid + "/Rose/texture2d").GetComponent<UITexture>().mainTexture);
    }

    void ReplayFromHistory(string player, string game)
    {
        // Opens the player's profile, picks the classic fool, goes to the history tab, selects the
        // game by id and starts watching it; the waits let each step's reply arrive.
        Do("call " + WebPage + " ProfilePage.onClickAva " + player, "wait 2", "type " + Modal + "/_popupGameType Дурак классический",
           "call " + WebPage + " ProfilePage.OnClickTab Tab_4", "wait 1", "call " + WebPage + " ProfilePage.OnSelectGameFromHistory " + game, "wait 2",
           "call " + WebPage + " ProfilePage.OnLookGameFromHistory", "wait 3");
    }

    [Fact]
    public void WebReplayOfAGameFromTheHistoryRuns()
    {
        // Ivan's hash replays player 4's game 1081. Exactly one FoolClassic component, inactive
        // ones included, is expected, entered as a history replay.
        Web("hash_ivan");
        ReplayFromHistory("4", "1081");
        Assert.True(GameRuns());
        Assert.Equal(BaseGame.ENTER_STATUS.History, Host.Roots().SelectMany(r => r.GetComponentsInChildren<FoolClassic>(true)).Single().enterStatus);
    }

    [Fact]
    public void WebReplayShowsTheScoreRowsOfTheGame()
    {
        Web();
        ReplayFromHistory("1", "1060");
        // The 40 s let the replay reach its score.
        Do("wait 40");
        // A row of names, then the score of the game.
        Assert.Equal(new[] { "Tester|Ivan", "1|0" }, Commands.Find("GUI/GameGUI/panelCount/grid").transform.Cast<Transform>()
            .Select(r => r.Find("chet_1").GetComponent<UILabel>().text + "|" + r.Find("chet_2").GetComponent<UILabel>().text).ToArray());
    }
    // ------------------------------------------------------------------ web shop, bonus, quest, tutorial

    const string WebShop = "GuiMenuController/ShopPage";
    const string Goods = WebShop + "/_trShop";

    string Buy(string button)
    {
        // Selects a goods button by path, presses buy, and returns the error label, which holds
        // both success and failure texts.
        Do("click " + Goods + "/" + button, "call " + WebShop + " ShopPage.OnPressBuy", "wait 1");
        return Text(Goods + "/_txtError");
    }

    [Fact]
    public void WebShopSendsVotesToTheWebPage()
    {
        Web();
        System.Collections.Generic.List<string> calls = PageCalls();
        // Buy with nothing selected gives the nothing-chosen text. Votes go to the page as one
        // order call, and 12 s later the dolphins still read 250.
        Do("call " + WebShop + " ShopPage.ShowShop True", "wait 2", "call " + WebShop + " ShopPage.OnPressBuy");
        Assert.Equal("Ничего не выбранно!", Text(Goods + "/_txtError"));
        Assert.Equal("Запрос на покупку голосов отправлен!", Buy("Content_1/btn2"));
        Assert.Equal(new[] { "order(item2)" }, calls);
        Do("wait 12");
        Assert.Equal("250", Text("MainMenu/_dolphinNumTXT"));
    }

    [Fact]
    public void WebShopSellsChipsAndProForDolphins()
    {
        Web();
        // Chips button 3 and Pro button 1 are both bought; after 12 s the dolphins read 217 and
        // the chips 2100.
        Do("call " + WebShop + " ShopPage.ShowShop True", "wait 2", "call " + WebShop + " ShopPage.OpenTab Tab_2");
        Assert.Equal("Покупка прошла успешно!", Buy("Content_2/btn3"));
        Do("wait 2", "call " + WebShop + " ShopPage.OpenTab Tab_3");
        Assert.Equal("Покупка прошла успешно!", Buy("Content_3/btn1"));
        Do("wait 12");
        Assert.Equal(new[] { "217", "2100" }, Texts("MainMenu", "_dolphinNumTXT", "_energyNumTXT"));
    }

    [Fact]
    public void WebPurchaseWithTooFewDolphinsFails()
    {
        // Account test1 fails on both Pro button 2 and chips button 6.
        Web("test1");
        Do("call " + WebShop + " ShopPage.ShowShop True", "wait 2", "call " + WebShop + " ShopPage.OpenTab Tab_3");
        Assert.Equal("Покупка НЕ прошла!", Buy("Content_3/btn2"));
        Do("wait 2", "call " + WebShop + " ShopPage.OpenTab Tab_2");
        Assert.Equal("Покупка НЕ прошла!", Buy("Content_2/btn6"));
    }

    [Fact]
    public void WebFreeChipsAreTakenThenCountDown()
    {
        Web();
        // Taking the free chips marks them taken, then a countdown starts with 03:59:5; 10 s later
        // the chips read 1950.
        Do("call " + WebShop + " ShopPage.ShowShop True", "wait 2", "call " + WebShop + " ShopPage.OpenTab Tab_2", "wait 1");
        string free = Goods + "/Content_2/btn1/txtFree";
        Assert.Equal("Готовы", Text(free));
        Buy("Content_2/btn1");
        Assert.Equal("Взяты!", Text(free));
        Do("wait 3");
        Assert.StartsWith("03:59:5", Text(free));
        Do("wait 10");
        Assert.Equal("1950", Text("MainMenu/_energyNumTXT"));
    }

    const string Gifts = Goods + "/Content_4/GiftsPage";

    [Fact]
    public void WebGiftGoesToTheTypedLoginWhileDolphinsLast()
    {
        Web();
        // OpenShopGiftFirst opens the gift tab with six gifts, and the receiver is typed by login
        // into the input.
        Do("call " + WebShop + " ShopPage.OpenShopGiftFirst", "wait 2");
        Assert.Equal(new[] { "12", "13", "21", "22", "31", "32" },
            Commands.Find(Goods + "/Content_4/Grid").transform.Cast<Transform>().Select(g => g.name).ToArray());
        Do("type " + Gifts + "/_inputLogin Ivan Petrov");
        Do("click " + Goods + "/Content_4/Grid/13", "call " + WebShop + " ShopPage.OnPressBuy", "wait 1");
        Assert.Equal("Подарок отправлен успешно", Text(Gifts + "/_txtInfo"));

        // Gift 32 is picked through GiftsPage directly and isn't sent. Player 3's gift tab then
        // shows a single gift, Bear, so only the first send arrived.
        Do("call " + Gifts + " GiftsPage.OnClickOnGift 32", "call " + Gifts + " GiftsPage.OnClickSendGift", "wait 1");
        Assert.Equal("Недостаточно дельфинов!", Text(Gifts + "/_txtInfo"));
        Do("call " + WebPage + " ProfilePage.onClickAva 3", "wait 2", "call " + WebPage + " ProfilePage.OnGiftTab", "wait 1");
        Assert.Equal(new[] { "Bear" }, Commands.Find(Modal + "/Content_3/_tableGiftScroll/_tableGiftGride").transform.Cast<Transform>().Select(g => g.name).ToArray());
    }

    [Fact]
    public void WebDailyBonusMarksTheDaysAndInvitesThroughThePage()
    {
        // Boots directly, without Web's extra wait, so the bonus window is checked after 4 s.
        // PageCalls is set before that wait, so calls made during it are recorded.
        Boot(false, "test1");
        System.Collections.Generic.List<string> calls = PageCalls();
        Do("wait 4");
        string page = "UI Root/modalBonusEveryDay";
        Assert.True(Shown(page));
        // Day 1 can be taken, day 2 is marked on and day 3 is off.
        Assert.Equal(new[] { true, true, false }, new[] { Shown(page + "/day1/Get"), Shown(page + "/day1/off"), Shown(page + "/day1/On") });
        Assert.Equal(new[] { true, false, false }, new[] { Shown(page + "/day2/On"), Shown(page + "/day2/off"), Shown(page + "/day2/Get") });
        Assert.Equal(new[] { false, true }, new[] { Shown(page + "/day3/Get"), Shown(page + "/day3/off") });

        // InviteFriends makes the page call u_invote with no arguments, and Cloth closes the bonus
        // window.
        Do("call UI Root/BonusPage BonusPage.InviteFriends", "call UI Root/BonusPage BonusPage.Cloth", "wait 2");
        Assert.Contains("u_invote()", calls);
        Assert.False(Shown(page));
    }

    const string Quest = "UI Root/QuestPage";

    [Fact]
    public void WebQuestPrizeIsTakenOnceTheTaskIsDone()
    {
        Web();
        // The quest opens after another 6 s. Its task isn't done yet, so the button leads to doing
        // it and only the first marker is lit.
        Do("wait 6", "call " + Quest + " QuestPage.OnShow", "wait 2");
        Assert.Equal("Перейти к выполнению", Text(Quest + "/_trQuest/back/btnGet/txt"));
        Assert.True(Shown(Quest + "/_trQuest/back/_trQ01/icoLight"));
        Assert.False(Shown(Quest + "/_trQuest/back/_trQ02/icoLight"));

        // Adding player 2 as a friend completes the task. After 15 s the quest notification shows;
        // opening the quest offers the prize and hides the notification.
        Do("call " + Quest + " QuestPage.OnClose", "call " + WebPage + " ProfilePage.onClickAva 2", "wait 2",
           "call " + WebPage + " ProfilePage.ProfileAddToFriends", "wait 15");
        Assert.True(Shown(Quest + "/trNotif"));
        Do("call " + Quest + " QuestPage.OnShow", "wait 2");
        Assert.Equal(new[] { "Поздравляем!", "ЗАБРАТЬ ПРИЗ" }, Texts(Quest + "/_trQuest/back", "txtTitle", "btnGet/txt"));
        Assert.False(Shown(Quest + "/trNotif"));

        // GetPrize moves to the next task and lights the second marker; 10 s later the dolphins
        // read 255.
        Do("call " + Quest + " QuestPage.GetPrize", "wait 2");
        Assert.Equal("Выиграйте в любую игру 2 раза подряд - приз [b]30[/b] энергии", Text(Quest + "/_trQuest/back/txtTask"));
        Assert.True(Shown(Quest + "/_trQuest/back/_trQ02/icoLight"));
        Do("wait 10");
        Assert.Equal("255", Text("MainMenu/_dolphinNumTXT"));
    }

    [Fact]
    public void WebQuestWithNothingForTodayStopsAsking()
    {
        Web("hash_ivan");
        // Over 40 s the quest info for Ivan is asked exactly once, counted in the log's lines, and
        // the page says there are no new tasks today.
        Do("wait 40", "call " + Quest + " QuestPage.OnShow", "wait 2");
        Assert.Equal("На сегодня новых заданий - нет!", Text(Quest + "/_trQuest/back/txtTask"));
        Assert.Equal(1, Log.ToString().Split('\n').Count(l => l.Contains("quest/info hash=hash_ivan")));
    }

    [Fact]
    public void WebTutorialWalksItsStepsAndSavesTheHelpMark()
    {
        // Account test1 gets the tutorial at start. The first step puts the card games button into
        // the show area, with its info text.
        Boot(false, "test1");
        Do("wait 4");
        string panel = "UI Root/TutorialPage/trPanel";
        Assert.True(Shown(panel + "/panelHello"));
        Do("call UI Root/TutorialPage TutorialPage.NextStep", "wait 1");
        Assert.Equal("_btnCardGame", Commands.Find(panel + "/_trShow").transform.GetChild(0).name);
        Assert.Equal("Это раздел с Карточными играми", Text(panel + "/_trInfo/txt"));
        // Steps 2 to 18 are seventeen more calls, eighteen in all; after them the show area is
        // empty and the closing panel shows.
        for (int step = 2; step <= 18; step++) Do("call UI Root/TutorialPage TutorialPage.NextStep", "wait 1");
        Assert.Equal(0, Commands.Find(panel + "/_trShow").transform.childCount);
        Assert.Equal("Обучение пришло к концу", Text(panel + "/panelHello/txtTitle"));
        Assert.True(Shown(panel + "/panelHello/btnClose"));

        // Ticking the hello box before closing saves the help mark through user_params_set with
        // the value 1;0;1;1.
        Do("click " + panel + "/panelHello/btnCheckHello", "wait 1", "call UI Root/TutorialPage TutorialPage.OnClose", "wait 2");
        Assert.False(Shown(panel));
        Assert.Contains("user/user_params_set hash=test1 value=1;0;1;1 -> ok", Log.ToString());
    }
}
