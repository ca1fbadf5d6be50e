/*
 * Runs the client side of a two-player card game: it builds the boards, hand areas and deck, lets
 * the local player move dealt cards onto three rows of slots, and talks to a game server through
 * form posts to GlobalData.URL. Start picks one of four entry paths from enterStatus: a new match
 * (InitGameData), watching a match (RunGuest), replaying a match (InitAsPlayer), or restoring one
 * (ReloadGame). The last three rebuild the board from the '|'-separated text in _strStartState.
 * Incoming steps are newline-separated records that ReadHod applies in order, and _lid keeps them
 * from being applied twice. Moves go out through SendToServer and SendDoHod, while GameLateUpdate
 * turns mouse clicks into card selection and placement.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using DG.Tweening;

/// <summary>
/// Depends on members it uses without declaring them (enterStatus, isGuest, isPlayer, _gGUI,
/// _camera, _camera2d, _strStartState, vZero, vOne, ParseCard, SetAvasPos, SendNextPlToGUI and
/// others), which come from BaseGame.
/// </summary>
public class PineappleManager : BaseGame
{
	/// <summary>
	/// Sent as the api_2 field of every request this class posts.
	/// </summary>
	private const int _idGame = 20;

	public int NumPlayers = 2;
	/// <summary>
	/// Seat number of the local user, 1 or 2; RunGuest sets -1 so it never equals a seat and every
	/// incoming move is drawn.
	/// </summary>
	public int CurrPlayer = 1;

	public GameObject _prefabPl01Pineapple;
	public GameObject _prefabPl02Pineapple; 
	public GameObject _prefabPos01Card; 
	public GameObject _prefabPos02Card; 
	public GameObject _prefabCardSel;
	public GameObject _prefabDeck;
	
	/// <summary>
	/// Board roots named "pl01" and "pl02", each holding line1..line3 with numbered slot children;
	/// IsMyPlace and the bonus code find slots by these names.
	/// </summary>
	private Transform _pl01;
	private Transform _pl02;
	/// <summary>
	/// Hand areas named "pos01" and "pos02", holding the layouts lineFantasy, lineBig and lineSmall
	/// that dealt cards sit in before being placed.
	/// </summary>
	private Transform _pos01Cards;
	private Transform _pos02Cards;
	/// <summary>
	/// Transform of the deck; cards are dealt from it and ResetCards sends cards back under it.
	/// </summary>
	private Transform _posKoloda;
	/// <summary>
	/// Marker shown under the selected card; _placeSelVis below is a second instance of the same
	/// prefab, shown under the selected slot.
	/// </summary>
	private GameObject _cardSelVis;
	private GameObject _placeSelVis;
	
	private Deck _deck;
	private Transform trBtnSend1;
	private Transform trBtnSend2;
	private UILabel _gameCount;
	/// <summary>
	/// Six bonus labels cloned in Start: indexes 0-2 are rows 1-3 of player one, and 3-5 are rows
	/// 1-3 of player two.
	/// </summary>
	private Transform[] trCounts;
	private Camera cameraGUI2d;
	/// <summary>
	/// While true, GameLateUpdate re-projects the bonus labels every frame; BonusesReplace holds it
	/// true for half a second.
	/// </summary>
	private bool _bonusUpate = false;

	private MainManager _mManager;
	private int idMatch = 0;
	private int _numGames = 0;
	/// <summary>
	/// Last do_wait answer already processed, so a repeated identical answer is ignored.
	/// </summary>
	private string _lastStep = "";
	/// <summary>
	/// Id of the last applied step; ReadHod drops any record whose id is not greater, and each
	/// do_wait request sends it.
	/// </summary>
	private int _lid = -1;
	/// <summary>
	/// Set when the server says the local seat is to move, or when a sent move is rejected; cleared
	/// when a move is sent or a new game starts.
	/// </summary>
	public bool myGoing = false;
	public bool _playing = false;
	/// <summary>
	/// Seat whose board is currently enlarged; SetActiveUser skips the tweens when it is asked for
	/// the same seat again.
	/// </summary>
	public int _nextPl = -1;
	/// <summary>
	/// Card chosen by the first click; paired with _trPlaceSel, the target slot, and when both are
	/// set GameLateUpdate places the card.
	/// </summary>
	private Card _selMyCard = null;
	private Transform _trPlaceSel;
	/// <summary>
	/// Number of cards in the last deal; IsShowButtonEnd and SendToServer compare it with the cards
	/// still in hand to decide whether a move is complete.
	/// </summary>
	private int _numCardsOnStart = 0;
	/// <summary>
	/// Set by a start_game record and cleared by RestartGame; WaitAnswer waits while it is set
	/// before applying the next record.
	/// </summary>
	private bool _waitingStep = false;
	/// <summary>
	/// Cards sent in the last move, kept so they can be made movable again if the server rejects
	/// the move.
	/// </summary>
	private List<Card> _cardsSending;
	/// <summary>
	/// Every object StartGame creates, so DestroyData can remove them all.
	/// </summary>
	public List<GameObject> _allObjects;
	private GameObject _panelUiRoot;
	/// <summary>
	/// Time before which clicks are ignored; it moves 0.4 s ahead on each raycast hit because
	/// GetButton stays true while the button is held.
	/// </summary>
	private float _nextTimerHit = 0.0f;
	private RaycastHit _hInfo;
	/// <summary>
	/// Replays a finished match without input. The seat is found by matching GlobalData.playerId
	/// against the avatar ids after the first entry of the state's first field; if none matches,
	/// the seat stays 1.
	/// </summary>
	private void InitAsPlayer()
	{
		string[] states = _strStartState.Split('|');
		string[] arrAvas = states [0].Split (',');
		NumPlayers = 2;
		CurrPlayer = 1;
		for(int i=1; i<arrAvas.Length; i++)
		{
			int id = int.Parse(arrAvas[i]);
			
			if(id == GlobalData.playerId)
			{
				CurrPlayer = i;
				break;
			}
		}
		_gGUI.SetMySelf(1, 2);
		for(int i=1; i<3; i++)
		{
			_gGUI.GetUserInfo(i);
		}
		_gGUI.HideLeftAvas(2);
		this.SetAvasPos(1, 2);
		this._gGUI.InitCounts(2);
		this._gGUI.ChangeTipOnExit();
		
		// начинаем следить за ходами игроков
		_lid = 0;
		// Clicks stay off so the replay cannot be changed.
		GlobalData.game_3d_click = false;
		
		StartCoroutine(ReadAllSteps());
	}
	
	/// <summary>
	/// Asks do_wait once for the steps of match GlobalData.game_ss_idnt after _lid (0 here), stores
	/// the answer in _strStartState and hands it to StepByStep; on an error it only logs.
	/// </summary>
	private IEnumerator ReadAllSteps()
	{
		WWWForm form = new WWWForm ();
		form.AddField ("api", "games");
		form.AddField ("api_2", _idGame);
		form.AddField ("func", "do_wait");
		form.AddField ("hash", _mManager.GetHash ());
		form.AddField ("gid", GlobalData.game_ss_idnt);
		form.AddField ("lid", _lid);
		WWW wwwData = new WWW (GlobalData.URL, form);
		yield return wwwData;
		if (! string.IsNullOrEmpty (wwwData.error)) {
			Debug.Log ("do_wait: " + wwwData.error);
		} else {
			_mManager.AddLogs ("do_wait(0)=" + wwwData.text);
			_strStartState = wwwData.text;
			
			// идём по шагам до конца и разыгрываем всё
			StartCoroutine(StepByStep());
		}
		wwwData.Dispose ();
	}
	
	/// <summary>
	/// Feeds each line to ReadHod without waiting for it to finish. There is a 1.5 s gap between
	/// lines, and a further 3 s after a start_game line so the rebuilt board can settle; lines out
	/// of order are dropped by ReadHod's id check.
	/// </summary>
	private IEnumerator StepByStep()
	{
		yield return new WaitForSeconds(1.0f);
		
		string[] strList = _strStartState.Split ('\n');
		foreach (string str in strList) {
			StartCoroutine (ReadHod (str));
			yield return new WaitForSeconds (1.5f);
			if(str.Contains("start_game"))
				yield return new WaitForSeconds (3.0f);
		}
	}
	
	
	/// <summary>
	/// Enters a match as a spectator: it finds the GUI if needed, sets avatars and the first mover,
	/// builds the scene, restores the board with LoadState and then starts polling.
	/// </summary>
	void RunGuest()
	{
		GlobalData.game_3d_click = false;
		this.idMatch = GlobalData.game_ss_idnt;
		CurrPlayer = -1;

		if(_gGUI == null)
		{
			GameObject _goGui = GameObject.FindGameObjectWithTag ("GUI");
			GameObject goGameGui = _goGui.transform.Find ("GameGUI").gameObject;
			_gGUI = goGameGui.GetComponent<GameGuiBase>();
		}
		
		this._gGUI.ChangeTipOnExit();
		
		string[] states = _strStartState.Split('|');
		string[] strAvas = states [0].Split (',');
		NumPlayers = 2;
		_gGUI.SetNumPlayers (NumPlayers);
		
		// The last entry of the avatar list is the seat that moves next.
		int firstPl = int.Parse(strAvas[strAvas.Length-1]);
		SendNextPlToGUI (firstPl);
		
		for(int i=1; i<NumPlayers+1; i++)
		{
			_gGUI.GetUserInfo(i);
		}
		_gGUI.HideLeftAvas(NumPlayers);
		SetAvasPos (1, NumPlayers);

		StartGame ();
		SetViewCamera ();

		// Scores arrive ';'-separated and the GUI wants them ','-separated, so "3;5" becomes
		// "3,5".
		string[] counts = states[3].Split(';');
		string strCnts = string.Empty;
		for(int i=0; i<counts.Length; i++)
		{
			strCnts += counts[i];
			strCnts += (i<(counts.Length-1)) ? "," : string.Empty;
		}
		this._gGUI.InitCounts (NumPlayers, strCnts);
		StartCoroutine(LoadState (_strStartState));
		_playing = true;
		StartCoroutine(WaitAnswer (1.0f));
	}
	
	/// <summary>
	/// Restores a board from a state string. Field 0 ends with the next mover, field 2 is the last
	/// step id (stored in _lid), and field 4 is ';'-separated: the current deal first, then one
	/// entry per player.
	/// </summary>
	private IEnumerator LoadState (string strState)
	{
		string[] arraySt = strState.Split ('|');
		string[] elem01 = arraySt[0].Split(',');

		int nextPl = int.Parse (elem01 [elem01.Length - 1]);
		_lid = int.Parse (arraySt[2]);
		
		// тут проходимся по раздаче
		string[] strCards = arraySt[4].Split(';');
		// The current deal goes to the next mover's hand area, with the same face-up or face-down
		// rule as a live deal.
		string[] newCards = strCards[0].Split(',');
		StartCoroutine (NewCards (newCards, nextPl));
		
		for (int i=1; i<3; i++) {
			// A player entry holds three row lists split by '-', each a ','-separated card list,
			// so "a,b-c-" puts a and b in line1, c in line2 and leaves line3 empty.
			string[] hands = strCards[i].Split('-');
			if(hands[0].Length > 0)
			{
				string[] handCards = hands[0].Split(',');
				for(int j=0; j<handCards.Length; j++)
				{
					// The first card under the deck is given the wanted card's identity by
					// SwapCart, so each restored card leaves the deck in turn.
					Card[] cards = _posKoloda.GetComponentsInChildren<Card>();
					Card needCard = SwapCart(handCards[j], i, cards[0]);
					
					Transform line = (i==1) ? _pl01.FindChild("line1") : _pl02.FindChild("line1");
					// Finds the first empty slot 1..5 of the row; the null check skips slot names
					// a row does not have.
					for(int k=1; k<6; k++)
					{
						Transform trPlace = line.FindChild ((k).ToString ());
						if(trPlace != null && trPlace.GetComponentsInChildren<Card> ().Length == 0)
						{
							needCard.tr.localRotation = new Quaternion (180.0f, 0.0f, 0.0f, 1.0f);
							PutCardOnPlace(trPlace, needCard, 0.0f, true);
							needCard.tr.localScale = new Vector3(1.0f, 1.0f, 1.0f);
							// Restored cards are locked, so only cards from the current deal can
							// be moved.
							needCard.bCanMove = false;
							Debug.Log ("put: card=" + needCard._type.ToString() + " place=" + trPlace.name);
							break;
						}
					}
				}			
			}
			
			// Same as line1, for the second row list.
			if(hands[1].Length > 0)
			{
				string[] handCards = hands[1].Split(',');
				for(int j=0; j<handCards.Length; j++)
				{
					Card[] cards = _posKoloda.GetComponentsInChildren<Card>();
					Card needCard = SwapCart(handCards[j], i, cards[0]);
					
					Transform line = (i==1) ? _pl01.FindChild("line2") : _pl02.FindChild("line2");
					for(int k=1; k<6; k++)
					{
						Transform trPlace = line.FindChild ((k).ToString ());
						if(trPlace != null && trPlace.GetComponentsInChildren<Card> ().Length == 0)
						{
							needCard.tr.localRotation = new Quaternion (180.0f, 0.0f, 0.0f, 1.0f);
							PutCardOnPlace(trPlace, needCard, 0.0f, true);
							needCard.tr.localScale = new Vector3(1.0f, 1.0f, 1.0f);
							needCard.bCanMove = false;
							Debug.Log ("put: card=" + needCard._type.ToString() + " place=" + trPlace.name);
							break;
						}
					}
				}

			}

			// Same as line1, for the third row list.
			if(hands[2].Length > 0)
			{
				string[] handCards = hands[2].Split(',');
				for(int j=0; j<handCards.Length; j++)
				{
					Card[] cards = _posKoloda.GetComponentsInChildren<Card>();
					Card needCard = SwapCart(handCards[j], i, cards[0]);
					
					Transform line = (i==1) ? _pl01.FindChild("line3") : _pl02.FindChild("line3");
					for(int k=1; k<6; k++)
					{
						Transform trPlace = line.FindChild ((k).ToString ());
						if(trPlace != null && trPlace.GetComponentsInChildren<Card> ().Length == 0)
						{
							needCard.tr.localRotation = new Quaternion (180.0f, 0.0f, 0.0f, 1.0f);
							PutCardOnPlace(trPlace, needCard, 0.0f, true);
							needCard.tr.localScale = new Vector3(1.0f, 1.0f, 1.0f);
							needCard.bCanMove = false;
							Debug.Log ("put: card=" + needCard._type.ToString() + " place=" + trPlace.name);
							break;
						}
					}
				}
			}
		}
		
		// Returns after one frame; the deal itself still runs in NewCards.
		yield return null;
	}

	/// <summary>
	/// Restores a match the local user plays in. The avatar field is "count,id1,id2,next", so
	/// "2,11,22,1" gives two players and seat 1 moves next; the seat is where _mManager._myId
	/// matches, and the user re-enters as a Player with clicks enabled.
	/// </summary>
	void ReloadGame()
	{
		
		string[] states = _strStartState.Split('|');
		string[] strAvas = states [0].Split (',');
		NumPlayers = int.Parse(strAvas[0]);
		_gGUI.SetNumPlayers(NumPlayers);
		// Stops before the last entry, which is the next mover and not an id.
		for(int i=1; i<strAvas.Length-1; i++)
		{
			if(_mManager._myId == int.Parse(strAvas[i]))
			{
				CurrPlayer = i;
				break;
			}
		}
		
		this.idMatch = GlobalData.game_ss_idnt;
		GlobalData.game_u = CurrPlayer;
		GlobalData.game_numPls = NumPlayers;
		_gGUI.SetNumPlayers(NumPlayers);
		_gGUI.SetMySelf(CurrPlayer, 2);
		for(int i=1; i<strAvas.Length-1; i++)
		{
			_gGUI.GetUserInfo(i);
		}
		_gGUI.HideLeftAvas(NumPlayers);

		string[] counts = states[3].Split(';');
		string strCnts = string.Empty;
		for(int i=0; i<counts.Length; i++)
		{
			strCnts += counts[i];
			strCnts += (i<(counts.Length-1)) ? "," : string.Empty;
		}
		this._gGUI.InitCounts(NumPlayers, strCnts);
		
		int firstPl = int.Parse(strAvas[strAvas.Length-1]);
		SendNextPlToGUI (firstPl);
		
		StartGame ();
		SetViewCamera ();
		
		StartCoroutine(LoadState (_strStartState));
		_playing = true;
		GlobalData.game_3d_click = true;
		// From here on the restored user is treated as a seated player.
		enterStatus = ENTER_STATUS.Player;
		
		StartCoroutine(WaitAnswer (1.0f));
	}

	/// <summary>
	/// After waitTime it posts init. An answer longer than three characters is read as
	/// "seat;matchId": the seat and match id go into GlobalData, polling starts, and the GUI
	/// avatars and scores are set up. Shorter answers and errors leave the game idle apart from a
	/// log line.
	/// </summary>
	private IEnumerator InitGameData (float waitTime)
	{
		yield return new WaitForSeconds (waitTime);
		WWWForm form = new WWWForm ();
		form.AddField ("api", "games");
		form.AddField ("api_2", _idGame);
		form.AddField ("func", "init");
		form.AddField ("hash", _mManager.GetHash ());
		
		WWW wwwData = new WWW (GlobalData.URL, form);
		yield return wwwData;
		if (! string.IsNullOrEmpty (wwwData.error)) {
			_mManager.AddLogs ("init: " + wwwData.error);
		} else if (wwwData.text.Length > 3) {
			string[] strings = wwwData.text.Split(';');
			_mManager.AddLogs ("init: " + wwwData.text);
			CurrPlayer = int.Parse(strings[0]);
			NumPlayers = 2;
			
			myGoing = false;
			idMatch = int.Parse (strings [1]);
			
			GlobalData.game_ss_type = _idGame;
			GlobalData.game_ss_idnt = idMatch;
			GlobalData.game_u = CurrPlayer;
			GlobalData.game_numPls = NumPlayers;
			GlobalData.game_3d_click = true;
			_playing = true;
			
			StartCoroutine(WaitAnswer (1.0f));

			GameObject _goGui = GameObject.FindGameObjectWithTag ("GUI");
			if (_goGui != null) {
				GameObject goGameGui = _goGui.transform.Find ("GameGUI").gameObject;
				GameGuiBase gameGui = goGameGui.GetComponent<GameGuiBase> ();
				gameGui.SetMySelf (CurrPlayer, NumPlayers);
				for (int i=1; i<NumPlayers+1; i++) {
					gameGui.GetUserInfo (i);
				}
				gameGui.InitCounts (NumPlayers);
				gameGui.HideLeftAvas (NumPlayers);
			}
		}	
		wwwData.Dispose ();
	}

	/// <summary>
	/// Polls do_wait every waitTime seconds while _playing is true, sending the match id and _lid;
	/// DestroyData ends the loop by clearing _playing.
	/// </summary>
	private IEnumerator WaitAnswer(float waitTime)
	{
		while(_playing)
		{
			yield return new WaitForSeconds (waitTime);

			// cheking for answer
			WWWForm form = new WWWForm ();
			form.AddField ("api", "games");
			form.AddField ("api_2", _idGame);
			form.AddField ("func", "do_wait");
			form.AddField ("hash", _mManager.GetHash ());
			form.AddField ("gid", idMatch);
			form.AddField ("lid", _lid);
			
			WWW wwwData = new WWW (GlobalData.URL, form);

			yield return wwwData;
			if (! string.IsNullOrEmpty (wwwData.error)) {
				_mManager.AddLogs ("do_wait: " + wwwData.error);
			} else if (wwwData.text.Length > 3 && wwwData.text != _lastStep) {
				_lastStep = wwwData.text;
				_mManager.AddLogs("do_wait:" + _lastStep);
				Debug.Log("do_wait:" + _lastStep);
				string[] strList = _lastStep.Split ('\n');
				foreach (string str in strList) {
					StartCoroutine(ReadHod(str));
					// Gives each record a second and then holds while a start_game rebuild is
					// pending, so later records are not applied to the old board.
					yield return new WaitForSeconds(1.0f);
					while(_waitingStep)
					{
						yield return new WaitForSeconds (0.25f);
					}
				}
			}
			wwwData.Dispose ();
		}
	}

	/// <summary>
	/// Sends one move and retries every second until the server answers with text. "ok" sends the
	/// rest of the hand back to the deck; any other answer unlocks the sent cards, shows the send
	/// button again and hands the turn back to the local user.
	/// </summary>
	private IEnumerator SendDoHod(string strHod)
	{
		if(_mManager == null)
			yield break;
		
		// Clicks are off while the move is in flight and come back on after the loop ends, whether
		// by an answer or by _playing going false.
		GlobalData.game_3d_click = false;
		while(_playing)
		{
			WWWForm form = new WWWForm ();
			form.AddField ("api", "games");
			form.AddField ("api_2", _idGame);
			form.AddField ("func", "do_hod");
			form.AddField ("hash", _mManager.GetHash ());
			form.AddField ("gid", idMatch);
			form.AddField ("hod", strHod);
			WWW wwwData = new WWW (GlobalData.URL, form);
			yield return wwwData;
			if (! string.IsNullOrEmpty (wwwData.error))
			{
				_mManager.AddLogs("do_hod: " + wwwData.error);
				wwwData.Dispose();
			}
			else if(wwwData.text.Length > 0)
			{
				if(wwwData.text == "ok")
				{
					ResetCards(CurrPlayer);
				}
				else
				{
					myGoing = true;
					for(int i=0; i<_cardsSending.Count; i++)
					{
						_cardsSending[i].bCanMove = true;
					}
					if(CurrPlayer == 1)
					{
						trBtnSend1.gameObject.SetActive(true);
					}
					else if(CurrPlayer == 2)
					{
						trBtnSend2.gameObject.SetActive(true);
					}
				}
				_mManager.AddLogs("do_hod: " + wwwData.text + " send: "+strHod);
				wwwData.Dispose();
				// A non-empty answer ends the retries; errors and empty answers fall through to
				// the one-second wait.
				break;
			}
			yield return new WaitForSeconds (1.0f);
		}
		GlobalData.game_3d_click = true;
	}

	/// <summary>
	/// Applies one record "id;seat;payload;next". Seat 0 carries match events (start_game, chet,
	/// chet_end, end_game); any other seat carries that player's new cards or a placed card. The
	/// turn indicator is updated first for every record that passes the id check.
	/// </summary>
	private IEnumerator ReadHod(string strData)
	{
		string[] answer = strData.Split(';');
		// A record that is not newer than _lid has been applied already, so it is logged and
		// skipped.
		int getLid = int.Parse (answer [0]);
		if (getLid <= _lid) {
			_mManager.AddLogs("!lids!: getLid=" + getLid + " _lid=" + _lid);
			yield break;
		}
		_lid = getLid;
		int numPlayer = int.Parse(answer[1]);
		int nextPl = int.Parse(answer[3]);
		SendNextPlToGUI (nextPl);
		
		if (numPlayer == 0) {
			string[] strHod = answer[2].Split(',');
			if(strHod[0] == "start_game")
			{
				// The flag is cleared by RestartGame, which runs just below, or by a later
				// start_game record.
				_waitingStep = true;
				_gameCount.text = strHod[1] + "/" + strHod[2];
				this.RestartGame(nextPl);
				// The wait is 0.1 s for the first game or when isPlayer is set, and 3 s otherwise.
				yield return new WaitForSeconds ((_numGames == 0 || isPlayer) ? 0.1f : 3.0f);
				yield break;
			}
			
			// "chet" and "chet_end" both carry two score values joined as "x,y": the first goes to
			// SendToGuiChet and the second to GameStatusCounts.
			if(strHod[0] == "chet" || strHod[0] == "chet_end")
			{
				if(strHod[0] == "chet")
				{
					SendToGuiChet(strHod[1] + "," + strHod[2], true);
				}
				else
				{
					_gGUI.GameStatusCounts(strHod[1] + "," + strHod[2]);
				}
			}
			
			if(strHod[0] == "end_game")
			{
				int result = int.Parse(strHod[1]);
				_gGUI.GameStatusShow(result);
				// Prize values start at index 2 and are numbered from 1, so "end_game,r,a,b" calls
				// PrizesSet(1,2,a) and PrizesSet(2,2,b).
				for(int i=2; i<strHod.Length; i++)
				{
					_gGUI.PrizesSet(i-1, 2, strHod[i]);
				}
			}
		} else {		
			string[] strHod = answer[2].Split(',');
			if(strHod[0] == "cards")
			{
				// New cards for one player clear the opponent's hand area back into the deck
				// first (a spectator's or replay's opponent is the other one than the receiver).
				ResetCards((enterStatus == ENTER_STATUS.Player ? CurrPlayer : numPlayer) == 1 ? 2 : 1);
				// Drops the "cards" tag, leaving just the card names for NewCards.
				string[] cards = new string[strHod.Length-1];
				for(int i=0; i<strHod.Length-1; i++)
				{
					cards[i] = strHod[1+i];
				}
				StartCoroutine (NewCards (cards, numPlayer));
				// Bonuses are worked out for the other seat's rows, not the receiver's.
				BonusesCalculate (numPlayer == 1 ? 2 : 1);
				SetActiveUser(nextPl);
			}
			else if(strHod[0] == "hod" && (numPlayer != CurrPlayer || isPlayer))
			{
				// Moves by the local seat are already on its board, so only the other seat's moves
				// are drawn, unless isPlayer is set. strHod[1] is the card and strHod[2] the row.
				string strPl = strHod[2];
				
				Transform trPos = (numPlayer == 1) ? _pos01Cards : _pos02Cards;
				Card[] cards = trPos.GetComponentsInChildren<Card>();
				if(cards.Length != 0)
				{
					// The first card shown in the mover's hand area takes on the played card's
					// identity, so a face-down opponent card becomes the right one before it is
					// placed.
					Card needCard = SwapCart(strHod[1], numPlayer, cards[0]);
					// Row "1" and "2" select line1 and line2; any other value falls to line3 of
					// player two or player one.
					Transform line = (numPlayer == 1 && strPl == "1") ? _pl01.FindChild("line1") :
									(numPlayer == 1 && strPl == "2") ? _pl01.FindChild("line2") :
									(numPlayer == 1 && strPl == "3") ? _pl01.FindChild("line3") :
									(numPlayer == 2 && strPl == "1") ? _pl02.FindChild("line1") : 
									(numPlayer == 2 && strPl == "2") ? _pl02.FindChild("line2") : 
						_pl02.FindChild("line3");
					for(int i=1; i<6; i++)
					{
						Transform trPlace = line.FindChild ((i).ToString ());
						if(trPlace != null && trPlace.GetComponentsInChildren<Card> ().Length == 0)
						{
							needCard.tr.localRotation = new Quaternion (180.0f, 0.0f, 0.0f, 1.0f);
							PutCardOnPlace(trPlace, needCard, 0.0f, true);
							needCard.bCanMove = false;
							Debug.Log ("put: card=" + needCard._type + " place=" + trPlace.name);
							break;
						}
					}
					
					// Only reached when the hand area had a card to take.
					yield return new WaitForSeconds (1.0f);
				}
			}
		}
	}
	
	/// <summary>
	/// Turns held mouse buttons into actions while play and clicks are enabled. A hit on an own
	/// empty slot marks it as the target; a hit on a card either swaps it with an already placed
	/// selected card or selects it; a hit on an own hand slot sends the selected card back. If both
	/// a card and a target slot are then set, the card is placed.
	/// </summary>
	public override void GameLateUpdate()
	{
		if( !_playing ||
		   !GlobalData.game_3d_click)
		{
			return;
		}
		// Fire2 (click01) also cancels a half-made selection when no placement completes.
		bool click01 = (Input.GetButton("Fire2"));
		bool click02 = (Input.GetButton("Fire1"));
		if (click02 || click01) {
			if(Time.time > _nextTimerHit)
			{
				Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
				if(Physics.Raycast(ray, out _hInfo, 300.0f))
				{
					_nextTimerHit = Time.time + 0.4f;
					Transform tr = _hInfo.collider.gameObject.transform;
					Card card = _hInfo.collider.gameObject.GetComponent<Card>();
					if(IsMyPlace(tr))
					{
						Place place = tr.GetComponent<Place>();
						// Slots already holding a card cannot be chosen as a target.
						if(!place.bBusy)
						{
							_placeSelVis.transform.parent = tr;
							_placeSelVis.transform.localPosition = new Vector3(0.0f, -0.5f, 0.0f);
							_placeSelVis.transform.localScale = Vector3.zero;
							iTween.ScaleTo(_placeSelVis, iTween.Hash("scale", new Vector3(5.4f, 1.0f, 7.4f), "islocal", true, "time", 0.3f, "easetype", "easeOutCubic"));
							_trPlaceSel = tr;
						}
					}
					else if(card != null)
					{
						bool cardCanTouch = IsCardCanTouch(card);
						// When the first selection and the new card both sit on slots, the two
						// cards trade slots instead of the new card being selected.
						if(cardCanTouch && _selMyCard != null && _selMyCard._place != null && card._place != null)
						{
							StartCoroutine(RePlace(_selMyCard, card, 0.0f));
							StartCoroutine(ClearSelVis(0.2f));
							_trPlaceSel = null;
							_selMyCard = null;
						}
						else if(cardCanTouch)
						{
							_cardSelVis.transform.parent = tr;
							_cardSelVis.transform.localPosition = new Vector3(0.0f, -0.5f, 0.0f);
							_cardSelVis.transform.localScale = Vector3.zero;
							iTween.ScaleTo(_cardSelVis, iTween.Hash("scale", new Vector3(5.4f, 1.0f, 7.4f), "islocal", true, "time", 0.3f, "easetype", "easeOutCubic"));
							_selMyCard = card;
						}
					}
					else if(IsCardPlace(tr))
					{
						// Returning a card needs a card that is selected and still movable.
						if(IsCardCanTouch(_selMyCard))
						{
							StartCoroutine(PutCardBack(tr, _selMyCard, 0.0f));
							_selMyCard = null;
							StartCoroutine(ClearSelVis(0.2f));
							StartCoroutine(ReGroupCards(0.5f));
							StartCoroutine(IsShowButtonEnd(0.3f));
						}
					}
				}
				// Checked after every accepted click, even one that hit nothing, so clicking a
				// card then a slot (or a slot then a card) both complete a placement.
				if(_selMyCard != null && _trPlaceSel != null)
				{
					PutCardOnPlace(_trPlaceSel, _selMyCard, 0.2f, true);
					StartCoroutine(ClearSelVis(0.2f));
					StartCoroutine(ReGroupCards(0.2f));
					StartCoroutine(IsShowButtonEnd(0.3f));
					_trPlaceSel = null;
					_selMyCard = null;
					
				}
				else
				if(click01)
				{
					if(_trPlaceSel != null || _selMyCard != null)
					{
						StartCoroutine(ClearSelVis(0.0f));
						_trPlaceSel = null;
						_selMyCard = null;
					}
				}
			}
		}
		// Runs whenever clicks are accepted, not only on a click.
		if(_bonusUpate)
		{
			BonusesMoving ();
		}
	}
	
	/// <summary>
	/// After startDelay, detaches both markers and parks them at the origin.
	/// </summary>
	private IEnumerator ClearSelVis(float startDelay)
	{
		yield return new WaitForSeconds (startDelay);
		_placeSelVis.transform.parent = null;
		_placeSelVis.transform.position = vZero;
		_cardSelVis.transform.parent = null;
		_cardSelVis.transform.position = vZero;
	}
	
	/// <summary>
	/// Lays out the cards left in the local hand by count: more than five go to lineFantasy, four
	/// or five to lineBig, two or three to lineSmall, and one goes to lineSmall slot "2" instead of
	/// "1". An empty hand is left alone.
	/// </summary>
	private IEnumerator ReGroupCards(float startDelay)
	{
		yield return new WaitForSeconds (startDelay);
		Transform trPos = (CurrPlayer == 1) ? _pos01Cards : _pos02Cards;
		Card[] cards = trPos.GetComponentsInChildren<Card>();
		if(cards.Length > 5)
		{
			trPos = trPos.FindChild("lineFantasy");
			
			for(int i=0; i<cards.Length; i++)
			{
				Vector3 pos = trPos.FindChild((i+1).ToString ()).localPosition;
				cards[i].tr.parent = trPos;
				iTween.MoveTo(cards[i].gameObject, iTween.Hash("position", new Vector3(pos.x, pos.y, pos.z), "islocal", true, "time", 0.4f, "easetype", "easeOutCubic"));
			}
		}
		else if(cards.Length == 5 || cards.Length == 4)
		{
			trPos = trPos.FindChild("lineBig");
			for(int i=0; i<cards.Length; i++)
			{
				Vector3 pos = trPos.FindChild((i+1).ToString ()).localPosition;
				cards[i].tr.parent = trPos;
				iTween.MoveTo(cards[i].gameObject, iTween.Hash("position", new Vector3(pos.x, pos.y, pos.z), "islocal", true, "time", 0.4f, "easetype", "easeOutCubic"));
			}
		}
		else if(cards.Length == 3 || cards.Length == 2)
		{
			trPos = trPos.FindChild("lineSmall");
			for(int i=0; i<cards.Length; i++)
			{
				Vector3 pos = trPos.FindChild((i+1).ToString ()).localPosition;
				cards[i].tr.parent = trPos;
				iTween.MoveTo(cards[i].gameObject, iTween.Hash("position", new Vector3(pos.x, pos.y, pos.z), "islocal", true, "time", 0.4f, "easetype", "easeOutCubic"));
			}
		}
		else if(cards.Length == 1)
		{
			trPos = trPos.FindChild("lineSmall");
			for(int i=0; i<cards.Length; i++)
			{
				Vector3 pos = trPos.FindChild((i+2).ToString ()).localPosition;
				cards[i].tr.parent = trPos;
				iTween.MoveTo(cards[i].gameObject, iTween.Hash("position", new Vector3(pos.x, pos.y, pos.z), "islocal", true, "time", 0.4f, "easetype", "easeOutCubic"));
			}
		}
	}
	
	/// <summary>
	/// Resets per-game state for a new game and counts it in _numGames. It tears down the scene
	/// with ClearGameDataEndExit(false), rebuilds it through StartGame (which makes a new set of
	/// cards and a new _cardsSending list), hides the markers, send buttons and bonus labels, and
	/// then sets the active seat.
	/// </summary>
	private void RestartGame(int nextPl)
	{
		myGoing = false;
		_trPlaceSel = null;
		_numCardsOnStart = 0;
		_bonusUpate = false;
		_numGames ++;
		ClearGameDataEndExit (false);
		StartGame ();
		SetViewCamera ();
		_cardSelVis.transform.localScale = vZero;
		_placeSelVis.transform.localScale = vZero;
		trBtnSend1.gameObject.SetActive (false);
		trBtnSend2.gameObject.SetActive (false);
		HideBonuses ();
		if(isGuest)
			_waitingStep = false;
		SetActiveUser (nextPl);
		// Releases WaitAnswer, which holds while this flag is set.
		_waitingStep = false;
	}
	
	/// <summary>
	/// Marks the local user as mover when nextPl is its seat (it never clears myGoing). On a change
	/// of mover it plays the board tweens: seat 2 plays pl01 forward and pl02 in reverse, and seat
	/// 1 does the opposite. It then lets the bonus labels follow the boards for half a second.
	/// </summary>
	private void SetActiveUser(int nextPl)
	{
		if(nextPl == CurrPlayer)
			myGoing = true;
		if(_nextPl == nextPl)
			return;
		if(nextPl == 2)
		{
			_pl01.GetComponent<TweenPosition>().PlayForward();
			_pl01.GetComponent<TweenScale>().PlayForward();
			_pl02.GetComponent<TweenPosition>().PlayReverse();
			_pl02.GetComponent<TweenScale>().PlayReverse();
		}
		else if(nextPl == 1)
		{
			_pl01.GetComponent<TweenPosition>().PlayReverse();
			_pl01.GetComponent<TweenScale>().PlayReverse();
			_pl02.GetComponent<TweenPosition>().PlayForward();
			_pl02.GetComponent<TweenScale>().PlayForward();
		}
		_nextPl = nextPl;
		StartCoroutine(BonusesReplace());
	}
	
	/// <summary>
	/// After 0.2 s, deals strCards into seat toPl's hand area. Named cards are taken from the deck
	/// by type; an "n_a" first entry instead takes that many deck cards in order and shows them
	/// face down.
	/// </summary>
	private IEnumerator NewCards(string[] strCards, int toPl)
	{
		yield return new WaitForSeconds (0.2f);
		if(strCards.Length == 0)
			yield break;
		
		List<Card> cards = new List<Card>();
		Card[] cardsKol = _posKoloda.GetComponentsInChildren<Card>();
		// Only the first entry decides whether the deal is shown face up.
		bool areCardsShow = strCards[0] != "n_a";
		if(areCardsShow)
		{
			foreach(string strNeed in strCards)
			{
				GlobalData.CARD cardType = ParseCard(strNeed);
				// Takes the first deck card of that type, and nothing if the deck has none.
				foreach(Card card in cardsKol.Where(card => card._type == cardType))
				{
					cards.Add (card);
					break;
				}
			}
		}
		else
		{
			for(int i=0; i<strCards.Length; i++)
			{
				cards.Add (cardsKol[i]);
			}
		}
		
		// Kept so IsShowButtonEnd and SendToServer can tell when the deal has been placed.
		_numCardsOnStart = strCards.Length;
		// For each seat, more than five cards use lineFantasy, exactly five use lineBig and
		// exactly three use lineSmall.
		Transform trPos = (toPl == 1 && strCards.Length > 5) ? _pos01Cards.FindChild("lineFantasy") :
			(toPl == 1 && strCards.Length == 5) ? _pos01Cards.FindChild("lineBig") : 
				(toPl == 1 && strCards.Length == 3) ? _pos01Cards.FindChild("lineSmall") :
					(toPl == 2 && strCards.Length > 5) ? _pos02Cards.FindChild("lineFantasy") :
						(toPl == 2 && strCards.Length == 5) ? _pos02Cards.FindChild("lineBig") : _pos02Cards.FindChild("lineSmall");
		
		float delay = 0.0f;
		for(int i=0; i<cards.Count; i++)
		{
			Vector3 pos = trPos.FindChild((i+1).ToString ()).localPosition;
			Card card = cards[i];
			card.tr.parent = trPos;
			card.tr.localPosition = vZero;
			card.tr.localRotation = new Quaternion (areCardsShow ? 180 : 0.0f, 0.0f, 0.0f, 1.0f);
			
			// The wait grows by 0.06 s per card and each wait adds to the last, so cards start
			// moving at 0, 0.06, 0.18, 0.36 and 0.6 s.
			yield return new WaitForSeconds(delay);
			card.tr.DOLocalMove (new Vector3 (pos.x, pos.y, pos.z), 0.5f);
			card.tr.DOScale (vOne, 0.5f);
			delay += 0.06f;
		}
	}
	
	/// <summary>
	/// Parents the card to the slot, links card and slot to each other, and tweens it to one unit
	/// below the slot's origin at full scale over 0.5 s.
	/// </summary>
	private void PutCardOnPlace(Transform trPlace, Card card, float startDelay, bool waitEnd)
	{
		card.tr.parent = trPlace;
		Place place = trPlace.GetComponent<Place>();
		card._place = place;
		place._card = card;
		card.tr.DOLocalMove (Vector3.down, 0.5f);
		card.tr.DOScale (vOne, 0.5f);
	}
	
	/// <summary>
	/// Unlinks card and slot both ways, parents the card to the hand slot tr and tweens it to one
	/// unit below it.
	/// </summary>
	private IEnumerator PutCardBack(Transform tr, Card card, float startDelay)
	{
		yield return new WaitForSeconds (startDelay);
		card._place._card = null;
		card._place = null;
		card.tr.parent = tr;
		card.tr.DOLocalMove (Vector3.down, 0.5f);
	}
	
	/// <summary>
	/// Moves every card in seat toPl's hand area under the deck and slides it 10 units left (seat
	/// 1) or right (seat 2) over 0.4 s; ToKoloda then snaps each card to the deck's origin.
	/// </summary>
	private void ResetCards(int toPl)
	{
		Transform trPos = (toPl == 1) ? _pos01Cards : _pos02Cards;
		Card[] cards = trPos.GetComponentsInChildren<Card>();
		for(int i=0; i<cards.Length; i++)
		{
			// Changing the parent first makes the slide start from the card's position relative to
			// the deck.
			cards[i].tr.parent = _posKoloda;
			if(toPl == 1)
			{
				cards[i].tr.DOLocalMoveX(cards[i].tr.localPosition.x - 10.0f, 0.4f);
			}
			else
			{
				cards[i].tr.DOLocalMoveX(cards[i].tr.localPosition.x + 10.0f, 0.4f);
			}
		}
		StartCoroutine(ToKoloda(cards));
	}
	
	/// <summary>
	/// Runs once the 0.4 s slide has finished.
	/// </summary>
	private IEnumerator ToKoloda(Card[] cards)
	{
		yield return new WaitForSeconds(0.4f);
		for(int i=0; i<cards.Length; i++)
		{
			cards[i].tr.localPosition = vZero;
		}
	}
	
	/// <summary>
	/// Gives each of two placed cards the other's slot; PutCardOnPlace relinks both slots.
	/// </summary>
	private IEnumerator RePlace(Card card01, Card card02, float startDelay)
	{
		yield return new WaitForSeconds (startDelay);
		Place place01 = card01._place;
		Place place02 = card02._place;
		PutCardOnPlace(place02.transform, card01, 0.0f, false);
		PutCardOnPlace(place01.transform, card02, 0.3f, false);
	}
	
	/// ///////////////////////////////////////////////// BONUSES /////////////////////////////////////////////////
	
	private IEnumerator BonusesReplace()
	{
		// Opens a 0.5 s window in which GameLateUpdate keeps the bonus labels on the boards while
		// the tweens move them.
		_bonusUpate = true;
		yield return new WaitForSeconds (0.5f);
		_bonusUpate = false;
	}
	
	/// <summary>
	/// Projects each board's row anchors into GUI space and moves the six labels there. Player
	/// one's labels sit 0.06 left of slot "1"; player two's sit 0.06 right of slot "5" for rows 1
	/// and 2 and of slot "3" for row 3.
	/// </summary>
	private void BonusesMoving()
	{
		if( _pl01 == null)
			return;
		
		Vector3 pos = _pl01.FindChild("line1").FindChild("1").position;
		trCounts [0].position = GlobalData.Get2dPos(_camera, pos, cameraGUI2d) - new Vector3(0.06f, 0.0f, 0.0f);
		
		pos = _pl01.FindChild ("line2").FindChild ("1").position;
		trCounts [1].position = GlobalData.Get2dPos (_camera, pos, cameraGUI2d) - new Vector3(0.06f, 0.0f, 0.0f);
		
		pos = _pl01.FindChild ("line3").FindChild ("1").position;
		trCounts [2].position = GlobalData.Get2dPos (_camera, pos, cameraGUI2d) - new Vector3(0.06f, 0.0f, 0.0f);
		
		pos = _pl02.FindChild ("line1").FindChild ("5").position;
		trCounts [3].position = GlobalData.Get2dPos (_camera, pos, cameraGUI2d) + new Vector3(0.06f, 0.0f, 0.0f);
		
		pos = _pl02.FindChild ("line2").FindChild ("5").position;
		trCounts [4].position = GlobalData.Get2dPos (_camera, pos, cameraGUI2d) + new Vector3(0.06f, 0.0f, 0.0f);
		
		pos = _pl02.FindChild ("line3").FindChild ("3").position;
		trCounts [5].position = GlobalData.Get2dPos (_camera, pos, cameraGUI2d) + new Vector3(0.06f, 0.0f, 0.0f);
	}
	
	/// <summary>
	/// For each row of seat toPl's board, asks GlobalData.CheckCardsCombo for a combination. For a
	/// match it reorders the row so the returned cards fill slots 1..n in that order, then shows
	/// the row's bonus. Rows without a combination leave their label as it was.
	/// </summary>
	private void BonusesCalculate(int toPl)
	{
		Transform plTr = (toPl == 1) ? _pl01 : _pl02;
		Card[] cards = plTr.FindChild ("line1").GetComponentsInChildren<Card> ();
		// Every card in the row is re-parented and relinked to its new slot.
		GlobalData.ComboResult result = GlobalData.CheckCardsCombo (cards);
		if (result.ComboType != GlobalData.CardCombo.NoCombo) {
			Transform lineTr = plTr.FindChild ("line1");
			for(int i=0; i<result.cards.Length; i++)
			{
				Transform place = lineTr.FindChild ((i+1).ToString ());
				Place p = place.GetComponent<Place>();
				result.cards[i].tr.parent = place;
				result.cards[i]._place = p;
				p._card = result.cards[i];
				result.cards[i].tr.DOLocalMove (Vector3.down, 0.2f);
			}
			int bonus = Calcl(result.ComboType, 1);
			ShowBonuses(toPl, 1, bonus);
		}
		
		cards = plTr.FindChild ("line2").GetComponentsInChildren<Card> ();
		result = GlobalData.CheckCardsCombo (cards);
		if (result.ComboType != GlobalData.CardCombo.NoCombo) {
			Transform lineTr = plTr.FindChild ("line2");
			for(int i=0; i<result.cards.Length; i++)
			{
				Transform place = lineTr.FindChild ((i+1).ToString ());
				Place p = place.GetComponent<Place>();
				result.cards[i].tr.parent = place;
				result.cards[i]._place = p;
				p._card = result.cards[i];
				result.cards[i].tr.DOLocalMove (Vector3.down, 0.2f);
			}
			int bonus = Calcl(result.ComboType, 2);
			ShowBonuses(toPl, 2, bonus);
		}
		
		cards = plTr.FindChild ("line3").GetComponentsInChildren<Card> ();
		result = GlobalData.CheckCardsCombo (cards);
		if (result.ComboType != GlobalData.CardCombo.NoCombo) {
			Transform lineTr = plTr.FindChild ("line3");
			for(int i=0; i<result.cards.Length; i++)
			{
				Transform place = lineTr.FindChild ((i+1).ToString ());
				Place p = place.GetComponent<Place>();
				result.cards[i].tr.parent = place;
				result.cards[i]._place = p;
				p._card = result.cards[i];
				result.cards[i].tr.DOLocalMove (Vector3.down, 0.2f);
			}
			int bonus = Calcl(result.ComboType, 3);
			ShowBonuses(toPl, 3, bonus);
		}
	}
	
	/// <summary>
	/// Bonus points for a combination in row lineNum. Row 1 pays RoyalFlush 25, StraightFlush 15,
	/// Four 10, FullHouse 6, Flush 4, Straight 2 and otherwise 0. Row 2 pays double those, so a
	/// Flush is worth 8.
	/// </summary>
	private int Calcl(GlobalData.CardCombo comboType, int lineNum)
	{
		int num = 0;
		if (lineNum == 1) {
			num = (comboType == GlobalData.CardCombo.RoyalFlush) ? 25 :
				(comboType == GlobalData.CardCombo.StraightFlush) ? 15 :
				(comboType == GlobalData.CardCombo.Four) ? 10 :
				(comboType == GlobalData.CardCombo.FullHouse) ? 6 :
				(comboType == GlobalData.CardCombo.Flush) ? 4 :
				(comboType == GlobalData.CardCombo.Straight) ? 2 : 0;
		} else if (lineNum == 2) {
			num = (comboType == GlobalData.CardCombo.RoyalFlush) ? 25 :
				(comboType == GlobalData.CardCombo.StraightFlush) ? 15 :
				(comboType == GlobalData.CardCombo.Four) ? 10 :
				(comboType == GlobalData.CardCombo.FullHouse) ? 6 :
				(comboType == GlobalData.CardCombo.Flush) ? 4 :
				(comboType == GlobalData.CardCombo.Straight) ? 2 : 0;
			num *= 2;
			// In row 2, three of a kind is worth a flat 2.
			if(comboType >= GlobalData.CardCombo.Set222 && comboType <= GlobalData.CardCombo.SetAAA)
				num = 2;
		} else if (lineNum == 3) {
				// Row 3 pays pairs from 66 worth 1 up to AA worth 9, and sets from 222 worth 10 up
				// to AAA worth 22, so PairQQ gives 7 and SetKKK gives 21.
				num = (comboType == GlobalData.CardCombo.Pair66) ? 1 : 
				(comboType == GlobalData.CardCombo.Pair77) ? 2 : 
				(comboType == GlobalData.CardCombo.Pair88) ? 3 : 
				(comboType == GlobalData.CardCombo.Pair99) ? 4 : 
				(comboType == GlobalData.CardCombo.Pair1010) ? 5 : 
				(comboType == GlobalData.CardCombo.PairJJ) ? 6 : 
				(comboType == GlobalData.CardCombo.PairQQ) ? 7 : 
				(comboType == GlobalData.CardCombo.PairKK) ? 8 : 
				(comboType == GlobalData.CardCombo.PairAA) ? 9 : 0;
			if(num == 0)
			{
					num = (comboType == GlobalData.CardCombo.Set222) ? 10 : 
					(comboType == GlobalData.CardCombo.Set333) ? 11 : 
					(comboType == GlobalData.CardCombo.Set444) ? 12 : 
					(comboType == GlobalData.CardCombo.Set555) ? 13 : 
					(comboType == GlobalData.CardCombo.Set666) ? 14 : 
					(comboType == GlobalData.CardCombo.Set777) ? 15 : 
					(comboType == GlobalData.CardCombo.Set888) ? 16 : 
					(comboType == GlobalData.CardCombo.Set999) ? 17 : 
					(comboType == GlobalData.CardCombo.Set101010) ? 18 : 
					(comboType == GlobalData.CardCombo.SetJJJ) ? 19 : 
					(comboType == GlobalData.CardCombo.SetQQQ) ? 20 : 
					(comboType == GlobalData.CardCombo.SetKKK) ? 21 : 
					(comboType == GlobalData.CardCombo.SetAAA) ? 22 : 0;
			}
		}
		return num;
	}
	
	/// <summary>
	/// Puts the bonus label for seat toPl and row lineNum at the same anchor BonusesMoving uses,
	/// writes the number into its "txt" label and hides it when the bonus is 0.
	/// </summary>
	private void ShowBonuses(int toPl, int lineNum, int numBonus)
	{
		if (_pl01 == null)
			return;
		
		if (toPl == 1) {
			if (lineNum == 1) {
				Vector3 pos = _pl01.FindChild ("line1").FindChild ("1").position;
				trCounts [0].position = GlobalData.Get2dPos (_camera, pos, cameraGUI2d) - new Vector3 (0.06f, 0.0f, 0.0f);
				trCounts [0].FindChild ("txt").GetComponent<UILabel> ().text = numBonus.ToString ();
				trCounts [0].gameObject.SetActive (numBonus != 0);
			} else if (lineNum == 2) {
				Vector3 pos = _pl01.FindChild ("line2").FindChild ("1").position;
				trCounts [1].position = GlobalData.Get2dPos (_camera, pos, cameraGUI2d) - new Vector3 (0.06f, 0.0f, 0.0f);
				trCounts [1].FindChild ("txt").GetComponent<UILabel> ().text = numBonus.ToString ();
				trCounts [1].gameObject.SetActive (numBonus != 0);
			} else if (lineNum == 3) {
				Vector3 pos = _pl01.FindChild ("line3").FindChild ("1").position;
				trCounts [2].position = GlobalData.Get2dPos (_camera, pos, cameraGUI2d) - new Vector3 (0.06f, 0.0f, 0.0f);
				trCounts [2].FindChild ("txt").GetComponent<UILabel> ().text = numBonus.ToString ();
				trCounts [2].gameObject.SetActive (numBonus != 0);
			}
		} else if (toPl == 2) {
			if (lineNum == 1) {
				Vector3 pos = _pl02.FindChild ("line1").FindChild ("5").position;
				trCounts [3].position = GlobalData.Get2dPos (_camera, pos, cameraGUI2d) + new Vector3 (0.06f, 0.0f, 0.0f);
				trCounts [3].FindChild ("txt").GetComponent<UILabel> ().text = numBonus.ToString ();
				trCounts [3].gameObject.SetActive (numBonus != 0);
			} else if (lineNum == 2) {
				Vector3 pos = _pl02.FindChild ("line2").FindChild ("5").position;
				trCounts [4].position = GlobalData.Get2dPos (_camera, pos, cameraGUI2d) + new Vector3 (0.06f, 0.0f, 0.0f);
				trCounts [4].FindChild ("txt").GetComponent<UILabel> ().text = numBonus.ToString ();
				trCounts [4].gameObject.SetActive (numBonus != 0);
			} else if (lineNum == 3) {
				Vector3 pos = _pl02.FindChild ("line3").FindChild ("3").position;
				trCounts [5].position = GlobalData.Get2dPos (_camera, pos, cameraGUI2d) + new Vector3 (0.06f, 0.0f, 0.0f);
				trCounts [5].FindChild ("txt").GetComponent<UILabel> ().text = numBonus.ToString ();
				trCounts [5].gameObject.SetActive (numBonus != 0);
			}
		}
	}
	
	/// <summary>
	/// Hides all six labels, which assumes Start created them.
	/// </summary>
	private void HideBonuses()
	{
		for (int i=0; i<6; i++) {
			trCounts [i].gameObject.SetActive(false);		
		}
	}
	
	/// <summary>
	/// Finds MainManager and the game GUI and registers this game with the GUI. It sets up the UI
	/// panel, send buttons and six bonus labels, then picks the entry path from enterStatus.
	/// Without a MainManager it instead starts a local board and deals five fixed cards to
	/// CurrPlayer.
	/// </summary>
	private void Start ()
	{
		gameObject.name = "_Pineapple";
		
		GameObject goMain = GameObject.FindGameObjectWithTag ("MainManager");
		if (goMain != null) {
			_mManager = goMain.GetComponent<MainManager> ();
		}
		
		if(_gGUI == null)
		{
			GameObject _goGui = GameObject.FindGameObjectWithTag ("GUI");
			GameObject goGameGui = _goGui.transform.Find ("GameGUI").gameObject;
			_gGUI = goGameGui.GetComponent<GameGuiBase>();
		}
		
		_gGUI._currGame = this;
		_panelUiRoot = GameObject.Find ("UI Root");
		if (_panelUiRoot != null) {
			_gameCount = _panelUiRoot.transform.FindChild ("gameCount").GetComponent<UILabel>();
			Transform trPanelUI = _panelUiRoot.transform.FindChild("panelGames").FindChild("PineappleUI");
			if(trPanelUI != null)
			{
				trPanelUI.gameObject.SetActive(true);
				trBtnSend1 = trPanelUI.FindChild("btnSend1");
				trBtnSend2 = trPanelUI.FindChild("btnSend2");
				Transform trTxtImg = trPanelUI.FindChild ("imgText");
				// Each label is a clone of "imgText"; DestroyData destroys them again.
				trCounts = new Transform[6];
				for (int i=0; i<6; i++) {
					trCounts [i] = Instantiate (trTxtImg.gameObject).transform;
				}
			}
			Transform trPanelUC = _panelUiRoot.transform.FindChild ("panelUserControls");
			if(trPanelUC != null)
			{
				UIAnchor aUC = trPanelUC.GetComponent<UIAnchor>();
				aUC.pixelOffset.x = 15.0f;
				aUC.pixelOffset.y = 358.0f;
			}
		}
		
		if (GlobalData.IsMobile) {
			GameObject goBackCam = GameObject.FindGameObjectWithTag ("BackgroundCamera");
			if (goBackCam != null) {
				BackTextureGUI bgGui = goBackCam.transform.FindChild ("backTexture").GetComponent<BackTextureGUI> ();
				bgGui.SetTexture (0);
				goBackCam.GetComponent<Camera> ().enabled = true;
			}
		}
		
		if (goMain == null) {
			StartGame ();
			myGoing = true;
			GlobalData.game_3d_click = _playing = true;
			SetViewCamera ();
			SetActiveUser (CurrPlayer);
			
			string[] strCards = new string[]{"c_2","c_3","c_4","c_5","c_6"};
			StartCoroutine (NewCards (strCards, CurrPlayer));
		}
		
		// Restore uses ReloadGame, History uses InitAsPlayer, Guest uses RunGuest and Player uses
		// InitGameData; any other status leaves the game unstarted.
		if (_mManager != null) {
			if (enterStatus == ENTER_STATUS.Player) {
				StartCoroutine (InitGameData (0.1f));
			} else if (enterStatus == ENTER_STATUS.Guest) {
				RunGuest ();
			} else if (enterStatus == ENTER_STATUS.History) {
				InitAsPlayer();
			}
			else if(enterStatus == ENTER_STATUS.Restore)
			{
				ReloadGame();
			}
		}
		
		this.HidePreloader ();
		Resources.UnloadUnusedAssets();
	}
	
	
	/// <summary>
	/// Finds the cameras once and creates the boards, hand areas, markers and deck only if they do
	/// not exist yet. Each new object is added to _allObjects, so repeated calls reuse them.
	/// </summary>
	public override void StartGame()
	{
		if (_camera == null) {
			_camera = GameObject.FindGameObjectWithTag ("MainCamera").GetComponent<Camera>();
		}
		if (_camera2d == null) {
			_camera2d = GameObject.FindGameObjectWithTag ("GameCamera2D").GetComponent<Camera>();
		}
		if (cameraGUI2d == null) {
			cameraGUI2d = GameObject.FindGameObjectWithTag ("Camera2D").GetComponent<Camera>();
		}
		GameObject goBackCam = GameObject.FindGameObjectWithTag ("BackgroundCamera");
		if (goBackCam != null) {
			goBackCam.GetComponent<Camera> ().enabled = true;
		}
		
		if (_pl01 == null) {
			_pl01 = (Instantiate (_prefabPl01Pineapple) as GameObject).transform;
			_pl01.name = "pl01";
			_allObjects.Add (_pl01.gameObject);
		}
		
		if (_pl02 == null) {
			_pl02 = (Instantiate (_prefabPl02Pineapple) as GameObject).transform;
			_pl02.name = "pl02";
			_allObjects.Add (_pl02.gameObject);
		}
		
		if (_pos01Cards == null) {
			_pos01Cards = (Instantiate (_prefabPos01Card) as GameObject).transform;
			_pos01Cards.name = "pos01";
			_allObjects.Add (_pos01Cards.gameObject);
		}	
		if (_pos02Cards == null) {
			_pos02Cards = (Instantiate (_prefabPos02Card) as GameObject).transform;		
			_pos02Cards.name = "pos02";
			_allObjects.Add (_pos02Cards.gameObject);
		}
		
		if (_cardSelVis == null) {
			_cardSelVis = Instantiate (_prefabCardSel) as GameObject;
			_cardSelVis.transform.position = Vector3.zero;
			_allObjects.Add (_cardSelVis.gameObject);
		}
		
		if (_placeSelVis == null) {
			_placeSelVis = Instantiate (_prefabCardSel) as GameObject;
			_placeSelVis.transform.position = Vector3.zero;
			_allObjects.Add (_placeSelVis.gameObject);
		}
		
		if (_deck == null) {
			GameObject goDeck = Instantiate (_prefabDeck) as GameObject;
			
			_deck = goDeck.GetComponent<Deck> ();
			
			_allObjects.Add (goDeck);
		}
		// Runs on every call, so each restart deals from a new set of cards.
		_deck.CreateCards ();
		_posKoloda = _deck.transform;
		
		// A new list on every start, so a rejection can only unlock cards from the current game.
		_cardsSending = new List<Card> ();
		SetAvasPos (CurrPlayer, NumPlayers);
	}
	
	/// <summary>
	/// Shows the main camera as a top-down orthographic view, with orthographic size 20, and hides
	/// the 2D game camera.
	/// </summary>
	private void SetViewCamera()
	{
		_camera.gameObject.SetActive (true);
		_camera2d.gameObject.SetActive (false);
		_camera.transform.rotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);
		_camera.orthographic = true;
		_camera.orthographicSize = 20.0f;
	}
	
	/// <summary>
	/// A resize moves the boards on screen, so the bonus labels are re-projected for half a second.
	/// </summary>
	public override void ResizeScene()
	{
		StartCoroutine(BonusesReplace());
	}
	
	/// <summary>
	/// Turns both game cameras back on.
	/// </summary>
	public override void EndGame()
	{
		if (_camera != null) {
			_camera.gameObject.SetActive (true);
		}
		if (_camera2d != null) {
			_camera2d.gameObject.SetActive (true);
		}
	}
	
	/// <summary>
	/// Stops the polling and sending loops by clearing _playing. It then destroys every created
	/// object, the bonus labels and this object after 0.2 s, and hides the game UI.
	/// </summary>
	protected override void DestroyData ()
	{
		_playing = false;
		foreach (GameObject go in _allObjects) {
			GameObject.Destroy (go, 0.2f);
		}
		_allObjects.Clear ();
		if (_panelUiRoot != null) {
			_gameCount.text = string.Empty;
			Transform trPanelUI = _panelUiRoot.transform.FindChild("panelGames").FindChild("PineappleUI");
			trBtnSend1.gameObject.SetActive (false);
			trBtnSend2.gameObject.SetActive (false);
			trPanelUI.gameObject.SetActive(false);
			for (int i=0; i<6; i++) {
				GameObject.Destroy(trCounts[i].gameObject, 0.2f);		
			}
		}
		
		EndGame ();
		
		GameObject.Destroy (this.gameObject, 0.2f);
		Resources.UnloadUnusedAssets ();
	}
	
	/// <summary>
	/// This game always reports two players.
	/// </summary>
	public override int GetNumPlsyer ()
	{
		return 2;
	}

	
	/// <summary>
	/// Shows the local seat's send button once the deal is used up: five dealt and none left, three
	/// dealt and one left, or fourteen dealt and one left. Otherwise it hides both buttons; it does
	/// nothing at all for guests or when isPlayer is set.
	/// </summary>
	private IEnumerator IsShowButtonEnd(float startDelay)
	{
		if(isGuest || isPlayer)
			yield break;

		yield return new WaitForSeconds (startDelay);
		Transform trPos = (CurrPlayer == 1) ? _pos01Cards : _pos02Cards;
		Card[] cards = trPos.GetComponentsInChildren<Card>();
		if( (_numCardsOnStart == 5 && cards.Length == 0) ||
		   (_numCardsOnStart == 3 && cards.Length == 1) ||
		   (_numCardsOnStart == 14 && cards.Length == 1) )
		{
			if(CurrPlayer == 1)
			{
				trBtnSend1.gameObject.SetActive(true);
			}
			else if(CurrPlayer == 2)
			{
				trBtnSend2.gameObject.SetActive(true);
			}
		}
		else
		{
			trBtnSend1.gameObject.SetActive(false);
			trBtnSend2.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Entry points for the two send buttons; SendToPl02 below does the same for seat 2.
	/// </summary>
	public void SendToPl01()
	{
		SendToServer (1);
	}
	
	public void SendToPl02()
	{
		SendToServer (2);
	}
	
	/// <summary>
	/// If seat fromPl's hand satisfies the same count rule as IsShowButtonEnd, it sends every
	/// still-movable card on that seat's board as one move. Otherwise it shows the local send
	/// button again.
	/// </summary>
	private void SendToServer(int fromPl)
	{
		Transform trPos = (fromPl == 1) ? _pos01Cards : _pos02Cards;
		Card[] cards = trPos.GetComponentsInChildren<Card>();
		if((_numCardsOnStart == 5 && cards.Length == 0) ||
		   (_numCardsOnStart == 3 && cards.Length == 1) ||
		   (_numCardsOnStart == 14 && cards.Length == 1))
		{
			
			trPos = (fromPl == 1) ? _pl01 : _pl02;
			cards = trPos.GetComponentsInChildren<Card>();
			_cardsSending.Clear();
			myGoing = false;
			
			string strHod = string.Empty;
			
			// Only movable cards count, so cards placed in earlier turns or restored by LoadState
			// are not sent again.
			foreach(Card card in cards)
			{
				if(card.bCanMove)
				{
					card.bCanMove = false;
					_cardsSending.Add(card);
					// Each card becomes "type,row;", with Senior as row 1, Middle as 2 and
					// anything else as 3, so two cards give "<type>,1;<type>,3" once the trailing
					// ';' is removed.
					strHod += card._type.ToString() + "," + ((card._place._box == GlobalData.BOX.Senior) ?
					                           "1" : (card._place._box == GlobalData.BOX.Middle) ? "2" : "3") + ";";
				}
			}
			// With nothing new on the board, no request is sent.
			if (strHod.Length > 0) {
				strHod = strHod.Remove(strHod.Length-1);
				_mManager.AddLogs ("send:" + strHod);
				StartCoroutine (SendDoHod (strHod));
			}
		} else if(!isGuest && !isPlayer){
			if(CurrPlayer == 1)
			{
				trBtnSend1.gameObject.SetActive(true);
			}
			else if(CurrPlayer == 2)
			{
				trBtnSend2.gameObject.SetActive(true);
			}
		}
	}
	
	/// <summary>
	/// Returns a card object that carries the wanted identity. If the deck holds a card of that
	/// type, swapCard is given that identity (unless it already has it) and swapCard is returned.
	/// Otherwise the card is looked for in seat toPl's hand area, and null comes back if it is not
	/// there either.
	/// </summary>
	private Card SwapCart(string crdName, int toPl, Card swapCard)
	{
		Transform[] transforms = new Transform[2];
		transforms[0] = _posKoloda;
		transforms[1] = (toPl == 1) ? _pos01Cards : _pos02Cards;
		
		Card[] cards = transforms[0].GetComponentsInChildren<Card>();
		GlobalData.CARD cardType = ParseCard(crdName);
		Card needCard = cards.FirstOrDefault(card => card._type == cardType);
		
		if (needCard != null)
		{
			if(swapCard._type == cardType)
			{
				return needCard;
			}
			else
			{
				// The identity moves, not the object, so the card keeps its position in the deck
				// or hand area while showing the wanted face.
				SwappingCards(needCard, swapCard);
				return swapCard;
			}				
		}
		else
		{
			cards = transforms[1].GetComponentsInChildren<Card>();
			foreach(Card card in cards)
			{
				if(card._type == cardType)
				{
					needCard = card;
					break;
				}
			}
		}
		return needCard;
	}
	
	/// <summary>
	/// Swaps the visible "img" children and the type, suit, simple type and shown flag of two
	/// cards, leaving each object where it is.
	/// </summary>
	private void SwappingCards(Card from, Card to)
	{
		if (from == null || to == null) {
			if(_mManager != null)
				_mManager.AddLogs("empy in swapping: " + ((from == null) ? "from=null to:" + to._type.ToString() : "to=null from:" + from._type.ToString()));
			else
				Debug.Log("empy in swapping: " + ((from == null) ? "from=null to:" + to._type.ToString() : "to=null from:" + from._type.ToString()));
			return;
		}
		Transform trFrom = from.tr.FindChild ("img");
		Transform trTo = to.tr.FindChild ("img");
		// Passing false keeps each image's local placement, so it fits its new card as it fitted
		// the old one.
		trFrom.SetParent (to.tr, false);
		trTo.SetParent (from.tr, false);
		GlobalData.CARD type = from._type;
		GlobalData.CARD_SUIT suit = from._suit;
		GlobalData.CARD_SIMPLE simple = from._cadrType;
		bool show = from.bShow;
		
		from._type = to._type;
		from._suit = to._suit;
		from._cadrType = to._cadrType;
		from.bShow = to.bShow;
		
		to._type = type;
		to._suit = suit;
		to._cadrType = simple;
		to.bShow = show;
	}
	
	/// <summary>
	/// A board slot belongs to the local seat when its grandparent (slot, then line, then board) is
	/// named "pl01" for seat 1 or "pl02" for seat 2.
	/// </summary>
	private bool IsMyPlace(Transform tr)
	{
		if(tr == null || tr.parent == null || tr.parent.parent == null)
			return false;
		bool result = false;
		
		if(CurrPlayer == 1 && tr.parent.parent.name == "pl01")
		{
			result = true;
		}
		else if(CurrPlayer == 2 && tr.parent.parent.name == "pl02")
		{
			result = true;
		}
		return result;
	}
	
	/// <summary>
	/// Cards in the other seat's hand layouts are never touchable; every other card is touchable
	/// when its bCanMove is set.
	/// </summary>
	private bool IsCardCanTouch(Card card)
	{
		if(card == null)
			return false;
		
		if(card.tr.parent != null)
		{
			if(card.tr.parent.name == "lineFantasy" || card.tr.parent.name == "lineBig" || card.tr.parent.name == "lineSmall")
			{
				string strName = card.tr.parent.parent.name;
				if(CurrPlayer == 1 && strName == "pos02")
				{
					return false;
				}
				else if(CurrPlayer == 2 && strName == "pos01")
				{
					return false;
				}
			}
		}
		return card.bCanMove;
	}
	
	/// <summary>
	/// True when tr is a slot in the local seat's hand area, that is, when its grandparent is
	/// "pos01" for seat 1 or "pos02" for seat 2.
	/// </summary>
	private bool IsCardPlace(Transform tr)
	{
		if(tr == null || tr.parent == null || tr.parent.parent == null)
			return false;
		bool result = false;
		
		if(CurrPlayer == 1 && tr.parent.parent.name == "pos01")
		{
			result = true;
		}
		else if(CurrPlayer == 2 && tr.parent.parent.name == "pos02")
		{
			result = true;
		}
		
		return result;
	}
}
