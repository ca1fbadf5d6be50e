/*
 * Runs the main menu screen. Awake finds or creates the shared MainManager and network manager
 * objects. Start restores the selected tab, passes the session hash and URL through set_hash, and
 * launches two polling coroutines: UserInfo fills the rating, heat, dolphin and energy labels and
 * the player id, and NumPlayersInGames fills the per-game player counts and the board and card
 * totals. The help and rules modals slide in from the top with TweenPosition; FinishTweenPosHelp
 * and FinishTweenPosRules hide a modal only when the matching close method has set its flag.
 * OnClickGame writes GlobalData.game_ss_type, and OpenRules reads it to choose which rules page to
 * show.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plain data holder for one message: ids, text, sender login, date string, avatar path, a count
/// and a new flag. Nothing in this class parses or fills it.
/// </summary>
class Message
{
    public int idMess;
	public string msg;
	public int idFrom;
	public string login;
	public string date;
	public string pathToAva;
	public int countMsg;
	public bool bNew;
};

public class MainMenuPage : MonoBehaviour {

	/// <summary>
	/// Set in Awake and dereferenced by almost every other method, so Awake must run before any of
	/// them; Unity calls Awake before Start.
	/// </summary>
	private MainManager			_mManager	= null;

	public UILabel				_rateTXT			= null;
	public UILabel				_heatTXT			= null;

    public UILabel _dolphinNumTXT    = null;
    public UILabel _energyNumTXT = null;
    public UISprite _energyIco = null;

	public GameObject 			_btnCardGame 		= null;
	public GameObject 			_cardGames			= null;
	public GameObject			selCardGame			= null;
	public GameObject 			_btnTableGame 		= null;
	public GameObject			selTableGame		= null;
	public GameObject 			_tableGames			= null;


	public GameObject 			_modalHelp			= null;
	/// <summary>
	/// Caches the help modal's TweenPosition so the open and close methods can reconfigure the same
	/// tween.
	/// </summary>
	private TweenPosition 		_tweenPosHelp 		= null;
	/// <summary>
	/// True only while the help modal is sliding out, so FinishTweenPosHelp knows whether to
	/// deactivate it.
	/// </summary>
	private bool 				_bOpenCloseHelp		= false;

	public GameObject			_modalRules 		= null;
	private TweenPosition		_tweenPoslRules		= null;
	/// <summary>
	/// Same role as _bOpenCloseHelp, for the rules modal.
	/// </summary>
	private bool 				_bOpenCloselRules 	= false;

	/// <summary>
	/// Board-game icons; each must carry a TweenScale, which ShowTableGame replays.
	/// </summary>
	public List< GameObject >	_gameBoard  		= null;
	/// <summary>
	/// Card-game icons; each must carry a TweenScale, which ShowCardsGame replays.
	/// </summary>
	public List< GameObject >	_gameCards	  		= null;

	// games in games list
	public List< UILabel >		_txtNumPlayers 		= null;
	/// <summary>
	/// Totals computed in NumPlayersInGames from the per-game counts.
	/// </summary>
	public UILabel				_txtPlsCards		= null;
	public UILabel				_txtPlsDesc			= null;

	public GameObject			_listGames			= null;

	public GameObject			panelPreload		= null;
	public PreLoadGame			_preLoader 			= null;

	public  GameObject mainManagerPrefab 		= null;
	public  GameObject PrefabNetworkManager 	= null;

	/// <summary>
	/// Set true in Start; both polling loops run while it stays true, and nothing in this class
	/// clears it.
	/// </summary>
	private bool			_bLooping 			= false;

	public string strHashStandalone = "test2";


	/// <summary>
	/// Points at the most recently awakened menu page.
	/// </summary>
	public static MainMenuPage Instance { get; private set; }
	
	void Awake()
	{
		Instance = this;

		// создаём объект MainManager, если он не создан
		GameObject objMainManager = GameObject.FindGameObjectWithTag ("MainManager");
		// Reuses a MainManager found by tag, so its state survives returning to the menu;
		// otherwise a new one is made from the prefab. Either way it is renamed and told the
		// current page is MainMenu.
		if (objMainManager == null) {
			objMainManager = Instantiate(mainManagerPrefab) as GameObject;
		}
		objMainManager.name = "MainManager";
		_mManager = objMainManager.GetComponent<MainManager> ();
		// UserInfo reads this page marker to choose its polling interval.
		_mManager._page = GlobalData.PAGES.MainMenu;

		GameObject objNetworkManager = GameObject.FindGameObjectWithTag("NetworkManager");
		if(objNetworkManager == null)
		{
			// Created only when no object tagged NetworkManager exists; no reference is kept here.
			Instantiate( PrefabNetworkManager );
		}

		// Both modals must have a TweenPosition, or the open and close methods fail on a null
		// tween.
		_tweenPosHelp = _modalHelp.GetComponent< TweenPosition >();
		_tweenPoslRules = _modalRules.GetComponent< TweenPosition >();
	}

	public void GotoEmptyScene()
	{
		_mManager.GoToEmptyScene();
	}

	void Start () 
	{
		// Turned on before the coroutines start so their loops run.
		_bLooping = true;
		GlobalData.game_numPls = 0;
		GlobalData.game_ss_idnt = 0;

		if (_mManager != null) {
			// A tournament type of -1 resets the selected game type to 0.
			if (_mManager._tournGameType == -1) {
				GlobalData.game_ss_type = 0;
			}

			// _tabCardsOrTable lives on MainManager, so the menu reopens on whichever tab was last
			// shown.
			if (!_mManager._tabCardsOrTable) {
				ShowTableGame();
			} else {
				ShowCardsGame();
			}
			
		}

        // The session's own hash and the current URL are passed back in, so GlobalData.URL is
        // written again and URL2 is derived from it before the online check begins.
        set_hash(_mManager.GetHash() + ";" + GlobalData.URL);
        
		
		// The first player-count poll comes 2 s after start, then every 2 s.
		StartCoroutine( NumPlayersInGames( 2.0f ) );
		
		// User info is polled every 10 s once a hash exists, and every 20 s while the page is
		// WebPlaying.
		StartCoroutine( UserInfo( 10.0f ) );

		// The users list names the players in the table list and the tournament brackets.
		_mManager.ReadAllIds();
	}

    /// <summary>
    /// Splits the input on ';'. The first part always becomes the hash, and an optional second part
    /// replaces GlobalData.URL. URL2 is the URL with "/api.php" removed, so "x/api.php" gives "x".
    /// Parts after the second are ignored. A null or empty input does nothing, not even the online
    /// check.
    /// </summary>
    public void set_hash(string hsh)
    {
        if (string.IsNullOrEmpty(hsh) == false)
        {
            string[] notf = hsh.Split(new char[] { ';' });
            _mManager.SetHash(notf[0]);
            if (notf.Length > 1)
            {
                GlobalData.URL = notf[1];
                GlobalData.URL2 = notf[1].Replace("/api.php", string.Empty);
            }
            else
            {
                Debug.Log("used Old URL");
            }

            // Runs after the URL update, so the online check uses the new address.
            _mManager.start_IsOnLine();
        }
    }

    /// <summary>
    /// strName must be a numeric game id; int.Parse throws on anything else. OpenRules later reads
    /// the stored type.
    /// </summary>
    public void OnClickGame(string strName)
	{
		GlobalData.game_ss_type = int.Parse (strName);
		_preLoader.OpenPreLoad ();

        SoundManager.Instance.GameChoose();
	}

    public void OnClickExit()
    {
        _preLoader.ClosePreLoad();
    }


    /// <summary>
    /// Waits 3.1 s, hides the quest, admin and preload mode buttons, shows the preloader, waits
    /// another 10 s, then loads the WebPlaying scene asynchronously. Any child name that is not
    /// found gives a null and throws.
    /// </summary>
    IEnumerator TestJumpToGamePage()
    {
        yield return new WaitForSeconds(3.1f);

        // выключаем гуи
        Transform trRoot = GameObject.FindGameObjectWithTag("UI_RootPanels").transform;
        UIPanel panelUp = trRoot.FindChild("panelUp").GetComponent<UIPanel>();
        UIPanel panelProfile = trRoot.FindChild("panelProfile").GetComponent<UIPanel>();
        UIPanel panelDown = trRoot.FindChild("panelDown").GetComponent<UIPanel>();
        UIPanel panelGame = trRoot.FindChild("panelGame").GetComponent<UIPanel>();
        UIPanel panelTables = trRoot.FindChild("panelTables").GetComponent<UIPanel>();

        trRoot.FindChild("back").FindChild("btnQuest").gameObject.SetActive(false);
        trRoot.FindChild("back").FindChild("btnCallToAdmin").gameObject.SetActive(false);
        Transform trPanelPreload = trRoot.FindChild("panelPreload");
        trPanelPreload.FindChild("btnRandom").gameObject.SetActive(false);
        trPanelPreload.FindChild("btnChampionat").gameObject.SetActive(false);
        trPanelPreload.FindChild("btnTurnaments").gameObject.SetActive(false);
        trPanelPreload.FindChild("btnTables").gameObject.SetActive(false);

        
        // грузим игровую сцену
        Transform trPreloader = trRoot.FindChild("panelPreloader");
        trPreloader.gameObject.SetActive(true);

        yield return new WaitForSeconds(10);

        AsyncOperation async = Application.LoadLevelAsync("WebPlaying");
        yield return async;
        // After loading, only panelUp stays active. The other panels are deactivated with alpha
        // reset to 1, so they are fully opaque when turned back on.
        if (async.isDone)
        {
            trPreloader.gameObject.SetActive(false);

            panelUp.gameObject.SetActive(true);
            panelUp.alpha = 1.0f;

            panelUp.transform.FindChild("back").FindChild("icoDelphin").gameObject.SetActive(false);

            panelProfile.gameObject.SetActive(false);
            panelProfile.alpha = 1.0f;
            panelDown.gameObject.SetActive(false);
            panelDown.alpha = 1.0f;
            panelGame.gameObject.SetActive(false);
            panelGame.alpha = 1.0f;
            panelTables.gameObject.SetActive(false);
            panelTables.alpha = 1.0f;
            trRoot.FindChild("back").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Lowers alpha by 0.1 every 0.1 s until it reaches zero, so a fully opaque panel takes about
    /// ten steps, roughly one second. The final assignment sets it exactly to 0 after float steps
    /// overshoot below zero.
    /// </summary>
    IEnumerator fadeTo(UIPanel panel, float aValue, float aTime)
    {
        while (panel.alpha > 0.0f)
        {
            panel.alpha -= 0.1f;
            yield return new WaitForSeconds(0.1f);
            Debug.Log("fadeTo");
        }
        panel.alpha = 0.0f;
        yield return null;
    }

	/// <summary>
	/// Checks for a hash every delayTime seconds before polling, because the request needs it.
	/// Replies are ';' separated: fields 0, 1, 3 and 4 go to labels, field 6 becomes the player id,
	/// and fields 2 and 5 are skipped. A reply must have at least seven fields and a numeric field
	/// 6, or the coroutine throws and stops.
	/// </summary>
	IEnumerator UserInfo( float delayTime )
	{
		while( string.IsNullOrEmpty(_mManager.GetHash()) )
		{
			yield return new WaitForSeconds(delayTime);
            Debug.Log("UserInfo: GetHash");
		}
		
		while (_bLooping) 
		{
			WWWForm form   = new WWWForm();
			form.AddField( "api", 	"user" 				);
			form.AddField( "func", 	"info" 				);
			form.AddField( "hash", 	_mManager.GetHash() 	);
			
			WWW wwwGet  = new WWW( GlobalData.URL, form);
			yield return wwwGet;
			// A network error or "auth_error" reply is only logged, and the loop tries again after
			// the usual wait.
			if (wwwGet.error != null)
			{
				print("info Error: " + wwwGet.error);
			}
			else if( wwwGet.text == "auth_error" )
			{
				print("info: " + wwwGet.text);
			}
			else if (wwwGet.text.Length > 0) 
			{
				string[] user_all = wwwGet.text.Split(new char[]{';'});
                _rateTXT.text                   = user_all[0];
                _heatTXT.text                   = user_all[1];
                _dolphinNumTXT.text             = user_all[3];
                _energyNumTXT.text              = user_all[4]; 
				_mManager._myId                 = int.Parse( user_all[6] );
			}

			Debug.Log("UserInfo");
			// Disposes the request each cycle so a fresh one is made on the next pass.
			wwwGet.Dispose(); wwwGet = null;
            // While the page is WebPlaying the interval is 20 s instead of delayTime, which is 10
            // s from Start.
            if (_mManager._page == GlobalData.PAGES.WebPlaying)
            {
                yield return new WaitForSeconds(20.0f);
            }
            else
            {
                yield return new WaitForSeconds(delayTime);
            }
		}
	}

    /// <summary>
    /// Clears the close flag so the finish callback leaves the modal open. The modal is placed at y
    /// = Screen.height and tweened to the origin before it is activated.
    /// </summary>
    public void OpenHelp()
    {
		_bOpenCloseHelp = false;
		_modalHelp.transform.position = new Vector3( 0, Screen.height, 0 );

		_tweenPosHelp.from = new Vector3( 0, Screen.height, 0 );
		_tweenPosHelp.to = Vector3.zero;
		_tweenPosHelp.PlayForward();

		SoundManager.Instance.OpenWindow();
		_modalHelp.SetActive( true );
    }

	/// <summary>
	/// Starts the close slide from the modal's current position back up to Screen.height. The flag
	/// tells FinishTweenPosHelp to deactivate it when the slide ends.
	/// </summary>
	public void ClothHelp()
	{
		_bOpenCloseHelp = true;
		_tweenPosHelp.ResetToBeginning();
		_tweenPosHelp.from = _modalHelp.transform.position;
		_tweenPosHelp.to = new Vector3( 0, Screen.height, 0 );
		_tweenPosHelp.PlayForward();
	}

	/// <summary>
	/// Same opening slide as OpenHelp. It then shows only the rules page that matches
	/// GlobalData.game_ss_type.
	/// </summary>
	public void OpenRules()
	{
		_bOpenCloselRules = false;
		_modalRules.transform.position = new Vector3( 0, Screen.height, 0 );
		
		_tweenPoslRules.from = new Vector3( 0, Screen.height, 0 );
		_tweenPoslRules.to = Vector3.zero;
		_tweenPoslRules.PlayForward();

		SoundManager.Instance.OpenWindow();
		_modalRules.SetActive( true );

		// Each child of "Games" is shown only when its name matches the current type, for example
		// type 8 with NardsLong, and its scroll bar is reset to 0. Every other child is hidden, so
		// an unmatched type hides all pages.
		Transform trChilds = _modalRules.transform.FindChild("Games" );
		foreach (Transform child in trChilds) 
		{
			if(child.name == "NardsLong" && GlobalData.game_ss_type == 8){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "NardsShort" && GlobalData.game_ss_type == 7){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "Preferance" && GlobalData.game_ss_type == 19){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "Chess" && GlobalData.game_ss_type == 1){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "ChessGiveaway" && GlobalData.game_ss_type == 2){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "Checkers" && GlobalData.game_ss_type == 3){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "CheckersGiveaway" && GlobalData.game_ss_type == 4){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "CheckersTwoSteps" && GlobalData.game_ss_type == 5){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "Corners" && GlobalData.game_ss_type == 6){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "Deberch" && GlobalData.game_ss_type == 11){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "Belot" && GlobalData.game_ss_type == 12){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "Mahjong" && GlobalData.game_ss_type == 16){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "King" && GlobalData.game_ss_type == 15){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "Thousand" && GlobalData.game_ss_type == 14){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "FoolClassic" && GlobalData.game_ss_type == 9){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "FoolTransfer" && GlobalData.game_ss_type == 10){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "Bridge" && GlobalData.game_ss_type == 13){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "Domino" && GlobalData.game_ss_type == 18){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else if(child.name == "Reversi" && GlobalData.game_ss_type == 17){
				child.gameObject.SetActive(true);
				child.FindChild("Scroll Bar").GetComponent<UIScrollBar>().value = 0.0f;
			}
			else{
				child.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Mirror of ClothHelp for the rules modal.
	/// </summary>
	public void ClothRules()
	{
		_bOpenCloselRules = true;
		_tweenPoslRules.ResetToBeginning();
		_tweenPoslRules.from = _modalRules.transform.position;
		_tweenPoslRules.to = new Vector3( 0, Screen.height, 0 );
		_tweenPoslRules.PlayForward();
	}

	/// <summary>
	/// Always disables the tween. It hides and resets the modal only after a close, so after an
	/// open the modal stays visible.
	/// </summary>
	public void FinishTweenPosHelp()
	{
		_tweenPosHelp.enabled = false;
		if( _bOpenCloseHelp )
		{
			_modalHelp.SetActive( false );
			_bOpenCloseHelp = false;
			_tweenPosHelp.ResetToBeginning();
		}
	}

	/// <summary>
	/// Same rule as FinishTweenPosHelp, using the rules flag.
	/// </summary>
	public void FinishTweenPosRules()
	{
		_tweenPoslRules.enabled = false;
		if( _bOpenCloselRules )
		{
			_modalRules.SetActive( false );
			_bOpenCloselRules = false;
			_tweenPoslRules.ResetToBeginning();
		}
	}

	/// <summary>
	/// Opens the games list and closes the preload panel, both through the preloader and by
	/// deactivating panelPreload.
	/// </summary>
	public void ShowGamesList()
	{
		_listGames.SetActive( true );

		_preLoader.ClosePreLoad ();
		panelPreload.SetActive( false );

        SoundManager.Instance.ClickOn();
	}

	/// <summary>
	/// Stores the tab choice on MainManager for Start to restore. It hides the active tab's button
	/// sprite, shows the card list and its marker, and replays each card icon's scale tween from
	/// the start.
	/// </summary>
	public void ShowCardsGame()
	{
		_mManager._tabCardsOrTable = true;
		
		_cardGames.SetActive (true);
		
		_btnCardGame.GetComponent< UISprite >().enabled = false;
		_btnTableGame.GetComponent< UISprite >().enabled = true;
		
		selCardGame.SetActive (true);
		selTableGame.SetActive (false);
		
		_tableGames.SetActive (false);

		foreach( GameObject game in _gameCards )
		{
			TweenScale twScale = game.GetComponent< TweenScale >();
			twScale.ResetToBeginning();
			twScale.PlayForward();
		}
	}

	/// <summary>
	/// Mirror of ShowCardsGame for the board-game tab and icons.
	/// </summary>
	public void ShowTableGame()
	{
		_mManager._tabCardsOrTable = false;
		
		_tableGames.SetActive (true);
		
		_btnCardGame.GetComponent< UISprite >().enabled = true;
		_btnTableGame.GetComponent< UISprite >().enabled = false;
		
		_cardGames.SetActive (false);
		selCardGame.SetActive (false);
		selTableGame.SetActive (true);

		foreach( GameObject game in _gameBoard )
		{
			TweenScale twScale = game.GetComponent< TweenScale >();
			twScale.ResetToBeginning();
			twScale.PlayForward();
		}
	}

	/// <summary>
	/// Waits one delay, then polls each cycle only while GlobalData.isOnLine is true. The wait
	/// still runs while offline, so the online flag is rechecked every delayTime.
	/// </summary>
	IEnumerator NumPlayersInGames( float delayTime){

		yield return new WaitForSeconds(delayTime);
		
		while (_bLooping) 
		{
			if( GlobalData.isOnLine )
			{
				// запрос о кол-ве игроков в играх
				WWWForm formGP = new WWWForm();
				formGP.AddField( "api", 	"games" 			);
				formGP.AddField( "api_2", 	"main"				);
				formGP.AddField( "func", 	"games_players" 	);
				formGP.AddField( "hash", 	_mManager.GetHash() 	);
			
				WWW wwwGetGP  = new WWW( GlobalData.URL, formGP);
				yield return wwwGetGP;
				if (wwwGetGP.error != null)
				{
					print("games_players Error: " + wwwGetGP.error);
				}
				else if (wwwGetGP.text.Length > 0) 
				{
					// The reply needs at least as many numeric fields as there are labels, or
					// indexing or int.Parse throws and ends the coroutine.
					string[] glist = wwwGetGP.text.Split(new char[]{';'});
					int numPlsDesc = 0;
					int numPlsCards = 0;
					
					for( int i = 0; i < _txtNumPlayers.Count; i++ )
					{
						_txtNumPlayers[ i ].text = glist[i];
						
						// Indices 0 to 7 and 15 to 17 count toward the board total, and the rest
						// toward cards. With 20 labels, 11 counters go to the board total and 9
						// (indices 8 to 14, 18 and 19) go to cards.
						if( i < 8 || (i > 14 && i < 18) )
						{
							numPlsDesc += int.Parse( glist[i] );
						}
						else
						{
							numPlsCards += int.Parse( glist[i] );
						}
					}
					
					_txtPlsCards.text = numPlsCards.ToString();
					_txtPlsDesc.text = numPlsDesc.ToString();
					
				}
				// Disposed whether or not the request succeeded.
				wwwGetGP.Dispose(); wwwGetGP = null;
			}
		
			yield return new WaitForSeconds(delayTime);

			Debug.Log("NumPlayersInGames");

		}
	}
}
