/*
 * Runs a game-info screen for the selected game type. A swipeable mode slider switches between
 * random matchmaking, the table lobby and tournaments, while the player-count slider and the bet
 * scrollbar set the values sent to the server. OnEnable sends a one-off request for level and
 * progress info and starts a coroutine that polls the table list once a second, rebuilding grid
 * rows from each reply. Server replies come back through callbacks that update _idMyTable, the
 * state shared by the table rows, the create/cancel label and the join and exit flow; once a start
 * check replies "ok", MainManager.RunGame is called. A banner ad created in Start is shown from
 * the random-search flow unless the player is pro or admin, and an "energy_low" reply opens a
 * free-chips countdown panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIScreenGameInfo : UIScreen
{
	/// <summary>
	/// Assigned in Awake to the latest instance, so other screens can reach this one through a
	/// static field.
	/// </summary>
	public static UIScreenGameInfo runtime;
	
	private MainManager			_mManager;
	private bool				_bLooping;
	
	/// <summary>
	/// Total player count including the local player. OpponentsShow sets a default of 2 or 4, and
	/// each random or table request recomputes it from the selected opponent item.
	/// </summary>
	private int					_playersAmount = 2;
	
	////////////////////////////////////////////////////////////
	public VerticalSlider		sliderGameModes;
	/// <summary>
	/// Bound in RandomGameWaitingOn by looking up "txtTimer" under downPanel. Update writes to it
	/// whenever downPanel is active, so it must be assigned before that panel is shown.
	/// </summary>
	private UILabel				_txtRandomTimer;
	public UISprite				sprite_gameIcon;
	public UILabel				lbl_gameName;
	public UILabel				PlayersNum;
	public UILabel				LevelNum;
	public UISprite				LevelGame;
	public UILabel				LevelGamePercent;
	
	/// <summary>
	/// OpponentsShow indexes items 0, 1 and 2 directly, so this list needs at least three entries.
	/// </summary>
	public List<GameInfo_Opponents>	_opponentsAmount;
	public VerticalSlider			sliderPlayerAmount;
	
	public GameObject 			InfoGameRandom;
	public Transform			middlePanel;
	public Transform			downPanel;
	public GameRow_TypeButton.GameType gameType;
	public GameObject 				InfoAccPro;
	
	/// <summary>
	/// The mode currently in view. It is read from the slider in OnEnable and changed in
	/// SliderState, and it decides whether the player slider is visible and whether a freshly
	/// loaded banner is shown.
	/// </summary>
	private GameInfo_GameType.Type	_infoScrollType = GameInfo_GameType.Type.None;
	private GlobalData.GAME_TYPE 	_currGametype;
	
	////////////////////////
	public GameObject		_panelNoErergy;
	public UILabel			_txtFishkaFree;
	/// <summary>
	/// Guards against running two countdown coroutines at once. Setting it to false makes the
	/// running loop stop.
	/// </summary>
	private bool 			_isTimersFishkaFree;
	/// <summary>
	/// Seconds left on the free-chips countdown. FishkaFreeTimerShow counts this value down.
	/// </summary>
	private int 			_timeStarting;
	
	//////////////////////////////
	public UIScrollBar		_BetScrollBar;
	public UILabel			_betTxt;
	/// <summary>
	/// Created once in Start and reused afterwards; RunRandomAds and StopRandomAds only show or
	/// hide it.
	/// </summary>
	private GoogleMobileAdBanner	_bannerRandomGame;
	
	/// <summary>
	/// True while the create-table form replaces the lobby. Back and mode swipes close that form
	/// first.
	/// </summary>
	private bool	_bCreatNewTable = false;
	/// <summary>
	/// Toggled by PlayBot and mirrored in the _BotSelect highlight; NewTableCancel resets it.
	/// </summary>
	private bool	_bBot = false;
	public UISprite	_BotSelect;
	
	/// <summary>
	/// Server id of the table the player sits at, or -1 when seated nowhere. It is set when a
	/// table-list row contains the player's own id or when TableJoin succeeds. TableExit,
	/// PlayRandomGame and WaitStartingGame clear it.
	/// </summary>
	private int 	_idMyTable = -1;
	/// <summary>
	/// A table to join once leaving the current one succeeds. TableClick sets it, TableExit
	/// consumes it, and TableJoin, WaitStartingGame and RunAsGuest reset it.
	/// </summary>
	private int 	_idMyTableWillbe = -1;
	
	public UILabel	_txtNewtable;
	
	
	/// <summary>
	/// Each row made from this prefab is named "index,tableId,field7" by TablesInfo, and TableClick
	/// parses that name back.
	/// </summary>
	public GameObject prefab_TableItem;
	public UIGrid tableItems_grid;
	public GameObject GamesTableWrapper;
	
	
	// Tournament
	public GameObject prefab_TournamentItem;
	public Transform tournamentItems_parent;
	public UIGrid tournamentItems_grid;
	public UIScrollView tournamentItems_scroll;
	public List<TournamentGameItem> tournamentItems;
	
	
	///////////////////////////////////////////////////////////
	protected  override void Awake()
	{
		base.Awake();
		runtime = this;
		
	}
    public override void Start()
	{
        base.Start();
		// MainManager is looked up by tag only once. Later code uses _mManager without a null
		// check.
		if (_mManager == null)
		{
			GameObject goMainManager = GameObject.FindGameObjectWithTag("MainManager");
			if (goMainManager != null)
			{
				_mManager = goMainManager.GetComponent<MainManager>();
			}
		}
		
		_BetScrollBar.value = 0;
		if ( _bannerRandomGame == null)
	    {
			// Screens up to 480 px wide get a smart banner at the top center. Wider screens get a
			// fixed banner at y 280, with x 0 up to 640 px and x 20 above that.
			if (Screen.width < 481) 
			{
				_bannerRandomGame = GoogleMobileAd.CreateAdBanner( TextAnchor.UpperCenter,  GADBannerSize.SMART_BANNER);
			} else {
				int x = (Screen.width < 641) ? 0 : 20;
				_bannerRandomGame = GoogleMobileAd.CreateAdBanner(x, 280, GADBannerSize.BANNER);
			}
			if(_bannerRandomGame != null)
		  	{
				// The banner stays hidden on load until RunRandomAds shows it, and
				// OnBannerLoadedAction decides what happens once loading finishes.
				_bannerRandomGame.ShowOnLoad = false;
				_bannerRandomGame.OnLoadedAction += OnBannerLoadedAction;
			}
			
			GUI.enabled = true;
		}
		
	}
	
	////////////////////////
	void OnEnable()
	{
		// This must be true before ReadTables starts, because that loop ends as soon as the flag
		// is false. OnDisable clears it.
		_bLooping = true;
		_bCreatNewTable = false;
		
		// The mode is taken from the slider's current item, so the screen reopens in the mode that
		// was last in view.
		_infoScrollType = sliderGameModes.currentItem.transform.GetComponent<GameInfo_GameType>().type;
		
		// The player-count slider shows only in table mode, and the random-game info shows only in
		// random mode.
		sliderPlayerAmount.transform.parent.gameObject.SetActive(_infoScrollType == GameInfo_GameType.Type.Table);
		InfoGameRandom.SetActive( _infoScrollType == GameInfo_GameType.Type.Random);
		OpponentsShow(GlobalData.game_ss_type);
		
		_currGametype = GlobalData.GetGameTypeById(GlobalData.game_ss_type);
		
		SA_Singleton<AndroidGoogleAnalytics>.Instance.SendView( _infoScrollType +": " + _currGametype);
		
		UnityEngine.Analytics.Analytics.CustomEvent("GameInfo", new System.Collections.Generic.Dictionary<string, object>{{"_infoScrollType.ToString()", _currGametype.ToString()}});
		
		// The label is left alone when the player is already seated, so the existing cancel text
		// stays.
		if (_idMyTable == -1) 
		{
			_txtNewtable.text = "+ Создать стол";
		}
		
		
		// Rows left over from the previously shown game type are removed before polling starts.
		ClearTables();
		
		// The player count stays blank until the GameInfo reply fills it.
		PlayersNum.text = string.Empty;
		StartCoroutine( ReadTables(GlobalData.game_ss_type));
		if (NetworkManager.Instance != null) 
		{
			NetworkManager.Instance.GameInfo(GameInfo, GlobalData.game_ss_type);
			// When a server-side search is already running for this game type, the screen goes
			// straight to the waiting panel.
			if (GlobalData.game_ss_type == NetworkManager.Instance.IsRunRandomGame())
			{
				RandomGameWaitingOn();
			}
		}
	}
	void OnDisable()
	{
		// Clearing this flag lets the ReadTables loop end at its next check.
		_bLooping = false;
		
		StopRandomAds();
		ClearTables();
	}
	
	////////////////////////////////////
	void OnDrag(Vector2 delta)
	{
		// Horizontal drags shorter than 5 units are ignored. A positive x delta slides right and a
		// negative one slides left.
		if ( Mathf.Abs(delta.x)< 5) { return;}
		if ( Mathf.Sign( delta.x) > 0) 
		{
			SlideToRight();
			return;
		}
		
		
		SlideToLeft();
		return;
		
	}
	
	///////
	public void SlideToLeft()
	{
		sliderGameModes.SlideToLeft();
		
		// A non-empty name is passed to SliderState; an empty name leaves the mode unchanged.
		string nextLeft = sliderGameModes.GetNextLeftItem();
		if ( nextLeft.Length >0)
			SliderState(nextLeft);
		
	}
	public void SlideToRight()
	{
		sliderGameModes.SlideToRight();
		
		string nextRight = sliderGameModes.GetNextRightItem();
		if ( nextRight.Length >0)
			SliderState(nextRight);
	}
	/// <summary>
	/// Unknown names map to None. For None and Tournament the mode, sound and form cancel still
	/// apply, but neither branch below runs, so the player slider and the random info keep their
	/// current visibility.
	/// </summary>
	private void SliderState(string strNext)
	{
		GameInfo_GameType.Type curr = GameInfo_GameType.Type.None;
		if ( strNext == "random") {curr = GameInfo_GameType.Type.Random;}
		else if ( strNext == "table") {curr = GameInfo_GameType.Type.Table;}
		else if ( strNext == "tournament") {curr = GameInfo_GameType.Type.Tournament;}
		
		if (curr != _infoScrollType)
		{
			_infoScrollType = curr;
			SoundManager.Instance.ClickTab();
			if (_bCreatNewTable) {NewTableCancel();}
			
			if (_infoScrollType == GameInfo_GameType.Type.Random)
			{
				sliderPlayerAmount.transform.parent.gameObject.SetActive(false);
				InfoGameRandom.SetActive(true);
			}else
			if (_infoScrollType == GameInfo_GameType.Type.Table)
			{
				// The player slider appears after 0.5 s. The coroutine re-checks the mode, so
				// swiping away during that delay leaves the slider hidden.
				StartCoroutine( ShowPlayerAmount(true));
				InfoGameRandom.SetActive(false);
			}
		}
	}
	
	private IEnumerator ShowPlayerAmount(bool state)
	{
		yield return new WaitForSeconds(0.5f);
		if (_infoScrollType == GameInfo_GameType.Type.Table)
			sliderPlayerAmount.transform.parent.gameObject.SetActive(state);
	}
	
	private void Update()
	{
		// While the search panel is up, this refreshes the timer every frame. For example, 125
		// seconds gives minutes 2 and seconds 5, shown as "2:05". RunRandomAds is also called each
		// frame but only shows the banner when it is not already on screen.
		if (downPanel.gameObject.activeSelf)
		{
			float seconds = NetworkManager.Instance.GetTimerOfRandomGame();
			int minutes = Mathf.FloorToInt(seconds / 60);
			seconds = Mathf.FloorToInt(seconds - minutes * 60);
			
			_txtRandomTimer.text = string.Format("{0:0}:{1:00}", minutes, seconds);
			
			RunRandomAds();
		}
	}
	
	private void ClearTables()
	{
		List<Transform> list = tableItems_grid.GetAllChildList();
		foreach(Transform it in list)
        {
			Destroy(it.gameObject);
        }
		// This clears only the local list; the row objects are removed by Destroy above.
		list.Clear();
	}
	
	/////////////////////////
	public void SetBet()
	{
		// Maps the 0..1 scrollbar onto 15 bet labels in steps of about 1/15. For example, 0.5
		// falls below 0.53 and gives "25k". The label text itself is what PlayRandomGame,
		// PayRandomGameCanselTable and TableAddNew send to the server.
		if (_BetScrollBar.value < 0.06f)
		{	
			_betTxt.text = "100";
		}
		else if (_BetScrollBar.value < 0.13f)
		{	
			_betTxt.text = "250";
		}	
		else if (_BetScrollBar.value < 0.20f)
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
		else if (_BetScrollBar.value < 0.40f)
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
		else if (_BetScrollBar.value < 0.60f)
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
		else if (_BetScrollBar.value < 0.80f)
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
		
		SoundManager.Instance.ClickOn();
	}
	
	/// <summary>
	/// Reply format "level;players;progress;max", as the web page and the profile read it. Shorter
	/// replies are ignored; a max of 0 divides float by zero and gives an infinite or NaN fill
	/// amount instead of throwing.
	/// </summary>
	private void GameInfo (object sender, AnswerWebParams sendparams) 
	{
		if (string.IsNullOrEmpty(sendparams.text) ) {return;}
		
		string[] result = sendparams.text.Split(';');
		if (result.Length < 4) {return;}
		
		PlayersNum.text = result[1];
		LevelNum.text = result[0];
		LevelGamePercent.text = result[2] + "/" + result[3];
		LevelGame.fillAmount = (System.Single.Parse(result[2]) / System.Single.Parse(result[3]));
	}
	
	private void OpponentsShow(int idGame)
	{
		// Game ids 1-8, 17 and 20 offer a single opponent choice: item 0 alone, placed at slot 0
		// with no arrows. Tween targets are offset in steps of 379 units so that items sit side by
		// side. Ids that match none of the three branches leave the slider as it was.
		if (idGame == 1 || idGame == 2 || idGame == 3 || idGame == 4 || idGame == 5 || idGame == 6 || idGame == 7 || idGame == 8 || idGame == 17 || idGame == 20)
		{
			_playersAmount = 2;
			
			_opponentsAmount[0].gameObject.SetActive(true);
			_opponentsAmount[0].ResetColor(false);
			TweenPosition pos = _opponentsAmount[0].GetComponent<TweenPosition>();
			pos.from = new Vector3(0,0,0);
			pos.to = new Vector3(-379,0,0);
			pos.ResetToBeginning();
			_opponentsAmount[1].gameObject.SetActive(false);
			_opponentsAmount[2].gameObject.SetActive(false);
			
			_opponentsAmount[0].rightItem = null;
			
			sliderPlayerAmount.items.Clear();
			sliderPlayerAmount.items.Add(_opponentsAmount[0]);
			sliderPlayerAmount.currentItem = _opponentsAmount[0];
			
			sliderPlayerAmount.arrow_left.SetActive(false);
			sliderPlayerAmount.arrow_right.SetActive(false);
		}
		else if (idGame == 9 || idGame == 10 || idGame == 11 || idGame == 12 || idGame == 14 || idGame == 16 || idGame == 18)
		{
			// Ids 9-12, 14, 16 and 18 show all three items, linked through leftItem and rightItem
			// and placed at 0, 379 and 758. The slider starts on item 0 with only the right arrow
			// on.
			_playersAmount = 2;
			
			_opponentsAmount[0].rightItem = _opponentsAmount[1];
			
			_opponentsAmount[0].gameObject.SetActive(true);
			_opponentsAmount[0].ResetColor(false);
			TweenPosition pos = _opponentsAmount[0].GetComponent<TweenPosition>();
			pos.from = new Vector3(0,0,0);
			pos.to = new Vector3(-379,0,0);
			pos.ResetToBeginning();
			_opponentsAmount[1].gameObject.SetActive(true);
			_opponentsAmount[1].ResetColor(true);
			TweenPosition pos2 = _opponentsAmount[1].GetComponent<TweenPosition>();
			pos2.from = new Vector3(379,0,0);
			pos2.to = new Vector3(0,0,0);
			pos2.ResetToBeginning();
			_opponentsAmount[2].gameObject.SetActive(true);
			_opponentsAmount[2].ResetColor(true);
			_opponentsAmount[2].GetComponent<TweenPosition>().ResetToBeginning();			
			_opponentsAmount[2].leftItem = _opponentsAmount[1];
			TweenPosition pos3 = _opponentsAmount[2].GetComponent<TweenPosition>();
			pos3.from = new Vector3(758,0,0);
			pos3.to = new Vector3(379,0,0);
			pos3.ResetToBeginning();
			
			sliderPlayerAmount.items.Clear();
			sliderPlayerAmount.items.Add(_opponentsAmount[0]);
			sliderPlayerAmount.items.Add(_opponentsAmount[1]);
			sliderPlayerAmount.items.Add(_opponentsAmount[2]);
			sliderPlayerAmount.currentItem = _opponentsAmount[0];
			
			sliderPlayerAmount.arrow_left.SetActive(false);
			sliderPlayerAmount.arrow_right.SetActive(true);
		}
		else if (idGame == 13 || idGame == 15 || idGame == 19)
		{
			// Ids 13, 15 and 19 show only item 2, moved into the first slot with its left link
			// removed, and default to 4 players.
			_playersAmount = 4;
			
			_opponentsAmount[0].gameObject.SetActive(false);
			_opponentsAmount[1].gameObject.SetActive(false);
			_opponentsAmount[2].gameObject.SetActive(true);
			_opponentsAmount[2].ResetColor(false);
			TweenPosition pos = _opponentsAmount[2].GetComponent<TweenPosition>();
			pos.from = new Vector3(0,0,0);
			pos.to = new Vector3(-379,0,0);
			pos.ResetToBeginning();
			
			_opponentsAmount[2].leftItem = null;
			
			sliderPlayerAmount.items.Clear();
			sliderPlayerAmount.items.Add(_opponentsAmount[2]);
			sliderPlayerAmount.currentItem = _opponentsAmount[2];
			
			sliderPlayerAmount.arrow_left.SetActive(false);
			sliderPlayerAmount.arrow_right.SetActive(false);
		}
	}
	
	/// <summary>
	/// Polls once per second while _bLooping holds. It requests the list only when online and only
	/// while the lobby wrapper is visible; the create form hides that wrapper.
	/// </summary>
	private IEnumerator ReadTables(int typeGame)
	{
		while(_bLooping)
		{
			if (!_bLooping) { yield break; }
			if ( GlobalData.isOnLine && GamesTableWrapper.activeSelf)
			{
				NetworkManager.Instance.ReadTablesList(TablesInfo, typeGame);
			}
			yield return new WaitForSeconds(1.0f);
		}
	}
	
	/// <summary>
	/// The reply is a ';'-separated list of tables, each ','-separated. Field 0 is the id, 1 the
	/// seat count, 2 the occupied count, 3 to 6 the player ids (with "0" for empty), 7 is copied
	/// into the row name, and 8 is the bet, where "0" shows a bot icon. Existing rows are reused by
	/// position, and new rows are added only when the reply holds more tables than there are rows.
	/// </summary>
	private void TablesInfo(object sender, AnswerWebParams sendparams) 
	{
		// id: id стола, plc: число мест 2-3-4, p1: игрок на первом месте, p2: игрок на втором месте, p3: игрок на третьем месте
		
		string[] result = sendparams.text.Split(';');
		
		int id = 0;
		bool num = false;
		
		if (_idMyTable != -1) {_txtNewtable.text = "Отмена игры";}
		
		// A snapshot of the current rows; the counter id walks through it in step with the reply.
		List<Transform> list = tableItems_grid.GetChildList();
		if (sendparams.text.Length > 0)
		{
			foreach(string it in result)
			{
				string[] table = it.Split(',');
				
				GameObject item = null;
				if (id < list.Count)
				{
					// A reused row has its bot icon, bet icon and price cleared, because the
					// fields below set them again.
					item = list[id].gameObject;
					item.transform.FindChild("info").FindChild("icoBot").gameObject.SetActive(false);
					item.transform.FindChild("info").FindChild("icoBet").gameObject.SetActive(false);
					item.transform.FindChild("info").FindChild("lbl_price").GetComponent<UILabel>().text = string.Empty;
				}
				else 
				{
					item = NGUITools.AddChild(tableItems_grid.gameObject, prefab_TableItem);
					num = true;
				}
				
				// For example, with 3 existing rows and a table "42,2,1,...,0,..." whose field 7
				// is "0", the row is named "3,42,0". TableClick reads field [1] as the id and
				// treats a field [2] of "0" as free.
				item.name = list.Count + "," + table[0] + ","+ table[7];
				item.transform.FindChild("info").FindChild("lbl_tableNum").GetComponent<UILabel>().text = "#" + table[0];
				item.transform.FindChild("btn_play").FindChild("lbl_players").GetComponent<UILabel>().text = table[2] + "/" + table[1];
				
				Transform itemLocal = item.transform;
				int idTable = int.Parse(table[0]);
				EventDelegate ed = new EventDelegate (this, "TableClick");
				ed.parameters[0] = new EventDelegate.Parameter(item, "gameObject");
				EventDelegate.Add(itemLocal.FindChild("btn_play").GetComponent<UIButton>().onClick, ed);
				
				if (table[8] != "0")
				{
					itemLocal.FindChild("info").FindChild("icoBet").gameObject.SetActive(true);
					itemLocal.FindChild("info").FindChild("lbl_price").GetComponent<UILabel>().text = table[8];
				}
				else
				{
					item.transform.FindChild("info").FindChild("icoBot").gameObject.SetActive(true);
				}
				
				int val = int.Parse(table[1]);
				itemLocal.FindChild("info").FindChild("Players2").gameObject.SetActive(val == 2);
				itemLocal.FindChild("info").FindChild("Players3").gameObject.SetActive(val == 3);
				itemLocal.FindChild("info").FindChild("Players4").gameObject.SetActive(val == 4);
				// Picks the seat layout that matches the seat count. Any count other than 2 or 3
				// uses Players4.
				Transform oppPlayers = ( val == 2) ? itemLocal.FindChild("info").FindChild("Players2") : ((val == 3) ? itemLocal.FindChild("info").FindChild("Players3") : itemLocal.FindChild("info").FindChild("Players4"));
				oppPlayers.gameObject.SetActive(true);
				
				for(int i=0; i<4; i++)
				{
					if (table[3 + i] != "0")
					{
						int idPl = int.Parse(table[3 + i]);
						// check my ID
						if ( _idMyTable == -1 && idPl == _mManager._myId) 
						{
							_idMyTable = idTable;
							
							_mManager.requestGameID = GlobalData.game_ss_type;
							if (!NetworkManager.Instance.IsGameChecking())
							{
								NetworkManager.Instance.GameCheck(WaitStartingGame, GlobalData.game_ss_type, 1f);
								NetworkManager.Instance.SaveTableType(GlobalData.game_ss_type);
							}
							
							_txtNewtable.text = "Отмена игры";
						}
						int n = i + 1;
						Transform avatarPlayer = oppPlayers.FindChild("avatar" + n);
						if (avatarPlayer != null)
						{
							UITexture picture = avatarPlayer.GetComponentInChildren<UITexture>();
							if (picture != null)
							{
								// The texture's name holds the player id it shows, so an unchanged
								// seat skips reloading its avatar. This parse needs the name to be
								// numeric, and empty seats set it to "0".
								int ida = int.Parse(picture.name);
								if ( ida != idPl)
								{
								
									Texture2D ava = UIScreenManager.runtime._mManager.GetAva(idPl);
									if (ava != null)
									{
										picture.mainTexture = ava;
									}
									else 
									{
										// The default avatar stays until LoadingAvaTable fills in
										// the real one.
										picture.mainTexture = UIScreenMain.runtime._avaDefault;
										NetworkManager.Instance.LoadingAvaTable(idPl, picture);
									}
										
									picture.name =  idPl.ToString();
								}
							}
						}
					}
					else
					{
						int n = i + 1;
						Transform avatarPlayer = oppPlayers.FindChild("avatar" + n);
						if (avatarPlayer != null)
						{
							UITexture picture = avatarPlayer.GetComponentInChildren<UITexture>();
							if (picture != null)
							{
								picture.mainTexture = UIScreenMain.runtime._avaDefault;
								picture.name = "0";
							}
						}
					}
				}
				
				// set 'ДЕЙСТВИЕ'
				itemLocal.FindChild("btn_play").FindChild("bg").gameObject.SetActive(true);
				itemLocal.FindChild("btn_play").FindChild("lbl").gameObject.SetActive(true);
				
				// The button label depends on seating: "stand up" on the player's own table,
				// "watch" on a full table while unseated, hidden while seated elsewhere, and "sit"
				// otherwise.
				if ( _idMyTable == idTable)
				{
					itemLocal.FindChild("btn_play").FindChild("lbl").GetComponent<UILabel>().text = "Встать";
				}
				else if (table[2] == table[1] && _idMyTable == -1)
				{
					itemLocal.FindChild("btn_play").FindChild("lbl").GetComponent<UILabel>().text = "Смотреть";
				}
				////////////////
				else if (_idMyTable != -1)
				{
					itemLocal.FindChild("btn_play").FindChild("bg").gameObject.SetActive(false);
					itemLocal.FindChild("btn_play").FindChild("lbl").gameObject.SetActive(false);
				}
				else if ( _idMyTable == -1)
				{
					itemLocal.FindChild("btn_play").FindChild("lbl").GetComponent<UILabel>().text = "Сесть";
				}
				id ++;
				
				
				// Rows beyond the reply's table count are destroyed after 0.1 s and removed from
				// the list. Once the list has shrunk, later iterations skip this step.
				if (list.Count > result.Length)
				{
					int count = list.Count - result.Length;
					for(int i=0; i<count; i++)
					{
						try
						{
							Destroy(list[list.Count-1].gameObject, 0.1f);
						}
						catch(MissingReferenceException mre)
						{
							Debug.Log("Destroy: " + mre.Message);
						}
						list.RemoveAt(list.Count-1);
					}
					num = true;
				}
				/////////////////////
		        if (num) 
				{ 
					// The grid is repositioned only when rows were added or removed.
					tableItems_grid.repositionNow = true; 
				}
				
			}
		}	
		
		// An empty reply removes every row still in the grid.
		if (sendparams.text.Length == 0 && list.Count != 0)
		{
			List<Transform> items = tableItems_grid.GetChildList();
			foreach(Transform it in items)
	        {
				Destroy(it.gameObject);
	        }
			items.Clear();
		}
	}
	
	////////////////////////////////
	////////////////////////////////
	public override void BackButtonClicked()
	{
		// When the create form is open, Back only closes that form and leaves the screen up.
		if (_bCreatNewTable) { NewTableCancel(); }
		else
		{
			base.BackButtonClicked();
			middlePanel.gameObject.SetActive(true);
			downPanel.gameObject.SetActive(false);
			
			StopRandomAds();
			
		}
		
		SoundManager.Instance.ClickOn();
	}
	
	//////////////
	// random game
	public void Btn_RandomGamePlayClicked()
	{
		// Repeated presses are ignored while the search panel is showing.
		if ( downPanel.gameObject.activeSelf ) { return;}
			
		SoundManager.Instance.ClickOn();
		middlePanel.gameObject.SetActive(false);
		
		// For example, an opponentsCount of 1 gives 2 players. A seated player uses a call that
		// also leaves the current table.
		_playersAmount = sliderPlayerAmount.currentItem.gameObject.GetComponent<GameInfo_Opponents>().opponentsCount + 1;
		if ( _idMyTable != -1) {NetworkManager.Instance.PayRandomGameCanselTable(PlayRandomGame, _idMyTable, _betTxt.text, _playersAmount);}  
		else         {NetworkManager.Instance.PlayRandomGame(PlayRandomGame, _betTxt.text, _playersAmount);}
	}
	
	//////////////////////
	private void RandomGameWaitingOn()
	{
		// Swaps to the search panel, binds the timer label that Update relies on, and tries to
		// show the banner.
		middlePanel.gameObject.SetActive(false);
		downPanel.gameObject.SetActive(true);
		
		_txtRandomTimer = downPanel.FindChild("txtTimer").GetComponent<UILabel>();
		_txtRandomTimer.text = string.Empty;
		_txtRandomTimer.gameObject.SetActive(true);
		
		RunRandomAds();
		
	}
		
	private void PlayRandomGame(object sender, AnswerWebParams sendparams) 
	{
		// A search started from a table has left that table by now.
		_idMyTable = -1;
		_txtNewtable.text = "+ Создать стол";
		if (sendparams.text == "ok")
		{
			RandomGameWaitingOn();
			SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("RandomGame", "run", _betTxt.text);
			
			UnityEngine.Analytics.Analytics.CustomEvent("RandomGame", new System.Collections.Generic.Dictionary<string, object>{{"run", _betTxt.text}});
			
			
			NetworkManager.Instance.GameCheck(WaitStartingGame, GlobalData.game_ss_type, 1f);
		}
		else 
		{
			if ( sendparams.text == "energy_low") { CheckFishka();}
			
			Debug.Log("games_go:" + sendparams.text);
			middlePanel.gameObject.SetActive(true);
			downPanel.gameObject.SetActive(false);
			StopRandomAds();
		}
	}
	
	/// <summary>
	/// A reply of "ok;type" starts the game. A type of -1 keeps the current game type; any other
	/// type is written into both GlobalData and requestGameID. The panels are reset whatever the
	/// reply is.
	/// </summary>
	private void WaitStartingGame(object sender, AnswerWebParams sendparams)
	{
		string[] request = sendparams.text.Split(';');
		if (request[0] == "ok")
		{
			int typeGame = int.Parse(request[1]);
			
			if ( typeGame == -1)
			{
				Debug.Log("typeGame = -1, game_ss_type=" + GlobalData.game_ss_type);
				typeGame = GlobalData.game_ss_type;
			}
			else
			{
				_mManager.requestGameID  = GlobalData.game_ss_type = typeGame;
			}
			
			StopRandomAds();
			
			_mManager.RunGame(typeGame, string.Empty, BaseGame.ENTER_STATUS.Player);
			
			_idMyTable = -1;
			_idMyTableWillbe = -1;
		}
		
		middlePanel.gameObject.SetActive(true);
		downPanel.gameObject.SetActive(false);
		
		StopRandomAds();
	}
	
	public void BtnCancelRandomGame()
	{
		NetworkManager.Instance.CancelRandomGame(CancelRandomGame);
		// The search panel hides at once, and the middle panel comes back only when the
		// CancelRandomGame reply arrives.
		downPanel.gameObject.SetActive(false);
		
		SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("RandomGame", "stop", _betTxt.text);
		
		UnityEngine.Analytics.Analytics.CustomEvent("RandomGame", new System.Collections.Generic.Dictionary<string, object>{{"stop", _betTxt.text}});
		
		SoundManager.Instance.ClickOn();
	}
	
	private void CancelRandomGame(object sender, AnswerWebParams sendparams)
	{
		middlePanel.gameObject.SetActive(true);
		downPanel.gameObject.SetActive(false);
		StopRandomAds();
	}
	
	private void RunRandomAds()
	{
		// Pro players and admins are never shown the banner.
		if (UIScreenMain.runtime.IsPlayerPro() || UIScreenManager.runtime._mManager.IsAdmin() ) { return;}
		
		if (_bannerRandomGame != null && !_bannerRandomGame.IsOnScreen) 
		{	
			_bannerRandomGame.Show();
		}
	}
	
	public void StopRandomAds()
	{
		if (_bannerRandomGame == null) { return; }
		
		_bannerRandomGame.Hide();
	}
	
	private void OnBannerLoadedAction(GoogleMobileAdBanner banner)
	{
		if (_bannerRandomGame == null) {return;}
	
		if (_bannerRandomGame.OnLoadedAction != null)
		{
			// Unsubscribing after the first load keeps later loads from triggering this handler
			// again.
			_bannerRandomGame.OnLoadedAction -= OnBannerLoadedAction;
		}
		
		// The banner is shown on load only while this component is enabled and random mode is in
		// view.
		if (enabled)
		{
			if (_infoScrollType == GameInfo_GameType.Type.Random)
			{
				RunRandomAds();
			}
		}
	}
	
	/////////////////////
	public void Btn_CreateTableClicked()
	{
		int isGameID = NetworkManager.Instance.IsTableGameType();
		
		// The form opens only when IsTableGameType returns -1. Otherwise the button leaves the
		// player's current table instead.
		if (isGameID == -1)
		{
			_bCreatNewTable = true;
			
			sliderPlayerAmount.transform.parent.gameObject.SetActive(true);
			
			Transform child = middlePanel.FindChild("GameTable");
			child.FindChild("GamesTableWrapper").gameObject.SetActive(false);
			child.FindChild("btnStartCreateTable").gameObject.SetActive(false);
			child.FindChild("btnSearch").gameObject.SetActive(false);
			child.FindChild("CreatingTable").gameObject.SetActive(true);
			
			Transform child2 = middlePanel.FindChild("GameRandom");
			child2.FindChild("btn_play").gameObject.SetActive(false);
			// The GameRandom panel is made visible at y 235 without its play button.
			// NewTableCancel hides it again and moves it back to y 295.
			child2.transform.localPosition = new Vector3( 0, 235,0);
			child2.GetComponent<UIPanel>().alpha = 1;
			
			SoundManager.Instance.ClickOn();
			
			SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("TableGame", "create", _betTxt.text);
			
			UnityEngine.Analytics.Analytics.CustomEvent("TableGame", new System.Collections.Generic.Dictionary<string, object>{{"create", _betTxt.text}});

		}
		else 
		{
			ExitFromMyTable();
			
		}
	}
	
	public void NewTableCancel()
	{
		// This does nothing unless the form is open, so SliderState, BackButtonClicked and
		// AddingTable can call it whenever they like.
		if (!_bCreatNewTable) {return;}
		
		SoundManager.Instance.ClickOn();
		
		_bCreatNewTable = false;
		
		_bBot = false;
		_BotSelect.enabled = false;
		
		Transform child = middlePanel.FindChild("GameTable");
		child.FindChild("GamesTableWrapper").gameObject.SetActive(true);
		child.FindChild("btnStartCreateTable").gameObject.SetActive(true);
		child.FindChild("btnSearch").gameObject.SetActive(true);
		child.FindChild("CreatingTable").gameObject.SetActive(false);
		
		Transform child2 = middlePanel.FindChild("GameRandom");
		child2.GetComponent<UIPanel>().alpha = 0;
		child2.FindChild("btn_play").gameObject.SetActive(true);
		child2.transform.localPosition = new Vector3(0, 295,0);
		
	}
	public void PlayBot()
	{
		_bBot = !_bBot;
		_BotSelect.enabled = _bBot;
		
	}
	public void CreateTable()
	{
		int isGameID = NetworkManager.Instance.IsTableGameType();
		
		if (isGameID == -1)
		{
			SoundManager.Instance.ClickOn();
			
			_playersAmount = sliderPlayerAmount.currentItem.gameObject.GetComponent<GameInfo_Opponents>().opponentsCount + 1;
			
			NetworkManager.Instance.TableAddNew(AddingTable, GlobalData.game_ss_type, _playersAmount, _betTxt.text);
		}
	}
	
	/// <summary>
	/// The reply is ','-separated, with "ok" first on success, and the form is closed either way.
	/// _idMyTable is not set here; the next TablesInfo pass finds the player's own id in a seat and
	/// adopts that table.
	/// </summary>
	private void AddingTable(object sender, AnswerWebParams sendparams)
	{
		string[] str = sendparams.text.Split(',');
		if (str[0] == "ok")
		{
			_mManager.requestGameID = GlobalData.game_ss_type;
			NetworkManager.Instance.GameCheck(WaitStartingGame, GlobalData.game_ss_type, 1f);
			_txtNewtable.text = "Отмена игры";
		}
		else
		{
			if ( sendparams.text == "energy_low") { CheckFishka();}
			Debug.Log("can't create table: " + sendparams.text);
		}
		
		NewTableCancel();
	}
	
	public void ExitFromMyTable()
	{
		// Nothing is sent when the player is not seated.
		if (_idMyTable == -1) {return;}
		
		SoundManager.Instance.ClickOn();
		NetworkManager.Instance.TableExit(TableExit, _idMyTable );
	}
	
	private void TableExit(object sender, AnswerWebParams sendparams)
	{
		if (sendparams.text == "ok")
		{
			_idMyTable = -1;
			_txtNewtable.text = "+ Создать стол";

			SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("TableGame", "exit", string.Empty);
			
			UnityEngine.Analytics.Analytics.CustomEvent("TableGame", new System.Collections.Generic.Dictionary<string, object>{{"exit", _betTxt.text}});

			// A pending table switch completes here by joining the table TableClick remembered.
			if ( _idMyTableWillbe != -1)
			{
				NetworkManager.Instance.TableJoin(TableJoin, GlobalData.game_ss_type, _idMyTableWillbe);
			}
		}
		else { Debug.Log("TableExit no param:" + sendparams.text);}
	}
	
	public void TableClick(GameObject go)
	{
		// Parses the row name set in TablesInfo. An occupied row passes its field [2] to RunGuest
		// as a user id, but only for pro players or admins; everyone else gets the pro-account
		// popup.
		string[] str = go.name.Split(',');
		int id = int.Parse( str[1]);
		bool free = str[2] == "0" ? true: false;
		
		SoundManager.Instance.ClickOn();
		if (id == _idMyTable && free)
		{
			ExitFromMyTable();
		}
		else if (free && _idMyTable == -1)
		{
			NetworkManager.Instance.TableJoin(TableJoin, GlobalData.game_ss_type, id);
		}
		else if (free && _idMyTable != -1)
		{
			ExitFromMyTable();
			// Switching tables is done by leaving first and remembering the target; TableExit then
			// joins it.
			_idMyTableWillbe = id;
		}
		else if ( !free)
		{
			if (UIScreenMain.runtime.IsPlayerPro() || UIScreenManager.runtime._mManager.IsAdmin())
			{
				int idUser = int.Parse( str[2]);
				NetworkManager.Instance.RunGuest(RunAsGuest, GlobalData.game_ss_type, idUser);
			}
			else
			{
				InfoAccPro.SetActive(true);
			}
		}
	}
	
	private void TableJoin(object sender, AnswerWebParams sendparams)
	{
		// On success the reply is "ok,tableId", and _idMyTable is taken from it.
		string[] str = sendparams.text.Split(',');
		
		_idMyTableWillbe = -1;
		
		if (str[0] == "ok")
		{
			SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("TableGame", "join", _betTxt.text);
			
			UnityEngine.Analytics.Analytics.CustomEvent("TableGame", new System.Collections.Generic.Dictionary<string, object>{{"join", _betTxt.text}});
			
			
			_mManager.requestGameID = GlobalData.game_ss_type;
			_idMyTable = int.Parse(str[1]);
			NetworkManager.Instance.GameCheck(WaitStartingGame, GlobalData.game_ss_type, 1f);
		}
		else if (str[0] == "energy_low")
		{
			CheckFishka();
		}
	}
	
	private void RunAsGuest(object sender, AnswerWebParams sendparams)
	{
		Debug.Log("text=" + sendparams.text);
		// The reply is split on '<'. The first part is passed to RunGame as guest entry data and
		// the second is parsed into game_ss_idnt; "no_pro" shows the pro popup, and an empty first
		// part is ignored.
		string[] str = sendparams.text.Split('<');
		if (str[0].Length > 0)
		{
			if ( str[0]== "no_pro") {InfoAccPro.SetActive(true);return;}
			
			_mManager.requestGameID = GlobalData.game_ss_type;
			
			GlobalData.game_ss_idnt = int.Parse( str[1] );
			
			_idMyTableWillbe = -1;
			
			StopRandomAds();
			_mManager.RunGame(_mManager.requestGameID, str[0], BaseGame.ENTER_STATUS.Guest);
		}
		
		
	}
	
	//////////////////////////////////////
	// ФИШКИ ФРИ!!!
	/////////////////
	private void CheckFishka()
	{
		// Asks the server for the free-chips state, clears the old text and opens the no-energy
		// panel. The reply arrives in FishkaFreeTimer.
		NetworkManager.Instance.FishkaGetFree(FishkaFreeTimer, 1);
		_txtFishkaFree.text = string.Empty;
		_panelNoErergy.SetActive(true);
	}
	
	/// <summary>
	/// The reply reads "kind;value". For kind 1, -1 means unavailable, 0 means ready, and a
	/// positive value is the seconds left. For kind 2, "ok" means the chips were taken, -1 means
	/// unavailable, and anything else is the seconds left.
	/// </summary>
	private void FishkaFreeTimer(object sender, AnswerWebParams sendparams) 
	{
		if (string.IsNullOrEmpty(sendparams.text) ) {return;}
		string[] str = sendparams.text.Split(';');
		if (str.Length < 2) {return;}
		
		if (str[0] == "1")
		{
			int timeSend = int.Parse( str[1]);
			
			if (timeSend == -1)
			{
				_txtFishkaFree.text = "Недоступны";
				_isTimersFishkaFree = false;
			}
			else if(timeSend == 0)
			{
				_isTimersFishkaFree = false;
				_txtFishkaFree.text = "Готово. Заберите фишки в магазине!";
			}
			else
			{
				_timeStarting = timeSend;
				_txtFishkaFree.text = string.Empty;
				
				StartCoroutine(FishkaFreeTimerShow());
			}
		}
		else if (str[0] == "2")
		{
			if (str[1] == "ok") {_txtFishkaFree.text = "Взяты!";}
			else if (str[1] == "-1") {_txtFishkaFree.text = "Недоступны"; _isTimersFishkaFree = false;}
			else
			{
				_timeStarting = int.Parse(str[1]);
				_txtFishkaFree.text = string.Empty;
				StartCoroutine(FishkaFreeTimerShow());
			}
		}
		
		SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("Fishka", "free", str[1]);
		
		UnityEngine.Analytics.Analytics.CustomEvent("Fishka", new System.Collections.Generic.Dictionary<string, object>{{"free", str[1]}});
		
	}
	
	private IEnumerator FishkaFreeTimerShow()
	{
		// Only one countdown runs at a time. A later reply only overwrites _timeStarting, and the
		// running loop picks up the new value.
		if ( _isTimersFishkaFree) { yield break;}
		
		_isTimersFishkaFree = true;
		
		while(_isTimersFishkaFree)
		{
			yield return new WaitForSeconds(1.0f);
			
			// Counts down one step per second and shows hh:mm:ss; for example, 3725 becomes
			// 01:02:05. TimeSpan.Hours drops whole days, so values over 24 hours show only the
			// remaining hours. Dropping below zero switches to the ready text.
			_timeStarting = _timeStarting - 1;
			
			if (_timeStarting < 0)
			{
				_isTimersFishkaFree = false;
				_txtFishkaFree.text = "Готово. Заберите фишки в магазине!";
				yield break;
			}
			else
			{
				System.TimeSpan time = System.TimeSpan.FromSeconds(_timeStarting);
    			_txtFishkaFree.text = string.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
			}
		}
	}
	
	
	public void Btn_TableSearchClicked()
	{
		Debug.Log("Btn_TableSearchClicked");
	}
	
	
	// Tournament
	public TournamentGameItem AddTournamentItem()
	{
		// Places the item under tournamentItems_parent with its transform reset. It is anchored
		// left and right to the scroll view with a 17-unit inset, and its vertical anchors are
		// cleared so the grid can set its position; the grid is then repositioned and the scroll
		// view reset.
		GameObject item = Instantiate(prefab_TournamentItem) as GameObject;
        item.transform.parent = tournamentItems_parent;
        item.transform.localPosition = Vector3.zero;
        item.transform.localScale = Vector3.one;
		
		UIWidget widget = item.GetComponent<UIWidget>();
		widget.leftAnchor.Set(tournamentItems_scroll.transform, 0f, 17f);
		widget.rightAnchor.Set(tournamentItems_scroll.transform, 1f, -17f);
		widget.topAnchor.target = null;
		widget.bottomAnchor.target = null;
		
		tournamentItems_grid.Reposition();
		tournamentItems_scroll.ResetPosition();
		
		TournamentGameItem tgi = item.GetComponent<TournamentGameItem>();
		tournamentItems.Add(tgi);
		
		return tgi;
	}
	
}
