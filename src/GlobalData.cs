using UnityEngine;

/// <summary>
/// Data shared by the lobby and the games: server addresses, the session state of the current
/// game, settings, and the enums of cards, tiles, pieces and game types.
/// </summary>
public static class GlobalData
{
    /// <summary>
    /// Server API address for every POST. Empty until set at run time (web: set_hash "hash;url").
    /// </summary>
    public static string URL = string.Empty;
    /// <summary>
    /// Site base for avatars, gifts and bundles (URL without "/api.php").
    /// </summary>
    public static string URL2 = string.Empty;
    public static string _version = "1.0";

    public static bool IsMobile = false;
    /// <summary>
    /// Master switch for clicks on the game table.
    /// </summary>
    public static bool game_3d_click = false;
    /// <summary>
    /// Server game type id 1..20 (see GetGameType); 0 means none.
    /// </summary>
    public static int game_ss_type = 0;
    /// <summary>
    /// Current match or table id.
    /// </summary>
    public static int game_ss_idnt = 0;
    public static int game_numPls = 0;
    /// <summary>
    /// Own seat in the current game.
    /// </summary>
    public static int game_u = 0;
    public static bool isOnLine = false;
    /// <summary>
    /// Every setting path forces the 2D boards, so they are on from the start.
    /// </summary>
    public static bool showAs2D = true;
    public static bool stat_sound = true;
    public static bool stat_music = true;
    public static bool fuulscreen = false;

    /// <summary>
    /// Id of the user whose games are looked at (history seat lookup).
    /// </summary>
    public static int playerId = 0;
    /// <summary>
    /// Id of the profile shown; -1 until its info is loaded.
    /// </summary>
    public static int plId = -1;
    public static string plLogin = string.Empty;
    public static string user_login = string.Empty;
    public static string pathAva = string.Empty;

    /// <summary>
    /// Trump icon sprites: [0] spades, [1] clubs, [2] diamonds, [3] hearts.
    /// </summary>
    public static readonly string[] strIconTrumps = new string[] { "iconPeaks", "iconClubs", "iconDiamonds", "iconHearts" };
    /// <summary>
    /// Board column letters; a letter plus the row digit is a cell name, e.g. "d3".
    /// </summary>
    public static readonly string[] strLines = new string[] { "a", "b", "c", "d", "e", "f", "g", "h" };

    // Asset bundle versions for CachingLoad.
    public static readonly int verCards = 1;
    public static readonly int verChessCheckersCorner = 1;
    public static readonly int verDomino = 1;
    public static readonly int verMahjong = 1;
    public static readonly int verNards = 1;
    public static readonly int verReversi = 1;

    /// <summary>
    /// Server card codes. Declared by suit (clubs, diamonds, hearts, spades) and rank ascending:
    /// Deck.SortingCards sorts a hand by this order, and CheckCardsCombo reads rank and suit from it.
    /// </summary>
    public enum CARD
    {
        NoType,
        c_2, c_3, c_4, c_5, c_6, c_7, c_8, c_9, c_10, c_j, c_q, c_k, c_a,
        d_2, d_3, d_4, d_5, d_6, d_7, d_8, d_9, d_10, d_j, d_q, d_k, d_a,
        h_2, h_3, h_4, h_5, h_6, h_7, h_8, h_9, h_10, h_j, h_q, h_k, h_a,
        s_2, s_3, s_4, s_5, s_6, s_7, s_8, s_9, s_10, s_j, s_q, s_k, s_a,
    }

    public enum CARD_SIMPLE
    {
        No, _2, _3, _4, _5, _6, _7, _8, _9, _10, Jack, Queen, King, Ase,
    }

    /// <summary>
    /// The four suits are 1..4 (BelotManager loops over them by number).
    /// </summary>
    public enum CARD_SUIT
    {
        None = 0,
        Clubs = 1,
        Diamonds = 2,
        Hearts = 3,
        Peaks = 4,
        NoTrump,
        AllTrumps,
    }

    /// <summary>
    /// Pineapple row combinations. Pairs and sets are declared by rank ascending, CheckCardsCombo
    /// counts on that.
    /// </summary>
    public enum CardCombo
    {
        NoCombo,
        Pair66, Pair77, Pair88, Pair99, Pair1010, PairJJ, PairQQ, PairKK, PairAA,
        Set222, Set333, Set444, Set555, Set666, Set777, Set888, Set999, Set101010, SetJJJ, SetQQQ, SetKKK, SetAAA,
        Straight, Flush, FullHouse, Four, StraightFlush, RoyalFlush,
    }

    public class ComboResult
    {
        public CardCombo ComboType = CardCombo.NoCombo;
        /// <summary>
        /// The row's cards in the order they are to be seated, slot 1 first.
        /// </summary>
        public Card[] cards;
    }

    /// <summary>
    /// Domino tiles: characters 1 and 2 of the name are the pips.
    /// </summary>
    public enum DOMINO_TYPE
    {
        No, _UNKNOWN,
        _00, _01, _02, _03, _04, _05, _06,
        _11, _12, _13, _14, _15, _16,
        _22, _23, _24, _25, _26,
        _33, _34, _35, _36,
        _44, _45, _46,
        _55, _56,
        _66,
    }

    /// <summary>
    /// Tile half for Shape.DominoTypeToInt.
    /// </summary>
    public static class DOMINO_SIDE
    {
        public const int left = 1;
        public const int right = 2;
    }

    public enum FIGURE
    {
        No, Pawn, King,
    }

    /// <summary>
    /// White is 1 and Black 2, the seat numbers of backgammon.
    /// </summary>
    public enum FIGURE_COLOR
    {
        No = 0,
        White = 1,
        Black = 2,
    }

    /// <summary>
    /// Game type ids whose pieces take backgammon clicks (Shape).
    /// </summary>
    public static class FIGURE_SET_TYPE
    {
        public const int BackgammonPlayer = 8;
        public const int BackgammonAI = 7;
    }

    /// <summary>
    /// Non is the "all games" entry (id 0), None no game.
    /// </summary>
    public enum GAME_TYPE
    {
        Non, None,
        Chess, ChessGiveaway, Checkers, CheckersGiveaway, CheckersTwoSteps, Corners,
        BackgammonShort, Backgammon, FoolClassic, FoolTransfer, Deberch, Belot, Bridge, Thousand,
        King, Mahjong, Reversi, Domino, Preference, Pineapple,
    }

    public enum PAGES
    {
        MainMenu, WebPlaying, PlayingMobile, EmptyScene,
    }

    /// <summary>
    /// Pineapple row of a slot: Senior is row 1, Middle row 2, the top row keeps NONE.
    /// </summary>
    public enum BOX
    {
        NONE, Middle, Senior,
    }

    /// <summary>
    /// Mahjong tile kind, set on the tile prefabs; the scripts only name No.
    /// </summary>
    public enum MAHJONG_TYPE
    {
        No,
    }

    /// <summary>
    /// Championship level (ChampLevel.Level); the scripts name no values.
    /// </summary>
    public enum LEVELS
    {
    }

    /// <summary>
    /// Server game type id; the ids do not follow the enum order. Non and None give 0.
    /// </summary>
    public static int GetGameType(GAME_TYPE type)
    {
        switch (type)
        {
            case GAME_TYPE.Chess: return 1;
            case GAME_TYPE.ChessGiveaway: return 2;
            case GAME_TYPE.Checkers: return 3;
            case GAME_TYPE.CheckersGiveaway: return 4;
            case GAME_TYPE.CheckersTwoSteps: return 5;
            case GAME_TYPE.Corners: return 6;
            case GAME_TYPE.BackgammonShort: return 7;
            case GAME_TYPE.Backgammon: return 8;
            case GAME_TYPE.FoolClassic: return 9;
            case GAME_TYPE.FoolTransfer: return 10;
            case GAME_TYPE.Deberch: return 11;
            case GAME_TYPE.Belot: return 12;
            case GAME_TYPE.Bridge: return 13;
            case GAME_TYPE.Thousand: return 14;
            case GAME_TYPE.King: return 15;
            case GAME_TYPE.Mahjong: return 16;
            case GAME_TYPE.Reversi: return 17;
            case GAME_TYPE.Domino: return 18;
            case GAME_TYPE.Preference: return 19;
            case GAME_TYPE.Pineapple: return 20;
        }
        return 0;
    }

    /// <summary>
    /// Inverse of GetGameType: 0 gives Non, an unknown id None.
    /// </summary>
    public static GAME_TYPE GetGameTypeById(int id)
    {
        switch (id)
        {
            case 0: return GAME_TYPE.Non;
            case 1: return GAME_TYPE.Chess;
            case 2: return GAME_TYPE.ChessGiveaway;
            case 3: return GAME_TYPE.Checkers;
            case 4: return GAME_TYPE.CheckersGiveaway;
            case 5: return GAME_TYPE.CheckersTwoSteps;
            case 6: return GAME_TYPE.Corners;
            case 7: return GAME_TYPE.BackgammonShort;
            case 8: return GAME_TYPE.Backgammon;
            case 9: return GAME_TYPE.FoolClassic;
            case 10: return GAME_TYPE.FoolTransfer;
            case 11: return GAME_TYPE.Deberch;
            case 12: return GAME_TYPE.Belot;
            case 13: return GAME_TYPE.Bridge;
            case 14: return GAME_TYPE.Thousand;
            case 15: return GAME_TYPE.King;
            case 16: return GAME_TYPE.Mahjong;
            case 17: return GAME_TYPE.Reversi;
            case 18: return GAME_TYPE.Domino;
            case 19: return GAME_TYPE.Preference;
            case 20: return GAME_TYPE.Pineapple;
        }
        return GAME_TYPE.None;
    }

    /// <summary>
    /// True for a game still "in working" (not playable in this client): the ids that no game
    /// manager here plays, that is chess, chess giveaway and corners, and unknown ids.
    /// </summary>
    public static bool IsGameInWorking(int gameTypeId)
    {
        switch (GetGameTypeById(gameTypeId))
        {
            case GAME_TYPE.Checkers:
            case GAME_TYPE.CheckersGiveaway:
            case GAME_TYPE.CheckersTwoSteps:
            case GAME_TYPE.BackgammonShort:
            case GAME_TYPE.Backgammon:
            case GAME_TYPE.FoolClassic:
            case GAME_TYPE.FoolTransfer:
            case GAME_TYPE.Deberch:
            case GAME_TYPE.Belot:
            case GAME_TYPE.Bridge:
            case GAME_TYPE.Thousand:
            case GAME_TYPE.King:
            case GAME_TYPE.Mahjong:
            case GAME_TYPE.Reversi:
            case GAME_TYPE.Domino:
            case GAME_TYPE.Preference:
            case GAME_TYPE.Pineapple:
                return false;
        }
        return true;
    }

    /// <summary>
    /// True when the text is a whole number that int.Parse accepts.
    /// </summary>
    public static bool IsNumber(string str)
    {
        int num;
        return int.TryParse(str, out num);
    }

    /// <summary>
    /// Where a 3D point shows on screen, as a world position on the GUI camera's plane (z of the
    /// GUI camera), for placing a GUI label over it.
    /// </summary>
    public static Vector3 Get2dPos(Camera cam3d, Vector3 worldPos, Camera guiCam)
    {
        Vector3 screen = cam3d.WorldToScreenPoint(worldPos);
        Vector3 pos = guiCam.ScreenToWorldPoint(screen);
        pos.z = guiCam.transform.position.z;
        return pos;
    }

    /// <summary>
    /// Best poker combination of one Pineapple row (up to 5 cards, or 3 in the top row).
    /// Straights and flushes need 5 cards. Pairs count from sixes up; two pairs, lower pairs and
    /// high cards are NoCombo. With a combination, cards holds all the row's cards as the hand is
    /// written: the combination first (larger group, then higher rank), then the others by rank
    /// down; a straight from its top card (a wheel ends with the ace). NoCombo leaves the row
    /// as given.
    /// </summary>
    public static ComboResult CheckCardsCombo(Card[] row)
    {
        ComboResult result = new ComboResult();
        result.cards = row != null ? row : new Card[0];
        int n = result.cards.Length;
        if (n < 2)
            return result;

        // Rank 0..12 is 2..ace and suit 0..3, both from the CARD declaration order.
        int[] rank = new int[n];
        int[] suit = new int[n];
        int[] count = new int[13];
        for (int i = 0; i < n; i++)
        {
            Card card = result.cards[i];
            if (card == null || card._type == CARD.NoType)
                return result;
            int index = (int)card._type - 1;
            rank[i] = index % 13;
            suit[i] = index / 13;
            count[rank[i]]++;
        }

        // Seat order: larger group first, then higher rank; insertion sort keeps equal cards as given.
        int[] order = new int[n];
        for (int i = 0; i < n; i++)
        {
            int j = i;
            while (j > 0 && SeatsBefore(i, order[j - 1], rank, count))
            {
                order[j] = order[j - 1];
                j--;
            }
            order[j] = i;
        }

        int topRank = rank[order[0]];
        int top = count[topRank];
        int second = top < n ? count[rank[order[top]]] : 0;

        bool flush = n == 5;
        for (int i = 1; i < n && flush; i++)
            flush = suit[i] == suit[0];

        bool straight = n == 5 && top == 1 && rank[order[0]] - rank[order[4]] == 4;
        bool wheel = n == 5 && top == 1 && topRank == 12 && rank[order[1]] == 3;
        if (wheel)
        {
            // A-2-3-4-5: the ace is the low card, so it goes last.
            int ace = order[0];
            for (int i = 0; i < 4; i++)
                order[i] = order[i + 1];
            order[4] = ace;
            straight = true;
        }

        CardCombo combo = CardCombo.NoCombo;
        if (straight && flush)
            combo = (topRank == 12 && !wheel) ? CardCombo.RoyalFlush : CardCombo.StraightFlush;
        else if (top == 4)
            combo = CardCombo.Four;
        else if (top == 3 && second == 2)
            combo = CardCombo.FullHouse;
        else if (flush)
            combo = CardCombo.Flush;
        else if (straight)
            combo = CardCombo.Straight;
        else if (top == 3)
            combo = CardCombo.Set222 + topRank;
        else if (top == 2 && second < 2 && topRank >= 4)
            combo = CardCombo.Pair66 + (topRank - 4);

        if (combo != CardCombo.NoCombo)
        {
            Card[] seated = new Card[n];
            for (int i = 0; i < n; i++)
                seated[i] = result.cards[order[i]];
            result.cards = seated;
        }
        result.ComboType = combo;
        return result;
    }

    static bool SeatsBefore(int a, int b, int[] rank, int[] count)
    {
        if (count[rank[a]] != count[rank[b]])
            return count[rank[a]] > count[rank[b]];
        return rank[a] > rank[b];
    }
}
