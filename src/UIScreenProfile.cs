/*
 * Drives a profile screen that shows either the local player or another player. It fills a header
 * with name, stars, likes, avatar and pro and online marks, shows action buttons and a popup menu
 * that depend on friendship, and polls a gift grid. A sliding info area shows statistics,
 * achievements or game history, filtered by the game picked in a games list. ShowMyProfile,
 * ShowPlayer and ShowPlayerProfile reset the per-page "already shown" flags, select the first
 * games-list entry, set _idUser and request data from NetworkManager. Server replies arrive at
 * callbacks that split semicolon-separated text into widgets. An _idUser of -1 means no user is
 * known yet, and the GetStatistic, GetAchievements and GetHistory coroutines wait until it changes
 * before sending a request.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIScreenProfile : UIScreen
{
    /// <summary>
    /// Static handle set in Awake to the most recently awakened instance; other screens and this
    /// class's own code reach the profile screen through it.
    /// </summary>
    public static UIScreenProfile runtime;

    /// <summary>
    /// Its items are rebuilt by ShowMyProfile and FriendIs, and HandleDropdownAction dispatches on
    /// the data key of the chosen item.
    /// </summary>
    public UIPopupList popup_profile_actions;
    /// <summary>
    /// Set true by ShowMyProfile and false by both other-player entry points; TryPlayGameHistory
    /// lets replays from one's own profile through without the pro or admin check.
    /// </summary>
    public bool curProfileIsSelf;
    //accaunt info
    public GameObject InfoAccPro;
    public UILabel lbl_playerInfo_name;
    public UILabel lbl_playerInfo_starsCount;
    public UILabel lbl_playerInfo_likesCount;
    public UITexture texture_playerInfo_avatar;
    public GameObject AvatarIco;
    public UISprite AvatarBorder;
    public UISprite sprite_ico_online;
    public UISprite proIcon;


    //game info
    public VerticalSlider GameInfoSlider;

    //statistic
    public GameObject statsProgressBar;
    public UILabel lbl_stats_totalGamesCount;
    public UILabel lbl_stats_winGamesCount;
    public UILabel lbl_stats_weeklyTournamentCount;
    public UILabel lbl_stats_standardTournamentCount;
    public UILabel lbl_stats_playerLevel;
    public UILabel lbl_stats_playerExp;
    public UISlider slider_stats_playerExp;

    /// <summary>
    /// ShowMyProfile and FriendIs activate one of these three lists and deactivate every object in
    /// their union that is not in it, so an object listed in two lists stays on when either of them
    /// is chosen.
    /// </summary>
    public List<GameObject> actions_self;      //BtnContacts, BtnMessages, BtnPresent
    public List<GameObject> actions_friend;    //BtnContacts, BtnMessages, BtnRemove
    public List<GameObject> actions_not_friend;//BtnContacts, BtnMessages, BtnAdd, BtnBlock

    public UIGrid presentsGrid;
    public UIScrollView presentsScroll;
    public GameObject prefab_present;
    public UILabel _txtNoGifts;

    //achievement
    public UIGrid achievementsGrid;
    public UIScrollView achievementsScroll;
    public List<UISprite> achievements;

    //game history
    public GameObject prefab_historyItem;
    public UIScrollView historyScroll;
    public UITable historyTable;

    //games list
    public UILabel lbl_selectedGameName;
    public GameObject prefab_gamesListItem;
    public UIScrollView gamesListScroll;
    public UIGrid gamesListGrid;
    /// <summary>
    /// Filled by AddGamesListItem in Start; index 0 is the general entry with GAME_TYPE.Non, which
    /// every entry point reselects to reset the filter.
    /// </summary>
    public List<Profile_GamesListItem> gamesListItems;

    /// <summary>
    /// Current page of the info slider; SliderState loads a page only when this changes, and
    /// SelectGame reloads whichever page this names.
    /// </summary>
    Profile_SliderItem.Type _infoPage = Profile_SliderItem.Type.Stats;
    bool _isFriend;

    /// <summary>
    /// -1 means no user is known yet; the waiting coroutines poll this field every 0.3 s until it
    /// changes.
    /// </summary>
    int _idUser = -1;
    /// <summary>
    /// 0 selects the general totals, any other value comes from GlobalData.GetGameType and is sent
    /// with every statistics, achievements and history request.
    /// </summary>
    int _idCurrGame;

    /// <summary>
    /// Each flag is set by its reply callback once the page has data, and cleared when the user or
    /// selected game changes, so a page is not fetched again while its data is current.
    /// </summary>
    bool _isShowStatistic;
    bool _isShowAchievements;
    bool _isShowHistory;

    /// <summary>
    /// Keeps the GiftReadUser polling loop alive; set in OnEnable and cleared in OnDisable.
    /// </summary>
    bool _bLooping = false;

    /// <summary>
    /// Last screen size seen by Update; both start at 0, so the first Update always recomputes the
    /// achievements grid spacing.
    /// </summary>
    int _cachedScreenWidth;
    int _cachedScreenHeight;

    /// <summary>
    /// Whether the games list is the faded-in panel; flipped at the end of each
    /// BtnGameActionsClicked.
    /// </summary>
    bool _isGamesListVisible;

    public TweenAlpha tween_gamesList;
    public TweenAlpha tween_gameInfo;

    protected override void Awake()
    {
        base.Awake();
        // Assigned after base.Awake so the static handle is ready before any Start runs.
        runtime = this;
    }
    public override void Start()
    {
        base.Start();
        // The first entry is the general, all-games item, which later code addresses as
        // gamesListItems[0].
        Profile_GamesListItem itemCS = AddGamesListItem();
        itemCS.sprite_ico.spriteName = "tournament_game_active";
        itemCS.sprite_ico.MakePixelPerfect();
        itemCS._gameType = GlobalData.GAME_TYPE.Non;
        itemCS.lbl_name.text = "Общая";
        
        // One more entry is added for each game in each type group of the main screen, in the
        // order the dictionary enumerates them.
        foreach (List<GameRouletteItemInfo> games in UIScreenMain.runtime.gamesByType.Values)
        {
            foreach (GameRouletteItemInfo game in games)
            {
                Profile_GamesListItem itemCS2 = AddGamesListItem();
                itemCS2.sprite_ico.spriteName = game.icoName;
                itemCS2.lbl_name.text = game.name;
                itemCS2._gameType = game.gType;
            }
        }

        // Repositioned once after all children exist, so the grid lays them out in a single pass.
        gamesListGrid.Reposition();
        gamesListScroll.ResetPosition();

        // togglePanels is false here, so the initial selection does not play the panel cross-fade
        // and the games list stays hidden.
        SelectGame(gamesListItems[0].lbl_name.text, GlobalData.GAME_TYPE.Non, false);
    }

    private void OnEnable()
    {
        // Set before the coroutine starts, otherwise GiftReadUser would find the flag false and
        // leave its loop after the first wait.
        _bLooping = true;

        achievementsGrid.Reposition();
        achievementsScroll.ResetPosition();

        // Each enable starts a fresh poller; the previous one ends on its next check once
        // OnDisable has cleared the flag.
        StartCoroutine(GiftReadUser());
    }

    private void OnDisable()
    {
        _bLooping = false;
    }

    /// <summary>
    /// Moves the slider one step and, if the slider names a page for that side, switches the info
    /// area to it.
    /// </summary>
    public void SlideToLeft()
    {
        GameInfoSlider.SlideToLeft();

        string strNext = GameInfoSlider.GetNextLeftItem();
        // An empty name leaves the current page as it is.
        if (strNext.Length > 0)
        {
            SliderState(strNext);
        }
    }

    public void SlideToRight()
    {
        GameInfoSlider.SlideToRight();

        string strNext = GameInfoSlider.GetNextRightItem();
        if (strNext.Length > 0)
        {
            SliderState(strNext);
        }
    }

    /// <summary>
    /// Horizontal drags shorter than 5 units are ignored, so small finger movements do not flip
    /// pages; a positive x slides right and a negative x slides left.
    /// </summary>
    void OnDrag(Vector2 delta)
    {
        if (Mathf.Abs(delta.x) < 5f)
        {
            return;
        }

        if (Mathf.Sign(delta.x) > 0)
        {
            SlideToRight();
        }
        else
        {
            SlideToLeft();
        }
    }

    /// <summary>
    /// Maps the slider item name to a page type. An unknown name maps to Type.No, which still
    /// differs from the current page, so it plays the tab sound and stores No without loading
    /// anything.
    /// </summary>
    void SliderState(string strNext)
    {
        Profile_SliderItem.Type gNext = Profile_SliderItem.Type.No;

        if (strNext == "achievements")
        {
            gNext = Profile_SliderItem.Type.Achievements;
        }
        else if (strNext == "stats")
        {
            gNext = Profile_SliderItem.Type.Stats;
        }
        else if (strNext == "history")
        {
            gNext = Profile_SliderItem.Type.History;
        }

        if (_infoPage != gNext)
        {
            _infoPage = gNext;

            SoundManager.Instance.ClickTab();

            if (_infoPage == Profile_SliderItem.Type.Achievements)
            {
                ShowAchievements();
            }
            else if (_infoPage == Profile_SliderItem.Type.Stats)
            {
                // Statistics go through a coroutine because the request may have to wait for
                // _idUser to be known.
                StartCoroutine(GetStatistic(_idCurrGame));
            }
            else if (_infoPage == Profile_SliderItem.Type.History)
            {
                ReadGameHistory();
            }
        }
    }

    /// <summary>
    /// Takes an already-built semicolon-separated player record whose first field is the user id,
    /// for example "42;..." gives id 42, and feeds it to ReadUsedInfo as if it were a server reply
    /// instead of loading the profile.
    /// </summary>
    public void ShowPlayer(string playerInfo)
    {
        string[] par = playerInfo.Split(new char[] { ';' });
        int id = int.Parse(par[0]);

        _isFriend = false;
        // The friendship check answers later through FriendIs, which then swaps the buttons and
        // popup items; until then _isFriend stays false.
        NetworkManager.Instance.FriendIs(FriendIs, id);

        // Gifts are cleared only when switching to a different user, so reopening the same profile
        // keeps its grid until the next poll.
        if (id != _idUser)
        {
            GiftsClear();
        }

        _idUser = id;

        this.Show(false);

        SA_Singleton<AndroidGoogleAnalytics>.Instance.SendView("Profile: not my");

        UnityEngine.Analytics.Analytics.CustomEvent("Profile: not my", null);

        curProfileIsSelf = false;
        _isShowAchievements = false;
        _isShowStatistic = false;
        _isShowHistory = false;
        _infoPage = Profile_SliderItem.Type.Stats;
        _idCurrGame = 0;
        GameInfoSlider.ToStart();

        // Reselects the general entry without toggling the panels; this also clears the statistics
        // labels and triggers a statistics load for the Stats page.
        if (gamesListItems.Count > 0)
        {
            SelectGame(gamesListItems[0].lbl_name.text, GlobalData.GAME_TYPE.Non, false);
        }

        AnswerWebParams answerParams = new AnswerWebParams();
        answerParams.text = playerInfo;
        ReadUsedInfo(null, answerParams);
        StartCoroutine(GetStatistic(_idCurrGame));
    }

    /// <summary>
    /// Same reset sequence as ShowPlayer, but the header comes from a LoadProfileInfo request for
    /// the given id rather than from a passed-in record.
    /// </summary>
    public void ShowPlayerProfile(int idUser)
    {
        if (idUser != _idUser)
        {
            GiftsClear();
        }

        _idUser = idUser;

        _isFriend = false;
        NetworkManager.Instance.FriendIs(FriendIs, idUser);

        NetworkManager.Instance.LoadProfileInfo(ReadUsedInfo, idUser);

        this.Show(false);

        SA_Singleton<AndroidGoogleAnalytics>.Instance.SendView("Profile: not my");

        UnityEngine.Analytics.Analytics.CustomEvent("Profile: not my", null);

        curProfileIsSelf = false;
        _isShowAchievements = false;
        _isShowStatistic = false;
        _isShowHistory = false;
        _infoPage = Profile_SliderItem.Type.Stats;
        _idCurrGame = 0;
        GameInfoSlider.ToStart();

        if (gamesListItems.Count > 0)
        {
            SelectGame(gamesListItems[0].lbl_name.text, GlobalData.GAME_TYPE.Non, false);
        }
        StartCoroutine(GetStatistic(_idCurrGame));
    }

    /// <summary>
    /// immediate is forwarded to Show; the rest resets the pages to the Stats page and the general
    /// game, as for the other entry points.
    /// </summary>
    public void ShowMyProfile(bool immediate = false)
    {
        this.Show(immediate);

        SA_Singleton<AndroidGoogleAnalytics>.Instance.SendView("Profile: my");

        UnityEngine.Analytics.Analytics.CustomEvent("Profile: my", null);

        curProfileIsSelf = true;
        _isShowAchievements = false;
        _isShowStatistic = false;
        _isShowHistory = false;
        _infoPage = Profile_SliderItem.Type.Stats;
        _idCurrGame = 0;
        GameInfoSlider.ToStart();

        if (gamesListItems.Count > 0)
        {
            SelectGame(gamesListItems[0].lbl_name.text, GlobalData.GAME_TYPE.Non, false);
        }

        // Everything outside actions_self is deactivated first and actions_self is activated
        // after, so the own-profile buttons end up active.
        List<GameObject> objsToEnable = actions_self;
        List<GameObject> objsToDisable = actions_self.Union(actions_friend).Union(actions_not_friend).Where(a => objsToEnable.Contains(a) == false).ToList();	
	    objsToDisable.ForEach(a => {a.SetActive(false);});
	    objsToEnable.ForEach(a => {a.SetActive(true);});

        // Both itemData and items are cleared so that the data keys stay aligned with the labels
        // added below.
        popup_profile_actions.itemData.Clear();
        popup_profile_actions.items.Clear();
        popup_profile_actions.AddItem("Сообщения", "messages");
        popup_profile_actions.AddItem("Контакты", "contacts");
        popup_profile_actions.AddItem("Подарки", "gifts");
        popup_profile_actions.AddItem("Сменить аккаунт", "AccExit");
        popup_profile_actions.AddItem("Выход из игры", "GameExit");

        // With no user known yet, the header is blanked and TryGetMyInfo fills it once the main
        // screen and manager have the player's data.
        if (_idUser == -1)
        {
            ClearProfileData();
            StartCoroutine(TryGetMyInfo());
        }
        else
        {
            // The header is filled from the main screen at once, and then overwritten when the
            // LoadProfileInfo reply arrives.
            SetMyInfo();
            // Switching from another player's profile to one's own drops that player's gifts
            // before the poller fetches one's own.
            if (UIScreenManager.runtime._mManager._myId != this._idUser)
            {
                GiftsClear();
            }
            _idUser = UIScreenManager.runtime._mManager._myId;
            NetworkManager.Instance.LoadProfileInfo(ReadUsedInfo, _idUser);
            StartCoroutine(GetStatistic(_idCurrGame));
        }
    }

    /// <summary>
    /// Blanks the header and shows the placeholder icon and plain border while the player's data is
    /// unknown.
    /// </summary>
    void ClearProfileData()
    {
        lbl_playerInfo_name.text = string.Empty;
        sprite_ico_online.gameObject.SetActive(false);
        lbl_playerInfo_starsCount.text = string.Empty;
        lbl_playerInfo_likesCount.text = string.Empty;
        texture_playerInfo_avatar.gameObject.SetActive(false);
        AvatarIco.SetActive(true);
        AvatarBorder.spriteName = "user_add";
        proIcon.gameObject.SetActive(false);
    }

    /// <summary>
    /// Copies the name and avatar from the main screen; the border becomes "ava_canvas" for a pro
    /// player, and the online mark is shown because this is the local player.
    /// </summary>
    void SetMyInfo()
    {
        lbl_playerInfo_name.text = UIScreenMain.runtime.lbl_playerName.text;
        texture_playerInfo_avatar.gameObject.SetActive(true);
        texture_playerInfo_avatar.mainTexture = UIScreenMain.runtime._ava.mainTexture;
        AvatarIco.SetActive(false);
        AvatarBorder.spriteName = UIScreenMain.runtime.IsPlayerPro() ? "ava_canvas" : "user_add";
        sprite_ico_online.gameObject.SetActive(true);
        proIcon.gameObject.SetActive(false);
    }

    /// <summary>
    /// Polls every 0.2 s until the main screen shows a name, then until the manager reports a
    /// non-zero _myId, and only then sets _idUser, which also releases any coroutine waiting on -1.
    /// </summary>
    IEnumerator TryGetMyInfo()
    {
        while (UIScreenMain.runtime.lbl_playerName.text.Length == 0)
        {
            yield return new WaitForSeconds(0.2f);
        }

        SetMyInfo();

        while (UIScreenManager.runtime._mManager._myId == 0)
        {
            yield return new WaitForSeconds(0.2f);
        }

        _idUser = UIScreenManager.runtime._mManager._myId;
        NetworkManager.Instance.LoadProfileInfo(ReadUsedInfo, UIScreenManager.runtime._mManager._myId);
        StartCoroutine(GetStatistic(_idCurrGame));
    }

    /// <summary>
    /// Reply fields are 0 id, 1 name, 2 avatar path, 3 stars, 4 likes, 6 pro flag and 7 online
    /// flag; field 5 is not read. For example "7;Bob;a.png;12;3;x;1;0" shows 12 stars, 3 likes, the
    /// pro icon with the "ava_canvas" border, and no online mark.
    /// </summary>
    void ReadUsedInfo(object sender, AnswerWebParams wwwGet)
    {
        string[] infoPlayer = wwwGet.text.Split(new char[] { ';' });

        // A reply without any semicolon splits into one element and is ignored.
        if (infoPlayer.Length == 1)
        {
            return;
        }

        int id = int.Parse(infoPlayer[0]);

        lbl_playerInfo_name.text = infoPlayer[1];
        lbl_playerInfo_starsCount.text = infoPlayer[3].ToString();
        lbl_playerInfo_likesCount.text = infoPlayer[4];
        // The pro icon shows for any value other than "0", while the special border needs exactly
        // "1".
        proIcon.gameObject.SetActive(infoPlayer[6] != "0");
        AvatarBorder.spriteName = infoPlayer[6] == "1" ? "ava_canvas" : "user_add";
        sprite_ico_online.gameObject.SetActive(infoPlayer[7] != "0");

        // A cached avatar is used directly; otherwise it is downloaded, and LoadAva adds it to the
        // same cache.
        Texture2D ava = UIScreenManager.runtime._mManager.GetAva(id);
        if (ava != null)
        {
            texture_playerInfo_avatar.mainTexture = ava;
        } 
        else
        {
            // The download coroutine is started only while this component is enabled; otherwise
            // the failure is just logged.
            if (this.enabled == true)
            {
                StartCoroutine(LoadAva(infoPlayer[2], id, infoPlayer[1], true));
            }
            else 
            {
                Debug.Log("error: cann't start coroutine");
            }
        }
    }

    /// <summary>
    /// Downloads the avatar from GlobalData.URL2 plus the path, sets it on the header texture and
    /// caches it by user id; an empty path ends the coroutine without a request.
    /// </summary>
    IEnumerator LoadAva(string path, int idUser, string login, bool inProfile)
    {
        if (string.IsNullOrEmpty(path))
        {
            yield break;
        }

        string URL = GlobalData.URL2 + path;

        WWW www = new WWW(URL);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("loadAva: error: " + www.error + " url=" + URL);
        }
        else
        {
            UITexture txtAva = texture_playerInfo_avatar;
            Texture2D tex = new Texture2D(txtAva.width, txtAva.height);
            www.LoadImageIntoTexture(tex);
            txtAva.mainTexture = Image.scaleTexture(tex, txtAva.width, txtAva.height);
            txtAva.mainTexture = tex;
            UIScreenManager.runtime._mManager.AddAvaItem(idUser, path, login, tex);
        }

        // The request is disposed on both the error and the success path.
        www.Dispose();
    }

    /// <summary>
    /// Exactly "yes" marks the user as a friend; any other reply, including an empty one, is
    /// treated as not a friend, and the button set and popup items follow.
    /// </summary>
    void FriendIs(object sender, AnswerWebParams wwwGet)
    {
        _isFriend = wwwGet.text == "yes" ? true : false;

        List<GameObject> objsToEnable = _isFriend ? actions_friend : actions_not_friend;
        List<GameObject> objsToDisable = actions_self.Union(actions_friend).Union(actions_not_friend).Where(a => objsToEnable.Contains(a) == false).ToList();
        objsToDisable.ForEach(a => { a.SetActive(false); });
        objsToEnable.ForEach(a => { a.SetActive(true); });

        popup_profile_actions.itemData.Clear();
        popup_profile_actions.items.Clear();
        if (_isFriend)
        {
            popup_profile_actions.AddItem("Удалить", "remove");
            popup_profile_actions.AddItem("Пожаловаться", "claim");
        }
        else
        {
            popup_profile_actions.AddItem("Пожаловаться", "claim");
            popup_profile_actions.AddItem("Заблокировать", "block");
        }
    }

    public override void BackButtonClicked()
    {
        // The base class handles the back navigation first; the manager is then asked to check its
        // screen stack.
        base.BackButtonClicked();

        UIScreenManager.runtime.CheckStackEmpty();
	}

    /// <summary>
    /// Switches to the friend buttons at once, without waiting for TryFriendAdd on the contacts
    /// screen to report a result.
    /// </summary>
    public void BtnAddClicked()
    {
        actions_not_friend.ForEach(a => { a.SetActive(false); });

        UIScreenContacts.runtime.TryFriendAdd(_idUser);

        actions_friend.ForEach(a => { a.SetActive(true); });
    }
    
    public void BtnPresentClicked()
    {
	    // Opens the gift shop for the user being viewed.
	    UIScreenShop.runtime.OpenGiftPage(_idUser);

        SoundManager.Instance.ClickOn();
    }

    /// <summary>
    /// UIPopupList.current is set only while a popup change callback runs, so any other call
    /// returns at once; the key is the data string given to AddItem.
    /// </summary>
    public void HandleDropdownAction()
    {
        if (UIPopupList.current == null)
        {
            return;
        }

        SoundManager.Instance.OpenList();

        string key = UIPopupList.current.data as string;

        if (key == "messages")
        {
            BtnSelfMessages_Clicked();
        }
        else if (key == "contacts")
        {
            BtnContacts_Clicked();
        }
        else if (key == "remove")
        {
            // Removing is refused when no user is known or when the viewed user is oneself.
            if (_idUser == -1 || UIScreenManager.runtime._mManager._myId == _idUser)
            {
                return;
            }
            NetworkManager.Instance.FriendRemove(FriendsRemoving, _idUser);
        }
        else if (key == "gifts")
        {
            // Passes -1, as BtnSelfPresents_Clicked does, rather than the viewed user's id.
            UIScreenShop.runtime.OpenGiftPage(-1);
        }
        else if (key == "AccExit")
        {
            // The account is logged out on the network side before the manager starts the
            // new-account flow.
            NetworkManager.Instance.AccountExit();
            UIScreenManager.runtime.StartNewAccount();
        }
        else if (key == "GameExit")
        {
            UIScreenManager.runtime.QuitFromMenu();
        }
        else
        {
            Debug.Log("HandleDropdownAction: " + key);
        }
    }

    /// <summary>
    /// Spreads four 100-unit columns across the widget width whenever the screen size changes; for
    /// example a 520-wide widget gives spacing (520-400)/3 = 40, so cellWidth becomes 140.
    /// </summary>
    void Update()
    {
        if (Screen.width != _cachedScreenWidth || Screen.height != _cachedScreenHeight)
        {
            _cachedScreenWidth = Screen.width;
            _cachedScreenHeight = Screen.height;

            float widgetWidth = achievementsGrid.GetComponent<UIWidget>().localSize.x;
            float cellWidth = 100f;
            int numColumns = 4;
            float spacing = (widgetWidth - cellWidth * numColumns) / (numColumns - 1);
            achievementsGrid.cellWidth = spacing + cellWidth;
            // The grid applies the new cell width on its next reposition pass instead of
            // immediately.
            achievementsGrid.repositionNow = true;
        }
    }

    /// <summary>
    /// Expects "id;ok". On success FriendIs is reused with "no" to switch buttons and popup items;
    /// the indexed calls after it need at least three friend buttons and one not-friend button, and
    /// the contacts screen is told to drop that id.
    /// </summary>
    void FriendsRemoving(object sender, AnswerWebParams wwwGet)
    {
        string[] par = wwwGet.text.Split(new char[] { ';' });

        if (par.Length <= 1)
        {
            return;
        }
        if (par[1] == "ok")
        {
            AnswerWebParams fi = new AnswerWebParams();
            fi.text = "no";
            FriendIs(null, fi);
            actions_friend[2].SetActive(false);
            actions_not_friend[0].SetActive(true);
            int idUser = int.Parse(par[0]);
            UIScreenContacts.runtime.FriendRemove(idUser);
	    }
    }

    /// <summary>
    /// Waits 0.5 s, then asks for the viewed user's gifts every 5 s for as long as the screen stays
    /// enabled; each reply goes to GiftUserRead.
    /// </summary>
    IEnumerator GiftReadUser()
    {
        yield return new WaitForSeconds(0.5f);

        while (_bLooping)
        {
            NetworkManager.Instance.GiftUserRead(GiftUserRead, _idUser);

            yield return new WaitForSeconds(5f);
        }
    }

    /// <summary>
    /// The reply is a semicolon list of "key,path" records. The grid is rebuilt only when the
    /// number of children differs from the number of records, so a poll returning the same count
    /// leaves the grid as it is.
    /// </summary>
    void GiftUserRead(object sender, AnswerWebParams sendparams)
    {
        string[] delArray = sendparams.text.Split(new char[] { ';' });
        // Splitting an empty reply gives one empty element, so the length check keeps it from
        // counting as one gift.
        if (sendparams.text.Length > 0)
        {
            if (presentsGrid.transform.childCount != delArray.Length)
            {
                for (int i = presentsGrid.transform.childCount - 1; i >= 0; i--)
                {
                    GameObject.Destroy(presentsGrid.transform.GetChild(i).gameObject);
                }

                foreach (string s in delArray)
                {
                    string[] resArray = s.Split(new char[] { ',' });

                    GameObject go = GameObject.Instantiate(prefab_present) as GameObject;
                    go.transform.parent = presentsGrid.transform;
                    go.transform.localScale = Vector3.one;
                    go.transform.localPosition = Vector3.zero;

                    // A cached gift texture is used by key; otherwise the second field is
                    // downloaded into the new item.
                    Texture2D ava = UIScreenManager.runtime._mManager.GetGift(resArray[0]);
                    if (ava != null)
                    {
                        var txtAva = go.GetComponent<UITexture>();
                        txtAva.mainTexture = ava as Texture;
                        txtAva.MakePixelPerfect();
                    } 
                    else
                    {
                        StartCoroutine(LoadGift(resArray[1], go.GetComponent<UITexture>()));
                    }
                }

                presentsGrid.Reposition();
                presentsScroll.ResetPosition();
                presentsScroll.SetDragAmount(0.03f, 0f, false);
            }
        }

        // The "no gifts" label shows when the grid has no children.
        _txtNoGifts.gameObject.SetActive(presentsGrid.transform.childCount == 0);
    }

    /// <summary>
    /// Destroys every gift item, walking from the last child to the first.
    /// </summary>
    public void GiftsClear()
    {
        for (int i = presentsGrid.transform.childCount - 1; i >= 0; i--)
        {
            GameObject.Destroy(presentsGrid.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Same download pattern as LoadAva, but the texture is not cached, and MakePixelPerfect
    /// resizes the widget to the downloaded image.
    /// </summary>
    IEnumerator LoadGift(string path, UITexture txtAva)
    {
        if (string.IsNullOrEmpty(path))
        {
            yield break;
        }

        string URL = GlobalData.URL2 + path;

        WWW www = new WWW(URL);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("loadGift: " + www.error);
        }
        else
        {
            Texture2D tex = new Texture2D(100, 100);
            www.LoadImageIntoTexture(tex);
            txtAva.mainTexture = tex;
            txtAva.MakePixelPerfect();
        }

        www.Dispose();
    }

    /// <summary>
    /// Cross-fades between the game info and the games list. Each tween is reset and played forward
    /// with from and to set by the current state; for example, with the list hidden, game info
    /// fades 1 to 0 and the list 0 to 1.
    /// </summary>
    void BtnGameActionsClicked()
    {
        if (_isGamesListVisible)
        {
            tween_gameInfo.from = 0;
            tween_gameInfo.to = 1;
            tween_gamesList.from = 1f;
            tween_gamesList.to = 0f;
        }
        else
        {
            tween_gameInfo.from = 1;
            tween_gameInfo.to = 0;
            tween_gamesList.from = 0f;
            tween_gamesList.to = 1f;
        }
        tween_gameInfo.ResetToBeginning();
        tween_gamesList.ResetToBeginning();
        tween_gameInfo.PlayForward();
        tween_gamesList.PlayForward();

        gamesListGrid.Reposition();
        gamesListScroll.ResetPosition();

        _isGamesListVisible = !_isGamesListVisible;

        SoundManager.Instance.OpenList();
    }

    /// <summary>
    /// Instantiates a games-list row under the grid, anchors its left and right edges to the scroll
    /// view so its width follows it, and frees top and bottom so the grid sets its vertical
    /// position; the row is also added to gamesListItems.
    /// </summary>
    Profile_GamesListItem AddGamesListItem()
    {
        GameObject go = GameObject.Instantiate(prefab_gamesListItem) as GameObject;
        go.transform.parent = gamesListGrid.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        UIWidget w = go.GetComponent<UIWidget>();
        w.leftAnchor.Set(gamesListScroll.transform, 0f, 0f);
        w.rightAnchor.Set(gamesListScroll.transform, 1f, 0f);
        w.topAnchor.target = null;
        w.bottomAnchor.target = null;

        Profile_GamesListItem itemCS = go.GetComponent<Profile_GamesListItem>();

        gamesListItems.Add(itemCS);
        return itemCS;
    }

    /// <summary>
    /// togglePanels is true when a row is picked from the games list, so the list fades out again;
    /// the entry points pass false to keep the panels as they are.
    /// </summary>
    public void SelectGame(string gameName, GlobalData.GAME_TYPE gType, bool togglePanels = true)
    {
        if (togglePanels)
        {
            BtnGameActionsClicked();
        }
        lbl_selectedGameName.text = gameName;

        // The caption icons are found by their names in the child hierarchy, so renaming those
        // objects breaks this lookup.
        var icons = transform.FindChild("middle").FindChild("GamePanel").FindChild("GameCaption").FindChild("icons");
        bool isCardGame = gType == GlobalData.GAME_TYPE.Belot ||
                            gType == GlobalData.GAME_TYPE.Bridge ||
                            gType == GlobalData.GAME_TYPE.Deberch ||
                            gType == GlobalData.GAME_TYPE.FoolClassic ||
                            gType == GlobalData.GAME_TYPE.FoolTransfer ||
                            gType == GlobalData.GAME_TYPE.King ||
                            gType == GlobalData.GAME_TYPE.Pineapple ||
                            gType == GlobalData.GAME_TYPE.Preference ||
                            gType == GlobalData.GAME_TYPE.Thousand;

        UISprite icoLeft = icons.FindChild("ico_left").GetComponent<UISprite>();

        // The general entry hides both side icons; card game types get the card icon, and every
        // other type gets the domino icon.
        if (gType == GlobalData.GAME_TYPE.Non)
        {
            icoLeft.gameObject.SetActive(false);
        }
        else
        {
            icoLeft.gameObject.SetActive(true);
            icoLeft.spriteName = isCardGame ? "btn_GamesRow_card_ico" : "domino_ico";
            icoLeft.MakePixelPerfect();
        }

        UISprite icoRight = icons.FindChild("ico_right").GetComponent<UISprite>();

        if (gType == GlobalData.GAME_TYPE.Non)
        {
            icoRight.gameObject.SetActive(false);
        }
        else
        {
            icoRight.gameObject.SetActive(true);
            icoRight.spriteName = isCardGame ? "btn_GamesRow_card_ico" : "domino_ico";
            icoRight.MakePixelPerfect();
        }

        // Statistics are cleared and marked stale on every selection, while the achievements and
        // history flags are reset only when the game id actually changes.
        StatisticClear();
        _isShowStatistic = false;

        // GAME_TYPE.Non maps to 0, the id used for the general totals.
        int newVal = gType == GlobalData.GAME_TYPE.Non ? 0 : GlobalData.GetGameType(gType);
        if (newVal != _idCurrGame)
        {
            _idCurrGame = newVal;
            _isShowStatistic = false;
            _isShowAchievements = false;
            _isShowHistory = false;
        }

        // Only the currently visible page is reloaded; the other pages load when the slider
        // reaches them.
        if (_infoPage == Profile_SliderItem.Type.Stats)
        {
            StartCoroutine(GetStatistic(_idCurrGame));
        }
        else if (_infoPage == Profile_SliderItem.Type.Achievements)
        {
            ShowAchievements();
        }
        else if (_infoPage == Profile_SliderItem.Type.History)
        {
            ReadGameHistory();
        }
    }

    /// <summary>
    /// Returns early if statistics are already shown, then waits for a known user, requests the
    /// counters, and for a specific game also requests the level and experience data.
    /// </summary>
    IEnumerator GetStatistic(int numGame)
    {
        if (_isShowStatistic)
        {
            yield break;
        }

        while (_idUser == -1)
        {
            yield return new WaitForSeconds(0.3f);
        }

        NetworkManager.Instance.ReadStatistic(StatisticSet, _idUser, numGame);

        if (numGame != 0)
        {
            NetworkManager.Instance.GameInfo(GameInfo, numGame);
        }
    }

    /// <summary>
    /// Fills the total, won, weekly tournament and standard tournament counts from the first four
    /// fields; a reply without a semicolon is ignored and leaves the flag false.
    /// </summary>
    void StatisticSet(object sender, AnswerWebParams wwwGet)
    {
        string[] para = wwwGet.text.Split(new char[] { ';' });

        if (para.Length <= 1)
        {
            return;
        }

        lbl_stats_totalGamesCount.text = para[0];
        lbl_stats_winGamesCount.text = para[1];
        lbl_stats_weeklyTournamentCount.text = para[2];
        lbl_stats_standardTournamentCount.text = para[3];

        _isShowStatistic = true;
    }

    /// <summary>
    /// Hides the level bar as well, since only GameInfo shows it again, and GameInfo is requested
    /// only for a specific game.
    /// </summary>
    void StatisticClear()
    {
        statsProgressBar.SetActive(false);
        slider_stats_playerExp.value = 0;

        lbl_stats_totalGamesCount.text = string.Empty;
        lbl_stats_winGamesCount.text = string.Empty;
        lbl_stats_weeklyTournamentCount.text = string.Empty;
        lbl_stats_standardTournamentCount.text = string.Empty;

        lbl_stats_playerLevel.text = string.Empty;
        lbl_stats_playerExp.text = string.Empty;
    }

    /// <summary>
    /// Fields 0 level, 2 current experience and 3 experience needed are used; field 1 is not read.
    /// For example "5;x;300;1200" shows level 5, "300 / 1200" and a slider value of 0.25.
    /// </summary>
    void GameInfo(object sender, AnswerWebParams sendparams)
    {
        string[] para = sendparams.text.Split(new char[] { ';' });

        if (para.Length < 2)
        {
            return;
        }

        statsProgressBar.SetActive(true);

        UILabel levelLabel = statsProgressBar.transform.FindChild("level").FindChild("txtLevel").GetComponent<UILabel>();
        UILabel expLabel = statsProgressBar.transform.FindChild("bar").FindChild("lbl").GetComponent<UILabel>();
        levelLabel.text = para[0];
        expLabel.text = para[2] + " / " + para[3];
        slider_stats_playerExp.value = float.Parse(para[2]) / float.Parse(para[3]);
    }

    /// <summary>
    /// Resets all badges to the locked colour before asking for them, directly if the user is known
    /// or through GetAchievements otherwise.
    /// </summary>
    void ShowAchievements()
    {
        if (_isShowAchievements)
        {
            return;
        }

        AchievementsClear();

        if (_idUser == -1)
        {
            StartCoroutine(GetAchievements());
        }
        else
        {
            NetworkManager.Instance.ReadAchievements(AchievementsSet, _idUser, _idCurrGame);
        }
    }

    /// <summary>
    /// Waits in 0.3 s steps until a user is known, then asks for the achievements of the current
    /// game.
    /// </summary>
    IEnumerator GetAchievements()
    {
        while (_idUser == -1)
        {
            yield return new WaitForSeconds(0.3f);
        }

        NetworkManager.Instance.ReadAchievements(AchievementsSet, _idUser, _idCurrGame);
    }

    /// <summary>
    /// The reply is a semicolon list of "group,value" codes, and each of the 24 known codes lights
    /// the badge at a fixed index from 0 to 23, so the achievements list needs at least 24 sprites;
    /// unknown codes are skipped.
    /// </summary>
    void AchievementsSet(object sender, AnswerWebParams wwwGet)
    {
        string[] para = wwwGet.text.Split(new char[] { ';' });

        // An empty reply ends here and leaves the flag false, so the page is requested again the
        // next time it is shown.
        if (wwwGet.text.Length == 0)
        {
            return;
        }

        Color ok = new Color(1f, 1f, 1f, 1f);

        foreach (string value in para)
        {
            if (value == "6,5d") achievements[0].color = ok;
            else if (value == "6,30d") achievements[1].color = ok;
            else if (value == "6,6m") achievements[2].color = ok;
            else if (value == "6,1y") achievements[3].color = ok;
            else if (value == "1,10") achievements[4].color = ok;
            else if (value == "1,100") achievements[5].color = ok;
            else if (value == "1,1000") achievements[6].color = ok;
            else if (value == "1,5000") achievements[7].color = ok;
            else if (value == "2,10") achievements[8].color = ok;
            else if (value == "2,50") achievements[9].color = ok;
            else if (value == "2,100") achievements[10].color = ok;
            else if (value == "2,1000") achievements[11].color = ok;
            else if (value == "3,3") achievements[12].color = ok;
            else if (value == "3,5") achievements[13].color = ok;
            else if (value == "3,8") achievements[14].color = ok;
            else if (value == "3,15") achievements[15].color = ok;
            else if (value == "4,5") achievements[16].color = ok;
            else if (value == "4,10") achievements[17].color = ok;
            else if (value == "4,25") achievements[18].color = ok;
            else if (value == "4,100") achievements[19].color = ok;
            else if (value == "5,2") achievements[20].color = ok;
            else if (value == "5,5") achievements[21].color = ok;
            else if (value == "5,8") achievements[22].color = ok;
            else if (value == "5,15") achievements[23].color = ok;
        }

        _isShowAchievements = true;
    }

    /// <summary>
    /// Earned badges are white and locked ones black; every badge is reset here before a new reply
    /// colours some of them.
    /// </summary>
    void AchievementsClear()
    {
        Color off = new Color(0f, 0f, 0f, 1f);

        foreach (UISprite s in achievements)
        {
            s.color = off;
        }

        achievementsGrid.repositionNow = true;
    }

    /// <summary>
    /// Same structure as ShowAchievements: clears the table and then requests history, directly or
    /// after waiting for a known user.
    /// </summary>
    void ReadGameHistory()
    {
        if (_isShowHistory)
        {
            return;
        }

        HistoryClear();

        if (_idUser == -1)
        {
            StartCoroutine(GetHistory());
        }
        else
        {
            NetworkManager.Instance.ReadGameHistory(HistorySet, _idUser, _idCurrGame);
        }
    }

    /// <summary>
    /// Waits in 0.3 s steps until a user is known, then asks for the history of the current game.
    /// </summary>
    IEnumerator GetHistory()
    {
        while (_idUser == -1)
        {
            yield return new WaitForSeconds(0.3f);
        }

        NetworkManager.Instance.ReadGameHistory(HistorySet, _idUser, _idCurrGame);
    }

    void HistorySet(object sender, AnswerWebParams wwwGet)
    {
        // Each record is "number,date,score,status" and lands in the matching labels of one row.
        string[] c2Array = wwwGet.text.Split(new char[] { ';' });

        // An empty reply is treated as no history.
        if (wwwGet.text.Length == 0)
        {
            return;
        }

        // Each row is sized to the scroll panel's width so it fills the view horizontally.
        var itemWidth = historyScroll.GetComponent<UIPanel>().width;

        //new records must be placed at up
        Array.Reverse(c2Array);

        foreach (string s in c2Array)
        {
            GameObject go = NGUITools.AddChild(historyTable.gameObject, prefab_historyItem);

            UIWidget w = go.GetComponent<UIWidget>();
            if (w != null)
            {
                w.width = (int)itemWidth;
            }

            string[] c1Array = s.Split(new char[] { ',' });
            
            // The row object takes the record's number as its name, and SelectHistoryItem walks
            // these rows by the table's child list.
            go.name = c1Array[0];

            var numLabel = go.transform.FindChild("info").FindChild("lbl_num").GetComponent<UILabel>();
            numLabel.text = c1Array[0];
            
            var dateLabel = go.transform.FindChild("info").FindChild("lbl_dateTime").GetComponent<UILabel>();
            dateLabel.text = c1Array[1];

            var scoreLabel = go.transform.FindChild("info").FindChild("lbl_score").GetComponent<UILabel>();
            scoreLabel.text = c1Array[2];

            var statusLabel = go.transform.FindChild("info").FindChild("lbl_status").GetComponent<UILabel>();
            statusLabel.text = c1Array[3];
        }

        _isShowHistory = true;

        // The table and scroll view are repositioned after all rows exist, so the list starts at
        // its top.
        historyTable.Reposition();
        historyScroll.ResetPosition();
        historyScroll.SetDragAmount(0f, 0f, false);
    }

    /// <summary>
    /// Rows are destroyed with a 0.2 s delay, each attempt inside its own try so one failure does
    /// not stop the rest; the table is then repositioned and the scroll reset.
    /// </summary>
    void HistoryClear()
    {
        List<Transform> li = historyTable.GetChildList();
        for (int i = 0; i < li.Count; i++)
        {
            try
            {
                GameObject.Destroy(li[i].gameObject, 0.2f);
            }
            catch (System.Exception ex)
            {
                Debug.Log("Destroy: " + ex.Message);
            }
        }
        li.Clear();

        historyTable.Reposition();
        historyScroll.ResetPosition();
        historyScroll.SetDragAmount(0f, 0f, false);
    }

    /// <summary>
    /// Works as an accordion: any selected row collapses from 120 to 67, and the clicked row
    /// expands from 67 to 120 unless it was the one just collapsed, so a second click on the same
    /// row only closes it.
    /// </summary>
    public void SelectHistoryItem(Profile_HistoryTableItem item)
    {
        List<Transform> cl = historyTable.GetChildList();
        bool sameItem = false;

        cl.ForEach((a) =>
        {
            var itemCS = a.GetComponent<Profile_HistoryTableItem>();
            if (itemCS.isSelected)
            {
                sameItem = itemCS == item;

                itemCS.isSelected = false;
                StartCoroutine(AnimateHistoryItem(itemCS, 120, 67));
            }
        });

        if (!sameItem)
        {
            item.isSelected = true;
            StartCoroutine(AnimateHistoryItem(item, 67, 120));
        }
    }

    public void DeselectHistoryItem(Profile_HistoryTableItem item)
    {
        item.isSelected = false;
        StartCoroutine(AnimateHistoryItem(item, 120, 67));
    }
    
    /// <summary>
    /// Interpolates the height linearly over 0.1 s; for example, from 67 to 120 at 0.05 s gives 67
    /// + 53 * 0.5 = 93 after truncation. The exact target is set at the end and the table
    /// repositioned so the rows below move.
    /// </summary>
    IEnumerator AnimateHistoryItem(Profile_HistoryTableItem item, int from, int to)
    {
        var Duration = 0.1f;
        var startValue = Time.time;
        var finishValue = startValue + Duration;

        item.widget.height = from;

        while (Time.time < finishValue)
        {
            item.widget.height = (int)( from + (to - from) * (Time.time - startValue) / Duration );
            yield return new WaitForSeconds(0.01f);
        }

        item.widget.height = to;

        historyTable.Reposition();
    }



    /// <summary>
    /// Replays are allowed on one's own profile, for pro players and for admins; otherwise the pro
    /// info panel is shown. The game type and id are stored in GlobalData before the request so
    /// that RunGameHistory can read them.
    /// </summary>
    public void TryPlayGameHistory(int idGame)
    {
        if (curProfileIsSelf || UIScreenMain.runtime.IsPlayerPro() || UIScreenManager.runtime._mManager.IsAdmin())
        {
            GlobalData.game_ss_type = _idCurrGame;
            GlobalData.game_ss_idnt = idGame;

            NetworkManager.Instance.TryRunGameHistory(RunGameHistory);
        }
        else
        {
            InfoAccPro.SetActive(true);
        }
    }

    void RunGameHistory(object sender, AnswerWebParams wwwGet)
    {
        // The server can still refuse with "no_pro", which shows the same pro info panel.
        if (wwwGet.text == "no_pro")
        {
            InfoAccPro.SetActive(true);
            return;
        }

        // Both screens are hidden and the history cleared before the replay starts; the reply text
        // itself is handed to RunGame as the game data.
        UIScreenManager.runtime.Hide("Main", true);
        UIScreenManager.runtime.Hide("Profile", false);

        HistoryClear();

        UIScreenManager.runtime._mManager.requestGameID = GlobalData.game_ss_type;
        UIScreenManager.runtime._mManager.RunGame(GlobalData.game_ss_type, wwwGet.text, BaseGame.ENTER_STATUS.History);
    }


    //common actions clicked
    public void BtnContacts_Clicked()
    {
        // Opens the contacts screen.
        UIScreenContacts.runtime.Show(false);
    }

    public void BtnSelfMessages_Clicked()
    {
        // Without a known user, or on one's own profile, the general messages screen opens;
        // otherwise a private chat with the viewed user opens.
        if (_idUser == -1 || UIScreenManager.runtime._mManager._myId == _idUser)
        {
            UIScreenMessages.runtime.Show(false);
        }
        else 
        {
            UIScreenPrivateChat.runtime.Show(false, _idUser);
        }
    }

    public void BtnSelfPresents_Clicked()
    {
        // Opens the gift shop page with -1, the same value the popup's gifts entry uses.
        UIScreenShop.runtime.OpenGiftPage(-1);
    }
}
