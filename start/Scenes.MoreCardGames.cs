// The prefabs of Bridge (13), King (15), Preference (19) and Pineapple (20): each manager with
// its inspector settings and the seat, centre, deck and board prefabs it instantiates; and the panels of
// these games that the playing scenes hold (bid panels, the round's rule, the send buttons).
// The seats of BaseGame.GetPlayerPosOnCards stand round a table at about (694, 123, -917). Each prefab
// carries its camera (_camera, which the managers cast their clicks from), placed as the scene's MainCamera
// is, so that a point on the screen is the same point for both.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static readonly Vector3 MoreCardTable = new Vector3(694f, 123f, -917f);
    static readonly Vector3 MoreCardView = new Vector3(693.65f, 123f, -891.35f);

    static partial void MoreCardGames(Dictionary<GlobalData.GAME_TYPE, GameObject> games)
    {
        Dictionary<GlobalData.CARD, GameObject> cards = new Dictionary<GlobalData.CARD, GameObject>();
        GameObject seat = MoreCardSeat(), sort = MoreCardSort();
        GameObject center = Host.NewAsset("posCenter");
        center.transform.position = MoreCardTable;

        BridgeManager bridge = MoreCardGame<BridgeManager>("Bridge");
        bridge._prefabPos01Player = bridge._prefabPos02Player = bridge._prefabPos03Player = bridge._prefabPos04Player = seat;
        bridge._prefabPosCenter = center;
        bridge._prefabSortCards = sort;
        bridge._prefabDeck = MoreCardDeck(cards, 2);
        games[GlobalData.GAME_TYPE.Bridge] = bridge.gameObject;

        KingManager king = MoreCardGame<KingManager>("King");
        king._prefabPos01Player = king._prefabPos02Player = king._prefabPos03Player = king._prefabPos04Player = seat;
        king._prefabPosCenter = center;
        king._prefabSortCards = sort;
        king._prefabDeck = MoreCardDeck(cards, 7);
        games[GlobalData.GAME_TYPE.King] = king.gameObject;

        Preference pref = MoreCardGame<Preference>("Preference");
        pref._prefabPos01Player = pref._prefabPos02Player = pref._prefabPos03Player = pref._prefabPos04Player = seat;
        pref._prefabPosCenter = center;
        pref._prefabSortCards = sort;
        pref._prefabDeck = king._prefabDeck;
        // The discard pile, beside the table.
        pref._prefabPosClearing = Host.NewAsset("posClear");
        pref._prefabPosClearing.transform.position = MoreCardTable + new Vector3(-14f, 0f, 8f);
        games[GlobalData.GAME_TYPE.Preference] = pref.gameObject;

        PineappleManager pine = MoreCardGame<PineappleManager>("Pineapple");
        pine._prefabPl01Pineapple = PineappleBoard("board01", new Vector3(0f, 0f, -7f));
        pine._prefabPl02Pineapple = PineappleBoard("board02", new Vector3(0f, 0f, 9f));
        pine._prefabPos01Card = PineappleHand("hand01", new Vector3(0f, 0f, -16.5f));
        pine._prefabPos02Card = PineappleHand("hand02", new Vector3(0f, 0f, 17.5f));
        pine._prefabCardSel = Host.NewAsset("cardSel");
        pine._prefabCardSel.AddComponent<MeshRenderer>();
        pine._prefabDeck = bridge._prefabDeck;
        games[GlobalData.GAME_TYPE.Pineapple] = pine.gameObject;

        // The panels live in the playing scenes: each scene gets them as it is built.
        GameSceneParts["MoreCardGames"] = MoreCardPanels;
    }

    /// <summary>A manager prefab tagged as Events.cs finds it, with the camera over the table.</summary>
    static T MoreCardGame<T>(string name) where T : BaseGame
    {
        T game = Prefab<T>(name);
        game.gameObject.tag = name;
        Camera camera = Add<Camera>(game.transform, "camera");
        camera.transform.position = MoreCardView + new Vector3(0f, 61f, 0f);
        camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        camera.orthographic = true;
        camera.orthographicSize = 20f;
        game._camera = camera;
        return game;
    }

    /// <summary>The deck of the cards from rank low (2: 52 cards, 7: 32) up to the ace, in CARD order.
    /// A card lies flat (2.4 by 3.4); its face is the "img" child, a sprite named by the card's code.</summary>
    static GameObject MoreCardDeck(Dictionary<GlobalData.CARD, GameObject> cards, int low)
    {
        Deck deck = Prefab<Deck>("Deck" + (low == 2 ? 52 : 32));
        deck._prefabCards = new List<GameObject>();
        deck.Cards = new List<Card>();
        foreach (GlobalData.CARD type in Enum.GetValues(typeof(GlobalData.CARD)))
        {
            int index = (int)type - 1;
            if (type == GlobalData.CARD.NoType || index % 13 + 2 < low) continue;
            if (!cards.ContainsKey(type))
            {
                Card card = Prefab<Card>(type.ToString());
                card.tr = card.transform;
                card._type = type;
                card._suit = (GlobalData.CARD_SUIT)(index / 13 + 1);
                card._cadrType = (GlobalData.CARD_SIMPLE)(index % 13 + 1);
                card.gameObject.AddComponent<BoxCollider>().size = new Vector3(2.4f, 0.1f, 3.4f);
                Add<UISprite>(card.transform, "img").spriteName = type.ToString();
                cards[type] = card.gameObject;
            }
            deck._prefabCards.Add(cards[type]);
        }
        return deck.gameObject;
    }

    /// <summary>A seat: its hand ("all") and its pile of taken tricks ("stake").</summary>
    static GameObject MoreCardSeat()
    {
        GameObject seat = Host.NewAsset("posPlayer");
        Node(seat.transform, "all");
        Node(seat.transform, "stake").AddComponent<MeshRenderer>();
        return seat;
    }

    /// <summary>The hand layouts by hand size: "n" holds slots "1".."n" in a row, 2 apart, each a
    /// little above the one before.</summary>
    static GameObject MoreCardSort()
    {
        GameObject sort = Host.NewAsset("sortCards");
        for (int n = 1; n <= 13; n++)
        {
            Transform fan = Node(sort.transform, n.ToString()).transform;
            for (int i = 1; i <= n; i++)
                Node(fan, i.ToString()).transform.localPosition = new Vector3((i - (n + 1) / 2f) * 2f, i * 0.01f, 0f);
        }
        // Only places: nothing of it is shown.
        sort.SetActive(false);
        return sort;
    }

    /// <summary>A Pineapple board: rows line1 (bottom, 5 slots), line2 (5) and line3 (top, 3), each slot a
    /// Place with a collider below the card put on it (at its local down). The tweens shrink the board of
    /// the player who is not to move.</summary>
    static GameObject PineappleBoard(string name, Vector3 offset)
    {
        GameObject board = Host.NewAsset(name);
        board.transform.position = MoreCardView + offset;
        GlobalData.BOX[] boxes = { GlobalData.BOX.Senior, GlobalData.BOX.Middle, GlobalData.BOX.NONE };
        for (int row = 1; row <= 3; row++)
        {
            Transform line = Node(board.transform, "line" + row).transform;
            line.localPosition = new Vector3(0f, 0f, (row - 2) * 4f);
            int slots = row == 3 ? 3 : 5;
            for (int i = 1; i <= slots; i++)
            {
                Place place = Add<Place>(line, i.ToString());
                place._box = boxes[row - 1];
                place._index = i;
                place.transform.localPosition = new Vector3((i - (slots + 1) / 2f) * 2.8f, 0f, 0f);
                BoxCollider box = place.gameObject.AddComponent<BoxCollider>();
                box.size = new Vector3(2.4f, 0.1f, 3.4f);
                box.center = new Vector3(0f, -2f, 0f);
            }
        }
        TweenPosition move = board.AddComponent<TweenPosition>();
        move.from = move.to = board.transform.position;
        move.enabled = false;
        TweenScale scale = board.AddComponent<TweenScale>();
        scale.to = new Vector3(0.85f, 1f, 0.85f);
        scale.enabled = false;
        return board;
    }

    /// <summary>A Pineapple hand: the layouts of 3, 5 and 14 cards, each slot a collider (below the
    /// card on it) that takes a card back into the hand.</summary>
    static GameObject PineappleHand(string name, Vector3 offset)
    {
        GameObject hand = Host.NewAsset(name);
        hand.transform.position = MoreCardView + offset;
        foreach (KeyValuePair<string, int> layout in new Dictionary<string, int> { { "lineSmall", 3 }, { "lineBig", 5 }, { "lineFantasy", 14 } })
        {
            Transform line = Node(hand.transform, layout.Key).transform;
            float step = layout.Value > 5 ? 2.1f : 2.8f;
            for (int i = 1; i <= layout.Value; i++)
            {
                GameObject slot = Node(line, i.ToString());
                slot.transform.localPosition = new Vector3((i - (layout.Value + 1) / 2f) * step, 0f, 0f);
                BoxCollider box = slot.AddComponent<BoxCollider>();
                box.size = new Vector3(2.4f, 0.1f, 3.4f);
                box.center = new Vector3(0f, -0.5f, 0f);
            }
        }
        return hand;
    }

    /// <summary>The playing scene with the panels of these games under panelGames (and, for Pineapple,
    /// under "UI Root" by name), all hidden until a game shows them.</summary>
    static void MoreCardPanels(GameScene scene, bool mobile)
    {
        Transform panels = scene.PanelGames.transform;

        // Bridge: the bid buttons in rank order (a bid disables itself and every button before it),
        // then pass, double, redouble; and each seat's column of calls (rows 1..7).
        GameObject stakes = MoreCardPanel(panels, mobile ? "BridgeStakesMob" : "BridgeStakes");
        stakes.AddComponent<BoxCollider>();
        Transform bids = Node(stakes.transform, "Stakes").transform;
        string[] icons = { "iconClubs", "iconDiamonds", "iconHearts", "iconPeaks", "" };
        for (int level = 1; level <= 7; level++)
            for (int suit = 0; suit < 5; suit++)
                MoreCardButton(bids, level + "_" + "cdhsn"[suit], suit < 4 ? level.ToString() : level + "БК", icons[suit], "BridgeSetStake", stakes.transform);
        MoreCardButton(bids, "n_a", "Пас", "", "BridgeSetStake", stakes.transform);
        MoreCardButton(bids, "k", "Контра", "", "BridgeSetStake", stakes.transform);
        MoreCardButton(bids, "rk", "Реконтра", "", "BridgeSetStake", stakes.transform);
        for (int pl = 1; pl <= 4; pl++)
        {
            Transform column = Add<UILabel>(stakes.transform, "txt_" + pl).transform;
            for (int row = 1; row <= 7; row++)
            {
                GameObject mark = Node(column, row.ToString());
                Add<UISprite>(mark.transform, "Sprite");
                Add<UILabel>(mark.transform, "txt");
                mark.SetActive(false);
            }
        }

        // King: the round's rule, shown for a while (ControlElement), and kept in KingInfo.
        ControlElement claim = MoreCardPanel(panels, "Claim").AddComponent<ControlElement>();
        claim._back = Add<UISprite>(claim.transform, "back");
        claim._txt = Add<UILabel>(claim.transform, "txt");
        Add<UILabel>(MoreCardPanel(panels, "KingInfo").transform, "txt");

        // Preference: bids in rank order (misère between 8 and 9), the no-talon toggle (m_m_n) and pass
        // after them; pass or whist; the discard button.
        GameObject prefUi = MoreCardPanel(panels, "PreferenceUI");
        Transform stages = MoreCardPanel(prefUi.transform, "Stages").transform;
        string[] prefIcons = { "iconPeaks", "iconClubs", "iconDiamonds", "iconHearts", "" };
        for (int level = 6; level <= 10; level++)
        {
            if (level == 9) MoreCardButton(stages, "m_m", "Мизер", "", "PrefSetStake", stages);
            for (int suit = 0; suit < 5; suit++)
                MoreCardButton(stages, level + "_" + "scdhn"[suit], suit < 4 ? level.ToString() : level + "БК", prefIcons[suit], "PrefSetStake", stages);
        }
        MoreCardButton(stages, "m_m_n", "Без прикупа", "", "PrefSetStake", stages);
        MoreCardButton(stages, "n_a", "Пас", "", "PrefSetStake", stages);
        Add<UILabel>(stages, "txt").text = "Ваша ставка";
        Transform pasOrVist = MoreCardPanel(prefUi.transform, "PasOrVist").transform;
        MoreCardButton(pasOrVist, "n_a", "Пас", "", "PrefPassOrVist", pasOrVist);
        MoreCardButton(pasOrVist, "vist", "Вист", "", "PrefPassOrVist", pasOrVist);
        MoreCardButton(MoreCardPanel(prefUi.transform, "btnDropCards").transform, null, "Сбросить", "", "PrefDropCards", prefUi.transform);

        // Pineapple finds "UI Root" by name (on both builds the menu's, which lives on from one game to
        // the next): the deal counter, its send buttons and the royalty label it copies for each row.
        Transform uiRoot = (GameObject.Find("UI Root") ?? scene.UIRoot).transform, uiPanels = null;
        foreach (Transform child in uiRoot)
        {
            if (child.name == "gameCount") return;
            if (child.name == "panelGames") uiPanels = child;
        }
        Add<UILabel>(uiRoot, "gameCount");
        GameObject pineUi = MoreCardPanel(uiPanels ?? Node(uiRoot, "panelGames").transform, "PineappleUI");
        MoreCardButton(MoreCardPanel(pineUi.transform, "btnSend1").transform, null, "Отправить", "", "PineappleSend1", pineUi.transform);
        MoreCardButton(MoreCardPanel(pineUi.transform, "btnSend2").transform, null, "Отправить", "", "PineappleSend2", pineUi.transform);
        Add<UILabel>(MoreCardPanel(pineUi.transform, "imgText").transform, "txt");
    }

    /// <summary>A panel (or a button that the game shows) hidden until the game shows it.</summary>
    static GameObject MoreCardPanel(Transform parent, string name)
    {
        GameObject go = Node(parent, name);
        go.SetActive(false);
        return go;
    }

    /// <summary>A button whose click calls the Events handler, with the button's name as the handler's
    /// argument where it takes one; trShow is the panel that the handler hides. A null name makes the
    /// button of the parent itself.</summary>
    static GameObject MoreCardButton(Transform parent, string name, string text, string sprite, string handler, Transform panel)
    {
        GameObject go = name == null ? parent.gameObject : Node(parent, name);
        go.AddComponent<UISprite>().spriteName = sprite;
        UIButton button = go.AddComponent<UIButton>();
        Add<UILabel>(go.transform, "txt").text = text;
        Events events = go.AddComponent<Events>();
        events.trShow = panel;
        events.hover = go;
        EventDelegate call = new EventDelegate(events, handler);
        if (call.parameters.Length == 1) call.parameters[0] = new EventDelegate.Parameter(go, "name");
        button.onClick.Add(call);
        return go;
    }
}
