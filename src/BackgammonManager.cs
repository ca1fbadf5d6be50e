/*
 * Runs a two-player backgammon table in a Long or Short variant, drawing checkers on either a 3D
 * board or a 2D board and keeping it in step with a game server through HTTP form posts. Start
 * picks an entry path from enterStatus: a new game through InitGameData, a guest view through
 * RunGuest, history replay through InitAsPlayer, or restore through ReloadGame. With no
 * MainManager it builds a local offline board instead. WaitAnswer polls do_wait with the last seen
 * lid, and ReadHod applies each record it gets back: game start, scores, new dice, passes and
 * checker moves. Local input from GameLateUpdate selects a checker, asks the server for legal
 * target columns through ViewHints, and TryDoStep posts the move through MakeStep before
 * MoveToStep animates it. Shared flags gate input while requests and animations are running:
 * _line, _waitingStep, bNeedDropDices and GlobalData.game_3d_click.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using System;

public class BackgammonManager : BaseGame
{
    /// <summary>
    /// Start maps Long to server game id 8 and Short to 7. Short also changes the starting layout
    /// in CreateShapes and moves collider 25 in StartGame. In ReadHod, Short treats column 26 as a
    /// column that can hold checkers of both colors.
    /// </summary>
    public enum BackgammonType
    {
        Long,
        Short,
    }

    /// <summary>
    /// Set in Awake; if more than one manager wakes, the last one to do so is the one kept here.
    /// </summary>
    public static BackgammonManager Instance { get; private set; }

    /// <summary>
    /// GUI camera found by the "Camera2D" tag; ShowNumCheckers uses it as the target space when it
    /// projects board positions onto its info labels.
    /// </summary>
    private Camera _cameraGui2D = null;

    public BackgammonType _type = BackgammonType.Long;

    public GameObject _DescPrefab;
    public GameObject _prefabDicePos01;
    public GameObject _prefabDicePos02;
    public List<Shape> _figures;
    public GameObject _Desc2dPrefab;
    public List<Shape> _figures2d;
    public Material mWhite;
    public Material mWhiteToon;
    public Material mBlack;
    public Material mBlackToon;
    public Material matDice01;
    public Material matDice02;
    /// <summary>
    /// Records which die material was greyed out last: 0 means none, 1 the first die, 2 the second.
    /// A move record flagged "n" in ReadHod reads it to turn that die white again and to step this
    /// value back.
    /// </summary>
    private byte matLastDice = 0;
    public Material matDescSelNormal;
    public Material matDescDouble;
    public GameObject prefabDiceParent;
    public GameObject prefabDice;
    private GameObject dice01Parent;
    private GameObject dice02Parent;
    /// <summary>
    /// Holds the two 3D dice, which Dices creates once. Index 0 uses matDice01 and index 1 uses
    /// matDice02; RollDices and the dice animation controls drive them.
    /// </summary>
    public Dice[] _dices = new Dice[2];
    private Transform _tpDicePos01;
    private Transform _tpDicePos02;
    /// <summary>
    /// Dice values as the server sent them, read in ReadHod and LoadState and shown by SetDices.
    /// ReadHod also uses them to work out which die a move used, and FindShortStep, FindFarStep and
    /// DrawHints use them to compute target columns.
    /// </summary>
    public int dice01WillRes = 0;
    public int dice02WillRes = 0;
    /// <summary>
    /// Set when new dice values arrive and cleared by SetDices once they are shown. While it is
    /// set, ControlWeb will not select checkers, a click on a die shows the roll, and MoveToStep
    /// plays the opponent's roll before animating the move.
    /// </summary>
    private bool bNeedDropDices = false;
    /// <summary>
    /// ViewHints polls this flag and sends no request until it is true. SetDices sets it after a
    /// short delay through CanViewHints, and ReadHod clears it whenever a new turn starts, so hints
    /// never appear before the roll is shown.
    /// </summary>
    private bool _canViewHints = false;
    /// <summary>
    /// Plays the dice roll animation. StartGame and Dices give it the drop markers, the dice
    /// parents and the dice objects, and several entry paths set its b2Dor3D flag from _showAs2D.
    /// </summary>
    public DiceAnimControls _diceAnimControls;
    /// <summary>
    /// When true, ReadHod shows a new roll as soon as the turn passes to this client. When false,
    /// it shows the throw button instead. RestartGame loads the value from the ZarAuto preference.
    /// </summary>
    public bool animAutoZars = false;

    private GameObject _desc = null;
    private GameObject _desc2D = null;
    /// <summary>
    /// Everything this class instantiates is added here: boards, dice, drop markers and checkers.
    /// ClearGameDataEndExit destroys them all.
    /// </summary>
    private List<GameObject> _allObjects = null;

    /// <summary>
    /// The move being built. Selection and the FindShape overloads set cellFrom. SelectCell,
    /// GetCellUnderShape, FindShortStep, FindFarStep and PutShapeToCell set cellTo. MakeStep sends
    /// the two cells' _x column numbers.
    /// </summary>
    private STEP _newStep = new STEP();
    /// <summary>
    /// The checker that is selected and highlighted, or null. CancelSelection restores its material
    /// or its "sel" marker and sets the field back to null.
    /// </summary>
    private Shape _selFigure = null;

    /// <summary>
    /// Drag phase used by ControlWeb. 0 means idle, 1 means the checker follows the pointer (Update
    /// moves it), and 2 means a dragged move was accepted. Both the replies in MakeStep and the
    /// move records in ReadHod set it back to 0.
    /// </summary>
    private byte _bDragFigure = 0;
    /// <summary>
    /// Counter that gives each newly created Shape the next ident value. SelectShape compares
    /// idents and MoveToStep uses them for RemoveShape. The field is a byte, so the count wraps to
    /// 0 after 255; each new board adds 30.
    /// </summary>
    private byte _identMax = 0;

    /// <summary>
    /// This client's checker color. It is No for a guest, which makes every own-color test fail, so
    /// a guest can never select a checker.
    /// </summary>
    private GlobalData.FIGURE_COLOR _myColor = GlobalData.FIGURE_COLOR.White;

    // ------------------------------
    private bool _zara01Twice = false;
    /// <summary>
    /// With doubles, these three flags count the moves ReadHod has matched. The first matching move
    /// sets _zara01Twice, the second sets _zara02Twice and greys die 1, the third sets
    /// _zarasTwice03, and the fourth greys die 2. A new roll clears all three.
    /// </summary>
    private bool _zara02Twice = false;
    private bool _zarasTwice03 = false;

    /// <summary>
    /// When true, ShowZars shows the flat 2D dice and hides the 3D ones. RestartGame loads the
    /// value from the Zar2D3D preference on the first game.
    /// </summary>
    public bool _show2dZaras = false;

    /// <summary>
    /// Second set of dice, scaled by 1.4. They show the result as a fixed face through SetResult2D
    /// rather than by a roll.
    /// </summary>
    private GameObject dice01Parent_2D;
    private GameObject dice02Parent_2D;
    private Dice _dice01_2D;
    private Dice _dice02_2D;

    /// <summary>
    /// Two pairs of fixed positions for the 2D dice: the 0101/0102 pair and the 0201/0202 pair.
    /// SetDices and ShowZars pick a pair from both the receiving player and _showAs2D.
    /// </summary>
    private readonly Vector3 _pos2D0101 = new Vector3(694.19f, 178.7491f, -913.4258f);
    private readonly Vector3 _pos2D0102 = new Vector3(694.432f, 178.7491f, -913.4258f);
    private readonly Vector3 _pos2D0201 = new Vector3(692.813f, 178.749f, -913.426f);
    private readonly Vector3 _pos2D0202 = new Vector3(693.038f, 178.749f, -913.426f);

    private MainManager _mManager = null;
    /// <summary>
    /// Game type sent as api_2 in every request. Start overwrites it from _type: 8 for Long, 7 for
    /// Short.
    /// </summary>
    private int _id = 8;
    /// <summary>
    /// Server match id, sent as gid by MakeStep, ViewHints and WaitAnswer. ReadAllSteps instead
    /// reads GlobalData.game_ss_idnt directly.
    /// </summary>
    private int _idMatch = 0;
    /// <summary>
    /// Keeps the polling and retry loops in MakeStep, ViewHints and WaitAnswer running. EndGame
    /// clears it, and each loop stops at its next check.
    /// </summary>
    private bool _playing = true;
    /// <summary>
    /// This client's seat: 1 plays white and 2 plays black. RunGuest sets it to -1. The seat
    /// chooses the camera side, the dice drop point and which records count as own moves.
    /// </summary>
    public int _currPlayer = (int)GlobalData.FIGURE_COLOR.White;
    /// <summary>
    /// Turn gate for local input: 1 lets ControlMobile, ControlWeb and TryDoStep act, and 2 blocks
    /// them while the opponent or the server has the move.
    /// </summary>
    private byte _line = 0;
    /// <summary>
    /// Next player as given in the fourth field of the last record read. It decides who gets the
    /// turn at the end of ReadHod and whether the cancel button is shown.
    /// </summary>
    private int _nextPlayer = 0;
    /// <summary>
    /// Id of the last record applied. WaitAnswer and ReadAllSteps send it as lid, and ReadHod drops
    /// any record whose id is not larger.
    /// </summary>
    private int _lid = 0;
    /// <summary>
    /// The last do_wait body WaitAnswer processed. If the same text comes back again, WaitAnswer
    /// does not parse it a second time.
    /// </summary>
    private string _lastStep = string.Empty;
    /// <summary>
    /// Six labels that show the checker count of columns holding more than five checkers.
    /// ShowNumCheckers fills and hides them.
    /// </summary>
    private Transform[] _trInfo;
    private Transform trBtnThowDice;
    private Transform trBtnCansel;
    private Transform trNardsClaim;
    /// <summary>
    /// Opening roll state: 0 before the first start_game, 1 while the opening roll sequence runs,
    /// and 2 after it ends.
    /// </summary>
    private int fistClaim = 0;
    /// <summary>
    /// Two score labels on the avatars. RestartGame swaps which avatar feeds which label when this
    /// client plays black on mobile.
    /// </summary>
    private UILabel[] txtCount;
    /// <summary>
    /// True while ViewHints is still retrying; ControlWeb does not start another hint request
    /// meanwhile.
    /// </summary>
    private bool _hinting = false;
    private readonly List<int> _hints = new List<int>(); // id фишки попадающих в результат
    private RaycastHit hInfo = new RaycastHit();
    private int layerMask;
    /// <summary>
    /// Earliest Time.time at which a hover raycast or the next click may be handled. Each handled
    /// action pushes it 0.2 to 0.3 s ahead, which debounces repeated input.
    /// </summary>
    private float _nextTimerHit = 1f;
    private Vector3 _vOldPos = Vector3.zero;
    /// <summary>
    /// OnClicking sets this flag and OnDragging clears it. ControlWeb reads it as "a click is
    /// pending" and clears it once the click is handled.
    /// </summary>
    private bool _bClickDown = false;
    private bool _bDragging = false;
    /// <summary>
    /// Throttles repeat hint requests: while a checker is selected but no hints have arrived, a new
    /// request is allowed only every 1.5 s.
    /// </summary>
    private float timerCansel = 1f;
    /// <summary>
    /// True while a move animation or the start_game sequence runs. GameLateUpdate, OnClicking and
    /// OnDragging ignore input while it is set, and WaitAnswer waits before applying the next
    /// record.
    /// </summary>
    private bool _waitingStep = false;

    /// <summary>
    /// Counts RestartGame calls. The first start_game skips the 2 s delay, and the dice preferences
    /// are read only when this reaches 1.
    /// </summary>
    private byte _numGames = 0;

    private void Awake()
    {
        // Publishes this manager as the static Instance when the object wakes.
        Instance = this;
    }

    /// <summary>
    /// Hides the throw dice button, the cancel button and the opening roll panel. It then
    /// re-activates both board cameras and unloads unused assets.
    /// </summary>
    protected override void DestroyData()
    {
        if (trBtnThowDice != null) trBtnThowDice.gameObject.SetActive(false);
        if (trBtnCansel != null) trBtnCansel.gameObject.SetActive(false);
        if (trNardsClaim != null) trNardsClaim.gameObject.SetActive(false);
        if (_camera != null) _camera.gameObject.SetActive(true);
        if (_camera2d != null) _camera2d.gameObject.SetActive(true);

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// History entry. It picks a color by comparing GlobalData.playerId with the white player's id,
    /// sets up the GUI for two players and builds a fresh board. It then resets _lid to 0 and
    /// replays the whole record list from the server through ReadAllSteps.
    /// </summary>
    private void InitAsPlayer()
    {
        // _strStartState is a '|'-separated list. Its first field is a comma list whose element 1
        // is the id of the player who plays white.
        string[] strData = _strStartState.Split('|');
        string[] plList = strData[0].Split(',');
        int wPl = System.Convert.ToInt32(plList[1]);

        if (GlobalData.playerId == wPl)
        {
            _currPlayer = 1;
            _myColor = GlobalData.FIGURE_COLOR.White;
        }
        else
        {
            _currPlayer = 2;
            _myColor = GlobalData.FIGURE_COLOR.Black;
        }

        _gGUI.SetMySelf(1, 2);
        for (int i = 1; i < 3; ++i)
        {
            _gGUI.GetUserInfo(i);
        }
        _gGUI.HideLeftAvas(2);
        SetAvasPos(1, 2);
        _gGUI.InitCounts(2);
        _gGUI.ChangeTipOnExit();

        StartGame();
        CreateShapes();
        SetViewCamera();
        _diceAnimControls.b2Dor3D = _showAs2D;
        // With lid 0 the server is asked for every record, and ReadHod accepts each one because
        // each record id is above 0.
        _lid = 0;
        GlobalData.game_3d_click = false;

        StartCoroutine(ReadAllSteps());
    }

    /// <summary>
    /// Sends one do_wait request with lid 0. On success it stores the body in _strStartState and
    /// hands it to StepByStep. On error it only logs, with no retry.
    /// </summary>
    private IEnumerator ReadAllSteps()
    {
        WWWForm form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", _id);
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
    /// Выполнение всех ходов (используется только при просмотре истории еще не открытых игр)
    /// </summary>
    /// <returns></returns>
    private IEnumerator StepByStep()
    {
        // Records are separated by newlines. Each one starts its own ReadHod coroutine, 1.5 s
        // after the previous one. After a start_game record it waits 1.6 s more, so the opening
        // sequence has time to finish before the next move starts.
        yield return new WaitForSeconds(1f);
        string[] strList = _strStartState.Split('\n');
        foreach (string hod in strList)
        {
            StartCoroutine(ReadHod(hod));
            yield return new WaitForSeconds(1.5f);
            if (hod.Contains("start_game")) yield return new WaitForSeconds(1.6f);
        }
    }

    /// <summary>
    /// Инициализация игры как гость
    /// </summary>
    private void RunGuest()
    {
        // Guest entry. The No color and seat -1 keep every own-color and own-seat check false, so
        // the guest only watches. The state string carries the player count, the scores, the board
        // and the next player, and WaitAnswer then keeps the view current.
        _myColor = GlobalData.FIGURE_COLOR.No;
        GlobalData.game_3d_click = false;
        _idMatch = GlobalData.game_ss_idnt;
        _currPlayer = -1;
        _gGUI.ChangeTipOnExit();

        string[] strData = _strStartState.Split('|');
        string[] plList = strData[0].Split(',');
        // Element 0 of the player list is the player count. It drives the user info and avatar
        // calls, while SetNumPlayers is always given 2.
        int numPlayers = System.Convert.ToInt32(plList[0]);

        _gGUI.SetNumPlayers(2);

        _gGUI.SetMySelf(1, 2);
        for (int i = 1; i < numPlayers + 1; ++i)
        {
            _gGUI.GetUserInfo(i);
        }
        _gGUI.HideLeftAvas(numPlayers);
        StartGame();
        SetViewCamera();
        if (_showAs2D) _desc2D.SetActive(true);
        else _desc.SetActive(true);

        _diceAnimControls.b2Dor3D = _showAs2D;
        // Заполним счета
        string[] counts = strData[3].Split(';');
        // Turns the ';'-separated score field into the comma form InitCounts expects. For example,
        // "4;7" becomes "4,7", and a single entry gets no comma.
        string strCount = string.Empty;
        for(int i = 0; i<counts.Length; ++i)
        {
            strCount += counts[i];
            strCount += i < counts.Length-1 ? "," : string.Empty;
        }
        _gGUI.InitCounts(numPlayers, strCount);

        LoadState(_strStartState);
        // The last entry of the player list is the seat that moves next.
        int nextPlayer = System.Convert.ToInt32(plList[plList.Length - 1]);
        SendNextPlToGUI(nextPlayer);
        _playing = true;
        StartCoroutine(WaitAnswer(1f));
    }

    /// <summary>
    /// Загрузка состояния поля
    /// </summary>
    /// <param name="strState"></param>
    private void LoadState(string strState)
    {
        // Field 2 is the record id to continue polling from. Field 4 holds one entry per column,
        // separated by ';'; the entry's index is the column number. Each entry is a comma list: if
        // its first item is "w" the checkers are white, otherwise black, and the item count is the
        // number of checkers. Field 5 holds the two dice.
        string[] strData = strState.Split('|');
        _lid = System.Convert.ToInt32(strData[2]);
        string[] strPlaces = strData[4].Split(';');
        int numColumn = 0;
        foreach(string str in strPlaces)
        {
            string[] strShapes = str.Split(',');            
            // An empty entry splits to one empty string and places nothing, but the column index
            // still advances. For example, if the third entry is "w,w,w", column 2 gets three
            // white checkers.
            if (strShapes[0].Length > 0)
            {
                GlobalData.FIGURE_COLOR color = strShapes[0] == "w" ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
                if (_showAs2D) CreatShapes2D(color, numColumn, strShapes.Length);
                else CreatShapes(color, numColumn, strShapes.Length);
            }
            ++numColumn;
        }

        string[] strZars = strData[5].Split(',');
        dice01WillRes = System.Convert.ToInt32(strZars[0]);
        dice02WillRes = System.Convert.ToInt32(strZars[1]);
        // Shows the stored dice at once. For a guest the seat is -1, which SetDices treats like
        // seat 2.
        SetDices(dice01WillRes, dice02WillRes, _currPlayer);
    }

    /// <summary>
    /// Restore entry. It works like the history path but compares with _mManager._myId and stores
    /// the seat in GlobalData. It rebuilds the board from the saved state and opens input right
    /// away if this client moves next, then starts polling.
    /// </summary>
    private void ReloadGame()
    {
        string[] strData = _strStartState.Split('|');
        string[] plList = strData[0].Split(',');
        int wPl = System.Convert.ToInt32(plList[1]);

        if (_mManager._myId == wPl)
        {
            _currPlayer = 1;
            _myColor = GlobalData.FIGURE_COLOR.White;
        }
        else
        {
            _currPlayer = 2;
            _myColor = GlobalData.FIGURE_COLOR.Black;
        }

        _idMatch = GlobalData.game_ss_idnt;
        GlobalData.game_u = _currPlayer;
        GlobalData.game_numPls = 2;
        _gGUI.SetNumPlayers(2);

        _gGUI.SetMySelf(_currPlayer, 2);
        // Asks for user info for the entries from index 1 up to the one just before the last,
        // which holds the next player.
        for (int i = 1; i < plList.Length - 1; ++i)
        {
            _gGUI.GetUserInfo(i);
        }
        _gGUI.HideLeftAvas(2);
        SetAvasPos(_currPlayer, 2);

        // Заполним счета
        string[] counts = strData[3].Split(';');
        string strCount = string.Empty;
        for (int i = 0; i < counts.Length; ++i)
        {
            strCount += counts[i];
            strCount += i < counts.Length - 1 ? "," : string.Empty;
        }
        _gGUI.InitCounts(2, strCount);

        StartGame();
        SetViewCamera();
        if (_showAs2D) _desc2D.SetActive(true);
        else _desc.SetActive(true);

        LoadState(_strStartState);
        int nextPlayer = System.Convert.ToInt32(plList[plList.Length - 1]);
        SendNextPlToGUI(nextPlayer);
        // When this client moves next, input opens and the click and drag state is cleared, so a
        // stale click is not handled as a move.
        if (nextPlayer == _currPlayer)
        {
            _line = 1;
            _bClickDown = false;
            _bDragFigure = 0;
        }
        _playing = true;
        GlobalData.game_3d_click = true;
        // Marks the session as a normal player from here on, so later checks of isPlayer and
        // isGuest treat it as one.
        enterStatus = ENTER_STATUS.Player;
        StartCoroutine(WaitAnswer(1f));
    }

    private IEnumerator InitGameData(float waitTime)
    {
        // New game entry. After waitTime it posts init. A reply of three characters or fewer is
        // ignored; otherwise it is split on ';' into a seat word and a match id.
        yield return new WaitForSeconds(waitTime);
        WWWForm form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", _id);
        form.AddField("func", "init");
        form.AddField("hash", _mManager.GetHash());
        WWW wwwData = new WWW(GlobalData.URL, form);
        yield return wwwData;
        Debug.Log("InitGameData");
        if (!string.IsNullOrEmpty(wwwData.error)) _mManager.AddLogs("init: " + wwwData.error);
        else if (wwwData.text.Length > 3)
        {
            string[] date = wwwData.text.Split(';');
            _mManager.AddLogs("init: " + wwwData.text);
            // White starts with _line 1 and a pending roll, so the opening turn belongs to white.
            // Black starts locked. Any other word leaves the default seat but still continues.
            if (date[0] == "white")
            {
                _currPlayer = 1;
                _line = 1;
                bNeedDropDices = true;
                _myColor = GlobalData.FIGURE_COLOR.White;
            }
            else if (date[0] == "black")
            {
                _currPlayer = 2;
                _line = 2;
                _myColor = GlobalData.FIGURE_COLOR.Black;
            }

            // The match id is also stored in GlobalData, together with the game type and seat, for
            // the rest of the client.
            _idMatch = System.Convert.ToInt32(date[1]);
            GlobalData.game_ss_type = _id;
            GlobalData.game_ss_idnt = _idMatch;
            GlobalData.game_u = _currPlayer;
            GlobalData.game_numPls = 2;
            // Board clicks stay off until the start_game record and RestartGame turn them back on.
            GlobalData.game_3d_click = false;

            _showAs2D = GlobalData.showAs2D;
            _diceAnimControls.b2Dor3D = _showAs2D;

            fistClaim = 0;
            _playing = true;
            // Polling starts before the GUI fills in; the start_game record that polling brings
            // back is what builds the checkers.
            StartCoroutine(WaitAnswer(1f));

            GameObject goGui = GameObject.FindGameObjectWithTag("GUI");
            if (goGui != null)
            {
                // Заполним данные пользователей
                GameGuiBase gameGui = goGui.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
                gameGui.SetMySelf(_currPlayer, 2);
                for (int i = 1; i < 3; ++i)
                {
                    gameGui.GetUserInfo(i);
                }
                gameGui.InitCounts(2);
                gameGui.HideLeftAvas(2);
            }
            wwwData.Dispose();
        }
    }

    /// <summary>
    /// Сделать ход
    /// </summary>
    /// <param name="strStep"></param>
    /// <returns></returns>
    private IEnumerator MakeStep(string strStep)
    {
        // Input is locked before the request goes out, so no second move can be sent while the
        // server has not yet answered.
        _line = 2;
        // An empty strStep sends the built move as "from,to" column numbers. For example, a
        // checker moved from column 13 to 9 sends "13,9". Any other text, such as "n_a" from
        // StepCansel, is sent unchanged.
        string strHod = strStep.Length == 0 ? (_newStep.cellFrom._x).ToString() + "," + (_newStep.cellTo._x).ToString() : strStep;
        GlobalData.game_3d_click = false;
        bool bNa = false;
        // Retries once a second until a non-empty reply arrives or _playing is cleared. A network
        // error also retries.
        while(_playing)
        {
            WWWForm form = new WWWForm();
            form.AddField("api", "games");
            form.AddField("api_2", _id);
            form.AddField("func", "do_hod");
            form.AddField("hash", _mManager.GetHash());
            form.AddField("gid", _idMatch);
            form.AddField("hod", strHod);
            WWW wwwData = new WWW(GlobalData.URL, form);
            yield return wwwData;
            _mManager.AddLogs(strHod);
            if (!string.IsNullOrEmpty(wwwData.error))
            {
                _mManager.AddLogs("do_hod error: " + wwwData.error);
                wwwData.Dispose();
            }
            else if (wwwData.text.Length > 0)
            {
                // "ok" accepts the move. For "n_a" it also hands the turn back locally. The
                // checker lists themselves change only when the move record comes back through
                // ReadHod.
                if (wwwData.text == "ok")
                {
                    if (strStep == "n_a")
                    {
                        _line = 1;
                        bNa = true;
                    }
                }
                else
                {
                    // Any other reply rejects the move: input reopens and the step and the
                    // selection are dropped. The checker may already have been animated by the
                    // caller.
                    _line = 1;
                    _bDragFigure = 0;
                    ClearSteps();
                    CancelSelection();
                }
                _mManager.AddLogs("do_hod: " + wwwData.text);
                wwwData.Dispose();
                yield return new WaitForSeconds(1f);
                break;
            }
            yield return new WaitForSeconds(1f);
        }
        // Clicks come back on unless a pass was just sent or the session only watches.
        if (!bNa && !isGuest && !isPlayer) GlobalData.game_3d_click = true;
    }

    /// <summary>
    /// Подсвечивает все возможные варианты для выбранной фишки
    /// </summary>
    /// <param name="oldCell"></param>
    /// <returns></returns>
    private IEnumerator ViewHints(int oldCell)
    {
        // Needs a selected checker and a source cell; otherwise it ends at once. For that reason,
        // SetMyHod's call with no selection ends immediately.
        if (_selFigure == null || _newStep.cellFrom == null || _mManager == null) yield break;
        // The source column is read once here, so a later change of selection does not alter a
        // request that is already running.
        int fromPos = _newStep.cellFrom._x;        

        // Waits in 0.5 s steps until SetDices has shown the roll and CanViewHints has run.
        while (!_canViewHints)
        {
            yield return new WaitForSeconds(0.5f);
        }

        _hinting = true;
        // Posts do_view with the source column. The reply is a comma list of reachable columns;
        // for example, "5,9," gives hints 5 and 9, and the empty last piece is skipped. A reply of
        // "-" means no move. Any other reply of one character or less retries after 1 s.
        while (_playing)
        {
            WWWForm form = new WWWForm();
            form.AddField("api", "games");
            form.AddField("api_2", _id);
            form.AddField("func", "do_view");
            form.AddField("hash", _mManager.GetHash());
            form.AddField("gid", _idMatch);
            form.AddField("hod", fromPos);
            WWW wwwData = new WWW(GlobalData.URL, form);
            yield return wwwData;            
            // The old highlights are switched off and the list cleared before every reply is
            // parsed, including error replies.
            DrawHints(false);
            _hints.Clear();
            if (!string.IsNullOrEmpty(wwwData.error))
            {
                _mManager.AddLogs("ViewHints: " + wwwData.error);
                wwwData.Dispose();
            }
            else
            {
                if (wwwData.text.Length > 1)
                {
                    _mManager.AddLogs("ViewHints: " + wwwData.text);
                    string[] strData = wwwData.text.Split(',');
                    foreach (string str in strData)
                    {
                        if (str.Length > 0) _hints.Add(int.Parse(str));
                    }
                    // oldCell is the column a dragged checker left. Adding it makes dropping the
                    // checker back there a valid target.
                    if (oldCell != -1) _hints.Add(oldCell);
                    DrawHints(true);
                    wwwData.Dispose();
                    _hinting = false;
                    break;
                }
                else if(wwwData.text == "-")
                {
                    // With no legal move, only the origin column is kept and nothing is drawn.
                    if (oldCell != -1) _hints.Add(oldCell);
                    wwwData.Dispose();
                    _hinting = false;
                    break;
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Получить список изменений
    /// </summary>
    /// <param name="waitTime"></param>
    /// <returns></returns>
    private IEnumerator WaitAnswer(float waitTime)
    {
        // Each round waits waitTime, then posts do_wait with the latest lid.
        while (_playing)
        {
            yield return new WaitForSeconds(waitTime);
            WWWForm form = new WWWForm();
            form.AddField("api", "games");
            form.AddField("api_2", _id);
            form.AddField("func", "do_wait");
            form.AddField("hash", _mManager.GetHash());
            form.AddField("gid", _idMatch);
            form.AddField("lid", _lid);
            WWW wwwData = new WWW(GlobalData.URL, form);
            yield return wwwData;
            if (!string.IsNullOrEmpty(wwwData.error))
            {
                _mManager.AddLogs("do_wait: " + wwwData.error);
            }
            else if (wwwData.text.Length > 3 && wwwData.text != _lastStep)
            {
                // The body may hold several records separated by newlines. Each starts a ReadHod
                // one second after the last, then waits in 0.25 s steps until a board exists and
                // no move animation is running, so the records play in order.
                _lastStep = wwwData.text;
                _mManager.AddLogs("do_wait=" + wwwData.text);
                string[] strList = _lastStep.Split('\n');
                foreach (string str in strList)
                {
                    StartCoroutine(ReadHod(str));
                    yield return new WaitForSeconds(1f);
                    // Нужно дождаться конца показа анимации перемещения шашки
                    GameObject desc = _showAs2D ? _desc2D : _desc;
                    while (desc == null || _waitingStep)
                    {
                        yield return new WaitForSeconds(0.25f);
                    }
                }
                wwwData.Dispose();
            }
        }
    }

    /// <summary>
    /// Чтение хода
    /// </summary>
    /// <param name="strData"></param>
    /// <returns></returns>
    private IEnumerator ReadHod(string strData)
    {
        // A record is ';'-separated into four fields: record id, player number (0 for server
        // messages), payload, and next player. A record whose id is not above _lid has already
        // been applied and is dropped, so polls that overlap do not apply it twice.
        string[] answer = strData.Split(';');
        int getLid = System.Convert.ToInt32(answer[0]);
        if (getLid <= _lid) yield break;
        
        _lid = getLid;

        int numPlayer = System.Convert.ToInt32(answer[1]);
        _nextPlayer = System.Convert.ToInt32(answer[3]);
        // The GUI is told who moves next for every record, server messages included.
        SendNextPlToGUI(_nextPlayer);
        // A server message's payload is a comma list whose first item is a command word or the
        // first die.
        if (numPlayer == 0)
        {
            string[] strHod = answer[2].Split(',');

            // start_game resets the board through RestartGame. Only on the first game does it then
            // play the opening roll, in which each side throws one die and the message says that
            // the higher number moves first. _waitingStep stays set until the sequence ends.
            if (strHod[0] == "start_game")
            {
                _waitingStep = true;
                // No delay on the first game or for a history viewer. Otherwise it waits 2 s
                // before the board is reset.
                yield return new WaitForSeconds(_numGames == 0 || isPlayer ? 0f : 2f);

                RestartGame(_nextPlayer);

                yield return new WaitForSeconds(1f);

                if (fistClaim == 0)
                {
                    fistClaim = 1;
                    trNardsClaim.GetComponent<ControlElement>().Show("Первый ходит тот, у кого\n число больше!", false);
                    yield return new WaitForSeconds(2f);
                    dice01WillRes = System.Convert.ToInt32(strHod[1]);
                    dice02WillRes = System.Convert.ToInt32(strHod[2]);
                    // Items 1 and 2 are the opening dice for seats 1 and 2; both branches give die
                    // 1 to seat 1 and die 2 to seat 2.
                    if (_currPlayer == 1) _diceAnimControls.PlayAnim(dice01WillRes, _currPlayer, dice02WillRes, 2); 
                    else _diceAnimControls.PlayAnim(dice01WillRes, 1, dice02WillRes, _currPlayer); 
                    _dice01_2D.SetResult2D(dice01WillRes);
                    _dice02_2D.SetResult2D(dice02WillRes);

                    SoundManager.Instance.PlaySound(_gGUI.clips[13]);
                    yield return new WaitForSeconds(1.4f);
                    // White starts when die 1 is higher and black when die 2 is higher. For
                    // example, "start_game,5,3" seen as white goes to the first branch. A tie
                    // falls to the else branch.
                    if (_currPlayer == 1 && dice01WillRes > dice02WillRes || _currPlayer == 2 && dice01WillRes < dice02WillRes)
                    {
                        trNardsClaim.GetComponent<ControlElement>().Show("Вы ходите первые!", false);
                        SetMyHod(true);
                    }
                    else
                    {
                        trNardsClaim.GetComponent<ControlElement>().Show("Ходит ваш противник!", false);
                        SetMyHod(false);
                        yield return new WaitForSeconds(1f);
                    }
                    fistClaim = 2;
                    _waitingStep = false;
                }
                else if (fistClaim == 2)
                {
                    _waitingStep = false;
                }
                yield break;
            }
            // Score updates. Item 1 holds the scores joined by '-'; for example, "3-5" becomes
            // "3,5". chet goes to SendToGuiChet, and chet_end goes to GameStatusCounts.
            if(strHod[0] == "chet" || strHod[0] == "chet_end")
            {
                string[] counts = strHod[1].Split('-');
                string strCount = string.Empty;
                for (int i = 0; i < counts.Length; ++i)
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
            {
                // End of match. Item 1 is the result code for the GUI, and every item from index 2
                // on is the prize text for player 1, 2 and so on. Dice and turn state are left
                // unchanged.
                if(strHod[0] == "end_game")
                {
                    int result = System.Convert.ToInt32(strHod[1]);
                    _gGUI.GameStatusShow(result);

                    for(int i = 2; i< strHod.Length; ++i)
                    {
                        _gGUI.PrizesSet(i-1, 2, strHod[i]);
                    }
                    yield break;
                }
                // Any other server message must start with a number, and then it is a new roll:
                // items 0 and 1 are the two dice. The doubles counters reset, both dice turn white
                // again, the cancel button hides, and the roll is marked as not yet shown.
                if (!GlobalData.IsNumber(strHod[0])) yield break;
                dice01WillRes = System.Convert.ToInt32(strHod[0]);
                dice02WillRes = System.Convert.ToInt32(strHod[1]);
                bNeedDropDices = true;
                _zara01Twice = _zara02Twice = _zarasTwice03 = false;
                matDice01.SetColor("_Color", Color.white);
                matDice02.SetColor("_Color", Color.white);
                matLastDice = 0;
                trBtnCansel.gameObject.SetActive(false);
            }
        }
        else if ("n_a" == answer[2])
        {
            // A pass by a player clears the selection and the hints and tells the GUI who passed.
            CancelSelection();
            DrawHints(false);
            SendToGuiPass(numPlayer);
        }
        else
        {
            // Сделали ход
            ClearSelect();
            string[] strHod = answer[2].Split(',');
            // Добавили счет
            if(answer[2].Contains("|"))
            {
                // The score suffix is written straight to the labels, and the move is then
                // re-parsed from the part before '|'.
                string[] parts = answer[2].Split('|');
                string[] strCounts = parts[1].Split(',');
                txtCount[0].text = strCounts[0];
                txtCount[1].text = strCounts[1];
                strHod = parts[0].Split(',');
            }

            int colFrom = System.Convert.ToInt32(strHod[0]);
            int colTo = System.Convert.ToInt32(strHod[1]);
            // A third item "n" sets n_a. Then no die is greyed; the one greyed last turns white
            // again.
            bool n_a = strHod.Length > 2 && strHod[2] == "n" ? true : false;
            GlobalData.FIGURE_COLOR color = GlobalData.FIGURE_COLOR.No;

            // In Long the top checker of the source column moves, whatever its color.
            if (_type == BackgammonType.Long)
            {
                _selFigure = FindShape(colFrom);
            }
            else if (_type == BackgammonType.Short)
            {
                // Делаем выбор фигуры для хода
                if (colFrom == 26)
                {
                    // взяли фигуру с бара
                    if (n_a)
                    {
                        // Column 26 in Short can hold both colors, so the mover's color must be
                        // chosen. Normally it is this client's color when the record's player is
                        // this seat and the opposite color otherwise. With n_a the choice is
                        // reversed.
                        if (numPlayer == _currPlayer)
                        {
                            color = _myColor == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.Black : GlobalData.FIGURE_COLOR.White;
                        }
                        else
                        {
                            color = _myColor;
                        }
                    }
                    else if (numPlayer == _currPlayer)
                    {
                        color = _myColor;
                    }
                    else
                    {
                        color = _myColor == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.Black : GlobalData.FIGURE_COLOR.White;
                    }

                    // This search also highlights the found checker and sets _newStep.cellFrom.
                    _selFigure = FindShape(colFrom, color);
                }
                else if (colTo == 26)
                {
                    // кладем на бар
                    _selFigure = FindShape(colFrom, isGuest ? (numPlayer == 1 ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black) : numPlayer == _currPlayer ? _myColor : _myColor == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.Black : GlobalData.FIGURE_COLOR.White);
                }
                else
                {
                    // Any other Short move takes the top checker of the source column.
                    _selFigure = FindShape(colFrom);
                }
            }
            // The mover's color, used to find where the checker lands: this client's color for its
            // own seat and the opposite otherwise. For a guest, player 1 is white and player 2 is
            // black.
            color = numPlayer == _currPlayer ? _myColor : _myColor == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.Black : GlobalData.FIGURE_COLOR.White;
            if (isGuest) color = numPlayer == 1 ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            // The landing slot is the first empty one in the target column, or one whose bottom
            // checker has the other color. cellFrom was already set by FindShape above.
            _newStep.cellTo = PutShapeToCell(_newStep.cellFrom, colTo, color);

            if (_selFigure != null)
            {
                string log = "from=" + colFrom + " to=" + colTo + " findShape=" + _selFigure.ident;
                Debug.Log(log);
                _mManager.AddLogs(log);
            }

            if (n_a)
            {
                // Turns the last greyed die white again and steps matLastDice back. If die 2 was
                // greyed, the value becomes 1, so another "n" move then restores die 1.
                if (matLastDice == 1)
                {
                    matDice01.SetColor("_Color", Color.white);
                    matLastDice = 0;
                }
                else if (matLastDice == 2)
                {
                    matDice02.SetColor("_Color", Color.white);
                    matLastDice = 1;
                }
            }
            else
            {
                // Делаем оценку какой зар использован
                int summ = colFrom + colTo;
                int diff = colFrom - colTo;
                if (diff < 0) diff *= -1;
                // Works out which die a move used. Both the sum and the absolute difference of the
                // two column numbers are tested against each die. For example, with dice 4 and 2 a
                // move from 13 to 9 has difference 4, so die 1 turns grey and matLastDice becomes
                // 1.
                bool bTwice = dice01WillRes == dice02WillRes ? true : false;
                // The value that counts as using both dice: for a plain roll it is the sum, and
                // for doubles four times the die. For example, dice 4 and 2 with a move from 13 to
                // 7 has difference 6, so both dice turn grey.
                int summDices = bTwice ? (dice01WillRes + dice01WillRes) * 2 : dice01WillRes + dice02WillRes;
                // For doubles, the first matching move only sets _zara01Twice, and no die turns
                // grey yet.
                if ((!bTwice && (summ == dice01WillRes || diff == dice01WillRes)) || (bTwice && !_zara01Twice && (summ == dice01WillRes || diff == dice01WillRes)))
                {
                    if (bTwice && !_zara01Twice)
                    {
                        _zara01Twice = true;
                    }
                    else
                    {
                        matLastDice = 1;
                        matDice01.SetColor("_Color", Color.gray);
                    }
                }
                else if ((!bTwice && (summ == dice02WillRes || diff == dice02WillRes)) || (bTwice && !_zara02Twice && (summ == dice02WillRes || diff == dice02WillRes)))
                {
                    // For doubles, the second move greys die 1. For a plain roll, a move matching
                    // die 2 greys die 2.
                    if (bTwice && !_zara02Twice)
                    {
                        _zara02Twice = true;
                        matLastDice = 1;
                        matDice01.SetColor("_Color", Color.gray);
                    }
                    else
                    {
                        matLastDice = 2;
                        matDice02.SetColor("_Color", Color.gray);
                    }
                }
                else if (bTwice && _zara02Twice)
                {
                    if (!_zarasTwice03)
                    {
                        _zarasTwice03 = true;
                    }
                    else
                    {
                        matLastDice = 2;
                        matDice02.SetColor("_Color", Color.gray);
                    }
                }
                else if (summ == summDices || diff == summDices)
                {
                    matDice01.SetColor("_Color", Color.gray);
                    matDice02.SetColor("_Color", Color.gray);
                }
            }
            // In 3D, a checker taken back with an "n" record from column 0 or 25 is turned flat
            // again, undoing the 90 degree tilt MoveToStep gives checkers placed there.
            if (!_showAs2D && n_a && _selFigure != null)
            {
                if (_newStep.cellFrom._x == 25 || _newStep.cellFrom._x == 0)
                {
                    iTween.RotateTo(_selFigure.gameObject, iTween.Hash("x", 0, "delay", 0.18f, "time", 0.5f));
                }
            }
            // Двигаем фишку
            MoveToStep(_newStep, _selFigure, numPlayer, false, true);
            _bDragFigure = 0;

            // The crowded column labels are refreshed after the move starts.
            StartCoroutine(ShowNumCheckers(0.2f));

            // The cancel button appears when this client keeps the move after its own move and is
            // a normal player.
            if(_nextPlayer == _currPlayer && !n_a && !isGuest && !isPlayer) trBtnCansel.gameObject.SetActive(true);
        }

        // The roll is shown here in two cases: a pending roll meets a move by the opponent, or a
        // server message hands the turn to the opponent. In the second case numPlayer is 0, which
        // SetDices turns into the opponent's seat.
        if ((bNeedDropDices && numPlayer != 0 && numPlayer != _currPlayer) || (numPlayer == 0 && _nextPlayer != _currPlayer))
        {
            SetDices(dice01WillRes, dice02WillRes, numPlayer);
        }

        // Turn handoff. If the next player is this client, input opens, and a pending roll is
        // either shown at once (auto dice) or waits for the throw button. Otherwise input is
        // locked and the cancel button hides.
        if (_nextPlayer == 1)
        {
            if (_myColor == GlobalData.FIGURE_COLOR.White)
            {
                _line = 1;
                if (bNeedDropDices && !isPlayer && !isGuest)
                {
                    _canViewHints = false;
                    if (animAutoZars)
                    {
                        SetDices(dice01WillRes, dice02WillRes, _currPlayer);
                    }
                    else
                    {
                        if(!isGuest && !isPlayer) trBtnThowDice.gameObject.SetActive(true);
                    }
                }
            }
            else if (_myColor == GlobalData.FIGURE_COLOR.Black)
            {
                _line = 2;
                _canViewHints = false;
                trBtnCansel.gameObject.SetActive(false);
            }
        }
        else if (_nextPlayer == 2)
        {
            if (_myColor == GlobalData.FIGURE_COLOR.Black)
            {
                _line = 1;
                if (bNeedDropDices && !isPlayer && !isGuest)
                {
                    _canViewHints = false;
                    if (animAutoZars)
                    {                      
                        SetDices(dice01WillRes, dice02WillRes, _currPlayer);
                    }
                    else
                    {
                        if (!isGuest && !isPlayer) trBtnThowDice.gameObject.SetActive(true);
                    } 
                }
            }
            else if (_myColor == GlobalData.FIGURE_COLOR.White)
            {
                _line = 2;
                _canViewHints = false;
                trBtnCansel.gameObject.SetActive(false);
            }
        }
    }

    private void Start()
    {
        // Finds the MainManager and the game GUI by tag and registers this game with the GUI.
        GameObject goMain = GameObject.FindGameObjectWithTag("MainManager");
        if (goMain != null) _mManager = goMain.GetComponent<MainManager>();

        if (_gGUI == null)
        {
            GameObject goGui = GameObject.FindGameObjectWithTag("GUI");
            _gGUI = goGui.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
        }
        _gGUI._currGame = this;

        _allObjects = new List<GameObject>();

        // Game type id used by every request: 8 for Long and 7 for Short.
        _id = (int)_type == (int)BackgammonType.Long ? 8 : 7;
        // Raycasts for clicks, hover and drops only hit colliders on the Default layer.
        layerMask = 1 << LayerMask.NameToLayer("Default");

        // Looks up the buttons, the six info labels named txtInfo_01 to txtInfo_06, the opening
        // roll panel and the score labels. On mobile the score labels come from avatars 03 and 04,
        // otherwise from 01 and 02.
        GameObject panelGames = GameObject.FindGameObjectWithTag("panelGames");
        if (panelGames != null)
        {
            trBtnThowDice = panelGames.transform.FindChild("btnThrowDice");
            trBtnCansel = panelGames.transform.FindChild("btnNadrsCansel");
            _trInfo = new Transform[6];
            for (int i = 1; i < 7; ++i)
            {
                _trInfo[i - 1] = panelGames.transform.FindChild("txtInfo_0" + i);
            }
            trNardsClaim = panelGames.transform.FindChild("NardsClaim");
            txtCount = new UILabel[2];
            if (GlobalData.IsMobile)
            {
                txtCount[0] = _gGUI.trAva_03.FindChild("txtCount").GetComponent<UILabel>();
                txtCount[1] = _gGUI.trAva_04.FindChild("txtCount").GetComponent<UILabel>();
            }
            else
            {
                txtCount[0] = _gGUI.trAva_01.FindChild("txtCount").GetComponent<UILabel>();
                txtCount[1] = _gGUI.trAva_02.FindChild("txtCount").GetComponent<UILabel>();
            }
        }

        _lastScreenSize = new Vector2(Screen.width, Screen.height);

        if (GlobalData.IsMobile)
        {
            GameObject goBackgroundCamera = GameObject.FindGameObjectWithTag("BackgroundCamera");
            if (goBackgroundCamera != null)
            {
                BackTextureGUI backTextureGUI = goBackgroundCamera.transform.FindChild("backTexture").GetComponent<BackTextureGUI>();
                backTextureGUI.SetTexture(1);
                goBackgroundCamera.GetComponent<Camera>().enabled = true;
            }
        }

        // Offline mode with no MainManager: the board is built at once, input opens, and there is
        // no server. TryDoStep then accepts any ready move, and a click on a die rolls through
        // OnClickDices.
        if (_mManager == null)
        {
            _line = 1;
            _myColor = _currPlayer == 1 ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;

            StartGame();
            GlobalData.game_3d_click = true;
            CreateShapes();
            SetViewCamera();
            StartCoroutine(ShowNumCheckers(0.6f));
            SetAvasPos(_currPlayer, 2);

            _diceAnimControls.b2Dor3D = _showAs2D;

            GameObject goGui = GameObject.FindGameObjectWithTag("GUI");
            if(goGui != null) goGui.transform.FindChild("GameGUI").GetComponent<GameGuiBase>().HideLeftAvas(0);

            if(GlobalData.IsMobile) trBtnThowDice.gameObject.SetActive(true);

            if (panelGames != null)
            {
                _trInfo = new Transform[6];
                for (int i = 1; i < 7; ++i)
                {
                    _trInfo[i - 1] = panelGames.transform.FindChild("txtInfo_0" + i);
                }
            }

            HidePreloader();
            return;
        }
        else if (_mManager != null)
        {
            // With a MainManager, the start path depends on enterStatus: a new player's game, a
            // guest view, history replay or restore.
            if (enterStatus == ENTER_STATUS.Player)
                StartCoroutine(InitGameData(1f));
            else if (enterStatus == ENTER_STATUS.Guest)
                RunGuest();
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
    /// Destroys every object this class created and hides the six count labels. It also clears both
    /// score labels.
    /// </summary>
    public override void ClearGameDataEndExit(bool bGoToMenu)
    {
        foreach (GameObject obj in _allObjects)
        {
            Destroy(obj);
        }
        _allObjects.Clear();
        for (int i = 1; i < 7; ++i)
        {
            _trInfo[i - 1].gameObject.SetActive(false);
        }
        txtCount[0].text = string.Empty;
        txtCount[1].text = string.Empty;
    }

    /// <summary>
    /// Clearing _playing stops the polling and retry loops at their next check, but a request that
    /// is already in flight still completes. The background camera is switched off.
    /// </summary>
    public override void EndGame()
    {
        _playing = false;
        _mManager.EndGame();
        // Скроем задний план
        GameObject goBackgroundCamera = GameObject.FindGameObjectWithTag("BackgroundCamera");
        if (goBackgroundCamera != null)
        {
            Camera cam = goBackgroundCamera.GetComponent<Camera>();
            cam.enabled = false;
        }
    }

    /// <summary>
    /// This game always has two players.
    /// </summary>
    public override int GetNumPlsyer()
    {
        return 2;
    }

    /// <summary>
    /// Called for every start_game record. It counts games, turns both dice white, empties and
    /// rebuilds the checkers, sets the camera and gives out the turn. On the first game it also
    /// reads the dice preferences.
    /// </summary>
    private void RestartGame(int nextPl)
    {
        ++_numGames;
        matDice01.SetColor("_Color", Color.white);
        matDice02.SetColor("_Color", Color.white);
        StartGame();
        CreateShapes();
        SetViewCamera();
        SetMyHod(nextPl == _currPlayer);
        if (GlobalData.IsMobile && _myColor == GlobalData.FIGURE_COLOR.Black)
        {
            // On mobile when playing black, the two score labels are taken from the other avatars
            // in swapped order.
            txtCount[1] = _gGUI.trAva_03.transform.FindChild("txtCount").GetComponent<UILabel>();
            txtCount[0] = _gGUI.trAva_04.transform.FindChild("txtCount").GetComponent<UILabel>();
        }
        foreach (UILabel lbl in txtCount) lbl.text = string.Empty;
        // A guest's wait ends here. A player's wait ends at the end of the start_game branch in
        // ReadHod.
        if (isGuest) _waitingStep = false;
        GlobalData.game_3d_click = true;
        trBtnCansel.gameObject.SetActive(false);
        StartCoroutine(ShowNumCheckers(0.5f));
        if (_numGames == 1)
        {
            int n2d3d = 0;
            // The Zar2D3D preference: a non-zero value switches to the 2D dice. ZarAuto with value
            // 1 turns on auto dice. The same variable holds each read value in turn.
            if (PlayerConf.Instance != null && PlayerConf.Instance.GetParam(ref n2d3d, PlayerConf.SaveConf.Zar2D3D))
            {
                _show2dZaras = (n2d3d == 0) ? false : true;
                if (_show2dZaras)
                    ShowZars();
            }

            if (PlayerConf.Instance != null && PlayerConf.Instance.GetParam(ref n2d3d, PlayerConf.SaveConf.ZarAuto))
            {
                animAutoZars = n2d3d == 1 ? true : false;
            }
        }
    }

    /// <summary>
    /// Gives or takes the turn for this client. When it gives the turn, normal players see the
    /// throw button. The hint request ends at once unless a checker is already selected.
    /// </summary>
    private void SetMyHod(bool isMy)
    {
        if (isMy)
        {
            _line = 1;
            if(!isGuest && !isPlayer) trBtnThowDice.gameObject.SetActive(true);
            StartCoroutine(ViewHints(-1));
        }
        else
        {
            _line = 2;
            trBtnThowDice.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Запуск игры
    /// </summary>
    public override void StartGame()
    {
        // Each board is created only once and then reused. In Short, collider 25 is moved to the
        // height of collider 0.
        if (_desc == null && _DescPrefab != null)
        {
            _desc = (GameObject)Instantiate(_DescPrefab);
            if (_desc != null)
            {
                _desc.name = "DescBackgammon";
                _desc.SetActive(false);
                _allObjects.Add(_desc);
                if (_type == BackgammonType.Short)
                {
                    Transform _trComplete = _desc.transform.FindChild("Colliders").FindChild("0");
                    Transform _tr25 = _desc.transform.FindChild("Colliders").FindChild("25");
                    _tr25.localPosition = new Vector3(0.505f, _trComplete.localPosition.y, 0.058f);
                }
            }
        }

        if (_desc2D == null)
        {
            _desc2D = (GameObject)Instantiate(_Desc2dPrefab);
            if (_desc2D != null)
            {
                _desc2D.name = "Desc2d";
                _desc2D.SetActive(false);
                _allObjects.Add(_desc2D);
                if (_type == BackgammonType.Short)
                {
                    Transform _tr25 = _desc2D.transform.FindChild("Colliders").FindChild("25");
                    _tr25.localPosition = GlobalData.IsMobile ? new Vector3(15.35f, 8.76f, _tr25.localPosition.z): new Vector3(11.79f, 9.7f, 0f);
                    // In the 2D Short board for black, the click quad of column 0 is turned off.
                    // This depends on _myColor at the moment the board is first created.
                    if (_myColor == GlobalData.FIGURE_COLOR.Black)
                    {
                        Transform _tr0 = _desc2D.transform.FindChild("Colliders").FindChild("0");
                        _tr0.FindChild("Quad").GetComponent<BoxCollider>().enabled = false;
                    }
                }
            }
        }

        if (_desc2D != null)
        {
            // Every board has 27 columns (0 to 26) with 15 slots each. All checkers in them are
            // destroyed and the cell lists emptied, so each call starts from an empty board.
            for (int i = 0; i < 27; ++i)
            {
                Transform _trC2 = _desc2D.transform.FindChild("Colliders").FindChild(i.ToString());
                for (int j = 0; j < 15; ++j)
                {
                    Transform _trCh2 = _trC2.FindChild(j.ToString());
                    Cell _cl2 = _trCh2.gameObject.GetComponent<Cell>();
                    foreach (Shape sh in _cl2._shapes) Destroy(sh.gameObject);
                    _cl2._shapes.Clear();
                }
            }
        }

        if (_desc != null)
        {
            for (int i = 0; i < 27; ++i)
            {
                Transform _trC = _desc.transform.FindChild("Colliders").FindChild(i.ToString());
                for (int j = 0; j < 15; ++j)
                {
                    Transform _trCh = _trC.FindChild(j.ToString());
                    Cell _cl = _trCh.gameObject.GetComponent<Cell>();
                    foreach (Shape sh in _cl._shapes) Destroy(sh.gameObject);
                    _cl._shapes.Clear();
                }
            }
        }
        
        // Cameras are found by tag the first time they are needed.
        if (_camera == null) _camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        if (_camera2d == null) _camera2d = GameObject.FindGameObjectWithTag("GameCamera2D").GetComponent<Camera>();

        if(_cameraGui2D == null)
        {
            GameObject m2DCamera = GameObject.FindGameObjectWithTag("Camera2D");
            if (m2DCamera != null)
            {
                _cameraGui2D = m2DCamera.GetComponent<Camera>();
            }
        }

        // The two drop markers are made once, but their world positions are reset on every call.
        if (_tpDicePos01 == null)
        {
            _tpDicePos01 = ((GameObject)Instantiate(_prefabDicePos01)).transform;
            _allObjects.Add(_tpDicePos01.gameObject);
        }
        if (_tpDicePos02 == null)
        {
            _tpDicePos02 = ((GameObject)Instantiate(_prefabDicePos02)).transform;
            _allObjects.Add(_tpDicePos02.gameObject);
        }
        // The dice animation controls receive the markers again, and then the dice are created or
        // reset.
        _tpDicePos01.position = new Vector3(693.8f, 179.08f, -913.47f);
        _tpDicePos02.position = new Vector3(693.5f, 179.08f, -913.489f);
        _diceAnimControls._tpDicePos01 = _tpDicePos01;
        _diceAnimControls._tpDicePos02 = _tpDicePos02;
        Dices();
        SetAvasPos(_currPlayer, 2);

    }

    public void ShowZars()
    {
        // Swaps which dice set is visible: the 2D dice show the current values at the pair
        // matching _showAs2D. The 3D dice, found by the dice1 and dice2 names set in Dices, lose
        // their renderer and collider.
        if (_show2dZaras)
        {
            dice01Parent_2D.SetActive(true);
            dice02Parent_2D.SetActive(true);

            dice01Parent_2D.transform.position = _showAs2D ? _pos2D0101 : _pos2D0201;
            dice02Parent_2D.transform.position = _showAs2D ? _pos2D0102 : _pos2D0202;
            _dice01_2D.SetResult2D(dice01WillRes);
            _dice02_2D.SetResult2D(dice02WillRes);
            dice01Parent.transform.FindChild("dice1").GetComponent<MeshRenderer>().enabled = false;
            dice01Parent.transform.FindChild("dice1").GetComponent<BoxCollider>().enabled = false;
            dice02Parent.transform.FindChild("dice2").GetComponent<MeshRenderer>().enabled = false;
            dice02Parent.transform.FindChild("dice2").GetComponent<BoxCollider>().enabled = false;
        }
        else
        {
            dice01Parent_2D.SetActive(false);
            dice02Parent_2D.SetActive(false);
            dice01Parent.transform.FindChild("dice1").GetComponent<MeshRenderer>().enabled = true;
            dice01Parent.transform.FindChild("dice1").GetComponent<BoxCollider>().enabled = true;
            dice02Parent.transform.FindChild("dice2").GetComponent<MeshRenderer>().enabled = true;
            dice02Parent.transform.FindChild("dice2").GetComponent<BoxCollider>().enabled = true;
        }
    }

    /// <summary>
    /// Создаем кости
    /// </summary>
    private void Dices()
    {
        // If the dice already exist, only their positions and rotations are reset. Otherwise two
        // 3D dice and two 2D dice are created from the same prefab.
        if (_dices[0] != null)
        {
            dice01Parent.transform.position = new Vector3(693.5427f, 178.7491f, GlobalData.IsMobile ? -913.54f : -913.4258f);
            dice01Parent.transform.eulerAngles = new Vector3(90f, 0f, 0f);
            dice02Parent.transform.position = new Vector3(693.5413f, 178.75f, -913.3171f);
            dice02Parent.transform.eulerAngles = new Vector3(90f, 0f, 0f);
            dice01Parent_2D.transform.eulerAngles = new Vector3(90f, 0f, 0f);
            _dice01_2D.transform.localEulerAngles = vZero;
            dice02Parent_2D.transform.eulerAngles = new Vector3(90f, 0f, 0f);
            _dice02_2D.transform.localEulerAngles = vZero;
            return;
        }
        dice01Parent = Instantiate(prefabDiceParent, Vector3.zero, Quaternion.identity) as GameObject;
        dice01Parent.name = "dice01Parent";
        _allObjects.Add(dice01Parent);
        Transform dice01 = dice01Parent.transform.FindChild("dice");

        dice01.GetComponent<Renderer>().sharedMaterial = matDice01;
        _dices[0] = dice01.GetComponent<Dice>();
        // The dice are kinematic and ignore gravity, so physics never moves them; only the
        // animation code does.
        _dices[0].GetComponent<Rigidbody>().useGravity = false;
        _dices[0].GetComponent<Rigidbody>().isKinematic = true;
        // ShowZars later finds the dice by these names under their parents.
        _dices[0].name = "dice1";
        // Both dice fall toward the marker of this client's seat: marker 1 for seat 1, marker 2
        // otherwise.
        _dices[0]._DropPoint = _currPlayer == 1 ? _tpDicePos01.position : _tpDicePos02.position;

        dice02Parent = Instantiate(prefabDiceParent, Vector3.zero, Quaternion.identity) as GameObject;
        dice02Parent.name = "dice02Parent";
        _allObjects.Add(dice02Parent);
        Transform dice02 = dice02Parent.transform.FindChild("dice");

        dice02.GetComponent<Renderer>().sharedMaterial = matDice02;
        _dices[1] = dice02.GetComponent<Dice>();
        _dices[1].GetComponent<Rigidbody>().useGravity = false;
        _dices[1].GetComponent<Rigidbody>().isKinematic = true;
        _dices[1].name = "dice2";
        _dices[1]._DropPoint = _currPlayer == 1 ? _tpDicePos01.position : _tpDicePos02.position;


        dice01Parent.transform.position = new Vector3(693.5427f, 178.7491f, GlobalData.IsMobile ? -913.54f : -913.4258f);
        dice01Parent.transform.eulerAngles = new Vector3(90f, 0f, 0f);
        dice02Parent.transform.position = new Vector3(693.5413f, 178.75f, -913.3171f);
        dice02Parent.transform.eulerAngles = new Vector3(90f, 0f, 0f);

        // The animation controls get both parents and both dice.
        _diceAnimControls.tr01Parent = dice01Parent.transform;
        _diceAnimControls._dice01 = _dices[0].gameObject;
        _diceAnimControls.tr02Parent = dice02Parent.transform;
        _diceAnimControls._dice02 = _dices[1].gameObject;
        // A 2D
        dice01Parent_2D = Instantiate(prefabDiceParent, Vector3.zero, Quaternion.identity) as GameObject;
        dice01Parent_2D.name = "dice01Parent_2D";
        _allObjects.Add(dice01Parent_2D);
        dice01Parent_2D.transform.localScale = new Vector3(1.4f, 1.4f, 1.4f);
        dice01Parent_2D.transform.eulerAngles = new Vector3(90f, 0f, 0f);
        Transform dice01_2D = dice01Parent_2D.transform.FindChild("dice");

        dice01_2D.GetComponent<Renderer>().sharedMaterial = matDice01;
        _dice01_2D = dice01_2D.GetComponent<Dice>();
        dice01_2D.GetComponent<Rigidbody>().isKinematic = true;
        dice01_2D.GetComponent<Rigidbody>().useGravity = false;
        // The 2D dice start hidden until ShowZars or the 2D dice preference shows them.
        dice01Parent_2D.SetActive(false);

        dice02Parent_2D = Instantiate(prefabDiceParent, Vector3.zero, Quaternion.identity) as GameObject;
        dice02Parent_2D.name = "dice02Parent_2D";
        _allObjects.Add(dice02Parent_2D);
        dice02Parent_2D.transform.localScale = new Vector3(1.4f, 1.4f, 1.4f);
        dice02Parent_2D.transform.eulerAngles = new Vector3(90f, 0f, 0f);
        Transform dice02_2D = dice02Parent_2D.transform.FindChild("dice");

        dice02_2D.GetComponent<Renderer>().sharedMaterial = matDice02;
        _dice02_2D = dice02_2D.GetComponent<Dice>();
        dice02_2D.GetComponent<Rigidbody>().isKinematic = true;
        dice02_2D.GetComponent<Rigidbody>().useGravity = false;
        dice02Parent_2D.SetActive(false);
    }

    /// <summary>
    /// Создаем 30 объектов
    /// </summary>
    private void CreateShapes()
    {
        // Long puts 15 checkers of each color on one column: white on 24 and black on 12. Short
        // spreads each color over four columns, 2+5+3+5 for black on 1, 12, 17 and 19, and 5+3+5+2
        // for white on 6, 8, 13 and 24.
        if (_showAs2D)
        {
            _desc2D.SetActive(true);
            if (_type == BackgammonType.Long)
            {
                CreatShapes2D(GlobalData.FIGURE_COLOR.White, 24);
                CreatShapes2D(GlobalData.FIGURE_COLOR.Black, 12);
            }
            else if (_type == BackgammonType.Short)
            {
                CreatShapes2D(GlobalData.FIGURE_COLOR.Black, 1, 2);
                CreatShapes2D(GlobalData.FIGURE_COLOR.White, 6, 5);
                CreatShapes2D(GlobalData.FIGURE_COLOR.White, 8, 3);
                CreatShapes2D(GlobalData.FIGURE_COLOR.Black, 12, 5);
                CreatShapes2D(GlobalData.FIGURE_COLOR.White, 13, 5);
                CreatShapes2D(GlobalData.FIGURE_COLOR.Black, 17, 3);
                CreatShapes2D(GlobalData.FIGURE_COLOR.Black, 19, 5);
                CreatShapes2D(GlobalData.FIGURE_COLOR.White, 24, 2);
            }
        }
        else
        {
            _desc.SetActive(true);
            if (_type == BackgammonType.Long)
            {
                CreatShapes(GlobalData.FIGURE_COLOR.White, 24);
                CreatShapes(GlobalData.FIGURE_COLOR.Black, 12);
            }
            else if (_type == BackgammonType.Short)
            {
                CreatShapes(GlobalData.FIGURE_COLOR.Black, 1, 2);
                CreatShapes(GlobalData.FIGURE_COLOR.White, 6, 5);
                CreatShapes(GlobalData.FIGURE_COLOR.White, 8, 3);
                CreatShapes(GlobalData.FIGURE_COLOR.Black, 12, 5);
                CreatShapes(GlobalData.FIGURE_COLOR.White, 13, 5);
                CreatShapes(GlobalData.FIGURE_COLOR.Black, 17, 3);
                CreatShapes(GlobalData.FIGURE_COLOR.Black, 19, 5);
                CreatShapes(GlobalData.FIGURE_COLOR.White, 24, 2);
            }
        }
    }

    /// <summary>
    /// Создаем фишки
    /// </summary>
    /// <param name="color"></param>
    /// <param name="numColumn"></param>
    /// <param name="amount"></param>
    private void CreatShapes2D(GlobalData.FIGURE_COLOR color, int numColumn, int amount)
    {
        // Places amount checkers into slots 0 upward of one column, so amount must not exceed the
        // column's 15 slots. Each checker gets the next ident, is added to its cell's list and is
        // parented to its slot. Prefab index 0 is white and 1 is black.
        Transform _trCol = _desc2D.transform.FindChild("Colliders").FindChild(numColumn.ToString());
        for (int i = 0; i < amount; ++i)
        {
            Transform _trCh = _trCol.FindChild(i.ToString());
            int bNum = color == GlobalData.FIGURE_COLOR.White ? 0 : 1;

            GameObject go = Instantiate(_figures2d[bNum].gameObject, Vector3.zero, _figures2d[bNum].transform.rotation) as GameObject;
            if (go != null)
            {
                Shape sh = go.GetComponent<Shape>();
                sh.ident = _identMax;
                ++_identMax;
                Cell cl = _trCh.GetComponent<Cell>();
                cl._shapes.Add(sh);
                sh.cellFrom = cl;
                go.transform.parent = _trCh;
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = new Vector3(_trCh.localPosition.x, 0f, _trCh.localPosition.z);
                _allObjects.Add(go);
            }
        }
    }

    private void CreatShapes2D(GlobalData.FIGURE_COLOR color, int num)
    {
        // A full stack: 15 checkers from slot 0.
        CreatShapes2D(color, num, 15);
    }

    private void CreatShapes(GlobalData.FIGURE_COLOR color, int numColumn, int amount)
    {
        // 3D version. With no checker prefab assigned it logs and places nothing.
        if (_figures.Count == 0)
        {
            Debug.Log("_figures.Count == 0");
            return;
        }
        Transform _trCol = _desc.transform.FindChild("Colliders").FindChild(numColumn.ToString());

        for (int i = 0; i < amount; ++i)
        {
            Transform _trCh = _trCol.FindChild(i.ToString());
            GameObject go = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
            if (go != null)
            {
                Shape sh = go.GetComponent<Shape>();
                // One prefab serves both colors; the material and _colorType decide which side the
                // checker belongs to.
                sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
                sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
                sh.ident = _identMax;
                ++_identMax;
                Cell cl = _trCh.GetComponent<Cell>();
                go.transform.parent = _trCh;
                cl._shapes.Add(sh);
                sh.cellFrom = cl;
                _allObjects.Add(go);
            }
        }
    }

    private void CreatShapes(GlobalData.FIGURE_COLOR color, int num)
    {
        // Does the same as CreatShapes(color, num, 15), written out once for each slot from 0 to
        // 14.
        if (_figures.Count == 0)
        {
            Debug.Log("_figures == 0");
            return;
        }
        Transform _trCol = _desc.transform.FindChild("Colliders").FindChild(num.ToString());
        Shape sh = null;
        // 1 -я фишка
        Transform _trCh = _trCol.FindChild("0");
        GameObject go = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
        if (go != null)
        {
            sh = go.GetComponent<Shape>();
            sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
            sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            sh.ident = _identMax;
            ++_identMax;
            Cell cl = _trCh.GetComponent<Cell>();
            go.transform.parent = _trCh;
            cl._shapes.Add(sh);
            sh.cellFrom = cl;
            _allObjects.Add(go);
        }
        // 2 -я фишка
        _trCh = _trCol.FindChild("1");
        GameObject go2 = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
        if (go2 != null)
        {
            sh = go2.GetComponent<Shape>();
            sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
            sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            sh.ident = _identMax;
            ++_identMax;
            Cell cl = _trCh.GetComponent<Cell>();
            go2.transform.parent = _trCh;
            cl._shapes.Add(sh);
            sh.cellFrom = cl;
            _allObjects.Add(go2);
        }
        // 3 -я фишка
        _trCh = _trCol.FindChild("2");
        GameObject go1 = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
        if (go1 != null)
        {
            sh = go1.GetComponent<Shape>();
            sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
            sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            sh.ident = _identMax;
            ++_identMax;
            Cell cl = _trCh.GetComponent<Cell>();
            go1.transform.parent = _trCh;
            cl._shapes.Add(sh);
            sh.cellFrom = cl;
            _allObjects.Add(go1);
        }
        // 4 -я фишка
        _trCh = _trCol.FindChild("3");
        GameObject go3 = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
        if (go3 != null)
        {
            sh = go3.GetComponent<Shape>();
            sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
            sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            sh.ident = _identMax;
            ++_identMax;
            Cell cl = _trCh.GetComponent<Cell>();
            go3.transform.parent = _trCh;
            cl._shapes.Add(sh);
            sh.cellFrom = cl;
            _allObjects.Add(go3);
        }
        // 5 -я фишка
        _trCh = _trCol.FindChild("4");
        GameObject go4 = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
        if (go4 != null)
        {
            sh = go4.GetComponent<Shape>();
            sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
            sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            sh.ident = _identMax;
            ++_identMax;
            Cell cl = _trCh.GetComponent<Cell>();
            go4.transform.parent = _trCh;
            cl._shapes.Add(sh);
            sh.cellFrom = cl;
            _allObjects.Add(go4);
        }
        // 6 -я фишка
        _trCh = _trCol.FindChild("5");
        GameObject go5 = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
        if (go5 != null)
        {
            sh = go5.GetComponent<Shape>();
            sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
            sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            sh.ident = _identMax;
            ++_identMax;
            Cell cl = _trCh.GetComponent<Cell>();
            go5.transform.parent = _trCh;
            cl._shapes.Add(sh);
            sh.cellFrom = cl;
            _allObjects.Add(go5);
        }
        // 7 -я фишка
        _trCh = _trCol.FindChild("6");
        GameObject go6 = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
        if (go6 != null)
        {
            sh = go6.GetComponent<Shape>();
            sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
            sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            sh.ident = _identMax;
            ++_identMax;
            Cell cl = _trCh.GetComponent<Cell>();
            go6.transform.parent = _trCh;
            cl._shapes.Add(sh);
            sh.cellFrom = cl;
            _allObjects.Add(go6);
        }
        // 8 -я фишка
        _trCh = _trCol.FindChild("7");
        GameObject go7 = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
        if (go7 != null)
        {
            sh = go7.GetComponent<Shape>();
            sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
            sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            sh.ident = _identMax;
            ++_identMax;
            Cell cl = _trCh.GetComponent<Cell>();
            go7.transform.parent = _trCh;
            cl._shapes.Add(sh);
            sh.cellFrom = cl;
            _allObjects.Add(go7);
        }
        // 9 -я фишка
        _trCh = _trCol.FindChild("8");
        GameObject go8 = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
        if (go8 != null)
        {
            sh = go8.GetComponent<Shape>();
            sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
            sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            sh.ident = _identMax;
            ++_identMax;
            Cell cl = _trCh.GetComponent<Cell>();
            go8.transform.parent = _trCh;
            cl._shapes.Add(sh);
            sh.cellFrom = cl;
            _allObjects.Add(go8);
        }
        // 10 -я фишка
        _trCh = _trCol.FindChild("9");
        GameObject go9 = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
        if (go9 != null)
        {
            sh = go9.GetComponent<Shape>();
            sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
            sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            sh.ident = _identMax;
            ++_identMax;
            Cell cl = _trCh.GetComponent<Cell>();
            go9.transform.parent = _trCh;
            cl._shapes.Add(sh);
            sh.cellFrom = cl;
            _allObjects.Add(go9);
        }
        // 11 -я фишка
        _trCh = _trCol.FindChild("10");
        GameObject go10 = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
        if (go10 != null)
        {
            sh = go10.GetComponent<Shape>();
            sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
            sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            sh.ident = _identMax;
            ++_identMax;
            Cell cl = _trCh.GetComponent<Cell>();
            go10.transform.parent = _trCh;
            cl._shapes.Add(sh);
            sh.cellFrom = cl;
            _allObjects.Add(go10);
        }
        // 12 -я фишка
        _trCh = _trCol.FindChild("11");
        GameObject go11 = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
        if (go11 != null)
        {
            sh = go11.GetComponent<Shape>();
            sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
            sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            sh.ident = _identMax;
            ++_identMax;
            Cell cl = _trCh.GetComponent<Cell>();
            go11.transform.parent = _trCh;
            cl._shapes.Add(sh);
            sh.cellFrom = cl;
            _allObjects.Add(go11);
        }
        // 13 -я фишка
        _trCh = _trCol.FindChild("12");
        GameObject go12 = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
        if (go12 != null)
        {
            sh = go12.GetComponent<Shape>();
            sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
            sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            sh.ident = _identMax;
            ++_identMax;
            Cell cl = _trCh.GetComponent<Cell>();
            go12.transform.parent = _trCh;
            cl._shapes.Add(sh);
            sh.cellFrom = cl;
            _allObjects.Add(go12);
        }
        // 14 -я фишка
        _trCh = _trCol.FindChild("13");
        GameObject go13 = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
        if (go13 != null)
        {
            sh = go13.GetComponent<Shape>();
            sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
            sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            sh.ident = _identMax;
            ++_identMax;
            Cell cl = _trCh.GetComponent<Cell>();
            go13.transform.parent = _trCh;
            cl._shapes.Add(sh);
            sh.cellFrom = cl;
            _allObjects.Add(go13);
        }
        // 15 -я фишка
        _trCh = _trCol.FindChild("14");
        GameObject go14 = Instantiate(_figures[0].gameObject, _trCh.position, Quaternion.identity) as GameObject;
        if (go14 != null)
        {
            sh = go14.GetComponent<Shape>();
            sh.trBody.GetComponent<MeshRenderer>().sharedMaterial = color == GlobalData.FIGURE_COLOR.White ? mWhite : mBlack;
            sh._colorType = color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
            sh.ident = _identMax;
            ++_identMax;
            Cell cl = _trCh.GetComponent<Cell>();
            go14.transform.parent = _trCh;
            cl._shapes.Add(sh);
            sh.cellFrom = cl;
            _allObjects.Add(go14);
        }
    }

    /// <summary>
    /// Установка камеры
    /// </summary>
    private void SetViewCamera()
    {
        // 2D
        if (_showAs2D)
        {
            // In 2D, the board is seen from straight above with an orthographic camera. Seat 2
            // turns it 180 degrees around the vertical axis so black's side faces the player; any
            // other seat uses the default view.
            _camera.gameObject.SetActive(false);
            _camera2d.gameObject.SetActive(true);
            _camera2d.orthographicSize = GlobalData.IsMobile ? 1.5f : 1.72f;
            if (_currPlayer == 2)
            {
                _camera2d.transform.position = new Vector3(693.57f, 184.3f, -913.5f);
                _camera2d.transform.rotation = Quaternion.Euler(90f, -180f, 0f);
            }
            else if(_currPlayer == 1 || isGuest || isPlayer)
            {
                _camera2d.transform.position = new Vector3(693.57f, 184.3f, -913.5f);
                _camera2d.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            }
        }
        else
        {
            // In 3D the camera uses perspective, and its position and angle depend on the seat and
            // the variant: seat 1 looks from one end and any other seat from the other.
            _camera.gameObject.SetActive(true);
            _camera.orthographic = false;
            _camera.fieldOfView = 38f;
            _camera2d.gameObject.SetActive(false);
            // Севвер
            if (_type == BackgammonType.Long)
            {
                if (_currPlayer == 1)
                {
                    _camera.transform.rotation = Quaternion.Euler(71f, -180f, 0f);
                    _camera.transform.position = new Vector3(693.5f, 183.4f, -911.7f);
                }
                else
                {
                    _camera.transform.rotation = Quaternion.Euler(71.89999f, 0f, 0f);
                    _camera.transform.position = new Vector3(693.5f, 183.4f, -915.15f);
                }
            }
            else
            {
                if (_currPlayer == 1)
                {
                    _camera.transform.rotation = Quaternion.Euler(71.89999f, 180f, 0f);
                    _camera.transform.position = new Vector3(693.5f, 183.4f, -911.8547f);
                }
                else
                {
                    _camera.transform.rotation = Quaternion.Euler(71.89999f, 0f, 0f);
                    _camera.transform.position = new Vector3(693.5f, 183.4f, -915.15f);
                }
            }
        }
    }

    public override void ResizeScene()
    {
        // After a resize, the labels are projected again without delay.
        StartCoroutine(ShowNumCheckers(0));
    }

    /// <summary>
    ///Отображения кол-ва фишек в ячейке
    /// </summary>
    /// <param name="delay"></param>
    /// <returns></returns>
    private IEnumerator ShowNumCheckers(float delay)
    {
        // After delay, each column from 1 to 24 holding more than five checkers gets the next of
        // the six labels. The label is placed over the column's slot 5, projected through the
        // board camera into the GUI camera. Labels left over are hidden.
        yield return new WaitForSeconds(delay);
        int numInfo = 0;
        for (int i = 1; i < 25; ++i)
        {
            GlobalData.FIGURE_COLOR col = GlobalData.FIGURE_COLOR.No;
            int numCheckers = GetNumCheckers(i, ref col);
            if (numCheckers > 5)
            {
                Vector3 pos3D = GetPosCheckers(i);
                _trInfo[numInfo].position = _showAs2D ? GlobalData.Get2dPos(_camera2d, pos3D, _cameraGui2D) : GlobalData.Get2dPos(_camera, pos3D, _cameraGui2D);
                // In 2D the label is nudged up or down depending on the seat, on mobile, and on
                // whether the column lies in the half below 13.
                if (_showAs2D)
                {
                    if (_currPlayer == 1)
                    {
                        if (GlobalData.IsMobile) _trInfo[numInfo].position += new Vector3(0f, i < 13 ? 0.02f : 0.03f, 0f);
                        else _trInfo[numInfo].position += new Vector3(0f, i < 13 ? -0.02f : 0.01f, 0f);
                    }
                    else
                    {
                        if (GlobalData.IsMobile) _trInfo[numInfo].position += new Vector3(0f, i > 12 ? -0.03f: 0f, 0f);
                        else _trInfo[numInfo].position += new Vector3(0f, i > 12 ? -0.01f : 0.02f, 0f);
                    }
                }
                // The label contrasts with the checkers: white text on black, black text
                // otherwise.
                _trInfo[numInfo].GetComponent<UILabel>().color = col == GlobalData.FIGURE_COLOR.Black ? Color.white : Color.black;
                _trInfo[numInfo].GetComponent<UILabel>().text = numCheckers.ToString();
                _trInfo[numInfo].gameObject.SetActive(true);
                ++numInfo;
            }
        }
        for (int i = numInfo; i < 6; ++i)
        {
            _trInfo[i].gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Получить кол-во фишек в ячейке
    /// </summary>
    /// <param name="numColum"></param>
    /// <param name="color"></param>
    /// <returns></returns>
    private int GetNumCheckers(int numColum, ref GlobalData.FIGURE_COLOR color)
    {
        // Counts the checkers in all 15 slots of a column on the board in use. The color comes
        // from the first checker in slot 0. An empty or missing column returns 0 with color No.
        if (_desc2D == null && _desc == null) return 0;
        int _num = 0;
        color = GlobalData.FIGURE_COLOR.No;
        Transform _trCol = null;
        if (_showAs2D && _desc2D != null)
        {
            _trCol = _desc2D.transform.FindChild("Colliders").FindChild(numColum.ToString());
        }
        else if(_desc != null)
        {
            _trCol = _desc.transform.FindChild("Colliders").FindChild(numColum.ToString());
        }
        if (_trCol == null) return 0;

        for (int i = 0; i < 15; ++i)
        {
            Transform _trCh = _trCol.FindChild(i.ToString());
            _num += _trCh.GetComponent<Cell>()._shapes.Count;
        }
        if (_num != 0)
            color = _trCol.FindChild("0").GetComponent<Cell>()._shapes[0]._colorType;
        return _num;
    }

    /// <summary>
    /// получить центральную ячейку
    /// </summary>
    /// <param name="numColum"></param>
    /// <returns></returns>
    private Vector3 GetPosCheckers(int numColum)
    {
        // Uses slot 5 as the point where the count label is placed.
        Transform _trCol = null;
        if (_showAs2D)
        {
            _trCol = _desc2D.transform.FindChild("Colliders").FindChild(numColum.ToString());
        }
        else
        {
            _trCol = _desc.transform.FindChild("Colliders").FindChild(numColum.ToString());
        }
        Vector3 _trPos = _trCol.FindChild("5").position;
        return _trPos;
    }

    public void OnClickDices()
    {
        // Offline click on a die: shows the current values as this client's roll.
        SetDices(dice01WillRes, dice02WillRes, _currPlayer);
    }

    public void RollDices()
    {
        // Both dice fly toward this seat's marker, 0.2 units apart, so they land side by side.
        Vector3 dropPoint = _currPlayer == 1 ? _tpDicePos01.position : _tpDicePos02.position;
        _dices[0].StartFly(dropPoint - new Vector3(0.2f, 0f, 0f), _currPlayer);
        _dices[1].StartFly(dropPoint + new Vector3(0.2f, 0f, 0f), _currPlayer);
    }

    public void SetDices(int result01, int result02, int toPl)
    {
        // Player 0 means "the opponent of this seat". For example, with _currPlayer 1 the dice go
        // to seat 2. Any value other than 1 uses the second position pair.
        if (toPl == 0) toPl = _currPlayer == 1 ? 2 : 1;

        if (toPl == 1)
        {
            dice01Parent_2D.transform.position = _showAs2D ? _pos2D0101 : _pos2D0201;
            dice02Parent_2D.transform.position = _showAs2D ? _pos2D0102 : _pos2D0202;
        }
        else
        {
            dice01Parent_2D.transform.position = _showAs2D ? _pos2D0201 : _pos2D0101;
            dice02Parent_2D.transform.position = _showAs2D ? _pos2D0202 : _pos2D0102;
        }

        _dice01_2D.SetResult2D(result01);
        _dice02_2D.SetResult2D(result02);

        // Plays the roll, hides the throw button and marks the roll as shown. Hints may appear 0.2
        // s later with 2D dice or 1.2 s later with 3D dice.
        _diceAnimControls.PlayAnim(result01, result02, toPl);
        if (trBtnThowDice != null) trBtnThowDice.gameObject.SetActive(false);
        bNeedDropDices = false;
        // Задержка подсветки доступных ходов
        StartCoroutine(CanViewHints(_show2dZaras ? 0.2f : 1.2f));

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlaySound(_gGUI.clips[13]);
        }
    }

    private IEnumerator CanViewHints(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        _canViewHints = true;
    }

    public void StepCansel()
    {
        // Sends a pass/cancel request and forgets the move source. The server answers with a
        // record that ReadHod turns into a move flagged "n".
        StartCoroutine(MakeStep("n_a"));
        _newStep.cellFrom = null;
        trBtnCansel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Last screen size seen. A change triggers a new placement of the count labels.
    /// </summary>
    Vector2 _lastScreenSize;
    public override void GameLateUpdate()
    {
        // No input while clicks are off or a move animation runs.
        if (!GlobalData.game_3d_click || _waitingStep) return;
        Vector2 screenSize = new Vector2(Screen.width, Screen.height);
        if (_lastScreenSize != screenSize)
        {
            _lastScreenSize = screenSize;
            StartCoroutine(ShowNumCheckers(0f));
        }
        if (GlobalData.IsMobile) ControlMobile();
        else ControlWeb();
    }

    private void ControlMobile()
    {
        // Touch input: only during this client's turn, and a held press is handled at most every
        // 0.3 s. The ray always comes from the 2D camera.
        if (_line != 1) return;
        bool bKey = Input.GetButton("Fire1");
        if (bKey && Time.time > _nextTimerHit)
        {
            Ray ray = _camera2d.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hInfo, 150, layerMask))
            {
                _nextTimerHit = Time.time + 0.3f;
                Shape shape = hInfo.collider.gameObject.GetComponent<Shape>();
                // 1. Проверить-если не выбрана фишка то выбрать
                // 2. Если выбрана проверит во какую ячейку кликнули если попали в ячейку с возможной позицией выбрать
                bool bFirstSelect = _selFigure == null || (_selFigure != null && _hints.Count == 0);
                bool bSelectCell = false;

                if (hInfo.collider.gameObject.name == "Quad" || (shape != null && shape.cellFrom != null))
                {
                    // The column number comes from the tapped checker's cell, or else from the
                    // name of the quad's parent column.
                    int numColumn = shape != null ? shape.cellFrom._x : int.Parse(hInfo.collider.gameObject.transform.parent.gameObject.name);
                    bool bCheckHint = _hints.Any(h => numColumn == h);
                    if (!bFirstSelect) bFirstSelect = bCheckHint ? false : true;
                    if (bCheckHint) bSelectCell = true;
                }

                // Checkers on columns 0 and 25 cannot be picked. Tapping another column changes
                // the selection and asks for new hints.
                if (bFirstSelect && shape != null && shape.cellFrom != null && shape.cellFrom._x != 0 && shape.cellFrom._x != 25)
                {
                    if ((_selFigure != null && _selFigure.cellFrom._x != shape.cellFrom._x) || _selFigure == null)
                    {
                        shape = SelectShape(shape);
                        if (shape != null) StartCoroutine(ViewHints(-1));
                    }
                }
                else if (bFirstSelect && hInfo.collider.gameObject.name == "Quad")
                {
                    // A tap on an empty part of a column picks this client's own checker there.
                    shape = FindShape(hInfo.collider.transform.parent.transform, _myColor);
                    if (shape != null && shape.cellFrom._x != 0 && shape.cellFrom._x != 25)
                    {
                        SelectShape(shape);
                        StartCoroutine(ViewHints(-1));
                    }
                    else
                    {
                        if (shape != null) shape._tr.FindChild("sel").gameObject.SetActive(false);
                        shape = null;
                        ClearSelect();
                    }
                }
                else if (hInfo.collider.gameObject.name == "Quad" && _selFigure != null)
                {
                    // A tap on a highlighted quad sets the target, and a target in the source
                    // column or no target clears the selection.
                    SelectCell(hInfo.collider.gameObject.transform.parent.gameObject.name, _myColor);
                    if ((_newStep.IsReady() && _newStep.cellTo._x == _newStep.cellFrom._x) || !_newStep.IsReady())
                    {
                        ClearSelect();
                        return;
                    }
                    bool bGoStep = TryDoStep();
                    if (bGoStep)
                    {
                        MoveToStep(_newStep, _selFigure, _currPlayer, true, false);
                    }
                    else
                    {
                        ClearSelect();
                    }
                }
                else if(bSelectCell && _selFigure != null && shape != null)
                {
                    // A tap on a checker standing in a highlighted column uses that checker's cell
                    // as the target.
                    _newStep.cellTo = shape.cellFrom;
                    if ((_newStep.IsReady() && _newStep.cellTo._x == _newStep.cellFrom._x))
                    {
                        ClearSelect();
                        return;
                    }
                    bool bGoStep = TryDoStep();
                    if (bGoStep)
                    {
                        MoveToStep(_newStep, _selFigure, _currPlayer, true, false);
                    }
                }
                else if (shape == null && _selFigure != null)
                {
                    ClearSelect();
                }
            }
            else if (_selFigure != null)
            {
                ClearSelect();
            }
        }
        // While a checker is selected but no hints have arrived, a new request is sent every 1.5
        // s.
        if (_selFigure != null && _hints.Count == 0 && Time.time > timerCansel)
        {
            StartCoroutine(ViewHints(-1));
            timerCansel = Time.time + 1.5f;
        }
    }

    private void ControlWeb()
    {
        // Одиночное нажатие
        if (_line == 1 && _bDragFigure == 0 && Input.GetButtonUp("Fire1"))
        {
            // Releasing the button over a die shows the pending roll online or rolls offline.
            Ray ray = _showAs2D ? _camera2d.ScreenPointToRay(Input.mousePosition) : _camera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hInfo, 150, layerMask))
            {
                Dice d = hInfo.collider.gameObject.GetComponent<Dice>();
                if (d != null)
                {
                    if (bNeedDropDices && _mManager != null) SetDices(dice01WillRes, dice02WillRes, _currPlayer);
                    else if (_mManager == null) OnClickDices();
                    _nextTimerHit = Time.time + 0.3f;
                    return;
                }
            }
        }
        // Одиночное перетаскивание
        if (_line == 1 && _bDragFigure == 0 && _bClickDown)
        {
            // A click reported through OnClicking: a die works as above. A click on this client's
            // checker selects the top checker of its column. If that column was already selected,
            // the larger die is tried as an instant move.
            Ray ray = _showAs2D ? _camera2d.ScreenPointToRay(Input.mousePosition) : _camera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hInfo, 150, layerMask))
            {
                Dice d = hInfo.collider.gameObject.GetComponent<Dice>();
                if (d != null)
                {
                    if (bNeedDropDices && _mManager != null) SetDices(dice01WillRes, dice02WillRes, _currPlayer);
                    else if (_mManager == null) OnClickDices();
                    _nextTimerHit = Time.time + 0.3f;
                    return;
                }
                Shape shape = hInfo.collider.gameObject.GetComponent<Shape>();
                if (!bNeedDropDices && shape != null)
                {
                    shape = SelectShape(shape);
                    // Second click on the selected column: FindFarStep looks for a slot at the
                    // larger die's distance, and TryDoStep sends the move.
                    if (_selFigure != null && shape != null && _selFigure.cellFrom._x == shape.cellFrom._x && FindFarStep(_selFigure) && TryDoStep())
                    {
                        MoveToStep(_newStep, _selFigure, _currPlayer, false, false);
                        _nextTimerHit = Time.time + 0.2f;
                        return;
                    }
                }
            }
            _bClickDown = false;
        }
            // Одиночное перетаскивание перемещение
        else if (_line == 1 && _bDragFigure == 0 && _hints.Count > 0 && _bDragging)
        {
            // Drag start. The checker is selected, hints are asked for with its column as a valid
            // drop-back target, and its position is saved for a snap-back.
            Ray ray = _showAs2D ? _camera2d.ScreenPointToRay(Input.mousePosition) : _camera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hInfo, 150, layerMask))
            {
                Shape shape = hInfo.collider.gameObject.GetComponent<Shape>();
                if (!bNeedDropDices && shape != null)
                {
                    _selFigure = SelectShape(shape);
                    if (_selFigure != null)
                    {
                        StartCoroutine(ViewHints(_selFigure.cellFrom._x));
                        _vOldPos = _selFigure._tr.localPosition;
                        // The collider is disabled so rays pass through the dragged checker to
                        // what lies below it. CancelSelection turns it back on.
                        _selFigure._tr.GetComponent<BoxCollider>().enabled = false;
                        _bDragFigure = 1;
                        _nextTimerHit = Time.time + 0.2f;
                    }
                }
            }
        }
            // Одиночное перетаскивание выбор назначения
        else if (_line == 1 && _bDragFigure == 1 && _hints.Count > 0 && _bClickDown && _selFigure != null)
        {
            // Drop. The target comes from the slot under the dragged checker, or from the quad
            // hit. No target, or the source column, snaps the checker back.
            Ray ray = _showAs2D ? _camera2d.ScreenPointToRay(Input.mousePosition) : _camera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hInfo, 150, layerMask))
            {
                Shape shape = hInfo.collider.gameObject.GetComponent<Shape>();
                if (shape != null)
                {
                    _newStep.cellTo = GetCellUnderShape(shape, _myColor);
                }
                else if (hInfo.collider.gameObject.name == "Quad")
                {
                    SelectCell(hInfo.collider.gameObject.transform.gameObject.transform.parent.gameObject.name, _myColor);
                }
                if ((_newStep.IsReady() && _newStep.cellTo._x == _newStep.cellFrom._x) || !_newStep.IsReady())
                {
                    if (_selFigure != null)
                    {
                        StartCoroutine(MoveToOldPos(_selFigure._tr));
                        _bDragFigure = 0;
                        _bClickDown = false;
                        _nextTimerHit = Time.time + 0.3f;
                        return;
                    }
                }
                
                // If the server rejects the move, the selection is cancelled. If it accepts, the
                // drag is marked as done.
                bool bGoStep = TryDoStep();
                if (bGoStep)
                {
                    MoveToStep(_newStep, _selFigure, _currPlayer, true, false);
                }
                if (!bGoStep && _bDragFigure != 1)
                {
                    FindShortStep(_selFigure);
                    bGoStep = TryDoStep();
                    if (bGoStep)
                    {
                        MoveToStep(_newStep, _selFigure, _currPlayer, true, false);
                    }
                }
                if (!bGoStep)
                {
                    _mManager.AddLogs("TryDoStep= false");
                    Debug.Log("TryDoStep= false");
                    CancelSelection();
                }
                else
                {
                    _bDragFigure = 2;
                    _bClickDown = false;
                    _nextTimerHit = Time.time + 0.3f;
                }
                return;
            }
        }

        // Смена фишки для хода
        if (!GlobalData.IsMobile && _bDragFigure == 1 && _selFigure != null && _hints.Count == 0 && !_hinting && Time.time > timerCansel)
        {
            // Drag in progress with no hints yet: a new hint request is sent every 1.5 s while
            // none is running.
            StartCoroutine(ViewHints(-1));
            timerCansel = Time.time + 1.5f;
        }
        
        // Hover selection: every 0.2 s while not dragging, pointing at a checker in a column other
        // than 0 or 25 selects that column during this client's turn and asks for hints. Pointing
        // at empty space clears the selection.
        bool bMoveButton = Time.time > _nextTimerHit ? true : false;
        if (bMoveButton && _bDragFigure == 0)
        {
            _nextTimerHit = Time.time + 0.2f;
            Ray ray = _showAs2D ? _camera2d.ScreenPointToRay(Input.mousePosition) : _camera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hInfo, 150, layerMask))
            {
                Shape shape = hInfo.collider.gameObject.GetComponent<Shape>();
                if (shape != null && !bNeedDropDices && shape.cellFrom != null && shape.cellFrom._x != 0 && shape.cellFrom._x != 25)
                {
                    if (_line == 1)
                    {
                        if ((_selFigure != null && _selFigure.cellFrom._x != shape.cellFrom._x) || _selFigure == null)
                        {
                            shape = SelectShape(shape);
                            if (shape != null) StartCoroutine(ViewHints(-1));
                        }
                    }
                }
                else if (shape == null && _selFigure != null)
                {
                    ClearSelect();
                }
            }
            else if (_selFigure != null)
            {
                ClearSelect();
            }
        }

        // бьем одиночным фишку
        if (_bDragFigure == 0 && Input.GetButtonUp("Fire2") && Time.time > _nextTimerHit && _line == 1)
        {
            // A right-button release on the selected column moves by the smaller die through
            // FindShortStep.
            Ray ray = _showAs2D ? _camera2d.ScreenPointToRay(Input.mousePosition) : _camera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hInfo, 150, layerMask))
            {
                Shape shape = hInfo.collider.gameObject.GetComponent<Shape>();
                if (shape != null && !bNeedDropDices && _selFigure != null && _selFigure.cellFrom._x == shape.cellFrom._x && FindShortStep(_selFigure))
                {
                    if (TryDoStep()) MoveToStep(_newStep, _selFigure, _currPlayer, false, false);
                    _nextTimerHit = Time.time + 0.2f;
                }
            }
        }
    }

    public void OnClicking()
    {
        // Sent by the input layer for a click; ignored while clicks are off or a move animation
        // runs.
        if (!GlobalData.game_3d_click || _waitingStep) return;
        _bClickDown = true;
        _bDragging = false;
    }

    public void OnDragging()
    {
        // Sent by the input layer for a drag; it replaces a pending click.
        if (!GlobalData.game_3d_click || _waitingStep) return;
        _bClickDown = false;
        _bDragging = true;
    }

    void Update()
    {
        // While dragging, the checker follows the pointer, clamped to the screen. In 3D it is
        // placed 4.7 units in front of the camera. In 2D the point is converted into the parent
        // slot's space and raised to y 0.5.
        if (_bDragFigure == 1 && _selFigure != null)
        {
            Vector3 curPos = Input.mousePosition;
            curPos.x = Mathf.Clamp(curPos.x, 0, Screen.width);
            curPos.y = Mathf.Clamp(curPos.y, 0, Screen.height);
            curPos.z = _showAs2D ? curPos.z : 4.7f;
            curPos = _showAs2D ? _camera2d.ScreenToWorldPoint(curPos) : _camera.ScreenToWorldPoint(curPos);
            if (_showAs2D)
            {
                curPos = _selFigure._tr.parent.InverseTransformPoint(curPos);
                curPos.y = 0.5f;
                _selFigure._tr.localPosition = curPos;
            }
            else
            {
                _selFigure._tr.position = curPos;
            }
        }
    }

    /// <summary>
    /// Проверить можно ли сделать ход
    /// </summary>
    /// <returns></returns>
    private bool TryDoStep()
    {
        // Needs a ready step, a selection and this client's turn. Online, the target column must
        // be one of the hints; then MakeStep posts the move and true returns at once so the caller
        // animates it, while the board lists change only when the record comes back. Offline any
        // ready step passes.
        bool _bReturn = false;
        if (_newStep.IsReady() && _selFigure != null && _line == 1)
        {
            bool bCheck = _hints.Any(h => h == _newStep.cellTo._x);
            Debug.Log("check: " + _newStep.cellTo._x + " try=" + bCheck);
            if (bCheck && _mManager != null)
            {
                _bReturn = true;
                StartCoroutine(MakeStep(string.Empty));
            }
            else if (_mManager == null)
            {
                _bReturn = true;
            }
        }
        return _bReturn;
    }

    /// <summary>
    /// Поиск ближнего хода
    /// </summary>
    /// <returns></returns>
    private bool FindShortStep(Shape shape)
    {
        // Target for the smaller die. A single hint is used as it is. Otherwise it takes a hint
        // equal to from−d, or any hint on column 0 or 25, and failing that a hint equal to from+d.
        // The first empty slot of that column becomes cellTo.
        bool bFind = false;
        string strID = string.Empty;
        if (_hints.Count == 1)
        {
            strID = _hints[0].ToString();
        }
        else
        {
            // Найдем меньший зар
            int d = dice01WillRes < dice02WillRes ? dice01WillRes : dice02WillRes;
            {
                int summ = _newStep.cellFrom._x - d;
                int summ2 = _newStep.cellFrom._x + d;
                // Black near the low end wraps past 24: from column 3 with a 5 the target is
                // 24−(5−3)=22.
                if (_myColor == GlobalData.FIGURE_COLOR.Black && _newStep.cellFrom._x < 7 && (d >= _newStep.cellFrom._x)) summ = 24 - (d - _newStep.cellFrom._x);
                // From column 26, both candidates are d for black and 25−d for white. For example,
                // white with a 4 aims at 21.
                if (_newStep.cellFrom._x == 26)
                {
                    summ = _myColor == GlobalData.FIGURE_COLOR.Black ? d : 25 - d;
                    summ2 = _myColor == GlobalData.FIGURE_COLOR.Black ? d : 25 - d;
                }

                foreach (int i in _hints)
                {
                    if (summ == i || i == 0 || i == 25)
                    {
                        strID = i.ToString();
                        break;
                    }
                }
                if (strID.Length == 0)
                {
                    foreach (int i in _hints)
                    {
                        if (summ2 == i)
                        {
                            strID = i.ToString();
                            break;
                        }
                    }
                }
            }
        }

        // Returns false when no hint matches or the chosen column has no empty slot; cellTo is
        // then unchanged.
        if (strID.Length > 0)
        {
            Transform _trCol = _showAs2D ? _desc2D.transform.FindChild("Colliders").FindChild(strID) : _desc.transform.FindChild("Colliders").FindChild(strID);
            for (int j = 0; j < 15; ++j)
            {
                Transform _trCh = _trCol.FindChild(j.ToString());
                Cell _cl = _trCh.gameObject.GetComponent<Cell>();
                if (_cl.empty)
                {
                    _newStep.cellTo = _cl;
                    bFind = true;
                    break;
                }
            }
        }

        return bFind;
    }

    /// <summary>
    /// Поиск дальнего хода
    /// </summary>
    /// <returns></returns>
    private bool FindFarStep(Shape shape)
    {
        // Same search as FindShortStep, but with the larger die. For example, with dice 2 and 5,
        // white on 13 first looks for hint 8 and then for hint 18.
        bool bFind = false;
        string strID = string.Empty;

        int d = dice01WillRes > dice02WillRes ? dice01WillRes : dice02WillRes;
        if (_hints.Count == 1)
        {
            strID = _hints[0].ToString();
        }
        else
        {
            int summ = _newStep.cellFrom._x - d;
            int summ2 = _newStep.cellFrom._x + d;
            if (_myColor == GlobalData.FIGURE_COLOR.Black && _newStep.cellFrom._x < 7 && (d >= _newStep.cellFrom._x)) summ = 24 - (d - _newStep.cellFrom._x);
            if (_newStep.cellFrom._x == 26)
            {
                summ = _myColor == GlobalData.FIGURE_COLOR.Black ? d : 25 - d;
                summ2 = _myColor == GlobalData.FIGURE_COLOR.Black ? d : 25 - d;
            }

            foreach (int i in _hints)
            {
                if (summ == i || i == 0 || i == 25)
                {
                    strID = i.ToString();
                    break;
                }
            }
            if (strID.Length == 0)
            {
                foreach (int i in _hints)
                {
                    if (summ2 == i)
                    {
                        strID = i.ToString();
                        break;
                    }
                }
            }
        }

        if (strID.Length > 0)
        {
            Transform _trCol = _showAs2D ? _desc2D.transform.FindChild("Colliders").FindChild(strID) : _desc.transform.FindChild("Colliders").FindChild(strID);
            for (int j = 0; j < 15; ++j)
            {
                Transform _trCh = _trCol.FindChild(j.ToString());
                Cell _cl = _trCh.gameObject.GetComponent<Cell>();
                if (_cl.empty)
                {
                    _newStep.cellTo = _cl;
                    bFind = true;
                    break;
                }
            }
        }
        return bFind;
    }

    /// <summary>
    /// Выбор место для хода по фишке 
    /// </summary>
    /// <param name="nameCol"></param>
    /// <param name="color"></param>
    private void SelectCell(string nameCol, GlobalData.FIGURE_COLOR color)
    {
        // Online, a column that is not among the hints is ignored. The target is the first slot
        // that is empty or that holds a checker of another color.
        int _numCol = int.Parse(nameCol);
        bool bReady = _hints.Any(h => _numCol == h);
        if (_mManager != null && !bReady) return;

        Transform _trCol = _showAs2D ? _desc2D.transform.FindChild("Colliders").FindChild(nameCol) : _desc.transform.FindChild("Colliders").FindChild(nameCol);
        for (int j = 0; j < 15; ++j)
        {
            Transform _trCh = _trCol.FindChild(j.ToString());
            Cell _cl = _trCh.gameObject.GetComponent<Cell>();
            if (_cl.empty)
            {
                _newStep.cellTo = _cl;
                Debug.Log("newSTEP.cellTo=" + _newStep.cellTo._x);
                break;
            }
            else if (_cl._shapes[0]._colorType != color)
            {
                _newStep.cellTo = _cl;
                break;
            }
        }
    }

    /// <summary>
    /// Выбор фишки преремещения
    /// </summary>
    /// <param name="shape"></param>
    private Shape SelectShape(Shape shape)
    {
        // Only checkers of this client's color can be selected. Choosing another color clears the
        // selection. The return value is the current selection, which may still be the earlier
        // one.
        if (shape._colorType == _myColor)
        {            
            // A checker sits in a slot, which sits in its column, so the column number is the name
            // of the checker's grandparent.
            int numColumn = int.Parse(shape._tr.parent.transform.parent.name);
            // Column 26 is searched for this client's color. Any other column gives its top
            // checker, which FindShape(int) also highlights when it is this client's.
            shape = numColumn == 26 ? FindShape(numColumn, _myColor) : FindShape(numColumn);
            // In 3D, the selection is shown with the toon material. In 2D it is shown with the
            // child named "sel". Picking a different checker first cancels the old one.
            if (!_showAs2D)
            {
                // Рендерим выбранную фишку
                if (_selFigure == null && shape != null)
                {
                    if (shape._colorType == GlobalData.FIGURE_COLOR.Black)
                    {
                        shape.trBody.GetComponent<Renderer>().sharedMaterial = mBlackToon;
                    }
                    else if (shape._colorType == GlobalData.FIGURE_COLOR.White)
                    {
                        shape.trBody.GetComponent<Renderer>().sharedMaterial = mWhiteToon;
                    }
                    _selFigure = shape;
                    _newStep.cellFrom = shape.cellFrom;
                }
                else if (shape != null && shape.ident != _selFigure.ident)
                {
                    CancelSelection();
                    if (shape._colorType == GlobalData.FIGURE_COLOR.Black)
                    {
                        shape.trBody.GetComponent<Renderer>().sharedMaterial = mBlackToon;
                    }
                    else if (shape._colorType == GlobalData.FIGURE_COLOR.White)
                    {
                        shape.trBody.GetComponent<Renderer>().sharedMaterial = mWhiteToon;
                    }
                    _selFigure = shape;
                    _newStep.cellFrom = shape.cellFrom;
                }
            }
            else if (_showAs2D)
            {
                if (_selFigure == null && shape != null)
                {
                    _selFigure = shape;
                    _selFigure._tr.FindChild("sel").gameObject.SetActive(true);
                    _newStep.cellFrom = shape.cellFrom;
                }
                else if (shape != null && shape.ident != _selFigure.ident)
                {
                    CancelSelection();
                    _selFigure = shape;
                    _selFigure._tr.FindChild("sel").gameObject.SetActive(true);
                    _newStep.cellFrom = shape.cellFrom;
                }
            }
        }
        else if (_selFigure != null)
        {
            ClearSelect();
        }
        return _selFigure;
    }

    /// <summary>
    /// Получить ячейку под шаблоном фишки
    /// </summary>
    /// <param name="shape"></param>
    /// <param name="color"></param>
    private Cell GetCellUnderShape(Shape shape, GlobalData.FIGURE_COLOR color)
    {
        // Finds the slot under a dragged checker by casting down from height 178.54 at the
        // checker's x and z. If the ray hits a column quad, the first slot there that is empty or
        // holds another color is returned; otherwise null.
        if(shape == null) return null;
        Cell _cl = null;
        // Вычисляем куда нажали
        Vector3 _v3 = new Vector3(shape.transform.position.x, 178.54f, shape.transform.position.z);
        if (Physics.Raycast(_v3, -Vector3.up, out hInfo, 150, layerMask))
        {
            if (hInfo.collider.gameObject.name == "Quad")
            {
                string nmCell = hInfo.collider.gameObject.transform.gameObject.transform.parent.gameObject.name;
                Transform _trCol = null;
                if (_showAs2D)
                {
                    _trCol = _desc2D.transform.FindChild("Colliders").FindChild(nmCell);
                }
                else
                {
                    _trCol = _desc.transform.FindChild("Colliders").FindChild(nmCell);
                }
                for (int j = 0; j < 15; ++j)
                {
                    Transform _trCh = _trCol.FindChild(j.ToString());
                    Cell _cl2 = _trCh.gameObject.GetComponent<Cell>();
                    if (_cl2.empty)
                    {
                        _cl = _cl2;
                        break;
                    }
                    else if (_cl2._shapes[0]._colorType != color)
                    {
                        _cl = _cl2;
                        break;
                    }
                }
            }
        }

        return _cl;
    }

    /// <summary>
    /// Очисить данные шагов
    /// </summary>
    private void ClearSteps()
    {
        // Empties the step in progress.
        _newStep.Clear();
    }

    /// <summary>
    /// Отменить выбор фишки
    /// </summary>
    private void CancelSelection()
    {
        // Restores the plain material in 3D, or hides the "sel" marker in 2D. It turns the
        // collider back on, since a drag turns it off.
        if (_selFigure != null)
        {
            if (!_showAs2D)
            {
                if (_selFigure._colorType == GlobalData.FIGURE_COLOR.White)
                {
                    _selFigure.trBody.GetComponent<Renderer>().sharedMaterial = mWhite;
                }
                else if (_selFigure._colorType == GlobalData.FIGURE_COLOR.Black)
                {
                    _selFigure.trBody.GetComponent<Renderer>().sharedMaterial = mBlack;
                }
            }
            else
            {
                _selFigure._tr.FindChild("sel").gameObject.SetActive(false);
            }
            _selFigure._tr.GetComponent<BoxCollider>().enabled = true;
            _selFigure = null;
        }
    }

    /// <summary>
    /// Перемещение фишки в надаваемый предел
    /// </summary>
    /// <param name="step"></param>
    /// <param name="shape"></param>
    /// <param name="toPl"></param>
    /// <param name="bShotAnim"></param>
    /// <param name="isComplete"></param>
    private bool MoveToStep(STEP step, Shape shape, int toPl, bool bShotAnim, bool isComplete)
    {
        // A step with a missing end does nothing but still reports true. Otherwise input locks
        // until OnCompleteMoving. A move by the opponent, or any move seen as a guest, waits 1.5 s
        // behind its roll while that roll is still pending.
        if (step.cellTo == null || step.cellFrom == null) return true;
        float waitAnim = bShotAnim ? 0.1f : 0.15f;
        _bClickDown = false;
        _bDragging = false;
        _waitingStep = true;
        GlobalData.game_3d_click = false;
        float waitDices = 0f;
        // While the opponent's dice still have to be shown, the roll is shown first and the move
        // is animated after it.
        if (bNeedDropDices)
        {
            // Если ход делает соперник, то сначала устанавливаем зар, проигрываем его анимацию и только потом начинаем переносить фишку
            if (_line == 2 || isGuest)
            {
                waitDices = 1.5f;
                SetDices(dice01WillRes, dice02WillRes, toPl);
            }
        }

        // Same column: the checker tweens back to its saved position.
        if (step.cellTo._x == step.cellFrom._x)
        {
            StartCoroutine(MoveToOldPos(_selFigure._tr));
            return true;
        }
        if (!_showAs2D)
        {
            // Тут важно сначала изменить родителя шашки, а затем проврять можно снять крайнюю фишку или нет
            shape.transform.parent = step.cellTo.transform;
            StartCoroutine(Moving3DShape(shape.gameObject, shape._tr, waitDices, waitAnim));

            // In 3D, a checker placed on column 0 or 25 is tilted 90 degrees.
            if (step.cellTo._x == 25 || step.cellTo._x == 0)
            {
                iTween.RotateTo(shape.gameObject, iTween.Hash("x", 90, "delay", 0.18f, "time", 0.5f));
            }
        }
        else if (_showAs2D)
        {
            // Тут важно сначала изменить родителя шашки, а затем проврять можно снять крайнюю фишку или нет
            shape.transform.parent = step.cellTo.transform;
            StartCoroutine(Moving2DAnimation(shape._tr, waitDices, waitAnim));
        }

        // Only records read from the server commit the move: the checker leaves its old cell's
        // list, joins the new one and records its new cell.
        if (isComplete)
        {
            step.cellFrom.RemoveShape(shape.ident);
            // Если находим на ячейке фишку соперника, то ставим ее под свои
            if (step.cellTo._shapes.Count > 1 && step.cellTo._shapes[0]._colorType != _myColor)
            {
                // Inserting at index 0 keeps the opponent's checker last in the list, the position
                // FindShape(int) reads as the slot's top checker.
                step.cellTo._shapes.Insert(0, shape);
            }
            else
            {
                step.cellTo._shapes.Add(shape);
            }
            shape.cellFrom = step.cellTo;

            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.PlaySound(_gGUI.clips[14]);
            }
        }

        return true;
    }

    IEnumerator MoveToOldPos(Transform tr)
    {
        // Tweens back to the position saved when the drag started, then ends the move step after
        // 0.3 s.
        tr.DOLocalMove(_vOldPos, 0.2f);
        StartCoroutine(OnCompleteMoving(0.3f));
        yield return null;
    }

    /// <summary>
    /// Анимация перемещения 2D
    /// </summary>
    /// <param name="tr"></param>
    /// <param name="waitTime"></param>
    /// <param name="timeAnim"></param>
    private IEnumerator Moving2DAnimation(Transform tr, float waitTime, float timeAnim)
    {
        // After the wait, the checker slides to (0, 0, 0.2) in its new slot's space. The step ends
        // when the tween time has passed.
        yield return new WaitForSeconds(waitTime);
        tr.DOLocalMove(new Vector3(0f, 0f, 0.2f), timeAnim);
        StartCoroutine(OnCompleteMoving(timeAnim));
        yield return null;
    }

    /// <summary>
    /// Анимация перемещения фишки 3D 
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="tr"></param>
    /// <param name="waitTime"></param>
    /// <param name="timeAnim"></param>
    /// <returns></returns>
    IEnumerator Moving3DShape(GameObject obj, Transform tr, float waitTime, float timeAnim)
    {
        // After the wait, the checker slides to its new slot's origin, and the step ends when the
        // tween time has passed.
        yield return new WaitForSeconds(waitTime);
        tr.DOLocalMove(vZero, timeAnim);
        StartCoroutine(OnCompleteMoving(timeAnim));
        yield return null;
    }

    /// <summary>
    /// Завершение перемещения
    /// </summary>
    /// <returns></returns>
    IEnumerator OnCompleteMoving(float waitTime)
    {
        // Ends a move step: the wait flag clears, clicks come back for normal players, and the
        // selection and hints are dropped.
        yield return new WaitForSeconds(waitTime);
        _waitingStep = false;
        if(!isGuest && !isPlayer) GlobalData.game_3d_click = true;
        ClearSelect();
    }

    private void ClearSelect()
    {
        // Drops the step, the selection and the hint highlights together.
        _newStep.Clear();
        CancelSelection();
        DrawHints(false);
    }

    /// <summary>
    /// Подсховка подсвеченных ячеек
    /// </summary>
    /// <param name="bShow"></param>
    private void DrawHints(bool bShow)
    {
        // Turns the quads of the hinted columns on or off. With no hints it does nothing, so quads
        // stay as they were. Hiding also empties the hint list.
        if(_hints.Count == 0) return;
        // This local name hides the _desc field; it points to whichever board is in use.
        Transform _desc = _showAs2D ? _desc2D.transform : this._desc.transform;

        Transform[] _trs = new Transform[_hints.Count];
        for (int i = 0; i < _hints.Count; ++i)
        {
            _trs[i] = _desc.FindChild("Colliders").FindChild(_hints[i].ToString());
        }

        if (bShow)
        {
            foreach (Transform _tr in _trs)
            {
                _tr.FindChild("Quad").GetComponent<Renderer>().sharedMaterial = matDescSelNormal;
            }
            
            // Подсветим сумму ячеек подсветку
            if (dice01WillRes != dice02WillRes && _selFigure != null)
            {
                // With two different dice, the column reached by using both gets matDescDouble.
                // Long white subtracts. Long black subtracts and wraps at 24: from 3 with 5 and 2
                // gives 3−7=−4, then 24−4=20.
                int sum = 0;
                if (_type == BackgammonType.Long)
                {
                    if (_myColor == GlobalData.FIGURE_COLOR.White)
                    {
                        sum = _selFigure.cellFrom._x - (dice01WillRes + dice02WillRes);
                    }
                    else
                    {

                        if (_selFigure.cellFrom._x - (dice01WillRes + dice02WillRes) <= 0)
                        {
                            sum = 24 + _selFigure.cellFrom._x - (dice01WillRes + dice02WillRes);
                        }
                        else
                        {
                            sum = _selFigure.cellFrom._x - (dice01WillRes + dice02WillRes);
                        }
                    }
                }
                else if(_type == BackgammonType.Short)
                {
                    // Short black counts up and white counts down, and both start from 0 and 25
                    // when on column 26. For example, white on 26 with 4 and 2 marks 19.
                    if (_myColor == GlobalData.FIGURE_COLOR.Black)
                    {
                        sum = _selFigure.cellFrom._x == 26 ? dice01WillRes + dice02WillRes : _selFigure.cellFrom._x + (dice01WillRes + dice02WillRes);
                    }
                    else if (_myColor == GlobalData.FIGURE_COLOR.White)
                    {
                        sum = _selFigure.cellFrom._x == 26 ? 25 - (dice01WillRes + dice02WillRes) : _selFigure.cellFrom._x - (dice01WillRes + dice02WillRes);
                    }
                }
                
                foreach (Transform _tr in _trs)
                {
                    if (int.Parse(_tr.name) == sum)
                    {
                        _tr.FindChild("Quad").GetComponent<Renderer>().sharedMaterial = matDescDouble;
                        break;
                    }
                }
                Debug.Log("summ=" + sum);
            }
        }
        foreach (Transform _tr in _trs)
        {
            _tr.FindChild("Quad").GetComponent<Renderer>().enabled = bShow;
        }
        if (!bShow) _hints.Clear();
    }

    /// <summary>
    /// Получить место для перемещения
    /// </summary>
    /// <param name="from"></param>
    /// <param name="numColumn"></param>
    /// <param name="color"></param>
    /// <returns></returns>
    private Cell PutShapeToCell(Cell from, int numColumn, GlobalData.FIGURE_COLOR color)
    {
        Cell _cl = null;
        // 1. Получить список колонок
        Transform _desc = _showAs2D ? _desc2D.transform : this._desc.transform;
        Transform _trCol = _desc.FindChild("Colliders").FindChild(numColumn.ToString());
        for (int i = 0; i < 15; ++i)
        {
            Transform _trCh = _trCol.FindChild(i.ToString());
            Cell _cl2 = _trCh.gameObject.GetComponent<Cell>();
            
            // Returns the first empty slot of the column. Outside column 26, it may also return a
            // slot whose first checker has another color. If no slot qualifies it returns null.
            if (_cl2.empty || (numColumn != 26 && _cl2._shapes.Count>0 && _cl2._shapes[0]._colorType != color))
            {
                _cl = _cl2;
                break;
            }
        }

        return _cl;
    }

    /// <summary>
    /// Поиск цепочки ход для фишки требуемого цвета
    /// </summary>
    /// <param name="numColumn"></param>
    /// <param name="color"></param>
    /// <returns></returns>
    private Shape FindShape(int numColumn, GlobalData.FIGURE_COLOR color)
    {
        // Runs the color search on the named column of the board in use.
        Transform desc = _showAs2D ? _desc2D.transform : this._desc.transform;
        Transform _trCol = desc.transform.FindChild("Colliders").FindChild(numColumn.ToString());

        return FindShape(_trCol, color);
    }

    /// <summary>
    /// Поиск цепочки ход для фишки требуемого цвета
    /// </summary>
    /// <param name="trColumn"></param>
    /// <param name="color"></param>
    /// <returns></returns>
    private Shape FindShape(Transform trColumn, GlobalData.FIGURE_COLOR color)
    {
        // Searches from slot 14 down to the highest occupied slot and takes the first checker
        // there of the given color. If that slot has none, the search goes on below. A found
        // checker is highlighted and its cell becomes _newStep.cellFrom.
        Shape _shape = null;
        int num = 14, oldNum = -2;
        while (true)
        {
            Cell _cellUse = null;
            for (int i = num; i > -1; --i)
            {
                Transform _trCh = trColumn.FindChild(i.ToString());
                Cell _cl = _trCh.gameObject.GetComponent<Cell>();
                num = i;
                if (!_cl.empty)
                {
                    _cellUse = _cl;
                    --num;
                    break;
                }
            }
            if (_cellUse != null)
            {
                foreach (Shape _sh in _cellUse._shapes.Where(shape => shape._colorType == color))
                {
                    if (!_showAs2D)
                    {
                        if (_sh._colorType == GlobalData.FIGURE_COLOR.Black)
                        {
                            _sh.trBody.GetComponent<Renderer>().sharedMaterial = mBlackToon;
                        }
                        else if (_sh._colorType == GlobalData.FIGURE_COLOR.White)
                        {
                            _sh.trBody.GetComponent<Renderer>().sharedMaterial = mWhiteToon;
                        }
                    }
                    else
                    {
                        _sh._tr.FindChild("sel").gameObject.SetActive(true);
                    }

                    _shape = _sh;
                    _newStep.cellFrom = _cellUse;
                    break;
                }
            }
            // The search stops once a checker is found, the slots run out, or a pass makes no
            // progress; oldNum detects the last case.
            if (_shape != null || num <= -1 || oldNum == num) break;
            oldNum = num;
        }

        return _shape;
    }
    /// <summary>
    /// Поиск шашки для хода
    /// </summary>
    /// <param name="numColumn"></param>
    /// <returns></returns>
    private Shape FindShape(int numColumn)
    {
        // Takes the last checker of the highest occupied slot as the column's top checker and sets
        // its cell as _newStep.cellFrom. If the column is empty, cellFrom keeps its earlier value.
        Shape _shape = null;
        Transform desc = _showAs2D ? _desc2D.transform : this._desc.transform;
        Transform _trCol = desc.transform.FindChild("Colliders").FindChild(numColumn.ToString());

        for (int i = 14; i > -1; --i)
        {
            Transform _trCh = _trCol.FindChild(i.ToString());
            Cell _cl = _trCh.gameObject.GetComponent<Cell>();
            if (!_cl.empty)
            {
                _newStep.cellFrom = _cl;
                break;
            }
        }

        if (_newStep.cellFrom != null)
        {
            if (_newStep.cellFrom.empty)
            {
                Debug.Log("Error: " + "newSTEP.cellFrom.empty :" + _newStep.cellFrom._x + " " + _newStep.cellFrom._y);
            }
            else
            {
                // Дадим возможность двигать только последнюю фишку
                Shape shape = _newStep.cellFrom._shapes[_newStep.cellFrom._shapes.Count - 1];
                // The top checker is highlighted only if it belongs to this client, but it is
                // returned whatever its color.
                if (shape._colorType == _myColor)
                {
                    if (!_showAs2D)
                    {
                        if (shape._colorType == GlobalData.FIGURE_COLOR.Black)
                        {
                            shape.trBody.GetComponent<Renderer>().sharedMaterial = mBlackToon;
                        }
                        else if (shape._colorType == GlobalData.FIGURE_COLOR.White)
                        {
                            shape.trBody.GetComponent<Renderer>().sharedMaterial = mWhiteToon;
                        }
                    }
                    else
                    {
                        shape._tr.FindChild("sel").gameObject.SetActive(true);
                    }
                }

                _shape = shape;
            }
        }

        return _shape;
    }
}
