/*
 * Runs one networked mahjong table in Unity. A shuffled deck is laid out as four wall lines and
 * dealt to two to four seats, and each move the game server reports is replayed by moving tiles
 * between the draw order, the seats and the discard area. Start picks an entry path by enter
 * status: the player, guest and restore paths go on to poll do_wait through WaitAnswer, while a
 * replay reads all steps once. ReadHod applies one step line "id;seat;action;next" and advances
 * the local turn. _lid drops old lines, waitingStep holds lines until a discard lands, and myGoing
 * with _uState gates the clicks in GameLateUpdate, which send do_hod.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Fields and helpers used here but not declared here (_gGUI, _camera, _camera2d, _strStartState,
/// enterStatus, isGuest, isPlayer, SetAvasPos, SendNextPlToGUI, SendToGuiChet, HidePreloader) come
/// from BaseGame, whose hooks StartGame, ClearGameDataEndExit, EndGame and GameLateUpdate are
/// overridden below.
/// </summary>
public class MahjongManager : BaseGame
{
    /// <summary>
    /// Sent as api_2, next to api=games, in every request this class makes to GlobalData.URL.
    /// </summary>
    private const int _idGame = 16;
    /// <summary>
    /// Earliest Time.time at which GameLateUpdate accepts another click. Each click that hits a
    /// tile pushes it 0.201 s ahead, so a button held across frames acts about once per 0.2 s
    /// rather than every frame.
    /// </summary>
    private float nextTimerHit = 0;
    /// <summary>
    /// Raycast result reused by every GameLateUpdate call.
    /// </summary>
    private RaycastHit hInfo;

    /// <summary>
    /// Set from the inspector. StartGame replaces _lights with the scene object named Lights and
    /// moves it, and instantiates each seat prefab and the centre only once.
    /// </summary>
    public GameObject _lights;
    public GameObject _prefabTable;
    public GameObject _prefabDeck;
    public GameObject _prefabPos01Player;
    public GameObject _prefabPos02Player;
    public GameObject _prefabPos03Player;
    public GameObject _prefabPos04Player;
    public GameObject _prefabPosCenter;

    


    #region PRIVAT_AND_PUBLIC_VARIABLE
    /// <summary>
    /// UI banners that show the combo text: trThink1 for the local seat's own melds, trThink2 for
    /// another seat's.
    /// </summary>
    Transform trThink1;
    Transform trThink2;
    /// <summary>
    /// Per-seat btnKombo buttons found under the avatar panels in Start. A seat's button is
    /// switched on once it has shown a meld, and RestartGame switches all of them off.
    /// </summary>
    Transform trPl01Kombo;
    Transform trPl02Kombo;
    Transform trPl03Kombo;
    Transform trPl04Kombo;

    MainManager _mManager;

    /// <summary>
    /// Id of the last step line applied. ReadHod skips any line whose id is not above it, so a
    /// repeated or overlapping poll reply does not replay a move. It is -1 until InitAsPlayer sets
    /// 0 or LoadState reads it from the state string, and every do_wait request sends it.
    /// </summary>
    int _lid = -1;
    /// <summary>
    /// Seats in play, 2 to 4. It sizes the search arrays in FindChip, SwapChips and HandingOut and
    /// decides which seat objects they include.
    /// </summary>
    public int numPlayers = 2;
    int idMatch;
    /// <summary>
    /// Local seat number 1 to 4, which picks the camera pose, wall order and tile facing. RunGuest
    /// sets -1, so a guest matches no seat and gets the seat-1 layouts through isGuest.
    /// </summary>
    public int currPlayer = 1;
    /// <summary>
    /// Rounds dealt so far, counted by LoadState and RestartGame. While it is 0, or in a replay, a
    /// start_game line rebuilds the table after 0.1 s instead of 3 s.
    /// </summary>
    int numGames;

    /// <summary>
    /// Text of the last do_wait reply processed; WaitAnswer ignores a reply identical to it.
    /// </summary>
    string _lastStep;

    GameObject _table;
    GameObject _pos01Pl;
    GameObject _pos02Pl;
    GameObject _pos03Pl;
    GameObject _pos04Pl;
    GameObject _posCenter;

    /// <summary>
    /// The centre's reset child. Discards are parented to it, which is how IsChipFromTable
    /// recognises them, and it is turned 90 degrees for seats 3 and 4.
    /// </summary>
    Transform _trReset;
    /// <summary>
    /// Created once by StartGame. ReadHod and WaitAnswer hold move lines while it is still null.
    /// </summary>
    DeckOfShapes _deck;

    /// <summary>
    /// Draw order of the tiles still in the wall, with index 0 as the next tile taken. BuildWall
    /// fills it per seat and TakeDiceFromWall removes from the front. Swapping and SwapChips
    /// rewrite entries when tiles trade places, so the list matches where the tiles sit.
    /// </summary>
    public List<Shape> _wallList = new List<Shape>();
    /// <summary>
    /// Discards in the order they were thrown; only the last one can be taken into a hand.
    /// </summary>
    List<Shape> _chipsOnTable = new List<Shape>();
    /// <summary>
    /// Every wall tile added by BuildWall. The list is cleared on each round, and its objects are
    /// destroyed only when leaving to the menu.
    /// </summary>
    public List<GameObject> _allObjects;

    /// <summary>
    /// Local seat transform, set when the local hand is swapped in or turned. Until then IsMyChip
    /// returns false, and no click selects a tile.
    /// </summary>
    Transform _trMyPl;
    /// <summary>
    /// True while the local player may act. It is cleared when a request is sent, and set again
    /// when a step line names this seat next or when do_hod refuses the action.
    /// </summary>
    bool myGoing = false;

    /// <summary>
    /// Keeps the WaitAnswer and SendDoHod loops running. A start_game line clears it to end the
    /// current poll loop, and RestartGame sets it again.
    /// </summary>
    bool _playing = false;
    /// <summary>
    /// Pitch of one tile along a wall line or discard row (vertDice) and between discard columns
    /// (horDice), before the 0.8 scale; after it they are 0.9 and 1.4 units.
    /// </summary>
    static float vertDice = 1.125f;
    static float horDice = 1.75f;
    /// <summary>
    /// Own tile raised by a first click. A later click on a tile of the same type discards it, and
    /// SortDices clears it for the local seat.
    /// </summary>
    Shape _selChip = null;
    /// <summary>
    /// Tile named in the discard request in flight; a refused request puts it back into the hand.
    /// </summary>
    Shape _throwChip = null;
    /// <summary>
    /// Number of discards, kept equal to _chipsOnTable.Count. PutChipOnTable places the new tile
    /// from the old value, then sets it to the new count.
    /// </summary>
    int numResetDice = 0;

    /// <summary>
    /// Local turn phase. ReadHod moves it from No to Get to Put each time a line names this seat
    /// next. With a manager present, clicks on the wall or the discards act only in Get, and
    /// discards from the hand only in Put.
    /// </summary>
    public UserState _uState = UserState.No;
    /// <summary>
    /// True while a meld animation runs; ShowKombos ignores requests until it clears.
    /// </summary>
    bool _bPlyingKombo = false;
    /// <summary>
    /// Melds shown this round, each with its seat, replayed on request by ShowCombos; RestartGame
    /// empties it.
    /// </summary>
    List<ComboShape> combos = new List<ComboShape>();
    #endregion

    /// <summary>
    /// When set, WaitAnswer waits 3.5 s before its next line, so a fresh deal can finish animating;
    /// LoadState and a start_game line set it.
    /// </summary>
    bool _startPause = false;
    /// <summary>
    /// Set by PutChipOnTable while a discard flies, and cleared by onCompleteMoving or RestartGame.
    /// Step lines wait on it, so tile moves do not overlap.
    /// </summary>
    bool waitingStep = false;

    #region START_GAME
    /// <summary>
    /// Replay entry (History). It reads the seat count and this player's seat from the start
    /// string's first section, sets up avatars and counts, then fetches every step and replays it.
    /// </summary>
    void InitAsPlayer()
    {
        // [0] 2,95,90|reset|start_game|p:95,0
        // [1] 0;gid1;2|t:d|p:2;95;90|start_game;95;90
        // [2] 1;gid1;2|b:d|p:95|pass;95
        var arrStep = _strStartState.Split('|');
        // The first section is comma separated: the seat count, then player ids by seat. The last
        // field is left out of the search, as ReloadGame reads it as the next seat. Example
        // "2,95,90,1": ids 95 and 90 are checked for seats 1 and 2.
        var arrDataStep = arrStep[0].Split(',');
        numPlayers = int.Parse(arrDataStep[0]);
        currPlayer = 1;
        for (int i = 1; i < arrDataStep.Length - 1; i++)
        {
            if (int.Parse(arrDataStep[i]) == GlobalData.playerId)
            {
                currPlayer = i;
            }
        }

        _gGUI.SetMySelf(1, numPlayers);
        for (int i = 1; i < numPlayers + 1; i++)
        {
            _gGUI.GetUserInfo(i);
        }
        _gGUI.HideLeftAvas(numPlayers);
        SetAvasPos(1, numPlayers);
        _gGUI.InitCounts(numPlayers);
        _gGUI.ChangeTipOnExit();

        // Starting from 0 lets ReadHod accept every line with a positive id. Clicks stay off for
        // the whole replay.
        _lid = 0;
        GlobalData.game_3d_click = false;
        StartCoroutine(ReadAllSteps());
    }

    /// <summary>
    /// Makes a single do_wait request from lid 0. On success the reply replaces the start string
    /// and StepByStep plays it; an error is only logged, and nothing plays.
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

        if (!String.IsNullOrEmpty(wwwData.error))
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
    /// Feeds the lines one by one to ReadHod without waiting for each to finish. The fixed 1.5 s
    /// spacing, plus 3 s after a start_game line for the deal, is the only pacing besides ReadHod's
    /// own wait on waitingStep.
    /// </summary>
    IEnumerator StepByStep()
    {
        yield return new WaitForSeconds(1);
        string[] strList = _strStartState.Split('\n');
        for (int i = 0; i < strList.Length; i++)
        {
            StartCoroutine(ReadHod(strList[i]));
            yield return new WaitForSeconds(1.5f);
            if (strList[i].Contains("start_game"))
                yield return new WaitForSeconds(3);
        }
    }

    /// <summary>
    /// Spectator entry. It builds the table from the start string, deals the saved position through
    /// LoadState, then polls like a player, with currPlayer -1 so no seat is local.
    /// </summary>
    void RunGuest()
    {
        GlobalData.game_3d_click = false;
        idMatch = GlobalData.game_ss_idnt;

        currPlayer = -1;
        var strData = _strStartState.Split('|');
        var numData = strData[0].Split(',');
        numPlayers = int.Parse(numData[0]);
        _gGUI.SetNumPlayers(numPlayers);
        _gGUI.ChangeTipOnExit();

        // The last field of the first section is the seat to move next.
        int nextPl = int.Parse(numData[numData.Length - 1]);
        SendNextPlToGUI(nextPl);

        for (int i = 1; i < numPlayers + 1; i++)
        {
            _gGUI.GetUserInfo(i);
        }
        _gGUI.HideLeftAvas(numPlayers);
        SetAvasPos(1, numPlayers);

        // The table must exist before LoadState, which deals from _wallList and searches the seat
        // objects.
        StartGame();
        SetViewCamera();
        
        // The fourth section holds the scores separated by ';', which are rejoined with ',' for
        // the GUI: "10;25" becomes "10,25".
        string[] arrCounts = strData[3].Split(';');
        string strCount = string.Empty;
        for (int i = 0; i < arrCounts.Length; i++)
        {
            strCount += arrCounts[i];
            strCount += i < (arrCounts.Length - 1) ? "," : string.Empty;
        }

        _gGUI.InitCounts(numPlayers, strCount);

        // LoadState runs synchronously up to its first wait, so _lid is already set from the
        // string when WaitAnswer begins polling.
        StartCoroutine(LoadState(_strStartState));
        _playing = true;
        StartCoroutine(WaitAnswer(1f));
    }

    /// <summary>
    /// Restores a saved position. After 0.2 s each seat is dealt as many wall tiles as its saved
    /// hand lists, 0.5 s apart. A player's own hand is then swapped in and turned, and the saved
    /// discards are placed.
    /// </summary>
    IEnumerator LoadState(string strState)
    {
        // Sections used: [2] is the last step id and [4] the tiles. The tiles split by ';' into
        // [1] the discards and [2] to [numPlayers+1], one comma list per seat.
        var arraySt = strState.Split('|');
        _lid = int.Parse(arraySt[2]);
        var strCheckers = arraySt[4].Split(';');
        // The lines that follow wait for this deal, as after a start_game; and the round on the
        // table counts, so the next start_game leaves it (and its melds) on screen for 3 s.
        _startPause = true;
        numGames++;

        yield return new WaitForSeconds(0.2f);
        float delay = 0;
        // Seat i-1 is dealt at delay 0.5*(i-2). With two seats, seat 1 is dealt at 0 s and seat 2
        // at 0.5 s, which leaves delay at 1.0 for the steps below.
        for (int i = 2; i < numPlayers + 2; i++)
        {
            var fishki = strCheckers[i].Split(',');
            var numDices = fishki.Length;
            
            StartCoroutine(TakeDicesPlayer(delay, i - 1, numDices));
            delay += 0.5f;
        }
        // A restored player's own hand is the named tiles, face up, as after a deal.
        if (!isGuest)
        {
            // Index currPlayer+1 is this seat's list. With delay 1.0 the hand is swapped at 1.0 s
            // and turned at 2.0 s.
            StartCoroutine(SetMyChips(delay, strCheckers[currPlayer + 1].Split(',')));
            StartCoroutine(ShowMyChips(delay + 1, currPlayer));
        }

        // вывод сброшенных костей
        if (strCheckers[1].Length > 0)
        {
            // Discards are laid out only after every deal has started. Each discarded tile was
            // drawn from the wall: it takes the place of the wall's next tile.
            yield return new WaitForSeconds(delay);
            var fishki = strCheckers[1].Split(',');
            foreach (var str in fishki)
            {
                var needChip = FindChip(str);
                Transform trNFPl = GetTr(1);
                Shape[] myChips = trNFPl.GetComponentsInChildren<Shape>();
                var chip = _wallList[0];
                // Swapping takes the front tile out of the draw order and puts it in the named
                // tile's slot, so the named tile is off the wall list before it is discarded.
                Swapping(chip, needChip, true);
                PutChipOnTable(needChip, 1);
            }
        }
        yield return null;
    }

    /// <summary>
    /// Restore entry. Like the guest path, but it finds this player's seat by _myId, stores seat
    /// and seat count in GlobalData, and resumes the turn so clicks work at once.
    /// </summary>
    void ReloadGame()
    {
        var arr1 = _strStartState.Split('|');
        var arrPlayerData = arr1[0].Split(',');
        numPlayers = int.Parse(arrPlayerData[0]);
        _gGUI.SetNumPlayers(numPlayers);
        // Only the id fields are searched; the last field is the next seat, read below.
        for (int i = 1; i < (arrPlayerData.Length - 1); i++)
        {
            if (_mManager._myId == int.Parse(arrPlayerData[i]))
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
        for (int i = 1; i < arrPlayerData.Length - 1; i++)
        {
            _gGUI.GetUserInfo(i);
        }
        _gGUI.HideLeftAvas(numPlayers);


        var strData = arr1[3].Split(';');
        string strCount = string.Empty;
        for (int i = 0; i < strData.Length; i++)
        {
            strCount += strData[i];
            strCount += i < (strData.Length - 1) ? "," : string.Empty;
        }

        _gGUI.InitCounts(numPlayers, strCount);

        var nextPl = int.Parse(arrPlayerData[arrPlayerData.Length - 1]);
        SendNextPlToGUI(nextPl);
        // The turn resumes as a step line naming this player next would start it.
        myGoing = nextPl == currPlayer;
        _uState = myGoing ? UserState.Get : UserState.No;

        StartGame();
        SetViewCamera();

        StartCoroutine(LoadState(_strStartState));
        _playing = true;
        // Clicks are enabled here at once, unlike the guest path, and the enter status is switched
        // to Player.
        GlobalData.game_3d_click = true;
        enterStatus = ENTER_STATUS.Player;
        StartCoroutine(WaitAnswer(1f));
    }
    #endregion
    #region FROM_ON_LINE

    /// <summary>
    /// Player entry. After waitTime it asks init for this player's match. A reply longer than 3
    /// characters is read as "seat;match id;seat count" and starts polling; shorter replies and
    /// errors leave the game idle.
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

        if (!String.IsNullOrEmpty(wwwData.error))
        {
            _mManager.AddLogs("init: " + wwwData.error);
        }
        else
        {
            if (wwwData.text.Length > 3)
            {
                _mManager.AddLogs("init: " + wwwData.text);
                string[] strList = wwwData.text.Split(';');
                currPlayer = int.Parse(strList[0]);
                numPlayers = int.Parse(strList[2]);
                // No table is built here. The start_game line read by WaitAnswer builds it through
                // RestartGame, and move lines wait while _deck is null.
                myGoing = false;


                idMatch = int.Parse(strList[1]);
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
                    GameGuiBase pgGui = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
                    pgGui.SetMySelf(currPlayer, numPlayers);
                    for (int i = 1; i < numPlayers + 1; i++)
                    {
                        pgGui.GetUserInfo(i);
                    }
                    pgGui.InitCounts(numPlayers);
                    pgGui.HideLeftAvas(numPlayers);
                }
            }
        }

        wwwData.Dispose();
    }

    /// <summary>
    /// Polls do_wait every waitTime seconds from _lid while _playing holds. A reply is split into
    /// lines, and ReadHod applies each in turn. After each line the loop waits until the table
    /// exists and no discard is flying, so moves play one after another.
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

            if (!String.IsNullOrEmpty(wwwData.error))
            {
                _mManager.AddLogs("do_wait: " + wwwData.error);
            }
            else
            {
                // Replies of 3 characters or fewer are treated as empty.
                if (wwwData.text.Length > 3 && wwwData.text != _lastStep)
                {
                    _lastStep = wwwData.text;
                    _mManager.AddLogs("do_wait:" + wwwData.text);
                    string[] strList = _lastStep.Split('\n');
                    foreach (var item in strList)
                    {
                        if (_startPause)
                        {
                            yield return new WaitForSeconds(3.5f);
                            _startPause = false;
                        }

                        // A line still waiting for an animation would be overtaken by the next one.
                        while (waitingStep)
                            yield return new WaitForSeconds(0.25f);

                        // проигрываем
                        StartCoroutine(ReadHod(item));
                        // start_game has stopped play: this loop ends, RestartGame polls anew.
                        if (!_playing)
                            yield break;
                        // ReadHod runs up to its first wait inside StartCoroutine. A start_game
                        // line has therefore already cleared _playing by the check above, and a
                        // discard that could start at once has already set waitingStep here.
                        while (_deck == null || waitingStep)
                            yield return new WaitForSeconds(0.25f);
                    }
                }
            }

            wwwData.Dispose();
        }
    }

    /// <summary>
    /// Sends one action with do_hod: "1" draws from the wall, "2" takes the last discard, and
    /// anything else is the name of the discarded tile. Transport errors and empty replies are
    /// retried every second while _playing holds, and clicks stay off until the loop ends.
    /// </summary>
    IEnumerator SendDoHod(string strHod)
    {
        if (_mManager == null)
            yield break;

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

            if (!String.IsNullOrEmpty(wwwData.error))
            {
                _mManager.AddLogs("do_hod: " + wwwData.error);
                wwwData.Dispose();
            }
            else
            {
                if (wwwData.text.Length > 0)
                {
                    // Only "ok" accepts the action. The tile moves for a draw come later, from the
                    // step line.
                    if (wwwData.text == "ok")
                    {
                        _mManager.AddLogs("do_hod: " + wwwData.text);
                    }
                    else
                    {
                        // A refused discard was already laid on the table on click, so it is put
                        // back; a refused draw moved nothing. Either way the player may act again.
                        if (strHod != "1" && strHod != "2")
                        {
                            TakeChipBack(_throwChip, currPlayer);
                        }
                        _throwChip = null;
                        myGoing = true;
                        _mManager.AddLogs("send: " + strHod + " do_hod: " + wwwData.text);
                    }
                    wwwData.Dispose();
                    break;
                }

            }

            yield return new WaitForSeconds(1f);
        }

        GlobalData.game_3d_click = true;
    }

    /// <summary>
    /// Applies one step line "id;seat;action;next". Seat 0 carries table events: start_game, chet,
    /// chet_end and end_game. Other seats carry moves: "hod,1,tile,source" draws (source 1 is the
    /// wall, 2 the discards), "hod,2,tile" discards, and "combo,tiles" shows a meld. The local turn
    /// is then updated from the next seat.
    /// </summary>
    IEnumerator ReadHod(string strData)
    {
        string[] answer = strData.Split(';');
        int getLid = int.Parse(answer[0]);
        // Lines at or below the last applied id were applied already.
        if (getLid <= _lid)
        {
            _mManager.AddLogs("!lids!: getLid=" + getLid + " _lid=" + _lid);
            yield break;
        }

        // Set before the first wait, so a parallel call with the same line stops at the check
        // above.
        _lid = getLid;
        int numPlayer = int.Parse(answer[1]);
        int nextPl = int.Parse(answer[3]);
        SendNextPlToGUI(nextPl);
        if (numPlayer == 0)
        {
            string[] strHod = answer[2].Split(',');
            if (strHod[0] == "start_game")
            {
                _playing = false;
                _startPause = true;
                // The first deal and a replay rebuild at once; later rounds keep the finished one
                // on screen for 3 s.
                yield return new WaitForSeconds((numGames == 0 || isPlayer) ? 0.1f : 3);
                // Returns before the turn update at the end, because RestartGame sets the turn
                // itself.
                RestartGame(nextPl, answer[2]);
                yield break;
            }

            if (strHod[0] == "chet" || strHod[0] == "chet_end")
            {
                // Scores are '-' separated and rejoined with ',': "chet,10-25" gives "10,25". chet
                // passes them to SendToGuiChet, chet_end to GameStatusCounts.
                var arrData = strHod[1].Split('-');
                string strCount = string.Empty;
                for (int i = 0; i < arrData.Length; i++)
                {
                    strCount += arrData[i];
                    strCount += i < (arrData.Length - 1) ? "," : string.Empty;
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

            if (strHod[0] == "end_game")
            {
                // The result code goes to the GUI unchanged. Each following field is a prize for
                // seat 1, 2 and on, so field 2 is seat 1's. The yield break skips the turn update.
                var result = int.Parse(strHod[1]);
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
            // делается ход
            while (_deck == null || waitingStep)
                yield return new WaitForSeconds(0.25f);

            string[] strHod = answer[2].Split(',');
            if (strHod[0] == "hod")
            {
                if (strHod[1] == "1") // берем камень
                {
                    if (strHod[3] == "1") // со стены
                    {
                        // Another seat's drawn tile stays face hidden, so the front wall tile
                        // serves whatever its name.
                        if (numPlayer != currPlayer)
                        {
                            TakeDiceFromWall(numPlayer, 1, true, false); 
                        }
                        else
                        {

                            // Moves the named tile to the front of the draw order, trading places
                            // with the current front tile, so the local hand receives exactly the
                            // tile named. Example: wall [A,B,N]; Swapping(A,N) gives [B,A], and
                            // the insert gives [N,B,A].
                            var needChip = FindChip(strHod[2]);
                            var chip = _wallList[0];
                            Swapping(chip, needChip, true);
                            _wallList.Insert(0, needChip);

                            TakeDiceFromWall(numPlayer, 1, true, true); 
                        }
                        
                    }
                    else if (strHod[3] == "2")  // берем из сброшенных
                    {
                        // The last discard goes to the seat named on the line.
                        TakeDiceFromTable(numPlayer);
                    }
                }
                else if (strHod[1] == "2") // бросок камня
                {
                    if (numPlayer != currPlayer || isPlayer)
                    {
                        // An opponent's hand holds placeholder tiles. Their first tile is swapped
                        // with the named tile, so the discard shown is the one the server reports.
                        // The local player's own discard was already placed on click, so it is
                        // skipped here; a replay (History) gives up the named tile of that hand.
                        var needChip = FindChip(strHod[2]);
                        Transform trMyPl = GetTr(numPlayer);
                        Shape[] myChips = trMyPl.GetComponentsInChildren<Shape>();
                        // A hand tile already carrying the name is used if present, else the
                        // hand's first tile.
                        var chip = Array.Find(myChips, c => c.name == strHod[2]) ?? myChips[0];
                        Swapping(chip, needChip, true);
                        PutChipOnTable(needChip, numPlayer); 
                    }
                }
            } // конец hod
            else if (strHod[0] == "combo")
            {
                // Everything after the combo keyword is a tile name.
                var strChips = new string[strHod.Length - 1];
                for (int i = 0; i < strChips.Length; i++)
                {
                    strChips[i] = strHod[i+1];
                }

                Transform trMyPl = GetTr(numPlayer);
                Shape[] myChips = trMyPl.GetComponentsInChildren<Shape>();
                List<Shape> forCombo = new List<Shape>();

                if (numPlayer == 1)
                    trPl01Kombo.gameObject.SetActive(true);
                else if (numPlayer == 2)
                    trPl02Kombo.gameObject.SetActive(true);
                else if (numPlayer == 3)
                    trPl03Kombo.gameObject.SetActive(true);
                else if (numPlayer == 4)
                    trPl04Kombo.gameObject.SetActive(true);

                // The local seat pulls the named tiles from its own hand. Each is unparented, so
                // the hand no longer holds it, and the hand is re-read after each removal.
                if (numPlayer == currPlayer)
                {
                    trThink1.GetComponent<ControlElement>().Show("Комбо!", false);
                    foreach (var str in strChips)
                    {
                        Shape selChip = null; 
                        foreach (var chip in myChips)
                        {
                            if (chip.name == str)
                            {
                                selChip = chip;
                                break;
                            }
                        }

                        if (selChip != null)
                        {
                            selChip.transform.parent = null;
                            selChip.transform.position = Vector3.zero;
                            forCombo.Add(selChip);
                            myChips = trMyPl.GetComponentsInChildren<Shape>();
                        }
                    }
                }
                else
                {
                    if (currPlayer == numPlayer)
                        trThink1.GetComponent<ControlElement>().Show("Комбо!", false);
                    else
                        trThink2.GetComponent<ControlElement>().Show("Комбо!", true);

                    // Another seat's hand holds placeholders. Its first tiles, one per named tile,
                    // are swapped with the named ones, which then leave the hand.
                    var indexChip = 0;
                    foreach (var str in strChips)
                    {
                        var chip = myChips[indexChip];
                        var needChip = FindChip(str);
                        indexChip++;

                        Swapping(chip, needChip, true);
                        needChip.transform.parent = null;
                        needChip.transform.position = Vector3.zero;
                        forCombo.Add(needChip);
                    }
                }

                // The meld is kept for ShowCombos and shown once now.
                ComboShape newCombo = new ComboShape(forCombo, numPlayer);
                combos.Add(newCombo);
                StartCoroutine(ShowCurrentCombo(0.2f, newCombo));
            }
        }

        // A line naming this seat next advances No to Get and Get to Put, and Put stays. Any other
        // next seat resets to No. Example: an opponent's discard names us (No to Get), our draw
        // line names us again (Get to Put), our discard line names the opponent (No).
        if (nextPl == currPlayer)
        {
            myGoing = true;
            if (_uState == UserState.No)
            {
                _uState = UserState.Get;
            }
            else if (_uState == UserState.Get)
            {
                _uState = UserState.Put;
            }
        }
        else
        {
            _uState = UserState.No;
        }
    }
    #endregion

    // Use this for initialization
    void Start()
    {
        // Finds the main manager, the GUI and the combo widgets, then starts an entry path by
        // enterStatus. Without a MainManager object it runs a local test table with a fixed hand,
        // clicks that act directly, and no server.
        name = "Mahjong";
        GameObject goMainManager = GameObject.FindGameObjectWithTag("MainManager");
        if (goMainManager != null)
        {
            _mManager = goMainManager.GetComponent<MainManager>();
        }

        if (_gGUI == null)
        {
            GameObject goGUI = GameObject.FindGameObjectWithTag("GUI");
            _gGUI = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
        }
        _gGUI._currGame = this;

        GameObject goThinks = GameObject.FindGameObjectWithTag("panelGames");
        if (goThinks != null)
        {
            trThink1 = goThinks.transform.FindChild("thinks_1");
            trThink2 = goThinks.transform.FindChild("thinks_2");

            GameObject goGUI = GameObject.FindGameObjectWithTag("GUI");
            GameGuiBase gGBase = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
            trPl01Kombo = gGBase.trAva_01.FindChild("btnKombo");
            trPl02Kombo = gGBase.trAva_02.FindChild("btnKombo");
            trPl03Kombo = gGBase.trAva_03.FindChild("btnKombo");
            trPl04Kombo = gGBase.trAva_04.FindChild("btnKombo");
            gGBase.ShowDownPanel();
        }

        if (goMainManager == null)
        {
            StartGame();
            GlobalData.game_3d_click = _playing = myGoing = true;
            SetViewCamera();


            // Names repeat, b_1 three times and b_2 twice, so SwapChips gathers that many tiles of
            // each name.
            string[] strChips = new string[] { "b_1", "b_2", "b_3", "b_4", "b_5", "b_6", "b_7", "b_8", "b_9", "b_1", "b_1", "b_2", "b_2" };
            StartCoroutine(HandingOut(0.1f, strChips.Length));
            // The hand swap waits until every seat's deal has started: by 0.6 s for two seats, 1.6
            // s for four.
            var delay = (numPlayers == 2 ? 2.5f : 3.5f);
            StartCoroutine(SetMyChips(delay, strChips));
            delay = numPlayers == 2 ? 3.5f : 4;
            StartCoroutine(ShowMyChips(3.5f, currPlayer));

            // Starting in Put lets the first click on the test table discard.
            _uState = UserState.Put;

            GameObject goGUI = GameObject.FindGameObjectWithTag("GUI");
            if (goGUI != null)
            {
                GameGuiBase pgGui = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
                pgGui.HideLeftAvas(numPlayers);
            }
        }
        // Each enter status has its own entry path; with no manager, none runs.
        if (_mManager != null)
        {
            if (enterStatus == ENTER_STATUS.Player)
            {
                StartCoroutine(InitGameData(0.1f));
            }
            else if (enterStatus == ENTER_STATUS.Guest)
            {
                RunGuest();
            }
            else if (enterStatus == ENTER_STATUS.History)
            {
                InitAsPlayer();
            }
            else if (enterStatus == ENTER_STATUS.Restore)
            {
                ReloadGame();
            }
        }

        HidePreloader();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Builds or rebuilds the table for a round. Seat and centre objects and the deck are created
    /// the first time and reused. CreateMahjongShapes and BuildWall run on every call, and the
    /// discard list is emptied.
    /// </summary>
    public override void StartGame()
    {
        if (_camera == null)
            _camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        if (_camera2d == null)
            _camera2d = GameObject.FindGameObjectWithTag("GameCamera2D").GetComponent<Camera>();

        GameObject goBackCam = GameObject.FindGameObjectWithTag("BackgroundCamera");
        if (goBackCam != null)
        {
            goBackCam.GetComponent<Camera>().enabled = true;
        }

        _lights = GameObject.Find("Lights");
        _lights.transform.position = new Vector3(693.8f, 123.3769f, -886.4f);
        if (_pos01Pl == null)
        {
            _pos01Pl = Instantiate(_prefabPos01Player) as GameObject;
            _pos01Pl.name = "pl01";
        }

        if (_pos02Pl == null)
        {
            _pos02Pl = Instantiate(_prefabPos02Player) as GameObject;
            _pos02Pl.name = "pl02";
        }
        if (_pos03Pl == null)
        {
            _pos03Pl = Instantiate(_prefabPos03Player) as GameObject;
            _pos03Pl.name = "pl03";
        }
        if (_pos04Pl == null)
        {
            _pos04Pl = Instantiate(_prefabPos04Player) as GameObject;
            _pos04Pl.name = "pl04";
        }

        if (_posCenter == null)
        {
            _posCenter = Instantiate(_prefabPosCenter) as GameObject;
            _trReset = _posCenter.transform.FindChild("reset").transform;
        }

        if (_deck == null)
        {
            GameObject go = Instantiate(_prefabDeck) as GameObject;
            _deck = go.GetComponent<DeckOfShapes>();
        }

        _deck.CreateMahjongShapes();
        BuildWall();
        _chipsOnTable.Clear();

        if (numPlayers == 2)
        {
            SetAvasPos(currPlayer, 2);
        }
    }

    public override int GetNumPlsyer()
    {
        return numPlayers;
    }

    /// <summary>
    /// Turns the 3D camera on and the 2D one off, and sets anti-aliasing to 1 on Android,
    /// BlackBerry and iPhone players and 4 elsewhere. It then places the camera above the table for
    /// the local seat; seats 2 to 4 also move some seat objects to fit their view.
    /// </summary>
    void SetViewCamera()
    {
        _camera.gameObject.SetActive(true);
        _camera2d.gameObject.SetActive(false);
        _camera.orthographic = false;

        if (Application.platform == RuntimePlatform.Android ||
            Application.platform == RuntimePlatform.BlackBerryPlayer ||
            Application.platform == RuntimePlatform.IPhonePlayer)
        {
            QualitySettings.antiAliasing = 1;
        }
        else
        {
            QualitySettings.antiAliasing = 4;
        }

        if (currPlayer == 1 || isGuest)
        {
            _camera.fieldOfView = 60;
            _camera.transform.position = new Vector3(692.52f, 140.6f, -886.5f);
            _camera.transform.rotation = Quaternion.Euler(90, 180, 0);
        }
        else if (currPlayer == 2)
        {
            _camera.transform.position = new Vector3(692.5214f, 158, -887.4641f);
            _camera.transform.rotation = Quaternion.Euler(90, 0, 0);
            _posCenter.transform.position = new Vector3(693, 121.7f, -888);
            _pos02Pl.transform.position = new Vector3(692.26f, 121.7f, -897.26f);
            _pos01Pl.transform.position = new Vector3(692.26f, 121.7f, -878.3f);
            _pos03Pl.transform.position = new Vector3(703.3f, 121.7f, -886.5082f);
        }
        else if (currPlayer == 3)
        {
            _camera.fieldOfView = 37;
            _camera.transform.position = new Vector3(692.5508f, 158, -887.4641f);
            _camera.transform.rotation = Quaternion.Euler(90, 270, 0);
            _pos04Pl.transform.position = new Vector3(682.3f, 121.7f, -886.5082f);
        }
        else if (currPlayer == 4)
        {
            _pos03Pl.transform.position = new Vector3(702, 121.7f, -888.5f);
            _pos04Pl.transform.position = new Vector3(681.9f, 121.7f, -888);
            _camera.fieldOfView = 37;
            _camera.transform.position = new Vector3(692.8f, 158, -887.4641f);
            _camera.transform.rotation = Quaternion.Euler(90, 90, 0);
        }
    }
    #region RESOURCES_AND_STEPS

    void BuildWall()
    {
        _deck.MixShapes();
        _wallList.Clear();

        var gWall01 = new List<Shape>();
        var gWall02 = new List<Shape>();
        var gWall03 = new List<Shape>();
        var gWall04 = new List<Shape>();

        var scale = 0.8f;
        var start = 34; // север линия 1
        var pos01 = -vertDice * 17 / 2 * scale;
        var trWallLine = _posCenter.transform.FindChild("line01");
        // Each pass places two tiles and advances i twice, so the loop runs 17 times for 34 tiles.
        for (int i = 0; i < start; i++)
        {
            // 1 dice             
            var chip = _deck.Shapes[i];
            chip.transform.parent = trWallLine;
            chip.transform.eulerAngles = new Vector3(90, 0, 0);
            chip.transform.localPosition = new Vector3(pos01, 0, 0);
            chip.transform.localScale = new Vector3(scale, scale, 1);
            _allObjects.Add(chip.gameObject);
            gWall01.Add(chip);
            i++;

            // 2 dice             
            chip = _deck.Shapes[i];
            chip.transform.parent = trWallLine;
            chip.transform.eulerAngles = new Vector3(90, 0, 0);
            chip.transform.localPosition = new Vector3(pos01, 0.44f, 0);
            chip.transform.localScale = new Vector3(scale, scale, 1);
            _allObjects.Add(chip.gameObject);
            gWall01.Add(chip);
            pos01 += vertDice * scale;
        }

        pos01 = -vertDice * 17 / 2 * scale;
        trWallLine = _posCenter.transform.FindChild("line02");
        for (int i = start; i < start + 34; i++)
        {
            // 1 dice             
            var chip = _deck.Shapes[i];
            chip.transform.parent = trWallLine;
            chip.transform.eulerAngles = new Vector3(90, 0, 0);
            chip.transform.localPosition = new Vector3(pos01, 0, 0);
            chip.transform.localScale = new Vector3(scale, scale, 1);
            _allObjects.Add(chip.gameObject);
            gWall02.Add(chip);
            i++;

            // 2 dice             
            chip = _deck.Shapes[i];
            chip.transform.parent = trWallLine;
            chip.transform.eulerAngles = new Vector3(90, 0, 0);
            chip.transform.localPosition = new Vector3(pos01, 0.44f, 0);
            chip.transform.localScale = new Vector3(scale, scale, 1);
            _allObjects.Add(chip.gameObject);
            gWall02.Add(chip);
            pos01 += vertDice * scale;
        }
        trWallLine.eulerAngles = new Vector3(0, 90, 0);

        start += 34; // север линия 3
        var pos02 = -vertDice * 17 / 2 * scale;
        trWallLine = _posCenter.transform.FindChild("line03");
        for (int i = start; i < start + 34; i++)
        {
            // 1 dice             
            var chip = _deck.Shapes[i];
            chip.transform.parent = trWallLine;
            chip.transform.eulerAngles = new Vector3(90, 0, 0);
            chip.transform.localPosition = new Vector3(pos02, 0, 0);
            chip.transform.localScale = new Vector3(scale, scale, 1);
            _allObjects.Add(chip.gameObject);
            gWall03.Add(chip);
            i++;

            // 2 dice             
            chip = _deck.Shapes[i];
            chip.transform.parent = trWallLine;
            chip.transform.eulerAngles = new Vector3(90, 0, 0);
            chip.transform.localPosition = new Vector3(pos02, 0.44f, 0);
            chip.transform.localScale = new Vector3(scale, scale, 1);
            _allObjects.Add(chip.gameObject);
            gWall03.Add(chip);
            pos02 += vertDice * scale;
        }

        start += 34; // север линия 4
        var pos03 = -vertDice * 17 / 2 * scale;
        trWallLine = _posCenter.transform.FindChild("line04");
        for (int i = start; i < start + 34; i++)
        {
            // 1 dice             
            var chip = _deck.Shapes[i];
            chip.transform.parent = trWallLine;
            chip.transform.eulerAngles = new Vector3(90, 0, 0);
            chip.transform.localPosition = new Vector3(pos03, 0, 0);
            chip.transform.localScale = new Vector3(scale, scale, 1);
            _allObjects.Add(chip.gameObject);
            gWall04.Add(chip);
            i++;

            // 2 dice             
            chip = _deck.Shapes[i];
            chip.transform.parent = trWallLine;
            chip.transform.eulerAngles = new Vector3(90, 0, 0);
            chip.transform.localPosition = new Vector3(pos03, 0.44f, 0);
            chip.transform.localScale = new Vector3(scale, scale, 1);
            _allObjects.Add(chip.gameObject);
            gWall04.Add(chip);
            pos03 += vertDice * scale;
        }
        trWallLine.eulerAngles = new Vector3(0, 90, 0);

        if (currPlayer == 1 || isGuest)
        {
            gWall03.Reverse();
            gWall04.Reverse();

            _wallList.AddRange(gWall03);
            _wallList.AddRange(gWall04);
            _wallList.AddRange(gWall01);
            _wallList.AddRange(gWall02);
        }
        else if (currPlayer == 2)
        {
            gWall03.Reverse();
            gWall04.Reverse();

            _wallList.AddRange(gWall01);
            _wallList.AddRange(gWall02);
            _wallList.AddRange(gWall03);
            _wallList.AddRange(gWall04);
        }
        else if (currPlayer == 3)
        {
            _trReset.eulerAngles = new Vector3(0, 90, 0);
            gWall04.Reverse();
            gWall03.Reverse();

            _wallList.AddRange(gWall04);
            _wallList.AddRange(gWall01);
            _wallList.AddRange(gWall02);
            _wallList.AddRange(gWall03);
        }
        else if (currPlayer == 4)
        {
            _trReset.eulerAngles = new Vector3(0, 90, 0);
            gWall04.Reverse();
            gWall03.Reverse();

            _wallList.AddRange(gWall02);
            _wallList.AddRange(gWall03);
            _wallList.AddRange(gWall04);
            _wallList.AddRange(gWall01);
        }

    }

    /// <summary>
    /// Waits, then lays out the seat's hand, so sorting starts after the tile animations that moved
    /// it.
    /// </summary>
    IEnumerator SortDicesDelay(float startDelay, int toPl)
    {
        yield return new WaitForSeconds(startDelay);
        SortDices(toPl);
    }

    /// <summary>
    /// Lines the hand up 1.1 units apart along the seat's edge, on x for seats 1 and 2 and on z for
    /// 3 and 4; each tile moves after 0.5 s, over 0.5 s. Example with 13 tiles: the first sits at
    /// centre - 6.05 and the last at centre + 7.15. Sorting the local seat drops the selection,
    /// since its raised tile moves back into line.
    /// </summary>
    void SortDices(int fromPl)
    {
        if (fromPl == currPlayer)
        {
            _selChip = null;
        }

        Transform trMyPl = GetTr(fromPl);
        Shape[] myChips = trMyPl.GetComponentsInChildren<Shape>();
        List<Shape> myShapes = new List<Shape>();
        foreach (var shape in myChips)
        {
            myShapes.Add(shape);
        }

        // A float count keeps half of an odd count exact: 13 gives 6.5, not 6.
        float num = (myChips == null ? 0 : myChips.Length);

        var space = 1.1f;
        if (fromPl == 1 || fromPl == 2)
        {
            float startPos = trMyPl.position.x - num / 2 * space + space;
            foreach (var shape in myShapes)
            {
                iTween.MoveTo(shape.gameObject, iTween.Hash(
                    'x', startPos,
                    'y', trMyPl.position.y,
                    'z', trMyPl.position.z,
                    "delay", 0.5f, "time", 0.5f));
                startPos += space;
            }
        }
        else if (fromPl == 3 || fromPl == 4)
        {
            float startPos = trMyPl.position.z - num / 2 * space + space;
            foreach (var shape in myShapes)
            {
                iTween.MoveTo(shape.gameObject, iTween.Hash(
                    'x', trMyPl.position.x,
                    'y', trMyPl.position.y,
                    'z', startPos,
                    "delay", 0.5f, "time", 0.5f));
                startPos += space;
            }
        }

    }

    public override void ClearGameDataEndExit(bool bGoToMenu)
    {
        // The wall's tiles are the deck's pooled shapes, built again by the next round: only
        // leaving the game destroys them.
        if (bGoToMenu)
        foreach (var item in _allObjects)
        {
            Destroy(item);
        }
        // Cleared on every call because BuildWall adds the wall tiles again each round.
        _allObjects.Clear();

        // Seats, centre and deck are kept between rounds and destroyed only when leaving, when the
        // background camera and both banners are also switched off.
        if (bGoToMenu)
        {
            Destroy(_pos01Pl.gameObject);
            Destroy(_pos02Pl.gameObject);
            Destroy(_pos03Pl.gameObject);
            Destroy(_pos04Pl.gameObject);
            Destroy(_posCenter.gameObject);
            Destroy(_deck.gameObject);
            Destroy(_deck.gameObject);

            GameObject goBackCam = GameObject.FindGameObjectWithTag("BackgroundCamera");
            if (goBackCam != null)
            {
                goBackCam.GetComponent<Camera>().enabled = false;
            }

            trThink1.gameObject.SetActive(false);
            trThink2.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stops polling, hands control to the main manager and leaves both cameras enabled.
    /// </summary>
    public override void EndGame()
    {
        _playing = false;
        _mManager.EndGame();
        if (_camera != null)
            _camera.gameObject.SetActive(true);
        if (_camera2d != null)
            _camera2d.gameObject.SetActive(true);
    }

    /// <summary>
    /// Отправка камней из одной области в другую
    /// false - не проверять стену
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="checkWall"></param>
    void Swapping(Shape from, Shape to, bool checkWall)
    {
        if (from == null || to == null)
        {
            _mManager.AddLogs("empy in Swapping: " + (from == null ? "from=null to:" + to.name : "to=null from:" + from.name));
            return;
        }
        if (checkWall)
        {
            var posFrom = GetPosInWallList(from);
            if (posFrom != -1)
                _wallList.RemoveAt(posFrom);

            // to's index is looked up after from was removed, so the shift from that removal is
            // already counted.
            var posTo = GetPosInWallList(to);
            if (posTo != -1)
            {
                _wallList.RemoveAt(posTo);
                _wallList.Insert(posTo, from);

            }
        }

        Transform parent = from.transform.parent;
        // Copies of from's values, taken before from is overwritten.
        Vector3 localPos = new Vector3(from.transform.localPosition.x, from.transform.localPosition.y, from.transform.localPosition.z);
        Vector3 localScale = new Vector3(from.transform.localScale.x, from.transform.localScale.y, from.transform.localScale.z);
        Quaternion localRot = from.transform.localRotation;
        bool dShow = from.bShow;

        from.transform.parent = to.transform.parent;
        from.transform.localPosition = to.transform.localPosition;
        from.transform.localRotation = to.transform.localRotation;
        from.transform.localScale = to.transform.localScale;
        from.bShow = to.bShow;

        to.transform.parent = parent;
        to.transform.localPosition = localPos;
        to.transform.localRotation = localRot;
        to.transform.localScale = localScale;
        to.bShow = dShow;
    }

    /// <summary>
    /// Returns the first tile named crdName, or null if none. The four wall lines are searched
    /// before the seats, in seat order, so among tiles sharing a name the wall's come first.
    /// Discards and tiles detached for melds are not searched.
    /// </summary>
    Shape FindChip(string crdName)
    {
        Transform[] arrChips = new Transform[numPlayers + 4];

        arrChips[0] = _posCenter.transform.FindChild("line01");
        arrChips[1] = _posCenter.transform.FindChild("line02");
        arrChips[2] = _posCenter.transform.FindChild("line03");
        arrChips[3] = _posCenter.transform.FindChild("line04");
        arrChips[4] = GetTr(1);
        arrChips[5] = GetTr(2);
        if (numPlayers > 2)
            arrChips[6] = GetTr(3);
        if (numPlayers == 4)
            arrChips[7] = GetTr(4);

        Shape findshape = null;
        foreach (var tr in arrChips)
        {
            var wall = tr.GetComponentsInChildren<Shape>();
            if (wall != null)
            {
                foreach (var shape in wall)
                {
                    if (shape.gameObject.name == crdName)
                    {
                        findshape = shape;
                        break;
                    }
                }
            }
            if (findshape != null)
                break;
        }
        return findshape;
    }

    /// <summary>
    /// Maps a seat number to its seat object: 1, 3 and 4 to their own, any other value to seat 2's.
    /// </summary>
    Transform GetTr(int posPl)
    {
        var gObj = (posPl == 1 ? _pos01Pl : _pos02Pl);
        if (posPl == 3)
            gObj = _pos03Pl;
        else if (posPl == 4)
            gObj = _pos04Pl;
        return gObj.transform;
    }

    /// <summary>
    /// A tile is in the wall when its parent is one of the four line objects; a null tile or one
    /// without a parent is not.
    /// </summary>
    bool IsChipFromWall(Shape chip)
    {
        bool bFromWAll = false;
        if (chip == null)
            return bFromWAll;

        if (chip.transform.parent == null)
            return bFromWAll;

        if (chip.transform.parent.name == "line01" || chip.transform.parent.name == "line02")
            bFromWAll = true;
        else if (chip.transform.parent.name == "line03" || chip.transform.parent.name == "line04")
            bFromWAll = true;

        return bFromWAll;
    }

    /// <summary>
    /// A tile is a discard when its parent is the reset object.
    /// </summary>
    bool IsChipFromTable(Shape chip)
    {
        bool bFromTable = false;
        if (chip == null)
            return bFromTable;

        if (chip.transform.parent == null)
            return bFromTable;

        if (chip.transform.parent.name == "reset")
            bFromTable = true;

        return bFromTable;
    }
    #endregion
    
    /// <summary>
    /// Sets whether the player may act after a delay; RestartGame uses it to hold clicks for 4 s
    /// while the new deal animates.
    /// </summary>
    IEnumerator CanGoing(float waitTime, bool state)
    {
        yield return new WaitForSeconds(waitTime);
        myGoing = state;
    }

    /// <summary>
    /// No: not this seat's turn. Get: it must draw, from the wall or the discards. Put: it must
    /// discard.
    /// </summary>
    public enum UserState { No, Get, Put }

    #region USER_CHOICE

    /// <summary>
    /// Starts a new round from a start_game line. It clears turn, selection and melds, rebuilds the
    /// table, and deals the listed number of tiles to every seat. A seated player's listed hand is
    /// then swapped in and turned, and play resumes.
    /// </summary>
    void RestartGame(int nextPl, string strHod)
    {
        _playing = myGoing = waitingStep = false;
        _selChip = _throwChip = null;
        _uState = UserState.No;
        _bPlyingKombo = false;
        combos.Clear();

        if (trPl01Kombo != null)
            trPl01Kombo.gameObject.SetActive(false);

        if (trPl02Kombo != null)
            trPl02Kombo.gameObject.SetActive(false);

        if (trPl03Kombo != null)
            trPl03Kombo.gameObject.SetActive(false);

        if (trPl04Kombo != null)
            trPl04Kombo.gameObject.SetActive(false);

        _startPause = true;
        numGames++;
        ClearGameDataEndExit(false);
        StartGame();
        SetViewCamera();

        string[] fishki;
        // The line is "start_game,tile,...": everything after the keyword is the local hand, and
        // its length is each seat's deal.
        var arrStr = strHod.Split(',');
        fishki = new string[arrStr.Length - 1];
        for (int i = 0; i < fishki.Length; i++)
        {
            fishki[i] = arrStr[i + 1];
        }

        StartCoroutine(HandingOut(0.1f, fishki.Length));
        if (isGuest == false)
        {
            // Two seats are all dealt by 0.6 s and get the hand swap at 2.5 s and the turn at 3.5
            // s. Three or four seats are dealt by 1.1 or 1.6 s and get 3.5 s and 4 s.
            var delay = (numPlayers == 2 ? 2.5f : 3.5f);
            StartCoroutine(SetMyChips(delay, fishki));
            delay = numPlayers == 2 ? 3.5f : 4;
            StartCoroutine(ShowMyChips(delay, currPlayer));
        }

        if (isGuest)
        {
            waitingStep = false;
        }
        _playing = true;

        if (nextPl == currPlayer)
        {
            // The seat that starts must draw first; acting opens after 4 s, once the deal has
            // shown.
            _uState = UserState.Get;
            StartCoroutine(CanGoing(4, true));
        }

        // The poll loop that read start_game has ended, so a new one is started; a replay
        // (History, isPlayer) reads its steps without one.
        if (!isPlayer)
        {
            StartCoroutine(WaitAnswer(1f));
        }
    }
    #endregion

    #region COMBOS
    /// <summary>
    /// Called with "my" for the local seat or a seat number as text; anything else, or a request
    /// during a meld animation, does nothing.
    /// </summary>
    public void ShowKombos(string strId)
    {
        if (_bPlyingKombo)
        {
            return;
        }

        if (strId == "my")
        {
            StartCoroutine(ShowCombos(0f, currPlayer));
        }
        else if (GlobalData.IsNumber(strId))
        {
            var numPl = int.Parse(strId);
            StartCoroutine(ShowCombos(0f, numPl));
        }
    }

    /// <summary>
    /// Plays each of the seat's melds in turn, 3 s apart.
    /// </summary>
    IEnumerator ShowCombos(float startDelay, int toPl)
    {
        _bPlyingKombo = true;
        yield return new WaitForSeconds(startDelay);
        foreach (var combo in combos)
        {
            if (combo.posPl == toPl)
            {
                _bPlyingKombo = true;
                StartCoroutine(ShowCurrentCombo(0f, combo));
                yield return new WaitForSeconds(3);
                _bPlyingKombo = false;
            }
        }
    }

    /// <summary>
    /// Brings a meld's tiles back under the seat and lines them up above the centre, holding them 2
    /// s with the banner. It then returns them to the seat and detaches them again, so they do not
    /// count as hand tiles.
    /// </summary>
    IEnumerator ShowCurrentCombo(float startDelay, ComboShape combo)
    {
        _bPlyingKombo = true;

        yield return new WaitForSeconds(startDelay);
        Transform trMyPl = GetTr(combo.posPl);
        for (int i = 0; i < combo.chips.Count; i++)
        {
            combo.chips[i].transform.parent = trMyPl;
            combo.chips[i].transform.localPosition = Vector3.zero;
            if (currPlayer == 1)
            {
                combo.chips[i].transform.eulerAngles = new Vector3(-90, 180, 0);
            }
            else if (currPlayer == 2)
            {
                combo.chips[i].transform.eulerAngles = new Vector3(-90, 0, 0);
            }
        }


        // Integer halving: 3 tiles start at -1.2 (1*1.2), giving -1.2, 0 and 1.2; 4 tiles start at
        // -2.4, giving -2.4 to 1.2.
        float numX = -(combo.chips.Count / 2 * 1.2f);
        for (int i = 0; i < combo.chips.Count; i++)
        {
            var chip = combo.chips[i];
            chip.transform.parent = _posCenter.transform;
            iTween.MoveTo(chip.gameObject, iTween.Hash(
                "x", numX,
                "y", 1,
                "z", 0,
                "islocal", true,
                "easeType", "easeInOutExpo",
                "time", 0.4f));
            numX += 1.2f;
        }

        if (currPlayer == combo.posPl)
            trThink1.GetComponent<ControlElement>().Show("Комбо!", false);
        else
            trThink2.GetComponent<ControlElement>().Show("Комбо!", true);

        yield return new WaitForSeconds(2);
        for (int i = 0; i < combo.chips.Count; i++)
        {
            var chip = combo.chips[i];
            chip.transform.parent = trMyPl;
            iTween.MoveTo(chip.gameObject, iTween.Hash(
                "y", 0,
                "z", 0,
                "islocal", true,
                "easeType", "easeInOutExpo",
                "time", 0.4f));
        }

        yield return new WaitForSeconds(0.45f);
        for (int i = 0; i < combo.chips.Count; i++)
        {
            // Detached at the world origin, the meld tiles stay off every seat, so sorting and
            // clicks ignore them.
            combo.chips[i].transform.parent = null;
            combo.chips[i].transform.position = Vector3.zero;
        }

        _bPlyingKombo = false;
    }
    #endregion
    #region USER_ELEMENTS
    /// <summary>
    /// Handles mouse clicks on tiles each frame while clicks are on. A held button on an own tile
    /// raises, lowers or moves the selection. A click on the selected type in the Put phase
    /// discards, and a click on the wall or the discards in the Get phase asks to draw.
    /// </summary>
    public override void GameLateUpdate()
    {
        if (!GlobalData.game_3d_click)
            return;

        bool bRight = Input.GetButton("Fire2");
        bool bLeft = Input.GetButton("Fire1");
        if (!bLeft && !bRight)
            return;

        if (Time.time <= nextTimerHit)
            return;

        Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
        // Only hits within 150 units count.
        if (!Physics.Raycast(ray, out hInfo, 150f))
            return;

        Shape shape = hInfo.collider.gameObject.GetComponent<Shape>();
        if (shape == null)
            return;

        bool bMy = IsMyChip(shape);
        // Only clicks that hit a tile start the 0.2 s wait.
        nextTimerHit = Time.time + 0.201f;
        if (bMy)
        {
            // выбор камня
            if (_selChip == null && !bRight)
            {
                // Selection raises the tile 1 unit off the row: z-1 for seat 1, z+1 for seat 2,
                // x-1 for seat 3 and x+1 for seat 4, since dir is -1 for seats 3 and 4.
                int dir = (currPlayer == 3 || currPlayer == 4) ? -1 : 1;
                _selChip = shape;
                if (currPlayer == 1)
                    Selecting('z', _trMyPl.position.z - dir, shape.gameObject);
                else if (currPlayer == 2)
                    Selecting('z', _trMyPl.position.z + dir, shape.gameObject);
                else if (currPlayer == 3)
                    Selecting('x', _trMyPl.position.x + dir, shape.gameObject);
                else if (currPlayer == 4)
                    Selecting('x', _trMyPl.position.x - dir, shape.gameObject);
                return;
            }

            // отмена выбора
            if (_selChip != null && bRight)
            {
                // A right click with a selection lowers the tile back to the row line.
                if (currPlayer == 1)
                    Selecting('z', _trMyPl.position.z, _selChip.gameObject);
                else if (currPlayer == 2)
                    Selecting('z', _trMyPl.position.z, _selChip.gameObject);
                else if (currPlayer == 3)
                    Selecting('x', _trMyPl.position.x, _selChip.gameObject);
                else if (currPlayer == 4)
                    Selecting('x', _trMyPl.position.x, _selChip.gameObject);
                _selChip = null;
                return;
            }

            // выбор другого камня
            if (_selChip != null && _selChip._mjgType != shape._mjgType)
            {
                // Only a different type moves the selection; a click on the same type falls
                // through to the discard test below.
                int dir = (currPlayer == 3 || currPlayer == 4) ? -1 : 1;
                if (currPlayer == 1)
                {
                    Selecting('z', _trMyPl.position.z, _selChip.gameObject);
                    Selecting('z', _trMyPl.position.z - dir, shape.gameObject);
                    _selChip = shape;
                }
                else if (currPlayer == 2)
                {
                    Selecting('z', _trMyPl.position.z, _selChip.gameObject);
                    Selecting('z', _trMyPl.position.z + dir, shape.gameObject);
                    _selChip = shape;
                }
                else if (currPlayer == 3)
                {
                    Selecting('x', _trMyPl.position.x, _selChip.gameObject);
                    Selecting('x', _trMyPl.position.x + dir, shape.gameObject);
                    _selChip = shape;
                }
                else if (currPlayer == 4)
                {
                    Selecting('x', _trMyPl.position.x, _selChip.gameObject);
                    Selecting('x', _trMyPl.position.x - dir, shape.gameObject);
                    _selChip = shape;
                }
                return;
            }
        }

        // The selected tile flies to the table at once and the clicked tile's name is sent; a
        // refused request puts it back through TakeChipBack.
        if (_selChip != null && shape._mjgType == _selChip._mjgType && myGoing && _uState == UserState.Put && bMy)
        {
            PutChipOnTable(_selChip, currPlayer);
            _throwChip = shape;
            _selChip = null;
            myGoing = false;
            StartCoroutine(SendDoHod(_throwChip.name));
        }
        else if (myGoing && !bMy && _uState == UserState.Get && IsChipFromWall(shape))
        {
            // Draws are only requested here; the tile moves when the step line comes back.
            myGoing = false;
            StartCoroutine(SendDoHod("1"));
        }
        else if (myGoing && !bMy && _uState == UserState.Get && IsChipFromTable(shape))
        {
            myGoing = false;
            StartCoroutine(SendDoHod("2"));
        }

        // Local test table: clicks move tiles directly, and the player may act again each time.
        if (_mManager == null)
        {
            if (_selChip != null && shape._mjgType == _selChip._mjgType && myGoing && bMy)
            {
                PutChipOnTable(_selChip, currPlayer);
            }
            else if (!bMy && IsChipFromWall(shape))
            {
                TakeDiceFromWall(currPlayer, 1, true, true);
            }
            else if (!bMy && IsChipFromTable(shape))
            {
                TakeDiceFromTable(currPlayer);
            }
            myGoing = true;
        }
    }

    /// <summary>
    /// Moves one axis of the object to pos over 0.2 s.
    /// </summary>
    void Selecting(char cDir, float pos, GameObject go)
    {
        iTween.MoveTo(go, iTween.Hash(
                    cDir, pos,
                    "easeType", "easeInOutExpo",
                    "time", 0.2f));
    }

    /// <summary>
    /// A tile is the player's own when its parent has the local seat's name; before the hand is
    /// swapped in, every tile counts as another's.
    /// </summary>
    bool IsMyChip(Shape chip)
    {
        bool bMychip = false;
        if (chip == null)
        {
            bMychip = false;
        }

        var objParent = chip.transform.parent;
        if (objParent == null || _trMyPl == null)
        {
            return bMychip;
        }

        if (objParent.gameObject.name == _trMyPl.gameObject.name)
        {
            bMychip = true;
        }

        return bMychip;
    }

    /// <summary>
    /// Взять нужные камни себе
    /// </summary>
    /// <param name="waitTime"></param>
    /// <param name="chips"></param>
    IEnumerator SetMyChips(float waitTime, string[] chips)
    {
        yield return new WaitForSeconds(waitTime);
        _trMyPl = GetTr(currPlayer);
        SwapChips(_trMyPl, chips, true);
    }

    /// <summary>
    /// Sorts the seat's hand, then after 0.4 s turns each tile not marked bShow: x 270 for the
    /// local seat, 90 otherwise, with a seat-dependent y. Each turn starts 0.2 s after the one
    /// before, so the 13th of 13 begins at 2.4 s.
    /// </summary>
    IEnumerator ShowMyChips(float delayTime, int toPl)
    {
        yield return new WaitForSeconds(delayTime);
        _trMyPl = GetTr(toPl);
        Shape[] myChips = _trMyPl.GetComponentsInChildren<Shape>();

        SortDices(toPl);
        yield return new WaitForSeconds(0.4f);

        bool bIsMy = (toPl == currPlayer ? true : false);
        var rot = Vector3.zero;
        if (toPl == 1)
        {
            rot = new Vector3((bIsMy ? 270 : 90), 180, 0);
        }
        else if (toPl == 2)
        {
            rot = new Vector3((bIsMy ? 270 : 90), 0, 0);
        }
        else if (toPl == 3)
        {
            rot = new Vector3((bIsMy ? 270 : 90), 270, 0);
        }
        else if (toPl == 4)
        {
            rot = new Vector3((bIsMy ? 270 : 90), 90, 0);
        }
        float delay = 0;
        foreach (var chip in myChips)
        {
            if (chip.bShow == true)
                continue;

            iTween.RotateTo(chip.gameObject, iTween.Hash(
                  "rotation", rot,
                  "delay", delay,
                  "time", 0.4f));
            delay += 0.2f;
        }
    }

    /// <summary>
    /// Deals numDices wall tiles to each seat in play, seat 1 first, 0.5 s apart.
    /// </summary>
    IEnumerator HandingOut(float startDelay, int numDices)
    {
        yield return new WaitForSeconds(startDelay);

        Transform[] trFrom = new Transform[numPlayers];
        trFrom[0] = _pos01Pl.transform;
        trFrom[1] = _pos02Pl.transform;
        if (numPlayers > 2)
            trFrom[2] = _pos03Pl.transform;
        if (numPlayers == 4)
            trFrom[3] = _pos04Pl.transform;

        float delay = 0;
        for (int i = 0; i < numPlayers; i++)
        {
            StartCoroutine(TakeDicesPlayer(delay, i + 1, numDices));
            delay += 0.5f;
        }
    }

    /// <summary>
    /// Undoes a refused discard. The tile was the last one added on click, so the newest discard
    /// entry is dropped and the count follows. HideSlowly is called on another seat's tile, and the
    /// tile then returns to the hand.
    /// </summary>
    void TakeChipBack(Shape chip, int posPl)
    {
        if (posPl != currPlayer)
        {
            chip.HideSlowly(0.3f);
        }
        if (IsChipFromTable(chip))
        {
            _chipsOnTable.RemoveAt(_chipsOnTable.Count - 1);
            numResetDice = _chipsOnTable.Count;
        }
        StartCoroutine(MoveChipToPlayer(posPl, chip, 0));
    }
    #endregion
    #region USER_STEPS


    /// <summary>
    /// With bShow false every tile gets the x 90 facing, the local seat's too.
    /// </summary>
    IEnumerator TakeDicesPlayer(float delayTime, int toPl, int needDice)
    {
        yield return new WaitForSeconds(delayTime);
        TakeDiceFromWall(toPl, needDice, true, false);
    }

    /// <summary>
    /// Взять кости из стены в руку
    /// </summary>
    /// <param name="num"></param>
    /// <param name="toPl"></param>
    /// <param name="bSort"></param>
    /// <param name="bShow"></param>
    void TakeDiceFromWall(int toPl, int num, bool bSort, bool bShow)
    {
        if (_wallList.Count < num)
        {
            Debug.Log("No dices in wall! :" + num + " toPl: " + toPl);
            return;
        }

        Transform trMyPl = GetTr(toPl);
        for (int i = 0; i < num; i++)
        {
            Shape item = _wallList[0];
            _wallList.RemoveAt(0);
            item.transform.parent = trMyPl;
            item.GetComponent<Shape>().playerID = toPl;

            bool bIsMy = (bShow && toPl == currPlayer) ? true : false;
            var rot = Vector3.zero;
            if (toPl == 1)
            {
                rot = new Vector3((bIsMy ? 270 : 90), 180, 0);
            }
            else if (toPl == 2)
            {
                rot = new Vector3((bIsMy ? 270 : 90), 0, 0);
            }
            else if (toPl == 3)
            {
                rot = new Vector3((bIsMy ? 270 : 90), 270, 0);
            }
            else if (toPl == 4)
            {
                rot = new Vector3((bIsMy ? 270 : 90), 90, 0);
            }

            iTween.MoveTo(item.gameObject, iTween.Hash('y', item.transform.localPosition.y + 1, "time", 0.2f, "islocal", true));
            iTween.RotateTo(item.gameObject, iTween.Hash("rotation", rot, "isloacal", true, "time", 0.2f));
            iTween.ScaleTo(item.gameObject, iTween.Hash("scale", new Vector3(1, 1, 1), "delay", 0.2f, "time", 0.4f));
        }

        if (bSort)
        {
            StartCoroutine(SortDicesDelay(0.4f, toPl));
        }
    }

    /// <summary>
    /// Puts a tile back in a seat with that seat's facing and full scale, and sorts the hand at
    /// once.
    /// </summary>
    IEnumerator MoveChipToPlayer(int toPl, Shape chip, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (chip == null)
        {
            yield break;
        }

        Transform trPl = GetTr(toPl);
        chip.transform.parent = trPl;
        chip.playerID = toPl;

        bool bIsMy = (toPl == currPlayer ? true : false);
        var rot = Vector3.zero;
        if (toPl == 1)
        {
            rot = new Vector3((bIsMy ? 270 : 90), 180, 0);
        }
        else if (toPl == 2)
        {
            rot = new Vector3((bIsMy ? 270 : 90), 0, 0);
        }
        else if (toPl == 3)
        {
            rot = new Vector3((bIsMy ? 270 : 90), 270, 0);
        }
        else if (toPl == 4)
        {
            rot = new Vector3((bIsMy ? 270 : 90), 90, 0);
        }
        iTween.RotateTo(chip.gameObject, iTween.Hash("rotation", rot, "isloacal", true, "delay", 0, "time", 0.4f));
        iTween.ScaleTo(chip.gameObject, iTween.Hash("scale", new Vector3(1, 1, 1), "time", 0.4f));
        SortDices(toPl);
    }

    /// <summary>
    /// Выкинули кость
    /// </summary>
    /// <param name="shape"></param>
    /// <param name="fromPl"></param>
    void PutChipOnTable(Shape shape, int fromPl)
    {
        if (shape == null)
            return;

        waitingStep = true;

        shape.playerID = -1;
        shape.transform.parent = _trReset;
        _chipsOnTable.Add(shape);

        // Example: the first discard (n 0) lands at column 0, row 12, so x = 12*0.9 - 6.3 = 4.5
        // and z = 0 - 4.2 = -4.2. The 14th (n 13) lands at column 1, row 11: x 3.6, z -2.8. Seats
        // 2 and 4 mirror both.
        int numCol = numResetDice / 12;
        int numRow = 12 - (numResetDice - numCol * 12);
        float scale = 0.8f;

        // Пишем положение карты на столе
        var xx = (float)numRow * vertDice * scale - ((float)7 * vertDice * scale);
        var zz = (float)numCol * horDice * scale - ((float)3 * horDice * scale);
        // The y angle follows the local seat: 180 for seat 1 or a guest, -90 for 3, 90 for 4 and 0
        // for 2.
        float delta = (currPlayer == 1 || isGuest ? 180 : (currPlayer == 3 ? -90 : (currPlayer == 4 ? 90 : 0)));
        iTween.RotateTo(shape.gameObject, iTween.Hash("x", 270, "y", delta, "time", 0.5f, "isloacal", true));
        if (currPlayer == 2 || currPlayer == 4)
        {
            xx = -xx;
            zz = -zz;
        }

        StartCoroutine(MovingAnimation(shape.gameObject, 'x', xx, 'y', 0, 'z', zz));

        iTween.ScaleTo(shape.gameObject, iTween.Hash("scale", new Vector3(scale, scale, 1), "time", 0.4f));

        // Cчетчик выкинутых костей
        numResetDice = _chipsOnTable.Count;
        SortDices(fromPl);
    }

    /// <summary>
    /// Moves the newest discard into the seat with its facing and full scale; an empty discard list
    /// does nothing. Sorting waits 0.41 s, past the 0.4 s turn.
    /// </summary>
    void TakeDiceFromTable(int toPl)
    {
        if (_chipsOnTable.Count == 0)
            return;

        Transform trMyPl = GetTr(toPl);
        var shape = _chipsOnTable[_chipsOnTable.Count - 1];
        shape.transform.parent = trMyPl;
        shape.GetComponent<Shape>().playerID = toPl;
        _chipsOnTable.RemoveAt(_chipsOnTable.Count - 1);
        numResetDice = _chipsOnTable.Count;

        bool bIsMy = (toPl == currPlayer ? true : false);
        var rot = Vector3.zero;
        if (toPl == 1)
        {
            rot = new Vector3((bIsMy ? 270 : 90), 180, 0);
        }
        else if (toPl == 2)
        {
            rot = new Vector3((bIsMy ? 270 : 90), 0, 0);
        }
        else if (toPl == 3)
        {
            rot = new Vector3((bIsMy ? 270 : 90), 270, 0);
        }
        else if (toPl == 4)
        {
            rot = new Vector3((bIsMy ? 270 : 90), 90, 0);
        }

        iTween.RotateTo(shape.gameObject, iTween.Hash("rotation", rot, "isloacal", true, "time", 0.4f));
        iTween.ScaleTo(shape.gameObject, iTween.Hash("scale", new Vector3(1, 1, 1), "time", 0.4f));

        StartCoroutine(SortDicesDelay(0.41f, toPl));
    }

    /// <summary>
    /// Flies the object in two 0.3 s legs in local space. The first goes to the midpoint, raised
    /// 0.09 (0.3*0.3) and easing in; the second goes to the target, easing out, and then
    /// onCompleteMoving runs on this manager. Example: from local x 2 to 4.5, the first leg ends at
    /// 3.25.
    /// </summary>
    IEnumerator MovingAnimation(GameObject obj, char chX, float posX, char chY, float posY, char chZ, float posZ)
    {
        float timeMov = 0.3f;
        var xx = (posX + obj.transform.localPosition.x) / 2;
        var zz = (posZ + obj.transform.localPosition.z) / 2;
        iTween.MoveTo(obj, iTween.Hash(chX, xx, chY, posY + (0.3f * timeMov), chZ, zz, "time", timeMov, "islocal", true, "easetype", "easeInCubic"));
        iTween.MoveTo(obj, iTween.Hash(chX, posX, chY, posY, chZ, posZ, "delay", timeMov, "time", timeMov, "islocal", true, "easetype", "easeOutCubic", "onComplete", "onCompleteMoving", "onCompleteTarget", gameObject));

        yield return null;
    }

    /// <summary>
    /// Releases the step lines held by PutChipOnTable.
    /// </summary>
    void onCompleteMoving()
    {
        waitingStep = false;
    }
    #endregion

    #region UTILITS
    /// <summary>
    /// Counts tiles under tr whose name is strChip or whose type is type. Callers give one of the
    /// two: a name with MAHJONG_TYPE.No, or an empty name with a type.
    /// </summary>
    int GetNumChip(Transform tr, string strChip, GlobalData.MAHJONG_TYPE type)
    {
        int num = 0;
        Shape[] myChips = tr.GetComponentsInChildren<Shape>();
        foreach (var item in myChips)
        {
            if (strChip.Length > 0 && item.gameObject.name == strChip)
            {
                num++;
            }
            else if (type == item._mjgType)
            {
                num++;
            }
        }
        return num;
    }

    /// <summary>
    /// Обменять камни :
    /// 1) я хочу набрать камней
    /// 2) я не хочу класть
    /// </summary>
    /// <param name="toMy"> трансформ игрока</param>
    /// <param name="needChips"> камни которые хотим получить</param>
    void SwapChips(Transform toMy, string[] needChips, bool checkWall)
    {
        Transform[] arrChips = new Transform[numPlayers + 4];

        arrChips[0] = _posCenter.transform.FindChild("line01");
        arrChips[1] = _posCenter.transform.FindChild("line02");
        arrChips[2] = _posCenter.transform.FindChild("line03");
        arrChips[3] = _posCenter.transform.FindChild("line04");
        arrChips[4] = GetTr(1);
        arrChips[5] = GetTr(2);
        if (numPlayers > 2)
            arrChips[6] = GetTr(3);
        if (numPlayers == 4)
            arrChips[7] = GetTr(4);

        for (int i = 0; i < needChips.Length; i++)
        {
            var needChipStr = needChips[i];
            int numReal = 0;
            foreach (var item in needChips)
            {
                if (item == needChipStr)
                {
                    numReal++;
                }
            }
            var numChipTo = GetNumChip(toMy, needChipStr, GlobalData.MAHJONG_TYPE.No);
            // Caps the trades at three per list entry, so a tile that does not arrive cannot keep
            // the loop going.
            var killNumCicle = 3;
            while (numChipTo < numReal)
            {
                Shape findshape = null;
                foreach (var tr in arrChips)
                {
                    var wall = tr.GetComponentsInChildren<Shape>();
                    if (wall != null)
                    {
                        foreach (var shape in wall)
                        {
                            if (shape.gameObject.name == needChipStr)
                            {
                                findshape = shape;
                                break;
                            }
                        }
                    }
                    if (findshape != null)
                        break;
                }
                // A name found nowhere is logged and ends the whole method, skipping the wall
                // cleanup below.
                if (findshape == null)
                {
                    _mManager.AddLogs("SwapChips is error on: " + needChipStr + " for: " + toMy.name);
                    return;
                }

                Shape selChip = null;
                bool bTakeFrom = false;
                // A found tile already in this hand needs no trade, and the count is checked
                // again.
                if (findshape.transform.parent.name != toMy.name)
                {
                    bTakeFrom = true;
                    var chips = toMy.GetComponentsInChildren<Shape>();
                    bool idgi = false;
                    // Picks the first hand tile to give up: one not named in the list, or one
                    // whose type the hand holds more often than the list names it. Example: two
                    // tiles of a type named once are given up; named twice, they are kept.
                    foreach (var chip in chips)
                    {
                        int mjgTypeMyNum = GetNumChip(toMy, string.Empty, chip._mjgType); // сколько таких фишек у меня
                        foreach (var need in needChips)
                        {
                            // если есть в списке нужных, но они мне не нужны
                            if (chip.gameObject.name == need && mjgTypeMyNum == 1)
                            {
                                idgi = true;
                                break;
                            }

                            // если я ее собираю и могу ее в дальнейшем сбросить
                            if (chip.gameObject.name == need)
                            {
                                if (mjgTypeMyNum < 1)
                                {
                                    idgi = false;
                                    break;
                                }
                                mjgTypeMyNum--;
                            }
                        }

                        if (!idgi)
                        {
                            selChip = chip;
                            break;
                        }

                        idgi = false;
                    }
                }
                else
                {
                    bTakeFrom = false;
                }

                // If no hand tile qualifies, selChip stays null, and Swapping logs and moves
                // nothing.
                if (bTakeFrom)
                {
                    Swapping(selChip, findshape, checkWall);
                }

                numChipTo = GetNumChip(toMy, needChipStr, GlobalData.MAHJONG_TYPE.No);
                killNumCicle--;
                if (killNumCicle <= 0)
                    break;
            }
        }

        // Whatever checkWall did, no tile now in the hand stays in the draw order.
        Shape[] shapes = toMy.GetComponentsInChildren<Shape>();
        foreach (var item in shapes)
        {
            int pos = GetPosInWallList(item);
            if (pos != -1)
            {
                _wallList.RemoveAt(pos);
            }
        }
    }

    /// <summary>
    /// Index of the tile in the draw order, matched by ident, or -1.
    /// </summary>
    int GetPosInWallList(Shape chip)
    {
        int posWall = -1;
        int idWall = 0;
        foreach (var item in _wallList)
        {
            if (item.ident == chip.ident)
            {
                posWall = idWall;
                break;
            }
            idWall++;
        }
        return posWall;
    }

    #endregion
}
