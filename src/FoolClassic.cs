/*
 * Runs one client's view of a Fool card game in a Unity scene. It builds the table anchors and
 * deck, polls a web endpoint for numbered moves and replays each move as DOTween animations that
 * carry cards between hands, the table, the stock and the discard pile. Start picks the entry path
 * from enterStatus: InitGameData for a new match, RunGuest for spectators, InitAsPlayer for
 * history replay and ReloadGame for a restore. With no MainManager it deals a local test hand
 * instead. Local clicks in GameLateUpdate become do_hod requests through SendDoHod. Animation
 * chains report completion by setting _bEndChain in EndChain, and several coroutines poll that
 * flag before their next step, so the order of waits and tweens matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using DG.Tweening;


public class FoolClassic : BaseGame
{
    /// <summary>
    /// Horizontal gap between attack slots on the table. DoStep multiplies it by a slot index, and
    /// ScrollTableCards moves every table card by one gap per click.
    /// </summary>
    private const float OffsetOneX = 7.8f;
    /// <summary>
    /// With the fixed y and z offsets in DoStep, this places a covering card slightly right of and
    /// in front of the card it covers. For example, covering a card at x 7.8 puts the new card at x
    /// 9.2.
    /// </summary>
    private const float OffsetTwoX = 1.4f;

    /// <summary>
    /// StartGame instantiates each prefab only while the matching anchor field is still null, so a
    /// restart reuses the same anchors. Every instance is added to _allObjects so DestroyData can
    /// destroy it.
    /// </summary>
    public GameObject _prefabPos01Player;
    public GameObject _prefabPos02Player;
    public GameObject _prefabPos03Player;
    public GameObject _prefabPos04Player;
    public GameObject _prefabPosCenter;
    public GameObject _prefabPosCenter2;
    public GameObject _prefabPosClearing;
    public GameObject _prefabPosClearing2;
    public GameObject _prefabPosKoloda;
    public GameObject _prefabDeck;
    public GameObject _prefabSortCards;
    public GameObject _prefabCardSel;
    /// <summary>
    /// Start looks these buttons up under the "Fools" child of panelGames. HideGameButtons
    /// dereferences all four, so that panel must exist before any move is processed.
    /// </summary>
    private Transform btnPass;
    private Transform btnGet;
    private Transform btnAddCards;
    /// <summary>
    /// Role of this client in the current trick, as the code uses it. OnAttack lets it cover table
    /// cards and offers btnGet. Me and NoMe make its plays open new slots and offer btnPass.
    /// NoCards marks a trick whose roles ReadHod has not yet assigned.
    /// </summary>
    public BaseGame.WhoFistStep _fistCard;
    private Transform trIconTrump;
    private Transform btnArrowL;
    private Transform btnArrowR;
    private Transform btnCardTransfer;
    private MainManager _mManager;
    /// <summary>
    /// Match id sent as gid with every do_wait and do_hod. It comes from the init reply or, when
    /// rejoining or watching, from GlobalData.game_ss_idnt.
    /// </summary>
    private int idMatch;
    /// <summary>
    /// RestartGame increments this. Once a game has already been dealt, ReadHod waits 3 s instead
    /// of 0.1 s before handling start_game, unless isPlayer is set.
    /// </summary>
    private int numGames;
    /// <summary>
    /// Raw text of the last do_wait reply. WaitAnswer ignores an identical reply, so the same batch
    /// is not walked twice.
    /// </summary>
    private string _lastStep;
    /// <summary>
    /// Loop guard for WaitAnswer and SendDoHod. DestroyData clears it, so both loops stop at their
    /// next check.
    /// </summary>
    private bool _playing;
    /// <summary>
    /// Seat whose turn it is. ReadHod sets it to this client's seat when that seat is among the
    /// listed next seats, and to the last listed seat otherwise.
    /// </summary>
    public int _nextPl;
    /// <summary>
    /// Seat highlighted through SetAvaGreen. It is usually the seat after _nextPl with wrap-around,
    /// so _nextPl 3 of 3 gives 1. It is 0 after a trick ends.
    /// </summary>
    public int _plOnAttack;
    private Transform _pos01Pl;
    private Transform _pos02Pl;
    private Transform _pos03Pl;
    private Transform _pos04Pl;
    private Transform _posCenter;
    private Transform _posCenter2;
    private Transform _posClear;
    private Transform _posKoloda;
    private Deck _deck;
    /// <summary>
    /// Parent of the local hand's "all" container. IsMyCard compares a card's grandparent name with
    /// it, so SetMyCards or ReloadGame must set it before clicks are handled.
    /// </summary>
    private Transform _trMyPl;
    /// <summary>
    /// Gate for playing the selected card. It is cleared while a move is pending or a play is being
    /// applied, and set again after each applied move or server reply.
    /// </summary>
    public bool MyGoing;
    private Card _selMyCard;
    /// <summary>
    /// Id of the last applied server move, sent as lid when polling. ReadHod drops any line whose
    /// id is not greater. It is -1 until state is known, and InitAsPlayer resets it to 0.
    /// </summary>
    private int _lid = -1;
    /// <summary>
    /// Number of attack slots opened on the table in this trick. DoStep derives the next slot's x
    /// from it and turns on the scroll arrows at 5 on desktop. It resets to 0 when a trick ends or
    /// a game restarts.
    /// </summary>
    private int _numCoverTotal;
    /// <summary>
    /// Highlight object that GameLateUpdate parents to the table card chosen as the cover target.
    /// Setting its scale to vZero hides it.
    /// </summary>
    private GameObject _cardSelVis;
    private string _strTrump = string.Empty;
    /// <summary>
    /// Table card that the next local covering play targets. NoType means the play opens a new
    /// slot.
    /// </summary>
    public GlobalData.CARD _cardToback;
    /// <summary>
    /// True after the user clicked a specific table card to cover. It stops GameLateUpdate from
    /// replacing _cardToback with an automatic choice when several cards are uncovered.
    /// </summary>
    private bool _bUserSetCardback;
    /// <summary>
    /// Whether a transfer may still be offered in this trick. It is reset to _idGame == 10, so only
    /// game id 10 starts a trick with it on, and any covering play clears it.
    /// </summary>
    private bool _bCanTranslate;
    /// <summary>
    /// Uncovered table cards in play order. DoStep adds a card that opens a slot and removes the
    /// covered type when a card lands on it. Its count drives the buttons and the automatic choice
    /// of cover target.
    /// </summary>
    public List<GlobalData.CARD> _cardsToCover;
    /// <summary>
    /// DoStep sets this when the local card is parked on posCenter2, and PutMyCard consumes it, so
    /// PutMyCard acts once per parked card.
    /// </summary>
    private bool _bDoStep;
    /// <summary>
    /// While true, WaitAnswer holds before applying the next line of a batch. It is set on
    /// start_game and cleared by EndChain outside a restart, or directly by RestartGame for guests.
    /// </summary>
    private bool _waitingStep;
    /// <summary>
    /// Armed when a seat announces taking. NoOneCardSendNa only sends n_a while it is still set,
    /// and SendDoHod clears it, so a manual move cancels the automatic one.
    /// </summary>
    private bool _bAutoSendNoOne;
    /// <summary>
    /// After a take announcement, DoStep throws further cards onto a loose pile instead of the slot
    /// layout, until the trick ends.
    /// </summary>
    private bool _bSimpleDoStep;
    private float _offsetCards;
    /// <summary>
    /// True while ChainHandingOut runs, so EndChain calls from dealing animations do not release
    /// _waitingStep early.
    /// </summary>
    private bool _bRestarting;
    /// <summary>
    /// Set once this client sends n_a. IsSomeBtnOn then shows no button until a new play or the end
    /// of the trick clears it.
    /// </summary>
    private bool _bSayOntboi;
    /// <summary>
    /// Time before which GameLateUpdate ignores clicks. Each raycast hit pushes it 0.2 s ahead.
    /// </summary>
    private float _nextTimerHit;
    private RaycastHit _hInfo;
    private Camera _cameraGui2D;
    /// <summary>
    /// Cards put on the table this trick. It grows with each play, shrinks when TakeCardBack
    /// returns a card, and sets pile spacing in simple mode.
    /// </summary>
    private int _numCardsCenter;
    /// <summary>
    /// Cards already in the discard pile. Each new card there sits 0.03 higher, so with a count of
    /// 4 the next card sits at 0.12.
    /// </summary>
    private int _numCardsClear;
    private Transform _trMobileLeft;
    public List<GameObject> _allObjects;
    private float _nextTimerAnim;
    /// <summary>
    /// True until any card in the trick is covered or a take is announced. A play is only
    /// recognised as a transfer while it holds.
    /// </summary>
    private bool _bNotBeat = true;
    /// <summary>
    /// Seat of the previous play in this trick. A repeated new-slot play by the same seat is not
    /// labelled as a transfer.
    /// </summary>
    private int _prevPlayer = -1;
    /// <summary>
    /// EndChain sets this when an animation chain finishes, and starting a new chain clears it.
    /// Clicks, dealing stages and incoming plays all wait on it.
    /// </summary>
    private bool _bEndChain = true;
	
    /// <summary>
    /// _idGame goes to the server as api_2, and the value 10 makes _bCanTranslate start each trick
    /// true. Server data overwrites numPlayers and currPlayer before they matter.
    /// </summary>
    public int _idGame = 9, numPlayers = 2, currPlayer = 1;
	

    /// <summary>
    /// Signature of the callback SendDoHod invokes after the server accepts a move. It receives the
    /// same SendToHod that was sent.
    /// </summary>
    delegate void NewListEntryEventHandler(object sender, SendToHod sendParams);

    /// <summary>
    /// Prepares history replay. It reads the seat list from the first '|' segment (count, then ids,
    /// with the loop skipping the final entry) and sets up avatars and counts for seats 1 to
    /// numPlayers. It then zeroes _lid and fetches the whole move log through ReadAllSteps. For
    /// example, "2,15,27,x" with GlobalData.playerId 27 gives currPlayer 2. Clicks stay disabled
    /// for the replay.
    /// </summary>
    void InitAsPlayer()
    {
        // A start state of "error" aborts setup here, leaving the scene without avatars or
        // polling.
        if (_strStartState == "error")
        {
            Debug.Log("InitAsPlayer: " + _strStartState);
            return;
        }

        string[] dataPlayer = _strStartState.Split('|');
        string[] pls = dataPlayer[0].Split(',');
        numPlayers = int.Parse(pls[0]);

        currPlayer = 1;
        for (int i = 1; i < pls.Length - 1; i++)
        {
            if (int.Parse(pls[i]) == GlobalData.playerId)
            {
                currPlayer = i;
            }
        }

        var goGUI = GameObject.FindGameObjectWithTag("GUI");
        _gGUI = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
        _gGUI._currGame = this;
        _gGUI.SetMySelf(currPlayer, numPlayers);

        _gGUI._currGame = this;
        _gGUI.SetMySelf(1, numPlayers);
        for (int i = 1; i < numPlayers + 1; i++)
        {
            _gGUI.GetUserInfo(i);
        }

        _gGUI.HideLeftAvas(numPlayers);
        SetAvasPos(1, numPlayers);

        _gGUI.InitCounts(numPlayers); 
        _gGUI.ChangeTipOnExit();

        // With _lid at 0, ReadHod accepts every log line whose id is above 0, so the replay starts
        // from the beginning of the match.
        _lid = 0;
        GlobalData.game_3d_click = false;
        StartCoroutine(ReadAllSteps());
    }

    /// <summary>
    /// Sends one do_wait request for the match stored in GlobalData.game_ss_idnt, starting from
    /// _lid. The reply replaces _strStartState and StepByStep replays it. On a network error it
    /// only logs, so the replay never starts.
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
        var wwwData = new WWW(GlobalData.URL, form);
        yield return wwwData;

        if (wwwData.error != null)
        {
            Debug.Log("do_wait: " + wwwData.error);
        }
        else
        {
            _strStartState = wwwData.text;
            StartCoroutine(StepByStep());
        }

        wwwData.Dispose();
        yield return null;
    }

    /// <summary>
    /// Replays each line of _strStartState one second apart. It starts ReadHod for each line
    /// without waiting for it to finish. A start_game line gets 3 more seconds for dealing, then
    /// _bEndChain is forced true so plays waiting on the flag do not stall.
    /// </summary>
    IEnumerator StepByStep()
    {
        yield return new WaitForSeconds(1);
        string[] strList = _strStartState.Split('\n');
        for (int i = 0; i < strList.Length; i++)
        {
_mManager.AddLogs("ReadHod(" + i + ")=" + strList[i]);
Debug.Log("ReadHod(" + i + ")=" + strList[i]);
            StartCoroutine(ReadHod(strList[i]));
            yield return new WaitForSeconds(1);
            if (strList[i].Contains("start_game"))
            {
                yield return new WaitForSeconds(3);
                _bEndChain = true;
            }
        }
    }

    /// <summary>
    /// Sets up a spectator. currPlayer -1 matches no seat, so no hand is treated as local and every
    /// hand stays face down. The first segment ends with the seat to move. For example,
    /// "3,11,12,13,2" gives numPlayers 3, _nextPl 2 and highlight 3, while _nextPl 3 would wrap the
    /// highlight to seat 1.
    /// </summary>
    private void RunGuest()
    {
        GlobalData.game_3d_click = false;
        idMatch = GlobalData.game_ss_idnt;

        currPlayer = -1;
        _gGUI.ChangeTipOnExit();

        string[] dataPlayer = _strStartState.Split('|');
        string[] pls = dataPlayer[0].Split(',');
        numPlayers = int.Parse(pls[0]);
        _gGUI.SetNumPlayers(numPlayers);

        _nextPl = int.Parse(pls[pls.Length - 1]);
        _plOnAttack = _nextPl + 1 > numPlayers ? 1 : _nextPl + 1;
        SendNextPlToGUI(_nextPl);
        SetAvaGreen(_plOnAttack);

        _gGUI.SetMySelf(1, numPlayers);
        for (int i = 1; i < numPlayers + 1; i++)
        {
            _gGUI.GetUserInfo(i);
        }

        _gGUI.HideLeftAvas(numPlayers);
        SetAvasPos(1, numPlayers);

        StartGame();
        SetViewCamera();

        // Segment 3 holds per-seat counts separated by ';'. They are rewritten comma-separated for
        // InitCounts, so "5;7" becomes "5,7".
        string[] counts = dataPlayer[3].Split(';');
        string strCounts = string.Empty;
        for (int i = 0; i < counts.Length; i++)
        {
            strCounts += counts[i];
            strCounts += i < counts.Length - 1 ? "," : string.Empty;
        }
        _gGUI.InitCounts(numPlayers, strCounts);

        // LoadState is a coroutine, so the flags below are set before the table is actually
        // rebuilt.
        StartCoroutine(LoadState(_strStartState));

        _playing = true;
        _bEndChain = true;
    }

    /// <summary>
    /// Rebuilds a saved table from the '|'-separated state. Segment 2 is the last move id, and
    /// segment 4 splits by ';' into trump, table pairs, stock list and up to four hands for seats 1
    /// to 4. StartGame left every deck card stacked on _posCenter. Each step below moves away cards
    /// still flagged bBolvanka, and whatever remains ends in the discard pile.
    /// </summary>
    private IEnumerator LoadState(string strState)
    {
        var state = strState.Split('|');
        // Later polling continues from this id, so moves already contained in the snapshot are
        // skipped by ReadHod.
        _lid = int.Parse(state[2]);
        var strCards = state[4].Split(';');

        ScaleUsersPos();
        
        _strTrump = strCards[0];

        StartCoroutine(ShowTableTrumpInGui(_strTrump));
        StartCoroutine(SetCardOnTable(0, strCards));
        // Waits out SetCardOnTable, which spends 0.3 s per card. The formula uses the part count
        // instead: 7 parts give 2.1 + 2.1 = 4.2 s, and the second term only applies when a hand
        // part exists.
        yield return new WaitForSeconds(strCards.Length * 0.3f + (strCards.Length > 3 ? strCards.Length * 0.3f : 0));

        //1
        if (strCards.Length > 3)
        {
            // An empty hand string splits into one empty entry, hence the length check on the
            // first entry.
            var cardsPl = strCards[3].Split(',');
            if (cardsPl[0].Length > 0)
            {
                var tr = GetTr(1);
                // The bBolvanka query is rerun for every seat because cards moved to an earlier
                // seat are no longer under _posCenter. Each seat takes as many flagged cards as
                // its list has entries.
                var cards = _posCenter.GetComponentsInChildren<Card>().Where(_ => _.bBolvanka).ToArray();
                for (int i = 0; i < cardsPl.Length; i++)
                {
                    cards[i].tr.parent = tr;
                    cards[i].tr.localScale = tr.localScale;
                    cards[i].tr.localPosition = new Vector3(0, 1, 0);
                }

                // Only the local seat gets real card identities, through SetMyCards. ShowMyCards
                // then flips them face up after 2 s, while other hands keep the flagged cards they
                // took.
                if (currPlayer == 1)
                {
                    SetMyCards(cardsPl);
                    yield return new WaitForSeconds(0.2f);
                    StartCoroutine(ShowMyCards(2, currPlayer));
                }
                // Sorting layout that is not the end of a chain, so it never fires EndChain.
                LayOutCards(1, false, true);
            }
        }
        //2
        if (strCards.Length > 4)
        {
            var cardsPl = strCards[4].Split(',');
            if (cardsPl[0].Length > 0)
            {
                var tr = GetTr(2);
                var cards = _posCenter.GetComponentsInChildren<Card>().Where(_ => _.bBolvanka).ToArray();
                for (int i = 0; i < cardsPl.Length; i++)
                {
                    cards[i].tr.parent = tr;
                    cards[i].tr.localScale = tr.localScale;
                    cards[i].tr.localPosition = new Vector3(0, 1, 0);
                }

                if (currPlayer == 2)
                {
                    SetMyCards(cardsPl);
                    yield return new WaitForSeconds(0.2f);
                    StartCoroutine(ShowMyCards(2, currPlayer));
                }
                LayOutCards(2, false, true);
            }
        }
        //3
        if (strCards.Length > 5)
        {
            var cardsPl = strCards[5].Split(',');
            if (cardsPl[0].Length > 0)
            {
                var tr = GetTr(3);
                var cards = _posCenter.GetComponentsInChildren<Card>().Where(_ => _.bBolvanka).ToArray();
                for (int i = 0; i < cardsPl.Length; i++)
                {
                    cards[i].tr.parent = tr;
                    cards[i].tr.localScale = tr.localScale;
                    cards[i].tr.localPosition = new Vector3(0, 1, 0);
                }

                if (currPlayer == 3)
                {
                    SetMyCards(cardsPl);
                    yield return new WaitForSeconds(0.2f);
                    StartCoroutine(ShowMyCards(2, currPlayer));
                }
                LayOutCards(3, false, true);
            }
        }
        //4
        if (strCards.Length > 6)
        {
            var cardsPl = strCards[6].Split(',');
            if (cardsPl[0].Length > 0)
            {
                var tr = GetTr(4);
                var cards = _posCenter.GetComponentsInChildren<Card>().Where(_ => _.bBolvanka).ToArray();
                for (int i = 0; i < cardsPl.Length; i++)
                {
                    cards[i].tr.parent = tr;
                    cards[i].tr.localScale = tr.localScale;  
                    cards[i].tr.localPosition = new Vector3(0, 1, 0);
                }

                if (currPlayer == 4)
                {
                    SetMyCards(cardsPl);
                    yield return new WaitForSeconds(0.2f);
                    StartCoroutine(ShowMyCards(2, currPlayer));
                }
                LayOutCards(4, false, true);
            }
        }

        //koloda
        var lenthInKoloda = strCards[2].Split(',').Length;
        // "".Split(',') yields one empty entry, so the count alone cannot detect an empty stock;
        // the string length check does.
        if (lenthInKoloda > 0 && strCards[2].Length > 0)
        {
            var leftCards = _posCenter.GetComponentsInChildren<Card>();
            var trAll = _posKoloda.FindChild("all");
            int summ = 0;
            foreach (var card in leftCards.Where(_ => _.bBolvanka))
            {
                card.tr.parent = trAll;
                // Stops after exactly the listed number of cards, which leaves the rest on
                // _posCenter for the discard step below.
                if (++summ == lenthInKoloda) break;
            }

            var cardsKoloda = trAll.GetComponentsInChildren<Card>();
            foreach (var card in cardsKoloda)
            {
                // Slides each stock card to the stock centre while keeping its stacking height.
                card.tr.DOLocalMove(new Vector3(0, card.tr.localPosition.y, 0), 0.4f);
            }
            StartCoroutine(ShowTrump(0.5f));
        }

        yield return new WaitForSeconds(0.5f);
        //для бито
        var allCards = _posCenter.GetComponentsInChildren<Card>();
        // Discard heights continue from _numCardsClear at 0.03 per card, so cards already in the
        // pile are not overlapped.
        var shiftY = _numCardsClear * 0.03f;
        for (int i = 0; i < allCards.Length; i++)
        {
            var card = allCards[i];

            if (card.bBolvanka)
            {
                card.tr.parent = _posClear;
                card.bShow = false;
                card.tr.DOLocalRotate(new Vector3(card.tr.localEulerAngles.x, card.tr.localEulerAngles.y, 360f), 0.3f);
                card.tr.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.3f);
                card.tr.DOLocalMove(new Vector3(0, shiftY, 0), 0.3f);
                shiftY += 0.03f;
                _numCardsClear++;
            }
        }

        HandingOutMobileCorrectins();
        IsSomeBtnOn();
        // For the Me and NoMe roles, Pass is shown and play is enabled unless IsSomeBtnOn already
        // turned on Get.
        if (_fistCard == WhoFistStep.Me || _fistCard == WhoFistStep.NoMe)
        {
            if (!btnGet.gameObject.activeSelf)
            {
                btnPass.gameObject.SetActive(true);
                MyGoing = true;
            }
        }
        // Polling starts once the hands are dealt, so that later moves find their cards.
        StartCoroutine(WaitAnswer(1));
    }

    /// <summary>
    /// Replays the table pairs from part 1. Pairs are comma-separated, each "attack-cover" or
    /// "attack-n_a". Tracing "d_7-c_6": d_7 opens a new slot, then c_6 is placed on d_7 with cType
    /// d_7, which also turns transfer off. "h_9-n_a" opens a slot for h_9 and skips n_a. The 0.3 s
    /// pause lets each DoStep tween run.
    /// </summary>
    private IEnumerator SetCardOnTable(float waitTime, string[] strCards)
    {
        yield return new WaitForSeconds(waitTime);
        if (strCards[1].Length > 0)
        {
            var strCardsOnTable = strCards[1].Split(',');
            foreach (var strCard in strCardsOnTable)
            {
                FindFrom from = FindFrom.No;

                var cardsGet = strCard.Split('-');
                bool isNa = strCard.Contains("n_a");
                GlobalData.CARD prevCardType = ParseCard(cardsGet[0]);
                bool newPair = true;
                foreach (var card in cardsGet)
                {
                    if (card == "n_a") { continue; }

                    var needCard = FindCard(card, ref from);
                    needCard.bBolvanka = false;
                    // Equivalent to isNa || newPair: the first card of every pair opens a slot,
                    // and only a second card covers.
                    bool newPlacce = isNa || (newPair && !isNa);
                    _cardToback = isNa ? needCard._type : GlobalData.CARD.NoType;
                    GlobalData.CARD cType = isNa || newPlacce ? GlobalData.CARD.NoType : prevCardType;
                    DoStep(_posCenter, needCard, currPlayer, newPlacce, cType);
                    yield return new WaitForSeconds(0.3f);

                    if (!isNa && !newPlacce)
                    {
                        _bCanTranslate = false;
                        _bNotBeat = false;
                    }

                    _numCardsCenter++;
                    newPair = false;
                }
            }
        }
    }
    
    /// <summary>
    /// Rejoins a running game as a player. It finds this seat among the ids, stores match data in
    /// GlobalData, builds the table and starts LoadState, then derives this client's role. The
    /// first segment is "count,ids...,next,attacker". For example, "2,15,27,1,2" with own id 27
    /// gives currPlayer 2, _nextPl 1, and the OnAttack role because seat 2 is the attacker.
    /// </summary>
    private void ReloadGame()
    {
        var dataPlayer = _strStartState.Split('|');

        // pls
        string[] pls = dataPlayer[0].Split(',');
        numPlayers = int.Parse(pls[0]);
        _gGUI.SetNumPlayers(numPlayers);

        // The loop stops before the two trailing seat entries. If the own id is not listed,
        // currPlayer keeps its previous value.
        for (int i = 1; i < pls.Length - 2; i++)
        {
            if (_mManager._myId == int.Parse(pls[i]))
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
        for (int i = 1; i < pls.Length - 2; i++)
        {
            _gGUI.GetUserInfo(i);
        }

        _gGUI.HideLeftAvas(numPlayers);

        string[] counts = dataPlayer[3].Split(';');
        string strCounts = string.Empty;
        for (int i = 0; i < counts.Length; i++)
        {
            strCounts += counts[i];
            strCounts += i < counts.Length - 1 ? "," : string.Empty;
        }
        _gGUI.InitCounts(numPlayers, strCounts);

        StartGame();
        SetViewCamera();

        _bCanTranslate = _idGame == 10;
        // _trMyPl is set before LoadState so IsMyCard works as soon as clicks resume.
        var trrr = GetTr(currPlayer);
        _trMyPl = trrr.parent.transform;

        // LoadState yields before it reads _fistCard at its end, so its button check sees the role
        // chosen below.
        StartCoroutine(LoadState(_strStartState));

        _nextPl = int.Parse(pls[pls.Length - 2]);
        _plOnAttack = _nextPl + 1 > numPlayers ? 1 : _nextPl + 1;
        SendNextPlToGUI(_nextPl);
        SetAvaGreen(_plOnAttack);

        int plOnAttack = int.Parse(pls[pls.Length - 1]);
        // The attacker entry gets OnAttack, the seat to move gets Me, the seat just before the
        // attacker also gets Me, and every other seat gets NoMe. With 3 seats, _nextPl 1 and
        // attacker 3: seat 3 gets OnAttack, seat 1 gets Me and seat 2 gets Me.
        if (plOnAttack == currPlayer)
        {
            _fistCard = WhoFistStep.OnAttack;
        }
        else if (currPlayer == _nextPl)
        {
            _fistCard = WhoFistStep.Me;
        }
        else if (plOnAttack - 1 == currPlayer)
        {
            _fistCard = WhoFistStep.Me;
        }
        else
        {
            _fistCard = WhoFistStep.NoMe;
        }

        if (currPlayer == _nextPl)
        {
            MyGoing = true;
            IsSomeBtnOn();
        }

        _playing = true;
        _bEndChain = true;
        StartCoroutine(ShowMyCards(2, currPlayer));

        GlobalData.game_3d_click = true;
        enterStatus = BaseGame.ENTER_STATUS.Player;
    }

    /// <summary>
    /// Joins a new match. After waitTime it posts init, and a reply longer than 3 characters is
    /// read as "seat;matchId;numPlayers". The values go into GlobalData so a later restore can
    /// reuse them, then polling starts and avatars are set up. An error or a short reply is only
    /// logged, which leaves the game idle.
    /// </summary>
    private IEnumerator InitGameData(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        WWWForm form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", _idGame);
        form.AddField("func", "init");
        form.AddField("hash", _mManager.GetHash());
        var wwwData = new WWW(GlobalData.URL, form);
        yield return wwwData;

        if (wwwData.error != null)
        {
            _mManager.AddLogs("init: " + wwwData.error);
        }
        else
        {
            if (wwwData.text.Length > 3)
            {
                string[] pl = wwwData.text.Split(';');
                _mManager.AddLogs("init: " + wwwData.text);

                currPlayer = int.Parse(pl[0]);
                numPlayers = int.Parse(pl[2]);

                MyGoing = false;
                idMatch =  int.Parse(pl[1]);

                GlobalData.game_ss_type = _idGame;
                GlobalData.game_ss_idnt = idMatch;
                GlobalData.game_u = currPlayer;
                GlobalData.game_numPls = numPlayers;
                GlobalData.game_3d_click = true;

                _playing = true;
                StartCoroutine(WaitAnswer(1f));

                _gGUI.SetMySelf(currPlayer, numPlayers); 
                for (int i = 1; i < numPlayers+1; i++)
                {
                    _gGUI.GetUserInfo(i);
                }

                _gGUI.InitCounts(numPlayers);
                _gGUI.HideLeftAvas(numPlayers);
            }
        }

        wwwData.Dispose();
        yield return null;
    }

    /// <summary>
    /// Polls do_wait every waitTime seconds while _playing. A new reply is split into lines applied
    /// in order. Each ReadHod is started, then the loop waits 1 s and keeps waiting while
    /// _waitingStep is set, so a start_game finishes dealing before the next line runs. Replies of
    /// 3 characters or fewer, or identical to the previous reply, are ignored. Errors are logged
    /// and polling goes on.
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
            var wwwData = new WWW(GlobalData.URL, form);
            yield return wwwData;

            if (wwwData.error != null)
            {
                _mManager.AddLogs("do_wait: " + wwwData.error);
            }
            else if (wwwData.text.Length > 3 && wwwData.text != _lastStep)
            {
                _lastStep = wwwData.text;
                _mManager.AddLogs("do_wait:" + wwwData.text);

                // Lines already applied are rejected by ReadHod's id check, so a reply overlapping
                // the previous one is harmless.
                string[] strList = _lastStep.Split('\n');

				foreach (var str in strList) 
				{
					StartCoroutine (ReadHod (str));
					yield return new WaitForSeconds(1);
					while (_waitingStep){
						yield return new WaitForSeconds(0.3f);
					}
				}

            }

            wwwData.Dispose();
        }
        yield return null;
    }

    /// <summary>
    /// Sends one local move string to do_hod, retrying every second while the reply is empty or
    /// errors. An "ok" runs the callback, re-lays the hand when a card was sent, and either marks
    /// n_a through _bSayOntboi or calls PutMyCard. Any other text is a rejection: the sent card and
    /// anything still on posCenter2 go back to the hand and the buttons are recomputed.
    /// </summary>
    private IEnumerator SendDoHod(string strHod, NewListEntryEventHandler funcAction, SendToHod sendParams)
    {
        if (_mManager == null) { yield break; }

         // Buttons, the cover highlight and a pending automatic n_a are all withdrawn, and
         // game_3d_click blocks clicks until the request finishes.
         HideGameButtons();
        if (_cardSelVis != null) { _cardSelVis.transform.localScale = vZero; }
        _bAutoSendNoOne = false;

        GlobalData.game_3d_click = false;

        bool bNa = false;
        
        while (_playing)
        {
            WWWForm form = new WWWForm();
            form.AddField("api", "games");
            form.AddField("api_2", _idGame);
            form.AddField("func", "do_hod");
            form.AddField("hash", _mManager.GetHash());
            form.AddField("gid", idMatch);
            form.AddField("hod", strHod);
            var wwwData = new WWW(GlobalData.URL, form);
            yield return wwwData;

            if (wwwData.error != null)
            {
                _mManager.AddLogs("do_hod: " + wwwData.error);
            }
            else
            {
                if (wwwData.text.Length > 0)
                {
                    _mManager.AddLogs("send: " + strHod + " do_hod: " + wwwData.text);
                    
                    if (wwwData.text == "ok")
                    {
                        if (funcAction != null)
                        {
                            funcAction(this, sendParams);
                        }
                        
                        // A played card means the hand changed, so it is re-laid out after 0.2 s
                        // and any pending transfer offer is withdrawn.
                        if (sendParams.cardTos != null)
                        {
                            StartCoroutine(LayOutCardsDelay(0.2f, currPlayer, true, true));
                            _bUserSetCardback = false;
                            btnCardTransfer.gameObject.SetActive(false);
                        }

                        if (strHod == "n_a")
                        {
                            bNa = true;
                            _bSayOntboi = true;
                        }
                        else
                        {
                            // PutMyCard acts only if DoStep parked a card on posCenter2 and set
                            // _bDoStep.
                            PutMyCard(strHod);
                        }
                        MyGoing = true;
                    }
                    else
                    {
                        if (sendParams.cardTos != null)
                        {
                            // 0.4 s outlasts the 0.3 s tween DoStep started toward posCenter2
                            // before the card is pulled back.
                            yield return new WaitForSeconds(0.4f);
                            TakeCardBack(sendParams.cardTos, currPlayer);
                            MyGoing = true;
                        }

                        // Cards still parked on posCenter2 are also returned. Each TakeCardBack
                        // lowers _numCardsCenter by one.
                        var cards = _posCenter2.GetComponentsInChildren<Card>();
                        if (cards.Length != 0)
                        {
                            foreach (var card in cards)
                            {
                                TakeCardBack(card, currPlayer);
                            }
                            MyGoing = true;
                        }

                        if (strHod == "n_a") { _bSayOntboi = true; }
                        IsSomeBtnOn();

                        _bUserSetCardback = false;
                    }

                    wwwData.Dispose();
                    yield return new WaitForSeconds(1.0f);
                    break;
                }
            }
            yield return new WaitForSeconds(1f);
        }

        // Clicks come back only after a real card move outside guest and replay modes. After an
        // n_a this client waits for the next server line instead.
        if (!bNa && !isGuest && !isPlayer)
        {
            GlobalData.game_3d_click = true;
        }
    }

    /// <summary>
    /// Finalises the local card once it is accepted. It clears the cover target and, for a covering
    /// play (no n_a in the string), ends any chance to transfer and marks the trick as beaten.
    /// _bDoStep makes a second call for the same parked card a no-op, and ReadHod also calls this
    /// when the local move comes back from the server.
    /// </summary>
    private void PutMyCard(string strHod)
    {
        if (!_bDoStep) { return; }

        _cardToback = GlobalData.CARD.NoType;
        bool isNa = strHod.Contains("n_a");
        if (!isNa)
        {
            _bCanTranslate = false;
            _bNotBeat = false;
        }

        _bDoStep = false;
    }

    /// <summary>
    /// Applies one server line "id;seat;move;nextSeats". Seat 0 carries events: start_game, the
    /// chet and chet_end counts, and end_game. Seats 1 to 4 carry plays: "hod,1" places a card,
    /// "hod,2,1/2" announces take or none, "hod,3,1/2" sends the table to a player or the discard,
    /// and "hod,4" draws cards. Except after start_game and end_game, it then re-enables clicks and
    /// refreshes the GUI highlight.
    /// </summary>
    private IEnumerator ReadHod(string strData)
    {
        string[] answer = strData.Split(';');

        int getLid = int.Parse(answer[0]);
        // Since _lid only grows, a line is never applied twice even when batches overlap.
        if (getLid <= _lid)
        {
            _mManager.AddLogs("!lids!: getLid=" + getLid + " _lid=" + _lid);
            yield break;
        }
        _lid = getLid;

        int numPlayer = int.Parse(answer[1]);

        // For example, "3,1" with currPlayer 1 gives _nextPl 1, and with currPlayer 2 it gives the
        // last entry, 3. A guest's -1 never matches, so a guest always gets the last entry.
        string[] strNextPls = answer[3].Split(',');
        _nextPl = -1;
        int[] nextPls = new int[strNextPls.Length];
        for (int i = 0; i < strNextPls.Length; i++)
        {
            nextPls[i] = int.Parse(strNextPls[i]);
            if (currPlayer == nextPls[i])
            {
                _nextPl = currPlayer;
            }
        }
        int last = int.Parse(strNextPls[strNextPls.Length - 1]);
        if (_nextPl == -1)
        {
            _nextPl = last;
        }

        if (numPlayer == 0)
        {
            string[] strHod = answer[2].Split(',');
            if (strHod[0] == "start_game")
            {
                _waitingStep = true;
                yield return new WaitForSeconds(numGames == 0 || isPlayer ? 0.1f : 3.0f);

                RestartGame(_nextPl, answer[2]);

                // The highlighted seat follows the seat to move, wrapping past numPlayers to 1.
                _plOnAttack = _nextPl + 1 > numPlayers ? 1 : _nextPl + 1;
                SendNextPlToGUI(_nextPl);
                SetAvaGreen(_plOnAttack);
                yield break;
            }
            else if (strHod[0] == "chet" || strHod[0] == "chet_end")
            {
                // The move carries counts separated by '-', which go to the GUI comma-separated,
                // so "3-5" becomes "3,5". chet updates running counts, and chet_end shows the
                // final ones.
                var counts = strHod[1].Split('-');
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
            else if (strHod[0] == "end_game")
            {
                int result = int.Parse(strHod[1]);
                _gGUI.GameStatusShow(result);

                // Prize entries start at index 2 and map to seats from 1, so strHod[2] is seat 1's
                // prize.
                for (int i = 2; i < strHod.Length; i++)
                {
                    _gGUI.PrizesSet(i - 1, numPlayers, strHod[i]);
                }

                yield break;
            }
        }
        else
        {
            GlobalData.game_3d_click = false;
            string[] strHod = answer[2].Split(',');
            if (strHod[0] == "hod" && strHod[1] == "1")
            {
                MyGoing = false;
                // Incoming plays wait for any running chain, such as dealing or a selection tween,
                // so hands are settled before cards are looked up.
                while (!_bEndChain)
                {
                    yield return new WaitForSeconds(0.3f);
                }

                bool isNa = strHod[2].Contains("n_a");
                // Plays by other seats, and all plays in guest or replay modes, are animated here.
                // The local play was already animated when it was sent, so only PutMyCard runs for
                // it.
                if (numPlayer != currPlayer || isPlayer || isGuest)
                {
                    // _numCardsCenter is counted once per move line, before the card is found.
                    _numCardsCenter++;
                    FindFrom from = FindFrom.No;

                    var cardsGet = strHod[2].Split('-');

                    GlobalData.CARD prevCardType = ParseCard(cardsGet[0]);
                    foreach (var card in cardsGet)
                    {
                        if (card == "n_a") { continue; }

                        var needCard = FindCard(card, ref from);
                        if (needCard == null)
                        {
                            _mManager.AddLogs("can't find: " + card);
                        }
                        else
                        {
                            // When the named card is not in the mover's hand, it trades places
                            // with a flagged card from that hand, so the real card visibly leaves
                            // the right seat.
                            if ((int)from != numPlayer)
                            {
                                var tr = GetTr(numPlayer);
                                var cardTakePl = GetBolvanka(tr);
                                SwappingCards(cardTakePl, needCard);
                            }

                            needCard.bBolvanka = false;
                            _cardToback = isNa ? needCard._type : GlobalData.CARD.NoType;
                            // In "played-covered", the second part names the covered card; n_a
                            // means the card opens a new slot.
                            GlobalData.CARD cType = isNa ? GlobalData.CARD.NoType : ParseCard(cardsGet[1]);

                            _bCanTranslate = _bCanTranslate && isNa;
                            DoStep(_posCenter, needCard, numPlayer, isNa, cType);

                            if (isNa)
                            {
                                // After a new-slot play, transfer stays possible only while the
                                // local hand holds a card whose CARD_SIMPLE matches the move's
                                // first card.
                                _bCanTranslate = _bCanTranslate && IsCanTranslate(ParseCardSimple(prevCardType));
                            }
                            else
                            {
                                _bCanTranslate = false;
                                _bNotBeat = false;
                            }
                        }
                        // Only the first real card of a move is placed. Any later part only served
                        // as the cover target read above.
                        break;
                    }
                }
                else
                {
                    PutMyCard(strHod[2]);
                }

                _gGUI.SetUserAmount(numPlayer, GetNumCards(numPlayer));
                _bSayOntboi = false;

                // A new-slot play in an unbeaten trick, by a different seat than the last play,
                // with more than one uncovered card, gets a label over that seat's bubble. On
                // mobile the label text stays upright for the local seat and guests and is turned
                // 180 degrees for the others.
                if (isNa && _bNotBeat && numPlayer != _prevPlayer && _cardsToCover.Count > 1)
                {
                    if (GlobalData.IsMobile)
                    {
                        trThinks[numPlayer - 1].FindChild("txt").localEulerAngles = new Vector3(0, 0, numPlayer == currPlayer ||
                                                                                                      isGuest
                            ? 0
                            : -180);
                        trThinks[numPlayer - 1].GetComponent<ControlElement>().Show("Перевёл", false);
                    }
                    else
                    {
                        trThinks[numPlayer - 1].GetComponent<ControlElement>().Show("Перевёл", !(numPlayer == currPlayer));
                    }
                }
                _prevPlayer = numPlayer;
                // Roles are recomputed when a trick starts (NoCards) or after such a play. The
                // last listed next seat gets OnAttack, the mover gets Me, and everyone else NoMe.
                // Me highlights the seat after currPlayer (seat 3 of 3 gives 1), while NoMe and
                // OnAttack highlight _nextPl. Replay modes skip this.
                if (_fistCard == WhoFistStep.NoCards || (isNa && _bNotBeat))
                {
                    if (!isPlayer && !isGuest)
                    {
                        if (currPlayer == last)
                        {
                            _fistCard = WhoFistStep.OnAttack;
                        }
                        else if (currPlayer == numPlayer)
                        {
                            _fistCard = WhoFistStep.Me;
                        }
                        else
                        {
                            _fistCard = WhoFistStep.NoMe;
                        }

                        switch (_fistCard)
                        {
                            case WhoFistStep.Me:
                            case WhoFistStep.NoCards:
                                _plOnAttack = currPlayer + 1 > numPlayers ? 1 : currPlayer + 1;
                                break;
                            case WhoFistStep.NoMe:
                            case WhoFistStep.OnAttack:
                                _plOnAttack = _nextPl;
                                break;
                        }
                    }
                }

                if (_nextPl == currPlayer)
                {
                    IsSomeBtnOn();
                    // On the local turn after a new-slot play, the transfer button appears only if
                    // a card is already selected and its CARD_SIMPLE matches an uncovered card.
                    if (isNa && _bNotBeat && !isPlayer && !isGuest && _selMyCard != null && _bCanTranslate && IsCanTranslateCover(_selMyCard._cadrType))
                    {
                        btnCardTransfer.gameObject.SetActive(true);
                    }
                }
                yield return new WaitForSeconds(0.3f);
                MyGoing = true;
            }
            else if (strHod[0] == "hod" && strHod[1] == "2")
            {
                if (strHod[2] == "1")
                {
                    if (GlobalData.IsMobile)
                    {
                        trThinks[numPlayer - 1].FindChild("txt").localEulerAngles = new Vector3(0, 0, numPlayer == currPlayer ||
                                                                                                      isGuest
                            ? 0
                            : -180);
                        trThinks[numPlayer - 1].GetComponent<ControlElement>().Show("Беру", false);
                    }
                    else
                    {
                        trThinks[numPlayer - 1].GetComponent<ControlElement>().Show("Беру", !(numPlayer == currPlayer));
                    }

                    // After a take, extra cards go onto the loose pile. One second later
                    // NoOneCardSendNa sends n_a for this client if it has nothing matching the
                    // table.
                    _bSimpleDoStep = true;
                    _bNotBeat = false;
                    _bAutoSendNoOne = true;
                    StartCoroutine(WaitingAutoSendNa());
                }
                else if (strHod[2] == "2" && GetNumCards(numPlayer - 1) != 0)
                {
                    if (GlobalData.IsMobile)
                    {
                        trThinks[numPlayer - 1].FindChild("txt").localEulerAngles = new Vector3(0, 0, numPlayer == currPlayer ||
                                                                                                      isGuest
                            ? 0
                            : -180);
                        trThinks[numPlayer - 1].GetComponent<ControlElement>().Show("Нету", false);
                    }
                    else
                    {
                        trThinks[numPlayer - 1].GetComponent<ControlElement>().Show("Нету", !(numPlayer == currPlayer));
                    }
                }

                // The covering side loses its buttons here; every other role re-evaluates which
                // button applies.
                if (_fistCard == WhoFistStep.OnAttack)
                {
                    HideGameButtons();
                }
                else
                {
                    IsSomeBtnOn();
                }
                _gGUI.SetUserAmount(numPlayer, GetNumCards(numPlayer));
            }
            else if (strHod[0] == "hod" && strHod[1] == "3")
            {
                // "hod,3,1" gives the whole table to the seat, and "hod,3,2" discards it with a
                // label. Unknown codes are only logged, and the trick state is reset either way.
                switch (strHod[2])
                {
                    case "1":
                        GetCards(numPlayer);
                        break;
                    case "2":
                        ClearingCards();
                        if (GlobalData.IsMobile)
                        {
                            trThinks[numPlayer - 1].FindChild("txt").localEulerAngles = new Vector3(0, 0, numPlayer == currPlayer ||
                                                                                                          isGuest
                                ? 0
                                : -180);
                            trThinks[numPlayer - 1].GetComponent<ControlElement>().Show("Отбой", false);
                        }
                        else
                        {
                            trThinks[numPlayer - 1].GetComponent<ControlElement>().Show("Отбой", !(numPlayer == currPlayer));
                        }
                        break;
                    default:
                        _mManager.AddLogs("bad commands: " + strHod);
                        break;
                }

                // Everything tracked for the trick is reset, so the next play starts a fresh trick
                // with NoCards. Highlighting seat 0 clears every avatar highlight.
                _bCanTranslate = _idGame == 10;
                _bNotBeat = true;
                _prevPlayer = -1;
                _plOnAttack = 0;
                SetAvaGreen(0);
                _fistCard = WhoFistStep.NoCards;
                _bSimpleDoStep = _bUserSetCardback = false;
                _bDoStep = false;
                _bSayOntboi = false;
                _cardToback = GlobalData.CARD.NoType;
                _numCardsCenter = 0;
                _numCoverTotal = 0;
                _cardSelVis.transform.localScale = vZero;
                _cardSelVis.transform.localEulerAngles = vZero;
                _cardsToCover.Clear();
                
                _gGUI.SetUserAmount(numPlayer, GetNumCards(numPlayer));

                HideGameButtons();
                yield return new WaitForSeconds(1);
            }
            else if (strHod[0] == "hod" && strHod[1] == "4")
            {
                // "hod,4,c1,c2,..." draws the cards after index 1 for the seat, so "hod,4,c_6,d_9"
                // gives two cards.
                string[] newCards = new string[strHod.Length - 2];
                for (int i = 0; i < strHod.Length - 2; i++)
                {
                    newCards[i] = strHod[2 + i];
                }
                
                float delay = AddCards(newCards, numPlayer);
                // Waits the value AddCards returns, four times its dealing span, before counting
                // and, if none is set, choosing a highlighted seat.
                yield return new WaitForSeconds(delay);

                _gGUI.SetUserAmount(numPlayer, GetNumCards(numPlayer));
                if (_plOnAttack == 0)
                {
                    _plOnAttack = _nextPl + 1 > numPlayers ? 1 : _nextPl + 1;
                }
            }
        }

        yield return new WaitForSeconds(0.3f);
        if (!isGuest && !isPlayer)
        {
            GlobalData.game_3d_click = true;
        }

        // The GUI receives the next seats without the highlighted one.
        var plsAttack = nextPls.Where(_ => _ != _plOnAttack).ToList();
        SendNextPlsGui(plsAttack.ToArray());
        SetAvaGreen(_plOnAttack);

        if (_nextPl == currPlayer)
        {
            MyGoing = true;
        }
    }

    /// <summary>
    /// Shows at most one action button for the current state, and none in replay modes or after
    /// this client's own n_a. The order matters: add-cards during a take unless covering, then pass
    /// when attacking with nothing uncovered, then get when covering with cards on the table.
    /// </summary>
    private void IsSomeBtnOn()
    {
        if (isPlayer || isGuest) { return; }

        HideGameButtons();

        if (_bSayOntboi) { return; }

        if (_bSimpleDoStep && _fistCard != WhoFistStep.OnAttack)
        {
            btnAddCards.gameObject.SetActive(true);
        }
        else if ((_fistCard == WhoFistStep.Me || _fistCard == WhoFistStep.NoMe) && _cardsToCover.Count == 0)
        {
            btnPass.gameObject.SetActive(true);
        }
        else if (_fistCard == WhoFistStep.OnAttack && _cardsToCover.Count != 0)
        {
            btnGet.gameObject.SetActive(true);
        }
    }

    private void HideGameButtons()
    {
        btnPass.gameObject.SetActive(false);
        btnGet.gameObject.SetActive(false);
        btnAddCards.gameObject.SetActive(false);
        btnCardTransfer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Mouse handling, run while playing with clicks enabled. It raycasts up to 300 units, at most
    /// every 0.2 s and only when no chain is running. As coverer, clicking an uncovered table card
    /// marks it as the cover target. A left click on a new hand card selects it, a left click on
    /// the selected card plays it, and a right click cancels the selection.
    /// </summary>
    public override void GameLateUpdate()
    {
        if (!_playing || !GlobalData.game_3d_click || _camera == null) { return; }

        bool bR = Input.GetButton("Fire2");
        bool bL = Input.GetButton("Fire1");
        if (!bL && !bR) { return; }
        if (Time.time <= _nextTimerHit || !_bEndChain) { return; }

        var ray = _camera.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out _hInfo, 300f))
        {
            _nextTimerHit = Time.time + 0.2f;
            Card card = _hInfo.collider.gameObject.GetComponent<Card>();

            // IsCardOnCenter is false for null, so card._type is read only when the hit object has
            // a Card.
            if (IsCardOnCenter(card) && IsCardCover(card._type) && _fistCard == WhoFistStep.OnAttack)
            {
                _cardSelVis.transform.parent = card.tr;
                _cardSelVis.transform.localPosition = new Vector3(0, -0.5f, 0);
                _cardSelVis.transform.localScale = Vector3.zero;
                // The highlight grows from zero over 0.3 s under the chosen table card.
                iTween.ScaleTo(_cardSelVis, iTween.Hash("scale", new Vector3(5.4f, 1f, 7.4f), "islocal", true, "time", 0.3f, "easetype", "easeOutCubic"));
                _cardToback = card._type;
                _bUserSetCardback = true;
                return;
            }

            if (!IsMyCard(card))
            {
                // Online, clicks on cards outside the hand do nothing. With no MainManager, such a
                // card goes back to the local hand unless it is on the table.
                if (_mManager == null && !IsCardOnCenter(card))
                {
                    TakeCardBack(card, currPlayer);
                }
                return;
            }

            if (bL)
            {
                if (_selMyCard == null || _selMyCard._type != card._type)
                {
                    if (_selMyCard != null)
                    {
                        // The previous selection drops 4 in local z before the new card rises 4.
                        // SaveState stores the pose that TakeCardBack restores on rejection.
                        SelectCard(_selMyCard.tr.localPosition.z-4, _selMyCard);
                    }

                    _selMyCard = card;
                    _selMyCard.SaveState();
                    SelectCard(card.tr.localPosition.z+ 4, card);

                    // Transfer is offered only when allowed, when the selection matches an
                    // uncovered card's CARD_SIMPLE, on our turn, with cards on the table, and in
                    // the covering role.
                    if (_bCanTranslate && IsCanTranslateCover(_selMyCard._cadrType) && MyGoing && _numCardsCenter > 0 && _fistCard == WhoFistStep.OnAttack)
                    {
                        btnCardTransfer.gameObject.SetActive(true);
                    }
                    else
                    {
                        btnCardTransfer.gameObject.SetActive(false);
                    }
                    return;
                }
            }
            
            // click -> move
            if (bL  && _selMyCard != null && _selMyCard._type == card._type && MyGoing)
            {
                // Counted now; TakeCardBack lowers it again if the server rejects the move.
                _numCardsCenter++;
                // on-line
                if (_mManager != null)
                {
                    MyGoing = false;
                    GlobalData.game_3d_click = false;

                    int numCoverCards = _cardsToCover.Count;
                    // Attacking roles send "card-n_a", a new slot. The card waits on posCenter2
                    // until the reply, and ActionMoveTo then lays it on the table.
                    if (_fistCard == WhoFistStep.NoMe || _fistCard == WhoFistStep.Me)
                    {
                        StartCoroutine(SendDoHod(_selMyCard._type + "-n_a",
                            ActionMoveTo, new SendToHod { cardTos = _selMyCard, typeBack = GlobalData.CARD.NoType }));
                        DoStep(_posCenter2, _selMyCard, currPlayer, true, GlobalData.CARD.NoType);
                    }
                    else
                    {
                        // Covering picks a target. A single uncovered card is the target.
                        // Otherwise, unless the user clicked one, the first uncovered card whose
                        // name starts with the same character is used, else the last one. With h_6
                        // and c_7 uncovered and nothing chosen, c_9 targets c_7 by match and d_q
                        // targets c_7 as the last card.
                        if (_fistCard == WhoFistStep.OnAttack && numCoverCards == 1)
                        {
                            _cardToback = _cardsToCover[0];
                        }

                        if (_fistCard == WhoFistStep.OnAttack)
                        {
                            if (_cardToback == GlobalData.CARD.NoType || (numCoverCards > 1 && !_bUserSetCardback))
                            {
                                foreach (var cardCover in _cardsToCover)
                                {
                                    // The first character is the one ShowTableTrumpInGui uses to
                                    // pick a trump icon.
                                    if (cardCover.ToString()[0] == _selMyCard._type.ToString()[0])
                                    {
                                        _cardToback = cardCover;
                                        break;
                                    }
                                }
                                if (_cardToback == GlobalData.CARD.NoType && numCoverCards > 0)
                                {
                                    _cardToback = _cardsToCover[numCoverCards - 1];
                                }
                            }
                        }

                        // The move string is "played-covered", such as "c_9-c_7", with n_a in
                        // place of the covered card when a new slot opens.
                        string nType = _cardToback == GlobalData.CARD.NoType ? "n_a" : _cardToback.ToString();
                        StartCoroutine(SendDoHod(_selMyCard._type + "-" + nType,
                            ActionMoveTo, new SendToHod { cardTos = _selMyCard, typeBack = _cardToback }));
                        DoStep(_posCenter2, _selMyCard, currPlayer, _cardToback == GlobalData.CARD.NoType, _cardToback);
                    }
                }
                else
                {
                    // Offline the card goes straight onto the table as a new slot, with no server
                    // round trip.
                    DoStep(_posCenter, _selMyCard, currPlayer, true, GlobalData.CARD.NoType);
                }
                _selMyCard = null;
            }
        }

        // Right click lowers the selected card by 4 and withdraws the transfer offer.
        if (bR)
        {
            if (_selMyCard != null)
            {
                SelectCard(_selMyCard.tr.localPosition.z - 4f, _selMyCard);
                _selMyCard = null;
                btnCardTransfer.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Raises or lowers a hand card with _bEndChain cleared until the 0.2 s tween completes, so
    /// clicks and incoming plays wait for it.
    /// </summary>
    private void SelectCard(float posZ, Card card)
    {
        _bEndChain = false;
        card.tr.DOLocalMoveZ(posZ, 0.2f).OnComplete(EndChain);
    }

    /// <summary>
    /// Runs after "ok". It moves the parked card from posCenter2 into the table layout, as a new
    /// slot when no covered card was named.
    /// </summary>
    void ActionMoveTo(object sender, SendToHod sendParams)
    {
        bool isNa = sendParams.typeBack == GlobalData.CARD.NoType;
        DoStep(_posCenter, sendParams.cardTos, currPlayer, isNa, sendParams.typeBack);
    }

    /// <summary>
    /// Places a card on a table anchor. posCenter2 is the staging copy: its layout is computed from
    /// posCenter's cards, raised by 1, and no counters or lists change. A real table placement
    /// updates _numCoverTotal and _cardsToCover, shows the card, re-lays another seat's hand, and
    /// straightens the rotation afterwards.
    /// </summary>
    void DoStep(Transform trPos, Card card, int toPl, bool onNewPlace, GlobalData.CARD cType)
    {
        if (card == null)
        {
            Debug.Log("DoStep with card=null");
            return;
        }

        bool bCenter2 = trPos.name == "posCenter2" ? true : false;
        if (bCenter2)
        {
            _bDoStep = true;
        }

        if (_bSimpleDoStep)
        {
            card.tr.parent = trPos;
            card.tr.localScale = vOne;

            // Simple-mode trace: with _numCardsCenter 3 the card sits at height 0.6 and first
            // coordinate 3.75. Other seats add up to 2.01 of random jitter on two axes, while own
            // cards get none.
            float offsetZ0 = _numCardsCenter * 0.2f;
            float z = toPl == currPlayer ? 0 : UnityEngine.Random.Range(0f, 2.01f);
            float x = toPl == currPlayer ? 0 : UnityEngine.Random.Range(0f, 2.01f);

            z += _numCardsCenter * 1.25f;
            float currRot = card.tr.localRotation.y + UnityEngine.Random.Range(-15, 15);
            card.tr.DOLocalRotate(new Vector3(0.0f, currRot, 180), 0.25f);

            card.tr.DOLocalMove(new Vector3(z, offsetZ0, x), 0.3f);
        }
        else
        {
            Card[] cards = _posCenter.GetComponentsInChildren<Card>();
            int length = cards.Length;
            
            Vector3 setPos = vZero;
            if (onNewPlace)
            {
                // When the fourth slot opens with 3 already open, the existing row shifts left by
                // two slot widths (15.6), delayed 0.1 s more for each second card after index 2.
                if (_numCoverTotal == 3 && !bCenter2)
                {
                    float i = 0;
                    for (int j = 0; j < cards.Length; j++)
                    {
                        var newPos = new Vector3(cards[j].tr.localPosition.x - 15.6f, cards[j].tr.localPosition.y,
                            cards[j].tr.localPosition.z);
                        var sequence0 = DOTween.Sequence();
                        sequence0.AppendInterval(i);
                        sequence0.Append(cards[j].tr.DOLocalMove(newPos, 0.3f));

                        if (j > 1 && j%2 == 0)
                        {
                            i += 0.1f;
                        }
                    }
                }

                // numInMath is always 1. On desktop (numCrds 5), open counts 0, 1 and 2 map to
                // slots 0, 1 and 2, then 3 maps to 1, 4 to 2, and 5 or more to 1; on mobile, 5
                // maps to 3. The x is OffsetOneX times that, so 4 open slots place the card at
                // 15.6.
                int numInMath = _numCoverTotal - (_numCoverTotal - 1);
                int numCrds = GlobalData.IsMobile ? 6 : 5;
                int numShift = _numCoverTotal >= 3 && _numCoverTotal < numCrds
                    ? _numCoverTotal - 2
                    : (_numCoverTotal >= numCrds ? numInMath : _numCoverTotal);
                setPos = new Vector3(OffsetOneX*(numShift), 0.1f, -3.6f) + (bCenter2 ? new Vector3(0, 1, 0) : vZero);
            }
            else
            {
                // A covering card goes next to the first table card of type cType. If no such card
                // is found, setPos stays at vZero.
                foreach (var crd in cards.Where(crd => crd._type == cType))
                {
                    setPos = crd.tr.localPosition + new Vector3(OffsetTwoX, 0.1f, -1.5f) + (bCenter2 ? new Vector3(0, 1, 0) : vZero);
                    break;
                }
            }

            // On desktop with 5 or more slots, the arrows appear and the row is recentred from the
            // second-to-last card's x. With midCard 7.8, toZeroX0 is -15.6 and every card moves
            // left by 15.6. When |toZeroX0| is 1 or less, the shift is 7.8 instead.
            if (_numCoverTotal >= 5 && onNewPlace && !bCenter2 && !GlobalData.IsMobile)
            {
                btnArrowL.gameObject.SetActive(true);
                btnArrowR.gameObject.SetActive(true);

                float midCard = cards[length - 2].tr.localPosition.x;
                float toZeroX0 = midCard > 0
                    ? -(midCard + OffsetOneX)
                    : midCard - OffsetOneX;
                _offsetCards = toZeroX0 * toZeroX0 > 1 ? -toZeroX0 : OffsetOneX;
                float i = 0;

                for (int j = 0; j < length; j++)
                {
                    var newPos = new Vector3(cards[j].tr.localPosition.x - _offsetCards, cards[j].tr.localPosition.y,
                        cards[j].tr.localPosition.z);
                    var sequence0 = DOTween.Sequence();
                    sequence0.AppendInterval(i);
                    sequence0.Append(cards[j].tr.DOLocalMove(newPos, 0.3f));

                    if (j > 1 && j%2 == 0)
                    {
                        i += 0.1f;
                    }
                }
            }
            
            // Only real new-slot placements on posCenter count as opened slots or enter the cover
            // list.
            if (!bCenter2 && onNewPlace)
            {
                _numCoverTotal++;
            }

            if (!bCenter2)
            {
                if (onNewPlace)
                {
                    _cardsToCover.Add(card._type);
                }
                else
                {
                    _cardsToCover.Remove(cType);
                }
            }
            card.tr.parent = trPos;
            // DOKill stops earlier tweens, such as the selection raise, so they do not fight the
            // move to setPos.
            card.tr.DOKill();
            card.tr.DOScale(vOne, 0.2f);
            card.tr.DOLocalMove(setPos, 0.3f);
            if (numPlayers == 2 && currPlayer == 2)
            {
                card.tr.DOLocalRotate(new Vector3(0f, -180f, 180f), 0.25f);
            }
            card.tr.DOLocalRotate(vRotZ180, 0.25f);
            
        }

        // Staging placements end here; ActionMoveTo places the card again on posCenter once the
        // server accepts.
        if (bCenter2) { return; }

        card.bShow = true;
        if (toPl != currPlayer)
        {
            // Another seat's hand is re-laid 0.3 s later to close the gap the card left.
            StartCoroutine(LayOutCardsDelay(0.3f, toPl, true, false));
        }
        StartCoroutine(CheckCards(0.3f, card));
    }

    /// <summary>
    /// After the tween, snaps the z rotation to exactly 180 if it ended outside 179 to 181, so the
    /// card lies flat face up.
    /// </summary>
    IEnumerator CheckCards(float delayTime, Card card)
    {
        yield return new WaitForSeconds(delayTime);
        if (card.tr.localEulerAngles.z < 179 || card.tr.localEulerAngles.z > 181)
        {
            card.tr.localEulerAngles = new Vector3(card.tr.localEulerAngles.x, card.tr.localEulerAngles.y, 180);
        }
    }
	
    /// <summary>
    /// Shifts the whole table row by one slot width for the arrow buttons, at most every 0.3 s and
    /// only with 4 or more slots. Left-to-right stops once the first card is already right of
    /// -15.5, and the other direction stops once the last card is left of 15. Left-to-right
    /// subtracts -7.8, so every x grows by 7.8.
    /// </summary>
    public void ScrollTableCards(bool bLeftToRight)
    {
        if (Time.time > _nextTimerAnim)
        {
            _nextTimerAnim = Time.time + 0.3f;
            Card[] cards = _posCenter.GetComponentsInChildren<Card>();
            if (_numCoverTotal < 4) { return; }

            if (bLeftToRight)
            {
                if (cards[0].tr.localPosition.x > -15.5f)
                {
                    return;
                }
            }
            if (!bLeftToRight)
            {
                if (cards[cards.Length - 1].tr.localPosition.x < 15)
                {
                    return;
                }
            }

            float offsetX = bLeftToRight ? -OffsetOneX : OffsetOneX;
            float i = 0;
            for (int j = 0; j < cards.Length; j++)
            {
                var newPos = new Vector3(cards[j].tr.localPosition.x - offsetX, cards[j].tr.localPosition.y, cards[j].tr.localPosition.z);
                var sequence0 = DOTween.Sequence();
                sequence0.AppendInterval(i);
                sequence0.Append(cards[j].tr.DOLocalMove(newPos, 0.2f)).SetEase(Ease.OutQuad);

                if (j > 1 && j%2 == 0)
                {
                    i += 0.1f;
                }
            }
        }
    }
	
    /// <summary>
    /// Places a card on the pile instantly, without tweens. Own cards use second coordinate k (1
    /// with two players, -1 otherwise), and other seats get jitter of about ±0.5. It then counts
    /// the card and, for seat numbers above 0, re-lays the mover's hand.
    /// </summary>
    void DoStepShot(Card card, int toPl)
    {
        card.tr.DOKill();

        card.tr.parent = _posCenter;
        card.tr.localScale = vOne;

        float offsetZ0 = _numCardsCenter*0.2f;
        float z = toPl == currPlayer ? 0 : UnityEngine.Random.Range(-0.5f, 0.51f);
        int k = numPlayers == 2 ? 1 : -1;
        float x = toPl == currPlayer ? k : UnityEngine.Random.Range(-0.5f, 0.51f);
   
        z += _numCardsCenter*1.25f;
        
        card.tr.localPosition = new Vector3(z, offsetZ0, x);
        float currRot = card.tr.localRotation.y + UnityEngine.Random.Range(-1, 1);
        card.tr.localEulerAngles = new Vector3(0.0f, currRot, 180);

        _numCardsCenter++;
        if (toPl > 0) 
        {
            StartCoroutine(LayOutCardsDelay(0.2f, toPl, true, false));
        }
    }

    /// <summary>
    /// Re-places the hand anchors after a resize, only with 3 or 4 players and once the 2D GUI
    /// camera is known.
    /// </summary>
    public override void ResizeScene()
    {
        if (_cameraGui2D != null && numPlayers > 2)
        {
            ScaleUsersPos();
        }
    }

    /// <summary>
    /// Scene entry. It finds MainManager and the GUI, wires the Fools buttons, and on mobile shows
    /// the cardsLeft display and background. Without MainManager it starts an offline test with a
    /// fixed hand and trump. With it, the enterStatus value picks one of the four server entry
    /// paths.
    /// </summary>
    void Start()
    {
        gameObject.name = "_FoolClassic";
        var mManager = GameObject.FindGameObjectWithTag("MainManager");
        if (mManager != null)
        {
            _mManager = mManager.GetComponent<MainManager>();
        }

        if (_gGUI == null)
        {
            var goGUI = GameObject.FindGameObjectWithTag("GUI");
            _gGUI = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
        }
        _gGUI._currGame = this;

        _panelGames = GameObject.FindGameObjectWithTag("panelGames");
        if (_panelGames != null)
        {
            trIconTrump = _panelGames.transform.FindChild("trumps");

            var pFools = _panelGames.transform.FindChild("Fools");
            pFools.gameObject.SetActive(true);
            btnPass = pFools.FindChild("btnPass");
            btnGet = pFools.FindChild("btnGet");
            btnAddCards = pFools.FindChild("btnAddCards");
            btnCardTransfer = pFools.FindChild("btnCardTransfer");
            btnArrowL = pFools.FindChild("btnArrowL");
            btnArrowR = pFools.FindChild("btnArrowR");
        }

        if (GlobalData.IsMobile)
        {
            var guiRoot = GameObject.FindGameObjectWithTag("UI Root");
            var gameField = guiRoot.transform.FindChild("GameField");
            _trMobileLeft = gameField.FindChild("cardsLeft");
            _trMobileLeft.gameObject.SetActive(true);

            var goBackCamera = GameObject.FindGameObjectWithTag("BackgroundCamera");
            if (goBackCamera != null)
            {
                var backGui = goBackCamera.transform.FindChild("backTexture").GetComponent<BackTextureGUI>();
                backGui.SetTexture(0);
                goBackCamera.GetComponent<Camera>().enabled = true;
            }
        }

        if (mManager == null)
        {
            StartGame();
            _playing = MyGoing = true;
            GlobalData.game_3d_click = true;
            SetViewCamera();

            // ChainHandingOut deals one round per listed card, so this six-card list gives every
            // seat six cards.
            string[] cards = { "c_6", "c_8", "c_7", "c_9", "d_k", "h_a" };
            _fistCard = WhoFistStep.Me;
            StartCoroutine(ChainHandingOut(cards));

            _strTrump = "c_k";
            StartCoroutine(ShowTableTrumpInGui(_strTrump));
        }
        
        if (_mManager != null)
        {
            if (enterStatus == BaseGame.ENTER_STATUS.Player)
            {
                StartCoroutine(InitGameData(1f));
            }
            else if (enterStatus == BaseGame.ENTER_STATUS.Guest)
            {
                RunGuest();
            }
            else if (enterStatus == BaseGame.ENTER_STATUS.History)
            {
                InitAsPlayer();
            }
            else if (enterStatus == BaseGame.ENTER_STATUS.Restore)
            {
                ReloadGame();
            }
        }

        HidePreloader();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Builds the table, or reuses it on later calls. It sets up the camera, creates the anchors
    /// (pl01 to pl04, posClear, posCenter, posCenter2, posKoloda and the selection marker),
    /// positions them for the player count, then stacks every deck card face down on _posCenter.
    /// RestartGame calls it again, which resets the deck stack for a new deal.
    /// </summary>
    public override void StartGame()
    {
        if (_camera == null)
        {
            var camera0 = GameObject.FindGameObjectWithTag("MainCamera");
            if (camera0 != null)
            {
                _camera = camera0.GetComponent<Camera>();
            }
        }

        if (_camera != null)
        {
            _camera.transform.position = new Vector3(_camera.transform.position.x, 126, _camera.transform.position.z);

            if (_camera2d == null)
            {
                _camera2d = GameObject.FindGameObjectWithTag("GameCamera2D").GetComponent<Camera>();
            }

            if (_cameraGui2D == null)
            {
                _cameraGui2D = GameObject.FindGameObjectWithTag("Camera2D").GetComponent<Camera>();
            }
            _cameraGui2D.gameObject.SetActive(true);

            var camBack = GameObject.FindGameObjectWithTag("BackgroundCamera");
            if (camBack != null)
            {
                var cameraBack = camBack.GetComponent<Camera>();
                cameraBack.enabled = true;
            }
        }


        if (_pos01Pl == null)
        {
            _pos01Pl = Instantiate(_prefabPos01Player).transform;
            // FindCard, IsCardOnCenter and DoStep match these anchor names as strings, so the
            // names here must stay in step with them.
            _pos01Pl.name = "pl01";
            var sort01 = Instantiate(_prefabSortCards);
            sort01.name = "sort";
            sort01.transform.parent = _pos01Pl;
            _allObjects.Add(_pos01Pl.gameObject);
        }

        if (_pos02Pl == null)
        {
            _pos02Pl = Instantiate(_prefabPos02Player).transform;
            _pos02Pl.name = "pl02";
            var sort02 = Instantiate(_prefabSortCards);
            sort02.name = "sort";
            sort02.transform.parent = _pos02Pl;
            _allObjects.Add(_pos02Pl.gameObject);
        }

        if (_pos03Pl == null)
        {
            _pos03Pl = Instantiate(_prefabPos03Player).transform;
            _pos03Pl.name = "pl03";
            var sort02 = Instantiate(_prefabSortCards);
            sort02.name = "sort";
            sort02.transform.parent = _pos03Pl;
            _allObjects.Add(_pos03Pl.gameObject);
        }

        if (_pos04Pl == null)
        {
            _pos04Pl = Instantiate(_prefabPos04Player).transform;
            _pos04Pl.name = "pl04";
            var sort02 = Instantiate(_prefabSortCards);
            sort02.name = "sort";
            sort02.transform.parent = _pos04Pl;
            _allObjects.Add(_pos04Pl.gameObject);
        }

        if (_posClear == null)
        {
            // Two-player and mobile games use the first clearing and centre prefabs; other tables
            // use the second ones.
            _posClear = Instantiate((numPlayers == 2 || GlobalData.IsMobile) ? _prefabPosClearing : _prefabPosClearing2).transform;
            _posClear.name = "posClear";
            _posClear.position = new Vector3(678.81f, _posClear.position.y, _posClear.position.z);
            _allObjects.Add(_posClear.gameObject);
        }

        if (_posCenter == null)
        {
            _posCenter = Instantiate((numPlayers == 2 || GlobalData.IsMobile) ? _prefabPosCenter : _prefabPosCenter2).transform;
            _posCenter.name = "posCenter";
            _allObjects.Add(_posCenter.gameObject);
        }

        if (_posCenter2 == null)
        {
            _posCenter2 = Instantiate((numPlayers == 2 || GlobalData.IsMobile) ? _prefabPosCenter : _prefabPosCenter2).transform;
            if (GlobalData.IsMobile)
            {
                _posCenter2.localScale = new Vector3(1.2f, 1, 1.2f);
            }
            _posCenter2.name = "posCenter2";
            _allObjects.Add(_posCenter2.gameObject);
        }

        if (_posKoloda == null)
        {
            _posKoloda = Instantiate(_prefabPosKoloda).transform;
            _posKoloda.name = "posKoloda";
            _allObjects.Add(_posKoloda.gameObject);
        }

        if (_cardSelVis == null)
        {
            _cardSelVis = Instantiate(_prefabCardSel);
            _cardSelVis.transform.position = Vector3.zero;
            _allObjects.Add(_cardSelVis.gameObject);
        }
        _cardSelVis.transform.localScale = vZero;

        if (numPlayers > 2)
        {
            if (GlobalData.IsMobile)
            {
                float offsetZ;
                if (numPlayers == 2 && currPlayer == 1)
                {
                    offsetZ = -883.96f;
                }
                else if (numPlayers == 2 && currPlayer == 2)
                {
                    offsetZ = -889f;
                }
                else
                {
                    offsetZ = -910.48f;
                }
                
                _posCenter.position = new Vector3(_posCenter.position.x, _posCenter.position.y, offsetZ);
                _posCenter2.position = _posCenter.position;
                _posCenter.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.3f);
                _posCenter2.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.3f);
            }

            SetUsersPos();

            if (GlobalData.IsMobile)
            {
                for (int i = 0; i < numPlayers; i++)
                {
                    FullAvasPosOnly(i + 1, currPlayer, numPlayers);
                }
            }
        }
        else
        {
            SetAvasPos(currPlayer, 2);

            if (GlobalData.IsMobile)
            {
                for (int i = 0; i < numPlayers; i++)
                {
                    FullAvasPosOnly(i + 1, currPlayer, numPlayers);
                }
            }

            if (currPlayer == 1 || isGuest || isPlayer)
            {
                _posKoloda.position = new Vector3(_posKoloda.position.x, _posKoloda.position.y, -903.75f);
            }
            else
            {
                // For seat 2 of a two-player game, the two thinking bubbles trade places and the
                // stock turns 180 degrees, alongside the 180-degree camera that SetViewCamera sets
                // for that seat.
                var pos = trThinks[0].localPosition;
                trThinks[0].localPosition = trThinks[1].localPosition;
                trThinks[1].localPosition = pos;

                _posKoloda.position = new Vector3(711.5f, _posKoloda.position.y, -879.5f);
                _posKoloda.eulerAngles = new Vector3(0, -180f, 0);
            }

            if (currPlayer == 2)
            {
                _posCenter.position = new Vector3(685.3f, _posCenter.position.y, -889);
                _posCenter2.position = _posCenter.position;
            }
            else
            {
                _posCenter.position = new Vector3(_posCenter.position.x, _posCenter.position.y, -885);
                _posCenter2.position = _posCenter.position;
            }
        }
        
        if (_deck == null)
        {
            GameObject go = Instantiate(_prefabDeck);
            _deck = go.GetComponent<Deck>();
            _allObjects.Add(_deck.gameObject);
        }
        _deck.CreateCards();

        _posCenter.localScale = GlobalData.IsMobile
            ? new Vector3(1.2f, 1, 1.2f)
            : vOne;

        // pos deck
        float offsetCard = 0;
        // Each card is 0.02 higher than the previous, so the tenth card sits at 0.18.
        for (int i = 0; i < _deck.Cards.Count; i++)
        {
            var cardIngame = _deck.Cards[i];
            cardIngame.tr.DOKill();
            cardIngame.tr.parent = _posCenter;
            cardIngame.tr.eulerAngles = vZero;
            cardIngame.tr.localScale = vOne;
            cardIngame.tr.localPosition = new Vector3(0, offsetCard, 0);
            offsetCard += 0.02f;
        }
    }

    /// <summary>
    /// Two-player seat 2 looks down with a 180-degree yaw, while seat 1, guests and replays use the
    /// unrotated view. Both use an orthographic size of 20.
    /// </summary>
    private void SetViewCamera()
    {
        _camera.gameObject.SetActive(true);
        _camera2d.gameObject.SetActive(false);

        if (numPlayers == 2)
        {
            if (currPlayer == 1 || isGuest || isPlayer)
            {
                _camera.transform.position = new Vector3(693.65f, 184f, -891.35f);
                _camera.transform.rotation = Quaternion.Euler(90, 0, 0);
                _pos01Pl.position = new Vector3(_pos01Pl.position.x, _pos01Pl.position.y, -904.93f);
            }
            else if (currPlayer == 2)
            {
                _camera.transform.position = new Vector3(693.65f, 184f, -890.8f);
                _camera.transform.rotation = Quaternion.Euler(90, 180f, 0);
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

    /// <summary>
    /// DOTween.Clear(false) drops every running tween. RestartGame calls this before rebuilding the
    /// table.
    /// </summary>
    public override void ClearGameDataEndExit(bool bGoToMenu)
    {
        DOTween.Clear(false);
    }

    /// <summary>
    /// Stops both polling loops through _playing, destroys every object StartGame created, hides
    /// the trump icon and Fools buttons, then destroys this object after 0.2 s.
    /// </summary>
    protected override void DestroyData()
    {
        _playing = false;
        foreach (var go in _allObjects)
        {
            Destroy(go);
        }
        _allObjects.Clear();

        // GUI
        if (trIconTrump != null)
        {
            trIconTrump.gameObject.SetActive(false);
        }

        if (_panelGames != null)
        {
            var pFools = _panelGames.transform.FindChild("Fools");

            btnPass.gameObject.SetActive(false);
            btnGet.gameObject.SetActive(false);
            btnAddCards.gameObject.SetActive(false);
            btnCardTransfer.gameObject.SetActive(false);
            btnArrowL.gameObject.SetActive(false);
            btnArrowR.gameObject.SetActive(false);
            pFools.gameObject.SetActive(false);
        }

        EndGame();
        Destroy(gameObject, 0.2f);
    }

    public override void EndGame()
    {
        if (_camera != null)
        {
            _camera.gameObject.SetActive(true);
        }
        if (_camera2d != null)
        {
            _camera2d.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Handles start_game: resets trick and game state, clears tweens, rebuilds the table and
    /// deals. The move is "start_game,card1,...,trump". For example, "start_game,c_6,d_7,h_a,s_q"
    /// gives own cards c_6, d_7 and h_a, with trump s_q.
    /// </summary>
    void RestartGame(int nextPl, string strHod)
    {
        MyGoing = false;
        _fistCard = WhoFistStep.NoCards;
        _strTrump = string.Empty;
        _selMyCard = null;
        _bSimpleDoStep = false;

        _bCanTranslate = _idGame == 10;
        _bNotBeat = true;
        _prevPlayer = -1;
        _numCardsCenter = 0;
        _numCardsClear = 0;
        _numCoverTotal = 0;
        _cardsToCover.Clear();
        numGames++;
        
        ClearGameDataEndExit(false);
        StartGame();
        SetViewCamera();

        trIconTrump.gameObject.SetActive(false);
        btnArrowL.gameObject.SetActive(false);
        btnArrowR.gameObject.SetActive(false);
        HideGameButtons();

        string[] str = strHod.Split(',');
        string[] cards = new string[str.Length - 2];
        for (int i = 0; i < cards.Length; i++)
        {
            cards[i] = str[i + 1];
        }
        _strTrump = str[str.Length - 1];

        StartCoroutine(ShowTableTrumpInGui(_strTrump));
        // Guests release WaitAnswer right away instead of waiting for the dealing chain.
        if (isGuest)
        {
            _waitingStep = false;
        }

        _bEndChain = true;
        StartCoroutine(ChainHandingOut(cards));
        if (nextPl == currPlayer)
        {
            MyGoing = true;
        }
    }

    /// <summary>
    /// Deals a new game in stages, each waiting for _bEndChain. It deals rounds from _posCenter,
    /// swaps in the local cards, lays out every hand, moves the remainder to the stock, reveals the
    /// trump, and finally flips the local hand. _bRestarting stops these EndChain calls from
    /// releasing WaitAnswer early.
    /// </summary>
    IEnumerator ChainHandingOut(string[] cards)
    {
        _bRestarting = true;
        yield return new WaitForSeconds(0.2f);
        ScaleUsersPos();
        StartCoroutine(HandingOut(0f, cards.Length, _posCenter, true));
        yield return new WaitForSeconds(0.5f);

        while (!_bEndChain)
        {
            yield return new WaitForSeconds(0.2f);
        }

        _bEndChain = false;
        if (!isGuest)
        {
            SetMyCards(cards);
            yield return new WaitForSeconds(0.2f);
            // Cleared again because SetMyCards' swaps must not count as the end of the layout
            // stage that follows.
            _bEndChain = false;
        }

        HandingOutMobileCorrectins();
        for (int i = 0; i < numPlayers; i++)
        {
            LayOutCards(i + 1, false, true);
        }
        StartCoroutine(MoveLeftToColoda(0.2f));
        yield return new WaitForSeconds(0.2f);

        while (!_bEndChain)
        {
            yield return new WaitForSeconds(0.2f);
        }

        _bEndChain = false;
        StartCoroutine(ShowTrump(0f));
        yield return new WaitForSeconds(0.2f);

        while (!_bEndChain)
        {
            yield return new WaitForSeconds(0.2f);
        }

        _bEndChain = false;
        StartCoroutine(ShowMyCards(0.5f, currPlayer));

        _bRestarting = false;
        if (isPlayer)
        {
            yield return new WaitForSeconds(0.6f);
        }
    }

    /// <summary>
    /// Mobile-only corrections. The local hand is scaled 2x and the others 0.4x. GUI icon positions
    /// are projected through screen space into the world, placing the stock under the trump icon
    /// and the discard pile under the cardsLeft display, shifted 3 for seat 1 of two.
    /// </summary>
    private void HandingOutMobileCorrectins()
    {
        if (!GlobalData.IsMobile) { return; }

        for (int i = 1; i < numPlayers+1; i++)
        {
            Transform trcards = GetTr(i);
            trcards.DOScale(currPlayer == i ? new Vector3(2f, 2f, 2f) : new Vector3(0.4f, 0.4f, 0.4f), 0.3f);
            _gGUI.SetUserAmount(i, GetNumCards(i));
        }

        // trump
        var posScreen = _cameraGui2D.WorldToScreenPoint(trIconTrump.position);
        var posWorld = _camera.ScreenToWorldPoint(new Vector3(posScreen.x, posScreen.y, 0));
        _posKoloda.position = new Vector3(posWorld.x, 110, posWorld.z);
        _posKoloda.localScale = vOne;

        // left
        posScreen = _cameraGui2D.WorldToScreenPoint(_trMobileLeft.position);
        posWorld = _camera.ScreenToWorldPoint(new Vector3(posScreen.x, posScreen.y, 0));
        int k = numPlayers == 2 && currPlayer == 1 ? 3 : 0;
        _posClear.position = new Vector3(posWorld.x+k, 123, posWorld.z);
    }

    /// <summary>
    /// Draws cards for a seat. For the local seat outside replay modes, each named card is found,
    /// and any card not in the stock trades places with a flagged stock card before the move. Other
    /// seats take the first stock cards face down. Moves are 0.35 s apart, so 3 cards give a delay
    /// of 1.05, a layout at 1.35 s and a return value of 4.2.
    /// </summary>
    float AddCards(string[] strCards, int toPl)
    {
        Card[] cards = new Card[strCards.Length];
        Card[] cardsKol = _posKoloda.GetComponentsInChildren<Card>();
        if (toPl == currPlayer && !isPlayer && !isGuest)
        {
            int j = 0;
            foreach (var card in strCards)
            {
                FindFrom from = FindFrom.No;
                Card needCard = FindCard(card, ref from);
                if (from != FindFrom.Koloda)
                {
                    Card card1 = GetBolvanka(_posKoloda);
                    SwappingCards(card1, needCard);
                }
                needCard.bBolvanka = false;
                cards[j] = needCard;
                j++;
            }
        }
        else
        {
            for (int i = 0; i < strCards.Length; i++)
            {
                // If the stock holds fewer cards than requested, the rest of the array stays null,
                // and MoveCardToPlayer skips nulls.
                if (i >= cardsKol.Length)
                {
                    Debug.Log("error: cardsKol.Length=" + cardsKol.Length + ", i=" + i + ", strCards.Length="
                              + strCards.Length);
                    break;
                }
                cards[i] = cardsKol[i];
                if (cardsKol[i].bShow)
                {
                    cardsKol[i].bShow = false;
                    cardsKol[i].tr.DOLocalRotate(new Vector3(0, 0, 360f), 0.3f);    
                }
            }
        }

        var tr = GetTr(toPl);
        float delay = 0;
        bool bMy = toPl == currPlayer && !isPlayer && !isGuest ? true : false;
        for (int i = 0; i < cards.Length; i++)
        {
            MoveCardToPlayer(tr, cards[i], delay, bMy, i + 1 == cards.Length);
            delay += 0.35f;
        }

        if (currPlayer == toPl && !isPlayer && !isGuest)
        {
            foreach (var card in cards)
            {
                card.tr.DOLocalRotate(new Vector3(card.tr.eulerAngles.x, card.tr.eulerAngles.y, 180), 0.3f);
            }
        }

        StartCoroutine(LayOutCardsDelay(delay + 0.3f, toPl, true, currPlayer == toPl));
        return delay*4;
    }

    /// <summary>
    /// Gives every table card to the seat, moved to the hand centre and then laid out after 0.35 s.
    /// The cards stay face up only for the local seat outside replay modes.
    /// </summary>
    void GetCards(int toPl)
    {
        Card[] cards = _posCenter.GetComponentsInChildren<Card>();
        btnArrowL.gameObject.SetActive(false);
        btnArrowR.gameObject.SetActive(false);

        Transform tr = GetTr(toPl);
        bool bMy = toPl == currPlayer;

        foreach (var card in cards)
        {
            card.tr.parent = tr;

            if (GlobalData.IsMobile)
            {
                card.tr.DOScale(vOne, 0.2f);
            }
            else
            {
                card.tr.DOScale(!bMy ? tr.localScale : vOne, 0.2f);
            }
            card.tr.DOLocalMove(vYOne, 0.3f);

            if (!bMy || isPlayer || isGuest)
            {
                card.tr.DOLocalRotate(new Vector3(0, 0, 360f), 0.25f);
            }
        }

        StartCoroutine(LayOutCardsDelay(0.35f, toPl, true, bMy));
    }


    /// <summary>
    /// True when any uncovered table card has the given CARD_SIMPLE.
    /// </summary>
    private bool IsCanTranslateCover(GlobalData.CARD_SIMPLE cardType)
    {
        bool isCovered = false;
        foreach (var card in _cardsToCover)
        {
            var cCard = ParseCardSimple(card);
            if (cCard == cardType)
            {
                isCovered = true;
                break;
            }
        }

        return isCovered;
    }

    /// <summary>
    /// True when the local hand holds a card with the given CARD_SIMPLE.
    /// </summary>
    private bool IsCanTranslate(GlobalData.CARD_SIMPLE cardType)
    {
        Transform trPlayer = GetTr(currPlayer);
        Card[] cards = trPlayer.GetComponentsInChildren<Card>();
        
        return cards.Any(card => card._cadrType == cardType);
    }

    /// <summary>
    /// A card counts as local when its parent's parent has _trMyPl's name. A card under pl01/all
    /// belongs to the hand when _trMyPl is pl01.
    /// </summary>
    private bool IsMyCard(Card card)
    {
        if (card == null || card.tr.parent == null)
        {
            return false;
        }
        var plName = card.tr.parent.transform.parent;
        if (plName == null)
        {
            return false;
        }

        if (plName.name == _trMyPl.name)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only cards directly under the anchor named posCenter count, so cards parked on posCenter2 do
    /// not.
    /// </summary>
    private bool IsCardOnCenter(Card card)
    {
        if (card == null || card.tr.parent == null)
        {
            return false;
        }
        var bСenter1 = card.tr.parent.name == "posCenter" ? true : false;
        return bСenter1;
    }

    /// <summary>
    /// Swaps each named card into the local hand, skipping n_a entries, and records _trMyPl for
    /// IsMyCard. Spectators (currPlayer -1 or 0) return at once.
    /// </summary>
    private void SetMyCards(string[] cards)
    {
        if (currPlayer <= 0) return;
        
        var tr = GetTr(currPlayer);
        _trMyPl = tr.parent.transform;
        foreach (var card in cards)
        {
            if (card == "n_a") continue;
            SwapMyCards(tr, card, cards);
        }
    }

    /// <summary>
    /// Flips the local hand face up after delayTime. Guest and replay modes skip the flip and mark
    /// the chain finished. EndChain is attached only to the flip of the array's final card, when
    /// that card still needed flipping.
    /// </summary>
    private IEnumerator ShowMyCards(float delayTime, int myPos)
    {
        if (isPlayer || isGuest)
        {
            _bEndChain = true;
            yield break;
        }

        yield return new WaitForSeconds(delayTime);
        var trMyPl = GetTr(myPos);
        Card[] cards = trMyPl.GetComponentsInChildren<Card>();
        for (int i = 0; i < cards.Length; i++)
        {
            var card = cards[i];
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
    }

    /// <summary>
    /// Gives the take announcement a second before checking whether this client can add anything.
    /// </summary>
    private IEnumerator WaitingAutoSendNa()
    {
        yield return new WaitForSeconds(1);
        NoOneCardSendNa();
    }

    /// <summary>
    /// Sends n_a automatically when the table holds cards and no hand card shares a CARD_SIMPLE
    /// with any of them. An empty hand never matches, so it also sends. It sends only if
    /// _bAutoSendNoOne is still armed.
    /// </summary>
    private void NoOneCardSendNa()
    {
        if (_numCardsCenter == 0) { return; }

        Card[] cardsCenter = _posCenter.GetComponentsInChildren<Card>();
        Transform trMyCards = GetTr(currPlayer);
        Card[] cardsPl = trMyCards.GetComponentsInChildren<Card>();
        
        bool bCanCover = false;
        if (cardsPl.Length != 0)
        {
            foreach (var cardCenter in cardsCenter)
            {
                if (cardsPl.Any(cardPl => cardCenter._cadrType == cardPl._cadrType))
                {
                    bCanCover = true;
                }
                if (bCanCover) { return; }
            }
        }

        if (_bAutoSendNoOne)
        {
            Debug.Log("auto!");
            _mManager.AddLogs("auto!");
            StartCoroutine(SendDoHod("n_a", null, new SendToHod()));
        }
    }

    /// <summary>
    /// Either answer sends n_a through SendDoHod with no callback.
    /// </summary>
    public void OnMenuGetOrNo(string strBtn)
    {
        GlobalData.game_3d_click = false;

        if (strBtn == "no")
        {
            StartCoroutine(SendDoHod("n_a", null, new SendToHod()));
        }
        else if (strBtn == "yes")
        {
            StartCoroutine(SendDoHod("n_a", null, new SendToHod()));
        }
    }

    /// <summary>
    /// Transfers by sending the selected card as a new slot. On "ok", SetStateNotMe switches this
    /// client to NoMe and lays the card on the table.
    /// </summary>
    public void OnMenuTranslate()
    {
        if (_selMyCard == null)
        {
            _mManager.AddLogs("try translate _selMyCard = null");
            return;
        }
        GlobalData.game_3d_click = false;
        var paramSend = new SendToHod {cardTos = _selMyCard, typeBack = GlobalData.CARD.NoType};
        StartCoroutine(SendDoHod(_selMyCard._type + "-n_a", SetStateNotMe, paramSend));
    }

    private void SetStateNotMe(object sender, SendToHod param)
    {
        _fistCard = WhoFistStep.NoMe;
        DoStep(_posCenter, param.cardTos, currPlayer, true, GlobalData.CARD.NoType);
    }

    /// <summary>
    /// After 3 s, shows the trump icon chosen from the trump string's first character. An empty
    /// trump is only logged.
    /// </summary>
    private IEnumerator ShowTableTrumpInGui(string trump)
    {
        yield return new WaitForSeconds(3);

        trIconTrump.gameObject.SetActive(true);
        var sprTrump = trIconTrump.FindChild("diamonds").GetComponent<UISprite>();
        
        if (trump.Length == 0)
        {
            _mManager.AddLogs("trump is empty!");
        }
        else if (trump[0] == 'c')
        {
            sprTrump.spriteName = GlobalData.strIconTrumps[1];
        }
        else if (trump[0] == 'd')
        {
            sprTrump.spriteName = GlobalData.strIconTrumps[2];
        }
        else if (trump[0] == 'h')
        {
            sprTrump.spriteName = GlobalData.strIconTrumps[3];
        }
        else if (trump[0] == 's')
        {
            sprTrump.spriteName = GlobalData.strIconTrumps[0];
        }
    }

    /// <summary>
    /// Deals numCards rounds from trFrom's cards in hierarchy order, one card to each seat in seat
    /// order per round, with 0.2 s between rounds. With 2 players and 6 rounds there are 12 moves,
    /// cards[0] going to seat 1 and cards[1] to seat 2. Only the very last move, in the final round
    /// to the last seat, ends the chain when last is set.
    /// </summary>
    IEnumerator HandingOut(float startDelay, int numCards, Transform trFrom, bool last)
    {
        yield return new WaitForSeconds(startDelay);
        if (last) { _bEndChain = false; }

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

        Card[] cards = trFrom.GetComponentsInChildren<Card>();

        //изменаем parent каждой карте и распихиваем по игрокам
        int numCard = 0;
        float delay = 0;
        int index = 1;
        for (int i = 0; i < numCards; i++)
        {
            int length = 1;
            for (int pl = 0; pl < numPlayers; pl++)
            {
                Transform tr = trs[pl];
                bool bLast = last && length == trs.Length && index == numCards;

                MoveCardToPlayer(tr, cards[numCard], delay, currPlayer == pl + 1, bLast);
                numCard++;
                length++;
            }
            delay += 0.2f;
            index++;
        }
    }

    /// <summary>
    /// Returns a card to a seat's hand at the pose saved by SaveState. It kills running tweens
    /// first, lowers _numCardsCenter and drops the selection.
    /// </summary>
    void TakeCardBack(Card card, int posPl)
    {
        if (card == null) { return; }

        _numCardsCenter--;
        var tr = GetTr(posPl);
        card.tr.parent = tr;
        card.tr.DOKill();
        card.tr.DOLocalMove(card.oldPos, 0.25f);
        if (GlobalData.IsMobile)
        {
            card.tr.DOScale(vOne, 0.2f);
        }
        else
        {
            card.tr.DOScale(posPl == currPlayer ? vOne : tr.localScale, 0.2f);
        }
        card.tr.DOLocalRotate(card.oldRot, 0.2f);
        _selMyCard = null;
    }

    /// <summary>
    /// Parents the card to the hand, then after delay scales it and moves it to the hand centre. On
    /// desktop other seats use the container's scale. The last card of a chain calls EndChain when
    /// its sequence completes.
    /// </summary>
    void MoveCardToPlayer(Transform tr, Card card, float delay, bool bMy, bool last)
    {
        if (card == null)
        {
            return;
        }
        card.tr.parent = tr;

        var sequence = DOTween.Sequence();
        if (GlobalData.IsMobile)
        {
            sequence.AppendInterval(delay).Append(card.tr.DOScale(vOne, 0.3f)).Append(card.tr.DOLocalMove(vYOne, 0.3f));
        }
        else
        {
            sequence.AppendInterval(delay).Append(card.tr.DOScale(!bMy ? tr.localScale : vOne, 0.3f)).Append(card.tr.DOLocalMove(vYOne, 0.3f));
        }
        if (last) { sequence.OnComplete(EndChain); }
    }

    /// <summary>
    /// Same move without a delay or sequence, to height 0.3 over 0.5 s.
    /// </summary>
    void MoveCardToPlQuick(Transform tr, Card card, bool bMy, bool last)
    {
        card.tr.parent = tr;
        if (GlobalData.IsMobile)
        {
            card.tr.DOScale(vOne, 0.5f);
        }
        else
        {
            card.tr.DOScale(!bMy ? tr.localScale : vOne, 0.5f);
        }
        
        if (last)
        {
            card.tr.DOLocalMove(new Vector3(0, 0.3f, 0), 0.5f).OnComplete(EndChain);
        }
        else
        {
            card.tr.DOLocalMove(new Vector3(0, 0.3f, 0), 0.5f);
        }
    }

    IEnumerator LayOutCardsDelay(float delayTime, int posPl, bool last, bool bSorting)
    {
        yield return new WaitForSeconds(delayTime);
        LayOutCards(posPl, last, bSorting);
    }

    /// <summary>
    /// Lays out a hand. On desktop each card goes to a pose child named 1..n under sort/&lt;n&gt;,
    /// so 6 cards use sort/6/1 to sort/6/6. The local hand is sorted first and clears the
    /// selection. On mobile a fan is computed instead, and with no cards a last layout calls
    /// EndChain directly.
    /// </summary>
    void LayOutCards(int posPl, bool last, bool bSorting)
    {
        Transform trPl = posPl == 1 ? _pos01Pl : _pos02Pl;
        if (posPl == 3)
        {
            trPl = _pos03Pl;
        }
        else if (posPl == 4)
        {
            trPl = _pos04Pl;
        }

        Transform trAll = GetTr(posPl);
        Card[] cards = trAll.GetComponentsInChildren<Card>();
        Transform trPoses = trPl.FindChild("sort").FindChild(cards.Length.ToString());

        int i = 1;

        if (GlobalData.IsMobile)
        {
            if (posPl == currPlayer)
            {
                //начало сортировка карт
                List<Card> list = cards.ToList();
                _deck.SortingCards(list, 0, list.Count - 1);
                _selMyCard = null;

                cards = list.ToArray();
            }

            bool bLastCard = i == cards.Length && last ? true : false;
            // The fan splits at v, half of the count rounded up: 7 cards give v 4, so indices 3 to
            // 0 spread left and 4 to 6 spread right.
            int v = cards.Length % 2 == 0 ? cards.Length / 2 : (cards.Length - 1) / 2 + 1;

            // Hands above 11 cards tighten the spacing; 13 cards give -0.4, so the local step is
            // 2.3.
            float alphaDelt = cards.Length > 11 ? (11f - cards.Length) * 0.2f : 0;

            float currX = 0;
            float currY = 0;
            float currDepth = 0;
            float currAngle = 0;
            for (int j = v - 1; j > -1; j--)
            {
                Card card = cards[j];
                var sequence0 = DOTween.Sequence();
                sequence0.Append(card.tr.DOLocalRotate(new Vector3(0, currAngle, card.tr.localEulerAngles.z), 0.3f)).Append(card.tr.DOLocalMove(new Vector3(currX, currY, currDepth), 0.2f));

                // Other seats' hands shrink the step by 0.2 per card, so a six-card opponent hand
                // uses a 1.5 step.
                currX -= 2.7f + alphaDelt - (posPl == currPlayer ? 0 : (cards.Length) * 0.2f);
                currY -= 0.1f;
                currDepth -= posPl == currPlayer ? 0.35f : 0.2f;
                currAngle -= 3 - (v - j) * 0.5f;
            }
            currAngle = currY = currDepth = currX = 0;

            for (int j = v; j < cards.Length; j++)
            {
                currX += 2.7f + alphaDelt - (posPl == currPlayer ? 0 : (cards.Length) * 0.2f);
                currY += 0.1f;
                currDepth -= posPl == currPlayer ? 0.35f : 0.2f;
                currAngle += 3 + (v - j) * 0.5f;
                Card card = cards[j];
                var sequence0 = DOTween.Sequence();
                sequence0.Append(card.tr.DOLocalRotate(new Vector3(0, currAngle, card.tr.localEulerAngles.z), 0.3f)).Append(card.tr.DOLocalMove(new Vector3(currX, currY, currDepth), 0.2f));
                if (bLastCard)
                {
                    sequence0.OnComplete(EndChain);
                }
            }

            if (cards.Length == 0 && last) { EndChain(); }
            return;
        }

        if (posPl == currPlayer)
        {
            //начало сортировка карт
            List<Card> list = cards.ToList();
            _deck.SortingCards(list, 0, list.Count - 1);
            _selMyCard = null;

            for (int k = 0; k < list.Count; k++)
            {
                var card = list[k];
                bool bLastCard = i == cards.Length && last ? true : false;

                Transform tr = trPoses.FindChild(i.ToString());
                var sequence0 = DOTween.Sequence();
                sequence0.Append(card.tr.DOLocalRotate(new Vector3(0, tr.localEulerAngles.y, card.tr.localEulerAngles.z), 0.3f)).Append(card.tr.DOLocalMove(tr.localPosition, 0.2f));
                if (bLastCard)
                {
                    sequence0.OnComplete(EndChain);
                }

                i++;
            }

            if (list.Count == 0 && last) { EndChain(); }
            list.Clear();
        }
        else
        {
            for (int j = 0; j < cards.Length; j++)
            {
                Card card = cards[j];
                bool bLastCard = i == cards.Length && last ? true : false;

                Transform tr = trPoses.FindChild(i.ToString());
                var sequence0 = DOTween.Sequence();
                sequence0.Append(card.tr.DOLocalRotate(new Vector3(0, tr.localEulerAngles.y, card.tr.localEulerAngles.z), 0.3f)).Append(card.tr.DOLocalMove(tr.localPosition, 0.2f));
                if (bLastCard)
                {
                    sequence0.OnComplete(EndChain);
                }

                i++;
            }

            if (cards.Length == 0 && last) { EndChain(); }
        }
    }

    /// <summary>
    /// Moves every card left on _posCenter into the stock, sliding each to the stock centre at its
    /// own height, then ends the chain on the last slide or at once when none remain.
    /// </summary>
    IEnumerator MoveLeftToColoda(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);

        var leftCards = _posCenter.GetComponentsInChildren<Card>();
        foreach (var card in leftCards)
        {
            card.tr.parent = _posKoloda.FindChild("all");
        }
        int index = 1;
        int max = leftCards.Length;
        foreach (var card in leftCards)
        {
            var sequence = DOTween.Sequence();
            sequence.Append(card.tr.DOLocalMove(new Vector3(0, card.tr.localPosition.y, 0), 0.4f));

            if (index == max)
            {
                sequence.OnComplete(EndChain);
            }
            index++;
        }

        if (max == 0) { EndChain(); }
    }

    /// <summary>
    /// Reveals the trump. The trump card trades places with the stock's first card, moves under the
    /// stock's trump child and turns face up at 270 degrees, then ends the chain. _strTrump becomes
    /// the card's server form. An empty stock only ends the chain.
    /// </summary>
    IEnumerator ShowTrump(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);

        FindFrom from = FindFrom.No;
        var needCard = FindCard(_strTrump, ref from);
        var leftCards = _posKoloda.FindChild("all").GetComponentsInChildren<Card>();
        if (leftCards.Length == 0) 
        {
            EndChain();
            yield break; 
        }
        SwappingCards(leftCards[0], needCard);
        var trTrump = _posKoloda.FindChild("trump");
        needCard.tr.parent = trTrump;
        var sequence = DOTween.Sequence();
        sequence.Append(needCard.tr.DOLocalMove(vZero, 0.2f)).Append(needCard.tr.DOLocalRotate(new Vector3(0, 270, 180), 0.3f)).OnComplete(EndChain);
        needCard.bShow = true;
        _strTrump = needCard.GetTrumpForServer();
    }

    /// <summary>
    /// Moves every table card face down into the discard pile, shrinking it to 0.7 and stacking it
    /// 0.03 above the last one, with the height continuing from _numCardsClear.
    /// </summary>
    private void ClearingCards()
    {
        Card[] cards = _posCenter.GetComponentsInChildren<Card>();
        float shiftY = _numCardsClear * 0.03f;
        foreach (var card in cards)
        {
            card.tr.parent = _posClear;
            card.bShow = false;

            var sequence = DOTween.Sequence();
            sequence.
                Append(card.tr.DOLocalRotate(new Vector3(card.tr.localEulerAngles.x, card.tr.localEulerAngles.y, 360f), 0.3f)).
                Append(card.tr.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.4f)).
                Append(card.tr.DOLocalMove(new Vector3(0, shiftY, 0), 0.3f));
            shiftY += 0.03f;
            _numCardsClear++;
        }

        btnArrowL.gameObject.SetActive(false);
        btnArrowR.gameObject.SetActive(false);

        if (GlobalData.IsMobile)
        {
            StartCoroutine(ShowLeftCardsMobile());
        }
    }

    /// <summary>
    /// After 1.2 s, when the discard pile holds 8 or fewer cards, activates that many children of
    /// the mobile cardsLeft display. The child is enabled before the count is checked, so an empty
    /// pile still enables the first one.
    /// </summary>
    IEnumerator ShowLeftCardsMobile()
    {
        yield return new WaitForSeconds(1.2f);
        var cardsInCl = _posClear.GetComponentsInChildren<Card>();
        if (cardsInCl.Length > 8) { yield break;}
        int numShow = cardsInCl.Length;
        
        foreach (Transform tr in _trMobileLeft)
        {
            tr.gameObject.SetActive(true);
            numShow--;
            if (numShow <= 0) 
            {
                break;
            }
        }
    }

    /// <summary>
    /// Restacks the discard pile from height 0, face down and scaled to 0.7, without changing
    /// _numCardsClear.
    /// </summary>
    private void OnlyClear()
    {
        Card[] cards = _posClear.GetComponentsInChildren<Card>();
        float shiftY = 0;
        foreach (var card in cards)
        {
            card.tr.parent = _posClear;
            card.bShow = false;

            var sequence = DOTween.Sequence();
            sequence.
                Append(card.tr.DOLocalRotate(new Vector3(0, 0, 360f), 0.3f)).
                Append(card.tr.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.5f)).
                Append(card.tr.DOLocalMove(new Vector3(0, shiftY, 0), 0.3f));
            shiftY += 0.03f;
        }

        if (GlobalData.IsMobile)
        {
            StartCoroutine(ShowLeftCardsMobile());
        }
    }

    /// <summary>
    /// Returns the card's direct parent name, or an empty string when the card has no parent.
    /// </summary>
    private string GetParentName(Card card)
    {
        var parentName = string.Empty;
        if (card.tr.parent != null)
        {
            parentName = card.tr.parent.name;
        }
        else if (card.tr.parent != null && card.tr.parent.transform.parent != null)
        {
            parentName = card.tr.parent.transform.parent.name;
        }
        return parentName;
    }

    /// <summary>
    /// swap for server cards
    /// </summary>
    ///<param name="toMy"></param> transform on current client Pl
    /// <param name="crdName"></param>
    /// <param name="strAllCards"></param>
    void SwapMyCards(Transform toMy, string crdName, string[] strAllCards)
    {
        var type = ParseCard(crdName);

        // The deck resolves the parsed type to its in-game card. Unless that card already sits
        // under the hand, it trades places with the hand's first flagged card. Clearing bBolvanka
        // afterwards keeps later swaps from picking it.
        Card cardIngame = _deck.GetСard36(type);
        if (cardIngame == null)
        {
            _mManager.AddLogs("swapping is error on: " + crdName + " for:" +toMy.name);
            return;
        }

        string parentName = GetParentName(cardIngame);
        if (parentName == toMy.parent.name)
        {
            cardIngame.bBolvanka = false;
            return;
        }
        else
        {
            Card card0 = GetBolvanka(toMy);
            if (card0 == null)
            {
                _mManager.AddLogs("swapCard == null: findCard=" + cardIngame.name + " need card=" + crdName);
                return;
            }
            SwappingCards(cardIngame, card0);
        }

        cardIngame.bBolvanka = false;
    }

    /// <summary>
    /// Exchanges parent, local position, rotation, scale and bShow between two cards, letting a
    /// known card take the exact spot another occupied. It logs and returns false when either card
    /// is null.
    /// </summary>
    bool SwappingCards(Card from, Card to)
    {
        if (from == null || to == null)
        {
            if (_mManager != null)
            {
                _mManager.AddLogs("empy in swapping: " + 
                (from == null ? "from=null to:" + to.name : "to=null from:" + from.name));
            }
            else
            {
                Debug.Log("empy in swapping: " + 
                (from == null ? "from=null to:" + to.name : "to=null from:" + from.name));
            }
            return false;
        }

        var parentFrom = from.tr.parent;
        var posFrom = new Vector3(from.tr.localPosition.x, from.tr.localPosition.y, from.tr.localPosition.z);
        var scaleFrom = new Vector3(from.tr.localScale.x, from.tr.localScale.y, from.tr.localScale.z);
        var rotationFrom = from.tr.localRotation;
        bool bShowFrom = from.bShow;

        from.tr.parent = to.tr.parent;
        from.tr.localPosition = to.tr.localPosition;
        from.tr.localRotation = to.tr.localRotation;
        from.tr.localScale = to.tr.localScale;
        from.bShow = to.bShow;

        to.tr.parent = parentFrom;
        to.tr.localPosition = posFrom;
        to.tr.localRotation = rotationFrom;
        to.tr.localScale = scaleFrom;
        to.bShow = bShowFrom;

        return true;
    }

    /// <summary>
    /// A name that parses to NoType returns null and leaves from unchanged.
    /// </summary>
    Card FindCard(string crdName, ref FindFrom from)
    {
        GlobalData.CARD type = ParseCard(crdName);
        if (type == GlobalData.CARD.NoType)
        {
            return null;
        }

        Card card = FindCard(type, ref from);
        return card;
    }

    /// <summary>
    /// Reports where the card is from its parent's parent. Cards on a root anchor such as posCenter
    /// report Center, cards under posKoloda/all or the trump child report Koloda, and hand cards
    /// report their seat. Any other location leaves from as passed.
    /// </summary>
    Card FindCard(GlobalData.CARD cardType, ref FindFrom from)
    {
        Card cardIngame = _deck.GetСard36(cardType);
        var trPar = cardIngame.tr.parent;
        if (trPar.parent == null)
        {
            from = FindFrom.Center;
        }
        else if (trPar.parent.name == "posKoloda")
        {
            from = FindFrom.Koloda;
        }
        else if (trPar.parent.name == "pl01")
        {
            from = FindFrom.Player_01;
        }
        else if (trPar.parent.name == "pl02")
        {
            from = FindFrom.Player_02;
        }
        else if (trPar.parent.name == "pl03")
        {
            from = FindFrom.Player_03;
        }
        else if (trPar.parent.name == "pl04")
        {
            from = FindFrom.Player_04;
        }
        
        return cardIngame;
    }

    /// <summary>
    /// First child card flagged bBolvanka, or null when none is found.
    /// </summary>
    Card GetBolvanka(Transform from)
    {
        Card[] cards = from.GetComponentsInChildren<Card>();
        if (cards == null)
        {
            return null;
        }

        return cards.FirstOrDefault(card => card.bBolvanka);
    }

    int GetNumCards(int plPos)
    {
        Transform trPl = GetTr(plPos);
        Card[] cards = trPl.GetComponentsInChildren<Card>();
        return cards.Length;
    }

    private bool IsCardCover(GlobalData.CARD cardType)
    {
        return _cardsToCover.Any(cType => cType == cardType);
    }

    /// <summary>
    /// Ends an animation chain and, outside a restart, releases WaitAnswer's hold on the next line.
    /// </summary>
    private void EndChain()
    {
        _bEndChain = true;

        if (!_bRestarting)
        {
            _waitingStep = false;
        }
    }

    /// <summary>
    /// Maps a seat to its "all" container. Seats 3 and 4 have their own anchors, and any other
    /// number uses seat 2's anchor unless it is 1.
    /// </summary>
    Transform GetTr(int posPl)
    {
        Transform trPl = posPl == 1 ? _pos01Pl : _pos02Pl;
        if (posPl == 3)
        {
            trPl = _pos03Pl;
        }
        else if (posPl == 4)
        {
            trPl = _pos04Pl;
        }
        Transform trAll = trPl.FindChild("all");

        return trAll;
    }

    /// <summary>
    /// Places hand anchors for 3 or 4 players. Mobile only moves the local seat to a fixed spot and
    /// unrotates its container. Desktop positions each seat through GetPlayerPosOnCards from the
    /// viewer's seat (1 for guests), then the avatars.
    /// </summary>
    private void SetUsersPos()
    {
        if (GlobalData.IsMobile)
        {
            if (numPlayers == 3 || numPlayers == 4)
            {
                if (currPlayer == 1)
                {
                    _pos01Pl.position = new Vector3(694.24f, 123.0f, -932.22f);
                }
            }
            if (numPlayers == 3 || numPlayers == 4)
            {
                if (currPlayer == 2)
                {
                    _pos02Pl.position = new Vector3(694.24f, 123.0f, -932.22f);
                    _pos02Pl.FindChild("all").localEulerAngles = new Vector3(0, 0, 0);

                }
            }
            if (numPlayers == 3 || numPlayers == 4)
            {
                if (currPlayer == 3)
                {
                    _pos03Pl.position = new Vector3(694.24f, 123.0f, -932.22f);
                    _pos03Pl.FindChild("all").localEulerAngles = new Vector3(0, 0, 0);
                }
            }
            if (numPlayers == 4)
            {
                if (currPlayer == 4)
                {
                    _pos04Pl.position = new Vector3(694.24f, 123.0f, -932.22f);
                    _pos04Pl.FindChild("all").localEulerAngles = new Vector3(0, 0, 0);
                }
            }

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

        int i = 1;
        int max = isGuest ? 1 : currPlayer;
        foreach (var tr in trs)
        {
            GetPlayerPosOnCards(tr, i, max, numPlayers);
            i++;
        }
        SetAvasPos(max, numPlayers);
    }

    private void ScaleUsersPos()
    {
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

        // Guests view the table from seat 1.
        int max = isGuest ? 1 : currPlayer;

        if (GlobalData.IsMobile)
        {
            if (numPlayers == 2)
            {
                // Mobile places each opponent's hand near an avatar icon. The icon is projected to
                // screen and back to world at depth 3, then offset 0.5 in x and 2.6 in z, and the
                // container is turned 180 degrees for most seats.
                var screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
                var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                if (max == 1)
                {
                    _pos02Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);
                }
                else
                {
                    _pos01Pl.position = new Vector3(worldSource.x - 0.5f, worldSource.y, worldSource.z + 2.6f);
                }
            }
            else if (numPlayers == 3 && max == 1)
            {
                var screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos02Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);

                screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos03Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);
                _pos03Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);
            }
            else if (numPlayers == 3 && max == 2)
            {
                var screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos01Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);
                _pos01Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);

                screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos03Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);
                _pos03Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);
            }
            else if (numPlayers == 3 && max == 3)
            {
                var screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos01Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);
                _pos01Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);

                screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos02Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);
                _pos02Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);
            }
            else if (numPlayers == 4 && max == 1)
            {
                var screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos02Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);
                _pos02Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);

                screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
                worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos03Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);
                _pos03Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);

                screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos04Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);
                _pos04Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);
            }
            else if (numPlayers == 4 && max == 2)
            {
                var screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos01Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);
                _pos01Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);

                screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos03Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);
                _pos03Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);

                screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
                worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos04Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);
                _pos04Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);
            }
            else if (numPlayers == 4 && max == 3)
            {
                var screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
                var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos01Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);
                _pos01Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);

                screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos02Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);
                _pos02Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);

                screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos04Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);
                _pos04Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);
            }
            else if (numPlayers == 4 && max == 4)
            {
                var screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos01Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);
                _pos01Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);

                screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
                worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos02Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);
                _pos02Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);

                screenSource = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y, 3));
                _pos03Pl.FindChild("all").localEulerAngles = new Vector3(0, 180f, 0);
                _pos03Pl.position = new Vector3(worldSource.x + 0.5f, worldSource.y, worldSource.z - 2.6f);
            }

            return;
        }

        var goAvasPos = GameObject.FindGameObjectWithTag("UI Root");
        var avaPoses = goAvasPos.transform.FindChild("avaPoses");
        var p04 = avaPoses.FindChild("4");
        var p03 = avaPoses.FindChild("3");
        // Desktop anchors opponent hands under the avaPoses points for 3 or 4 players. Each point
        // is projected 50 px lower and shifted 10 px sideways for the outer seats, and each seat's
        // stake child gets a fixed offset. The viewer's own seat only gets its stake offset, e.g.
        // with 4 players from seat 1, seat 2 sits under avaPoses/4/2.
        int i = 1;
        for (int j = 0; j < trs.Length; j++)
        {
            var tr = trs[j];
            if (numPlayers == 4 && max == 1)
            {
                if (i == 2)
                {
                    var numChild = p04.FindChild("2");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x + 10, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.590f);
                }
                else if (i == 3)
                {
                    var numChild = p04.FindChild("3");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
                }
                else if (i == 4)
                {
                    var numChild = p04.FindChild("4");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x - 10, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
                }
                else if (i == 1)
                {
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                }
            }
            else if (numPlayers == 4 && max == 2)
            {
                if (i == 1)
                {
                    var numChild = p04.FindChild("4");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x - 10, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
                }
                else if (i == 3)
                {
                    var numChild = p04.FindChild("2");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x + 10, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.590f);
                }
                else if (i == 4)
                {
                    var numChild = p04.FindChild("3");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
                }
                else if (i == 2)
                {
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                }
            }
            else if (numPlayers == 4 && max == 3)
            {
                if (i == 1)
                {
                    var numChild = p04.FindChild("3");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
                }
                else if (i == 2)
                {
                    var numChild = p04.FindChild("4");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x + 10, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
                }
                else if (i == 4)
                {
                    var numChild = p04.FindChild("2");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x - 10, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.590f);
                }
                else if (i == 3)
                {
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                }
            }
            else if (numPlayers == 4 && max == 4)
            {
                if (i == 1)
                {
                    var numChild = p04.FindChild("2");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x - 10, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.590f);
                }
                else if (i == 2)
                {
                    var numChild = p04.FindChild("3");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
                }
                else if (i == 3)
                {
                    var numChild = p04.FindChild("4");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x + 10, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
                }
                else if (i == 4)
                {
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                }
            }
            else if (numPlayers == 3 && max == 1)
            {
                if (i == 2)
                {
                    var numChild = p03.FindChild("2");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x + 10, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(2.960f, -10f, 3.130f);
                }
                else if (i == 3)
                {
                    var numChild = p03.FindChild("3");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x - 10, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.08f, -10f, 3.47f);
                }
                else if (i == 1)
                {
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                }
            }
            else if (numPlayers == 3 && max == 2)
            {
                if (i == 1)
                {
                    var numChild = p03.FindChild("3");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x - 10, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.71f, -10f, 3.59f);
                }
                    
                else if (i == 3)
                {
                    var numChild = p03.FindChild("2");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x + 10, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(3.170f, -10f, 3.59f);
                }
                    
                else if (i == 2)
                {
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                }
                    
            }
            else if (numPlayers == 3 && max == 3)
            {
                if (i == 1)
                {
                    var numChild = p03.FindChild("2");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x + 10, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(3.170f, -10f, 3.590f);
                }
                else if (i == 2)
                {
                    var numChild = p03.FindChild("3");
                    var screenSource = _cameraGui2D.WorldToScreenPoint(numChild.position);
                    var worldSource = _camera.ScreenToWorldPoint(new Vector3(screenSource.x - 10, screenSource.y - 50, 3));
                    tr.position = new Vector3(worldSource.x, tr.position.y, worldSource.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.71f, -10f, 3.59f);
                }
                else if (i == 3)
                {
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
                }
            }
            i++;
        }
    }
}
