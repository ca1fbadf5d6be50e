/*
 * Runs the client side of a networked trick-taking card table for two to four seats, built from
 * Unity transforms and animated with DOTween. Start picks an entry path from enterStatus: Player
 * joins through InitGameData, Guest uses RunGuest, History replays through InitAsPlayer, and
 * Restore rebuilds a running match through ReloadGame. Every path ends by feeding server step
 * lines to ReadHod. ReadHod turns each line into deals, bidding menus, card plays, tricks, combos
 * and results, and the local player's clicks go back to the server through SendDoHod. The
 * coroutines coordinate through shared flags: _lid (last applied step), _bEndChain (the current
 * animation chain has finished, set by EndChain), _waitingStep, myGoing and trumpTable.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// The game logic lives in one component; the BaseGame members it uses (_gGUI, trThinks, _camera,
/// isGuest, isPlayer, vOne and others) are set up elsewhere and read here as they stand.
/// </summary>
public class BelotManager : BaseGame {
	/// <summary>
	/// Sent as api_2 in every request form so the server addresses this game type; InitGameData
	/// also stores it in GlobalData.game_ss_type.
	/// </summary>
	private const int _idGame = 12;
	
	#region Objects
	/// <summary>
	/// Prefabs that StartGame instantiates once. Each seat prefab gets a copy of _prefabSortCards
	/// named "sort", whose children named by hand size hold numbered slot transforms that
	/// LayOutCards reads on desktop.
	/// </summary>
	public GameObject _prefabPos01Player;
	public GameObject _prefabPos02Player;
	public GameObject _prefabPos03Player;
	public GameObject _prefabPos04Player;
	public GameObject _prefabPosCenter;
	/// <summary>
	/// Centre prefab used for three or four seats on desktop; two seats and every mobile layout use
	/// _prefabPosCenter.
	/// </summary>
	public GameObject _prefabPosCenter2;
	public GameObject _prefabPosKoloda;
	public GameObject _prefabSortCards;
	public GameObject _prefabDeck;
	
	/// <summary>
	/// Seat roots named pl01 to pl04 by StartGame. FindCard classifies a card by its grandparent's
	/// name, so these names must not change. A seat's cards sit under its "all" child (see GetTr)
	/// and its won tricks under "stake".
	/// </summary>
	private Transform _pos01Pl;
	private Transform _pos02Pl;
	private Transform _pos03Pl;
	private Transform _pos04Pl;
	/// <summary>
	/// Table centre. It is a scene root, so a card parented directly here has no grandparent, and
	/// FindCard reports it as Center.
	/// </summary>
	private Transform _posCenter;

	/// <summary>
	/// Deck holder named "posKoloda", with an "all" child for undealt cards and a "trump" child for
	/// the face-up trump card.
	/// </summary>
	private Transform _posKoloda;
	private Deck _deck;

	private Transform trIconTrump;
	private Transform trPasOrPlay;
	private Transform trSelectShuit;
	private Transform trBella;
	private Transform trLastStake;
	/// <summary>
	/// One score label per avatar, indexed by seat minus one. StartGame swaps the first two on
	/// mobile when the local seat is 2.
	/// </summary>
	private UILabel[] _txtCount;
	
	private Transform _trExchange7;
	private Transform _trReSetAgain;
	private Transform _trClaimText;
	#endregion
	
	#region Data
	private MainManager _mManager;
	private int idMatch;
	
	public int numPlayers = 2;
	/// <summary>
	/// Local seat number counted from 1. RunGuest sets it to -1, so no seat counts as the local
	/// hand there.
	/// </summary>
	public int currPlayer = 1;
	/// <summary>
	/// Id of the last step applied. It is sent as lid in do_wait, and ReadHod drops any step whose
	/// id is not greater. It is -1 until a snapshot or a history load sets it.
	/// </summary>
	private int _lid = -1;
	/// <summary>
	/// Number of deals begun by RestartGame. Before the first one, a start_game step waits 0.1 s
	/// instead of 3 s.
	/// </summary>
	private int numGames = 0;
	/// <summary>
	/// Last do_wait body processed; WaitAnswer skips a body identical to it.
	/// </summary>
	private string _lastStep = "";
	
	private Transform _trMyPl;
	/// <summary>
	/// True while the local seat may play a card. GameLateUpdate requires it, and ReadHod sets it
	/// whenever a step names the local seat as next.
	/// </summary>
	public bool myGoing = false;
	/// <summary>
	/// Full card code of the trump card shown on the deck, for example the last field of a
	/// start_game payload.
	/// </summary>
	public string strTrump = "";
	/// <summary>
	/// One-letter trump or mode code exchanged with the server: s, c, d or h for a suit, and a or n
	/// for the two text-labelled modes shown by ShowTrumpInGui.
	/// </summary>
	public string trumpTable = "";
	public bool _playing = false;
	/// <summary>
	/// Queue filled by the combo step and drained from index 0 by ShowCombos.
	/// </summary>
	private List<Combo> combos = new List<Combo>();
	
	/// <summary>
	/// Card raised by the first click. A second click on the same card type plays it.
	/// </summary>
	private Card _selMyCard = null;
	/// <summary>
	/// Last card moved to the centre by DoStep or DoStepShot. SendDoHod returns it to the hand if
	/// the server rejects the move, and BellaMessage sends its type.
	/// </summary>
	private Card _throwCard = null;
	/// <summary>
	/// Card taking part in the trump-seven exchange. Check7Exchange sets it for the local hand, and
	/// ReadHod or Make_7s_Exchange sets it for other seats.
	/// </summary>
	private Card _exchangeCard = null;
	/// <summary>
	/// Suits in which the local hand holds both queen and king. CheckBella fills it after the extra
	/// cards, IsShowBella reads it, and RemoveBella removes a suit once a call is accepted.
	/// </summary>
	private List<GlobalData.CARD_SUIT> _bellaList = new List<GlobalData.CARD_SUIT>();
	
	/// <summary>
	/// True when no animation chain is running. Chain stages set it false, start tweens whose last
	/// OnComplete calls EndChain, and waiting coroutines poll it every 0.2 s. If a tween never
	/// completes, those waits never end.
	/// </summary>
	private bool _bEndChain = true;
	/// <summary>
	/// Marks that the trBella panel is asking about a combo rather than a Bella call; BellaMessage
	/// branches on it.
	/// </summary>
	private bool _bYesCombo = false;
	/// <summary>
	/// A combo question arrived while it was another seat's turn. ReadHod opens the panel once the
	/// local seat becomes next, provided the exchange and redeal panels are both closed.
	/// </summary>
	private bool _pendingCombo = false;
	/// <summary>
	/// These two flags make each bidding panel open at most once per deal; RestartGame clears them.
	/// </summary>
	private bool bUsedPanelPassOrPlay = false;
	private bool bUsedSelectShuit = false;
	
	/// <summary>
	/// Set during ChainHandingOut so that EndChain calls from the deal do not clear _waitingStep
	/// too early.
	/// </summary>
	private bool _bRestarting = false;
	/// <summary>
	/// While true, WaitAnswer holds back the next step line, polling every 0.25 s.
	/// </summary>
	private bool _waitingStep = false;
	/// <summary>
	/// Cleared at the end of Additive. CheckBoforeFistStep then runs the redeal and seven checks on
	/// the local seat's next turn and sets it again.
	/// </summary>
	private bool _firstMyStep = true;
	/// <summary>
	/// Time before which clicks are ignored: 0.25 s after each hit, longer after a Bella prompt or
	/// a rejected move.
	/// </summary>
	private float nextTimerHit = 0;
	private RaycastHit hInfo;
	private Camera _cameraGui2D;
	
	/// <summary>
	/// Local landing spots in _posCenter used by DoStep, chosen by seat count and by where the seat
	/// sits relative to the viewer.
	/// </summary>
	readonly Vector3 _v06 = new Vector3(0, 0, 0.6f);
	readonly Vector3 _v9 = new Vector3(0, 0, 8f);
	readonly Vector3 _v47 = new Vector3(0, 0, -4.7f);
	readonly Vector3 _v68 = new Vector3(0, 0, -6.8f);
	readonly Vector3 _v496 = new Vector3(-6.4f, 0, 1.03f);
	readonly Vector3 _v64 = new Vector3(6.4f, 0, 1.03f);
	readonly Vector3 _v751 = new Vector3(-7.51f, 0, -0.91f);
	readonly Vector3 _vZ1 = new Vector3(0, 0, 1f);
	
	/// <summary>
	/// Every object instantiated by StartGame; DestroyData destroys and clears them.
	/// </summary>
	public List<GameObject> _allObjects;
	
	/// <summary>
	/// Tricks taken in the current deal. The Bella prompt can only appear once this is above zero.
	/// </summary>
	private byte _numStakes = 0;
	/// <summary>
	/// Cards lying in the centre. The v step resets it, TakeCardBack decrements it, and DoStepShot
	/// uses it to offset stacked cards.
	/// </summary>
	private int _numCardsCenter = 0;
	#endregion
	
	#region Services methods
	/// <summary>
	/// Replays a finished match. The header's first comma field is the seat count; the middle
	/// fields are player ids, and the final field is skipped. The local seat becomes the index
	/// whose id matches GlobalData.playerId, or 1 if none matches.
	/// </summary>
	private void InitAsPlayer() {
		string[] waitList = _strStartState.Split(new char[]{'|'});
		string[] st = waitList[0].Split(new char[]{','});
		numPlayers = int.Parse(st[0]);
		
		currPlayer = 1;
		for (int i=1; i<st.Length-1; i++) {
			if (int.Parse(st[i]) == GlobalData.playerId) {
				currPlayer = i;
			}
		}
		
		_gGUI.SetMySelf(1, numPlayers);
		for (int i=1; i<numPlayers+1; i++) {
			_gGUI.GetUserInfo(i);
		}
		_gGUI.HideLeftAvas(numPlayers);
		SetAvasPos(1, numPlayers);
		_gGUI.InitCounts(numPlayers);
		_gGUI.ChangeTipOnExit();
		
		// Zero makes the server return every step from the beginning, which ReadAllSteps then
		// replays.
		_lid = 0;
		GlobalData.game_3d_click = false;

		StartCoroutine(ReadAllSteps());
	}
	
	/// <summary>
	/// Makes one do_wait request for the whole step list. A non-empty body replaces _strStartState
	/// and is replayed by StepByStep; an error is only logged.
	/// </summary>
	private IEnumerator ReadAllSteps() {
		WWWForm form = new WWWForm();
		form.AddField("api", "games");
		form.AddField("api_2", _idGame);
		form.AddField("func", "do_wait");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("gid", GlobalData.game_ss_idnt);
		form.AddField("lid", _lid);
		
		WWW wwwData = new WWW(GlobalData.URL, form);
		yield return wwwData;
		if (!string.IsNullOrEmpty(wwwData.error)) {
			Debug.Log ("do_wait: "+wwwData.error);
		} else {
			if (wwwData.text.Length > 0) {
				_mManager.AddLogs("do_wait(0)="+wwwData.text);
				Debug.Log(wwwData.text);
				_strStartState = wwwData.text;
				
				StartCoroutine(StepByStep());
			}
		}
		wwwData.Dispose();
	}
	
	/// <summary>
	/// Plays the newline-separated step lines one by one without waiting on ReadHod. After each
	/// line it pauses 1.5 s, plus 3 s after a deal, 2 s after extra cards and 4 s after combos. It
	/// then forces _bEndChain true so the next line is not blocked by a chain that never closed.
	/// </summary>
	private IEnumerator StepByStep() {
		yield return new WaitForSeconds(1f);
		string[] strList = _strStartState.Split(new char[]{'\n'});
		for (int i=0; i<strList.Length; i++) {
			StartCoroutine(ReadHod(strList[i]));
			
			yield return new WaitForSeconds(1.5f);
			if (strList[i].Contains("start_game")) {
				yield return new WaitForSeconds(3f);
				_bEndChain = true;
				
			} else if (strList[i].Contains("dop_cards")) {
				yield return new WaitForSeconds(2f);
				_bEndChain = true;
				
			} else if (strList[i].Contains("combo")) {
				yield return new WaitForSeconds(4f);
				_bEndChain = true;
			}
		}
	}
	
	/// <summary>
	/// Opens a running match with no local seat. The state string is split on '|': [0] is the
	/// header, whose first field is the seat count and last is the next player; [2] is the step id;
	/// [3] holds ';'-separated scores; [4] holds the card layout read by LoadState.
	/// </summary>
	private void RunGuest () {
		GlobalData.game_3d_click = false;
		idMatch = GlobalData.game_ss_idnt;
		currPlayer = -1;
		_gGUI.ChangeTipOnExit();

		string[] st = _strStartState.Split(new char[]{'|'});
		string[] pls = st[0].Split(new char[]{','});
		numPlayers = int.Parse(pls[0]);
		_gGUI.SetNumPlayers(numPlayers);
		int nextPl = int.Parse(pls[pls.Length-1]);
		SendNextPlToGUI(nextPl);

		_gGUI.SetMySelf(1, numPlayers);
		for (int i=1; i<numPlayers+1; i++) {
			_gGUI.GetUserInfo(i);
		}
		_gGUI.HideLeftAvas(numPlayers);
		SetAvasPos(1, numPlayers);
		
		StartGame();
		SetViewCamera();
		
		string[] sum = st[3].Split(new char[]{';'});
		string strSum = "";
		// Re-joins the scores with commas, so "10;25;0" is passed to InitCounts as "10,25,0".
		for (int i=0; i<sum.Length; i++) {
			strSum += sum[i];
			strSum += (i < sum.Length-1) ? "," : "";
		}
		_gGUI.InitCounts(numPlayers, strSum);
		LoadState(_strStartState, nextPl);
		
		_playing = true;
		_bEndChain = true;
		// Polling starts only after the snapshot is applied, so new steps land on top of the
		// restored table.
		StartCoroutine (WaitAnswer(1f));
	}
	
	/// <summary>
	/// Rebuilds the table from a snapshot. Field [4], split on ';', is cardsList. Its first entry's
	/// first value picks the layout: with 2, cardsList[1] holds cards on the table, hands start one
	/// entry later and stakes sit at cardsList[seat+5]. With other values, the second and third
	/// values reopen a bidding menu when the local seat is next.
	/// </summary>
	private void LoadState(string strState, int nextPl) {
		ScaleUsersPos();
		
		string[] st = strState.Split(new char[]{'|'});
		_lid = int.Parse(st[2]);
		
		
		string[] cardsList = st[4].Split(new char[]{';'});
		
		// Returns any cards still in the centre to the deck, keeping their stacking height so the
		// next lookups take them from the deck.
		Card[] kolodaCards = _posCenter.GetComponentsInChildren<Card>();
		foreach (Card crd in kolodaCards) {
			crd.tr.parent = _posKoloda.FindChild("all");
			crd.tr.localPosition = new Vector3(0f, crd.tr.localPosition.y, 0f);
		}
		// sum[0] and stakesList[0] below read the same leading value, once through a ',' split of
		// the whole field and once through a split of its first ';' entry.
		string[] sum = st[4].Split(new char[]{','});
		int numMyCard = int.Parse(sum[0]);
		// Temporary holder for the table cards, so the hand dealing below, which takes deck cards
		// by index, cannot pick them up. It is destroyed once those cards are replayed into the
		// centre.
		GameObject left = new GameObject("left");
		if (numMyCard == 2) {
			if (cardsList[1].Length > 0) {
				string[] leftCards = cardsList[1].Split(new char[]{','});
				for (int i=0; i<leftCards.Length; i++) {
					BaseGame.FindFrom findFrom;
					Card crd = FindCard(leftCards[i], out findFrom);
					crd.tr.parent = left.transform;
					crd.bBolvanka = false;
				}
			}
			
		} else if (nextPl == currPlayer) {//остаётся меню
			if (sum[1] == "1") {
				StartCoroutine(MenuPassOrPlay(0f, true));
			} else if (sum[1] == "2") {
				trumpTable = sum[2][0].ToString();
				StartCoroutine(MenuSelectShuit(0f, true));
			}
		}
		// The hand loop starts at entry add2+1. With table cards present, seat k reads
		// cardsList[k+1]; otherwise it reads cardsList[k]. For three seats in layout 2, entries 2
		// to 4 go to seats 1 to 3.
		int add2 = (numMyCard == 2) ? 1 : 0;
		for (int i=add2+1; i<numPlayers+add2+1; i++) {
			int k = i-add2;
			Transform trPosPl = GetTr(k);

			// Hands are filled with the first N deck cards regardless of identity, N being the
			// number of codes listed. Only the local hand is then corrected to real cards by
			// SetMyCards; the other seats keep whatever cards were taken.
			Card[] cards = _posKoloda.GetComponentsInChildren<Card>();
			string[] plCards = cardsList[i].Split(new char[]{','});
			for (int j=0; j<plCards.Length; j++) {
				cards[j].tr.parent = trPosPl;
				cards[j].tr.localPosition = new Vector3(0f, 1f, 0f);
				// Cards of other seats are halved in size on three- and four-seat tables.
				if (numPlayers > 2 && k != currPlayer) {
					cards[j].tr.localScale = new Vector3(0.5f, 0.5f, 0.5f);
				}
			}
			HandingOutMobileCorrectins();
			
			StartCoroutine(LayOutCardsDelay(0.5f, k, false));
			if (k == currPlayer) {
				SetMyCards(plCards);
				StartCoroutine(ShowMyCards(1.2f, currPlayer));
			}
		}
		
		string[] stakesList = cardsList[0].Split(new char[]{','});
		if (stakesList[0] == "2") {
			for (int i=1; i<numPlayers+1; i++) {
				// Same seat mapping as GetTr, but it returns the seat root, because the stake
				// child hangs off the root.
				Transform trPosPl = (i == 1) ? _pos01Pl : _pos02Pl;
				if (i == 3) {
					trPosPl = _pos03Pl;
				} else if (i == 4) {
					trPosPl = _pos04Pl;
				}
				Transform trSt = trPosPl.FindChild("stake");
				
				// Seat i's won cards are listed at cardsList[i+5]; each card is animated onto that
				// seat's stake pile.
				if (cardsList[i+5].Length > 0) {
					Card[] cards = _posKoloda.transform.GetComponentsInChildren<Card>();
					string[] stList = cardsList[i+5].Split(new char[]{','});
					for (int j=0; j<stList.Length; j++) {
						cards[j].tr.parent = trSt;
						trSt.gameObject.SetActive(true);
						Sequence seq = DOTween.Sequence();
						
						seq.Append(cards[j].tr.DOLocalRotate(vRotZ360, 0.20f))
						.Append(cards[j].tr.DOLocalMove(vZero, 0.30f))
						.Append(cards[j].tr.DOScale(vOne, 0.3f));
					}
					cards = null;
				}
			}
		}
		
		if (stakesList[0] != "1") {
			StartCoroutine(ShowLastStake(1f));
		}
		
		// Replays the table cards in order, giving each to the next seat number while skipping the
		// local seat. With currPlayer 2 and three cards, c becomes 1, then 3, then 4.
		if (numMyCard == 2) {
			Card[] cards = left.transform.GetComponentsInChildren<Card>();
			int c = 0;
			for (int i=0; i<cards.Length; i++) {
				c++;
				if (c == currPlayer) {
					c++;
				}
				DoStep(cards[i], c);
			}
		}
		GameObject.DestroyObject(left);
		
		kolodaCards = _posKoloda.transform.GetComponentsInChildren<Card>();
		// The trump card is shown only when undealt cards remain in the deck. Layout 1 takes the
		// trump code from the third value if present; layout 2 takes it from the second value and
		// trumpTable from the fourth.
		bool isShowTrump = (kolodaCards.Length > 0) ? true : false;
		if (stakesList[0] == "1" && stakesList.Length >= 3) {
			strTrump = stakesList[2];
			if (isShowTrump) {
				StartCoroutine(ShowTrump(1.1f));
			}
		} else if (stakesList[0] == "2") {
			strTrump = stakesList[1];
			if (isShowTrump) {
				StartCoroutine(ShowTrump(1.1f));
			}
			trumpTable = stakesList[3];
			ShowTrumpInGui(trumpTable);
		}
	}
	
	/// <summary>
	/// Restores the local player into a running match. The local seat is the header index matching
	/// _mManager._myId, and GlobalData is updated with the match, seat and seat count. After the
	/// scene and snapshot are rebuilt it switches enterStatus to Player and starts polling, so
	/// later steps behave as in a live game.
	/// </summary>
	private void ReloadGame() {
		if (_gGUI == null) {
			GameObject goGui = GameObject.FindGameObjectWithTag("GUI");
			GameObject gui = goGui.transform.FindChild("GameGUI").gameObject;
			_gGUI = gui.GetComponent<GameGuiBase>();
		}
		_gGUI._currGame = this;
		
		string[] waitList = _strStartState.Split(new char[]{'|'});
		string[] st = waitList[0].Split(new char[]{','});
		numPlayers = int.Parse(st[0]);
		_gGUI.SetNumPlayers(numPlayers);
		
		for (int i=1; i<st.Length-1; i++) {
			if (_mManager._myId == int.Parse(st[i])) {
				currPlayer = i;
				break;
			}
		}
		idMatch = GlobalData.game_ss_idnt;
		GlobalData.game_u = currPlayer;
		GlobalData.game_numPls = numPlayers;
		
		_gGUI.SetNumPlayers(numPlayers);
		_gGUI.SetMySelf(currPlayer, numPlayers);
		for (int i=1; i<st.Length-1; i++) {
			_gGUI.GetUserInfo(i);
		}
		_gGUI.HideLeftAvas(numPlayers);
		
		string[] sum = waitList[3].Split(new char[]{';'});
		string strSum = "";
		for (int i=0; i<sum.Length; i++) {
			strSum += sum[i];
			strSum += (i < sum.Length-1) ? "," : "";
		}
		_gGUI.InitCounts(numPlayers, strSum);
		
		StartGame();
		SetViewCamera();
		
		Transform trPosPl = GetTr(currPlayer);
		// _trMyPl is the local seat's root. IsMyCard compares a card's grandparent name against
		// it.
		_trMyPl = trPosPl.parent.transform;
		int nextPl = int.Parse(st[st.Length-1]);
		LoadState(_strStartState, nextPl);
		SendNextPlToGUI(nextPl);
		if (currPlayer == nextPl) {
			myGoing = true;
		}
		_playing = true;
		_bEndChain = true;
		GlobalData.game_3d_click = true;
		enterStatus = ENTER_STATUS.Player;
		StartCoroutine(WaitAnswer(1f));
	}
	
	/// <summary>
	/// Joins a match after waitTime. A reply longer than three characters is read as
	/// "seat;matchId;seatCount". It starts polling and fills the GUI avatars, but builds no table;
	/// the first start_game step from polling does that through RestartGame.
	/// </summary>
	private IEnumerator InitGameData(float waitTime) {
		yield return new WaitForSeconds(waitTime);
		WWWForm form = new WWWForm();
		form.AddField("api", "games");
		form.AddField("api_2", _idGame);
		form.AddField("func", "init");
		form.AddField("hash", _mManager.GetHash());
		
		WWW wwwData = new WWW(GlobalData.URL, form);
		yield return wwwData;
		if (!string.IsNullOrEmpty(wwwData.error)) {
			_mManager.AddLogs("init: "+wwwData.error);
		} else {
			if (wwwData.text.Length > 3) {
				_mManager.AddLogs("init: "+wwwData.text);
				string[] strList = wwwData.text.Split(new char[]{';'});
				currPlayer = int.Parse(strList[0]);
				numPlayers = int.Parse(strList[2]);
				myGoing = false;
				idMatch = int.Parse(strList[1]);
				GlobalData.game_ss_type = _idGame;
				GlobalData.game_ss_idnt = idMatch;
				GlobalData.game_u = currPlayer;
				GlobalData.game_numPls = numPlayers;
				GlobalData.game_3d_click = true;
				_playing = true;
				StartCoroutine (WaitAnswer(1f));

				GameObject goGui = GameObject.FindGameObjectWithTag("GUI");
				if (goGui != null) {
					GameGuiBase gameGui = goGui.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
					gameGui.SetMySelf(currPlayer, numPlayers);
					for (int i=1; i<numPlayers+1; i++) {
						gameGui.GetUserInfo(i);
					}
					gameGui.InitCounts(numPlayers);
					gameGui.HideLeftAvas(numPlayers);
				}
			}
		}
		wwwData.Dispose();
	}

	/// <summary>
	/// Polls do_wait every waitTime seconds for as long as _playing stays true. Bodies of three
	/// characters or fewer, and bodies identical to the previous one, are skipped. The rest are
	/// split into lines handed to ReadHod one second apart. Each line also waits until _waitingStep
	/// clears, so a deal or combo animation finishes before the next step starts.
	/// </summary>
	private IEnumerator WaitAnswer(float waitTime) {
		while(_playing) {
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
			if (!string.IsNullOrEmpty(wwwData.error)) {
				_mManager.AddLogs("do_wait: "+wwwData.error);
			} else {
				if (wwwData.text.Length > 3 && wwwData.text != _lastStep) {
					_lastStep = wwwData.text;
					_mManager.AddLogs("do_wait:"+wwwData.text);
					
					string[] strList = _lastStep.Split(new char[]{'\n'});
					foreach (string str in strList) {
						StartCoroutine(ReadHod(str));
						yield return new WaitForSeconds(1f);
						while (_waitingStep) {
							yield return new WaitForSeconds(0.25f);
						}
					}
				}
			}
			wwwData.Dispose();
		}
	}
	
	/// <summary>
	/// Posts one move and retries every second until the server gives a non-empty answer or
	/// _playing turns false; transport errors are logged and retried. On "ok" it runs funcAction
	/// and re-lays the local hand after a thrown card. Any other answer tweens _throwCard back into
	/// the hand and gives the turn back.
	/// </summary>
	private IEnumerator SendDoHod (string strHod, Action funcAction) {
		if (_mManager == null) {
			yield break;
		}
		while (_playing) {
			WWWForm form = new WWWForm();
			form.AddField("api", "games");
			form.AddField("api_2", _idGame);
			form.AddField("func", "do_hod");
			form.AddField("hash", _mManager.GetHash());
			form.AddField("gid", idMatch);
			form.AddField("hod", strHod);

			WWW wwwData = new WWW(GlobalData.URL, form);
			yield return wwwData;
			if (!string.IsNullOrEmpty(wwwData.error)) {
				_mManager.AddLogs("do_hod: "+wwwData.error);
				wwwData.Dispose();
			} else {
				if (wwwData.text.Length > 0) {
					if (wwwData.text == "ok") {
						if (funcAction != null) {
							funcAction();
						}
						if (_throwCard != null) {
							StartCoroutine(LayOutCardsDelay(0.2f, currPlayer, true));
							_throwCard = null;
						}
					} else {
						StartCoroutine(TakeCardBack(_throwCard, currPlayer));
						_throwCard = null;
						myGoing = true;
					}
					_mManager.AddLogs("do_hod: "+wwwData.text+" send:"+strHod);
					wwwData.Dispose();
					break;
				}
			}
			yield return new WaitForSeconds(1f);
		}
		// After the exchange ends, clicks on the 3D table are re-enabled unless isGuest or
		// isPlayer is set.
		if ((!isGuest) && (!isPlayer)) {
			GlobalData.game_3d_click = true;
		}
	}
	
	/// <summary>
	/// Applies one step line of the form "id;seat;payload;next". Ids not above _lid are logged and
	/// dropped, so lines already seen are harmless. Seat 0 carries table-wide events; any other
	/// seat number carries that seat's action. The payload is split on ',' and dispatched on its
	/// first field.
	/// </summary>
	private IEnumerator ReadHod(string strData) {
		if (strData.Length > 0) {
			string[] ss = strData.Split(new char[]{';'});
			int lid = int.Parse(ss[0]);
			if (lid <= _lid) {
				_mManager.AddLogs("!lids!: getLid="+lid+" _lid="+_lid);
				yield break;
			} else {
				_lid = lid;
			}
			
			int posPl = int.Parse(ss[1]);
			int nextPl = int.Parse(ss[3]);
			SendNextPlToGUI(nextPl);
			// The first-turn checks run before the payload, so they fire on the first step after
			// the extra cards that names the local seat as next.
			CheckBoforeFistStep(nextPl);
			// Opens a deferred combo question as soon as the turn reaches the local seat, unless
			// the seven-exchange or redeal panel is already showing.
			if (_pendingCombo && currPlayer == nextPl) {
				if (!_trExchange7.gameObject.activeSelf && !_trReSetAgain.gameObject.activeSelf) {
					_pendingCombo = false;
					_bYesCombo = true;
					GlobalData.game_3d_click = false;
					trBella.gameObject.SetActive(true);
				}
			}
			
			if (posPl == 0) {
				string[] data = ss[2].Split(new char[]{','});
				if (data[0] == "start_game") {
					_waitingStep = true;
					// _waitingStep stays true until the new deal's animation chain completes. The
					// 3 s pause, skipped on the first deal or when isPlayer is set, leaves the
					// previous result on screen.
					yield return new WaitForSeconds((numGames == 0) || isPlayer ? 0.1f : 3f);
					RestartGame(nextPl, ss[2]);
					yield break;
					
				} else if (data[0] == "chet" || data[0] == "chet_end") {
					// Values joined by '|' are turned into a comma list: "chet,12|7" becomes
					// "12,7". The plain variant goes to SendToGuiChet, and the _end variant to
					// GameStatusCounts.
					string[] dataCard = data[1].Split(new char[]{'|'});
					string strGet = string.Empty;
					for (int i=0; i<dataCard.Length; i++) {
						strGet += dataCard[i];
						strGet += (i < dataCard.Length-1) ? "," : string.Empty;
					}
					if (data[0] == "chet") {
						SendToGuiChet(strGet, true);
					} else {
						_gGUI.GameStatusCounts(strGet);
					}
					
				} else if (data[0] == "hod") {
					if (data[1] == "2" && (data[2] == "start") && (nextPl == currPlayer)) {
						StartCoroutine(MenuSelectShuit(0f, true));
					}
					
				} else if (data[0] == "v") {
					// A trick is won by the seat in data[1], whose score label becomes data[2].
					// The centre count is reset and the won-trick count rises before the 1.5 s
					// ToStake animation; the 2.5 s wait keeps the next step from starting
					// mid-animation.
					int plV = int.Parse(data[1]);
					_txtCount[plV-1].text = data[2];
					_numCardsCenter = 0;
					_numStakes++;
					StartCoroutine(ToStake(1.5f, plV));
					yield return new WaitForSeconds(2.5f);
					
				} else if (data[0] == "opencard") {
					// Each listed card is swapped into deck slot i-1, so listed card 1 replaces
					// the first deck card, and is then turned face up. On mobile it is also lifted
					// to height 11.5.
					Card[] kolodaCards = _posKoloda.FindChild("all").GetComponentsInChildren<Card>();
					for (int i=1; i<data.Length; i++) {
						BaseGame.FindFrom findFrom = BaseGame.FindFrom.No;
						Card fCard = FindCard(data[i], out findFrom);
						SwappingCards(kolodaCards[i-1], fCard);
						fCard.tr.DOLocalMove(GlobalData.IsMobile ? new Vector3(0f, 11.5f, 0f) : vZero, 0.2f);
						fCard.tr.DOLocalRotate(new Vector3(0f, fCard.tr.localEulerAngles.y, 180f), 0.5f);
					}
					
				} else if (data[0] == "end_game") {
					// data[1] is the winner, and each later field is the prize for seat i-1, so
					// data[2] belongs to seat 1.
					int winPl = int.Parse(data[1]);
					_gGUI.GameStatusShow(winPl);
					
					for (int i=2; i<data.Length; i++) {
						_gGUI.PrizesSet(i-1, numPlayers, data[i]);
					}
					yield break;
				}
			} else {
				string[] data = ss[2].Split(new char[]{','});
				// In bidding round 1, "n_a" means pass and reopens the menu if the local seat is
				// next. A reply longer than one character is a card code: the trump suit comes
				// from that card, and seats other than the local one look it up first. Otherwise
				// the single letter is the trump code.
				if (data[0] == "hod") {
					switch (data[1]) {
					case "1":
						if (data[2] == "n_a") {
							ShowPassOrPlayMsg(posPl, data[2]);
							if (nextPl == currPlayer) {
								StartCoroutine(MenuPassOrPlay(0, true));
							}
						} else {
							ShowPassOrPlayMsg(posPl, data[2]);
							if (data[2].Length > 1) {
								if (currPlayer != posPl) {
									BaseGame.FindFrom findFrom = BaseGame.FindFrom.No;
									_exchangeCard = FindCard(data[2], out findFrom);
								}
								trumpTable = _exchangeCard.GetTrumpForServer();
							} else {
								trumpTable = data[2];
							}
							StartCoroutine(MenuPassOrPlay(0, false));
							ShowTrumpInGui(trumpTable);
						}
						break;
					// Bidding round 2 works the same way. A pass reopens the suit menu for the
					// next local turn, and a single-letter choice becomes the trump code shown in
					// the GUI.
					case "2":
						if (data[2] == "n_a") {
							ShowPassOrPlayMsg(posPl, data[2]);
							if (nextPl == currPlayer) {
								StartCoroutine(MenuSelectShuit(0, true));
							}
						} else {
							ShowPassOrPlayMsg(posPl, data[2]);
							trumpTable = data[2];
							ShowTrumpInGui(trumpTable);
							StartCoroutine(MenuPassOrPlay(0, false));
						}
						break;
					// A card play. The local player's own move is already animated, so its echo
					// only clears _throwCard unless isPlayer or isGuest is set. Otherwise, once
					// the chain is idle, the card is located. If it is not in the playing seat's
					// hand (compared as FindFrom cast to int against the seat), it first trades
					// places with a bBolvanka card from that hand, so the hand shrinks by one.
					case "3":
						if (posPl == currPlayer && !isPlayer && !isGuest) {
							_throwCard = null;
						} else {
							while (!_bEndChain) {
								yield return new WaitForSeconds(0.2f);
							}
							_numCardsCenter++;
								
							BaseGame.FindFrom findFrom = BaseGame.FindFrom.No;
							Card thCard = FindCard(data[2], out findFrom);
							if (thCard == null) {
								_mManager.AddLogs("can't find card: "+data[2]);
							} else if (findFrom == BaseGame.FindFrom.Center) {
								_mManager.AddLogs ("card on a table: "+data[2]);
							} else if ((int)findFrom != posPl) {
								Transform trSwap = GetTr(posPl);
								Card swapCard = GetBolvanka(trSwap);
								SwappingCards(swapCard, thCard);
								thCard.bBolvanka = false;
								DoStep(thCard, posPl);
							} else {
								thCard.bBolvanka = false;
								DoStep(thCard, posPl);
							}
							SoundManager.Instance.PlaySound(_gGUI.clips[1]);
						}
						// A trailing "b" marks a Bella call. Other seats get a speech bubble, and
						// unless the mode is "a" or "n", trumpTable becomes the first letter of
						// the played card's code. isGuest or isPlayer end the step here, before
						// the one-second pause.
						if (data.Length==4 && data[3]=="b") {
							if (isGuest || isPlayer) {
								yield break;
							}
							if (posPl != currPlayer) {
								trThinks[posPl-1].GetComponent<ControlElement>().Show("Белла", !GlobalData.IsMobile);
							}
							if (trumpTable != "a" && trumpTable != "n") {
								trumpTable = data[2][0].ToString();
								ShowTrumpInGui(trumpTable);
							}
						}
						yield return new WaitForSeconds(1f);
						break;
					// A combo offer. data[2] values 1 to 3 pick one of three prompt texts, and any
					// other value picks the fourth. The panel opens now on the local turn;
					// otherwise it is deferred through _pendingCombo.
					case "4":
						if (isGuest || isPlayer) {
							yield break;
						}
						trBella.FindChild("txt").GetComponent<UILabel>().text = 
							(data[2] == "1") ? "Объявить терц?" : (data[2] == "2") ? "Объявить берц?" :
								(data[2] == "3") ? "Объявить квинту?" : "Объявить рамку?";
						if (nextPl == currPlayer) {
							_bYesCombo = true;
							_pendingCombo = false;
							GlobalData.game_3d_click = false;
							trBella.gameObject.SetActive(true);
						} else {
							_pendingCombo = true;
						}
						break;
					}
				} else if (data[0] == "dop_cards") {
					// Extra cards for the local hand. "dop_cards,c_7,h_9,s_a" gives three codes,
					// and Additive deals three rounds, one card per seat per round.
					int numDop = data.Length-1;
					string[] cards = new string[numDop];
					for (int i=0; i<numDop; i++) {
						cards[i] = data[i+1];
					}
					StartCoroutine(Additive(cards, numDop, nextPl));
					
				} else if (data[0] == "combo") {
					// "combo,seq1,...,types". Each sequence is a '-'-joined card list, and the
					// last field holds the '-'-joined type codes. Cards beyond the number of
					// type codes are dropped.
					while (!_bEndChain) {
						yield return new WaitForSeconds(0.2f);
					}
					// _waitingStep holds WaitAnswer back for the whole combo display. The 3.5 s
					// wait after ShowCombos starts covers its 2 s delay plus the first combo.
					_waitingStep = true;
					Debug.Log ("combos:"+data[0]);
					string[] sum = data[data.Length-1].Split(new char[]{'-'});
					int j = 0;
					// Example: data = ["combo","c_7-c_8-c_9","h_j-h_q-h_k","1-3"] builds two
					// combos for posPl, of types 1 and 3, each with three parsed cards.
					for (int i=1; i<data.Length-1;i++) {
						string[] combo = data[i].Split(new char[]{','});
						foreach (string d in combo) {
							string[] us = d.Split(new char[]{'-'});
							GlobalData.CARD[] card = new GlobalData.CARD[us.Length];
							int k = 0;
							foreach (string st in us) {
								card[k] = ParseCard(st);
								k++;
							}
							if (j < sum.Length) {
								combos.Add(new Combo(ref card, posPl){ type = int.Parse(sum[j]) });
								j++;
							}
						}
					}
					StartCoroutine(ShowCombos(2f, nextPl));
					yield return new WaitForSeconds(3.5f);
					_waitingStep = false;
					
				} else if (data[0] == "newgame") {
					// A redeal notice. data[1] equal to "8" chooses the eights text; any other
					// value chooses the sevens text.
					_trClaimText.gameObject.SetActive(true);
					_trClaimText.FindChild("txt").GetComponent<UILabel>().text = (data[1] == "8") ?
						"Перераздача у игрока 4ре восьмёрки" : "Перераздача у игрока 4ре семёрки";

				} else if (data[0] == "replace") {
					// The seven exchange accepted by the server is applied to the seat that made
					// it.
					Make_7s_Exchange(posPl, data[1]);
				}
			}
			// Any step naming the local seat as next hands it the turn, including steps that
			// returned early from their branch.
			if (nextPl == currPlayer) {
				myGoing = true;
			}
		}
	}
	
	/// <summary>
	/// Shows the pass or play bubble over a seat; seat 0 is ignored. "n_a" and "start" both show
	/// the pass text. On mobile the text of other seats is turned 180 degrees unless isGuest is
	/// set; on desktop the bubble flag is false only for the local seat.
	/// </summary>
	private void ShowPassOrPlayMsg(int numPl, string strMsg) {
		if (numPl == 0) {
			return;
		}
		if (GlobalData.IsMobile) {
			trThinks[numPl-1].FindChild("txt").localEulerAngles = new Vector3(0f, 0f, (numPl == currPlayer || isGuest) ? 0 : -180);
			trThinks[numPl-1].GetComponent<ControlElement>().Show((strMsg == "n_a" || strMsg == "start") ? "Пас" : "Играю!", false);
		} else {
			trThinks[numPl-1].GetComponent<ControlElement>().Show((strMsg == "n_a" || strMsg == "start") ? "Пас" : "Играю!", numPl == currPlayer ? false : true);
		}
	}
	
	/// <summary>
	/// Reads clicks on the 3D table. It needs a live game, enabled 3D clicks and a camera, and
	/// re-checks at most every 0.25 s. A ray up to 300 units must hit one of the local player's own
	/// hand cards. Fire1 on a new card lowers the previous one and raises this one; Fire1 again on
	/// the same card plays it; Fire2 lowers the selection.
	/// </summary>
	public override void GameLateUpdate() {
		if ((!_playing) || !GlobalData.game_3d_click || (_camera == null)) {
			return;
		}
		if (Input.GetButton("Fire2") || Input.GetButton("Fire1")) {
			if (Time.time > nextTimerHit) {
				Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
				if (Physics.Raycast(ray, out hInfo, 300f)) {
					Card card = hInfo.collider.gameObject.GetComponent<Card>();
					if (!IsMyCard(card)) {
						return;
					}
					nextTimerHit = Time.time + 0.25f;
					if (Input.GetButton("Fire1")) {
						if (_selMyCard == null || _selMyCard.name != card.name) {
							if (_selMyCard != null) {
								SelectCard(_selMyCard.tr.localPosition.z-4f, _selMyCard);
							}
							_selMyCard = card;
							_selMyCard.SaveState();
							// Raising by 4 in local z marks the selection, and SelectCard keeps
							// the chain busy until the tween ends, so the playing click needs
							// _bEndChain.
							SelectCard(card.tr.localPosition.z+4f, card);
							return;
						}
					}
					if (Input.GetButton("Fire1") && _selMyCard != null && _selMyCard._type == card._type && myGoing && _bEndChain) {
						DoStep(_selMyCard, currPlayer);
						_selMyCard = null;
						if (_mManager != null) {
							myGoing = false;
							// After the first trick, playing a queen or king of a suit in
							// _bellaList opens the Bella prompt instead. The move is then sent by
							// BellaMessage, and the half-second lockout stops a double send.
							if (_numStakes > 0 && IsShowBella(_throwCard)) {
								nextTimerHit = Time.time + .5f;
								return;
							}
							StartCoroutine(SendDoHod(_throwCard._type.ToString(), null));
						}
					}
				}
				if (Input.GetButton("Fire2") && _selMyCard != null) {
					SelectCard(_selMyCard.tr.localPosition.z-4f, _selMyCard);
					_selMyCard = null;
				}
			}
		}
	}
	
	/// <summary>
	/// Tweens the card's local z. Until the tween completes, _bEndChain stays false and blocks
	/// playing.
	/// </summary>
	private void SelectCard(float posZ, Card card) {
		_bEndChain = false;
		card.tr.DOLocalMoveZ(posZ, 0.2f).OnComplete(EndChain);
	}

	/// <summary>
	/// Moves a card to the centre with a scale, rotate and move tween to a spot depending on the
	/// table. With two seats the spot depends on whether toPl is the viewing seat (seat 1 when
	/// isGuest is set). With three or four seats it depends on GetAvaPos, which gives 1 to 3 or 1
	/// to 4. The card becomes _throwCard.
	/// </summary>
	private void DoStep(Card card, int toPl) {
		card.tr.parent = _posCenter;
		int posPl = isGuest ? 1 : currPlayer;
		int p = GetAvaPos(toPl);
		
		if (numPlayers == 2 && posPl == 1) {
			if (toPl == posPl) {
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(vRotZ180, 0.25f);
				card.tr.DOLocalMove(_v06, 0.3f);
			} else {
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(vRotZ180, 0.25f);
				card.tr.DOLocalMove(_v9, 0.3f);
			}
		} else if (numPlayers == 2 && posPl == 2) {
			if (toPl == posPl) {
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(new Vector3(0, -180f, 180f), 0.25f);
				card.tr.DOLocalMove(_v9, 0.3f);
			} else {
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(vRotZ180, 0.25f);
				card.tr.DOLocalMove(_v06, 0.3f);
			}
		} else if (numPlayers == 3) {
			if (p == 1) {
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(vRotZ180, 0.5f);
				card.tr.DOLocalMove(_v47, 0.3f);
			} else if (p == 2) {
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(new Vector3(0, 120f, 180f), 0.25f);
				card.tr.DOLocalMove(_v496, 0.3f);
			} else if (p == 3) {
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(new Vector3(0, -120f, 180f), 0.25f);
				card.tr.DOLocalMove(_v64, 0.3f);
			}
		} else {
			if (p == 1) {
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(vRotZ180, 0.25f);
				card.tr.DOLocalMove(_v68, 0.3f);
			} else if (p == 2) {
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(new Vector3(0, -60f, 180f), 0.25f);
				card.tr.DOLocalMove(_v751, 0.3f);
			} else if (p == 3) {
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(vRotZ180, 0.25f);
				card.tr.DOLocalMove(_vZ1, 0.3f);
			} else if (p == 4) {
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalRotate(new Vector3(0, 60f, 180f), 0.25f);
				card.tr.DOLocalMove(new Vector3(7.51f, 0, -0.9f), 0.3f);
			}
		}
		if (toPl == currPlayer) {
			SoundManager.Instance.PlaySound(_gGUI.clips[1]);
		}
		_throwCard = card;
		// The local hand is re-laid only after the server accepts the move, which SendDoHod
		// handles; other seats, and every seat when isPlayer or isGuest is set, are re-laid here.
		if ((toPl != currPlayer) || isPlayer || isGuest) {
			StartCoroutine(LayOutCardsDelay(0.2f, toPl, true));
		}
	}
	
	/// <summary>
	/// Places a card in the centre at once, without tweens, stacking by count: the third card
	/// (count 2) sits at y 0.4 and x 2.5. Other seats get up to ±0.5 random jitter in x and z.
	/// </summary>
	private void DoStepShot(Card card, int toPl) {
		card.tr.DOKill();
		card.tr.parent = _posCenter;
		card.tr.localScale = vOne;
		float y = _numCardsCenter*0.20f;
		float x = (toPl == currPlayer) ? 0 : UnityEngine.Random.Range(-0.5f, 0.51f);
		int oneZ = (numPlayers == 2) ? 1 : -1;
		float z = (toPl == currPlayer) ? oneZ : UnityEngine.Random.Range(-0.5f, 0.51f);
		x = x+(_numCardsCenter*1.25f);
		card.tr.localPosition = new Vector3(x, y, z);
		// The integer overload of UnityEngine.Random.Range excludes its maximum, so this adds -1
		// or 0.
		float eulerY = card.tr.localRotation.y + UnityEngine.Random.Range(-1, 1);
		card.tr.localEulerAngles = new Vector3(0f, eulerY, 180f);
		_numCardsCenter++;
		_throwCard = card;
		if (toPl > 0) {
			StartCoroutine(LayOutCardsDelay(0.2f, toPl, true));
		}
	}
	
	/// <summary>
	/// Re-fits seat positions after a resize, only for three or four seats and once the GUI camera
	/// is known.
	/// </summary>
	public override void ResizeScene() {
		if (_cameraGui2D != null && numPlayers > 2) {
			ScaleUsersPos();
		}
	}
	#endregion
	
	#region GUI
	public void Pass() {
		StartCoroutine(SendDoHod("n_a", null));
	}
	
	public void PlayInMenuPassOrPlay() {
		StartCoroutine(SendDoHod(trumpTable, null));
	}
	
	/// <summary>
	/// Maps a suit-panel button name to a trump code. "btnPass" sends a pass, and any other name
	/// sends the current trumpTable, which is unchanged if the name matched nothing.
	/// </summary>
	public void ClickMenuSuits(string str) {
		if (str == "iconPeaks") {
			trumpTable = "s";
		} else if (str == "iconClubs") {
			trumpTable = "c";
		} else if (str == "iconDiamonds") {
			trumpTable = "d";
		} else if (str == "iconHearts") {
			trumpTable = "h";
		} else if (str == "btnAll") {
			trumpTable = "a";
		} else if (str == "btnNo") {
			trumpTable = "n";
		}
		
		if (str == "btnPass") {
			Pass();
		} else {
			StartCoroutine(SendDoHod(trumpTable, null));
		}
	}
	
	/// <summary>
	/// Never shown when isPlayer or isGuest is set, and shown at most once per deal; a false state
	/// does nothing.
	/// </summary>
	private IEnumerator MenuPassOrPlay(float waitTime, bool state) {
		if (isPlayer || isGuest) {
			yield break;
		}
		yield return new WaitForSeconds(waitTime);
		if (!bUsedPanelPassOrPlay && (state)) {
			trPasOrPlay.gameObject.SetActive(true);
			bUsedPanelPassOrPlay = true;
		}
	}
	
	private IEnumerator MenuSelectShuit(float waitTime, bool state) {
		if (isPlayer || isGuest) {
			yield break;
		}
		yield return new WaitForSeconds(waitTime);
		
		// Offers the three suits other than the current trump, so trumpTable "d" puts clubs,
		// hearts and peaks icons on the three buttons. Each button gets both its sprite and the
		// UIButton normal sprite so hover does not revert it.
		if (!bUsedSelectShuit && (state)) {
			string[] strTrumps = new string[3];
			if (trumpTable == "s") {
				strTrumps[0] = "iconDiamonds";
				strTrumps[1] = "iconClubs";
				strTrumps[2] = "iconHearts";
			} else if (trumpTable == "c") {
				strTrumps[0] = "iconDiamonds";
				strTrumps[1] = "iconPeaks";
				strTrumps[2] = "iconHearts";
			} else if (trumpTable == "d") {
				strTrumps[0] = "iconClubs";
				strTrumps[1] = "iconHearts";
				strTrumps[2] = "iconPeaks";
			} else if (trumpTable == "h"){
				strTrumps[0] = "iconClubs";
				strTrumps[1] = "iconDiamonds";
				strTrumps[2] = "iconPeaks";
			}
			
			trSelectShuit.gameObject.SetActive(true);
			trSelectShuit.FindChild("btn_01").GetComponent<UISprite>().spriteName = strTrumps[0];
			trSelectShuit.FindChild("btn_01").GetComponent<UIButton>().normalSprite = strTrumps[0];
			trSelectShuit.FindChild("btn_02").GetComponent<UISprite>().spriteName = strTrumps[1];
			trSelectShuit.FindChild("btn_02").GetComponent<UIButton>().normalSprite = strTrumps[1];
			trSelectShuit.FindChild("btn_03").GetComponent<UISprite>().spriteName = strTrumps[2];
			trSelectShuit.FindChild("btn_03").GetComponent<UIButton>().normalSprite = strTrumps[2];
			bUsedSelectShuit = true;
		}
	}
	
	/// <summary>
	/// Shows the trump indicator. Letters s, c, d and h select GlobalData.strIconTrumps entries 0,
	/// 1, 2 and 3. "a" and "n" hide the suit sprite and show a short text label instead. Any other
	/// value leaves the sprite as it was.
	/// </summary>
	private void ShowTrumpInGui(string trump) {
		trIconTrump.FindChild("txt").gameObject.SetActive(false);
		trIconTrump.gameObject.SetActive(true);
		
		trIconTrump.FindChild("diamonds").gameObject.SetActive(true);
		UISprite sprite = trIconTrump.FindChild("diamonds").GetComponent<UISprite>();

		if (trump == "c") {
			sprite.spriteName = GlobalData.strIconTrumps[1];
		} else if (trump == "d") {
			sprite.spriteName = GlobalData.strIconTrumps[2];
		} else if (trump == "h") {
			sprite.spriteName = GlobalData.strIconTrumps[3];
		} else if (trump == "s") {
			sprite.spriteName = GlobalData.strIconTrumps[0];
		} else if (trump == "a") {
			sprite.spriteName = "";
			UILabel txt = trIconTrump.FindChild("txt").GetComponent<UILabel>();
			txt.text = "ВК";
			trIconTrump.FindChild("diamonds").gameObject.SetActive(false);
			txt.gameObject.SetActive(true);
		}
		else if (trump == "n") {
			sprite.spriteName = "";
			UILabel txt = trIconTrump.FindChild("txt").GetComponent<UILabel>();
			txt.text = "БК";
			trIconTrump.FindChild("diamonds").gameObject.SetActive(false);
			txt.gameObject.SetActive(true);
		}
	}
	#endregion
	
	/// <summary>
	/// Links to the MainManager, the GUI and the table panels. Without a MainManager it runs a
	/// local test deal with a fixed hand; otherwise it branches on enterStatus into one of the four
	/// entry paths.
	/// </summary>
	private void Start() {
		GameObject mainM = GameObject.FindGameObjectWithTag("MainManager");
		if (mainM != null) {
			_mManager = mainM.GetComponent<MainManager>();
		}

		name = "Belot";
		if (_gGUI == null) {
			GameObject goGui = GameObject.FindGameObjectWithTag("GUI");
			_gGUI = goGui.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
		}
		_gGUI._currGame = this;

		GameObject panelGames = GameObject.FindGameObjectWithTag("panelGames");
		if (panelGames != null) {
			trIconTrump = panelGames.transform.FindChild("trumps");
			trPasOrPlay = panelGames.transform.FindChild("PasOrPlayToBelot");
			trSelectShuit = panelGames.transform.FindChild((GlobalData.IsMobile) ? "ShuitsNoAndAllMob" : "ShuitsNoAndAll");
			trBella = panelGames.transform.FindChild("ClaimBellaBelot");
			trLastStake = panelGames.transform.FindChild("lastStake");
			_trExchange7 = panelGames.transform.FindChild("Exchange7");
			_trReSetAgain = panelGames.transform.FindChild("ReSetAgain");
			_trClaimText = panelGames.transform.FindChild("ClaimText");
			// Labels are taken from avatars 1 to 4 in order, giving the seat-minus-one indexing
			// used everywhere else.
			_txtCount = new UILabel[4];
			_txtCount[0] = _gGUI.trAva_01.transform.FindChild("txtCount").GetComponent<UILabel>();
			_txtCount[1] = _gGUI.trAva_02.transform.FindChild("txtCount").GetComponent<UILabel>();
			_txtCount[2] = _gGUI.trAva_03.transform.FindChild("txtCount").GetComponent<UILabel>();
			_txtCount[3] = _gGUI.trAva_04.transform.FindChild("txtCount").GetComponent<UILabel>();
		}
		
		if (GlobalData.IsMobile) {
			GameObject goCameraBack = GameObject.FindGameObjectWithTag("BackgroundCamera");
			if (goCameraBack != null) {
				BackTextureGUI goBack = goCameraBack.transform.FindChild("backTexture").GetComponent<BackTextureGUI>();
				goBack.SetTexture(0);
				goCameraBack.GetComponent<Camera>().enabled = true;
			}
		}
		
		if (mainM == null) {
			StartGame();
			myGoing = true;
			GlobalData.game_3d_click = true;
			_playing = true;
			SetViewCamera();
			
			// Six fixed cards for the local seat and a fixed trump card make a deal that works
			// without a server.
			string[] strCards = { "c_8", "c_9", "c_10", "c_j", "c_q", "c_k" };
			strTrump = "d_a";
			StartCoroutine(ChainHandingOut(strCards, currPlayer));
			StartCoroutine(MenuSelectShuit(5.5f, true));
		}
		if (_mManager != null) {
			if (enterStatus == ENTER_STATUS.Player) {
				StartCoroutine(InitGameData(0.1f));
			} else if (enterStatus == ENTER_STATUS.Guest) {
				RunGuest();
			} else if (enterStatus == ENTER_STATUS.History) {
				InitAsPlayer();
			} else if (enterStatus == ENTER_STATUS.Restore) {
				ReloadGame();
			}
		}
		HidePreloader();
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Builds or refreshes the table. Seat, centre, deck holder and deck objects are created only
	/// when missing and recorded in _allObjects. Stakes are hidden, positions are set for the seat
	/// count and local seat, the deck regenerates its cards, and every card is stacked face down in
	/// the centre at 0.02 height steps (the tenth card sits at 0.18).
	/// </summary>
	public override void StartGame() {
		if (_camera == null) {
			_camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
		}
		if (_camera2d == null) {
			_camera2d = GameObject.FindGameObjectWithTag("GameCamera2D").GetComponent<Camera>();
		}
		if (_cameraGui2D == null) {
			_cameraGui2D = GameObject.FindGameObjectWithTag("Camera2D").GetComponent<Camera>();
		}
		
		//Init
		if (_pos01Pl == null) {
			_pos01Pl = Instantiate(_prefabPos01Player).transform;
			_pos01Pl.name = "pl01";
			GameObject sortCards = Instantiate(_prefabSortCards) as GameObject;
			sortCards.name = "sort";
			sortCards.transform.parent = _pos01Pl;
			
			_allObjects.Add(_pos01Pl.gameObject);
		}
		if (_pos02Pl == null) {
			_pos02Pl = Instantiate(_prefabPos02Player).transform;
			_pos02Pl.name = "pl02";
			GameObject sortCards = Instantiate(_prefabSortCards) as GameObject;
			sortCards.name = "sort";
			sortCards.transform.parent = _pos02Pl;

			_allObjects.Add(_pos02Pl.gameObject);
		}
		if (_pos03Pl == null) {
			_pos03Pl = Instantiate(_prefabPos03Player).transform;
			_pos03Pl.name = "pl03";
			GameObject sortCards = Instantiate(_prefabSortCards) as GameObject;
			sortCards.name = "sort";
			sortCards.transform.parent = _pos03Pl;

			_allObjects.Add(_pos03Pl.gameObject);
		}
		if (_pos04Pl == null) {
			_pos04Pl = Instantiate(_prefabPos04Player).transform;
			_pos04Pl.name = "pl04";
			GameObject sortCards = Instantiate(_prefabSortCards) as GameObject;
			sortCards.name = "sort";
			sortCards.transform.parent = _pos04Pl;

			_allObjects.Add(_pos04Pl.gameObject);
		}
		if (_posCenter == null) {
			_posCenter = Instantiate((numPlayers == 2 || GlobalData.IsMobile) ? _prefabPosCenter : _prefabPosCenter2).transform;
			_posCenter.name = "posCenter";
			
			_allObjects.Add(_posCenter.gameObject);
		}
		if (_posKoloda == null) {
			_posKoloda = Instantiate(_prefabPosKoloda).transform;
			_posKoloda.name = "posKoloda";
			
			_allObjects.Add(_posKoloda.gameObject);
		}
		_pos01Pl.FindChild("stake").gameObject.SetActive(false);
		_pos02Pl.FindChild("stake").gameObject.SetActive(false);
		_pos03Pl.FindChild("stake").gameObject.SetActive(false);
		_pos04Pl.FindChild("stake").gameObject.SetActive(false);
		
		// For three or four seats, SetUsersPos places seats and the deck moves to a fixed depth;
		// mobile also moves and scales the centre.
		if (numPlayers > 2) {
			SetUsersPos();
			_posKoloda.position = new Vector3(_posKoloda.position.x, _posKoloda.position.y, -924.5f);
			if (GlobalData.IsMobile) {
				float posZ = 0f;
				if (numPlayers == 2 && currPlayer == 1) {
					posZ = -883.96f;
				} else if (numPlayers == 2 && currPlayer == 2) {
					posZ = -889f;
				} else {
					posZ = -914f;
				}
				_posCenter.position = new Vector3(692.63f, _posCenter.position.y, posZ);
				_posCenter.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.3f);
			}
		} else {
			// When the local seat is 2 of 2, the deck is moved and turned 180 degrees, and the
			// first two thinking bubbles trade places to match the flipped view.
			if (numPlayers == 2 && currPlayer == 2) {
				_posKoloda.position = new Vector3(709.16f, _posKoloda.position.y, -886.8f);
				_posKoloda.eulerAngles = new Vector3(0f, -180f, 0f);
				Vector3 vAll = trThinks[0].localPosition;
				trThinks[0].localPosition = trThinks[1].localPosition;
				trThinks[1].localPosition = vAll;
				
				if (GlobalData.IsMobile) {
					_txtCount[0] = _gGUI.trAva_02.FindChild("txtCount").GetComponent<UILabel>();
					_txtCount[1] = _gGUI.trAva_01.FindChild("txtCount").GetComponent<UILabel>();
					_posCenter.position = new Vector3(692.63f, _posCenter.position.y, -898f);
					_posCenter.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.3f);
				}
			}
		}
		if (numPlayers == 2) {
			if (GlobalData.IsMobile) {
				for (int i=0; i<numPlayers; i++) {
					FullAvasPosOnly(i+1, currPlayer, numPlayers);
				}
			}
			SetAvasPos(currPlayer, numPlayers);
		}
		
		if (_deck == null) {
			GameObject goDeck = Instantiate(_prefabDeck);
			_deck = goDeck.GetComponent<Deck>();
			
			_allObjects.Add(goDeck);
		}
		// Cards are regenerated for every deal, and then all of them are gathered into the centre
		// pile that HandingOut deals from.
		_deck.CreateCards();
		_posCenter.localScale = GlobalData.IsMobile ? new Vector3(1.2f, 1f, 1.2f) : vOne;
		float yCard = 0f;
		int def = LayerMask.NameToLayer("Default");
		for (int i=0; i<_deck.Cards.Count; i++) {
			Card card = _deck.Cards[i];
			card.tr.DOKill();
			card.tr.parent = _posCenter;
			card.tr.FindChild("img").gameObject.layer = def;
			card.tr.eulerAngles = vZero;
			card.tr.localScale = vOne;
			card.tr.localPosition = new Vector3(0f, yCard, 0f);
			yCard += 0.02f;
		}
	}
	
	/// <summary>
	/// Switches to the 3D camera in a top-down orthographic view of size 20. Seat 2 of 2 looks from
	/// the opposite side by turning 180 degrees around y; seat 1, isGuest or isPlayer also get seat
	/// 1's hand moved closer.
	/// </summary>
	private void SetViewCamera() {
		_camera.gameObject.SetActive(true);
		_camera2d.gameObject.SetActive(false);
		if (numPlayers == 2) {
			if (currPlayer == 2) {
				_camera.transform.position = new Vector3(693.65f, 184f, -890.8f);
				_camera.transform.rotation = Quaternion.Euler(90f, 180f, 0f);
			} else if ((currPlayer == 1) || (isGuest) || (isPlayer)) {
				_camera.transform.position = new Vector3(693.65f, 184f, -891.35f);
				_camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
				
				_pos01Pl.position = new Vector3(_pos01Pl.position.x, _pos01Pl.position.y, -904.93f);
			}
		} else {
			_camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		}
		
		_camera.orthographic = true;
		_camera.orthographicSize = 20f;
	}

	public override void ClearGameDataEndExit(bool bGoToMenu) {
		// Stops every DOTween tween, so RestartGame can rebuild without old animations still
		// moving cards.
		DOTween.Clear();
	}
	
	public override void EndGame() {
		if (_camera) {
			_camera.gameObject.SetActive(true);
		}
		if (_camera2d) {
			_camera2d.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Turning _playing off ends the polling and send loops after their current wait. Created
	/// objects and this component are destroyed after 0.2 s, and every table panel is hidden.
	/// </summary>
	protected override void DestroyData() {
		_playing = false;
		foreach (GameObject goEach in _allObjects) {
			Destroy(goEach, 0.2f);
		}
		_allObjects.Clear();
		if (trIconTrump != null) {
			trIconTrump.gameObject.SetActive(false);
		}
		if (trPasOrPlay != null) {
			trPasOrPlay.gameObject.SetActive(false);
			trSelectShuit.gameObject.SetActive(false);
			trBella.gameObject.SetActive(false);
			trLastStake.gameObject.SetActive(false);
			_trExchange7.gameObject.SetActive(false);
			_trReSetAgain.gameObject.SetActive(false);
			_trClaimText.gameObject.SetActive(false);
		}
		EndGame();
		
		Destroy(this.gameObject, 0.2f);
		Resources.UnloadUnusedAssets();
	}
	#region Start game
	/// <summary>
	/// Resets per-deal state and rebuilds the table from a start_game payload
	/// "start_game,card1,...,cardN,trump". For "start_game,c_7,h_8,d_a" the hand is [c_7, h_8],
	/// strTrump is "d_a" and trumpTable is "d".
	/// </summary>
	private void RestartGame (int nextPl, string strHod) {
		myGoing = false;
		strTrump = "";
		trumpTable = "";
		_selMyCard = null;
		_throwCard = null;
		_exchangeCard = null;
		bUsedPanelPassOrPlay = bUsedSelectShuit = false;
		_bellaList.Clear();
		_numStakes = 0;
		_bYesCombo = false;
		_pendingCombo = false;
		trIconTrump.gameObject.SetActive(false);
		trLastStake.gameObject.SetActive(false);
		for (int i=0; i<4; i++) {
			_txtCount[i].text = "";
		}
		combos.Clear();
		numGames++;	
		ClearGameDataEndExit(false);
		StartGame();
		SetViewCamera();
		
		string[] allCards = strHod.Split(new char[]{','});
		string[] cards = new string[allCards.Length-2];
		for (int i=0; i<cards.Length; i++) {
			cards[i] = allCards[i+1];
		}
		strTrump = allCards[allCards.Length-1];
		trumpTable = strTrump[0].ToString();
		if (isGuest) {
			_waitingStep = false;
		}
		_bEndChain = true;
		StartCoroutine(ChainHandingOut(cards, nextPl));
	}
	
	/// <summary>
	/// Runs the deal as stages, each waiting on _bEndChain: deal one card per seat for each listed
	/// code, swap the real cards into the local hand, lay out every hand, return the rest to the
	/// deck, show the trump card, then turn the local hand face up. If the local seat is next, the
	/// pass-or-play menu then opens.
	/// </summary>
	private IEnumerator ChainHandingOut (string[] cards, int nextPl) {
		_bRestarting = true;
		ScaleUsersPos();

		StartCoroutine(HandingOut(0f, cards.Length, _posCenter, true));
		yield return new WaitForSeconds(2.5f);
		while (!_bEndChain) {
			yield return new WaitForSeconds(0.2f);
		}
		_bEndChain = false;
		if (!isGuest && !isPlayer) {
			SetMyCards(cards);
			yield return new WaitForSeconds(0.2f);
			_bEndChain = false;
		}
		HandingOutMobileCorrectins();
		for (int i=0; i<numPlayers; i++) {
			LayOutCards(i+1, false);
		}
		
		StartCoroutine (MoveLeftToColoda(0.2f));
		yield return new WaitForSeconds(0.3f);
		while (!_bEndChain) {
			yield return new WaitForSeconds(0.2f);
		}
		_bEndChain = false;

		StartCoroutine(ShowTrump(0f));
		yield return new WaitForSeconds(0.2f);
		
		while (!_bEndChain) {
			yield return new WaitForSeconds(0.2f);
		}
		_bEndChain = false;
		StartCoroutine(ShowMyCards(0.2f, currPlayer));
		_bRestarting = false;
		
		if (nextPl == currPlayer) {
			StartCoroutine(MenuPassOrPlay(0.5f, true));
		}
	}
	
	/// <summary>
	/// On mobile the local hand is doubled in size and other hands shrunk to 0.4. The deck is moved
	/// under the trump icon by projecting the icon through the GUI camera to screen space and back
	/// to the world at height 110.
	/// </summary>
	private void HandingOutMobileCorrectins() {
		if (!GlobalData.IsMobile) {
			return;
		}
		for (int i=1; i<numPlayers+1; i++) {
			Transform trPos = GetTr(i);
			trPos.DOScale((currPlayer == i) ? new Vector3(2f, 2f, 2f) : new Vector3(0.4f, 0.4f, 0.4f), 0.3f);
		}
		Vector3 a = _cameraGui2D.WorldToScreenPoint(trIconTrump.position);
		Vector3 scCart = _camera.ScreenToWorldPoint(new Vector3(a.x, a.y, 0f));
		_posKoloda.position = new Vector3(scCart.x, 110f, scCart.z);
		_posKoloda.localScale = vOne;
	}
	
	/// <summary>
	/// Shows queued combos one at a time. Another seat's real cards are swapped into its hand in
	/// place of bBolvanka cards, skipping cards found in the last-trick panel; the local cards are
	/// matched by type. The cards are spread face up in the centre and the combo name is shown for
	/// 3 s, or 4 s for more than three cards. They then go back to the hand and are hidden again
	/// for other seats and when isPlayer or isGuest is set.
	/// </summary>
	private IEnumerator ShowCombos (float startDelay, int nextPl) {
		myGoing = false;
		_bEndChain = false;
		yield return new WaitForSeconds(startDelay);
		
		List<Card> cards = new List<Card>();
		while (combos.Count > 0) {
			Combo combo = combos[0];
			cards.Clear();
			Transform tr = GetTr(combo.posPl);
			bool isMy = (combo.posPl == currPlayer) ? true : false;
			Card[] cardsPl = tr.GetComponentsInChildren<Card>();
			if (combo.posPl != currPlayer) {
				foreach (GlobalData.CARD cardType in combo.cardType) {
					BaseGame.FindFrom findFrom = BaseGame.FindFrom.No;
					Card needCard = FindCard(cardType, out findFrom);
					Card bolvanka = GetBolvanka(tr);
					if (findFrom != BaseGame.FindFrom.LastStake) {
						if (SwappingCards(bolvanka, needCard)) {
							needCard.bBolvanka = false;
							cards.Add(needCard);
						}
					}
				}
			} else {
				foreach (GlobalData.CARD cardType in combo.cardType) {
					foreach (Card card in cardsPl) {
						if (card._type == cardType) {
							cards.Add(card);
							break;
						}
					}
				}
			}
			// Integer division sets the first x: three cards start at -5.4 and go to -0.4 and 4.6,
			// and four start at -10.8, each 5 units apart.
			float numX = -((cards.Count/2)*5.4f);
			Debug.Log("cards.Count="+cards.Count);
			for (int i=0; i<cards.Count; i++) {
				Card card = cards[i];
				card.tr.parent = _posCenter;
				card.tr.DOScale(vOne, 0.2f);
				card.tr.DOLocalMove(new Vector3(numX, 0f, 0f), 0.3f);
				card.tr.DOLocalRotate(vRotZ180, 0.25f);
				numX += 5f;
			}
			string strKombo = (combo.type == 1) ? "Терц" :(combo.type == 2) ? "Берц" :
					(combo.type == 3) ? "Квинта" : (combo.type == 4) ? "Рамка" :"???";
			if (GlobalData.IsMobile) {
				trThinks[combo.posPl-1].FindChild("txt").localEulerAngles = new Vector3(0f, 0f, (combo.posPl == currPlayer) ? 0 : -180);
				trThinks[combo.posPl-1].GetComponent<ControlElement>().Show(strKombo,false);
			} else {
				trThinks[combo.posPl-1].GetComponent<ControlElement>().Show(strKombo, (!GlobalData.IsMobile && combo.posPl != currPlayer) ? true : false);
			}
			SoundManager.Instance.PlaySound(_gGUI.clips[3]);
			yield return new WaitForSeconds((cards.Count <= 3) ? 3f : 4f);
			for (int i=0; i<cards.Count; i++) {
				cards[i].tr.parent = tr;
				cards[i].tr.DOScale((GlobalData.IsMobile) ? vOne : (isMy) ? vOne : tr.localScale, 0.25f);
				if (combo.posPl != currPlayer || isPlayer || isGuest) {
					cards[i].bBolvanka = true;
					cards[i].HideCard();
				}
			}
			StartCoroutine(LayOutCardsDelay(0f, combo.posPl, false));
			if (combos.Count > 1) {
				yield return new WaitForSeconds(0.55f);
			}
			combos.RemoveAt(0);
		}
		yield return new WaitForSeconds(1.5f);
		
		_bEndChain = true;
		if (currPlayer == nextPl) {
			myGoing = true;
		}
	}
	
	/// <summary>
	/// Deals the extra rounds from the deck, swaps the real codes into the local hand, and re-lays
	/// every hand. After the local cards are turned up and the last-trick panel shown, it records
	/// Bella suits. It then allows the first-turn checks, which run at once if the local seat is
	/// already next.
	/// </summary>
	private IEnumerator Additive(string[] cards, int numDop, int nextPl) {
		StartCoroutine(HandingOut(0f, numDop, _posKoloda, true));
		yield return new WaitForSeconds(1f);
		while (!_bEndChain) {
			yield return new WaitForSeconds(0.2f);
		}
		_bEndChain = false;
		SetMyCards(cards);
		
		for (int i=0; i<numPlayers; i++) {
			LayOutCards(i+1, true);
		}
		yield return new WaitForSeconds(1f);
		while (!_bEndChain) {
			yield return new WaitForSeconds(0.2f);
		}
		
		StartCoroutine(ShowMyCards(0f, currPlayer));
		StartCoroutine(ShowLastStake(1f));
		CheckBella();
		
		_firstMyStep = false;
		CheckBoforeFistStep(nextPl);
	}
	
	/// <summary>
	/// Runs once per deal, on the local seat's first turn after the extra cards, and never when
	/// isGuest or isPlayer is set. The redeal offer for four sevens or eights takes priority; the
	/// trump-seven exchange is checked only when no redeal is offered.
	/// </summary>
	private void CheckBoforeFistStep(int nextPl) {
		if (!_firstMyStep && (currPlayer == nextPl) && !isGuest && !isPlayer) {
			Debug.Log("fist: currPlayer="+currPlayer+" nextPl="+nextPl);
			if (!CheckReSetAgain()) {
				MakeCheck7();
			}
			_firstMyStep = true;
		}
	}
	
	/// <summary>
	/// Returns the name of the card's grandparent (a seat root or the deck holder), or of its
	/// parent when it has no grandparent.
	/// </summary>
	private string GetParentName(Card card) {
		string parent = string.Empty;
		if (card.tr.parent.parent != null) {
			parent = card.tr.parent.parent.name;
		} else if (card.tr.parent != null) {
			parent = card.tr.parent.name;
		}
		return parent;
	}
	
	/// <summary>
	/// Makes the card coded crdName sit in hand toMy. If it is already under that seat root it is
	/// only unmarked; otherwise it trades place, pose and shown state with the last bBolvanka card
	/// in that hand.
	/// </summary>
	private void SwapMyCards(Transform toMy, string crdName) {
		GlobalData.CARD crdType = ParseCard(crdName);
		
		Card fCard = _deck.GetCard32(crdType);
		if (fCard == null) {
			_mManager.AddLogs("swapping is error on: "+crdName+" for:"+toMy.name);
			return;
		}
		string parent = GetParentName(fCard);
		if (parent == toMy.parent.name) {
			fCard.bBolvanka = false;
			return;
		}
		
		Card swapCard = GetBolvanka(toMy);
		if (fCard == null || swapCard == null) {
			if (fCard == null) {
				_mManager.AddLogs("findCard == null: swapCard="+swapCard.name+" need card="+crdName);
			} else if (swapCard == null) {
				_mManager.AddLogs("swapCard == null: findCard="+fCard.name+" need card="+crdName);
			}
			return;
		}
		SwappingCards(fCard, swapCard);
		fCard.bBolvanka = false;
	}

	/// <summary>
	/// Exchanges parent, local position, rotation, scale and shown state between two cards. from's
	/// values are saved first because they are overwritten before to receives them. If either card
	/// is null it logs and returns false without changes.
	/// </summary>
	private bool SwappingCards(Card from, Card to) {
		if (from == null || to == null) {
			if (_mManager != null) {
				string strErrSwapping = "empy in swapping: " + ((from == null) ? "from=null to:" + to.name : "to=null from:" + from.name);
				_mManager.AddLogs(strErrSwapping);
				Debug.Log (strErrSwapping);
			} else {
				Debug.Log("empy in swapping: " + ((from == null) ? "from=null to:" + to.name : "to=null from:" + from.name));
			}
			return false;
		}
		Transform prFrom = from.tr.parent;
		Vector3 vPos = new Vector3(from.tr.localPosition.x, 
		                           from.tr.localPosition.y, 
		                           from.tr.localPosition.z);
		Vector3 vScale  = new Vector3(from.tr.localScale.x, 
		                              from.tr.localScale.y, 
		                              from.tr.localScale.z);
		Quaternion vRot = from.tr.localRotation;
		bool isShow = from.bShow;
		
		from.tr.parent = to.tr.parent;
		from.tr.localPosition = to.tr.localPosition;
		from.tr.localRotation = to.tr.localRotation;
		from.tr.localScale = to.tr.localScale;
		from.bShow = to.bShow;
		
		to.tr.parent = prFrom;
		to.tr.localPosition = vPos;
		to.tr.localRotation = vRot;
		to.tr.localScale = vScale;
		to.bShow = isShow;
		return true;
	}
	
	private Card FindCard (string crdName, out BaseGame.FindFrom from) {
		GlobalData.CARD cardType = ParseCard(crdName);
		Card fCard = FindCard(cardType, out from);
		return fCard;
	}
	
	/// <summary>
	/// Gets the card object for a type from the deck and reports where it lies, judged by its
	/// grandparent. No grandparent means Center; "posKoloda" means the deck (including the trump
	/// slot); pl01 to pl04 mean a seat, stake included; anything else, such as the last-trick
	/// panel, means LastStake.
	/// </summary>
	private Card FindCard (GlobalData.CARD cardType, out BaseGame.FindFrom from) {
		Card fCard = _deck.GetCard32(cardType);
		Transform fromTr = fCard.tr.parent;
		if (fromTr.parent == null) {
			from = BaseGame.FindFrom.Center;
		} else if (fromTr.parent.name == "posKoloda") {
			from = BaseGame.FindFrom.Koloda;
		} else if (fromTr.parent.name == "pl01") {
			from = BaseGame.FindFrom.Player_01;
		} else if (fromTr.parent.name == "pl02") {
			from = BaseGame.FindFrom.Player_02;
		} else if (fromTr.parent.name == "pl03") {
			from = BaseGame.FindFrom.Player_03;
		} else if (fromTr.parent.name == "pl04") {
			from = BaseGame.FindFrom.Player_04;
		} else {
			from = BaseGame.FindFrom.LastStake;
			Debug.Log("FindCard: " + fromTr.parent.name);
		}
		Debug.Log("FindCard: cardType=" + cardType + " fCard._type=" + fCard._type + " parent=" + ((fromTr.parent == null) ? "Center" : fromTr.parent.name));
		return fCard;
	}
	
	/// <summary>
	/// Scans the transform's cards from the end and returns the last one with bBolvanka set, or
	/// null if there is none.
	/// </summary>
	private Card GetBolvanka(Transform from) {
		Card card = null;
		Card[] cards = from.GetComponentsInChildren<Card>();
		if (cards != null) {
			for (int i=cards.Length-1; i>-1; i--) {
				Card ca = cards[i];
				if (ca.bBolvanka) {
					card = ca;
					break;
				}
			}
		}
		cards = null;
		return card;
	}
	
	/// <summary>
	/// Swaps each real code into the local hand and skips "n_a". It then calls EndChain so the
	/// waiting deal stage continues. It does nothing when currPlayer is not positive.
	/// </summary>
	private void SetMyCards(string[] cards) {
		if (currPlayer > 0) {
			Transform trPosPl = GetTr(currPlayer);
			_trMyPl = trPosPl.parent.transform;
			for (int i=0; i<cards.Length; i++) {
				if (cards[i] != "n_a") {
					SwapMyCards(trPosPl, cards[i]);
				}
			}
			EndChain();
		}
	}
	
	/// <summary>
	/// A card counts as the local player's only when it sits directly under an "all" whose parent
	/// has the same name as _trMyPl. Names are compared, not references.
	/// </summary>
	private bool IsMyCard (Card card) {
		bool isMine = false;
		if ((card == null) || (_trMyPl == null) || (card.transform.parent == null)) {
			return isMine;
		}
		Transform plPos = card.transform.parent.transform.parent;
		if (plPos == null) {
			return isMine;
		}
		if ((plPos.gameObject.name == _trMyPl.gameObject.name) && (card.transform.parent.name == "all")) {
			isMine = true;
		}
		return isMine;
	}
	#endregion
	#region Loading in start game
	/// <summary>
	/// Turns face up every face-down card of a seat. The flip of the last card in the list reports
	/// the chain's end. When isPlayer or isGuest is set, nothing flips and the chain is marked
	/// finished at once.
	/// </summary>
	private IEnumerator ShowMyCards (float delayTime, int myPos) {
		if (isPlayer || isGuest) {
			_bEndChain = true;
			yield break;
		}
		yield return new WaitForSeconds(delayTime);
		Transform tr = GetTr(myPos);
		Card[] cards = tr.GetComponentsInChildren<Card>();
		for (int i=0; i<cards.Length; i++) {
			Card card = cards[i];
			if (!card.bShow) {
				if (i == cards.Length-1) {
					card.tr.DOLocalRotate(new Vector3(card.tr.localEulerAngles.x, card.tr.localEulerAngles.y, 180f), 0.30f).OnComplete(EndChain);
				} else {
					card.tr.DOLocalRotate(new Vector3(card.tr.localEulerAngles.x, card.tr.localEulerAngles.y, 180f), 0.30f);
				}
				card.bShow = true;
			}
		}
		cards = null;
	}

	/// <summary>
	/// Deals numCards rounds from trFrom's cards in child order, one card to each seat per round,
	/// rounds 0.2 s apart. With two seats and three rounds, cards 0 to 5 start at delays 0, 0, 0.2,
	/// 0.2, 0.4 and 0.4. Only the last card of the last round closes the chain, when last is set.
	/// An empty source closes it at once.
	/// </summary>
	private IEnumerator HandingOut(float startDelay, int numCards, Transform trFrom, bool last) {
		yield return new WaitForSeconds(startDelay);
		_bEndChain = false;
		Transform[] trs = new Transform[numPlayers];
		trs[0] = GetTr(1);
		trs[1] = GetTr(2);
		if (numPlayers > 2) {
			trs[2] = GetTr(3);
		}
		if (numPlayers == 4) {
			trs[3] = GetTr(4);
		}
		SoundManager.Instance.PlaySound(_gGUI.clips[0]);

		Card[] cards = trFrom.GetComponentsInChildren<Card>();
		int numCard = 0;
		float delay = 0f;
		int index = 1;
		if (cards.Length > 0) {
			for (int i=0; i<numCards; i++) {
				int length = 1;
				for (int pl=0; pl<numPlayers; pl++) {
					Transform tr = trs[pl];
					bool isMy = (currPlayer == pl+1) && (!isPlayer) && (!isGuest);
					// length counts seats already served in this round, starting at 1, so it
					// equals the seat count for the last seat.
					bool bLast = last && (length == trs.Length) && (index == numCards);
					if (cards[numCard].bShow) {
						cards[numCard].HideCard();
						cards[numCard].bShow = false;
					}
					MoveCardToPlayer(tr, cards[numCard], delay, isMy, bLast);
					numCard++;
					length++;
				}
				index++;
				delay += 0.2f;
			}
		} else {
			_bEndChain = true;
		}
	}
	
	/// <summary>
	/// Used after a rejected move. Clicks are blocked for 0.55 s, and after 0.3 s the card goes
	/// back to its seat, tweened to card.oldPos and card.oldRot, with the centre count reduced by
	/// one.
	/// </summary>
	private IEnumerator TakeCardBack (Card card, int posPl) {
		nextTimerHit = Time.time + .55f;
		yield return new WaitForSeconds(0.3f);
		if (card == null) {
			yield break;
		}
		SoundManager.Instance.PlaySound02(_gGUI.clips[1]);
		_numCardsCenter--;
		Transform tr = GetTr(posPl);
		bool isMy = (posPl == currPlayer) ? true : false;
		
		card.tr.parent = tr;
		card.tr.DOKill();
		card.tr.DOLocalMove(card.oldPos, 0.25f);
		card.tr.DOScale((GlobalData.IsMobile) ? vOne : (isMy) ? vOne : tr.localScale, 0.2f);
		card.tr.DOLocalRotate(card.oldRot, 0.2f);
		_selMyCard = null;
	}
	
	/// <summary>
	/// The card is parented at once; after delay it scales (full size for the local seat or on
	/// mobile, seat scale otherwise) and then moves to vYOne.
	/// </summary>
	private void MoveCardToPlayer(Transform tr, Card card, float delay, bool bMy, bool last) {
		card.tr.parent = tr;
		Sequence seq = DOTween.Sequence();
		seq.AppendInterval(delay).Append(card.tr.DOScale((GlobalData.IsMobile) ? vOne : (bMy) ? vOne : tr.localScale, 0.5f)).Append(card.tr.DOLocalMove(vYOne, 0.5f));
		if (last) {
			seq.OnComplete(EndChain);
		}
	}
	
	/// <summary>
	/// With last set, the chain stays open until the layout's final tween ends; without it, the
	/// chain is marked finished at once.
	/// </summary>
	private IEnumerator LayOutCardsDelay(float delayTime, int posPl, bool last) {
		yield return new WaitForSeconds(delayTime);
		_bEndChain = !last;
		LayOutCards(posPl, last);
	}

	/// <summary>
	/// Arranges a seat's hand and returns an estimated duration of 0.1 s per card plus 0.3, so 8
	/// cards give 1.1. The local hand is sorted first through the deck's SortingCards, which also
	/// drops the selection. Desktop uses the slot named by card index inside the sort layout for
	/// the current hand size. Mobile computes a fan and always calls EndChain.
	/// </summary>
	private float LayOutCards(int posPl, bool last) {
		Transform trPlayer = (posPl == 1) ? _pos01Pl : _pos02Pl;
		if (posPl == 3) {
			trPlayer = _pos03Pl;
		} else if (posPl == 4) {
			trPlayer = _pos04Pl;
		}
		Transform tr = GetTr(posPl);
		Card[] cards = tr.GetComponentsInChildren<Card>();
		Transform trPos = trPlayer.FindChild("sort").FindChild(cards.Length.ToString());
		int sum = 1;
		float delayCh = 0f;
		
		if (GlobalData.IsMobile) {
			if (posPl == currPlayer) {
				List<Card> lCards = cards.ToList();
				_deck.SortingCards(lCards, 0, lCards.Count-1);
				_selMyCard = null;
				cards = lCards.ToArray();
			}
			// The fan splits at sho = ceil(n/2). For 8 local cards, sho is 4 and the step is 2.7:
			// card 3 sits at x 0, card 2 at -2.7, card 4 at 2.7 and card 5 at 5.4. Angles grow
			// outwards by 2.5 then 3, then 3 then 2.5. Above 11 cards the step shrinks by 0.2 per
			// extra card. Other seats subtract 0.2 per card, so their 8 cards use 1.1.
			int sho = (cards.Length % 2 == 0) ? cards.Length/2 : ((cards.Length-1)/2)+1;
			float spr = (cards.Length > 11) ? (11-cards.Length)*0.2f : 0f;
			float stepX = 2.7f + spr - ((posPl == currPlayer) ? 0f : cards.Length*0.2f);
			float stepZ = (posPl == currPlayer) ? 0.35f : 0.2f;
			float posX = 0f;
			float posY = 0f;
			float posZ = 0f;
			float angleY = 0f;
			for (int i=sho-1; i>-1; i--) {
				Card card = cards[i];
				Sequence seq = DOTween.Sequence();
				seq.Append(card.tr.DOLocalRotate(new Vector3(0f, angleY, card.tr.localEulerAngles.z), 0.3f))
					.Append(card.tr.DOLocalMove(new Vector3(posX, posY, posZ), 0.2f));
				posX -= stepX;
				posY -= 0.1f;
				posZ -= stepZ;
				angleY -= 3f - (sho-i)*0.5f;
				delayCh += 0.1f;
			}
			posX = posY = posZ = angleY = 0f;
			for (int i=sho; i<cards.Length; i++) {
				posX += stepX;
				posY += 0.1f;
				posZ -= stepZ;
				angleY += 3f + (sho-i)*0.5f;
				Card card = cards[i];
				Sequence seq = DOTween.Sequence();
				seq.Append(card.tr.DOLocalRotate(new Vector3(0f, angleY, card.tr.localEulerAngles.z), 0.3f))
					.Append(card.tr.DOLocalMove(new Vector3(posX, posY, posZ), 0.2f));
				delayCh += 0.1f;
			}
			EndChain();
			return delayCh+0.3f;
		}
		
		if (posPl == currPlayer) {
			List<Card> lCards = new List<Card>();
			foreach (Card card in cards) {
				lCards.Add(card);
			}
			_deck.SortingCards(lCards, 0, lCards.Count-1);
			_selMyCard = null;
			for (int i=0; i<lCards.Count; i++) {
				Card card = lCards[i];
				bool isLastOne = (sum == cards.Length) && last;
				Transform trOn = trPos.FindChild(sum.ToString());
				if (isLastOne) {
					card.tr.DOLocalRotate(new Vector3(0f, trOn.localEulerAngles.y, card.tr.localEulerAngles.z), 0.20f);
					card.tr.DOLocalMove(trOn.localPosition, 0.20f).OnComplete(EndChain);
				} else {
					card.tr.DOLocalRotate(new Vector3(0f, trOn.localEulerAngles.y, card.tr.localEulerAngles.z), 0.20f);
					card.tr.DOLocalMove(trOn.localPosition, 0.20f);
				}
				delayCh += 0.1f;
				sum++;
			}
			if (lCards.Count == 0 && last) {
				EndChain();
			}
			lCards.Clear();
		} else {
			for (int i=0; i<cards.Length; i++) {
				Card card = cards[i];
				bool isLastOne = (sum == cards.Length) && last;
				Transform trOn = trPos.FindChild(sum.ToString());
				if (isLastOne) {
					card.tr.DOLocalMove(trOn.localPosition, 0.20f);
					card.tr.DOLocalRotate(new Vector3(0f, trOn.localEulerAngles.y, card.tr.localEulerAngles.z), 0.30f).OnComplete(EndChain);
				} else {
					card.tr.DOLocalMove(trOn.localPosition, 0.20f);
					card.tr.DOLocalRotate(new Vector3(0f, trOn.localEulerAngles.y, card.tr.localEulerAngles.z), 0.30f);
				}
				delayCh += 0.1f;
				sum++;
			}
			if (cards.Length == 0 && last) {
				EndChain();
			}
		}
		return delayCh+0.3f;
	}
	
	/// <summary>
	/// Moves the undealt centre cards into the deck's "all" and slides them to x and z 0, keeping
	/// their heights. The last slide closes the chain.
	/// </summary>
	private IEnumerator MoveLeftToColoda(float delayTime) {
		yield return new WaitForSeconds(delayTime);
		Card[] leftCards = _posCenter.GetComponentsInChildren<Card>();
		for (int i=0; i<leftCards.Length; i++) {
			leftCards[i].tr.parent = _posKoloda.FindChild("all");
		}
		int index = 1;
		int max = leftCards.Length;

		foreach (Card card in leftCards) {
			Sequence seq = DOTween.Sequence();
			seq.Append(card.tr.DOLocalMove(new Vector3(0f, card.tr.localPosition.y, 0f), 0.4f));
				
			if (index == max) {
				seq.OnComplete(EndChain);
			}
			index++;
		}
		
		leftCards = null;
	}
	
	/// <summary>
	/// Swaps the trump card into the deck's first slot, then moves it to the "trump" child and
	/// turns it face up and sideways, closing the chain. trumpTable is recomputed from the card
	/// itself.
	/// </summary>
	private IEnumerator ShowTrump (float delayTime) {
		yield return new WaitForSeconds(delayTime);
		BaseGame.FindFrom findFrom;
		Card needCard = FindCard(strTrump, out findFrom);
		Card[] leftCards = _posKoloda.FindChild("all").GetComponentsInChildren<Card>();
		SwappingCards(leftCards[0], needCard);
		Transform trTrump = _posKoloda.FindChild("trump");
		needCard.tr.parent = trTrump;
		Sequence seq = DOTween.Sequence();
		seq.Append(needCard.tr.DOLocalMove(vZero, 0.2f))
			.Append(needCard.tr.DOLocalRotate(new Vector3(0, 270f, 180f), 0.3f)).OnComplete(EndChain);
		needCard.bShow = true;
		trumpTable = needCard.GetTrumpForServer();

		leftCards = null;
	}
	
	/// <summary>
	/// Only a queen or king of a suit listed in _bellaList opens the Bella prompt. It also disables
	/// 3D clicks until BellaMessage answers.
	/// </summary>
	private bool IsShowBella(Card card) {
		if ((_bellaList.Count == 0) || (card == null)) {
			return false;
		}
		bool isBell = false;
		if ((card._cadrType == GlobalData.CARD_SIMPLE.Queen) || (card._cadrType == GlobalData.CARD_SIMPLE.King)) {
			if (_bellaList.Any(suit => suit == card._suit)) {
				trBella.FindChild("txt").GetComponent<UILabel>().text = "Объявить Беллу?";
				trBella.gameObject.SetActive(true);
				GlobalData.game_3d_click = false;
				isBell = true;
			}
		}
		return isBell;
	}
	
	/// <summary>
	/// Records suits where the local hand holds both queen and king. Mode "n" (suit None) clears
	/// the list. Mode "a" checks each of the CARD_SUIT values 1 to 4, resetting the two flags per
	/// suit. Otherwise only the trump suit is checked, and it is added at most once per call.
	/// </summary>
	private void CheckBella() {
		if (_trMyPl == null) {
			return;
		}
		GlobalData.CARD_SUIT trump = Card.GetSuit(trumpTable);
		Card[] cards = _trMyPl.GetComponentsInChildren<Card>();
		bool kingBell = false;
		bool queenBell = false;
		if (trump == GlobalData.CARD_SUIT.None) {
			_bellaList.Clear();
			return;
		}
		
		if (trump == GlobalData.CARD_SUIT.AllTrumps) {
			for (int i=1; i<5; i++) {
				GlobalData.CARD_SUIT suit = GetNextSuit(i);
				foreach (Card card in cards) {
					if (card._suit == suit && card._cadrType == GlobalData.CARD_SIMPLE.Queen) {
						queenBell = true;
					}else if (card._suit == suit && card._cadrType == GlobalData.CARD_SIMPLE.King) {
						kingBell = true;
					}
					if (queenBell && kingBell) {
						break;
					}
				}
				if (queenBell && kingBell) {
					_bellaList.Add(suit);
				}
				queenBell = false;
				kingBell = false;
			}
		} else {
			foreach (Card card in cards) {
				if ((card._suit == trump) || (trump == GlobalData.CARD_SUIT.AllTrumps)) {
					if (card._cadrType == GlobalData.CARD_SIMPLE.Queen) {
						queenBell = true;
					}
				}
				if ((card._suit == trump) || (trump == GlobalData.CARD_SUIT.AllTrumps)) {
					if (card._cadrType == GlobalData.CARD_SIMPLE.King) {
						kingBell = true;
					}
				}
				if (queenBell && kingBell) {
					_bellaList.Add(trump);
					break;
				}
			}
		}
	}
	
	private GlobalData.CARD_SUIT GetNextSuit(int current) {
		GlobalData.CARD_SUIT suit = (GlobalData.CARD_SUIT)current;
		return suit;
	}

	/// <summary>
	/// Answer from the trBella panel. In combo mode, yes sends "combo". In Bella mode, yes sends
	/// the thrown card's type plus ",b" and drops the suit once accepted, and no sends the plain
	/// card. Both Bella answers lock clicks until the server reply returns.
	/// </summary>
	public void BellaMessage(bool state) {
		if (_bYesCombo) {
			if (state) {
				StartCoroutine(SendDoHod("combo", null));
			}
			_bYesCombo = false;
			trBella.FindChild("txt").GetComponent<UILabel>().text = "Объявить Беллу?";
			GlobalData.game_3d_click = true;
		} else if (_bellaList.Count > 0) {
			if (state) {
				trThinks[currPlayer-1].GetComponent<ControlElement>().Show("Белла!", false);
				myGoing = false;
				StartCoroutine(SendDoHod(_throwCard._type+",b", RemoveBella));
			} else {
				StartCoroutine(SendDoHod(_throwCard._type.ToString(), null));
			}
			nextTimerHit = Time.time+.5f;
			GlobalData.game_3d_click = false;
		} else {
			GlobalData.game_3d_click = true;
		}
	}
	
	private void RemoveBella() {
		if (_bellaList.Count == 0) {
			_mManager.AddLogs("_bellaList is empty!");
			return;
		}
		_bellaList.Remove(_throwCard._suit);
	}
	#endregion
	#region Loading end game
	/// <summary>
	/// Shows the last-trick panel after the delay.
	/// </summary>
	private IEnumerator ShowLastStake (float delayTime) {
		yield return new WaitForSeconds(delayTime);
		trLastStake.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Moves the previous trick's cards off to x 149 and turns them back. It then moves the new
	/// trick's card objects into the 2D panel on the "2D UI" layer, spacing them by count: four go
	/// to -84, -27, 31 and 89, three to -68, 0 and 68, two to -33 and 34, and one to -33.
	/// </summary>
	private IEnumerator SetLastStake(float delayTime, Card[] cards) {
		yield return new WaitForSeconds(delayTime);
		Card[] cardsOld = trLastStake.GetComponentsInChildren<Card>();
		if (cardsOld != null && cardsOld.Length > 0) {
			for (int i=0; i<cardsOld.Length; i++) {
				Card card = cardsOld[i];
				Sequence seq = DOTween.Sequence();
				seq.Append(card.tr.DOLocalMove(new Vector3(149f, -12f, 0f), 0.2f)).AppendInterval(0.1f).Append(card.tr.DOLocalRotate(vZero, 0.1f));
			}
		}
		yield return new WaitForSeconds(0.3f);
		int layer = LayerMask.NameToLayer("2D UI");
		Vector3 vRot90 = new Vector3(90f, 0f, 0f);
		for (int i=0; i<cards.Length; i++) {
			Card card = cards[i];
			card.tr.SetParent(trLastStake);
			card.tr.FindChild("img").gameObject.layer = layer;
			card.tr.localEulerAngles = vRot90;
			card.tr.localPosition = new Vector3(149f, -12f, 0f);
			card.tr.DOKill();
			Sequence seq = DOTween.Sequence();
			seq.AppendInterval(0.1f);
			if (cards.Length == 4) {
				card.tr.localScale = new Vector3(10f, 1f, 11f);
				if (i == 0) {
					seq.Append(card.tr.DOLocalMove(new Vector3(-84f, -12f, 0f), 0.3f));
				}
				if (i == 1) {
					seq.Append(card.tr.DOLocalMove(new Vector3(-27f, -12f, 0f), 0.3f));
				}
				if (i == 2) {
					seq.Append(card.tr.DOLocalMove(new Vector3(31f, -12f, 0f), 0.3f));
				}
				if (i == 3) {
					seq.Append(card.tr.DOLocalMove(new Vector3(89f, -12f, 0f), 0.3f));
				}
			} else if (cards.Length == 3) {
				card.tr.localScale = new Vector3(12f, 1f, 12f);
				if (i == 0) {
					seq.Append(card.tr.DOLocalMove(new Vector3(-68f, -12f, 0f), 0.3f));
				}
				if (i == 1) {
					seq.Append(card.tr.DOLocalMove(new Vector3(0f, -12f, 0f), 0.3f));
				}
				if (i == 2) {
					seq.Append(card.tr.DOLocalMove(new Vector3(68f, -12f, 0f), 0.3f));
				}
			} else if (cards.Length == 2) {
				card.tr.localScale = new Vector3(12f, 1f, 12f);
				if (i == 0) {
					seq.Append(card.tr.DOLocalMove(new Vector3(-33f, -12f, 0f), 0.3f));
				}
				if (i == 1) {
					seq.Append(card.tr.DOLocalMove(new Vector3(34f, -12f, 0f), 0.3f));
				}
			} else if (cards.Length == 1) {
				card.tr.localScale = new Vector3(12f, 1f, 12f);
				if (i == 0) {
					seq.Append(card.tr.DOLocalMove(new Vector3(-33f, -12f, 0f), 0.3f));
				}
			}
		}
		cards = null;
	}

	/// <summary>
	/// Applies an accepted seven exchange. The trump card from the deck goes into seat posPl's
	/// hand, face down for other seats, and that hand is re-laid. The seven then takes the trump
	/// slot face up and closes the chain. When no exchange card is set yet, the seven is looked up
	/// by code and first swapped into that seat's hand if it lies elsewhere.
	/// </summary>
	private void Make_7s_Exchange (int posPl, string c7) {
		Card thCard = _posKoloda.FindChild("trump").GetComponentsInChildren<Card>()[0];
		Transform trSwap = GetTr(posPl);
		bool isMy = ((posPl == currPlayer) && !isPlayer && !isGuest) ? true : false;
		if (posPl == 1 || posPl == 2) {
			iTween.RotateTo(thCard.gameObject, iTween.Hash("y",0,"z",(isMy) ? 180 : 0,"delay",0.05f,"time",0.2f));
		}
		
		thCard.tr.parent = trSwap;
		thCard.tr.DOScale((GlobalData.IsMobile) ? vOne : (isMy) ? vOne : trSwap.localScale, 0.25f);
		if (posPl != currPlayer) {
			thCard.HideCard();
		}
		
		StartCoroutine(LayOutCardsDelay(0.2f, posPl, true));		
		Transform trTrump = _posKoloda.FindChild("trump");
		
		if (_exchangeCard == null) {
			BaseGame.FindFrom findFrom = BaseGame.FindFrom.No;
			_exchangeCard = FindCard(c7, out findFrom);
			if (_exchangeCard == null) {
				_mManager.AddLogs("can't find card: "+c7);
			} else {
				if (findFrom != (BaseGame.FindFrom)posPl) {
					Transform trSwapPlayer = GetTr(posPl);
					Card bolvanka = GetBolvanka(trSwapPlayer);
					SwappingCards(bolvanka, _exchangeCard);
				}
			}
		}
		if (_exchangeCard != null) {
			_exchangeCard.tr.parent = trTrump;
			_exchangeCard.bShow = true;
			_exchangeCard.tr.DOScale(vOne, 0.4f);
			_exchangeCard.tr.DOLocalRotate(new Vector3(0f, 270f, 180f), 0.4f);
			_exchangeCard.tr.DOLocalMove(vZero, 0.5f).OnComplete(EndChain);
		}
		if (!isGuest && !isPlayer) {
			GlobalData.game_3d_click = true;
		}
	}
	
	/// <summary>
	/// The seven exchange is never offered with four seats. When offered, the panel blocks 3D
	/// clicks until Change7 or CanselChange7.
	/// </summary>
	private void MakeCheck7() {
		if (numPlayers != 4) {
			if (Check7Exchange()) {
				_trExchange7.gameObject.SetActive(true);
				GlobalData.game_3d_click = false;
			}
		}
	}
	
	/// <summary>
	/// Finds a seven in the local hand whose suit matches both the face-up trump card and the
	/// trumpTable suit, and keeps it as the exchange card.
	/// </summary>
	private bool Check7Exchange() {
		bool isExhange = false;
		Card[] trCards = _posKoloda.FindChild("trump").GetComponentsInChildren<Card>();
		GlobalData.CARD_SUIT trTrump = trCards[0]._suit;
		GlobalData.CARD_SUIT trSuit = Card.GetSuit(trumpTable);
		Transform trPl = GetTr(currPlayer);

		Card[] plCards = trPl.GetComponentsInChildren<Card>();
		foreach (Card card in plCards) {
			if (card._suit == trTrump && card._suit == trSuit && card._cadrType == GlobalData.CARD_SIMPLE._7) {
				_exchangeCard = card;
				isExhange = true;
				break;
			}
		}
		return isExhange;
	}
	
	/// <summary>
	/// The swap itself happens only when the server's replace step reaches Make_7s_Exchange.
	/// </summary>
	public override void Change7() {
		StartCoroutine(SendDoHod("replace", null));
		_trExchange7.gameObject.SetActive(false);
	}
	
	public override void CanselChange7() {
		StartCoroutine(SendDoHod("notreplace", null));
		_trExchange7.gameObject.SetActive(false);
		GlobalData.game_3d_click = true;
	}
	
	/// <summary>
	/// Counts sevens in the local hand and, if there are not four, counts eights instead. Four of
	/// either opens the redeal panel and blocks 3D clicks.
	/// </summary>
	private bool CheckReSetAgain() {	//играй или перераздай
		bool isReset = false;
		Transform trPl = GetTr(currPlayer);
		Card[]
		plCards = trPl.GetComponentsInChildren<Card>();
		int num7 = Enumerable.Count(plCards, card => card._cadrType == GlobalData.CARD_SIMPLE._7);
		if (num7 != 4) {
			num7 = LinqExtensions.Count(plCards, card => card._cadrType == GlobalData.CARD_SIMPLE._8);
		}
		if (num7 == 4) {
			isReset = true;
			_trReSetAgain.gameObject.SetActive(true);
			GlobalData.game_3d_click = false;
		}
		return isReset;
	}
	
	public override void ReSetCards () {
		StartCoroutine(SendDoHod("newgame", null));
		_trReSetAgain.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Declining the redeal goes on to the seven exchange check, in the same order as
	/// CheckBoforeFistStep.
	/// </summary>
	public override void CanselReSetCards () {
		_trReSetAgain.gameObject.SetActive(false);
		GlobalData.game_3d_click = true;
		MakeCheck7();
	}
	#endregion
	#region Services methods
	/// <summary>
	/// Tween callbacks call this to release chain waiters. _waitingStep is left set while a deal is
	/// restarting so WaitAnswer keeps waiting for the whole deal.
	/// </summary>
	private void EndChain() {
		_bEndChain = true;
		if (!_bRestarting) {
			_waitingStep = false;
		}
	}
	
	/// <summary>
	/// Maps seats 1 to 4 to their "all" child; any other value, including 0 or -1, falls through to
	/// seat 2.
	/// </summary>
	private Transform GetTr(int posPl) {
		Transform trPosPl = (posPl == 1) ? _pos01Pl : _pos02Pl;
		if (posPl == 3) {
			trPosPl = _pos03Pl;
		} else if (posPl == 4) {
			trPosPl = _pos04Pl;
		}
		Transform tr = trPosPl.FindChild("all");
		return tr;
	}
	
	/// <summary>
	/// On mobile with three or four seats, the local seat is moved to a fixed bottom spot with its
	/// hand unrotated, and avatars are placed for the local seat (seat 1 when isGuest is set). On
	/// desktop every seat is placed through GetPlayerPosOnCards before avatars are set.
	/// </summary>
	private void SetUsersPos() {
		int numPos = 1;
		int pos = (isGuest) ? 1 : currPlayer;
		if (GlobalData.IsMobile) {
			if (numPlayers == 3 || numPlayers == 4) {
				if (currPlayer == 1) {
					_pos01Pl.position = new Vector3(694.24f, 123f, -934f);
				} else if (currPlayer == 2) {
					_pos02Pl.position = new Vector3(694.24f, 123f, -934f);
					_pos02Pl.FindChild("all").localEulerAngles = new Vector3(0f, 0f, 0f);
				} else if (currPlayer == 3) {
					_pos03Pl.position = new Vector3(694.24f, 123f, -934f);
					_pos03Pl.FindChild("all").localEulerAngles = new Vector3(0f, 0f, 0f);
				} else if (currPlayer == 4 && numPlayers == 4) {
					_pos04Pl.position = new Vector3(694.24f, 123f, -934f);
					_pos04Pl.FindChild("all").localEulerAngles = new Vector3(0f, 0f, 0f);
				}
			}
			for (int i=0; i<numPlayers; i++) {
				FullAvasPosOnly(numPos, pos, numPlayers);
				numPos++;
			}
		} else {
			Transform[] plTrs = new Transform[numPlayers];
			plTrs[0] = _pos01Pl;
			plTrs[1] = _pos02Pl;
			if (numPlayers > 2) {
				plTrs[2] = _pos03Pl;
			}
			if (numPlayers == 4) {
				plTrs[3] = _pos04Pl;
			}
			foreach (Transform tr in plTrs) {
				GetPlayerPosOnCards(tr, numPos, pos, numPlayers);
				numPos++;
			}
			SetAvasPos(pos, numPlayers);
		}
	}
	
	/// <summary>
	/// Places the other seats' hands near their avatars. On mobile, an avatar's GUI position is
	/// projected to screen and then to the world at depth 3, offset 0.5 in x and 2.6 in z, and the
	/// hand turned 180 degrees. On desktop, markers under avaPoses/&lt;count&gt; are projected with
	/// a 10 px sideways and 50 px downward shift; each stake gets a fixed local spot with its score
	/// label moved onto it. The local seat's root never moves there.
	/// </summary>
	private void ScaleUsersPos() {
		Transform[] plTrs = new Transform[numPlayers];
		plTrs[0] = _pos01Pl;
		plTrs[1] = _pos02Pl;
		if (numPlayers > 2) {
			plTrs[2] = _pos03Pl;
		}
		if (numPlayers == 4) {
			plTrs[3] = _pos04Pl;
		}
		int pos = (isGuest) ? 1 : currPlayer;
		if (GlobalData.IsMobile) {
			if (numPlayers == 2) {
				Vector3 vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
				Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				if (pos == 1) {
					_pos02Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
				} else {
					_pos01Pl.position = new Vector3(vec2.x-0.5f, vec2.y, vec2.z+2.6f);
				}
			} else if (numPlayers == 3 && pos == 1) {
				Vector3 vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
				Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos02Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
				vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
				vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos03Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				_pos03Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
			} else if (numPlayers == 3 && pos == 2) {
				Vector3 vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
				Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos01Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
				_pos01Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				
				vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
				vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos03Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				_pos03Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
			} else if (numPlayers == 3 && pos == 3) {
				Vector3 vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
				Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos01Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
				_pos01Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				
				vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
				vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos02Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				_pos02Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
			} else if (numPlayers == 4 && pos == 1) {
				Vector3 vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
				Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos02Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				_pos02Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
				
				vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
				vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos03Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				_pos03Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
				
				vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
				vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos04Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				_pos04Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
			} else if (numPlayers == 4 && pos == 2) {
				Vector3 vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
				Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos01Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				_pos01Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
				
				vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
				vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos03Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				_pos03Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
				
				vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
				vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos04Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				_pos04Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
			} else if (numPlayers == 4 && pos == 3) {
				Vector3 vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
				Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos01Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				_pos01Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
				
				vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
				vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos02Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				_pos02Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);

				vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
				vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos04Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				_pos04Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
			} else if (numPlayers == 4 && pos == 4) {
				Vector3 vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
				Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos01Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				_pos01Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
				
				vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
				vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos02Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				_pos02Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
				
				vec = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
				vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 3f));
				_pos03Pl.FindChild("all").localEulerAngles = new Vector3(0f, 180f, 0f);
				_pos03Pl.position = new Vector3(vec2.x+0.5f, vec2.y, vec2.z-2.6f);
			}
		} else {
			GameObject goAvaPos = GameObject.FindGameObjectWithTag("UI Root");
			Transform avaposes = goAvaPos.transform.FindChild("avaPoses");
			Transform trPosses4 = avaposes.FindChild("4");
			Transform trPosses3 = avaposes.FindChild("3");
			int i = 1;
			for (int j=0; j<plTrs.Length; j++) {
				Transform tr = plTrs[j];
				//4 players
				if (numPlayers == 4 && pos == 1) {
					if (i == 2) {
						Transform trPoss = trPosses4.FindChild("2");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x+10f, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.59f);
						_txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 3) {
						Transform trPoss = trPosses4.FindChild("3");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
						_txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 4) {
						Transform trPoss = trPosses4.FindChild("4");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x-10f, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
						_txtCount[3].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 1) {
						tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
						_txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					}
				} else if (numPlayers == 4 && pos == 2) {
					if (i == 1) {
						Transform trPoss = trPosses4.FindChild("4");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x-10f, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
						_txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 3) {
						Transform trPoss = trPosses4.FindChild("2");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x+10f, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.59f);
						_txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 4) {
						Transform trPoss = trPosses4.FindChild("3");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
						_txtCount[3].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 2) {
						tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
						_txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					}
				} else if (numPlayers == 4 && pos == 3) {
					if (i == 1) {
						Transform trPoss = trPosses4.FindChild("3");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
						_txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 2) {
						Transform trPoss = trPosses4.FindChild("4");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x+10f, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
						_txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 4) {
						Transform trPoss = trPosses4.FindChild("2");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x-10f, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.59f);
						_txtCount[3].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 3) {
						tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
						_txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					}
				} else if (numPlayers == 4 && pos == 4) {
					if (i == 1) {
						Transform trPoss = trPosses4.FindChild("2");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x-10f, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3.59f);
						_txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 2) {
						Transform trPoss = trPosses4.FindChild("3");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(3f, -10f, 3f);
						_txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 3) {
						Transform trPoss = trPosses4.FindChild("4");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x+10f, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(-3.79f, -10f, 3.63f);
						_txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 4) {
						tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
						_txtCount[3].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					}
				// 3 players
				} else if (numPlayers == 3 && pos == 1) {
					if (i == 2) {
						Transform trPoss = trPosses3.FindChild("2");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x+10f, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(2.96f, -10f, 3.13f);
						_txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 3) {
						Transform trPoss = trPosses3.FindChild("3");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x-10f, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(-3.08f, -10f, 3.47f);
						_txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 1) {
						tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
						_txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					}
				} else if (numPlayers == 3 && pos == 2) {
					if (i == 1) {
						Transform trPoss = trPosses3.FindChild("3");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x-10f, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(-3.71f, -10f, 3.59f);
						_txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 3) {
						Transform trPoss = trPosses3.FindChild("2");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x+10f, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(3.17f, -10f, 3.59f);
						_txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 2) {
						tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
						_txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					}
				} else if (numPlayers == 3 && pos == 3) {
					if (i == 1) {
						Transform trPoss = trPosses3.FindChild("2");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x+10f, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(3.17f, -10f, 3.59f);
						_txtCount[0].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 2) {
						Transform trPoss = trPosses3.FindChild("3");
						Vector3 vec = _cameraGui2D.WorldToScreenPoint(trPoss.position);
						Vector3 vec2 = _camera.ScreenToWorldPoint(new Vector3(vec.x-10f, vec.y-50f, 3f));
						tr.position = new Vector3(vec2.x, tr.position.y, vec2.z);
						tr.FindChild("stake").localPosition = new Vector3(-3.71f, -10f, 3.59f);
						_txtCount[1].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					} else if (i == 3) {
						tr.FindChild("stake").localPosition = new Vector3(-7.21f, -10f, 4.37f);
						_txtCount[2].transform.position = GlobalData.Get2dPos(_camera, tr.FindChild("stake").TransformPoint(vZero), _cameraGui2D);
					}
				}
				i++;
			}
		}
	}
	
	/// <summary>
	/// Collects the trick from the centre onto the winner's stake. The stake renderer stays hidden
	/// while the cards fly in and reappears 0.7 s after the tweens start. One second after the
	/// tweens start, SetLastStake moves the same card objects into the last-trick panel.
	/// </summary>
	private IEnumerator ToStake (float delayTime, int toPl) {
		Card[] cards = _posCenter.GetComponentsInChildren<Card>();
		yield return new WaitForSeconds(0.3f);
		Transform trPos = (toPl == 1) ? _pos01Pl : _pos02Pl;
		if (toPl == 3){
			trPos = _pos03Pl;
		} else if (toPl == 4) {
			trPos = _pos04Pl;
		}
		Transform trStake = trPos.FindChild("stake");
		if (!trStake.gameObject.activeSelf) {
			trStake.gameObject.GetComponent<Renderer>().enabled = false;
			trStake.gameObject.SetActive(true);
		}

		for (int i=0; i<cards.Length; i++) {
			cards[i].tr.parent = trStake;
		}
		yield return new WaitForSeconds(delayTime-0.3f);
		SoundManager.Instance.PlaySound(_gGUI.clips[2]);

		for (int i=0; i<cards.Length; i++) {
			Card card = cards[i];
			card.bShow = false;
			Sequence seq = DOTween.Sequence();
			seq.Append(card.tr.DOLocalRotate(vRotZ360, 0.20f))
				.Append(card.tr.DOLocalMove(vZero, 0.30f))
				.Append(card.tr.DOScale(vOne, 0.3f));
		}

		StartCoroutine(SetLastStake(1f, cards));
		yield return new WaitForSeconds(0.7f);
		trStake.gameObject.GetComponent<Renderer>().enabled = true;
	}
	
	/// <summary>
	/// An immediate version of ToStake without the waits. It moves the centre cards onto the stake,
	/// resets the centre count and shows the stake renderer at the end.
	/// </summary>
	private void DoStake (int toPl) {
		Transform trUser = (toPl == 1) ? _pos01Pl : _pos02Pl;
		if (toPl == 3){
			trUser = _pos03Pl;
		} else if (toPl == 4) {
			trUser = _pos04Pl;
		}
		Transform trStake = trUser.FindChild("stake");
		if (!trStake.gameObject.activeSelf) {
			trStake.gameObject.GetComponent<Renderer>().enabled = false;
		}
		
		Card[] cards = _posCenter.GetComponentsInChildren<Card>();
		for (int i=0; i<cards.Length; i++) {
			Card card = cards[i];
			card.tr.parent = trStake;
			card.bShow = false;
			Sequence seq = DOTween.Sequence();
			seq.Append(card.tr.DOLocalRotate(vRotZ360, 0.20f))
				.Append(card.tr.DOLocalMove(vZero, 0.30f))
				.Append(card.tr.DOScale(vOne, 0.3f));
		}
		
		StartCoroutine(SetLastStake(1f, cards));
		_numCardsCenter = 0;
		trStake.gameObject.GetComponent<Renderer>().enabled = true;
	}
	#endregion
}
