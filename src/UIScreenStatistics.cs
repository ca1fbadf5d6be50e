/*
 * Statistics screen. It lists every game from the main screen's game groups, lets the player pick
 * one, and shows two leaderboards for it, a top-100 list and a "my" list, each in its own grid.
 * Choosing a game whose mapped type differs from the last one requests the list for the tab now
 * shown, and the first tab press after that requests a list once more. Replies arrive in TopInfo,
 * which rebuilds the matching grid. Back presses are throttled by a flag and a half-second timer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIScreenStatistics : UIScreen {
    /// <summary>
    /// Set to the last instance that ran Awake; list items and other scripts reach the screen
    /// through it.
    /// </summary>
    public static UIScreenStatistics runtime;
    public UISprite _btnStatistics;

    public UILabel lbl_selectedGameName;
    public GameObject prefab_gamesListItem;
    public UIScrollView gamesListScroll;
    public UIGrid gamesListGrid;
    /// <summary>
    /// Filled by AddGamesListItem; Start picks a random starting game from it.
    /// </summary>
    public List<StatisticGameItem> gamesListItems;

    public GameObject _middle;
    public GameObject GameSelect;
    public GameObject _btnTop100, _backTop100;
    public GameObject _btnTopMy, _backTopMy;
    public GameObject PrefabItemStatisticTop;
    public UIScrollView scrollTop100;
    public UIGrid gridTop100;
    public UIScrollView scrollTopMy;
    public UIGrid gridTopMy;
    public UILabel _MyPlace;
    /// <summary>
    /// True once a tab press has sent its one request for the current game type; cleared on every
    /// type change.
    /// </summary>
    bool _topBoth = false;

    public GameObject superBonuses;

    /// <summary>
    /// Whether the games list is shown; flipped at the end of each BtnGameActionsClicked.
    /// </summary>
    private bool _isGamesListVisible;
    public TweenAlpha tween_gamesList;

    /// <summary>
    /// Allows one Back press; cleared when that press is used, and set again by OnEnable or by the
    /// Waiting1Sec timer.
    /// </summary>
    bool _bClickBackOnes = true;

    /// <summary>
    /// Last game type sent to GetTop; the starting -1 makes the first selection request a list
    /// unless GetGameType returns -1.
    /// </summary>
    private int _typeGame = -1;

    protected override void Awake()
    {
        base.Awake();
        runtime = this;
    }

    void OnEnable()
    {
        // Entering the screen resets the Back throttle and the timer flag.
        _bClickBackOnes = true;
        _waiting = false;
         _btnStatistics.spriteName = "bottom_btn_bg_selected";
         // Reports the page view to Google Analytics and Unity Analytics each time the screen is
         // enabled.
         SA_Singleton<AndroidGoogleAnalytics>.Instance.SendView("TOPs page");
         UnityEngine.Analytics.Analytics.CustomEvent("TOPs page", null);
    }

    void OnDisable()
    {
        // Restores the unselected bottom-button sprite that OnEnable replaced.
        _btnStatistics.spriteName = "bottom_btn_bg";
    } 

    public override void Start()
    {
        base.Start();

        // Every game in every group of gamesByType gets a list item, in the dictionary's value
        // order.
        foreach (List<GameRouletteItemInfo> gameFirstElements in UIScreenMain.runtime.gamesByType.Values)
        {
            foreach (var g in gameFirstElements)
            {
                var gListItem = AddGamesListItem();

                gListItem.sprite_ico.spriteName = g.icoName;
                gListItem.lbl_name.text = g.name;
                gListItem._gameType = g.gType;
            }
        }

        gamesListGrid.Reposition();
        gamesListScroll.ResetPosition();

        // Needs at least one item; the int overload of Random.Range excludes the upper bound, so
        // the index runs from 0 to Count - 1. Passing false keeps the list closed at start.
        int idSelectGame = UnityEngine.Random.Range(0, gamesListItems.Count);
        SelectGame(gamesListItems[idSelectGame].lbl_name.text, gamesListItems[idSelectGame]._gameType, false);
    }

    public void ShowPanel()
    {
        Show(false);
    }

    //SUPER BONUS
    public void ShowBonus()
    {
        // Shows the super-bonus object and plays the win sound, as UIScreenBonus.ShowSuperBonus
        // does.
        superBonuses.SetActive(true);
        SoundManager.Instance.GameWin(); 
    }

    public void BtnGameActionsClicked()
    {
        // If the list is visible, it fades out and the middle area and game header come back; if
        // hidden, it fades in and they are hidden.
        if (_isGamesListVisible)
        {
            tween_gamesList.from = 1f;
            tween_gamesList.to = 0f;
            _middle.SetActive(true);
            GameSelect.SetActive(true);
        }
        else
        {
            tween_gamesList.from = 0f;
            tween_gamesList.to = 1f;
            _middle.SetActive(false);
            GameSelect.SetActive(false);
        }

        // Resetting first restarts the tween from its new start value, even if it was mid-play.
        tween_gamesList.ResetToBeginning();
        tween_gamesList.PlayForward();

        gamesListGrid.Reposition();
        gamesListScroll.ResetPosition();

        _isGamesListVisible = !_isGamesListVisible;
        SoundManager.Instance.OpenList();
    }

    /// <summary>
    /// Items stretch to the scroll view's left and right edges, while top and bottom stay
    /// unanchored so the grid sets their vertical place.
    /// </summary>
    private StatisticGameItem AddGamesListItem()
    {
        GameObject gListItem = Instantiate(prefab_gamesListItem) as GameObject;
        gListItem.transform.parent = gamesListGrid.transform;
        gListItem.transform.localPosition = Vector3.zero;
        gListItem.transform.localScale = Vector3.one;

        UIWidget w = gListItem.GetComponent<UIWidget>();
        w.leftAnchor.Set(gamesListScroll.transform, 0, 0);
        w.rightAnchor.Set(gamesListScroll.transform, 1, 0);
        w.topAnchor.target = null;
        w.bottomAnchor.target = null;

        StatisticGameItem gb = gListItem.GetComponent<StatisticGameItem>();
        gamesListItems.Add(gb);

        return gb;
    }

    /// <summary>
    /// togglePanels is true for clicks from the list, so picking a game also closes the list.
    /// </summary>
    public void SelectGame(string gameName, GlobalData.GAME_TYPE gType, bool togglePanels = true)
    {
        if (togglePanels) 
        {
            BtnGameActionsClicked();
        }

        lbl_selectedGameName.text = gameName;

        // Looked up by child name on each call; needs GameSelect/icons with ico_left and ico_right
        // children.
        Transform icons = transform.FindChild("GameSelect").FindChild("icons");

        // Any of these nine types gets the card icon; every other type except None gets the domino
        // icon.
        bool isCardGame = gType == GlobalData.GAME_TYPE.Belot ||
                          gType == GlobalData.GAME_TYPE.Bridge ||
                          gType == GlobalData.GAME_TYPE.Deberch||
                          gType == GlobalData.GAME_TYPE.FoolClassic ||
                          gType == GlobalData.GAME_TYPE.FoolTransfer||
                          gType == GlobalData.GAME_TYPE.King ||
                          gType == GlobalData.GAME_TYPE.Pineapple ||
                          gType == GlobalData.GAME_TYPE.Preference||
                          gType == GlobalData.GAME_TYPE.Thousand;

        UISprite icon_left = icons.FindChild("ico_left").GetComponent<UISprite>();
        // None hides both side icons.
        if (gType == GlobalData.GAME_TYPE.None)
        {
            icon_left.gameObject.SetActive(false);
        }
        else
        {
            icon_left.gameObject.SetActive(true);
            icon_left.spriteName = isCardGame ? "btn_GamesRow_card_ico" : "domino_ico";
            icon_left.MakePixelPerfect();
        }

        UISprite icon_right = icons.FindChild("ico_right").GetComponent<UISprite>();
        if (gType == GlobalData.GAME_TYPE.None)
        {
            icon_right.gameObject.SetActive(false);
        }
        else
        {
            icon_right.gameObject.SetActive(true);
            icon_right.spriteName = isCardGame ? "btn_GamesRow_card_ico" : "domino_ico";
            icon_right.MakePixelPerfect();
        }

        // Requests lists only when the mapped type changes, so choosing another game with the same
        // mapped type keeps the current lists.
        int typeGame = GlobalData.GetGameType(gType);
        if (typeGame != _typeGame)
        {
            _typeGame = typeGame;
            _topBoth = false;
            // Top100 hides its own button, so an active Top100 button means the "my" tab is on
            // screen: status 2 requests that list, otherwise 1 requests the top 100.
            int status = _btnTop100.activeSelf ? 2 : 1;
            NetworkManager.Instance.GetTop(TopInfo, typeGame, status);
        }
    }
    
    /// <summary>
    /// Expects text of the form type,row|row|... where each row split on ';' gives place, player
    /// id, name, an argument for LoadAva, level, progress and progress maximum. A type of 1 fills
    /// the top-100 grid, any other value fills the "my" grid.
    /// </summary>
    void TopInfo(System.Object sender, AnswerWebParams wwwGet)
    {
        string[] subsStrings = wwwGet.text.Split('|');
        // A reply with fewer than four '|' pieces is logged as an error and leaves both grids
        // unchanged.
        if (subsStrings.Length < 4)
        {
            Debug.Log("error: TopInfo");
            return;
        }

        string[] subsInfo = wwwGet.text.Split(',');
        int typeInfo = int.Parse(subsInfo[0]);
        subsInfo = subsInfo[1].Split('|');

        UIGrid gride = (typeInfo == 1) ? gridTop100 : gridTopMy;
        UIScrollView scrollView = (typeInfo == 1) ? scrollTop100 : scrollTopMy;
        List<Transform> childList = gride.GetAllChildList();
        // Each reply fills the grid with rows of its own; an earlier reply's rows are taken out.
        foreach (Transform child in childList)
        {
            gride.RemoveChild(child);
            Destroy(child.gameObject);
        }
        foreach (var data in subsInfo)
        {
            var item = AddItemToTops(gride, scrollView).transform;
            string[] info = data.Split(';');
            item.FindChild("tweenWrapper").FindChild("txtNumber").GetComponent<UILabel>().text = info[0];
            // The row's object name becomes the player id, which StatisticPlayerItem parses on
            // click.
            item.name = info[1];
            item.FindChild("tweenWrapper").FindChild("info").FindChild("lbl_name").GetComponent<UILabel>().text = info[2];
            int idPlayer = int.Parse(info[1]);
            // Only the local player's row is highlighted and sets the place label; if that row is
            // absent, _MyPlace keeps its previous text.
            if (idPlayer == UIScreenManager.runtime._mManager._myId)
            {
                item.FindChild("tweenWrapper").FindChild("bgSelect").gameObject.SetActive(true);
                _MyPlace.text = "Вы на " + info[0];
            }
            else
            {
                item.FindChild("tweenWrapper").FindChild("bgSelect").gameObject.SetActive(false);
            }

            // A cached avatar is used directly; otherwise the default texture is shown and the
            // UITexture is passed to LoadAva.
            Texture2D ava = UIScreenManager.runtime._mManager.GetAva(idPlayer);
            if (ava != null)
            {
                item.FindChild("tweenWrapper").FindChild("info").FindChild("avatar").FindChild("Texture").GetComponent<UITexture>().mainTexture = ava;
            }
            else
            {
                UITexture avaPlayer = item.FindChild("tweenWrapper").FindChild("info").FindChild("avatar").FindChild("Texture").GetComponent<UITexture>();
                avaPlayer.mainTexture = UIScreenMain.runtime._avaDefault;
                UIScreenManager.runtime._mManager.LoadAva(info[3], idPlayer, info[2], false, avaPlayer);
            }
            item.FindChild("Info").FindChild("Level").FindChild("txtNum").GetComponent<UILabel>().text = info[4];
            item.FindChild("Info").FindChild("ProgressBar").FindChild("txtPercent").GetComponent<UILabel>().text = info[5] + "/" + info[6];
            // For example, progress 30 of 120 shows "30/120" and fills a quarter of the bar.
            item.FindChild("Info").FindChild("ProgressBar").FindChild("fg").GetComponent<UISprite>().fillAmount = (float.Parse(info[5]) / float.Parse(info[6]));
        }
        gride.Reposition();
        scrollView.ResetPosition();
    }
    //TOP PLAYERS
    public void Top100()
    {
        // Only the first tab press after a type change sends a request; later presses only swap
        // which buttons and backgrounds are visible.
        if (!_topBoth)
        {
            _topBoth = true;
            NetworkManager.Instance.GetTop(TopInfo, _typeGame, 1);
        }
        
        _btnTop100.SetActive(false);
        _backTop100.SetActive(true);
        _btnTopMy.SetActive(true);
        _backTopMy.SetActive(false);
        SoundManager.Instance.ClickOn();
    }

    public void TopMy()
    {
        // Mirrors Top100, with status 2 and the buttons swapped.
        if (!_topBoth)
        {
            _topBoth = true;
            NetworkManager.Instance.GetTop(TopInfo, _typeGame, 2);
        }
        
        _btnTop100.SetActive(true);
        _backTop100.SetActive(false);
        _btnTopMy.SetActive(false);
        _backTopMy.SetActive(true);
        SoundManager.Instance.ClickOn();
    }
    
    GameObject AddItemToTops(UIGrid gride, UIScrollView scrollView)
    {
        GameObject item = Instantiate(PrefabItemStatisticTop) as GameObject;
        item.transform.parent = gride.transform;
        item.transform.localPosition = Vector3.zero;
        item.transform.localScale = Vector3.one;

        UIWidget w = item.GetComponent<UIWidget>();
        // Rows are inset 20 units from the scroll view's left edge and 5 from its right edge.
        w.leftAnchor.Set(scrollView.transform, 0, 20f);
        w.rightAnchor.Set(scrollView.transform, 1, -5f);
        w.topAnchor.target = null;
        w.bottomAnchor.target = null;

        return item;
    }

    /// <summary>
    /// The first press after enabling goes back and blocks further presses. While blocked, a press
    /// does nothing itself: if the screen stack is not empty, it starts a half-second timer, or
    /// unblocks at once when this component is disabled. So a second press starts the timer, and a
    /// press after the timer ends goes back.
    /// </summary>
    public override void BackButtonClicked()
    {
        if (!_bClickBackOnes)
        {
            if (!UIScreenManager.runtime.CheckStackEmpty())
            {
                if (enabled)
                {
                    StartCoroutine(Waiting1Sec());
                }
                else
                {
                    _bClickBackOnes = true;
                }
                
            }
            return;
        }
        _bClickBackOnes = false;
        base.BackButtonClicked();
    }

    /// <summary>
    /// Set while a Waiting1Sec timer is running.
    /// </summary>
    bool _waiting = false;

    IEnumerator Waiting1Sec()
    {
        // Keeps a single timer; _waiting is cleared when it has run, and in OnEnable.
        if (_waiting)
            yield break;
        _waiting = true;
        // Back is allowed again after half a second.
        yield return new WaitForSeconds(0.5f);
        _bClickBackOnes = true;
        _waiting = false;
    }
}
