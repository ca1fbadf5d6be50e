/*
 * Runs a trick-taking card table for two to four seats on top of BaseGame and keeps it in step
 * with a game server through HTTP form posts. Start picks an entry path from enterStatus:
 * InitGameData for a new player, RunGuest for a watcher, InitAsPlayer for replaying a finished
 * match, or ReloadGame for restoring one. Each path ends up feeding server lines to ReadHod,
 * either through the WaitAnswer polling loop or through StepByStep. ReadHod deals rounds, plays
 * cards, moves tricks to stakes and grants the turn. GameLateUpdate turns clicks into DoStep plus
 * SendDoHod, while bEndChain and waitingStep let coroutines wait for DOTween chains that finish in
 * EndChain.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Overrides BaseGame's StartGame, GameLateUpdate, ResizeScene, ClearGameDataEndExit, EndGame and
/// DestroyData hooks, and reads inherited state such as enterStatus, isPlayer, isGuest, _gGUI and
/// the cameras.
/// </summary>
public class KingManager : BaseGame
{
    /// <summary>
    /// Sent as api_2 in every form this class posts, and stored in GlobalData.game_ss_type once
    /// init succeeds.
    /// </summary>
    private const int _idGame = 15;
    #region variebles
    /// <summary>
    /// currPlayer is this client's 1-based seat. RunGuest sets it to -1, which makes ShowMyCards
    /// and SetMyCards do nothing.
    /// </summary>
    public int numPlayers = 4, currPlayer = 1;
    /// <summary>
    /// Each seat prefab is instantiated once in StartGame and must hold children named "all" (the
    /// hand) and "stake" (taken tricks); a "sort" object with layout slots is attached under it
    /// there.
    /// </summary>
    public GameObject _prefabPos01Player, _prefabPos02Player, _prefabPos03Player, _prefabPos04Player, _prefabPosCenter;
    public GameObject _prefabDeck, _prefabSortCards;
    
    /// <summary>
    /// Seat roots and the table root. GetTr, LayOutCards, ToStake and SetMyTransform all map seat
    /// numbers 1, 3 and 4 to their own root and send any other number to seat 2.
    /// </summary>
    private Transform _pos01Pl, _pos02Pl, _pos03Pl, _pos04Pl, _posCenter;
    private Deck _deck;

    private Transform trClaim, trInfo;
    /// <summary>
    /// One score label per GUI avatar, filled in Start from trAva_01..04. DestroyData clears all
    /// four by index, so Start must have created the array.
    /// </summary>
    private UILabel[] txtCount;

    private MainManager _mManager;
    private int idMatch, numGames;
    /// <summary>
    /// Id of the last server step applied. ReadHod drops any line whose id is not above it, and the
    /// do_wait posts send it as lid. It is -1 until a mode sets it.
    /// </summary>
    private int _lid = -1;
    /// <summary>
    /// False while an animation chain is running and true once EndChain or StepByStep marks it
    /// done. ChainHandingOut polls it before it goes on from dealing to revealing the hand.
    /// </summary>
    private bool bEndChain = true;
    /// <summary>
    /// Body of the last do_wait reply. WaitAnswer skips a reply equal to it, so the same batch is
    /// not read twice.
    /// </summary>
    private string _lastStep;

    /// <summary>
    /// Root of this client's seat. IsMyCard compares card grandparents against its name.
    /// </summary>
    private Transform _trMyPl;
    /// <summary>
    /// Set true when a step or restore names this seat as next. GameLateUpdate only plays a card
    /// while it is set and clears it on a play.
    /// </summary>
    public bool myGoing = false;
    public bool _playing = false;

    /// <summary>
    /// _selMyCard is the card raised by the first click. _throwCard is the last card DoStep sent to
    /// the table, which SendDoHod either lays out after "ok" or takes back.
    /// </summary>
    private Card _selMyCard, _throwCard;

    /// <summary>
    /// True for the duration of ChainHandingOut. While it is set, EndChain leaves waitingStep alone
    /// so WaitAnswer stays paused through the whole deal.
    /// </summary>
    private bool _bRestarting = false;
    /// <summary>
    /// Set by ReadHod on start_game. WaitAnswer holds further lines until EndChain (outside a
    /// restart) or ChainHandingOut clears it.
    /// </summary>
    private bool waitingStep = false;
    /// <summary>
    /// Time.time before which clicks are ignored. It is pushed 0.25 s ahead per handled hit and
    /// 0.55 s ahead when a card is taken back.
    /// </summary>
    private float nextTimerHit = 0;

    private RaycastHit hInfo;
    Camera _cameraGui2D;

    /// <summary>
    /// Local offsets under _posCenter where DoStep drops a played card, chosen by player count and
    /// by the seat's screen slot.
    /// </summary>
    private readonly Vector3 _v06 = new Vector3(0, 0, .6f);
    private readonly Vector3 _v9 = new Vector3(0, 0, 8);
    private readonly Vector3 _v47 = new Vector3(0, 0, -4.7f);
    private readonly Vector3 _v68 = new Vector3(0, 0, -6.8f);
    private readonly Vector3 v_496 = new Vector3(-6.4f, 0, 1.03f);
    private readonly Vector3 _v496 = new Vector3(6.4f, 0, 1.03f);

    private readonly Vector3 _v751 = new Vector3(-7.51f, 0, -0.91f);
    private readonly Vector3 _vZ1 = new Vector3(0, 0, 1);

    /// <summary>
    /// Every object StartGame instantiates (seat roots, table root, deck). DestroyData destroys and
    /// clears them.
    /// </summary>
    public List<GameObject> _allObjects;

    /// <summary>
    /// Count of cards put on the table this trick. ReadHod and DoStepShot raise it, TakeCardBack
    /// lowers it, DoStake resets it, and DoStepShot uses it to offset and stack cards.
    /// </summary>
    private int _numCardsCenter;

    #endregion  variebles

    /// <summary>
    /// Sets up a replay of a finished match: reads the seat list, prepares the GUI from seat 1's
    /// view, and hands over to ReadAllSteps.
    /// </summary>
    void InitAsPlayer()
    {
        // Field 0 of the state holds "count,id1,...,idN,nextSeat". The loop skips the first and
        // last entries, so for "3,10,20,30,2" with playerId 20 currPlayer becomes 2, and it stays
        // 1 when no id matches.
        string[] strStartState = _strStartState.Split('|');
        string[] strPlaers = strStartState[0].Split(',');
        numPlayers = int.Parse(strPlaers[0]);
        currPlayer = 1;
        for (int i = 1; i < strPlaers.Length - 1; i++)
        {
            if (int.Parse(strPlaers[i]) == GlobalData.playerId)
            {
                currPlayer = i;
            }
        }

        _gGUI.SetMySelf(1, numPlayers);
        for (int i = 1; i < numPlayers + 1; i++)
            _gGUI.GetUserInfo(i);
        _gGUI.HideLeftAvas(numPlayers);
        SetAvasPos(1, numPlayers);
        _gGUI.InitCounts(numPlayers);
        _gGUI.ChangeTipOnExit();
        // With _lid at 0, ReadHod accepts every replayed step whose id is above 0. Clearing
        // game_3d_click keeps GameLateUpdate from reacting to clicks during the replay.
        _lid = 0;
        GlobalData.game_3d_click = false;
        StartCoroutine(ReadAllSteps());
    }

    /// <summary>
    /// Makes one do_wait post for the whole match log. A reply replaces _strStartState and starts
    /// StepByStep, while an error is only logged and the replay goes no further.
    /// </summary>
    private IEnumerator ReadAllSteps()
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
            Debug.Log("do_wait: " + wwwData.error);
        else
        {
            _mManager.AddLogs("do_wait(0)=" + wwwData.text);
            _strStartState = wwwData.text;
            StartCoroutine(StepByStep());
        }
        wwwData.Dispose();
    }

    /// <summary>
    /// Replays the reply line by line. Each ReadHod is started but not awaited, and lines are 1.5 s
    /// apart, with 3 s more after a start_game line so the deal can finish before the next play
    /// arrives.
    /// </summary>
    private IEnumerator StepByStep()
    {
        yield return new WaitForSeconds(1f);

        string[] strList = _strStartState.Split('\n');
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
    /// Starts a watcher session. The table is drawn from seat 1's view, since isGuest makes the
    /// layout code use seat 1, and currPlayer -1 keeps any hand face-down.
    /// </summary>
    void RunGuest()
    {
        GlobalData.game_3d_click = false;
        idMatch = GlobalData.game_ss_idnt;
        currPlayer = -1;
        _gGUI.ChangeTipOnExit();

        string[] strStartState = _strStartState.Split('|');
        string[] strPlaers = strStartState[0].Split(',');
        numPlayers = int.Parse(strPlaers[0]);
        _gGUI.SetNumPlayers(numPlayers);
        // The last entry of field 0 is the seat to move, which is passed straight to the GUI.
        int currPl = int.Parse(strPlaers[strPlaers.Length - 1]);
        SendNextPlToGUI(currPl);
        _gGUI.SetMySelf(1, numPlayers);
        for (int i = 1; i < numPlayers + 1; i++)
        {
            _gGUI.GetUserInfo(i);
        }
        _gGUI.HideLeftAvas(numPlayers);
        SetAvasPos(1, numPlayers);
        StartGame();
        SetViewCamera();
        // Field 3 holds points separated by ';' and is rejoined with ',' for InitCounts, so
        // "5;-3;0" becomes "5,-3,0".
        string[] pointList = strStartState[3].Split(';');
        string tmpPoints = string.Empty;
        for (int i = 0; i < pointList.Length; i++)
        {
            tmpPoints += pointList[i];
            tmpPoints += i < pointList.Length - 1 ? "," : string.Empty;
        }
        _gGUI.InitCounts(numPlayers, tmpPoints);
        // LoadState runs as a coroutine, so polling starts at once and its first do_wait goes out
        // one second later with the _lid that LoadState has already set.
        StartCoroutine(LoadState(_strStartState));

        _playing = true;
        bEndChain = true;
        StartCoroutine(WaitAnswer(1));
    }

    /// <summary>
    /// Rebuilds a game in progress from a snapshot split on '|': [0] seat list, [2] last step id,
    /// [4] a ';' list of card groups. Card group [0] starts with the round number, [1] is the table
    /// cards, [pl+1] is seat pl's hand, and [pl+5] is seat pl's stake.
    /// </summary>
    private IEnumerator LoadState(string strState)
    {
        string[] arraySt = strState.Split('|');
        _lid = int.Parse(arraySt[2]);
        string[] strCards = arraySt[4].Split(';');

        string[] strElem0 = strCards[0].Split(',');
        numGames = int.Parse(strElem0[0]);
        SetClaim();

        // Table cards are parked under a temporary object so they are not among _posCenter's
        // children when hands and stakes are taken from the pile below.
        GameObject goLeft = new GameObject("left");
        if (strCards[1].Length > 0)
        {
            string[] strCardsOnTable = strCards[1].Split(',');
            foreach (string strCard in strCardsOnTable)
            {
                FindFrom from = FindFrom.No;
                Card needCard = FindCard(strCard, ref from);
                needCard.tr.parent = goLeft.transform;
            }
        }
        
        ScaleUsersPos();

        // Each seat takes the first N cards still under _posCenter, where N is the number of names
        // in its hand entry. Moved cards leave _posCenter, so the next seat's
        // GetComponentsInChildren returns the rest. Only this client's hand gets its real faces,
        // through SetMyCards.
        for (int pl = 1; pl < numPlayers + 1; pl++)
        {
            Transform tr = GetTr(pl);
            Card[] cards = _posCenter.GetComponentsInChildren<Card>();
            string[] cardsPl = strCards[pl + 1].Split(',');
            for (int i = 0; i < cardsPl.Length; i++)
            {
                cards[i].tr.parent = tr;
                cards[i].tr.localPosition = new Vector3(0, 1, 0);
                if (pl != currPlayer)
                    cards[i].tr.localScale = new Vector3(.5f, .5f, .5f);
            }
            HandingOutMobileCorrectins();

            StartCoroutine(LayOutCardsDelay(.5f, pl, false));
            if (pl == currPlayer)
            {
                SetMyCards(cardsPl);
                StartCoroutine(ShowMyCards(1.2f, currPlayer));
            }
        }

        // Waits for the hand layouts (0.5 s) and the reveal (1.2 s) before the stakes are filled.
        yield return new WaitForSeconds(2f);
        for (int pl = 1; pl < numPlayers + 1; pl++)
        {
            Transform trPos = pl == 1 ? _pos01Pl : _pos02Pl;
            if (pl == 3)
                trPos = _pos03Pl;
            else if (pl == 4)
                trPos = _pos04Pl;
            Transform trStake = trPos.FindChild("stake");
            // Stake entries sit at fixed indices 6 to 9 whatever the player count, and an empty
            // entry leaves that seat's stake hidden.
            int ind = pl + 5;
            if (strCards[ind].Length > 0)
            {
                string[] cardsPl = strCards[ind].Split(',');
                Card[] cards = _posCenter.GetComponentsInChildren<Card>();
                for (int i = 0; i < cardsPl.Length; i++)
                {
                    cards[i].tr.parent = trStake;
                    trStake.gameObject.SetActive(true);

                    Sequence sequence = DOTween.Sequence();
                    sequence.Append(cards[i].tr.DOLocalRotate(vRotZ360, .2f, RotateMode.Fast))
                            .Append(cards[i].tr.DOLocalMove(vZero, .3f))
                            .Append(cards[i].tr.DOScale(vOne, .3f));
                }
            }
        }

        Card[] cardsPls = goLeft.transform.GetComponentsInChildren<Card>();
        // Table cards were played in order by the seats before the one to move (the last number of
        // field 0). With seat 3 to move and two cards, they come from seats 1 and 2.
        string[] strPlaers = arraySt[0].Split(',');
        int fromPl = int.Parse(strPlaers[strPlaers.Length - 1]) - cardsPls.Length - 1 + numPlayers;
        for (int i = 0; i < cardsPls.Length; i++)
        {
            // The modulo keeps the seat in 1..numPlayers, so 4 becomes 4 % 4 + 1 = 1 and then 1 %
            // 4 + 1 = 2.
            fromPl = fromPl % numPlayers + 1;
            DoStep(cardsPls[i], fromPl);
        }
        // By now DoStep has reparented every parked card to _posCenter, so the temporary object is
        // empty when it is destroyed.
        Destroy(goLeft);
        yield return null;
    }

    /// <summary>
    /// Restores a participant into a running match: finds this client's seat by matching
    /// _mManager._myId against the ids in field 0, rebuilds the table from the snapshot, and
    /// resumes polling with clicks on.
    /// </summary>
    private void ReloadGame()
    {
        string[] strStartState = _strStartState.Split('|');
        string[] strPlaers = strStartState[0].Split(',');
        numPlayers = int.Parse(strPlaers[0]);
        _gGUI.SetNumPlayers(numPlayers);
        for (int i = 1; i < strPlaers.Length - 1; i++)
        {
            if (_mManager._myId == int.Parse(strPlaers[i]))
            {
                currPlayer = i;
                break;
            }
        }
        idMatch = GlobalData.game_ss_idnt;

        // Stores seat and player count in GlobalData the same way a fresh init does.
        GlobalData.game_u = currPlayer;
        GlobalData.game_numPls = numPlayers;
        _gGUI.SetNumPlayers(numPlayers);
        _gGUI.SetMySelf(currPlayer, numPlayers);

        for (int i = 1; i < strPlaers.Length - 1; i++)
        {
            _gGUI.GetUserInfo(i);
        }
        _gGUI.HideLeftAvas(numPlayers);
        string[] pointList = strStartState[3].Split(';');
        string tmpPoints = string.Empty;
        for (int i = 0; i < pointList.Length; i++)
        {
            tmpPoints += pointList[i];
            tmpPoints += i < pointList.Length - 1 ? "," : string.Empty;
        }
        _gGUI.InitCounts(numPlayers, tmpPoints);

        StartGame();
        SetViewCamera();
        Transform tr = GetTr(currPlayer);
        // GetTr returns the seat's "all" child, so its parent is the seat root that IsMyCard
        // expects.
        _trMyPl = tr.parent.transform;
        StartCoroutine(LoadState(_strStartState));

        int currPl = int.Parse(strPlaers[strPlaers.Length - 1]);
        SendNextPlToGUI(currPl);
        if (currPlayer == currPl)
            myGoing = true;

        _playing = true;
        bEndChain = true;
        GlobalData.game_3d_click = true;
        // Switches enterStatus to Player after the restore, so later checks of enterStatus treat
        // this session as a live player.
        enterStatus = ENTER_STATUS.Player;
        StartCoroutine(WaitAnswer(1));
    }

    /// <summary>
    /// Asks the server for a seat in a new match after waitTime. The reply is
    /// "seat;matchId;players", e.g. "2;517;4" gives currPlayer 2, idMatch 517 and numPlayers 4. No
    /// table is built here; RestartGame builds it when a start_game step arrives.
    /// </summary>
    private IEnumerator InitGameData(float waitTime)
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
            _mManager.AddLogs("init: " + wwwData.error);
        else if (wwwData.text.Length > 3)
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
            StartCoroutine(WaitAnswer(1));

            GameObject goGUI = GameObject.FindGameObjectWithTag("GUI");
            if (goGUI != null)
            {
                // The GUI is found again by tag instead of through _gGUI, and this is skipped
                // silently if no object carries the tag.
                var gameGUI = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
                gameGUI.SetMySelf(currPlayer, numPlayers);
                for (int i = 1; i < numPlayers + 1; i++)
                    gameGUI.GetUserInfo(i);
                gameGUI.InitCounts(numPlayers);
                gameGUI.HideLeftAvas(numPlayers);
            }
        }
        wwwData.Dispose();
    }

    /// <summary>
    /// Polls the server while _playing is set. Each reply longer than three characters that differs
    /// from the last one is split into lines, and each line goes to ReadHod one second apart. The
    /// loop then waits while waitingStep is set, so a new deal finishes before later plays are
    /// drawn. Errors are logged and polling continues.
    /// </summary>
    private IEnumerator WaitAnswer(float waitTime)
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
                _mManager.AddLogs("do_wait: " + wwwData.error);
            else if (wwwData.text.Length > 3 && wwwData.text != _lastStep)
            {
                _lastStep = wwwData.text;
                
                _mManager.AddLogs("do_wait:" + wwwData.text);
                string[] strList = _lastStep.Split('\n');
                foreach (string str in strList)
                {
                    StartCoroutine(ReadHod(str));
                    yield return new WaitForSeconds(1f);
                    while (waitingStep)
                        yield return new WaitForSeconds(.25f);
                }
            }
            wwwData.Dispose();
        }
    }
    /// <summary>
    /// Sends this client's move, resending every second until a non-empty reply arrives or _playing
    /// is cleared. A transport error is logged and retried.
    /// </summary>
    private IEnumerator SendDoHod(string strHod)
    {
        if (_mManager == null)
            yield break;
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

            if (wwwData.error != null)
                _mManager.AddLogs("do_hod: " + wwwData.error);
            else if (wwwData.text.Length > 0)
            {
                // On "ok", the hand the card left is closed up after 0.2 s. Any other non-empty
                // text counts as a rejection: the card returns to the hand and the turn is given
                // back.
                if (wwwData.text == "ok") 
                {
                    if (_throwCard != null)
                    {
                        StartCoroutine(LayOutCardsDelay(.2f, currPlayer, true));
                        _throwCard = null;
                    }
                }
                else
                {
                    StartCoroutine(TakeCardBack(_throwCard, currPlayer));
                    _throwCard = null;
                    myGoing = true;
                }
                _mManager.AddLogs("do_hod(" + strHod + "):" + wwwData.text);
                wwwData.Dispose();
                break;
            }
            yield return new WaitForSeconds(1f);
        }
    }
    /// <summary>
    /// Applies one server line "lid;seat;payload;nextSeat". Seat 0 carries match events: start_game
    /// with the new hand, chet or chet_end with scores, and end_game with result and prizes. Any
    /// other seat carries "hod,1,card" for a play or "hod,2" for that seat taking the trick.
    /// </summary>
    private IEnumerator ReadHod(string strData)
    {
        string[] answer = strData.Split(';');

        int getLid = int.Parse(answer[0]);
        // Stale or repeated lines are logged and dropped before anything changes, which keeps _lid
        // rising.
        if (getLid <= _lid)
        {
            _mManager.AddLogs("!lids!: getLid=" + getLid + " _lid=" + _lid);
            yield break;
        }
        _lid = getLid;
        int numPlayer = int.Parse(answer[1]);
        int nextPl = int.Parse(answer[3]);

        SendNextPlToGUI(nextPl);
        
        if (numPlayer == 0)
        {
            string[] strHod = answer[2].Split(',');
            if (strHod[0] == "start_game")
            {
                // Holding waitingStep stops WaitAnswer from feeding plays of the new round before
                // the deal is drawn. The wait is 0.1 s on the first round or when isPlayer is set,
                // and 4 s otherwise.
                waitingStep = true;
                yield return new WaitForSeconds(numGames == 0 || isPlayer ? .1f : 4f);
                RestartGame(nextPl, answer[2]);
                // Leaving here also skips the turn check at the end; RestartGame's ChainHandingOut
                // sets myGoing itself.
                yield break;
            }
            else if (strHod[0] == "chet" || strHod[0] == "chet_end")
            {
                string strCount = string.Empty;
                // Drops the event word and rejoins the rest, so "chet,10,-5,0" gives "10,-5,0".
                for (int i = 1; i < strHod.Length; i++)
                {
                    strCount += strHod[i];
                    strCount += i < strHod.Length - 1 ? "," : string.Empty;
                }
                if (strHod[0] == "chet")
                    SendToGuiChet(strCount, true);
                else _gGUI.GameStatusCounts(strCount);
            }
            else if (strHod[0] == "end_game")
            {
                int result = int.Parse(strHod[1]);
                _gGUI.GameStatusShow(result);
                // After the result, entry i goes to seat i - 1, so strHod[2] is seat 1's prize.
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
            if (strHod[0] == "hod" && strHod[1] == "1")
            {
                // This client's own play was already animated by GameLateUpdate, so in that case
                // only _throwCard is cleared. Opponents' plays, and every play when isPlayer or
                // isGuest is set, are drawn here.
                if (numPlayer != currPlayer || isPlayer || isGuest)
                {
                    _numCardsCenter++;
                    FindFrom from = FindFrom.No;
                    Card needCard = FindCard(strHod[2], ref from);
                    if (needCard == null)
                    {
                        _mManager.AddLogs("can't find card: " + strHod[2]);
                    }
                    else if (from == FindFrom.Center)
                    {
                        _mManager.AddLogs("card on a table");
                    }
                    else if ((int)from != numPlayer)
                    {
                        Transform tr = GetTr(numPlayer);
                        Card bolvanka = GetBolvanka(tr);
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
                }
                else
                    _throwCard = null;
            }
            else if (strHod[0] == "hod" && strHod[1] == "2")
            {
                // Moves every table card to the taking seat's stake after 1.5 s.
                StartCoroutine(ToStake(1.5f, numPlayer));
            }
        }

        // Only sets the turn and never clears it; GameLateUpdate clears myGoing when a card is
        // played.
        if (nextPl == currPlayer)
            myGoing = true;
    }

    /// <summary>
    /// Handles clicks on this client's hand. A left click on a new card raises it, lowering any
    /// previous one. A left click on the raised card plays it if it is this client's turn. A right
    /// click lowers the raised card. Each handled hit blocks further clicks for 0.25 s.
    /// </summary>
    public override void GameLateUpdate()
    {
        if (!_playing || !GlobalData.game_3d_click)
            return;

        bool btn2 = Input.GetButton("Fire2");
        bool btn1 = Input.GetButton("Fire1");
        if (btn1 || btn2)
            if (Time.time > nextTimerHit)
            {
                Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hInfo, 300))
                {
                    Card card = hInfo.collider.gameObject.GetComponent<Card>();
                    // A hit on anything outside this client's hand returns here, which also skips
                    // the right-click deselect below. A right click that hits nothing still
                    // deselects.
                    if (!IsMyCard(card))
                        return;

                    nextTimerHit = Time.time + .25f;
                    if (btn1)
                    {
                        if (_selMyCard == null || _selMyCard.name != card.name)
                        {
                            if (_selMyCard != null)
                                SelectCard(_selMyCard.tr.localPosition.z - 4, _selMyCard);
                            _selMyCard = card;
                            // SaveState runs before the card is raised, so TakeCardBack can return
                            // it to its resting pose if the server rejects the move.
                            _selMyCard.SaveState();
                            SelectCard(card.tr.localPosition.z + 4, card);
                            return;
                        }
                    }

                    if (btn1 && _selMyCard != null && _selMyCard._type == card._type)
                    {
                        if (myGoing)
                        {
                            // DoStep stores the card in _throwCard, which is the value sent below.
                            // Without a MainManager (local test) myGoing stays true and nothing is
                            // sent.
                            DoStep(_selMyCard, currPlayer);
                            _selMyCard = null;
                            if (_mManager != null)
                            {
                                myGoing = false;
                                StartCoroutine(SendDoHod(_throwCard._type.ToString()));
                            }
                        }
                    }
                }

                if (btn2 && _selMyCard != null)
                {
                    SelectCard(_selMyCard.tr.localPosition.z - 4, _selMyCard);
                    _selMyCard = null;
                }
            }
    }

    /// <summary>
    /// bEndChain stays false until the 0.2 s raise or lower finishes.
    /// </summary>
    private void SelectCard(float posZ, Card card)
    {
        bEndChain = false;
        card.tr.DOLocalMoveZ(posZ, .2f)
            .OnComplete(EndChain);
    }

    /// <summary>
    /// Moves a card to the table in front of seat toPl. Rotation and offset depend on the player
    /// count and on GetAvaPos(toPl), and a watcher counts as seat 1. In the 3-player case an avaPos
    /// outside 1..3 only reparents the card.
    /// </summary>
    private void DoStep(Card card, int toPl)
    {
        card.tr.parent = _posCenter;

        int curPl = enterStatus == ENTER_STATUS.Guest ? 1 : currPlayer;
        int avaPos = GetAvaPos(toPl);

        // With two players the choice depends on whose card it is: for viewer seat 1 its own card
        // goes to _v06 and the opponent's to _v9, and for viewer seat 2 the two are reversed.
        if (numPlayers == 2 && curPl == 1)
        {
            if (toPl == curPl)
            {
                card.tr.DOScale(vOne, .2f);
                card.tr.DOLocalRotate(vRotZ180, .25f, RotateMode.Fast);
                card.tr.DOLocalMove(_v06, .3f);
            }
            else
            {
                card.tr.DOScale(vOne, .2f);
                card.tr.DOLocalRotate(vRotZ180, .25f, RotateMode.Fast);
                card.tr.DOLocalMove(_v9, .3f);
            }
        }

        else if (numPlayers == 2 && curPl == 2)
        {
            if (toPl == curPl)
            {
                card.tr.DOScale(vOne, .2f);
                card.tr.DOLocalRotate(new Vector3(0, -180, 180), .25f, RotateMode.Fast);
                card.tr.DOLocalMove(_v9, .3f);
            }
            else
            {
                card.tr.DOScale(vOne, .2f);
                card.tr.DOLocalRotate(vRotZ180, .25f, RotateMode.Fast);
                card.tr.DOLocalMove(_v06, .3f);
            }
        }

        else if (numPlayers == 3)
        {
            if (avaPos == 1)
            {
                card.tr.DOScale(vOne, .2f);
                card.tr.DOLocalRotate(vRotZ180, .5f, RotateMode.Fast);
                card.tr.DOLocalMove(_v47, .3f);
            }
            else if (avaPos == 2)
            {
                card.tr.DOScale(vOne, .2f);
                card.tr.DOLocalRotate(new Vector3(0, 120, 180), .25f, RotateMode.Fast);
                card.tr.DOLocalMove(v_496, .3f);
            }
            else if (avaPos == 3)
            {
                card.tr.DOScale(vOne, .2f);
                card.tr.DOLocalRotate(new Vector3(0, -120, 180), .25f, RotateMode.Fast);
                card.tr.DOLocalMove(_v496, .3f);
            }
        }
        else
        {
            if (avaPos == 1)
            {
                card.tr.DOScale(vOne, .2f);
                card.tr.DOLocalRotate(vRotZ180, .25f, RotateMode.Fast);
                card.tr.DOLocalMove(_v68, .3f);
            }
            else if (avaPos == 2)
            {
                card.tr.DOScale(vOne, .2f);
                card.tr.DOLocalRotate(new Vector3(0, -60, 180), .25f, RotateMode.Fast);
                card.tr.DOLocalMove(_v751, .3f);
            }
            else if (avaPos == 3)
            {
                card.tr.DOScale(vOne, .2f);
                card.tr.DOLocalRotate(vRotZ180, .25f, RotateMode.Fast);
                card.tr.DOLocalMove(_vZ1, .3f);
            }
            else if (avaPos == 4)
            {
                card.tr.DOScale(vOne, .2f);
                card.tr.DOLocalRotate(new Vector3(0, 60, 180), .25f, RotateMode.Fast);
                card.tr.DOLocalMove(new Vector3(7.51f, 0, -.9f), .3f);
            }
        }
        if (toPl == currPlayer)
            SoundManager.Instance.PlaySound(_gGUI.clips[1]);

        _throwCard = card;
        // This client's own hand in normal play is closed up by SendDoHod after "ok", so a
        // rejected card finds its old slot still free.
        if (toPl != currPlayer || isPlayer || isGuest)
            StartCoroutine(LayOutCardsDelay(.2f, toPl, true));
    }

    /// <summary>
    /// Puts a card on the table at once, with no tween. Height grows 0.2 per card already counted,
    /// and x moves 1.25 per card. Opponents get random jitter in x and z, while this client's card
    /// sits at x 0 and z +1 (two players) or -1. For example, the third card from an opponent lands
    /// near x 2.5, y 0.4.
    /// </summary>
    private void DoStepShot(Card card, int toPl)
    {
        card.tr.DOKill();
        card.tr.parent = _posCenter;
        card.tr.localScale = vOne;
        float y = _numCardsCenter * .2f;

        float x = toPl == currPlayer ? 0 : UnityEngine.Random.Range(-.5f, .51f);
        int localZ = numPlayers == 2 ? 1 : -1;
        float z = toPl == currPlayer ? localZ : UnityEngine.Random.Range(-.5f, .51f);
        
        x += _numCardsCenter * 1.25f;

        card.tr.localPosition = new Vector3(x, y, z);

        // Random.Range with int arguments excludes the maximum, so this adds -1 or 0.
        float yRot = card.tr.localRotation.y + UnityEngine.Random.Range(-1, 1);
        card.tr.localEulerAngles = new Vector3(0, yRot, 180);

        _numCardsCenter++;
        _throwCard = card;
        if (toPl > 0)
            StartCoroutine(LayOutCardsDelay(.2f, toPl, true));
    }

    public override void ResizeScene()
    {
        // Seat placement reads the GUI camera, so nothing runs before StartGame has found it.
        // Two-player desktop tables have no layout in ScaleUsersPos.
        if (_cameraGui2D != null && numPlayers > 2)
            ScaleUsersPos();
    }
    
    /// <summary>
    /// Picks the round's rule text from numGames 1 to 14, and any other value leaves it empty. It
    /// is shown in the claim popup after 5 s and written into the KingInfo label right away.
    /// </summary>
    private void SetClaim()
    {
        string str = string.Empty;
        if (numGames == 1)
            str = "Не брать взяток!";
        else if (numGames == 2)
            str = "Не брать валетов!";
        else if (numGames == 3)
            str = "Не брать дам!";
        else if (numGames == 4)
            str = "Не брать червей!";
        else if (numGames == 5)
            str = "Не брать Кинга!";
        else if (numGames == 6)
            str = "Не брать 2 последние взятки!";
        else if (numGames == 7)
            str = "Ералаш отрицательный!";
        else if (numGames == 8)
            str = "Брать взятки!";
        else if (numGames == 9)
            str = "Брать валеты!";
        else if (numGames == 10)
            str = "Брать дамы!";
        else if (numGames == 11)
            str = "Брать червей!";
        else if (numGames == 12)
            str = "Брать Кинга!";
        else if (numGames == 13)
            str = "Брать 2 последние взятки!";
        else if (numGames == 14)
            str = "Ералаш положительный!";

        StartCoroutine(ClaimRound(str, 5));
        trInfo.FindChild("txt").GetComponent<UILabel>().text = str;
    }
    private IEnumerator ClaimRound(string strText, float startDelay)
    {
        yield return new WaitForSeconds(startDelay);

        ControlElement ctrlEl = trClaim.GetComponent<ControlElement>();
        // The popup stays 4 s when isGuest or isPlayer is set and 100 s otherwise. The info panel
        // opens when that time ends.
        ctrlEl._timerView = (isGuest || isPlayer) ? 4 : 100;
        ctrlEl.Show(strText, false);
        StartCoroutine(ShowInfoW(ctrlEl._timerView));
    }

    private IEnumerator ShowInfoW(float startDelay)
    {
        yield return new WaitForSeconds(startDelay);
        ShowInfo();
    }

    public void ShowInfo()
    {
        trInfo.gameObject.SetActive(true);
    }

    public override void ClearGameDataEndExit(bool bGoToMenu)
    {
        // Kills every running DOTween tween. RestartGame calls this before rebuilding, so tweens
        // from the last round do not keep moving reused cards.
        DOTween.Clear(false);
    }

    public override void EndGame()
    {
        if (_camera != null)
            _camera.gameObject.SetActive(true);
        if (_camera2d != null)
            _camera2d.gameObject.SetActive(true);
    }

    /// <summary>
    /// Tears the game down: clearing _playing ends the WaitAnswer and SendDoHod loops at their next
    /// check, spawned objects are destroyed, labels and the claim popup are cleared, and this
    /// object is destroyed after 0.2 s.
    /// </summary>
    protected override void DestroyData()
    {
        _playing = false;
        foreach (var item in _allObjects)
            Destroy(item);
        _allObjects.Clear();

        if (trInfo != null)
            trInfo.gameObject.SetActive(false);

        txtCount[0].text = string.Empty;
        txtCount[1].text = string.Empty;
        txtCount[2].text = string.Empty;
        txtCount[3].text = string.Empty;

        if (trClaim != null)
        {
            var ctrlEl = trClaim.GetComponent<ControlElement>();
            ctrlEl.Show(string.Empty, false);
            trClaim.gameObject.SetActive(false);
        }
        EndGame();
        Destroy(gameObject, .2f);
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Finds the shared managers and GUI, then starts the mode chosen by enterStatus. Without a
    /// MainManager it runs a local table with a fixed eight-card hand dealt to every seat, and no
    /// server traffic.
    /// </summary>
    private void Start()
    {
        name = "_King";
        GameObject goMain = GameObject.FindGameObjectWithTag("MainManager");
        if (goMain != null)
            _mManager = goMain.GetComponent<MainManager>();

        if (_gGUI == null)
        {
            GameObject goGUI = GameObject.FindGameObjectWithTag("GUI");
            // Assumes an object tagged "GUI" with a GameGUI child exists whenever _gGUI was not
            // set beforehand.
            _gGUI = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
        }
        _gGUI._currGame = this;

        if (_panelGames == null)
            _panelGames = GameObject.FindGameObjectWithTag("panelGames");

        if (_panelGames != null)
        {
            trClaim = _panelGames.transform.FindChild("Claim");
            trInfo = _panelGames.transform.FindChild("KingInfo");
            txtCount = new UILabel[4];
            txtCount[0] = _gGUI.trAva_01.FindChild("txtCount").GetComponent<UILabel>();
            txtCount[1] = _gGUI.trAva_02.FindChild("txtCount").GetComponent<UILabel>();
            txtCount[2] = _gGUI.trAva_03.FindChild("txtCount").GetComponent<UILabel>();
            txtCount[3] = _gGUI.trAva_04.FindChild("txtCount").GetComponent<UILabel>();
        }

        if (GlobalData.IsMobile)
        {
            GameObject goBackCamera = GameObject.FindGameObjectWithTag("BackgroundCamera");
            if (goBackCamera != null)
            {
                BackTextureGUI _backGround = goBackCamera.transform.FindChild("backTexture").GetComponent<BackTextureGUI>();
                _backGround.SetTexture(0);
                goBackCamera.GetComponent<Camera>().enabled = true;
            }
        }

        if (goMain == null)
        {
            StartGame();
            GlobalData.game_3d_click = myGoing = _playing = true;
            SetViewCamera();
            SetUsersPos();
            // Names are parsed by ParseCard into this client's hand. Each seat gets as many cards
            // as the array has entries.
            string[] cards = { "c_7", "c_8", "c_9", "c_10", "c_k", "c_a", "c_j", "c_q" };
            StartCoroutine(ChainHandingOut(cards, currPlayer));
        }

        if (_mManager != null)
        {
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

    #region Methods
    /// <summary>
    /// Builds or reuses the table. Cameras, seat roots, the table root and the deck are created
    /// only while their fields are null, so RestartGame reuses them. Stakes are hidden, seats
    /// positioned, and every deck card stacked under _posCenter, the nth at height 0.02·n,
    /// unrotated and at unit scale.
    /// </summary>
    public override void StartGame()
    {
        // -- CAMERA -- //
        if (_camera == null)
        {
            GameObject goMainCamera = GameObject.FindGameObjectWithTag("MainCamera");
            _camera = goMainCamera.GetComponent<Camera>();
        }
        if (_camera2d == null)
        {
            GameObject goGameCamera = GameObject.FindGameObjectWithTag("GameCamera2D");
            _camera2d = goGameCamera.GetComponent<Camera>();
        }
        if (_cameraGui2D == null)
        {
            GameObject goANGUICamera = GameObject.FindGameObjectWithTag("Camera2D");
            _cameraGui2D = goANGUICamera.GetComponent<Camera>();
        }
        GameObject goBackCamera = GameObject.FindGameObjectWithTag("BackgroundCamera");
        if (goBackCamera != null)
            goBackCamera.GetComponent<Camera>().enabled = true;
        // -- CAMERA -- //

        if (_pos01Pl == null)
        {
            _pos01Pl = Instantiate(_prefabPos01Player).transform;
            _pos01Pl.name = "pl01";
            GameObject sort = Instantiate(_prefabSortCards); sort.name = "sort";
            sort.transform.parent = _pos01Pl;
            _allObjects.Add(_pos01Pl.gameObject);
        }
        if (_pos02Pl == null)
        {
            _pos02Pl = Instantiate(_prefabPos02Player).transform;
            _pos02Pl.name = "pl02";
            GameObject sort = Instantiate(_prefabSortCards); sort.name = "sort";
            sort.transform.parent = _pos02Pl;
            _allObjects.Add(_pos02Pl.gameObject);
        }
        if (_pos03Pl == null)
        {
            _pos03Pl = Instantiate(_prefabPos03Player).transform;
            _pos03Pl.name = "pl03";
            GameObject sort = Instantiate(_prefabSortCards); sort.name = "sort";
            sort.transform.parent = _pos03Pl;
            _allObjects.Add(_pos03Pl.gameObject);
        }
        if (_pos04Pl == null)
        {
            _pos04Pl = Instantiate(_prefabPos04Player).transform;
            _pos04Pl.name = "pl04";
            GameObject sort = Instantiate(_prefabSortCards); sort.name = "sort";
            sort.transform.parent = _pos04Pl;
            _allObjects.Add(_pos04Pl.gameObject);
        }
        if (_posCenter == null)
        {
            _posCenter = Instantiate(_prefabPosCenter).transform;
            _posCenter.name = "posCenter";
            _allObjects.Add(_posCenter.gameObject);
        }

        _pos01Pl.FindChild("stake").gameObject.SetActive(false);
        _pos02Pl.FindChild("stake").gameObject.SetActive(false);
        _pos03Pl.FindChild("stake").gameObject.SetActive(false);
        _pos04Pl.FindChild("stake").gameObject.SetActive(false);

        SetMyTransform();
        SetUsersPos();
        
        if (GlobalData.IsMobile)
        {
            _posCenter.position = new Vector3(692.63f, _posCenter.position.y, -914);
            _posCenter.DOScale(new Vector3(1.2f, 1.2f, 1.2f), .3f);
        }

        if (_deck == null)
        {
            GameObject deckObj = Instantiate(_prefabDeck);
            _deck = deckObj.GetComponent<Deck>();
            _allObjects.Add(deckObj);
        }
        // CreateCards runs on every call, including each restart, and its cards are then stacked
        // as the draw pile that HandingOut deals from.
        _deck.CreateCards();

        _posCenter.localScale = GlobalData.IsMobile ? new Vector3(1.2f, 1, 1.2f) : vOne;
        float add = 0f;
        foreach (var card in _deck.Cards)
        {
            card.tr.parent = _posCenter;
            card.tr.eulerAngles = vZero;
            card.tr.localPosition = new Vector3(0, add, 0);
            card.tr.localScale = vOne;
            add += .02f;
        }
    }

    /// <summary>
    /// Switches to the 3D camera looking straight down, orthographic with size 20, and hides the 2D
    /// game camera.
    /// </summary>
    void SetViewCamera()
    {
        _camera.gameObject.SetActive(true);
        _camera2d.gameObject.SetActive(false);

        _camera.transform.rotation = Quaternion.Euler(90, 0, 0);
        _camera.orthographic = true;
        _camera.orthographicSize = 20;
    }

    /// <summary>
    /// Starts the next round: numGames goes up before SetClaim so the new rule is shown. Then
    /// tweens are killed, the table rebuilt, and the "start_game" token stripped, so
    /// "start_game,c_7,n_a" becomes ["c_7","n_a"] for dealing.
    /// </summary>
    private void RestartGame(int nextPl, string strHod)
    {
        myGoing = false;
        _selMyCard = null;
        _throwCard = null;
        numGames++;
        trInfo.gameObject.SetActive(false);
        SetClaim();

        ClearGameDataEndExit(false);
        StartGame();
        SetViewCamera();
        string[] arrCards = strHod.Split(',');
        string[] newCards = new string[arrCards.Length - 1];
        for (int i = 0; i < newCards.Length; i++)
        {
            newCards[i] = arrCards[i + 1];
        }
        bEndChain = true;
        StartCoroutine(ChainHandingOut(newCards, nextPl));
    }

    /// <summary>
    /// Deals a round and reveals this client's hand. cards.Length is the hand size, with one card
    /// per seat per pass. The routine waits for the last dealt card's EndChain, swaps real faces
    /// into this client's hand, lays out all hands, and after 2 s grants the turn.
    /// </summary>
    private IEnumerator ChainHandingOut(string[] cards, int nextPl)
    {
        _bRestarting = true;
        ScaleUsersPos();
        StartCoroutine(HandingOut(0, cards.Length, _posCenter, true));
        yield return new WaitForSeconds(.5f);
        while (!bEndChain)
            yield return new WaitForSeconds(.2f);

        bEndChain = false;
        if (!isGuest)
        {
            SetMyCards(cards);
            yield return new WaitForSeconds(.2f);
            // SetMyCards has just called EndChain when this client has a seat, so this leaves
            // bEndChain equal to isPlayer.
            bEndChain = isPlayer && bEndChain;
        }

        HandingOutMobileCorrectins();
        for (int i = 0; i < numPlayers; i++)
            LayOutCards(i + 1, false);

        StartCoroutine(ShowMyCards(2f, currPlayer));
        yield return new WaitForSeconds(2f);
        _bRestarting = false;
        if (nextPl == currPlayer)
            myGoing = true;
        // For other modes, waitingStep is cleared by the first EndChain after _bRestarting drops,
        // such as the reveal of the last hand card.
        if (isGuest || isPlayer)
            waitingStep = false;
    }

    /// <summary>
    /// On mobile, scales this client's hand to 2 and every other hand to 0.4 over 0.3 s.
    /// </summary>
    private void HandingOutMobileCorrectins()
    {
        if (!GlobalData.IsMobile)
            return;

        for (int i = 1; i < numPlayers + 1; i++)
        {
            Transform tr = GetTr(i);
            tr.DOScale(currPlayer != i ? new Vector3(.4f, .4f, .4f) : new Vector3(2f, 2f, 2f), .3f);
        }
    }

    /// <summary>
    /// Returns the card's grandparent name if there is one, otherwise its parent's. For a card in a
    /// hand ("pl02/all/card") this gives the seat root name "pl02".
    /// </summary>
    string GetParentName(Card card)
    {
        string str = string.Empty;
        if (card.tr.parent.transform.parent != null)
            str = card.tr.parent.transform.parent.name;
        else if (card.tr.parent != null)
            str = card.tr.parent.name;
        return str;
    }

    /// <summary>
    /// Gives this client's hand the real card crdName. The table and seats are searched in order
    /// for the first card of that type. If it already sits in the hand (toMy's parent is that seat
    /// root) it only loses its bBolvanka flag. Otherwise its face is swapped onto the hand's last
    /// flagged card.
    /// </summary>
    private void SwapMyCards(Transform toMy, string crdName)
    {
        Transform[] trs = new Transform[numPlayers + 1];
        trs[0] = _posCenter;
        trs[1] = _pos01Pl;
        trs[2] = _pos02Pl;
        if (numPlayers > 2)
            trs[3] = _pos03Pl;
        if (numPlayers == 4)
            trs[4] = _pos04Pl;

        Card findCard = null;
        GlobalData.CARD card = ParseCard(crdName);

        foreach (var tr in trs)
        {
            foreach (var c in tr.GetComponentsInChildren<Card>())
            {
                if (c._type == card)
                {
                    findCard = c;
                    break;
                }
            }
            if (findCard != null)
                break;
        }

        if (findCard == null)
        {
            _mManager.AddLogs("swapping is error on: " + crdName + " for:" + toMy.name);
            return;

        }

        string pr = GetParentName(findCard);
        if (pr == toMy.parent.name)
        {
            findCard.bBolvanka = false;
        }
        else
        {
            Card swapCard = GetBolvanka(toMy);
            if (findCard == null || swapCard == null)
            {
                if (findCard == null)
                {
                    _mManager.AddLogs("findCard == null: swapCard=" + swapCard.name + " need card=" + crdName);
                }
                else if (swapCard == null)
                {
                    _mManager.AddLogs("swapCard == null: findCard=" + findCard.name + " need card=" + crdName);
                }
            }
            SwappingCards(findCard, swapCard);
            swapCard.bBolvanka = false;
        }
    }

    /// <summary>
    /// Exchanges two cards' faces in place: the "img" children swap parents while keeping their
    /// local pose, and type, suit, simple type and bShow are swapped. Both Card objects keep their
    /// parent and position, and bBolvanka is left for the caller.
    /// </summary>
    private void SwappingCards(Card from, Card to)
    {
        if (from == null || to == null)
        {
            if (_mManager != null)
                _mManager.AddLogs("empy in swapping: " + (from == null ? "from=null to:" + to._type.ToString() : "to=null from:" + from._type.ToString()));
            else Debug.Log("empy in swapping: " + (from == null ? "from=null to:" + to._type.ToString() : "to=null from:" + from._type.ToString()));
            return;
        }
        Transform from_img = from.tr.FindChild("img");
        Transform to_img = to.tr.FindChild("img");

        from_img.SetParent(to.tr, false);
        to_img.SetParent(from.tr, false);

        GlobalData.CARD tmpCARD = from._type;
        GlobalData.CARD_SUIT tmpCARD_SUIT = from._suit;
        GlobalData.CARD_SIMPLE tmpCARD_SIMPLE = from._cadrType;
        bool tmpBShow = from.bShow;

        from._type = to._type;
        from._suit = to._suit;
        from._cadrType = to._cadrType;
        from.bShow = to.bShow;

        to._type = tmpCARD;
        to._suit = tmpCARD_SUIT;
        to._cadrType = tmpCARD_SIMPLE;
        to.bShow = tmpBShow;
    }

    private Card FindCard(string crdName, ref FindFrom from)
    {
        GlobalData.CARD card = ParseCard(crdName);
        Card findCard = FindCard(card, ref from);
        return findCard;
    }
    /// <summary>
    /// Searches the table first, then seats 1 to numPlayers, and returns the first card of that
    /// type. from reports where it was found: index 0 is Center, 1 MyPl, 2 rPl, 3 pPl and 4 pl4.
    /// </summary>
    private Card FindCard(GlobalData.CARD cardType, ref FindFrom from)
    {
        Transform[] trs = new Transform[numPlayers + 2];
        trs[0] = _posCenter;
        trs[1] = _pos01Pl;
        trs[2] = _pos02Pl;
        if (numPlayers > 2)
            trs[3] = _pos03Pl;
        if (numPlayers == 4)
            trs[4] = _pos04Pl;

        Card findCard = null;
        int p = 0;
        foreach (var tr in trs)
        {
            Card[] cards = tr.GetComponentsInChildren<Card>();
            if (cards != null)
                for (int i = 0; i < cards.Length; i++)
                {
                    Card card = cards[i];
                    if (card._type == cardType)
                    {
                        findCard = card;
                        from = p == 0 ? FindFrom.Center : (p == 1 ? FindFrom.MyPl : p == 2 ? FindFrom.rPl : p == 3 ? FindFrom.pPl : FindFrom.pl4);
                        break;
                    }
                }
            p++;
            if (findCard != null)
                break;
        }
        return findCard;
    }

    /// <summary>
    /// Scans the hand from its last child back and returns the last card still flagged bBolvanka,
    /// or null when none is flagged.
    /// </summary>
    private Card GetBolvanka(Transform from)
    {
        Card swapCard = null;
        Card[] myCards = from.GetComponentsInChildren<Card>();
        if (myCards != null)
        {
            for (int i = (myCards.Length - 1); i > -1; i--)
            {
                Card card = myCards[i];
                if (card.bBolvanka)
                {
                    swapCard = card;
                    break;
                }
            }
        }
        return swapCard;
    }

    /// <summary>
    /// Puts the real faces into this client's hand. "n_a" entries are skipped, which leaves those
    /// cards as placeholders. No seat (currPlayer 0 or -1) skips everything, EndChain included.
    /// </summary>
    private void SetMyCards(string[] cards)
    {
        if (currPlayer > 0)
        {
            Transform tr = GetTr(currPlayer);
            for (int i = 0; i < cards.Length; i++)
            {
                if (cards[i] != "n_a")
                    SwapMyCards(tr, cards[i]);
            }

            EndChain();
        }
    }

    /// <summary>
    /// A card counts as this client's only when its parent is named "all" and its grandparent's
    /// name matches _trMyPl. Table and stake cards fail the first test.
    /// </summary>
    bool IsMyCard(Card card)
    {
        bool bMy = false;
        if (card == null || card.tr.parent == null)
            return false;

        Transform parPar = card.tr.parent.transform.parent;
        if (parPar == null)
            return false;

        if (parPar.name == _trMyPl.name && card.tr.parent.name == "all")
            bMy = true;
        return bMy;
    }

    void SetMyTransform()
    {
        // Seat numbers other than 1, 3 and 4 (including a watcher's -1) fall to seat 2's root.
        Transform tr = currPlayer == 1 ? _pos01Pl : _pos02Pl;
        if (currPlayer == 3)
            tr = _pos03Pl;
        else if (currPlayer == 4)
            tr = _pos04Pl;
        _trMyPl = tr;
    }

    /// <summary>
    /// After the delay, turns every face-down card of that seat face up (z rotation 180). EndChain
    /// fires only when the array's last card needed turning.
    /// </summary>
    private IEnumerator ShowMyCards(float delayTime, int myPos)
    {
        yield return new WaitForSeconds(delayTime);
        if (currPlayer == -1)
            yield break;

        Transform tr = GetTr(myPos);
        Card[] cards = tr.GetComponentsInChildren<Card>();
        for (int i = 0; i < cards.Length; i++)
        {
            var card = cards[i];
            if (!card.bShow)
            {
                if (i == cards.Length - 1)
                    card.tr.DOLocalRotate(new Vector3(card.tr.localEulerAngles.x, card.tr.localEulerAngles.y, 180), .3f).OnComplete(EndChain);
                else card.tr.DOLocalRotate(new Vector3(card.tr.localEulerAngles.x, card.tr.localEulerAngles.y, 180), .3f);
                card.bShow = true;
            }
        }
    }

    /// <summary>
    /// Deals numCards passes from trFrom's children in order, one card per seat per pass with seats
    /// in order, and each pass starts 0.2 s after the last. With two seats and three passes, cards
    /// 0 to 5 go to seats 1,2,1,2,1,2, and card 5 carries EndChain when last is set. trFrom must
    /// hold at least numCards × numPlayers cards.
    /// </summary>
    private IEnumerator HandingOut(float startDelay, int numCards, Transform trFrom, bool last)
    {
        yield return new WaitForSeconds(startDelay);
        bEndChain = false;
        Transform[] trs = new Transform[numPlayers];
        trs[0] = GetTr(1);
        trs[1] = GetTr(2);
        if (numPlayers > 2)
            trs[2] = GetTr(3);
        if (numPlayers == 4)
            trs[3] = GetTr(4);

        Card[] cards = trFrom.GetComponentsInChildren<Card>();
        int numCard = 0;
        float delay = 0;

        int index = 1;
        for (int i = 0; i < numCards; i++)
        {
            int length = 1;
            for (int pl = 0; pl < numPlayers; pl++)
            {
                Transform tr = trs[pl];
                bool isMy = (currPlayer == pl + 1) ? true : false;
                bool bLast = (last && length == trs.Length && index == numCards) ? true : false;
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
            delay += .2f;
        }

        yield return new WaitForSeconds(.5f);
        // The sound plays 0.5 s after the deal starts and does not wait for the tweens.
        SoundManager.Instance.PlaySound(_gGUI.clips[0]);
    }

    /// <summary>
    /// Returns a rejected card to its saved pose. Clicks are blocked 0.55 s, the card is reparented
    /// to the hand after 0.3 s and tweened back to oldPos/oldRot, and the selection is cleared.
    /// </summary>
    private IEnumerator TakeCardBack(Card card, int posPl)
    {
        nextTimerHit = Time.time + .55f;
        yield return new WaitForSeconds(.3f);
        if (card == null)
            yield break;

        SoundManager.Instance.PlaySound02(_gGUI.clips[1]);
        _numCardsCenter--;
        Transform tr = GetTr(posPl);
        bool isMy = posPl == currPlayer;
        card.tr.parent = tr;

        card.tr.DOKill();
        card.tr.DOLocalMove(card.oldPos, .25f);
        // Final scale is 1 on mobile or for this client's own hand; otherwise it takes the hand
        // transform's local scale, so it matches the other cards there.
        card.tr.DOScale(GlobalData.IsMobile ? vOne : !isMy ? tr.localScale : vOne, .2f);
        card.tr.DOLocalRotate(card.oldRot, .2f);
        _selMyCard = null;
    }

    /// <summary>
    /// Reparents the card into a hand, then after delay tweens scale and position. Only the card
    /// flagged last calls EndChain when its sequence completes.
    /// </summary>
    private void MoveCardToPlayer(Transform tr, Card card, float delay, bool bMy, bool last)
    {
        card.tr.parent = tr;

        Sequence sequence = DOTween.Sequence();
        sequence.AppendInterval(delay)
                .Append(card.tr.DOScale(GlobalData.IsMobile ? vOne : !bMy ? tr.localScale : vOne, .5f))
                .Append(card.tr.DOLocalMove(vYOne, .5f));
        if (last)
            sequence.OnComplete(EndChain);
    }

    private IEnumerator LayOutCardsDelay(float delayTime, int posPl, bool last)
    {
        yield return new WaitForSeconds(delayTime);
        LayOutCards(posPl, last);
    }

    /// <summary>
    /// Arranges one seat's hand and returns about how long the tweens take, 0.1 s per card plus
    /// 0.3. On desktop each card goes to slot "k" under "sort/&lt;handSize&gt;", so the sort prefab
    /// needs a group for every hand size shown. This client's hand is sorted by the deck first and
    /// the selection dropped.
    /// </summary>
    private float LayOutCards(int posPl, bool last)
    {
        Transform pl = posPl == 1 ? _pos01Pl : _pos02Pl;
        if (posPl == 3)
            pl = _pos03Pl;
        else if (posPl == 4)
            pl = _pos04Pl;
        Transform tr = GetTr(posPl);
        Card[] cards = tr.GetComponentsInChildren<Card>();

        Transform trSort = pl.FindChild("sort").FindChild(cards.Length.ToString());
        int num = 1;
        float add = 0;

        if (GlobalData.IsMobile)
        {
            if (posPl == currPlayer)
            {
                List<Card> allMyCardsOnMobile = cards.ToList();
                _deck.SortingCards(allMyCardsOnMobile, 0, allMyCardsOnMobile.Count - 1);
                _selMyCard = null;
                cards = allMyCardsOnMobile.ToArray();
            }

            // Mobile fans the hand from the middle, with halfCards = ceil(n/2). For this client's
            // 8 cards, cards 3..0 sit at x 0, -2.7, -5.4, -8.1 with y-rotation 0, -2.5, -4.5, -6,
            // and cards 4..7 at x 2.7, 5.4, 8.1, 10.8 with rotation 3, 5.5, 7.5, 9.
            int halfCards = cards.Length % 2 == 0 ? cards.Length / 2 : ((cards.Length - 1) / 2) + 1;

            // Above 11 cards the step narrows by 0.2 per extra card: 13 cards give a shift of -0.4
            // and a step of 2.3. Other seats' steps also shrink by 0.2 per card.
            float shift = cards.Length > 11 ? (11 - cards.Length) * .2f : 0;

            float k = 0, j = 0, l = 0, m = 0;
            for (int i = halfCards - 1; i > -1; i--)
            {
                Card card = cards[i];
                Sequence sequence = DOTween.Sequence();
                sequence.Append(card.tr.DOLocalRotate(new Vector3(0, m, card.tr.localEulerAngles.z), .3f))
                        .Append(card.tr.DOLocalMove(new Vector3(j, k, l), .2f));

                j -= 2.7f + shift - (posPl == currPlayer ? 0 : cards.Length * .2f);
                k -= 0.1f;
                l -= posPl == currPlayer ? .35f : .2f;
                m -= 3 - ((halfCards - i) * .5f);
                add += .1f;
            }

            l = m = j = k = 0;
            for (int i = halfCards; i < cards.Length; i++)
            {
                j += 2.7f + shift - (posPl == currPlayer ? 0 : cards.Length * .2f);
                k += 0.1f;
                l -= posPl == currPlayer ? .35f : .2f;
                m += 3 + ((halfCards - i) * .5f);

                Card card = cards[i];
                Sequence sequence = DOTween.Sequence();
                sequence.Append(card.tr.DOLocalRotate(new Vector3(0, m, card.tr.localEulerAngles.z), .3f))
                        .Append(card.tr.DOLocalMove(new Vector3(j, k, l), .2f));

                add += .1f;
            }
            // On mobile EndChain is called at once, without waiting for the fan tweens, and
            // whether or not last is set.
            EndChain();
            return add + 0.3f;
        }

        if (posPl == currPlayer)
        {
            List<Card> allMyCards = cards.ToList();
            _deck.SortingCards(allMyCards, 0, allMyCards.Count - 1);
            _selMyCard = null;
            for (int i = 0; i < allMyCards.Count; i++)
            {
                Card card = allMyCards[i];
                bool bLast = (num == cards.Length && last);
                Transform trPos = trSort.FindChild(num.ToString());

                card.tr.DOKill();
                Sequence sequence = DOTween.Sequence();
                sequence.AppendInterval(add)
                        .Append(card.tr.DOLocalRotate(new Vector3(0, trPos.localEulerAngles.y, card.tr.localEulerAngles.z), .3f))
                        .Append(card.tr.DOLocalMove(trPos.localPosition, .2f));
                if (bLast)
                    sequence.OnComplete(EndChain);
                add += .1f;
                num++;
            }
            // An empty hand has no tween to finish, so the chain is closed here.
            if (allMyCards.Count == 0 && last)
                EndChain();
            allMyCards.Clear();
        }
        else
        {
            for (int i = 0; i < cards.Length; i++)
            {
                Card card = cards[i];
                bool bLast = (num == cards.Length && last);
                Transform trPos = trSort.FindChild(num.ToString());

                card.tr.DOKill();
                Sequence sequence = DOTween.Sequence();
                sequence.AppendInterval(add)
                        .Append(card.tr.DOLocalRotate(new Vector3(0, trPos.localEulerAngles.y, card.tr.localEulerAngles.z), .3f))
                        .Append(card.tr.DOLocalMove(trPos.localPosition, .2f));
                if (bLast)
                    sequence.OnComplete(EndChain);
                add += .1f;
                num++;
            }
            if (cards.Length == 0 && last)
                EndChain();
        }
        return add + 0.3f;
    }

    /// <summary>
    /// Moves the trick to a seat's stake. The table cards are captured before the first wait, so
    /// later arrivals are not taken. The stake's renderer is hidden while it is first shown, and
    /// the cards turn face down and slide to the stake's origin after delayTime. The renderer comes
    /// back 0.7 s later.
    /// </summary>
    private IEnumerator ToStake(float delayTime, int toPl)
    {
        Card[] cards = _posCenter.GetComponentsInChildren<Card>();
        yield return new WaitForSeconds(.3f);

        Transform trPos = toPl == 1 ? _pos01Pl : _pos02Pl;
        if (toPl == 3)
            trPos = _pos03Pl;
        else if (toPl == 4)
            trPos = _pos04Pl;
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

        yield return new WaitForSeconds(delayTime - .3f);
        SoundManager.Instance.PlaySound(_gGUI.clips[2]);
        for (int i = 0; i < cards.Length; i++)
        {
            Card card = cards[i];
            card.bShow = false;
            Sequence sequence = DOTween.Sequence();
            sequence.Append(card.tr.DOLocalRotate(vRotZ360, .2f, RotateMode.Fast))
                    .Append(card.tr.DOLocalMove(vZero, .3f))
                    .Append(card.tr.DOScale(vOne, .3f));
        }

        yield return new WaitForSeconds(.7f);
        trStake.gameObject.GetComponent<Renderer>().enabled = true;
    }

    /// <summary>
    /// Does the same move to the stake without waits, and resets the table count to 0.
    /// </summary>
    private void DoStake(int toPl)
    {
        Transform trPos = toPl == 1 ? _pos01Pl : _pos02Pl;
        if (toPl == 3)
            trPos = _pos03Pl;
        else if (toPl == 4)
            trPos = _pos04Pl;
        Transform trStake = trPos.FindChild("stake");
        if (!trStake.gameObject.activeSelf)
        {
            trStake.gameObject.GetComponent<Renderer>().enabled = false;
            trStake.gameObject.SetActive(true);
        }

        Card[] cards = _posCenter.GetComponentsInChildren<Card>();
        foreach (Card card in cards)
        {
            card.tr.parent = trStake;
            card.bShow = false;
            Sequence sequence = DOTween.Sequence();
            sequence.Append(card.tr.DOLocalRotate(vRotZ360, .2f, RotateMode.Fast))
                    .Append(card.tr.DOLocalMove(vZero, .3f))
                    .Append(card.tr.DOScale(vOne, .3f));
        }
        _numCardsCenter = 0;
        trStake.gameObject.GetComponent<Renderer>().enabled = true;
    }

    /// <summary>
    /// Marks the current animation chain done and releases WaitAnswer, except during a deal, when
    /// ChainHandingOut does the release.
    /// </summary>
    private void EndChain()
    {
        bEndChain = true;
        if (!_bRestarting)
            waitingStep = false;
    }

    /// <summary>
    /// Returns the "all" child that holds a seat's hand, with seat numbers other than 1, 3 and 4
    /// mapping to seat 2.
    /// </summary>
    private Transform GetTr(int posPl)
    {
        Transform pl = posPl == 1 ? _pos01Pl : _pos02Pl;
        if (posPl == 3)
            pl = _pos03Pl;
        else if (posPl == 4)
            pl = _pos04Pl;

        Transform tr = pl.FindChild("all");
        return tr;
    }

    /// <summary>
    /// Places seats around this client's view, and a watcher counts as seat 1. On mobile with three
    /// or four players, this client's seat root moves to a fixed world point and its hand rotation
    /// is reset. The desktop branch then positions score labels by which avatar slot each GUI
    /// avatar sits in.
    /// </summary>
    private void SetUsersPos()
    {
        int numPl = 1;
        int pos = isGuest ? 1 : currPlayer;

        if (GlobalData.IsMobile)
        {
            if ((numPlayers == 3 || numPlayers == 4) && currPlayer == 1)
                _pos01Pl.position = new Vector3(694.24f, 123f, -934f);
            if ((numPlayers == 3 || numPlayers == 4) && currPlayer == 2)
            {
                _pos02Pl.position = new Vector3(694.24f, 123f, -934f);
                _pos02Pl.FindChild("all").localEulerAngles = new Vector3(0f, 0f, 0f);
            }
            if ((numPlayers == 4 && currPlayer == 3) || (numPlayers == 3 && currPlayer == 3))
            {
                _pos03Pl.position = new Vector3(694.24f, 123f, -934f);
                _pos03Pl.FindChild("all").localEulerAngles = new Vector3(0f, 0f, 0f);
            }
            if (numPlayers == 4 && currPlayer == 4)
            {
                _pos04Pl.position = new Vector3(694.24f, 123f, -934f);
                _pos04Pl.FindChild("all").localEulerAngles = new Vector3(0f, 0f, 0f);
            }

            for (int i = 0; i < numPlayers; i++)
            {
                FullAvasPosOnly(numPl, pos, numPlayers);
                numPl++;
            }
            return;
        }

        Transform[] trs = new Transform[numPlayers];
        trs[0] = _pos01Pl;
        trs[1] = _pos02Pl;
        if (numPlayers > 2)
            trs[2] = _pos03Pl;
        if (numPlayers == 4)
            trs[3] = _pos04Pl;

        foreach (var tr in trs)
        {
            GetPlayerPosOnCards(tr, numPl, pos, numPlayers);
            numPl++;
        }
        SetAvasPos(pos, numPlayers);

        Transform trAva1 = _gGUI.trAva_01;
        Transform trAva2 = _gGUI.trAva_02;
        Transform trAva3 = _gGUI.trAva_03;
        Transform trAva4 = _gGUI.trAva_04;
        // Each block below checks the avatars in order and moves at most one label, the first
        // whose avatar parent matches that slot.
        if (trAva1.parent.name == "1")
            txtCount[0].transform.localPosition = new Vector3(-93.5f, 186.7f, 0f);
        else if (trAva2.parent.name == "1")
            txtCount[1].transform.localPosition = new Vector3(-93.5f, 186.7f, 0f);
        else if (numPlayers >= 3 && trAva3.parent.name == "1")
            txtCount[2].transform.localPosition = new Vector3(-93.5f, 186.7f, 0f);
        else if (numPlayers == 4 && trAva4.parent.name == "1")
            txtCount[3].transform.localPosition = new Vector3(-93.5f, 186.7f, 0f);

        if (trAva1.parent.name == "2")
            txtCount[0].transform.localPosition = new Vector3(80f, 4f, 0f);
        else if (trAva2.parent.name == "2")
            txtCount[1].transform.localPosition = new Vector3(80f, 4f, 0f);
        else if (numPlayers >= 3 && trAva3.parent.name == "2")
            txtCount[2].transform.localPosition = new Vector3(80f, 4f, 0f);
        else if (numPlayers == 4 && trAva4.parent.name == "2")
            txtCount[3].transform.localPosition = new Vector3(80f, 4f, 0f);

        if (trAva1.parent.name == "3")
            txtCount[0].transform.localPosition = new Vector3(-127.4f, -94.1f, 0f);
        else if (trAva2.parent.name == "3")
            txtCount[1].transform.localPosition = new Vector3(-127.4f, -94.1f, 0f);
        else if (numPlayers >= 3 && trAva3.parent.name == "3")
            txtCount[2].transform.localPosition = new Vector3(-127.4f, -94.1f, 0f);
        else if (numPlayers == 4 && trAva4.parent.name == "3")
            txtCount[3].transform.localPosition = new Vector3(-127.4f, -94.1f, 0f);

        if (trAva1.parent.name == "4")
            txtCount[0].transform.localPosition = new Vector3(-107f, 12f, 0f);
        else if (trAva2.parent.name == "4")
            txtCount[1].transform.localPosition = new Vector3(-107f, 12f, 0f);
        else if (numPlayers >= 3 && trAva3.parent.name == "4")
            txtCount[2].transform.localPosition = new Vector3(-107f, 12f, 0f);
        else if (numPlayers == 4 && trAva4.parent.name == "4")
            txtCount[3].transform.localPosition = new Vector3(-107f, 12f, 0f);
    }

    /// <summary>
    /// Places opponent seats next to their GUI avatars. Each avatar's position is projected through
    /// the GUI camera to the screen and back into the world at depth 3 with the main camera. On
    /// mobile each opponent seat gets a fixed 0.5/2.6 offset and its hand turned 180° about y. On
    /// desktop, offsets are in pixels and the code also sets stake and score-label positions.
    /// </summary>
    void ScaleUsersPos()
    {
        Transform[] trs = new Transform[numPlayers];
        trs[0] = _pos01Pl;
        trs[1] = _pos02Pl;
        if (numPlayers > 2)
            trs[2] = _pos03Pl;
        if (numPlayers == 4)
            trs[3] = _pos04Pl;

        int pos = isGuest ? 1 : currPlayer;

        if (GlobalData.IsMobile)
        {
            if (numPlayers == 2)
            {
                Vector3 ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
                Vector3 mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                // With two players, the one opponent sits by avatar 2; it is seat 2 for viewer
                // seat 1 and seat 1 otherwise, with the offsets mirrored.
                if (pos == 1)
                    _pos02Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
                else
                    _pos01Pl.position = new Vector3(mobileTransform.x - .5f, mobileTransform.y, mobileTransform.z + 2.6f);
            }
            else if (numPlayers == 3 && pos == 1)
            {
                Vector3 ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                Vector3 mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos02Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
                ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos03Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                _pos03Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
            }
            else if (numPlayers == 3 && pos == 2)
            {
                Vector3 ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                Vector3 mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos01Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
                _pos01Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos03Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                _pos03Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
            }
            else if (numPlayers == 3 && pos == 3)
            {
                Vector3 ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                Vector3 mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos01Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
                _pos01Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos02Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                _pos02Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
            }
            else if (numPlayers == 4 && pos == 1)
            {
                Vector3 ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                Vector3 mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos02Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                _pos02Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
                ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
                mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos03Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                _pos03Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
                ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos04Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                _pos04Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
            }
            else if (numPlayers == 4 && pos == 2)
            {
                Vector3 ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                Vector3 mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos01Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                _pos01Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
                ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos03Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                _pos03Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
                ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
                mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos04Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                _pos04Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
            }
            else if (numPlayers == 4 && pos == 3)
            {
                Vector3 ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
                Vector3 mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos01Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                _pos01Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
                ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos02Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                _pos02Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
                ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos04Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                _pos04Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
            }
            else if (numPlayers == 4 && pos == 4)
            {
                Vector3 ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                Vector3 mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos01Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                _pos01Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
                ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
                mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos02Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                _pos02Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
                ourTransform = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                mobileTransform = _camera.ScreenToWorldPoint(new Vector3(ourTransform.x, ourTransform.y, 3));
                _pos03Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
                _pos03Pl.position = new Vector3(mobileTransform.x + .5f, mobileTransform.y, mobileTransform.z - 2.6f);
            }
            return;
        }

        GameObject goUIRoot = GameObject.FindGameObjectWithTag("UI Root");
        Transform trAvaPoses = goUIRoot.transform.FindChild("avaPoses");
        Transform trAvas4pl = trAvaPoses.FindChild("4");
        Transform trAvas3pl = trAvaPoses.FindChild("3");

        // Slots turn with the viewer. With four seats and the viewer at seat 2, seat 3 takes
        // avatar slot "2", seat 4 slot "3" and seat 1 slot "4". Two-player tables match no branch,
        // so nothing moves here.
        int i = 1;
        foreach (var tr in trs)
        {
            Transform trAva = null;
            float shiftX = 0f;
            Vector3 stakePos = vZero;
            bool bMine = false;

            if (numPlayers == 4 && pos == 1)
            {
                if (i == 2) { trAva = trAvas4pl.FindChild("2"); shiftX = 10f; stakePos = new Vector3(3f, -10f, 3.59f); }
                else if (i == 3) { trAva = trAvas4pl.FindChild("3"); stakePos = new Vector3(3f, -10f, 3f); }
                else if (i == 4) { trAva = trAvas4pl.FindChild("4"); shiftX = -10f; stakePos = new Vector3(-3.79f, -10f, 3.63f); }
                else if (i == 1) bMine = true;
            }
            else if (numPlayers == 4 && pos == 2)
            {
                if (i == 1) { trAva = trAvas4pl.FindChild("4"); shiftX = -10f; stakePos = new Vector3(-3.79f, -10f, 3.63f); }
                else if (i == 3) { trAva = trAvas4pl.FindChild("2"); shiftX = 10f; stakePos = new Vector3(3f, -10f, 3.59f); }
                else if (i == 4) { trAva = trAvas4pl.FindChild("3"); stakePos = new Vector3(3f, -10f, 3f); }
                else if (i == 2) bMine = true;
            }
            else if (numPlayers == 4 && pos == 3)
            {
                if (i == 1) { trAva = trAvas4pl.FindChild("3"); stakePos = new Vector3(3f, -10f, 3f); }
                else if (i == 2) { trAva = trAvas4pl.FindChild("4"); shiftX = 10f; stakePos = new Vector3(-3.79f, -10f, 3.63f); }
                else if (i == 4) { trAva = trAvas4pl.FindChild("2"); shiftX = -10f; stakePos = new Vector3(3f, -10f, 3.59f); }
                else if (i == 3) bMine = true;
            }
            else if (numPlayers == 4 && pos == 4)
            {
                if (i == 1) { trAva = trAvas4pl.FindChild("2"); shiftX = -10f; stakePos = new Vector3(3f, -10f, 3.59f); }
                else if (i == 2) { trAva = trAvas4pl.FindChild("3"); stakePos = new Vector3(3f, -10f, 3f); }
                else if (i == 3) { trAva = trAvas4pl.FindChild("4"); shiftX = 10f; stakePos = new Vector3(-3.79f, -10f, 3.63f); }
                else if (i == 4) bMine = true;
            }
            else if (numPlayers == 3 && pos == 1)
            {
                if (i == 2) { trAva = trAvas3pl.FindChild("2"); shiftX = 10f; stakePos = new Vector3(2.96f, -10f, 3.13f); }
                else if (i == 3) { trAva = trAvas3pl.FindChild("3"); shiftX = -10f; stakePos = new Vector3(-3.08f, -10f, 3.47f); }
                else if (i == 1) bMine = true;
            }
            else if (numPlayers == 3 && pos == 2)
            {
                if (i == 1) { trAva = trAvas3pl.FindChild("3"); shiftX = -10f; stakePos = new Vector3(-3.71f, -10f, 3.59f); }
                else if (i == 3) { trAva = trAvas3pl.FindChild("2"); shiftX = 10f; stakePos = new Vector3(3.17f, -10f, 3.59f); }
                else if (i == 2) bMine = true;
            }
            else if (numPlayers == 3 && pos == 3)
            {
                if (i == 1) { trAva = trAvas3pl.FindChild("2"); shiftX = 10f; stakePos = new Vector3(3.17f, -10f, 3.59f); }
                else if (i == 2) { trAva = trAvas3pl.FindChild("3"); shiftX = -10f; stakePos = new Vector3(-3.71f, -10f, 3.59f); }
                else if (i == 3) bMine = true;
            }

            if (bMine)
                stakePos = new Vector3(-7.21f, -10f, 4.37f);

            if (trAva != null)
            {
                Vector3 screenPos = _cameraGui2D.WorldToScreenPoint(trAva.position);
                // Moves 50 px below the avatar and shiftX px to the side, then keeps the seat
                // root's own height and takes only x and z.
                Vector3 worldPos = _camera.ScreenToWorldPoint(new Vector3(screenPos.x + shiftX, screenPos.y - 50f, 3f));
                tr.position = new Vector3(worldPos.x, tr.position.y, worldPos.z);
            }

            if (trAva != null || bMine)
            {
                tr.FindChild("stake").localPosition = stakePos;
                // Puts the seat's score label over its stake by mapping the stake's world position
                // into GUI space.
                txtCount[i - 1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
            }
            i++;
        }
        trs = null;
    }
    #endregion  Methods
}
