/*
 * Runs a networked dominoes table in a Unity scene. It builds the table objects, polls a game
 * server for move lines, and replays them as DOTween animations of tiles moving between the
 * market, the seat racks and the two ends of the chain; it also posts the local player's chosen
 * move back. Start picks an entry path from enterStatus, and every path ends with StepByStep or
 * the WaitAnswer loop handing single lines to ReadHod, which applies them through SwapDice,
 * PutDiceToPath and TakeDice. A tile belongs to whoever's anchor transform it is parented under,
 * so reparenting is how tiles change hands. The open pip values _numLeft/_numRight (-1 while the
 * chain is empty), the two track markers and the rotation stage counters hold the chain layout,
 * and waitingStep pauses polling and input until a step's tweens finish.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Uses members it does not declare, such as _camera, _camera2d, _gGUI, _strStartState,
/// enterStatus, isGuest, isPlayer, vOne and vZero, which are inherited through BaseGame.
/// </summary>
public class DominoManager : BaseGame
{
	private Camera _cameraGui2D;

	/// <summary>
	/// Earliest Time.time at which GameLateUpdate may run the next hover raycast; it is pushed 0.1
	/// s ahead after each check and 1.3 s ahead when a round restarts.
	/// </summary>
	private float _nextTimerHit;
	/// <summary>
	/// Earliest Time.time at which a click may send a move; set 1 s ahead after each accepted
	/// click, so that holding the button does not send the same move twice.
	/// </summary>
	private float _timerClick;
	private RaycastHit _hInfo;


	/// <summary>
	/// Number of seats, taken from server data; the layout code has branches for 2, 3 and 4.
	/// </summary>
	public int numPlayers = 2;
	/// <summary>
	/// One-based seat of the local user. Guests get -1, except during CreatePlayersShapes, which
	/// sets it to 1 for its own duration.
	/// </summary>
	public int currPlayer = 1;

	public GameObject _prefabDeck;

	/// <summary>
	/// Seat anchor prefabs. StartGame instantiates each one once and names the copies pl01 to pl04,
	/// and RestartGame reads those names back to get seat numbers.
	/// </summary>
	public GameObject _prefabPos01Player;
	public GameObject _prefabPos02Player;
	public GameObject _prefabPos03Player;
	public GameObject _prefabPos04Player;
	public GameObject _prefabPosCenter;
	public GameObject _prefabPosMarket;

	public GameObject _prefabContainer;
	public GameObject _prefabTrack;

	/// <summary>
	/// Label that shows the market count on desktop; ShowNumCheckers positions it over the market.
	/// </summary>
	private Transform _trInfo01;
	/// <summary>
	/// Count of tiles left in the market, as shown to the user; it is decremented for every draw
	/// and reset when the market is laid out.
	/// </summary>
	private int numMarketCheckers;

	/// <summary>
	/// Scroll arrows for the local rack, used only on mobile; FindingHod shows them when the rack
	/// holds 14 or more tiles.
	/// </summary>
	private Transform _trArrowL;
	private Transform _trArrowR;

	/// <summary>
	/// World position of the local rack anchor before any scrolling; ScrollingSkip and RestartGame
	/// move the rack back to it.
	/// </summary>
	private Vector3 _savePlPos;
	/// <summary>
	/// Net count of 3-unit scroll steps applied to the local rack; ScrollingMyFishkas allows at
	/// most two either way when continuing in the same direction.
	/// </summary>
	private int _numShifts;
	/// <summary>
	/// Direction of the last scroll step: 1, -1, or 0 after a reset.
	/// </summary>
	private sbyte _shiftDir;

	/// <summary>
	/// matGray marks the selected tile and matNormal restores it; both are assigned as shared
	/// materials.
	/// </summary>
	public Material matNormal;
	public Material matGray;

	/// <summary>
	/// Seat anchors. Each tile in a player's hand is a child of that player's anchor, which is how
	/// every method finds and counts a hand.
	/// </summary>
	private Transform _pos01Pl;
	private Transform _pos02Pl;
	private Transform _pos03Pl;
	private Transform _pos04Pl;
	/// <summary>
	/// Parent of the played chain; it holds the two track markers and the "Left" and "Right"
	/// children that placed tiles hang from.
	/// </summary>
	private Transform _posCenter;
	/// <summary>
	/// Parent of the undealt tiles. Many methods use the first Shape found under it as a spare slot
	/// when swapping a named tile into place.
	/// </summary>
	private Transform _posMarket;
	private Transform _goContainer;

	/// <summary>
	/// Markers for the next free slot on each end of the chain; PutDiceToPath reads a marker's
	/// local position as the target and then advances it.
	/// </summary>
	private Transform _track1;
	private Transform _track2;
    
	/// <summary>
	/// Creates and shuffles the tile objects at every StartGame.
	/// </summary>
	private DeckOfShapes _deck;

	private MainManager _mManager;

	/// <summary>
	/// Game id sent as "gid" in every request.
	/// </summary>
	private int _idMatch;
	/// <summary>
	/// Id of the last applied step. ReadHod ignores any line whose id is not greater than this, and
	/// -1 means nothing has been applied yet.
	/// </summary>
	private int _lid = -1;
	/// <summary>
	/// Number of restarts since the scene opened. SetViewCamera skips its layout after the first
	/// restart, and StartGame rebuilds _trs only while this is 0.
	/// </summary>
	private int numGames;

	/// <summary>
	/// Last response body from polling; WaitAnswer skips a body identical to this one.
	/// </summary>
	private string _lastStep;

	/// <summary>
	/// True while a received step is still animating. WaitAnswer waits for it to clear, and
	/// GameLateUpdate ignores input while it is set.
	/// </summary>
	private bool waitingStep;

	/// <summary>
	/// True while the local player may select and send a tile.
	/// </summary>
	private bool _myGoing;
	/// <summary>
	/// Keeps the WaitAnswer and MakeStep loops running; DestroyData clears it to stop them.
	/// </summary>
	private bool _playing;

	/// <summary>
	/// Tile currently highlighted in the local rack. A click sends it, and CancelSelection restores
	/// its look.
	/// </summary>
	private Shape _seltDice;

	/// <summary>
	/// Tile that must open the round, found from the server's first-tile string; null lets any tile
	/// open.
	/// </summary>
	private Shape _diceFirstStep;
	private Shape _diceFromMarket;

	/// <summary>
	/// Last tile placed on each end of the chain.
	/// </summary>
	private Shape _lastLeft;
	private Shape _lastRight;

	/// <summary>
	/// Open pip value at each end of the chain. -1 means the chain is empty, and PutDiceToPath,
	/// GameLateUpdate, FindingHod and ReadHod all branch on that.
	/// </summary>
	private int _numLeft = -1;
	private int _numRight = -1;

    public float scaleFactor = 2.5f;
    /// <summary>
    /// Designer value of scaleFactor, kept in Awake so StartGame can restore it every round.
    /// </summary>
    private float _saveScaleFactor = 1;

	/// <summary>
	/// Distance of a track marker from the centre along local x, measured after each placement and
	/// compared with the turn threshold in PutDiceToPath.
	/// </summary>
	private float sumLeftDices;
	private float sumRightDices;

	/// <summary>
	/// Layout stage of one end of the chain: 0 runs straight out, 1 places a corner tile, 2 runs
	/// back, 3 places the second corner, and 4 runs out again. The JustDo flag is true right after
	/// a corner and shortens the next step.
	/// </summary>
	private int leftRot;
	private bool leftRotJustDo;
	private int rightRot;
	private bool rightRotJustDo;

	/// <summary>
	/// True when SelectDice has slid the selected tile out of the rack, so CancelSelection must
	/// slide it back.
	/// </summary>
	private bool _bSelAndShift;
	/// <summary>
	/// True when the selected tile fits both ends and both track effects are shown; a click must
	/// then hit a track to pick a side.
	/// </summary>
	private bool _bTracksEffect;

	/// <summary>
	/// Seat anchors in seat order, one per player; StartGame builds this on the first game only.
	/// </summary>
	private Transform[] _trs;

	private Transform _trMobileMarket;

	/// <summary>
	/// Every object this class instantiates, destroyed together by DestroyData.
	/// </summary>
	public List<GameObject> _allObjects = new List<GameObject>();

	/// <summary>
	/// Offsets in centre-local units for a double, which lies across the line, and for a regular
	/// tile, which lies along it; the opening tile puts the tracks at ±1.4 or ±1.9.
	/// </summary>
	static float vertDice = 1.4f;
	static float horDice = 1.9f;

	// track 1-left 2-right
	private int _iTrack = 0;

	private void Awake()
	{
        // Runs before Start, so the value saved here is the inspector value before StartGame
        // changes anything.
        _saveScaleFactor = scaleFactor;
	}

	/// <summary>
	/// Entry path for enterStatus History. It reads the seat list from _strStartState, sets up the
	/// avatars and counts, then sets _lid to 0 so every stored step with a positive id is replayed
	/// by ReadAllSteps.
	/// </summary>
	private void InitAsPlayer()
	{
		//init state as last step
		string[] gameState = _strStartState.Split('|');
		//players info
		string[] playersList = gameState[0].Split(',');
		numPlayers = int.Parse(playersList[0]);
		currPlayer = 1;
		for(int i = 1; i < playersList.Length - 1; i++)
		{
			int idPl = int.Parse(playersList[i]);
			if(idPl == GlobalData.playerId)
			{
				currPlayer = i;
			}
		}

		_gGUI.SetMySelf(1, numPlayers);
		for(int iPl = 1; iPl < numPlayers + 1; iPl++) _gGUI.GetUserInfo(iPl);
		_gGUI.HideLeftAvas(numPlayers);
		SetAvasPos(1, numPlayers);
		_gGUI.InitCounts(numPlayers);
		_gGUI.ChangeTipOnExit();
		_lid = 0;

		// Blocks board input for the whole replay.
		GlobalData.game_3d_click = false;

		StartCoroutine(ReadAllSteps());
	}

	/// <summary>
	/// Makes a single do_wait request from lid 0, stores the whole response over _strStartState and
	/// passes it to StepByStep. On a network error it only logs, and nothing is replayed.
	/// </summary>
	private IEnumerator ReadAllSteps()
	{
		WWWForm form = new WWWForm();
		form.AddField("api", "games");
		form.AddField("api_2", "18");
		form.AddField("func", "do_wait");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("gid", GlobalData.game_ss_idnt);
		form.AddField("lid", _lid);
		
		WWW wwwData = new WWW(GlobalData.URL, form);
		yield return wwwData;
		if (!string.IsNullOrEmpty (wwwData.error)) {
			Debug.Log ("do_wait: " + wwwData.error);
		} 
		else {
			_mManager.AddLogs("do_wait="+wwwData.text);
			Debug.Log("do_wait="+wwwData.text);
			_strStartState = wwwData.text;
			StartCoroutine(StepByStep());
		}
		// Dispose runs on both branches, after StepByStep has been started with its own copy of
		// the text in _strStartState.
		wwwData.Dispose ();
	}


	/// <summary>
	/// Replays the stored response one line at a time. ReadHod is started rather than awaited, so
	/// the fixed pauses are what keep the steps from overlapping.
	/// </summary>
	private IEnumerator StepByStep()
	{
		yield return new WaitForSeconds(1.0f);

		string[] strList = _strStartState.Split('\n');
		for(int i = 0; i < strList.Length; i++)
		{
			StartCoroutine(ReadHod(strList[i]));
			yield return new WaitForSeconds(1.5f);
			if(strList[i].Contains("start_game"))
			{
				// A start_game line makes ReadHod rebuild the whole table, which takes several
				// seconds of tweens, so the next line waits 3 s longer.
				yield return new WaitForSeconds(3);
			}
		}

	}

	/// <summary>
	/// Entry path for spectators. It shows the table from seat 1's view, rebuilds the position from
	/// _strStartState with LoadState, and after 4 s starts polling for new steps.
	/// </summary>
	private IEnumerator RunGuest()
	{
		GlobalData.game_3d_click = false;
		_idMatch = GlobalData.game_ss_idnt;
		// -1 makes every seat count as someone else's hand, so all racks stay face down and
		// FindingHod does nothing.
		currPlayer = -1;

		_gGUI.ChangeTipOnExit();
		string[] arraySt = _strStartState.Split('|');

		//players info
		string[] elem01 = arraySt[0].Split(',');
		numPlayers = int.Parse(elem01[0]);
		_gGUI.SetNumPlayers(numPlayers);
		// The last comma item of the seat field is the seat to move next.
		int nextPl = int.Parse(elem01[elem01.Length-1]);
		SendNextPlToGUI(nextPl);


		_gGUI.SetMySelf(1, numPlayers);
		for(int iPl = 1; iPl < numPlayers + 1; iPl++) _gGUI.GetUserInfo(iPl);
		_gGUI.HideLeftAvas(numPlayers);
		SetAvasPos(1, numPlayers);

		StartGame();
		SetViewCamera();

		// The fourth '|' field holds scores separated by ';', which InitCounts takes joined by
		// commas; "3;5" becomes "3,5".
		string[] counts = arraySt[3].Split(';');
		string strCount = string.Empty;
		for(int i = 0; i < counts.Length; i++)
		{
			strCount += counts[i];
			strCount += (i < counts.Length - 1)?",":string.Empty;
		}
        _gGUI.InitCounts(numPlayers, strCount);

		StartCoroutine(LoadState(_strStartState));
		// Gives LoadState's staggered deals time to finish before polling can start applying newer
		// steps on top.
		yield return new WaitForSeconds(4.0f);
		_playing = true;
		StartCoroutine(WaitAnswer(1.0f));
	}

	/// <summary>
	/// Rebuilds a saved position: the opening tile, then both arms of the chain, then every hand,
	/// then the market. Tiles are obtained by swapping the named one into the first market slot
	/// with SwapDice, so each lookup reads the market children again.
	/// </summary>
	private IEnumerator LoadState(string strState)
	{
		string[] arraySt = strState.Split('|');
		_posCenter.DOScale(new Vector3(1, 1, 1), 0.3f);

		// Setting _lid here makes ReadHod drop any polled line already contained in this snapshot.
		_lid = int.Parse(arraySt[2]);

		//strСhekers[1] - center checker
		//strСhekers[3] - checkers on the table
		//strСhekers[3+i] - players checkers
		string[] strСhekers = arraySt[4].Split(';');

		// The opening tile goes to the centre with fromPl -1, so PutDiceToPath starts no
		// completion callback and shows no last-step copy.
		if(strСhekers[1].Length > 0)
		{
			Shape[] shapes = _posMarket.GetComponentsInChildren<Shape>();
			GlobalData.DOMINO_TYPE dominoType = StringToDomino(strСhekers[1]);
			Shape bolvanka = SwapDice(shapes[0], dominoType);
			PutDiceToPath(bolvanka, -1, -1, false);
		}

		// The chain string runs end to end and includes the opening tile. Tiles before it go on
		// track 2 nearest-first, and tiles after it go on track 1. With opening "2_3" and chain
		// "1_2,2_3,3_3,3_4", "1_2" goes to track 2, then "3_3" and "3_4" go to track 1 in that
		// order.
		if(strСhekers[1].Length > 0 && strСhekers[3].Length > 0)
		{
			string shape01 = strСhekers[1];
			string[] shapesAll = strСhekers[3].Split(',');
			List<string> shapesLeft = new List<string>();
			List<string> shapesRight = new List<string>();
			bool middle = false;
			foreach(string shapeAll in shapesAll)
			{
				if(!middle && shapeAll == shape01)
				{
					middle = true;
					continue;
				}
				else if(!middle)
				{
					shapesLeft.Add(shapeAll);
				}
				else
				{
					shapesRight.Add(shapeAll);
				}
			}

			// Reversed so that placement starts from the tile next to the opening tile and works
			// outward.
			shapesLeft.Reverse();
			foreach(string shapeStrL in shapesLeft)
			{
				Shape[] shapes = _posMarket.GetComponentsInChildren<Shape>();
				GlobalData.DOMINO_TYPE dominoType = StringToDomino(shapeStrL);
				Shape shape = SwapDice(shapes[0], dominoType);
				PutDiceToPath(shape, -1, 2, false);
			}

			foreach(string shapeStrR in shapesRight)
			{
				Shape[] shapes = _posMarket.GetComponentsInChildren<Shape>();
				GlobalData.DOMINO_TYPE dominoType = StringToDomino(shapeStrR);
				Shape shape = SwapDice(shapes[0], dominoType);
				PutDiceToPath(shape, -1, 1, false);
			}
		}

		yield return new WaitForSeconds(0.35f);
		for(int i = 1; i < numPlayers + 1; i++)
		{
			// An empty entry means that seat holds no tiles, and it is skipped without any delay.
			if(strСhekers[3+i].Length > 0)
			{

				string[] shapesPl = strСhekers[3+i].Split(',');
				Shape[] shapes = _posMarket.GetComponentsInChildren<Shape>();
				int numShapes = shapesPl.Length;
				Transform tr = _trs[i-1];

				for(int s = 0; s < numShapes; s++)
				{
					// Other seats only need the right number of face-down tiles, so the first
					// market tiles are moved over without caring what they are. The array was read
					// once before the loop, so index s reaches a different tile each time.
					if(i != currPlayer)
					{
						if(s < shapes.Length)
						{
							shapes[s]._tr.parent = tr;
						}
						else
						{
							Debug.Log("s="+s+" shapes.Length="+shapes.Length);
						}
					}
					else
					{
						// Read again because the previous iteration moved the first market tile
						// away; SwapDice then puts the named tile into the new first slot before
						// it joins the rack.
						shapes = _posMarket.GetComponentsInChildren<Shape>();
						GlobalData.DOMINO_TYPE dominoType = StringToDomino(shapesPl[s]);
						Shape shape = SwapDice(shapes[0], dominoType);
						shape._tr.parent = tr;
						shape.playerID = currPlayer;
						shape.bShow = true;
					}
				}

				// A zero delay makes the dealing animation start at once; the 2 s wait lets its
				// staggered tweens run before SortDices lines the rack up.
				StartCoroutine(CreatePlayersShapes(numShapes, tr, i, strСhekers[0], 0.0f));

				yield return new WaitForSeconds(2.0f);
				SortDices(i);
			}
		}

		// shapes on market
		yield return new WaitForSeconds(1.0f);
		// Lays out what is left in the market without the delays CreateMarket uses.
		MakeMaret();

		yield return null;
	}

	/// <summary>
	/// Entry path for enterStatus Restore. It finds the local seat by matching _mManager._myId
	/// against the seat list, rebuilds the table from _strStartState, and after 4 s hands control
	/// to normal play and polling.
	/// </summary>
	private IEnumerator ReloadGame()
	{
		// On this path Start may not have set the GUI yet, so it is looked up by tag here.
		if( _gGUI == null)
		{
			GameObject goGui = GameObject.FindGameObjectWithTag("GUI");
            GameObject gameGui = goGui.transform.Find("GameGUI").gameObject;
			_gGUI = gameGui.GetComponent<GameGuiBase>();
		}
        _gGUI._currGame = this;

		string[] arraySt = _strStartState.Split('|');
		string[] elem01 = arraySt[0].Split(',');
		numPlayers = int.Parse(elem01[0]);
        _gGUI.SetNumPlayers(numPlayers);
		// The loop stops before the last item, which is the next seat and not a user id.
		for(int i = 1; i < elem01.Length - 1; i++)
		{
			if(_mManager._myId ==  int.Parse(elem01[i]))
			{
				currPlayer = i;
				break;
			}
		}

		_idMatch = GlobalData.game_ss_idnt;
		GlobalData.game_u = currPlayer;
		GlobalData.game_numPls = numPlayers;

		_gGUI.SetNumPlayers(numPlayers);
		_gGUI.SetMySelf(currPlayer, numPlayers);
		for(int iPl = 1; iPl < elem01.Length - 1; iPl++) 
			_gGUI.GetUserInfo(iPl);

		_gGUI.HideLeftAvas(numPlayers);
		SetAvasPos(currPlayer, numPlayers);
		string[] counts = arraySt[3].Split(';');
		string strCount = string.Empty;
		for(int i = 0; i < counts.Length; i++)
		{
			strCount += counts[i];
			strCount += (i < counts.Length - 1)?",":string.Empty;
		}
        _gGUI.InitCounts(numPlayers, strCount);

		StartGame();
		SetViewCamera();
		// LoadState's first PutDiceToPath must see -1 to lay the opening tile at the centre.
		_numLeft = -1;
		_numRight = -1;
		StartCoroutine(LoadState(_strStartState));

		yield return new WaitForSeconds(4.0f);
		// Read after the 4 s wait so that the turn is not given to the user while the restore
		// tweens are still running.
		int nextPl = int.Parse(elem01[elem01.Length-1]);
		SendNextPlToGUI(nextPl);
		if(nextPl == currPlayer)
		{
			_myGoing = true;
		}

		_playing = true;

		GlobalData.game_3d_click = true;
		// From here on the game behaves like a normal player session.
		enterStatus = ENTER_STATUS.Player;
		StartCoroutine(WaitAnswer(1.0f));
	}
	
	/// <summary>
	/// Entry path for a new player game. After waitTime it posts "init", and a reply longer than 3
	/// characters is read as "seat;gameId;seatCount", for example "2;512;4". The ids go to
	/// GlobalData and polling starts; a shorter reply leaves the game idle.
	/// </summary>
	private IEnumerator InitGameData(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);

		WWWForm form = new WWWForm();
		form.AddField("api", "games");
		form.AddField("api_2", "18");
		form.AddField("func", "init");
		form.AddField("hash", _mManager.GetHash());

		WWW wwwData = new WWW(GlobalData.URL, form);
		yield return wwwData;
		if (!string.IsNullOrEmpty (wwwData.error)) {
			_mManager.AddLogs("init: "+wwwData.error);
			Debug.Log ("init: " + wwwData.error);
		} 
		else {
			if(wwwData.text.Length > 3)
			{
				_mManager.AddLogs("init: "+wwwData.text);
				Debug.Log ("init: " + wwwData.text);
				string[] arraySt = wwwData.text.Split(';');
				currPlayer = int.Parse(arraySt[0]);
				numPlayers = int.Parse(arraySt[2]);
				_idMatch = int.Parse(arraySt[1]);
				GlobalData.game_ss_type = 18;
				GlobalData.game_ss_idnt = _idMatch;

				GlobalData.game_u = currPlayer;
				GlobalData.game_numPls = numPlayers;

				// Polling starts before the GUI setup below, but its first request waits 1 s
				// anyway.
				_playing = true;
				StartCoroutine(WaitAnswer(1.0f));

				_gGUI.SetMySelf(currPlayer, numPlayers);
				for(int iPl = 1; iPl < numPlayers+1; iPl++) _gGUI.GetUserInfo(iPl);
				_gGUI.InitCounts(numPlayers);
				_gGUI.HideLeftAvas(numPlayers);
			}
		}
		wwwData.Dispose ();
	}

	/// <summary>
	/// Polling loop that runs while _playing is set. Every waitTime seconds it posts do_wait with
	/// the current _lid, splits a new body into lines and feeds them to ReadHod one by one.
	/// </summary>
	private IEnumerator WaitAnswer(float waitTime)
	{
		while(_playing)
		{
			yield return new WaitForSeconds(waitTime);
			WWWForm form = new WWWForm();
			form.AddField("api", "games");
			form.AddField("api_2", "18");
			form.AddField("func", "do_wait");
			form.AddField("hash", _mManager.GetHash());
			form.AddField("gid", _idMatch);
			form.AddField("lid", _lid);
			
			WWW wwwData = new WWW(GlobalData.URL, form);
			yield return wwwData;
			if (!string.IsNullOrEmpty (wwwData.error)) {
				_mManager.AddLogs("do_wait: "+wwwData.error);
				Debug.Log ("do_wait: " + wwwData.error);
			} 
			else {
				// Bodies of 3 characters or fewer, and a body repeated from the last poll, are
				// ignored; ReadHod's lid check handles lines that overlap between polls.
				if(wwwData.text.Length > 3 && wwwData.text != _lastStep)
				{
					_lastStep = wwwData.text;
					_mManager.AddLogs("do_wait:"+wwwData.text);
					Debug.Log ("do_wait: " + wwwData.text);
					string[] strList = _lastStep.Split('\n');
					foreach(string strData in strList)
					{
						StartCoroutine(ReadHod(strData));
						yield return new WaitForSeconds(1.0f);
						// A line that starts an animation sets waitingStep; checking every 0.3 s
						// keeps the next line from starting until the previous tweens have
						// released it.
						while(waitingStep)
						{
							yield return new WaitForSeconds(0.3f);
						}
					}
				}
			}
			wwwData.Dispose ();
		}
	}

	/// <summary>
	/// Sends the local move and retries every 1 s until the server returns a non-empty body. "ok"
	/// lets DoMyHod animate the tile; any other reply gives the turn back and re-sorts the rack.
	/// Without a manager it exits at once, which is what the debug path relies on.
	/// </summary>
	private IEnumerator MakeStep(Shape shape, int track)
	{
		if(_mManager == null)
		{
			yield break;
		}
        // Track -1 sends "n_a"; otherwise the tile string gets "-l" for track 2, "-r" for track 1,
        // or nothing for track 0. For example, tile 3_5 on track 2 becomes "3_5-l".
        string strHod = (track == -1)? "n_a": DominoToString(shape._dominoType) + ((track == 0)? string.Empty : "-" + ((track == 2)? "l": "r"));
		// Blocks clicks while the request is in flight.
		GlobalData.game_3d_click = false;

		while(_playing)
		{
			WWWForm form = new WWWForm();
			form.AddField("api", "games");
			form.AddField("api_2", 18);
			form.AddField("func", "do_hod");
			form.AddField("hash", _mManager.GetHash());
			form.AddField("gid", _idMatch);
			form.AddField("hod", strHod);
			
			WWW wwwData = new WWW(GlobalData.URL, form);

			yield return wwwData;

			// A network error disposes the request and falls through to the 1 s pause; an empty
			// body with no error also loops again.
			if (!string.IsNullOrEmpty (wwwData.error)) {
				_mManager.AddLogs("do_hod error: "+wwwData.error);
				Debug.Log ("do_hod error: " + wwwData.error);
				wwwData.Dispose ();
			} 
			else {
				if(wwwData.text.Length > 0)
				{
					if(wwwData.text == "ok")
					{
						//посылай следующий ход
						//if step ok we fishka not free
						_myGoing = false;
						StartCoroutine(DoMyHod(track));
					}
					else
					{
						// A rejected move re-enables the turn; SortDices pulls a slid-out tile
						// back into the row.
						_myGoing = true;
						SortDices(currPlayer);
					}

					string strLog = "do_hod: "+wwwData.text+" sending:"+strHod;
					_mManager.AddLogs(strLog);
                    Debug.Log(strLog);
					wwwData.Dispose ();
					break; // end
				}
			}
			yield return new WaitForSeconds(1.0f);
		}

		// Only a normal player session gets clicks back here; guests and isPlayer sessions keep
		// them off.
		if(!isGuest && !isPlayer)
			GlobalData.game_3d_click = true;
	}

	/// <summary>
	/// Runs only after the server accepts the move. It animates the selected tile onto the chosen
	/// end, then clears the selection state; a pass (track -1) does nothing.
	/// </summary>
	private IEnumerator DoMyHod(int track)
	{
		if(track != -1)
		{
			PutDiceToPath(_seltDice, currPlayer, track, true);
			// Waits for the 0.25 s move tween to end before the selection is cleared.
			yield return new WaitForSeconds(0.40f);
			// Cleared first so that CancelSelection cannot start a slide-back tween on a tile that
			// now belongs to the chain.
			_bSelAndShift = false;
			CancelSelection();
			SetAvasPos(currPlayer);
		}
	}

	/// <summary>
	/// Applies one server line of the form "lid;seat;move;nextSeat". Seat 0 carries table events
	/// (start_game, chet, chet_end, end_game). Other seats carry "n_a", a "chips" reveal, or a
	/// comma list whose second item is the move type: 1 places tiles, 2 draws, 3 is handed to
	/// SendToGuiPass. When the local seat is next, it finally calls FindingHod.
	/// </summary>
	private IEnumerator ReadHod(string strData)
	{
		string[] answer = strData.Split(';');
		int getLid = int.Parse(answer[0]);

		// Drops stale or repeated lines, so replays and overlapping polls can apply each step only
		// once.
		if(getLid <= _lid)
		{
			string strLog = "!lids!: getLid="+getLid+" _lid="+_lid;
			_mManager.AddLogs(strLog);
			Debug.Log(strLog);
			yield break;
		}
		_lid = getLid;
		int numPlayer = int.Parse(answer[1]);
		int nextPl = int.Parse(answer[3]);
		// The GUI learns the next seat before any animation for this line starts.
		SendNextPlToGUI(nextPl);
		//пришел рестарт
		if(numPlayer == 0)
		{
			//restart
			string[] strHod = answer[2].Split(',');
			if(strHod[0] == "start_game")
			{
				waitingStep = true;
				// restart
				yield return new WaitForSeconds(numGames == 0 || isPlayer ? 0.0f : 3.0f);
				RestartGame(nextPl, answer[2]);
				yield return new WaitForSeconds(4.0f);
				waitingStep = false;
				yield break;
			}
			else if(strHod[0] == "chet" || strHod[0] == "chet_end")
			{
				// The score list uses '-' inside the comma-separated move; "4-9" is turned into
				// "4,9" for the GUI.
				string[] counts = strHod[1].Split('-');
				string strCount = string.Empty;
				for(int i = 0; i < counts.Length; i++)
				{
					strCount += counts[i];
					strCount += (i < counts.Length - 1)?",":string.Empty;
				}

				if(strHod[0] == "chet")
				{
					SendToGuiChet(strCount, true);
				}
				else
				{
					_gGUI.GameStatusCounts(strCount);
				}
				waitingStep = false;
				yield break;
			}
			else if(strHod[0] == "end_game")
			{
				int result = int.Parse(strHod[1]);
				_gGUI.GameStatusShow(result);
				// Items after the result are per-seat prize strings, given to the GUI as seats 1,
				// 2 and so on.
				for(int i = 2; i < strHod.Length; i++)
				{
					_gGUI.PrizesSet((i-1), numPlayers, strHod[i]);
				}
				yield break;
			}
		}
		else
		{
			if("n_a" == answer[2])
			{
				waitingStep = false;
			}
			else
			{
				waitingStep = true;
				string[] strHod = answer[2].Split(',');
				int typeHod = -1; // none

				// "chips" lists tiles that another seat reveals. Each one replaces the last
				// face-down tile still in that seat's rack and is flipped face up by a 0.2 s
				// rotation about x.
				if(strHod[0] == "chips")
				{
					// thrown bolvankas
					int numdelay = 0;
					// The local rack already shows its tiles, so nothing is revealed for it.
					if(numPlayer != currPlayer)
					{
						Transform trPl = (numPlayer == 1)? _pos01Pl: (numPlayer == 2)? _pos02Pl: (numPlayer == 3)? _pos03Pl: _pos04Pl;

						for(int i = 1; i < strHod.Length; i++)
						{
							GlobalData.DOMINO_TYPE needType = StringToDomino(strHod[i]);
							Shape shape = GetBolvanka(trPl);

							// When no face-down tile is left, the mismatch is only logged.
							if(shape != null)
							{
                                Shape newShape = SwapDice(shape, needType);
								newShape.bBolvanka = false;
								newShape._tr.DOLocalRotate(new Vector3(180, newShape._tr.localEulerAngles.y, 0), 0.2f);

								numdelay++;
							}
							else
							{
								_mManager.AddLogs("GetBolvanka: from="+trPl.name + " needType="+needType.ToString());
							}
						}


					}

					// Waits 0.25 s per revealed tile, so all flips finish before the next line is
					// read.
					yield return new WaitForSeconds(numdelay*0.25f);
					waitingStep = false; 
				}
				else if(!int.TryParse(strHod[1], out typeHod))
				{
					_mManager.AddLogs("error parse: "+strHod[1]);
					waitingStep = false; 
				}


				// typeHod stays -1 after a chips line or a failed parse, so neither branch below
				// runs for those.
				if(typeHod == 3)
				{
					SendToGuiPass(numPlayer);
					waitingStep = false; 
				}
				else
				{
					if(typeHod != -1)
					{
						Transform trPl = (numPlayer == 1)? _pos01Pl: (numPlayer == 2)? _pos02Pl: (numPlayer == 3)? _pos03Pl: _pos04Pl;
						Shape[] shapes = trPl.GetComponentsInChildren<Shape>();

						// A final "l" means track 2 and a final "r" means track 1. Without either,
						// side is 0 and every item from the third one on is treated as a tile. For
						// a list whose second item is 1 and which ends "4_5,l", side is 2 and only
						// "4_5" is placed.
						int side = (strHod[strHod.Length-1] == "l")? 2: (strHod[strHod.Length-1] == "r")? 1 : 0;

						for(int i = 2; i < ((side == 0)? strHod.Length: strHod.Length-1); i++)
						{
							GlobalData.DOMINO_TYPE needType = StringToDomino(strHod[i]);

							// The local player's own placement was already animated by DoMyHod
							// after "ok", so only other players' tiles are moved here; a replay
							// (History) lays every seat's tiles.
							if(typeHod == 1)
							{
								if(numPlayer == currPlayer && !isPlayer)
								{
									//put
									waitingStep = false; 
								}
								else
								{
									if(numPlayer != currPlayer || isPlayer)
									{
										// A tile of the same type as the current selection is not
										// moved again.
										if(_seltDice == null || needType != _seltDice._dominoType)
										{
											//подмена
											Shape shape = SwapDice(shapes[0], needType);
											PutDiceToPath(shape, numPlayer, side, true);
											// Waits out the 0.25 s placement tween before the
											// avatar is repositioned for the shorter rack.
											yield return new WaitForSeconds(0.40f);
											SetAvasPos(numPlayer);
										}
									}
								}
							}
							else if(typeHod == 2)
							{
								Shape shape = null;

								// A tile string that StringToDomino does not recognise gives No,
								// and the first market tile is drawn unseen.
								if( needType == GlobalData.DOMINO_TYPE.No)
								{
									Shape[] shapesMark = _posMarket.GetComponentsInChildren<Shape>();
									shape = (_diceFromMarket)?? shapesMark[0];
									_diceFromMarket = null;
								}
								else
								{
									shape = GetDiceFromMarcket(needType, numPlayer);
								}

								TakeDice(shape, numPlayer);
								numMarketCheckers--;
								ShowNumCheckers();
							}
						}
					}
				}

			}
		}

		if(nextPl == currPlayer)
		{
			// An empty chain gets a longer pause, giving the opening deal time to settle before
			// the rack is checked.
			yield return new WaitForSeconds((_numLeft == -1)? 1.3f : 0.5f);
			FindingHod();
			_myGoing = true;
		}
	}

	/// <summary>
	/// Shows how many tiles remain in the market. On mobile it updates a fixed widget whose bone
	/// sprites thin out as the count drops; on desktop it moves a label to the market's screen
	/// position. At zero both are hidden.
	/// </summary>
	private void ShowNumCheckers()
	{
		if(GlobalData.IsMobile)
		{
			if(numMarketCheckers == 0)
			{
				_trMobileMarket.gameObject.SetActive(false);
			}
			else
			{
				_trMobileMarket.gameObject.SetActive(true);
				_trMobileMarket.FindChild("txtShapes").GetComponent<UILabel>().text = numMarketCheckers.ToString();
				// hide bone
				if(numMarketCheckers < 6)
				{
					UISprite[] sprs = _trMobileMarket.FindChild("bones").GetComponentsInChildren<UISprite>();
					foreach(UISprite spr in sprs)
					{
						if(spr.gameObject.activeSelf)
						{
							spr.gameObject.SetActive(false);
							break;
						}
					}
				}
			}
		}
		else
		{
			if(numMarketCheckers == 0)
			{
				_trInfo01.gameObject.SetActive(false);
				return;
			}

			// The market's world position is projected into GUI space, then rounded to whole
			// pixels so the label text stays sharp.
			_trInfo01.position = GlobalData.Get2dPos (_camera, _posMarket.position, _cameraGui2D);
			Vector3 v01 = _trInfo01.localPosition;
			v01.x = Mathf.RoundToInt(v01.x);
			v01.y = Mathf.RoundToInt(v01.y);
			v01.z = 0.0f;
			_trInfo01.localPosition = v01;
			_trInfo01.gameObject.SetActive(true);
			_trInfo01.GetComponent<UILabel>().text = numMarketCheckers.ToString();
		}
	}

	/// <summary>
	/// Finds the manager and GUI, sets up mobile-only widgets, then picks the entry path from
	/// enterStatus. Without a MainManager it runs a local debug game: StartGame deals all hands
	/// itself, and FindingHod draws locally.
	/// </summary>
	void Start () {
		GameObject managerObject = GameObject.FindGameObjectWithTag("MainManager");
		if(managerObject != null)
        {
            _mManager = (managerObject.GetComponent<MainManager>() as MainManager);
        }

        if (_gGUI == null)
		{
			GameObject goGui = GameObject.FindGameObjectWithTag("GUI");
            _gGUI = goGui.transform.Find("GameGUI").GetComponent<GameGuiBase>();
        }
        _gGUI._currGame = this;

        GameObject goFieldPanel = GameObject.FindGameObjectWithTag("panelGames");
		if(goFieldPanel != null)
		{
			_trInfo01 = goFieldPanel.transform.Find("txtInfo_01");
			// The label style is set up once here; ShowNumCheckers only moves it and changes its
			// text.
			_trInfo01.GetComponent<UILabel>().fontSize = GlobalData.IsMobile ? 30 : 26;
			_trInfo01.GetComponent<UILabel>().effectStyle = UILabel.Effect.Outline;
			_trInfo01.GetComponent<UILabel>().effectColor = Color.black;
		}

		if (GlobalData.IsMobile)
		{
			GameObject goBackCam = GameObject.FindGameObjectWithTag("BackgroundCamera");
			if(goBackCam != null)
			{
				// background camera
				BackTextureGUI backTextureGUI = goBackCam.transform.Find("backTexture").GetComponent<BackTextureGUI>();
				backTextureGUI.SetTexture(1);
				goBackCam.GetComponent<Camera>().enabled = true;
			}

			GameObject goGui = GameObject.FindGameObjectWithTag("UI Root");

			Transform trGameField = goGui.transform.Find("GameField");
			_trMobileMarket = trGameField.Find("marketDomino");
			if(goFieldPanel != null)
			{
				_trArrowL = goFieldPanel.transform.Find("DomArrowL");
				_trArrowR = goFieldPanel.transform.Find("DomArrowR");
			}
		}

		if(managerObject == null) // to debug
		{
			StartGame();
			// The debug game gives the local user the first turn straight away.
			GlobalData.game_3d_click = _playing = _myGoing = true;
			SetViewCamera();
			numMarketCheckers = 20;
			ShowNumCheckers();
			_gGUI.HideLeftAvas(numPlayers);
		}

		if(_mManager != null)
		{
			if(enterStatus == ENTER_STATUS.Player)
			{
				StartCoroutine(InitGameData(0.1f));
			}
			else if(enterStatus == ENTER_STATUS.Guest)
			{
				StartCoroutine(RunGuest());
			}
			else if(enterStatus == ENTER_STATUS.History)
			{
				InitAsPlayer();
			}
			else if(enterStatus == ENTER_STATUS.Restore)
			{
				StartCoroutine(ReloadGame());
			}
		}

		HidePreloader();
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Kills every running DOTween tween. RestartGame calls this before reusing the same tile
	/// objects, so that old tweens cannot move them afterwards.
	/// </summary>
	public override void ClearGameDataEndExit(bool bGoToMenu) 
	{
		DOTween.Clear();
	}

	/// <summary>
	/// Stops the polling loops, destroys every instantiated object, then destroys this component's
	/// object after 0.2 s.
	/// </summary>
	protected override void DestroyData() 
	{
		_playing = false;
		EndGame();

		foreach(GameObject gogo in _allObjects)
		{
			Destroy(gogo);
		}
		_allObjects.Clear();
		if(_trInfo01 != null)
		{
			_trInfo01.gameObject.SetActive(false);
		}

		Destroy(gameObject, 0.2f);
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Turns both game cameras back on, if they exist.
	/// </summary>
	public override void EndGame()
	{
		if(_camera != null)
			_camera.gameObject.SetActive(true);
		if(_camera2d != null)
			_camera2d.gameObject.SetActive(true);
	}

	/// <summary>
	/// Switches to the orthographic top-down camera and turns it to suit the local seat; for 3 or 4
	/// players it also moves the seat anchors and the centre to match that view. The layout is
	/// applied only up to the first restart, because later rounds reuse the anchors where they
	/// already are.
	/// </summary>
	private void SetViewCamera()
	{
		_camera.gameObject.SetActive(true);
		_camera2d.gameObject.SetActive(false);

		_camera.orthographic = true;
		_camera.orthographicSize = 11.01f;

		if(numGames > 1)
		{
			return;
		}

		if(numPlayers == 2)
		{
			SetAvasPos(currPlayer, 2);

			// Guests always get seat 1's view.
			if(currPlayer == 1 || isGuest)
			{
				_camera.transform.position = new Vector3(692.5214f, 130.0f, -887.4641f);
				_camera.transform.rotation = Quaternion.Euler(90, 180, 0);
			}
			else if(currPlayer == 2)
			{
				_camera.transform.position = new Vector3(692.5214f, 130.0f, -887.4641f);
				_camera.transform.rotation = Quaternion.Euler(90, 0, 0);
			}
		}
		else if(numPlayers == 3 || numPlayers == 4)
		{
			if(currPlayer == 1 || isGuest)
			{
				_camera.transform.position = new Vector3(692.5214f, 130.0f, -887.4641f);
				_camera.transform.rotation = Quaternion.Euler(90, 180, 0);
				// position player
				_pos02Pl.position = new Vector3(702f, _pos02Pl.position.y, -888.5f);
				_pos04Pl.position = new Vector3(683f, _pos02Pl.position.y, -888.5f);
			}
			else if(currPlayer == 2)
			{
				_camera.transform.position = new Vector3(695f, 130.0f, -887.4641f);
				_camera.transform.rotation = Quaternion.Euler(90, -90, 0);
				// position player						
				_pos01Pl.position = new Vector3(692.34f, _pos01Pl.position.y, -878f);
				_pos03Pl.position = new Vector3(692.26f, _pos02Pl.position.y, -896.8f);
				_pos02Pl.position = new Vector3(703.32f, _pos02Pl.position.y, -888.5f);
				_pos04Pl.position = new Vector3(686.19f, _pos04Pl.position.y, -888.5f);
				// position container
				_posCenter.position = new Vector3(693.67f, 122.5f, -887.5f);
                _posCenter.eulerAngles = new Vector3(0, 90, 0);
			}
			else if(currPlayer == 3)
			{
				_camera.transform.position = new Vector3(692.5214f, 130.0f, -887.4641f);
				_camera.transform.rotation = Quaternion.Euler(90, 0, 0);
				// position container
				_posCenter.position = new Vector3(693f, 122.5f, -887.5f);
				// position player						
				_pos01Pl.position = new Vector3(_pos01Pl.position.x, _pos01Pl.position.y, -878.6f);
				_pos03Pl.position = new Vector3(692.34f, _pos03Pl.position.y, -895.85f);
				_pos02Pl.position = new Vector3(702f, _pos03Pl.position.y, -888.5f);
				_pos04Pl.position = new Vector3(683.1f, _pos04Pl.position.y, _pos04Pl.position.z);
			}
			else if(currPlayer == 4)
			{
				_camera.transform.position = new Vector3(693.54f, 130.0f, -887.4641f);
				_camera.transform.rotation = Quaternion.Euler(90, 90, 0);
				// position container
				_posCenter.position = new Vector3(695.41f, 122.5f, -887.5f);
				_posCenter.eulerAngles = new Vector3(0, 90, 0);
				// position player						
				_pos01Pl.position = new Vector3(_pos01Pl.position.x, _pos01Pl.position.y, -878f);
				_pos03Pl.position = new Vector3(702.3f, _pos02Pl.position.y, -888.5f);
				_pos02Pl.position = new Vector3(692.34f, _pos03Pl.position.y, -896.9f);
				_pos04Pl.position = new Vector3(685f, _pos04Pl.position.y, _pos04Pl.position.z);
			}

		}

	}

	public override void ResizeScene()
	{
		ShowNumCheckers();
	}

	/// <summary>
	/// Prepares a round. Cameras and anchors are looked up or instantiated only when missing, so
	/// the method can run again on every restart. It then recreates and shuffles the tiles and puts
	/// them all into the market. Without a manager it also deals the debug hands and lays out the
	/// market.
	/// </summary>
	public override void StartGame()
	{
		if (_camera == null)
		{
			_camera = GameObject.FindGameObjectWithTag ("MainCamera").GetComponent<Camera>();
		}
		
		if (_camera2d == null)
		{
			_camera2d = GameObject.FindGameObjectWithTag ("GameCamera2D").GetComponent<Camera>();
		}

		if (_cameraGui2D == null)
		{
			GameObject goGui2d = GameObject.FindGameObjectWithTag ("Camera2D");
			if(goGui2d != null)
			{
				_cameraGui2D = goGui2d.GetComponent<Camera>();
			}
		}
		
		GameObject goBackCam = GameObject.FindGameObjectWithTag("BackgroundCamera");
		if(goBackCam != null)
		{
			// background camera
			goBackCam.GetComponent<Camera>().enabled = true;
		}

		//prefab
		if(_pos01Pl == null)
		{
			_pos01Pl = (Instantiate(_prefabPos01Player) as GameObject).transform;
			_pos01Pl.name = "pl01";
			_allObjects.Add(_pos01Pl.gameObject);
		}

		if(_pos02Pl == null)
		{
			_pos02Pl = (Instantiate(_prefabPos02Player) as GameObject).transform;
			_pos02Pl.name = "pl02";
			_allObjects.Add(_pos02Pl.gameObject);
		}

		if(_pos03Pl == null)
		{
			_pos03Pl = (Instantiate(_prefabPos03Player) as GameObject).transform;
			_pos03Pl.name = "pl03";
			_allObjects.Add(_pos03Pl.gameObject);
		}

		if(_pos04Pl == null)
		{
			_pos04Pl = (Instantiate(_prefabPos04Player) as GameObject).transform;
			_pos04Pl.name = "pl04";
			_allObjects.Add(_pos04Pl.gameObject);
		}


		if(_goContainer == null)
		{
			_goContainer = (Instantiate(_prefabContainer) as GameObject).transform;
			_allObjects.Add(_goContainer.gameObject);
		}

		if(_posCenter == null)
		{
			_posCenter = (Instantiate(_prefabPosCenter) as GameObject).transform;
			_posCenter.name = "posCenter";
			_allObjects.Add(_posCenter.gameObject);
		}

		if(_posMarket == null)
		{
			_posMarket = (Instantiate(_prefabPosMarket) as GameObject).transform;
			_posMarket.name = "posMarket";
			_allObjects.Add(_posMarket.gameObject);
		}

		if(_track1 == null)
		{
			_track1 = (Instantiate(_prefabTrack) as GameObject).transform;
			_track1.name = "track1";
			_allObjects.Add(_track1.gameObject);
		}

		if(_track2 == null)
		{
			_track2 = (Instantiate(_prefabTrack) as GameObject).transform;
			_track2.name = "track2";
			_allObjects.Add(_track2.gameObject);
		}

		// The tracks are parented to the centre so that their local positions in PutDiceToPath are
		// measured from the opening tile.
		_track1.parent = _posCenter;
		_track2.parent = _posCenter;

        scaleFactor = _saveScaleFactor;
		_pos01Pl.localScale = vOne; 
		_pos02Pl.localScale = vOne; 
		_pos03Pl.localScale = vOne; 
		_pos04Pl.localScale = vOne;

		_lastLeft = null;
		_lastRight = null;

		// The seat list and the swap of the seat 2 and seat 3 anchor positions happen only once;
		// running the swap again on a restart would undo it.
		if(numGames == 0 || _trs == null)
		{
			_trs = new Transform[numPlayers];
			if(numPlayers == 2)
			{
				_trs[0] = _pos01Pl;
				_trs[1] = _pos02Pl;
			}
			else if(numPlayers > 2)
			{
				_trs[0] = _pos01Pl;
				_trs[1] = _pos02Pl;
				_trs[2] = _pos03Pl;
				if(numPlayers == 4)
					_trs[3] = _pos04Pl;

				Vector3 vtmp = _pos02Pl.position;
				_pos02Pl.position = _pos03Pl.position;
				_pos03Pl.position = vtmp - ((numPlayers == 2)? new Vector3(0, 0, 2) : vZero);

			}

			SetAvasPos(currPlayer, numPlayers);

			// Seats other than 1, 2 and 3 fall through to anchor 4.
			_savePlPos = (currPlayer == 1)? _pos01Pl.position : (currPlayer == 2)? _pos02Pl.position : (currPlayer == 3)? _pos03Pl.position: _pos04Pl.position;
		}

		if(_deck == null)
		{
			GameObject goDeck = Instantiate(_prefabDeck) as GameObject;
			_deck = goDeck.GetComponent<DeckOfShapes>();
			_allObjects.Add(goDeck);
		}

		// Runs every round, so each restart works with a freshly created and shuffled set of
		// tiles.
		_deck.CreateDominoShapes();
		_deck.MixShapes();

		//create market
		foreach(Shape sh in _deck.Shapes)
		{
			sh._tr.parent = _posMarket;
			sh._tr.localScale = new Vector3(1.4f, 0.5f, 1.4f);
			sh.trBody.GetComponent<Renderer>().sharedMaterial = matNormal;
		}
		if(GlobalData.IsMobile)
		{
			// On mobile the centre is placed and enlarged to fit the smaller screen.
			_posCenter.position = new Vector3(692.5f, 122.5f, -888);
			_posCenter.localScale = new Vector3(5, 1, 5);
		}

        if (_mManager == null)  
        {
            // to debug
			for(int i = 0; i < numPlayers; i++)
			{
				Transform trPos = (i == 0)? _pos01Pl : (i == 1)? _pos02Pl : (i == 2)? _pos03Pl: _pos04Pl;
				// The debug deal gives 7 tiles to each of 2 players and 5 each otherwise.
				int numShapes = (numPlayers == 2)? 7 : 5; 
				Shape[] shapes = _posMarket.GetComponentsInChildren<Shape>();
				for(int s = 0; s < numShapes; s++)
				{
					shapes[s]._tr.parent = trPos;
				}

                StartCoroutine(CreatePlayersShapes(numShapes, trPos, i+1, "n_a", 1.0f));
            }
			
			//create shapes on market
			StartCoroutine(CreateMarket(0.65f));
        }
	}



	/// <summary>
	/// Starts a new round from a start_game line of the form
	/// "start_game,tile,tile,...|openingTile". The local seat receives the listed tiles, every
	/// other seat receives the same number of face-down market tiles, and all chain, selection,
	/// scroll and track state is reset. The opening tile string reaches CreatePlayersShapes only if
	/// the local seat moves first.
	/// </summary>
	private void RestartGame(int nextPl, string strHod)
	{
		numGames++;
		ClearGameDataEndExit(false);
		StartGame();
		SetViewCamera();

		// Scrolling is undone instantly, because StartGame has just reset the rack layout.
		if(_numShifts != 0)
		{
			_numShifts = 0;

			Transform trPos = (currPlayer == 1)? _pos01Pl : (currPlayer == 2)? _pos02Pl : (currPlayer == 3)? _pos03Pl: _pos04Pl;
			trPos.position = _savePlPos;
		}

		_numLeft = -1;
		_numRight = -1;

		// The chain layout counters must be back at stage 0, or PutDiceToPath would place the new
		// round's tiles along the old path.
		sumLeftDices = sumRightDices = 0;
		leftRot = 0;
		leftRotJustDo = false;
		rightRot = 0;
		rightRotJustDo = false;

		_diceFirstStep = null;

		// clear effect track

		_track1.FindChild("effects").gameObject.SetActive(false);
		_track2.FindChild("effects").gameObject.SetActive(false);
		_bTracksEffect = false;
		_iTrack = 0;

		//create market
		numMarketCheckers = 0;
		ClearLastSteps();
		_trInfo01.gameObject.SetActive(false);


		// data
		_nextTimerHit = Time.time + 1.3f;

		string[] arrayHods = strHod.Split('|');
		string[] shapeStr = arrayHods[0].Split(',');
		// Everything after the leading "start_game" item is a tile. "start_game,1_2,3_3,0_5|3_3"
		// gives three tiles, and "3_3" is the opening tile.
		string[] shapes = new string[shapeStr.Length-1];
		for(int i = 1; i < shapeStr.Length; i++)
		{
			shapes[i-1] = shapeStr[i];
		}

		int numShapes = shapes.Length;

		for(int i = 0; i < numPlayers; i++)
		{
			Transform trPos = _trs[i];

			// The seat number is read back from the anchor's name, because _trs is in layout
			// order.
			int cPl = (trPos.name == "pl01")? 1: (trPos.name == "pl02")? 2: (trPos.name == "pl03")? 3: 4;

			if(cPl == currPlayer)
			{
				for(int s = 0; s < numShapes; s++)
				{
					Shape[] shapesF = _posMarket.GetComponentsInChildren<Shape>();
					GlobalData.DOMINO_TYPE dominoType = StringToDomino(shapes[s]);
					Shape shape = SwapDice(shapesF[0], dominoType);
					shape._tr.parent = trPos;
				}
			}
			else
			{
				Shape[] shapesF = _posMarket.GetComponentsInChildren<Shape>();
				// Other seats take the first market tiles face down. The array was read once
				// before this loop, so each index is a different tile.
				for(int s = 0; s < numShapes; s++)
				{
					shapesF[s]._tr.parent = trPos;
				}
			}
		}

		_myGoing = (nextPl == currPlayer)? true : false;
		// A guest must not be left blocked by the waitingStep that ReadHod set for this line.
		if(isGuest) waitingStep = false;
		for(int j = 0; j < numPlayers; j++)
		{
			Transform trP = _trs[j];
			int cPlP = (trP.name == "pl01")? 1: (trP.name == "pl02")? 2: (trP.name == "pl03")? 3: 4;
			string wFish = (_myGoing)? arrayHods[1] : "n_a";

			StartCoroutine(CreatePlayersShapes(numShapes, trP, cPlP, wFish, 1.0f));
			SetAvasPos(j+1);
		}

		// The market is laid out almost at once, while the hands deal over the next few seconds.
		StartCoroutine(CreateMarket(0.05f));

	}

	/// <summary>
	/// Lays out the tiles left after the deal: it resets the tracks to the centre, places the
	/// market (next to the count widget on mobile), then stacks each tile flat at the market origin
	/// every 0.05 s. After 1.2 s it hides the container and shows the count.
	/// </summary>
	private IEnumerator CreateMarket(float delay)
	{
		yield return new WaitForSeconds(delay);

		_track1.parent = _posCenter;
		_track1.localPosition = vZero;
		_track1.localEulerAngles = vZero;
		_track2.parent = _posCenter;
		_track2.localPosition = vZero;
		_track2.localEulerAngles = vZero;

		if(GlobalData.IsMobile)
		{
			_posCenter.DOScale(new Vector3(1.6f, 1, 1.6f), 0.3f);

			// The widget's screen position is projected into the world at depth 3, then moved 15
			// units one way or the other depending on the local seat in a 2-player game.
			Vector3 posMarket =_cameraGui2D.WorldToScreenPoint(_trMobileMarket.position);
			if(numPlayers == 2)
			{
				Vector3 newPosMarket = _camera.ScreenToWorldPoint(new Vector3(posMarket.x + 10.0f, posMarket.y - 50, 3.0f));
				if(currPlayer == 1)
				{
					_posMarket.transform.position = new Vector3(newPosMarket.x + 15.0f , newPosMarket.y, newPosMarket.z);
				}
				else if(currPlayer == 2)
				{
					_posMarket.transform.position = new Vector3(newPosMarket.x - 15.0f , newPosMarket.y, newPosMarket.z);
				}
			}
			else if(numPlayers == 3)
			{
				Vector3 newPosMarket = _camera.ScreenToWorldPoint(new Vector3(posMarket.x, posMarket.y, 3.0f));
				if(currPlayer == 1)
				{
					_posMarket.transform.position = new Vector3(newPosMarket.x + 1.0f , newPosMarket.y, newPosMarket.z);
				}
				else if(currPlayer == 2)
				{
					_posMarket.transform.position = new Vector3(newPosMarket.x + 1.0f , newPosMarket.y, newPosMarket.z - 1.0f);
				}
				else if(currPlayer == 3)
				{
					_posMarket.transform.position = new Vector3(newPosMarket.x - 1.0f , newPosMarket.y, newPosMarket.z);
				}
			}
			else if(numPlayers == 4)
			{
				Vector3 newPosMarket = _camera.ScreenToWorldPoint(new Vector3(posMarket.x, posMarket.y, 3.0f));
				_posMarket.transform.position = newPosMarket;
			}

			_trMobileMarket.gameObject.SetActive(true);
			Transform bones = _trMobileMarket.FindChild("bones");
			int i2= 0;
			// Every bone sprite is shown again, because ShowNumCheckers hides one sprite for each
			// draw below 6.
			while(i2 < bones.childCount)
			{

				bones.GetChild(i2).gameObject.SetActive(true);
				i2++;
			}

		}
		else
		{
			_posCenter.DOScale(vOne, 0.3f);
		}

		Shape[] shapes = _posMarket.GetComponentsInChildren<Shape>();
        for (int i = 0; i < shapes.Length; i++)
        {
			yield return new WaitForSeconds(0.05f);
            Shape shape = shapes[i];
			shape._tr.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			shape._tr.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
			shape._tr.localScale = new Vector3(1.0f, 0.5f, 1.0f);

			if(shape._tr.localPosition.y < -0.5f)
				shape._tr.localPosition = new Vector3(shape._tr.localPosition.x, -0.5f, shape._tr.localPosition.z);
		}

		yield return new WaitForSeconds(1.2f);
		_goContainer.gameObject.SetActive(false);
		numMarketCheckers = shapes.Length;
		ShowNumCheckers();
		shapes = null;

	}

	/// <summary>
	/// Does the same layout as CreateMarket, but instantly and without moving the market; used when
	/// rebuilding a saved position.
	/// </summary>
	private void MakeMaret()
	{
		Shape[] shapes = _posMarket.GetComponentsInChildren<Shape>();
        for (int i = 0; i < shapes.Length; i++)
        {
            Shape shape = shapes[i];
			shape._tr.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			shape._tr.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
			shape._tr.localScale = new Vector3(1.0f, 0.5f, 1.0f);
			
			if(shape._tr.localPosition.y < -0.5f)
				shape._tr.localPosition = new Vector3(shape._tr.localPosition.x, -0.5f, shape._tr.localPosition.z);
		}

		_goContainer.gameObject.SetActive(false);
		numMarketCheckers = shapes.Length;
		ShowNumCheckers();
		shapes = null;
		
	}

	/// <summary>
	/// Deals the tiles already parented under trPos. It places that seat's "last" marker for the
	/// current layout, stacks the tiles, then turns them face down or face up with a 0.3 s stagger
	/// while the local player's own tiles slide out into a row. It records the required opening
	/// tile, plays a sound, sorts the rack and re-enables clicks.
	/// </summary>
	private IEnumerator CreatePlayersShapes(int numShapes, Transform trPos, int fromPl, string firstFishka, float delay)
	{
		yield return new WaitForSeconds(delay);

		// Guests are treated as seat 1 only while this runs, so the seat 1 layout below applies to
		// them; the value is set back to -1 near the end.
		if(isGuest)
		{
			currPlayer = 1;
		}

		// These branches only choose where the copy of the last played tile appears next to each
		// seat; the numbers are layout offsets for each view.
		if((numPlayers == 3 || numPlayers == 4) && currPlayer == 1)
		{
			Transform trlast = trPos.FindChild("last");
			if( fromPl == 2 )
			{
				trlast.localPosition = new Vector3(-1.5f, 0, 0.5f);
				trlast.localEulerAngles = new Vector3(0, 90, 0);
			}
			else if( fromPl == 3 )
			{
				trlast.localPosition = new Vector3(0.5f, 0, 1.5f);
				trlast.localEulerAngles = new Vector3(0, 0, 0);
			}
		}
		else if(numPlayers == 3 && currPlayer == 2)
		{
			Transform trlast = trPos.FindChild("last");
			if( fromPl == 1 )
			{
				trlast.localPosition = new Vector3(0.5f, 0, -1.5f);
				trlast.localEulerAngles = new Vector3(0, 0, 0);
			}
			else if( fromPl == 2 )
			{
				trlast.localPosition = new Vector3(-2.1f, 0, 0.5f);
				trlast.localEulerAngles = new Vector3(0, 90, 0);
			}
			else if( fromPl == 3 )
			{
				trlast.localPosition = new Vector3(0.5f, 0, 1.5f);
				trlast.localEulerAngles = new Vector3(0, 0, 0);
			}
		}
		else if(numPlayers == 3 && currPlayer == 3)
		{
			Transform trlast = trPos.FindChild("last");
			if( fromPl == 1 )
			{
				trlast.localPosition = new Vector3(0.5f, 0, -1.5f);
				trlast.localEulerAngles = new Vector3(0, 0, 0);
			}
			else if( fromPl == 2 )
			{
				trlast.localPosition = new Vector3(-1.5f, 0, 0.5f);
				trlast.localEulerAngles = new Vector3(0, 90, 0);
			}
			else if( fromPl == 3 )
			{
				trlast.localPosition = new Vector3(0.5f, 0, 2.2f);
				trlast.localEulerAngles = new Vector3(0, 0, 0);
			}
		}
		else if(numPlayers == 4 && currPlayer == 2)
		{
			Transform trlast = trPos.FindChild("last");
			if( fromPl == 1 )
			{
				trlast.localPosition = new Vector3(0.5f, 0, -1.5f);
				trlast.localEulerAngles = new Vector3(0, 0, 0);
			}
			else if( fromPl == 2 )
			{
				trlast.localPosition = new Vector3(-2.1f, 0, 0.5f);
				trlast.localEulerAngles = new Vector3(0, 90, 0);
			}
			else if( fromPl == 4 )
			{
				trlast.localPosition = new Vector3(1.5f, 0, 0.5f);
				trlast.localEulerAngles = new Vector3(0, 90, 0);
			}
			else if( fromPl == 3 )
			{
				trlast.localPosition = new Vector3(0.5f, 0, 1.5f);
				trlast.localEulerAngles = new Vector3(0, 0, 0);
			}
		}
		else if(numPlayers == 4 && currPlayer == 3)
		{
			Transform trlast = trPos.FindChild("last");
			if( fromPl == 1 )
			{
				trlast.localPosition = new Vector3(0.5f, 0, -1.5f);
				trlast.localEulerAngles = new Vector3(0, 0, 0);
			}
			else if( fromPl == 2 )
			{
				trlast.localPosition = new Vector3(-1.5f, 0, 0.5f);
				trlast.localEulerAngles = new Vector3(0, 90, 0);
			}
			else if( fromPl == 3 )
			{
				trlast.localPosition = new Vector3(0.5f, 0, 2.0f);
				trlast.localEulerAngles = new Vector3(0, 0, 0);
			}
			else if( fromPl == 4 )
			{
				trlast.localPosition = new Vector3(1.5f, 0, 0.5f);
				trlast.localEulerAngles = new Vector3(0, 90, 0);
			}

		}
		else if(numPlayers == 4 && currPlayer == 4)
		{
			Transform trlast = trPos.FindChild("last");
			if( fromPl == 1 )
			{
				trlast.localPosition = new Vector3(0.5f, 0, -1.5f);
				trlast.localEulerAngles = new Vector3(0, 0, 0);
			}
			else if( fromPl == 2 )
			{
				trlast.localPosition = new Vector3(0.5f, 0, 1.5f);
				trlast.localEulerAngles = new Vector3(0, 0, 0);
			}
			else if( fromPl == 3 )
			{
				trlast.localPosition = new Vector3(-1.5f, 0, 0.5f);
				trlast.localEulerAngles = new Vector3(0, 90, 0);
			}
			else if( fromPl == 4 )
			{
				trlast.localPosition = new Vector3(2.0f, 0, 0.5f);
				trlast.localEulerAngles = new Vector3(0, -90, 0);
			}
		}

		// Mobile layouts then override the desktop marker offsets for the same seats.
		if(GlobalData.IsMobile)
		{
			if(numPlayers == 2)
			{
				if(currPlayer == 1)
				{
					Transform trlast = trPos.FindChild("last");
					if( fromPl == 2 )
					{
						trlast.localPosition = new Vector3(-2.3f, 0, 0.0f);
						trlast.localEulerAngles = new Vector3(0, 90, 0);
					}
				}
			}
			else if(numPlayers == 3)
			{
				if(currPlayer == 1)
				{
					Transform trlast = trPos.FindChild("last");
					if( fromPl == 2 )
					{
						trlast.localPosition = new Vector3(-2.3f, 0, 0.0f);
						trlast.localEulerAngles = new Vector3(0, 90, 0);
					}
					else if( fromPl == 3 )
					{
						trlast.localPosition = new Vector3(2.3f, 0, 0.0f);
						trlast.localEulerAngles = new Vector3(0, 90, 0);
					}
				}
				else if(currPlayer == 2)
				{
					Transform trlast = trPos.FindChild("last");
					if( fromPl == 1 )
					{
						trlast.localPosition = new Vector3(0, 0, -2.3f);
						trlast.localEulerAngles = new Vector3(0, 0, 0);
					}
					else if( fromPl == 3 )
					{
						trlast.localPosition = new Vector3(0, 0, 2.3f);
						trlast.localEulerAngles = new Vector3(0, 0, 0);
					}
				}
				else if(currPlayer == 3)
				{
					Transform trlast = trPos.FindChild("last");
					if( fromPl == 1 )
					{
						trlast.localPosition = new Vector3(2.3f, 0, 0.0f);
						trlast.localEulerAngles = new Vector3(0, 90, 0);
					}
					else if( fromPl == 2 )
					{
						trlast.localPosition = new Vector3(-2.3f, 0, 0.0f);
						trlast.localEulerAngles = new Vector3(0, 90, 0);
					}
				}
			}
			else if(numPlayers == 4)
			{
				if(currPlayer == 1)
				{
					Transform trlast = trPos.FindChild("last");
					if( fromPl == 2 )
					{
						trlast.localPosition = new Vector3(-2.3f, 0, 0.0f);
						trlast.localEulerAngles = new Vector3(0, 90, 0);
					}
					else if( fromPl == 3 )
					{
						trlast.localPosition = new Vector3(2.3f, 0, 0.0f);
						trlast.localEulerAngles = new Vector3(0, 90, 0);
					}
					else if( fromPl == 4 )
					{
						trlast.localPosition = new Vector3(2.3f, 0, 0.0f);
						trlast.localEulerAngles = new Vector3(0, 90, 0);
					}
				}
				else if(currPlayer == 2)
				{
					Transform trlast = trPos.FindChild("last");
					if( fromPl == 1 )
					{
						trlast.localPosition = new Vector3(0, 0, -2.3f);
						trlast.localEulerAngles = new Vector3(0, 0, 0);
					}
					else if( fromPl == 3 )
					{
						trlast.localPosition = new Vector3(0, 0, 2.3f);
						trlast.localEulerAngles = new Vector3(0, 0, 0);
					}
					else if( fromPl == 4 )
					{
						trlast.localPosition = new Vector3(0, 0, 2.3f);
						trlast.localEulerAngles = new Vector3(0, 0, 0);
					}
				}
				else if(currPlayer == 3)
				{
					Transform trlast = trPos.FindChild("last");
					if( fromPl == 1 )
					{
						trlast.localPosition = new Vector3(2.3f, 0, 0.0f);
						trlast.localEulerAngles = new Vector3(0, 90, 0);
					}
					else if( fromPl == 2 )
					{
						trlast.localPosition = new Vector3(-2.3f, 0, 0.0f);
						trlast.localEulerAngles = new Vector3(0, 90, 0);
					}
					else if( fromPl == 4 )
					{
						trlast.localPosition = new Vector3(2.3f, 0, 0.0f);
						trlast.localEulerAngles = new Vector3(0, 90, 0);
					}
				}
				else if(currPlayer == 4)
				{
					Transform trlast = trPos.FindChild("last");
					if( fromPl == 1 )
					{
						trlast.localPosition = new Vector3(0, 0, -2.3f);
						trlast.localEulerAngles = new Vector3(0, 0, 0);
					}
					else if( fromPl == 2 )
					{
						trlast.localPosition = new Vector3(0, 0, -2.3f);
						trlast.localEulerAngles = new Vector3(0, 0, 0);
					}
					else if( fromPl == 3 )
					{
						trlast.localPosition = new Vector3(0, 0, 2.3f);
						trlast.localEulerAngles = new Vector3(0, 0, 0);
					}
				}
			}
		}

		// Guests never count as owning a rack, so every hand stays face down for them.
		bool bIsMy = (fromPl == currPlayer && !isGuest)? true : false;
		Shape[] shapes = trPos.GetComponentsInChildren<Shape>();
		yield return new WaitForSeconds(0.2f);

		for (int i = 0; i < numShapes; i++)
		{
			if(i >= shapes.Length)
			{
				Debug.Log("error(low shapes): i="+i+" shapes.Length="+shapes.Length);
				break;
			}

			Shape shape = shapes[i];
			shape._tr.parent = trPos;
			// Own tiles keep their current scale; everyone else's are set to (1, 0.5, 1).
			shape._tr.localScale = (bIsMy)? shape._tr.localScale : new Vector3(1.0f, 0.5f, 1.0f);
			// Tiles start stacked upward, 0.9 apart for own tiles and 0.175 for others, before the
			// tweens spread them out.
			shape._tr.localPosition = new Vector3(0, i*((bIsMy)? 0.9f: 0.175f), 0);
			shape.playerID = fromPl;
			shape.bShow = bIsMy;
		}

		if(GlobalData.IsMobile)
		{
			if(fromPl == currPlayer)
			{
				// On mobile the local rack is shown twice as large, with a smaller last-step
				// marker to match.
				trPos.localScale = new Vector3(2.0f, 1, 2.0f);
				trPos.FindChild("last").localScale = new Vector3(0.7f, 0.7f, 0.7f);
                if (numPlayers == 2)
                {
                    if (currPlayer == 1)
                    {
                        trPos.position = new Vector3(trPos.position.x, trPos.position.y, -879.13f);
                    }
                    else if (currPlayer == 2)
                    {
                        trPos.position = new Vector3(692.26f, 121.64f, -895.85f);
                    }
                }
			}
			else
			{
				if(_gGUI != null)
				{
					// On mobile, an opponent's hand is shown as a count next to their avatar.
					_gGUI.SetUserAmount(fromPl, numShapes);
				}
			}
		}

		for (int i = 0; i < numShapes; i++)
		{
			if(i >= shapes.Length)
			{
				break;
			}
			Shape shape = shapes[i];
			float shiftX = (bIsMy)? 1.3f: 0.94f;

			if(numPlayers == 2)
			{
				// point shift among checkers
				if(fromPl == 1)
				{
					shape._tr.localEulerAngles = new Vector3((bIsMy)?360: 0, 270.0f, 0);
					// Each tile starts turning 0.3 s after the one before it; an x angle of 180
					// leaves it face down, and 360 leaves it face up.
					shape._tr.DORotate(new Vector3((bIsMy)?360: 180, 270.0f, 180), 0.4f).SetDelay(i * 0.3f);
					if(fromPl == currPlayer)
						shape._tr.DOLocalMove (new Vector3 (-(0.94f + i * shiftX), 0, 0), 0.3f).SetDelay(i * 0.3f);
				}
				else if(fromPl == 2)
				{
					shape._tr.localEulerAngles = new Vector3((bIsMy)?360: 0, 270.0f, 0);
					shape._tr.DORotate(new Vector3((bIsMy)?360: 180, 270.0f, 180), 0.4f).SetDelay(i * 0.3f);
					if(fromPl == currPlayer)
						shape._tr.DOLocalMove (new Vector3 (0.94f + i * shiftX, 0, 0), 0.3f).SetDelay(i * 0.3f);
				}
			}
			else if(numPlayers == 3)
			{
                if (GlobalData.IsMobile && fromPl != currPlayer)
                {
                    if (currPlayer == 1)
                    {
                        // On mobile an opponent's anchor is moved under their avatar, by
                        // projecting the avatar's GUI position to the screen and then into the
                        // world at depth 3.
                        Transform trAva = (fromPl == 2)? _gGUI.trAva_03 : _gGUI.trAva_04;
                        Vector3 posAva = _cameraGui2D.WorldToScreenPoint(trAva.position);
                        Vector3 posPl = _camera.ScreenToWorldPoint(new Vector3(posAva.x, posAva.y, 3.0f));
                        trPos.position = new Vector3(posPl.x, posPl.y, posPl.z);
                    }
                    else if (currPlayer == 2)
                    {
                        Transform trAva = (fromPl == 1)? _gGUI.trAva_04 : _gGUI.trAva_03;
                        Vector3 posAva = _cameraGui2D.WorldToScreenPoint(trAva.position);
                        Vector3 posPl = _camera.ScreenToWorldPoint(new Vector3(posAva.x, posAva.y, 3.0f));
                        trPos.position = new Vector3(posPl.x, posPl.y, posPl.z);
                    }
                    else if (currPlayer == 3)
                    {
                        Transform trAva = (fromPl == 1)? _gGUI.trAva_03 : _gGUI.trAva_04;
                        Vector3 posAva = _cameraGui2D.WorldToScreenPoint(trAva.position);
                        Vector3 posPl = _camera.ScreenToWorldPoint(new Vector3(posAva.x, posAva.y, 3.0f));
                        trPos.position = new Vector3(posPl.x, posPl.y, posPl.z);
                    }
                }

				if(fromPl == 1)
				{
					shape._tr.localEulerAngles = new Vector3((bIsMy)?360: 0, 270.0f, 0);
					shape._tr.DORotate(new Vector3((bIsMy)?360: 180, 270.0f, 180), 0.4f).SetDelay(i * 0.3f);
					if(fromPl == currPlayer)
						shape._tr.DOLocalMove (new Vector3 (-(0.94f + i * shiftX), 0, 0), 0.3f).SetDelay(i * 0.3f);
				}
				else if(fromPl == 2)
				{
					shape._tr.localEulerAngles = new Vector3((bIsMy)?360: 0, 180.0f, 0);
					shape._tr.DORotate(new Vector3((bIsMy)?360: 180, 0.0f, 180), 0.4f).SetDelay(i * 0.3f);
					if(fromPl == currPlayer)
						shape._tr.DOLocalMove (new Vector3 (0, 0, 0.94f + i * shiftX), 0.3f).SetDelay(i * 0.3f);
				}
				else if(fromPl == 3)
				{
					shape._tr.localEulerAngles = new Vector3((bIsMy)?360: 0, 270.0f, 0);
					shape._tr.DORotate(new Vector3((bIsMy)?360: 180, 270.0f, 180), 0.4f).SetDelay(i * 0.3f);
					if(fromPl == currPlayer)
						shape._tr.DOLocalMove (new Vector3 ( 0.94f + i * shiftX, 0, 0), 0.3f).SetDelay(i * 0.3f);
				}
			}
            else if(numPlayers == 4 && currPlayer == 1)
            {
                if (GlobalData.IsMobile && fromPl != currPlayer)
                {
                    Transform trAva = (fromPl == 2)? _gGUI.trAva_03 : ((fromPl == 3)? _gGUI.trAva_02 : _gGUI.trAva_04);
                    Vector3 posAva = _cameraGui2D.WorldToScreenPoint(trAva.position);
                    Vector3 posPl = _camera.ScreenToWorldPoint(new Vector3(posAva.x, posAva.y, 3.0f));
                    trPos.position = new Vector3(posPl.x, posPl.y, posPl.z);

                }
                if (fromPl == 1)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 270.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 270.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(-(0.94f + i * shiftX), 0, 0), 0.3f).SetDelay(i * 0.3f);
                }
                else if (fromPl == 2)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 180.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 0.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(0, 0, 0.94f + i * shiftX), 0.3f).SetDelay(i * 0.3f);
                }
                else if (fromPl == 3)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 270.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 270.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(0.94f + i * shiftX, 0, 0), 0.3f).SetDelay(i * 0.3f);
                }
                else if (fromPl == 4)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 180.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 0.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(0, 0, 0.94f + -(0.94f + i * shiftX)), 0.3f).SetDelay(i * 0.3f);
                }
            }
            else if(numPlayers == 4 && currPlayer == 2)
            {
                if (GlobalData.IsMobile && fromPl != currPlayer)
                {
                    Transform trAva = (fromPl == 1)? _gGUI.trAva_02 : ((fromPl == 2)? _gGUI.trAva_03 : _gGUI.trAva_04);
                    Vector3 posAva = _cameraGui2D.WorldToScreenPoint(trAva.position);
                    Vector3 posPl = _camera.ScreenToWorldPoint(new Vector3(posAva.x, posAva.y, 3.0f));
                    trPos.position = new Vector3(posPl.x, posPl.y, posPl.z);

                }
                if (fromPl == 1)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 270.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 270.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(-(0.94f + i * shiftX), 0, 0), 0.3f).SetDelay(i * 0.3f);
                }
                else if (fromPl == 2)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 180.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 0.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(0, 0, 0.94f + i * shiftX), 0.3f).SetDelay(i * 0.3f);
                }
                else if (fromPl == 3)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 270.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 270.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(0.94f + i * shiftX, 0, 0), 0.3f).SetDelay(i * 0.3f);
                }
                else if (fromPl == 4)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 180.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 0.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(0, 0, 0.94f + -(0.94f + i * shiftX)), 0.3f).SetDelay(i * 0.3f);
                }
            }
            else if(numPlayers == 4 && currPlayer == 3)
            {
                if (GlobalData.IsMobile && fromPl != currPlayer)
                {
                    Transform trAva = (fromPl == 1)? _gGUI.trAva_02 : ((fromPl == 2)? _gGUI.trAva_04 : _gGUI.trAva_03);
                    Vector3 posAva = _cameraGui2D.WorldToScreenPoint(trAva.position);
                    Vector3 posPl = _camera.ScreenToWorldPoint(new Vector3(posAva.x, posAva.y, 3.0f));
                    trPos.position = new Vector3(posPl.x, posPl.y, posPl.z);

                }
                if (fromPl == 1)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 270.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 270.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(-(0.94f + i * shiftX), 0, 0), 0.3f).SetDelay(i * 0.3f);
                }
                else if (fromPl == 2)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 180.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 0.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(0, 0, 0.94f + i * shiftX), 0.3f).SetDelay(i * 0.3f);
                }
                else if (fromPl == 3)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 270.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 270.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(0.94f + i * shiftX, 0, 0), 0.3f).SetDelay(i * 0.3f);
                }
                else if (fromPl == 4)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 180.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 0.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(0, 0, 0.94f + -(0.94f + i * shiftX)), 0.3f).SetDelay(i * 0.3f);
                }
            }
            else if(numPlayers == 4 && currPlayer == 4)
            {
                if (GlobalData.IsMobile && fromPl != currPlayer)
                {
                    Transform trAva = (fromPl == 1)? _gGUI.trAva_03 : (fromPl == 2) ? _gGUI.trAva_02 : _gGUI.trAva_04;
                    Vector3 posAva = _cameraGui2D.WorldToScreenPoint(trAva.position);
                    Vector3 posPl = _camera.ScreenToWorldPoint(new Vector3(posAva.x, posAva.y, 3.0f));
                    trPos.position = new Vector3(posPl.x, posPl.y, posPl.z);

                }
                if (fromPl == 1)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 270.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 270.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(-(0.94f + i * shiftX), 0, 0), 0.3f).SetDelay(i * 0.3f);
                }
                else if (fromPl == 2)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 270.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 270.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(0.94f + i * shiftX, 0, 0), 0.3f).SetDelay(i * 0.3f);
                }
                else if (fromPl == 3)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 180.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 0.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(0, 0, 0.94f + i * shiftX), 0.3f).SetDelay(i * 0.3f);
                }
                else if (fromPl == 4)
                {
                    shape._tr.localEulerAngles = new Vector3((bIsMy) ? 360 : 0, 180.0f, 0);
                    shape._tr.DORotate(new Vector3((bIsMy) ? 360 : 180, 0.0f, 180), 0.4f).SetDelay(i * 0.3f);
                    if (fromPl == currPlayer)
                        shape._tr.DOLocalMove(new Vector3(0, 0, 0.94f + -(0.94f + i * shiftX)), 0.3f).SetDelay(i * 0.3f);
                }

            }
		}

		// start fishka
		if(bIsMy && _myGoing)
		{
			GlobalData.DOMINO_TYPE dType = StringToDomino(firstFishka);
            if(_mManager != null)
            {
                _mManager.AddLogs("start fishka: " + dType);
            }
            else
            {
                Debug.Log("start fishka: " + dType);
            }
			// "n_a" and other unrecognised strings give No, which lets any tile open the round.
			if(dType == GlobalData.DOMINO_TYPE.No)
			{
				_diceFirstStep = null;
			}
			else
			{
				// If several tiles match, the last one wins.
				foreach(Shape shape in shapes.Where(shape => dType == shape._dominoType))
				{
					_diceFirstStep = shape;
				}
			}
		}

		if(isGuest)
		{
			currPlayer = -1;
		}

		// to music
		if(SoundManager.Instance != null)
        {
			SoundManager.Instance.PlaySound(_gGUI.clips[10]);
        }

		// Waits for the staggered rotations and slides to finish before lining up the rack, then
		// again before giving clicks back.
		yield return new WaitForSeconds(1.9f);
		SortDices(fromPl);

		yield return new WaitForSeconds(1.9f);
		GlobalData.game_3d_click = true;
		yield return null;
	}

	private Shape GetDiceFromMarcket(GlobalData.DOMINO_TYPE needType, int toPl)
	{
		string needStr = needType.ToString().Remove(0,1);
		
		bool bMarket = true;
		Transform trNew = _posMarket.FindChild(needStr);
		
		if(trNew == null)
		{
			bMarket = false;
			trNew = _pos01Pl.FindChild(needStr);
			if(trNew == null)
			{
				trNew = _pos02Pl.FindChild(needStr);
			}
			// Seats 3 and 4 are only searched when they are in play.
			if(trNew == null && numPlayers > 2)
			{
				trNew = _pos03Pl.FindChild(needStr);
			}
			if(trNew == null && numPlayers > 3)
			{
				trNew = _pos04Pl.FindChild(needStr);
			}

			if(trNew == null)
			{
				string strLog = "Error: cann't find: "+ needStr;
				_mManager.AddLogs(strLog);
				Debug.Log(strLog);
				return null;
			}
		}

		Shape sExit = trNew.gameObject.GetComponent<Shape>();
		if(_diceFromMarket != null)
		{
			Swapping(_diceFromMarket, sExit);
			_diceFromMarket = null;
		}
		else if(!bMarket)
		{
			Shape[] shapesMark = _posMarket.GetComponentsInChildren<Shape>();
			// Resyncs the shown count with the real market size.
			numMarketCheckers = shapesMark.Length;
            Debug.Log("numMarketCheckers=" + numMarketCheckers);
            Swapping(shapesMark[0], sExit);
			shapesMark = null;
		}
		
		return sExit;
	}

	/// <summary>
	/// Puts the tile of needType into from's place and returns it. If the tile is not found, or
	/// from already is that tile, from is returned unchanged. For example, with from as the first
	/// market tile and _12 lying in seat 2's rack, the two swap, and the returned tile now sits in
	/// the market slot.
	/// </summary>
	private Shape SwapDice(Shape from, GlobalData.DOMINO_TYPE needType)
	{
		string needStr = needType.ToString().Remove(0,1);
		
		Transform trNew = _posMarket.FindChild(needStr);
		
		if(trNew == null)
		{
			trNew = _pos01Pl.FindChild(needStr);
		}
		
		if(trNew == null)
		{
			trNew = _pos02Pl.FindChild(needStr);
		}
		
		if(trNew == null && numPlayers > 2)
		{
			trNew = _pos03Pl.FindChild(needStr);
		}
		
		if(trNew == null && numPlayers > 3)
		{
			trNew = _pos04Pl.FindChild(needStr);
		}

      
		if(trNew == null)
		{
			return from;
		}

		Shape sExit = trNew.gameObject.GetComponent<Shape>();
		
		if(sExit._dominoType == from._dominoType)
		{
			return from;
		}

		Swapping(from, sExit);
		return sExit;
	}

	private Shape GetBolvanka(Transform from)
	{
		Shape bol = null;
		Shape[] shapes = from.GetComponentsInChildren<Shape>();
		if(shapes != null)
		{
			for(int s = shapes.Length-1; s > -1; s--)
			{
				Shape sh = shapes[s];
				if(sh.bBolvanka)
				{
					bol = sh;
					break;
				}
			}
		}
		shapes = null;
		return bol;
	}

	/// <summary>
	/// Exchanges the parent, local position, rotation, scale, bShow and playerID of two tiles, so
	/// each takes the other's place and owner in the scene. A null argument is logged and nothing
	/// changes.
	/// </summary>
	private void Swapping(Shape from, Shape to)
	{
		if(from == null || to == null)
		{
			string strError = "error in Swapping: "+((from == null)? "from=null" : "to=null");
			_mManager.AddLogs(strError);
			Debug.Log(strError);
			return;
		}

		Transform parFrom = from._tr.parent;
		Vector3 posFrom = from._tr.localPosition;
		Vector3 rotFrom = from._tr.localEulerAngles;
		Vector3 scaleFrom = from._tr.localScale;
		bool bShowFrom = from.bShow;

		// Parent is set before the local values, so that those values are read in the new parent's
		// space.
		from._tr.parent = to._tr.parent;
		from._tr.localPosition = to._tr.localPosition;
		from._tr.localEulerAngles = to._tr.localEulerAngles;
		from._tr.localScale = to._tr.localScale;
		from.bShow = to.bShow;
		
		to._tr.parent = parFrom;
		to._tr.localPosition = posFrom;
		to._tr.localEulerAngles = rotFrom;
		to._tr.localScale = scaleFrom;
		to.bShow = bShowFrom;

		int iPl = from.playerID;
		from.playerID = to.playerID;
		to.playerID = iPl;
	}

	/// <summary>
	/// Replaces the copy of the last played tile next to a seat. The body mesh is cloned under the
	/// seat's "last" marker and named "body" so that ClearLastSteps can find it later. Seat numbers
	/// other than 1, 3 and 4 map to anchor 2.
	/// </summary>
	private void ShowLastStep(Shape fishka, int fromPl)
	{
		ClearLastSteps();
		Transform trPl = (fromPl == 1)? _pos01Pl : _pos02Pl;
		if(fromPl == 3) trPl = _pos03Pl;
		if(fromPl == 4) trPl = _pos04Pl;
		Transform trLast = trPl.FindChild("last");
		GameObject newFish = Instantiate(fishka.trBody.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
		if(newFish != null)
		{
			newFish.name = "body";
			newFish.GetComponent<Renderer>().sharedMaterial = matNormal;
			newFish.transform.parent = trLast;
			newFish.transform.localPosition = vZero;
			newFish.transform.localEulerAngles = new Vector3(-90, 90, 0);

			if(GlobalData.IsMobile)
				newFish.transform.localScale = vOne;
		}
	}

	/// <summary>
	/// Destroys the last-played-tile copy beside every seat in play.
	/// </summary>
	private void ClearLastSteps()
	{
		Transform[] trs = new Transform[numPlayers];
		trs[0] = _pos01Pl;
		trs[1] = _pos02Pl;
		if(numPlayers > 2)  trs[2] = _pos03Pl;
		if(numPlayers == 4)  trs[3] = _pos04Pl;
		
		foreach(Transform trP in trs)
		{
			Transform trLast = trP.FindChild("last");
			Transform trBody = trLast.FindChild("body");
			if(trBody != null)
			{
				Destroy(trBody.gameObject);
			}
		}
		
	}

	/// <summary>
	/// Handles board input in two phases. First, a click on the local turn sends the selected tile
	/// once a side is known. Then a hover check every 0.1 s (on mobile only while pressing)
	/// highlights a tile from the local rack and shows which ends it fits. Nothing runs while
	/// clicks are off or a step is animating.
	/// </summary>
	public override void GameLateUpdate()
	{
		if(!GlobalData.game_3d_click || waitingStep)
		{
			return;
		}

		bool bPointer = Input.GetButton("Fire1");

		if(bPointer && _myGoing && Time.time > _timerClick)
		{
			Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
			if(Physics.Raycast(ray, out _hInfo, 150.0f))
			{
				Shape shape = _hInfo.collider.gameObject.GetComponent<Shape>();
				// When the tile fits both ends, the ray must hit a track collider named track1 or
				// track2 to choose a side; any other hit keeps the current choice.
				if(_seltDice != null && shape == null && _bTracksEffect) // left right conditions
				{
					_iTrack = (_hInfo.collider.gameObject.name == "track1")? 1 : ((_hInfo.collider.gameObject.name == "track2")? 2 : _iTrack);
				}

				// A send happens once a side is chosen, or the tile fits only one end (already set
				// by the hover), or the chain is empty (side 0).
				if(_seltDice != null && (_iTrack > 0 || !_bTracksEffect || _numLeft == -1))
				{
					if(_mManager == null)
					{
						// Without a manager the move is applied locally, and the next turn is
						// checked at once.
						PutDiceToPath(_seltDice, currPlayer, _iTrack, true);
						FindingHod();
					}
					else
					{
						StartCoroutine(MakeStep(_seltDice, _iTrack));
						_myGoing = false;
					}
					_timerClick = Time.time + 1.0f;
					_nextTimerHit = Time.time + 0.1f;
					return;
				}
			}
		}

		bool checkHover = false;
		if(GlobalData.IsMobile && Time.time > _nextTimerHit && bPointer)
		{
			checkHover = true;
		}
		else if(!GlobalData.IsMobile && Time.time > _nextTimerHit)
		{
			checkHover = true;
		}

        if (checkHover && _myGoing)
		{
			_nextTimerHit = Time.time + 0.1f;
			Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
			if(Physics.Raycast(ray, out _hInfo, 150.0f))
			{
				Shape shape = _hInfo.collider.gameObject.GetComponent<Shape>();
				// Only tiles in the local rack react; chain tiles have playerID 0 and other seats'
				// tiles have their own seat number.
				if(shape != null && shape.playerID == currPlayer)
				{
					if(_seltDice == null || _seltDice._dominoType != shape._dominoType)
					{
						CancelSelection();
						_iTrack = 0;

						if(_numLeft == -1)
						{
							// On an empty chain, only the required opening tile can be selected,
							// or any tile when none is required.
							if(_diceFirstStep == null || shape._dominoType == _diceFirstStep._dominoType || _diceFirstStep == null)
							{
								SelectColorDice(shape);
								_track1.FindChild("effects").gameObject.SetActive(true);
								_track2.FindChild("effects").gameObject.SetActive(true);
							}
							else
							{
								_track1.FindChild("effects").gameObject.SetActive(false);
								_track2.FindChild("effects").gameObject.SetActive(false);
							}
						}
						else
						{
							int n1 = shape.DominoTypeToInt(GlobalData.DOMINO_SIDE.left);
							int n2 = shape.DominoTypeToInt(GlobalData.DOMINO_SIDE.right);
							// A tile fits an end if either half equals that end's open value. With
							// ends 3 and 5, tile 3_5 fits both, 3_6 fits only the left, and 2_4
							// fits neither, so it stays unselected.
							bool bToLeft = (n1 == _numLeft || n2 == _numLeft)? true : false;
							bool bToRight = (n1 == _numRight || n2 == _numRight)? true : false;

							// A tile that fits both ends slides out of the rack along the seat's
							// axis; _iTrack ends at 0, so the click phase waits for a track to be
							// hit.
							if(bToLeft && bToRight)
							{
								_track1.FindChild("effects").gameObject.SetActive(true);
								_track2.FindChild("effects").gameObject.SetActive(true);
								if(numPlayers == 2)
								{
									if(currPlayer == 1)
			  						{
										SelectDice ('z', -1.0f, shape);
										_iTrack = 1;
									} 
									else if(currPlayer == 2)
									{
										SelectDice ('z', 1.0f, shape);
										_iTrack = 2;
									}
								}
								else
								{
			  						if(currPlayer == 1)
			  						{
										SelectDice ('z', -1.0f, shape);
										_iTrack = 1;
									} 
									else if(currPlayer == 2)
									{
										SelectDice ('x', -1.0f, shape);
										_iTrack = 2;
									} 
									else if(currPlayer == 3)
									{
										SelectDice ('z', 1.0f, shape);
										_iTrack = 1;
									} 
									else if(currPlayer == 4)
									{
										SelectDice ('x', 1.0f, shape);
										_iTrack = 2;
									}
								}

								_bTracksEffect = true;
								_iTrack = 0;
							}
							else if(bToLeft)
							{
								SelectColorDice(shape);
								_iTrack = 1;
								_track1.FindChild("effects").gameObject.SetActive(true);
								_track2.FindChild("effects").gameObject.SetActive(false);
							}
							else if(bToRight)
							{
								SelectColorDice(shape);
								_iTrack = 2;
								_track1.FindChild("effects").gameObject.SetActive(false);
								_track2.FindChild("effects").gameObject.SetActive(true);
							}
                            else
                            {
                                _track1.FindChild("effects").gameObject.SetActive(false);
                                _track2.FindChild("effects").gameObject.SetActive(false);
                            }


						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Tweens the tile's local x or z to pos over 0.2 s; pos 0 slides it back into the row. The
	/// first call of a selection also highlights the tile.
	/// </summary>
	private void SelectDice(char cDir, float pos, Shape shape)
	{
		if(cDir == 'x')
		{
			shape._tr.DOLocalMove(new Vector3(pos, shape._tr.localPosition.y, shape._tr.localPosition.z), 0.2f);
		}
		else if(cDir == 'z')
		{
			shape._tr.DOLocalMove(new Vector3(shape._tr.localPosition.x, shape._tr.localPosition.y, pos), 0.2f);
		}

		if(!_bSelAndShift)
		{
			_bSelAndShift = true;
			SelectColorDice(shape);
		}
	}

	/// <summary>
	/// Makes the tile the selection and greys it; the shared material is swapped, not edited.
	/// </summary>
	private void SelectColorDice(Shape shape)
	{
		_seltDice = shape;
		_seltDice.trBody.GetComponent<Renderer>().sharedMaterial = matGray;
	}

	/// <summary>
	/// Undoes a selection: it slides the tile back on the axis the hover logic used, hides both
	/// track effects if they were shown for a two-way fit, restores the material and clears the
	/// selection. With no selection it does nothing.
	/// </summary>
	private void CancelSelection()
	{
		if(_seltDice == null)
		{
			return;
		}

		if(_bSelAndShift)
		{
			if(numPlayers == 2)
			{
				SelectDice ('z', 0.0f, _seltDice);
			}
			else if(currPlayer == 1)
			{
				SelectDice ('z', 0.0f, _seltDice);
			}
			else if(currPlayer == 2)
			{
				SelectDice ('x', 0.0f, _seltDice);
			}
			else if(currPlayer == 3)
			{
				SelectDice ('z', 0.0f, _seltDice);
			}
			else if(currPlayer == 4)
			{
				SelectDice ('x', 0.0f, _seltDice);
			}

			_bSelAndShift = false;
		}

		if(_bTracksEffect)
		{
			_track1.FindChild("effects").gameObject.SetActive(false);
			_track2.FindChild("effects").gameObject.SetActive(false);
			_bTracksEffect = false;
		}

		_seltDice.trBody.GetComponent<Renderer>().sharedMaterial = matNormal;
		_seltDice = null;


	}

	/// <summary>
	/// Moves the local rack 3 units along the seat's axis so that long hands can be browsed; iRev
	/// flips the direction for seats viewed from the other side. _numShifts may reach ±2; a step
	/// beyond that is refused only when it continues the last direction. With _numShifts 2, another
	/// left-to-right step gives 3 and is ignored, while a right-to-left step goes back to 1.
	/// </summary>
	public void ScrollingMyFishkas(bool bLeftToRight)
	{
		Transform trPos = (currPlayer == 1)? _pos01Pl : (currPlayer == 2)? _pos02Pl : (currPlayer == 3)? _pos03Pl: _pos04Pl;
		char cAxis = 'x';
		int iRev = 1;
		if(numPlayers == 2)
		{
			if(currPlayer == 1)
			{
				cAxis = 'x';
				iRev = 1;
			}
			else if(currPlayer == 2)
			{
				cAxis = 'x';
				iRev = -1;
			}
		}
		else
		{
			if(currPlayer == 1)
			{
				cAxis = 'x';
				iRev = 1;
			}
			else if(currPlayer == 2)
			{
				cAxis = 'z';
				iRev = -1;
			}
			else if(currPlayer == 3)
			{
				cAxis = 'x';
				iRev = -1;
			}
			else if(currPlayer == 4)
			{
				cAxis = 'z';
				iRev = 1;
			}
		}
		int shift = _numShifts + ((bLeftToRight)?1 : -1); 
		sbyte newDir = (sbyte)((bLeftToRight)?1 : -1); 
		// shift*shift < 9 allows shift values from -2 to 2.
		bool bCanDo = (shift*shift < 9)? true : false;

		if(!bCanDo && newDir == _shiftDir)
		{
			return;
		}

		_numShifts = shift;
		_shiftDir = newDir;

		float x = trPos.position.x + ((bLeftToRight)? -3 : 3)*iRev;
		float z = trPos.position.z + ((bLeftToRight)? -3 : 3)*iRev;
		if(cAxis == 'x')
		{
			trPos.DOMove (new Vector3 (x, trPos.position.y, trPos.position.z), 0.2f);
		}
		else if(cAxis == 'z')
		{
			trPos.DOMove (new Vector3 (trPos.position.x, trPos.position.y, z), 0.2f);
		}

	}

	/// <summary>
	/// Moves the local rack back to its saved position and hides the arrows. It does nothing when
	/// the rack was not scrolled or no arrows exist, which is the case on desktop.
	/// </summary>
	private void ScrollingSkip()
	{
		if(_numShifts == 0 || _trArrowL == null)
		{
			return;
		}
		_shiftDir = 0;
		_numShifts = 0;
		Transform trPos = (currPlayer == 1)? _pos01Pl : (currPlayer == 2)? _pos02Pl : (currPlayer == 3)? _pos03Pl : _pos04Pl;
		trPos.DOMove (_savePlPos, 0.2f);
		_trArrowL.gameObject.SetActive(false);
		_trArrowR.gameObject.SetActive(false);
	}

	/// <summary>
	/// Has every other seat draw from the market, 1 tile each with 2 players or 5 otherwise, with
	/// each seat starting 1.5 s after the previous one.
	/// </summary>
	private void PlayersGetDices()
	{
		// find players and takeDices
		for(int i = 0; i < numPlayers; i++)
		{
			int f = i + 1;
			if(f != currPlayer)
			{
				int n = (numPlayers == 2)? 1 : 5;
				StartCoroutine(TakeDicesPlayer(0.2f + i*1.5f, f, n));
			}
		}
	}

	/// <summary>
	/// Completion callback of TakeDice's rotation; it releases the step wait and hides both track
	/// effects.
	/// </summary>
	private void OnCompleteMoving()
	{
		waitingStep = false; 
		_track1.FindChild("effects").gameObject.SetActive(false);
		_track2.FindChild("effects").gameObject.SetActive(false);
	}

    /// <summary>
    /// Completion callback of a live placement. It releases the step wait, clears the selection
    /// look, re-sorts the mover's rack and, when asked, shows the placed tile as that seat's last
    /// move.
    /// </summary>
    private void CompleteMoving(Shape newShape, int fromPl, bool bLastStep)
    {
        waitingStep = false;
        _track1.FindChild("effects").gameObject.SetActive(false);
        _track2.FindChild("effects").gameObject.SetActive(false);
        newShape.trBody.GetComponent<Renderer>().sharedMaterial = matNormal;
        _seltDice = null;
        _bSelAndShift = false;
        SortDices(fromPl);
        if (bLastStep)
        {
            ShowLastStep(newShape, fromPl);
        }
    }

	/// <summary>
	/// Moves a tile into the chain. An empty chain makes it the opening tile at the centre and puts
	/// the tracks on either side. Otherwise it goes to the chosen track's marker, turned so its
	/// matching half meets the open end; the new open value is stored and the marker moves on. The
	/// chain runs out, turns at a corner, runs back, turns again and runs out once more. fromPl of
	/// 0 or less (rebuilding) starts no completion callback.
	/// </summary>
	private void PutDiceToPath(Shape newShape, int fromPl, int iTrack, bool bLastStep)
	{
		Vector3 v = vZero;

		// Turn threshold for how far an arm may run from the centre: 9 on mobile with 2 players, 8
		// on other mobile games, 7 on desktop. Stage 0 on desktop with 2 players adds 1 more.
		float r = (GlobalData.IsMobile && numPlayers == 2)? 9.0f : ((GlobalData.IsMobile)? 8 : 7);

        // Seat 0 marks a chain tile, so hover checks and rack counts ignore it.
        newShape.playerID = 0;
		newShape._tr.parent = _posCenter;
		newShape._tr.localEulerAngles = vZero;
		newShape._tr.DOScale(vOne, 0.25f).SetDelay(0.18f);

		if(_numLeft == -1)
		{
			// A double lies across the line with both ends equal. For any other tile, the left end
			// takes the right half's value and the right end the left half's.
			bool bSame = newShape.IsDiceSame();
			if(bSame)
			{
				newShape._tr.DOLocalRotate(new Vector3(180, 90, 0), 0.25f);
				_numLeft = newShape.DominoTypeToInt(GlobalData.DOMINO_SIDE.left);
				_numRight = newShape.DominoTypeToInt(GlobalData.DOMINO_SIDE.right);
			}
			else
			{
				newShape._tr.DOLocalRotate(new Vector3(180, 180, 0), 0.25f);
				_numLeft = newShape.DominoTypeToInt(GlobalData.DOMINO_SIDE.right);
				_numRight = newShape.DominoTypeToInt(GlobalData.DOMINO_SIDE.left);
			}

			if(fromPl > 0)
			{
				newShape._tr.DOLocalMove(v, 0.25f).OnComplete(() => {
                    CompleteMoving(newShape, fromPl, bLastStep);
				});
			}
			else
			{
				newShape._tr.DOLocalMove(v, 0.25f);
			}
			
			_lastLeft = newShape;
			_lastRight = newShape;
			_lastLeft._dominoPos = (bSame)? Shape.ShapePos.Vertical : Shape.ShapePos.Horiz;
			_lastRight._dominoPos = (bSame)? Shape.ShapePos.Vertical : Shape.ShapePos.Horiz;

			// The tracks start one half-length from the centre: 1.4 beside a double, 1.9 beside a
			// regular tile.
			_track1.localPosition = new Vector3((bSame)? vertDice : horDice , 0.0f, 0.0f);
			_track1.localEulerAngles = new Vector3(0.0f, 90, 0.0f);
			_track2.localPosition = new Vector3((bSame)? -vertDice : -horDice, 0.0f, 0.0f);
			_track2.localEulerAngles = new Vector3(0.0f, 90, 0.0f);
			if(SoundManager.Instance != null)
				SoundManager.Instance.PlaySound(_gGUI.clips[11]);
		}
		else
		{
			bool bSame = newShape.IsDiceSame();
			v = (iTrack == 1)? _track1.localPosition : _track2.localPosition;

			int n1 = newShape.DominoTypeToInt(GlobalData.DOMINO_SIDE.left);
			int n2 = newShape.DominoTypeToInt(GlobalData.DOMINO_SIDE.right);
			int rev = 0;
			if(iTrack == 1)
			{
				// Stage 0 runs along +x. Suppose the opening tile is not a double, so the marker
				// starts at 1.9. On desktop with 3 or 4 players, three regular tiles bring the
				// marker to 3.8, 5.7 and 7.6. The third passes 7, so the marker is shifted by
				// (-1.45, 0, 1.4) to (6.15, 0, 1.4) and the next tile is placed as a corner.
				if(leftRot == 0)   
				{ 
					if(bSame)
					{
						rev = 90;
						_numLeft = n2;
                        // A double sits across the line, so it is pulled back toward the previous
                        // tile to close the gap.
                        v = new Vector3(v.x - horDice / 2.0f + 0.48f, v.y, v.z);
					}
					else if(n1 == _numLeft)
					{
						rev = -180;
						_numLeft = n2;
					}
					else if(n2 == _numLeft)
					{
						rev = 0;
						_numLeft = n1;
					}
					
					_track1.localPosition += new Vector3((bSame)? (horDice/2.0f) : (horDice), 0.0f, 0.0f);
					_track1.localEulerAngles = new Vector3(0.0f, 90, 0.0f);

					sumLeftDices = Mathf.Abs(_track1.localPosition.x);

					if(sumLeftDices > r + ((!GlobalData.IsMobile && numPlayers == 2)? 1 : 0))
					{
						if(bSame)
						{						
                            _track1.localPosition += new Vector3(-1.42f, 0.0f, 1.9f);
						}
						else
						{
							_track1.localPosition += new Vector3(-1.45f, 0.0f, 1.4f);					
						}
						_track1.localEulerAngles = new Vector3(0.0f, 0, 0.0f);

						leftRot = 1;
					}
				}
				else if(leftRot == 1)   
				{ 
					// The corner tile stands at ±90 degrees; the marker then steps back along x
					// and up by vertDice for the return run.
					if(n1 == _numLeft)
					{
						rev = 90;
						_numLeft = n2;
					}
					else if(n2 == _numLeft)
					{
						rev = -90;
						_numLeft = n1;
					}

					_track1.localPosition += new Vector3(horDice/2f - vertDice - 0.05f, 0.0f, vertDice);
					_track1.localEulerAngles = new Vector3(0.0f, 90, 0.0f);

					leftRot = 2;
					leftRotJustDo = true;
					sumLeftDices = 0.0f;

				}
				else if(leftRot == 2)   
				{
					// The shortened step right after a corner carries over only through doubles;
					// the first regular tile clears it.
					leftRotJustDo = ((leftRotJustDo && bSame)? true : false);

					if(bSame && leftRotJustDo)
					{
						rev = 0;
						_numLeft = n2;
						v = new Vector3(v.x + 0.45f, v.y, v.z);
					}
					else if(bSame)
					{
						rev = 90;
						_numLeft = n2;
						v = new Vector3(v.x + horDice / 2.0f - 0.5f, v.y, v.z);
					}
					else if(n1 == _numLeft)
					{
						rev = 0;
						_numLeft = n2;
					}
					else if(n2 == _numLeft)
					{
						rev = -180;
						_numLeft = n1;
					}
					// The threshold is tested against the distance measured after the previous
					// tile; at the corner that distance is reset to 0.
					if(sumLeftDices > r)
					{
						if(bSame)
						{
							_track1.localPosition += new Vector3(0.45f, 0.0f, 1.9f);						
						}
						else
						{
							_track1.localPosition += new Vector3(-0.45f, 0.0f, 1.4f);						
						}
						_track1.localEulerAngles = new Vector3(0.0f, 0, 0.0f);

						leftRot = 3;
					}else
					{
						// After a corner the marker moves back by horDice - 0.45 instead of a full
						// length.
						_track1.localPosition -= (leftRotJustDo)? new Vector3(horDice - 0.45f, 0.0f, 0.0f) : new Vector3((bSame)? (horDice/2.0f) : (horDice), 0.0f, 0.0f);
						_track1.localEulerAngles = new Vector3(0.0f, 90, 0.0f);
						leftRotJustDo = false;
					}

					sumLeftDices = Mathf.Abs(_track1.localPosition.x);
				
				}
				else if(leftRot == 3)   
				{ 
					if(n1 == _numLeft)
					{
						rev = 90;
						_numLeft = n2;
					}
					else if(n2 == _numLeft)
					{
						rev = -90;
						_numLeft = n1;
					}

					// Second corner; stage 4 then runs outward with no further turn.
					_track1.localPosition += new Vector3(horDice/2f - 0.55f, 0.0f, vertDice);
					_track1.localEulerAngles = new Vector3(0.0f, 90, 0.0f);

					leftRot = 4;
					leftRotJustDo = true;
				}
				else if(leftRot == 4)   
				{
					leftRotJustDo = ((leftRotJustDo && bSame)? true : false);

					if(bSame && leftRotJustDo)
					{
						rev = 0;
						_numLeft = n2;
						v = new Vector3(v.x - 0.45f, v.y, v.z);
					}
					else if(bSame)
					{
						rev = 90;
						_numLeft = n2;
						v = new Vector3(v.x - horDice / 2.0f + 0.48f, v.y, v.z);
					}
					else if(n1 == _numLeft)
					{
						rev = -180;
						_numLeft = n2;
					}
					else if(n2 == _numLeft)
					{
						rev = 0;
						_numLeft = n1;
					}

					_track1.localPosition += (leftRotJustDo)? new Vector3(horDice - 0.45f, 0.0f, 0.0f) : new Vector3((bSame)? (horDice/2.0f) : (horDice), 0.0f, 0.0f);
					_track1.localEulerAngles = new Vector3(0.0f, 90, 0.0f);
					leftRotJustDo = false;
				}

				_lastLeft = newShape;
			}
			else if(iTrack == 2)
			{
				// Track 2 mirrors track 1: its marker starts on the negative side and each offset
				// is applied with the opposite sign.
				if(rightRot == 0)   
				{ 
					if(bSame)
					{
						rev = 90;
						_numRight = n2;
						v = new Vector3(v.x + horDice / 2.0f - 0.48f, v.y, v.z);
					}
					else if(n1 == _numRight)
					{
						rev = 0;
						_numRight = n2;
					}
					else if(n2 == _numRight)
					{
						rev = -180;
						_numRight = n1;
					}
					
					_track2.localPosition -= new Vector3((bSame)? (horDice/2.0f) : (horDice), 0.0f, 0.0f);
					_track2.localEulerAngles = new Vector3(0.0f, 90, 0.0f);

					_lastRight = newShape;

					sumRightDices = Mathf.Abs(_track2.localPosition.x);
					if(sumRightDices > r  + ((!GlobalData.IsMobile && numPlayers == 2)? 1 : 0))
					{
						if(bSame)
						{
                            _track2.localPosition -= new Vector3(-1.42f, 0.0f, 1.9f);
						}
						else
						{
							_track2.localPosition -= new Vector3(-1.45f, 0.0f, 1.4f);						
						}
						_track2.localEulerAngles = new Vector3(0.0f, 0, 0.0f);

						rightRot = 1;
					}
				}
				else if(rightRot == 1)   
				{ 
					if(n1 == _numRight)
					{
						rev = -90;
						_numRight = n2;
					}
					else if(n2 == _numRight)
					{
						rev = 90;
						_numRight = n1;
					}

					_track2.localPosition -= new Vector3(horDice/2.0f - vertDice - 0.05f, 0.0f, vertDice);
					_track2.localEulerAngles = new Vector3(0.0f, 90, 0.0f);

					rightRot = 2;
					rightRotJustDo = true;
					
					sumRightDices = 0.0f;

				}

				else if(rightRot == 2)   
				{
					rightRotJustDo = ((rightRotJustDo && bSame)? true : false);
					
					if(bSame && rightRotJustDo)
					{
						rev = 0;
						_numRight = n2;
						v = new Vector3(v.x - 0.45f, v.y, v.z);
					}
					else if(bSame)
					{
						rev = 90;
						_numRight = n2;
						v = new Vector3(v.x - horDice / 2.0f + 0.5f, v.y, v.z);
					}
					else if(n1 == _numRight)
					{
						rev = -180;
						_numRight = n2;
					}
					else if(n2 == _numRight)
					{
						rev = 0;
						_numRight = n1;
					}
					
					if(sumRightDices > r)
					{
						if(bSame)
						{
							_track2.localPosition -= new Vector3(0.45f, 0.0f, 1.9f);						
						}
						else
						{
							_track2.localPosition -= new Vector3(-0.45f, 0.0f, 1.4f);						
						}
						_track2.localEulerAngles = new Vector3(0.0f, 0, 0.0f);
						
						rightRot = 3;                  
					}else
					{
						_track2.localPosition += (rightRotJustDo)? new Vector3(horDice - 0.45f, 0.0f, 0.0f) : new Vector3((bSame)? (horDice/2.0f) : (horDice), 0.0f, 0.0f);
						_track2.localEulerAngles = new Vector3(0.0f, 90, 0.0f);
						leftRotJustDo = false;
					}
					
					sumRightDices = Mathf.Abs(_track2.localPosition.x);
					
				}
				
				else if(rightRot == 3)   
				{ 
					if(n1 == _numRight)
					{
						rev = -90;
						_numRight = n2;
					}
					else if(n2 == _numRight)
					{
						rev = 90;
						_numRight = n1;
					}

					_track2.localPosition -= new Vector3(horDice/2.0f - 0.55f, 0.0f, vertDice);
					_track2.localEulerAngles = new Vector3(0.0f, 90, 0.0f);

					rightRot = 4;
					rightRotJustDo = true;
				}
				else if(rightRot == 4)   
				{
					rightRotJustDo = ((rightRotJustDo && bSame)? true : false);

					if(bSame && rightRotJustDo)
					{
						rev = 0;
						_numRight = n2;
						v = new Vector3(v.x + 0.45f, v.y, v.z);
					}
					else if(bSame)
					{
						rev = 90;
						_numRight = n2;
						v = new Vector3(v.x + horDice / 2.0f - 0.48f, v.y, v.z);
					}
					else if(n1 == _numRight)
					{
						rev = 0;
						_numRight = n2;

					}
					else if(n2 == _numRight)
					{
						rev = -180;
						_numRight = n1;
					}
					
					_track2.localPosition -= (rightRotJustDo)? new Vector3(horDice - 0.45f, 0.0f, 0.0f) : new Vector3((bSame)? (horDice/2.0f) : (horDice), 0.0f, 0.0f);
					_track2.localEulerAngles = new Vector3(0.0f, 90, 0.0f);
					rightRotJustDo = false;
				}

				_lastRight = newShape;
			}

			// The placed tile moves under the centre's "Left" or "Right" child and tweens into the
			// marker's slot over 0.25 s.
			newShape._tr.parent = (iTrack == 1)? _posCenter.FindChild("Left") : _posCenter.FindChild("Right");
			newShape._tr.DOLocalRotate(new Vector3(180, rev, 0), 0.25f);
            if (fromPl > 0)
            {
                newShape._tr.DOLocalMove(v, 0.25f).OnComplete(() =>
                {
                    CompleteMoving(newShape, fromPl, bLastStep);
                });
            }
            else
            {
                newShape._tr.DOLocalMove(v, 0.25f);
            }
			if(SoundManager.Instance != null)
				SoundManager.Instance.PlaySound(_gGUI.clips[11]);
		}
	}

	/// <summary>
	/// After delayTime, gives seat fromPl the first needDice market tiles, one every 0.2 s, from a
	/// list read once at the start.
	/// </summary>
	private IEnumerator TakeDicesPlayer(float delayTime, int fromPl, int needDice)
	{
		yield return new WaitForSeconds(delayTime);

		Shape[] shapes = _posMarket.GetComponentsInChildren<Shape>();
		
		for(int j = 0; j < needDice; j++)
		{
			yield return new WaitForSeconds(0.2f);
			TakeDice(shapes[j], fromPl);
		}
		yield return null;
	}

	/// <summary>
	/// Moves one tile into a seat's rack. It lifts the tile, shows its face if it is the local
	/// player's own hidden tile, reparents it and turns it to that seat's facing; waitingStep stays
	/// set until the 0.2 s turn ends. The rack and avatar are then re-laid straight away, so the
	/// new tile slides into place.
	/// </summary>
	private void TakeDice(Shape newShape, int fromPl)
	{
		if(newShape == null)
		{
			return;
		}

		bool bIsMy = (fromPl == currPlayer)? true : false;

		waitingStep = true; 
		
		newShape._tr.localPosition = (new Vector3(newShape._tr.localPosition.x, newShape._tr.localPosition.y + 1.0f, newShape._tr.localPosition.z));

		if(!newShape.bShow && bIsMy)
		{
			newShape._tr.DOScale(new Vector3(1.4f, 0.5f, 1.4f), 0.2f);
			newShape.ShowSlowly();
		}
		if(SoundManager.Instance != null)
			SoundManager.Instance.PlaySound(_gGUI.clips[12]);

		Transform trPos = (fromPl == 1)? _pos01Pl : _pos02Pl;
		if(fromPl == 3) trPos = _pos03Pl;
		if(fromPl == 4) trPos = _pos04Pl;

		Transform fPos = trPos;
		newShape._tr.parent = fPos;
		newShape.playerID = fromPl;

		Vector3 v3 = new Vector3();
		// Two seats use yaw 270, overridden to 90 for seat 2; the local seat 2 of a 2-player game
		// therefore ends at (360, 90, 180).
		if(numPlayers == 2)
		{
			if(fromPl == 1)
			{
				v3 = new Vector3((bIsMy)? 360 : 180, 270, 180);
			}
			else if(fromPl == 2)
			{
				v3 = new Vector3((bIsMy)? 360 : 180, 270, 180);
			}
			else if(fromPl == 3 || fromPl == 4)
			{
				v3 = new Vector3((bIsMy)? 360 : 180, 180, 180);
			}

			if(fromPl == 2)
			{
				v3 = new Vector3(v3.x, 90, v3.z);
			}
			if(fromPl == 3)
			{
				v3 = new Vector3(v3.x, 0, v3.z);
			}
		}
		else if(numPlayers == 3)
		{
			if(fromPl == 1 || fromPl == 3)
			{
				v3 = new Vector3((bIsMy)? 360 : 180, 270, 180);
			}

			if(fromPl == 3)
			{
				v3 = new Vector3(v3.x, 90, v3.z);
			}

			if(fromPl == 2)
			{
				v3 = new Vector3((bIsMy)? 360 : 180, 180, 180);
				v3 = new Vector3(v3.x, 0, v3.z);
			}
		}
		else if(numPlayers == 4)
		{
			if(fromPl == 1 || fromPl == 3)
			{
				v3 = new Vector3((bIsMy)? 360 : 180, 270, 180);
			}
			
			if(fromPl == 3)
			{
				v3 = new Vector3(v3.x, 90, v3.z);
			}
			
			if(fromPl == 2 || fromPl == 4)
			{
				v3 = new Vector3((bIsMy)? 360 : 180, 180, 180);
			}
			
			if(fromPl == 2)
			{
				v3 = new Vector3(v3.x, 0, v3.z);
			}

		}

		newShape._tr.DORotate (v3, 0.2f).OnComplete(OnCompleteMoving);

		{
			SortDices(fromPl);
			SetAvasPos(fromPl);
		}
	}
	
	
	
	
	
	/// <summary>
	/// Lines up a seat's tiles centred on its anchor. Own tiles are spaced 1.32 apart and others
	/// 0.94 (2.6 for mobile side seats). The first offset is -(count/2 * spacing) + spacing; four
	/// own tiles go to -1.32, 0, 1.32 and 2.64. Racks along the view's x use local x, and the
	/// others use world z around the anchor. On mobile, opponents' tiles collapse onto the anchor
	/// and only their count is shown.
	/// </summary>
	private void SortDices(int fromPl)
	{
		Transform fPos = (fromPl == 1)? _pos01Pl : _pos02Pl;
		if(fromPl == 3) fPos = _pos03Pl;
		if(fromPl == 4) fPos = _pos04Pl;
		Transform pos = fPos;
		
		Shape[] shapes = pos.GetComponentsInChildren<Shape>();

		if(shapes == null)
		{
			if(fromPl != currPlayer && GlobalData.IsMobile)
			{
				_gGUI.SetUserAmount(fromPl, 0);
			}
			return;
		}

		bool bIsMy = (fromPl == currPlayer && !isGuest)? true : false;
		float c = shapes.Length;
		float sh = (bIsMy)? 1.32f : 0.94f;
		if(GlobalData.IsMobile && numPlayers > 2)
		{
			if(fromPl == 2 || fromPl == 4)
			{
				sh = 2.6f;
			}
		}

		if(fromPl != currPlayer && GlobalData.IsMobile)
		{
			foreach (Shape sp in shapes)
			{
				sp._tr.DOLocalMove (new Vector3 (0.0f, 0.0f, 0.0f), 0.4f).SetDelay (0.2f);
			}

			if(_gGUI != null)
			{
				_gGUI.SetUserAmount(fromPl, shapes.Length);
			}

			return;
		}
        
		if(numPlayers == 2)
		{
			float dx = -(c/2.0f * sh) + sh;	
			foreach (Shape shape in shapes)
			{
				shape._tr.DOLocalMove (new Vector3 (dx, 0.0f, 0.0f), 0.4f).SetDelay (0.2f);
				dx = dx + sh;
			}
		}
		else
		{
			// Picks which seats lie along local x in the current view; seats not chosen are spread
			// along world z instead.
			bool bIsUs = false;
			if(currPlayer == 1 || isGuest || isPlayer)
			{
				bIsUs = (fromPl == 1 || fromPl == 3)? true : false;
			}
			else if(currPlayer == 2)
			{
				bIsUs = (fromPl == 1 || fromPl == 3)? true : false;
			}
			else if(currPlayer == 3)
			{
				bIsUs = (fromPl == 1 || fromPl == 3)? true : false;
			}
			else if(currPlayer == 4)
			{
				bIsUs = (fromPl == 1 || fromPl == 2)? true : false;
			}

			if(bIsUs)
			{
				float dx = -(c/2.0f * sh) + sh;	
				foreach (Shape shape in shapes)
				{
					shape._tr.DOLocalMove(new Vector3(dx, 0.0f, 0.0f), 0.4f).SetDelay(0.2f);
					dx = dx + sh;
				}
			}
			else
			{
				float dx = (pos.position.z - c/2.0f * sh) + sh;	
				foreach (Shape shape in shapes)
				{
					shape._tr.DOMove (new Vector3 (pos.position.x, pos.position.y, dx), 0.4f).SetDelay (0.2f);
					dx = dx + sh;
				}
			}

		}

		if(bIsMy)
		{
			StartCoroutine(CheckRotation (pos, 0.22f));
		}
	}

	private IEnumerator CheckRotation(Transform tr, float delayTime)
	{
		yield return new WaitForSeconds(delayTime);
	}

	/// <summary>
	/// Runs when the local turn starts on a non-empty chain. If no tile in the rack has a half
	/// matching either open end, the turn is passed with "n_a", and the debug game draws a market
	/// tile. On mobile it then shows the scroll arrows for 14 or more tiles, or scrolls the rack
	/// back.
	/// </summary>
	private void FindingHod()
	{
		if(currPlayer == -1)
		{
			return;
		}

		if(_numLeft == -1)
		{
			return;
		}

		//find hod
		Transform trPl = (currPlayer == 1)? _pos01Pl : (currPlayer == 2)? _pos02Pl : (currPlayer == 3)? _pos03Pl : _pos04Pl;
		Shape[] shapes = trPl.GetComponentsInChildren<Shape>();
		bool bIsFree = false;
		foreach( Shape shape in shapes)
		{
			int n1 = shape.DominoTypeToInt(GlobalData.DOMINO_SIDE.left);
			int n2 = shape.DominoTypeToInt(GlobalData.DOMINO_SIDE.right);
			if(n1 == _numLeft || n2 == _numLeft)
			{
				bIsFree = true;
				break;
			}
			else if(n1 == _numRight || n2 == _numRight)
			{
				bIsFree = true;
				break;
			}
		}

		if(!bIsFree)
		{
			// MakeStep exits at once without a manager, which is why the debug game draws locally
			// below.
			StartCoroutine(MakeStep(null, -1));
			if(_mManager == null)
			{
				Shape[] shapesMark = _posMarket.GetComponentsInChildren<Shape>();
				if(shapesMark.Length > 0)
				{
					Shape newShape = GetDiceFromMarcket(shapesMark[0]._dominoType, currPlayer);
					TakeDice(newShape, currPlayer);
					numMarketCheckers--;
					ShowNumCheckers();
				}
			}
		}

		if(_trArrowL != null)
		{
			if(shapes.Length >= 14)
			{
				_trArrowL.gameObject.SetActive(true);
				_trArrowR.gameObject.SetActive(true);
			}
			else
			{
				ScrollingSkip();
			}
		}

	}

	/// <summary>
	/// On desktop with 3 or 4 players, moves one seat's avatar next to that seat's rack for the
	/// current view. The local seat's avatar is pushed left by 45 per tile, clamped to between -372
	/// and -120, and tweened. If the anchor projects to x 100, 7 tiles give -235, while 2 tiles
	/// give -10, which is clamped to -120. Other seats' avatars jump to fixed offsets from their
	/// anchors.
	/// </summary>
	private void SetAvasPos(int toPl)
	{
		if(numPlayers == 2 || GlobalData.IsMobile)
		{
			return;
		}

		if(currPlayer == 1) 
		{
			if(toPl == 1)
			{
				Shape[] fishkas = _trs[0].GetComponentsInChildren<Shape>();
				Vector3 pos01 = GlobalData.Get2dPos (_camera, _pos01Pl.position, _cameraGui2D); 
				pos01.x = Mathf.RoundToInt(pos01.x) - 20 - fishkas.Length * 45;
				pos01.x = (pos01.x > -120)? -120 : ((pos01.x < -372)? -372 :pos01.x);
				pos01.y = Mathf.RoundToInt(pos01.y) + 18;
				pos01.z = 0.0f;
				_gGUI.trAva_01.DOLocalMove(pos01, 0.3f);
			}
			else if(toPl == 2)
			{
				Vector3 pos01 = GlobalData.Get2dPos (_camera, _pos02Pl.position, _cameraGui2D); 
				pos01.x = Mathf.RoundToInt(pos01.x) - 20;
				pos01.y = Mathf.RoundToInt(pos01.y) - 90;
				pos01.z = 0.0f;
				_gGUI.trAva_02.localPosition = pos01;
			}
			else if(toPl == 3)
			{
				Vector3 pos02 = GlobalData.Get2dPos (_camera, _pos03Pl.position, _cameraGui2D); 
				pos02.x = Mathf.RoundToInt(pos02.x) - 150;
				pos02.y = Mathf.RoundToInt(pos02.y) + 25;
				pos02.z = 0.0f;
				_gGUI.trAva_03.localPosition = pos02;
			}
			else if(toPl == 4)
			{
				Vector3 pos01 = GlobalData.Get2dPos (_camera, _pos04Pl.position, _cameraGui2D); 
				pos01.x = Mathf.RoundToInt(pos01.x) + 20;
				pos01.y = Mathf.RoundToInt(pos01.y) - 90;
				pos01.z = 0.0f;
				_gGUI.trAva_04.localPosition = pos01;
			}
		}
		else if(currPlayer == 2)
		{
			if(toPl == 2)
			{
				Shape[] fishkas = _trs[1].GetComponentsInChildren<Shape>();
				Vector3 pos01 = GlobalData.Get2dPos (_camera, _pos02Pl.position, _cameraGui2D); 
				pos01.x = Mathf.RoundToInt(pos01.x) - 20 - fishkas.Length * 45;
				pos01.x = (pos01.x > -120)? -120 : ((pos01.x < -372)? -372 :pos01.x);
				pos01.y = Mathf.RoundToInt(pos01.y) + 20;
				pos01.z = 0.0f;
				_gGUI.trAva_02.DOLocalMove(pos01, 0.3f);
			}
			else if(toPl == 1)
			{
				Vector3 pos01 = GlobalData.Get2dPos (_camera, _pos01Pl.position, _cameraGui2D); 
				pos01.x = Mathf.RoundToInt(pos01.x) + 20;
				pos01.y = Mathf.RoundToInt(pos01.y) - 90;
				pos01.z = 0.0f;
				_gGUI.trAva_01.localPosition = pos01;
			}
			else if(toPl == 3)
			{
				Vector3 pos02 = GlobalData.Get2dPos (_camera, _pos03Pl.position, _cameraGui2D); 
				pos02.x = Mathf.RoundToInt(pos02.x) - 20;
				pos02.y = Mathf.RoundToInt(pos02.y) - 90;
				pos02.z = 0.0f;
				_gGUI.trAva_03.localPosition = pos02;
			}
			else if(toPl == 4)
			{
				Vector3 pos01 = GlobalData.Get2dPos (_camera, _pos04Pl.position, _cameraGui2D); 
				pos01.x = Mathf.RoundToInt(pos01.x) - 150;
				pos01.y = Mathf.RoundToInt(pos01.y) + 20;
				pos01.z = 0.0f;
				_gGUI.trAva_04.localPosition = pos01;
			}
		}
		else if(currPlayer == 3)
		{

			if(toPl == 1)
			{
				Vector3 pos01 = GlobalData.Get2dPos (_camera, _pos01Pl.position, _cameraGui2D); 
				pos01.x = Mathf.RoundToInt(pos01.x) + 80;
				pos01.y = Mathf.RoundToInt(pos01.y) + 20;
				pos01.z = 0.0f;
				_gGUI.trAva_01.DOLocalMove(pos01, 0.3f);
			}
			else if(toPl == 2)
			{
				Vector3 pos01 = GlobalData.Get2dPos (_camera, _pos02Pl.position, _cameraGui2D); 
				pos01.x = Mathf.RoundToInt(pos01.x) + 20;
				pos01.y = Mathf.RoundToInt(pos01.y) - 90;
				pos01.z = 0.0f;
				_gGUI.trAva_02.localPosition = pos01;
			}

			if(toPl == 3)
			{
				Shape[] fishkas = _trs[2].GetComponentsInChildren<Shape>();
				Vector3 pos02 = GlobalData.Get2dPos (_camera, _pos03Pl.position, _cameraGui2D); 
				pos02.x = Mathf.RoundToInt(pos02.x) - 20 - fishkas.Length * 45;
				pos02.x = (pos02.x > -120)? -120 : ((pos02.x < -372)? -372 :pos02.x);
				pos02.y = Mathf.RoundToInt(pos02.y) + 18;
				pos02.z = 0.0f;
				_gGUI.trAva_03.DOLocalMove(pos02, 0.3f);
			}
			else if(toPl == 4)
			{
				Vector3 pos01 = GlobalData.Get2dPos (_camera, _pos04Pl.position, _cameraGui2D); 
				pos01.x = Mathf.RoundToInt(pos01.x) - 20;
				pos01.y = Mathf.RoundToInt(pos01.y) - 90;
				pos01.z = 0.0f;
				_gGUI.trAva_04.localPosition = pos01;
			}
		}
		else if(currPlayer == 4)
		{
			if(toPl == 1)
			{
				Vector3 pos01 = GlobalData.Get2dPos (_camera, _pos01Pl.position, _cameraGui2D); 
				pos01.x = Mathf.RoundToInt(pos01.x) + 20;
				pos01.y = Mathf.RoundToInt(pos01.y) - 90;
				pos01.z = 0.0f;
				_gGUI.trAva_01.localPosition = pos01;
			}
			else if(toPl == 2)
			{
				Vector3 pos01 = GlobalData.Get2dPos (_camera, _pos03Pl.position, _cameraGui2D); 
				pos01.x = Mathf.RoundToInt(pos01.x) - 120;
				pos01.y = Mathf.RoundToInt(pos01.y) + 20;
				pos01.z = 0.0f;
				_gGUI.trAva_02.DOLocalMove(pos01, 0.3f);
			}
			else if(toPl == 3)
			{
				Vector3 pos01 = GlobalData.Get2dPos (_camera, _pos02Pl.position, _cameraGui2D); 
				pos01.x = Mathf.RoundToInt(pos01.x) - 20;
				pos01.y = Mathf.RoundToInt(pos01.y) - 90;
				pos01.z = 0.0f;
				_gGUI.trAva_03.localPosition = pos01;
			}
			else if(toPl == 4)
			{
				Shape[] fishkas = _trs[3].GetComponentsInChildren<Shape>();
				Vector3 pos01 = GlobalData.Get2dPos (_camera, _pos04Pl.position, _cameraGui2D); 
				pos01.x = Mathf.RoundToInt(pos01.x) - 20 - fishkas.Length * 45;
				pos01.x = (pos01.x > -120)? -120 : ((pos01.x < -372)? -372 :pos01.x);
				pos01.y = Mathf.RoundToInt(pos01.y) + 18;
				pos01.z = 0.0f;
				_gGUI.trAva_04.DOLocalMove(pos01, 0.3f);
			}
		}
	}

	/// <summary>
	/// Maps "a_b" written in either order to the enum value named with the smaller number first, so
	/// "5_2" and "2_5" both give _25. Any other string gives No, which callers treat as an unknown
	/// or hidden tile.
	/// </summary>
	private GlobalData.DOMINO_TYPE StringToDomino(string strDise)
	{
		GlobalData.DOMINO_TYPE dominoType = GlobalData.DOMINO_TYPE.No;
		if(strDise == "0_0" )
		{
			dominoType = GlobalData.DOMINO_TYPE._00;
		}
		else if(strDise == "0_1" || strDise == "1_0")
		{
			dominoType = GlobalData.DOMINO_TYPE._01;
		}
		else if(strDise == "0_2" || strDise == "2_0")
		{
			dominoType = GlobalData.DOMINO_TYPE._02;
		}
		else if(strDise == "0_3" || strDise == "3_0")
		{
			dominoType =  GlobalData.DOMINO_TYPE._03;
		}
		else if(strDise == "0_4" || strDise == "4_0")
		{
			dominoType =  GlobalData.DOMINO_TYPE._04;
		}
		else if(strDise == "0_5" || strDise == "5_0")
		{
			dominoType =  GlobalData.DOMINO_TYPE._05;
		}
		else if(strDise == "0_6" || strDise == "6_0")
		{
			dominoType =  GlobalData.DOMINO_TYPE._06;
		}

		else if(strDise == "1_1")
		{
			dominoType =  GlobalData.DOMINO_TYPE._11;
		}
		else if(strDise == "1_2" || strDise == "2_1")
		{
			dominoType =  GlobalData.DOMINO_TYPE._12;
		}
		else if(strDise == "1_3" || strDise == "3_1")
		{
			dominoType =  GlobalData.DOMINO_TYPE._13;
		}
		else if(strDise == "1_4" || strDise == "4_1")
		{
			dominoType =  GlobalData.DOMINO_TYPE._14;
		}
		else if(strDise == "1_5" || strDise == "5_1")
		{
			dominoType =  GlobalData.DOMINO_TYPE._15;
		}
		else if(strDise == "1_6" || strDise == "6_1")
		{
			dominoType =  GlobalData.DOMINO_TYPE._16;
		}

		else if(strDise == "2_2")
		{
			dominoType =  GlobalData.DOMINO_TYPE._22;
		}
		else if(strDise == "2_3" || strDise == "3_2")
		{
			dominoType =  GlobalData.DOMINO_TYPE._23;
		}
		else if(strDise == "2_4" || strDise == "4_2")
		{
			dominoType =  GlobalData.DOMINO_TYPE._24;
		}
		else if(strDise == "2_5" || strDise == "5_2")
		{
			dominoType =  GlobalData.DOMINO_TYPE._25;
		}
		else if(strDise == "2_6" || strDise == "6_2")
		{
			dominoType =  GlobalData.DOMINO_TYPE._26;
		}

		else if(strDise == "3_3")
		{
			dominoType =  GlobalData.DOMINO_TYPE._33;
		}
		else if(strDise == "3_4" || strDise == "4_3")
		{
			dominoType =  GlobalData.DOMINO_TYPE._34;
		}
		else if(strDise == "3_5" || strDise == "5_3")
		{
			dominoType =  GlobalData.DOMINO_TYPE._35;
		}
		else if(strDise == "3_6" || strDise == "6_3")
		{
			dominoType =  GlobalData.DOMINO_TYPE._36;
		}

		else if(strDise == "4_4")
		{
			dominoType =  GlobalData.DOMINO_TYPE._44;
		}
		else if(strDise == "4_5" || strDise == "5_4")
		{
			dominoType =  GlobalData.DOMINO_TYPE._45;
		}
		else if(strDise == "4_6" || strDise == "6_4")
		{
			dominoType =  GlobalData.DOMINO_TYPE._46;
		}

		else if(strDise == "5_5")
		{
			dominoType =  GlobalData.DOMINO_TYPE._55;
		}
		else if(strDise == "5_6" || strDise == "6_5")
		{
			dominoType =  GlobalData.DOMINO_TYPE._56;
		}

		else if(strDise == "6_6")
		{
			dominoType =  GlobalData.DOMINO_TYPE._66;
		}

		return dominoType;
	}

	/// <summary>
	/// Inverse of StringToDomino that always writes the smaller number first; it is used to build
	/// the move string sent to the server. No and any other value give "No".
	/// </summary>
	private string DominoToString(GlobalData.DOMINO_TYPE dT)
	{
		string strName = "No";
		if(dT == GlobalData.DOMINO_TYPE._00)
		{
			strName = "0_0";
		}
		else if(dT == GlobalData.DOMINO_TYPE._01)
		{
			strName = "0_1";
		}
		else if(dT == GlobalData.DOMINO_TYPE._02)
		{
			strName = "0_2";
		}
		else if(dT == GlobalData.DOMINO_TYPE._03 )
		{
			strName = "0_3";
		}
		else if(dT == GlobalData.DOMINO_TYPE._04 )
		{
			strName = "0_4";
		}
		else if(dT == GlobalData.DOMINO_TYPE._05 )
		{
			strName = "0_5";
		}
		else if(dT == GlobalData.DOMINO_TYPE._06 )
		{
			strName = "0_6";
		}
		else if(dT == GlobalData.DOMINO_TYPE._11)
		{
			strName = "1_1";
		}
		else if(dT == GlobalData.DOMINO_TYPE._12)
		{
			strName = "1_2";
		}
		else if(dT == GlobalData.DOMINO_TYPE._13)
		{
			strName = "1_3";
		}
		else if(dT == GlobalData.DOMINO_TYPE._14 )
		{
			strName = "1_4";
		}
		else if(dT == GlobalData.DOMINO_TYPE._15 )
		{
			strName = "1_5";
		}
		else if(dT == GlobalData.DOMINO_TYPE._16 )
		{
			strName = "1_6";
		}
		else if(dT == GlobalData.DOMINO_TYPE._22)
		{
			strName = "2_2";
		}
		else if(dT == GlobalData.DOMINO_TYPE._23)
		{
			strName = "2_3";
		}
		else if(dT == GlobalData.DOMINO_TYPE._24 )
		{
			strName = "2_4";
		}
		else if(dT == GlobalData.DOMINO_TYPE._25 )
		{
			strName = "2_5";
		}
		else if(dT == GlobalData.DOMINO_TYPE._26 )
		{
			strName = "2_6";
		}
		else if(dT == GlobalData.DOMINO_TYPE._33)
		{
			strName = "3_3";
		}
		else if(dT == GlobalData.DOMINO_TYPE._34)
		{
			strName = "3_4";
		}
		else if(dT == GlobalData.DOMINO_TYPE._35 )
		{
			strName = "3_5";
		}
		else if(dT == GlobalData.DOMINO_TYPE._36 )
		{
			strName = "3_6";
		}
		else if(dT == GlobalData.DOMINO_TYPE._44 )
		{
			strName = "4_4";
		}
		else if(dT == GlobalData.DOMINO_TYPE._45 )
		{
			strName = "4_5";
		}
		else if(dT == GlobalData.DOMINO_TYPE._46 )
		{
			strName = "4_6";
		}
		else if(dT == GlobalData.DOMINO_TYPE._55 )
		{
			strName = "5_5";
		}
		else if(dT == GlobalData.DOMINO_TYPE._56 )
		{
			strName = "5_6";
		}
		else if(dT == GlobalData.DOMINO_TYPE._66)
		{
			strName = "6_6";
		}

		return strName;
	}
}
