/*
 * Runs the lobby panel for one chosen game type, held in GlobalData.game_ss_type, and offers three
 * ways into a game: a quick random game, a player-made table, or a tournament. OpenPreLoad
 * animates the panel, fills its header and asks the server for game info and the table list, while
 * the click handlers send form posts to GlobalData.URL. Each entry path ends in a polling
 * coroutine: IsStartGame runs while bCheckGame is true, and tournamentCheck and tournamentGetInfo
 * run while MainManager holds a tournament id other than -1. When a poll answers "ok", RunGame
 * calls ClearPageInfo, which resets the flags and stops every coroutine on this component, and
 * then hands the game type to MainManager.PlayGame. The shared state is _idMyTable,
 * bRunRandomGame, bCheckGame and MainManager's _tournIdSitAndPlay and _tournGameType, and every
 * coroutine reads and writes it.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake runs before any Start, so it publishes the component through Instance. Start then needs a
/// GameObject tagged "MainManager" for the server hash and the tournament state.
/// </summary>
public class PreLoadGame : MonoBehaviour {
	
	/// <summary>
	/// Awake writes this field and nothing clears it, so if several instances exist, the last one
	/// to wake is the one Instance returns.
	/// </summary>
	private static PreLoadGame instance;

	/// <summary>
	/// This field is resolved in Start from the tagged object. Several coroutines quit at once when
	/// it is null, but the tournament and hover paths use it directly.
	/// </summary>
	private MainManager _mManager;
	
	public GameObject _listGames;
	public GameObject panelPreload; // скрывается\открывается в функциях
	public Transform trBtnRandom, trBtnChampionat, trBtnTurnaments, trBtnTables, imgGameType, trLevels; // меняются параметры в функциях
	public GameObject _tableItemPrefab;
	public UIGrid _tableGride;
	public UIScrollView _tableScroll;
	public GameObject panelChat, panelGames, panelAds, panelProfile, panelTable;
	
	public UIButton _btnRandom;
	public UIButton _btnTable;
	public UIButton _btnTurnirs;
	public UIButton _btnChampions;
	public UIButton _btnVip;


	public ProfilePage _profPage;
	public GameObject _RandomTable;
	public GameObject _btnPlayRandomGame, _btnCenselRandomGame;
	//-----------------------
	public Transform _btnScroll_01, _btnScroll_02, _btnScroll_03, _btnScroll_04;
	//-----------------------
	public GameObject _TournamentTable;
	public GameObject _TournamentInside;
	public GameObject _itemTour_16;

	public UIGrid tourGrid;
	public UIScrollView tourScrollView;
	public UIScrollBar tourScrollBar;

	/// <summary>
	/// Only tournamentLookTable flips this flag, and tournamentBackAndExit resets it to false.
	/// </summary>
	bool _tourLookTable;

	public TournamentPage _tourPage;

	public PreLoadGame() {}
	public static PreLoadGame Instance {
		get{ return instance; }
	}

	/// <summary>
	/// One tournament row. The constructor sets id to -1, maxPlayer and currentPl to 0 and item to
	/// null, and AddTournament treats id -1 as the mark that no existing entry matched. Because
	/// this is a struct, loops over _tourns work on copies, but item is a reference, so label
	/// changes made through a copy do show on screen.
	/// </summary>
	public struct Tournament {
		public int id;
		public int maxPlayer;
		public int currentPl;
		public GameObject item;

		public Tournament(int id) {
			this.id = -1;
			this.maxPlayer = 0;
			this.currentPl = 0;
			this.item = null;
		}
	}
	/// <summary>
	/// Start creates this list, so ClearAllTournaments and AddTournament must not run before Start.
	/// </summary>
	public List<Tournament> _tourns;

	public int _numPlRandom = 2; // количество игроков в рандомной игре
	public UISprite _preImageGameType; // картинка на которую нажали (это выбраная игра)
	public UILabel _playersTXT, _btnNewTableTXT;
	
	public GameObject _btnConnect, _btnNewTable, _btnCanselNewTable, _btnLookTableGame;
	/// <summary>
	/// The table rows match these objects by name. Each name is a comma-separated string: the code
	/// reads the second field as the table id and the third as the running game id.
	/// </summary>
	public List<GameObject> _items;

	/// <summary>
	/// _selTable is the clicked row with its "selection" child lit, and _tableHover is the row
	/// under the pointer with its "iconEys" child lit.
	/// </summary>
	GameObject _selTable, _tableHover;

	/// <summary>
	/// Records which of the four pop-up buttons is lit, from 1 to 4, with -1 meaning none since the
	/// page opened.
	/// </summary>
	private int _numScrollPress = -1;

	private int _idMyTable = -1; // индефикатор моего стола
	private int _idMyTableWillbe = -1; // индефикатор стола на который переходим в ожидании выхода из текущего идмоего стола

	/// <summary>
	/// bOpenPage is what IsOpen reports, and bRunRandomGame keeps RunRandomGame from starting a
	/// second search.
	/// </summary>
	private bool bOpenPage = false;
	private bool bRunRandomGame = false;
	/// <summary>
	/// This flag is the loop condition of IsStartGame. Setting it to false ends that loop at its
	/// next check, after the current wait and request finish.
	/// </summary>
	private bool bCheckGame = false;

	/// <summary>
	/// Start takes this from the "back" child of panelPreload, so OpenPreLoad would fail on a null
	/// reference if it ran before Start.
	/// </summary>
	private TweenScale _tweenScale;

	private void Awake() {
		instance = this;
	}

	/// <summary>
	/// If MainManager still holds a tournament id from an earlier visit, Start restores the game
	/// type and resumes the tournament polling. _tourPage.SetManager runs even when no MainManager
	/// was found.
	/// </summary>
	void Start() {
		GameObject mmanager = GameObject.FindGameObjectWithTag("MainManager");
		if(mmanager != null) {
			if(_mManager == null) {
				_mManager = mmanager.GetComponent<MainManager>();
			}
			if(_mManager._tournIdSitAndPlay != -1) {
				GlobalData.game_ss_type = _mManager._tournGameType;
				// tournamentCheck waits 2 seconds before its first request, so the _tourns list
				// created a few lines below exists by the time tournExit walks it.
				TournamentCheck();
			}
		}

		_tourPage.SetManager(_mManager);
		_tourns = new List<Tournament>();

		if(_tweenScale == null) {
			_tweenScale = panelPreload.transform.FindChild("back").GetComponent<TweenScale>();
		}
	}

	/// <summary>
	/// The handler is added on enable and removed on disable, so the static ChatPage event never
	/// holds a disabled or destroyed component.
	/// </summary>
	void OnEnable() {
		ChatPage.OnResizeAction += OnResize;
	}
	void OnDisable() {
		ChatPage.OnResizeAction -= OnResize;
	}
	public bool IsOpen() {
		return bOpenPage;
	}
	void OnResize() {
	}

	IEnumerator OpenPreLoadOnTournament(float delay) {
		yield return new WaitForSeconds(delay);
		
	}

	/// <summary>
	/// Does nothing while the game type is 0. Otherwise it replays the opening tweens, swaps the
	/// game list for the panel, sets the header sprite and title, and starts two requests: GameInfo
	/// receives the reply to the first, and TablesPage builds the table list. A type missing from
	/// the chain below leaves the previous sprite and title in place.
	/// </summary>
	public void OpenPreLoad() {
		if(GlobalData.game_ss_type == 0) return;

		// Resetting before PlayForward makes the animation replay on every open. Without it, a
		// tween that has already finished would stay at its end state.
		_tweenScale.ResetToBeginning();
		_tweenScale.PlayForward();

		bOpenPage = true;

		TweenScale ts;
		
		ts = trBtnRandom.GetComponent<TweenScale>();
		ts.ResetToBeginning();
		ts.PlayForward();

		ts = trBtnChampionat.GetComponent<TweenScale>();
		ts.ResetToBeginning();
		ts.PlayForward();

		ts = trBtnTurnaments.GetComponent<TweenScale>();
		ts.ResetToBeginning();
		ts.PlayForward();

		ts = trBtnTables.GetComponent<TweenScale>();
		ts.ResetToBeginning();
		ts.PlayForward();
		
		_listGames.SetActive(false);
		panelPreload.SetActive(true);

		int numGame = GlobalData.game_ss_type;
		UISprite imgType = imgGameType.GetComponent<UISprite>();
		UILabel txtGameType = imgGameType.FindChild("txtType").GetComponent<UILabel>();

		// Each type id maps to a sprite and a title. For example, 9 gives "preDurak" and "Дурак
		// классический", and 13 gives "preDurak" and "Бридж". Several types share one sprite and
		// differ only in the title.
		if(numGame == 1) {
			imgType.spriteName = "preChess";
			txtGameType.text = "Шахматы";
		} else if(numGame == 2) {
			imgType.spriteName = "preChess";
			txtGameType.text = "Шахматы - поддавки";
		} else if(numGame == 3) {
			imgType.spriteName = "preChekers";
			txtGameType.text = "Шашки";
		} else if(numGame == 4) {
			imgType.spriteName = "preChekers";
			txtGameType.text = "Шашки - поддавки";
		} else if(numGame == 5) {
			imgType.spriteName = "preChekers";
			txtGameType.text = "Шашки - 2x-ходовые";
		} else if(numGame == 6) {
			imgType.spriteName = "preReversi"; // other
			txtGameType.text = "Уголки";
		} else if(numGame == 7) {
			imgType.spriteName = "preNards";
			txtGameType.text = "Нарды короткие";
		} else if(numGame == 8) {
			imgType.spriteName = "preNards";
			txtGameType.text = "Нарды длинные";
		} else if(numGame == 17) {
			imgType.spriteName = "preReversi";
			txtGameType.text = "Реверси";
		} else if(numGame == 18) {
			imgType.spriteName = "preDomino";
			txtGameType.text = "Домино";
		} else if(numGame == 11) {
			imgType.spriteName = "preDurak";
			txtGameType.text = "Деберц";
		} else if(numGame == 12) {
			imgType.spriteName = "preDurak";
			txtGameType.text = "Белот";
		} else if(numGame == 9) {
			imgType.spriteName = "preDurak";
			txtGameType.text = "Дурак классический";
		} else if(numGame == 10) {
			imgType.spriteName = "preDurak";
			txtGameType.text = "Дурак переводной";
		} else if(numGame == 16) {
			imgType.spriteName = "preMajonk";
			txtGameType.text = "Маджонг";
		} else if(numGame == 14) {
			imgType.spriteName = "preDurak";
			txtGameType.text = "Тысяча";
		} else if(numGame == 20) {
			imgType.spriteName = "preDurak";
			txtGameType.text = "Ананас";
		} else if(numGame == 19) {
			imgType.spriteName = "preDurak";
			txtGameType.text = "Преферанс";
		} else if(numGame == 15) {
			imgType.spriteName = "preDurak";
			txtGameType.text = "Кинг";
		} else if(numGame == 13) {
			imgType.spriteName = "preDurak";
			txtGameType.text = "Бридж";
		}

		// запрашиваем описание игры
		NetworkManager.Instance.GameInfo(GameInfo, numGame);

		// запрашиваем список столов для выбранной игры
		TablesPage.Instance.ReadTablesList(numGame);
	}
	/// <summary>
	/// The exit coroutines run at once up to their first yield, so the leave requests are sent.
	/// ClearPageInfo then stops all coroutines, so their replies are never handled, and it resets
	/// the same flags itself.
	/// </summary>
	public void ClosePreLoad() {
		// Если стоим в поиске своего стола по быстрой игре - Выходим из списка игроков (если мы там есть)
		if(bRunRandomGame) {
			StartCoroutine(ExitFormRandomGame());
		}
		if(_idMyTable != -1) {
			StartCoroutine(ExitTable(_idMyTable));
		}
		
		ClearPageInfo();
	}
	/// <summary>
	/// Returns the page to its closed state. StopAllCoroutines ends every loop on this component,
	/// tournament polling included. The tournament id lives on MainManager and is not cleared here,
	/// which lets Start pick the tournament back up later.
	/// </summary>
	void ClearPageInfo() {
		bOpenPage = false;

		bRunRandomGame = false;
		bCheckGame = false;

		_idMyTable = -1;
		_idMyTableWillbe = -1;

		_selTable = null;
		ClearTableList();
		StopAllCoroutines();
	}

	//---Описание выбранной игры
	void GameInfo(object sender, AnswerWebParams sendparams) {
		//0 - описание 
		//1 - туториал
		//2 - энаргия_столы
		//3 - энергия
		//4 - Шахматы - доска
		//5 - Шахматы - фигуры
		string[] strArr = sendparams.text.Split(new char[] {';'});
		// With fewer than four fields, the header labels keep whatever they showed before.
		if(strArr.Length < 4) {
			// нет описания к игре в базе
			return;
		}
	
		// Field 1 fills the players label, field 0 the level text, and fields 2 and 3 the "current
		// / next" counter. For example, "Novice;2;150;300" shows "2 - игроков" and "150 / 300".
		UILabel _players = imgGameType.FindChild("playersTXT").GetComponent<UILabel>();
		UILabel _levelTxt = trLevels.FindChild("backLvl").FindChild("txt").GetComponent<UILabel>();
		UILabel _levelNum = trLevels.FindChild("imgLevel").FindChild("txtLevel").GetComponent<UILabel>();
		UISprite _levelWidth = trLevels.FindChild("imgLevel").FindChild("level").GetComponent<UISprite>();

		_players.text = strArr[1] + " - игроков";
		_levelTxt.text = strArr[0];
		_levelNum.text = strArr[2] + " / " + strArr[3];
		
		float frExp = 0F;
		float frExpNext = 0F;
		
		bool bExp = float.TryParse(strArr[2], out frExp);
		bool bExpNext = float.TryParse(strArr[3], out frExpNext);
		
		if(bExp && bExpNext) {
			// The bar is 190 units wide at full. For example, 150 of 300 gives 0.5 × 190 = 95. A
			// ratio of 0 is raised to the 6-unit minimum so the bar stays visible, and 400 of 300
			// gives 253, which is cut to 190.
			float frWidth = (frExp / frExpNext) * 190;
			// Convert.ToInt32 rounds to the nearest integer and sends a .5 to the even neighbour,
			// so 94.5 becomes 94.
			int iWidth = Convert.ToInt32(frWidth);
			if(iWidth < 6) iWidth = 6;
			if(iWidth > 190) iWidth = 190;
			_levelWidth.width = iWidth;
		}
	}
	//---
	
	
	
	void ShowPopUpButtons() {
		// Each of the four buttons replays its TweenPosition from the start, the same
		// reset-then-play pattern OpenPreLoad uses for scaling.
		_btnScroll_01.GetComponent<TweenPosition>().ResetToBeginning();
		_btnScroll_01.GetComponent<TweenPosition>().PlayForward();
		
		_btnScroll_02.GetComponent<TweenPosition>().ResetToBeginning();
		_btnScroll_02.GetComponent<TweenPosition>().PlayForward();
		
		_btnScroll_03.GetComponent<TweenPosition>().ResetToBeginning();
		_btnScroll_03.GetComponent<TweenPosition>().PlayForward();
		
		_btnScroll_04.GetComponent<TweenPosition>().ResetToBeginning();
		_btnScroll_04.GetComponent<TweenPosition>().PlayForward();
	}

	/// <summary>
	/// Lights the button whose name matches and turns off the one lit before, like a radio group.
	/// For example, with button 2 lit, pressing button 3 lights 3, turns off 2 and stores 3.
	/// Pressing the button that is already lit, or passing an unknown name, changes nothing.
	/// </summary>
	public void OnClickPopUpButtons(string strName) {

		if(_btnScroll_01.name == strName) {
			if(_numScrollPress != 1) {
				_btnScroll_01.transform.FindChild("light").gameObject.SetActive(true);

				// прячем прошлую кнопку
				if(_numScrollPress == 2) {
					_btnScroll_02.transform.FindChild("light").gameObject.SetActive(false);
				} else if(_numScrollPress == 3) {
					_btnScroll_03.transform.FindChild("light").gameObject.SetActive(false);
				} else if(_numScrollPress == 4) {
					_btnScroll_04.transform.FindChild("light").gameObject.SetActive(false);
				}
				
				_numScrollPress = 1; return;
			}
		}
		if(_btnScroll_02.name == strName) {
			if(_numScrollPress != 2) {
				_btnScroll_02.transform.FindChild("light").gameObject.SetActive(true);
				// прячем прошлую кнопку
				if(_numScrollPress == 1) {
					_btnScroll_01.transform.FindChild("light").gameObject.SetActive(false);
				} else if(_numScrollPress == 3) {
					_btnScroll_03.transform.FindChild("light").gameObject.SetActive(false);
				} else if(_numScrollPress == 4) {
					_btnScroll_04.transform.FindChild("light").gameObject.SetActive(false);
				}
				
				_numScrollPress = 2; return;
			}
		}
		if(_btnScroll_03.name == strName) {
			if(_numScrollPress != 3) {
				_btnScroll_03.transform.FindChild("light").gameObject.SetActive(true);
				// прячем прошлую кнопку
				if(_numScrollPress == 1) {
					_btnScroll_01.transform.FindChild("light").gameObject.SetActive(false);
				}
				if(_numScrollPress == 2) {
					_btnScroll_02.transform.FindChild("light").gameObject.SetActive(false);
				} else if(_numScrollPress == 4) {
					_btnScroll_04.transform.FindChild("light").gameObject.SetActive(false);
				}
				
				_numScrollPress = 3; return;
			}
		}
		if(_btnScroll_04.name == strName) {
			if(_numScrollPress != 4) {
				_btnScroll_04.transform.FindChild("light").gameObject.SetActive(true);
				// прячем прошлую кнопку
				if(_numScrollPress == 1) {
					_btnScroll_01.transform.FindChild("light").gameObject.SetActive(false);
				}
				if(_numScrollPress == 2) {
					_btnScroll_02.transform.FindChild("light").gameObject.SetActive(false);
				} else if(_numScrollPress == 3) {
					_btnScroll_03.transform.FindChild("light").gameObject.SetActive(false);
				}
				
				_numScrollPress = 4; return;
			}
		}
	}

	/// <summary>
	/// Every removal shifts the next entry down to index 0, so i-- keeps the index at 0 until the
	/// list is empty. Each row is detached from the grid and destroyed, and the grid and scroll
	/// view are laid out again once at the end.
	/// </summary>
	void ClearAllTournaments() {
		for(int i = 0; i < _tourns.Count; i++) {
			tourGrid.RemoveChild(_tourns[i].item.transform);
			Destroy(_tourns[i].item);
			_tourns.RemoveAt(i); i--;
		}
		tourGrid.Reposition();
		tourScrollView.ResetPosition();
	}

	/// <summary>
	/// Expects "id,maxPlayers,currentPlayers". For example, "12,16,5" on a known id 12 only
	/// rewrites its label to "5/16". On a new id, it instantiates _itemTour_16 under the grid,
	/// names it "12", shows "16" and "5/16", and adds it to _tourns. int.Parse throws if a field is
	/// not a number.
	/// </summary>
	void AddTournament(string strTour) {
		string[] arrTour = strTour.Split(new char[] {','});
		int id = int.Parse(arrTour[0]);

		Tournament tourn = new Tournament(-1);
		// The first entry with a matching id is copied into tourn. If none matches, tourn keeps id
		// -1 from the constructor.
		foreach (var tour in _tourns) {
			if(tour.id == id) {
				tourn = tour;
				break;
			}
		}

		int curr_pl = int.Parse(arrTour[2]);
		int max_pl = int.Parse(arrTour[1]);

        if (tourn.id == id) {
            tourn.currentPl = curr_pl;
            tourn.item.transform.FindChild("txtPlsReg").GetComponent<UILabel>().text = arrTour[2] + "/" + arrTour[1];

            // For the tournament the player is registered in, the register button reads
            // "Отказаться" and the enter button is shown. The tournament table is added to
            // _tourPage only when it has none, so repeated updates do not stack tables.
            if (tourn.id == _mManager._tournIdSitAndPlay) {
                tourn.item.transform.FindChild("btnRegistration").FindChild("txt").GetComponent<UILabel>().text = "Отказаться";
				tourn.item.transform.FindChild("btnEnter").gameObject.SetActive(true);
				if(!_tourPage.IsItemTournament()) {
					_tourPage.AddTournamentTable(tourn.maxPlayer);
				}
            }
        }
        else if (tourn.id == -1) {
            tourn.id = id;
            tourn.currentPl = curr_pl;
            tourn.maxPlayer = max_pl;

            // NGUITools.AddChild creates the prefab copy under the grid. Reposition and
            // ResetPosition below then lay out the new row and scroll back to the start.
            tourn.item = NGUITools.AddChild(tourGrid.gameObject, _itemTour_16);
            tourn.item.name = arrTour[0];
            tourn.item.transform.FindChild("txtNumPls").GetComponent<UILabel>().text = arrTour[1];
            tourn.item.transform.FindChild("txtPlsReg").GetComponent<UILabel>().text = arrTour[2] + "/" + arrTour[1];

			if(tourn.id == _mManager._tournIdSitAndPlay) {
				tourn.item.transform.FindChild("btnRegistration").FindChild("txt").GetComponent<UILabel>().text = "Отказаться";
				tourn.item.transform.FindChild("btnEnter").gameObject.SetActive(true);
				if(!_tourPage.IsItemTournament()) {
					_tourPage.AddTournamentTable(tourn.maxPlayer);
				}
			}

			_tourns.Add(tourn);

			tourGrid.Reposition();
			tourScrollView.ResetPosition();
		}
	}


	// Turnament 

	public void TournamentComeIn(string strId) {
		int id = int.Parse(strId);
		if(_mManager._tournIdSitAndPlay == -1) {

            foreach (var tour in _tourns) {
                if (tour.id == id) {
                    StartCoroutine(tournamentComeIn(id, tour));
                    break;
                }
            }

		} else if(_mManager._tournIdSitAndPlay == id) {
			StartCoroutine(tournamentExit());
		} else if(_mManager._tournIdSitAndPlay != id && _mManager._tournIdSitAndPlay != -1) {
			StartCoroutine(ExitFromOneAndEnterToAnotheTournament(id));
		}
	}
	
	/// <summary>
	/// The exit coroutine runs on its own. This loop checks once a second until tournExit has set
	/// MainManager's id to -1, and only then joins the first _tourns entry with the new id.
	/// </summary>
	IEnumerator ExitFromOneAndEnterToAnotheTournament(int newId) {
		StartCoroutine(tournamentExit());
		yield return new WaitForSeconds(1.0F);
		while(_mManager._tournIdSitAndPlay != -1) {
			yield return new WaitForSeconds(1.0F);
			Debug.Log("ExitFromOneAndEnterToAnotheTournament");
		}

		foreach (var tour in _tourns.Where(tour => tour.id == newId)) {
		  StartCoroutine(tournamentComeIn(newId, tour));
		  break;
		}
	}
	
	/// <summary>
	/// On "ok", the id and game type are stored on MainManager, where Start and both polling loops
	/// read them. The row switches to "Отказаться" with its enter button shown, and the check and
	/// info loops start. Any other reply only gets logged.
	/// </summary>
	IEnumerator tournamentComeIn(int id, Tournament tour) {
		WWWForm form = new WWWForm();
		form.AddField("api", "tournaments");
		form.AddField("func", "go");
		form.AddField("tid", id);
		form.AddField("hash", _mManager.GetHash());
		
		WWW www = new WWW(GlobalData.URL, form);
		yield return www;
		
		if (www.error != null) {
			Debug.Log("go=" + www.error);
		} else {
			Debug.Log("go=" + www.text);
			if(www.text == "ok") {
                _mManager._tournIdSitAndPlay = id;
                _mManager._tournGameType = GlobalData.game_ss_type;

                tour.item.transform.FindChild("btnRegistration").FindChild("txt").GetComponent<UILabel>().text = "Отказаться";
                tour.item.transform.FindChild("btnEnter").gameObject.SetActive(true);

                StartCoroutine(tournamentCheck());
                StartCoroutine(tournamentGetInfo());

				_tourPage.AddTournamentTable(tour.maxPlayer);
			}
		}		
		www.Dispose();
	}
	
	/// <summary>
	/// The tournament id is read when the request is built, so the post names the tournament that
	/// is current at that moment.
	/// </summary>
	IEnumerator tournamentExit() {
		WWWForm form = new WWWForm();
		form.AddField("api", "tournaments");
		form.AddField("func", "exit");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("tid", _mManager._tournIdSitAndPlay);

		WWW wwwWait = new WWW(GlobalData.URL, form);
		yield return wwwWait;

		if (wwwWait.error != null) {
			Debug.Log("tournaments check Error: " + wwwWait.error);
		} else if(wwwWait.text == "ok") {
			tournExit();
		}
	}

    /// <summary>
    /// Resets the matching row to "Регистрация", hides its enter button and removes the tournament
    /// table. MainManager's ids are cleared even if no row matched, and that ends both polling
    /// loops at their next check.
    /// </summary>
    void tournExit() {
        foreach (var tour in _tourns) {
            if (tour.id == _mManager._tournIdSitAndPlay) {
                tour.item.transform.FindChild("btnRegistration").FindChild("txt").GetComponent<UILabel>().text = "Регистрация";
				tour.item.transform.FindChild("btnEnter").gameObject.SetActive(false);
				_tourPage.RemoveTournamentTable();
                break;
            }
        }
        _mManager._tournIdSitAndPlay = -1;
        _mManager._tournGameType = -1;
    }

	public void tournamentLookTable() {
		_tourLookTable = !_tourLookTable;
	}
	/// <summary>
	/// The withdraw request runs in the background, while the look flag is cleared at once, before
	/// the reply arrives.
	/// </summary>
	public void tournamentBackAndExit() {
		StartCoroutine(tournamentExit());
		_tourLookTable = false;
	}

	public void TournamentCheck() {
		StartCoroutine(tournamentCheck());
	}

	/// <summary>
	/// After a 2-second delay, polls every 3 seconds while the player is registered. When offline,
	/// it sends nothing but still waits. A reply of "ok" starts the game. A reply of "not" fetches
	/// get_info, passes the second comma field of the first ';' record to ShowWinLoss as winId (for
	/// example, "3,42;5,17" gives 42), withdraws locally and ends. Any other reply keeps polling.
	/// </summary>
	IEnumerator tournamentCheck() {
		yield return new WaitForSeconds(2.0F);
		while(_mManager._tournIdSitAndPlay != -1) {
			if(GlobalData.isOnLine) {
				WWWForm form = new WWWForm();
				form.AddField("api", "tournaments");
				form.AddField("func", "check");
				form.AddField("hash", _mManager.GetHash());
				form.AddField("tid", _mManager._tournIdSitAndPlay);
				
				WWW www = new WWW(GlobalData.URL, form);
				yield return www;
				
				if (www.error != null) {
					Debug.Log("tournaments check Error: " + www.error);
					www.Dispose();
				} else if(www.text == "ok") {
					www.Dispose();
					// requestGameID is set before RunGame, and RunGame's ClearPageInfo stops all
					// coroutines, this loop included.
					_mManager.requestGameID = _mManager._tournGameType;
					RunGame(_mManager._tournGameType, string.Empty);
				} else if(www.text == "not") {
					www.Dispose();
					form = new WWWForm();
					form.AddField("api", "tournaments");
					form.AddField("func", "get_info");
					form.AddField("hash", _mManager.GetHash());
					form.AddField("tid", _mManager._tournIdSitAndPlay);
					
					www = new WWW(GlobalData.URL, form);
					yield return www;
					
					if (www.error != null) {
						Debug.Log("tournaments get_info Error: " + www.error);
					} else if(www.text.Length > 0) {
						string[] myPlayer = www.text.Split(new char[] {';'});
						string[] elems = myPlayer[0].Split(new char[] {','});
						int winId = int.Parse(elems[1]);

						_tourPage.ShowWinLoss(winId, 0, 0);
					}
					www.Dispose();
					tournExit();
					yield break;
				}
			}
			yield return new WaitForSeconds(3.0F);
			Debug.Log("tournamentCheck");
		}
	}

	public void TournamentGetInfo() {
		StartCoroutine(tournamentGetInfo());
	}

	/// <summary>
	/// Has no initial delay. Every 2 seconds it passes the whole get_info text to _tourPage, skips
	/// empty replies and only logs errors. It stops when tournExit clears the id.
	/// </summary>
	IEnumerator tournamentGetInfo() {
		while(_mManager._tournIdSitAndPlay != -1) {
			WWWForm form = new WWWForm();
			form.AddField("api", "tournaments");
			form.AddField("func", "get_info");
			form.AddField("hash", _mManager.GetHash());
			form.AddField("tid", _mManager._tournIdSitAndPlay);
			
			WWW www = new WWW(GlobalData.URL, form);
			yield return www;
			
			if (www.error != null) {
				Debug.Log("tournaments get_info Error: " + www.error);
			} else if(www.text.Length > 0) {
				_tourPage.SetTournamentData(www.text);
			}
			
			yield return new WaitForSeconds(2.0F);
			Debug.Log("tournamentGetInfo()");
		}
	}
	
	
	
	
	
	// Random games
	public void OnClickRandomGame() {
		showRandomTable(true);

		_btnRandom.normalSprite = "btn_v_2";
		_btnTable.normalSprite = "btn_v_C-1";
		_btnTurnirs.normalSprite = "btn_v_C-1";
		_btnChampions.normalSprite = "btn_v_C-1";
		_btnVip.normalSprite = "btn_v-1";
	}
	/// <summary>
	/// Passing true shows the random-game view and false shows the table list. The tournament
	/// panels, the look button, the cancel-new-table button and the fourth scroll button are hidden
	/// in both views. The labels of scroll buttons 1 to 3 are rewritten on every call.
	/// </summary>
	void showRandomTable(bool state) {
		Transform back = panelTable.transform.FindChild("back");
		if(back != null) {
			back.FindChild("tableTitle").gameObject.SetActive(!state);
		}

		panelTable.transform.FindChild("panelScrollTables").gameObject.SetActive(!state);
		panelTable.transform.FindChild("btnNewTable").gameObject.SetActive(!state);
		panelTable.transform.FindChild("btnConnect").gameObject.SetActive(!state);
		_btnLookTableGame.SetActive(false);
		_TournamentTable.SetActive(false);
		_TournamentInside.SetActive(false);
		_btnCanselNewTable.SetActive(false);

		// The random table's "back" part is hidden here, and TableParams shows it only while the
		// new-table settings are open.
		_RandomTable.transform.FindChild("back").gameObject.SetActive(false);

		tuningRandomTable(state);
		
		panelTable.transform.FindChild("btnScroll_01").gameObject.SetActive(!state);
		panelTable.transform.FindChild("btnScroll_01").FindChild("txt").GetComponent<UILabel>().text = "Общие";
		panelTable.transform.FindChild("btnScroll_02").gameObject.SetActive(!state);
		panelTable.transform.FindChild("btnScroll_02").FindChild("txt").GetComponent<UILabel>().text = "Комерческие";
		panelTable.transform.FindChild("btnScroll_03").gameObject.SetActive(!state);
		panelTable.transform.FindChild("btnScroll_03").FindChild("txt").GetComponent<UILabel>().text = "Частные";
		panelTable.transform.FindChild("btnScroll_04").gameObject.SetActive(false);

		_btnPlayRandomGame.SetActive(state);
		_btnCenselRandomGame.SetActive(state);
	}
	/// <summary>
	/// Besides showing the seat layout, this copies the avatar from the profile page. Two-player
	/// types hide seats 3 and 4. Types 13 and 15 show and select all four seats, with a count of 4.
	/// Every other type selects seat 2 and shows seats 3 and 4 unselected, with a count of 2. The
	/// same count goes to the server as "cp" for both random games and new tables.
	/// </summary>
	void tuningRandomTable(bool state) {
		_RandomTable.SetActive(state);
		if(state) {
			Transform myAva = _RandomTable.transform.FindChild("myAva");
			UITexture tex = myAva.FindChild("ava").GetComponent<UITexture>();
			tex.mainTexture = _profPage._uiAva.mainTexture;
			tex.MarkAsChanged();

			Transform pl2 = _RandomTable.transform.FindChild("Pl_02");
			Transform pl3 = _RandomTable.transform.FindChild("Pl_03");
			Transform pl4 = _RandomTable.transform.FindChild("Pl_04");

			if(GlobalData.game_ss_type == 1 ||
				GlobalData.game_ss_type == 2 ||
				GlobalData.game_ss_type == 3  ||
				GlobalData.game_ss_type == 4  ||
				GlobalData.game_ss_type == 5 ||
				GlobalData.game_ss_type == 6 ||
				GlobalData.game_ss_type == 7  ||
				GlobalData.game_ss_type == 8  ||
				GlobalData.game_ss_type == 17 ||
				GlobalData.game_ss_type == 20
			   ) {
				
				pl3.gameObject.SetActive(false);
				pl4.gameObject.SetActive(false);

				_numPlRandom = 2;
			} else if (GlobalData.game_ss_type == 13 || GlobalData.game_ss_type == 15) {
				pl2.FindChild("select").gameObject.SetActive(true);

				pl3.gameObject.SetActive(true);
				pl3.FindChild("select").gameObject.SetActive(true);

				pl4.gameObject.SetActive(true);
				pl4.FindChild("select").gameObject.SetActive(true);

				_numPlRandom = 4;
			} else {
				pl2.FindChild("select").gameObject.SetActive(true);

				pl3.gameObject.SetActive(true);
				pl3.FindChild("select").gameObject.SetActive(false);
				pl4.gameObject.SetActive(true);
				pl4.FindChild("select").gameObject.SetActive(false);

				_numPlRandom = 2;
			}
		}
	}
	/// <summary>
	/// Flips one seat and keeps _numPlRandom in step. For example, with a count of 2, clicking an
	/// unselected "Pl_03" makes it 3, and clicking it again makes it 2. Seat 2, and every seat of
	/// types 13 and 15, cannot be toggled, so the count there stays as tuningRandomTable set it.
	/// </summary>
	public void OnClickRandomGameAva(string str) {
		// противник (АИ) не может быть выключен
		if(str == "Pl_02") return;
		if(GlobalData.game_ss_type == 13 || GlobalData.game_ss_type == 15) return;

		Transform tr = _RandomTable.transform.FindChild(str);

		Transform sel = tr.FindChild("select");
		_numPlRandom = sel.gameObject.activeSelf ? _numPlRandom - 1 : _numPlRandom + 1;
		sel.gameObject.SetActive(!sel.gameObject.activeSelf);
	}

	// запуск поиска игры по параметрам рандомной игры (можно совместить с созданием стола)
	public void RunRandomGame() {
		// This guard stops a second click from sending a second games_go while the first is in
		// flight. PlayRandomGame clears the flag and shows the button again when the server
		// declines.
		if(bRunRandomGame) return;
		
		bRunRandomGame = true;
		StartCoroutine(PlayRandomGame());
		
		_btnPlayRandomGame.SetActive(false);
	}
	
	
	// нажали на кнопку отмены поиска
	public void CanselRandomGame() {
		// Rebuilding the view shows the play button again. Clearing bCheckGame ends IsStartGame at
		// its next loop check, and the leave request goes out in the background.
		showRandomTable(true);
		StartCoroutine(ExitFormRandomGame());
	
		bRunRandomGame = false;
		bCheckGame = false;
	}

	IEnumerator ExitFormRandomGame() {
		// Offline, no request is sent. The callers have already reset their local flags in any
		// case.
		if(!GlobalData.isOnLine) yield break;
		WWWForm form = new WWWForm();
		form.AddField("api", "games");
		form.AddField("api_2", "main");
		form.AddField("func", "games_exit");
		form.AddField("tid", GlobalData.game_ss_type);
		form.AddField("hash", _mManager.GetHash());

		WWW www = new WWW(GlobalData.URL, form);
		yield return www;
		if (www.error != null) {
			Debug.Log("games_exit=" + www.error);
		} else {
			if(www.text == "ok") {
				bCheckGame = false;
			}
		}				
		www.Dispose();
	}



	// Tablse-------------------------------------------
	public void OnClickTables() {
		// Switches to the table view, replays the pop-up buttons, lights the first one and clears
		// any stale hover icon.
		showRandomTable(false);
		_btnNewTable.SetActive(true);

		_btnRandom.normalSprite = "btn_v-1";
		_btnTable.normalSprite = "btn_n_C-2";
		_btnTurnirs.normalSprite = "btn_v_C-1";
		_btnChampions.normalSprite = "btn_v_C-1";
		_btnVip.normalSprite = "btn_v-1";

		ShowPopUpButtons();
		OnClickPopUpButtons(_btnScroll_01.name);

		if(_tableHover != null) {
			_tableHover.transform.FindChild("iconEys").gameObject.SetActive(false);
			_tableHover = null;
		}
	}
	/// <summary>
	/// One button with three roles. If the player has no table and the settings are closed, it
	/// opens them. If the settings are open, which is when the cancel button is visible, it sends
	/// create and hides itself until the reply. If the player already has a table, it sends exit,
	/// which is why addTable relabels it "Отказаться".
	/// </summary>
	public void NewTable() {
		if(_idMyTable == -1) {
			if(!_btnCanselNewTable.activeSelf) {
				TableParams(true);
			} else {
				StartCoroutine(addTable());
				_btnNewTable.SetActive(false);
			}
		} else {
			StartCoroutine(ExitTable(_idMyTable));
		}
	}
	/// <summary>
	/// The new-table settings reuse the random-game seat layout, so the seat count the player picks
	/// here becomes "cp" in addTable.
	/// </summary>
	void TableParams(bool state) {
		_RandomTable.transform.FindChild("back").gameObject.SetActive(state);

		_btnCanselNewTable.SetActive(state);
		_btnConnect.SetActive(!state);

		tuningRandomTable(state);
	}
	public void CancelNewTable() {
		TableParams(false);
		_btnNewTable.SetActive(true);
	}
	/// <summary>
	/// Expects "ok,&lt;tableId&gt;". For example, "ok,57" stores 57 in _idMyTable, clears any row
	/// selection, closes the settings, relabels the button and starts IsStartGame. A reply of
	/// "energy_low" is compared against the whole text and only logged.
	/// </summary>
	IEnumerator addTable() {
		if(_mManager == null) yield break;

		WWWForm form = new WWWForm();
		form.AddField("api", "stols");
		form.AddField("func", "create");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("tid", GlobalData.game_ss_type);
		form.AddField("cp", _numPlRandom);

		WWW wwwRequest = new WWW(GlobalData.URL, form);
		yield return wwwRequest;
		if (wwwRequest.error != null) {
			Debug.Log("create:(" + GlobalData.game_ss_type + ") :" + wwwRequest.error);
		} else if (wwwRequest.text.Length > 0) {
			string[] strArr = wwwRequest.text.Split(new char[] {','});
			if(strArr[0] == "ok") {
				if(_selTable != null) {
					_selTable.transform.FindChild("selection").gameObject.SetActive(false);
					_selTable = null;
					_btnLookTableGame.SetActive(false);
				}

				_idMyTable = int.Parse(strArr[1]);
				TableParams(false);
				_btnNewTable.SetActive(true);
				_btnNewTableTXT.text = "Отказаться";

				bCheckGame = true;
				_btnLookTableGame.SetActive(false);
				
				_mManager.requestGameID = GlobalData.game_ss_type;
				StartCoroutine(IsStartGame(GlobalData.game_ss_type, 0.5F));
			} else if(wwwRequest.text == "energy_low") {
				Debug.Log("create:" + wwwRequest.text);
			}
		}
		wwwRequest.Dispose();
	}
	IEnumerator SetScrollBar(float delay) {
		yield return new WaitForSeconds(delay);
	}
	/// <summary>
	/// Moves the highlight to the named row. The look button appears only when the player is not
	/// seated at a table. If several rows share the name, the last one ends up selected, and an
	/// unknown name changes nothing.
	/// </summary>
	public void SelectTable(string nameTable) {
		foreach (GameObject item in _items) {
			if(item.name == nameTable) {
				if(_selTable != null) {
					// сбрасываем предыдущий выбраный стол
					_selTable.transform.FindChild("selection").gameObject.SetActive(false);
				}

				_selTable = item;

				// включаем текущий стол
				_selTable.transform.FindChild("selection").gameObject.SetActive(true);

				// выводим кногу Играть
				if(_idMyTable == -1 && _selTable != null) {
					_btnLookTableGame.SetActive(true);
				}
			}
		}
	}

	// включает ховер детку, и запрашивает с сервера информацию о составе игроков на данном столе
	public void OnTableHover(string nameTable) {
		foreach (GameObject item in _items) {
			if(item.name == nameTable) {
				if(_selTable != null) {
					OnTableHoverOut();
				}

				_tableHover = item;

				// выводим детали стола
				_tableHover.transform.FindChild("iconEys").gameObject.SetActive(true);

				string[] sp = item.name.Split(new char[] {','});
				StartCoroutine(GetTableInfo(int.Parse(sp[1])));
			}
		}
	}

	// реагируем на нажатие кнопки "Играть" (там где было смза то стало это)
	public void OnTableLookGame() {
		// The third name field is the running game id, and 0 means the table has no game yet, so
		// watching is only attempted for a non-zero id.
		if(_idMyTable == -1 && _selTable != null) {
			string[] param = _selTable.name.Split(new char[] {','});
			int id = int.Parse(param[2]);

			if(id != 0) {
				StartCoroutine(InitGuest(id));
			} else {
				Debug.Log("idGame=0");
			}
		}
	}

	/// <summary>
	/// Unlike the other games calls, "api_2" here carries the numeric game type instead of "main".
	/// A non-empty reply becomes the guest data for RunGame, and the game id is stored in
	/// GlobalData.game_ss_idnt first.
	/// </summary>
	IEnumerator InitGuest(int idGame) {
		WWWForm form = new WWWForm();
		form.AddField("api", "games");
		form.AddField("api_2", GlobalData.game_ss_type);
		form.AddField("func", "init_guest");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("gid", idGame);

		WWW www = new WWW(GlobalData.URL, form);
		yield return www;
		if (www.error != null) {
			Debug.Log("init_guest:(" + idGame + ") :" + www.error);
		} else if (www.text.Length > 0) { 

			_mManager.requestGameID = GlobalData.game_ss_type;

			GlobalData.game_ss_idnt = idGame;
			RunGame(_mManager.requestGameID, www.text);
			Debug.Log("init_guest=" + www.text);
		} else {
			Debug.Log("init_guest=" + www.text);
		}
		www.Dispose();
	}


	IEnumerator GetTableInfo(int idTable) {
		WWWForm form = new WWWForm();
		form.AddField("api", "stols");
		form.AddField("func", "info");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("sid", idTable);

		WWW www = new WWW(GlobalData.URL, form);
		yield return www;
		if (www.error != null) {
			Debug.Log("stols info:(" + idTable + ") :" + www.error);
		}
		www.Dispose();
	}

	private void ClearAvaTexture(Transform ava) {
		UITexture tex = ava.GetComponent<UITexture>();
		tex.mainTexture = null;
		tex.MarkAsChanged();
	}

	public void OnTableHoverOut() {
		if(_tableHover != null) {
			_tableHover.transform.FindChild("iconEys").gameObject.SetActive(false);
			_tableHover = null;
		}
	}

	public void AddToGame() {
		// Needs both a selected row and a non-empty list. ClearTableList empties _items, so a
		// stale _selTable alone cannot trigger a join.
		if(_selTable == null || _items.Count == 0) return;

		AddToTable(_selTable.name);
	}

	/// <summary>
	/// If the player has no table, this joins the chosen one. If the player is seated and no switch
	/// is pending, it leaves the current table and joins the new one. Clicking the table the player
	/// already sits at does nothing.
	/// </summary>
	void AddToTable(string nameTable) {
		string[] param = nameTable.Split(new char[] {','});
		// Вводим в игру
		if(_idMyTable == -1) { // если пока не сидим за столом (Lock button)
			int idTable = int.Parse(param[1]);
			StartCoroutine(addToTable(idTable));
		} else if(_idMyTableWillbe == -1) { // если сидим за столом и нажали на очередной стол в списке
			int idTable = int.Parse(param[1]);
			if(idTable == _idMyTable) return; // нажали туже кнопку что и были
			
			StartCoroutine(ExitTableToNew(_idMyTable, idTable));
		}   // пока ожидаем выполнения команды на сервере - ливаем все вводные
	}

	/// <summary>
	/// On "ok", the table becomes the player's, polling starts and the new-table button turns into
	/// "Отказаться". Other replies leave the state unchanged.
	/// </summary>
	IEnumerator addToTable(int idTable) {
		if(_mManager == null) yield break;
		
		WWWForm form = new WWWForm();
		form.AddField("api", "stols");
		form.AddField("func", "add");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("sid", idTable);
		
		WWW www = new WWW(GlobalData.URL, form);
		yield return www;
		if (www.error != null) {
			Debug.Log("add=" + www.error);
		} else if (www.text == "ok") {
			_idMyTable = idTable;
			bCheckGame = true;
			
			_mManager.requestGameID = GlobalData.game_ss_type;
			StartCoroutine(IsStartGame(GlobalData.game_ss_type, 0.5F));
			
			_btnNewTable.SetActive(true);
			_btnNewTableTXT.text = "Отказаться";
			_btnLookTableGame.SetActive(false);
		} else if(www.text == "energy_low") {
			Debug.Log("add:" + www.text);
		}
	}
	
	/// <summary>
	/// On "ok", clearing bCheckGame ends IsStartGame at its next check, and the button goes back to
	/// "Создать стол". If a row is still selected, the look button reappears.
	/// </summary>
	IEnumerator ExitTable(int idTable) {
		if(_mManager == null) yield break;

		WWWForm form = new WWWForm();
		form.AddField("api", "stols");
		form.AddField("func", "exit");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("sid", idTable);
		
		WWW www = new WWW(GlobalData.URL, form);
		yield return www;
		if (www.error != null) {
			Debug.Log("exit=" + www.error);
		} else if (www.text == "ok") {
			_idMyTable = -1;
			bCheckGame = false;
			_btnNewTableTXT.text = "Создать стол";
			if(_idMyTable == -1 && _selTable != null) {
				_btnLookTableGame.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Sends two requests in sequence. The add request for the new table is built only after the
	/// server has answered "ok" to the exit from the old one.
	/// </summary>
	IEnumerator ExitTableToNew(int idTable, int idNewTable) {
		if(_mManager == null) yield break;
		
		WWWForm form = new WWWForm();
		form.AddField("api", "stols");
		form.AddField("func", "exit");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("sid", idTable);
		
		WWW www = new WWW(GlobalData.URL, form);
		yield return www;
		if (www.error != null) {
			Debug.Log("ExitTableToNew: exit=" + www.error);
		} else if (www.text == "ok") {
			// Polling for the old table stops before joining the new one. If the join fails, the
			// player is left at no table and the button returns to creating a table.
			bCheckGame = false;
			_idMyTable = -1;
			_btnNewTableTXT.text = "Создать стол";


			// пробуем вступить в IdNewTable
			WWWForm formNew = new WWWForm();
			formNew.AddField("api", "stols");
			formNew.AddField("func", "add");
			formNew.AddField("hash", _mManager.GetHash());
			formNew.AddField("sid", idNewTable);
			
			WWW wwwNew = new WWW(GlobalData.URL, formNew);
			yield return wwwNew;
			if (wwwNew.error != null) {
				Debug.Log("ExitTableToNew add=" + wwwNew.error);
			} else if (wwwNew.text == "ok") {
				_idMyTableWillbe = -1;
				_idMyTable = idNewTable;
				bCheckGame = true;

				_mManager.requestGameID = GlobalData.game_ss_type;
				StartCoroutine(IsStartGame(GlobalData.game_ss_type, 0.5F));
				
				_btnNewTableTXT.text = "Отказаться";
			}
		}
	}

	/// <summary>
	/// A null grid means the table page is not set up, so there is nothing to clear. _items is
	/// emptied at once, so name lookups find nothing even during the 0.2-second delay before the
	/// row objects are destroyed.
	/// </summary>
	void ClearTableList() {
		if(_tableGride == null) return; // страница таблиц закрыта, данных нет

		foreach (Transform ch in _tableGride.transform) {
			Destroy(ch.gameObject, 0.2F);
		}
		_items.Clear();
		_tableGride.Reposition();
		_tableScroll.ResetPosition();
	}

	IEnumerator PlayRandomGame() {
		// ждать столько и дергать получить статус от сервера о начале игры(проверять статус в сервере)
		
		if(_mManager == null) yield break;
		
		WWWForm form = new WWWForm();
		form.AddField("api", "games");
		form.AddField("api_2", "main");
		form.AddField("func", "games_go");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("tid", GlobalData.game_ss_type);
		form.AddField("cp", _numPlRandom);
		
		WWW wwwRequest = new WWW(GlobalData.URL, form);
		yield return wwwRequest;
		if (wwwRequest.error != null) {
			Debug.Log("games_go:(" + GlobalData.game_ss_type + ") :" + wwwRequest.error);
		} else {
			// "ok" means the player is queued, and IsStartGame then polls games_check every 0.5
			// seconds. Any other reply, "energy_low" included, cancels the search and brings back
			// the play button and panel.
			if(wwwRequest.text == "ok") {
				bCheckGame = true;
				_mManager.requestGameID = GlobalData.game_ss_type;
				
				StartCoroutine(IsStartGame(GlobalData.game_ss_type, 0.5F));
			} else {
				if(wwwRequest.text == "energy_low") {
					Debug.Log("games_go:" + wwwRequest.text);
				}
				bRunRandomGame = false;
				
				_btnPlayRandomGame.SetActive(true);
				panelTable.SetActive(true);
			}
		}
		wwwRequest.Dispose();
	}
	
	// проверка запуска игры
	IEnumerator IsStartGame(int id, float waitTime) {
		if(_mManager == null) yield break;
		
		while(bCheckGame) {
			yield return new WaitForSeconds(waitTime);
			
			WWWForm form = new WWWForm();
			form.AddField("api", "games");
			form.AddField("api_2", "main");
			form.AddField("func", "games_check");
			form.AddField("hash", _mManager.GetHash());
			form.AddField("tid", id);
			
			WWW wwwWait = new WWW(GlobalData.URL, form);
			yield return wwwWait;
			
			if (wwwWait.error != null) {
				Debug.Log("games_check Error: " + wwwWait.error);
				bCheckGame = false;
			} else if(wwwWait.text == "ok") {
				RunGame(id, string.Empty);
				
				bCheckGame = false;
			}
			
			wwwWait.Dispose();
			Debug.Log("IsStartGame");
		}
	}



	/// <summary>
	/// Uses the same type ids as OpenPreLoad. For example, 7 starts BackgammonShort and 13 starts
	/// Bridge. ClearPageInfo runs first, so the page state and all coroutines are gone before
	/// MainManager takes over. An id missing from the chain clears the page without starting a
	/// game. strGuestData is empty except when InitGuest passes the server's reply.
	/// </summary>
	void RunGame(int idType, string strGuestData) {
		ClearPageInfo();
		
		if(idType == 1) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.Chess, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 2) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.ChessGiveaway, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 3) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.Checkers, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 4) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.CheckersGiveaway, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 5) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.CheckersTwoSteps, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 17) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.Reversi, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 6) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.Corners, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 7) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.BackgammonShort, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 8) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.Backgammon, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 9) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.FoolClassic, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 10) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.FoolTransfer, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 18) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.Domino, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 11) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.Deberch, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 12) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.Belot, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 16) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.Mahjong, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 14) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.Thousand, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 20) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.Pineapple, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 19) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.Preference, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 15) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.King, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		} else if(idType == 13) {
			_mManager.PlayGame(GlobalData.GAME_TYPE.Bridge, 0F, strGuestData, BaseGame.ENTER_STATUS.Player);
		}
	}
}
