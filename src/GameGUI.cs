/*
 * Runs the in-game overlay: four player avatar slots, a score panel, chat window, bottom button
 * bar, guest list, tips panel, give-up dialog and end-of-game status. At Start each panel's
 * resting position is saved and the panel is tweened off-screen at zero scale, so later toggles
 * can slide it back; boolean flags record which panels are open. Player data comes from
 * NetworkManager callbacks or form posts to GlobalData.URL, fills the avatar slots and _plsInfo,
 * and GameCounts waits until _plsInfo reaches the expected size before filling the score names.
 * Avatars come from MainManager's cache or are downloaded from GlobalData.URL2 plus a path. The
 * polling coroutines stop when _bLooping or bPanelGuest turns false.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// The avatar slots trAva_01 to trAva_04, _plsInfo, _panelEnd, _currGame and GetAvaPrize are used
/// but not declared in this class, so they come from GameGuiBase.
/// </summary>
public class GameGUI : GameGuiBase
{
    #region variables
	
    /// <summary>
    /// Found by tag in Start and looked up again in SetMySelf if still null; most network
    /// coroutines return early when it is null.
    /// </summary>
    private MainManager     _mManager;     

    public  Transform       _panelBottom;
    /// <summary>
    /// True means the bottom bar is collapsed; Start leaves it false and does not move the bar, so
    /// the bar starts visible.
    /// </summary>
    private bool            bPanelBottom;
    /// <summary>
    /// Resting position of the bottom bar; ShowDownPanel returns the bar here when it expands.
    /// </summary>
    private Vector2         saveBottomPos;

    #region count
    public GameObject       _panelCount;
    /// <summary>
    /// True while the score panel is open; ShowPanelCount flips it and SetCountOfGame reads it to
    /// open the panel only when it is closed.
    /// </summary>
    private bool            bPanelCount;
    /// <summary>
    /// Where the score panel slides back to; it is saved again on every close, so a position
    /// changed by anchoring while the panel was open is kept.
    /// </summary>
    private Vector2         saveCountPos;
    /// <summary>
    /// Set by Update when the screen size changes while the score panel is closed; the next
    /// MoveScaleObject on the panel re-anchors it instead of tweening its position.
    /// </summary>
    private bool            _needResizeCount; 
    public UIButton         _btnCount;
    #endregion

    #region chat  
    public Transform        btnChatOut;                     //button to open chat window
    public Transform        _panelDownButtons;              //buttons bar
    public GameObject       _panelChat;                     //chat window
    public ChatPage         _chatPage;                      //chat view
    private bool            bPanelChat;
    private Vector2         saveChatPos;
    /// <summary>
    /// Same resize flag as _needResizeCount, for the chat window.
    /// </summary>
    private bool            _needResizeChat;
    #endregion

    #region guest
    public GameObject       _panelGuests;
    private Vector2         saveGuestPos;
    private bool            bPanelGuest;
    public UIButton         _btnGuests;
    public GameObject       _itemGuestPrefab;
    public UIGrid           _grideGuest;
    public UIScrollView     _viewGuest;
    public UIScrollBar      _scrollGuest;
    #endregion
	
    #region panel with all info
    public GameObject       _panelInfo;
    /// <summary>
    /// Flipped by onCompleteMove after each finished MovePanel tween; while false, NewChatMessage
    /// shows the new-message marker.
    /// </summary>
    private bool            panelInfoState;
	
    //on the panel
    public CountPart        _countPart;
    public ProfilePage      _profilePage;
    #endregion

    #region Avatar's timer
    /// <summary>
    /// Child objects named "timer" under each avatar slot, found in Start; SetActivePlayer shows
    /// them.
    /// </summary>
    private Transform trAva_01Timer;
    private Transform trAva_02Timer;
    private Transform trAva_03Timer;
    private Transform trAva_04Timer;
    #endregion

    #region Animation green ramka
    /// <summary>
    /// Child objects named "ramkaGreen" under each avatar slot; SetAvaGreen shows at most one of
    /// them.
    /// </summary>
    private Transform trRamkaGreen01;
    private Transform trRamkaGreen02;
    private Transform trRamkaGreen03;
    private Transform trRamkaGreen04;
    #endregion

    /// <summary>
    /// Player count passed to GetAvaCount and GetAvaPrize to pick the matching avatar textures on
    /// the score and prize panels.
    /// </summary>
    private int _numPlayers;

    public GameObject       _chatNewMess;
    public GameObject       _panelGiveUp;
    public GameObject       _panelTips;
    /// <summary>
    /// Read by TipTweenPosFinish to tell whether the tips tween that just finished was closing the
    /// panel.
    /// </summary>
    private bool            _bTipsOpen = false;

    /// <summary>
    /// Screen size seen on the last frame, compared in Update to spot a resize.
    /// </summary>
    private Vector2         _lastScreenSize;

    /// <summary>
    /// Cleared by OnDisable and by GameExitQuery, which ends the waiting loop in GameCounts;
    /// OnEnable sets it again.
    /// </summary>
    private bool _bLooping = true;
    #endregion

    #region Start and Update
    void Start()
    {
        GameObject manager = GameObject.FindGameObjectWithTag("MainManager");
        if (manager != null)
        {
            _mManager = manager.GetComponent<MainManager>();
        }

        // Seeding with the current size keeps the first Update from reporting a resize.
        _lastScreenSize = new Vector2(Screen.width, Screen.height);

        // Each slot must have a child named "timer", or FindChild returns null and the next line
        // throws; all timers start hidden.
        trAva_01Timer = trAva_01.FindChild("timer");
        trAva_01Timer.gameObject.SetActive(false);
        trAva_02Timer = trAva_02.FindChild("timer");
        trAva_02Timer.gameObject.SetActive(false);
        trAva_03Timer = trAva_03.FindChild("timer");
        trAva_03Timer.gameObject.SetActive(false);
        trAva_04Timer = trAva_04.FindChild("timer");
        trAva_04Timer.gameObject.SetActive(false);

        trRamkaGreen01 = trAva_01.FindChild("ramkaGreen");
        trRamkaGreen02 = trAva_02.FindChild("ramkaGreen");
        trRamkaGreen03 = trAva_03.FindChild("ramkaGreen");
        trRamkaGreen04 = trAva_04.FindChild("ramkaGreen");
        
        panelInfoState = false;

        // Starts an empty player list; SetUserInfo and LoadUserInfo each add one entry per
        // opponent.
        _plsInfo = new List<GameGuiBase.PlayerInfo>();       

        #region count panel
        // The position is saved before the panel is sent to y -600 at zero scale, so
        // ShowPanelCount can bring it back to where the scene placed it.
        saveCountPos = new Vector2(_panelCount.transform.localPosition.x, _panelCount.transform.localPosition.y);
        StartCoroutine(MoveScaleObject(_panelCount, saveCountPos.x, -600, 0, Vector3.zero, true, true));
        bPanelCount = false;
        #endregion

        #region chat panel
        saveChatPos = new Vector2(_panelChat.transform.localPosition.x, _panelChat.transform.localPosition.y);
        StartCoroutine(MoveScaleObject(_panelChat, saveChatPos.x, -600, 0, Vector3.zero, true, true));
        bPanelChat = false;
        #endregion

        #region chat bottom buttons panel
        // Only the position is saved; the bar is not moved here.
        saveBottomPos = new Vector2(_panelBottom.localPosition.x, _panelBottom.localPosition.y);
        bPanelBottom = false;
        #endregion

        #region guests panel
        saveGuestPos = new Vector2(_panelGuests.transform.localPosition.x, _panelGuests.transform.localPosition.y);
        StartCoroutine(MoveScaleObject(_panelGuests, saveGuestPos.x, -600, 0, Vector3.zero, true, true));
        bPanelGuest = false;
        #endregion

        // Hides the loading panel if one with this tag is in the scene.
        GameObject pp = GameObject.FindGameObjectWithTag("panelPreloader");
        if (pp != null)
        {
            pp.SetActive(false);
        }

        #region profile panel
        GameObject prg = GameObject.FindGameObjectWithTag("GuiMenuController"); 
        if (prg != null)
        {
            // ShowProfile calls into this page, so a GuiMenuController with a ProfilePage child is
            // needed before profiles can be opened.
            _profilePage = prg.transform.FindChild("ProfilePage").GetComponent<ProfilePage>();
        }
        #endregion

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.RunGame();
        }
    }

    void OnEnable()
    {
        _bLooping = true;
    }

    void OnDisable()
    {
        _bLooping = false;
    }

    /// <summary>
    /// Flags only the panels that are closed at the moment of a resize. Example: the window changes
    /// from 1024x768 to 1280x720 while the score panel is closed, so _needResizeCount becomes true
    /// and the next open re-anchors the panel.
    /// </summary>
    void Update()
    {
        Vector2 nowScreenSize = new Vector2(Screen.width, Screen.height);
        if (_lastScreenSize != nowScreenSize)
        {
            _lastScreenSize = nowScreenSize;
            if (!bPanelCount) _needResizeCount = true;
            if (!bPanelChat) _needResizeChat = true;
        }
    }
    #endregion

    #region general function

    public override GameObject GetChatobject()
    {
        return _chatPage.gameObject;
    }

    /// <summary>
    /// Waits 2 seconds before checking the player list and applies no initial score.
    /// </summary>
    public override void InitCounts(int numPls)
    {
        StartCoroutine(GameCounts(numPls, 2.0f, string.Empty));
    }

    /// <summary>
    /// with delay
    /// </summary>
    public override void InitCounts(int numPls, float delay)
    {
        StartCoroutine(GameCounts(numPls, delay, string.Empty));
    }

    /// <summary>
    /// with delay and initial count
    /// </summary>
    public override void InitCounts(int numPls, string count)
    {
        StartCoroutine(GameCounts(numPls, 2.0f, count));
    }

    /// <summary>
    /// After the initial delay, checks every 3 seconds until _plsInfo holds numPls entries or
    /// _bLooping is cleared, then passes the first word of each nick, in position order 1 up to the
    /// list size, to the score panel. Example: nicks "Player One" at position 1 and "Guest" at 2
    /// give AddCount("Player", "Guest"). A list size other than 2, 3 or 4 adds no names.
    /// </summary>
    IEnumerator GameCounts(int numPls, float delay, string count)
    {
        yield return new WaitForSeconds(delay);
        while (_bLooping && numPls != _plsInfo.Count)
        {
            yield return new WaitForSeconds(3.0f);
            Debug.Log("GameCounts");
        }

        if (_plsInfo.Count == 2)
        {
            string[] arrayNick01 = GetPlayerInfo(1).nick.Split(' ');
            string[] arrayNick02 = GetPlayerInfo(2).nick.Split(' ');
            _countPart.AddCount(arrayNick01[0], arrayNick02[0]);
        }
        else if (_plsInfo.Count == 3)
        {
            string[] arrayNick01 = GetPlayerInfo(1).nick.Split(' ');
            string[] arrayNick02 = GetPlayerInfo(2).nick.Split(' ');
            string[] arrayNick03 = GetPlayerInfo(3).nick.Split(' ');
            _countPart.AddCount(arrayNick01[0], arrayNick02[0], arrayNick03[0]);
        }
        else if (_plsInfo.Count == 4)
        {
            string[] arrayNick01 = GetPlayerInfo(1).nick.Split(' ');
            string[] arrayNick02 = GetPlayerInfo(2).nick.Split(' ');
            string[] arrayNick03 = GetPlayerInfo(3).nick.Split(' ');
            string[] arrayNick04 = GetPlayerInfo(4).nick.Split(' ');
            _countPart.AddCount(arrayNick01[0], arrayNick02[0], arrayNick03[0], arrayNick04[0]);
        }

        // A non-empty score string goes through SetCountOfGame with showCounts true, which also
        // opens the score panel if it is closed.
        if (count.Length != 0)
        {
            SetCountOfGame(count, true);
        }
    }

    /// <summary>
    /// return player info by position
    /// </summary>
    GameGuiBase.PlayerInfo GetPlayerInfo(int pos)
    {
		// Returns the first entry whose posPl equals pos; when none matches, a new PlayerInfo
		// built with -1 is returned instead of null.
		GameGuiBase.PlayerInfo result = new PlayerInfo(-1);
		foreach (GameGuiBase.PlayerInfo playerInfo in _plsInfo.Where(playerInfo => playerInfo.posPl == pos))
		{
			result = playerInfo;
			break;
		}
        return result;
    }

    /// <summary>
    /// send number of players in game
    /// </summary>
    /// <param name="numPls">number of players</param>
    public override void SetNumPlayers(int numPls)
    {
        // Only stores the value; SetMySelf overwrites it too.
        _numPlayers = numPls;     
    }

    /// <summary>
    /// hide unused ava's
    /// </summary>
    /// <param name="numPls"></param>
    public override void HideLeftAvas(int numPls)
    {
        // 2 enables the TweenPosition on slots 1 and 2 and hides slots 3 and 4; 3 hides only slot
        // 4; 0 hides all four; any other value changes nothing.
        if (numPls == 2)
        {
            trAva_01.GetComponent<TweenPosition>().enabled = true;
            trAva_02.GetComponent<TweenPosition>().enabled = true;
            trAva_03.gameObject.SetActive(false);
            trAva_04.gameObject.SetActive(false);
        }
        else if (numPls == 3)
        {
            trAva_04.gameObject.SetActive(false);
        }
        else if (numPls == 0)
        {
            trAva_01.gameObject.SetActive(false);
            trAva_02.gameObject.SetActive(false);
            trAva_03.gameObject.SetActive(false);
            trAva_04.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// show information about you, your ava
    /// </summary>
    /// <param name="posPl">your position in game</param>
    /// <param name="numPls">num of player in game</param>
    public override void SetMySelf(int posPl, int numPls)
    {
        // If Start has not found the manager yet, the tag lookup is tried again; without a manager
        // the slot is left untouched.
        _numPlayers = numPls;
        if (_mManager == null)
        {
            GameObject manager = GameObject.FindGameObjectWithTag("MainManager"); 
            if (manager != null)
            {
                _mManager = manager.GetComponent<MainManager>();
            }
        }
        if (_mManager == null)
        {
            Debug.Log("_mManager is null");
            return;
        }
        // Positions 1 to 3 pick their own slot and any other value falls to slot 4; for example
        // posPl 2 selects trAva_02.
        Transform trAva = posPl == 1 ? trAva_01 : (posPl == 2 ? trAva_02 : (posPl == 3 ? trAva_03 : trAva_04));
        trAva.gameObject.SetActive(true);
        trAva.FindChild("loginTXT").GetComponent<UILabel>().text = GlobalData.user_login;
        Texture2D avaTexture = _mManager.GetAva(_mManager._myId);
        // Either texture may be null, so each is checked before the cached avatar is assigned.
        UITexture txtCount = _countPart.GetAvaCount(posPl, _numPlayers);
        UITexture txtPrize = GetAvaPrize(_panelEnd, posPl, _numPlayers);
        if (avaTexture != null)
        {
            if (txtCount != null) txtCount.mainTexture = avaTexture;
            if (txtPrize != null) txtPrize.mainTexture = avaTexture;
            trAva.FindChild("avatar").GetComponent<UITexture>().mainTexture = avaTexture;
        }
        else
        {
            // With no cached avatar, the picture at GlobalData.pathAva is downloaded and put into
            // the slot, score and prize textures alike.
            StartCoroutine(LoadAva(GlobalData.pathAva, trAva.FindChild("avatar").GetComponent<UITexture>(), txtCount, txtPrize));
        }
        trAva.GetComponent<AvaAnim>().SetAsMyAva();
        // The name "my" is what ShowProfile and SetUserInfo look for to recognise the local
        // player's slot.
        trAva.name = "my";
    }

    /// <summary>
    /// get data about opponent
    /// </summary>
    public override void GetUserInfo(int posPl)
    {
        // Asynchronous; the reply is handled by SetUserInfo.
        NetworkManager.Instance.GetPlayerInfo(new NetworkManager.NewRequestEventHandler(SetUserInfo), posPl);
    }

    /// <summary>
    /// show login and ava of your opponent
    /// </summary>
    private void SetUserInfo(object sender, AnswerWebParams sendparams)
    {
        // The reply is comma-separated: position, nick, avatar path, player id. Example "2,Guest
        // Name,p.png,57" fills slot 2 with the label "Guest", looks up id 57 and downloads p.png
        // if the avatar is not cached. Replies with fewer than four fields are logged and ignored;
        // a non-numeric position makes int.Parse throw.
        string[] strUser = sendparams.text.Split(',');
        if (strUser.Length < 4)
        {
            Debug.Log("SetUserInfo: " + sendparams.text);
            return;
        }

        int posPl = int.Parse(strUser[0]);
        Transform trAva = posPl == 1 ? trAva_01 : (posPl == 2 ? trAva_02 : (posPl == 3 ? trAva_03 : trAva_04));
        if (trAva == null)
        {
            Debug.Log("trAva == null");
            return;
        }
        trAva.gameObject.SetActive(true);
        string[] array = strUser[1].Split(' ');
        trAva.FindChild("loginTXT").GetComponent<UILabel>().text = array[0];
        UITexture txtCount = _countPart.GetAvaCount(posPl, _numPlayers);
        UITexture txtPrize = GetAvaPrize(_panelEnd, posPl, _numPlayers);
        int iPlId = 0;
        // A non-numeric id is logged through the manager and the slot is hidden, so nothing is
        // added to _plsInfo.
        if (int.TryParse(strUser[3], out iPlId))
        {
            Texture2D avaTexture = _mManager.GetAva(iPlId);
            if (avaTexture != null)
            {
                if (txtCount != null) txtCount.mainTexture = avaTexture;
                if (txtPrize != null) txtPrize.mainTexture = avaTexture;
                trAva.FindChild("avatar").GetComponent<UITexture>().mainTexture = avaTexture;
            }
            else
            {
                StartCoroutine(LoadAva(strUser[2], trAva.FindChild("avatar").GetComponent<UITexture>(), txtCount, txtPrize));
            }
        }
        else
        {
            _mManager.AddLogs("some ava problems:" + strUser[3]);
            trAva.gameObject.SetActive(false);
            return;
        }
        // The slot is renamed to the id string, or to "my" when that field equals the local login.
        trAva.name = strUser[3] == GlobalData.user_login ? "my" : strUser[3];

        // Only slots not named "my" are added to _plsInfo, which is the list GameCounts counts.
        if (trAva.name != "my")
        {
            GameGuiBase.PlayerInfo pl = new PlayerInfo();
            // An empty nick is stored as "AI".
            pl.nick = strUser[1].Length == 0 ? "AI" : strUser[1];
            pl.idPlayer = int.Parse(strUser[3]);
            pl.posPl = posPl;
            this._plsInfo.Add(pl);

            // The slot name is the numeric id here, so int.Parse succeeds; the friend check
            // updates the slot's friend button.
            StartCoroutine(isFriend(int.Parse(trAva.name), pl, trAva));
        }
    }
    #endregion

    #region game status
    /// <summary>
    /// Does nothing when there is no end panel; otherwise shows it and sets its content by sid. 0
    /// hides the status block and shows "txtEnd"; 1 sets the win text, the icoWin sprite and the
    /// win sound; 2 sets the loss text, icoLoose and the loss sound; 3 sets the draw text and plays
    /// the loss sound with the sprite unchanged. Any other sid only shows the panel.
    /// </summary>
    public override void GameStatusShow(int sid)
    {
        if (_panelEnd == null) return;

        #region set and init status window
        _panelEnd.gameObject.SetActive(true);
        #endregion
		
        #region status window logo and text
        if (sid == 0)
        {
            _panelEnd.FindChild("gs_stat").gameObject.SetActive(false);
            _panelEnd.FindChild("txtEnd").gameObject.SetActive(true);
        }
        else if (sid == 1)
        {
            _panelEnd.FindChild("gs_stat").FindChild("txt").GetComponent<UILabel>().text = "Победа!";
            _panelEnd.FindChild("gs_stat").FindChild("imgState").GetComponent<UISprite>().spriteName = "icoWin";
            SoundManager.Instance.GameWin();
        }
        else if (sid == 2)
        {
            _panelEnd.FindChild("gs_stat").FindChild("txt").GetComponent<UILabel>().text = "Поражение";
            _panelEnd.FindChild("gs_stat").FindChild("imgState").GetComponent<UISprite>().spriteName = "icoLoose";
            SoundManager.Instance.GameLose();
        }
        else if (sid == 3)
        {
            _panelEnd.FindChild("gs_stat").FindChild("txt").GetComponent<UILabel>().text = "Ничья!";
            SoundManager.Instance.GameLose();
        }
        #endregion
    }
    #endregion

    #region count panel
    /// <summary>
    /// Splits a comma-separated score string and passes 2, 3 or 4 parts to the score panel; other
    /// lengths are ignored. Example "3,1" calls AddCount("3", "1").
    /// </summary>
    public override void SetCountOfGame(string count, bool showCounts = true)
    {
        string[] counts = count.Split(',');
        if (counts.Length == 4)
        {
            _countPart.AddCount(counts[0], counts[1], counts[2], counts[3]);
        }
        else if (counts.Length == 3)
        {
            _countPart.AddCount(counts[0], counts[1], counts[2]);
        }
        else if (counts.Length == 2)
        {
            _countPart.AddCount(counts[0], counts[1]);
        }

        //if sid = 0 - not show panelCount
        if (!showCounts)
        {
            return;
        }

        // ShowInfoPanel toggles the panel, so this check keeps an already open panel from being
        // closed.
        if (!bPanelCount)
        {
            ShowInfoPanel();
        }
    }
    #endregion
	
    #region socket STUFF

    //new chat message
    public void NewChatMessage()
    {
        // The marker stays up until onCompleteMove sets panelInfoState to true.
        if (!panelInfoState) 
		{
			_chatNewMess.SetActive(true);
		}
    }

    //pass the turn of player     
    public override void propuskHoda(int currPl)
    {
        
    }    

    //Give up and window display
    public override void GiveUpShow()
    {
        // A second call while the dialog is open does nothing; clicks on the 3D board are blocked
        // while it is shown.
        if (_panelGiveUp.activeSelf) return;
        _panelGiveUp.SetActive(true);
        GlobalData.game_3d_click = false;
    }

    public void GiveUpCancel()
    {
        _panelGiveUp.SetActive(false);
        // Board clicks come back only when the current game was entered as a player, not under any
        // other enter status.
        GlobalData.game_3d_click = _currGame.enterStatus == BaseGame.ENTER_STATUS.Player;
    }

    public void GiveUpYes()
    {
        // The exit request is sent first; the dialog is hidden without waiting for the reply.
        GameExit();
        _panelGiveUp.SetActive(false);
    }
	
	public override void GameExit() 
	{
        // Asynchronous; GameExitQuery runs when the server answers and the reply text is not read.
        NetworkManager.Instance.GameExit(new NetworkManager.NewRequestEventHandler(GameExitQuery));
	}

    private void GameExitQuery(object sender, AnswerWebParams sendparams)
    {
        // Stopping the loops first ends GameCounts before the manager leaves the scene.
        _bLooping = false;
		_mManager.GoToEmptySceneFromWeb();  		
    }

    public override void ChangeTipOnExit()
    {
        GameObject ge = GameObject.FindGameObjectWithTag("btnExit");
        if (ge != null)
        {
            // Replaces the tooltip text of the exit button, if a button with the "btnExit" tag
            // exists.
            ge.transform.FindChild("tip").FindChild("txt").GetComponent<UILabel>().text = "Выйти";
        }
    }
    #endregion

    #region panel scratch
    public void TipOpen()
    {
        _bTipsOpen = true;
        _panelTips.SetActive(true);
        _panelTips.transform.FindChild("helpControl").gameObject.SetActive(true);
        // Exactly one help child is activated per call, chosen by game_ss_type: below 6 gives
        // "Chess", 6 "Corners", 7 or 8 "Nards", 17 "Reversi", 18 "Domino", and every other value,
        // such as 9 to 16 or 19 and up, "Cards".
        if (GlobalData.game_ss_type < 6)
        {
            _panelTips.transform.FindChild("helpControl").FindChild("Chess").gameObject.SetActive(true);
        }
        else if (GlobalData.game_ss_type == 6)
        {
            _panelTips.transform.FindChild("helpControl").FindChild("Corners").gameObject.SetActive(true);
        }
        else if (GlobalData.game_ss_type == 7 || GlobalData.game_ss_type == 8)
        {
            _panelTips.transform.FindChild("helpControl").FindChild("Nards").gameObject.SetActive(true);
        }
        else if (GlobalData.game_ss_type == 17)
        {
            _panelTips.transform.FindChild("helpControl").FindChild("Reversi").gameObject.SetActive(true);
        }
        else if (GlobalData.game_ss_type == 18)
        {
            _panelTips.transform.FindChild("helpControl").FindChild("Domino").gameObject.SetActive(true);
        }
        else
        {
            _panelTips.transform.FindChild("helpControl").FindChild("Cards").gameObject.SetActive(true);
        }
        // The panel starts one screen height below the centre and the TweenPosition brings it to
        // zero, so the slide distance follows the current screen height.
        _panelTips.transform.position = new Vector3(0, -Screen.height, 0);

        TweenPosition tp = _panelTips.GetComponent<TweenPosition>();
        tp.from = new Vector3(0, -Screen.height, 0);
        tp.to = Vector3.zero;
        tp.PlayForward();

        SoundManager.Instance.OpenWindow();
    }

    public void TipClose()
    {
        _bTipsOpen = false;
        // The panel stays active during the reverse slide; TipTweenPosFinish deactivates it
        // afterwards.
        _panelTips.GetComponent<TweenPosition>().PlayReverse();
        SoundManager.Instance.OpenWindow();
    }

    public void TipTweenPosFinish()
    {
        // After the forward play _bTipsOpen is true and the panel stays active; after TipClose it
        // is false and the panel is hidden.
        if (!_bTipsOpen)
        {
            _panelTips.SetActive(false);
        }
    }

    #endregion

    #region user info, likes and friends
    public override void LoadUserInfo(int idUser, int posPl)
    {
        // Same name as the private reply handler below; this overload sends the request and that
        // one handles the answer.
        NetworkManager.Instance.LoadProfileInfo(new NetworkManager.NewRequestEventHandler(LoadUserInfo), idUser, posPl);
    }

    private void LoadUserInfo(object sender, AnswerWebParams sendparams)
    {
        // The reply is semicolon-separated: position, user id, login, avatar path. Fewer than four
        // fields are ignored without a log; non-numeric position or id makes int.Parse throw. The
        // slot is renamed to the id string, so ShowProfile and the like and friend buttons can
        // read the id from it.
        string[] strUser = sendparams.text.Split(';');
        if (strUser.Length < 4)
        {
            return;
        }

        int posPl = int.Parse(strUser[0]);
        int idUser = int.Parse(strUser[1]);
        Transform trAva = posPl == 1 ? trAva_01 : (posPl == 2 ? trAva_02 : (posPl == 3 ? trAva_03 : trAva_04));
        trAva.gameObject.SetActive(true);
        trAva.FindChild("loginTXT").GetComponent<UILabel>().text = strUser[2];
        trAva.name = strUser[1];
        Texture2D avaTexture = _mManager.GetAva(idUser);
        if (avaTexture != null)
        {
            trAva.FindChild("avatar").GetComponent<UITexture>().mainTexture = avaTexture;
        }
        else
        {
            // Only the slot avatar is filled here; the score and prize textures are passed as
            // null.
            StartCoroutine(LoadAva(strUser[3], trAva.FindChild("avatar").GetComponent<UITexture>(), null, null));
        }

        GameGuiBase.PlayerInfo pl = new PlayerInfo();
        pl.nick = strUser[2].Length == 0 ? "AI" : strUser[2];
        // An empty login is shown as "AI" and gets the like icon set straight away, with no like
        // request.
        if (strUser[2].Length == 0)
        {
            trAva.FindChild("btnAddLikes").FindChild("likes").GetComponent<UISprite>().spriteName = "icoSmile";
        }
        else
        {
            StartCoroutine(IsLike(idUser, pl, trAva));
        }
        StartCoroutine(isFriend(idUser, pl, trAva));
        pl.idPlayer = idUser;
        pl.posPl = posPl;
        _plsInfo.Add(pl);
    }

    /// <summary>
    /// Skipped when there is no manager or the id is the local player's. Asks the server whether a
    /// like exists: "yes" switches the like icon to icoSmile, "no" leaves it, any other text or a
    /// network error is only logged.
    /// </summary>
    IEnumerator IsLike(int id, GameGuiBase.PlayerInfo plInfo, Transform trAva)
    {
        if (_mManager == null || id == _mManager._myId)
        {
            yield break;
        }
        WWWForm form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "like_isset");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", id);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("like_isset=" + www.error);
        }
        else if (www.text == "yes")
        {
            trAva.FindChild("btnAddLikes").FindChild("likes").GetComponent<UISprite>().spriteName = "icoSmile";
        }
        else if (www.text != "no")
        {
            Debug.Log("is like:(" + id + ")=" + www.text);
        }
        www.Dispose();
    }

    public void LikeIt(string strId, Transform tr)
    {
        // Strings that are not numeric are ignored, which also covers a slot still named "my".
        if (!GlobalData.IsNumber(strId))
        {
            return;
        }
        int id = int.Parse(strId);
        StartCoroutine(LikingIt(id, tr));
    }

    /// <summary>
    /// Sends like_add for the id; only an "ok" reply sets the sprite, and it is set on tr itself,
    /// not on a child of it.
    /// </summary>
    IEnumerator LikingIt(int id, Transform tr)
    {
        if (_mManager == null || id == _mManager._myId)
        {
            yield break;
        }
        WWWForm form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "like_add");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", id);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("like_add=" + www.error);
        }
        else if (www.text != "ok")
        {
            Debug.Log("not work: like_add=" + id);
        }
        else if (www.text == "ok")
        {
            tr.GetComponent<UISprite>().spriteName = "icoSmile";
        }
        www.Dispose();
    }

    /// <summary>
    /// Skipped for a missing manager or the local id. "yes" shows the remove icon and remove
    /// tooltip, "no" the add icon and add tooltip; any other reply or an error is logged and the
    /// button is unchanged.
    /// </summary>
    IEnumerator isFriend(int id, GameGuiBase.PlayerInfo plInfo, Transform trAva)
    {
        if (_mManager == null || id == _mManager._myId)
        {
            yield break;
        }
        WWWForm form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "friends_isset");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", id);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("friends_isset=" + www.error + " id=" + id);
        }
        else if (www.text == "yes")
        {
            trAva.FindChild("btnAddFriend").FindChild("Sprite").GetComponent<UISprite>().spriteName = "icoPlayerRemove";
            trAva.FindChild("btnAddFriend").FindChild("tip").FindChild("txt").GetComponent<UILabel>().text = "Удалить из друзей";
        }
        else if (www.text == "no")
        {
            trAva.FindChild("btnAddFriend").FindChild("Sprite").GetComponent<UISprite>().spriteName = "icoPlayerAdd";
            trAva.FindChild("btnAddFriend").FindChild("tip").FindChild("txt").GetComponent<UILabel>().text = "Добавить в друзья";
        }
        else
        {
            Debug.Log("friends_isset(" + id + ")=" + www.text);
        }
        www.Dispose();
    }

    public void AddRemoveFriend(string strId, Transform tr)
    {
        if (!GlobalData.IsNumber(strId))
        {
            return;
        }
        int id = int.Parse(strId);
        // The button's current sprite decides the action: icoPlayerAdd adds the friend, any other
        // sprite name removes.
        string spriteName = tr.FindChild("btnAddFriend").FindChild("Sprite").GetComponent<UISprite>().spriteName;
        if (spriteName == "icoPlayerAdd")
        {
            StartCoroutine(AddFriend(id, tr));
        }
        else
        {
            StartCoroutine(RemoveFriend(id, tr));
        }
    }

    /// <summary>
    /// On "ok" the button switches to the remove icon and tooltip; on any other reply it stays
    /// unchanged, so the next click tries to add again.
    /// </summary>
    IEnumerator AddFriend(int id, Transform tr)
    {
        if (_mManager == null || id == _mManager._myId)
        {
            yield break;
        }
        WWWForm form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "friends_add");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", id);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("friends_add=" + www.error);
        }
        else if (www.text != "ok")
        {
            Debug.Log("not work: friends_add=" + id);
        }
        else if (www.text == "ok")
        {
            tr.FindChild("btnAddFriend").FindChild("Sprite").GetComponent<UISprite>().spriteName = "icoPlayerRemove";
            tr.FindChild("btnAddFriend").FindChild("tip").FindChild("txt").GetComponent<UILabel>().text = "Удалить из друзей";
        }
        www.Dispose();
    }

    /// <summary>
    /// The mirror of AddFriend using friends_del; on "ok" the button goes back to the add icon and
    /// tooltip.
    /// </summary>
    IEnumerator RemoveFriend(int id, Transform tr)
    {
        if (_mManager == null || id == _mManager._myId)
        {
            yield break;
        }
        WWWForm form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "friends_del");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", id);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("friends_del=" + www.error);
        }
        else if (www.text != "ok")
        {
            Debug.Log("not work: friends_del=" + id);
        }
        else if (www.text == "ok")
        {
            tr.FindChild("btnAddFriend").FindChild("Sprite").GetComponent<UISprite>().spriteName = "icoPlayerAdd";
            tr.FindChild("btnAddFriend").FindChild("tip").FindChild("txt").GetComponent<UILabel>().text = "Добавить в друзья";
        }
        www.Dispose();
    }
    #endregion

    #region bottom buttons panel   
    /// <summary>
    /// click chat
    /// </summary>
    public override void ShowDownPanel()
    {
        // True collapses the bar: the open-chat button is hidden, "imgShort" appears only when the
        // chat is closed, and the bar and button row move to y -600 at zero scale. False brings
        // the bar back to its saved position and the button row to local (0, 0), shows the
        // open-chat button only if the chat is closed, and hides "imgShort".
        bPanelBottom = !bPanelBottom;
        if (bPanelBottom)
        {
            btnChatOut.gameObject.SetActive(false);
            if (!bPanelChat)
            {
                btnChatOut.parent.FindChild("imgShort").gameObject.SetActive(true);
            }
            StartCoroutine(MoveScaleObject(_panelBottom.gameObject, saveBottomPos.x, -600, 0, Vector3.zero, true, true));
            StartCoroutine(MoveScaleObject(_panelDownButtons.gameObject, saveBottomPos.x, -600, 0, Vector3.zero, true, true));
        }
        else
        {
            if (!bPanelChat)
            {
                btnChatOut.gameObject.SetActive(true);
            }
            btnChatOut.parent.FindChild("imgShort").gameObject.SetActive(false);
            StartCoroutine(MoveScaleObject(_panelBottom.gameObject, saveBottomPos.x, saveBottomPos.y, 0, Vector3.one, true, true));
            StartCoroutine(MoveScaleObject(_panelDownButtons.gameObject, 0, 0, 0, Vector3.one, true, true));
        }
    }
    #endregion

    #region count panel
    public void ShowPanelCount()
    {
        // The button's normal sprite is swapped to its pressed or disabled sprite to mark the
        // panel as open or closed.
        bPanelCount = !bPanelCount;
        if (bPanelCount)
        {
            _btnCount.normalSprite = _btnCount.pressedSprite;
            StartCoroutine(MoveScaleObject(_panelCount, saveCountPos.x, saveCountPos.y, 0, Vector3.one, true, true));
        }
        else
        {
            _btnCount.normalSprite = _btnCount.disabledSprite;
            // Saved just before hiding, so a position set by anchoring while open is where the
            // panel returns next time.
            saveCountPos = new Vector2(_panelCount.transform.localPosition.x, _panelCount.transform.localPosition.y);
            StartCoroutine(MoveScaleObject(_panelCount, saveCountPos.x, -600, 0, Vector3.zero, true, true));
        }
    }
    #endregion

    #region chat window 
    /// <summary>
    /// click chat
    /// </summary>
    public void ShowPanelChat()
    {
        // Opening hides the open-chat button and slides the window to its saved position; closing
        // saves the current position, moves the window off-screen and brings the button back.
        // "imgShort" follows the chat state only while the bottom bar is collapsed.
        bPanelChat = !bPanelChat;
        if (bPanelChat)
        {
            btnChatOut.gameObject.SetActive(false);
            StartCoroutine(MoveScaleObject(_panelChat, saveChatPos.x, saveChatPos.y, 0, Vector3.one, true, true));
            if (bPanelBottom) 
                btnChatOut.parent.FindChild("imgShort").gameObject.SetActive(false);
        }
        else
        {
            // The open-chat button reappears 0.2 seconds after the close starts, through
            // ShowBtnChatOut.
            StartCoroutine(ShowBtnChatOut());

            saveChatPos = new Vector2(_panelChat.transform.localPosition.x, _panelChat.transform.localPosition.y);
            StartCoroutine(MoveScaleObject(_panelChat, saveCountPos.x, -600, 0, Vector3.zero, true, true));
            if (bPanelBottom)
                btnChatOut.parent.FindChild("imgShort").gameObject.SetActive(true);
        }
    }

    IEnumerator ShowBtnChatOut()
    {
        yield return new WaitForSeconds(0.2f);
        btnChatOut.gameObject.SetActive(true);
    }

    /// <summary>
    /// Opens the chat if it is closed; if it is already open, only asks the chat page to resize,
    /// passing 0.4.
    /// </summary>
    public void PanelChatNeedShow()
    {
        if (!bPanelChat)
        {
            ShowPanelChat();
        }
        else
        {
            _chatPage.OnResizeChat(0.4f);
        }
    }
    #endregion

    #region info panel
    public void ShowInfoPanel()
    {
        // Simply toggles the score panel, so calling it while the panel is open closes it.
        ShowPanelCount();
    }

    /// <summary>
    /// Scales the panel's "back" child and moves the panel over 0.35 seconds with the given easing;
    /// onCompleteMove on this object runs when the move ends. The coroutine returns after one frame
    /// while iTween carries on with the tweens.
    /// </summary>
    IEnumerator MovePanel(GameObject obj, float posX, float posY, float delay, Vector3 vScale, String easetype)
    {
        iTween.ScaleTo(obj.transform.FindChild("back").gameObject, iTween.Hash(
            "scale", vScale, "islocal", true, "time", 0.35f, "delay", delay, "easetype", easetype));
        iTween.MoveTo(obj, iTween.Hash("x", posX, "y", posY, "islocal", true, "time", 0.35f, "delay", delay, "easetype", easetype, "onComplete", "onCompleteMove", "onCompleteTarget", gameObject));
        yield return null;
    }

    private void onCompleteMove()
    {
        // Each finished MovePanel move flips the state, so an odd number of moves means the panel
        // is shown; turning it on also hides the new-message marker.
        panelInfoState = !panelInfoState;
        if (panelInfoState && _chatNewMess.activeSelf)
        {
            _chatNewMess.SetActive(false);
        }
    }
    #endregion

    #region general window stuff
    /// <summary>
    /// Move and scale Game object window
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="posX"></param>
    /// <param name="posY"></param>
    /// <param name="delay"></param>
    /// <param name="vScale"></param>
    /// <returns></returns>
    IEnumerator MoveScaleObject(GameObject obj, float posX, float posY, float delay, Vector3 vScale, bool islocal, bool bComplete)
    {
        // The scale tween always runs in local space whatever islocal says. A score or chat panel
        // flagged for resize waits for the scale, re-anchors and clears its flag without tweening
        // its position; only the score panel then refreshes at once. Otherwise the object moves
        // with easeOutBack, and when bComplete is true onCompleteClick runs at the end. Every call
        // in this class passes bComplete true.
        iTween.ScaleTo(obj, iTween.Hash("scale", vScale, "islocal", true, "time", 0.25f, "delay", delay));
        // The match is on the GameObject name, so the panels must be named "panelCount" and
        // "panelChat" for the resize branches to run.
        if (obj.name == "panelCount" && _needResizeCount)
        {
            yield return new WaitForSeconds(0.25f);
            _panelCount.GetComponent<UIRect>().UpdateAnchors();
            _needResizeCount = false;
            onCompleteClick();
        }
        else if (obj.name == "panelChat" && _needResizeChat)
        {
            yield return new WaitForSeconds(0.25f);
            _panelChat.GetComponent<UIRect>().UpdateAnchors();
            _needResizeChat = false;
        }
        else if (!bComplete)
        {
            iTween.MoveTo(obj, iTween.Hash("x", posX, "y", posY, "islocal", islocal, "time", 0.25f, "delay", delay, "easetype", "easeOutBack"));            
        }
        else
        {
            iTween.MoveTo(obj, iTween.Hash("x", posX, "y", posY, "islocal", islocal, "time", 0.25f, "delay", delay, "easetype", "easeOutBack", "onComplete", "onCompleteClick", "onCompleteTarget", gameObject));
        }
        yield return null;
    }

    /// <summary>
    /// Refreshes the score display and asks the chat grid to reposition on its next update, after
    /// every completed panel move.
    /// </summary>
    private void onCompleteClick()
    {
        _countPart.CountRefresh();
        _chatPage._tableGride.repositionNow = true;
    }
    #endregion

    #region guest part
    public void ShowGuestPanel()
    {
        // Opening also starts CheckGuest; closing lets that loop end after its current 2-second
        // wait.
        bPanelGuest = !bPanelGuest;
        if (bPanelGuest)
        {
            _btnGuests.normalSprite = _btnGuests.pressedSprite;
            StartCoroutine(MoveScaleObject(_panelGuests, saveGuestPos.x, saveGuestPos.y, 0, Vector3.one, true, true));
            StartCoroutine(CheckGuest());
        }
        else
        {
            _btnGuests.normalSprite = _btnGuests.disabledSprite;
            saveGuestPos = new Vector2(_panelGuests.transform.localPosition.x, _panelGuests.transform.localPosition.y);
            StartCoroutine(MoveScaleObject(_panelGuests, saveGuestPos.x, -600, 0, Vector3.zero, true, true));
        }
    }

    /// <summary>
    /// After 0.5 seconds, starts a guest refresh every 2 seconds for as long as the guest panel is
    /// open.
    /// </summary>
    IEnumerator CheckGuest()
    {
        yield return new WaitForSeconds(0.5f);
        while (bPanelGuest)
        {
            StartCoroutine(ReadGuests());
            yield return new WaitForSeconds(2.0f);
            Debug.Log("CheckGuest");
        }
    }

    /// <summary>
    /// The server returns a comma-separated list of guest ids for this game type and game id. Each
    /// id with no grid item gets one named after the id and filled by GetUser; if the id count then
    /// differs from the child count, items whose names are not in the list are destroyed. Example:
    /// reply "5,9" with items 5 and 7 adds 9, then 3 children against 2 ids removes 7. An empty
    /// reply clears the grid if it still has items.
    /// </summary>
    IEnumerator ReadGuests()
    {
        if (_mManager == null)
        {
            yield break;
        }
        WWWForm form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", "dop");
        form.AddField("func", "guests");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("tid", GlobalData.game_ss_type);
        form.AddField("gid", GlobalData.game_ss_idnt);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            _mManager.AddLogs("guests=" + www.error); 
        }
        else if (www.text.Length > 0)
        {
            string[] strIds = www.text.Split(',');
            List<Transform> trs = _grideGuest.GetChildList();
            bool bReposition = false;
            _mManager.AddLogs("guests=" + www.text);
            Debug.Log("guests=" + www.text);
            foreach (string strId in strIds)
            {
                bool bHave = trs.Any(tr => tr.name == strId);
                if (!bHave)
                {
                    bReposition = true;
                    GameObject item = NGUITools.AddChild(_grideGuest.gameObject, _itemGuestPrefab);
                    item.name = strId;
                    StartCoroutine(GetUser(item, int.Parse(strId)));
                    // The child list is read again after each addition, so later ids in the same
                    // reply are checked against it as well.
                    trs = _grideGuest.GetChildList();
                }
            }

            trs = _grideGuest.GetChildList();
            if (strIds.Length != trs.Count)
            {
                bReposition = true;
                for (int i = 0; i < trs.Count; i++ )
                {
                    int i1 = i;
                    bool bHave = strIds.Any(strId => trs[i1].name == strId);
                    if (!bHave)
                    {
                        Transform tr = trs[i];
                        trs.RemoveAt(i);
                        // Stepping the index back after RemoveAt keeps the next child from being
                        // skipped; Destroy only takes effect at the end of the frame, so the list
                        // is kept in step by hand.
                        i--;
                        Destroy(tr.gameObject);
                    }
                }
            }

            // The grid and scroll view are reset only when items were added or removed.
            if (bReposition)
            {
                _grideGuest.Reposition();
                _viewGuest.ResetPosition();
            }
        }
        else if (www.text.Length == 0 && _grideGuest.GetChildList().Count != 0)
        {
            ClearGuests();
        }
        www.Dispose();
    }

    /// <summary>
    /// Fetches the guest's profile, whose reply is semicolon-separated with the login first and the
    /// avatar path second, sets the login label, and uses the cached avatar or downloads it.
    /// </summary>
    IEnumerator GetUser(GameObject item, int id)
    {
        if (_mManager == null)
        {
            yield break;
        }
        WWWForm form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "info_profile");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", id);
        form.AddField("gid", GlobalData.game_ss_idnt);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("info_profile=" + www.error);
        }
        else
        {
            string[] strs = www.text.Split(';');
            item.transform.FindChild("login").GetComponent<UILabel>().text = strs[0];
            Texture2D avaTexture = _mManager.GetAva(id);
            if (avaTexture == null)
            {
                StartCoroutine(LoadAva(strs[1], item.transform, id, strs[0]));
            }
            else
            {
                UITexture txtAva = item.transform.FindChild("ava").GetComponent<UITexture>();
                txtAva.mainTexture = avaTexture;
                txtAva.MarkAsChanged();
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// An empty path leaves the item without a picture. The downloaded image goes into the item's
    /// "ava" child and is added to the manager's cache with the id and login, so a later GetAva for
    /// that id finds it. The avatar-slot overload below does not cache.
    /// </summary>
    IEnumerator LoadAva(string path, Transform tr, int idUser, string login)
    {
        if (String.IsNullOrEmpty(path))
        {
            yield break;
        }
        string url = GlobalData.URL2 + path;
        WWW www = new WWW(url);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("load ava error: " + url);
        }
        else
        {
            // LoadImageIntoTexture replaces the 100x100 starting size with the image's own size.
            Texture2D ava = new Texture2D(100, 100);
            www.LoadImageIntoTexture(ava);
            UITexture txtAva = tr.FindChild("ava").GetComponent<UITexture>();
            txtAva.mainTexture = ava;
            _mManager.AddAvaItem(idUser, path, login, ava);
            www.Dispose();
        }
    }

    /// <summary>
    /// Every child of the grid is destroyed; clearing trs only empties the local copy.
    /// </summary>
    private void ClearGuests()
    {
        List<Transform> trs = _grideGuest.GetChildList();
        foreach (Transform tr in _grideGuest.transform)
        {
            Destroy(tr.gameObject);
        }
        trs.Clear();
        _grideGuest.Reposition();
        _viewGuest.ResetPosition();
    }
    #endregion

    #region ava part    
    /// <summary>
    /// Downloads the avatar once and puts the same texture into each target that is not null. The
    /// texture is not added to the manager's cache.
    /// </summary>
    IEnumerator LoadAva(String path, UITexture uiAva, UITexture avaCount, UITexture avaPrize)
    {
        if (String.IsNullOrEmpty(path))
        {
            yield break;
        }
        string url = GlobalData.URL2 + path;
        WWW www = new WWW(url);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("can't load ava, path=" + url);
        }
        else
        {
            Texture2D aaa = new Texture2D(100, 100);
            www.LoadImageIntoTexture(aaa);
            if (avaCount != null)
            {
                avaCount.mainTexture = aaa;
            }
            if (avaPrize != null)
            {
                avaPrize.mainTexture = aaa;
            }
            if (uiAva != null)
            {
                uiAva.mainTexture = aaa;
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Show profile by name
    /// </summary>
    public override void ShowProfile(String strName)
    {
        // && binds tighter than ||, so the test is "my", or a numeric name equal to the local id;
        // int.Parse is reached only when IsNumber is true. Any other name, including an opponent's
        // id, opens that player's profile.
        if (strName == "my" || (GlobalData.IsNumber(strName)) && int.Parse(strName) == _mManager._myId)
        {
            _profilePage.onClickMyAva();
        }
        else
        {
            _profilePage.onClickAva(strName);
        }
    }
    #endregion

    #region ava's timer
    /// <summary>
    /// set timer icon for one player
    /// </summary>
    /// <param name="u"></param>
    public override void SetActivePlayer(int u)
    {
        // All four timers are hidden first, so a value outside 1 to 4 leaves none shown; the
        // chosen slot's AvaAnim timer is started with 30.
        trAva_01Timer.gameObject.SetActive(false);
        trAva_02Timer.gameObject.SetActive(false);
        trAva_03Timer.gameObject.SetActive(false);
        trAva_04Timer.gameObject.SetActive(false);
        if (u == 1)
        {
            trAva_01Timer.gameObject.SetActive(true);
            trAva_01.GetComponent<AvaAnim>().TurnOnTimer(30);
        }
        else if (u == 2)
        {
            trAva_02Timer.gameObject.SetActive(true);
            trAva_02.GetComponent<AvaAnim>().TurnOnTimer(30);
        }
        else if (u == 3)
        {
            trAva_03Timer.gameObject.SetActive(true);
            trAva_03.GetComponent<AvaAnim>().TurnOnTimer(30);
        }
        else if (u == 4)
        {
            trAva_04Timer.gameObject.SetActive(true);
            trAva_04.GetComponent<AvaAnim>().TurnOnTimer(30);
        }
    }

    public override void SetActivePlayer(int[] pl)
    {
        // Like the single-player version, but several timers can be shown at once; an empty array
        // hides them all, and an id listed twice starts its timer twice.
        trAva_01Timer.gameObject.SetActive(false);
        trAva_02Timer.gameObject.SetActive(false);
        trAva_03Timer.gameObject.SetActive(false);
        trAva_04Timer.gameObject.SetActive(false);
        foreach (int i in pl)
        {
            if (i == 1)
            {
                trAva_01Timer.gameObject.SetActive(true);
                trAva_01.GetComponent<AvaAnim>().TurnOnTimer(30);
            }
            else if (i == 2)
            {
                trAva_02Timer.gameObject.SetActive(true);
                trAva_02.GetComponent<AvaAnim>().TurnOnTimer(30);
            }
            else if (i == 3)
            {
                trAva_03Timer.gameObject.SetActive(true);
                trAva_03.GetComponent<AvaAnim>().TurnOnTimer(30);
            }
            else if (i == 4)
            {
                trAva_04Timer.gameObject.SetActive(true);
                trAva_04.GetComponent<AvaAnim>().TurnOnTimer(30);
            }
        }
    }
    #endregion

    #region green ramka
    public override void SetAvaGreen(int pl)
    {
        // Hides all four green frames and shows only the one for pl; a value outside 1 to 4 leaves
        // all hidden.
        trRamkaGreen01.gameObject.SetActive(false);
        trRamkaGreen02.gameObject.SetActive(false);
        trRamkaGreen03.gameObject.SetActive(false);
        trRamkaGreen04.gameObject.SetActive(false);

        if (pl == 1)
        {
            trRamkaGreen01.gameObject.SetActive(true);
        }
        else if (pl == 2)
        {
            trRamkaGreen02.gameObject.SetActive(true);
        }
        else if (pl == 3)
        {
            trRamkaGreen03.gameObject.SetActive(true);
        }
        else if (pl == 4)
        {
            trRamkaGreen04.gameObject.SetActive(true);
        }
    }
    #endregion
}
