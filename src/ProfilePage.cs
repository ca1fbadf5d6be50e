/*
 * Drives the player-profile modal: it slides the panel in and out with one cached TweenPosition,
 * fills it from server requests, and from there starts game replays or restores through
 * MainManager. Every request is a WWWForm post to GlobalData.URL that carries the MainManager
 * hash, and replies are split on ';' and ','. State shared across methods: _plOtherId (whose
 * profile is shown), _gameType (popup index used as a game type), _activePanel (open tab),
 * _selectGame and activeHistoryItem (history selection), and two flags that step the message and
 * friend panels through successive tween completions. Start must run first, since it caches
 * _tweenPos and finds MainManager, which nearly every later path dereferences.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProfilePage : MonoBehaviour
{
    /// <summary>
    /// The player's own login label and avatar, kept outside the modal. GetUserData fills them
    /// after auth, and onClickMyAva copies them into the modal so it shows something before the
    /// profile reply arrives.
    /// </summary>
    public UILabel _uiLogin;
    public UITexture _uiAva;

    /// <summary>
    /// Set only from server replies (isFriend, addFriend, removeFriend) and cleared on close or
    /// when the own profile opens. ProfileAddToFriends reads it to choose between an add and a
    /// remove request, and TipAddUser reads it to pick the tip text.
    /// </summary>
    private bool _isFriend = false;

    /// <summary>
    /// Assigned in Awake, so it points to the most recently awakened ProfilePage.
    /// </summary>
    public static ProfilePage Instance { get; private set; }

    /// <summary>
    /// Root of the modal. It sits at x = -Screen.width when parked, 0 when shown, and is sent to
    /// +Screen.width on close. Many children are looked up by name (loginTXT, rateTXT, ava,
    /// imgDelp, imgEnergy, onLineImage), so renaming them in the scene breaks those lookups.
    /// </summary>
    public GameObject _modalProfile;
    /// <summary>
    /// Pro badge outside the modal. Only LoadProfileInfo sets it, and only for the own profile:
    /// alpha 0 when the pro field is "0", 1 otherwise.
    /// </summary>
    public UISprite _proImage;
    public Transform _imgEnergy;

    /// <summary>
    /// Header labels. ReadStatics writes them only when it is called with idGame 0, so they keep
    /// the all-games figures while per-game statistics fill the tab lines.
    /// </summary>
    public UILabel _txtGameAll;
    public UILabel _txtGameWin;

    public GameObject tipFriends;
    public GameObject tipMsg;
    public GameObject tipGifts;

    /// <summary>
    /// Friend toggle images. Every branch that changes friendship state sets one of them active and
    /// the other inactive.
    /// </summary>
    public GameObject imgFriendsAdd;
    public GameObject imgFriendsRemove;

    public GameObject _btnFriends;

    /// <summary>
    /// Game selector. OnChangeGameType uses the index of the selected entry as the game type id
    /// sent to the server.
    /// </summary>
    public UIPopupList _popupGameType;
    /// <summary>
    /// 0 means no game chosen; otherwise the popup index, which RunGameAsPlayer maps over 1 to 20.
    /// OnChangeGameType compares new picks against it, so a repeated pick of the same game loads
    /// nothing.
    /// </summary>
    private int _gameType = 0;
    /// <summary>
    /// Id of the selected history row, or -1 when nothing is selected. It is reset by
    /// ClearHistoryList and by CancelSelectionGame (the latter only when the row is still found).
    /// </summary>
    private int _selectGame = -1;

    public GameObject _itemGameInfoPrefab;
    public GameObject _itemGameInfoFull;
    public UISmartGrid _grideHistory;
    /// <summary>
    /// History row that currently holds the expanded detail child, or null. OpenNewHistoryItem
    /// polls it until CloseActiveitem sets it back to null.
    /// </summary>
    public Transform activeHistoryItem;
    public UIScrollView _viewGameInfo;
    public UIScrollBar _scrollGameInfo;

    /// <summary>
    /// Tabs 1 to 4 pair with _goContent_1 to _goContent_4. OnClickTab reloads statistics on tab 1,
    /// achievements on tab 2, nothing on tab 3 and history on tab 4.
    /// </summary>
    public UIButton _btnTab_1;
    public UIButton _btnTab_2;
    public UIButton _btnTab_3;
    public UIButton _btnTab_4;

    public GameObject _goContent_1;
    public GameObject _goContent_2;
    public GameObject _goContent_3;
    public GameObject _goContent_4;

    public GameObject _itemAchievPrefab;
    public UIGrid _grideAchiev;
    public UIScrollBar _scrollBarAchiev;
    public UIScrollView _viewAchiev;

    /// <summary>
    /// Gift list widgets. _bShowGifts keeps the GetUserGifts polling loop alive and is cleared by
    /// OnClothGiftTab and onCloseProfile.
    /// </summary>
    public GameObject _itemGiftPrefab;
    public UIGrid _tableGiftGride;
    public UIScrollBar _tableGiftScrollBar;
    public UIScrollView _tableGiftScroll;
    private bool _bShowGifts = false;

    /// <summary>
    /// Block and complain buttons, shown only when another player's profile is open.
    /// </summary>
    public Transform trBtnBlock;
    public Transform trBtnComplain;

    private MainManager _mManager;

    /// <summary>
    /// -1 until the first OnClickTab, then the number of the open tab (1 to 4). OnChangeGameType
    /// uses it to decide which tab to reload.
    /// </summary>
    int _activePanel = -1;

    /// <summary>
    /// Level bar for the chosen game. GetGameInfo shows it, and OnChangeGameType hides it whenever
    /// the type resolves to 0.
    /// </summary>
    public Transform trLevel;

    public UILabel _levelTXT;
    public UILabel _levelTXT_present;
    public UISprite _imageLevel;
   
    void Awake()
    {
        // Set in Awake, before any Start, so other components can reach the page in their own
        // Start.
        Instance = this;
    }

    void Start()
    {
        // MainManager is looked up by tag only if it has not been set. If no object has that tag,
        // _mManager stays null, and the coroutines that check for null end at once.
        if (_mManager == null)
        {
            GameObject goMain = GameObject.FindGameObjectWithTag("MainManager");
            if (goMain != null)
            {
                _mManager = goMain.GetComponent<MainManager>();
                // The automatic login flow (GetUserData) is skipped while MainManager reports the
                // WebPlaying page.
                if (_mManager._page != GlobalData.PAGES.WebPlaying)
                {
                    StartCoroutine(GetUserData(1f));
                }
            }
        }    

        // Rows change height (50 collapsed, 100 expanded in the history code below), so the grid
        // uses dynamic item size and lays rows top-down.
        _grideHistory.ItemSize = UISmartGrid.ItemSizeType.Dynamic;
        _grideHistory.Direction = UISmartGrid.DirectionType.Vertical;
        _grideHistory.Alignement = UISmartGrid.AlignementType.LeftOrTop;

        // Parks the modal one screen width to the left, the same start point onOpenProfile tweens
        // from.
        _modalProfile.transform.position = new Vector3(-Screen.width, 0f, 0f);

        // Cached once here. Open, close, MoveToEnd and BackTween all reuse this one tween and only
        // change its from and to, so Start must have run before any of them.
        _tweenPos = _modalProfile.GetComponent<TweenPosition>();

        // Registers the popup change handler once. If Start ran twice, the handler would be added
        // twice.
        EventDelegate.Add(_popupGameType.onChange, onPopupChanged);        
    }

    /// <summary>
    /// _bOpenClose marks the running tween as a close, so that TweenPosFinish deactivates the modal
    /// and hides the tips. onOpenProfile and MoveToEnd leave it false, which keeps the modal active
    /// after their slides.
    /// </summary>
    TweenPosition _tweenPos;
    bool _bOpenClose = false;

    public void onCloseProfile()
    {
        // Clears gifts and stops their polling, then slides from wherever the modal is to the
        // right edge. The tween is rewound only if MoveToEnd has not already rewound it for this
        // opening. _plOtherId goes back to -1, so GetOpenId reports no open profile.
        ClearGifts();
        _bOpenClose = true;
        if (!bFirstMoveToEnd)
        {
            _tweenPos.ResetToBeginning();
        }
        _tweenPos.from = _modalProfile.transform.position;
        _tweenPos.to = new Vector3(Screen.width, 0f, 0f);
        _tweenPos.PlayForward();

        _plOtherId = -1;
        _isFriend = false;
        _bShowGifts = false;
    }

    /// <summary>
    /// _openFromMsg moves 0 → 1 (OpenProfileFromMsg) → 2 → 0, advancing one step per
    /// TweenPosFinish. At 1 the messages modal is hidden after the first tween; at 2 it is shown
    /// again after the next one. _openFromFrnds follows the same cycle: onOpenProfile sets it to 1
    /// when the friend list was open, and the second completion calls FriendListPage.OnShow.
    /// </summary>
    private int _openFromMsg = 0;
    private int _openFromFrnds = 0;

    public static void OnClickAva(GameObject go)
    {
        // Static and only logs the clicked object's name; it does not touch the profile.
        Debug.Log("OnClickAva:" + go.name);
    }

    /// <summary>
    /// Set by MoveToEnd and cleared on every open. It tells onCloseProfile that the tween was
    /// already rewound for this opening, so the close continues from the current position instead
    /// of rewinding again.
    /// </summary>
    bool bFirstMoveToEnd = false;

    public void onOpenProfile()
    {
        // When the profile is not being opened from messages, a fully open message panel is sent
        // back. An open friend list is sent back too, and _openFromFrnds is armed so the list
        // reappears after the profile's later tweens.
        if (_openFromMsg == 0 && MessagerPage.Instance.IsMessageFullOpen())
        {
            MessagerPage.Instance.BackTween();
        }
        if (_openFromFrnds == 0 && FriendListPage.Instance.IsOpen())
        {
            FriendListPage.Instance.BackTween();
            _tweenPos.ResetToBeginning();
            _openFromFrnds = 1;
        }

        // Clears the close and moved-to-end flags so this slide-in cannot hide the modal when it
        // finishes.
        _bOpenClose = false;
        bFirstMoveToEnd = false;

        _modalProfile.transform.position = new Vector3(-Screen.width, 0f, 0f);

        // Always slides from the left parking spot to the screen origin, whatever the current
        // position is.
        _tweenPos.from = new Vector3(-Screen.width, 0f, 0f);
        _tweenPos.to = Vector3.zero;
        _tweenPos.PlayForward();

        SoundManager.Instance.OpenWindow();

        // If tab 1 is already active, OnClickTab does nothing. The explicit reset and read below
        // therefore always reload statistics, here for all games (tid 0).
        OnClickTab(_btnTab_1.name); 

        ResetStatics();
        StartCoroutine(ReadStatics(0));

        // Forces the statistics content on and the others off even when _activePanel already says
        // tab 1.
        _goContent_1.SetActive(true);
        _goContent_2.SetActive(false);
        _goContent_3.SetActive(false);
        _goContent_4.SetActive(false);

        // _gameType is reset to 0 and the popup shows its prompt again. Any real game picked next
        // therefore differs from _gameType and triggers loading in OnChangeGameType.
        _gameType = 0;
        _popupGameType.value = "Выберите игру";
        _viewGameInfo.gameObject.SetActive(false);
        _scrollGameInfo.gameObject.SetActive(false);
        _goContent_4.transform.FindChild("txtInfo").GetComponent<UILabel>().text = "                         Выберите игру вверху в выпадающем списке";

        // GlobalData.plId is set by LoadProfileInfo just before it calls this method with openPage
        // true. When onClickMyAva calls this directly, plId is still -1 at this point, so dashes
        // show until LoadProfileInfo's reply rewrites the counters.
        if (GlobalData.plId == _mManager._myId)
        {
            _modalProfile.transform.FindChild("imgDelp").FindChild("txtNum").GetComponent<UILabel>().text = MainMenuPage.Instance._dolphinNumTXT.text;
            _modalProfile.transform.FindChild("imgEnergy").FindChild("txtNum").GetComponent<UILabel>().text = MainMenuPage.Instance._energyNumTXT.text;
        }
        else
        {
            _modalProfile.transform.FindChild("imgDelp").FindChild("txtNum").GetComponent<UILabel>().text = "-";
            _modalProfile.transform.FindChild("imgEnergy").FindChild("txtNum").GetComponent<UILabel>().text = "-";
        }

        // Activated last, after every child has been filled, so the first visible frame already
        // shows the reset tab state.
        _modalProfile.SetActive(true);
    }

    public void MoveToEnd()
    {
        // Slides the modal out to the right but leaves _bOpenClose false, so it stays active
        // off-screen and BackTween can reverse it into view. The first call after an open rewinds
        // the tween; later calls continue from the current position.
        if (!bFirstMoveToEnd)
        {
            _tweenPos.ResetToBeginning();
        }
        bFirstMoveToEnd = true;
        _tweenPos.from = _modalProfile.transform.position;
        _tweenPos.to = new Vector3(Screen.width, 0f, 0f);
        _tweenPos.PlayForward();
    }

    public void BackTween()
    {
        // Plays the current from/to pair backwards, e.g. after MoveToEnd it returns the modal from
        // the right edge to the position the move started at.
        _tweenPos.PlayReverse();
    }

    public void TweenPosFinish()
    {        
        // Disabling the tween stops it from re-applying its end position. Each later Play call
        // turns it back on.
        _tweenPos.enabled = false;

        // Only a close tween hides the modal and the three tips and rewinds the tween; open and
        // move tweens leave the modal active.
        if (_bOpenClose)
        {
            _modalProfile.SetActive(false);
            tipFriends.SetActive(false);
            tipMsg.SetActive(false);
            tipGifts.SetActive(false);
            _bOpenClose = false;
            _tweenPos.ResetToBeginning();
        }
        // Advances the message-panel cycle. Example: OpenProfileFromMsg sets 1, the open tween
        // finishes and the messages modal is hidden (state 2), the close tween finishes and it is
        // shown again (state 0).
        if (_openFromMsg == 1)
        {
            MessagerPage.Instance._modalMessages.SetActive(false);
            _openFromMsg = 2;
        }
        else if (_openFromMsg == 2)
        {
            MessagerPage.Instance._modalMessages.SetActive(true);
            _openFromMsg = 0;
        }
        
        // Same two-step cycle for the friend list, armed by onOpenProfile. The return step calls
        // FriendListPage.OnShow rather than only activating the object.
        if (_openFromFrnds == 1)
        {
            FriendListPage.Instance.modalFriends.SetActive(false);
            _openFromFrnds = 2;
        }
        else if (_openFromFrnds == 2)
        {
            FriendListPage.Instance.OnShow();
            _openFromFrnds = 0;            
        }
    }   

    public void OpenProfileFromMsg()
    {
        // Must be called before onOpenProfile so the open path skips sending the message panel
        // back and TweenPosFinish hides it instead.
        _openFromMsg = 1;
    }

    public void OnClickTab(string strName)
    {
        // strName is compared with the tab buttons' object names. Clicking the already active tab
        // or passing an unknown name does nothing. The chosen tab gets sprite plashka_08, depth 6
        // and a white hover/pressed colour. The previous tab gets plashka_01, the tinted colour
        // and its resting depth (5, 4, 3, 2 for tabs 1 to 4), so the selected tab draws above all
        // the others.
        if (_btnTab_1.name == strName && _activePanel != 1)
        {            
            _btnTab_1.normalSprite = "plashka_08";

            if (_activePanel == 2)
            {
                _btnTab_2.normalSprite = "plashka_01";

                _goContent_2.SetActive(false);

                _btnTab_2.transform.GetComponent<UISprite>().depth = 4;
                _btnTab_2.pressed = _btnTab_2.hover = new Color(0.88f, 0.78f, 0.588f);
            }
            else if (_activePanel == 3)
            {
                _btnTab_3.normalSprite = "plashka_01";
                _goContent_3.SetActive(false);

                _btnTab_3.transform.GetComponent<UISprite>().depth = 3;
                _btnTab_3.pressed = _btnTab_3.hover = new Color(0.88f, 0.78f, 0.588f);
            }
            else if (_activePanel == 4)
            {
                _btnTab_4.normalSprite = "plashka_01";
                _goContent_4.SetActive(false);

                _btnTab_4.transform.GetComponent<UISprite>().depth = 2;
                _btnTab_4.pressed = _btnTab_4.hover = new Color(0.88f, 0.78f, 0.588f);
            }

            // Statistics are reloaded for the current _gameType, so they follow the game chosen in
            // the popup.
            StartCoroutine(ReadStatics(_gameType));

            _btnTab_1.transform.GetComponent<UISprite>().depth = 6;
            _btnTab_1.hover = _btnTab_1.pressed = Color.white;

            _goContent_1.SetActive(true);
            SoundManager.Instance.ClickTab();
            _activePanel = 1;
        }
        else if (_btnTab_2.name == strName && _activePanel != 2)
        {
            _btnTab_2.normalSprite = "plashka_08";

            if (_activePanel == 1)
            {
                _btnTab_1.normalSprite = "plashka_01";
                _goContent_1.SetActive(false);

                _btnTab_1.transform.GetComponent<UISprite>().depth = 5;
                _btnTab_1.pressed = _btnTab_1.hover = new Color(0.88f, 0.78f, 0.588f);
            }
            else if (_activePanel == 3)
            {
                _btnTab_3.normalSprite = "plashka_01";
                _goContent_3.SetActive(false);

                _btnTab_3.transform.GetComponent<UISprite>().depth = 3;
                _btnTab_3.pressed = _btnTab_3.hover = new Color(0.88f, 0.78f, 0.588f);
            }
            else if (_activePanel == 4)
            {
                _btnTab_4.normalSprite = "plashka_01";
                _goContent_4.SetActive(false);

                _btnTab_4.transform.GetComponent<UISprite>().depth = 2;
                _btnTab_4.pressed = _btnTab_4.hover = new Color(0.88f, 0.78f, 0.588f);
            }
            // Achievements are rebuilt for the current _gameType; ReadAchievements clears the grid
            // itself before requesting.
            StartCoroutine(ReadAchievements(_gameType));

            _btnTab_2.transform.GetComponent<UISprite>().depth = 6;
            _btnTab_2.hover = _btnTab_2.pressed = Color.white;

            _goContent_2.SetActive(true);
            SoundManager.Instance.ClickTab();
            _activePanel = 2;
        }
        else if (_btnTab_3.name == strName && _activePanel != 3)
        {
            _btnTab_3.normalSprite = "plashka_08";

            if (_activePanel == 1)
            {
                _btnTab_1.normalSprite = "plashka_01";
                _goContent_1.SetActive(false);

                _btnTab_1.transform.GetComponent<UISprite>().depth = 5;
                _btnTab_1.pressed = _btnTab_1.hover = new Color(0.88f, 0.78f, 0.588f);
            }
            else if (_activePanel == 2)
            {
                _btnTab_2.normalSprite = "plashka_01";
                _goContent_2.SetActive(false);

                _btnTab_2.transform.GetComponent<UISprite>().depth = 4;
                _btnTab_2.pressed = _btnTab_2.hover = new Color(0.88f, 0.78f, 0.588f);
            }
            else if (_activePanel == 4)
            {
                _btnTab_4.normalSprite = "plashka_01";
                _goContent_4.SetActive(false);

                _btnTab_4.transform.GetComponent<UISprite>().depth = 2;
                _btnTab_4.pressed = _btnTab_4.hover = new Color(0.88f, 0.78f, 0.588f);
            }

            // Tab 3 only switches visibility and starts no request.
            _goContent_3.SetActive(true);
            SoundManager.Instance.ClickTab();

            _btnTab_3.transform.GetComponent<UISprite>().depth = 6;
            _btnTab_3.hover = _btnTab_3.pressed = Color.white;
            _activePanel = 3;
        }
        else if (_btnTab_4.name == strName && _activePanel != 4)
        {
            _btnTab_4.normalSprite = "plashka_08";

            if (_activePanel == 1)
            {
                _btnTab_1.normalSprite = "plashka_01";
                _goContent_1.SetActive(false);

                _btnTab_1.transform.GetComponent<UISprite>().depth = 5;
                _btnTab_1.pressed = _btnTab_1.hover = new Color(0.88f, 0.78f, 0.588f);
            }
            else if (_activePanel == 2)
            {
                _btnTab_2.normalSprite = "plashka_01";
                _goContent_2.SetActive(false);

                _btnTab_2.transform.GetComponent<UISprite>().depth = 4;
                _btnTab_2.pressed = _btnTab_2.hover = new Color(0.88f, 0.78f, 0.588f);
            }
            else if (_activePanel == 3)
            {
                _btnTab_3.normalSprite = "plashka_01";
                _goContent_3.SetActive(false);

                _btnTab_3.transform.GetComponent<UISprite>().depth = 3;
                _btnTab_3.pressed = _btnTab_3.hover = new Color(0.88f, 0.78f, 0.588f);
            }

            // The history is requested for the current _gameType, and then OnChangeGameType is
            // given the popup value. That call does further work only if the popup's index differs
            // from _gameType.
            StartCoroutine(ReadGameHistory(_gameType));
            _goContent_4.SetActive(true);
            SoundManager.Instance.ClickTab();

            _btnTab_4.transform.GetComponent<UISprite>().depth = 6;
            _btnTab_4.hover = _btnTab_4.pressed = Color.white;
            _activePanel = 4;

            OnChangeGameType(_popupGameType.value);
        }
    }

    public bool IsOpen()
    {
        // Stays true while a close tween is running, until TweenPosFinish deactivates the modal.
        return _modalProfile.activeSelf;
    }

    public int GetOpenId()
    {
        // -1 after a close, the own id for the own profile, otherwise the viewed player's id.
        return _plOtherId;
    }

    public void MsgButton()
    {
        // On the own profile the full message panel opens; for anyone else a short message to that
        // player opens, tagged as coming from the profile.
        SoundManager.Instance.ClickOn();
        if (_plOtherId == _mManager._myId)
        {
            MessagerPage.Instance.OpenFullPanel();
        }
        else
        {
            MessagerPage.Instance.OpenShortMsg(_plOtherId, MessagerPage.OpenFrom.Profile);
        }        
    }
    
    /// <summary>
    /// о себе
    /// </summary>
    public void onClickMyAva()
    {
        // Sets up the own profile at once from local data: friend button in list mode, block and
        // complain hidden, avatar and login copied from the outer widgets. Server details arrive
        // later through LoadProfileInfo.
        SoundManager.Instance.ClickOn();

        _plOtherId = _mManager._myId;

        _isFriend = false;

        _btnFriends.transform.FindChild("add").gameObject.SetActive(false);
        _btnFriends.transform.FindChild("remove").gameObject.SetActive(false);
        _btnFriends.transform.FindChild("list").gameObject.SetActive(true);
        _btnFriends.SetActive(true);

        trBtnBlock.gameObject.SetActive(false);
        trBtnComplain.gameObject.SetActive(false);

        Transform trAvT = _modalProfile.transform.FindChild("ava");
        if (trAvT != null)
        {
            UITexture txtAva = trAvT.FindChild("avaTexture").GetComponent<UITexture>();
            txtAva.mainTexture = _uiAva.mainTexture;
            txtAva.MakePixelPerfect();
        }

        // Cleared before onOpenProfile runs, so that method shows dashes for the counters until
        // the reply arrives.
        GlobalData.plId = -1;

        Transform trLoginTXT = _modalProfile.transform.FindChild("loginTXT");
        if (trLoginTXT != null)
        {
            trLoginTXT.GetComponent<UILabel>().text = _uiLogin.text;
        }
        if (_mManager != null)
        {
            // openPage is false because onOpenProfile is called directly below rather than waiting
            // for the reply.
            StartCoroutine(LoadProfileInfo(_mManager._myId, false));
        }

        onOpenProfile();
    }

    /// <summary>
    /// о ком то
    /// </summary>    
    public void onClickAva(string strID)
    {
        // strID is comma-separated and only its first field is used; a non-numeric first field
        // makes the click do nothing. Example "42,x" opens player 42. For another player,
        // friendship is queried and block/complain are shown; for the own id, the friend button
        // switches to list mode. The page opens only after LoadProfileInfo succeeds, so a network
        // error leaves it closed.
        string[] user = strID.Split(',');
        if (GlobalData.IsNumber(user[0]))
        {
            _plOtherId = int.Parse(user[0]);
            if (_plOtherId != _mManager._myId)
            { 
                _btnFriends.transform.FindChild("list").gameObject.SetActive(false);
                _btnFriends.SetActive(true);
                StartCoroutine(isFriend(_plOtherId));
                trBtnBlock.gameObject.SetActive(true);
                trBtnComplain.gameObject.SetActive(true);
            }
            else
            {
                _btnFriends.transform.FindChild("add").gameObject.SetActive(false);
                _btnFriends.transform.FindChild("remove").gameObject.SetActive(false);
                _btnFriends.transform.FindChild("list").gameObject.SetActive(true);
                _btnFriends.SetActive(true);

                GlobalData.plId = -1;

                trBtnBlock.gameObject.SetActive(false);
                trBtnComplain.gameObject.SetActive(false);
            }  
            
            SoundManager.Instance.ClickOn();
            StartCoroutine(LoadProfileInfo(_plOtherId, true));
        }
    }

    IEnumerator LoadProfileInfo(int id, bool openPage)
    {
        // Ends early when MainManager is missing. The request sends the viewed id as guid and the
        // current GlobalData.game_ss_idnt as gid.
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
            // The reply needs at least eight ';'-separated fields; the indices used below follow
            // the field list in the comment that follows.
            string[] info = www.text.Split(';');

            //0 login
            //1 path
            //2 rate
            //3 heat
            //4 friends
            //5 pro
            //6 online
            //7 about

            GlobalData.plId = id;

            GlobalData.plLogin = info[0];
            _modalProfile.transform.FindChild("loginTXT").GetComponent<UILabel>().text = info[0];
            _modalProfile.transform.FindChild("rateTXT").GetComponent<UILabel>().text = info[2];
            _modalProfile.transform.FindChild("heatTXT").GetComponent<UILabel>().text = info[3];
            _modalProfile.transform.FindChild("friendsTXT").GetComponent<UILabel>().text = info[4];
            _modalProfile.transform.FindChild("aboutTXT").GetComponent<UILabel>().text = info[7];
            // The badge on the modal avatar is hidden only when the pro field is exactly "0"; any
            // other value shows it.
            _modalProfile.transform.FindChild("ava").FindChild("proImage").GetComponent<UISprite>().alpha = info[5] == "0" ? 0 : 1;

            // For the own profile, the outer pro badge mirrors the same flag. The dolphin and
            // energy counts are copied from the main menu only when the flag is "0", and dashes
            // are shown otherwise. Another player's profile always gets dashes.
            if (id == _mManager._myId)
            {
                _proImage.alpha = info[5] == "0" ? 0 : 1;
                if (info[5] == "0")
                {
                    _modalProfile.transform.FindChild("imgDelp").FindChild("txtNum").GetComponent<UILabel>().text = MainMenuPage.Instance._dolphinNumTXT.text;
                    _imgEnergy.FindChild("txtNum").GetComponent<UILabel>().text = MainMenuPage.Instance._energyNumTXT.text;
                }
                else
                {
                    _modalProfile.transform.FindChild("imgDelp").FindChild("txtNum").GetComponent<UILabel>().text = "-";
                    _modalProfile.transform.FindChild("imgEnergy").FindChild("txtNum").GetComponent<UILabel>().text = "-";
                }
            }
            else
            {
                _imgEnergy.FindChild("txtNum").GetComponent<UILabel>().text = "-";
                _modalProfile.transform.FindChild("imgDelp").FindChild("txtNum").GetComponent<UILabel>().text = "-";
                _modalProfile.transform.FindChild("imgEnergy").FindChild("txtNum").GetComponent<UILabel>().text = "-";
            }

            _modalProfile.transform.FindChild("onLineImage").GetComponent<UISprite>().alpha = (info[6] == "0" ? 0 : 1);

            // The avatar comes from MainManager's cache when present. Otherwise LoadAva downloads
            // it with inProfile true, which also adds it to that cache, so the next opening of the
            // same profile skips the download.
            Texture2D tex = _mManager.GetAva(id);
            if (tex != null)
            {
                Transform trAvT = _modalProfile.transform.FindChild("ava");
                UITexture txtAva = trAvT.FindChild("avaTexture").GetComponent<UITexture>();
                txtAva.mainTexture = tex;
            }
            else
            {
                StartCoroutine(LoadAva(info[1], id, info[0], true));
            }

            // Opening is deferred to here for onClickAva so the page appears already filled;
            // onClickMyAva passes false because it opens the page itself.
            if (openPage)
            {
                onOpenProfile();
            }
        }

        // Runs on both the error and success paths.
        www.Dispose();
    }   

    #region loadProfile

    IEnumerator GetUserData(float delayTime)
    {
        // Waits delayTime first, then polls every delayTime until MainManager has an id of at
        // least 1 and a non-empty hash. With the 1 s used by Start, auth is sent no sooner than 1
        // s after Start, and one log line is written per extra wait.
        yield return new WaitForSeconds(delayTime);

        if (_mManager == null)
        {
            yield break;
        }

        while (_mManager._myId < 1)
        {
            yield return new WaitForSeconds(delayTime);
            Debug.Log("GetUserData: _mManager._myId < 1");
        }

        while (string.IsNullOrEmpty(_mManager.GetHash()))
        {
            yield return new WaitForSeconds(delayTime);
            Debug.Log("IsNullOrEmpty");
        }

        WWWForm form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "auth");
        form.AddField("hash", _mManager.GetHash());
        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("auth=" + www.error);
        }
        else
        {
            // A successful reply looks like "ok,login,avatarPath". Anything whose first field is
            // not "ok" is ignored without logging.
            string[] data = www.text.Split(',');
            if (data[0] == "ok")
            {
                _uiLogin.text = data[1];
                GlobalData.user_login = _mManager._myLogin = data[1];
                GlobalData.pathAva = data[2];

                // idUser -1 and inProfile false make LoadAva set only the outer avatar and skip
                // the cache.
                StartCoroutine(LoadAva(GlobalData.pathAva, -1, string.Empty, false));
                StartCoroutine(LoadProfileInfo(_mManager._myId, false));

                //подключение, попробовать подключиться к свое игре, на случай потери
                StartCoroutine(TryReturnToGame());
            }
        }

        www.Dispose();
    }

    IEnumerator TryReturnToGame()
    {
        // Any non-empty reply is taken as a game to return to. Fields 1 and 2 must be integers
        // (game type and game id); int.Parse throws on anything else.
        WWWForm form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "auth_info");
        form.AddField("hash", _mManager.GetHash());
        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("auth_info=" + www.error);
        }
        else if (www.text.Length > 0)
        {
            Debug.Log("auth_info=" + www.text);

            string[] myData = www.text.Split(',');

            GlobalData.game_ss_type = int.Parse(myData[1]);
            GlobalData.game_ss_idnt = int.Parse(myData[2]);

            // playerId is copied from _plOtherId as it stands when the reply arrives, before
            // restoreGame posts using the session type and id set above.
            GlobalData.playerId = _plOtherId;

            StartCoroutine(restoreGame());
        }

        www.Dispose();
    }

    /// <summary>
    /// запрос аватарки
    /// </summary>        
    IEnumerator LoadAva(string path, int idUser, string login, bool inProfile)
    {
        // An empty path means no avatar, and nothing is loaded. The path is appended directly to
        // GlobalData.URL2.
        if (string.IsNullOrEmpty(path))
        {
            yield break;
        }
        string strUrl = GlobalData.URL2 + path;
        WWW www = new WWW(strUrl);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("loadAva: error: " + www.error + " url=" + strUrl);
        }
        else
        {
            Transform trAvT = _modalProfile.transform.FindChild("ava");
            UITexture txtAva = trAvT.FindChild("avaTexture").GetComponent<UITexture>();

            // The 100x100 texture is only a target; LoadImageIntoTexture replaces its contents and
            // size with the downloaded image.
            Texture2D texture = new Texture2D(100, 100);
            www.LoadImageIntoTexture(texture);
            if (inProfile)
            {
                // In the profile the texture is shown after Image.scaleTexture to 100 by 100,
                // while the cache receives the unscaled texture. The own-avatar path sets _uiAva
                // only.
                txtAva.mainTexture = Image.scaleTexture(texture, 100, 100); 
                _mManager.AddAvaItem(idUser, path, login, texture);
            }
            else
            {                
                _uiAva.mainTexture = texture;
            }
        }

        www.Dispose();
    }

    #endregion loadProfile
    
    /// <summary>
    /// Sent as guid to the statistics, achievements and history requests and as uid to the gifts
    /// request, so it must be set before those coroutines start.
    /// </summary>
    int _plOtherId = -1;
    
    public void TipAddUser(bool show)
    {
        // The own profile is checked first, so its tip always reads as the friend-list entry
        // whatever _isFriend holds. Otherwise the tip offers removal when _isFriend is true and
        // adding when it is false.
        if (_plOtherId == _mManager._myId)
        {
            tipFriends.transform.FindChild("txt").GetComponent<UILabel>().text = "Список\nдрузей";
        }
        else if (_isFriend)
        {
            tipFriends.transform.FindChild("txt").GetComponent<UILabel>().text = "Удалить\nиз друзей";
        }
        else
        {
            tipFriends.transform.FindChild("txt").GetComponent<UILabel>().text = "Добавить\nв друзья";
        }
        tipFriends.SetActive(show);
    }

    public void TipMsg(bool show)
    {
        tipMsg.SetActive(show);
    }

    public void TipGifts(bool show)
    {
        tipGifts.SetActive(show);
    }

    public void AddToFriendsFromGame(string strId)
    {
        // Uses the same "id,..." format as onClickAva and overwrites _plOtherId even for the own
        // id. For another player it asks the server for the current state and toggles friendship
        // without opening the profile.
        string[] user = strId.Split(',');
        if (GlobalData.IsNumber(user[0]))
        {
            _plOtherId = int.Parse(user[0]);
            Debug.Log("AddToFriends=" + strId);
            if (_plOtherId != _mManager._myId)            
            {
                StartCoroutine(IsNoFriendAddOrRemove(_plOtherId));
            }
        }
    }

    public void ProfileAddToFriends()
    {
        // On the own profile this button opens the friend list. Otherwise the cached _isFriend
        // decides between the add and remove requests, so its value depends on the isFriend reply
        // having arrived.
        if (_plOtherId == _mManager._myId)
        {
            FriendListPage.Instance.OnShow();
            return;
        }

        if (!_isFriend)
        {
            StartCoroutine(addFriend(_plOtherId));
        }
        else
        {
            StartCoroutine(removeFriend(_plOtherId));
        }
    }

    IEnumerator addFriend(int id)
    {
        // Skipped for the own id or when MainManager is missing. Only the exact reply "ok"
        // switches the UI to the friend state; any other reply or an error leaves _isFriend
        // unchanged.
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
            _isFriend = true;
            imgFriendsRemove.SetActive(true);
            imgFriendsAdd.SetActive(false);
            tipFriends.transform.FindChild("txt").GetComponent<UILabel>().text = "Удалить\nиз друзей";
        }

        www.Dispose();
    }

    IEnumerator removeFriend(int id)
    {
        // The guard checks the shown profile (_plOtherId) against the own id, while the request
        // itself uses the id argument.
        if (_mManager == null || _plOtherId == _mManager._myId)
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
            _isFriend = false;
            imgFriendsRemove.SetActive(false);
            imgFriendsAdd.SetActive(true);
            tipFriends.transform.FindChild("txt").GetComponent<UILabel>().text = "Добавить\nв друзья";
        }

        www.Dispose();
    }
    IEnumerator isFriend(int id)
    {
        // Only the exact replies "yes" and "no" change _isFriend and the toggle images; other text
        // is logged and the previous state stays.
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
        if(www.error != null)
        {
            Debug.Log("friends_isset=" + www.error);
        }
        else if (www.text == "yes")
        {
            imgFriendsRemove.SetActive(true);
            imgFriendsAdd.SetActive(false);
            _isFriend = true;
        }
        else if (www.text == "no")
        {
            _isFriend = false;
            imgFriendsRemove.SetActive(false);
            imgFriendsAdd.SetActive(true);
        }
        else
        {
            Debug.Log("friends_isset(" + id + ")=" + www.text);
        }

        www.Dispose();
    }

    IEnumerator IsNoFriendAddOrRemove(int id)
    {
        // Sends the same friends_isset query as isFriend but acts on the answer: "yes" chains to
        // removeFriend and "no" to addFriend. Unexpected text goes to MainManager's log instead of
        // the debug console. Callers filter out the own id; here only -1 is rejected.
        if (_mManager == null || id == -1)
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
            Debug.Log("friends_isset=" + www.error);
        }
        else if (www.text == "yes")
        {
            StartCoroutine(removeFriend(id));
        }
        else if (www.text == "no")
        {
            StartCoroutine(addFriend(id));
        }
        else
        {
            _mManager.AddLogs("friends_isset=" + www.text);
        }

        www.Dispose();
    }    

    public void IsLike(int id)
    {
        // Starts the like_isset query; the coroutine logs errors and replies other than "yes" or
        // "no" and changes no state.
        StartCoroutine(isLike(id));
    }   

    IEnumerator isLike(int id)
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
        else if (www.text != "yes" && www.text != "no")
        {
            Debug.Log("is like:(" + id + ")=" + www.text);
        }

        www.Dispose();
    }    

    public void LikeIt(int id)
    {
        // Starts the like_add request; like isLike, it refuses the own id and only logs failures.
        StartCoroutine(likeIt(id));
    }

    IEnumerator likeIt(int id)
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

        www.Dispose();
    }
    
    #region statys//

    void ResetStatics()
    {
        // Shows the "txt" placeholder and hides the four statistic lines, so old numbers are not
        // visible while ReadStatics waits. The lines reappear only on a non-empty reply.
        _goContent_1.transform.FindChild("txt").gameObject.SetActive(true);
        _goContent_1.transform.FindChild("line_01").gameObject.SetActive(false);
        _goContent_1.transform.FindChild("line_02").gameObject.SetActive(false);
        _goContent_1.transform.FindChild("line_03").gameObject.SetActive(false);
        _goContent_1.transform.FindChild("line_04").gameObject.SetActive(false);
    }
    /// <summary>
    /// чтение статиcтики
    /// </summary>    
    IEnumerator ReadStatics(int idGame)
    {
        // Does nothing offline. Otherwise it asks for the statistics of _plOtherId in game type
        // idGame and expects at least four ';'-separated fields. Fields 0 to 3 go to line_01 to
        // line_04, and for idGame 0 fields 0 and 1 also go to the header labels. Example "a;b;c;d"
        // puts a in line_01 and b in line_02.
        if (!GlobalData.isOnLine)
        {
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "info_profile_stat");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", _plOtherId);
        form.AddField("tid", idGame);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("info_profile_stat=" + www.error);
        }
        else if (www.text.Length > 0)
        {
            string[] str = www.text.Split(';');

            Debug.Log("info_profile_stat=" + www.text);

            if (idGame == 0)
            {
                _txtGameAll.text = str[0];
                _txtGameWin.text = str[1];
            }

            _goContent_1.transform.FindChild("txt").gameObject.SetActive(false);
            _goContent_1.transform.FindChild("line_01").FindChild("imgNumGame").FindChild("txt").GetComponent<UILabel>().text = str[0];
            _goContent_1.transform.FindChild("line_01").gameObject.SetActive(true);

            _goContent_1.transform.FindChild("line_02").FindChild("imgNumGame").FindChild("txt").GetComponent<UILabel>().text = str[1];
            _goContent_1.transform.FindChild("line_02").gameObject.SetActive(true);

            _goContent_1.transform.FindChild("line_03").FindChild("imgNumGame").FindChild("txt").GetComponent<UILabel>().text = str[2];
            _goContent_1.transform.FindChild("line_03").gameObject.SetActive(true);

            _goContent_1.transform.FindChild("line_04").FindChild("imgNumGame").FindChild("txt").GetComponent<UILabel>().text = str[3];
            _goContent_1.transform.FindChild("line_04").gameObject.SetActive(true);           
        }

        www.Dispose();
    }

    IEnumerator GetGameInfo(int idGame)
    {
        // Needs MainManager and an online state. The reply fields used are 0 (level label) and 2
        // and 3, shown as "field2 / field3" and used for the bar width.
        if (_mManager == null)
        {
            yield break;
        }

        if (GlobalData.isOnLine)
        {            
            WWWForm form = new WWWForm();
            form.AddField("api", "games");
            form.AddField("api_2", "main");
            form.AddField("func", "games_info");
            form.AddField("tid", idGame);
            form.AddField("hash", _mManager.GetHash());

            WWW www = new WWW(GlobalData.URL, form);
            yield return www;
            if (www.error != null)
            {
                Debug.Log("games_info=" + www.error);
            }
            else if (www.text.Length > 0)
            {                
                trLevel.gameObject.SetActive(true);

                string[] str = www.text.Split(';');

                _levelTXT.text = str[0];
                _levelTXT_present.text = str[2] + " / " + str[3];

                // The width is field2 / field3 × 150, rounded by Convert.ToInt32 (ties go to the
                // even integer) and clamped to 6–150. Example 30/120 gives 37.5 → 38; 1/200 gives
                // 0.75 → 1, raised to 6.
                double proc = Convert.ToDouble(str[2]) / Convert.ToDouble(str[3]);
                double width = proc*150;
                int iWidth = Convert.ToInt32(width);
                if (iWidth < 6)
                {
                    iWidth = 6;
                }
                if (iWidth > 150)
                {
                    iWidth = 150;
                }
                _imageLevel.width = iWidth;
            }

            www.Dispose();
        }
    }

    IEnumerator ReadAchievements(int idGame)
    {
        if (_mManager == null)
        {
            yield break;
        }

        // Old achievement items are destroyed before the request, so switching game types never
        // mixes rows from two replies.
        List<Transform> trs = _grideAchiev.GetChildList();
        if (trs.Count > 0)
        {
            for (int i = 0; i < trs.Count; i++)
            {
                Destroy(trs[i].gameObject);
            }
            trs.Clear();
            _grideAchiev.Reposition();
            _viewAchiev.ResetPosition();
        }

        WWWForm form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "info_profile_achievements");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", _plOtherId);
        form.AddField("tid", idGame);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        // A reply of one character or less counts as no achievements and shows the empty text.
        // Otherwise each ';' entry is "category,value", and int.Parse throws if the category is
        // not numeric.
        if (www.error != null)
        {
            Debug.Log("info_profile_achievements=" + www.error);
        }
        else if (www.text.Length > 1)
        {
            _goContent_2.transform.FindChild("txt").GetComponent<UILabel>().text = string.Empty;
            string[] strs = www.text.Split(';');

            Debug.Log("info_profile_achievements=" + www.text);

            // One flag per category, so each category builds its row of four items only on its
            // first entry in this reply. Rows appear in the order categories first show up in the
            // reply, and unknown categories are skipped.
            bool bRow01 = false;
            bool bRow02 = false;
            bool bRow03 = false;
            bool bRow04 = false;
            bool bRow05 = false;
            bool bRow06 = false;

            foreach (var strItem in strs)
            {
                string[] info = strItem.Split(',');
                int elem = int.Parse(info[0]);

                // Example reply "1,10;1,100;2,10": the first entry builds the four played-games
                // items and lights "10vk", the second lights "100vk", and the third builds the
                // wins row and lights "10win".
                if (elem == 1)
                {
                    //_imgGames
                    if (!bRow01)
                    {
                        // Each item shows its sprite on imgBack tinted black at 0.6 alpha, and the
                        // same sprite on "img" in full colour. Enabling "img" below marks the step
                        // as earned. The names like "10vk" are what the FindChild lookups below
                        // search for.
                        GameObject item1 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item1.name = "10vk";
                        UISprite sprBlack = item1.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "sigral_01";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item1.transform.FindChild("img").GetComponent<UISprite>().spriteName = "sigral_01";

                        GameObject item2 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item2.name = "100vk";
                        sprBlack = item2.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "sigral_02";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item2.transform.FindChild("img").GetComponent<UISprite>().spriteName = "sigral_02";

                        GameObject item3 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item3.name = "1000vk";
                        sprBlack = item3.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "sigral_03";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item3.transform.FindChild("img").GetComponent<UISprite>().spriteName = "sigral_03";

                        GameObject item4 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item4.name = "5000vk";
                        sprBlack = item4.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "sigral_04";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item4.transform.FindChild("img").GetComponent<UISprite>().spriteName = "sigral_04";

                        bRow01 = true;
                    }

                    // Only the listed values light an item and set its tooltip; any other value
                    // leaves the row built but unlit.
                    if (info[1] == "10")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("10vk");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "Сыграно игр - 10";
                        trItem.FindChild("img").gameObject.SetActive(true);

                    }
                    else if (info[1] == "100")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("100vk");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "Сыграно игр - 100";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                    else if (info[1] == "1000")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("1000vk");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "Сыграно игр - 1000";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                    else if (info[1] == "5000")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("5000vk");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "Сыграно игр - 5000";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                }               
                //_imgWinGames
                else if (elem == 2)
                {
                    // Same four-step pattern for the wins category, with items 10, 50, 100 and
                    // 1000.
                    if (!bRow02)
                    {
                        GameObject item1 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item1.name = "10win";
                        UISprite sprBlack = item1.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "win_01";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item1.transform.FindChild("img").GetComponent<UISprite>().spriteName = "win_01";

                        GameObject item2 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item2.name = "50win";
                        sprBlack = item2.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "win_02";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item2.transform.FindChild("img").GetComponent<UISprite>().spriteName = "win_02";

                        GameObject item3 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item3.name = "100win";
                        sprBlack = item3.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "win_03";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item3.transform.FindChild("img").GetComponent<UISprite>().spriteName = "win_03";

                        GameObject item4 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item4.name = "1000win";
                        sprBlack = item4.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "win_04";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item4.transform.FindChild("img").GetComponent<UISprite>().spriteName = "win_04";

                        bRow02 = true;
                    }

                    if (info[1] == "10")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("10win");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "10 Побед!";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                    else if (info[1] == "50")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("50win");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "50 Побед!";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                    else if (info[1] == "100")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("100win");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "100 Побед!";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                    else if (info[1] == "1000")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("1000win");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "1000 Побед!";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                }                
                //_imgSummWins
                else if (elem == 3)
                {
                    // Same pattern for the win-streak category, with items 3, 5, 8 and 15.
                    if (!bRow03)
                    {
                        GameObject item1 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item1.name = "3ws";
                        UISprite sprBlack = item1.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "winSumm_01";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item1.transform.FindChild("img").GetComponent<UISprite>().spriteName = "winSumm_01";

                        GameObject item2 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item2.name = "5ws";
                        sprBlack = item2.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "winSumm_02";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item2.transform.FindChild("img").GetComponent<UISprite>().spriteName = "winSumm_02";

                        GameObject item3 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item3.name = "8ws";
                        sprBlack = item3.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "winSumm_03";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item3.transform.FindChild("img").GetComponent<UISprite>().spriteName = "winSumm_03";

                        GameObject item4 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item4.name = "15ws";
                        sprBlack = item4.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "winSumm_04";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item4.transform.FindChild("img").GetComponent<UISprite>().spriteName = "winSumm_04";

                        bRow03 = true;
                    }

                    if (info[1] == "3")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("3ws");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "3 побед под ряд!";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                    else if (info[1] == "5")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("5ws");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "5 побед под ряд!";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                    else if (info[1] == "8")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("8ws");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "8 побед под ряд!";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                    else if (info[1] == "15")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("15ws");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "15 побед под ряд!";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                }                
                //_imgTourneys
                else if (elem == 4)
                {
                    // Same pattern for tournament participation, with items 5, 10, 25 and 100.
                    if (!bRow04)
                    {
                        GameObject item1 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item1.name = "5tp";
                        UISprite sprBlack = item1.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "tournakePart_01";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item1.transform.FindChild("img").GetComponent<UISprite>().spriteName = "tournakePart_01";

                        GameObject item2 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item2.name = "10tp";
                        sprBlack = item2.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "tournakePart_02";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item2.transform.FindChild("img").GetComponent<UISprite>().spriteName = "tournakePart_02";

                        GameObject item3 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item3.name = "25tp";
                        sprBlack = item3.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "tournakePart_03";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item3.transform.FindChild("img").GetComponent<UISprite>().spriteName = "tournakePart_03";

                        GameObject item4 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item4.name = "100tp";
                        sprBlack = item4.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "tournakePart_04";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item4.transform.FindChild("img").GetComponent<UISprite>().spriteName = "tournakePart_04";

                        bRow04 = true;
                    }

                    if (info[1] == "5")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("5tp");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "Принял участие в еженедельных турнирах - 5 раз";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                    else if (info[1] == "10")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("10tp");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "Принял участие в еженедельных турнирах - 10 раз";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                    else if (info[1] == "25")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("25tp");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "Принял участие в еженедельных турнирах - 25 раз";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                    else if (info[1] == "100")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("100tp");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "Принял участие в еженедельных турнирах - 100 раз";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                }                
                //_imgTourneysWin
                else if (elem == 5)
                {
                    // Same pattern for premium tournament wins, with items 2, 5, 8 and 15.
                    if (!bRow05)
                    {
                        GameObject item1 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item1.name = "2tw";
                        UISprite sprBlack = item1.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "tournWin_01";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item1.transform.FindChild("img").GetComponent<UISprite>().spriteName = "tournWin_01";

                        GameObject item2 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item2.name = "5tw";
                        sprBlack = item2.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "tournWin_02";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item2.transform.FindChild("img").GetComponent<UISprite>().spriteName = "tournWin_02";

                        GameObject item3 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item3.name = "8tw";
                        sprBlack = item3.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "tournWin_03";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item3.transform.FindChild("img").GetComponent<UISprite>().spriteName = "tournWin_03";

                        GameObject item4 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item4.name = "15tw";
                        sprBlack = item4.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "tournWin_04";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item4.transform.FindChild("img").GetComponent<UISprite>().spriteName = "tournWin_04";

                        bRow05 = true;
                    }

                    if (info[1] == "2")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("2tw");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "Выиграл в премиум турнирах - 2 раза";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                    else if (info[1] == "5")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("5tw");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "Выиграл в премиум турнирах - 5 раз";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                    else if (info[1] == "8")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("8tw");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "Выиграл в премиум турнирах - 8 раз";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                    else if (info[1] == "15")
                    {
                        Transform trItem = _grideAchiev.transform.FindChild("15tw");
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "Выиграл в премиум турнирах - 15 раз";
                        trItem.FindChild("img").gameObject.SetActive(true);
                    }
                }                
                //_imgTimeInClub
                else if (elem == 6)
                {
                    // Category 6 uses a different value format: the value is the item name itself
                    // (5d, 30d, 6m, 1y), so it is looked up directly and the tooltip follows.
                    if (!bRow06)
                    {
                        GameObject item1 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item1.name = "5d";
                        UISprite sprBlack = item1.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "Vklube_01";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item1.transform.FindChild("img").GetComponent<UISprite>().spriteName = "Vklube_01";

                        GameObject item2 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item2.name = "30d";
                        sprBlack = item2.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "Vklube_02";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item2.transform.FindChild("img").GetComponent<UISprite>().spriteName = "Vklube_02";

                        GameObject item3 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item3.name = "6m";
                        sprBlack = item3.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "Vklube_03";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item3.transform.FindChild("img").GetComponent<UISprite>().spriteName = "Vklube_03";

                        GameObject item4 = NGUITools.AddChild(_grideAchiev.gameObject, _itemAchievPrefab) as GameObject;
                        item4.name = "1y";
                        sprBlack = item4.transform.FindChild("imgBack").GetComponent<UISprite>();
                        sprBlack.spriteName = "Vklube_04";
                        sprBlack.color = new Color(0f, 0f, 0f, 0.6f);
                        item4.transform.FindChild("img").GetComponent<UISprite>().spriteName = "Vklube_04";

                        bRow06 = true;
                    }

                    // Unlike the other categories, the value is used as the child name before it
                    // is matched, so a value outside the four names makes FindChild return null
                    // here.
                    Transform trItem = _grideAchiev.transform.FindChild(info[1]); 
                    trItem.FindChild("img").gameObject.SetActive(true);
                    if (info[1] == "5d")
                    {
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "В клубе - 5 дней";
                    }
                    else if (info[1] == "30d")
                    {
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "В клубе - 30 дней";
                    }
                    else if (info[1] == "6m")
                    {
                         trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "В клубе - 6 месяцев";
                    }
                    else if (info[1] == "1y")
                    {
                        trItem.FindChild("tips").FindChild("txt").GetComponent<UILabel>().text = "В клубе - 1 год";
                    }
                }
            }

            // Layout and scroll are refreshed once after all entries are processed, not per item.
            _grideAchiev.Reposition();
            _viewAchiev.ResetPosition();
        }
        else
        {
            _goContent_2.transform.FindChild("txt").GetComponent<UILabel>().text = "Достижений - нет";
        }

        www.Dispose();
    }

    #endregion statys

    #region gifts
    public void OnClothGiftTab()
    {
        // Clearing the flag ends the polling loop at its next check, after the current request and
        // wait complete.
        _bShowGifts = false;
    }

    public void OnGiftTab()
    {
        // Starts polling gifts for the shown player every 3 s until the flag is cleared.
        _bShowGifts = true;
        StartCoroutine(GetUserGifts());
    }

    IEnumerator GetUserGifts()
    {
        if (_mManager == null)
        {
            yield break;
        }

        // Each round posts get_items for _plOtherId. Entries are "name,imagePath" separated by
        // ';'. The list is rebuilt only when the number of entries differs from the number of
        // child items, so a reply with the same count but different gifts is not redrawn.
        while (_bShowGifts)
        {
            WWWForm form = new WWWForm();
            form.AddField("api", "gifts");
            form.AddField("func", "get_items");
            form.AddField("hash", _mManager.GetHash());
            form.AddField("uid", _plOtherId);

            WWW www = new WWW(GlobalData.URL, form);
            yield return www;
            if (www.error != null)
            {
                Debug.Log("get_items=" + www.error);
            }
            else if (www.text.Length > 0) //**name of gift, path img
            { 
                List<Transform> listOfGifts = _tableGiftGride.GetChildList();
                string[] resultStr = www.text.Split(';');

                // Example: three gifts shown and a four-entry reply, so all items are cleared and
                // four are rebuilt. A three-entry reply leaves the list as it is.
                if (listOfGifts.Count != resultStr.Length)
                {
                    ClearGifts();

                    foreach (var elem in resultStr)
                    {
                        string[] gift = elem.Split(',');

                        string nameGift = gift[0];

                        Debug.Log("Gift:" + elem);

                        GameObject item = NGUITools.AddChild(_tableGiftGride.gameObject, _itemGiftPrefab) as GameObject;
                        item.name = nameGift;
                        item.transform.FindChild("txt").GetComponent<UILabel>().text = gift[0];

                        // Gift textures come from MainManager's cache by name; a miss downloads
                        // the image into the new item through loadGift.
                        Texture2D tex = _mManager.GetGift(gift[0]); 
                        if (tex != null)
                        {
                            UITexture txtAva = item.transform.FindChild("texture2d").GetComponent<UITexture>();
                            txtAva.mainTexture = tex;
                            txtAva.MakePixelPerfect();
                        }
                        else
                        {
                            StartCoroutine(loadGift(gift[1], item));
                        }
                    }
                    _tableGiftGride.Reposition();
                    _tableGiftScroll.ResetPosition();
                }
            }
            
            www.Dispose();

            // The 3 s pause comes after every round, including failed ones, so an error is retried
            // on the next round.
            yield return new WaitForSeconds(3f);
            Debug.Log("GetUserGifts=");
        }
    }

    IEnumerator loadGift(string path, GameObject item)
    {
        // Same download pattern as LoadAva. The image goes only into the given item's texture2d
        // child and is not added to the gift cache.
        if (string.IsNullOrEmpty(path))
        {
            yield break;
        }
        string strUrl = GlobalData.URL2 + path;
        WWW www = new WWW(strUrl);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("loadGift: " + www.error);
        }
        else
        {
            Texture2D texture = new Texture2D(100, 100);
            www.LoadImageIntoTexture(texture);

            UITexture txtAva = item.transform.FindChild("texture2d").GetComponent<UITexture>();
            txtAva.mainTexture = texture;
        }

        www.Dispose();
    }

    private void ClearGifts()
    {
        // Destroys every gift item and resets layout and scroll. onCloseProfile and GetUserGifts
        // call it before rebuilding.
        List<Transform> listOfGifts = _tableGiftGride.GetChildList();
        for (int i = 0; i < listOfGifts.Count; i++)
        {
            Destroy(listOfGifts[i].gameObject);
        }
        listOfGifts.Clear();
        _tableGiftGride.Reposition();
        _tableGiftScroll.ResetPosition();
    }
    #endregion gifts

    #region gameInfo

    void onPopupChanged()
    {
        // UIPopupList.current refers to the popup that raised the change, so the handler reads the
        // value it was just set to.
        OnChangeGameType(UIPopupList.current.value);
    }

    public void OpenPopupList()
    {
        // Plays the list sound only if the popup reports itself open when this is called.
        if (_popupGameType.IsOpen)
        {
            SoundManager.Instance.OpenList();
        }
    }

    public void OnChangeGameType(string value)
    {
        // The popup index is used as the game type id: index 0 is the "choose a game" entry and
        // means no game, and indices 1 to 20 match the types in RunGameAsPlayer. A value not in
        // the list, such as the placeholder text, also means no game.
        int curInd = _popupGameType.items.IndexOf(value);

        // Example: an entry at index 3 gives idGame 3, and RunGameAsPlayer maps 3 to Checkers.
        int idGame = -1;
        if (curInd <= 0)
        {
            idGame = 0;
        }
        else
        {
            idGame = curInd;
        }

        // The level bar is hidden for type 0 even when the type did not change.
        if (idGame == 0)
        {
            trLevel.gameObject.SetActive(false);
        }

        // Nothing reloads when the type is unchanged. On a change, type 0 clears the history and
        // shows the prompt, and any other type shows the column header, reloads history and level,
        // and then refreshes tab 1 or 2 if one of them is open. Example: from 0, picking index 3
        // with statistics open requests history, level and statistics for type 3.
        if (idGame != _gameType)
        {
            if (idGame == 0)
            {                
                ClearHistoryList();
                _goContent_4.transform.FindChild("txtInfo").GetComponent<UILabel>().text = "                         Выберите игру вверху в выпадающем списке";
                _viewGameInfo.gameObject.SetActive(false);
                _scrollGameInfo.gameObject.SetActive(false);
            }
            else
            {
                _goContent_4.transform.FindChild("txtInfo").GetComponent<UILabel>().text = "      номер игры                      дата                                 счёт            статус игры";
                _viewGameInfo.gameObject.SetActive(true);
                _scrollGameInfo.gameObject.SetActive(true);
                StartCoroutine(ReadGameHistory(idGame));
            }
            _gameType = idGame;

            if (idGame != 0)
            {
                StartCoroutine(GetGameInfo(idGame));
            }

            if (_activePanel == 1)
            {                
                StartCoroutine(ReadStatics(idGame));
            }
            else if (_activePanel == 2)
            {
                StartCoroutine(ReadAchievements(idGame));
            }
        }
    }

    IEnumerator ReadGameHistory(int idGame)
    {
        // Requests the game list of _plOtherId for type idGame. Replies longer than one character
        // are rebuilt from scratch, one row per ';' entry with four ',' fields; each row is named
        // by its game id so selection can find it. Shorter replies show the no-history text and
        // clear any rows.
        if (_mManager == null)
        {
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "users_games_list");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", _plOtherId);
        form.AddField("tid", idGame);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("users_games_list=" + www.error);
        }
        else if (www.text.Length > 1)//**game_id, game_date, count_user, win/lose
        {
            ClearHistoryList();

            string[] resultStr = www.text.Split(';');
            foreach (var strItem in resultStr)
            {
                GameObject item = NGUITools.AddChild(_grideHistory.gameObject, _itemGameInfoPrefab) as GameObject;
                string[] info = strItem.Split(',');
                item.name = info[0];
                item.transform.FindChild("txtId").GetComponent<UILabel>().text = info[0];
                item.transform.FindChild("txtDate").GetComponent<UILabel>().text = info[1];
                item.transform.FindChild("txtCount").GetComponent<UILabel>().text = info[2];
                item.transform.FindChild("txtGameStatus").GetComponent<UILabel>().text = info[3];
            }
            _grideHistory.Reposition();
            _viewGameInfo.ResetPosition();
        }
        else
        {
            _goContent_4.transform.FindChild("txtInfo").GetComponent<UILabel>().text = "                         Истории по данному типу игры - нет";
            if (_grideHistory.GetChildList().Count != 0)
            {
                ClearHistoryList();
            }
        }

        www.Dispose();
    }

    private void ClearHistoryList()
    {
        // Rows are destroyed, so the selected id is reset too; otherwise OnSelectGameFromHistory
        // would keep comparing against a row that no longer exists.
        List<Transform> trs = _grideHistory.GetChildList();
        for (int i = 0; i < trs.Count; i++)
        {
            Destroy(trs[i].gameObject);
        }
        trs.Clear();
        _grideHistory.Reposition();
        _viewGameInfo.ResetPosition();
        _selectGame = -1;
    }

    public void OnSelectGameFromHistory(string strId)
    {
        // strId is a row name, which is the game id, so int.Parse throws on a non-numeric name.
        // Picking the selected id again does nothing; a different id first clears the old
        // selection mark.
        int id = int.Parse(strId);

        if (id == _selectGame)
        {
            return;
        }

        if (_selectGame != -1)
        {
            CancelSelectionGame();
        }

        List<Transform> trs =  _grideHistory.GetChildList();
        Transform trItem = null;
        foreach (var item in trs)
        {
            if (item.name == strId)
            {
                trItem = item;
                break;
            }
        }
        // If no row has that name, nothing changes. Otherwise any expanded row is closed and the
        // new row opens once the old one is gone.
        if (trItem != null)
        {            
            if (activeHistoryItem != null)
            {
                StartCoroutine(CloseActiveitem());
            }

            _selectGame = id;
            float waitActive = activeHistoryItem != null ? 0.2f : 0f;
            StartCoroutine(OpenNewHistoryItem(trItem, waitActive));            
        }
    }

    IEnumerator OpenNewHistoryItem(Transform trItem, float wait)
    {
        // If a row is still expanded, it waits 0.3 s and then polls every 0.5 s until
        // CloseActiveitem has cleared activeHistoryItem, so two detail panels never coexist.
        if (activeHistoryItem != null)
        {
            StartCoroutine(CloseActiveitem());
            yield return new WaitForSeconds(0.3f);

            while (activeHistoryItem != null)//закрытие новости завершилось
            {
                yield return new WaitForSeconds(0.5f);
                Debug.Log("OpenNewHistoryItem");
            }
        }
        
        // The row is grown to 100 before the detail child is added. The child takes the row's name
        // so CloseActiveitem can find it with FindChild, and the row's own sprite is hidden while
        // expanded.
        trItem.GetComponent<UISprite>().height = 100;
        yield return new WaitForSeconds(0.02f);
        
        GameObject goFull = NGUITools.AddChild(trItem.gameObject, _itemGameInfoFull) as GameObject;
        goFull.name = trItem.name;        
        trItem.GetComponent<UISprite>().enabled = false;
        
        activeHistoryItem = trItem;
        _grideHistory.Reposition();
        _viewGameInfo.UpdatePosition();
    }

    public void CloseHistoryItem()
    {
        // Starts collapsing the expanded row and clears the selection mark. activeHistoryItem must
        // be non-null here, because CloseActiveitem reads it at once.
        StartCoroutine(CloseActiveitem());
        CancelSelectionGame();
    }
    IEnumerator CloseActiveitem()
    {
        // Reverses the detail child's TweenScale and waits 0.2 s. It then restores the row's
        // sprite and the collapsed height of 50 and destroys the child after another 0.2 s.
        // Clearing activeHistoryItem is what releases a waiting OpenNewHistoryItem.
        Transform full = activeHistoryItem.FindChild(activeHistoryItem.name);
        TweenScale scale = full.GetComponent<TweenScale>();
        scale.PlayReverse();
        yield return new WaitForSeconds(0.2f);
        
        if (activeHistoryItem != null)
        {
            activeHistoryItem.GetComponent<UISprite>().enabled = true;
            activeHistoryItem.GetComponent<UISprite>().height = 50;
        }

        if (full != null)
        {
            Destroy(full.gameObject, 0.2f);
        }
        activeHistoryItem = null;
        _grideHistory.Reposition();
    }

    private void CancelSelectionGame()
    {        
        // Looks the row up by the id's string form and hides its "selection" child. If the row is
        // gone, _selectGame is left unchanged.
        if (_selectGame == -1)
        {
            return;
        }

        List<Transform> trs = _grideHistory.GetChildList();
        string strId = _selectGame.ToString();
        Transform trItem = trs.FirstOrDefault(tr => tr.name == strId);
        if (trItem != null)
        {
            trItem.FindChild("selection").gameObject.SetActive(false);
            _selectGame = -1;
        }
    }
    public void OnLookGameFromHistory()
    {
        // Does nothing until a history row is selected.
        if (_selectGame == -1)
        {
            return;
        }
        StartCoroutine(InitGameHistory());        
    }

    IEnumerator InitGameHistory()
    {
        // Asks for replay data of the selected game, with api_2 set to the current game type. A
        // non-empty reply sets it as the session game and starts it in History mode as the viewed
        // player.
        WWWForm form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", _gameType);
        form.AddField("func", "init_history");
        form.AddField("hash", _mManager.GetHash());        
        form.AddField("gid", _selectGame);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("init_history:(" + _selectGame + ") :" + www.error);
        }
        else 
        {
            Debug.Log("init_history=" + www.text);
            if (www.text.Length > 0)
            {
                GlobalData.game_ss_type = _gameType;
                GlobalData.game_ss_idnt = _selectGame;

                GlobalData.playerId = _plOtherId;

                RunGameAsPlayer(_gameType, www.text, BaseGame.ENTER_STATUS.History);    
            }
        }
        
        www.Dispose();
    }

    IEnumerator restoreGame()
    {
        // Uses the session type and id that TryReturnToGame stored. A non-empty reply starts that
        // game in Restore mode.
        WWWForm form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", GlobalData.game_ss_type);
        form.AddField("func", "init_restart");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("gid", GlobalData.game_ss_idnt);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("init_restart:(" + GlobalData.game_ss_idnt + ") :" + www.error);
        }
        else
        {
            Debug.Log("init_restart=" + www.text);
            if (www.text.Length > 0)
            {
                RunGameAsPlayer(GlobalData.game_ss_type, www.text, BaseGame.ENTER_STATUS.Restore);
            }
        }

        www.Dispose();
    }   

    /// <summary>
    /// Maps type ids 1 to 20 onto GlobalData.GAME_TYPE values, each with the same 0.1f argument.
    /// Any other id, including 0, starts nothing.
    /// </summary>
    void RunGameAsPlayer(int gameType, string startData, BaseGame.ENTER_STATUS status)
    {
        if (gameType == 1)
            _mManager.PlayGame(GlobalData.GAME_TYPE.Chess, 0.1f, startData, status);
        else if (gameType == 2)
            _mManager.PlayGame(GlobalData.GAME_TYPE.ChessGiveaway, 0.1f, startData, status);
        else if (gameType == 3)
            _mManager.PlayGame(GlobalData.GAME_TYPE.Checkers, 0.1f, startData,status);
        else if (gameType == 4)
            _mManager.PlayGame(GlobalData.GAME_TYPE.CheckersGiveaway, 0.1f, startData, status);
        else if (gameType == 5)
            _mManager.PlayGame(GlobalData.GAME_TYPE.CheckersTwoSteps, 0.1f, startData, status);
        else if (gameType == 6)
            _mManager.PlayGame(GlobalData.GAME_TYPE.Corners, 0.1f, startData, status);
        else if (gameType == 7)
            _mManager.PlayGame(GlobalData.GAME_TYPE.BackgammonShort, 0.1f, startData, status);
        else if (gameType == 8)
            _mManager.PlayGame(GlobalData.GAME_TYPE.Backgammon, 0.1f, startData, status);
        else if (gameType == 9)
            _mManager.PlayGame(GlobalData.GAME_TYPE.FoolClassic, 0.1f, startData, status);
        else if (gameType == 10)
            _mManager.PlayGame(GlobalData.GAME_TYPE.FoolTransfer, 0.1f, startData, status);
        else if (gameType == 11)
            _mManager.PlayGame(GlobalData.GAME_TYPE.Deberch, 0.1f, startData, status);
        else if (gameType == 12)
            _mManager.PlayGame(GlobalData.GAME_TYPE.Belot, 0.1f, startData, status);
        else if (gameType == 13)
            _mManager.PlayGame(GlobalData.GAME_TYPE.Bridge, 0.1f, startData, status);
        else if (gameType == 14)
            _mManager.PlayGame(GlobalData.GAME_TYPE.Thousand, 0.1f, startData, status);
        else if (gameType == 15)
            _mManager.PlayGame(GlobalData.GAME_TYPE.King, 0.1f, startData, status);
        else if (gameType == 16)
            _mManager.PlayGame(GlobalData.GAME_TYPE.Mahjong, 0.1f, startData, status);
        else if (gameType == 17)
            _mManager.PlayGame(GlobalData.GAME_TYPE.Reversi, 0.1f, startData, status);
        else if (gameType == 18)
            _mManager.PlayGame(GlobalData.GAME_TYPE.Domino, 0.1f, startData, status);
        else if (gameType == 19)
            _mManager.PlayGame(GlobalData.GAME_TYPE.Preference, 0.1f, startData, status);
        else if (gameType == 20)
            _mManager.PlayGame(GlobalData.GAME_TYPE.Pineapple, 0.1f, startData, status);
    }
    #endregion gameInfo
}
