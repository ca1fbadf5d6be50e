/*
 * Runs the client side of a multi-seat card game in Unity. Form posts to GlobalData.URL (init,
 * do_wait polling and do_hod moves) return step lines, which become DOTween card animations and UI
 * updates. Start picks a path by enterStatus: Player posts init and then polls in WaitAnswer,
 * Guest and Restore rebuild the table through LoadState, and History replays every step through
 * ReadAllSteps. Every step line goes through ReadHod, which drops ids not above _lid and then
 * dispatches on the payload. Hands hold placeholder cards, and SwappingCards moves a named card's
 * face onto one of them; EndChain, fired from tween callbacks, sets _bEndChain and waitingStep so
 * that handlers and polling wait for animations to finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Seats are numbered from 1 to numPlayers, and currPlayer is the local seat, or -1 for a guest.
/// Most per-seat lookups (GetTr, SetMyTransform, GetStake, LayOutCards) map seat 1 to the first
/// frame and seats 3 and 4 to their own frames. Every other value, including -1, maps to the second
/// frame.
/// </summary>
public class ThousandManager : BaseGame
{
    #region const

    /// <summary>
    /// Sent as the api_2 field of every init, do_wait and do_hod request.
    /// </summary>
    private const int _idGame = 14;

    #endregion

    #region переменные

    /// <summary>
    /// Prefabs for the four seat frames. StartGame instantiates each one once, names it pl01 to
    /// pl04 and gives it a "sort" child from _prefabSortCards.
    /// </summary>
    public GameObject _prefabPos01Player;

    public GameObject _prefabPos02Player;

    public GameObject _prefabPos03Player;

    public GameObject _prefabPos04Player;

    /// <summary>
    /// This centre prefab is used for two seats and _prefabPosCenter2 for three or four. The choice
    /// is made only when the centre is first created, so a later change of seat count keeps the old
    /// centre.
    /// </summary>
    public GameObject _prefabPosCenter;

    public GameObject _prefabPosCenter2;

    public GameObject _prefabPosKoloda;

    public GameObject _prefabDeck;

    /// <summary>
    /// Template whose children, named first by card count and then by slot number, give LayOutCards
    /// the target position and angle of each card.
    /// </summary>
    public GameObject _prefabSortCards;

    /// <summary>
    /// Seat frames. Each frame holds its hand under an "all" child and its captured cards under a
    /// "stake" child.
    /// </summary>
    private Transform _pos01Pl;

    private Transform _pos02Pl;

    private Transform _pos03Pl;

    private Transform _pos04Pl;

    /// <summary>
    /// Table area where the deck is created and where played cards land. Whatever is left here
    /// after dealing is moved to _posKoloda.
    /// </summary>
    private Transform _posCenter;

    /// <summary>
    /// Pile of undealt cards under its "all" child. AddCards draws from its last children, and
    /// ShowTrump uses its "trump" child.
    /// </summary>
    private Transform _posKoloda;

    /// <summary>
    /// Created once. Its CreateCards rebuilds the card objects each time StartGame runs, and its
    /// SortingCards orders the local hand.
    /// </summary>
    private Deck _deck;

    /// <summary>
    /// Bubble for the local seat's messages. trThink2 is moved next to whichever opponent is
    /// speaking.
    /// </summary>
    private Transform trThink1;

    private Transform trThink2;

    /// <summary>
    /// Trump suit icon, shown by ShowTrumpGUI and hidden on every restart.
    /// </summary>
    private Transform trIconTrump;

    //игра по ставкам
    public Transform trThousandStakes;

    //предмет ставок
    public GameObject _itemStakePrefab;

    //объявить марьяж
    private Transform trClaimMarjag;

    //скинуть карты
    private Transform trDropCards;

    //карты закончившей взятки
    private Transform trLastStake;

    //счетчики игроков
    private UILabel[] txtCount;

    /// <summary>
    /// Null when the scene runs on its own. Start then takes the debug path, and SendDoHod exits at
    /// once.
    /// </summary>
    private MainManager _mManager;

    /// <summary>
    /// Match id sent as gid by WaitAnswer and SendDoHod.
    /// </summary>
    private int idMatch = 0;

    /// <summary>
    /// Counts the deals started by start_game steps. While it is zero, a restart happens after 0.1
    /// s instead of 3 s.
    /// </summary>
    private int numGames = 0;

    //последний шаг в игре
    private string _lastStep;
    
    #endregion

    #region my vars

    //общее количество игроков за столом
    public int numPlayers = 2;

    //текущий игрок
    public int currPlayer = 1;

    //карты юзера
    private Transform _trMyPl = null;

    //текущий шаг игрока true - мой шаг, иначе у соперника
    public bool myGoing = false;
    
    //текущий статус игры true - идет игра
    public bool _playing = false;

    /// <summary>
    /// Card currently raised in the local hand. A second left click on a card of the same type
    /// plays it, and a right click lowers it.
    /// </summary>
    private Card _selMyCard = null;

    /// <summary>
    /// Card last moved to the table by DoStep or DoStepShot. It is set for every seat's card, and
    /// SendDoHod either re-lays the hand or takes this card back, depending on the reply.
    /// </summary>
    private Card _throwCard = null;

    //запрос листа из Do_wait
    private int _lid = -1;

    //козырная масть стола
    private string strTrump = string.Empty;

    //начальная ставка игрока на старте игры 100 ..
    public int _startStake = 100;

    //самое последней ставка игрока
    private int _newStake = 100;

    //время начала ожидания ответа от пользователя по его ставке (я продал ему десятку)
    private float _delayStake = 5f;

    //проверка запроса-ответа
    private bool _bCheckStake = false;

    //был ли сделан попыт начать игру Пас?
    private bool _bCheckPass = false;

    //завершение раздачи карт по столу
    private bool _bEndChain = true;

    //закончены ли торги при 3-х и 4-х пользователяз
    private bool bFinishTables;

    //индикатор для того чтобы после первой ставки еще раз можно было сделать ставку, но следующему игроку
    private bool bNextMeAgain;

    //обозначает процесс сброса карт
    private bool _bDroppingCard = false;

    //индикатор положения(куча 1 либо 2) в карте при сбросе
    private uint _dropRound = 0;

    //карты для сброса по 3-м и 4-м игрокам
    private Card _dropCard01 = null;

    /// <summary>
    /// Second and third discard slots: the second is used at three and four seats, the third only
    /// at four. The step "3" handler in ReadHod consumes filled slots in the order 01, 02, 03.
    /// </summary>
    private Card _dropCard02 = null;

    private Card _dropCard03 = null;

    //количество карт на столе во время сбора взятки
    private int _numCardsCenter = 0;

    //позиция can_1
    private Vector3 v06 = new Vector3(0, 0, 0.6f);

    //позиция can_2
    private Vector3 v9 = new Vector3(0, 0, 8f);

    //позиция can_3 3 игрока
    private Vector3 v_47 = new Vector3(0, 0, -4.7f);

    //позиция can_3 4 игрока
    private Vector3 v_68 = new Vector3(0, 0, -6.8f);

    //позиция can_2 3 игрока
    private Vector3 v_496 = new Vector3(-6.4f, 0, 1.03f);

    //позиция can_2 4 игрока
    private Vector3 v496 = new Vector3(6.4f, 0, 1.03f);

    //позиция can_2 2 игрока
    private Vector3 v_751 = new Vector3(-7.51f, 0, -0.91f);

    /// <summary>
    /// Table target for a card from relative position 3 at four seats.
    /// </summary>
    private Vector3 vZ1 = new Vector3(0, 0, 1f);

    /// <summary>
    /// Allows the claim button to appear. It is set 2.5 s after a trick is collected and cleared on
    /// every restart.
    /// </summary>
    private bool _bCanCheckTrump = false;

    /// <summary>
    /// True while ChainHandingOut runs, so EndChain leaves waitingStep set until the deal is over.
    /// </summary>
    private bool _bRestarting = false;

    //if true that other cards player not can use, need made a chain
    private bool waitingStep = false;

    #endregion

    #region селект и скейл карт

    //шаг должен сделать мой юзер
    private float nextTimerHit = 0;

    //информация о параметрах нажатия на карту
    private RaycastHit hInfo;

    //камера 2D
    private Camera cameraGUI2d;
    
    #endregion

    #region обявления

    //все объекты карточных столов
    public List<GameObject> _allObjects;

    //режим игры как игрок
    private void InitAsPlayer()
    {
        // The start state is '|'-separated, and its first field is comma-separated: the seat count
        // first, then one player id per seat. The loop stops at the first id equal to
        // GlobalData.playerId, so with "3,17,42,9" and playerId 42 the local seat becomes 2. If no
        // id matches, currPlayer stays 1.
        string[] strs = _strStartState.Split('|');
        string[] start = strs[0].Split(',');
        numPlayers = int.Parse(start[0]);
        currPlayer = 1;
        //определяем позицию игрока
        for (int i = 1; i < start.Length; i++)
        {
            int id = int.Parse(start[i]);
            if (id == GlobalData.playerId)
            {
                currPlayer = i;
                break;
            }
        }
        //првое заполнение ава игроков
        _gGUI.SetMySelf(1, numPlayers);
        // SetMySelf has just been given seat 1 and SetAvasPos below also uses seat 1, whatever
        // seat the loop found.
        for (int i = 1; i < numPlayers + 1; i++)
        {
            _gGUI.GetUserInfo(i);
        }
        _gGUI.HideLeftAvas(numPlayers);
        //отрисовка пользователей
        SetAvasPos(1, numPlayers);
        _gGUI.InitCounts(numPlayers);
        _gGUI.ChangeTipOnExit();
        // With _lid at 0, ReadHod accepts every step id above 0, so the replay can apply the match
        // from its first step. Clicks stay off on this path.
        _lid = 0;
        GlobalData.game_3d_click = false;
        StartCoroutine(ReadAllSteps());
    }

    private IEnumerator ReadAllSteps()
    {
        // Makes a single do_wait request for the whole step list, using the match id stored in
        // GlobalData rather than idMatch. The reply replaces _strStartState and StepByStep then
        // splits it into lines. A network error is only logged; nothing is replayed and no retry
        // follows.
        WWWForm form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", _idGame);
        form.AddField("func", "do_wait");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("gid", GlobalData.game_ss_idnt);
        form.AddField("lid", _lid);
        WWW wwwData = new WWW(GlobalData.URL, form);
        yield return wwwData;
        if (!string.IsNullOrEmpty(wwwData.error))
        {
            Debug.Log("do_wait: " + wwwData.error);
        }
        else
        {
            _mManager.AddLogs("do_wait(0)=" + wwwData.text);
            _strStartState = wwwData.text;
            StartCoroutine(StepByStep());
        }
        wwwData.Dispose();
    }

    private IEnumerator StepByStep()
    {
        // Replays the stored lines one ReadHod coroutine at a time, 1.5 s apart, without the
        // waitingStep wait that WaitAnswer uses. After a start_game line it waits 3 s more, and
        // after dop_cards 2 s more. It then forces _bEndChain true so that the next card play,
        // which waits on it, can go ahead even if the deal's tweens left it false. Lines whose id
        // is not above _lid are still skipped by ReadHod.
        yield return new WaitForSeconds(1f);
        string[] strList = _strStartState.Split('\n');
        for (int i = 0; i < strList.Length; i++)
        {
            StartCoroutine(ReadHod(strList[i]));
            yield return new WaitForSeconds(1.5f);
            //end game chain
            if (strList[i].Contains("start_game"))
            {
                yield return new WaitForSeconds(3f);
                _bEndChain = true;
            }
            else
            if (strList[i].Contains("dop_cards"))
            {
                yield return new WaitForSeconds(2f);
                _bEndChain = true;
            }
        }
    }

    //режим игры как гость
    private void RunGuest()
    {
        // Spectator mode. With currPlayer at -1 no seat counts as local, CheckMariag returns
        // false, and the seat mapping helpers treat -1 like seat 2.
        GlobalData.game_3d_click = false;
        idMatch = GlobalData.game_ss_idnt;
        currPlayer = -1;
        _gGUI.ChangeTipOnExit();
        string[] strs = _strStartState.Split('|');
        string[] start = strs[0].Split(',');
        numPlayers = int.Parse(start[0]);
        _gGUI.SetNumPlayers(numPlayers);

        //последний юзер за столом который и ходит первым
        int nextPl = int.Parse(start[start.Length - 1]);
        // The last entry of the first field is the seat that moves next. LoadState also receives
        // it to decide whether to show bid or discard controls, which for a guest never matches.
        SendNextPlToGUI(nextPl);

        //первое заполнение ава игроков
        for (int i = 1; i < numPlayers + 1; i++)
        {
            _gGUI.GetUserInfo(i);
        }
        _gGUI.HideLeftAvas(numPlayers);
        //отрисовка пользователей
        SetAvasPos(1, numPlayers);
        StartGame();
        SetViewCamera();

        // The fourth '|' field holds per-seat counters separated by ';', rejoined with commas for
        // InitCounts; for example "120;80;0" becomes "120,80,0".
        string[] strCounts = strs[3].Split(';');
        string counts = string.Empty;
        for (int i = 0; i < strCounts.Length; i++)
        {
            counts += strCounts[i];
            counts += i < strCounts.Length - 1 ? "," : string.Empty;
        }
        _gGUI.InitCounts(numPlayers, counts);
        // LoadState runs as a coroutine, so _playing, _bEndChain and polling start at once, before
        // the rebuilt cards have settled.
        StartCoroutine(LoadState(_strStartState, nextPl));
        _playing = true;
        _bEndChain = true;
        StartCoroutine(WaitAnswer(1f));
    }

    /// <summary>
    /// Rebuilds a table in the middle of a game from a full state string. Field 2 (zero-based) of
    /// the '|' split becomes _lid, so ReadHod ignores steps up to it. Field 4 is split on ';' into
    /// groups: group 0 holds phase, seat, bid text and, in phase 3, trump; the later groups list
    /// cards. The cards are taken from the fresh deck under _posCenter, so StartGame must have
    /// built it first.
    /// </summary>
    private IEnumerator LoadState(string strState, int nextPl)
    {
        string[] arraySt = strState.Split('|');
        _lid = int.Parse(arraySt[2]);
        string[] strCards = arraySt[4].Split(';');
        //распознавание стола
        string[] strInfo = strCards[0].Split(',');
        // Phase "1" deals the hands and reopens the bid panel when the next seat is local. Phase
        // "2" also shows the discard button and the last-trick panel. Phase "3" also restores
        // trump, the cards on the table and the captured piles.
        if (strInfo[0] == "1")
        {
            //проставляем стоимость заказа, если есть
            if (strInfo[2].Length > 0)
            {
                // An empty bid text leaves both the avatar bubble and _startStake alone. "n_a" is
                // shown on the bubble, which ShowStakePl hides later, but it is not parsed into
                // _startStake.
                int pl = int.Parse(strInfo[1]);
                ShowStakePl(pl, strInfo[2]);
                if (strInfo[2] != "n_a")
                {
                    _startStake = int.Parse(strInfo[2]);
                }
            }
            //раскладываем карты по столу
            for (int i = 1; i < numPlayers + 1; i++)
            {
                // GetComponentsInChildren is read again for each seat, so cards already moved to
                // earlier seats are gone from _posCenter and each seat takes the next unused ones.
                // Only the count of a seat's list matters here; the names are used for the local
                // seat alone. At three or four seats, opponent cards are scaled to 0.7.
                Transform trPl = GetTr(i);
                Card[] cards = _posCenter.GetComponentsInChildren<Card>();
                string[] cardsPl = strCards[i].Split(',');
                for (int j = 0; j < cardsPl.Length; j++)
                {
                    cards[j].tr.parent = trPl;
                    cards[j].tr.localPosition = new Vector3(0, 1, 0);
                    if (numPlayers > 2 && i != currPlayer)
                    {
                        cards[j].tr.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                    }
                }
                cards = null;
                // Each hand is laid out 0.5 s later. The local hand also receives its named faces
                // through SetMyCards and is flipped 1.2 s later by ShowMyCards.
                StartCoroutine(LayOutCardsDelay(0.5f, i, false));
                if (i == currPlayer)
                {
                    //определяем мои карты и переносим их на мой игровой стол
                    SetMyCards(cardsPl);
                    StartCoroutine(ShowMyCards(1.2f, currPlayer));
                }
            }
            yield return new WaitForSeconds(1f);
            //отдаем остатки в колоду
            StartCoroutine(MoveLeftToColoda(0f));
            if (nextPl == currPlayer)
            {
                trThousandStakes.gameObject.SetActive(true);
            }
        }
        else if (strInfo[0] == "2")
        {
            //проставляем стоимость заказа, если есть
            if (strInfo[2].Length > 0)
            {
                int pl = int.Parse(strInfo[1]);
                ShowStakePl(pl, strInfo[2]);
                if (strInfo[2] != "n_a")
                {
                    _startStake = int.Parse(strInfo[2]);
                }
                // When the recorded bidder is the local seat, _newStake is set to the stored bid,
                // matching what SendDoHod would have committed after an "ok".
                if (pl == currPlayer)
                {
                    _newStake = _startStake;
                }
            }
            //раскладываем карты по столу
            for (int i = 1; i < numPlayers + 1; i++)
            {
                Transform trPl = GetTr(i);
                Card[] cards = _posCenter.GetComponentsInChildren<Card>();
                string[] cardsPl = strCards[i].Split(',');
                for (int j = 0; j < cardsPl.Length; j++)
                {
                    cards[j].tr.parent = trPl;
                    cards[j].tr.localPosition = new Vector3(0, 1, 0);
                    if (numPlayers > 2 && i != currPlayer)
                    {
                        cards[j].tr.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                    }
                }
                cards = null;
                StartCoroutine(LayOutCardsDelay(0.5f, i, false));
                if (i == currPlayer)
                {
                    //определяем мои карты и переносим их на мой игровой стол
                    SetMyCards(cardsPl);
                    StartCoroutine(ShowMyCards(1.2f, currPlayer));
                }
            }
            yield return new WaitForSeconds(1f);
            //отдаем остатки в колоду
            StartCoroutine(MoveLeftToColoda(0f));

            // Only the seat due to move sees the discard button. bFinishTables is set here, so the
            // final check in ReadHod can give the local seat its turn.
            if (nextPl == currPlayer)
            {
                StartCoroutine(ShowDropButton(0f));
            }
            
            bFinishTables = true;
            StartCoroutine(ShowLastStake(3f));
        }
        else if (strInfo[0] == "3")
        {
            // In phase 3 the bid and seat are always parsed. A non-empty fourth entry is the trump
            // suit letter passed to ShowTrumpGUI.
            _startStake = int.Parse(strInfo[2]);
            int pl = int.Parse(strInfo[1]);
            if (pl == currPlayer)
            {
                _newStake = _startStake;
            }
            ShowStakePl(pl, strInfo[2]);
            if (strInfo[3].Length > 0)
            {
                ShowTrumpGUI(strInfo[3]);
            }

            //перебираем их
            GameObject goLeft = new GameObject("left");
            // Cards already on the table are parked under a temporary object so the per-seat loop
            // below cannot take them from _posCenter. FindCard locates each one by name wherever
            // it lies, and its placeholder flag is cleared.
            if (strCards[1].Length > 0)
            {
                string[] strCardsOnTable = strCards[1].Split(',');
                foreach (string strCard in strCardsOnTable)
                {
                    BaseGame.FindFrom from = BaseGame.FindFrom.No;
                    Card needCard = FindCard(strCard, ref from);
                    needCard.tr.parent = goLeft.transform;
                    needCard.bBolvanka = false;
                }
            }
            //раскладываем карты по столу
            for (int i = 1; i < numPlayers + 1; i++)
            {
                Transform trPl = GetTr(i);
                Card[] cards = _posCenter.GetComponentsInChildren<Card>();
                // In phase 3 the hand groups start one position later, at group i+1, because group
                // 1 holds the table cards.
                string[] cardsPl = strCards[i + 1].Split(',');
                for (int j = 0; j < cardsPl.Length; j++)
                {
                    cards[j].tr.parent = trPl;
                    cards[j].transform.localPosition = new Vector3(0, 1, 0);
                    if (numPlayers > 2 && i != currPlayer)
                    {
                        cards[j].tr.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                    }
                }
                StartCoroutine(LayOutCardsDelay(0.5f, i, false));
                if (i == currPlayer)
                {
                    //определяем мои карты и переносим их на мой игровой стол
                    SetMyCards(cardsPl);
                    StartCoroutine(ShowMyCards(1.2f, currPlayer));
                }
            }

            yield return new WaitForSeconds(1f);
            //загоняем их в соседние стопки каждого игрока по очереди
            for (int i = 1; i < numPlayers + 1; i++)
            {
                // The seat frame is chosen the same way as in GetTr: seat 1 gives the first frame,
                // 3 and 4 their own frames, and anything else the second.
                Transform trPos = i == 1 ? _pos01Pl : _pos02Pl;
                if (i == 3)
                {
                    trPos = _pos03Pl;
                }
                else
                if (i == 4)
                {
                    trPos = _pos04Pl;
                }
                Transform trStake = trPos.FindChild("stake");
                // Captured cards for seat i are read from group i+5, so seat 1 uses group 6 and
                // seat 4 uses group 9. Only their count is used: that many cards from _posCenter
                // are animated into the seat's stake child, stopping early if _posCenter runs out.
                int index = ((i + 5));
                if (strCards[index].Length > 0)
                {
                    string[] cardsPl = strCards[index].Split(',');
                    Card[] cards = _posCenter.GetComponentsInChildren<Card>();
                    for (int j = 0; j < cardsPl.Length; j++)
                    {
                        if (j < cards.Length)
                        {
                            cards[j].tr.parent = trStake;
                            trStake.gameObject.SetActive(true);
                            Sequence seq = DOTween.Sequence();
                            seq.Append(cards[j].tr.DOLocalRotate(vRotZ360, 0.2f))
                               .Append(cards[j].tr.DOLocalMove(vZero, 0.3f))
                               .Append(cards[j].tr.DOScale(vOne, 0.3f));
                        }
                    }
                    cards = null;
                }
            }

            //перебираем ходы в левой колоде и переносим их по очереди в стопки игроков
            Card[] cardsPls = goLeft.transform.GetComponentsInChildren<Card>();
            // The parked table cards are replayed into the centre in order, one per seat starting
            // from seat 1 and skipping the local seat; with currPlayer 2 and three parked cards
            // they go to seats 1, 3 and 4. DoStep reparents each card to _posCenter, which leaves
            // the temporary object empty before it is destroyed.
            int fromPl = 0;
            for (int i = 0; i < cardsPls.Length; i++)
            {
                fromPl++;
                if (fromPl == currPlayer)
                {
                    fromPl++;
                }
                DoStep(cardsPls[i], fromPl);
            }
            Object.DestroyObject(goLeft);
            // The last-trick panel appears 3 s later, as it does after a live trick.
            bFinishTables = true;
            StartCoroutine(ShowLastStake(3f));
        }
        yield return new WaitForSeconds(1f);
    }

    //перезагрузка игры по F5 на клиенте
    private void ReloadGame()
    {
        // Restore mode after a page reload. The local seat is found by comparing _mManager._myId
        // with the seat ids. The loop stops one entry short because the final entry is the next
        // seat, not a player id.
        string[] strs = _strStartState.Split('|');
        string[] start = strs[0].Split(',');
        numPlayers = int.Parse(start[0]);
        _gGUI.SetNumPlayers(numPlayers);
        //определяем позицию игрока
        for (int i = 1; i < start.Length - 1; i++)
        {
            if (_mManager._myId == int.Parse(start[i]))
            {
                currPlayer = i;
                break;
            }
        }

        idMatch = GlobalData.game_ss_idnt;
        // Seat, seat count and match id are written back to GlobalData in the same way
        // InitGameData stores them for a fresh game.
        GlobalData.game_u = currPlayer;
        GlobalData.game_numPls = numPlayers;
        _gGUI.SetNumPlayers(numPlayers);
        _gGUI.SetMySelf(currPlayer, numPlayers);
        for (int i = 1; i < start.Length - 1; i++)
        {
            _gGUI.GetUserInfo(i);
        }
        _gGUI.HideLeftAvas(numPlayers);

        string[] strCounts = strs[3].Split(';');
        string counts = string.Empty;
        for (int i = 0; i < strCounts.Length; i++)
        {
            counts += strCounts[i];
            counts += i < strCounts.Length - 1 ? "," : string.Empty;
        }
        _gGUI.InitCounts(numPlayers, counts);
        StartGame();
        SetViewCamera();
        //смотрим чей ход
        Transform trPl = GetTr(currPlayer);
        // _trMyPl must be the seat frame, the parent of its "all" child, because IsMyCard compares
        // a clicked card's grandparent name with it.
        _trMyPl = trPl.parent.transform;
        int nextPl = int.Parse(start[start.Length - 1]);
        StartCoroutine(LoadState(_strStartState, nextPl));
        SendNextPlToGUI(nextPl);

        // This is only a starting value. ReadHod still sets myGoing when a later step names the
        // local seat and bidding is finished.
        if (currPlayer == nextPl)
        {
            myGoing = true;
        }
        _playing = true;
        _bEndChain = true;
        GlobalData.game_3d_click = true;
        // From here on the restored session carries the Player status and polls through WaitAnswer
        // like a live game.
        enterStatus = ENTER_STATUS.Player;
        StartCoroutine(WaitAnswer(1f));
    }

    #endregion

    #region MY SERVER

    //инициализация на сервере
    private IEnumerator InitGameData(float waitTime)
    {
        // Posts an init request after waitTime. A reply longer than three characters is read as
        // "seat;matchId;seatCount" split on ';'. A shorter reply or a network error is only
        // logged, and no polling starts. On success the GUI avatars and counters are set up for
        // the assigned seat, but the table itself is built only when a start_game step reaches
        // ReadHod.
        yield return new WaitForSeconds(waitTime);
        WWWForm form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", _idGame);
        form.AddField("func", "init");
        form.AddField("hash", _mManager.GetHash());
        WWW wwwData = new WWW(GlobalData.URL, form);
        yield return wwwData;
        if (!string.IsNullOrEmpty(wwwData.error))
        {
            _mManager.AddLogs("init: " + wwwData.error);
        }
        else
        {
            if (wwwData.text.Length > 3)
            {
                _mManager.AddLogs("init: " + wwwData.text);
                string[] answer = wwwData.text.Split(';');
                currPlayer = int.Parse(answer[0]);
                numPlayers = int.Parse(answer[2]);
                myGoing = false;
                idMatch = int.Parse(answer[1]);
                GlobalData.game_ss_type = _idGame;
                GlobalData.game_ss_idnt = idMatch;
                GlobalData.game_u = currPlayer;
                GlobalData.game_numPls = numPlayers;
                GlobalData.game_3d_click = true;
                _playing = true;
                StartCoroutine(WaitAnswer(1f));
                GameObject goGUI = GameObject.FindGameObjectWithTag("GUI");
                if (goGUI != null)
                {
                    GameGuiBase gameGUI = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
                    gameGUI.SetMySelf(currPlayer, numPlayers);
                    for (int i = 1; i < numPlayers + 1; i++)
                    {
                        gameGUI.GetUserInfo(i);
                    }
                    gameGUI.InitCounts(numPlayers);
                    gameGUI.HideLeftAvas(numPlayers);
                }
            }
        }
        wwwData.Dispose();
    }

    private IEnumerator WaitAnswer(float waitTime)
    {
        // Polling loop that runs while _playing is true. Every waitTime seconds it posts do_wait
        // with the match id and _lid. A reply is processed only if it is longer than three
        // characters and differs from the previous reply, so an unchanged answer is not replayed.
        // Lines go to ReadHod one second apart, and after each line the loop waits while
        // waitingStep is set, which holds later steps back until a start_game deal is over.
        while (_playing)
        {
            yield return new WaitForSeconds(waitTime);
            WWWForm form = new WWWForm();
            form.AddField("api", "games");
            form.AddField("api_2", _idGame);
            form.AddField("func", "do_wait");
            form.AddField("hash", _mManager.GetHash());
            form.AddField("gid", idMatch);
            form.AddField("lid", _lid);
            WWW wwwData = new WWW(GlobalData.URL, form);
            yield return wwwData;
            if (!string.IsNullOrEmpty(wwwData.error))
            {
                _mManager.AddLogs("do_wait: " + wwwData.error);
            }
            else
            {
                if (wwwData.text.Length > 3 && wwwData.text != _lastStep)
                {
                    _lastStep = wwwData.text;
                    _mManager.AddLogs("do_wait:" + wwwData.text);
                    string[] strList = _lastStep.Split('\n');
                    foreach (string str in strList)
                    {
                        StartCoroutine(ReadHod(str));
                        yield return new WaitForSeconds(1f);
                        // waitingStep is cleared by EndChain outside a deal, by RestartGame for
                        // guests, and at the end of ChainHandingOut.
                        while (waitingStep)
                        {
                            yield return new WaitForSeconds(0.25f);
                        }
                    }
                }
            }
            wwwData.Dispose();
        }
    }

    /// <summary>
    /// Sends one local action (a bid, a pass, a card type, a discard list or a claim) as the hod
    /// field. It retries every second while the reply is empty or a network error occurs, as long
    /// as _playing stays true. Clicks are blocked for the whole exchange and enabled again at the
    /// end, including when the loop stops because _playing became false.
    /// </summary>
    private IEnumerator SendDoHod(string strHod)
    {
        if (_mManager == null)
        {
            yield break;
        }
        GlobalData.game_3d_click = false;
        while (_playing)
        {
            WWWForm form = new WWWForm();
            form.AddField("api", "games");
            form.AddField("api_2", _idGame);
            form.AddField("func", "do_hod");
            form.AddField("hash", _mManager.GetHash());
            form.AddField("gid", idMatch);
            form.AddField("hod", strHod);
            WWW wwwData = new WWW(GlobalData.URL, form);
            yield return wwwData;
            if (!string.IsNullOrEmpty(wwwData.error))
            {
                _mManager.AddLogs("do_hod: " + wwwData.error);
                wwwData.Dispose();
            }
            else
            {
                if (wwwData.text.Length > 0)
                {
                    // An "ok" reply commits the pending action: a bid becomes _startStake, the
                    // pass flag clears, the hand of a played card is re-laid and myGoing turns
                    // off, and the claim button is hidden.
                    if (wwwData.text == "ok")
                    {
                        if (_bCheckStake)
                        {
                            _bCheckStake = false;
                            _startStake = _newStake;
                        }
                        if (_bCheckPass)
                        {
                            _bCheckPass = false;
                        }
                        if (_throwCard != null)
                        {
                            StartCoroutine(LayOutCardsDelay(0.2f, currPlayer, true));
                            _throwCard = null;
                            myGoing = false;
                        }
                        trClaimMarjag.gameObject.SetActive(false);
                    }
                    else
                    {
                        // Any other non-empty reply rolls the action back. A rejected bid or pass
                        // reopens the bid panel at the current _startStake; otherwise TakeCardBack
                        // returns the thrown card to the hand. Either way myGoing is set again so
                        // the player can act once more.
                        if (_bCheckStake || _bCheckPass)
                        {
                            _bCheckStake = false;
                            _bCheckPass = false;
                            StartCoroutine(MenuStakes(0f, _startStake));
                        }
                        else
                        {
                            StartCoroutine(TakeCardBack(_throwCard, currPlayer));
                            _throwCard = null;
                        }
                        myGoing = true;
                    }
                    _mManager.AddLogs("do_hod: " + wwwData.text + " send:" + strHod);
                    wwwData.Dispose();
                    break;
                }
            }
            yield return new WaitForSeconds(1f);
        }
        GlobalData.game_3d_click = true;
    }

    private IEnumerator ReadHod(string strData)
    {
        // Parses one step line "lid;seat;payload;nextSeat", where the payload is comma-separated
        // and seat 0 marks table events. A step whose id is not above _lid is logged and ignored,
        // so overlapping replays from StepByStep, WaitAnswer and LoadState do not apply a step
        // already seen. For example, with _lid at 12, id 12 is skipped, while id 13 is applied and
        // becomes the new _lid.
        string[] answer = strData.Split(';');
        //считываем лид и сравниваем с конем
        int getLid = int.Parse(answer[0]);
        if (getLid <= _lid)
        {
            _mManager.AddLogs("!lids!: getLid=" + getLid + " _lid=" + _lid);
            yield break;
        }
        else
        {
            _lid = getLid;
        }

        int numPlayer = int.Parse(answer[1]);
        int nextPl = int.Parse(answer[3]);
        // The GUI is told the next seat for every accepted step, before the payload is handled.
        SendNextPlToGUI(nextPl);
        if (numPlayer == 0)
        {
            //не производим никаких действий
            string[] strHod = answer[2].Split(',');
            if (strHod[0] == "start_game")
            {
                // A new deal. waitingStep pauses WaitAnswer until ChainHandingOut ends, and
                // _delayStake returns to 5 s, so the first bid panel of the deal opens late. For
                // the first game or in the isPlayer case the table is rebuilt after 0.1 s; later
                // games wait 3 s.
                waitingStep = true;
                _delayStake = 5f;
                yield return new WaitForSeconds(numGames == 0 || isPlayer ? 0.1f : 3f);
                RestartGame(nextPl, answer[2]);
                yield break;
            }
            else
            if (strHod[0] == "chet" || strHod[0] == "chet_end")
            {
                // Counter lists use '|' inside the comma payload and are rejoined with commas; for
                // example "150|90" becomes "150,90". "chet" goes to SendToGuiChet and "chet_end"
                // goes to GameStatusCounts.
                string[] counts = strHod[1].Split('|');
                string strCount = string.Empty;
                for (int i = 0; i < counts.Length; i++)
                {
                    strCount += counts[i];
                    strCount += i < counts.Length - 1 ? "," : string.Empty;
                }
                if (strHod[0] == "chet")
                {
                    SendToGuiChet(strCount, true);
                }
                else
                {
                    _gGUI.GameStatusCounts(strCount);
                }
            }
            else
            if (strHod[0] == "end_game")
            {
                // The second entry is the result code for GameStatusShow. Each later entry is the
                // prize for one seat: entry 2 goes to seat 1, entry 3 to seat 2, and so on.
                int result = int.Parse(strHod[1]);
                _gGUI.GameStatusShow(result);
                for (int i = 2; i < strHod.Length; i++)
                {
                    _gGUI.PrizesSet(i - 1, numPlayers, strHod[i]);
                }
                yield break;
            }
        }
        else
        {
            string[] strHod = answer[2].Split(',');
            if (strHod[0] == "hod")
            {
                // Bid step. A numeric third entry is a bid; anything else is shown as a fixed pass
                // label. The local seat's bubble is trThink1, other seats go through
                // ShowPassOrPlayMsg, and only numeric bids update _startStake.
                if (strHod[1] == "1")
                {
                    string strInfo = GlobalData.IsNumber(strHod[2]) ? strHod[2] : "Пас";
                    if (currPlayer == numPlayer)
                    {
                        trThink1.GetComponent<ControlElement>().Show(strInfo, false);
                    }
                    else
                    {
                        ShowPassOrPlayMsg(numPlayer, strInfo);
                    }
                    ShowStakePl(numPlayer, strInfo);
                    if (GlobalData.IsNumber(strHod[2]))
                    {
                        _startStake = int.Parse(strHod[2]);
                    }
                    if (nextPl == currPlayer)
                    {
                        // Decides whether the bid panel opens for the local seat. The first time
                        // the local seat is next, bNextMeAgain is still false, so a stake still at
                        // 100 does not end bidding; on later turns it does. Bidding also ends when
                        // the local player's committed bid equals the current stake above 100.
                        // Example: the local seat bids 120 and another seat bids 130; 120 differs
                        // from 130, so the panel opens after _delayStake. If the others had
                        // passed, 120 would equal 120 and the panel would stay closed.
                        bFinishTables = (bNextMeAgain && _startStake == 100) ? true : false; 
                        if (!bNextMeAgain)
                        {
                            bNextMeAgain = true;
                        }
                        if (!bFinishTables)
                        {
                            bFinishTables = (_newStake == _startStake && _startStake != 100) ? true : false;
                        }
                        if (!bFinishTables)
                        {
                            StartCoroutine(MenuStakes(_delayStake, _startStake));
                        }
                    }
                }

                // Step "2" sets bFinishTables, so the check at the end of this method can hand the
                // local seat its turn, and it shows the last-trick panel after 3 s.
                if (strHod[1] == "2")
                {
                    //показываем последнюю взятку
                    bFinishTables = true;
                    StartCoroutine(ShowLastStake(3f));
                }
                else
                if (strHod[1] == "4")
                {
                    //заказ марьяжа
                    if (strHod.Length == 4 && strHod[3] == "h")
                    {
                        // A card play whose fourth entry is "h" is a claim. The bubble shows a
                        // fixed claim phrase, and the trump becomes the first character of the
                        // card code; for example "h_q" gives "h", which ShowTrumpGUI maps to a
                        // sprite.
                        if (currPlayer == numPlayer)
                        {
                            trThink1.GetComponent<ControlElement>().Show("Хвалю!", false);
                        }
                        else
                        {
                            ShowPassOrPlayMsg(numPlayer, "Хвалю!");
                        }
                        //показываем козырную масть
                        strTrump = strHod[2][0].ToString();
                        ShowTrumpGUI(strTrump);
                    }
                    // The local seat's own play is skipped here because GameLateUpdate or
                    // OnClickClaimMarjag has already moved the card with DoStep. Replay and
                    // spectator sessions animate every seat. Before moving a card, the handler
                    // waits for _bEndChain so the card does not start while a selection, deal or
                    // layout tween is still running.
                    if (numPlayer != currPlayer || isPlayer || isGuest)
                    {
                        //ждем завершение предыдущих шагов
                        while (!_bEndChain)
                        {
                            yield return new WaitForSeconds(0.2f);
                        }
                        _numCardsCenter++;

                        //ищем карту на столе и переносим
                        BaseGame.FindFrom from = BaseGame.FindFrom.No;
                        // FindCard reports where the named card lies. A card already on the table
                        // is left alone. If it lies anywhere whose FindFrom value differs from the
                        // acting seat, including the pile, the actor's last placeholder takes that
                        // face and is played instead. Otherwise the found card itself is played.
                        Card needCard = FindCard(strHod[2], ref from);
                        if (needCard == null)
                        {
                            _mManager.AddLogs("can't find card: " + strHod[2]);
                        }
                        else
                        if (from == BaseGame.FindFrom.Center)
                        {
                            _mManager.AddLogs("card on a table");
                        }
                        else
                        if ((int)from != numPlayer)
                        {
                            Transform trTo = GetTr(numPlayer);
                            Card bolvanka = GetBolvanka(trTo);
                            SwappingCards(bolvanka, needCard);
                            bolvanka.bBolvanka = false;
                            DoStep(bolvanka, numPlayer);
                        }
                        else
                        {
                            needCard.bBolvanka = false;
                            DoStep(needCard, numPlayer);
                        }
                        SoundManager.Instance.PlaySound(_gGUI.clips[1]);

                        yield return new WaitForSeconds(0.2f);
                    }
                }
                else
                if (strHod[1] == "3")
                {
                    //собрали взятку
                    Transform trNext = GetTr(nextPl);
                    // Moves one card into numPlayer's hand. The source is the first filled discard
                    // slot, in the order 01, 02, 03, or failing that the first card in nextPl's
                    // hand. With "n_a" that card moves as it is; with a named card, the named face
                    // is first swapped onto it. A slot is emptied when it is used.
                    Card[] cards = trNext.GetComponentsInChildren<Card>();
                    Card needCard = null;
                    if (strHod[2] == "n_a")
                    {
                        if (_dropCard01 != null)
                        {
                            needCard = _dropCard01;
                            _dropCard01 = null;
                        }
                        else
                        if (_dropCard02 != null)
                        {
                            needCard = _dropCard02;
                            _dropCard02 = null;
                        }
                        else
                        if (_dropCard03 != null)
                        {
                            needCard = _dropCard03;
                            _dropCard03 = null;
                        }
                        else
                        {
                            needCard = cards[0];
                        }
                    }
                    else
                    {
                        //ищем карту на столе
                        BaseGame.FindFrom from = BaseGame.FindFrom.No;
                        needCard = FindCard(strHod[2], ref from);
                        Card card = cards[0];
                        if (_dropCard01 != null)
                        {
                            card = _dropCard01;
                            _dropCard01 = null;
                        }
                        else
                        if (_dropCard02 != null)
                        {
                            card = _dropCard02;
                            _dropCard02 = null;
                        }
                        else
                        if (_dropCard03 != null)
                        {
                            card = _dropCard03;
                            _dropCard03 = null;
                        }
                        SwappingCards(card, needCard);
                        needCard = card;
                    }
                    Transform trMy = GetTr(numPlayer);
                    bool isMy = numPlayer == currPlayer ? true : false;
                    // The moved card is flagged as a placeholder again. It turns to z 180, as in
                    // ShowMyCards, when it lands in the local hand, and to z 360 when the local
                    // seat is nextPl. Every hand is re-laid 0.5 s later.
                    needCard.bBolvanka = true;
                    StartCoroutine(MoveCardToPlayer(trMy, needCard, 0f, isMy, true));
                    
                    if (currPlayer == nextPl)
                    {
                        needCard.tr.DOLocalRotate(vRotZ360, 0.3f);
                    }
                    else
                    if (currPlayer == numPlayer)
                    {
                        needCard.tr.DOLocalRotate(vRotZ180, 0.3f);
                    }
                    yield return new WaitForSeconds(0.5f);
                    for (int i = 1; i < numPlayers + 1; i++)
                    {
                        LayOutCards(i, true);
                    }
                }
                else
                if (strHod[1] == "5")
                {
                    //может закончить вскрытие
                    _numCardsCenter = 0;
                    // Trick end. GetStake moves every card on _posCenter into numPlayer's captured
                    // pile, and 2.5 s later _bCanCheckTrump allows claims.
                    StartCoroutine(GetStake(1.2f, numPlayer));
                    yield return new WaitForSeconds(2.5f);
                    _bCanCheckTrump = true;
                }
            }
            if (strHod[0] == "dop_cards")
            {
                // Every entry after "dop_cards" is a card name; for example "dop_cards,d_q,h_k"
                // gives two names, which AddCards hands to the acting seat.
                int numDop = strHod.Length - 1;
                string[] newCards = new string[numDop];
                for (int i = 0; i < numDop; i++)
                {
                    newCards[i] = strHod[1 + i];
                }
                StartCoroutine(AddCards(newCards, numPlayer));
            }
        }

        // After any step, the local seat gets the turn only once bidding is finished. CheckTrump
        // then re-evaluates the claim button for the current selection.
        if (nextPl == currPlayer && bFinishTables)
        {
            myGoing = true;
            CheckTrump();
        }
    }

    /// <summary>
    /// Shows a message for seat numPl. The local seat uses trThink1, and with two seats trThink2
    /// stays where it is. With three or four seats trThink2 moves to an avatar slot given by (numPl
    /// - currPlayer + numPlayers) mod numPlayers + 1. Example: four seats, local seat 3 and a
    /// message from seat 1 give slot 3, offset (-400, 200) with no tilt. Slot 2 tilts by +20
    /// degrees and the last slot by -20.
    /// </summary>
    private void ShowPassOrPlayMsg(int numPl, string strMsg)
    {
        GameObject goUIRoot = GameObject.FindGameObjectWithTag("UI Root");
        // The avatar slot transforms live under the UI root's avaPoses child, one group for each
        // seat count.
        Transform trAvaPoses = goUIRoot.transform.FindChild("avaPoses");
        if (trAvaPoses == null)
        {
            Debug.Log("trAvaPoses = null");
            return;
        }
        Transform trAvaPoses4 = trAvaPoses.FindChild("4");
        Transform trAvaPoses3 = trAvaPoses.FindChild("3");
        if (currPlayer == numPl)
        {
            trThink1.GetComponent<ControlElement>().Show(strMsg, false);
        }
        else
        if (numPlayers == 2)
        {
            trThink2.GetComponent<ControlElement>().Show(strMsg, true);
        }
        else
        if (numPlayers == 3 && currPlayer == 1)
        {
            if (numPl == 2)
            {
                Transform trPos = trAvaPoses3.FindChild("2");
                trThink2.localPosition = trPos.localPosition + new Vector3(-250, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, 20);
            }
            else
            if (numPl == 3)
            {
                Transform trPos = trAvaPoses3.FindChild("3");
                trThink2.localPosition = trPos.localPosition + new Vector3(-450, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, -20);
            }
            trThink2.GetComponent<ControlElement>().Show(strMsg, true);
        }
        else
        if (numPlayers == 3 && currPlayer == 2)
        {
            if (numPl == 1)
            {
                Transform trPos = trAvaPoses3.FindChild("3");
                trThink2.localPosition = trPos.localPosition + new Vector3(-450, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, -20);
            }
            else
            if (numPl == 3)
            {
                Transform trPos = trAvaPoses3.FindChild("2");
                trThink2.localPosition = trPos.localPosition + new Vector3(-250, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, 20);
            }
            trThink2.GetComponent<ControlElement>().Show(strMsg, true);
        }
        else
        if (numPlayers == 3 && currPlayer == 3)
        {
            if (numPl == 1)
            {
                Transform trPos = trAvaPoses3.FindChild("2");
                trThink2.localPosition = trPos.localPosition + new Vector3(-250, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, 20);
            }
            else
            if (numPl == 2)
            {
                Transform trPos = trAvaPoses3.FindChild("3");
                trThink2.localPosition = trPos.localPosition + new Vector3(-450, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, -20);
            }
            trThink2.GetComponent<ControlElement>().Show(strMsg, true);
        }
        else
        if (numPlayers == 4 && currPlayer == 1)
        {
            if (numPl == 2)
            {
                Transform trPos = trAvaPoses4.FindChild("2");
                trThink2.localPosition = trPos.localPosition + new Vector3(-320, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, 20);
            }
            else
            if (numPl == 3)
            {
                Transform trPos = trAvaPoses4.FindChild("3");
                trThink2.localPosition = trPos.localPosition + new Vector3(-400, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, 0);
            }
            else
            if (numPl == 4)
            {
                Transform trPos = trAvaPoses4.FindChild("4");
                trThink2.localPosition = trPos.localPosition + new Vector3(-450, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, -20);
            }
            trThink2.GetComponent<ControlElement>().Show(strMsg, true);
        }
        else
        if (numPlayers == 4 && currPlayer == 2)
        {
            if (numPl == 1)
            {
                Transform trPos = trAvaPoses4.FindChild("4");
                trThink2.localPosition = trPos.localPosition + new Vector3(-450, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, -20);
            }
            else
            if (numPl == 3)
            {
                Transform trPos = trAvaPoses4.FindChild("2");
                trThink2.localPosition = trPos.localPosition + new Vector3(-320, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, 20);
            }
            else
            if (numPl == 4)
            {
                Transform trPos = trAvaPoses4.FindChild("3");
                trThink2.localPosition = trPos.localPosition + new Vector3(-400, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, 0);
            }
            trThink2.GetComponent<ControlElement>().Show(strMsg, true);
        }
        else
        if (numPlayers == 4 && currPlayer == 3)
        {
            if (numPl == 1)
            {
                Transform trPos = trAvaPoses4.FindChild("3");
                trThink2.localPosition = trPos.localPosition + new Vector3(-400, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, 0);
            }
            else
            if (numPl == 2)
            {
                Transform trPos = trAvaPoses4.FindChild("4");
                trThink2.localPosition = trPos.localPosition + new Vector3(-450, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, -20);
            }
            else
            if (numPl == 4)
            {
                Transform trPos = trAvaPoses4.FindChild("2");
                trThink2.localPosition = trPos.localPosition + new Vector3(-320, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, 20);
            }
            trThink2.GetComponent<ControlElement>().Show(strMsg, true);
        }
        else
        if (numPlayers == 4 && currPlayer == 4)
        {
            if (numPl == 1)
            {
                Transform trPos = trAvaPoses4.FindChild("2");
                trThink2.localPosition = trPos.localPosition + new Vector3(-320, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, 20);
            }
            else
            if (numPl == 2)
            {
                Transform trPos = trAvaPoses4.FindChild("3");
                trThink2.localPosition = trPos.localPosition + new Vector3(-400, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, 0);
            }
            else
            if (numPl == 3)
            {
                Transform trPos = trAvaPoses4.FindChild("4");
                trThink2.localPosition = trPos.localPosition + new Vector3(-450, 200, 0);
                trThink2.localEulerAngles = new Vector3(0, 0, -20);
            }
            trThink2.GetComponent<ControlElement>().Show(strMsg, true);
        }
    }

    #endregion

    #region наша логика

    //обработка касаний
    public override void GameLateUpdate()
    {
        // Handles input on each late update while the game is playing and 3D clicks are allowed.
        // Buttons are read as held, so holding a button repeats the action at most every 0.25 s
        // through nextTimerHit. A ray from the main camera, up to 300 units long, must hit a card
        // in the local hand. In discard mode clicks fill or clear discard slots; otherwise a first
        // left click raises a card and a second one plays it.
        if (!_playing || !GlobalData.game_3d_click)
        {
            return;
        }
        bool isRightHit = Input.GetButton("Fire2");
        bool isLeftHit = Input.GetButton("Fire1");
        if (isLeftHit || isRightHit)
        {
            if (Time.time > nextTimerHit)
            {
                float next = 0.25f;
                Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hInfo, 300f))
                {
                    GameObject goSelect = hInfo.collider.gameObject;
                    Card selectCard = goSelect.GetComponent<Card>();
                    // Anything that is not a card in the local hand ends the frame before the
                    // debounce timer is set, so clicks on the table or on opponents' cards add no
                    // delay.
                    if (!IsMyCard(selectCard))
                    {
                        return;
                    }

                    nextTimerHit = Time.time + next;
                    // Discard selection raises a chosen card by 2 and lowers a released card by 2.
                    // With two seats there is a single slot: a left click on another card moves
                    // the selection, and a right click clears it.
                    if (_bDroppingCard)
                    {
                        if (numPlayers == 2)
                        {
                            if ((_dropCard01 == null || (_dropCard01 != null && _dropCard01.name != selectCard.name)) && isLeftHit)
                            {
                                if (_dropCard01 != null)
                                {
                                    SelectCard(_dropCard01.tr.localPosition.z - 2, _dropCard01);
                                }
                                _dropCard01 = selectCard;
                                SelectCard(selectCard.tr.localPosition.z + 2, selectCard);
                            }
                            else
                            if (isRightHit && _dropCard01 != null)
                            {
                                SelectCard(_dropCard01.tr.localPosition.z - 2, _dropCard01);
                                _dropCard01 = null;
                            }
                        }
                        else
                        if (numPlayers == 3)
                        {
                            // Three seats use two slots. A left click on a card not already
                            // selected fills an empty slot. When both slots are full, _dropRound
                            // alternates which one is replaced: with A and B selected, C replaces
                            // A and sets the round to 1, then D replaces B and sets it back to 0.
                            // A right click on a selected card clears only that slot.
                            if (((_dropCard01 == null && _dropCard02 == null) || (_dropCard01 != null && _dropCard01.name != selectCard.name && _dropCard02 == null) ||
                                ( _dropCard02 != null && _dropCard02.name != selectCard.name && _dropCard01 == null) || 
                                (_dropCard01 != null && _dropCard02 != null && _dropCard01.name != selectCard.name && _dropCard02.name != selectCard.name)) && isLeftHit)
                            {
                                if (_dropCard01 == null && _dropCard02 == null)
                                {
                                    _dropCard01 = selectCard;
                                    SelectCard(selectCard.tr.localPosition.z + 2, selectCard);
                                }
                                else
                                if (_dropCard01 != null && _dropCard02 == null)
                                {
                                    _dropRound = 0;
                                    _dropCard02 = selectCard;
                                    SelectCard(selectCard.tr.localPosition.z + 2, selectCard);
                                }
                                else
                                if (_dropCard02 != null && _dropCard01 == null)
                                {
                                    _dropRound = 0;
                                    _dropCard01 = selectCard;
                                    SelectCard(selectCard.tr.localPosition.z + 2, selectCard);
                                }
                                else
                                if (_dropCard01 != null && _dropCard02 != null)
                                {
                                    if (_dropRound == 0)
                                    {
                                        SelectCard(_dropCard01.tr.localPosition.z - 2, _dropCard01);
                                        _dropCard01 = selectCard;
                                        _dropRound = 1;
                                    }
                                    else
                                    if (_dropRound == 1)
                                    {
                                        SelectCard(_dropCard02.tr.localPosition.z - 2, _dropCard02);
                                        _dropCard02 = selectCard;
                                        _dropRound = 0;
                                    }
                                    SelectCard(selectCard.tr.localPosition.z + 2, selectCard);
                                }
                            }
                            else
                            if (isRightHit && _dropCard01 != null && selectCard.name == _dropCard01.name)
                            {
                                SelectCard(_dropCard01.tr.localPosition.z - 2, _dropCard01);
                                _dropCard01 = null;
                            }
                            else
                            if (isRightHit && _dropCard02 != null && selectCard.name == _dropCard02.name)
                            {
                                SelectCard(_dropCard02.tr.localPosition.z - 2, _dropCard02);
                                _dropCard02 = null;
                            }
                        }
                        else
                        if (numPlayers == 4)
                        {
                            // Four seats use three slots and compare cards by type rather than by
                            // name. A left click acts only if some slot is empty and the card is
                            // not already in a slot, and the first matching pattern below picks
                            // the slot. When all three slots are full, a selected card must be
                            // right-clicked off before another can be chosen.
                            bool isSameType01 = _dropCard01 != null && selectCard._type == _dropCard01._type ? true : false;
                            bool isSameType02 = _dropCard02 != null && selectCard._type == _dropCard02._type ? true : false;
                            bool isSameType03 = _dropCard03 != null && selectCard._type == _dropCard03._type ? true : false;
                            if ((_dropCard01 == null || _dropCard02 == null || _dropCard03 == null) && 
                                (!isSameType01 && !isSameType02 && !isSameType03) && isLeftHit)
                            {
                                if (_dropCard01 == null && _dropCard02 == null && _dropCard03 == null)
                                {
                                    _dropCard01 = selectCard;
                                    SelectCard(selectCard.tr.localPosition.z + 2, selectCard);
                                }
                                else
                                if (_dropCard01 != null && _dropCard02 == null && _dropCard03 == null)
                                {
                                    _dropCard02 = selectCard;
                                    SelectCard(selectCard.tr.localPosition.z + 2, selectCard);
                                }
                                else
                                if (_dropCard01 != null && _dropCard02 != null && _dropCard03 == null)
                                {
                                    _dropCard03 = selectCard;
                                    SelectCard(selectCard.tr.localPosition.z + 2, selectCard);
                                }
                                else
                                if (_dropCard03 != null && _dropCard02 != null && _dropCard01 == null)
                                {
                                    _dropCard01 = selectCard;
                                    SelectCard(selectCard.tr.localPosition.z + 2, selectCard);
                                }
                                else
                                if (_dropCard03 != null && _dropCard02 == null && _dropCard01 == null)
                                {
                                    _dropCard01 = selectCard;
                                    SelectCard(selectCard.tr.localPosition.z + 2, selectCard);
                                }
                                else
                                if (_dropCard03 != null && _dropCard02 == null && _dropCard01 != null)
                                {
                                    _dropCard02 = selectCard;
                                    SelectCard(selectCard.tr.localPosition.z + 2, selectCard);
                                }
                            }
                            else
                            if (isRightHit && _dropCard01 != null && selectCard.name == _dropCard01.name)
                            {
                                SelectCard(_dropCard01.tr.localPosition.z - 2, _dropCard01);
                                _dropCard01 = null;
                            }
                            else
                            if (isRightHit && _dropCard02 != null && selectCard.name == _dropCard02.name)
                            {
                                SelectCard(_dropCard02.tr.localPosition.z - 2, _dropCard02);
                                _dropCard02 = null;
                            }
                            else
                            if (isRightHit && _dropCard03 != null && selectCard.name == _dropCard03.name)
                            {
                                SelectCard(_dropCard03.tr.localPosition.z - 2, _dropCard03);
                                _dropCard03 = null;
                            }
                        }
                    }
                    else
                    {
                        // A left click on a card other than the current selection lowers the old
                        // card by 4, saves the new card's state, raises it by 4 and returns, so
                        // the same click cannot also play it. CheckTrump runs before the raise, so
                        // the claim button reflects the new selection.
                        if (isLeftHit)
                        {
                            if (_selMyCard == null || _selMyCard.name != selectCard.name)
                            {
                                if (_selMyCard != null)
                                {
                                    SelectCard(_selMyCard.tr.localPosition.z - 4, _selMyCard);
                                }
                                _selMyCard = selectCard;
                                _selMyCard.SaveState();
                                CheckTrump();
                                SelectCard(selectCard.tr.localPosition.z + 4, selectCard);
                                return;
                            }
                        }
                        // A further left click on a card of the selected type plays it when it is
                        // the local turn. DoStep sets _throwCard, whose type is then sent, and
                        // myGoing and clicks stay off until SendDoHod receives an answer.
                        if (!isRightHit && _selMyCard != null && _selMyCard._type == selectCard._type && myGoing)
                        {
                            DoStep(_selMyCard, currPlayer);
                            _selMyCard = null;
                            if (_mManager != null)
                            {
                                myGoing = false;
                                next = 0.5f;
                                GlobalData.game_3d_click = false;
                                StartCoroutine(SendDoHod(_throwCard._type.ToString()));
                            }
                        }
                    }
                }
                // Outside discard mode, a right click that misses every collider or hits the local
                // hand cancels the selection: the raised card drops by 4 and the selection is
                // cleared.
                if (isRightHit && !_bDroppingCard && _selMyCard != null)
                {
                    //сброс карты на стол
                    SelectCard(_selMyCard.tr.localPosition.z - 4, _selMyCard);
                    CheckTrump();
                    _selMyCard = null;
                }
            }
        }
    }

    //выделение карт
    private void SelectCard(float posZ, Card card)
    {
        // Every raise or lower clears _bEndChain until its 0.2 s tween ends, so a card play
        // arriving in ReadHod meanwhile waits for it.
        _bEndChain = false;
        card.tr.DOLocalMoveZ(posZ, 0.2f).OnComplete(EndChain);
    }
    
    //ход игрока на центральный стол
    private void DoStep(Card card, int toPl)
    {
        // Moves a played card onto _posCenter toward the spot of the seat that played it. myPos is
        // the viewing seat, 1 for a guest. With two seats the card goes to v06 or v9 depending on
        // who plays and who views. With three or four seats, GetAvaPos(toPl) picks the target. An
        // opponent's hand is re-laid 0.2 s later; the local hand is re-laid by SendDoHod after an
        // "ok".
        card.tr.parent = _posCenter;
        int myPos = enterStatus == ENTER_STATUS.Guest ? 1 : currPlayer;
        int toPos = GetAvaPos(toPl);
        if (numPlayers == 2 && myPos == 1)
        {
            if (toPl == myPos)
            {
                card.tr.DOScale(vOne , 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(v06, 0.3f);
            }
            else
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(v9, 0.3f);
            }
        }
        // With two players only one of these two checks applies, and both are skipped for 3 or 4
        // players.
        else
        if (numPlayers == 2 && myPos == 2)
        {
            if (toPl == myPos)
            {
                card.tr.DOScale(vOne, 0.2f);
                // When seat 2 views, its own card also gets a -180 degree turn about y, the same
                // half turn the camera makes in SetViewCamera for that seat.
                card.tr.DOLocalRotate(new Vector3(0, -180, 180), 0.25f);
                card.tr.DOLocalMove(v9, 0.3f);
            }
            else
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(v06, 0.3f);
            }
        }
        else
        if (numPlayers == 3)
        {
            if (toPos == 1)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.5f);
                card.tr.DOLocalMove(v_47, 0.3f);
            }
            else
            if (toPos == 2)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(new Vector3(0, 120, 180), 0.25f);
                card.tr.DOLocalMove(v_496, 0.3f);
            }
            else
            if (toPos == 3)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(new Vector3(0, -120, 180), 0.25f);
                card.tr.DOLocalMove(v496, 0.3f);
            }
        }
        else
        {
            if (toPos == 1)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(v_68, 0.3f);
            }
            else
            if (toPos == 2)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(new Vector3(0, -60, 180), 0.25f);
                card.tr.DOLocalMove(v_751, 0.3f);
            }
            else
            if (toPos == 3)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(vZ1, 0.3f);
            }
            else
            if (toPos == 4)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(new Vector3(0, 60, 180), 0.25f);
                card.tr.DOLocalMove(new Vector3(7.51f, 0, -0.9f), 0.3f);
            }
        }
        if (toPl == currPlayer)
        {
            SoundManager.Instance.PlaySound(_gGUI.clips[1]);
        }
        _throwCard = card;
        if (toPl != currPlayer)
        {
            StartCoroutine(LayOutCardsDelay(0.2f, toPl, true));
        }
    }
    
    //бросок карты без анимации
    private void DoStepShot(Card card, int toPl)
    {
        // Instant version of DoStep that kills the card's tweens and places it directly. Cards
        // spread 1.25 along x and 0.2 up for each card already on the table; with two cards there,
        // the next lands at x 2.5, y 0.4, plus a random offset between -0.5 and 0.51 for other
        // seats. The local seat's card gets z 1 with two seats and -1 otherwise. Random.Range with
        // int bounds excludes the upper bound.
        DOTween.Kill(card.tr);
        card.tr.parent = _posCenter;
        card.tr.localScale = vOne;
        float posY = _numCardsCenter * 0.2f;
        float posX = toPl == currPlayer ? 0 : Random.Range(-0.5f, 0.51f);
        int zShot = numPlayers == 2 ? 1 : -1;
        float posZ = toPl == currPlayer ? zShot : Random.Range(-0.5f, 0.51f);
        posX += _numCardsCenter * 1.25f;
        card.tr.localPosition = new Vector3(posX, posY, posZ);
        float eY = card.tr.localRotation.y + Random.Range(-1, 1);
        card.tr.localEulerAngles = new Vector3(0, eY, 180);
        _numCardsCenter++;
        _throwCard = card;
        if (toPl > 0)
        {
            StartCoroutine(LayOutCardsDelay(0.2f, toPl, true));
        }
    }

    //обработка размера экрана
    public override void ResizeScene()
    {
        // Only three- and four-seat tables are re-fitted to the screen, and only once StartGame
        // has found the GUI camera.
        if (cameraGUI2d != null)
        {
            if (numPlayers > 2)
            {
                ScaleUsersPos();
            }
        }
    }

    #endregion

    #region анимация

    //отдаем последнюю карту взятки на место выбранного игрока
    private IEnumerator ShowLastStake(float delayTime)
    {
        // The panel shows the most recent trick, which SetLastStake places there.
        yield return new WaitForSeconds(delayTime);
        trLastStake.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the latest trick in the 2D panel. Cards already in the panel slide back to x 149 and
    /// turn flat. Each new card then moves under the panel, switches to the "2D UI" layer, starts
    /// at x 149 and tweens to a slot spaced for the trick size: four cards go to x -84, -27, 31 and
    /// 89, three to -68, 0 and 68, and two to -33 and 34. Any other count stays at x 149.
    /// </summary>
    private IEnumerator SetLastStake(float delayTime, Card[] cards)
    {
        yield return new WaitForSeconds(delayTime);
        Card[] cardsOld = trLastStake.GetComponentsInChildren<Card>();
        if (cardsOld != null && cardsOld.Length > 0)
        {
            for (int i = 0; i < cardsOld.Length; i++)
            {
                Card card = cardsOld[i];
                Sequence seq = DOTween.Sequence();
                seq.Append(card.tr.DOLocalMove(new Vector3(149, -12, 0), 0.2f))
                    .AppendInterval(0.1f)
                    .Append(card.tr.DOLocalRotate(vZero, 0.1f));
            }
        }
        yield return new WaitForSeconds(0.3f);
        int layerUI2D = LayerMask.NameToLayer("2D UI");

        //устанавливаем карты на место 
        Vector3 vRot90 = new Vector3(90, 0, 0);
        for (int i = 0; i < cards.Length; i++)
        {
            Card card = cards[i];
            card.tr.SetParent(trLastStake);
            card.tr.FindChild("img").gameObject.layer = layerUI2D;
            card.tr.localEulerAngles = vRot90;
            card.tr.localPosition = new Vector3(149, -12, 0);
            DOTween.Kill(card.tr);
            Sequence seq = DOTween.Sequence();
            seq.AppendInterval(0.1f);
            if (cards.Length == 4)
            {
                card.tr.localScale = new Vector3(10, 1, 11);
                if (i == 0)
                {
                    seq.Append(card.tr.DOLocalMove(new Vector3(-84, -12, 0), 0.3f));
                }
                if (i == 1)
                {
                    seq.Append(card.tr.DOLocalMove(new Vector3(-27, -12, 0), 0.3f));
                }
                if (i == 2)
                {
                    seq.Append(card.tr.DOLocalMove(new Vector3(31, -12, 0), 0.3f));
                }
                if (i == 3)
                {
                    seq.Append(card.tr.DOLocalMove(new Vector3(89, -12, 0), 0.3f));
                }
            }
            else
            if (cards.Length == 3)
            {
                card.tr.localScale = new Vector3(12, 1, 12);
                if (i == 0)
                {
                    seq.Append(card.tr.DOLocalMove(new Vector3(-68, -12, 0), 0.3f));
                }
                if (i == 1)
                {
                    seq.Append(card.tr.DOLocalMove(new Vector3(0, -12, 0), 0.3f));
                }
                if (i == 2)
                {
                    seq.Append(card.tr.DOLocalMove(new Vector3(68, -12, 0), 0.3f));
                }
            }
            else
            if (cards.Length == 2)
            {
                card.tr.localScale = new Vector3(12, 1, 12);
                if (i == 0)
                {
                    seq.Append(card.tr.DOLocalMove(new Vector3(-33, -12, 0), 0.3f));
                }
                if (i == 1)
                {
                    seq.Append(card.tr.DOLocalMove(new Vector3(34, -12, 0), 0.3f));
                }
            }
        }
        cards = null;
    }

    #endregion

    #region стандарт игры

    //запуск после включения
    private void Start()
    {
        // The object is renamed "_Thousand" on start. MainManager, the game GUI and the panel
        // children are found by tag and name, and every panel field and txtCount depends on
        // panelGames being found.
        name = "_Thousand";
        GameObject goMManager = GameObject.FindGameObjectWithTag("MainManager");
        if (goMManager != null)
        {
            _mManager = goMManager.GetComponent<MainManager>();
        }
        if (_gGUI == null)
        {
            GameObject goGUI = GameObject.FindGameObjectWithTag("GUI");
            _gGUI = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
        }
        _gGUI._currGame = this;
        if (_panelGames == null)
        {
            _panelGames = GameObject.FindGameObjectWithTag("panelGames");
        }
        if (_panelGames != null)
        {
            trThink1 = _panelGames.transform.FindChild("thinks_1");
            trThink2 = _panelGames.transform.FindChild("thinks_2");
            trIconTrump = _panelGames.transform.FindChild("trumps");
            // Mobile builds use a separate bid panel object.
            trThousandStakes = _panelGames.transform.FindChild(GlobalData.IsMobile ? "ThousandStakesMob" : "ThousandStakes");
            trClaimMarjag = _panelGames.transform.FindChild("ClaimMarjag");
            trDropCards = _panelGames.transform.FindChild("btnThousandDropCards");
            trLastStake = _panelGames.transform.FindChild("lastStake");
            txtCount = new UILabel[4];
            txtCount[0] = _gGUI.trAva_01.FindChild("txtCount").GetComponent<UILabel>();
            txtCount[1] = _gGUI.trAva_02.FindChild("txtCount").GetComponent<UILabel>();
            txtCount[2] = _gGUI.trAva_03.FindChild("txtCount").GetComponent<UILabel>();
            txtCount[3] = _gGUI.trAva_04.FindChild("txtCount").GetComponent<UILabel>();
        }

        //----------отладка, в случае запуска с сцены
        if (goMManager == null)
        {
            // Without a MainManager a standalone table is built: five rounds are dealt with the
            // local hand showing the listed cards, and the bid panel opens after 4.5 s.
            StartGame();
            myGoing = true;
            _playing = true;
            GlobalData.game_3d_click = true;
            SetViewCamera();

            string[] cards = { "d_q", "d_k", "c_q", "c_k", "h_q" };
            StartCoroutine(ChainHandingOut(cards));

            StartCoroutine(MenuStakes(4.5f, 100));
            GameObject goGUI = GameObject.FindGameObjectWithTag("GUI");
            GameGuiBase gameGUI = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
            gameGUI.InitCounts(4, 0.5f);
        }

        // With a MainManager the path depends on enterStatus. In Player mode the table is built
        // only when a start_game step arrives.
        if (_mManager != null)
        {
            //запуск для разных режимов
            if (enterStatus == ENTER_STATUS.Player)
            {
                StartCoroutine(InitGameData(0.1f));
            }
            else
            if (enterStatus == ENTER_STATUS.Guest)
            {
                RunGuest();
            }
            else
            if (enterStatus == ENTER_STATUS.History)
            {
                InitAsPlayer();
            }
            else
            if (enterStatus == ENTER_STATUS.Restore)
            {
                ReloadGame();
            }
        }
        HidePreloader();
        Resources.UnloadUnusedAssets();
    }

    #endregion

    #region старт игры

    //старт игры
    public override void StartGame()
    {
        // Builds or resets the 3D table. Cameras, seat frames, centre, pile and deck are created
        // only while their fields are null, and each created object is added to _allObjects for
        // DestroyData. On later calls, one per RestartGame, the stake piles are hidden, the layout
        // is applied again and the deck is recreated.
        if (_camera == null)
        {
            _camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        }
        if (_camera2d == null)
        {
            _camera2d = GameObject.FindGameObjectWithTag("GameCamera2D").GetComponent<Camera>();
        }
        if (cameraGUI2d == null)
        {
            cameraGUI2d = GameObject.FindGameObjectWithTag("Camera2D").GetComponent<Camera>();
        }

        GameObject goBckCamera = GameObject.FindGameObjectWithTag("BackgroundCamera");
        if (goBckCamera != null)
        {
            goBckCamera.GetComponent<Camera>().enabled = true;
        }
        //создаем рамки
        if (_pos01Pl == null)
        {
            _pos01Pl = (Instantiate(_prefabPos01Player) as GameObject).transform;
            _pos01Pl.name = "pl01";
            GameObject goSort = Instantiate(_prefabSortCards) as GameObject;
            goSort.name = "sort";
            goSort.transform.parent = _pos01Pl;
            //меняем координаты для двух игроков
            if (numPlayers == 2 && currPlayer == 1)
            {
                // The seat 1 frame moves 3.7 units in z only when it is created, using the
                // currPlayer known at that moment.
                _pos01Pl.position = new Vector3(_pos01Pl.position.x, _pos01Pl.position.y, _pos01Pl.position.z + 3.7f);
            }
            _allObjects.Add(_pos01Pl.gameObject);
        }
        if (_pos02Pl == null)
        {
            _pos02Pl = (Instantiate(_prefabPos02Player) as GameObject).transform;
            _pos02Pl.name = "pl02";
            GameObject goSort = Instantiate(_prefabSortCards) as GameObject;
            goSort.name = "sort";
            goSort.transform.parent = _pos02Pl;
            _allObjects.Add(_pos02Pl.gameObject);
        }
        if (_pos03Pl == null)
        {
            _pos03Pl = (Instantiate(_prefabPos03Player) as GameObject).transform;
            _pos03Pl.name = "pl03";
            GameObject goSort = Instantiate(_prefabSortCards) as GameObject;
            goSort.name = "sort";
            goSort.transform.parent = _pos03Pl;
            _allObjects.Add(_pos03Pl.gameObject);
        }
        if (_pos04Pl == null)
        {
            _pos04Pl = (Instantiate(_prefabPos04Player) as GameObject).transform;
            _pos04Pl.name = "pl04";
            GameObject goSort = Instantiate(_prefabSortCards) as GameObject;
            goSort.name = "sort";
            goSort.transform.parent = _pos04Pl;
            _allObjects.Add(_pos04Pl.gameObject);
        }
        if (_posCenter == null)
        {
            _posCenter = (Instantiate(numPlayers == 2 ? _prefabPosCenter : _prefabPosCenter2 ) as GameObject).transform;
            _posCenter.name = "posCenter";
            _allObjects.Add(_posCenter.gameObject);
        }
        if (_posKoloda == null)
        {
            _posKoloda = (Instantiate(_prefabPosKoloda) as GameObject).transform;
            _posKoloda.name = "posKoloda";
            _allObjects.Add(_posKoloda.gameObject);
        }
        _pos01Pl.FindChild("stake").gameObject.SetActive(false);
        _pos02Pl.FindChild("stake").gameObject.SetActive(false);
        _pos03Pl.FindChild("stake").gameObject.SetActive(false);
        _pos04Pl.FindChild("stake").gameObject.SetActive(false);

        SetMyTransform();

        // Three or four seats place frames and avatars around the table and put the pile at a
        // fixed z. Two seats with the local player in seat 2 move the pile and turn it 180 degrees
        // to match that seat's camera.
        if (numPlayers > 2)
        {
            SetUsersPos();
            _posKoloda.position = new Vector3(_posKoloda.position.x, _posKoloda.position.y, -924.5f);
        }
        else
        if (numPlayers == 2 && currPlayer == 2)
        {
            _posKoloda.position = new Vector3(709.16f, _posKoloda.position.y, -886.8f);
            _posKoloda.eulerAngles = new Vector3(0, -180, 0);
            int myCurrPl = isGuest ? 1 : currPlayer;
            SetAvasPos(myCurrPl, 2);
        }
        if (numPlayers == 2)
        {
            SetAvasPos(currPlayer, 2);
        }
        if (_deck == null)
        {
            GameObject goDeck = (GameObject)Object.Instantiate(_prefabDeck);
            _deck = goDeck.GetComponent<Deck>();
            _allObjects.Add(goDeck);
        }
        // CreateCards rebuilds the cards. They are stacked with zero rotation under _posCenter on
        // the Default layer, undoing the 2D layer that SetLastStake gives trick cards. Each card
        // sits 0.02 higher than the one before, so the tenth card is at y 0.18.
        _deck.CreateCards();
        float posY = 0f;
        int defaultLayer = LayerMask.NameToLayer("Default");
        foreach (Card card in _deck.Cards)
        {
            card.tr.parent = _posCenter;
            card.tr.FindChild("img").gameObject.layer = defaultLayer;
            card.tr.eulerAngles = vZero;
            card.tr.localScale = vOne;
            card.tr.localPosition = new Vector3(0, posY, 0);
            posY += 0.02f;
        }
    }
    #endregion

    #region окончание игры

    //устанавливаем камеру для игры позицию
    private void SetViewCamera()
    {
        // The main camera looks straight down with orthographic size 20. In a two-seat game viewed
        // from seat 2, when not a guest or isPlayer session, it is turned 180 degrees about y and
        // nudged in z. Other two-seat cases use the seat 1 view, and three or four seats set only
        // the rotation and size.
        _camera.gameObject.SetActive(true);
        _camera2d.gameObject.SetActive(false);
        if (numPlayers == 2)
        {
            if (currPlayer == 1 || isGuest || isPlayer)
            {
                _camera.transform.position = new Vector3(693.65f, 184f, -891.35f);
                _camera.transform.rotation = Quaternion.Euler(90, 0, 0);
            }
            else
            if (currPlayer == 2)
            {
                _camera.transform.position = new Vector3(693.65f, 184f, -890.8f);
                _camera.transform.rotation = Quaternion.Euler(90, 180, 0);
            }
            _camera.orthographic = true;
            _camera.orthographicSize = 20;
        }
        else
        {
            _camera.transform.rotation = Quaternion.Euler(90, 0, 0);
            _camera.orthographic = true;
            _camera.orthographicSize = 20;
        }
    }

    //дополнительные процедуры при выходе при выключении кнопки
    public override void ClearGameDataEndExit(bool bGoToMenu)
    {
        // DOTween.Clear kills every active tween, not just this game's; RestartGame calls it
        // before rebuilding the table.
        DOTween.Clear(false);
    }

    public override void EndGame()
    {
        // Re-enables both cameras, undoing SetViewCamera's switch to the 3D camera alone.
        if (_camera != null)
        {
            _camera.gameObject.SetActive(true);
        }
        if (_camera2d != null)
        {
            _camera2d.gameObject.SetActive(true);
        }
    }

    protected override void DestroyData()
    {
        // Clearing _playing ends the WaitAnswer and SendDoHod loops at their next check. Every
        // object created by StartGame is destroyed, the avatar bubbles, panels and counters are
        // cleared, and the component destroys itself after 0.2 s.
        _playing = false;
        //уничтожаем карты
        foreach (GameObject go in _allObjects)
        {
            Destroy(go);
        }
        _allObjects.Clear();
        //сбрасываем остатки со стола и переменные
        GetAva(1).FindChild("trump").gameObject.SetActive(false);
        GetAva(2).FindChild("trump").gameObject.SetActive(false);
        GetAva(3).FindChild("trump").gameObject.SetActive(false);
        GetAva(4).FindChild("trump").gameObject.SetActive(false);
        trThink1.gameObject.SetActive(false);
        trThink2.gameObject.SetActive(false);
        trIconTrump.gameObject.SetActive(false);
        trThousandStakes.gameObject.SetActive(false);
        trClaimMarjag.gameObject.SetActive(false);
        trDropCards.gameObject.SetActive(false);
        trLastStake.gameObject.SetActive(false);
        txtCount[0].text = string.Empty;
        txtCount[1].text = string.Empty;
        txtCount[2].text = string.Empty;
        txtCount[3].text = string.Empty;
        EndGame();
        Destroy(gameObject, 0.2f);
        Resources.UnloadUnusedAssets();
    }

    #endregion

    #region окончание игры

    private void RestartGame(int nextPl, string strHod)
    {
        // Resets per-deal state for a start_game step: selection, discard slots, bid flags, stakes
        // back to 100, trump and claim permission. The payload "start_game,c1,c2,..." gives the
        // local cards; for example "start_game,d_q,h_k" yields two names, and their count also
        // sets the number of dealing rounds.
        myGoing = false;
        _selMyCard = null;
        _throwCard = null;
        _bDroppingCard = false;
        _dropCard01 = null;
        _dropCard02 = null;
        _dropCard03 = null;
        _bCanCheckTrump = _bCheckStake = false;
        _startStake = _newStake = 100;
        bFinishTables = bNextMeAgain = false;
        trThousandStakes.gameObject.SetActive(false);
        strTrump = string.Empty;
        trIconTrump.gameObject.SetActive(false);
        numGames++;
        ClearGameDataEndExit(false);
        StartGame();
        SetViewCamera();
        //сбрасываем остатки со стола и переменные
        GetAva(1).FindChild("trump").gameObject.SetActive(false);
        GetAva(2).FindChild("trump").gameObject.SetActive(false);
        GetAva(3).FindChild("trump").gameObject.SetActive(false);
        GetAva(4).FindChild("trump").gameObject.SetActive(false);

        string[] startData = strHod.Split(',');
        string[] cards = new string[startData.Length - 1];
        for (int i = 0; i < cards.Length; i++)
        {
            cards[i] = startData[i + 1];
        }
        _bEndChain = true;
        StartCoroutine(ChainHandingOut(cards));
        // A guest resumes polling at once instead of after the deal. The seat due to move gets the
        // bid panel at 100 after 6 s.
        if (isGuest)
        {
            waitingStep = false;
        }
        if (nextPl == currPlayer)
        {
            StartCoroutine(MenuStakes(6f, 100));
        }
    }

    #endregion

    #region Начальная раздача карт

    //цепочка раздачи карт в начале игры
    private IEnumerator ChainHandingOut(string[] cards)
    {
        // Deal sequence. _bRestarting keeps EndChain from clearing waitingStep until the end, so
        // WaitAnswer stays paused. HandingOut deals one card per seat per round, and after 3 s for
        // two seats or 1.5 s otherwise the chain waits for _bEndChain.
        _bRestarting = true;
        ScaleUsersPos();
        StartCoroutine(HandingOut(0f, cards.Length, _posCenter, true));
        yield return new WaitForSeconds(numPlayers == 2 ? 3f : 1.5f);
        while (!_bEndChain)
        {
            yield return new WaitForSeconds(0.2f);
        }
        //устанавливаем карты
        _bEndChain = false;
        // Only a seated live player receives named faces. SetMyCards ends with EndChain, so
        // _bEndChain is cleared again and the next wait depends on the pile move.
        if (!isGuest && !isPlayer)
        {
            SetMyCards(cards);
            yield return new WaitForSeconds(0.2f);
            _bEndChain = false;
        }
        // Hands are laid out without signalling. The last tween of MoveLeftToColoda calls
        // EndChain, which releases the following wait.
        for (int i = 0; i < numPlayers; i++)
        {
            LayOutCards(i + 1, false);
        }
        StartCoroutine(MoveLeftToColoda(0.2f));
        yield return new WaitForSeconds(0.5f);
        //ждем подтверждения о последней взятки
        while (!_bEndChain)
        {
            yield return new WaitForSeconds(0.2f);
        }
        //покажем карты игроку
        _bEndChain = false;
        // ShowMyCards flips the local hand, or for isPlayer and guest sessions only sets
        // _bEndChain. Two seconds later both flags clear and polling continues.
        StartCoroutine(ShowMyCards(0.5f, currPlayer));
        yield return new WaitForSeconds(2f);
        _bRestarting = waitingStep = false;
        //оставляем возможность для игрока сделать ставку
    }

    //доп карты в 4 по 1 после взятки(zero index)
    private IEnumerator AddCards(string[] strCards, int toPl)
    {
        // Gives extra cards from the end of the pile to seat toPl. For the local seated player,
        // each named face is swapped onto a pile card counted back from the last one, and then
        // every card left in the pile is queued. For other seats, strCards.Length cards are taken
        // from the end, and any card already shown is first turned back with a 0.2 s iTween
        // rotation.
        Card[] cardsKol = _posKoloda.GetComponentsInChildren<Card>();
        List<Card> cards = new List<Card>();
        int index = cardsKol.Length - 1;
        if (toPl == currPlayer && !isPlayer && !isGuest)
        {
            foreach (string str in strCards)
            {
                BaseGame.FindFrom from = BaseGame.FindFrom.No;
                Card needCard = FindCard(str, ref from);
                SwappingCards(cardsKol[index], needCard);
                cardsKol[index].bBolvanka = false;
                index--;
            }
            yield return new WaitForSeconds(0.3f);
            cardsKol = _posKoloda.GetComponentsInChildren<Card>();
            for (int i = 0; i < cardsKol.Length; i++)
            {
                cards.Add(cardsKol[i]);
            }
        }
        else
        {
            //взять со стола
            for (int i = 0; i < strCards.Length; i++)
            {
                // Cards are taken from the end of the pile's child list, the same end the local
                // branch swaps faces onto.
                cards.Add(cardsKol[index]);
                if (cardsKol[index].bShow)
                {
                    iTween.RotateTo(cardsKol[index].gameObject, iTween.Hash("x", 0, "y", 0, "z", 360f, "time", 0.2f));
                    cardsKol[index].bShow = false;
                    yield return new WaitForSeconds(0.2f);
                }
                index--;
            }
        }
        SoundManager.Instance.PlaySound(_gGUI.clips[0]);
        //переносим на игроков их карты
        Transform tr = GetTr(toPl);
        // Cards move 0.2 s apart and only the last one signals EndChain. For the local seat, the
        // discard button appears after twice the total delay (three cards give 0.6 s, so a 1.2 s
        // wait) and the hand is flipped. The hand is re-laid at the end with signalling.
        float delay = 0f;
        bool isMy = toPl == currPlayer ? true : false;
        for (int i = 0; i < cards.Count; i++)
        {
            bool bLast = (i + 1 == cards.Count) ? true : false;
            StartCoroutine(MoveCardToPlayer(tr, cards[i], delay, isMy, bLast));
            delay += 0.2f;
        }
        yield return new WaitForSeconds(delay);
        if (toPl == currPlayer)
        {
            StartCoroutine(ShowDropButton(delay * 2));
            StartCoroutine(ShowMyCards(0f, currPlayer));
            yield return new WaitForSeconds(delay);
        }
        LayOutCards(toPl, true);
    }

    /// <summary>
    /// Moves the cards on the table into seat toPl's captured pile. The list is read before the
    /// first wait, so cards arriving later stay on the table. A hidden pile is activated with its
    /// renderer off, the cards fly in after delayTime minus 0.3 s (0.9 s for the 1.2 s ReadHod
    /// passes), and the renderer comes on 0.7 s later. SetLastStake moves the same cards into the
    /// last-trick panel 1 s after the fly-in starts.
    /// </summary>
    private IEnumerator GetStake(float delayTime, int toPl)
    {
        Card[] cards = _posCenter.GetComponentsInChildren<Card>();
        yield return new WaitForSeconds(0.3f);
        Transform trPos = toPl == 1 ? _pos01Pl : _pos02Pl;
        if (toPl == 3)
        {
            trPos = _pos03Pl;
        }
        else
        if (toPl == 4)
        {
            trPos = _pos04Pl;
        }
        Transform trStake = trPos.FindChild("stake");
        if (!trStake.gameObject.activeSelf)
        {
            trStake.gameObject.GetComponent<Renderer>().enabled = false;
            trStake.gameObject.SetActive(true);
        }
        for (int i = 0; i < cards.Length; i++)
        {
            cards[i].tr.parent = trStake;
        }
        yield return new WaitForSeconds(delayTime - 0.3f);
        SoundManager.Instance.PlaySound(_gGUI.clips[2]);
        // Each card turns to z 360, moves to the pile's origin and returns to full scale, in that
        // order; bShow is cleared first.
        for (int i = 0; i < cards.Length; i++)
        {
            Card card = cards[i];
            card.bShow = false;
            Sequence seq = DOTween.Sequence();
            seq.Append(card.tr.DOLocalRotate(vRotZ360, 0.2f))
               .Append(card.tr.DOLocalMove(vZero, 0.3f))
               .Append(card.tr.DOScale(vOne, 0.3f));
        }
        StartCoroutine(SetLastStake(1f, cards));
        yield return new WaitForSeconds(0.7f);
        trStake.gameObject.GetComponent<Renderer>().enabled = true;
    }

    //переносим карты на стол игроку(быстрый ход)
    private void DoStake(int toPl, GameObject goFrom)
    {
        // Immediate version of GetStake for the cards under goFrom. They go to toPl's pile without
        // waiting, _numCardsCenter resets to 0 and goFrom is destroyed.
        Transform trPos = toPl == 1 ? _pos01Pl : _pos02Pl;
        if (toPl == 3)
        {
            trPos = _pos03Pl;
        }
        else
        if (toPl == 4)
        {
            trPos = _pos04Pl;
        }
        Transform trStake = trPos.FindChild("stake");
        if (!trStake.gameObject.activeSelf)
        {
            trStake.gameObject.GetComponent<Renderer>().enabled = false;
        }
        Card[] cards = goFrom.GetComponentsInChildren<Card>();
        foreach (Card cardGo in cards)
        {
            cardGo.tr.parent = trStake;
            cardGo.bShow = false;
            Sequence seq = DOTween.Sequence();
            seq.Append(cardGo.tr.DOLocalRotate(vRotZ360, 0.2f))
               .Append(cardGo.tr.DOLocalMove(vZero, 0.3f))
               .Append(cardGo.tr.DOScale(vOne, 0.3f));
        }
        _numCardsCenter = 0;
        trStake.gameObject.GetComponent<Renderer>().enabled = true;
        Object.DestroyObject(goFrom);
    }

    //проверка на возможность вскрытия игрой
    private void CheckTrump()
    {
        // If claims are not allowed yet or any card lies on the table, the button is left as it
        // is. Otherwise it is hidden unless the selected card is a king or queen and CheckMariag
        // finds both of that suit in the local hand.
        if (!_bCanCheckTrump)
        {
            return;
        }
        Card[] cards = _posCenter.GetComponentsInChildren<Card>();
        //если уже кто нибудь заказал то возвращаем false
        if (cards.Length != 0)
        {
            return;
        }
        if (_selMyCard == null ||
           (_selMyCard._cadrType != GlobalData.CARD_SIMPLE.King && _selMyCard._cadrType != GlobalData.CARD_SIMPLE.Queen))
        {
            trClaimMarjag.gameObject.SetActive(false);
            return;
        }
        bool bCan = CheckMariag(_selMyCard);
        trClaimMarjag.gameObject.SetActive(bCan);
    }

    /// <summary>
    /// Scans the local hand, including the selected card itself, for a queen and a king of the
    /// selected card's suit, and stops once both are found. A guest, at seat -1, never qualifies.
    /// </summary>
    private bool CheckMariag(Card selCard)
    {
        if (currPlayer == -1)
        {
            return false;
        }
        bool bCan = false;
        Transform trMyPl = GetTr(currPlayer);
        Card[] cards = trMyPl.GetComponentsInChildren<Card>();
        bool queen = false;
        bool king = false;
        foreach (Card card in cards)
        {
            if (card._suit == selCard._suit && card._cadrType == GlobalData.CARD_SIMPLE.Queen)
            {
                queen = true;
            }
            else
            if (card._suit == selCard._suit && card._cadrType == GlobalData.CARD_SIMPLE.King)
            {
                king = true;
            }
            if (queen && king)
            {
                break;
            }
        }
        if (queen && king)
        {
            bCan = true;
        }
        return bCan;
    }

    private bool IsMyCard(Card card)
    {
        // A card counts as local only when its parent is named "all" and that parent's parent has
        // the same name as _trMyPl. A missing card, parent or grandparent gives false.
        bool bMy = false;
        if (card == null || card.tr.parent == null)
        {
            return bMy;
        }
        Transform parent = card.tr.parent.transform.parent;
        if (parent == null)
        {
            return bMy;
        }
        if (parent.name == _trMyPl.name && card.tr.parent.name == "all")
        {
            bMy = true;
        }
        return bMy;
    }

    private void SetMyCards(string[] cards)
    {
        // For a seated player only. Sets _trMyPl to the local frame and swaps each named card into
        // the hand, skipping "n_a". It ends with EndChain even when no card was swapped.
        if (currPlayer > 0)
        {
            Transform trFrom = GetTr(currPlayer);
            _trMyPl = trFrom.parent.transform;
            for (int i = 0; i < cards.Length; i++)
            {
                if (cards[i] != "n_a")
                {
                    SwapMyCards(trFrom, cards[i]);
                }
            }
            EndChain();
        }
    }
    
    private void SetMyTransform()
    {
        // Seat 1 maps to the first frame, seats 3 and 4 to their own frames, and every other
        // value, including -1 for a guest, to the second frame.
        Transform trPl = currPlayer == 1 ? _pos01Pl : _pos02Pl;
        if (currPlayer == 3)
        {
            trPl = _pos03Pl;
        }
        else
        if (currPlayer == 4)
        {
            trPl = _pos04Pl;
        }
        _trMyPl = trPl;
    }

    //показываем карты выбранного игрока
    private IEnumerator ShowMyCards(float delayTime, int myPos)
    {
        // isPlayer and guest sessions never flip cards; they only release _bEndChain. Otherwise
        // each local card not yet shown turns to z 180 after delayTime, and EndChain fires from
        // the last card's tween only if that card was still hidden.
        if (isPlayer || isGuest)
        {
            _bEndChain = true;
            yield break;
        }
        yield return new WaitForSeconds(delayTime);
        Transform trPl = GetTr(myPos);
        Card[] cards = trPl.GetComponentsInChildren<Card>();
        for (int i = 0; i < cards.Length; i++)
        {
            Card card = cards[i];
            if (!card.bShow)
            {
                if (i == cards.Length - 1)
                {
                    card.tr.DOLocalRotate(new Vector3(card.tr.localEulerAngles.x, card.tr.localEulerAngles.y, 180), 0.3f).OnComplete(EndChain);
                }
                else
                {
                    card.tr.DOLocalRotate(new Vector3(card.tr.localEulerAngles.x, card.tr.localEulerAngles.y, 180), 0.3f);
                }
                card.bShow = true;
            }
        }
        cards = null;
    }

    //пользователя объявляет марьяж
    public void OnClickClaimMarjag()
    {
        // Plays the selected card as a claim. The card goes to the table at once, and the hod
        // value is its type name plus ",h", the marker ReadHod checks when the step comes back.
        // Further clicks are held off for 0.5 s.
        if (_selMyCard != null)
        {
            GlobalData.game_3d_click = false;
            nextTimerHit = Time.time + 0.5f;
            _throwCard = _selMyCard;
            DoStep(_throwCard, currPlayer);
            StartCoroutine(SendDoHod(_selMyCard._type.ToString() + ",h"));
            _selMyCard = null;
        }
    }

    //игроку передается его ставка
    private IEnumerator MenuStakes(float waitTime, int stake)
    {
        // Opens the bid panel with the given stake after waitTime, except for isPlayer and guest
        // sessions. Setting _delayStake to 0 makes later panels in the same deal open without
        // delay, until a start_game step sets it back to 5.
        if (isPlayer || isGuest)
        {
            yield break;
        }
        yield return new WaitForSeconds(waitTime);
        _delayStake = 0f;
        trThousandStakes.gameObject.SetActive(true);
        trThousandStakes.FindChild("txtStake").GetComponent<UILabel>().text = stake.ToString();
    }

    private void ShowStakePl(int toPl, string stake)
    {
        // Writes a seat's bid into the bubble under its avatar's "trump" child and hides the suit
        // icon. A pass, "n_a", is hidden after 20 times (numPlayers - 1) seconds, for example 40 s
        // at three seats.
        Transform trBuble = GetAva(toPl).FindChild("trump");
        trBuble.gameObject.SetActive(true);
        trBuble.FindChild("icon").gameObject.SetActive(false);
        trBuble.FindChild("txt").GetComponent<UILabel>().text = stake;
        if (stake == "n_a")
        {
            StartCoroutine(HideStake(toPl, 20 * (numPlayers - 1)));
        }
    }

    //скрываем показ ставки
    private IEnumerator HideStake(int toPl, float delay)
    {
        yield return new WaitForSeconds(delay);
        GetAva(toPl).FindChild("trump").gameObject.SetActive(false);
    }

    //показываем козырную масть стола на пулте управления
    private void ShowTrumpGUI(string trump)
    {
        // Maps the suit letter to a sprite index: "s" to 0, "c" to 1, "d" to 2 and "h" to 3. Any
        // other string shows the icon with its sprite unchanged.
        trIconTrump.gameObject.SetActive(true);
        UISprite spr = trIconTrump.FindChild("diamonds").GetComponent<UISprite>();
        if (trump == "c")
        {
            spr.spriteName = GlobalData.strIconTrumps[1];
        }
        else if (trump == "d")
        {
            spr.spriteName = GlobalData.strIconTrumps[2];
        }
        else if (trump == "h")
        {
            spr.spriteName = GlobalData.strIconTrumps[3];
        }
        else if (trump == "s")
        {
            spr.spriteName = GlobalData.strIconTrumps[0];
        }
    }

    //пас
    public void OnClickPass()
    {
        // A pass is sent as "n_a". _bCheckPass tells SendDoHod to reopen the bid panel if the pass
        // is rejected.
        _bCheckPass = true;
        StartCoroutine(SendDoHod("n_a"));
    }

    //пользователь сделал ставку
    public void OnClickStake()
    {
        // The bid is the panel label's current text parsed as an integer. It becomes _startStake
        // only after an "ok" reply.
        _newStake = int.Parse(trThousandStakes.FindChild("txtStake").GetComponent<UILabel>().text);
        _bCheckStake = true;
        StartCoroutine(SendDoHod(_newStake.ToString()));
    }

    //показываем кнопку сбора карт
    private IEnumerator ShowDropButton(float startDelay)
    {
        // Enables discard mode for the local seat after startDelay; isPlayer and guest sessions
        // never see it.
        if (isPlayer || isGuest)
        {
            yield break;
        }
        yield return new WaitForSeconds(startDelay);
        _bDroppingCard = true;
        trDropCards.gameObject.SetActive(true);
    }

    //сбрасываем карты
    public void OnDropCards()
    {
        // Sends the discard once every slot for the seat count is filled (one card at two seats,
        // two at three, three at four), joined with commas. The slots are not cleared here; the
        // step "3" handler in ReadHod uses them up.
        if (numPlayers == 2 && _dropCard01 != null)
        {
            _bDroppingCard = false;
            StartCoroutine(SendDoHod(_dropCard01._type.ToString()));
            _selMyCard = null;
            trDropCards.gameObject.SetActive(false);
        }
        else
        if (numPlayers == 3 && _dropCard01 != null && _dropCard02 != null)
        {
            _bDroppingCard = false;
            StartCoroutine(SendDoHod(_dropCard01._type.ToString() + "," + _dropCard02._type.ToString()));
            _selMyCard = null;
            trDropCards.gameObject.SetActive(false);
        }
        else
        if (numPlayers == 4 && _dropCard01 != null && _dropCard02 != null && _dropCard03 != null)
        {
            _bDroppingCard = false;
            StartCoroutine(SendDoHod(_dropCard01._type.ToString() + "," + _dropCard02._type.ToString() + "," + _dropCard03._type.ToString()));
            _selMyCard = null;
            trDropCards.gameObject.SetActive(false);
        }
    }

    //раздаем начальные карты
    private IEnumerator HandingOut(float startDelay, int numCards, Transform trFrom, bool last)
    {
        // Deals numCards rounds from trFrom. In round r, seat p (counted from 1) gets card r times
        // numPlayers plus p minus 1 and starts moving 0.2 times r seconds later; two seats and
        // three rounds deal cards 0-1 at 0 s, 2-3 at 0.2 s and 4-5 at 0.4 s. bLast marks only the
        // final seat's card in the final round, and only when last is true.
        yield return new WaitForSeconds(startDelay);
        _bEndChain = false;
        Transform[] trs = new Transform[numPlayers];
        trs[0] = GetTr(1);
        trs[1] = GetTr(2);
        if (numPlayers > 2)
        {
            trs[2] = GetTr(3);
        }
        if (numPlayers == 4)
        {
            trs[3] = GetTr(4);
        }
        SoundManager.Instance.PlaySound(_gGUI.clips[0]);
        Card[] cards = trFrom.GetComponentsInChildren<Card>();
        int numCard = 0;
        float delay = 0f;
        int index = 1;
        //раздаем
        for (var i = 0; i < numCards; i++)
        {
            int length = 1;
            for (int pl = 0; pl < numPlayers; pl++)
            {
                Transform tr = trs[pl];
                bool isMy = currPlayer == (pl + 1) ? true : false;
                bool bLast = last && length == trs.Length && index == numCards ? true : false;
                StartCoroutine(StartCards(tr, cards[numCard],delay, isMy, bLast));
                numCard++;
                length++;
            }
            delay += 0.2f;
            index++;
        }
    }

    //сбрасываем карту на игровой стол
    private IEnumerator TakeCardBack(Card card, int posPl)
    {
        // Returns a rejected card to seat posPl. Clicks pause for 0.55 s, and after 0.3 s the card
        // goes back to its saved oldPos and oldRot and is counted off the table. It takes the
        // frame's scale for an opponent, or full size for the local seat.
        nextTimerHit = Time.time + 0.55f;
        yield return new WaitForSeconds(0.3f);
        if (card == null)
        {
            yield break;
        }
        SoundManager.Instance.PlaySound02(_gGUI.clips[1]);
        _numCardsCenter--;
        Transform tr = GetTr(posPl);
        bool isMy = posPl == currPlayer ? true : false;
        card.tr.parent = tr;
        DOTween.Kill(card.tr);
        card.tr.DOLocalMove(card.oldPos, 0.25f);
        card.tr.DOScale(!isMy ? tr.localScale : vOne, 0.2f);
        card.tr.DOLocalRotate(card.oldRot, 0.2f);
        _selMyCard = null;
    }

    //цепочка раздачи карт
    private IEnumerator StartCards(Transform tr, Card card, float delay, bool bMy, bool last)
    {
        // Moves a dealt card into its seat after delay, scaled to the frame's scale for opponents
        // and to one for the local seat. Every card except the one flagged last calls EndChain
        // when its scale tween finishes.
        yield return new WaitForSeconds(delay);
        card.tr.parent = tr;
        card.tr.DOLocalMove(vYOne, 0.5f);
        if (last)
        {
            card.tr.DOScale(!bMy ? tr.localScale : vOne, 0.5f);
        }
        else
        {
            card.tr.DOScale(!bMy ? tr.localScale : vOne, 0.5f).OnComplete(EndChain);
        }
    }

    private IEnumerator MoveCardToPlayer(Transform tr, Card card, float delay, bool bMy, bool last)
    {
        // The card is reparented after delay, and its sequence then waits delay again, so a card
        // given delay 0.4 starts moving at 0.8 s. Only the card flagged last calls EndChain at the
        // end of its sequence.
        yield return new WaitForSeconds(delay);
        card.tr.parent = tr;
        Sequence seq = DOTween.Sequence();
        seq.AppendInterval(delay)
            .Append(card.tr.DOLocalMove(vYOne, 0.5f))
            .Append(card.tr.DOScale(!bMy ? tr.localScale : vOne, 0.5f));
        if (last)
        {
            seq.OnComplete(EndChain);
        }
    }

    //создаем последовательность выкладывания карт
    private IEnumerator LayOutCardsDelay(float delayTime, int posPl, bool last)
    {
        // Lets a caller re-lay a hand after other tweens have already started.
        yield return new WaitForSeconds(delayTime);
        LayOutCards(posPl, last);
    }

    //размещение карт за столом
    private float LayOutCards(int posPl, bool last)
    {
        // Lays a seat's cards onto the slots of the frame's "sort" template chosen by card count;
        // seven cards use sort/7 and its slots "1" to "7". Each card keeps its z rotation, so its
        // face state survives, and takes the slot's y angle.
        Transform trMyPos = posPl == 1 ? _pos01Pl : _pos02Pl;
        if (posPl == 3)
        {
            trMyPos = _pos03Pl;
        }
        else
        if (posPl == 4)
        {
            trMyPos = _pos04Pl;
        }
        Transform trMy = GetTr(posPl);
        Card[] cards = trMy.GetComponentsInChildren<Card>();
        Transform trSort = trMyPos.FindChild("sort").FindChild(cards.Length.ToString());
        int index = 1;
        float delay = 0f;
        if (posPl == currPlayer)
        {
            // The local hand is sorted with _deck.SortingCards first, and the selection is
            // dropped.
            List<Card> lstCards = new List<Card>();
            foreach (Card card in cards)
            {
                lstCards.Add(card);
            }
            _deck.SortingCards(lstCards, 0, lstCards.Count - 1);
            _selMyCard = null;
            for (int i = 0; i < lstCards.Count; i++)
            {
                Card card = lstCards[i];
                bool bLast = index == cards.Length && last ? true : false;
                Transform posCard = trSort.FindChild(index.ToString());
                if (bLast)
                {
                    card.tr.DOLocalRotate(new Vector3(0, posCard.localEulerAngles.y, card.tr.localEulerAngles.z), 0.2f);
                    card.tr.DOLocalMove(posCard.localPosition, 0.2f).OnComplete(EndChain);
                }
                else
                {
                    card.tr.DOLocalRotate(new Vector3(0, posCard.localEulerAngles.y, card.tr.localEulerAngles.z), 0.2f);
                    card.tr.DOLocalMove(posCard.localPosition, 0.2f);
                }
                delay += 0.1f;
                index++;
            }
            // When last is set, an empty hand still calls EndChain, so code waiting on it is
            // released.
            if (lstCards.Count == 0 && last)
            {
                EndChain();
            }
            cards = null;
            lstCards.Clear();
            lstCards = null;
        }
        else
        {
            for (int i = 0; i < cards.Length; i++)
            {
                Card card = cards[i];
                bool bLast = index == cards.Length && last ? true : false;
                Transform posCard = trSort.FindChild(index.ToString());
                if (bLast)
                {
                    card.tr.DOLocalMove(posCard.localPosition, 0.2f);
                    card.tr.DOLocalRotate(new Vector3(0, posCard.localEulerAngles.y, card.tr.localEulerAngles.z), 0.3f).OnComplete(EndChain);
                }
                else
                {
                    card.tr.DOLocalMove(posCard.localPosition, 0.2f);
                    card.tr.DOLocalRotate(new Vector3(0, posCard.localEulerAngles.y, card.tr.localEulerAngles.z), 0.3f);
                }
                delay += 0.1f;
                index++;
            }
            if (cards.Length == 0 && last)
            {
                EndChain();
            }
            cards = null;
        }
        // Returns an estimate of 0.1 s per card plus 0.3 s; seven cards give 1.0 s.
        return (delay + 0.3f);
    }

    //переносим оставшиеся карты в колоду
    private IEnumerator MoveLeftToColoda(float delayTime)
    {
        // Moves every card still on _posCenter into the pile's "all" child and slides each one to
        // x = z = 0 at its current height, so the stack order stays. Only the last card's tween
        // calls EndChain.
        yield return new WaitForSeconds(delayTime);
        Card[] leftCards = _posCenter.GetComponentsInChildren<Card>();
        for (int i = 0; i < leftCards.Length; i++)
        {
            leftCards[i].tr.parent = _posKoloda.FindChild("all");
        }
        int index = 1;
        int max = leftCards.Length;
        foreach (Card card in leftCards)
        {
            Sequence seq = DOTween.Sequence();
            seq.Append(card.tr.DOLocalMove(new Vector3(0, card.tr.localPosition.y, 0), 0.4f));
            if (index == max)
            {
                seq.OnComplete(EndChain);
            }
            index++;
        }
        leftCards = null;
    }

    //показываем козырную карту
    private IEnumerator ShowTrump(float delayTime)
    {
        // Finds the card named by strTrump, swaps its face onto the first card in the pile, moves
        // that card to the pile's "trump" child and turns it to (0, 270, 180). strTrump is then
        // replaced by that card's GetTrumpForServer value.
        yield return new WaitForSeconds(delayTime);
        
        //ищем карту на столе и переносим
        BaseGame.FindFrom from = BaseGame.FindFrom.No;
        Card needCard = FindCard(strTrump, ref from);

        //находим последнюю карту в колоде и генерируем на нее стол
        Card[] leftCards = _posKoloda.FindChild("all").GetComponentsInChildren<Card>();
        SwappingCards(leftCards[0], needCard);

        Transform trTrump = _posKoloda.FindChild("trump");
        leftCards[0].tr.parent = trTrump;
        Sequence seq = DOTween.Sequence();
        seq.Append(leftCards[0].tr.DOLocalMove(vZero, 0.2f))
            .Append(leftCards[0].tr.DOLocalRotate(new Vector3(0, 270, 180), 0.3f))
            .OnComplete(EndChain);
        
        leftCards[0].bShow = true;
        strTrump = leftCards[0].GetTrumpForServer();
        leftCards = null;
    }

    private string GetParentName(Card card)
    {
        // Returns the grandparent's name when there is one, otherwise the parent's. A hand card
        // under "all" gives its frame name, such as "pl01"; a card directly under the root centre
        // gives "posCenter".
        string parentName = string.Empty;
        if (card.tr.parent.transform.parent != null)
        {
            parentName = card.tr.parent.transform.parent.name;
        }
        else
        if (card.tr.parent != null)
        {
            parentName = card.tr.parent.name;
        }
        return parentName;
    }

    //меняем карту на карту стола
    private void SwapMyCards(Transform toMy, string crdName)
    {
        // Puts the named card into the hand under toMy. The centre, the pile and the seat frames
        // are searched in that order, and the first match wins; frames for seats 3 and 4 are
        // searched only when those seats exist. A card already in the target frame only loses its
        // placeholder flag; otherwise its face is swapped onto the last placeholder in the hand.
        Transform[] allTrans = new Transform[numPlayers + 2];
        allTrans[0] = _posCenter;
        allTrans[1] = _posKoloda;
        allTrans[2] = _pos01Pl;
        allTrans[3] = _pos02Pl;
        if (numPlayers > 2)
        {
            allTrans[4] = _pos03Pl;
        }
        if (numPlayers == 4)
        {
            allTrans[5] = _pos04Pl;
        }
        Card findCard = null;
        GlobalData.CARD card = ParseCard(crdName);
        foreach (Transform trFrom in allTrans)
        {
            Card[] cards = trFrom.GetComponentsInChildren<Card>();
            foreach (Card crd in cards)
            {
                if (crd._type == card)
                {
                    findCard = crd;
                    break;
                }
            }
            cards = null;
            if (findCard != null)
            {
                break;
            }
        }
        if (findCard == null)
        {
            _mManager.AddLogs("swapping is error on: " + crdName + " for:" + toMy.name);
            return;
        }
        //получаем статус карты
        string parentName = GetParentName(findCard);
        //если эта картам уже у нас, то просто меняем статус
        if (parentName == toMy.parent.name)
        {
            findCard.bBolvanka = false;
            return;
        }
        Card swapCard = GetBolvanka(toMy);
        if (findCard == null || swapCard == null)
        {
            if (findCard == null)
            {
                _mManager.AddLogs("findCard == null: swapCard=" + swapCard.name + " need card=" + crdName);
            }
            else
            if (swapCard == null)
            {
                _mManager.AddLogs("swapCard == null: findCard=" + findCard.name + " need card=" + crdName);
            }
        }
        SwappingCards(findCard, swapCard);
        swapCard.bBolvanka = false;
    }

    //меняем карты по параметрам
    private void SwappingCards(Card from, Card to)
    {
        // Swaps the identities of two card objects while each keeps its place: the "img" children
        // change parents, and _type, _suit, _cadrType and bShow are exchanged. Cards of equal type
        // need no change. A null argument is logged and nothing else happens.
        if (from == null || to == null)
        {
            if (_mManager != null)
            {
                _mManager.AddLogs("empy in swapping: " + 
                                  (from == null ? "from=null to:" + to._type.ToString() : "to=null from:" + from._type.ToString()));
            }
            else
            {
                Debug.Log("empy in swapping: " +
                                  (from == null ? "from=null to:" + to._type.ToString() : "to=null from:" + from._type.ToString()));
            }
            return;
        }
        if (from._type == to._type)
        {
            return;
        }
        Transform trImgFrom = from.tr.FindChild("img");
        Transform trImgTo = to.tr.FindChild("img");
        //сбрасываем родителей
        trImgFrom.SetParent(to.tr, false);
        trImgTo.SetParent(from.tr, false);
        //копируем
        GlobalData.CARD _type = from._type;
        GlobalData.CARD_SUIT _suit = from._suit;
        GlobalData.CARD_SIMPLE _cadrType = from._cadrType;
        bool _bShow = from.bShow;
        
        from._type = to._type;
        from._suit = to._suit;
        from._cadrType = to._cadrType;
        from.bShow = to.bShow;
        
        to._type = _type;
        to._suit = _suit;
        to._cadrType = _cadrType;
        to.bShow = _bShow;
    }

    //поиск карты по всей колоде
    private Card FindCard(string crdName, ref BaseGame.FindFrom from)
    {
        // Resolves a card code with ParseCard and then searches by type.
        GlobalData.CARD card = ParseCard(crdName);
        Card findCard = FindCard(card, ref from);
        return findCard;
    }

    private Card FindCard(GlobalData.CARD cardType, ref BaseGame.FindFrom from)
    {
        // Searches the centre first, then the pile, then each seat frame in seat order, and
        // reports through from where the first match was found; with two seats the third and
        // fourth frames are skipped. A card that is not found returns null and leaves from
        // unchanged.
        Transform[] allTrans = new Transform[numPlayers + 2];
        allTrans[0] = _posCenter;
        allTrans[1] = _posKoloda;
        allTrans[2] = _pos01Pl;
        allTrans[3] = _pos02Pl;
        if (numPlayers > 2)
        {
            allTrans[4] = _pos03Pl;
        }
        if (numPlayers == 4)
        {
            allTrans[5] = _pos04Pl;
        }
        Card findCard = null;
        int pls = 0;
        foreach (Transform trFrom in allTrans)
        {
            Card[] cards = trFrom.GetComponentsInChildren<Card>();
            if (cards != null)
            {
                for (int i = 0; i < cards.Length; i++)
                {
                    Card crd = cards[i];
                    if (crd._type == cardType)
                    {
                        findCard = crd;
                        // The index of the transform being searched maps to the location: 0 is the
                        // centre, 1 the pile, and 2 to 5 are seats 1 to 4.
                        from = pls == 0 ? BaseGame.FindFrom.Center : 
                               pls == 1 ? BaseGame.FindFrom.Koloda : 
                               pls == 2 ? BaseGame.FindFrom.Pl01 : 
                               pls == 3 ? BaseGame.FindFrom.Pl02 :
                               pls == 4 ? BaseGame.FindFrom.Pl03 : BaseGame.FindFrom.Pl04;
                        break;
                    }
                }
            }
            cards = null;
            pls++;
            if (findCard != null)
            {
                break;
            }
        }
        return findCard;
    }

    private Card GetBolvanka(Transform from)
    {
        // Scans the cards under from, starting with the last one, and returns the first still
        // flagged as a placeholder, or null when none is left.
        Card bolvanka = null;
        Card[] cards = from.GetComponentsInChildren<Card>();
        if (cards != null)
        {
            for (int i = cards.Length - 1; i > -1; i--)
            {
                Card crd = cards[i];
                if (crd.bBolvanka)
                {
                    bolvanka = crd;
                    break;
                }
            }
        }
        cards = null;
        return bolvanka;
    }

    private void EndChain()
    {
        // Called from tween callbacks and a few direct calls. It always sets _bEndChain, but
        // clears waitingStep only outside ChainHandingOut, so a deal in progress keeps WaitAnswer
        // paused.
        _bEndChain = true;
        if (!_bRestarting)
        {
            waitingStep = false;
        }
    }

    //трансформ игрока
    private Transform GetTr(int posPl)
    {
        // Returns a seat's "all" child, which holds the hand, using the same seat mapping as
        // SetMyTransform.
        Transform trPl = posPl == 1 ? _pos01Pl : _pos02Pl;
        if (posPl == 3)
        {
            trPl = _pos03Pl;
        }
        else
        if (posPl == 4)
        {
            trPl = _pos04Pl;
        }
        Transform trPos = trPl.FindChild("all");
        return trPos;
    }

    //отрисовываем карты в соответствии с игроками
    private void SetUsersPos()
    {
        // Passes each frame to GetPlayerPosOnCards with its seat number and the viewing seat (1
        // for a guest), then arranges the avatars around that seat.
        Transform[] trs = new Transform[numPlayers];
        trs[0] = _pos01Pl;
        trs[1] = _pos02Pl;
        if (numPlayers > 2)
        {
            trs[2] = _pos03Pl;
        }
        if (numPlayers == 4)
        {
            trs[3] = _pos04Pl;
        }

        int pos = 1;
        int currPos = isGuest ? 1 : currPlayer;
        foreach (Transform tr in trs)
        {
            GetPlayerPosOnCards(tr, pos, currPos, numPlayers);
            pos++;
        }
        SetAvasPos(currPos, numPlayers);
    }

    //устаналиваем игроков фиксированным на экране
    private void ScaleUsersPos()
    {
        // Desktop only. Each opponent frame is moved under its GUI avatar slot. The slot's screen
        // point from the GUI camera is nudged up to 10 px sideways and 50 px down, then projected
        // into the 3D camera at depth 3, and only x and z change. Every seat's stake child gets a
        // fixed offset, and its counter label is placed over it. Slots follow the same relative
        // rule as ShowPassOrPlayMsg, and the local frame itself is not moved.
        if (GlobalData.IsMobile)
        {
            return;
        }
        Transform[] trs = new Transform[numPlayers];
        trs[0] = _pos01Pl;
        trs[1] = _pos02Pl;
        if (numPlayers > 2)
        {
            trs[2] = _pos03Pl;
        }
        if (numPlayers == 4)
        {
            trs[3] = _pos04Pl;
        }

        GameObject _goUIRoot = GameObject.FindGameObjectWithTag("UI Root");
        Transform trAvaPoses = _goUIRoot.transform.FindChild("avaPoses");
        Transform trAvaPoses4 = trAvaPoses.FindChild("4");
        Transform trAvaPoses3 = trAvaPoses.FindChild("3");

        int pos = 1;
        int currPos = isGuest ? 1 : currPlayer;
        for (int i = 0; i < trs.Length; i++)
        {
            Transform tr = trs[i];
            if (numPlayers == 4 && currPos == 1)
            {
                if (pos == 2)
                {
                    Transform trPos = trAvaPoses4.FindChild("2");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x + 10, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.59f);
                    txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 3)
                {
                    Transform trPos = trAvaPoses4.FindChild("3");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
                    txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 4)
                {
                    Transform trPos = trAvaPoses4.FindChild("4");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x - 10, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
                    txtCount[3].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 1)
                {
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                    txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
            }
            else
            if (numPlayers == 4 && currPos == 2)
            {
                if (pos == 1)
                {
                    Transform trPos = trAvaPoses4.FindChild("4");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x - 10, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
                    txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 3)
                {
                    Transform trPos = trAvaPoses4.FindChild("2");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x + 10, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.59f);
                    txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 4)
                {
                    Transform trPos = trAvaPoses4.FindChild("3");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
                    txtCount[3].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 2)
                {
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                    txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
            }
            else
            if (numPlayers == 4 && currPos == 3)
            {
                if (pos == 1)
                {
                    Transform trPos = trAvaPoses4.FindChild("3");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
                    txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 2)
                {
                    Transform trPos = trAvaPoses4.FindChild("4");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x + 10, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
                    txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 4)
                {
                    Transform trPos = trAvaPoses4.FindChild("2");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x - 10, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.59f);
                    txtCount[3].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 3)
                {
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                    txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
            }
            else
            if (numPlayers == 4 && currPos == 4)
            {
                if (pos == 1)
                {
                    Transform trPos = trAvaPoses4.FindChild("2");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x - 10, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.59f);
                    txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 2)
                {
                    Transform trPos = trAvaPoses4.FindChild("3");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
                    txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 3)
                {
                    Transform trPos = trAvaPoses4.FindChild("4");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x + 10, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
                    txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 4)
                {
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                    txtCount[3].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
            }
            else
            if (numPlayers == 3 && currPos == 1)
            {
                if (pos == 2)
                {
                    Transform trPos = trAvaPoses3.FindChild("2");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x + 10, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(2.96f, -10f, 3.13f);
                    txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 3)
                {
                    Transform trPos = trAvaPoses3.FindChild("3");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x - 10, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.08f, -10f, 3.47f);
                    txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 1)
                {
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                    txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
            }
            else
            if (numPlayers == 3 && currPos == 2)
            {
                if (pos == 1)
                {
                    Transform trPos = trAvaPoses3.FindChild("3");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x - 10, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.71f, -10f, 3.59f);
                    txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 3)
                {
                    Transform trPos = trAvaPoses3.FindChild("2");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x + 10, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(3.17f, -10f, 3.59f);
                    txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 2)
                {
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                    txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
            }
            else
            if (numPlayers == 3 && currPos == 3)
            {
                if (pos == 1)
                {
                    Transform trPos = trAvaPoses3.FindChild("2");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x + 10, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(3.17f, -10f, 3.59f);
                    txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 2)
                {
                    Transform trPos = trAvaPoses3.FindChild("3");
                    Vector3 frombase = cameraGUI2d.WorldToScreenPoint(trPos.position);
                    Vector3 newPos = _camera.ScreenToWorldPoint(new Vector3(frombase.x - 10, frombase.y - 50, 3));
                    tr.position = new Vector3(newPos.x, tr.position.y, newPos.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.71f, -10f, 3.59f);
                    txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
                else
                if (pos == 3)
                {
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                    txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
            }
            pos++;
        }
        trs = null;
    }

    #endregion
}
