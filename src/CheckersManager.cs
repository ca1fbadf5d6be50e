/*
 * Runs a checkers board, either offline when no MainManager exists or through the server code in
 * ServerPlay. Start finds the manager and GUI. It builds the board itself only when offline;
 * otherwise it branches on enterStatus to a server setup. Each frame GameLateUpdate turns clicks
 * into a path in _userDoSteps. The first cell is the one under the selected piece, and each click
 * adds a cell. The path is submitted by clicking its last cell again, when a 3 s timer runs out,
 * or when ToggleHints finds no longer matching hint. Every created object is kept in _allObjects
 * so restarts and teardown can destroy it.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class CheckersManager : BaseGame {

	public GameObject _DescPrefab;
	/// <summary>
	/// 3D piece templates. Create3DFigure takes the first one with the wanted figure type;
	/// CreateFigure always uses index 0.
	/// </summary>
	public List<Shape> _figures;
	public GameObject _Desc2dPrefab;
	/// <summary>
	/// 2D templates are matched on both figure type and color.
	/// </summary>
	public List<Shape> _figures2d;
	public Material mWhite;
	/// <summary>
	/// The toon materials mark the selected piece in 3D, and mWhite and mBlack restore it.
	/// </summary>
	public Material mWhiteToon;
	public Material mBlack;
	public Material mBlackToon;

	/// <summary>
	/// Only one of these two boards is created, chosen by GlobalData.showAs2D.
	/// </summary>
	GameObject _desc;
	GameObject _desc2d;

	/// <summary>
	/// Everything StartGame and the figure creators instantiate, destroyed together by RestartGame
	/// and DestroyData.
	/// </summary>
	public List<GameObject> _allObjects;

	/// <summary>
	/// The selected piece, or null. onCompleteMoving uses it to start the next path.
	/// </summary>
	public Shape _selFigure;
	/// <summary>
	/// Id for the next MovingParams built in ReadHod. StartGame resets it.
	/// </summary>
	int idMovParams = 0;
	
	/// <summary>
	/// The path being built. Index 0 is the cell under the selected piece, each click adds one
	/// cell, and ClearSteps empties it.
	/// </summary>
	[HideInInspector]
	public List<Cell> _userDoSteps;
	/// <summary>
	/// bStartMyStep turns on the countdown in timerStep, which is reset to 3 s on each added cell.
	/// </summary>
	bool bStartMyStep = false;
	float timerStep = 3f;

	/// <summary>
	/// Index of the hint cells now shown. CancelHints resets it to 0.
	/// </summary>
	int levelHints = 0;
	List<hint> _hints = new List<hint>();

	#region ON_CREATE
	/// <summary>
	/// new hides BaseGame's Start.
	/// </summary>
	new void Start () {
		GameObject goMan = GameObject.FindGameObjectWithTag("MainManager");
		if(goMan != null)
			_mManager = goMan.GetComponent<MainManager>();
		
		if( _gGUI == null )
		{
			GameObject goGui = GameObject.FindGameObjectWithTag("GUI");
			_gGUI = goGui.transform.FindChild("GameGUI").GetComponent<GameGuiBase>();
		}
		_gGUI._currGame = this;

		GameObject goBackTexCam = GameObject.FindGameObjectWithTag("BackgroundCamera");
		if(goBackTexCam != null){
			BackTextureGUI backGui = goBackTexCam.transform.FindChild("backTexture").GetComponent<BackTextureGUI>();
			backGui.SetTexture(1);
			goBackTexCam.GetComponent<Camera>().enabled = true;
		}
		
		// Without a MainManager the game runs offline. The board and pieces are created here, the
		// local player moves first, and finished paths go to MoveShapeTesting instead of the
		// server.
		if( _mManager == null )
		{
			StartGame();
			SetViewCamera();
			
			if(_showAs2D){
				_desc2d.SetActive(true);
				Create2dShapes(_myColor);
			}
			else{
				_desc.SetActive(true);
				Create3dShapes(_myColor);
			}

			_line = 1; // игрок ходит
			GlobalData.game_3d_click = true;
		}

		// проверка от сервера
		if(_mManager != null && enterStatus == ENTER_STATUS.Player)
			StartCoroutine(ReadGameData(1f));
		else if(_mManager != null && enterStatus == ENTER_STATUS.Guest)
			RunGuest();
		else if(_mManager != null && enterStatus == ENTER_STATUS.History)
			InitAsPlayer();
		else if(_mManager != null && enterStatus == ENTER_STATUS.Restore)
			ReloadGame();
		
		HidePreloader();

		Resources.UnloadUnusedAssets();
	}

	// старт игры
	public override void StartGame()
	{
		idMovParams = 0;
		_userDoSteps = new List<Cell>();
		_allObjects = new List<GameObject>();

		GameObject goShDown = (GameObject)Instantiate(prefabShotDownList);
		_allObjects.Add(goShDown);
		_shDownListWhite = goShDown.GetComponent <shotDownList>();
		_shDownListWhite._color = GlobalData.FIGURE_COLOR.White;

		// Only the black lists are moved to their set positions, and the 3D black list is also
		// turned 180 degrees.
		GameObject goShDownB = (GameObject)Instantiate(prefabShotDownList);
		_allObjects.Add(goShDownB);
		goShDownB.transform.position = _posShDownBlack;
		goShDownB.transform.eulerAngles = new Vector3(0, 180, 0);
		_shDownListBlack = goShDownB.GetComponent <shotDownList>();
		_shDownListBlack._color = GlobalData.FIGURE_COLOR.Black;

		GameObject goShDown2D = (GameObject)Instantiate(prefabShotDown2DList);
		_allObjects.Add(goShDown2D);
		_shDown2DWhite = goShDown2D.GetComponent <shotDownList>();
		_shDown2DWhite._color = GlobalData.FIGURE_COLOR.White;
		
		GameObject goShDownB2D = (GameObject)Instantiate(prefabShotDown2DList);
		_allObjects.Add(goShDownB2D);
		goShDownB2D.transform.position = _posShDownBlack2D;
		_shDown2DBlack = goShDownB2D.GetComponent <shotDownList>();
		_shDown2DBlack._color = GlobalData.FIGURE_COLOR.Black;

		// The board is named desc because doHit treats a collider whose parent is desc as a cell.
		// It stays inactive until the caller activates it after SetViewCamera.
		if(!GlobalData.showAs2D){
			_desc = (GameObject)Instantiate(_DescPrefab);
			_desc.name = "desc";
			_allObjects.Add(_desc);
			_desc.SetActive(false);
		}
		else{
			_desc2d = (GameObject)Instantiate(_Desc2dPrefab);
			_desc2d.name = "desc";
			_allObjects.Add(_desc2d);
			_desc2d.SetActive(false);
		}

		// Cameras are looked up by tag only when not yet found, so restarts reuse them.
		if(_camera == null)
			_camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
		if(_camera2d == null)
			_camera2d = GameObject.FindGameObjectWithTag("GameCamera2D").GetComponent<Camera>();
		GameObject goBackTexCam = GameObject.FindGameObjectWithTag("BackgroundCamera");
		if(goBackTexCam != null)
			goBackTexCam.GetComponent<Camera>().enabled = true;
		
		SetAvasPos(currPlayer, 2);
	}

	public override int GetNumPlsyer(){
		return 2;
	} 

	/// <summary>
	/// Handles start_game from the server. Everything is destroyed and rebuilt in the opening
	/// layout.
	/// </summary>
	void RestartGame(int nextPl, string strHod)
	{
		_numGames++;
		CancelHints();
		ClearSteps();
		ClearGameDataEndExit(false);
		foreach(GameObject go in _allObjects)
			Destroy(go);

		StartGame();

		string[] hod = strHod.Split(new char[]{','});
		
		// hod[1] of the start_game field chooses the color: "1" is white, anything else black.
		_myColor = hod[1] == "1" ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
		SetViewCamera();
		// _line becomes 1 when the next player is this client's currPlayer, else 2.
		_line = currPlayer == nextPl ? 1 : 2;

		bPlayingAnim = false;
		_waitingStep = false;
		if(_showAs2D){
			_desc2d.SetActive(true);
			Create2dShapes(_myColor);
		}
		else{
			_desc.SetActive(true);
			Create3dShapes(_myColor);
		}
		if(isGuest){
			_waitingStep = false;
		}

		_playing = true;
		if(!isPlayer && !isGuest)
			StartCoroutine(WaitAnswer(1f));
	}

	// выбор отображения камеры
	void SetViewCamera()
	{
		if(_showAs2D){
			_camera.gameObject.SetActive(false);
			_camera2d.gameObject.SetActive(true);
			_camera2d.orthographicSize = GlobalData.IsMobile ? 9.8f : 12f;
			// White, guests and isPlayer see the 2D board unrotated. Black turns it 180 degrees
			// about y and moves both 2D shot-down lists to z -925.61, turned to match.
			if(_myColor == GlobalData.FIGURE_COLOR.White || isGuest || isPlayer){
				_camera2d.transform.position = new Vector3(692.82f, 184.3f, -919.2f);
				_camera2d.transform.rotation = Quaternion.Euler(90, 0, 0);
			}
			else{
				_camera2d.transform.position = new Vector3(692.82f, 184.3f, -919.2f);
				_camera2d.transform.rotation = Quaternion.Euler(90, 180, 0);

				_shDown2DBlack.transform.position = new Vector3(_shDown2DBlack.transform.position.x, _shDown2DBlack.transform.position.y, -925.61f);
				_shDown2DBlack.transform.eulerAngles = new Vector3(0f, -180f, 0f);
				_shDown2DWhite.transform.position = new Vector3(_shDown2DWhite.transform.position.x, _shDown2DWhite.transform.position.y, -925.61f);
				_shDown2DWhite.transform.eulerAngles = new Vector3(0f, -180f, 0f);
			}
		}
		else{
			_camera.gameObject.SetActive(true);
			_camera2d.gameObject.SetActive(false);
			if(_myColor == GlobalData.FIGURE_COLOR.White)
			{
				_camera.transform.position = new Vector3(693.6f, 180.6f, -916.4f);
				_camera.transform.rotation = Quaternion.Euler(60, 0, 0);
				_camera.orthographic = false;
				_camera.fieldOfView = 34f;
			}
			else if(_myColor == GlobalData.FIGURE_COLOR.Black)
			{
				_camera.transform.position = new Vector3(693.6f, 180.6f, -909.35f);
				_camera.transform.rotation = Quaternion.Euler(60, -180, 0);
				_camera.orthographic = false;
				_camera.fieldOfView = 34f;
			}
			else if(_myColor == GlobalData.FIGURE_COLOR.No)
			{
				// With no color, as for a guest, the camera looks straight down with an
				// orthographic projection.
				_camera.transform.rotation = Quaternion.Euler(90, 0, 0);
				_camera.transform.position = new Vector3(693.65f, 182.7f, -913);
				_camera.orthographic = true;
				_camera.orthographicSize = 2.1f;
			}
		}
	}


	// создание
	void Create3dShapes(GlobalData.FIGURE_COLOR color)
	{ 
		// Twelve white pawns fill alternate cells of rows 0 to 2, and twelve black pawns fill rows
		// 5 to 7. Names are the column letter followed by the row digit.
		string[] strBPawn = new string[]{"a0", "c0", "e0", "g0", "b1", "d1", "f1", "h1", "a2", "c2", "e2", "g2"};
		foreach( string lett in strBPawn)
		{
			GameObject go = Create3DFigure(GlobalData.FIGURE.Pawn, GlobalData.FIGURE_COLOR.White, false);
			Transform cell = _desc.transform.FindChild(lett);
			go.transform.position = cell.position + new Vector3(0, 0.08f, 0);
			go.transform.FindChild("core").GetComponent<MeshRenderer>().sharedMaterial = mWhite;
			go.transform.FindChild("core").GetComponent<Shape>()._colorType = GlobalData.FIGURE_COLOR.White;
			// The color is set on both the root Shape and the core Shape, because some raycasts
			// return the root and others the collider's own object.
			go.GetComponent<Shape>()._colorType = GlobalData.FIGURE_COLOR.White;
		}

		strBPawn = new string[]{"b7", "d7", "f7", "h7", "a6", "c6", "e6", "g6", "b5", "d5", "f5", "h5"};
		foreach( string lett in strBPawn)
		{
			GameObject go = Create3DFigure(GlobalData.FIGURE.Pawn, GlobalData.FIGURE_COLOR.Black, false);
			Transform cell = _desc.transform.FindChild(lett);
			go.transform.position = cell.position + new Vector3(0, 0.08f, 0);
			go.transform.FindChild("core").GetComponent<MeshRenderer>().sharedMaterial = mBlack;
			go.transform.FindChild("core").GetComponent<Shape>()._colorType = GlobalData.FIGURE_COLOR.Black;
			go.GetComponent<Shape>()._colorType = GlobalData.FIGURE_COLOR.Black;
		}
	}

	GameObject Create3DFigure(GlobalData.FIGURE typeFig, GlobalData.FIGURE_COLOR color, bool bDamka)
	{
		GameObject go = null;
		// If no template has typeFig, go stays null and Instantiate throws.
		foreach(Shape sh in _figures){
			if(sh._figure == typeFig){
				go = sh.gameObject;
				break;
			}
		}

		GameObject click = (GameObject)Instantiate(go, Vector3.zero, go.transform.rotation);
		if(typeFig == GlobalData.FIGURE.Pawn)
			click.name = "pawn";

		_allObjects.Add(click);
		return click;
	}

	/// <summary>
	/// Builds a piece for a loaded state from _figures[0]. A king is turned 90 degrees about x, the
	/// pose AnimRolling ends in, and marked FIGURE.No on both Shapes, which is also how promotion
	/// marks kings.
	/// </summary>
	GameObject CreateFigure(GlobalData.FIGURE_COLOR color, bool bDamka)
	{
		GameObject click = (GameObject)Instantiate(_figures[0].gameObject, Vector3.zero, _figures[0].transform.rotation);
		click.transform.FindChild("core").GetComponent<MeshRenderer>().sharedMaterial = 
			color == GlobalData.FIGURE_COLOR.White ? click.GetComponent<Shape>().mWhite : click.GetComponent<Shape>().mBlack;
		click.transform.FindChild("core").GetComponent<Shape>()._colorType = 
			color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
		click.GetComponent<Shape>()._colorType = 
			color == GlobalData.FIGURE_COLOR.White ? GlobalData.FIGURE_COLOR.White : GlobalData.FIGURE_COLOR.Black;
		_allObjects.Add(click);

		if(bDamka){
			click.transform.eulerAngles = new Vector3(90, 0, 0);
			click.transform.FindChild("core").GetComponent<Shape>()._figure = GlobalData.FIGURE.No;
			click.GetComponent<Shape>()._figure = GlobalData.FIGURE.No;
		}

		return click;
	}

	void Create2dShapes(GlobalData.FIGURE_COLOR color)
	{ 
		string[] strBPawn = new string[]{"a0", "c0", "e0", "g0", "b1", "d1", "f1", "h1", "a2", "c2", "e2", "g2"};
		foreach( string lett in strBPawn)
		{
			GameObject go = Create2DFigure(GlobalData.FIGURE.Pawn, GlobalData.FIGURE_COLOR.White, false);
			Transform cell = _desc2d.transform.FindChild(lett);
			go.transform.position = cell.position;

			// The damka child is turned only when the local player is white; for black or guests
			// it keeps the prefab rotation.
			if(_myColor == GlobalData.FIGURE_COLOR.White){
				go.transform.FindChild("damka").localEulerAngles = new Vector3(0f, 0f, 180f);
			}
		}

		strBPawn = new string[]{"b7", "d7", "f7", "h7", "a6", "c6", "e6", "g6", "b5", "d5", "f5", "h5"};
		foreach( string lett in strBPawn)
		{
			GameObject go = Create2DFigure(GlobalData.FIGURE.Pawn, GlobalData.FIGURE_COLOR.Black, false);
			Transform cell = _desc2d.transform.FindChild(lett);
			go.transform.position = cell.position;

			if(_myColor == GlobalData.FIGURE_COLOR.White){
				go.transform.FindChild("damka").localEulerAngles = new Vector3(0f, 0f, 180f);
			}
		}
	}

	GameObject Create2DFigure(GlobalData.FIGURE typeFig, GlobalData.FIGURE_COLOR color, bool bDamka)
	{
		GameObject go = null;
		foreach(Shape sh in _figures2d){
			if(sh._figure == typeFig && sh._colorType == color){
				go = sh.gameObject;
				break;
			}
		}
		
		GameObject click = (GameObject)Instantiate(go, Vector3.zero, go.transform.rotation);
		if(typeFig == GlobalData.FIGURE.Pawn)
			click.name = "pawn";

		// A king shows the damka child instead of image, the same swap MovingAnimation makes on
		// promotion.
		if(bDamka){
			click.transform.FindChild("image").gameObject.SetActive(false);
			click.transform.FindChild("damka").gameObject.SetActive(true);
		}
		
		_allObjects.Add(click);

		return click;
	}
	#endregion

	public override void GameLateUpdate () {
		// Input is ignored while game_3d_click is false. MakeStep clears it during a request, and
		// RunGuest leaves it off.
		if( GlobalData.game_3d_click == false )
			return;
		
		bool bFire = Input.GetButton("Fire1");
		
		// обработка нажатий
		if(bFire && Time.time > _nextTimerHit && !bPlayingAnim)
		{
			// Clicks count only when 0.15 s have passed since the last accepted one and no move is
			// animating.
			GameObject go = doHit();
			if( go != null )
			{
				_nextTimerHit = Time.time + 0.15f;
				Cell cell = go.GetComponent<Cell>();
				Shape shape = go.GetComponent<Shape>();

				// Clicking a piece of the local color selects it. Any other piece only clears the
				// path.
				if(shape != null){
					SelectShape(shape);
				}
				// попали в клетку
				else if(cell != null && _selFigure != null){

					// после выбора клетки ход завершен
					if(_userDoSteps.Count > 1 && 
					   cell._x == _userDoSteps[_userDoSteps.Count-1]._x && cell._y == _userDoSteps[_userDoSteps.Count-1]._y)
					{
						// Clicking the last cell again submits the path. Count must be above 1
						// because index 0 is the piece's own cell.
						if(_mManager != null)
							StartCoroutine(MakeStep());
						else
							MoveShapeTesting(_selFigure, _userDoSteps);
						bStartMyStep = false;
					}
					// продолжаем выбирать
					else{
						// Any other cell extends the path, lights it, restarts the 3 s timer and
						// checks the hints.
						_userDoSteps.Add(cell);
						cell.GetComponent<Renderer>().enabled = true;
						timerStep = 3;
						bStartMyStep = true;
						// If the path still matches a longer hint, the current level is hidden and
						// the next is shown. If it matches none, _isHaveSteps is false and the
						// timer block below submits in this same frame.
						_isHaveSteps = ToggleHints(levelHints, true, true);
						if(_isHaveSteps)
						{
							ToggleHints(levelHints, false, false);
							levelHints++;
							ToggleHints(levelHints, true, false);
						}                          
						// Offline there are no hints, so _isHaveSteps is forced true, and only the
						// timer or a repeated click ends the path.
						if(_mManager == null)
							_isHaveSteps = true;
					}
				}
			}
		}
		else if(Input.GetButton("Fire2") && Time.time > _nextTimerHit && !bPlayingAnim)
		{
			// The second button drops the path, the selection and the hints.
			_nextTimerHit = Time.time + 0.15f;
			bStartMyStep = false;
			ClearSteps();
			CancelSelection();
			CancelHints();
		}

		// таймер обработки хода
		if(bStartMyStep)
		{
			// A cell added at 10 s with no later clicks submits the path at about 13 s.
			timerStep -= Time.deltaTime;
			if(timerStep < 0 || !_isHaveSteps)
			{
				if(_mManager != null)
					StartCoroutine(MakeStep());
				else
					MoveShapeTesting(_selFigure, _userDoSteps);
				
				bStartMyStep = false;
				_isHaveSteps = false;
			}
		}
	}
	
	// нажатие мышкой
	GameObject doHit()
	{
		GameObject go = null;
		Ray ray;
		if(_showAs2D){
			ray = _camera2d.ScreenPointToRay(Input.mousePosition);
		}
		else{
			ray = _camera.ScreenPointToRay(Input.mousePosition);
		}
		// Hits farther than 300 units are ignored. A collider whose parent is not desc stands for
		// that parent, so clicking a piece's core returns the piece root.
		if (Physics.Raycast (ray, out _hInfo, 300f))
		{
			if(_hInfo.collider.gameObject.transform.parent != null && _hInfo.collider.gameObject.transform.parent.name != "desc")
				go = _hInfo.collider.gameObject.transform.parent.gameObject;
			else
				go = _hInfo.collider.gameObject;
		}
		return go;
	}

	// выбор шашки
	void SelectShape(Shape shape)
	{
		if(shape._colorType == _myColor)
		{
			CancelSelection();
			if(!_showAs2D){
				if(shape._colorType == GlobalData.FIGURE_COLOR.Black)
				{
					// The material goes on the root renderer when there is one, otherwise on the
					// core child.
					if(shape.GetComponent<Renderer>() == null)
						shape.transform.FindChild("core").GetComponent<Renderer>().sharedMaterial = mBlackToon;
					else
						shape.GetComponent<Renderer>().sharedMaterial = mBlackToon;
				}
				else if(shape._colorType == GlobalData.FIGURE_COLOR.White)
				{
					if(shape.GetComponent<Renderer>() == null)
						shape.transform.FindChild("core").GetComponent<Renderer>().sharedMaterial = mWhiteToon;
					else
						shape.GetComponent<Renderer>().sharedMaterial = mWhiteToon;
				}
			}
			else{
				shape.transform.FindChild("sel").gameObject.SetActive(true);
			}

			_selFigure = shape;
			ClearSteps();
			// Selecting restarts the path from the cell under the piece and asks the server for
			// that piece's moves.
			FindCellUnderShape(shape);
		}
		else
		{
			if(_selFigure != null)
				ClearSteps();
		}
	}

	// выбираем первую клетку под шашкой
	void FindCellUnderShape(Shape shape)
	{
		if(shape == null)
			return;
		// A downward raycast from the piece finds its cell. That cell becomes the path start, and
		// ViewSteps refills the hints for it. Nothing happens when the hit has no Cell.
		if(Physics.Raycast (shape.transform.position, -Vector3.up, out _hInfo))
		{
			Cell cell = _hInfo.collider.gameObject.GetComponent<Cell>();
			if(cell != null)
			{
				_userDoSteps.Add(cell);
				CancelHints();
				StartCoroutine(ViewSteps(cell));
			}
		}
	}

	// убиваем ходы
	void ClearSteps()
	{
		if(_userDoSteps.Count == 0)
			return;

		// Hides the highlight of each chosen cell before the list is emptied.
		for(int i=0; i < _userDoSteps.Count; i++)
			_userDoSteps[i].GetComponent<Renderer>().enabled = false;
		_userDoSteps.Clear();
	}

	// отмена выбора шашки
	void CancelSelection()
	{
		if(_selFigure != null)
		{
			if(!_showAs2D){
				if(_selFigure._colorType == GlobalData.FIGURE_COLOR.White)
				{
					if(_selFigure.GetComponent<Renderer>() == null)
						_selFigure.transform.FindChild("core").GetComponent<Renderer>().sharedMaterial = mWhite;
					else
						_selFigure.GetComponent<Renderer>().sharedMaterial = mWhite;
				}
				else if(_selFigure._colorType == GlobalData.FIGURE_COLOR.Black)
				{
					if(_selFigure.GetComponent<Renderer>() == null)
						_selFigure.transform.FindChild("core").GetComponent<Renderer>().sharedMaterial = mBlack;
					else
						_selFigure.GetComponent<Renderer>().sharedMaterial = mBlack;
				}
			}
			else{
				_selFigure.transform.FindChild("sel").gameObject.SetActive(false);
			}
			_selFigure = null;
		}
	}
	
	// отмена выбора хинтов
	void CancelHints()
	{
		foreach(hint hi in _hints){
			for(int j=0; j < hi.cells.Count; j++){
				hi.cells[j].GetComponent<Renderer>().enabled = false;
			}
		}
		_hints.Clear();
		levelHints = 0;
	}

	// отображение клеток
	bool ToggleHints(int level, bool bToggle, bool bIsMore)
	{
		List<hint> _newHints = new List<hint>();
		foreach(hint hi in _hints){
			if(level < hi.cells.Count){
				if(!bToggle || bToggle && level == 1)
					hi.cells[level].GetComponent<Renderer>().enabled = bToggle;
				}
			// Only hints with a cell beyond level count as continuing. If none do, no matching is
			// tried and the result is false.
			if(level+1 < hi.cells.Count){
				_newHints.Add(hi);
			}
		}

		if(bIsMore)
		{
			for(int i=0; i < _hints.Count; i++)
			{
				hint hi = _hints[i];
				if(hi.select)
				{
					foreach(Cell cell in hi.cells){
						cell.GetComponent<Renderer>().enabled = false;
					}
					hi.select = false;
				}
			}
		}

		if(bIsMore){
			bIsMore = false;
			if(_newHints.Count > 0)
			{
				Debug.Log("-------------------------");
				for(int i=0; i < _hints.Count; i++)
				{
					// выбрали 1 раз
					bool bAdd = _userDoSteps.Count > _hints[i].cells.Count ? false : true;
					hint hi = _hints[i];
					if(bAdd == false)
						continue;
					
					// проверка выбранных
					int j = 0;
					foreach(Cell cl in _userDoSteps){
						Debug.Log("_userDoSteps:"+cl.name + " hi.cells:"+hi.cells[j].name);
						if(cl._x != hi.cells[j]._x || cl._y != hi.cells[j]._y){
							bAdd = false;
							break;
						}
						j++;
					}
					// отображаем новые!!!
					if(bAdd){
						hi.select = true;
						// The second condition does not change with k. Both cells are shown when
						// level + 2 is at most the cell count, otherwise neither.
						for(int k=level; k < (level+2) && level+2 < hi.cells.Count + 1; k++)
							hi.cells[k].GetComponent<Renderer>().enabled = true;
						bIsMore = true;
					}
					Debug.Log("-------------------------");
				}
				Debug.Log("end!");
			}
		}
		return bIsMore;
	}

	void MoveShapeTesting(Shape shape, List<Cell> doSteps)
	{
		// For an offline move, the path becomes a MovingParams with id -1 and goes straight to
		// MoveShape. Promotion uses the same row rule as ReadHod, keyed on currPlayer.
		MovingParams param = new MovingParams(-1);
		foreach(Cell cl in doSteps){
			param.doSteps.Add(cl);
			if(shape._figure == GlobalData.FIGURE.Pawn){
				if(param.shDamka == null && currPlayer == 1 && cl._x == 7)
				{
					shape._figure = GlobalData.FIGURE.No;
					param.shDamka = shape;
					param.damkaPlace = cl;
				}
				if(param.shDamka == null && currPlayer == 2 && cl._x == 0)
				{
					shape._figure = GlobalData.FIGURE.No;
					param.shDamka = shape;
					param.damkaPlace = cl;
				}
			}
		}
		MoveShape(shape, param);
	}
}
