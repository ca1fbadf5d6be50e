// The in-game GUI of both playing scenes, as the scene files would hold it: GameGUI (web) and GameGuiMobile
// (mobile) with their avatar slots, score table, end panel and give-up dialog; the mobile card table screen
// (UIScreenCards); the "thinks" bubbles of panelGames; and the cameras the game managers find by tag.
// Game-specific parts of the scene (the buttons and menus a manager finds under panelGames or UI Root) are added
// by the games hooks through GameSceneParts; what nobody adds is left to the engine's blank children.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>Each group of games' own parts of the playing scenes, by group name, added as its prefabs are
    /// built: (scene, mobile) => its panels under scene.PanelGames or scene.UIRoot.</summary>
    static readonly Dictionary<string, Action<GameScene, bool>> GameSceneParts = new Dictionary<string, Action<GameScene, bool>>();

    static UILabel Label(Transform parent, string name, string text = "")
    {
        UILabel label = Add<UILabel>(parent, name);
        label.text = text;
        return label;
    }

    static UISprite Sprite(Transform parent, string name, string sprite)
    {
        UISprite s = Add<UISprite>(parent, name);
        s.spriteName = sprite;
        return s;
    }

    /// <summary>A button whose click calls method on target, as the scene's onClick lists do.</summary>
    static UIButton Button(Transform parent, string name, MonoBehaviour target, string method, params EventDelegate.Parameter[] args)
    {
        UIButton button = Add<UIButton>(parent, name);
        EventDelegate call = new EventDelegate(target, method);
        for (int i = 0; i < args.Length; i++) call.parameters[i] = args[i];
        button.onClick.Add(call);
        return button;
    }

    /// <summary>A row prefab of the score table: one label per player.</summary>
    static GameObject CountRow(int players)
    {
        GameObject row = Host.NewAsset("count" + players);
        for (int i = 1; i <= players; i++) Label(row.transform, "chet_" + i);
        return row;
    }

    /// <summary>The score table: the players' pictures by "players_seat" and a grid of rows. Its CountPart sits on
    /// the GUI, which stays active while the panel is hidden, so that a row's coroutine runs (trPanelCount is the panel).</summary>
    static CountPart ScorePanel(Transform parent)
    {
        GameObject panel = Node(parent, "panelCount");
        Sprite(panel.transform, "back", "back");
        foreach (string slot in PrizeSlots) Add<UITexture>(panel.transform, slot);
        CountPart count = parent.gameObject.AddComponent<CountPart>();
        count.trPanelCount = panel.transform;
        count._tableGride = Add<UIGrid>(panel.transform, "grid");
        count._tableGride.cellHeight = 30f;
        count._tableScroll = Add<UIScrollView>(panel.transform, "scroll");
        count._tableScrollBar = Add<UIScrollBar>(panel.transform, "scrollBar");
        count._item2PlPrefab = CountRow(2);
        count._item3PlPrefab = CountRow(3);
        count._item4PlPrefab = CountRow(4);
        return count;
    }

    static readonly string[] PrizeSlots = { "2_1", "2_2", "3_1", "3_2", "3_3", "4_1", "4_2", "4_3", "4_4" };

    /// <summary>The end panel (inactive): result, final scores per table size, each seat's picture, name and
    /// prize, and the button back to the lobby.</summary>
    static Transform EndPanel(Transform parent, GameGuiBase gui)
    {
        GameObject end = Node(parent, "panelEnd");
        GameObject stat = Node(end.transform, "gs_stat");
        Label(stat.transform, "txt");
        Sprite(stat.transform, "imgState", "");
        Label(end.transform, "txtEnd", "Игра окончена").gameObject.SetActive(false);
        GameObject prizes = Node(end.transform, "prizes");
        foreach (string slot in PrizeSlots)
        {
            UITexture ava = Add<UITexture>(prizes.transform, slot);
            Label(ava.transform, "txtName");
            Label(ava.transform, "txtPrize");
            ava.gameObject.SetActive(false);
        }
        for (int n = 2; n <= 4; n++)
        {
            GameObject item = Node(prizes.transform, "countItem" + n);
            for (int i = 1; i <= n; i++) Label(item.transform, "chet_" + i);
            item.SetActive(false);
        }
        Button(end.transform, "btnExit", gui, "GameExit");
        end.SetActive(false);
        return end.transform;
    }

    /// <summary>The give-up dialog (inactive); yes leaves the game, no goes back to it.</summary>
    static GameObject GiveUpPanel(Transform parent, MonoBehaviour gui)
    {
        GameObject panel = Node(parent, "panelGiveUp");
        Label(panel.transform, "txt", "Вы действительно хотите сдаться?");
        Button(panel.transform, "btnYes", gui, "GiveUpYes");
        Button(panel.transform, "btnNo", gui, "GiveUpCancel");
        panel.SetActive(false);
        return panel;
    }

    /// <summary>The bubbles over the seats ("Беру", "Пас" ...) that BaseGame finds under panelGames.</summary>
    static void Thinks(Transform panelGames)
    {
        for (int i = 1; i <= 4; i++)
        {
            ControlElement think = Add<ControlElement>(panelGames, "thinks_" + i);
            think._back = Sprite(think.transform, "back", "think");
            think._txt = Label(think.transform, "txt");
            think._timerView = 3f;
        }
    }

    /// <summary>The UI Root's parts: the seat anchors that BaseGame.SetAvasPos moves the avatars and bubbles under,
    /// per table size, and the NGUI camera (Camera2D). On the web build the UI Root is the menu's, kept through
    /// every game; these parts go with the game's scene (Scenes.Scene).</summary>
    static void UIRootParts(Transform uiRoot)
    {
        GameObject poses = Node(uiRoot, "avaPoses");
        for (int n = 2; n <= 4; n++)
        {
            GameObject table = Node(poses.transform, n.ToString());
            for (int i = 1; i <= (n == 2 ? 2 : 4); i++)
                Add<UISprite>(table.transform, i.ToString()).transform.localPosition = AvaPos(n, i);
        }
        GameObject gui = Node(uiRoot, "Camera", "Camera2D");
        gui.transform.localPosition = new Vector3(0f, 0f, -10f);
        Camera guiCam = gui.AddComponent<Camera>();
        guiCam.orthographic = true;
        guiCam.orthographicSize = Screen.height / 2f;
        gui.AddComponent<UICamera>();
    }

    /// <summary>Where seat slot i of an n-player table sits on the screen: the own seat at the bottom, the
    /// others round the table clockwise.</summary>
    static Vector3 AvaPos(int n, int i)
    {
        Vector3[] round = n == 2 ? new[] { new Vector3(0, -300), new Vector3(0, 300) }
                        : n == 3 ? new[] { new Vector3(0, -300), new Vector3(-500, 100), new Vector3(500, 100), Vector3.zero }
                        : new[] { new Vector3(0, -300), new Vector3(-500, 0), new Vector3(0, 300), new Vector3(500, 0) };
        return round[i - 1];
    }

    /// <summary>The game sounds the managers play by index (deal, card, trick, combination ... up to 16).</summary>
    static AudioClip[] GameClips()
    {
        AudioClip[] clips = new AudioClip[17];
        for (int i = 0; i < clips.Length; i++) clips[i] = new AudioClip { name = "clip" + i, length = 0.5f };
        return clips;
    }

    /// <summary>The scene's cameras the managers find by tag: the table (MainCamera, looking down on the card
    /// table), the game's 2D camera, and the background picture.</summary>
    static void Cameras()
    {
        GameObject main = Node(null, "Main Camera", "MainCamera");
        main.transform.position = new Vector3(693.65f, 184f, -891.35f);
        main.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        Camera cam = main.AddComponent<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = 20f;
        Node(null, "GameCamera2D", "GameCamera2D").AddComponent<Camera>().orthographic = true;

        GameObject back = Node(null, "BackgroundCamera", "BackgroundCamera");
        back.AddComponent<Camera>().enabled = false;
        UITexture picture = Add<UITexture>(back.transform, "backTexture");
        BackTextureGUI texture = picture.gameObject.AddComponent<BackTextureGUI>();
        texture._textures = new[] { new Texture2D(1280, 720), new Texture2D(1280, 720) };
    }

    /// <summary>The web build's in-game GUI.</summary>
    static partial void WebGameGui(GameScene scene)
    {
        GameGUI gui = scene.WebGui;
        Transform t = gui.transform;
        gui.clips = GameClips();
        gui.trAva_01 = WebAva(gui, "ava_1");
        gui.trAva_02 = WebAva(gui, "ava_2");
        gui.trAva_03 = WebAva(gui, "ava_3");
        gui.trAva_04 = WebAva(gui, "ava_4");

        gui._countPart = ScorePanel(t);
        gui._panelCount = gui._countPart.trPanelCount.gameObject;
        gui._btnCount = Button(t, "btnCount", gui, "ShowPanelCount");
        gui._btnCount.pressedSprite = "btnCountOn";
        gui._btnCount.disabledSprite = "btnCount";

        gui._panelBottom = Node(t, "panelBottom").transform;
        gui._panelDownButtons = Node(t, "panelDownButtons").transform;
        gui.btnChatOut = Button(gui._panelDownButtons, "btnChatOut", gui, "ShowPanelChat").transform;
        Sprite(gui._panelDownButtons, "imgShort", "imgShort").gameObject.SetActive(false);
        gui._panelChat = Node(t, "panelChat");
        Sprite(gui._panelChat.transform, "back", "back");
        gui._chatPage = Add<ChatPage>(gui._panelChat.transform, "chat");
        gui._chatPage.main_chat = false;
        gui._chatNewMess = Sprite(t, "chatNewMess", "icoNewMess").gameObject;
        gui._chatNewMess.SetActive(false);

        gui._panelGuests = Node(t, "panelGuests");
        Sprite(gui._panelGuests.transform, "back", "back");
        gui._grideGuest = Add<UIGrid>(gui._panelGuests.transform, "grid");
        gui._viewGuest = Add<UIScrollView>(gui._panelGuests.transform, "view");
        gui._scrollGuest = Add<UIScrollBar>(gui._panelGuests.transform, "scroll");
        gui._btnGuests = Button(t, "btnGuests", gui, "ShowGuestPanel");
        gui._btnGuests.pressedSprite = "btnGuestsOn";
        gui._btnGuests.disabledSprite = "btnGuests";
        gui._itemGuestPrefab = Host.NewAsset("itemGuest");
        Label(gui._itemGuestPrefab.transform, "login");
        Add<UITexture>(gui._itemGuestPrefab.transform, "ava");

        gui._panelGiveUp = GiveUpPanel(t, gui);
        GameObject exit = Button(t, "btnExit", gui, "GiveUpShow").gameObject;
        exit.tag = "btnExit";
        Label(Node(exit.transform, "tip").transform, "txt", "Сдаться");

        gui._panelTips = Node(t, "panelTips");
        GameObject help = Node(gui._panelTips.transform, "helpControl");
        foreach (string section in new[] { "Chess", "Corners", "Nards", "Reversi", "Domino", "Cards" })
            Node(help.transform, section).SetActive(false);
        TweenPosition slide = gui._panelTips.AddComponent<TweenPosition>();
        slide.enabled = false;
        slide.duration = 0.3f;
        slide.onFinished.Add(new EventDelegate(gui, "TipTweenPosFinish"));
        Button(gui._panelTips.transform, "btnClose", gui, "TipClose");
        gui._panelTips.SetActive(false);
        Button(t, "btnTips", gui, "TipOpen");

        gui._panelEnd = EndPanel(t, gui);
        Thinks(scene.PanelGames.transform);
        UIRootParts(scene.UIRoot.transform);
        Cameras();
        foreach (Action<GameScene, bool> part in GameSceneParts.Values) part(scene, false);
    }

    /// <summary>What the managers show at every avatar: the seat's points, and the bubble over it with a
    /// bid or the trump suit (hidden).</summary>
    static void AvaBubbles(Transform ava)
    {
        Label(ava, "txtCount");
        GameObject trump = Node(ava, "trump");
        Sprite(trump.transform, "icon", "");
        Label(trump.transform, "txt");
        trump.SetActive(false);
    }

    /// <summary>A web avatar slot: timer, green frame, login, picture (a click opens the profile), the like
    /// and friend buttons.</summary>
    static Transform WebAva(GameGUI gui, string name)
    {
        GameObject ava = Node(gui.transform, name);
        Sprite(ava.transform, "timer", "timer").gameObject.SetActive(false);
        Sprite(ava.transform, "ramkaGreen", "ramkaGreen").gameObject.SetActive(false);
        Label(ava.transform, "loginTXT");
        UITexture picture = Add<UITexture>(ava.transform, "avatar");
        Events profile = picture.gameObject.AddComponent<Events>();
        profile._GuiBase = gui;
        profile.trShow = ava.transform;
        profile.hover = Sprite(picture.transform, "hover", "hover").gameObject;
        profile.hover.SetActive(false);
        picture.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(profile, "OnClickProfileFromGame"));
        UIButton like = Button(ava.transform, "btnAddLikes", gui, "LikeIt");
        UISprite likes = Sprite(like.transform, "likes", "icoSmileGray");
        like.onClick[0].parameters[0] = new EventDelegate.Parameter(ava, "name");
        like.onClick[0].parameters[1] = new EventDelegate.Parameter(likes.transform, null);
        UIButton friend = Button(ava.transform, "btnAddFriend", gui, "AddRemoveFriend",
            new EventDelegate.Parameter(ava, "name"), new EventDelegate.Parameter(ava.transform, null));
        Sprite(friend.transform, "Sprite", "icoPlayerAdd");
        Label(Node(friend.transform, "tip").transform, "txt", "Добавить в друзья");
        AvaBubbles(ava.transform);
        ava.AddComponent<TweenPosition>().enabled = false;
        ava.AddComponent<AvaAnim>();
        return ava.transform;
    }

    /// <summary>The mobile build's in-game GUI and the card table screen that GameGuiMobile drives.</summary>
    static partial void MobileGameGui(GameScene scene)
    {
        GameGuiMobile gui = scene.MobileGui;
        Transform t = gui.transform;
        gui.clips = GameClips();
        gui.trAva_01 = MobileAva(gui, "ava_1");
        gui.trAva_02 = MobileAva(gui, "ava_2");
        gui.trAva_03 = MobileAva(gui, "ava_3");
        gui.trAva_04 = MobileAva(gui, "ava_4");

        gui._countPart = ScorePanel(t);
        gui._panelCount = gui._countPart.trPanelCount.gameObject;
        gui._panelCount.SetActive(false);
        Button(t, "btnCount", gui, "ShowPanelCount");
        gui._panelGiveUp = GiveUpPanel(t, gui);
        gui.btnOnOffLogs = Node(t, "btnOnOffLogs");
        gui._darkScreen = Sprite(t, "darkScreen", "dark").gameObject;
        gui._darkScreen.SetActive(false);
        gui._panelEnd = EndPanel(t, gui);
        Button(t, "btnChat", gui, "ChatOn");
        Sprite(t, "chatNotification", "icoNewMess").gameObject.AddComponent<TweenScale>().enabled = false;
        gui._chatNotification = t.Find("chatNotification");
        gui.UI_RootGame = scene.UIRoot;

        UIScreenCards cards = Add<UIScreenCards>(scene.UIRoot.transform, "Cards");
        cards.screenName = "Cards";
        cards.isLandscape = true;
        cards.plTimerSprite = Sprite(cards.transform, "plTimer", "our_timer");
        cards.plTimerLabel = Label(cards.plTimerSprite.transform, "txt");
        cards.plTimerSprite.gameObject.SetActive(false);
        cards.opponents = new List<UIScreenCards.Opponent_Visual>();
        for (int i = 0; i < 3; i++)
        {
            GameObject opp = Node(cards.transform, "opponent_" + i);
            UIScreenCards.Opponent_Visual visual = new UIScreenCards.Opponent_Visual
            {
                timer_sprite = Sprite(opp.transform, "timer", "timer"),
                cards_count = Label(opp.transform, "cardsCount"),
            };
            visual.timer_label = Label(visual.timer_sprite.transform, "txt");
            visual.timer_sprite.gameObject.SetActive(false);
            cards.opponents.Add(visual);
        }
        Thinks(scene.PanelGames.transform);
        UIRootParts(scene.UIRoot.transform);
        Cameras();
        foreach (Action<GameScene, bool> part in GameSceneParts.Values) part(scene, true);
    }

    /// <summary>A mobile avatar slot: login, the picture inside the turn timer (a click opens the player's
    /// profile, by the slot's name), the count of cards or tiles.</summary>
    static Transform MobileAva(GameGuiMobile gui, string name)
    {
        GameObject ava = Node(gui.transform, name);
        Label(ava.transform, "txtLogin");
        UISprite timer = Sprite(ava.transform, "timer", "timer");
        Sprite(timer.transform, "bg", "timerBg");
        Transform picture = Button(timer.transform, "avatar", gui, "ProfileOpen", new EventDelegate.Parameter(ava, "name")).transform;
        Add<UITexture>(Node(picture, "MaskedPanel").transform, "avatar");
        GameObject count = Node(ava.transform, "bonesCount");
        Label(count.transform, "txtNum");
        Sprite(count.transform, "ico", "icoBones");
        count.SetActive(false);
        AvaBubbles(ava.transform);
        return ava.transform;
    }
}
