/*
 * Runs the lobby panel for the selected game type. The panel has four tabs: random match, table
 * list, tournaments and journal. From it the player can search for a random opponent, create,
 * join, switch, leave or watch tables, and see the free-chip countdown shown when the server
 * answers energy_low. GlobalData.game_ss_type chooses the game throughout, and every form post to
 * GlobalData.URL carries MainManager's hash. Seating state lives in _idMyTable (-1 when not
 * seated) and in bCheckGame, which keeps the IsStartGame poll alive. A successful games_go, create
 * or add sets both and starts that poll. When the poll answers ok, or a guest init returns data,
 * RunGame stops every coroutine, resets the page and hands the chosen game to MainManager.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// One instance per scene, reachable through Instance once Awake has run; other scripts call the
/// open, close and click handlers below.
/// </summary>
public class TablesPage : MonoBehaviour {

    /// <summary>
    /// Sent as cp by both games_go and create. SetNumPlayers resets it for each game type, and
    /// avatar clicks move it up or down by one.
    /// </summary>
    public int _numPlRandom = 2;               //количесвто игроков в случайной игре    

    /// <summary>
    /// Filled from the server's reply to create or add, and set back to -1 only when an exit
    /// returns ok or ClearInfo runs.
    /// </summary>
    private int _idMyTable = -1;            //id игрового стола
    /// <summary>
    /// Reset to -1 by ClearInfo and by a completed switch in ExitTableToNew; JointToTable switches
    /// tables only while it holds -1.
    /// </summary>
    private int _idMyTableWillbe = -1;      //id игрового стола на который собираемся перейти

    //------tables page--------////
    private static TablesPage instance;
    /// <summary>
    /// Looked up by tag in Start. Every network coroutine checks it first and does nothing while it
    /// is null.
    /// </summary>
    private MainManager _mManager;
    /// <summary>
    /// Tournament image slid in and out by _tweenPos; panelTables below is slid by _tweenPosTable.
    /// </summary>
    public GameObject imgTourn;
    public GameObject panelTables;
    /// <summary>
    /// Both tweeners are fetched in Start from imgTourn and panelTables.
    /// </summary>
    private TweenPosition _tweenPosTable;
    private TweenPosition _tweenPos;
    /// <summary>
    /// Avatar shown on vacant seats of a table row.
    /// </summary>
    public Texture _icoNoOne;
    /// <summary>
    /// Gets a message when LoadAva finds no UITexture on its target.
    /// </summary>
    public UILabel _txtError;

    public static TablesPage Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Shared bottom bar of the new-game view that holds the Run and Cancel buttons.
    /// </summary>
    public Transform tabNewGame;
    /// <summary>
    /// Shows the elapsed search time that Update writes while a random search runs.
    /// </summary>
    public UILabel txtRandomTimer;
    /// <summary>
    /// randomGame holds the player slots; the other transforms are per-game convention panels that
    /// AddTable reads.
    /// </summary>
    public Transform randomGame;
    public Transform chessGame;
    public Transform cornerGame;
    public Transform nardsShot;
    public Transform nardsLong;
    public Transform mahjongGame;
    public Transform dominoGame;
    public Transform pineapple;
    public Transform foolClasicGame;
    public Transform foolTransferGame;
    public Transform bridgeGame;
    public Transform kingGame;
    public Transform thousandGame;
    public Transform deberchGame;
    public Transform belotGame;
    public Transform preferanceGame;
    /// <summary>
    /// Last convention drop-down opened by Convention, so HideConvention can close it.
    /// </summary>
    private Transform _trConvention;


    /// <summary>
    /// tab01..tab04 are the random, tables, tournament and journal pages; ico01..ico04 are their
    /// switch icons, and the active tab's icon is hidden.
    /// </summary>
    public GameObject tab01;
    public GameObject tab02;
    public GameObject tab03;
    public GameObject tab04;
    public GameObject ico01;
    public GameObject ico02;
    public GameObject ico03;
    public GameObject ico04;

    /// <summary>
    /// Set while a random search runs; Update counts the timer only then.
    /// </summary>
    private bool bRunRandomGame = false;
    /// <summary>
    /// Keeps IsStartGame looping. Clearing it ends the poll at its next check.
    /// </summary>
    private bool bCheckGame = false;
    /// <summary>
    /// Set by RunGame to end ReadingTables and block AddTable; cleared by ClearInfo and OpenTables.
    /// </summary>
    private bool _bStopReadingTable = false;    
    
    ////----------no fishka-------////
    public Transform trNoEnergy;
    public UILabel _txtFishkaFree;
    /// <summary>
    /// Guards FishkaFreeTimerShow so that only one countdown loop runs; _timeStarting holds the
    /// seconds still left.
    /// </summary>
    private bool _isTimersFishkaFree = false;
    private int _timeStarting = 0;

    private void Awake()
    {
        instance = this;
    }

	void Start () {
        // MainManager is searched for only if not already assigned. If no object carries the tag,
        // it stays null and the network coroutines quietly skip their work.
        if (_mManager == null)
        {
            GameObject mObj = GameObject.FindGameObjectWithTag("MainManager");
            if (mObj != null)
            {
                _mManager = mObj.GetComponent<MainManager>();
            }
        }//if (_mManager == null)

        _tweenPos = imgTourn.GetComponent<TweenPosition>();
        _tweenPosTable = panelTables.GetComponent<TweenPosition>();
    }

    /// <summary>
    /// Resets the page after a game is entered: all flags drop, a seat still held is left, the
    /// table list and tournament views are cleared, and the search timer returns to zero.
    /// </summary>
    void ClearInfo()
    {
        bRunRandomGame = false;
        bCheckGame = false;
        _bStopReadingTable = false;

        _bet.SetActive(true);
        if (_idMyTable != -1)
        {
            // ExitTable gets the id by value, so resetting _idMyTable right after does not affect
            // it. RunGame calls StopAllCoroutines before ClearInfo, so this request is not
            // cancelled.
            StartCoroutine(ExitTable(_idMyTable));
        }
        _idMyTable = _idMyTableWillbe = -1;

        ClearTableList();
        TournamentPage.Instance.HideAll();

        // Dropping the selection stops a later JointToGame or OnTableLookGame from acting on a
        // destroyed row.
        _selTable = null;
        tabNewGame.gameObject.SetActive(false);

        _timerRandomGame = 0f;        
    }
    
    public void OpenTournamentImg()
    {
        // False tells TweenPosFinish to keep the image visible when this tween ends.
        _bOpenClose = false;
        // Starts one screen height above and tweens down to the origin; the image is activated
        // after the tween starts.
        imgTourn.transform.position = new Vector3(0f, Screen.height, 0f);
        _tweenPos.from = new Vector3(0f, Screen.height, 0f);
        _tweenPos.to = Vector3.zero;
        _tweenPos.PlayForward();
        imgTourn.SetActive(true);
        SoundManager.Instance.OpenWindow();
    }

    bool _bOpenClose = false;
    public void ClothTournament()
    {
        // Makes TweenPosFinish hide the image once this closing tween ends.
        _bOpenClose = true;
        _tweenPos.ResetToBeginning();
        // Tweens from wherever the image is now, so a close during an open still moves smoothly
        // upward.
        _tweenPos.from = imgTourn.transform.position;
        _tweenPos.to = new Vector3(0f, Screen.height, 0f);
        _tweenPos.PlayForward();

    }

    public void TweenPosFinish()
    {
        // Runs after either tournament tween. It turns the tweener off, and only after a close
        // does it hide the image and rewind the tween so the next open starts clean.
        _tweenPos.enabled = false;
        if (_bOpenClose)
        {
            imgTourn.SetActive(false);
            _bOpenClose = false;
            _tweenPos.ResetToBeginning();
        }
    }

    public void OpenTournamentTab()
    {
        // Slides the panel in only when it is hidden. With the panel already open, the call just
        // switches to the tournament tab.
        if (!panelTables.activeSelf)
        {
            ReadGameInfo();

            SoundManager.Instance.OpenWindow();
            panelTables.SetActive(true);

            panelTables.transform.position = new Vector3(0f, Screen.height, 0f);
            _tweenPosTable.from = new Vector3(0f, Screen.height, 0f);
            _tweenPosTable.to = Vector3.zero;
            _tweenPosTable.ResetToBeginning();
            _tweenPosTable.PlayForward();
        }
        OpenTab(ico03.name);
    }

    public void OpenTables()
    {
        // Lets AddTable run again after RunGame had stopped table reading.
        _bStopReadingTable = false;

        // Same slide-in as the other two open methods: refresh the header, activate the panel,
        // then tween it down from one screen height up.
        if (!panelTables.activeSelf)
        {
            ReadGameInfo();

            SoundManager.Instance.OpenWindow();
            panelTables.SetActive(true);

            panelTables.transform.position = new Vector3(0f, Screen.height, 0f);
            _tweenPosTable.from = new Vector3(0f, Screen.height, 0f);
            _tweenPosTable.to = Vector3.zero;
            _tweenPosTable.ResetToBeginning();
            _tweenPosTable.PlayForward();
        }
        OpenTab(ico02.name);

        // Relayouts the grid and resets the scroll after the tab switch, because rows may have
        // changed while the tab was hidden.
        _tableGride.Reposition();
        _tableScroll.ResetPosition();
    }

    public void OpenRandomTab()
    {
        // Opens the panel if needed and lands on the random tab.
        if (!panelTables.activeSelf)
        {
            ReadGameInfo();

            SoundManager.Instance.OpenWindow();
            panelTables.SetActive(true);

            panelTables.transform.position = new Vector3(0f, Screen.height, 0f);
            _tweenPosTable.from = new Vector3(0f, Screen.height, 0f);
            _tweenPosTable.to = Vector3.zero;
            _tweenPosTable.ResetToBeginning();
            _tweenPosTable.PlayForward();
        }
        OpenTab(ico01.name);
    }

    bool _needClosseTable;
    public void CloseTable()
    {
        // The panel is deactivated only in FinishTableTween once this tween ends. Opening tweens
        // leave the flag false, so the panel stays active.
        _needClosseTable = true;
        _tweenPosTable.from = panelTables.transform.position;
        _tweenPosTable.to = new Vector3(0f, Screen.height, 0f);
        _tweenPosTable.ResetToBeginning();
        _tweenPosTable.PlayForward();
    }

    public void FinishTableTween()
    {
        // Only a closing tween hides the panel; the flag is cleared after every tween end.
        if (_needClosseTable)
        {
            panelTables.SetActive(false);
        }
        _needClosseTable = false;
    }

    public void OpenTab(string icoName)
    {
        // Compares the given name with the four icon names. The chosen tab is shown and its icon
        // hidden, while the other three icons stay visible. A name that matches none of them
        // changes nothing.
        if (ico01.name == icoName)  //Random
        {
            // Hides every per-game convention panel, so that only randomGame with its player slots
            // is shown.
            cornerGame.gameObject.SetActive(false);
            chessGame.gameObject.SetActive(false);
            nardsShot.gameObject.SetActive(false);
            nardsLong.gameObject.SetActive(false);
            dominoGame.gameObject.SetActive(false);
            mahjongGame.gameObject.SetActive(false);
            deberchGame.gameObject.SetActive(false);
            belotGame.gameObject.SetActive(false);
            foolClasicGame.gameObject.SetActive(false);
            foolTransferGame.gameObject.SetActive(false);
            thousandGame.gameObject.SetActive(false);
            pineapple.gameObject.SetActive(false);
            preferanceGame.gameObject.SetActive(false);
            kingGame.gameObject.SetActive(false);
            bridgeGame.gameObject.SetActive(false);

            SetNumPlayers(randomGame);
            tabNewGame.gameObject.SetActive(true);                                              

            
            randomGame.gameObject.SetActive(true);
            TweenScale t = randomGame.GetComponent<TweenScale>();
            t.ResetToBeginning();
            t.PlayForward();

            // The bet slider and the Run button appear only when no search is running and no seat
            // is held; Cancel appears only during a search.
            _bet.SetActive(!bRunRandomGame && _idMyTable == -1);            

            tabNewGame.FindChild("btnCansel").gameObject.SetActive(bRunRandomGame);
            tabNewGame.FindChild("btnRun").gameObject.SetActive(!bRunRandomGame && _idMyTable == -1);

            tab01.SetActive(true);
            tab02.SetActive(false);
            tab03.SetActive(false);
            tab04.SetActive(false);

            ico01.SetActive(false);
            ico02.SetActive(true);
            ico03.SetActive(true);
            ico04.SetActive(true);

            TournamentPage.Instance.HideAll();
        }
        else if (ico02.name == icoName)     //Tables
        {
            _tableScroll.gameObject.SetActive(true);            
            // New table is offered only when idle, and Cancel only while seated at a table.
            tab02.transform.FindChild("btnNewTable").gameObject.SetActive(!bRunRandomGame && _idMyTable == -1);
            tab02.transform.FindChild("btnCancel").gameObject.SetActive(_idMyTable != -1);            

            tabNewGame.gameObject.SetActive(false);

            tab02.SetActive(true);
            tab01.SetActive(false);
            tab03.SetActive(false);
            tab04.SetActive(false);

            ico02.SetActive(false);
            ico01.SetActive(true);
            ico03.SetActive(true);
            ico04.SetActive(true);

            TournamentPage.Instance.HideAll();
        }
        else if (ico03.name == icoName) //Tournament
        {
            // The tournament and journal tabs hide the new-game bar; only the tournament tab asks
            // TournamentPage for its view.
            tabNewGame.gameObject.SetActive(false);

            tab03.SetActive(true);
            tab01.SetActive(false);
            tab02.SetActive(false);
            tab04.SetActive(false);

            ico03.SetActive(false);
            ico01.SetActive(true);
            ico02.SetActive(true);
            ico04.SetActive(true);

            TournamentPage.Instance.ShowEveryWeek();
        }
        else if (ico04.name == icoName) //Journal
        {
            tabNewGame.gameObject.SetActive(false);

            tab04.SetActive(true);
            tab01.SetActive(false);
            tab02.SetActive(false);
            tab03.SetActive(false);

            ico04.SetActive(false);
            ico01.SetActive(true);
            ico02.SetActive(true);
            ico03.SetActive(true);
                        
        }

    }

    //---------------получение иконок, превью картинок и т.д------------//
    private void ReadGameInfo()
    {
        // Copies the game picture, type text, player text, level text and level bar width from
        // PreLoadGame's widgets into the matching children of backUp, so the panel header mirrors
        // the preload screen. Child names must match on both sides.
        Transform trGameInfo = panelTables.transform.FindChild("backUp").FindChild("imgGameType");
        trGameInfo.GetComponent<UISprite>().spriteName = PreLoadGame.Instance.imgGameType.GetComponent<UISprite>().spriteName;
        trGameInfo.FindChild("txtType").GetComponent<UILabel>().text = PreLoadGame.Instance.imgGameType.FindChild("txtType").GetComponent<UILabel>().text;
        trGameInfo.FindChild("playersTXT").GetComponent<UILabel>().text = PreLoadGame.Instance.imgGameType.FindChild("playersTXT").GetComponent<UILabel>().text;

        Transform trLevels = panelTables.transform.FindChild("backUp").FindChild("levels");
        trLevels.FindChild("backLvl").FindChild("txt").GetComponent<UILabel>().text = PreLoadGame.Instance.trLevels.FindChild("backLvl").FindChild("txt").GetComponent<UILabel>().text;
        trLevels.FindChild("imgLevel").FindChild("txtLevel").GetComponent<UILabel>().text = PreLoadGame.Instance.trLevels.FindChild("imgLevel").FindChild("txtLevel").GetComponent<UILabel>().text;
        trLevels.FindChild("imgLevel").FindChild("level").GetComponent<UISprite>().width = PreLoadGame.Instance.trLevels.FindChild("imgLevel").FindChild("level").GetComponent<UISprite>().width;
    }

    public void CloseNoEnergy()
    {
        trNoEnergy.gameObject.SetActive(false);
    }

    //---------------------------------------
    #region Random work

    public void ReadTablesList(int typeGame)
    {
        // Each call starts its own polling loop, which ends only through the conditions inside
        // ReadingTables.
        StartCoroutine(ReadingTables(typeGame));
    }

    private IEnumerator ReadingTables(int typeGame)
    {
        // Ends with its page: when the page closes or opens for another game.
        while(PreLoadGame.Instance.IsOpen() && typeGame == GlobalData.game_ss_type)
        {
            // Checked on every two-second pass, so a set flag ends the loop at its next turn.
            if (_bStopReadingTable)
                yield break;

            // While offline the loop keeps waiting without sending, and requests resume when
            // isOnLine becomes true.
            if(GlobalData.isOnLine)
                NetworkManager.Instance.ReadTablesList(new NetworkManager.NewRequestEventHandler(TablesInfo), typeGame);

            yield return new WaitForSeconds(2f);
            Debug.Log("ReadingTables()");
        }
    }
    
    #region Random

    public UIScrollBar _BetScrollBar;
    public UILabel _betTxt;
    private float _betValue;

    private float _timerRandomGame = 0f;    
    /// <summary>
    /// Maps the scroll value to one of fifteen bet labels in steps of about 0.066. For example, 0.1
    /// is not below 0.06 but is below 0.13, which gives 250. The label text itself is what
    /// PlayRandomGame and AddTable send as chips.
    /// </summary>
    public void BetChange()
    {
        if (_BetScrollBar.value < 0.06f)
        {
            _betTxt.text = "100";
        }
        else if (_BetScrollBar.value < 0.13f)
        {
            _betTxt.text = "250";
        }
        else if (_BetScrollBar.value < 0.2f)
        {
            _betTxt.text = "500";
        }
        else if (_BetScrollBar.value < 0.26f)
        {
            _betTxt.text = "1k";
        }
        else if (_BetScrollBar.value < 0.33f)
        {
            _betTxt.text = "2.5k";
        }
        else if (_BetScrollBar.value < 0.4f)
        {
            _betTxt.text = "5k";
        }
        else if (_BetScrollBar.value < 0.46f)
        {
            _betTxt.text = "10k";
        }
        else if (_BetScrollBar.value < 0.53f)
        {
            _betTxt.text = "25k";
        }
        else if (_BetScrollBar.value < 0.6f)
        {
            _betTxt.text = "50k";
        }
        else if (_BetScrollBar.value < 0.66f)
        {
            _betTxt.text = "100k";
        }
        else if (_BetScrollBar.value < 0.73f)
        {
            _betTxt.text = "250k";
        }
        else if (_BetScrollBar.value < 0.8f)
        {
            _betTxt.text = "500k";
        }
        else if (_BetScrollBar.value < 0.86f)
        {
            _betTxt.text = "1m";
        }
        else if (_BetScrollBar.value < 0.94f)
        {
            _betTxt.text = "5m";
        }
        else if (_BetScrollBar.value > 0.94f)
        {
            _betTxt.text = "10m";
        }
    }

    void Update()
    {
        if (bRunRandomGame)
        {
            // Adds frame time and shows minutes:seconds. For example, 75.4 s gives minutes 1 and
            // seconds floor(75.4 − 60) = 15, shown as 1:15. Minutes are not capped at 59.
            _timerRandomGame += Time.deltaTime;
            int minutes = Mathf.FloorToInt(_timerRandomGame / 60f);
            int seconds = Mathf.FloorToInt(_timerRandomGame - minutes * 60);
            txtRandomTimer.text = string.Format("{0:0}:{1:00}", minutes, seconds);
        }
    }

    //установка кол-ва игроков
    private void SetNumPlayers(Transform tr)
    {
        // Puts the player's own avatar in myAva, then lays out the opponent slots Pl_02..Pl_04 by
        // game type. _numPlRandom is reset to match the layout and is later changed by avatar
        // clicks.
        Transform myTr = tr.FindChild("myAva");
        UITexture imgAva = myTr.FindChild("ava").GetComponent<UITexture>();
        imgAva.mainTexture = ProfilePage.Instance._uiAva.mainTexture;

        Transform tr2 = tr.FindChild("Pl_02");
        Transform tr3 = tr.FindChild("Pl_03");
        Transform tr4 = tr.FindChild("Pl_04");

        // Baseline before the type check: Pl_02 is selected and both extra slots are visible. The
        // branches only hide or select on top of this.
        tr2.FindChild("select").gameObject.SetActive(true);
        tr3.gameObject.SetActive(true);
        tr4.gameObject.SetActive(true);

        _bet.SetActive(true);

        // Types 1–8, 17 and 20 are two-player games here, so only Pl_02 stays visible.
        if (GlobalData.game_ss_type == 1 || GlobalData.game_ss_type == 2 || GlobalData.game_ss_type == 3 || GlobalData.game_ss_type == 4 ||
            GlobalData.game_ss_type == 5 || GlobalData.game_ss_type == 6 || GlobalData.game_ss_type == 7 || GlobalData.game_ss_type == 8 ||
            GlobalData.game_ss_type == 17 || GlobalData.game_ss_type == 20)    //2 PL
        {            
            tr3.gameObject.SetActive(false);
            tr4.gameObject.SetActive(false);
            _numPlRandom = 2;
        }
        else if (GlobalData.game_ss_type == 13 || GlobalData.game_ss_type == 15)  //4 PL
        {
            // Types 13 and 15 show all three opponents selected, for a fixed four players.
            tr2.FindChild("select").gameObject.SetActive(true);
            tr3.gameObject.SetActive(true);
            tr3.FindChild("select").gameObject.SetActive(true);
            tr4.gameObject.SetActive(true);
            tr4.FindChild("select").gameObject.SetActive(true);
            _numPlRandom = 4;
        }
        else if (GlobalData.game_ss_type == 19)  //3 PL
        {
            // Type 19 selects Pl_02 and Pl_03 for three players. Pl_04 stays visible from the
            // baseline.
            tr2.FindChild("select").gameObject.SetActive(true);
            tr3.gameObject.SetActive(true);
            tr3.FindChild("select").gameObject.SetActive(true);            
            _numPlRandom = 3;
        }
        else
        {
            // Any other type shows all slots with only Pl_02 selected, starting at two players;
            // clicks can add the others.
            tr2.FindChild("select").gameObject.SetActive(true);
            tr3.FindChild("select").gameObject.SetActive(false);
            tr4.FindChild("select").gameObject.SetActive(false);
            _numPlRandom = 2;
        }

    }

    //клик по автару соперка в новой игре
    public void OnClickRandomGameAva(string str)
    {
        // Pl_02 is the opponent every game has, so it cannot be toggled, and four-player types 13
        // and 15 are fixed. Otherwise the slot's select mark flips and the count follows it; for
        // example, 2 becomes 3 when Pl_03 is selected.
        if (str == "Pl_02")
            return;

        if (GlobalData.game_ss_type == 13 || GlobalData.game_ss_type == 15)  //bridge, king = 4 players
            return;

        Transform tr = randomGame.FindChild(str);
        Transform trNumGame = tr.FindChild("select");
        // The count is changed from the mark's state before it flips, so each select and unselect
        // stay paired.
        _numPlRandom = trNumGame.gameObject.activeSelf ? _numPlRandom - 1 : _numPlRandom + 1;
        trNumGame.gameObject.SetActive(!trNumGame.gameObject.activeSelf);
    }

    #region Run Random 
    //start random game
    public void RunRandomGame()
    {
        // Ignored while a search already runs. The same button starts a random search on the
        // random tab and creates a table on the tables tab.
        if (bRunRandomGame)
            return;

        if (tab01.activeSelf)
        {           
            // The flag is set before the coroutine starts, so a second click during the request is
            // ignored.
            bRunRandomGame = true;
            StartCoroutine(PlayRandomGame());
            _timerRandomGame = 0f;
            
            tabNewGame.FindChild("btnRun").gameObject.SetActive(false);
            tabNewGame.FindChild("btnCansel").gameObject.SetActive(true);
            _bet.SetActive(false);

            // Shows the searching picture, the text and a timer starting at 00:00, which Update
            // then advances.
            randomGame.FindChild("imageFind").gameObject.SetActive(true);
            randomGame.FindChild("txt").gameObject.SetActive(true);
            txtRandomTimer.text = "00:00";            
            txtRandomTimer.gameObject.SetActive(true);
        }
        else if (tab02.activeSelf) //нажали кнопку Найти
        {
            // Tables tab: AddTable posts create with the current player count and bet, then the
            // search visuals and new-game bar are hidden and the list collider is re-enabled.
            _tableScroll.gameObject.SetActive(true);
            StartCoroutine(AddTable());

            randomGame.FindChild("imageFind").gameObject.SetActive(false);
            randomGame.FindChild("txt").gameObject.SetActive(false);
            txtRandomTimer.gameObject.SetActive(false);

            tabNewGame.gameObject.SetActive(false);
            tab02.transform.FindChild("btnNewTable").gameObject.SetActive(false);
            tab02.transform.FindChild("backTables").FindChild("panelScrollTables").GetComponent<BoxCollider>().enabled = true;
        }        
    }

    //отменяем поиск
    public void CanselRandomGame()
    {
        // On the random tab, restores the idle controls, asks the server to drop the search and
        // clears both flags. On the tables tab, returns to the list and re-enables row picking.
        // PlayRandomGame and AddTable call this when the server refuses.
        _tableScroll.gameObject.SetActive(true);
        _tableScroll.UpdatePosition();

        if (tab01.activeSelf)
        {
            tabNewGame.FindChild("btnCansel").gameObject.SetActive(false);
            randomGame.FindChild("imageFind").gameObject.SetActive(false);
            randomGame.FindChild("txt").gameObject.SetActive(false);
            txtRandomTimer.gameObject.SetActive(false);
            _bet.SetActive(true);
            StartCoroutine(ExitFormRandomGame());
            // Clearing bCheckGame here ends any IsStartGame loop at its next check, without
            // waiting for the games_exit reply.
            bRunRandomGame = false;
            bCheckGame = false;
        }
        else if (tab02.activeSelf)
        {
            OpenTab(ico02.name); 
            tab02.transform.FindChild("btnNewTable").gameObject.SetActive(true);
            tab02.transform.FindChild("backTables").FindChild("panelScrollTables").GetComponent<BoxCollider>().enabled = true;
        }
    }
    
    //послать запрос об отказе от игры
    private IEnumerator ExitFormRandomGame()
    {
        // Posts games_exit for the current game type.
        if (_mManager == null)
            yield break;

        WWWForm form = new WWWForm();

        form.AddField("api", "games");
        form.AddField("api_2", "main");
        form.AddField("func", "games_exit");
        form.AddField("tid", GlobalData.game_ss_type);
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("games_exit=" + www.error);
        }
        else
        {
            // Only the text ok clears bCheckGame, which CanselRandomGame has already cleared.
            if (www.text == "ok")
            {
                bCheckGame = false;
            }

            // Any reply that is not a network error brings back the Run, New table and bet
            // controls.
            tabNewGame.FindChild("btnRun").gameObject.SetActive(true);
            tab02.transform.FindChild("btnNewTable").gameObject.SetActive(true);
            _bet.SetActive(true);
        }
        www.Dispose();
    }//ExitFormRandomGame()
    #endregion

    //клик по автару соперка в новой игре
    public void OnClickGameAva(string str, Transform tab)
    {
        // Works like OnClickRandomGameAva on a given tab, and also keeps Pl_03 fixed for type 19,
        // so a three-player game never drops below three.
        if (str == "Pl_02")
            return;

        if (GlobalData.game_ss_type == 13 || GlobalData.game_ss_type == 15)  //bridge, king = 4 players
            return;

        if (str == "Pl_03" && GlobalData.game_ss_type == 19)   //3 players preference
            return;

        Transform tr = tab.FindChild(str);
        Transform trNumGame = tr.FindChild("select");
        _numPlRandom = trNumGame.gameObject.activeSelf ? _numPlRandom - 1 : _numPlRandom + 1;
        trNumGame.gameObject.SetActive(!trNumGame.gameObject.activeSelf);

    }

    //------select table------//

    public GameObject _bet;

    /// <summary>
    /// Row objects in the order of the last table list; TablesInfo reuses them by index and trims
    /// the tail.
    /// </summary>
    public List<GameObject> _items;
    public GameObject _tableItemPrefab;
    public UIGrid _tableGride;
    public UIScrollBar _tableScrollBar;
    public UIScrollView _tableScroll;
    /// <summary>
    /// Row picked through SelectTable. JointToGame and OnTableLookGame read its name, and a
    /// successful create clears it.
    /// </summary>
    private GameObject _selTable;
        
    //tables list received
    private void TablesInfo(object sender, AnswerWebParams sendparams)
    {
        // Handles the ReadTablesList reply: records are split by ';' and fields by ','. Field 0 is
        // the table number, 1 the seat count, 2 the seated count, 3–6 the user ids per seat ("0"
        // means empty), 7 is stored in the row name, and 8 holds the chips on the table ("0" means
        // none).
        if (sendparams.text.Length > 0)
        {
            string[] mText = sendparams.text.Split(';');
            int i = 0;
            bool bNeedRepos = false;
            foreach (string str in mText)
            {
                string[] item = str.Split(',');
                GameObject tableItem = null;
                // Rows are reused in place. A new prefab is added only when the reply has more
                // records than rows, and that requires a grid reposition.
                if (i < _items.Count)
                {
                    tableItem = _items[i];
                }
                else
                {
                    tableItem = NGUITools.AddChild(_tableGride.gameObject, _tableItemPrefab);
                    _items.Add(tableItem);
                    bNeedRepos = true;
                }
                // The name has the form count,table,field7. JointToTable reads part 1,
                // OnTableLookGame reads part 2 as a game id, and SelectTable matches the whole
                // name. The first part is the list size at this point, not the row's own index.
                tableItem.name = _items.Count + "," + item[0] + "," + item[7];

                tableItem.transform.FindChild("txtNumTable").GetComponent<UILabel>().text = item[0];
                // Shows seated/total; for example, the record "12,4,2,55,77,0,0,901,500" gives
                // table 12 and "2/4".
                tableItem.transform.FindChild("txtPlayers").GetComponent<UILabel>().text = item[2] + "/" + item[1];

                Transform tr = tableItem.transform;
                int numTable = int.Parse(item[0]);
                tr.FindChild("btn").gameObject.SetActive(true);
                // The player's own table gets one label, and a full table gets a different one
                // while unseated. While seated, every other table hides its button; any remaining
                // table offers a seat.
                if(_idMyTable == numTable)
                {
                    tr.FindChild("btn").FindChild("txt").GetComponent<UILabel>().text = "Встать";
                }
                else if(item[2] == item[1] && _idMyTable == -1)
                {
                    tableItem.transform.FindChild("btn").FindChild("txt").GetComponent<UILabel>().text = "Смотреть";
                }
                else if(_idMyTable != -1)
                {
                    tr.FindChild("btn").gameObject.SetActive(false);
                }
                else if(_idMyTable == -1)
                {
                    tr.FindChild("btn").FindChild("txt").GetComponent<UILabel>().text = "Сесть";
                }
                
                // With chips on the table, the amount is shown with its icon. Otherwise the plain
                // bet text is shown and the number is blanked.
                if(item[8] != "0")  //facshka on the table
                {
                    tr.FindChild("txtBet").gameObject.SetActive(false);
                    tr.FindChild("icoBet").gameObject.SetActive(true);
                    tr.FindChild("numBet").GetComponent<UILabel>().text = item[8];
                }
                else
                {
                    tr.FindChild("txtBet").gameObject.SetActive(true);
                    tr.FindChild("icoBet").gameObject.SetActive(false);
                    tr.FindChild("numBet").GetComponent<UILabel>().text = string.Empty;
                }

                // Highest seat index the table has. For example, 4 seats gives 3, so in the sample
                // record seats 0 and 1 show users while seats 2 and 3 show as vacant.
                int numPl = int.Parse(item[1]) - 1;

                for (int j = 0; j < 4; j++)
                {
                    if (item[3 + j] != "0")
                    {
                        tr.FindChild(j.ToString()).gameObject.SetActive(true);
                        int idUser = int.Parse(item[3 + j]);
                        // A user MainManager does not have (id -1) is requested with the row and
                        // seat index, and ReadUsedInfo fills the seat later.
                        UserData ud = _mManager.GetUser(idUser);
                        if (ud.id == -1)
                        {
                            NetworkManager.Instance.UserGetInfo(new NetworkManager.NewRequestObjectHandler(ReadUsedInfo), idUser, tr, j);
                        }
                        else
                        {
                            // A known user gets the first word of the login, then either the
                            // cached avatar or a LoadAva download.
                            string[] info = ud.login.Split(' ');
                            tr.FindChild(j.ToString()).FindChild("login").GetComponent<UILabel>().text = info[0];
                            Texture2D texAva = _mManager.GetAva(ud.id);
                            UITexture avaImg = tr.FindChild(j.ToString()).GetComponentInChildren<UITexture>();
                            if (avaImg != null)
                            {
                                // The avatar object is renamed to the user id; vacant seats set it
                                // back to "ava".
                                avaImg.transform.name = ud.id.ToString();
                                if (texAva != null)
                                {
                                    avaImg.mainTexture = texAva;
                                }
                                else
                                {
                                    StartCoroutine(LoadAva(ud.strAvaPath, ud.id, ud.login, avaImg.transform));
                                }
                            }
                        }
                    }
                    else
                    {
                        // An empty seat beyond the table's size is hidden; one within it shows the
                        // vacant label and the no-one icon.
                        if (j > numPl)
                        {
                            tr.FindChild(j.ToString()).gameObject.SetActive(false);
                        }
                        else
                        {
                            tr.FindChild(j.ToString()).gameObject.SetActive(true);
                            tr.FindChild(j.ToString()).FindChild("login").GetComponent<UILabel>().text = "пусто";   
                            UITexture avaImg = tr.FindChild(j.ToString()).GetComponentInChildren<UITexture>();
                            if (avaImg != null)
                            {
                                avaImg.mainTexture = _icoNoOne;
                                avaImg.transform.name = "ava";
                            }
                        }
                    }
                }

                i++;
                // Checked on every pass of the foreach but trims only on the first, since
                // afterwards the row count equals the record count. Objects are destroyed after a
                // 0.1 s delay, while the list entries go at once.
                if (_items.Count > mText.Length)
                {
                    int removeItems = _items.Count - mText.Length;
                    for (int j = 0; j < removeItems; j++)
                    {
                        try
                        {
                            Destroy(_items[_items.Count - 1].gameObject, 0.1f);
                        }
                        catch(Exception ex)
                        {
                            Debug.Log("can't del table: " + ex.Message);
                        }
                        _items.RemoveAt(_items.Count - 1);
                    }
                    bNeedRepos = true;
                }
                if (bNeedRepos)
                {
                    // Relayout happens only after rows were added or removed, so a plain refresh
                    // does not reset the scroll.
                    _tableGride.Reposition();
                    _tableScroll.ResetPosition();
                }
            }
        }
        // An empty reply with rows still listed clears the whole grid.
        if(sendparams.text.Length == 0 && _items.Count != 0)
        {
            ClearTableList();
            _items.Clear();
        }
    }

    //new table
    public void NewTable()
    {
        // Hides the table list first. Unseated, it shows the player slots for this type with
        // Cancel instead of New table. Seated, the same button leaves the table.
        _tableScroll.gameObject.SetActive(false);

        if (_idMyTable == -1)
        {
            randomGame.gameObject.SetActive(false);
            cornerGame.gameObject.SetActive(false);
            chessGame.gameObject.SetActive(false);
            nardsShot.gameObject.SetActive(false);
            nardsLong.gameObject.SetActive(false);
            dominoGame.gameObject.SetActive(false);
            mahjongGame.gameObject.SetActive(false);
            deberchGame.gameObject.SetActive(false);
            belotGame.gameObject.SetActive(false);
            foolClasicGame.gameObject.SetActive(false);
            foolTransferGame.gameObject.SetActive(false);
            thousandGame.gameObject.SetActive(false);
            pineapple.gameObject.SetActive(false);
            preferanceGame.gameObject.SetActive(false);
            kingGame.gameObject.SetActive(false);
            bridgeGame.gameObject.SetActive(false);

            // Closes any convention drop-down left open before the new-game view appears.
            HideConvention();
            SetNumPlayers(randomGame);
            randomGame.gameObject.SetActive(true);
            TweenScale t = chessGame.GetComponent<TweenScale>();
            t.ResetToBeginning();
            t.PlayForward();

            tabNewGame.gameObject.SetActive(true);                    
            tabNewGame.FindChild("btnCansel").gameObject.SetActive(true);

            tab02.transform.FindChild("btnNewTable").gameObject.SetActive(false);
            // Disables the list's collider so rows cannot be picked while a new table is being set
            // up.
            tab02.transform.FindChild("backTables").FindChild("panelScrollTables").GetComponent<BoxCollider>().enabled = false;
        }
        else
        {
            StartCoroutine(ExitTable(_idMyTable));
        }
    }

    public void Convention( Transform tr)
    {
        // Toggles a convention drop-down. A back panel scaled above half height is tweened closed
        // and its arrow reset; one below half is shown, tweened open and its arrow turned −90°.
        // The transform is remembered for HideConvention.
        TweenScale trTween = tr.FindChild("back").GetComponent<TweenScale>();
        if (trTween.transform.localScale.y > 0.5f)
        {
            trTween.PlayReverse();
            tr.FindChild("ico").localEulerAngles = new Vector3(0f, 0f, 0f);
        }
        else if (trTween.transform.localScale.y < 0.5f)
        {
            tr.FindChild("back").gameObject.SetActive(true);
            trTween.ResetToBeginning();
            trTween.PlayForward();
            tr.FindChild("ico").localEulerAngles = new Vector3(0f, 0f, -90f);
        }
        _trConvention = tr;
    }

    private void HideConvention()
    {
        // Closes only the last opened panel and only if it is still open; the reference is dropped
        // either way.
        if (_trConvention == null)
            return;

        TweenScale trTween = _trConvention.FindChild("back").GetComponent<TweenScale>();
        if (trTween.transform.localScale.y > 0.5f)
        {
            trTween.PlayReverse();
            _trConvention.FindChild("ico").localEulerAngles = new Vector3(0f, 0f, 0f);
        }
        _trConvention = null;
    }

    public void EndConventionTweenScale(Transform tr)
    {
        // After a scale tween, a panel left under 0.2 of its height is deactivated, so only
        // closing tweens hide it.
        TweenScale trTween = tr.GetComponent<TweenScale>();
        if (trTween.transform.localScale.y < 0.2f)
        {
            tr.gameObject.SetActive(false);
        }
    }

    //posting new table params
    private IEnumerator AddTable()
    {
        // Reads the current game's convention controls into gParams as "key,value" pairs joined by
        // ';'. Popup choices are counted from 1 and toggles give 1 or 0. It then posts create with
        // type, cp and chips.
        if (_mManager == null)
            yield break;

        if (_bStopReadingTable)
            yield break;

        string gParams = string.Empty;
        // Types 1–5 and 17 share the chess panel. Any type not named, type 13 included, falls
        // through to bridgeGame.
        Transform tr = GlobalData.game_ss_type == 1 || GlobalData.game_ss_type == 2 || GlobalData.game_ss_type == 3 || GlobalData.game_ss_type == 4 || GlobalData.game_ss_type == 5 || GlobalData.game_ss_type == 17 ? chessGame :
                        GlobalData.game_ss_type == 6 ? cornerGame :
                        GlobalData.game_ss_type == 7 ? nardsShot :
                        GlobalData.game_ss_type == 8 ? nardsLong :
                        GlobalData.game_ss_type == 18 ? dominoGame :
                        GlobalData.game_ss_type == 16 ? mahjongGame :
                        GlobalData.game_ss_type == 11 ? deberchGame :
                        GlobalData.game_ss_type == 12 ? belotGame :
                        GlobalData.game_ss_type == 9 ? foolClasicGame :
                        GlobalData.game_ss_type == 10 ? foolTransferGame :
                        GlobalData.game_ss_type == 14 ? thousandGame :
                        GlobalData.game_ss_type == 20 ? pineapple :
                        GlobalData.game_ss_type == 19 ? preferanceGame :
                        GlobalData.game_ss_type == 15 ? kingGame :
                        bridgeGame;

        // Branches compare object names, so each panel needs a distinct name.
        if (tr.name == chessGame.name || tr.name == cornerGame.name)
        {
            bool corner = (tr.name == cornerGame.name) ? true : false;
            tr = (tr.name == chessGame.name) ? chessGame.FindChild("btnConventions").FindChild("back") : cornerGame.FindChild("btnConventions").FindChild("back");

            int raiting = (tr.FindChild("btnRating").GetComponent<UIToggle>().value) ? 1 : 0;

            UIPopupList popList = tr.FindChild("listMatches").GetComponent<UIPopupList>();
            // IndexOf gives −1 for a value not in the items, which becomes 0 after the +1.
            int listMatches = popList.items.IndexOf(popList.value) + 1;

            popList = tr.FindChild("listTimes").GetComponent<UIPopupList>();
            int controlTime = popList.items.IndexOf(popList.value) + 1;

            // int.Parse throws on an empty or non-numeric field, which ends the coroutine before
            // any request is made.
            int time = int.Parse(tr.FindChild("chatTxt").GetComponent<UIInput>().value);

            popList = tr.FindChild("listColors").GetComponent<UIPopupList>();
            int colorFig = popList.items.IndexOf(popList.value) + 1;

            int changeColor = (tr.FindChild("btnChangeColor").GetComponent<UIToggle>().value) ? 1 : 0;

            // Example: chess with rating on, the second match entry, the first time entry, time
            // text 10, the first colour and no colour change gives "1,1;2,2;3,1;4,10;5,1;6,0".
            gParams = "1," + raiting + ";2," + listMatches + ";3," + controlTime + ";4," + time + ";5," + colorFig + ";6," + changeColor;

            // Corners adds the placement choice as key 7.
            if (corner)
            {
                popList = tr.FindChild("listPlasement").GetComponent<UIPopupList>();
                int listPlasement = popList.items.IndexOf(popList.value) + 1;
                gParams += ";7," + listPlasement;
            }
        }
        else if (tr.name == nardsLong.name)   //нарды Длинные
        {
            // Long backgammon has no colour or doubling keys: only rating, match choice and time
            // from chatTxt.
            tr = nardsLong.FindChild("btnConventions").FindChild("back");

            int raiting = (tr.FindChild("btnRating").GetComponent<UIToggle>().value) ? 1 : 0;

            UIPopupList popList = tr.FindChild("listMatches").GetComponent<UIPopupList>();
            int listMatches = popList.items.IndexOf(popList.value) + 1;

            int controlTime = int.Parse(tr.FindChild("chatTxt").GetComponent<UIInput>().value);

            gParams = "1," + raiting + ";2," + listMatches + ";3," + controlTime;
        }
        else if (tr.name == nardsShot.name)   //Нарды Короткие
        {
            tr = nardsShot.FindChild("btnConventions").FindChild("back");

            int raiting = (tr.FindChild("btnRating").GetComponent<UIToggle>().value) ? 1 : 0;

            UIPopupList popList = tr.FindChild("listMatches").GetComponent<UIPopupList>();
            int listMatches = popList.items.IndexOf(popList.value) + 1;

            int controlTime = int.Parse(tr.FindChild("chatTxt").GetComponent<UIInput>().value);

            // Short backgammon adds a doubling toggle as key 4.
            int dDouble = tr.FindChild("btnDouble").GetComponent<UIToggle>().value ? 1 : 0;

            gParams = "1," + raiting + ";2," + listMatches + ";3," + controlTime + ";4," + dDouble;
        }
        else if (tr.name == bridgeGame.name)    //Мост
        {
            tr = bridgeGame.FindChild("btnConventions").FindChild("back");

            int raiting = (tr.FindChild("btnRating").GetComponent<UIToggle>().value) ? 1 : 0;

            int controlTime = int.Parse(tr.FindChild("txtTime").GetComponent<UIInput>().value);

            gParams = "1," + raiting + ";2," + controlTime;
        }
        else if (tr.name == kingGame.name)    //Козел
        {
            tr = kingGame.FindChild("btnConventions").FindChild("back");

            int raiting = (tr.FindChild("btnRating").GetComponent<UIToggle>().value) ? 1 : 0;

            int controlTime = int.Parse(tr.FindChild("txtTime").GetComponent<UIInput>().value);

            int maxTimeForStep = int.Parse(tr.FindChild("txtMaxTime").GetComponent<UIInput>().value);

            UIPopupList popList = tr.FindChild("listOtbiv").GetComponent<UIPopupList>();
            int otbiv = popList.items.IndexOf(popList.value) + 1;

            int eralash = tr.FindChild("btnEralash").GetComponent<UIToggle>().value ? 1 : 0;

            int eralashPlus = tr.FindChild("btnEralashPlus").GetComponent<UIToggle>().value ? 1 : 0;

            popList = tr.FindChild("listMatches").GetComponent<UIPopupList>();
            int boys = popList.items.IndexOf(popList.value) + 1;

            int kingNeeding = tr.FindChild("btnKing").GetComponent<UIToggle>().value ? 1 : 0;

            // King packs eight keys, with the boys choice taken from listMatches as key 7.
            gParams = "1," + raiting + ";2," + controlTime + ";3," + maxTimeForStep
                 + ";4," + otbiv + ";5," + eralash + ";6," + eralashPlus + ";7,"
                 + boys + ";8," + kingNeeding;
        }
        else if (tr.name == preferanceGame.name)    //Преферанс
        {
            tr = preferanceGame.FindChild("btnConventions").FindChild("back");

            int raiting = (tr.FindChild("btnRating").GetComponent<UIToggle>().value) ? 1 : 0;

            UIPopupList popList = tr.FindChild("listMatches").GetComponent<UIPopupList>();
            int typeOfTime = popList.items.IndexOf(popList.value) + 1;

            int controlTime = int.Parse(tr.FindChild("txtTime").GetComponent<UIInput>().value);

            gParams = "1," + raiting + ";2," + typeOfTime + ";3," + controlTime;
        }
        else if (tr.name == pineapple.name)    //Пинэпл
        {
            tr = pineapple.FindChild("btnConventions").FindChild("back");

            int raiting = (tr.FindChild("btnRating").GetComponent<UIToggle>().value) ? 1 : 0;

            int controlTime = int.Parse(tr.FindChild("txtTime").GetComponent<UIInput>().value);

            gParams = "1," + raiting + ";2," + controlTime;
        }
        else if (tr.name == thousandGame.name)    //Тысяча
        {
            tr = thousandGame.FindChild("btnConventions").FindChild("back");

            int raiting = (tr.FindChild("btnRating").GetComponent<UIToggle>().value) ? 1 : 0;

            int controlTime = int.Parse(tr.FindChild("txtTime").GetComponent<UIInput>().value);

            int reservTime = int.Parse(tr.FindChild("txtMaxTime").GetComponent<UIInput>().value);

            UIPopupList popList = tr.FindChild("listMatches").GetComponent<UIPopupList>();
            int typeOfPart = popList.items.IndexOf(popList.value) + 1;

            int goldCircle = tr.FindChild("btnGoldCircle").GetComponent<UIToggle>().value ? 1 : 0;

            int twoOnBarrel = tr.FindChild("btnTwoOnBarrel").GetComponent<UIToggle>().value ? 1 : 0;

            popList = tr.FindChild("listFill").GetComponent<UIPopupList>();
            int listFill = popList.items.IndexOf(popList.value) + 1;

            // Thousand uses two time fields, the part choice, two toggles and the fill choice as
            // keys 1–7.
            gParams = "1," + raiting + ";2," + controlTime + ";3," + reservTime + ";4,"
                 + typeOfPart + ";5," + goldCircle + ";6," + twoOnBarrel + ";7," + listFill;
        }
        else if (tr.name == deberchGame.name)    //Дебрч
        {
            tr = deberchGame.FindChild("btnConventions").FindChild("back");

            int raiting = (tr.FindChild("btnRating").GetComponent<UIToggle>().value) ? 1 : 0;

            UIPopupList popList = tr.FindChild("listMatches").GetComponent<UIPopupList>();
            int typeOfPart = popList.items.IndexOf(popList.value) + 1;

            int controlTime = int.Parse(tr.FindChild("txtTime").GetComponent<UIInput>().value);

            int mars = tr.FindChild("btnMars").GetComponent<UIToggle>().value ? 1 : 0;

            int isDouble = tr.FindChild("btnDouble").GetComponent<UIToggle>().value ? 1 : 0;

            int fourSevents = tr.FindChild("btnFour7").GetComponent<UIToggle>().value ? 1 : 0;

            gParams = "1," + raiting + ";2," + typeOfPart + ";3," + controlTime + ";4,"
                 + mars + ";5," + isDouble + ";6," + fourSevents;
        }
        else if (tr.name == belotGame.name)    //Белот
        {
            tr = belotGame.FindChild("btnConventions").FindChild("back");

            int raiting = (tr.FindChild("btnRating").GetComponent<UIToggle>().value) ? 1 : 0;

            UIPopupList popList = tr.FindChild("listMatches").GetComponent<UIPopupList>();
            int typeOfPart = popList.items.IndexOf(popList.value) + 1;

            int controlTime = int.Parse(tr.FindChild("txtTime").GetComponent<UIInput>().value);

            int mars = tr.FindChild("btnMars").GetComponent<UIToggle>().value ? 1 : 0;

            int doezd = tr.FindChild("btnDoezd").GetComponent<UIToggle>().value ? 1 : 0;

            int kapo = tr.FindChild("btnKapo").GetComponent<UIToggle>().value ? 1 : 0;

            gParams = "1," + raiting + ";2," + typeOfPart + ";3," + controlTime + ";4,"
                 + mars + ";5," + doezd + ";6," + kapo;
        }
        else if (tr.name == foolClasicGame.name)    //Дурак классический
        {
            tr = foolClasicGame.FindChild("btnConventions").FindChild("back");

            int raiting = (tr.FindChild("btnRating").GetComponent<UIToggle>().value) ? 1 : 0;

            UIPopupList popList = tr.FindChild("listMatches").GetComponent<UIPopupList>();
            int typeOfPart = popList.items.IndexOf(popList.value) + 1;

            popList = tr.FindChild("listNumGames").GetComponent<UIPopupList>();
            int numOfMatch = popList.items.IndexOf(popList.value) + 1;

            popList = tr.FindChild("listTimes").GetComponent<UIPopupList>();
            int typeOfTime = popList.items.IndexOf(popList.value) + 1;

            int controlTime = int.Parse(tr.FindChild("txtTime").GetComponent<UIInput>().value);

            gParams = "1," + raiting + ";2," + typeOfPart + ";3," + numOfMatch + ";4," + typeOfTime + ";5," + controlTime;
        }
        else if (tr.name == foolTransferGame.name)     //Дурак переводной
        {
            tr = foolTransferGame.FindChild("btnConventions").FindChild("back");

            int raiting = (tr.FindChild("btnRating").GetComponent<UIToggle>().value) ? 1 : 0;

            UIPopupList popList = tr.FindChild("listNumGames").GetComponent<UIPopupList>();
            int numGames = popList.items.IndexOf(popList.value) + 1;

            popList = tr.FindChild("listTimes").GetComponent<UIPopupList>();
            int typeOfControlTime = popList.items.IndexOf(popList.value) + 1;

            int controlTime = int.Parse(tr.FindChild("txtTime").GetComponent<UIInput>().value);

            gParams = "1," + raiting + ";2," + numGames + ";3," + typeOfControlTime + ";4,"
                 + controlTime;
        }
        else if (tr.name == dominoGame.name)     //Домино
        {
            tr = dominoGame.FindChild("btnConventions").FindChild("back");

            int raiting = (tr.FindChild("btnRating").GetComponent<UIToggle>().value) ? 1 : 0;

            UIPopupList popList = tr.FindChild("listMatches").GetComponent<UIPopupList>();
            int typeGame = popList.items.IndexOf(popList.value) + 1;   //тип игры

            popList = tr.FindChild("listNumGames").GetComponent<UIPopupList>();
            int numGames = popList.items.IndexOf(popList.value) + 1;   //количество партий

            popList = tr.FindChild("listTimes").GetComponent<UIPopupList>();
            int controlTime = popList.items.IndexOf(popList.value) + 1;

            int time = int.Parse(tr.FindChild("txtTime").GetComponent<UIInput>().value);

            popList = tr.FindChild("listLenthOfMatch").GetComponent<UIPopupList>();
            int listLenthOfMatch = popList.items.IndexOf(popList.value) + 1;        //длинна матча

            int bonus6x6 = tr.FindChild("btnBonus").GetComponent<UIToggle>().value ? 1 : 0;

            int fish = tr.FindChild("btnFish").GetComponent<UIToggle>().value ? 1 : 0;

            int rule13 = tr.FindChild("btnRule13").GetComponent<UIToggle>().value ? 1 : 0;

            int firstInDouble = tr.FindChild("btnFirstInDouble").GetComponent<UIToggle>().value ? 1 : 0;

            int iDouble = tr.FindChild("btnDouble").GetComponent<UIToggle>().value ? 1 : 0;

            // Domino has the most keys, 1–11, ending with five toggles.
            gParams = "1," + raiting + ";2," + typeGame + ";3," + numGames + ";4,"
                 + controlTime + ";5," + time + ";6," + listLenthOfMatch + ";7,"
                 + bonus6x6 + ";8," + fish + ";9," + rule13 + ";10," + firstInDouble + ";11,"
                 + iDouble;
        }
        else if (tr.name == mahjongGame.name)    //Маджонг
        {
            tr = mahjongGame.FindChild("btnConventions").FindChild("back");

            int raiting = (tr.FindChild("btnRating").GetComponent<UIToggle>().value) ? 1 : 0;

            UIPopupList popList = tr.FindChild("listMatches").GetComponent<UIPopupList>();
            int typeGame = popList.items.IndexOf(popList.value) + 1;   //тип игры

            popList = tr.FindChild("listRules").GetComponent<UIPopupList>();
            int typeRules = popList.items.IndexOf(popList.value) + 1;   //тип правила перетасовки

            int time = int.Parse(tr.FindChild("txtTime").GetComponent<UIInput>().value);

            int timeR = int.Parse(tr.FindChild("txtTimeR").GetComponent<UIInput>().value);

            int timeGrap = int.Parse(tr.FindChild("txtTimeGrap").GetComponent<UIInput>().value);

            int timeHouse = int.Parse(tr.FindChild("txtTimeHouse").GetComponent<UIInput>().value);

            int iDouble = tr.FindChild("btnDouble").GetComponent<UIToggle>().value ? 1 : 0;

            int mizer = tr.FindChild("btnMizer").GetComponent<UIToggle>().value ? 1 : 0;

            // Mahjong sends four separate time fields as keys 4–7.
            gParams = "1," + raiting + ";2," + typeGame + ";3," + typeRules + ";4,"
                 + time + ";5," + timeR + ";6," + timeGrap + ";7," + timeHouse + ";8,"
                + iDouble + ";9," + mizer;
        }

        // The create request carries the game type, player count and bet label.
        WWWForm form = new WWWForm();

        form.AddField("api", "stols");
        form.AddField("func", "create");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("tid", GlobalData.game_ss_type);
        form.AddField("cp", _numPlRandom);
        form.AddField("chips", _betTxt.text);

        WWW wwwRequest = new WWW(GlobalData.URL, form);
        yield return wwwRequest;
        if (wwwRequest.error != null)
        {
            Debug.Log("create:(" + GlobalData.game_ss_type + ") :" + wwwRequest.error);
        }
        else
        {
            // An empty reply is ignored. Otherwise the text is split by ',', and a first part of
            // ok carries the new table id.
            if (wwwRequest.text.Length > 0)
            {
                string[] fInfo = wwwRequest.text.Split(',');
                if (fInfo[0] == "ok")        //ok,1
                {
                    // Unmarks the row the player had picked, since the player now sits at the new
                    // table.
                    if (_selTable != null)
                    {
                        _selTable.transform.FindChild("selection").gameObject.SetActive(false);
                        _selTable = null;
                    }
                    _idMyTable = int.Parse(fInfo[1]);
                    tab02.transform.FindChild("btnCancel").gameObject.SetActive(true);
                    tab02.transform.FindChild("btnNewTable").gameObject.SetActive(false);
                    _tableScroll.UpdatePosition();

                    // Starts polling once a second for the game start at the new table.
                    bCheckGame = true;
                    _mManager.requestGameID = GlobalData.game_ss_type;
                    StartCoroutine(IsStartGame(GlobalData.game_ss_type, 1));
                }
                else if(wwwRequest.text == "energy_low")
                {
                    Debug.Log("create:" + wwwRequest.text);
                    // On energy_low, the search view is reset and the no-chips panel opens. Other
                    // replies leave everything as it was.
                    CanselRandomGame();
                    CheckFishka();
                }
            }
        }
        wwwRequest.Dispose();
    }

    public bool JointToGame()
    {
        // Returns false with no selected row or no rows. True means a join or switch was started,
        // not that it succeeded.
        if (_selTable == null || _items.Count == 0)
            return false;

        JointToTable(_selTable.name);
        return true;
    }

    //join to selected game
    private void JointToTable(string nameTable)
    {
        // The table id is part 1 of the row name. Unseated, the player joins directly. Seated,
        // picking the same table does nothing, and another table is reached through exit and then
        // join.
        string[] nameInfo = nameTable.Split(',');
        if (_idMyTable == -1)    //если мы не на одном из столов
        {
            int idTable = int.Parse(nameInfo[1]);
            StartCoroutine(JoinToTable(idTable));
        }
        else if(_idMyTableWillbe == -1)
        {
            int idTable = int.Parse(nameInfo[1]);
            if(idTable == _idMyTable)   //we chose the same table which we seat at
            {                
                return;
            }
            StartCoroutine(ExitTableToNew(_idMyTable, idTable));
        }
    }

    private IEnumerator JoinToTable(int idTable)
    {
        // Posts add for the table. On ok the player is seated, polling starts and the tab buttons
        // swap. On energy_low the no-chips panel opens. Any other text leaves the state unchanged.
        if (_mManager == null)
            yield break;

        WWWForm form = new WWWForm();

        form.AddField("api", "stols");
        form.AddField("func", "add");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("sid", idTable);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("add=" + www.error);
        }
        else if (www.text == "ok")
        {

            _idMyTable = idTable;
            bCheckGame = true;
            _mManager.requestGameID = GlobalData.game_ss_type;
            StartCoroutine(IsStartGame(GlobalData.game_ss_type, 1));

            tab02.transform.FindChild("btnCancel").gameObject.SetActive(true);
            tab02.transform.FindChild("btnNewTable").gameObject.SetActive(false);
            _bet.SetActive(false);
            _tableScroll.UpdatePosition();
        }
        else if(www.text == "energy_low")
        {
            Debug.Log("add:" + www.text);
            CheckFishka();
        }
        www.Dispose();
    }

    public void ExitFromMyTable()
    {
        // Does nothing while unseated.
        if (_idMyTable == -1)
            return;

        StartCoroutine(ExitTable(_idMyTable));
    }

    //покидаем Созданный нами стол
    private IEnumerator ExitTable(int idTable)
    {
        if (_mManager == null)
            yield break;

        // The list and the Cancel button change before the request. The seat, the poll flag and
        // New table change only when the reply is ok.
        _tableScroll.gameObject.SetActive(true);
        tab02.transform.FindChild("btnCancel").gameObject.SetActive(false);

        WWWForm form = new WWWForm();

        form.AddField("api", "stols");
        form.AddField("func", "exit");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("sid", idTable);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("exit=" + www.error);
        }
        else if (www.text == "ok")
        {
            // Clearing bCheckGame ends the game-start poll for the old table.
            _idMyTable = -1;
            bCheckGame = false;
            tab02.transform.FindChild("btnNewTable").gameObject.SetActive(true);
            _bet.SetActive(true);
            _tableScroll.UpdatePosition();
        }
        www.Dispose();
    }

    private IEnumerator ExitTableToNew(int idTable, int idNewTable)
    {
        // Chains exit and add in one coroutine; add is sent only after exit returns ok.
        if (_mManager == null)
            yield break;

        WWWForm form = new WWWForm();

        form.AddField("api", "stols");
        form.AddField("func", "exit");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("sid", idTable);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("ExitTableToNew: exit=" + www.error);
        }
        else if (www.text == "ok")
        {
            // Between the two requests the page shows the unseated state, so a failed add leaves
            // the player standing.
            bCheckGame = false;
            _idMyTable = -1;
            tab02.transform.FindChild("btnCancel").gameObject.SetActive(false);
            tab02.transform.FindChild("btnNewTable").gameObject.SetActive(true);
            _bet.SetActive(true);

            WWWForm formNew = new WWWForm();

            formNew.AddField("api", "stols");
            formNew.AddField("func", "add");
            formNew.AddField("hash", _mManager.GetHash());
            formNew.AddField("sid", idNewTable);

            WWW wwwNew = new WWW(GlobalData.URL, formNew);
            yield return wwwNew;
            if (wwwNew.error != null)
            {
                Debug.Log("ExitTableToNew add=" + wwwNew.error);
            }
            else if (wwwNew.text == "ok")
            {
                _idMyTableWillbe = -1;
                _idMyTable = idNewTable;
                bCheckGame = true;
                _mManager.requestGameID = GlobalData.game_ss_type;
                // After a switch, polling runs every 0.5 s instead of every second.
                StartCoroutine(IsStartGame(GlobalData.game_ss_type, 0.5f));

                tab02.transform.FindChild("btnCancel").gameObject.SetActive(true);
                tab02.transform.FindChild("btnNewTable").gameObject.SetActive(false);
                _bet.SetActive(false);
                _tableScroll.UpdatePosition();
            }
        }
        www.Dispose();

    }

    //наблюдать за игрой
    public bool OnTableLookGame()
    {        
        // Watching is possible only while unseated and with a row selected. The game id is part 2
        // of the row name. A zero id is only logged, but the method still returns true.
        bool bRet = false;
        if (_idMyTable == -1 && _selTable != null)
        {
            string[] item = _selTable.name.Split(',');
            int idGame = int.Parse(item[2]);
            if(idGame != 0)
            {
                StartCoroutine(InitGuest(idGame));
            }
            else
            {
                Debug.Log("idGame=0");
            }
            bRet = true;
        }
        return bRet;
    }

    //набдюдатель заходит на игру
    private IEnumerator InitGuest(int idGame)
    {
        // Posts init_guest with the game type as api_2 and the game id as gid.
        WWWForm form = new WWWForm();

        form.AddField("api", "games");
        form.AddField("api_2", GlobalData.game_ss_type);
        form.AddField("func", "init_guest");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("gid", idGame);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("init_guest:(" + idGame + ") :" + www.error);
        }
        else if(www.text.Length > 0)
        {
            // A non-empty reply is passed whole to RunGame as guest data, after game_ss_idnt takes
            // the game id.
            _mManager.requestGameID = GlobalData.game_ss_type;
            GlobalData.game_ss_idnt = idGame;
            RunGame(_mManager.requestGameID, www.text, BaseGame.ENTER_STATUS.Guest);
            Debug.Log("init_guest=" + www.text);
        }
        else
        {
            Debug.Log("init_guest=" + www.text);
        }
        www.Dispose();
    }

    public void SelectTable(string nameTable)
    {
        // Highlights the row whose name matches exactly and unmarks the previous one. With no
        // match, the old selection stays.
        foreach (var a in _items.Where(item => item.name == nameTable))
        {
            if (_selTable != null)
            {
                _selTable.transform.FindChild("selection").gameObject.SetActive(false);
            }

            _selTable = a;
            _selTable.transform.FindChild("selection").gameObject.SetActive(true);
        }
    }

    private void ClearTableList()
    {
        // Does nothing if the grid is not assigned.
        if(_tableGride == null)        
            return;

        // Destroys every child of the grid, not only the tracked rows, with a 0.1 s delay, then
        // empties _items and resets the layout.
        foreach (Transform tr in _tableGride.transform)
        {
            Destroy(tr.gameObject, 0.1f);
        }
        _items.Clear();
        _tableGride.Reposition();
        _tableScroll.ResetPosition();
    }
    #endregion
    #endregion
    //-------------------------------------TABLE PAGE-------------------------------------//

    ///==========================запуск Случайной игры========================/////
    private IEnumerator PlayRandomGame()
    {
        // Posts games_go with type, player count and the bet label.
        if (_mManager == null)
            yield break;

        WWWForm form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", "main");
        form.AddField("func", "games_go");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("tid", GlobalData.game_ss_type);
        form.AddField("cp", _numPlRandom);
        form.AddField("chips", _betTxt.text);

        WWW wwwRequest = new WWW(GlobalData.URL, form);
        yield return wwwRequest;
        if (wwwRequest.error != null)
        {
            Debug.Log("games_go:(" + GlobalData.game_ss_type + ") :" + wwwRequest.error);
        }
        else
        {
            // ok starts polling once a second. Any other reply cancels the search view, after
            // opening the no-chips panel for energy_low. A network error is only logged.
            if (wwwRequest.text == "ok")
            {
                bCheckGame = true;
                _mManager.requestGameID = GlobalData.game_ss_type;
                StartCoroutine(IsStartGame(GlobalData.game_ss_type, 1));
            }
            else
            {
                if(wwwRequest.text == "energy_low")
                {
                    CheckFishka();
                }
                CanselRandomGame();
            }
        }
        wwwRequest.Dispose();
    }

    //each second check - startet game?
    private IEnumerator IsStartGame(int id, float waitTime)
    {
        // Waits first, then posts games_check, and repeats while bCheckGame holds. An error ends
        // polling, and ok enters the game as a player. Any other text keeps polling, so clearing
        // bCheckGame elsewhere is what stops a search or a seat wait.
        if (_mManager == null)
            yield break;

        while (bCheckGame)
        {
            yield return new WaitForSeconds(waitTime);
            Debug.Log("IsStartGame");
            WWWForm form = new WWWForm();

            form.AddField("api", "games");
            form.AddField("api_2", "main");
            form.AddField("func", "games_check");
            form.AddField("hash", _mManager.GetHash());
            form.AddField("tid", id);

            WWW wwwWait = new WWW(GlobalData.URL, form);
            yield return wwwWait;
            if (wwwWait.error != null)
            {
                Debug.Log("games_check Error: " + wwwWait.error);
                bCheckGame = false;
            }
            else
            {
                if (wwwWait.text == "ok")
                {
                    // RunGame stops all coroutines, this one included; the loop would end anyway
                    // on the next line.
                    RunGame(id, string.Empty, BaseGame.ENTER_STATUS.Player);
                    bCheckGame = false;
                }
            }
            wwwWait.Dispose();
        }
    }

    //check game type, enter game
    private void RunGame(int idType, string strGuestData, BaseGame.ENTER_STATUS entrStatus)
    {
        // Order matters: the stop flag and StopAllCoroutines end the table poll and start checks,
        // the preload screen closes, ClearInfo resets the page, and only then does MainManager
        // launch the game.
        _bStopReadingTable = true;//остановить таблицу

        // Stops the coroutine that called RunGame, but this method still finishes because it is
        // not a coroutine itself.
        StopAllCoroutines();

        PreLoadGame.Instance.ClosePreLoad();
        ClearInfo();

        // Type ids map to GlobalData.GAME_TYPE values; any other id closes the page without
        // starting a game.
        if (idType == 1)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.Chess, 0f, strGuestData, entrStatus);
        }
        else if (idType == 2)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.ChessGiveaway, 0f, strGuestData, entrStatus);
        }
        else if (idType == 3)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.Checkers, 0f, strGuestData, entrStatus);
        }
        else if (idType == 4)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.CheckersGiveaway, 0f, strGuestData, entrStatus);
        }
        else if (idType == 5)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.CheckersTwoSteps, 0f, strGuestData, entrStatus);
        }
        else if (idType == 17)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.Reversi, 0f, strGuestData, entrStatus);
        }
        else if (idType == 6)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.Corners, 0f, strGuestData, entrStatus);
        }
        else if (idType == 7)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.BackgammonShort, 0f, strGuestData, entrStatus);
        }
        else if (idType == 8)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.Backgammon, 0f, strGuestData, entrStatus);
        }
        else if (idType == 9)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.FoolClassic, 0f, strGuestData, entrStatus);
        }
        else if (idType == 10)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.FoolTransfer, 0f, strGuestData, entrStatus);
        }
        else if (idType == 18)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.Domino, 0f, strGuestData, entrStatus);
        }
        else if (idType == 11)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.Deberch, 0f, strGuestData, entrStatus);
        }
        else if (idType == 12)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.Belot, 0f, strGuestData, entrStatus);
        }
        else if (idType == 16)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.Mahjong, 0f, strGuestData, entrStatus);
        }
        else if (idType == 14)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.Thousand, 0f, strGuestData, entrStatus);
        }
        else if (idType == 20)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.Pineapple, 0f, strGuestData, entrStatus);
        }
        else if (idType == 19)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.Preference, 0f, strGuestData, entrStatus);
        }
        else if (idType == 15)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.King, 0f, strGuestData, entrStatus);
        }
        else if (idType == 13)
        {
            _mManager.PlayGame(GlobalData.GAME_TYPE.Bridge, 0f, strGuestData, entrStatus);
        }         
    }

    ///--------------no fishka-----------------///
    
    private void CheckFishka()
    {
        // Requests the free-chip status in mode 1 and shows the no-energy panel at once with an
        // empty label. FishkaFreeTimer fills the label when the reply arrives.
        NetworkManager.Instance.FishkaGetFree(new NetworkManager.NewRequestEventHandler(FishkaFreeTimer), 1);

        _txtFishkaFree.text = string.Empty;
        trNoEnergy.gameObject.SetActive(true);
    }

    private void FishkaFreeTimer(object sender, AnswerWebParams sendparams)
    {
        // The reply is mode;value, and replies with fewer than two parts are ignored.
        if (string.IsNullOrEmpty(sendparams.text))
            return;

        string[] mText = sendparams.text.Split(';');
        if (mText.Length < 2)
            return;

        // Mode 1: −1 means unavailable, 0 means ready to collect, and a positive count starts the
        // countdown.
        if (mText[0] == "1")
        {
            int val = int.Parse(mText[1]);
            if (val == -1)
            {
                _txtFishkaFree.text = "Недоступны";
                _isTimersFishkaFree = false;
            }
            else if (val == 0)
            {
                _isTimersFishkaFree = false;
                _txtFishkaFree.text = "Готово. Заберите фишки в магазине!";
            }
            else
            {
                _timeStarting = val;
                _txtFishkaFree.text = string.Empty;
                StartCoroutine(FishkaFreeTimerShow());
            }
        }
        else if (mText[0] == "2")
        {

            // Mode 2: ok means taken, −1 means unavailable, and anything else is parsed as the
            // seconds to count down.
            if (mText[1] == "ok")
            {
                _txtFishkaFree.text = "Взяты!";
            }
            else if (mText[1] == "-1")
            {
                _txtFishkaFree.text = "Недоступны";
                _isTimersFishkaFree = false;
            }
            else
            {
                _timeStarting = int.Parse(mText[1]);
                _txtFishkaFree.text = string.Empty;
                StartCoroutine(FishkaFreeTimerShow());
            }
        }
    }

    private IEnumerator FishkaFreeTimerShow()
    {
        // A second start while a countdown runs just returns. _timeStarting has already been
        // replaced, so the running loop carries on from the new value.
        if (_isTimersFishkaFree)
            yield break;

        _isTimersFishkaFree = true;
        while (_isTimersFishkaFree)
        {
            yield return new WaitForSeconds(1f);
            Debug.Log("FishkaFreeTimerShow()");
            // Counts down once a second. When it goes below zero, the loop stops and the ready
            // text is shown.
            _timeStarting--;
            if (_timeStarting < 0)
            {
                _isTimersFishkaFree = false;
                _txtFishkaFree.text = "Готово. Заберите фишки в магазине!";
                yield break;
            }

            // Prints hours:minutes:seconds; for example, 3725 seconds gives 01:02:05.
            TimeSpan t = TimeSpan.FromSeconds((double)_timeStarting);
            _txtFishkaFree.text = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
        }
    }//

    //when we add to game read user's info
    private void ReadUsedInfo(object sender, AnswerWebParams wwwGet, Transform trTable)
    {
        // The reply is seat;id;login;avatar path, where seat is the child name 0–3 that TablesInfo
        // passed along. A single-part reply means there is nothing to show.
        string[] mText = wwwGet.text.Split(';');
        if(mText.Length == 1)
        {
            return;
        }

        // A row destroyed while the request ran arrives as null and is skipped.
        if (trTable == null)
            return;

        int idUser = int.Parse(mText[1]);
        string login = mText[2];
        string urlAva = mText[3];
        // The seat shows only the first word of the login; the whole login goes on to LoadAva.
        string[] info = login.Split(' ');
        trTable.FindChild(mText[0]).FindChild("login").GetComponent<UILabel>().text = info[0];
        UITexture avaImg = trTable.FindChild(mText[0]).GetComponentInChildren<UITexture>();
        if (avaImg != null)
        {
            avaImg.transform.name = idUser.ToString();
            StartCoroutine(LoadAva(urlAva, idUser, login, avaImg.transform));
        }
    }

    //load avatar
    private IEnumerator LoadAva(string path, int idUser, string login, Transform item)
    {
        // An empty path skips the download, leaving the seat's current picture.
        if (string.IsNullOrEmpty(path))
            yield break;

        string url = GlobalData.URL2 + path;
        WWW www = new WWW(url);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("ava: " + www.error + " url=" + url);
        }
        else
        {
            // The 100×100 texture is a starting size; LoadImageIntoTexture replaces it with the
            // downloaded image and its size.
            Texture2D text2D = new Texture2D(100, 100);
            www.LoadImageIntoTexture(text2D);

            // If the target object was destroyed during the download, the texture is dropped and
            // not passed to AddAvaItem.
            if(item == null)
            {
                yield break;
            }

            UITexture txtAva = item.GetComponent<UITexture>();
            if(txtAva == null)
            {
                _txtError.text = "loadAva: txtAva == nul";
            }
            else
            {
                txtAva.mainTexture = text2D;
            }            
                       
            // The texture is passed to MainManager's AddAvaItem with the id, path and login, even
            // when the target had no UITexture.
            _mManager.AddAvaItem(idUser, path, login, text2D);
        }
        www.Dispose();
    }
}
