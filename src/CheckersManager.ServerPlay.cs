/*
 * Talks to the game server and applies what it returns. Each request is a form POST to
 * GlobalData.URL carrying api, api_2 = _id, func and the MainManager hash. init joins a match,
 * do_view fetches move paths for hints, and do_hod submits a move. do_wait, sent with _lid,
 * returns newline-separated step lines. WaitAnswer polls do_wait while _playing is true and hands
 * each line to ReadHod, which drops already applied ids and then animates moves, updates counts,
 * shows results or restarts. State strings split on '|' carry players in field 0, the last step id
 * in 2, counts in 3 and board rows in 4.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class CheckersManager : BaseGame {
	
	/// <summary>
	/// Match id sent as gid by do_hod, do_view and WaitAnswer.
	/// </summary>
	int _idMatch;
	/// <summary>
	/// Id of the last applied step. do_wait sends it as lid, and ReadHod skips any step whose id is
	/// not above it.
	/// </summary>
	int _lid;
	/// <summary>
	/// Set by MoveShape until onCompleteMoving. While it is true, GameLateUpdate ignores clicks.
	/// </summary>
	bool bPlayingAnim;

	// game data
	public int currPlayer = 0;
	/// <summary>
	/// Game type, sent as api_2 and copied to GlobalData.game_ss_type after init.
	/// </summary>
	public int _id = 3;
	/// <summary>
	/// Counts start_game restarts. The first one is applied without the 4 s pause.
	/// </summary>
	int _numGames = 0;
	/// <summary>
	/// Only pieces of this color can be selected. No is used for guests and selects the top-down 3D
	/// camera.
	/// </summary>
	public GlobalData.FIGURE_COLOR _myColor = GlobalData.FIGURE_COLOR.White;

	/// <summary>
	/// Body of the last do_wait answer, kept so an unchanged answer is not replayed.
	/// </summary>
	public string _lastStep = string.Empty;

	// действия в игровой ситуации
	public GameObject prefabShotDownList;
	/// <summary>
	/// The black shot-down lists are placed at these positions; the white ones keep their prefab
	/// position.
	/// </summary>
	public Vector3 _posShDownBlack;
	shotDownList _shDownListWhite;
	shotDownList _shDownListBlack;

	public GameObject prefabShotDown2DList;
	public Vector3 _posShDownBlack2D;
	shotDownList _shDown2DWhite;
	shotDownList _shDown2DBlack;

	MainManager _mManager;
	
	/// <summary>
	/// Keeps WaitAnswer and MakeStep looping. start_game and DestroyData set it false.
	/// </summary>
	bool _playing = true;

	/// <summary>
	/// One hit record is shared by every raycast in the class, so each raycast overwrites the last
	/// result.
	/// </summary>
	RaycastHit _hInfo;
	/// <summary>
	/// Set to 1 when the next player is currPlayer. onCompleteMoving drops the selection when it is
	/// 2.
	/// </summary>
	public int _line;
	/// <summary>
	/// Earliest time the next click is accepted. Each accepted click moves it 0.15 s ahead.
	/// </summary>
	float _nextTimerHit;

	/// <summary>
	/// False when the chosen path cannot continue along a hint, which makes GameLateUpdate submit
	/// the move.
	/// </summary>
	bool _isHaveSteps = false;
	/// <summary>
	/// While true, WaitAnswer and ReadHod hold further steps. MoveShape and start_game set it;
	/// onCompleteMoving and RestartGame clear it.
	/// </summary>
	bool _waitingStep = false;

	#region LOAD_FROM_SERVER
	/// <summary>
	/// Replays a finished game. players[1] is the white player's id, so a match with
	/// GlobalData.playerId makes this side player 1 and white.
	/// </summary>
	void InitAsPlayer()
	{
		string[] items = _strStartState.Split(new char[]{'|'});
		string[] players = items[0].Split(new char[]{','});
		int plId = int.Parse(players[1]);
		if(GlobalData.playerId == plId){
			currPlayer = 1; _myColor = GlobalData.FIGURE_COLOR.White;
		}
		else{
			currPlayer = 2; _myColor = GlobalData.FIGURE_COLOR.Black;
		}

		// исходные данные
		_gGUI.SetMySelf(1, 2);
		for(int i = 1; i < 2+1; i++)
			_gGUI.GetUserInfo(i);
		_gGUI.HideLeftAvas(2);
		SetAvasPos(1, 2);
		_gGUI.InitCounts(2);
		_gGUI.ChangeTipOnExit();

		// read all steps
		_lid = 0;
		// With _lid at 0, do_wait is asked for every step from the beginning of the game.
		StartCoroutine(ReadAllSteps());
	}
	// перебераем все шаги для просмотра игры
	IEnumerator ReadAllSteps()
	{
		// инициализация авторизации
		WWWForm form = new WWWForm();
		
		form.AddField("api", "games");
		form.AddField("api_2", _id);
		form.AddField("func", "do_wait");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("gid", GlobalData.game_ss_idnt);
		form.AddField("lid", _lid);
		WWW wwwData = new WWW(GlobalData.URL, form);
		yield return wwwData;
		if(!string.IsNullOrEmpty(wwwData.error))
		{
			Debug.Log("do_wait: " + wwwData.error);
		}
		else
		{
			_mManager.AddLogs("do_wait(0)="+wwwData.text);
			// The whole answer replaces _strStartState and is replayed line by line. After an
			// error nothing is replayed.
			_strStartState = wwwData.text;

			StartCoroutine(StepByStep());
		}

		wwwData.Dispose();
	}

	// проигрываем шаги по очереди
	IEnumerator StepByStep()
	{
		yield return new WaitForSeconds(1f);
		// Each line gets 1.5 s before the next one starts, and a line containing start_game adds 3
		// s more.
		string[] strList = _strStartState.Split(new char[]{'\n'});
		for(int i = 0; i < strList.Length; i++)
		{
			StartCoroutine(ReadHod(strList[i]));
			yield return new WaitForSeconds(1.5f);
			if(strList[i].Contains("start_game"))
				yield return new WaitForSeconds(3f);
		}
	}

	// run game after load
	void RunGuest()
	{
		// A guest has no color, which gives the orthographic top-down 3D camera and matches no
		// piece for selection. Clicks also stay disabled.
		_myColor = GlobalData.FIGURE_COLOR.No;
		GlobalData.game_3d_click = false;
		_idMatch = GlobalData.game_ss_idnt;
		_gGUI.ChangeTipOnExit();

		// get players and create game desk
		string[] allData = _strStartState.Split(new char[]{'|'});
		// players[0] is the player count, and the last entry is the player whose turn is next.
		string[] players = allData[0].Split(new char[]{','});
		int _numPls = int.Parse(players[0]);
		_gGUI.SetNumPlayers(_numPls);
		int nextQueue = int.Parse(players[players.Length-1]);
		SendNextPlToGUI(nextQueue);
		for( int i = 1; i < _numPls + 1; i++ )
			_gGUI.GetUserInfo(i);
		_gGUI.HideLeftAvas(2);
		SetAvasPos(1, 2);
		StartGame();
		SetViewCamera();
		if(_showAs2D)
			_desc2d.SetActive(true);
		else
			_desc.SetActive(true);

		// get counts
		string[] counts = allData[3].Split(new char[]{';'});
		string strCount = string.Empty;
		for(int i = 0; i < counts.Length; i++){
			strCount += counts[i];
			strCount += i < counts.Length - 1 ? "," : string.Empty;
		}
		_gGUI.InitCounts(_numPls, strCount);

		// create state
		LoadState(_strStartState, _numPls);
		_playing = true;
		
		StartCoroutine(WaitAnswer(1f));
	}

	// перезагружаем игру
	void ReloadGame()
	{
		// game data
		string[] allData = _strStartState.Split(new char[]{'|'});
		string[] players = allData[0].Split(new char[]{','});

		// исходные данные
		int plId = int.Parse(players[1]);
		// Restore compares players[1] with the MainManager's own id to decide whether this side is
		// white.
		if(_mManager._myId == plId){
			currPlayer = 1; _myColor = GlobalData.FIGURE_COLOR.White;
		}
		else{
			currPlayer = 2; _myColor = GlobalData.FIGURE_COLOR.Black;
		}
		_idMatch = GlobalData.game_ss_idnt;
		GlobalData.game_u = currPlayer;
		GlobalData.game_numPls = 2;
		
		_gGUI.SetNumPlayers(2);
		_gGUI.SetMySelf(currPlayer, 2);
		// GetUserInfo runs for indexes 1 up to players.Length - 2, skipping the first and the last
		// entries.
		for(int i = 1; i < players.Length - 1; i++)
			_gGUI.GetUserInfo(i);
		_gGUI.HideLeftAvas(2);

		string[] counts = allData[3].Split(new char[]{';'});
		string strCount = string.Empty;
		for(int i = 0; i < counts.Length; i++){
			strCount += counts[i];
			strCount += i < counts.Length - 1 ? "," : string.Empty;
		}
		_gGUI.InitCounts(2, strCount);
		int nextQueue = int.Parse(players[players.Length-1]);
		SendNextPlToGUI(nextQueue);

		StartGame();
		SetViewCamera();
		if(_showAs2D)
			_desc2d.SetActive(true);
		else
			_desc.SetActive(true);

		LoadState(_strStartState, 2);
		_playing = true;

		// Unlike RunGuest, clicks are enabled and the status becomes Player, so this client can
		// move.
		GlobalData.game_3d_click = true;
		enterStatus = ENTER_STATUS.Player;
		
		StartCoroutine(WaitAnswer(1f));
	}

	IEnumerator ReadGameData(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		
		// инициализация авторизации
		WWWForm form = new WWWForm();
		
		form.AddField("api", "games");
		form.AddField("api_2", _id);
		form.AddField("func", "init");
		form.AddField("hash", _mManager.GetHash());
		WWW wwwData = new WWW(GlobalData.URL, form);
		yield return wwwData;
		if(!string.IsNullOrEmpty(wwwData.error))
		{
			_mManager.AddLogs("init: " + wwwData.error);
			wwwData.Dispose();
			yield break;
		}
		else if(wwwData.text.Length <= 3){
			wwwData.Dispose();
			yield break;
		}
		_mManager.AddLogs("init: " + wwwData.text);
		
		// берем номер игрока
		string[] owner = wwwData.text.Split(new char[]{';'});
		
		// The answer is "player;matchId". Player 1 plays white with _line 1; any other value
		// becomes player 2, black, with _line 2.
		currPlayer = int.Parse(owner[0]);
		if(currPlayer == 1){
			currPlayer = 1; _line = 1; _myColor = GlobalData.FIGURE_COLOR.White;
		}
		else{
			currPlayer = 2; _line = 2; _myColor = GlobalData.FIGURE_COLOR.Black;
		}
		_idMatch = System.Convert.ToInt32(owner[1]);

		GlobalData.game_ss_type = _id;

		// ReloadGame and ReadAllSteps later read the match id back from GlobalData.game_ss_idnt.
		GlobalData.game_ss_idnt = _idMatch;
		GlobalData.game_u = currPlayer;
		GlobalData.game_numPls = 2;
		GlobalData.game_3d_click = true;
		_playing = true;
		// Polling starts at 0.3 s intervals before the GUI is filled in.
		StartCoroutine(WaitAnswer(0.3f));

		GameObject goGui = GameObject.FindGameObjectWithTag("GUI");
		if(goGui != null){
			
			GameGuiBase gameGui = goGui.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
			
			// player items
			gameGui.SetMySelf(currPlayer, 2);
			for(int i = 1; i < 2+1; i++)
				gameGui.GetUserInfo(i);
			gameGui.InitCounts(2);
			gameGui.HideLeftAvas(2);
		}
		wwwData.Dispose();
	}
	
	IEnumerator MakeStep()
	{
		if(_mManager == null)
			yield break;
		
		// Clicks stay off while the move is being sent. Errors and empty answers are retried every
		// second while _playing holds.
		GlobalData.game_3d_click = false;
		
		while(_playing)
		{
			// инициализация авторизации
			WWWForm form = new WWWForm();
			
			form.AddField("api", "games");
			form.AddField("api_2", _id);
			form.AddField("func", "do_hod");
			form.AddField("hash", _mManager.GetHash());
			form.AddField("gid", _idMatch);
			string steps = string.Empty;
			int index = 1;
			string strCells = string.Empty;
			// The path is sent as _x-_y pairs joined by ','. Cells (2,3) and (3,4) go as
			// "2-3,3-4".
			foreach(Cell cell in _userDoSteps){
				steps += cell._x.ToString() + "-" + cell._y.ToString() + (index == _userDoSteps.Count ? string.Empty : ",");
				strCells += cell.name + (index == _userDoSteps.Count ? string.Empty : ",");
				index++;
			}
			form.AddField("hod", steps);
			WWW wwwData = new WWW(GlobalData.URL, form);
			yield return wwwData;

			_mManager.AddLogs("send to hod: " + steps + " or: " + strCells);
			if(!string.IsNullOrEmpty(wwwData.error))
			{
				_mManager.AddLogs("do_hod: " + wwwData.error);
				wwwData.Dispose();
			}
			else if(wwwData.text.Length > 0)
			{
				// check correct step
				CancelHints();
				// Any non-empty answer ends the loop, whether it is ok or not, after the path,
				// selection and hints are cleared.
				ClearSteps();
				CancelSelection();
				if(wwwData.text != "ok")
				{
					levelHints = 1;
					ToggleHints(levelHints, true, false);
				}

				_mManager.AddLogs("do_hod: " + wwwData.text);
				wwwData.Dispose();

				break;
			}

			yield return new WaitForSeconds(1f);
		}
		GlobalData.game_3d_click = true;
	}

	// отображаем варианты ходов от выбранной шашки
	IEnumerator ViewSteps(Cell fromCell)
	{
		if(_mManager == null){
			yield return null;
		}
		else
		{
			// инициализация авторизации
			WWWForm form = new WWWForm();
			
			form.AddField("api", "games");
			form.AddField("api_2", _id);
			form.AddField("func", "do_view");
			form.AddField("hash", _mManager.GetHash());
			form.AddField("gid", _idMatch);

			// шашка места
			string strHod = fromCell._x + "-" + fromCell._y;
			form.AddField("hod", strHod);
			WWW wwwData = new WWW(GlobalData.URL, form);

			Debug.Log("send do_view: " + strHod + "->" + fromCell.name);
			yield return wwwData;
			if(!string.IsNullOrEmpty(wwwData.error))
			{
				_mManager.AddLogs("do_view error: " + wwwData.error);
				wwwData.Dispose();
			}
			else if(wwwData.text.Length > 2)
			{
				_mManager.AddLogs("do_view: " + wwwData.text);
				// The answer lists paths separated by ';'. Each path is a ','-separated list of
				// x-y cells.
				string[] strAll = wwwData.text.Split(new char[]{';'});
				wwwData.Dispose();
				for(int i = 0; i < strAll.Length; i++)
				{
					string[] str = strAll[i].Split(new char[]{','});

					hint newHint = new hint(-1, -1);
					foreach(string coord in str)
					{
						// Entries shorter than three characters cannot hold x-y and are skipped.
						if(coord.Length <= 2)
							continue;
						// The cell name is the letter GlobalData.strLines gives for y, followed by
						// the x digit. "2-3" names strLines[3] plus "2".
						string strCell = GlobalData.strLines[int.Parse(coord[2].ToString())] + coord[0];
						
						Cell cell = _showAs2D ? _desc2d.transform.FindChild(strCell).GetComponent<Cell>() : 
							_desc.transform.FindChild(strCell).GetComponent<Cell>();
						newHint.cells.Add(cell);
						_hints.Add(newHint);
					}
				}
				// Hints start at level 1 because index 0 of each path has to equal the cell under
				// the piece, which is already _userDoSteps[0].
				levelHints = 1;
				ToggleHints(levelHints, true, false);
			}
		}
	}

	// wait answer
	IEnumerator WaitAnswer(float waitTime)
	{
		while(_playing)
		{
			yield return new WaitForSeconds(waitTime);
			
			// инициализация авторизации
			WWWForm form = new WWWForm();
			
			form.AddField("api", "games");
			form.AddField("api_2", _id);
			form.AddField("func", "do_wait");
			form.AddField("hash", _mManager.GetHash());
			form.AddField("gid", _idMatch);
			form.AddField("lid", _lid);
			WWW wwwData = new WWW(GlobalData.URL, form);
			yield return wwwData;
			if(!string.IsNullOrEmpty(wwwData.error))
			{
				Debug.Log("do_wait: " + wwwData.error);
				wwwData.Dispose();
				continue;
			}
			// Answers of three characters or fewer, and repeats of _lastStep, are ignored.
			if(wwwData.text.Length > 3 && wwwData.text != _lastStep)
			{
				_mManager.AddLogs("do_wait="+wwwData.text);
				_lastStep = wwwData.text;
				wwwData.Dispose();
				string[] strList = _lastStep.Split(new char[] {'\n'});
				// Lines are applied one at a time. Each gets 1 s, then the loop waits in 0.25 s
				// steps while a running move keeps _waitingStep set.
				foreach(string str in strList)
				{
					StartCoroutine(ReadHod(str));
					yield return new WaitForSeconds(1f);
					
					GameObject desc = _showAs2D ? _desc2d : _desc;
					while(desc == null || _waitingStep)
						yield return new WaitForSeconds(0.25f);
				}
			}
		}
	}

	// читаем очередной шаг
	IEnumerator ReadHod(string strData)
	{
		// split data
		string[] answer = strData.Split(new char[] {';'});
		// Step lines are "lid;player;move;next". An id not above _lid was already applied, so a
		// repeated line does nothing.
		int getLid = int.Parse(answer[0]);
		if(getLid <= _lid)
			yield break;
		_lid = getLid;

		// read hod
		int numPlayer = int.Parse(answer[1]);
		int nextPl = int.Parse(answer[3]);
		SendNextPlToGUI(nextPl);

		// это новое состояние или просто информация
		if(numPlayer == 0)
		{
			// Player 0 marks a server message. Its move field is comma separated, with the message
			// kind first.
			string[] strHod = answer[2].Split(new char[] {','});
			// начало новой игры
			if(strHod[0] == "start_game")
			{
				// Clearing _playing ends the polling loop, and _waitingStep holds queued lines
				// until RestartGame clears it. Games after the first wait 4 s first unless
				// isPlayer is set.
				_playing = false;
				_waitingStep = true;

				yield return new WaitForSeconds(_numGames == 0 || isPlayer ? 0f : 4f);
				RestartGame(nextPl, answer[2]);
				yield return new WaitForSeconds(1f);
				yield break;
			}
			else if(strHod[0] == "chet" || strHod[0] == "chet_end")
			{
				// Counts arrive dash separated, so "3-5" becomes "3,5". chet updates the running
				// counts, and chet_end sends them to the final status.
				string[] counts = strHod[1].Split(new char[]{'-'});
				string strCount = string.Empty;
				for(int i = 0; i < counts.Length; i++){
					strCount += counts[i];
					strCount += i < counts.Length - 1 ? "," : string.Empty;
				}
				if(strHod[0] == "chet")
					SendToGuiChet(strCount, true);
				else
					_gGUI.GameStatusCounts(strCount);
			}
			else if(strHod[0] == "end_game")
			{
				// strHod[1] is the result. Each later entry is a prize, given to positions 1, 2
				// and so on.
				int result = int.Parse(strHod[1]);
				_gGUI.GameStatusShow(result);

				for(int i = 2; i < strHod.Length; i++)
					_gGUI.PrizesSet(i-1, 2, strHod[i]);
				yield break;
			}
		}
		// первый ход
		else
		{
			// Moves wait until the board exists and any running move has finished.
			GameObject desc = _showAs2D ? _desc2d : _desc;
			while(desc == null || _waitingStep)
				yield return new WaitForSeconds(0.25f);

			// n_a as the move means the player passed.
			if("n_a" == answer[2])
				SendToGuiPass(numPlayer);
			else
			{
				// Each move gets a new id from idMovParams, which StartGame resets to 0.
				MovingParams moveParam = new MovingParams(idMovParams);
				idMovParams++;
				ClearSteps();

				// A '|' splits the path from the captured cells. Each captured cell is raycast
				// upward to find the piece on it before anything moves.
				string[] strDest = answer[2].Split(new char[] {'|'});
				if(strDest.Length > 1)
				{
					string[] arrayDel = strDest[1].Split(new char[] {','});
					_mManager.AddLogs("arrayDel="+strDest[1].ToString());
					foreach(string strD in arrayDel){
						string strCell = GlobalData.strLines[int.Parse(strD[2].ToString())] + strD[0].ToString();
						Cell cellD = desc.transform.FindChild(strCell).GetComponent<Cell>();
						if(Physics.Raycast(cellD.transform.position, Vector3.up, out _hInfo))
						{
							Shape shape = _hInfo.collider.gameObject.GetComponent<Shape>();
							moveParam.killFigure.Add(shape);
						}
					}
					answer[2] = strDest[0];
				}
				// strHod[1] is the move type, and entries from index 2 on are the path cells. Only
				// type 1 is animated.
				string[] strHod = answer[2].Split(new char[] {','});
				int typeHod = int.Parse(strHod[1]);
				// общий ход
				if(typeHod == 1)
				{
					Shape actShape = null;
					for(int i = 2; i < strHod.Length; i++)
					{
						string strCell = "";
						strCell += GlobalData.strLines[int.Parse(strHod[i][2].ToString())];
						strCell += strHod[i][0].ToString();
						// The moving piece is found by raycasting up from the first path cell. If
						// nothing is hit, actShape stays null and MoveShape returns at once.
						Cell cell = desc.transform.FindChild(strCell).GetComponent<Cell>();
						// it's first
						if(i == 2 && Physics.Raycast(cell.transform.position, Vector3.up, out _hInfo))
							actShape = _hInfo.collider.gameObject.GetComponent<Shape>();
						moveParam.doSteps.Add(cell);

						// проверка на дамку
						if(moveParam.shDamka == null && actShape != null && actShape._figure == GlobalData.FIGURE.Pawn)
						{
							// A pawn of player 1 promotes on row _x 7, and one of player 2 on row
							// 0. The first such cell becomes damkaPlace, and the figure is set to
							// No at once, which marks a king and stops further checks.
							if(numPlayer == 1 && cell._x == 7)
							{
								actShape._figure = GlobalData.FIGURE.No;
								moveParam.shDamka = actShape;
								moveParam.damkaPlace = cell;
							}
							else if(numPlayer == 2 && cell._x == 0)
							{
								actShape._figure = GlobalData.FIGURE.No;
								moveParam.shDamka = actShape;
								moveParam.damkaPlace = cell;
							}
						}
					}
					MoveShape(actShape, moveParam);
				}
			}
		}

		// проверка окончания хода
		if(nextPl == currPlayer)
			_line = 1;
	}
	
	/// <summary>
	/// Rebuilds the board from a state string. items[4] holds rows separated by ';', and each row
	/// holds cells separated by ','.
	/// </summary>
	void LoadState(string strState, int numPls)
	{
		string[] items = strState.Split(new char[]{'|'});

		// last steps
		_lid = int.Parse(items[2]);

		// counts
		string[] counts = items[3].Split(new char[]{';'});
		string strCount = string.Empty;
		for(int i = 0; i < counts.Length; i++){
			strCount += counts[i];
			strCount += i < counts.Length - 1 ? "," : string.Empty;
		}

		// desc
		_playing = true;
		// Polling starts from the _lid just read, so only steps after this state are applied.
		StartCoroutine(WaitAnswer(0.5f));

		string[] cells = items[4].Split(new char[]{';'});
		int j = 0;
		foreach(string line in cells)
		{
			string[] letters = line.Split(new char[]{','});
			int i = 0;
			foreach(string s in letters)
			{
				// Row index j gives the digit and column index i picks the letter, so the third
				// cell of row 1 is strLines[2] + "1". i is advanced before the n_a check so that
				// empty cells still count.
				string strCell = "" + GlobalData.strLines[i] + j.ToString();
				i++;
				if(s == "n_a")
					continue;
				// A first character w means white, otherwise black. A third character p means
				// pawn, otherwise king.
				GlobalData.FIGURE_COLOR color = s[0] == 'w' ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
				bool damka = s[2] == 'p' ? false : true;
				if(!_showAs2D){
					GameObject fig = CreateFigure(color, damka);
					Transform cell = _desc.transform.FindChild(strCell);
					// In 3D the pieces sit 0.08 above the cell, the same offset Create3dShapes
					// uses.
					fig.transform.position = cell.position + new Vector3(0, 0.08f, 0);
				}
				else{
					GameObject fig = Create2DFigure(GlobalData.FIGURE.Pawn, color, damka);
					Transform cell = _desc2d.transform.FindChild(strCell);
					fig.transform.position = cell.position;
				}
			}
			j++;
		}
	}

	/// <summary>
	/// Stops polling, destroys everything in _allObjects, restores the cameras through EndGame and
	/// removes this object after 0.2 s.
	/// </summary>
	protected override void DestroyData()
	{
		_playing = false;
		foreach(GameObject go in _allObjects)
			Destroy(go);
		_allObjects.Clear();

		EndGame();
		Destroy(this.gameObject, 0.2f);
		Resources.UnloadUnusedAssets();
	}
	
	public override void EndGame()
	{
		if(_camera != null)
			_camera.gameObject.SetActive(true);
		if(_camera2d != null)
			_camera2d.gameObject.SetActive(true);

		GameObject goBackTexCam = GameObject.FindGameObjectWithTag("BackgroundCamera");
		if(goBackTexCam != null)
			goBackTexCam.GetComponent<Camera>().enabled = false;

	}
	
	#endregion
}
