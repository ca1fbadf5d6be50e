/*
 * Runs a shop window that slides down from above the screen, switches between four content tabs,
 * and turns the player's pick into a purchase. The open methods set a starting tab and start a
 * position tween. TweenPosFinish then either highlights the starting tab or hides the window,
 * depending on whether the tween was an open or a close. One selected button is shared by the
 * selection and tab code, and OnPressBuy routes it by its parent's name. The routes are an
 * external page call, server coroutines that post a form, the free-Fishka request, or the gift
 * page. A one-line label shows errors and results and is hidden again by Update after a deadline.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class ShopPage : MonoBehaviour
{
	/// <summary>
	/// Root of the window; its children include the four "Tab_N" buttons and "btnBuy", which are
	/// looked up by name.
	/// </summary>
	public Transform _trShop;
    /// <summary>
    /// Currently selected goods button, or null; only one can be selected at a time.
    /// </summary>
    private UIButton _btnSelect;

    public Transform _trContent_1;
    public Transform _trContent_2;
    public Transform _trContent_3;
    public Transform _trContent_4;
    public GiftsPage _pageGift;
    public UIGrid _tableGiftGride;
    /// <summary>
    /// True once the gift panel has been shown during the current opening, so OnShowPanel runs at
    /// most once per opening.
    /// </summary>
    private bool _breadGift = false;
	private bool _bOpenGiftPageFirst = false;
    /// <summary>
    /// Which tab TweenPosFinish highlights after opening: 0 is the plain open (tab 1 or tab 4), 2
    /// is tab 2, and 3 is tab 3.
    /// </summary>
    private byte _openNotStart = 0;

    public UILabel _txtError;
    /// <summary>
    /// Time.time value after which Update hides the error label; it is only read while _bError is
    /// set.
    /// </summary>
    private float _timerError = 0;
    private bool _bError = false;
    public UILabel _txtFishkaFree;
    /// <summary>
    /// True while a FishkaFreeTimerShow countdown loop is running; clearing it ends the loop at its
    /// next check.
    /// </summary>
    private bool _isTimersFishkaFree = false;
    /// <summary>
    /// Seconds left in the free-Fishka countdown, decremented once per second.
    /// </summary>
    private int _timeStarting = 0;

	 private Transform _btnBuy;
    /// <summary>
    /// Open tab number 1 to 4, or -1 while the shop is closed.
    /// </summary>
    private int _activeTab = -1;
    private MainManager _mManager;
    private TweenPosition _tweenPos;
    public static ShopPage Instance { get; private set; }

    /// <summary>
    /// Each Awake overwrites the static Instance, so the last ShopPage to wake is the one others
    /// reach.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }
    
    void Start()
    {
        // MainManager may be missing; the purchase coroutines then exit without sending anything.
        var objMManager = GameObject.FindGameObjectWithTag("MainManager");
        if (objMManager != null) { _mManager = objMManager.GetComponent<MainManager>(); }
        _tweenPos = _trShop.GetComponent<TweenPosition>();

		if (_btnBuy == null) {
			_btnBuy = _trShop.FindChild ("btnBuy");
		}
    }

    void Update()
    {
        if (_bError)
        {
            if (Time.time > _timerError)
            {
                _txtError.gameObject.SetActive(false);
                _bError = false;
            }
        }
    }

    public void ShowShop(bool bOn)
    {
        if (bOn) 
        {
            OpenShop();
        }
        else
        {
            ClothShop();
        }
    }

    private void OpenShop()
    {
        if (ProfilePage.Instance.IsOpen())
        {
            ProfilePage.Instance.MoveToEnd();
        }
        _breadGift = false;
        // The tween starts one screen height above the origin and moves to zero, which slides the
        // window down into view.
        OpenTab(!_bOpenGiftPageFirst ? "Tab_1" : "Tab_4");
        // Cleared so that TweenPosFinish treats the finished tween as an opening rather than a
        // closing.
        _bOpenClose = false;

        _trShop.position = new Vector3(0, Screen.height, 0);
        _tweenPos.from = new Vector3(0, Screen.height, 0);
        _tweenPos.to = Vector3.zero;

        _tweenPos.PlayForward();
        SoundManager.Instance.OpenWindow();

        _trShop.gameObject.SetActive(true);
    }

    public void OpenShopAtEnergyPage()
    {
        _breadGift = false;
        // Forcing _activeTab to 1 means OpenTab("Tab_2") never hits its same-tab early return. It
        // also makes OpenTab reset Tab_1's sprite as the tab being closed. Unlike OpenShop, this
        // path does not move the profile page or play the window sound.
        _activeTab = 1;
        _openNotStart = 2;
        OpenTab("Tab_2");
        _bOpenClose = false;

        _trShop.position = new Vector3(0, Screen.height, 0);
        _tweenPos.from = new Vector3(0, Screen.height, 0);
        _tweenPos.to = Vector3.zero;

        _tweenPos.PlayForward();

        _trShop.gameObject.SetActive(true);
    }

    public void OpenShopAtProPage()
    {
        _breadGift = false;
        // Same as the energy path: _activeTab is set to 1 so that switching to tab 3 always runs.
        _activeTab = 1;
        _openNotStart = 3;
        OpenTab("Tab_3");
        _bOpenClose = false;

        _trShop.position = new Vector3(0, Screen.height, 0);
        _tweenPos.from = new Vector3(0, Screen.height, 0);
        _tweenPos.to = Vector3.zero;

        _tweenPos.PlayForward();

        _trShop.gameObject.SetActive(true);
    }

	public void OpenShopGiftFirst()
	{
		
		_bOpenGiftPageFirst = true;
		// The flag stays set until ClothShop clears it, so TweenPosFinish still knows to highlight
		// Tab_4.
		this.OpenShop ();
	}

	/// <summary>
	/// True while the closing tween runs; TweenPosFinish reads it to decide whether to hide the
	/// window.
	/// </summary>
	private bool _bOpenClose = false;
    private void ClothShop()
    {
        if (ProfilePage.Instance.IsOpen())
        {
            ProfilePage.Instance.BackTween();
        }

        _activeTab = -1;
        _bOpenClose = true;

		 // The tween is rewound before it is retargeted, so it runs from the window's current
		 // position up to one screen height above.
		 _tweenPos.ResetToBeginning();
        _tweenPos.from = _trShop.position;
        _tweenPos.to = new Vector3(0, Screen.height, 0);

        _tweenPos.PlayForward();

        _breadGift = false;
        // Calling SelectGoods with the selected button toggles it off, which clears its check
        // mark, fill and highlight.
        if (_btnSelect != null) { SelectGoods(_btnSelect.gameObject); }
		_bOpenGiftPageFirst = false;
        _openNotStart = 0;

        // All four tabs get their unselected sprite: 35 for tabs 1 and 4, and 33 for tabs 2 and 3.
        _trShop.FindChild("Tab_1").GetComponent<UIButton>().normalSprite = "btnBack_35";
        _trShop.FindChild("Tab_2").GetComponent<UIButton>().normalSprite = "btnBack_33";
        _trShop.FindChild("Tab_3").GetComponent<UIButton>().normalSprite = "btnBack_33";
        _trShop.FindChild("Tab_4").GetComponent<UIButton>().normalSprite = "btnBack_35";

        // The gift grid's children are destroyed so the gift page is rebuilt from scratch the next
        // time tab 4 opens.
        List<Transform> l = _tableGiftGride.GetChildList();
        foreach (Transform t in l)
        {
            GameObject.Destroy(t.gameObject);
        }
        l.Clear();
    }
	
	/// <summary>
	/// Called when the position tween finishes. A closing tween hides and rewinds the window; an
	/// opening tween highlights the starting tab chosen by _openNotStart.
	/// </summary>
	public void TweenPosFinish()
	{
		_tweenPos.enabled = false;
		
		if(_bOpenClose)
		{
			_trShop.gameObject.SetActive(false);
			_bOpenClose = false;
			_tweenPos.ResetToBeginning();
		}
		else
		{
			if (_openNotStart == 0)
			{
				if(!_bOpenGiftPageFirst)
				{
					_trShop.FindChild("Tab_1").GetComponent<UIButton>().normalSprite = "btnBack_34";
				}
				else
				{
					_trShop.FindChild("Tab_4").GetComponent<UIButton>().normalSprite = "btnBack_34";
				}
			}			
			else if (_openNotStart == 2)			
			{				
				_trShop.FindChild("Tab_2").GetComponent<UIButton>().normalSprite = "btnBack_32";			
			}			
			else if (_openNotStart == 3)			
			{				
				_trShop.FindChild("Tab_3").GetComponent<UIButton>().normalSprite = "btnBack_32";			
			}
		}				
	}
	
    /// <summary>
    /// Toggles selection. Any previous button is visually cleared first. Passing the same button
    /// again, compared by name, leaves nothing selected and turns off the buy button's light.
    /// Matching by name works because OpenTab clears the selection before switching tabs, so "btn1"
    /// in two contents is never selected at once.
    /// </summary>
    public void SelectGoods(GameObject go)
    {
        if (go == null) { return; }
        if (_btnSelect != null)
        {
            _btnSelect.transform.FindChild("check").gameObject.SetActive(false);
            _btnSelect.GetComponent<UISprite>().fillAmount = 1;
            _btnSelect.transform.FindChild("sel").gameObject.SetActive(false);
        }
        if (_btnSelect != null && go.name == _btnSelect.name)
        {
            _btnSelect = null;
			_btnBuy.FindChild("light").gameObject.SetActive(false);
            return;
        }
        UIButton btn = go.GetComponent<UIButton>();
        _btnSelect = btn;
        _btnSelect.transform.FindChild("check").gameObject.SetActive(true);
        // fillAmount 0 hides the button's own sprite while the "sel" child is shown; fillAmount 1
        // restores it.
        _btnSelect.GetComponent<UISprite>().fillAmount = 0;
        _btnSelect.transform.FindChild("sel").gameObject.SetActive(true);
		_btnBuy.FindChild("light").gameObject.SetActive(true);
    }

    public void CanselSelGood()
    {
        if (_btnSelect == null) { return; }
        SelectGoods(_btnSelect.gameObject);
    }

    public void OpenTab(string strTab)
    {
        // An unknown name, or the tab that is already open, leaves _activeTab unchanged and
        // returns before any sound or change.
        int closeTab = _activeTab;
        if (strTab == "Tab_1" && _activeTab != 1) { _activeTab = 1; }
        else if (strTab == "Tab_2" && _activeTab != 2) { _activeTab = 2; }
        else if (strTab == "Tab_3" && _activeTab != 3) { _activeTab = 3; }
        else if (strTab == "Tab_4" && _activeTab != 4) { _activeTab = 4; }
        if (closeTab == _activeTab) { return; }

        SoundManager.Instance.ClickTab();
        if (_btnSelect != null) { SelectGoods(_btnSelect.gameObject); }
        _btnSelect = null;
        _trContent_1.gameObject.SetActive(false);
        _trContent_2.gameObject.SetActive(false);
        _trContent_3.gameObject.SetActive(false);
        _trContent_4.gameObject.SetActive(false);
        if (_activeTab == 1)
        {
            _trContent_1.gameObject.SetActive(true);
            _trShop.FindChild("Tab_1").GetComponent<UIButton>().normalSprite = "btnBack_34";
        }
        else if(_activeTab == 2)
        {
            // Opening the energy tab asks the server for the free-Fishka status (mode 1), whose
            // answer FishkaFree puts on _txtFishkaFree.
            NetworkManager.Instance.FishkaGetFree(new NetworkManager.NewRequestEventHandler(FishkaFree), 1);
            _trContent_2.gameObject.SetActive(true);
            _trShop.FindChild("Tab_2").GetComponent<UIButton>().normalSprite = "btnBack_32";
        }
        else if (_activeTab == 3)
        {
            _trContent_3.gameObject.SetActive(true);
            _trShop.FindChild("Tab_3").GetComponent<UIButton>().normalSprite = "btnBack_32";
        }
        else if (_activeTab == 4)
        {
            _trContent_4.gameObject.SetActive(true);
            _trShop.FindChild("Tab_4").GetComponent<UIButton>().normalSprite = "btnBack_34";
            if (!_breadGift)
            {
                _pageGift.OnShowPanel();
                _breadGift = true;
            }
        }

        // The previous tab's sprite is reset only after the new one is set, so a first open
        // (closeTab -1) resets nothing.
        if (closeTab == 1)
        {
            _trShop.FindChild("Tab_1").GetComponent<UIButton>().normalSprite = "btnBack_35";
        }
        else if (closeTab == 2)
        {
            _trShop.FindChild("Tab_2").GetComponent<UIButton>().normalSprite = "btnBack_33";
        }
        else if (closeTab == 3)
        {
            _trShop.FindChild("Tab_3").GetComponent<UIButton>().normalSprite = "btnBack_33";
        }
        else if (closeTab == 4)
        {
            _trShop.FindChild("Tab_4").GetComponent<UIButton>().normalSprite = "btnBack_35";
        }
    }
    
    /// <summary>
    /// Routes the selection by its parent's name. With nothing selected, it shows a message for 1.2
    /// seconds instead.
    /// </summary>
    public void OnPressBuy()
    {
        if (_btnSelect == null)
        {
            _txtError.text = "Ничего не выбранно!";
            _txtError.gameObject.SetActive(true);
            _timerError = Time.time + 1.2f;
            _bError = true;
            return;
        }
        string btnName = _btnSelect.name;
        string nameParent = _btnSelect.transform.parent.name;
        if (nameParent == "Content_1")
        {
            //голоса              
            string strItem = (btnName == "btn1") ? "item1" :
                             (btnName == "btn2") ? "item2" : (btnName == "btn3") ? "item3" :
                             (btnName == "btn4") ? "item4" : (btnName == "btn5") ? "item5" : "item6";
            // Button btn1 to btn5 map to item1 to item5, and any other name to item6, which is
            // passed to the hosting page's "order" function.
            Application.ExternalCall("order", strItem);
            _txtError.text = "Запрос на покупку голосов отправлен!";
            _txtError.gameObject.SetActive(true);
            _timerError = Time.time + 1.5f;
            _bError = true;
        }
        else if (nameParent == "Content_2")
        {
            // In the energy tab btn1 is the free claim (mode 2). Buttons btn2 to btn5 become
            // prices 1 to 4, and any other name becomes 5.
            int pr = (btnName == "btn1") ? 0 :
                (btnName == "btn2") ? 1 : (btnName == "btn3") ? 2 :
                (btnName == "btn4") ? 3 : (btnName == "btn5") ? 4 : 5;
            if (pr == 0)
            {
                NetworkManager.Instance.FishkaGetFree(new NetworkManager.NewRequestEventHandler(FishkaFree), 2);
            }
            else
            {
                StartCoroutine(BuyEnergy(pr));
            }
        }
        else if (nameParent == "Content_3")
        {

            // In the pro tab btn1 to btn5 become prices 1 to 5, and any other name becomes 6.
            int pr = (btnName == "btn1") ? 1 :
                (btnName == "btn2") ? 2 : (btnName == "btn3") ? 3 :
                (btnName == "btn4") ? 4 : (btnName == "btn5") ? 5 : 6;
            StartCoroutine(BuyPro(pr));
        }
        else if (nameParent == "Grid")
        {
            //gift
            _pageGift.SendGift(_btnSelect.transform);
        }
    }

    /// <summary>
    /// Parses replies shaped "mode;value". In mode 1 (status), -1 means unavailable, 0 means ready,
    /// and a positive value is a countdown in seconds. Mode 2 (claim) answers "ok" or the same -1
    /// or seconds. A non-numeric value makes int.Parse throw.
    /// </summary>
    private void FishkaFree(object sender, AnswerWebParams sendparams)
    {
        if (string.IsNullOrEmpty(sendparams.text)) { return; }
        string[] busy = sendparams.text.Split(';');
        if (busy.Length < 2) { return; }
        if (busy[0] == "1") {
            int timeWait = int.Parse(busy[1]);
            if (timeWait == -1)
            {
                _txtFishkaFree.text = "Недоступны";
                _isTimersFishkaFree = false; ;
            }
            else if (timeWait == 0)
            {
                _isTimersFishkaFree = false; ;
                _txtFishkaFree.text = "Готовы";
            }
            else
            {
                // For example, "1;3725" sets 3725 seconds, and after the first tick the label
                // reads 01:02:04.
                _timeStarting = timeWait;
                _txtFishkaFree.text = "";
                // If a countdown is already running, this call exits at once and the running loop
                // picks up the new _timeStarting.
                StartCoroutine(FishkaFreeTimerShow());
            }
        }
        else if (busy[0] == "2") {
            if (busy[1] == "ok")
            {
                _txtFishkaFree.text = "Взяты!";
                // After a successful claim the status is queried again, so the label moves on to
                // the next wait time.
                StartCoroutine(FishkaCheckNext());
            }
            else
            {
                if (busy[1] == "-1")
                {
                    _txtFishkaFree.text = "Недоступны";
                    _isTimersFishkaFree = false;
                }
                else
                {
                    _timeStarting = int.Parse(busy[1]);
                    _txtFishkaFree.text = "";
                    StartCoroutine(FishkaFreeTimerShow());
                }
            }
        }
        Debug.Log("free:" + sendparams.text);
    }

    IEnumerator FishkaFreeTimerShow()
    {
        if (_isTimersFishkaFree) { yield break; }
        _isTimersFishkaFree = true;
        while (_isTimersFishkaFree)
        {
            yield return new WaitForSeconds(1);
            Debug.Log("FishkaFreeTimerShow()");
            // The label is blanked at the start and first shows a time after one second. When the
            // count drops below zero it reads as ready.
            _timeStarting -= 1;
            if (_timeStarting < 0) 
            {
                _isTimersFishkaFree = false;
                _txtFishkaFree.text = "Готовы";
                yield break;
            }
            // TimeSpan.Hours excludes whole days, so 90000 seconds shows 01:00:00.
            TimeSpan timeSpan = TimeSpan.FromSeconds(_timeStarting);
            _txtFishkaFree.text = System.String.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        }
    }

    IEnumerator FishkaCheckNext()
    {
        // The claim message stays visible for two seconds before the selection is cleared and the
        // status is fetched again.
        yield return new WaitForSeconds(2);
        CanselSelGood();
        NetworkManager.Instance.FishkaGetFree(new NetworkManager.NewRequestEventHandler(FishkaFree), 1);
    }

    /// <summary>
    /// Claims the free Fishka directly (mode 2) without needing a selected button.
    /// </summary>
    public void GetFreeFishka()
    {
        NetworkManager.Instance.FishkaGetFree(new NetworkManager.NewRequestEventHandler(FishkaFree), 2);
    }

    IEnumerator BuyEnergy(int pr)
    {
        if (_mManager == null) { yield break; }
        // The request waits, polling once a second, until GlobalData.isOnLine is true, so the
        // coroutine can run indefinitely while offline.
        while (!GlobalData.isOnLine)
        {
            yield return new WaitForSeconds(1);
            Debug.Log("BuyEnergy");
        }
        
        WWWForm form = new WWWForm();
        form.AddField("api", "shop");
        form.AddField("func", "shop_energy");
        form.AddField("price", pr);
        // The hash comes from MainManager, which is why the coroutine exits when no MainManager
        // was found.
        form.AddField("hash", _mManager.GetHash());
        WWW w = new WWW(GlobalData.URL, form);					// POST
        yield return w;
        if (w.error == null)
        {         
            // An empty body or "nm" (not enough dolphins) is shown as a failed purchase. A
            // transport error is only logged, with no message to the player.
            if (w.text != string.Empty && w.text != "nm")
            {
                _txtError.text = "Покупка прошла успешно!";
                SoundManager.Instance.Buy();
            }
            else
            {
                _txtError.text = "Покупка НЕ прошла!";
            }
            _txtError.gameObject.SetActive(true);
            _timerError = Time.time + 1.5f;
            _bError = true;
        }
        else
        {
            Debug.Log("shop_energy_query=" + w.error);
        }
        // The WWW is disposed on both the success and error paths.
        w.Dispose();
    }
    
  /// <summary>
  /// Same flow as BuyEnergy but for func "shop_pro". The same reply rule applies: a non-empty body
  /// other than "nm" counts as success.
  /// </summary>
  IEnumerator BuyPro(int pr)
    {
        if (_mManager == null) { yield break; }
        while (!GlobalData.isOnLine) { yield return new WaitForSeconds(1); }
        
        WWWForm form = new WWWForm();
        form.AddField("api", "shop");
        form.AddField("func", "shop_pro");
        form.AddField("price", pr);
        form.AddField("hash", _mManager.GetHash());
        WWW w = new WWW(GlobalData.URL, form);					
        yield return w;
        if (w.error == null)
        {         
            if (w.text != string.Empty && w.text != "nm")
            {
                _txtError.text = "Покупка прошла успешно!";
                SoundManager.Instance.Buy();
            }
            else
            {
                _txtError.text = "Покупка НЕ прошла!";
            }
            _txtError.gameObject.SetActive(true);
            _timerError = Time.time + 1.5f;
            _bError = true;
        }
        else
        {
            Debug.Log("shop_pro_query=" + w.error);
        }
        w.Dispose();
    }
}
