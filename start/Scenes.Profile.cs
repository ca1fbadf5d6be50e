// The profile part of the menu scenes: profiles, statistics, the shops, gifts, the daily bonus,
// quests and the tutorial of both builds, with the prefabs their lists copy and the panels that
// start hidden.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static partial void MobileProfile(MobileScene scene) { ProfilePart.Mobile(scene); }

    static partial void WebProfile(WebScene scene) { ProfilePart.Web(scene); }

    /// <summary>The builders of this part (nested, so that their names stay apart from the other parts').</summary>
    static class ProfilePart
    {
        /// <summary>An object that the code shows later.</summary>
        static GameObject Off(Transform parent, string name)
        {
            GameObject go = Node(parent, name);
            // Setting the object inactive here means that components added under it later get no
            // Awake until something activates it. That is why the shop's gift-confirm state is
            // made with Node and not with this helper.
            go.SetActive(false);
            return go;
        }

        /// <summary>A tween that waits to be played and calls target.method when it ends.</summary>
        static T Tween<T>(GameObject go, MonoBehaviour target, string method) where T : UITweener
        {
            // The component is added to the given object itself, not to a new child, so callers
            // pass the panel that is to move or fade.
            T tween = go.AddComponent<T>();
            // NGUI tweeners animate while enabled, so the tween is switched off here and stays
            // still until code plays it.
            tween.enabled = false;
            // A null target adds no finish callback, as with the gift-confirm add-user fade, which
            // passes null for both target and method.
            if (target != null) tween.onFinished.Add(new EventDelegate(target, method));
            return tween;
        }

        /// <summary>A prefab with a widget and the project's component T.</summary>
        static T Item<T>(string name) where T : Component
        {
            T item = Prefab<T>(name);
            // Only the prefab's root gets this UIWidget. The labels, sprites and textures that
            // callers hang under the item afterwards carry their own widgets.
            item.gameObject.AddComponent<UIWidget>();
            return item;
        }

        /// <summary>A panel that the code shows, with the button that closes it (Events.OnClosePanelUp).</summary>
        static GameObject Closable(Transform parent, string name)
        {
            GameObject panel = Off(parent, name);
            // The close button is an Events component on a child named btnClose, built hidden
            // along with the panel because Off deactivated the panel first.
            Events close = Add<Events>(panel.transform, "btnClose");
            // The delegate's target is the button's own Events, not the panel, so OnClosePanelUp
            // runs on the btnClose object.
            close.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(close, "OnClosePanelUp"));
            return panel;
        }

        /// <summary>Names the pages of a slider as the code reads them.</summary>
        static void Name(VerticalSlider slider, params string[] names)
        {
            // Pages are renamed by index, so there must be no more names than slider.items. For
            // example, three names rename items 0, 1 and 2, and a fourth name with only three
            // pages would throw.
            for (int i = 0; i < names.Length; i++) slider.items[i].name = names[i];
        }

        /// <summary>The mobile achievements in the order of the sprite list (UIScreenProfile.AchievementsSet).</summary>
        static readonly string[] MobileAchievements =
        {
            "6,5d", "6,30d", "6,6m", "6,1y", "1,10", "1,100", "1,1000", "1,5000", "2,10", "2,50", "2,100", "2,1000",
            "3,3", "3,5", "3,8", "3,15", "4,5", "4,10", "4,25", "4,100", "5,2", "5,5", "5,8", "5,15",
        };

        public static void Mobile(MobileScene scene)
        {
            // The three screens are filled one after another from the scene's fields. The bonus
            // screen follows because its super bonus object is also given to the statistics
            // screen.
            MobileProfileScreen(scene.Profile);
            MobileStatistics(scene.Statistics);
            MobileShop(scene.Shop);

            UIScreenBonus bonus = scene.Bonus;
            bonus.screenName = "Bonus";
            // BackDark is the only part of the bonus screen built hidden. Its item prefab is a
            // bare asset with no components added here.
            bonus.BackDark = Off(bonus.transform, "BackDark");
            bonus.ItemPrefab = Host.NewAsset("BonusItem");
            // The super bonus shows over the lobby (after the daily bonus, or in its place), closed by its button.
            bonus.superBonuses = scene.Statistics.superBonuses = Closable(scene.UIRoot.transform, "superBonuses");
        }

        static void MobileProfileScreen(UIScreenProfile profile)
        {
            // The pages are named first, and everything below reaches them by index: items[0] is
            // stats, items[1] achievements and items[2] history. The slider must therefore already
            // hold at least three items.
            Name(profile.GameInfoSlider, "stats", "achievements", "history");
            profile.InfoAccPro = Closable(profile.transform, "InfoAccPro");

            Transform actions = Node(profile.transform, "actions").transform;
            // The contacts and messages buttons are single objects placed in all three lists
            // below. Only the tail differs: Present for oneself, Remove for a friend, and Add and
            // Block for anyone else.
            GameObject contacts = Node(actions, "BtnContacts"), messages = Node(actions, "BtnMessages");
            profile.actions_self = new List<GameObject> { contacts, messages, Node(actions, "BtnPresent") };
            profile.actions_friend = new List<GameObject> { contacts, messages, Node(actions, "BtnRemove") };
            profile.actions_not_friend = new List<GameObject> { contacts, messages, Node(actions, "BtnAdd"), Node(actions, "BtnBlock") };

            Transform stats = profile.GameInfoSlider.items[0].transform;
            // The progress bar is the only stats part built hidden. The six labels after it are
            // visible children of the first page.
            profile.statsProgressBar = Off(stats, "statsProgressBar");
            profile.lbl_stats_totalGamesCount = Add<UILabel>(stats, "lbl_stats_totalGamesCount");
            profile.lbl_stats_winGamesCount = Add<UILabel>(stats, "lbl_stats_winGamesCount");
            profile.lbl_stats_weeklyTournamentCount = Add<UILabel>(stats, "lbl_stats_weeklyTournamentCount");
            profile.lbl_stats_standardTournamentCount = Add<UILabel>(stats, "lbl_stats_standardTournamentCount");
            profile.lbl_stats_playerLevel = Add<UILabel>(stats, "lbl_stats_playerLevel");
            profile.lbl_stats_playerExp = Add<UILabel>(stats, "lbl_stats_playerExp");

            // The grid lives on the second page (achievements), and each sprite under it is named
            // by its code string.
            profile.achievementsGrid = Add<UIGrid>(profile.GameInfoSlider.items[1].transform, "achievementsGrid");
            profile.achievements = new List<UISprite>();
            // The sprites are added in MobileAchievements order, so profile.achievements[i] is the
            // badge for MobileAchievements[i]. That order ties the list to
            // UIScreenProfile.AchievementsSet.
            foreach (string code in MobileAchievements)
                profile.achievements.Add(Add<UISprite>(profile.achievementsGrid.transform, code));

            Transform history = profile.GameInfoSlider.items[2].transform;
            profile.historyScroll = Add<UIScrollView>(history, "historyScroll");
            profile.historyTable = Add<UITable>(profile.historyScroll.transform, "historyTable");
            // The history row prefab keeps its four labels under an info child. state_normal is
            // active and state_selected hidden, so each copy starts unselected.
            Profile_HistoryTableItem row = Item<Profile_HistoryTableItem>("HistoryItem");
            Transform info = Node(row.transform, "info").transform;
            row.lbl_num = Add<UILabel>(info, "lbl_num");
            row.lbl_dateTime = Add<UILabel>(info, "lbl_dateTime");
            row.lbl_score = Add<UILabel>(info, "lbl_score");
            row.lbl_status = Add<UILabel>(info, "lbl_status");
            row.state_normal = Node(row.transform, "state_normal");
            row.state_selected = Off(row.transform, "state_selected");
            profile.prefab_historyItem = row.gameObject;

            // Presents go straight under the profile screen, not under one of the slider pages.
            // Each copy of the present prefab is a bare texture holder.
            profile.presentsGrid = Add<UIGrid>(profile.transform, "presentsGrid");
            profile.prefab_present = Host.NewAsset("present");
            profile.prefab_present.AddComponent<UITexture>();
        }

        static void MobileStatistics(UIScreenStatistics tops)
        {
            tops.screenName = "Statistics";
            // The game list item and the top item are made with Item, so each prefab root carries
            // a UIWidget beside its component.
            tops.prefab_gamesListItem = Item<StatisticGameItem>("GamesListItem").gameObject;
            tops.GameSelect = Node(tops.transform, "GameSelect");
            // The top 100 is shown first; the button offers the player's own standing.
            tops._btnTop100 = Off(tops.transform, "_btnTop100");
            // Each view pairs a button with a back panel in opposite start states. The top-100
            // back is shown while its button is hidden, and the personal back is hidden while its
            // button is shown.
            tops._backTop100 = Node(tops.transform, "_backTop100");
            tops._btnTopMy = Node(tops.transform, "_btnTopMy");
            tops._backTopMy = Off(tops.transform, "_backTopMy");
            // The scroll views and grids sit under the back panels, so each list is hidden or
            // shown together with its back.
            tops.scrollTop100 = Add<UIScrollView>(tops._backTop100.transform, "scrollTop100");
            tops.gridTop100 = Add<UIGrid>(tops.scrollTop100.transform, "gridTop100");
            tops.scrollTopMy = Add<UIScrollView>(tops._backTopMy.transform, "scrollTopMy");
            tops.gridTopMy = Add<UIGrid>(tops.scrollTopMy.transform, "gridTopMy");
            tops.PrefabItemStatisticTop = Item<StatisticPlayerItem>("TopItem").gameObject;
        }

        static void MobileShop(UIScreenShop shop)
        {
            shop.screenName = "Shop";
            // state_normal holds the slider and help icons. state_gift_confirm beside it holds the
            // gift confirmation.
            shop.state_normal = Node(shop.transform, "state_normal");
            // Shown at load, so that the confirm panel wakes with the screen; BeforeShow hides it.
            shop.state_gift_confirm = Node(shop.transform, "state_gift_confirm");
            Transform normal = shop.state_normal.transform;
            // One lambda is given per page, and each stamps its page's type. Their order (coins,
            // energy, proAcc, gifts) must match the Name call and the items[0..3] lookups below.
            shop.sliderPage = Slider<Shop_SliderItem>(normal, "sliderPage",
                p => p.type = Shop_SliderItem.Type.Coins, p => p.type = Shop_SliderItem.Type.Energy,
                p => p.type = Shop_SliderItem.Type.ProAcc, p => p.type = Shop_SliderItem.Type.Gifts);
            Name(shop.sliderPage, "coins", "energy", "proAcc", "gifts");
            // Three help icons are kept, for coins, energy and PRO; the PRO one starts hidden, and
            // there is none for gifts.
            shop.IconsHelp = new List<GameObject> { Node(normal, "IconHelp_coins"), Node(normal, "IconHelp_energy"), Off(normal, "IconHelp_proAcc") };
            // The PRO info panel hangs on the shop root, not under state_normal, and closes
            // through its btnClose.
            shop.panelProAccInfo = Closable(shop.transform, "panelProAccInfo");

            Transform coins = shop.sliderPage.items[0].transform;
            shop.coinsScroll = Add<UIScrollView>(coins, "coinsScroll");
            shop.coinsGrid = Add<UIGrid>(shop.coinsScroll.transform, "coinsGrid");
            shop.prefab_coinItem = Item<Shop_CoinGridItem>("CoinItem").gameObject;

            Transform energy = shop.sliderPage.items[1].transform;
            shop.energyScroll = Add<UIScrollView>(energy, "energyScroll");
            shop.energyGrid = Add<UIGrid>(shop.energyScroll.transform, "energyGrid");
            // Energy items get a right child holding the currency icon and a timer label. Only the
            // icon is stored on the item.
            Shop_EnergyGridItem chips = Item<Shop_EnergyGridItem>("EnergyItem");
            Transform right = Node(chips.transform, "right").transform;
            chips.icoCurrency = Add<UISprite>(right, "ico_currency");
            Add<UILabel>(right, "timer");
            shop.prefab_energyItem = chips.gameObject;
            // On the energy page the buy button starts shown and the get button hidden. Only the
            // get button gets a label, lbl_buy.
            shop.btnFishkaBuy = Node(energy, "btnFishkaBuy");
            shop.btnFishkaGet = Off(energy, "btnFishkaGet");
            Add<UILabel>(shop.btnFishkaGet.transform, "lbl_buy");

            Transform pro = shop.sliderPage.items[2].transform;
            shop.proAccScroll = Add<UIScrollView>(pro, "proAccScroll");
            shop.proAccGrid = Add<UIGrid>(shop.proAccScroll.transform, "proAccGrid");
            shop.prefab_proAccItem = Item<Shop_ProAccGridItem>("ProAccItem").gameObject;

            Transform gifts = shop.sliderPage.items[3].transform;
            shop.giftsScroll = Add<UIScrollView>(gifts, "giftsScroll");
            shop.giftsGrid = Add<UIGrid>(shop.giftsScroll.transform, "giftsGrid");
            // The gift tile and the confirm screen's copies are made with Prefab and not Item, so
            // unlike the coin, energy and PRO items their roots get no UIWidget here.
            Shop_GiftGridItem gift = Prefab<Shop_GiftGridItem>("GiftItem");
            gift.icon = Add<UISprite>(gift.transform, "icon");
            Add<UITexture>(gift.transform, "texture2d");
            shop.prefab_giftItem = gift.gameObject;

            // Because state_gift_confirm was made active with Node, this component is created on
            // an active object and wakes at load with the rest of the screen.
            Shop_GiftsConfirm confirm = shop.giftsConfirm = Add<Shop_GiftsConfirm>(shop.state_gift_confirm.transform, "giftsConfirm");
            confirm.grid_recievers = Add<UIGrid>(confirm.transform, "grid_recievers");
            confirm.prefab_Reciever = Prefab<Shop_RecieverGridItem>("Reciever").gameObject;
            confirm.grid_gifts = Add<UIGrid>(confirm.transform, "grid_gifts");
            Shop_GiftsConfirm_Gift copy = Prefab<Shop_GiftsConfirm_Gift>("Gift");
            Add<UITexture>(copy.transform, "texture2d");
            confirm.prefab_gift = copy.gameObject;
            // The input's label is assigned by hand so that UIInput writes typed text into that
            // child.
            confirm.input_msg = Add<UIInput>(confirm.transform, "input_msg");
            confirm.input_msg.label = Add<UILabel>(confirm.input_msg.transform, "label");
            // The add-user block starts hidden. Its one tween is a TweenAlpha with no finish
            // callback, since Tween skips the callback on a null target.
            confirm.go_addUser = Off(confirm.transform, "go_addUser");
            confirm.tweens_addUser = new List<UITweener> { Tween<TweenAlpha>(confirm.go_addUser, null, null) };
            confirm.input_adduser = Add<UIInput>(confirm.go_addUser.transform, "input_adduser");
            confirm.grid_addUser = Add<UIGrid>(confirm.go_addUser.transform, "grid_addUser");
            // The user picker row is made with Item, so it gets a root UIWidget plus a name label
            // and an avatar texture.
            Shop_UserSelectGridItem pick = Item<Shop_UserSelectGridItem>("AddUser");
            pick.lbl_name = Add<UILabel>(pick.transform, "lbl_name");
            pick.avatar = Add<UITexture>(pick.transform, "avatar");
            confirm.prefab_AddUser = pick.gameObject;
        }

        /// <summary>The web profile's game list: index = the game's id, 0 = none chosen (ProfilePage.OnChangeGameType).</summary>
        static readonly string[] WebProfileGames =
        {
            "Выберите игру", "Шахматы", "Шахматы поддавки", "Шашки", "Шашки поддавки", "Шашки двух-ходовые", "Уголки",
            "Нарды короткие", "Нарды длинные", "Дурак классический", "Дурак переводной", "Деберц", "Белот", "Бридж", "Тысяча",
            "Кинг", "Маджонг", "Реверси", "Домино", "Преферанс", "Ананас",
        };

        public static void Web(WebScene scene)
        {
            // The profile and shop pages are built under the Gui object. Bonus, quest and tutorial
            // go under the UI root, and the tutorial gets the whole scene because it also reaches
            // the main menu, up panel and panels.
            WebProfilePage(scene.Gui.transform);
            WebShop(scene.Gui.transform);
            WebBonus(scene.UIRoot.transform);
            WebQuest(scene.UIRoot.transform);
            WebTutorial(scene);
        }

        static void WebProfilePage(Transform gui)
        {
            // The lobby part may have added the page already (its tables read the avatar).
            ProfilePage page = gui.GetComponentInChildren<ProfilePage>(true) ?? Add<ProfilePage>(gui, "ProfilePage");
            // The whole profile modal starts hidden and moves by TweenPosition, whose end calls
            // page.TweenPosFinish.
            GameObject modal = page._modalProfile = Off(page.transform, "_modalProfile");
            Tween<TweenPosition>(modal, page, "TweenPosFinish");
            Transform m = modal.transform;
            // These five labels and the online sprite are not stored in fields; they exist only as
            // named children of the modal.
            foreach (string label in new[] { "loginTXT", "rateTXT", "heatTXT", "friendsTXT", "aboutTXT" }) Add<UILabel>(m, label);
            Add<UISprite>(m, "onLineImage");
            Transform ava = Node(m, "ava").transform;
            Add<UITexture>(ava, "avaTexture");
            page._proImage = Add<UISprite>(ava, "proImage");
            Add<UILabel>(Node(m, "imgDelp").transform, "txtNum");
            // The energy block is kept as a Transform, and its txtNum label is added under it.
            // imgDelp gets the same label but is not stored.
            page._imgEnergy = Node(m, "imgEnergy").transform;
            Add<UILabel>(page._imgEnergy, "txtNum");
            page._txtGameAll = Add<UILabel>(m, "_txtGameAll");
            page._txtGameWin = Add<UILabel>(m, "_txtGameWin");
            page.tipFriends = Off(m, "tipFriends");
            Add<UILabel>(page.tipFriends.transform, "txt");
            page.tipMsg = Off(m, "tipMsg");
            page.tipGifts = Off(m, "tipGifts");
            page._btnFriends = Node(m, "_btnFriends");
            // The add, remove and list children sit under the friends button. Only add and remove
            // are stored on the page.
            page.imgFriendsAdd = Node(page._btnFriends.transform, "add");
            page.imgFriendsRemove = Node(page._btnFriends.transform, "remove");
            Node(page._btnFriends.transform, "list");
            page.trBtnBlock = Node(m, "btnBlock").transform;
            page.trBtnComplain = Node(m, "btnComplain").transform;
            page._popupGameType = Add<UIPopupList>(m, "_popupGameType");
            // AddRange appends, so index equals game id only if the popup starts with no items.
            // Index 0 is the no-game prompt.
            page._popupGameType.items.AddRange(WebProfileGames);
            // The level block starts hidden, with its two labels and sprite under it.
            page.trLevel = Off(m, "trLevel").transform;
            page._levelTXT = Add<UILabel>(page.trLevel, "_levelTXT");
            page._levelTXT_present = Add<UILabel>(page.trLevel, "_levelTXT_present");
            page._imageLevel = Add<UISprite>(page.trLevel, "_imageLevel");

            // The four tabs are built in a loop and then copied into the four separate page fields
            // in order, so Tab_1 is _btnTab_1 and so on.
            UIButton[] tabs = new UIButton[4];
            for (int i = 0; i < 4; i++)
            {
                tabs[i] = Add<UIButton>(m, "Tab_" + (i + 1));
                tabs[i].gameObject.AddComponent<UISprite>();
            }
            page._btnTab_1 = tabs[0];
            page._btnTab_2 = tabs[1];
            page._btnTab_3 = tabs[2];
            page._btnTab_4 = tabs[3];

            // 1 statistics, 2 achievements, 3 gifts, 4 history.
            page._goContent_1 = Node(m, "Content_1");
            // Content_1 (statistics) is the only content made visible; Content_2 to Content_4 go
            // through Off.
            Add<UILabel>(page._goContent_1.transform, "txt");
            // The four per-game lines start hidden. For example, i = 1 gives line_01 with an
            // imgNumGame child holding a txt label.
            for (int i = 1; i <= 4; i++)
                Add<UILabel>(Node(Off(page._goContent_1.transform, "line_0" + i).transform, "imgNumGame").transform, "txt");
            page._goContent_2 = Off(m, "Content_2");
            Add<UILabel>(page._goContent_2.transform, "txt");
            page._viewAchiev = Add<UIScrollView>(page._goContent_2.transform, "_viewAchiev");
            page._grideAchiev = Add<UIGrid>(page._viewAchiev.transform, "_grideAchiev");
            page._goContent_3 = Off(m, "Content_3");
            page._tableGiftScroll = Add<UIScrollView>(page._goContent_3.transform, "_tableGiftScroll");
            page._tableGiftGride = Add<UIGrid>(page._tableGiftScroll.transform, "_tableGiftGride");
            page._goContent_4 = Off(m, "Content_4");
            Add<UILabel>(page._goContent_4.transform, "txtInfo");
            page._viewGameInfo = Add<UIScrollView>(page._goContent_4.transform, "_viewGameInfo");
            // The history uses a UISmartGrid inside a scroll view, with a separate scroll bar on
            // the content.
            page._grideHistory = Add<UISmartGrid>(page._viewGameInfo.transform, "_grideHistory");
            page._scrollGameInfo = Add<UIScrollBar>(page._goContent_4.transform, "_scrollGameInfo");

            // A history row (named by its game id), and the details that open under it (TweenScale).
            page._itemGameInfoPrefab = Prefab<UISprite>("GameInfoItem").gameObject;
            // Each history row prefab is a UISprite with four labels and a hidden selection child.
            // The full-details prefab is a separate TweenScale object.
            foreach (string label in new[] { "txtId", "txtDate", "txtCount", "txtGameStatus" })
                Add<UILabel>(page._itemGameInfoPrefab.transform, label);
            Off(page._itemGameInfoPrefab.transform, "selection");
            page._itemGameInfoFull = Prefab<TweenScale>("GameInfoFull").gameObject;

            // A badge: the dimmed picture, the lit one shown when earned, and its tooltip.
            page._itemAchievPrefab = Host.NewAsset("AchievItem");
            // imgBack is the visible back sprite. The img sprite is switched off right after
            // creation, and the tips child is hidden with its own label.
            Add<UISprite>(page._itemAchievPrefab.transform, "imgBack");
            Add<UISprite>(page._itemAchievPrefab.transform, "img").gameObject.SetActive(false);
            Add<UILabel>(Off(page._itemAchievPrefab.transform, "tips").transform, "txt");

            // The web gift item is a bare asset with a label and a texture. No button is added to
            // it here.
            page._itemGiftPrefab = Host.NewAsset("GiftItem");
            Add<UILabel>(page._itemGiftPrefab.transform, "txt");
            Add<UITexture>(page._itemGiftPrefab.transform, "texture2d");
        }

        /// <summary>A goods button of the web shop (ShopPage.SelectGoods reads check, sel and the parent's name).</summary>
        static GameObject WebGoods(GameObject go)
        {
            // Each goods button gets a sprite and a button, plus check and sel children that both
            // start hidden.
            go.AddComponent<UISprite>();
            go.AddComponent<UIButton>();
            Off(go.transform, "check");
            Off(go.transform, "sel");
            return go;
        }

        static void WebShop(Transform gui)
        {
            ShopPage shop = Add<ShopPage>(gui, "ShopPage");
            // The shop panel starts hidden and slides by TweenPosition, whose end calls
            // shop.TweenPosFinish.
            Transform tr = shop._trShop = Off(shop.transform, "_trShop").transform;
            Tween<TweenPosition>(tr.gameObject, shop, "TweenPosFinish");
            // The four tab buttons are not stored on the page; each gets a sprite for its look.
            for (int i = 1; i <= 4; i++) Add<UIButton>(tr, "Tab_" + i).gameObject.AddComponent<UISprite>();
            // btnBuy is visible, and only its light child starts hidden.
            Off(Node(tr, "btnBuy").transform, "light");
            shop._txtError = Add<UILabel>(tr, "_txtError");
            // The error label starts hidden.
            shop._txtError.gameObject.SetActive(false);

            // Coins (the web page's votes), chips (btn1 = the free ones, btn2..6 the five prices) and PRO (btn1..5,
            // the five prices that OnPressBuy names); the gifts come from GiftsPage.
            Transform[] contents = new Transform[3];
            // Three contents are made: c = 0 and c = 1 get btn1 to btn6, and c = 2 gets btn1 to
            // btn5. For example, Content_3 ends at btn5.
            for (int c = 0; c < 3; c++)
            {
                contents[c] = Node(tr, "Content_" + (c + 1)).transform;
                for (int b = 1; b <= (c == 2 ? 5 : 6); b++)
                {
                    // A click selects the button.
                    GameObject go = WebGoods(Node(contents[c], "btn" + b));
                    EventDelegate select = new EventDelegate(shop, "SelectGoods");
                    // With a null field name, NGUI's EventDelegate.Parameter passes the object
                    // itself, so SelectGoods receives the clicked button's GameObject.
                    select.parameters[0] = new EventDelegate.Parameter(go, null);
                    go.GetComponent<UIButton>().onClick.Add(select);
                }
            }
            shop._trContent_1 = contents[0];
            shop._trContent_2 = contents[1];
            shop._trContent_3 = contents[2];
            // btn1 under Content_2 is the free chips button, so its txtFree label becomes
            // _txtFishkaFree.
            shop._txtFishkaFree = Add<UILabel>(contents[1].Find("btn1"), "txtFree");
            shop._trContent_4 = Node(tr, "Content_4").transform;
            // Content_4 holds the gifts. Grid is made directly under it, and the GiftsPage is
            // added next to it.
            shop._tableGiftGride = Add<UIGrid>(shop._trContent_4, "Grid");

            GiftsPage gifts = shop._pageGift = Add<GiftsPage>(shop._trContent_4, "GiftsPage", "GiftsPage");
            // The gift tile goes through WebGoods, so it has the same check and sel children and
            // button as the other goods, and SelectGoods can treat it alike.
            GameObject gift = gifts._itemGiftPrefab = WebGoods(Host.NewAsset("GiftItem"));
            // A click selects the tile as the other goods (Buy sends a selected tile under Grid through GiftsPage).
            EventDelegate pick = new EventDelegate(shop, "SelectGoods");
            pick.parameters[0] = new EventDelegate.Parameter(gift, null);
            gift.GetComponent<UIButton>().onClick.Add(pick);
            Add<UITexture>(gift.transform, "texture2d");
            Add<UISprite>(gift.transform, "icon");
            Add<UILabel>(gift.transform, "price");
            gifts._inputLogin = Add<UIInput>(gifts.transform, "_inputLogin");
            // The input's label is assigned so that typed logins show in that child.
            gifts._inputLogin.label = Add<UILabel>(gifts._inputLogin.transform, "label");
            EventDelegate find = new EventDelegate(gifts, "TryFindLogin");
            // The parameter reads the input's value field, so TryFindLogin receives the current
            // text on each change.
            find.parameters[0] = new EventDelegate.Parameter(gifts._inputLogin, "value");
            gifts._inputLogin.onChange.Add(find);
            gifts._txtInfo = Add<UILabel>(gifts.transform, "_txtInfo");
            // The info label starts hidden.
            gifts._txtInfo.gameObject.SetActive(false);
        }

        static void WebBonus(Transform ui)
        {
            BonusPage bonus = Add<BonusPage>(ui, "BonusPage");
            // Events.OnShowBonusPanel finds the page as "UI Root/modalBonusEveryDay".
            GameObject page = bonus._bonusPage = Off(ui, "modalBonusEveryDay");
            // The daily panel starts hidden and slides by TweenPosition, whose end calls
            // bonus.TweenPosFinish.
            Tween<TweenPosition>(page, bonus, "TweenPosFinish");
            Add<UILabel>(Node(Node(page.transform, "back").transform, "btnGetBonus").transform, "txt");
            // Five day slots are built. In each, On and Get start hidden and off is visible, so a
            // fresh panel shows every day as off.
            Transform[] days = new Transform[5];
            for (int d = 0; d < 5; d++)
            {
                days[d] = Node(page.transform, "day" + (d + 1)).transform;
                Off(days[d], "On");
                Off(days[d], "Get");
                Node(days[d], "off");
            }
            // The loop's array is copied into the five day fields in order: day1 becomes
            // trBonusDay1 and so on.
            bonus.trBonusDay1 = days[0];
            bonus.trBonusDay2 = days[1];
            bonus.trBonusDay3 = days[2];
            bonus.trBonusDay4 = days[3];
            bonus.trBonusDay5 = days[4];
        }

        static void WebQuest(Transform ui)
        {
            QuestPage quest = Add<QuestPage>(ui, "QuestPage");
            // The quest panel starts hidden and slides by TweenPosition, whose end calls
            // quest.TweenPosFinish. The icon and notification hang on the page itself, and the
            // notification starts hidden.
            Transform panel = quest._trQuest = Off(quest.transform, "_trQuest").transform;
            Tween<TweenPosition>(panel.gameObject, quest, "TweenPosFinish");
            Transform back = Node(panel, "back").transform;
            Add<UILabel>(back, "txtTitle");
            Add<UILabel>(back, "txtTask");
            Add<UILabel>(Node(back, "btnGet").transform, "txt");
            quest.trIcon = Node(quest.transform, "trIcon").transform;
            quest.trNotif = Off(quest.transform, "trNotif").transform;
            // Four task rows live under back, named _trQ01 to _trQ04. Each has three hidden parts
            // and a number label set to its position, 1 to 4.
            Transform[] tasks = new Transform[4];
            for (int i = 0; i < 4; i++)
            {
                tasks[i] = Node(back, "_trQ0" + (i + 1)).transform;
                foreach (string part in new[] { "icoLight", "icoPrize", "txtPrize" }) Off(tasks[i], part);
                Add<UILabel>(tasks[i], "txtNum").text = (i + 1).ToString();
            }
            quest._trQ01 = tasks[0];
            quest._trQ02 = tasks[1];
            quest._trQ03 = tasks[2];
            quest._trQ04 = tasks[3];
        }

        static void WebTutorial(WebScene scene)
        {
            Transform ui = scene.UIRoot.transform;
            // The lobby part may have added the page already (SettingPage opens it).
            TutorialPage tutorial = ui.GetComponentInChildren<TutorialPage>(true) ?? Add<TutorialPage>(ui, "TutorialPage");
            // If the page already came with a panel, that panel and its tween are reused, so a
            // second panel or tween is not added.
            if (tutorial.trPanel == null)
            {
                tutorial.trPanel = Off(tutorial.transform, "trPanel").transform;
                Tween<TweenPosition>(tutorial.trPanel.gameObject, tutorial, "TweenPosFinish");
            }
            Transform panel = tutorial.trPanel;
            // The hello panel starts hidden, with a fixed title and a body label. Its next button
            // is visible, while its close button is hidden.
            UIWidget hello = Add<UIWidget>(panel, "panelHello");
            hello.gameObject.SetActive(false);
            Add<UILabel>(hello.transform, "txtTitle").text = "Добро пожаловать";
            Add<UILabel>(hello.transform, "txt");
            Node(hello.transform, "btnNext");
            Off(hello.transform, "btnClose");
            Add<UISprite>(panel, "back");
            tutorial._trShow = Node(panel, "_trShow").transform;
            // The info panel is a UIWidget switched off right after creation; its text label is
            // added under it.
            tutorial._trInfo = Add<UIWidget>(panel, "_trInfo").transform;
            tutorial._trInfo.gameObject.SetActive(false);
            Add<UILabel>(tutorial._trInfo, "txt");
            // Each of the two panels gets its own "don't show" toggle, and each toggle calls a
            // different tutorial method.
            tutorial.btnCheckHello = HelpToggle(hello.transform, "btnCheckHello", tutorial, "DontShowTipsOnPanelHello");
            tutorial.btnCheckInfo = HelpToggle(tutorial._trInfo, "btnCheckInfo", tutorial, "DontShowTipsOnPanelInfo");
            // The tour's arrows, one per step that points at a control.
            for (int i = 1; i <= 17; i++)
                typeof(TutorialPage).GetField("_trArrow" + i.ToString("00")).SetValue(tutorial, Add<UIWidget>(panel, "arrow" + i.ToString("00")).transform);

            // The controls that the tour lifts into _trShow, in the menu where they are: the games list's tabs, the
            // up panel's buttons, the profile block (avatar, likes, dolphins, chips, shop), a game's tile (it opens
            // game 1) and the preload page's buttons.
            MainMenuPage menu = scene.MainMenu;
            // The two list buttons are created here on the menu, while menu._cardGames and
            // menu._tableGames must already exist, since their transforms are read at once.
            menu._btnCardGame = Node(menu.transform, "_btnCardGame");
            menu._btnTableGame = Node(menu.transform, "_btnTableGame");
            tutorial.btnCards = menu._btnCardGame.transform;
            tutorial.cardGames = menu._cardGames.transform;
            tutorial.btnTableGame = menu._btnTableGame.transform;
            tutorial.tableGames = menu._tableGames.transform;
            // The up panel comes from the scene, and panelProfile is made under scene.Panels to
            // hold the profile block's controls.
            Transform up = scene.Up.transform, profile = Node(scene.Panels.transform, "panelProfile").transform;
            tutorial.upBtnShop = Node(up, "btnShop").transform;
            tutorial.upBtnHelp = Node(up, "btnHelp").transform;
            tutorial.wMailScreenConf = Node(up, "wMailScreenConf").transform;
            foreach (string button in new[] { "btnScreenShort", "btnMail", "btnConfig" }) Node(tutorial.wMailScreenConf, button);
            // Unlike its neighbours this control is looked up with Transform.Find, not created, so
            // it is null when the up panel has no child of that name.
            tutorial.wSoundMusicScreen = up.Find("wSoundMusicScreen");
            tutorial.backAva = Node(profile, "backAva").transform;
            tutorial.imgHeart = Node(profile, "imgHeart").transform;
            tutorial.imgDelp = Node(profile, "imgDelp").transform;
            tutorial.imgEnergy = Node(profile, "imgEnergy").transform;
            tutorial.btnShop = Node(profile, "btnShop").transform;
            // The game tile is the table games' child named "1", found and not created. Find
            // returns null if no such child exists.
            tutorial.trAnygame = menu._tableGames.transform.Find("1");
            Transform preload = menu.panelPreload.transform;
            // The four preload buttons are looked up by name, while btnToMain is created there.
            tutorial.btnRandom = preload.Find("btnRandom");
            tutorial.btnTables = preload.Find("btnTables");
            tutorial.btnTurnaments = preload.Find("btnTurnaments");
            tutorial.btnChampionat = preload.Find("btnChampionat");
            tutorial.btnToMain = Node(preload, "btnToMain").transform;
        }

        /// <summary>The "don't show tips" mark: a change passes its value to the tutorial.</summary>
        static UIToggle HelpToggle(Transform parent, string name, TutorialPage tutorial, string method)
        {
            // The toggle is created under the given parent.
            UIToggle toggle = Add<UIToggle>(parent, name);
            EventDelegate call = new EventDelegate(tutorial, method);
            // The parameter reads the toggle's value field, so the method receives the toggle's
            // new state on each change.
            call.parameters[0] = new EventDelegate.Parameter(toggle, "value");
            toggle.onChange.Add(call);
            return toggle;
        }
    }
}
