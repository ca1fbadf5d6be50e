/*
 * Runs a two-seat Reversi board in Unity that stays in sync with a web game server. It builds the
 * board from a prefab, spawns and flips chip objects, and sends the local player's moves to the
 * server. Start picks one of four entry paths from enterStatus: ReadGameData, RunGuest,
 * InitAsPlayer or ReloadGame. ReadGameData, RunGuest and ReloadGame then poll through WaitAnswer,
 * while InitAsPlayer replays the full log through ReadAllSteps. Each server event line is applied
 * by ReadHod, which uses _lid to skip lines it has already seen and sets the turn flags _line and
 * _bCanHod. GameLateUpdate turns pointer input into a preview chip and, on click, into MakeStep.
 * _waitingStep keeps chip animations from overlapping.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class ReversiManager : BaseGame
{
	public GameObject _DescPrefab;
	public GameObject _shapeBlack;
	public GameObject _shapeWhite;
	/// <summary>
	/// Current board instance. Cells are found as its children by name: a column letter from
	/// GlobalData.strLines followed by a row digit. RestartGame replaces it each round.
	/// </summary>
	private GameObject _desc;
	/// <summary>
	/// Every object spawned here, including the board, the chips and the previews, so that
	/// DestroyData can remove all of them.
	/// </summary>
	public List<GameObject> _allObjects;
	public Material mReversi;
	public Material mBlackToon, mWhiteToon;

	/// <summary>
	/// Inactive copies of the chip prefabs with toon materials. The one matching _myColor is shown
	/// over a hovered free cell as a move preview.
	/// </summary>
	Shape _shapeBlackToon, _shapeWhiteToon;
	/// <summary>
	/// Cell under the visible preview. _bShowToon is true only while the preview is shown, and
	/// GameLateUpdate commits a click only in that state.
	/// </summary>
	Cell _cellToon;
	bool _bShowToon;

	public GlobalData.FIGURE_COLOR _myColor = GlobalData.FIGURE_COLOR.White;
	MainManager _mManager;

	/// <summary>
	/// idMatch is sent as "gid" in requests. numGames counts RestartGame runs, so the first round
	/// restarts with no delay.
	/// </summary>
	int idMatch, numGames;
	/// <summary>
	/// Id of the last server event applied. It is sent as "lid" to do_wait, and ReadHod drops any
	/// line whose id is not greater than it.
	/// </summary>
	int _lid;
	bool _playing;

	/// <summary>
	/// Seat number: 1 or 2 for a player, or -1 for a guest. A guest's seat never equals the
	/// server's next-player number, so a guest never gets the turn.
	/// </summary>
	public int currPlayer;	// для многих
	/// <summary>
	/// 1 when it is this seat's turn and 2 otherwise. Together with _bCanHod it gates all move
	/// input in GameLateUpdate.
	/// </summary>
	public int _line;
	bool _bCanHod;
	/// <summary>
	/// Last do_wait response text. WaitAnswer ignores a response that is identical to it.
	/// </summary>
	string _lastStep = string.Empty;
	/// <summary>
	/// True while SetChips is placing and flipping chips or a round is restarting. ReadHod and
	/// WaitAnswer wait for it to clear before applying the next move.
	/// </summary>
	bool _waitingStep;
	/// <summary>
	/// The two score labels, found under the avatar transforms in Start. On mobile, RestartGame
	/// swaps them for seat 2.
	/// </summary>
	UILabel[] _txtCount;
	/// <summary>
	/// Debounce time: clicks and hover raycasts are skipped until Time.time passes this value.
	/// </summary>
	float _nextTimerHit;

	/// <summary>
	/// Cells whose renderers were switched on as move hints. ClearHints switches them off again.
	/// </summary>
	readonly List<Cell> _hints = new List<Cell>();

	/// <summary>
	/// One move for SetChips: strAddChip gets a new chip, every cell in doSteps is flipped, and col
	/// is the color used for both.
	/// </summary>
	struct SendParams
	{
		public int id;
		public string strAddChip;
		public List<string> doSteps;
		public GlobalData.FIGURE_COLOR col;
		public SendParams(int ident)
		{
			id = ident;
			strAddChip = String.Empty;
			doSteps = new List<string>();
			col = GlobalData.FIGURE_COLOR.No;
		}
	}
	#region Enter game information
	/// <summary>
	/// Инициализация игры как игрока
	/// </summary>
	private void InitAsPlayer()
	{
		// Получаем информацию о начальном раскладе клеток
		string[] info = _strStartState.Split('|');
		
		// Section 0 of the start state is a comma list, and its element 1 is compared with the
		// local id. On a match this seat becomes seat 1 with white; otherwise it becomes seat 2
		// with black.
		string[] getId = info[0].Split(',');
		int startingId = Int32.Parse(getId[1]);
		
		// определяем цвета пешек для игроков
		if (GlobalData.playerId == startingId)	// цвета для хоста и гостя
		{
			currPlayer = 1;		// для многих
			_myColor = GlobalData.FIGURE_COLOR.White;
		}
		else
		{
			currPlayer = 2;		
			_myColor = GlobalData.FIGURE_COLOR.Black;
		}	

		// так как все присутствующие участники отображаются в центре - то переставляем
		_gGUI.SetMySelf(1, 2);
		for (int i = 1; i < 3; ++i)
			_gGUI.GetUserInfo(i);
		_gGUI.HideLeftAvas(2);
		SetAvasPos(1, 2);
		_gGUI.InitCounts(2);

		_gGUI.ChangeTipOnExit();

		// читаем все ходы
		_lid = 0;
		// Input stays off during the replay, and _lid starts at 0 so that do_wait returns the
		// whole event log from the beginning.
		GlobalData.game_3d_click = false;
		StartCoroutine(ReadAllSteps());
	}

	/// <summary>
	/// Чтение строки, содержащей все ходы игроков в игре и вызов коллекции функций для передаи соответствующего хода
	/// </summary>
	/// <returns>The all steps.</returns>
	IEnumerator ReadAllSteps()
	{
		// сформировать строку запроса
		WWWForm form = new WWWForm();
		// api, api_2 = 17 and func identify the server call; hash authenticates the session and
		// gid selects the game.
		form.AddField("api", "games");
		form.AddField("api_2", 17);
		form.AddField("func", "do_wait");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("gid",  GlobalData.game_ss_idnt); // id игры
		form.AddField("lid",  _lid); // последний ид события игры
		// Создать объект WWW и отправить на веб сервер
		WWW wwwData = new WWW(GlobalData.URL,	form);
		// Подождите окончания запроса
		yield return wwwData;

		// On a network error the problem is only logged, and the replay does not start.
		if (!string.IsNullOrEmpty(wwwData.error))
		{
			Debug.Log("do_wait: " + wwwData.error);
		}
		else
		{
			_mManager.AddLogs("do_wait(0)=" + wwwData.text);

			// The response overwrites _strStartState, so StepByStep parses the event log rather
			// than the initial state string.
			_strStartState = wwwData.text;
			// читаем ходы пошагово
			StartCoroutine(StepByStep());
		}
		wwwData.Dispose();
	}

	/// <summary>
	/// Пошаговое восстановление состояния игры в случае гостевой инициализации и повторного входа в игру
	/// </summary>
	/// <returns>The by step.</returns>
	IEnumerator StepByStep()
	{
		// Each line is one event in the form "lid;player;data;next".
		string[] strList = _strStartState.Split('\n');
		int last = 0;
		// If the final line's data starts with "start_game", last becomes 1 and that line is not
		// replayed. For example, five lines ending in start_game replay only the first four.
		string[] answer = strList[strList.Length - 1].Split(';');
		string[] lastStep = answer[2].Split(',');
		if (lastStep.Length >= 1)
		{
			last = (lastStep[0] == "start_game") ? 1 : 0;
		}

		for (int i = 0; i < strList.Length - last; ++i)
		{
			// Each line runs as its own ReadHod, 1.4 s apart. This gives SetChips, at 0.1 s per
			// chip, time to finish, and ReadHod also waits on _waitingStep.
			StartCoroutine(ReadHod(strList[i]));
			yield return new WaitForSeconds(1.4f);
		}
	}

	/// <summary>
	/// Spectator entry: the color is No and the seat is -1, so hints and input never activate.
	/// </summary>
	private void RunGuest()
	{
		_myColor = GlobalData.FIGURE_COLOR.No;
		GlobalData.game_3d_click = false;

		idMatch = GlobalData.game_ss_idnt;
		currPlayer = -1;
		_gGUI.ChangeTipOnExit();

		// State sections split by '|': [0] "count,...,next", [2] last event id, [3] scores
		// separated by ';', [4] board rows.
		string[] info = _strStartState.Split('|');
		// установка кол-ва участников
		string[] strPlayers = info[0].Split(',');
		int numPlayers = Int32.Parse(strPlayers[0]);
		_gGUI.SetNumPlayers(numPlayers);

		// The last element of section 0 is the seat that moves next.
		int pl = Int32.Parse(strPlayers[strPlayers.Length - 1]);
		SendNextPlToGUI(pl);

		// установка аваток и имен
		_gGUI.SetMySelf(1, 2);
		for (int i = 1; i < numPlayers + 1; ++i)
			_gGUI.GetUserInfo(i);
		_gGUI.HideLeftAvas(2);
		SetAvasPos(1, 2);

		StartGame();
		SetViewCamera();

		// Scores are converted from ';' to ',' for the GUI; for example "12;20" becomes "12,20".
		string[] counts = info[3].Split(';');
		string strCount = string.Empty;
		for (int i = 0; i < counts.Length; ++i)
		{
			strCount += counts[i];
			strCount += i < counts.Length - 1 ? "," : string.Empty;
		}
		_gGUI.InitCounts(numPlayers, strCount);

		// This must come after StartGame because LoadState needs _desc. For a guest, StartGame
		// places no starting chips, so the board comes entirely from the state.
		LoadState(_strStartState, numPlayers);
		_playing = true;

		StartCoroutine(WaitAnswer(1f));
	}

	/// <summary>
	/// Rebuilds the board from a state snapshot and sets _lid, so polling resumes after that
	/// snapshot.
	/// </summary>
	private void LoadState(string strState, int numPls)
	{
		string[] info = strState.Split('|');

		_lid = Int32.Parse(info[2]);

		// Rows are split by ';' and cells by ','. An empty cell is skipped, "w" becomes white, and
		// any other text becomes black. For example, row index 1 and column index 2 give the name
		// strLines[2] + "1".
		string[] field = info[4].Split(';'); ;
		int line = 0;
		foreach (string strLine in field)
		{
			string[] cells = strLine.Split(',');
			int cell = 0;
			foreach (string chip in cells)
			{
				string strCell = GlobalData.strLines[cell] + line;
				++cell;
				if (chip.Length == 0)
					continue;

				GlobalData.FIGURE_COLOR col = (chip == "w") ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
				AddChipAtPos(col, strCell);
			}
			++line;
		}
	}
	/// <summary>
	/// Rejoins a running game as a player. The seat is chosen by comparing _myId with the white
	/// player's id from section 0 of the state.
	/// </summary>
	private void ReloadGame()
	{
		string[] info = _strStartState.Split('|');
		string[] strPlayers = info[0].Split(',');
		int userIdWhiteInStart = Int32.Parse(strPlayers[1]);
		if (_mManager._myId == userIdWhiteInStart)
		{
			currPlayer = 1;		// для многих
			_myColor = GlobalData.FIGURE_COLOR.White;
		}
		else
		{
			currPlayer = 2;		
			_myColor = GlobalData.FIGURE_COLOR.Black;
		}	

		idMatch = GlobalData.game_ss_idnt;
		GlobalData.game_u = currPlayer;
		GlobalData.game_numPls = 2;
		_gGUI.SetNumPlayers(2);

		// Unlike the other entry paths, the local avatar is placed by the actual seat number.
		_gGUI.SetMySelf(currPlayer, 2);
		// получение информации об участниках игры
		for (int i = 1; i < strPlayers.Length - 1; ++i)
			_gGUI.GetUserInfo(i);
		_gGUI.HideLeftAvas(2);
		SetAvasPos(currPlayer, 2);

		string[] counts = info[3].Split(';');
		string strCount = string.Empty;
		for (int i = 0; i < counts.Length; ++i)
		{
			strCount += counts[i];
			strCount += i < counts.Length - 1 ? "," : string.Empty;
		}
		_gGUI.InitCounts(2, strCount);

		// enterStatus is still Restore at this point, so StartGame skips the four starting chips
		// and LoadState supplies the board.
		StartGame();
		SetViewCamera();
		LoadState(_strStartState, 2);

		// If the snapshot says this seat moves next, the turn and the hints are restored
		// immediately.
		int nextPl = Int32.Parse(strPlayers[strPlayers.Length - 1]);
		SendNextPlToGUI(nextPl);

		if (nextPl == currPlayer)
		{
			_line = 1;
			_bCanHod = true;

			StartCoroutine(ViewHints());
		}

        _playing = true;
		// enterStatus switches to Player only after StartGame has run, so any later StartGame call
		// in this session places starting chips.
		GlobalData.game_3d_click = true;
		enterStatus = ENTER_STATUS.Player;

		StartCoroutine(WaitAnswer(1f));
	}

	/// <summary>
	/// Корутину вызывается, когда происходит вход в выбранный матч и ожидание начала игры.
	/// По истечение заданного времени срабатывает корутина на получение данных
	/// </summary>
	/// <returns>The game data.</returns>
	IEnumerator ReadGameData(float waitTime)
	{
		// задержка, пока не определится второй игрок
		yield return new WaitForSeconds(waitTime);

		// сформировать строку о выбранной игре
		WWWForm form = new WWWForm();
		form.AddField("api", "games");
		form.AddField("api_2", 17);
		form.AddField("func", "init");
		form.AddField("hash", _mManager.GetHash());
		// Создать объект WWW и отправить на веб сервер
		WWW wwwData = new WWW(GlobalData.URL,	form);
		// Подождите окончания запроса
		yield return wwwData;
		// Ожидать ответа, что игра больше не ждёт игроков
		if(!string.IsNullOrEmpty(wwwData.error)) 
		{
			_mManager.AddLogs("init: " + wwwData.error);
		}
		else if (wwwData.text.Length > 1)
		{
			_mManager.AddLogs("init: " + wwwData.text);
			// Response format: "seat;gameId". These values feed every later request through
			// idMatch and GlobalData.
			string[] info = wwwData.text.Split(';');

			currPlayer = Int32.Parse(info[0]);
			idMatch = Int32.Parse(info[1]);

			GlobalData.game_ss_type = 17;
			GlobalData.game_ss_idnt = idMatch;
			GlobalData.game_u = currPlayer;
			GlobalData.game_numPls = 2;
			GlobalData.game_3d_click = true;
			_playing = true;

			// Polling starts as soon as the ids are known; the avatar and score setup follows.
			StartCoroutine(WaitAnswer(1f));

			_gGUI.SetMySelf(currPlayer, 2);
			for (int i = 1; i < 3; ++i)
				_gGUI.GetUserInfo(i);
			_gGUI.InitCounts(2);
			_gGUI.HideLeftAvas(2);
		}
		wwwData.Dispose();
	}
	/// <summary>
	/// Отображение возможных ходов
	/// </summary>
	/// <returns>The hints.</returns>
	IEnumerator ViewHints()
	{
		// There is no server in the offline test mode, so no hints are fetched.
		if (_mManager == null)
			yield break;
		// сформировать строку 
		WWWForm form = new WWWForm();
		form.AddField("api", "games");
		form.AddField("api_2", 17);
		form.AddField("func", "do_view");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("gid", idMatch);
		// Создать объект WWW и отправить на веб сервер
		WWW wwwData = new WWW(GlobalData.URL,	form);
		// Подождите окончания запроса
		yield return wwwData;
		// Ожидать ответа
		if(!string.IsNullOrEmpty(wwwData.error)) 
		{
			_mManager.AddLogs("do_view: " + wwwData.error);
		}
		else if (wwwData.text.Length > 1)
		{
			_mManager.AddLogs("do_view: " + wwwData.text);

			// Each hint is a string whose char 0 is the row digit and char 2 is the column index.
			// For example, "3-5" becomes the cell strLines[5] + "3". Only single digits are read.
			string[] hints = wwwData.text.Split(';');
			ClearHints();
			foreach (string strHint in hints)
			{
				string strCell = GlobalData.strLines[Int32.Parse(strHint[2].ToString())] + strHint[0];

				// The hint is shown by enabling the cell's own renderer and remembering the cell
				// for ClearHints.
				Cell c = _desc.transform.FindChild(strCell).GetComponent<Cell>();
				c.GetComponent<Renderer>().enabled = true;
				_hints.Add(c);
			}
		}
		wwwData.Dispose();
	}

	/// <summary>
	/// Отправка хода игрока на сервер
	/// </summary>
	/// <returns>The step.</returns>
	/// <param name="cell">Cell.</param>
	IEnumerator MakeStep(Cell cell)
	{
		if (_mManager == null)
			yield break;
		// Board clicks are off while the move is in flight and are turned back on after the loop
		// ends.
		GlobalData.game_3d_click = false;
		// After a network error or an empty reply, the move is resent every second for as long as
		// the game is playing.
		while (_playing)
		{
			// сформировать строку 
			WWWForm form = new WWWForm();
			form.AddField("api", "games");
			form.AddField("api_2", 17);
			form.AddField("func", "do_hod");
			form.AddField("hash", _mManager.GetHash());
			form.AddField("gid", idMatch);
			string possu = cell._x + "-" + cell._y;
			form.AddField("hod", possu);
			// Создать объект WWW и отправить на веб сервер
			WWW wwwData = new WWW(GlobalData.URL,	form);
			_mManager.AddLogs("do_hod: " + possu);
			// Подождите окончания запроса
			yield return wwwData;
			// Ожидать ответа
			if(!string.IsNullOrEmpty(wwwData.error)) 
			{
				Debug.Log("do_hod: " + wwwData.error);
				wwwData.Dispose();
			}
			else if (wwwData.text.Length > 0)
			{
				// "ok" means the move was accepted: the turn ends and the hints are cleared. Any
				// other reply gives the turn back by setting _line to 1 and _bCanHod to true.
				if (wwwData.text == "ok")
				{
					_bCanHod = false;
					ClearHints();
				}
				else
				{
					_line = 1;
					_bCanHod = true;

					if (!isPlayer)
						StartCoroutine(ViewHints());
				}
				_mManager.AddLogs("do_hod: " + wwwData.text);
				wwwData.Dispose();
				break;
			}

			yield return new WaitForSeconds(1f);
		}
		GlobalData.game_3d_click = true;
	}

	/// <summary>
	/// Корутина, которая периодически опрашивает сервер о последних ходах в игре. Срабатывает каждые waitTime секунд(а)
	/// </summary>
	/// <returns>The answer.</returns>
	IEnumerator WaitAnswer(float waitTime)
	{
		// The loop stops once DestroyData clears _playing.
		while (_playing)
		{
			yield return new WaitForSeconds(waitTime);

			// сформировать строку 
			WWWForm form = new WWWForm();
			form.AddField("api", "games");
			form.AddField("api_2", 17);
			form.AddField("func", "do_wait");
			form.AddField("hash", _mManager.GetHash());
			form.AddField("gid", idMatch);
			form.AddField("lid", _lid); // последний ид события игры
			// Создать объект WWW и отправить на веб сервер
			WWW wwwData = new WWW(GlobalData.URL, form);
			// Подождите окончания запроса
			yield return wwwData;
			// Ожидать ответа
			if (!string.IsNullOrEmpty(wwwData.error))
			{
				_mManager.AddLogs("do_wait: " + wwwData.error);
			}
			else if (wwwData.text.Length > 3)
			{
				if (wwwData.text != _lastStep)
				{
					_lastStep = wwwData.text;
					_mManager.AddLogs("do_wait=" + wwwData.text);

					// Lines are applied in order. After each ReadHod starts, the loop waits 1 s
					// and then waits until _waitingStep clears, so one move's flips never mix with
					// the next move.
					string[] strList = _lastStep.Split('\n');
					foreach (string hod in strList)
					{
						StartCoroutine(ReadHod(hod));
						yield return new WaitForSeconds(1f);
						while (_waitingStep)
							yield return new WaitForSeconds(0.25f);
					}
				}
			}
			wwwData.Dispose();
		}
	}
	/// <summary>
	/// Читает ещё одну строку ходов
	/// </summary>
	/// <returns>The hod.</returns>
	IEnumerator ReadHod(string strData)
	{
		// Line format: "lid;player;data;next". A line whose id is not above _lid is dropped, so
		// overlapping responses are applied only once.
		string[] answer = strData.Split(';');
		int getLid = Int32.Parse(answer[0]);
		if (getLid <= _lid)	// если игрок уже видел эти данные
			yield break;

		_lid = getLid;
		int numPlayer = Int32.Parse(answer[1]);
		int nextPl = Int32.Parse(answer[3]);

		SendNextPlToGUI(nextPl);
		// если ход, не относящийся к переходу игрока клавиши
		if (numPlayer == 0)
		{
			string[] strHod = answer[2].Split(',');
			if (strHod[0] == "start_game")
			{
				// _waitingStep is raised so that queued moves wait for RestartGame, which clears
				// it. The delay is 0 on the first round or when isPlayer is set, and 2.2 s
				// otherwise.
				_waitingStep = true;
				StartCoroutine(RestartGame(nextPl, (numGames == 0 || isPlayer) ? 0 : 2.2f));
				yield break;
			}
			else if ((strHod[0] == "chet") || (strHod[0] == "chet_end"))
			{
				// Scores arrive as "a-b" and are rewritten as "a,b". "chet" updates the running
				// score, while "chet_end" updates the final status.
				string[] counts = strHod[1].Split('-');
				string strCount = string.Empty;
				for (int i = 0; i < counts.Length; ++i)
				{
					strCount += counts[i];
					strCount += i < counts.Length - 1 ? "," : string.Empty;
				}

				if (strHod[0] == "chet")
					SendToGuiChet(strCount, true);
				else
					_gGUI.GameStatusCounts(strCount);
			}
			else if (strHod[0] == "end_game")
			{
				// Data for end_game: index 1 is the result and each later entry is a prize, passed
				// as entry 1, 2 and so on. The method returns before the turn update.
				int result = Int32.Parse(strHod[1]);
				_gGUI.GameStatusShow(result);
				for (int i = 2; i < strHod.Length; ++i)
					_gGUI.PrizesSet(i - 1, 2, strHod[i]);
				yield break;
			}
		}
		else	// если ход относится к переходу игрока клетки
		{
			// A move waits until the previous SetChips or restart has finished.
			while (_waitingStep)
				yield return new WaitForSeconds(0.25f);

			if ("n_a" == answer[2])    // в этом раунде игрок пропустил ход
			{
				ClearHints();
				HideTempChip();
				SendToGuiPass(numPlayer);
			}
			else	// ход игрока (его местоположение)
			{
				ClearHints();
				HideTempChip();
				// Move data is "cells|scores". The scores fill the two labels, and the cells are
				// comma-separated coordinates in the same format as the hints.
				string[] parts = answer[2].Split('|');
				string[] strCounts = parts[1].Split(',');
				_txtCount[0].text = strCounts[0];
				_txtCount[1].text = strCounts[1];

				string[] strHod = parts[0].Split(',');
				bool bFirst = false;
				SendParams sendParam = new SendParams(-1);
				// The mover gets this seat's color when it is this seat, and the opposite color
				// otherwise. A guest has no color, so seat 1 is drawn white and seat 2 black.
				sendParam.col = (numPlayer == currPlayer) ? _myColor :
								(_myColor == GlobalData.FIGURE_COLOR.White) ? GlobalData.FIGURE_COLOR.Black : GlobalData.FIGURE_COLOR.White;
				if (isGuest)
					sendParam.col = (numPlayer == 1) ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
				// The first coordinate is the newly placed chip; every later coordinate is a chip
				// to flip.
				foreach (string strH in strHod)
				{
					string strCell = GlobalData.strLines[Int32.Parse(strH[2].ToString())] + strH[0];
					if (!bFirst) // первый ход
						sendParam.strAddChip = strCell;
					else	// остальные
						sendParam.doSteps.Add(strCell);
					bFirst = true;
				}
				StartCoroutine(SetChips(sendParam));
			}
		}

		// The next-player field decides whose turn it is; when it is this seat, hints are
		// requested again.
		if (nextPl == currPlayer)
		{
			_line = 1;
			_bCanHod = true;

			StartCoroutine(ViewHints());
		}
		else
		{
			_line = 2;
			_bCanHod = false;
		}
	}

	#endregion

	private void Start ()
	{
		// ссылка на главный скрипт
		GameObject goMain = GameObject.FindGameObjectWithTag("MainManager");
		if (goMain != null)
			_mManager = goMain.GetComponent<MainManager>();

		// If no GUI was assigned, the game GUI is found under the object tagged "GUI" and linked
		// back to this game.
		if (_gGUI == null)
		{
			GameObject goGUI = GameObject.FindGameObjectWithTag("GUI");
			_gGUI = goGUI.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
		}
		_gGUI._currGame = this;

		_allObjects = new List<GameObject>();

		// Score labels sit under avatar transforms: trAva_01 and trAva_02 on desktop, trAva_03 and
		// trAva_04 on mobile.
		_txtCount = new UILabel[2];
		if (GlobalData.IsMobile)
			_txtCount[0] = _gGUI.trAva_03.FindChild("txtCount").GetComponent<UILabel>();
		else
			_txtCount[0] = _gGUI.trAva_01.FindChild("txtCount").GetComponent<UILabel>();
		if (GlobalData.IsMobile)
			_txtCount[1] = _gGUI.trAva_04.FindChild("txtCount").GetComponent<UILabel>();
		else
			_txtCount[1] = _gGUI.trAva_02.FindChild("txtCount").GetComponent<UILabel>();

		if (GlobalData.IsMobile)
		{
			GameObject goBack = GameObject.FindGameObjectWithTag("BackgroundCamera");
			if (goBack != null)
			{
				BackTextureGUI scriptBack = goBack.transform.FindChild("backTexture").GetComponent<BackTextureGUI>();
				scriptBack.SetTexture(1);
				goBack.GetComponent<Camera>().enabled = true;
			}
		}

		// With no MainManager the board starts locally with input on. GameLateUpdate and
		// SetChipTemp then place chips directly, and the right button flips chips.
		if (_mManager == null)	// test
		{
			StartGame();
			_line = 1;
			_bCanHod = true;
			GlobalData.game_3d_click = true;
		}

		// ожидание второго участника
		if (_mManager != null)
		{
			// Exactly one entry path runs, chosen by enterStatus. Any other status leaves the
			// board unbuilt.
			if (enterStatus == ENTER_STATUS.Player)
				StartCoroutine(ReadGameData(1f));
			else if (enterStatus == ENTER_STATUS.Guest)
				RunGuest();
			else if (enterStatus == ENTER_STATUS.History)
				InitAsPlayer();
			else if (enterStatus == ENTER_STATUS.Restore)
            {
				ReloadGame();
            }
		}

		HidePreloader();
		Resources.UnloadUnusedAssets();
	}

	protected override void DestroyData()
	{
		// Clearing _playing stops the WaitAnswer and MakeStep loops and makes AnimRolling skip new
		// flips.
		_playing = false;
		EndGame();

		foreach (GameObject go in _allObjects)
			Destroy(go);
		_allObjects.Clear();

		// The manager object itself is destroyed after 0.2 s.
		Destroy(gameObject, 0.2f);
	}

	#region BaseGame implemetation
	/// <summary>
	/// Re-enables both main cameras and turns off the background camera that Start enables on
	/// mobile.
	/// </summary>
	public override void EndGame()
	{
		// включить основную камеру
		if (_camera != null)
			_camera.gameObject.SetActive(true);
		if (_camera2d != null)
			_camera2d.gameObject.SetActive(true);

		// выключить фоновую камеру
		GameObject goBack = GameObject.FindGameObjectWithTag("BackgroundCamera");
		if (goBack != null)
			goBack.GetComponent<Camera>().enabled = false;
	}
	/// <summary>
	/// Запуск игры
	/// </summary>
	public override void StartGame()
	{
		// The board must exist before any chip is added, because AddChipAtPos looks cells up under
		// _desc.
		_desc = Instantiate(_DescPrefab) as GameObject;
		_allObjects.Add(_desc);
		SetViewCamera();

		// Guest and Restore entries load the board from a state snapshot, so the standard four
		// starting chips are placed only for the other statuses.
		if (!isGuest && enterStatus != ENTER_STATUS.Restore)
		{
			AddChipAtPos(GlobalData.FIGURE_COLOR.White, "d4");
			AddChipAtPos(GlobalData.FIGURE_COLOR.Black, "e4");
			AddChipAtPos(GlobalData.FIGURE_COLOR.Black, "d3");
			AddChipAtPos(GlobalData.FIGURE_COLOR.White, "e3");
		}

		// Preview chips are created inactive at Vector3.one; SetChipTemp moves one of them onto a
		// cell when needed.
		GameObject goBl = Instantiate(_shapeBlack,
			Vector3.one,
			_shapeBlack.transform.rotation) as GameObject;
		goBl.name = "mBlackToon";
		goBl.GetComponent<Renderer>().material = mBlackToon;
		goBl.SetActive(false);
		_allObjects.Add(goBl);
		_shapeBlackToon = goBl.GetComponent<Shape>();

		GameObject goWt = Instantiate(_shapeWhite,
			Vector3.one,
			_shapeWhite.transform.rotation) as GameObject;
		goWt.name = "mWhiteToon";
		goWt.GetComponent<Renderer>().material = mWhiteToon;
		goWt.SetActive(false);
		_allObjects.Add(goWt);
		_shapeWhiteToon = goWt.GetComponent<Shape>();
	}

	/// <summary>
	/// Перезапуск игры (каждый раунд)
	/// </summary>
	/// <returns>The game.</returns>
	IEnumerator RestartGame(int nextPl, float delay)
	{
		yield return new WaitForSeconds(delay);

		// numGames grows here, so every restart after the first uses the 2.2 s delay chosen in
		// ReadHod.
		++numGames;
		ClearHints();
		ClearGameDataEndExit(false);

		_desc = Instantiate(_DescPrefab) as GameObject;
		_allObjects.Add(_desc);
		SetViewCamera();

		// On mobile, seat 2's score labels come from the swapped avatar slots.
		if (GlobalData.IsMobile)
		{
			if (currPlayer == 2)
			{
				_txtCount[1] = _gGUI.trAva_03.FindChild("txtCount").GetComponent<UILabel>();
				_txtCount[0] = _gGUI.trAva_04.FindChild("txtCount").GetComponent<UILabel>();
			}
		}// if (GlobalData.IsMobile)
		// обнуление счетчиков
		foreach (UILabel txt in _txtCount)
			txt.text = string.Empty;

		AddChipAtPos(GlobalData.FIGURE_COLOR.White, "d4");
		AddChipAtPos(GlobalData.FIGURE_COLOR.Black, "e4");
		AddChipAtPos(GlobalData.FIGURE_COLOR.Black, "d3");
		AddChipAtPos(GlobalData.FIGURE_COLOR.White, "e3");

		GameObject goBl = Instantiate(_shapeBlack,
			Vector3.one,
			_shapeBlack.transform.rotation) as GameObject;
		if (goBl != null)
		{
			goBl.name = "mBlackToon";
			goBl.GetComponent<Renderer>().material = mBlackToon;
			goBl.SetActive(false);
			_allObjects.Add(goBl);
			_shapeBlackToon = goBl.GetComponent<Shape>();
		}

		GameObject goWt = Instantiate(_shapeWhite,
			Vector3.one,
			_shapeWhite.transform.rotation) as GameObject;
		if (goWt != null)
		{
			goWt.name = "mWhiteToon";
			goWt.GetComponent<Renderer>().material = mWhiteToon;
			goWt.SetActive(false);
			_allObjects.Add(goWt);
			_shapeWhiteToon = goWt.GetComponent<Shape>();
		}

		if (isGuest)
			_waitingStep = false;

        _playing = true;
		// The seat that moves first in a round gets black and the other gets white, whatever the
		// colors were before.
		if (nextPl == currPlayer)
		{
			_myColor = GlobalData.FIGURE_COLOR.Black;
			_line = 1;
			_bCanHod = true;
			if (!isPlayer)
				StartCoroutine(ViewHints());
		}
		else
		{
			_myColor = GlobalData.FIGURE_COLOR.White;
			_line = 2;
			_bCanHod = false;
		}

		// After 0.3 s _waitingStep is cleared, which lets the moves queued in ReadHod and
		// WaitAnswer proceed.
		yield return new WaitForSeconds(0.3f);
		_waitingStep = false;
		SetAvasPos(currPlayer, 2);
    }

	/// <summary>
	/// Установка камеры и коррекция ее параметров в зависимости от платформы
	/// </summary>
	private void SetViewCamera()
	{
		// Cameras are found lazily by tag. The 2D camera is hidden while the perspective board
		// camera is shown.
		if (_camera == null)
			_camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
		if (_camera2d == null)
			_camera2d = GameObject.FindGameObjectWithTag("GameCamera2D").GetComponent<Camera>();
		
		_camera.gameObject.SetActive(true);
		_camera2d.gameObject.SetActive(false);
		_camera.orthographic = false; // перспективный вид
		if (GlobalData.IsMobile)
		{
			// Mobile uses a slightly different z position and sets a fixed field of view; desktop
			// keeps the camera's existing field of view.
			_camera.transform.position = new Vector3(693.6f, 181f, -916.05f);	// расположение для перспективы
			_camera.fieldOfView = 25.3f;
		}
		else
		{
			_camera.transform.position = new Vector3(693.6f, 181f, -915.8f);	// расположение для перспективы
		}
		_camera.transform.eulerAngles = new Vector3(65, 0, 0);
	}

	/// <summary>
	/// Каждый кадр
	/// </summary>
	public override void GameLateUpdate()
	{
		// Nothing is processed while board clicks are disabled, for example during MakeStep or a
		// replay.
		if (!GlobalData.game_3d_click)
			return;

		// Commit branch: it runs when it is this seat's turn, Fire1 is held and the debounce has
		// expired. A move is sent only if a preview is shown, and the 0.3 s debounce stops
		// repeated sends.
		if ((_line == 1) && _bCanHod && Input.GetButton("Fire1") && (Time.time > _nextTimerHit))
        {
			if (_bShowToon)
			{
				// очистка тени
				Cell cell = _cellToon;
				HideTempChip();
				// если игра в режиме перехода ход-хат
				if (_mManager == null)
					AddChipAtPos(_myColor, cell.name);
				// задержка обработки
				_nextTimerHit = Time.time + 0.3f;
				StartCoroutine(MakeStep(cell));
			}
		}
		// если игра в режиме перехода ход-ход
		else if ((_mManager == null) && Input.GetButton("Fire2"))
		{
			Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, 150f))
			{
				Cell cell = hit.collider.gameObject.GetComponent<Cell>();
				Shape chip = hit.collider.gameObject.GetComponent<Shape>();
				if (chip != null)
				{
					cell = GetCellUnderShape(chip);
					SetChipCol((chip._colorType == GlobalData.FIGURE_COLOR.Black) ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black, cell.name);
				}
			}
			
			// задержка обработки
			_nextTimerHit = Time.time + 0.3f;
		}
		else if ((_line == 1) && _bCanHod && ((Time.time > _nextTimerHit) || Input.GetButtonUp("Fire1")))
		{
			Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, 150f))
			{
				_nextTimerHit = Time.time + 0.1f;
				Cell cell = hit.collider.gameObject.GetComponent<Cell>();
				Shape chip = hit.collider.gameObject.GetComponent<Shape>();
                // Hitting a chip hides the preview unless that chip is the preview itself. The
                // check compares names, since the previews are named "mWhiteToon" and
                // "mBlackToon".
                if (chip != null)
                {
                    Shape tool = _myColor == GlobalData.FIGURE_COLOR.White ? _shapeWhiteToon : _shapeBlackToon;
                    if (tool.name != chip.name)
                        HideTempChip();
                    return;
                }
                else if (cell != null)
                {
                    GameObject goHit = null;
                    // An empty cell shows the preview. An occupied cell hides it, unless the
                    // object above the cell is the preview.
                    bool bFree = IsSellFree(cell, ref goHit);
                    Shape tool = _myColor == GlobalData.FIGURE_COLOR.White ? _shapeWhiteToon : _shapeBlackToon;
                    if (bFree)
                        SetChipTemp(cell);
                    else if (!bFree && (tool.name != goHit.name))
                        HideTempChip();
                }//else if (cell != null)
			}
		}
    }
	#endregion
	/// <summary>
	/// Корутина установки штриха на доске
	/// </summary>
	/// <returns>The chips.</returns>
	/// <param name="sendParam">Send parameter.</param>
	IEnumerator SetChips(SendParams sendParam)
	{
		// Raised for the whole placement so that ReadHod and WaitAnswer hold back the next move.
		_waitingStep = true;
		// установка первой пешки
		AddChipAtPos(sendParam.col, sendParam.strAddChip);
        // The first chip and each flip are spaced 0.1 s apart with a sound. A move with three
        // flips therefore takes about 0.4 s.
        SoundManager.Instance.PlaySound(_gGUI.clips[15]);
		yield return new WaitForSeconds(0.1f);
		// закраска остальных
		foreach(string strCell in sendParam.doSteps)
		{
			SetChipCol(sendParam.col, strCell);
            SoundManager.Instance.PlaySound02(_gGUI.clips[16]);
            yield return new WaitForSeconds(0.1f);
		}
        _waitingStep = false;
		yield return null;
	}
	/// <summary>
	/// Вывод пешки рядом с взгдядом камеры
	/// </summary>
	/// <param name="cell">Cell.</param>
	private void SetChipTemp(Cell cell)
	{
		// The preview sits 0.06 above the cell, the same height AddChipAtPos uses for real chips.
		Shape chip = (_myColor == GlobalData.FIGURE_COLOR.White) ? _shapeWhiteToon : _shapeBlackToon;
		chip.gameObject.SetActive(true);
		chip.transform.position = cell.transform.position + new Vector3(0, 0.06f, 0);
		_cellToon = cell;
		_bShowToon = true;

		// Mobile has no hover, so lifting the finger from a free cell sends the move immediately.
		if (GlobalData.IsMobile)
		{
            // On mobile the preview is hidden at once, and the move is sent only on the frame
            // Fire1 is released.
            HideTempChip();
			if (!Input.GetButtonUp("Fire1"))
				return;
			if (_mManager == null) // играем вдвоем
				AddChipAtPos(_myColor, cell.name);
            // задержка обработки
            _nextTimerHit = Time.time + 0.3f;
			StartCoroutine(MakeStep(cell));
		}
	}
	/// <summary>
	/// Убрать пешку рядом с взглядом камеры
	/// </summary>
	private void HideTempChip()
	{
		// Only the preview for the current _myColor is hidden. If _myColor changed while a preview
		// was shown, the other preview stays active.
		Shape chip = (_myColor == GlobalData.FIGURE_COLOR.White) ? _shapeWhiteToon : _shapeBlackToon;
		chip.gameObject.SetActive(false);
		_cellToon = null;
		_bShowToon = false;
	}
	/// <summary>
	/// Возвращает ячейку под пешкой
	/// </summary>
	/// <returns>The cell under shape.</returns>
	/// <param name="shape">Shape.</param>
	Cell GetCellUnderShape(Shape shape)
	{
		if (shape == null)
			return null;

		Cell cell = null;
		RaycastHit hit;
		// A downward ray from the chip's center finds the cell collider below it. The result is
		// null if the ray hits nothing or hits an object without a Cell.
		if (Physics.Raycast(shape.transform.position, -Vector3.up, out hit))
			cell = hit.collider.gameObject.GetComponent<Cell>();
		return cell;
	}
	/// <summary>
	/// Проверяет, свободна ли выбранная ячейка
	/// </summary>
	/// <returns><c>true</c> если свободна, <c>false</c> в против.случае.</returns>
	/// <param name="cell">Cell.</param>
	bool IsSellFree(Cell cell, ref GameObject goHit)
	{
		bool bFree = false;
		RaycastHit hit;
		// An upward ray from the cell counts any collider above it as occupancy, including the
		// preview chip. goHit is left unchanged when the cell is free.
		if (!Physics.Raycast(cell.transform.position, Vector3.up, out hit))
        {
            bFree = true;
        }
        else
        {
            goHit = hit.collider.gameObject;
        }
            
		return bFree;
	}
	/// <summary>
	/// Добавление пешки на клетку
	/// </summary>
	/// <param name="col">Col.</param>
	/// <param name="strPos">String position.</param>
	private void AddChipAtPos(GlobalData.FIGURE_COLOR col, string strPos)
	{
		GameObject chip = (col == GlobalData.FIGURE_COLOR.White) ? _shapeWhite : _shapeBlack;
		// The cell is looked up by name under _desc, so the name must match a child of the board
		// prefab.
		Transform pos = _desc.transform.FindChild(strPos);

		GameObject go = Instantiate(chip,
				                    pos.position + new Vector3(0, 0.06f, 0),
				                    chip.transform.rotation) as GameObject;
		if (go != null)
		{
			go.GetComponent<Renderer>().material = mReversi;
			// White chips are turned 180 degrees on z. AnimRolling toggles z between 0 and 180
			// when a chip is flipped.
			if (col == GlobalData.FIGURE_COLOR.White)
				go.transform.eulerAngles = new Vector3(go.transform.eulerAngles.x, go.transform.eulerAngles.y, 180);
			Shape shape = go.GetComponent<Shape>();
			// The cached transform is what AnimRolling animates.
			shape._tr = go.transform;
			shape._colorType = col;
			_allObjects.Add(go);
		}
	}
	/// <summary>
	/// Закрашивает указанную строкой ячейку
	/// </summary>
	/// <param name="strPos">String position.</param>
	private void SetChipCol(GlobalData.FIGURE_COLOR col, string strPos)
	{
		RaycastHit hit;

		Transform pos = _desc.transform.FindChild(strPos);

		// The chip is found by an upward ray from the cell. The color field changes immediately,
		// while the visual flip is animated.
		if (Physics.Raycast(pos.position, Vector3.up, out hit))
		{
			Shape chip = hit.collider.gameObject.GetComponent<Shape>();
			if (chip == null)
			{
				Debug.Log("chip == null: " + strPos);
				return;
			}
			chip._colorType = col;
			StartCoroutine(AnimRolling(chip));
		}
	}
	/// <summary>
	/// Анимация перекладывания пешки
	/// </summary>
	/// <returns>The rolling.</returns>
	/// <param name="chip">Chip.</param>
	IEnumerator AnimRolling(Shape chip)
	{
		// Flips are skipped once the game has stopped.
		if (!_playing)
			yield break;

		Sequence mS = DOTween.Sequence();
		// Sequence: rise 0.1 in 0.06 s, rotate, then drop back to the height captured when the
		// sequence was built. The target is 0 when z squared exceeds 10 and 180 otherwise. For
		// example, z = 180 gives 32400, so the chip rotates to 0, and z = 0 rotates to 180.
		mS.Append(chip._tr.DOMoveY(chip._tr.position.y + 0.1f, 0.06f))
			.Append(chip._tr.DORotate(new Vector3(0,0, (chip._tr.localEulerAngles.z * chip._tr.localEulerAngles.z > 10) ? 0 : 180), 0.15f, RotateMode.Fast))
			.Append(chip._tr.DOMoveY(chip._tr.position.y, 0.06f));
		yield return null;
	}
	/// <summary>
	/// Скрыть предыдущие подсказки
	/// </summary>
	private void ClearHints()
	{
		// Turns off every hinted cell's renderer and empties the list, so hints from an earlier
		// turn never stay visible.
		if (_hints.Count == 0)
			return;

		foreach (Cell cell in _hints)
			cell.GetComponent<Renderer>().enabled = false;
		_hints.Clear();
	}
}
