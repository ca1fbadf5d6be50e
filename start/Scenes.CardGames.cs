// The prefabs of the card games Fool (classic and transfer), Thousand, Deberch and Belot, as the asset
// bundle and the mobile prefab list hold them: the manager with its inspector settings, the seat, table and
// deck positions it instantiates, and a deck of cards made in a loop over the suits and ranks, each card with
// its type, suit and rank, a collider for clicks and its picture ("img").
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>The positions a card manager instantiates, shared by the card games.</summary>
    class CardTable
    {
        public GameObject Pl1, Pl2, Pl3, Pl4, Center, Center2, Koloda, Sort, Deck;
    }

    static readonly string[] Suits = { "c", "d", "h", "s" };
    static readonly string[] Ranks = { "2", "3", "4", "5", "6", "7", "8", "9", "10", "j", "q", "k", "a" };

    /// <summary>A seat's hand: the cards go under "all"; "stake" shows the seat's bid.</summary>
    static GameObject SeatPrefab(string name, Vector3 position)
    {
        GameObject seat = Host.NewAsset(name);
        seat.transform.position = position;
        Node(seat.transform, "all");
        Add<MeshRenderer>(seat.transform, "stake");
        return seat;
    }

    /// <summary>The places of a hand of N cards ("sort/N/1".."N"), in a row under the seat, later ones a
    /// little higher so that each card's middle stays clickable.</summary>
    static GameObject SortPrefab(int maxCards)
    {
        GameObject sort = Host.NewAsset("sort");
        for (int n = 1; n <= maxCards; n++)
        {
            Transform hand = Node(sort.transform, n.ToString()).transform;
            float step = Mathf.Min(3f, 40f / n);
            for (int i = 1; i <= n; i++)
                Node(hand, i.ToString()).transform.localPosition = new Vector3((i - (n + 1) / 2f) * step, i * 0.01f, 0f);
        }
        // Only places: nothing of it is shown.
        sort.SetActive(false);
        return sort;
    }

    /// <summary>A deck of the ranks from lowest up in clubs, diamonds, hearts, spades order (the order
    /// Deck.GetCard32 and GetСard36 index).</summary>
    static GameObject DeckPrefab(string lowest)
    {
        Deck deck = Prefab<Deck>("deck");
        deck._prefabCards = new List<GameObject>();
        for (int s = 0; s < Suits.Length; s++)
            for (int r = System.Array.IndexOf(Ranks, lowest); r < Ranks.Length; r++)
            {
                string code = Suits[s] + "_" + Ranks[r];
                Card card = Prefab<Card>(code);
                card.tr = card.transform;
                card._type = (GlobalData.CARD)System.Enum.Parse(typeof(GlobalData.CARD), code);
                card._suit = (GlobalData.CARD_SUIT)(s + 1);
                card._cadrType = (GlobalData.CARD_SIMPLE)(r + 1);
                BoxCollider box = card.gameObject.AddComponent<BoxCollider>();
                box.size = new Vector3(2.4f, 0.1f, 3.4f);
                // The picture of the card's face; Thousand swaps pictures between card objects.
                Sprite(card.transform, "img", code);
                deck._prefabCards.Add(card.gameObject);
            }
        return deck.gameObject;
    }

    /// <summary>The table as seen from seat 1 of two: own hand at the bottom, the opponent's at the top, the
    /// table row in the middle, the deck on the right (its cards under "all", the trump under "trump").</summary>
    static CardTable Table(string lowest, int maxCards)
    {
        CardTable t = new CardTable
        {
            Pl1 = SeatPrefab("pos01", new Vector3(693.65f, 123f, -904.93f)),
            Pl2 = SeatPrefab("pos02", new Vector3(693.65f, 123f, -877.5f)),
            Pl3 = SeatPrefab("pos03", new Vector3(666f, 123f, -891f)),
            Pl4 = SeatPrefab("pos04", new Vector3(721f, 123f, -891f)),
            Center = Host.NewAsset("posCenter"),
            Center2 = Host.NewAsset("posCenter2"),
            Koloda = Host.NewAsset("posKoloda"),
            Sort = SortPrefab(maxCards),
            Deck = DeckPrefab(lowest),
        };
        t.Pl2.transform.Find("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
        t.Center.transform.position = new Vector3(686f, 123.5f, -885f);
        t.Center2.transform.position = new Vector3(686f, 123.5f, -885f);
        t.Koloda.transform.position = new Vector3(716f, 123f, -903.75f);
        Node(t.Koloda.transform, "all");
        Node(t.Koloda.transform, "trump").transform.localPosition = new Vector3(0f, -0.1f, 1.5f);
        return t;
    }

    static partial void CardGames(Dictionary<GlobalData.GAME_TYPE, GameObject> games)
    {
        games[GlobalData.GAME_TYPE.FoolClassic] = Fool("FoolClassic", 9);
        games[GlobalData.GAME_TYPE.FoolTransfer] = Fool("FoolTransfer", 10);
        games[GlobalData.GAME_TYPE.Thousand] = Thousand();
        games[GlobalData.GAME_TYPE.Deberch] = Deberch();
        games[GlobalData.GAME_TYPE.Belot] = Belot();
        GameSceneParts["CardGames"] = CardPanels;
    }

    /// <summary>A button with its Events handler, as the panels' buttons are wired; a handler that takes a string
    /// gets the button's sprite name (a suit icon, "btnPlay" ...).</summary>
    static GameObject EventButton(Transform parent, string name, string handler)
    {
        UISprite picture = Sprite(parent, name, name);
        GameObject go = picture.gameObject;
        Events events = go.AddComponent<Events>();
        events.trShow = go.transform;
        events.hover = Sprite(go.transform, "hover", "hover").gameObject;
        events.hover.SetActive(false);
        EventDelegate call = new EventDelegate(events, handler);
        if (call.parameters.Length == 1) call.parameters[0] = new EventDelegate.Parameter(picture, "spriteName");
        go.AddComponent<UIButton>().onClick.Add(call);
        return go;
    }

    /// <summary>A hidden menu of buttons (name, Events handler), with a label "txt" when it asks something.</summary>
    static Transform Menu(Transform parent, string name, string question, params string[] buttons)
    {
        Transform menu = Node(parent, name).transform;
        if (question != null) Label(menu, "txt", question);
        for (int i = 0; i < buttons.Length; i += 2) EventButton(menu, buttons[i], buttons[i + 1]);
        menu.gameObject.SetActive(false);
        return menu;
    }

    /// <summary>The card games' parts of the playing scene: the trump icon, the last trick, and each game's
    /// buttons and menus under panelGames, hidden until the game shows them.</summary>
    static void CardPanels(GameScene scene, bool mobile)
    {
        Transform panel = scene.PanelGames.transform;
        string mob = mobile ? "Mob" : "";
        GameObject trumps = Node(panel, "trumps");
        Sprite(trumps.transform, "diamonds", "iconDiamonds");
        Label(trumps.transform, "txt");
        trumps.SetActive(false);
        Node(panel, "lastStake").SetActive(false);

        // Fool: each button hides itself when clicked.
        Transform fools = Node(panel, "Fools").transform;
        foreach (string[] b in new[] { new[] { "btnPass", "onFoolClassicPass" }, new[] { "btnGet", "onFoolClassicGet" },
            new[] { "btnAddCards", "onFoolClassicPass" }, new[] { "btnCardTransfer", "onFoolTranslateCard" },
            new[] { "btnArrowL", "ArrowToLeft" }, new[] { "btnArrowR", "ArrowToRight" } })
            EventButton(fools, b[0], b[1]).SetActive(false);
        fools.gameObject.SetActive(false);

        // Thousand: the bid menu (the bid, +5/-5, bid, pass), the marriage claim and the discard button.
        Transform stakes = Menu(panel, "ThousandStakes" + mob, null, "btnPlus", "ThousandClickPlus", "btnMinus", "ThousandClickMinus",
            "btnStake", "ThousandClickStake", "btnPass", "ThousandClickPass");
        Label(stakes, "txtStake", "100");
        Menu(panel, "ClaimMarjag", null, "btnClaim", "ThousandClaimMarjag");
        EventButton(panel, "btnThousandDropCards", "ThousandDropCards").SetActive(false);

        // Deberch and Belot: pass or play, the suit of the second round, Bella and combinations, the seven
        // exchange, the redeal, and the text of a claim.
        Menu(panel, "PasOrPlay" + mob, null, "btnPass", "PassInDeberch", "btnPlay", "PlayInDeberch");
        Menu(panel, "MenuSelectShuit" + mob, null, "btn_01", "PlayInDeberch", "btn_02", "PlayInDeberch", "btn_03", "PlayInDeberch",
            "btnPass", "PassInDeberch");
        Menu(panel, "ClaimBella", "Объявить Беллу?", "btnYes", "BellaYes", "btnNo", "BellaNo");
        Menu(panel, "PasOrPlayToBelot", null, "btnPass", "PassInBelot", "btnPlay", "PlayInBelot");
        Menu(panel, "ShuitsNoAndAll" + mob, null, "btn_01", "PlayInBelot", "btn_02", "PlayInBelot", "btn_03", "PlayInBelot",
            "btnAll", "PlayInBelot", "btnNo", "PlayInBelot", "btnPass", "PlayInBelot");
        Menu(panel, "ClaimBellaBelot", "Объявить Беллу?", "btnYes", "BellaYesBelot", "btnNo", "BellaNonBelot");
        Menu(panel, "Exchange7", "Поменять семёрку на козырь?", "btnYes", "BelotChange7Yes", "btnNo", "BelotChange7No");
        Menu(panel, "ReSetAgain", "Пересдать карты?", "btnYes", "BelotReSetCards", "btnNo", "BelotCanselReSetCards");
        Menu(panel, "ClaimText", "");

        if (mobile)
        {
            // Fool's discard pile markers, one per discarded card up to eight.
            Transform left = Node(Node(scene.UIRoot.transform, "GameField").transform, "cardsLeft").transform;
            for (int i = 1; i <= 8; i++) Sprite(left, i.ToString(), "cardBack").gameObject.SetActive(false);
            left.gameObject.SetActive(false);
        }
    }

    /// <summary>Fool (36 cards); the transfer variant is the same manager with game id 10.</summary>
    static GameObject Fool(string name, int id)
    {
        FoolClassic fool = Prefab<FoolClassic>(name);
        fool.gameObject.tag = "FoolClassic";
        fool._idGame = id;
        CardTable t = Table("6", 36);
        fool._prefabPos01Player = t.Pl1;
        fool._prefabPos02Player = t.Pl2;
        fool._prefabPos03Player = t.Pl3;
        fool._prefabPos04Player = t.Pl4;
        fool._prefabPosCenter = t.Center;
        fool._prefabPosCenter2 = t.Center2;
        fool._prefabPosKoloda = t.Koloda;
        fool._prefabSortCards = t.Sort;
        fool._prefabDeck = t.Deck;
        fool._prefabPosClearing = Host.NewAsset("posClear");
        fool._prefabPosClearing.transform.position = new Vector3(678.81f, 123f, -891f);
        fool._prefabPosClearing2 = fool._prefabPosClearing;
        fool._prefabCardSel = Host.NewAsset("cardSel");
        fool._prefabCardSel.AddComponent<MeshRenderer>();
        return fool.gameObject;
    }

    /// <summary>Thousand (24 cards, 9 to ace).</summary>
    static GameObject Thousand()
    {
        ThousandManager game = Prefab<ThousandManager>("Thousand");
        game.gameObject.tag = "Thousand";
        CardTable t = Table("9", 24);
        game._prefabPos01Player = t.Pl1;
        game._prefabPos02Player = t.Pl2;
        game._prefabPos03Player = t.Pl3;
        game._prefabPos04Player = t.Pl4;
        game._prefabPosCenter = t.Center;
        game._prefabPosCenter2 = t.Center2;
        game._prefabPosKoloda = t.Koloda;
        game._prefabSortCards = t.Sort;
        game._prefabDeck = t.Deck;
        return game.gameObject;
    }

    /// <summary>Deberch (32 cards, 7 to ace).</summary>
    static GameObject Deberch()
    {
        DeberchManager game = Prefab<DeberchManager>("Deberch");
        game.gameObject.tag = "Deberch";
        CardTable t = Table("7", 32);
        game._prefabPos01Player = t.Pl1;
        game._prefabPos02Player = t.Pl2;
        game._prefabPos03Player = t.Pl3;
        game._prefabPos04Player = t.Pl4;
        game._prefabPosCenter = t.Center;
        game._prefabPosCenter2 = t.Center2;
        game._prefabPosKoloda = t.Koloda;
        game._prefabSortCards = t.Sort;
        game._prefabDeck = t.Deck;
        return game.gameObject;
    }

    /// <summary>Belot (32 cards, 7 to ace).</summary>
    static GameObject Belot()
    {
        BelotManager game = Prefab<BelotManager>("Belot");
        game.gameObject.tag = "Belot";
        CardTable t = Table("7", 32);
        game._prefabPos01Player = t.Pl1;
        game._prefabPos02Player = t.Pl2;
        game._prefabPos03Player = t.Pl3;
        game._prefabPos04Player = t.Pl4;
        game._prefabPosCenter = t.Center;
        game._prefabPosCenter2 = t.Center2;
        game._prefabPosKoloda = t.Koloda;
        game._prefabSortCards = t.Sort;
        game._prefabDeck = t.Deck;
        return game.gameObject;
    }
}
