/*
 * Runs a networked card table for two to four seats: it builds seat roots, a center and a deck,
 * polls a server with HTTP form posts for numbered steps, and replays each step as card animations
 * and bidding-panel changes. Start chooses an entry path from enterStatus (new player, spectator,
 * history replay or restore); each path sets the seat count and own seat, then starts a polling
 * coroutine. WaitAnswer and StepByStep feed step lines to ReadHod, which advances _lid and
 * dispatches on step codes; local clicks in GameLateUpdate leave through SendDoHod. DOTween
 * completions call EndChain, which sets bEndChain and releases waitingStep, and the coroutines
 * poll these flags so animations run one after another.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class BridgeManager :  BaseGame 
{
    /// <summary>
    /// Sent as the "api_2" field of every request this class makes.
    /// </summary>
    private const int _idGame = 13;

	/// <summary>
	/// Seat prefabs, instantiated once by StartGame. Each copy gets a "sort" child from
	/// _prefabSortCards, and LayOutCards reads its layout slots from that child.
	/// </summary>
	public GameObject _prefabPos01Player;
	public GameObject _prefabPos02Player;
	public GameObject _prefabPos03Player;
	public GameObject _prefabPos04Player;

	/// <summary>
	/// The center prefab parents the whole deck at deal time and every card played to the table.
	/// </summary>
	public GameObject _prefabPosCenter;
    public GameObject _prefabDeck;
    /// <summary>
    /// Must contain children named by hand size, each holding slots named "1".."N"; LayOutCards
    /// looks up sort/&lt;cardCount&gt;/&lt;index&gt;.
    /// </summary>
    public GameObject _prefabSortCards;
	
	/// <summary>
	/// Seat roots. GetTr returns their "all" child, which holds the hand, and their "stake" child
	/// collects won tricks.
	/// </summary>
	private Transform _pos01Pl;
	private Transform _pos02Pl;
	private Transform _pos03Pl;
	private Transform _pos04Pl;
	private Transform _posCenter;
    private Deck _deck;
	/// <summary>
	/// The bidding panel under the "panelGames" object; MarkState, OnDisableStakes and RestartGame
	/// rely on its "Stakes" button set and its "txt_1".."txt_4" row groups.
	/// </summary>
	private Transform trStakes;
	
	/// <summary>
	/// Four counter labels taken from the avatars in Start; ScaleUsersPos moves them over the stake
	/// piles and ClearGameDataEndExit blanks them.
	/// </summary>
	private UILabel[] txtCount;


    private MainManager _mManager;
	private int idMatch;

	public  int numPlayers = 2;
	public  int currPlayer = 1;
	private int numGames;
	/// <summary>
	/// The last do_wait response text; WaitAnswer skips a response identical to it.
	/// </summary>
	private string _lastStep;
	/// <summary>
	/// Id of the newest step applied. It is sent as "lid" in do_wait requests, and ReadHod drops
	/// any step whose id is not greater.
	/// </summary>
	private int _lid = -1;
	/// <summary>
	/// True until a "hod,2" step arrives; while true, a turn passing to this seat reopens the
	/// bidding panel.
	/// </summary>
	private bool _bBidding = true;
	/// <summary>
	/// The last bid string per seat, indexed by seat minus one; RestartGame empties it.
	/// </summary>
	private string[] _stakes = new string[4];

	/// <summary>
	/// The own seat root. IsMyCard compares transform names against it, not references.
	/// </summary>
	private Transform _trMyPl;

	/// <summary>
	/// Set to the own seat when a "hod,2" step names this seat, and -1 otherwise. While it is not
	/// -1, IsMyCard also accepts cards of the bolvanPl seat.
	/// </summary>
	public int numPlControl = -1;
	/// <summary>
	/// The seat named by the last "hod,5" step; RestartGame resets it to -1.
	/// </summary>
	public int bolvanPl = -1;

	/// <summary>
	/// Set when the turn reaches this seat or the server rejects a sent move, and cleared when a
	/// card is sent.
	/// </summary>
	public bool myGoing;
	/// <summary>
	/// Loop condition of WaitAnswer and SendDoHod; EndGame clears it and so stops polling.
	/// </summary>
	public bool _playing;

	/// <summary>
	/// Local offsets on _posCenter for played cards. DoStep picks one by seat count and by the
	/// card's table position relative to the viewer.
	/// </summary>
	private Vector3 v06 = new Vector3(0f, 0f, 0.6f);
	private Vector3 v9 = new Vector3(0f, 0f, 8.0f);
	private Vector3 v_47 = new Vector3(0f, 0f, -4.7f);
	private Vector3 v_68 = new Vector3(0f, 0f, -6.8f);
	private Vector3 v_496 = new Vector3(-6.4f, 0f , 1.03f);
	private Vector3 v496 = new Vector3(6.4f, 0f , 1.03f);
	private Vector3 v_751 = new Vector3(-7.51f, 0f , -0.91f);
	private Vector3 vZ1 = new Vector3(0f, 0f , 1.0f);
	

	/// <summary>
	/// The card raised by a first click; a second click on the same card plays it.
	/// </summary>
	private Card _selMyCard;
	/// <summary>
	/// The last card moved to the center by DoStep or DoStepShot. When the server answers,
	/// SendDoHod either re-lays the source hand or returns this card with TakeCardBack.
	/// </summary>
	private Card _throwCard;
	/// <summary>
	/// Set by OnStakes, so that a rejected reply reopens the bidding panel instead of taking a card
	/// back.
	/// </summary>
	private bool _bTryStakes;
	/// <summary>
	/// True when the played card came from the bolvanPl hand, so that the re-layout or return after
	/// the reply targets that seat instead of the own seat.
	/// </summary>
	private bool _cardBolvan;
	/// <summary>
	/// Animation-finished flag. Whatever starts a chained animation sets it false, and EndChain
	/// sets it true; HandingOut, ChainHandingOut and "hod,3" replays wait on it.
	/// </summary>
	private bool bEndChain = true;
	/// <summary>
	/// True while ChainHandingOut deals, so that an EndChain fired mid-deal does not release
	/// waitingStep early.
	/// </summary>
	private bool _bRestarting;
    /// <summary>
    /// Set by a start_game step. WaitAnswer then holds every later step line, checking every 0.25
    /// s, until EndChain clears it.
    /// </summary>
    private bool waitingStep;

    /// <summary>
    /// Time.time before which clicks are ignored: 0.25 s after an accepted click and 0.55 s after a
    /// card is taken back.
    /// </summary>
    private float nextTimerHit = 0.0f;
    RaycastHit hInfo = new RaycastHit();
	Camera cameraGUI2d = null;

    /// <summary>
    /// Every instantiated object; destroyed when exiting to the menu.
    /// </summary>
    public List<GameObject> _allObjects;
	/// <summary>
	/// Count of cards on the table. DoStepShot offsets each new card by it, doStake resets it, and
	/// TakeCardBack lowers it.
	/// </summary>
	private int _numCardsCenter=0;

	/// <summary>
	/// History entry. The first "|" field is "count,id1,...,idN,nextSeat"; the loop skips the count
	/// at index 0 and the trailing next seat. For "4,11,22,33,44,2" it checks ids at indexes 1..4,
	/// and the own seat defaults to 1 when no id matches. The GUI is still set up as if seat 1 were
	/// the viewer.
	/// </summary>
	private void InitAsPlayer()
	{
        string[] strGame = _strStartState.Split('|');
        string[] users = strGame[0].Split(",".ToCharArray());
        numPlayers = int.Parse(users[0]);
        currPlayer = 1;
		for(int i = 1; i < (users.Length-1); i++)
        {
            if(int.Parse(users[i]) == GlobalData.playerId)
			{
                currPlayer = i;
			}
		}

        _gGUI.SetMySelf(1, numPlayers);

		for(int i=1; i<numPlayers+1; i++)
			_gGUI.GetUserInfo(i);

		_gGUI.HideLeftAvas(numPlayers);
        SetAvasPos(1, numPlayers);
        _gGUI.InitCounts(numPlayers);
		_gGUI.ChangeTipOnExit();

        // Asks for steps from id 0 so that the whole match is fetched and replayed by StepByStep;
        // clicks stay off.
        _lid = 0;
        GlobalData.game_3d_click = false;
        StartCoroutine(ReadAllSteps());
	}

    /// <summary>
    /// Makes a single do_wait request. On success the response replaces _strStartState and is
    /// replayed; on error it is only logged and no replay starts.
    /// </summary>
    private IEnumerator ReadAllSteps()
	{
		WWWForm form = new WWWForm();
		form.AddField("api", "games");
		form.AddField("api_2", _idGame);
		form.AddField("func", "do_wait");
		form.AddField("hash", _mManager.GetHash());
        form.AddField("gid", GlobalData.game_ss_idnt);
        form.AddField("lid", _lid);
		
		WWW wwwData = new WWW(GlobalData.URL, form);
		yield return wwwData;
		if (!string.IsNullOrEmpty(wwwData.error))
		{
			Debug.Log("do_wait: " + wwwData.error);
		}
		else
		{
            _mManager.AddLogs("do_wait(0)=" + wwwData.text); 
			_strStartState = wwwData.text;
			StartCoroutine(StepByStep());
		}
		wwwData.Dispose();
	}

	/// <summary>
	/// Starts ReadHod for each newline-separated step, 1.5 s apart, with 3 s more after a
	/// start_game line to let the deal play out. ReadHod is not awaited; only these fixed delays
	/// space the steps.
	/// </summary>
	private IEnumerator StepByStep()
	{
		yield return new WaitForSeconds(1.0f);

		string[] strList = _strStartState.Split("\n".ToCharArray());
		int i = 0;
		while(i < strList.Length)
		{
            StartCoroutine(ReadHod(strList[i]));
            yield return new WaitForSeconds(1.5f);
			if(strList[i].Contains("start_game"))
			{
				yield return new WaitForSeconds(3.0f);
				bEndChain = true;
			}
			i++;
        }
	}

	/// <summary>
	/// Spectator entry point. currPlayer -1 marks "no seat", so no own hand is named and every
	/// hand stays face down until the dummy's is revealed.
	/// </summary>
	private void RunGuest()
	{
        GlobalData.game_3d_click = false;
		
		idMatch   = GlobalData.game_ss_idnt;
		currPlayer= -1; //non player
		
		_gGUI.ChangeTipOnExit();
		
		string[] strGame = _strStartState.Split("|".ToCharArray());
		string[] users = strGame[0].Split(",".ToCharArray());
		numPlayers = int.Parse(users[0]);
		
		_gGUI.SetNumPlayers(numPlayers);
		
		// The last entry of the users field is the seat whose turn it is.
		int cPl = int.Parse(users[users.Length-1]);
        SendNextPlToGUI(cPl);

		for(int i=1; i<numPlayers+1; i++)
			_gGUI.GetUserInfo(i);

        _gGUI.HideLeftAvas(numPlayers);
        SetAvasPos(1, numPlayers);

		// StartGame must run before LoadState, because LoadState takes the dealt cards from the
		// _posCenter that StartGame creates and fills.
		StartGame();
		SetViewCamera();
		
		// The scores field (index 3) is ";"-separated and is rejoined with commas for InitCounts,
		// so "10;20" becomes "10,20".
		string[] scores = strGame[3].Split(";".ToCharArray());
		string strCount = string.Empty; 
		for (int i=0; i < scores.Length; i++) 
		{
			strCount += scores[i];
			strCount += i < scores.Length-1?",":string.Empty;
		}

		_gGUI.InitCounts(numPlayers, strCount);

		StartCoroutine(LoadState(_strStartState));

		_playing = true;
		bEndChain = true;

		// Polling starts only after the snapshot load has begun, and it asks for steps newer than
		// the lid that LoadState reads.
		StartCoroutine(WaitAnswer(1.0f));
	}

	/// <summary>
	/// Rebuilds a table from a snapshot: field 2 is the lid, and field 4 is a ";" list whose entry
	/// 0 is "state,bid,nextSeat". For state "1" (bidding) the hands are entries 1..N. Otherwise
	/// entry 1 holds the table cards and the hands are entries 2..N+1.
	/// </summary>
	private IEnumerator LoadState(string strState)
	{
		string[] arraySt = strState.Split("|".ToCharArray());
		_lid = int.Parse(arraySt[2]);
		string[] strCards = arraySt[4].Split(";".ToCharArray());
		string[] strInfo = strCards[0].Split(",".ToCharArray());
		int num = strInfo[0] == "1"?1:2;//0-new,1-on stakes,2-throw cards

		// Seats are numbered from 1, while hand entries start at num.
		int numPl = 1;
		for(int i=num; i < (numPlayers+num); i++)
		{
			Transform tr = GetTr(numPl);
	        // Read again on every pass because the previous seat's cards were moved away, so the
	        // first N cards still in the center go to this seat, N being the count of its listed
	        // entries.
	        Card[] cards = _posCenter.GetComponentsInChildren<Card>();
			
			string[] cardsPl = strCards[i].Split(",".ToCharArray());
			for(int j=0; j < cardsPl.Length; j++)
			{
				cards[j].tr.parent = tr;
                cards[j].tr.localPosition = new Vector3(0, 1, 0);
                
				// Hands of other seats are shown at half scale.
				if(numPl != currPlayer)
                {
                    cards[j].tr.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                }
            }
		    cards = null;

            // Every hand is laid out after 0.5 s; only the own hand gets real faces now and is
            // flipped face up after 1.2 s.
            StartCoroutine(LayOutCardsDelay(0.5f, numPl, false));

			if(numPl == currPlayer)
			{
				SetMyCards(cardsPl, currPlayer);
				StartCoroutine(ShowMyCards(1.2f, currPlayer));
			}
			numPl++;
		}
		yield return new WaitForSeconds(1.0f);
		
		if(strInfo[0] == "1") //stakes
		{
			if(strInfo[1].Length > 0) //mark stake
			{
				int nextPl = int.Parse(strInfo[2]);
				SendNextPlToGUI(nextPl);

				// The bid belongs to the seat before the next bidder, wrapping 1 to 4: with next
				// seat 3 the mark goes to seat 2, with next seat 1 to seat 4.
				int pl = nextPl == 1?4:nextPl-1;
                MarkState(strInfo[1], pl);
			}
			// A restored seat whose turn it is to bid gets the panel (ReloadGame set myGoing).
			if(myGoing)
				StartCoroutine(ShowStakes(0f, true));
		}
		else if(strInfo[0] == "2") //throw cards
		{
            //stakes
			for(int i=1; i < (numPlayers+1); i++)
			{
				// Trick lists sit at entries 6..N+5, one per seat i, with N cards per trick. Four
				// players and eight entries give two tricks. Each trick takes the first N center
				// cards, gives them the listed identities, groups them under a temporary object
				// and sends them to seat i's stake pile.
				if(strCards[i+5].Length > 0)
				{
					string[] cardsPl = strCards[i+5].Split(",".ToCharArray());
					int numStake = cardsPl.Length/numPlayers;
                    for (int j = 0; j < numStake; j++)
					{
				        Card[] cards = _posCenter.GetComponentsInChildren<Card>();
                        GameObject go = new GameObject((num + j).ToString());
						for(int k=0; k < numPlayers; k++)
						{
							FindFrom from = FindFrom.No;
							SwappingCards(cards[k], FindCard(cardsPl[j*numPlayers + k], ref from));
							cards[k].tr.parent = go.transform;
						}
                        doStake(i, go);
                    }
				}
			}
            yield return new WaitForSeconds(1.0f);
		

		    // Entry 1 lists the cards on the table. All remaining center cards are first moved
		    // under a holder, so that the listed cards can be rebuilt from the holder and returned
		    // to the center one by one.
		    if (strCards[1].Length > 0)
		    {
                GameObject goLeft = new GameObject("left");
				
	            Card[] cards = _posCenter.GetComponentsInChildren<Card>();
				for(int i=0; i < cards.Length; i++)
				{
                    cards[i].tr.parent = goLeft.transform;
				}

                int indexLeft = 0;

                string[] strCardsOnTable = strCards[1].Split(",".ToCharArray());
                float delay = 1.06f;
                foreach (string strCard in strCardsOnTable)
                {
                    BaseGame.FindFrom findPlACard = FindFrom.No;
                    Card needCard = FindCard(strCard, ref findPlACard);

                    if (needCard != null)
                    {
                        // The holder card takes the found card's identity and is placed instantly;
                        // indexLeft moves only when a listed card is found.
                        Card card = cards[indexLeft]; //card on table
                        indexLeft++;

                        SwappingCards(card, needCard);
                        card.tr.parent = _posCenter;
		                DoStepShot(card, currPlayer);

                        delay += 0.05f;
                    }
                }
		
				// Whatever is still in the holder is also placed in the center instantly, and the
				// empty holder is then destroyed.
				cards = goLeft.transform.GetComponentsInChildren<Card>();
				for(int i=0; i < cards.Length; i++)
				{
                    DoStepShot(cards[i], currPlayer);
				}
	        
				Object.DestroyObject(goLeft);
		    }
		}
	}

	/// <summary>
	/// Restore entry for a seated player: the own seat is found by matching _mManager._myId among
	/// the ids between the count and the trailing next seat. GlobalData, GUI and scores are then
	/// set before the board is rebuilt.
	/// </summary>
	private void ReloadGame()
	{
		string[] arrStartState = _strStartState.Split("|".ToCharArray());
		string[] arrStrUsers = arrStartState[0].Split(",".ToCharArray());
		numPlayers = int.Parse(arrStrUsers[0]);
		_gGUI.SetNumPlayers(numPlayers);

		for(int i=1;i<arrStrUsers.Length-1;i++)
		{
			if(_mManager._myId == int.Parse(arrStrUsers[i]))
			{
                currPlayer = i;
				break;
			}
		}

		idMatch = GlobalData.game_ss_idnt;
		
		GlobalData.game_u = currPlayer;
		GlobalData.game_numPls = numPlayers;
			
		_gGUI.SetNumPlayers(numPlayers);
		_gGUI.SetMySelf(currPlayer, numPlayers);

		for(int i=1; i<arrStrUsers.Length-1;i++)
			_gGUI.GetUserInfo(i);

		_gGUI.HideLeftAvas(numPlayers);

		string[] scores = arrStartState[3].Split(";".ToCharArray());
		string strCount = string.Empty; 
		for (int i=0; i < scores.Length; i++) 
		{
			strCount += scores[i];
			strCount += i < scores.Length-1?",":string.Empty;
		}
		_gGUI.InitCounts(numPlayers, strCount);

		//init camera
		StartGame();
		SetViewCamera();

		// The parent of the hand transform is the seat root for currPlayer.
		Transform tr = GetTr(currPlayer);
        _trMyPl = tr.parent.transform;

		StartCoroutine(LoadState(_strStartState));

        int nextPl = int.Parse(arrStrUsers[arrStrUsers.Length-1]);
        SendNextPlToGUI(nextPl);
		
		// LoadState reads myGoing only after its first one-second wait, so setting it here, after
		// that coroutine starts, still reopens the bid panel on a restored turn.
		if(currPlayer == nextPl)
			myGoing = true;

		_playing = true;//must be on else not wait results
		bEndChain = true;
        GlobalData.game_3d_click = true;

        enterStatus = ENTER_STATUS.Player;
		StartCoroutine(WaitAnswer(1.0f));
	}

	/// <summary>
	/// Player entry: after waitTime an "init" request returns "seat;matchId;numPlayers". A response
	/// of three characters or fewer is ignored, and no polling starts.
	/// </summary>
	private IEnumerator InitGameData(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);

		WWWForm form = new WWWForm();
		form.AddField("api", "games");
		form.AddField("api_2", _idGame);
		form.AddField("func", "init");
		form.AddField("hash", _mManager.GetHash());
		
		WWW wwwData = new WWW(GlobalData.URL, form);
		yield return wwwData;
		if (!string.IsNullOrEmpty(wwwData.error))
		{
			_mManager.AddLogs("init: " + wwwData.error);
		}
		else
		{
			if(wwwData.text.Length > 3)
			{
				_mManager.AddLogs("init: " + wwwData.text);
                //1-pl;105-id;2-numpl
                string[] data = wwwData.text.Split(";".ToCharArray());
				// For example, "2;105;4" gives seat 2 in match 105 with four players.
				currPlayer = int.Parse(data[0]);
                numPlayers = int.Parse(data[2]);
			    myGoing = false;
				
				idMatch = int.Parse(data[1]);
                GlobalData.game_ss_type = _idGame;
                GlobalData.game_ss_idnt = idMatch;

                GlobalData.game_u = currPlayer;
                GlobalData.game_numPls = numPlayers;
                
                GlobalData.game_3d_click = true;

                _playing = true;
				StartCoroutine(WaitAnswer(1.0f));
			    
                GameObject goGUI = GameObject.FindGameObjectWithTag("GUI");
                if(goGUI != null)
                {
                    GameGuiBase gameGUI = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
					
                    gameGUI.SetMySelf(currPlayer, numPlayers);
			        for (int i = 1; i < (numPlayers + 1); i++) 
				        gameGUI.GetUserInfo (i);

			        gameGUI.InitCounts(numPlayers);
                    gameGUI.HideLeftAvas(numPlayers);

                    StartCoroutine(InitStakes(1.0f));
                }
			}		
		}
		wwwData.Dispose();
	}

	/// <summary>
	/// Polling loop: each pass waits waitTime, asks for steps after _lid and replays each line in
	/// order. Replay waits one second per line, and longer while a deal holds waitingStep. Lines
	/// already applied are dropped by ReadHod, so a repeated step is harmless.
	/// </summary>
	private IEnumerator WaitAnswer(float waitTime)
	{
		while (_playing)
		{
	        yield return new WaitForSeconds(waitTime);
			
			WWWForm form = new WWWForm();
			form.AddField("api", "games");
			form.AddField("api_2", _idGame);
			form.AddField("func", "do_wait");
			form.AddField("hash", _mManager.GetHash());
			form.AddField("gid", idMatch);
			form.AddField("lid", _lid);
			
			WWW wwwData = new WWW(GlobalData.URL, form);
			yield return wwwData;
			if (!string.IsNullOrEmpty(wwwData.error))
			{
				_mManager.AddLogs("do_wait: " + wwwData.error);
			}
			else
			{
				// Responses of three characters or fewer are treated as "nothing new".
				if(wwwData.text.Length > 3 && wwwData.text != _lastStep)
				{
                    _lastStep = wwwData.text;
					
					_mManager.AddLogs("do_wait:" + wwwData.text);
					string[] strList = _lastStep.Split("\n".ToCharArray());
					foreach(string strData in strList)
                    {       
					    StartCoroutine(ReadHod(strData));
					    yield return new WaitForSeconds(1.0f);

                        // Holds later steps until the deal started by a start_game line finishes.
                        while(waitingStep)
                        {
                            yield return new WaitForSeconds(0.25f);
                        }
                    }
				}
			}
			wwwData.Dispose();
		}
	}

	/// <summary>
	/// Sends one move, either a bid string or a card type name, with clicks disabled meanwhile. It
	/// retries every second until the server returns a non-empty answer or _playing goes false.
	/// </summary>
	private IEnumerator SendDoHod(string strHod)
	{
		if(_mManager == null)
		    yield break;
		
        GlobalData.game_3d_click = false;
		// A transport error or an empty answer is retried; any non-empty answer ends the loop.
		while (_playing)
		{
			WWWForm form = new WWWForm();
			form.AddField("api", "games");
			form.AddField("api_2", _idGame);
			form.AddField("func", "do_hod");
			form.AddField("hash", _mManager.GetHash());
			form.AddField("gid", idMatch);
			form.AddField("hod", strHod);
			
			WWW wwwData = new WWW(GlobalData.URL, form);
			yield return wwwData;
			if (!string.IsNullOrEmpty(wwwData.error))
			{
				_mManager.AddLogs("do_hod: " + wwwData.error);
				wwwData.Dispose();
			}
			else
			{
				if(wwwData.text.Length > 0)
				{
					// On "ok", a played card's source hand is re-laid so that its gap closes; a
					// bid needs no further action.
					if(wwwData.text == "ok")
					{
						if(_throwCard != null)
						{
					        StartCoroutine(LayOutCardsDelay(0.2f ,_cardBolvan?bolvanPl:currPlayer, true));
							_throwCard = null;
						}
					}
					else
					{
						// Any other answer is a rejection: a bid reopens the panel, and a card
						// goes back to its saved place in its hand. In both cases myGoing is
						// restored so the player can act again.
						if(_bTryStakes)
						{
							_bTryStakes = false;
							StartCoroutine(ShowStakes(0f, true));
						}
						else
						{
						    StartCoroutine(TakeCardBack(_throwCard, _cardBolvan?bolvanPl:currPlayer));
						    _throwCard = null;
							_cardBolvan = false;
						}

						myGoing = true;
					}

					_mManager.AddLogs("do_hod: " + wwwData.text + " send:" + strHod);
					wwwData.Dispose();
					break;
				}
			}	
			yield return new WaitForSeconds(1.0f);
		}

        GlobalData.game_3d_click = true;
	}

	/// <summary>
	/// Applies one step line "lid;seat;action;nextSeat". Seat 0 carries table events (start_game,
	/// chet, chet_end, end_game); seats 1..N carry "hod,code,..." moves with codes 1 to 5. The turn
	/// is passed to the GUI before the step is applied.
	/// </summary>
	private IEnumerator ReadHod(string strData)
	{
		string[] arrData = strData.Split(";".ToCharArray());
		int getLid = int.Parse(arrData[0]);
		// Stale or duplicate lines stop here and change nothing, not even the turn.
		if(getLid <= _lid)
		{
			_mManager.AddLogs("!lids!: getLid=" + getLid + " _lid=" + _lid);
			yield break;
		}

		_lid = getLid;
		int numPlayer = int.Parse(arrData[1]);	
		int nextPl = int.Parse(arrData[3]);
        SendNextPlToGUI(nextPl);

		if(numPlayer == 0)
		{
			string[] arrHod = arrData[2].Split(",".ToCharArray());
			if(arrHod[0] == "start_game")
			{
                waitingStep = true;
				
                // A 0.1 s wait when numGames is 0 or isPlayer is set, otherwise 3 s, which leaves
                // the finished deal on screen first. waitingStep is set beforehand so that
                // WaitAnswer holds later lines during the wait and the deal.
                yield return new WaitForSeconds(numGames == 0 || isPlayer ? 0.1f : 3.0f);

                RestartGame(nextPl, arrData[2]);
				yield break;
			}
			else if(arrHod[0] == "chet" || arrHod[0] == "chet_end")
			{
				// Joins the fields after the code with commas: "chet,3,5" gives "3,5".
				string strCount = string.Empty;
				for(int i=1; i<arrHod.Length; i++)
				{
					strCount += arrHod[i];
                    strCount += i < arrHod.Length - 1 ? "," : string.Empty;
					
				}
				if(arrHod[0] == "chet")
					SendToGuiChet(strCount, true);
                else
                    _gGUI.GameStatusCounts(strCount);
			}
			else if(arrHod[0] == "end_game")
			{
				// Field 1 is the result and fields 2 onward are prizes for seats 1, 2 and so on.
				// The early return skips the turn check at the end of the method.
				int result = int.Parse(arrHod[1]);
				_gGUI.GameStatusShow(result);

				for(int i=2;i<arrHod.Length;i++)
				{
					_gGUI.PrizesSet(i-1,numPlayers,arrHod[i]);
				}

                yield break;
			}
		}
		else
		{
			string[] arrHod = arrData[2].Split(",".ToCharArray());
			if(arrHod[0] == "hod" && arrHod[1] == "1") //stakes
			{
                _bTryStakes = false;
				// Code 1 is a bid: it is stored, marked on the panel and the avatar, and the panel
				// is hidden after 0.2 s until it is this seat's turn again.
				_stakes[numPlayer-1] = arrHod[2];

                MarkState(arrHod[2], numPlayer);
			    StartCoroutine(ShowStakes(0.2f, false));
			}
			else if(arrHod[0] == "hod" && arrHod[1] == "2") 
			{
				// Code 2 ends bidding: the panel hides with all its buttons disabled, and the seat
				// becomes numPlControl if it is the own seat.
				if(numPlayer == currPlayer)
				{
					numPlControl = numPlayer;
				}
				_bBidding = false;				

			    StartCoroutine(ShowStakes(0.2f, false));
				OnDisableStakes();
			}
			else if(arrHod[0] == "hod" && arrHod[1] == "3") 
			{
				_cardBolvan = false;				
				// A card this client played itself is already animated locally, so only other
				// seats' cards are replayed. A dummy card is skipped once a declarer is known,
				// because the declarer plays it from this client. The exception is when this
				// client sits in the dummy's seat. A replay (isPlayer) shows every card.
				bool cansel = bolvanPl == numPlayer && numPlControl != -1?false:true;
				bool hodBolvan = bolvanPl == numPlayer && currPlayer == numPlayer?true:false;
				if((numPlayer != currPlayer && cansel) || hodBolvan || isPlayer)
				{
					// Waits until the previous card animation has ended, so that several card
					// steps cannot overlap.
					while(!bEndChain)
						yield return new WaitForSeconds(0.2f);
				
					// Counted before DoStep; doStake resets it to zero when the trick is
					// collected.
					_numCardsCenter ++;

                    FindFrom findPlACard = FindFrom.No;
                    Card needCard = FindCard(arrHod[2], ref findPlACard);
			
                    Transform tr = GetTr(numPlayer);
                    // Other hands hold face-down placeholder cards. The last placeholder in the
                    // hand takes the real card's face and identity, and it becomes the card that
                    // is played. A card already shown in that hand (the dummy's) is played itself.
                    Card bolvanka = needCard.tr.parent == tr ? needCard : GetBolvanka(tr);

				    SwappingCards(bolvanka, needCard);
			        bolvanka.bBolvanka = false;

                    DoStep(bolvanka, numPlayer);
				}
			}
			else if(arrHod[0] == "hod" && arrHod[1] == "4") 
			{
			    // Code 4: the table cards go to the stake pile of the named seat after 0.4 s.
			    StartCoroutine(ToStake(0.4f, numPlayer));
			}
			else if(arrHod[0] == "hod" && arrHod[1] == "5") 
			{
				// Code 5 names bolvanPl and reveals its hand from the fields after index 1. When
				// this client is numPlControl, that seat's root takes the own seat's rotation so
				// that the cards face this client.
				bolvanPl = numPlayer;
				if(currPlayer == numPlControl)
				{
					Transform trPos = numPlayer == 1?_pos01Pl:_pos02Pl;
					if(numPlayer == 3)
						trPos = _pos03Pl;
					else if(numPlayer == 4)
						trPos = _pos04Pl;

					trPos.rotation = _trMyPl.rotation;
				}

			    string[] cards = new string[arrHod.Length-2];
			    for(int i=0; i<cards.Length; i++)
			    {
				    cards[i] = arrHod[i+2];
			    }

			    SetMyCards(cards, numPlayer);
			    StartCoroutine(ShowMyCards(2f, numPlayer));
			}
		}

		// Reached by every step except start_game and end_game: a turn for this seat reopens the
		// bid panel during bidding and allows clicks.
		if(nextPl == currPlayer)
		{
			if(_bBidding)
				StartCoroutine(ShowStakes(0.2f, true));
			myGoing = true;
		}
	}

    /// <summary>
    /// Click handling, throttled by nextTimerHit and active only while playing with clicks enabled.
    /// A ray of 300 units must hit a card that IsMyCard accepts. The first left click raises a
    /// card, a second left click on the same card plays it, and a right click lowers the raised
    /// card.
    /// </summary>
    public override void GameLateUpdate()
    {
		if(!_playing || !GlobalData.game_3d_click)
		    return;

		if(Input.GetButton("Fire1") || Input.GetButton("Fire2"))
		{
				float delayTime = 0.25f;
				// The throttle starts only once an own card is hit; misses and other cards are
				// ignored without delay.
				if(Time.time > nextTimerHit)
				{
			        Ray ray = _camera.ScreenPointToRay (Input.mousePosition);
			        if (Physics.Raycast(ray, out hInfo, 300))
			        {
						Card card = hInfo.collider.gameObject.GetComponent<Card>();
						if(!IsMyCard(card))
							return;

						nextTimerHit = Time.time + delayTime;
		
				        if(Input.GetButton("Fire1"))
				        {
					        // A different card: the previously raised card goes back down by 4 in
					        // local z and the new one goes up by 4. SaveState keeps its pose for
					        // TakeCardBack.
					        if(_selMyCard == null || _selMyCard.name != card.name) //from deck
					        {
						        if(_selMyCard != null)
						           SelectCard(_selMyCard.tr.localPosition.z-4.0f, _selMyCard);

						        _selMyCard = card;
						        _selMyCard.SaveState();
						        SelectCard(card.tr.localPosition.z+4.0f, card);
					            return;
					        }
				        }
				
				        if(Input.GetButton("Fire1"))
				        {
							// Reached only when the same card was clicked again; the type check
							// then plays it.
							if(_selMyCard != null && _selMyCard._type == card._type)
							{
								// The controlling seat may play from the bolvanPl hand, and DoStep
								// then animates from that seat. SendDoHod sends the type of the
								// card that DoStep stored in _throwCard.
								_cardBolvan = currPlayer == numPlControl && IsCardPl(_selMyCard, bolvanPl);
								DoStep(_selMyCard, _cardBolvan?bolvanPl:currPlayer);
								_selMyCard = null;
							
								if(_mManager != null)
								{
									delayTime = 0.5f;
							        GlobalData.game_3d_click = false;

							        myGoing = false;
							        StartCoroutine(SendDoHod(_throwCard._type.ToString()));
								}
							}
				        }			
			        }
					// A right click only lowers the raised card, yet it still has to hit an
					// accepted card to get here.
					if(Input.GetButton("Fire2"))
					{
						if(_selMyCard != null) //from deck
						{
						    SelectCard(_selMyCard.tr.localPosition.z-4.0f, _selMyCard);
						    _selMyCard = null;
						}
					}

                }
		}
	}

	/// <summary>
	/// Marks a chain as running until the 0.2 s lift or drop finishes.
	/// </summary>
	private void SelectCard(float posZ, Card card)
	{
		bEndChain = false;
		card.tr.DOLocalMoveZ(posZ, 0.2f, false).OnComplete(EndChain);
	}

	/// <summary>
	/// Animates a played card from seat toPl to its table spot. Two players use an own and an
	/// opposite spot; three and four players use the spot of the card's table position from
	/// GetAvaPos. A spectator lays out the table as seat 1.
	/// </summary>
	private void DoStep(Card card, int toPl)
	{
		card.tr.parent = _posCenter;
		int currPl = enterStatus == ENTER_STATUS.Guest?1:currPlayer;
		int numPosA = GetAvaPos(toPl);

        // With two players, the viewer's card always lands at v06 and the opponent's at v9; in
        // seat 2 the own card lands at v9 with an extra turn.
        if (numPlayers == 2 && currPl == 1)
        {
            if (toPl == currPl)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(v06, 0.3f, false);
            }
            else
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(v9, 0.3f, false);
            }
        }
        else if (numPlayers == 2 && currPl == 2)
        {
            if (toPl == currPl)
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(new Vector3(0.0f, -180.0f, 180f), 0.25f);
                card.tr.DOLocalMove(v9, 0.3f, false);
            }
            else
            {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(v06, 0.3f, false);

            }
        }
        else if(numPlayers == 3)
		{
			if(numPosA == 1)
			{
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(vRotZ180, 0.5f);
			    card.tr.DOLocalMove(v_47, 0.3f, false);
			}
			else if(numPosA == 2)
			{
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(new Vector3(0f, 120f, 180f), 0.25f);
			    card.tr.DOLocalMove(v_496, 0.3f, false);
     		}
			else if(numPosA == 3)
			{
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(new Vector3(0f, -120f, 180f), 0.25f);
			    card.tr.DOLocalMove(v496, 0.3f, false);
			}
		}
		else
		{
			if(numPosA == 1)
			{
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(vRotZ180, 0.25f);
			    card.tr.DOLocalMove(v_68, 0.3f, false);
     		}
			else if(numPosA == 2)
			{
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(new Vector3(0f, -60f, 180f), 0.25f);
		        card.tr.DOLocalMove(v_751, 0.3f, false);
            }
			else if(numPosA == 3)
			{
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(vRotZ180, 0.25f);
			    card.tr.DOLocalMove(vZ1, 0.3f, false);
            }
			else if(numPosA == 4)
			{
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(new Vector3(0f, 60f, 180f), 0.25f);
			    card.tr.DOLocalMove(new Vector3(7.51f, 0f , -0.9f), 0.3f, false);
            }
		}

		_throwCard = card;

	    // Other seats' hands close their gap at once. The own hand and the bolvanPl hand wait for
	    // the server's "ok" in SendDoHod, so that a rejected card can still return to its old
	    // slot.
	    if(toPl != currPlayer && toPl != bolvanPl)
   			StartCoroutine(LayOutCardsDelay(0.2f, toPl, true));
	}

    /// <summary>
    /// Instant, untweened placement used when rebuilding a table. Stacked cards rise 0.2 per card
    /// already counted and shift 1.25 along x. With four players, the third own card (count 2)
    /// lands at (2.5, 0.4, -1); other seats get a random x and z offset in [-0.5, 0.51].
    /// </summary>
    private void DoStepShot(Card card, int toPl)
    {
        DOTween.Kill(card.tr);
        card.tr.parent = _posCenter;
        card.tr.localScale = vOne;

        // _numCardsCenter is read before it is incremented below, so the first card sits at height
        // 0.
        float y = _numCardsCenter * 0.2f;
        float x = toPl == currPlayer ? 0.0f : Random.Range(-0.5f, 0.51f);
        int signZ = numPlayers == 2 ? 1 : -1;

        float z = toPl == currPlayer ? signZ : Random.Range(-0.5f, 0.51f);

        x += _numCardsCenter * 1.25f;
        Vector3 pos = new Vector3(x, y, z);
        card.tr.localPosition = pos;
        float yRot = card.tr.localRotation.y + Random.Range(-1, 1);
        card.tr.localEulerAngles = new Vector3(0f, yRot, 180f);
        _numCardsCenter++;

		_throwCard = card;
        if(toPl > 0)
            StartCoroutine(LayOutCardsDelay(0.2f, toPl, true));

    }

	#region resize graphics

	/// <summary>
	/// Called on resize; it re-anchors the seats only for three or four players and only once
	/// StartGame has found the GUI camera.
	/// </summary>
	public override void ResizeScene()
	{
		if(cameraGUI2d != null && numPlayers >2)
		    ScaleUsersPos();
	}

	#endregion
	#region STAKES

	/// <summary>
	/// Shows the bidding panel when state is true and hides it otherwise, after startDelay seconds.
	/// </summary>
	private IEnumerator ShowStakes(float startDelay, bool state)
	{
        yield return new WaitForSeconds(startDelay);

		trStakes.gameObject.SetActive(state);
	}

	/// <summary>
	/// Records a bid for seat toPl in the next free row of its "txt_N" group (rows 1..7, the first
	/// inactive one) and on the seat avatar's "trump" badge. The strings "n_a", "k" and "rk" get
	/// fixed text and no icon. Any other bid must match a button name under "Stakes".
	/// </summary>
	private void MarkState(string strState, int toPl)
	{
		Transform trAva = GetAva(toPl).FindChild("trump");
		// Disables the buttons from the first one up to and including the matching one, in child
		// order. With buttons A, B, C and bid B, both A and B go dark, so lower bids can no longer
		// be chosen.
		if(strState != "n_a" && strState != "k" && strState != "rk" )
		{
			Transform trSet = trStakes.FindChild("Stakes");
			List<Transform> uiBtns = new List<Transform>();
			foreach(Transform child in trSet)
			{
				if(child.name == strState)
				{
					uiBtns.Add(child);
					break;
				}
                else
				{
				    uiBtns.Add(child);
				}
			}
			for(int i=0; i < uiBtns.Count; i++)
			{
				uiBtns[i].GetComponent<UISprite>().enabled = false;
				uiBtns[i].GetComponent<UIButton>().enabled = false;
			}
		}
		
		Transform trToPl = trStakes.FindChild("txt_" + toPl.ToString());
		Transform trMark = null;
		for(int i=1;i<8; i++)
		{
            Transform trRow = trToPl.FindChild(i.ToString());
			if(!trRow.gameObject.activeSelf)
			{
				trMark = trRow;
				break;
			}
		}
		
		
		if(strState == "n_a")
		{
			trMark.gameObject.SetActive(true);
			trMark.FindChild("Sprite").gameObject.SetActive(false);
			trMark.FindChild("txt").GetComponent<UILabel>().text = "Пас";

			trAva.gameObject.SetActive(true);
			trAva.FindChild("icon").gameObject.SetActive(false);
			trAva.FindChild("txt").GetComponent<UILabel>().text = "Пас";
		}
		else if(strState == "k" || strState == "rk")
		{
			trMark.gameObject.SetActive(true);
			trMark.FindChild("Sprite").gameObject.SetActive(false);
			trMark.FindChild("txt").GetComponent<UILabel>().text = strState;

			trAva.gameObject.SetActive(true);
			trAva.FindChild("icon").gameObject.SetActive(false);
			trAva.FindChild("txt").GetComponent<UILabel>().text = strState;
		}
		else
		{
            // A bid that matches no button name shows nothing, although a row was already picked.
            Transform trState = trStakes.FindChild("Stakes").FindChild(strState);
			if(trState != null)
			{
				trMark.gameObject.SetActive(true);
				trAva.gameObject.SetActive(true);
			    trMark.FindChild("txt").GetComponent<UILabel>().text = trState.FindChild("txt").GetComponent<UILabel>().text;
			    trAva.FindChild("txt").GetComponent<UILabel>().text = trMark.FindChild("txt").GetComponent<UILabel>().text;

			    trAva.FindChild("icon").gameObject.SetActive(true);
				// The third character picks the suit icon: for "6_h" it is 'h' and the hearts
				// icon. 'n' hides both icons and writes the first character followed by a fixed
				// suffix.
				if(strState[2] == 'c')
				{
					trMark.FindChild("Sprite").GetComponent<UISprite>().spriteName = "iconClubs";
					trAva.FindChild("icon").GetComponent<UISprite>().spriteName = "iconClubs";
				}
				else if(strState[2] == 'd')
				{
					trMark.FindChild("Sprite").GetComponent<UISprite>().spriteName = "iconDiamonds";
					trAva.FindChild("icon").GetComponent<UISprite>().spriteName = "iconDiamonds";
				}
				else if(strState[2] == 'h')
				{
					trMark.FindChild("Sprite").GetComponent<UISprite>().spriteName = "iconHearts";
					trAva.FindChild("icon").GetComponent<UISprite>().spriteName = "iconHearts";
				}
				else if(strState[2] == 's')
				{
					trMark.FindChild("Sprite").GetComponent<UISprite>().spriteName = "iconPeaks";
					trAva.FindChild("icon").GetComponent<UISprite>().spriteName = "iconPeaks";
				}
				else if(strState[2] == 'n')
				{
					trMark.FindChild("Sprite").gameObject.SetActive(false);
					trMark.FindChild("txt").GetComponent<UILabel>().text = strState[0] + "БК";
				
				    trAva.FindChild("icon").gameObject.SetActive(false);
					trAva.FindChild("txt").GetComponent<UILabel>().text = strState[0] + "БК";
				}
			}
		}
	}

	/// <summary>
	/// Disables every bid button once bidding ends; RestartGame turns the buttons and the collider
	/// back the other way.
	/// </summary>
	private void OnDisableStakes()
	{
		Transform trSet = trStakes.FindChild("Stakes");
		List<Transform> uiBtns = new List<Transform>();
		foreach(Transform child in trSet)
		{
			uiBtns.Add(child);
		}
		for(int i=0; i < uiBtns.Count; i++)
		{
			uiBtns[i].GetComponent<UISprite>().enabled = false;
			uiBtns[i].GetComponent<UIButton>().enabled = false;
		}
		trStakes.GetComponent<BoxCollider>().enabled = true;
	}

	/// <summary>
	/// Sends a bid string as a move; _bTryStakes makes a rejection reopen the panel.
	/// </summary>
	public void OnStakes(string stake)
	{
		_bTryStakes = true;
		StartCoroutine(SendDoHod(stake));
	}

	/// <summary>
	/// Waits until the GUI has one player-info entry per seat, then writes the nicknames in list
	/// order into the "txt_1".."txt_N" labels.
	/// </summary>
	private IEnumerator InitStakes(float startDelay)
	{
        yield return new WaitForSeconds(startDelay);

        GameObject goGui = GameObject.FindGameObjectWithTag("GUI");
		GameGuiBase gui = goGui.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
        while(numPlayers != gui._plsInfo.Count)
        {
            yield return new WaitForSeconds(0.3f);
        }

	    int i=1;
        foreach (GameGuiBase.PlayerInfo info in gui._plsInfo)
        {
            trStakes.FindChild("txt_" + i.ToString()).GetComponent<UILabel>().text = info.nick;
            i++;
        }
	}

	#endregion

    /// <summary>
    /// Always kills every tween. Only an exit to the menu also blanks the counters and destroys
    /// every object in _allObjects; RestartGame passes false to keep the table objects.
    /// </summary>
    public override void ClearGameDataEndExit(bool bGoToMenu)
	{
	    DOTween.Clear();
		if(bGoToMenu)
		{
		    txtCount[0].text = string.Empty;
		    txtCount[1].text = string.Empty;
		    txtCount[2].text = string.Empty;
		    txtCount[3].text = string.Empty;

            for (int i = 0; i < _allObjects.Count; i++)
            {
                Object.Destroy(_allObjects[i]);
            }
            _allObjects.Clear();
		}
    }

	/// <summary>
	/// Stops polling, then hands control back to MainManager and restores both cameras.
	/// </summary>
	public override void EndGame()
	{
		_playing = false;
		_mManager.EndGame();

		_camera.gameObject.SetActive(true);
		_camera2d.gameObject.SetActive(true);
        GameObject goCamBg = GameObject.FindGameObjectWithTag("BackgroundCamera");
        if (goCamBg != null)
        {
            goCamBg.GetComponent<Camera>().enabled = false;
        }
	}

	/// <summary>
	/// Wires in the manager, GUI, bidding panel and counter labels before any entry path runs,
	/// because every path uses _gGUI and several use trStakes.
	/// </summary>
	private void Start()
	{
		GameObject goMgr = GameObject.FindGameObjectWithTag("MainManager");
		if(goMgr != null)
			_mManager = goMgr.GetComponent<MainManager>();

		gameObject.name = "_Bridge";
		// _gGUI may already be set; otherwise it is looked up under the "GUI" tag.
		if(_gGUI == null)
		{
			GameObject goGUI = GameObject.FindGameObjectWithTag("GUI");
			_gGUI = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
		}
		_gGUI._currGame = this;

		GameObject goGames = GameObject.FindGameObjectWithTag("panelGames");
		if(goGames != null)
		{
            trStakes = goGames.transform.FindChild(GlobalData.IsMobile ? "BridgeStakesMob" : "BridgeStakes");

		    txtCount = new UILabel[4];
		    txtCount[0] = _gGUI.trAva_01.FindChild("txtCount").GetComponent<UILabel>();
		    txtCount[1] = _gGUI.trAva_02.FindChild("txtCount").GetComponent<UILabel>();
		    txtCount[2] = _gGUI.trAva_03.FindChild("txtCount").GetComponent<UILabel>();
		    txtCount[3] = _gGUI.trAva_04.FindChild("txtCount").GetComponent<UILabel>();
		}

		// Without a MainManager the table is built and dealt a fixed thirteen-card hand with no
		// server, and the bid panel opens after 5 s.
		if(goMgr == null)
		{
		    StartGame();
		    myGoing = true;
			GlobalData.game_3d_click = true;
			SetViewCamera();

            string[] cards = new string[]{ "c_7", "c_8", "c_9", "c_10","c_j", "c_q", "c_k", "c_a", 
				"d_7", "d_8", "d_9", "d_10", "d_j"};

			StartCoroutine(ChainHandingOut(cards));

			StartCoroutine(ShowStakes(5f, true));
			MarkState("6_n", 1);
		}

		// Exactly one entry path runs, chosen by enterStatus; an unmatched status starts nothing.
		if(_mManager != null)
		{
		    if(enterStatus == ENTER_STATUS.Player)
		    {
                StartCoroutine(InitGameData(0.1f));
		    }
            else if(enterStatus == ENTER_STATUS.Guest)
		    {
                RunGuest();
		    }
		    else if(enterStatus == ENTER_STATUS.History)
		    {
		        InitAsPlayer();
		    }
		    else if(enterStatus == ENTER_STATUS.Restore)
		    {
                ReloadGame();
		    }
		}
        HidePreloader();
        Resources.UnloadUnusedAssets();
	}
	
    /// <summary>
    /// Finds cameras and creates the seat roots, center and deck only on the first call, so
    /// restarts reuse them. Each call hides the stake piles, re-places the seats and stacks all
    /// deck cards in the center.
    /// </summary>
    public override void StartGame()
	{
		if(_camera == null)
		    _camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
		if(_camera2d == null)
		    _camera2d = GameObject.FindGameObjectWithTag("GameCamera2D").GetComponent<Camera>();
		if(cameraGUI2d == null)
            cameraGUI2d = GameObject.FindGameObjectWithTag("Camera2D").GetComponent<Camera>();

        GameObject goCamBg = GameObject.FindGameObjectWithTag("BackgroundCamera");
        if (goCamBg != null)
        {
            goCamBg.GetComponent<Camera>().enabled = true;
        }

        // True only when seat 1 is created, so deck cards are added to _allObjects only on the
        // first call.
        bool isFirstRestart = false;

		if(_pos01Pl == null)
		{
			_pos01Pl = (Instantiate(_prefabPos01Player) as GameObject).transform;
			_pos01Pl.name = "pl01";
			GameObject goSort = Instantiate(_prefabSortCards) as GameObject;
			goSort.name = "sort";
			goSort.transform.parent = _pos01Pl;
            _allObjects.Add(_pos01Pl.gameObject);
			isFirstRestart = true;
		}
		if(_pos02Pl == null)
		{
			_pos02Pl = (Instantiate(_prefabPos02Player) as GameObject).transform;
			_pos02Pl.name = "pl02";
			GameObject goSort = Instantiate(_prefabSortCards) as GameObject;
			goSort.name = "sort";
			goSort.transform.parent = _pos02Pl;
            _allObjects.Add(_pos02Pl.gameObject);
		}
		if(_pos03Pl == null)
		{
			_pos03Pl = (Instantiate(_prefabPos03Player) as GameObject).transform;
			_pos03Pl.name = "pl03";
			GameObject goSort = Instantiate(_prefabSortCards) as GameObject;
			goSort.name = "sort";
			goSort.transform.parent = _pos03Pl;
            _allObjects.Add(_pos03Pl.gameObject);
		}
		if(_pos04Pl == null)
		{
			_pos04Pl = (Instantiate(_prefabPos04Player) as GameObject).transform;
			_pos04Pl.name = "pl04";
			GameObject goSort = Instantiate(_prefabSortCards) as GameObject;
			goSort.name = "sort";
			goSort.transform.parent = _pos04Pl;
            _allObjects.Add(_pos04Pl.gameObject);
		}
		if(_posCenter == null)
		{
			_posCenter = (Instantiate(_prefabPosCenter) as GameObject).transform;
			_posCenter.name = "posCenter";
			_allObjects.Add(_posCenter.gameObject);
		}

		_pos01Pl.FindChild("stake").gameObject.SetActive(false);
		_pos02Pl.FindChild("stake").gameObject.SetActive(false);
		_pos03Pl.FindChild("stake").gameObject.SetActive(false);
		_pos04Pl.FindChild("stake").gameObject.SetActive(false);

		SetMyTransform();
		SetUsersPos();

		if(_deck == null)
		{
			GameObject goDeck = Instantiate(_prefabDeck) as GameObject;
			_deck = goDeck.GetComponent<Deck>();
			_allObjects.Add(_deck.gameObject);
		}
		// Cards are stacked 0.02 apart in height: the third card sits at y 0.04.
		_deck.CreateCards();
		
		float y=0;
		foreach(Card card in _deck.Cards)
		{
		    card.tr.parent = _posCenter;
		    card.tr.eulerAngles = vZero;
		    card.tr.localScale = vOne;
		    card.tr.localPosition = new Vector3(0, y, 0);
		    y = y + 0.02f;
            
			if(isFirstRestart)
			{
                _allObjects.Add(card.gameObject);
            }
		}
	}

	#region cameraView

	/// <summary>
	/// Switches to a top-down orthographic view of size 20 with the 2D game camera off. iPhone,
	/// Android and BlackBerry get anti-aliasing 1; other platforms get 4.
	/// </summary>
	public void SetViewCamera()
	{
        _camera.gameObject.SetActive(true);
        _camera2d.gameObject.SetActive(false);
        _camera.transform.rotation = Quaternion.Euler(90, 0, 0);
        _camera.orthographic = true;
        _camera.orthographicSize = 20;

		if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.BlackBerryPlayer)
		{
			QualitySettings.antiAliasing = 1;
		}
		else
		{
			QualitySettings.antiAliasing = 4;
		}
	}

	#endregion

	/// <summary>
	/// Starts a new deal: it clears all per-deal turn, bid and selection state, resets the panel,
	/// and then deals. strHod is "start_game,card1,...", and the cards after the first field become
	/// the own hand.
	/// </summary>
	private void RestartGame(int nextPl, string strHod)
	{
        myGoing = false;
        _selMyCard = null;
        _throwCard = null;

        bolvanPl = -1;
        _cardBolvan = false;
        numPlControl = -1;
        for(int i=0;i<_stakes.Length;i++)
        {
            _stakes[i] = string.Empty;
        }
        _bTryStakes = false;

        _bBidding = true;

        // A spectator releases the step queue at once; a seated player keeps waitingStep until its
        // deal ends in EndChain.
        if (isGuest)
            waitingStep = false;

        // numGames above zero makes later start_game steps wait 3 s in ReadHod.
        numGames++;
        ClearGameDataEndExit(false);
        StartGame();
		SetViewCamera();

		//stakes
		GetAva(1).FindChild("trump").gameObject.SetActive(false);
		GetAva(2).FindChild("trump").gameObject.SetActive(false);
		GetAva(3).FindChild("trump").gameObject.SetActive(false);
		GetAva(4).FindChild("trump").gameObject.SetActive(false);
		trStakes.GetComponent<BoxCollider>().enabled = false;
		
		Transform trSet = trStakes.FindChild("Stakes");
		foreach(Transform child in trSet)
		{
			child.GetComponent<UISprite>().enabled = true;
			child.GetComponent<UIButton>().enabled = true;
		}
		// All seven rows are cleared for all four seats, whatever the seat count.
		for (int pl = 1; pl < 5; pl++) 
		{
			Transform trPl = trStakes.FindChild("txt_" + pl.ToString());
			for (int i=1; i<8; i++)
			{
				trPl.FindChild(i.ToString()).gameObject.SetActive(false);
			}
		}

		string[] strCards = strHod.Split(",".ToCharArray());
		string[] cards = new string[strCards.Length-1];
		for(int i=0; i<cards.Length; i++)
		{
			cards[i] = strCards[i+1];
		}
		StartCoroutine(ChainHandingOut(cards));

	    // The first bidder sees the panel after 5 s, once the deal has had time to play.
	    if(nextPl == currPlayer)
	    {
            StartCoroutine(ShowStakes(5f, true));
	    }
	}

	/// <summary>
	/// Deals the cards, gives the own hand its faces and flips it face up. _bRestarting stays set
	/// for the whole chain, so mid-deal EndChain calls do not release waitingStep.
	/// </summary>
	private IEnumerator ChainHandingOut(string[] cards)
	{
		_bRestarting = true;
		ScaleUsersPos();
   		StartCoroutine(HandingOut(0.0f, cards.Length, _posCenter, true));//all

		yield return new WaitForSeconds(0.5f);
		// Waits for the last dealt card, the only one that calls EndChain.
		while(!bEndChain)
			yield return new WaitForSeconds(0.2f);

		bEndChain = false;

		// A spectator has no own hand to fill.
		if(!isGuest)
		{
		    SetMyCards(cards, currPlayer);
			yield return new WaitForSeconds(0.2f);

			bEndChain = false;
		}

		 for(int i= 0; i < numPlayers; i++)
		     LayOutCards(i+1, false);

        // The flip completes about 2.3 s after it starts. _bRestarting is cleared at 2 s, so for a
        // seated player it is this EndChain that releases waitingStep.
        StartCoroutine(ShowMyCards(2f, currPlayer));
	    yield return new WaitForSeconds(2.0f);

		_bRestarting = false;
   	}
	
	/// <summary>
	/// Deals round by round: each round gives one card to each seat from trFrom's cards in order,
	/// and all cards of a round share one delay that grows 0.2 s per round. With thirteen rounds
	/// and four seats, 52 cards move and the last one starts at 2.4 s. trFrom must hold at least
	/// numCards times numPlayers cards.
	/// </summary>
	private IEnumerator HandingOut(float startDelay, int numCards, Transform trFrom, bool last)
	{
		yield return new WaitForSeconds(startDelay);
		bEndChain = false;

		Transform[] trs = new Transform[numPlayers];

		trs[0] = GetTr(1);
		trs[1] = GetTr(2);

		if(numPlayers > 2)
			trs[2] = GetTr(3);
		if(numPlayers == 4)
			trs[3] = GetTr(4);
		
		Card[] cards = trFrom.GetComponentsInChildren<Card>();
		int numCard = 0;
		float delay = 0.0f;

		int index = 1;
		// Only the final seat's card of the final round calls EndChain, and only when last is
		// true.
		for(int i=0; i < numCards; i++)
		{
			int length = 1;
			for(int pl = 0; pl < numPlayers; pl++)
			{
				Transform tr = trs[pl];
				bool isMy = currPlayer == pl+1?true:false;
				bool bLast = last && length == trs.Length && index == numCards ? true : false;
				if(cards[numCard].bShow)
				{
					cards[numCard].HideCard();
					cards[numCard].bShow = false;
				}
				
				MoveCardToPlayer(tr, cards[numCard], delay, isMy, bLast);

				numCard ++;
				length ++;
			}
			index++;
			delay = delay + 0.2f;
		}
		cards = null;
	}

	/// <summary>
	/// Returns a rejected card to its hand after 0.3 s, using the pose saved by SaveState, and
	/// blocks clicks for 0.55 s.
	/// </summary>
	private IEnumerator TakeCardBack(Card card, int posPl)
	{
		nextTimerHit = Time.time + 0.55f;

		yield return new WaitForSeconds(0.3f);
		if(card == null)
			yield break; 

		_numCardsCenter --;
		Transform tr = GetTr(posPl);
		bool isMy = posPl==currPlayer?true:false;

		card.tr.parent = tr;
		DOTween.Kill(card.tr, false);
		// Pending tweens are killed first, so that the return is not fought by the move to the
		// table.
		card.tr.DOLocalMove(card.oldPos, 0.25f, false);
		card.tr.DOScale(isMy?vOne:tr.localScale, 0.2f);
		card.tr.DOLocalRotate(card.oldRot, 0.2f);

		_selMyCard = null;
	}

	/// <summary>
	/// Parents at once, then after delay scales the card (full size for the own hand, seat scale
	/// otherwise) and moves it to vYOne in sequence.
	/// </summary>
	private void MoveCardToPlayer(Transform tr, Card card, float delay, bool bMy, bool last)
	{
		card.tr.parent = tr;
		Sequence moveCards = DOTween.Sequence()
			.AppendInterval(delay)
		    .Append(card.tr.DOScale(bMy?vOne:tr.localScale, 0.5f))
		    .Append(card.tr.DOLocalMove(vYOne, 0.5f, false));

		if(last)
			moveCards.OnComplete(EndChain);
	}

	/// <summary>
	/// Delayed form of LayOutCards; its return value is dropped.
	/// </summary>
	private IEnumerator LayOutCardsDelay(float delayTime, int posPl, bool last)
	{
        yield return new WaitForSeconds(delayTime);
	    LayOutCards(posPl, last);
	}

	/// <summary>
	/// Moves each card of a hand to the slot for its index in the slot set for the current hand
	/// size, staggered 0.1 s apart: rotate to the slot's y angle, keeping z, then move. It returns
	/// the total time, 1.6 s for 13 cards.
	/// </summary>
	private float LayOutCards(int posPl, bool last)
	{
		Transform trUsers = posPl == 1?_pos01Pl:_pos02Pl;
		if(posPl == 3)
			trUsers = _pos03Pl;
		else if(posPl == 4)
			trUsers = _pos04Pl;

		Transform trAll = GetTr(posPl);
		Card[] cards = trAll.GetComponentsInChildren<Card>();
		// The slot set is picked by card count, so a hand of 12 uses sort/12/1..12.
		Transform trPoses = trUsers.FindChild("sort").FindChild(cards.Length.ToString());

		int i=1;
        float _delay = 0.0f;
        // Only the own hand is sorted, through Deck.SortingCards over indexes 0..count-1; other
        // hands keep child order. The selection is cleared because slots change.
        if (posPl == currPlayer)
        {
            List<Card> newList = new List<Card>();
            foreach (Card card in cards)
            {
                newList.Add(card);
            }
            _deck.SortingCards(newList, 0, newList.Count - 1);

            _selMyCard = null;
            for (int j = 0; j < newList.Count; j++)
            {
                Card card = newList[j];
                bool isLast = i == cards.Length && last ? true : false;
                Transform trPos = trPoses.FindChild(i.ToString());
                DOTween.Kill(card.tr, false);
                Sequence moveCards = DOTween.Sequence()
                    .AppendInterval(_delay)
                    .Append(card.tr.DOLocalRotate(new Vector3(0, trPos.localEulerAngles.y, card.tr.localEulerAngles.z), 0.3f))
                    .Append(card.tr.DOLocalMove(trPos.localPosition, 0.2f, false));

                if (isLast)
                    moveCards.OnComplete(EndChain);

                _delay += 0.1f;
                i++;
            }
            // An empty hand still signals the chain's end, so that waiters do not stall.
            if (newList.Count == 0 && last)
                EndChain();

            cards = null;
            newList.Clear();
        }
        else
        {
            for (int j = 0; j < cards.Length; j++)
            {
                Card card = cards[j];
                bool isLast = i == cards.Length && last ? true : false;
                Transform trPos = trPoses.FindChild(i.ToString());
                DOTween.Kill(card.tr, false);
                Sequence moveCards = DOTween.Sequence()
                    .AppendInterval(_delay)
                    .Append(card.tr.DOLocalRotate(new Vector3(0, trPos.localEulerAngles.y, card.tr.localEulerAngles.z), 0.3f))
                    .Append(card.tr.DOLocalMove(trPos.localPosition, 0.2f, false));

                if (isLast)
                    moveCards.OnComplete(EndChain);

                _delay += 0.1f;
                i++;
            }
            if (cards.Length == 0 && last)
                EndChain();

            cards = null;
        }

		// The last card starts at _delay minus 0.1 and its tweens take 0.5, so _delay plus 0.3 is
		// when the layout ends.
		return _delay + 0.3f;
	}

	/// <summary>
	/// Collects the trick into seat toPl's stake pile. The pile renderer stays hidden while the
	/// cards fly in and shows 0.7 s after they start.
	/// </summary>
	private IEnumerator ToStake(float delayTime, int toPl)
	{
		// Taken before the first wait, so a card that reaches the center during the wait is not
		// collected.
		Card[] cards = _posCenter.GetComponentsInChildren<Card>();

		yield return new WaitForSeconds(0.3f);
		Transform trPos = toPl == 1?_pos01Pl:_pos02Pl;
		if(toPl == 3)
			trPos = _pos03Pl;
		else if(toPl == 4)
			trPos = _pos04Pl;
		
		Transform trStake = trPos.FindChild("stake");
		if(!trStake.gameObject.activeSelf)
		{
			trStake.gameObject.GetComponent<Renderer>().enabled = false;
			trStake.gameObject.SetActive(true);
		}
		
		for(int i=0; i < cards.Length; i++)
		{
			cards[i].tr.parent = trStake;
		}
		
		// With delayTime 0.4 this waits 0.1 s; values under 0.3 give a non-positive wait.
		yield return new WaitForSeconds(delayTime-0.3f);
		
		for(int i=0; i < cards.Length; i++)
		{
			Card card = cards[i];
			card.bShow = false;

			Sequence showCardState = DOTween.Sequence()
				.Append(card.tr.DOLocalRotate(vRotZ360, 0.2f))
				.Append(card.tr.DOLocalMove(vZero, 0.3f, false))
				.Append(card.tr.DOScale(vOne, 0.3f));
		}
		
		yield return new WaitForSeconds(0.7f);
		trStake.gameObject.GetComponent<Renderer>().enabled = true;
	}
	
	/// <summary>
	/// Instant version: collects every center card and resets the table count.
	/// </summary>
	private void doStake(int toPl)
	{
		Transform trPos = toPl == 1?_pos01Pl:_pos02Pl;
		if(toPl == 3)
			trPos = _pos03Pl;
		else if(toPl == 4)
			trPos = _pos04Pl;

		Transform trStake = trPos.FindChild("stake");
		if(!trStake.gameObject.activeSelf)
		{
			trStake.gameObject.GetComponent<Renderer>().enabled = false;
			trStake.gameObject.SetActive(true);
		}
		
		Card[] cards = _posCenter.GetComponentsInChildren<Card>();
		foreach(Card card in cards)
		{
			card.tr.parent = trStake;
			card.bShow = false;

			Sequence showCardState = DOTween.Sequence()
				.Append(card.tr.DOLocalRotate(vRotZ360, 0.2f))
				.Append(card.tr.DOLocalMove(vZero, 0.3f, false))
				.Append(card.tr.DOScale(vOne, 0.3f));
		}
		cards = null;
		
		_numCardsCenter=0;
		
		trStake.gameObject.GetComponent<Renderer>().enabled = true;
	}

	/// <summary>
	/// Collects only the cards grouped under goFrom, as LoadState builds them, resets the table
	/// count and destroys the group.
	/// </summary>
	private void doStake(int toPl, GameObject goFrom)
	{
		Transform trPos = toPl == 1?_pos01Pl:_pos02Pl;
		if(toPl == 3)
			trPos = _pos03Pl;
		else if(toPl == 4)
			trPos = _pos04Pl;

		Transform trStake = trPos.FindChild("stake");
		if(!trStake.gameObject.activeSelf)
		{
			trStake.gameObject.GetComponent<Renderer>().enabled = false;
			trStake.gameObject.SetActive(true);
		}
		
		Card[] cards = goFrom.GetComponentsInChildren<Card>();
		foreach(Card card in cards)
		{
			card.tr.parent = trStake;
			card.bShow = false;

			Sequence showCardState = DOTween.Sequence()
				.Append(card.tr.DOLocalRotate(vRotZ360, 0.2f))
				.Append(card.tr.DOLocalMove(vZero, 0.3f, false))
				.Append(card.tr.DOScale(vOne, 0.3f));
		}
		cards = null;
		
		_numCardsCenter=0;
		
		trStake.gameObject.GetComponent<Renderer>().enabled = true;

		Object.DestroyObject(goFrom);
	}

	/// <summary>
	/// Gives real faces to the listed cards in a seat's hand (a spectator's too: the dummy's). It is
	/// skipped for no seat (-1). "n_a" entries are hidden cards and keep their placeholders.
	/// </summary>
	private void SetMyCards(string[] cards, int toPl)
	{
		if(toPl > 0)
		{
            Transform tr = GetTr(toPl);
			for(int i=0; i < cards.Length; i++)
			{
				if(cards[i] != "n_a")
				    SwapMyCards(tr, cards[i]);
			}
			// Swapping is instant, so the chain is marked finished right away.
			EndChain();
		}
	}

	/// <summary>
	/// Accepts a card whose grandparent has the own seat root's name and whose parent is "all".
	/// While numPlControl is set, any card whose grandparent has the bolvanPl root's name is
	/// accepted too.
	/// </summary>
	private bool IsMyCard(Card card)
	{
		bool bOk = false;

        if(card == null || card.tr.parent == null || card.tr.parent.parent == null)
            return bOk;

        Transform trPlayer = card.tr.parent.parent;
        if(trPlayer != null)
        {
            if (trPlayer.name == _trMyPl.name && (card.tr.parent.name == "all"))
                bOk = true;

            if (numPlControl != -1)
            {
                Transform trPos = bolvanPl == 1 ? _pos01Pl : _pos02Pl;
                if (bolvanPl == 3)
                    trPos = _pos03Pl;
                else if (bolvanPl == 4)
                    trPos = _pos04Pl;

                if (trPlayer.name == trPos.name)
                    bOk = true;
            }
        }
        return bOk;
	}

	private IEnumerator ShowMyCards(float delayTime, int myPos)
	{
        yield return new WaitForSeconds(delayTime);

        Transform tr = GetTr(myPos);
        Card[] cards = tr.GetComponentsInChildren<Card>();

		for(int i=0; i < cards.Length; i++)
		{
			Card card = cards[i];
			if(!card.bShow)
			{
                if (i == cards.Length - 1)
                {
					card.tr.DOLocalRotate(new Vector3(card.tr.localEulerAngles.x, card.tr.localEulerAngles.y, 180), 0.3f)
					  .OnComplete(EndChain);
                }
				else
				    card.tr.DOLocalRotate(new Vector3(card.tr.localEulerAngles.x, card.tr.localEulerAngles.y, 180), 0.3f);

				card.bShow = true;
			}
		}
		cards = null;
	}

    /// <summary>
    /// Uses the grandparent name when there is one, otherwise the parent name.
    /// </summary>
    private string GetParentName(Card card)
    {
        string name = string.Empty;
        if (card.tr.parent.parent != null)
            name = card.tr.parent.parent.name;
        else if(card.tr.parent != null)
            name = card.tr.parent.name;

        return name;
    }

	/// <summary>
	/// Gives the hand under toMy the card named crdName by swapping identities with the last
	/// placeholder in that hand. The search covers the center first, then seats 1..N: their hands,
	/// or for a spectator their whole seat roots.
	/// </summary>
	private void SwapMyCards(Transform toMy, string crdName)
	{
        // One slot for the center plus one per seat, so every slot is filled.
        Transform[] trFroms = new Transform[numPlayers+1];
		trFroms[0] = _posCenter;
        trFroms[1] = !isGuest ? GetTr(1): _pos01Pl;
        trFroms[2] = !isGuest ? GetTr(2) : _pos02Pl;
        if (numPlayers > 2)
			trFroms[3] = !isGuest ? GetTr(3) : _pos03Pl;
        if (numPlayers == 4)
			trFroms[4] = !isGuest ? GetTr(4) : _pos04Pl;

		Card findCard = null;
		GlobalData.CARD type = ParseCard(crdName);
		foreach(Transform trFrom in trFroms)
		{
			Card[] cards = trFrom.GetComponentsInChildren<Card>();
			foreach(Card card in cards)
			{
				if(card._type == type)
				{
					findCard = card;
					break;
				}
			}
	        cards = null;
            if (findCard != null)
                break;
		}

        if (findCard == null)
		{
			_mManager.AddLogs("swapping is error on: " + crdName + " for:" + toMy.name);
			return;
		}

        // The card is already in this seat, so it only loses its placeholder flag.
        string nameOut = GetParentName(findCard);
		if(nameOut == toMy.parent.name)
		{
			findCard.bBolvanka = false;
			return;
		}

		Card bolvanka = GetBolvanka(toMy);
		if(findCard == null || bolvanka == null)
		{
            if(findCard == null)
			    _mManager.AddLogs("findCard == null: swapCard=" + bolvanka.name + " need card=" + crdName);
            else if(bolvanka == null)
                _mManager.AddLogs("swapCard == null: findCard=" + findCard.name + " need card=" + crdName);
		}
        // The placeholder takes the wanted card's face and identity, and the found card's object
        // takes the placeholder's, so each card identity still exists once.
        SwappingCards(findCard, bolvanka);
        bolvanka.bBolvanka = false;
    }

	/// <summary>
	/// Swaps the "img" children and the type, suit, card kind and shown flag between two cards;
	/// transforms stay put. Either argument being null only logs.
	/// </summary>
	private void SwappingCards(Card from, Card to)
	{
		if(from == null || to == null)
		{
			if(_mManager != null)
			    _mManager.AddLogs("empy in swapping: " + (from == null?"from=null to:"+to._type.ToString():"to=null from:"+from._type.ToString()));
			else
				Debug.Log("empy in swapping: " + (from == null?"from=null to:"+to._type.ToString():"to=null from:"+from._type.ToString()));
			return;
		}

		// SetParent with false keeps each image's local pose under its new parent.
		Transform trImg01 = from.tr.FindChild("img");
        Transform trImg02 = to.tr.FindChild("img");

        trImg01.SetParent(to.tr, false);
		trImg02.SetParent(from.tr, false);

		GlobalData.CARD _type = from._type;
		GlobalData.CARD_SUIT _suit = from._suit;
		GlobalData.CARD_SIMPLE _cardType = from._cadrType;
		bool bShow = from.bShow;

		from._type = to._type;
		from._suit = to._suit;
		from._cadrType = to._cadrType;
		from.bShow = to.bShow;

		to._type = _type;
		to._suit = _suit;
		to._cadrType = _cardType;
		to.bShow = bShow;
	}

	/// <summary>
	/// Same search order as SwapMyCards. from receives (FindFrom)5 for the center and (FindFrom)k
	/// for seat k, as the ternary maps index 0 to 5 and keeps 1 to 4.
	/// </summary>
	private Card FindCard(string crdName, ref BaseGame.FindFrom from)
	{
        Transform[] trFroms = new Transform[numPlayers + 2];
		trFroms[0] = _posCenter;
        trFroms[1] = !isGuest ? GetTr(1): _pos01Pl;
        trFroms[2] = !isGuest ? GetTr(2) : _pos02Pl;
        if (numPlayers > 2)
			trFroms[3] = !isGuest ? GetTr(3) : _pos03Pl;
        if (numPlayers == 4)
			trFroms[4] = !isGuest ? GetTr(4) : _pos04Pl;

		Card findCard = null;
		GlobalData.CARD type = ParseCard(crdName);
		int num = 0;

		foreach(Transform trFrom in trFroms)
		{
            Card[] cards = trFrom.GetComponentsInChildren<Card>();
			if(cards != null)
			{
			    for(int i=0; i < cards.Length; i++)
			    {
					Card card = cards[i];
				    if(card._type == type)
				    {
					    findCard = card;
                        num = num == 0 ? 5 : num == 1 ? 1 : num == 2 ? 2 : num == 3 ? 3 : 4;
					    from = (FindFrom)num;
					    break;
				    }
			    }
			}
			cards = null;
			num++;
            if (findCard != null)
                break;
		}
		return findCard;
	}

	/// <summary>
	/// Same search and same from mapping as the string overload, matching on an already parsed
	/// type.
	/// </summary>
	private Card FindCard(GlobalData.CARD cardType, ref BaseGame.FindFrom from)
	{
        Transform[] trFroms = new Transform[numPlayers + 2];
		trFroms[0] = _posCenter;
        trFroms[1] = !isGuest ? GetTr(1): _pos01Pl;
        trFroms[2] = !isGuest ? GetTr(2) : _pos02Pl;
        if (numPlayers > 2)
			trFroms[3] = !isGuest ? GetTr(3) : _pos03Pl;
        if (numPlayers == 4)
			trFroms[4] = !isGuest ? GetTr(4) : _pos04Pl;

		Card findCard = null;
		int num = 0;

		foreach(Transform trFrom in trFroms)
		{
            Card[] cards = trFrom.GetComponentsInChildren<Card>();
			if(cards != null)
			{
			    for(int i=0; i < cards.Length; i++)
			    {
					Card card = cards[i];
				    if(card._type == cardType)
				    {
					    findCard = card;
                        num = num == 0 ? 5 : num == 1 ? 1 : num == 2 ? 2 : num == 3 ? 3 : 4;
					    from = (FindFrom)num;
					    break;
				    }
			    }
			}
			cards = null;
			num++;
            if (findCard != null)
                break;
		}
		return findCard;
	}

	/// <summary>
	/// Scans from the end, so it returns the last flagged placeholder in child order, or null.
	/// </summary>
	private Card GetBolvanka(Transform from)
	{
		Card findCard = null;
		Card[] cards = from.GetComponentsInChildren<Card>();
		if(cards != null)
		{
			for(int i=cards.Length-1; i > -1; i--)
			{
				Card card = cards[i];
				if(card.bBolvanka)
				{
					findCard = card;
					break;
				}
			}
		}
		cards = null;
		return findCard;
	}
	
	private void EndChain()
	{
		bEndChain = true;
        // During a deal only bEndChain is set; waitingStep is released by the first EndChain after
        // the deal.
        if (!_bRestarting)
            waitingStep = false;
	}

	/// <summary>
	/// Maps 3 and 4 to their roots and 1 to seat 1; any other value, -1 included, maps to seat 2.
	/// GetTr and the other seat lookups share this rule.
	/// </summary>
	private void SetMyTransform()
	{
        Transform trMyPl = currPlayer == 1 ? _pos01Pl : _pos02Pl;
		if(currPlayer == 3)
			trMyPl = _pos03Pl;
		else if(currPlayer == 4)
			trMyPl = _pos04Pl;

        _trMyPl = trMyPl;
	}

    /// <summary>
    /// Returns the "all" child of the seat root, which holds that seat's hand.
    /// </summary>
    private Transform GetTr(int posPl)
    {
        Transform trPlayer = posPl == 1 ? _pos01Pl : _pos02Pl;
		if(posPl == 3)
			trPlayer = _pos03Pl;
		else if(posPl == 4)
			trPlayer = _pos04Pl;

        Transform trPos = trPlayer.FindChild("all");
        return trPos;
    }

	/// <summary>
	/// True when the card's grandparent has the name of seat toPl's root.
	/// </summary>
	private bool IsCardPl(Card card, int toPl)
	{
		bool bOk = false;
		if(card == null || card.tr.parent == null || card.tr.parent.parent == null)
			return false;
		
		Transform trPlayer = card.tr.parent.parent;
		if(trPlayer == null)
            return false;

        Transform trPos = toPl == 1 ? _pos01Pl : _pos02Pl;
        if (toPl == 3)
            trPos = _pos03Pl;
        else if (toPl == 4)
            trPos = _pos04Pl;

		if(trPlayer.name == trPos.name)
			bOk = true;
		
		return bOk;
	}

    /// <summary>
    /// Positions every seat root relative to the viewer's seat, using seat 1 for a spectator, then
    /// places the avatars the same way.
    /// </summary>
    private void SetUsersPos()
    {
        Transform[] trs = new Transform[numPlayers];
        trs[0] = _pos01Pl;
        trs[1] = _pos02Pl;
        if (numPlayers > 2)
            trs[2] = _pos03Pl;
        if (numPlayers == 4)
            trs[3] = _pos04Pl;

		int pos = 1;
        int currPl = isGuest?1:currPlayer;
		
		foreach(Transform tr in trs)
		{
            GetPlayerPosOnCards(tr, pos, currPl, numPlayers);
			pos++;
		}

	    SetAvasPos(currPl, numPlayers);
    }

    /// <summary>
    /// Desktop only: every seat other than the viewer's is moved under a 2D avatar anchor in
    /// "avaPoses/3" or "avaPoses/4", and each seat's stake pile and counter label are set. With two
    /// players no branch matches and nothing moves.
    /// </summary>
    private void ScaleUsersPos()
    {
        if (GlobalData.IsMobile)
            return;

        Transform[] trs = new Transform[numPlayers];
        trs[0] = _pos01Pl; trs[1] = _pos02Pl; if (numPlayers > 2) trs[2] = _pos03Pl; if (numPlayers == 4) trs[3] = _pos04Pl;

        GameObject goUi = GameObject.FindGameObjectWithTag("UI Root");
        Transform trUi = goUi.transform.FindChild("avaPoses");
        Transform tr4 = trUi.FindChild("4");
        Transform tr3 = trUi.FindChild("3");

        int pos = 1;
        int currPl = isGuest?1:currPlayer; 

        // With four seats, the seat after the viewer uses anchor "2", the opposite seat "3" and
        // the one before "4": a viewer in seat 3 sends seat 4 to "2", seat 1 to "3" and seat 2 to
        // "4". Three seats use anchors "2" and "3" the same way.
        for (int i = 0; i < trs.Length; i++)
        {
            Transform tr = trs[i];
            if(numPlayers == 4 && currPl == 1)
            {
                if(pos == 2)
                {
                    Transform tr2 = tr4.FindChild("2");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr2.position);
                    // The anchor is projected to screen by the GUI camera, shifted by a few
                    // pixels, and projected back at depth 3 by the main camera; only x and z are
                    // taken, so the seat keeps its height.
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x + 10, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(3, -10, 3.59f);
                    txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
                else if(pos == 3)
				{
                    Transform tr3Pl = tr4.FindChild("3");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr3Pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(3, -10, 3);
                    txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
                }
				else if(pos == 4)
				{
                    Transform tr3Pl = tr4.FindChild("4");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr3Pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x - 10, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10, 3.63f);
                    txtCount[3].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
				else if(pos == 1)
				{
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10, 4.37f);
                    txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
				
			}
			else if(numPlayers == 4 && currPl == 2)
			{
                if (pos == 1)
                {
                    Transform tr4Pl = tr4.FindChild("4");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr4Pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x - 10, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10, 3.63f);
                    txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
                else if (pos == 3)
                {
                    Transform tr2Pl = tr4.FindChild("2");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr2Pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x + 10, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(3, -10, 3.59f);
                    txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
				else if(pos == 4)
				{
                    Transform tr3Pl = tr4.FindChild("3");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr3Pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(3, -10, 3);
                    txtCount[3].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
				else if(pos == 2)
				{
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10, 4.37f);
                    txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
			}
			else if(numPlayers == 4 && currPl == 3)
			{
				if(pos == 1)
				{
                    Transform tr3Pl = tr4.FindChild("3");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr3Pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(3, -10, 3f);
                    txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
                else if (pos == 2)
                {
                    Transform tr4Pl = tr4.FindChild("4");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr4Pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x + 10, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10, 3.63f);
                    txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
                else if (pos == 4)
                {
                    Transform tr2Pl = tr4.FindChild("2");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr2Pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x - 10, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(3, -10, 3.59f);
                    txtCount[3].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
				else if(pos == 3)
				{
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10, 4.37f);
                    txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
			}
			else if(numPlayers == 4 && currPl == 4)
			{
                if (pos == 1)
                {
                    Transform tr2Pl = tr4.FindChild("2");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr2Pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x - 10, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(3, -10, 3.59f);
                    txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
                else if (pos == 2)
                {
                    Transform tr3Pl = tr4.FindChild("3");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr3Pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(3, -10, 3);
                    txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
                else if (pos == 3)
                {
                    Transform tr4Pl = tr4.FindChild("4");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr4Pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x + 10, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10, 3.63f);
                    txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
				else if(pos == 4)
				{
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10, 4.37f);
                    txtCount[3].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
			}

		    //only 3pl
			else if(numPlayers == 3 && currPl == 1)
			{
                if (pos == 2)
                {
                    Transform tr2Pl = tr3.FindChild("2");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr2Pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x + 10, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(2.96f, -10, 3.13f);
                    txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
                else if (pos == 3)
                {
                    Transform tr3pl = tr3.FindChild("3");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr3pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x - 10, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.08f, -10, 3.47f);
                    txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
				else if(pos == 1)
				{
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10, 4.37f);
                    txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
				
			}
			else if(numPlayers == 3 && currPl == 2)
			{
				if(pos == 1)
				{
                    Transform tr3pl = tr3.FindChild("3");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr3pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x - 10, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.71f, -10, 3.59f);
                    txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
                else if (pos == 3)
                {
                    Transform tr2Pl = tr3.FindChild("2");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr2Pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x + 10, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(3.17f, -10, 3.59f);
                    txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
				else if(pos == 2)
				{
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10, 4.37f);
                    txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
			}
			else if(numPlayers == 3 && currPl == 3)
			{
				if(pos == 1)
				{
                    Transform tr2pl = tr3.FindChild("2");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr2pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x + 10, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(3.17f, -10, 3.59f);
                    txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
                else if (pos == 2)
                {
                    Transform tr3pl = tr3.FindChild("3");
                    Vector3 scrPos = cameraGUI2d.WorldToScreenPoint(tr3pl.position);
                    Vector3 world = _camera.ScreenToWorldPoint(new Vector3(scrPos.x - 10, scrPos.y - 50, 3));
                    tr.position = new Vector3(world.x, tr.position.y, world.z);
                    tr.FindChild("stake").localPosition = new Vector3(-3.71f, -10, 3.59f);
                    txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
				else if(pos == 3)
				{
                    tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10, 4.37f);
                    txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(Vector3.zero), cameraGUI2d);
				}
			}
			pos++;
		}
        trUi = null; tr4 = null; tr3 = null;
    }
}
