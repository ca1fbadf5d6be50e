/*
 * Runs the client side of a card table in Unity for two to four seats. It builds seat anchors, a
 * center pile, a discard point and a deck from prefabs, deals and animates cards with DOTween and
 * iTween, and handles mouse clicks on the local hand. Online, it posts forms to GlobalData.URL:
 * "init" to join, "do_wait" in a loop with the last applied move id to fetch new moves, and
 * "do_hod" to send this client's own move. ReadHod turns each fetched line into calls, discards,
 * card plays and trick pickups, and LoadState rebuilds a table from a saved state string when
 * watching or rejoining. Cards are mostly face-down placeholder objects that get a real face only
 * when a move names them: SwappingCards trades faces between two card objects. Animation chains
 * finish by calling EndChain, which sets the bEndChain and waitingStep flags that the polling and
 * dealing coroutines wait on, so moves are applied one after another.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Seats are numbered from 1 in every method here. GetTr, LayOutCards, ToStake, doStake and
/// SetMyTransform map seats 1, 3 and 4 to their own anchors and use seat 2's anchor for any other
/// number, while txtCount is indexed from 0.
/// </summary>
public class Preference : BaseGame
{
    /// <summary>
    /// Sent as the api_2 field of every form this class posts, next to api "games".
    /// </summary>
    private const int _idGame = 19;

    /// <summary>
    /// Instantiated once each by StartGame. Every seat prefab also gets a copy of _prefabSortCards
    /// named "sort", where LayOutCards finds its slots by path "sort/&lt;hand size&gt;/&lt;slot
    /// number&gt;".
    /// </summary>
    public GameObject _prefabPos01Player;
    public GameObject _prefabPos02Player;
    public GameObject _prefabPos03Player;
    public GameObject _prefabPos04Player;
    public GameObject _prefabPosCenter;
    public GameObject _prefabPosClearing;
    public GameObject _prefabDeck;
    public GameObject _prefabSortCards;

    /// <summary>
    /// Seat roots built from the prefabs above. Each seat keeps its hand under a child "all" (see
    /// GetTr) and its won tricks under a child "stake". _posCenter holds the undealt deck and the
    /// cards on the table; _posClear collects discarded cards.
    /// </summary>
    private Transform _pos01Pl;
    private Transform _pos02Pl;
    private Transform _pos03Pl;
    private Transform _pos04Pl;
    private Transform _posCenter;
    private Transform _posClear;
    private Deck _deck;

    /// <summary>
    /// Found once in Start under the "PreferenceUI" panel. The children of trStages are stake
    /// buttons named by their stake code, such as "9_s" or "m_m", plus a "txt" label; MarkState,
    /// NoPrikup and RestartGame switch those buttons on and off by name.
    /// </summary>
    private Transform trStages;
    private Transform trPasOrVist;
    /// <summary>
    /// The call marker under each avatar, filled in by MarkPlState and hidden again on each new
    /// deal.
    /// </summary>
    private Transform trPl01Trump;
    private Transform trPl02Trump;
    private Transform trPl03Trump;
    private Transform trPl04Trump;
    private Transform trDropCards;
    /// <summary>
    /// Four count labels, one per avatar, where element 0 belongs to seat 1; ScaleUsersPos moves
    /// each label next to its seat's stake pile.
    /// </summary>
    private UILabel[] txtCount;

    private MainManager _mManager;
    private int idMatch;
    /// <summary>
    /// numPlayers is 2, 3 or 4 and decides array sizes throughout. currPlayer is this client's
    /// seat: the server's answer in InitGameData, the matching id in ReloadGame, and -1 in
    /// RunGuest, so no seat comparison ever matches for a guest.
    /// </summary>
    public int numPlayers = 3;
    public int currPlayer = 1;
    /// <summary>
    /// Counted up by RestartGame; it picks the seat that sits out in a four-player deal and the
    /// start delay in ReadHod.
    /// </summary>
    private int numGames = 0;
    /// <summary>
    /// The body of the last do_wait response. A response equal to it is skipped, so the same batch
    /// of moves is not replayed twice.
    /// </summary>
    private string _lastStep;
    /// <summary>
    /// Id of the last move applied. It is sent as "lid" in each do_wait, and ReadHod ignores any
    /// line whose id is not larger. InitAsPlayer sets it to 0 so the whole game is fetched.
    /// </summary>
    private int _lid = -1;
    /// <summary>
    /// Set by SetMyTransform to this client's seat root; IsMyCard compares a card's grandparent
    /// name against it.
    /// </summary>
    private Transform _trMyPl;
    /// <summary>
    /// myGoing is set when the server names this seat as next, and a click can only throw a card
    /// while it is set. _playing keeps the WaitAnswer and SendDoHod loops alive and gates click
    /// handling; EndGame clears it.
    /// </summary>
    public bool myGoing;
    public bool _playing;

    /// <summary>
    /// _selMyCard is the card raised by a first click, and a second click on it throws it.
    /// _throwCard is the last card DoStep or DoStepShot put in the center, which SendDoHod later
    /// re-lays or takes back depending on the server's answer.
    /// </summary>
    private Card _selMyCard;
    private Card _throwCard;

    /// <summary>
    /// Discard mode after this seat has taken extra cards. Clicks then choose up to two cards for
    /// _dropCard01 and _dropCard02, and _dropRound alternates which of the two is replaced when a
    /// third card is clicked.
    /// </summary>
    private bool _bDroppingCard = false;
    private uint _dropRound;
    private Card _dropCard01;
    private Card _dropCard02;
    /// <summary>
    /// True when no animation chain is pending. Chains set it false when they start and EndChain
    /// sets it back; card plays in ReadHod and the deal in ChainHandingOut poll it before going on.
    /// </summary>
    private bool bEndChain = true;

    /// <summary>
    /// _bTryStakes is set by OnStakes so that a rejected do_hod reopens the stake panel instead of
    /// taking a card back.
    /// </summary>
    private bool _bTryStakes;
    /// <summary>
    /// This seat's last call as sent by the server. The pass-or-vist panel is offered only while it
    /// is "n_a" or "vist".
    /// </summary>
    private string _stakeMy = string.Empty;
    /// <summary>
    /// Stops the pass-or-vist panel from opening more than once per deal; RestartGame clears it.
    /// </summary>
    private bool _bShowPassOrVist;
    /// <summary>
    /// Toggled by NoPrikup; while set, OnStakes appends "-n" to the stake, and trNoPrikupList
    /// remembers exactly the buttons the toggle hid so they can be restored.
    /// </summary>
    private bool _bNoPrikup = false;
    private List<Transform> trNoPrikupList = new List<Transform>();
    /// <summary>
    /// True while ChainHandingOut deals, so that EndChain calls from the deal animations leave
    /// waitingStep set.
    /// </summary>
    private bool _bRestarting;

    /// <summary>
    /// Earliest Time.time at which another click is handled. Input.GetButton stays true on every
    /// frame a button is held, so without this one press would act on many frames.
    /// </summary>
    private float nextTimerHit;
    private RaycastHit hInfo;
    private Camera cameraGUI2d;
    public List<GameObject> _allObjects;
    /// <summary>
    /// Number of cards played to the center in the current trick. DoStepShot offsets each new card
    /// by it, TakeCardBack lowers it, and doStake resets it to 0.
    /// </summary>
    private int _numCardsCenter;

    /// <summary>
    /// Local offsets inside _posCenter where a played card lands. DoStep picks one by table size
    /// and by the seat's place around the table.
    /// </summary>
    private Vector3 v06 = new Vector3(0, 0, 0.6f);
    private Vector3 v9 = new Vector3(0, 0, 8f);
    private Vector3 v_47 = new Vector3(0, 0, -4.7f);
    private Vector3 v_68 = new Vector3(0, 0, -6.8f);
    private Vector3 v_496 = new Vector3(-6.4f, 0, 1.03f);
    private Vector3 v496 = new Vector3(6.4f, 0, 1.03f);
    private Vector3 v_751 = new Vector3(-7.51f, 0, -0.91f);
    private Vector3 vZ1 = new Vector3(0, 0, 1f);
    /// <summary>
    /// Set when a start_game line arrives. WaitAnswer holds back further lines while it is true, so
    /// no move is applied before the new deal exists. It is cleared by EndChain outside a deal, or
    /// at once by RestartGame for guests.
    /// </summary>
    private bool waitingStep = false;

    #region Start and exit

    /// <summary>
    /// Looks up the managers and UI first, since every later path uses trStages, the trump markers
    /// and txtCount. With no object tagged "MainManager" a demo table runs with no server;
    /// otherwise enterStatus chooses how this client joins.
    /// </summary>
    private void Start()
    {
        // The scene object is renamed to "_" plus the class name, here "_Preference".
        name = "_" + this.GetType().Name;

        GameObject goMM = GameObject.FindGameObjectWithTag("MainManager");
        if (goMM != null) _mManager = goMM.GetComponent<MainManager>();

        // _gGUI is looked up here only when no one has set it yet, and in either case the GUI gets
        // this object as its current game.
        if (_gGUI == null)
        {
            GameObject goGUI = GameObject.FindGameObjectWithTag("GUI");
            _gGUI = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
        }
        _gGUI._currGame = this;

        GameObject goPreferenceUI = GameObject.FindGameObjectWithTag("panelGames");
        if (goPreferenceUI != null)
        {
            Transform trPref = goPreferenceUI.transform.FindChild("PreferenceUI");
            trPref.gameObject.SetActive(true);
            trStages = trPref.FindChild("Stages");
            trPasOrVist = trPref.FindChild("PasOrVist");
            trDropCards = trPref.FindChild("btnDropCards");

            trPl01Trump = _gGUI.trAva_01.FindChild("trump");
            trPl02Trump = _gGUI.trAva_02.FindChild("trump");
            trPl03Trump = _gGUI.trAva_03.FindChild("trump");
            trPl04Trump = _gGUI.trAva_04.FindChild("trump");

            // Element i of txtCount is the "txtCount" label of avatar i + 1.
            txtCount = new UILabel[4];
            txtCount[0] = _gGUI.trAva_01.FindChild("txtCount").GetComponent<UILabel>();
            txtCount[1] = _gGUI.trAva_02.FindChild("txtCount").GetComponent<UILabel>();
            txtCount[2] = _gGUI.trAva_03.FindChild("txtCount").GetComponent<UILabel>();
            txtCount[3] = _gGUI.trAva_04.FindChild("txtCount").GetComponent<UILabel>();
        }

        // локальная игра
        if (goMM == null)
        {
            // Demo path: all seats get a fixed ten-card hand. After 5.5 seconds the two cards left
            // in the center slide aside, and after 6 seconds the stake panel opens.
            StartGame();
            _playing = true;
            GlobalData.game_3d_click = true;
            myGoing = true;
            SetViewCamera();
            SetUsersPos();

            string[] cards = new string[] { "c_7", "c_8", "c_9", "c_10", "c_k", "c_a", "c_j", "c_q", "d_7", "d_8" };
            StartCoroutine(ChainHandingOut(cards, 0));
            StartCoroutine(Move2cards(5.5f, new string[] { "h_7", "h_8" }));
            StartCoroutine(ShowStakes(6f));// bedding for me
        }

        // online
        if (_mManager != null)
        {
            // Player sends init and waits for a seat. Guest watches from the saved state in
            // _strStartState. History replays every move of a game. Restore rebuilds a running
            // game and then continues as Player.
            if (enterStatus == ENTER_STATUS.Player)
                StartCoroutine(InitGameData(0.1f));
            else if (enterStatus == ENTER_STATUS.Guest)
                RunGuest();
            else if (enterStatus == ENTER_STATUS.History)
                InitAsPlayer();
            else if (enterStatus == ENTER_STATUS.Restore)
                ReloadGame();
        }

        HidePreloader();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Replays a whole game. The first '|' field of _strStartState lists the player count and then
    /// the ids; currPlayer becomes the position of GlobalData.playerId in that list and stays 1 if
    /// it is absent. For example, with "3,15,27,42" and playerId 27, numPlayers is 3 and currPlayer
    /// is 2. The table is still drawn from seat 1, and clicks are switched off.
    /// </summary>
    private void InitAsPlayer()
    {
        string[] arraySt = _strStartState.Split(new char[] { '|' } );
        string[] usersId = arraySt[0].Split(new char[] { ',' } );
        numPlayers = int.Parse(usersId[0]);
        currPlayer = 1;
        for (int i = 1; i < usersId.Length; i++)
        {
            int iD = int.Parse(usersId[i]);
            if (iD == GlobalData.playerId)
            {
                currPlayer = i;
                break;
            }
        }
        _gGUI.SetMySelf(1, numPlayers);
        for (int i = 1; i < numPlayers + 1; i++) _gGUI.GetUserInfo(i);

        _gGUI.HideLeftAvas(numPlayers);
        SetAvasPos(1, numPlayers);
        _gGUI.InitCounts(numPlayers);
        _gGUI.ChangeTipOnExit();
        // Starting from move id 0 means the next do_wait returns the game's moves from the
        // beginning.
        _lid = 0;
        GlobalData.game_3d_click = false;

        StartCoroutine(ReadAllSteps());
    }

    /// <summary>
    /// Sends one do_wait for game GlobalData.game_ss_idnt with lid 0. The reply replaces
    /// _strStartState and is replayed by StepByStep. On a network error the error is only logged
    /// and nothing is replayed.
    /// </summary>
    IEnumerator ReadAllSteps()
    {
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

    /// <summary>
    /// Replays one line every 1.5 seconds, starting each ReadHod as its own coroutine without
    /// waiting for it to finish. After a start_game line it waits 3 more seconds and forces
    /// bEndChain true, so the card plays that follow are not left waiting on a deal animation.
    /// </summary>
    IEnumerator StepByStep()
    {
        yield return new WaitForSeconds(1f);
        string[] strList = _strStartState.Split(new char[] { '\n' });
        for (int i = 0; i < strList.Length; i++)
        {
            StartCoroutine(ReadHod(strList[i]));
            yield return new WaitForSeconds(1.5f);
            if (strList[i].Contains("start_game"))
            {
                yield return new WaitForSeconds(3f);
                bEndChain = true;
            }
        }
    }

    /// <summary>
    /// Watching without a seat. currPlayer is -1, the table is drawn from seat 1, and clicks stay
    /// off.
    /// </summary>
    private void RunGuest()
    {
        GlobalData.game_3d_click = false;
        idMatch = GlobalData.game_ss_idnt;
        currPlayer = -1;
        _gGUI.ChangeTipOnExit();

        string[] arrayStart = _strStartState.Split(new char[] { '|' });
        string[] usersIdStr = arrayStart[0].Split(new char[] { ',' });
        numPlayers = int.Parse(usersIdStr[0]);
        _gGUI.SetNumPlayers(numPlayers);

        // The last comma field of the first '|' field is the seat that moves next.
        int idNextPl = int.Parse(usersIdStr[usersIdStr.Length - 1]);

        SendNextPlToGUI(idNextPl);

        for (int i = 1; i < numPlayers + 1; i++) _gGUI.GetUserInfo(i);

        _gGUI.HideLeftAvas(numPlayers);

        SetAvasPos(1, numPlayers);

        StartGame();
        SetViewCamera();

        // The fourth '|' field holds the counts separated by ';', and they are joined again with
        // ','. For example "10;-5;0" becomes "10,-5,0".
        string[] strCounts = arrayStart[3].Split(new char[] { ';' });
        string strCounter = string.Empty;
        for (int i = 0; i < strCounts.Length; i++)
        {
            strCounter += strCounts[i];
            strCounter += ((i < (strCounts.Length - 1)) ? "," : string.Empty);
        }
        _gGUI.InitCounts(numPlayers, strCounter);

        // LoadState rebuilds the table and then starts polling by itself.
        StartCoroutine(LoadState(_strStartState));

        _playing = true;
        bEndChain = true;
    }

    /// <summary>
    /// Rebuilds a table from a state string. Field 2 of the '|' fields is the last move id, and
    /// field 4 holds ';' groups. Group 0 is "phase,…", and groups 1 and up list cards by seat.
    /// Phase "1" holds stake then seat. Phases "2", "3" and "4" hold seat then stake. Hands are
    /// rebuilt only by card count from face-down center cards; only this client's hand gets faces,
    /// at the end through SetMyCards.
    /// </summary>
    IEnumerator LoadState(string strState)
    {
        string[] arraySt = strState.Split(new char[] { '|' });
        // Later polling continues after the saved state's last move.
        _lid = int.Parse(arraySt[2]);
        string[] strCards = arraySt[4].Split(new char[] { ';' });

        string[] strInfo = strCards[0].Split(new char[] { ',' });
        if (strInfo[0] == "1")
        {
            if (strInfo[1].Length > 0)
            {
                int toPl = int.Parse(strInfo[2]);
                MarkPlState(strInfo[1], toPl);
            }

            for (int i = 1; i < numPlayers + 1; i++)
            {
                Transform trPos = GetTr(i);
                // The center is read again for each seat because the cards moved for earlier seats
                // have left it; only the number of names in the group matters here.
                Card[] buff = _posCenter.GetComponentsInChildren<Card>();
                string[] strCardsPl = strCards[i].Split(new char[] { ',' });
                for (int j = 0; j < strCardsPl.Length; j++)
                {
                    buff[j].tr.parent = trPos;
                    buff[j].tr.localPosition = new Vector3(0, 1f, 0);
                }
                buff = null;
                LayOutCards(i, false);
            }

            // The talon is not handed out yet in this phase, so after a second the two cards still
            // at the center slide aside.
            yield return new WaitForSeconds(1f);
            StartCoroutine(Move2cards(0, new string[] { "n_a", "n_a" }));
        }

        if (strInfo[0] == "2" || strInfo[0] == "3")
        {
            int toPl = int.Parse(strInfo[1]);
            MarkPlState(strInfo[2], toPl);

            for (int i = 1; i < numPlayers + 1; i++)
            {
                Transform trPos = GetTr(i);
                Card[] buff = _posCenter.GetComponentsInChildren<Card>();
                string[] strCardsPl = strCards[i].Split(new char[] { ',' });
                for (int j = 0; j < strCardsPl.Length; j++)
                {
                    buff[j].tr.parent = trPos;
                    buff[j].tr.localPosition = new Vector3(0, 1f, 0);
                }
                buff = null;
                LayOutCards(i, false);
            }

            yield return new WaitForSeconds(1f);
            // In these phases the cards still at the center are not on the table, so they go to
            // the discard pile.
            DropCardsFrom(_posCenter.gameObject);
        }

        if (strInfo[0] == "4")
        {
            int toPl = int.Parse(strInfo[1]);
            MarkPlState(strInfo[2], toPl);

            for (int i = 1; i < numPlayers + 1; i++)
            {
                Transform trPos = GetTr(i);
                Card[] buff = _posCenter.GetComponentsInChildren<Card>();
                // In phase 4, group 1 holds the cards on the table, so the hand of seat i is group
                // i + 1.
                string[] strCardsPl = strCards[i + 1].Split(new char[] { ',' });
                for (int j = 0; j < strCardsPl.Length; j++)
                {
                    buff[j].tr.parent = trPos;
                    buff[j].tr.localPosition = new Vector3(0, 1f, 0);
                }
                buff = null;
                LayOutCards(i, false);
            }

            yield return new WaitForSeconds(1f);

            // Seat i's won tricks are in group i + 5, and each trick takes numPlayers cards from
            // the center. For example, with 3 players, 6 names in group 6 make 2 tricks: objects
            // "6" and "7", 3 cards each, both handed to doStake(1, …).
            for (int i = 1; i < numPlayers + 1; i++)
            {
                int idx = i + 5;
                if (strCards[idx].Length > 0)
                {
                    string[] strCardsPl = strCards[idx].Split(new char[] { ',' });
                    int numStake = strCardsPl.Length / numPlayers;
                    for (int s = 0; s < numStake; s++)
                    {
                        Card[] buff = _posCenter.GetComponentsInChildren<Card>();
                        GameObject goStake = new GameObject((idx + s).ToString());
                        for (int j = 0; j < numPlayers; j++)
                        {
                            buff[j].tr.parent = goStake.transform;
                        }
                        doStake(i, goStake);
                    }
                }
            }

            // Cards on the table: all center cards are first parked under a temporary object that
            // FindCard does not search. For each named card, the real card is found in the hands
            // or the discard pile, its face goes onto the next parked card, and that card is
            // placed with DoStepShot. The rest go back to the center.
            if (strCards[1].Length > 0)
            {
                yield return new WaitForSeconds(1f);
                GameObject goLeft = new GameObject("left");
                Card[] buff = _posCenter.GetComponentsInChildren<Card>();
                for (int j = 0; j < buff.Length; j++)
                    buff[j].tr.parent = goLeft.transform;

                int indexLeft = 0;
                string[] strCardsOnTable = strCards[1].Split(new char[] { ',' });
                foreach (string strCard in strCardsOnTable)
                {
                    FindFrom from = FindFrom.No;
                    Card needCard = FindCard(strCard, ref from);
                    if (needCard != null)
                    {
                        Card card = buff[indexLeft];
                        indexLeft++;
                        SwappingCards(card, needCard);
                        card.tr.parent = _posCenter;
                        DoStepShot(card, currPlayer);
                    }
                }

                buff = goLeft.transform.GetComponentsInChildren<Card>();
                for (int j = 0; j < buff.Length; j++)
                    buff[j].tr.parent = _posCenter;
                DestroyObject(goLeft);
            }

            // Center cards that are still face-down are not on the table, so they are moved to a
            // temporary object and discarded.
            GameObject goClear = new GameObject("goClear");
            Card[] cards = _posCenter.GetComponentsInChildren<Card>();
            for (int j = 0; j < cards.Length; j++)
                if (!cards[j].bShow)
                    cards[j].tr.parent = goClear.transform;

            DropCardsFrom(goClear);
        }

        // Our own hand gets its faces: group i+1 in play (phase 4), group i before.
        if (currPlayer > 0)
        {
            SetMyCards(strCards[strInfo[0] == "4" ? currPlayer + 1 : currPlayer].Split(new char[] { ',' }), currPlayer);
            StartCoroutine(ShowMyCards(0f, currPlayer));
        }

        // Polling starts once the table is rebuilt, so that later moves find their cards.
        StartCoroutine(WaitAnswer(1f));
        yield return null;
    }

    /// <summary>
    /// Rejoins a running game as a player. This client's seat is the position of _mManager._myId in
    /// the id list, and the last list entry, the seat to move, is left out of that search. myGoing
    /// is set when that seat is this client's. Finally enterStatus becomes Player, so code after
    /// this treats the client as seated.
    /// </summary>
    private void ReloadGame()
    {
        string[] arrayStart = _strStartState.Split(new char[] { '|' });
        string[] usersIdStr = arrayStart[0].Split(new char[] { ',' });
        numPlayers = int.Parse(usersIdStr[0]);
        _gGUI.SetNumPlayers(numPlayers);

        // If the id is not found, currPlayer keeps its earlier value.
        for (int i = 1; i < usersIdStr.Length - 1; i++)
        {
            if (_mManager._myId == int.Parse(usersIdStr[i]))
            {
                currPlayer = i;
                break;
            }
        }

        idMatch = GlobalData.game_ss_idnt;
        GlobalData.game_u = currPlayer;
        GlobalData.game_numPls = numPlayers;

        _gGUI.SetNumPlayers(numPlayers);
        _gGUI.SetMySelf(currPlayer, numPlayers);

        for (int i = 1; i < usersIdStr.Length - 1; i++)
            _gGUI.LoadUserInfo(int.Parse(usersIdStr[i]), i);

        _gGUI.HideLeftAvas(numPlayers);

        string[] strCounts = arrayStart[3].Split(new char[] { ';' });
        string strCounter = string.Empty;
        for (int i = 0; i < strCounts.Length; i++)
        {
            strCounter += strCounts[i];
            strCounter += ((i < (strCounts.Length - 1)) ? "," : string.Empty);
        }
        _gGUI.InitCounts(numPlayers, strCounter);

        int idNextPl = int.Parse(usersIdStr[usersIdStr.Length - 1]);
        SendNextPlToGUI(idNextPl);
        // Compares a seat number with the last list entry, which SendNextPlToGUI also reads as a
        // seat.
        myGoing = currPlayer == idNextPl;

        StartGame();
        SetViewCamera();
        StartCoroutine(LoadState(_strStartState));

        _playing = true;
        bEndChain = true;
        GlobalData.game_3d_click = true;
        enterStatus = ENTER_STATUS.Player;
    }

    /// <summary>
    /// Joins a game after waitTime. A reply longer than 3 characters is read as
    /// "seat;match;players". For example "2;5012;3" gives currPlayer 2, idMatch 5012 and numPlayers
    /// 3. A shorter reply or an error is only logged and nothing starts. The table itself is built
    /// later, when the start_game move reaches RestartGame.
    /// </summary>
    IEnumerator InitGameData(float waitTime)
    {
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
                string[] answer = wwwData.text.Split(new char[] { ';' });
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

                // Polling starts before the GUI is set up and keeps running as long as _playing is
                // true.
                StartCoroutine(WaitAnswer(1f));

                GameObject goGUI = GameObject.FindGameObjectWithTag("GUI");
                if (goGUI != null)
                {
                    GameGuiBase gameGui = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
                    gameGui.SetMySelf(currPlayer, numPlayers);
                    for (int i = 1; i < numPlayers + 1; i++) gameGui.GetUserInfo(i);
                    gameGui.InitCounts(numPlayers);
                    gameGui.HideLeftAvas(numPlayers);
                }
            }
        }
        wwwData.Dispose();
    }

    /// <summary>
    /// Polls do_wait every waitTime seconds for moves after _lid. A reply may hold several moves,
    /// one per line. They are applied one second apart, and each waits while waitingStep is set, so
    /// a new deal is laid out before the moves after it. The next request is sent only after the
    /// whole batch is handled.
    /// </summary>
    IEnumerator WaitAnswer(float waitTime)
    {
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
                // Replies of 3 characters or fewer, and replies equal to the previous one, are
                // skipped.
                if (wwwData.text.Length > 3 && wwwData.text != _lastStep)
                {
                    _lastStep = wwwData.text;
                    _mManager.AddLogs("do_wait:" + wwwData.text);

                    string[] strList = _lastStep.Split(new char[] { '\n' });
                    foreach (var strData in strList)
                    {
                        StartCoroutine(ReadHod(strData));
                        yield return new WaitForSeconds(1f);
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
    /// Sends one move, such as a card type, a stake or two discarded card types. Clicks are off
    /// while it runs. It resends every second while the request fails or the reply is empty, and
    /// stops once any text comes back. Offline it does nothing.
    /// </summary>
    IEnumerator SendDoHod(string strHod)
    {
        if (_mManager == null) yield break;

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
                    // "ok" accepts the move: a thrown card stays in the center and the rest of the
                    // hand is laid out again.
                    if (wwwData.text == "ok")
                    {
                        if (_throwCard != null)
                        {
                            StartCoroutine(LayOutCardsDelay(0.2f, currPlayer, true));
                            _throwCard = null;
                        }
                    }
                    else
                    {
                        // Any other text rejects the move. A rejected stake reopens the stake
                        // panel, a rejected card is returned to the hand, and this seat may move
                        // again.
                        if (_bTryStakes)
                        {
                            _bTryStakes = false;
                            StartCoroutine(ShowStakes(0f));
                        }
                        else
                        {
                            StartCoroutine(TakeCardBack(_throwCard, currPlayer));
                            _throwCard = null; // for next dropping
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

        // Clicks come back on when the loop ends, whether by a reply or because _playing was
        // cleared.
        GlobalData.game_3d_click = true;
    }

    /// <summary>
    /// Applies one move line "id;seat;move;next seat". For example "57;2;hod,4,h_9;3" is move 57,
    /// where seat 2 plays h_9 and seat 3 moves next. Seat 0 carries game events: start_game, chet,
    /// chet_end, end_game. Other seats send dop_cards, not_cards or "hod,&lt;kind&gt;,…" with kinds
    /// 1 to 5. At the end, if the next seat is this client's, it opens the stake panel or the
    /// pass-or-vist panel, or allows a card throw.
    /// </summary>
    IEnumerator ReadHod(string strData)
    {
        string[] answer = strData.Split(new char[] { ';' });
        int getLid = int.Parse(answer[0]);
        // Lines that are already applied or out of order are logged and dropped, so a repeated
        // batch changes nothing.
        if (getLid <= _lid)
        {
            _mManager.AddLogs("!lids!: getLid=" + getLid + " _lid=" + _lid);
            yield break;
        }
        _lid = getLid;

        int numPlayer = int.Parse(answer[1]);
        int nextPl = int.Parse(answer[3]);
        bool bShowStakes = false;
        bool bShowPassOrVist = false;

        // The GUI learns the next seat before the move is applied.
        SendNextPlToGUI(nextPl);

        if (numPlayer == 0)
        {
            string[] strHod = answer[2].Split(new char[] { ',' });
            if (strHod[0] == "start_game") // restarting
            {
                // The flag is set before the wait so that WaitAnswer holds later lines until the
                // new deal has been dealt.
                waitingStep = true;
                // For the first deal, or when isPlayer is set, the wait is 3 seconds for guests
                // and 0 for others; for later deals it is always 3 seconds.
                yield return new WaitForSeconds((numGames == 0 || isPlayer) ? (isGuest ? 3f : 0f) : 3f);
                RestartGame(nextPl, answer[2]); // restarting
                yield break;
            }
            else if (strHod[0] == "chet" || strHod[0] == "chet_end") // count
            {
                // Joins the fields after the tag with commas, e.g. "chet,10,-5,0" gives "10,-5,0".
                // Plain chet goes to SendToGuiChet; chet_end goes to GameStatusCounts.
                string strCount = string.Empty;
                for (int i = 1; i < strHod.Length; i++)
                {
                    strCount += strHod[i];
                    strCount += ((i < (strHod.Length - 1)) ? "," : string.Empty);
                }
                if (strHod[0] == "chet")
                    SendToGuiChet(strCount, true);
                else
                    _gGUI.GameStatusCounts(strCount);
            }
            else if (strHod[0] == "end_game") // end game
            {
                int statusGame = int.Parse(strHod[1]); // 1=рассыпал⁄2=сгорел⁄3=пуля нормал⁄4=пуля мизер⁄5=пуля вист⁄6=пуля нормал_ошибка⁄7=пуля мизер_ошибка⁄8=пуля вист_ошибка
                _gGUI.GameStatusShow(statusGame);
                // The fields after the status are prizes in seat order: field 2 is seat 1, field 3
                // is seat 2, and so on.
                for (int i = 2; i < strHod.Length; i++)
                {
                    _gGUI.PrizesSet(i - 1, numPlayers, strHod[i]);
                }
                yield break;
            }
        }
        else
        {
            string[] strHod = answer[2].Split(new char[] { ',' });
            // Extra cards for a seat: the names after the tag, with "n_a" for a card whose face is
            // not shown, go to AddCards.
            if (strHod[0] == "dop_cards")
            {
                string[] cards = new string[strHod.Length - 1];
                for (int i = 0; i < cards.Length; i++) cards[i] = strHod[i + 1];
                StartCoroutine(AddCards(cards, numPlayer));
            }

            if (strHod[0] == "not_cards")
            {
                // When this seat discards live, the chosen cards are already held in _dropCard01
                // and _dropCard02. Otherwise the seat's first two cards take the two named faces
                // and are discarded.
                if (numPlayer == currPlayer && !isPlayer)
                {
                    DroptwoCards(_dropCard01, _dropCard02, numPlayer);
                }
                else
                {
                    FindFrom from = FindFrom.No;
                    Card needCard01 = FindCard(strHod[1], ref from);
                    Transform tr = GetTr(numPlayer);
                    Card[] cards = tr.GetComponentsInChildren<Card>();
                    SwappingCards(cards[0], needCard01);
                    Card needCard02 = FindCard(strHod[2], ref from);
                    SwappingCards(cards[1], needCard02);
                    DroptwoCards(cards[0], cards[1], numPlayer);
                }

                yield return new WaitForSeconds(0.5f);
                // last add cards
                if (currPlayer == nextPl)
                {
                    // A discard moves play on; if this seat is next, it is offered the
                    // pass-or-vist panel.
                    bShowPassOrVist = true;
                }
            }

            // A stake call is shown by the caller's avatar and narrows the stake buttons through
            // MarkState. If this seat made the call, the retry flag is cleared; if this seat is
            // next, the stake panel opens.
            if (strHod[0] == "hod" && strHod[1] == "1") // stake
            {
                MarkPlState(strHod[2], numPlayer);
                MarkState(strHod[2]);
                if (numPlayer == currPlayer)
                {
                    _bTryStakes = false;
                    _stakeMy = strHod[2];
                }
                if (nextPl == currPlayer)
                {
                    bShowStakes = true;
                }
            }

            if (strHod[0] == "hod" && strHod[1] == "2") // pass?
            {
                MarkPlState(strHod[2], numPlayer);
                if (currPlayer == numPlayer)
                {
                    _stakeMy = strHod[2];
                }

                // A five-character call such as "7_s-n" is the one case where the two cards left
                // at the center are discarded directly, with no seat to lay out again.
                if (strHod[2].Length == 5) // BP?
                {
                    Card[] buff = _posCenter.GetComponentsInChildren<Card>();
                    if (buff.Length == 2)
                    {
                        DroptwoCards(buff[0], buff[1], -1);
                    }
                }

                // Only a seat whose own call was "n_a" or "vist" is offered the pass-or-vist
                // panel, and only once per deal.
                bool bNeedShow = (_stakeMy == "n_a") || (_stakeMy == "vist") ? true : false;
                if (nextPl == currPlayer && this._bShowPassOrVist == false && bNeedShow)
                {
                    bShowPassOrVist = true;
                    this._bShowPassOrVist = true;
                }
            }

            if (strHod[0] == "hod" && strHod[1] == "3")
            {
                MarkPlState(strHod[2], numPlayer);

                bool bNeedShow = (_stakeMy == "n_a") || (_stakeMy == "vist") ? true : false;
                if (nextPl == currPlayer && this._bShowPassOrVist == false && bNeedShow)
                {
                    bShowPassOrVist = true;
                    this._bShowPassOrVist = true;
                }
            }

            if (strHod[0] == "hod" && strHod[1] == "4")
            {
                // This client's own live throw was already animated by the click, so only other
                // seats' plays, and every play during a replay, are applied here. A play first
                // waits for the running animation chain to finish.
                if (numPlayer != currPlayer || isPlayer)
                {
                    while (!bEndChain)
                    {
                        yield return new WaitForSeconds(0.2f);
                    }
                    _numCardsCenter++;
                    FindFrom from = FindFrom.No;
                    Card needCard = FindCard(strHod[2], ref from);
                    Transform tr = GetTr(numPlayer);
                    // The seat's last placeholder card takes the played card's face, so hand
                    // counts stay right even for hidden hands. A card already shown in that hand
                    // (our own in a replay) is played itself.
                    Card bolvanka = needCard.tr.parent == tr ? needCard : GetBolvanka(tr);
                    // After the swap the seat's card shows the named face and is no longer a
                    // placeholder, so later lookups treat it as a real card.
                    SwappingCards(bolvanka, needCard);
                    bolvanka.bBolvanka = false;
                    DoStep(bolvanka, numPlayer);
                }
            }

            if (strHod[0] == "hod" && strHod[1] == "5") //to stake
            {
                // Kind 5 gathers the center cards into the seat's trick pile, starting 1.5 seconds
                // later.
                StartCoroutine(ToStake(1.5f, numPlayer));
            }
        }

        // Only one prompt is shown. A stake prompt comes before pass-or-vist, and when neither is
        // due this seat may simply throw a card.
        if (nextPl == currPlayer)
        {
            if (bShowStakes)
            {
                StartCoroutine(ShowStakes(0f));
            }
            else if (bShowPassOrVist)
            {
                ShowPasVist();
            }
            else
            {
                myGoing = true;
            }
        }
    }

    /// <summary>
    /// Handles the local hand on each frame. Fire1 selects, and a second Fire1 on the same card
    /// throws it; Fire2 lowers the selection. In discard mode, clicks choose and release the two
    /// discards. The ray is cast up to 300 units, and clicks on anything but this seat's cards are
    /// ignored.
    /// </summary>
    public override void GameLateUpdate()
    {
        if (!_playing || !GlobalData.game_3d_click) return;
        bool bBack = Input.GetButton("Fire2");
        bool bMouseClick = Input.GetButton("Fire1");
        if (bMouseClick || bBack)
        {
            if (Time.time > nextTimerHit)
            {
                // Normal clicks are spaced 0.25 seconds apart, and a throw blocks clicks for 0.5
                // seconds.
                float stepTime = 0.25f;
                Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hInfo, 300))
                {
                    GameObject trInfo = hInfo.collider.gameObject;
                    Card ttCard = trInfo.GetComponent<Card>();
                    // This return skips the timer update, so clicks outside the hand do not delay
                    // the next valid click.
                    if (!IsMyCard(ttCard)) return;

                    if (_bDroppingCard)
                    {
                        // True when the clicked card is not one of the cards already chosen for
                        // the discard.
                        bool isNot = ((_dropCard01 == null && _dropCard02 == null) ||
                             ((_dropCard01 != null) && (_dropCard01.name != ttCard.name) && (_dropCard02 == null)) ||
                             ((_dropCard02 != null) && (_dropCard02.name != ttCard.name) && (_dropCard01 == null)) ||
                             ((_dropCard01 != null) && (_dropCard02 != null) && (_dropCard01.name != ttCard.name) && (_dropCard02.name != ttCard.name)));

                        if (isNot && bMouseClick)
                        {
                            // Chosen cards rise by 2 on z. For example, picking A then B fills
                            // both slots. Picking C lowers A and puts C in slot 1, and _dropRound
                            // becomes 1. Picking D then lowers B and puts D in slot 2, and
                            // _dropRound goes back to 0.
                            if ((_dropCard01 == null) && (_dropCard02 == null))
                            {
                                _dropCard01 = ttCard;
                                SelectCard(ttCard.tr.localPosition.z + 2f, ttCard);
                            }
                            else if ((_dropCard01 != null) && (_dropCard02 == null))
                            {
                                _dropRound = 0;
                                _dropCard02 = ttCard;
                                SelectCard(ttCard.tr.localPosition.z + 2f, ttCard);
                            }
                            else if ((_dropCard02 != null) && (_dropCard01 == null))
                            {
                                _dropRound = 0;
                                _dropCard01 = ttCard;
                                SelectCard(ttCard.tr.localPosition.z + 2f, ttCard);
                            }
                            else if ((_dropCard01 != null) && (_dropCard02 != null))
                            {
                                if (_dropRound == 0)
                                {
                                    SelectCard(_dropCard01.tr.localPosition.z - 2f, _dropCard01);
                                    _dropCard01 = ttCard;
                                    _dropRound = 1;
                                }
                                else if (_dropRound == 1)
                                {
                                    SelectCard(_dropCard02.tr.localPosition.z - 2f, _dropCard02);
                                    _dropCard02 = ttCard;
                                    _dropRound = 0;
                                }
                                SelectCard(ttCard.tr.localPosition.z + 2f, ttCard);
                            }
                        }
                        else if (bBack)
                        {
                            // Fire2 on a chosen card lowers it and frees its slot.
                            if ((_dropCard01 != null) && (ttCard.name == _dropCard01.name))
                            {
                                SelectCard(_dropCard01.tr.localPosition.z - 2f, _dropCard01);
                                _dropCard01 = null;
                            }
                            else if ((_dropCard02 != null) && (ttCard.name == _dropCard02.name))
                            {
                                SelectCard(_dropCard02.tr.localPosition.z - 2f, _dropCard02);
                                _dropCard02 = null;
                            }
                        }
                    }
                    else
                    {
                        // selecting card
                        if (bMouseClick && (_selMyCard == null || _selMyCard.name != ttCard.name))
                        {
                            // Only one card is raised at a time, by 4 on z; the previous one is
                            // lowered first.
                            if (_selMyCard != null)
                            {
                                SelectCard(_selMyCard.tr.localPosition.z - 4f, _selMyCard);
                            }
                            _selMyCard = ttCard;
                            _selMyCard.SaveState();
                            SelectCard(ttCard.tr.localPosition.z + 4f, ttCard);
                        }
                        // throwing
                        else if (bMouseClick && _selMyCard != null && _selMyCard._type == ttCard._type && myGoing)
                        {
                            // A second click on the raised card while this seat may move throws
                            // it. Online, the card's type is sent and clicks stay off until the
                            // reply; offline, nothing is sent.
                            DoStep(_selMyCard, currPlayer);
                            _selMyCard = null;
                            if (_mManager != null)
                            {
                                myGoing = false;
                                stepTime = 0.5f;
                                GlobalData.game_3d_click = false;
                                StartCoroutine(SendDoHod(_throwCard._type.ToString()));
                            }
                        }
                    }
                }

                // Fire2 lowers the raised card even if the ray hit nothing.
                if (bBack && (!_bDroppingCard) && (_selMyCard != null))
                {
                    SelectCard(_selMyCard.tr.localPosition.z - 4f, _selMyCard);
                    _selMyCard = null;
                }
                nextTimerHit = Time.time + stepTime;
            }
        }
    }

    /// <summary>
    /// The tween takes 0.2 seconds, and bEndChain stays false until it ends.
    /// </summary>
    private void SelectCard(float posZ, Card card)
    {
        bEndChain = false;
        card.tr.DOLocalMoveZ(posZ, 0.2f)
            .OnComplete(() => EndChain());
    }

    /// <summary>
    /// Moves a card to the center with a 0.2 second scale, a turn to face up and a 0.3 second move.
    /// With two players the spot depends only on whether the card is this client's; with three or
    /// four it depends on the seat's place from GetAvaPos. Other seats' hands are laid out again
    /// after 0.2 seconds; this client's hand waits for the server's "ok".
    /// </summary>
    private void DoStep(Card card, int toPl)
    {
        card.tr.parent = _posCenter;
        // Guests see the table from seat 1.
        int myPos = enterStatus == ENTER_STATUS.Guest ? 1 : currPlayer;
        int posPl = GetAvaPos(toPl);

        //стол для двух игроков
        if (numPlayers == 2 && myPos == 1)
        {
            if (toPl == myPos)
            {
                card.tr.DOScale(vOne, 0.2f);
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
        else if (numPlayers == 2 && myPos == 2)
        {
            if (toPl == myPos)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(new Vector3(0f, -180f, 180f), 0.25f);
                card.tr.DOLocalMove(v9, 0.3f);
            }
            else
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(v06, 0.3f);
            }
        }
        //стол для трёх игроков
        else if (numPlayers == 3)
        {
            if (posPl == 1)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.5f);
                card.tr.DOLocalMove(v_47, 0.3f);
            }
            else if (posPl == 2)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(new Vector3(0f, 120f, 180f), 0.25f);
                card.tr.DOLocalMove(v_496, 0.3f);
            }
            else if (posPl == 3)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(new Vector3(0f, -120, 180f), 0.25f);
                card.tr.DOLocalMove(v496, 0.3f);
            }
        }
        // стол для четырёх игроков
        else
        {
            if (posPl == 1)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(v_68, 0.3f);
            }
            else if (posPl == 2)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(new Vector3(0f, -60f, 180f), 0.25f);
                card.tr.DOLocalMove(v_751, 0.3f);
            }
            else if (posPl == 3)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(vZ1, 0.3f);
            }
            else if (posPl == 4)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(new Vector3(0f, 60f, 180f), 0.25f);
                card.tr.DOLocalMove(new Vector3(7.51f, 0f, -0.9f), 0.3f);
            }
        }

        _throwCard = card;

        if (toPl != currPlayer)
        {
            StartCoroutine(LayOutCardsDelay(0.2f, toPl, true));
        }
    }

    /// <summary>
    /// Throw card on center without animation
    /// </summary>
    private void DoStepShot(Card card, int toPl)
    {
        // Running tweens are stopped first so they cannot move the card after it is placed.
        card.tr.DOKill(false);
        card.tr.parent = _posCenter;
        card.tr.localScale = vOne;
        // Each card already in the center lifts the new card by 0.2 and shifts it right by 1.25.
        // Other seats' cards also get a random offset of about ±0.5. For example, the third card
        // has y 0.4 and x 2.5 plus the offset.
        float yPos = _numCardsCenter * 0.2f;
        float xPos = (toPl == currPlayer ? 0f : UnityEngine.Random.Range(-0.5f, 0.51f));
        // This client's cards get z 1 with two players and z -1 otherwise.
        int isTwo = numPlayers == 2 ? 1 : -1;
        float zPos = (toPl == currPlayer ? isTwo : UnityEngine.Random.Range(-0.5f, 0.51f));
        xPos += _numCardsCenter * 1.25f;
        card.tr.localPosition = new Vector3(xPos, yPos, zPos);
        float yRot = card.tr.localRotation.y + UnityEngine.Random.Range(-1, 1);
        card.tr.localEulerAngles = new Vector3(0f, yRot, 180f);
        card.bShow = true;
        _numCardsCenter++;

        _throwCard = card;

        // Guests pass currPlayer -1 from LoadState, so no hand is laid out again then.
        if (toPl > 0)
        {
            StartCoroutine(LayOutCardsDelay(0.2f, toPl, true));
        }
    }

    public override void ResizeScene()
    {
        // Does nothing before StartGame has found the GUI camera; the seats are rescaled only with
        // three or four players.
        if (cameraGUI2d != null)
        {
            if (numPlayers > 2)
                ScaleUsersPos();
        }
    }

    private IEnumerator ShowStakes(float startDelay)
    {
        // When isPlayer is set the panel never opens.
        if (isPlayer) yield break;

        yield return new WaitForSeconds(startDelay);
        trStages.gameObject.SetActive(true);
    }

    /// <summary>
    /// Called by a stake button with its code. While _bNoPrikup is set, "-n" is appended, so "8_h"
    /// is sent as "8_h-n".
    /// </summary>
    public void OnStakes(string stake)
    {
        _bTryStakes = true;
        if (_bNoPrikup) stake += "-n";
        StartCoroutine(SendDoHod(stake));
    }

    IEnumerator MarkStateDelay(float startDelay, string strState)
    {
        yield return new WaitForSeconds(startDelay);
        MarkState(strState);
    }

    /// <summary>
    /// Greys out stake buttons (sprite and button, not the object) after a call. A five-character
    /// call is cut to three, e.g. "7_s-n" becomes "7_s". "m_m" keeps only the nine stakes, "n_a",
    /// "m_m_n" and the label. "m_m_n" also keeps the ten stakes and "m_m". Any other call except
    /// "n_a" disables every button listed before it and the called button itself, and keeps "n_a"
    /// and the label. "n_a" disables nothing.
    /// </summary>
    private void MarkState(string strState)
    {
        if (strState.Length == 5) strState = strState.Substring(0, 3);
        List<Transform> disabled = new List<Transform>();

        if (strState == "m_m")
        {
            foreach (Transform tr in trStages)
            {
                if (tr.name != "9_s" && tr.name != "9_c" && tr.name != "9_d" && tr.name != "9_h" && tr.name != "9_n" &&
                    tr.name != "n_a" && tr.name != "m_m_n" && tr.name != "txt")
                {
                    disabled.Add(tr);
                }
            }
        }
        else if (strState == "m_m_n")
        {
            foreach (Transform tr in trStages)
            {
                if (tr.name != "9_s" && tr.name != "9_c" && tr.name != "9_d" && tr.name != "9_h" && tr.name != "9_n" &&
                    tr.name != "10_s" && tr.name != "10_c" && tr.name != "10_d" && tr.name != "10_h" && tr.name != "10_n" &&
                    tr.name != "m_m" && tr.name != "n_a" && tr.name != "txt")
                {
                    disabled.Add(tr);
                }
            }
        }
        else if (strState != "n_a")
        {
            // Depends on the children of trStages being in order of stake value, since everything
            // up to the called stake is switched off.
            foreach (Transform tr in trStages)
            {
                if (tr.name == strState)
                {
                    disabled.Add(tr);
                    break;
                }
                else if (tr.name != "txt" && tr.name != "n_a")
                {
                    disabled.Add(tr);
                }
            }
        }

        for (int i = 0; i < disabled.Count; i++)
        {
            disabled[i].GetComponent<UISprite>().enabled = false;
            disabled[i].GetComponent<UIButton>().enabled = false;
        }
    }

    IEnumerator MarkPlStateDelay(float startDelay, string strState, int toPl)
    {
        yield return new WaitForSeconds(startDelay);
        MarkPlState(strState, toPl);
    }

    /// <summary>
    /// Shows a seat's call by its avatar. For a bid like "7_s" the label is the rank, 1 or 2
    /// digits, and the icon is taken from the suit letter after '_', here spades (none for "n").
    /// A no-talon bid ("-n" added) adds "БП".
    /// </summary>
    private void MarkPlState(string strState, int toPl)
    {
        // Seats 1 to 3 have their own marker, and any other seat number uses the fourth.
        Transform tr = toPl == 1 ? trPl01Trump : (toPl == 2 ? trPl02Trump : (toPl == 3 ? trPl03Trump : trPl04Trump));
        tr.gameObject.SetActive(true);
        if (strState == "n_a")
        {
            tr.FindChild("txt").GetComponent<UILabel>().text = "Пас";
            tr.FindChild("icon").gameObject.SetActive(false);
        }
        else if (strState == "vist")
        {
            tr.FindChild("txt").GetComponent<UILabel>().text = "Вист";
            tr.FindChild("icon").gameObject.SetActive(false);
        }
        else if (strState == "m_m")
        {
            tr.FindChild("txt").GetComponent<UILabel>().text = "Миз";
            tr.FindChild("icon").gameObject.SetActive(false);
        }
        else
        {
            // A two-digit rank keeps both digits, e.g. "10_d" shows "10".
            if (GlobalData.IsNumber(strState[1].ToString()))
                tr.FindChild("txt").GetComponent<UILabel>().text = strState[0].ToString() + strState[1].ToString();
            else
                tr.FindChild("txt").GetComponent<UILabel>().text = strState[0].ToString();

            if (strState.EndsWith("-n")) tr.FindChild("txt").GetComponent<UILabel>().text += "БП";

            // The icon hides for suit 'n' and gets its sprite from one of the letters c, d, h or
            // s.
            tr.FindChild("icon").gameObject.SetActive(strState[strState.IndexOf('_') + 1] != 'n');

            if (strState[strState.IndexOf('_') + 1] == 'c')
            {
                tr.FindChild("icon").GetComponent<UISprite>().spriteName = "iconClubs";
            }
            else if (strState[strState.IndexOf('_') + 1] == 'd')
            {
                tr.FindChild("icon").GetComponent<UISprite>().spriteName = "iconDiamonds";
            }
            else if (strState[strState.IndexOf('_') + 1] == 'h')
            {
                tr.FindChild("icon").GetComponent<UISprite>().spriteName = "iconHearts";
            }
            else if (strState[strState.IndexOf('_') + 1] == 's')
            {
                tr.FindChild("icon").GetComponent<UISprite>().spriteName = "iconPeaks";
            }
        }
    }

    private void ShowPasVist()
    {
        if (isPlayer) return;
        trPasOrVist.gameObject.SetActive(true);
    }

    public void OnPasVist(string str)
    {
        StartCoroutine(SendDoHod(str));
    }

    private IEnumerator ShowDropButton(float startDelay)
    {
        // Sets discard mode only after the delay, so clicks made while the extra cards are still
        // flying do not choose discards.
        if (isPlayer) yield break;

        yield return new WaitForSeconds(startDelay);
        _bDroppingCard = true;
        trDropCards.gameObject.SetActive(true);
    }

    /// <summary>
    /// Does nothing until both discards are chosen. It then sends them as "type1,type2" and leaves
    /// discard mode.
    /// </summary>
    public void OnDropCards()
    {
        if (_dropCard01 != null && _dropCard02 != null)
        {
            _bDroppingCard = false;
            StartCoroutine(SendDoHod(_dropCard01._type.ToString() + "," + _dropCard02._type.ToString()));
            trDropCards.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Turning the option on hides every stake button that is still enabled, except the label, the
    /// nine and ten stakes, "m_m" and "m_m_n", and remembers them. Turning it off shows only those
    /// remembered buttons again, so buttons greyed by MarkState stay grey.
    /// </summary>
    public void NoPrikup()
    {
        _bNoPrikup = !_bNoPrikup;

        if (_bNoPrikup)
        {
            foreach (Transform tr in trStages)
            {
                if (tr.name != "txt" && tr.GetComponent<UIButton>().enabled && tr.name != "9_s" && tr.name != "9_c"
                    && tr.name != "9_d" && tr.name != "9_h" && tr.name != "9_n" && tr.name != "10_s" && tr.name != "10_c"
                    && tr.name != "10_d" && tr.name != "10_h" && tr.name != "10_n" && tr.name != "m_m" && tr.name != "m_m_n")
                {
                    trNoPrikupList.Add(tr);
                }
            }
            for (int i = 0; i < trNoPrikupList.Count; i++)
            {
                trNoPrikupList[i].GetComponent<UISprite>().enabled = false;
                trNoPrikupList[i].GetComponent<UIButton>().enabled = false;
            }
        }
        else
        {
            for (int i = 0; i < trNoPrikupList.Count; i++)
            {
                trNoPrikupList[i].GetComponent<UISprite>().enabled = true;
                trNoPrikupList[i].GetComponent<UIButton>().enabled = true;
            }
            trNoPrikupList.Clear();
        }
    }

    #endregion

    /// <summary>
    /// Always stops every DOTween tween. Only when going to the menu does it also destroy every
    /// object in _allObjects and hide the game UI. RestartGame passes false, so the objects are
    /// kept for StartGame to use again.
    /// </summary>
    public override void ClearGameDataEndExit(bool bGoToMenu)
    {
        DG.Tweening.DOTween.Clear(false);

        if (!bGoToMenu) return;

        foreach (GameObject go in _allObjects) Destroy(go);
        _allObjects.Clear();

        GameObject goBackGround = GameObject.FindGameObjectWithTag("BackgroundCamera");
        if (goBackGround != null) goBackGround.GetComponent<Camera>().enabled = false;

        GameObject goPreferenceUI = GameObject.FindGameObjectWithTag("panelGames");
        if (goPreferenceUI != null)
        {
            Transform trPref = goPreferenceUI.transform.FindChild("PreferenceUI");
            trStages.gameObject.SetActive(false);
            trPasOrVist.gameObject.SetActive(false);
            trDropCards.gameObject.SetActive(false);
            trPref.gameObject.SetActive(false);
            trPl01Trump.gameObject.SetActive(false);
            trPl02Trump.gameObject.SetActive(false);
            trPl03Trump.gameObject.SetActive(false);
            trPl04Trump.gameObject.SetActive(false);
            txtCount[0].text = string.Empty;
            txtCount[1].text = string.Empty;
            txtCount[2].text = string.Empty;
            txtCount[3].text = string.Empty;
        }
    }

    public override void EndGame()
    {
        _playing = false;
        _mManager.EndGame();
        if (_camera != null) _camera.gameObject.SetActive(true);
        if (_camera2d != null) _camera2d.gameObject.SetActive(true);
    }

    /// <summary>
    /// Finds the cameras, and creates each seat, the discard point, the center and the deck only if
    /// they do not exist yet, so each deal reuses them. Trick piles are hidden. CreateCards then
    /// runs on every call, and all deck cards are stacked in the center 0.02 apart, so the fifth
    /// card sits at height 0.08.
    /// </summary>
    public override void StartGame()
    {
        if (_camera == null) _camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        if (_camera2d == null) _camera2d = GameObject.FindGameObjectWithTag("GameCamera2D").GetComponent<Camera>();
        if (cameraGUI2d == null) cameraGUI2d = GameObject.FindGameObjectWithTag("Camera2D").GetComponent<Camera>();

        GameObject goBackGround = GameObject.FindGameObjectWithTag("BackgroundCamera");
        if (goBackGround != null) goBackGround.GetComponent<Camera>().enabled = true;

        if (_pos01Pl == null)
        {
            _pos01Pl = ((GameObject)Instantiate(_prefabPos01Player)).transform;
            _pos01Pl.name = "pl01";
            GameObject goSort = (GameObject)Instantiate(_prefabSortCards);
            goSort.name = "sort";
            goSort.transform.parent = _pos01Pl;
            _allObjects.Add(_pos01Pl.gameObject);
        }

        if (_pos02Pl == null)
        {
            _pos02Pl = ((GameObject)Instantiate(_prefabPos02Player)).transform;
            _pos02Pl.name = "pl02";
            GameObject goSort = (GameObject)Instantiate(_prefabSortCards);
            goSort.name = "sort";
            goSort.transform.parent = _pos02Pl;
            _allObjects.Add(_pos02Pl.gameObject);
        }

        if (_pos03Pl == null)
        {
            _pos03Pl = ((GameObject)Instantiate(_prefabPos03Player)).transform;
            _pos03Pl.name = "pl03";
            GameObject goSort = (GameObject)Instantiate(_prefabSortCards);
            goSort.name = "sort";
            goSort.transform.parent = _pos03Pl;
            _allObjects.Add(_pos03Pl.gameObject);
        }

        if (_pos04Pl == null)
        {
            _pos04Pl = ((GameObject)Instantiate(_prefabPos04Player)).transform;
            _pos04Pl.name = "pl04";
            GameObject goSort = (GameObject)Instantiate(_prefabSortCards);
            goSort.name = "sort";
            goSort.transform.parent = _pos04Pl;
            _allObjects.Add(_pos04Pl.gameObject);
        }

        if (_posClear == null)
        {
            _posClear = ((GameObject)Instantiate(_prefabPosClearing)).transform;
            _posClear.name = "posClear";
            _allObjects.Add(_posClear.gameObject);
        }

        if (_posCenter == null)
        {
            _posCenter = ((GameObject)Instantiate(_prefabPosCenter)).transform;
            _posCenter.name = "posCenter";
            _allObjects.Add(_posCenter.gameObject);
        }
        _pos01Pl.FindChild("stake").gameObject.SetActive(false);
        _pos02Pl.FindChild("stake").gameObject.SetActive(false);
        _pos03Pl.FindChild("stake").gameObject.SetActive(false);
        _pos04Pl.FindChild("stake").gameObject.SetActive(false);

        SetMyTransform();
        SetUsersPos();

        if (_deck == null)
        {
            GameObject go = (GameObject) Instantiate(_prefabDeck);
            _deck = go.GetComponent<Deck>();
            _allObjects.Add(go);
        }

        _deck.CreateCards();
        float yPos = 0f;
        foreach (Card card in _deck.Cards)
        {
            card.tr.parent = _posCenter;
            card.tr.eulerAngles = vZero;
            card.tr.localPosition = new Vector3(0, yPos, 0);
            card.tr.localScale = vOne;
            yPos += 0.02f;
        }
    }

    public void SetViewCamera()
    {
        _camera.gameObject.SetActive(true);
        _camera2d.gameObject.SetActive(false);

        // The camera looks straight down with an orthographic size of 20.
        _camera.transform.rotation = Quaternion.Euler(90f, 0, 0);
        _camera.orthographic = true;
        _camera.orthographicSize = 20f;

        // Anti-aliasing is 1 on Android, BlackBerry and iPhone players and 4 on every other
        // platform.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.BlackBerryPlayer || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            QualitySettings.antiAliasing = 1;
        }
        else
        {
            QualitySettings.antiAliasing = 4;
        }
    }

    /// <summary>
    /// Starts a deal from "start_game,card,card,…". It resets all per-deal state, switches every
    /// stake button back on, hides all call markers and deals. The names after the tag are this
    /// client's hand, and each seat gets that many cards.
    /// </summary>
    private void RestartGame(int nextPl, string strHod)
    {
        myGoing = false;
        _selMyCard = null;
        _throwCard = null;
        _bDroppingCard = false;
        _dropCard01 = null;
        _dropCard02 = null;
        _bShowPassOrVist = false;
        _bTryStakes = false;
        _stakeMy = string.Empty;
        _bNoPrikup = false;
        trNoPrikupList.Clear();

        numGames++;

        ClearGameDataEndExit(false);
        StartGame();
        SetViewCamera();
        List<Transform> enabled = new List<Transform>();
        foreach (Transform tr in trStages)
        {
            if (tr.name != "txt")
            {
                enabled.Add(tr);
            }
        }
        for (int i = 0; i < enabled.Count; i++)
        {
            enabled[i].GetComponent<UISprite>().enabled = true;
            enabled[i].GetComponent<UIButton>().enabled = true;
        }
        for (int i = 1; i < numPlayers + 1; i++)
        {
            Transform tr = (i == 1 ? trPl01Trump : (i == 2 ? trPl02Trump : (i == 3 ? trPl03Trump : trPl04Trump)));
            tr.gameObject.SetActive(false);
        }

        string[] strCards = strHod.Split(new char[] { ',' });
        string[] cards = new string[strCards.Length - 1];
        for (int i = 0; i < cards.Length; i++) cards[i] = strCards[i + 1];

        // With 4 players one seat sits out each deal, seats 1 to 4 in turn. For example deal 6
        // skips seat 2. With 3 players nobody sits out.
        int exceptPl = 0;
        if (numPlayers == 4)
        {
            if (numGames > 4)
                exceptPl = (numGames - 1) % 4 + 1;
            else
                exceptPl = numGames;
        }
        StartCoroutine(ChainHandingOut(cards, exceptPl));
        // The talon slides aside 4.5 seconds after the deal begins.
        StartCoroutine(Move2cards(4.5f, new string[] { "n_a", "n_a" }));
        if (isGuest)
        {
            // Guests have no hand to wait for, so polling goes on during their deal.
            waitingStep = false;
        }
        if (nextPl == currPlayer)
        {
            StartCoroutine(ShowStakes(6f));
        }
    }

    /// <summary>
    /// Deals the cards, waits 0.5 seconds and then until the last card has arrived. It gives this
    /// seat's cards their faces, lays out every hand, and turns this seat's hand face up 2 seconds
    /// later. _bRestarting stays set until the final EndChain, so only that call clears
    /// waitingStep.
    /// </summary>
    IEnumerator ChainHandingOut(string[] cards, int plExept)
    {
        _bRestarting = true;
        ScaleUsersPos();
        if (plExept == 0)
            StartCoroutine(HandingOut(0f, cards.Length, _posCenter, true));
        else
            StartCoroutine(HandingOutExept(0f, cards.Length, _posCenter, plExept, true));

        yield return new WaitForSeconds(0.5f);
        while (!bEndChain)
        {
            yield return new WaitForSeconds(0.2f);
        }
        bEndChain = false;

        if (!isGuest)
        {
            SetMyCards(cards, currPlayer);
            yield return new WaitForSeconds(0.2f);
            bEndChain = false;
        }

        for (int i = 0; i < numPlayers; i++)
            LayOutCards(i + 1, false);

        if (!isGuest)
            StartCoroutine(ShowMyCards(2f, currPlayer));

        yield return new WaitForSeconds(2f);
        _bRestarting = false;
        // The deal is over; the queue goes on even if no card of ours turns (our seat sits out).
        EndChain();
    }

    /// <summary>
    /// Takes center cards in order. Named cards get their faces, and "n_a" entries stay hidden
    /// placeholders. The cards fly to the seat 0.2 seconds apart, and the hand is laid out after
    /// twice the total delay. For example, two cards give a delay of 0.4, so the wait is 0.8
    /// seconds. When they are this client's, discard mode starts after the same wait and the cards
    /// turn face up after 1.4 seconds.
    /// </summary>
    private IEnumerator AddCards(string[] strCards, int toPl)
    {
        List<Card> cards = new List<Card>();
        Card[] leftCards = _posCenter.GetComponentsInChildren<Card>();
        for (int i = 0; i < strCards.Length; i++)
        {
            if (strCards[i] != "n_a")
            {
                FindFrom from = FindFrom.No;
                Card needCard = FindCard(strCards[i], ref from);
                SwappingCards(leftCards[i], needCard);
                leftCards[i].bBolvanka = false;
                cards.Add(leftCards[i]);
            }
            else
            {
                cards.Add(leftCards[i]);
            }
        }

        Transform tr = GetTr(toPl);
        float delay = 0f;
        bool isMy = (toPl == currPlayer ? true : false);
        for (int i = 0; i < cards.Count; i++)
        {
            bool bLast = ((i + 1) == cards.Count ? true : false);
            MoveCardToPlayer(tr, cards[i], delay, isMy, bLast);
            delay += 0.2f;
        }

        yield return new WaitForSeconds(delay * 2);
        LayOutCards(toPl, true);
        if (currPlayer == toPl)
        {
            StartCoroutine(ShowDropButton(delay * 2f));
            StartCoroutine(ShowMyCards(1.4f, currPlayer));
        }
    }

    /// <summary>
    /// Deals round-robin: each round gives one card to each seat in order, and rounds start 0.2
    /// seconds apart. Cards come from trFrom in child order, and face-up ones are turned down
    /// first. Only the final card of the final round ends the chain. For example, 10 rounds with 3
    /// players move 30 cards, and the last round starts at 1.8 seconds.
    /// </summary>
    private IEnumerator HandingOut(float startDelay, int numCards, Transform trFrom, bool last)
    {
        yield return new WaitForSeconds(startDelay);
        bEndChain = false;

        Transform[] trs = new Transform[numPlayers];
        trs[0] = GetTr(1);
        trs[1] = GetTr(2);
        if (numPlayers > 2) trs[2] = GetTr(3);
        if (numPlayers == 4) trs[3] = GetTr(4);

        Card[] cards = trFrom.GetComponentsInChildren<Card>();
        int numCard = 0;
        float delay = 0f;
        int index = 1;
        for (int i = 0; i < numCards; i++)
        {
            int length = 1;
            for (int pl = 0; pl < numPlayers; pl++)
            {
                Transform tr = trs[pl];
                bool isMy = (currPlayer == pl + 1 ? true : false);
                bool bLast = ((last) && (length == trs.Length) && (index == numCards) ? true : false);
                if (cards[numCard].bShow)
                {
                    cards[numCard].HideCard();
                    cards[numCard].bShow = false;
                }
                MoveCardToPlayer(tr, cards[numCard], delay, isMy, bLast);
                numCard++;
                length++;
            }
            index++;
            delay += 0.2f;
        }
        cards = null;
    }

    /// <summary>
    /// Same as HandingOut but skips seat plExept; trs holds the other seats in ascending order.
    /// </summary>
    private IEnumerator HandingOutExept(float startDelay, int numCards, Transform trFrom, int plExept, bool last)
    {
        yield return new WaitForSeconds(startDelay);
        bEndChain = false;

        Transform[] trs = new Transform[numPlayers - 1];
        if (plExept == 1)
        {
            trs[0] = GetTr(2);
            if (numPlayers > 2) trs[1] = GetTr(3);
            if (numPlayers == 4) trs[2] = GetTr(4);
        }
        else if (plExept == 2)
        {
            trs[0] = GetTr(1);
            if (numPlayers > 2) trs[1] = GetTr(3);
            if (numPlayers == 4) trs[2] = GetTr(4);
        }
        else if (plExept == 3)
        {
            trs[0] = GetTr(1);
            trs[1] = GetTr(2);
            if (numPlayers == 4) trs[2] = GetTr(4);
        }
        else if (plExept == 4)
        {
            trs[0] = GetTr(1);
            trs[1] = GetTr(2);
            if (numPlayers > 2) trs[2] = GetTr(3);
        }


        Card[] cards = trFrom.GetComponentsInChildren<Card>();
        int numCard = 0;
        float delay = 0f;
        int index = 1;
        for (int i = 0; i < numCards; i++)
        {
            int length = 1;
            for (int pl = 0; pl < trs.Length; pl++)
            {
                Transform tr = trs[pl];
                // Maps the array index back to a seat: below the skipped seat it is index + 1,
                // otherwise index + 2. With plExept 2, indexes 0, 1 and 2 are seats 1, 3 and 4.
                bool isMy = (currPlayer == (pl + 1 < plExept ? pl + 1 : pl + 2) ? true : false);
                bool bLast = ((last) && (length == trs.Length) && (index == numCards) ? true : false);
                if (cards[numCard].bShow)
                {
                    cards[numCard].HideCard();
                    cards[numCard].bShow = false;
                }
                MoveCardToPlayer(tr, cards[numCard], delay, isMy, bLast);
                numCard++;
                length++;
            }
            index++;
            delay += 0.2f;
        }
        cards = null;
    }

    private IEnumerator Move2cards(float startDelay, string[] strCards)
    {
        yield return new WaitForSeconds(startDelay);
        Card[] cards = _posCenter.transform.GetComponentsInChildren<Card>();
        // The first two center cards slide to x ±2.65, at z 8 with three players and z 0
        // otherwise.
        if (cards.Length >= 2)
        {
            cards[0].tr.DOLocalMove(new Vector3(2.65f, 0, (numPlayers == 3 ? 8 : 0)), 0.25f);
            cards[1].tr.DOLocalMove(new Vector3(-2.65f, 0, (numPlayers == 3 ? 8 : 0)), 0.25f);
        }
    }

    /// <summary>
    /// Discards a seat's cards. Each named card puts its face on the seat's last placeholder. For
    /// an "n_a" entry, the seat's card at the same index is used.
    /// </summary>
    private void DropCards(string[] strCards, int fromPl)
    {
        List<Card> cardsTo = new List<Card>();
        Transform trFrom = GetTr(fromPl);
        Card[] cardsFrom = trFrom.GetComponentsInChildren<Card>();
        for (int i = 0; i < strCards.Length; i++)
        {
            if (strCards[i] != "n_a")
            {
                FindFrom from = FindFrom.No;
                Card needCard = FindCard(strCards[i], ref from);
                Card swapCard = GetBolvanka(trFrom);
                SwappingCards(swapCard, needCard);
                swapCard.bBolvanka = false;
                cardsTo.Add(swapCard);
            }
            else
            {
                cardsTo.Add(cardsFrom[i]);
            }
        }
        cardsFrom = null;

        Card[] childCards = _posClear.GetComponentsInChildren<Card>();
        // New discards stack 0.03 apart on top of those already there; for example, with 4 in the
        // pile they start at 0.12.
        float yPos = childCards.Length == 0 ? 0 : childCards.Length * 0.03f;
        foreach (Card card in cardsTo)
        {
            card.tr.parent = _posClear;
            card.bShow = false;
            if (card.bShow) iTween.RotateTo(card.gameObject, iTween.Hash("z", 360f, "easeType", "easeInOutBack", "time", 0.2f));

            iTween.ScaleTo(card.gameObject, iTween.Hash("scale", new Vector3(0.7f, 0.7f, 0.7f), "delay", 0.2f, "time", 0.5f));
            iTween.MoveTo(card.gameObject, iTween.Hash("x", 0, "y", (0 + yPos), "z", 0, "islocal", true, "easeType", "easeInOutExpo", "delay", 0.21f));
            yPos += 0.03f;
        }
        childCards = null;
    }

    /// <summary>
    /// Sends every card under an object to the discard pile. The stack starts at the number of
    /// these cards times 0.03, not above the cards already in the pile. The temporary object is
    /// destroyed afterwards, unless it is the center itself.
    /// </summary>
    private void DropCardsFrom(GameObject from)
    {
        Card[] cards = from.transform.GetComponentsInChildren<Card>();
        float yPos = cards.Length * 0.03f;
        for (int i = 0; i < cards.Length; i++)
        {
            Card card = cards[i];
            card.tr.parent = _posClear;
            card.bShow = false;
            if (card.bShow) iTween.RotateTo(card.gameObject, iTween.Hash("z", 360f, "easeType", "easeInOutBack", "time", 0.2f));

            iTween.ScaleTo(card.gameObject, iTween.Hash("scale", new Vector3(0.7f, 0.7f, 0.7f), "delay", 0.2f, "time", 0.5f));
            iTween.MoveTo(card.gameObject, iTween.Hash("x", 0, "y", (0 + yPos), "z", 0, "islocal", true, "easeType", "easeInOutExpo", "delay", 0.21f));
            yPos += 0.03f;
        }

        if (from.name != "posCenter") DestroyObject(from);
        cards = null;
    }


    /// <summary>
    /// Moves two cards to the discard pile. Face-up cards are spun first, and both shrink to 0.7
    /// and move with a 0.7 second delay. The seat's hand is laid out again unless toPl is -1, which
    /// is the case for talon cards taken from the center.
    /// </summary>
    private void DroptwoCards(Card card1, Card card2, int toPl)
    {
        if (card1 == null || card2 == null)
        {
            _mManager.AddLogs("DroptwoCards is error:" + (card1 == null ? " card1=null" : (card2 == null ? " card2 = null" : string.Empty)));
            return;
        }

        List<Card> cardsTo = new List<Card>();
        cardsTo.Add(card1);
        cardsTo.Add(card2);

        Card[] childCards = _posClear.GetComponentsInChildren<Card>();
        float yPos = childCards.Length == 0 ? 0 : childCards.Length * 0.03f;
        for (int i = 0; i < cardsTo.Count; i++)
        {
            Card card = cardsTo[i];
            card.tr.parent = _posClear;
            if (card.bShow)
                iTween.RotateTo(card.gameObject, iTween.Hash("z", 360f, "easeType", "easeInOutBack", "time", 0.2f));
            card.bShow = false;
            iTween.ScaleTo(card.gameObject, iTween.Hash("scale", new Vector3(0.7f, 0.7f, 0.7f), "delay", 0.2f, "time", 0.7f));
            iTween.MoveTo(card.gameObject, iTween.Hash("x", 0, "y", (0 + yPos), "z", 0, "islocal", true, "easeType", "easeInOutExpo", "delay", 0.7f));
            yPos += 0.03f;
        }

        if (toPl != -1) StartCoroutine(LayOutCardsDelay(0.2f, toPl, true));
    }

    /// <summary>
    /// Blocks clicks for 0.55 seconds. After 0.3 seconds the card goes back to the seat at oldPos
    /// and oldRot, at full size for this client's cards and at the seat's scale for others.
    /// </summary>
    IEnumerator TakeCardBack(Card card, int posPl)
    {
        nextTimerHit = Time.time + 0.55f;
        yield return new WaitForSeconds(0.3f);
        if (card == null) yield break;
        _numCardsCenter--;

        Transform tr = GetTr(posPl);
        bool isMy = (posPl == currPlayer ? true : false);

        card.tr.parent = tr;
        card.tr.DOKill(false);
        card.tr.DOLocalMove(card.oldPos, 0.25f);
        card.tr.DOScale((!isMy) ? tr.localScale : vOne, 0.2f);
        card.tr.DOLocalRotate(card.oldRot, 0.2f);
        _selMyCard = null;
    }

    /// <summary>
    /// The card is parented first so its tweens run in the seat's space. It then waits, scales for
    /// 0.5 seconds (to 1 for this client's cards, to the seat's scale for others) and moves to
    /// vYOne for 0.5 seconds.
    /// </summary>
    private void MoveCardToPlayer(Transform tr, Card card, float delay, bool bMy, bool last)
    {
        card.tr.parent = tr;

        Sequence seqMove = DOTween.Sequence();
        seqMove.AppendInterval(delay)
            .Append(card.tr.DOScale(((!bMy) ? tr.localScale : vOne), 0.5f))
            .Append(card.tr.DOLocalMove(vYOne, 0.5f));
        if (last)
            seqMove.OnComplete(() => EndChain());
    }

    IEnumerator LayOutCardsDelay(float delayTime, int posPl, bool last)
    {
        yield return new WaitForSeconds(delayTime);
        LayOutCards(posPl, last);
    }

    /// <summary>
    /// Lays a hand out on the slots "sort/&lt;count&gt;/&lt;n&gt;"; for example, a 10-card hand
    /// uses "sort/10/1" to "sort/10/10". This client's hand is sorted by _deck.SortingCards first
    /// and loses its selection; other hands keep child order. Each card turns for 0.3 seconds and
    /// moves for 0.2, starting 0.1 seconds after the one before. Returns the last start delay plus
    /// 0.3, so 10 cards give 1.3.
    /// </summary>
    private float LayOutCards(int posPl, bool last)
    {
        Transform trPl = posPl == 1 ? _pos01Pl : _pos02Pl;
        if (posPl == 3) trPl = _pos03Pl;
        else if (posPl == 4) trPl = _pos04Pl;

        Transform trCards = GetTr(posPl);
        Card[] childCards = trCards.GetComponentsInChildren<Card>();
        Transform trDeck = trPl.FindChild("sort").FindChild(childCards.Length.ToString());
        int num = 1;
        float delayTime = 0;

        if (posPl == currPlayer)
        {
            List <Card> popCards = new List<Card>();
            foreach (Card card in childCards) popCards.Add(card);
            _deck.SortingCards(popCards, 0, popCards.Count - 1);
            _selMyCard = null;
            for (int i = 0; i < popCards.Count; i++)
            {
                Card card = popCards[i];
                bool bLast = ((num == childCards.Length) && last) ? true : false;
                Transform newPos = trDeck.FindChild(num.ToString());
                card.tr.DOKill(false);
                Sequence seq = DOTween.Sequence();
                seq
                    .AppendInterval(delayTime)
                    .Append(card.tr.DOLocalRotate(new Vector3(0, newPos.localEulerAngles.y, card.tr.localEulerAngles.z), 0.3f))
                    .Append(card.tr.DOLocalMove(newPos.localPosition, 0.2f));
                if (bLast) seq.OnComplete(() => EndChain());
                delayTime += 0.1f;
                num++;
            }
            // An empty hand ends the chain at once, so code waiting on bEndChain is not left
            // waiting.
            if (popCards.Count == 0 && last) EndChain();
            childCards = null;
            popCards.Clear();
        }
        else
        {
            for (int i = 0; i < childCards.Length; i++)
            {
                Card card = childCards[i];
                bool bLast = ((num == childCards.Length) && last) ? true : false;
                Transform newPos = trDeck.FindChild(num.ToString());
                card.tr.DOKill(false);
                Sequence seq = DOTween.Sequence();
                seq
                    .AppendInterval(delayTime)
                    .Append(card.tr.DOLocalRotate(new Vector3(0, newPos.localEulerAngles.y, card.tr.localEulerAngles.z), 0.3f))
                    .Append(card.tr.DOLocalMove(newPos.localPosition, 0.2f));
                if (bLast) seq.OnComplete(() => EndChain());
                delayTime += 0.1f;
                num++;
            }
            if (childCards.Length == 0 && last) EndChain();
            childCards = null;
        }
        return (delayTime + 0.3f);
    }

    /// <summary>
    /// The center cards are read before the first wait, so only the cards there at that moment are
    /// gathered. They go under the seat's "stake" object at 0.3 seconds and fold in at delayTime.
    /// The pile shows 0.7 seconds later; with 1.5 that is 0.3, 1.5 and 2.2 seconds.
    /// </summary>
    private IEnumerator ToStake(float delayTime, int toPl)
    {
        Card[] childCards = _posCenter.GetComponentsInChildren<Card>();

        yield return new WaitForSeconds(0.3f);

        Transform trPos = toPl == 1 ? _pos01Pl : _pos02Pl;
        if (toPl == 3) trPos = _pos03Pl;
        else if (toPl == 4) trPos = _pos04Pl;

        Transform trStake = trPos.FindChild("stake");
        if (!trStake.gameObject.activeSelf)
        {
            trStake.gameObject.GetComponent<Renderer>().enabled = false;
            trStake.gameObject.SetActive(true);
        }

        for (int i = 0; i < childCards.Length; i++)
            childCards[i].tr.parent = trStake;


        yield return new WaitForSeconds(delayTime - 0.3f);
        for (int i = 0; i < childCards.Length; i++)
        {
            Card card = childCards[i];
            card.bShow = false;
            Sequence seq = DOTween.Sequence();
            seq
                .Append(card.tr.DOLocalRotate(vRotZ360, 0.2f))
                .Append(card.tr.DOLocalMove(vZero, 0.3f))
                .Append(card.tr.DOScale(vOne, 0.3f));
        }

        yield return new WaitForSeconds(0.7f);
        trStake.gameObject.GetComponent<Renderer>().enabled = true;
    }

    /// <summary>
    /// Gathers the center cards into a seat's trick pile at once and sets the center count back to
    /// 0.
    /// </summary>
    private void doStake(int toPl)
    {
        Transform trPos = toPl == 1 ? _pos01Pl : _pos02Pl;
        if (toPl == 3) trPos = _pos03Pl;
        else if (toPl == 4) trPos = _pos04Pl;

        Transform trStake = trPos.FindChild("stake");
        if (!trStake.gameObject.activeSelf)
        {
            trStake.gameObject.GetComponent<Renderer>().enabled = false;
            trStake.gameObject.SetActive(true);
        }

        Card[] childCards = _posCenter.GetComponentsInChildren<Card>();

        foreach (Card card in childCards)
        {
            card.tr.parent = trStake;
            card.bShow = false;
            Sequence seqCard = DOTween.Sequence();
            seqCard
                .Append(card.tr.DOLocalRotate(vRotZ360, 0.2f))
                .Append(card.tr.DOLocalMove(vZero, 0.3f))
                .Append(card.tr.DOScale(vOne, 0.3f));
        }
        childCards = null;
        _numCardsCenter = 0;
        trStake.gameObject.GetComponent<Renderer>().enabled = true;
    }

    /// <summary>
    /// Same as the single-argument version, but it takes the cards from goFrom, a container built
    /// by LoadState, and then destroys that container.
    /// </summary>
    private void doStake(int toPl, GameObject goFrom)
    {
        Transform trPos = toPl == 1 ? _pos01Pl : _pos02Pl;
        if (toPl == 3) trPos = _pos03Pl;
        else if (toPl == 4) trPos = _pos04Pl;

        Transform trStake = trPos.FindChild("stake");
        if (!trStake.gameObject.activeSelf)
        {
            trStake.gameObject.GetComponent<Renderer>().enabled = false;
            trStake.gameObject.SetActive(true);
        }

        Card[] childCards = goFrom.GetComponentsInChildren<Card>();

        foreach (Card card in childCards)
        {
            card.tr.parent = trStake;
            card.bShow = false;
            Sequence seqCard = DOTween.Sequence();
            seqCard
                .Append(card.tr.DOLocalRotate(vRotZ360, 0.2f))
                .Append(card.tr.DOLocalMove(vZero, 0.3f))
                .Append(card.tr.DOScale(vOne, 0.3f));
        }
        childCards = null;
        _numCardsCenter = 0;
        trStake.gameObject.GetComponent<Renderer>().enabled = true;
        DestroyObject(goFrom);
    }

    /// <summary>
    /// Gives this seat's named cards their faces; "n_a" names are skipped. Nothing happens for a
    /// guest's seat -1. The chain is ended at once because no tween runs here.
    /// </summary>
    private void SetMyCards(string[] cards, int toPl)
    {
        if (currPlayer > 0)
        {
            Transform tr = GetTr(toPl);
            for (int i = 0; i < cards.Length; i++)
            {
                if (cards[i] != "n_a") SwapMyCards(tr, cards[i]);
            }
            EndChain();
        }
    }

    /// <summary>
    /// Hand cards sit under the seat's "all" child, so a card's grandparent is the seat root;
    /// matching its name to this client's seat root means the card is in the local hand.
    /// </summary>
    private bool IsMyCard(Card card)
    {
        bool bTrue = false;
        if (card == null || card.tr.parent == null) return bTrue;
        Transform tr1 = card.tr.parent.parent;
        if (tr1 == null) return bTrue;
        if (tr1.name == _trMyPl.name) bTrue = true;
        return bTrue;
    }

    /// <summary>
    /// Turns every face-down card of the seat face up in 0.3 seconds. The chain ends with the tween
    /// of the last card in the array, and only if that card was face-down.
    /// </summary>
    IEnumerator ShowMyCards(float delayTime, int myPos)
    {
        yield return new WaitForSeconds(delayTime);
        Transform tr = GetTr(myPos);
        Card[] cards = tr.GetComponentsInChildren<Card>();
        for (int i = 0; i < cards.Length; i++)
        {
            Card card = cards[i];
            if (!card.bShow)
            {
                if (i == (cards.Length - 1))
                    card.tr.DOLocalRotate(new Vector3(card.tr.localEulerAngles.x, card.tr.localEulerAngles.y, 180f), 0.3f)
                        .OnComplete(() => EndChain());
                else
                    card.tr.DOLocalRotate(new Vector3(card.tr.localEulerAngles.x, card.tr.localEulerAngles.y, 180f), 0.3f);
                card.bShow = true;
            }
        }
        cards = null;
    }

    /// <summary>
    /// For a hand card this gives the seat root's name; for a card directly under a root object it
    /// gives that parent's name.
    /// </summary>
    private string GetParentName(Card card)
    {
        string parentName = string.Empty;
        if (card.tr.parent.transform.parent != null)
        {
            parentName = card.tr.parent.transform.parent.name;
        }
        else if (card.tr.parent != null)
        {
            parentName = card.tr.parent.name;
        }
        return parentName;
    }

    /// <summary>
    /// Searches the center, the discard pile and the seats in that order for the named card. A card
    /// already in the target seat is only unmarked as a placeholder; otherwise its face is traded
    /// with the seat's last placeholder. Unknown names are logged and skipped.
    /// </summary>
    private void SwapMyCards(Transform toMy, string crdName)
    {
        Transform[] trs = new Transform[numPlayers + 2];
        trs[0] = _posCenter;
        trs[1] = _posClear;
        trs[2] = isGuest == false ? GetTr(1) : _pos01Pl;
        trs[3] = isGuest == false ? GetTr(2) : _pos02Pl;
        if (numPlayers > 2) trs[4] = isGuest == false ? GetTr(3) : _pos03Pl;
        if (numPlayers == 4) trs[5] = isGuest == false ? GetTr(4) : _pos04Pl;

        Card findCard = null;
        GlobalData.CARD cardType = ParseCard(crdName);
        foreach (Transform trFrom in trs)
        {
            Card[] buff = trFrom.GetComponentsInChildren<Card>();
            foreach (Card card in buff)
            {
                if (card._type == cardType)
                {
                    findCard = card;
                    break;
                }
            }
            buff = null;
            if (findCard != null) break;
        }

        if (findCard == null)
        {
            _mManager.AddLogs("swapping is error on: " + crdName + " for:" + toMy.name);
            return;
        }

        // нужно ли менять ещё место для карт
        string parentName = GetParentName(findCard);
        if (parentName == toMy.parent.name)
        {
            findCard.bBolvanka = false;
            return;
        }

        Card swapCard = GetBolvanka(toMy);

        if (findCard == null || swapCard == null)
        {
            if (findCard == null)
                _mManager.AddLogs("findCard == null: swapCard=" + swapCard.name + " need card=" + crdName);
            else if (swapCard == null)
                _mManager.AddLogs("swapCard == null: findCard=" + findCard.name + " need card=" + crdName);
        }
        SwappingCards(findCard, swapCard);
        swapCard.bBolvanka = false;
    }


    /// <summary>
    /// The two card objects stay where they are and only trade their "img" children, type, suit,
    /// kind and shown flag. For example, after swapping a placeholder in a hand with h_9 in the
    /// center, the hand card is h_9. With a null argument the call only logs.
    /// </summary>
    private void SwappingCards(Card from, Card to)
    {
        if (from == null || to == null)
        {
            if (_mManager != null)
                _mManager.AddLogs("empy in swapping: " + (from == null ? "from=null to:" + to._type.ToString() : "to=null from:" + from._type.ToString()));
            else
                Debug.Log("empy in swapping: " + (from == null ? "from=null to:" + to._type.ToString() : "to=null from:" + from._type.ToString()));
            return;
        }

        Transform tr1 = from.tr.FindChild("img");
        Transform tr2 = to.tr.FindChild("img");
        // The false argument keeps each image's local offset, so it sits on the new card as it sat
        // on the old one.
        tr1.SetParent(to.tr, false);
        tr2.SetParent(from.tr, false);

        GlobalData.CARD crd = from._type;
        GlobalData.CARD_SUIT crds = from._suit;
        GlobalData.CARD_SIMPLE crdt = from._cadrType;
        bool cSw = from.bShow;

        from._type = to._type;
        from._suit = to._suit;
        from._cadrType = to._cadrType;
        from.bShow = to.bShow;

        to._type = crd;
        to._suit = crds;
        to._cadrType = crdt;
        to.bShow = cSw;
    }

    private Card FindCard(string crdName, ref FindFrom from)
    {
        GlobalData.CARD cardType = ParseCard(crdName);
        Card card = FindCard(cardType, ref from);
        return card;
    }

    /// <summary>
    /// Returns the first card of the given type, searching the center, the discard pile and seats 1
    /// to numPlayers, and sets from to the place where it was found. For a guest the seat roots are
    /// searched instead of their "all" children. When nothing matches it returns null and from is
    /// unchanged.
    /// </summary>
    private Card FindCard(GlobalData.CARD cardType, ref FindFrom from)
    {
        Transform[] trs = new Transform[numPlayers + 2];
        trs[0] = _posCenter;
        trs[1] = _posClear;
        trs[2] = isGuest == false ? GetTr(1) : _pos01Pl;
        trs[3] = isGuest == false ? GetTr(2) : _pos02Pl;
        if (numPlayers > 2) trs[4] = isGuest == false ? GetTr(3) : _pos03Pl;
        if (numPlayers == 4) trs[5] = isGuest == false ? GetTr(4) : _pos04Pl;

        Card findCard = null;
        int index = 0;
        foreach (Transform trFrom in trs)
        {
            Card[] buff = trFrom.GetComponentsInChildren<Card>();
            if (buff != null)
                for (int i = 0; i < buff.Length; i++)
                {
                    Card card = buff[i];
                    if (card._type == cardType)
                    {
                        findCard = card;
                        from = (index == 0 ? FindFrom.CardPoint :
                            (index == 1 ? FindFrom.ClearPoint :
                            (index == 2 ? FindFrom.Pl01Point :
                            (index == 3 ? FindFrom.Pl02Point :
                            (index == 4 ? FindFrom.Pl03Point : FindFrom.Pl04Point)))));
                        break;
                    }
                }
            buff = null;
            index++;
            if (findCard != null) break;
        }

        return findCard;
    }

    /// <summary>
    /// Returns the last card in child order that is still a placeholder, or null if none is left.
    /// </summary>
    private Card GetBolvanka(Transform from)
    {
        Card bolvanka = null;
        Card[] cards = from.GetComponentsInChildren<Card>();
        if (cards != null)
        {
            for (int i = cards.Length - 1; i > -1; i--)
            {
                Card card = cards[i];
                if (card.bBolvanka)
                {
                    bolvanka = card;
                    break;
                }
            }
        }
        cards = null;
        return bolvanka;
    }

    // конец цепи действий
    private void EndChain()
    {
        // Lets card plays in ReadHod and the deal in ChainHandingOut go on.
        bEndChain = true;
        if (!_bRestarting)
            waitingStep = false; // только после раздачи на рестарте не сбрасывать статус ожидания хода
    }

    /// <summary>
    /// Any seat number other than 1, 3 or 4 selects the second seat root.
    /// </summary>
    private void SetMyTransform()
    {
        Transform trPos = currPlayer == 1 ? _pos01Pl : _pos02Pl;
        if (currPlayer == 3) trPos = _pos03Pl;
        else if (currPlayer == 4) trPos = _pos04Pl;

        _trMyPl = trPos;
    }

    /// <summary>
    /// Returns the seat's "all" child, which holds its hand; the other seat methods parent cards
    /// there.
    /// </summary>
    private Transform GetTr(int posPl)
    {
        Transform trPos = posPl == 1 ? _pos01Pl : _pos02Pl;
        if (posPl == 3) trPos = _pos03Pl;
        else if (posPl == 4) trPos = _pos04Pl;

        Transform tr = trPos.FindChild("all");
        return tr;
    }

    /// <summary>
    /// The view seat is 1 for guests and currPlayer otherwise; seats are numbered from 1 as they
    /// are handed to GetPlayerPosOnCards.
    /// </summary>
    private void SetUsersPos()
    {
        Transform[] trs = new Transform[numPlayers];
        trs[0] = _pos01Pl;
        trs[1] = _pos02Pl;
        if (numPlayers > 2) trs[2] = _pos03Pl;
        if (numPlayers == 4) trs[3] = _pos04Pl;

        int num = 1;
        int index = isGuest ? 1 : currPlayer;
        foreach (Transform trPl in trs) GetPlayerPosOnCards(trPl, num++, index, numPlayers);

        SetAvasPos(index, numPlayers);
    }

    /// <summary>
    /// Off mobile, and with three or four players, each other seat is moved under its avatar anchor
    /// from "avaPoses/3" or "avaPoses/4". The anchor's screen point is shifted about 10 pixels
    /// sideways and 50 down and turned back into the world at depth 3, and the seat keeps its
    /// height. The view seat itself stays put. Each seat's stake pile is set per case, and its
    /// count label is placed over the pile.
    /// </summary>
    private void ScaleUsersPos()
    {
        if (GlobalData.IsMobile) return;

        Transform[] trs = new Transform[numPlayers];
        trs[0] = _pos01Pl;
        trs[1] = _pos02Pl;
        if (numPlayers > 2) trs[2] = _pos03Pl;
        if (numPlayers == 4) trs[3] = _pos04Pl;

        GameObject goRoot = GameObject.FindGameObjectWithTag("UI Root");
        Transform avaPoses = goRoot.transform.FindChild("avaPoses");

        Transform trPos4 = avaPoses.FindChild("4");
        Transform trPos3 = avaPoses.FindChild("3");

        int num = 1;
        int index = isGuest ? 1 : currPlayer;
        for (int i = 0; i < trs.Length; i++)
        {
            Transform trPl = trs[i];
            if (numPlayers == 4)
            {//4 p
                // The view seat (num equal to index) keeps its stake pile at (-7.21, -10, 4.37);
                // the other seats take the anchors in turn around the table.
                if (index == 1)
                {
                    if (num == 2)
                    {
                        Transform opos2 = trPos4.FindChild("2");
                        Vector3 sPic2 = cameraGUI2d.WorldToScreenPoint(opos2.position);
                        Vector3 wPos2 = _camera.ScreenToWorldPoint(new Vector3(sPic2.x + 10, sPic2.y - 50, 3));
                        trPl.position = new Vector3(wPos2.x, trPl.position.y, wPos2.z);
                        trPl.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.59f);
                        // GlobalData.Get2dPos places the count label from the world origin of the
                        // seat's stake pile.
                        txtCount[1].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 3)
                    {
                        Transform opos3 = trPos4.FindChild("3");
                        Vector3 sPic3 = cameraGUI2d.WorldToScreenPoint(opos3.position);
                        Vector3 wPos3 = _camera.ScreenToWorldPoint(new Vector3(sPic3.x, sPic3.y - 50, 3));
                        trPl.position = new Vector3(wPos3.x, trPl.position.y, wPos3.z);
                        trPl.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
                        txtCount[2].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 4)
                    {
                        Transform opos4 = trPos4.FindChild("4");
                        Vector3 sPic4 = cameraGUI2d.WorldToScreenPoint(opos4.position);
                        Vector3 wPos4 = _camera.ScreenToWorldPoint(new Vector3(sPic4.x - 10, sPic4.y - 50, 3));
                        trPl.position = new Vector3(wPos4.x, trPl.position.y, wPos4.z);
                        trPl.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
                        txtCount[3].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 1)
                    {
                        trPl.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                        txtCount[0].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                }
                else if (index == 2)
                {
                    if (num == 1)
                    {
                        Transform opos4 = trPos4.FindChild("4");
                        Vector3 sPic4 = cameraGUI2d.WorldToScreenPoint(opos4.position);
                        Vector3 wPos4 = _camera.ScreenToWorldPoint(new Vector3(sPic4.x - 10, sPic4.y - 50, 3));
                        trPl.position = new Vector3(wPos4.x, trPl.position.y, wPos4.z);
                        trPl.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
                        txtCount[0].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 3)
                    {
                        Transform opos2 = trPos4.FindChild("2");
                        Vector3 sPic2 = cameraGUI2d.WorldToScreenPoint(opos2.position);
                        Vector3 wPos2 = _camera.ScreenToWorldPoint(new Vector3(sPic2.x + 10, sPic2.y - 50, 3));
                        trPl.position = new Vector3(wPos2.x, trPl.position.y, wPos2.z);
                        trPl.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.59f);
                        txtCount[2].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 4)
                    {
                        Transform opos3 = trPos4.FindChild("3");
                        Vector3 sPic3 = cameraGUI2d.WorldToScreenPoint(opos3.position);
                        Vector3 wPos3 = _camera.ScreenToWorldPoint(new Vector3(sPic3.x, sPic3.y - 50, 3));
                        trPl.position = new Vector3(wPos3.x, trPl.position.y, wPos3.z);
                        trPl.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
                        txtCount[3].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 2)
                    {
                        trPl.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                        txtCount[1].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                }
                else if (index == 3)
                {
                    if (num == 1)
                    {
                        Transform opos3 = trPos4.FindChild("3");
                        Vector3 sPic3 = cameraGUI2d.WorldToScreenPoint(opos3.position);
                        Vector3 wPos3 = _camera.ScreenToWorldPoint(new Vector3(sPic3.x, sPic3.y - 50, 3));
                        trPl.position = new Vector3(wPos3.x, trPl.position.y, wPos3.z);
                        trPl.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
                        txtCount[0].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 2)
                    {
                        Transform opos2 = trPos4.FindChild("4");
                        Vector3 sPic2 = cameraGUI2d.WorldToScreenPoint(opos2.position);
                        Vector3 wPos2 = _camera.ScreenToWorldPoint(new Vector3(sPic2.x + 10, sPic2.y - 50, 3));
                        trPl.position = new Vector3(wPos2.x, trPl.position.y, wPos2.z);
                        trPl.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
                        txtCount[1].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 4)
                    {
                        Transform opos4 = trPos4.FindChild("2");
                        Vector3 sPic4 = cameraGUI2d.WorldToScreenPoint(opos4.position);
                        Vector3 wPos4 = _camera.ScreenToWorldPoint(new Vector3(sPic4.x - 10, sPic4.y - 50, 3));
                        trPl.position = new Vector3(wPos4.x, trPl.position.y, wPos4.z);
                        trPl.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.59f);
                        txtCount[3].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 3)
                    {
                        trPl.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                        txtCount[2].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                }
                else if (index == 4)
                {
                    if (num == 1)
                    {
                        Transform opos2 = trPos4.FindChild("2");
                        Vector3 sPic2 = cameraGUI2d.WorldToScreenPoint(opos2.position);
                        Vector3 wPos2 = _camera.ScreenToWorldPoint(new Vector3(sPic2.x - 10, sPic2.y - 50, 3));
                        trPl.position = new Vector3(wPos2.x, trPl.position.y, wPos2.z);
                        trPl.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.59f);
                        txtCount[0].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 2)
                    {
                        Transform opos3 = trPos4.FindChild("3");
                        Vector3 sPic3 = cameraGUI2d.WorldToScreenPoint(opos3.position);
                        Vector3 wPos3 = _camera.ScreenToWorldPoint(new Vector3(sPic3.x, sPic3.y - 50, 3));
                        trPl.position = new Vector3(wPos3.x, trPl.position.y, wPos3.z);
                        trPl.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
                        txtCount[1].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 3)
                    {
                        Transform opos4 = trPos4.FindChild("4");
                        Vector3 sPic4 = cameraGUI2d.WorldToScreenPoint(opos4.position);
                        Vector3 wPos4 = _camera.ScreenToWorldPoint(new Vector3(sPic4.x + 10, sPic4.y - 50, 3));
                        trPl.position = new Vector3(wPos4.x, trPl.position.y, wPos4.z);
                        trPl.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
                        txtCount[2].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 4)
                    {
                        trPl.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                        txtCount[3].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                }
            }
            else if (numPlayers == 3) // 3 p
            {
                // With three players each other seat goes to anchor "2" or "3" of "avaPoses/3";
                // for example, from seat 1, seat 2 uses anchor "2" and seat 3 uses anchor "3".
                if (index == 1)
                {
                    if (num == 2)
                    {
                        Transform opos2 = trPos3.FindChild("2");
                        Vector3 sPic2 = cameraGUI2d.WorldToScreenPoint(opos2.position);
                        Vector3 wPos2 = _camera.ScreenToWorldPoint(new Vector3(sPic2.x + 10, sPic2.y - 50, 3));
                        trPl.position = new Vector3(wPos2.x, trPl.position.y, wPos2.z);
                        trPl.FindChild("stake").localPosition = new Vector3(2.96f, -10f, 3.13f);
                        txtCount[1].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 3)
                    {
                        Transform opos3 = trPos3.FindChild("3");
                        Vector3 sPic3 = cameraGUI2d.WorldToScreenPoint(opos3.position);
                        Vector3 wPos3 = _camera.ScreenToWorldPoint(new Vector3(sPic3.x - 10, sPic3.y - 50, 3));
                        trPl.position = new Vector3(wPos3.x, trPl.position.y, wPos3.z);
                        trPl.FindChild("stake").localPosition = new Vector3(-3.08f, -10f, 3.47f);
                        txtCount[2].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 1)
                    {
                        trPl.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                        txtCount[0].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                }
                else if (index == 2)
                {
                    if (num == 1)
                    {
                        Transform opos3 = trPos3.FindChild("3");
                        Vector3 sPic3 = cameraGUI2d.WorldToScreenPoint(opos3.position);
                        Vector3 wPos3 = _camera.ScreenToWorldPoint(new Vector3(sPic3.x - 10, sPic3.y - 50, 3));
                        trPl.position = new Vector3(wPos3.x, trPl.position.y, wPos3.z);
                        trPl.FindChild("stake").localPosition = new Vector3(-3.71f, -10f, 3.59f);
                        txtCount[0].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 3)
                    {
                        Transform opos2 = trPos3.FindChild("2");
                        Vector3 sPic2 = cameraGUI2d.WorldToScreenPoint(opos2.position);
                        Vector3 wPos2 = _camera.ScreenToWorldPoint(new Vector3(sPic2.x + 10, sPic2.y - 50, 3));
                        trPl.position = new Vector3(wPos2.x, trPl.position.y, wPos2.z);
                        trPl.FindChild("stake").localPosition = new Vector3(3.17f, -10f, 3.59f);
                        txtCount[2].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 2)
                    {
                        trPl.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                        txtCount[1].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                }
                else if (index == 3)
                {
                    if (num == 1)
                    {
                        Transform opos2 = trPos3.FindChild("2");
                        Vector3 sPic2 = cameraGUI2d.WorldToScreenPoint(opos2.position);
                        Vector3 wPos2 = _camera.ScreenToWorldPoint(new Vector3(sPic2.x + 10, sPic2.y - 50, 3));
                        trPl.position = new Vector3(wPos2.x, trPl.position.y, wPos2.z);
                        trPl.FindChild("stake").localPosition = new Vector3(3.17f, -10f, 3.59f);
                        txtCount[0].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 2)
                    {
                        Transform opos4 = trPos3.FindChild("3");
                        Vector3 sPic4 = cameraGUI2d.WorldToScreenPoint(opos4.position);
                        Vector3 wPos4 = _camera.ScreenToWorldPoint(new Vector3(sPic4.x - 10, sPic4.y - 50, 3));
                        trPl.position = new Vector3(wPos4.x, trPl.position.y, wPos4.z);
                        trPl.FindChild("stake").localPosition = new Vector3(-3.71f, -10f, 3.59f);
                        txtCount[1].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                    else if (num == 3)
                    {
                        trPl.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                        txtCount[2].transform.position = GlobalData.Get2dPos(_camera, trPl.FindChild("stake").TransformPoint(vZero), cameraGUI2d);
                    }
                }
            }
            // num is the seat number of trs[i], compared with index to pick the case.
            num++;
        }
        trs = null;
    }
}
