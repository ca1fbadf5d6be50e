/*
 * Provides the shared base for the card and board games: Awake finds the object tagged "GUI",
 * links its GameGuiBase back to this game and gathers the four "thinks" bubble transforms.
 * OnEnable and OnDisable hook and unhook the chat page's resize event, whose handler re-anchors
 * the two-player avatars and then calls the virtual ResizeScene. Concrete games override the empty
 * virtual hooks and call the protected helpers to push turn, pass and score updates to the GUI,
 * parse card names, and lay out cards, avatars and bubbles for two to four players.
 * GetPlayerPosOnCards and FullAvasPosOnly fill the shared _avaPos table that GetAvaPos reads back.
 * The RunAs methods only store a start state and an enter status for subclasses to read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Unity drives Awake, OnEnable, OnDisable and LateUpdate on this component; derived games plug in
/// by overriding the empty virtual methods below.
/// </summary>
public class BaseGame : MonoBehaviour {

	
	public Camera _camera;
	public Camera _camera2d;
	/// <summary>
	/// Awake overwrites this from GlobalData.showAs2D, but only when an object tagged MainManager
	/// exists; otherwise the inspector value stays.
	/// </summary>
	public bool _showAs2D = false;
	
	/// <summary>
	/// How the game was entered; RunAsRestore, RunAsHistory and RunAsGuest each set their own
	/// value.
	/// </summary>
	public enum ENTER_STATUS
	{
		No,
		Player,
		Guest,
		History,
		Restore
	};

	/// <summary>
	/// Starts as Player from this initializer and changes only through the RunAs methods.
	/// </summary>
	[HideInInspector]
	public ENTER_STATUS enterStatus = ENTER_STATUS.Player;

	/// <summary>
	/// Set to true only by RunAsGuest and not cleared anywhere in this class.
	/// </summary>
	[HideInInspector]
	public bool isGuest;
	/// <summary>
	/// Set to true only by RunAsHistory; RunAsGuest and RunAsRestore leave it as it was.
	/// </summary>
	[HideInInspector]
	public bool isPlayer;

	/// <summary>
	/// State string handed to the RunAs methods; it stays empty until one of them is called.
	/// </summary>
	[HideInInspector]
	public string _strStartState = String.Empty;
	/// <summary>
	/// Maps a seat number (1 to 4) to its on-screen slot, where slot 1 is the local player; five
	/// entries let seat numbers index directly, and index 0 is not written here.
	/// GetPlayerPosOnCards and FullAvasPosOnly fill it and GetAvaPos reads it.
	/// </summary>
	private int[] _avaPos = new int[5];

	/// <summary>
	/// Frame rate figure that LateUpdate refreshes; readings under 20 are filtered through timerFps
	/// instead of being taken at once.
	/// </summary>
	public float _fps							= 30.0f;
	/// <summary>
	/// -1 means no low-fps deadline is armed; otherwise it holds the Time.time deadline set by a
	/// frame that ran under 20 fps.
	/// </summary>
	private float timerFps						= -1.0f;

	/// <summary>
	/// The "GameGUI" child of the object tagged "GUI"; several methods look it up again when it is
	/// still null.
	/// </summary>
	private GameObject _gameGUI; 	// гуи игры
	/// <summary>
	/// Set together with _gameGUI, and given this game as its _currGame so the GUI can call back
	/// into it.
	/// </summary>
	public GameGuiBase _gGUI;			// скрипт гуи игры

	/// <summary>
	/// Shared vector values for this class and subclasses; as public fields they can be changed at
	/// run time, and a change is seen by every user.
	/// </summary>
	[HideInInspector]
	public Vector3 vOne							= new Vector3(1.0f, 1.0f, 1.0f);
	[HideInInspector]
	public Vector3 vYOne						= new Vector3(0.0f, 1.0f, 0.0f);
	[HideInInspector]
	public Vector3 vZero						= new Vector3(0.0f, 0.0f, 0.0f);
	[HideInInspector]
	public Vector3 vRotZ180						= new Vector3(0.0f, 0.0f, 180.0f);
	[HideInInspector]
	public Vector3 vRotZ360						= new Vector3(0.0f, 0.0f, 360.0f);

	/// <summary>
	/// Four bubble transforms; index i belongs to seat i+1 in FullAvasPosOnly and SetAvasPos, and
	/// those methods read indexes up to 3, so the array needs four entries.
	/// </summary>
	public Transform[] trThinks;
	/// <summary>
	/// True after OnResize has widened the two-player avatar anchors, so that the narrow-screen
	/// branch runs only to undo that widening.
	/// </summary>
	private bool _bResizeTwice = false;

	/// <summary>
	/// Pairs a position with a game object; Serializable lets Unity show it in the inspector.
	/// </summary>
	[Serializable]
	public struct InfoGameObject
	{
		public Vector3 pos;
		public GameObject go;
	}

	
	/// <summary>
	/// Runs before OnEnable, so the GUI link and the bubble array are ready before the first resize
	/// callback can arrive.
	/// </summary>
	void Awake()
	{	
		// The MainManager object only acts as a presence check; the flag itself is read from
		// GlobalData.
		GameObject go 			= GameObject.FindGameObjectWithTag("MainManager");
		if(go!=null)
		{
			_showAs2D 			= GlobalData.showAs2D;
		}
		go 						= GameObject.FindGameObjectWithTag("GUI");
		if(go!=null)
		{
			// The GUI object needs a child named GameGUI that carries a GameGuiBase; the code
			// dereferences both lookups without checking them.
			_gameGUI 			= go.transform.FindChild("GameGUI").gameObject;
			_gGUI 				= _gameGUI.GetComponent<GameGuiBase>();
			// The back-reference lets the GUI reach the game that is currently running.
			_gGUI._currGame 	= this;
		}
		else
			Debug.Log("can't find GUI: _gGUI._currGame=null");

		// Cached here and read again by SetAvasPos, which looks it up only when this is still
		// null.
		_panelGames = GameObject.FindGameObjectWithTag("panelGames");
		// Builds the array only if the inspector left it empty, so transforms assigned in the
		// inspector are kept.
		if(trThinks.Length==0 && _panelGames!=null)
		{
			trThinks 			= new Transform[] { _panelGames.transform.FindChild("thinks_1"),
												    _panelGames.transform.FindChild("thinks_2"),
												   	_panelGames.transform.FindChild("thinks_3"),
													_panelGames.transform.FindChild("thinks_4")
												  };
		}

		// A non-empty array needs at least four entries, each with a "txt" child, whose local
		// rotation is reset to zero.
		if(trThinks.Length!=0)
		{
			trThinks[0].FindChild("txt").localEulerAngles 	= vZero;
			trThinks[1].FindChild("txt").localEulerAngles 	= vZero;
			trThinks[2].FindChild("txt").localEulerAngles 	= vZero;
			trThinks[3].FindChild("txt").localEulerAngles 	= vZero;
		}
		// Clears the global 3D-click flag each time a game component wakes.
		GlobalData.game_3d_click 			= false;
	}
	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable means a disabled game gets no resize calls;
	/// DOTween.Clear then drops all tweens, including ones started by other objects.
	/// </summary>
	void	OnEnable()
	{
		ChatPage.OnResizeAction								+= OnResize;
		DOTween.Clear();
	}

	/// <summary>
	/// Unsubscribes first and clears tweens before DestroyData, so a subclass tears down its state
	/// after no further resize or tween callbacks can reach it.
	/// </summary>
	void OnDisable()
	{
		ChatPage.OnResizeAction								-= OnResize;
		DOTween.Clear();
		DestroyData();
	}

	/// <summary>
	/// Teardown hook; in this class it is called only from OnDisable.
	/// </summary>
	protected virtual void DestroyData()
	{
	}

	/// <summary>
	/// Of the empty virtual hooks, this class calls only DestroyData, ResizeScene and
	/// GameLateUpdate itself; the rest, including this one, are entry points that outside code
	/// calls on the concrete game.
	/// </summary>
	public virtual void StartGame()
	{
	}

	public virtual void ClearGameDataEndExit(bool bGoToMenu)
	{
	}

	/// <summary>
	/// Called from LateUpdate each frame, unless NguiInput.inputGUI is true.
	/// </summary>
	public virtual void GameLateUpdate()
	{
	}

	/// <summary>
	/// Returns 0 unless a subclass overrides it.
	/// </summary>
	public virtual int GetNumPlsyer()
	{
		return 0;
	}

	/// <summary>
	/// Called at the end of OnResize, after the avatar anchors have been adjusted.
	/// </summary>
	public virtual void ResizeScene()
	{
	}

	public virtual void EndGame()
	{
	}

	public virtual void ReSetCards()
	{
	}
	public virtual void CanselReSetCards()
	{
	}
	public virtual void Change7()
	{
	}
	public virtual void CanselChange7()
	{
	}

	/// <summary>
	/// If Awake did not find the GUI, this retries the lookup and links it. It then switches the
	/// two anchors under avaPoses/2 by screen width. For example, a width of 1200 in a two-player
	/// game sets the anchors to 0.2 and 0.8 and arms _bResizeTwice; a later width of 800 restores
	/// 0.07 and 0.85 and disarms it. A width of exactly 1000 matches neither branch and leaves the
	/// anchors alone.
	/// </summary>
	private void OnResize()
	{
		if(_gameGUI==null)
		{
			GameObject go 				= GameObject.FindGameObjectWithTag("GUI");
			if(go!=null)
			{
				_gameGUI 				= go.transform.FindChild("GameGUI").gameObject;
				_gGUI 					= _gameGUI.GetComponent<GameGuiBase>();
				_gGUI._currGame 		= this;
			}
		}
		// Needs an object tagged "UI Root" with avaPoses/2/1 and avaPoses/2/2, each carrying a
		// UISprite; none of these lookups is null-checked.
		if(GlobalData.game_numPls==2 && Screen.width>1000)
		{
			GameObject go				= GameObject.FindGameObjectWithTag("UI Root");
			Transform trsParent			= go.transform.FindChild("avaPoses");
			Transform tr				= trsParent.FindChild("2");
			Transform tr2				= tr.FindChild("1");
			// NGUI's AnchorPoint.Set takes a relative value and an absolute offset, so this pins
			// the left edge at 20% of the target with no pixel offset.
			tr2.GetComponent<UISprite>().leftAnchor.Set(0.2f, 0);
			tr2							= tr.FindChild("2");
			tr2.GetComponent<UISprite>().leftAnchor.Set(0.8f, 0);
			_bResizeTwice				= true;
		}
		else if(_bResizeTwice && Screen.width<1000)
		{
			GameObject go				= GameObject.FindGameObjectWithTag("UI Root");
			Transform trsParent			= go.transform.FindChild("avaPoses");
			Transform tr				= trsParent.FindChild("2");
			Transform tr2				= tr.FindChild("1");
			tr2.GetComponent<UISprite>().leftAnchor.Set(0.07f, 0);
			tr2							= tr.FindChild("2");
			tr2.GetComponent<UISprite>().leftAnchor.Set(0.85f, 0);
			_bResizeTwice				= false;
		}
		// Runs on every resize, whichever branch ran above, including neither.
		ResizeScene();
	}

	/// <summary>
	/// A player number of 0 counts as "no player" and is dropped, as is any call made while no GUI
	/// is linked.
	/// </summary>
	public void SendNextPlToGUI(int nextPl)
	{
		if(nextPl==0 || _gGUI==null)
			return;
		_gGUI.SetActivePlayer(nextPl);
	}

	/// <summary>
	/// Forwards the array as given, with no check on null or length.
	/// </summary>
	public void SendNextPlsGui(int[] pls)
	{
		if(_gGUI==null)
			return;
		_gGUI.SetActivePlayer(pls);
	}

	/// <summary>
	/// Does nothing while no GUI is linked.
	/// </summary>
	protected void SetAvaGreen(int pl)
	{
		if(_gGUI==null)
			return;
		_gGUI.SetAvaGreen(pl);
	}

	/// <summary>
	/// Re-resolves _gameGUI but not _gGUI, so if the GUI link was never made, the text is dropped
	/// without a log; showCounts defaults to true.
	/// </summary>
	protected void SendToGuiChet(string str, bool showCounts=true)
	{
		if(_gameGUI==null)
		{
			GameObject go = GameObject.FindGameObjectWithTag("GUI");
			if(go!=null)
			{
				_gameGUI 		= go.transform.FindChild("GameGUI").gameObject;
			}
		}
		if(_gameGUI==null)
		{
			Debug.Log("SendToGuiChet : _gameGUI == null");
			return;
		}

		// The score text reaches the GUI only through _gGUI.
		if(_gGUI!=null)
			_gGUI.SetCountOfGame(str, showCounts);
	}

	/// <summary>
	/// Forwards the number of the player who passed; does nothing while no GUI is linked.
	/// </summary>
	public void SendToGuiPass(int currPl)
	{
		if(_gGUI==null)
			return;
		_gGUI.propuskHoda(currPl);
	}
	
	/// <summary>
	/// FindGameObjectWithTag finds only active objects, so once the preloader has been hidden,
	/// later calls find nothing and return.
	/// </summary>
	protected void HidePreloader()
	{
		GameObject go 		= GameObject.FindGameObjectWithTag("panelPreloader");
		if(go!=null)
		{
			go.SetActive(false);
		}
	}

	/// <summary>
	/// Empty text, "n_a" and "ok" are logged and map to NoType. Any other text goes to Enum.Parse,
	/// which is case-sensitive: "h_q" gives CARD.h_q, an unknown name throws ArgumentException, and
	/// a numeric string such as "5" is accepted as that value. A null string throws on the Length
	/// check.
	/// </summary>
	protected GlobalData.CARD ParseCard(string strCard)
	{
		if(strCard.Length==0 || strCard=="n_a" || strCard=="ok")
		{
			Debug.Log("!!!parseCard: strCard ="+strCard);
			return GlobalData.CARD.NoType;
		}
		GlobalData.CARD card	= (GlobalData.CARD)Enum.Parse(typeof(GlobalData.CARD), strCard);
		return card;
	}

	/// <summary>
	/// Drops the suit and keeps the rank: the s_, c_, d_ and h_ forms of a card all map to the same
	/// value. For example, d_10 gives _10 and c_a gives Ase.
	/// </summary>
	protected GlobalData.CARD_SIMPLE ParseCardSimple(GlobalData.CARD cardType)
	{
		GlobalData.CARD_SIMPLE carSimple = GlobalData.CARD_SIMPLE.No;

		if(cardType==GlobalData.CARD.s_2 || cardType==GlobalData.CARD.c_2 || cardType==GlobalData.CARD.d_2 || cardType==GlobalData.CARD.h_2 )
			carSimple = GlobalData.CARD_SIMPLE._2;
		else if(cardType==GlobalData.CARD.s_3 || cardType==GlobalData.CARD.c_3 || cardType==GlobalData.CARD.d_3 || cardType==GlobalData.CARD.h_3 )
			carSimple = GlobalData.CARD_SIMPLE._3;
		else if(cardType==GlobalData.CARD.s_4 || cardType==GlobalData.CARD.c_4 || cardType==GlobalData.CARD.d_4 || cardType==GlobalData.CARD.h_4 )
			carSimple = GlobalData.CARD_SIMPLE._4;
		else if(cardType==GlobalData.CARD.s_5 || cardType==GlobalData.CARD.c_5 || cardType==GlobalData.CARD.d_5 || cardType==GlobalData.CARD.h_5 )
			carSimple = GlobalData.CARD_SIMPLE._5;
		else if(cardType==GlobalData.CARD.s_6 || cardType==GlobalData.CARD.c_6 || cardType==GlobalData.CARD.d_6 || cardType==GlobalData.CARD.h_6 )
			carSimple = GlobalData.CARD_SIMPLE._6;
		else if(cardType==GlobalData.CARD.s_7 || cardType==GlobalData.CARD.c_7 || cardType==GlobalData.CARD.d_7 || cardType==GlobalData.CARD.h_7 )
			carSimple = GlobalData.CARD_SIMPLE._7;
		else if(cardType==GlobalData.CARD.s_8 || cardType==GlobalData.CARD.c_8 || cardType==GlobalData.CARD.d_8 || cardType==GlobalData.CARD.h_8 )
			carSimple = GlobalData.CARD_SIMPLE._8;
		else if(cardType==GlobalData.CARD.s_9 || cardType==GlobalData.CARD.c_9 || cardType==GlobalData.CARD.d_9 || cardType==GlobalData.CARD.h_9 )
			carSimple = GlobalData.CARD_SIMPLE._9;
		else if(cardType==GlobalData.CARD.s_10 || cardType==GlobalData.CARD.c_10 || cardType==GlobalData.CARD.d_10 || cardType==GlobalData.CARD.h_10 )
			carSimple = GlobalData.CARD_SIMPLE._10;
		else if(cardType==GlobalData.CARD.s_j || cardType==GlobalData.CARD.c_j || cardType==GlobalData.CARD.d_j || cardType==GlobalData.CARD.h_j )
			carSimple = GlobalData.CARD_SIMPLE.Jack;
		else if(cardType==GlobalData.CARD.s_q || cardType==GlobalData.CARD.c_q || cardType==GlobalData.CARD.d_q || cardType==GlobalData.CARD.h_q )
			carSimple = GlobalData.CARD_SIMPLE.Queen;
		else if(cardType==GlobalData.CARD.s_k || cardType==GlobalData.CARD.c_k || cardType==GlobalData.CARD.d_k || cardType==GlobalData.CARD.h_k )
			carSimple = GlobalData.CARD_SIMPLE.King;
		else if(cardType==GlobalData.CARD.s_a || cardType==GlobalData.CARD.c_a || cardType==GlobalData.CARD.d_a || cardType==GlobalData.CARD.h_a )
			carSimple = GlobalData.CARD_SIMPLE.Ase;
		
		// NoType, or any value outside the listed cards, falls through to No and is logged as an
		// error.
		if(carSimple == GlobalData.CARD_SIMPLE.No)
			Debug.Log("error: cardType="+cardType.ToString());
		
		return carSimple;
	}

	/// <summary>
	/// The coroutine runs on this component, so deactivating this game object stops the fade
	/// wherever it is.
	/// </summary>
	public void FadeTo(GameObject go, float aValue, float aTime)
	{
		StartCoroutine(fadeTo(go, aValue, aTime));
	}

	/// <summary>
	/// The renderer needs a material with a "_TintColor" property. Reading .material gives the
	/// renderer its own material instance, so the sharedMaterial writes that follow change that
	/// instance. t advances by deltaTime/aTime: with aTime 0.5 at 50 fps, each frame adds 0.04, so
	/// the fade takes about 25 frames. With aTime 0, only the t = 0 frame runs, so alpha stays at
	/// its start value.
	/// </summary>
	private IEnumerator fadeTo(GameObject go, float aValue, float aTime)
        {
                Color color = go.GetComponent<Renderer>().material.GetColor("_TintColor");
                float alpha = color.a;
                for (float t = 0.0f; t < 1.0f; t += Time.deltaTime / aTime)
                {
                        Color newColor = new Color(color.r, color.g, color.b, Mathf.Lerp(alpha, aValue, t));
                        go.GetComponent<Renderer>().sharedMaterial.SetColor("_TintColor", newColor);
                        yield return null;
                }
        }

	/// <summary>
	/// Matches by exact, case-sensitive name against files a to h on rows 0 and 7. For example,
	/// "c7" gives true, while "c6" and "i0" give false.
	/// </summary>
	public bool IsLastCell(Cell cell)
	{
		bool bLast = false;
		if(cell.name=="a0" || cell.name=="b0" || cell.name=="c0" || cell.name=="d0" || cell.name=="e0" || cell.name=="f0" || cell.name=="g0" || cell.name=="h0")
			bLast = true;
		else if(cell.name=="a7" || cell.name=="b7" || cell.name=="c7" || cell.name=="d7" || cell.name=="e7" || cell.name=="f7" || cell.name=="g7" || cell.name=="h7")
			bLast = true;
		return bLast;
	}

	/// <summary>
	/// As a struct holding a List, a copy shares the same cells list; only the constructor creates
	/// that list, so default(hint) has cells set to null.
	/// </summary>
	[Serializable]
	public struct hint											// подсказка возможного движения фигуры
	{
		public int _x;											// x,y - координаты, откуда ходить
		public int _y;											
		public List<Cell> cells;								// клетки, куда ходить
		public bool select;										// выбраны? если так - то все
		public hint(int x, int y)
		{
			_x = x; _y = y;
			cells = new List<Cell>();
			select = false;
		}
	};

	/// <summary>
	/// Value type with list fields: copies share the same lists, and a default instance has null
	/// lists, so IsEmpty on it throws.
	/// </summary>
	[Serializable]
	public struct MovingParams									// описание хода
	{
		public int id;											// кто ходит
		public Shape shDamka;									// дамка (если в дамки вошел конь)
		public Cell damkaPlace;									// место, где стояла дамка
		public List<Cell> doSteps;								// клетки, куда ходить - цепочка
		public List<Shape> killFigure;							// фигуры, которые побиты
		
		public MovingParams(int ident)
		{
			id 		= ident;
			shDamka	= null;
			damkaPlace = null;
			doSteps = new List<Cell>();
			killFigure = new List<Shape>();
		}
		
		/// <summary>
		/// Looks only at doSteps, so a move with captures listed but no steps still counts as
		/// empty.
		/// </summary>
		public bool IsEmpty()
		{
			if(doSteps.Count==0)
				return true;
			return false;
		}

		/// <summary>
		/// Adds to mParam's lists rather than replacing them, so they must already exist.
		/// damkaPlace is not copied.
		/// </summary>
		public void CopyTo(ref MovingParams mParam)
		{
			// The Cell and Shape references are added as they are, not cloned, and calling this
			// twice on the same target adds each entry twice.
			mParam.id				= this.id;
			mParam.shDamka			= this.shDamka;
			foreach (Cell cl in this.doSteps)
				mParam.doSteps.Add(cl);
			foreach (Shape sh in this.killFigure)
				mParam.killFigure.Add(sh);
		}
	};

	/// <summary>
	/// Copies the given list into a new one, so later adds or removes on the caller's list do not
	/// show here; the Shape objects themselves are shared, and a null list throws in the loop.
	/// </summary>
	[Serializable]
	public struct ComboShape									// возможные комбинации
	{
		public int posPl;
		public List<Shape> chips;
		
		public ComboShape(List<Shape> array, int numPl)
		{
			chips = new List<Shape>();
			foreach (Shape item in array)
			{
				chips.Add(item);
			}
			posPl = numPl;
		}
	};

	/// <summary>
	/// Keeps the caller's array reference, so changes to its elements show up here; type starts at
	/// 0 and bShow at false.
	/// </summary>
	[Serializable]
	public struct Combo						// комбинации на карровых картах
	{
		public bool			bShow;			// показывается сейчас на кдоде?
		public int			posPl;			// какого игрока
		public int			type;			// тип: дурка, варяг...
		public GlobalData.CARD[]	cardType;		// какие карты
		
		public Combo(ref GlobalData.CARD[] cTypes, int numPl)
		{
			bShow = false;
			cardType = cTypes;
			posPl = numPl;
			type = 0;
		}
	};

	public enum WhoFistStep
	{
		NoCards,		// еще нет
		Me,				// я первый пошел
		NoMe,			// не я пошел
		OnAttack		// кто-то первый атакует
	};


	// центр, база
	// кучка карт в центре, откуда будут игроки брать
	// или карты, если они пас первый закончил не все карты игроку раздать
	public enum FindFrom
	{
		No,
		Player_01,
		Player_02,
		Player_03,
		Player_04,
		Center,
		Koloda,
		Clear,			// просто все дожны исчезнуть
		LastStake,		// исчезают только ставки, карты игроков остаются
		/// <summary>
		/// Each alias shares the value of the name it points to, so a switch cannot list an alias
		/// and its target as separate cases, and ToString on such a value may return any of its
		/// names.
		/// </summary>
		MyPl = Player_01, rPl = Player_02, pPl = Player_03, pl4 = Player_04,
		Pl01 = Player_01, Pl02 = Player_02, Pl03 = Player_03, Pl04 = Player_04,
		CardPoint = Center, ClearPoint = Clear, Pl01Point = Player_01, Pl02Point = Player_02, Pl03Point = Player_03, Pl04Point = Player_04
	};

	/// <summary>
	/// Places a player's card holder tr by seat pos relative to the local seat myPos, for two to
	/// four players. The slot is ((pos - myPos + numPls) % numPls) + 1; for example, numPls 4,
	/// myPos 2, pos 1 gives slot 4. Slot 1, the local player, sits at the front at full scale with
	/// no rotation, and other slots are scaled to 0.7 and turned about Y. tr needs an "all" child
	/// and children named by number up to each loop's bound. Unmatched combinations leave tr and
	/// _avaPos untouched.
	/// </summary>
	protected void GetPlayerPosOnCards(Transform tr, int pos, int myPos, int numPls)
	{
		// номера позиций ведем от 1 до 4
		
		if(numPls==4 && myPos==1)
		{
			// Local seat: full-scale front place, with cards "1" to "10" moved to depth 7.
			if(pos==1)
			{										// место относительно меня
				tr.position = new Vector3(694.24f, 123.0f, -932.22f);
				tr.eulerAngles = Vector3.zero;
				tr.FindChild("all").localScale = Vector3.one;
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 7.0f);
				}
				// Records the seat's slot so GetAvaPos can return it later.
				_avaPos[1] = 1;
			}
			else if(pos==2)
			{
				tr.position = new Vector3(677.78f, 123.0f, -910.1f);
				tr.eulerAngles = new Vector3(0.0f, 151.5f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				// This one branch walks cards "1" to "13"; the other four-player branches walk "1"
				// to "10".
				for(int i=1; i<14; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 5.0f);
				}
				_avaPos[2] = 2;
			}
			else if(pos==3)
			{
				tr.position = new Vector3(693.42f, 123.0f, -905.7f);
				tr.eulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 3.0f);
				}
				_avaPos[3] = 3;
			}
			else if(pos==4)
			{
				tr.position = new Vector3(707.6f, 123.0f, -910.1f);
				tr.eulerAngles = new Vector3(0.0f, -145.8f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 5.0f);
				}
				_avaPos[4] = 4;
			}
		}
		else if(numPls==4 && myPos==2)
		{
			if(pos==2)
			{										// место относительно меня
				tr.position = new Vector3(694.24f, 123.0f, -932.22f);
				tr.eulerAngles = Vector3.zero;
				tr.FindChild("all").localScale = Vector3.one;
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 7.0f);
				}
				_avaPos[2] = 1;
			}
			else if(pos==3)
			{
				tr.position = new Vector3(677.78f, 123.0f, -910.1f);
				tr.eulerAngles = new Vector3(0.0f, 155.0f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 5.0f);
				}
				_avaPos[3] = 2;
			}
			else if(pos==4)
			{
				tr.position = new Vector3(693.42f, 123.0f, -905.7f);
				tr.eulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 3.0f);
				}
				_avaPos[4] = 3;
			}
			else if(pos==1)
			{
				tr.position = new Vector3(707.6f, 123.0f, -910.1f);
				tr.eulerAngles = new Vector3(0.0f, -145.8f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 5.0f);
				}
				_avaPos[1] = 4;
			}
		}
		else if(numPls==4 && myPos==3)
		{
			if(pos==3)
			{										// место относительно меня
				tr.position = new Vector3(694.24f, 123.0f, -932.22f);
				tr.eulerAngles = Vector3.zero;
				tr.FindChild("all").localScale = Vector3.one;
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 7.0f);
				}
				_avaPos[3] = 1;
			}
			else if(pos==4)
			{
				tr.position = new Vector3(677.78f, 123.0f, -910.1f);
				tr.eulerAngles = new Vector3(0.0f, 155.0f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 5.0f);
				}
				_avaPos[4] = 2;
			}
			else if(pos==1)
			{
				tr.position = new Vector3(693.42f, 123.0f, -905.7f);
				tr.eulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 3.0f);
				}
				_avaPos[1] = 3;
			}
			else if(pos==2)
			{
				tr.position = new Vector3(707.6f, 123.0f, -910.1f);
				tr.eulerAngles = new Vector3(0.0f, -145.8f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 5.0f);
				}
				_avaPos[2] = 4;
			}
		}
		else if(numPls==4 && myPos==4)
		{
			if(pos==4)
			{										// место относительно меня
				tr.position = new Vector3(694.24f, 123.0f, -932.22f);
				tr.eulerAngles = Vector3.zero;
				tr.FindChild("all").localScale = Vector3.one;
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 7.0f);
				}
				_avaPos[4] = 1;
			}
			else if(pos==1)
			{										// место относительно меня
				tr.position = new Vector3(677.78f, 123.0f, -910.1f);
				tr.eulerAngles = new Vector3(0.0f, 151.5f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 5.0f);
				}
				_avaPos[1] = 2;
			}
			else if(pos==2)
			{
				tr.position = new Vector3(693.42f, 123.0f, -905.7f);
				tr.eulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 3.0f);
				}
				// Here pos is 2, so this writes the same entry as a literal index would; the same
				// holds for the next branch.
				_avaPos[pos] = 3;
			}
			else if(pos==3)
			{
				tr.position = new Vector3(707.6f, 123.0f, -910.1f);
				tr.eulerAngles = new Vector3(0.0f, -145.8f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 5.0f);
				}
				_avaPos[pos] = 4;
			}
		}
		
		// A fresh if rather than else-if: numPls can equal only one of 2, 3 and 4, so at most one
		// block in this method runs.
		if(numPls==3 && myPos==1)
		{
			if(pos==1)
			{										// место относительно меня
				tr.position = new Vector3(694.24f, 123.0f, -932.22f);
				tr.eulerAngles = Vector3.zero;
				tr.FindChild("all").localScale = Vector3.one;
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				// Three-player branches walk cards "1" to "12" and use only the front place and
				// the two side places.
				for(int i=1; i<13; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 7.0f);
				}
				_avaPos[pos] = 1;
			}
			else if(pos==2)
			{
				tr.position = new Vector3(677.78f, 123.0f, -910.1f);
				tr.eulerAngles = new Vector3(0.0f, 154.0f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<13; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 5.0f);
				}
				_avaPos[pos] = 2;
			}
			else if(pos==3)
			{
				tr.position = new Vector3(707.6f, 123.0f, -910.1f);
				tr.eulerAngles = new Vector3(0.0f, -154.0f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<13; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 5.0f);
				}
				_avaPos[pos] = 3;
			}
		}
		else if(numPls==3 && myPos==2)
		{
			if(pos==2)
			{										// место относительно меня
				tr.position = new Vector3(694.24f, 123.0f, -932.22f);
				tr.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
				tr.FindChild("all").localScale = Vector3.one;
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<13; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 7.0f);
				}
				_avaPos[pos] = 1;
			}
			else if(pos==3)
			{
				tr.position = new Vector3(677.78f, 123.0f, -910.1f);
				tr.eulerAngles = new Vector3(0.0f, 150.0f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<13; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 5.0f);
				}
				_avaPos[pos] = 2;
			}
			else if(pos==1)
			{
				tr.position = new Vector3(707.6f, 123.0f, -910.1f);
				tr.eulerAngles = new Vector3(0.0f, -147.0f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<13; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 5.0f);
				}
				_avaPos[pos] = 3;
			}
		}
		else if(numPls==3 && myPos==3)
		{
			if(pos==3)
			{										// место относительно меня
				tr.position = new Vector3(694.24f, 123.0f, -932.22f);
				tr.eulerAngles = Vector3.zero;
				tr.FindChild("all").localScale = Vector3.one;
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<13; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 7.0f);
				}
				_avaPos[pos] = 1;
			}
			else if(pos==1)
			{
				tr.position = new Vector3(677.78f, 123.0f, -910.1f);
				tr.eulerAngles = new Vector3(0.0f, 154.0f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<13; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 5.0f);
				}
				_avaPos[pos] = 2;
			}
			else if(pos==2)
			{
				tr.position = new Vector3(707.6f, 123.0f, -910.1f);
				tr.eulerAngles = new Vector3(0.0f, -154.0f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<13; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 5.0f);
				}
				_avaPos[pos] = 3;
			}
		}
		
		// In two-player games the opponent takes the far place turned 180 degrees, with cards "1"
		// to "10" at depth 3, while the local seat walks "1" to "12".
		if(numPls==2 && myPos==1)
		{
			if(pos==1)
			{										// место относительно меня
				tr.position = new Vector3(694.24f, 123.0f, -932.22f);
				tr.eulerAngles = Vector3.zero;
				tr.FindChild("all").localScale = Vector3.one;
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<13; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 7.0f);
				}
				_avaPos[pos] = 1;
			}
			else if(pos==2)
			{
				tr.position = new Vector3(693.42f, 123.0f, -905.7f);
				tr.eulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 3.0f);
				}
				_avaPos[pos] = 2;
			}
		}
		else if(numPls==2 && myPos==2)
		{
			if(pos==2)
			{										// место относительно меня
				tr.position = new Vector3(694.24f, 123.0f, -932.22f);
				tr.eulerAngles = Vector3.zero;
				tr.FindChild("all").localScale = Vector3.one;
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<13; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 7.0f);
				}
				_avaPos[pos] = 1;
			}
			else if(pos==1)
			{
				tr.position = new Vector3(693.42f, 123.0f, -905.7f);
				tr.eulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
				tr.FindChild("all").localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tr.FindChild("all").localEulerAngles = Vector3.zero;
				for(int i=1; i<11; i++)
				{
					Transform trChild = tr.FindChild(i.ToString());
					trChild.localPosition = new Vector3(trChild.localPosition.x, 0.0f, 3.0f);
				}
				_avaPos[pos] = 2;
			}
		}
	}

	/// <summary>
	/// The argument is used as a seat index. An index of 5 or more is logged and gives 1, a
	/// negative one throws, and a seat not yet placed gives 0, the array default; for example,
	/// GetAvaPos(3) before any layout call returns 0.
	/// </summary>
	protected int GetAvaPos(int myPos)
	{
		if(myPos >= _avaPos.Length)
		{
			Debug.Log("GetAvaPos: myPos="+myPos+" > _avaPos.Length="+_avaPos.Length);
			return 1;
		}
		return _avaPos[myPos];
	}

	/// <summary>
	/// Moves seat pos's bubble trThinks[pos-1] under the GUI avatar of its slot. In this method
	/// trAva_01 is slot 1; in four-player games slot 2 is trAva_03, slot 3 is trAva_02 and slot 4
	/// is trAva_04, while three-player games use trAva_03 and trAva_04 for slots 2 and 3. _gGUI
	/// must be linked.
	/// </summary>
	protected void FullAvasPosOnly(int pos, int myPos, int numPls)
	{
		// The two-player branches move bubbles but, unlike the others, do not write _avaPos.
		if(numPls==2 && myPos==1)
		{
			if(pos==1)
			{
			  trThinks[0].parent 		= _gGUI.trAva_01;
			  trThinks[0].localPosition	= new Vector3(0, 250.0f, 0);
			  trThinks[0].localEulerAngles	= vOne;
			}
			else if(pos==2)
			{
			  trThinks[1].parent 		= _gGUI.trAva_02;
			  trThinks[1].localPosition	= new Vector3(0, -125.0f, 0);
			  // A bubble on the opposite avatar sits below it, at -125, and is turned 180 degrees
			  // about Z; one on the local avatar sits above it.
			  trThinks[1].localEulerAngles	= new Vector3(0.0f, 0.0f, 180.0f);
			}
		}
		else if(numPls==2 && myPos==2)
		{
			if(pos==1)
			{
			  trThinks[0].parent 		= _gGUI.trAva_02;
			  trThinks[0].localPosition	= new Vector3(0, -125.0f, 0);
			  trThinks[0].localEulerAngles	= new Vector3(0.0f, 0.0f, 180.0f);
			}
			else if(pos==2)
			{
			  trThinks[1].parent 		= _gGUI.trAva_01;
			  trThinks[1].localPosition	= new Vector3(0, 250.0f, 0);
			  trThinks[1].localEulerAngles	= vOne;
			}
		}
		else if(numPls==3 && myPos==1)
		{
			// Example: numPls 3, myPos 1, pos 3 gives slot 3, so trThinks[2] goes under trAva_04
			// at (-49, -112), turned 150 degrees.
			if(pos==1)
			{
				_avaPos[pos]				= 1;
				trThinks[0].parent 			= _gGUI.trAva_01;
				trThinks[0].localPosition	= new Vector3(0, 223.0f, 0);
				trThinks[0].localEulerAngles= vOne;
			}
			else if(pos==2)
			{
				_avaPos[pos]				= 2;
				trThinks[1].parent 			= _gGUI.trAva_03;
				trThinks[1].localPosition	= new Vector3(62.0f, -112.0f, 0);
				trThinks[1].localEulerAngles= new Vector3(0.0f, 0.0f, -150.0f);
			}
			else if(pos==3)
			{
				_avaPos[pos]				= 3;
				trThinks[2].parent 			= _gGUI.trAva_04;
				trThinks[2].localPosition	= new Vector3(-49.0f, -112.0f, 0);
				trThinks[2].localEulerAngles= new Vector3(0.0f, 0.0f, 150.0f);
			}
		}
		else if(numPls==3 && myPos==2)
		{
			if(pos==2)
			{
				_avaPos[pos]				= 1;
				trThinks[1].parent 			= _gGUI.trAva_01;
				trThinks[1].localPosition	= new Vector3(0, 223.0f, 0);
				trThinks[1].localEulerAngles= vOne;
			}
			else if(pos==3)
			{
				_avaPos[pos]				= 2;
				trThinks[2].parent 			= _gGUI.trAva_03;
				trThinks[2].localPosition	= new Vector3(62.0f, -112.0f, 0);
				trThinks[2].localEulerAngles= new Vector3(0.0f, 0.0f, -150.0f);
			}
			else if(pos==1)
			{
				_avaPos[pos]				= 3;
				trThinks[0].parent 			= _gGUI.trAva_04;
				trThinks[0].localPosition	= new Vector3(-49.0f, -112.0f, 0);
				trThinks[0].localEulerAngles= new Vector3(0.0f, 0.0f, 150.0f);
			}
		}
		else if(numPls==3 && myPos==3)
		{
			if(pos==1)
			{
				_avaPos[pos]				= 2;
				trThinks[0].parent 			= _gGUI.trAva_03;
				trThinks[0].localPosition	= new Vector3(62.0f, -112.0f, 0);
				trThinks[0].localEulerAngles= new Vector3(0.0f, 0.0f, -150.0f);
			}
			else if(pos==2)
			{
				_avaPos[pos]				= 3;
				trThinks[1].parent 			= _gGUI.trAva_04;
				trThinks[1].localPosition	= new Vector3(-49.0f, -112.0f, 0);
				trThinks[1].localEulerAngles= new Vector3(0.0f, 0.0f, 150.0f);
			}
			else if(pos==3)
			{
				_avaPos[pos]				= 1;
				trThinks[2].parent 			= _gGUI.trAva_01;
				trThinks[2].localPosition	= new Vector3(0, 223.0f, 0);
				trThinks[2].localEulerAngles= vOne;
			}
		}
		else if(numPls==4 && myPos==1)
		{
			if(pos==1)
			{
				_avaPos[1]					= 1;
				trThinks[0].parent 			= _gGUI.trAva_01;
				trThinks[0].localPosition	= new Vector3(0, 223.0f, 0);
				trThinks[0].localEulerAngles= vOne;
			}
			else if(pos==2)
			{
				_avaPos[2]					= 2;
				trThinks[1].parent 			= _gGUI.trAva_03;
				trThinks[1].localPosition	= new Vector3(62.0f, -112.0f, 0);
				trThinks[1].localEulerAngles= new Vector3(0.0f, 0.0f, -150.0f);
			}
			else if(pos==3)
			{
				_avaPos[3]					= 3;
				trThinks[2].parent 			= _gGUI.trAva_02;
				trThinks[2].localPosition	= new Vector3(0, -125.0f, 0);
				trThinks[2].localEulerAngles= new Vector3(0.0f, 0.0f, 180.0f);
			}
			else if(pos==4)
			{
				_avaPos[4]					= 4;
				trThinks[3].parent 			= _gGUI.trAva_04;
				trThinks[3].localPosition	= new Vector3(-49.0f, -112.0f, 0);
				trThinks[3].localEulerAngles= new Vector3(0.0f, 0.0f, 150.0f);
			}
		}
		else if(numPls==4 && myPos==2)
		{
			if(pos==2)
			{
				_avaPos[2]					= 1;
				trThinks[1].parent 			= _gGUI.trAva_01;
				trThinks[1].localPosition	= new Vector3(0, 223.0f, 0);
				trThinks[1].localEulerAngles= vOne;
			}
			else if(pos==3)
			{
				_avaPos[3]					= 2;
				trThinks[2].parent 			= _gGUI.trAva_03;
				trThinks[2].localPosition	= new Vector3(62.0f, -112.0f, 0);
				trThinks[2].localEulerAngles= new Vector3(0.0f, 0.0f, -150.0f);
			}
			else if(pos==4)
			{
				_avaPos[4]					= 3;
				trThinks[3].parent 			= _gGUI.trAva_02;
				trThinks[3].localPosition	= new Vector3(0, -125.0f, 0);
				trThinks[3].localEulerAngles= new Vector3(0.0f, 0.0f, 180.0f);
			}
			else if(pos==1)
			{
				_avaPos[1]					= 4;
				trThinks[0].parent 			= _gGUI.trAva_04;
				trThinks[0].localPosition	= new Vector3(-49.0f, -112.0f, 0);
				trThinks[0].localEulerAngles= new Vector3(0.0f, 0.0f, 150.0f);
			}
		}
		else if(numPls==4 && myPos==3)
		{
			if(pos==3)
			{
				_avaPos[3]					= 1;
				trThinks[2].parent 			= _gGUI.trAva_01;
				trThinks[2].localPosition	= new Vector3(0, 223.0f, 0);
				trThinks[2].localEulerAngles= vOne;
			}
			else if(pos==4)
			{
				_avaPos[4]					= 2;
				trThinks[3].parent 			= _gGUI.trAva_03;
				trThinks[3].localPosition	= new Vector3(62.0f, -112.0f, 0);
				trThinks[3].localEulerAngles= new Vector3(0.0f, 0.0f, -150.0f);
			}
			else if(pos==1)
			{
				_avaPos[1]					= 3;
				trThinks[0].parent 			= _gGUI.trAva_02;
				trThinks[0].localPosition	= new Vector3(0, -125.0f, 0);
				trThinks[0].localEulerAngles= new Vector3(0.0f, 0.0f, 180.0f);
			}
			else if(pos==2)
			{
				_avaPos[2]					= 4;
				trThinks[1].parent 			= _gGUI.trAva_04;
				trThinks[1].localPosition	= new Vector3(-49.0f, -112.0f, 0);
				trThinks[1].localEulerAngles= new Vector3(0.0f, 0.0f, 150.0f);
			}
		}
		else if(numPls==4 && myPos==4)
		{
			if(pos==4)
			{
				_avaPos[4]					= 1;
				trThinks[3].parent 			= _gGUI.trAva_01;
				trThinks[3].localPosition	= new Vector3(0, 223.0f, 0);
				trThinks[3].localEulerAngles= vZero;
			}
			else if(pos==1)
			{
				_avaPos[1]					= 2;
				trThinks[0].parent 			= _gGUI.trAva_03;
				trThinks[0].localPosition	= new Vector3(62.0f, -112.0f, 0);
				trThinks[0].localEulerAngles= new Vector3(0.0f, 0.0f, -150.0f);
			}
			else if(pos==2)
			{
				_avaPos[pos]				= 3;
				trThinks[1].parent 			= _gGUI.trAva_02;
				trThinks[1].localPosition	= new Vector3(0, -125.0f, 0);
				trThinks[1].localEulerAngles= new Vector3(0.0f, 0.0f, 180.0f);
			}
			else if(pos==3)
			{
				_avaPos[pos]				= 4;
				trThinks[2].parent 			= _gGUI.trAva_04;
				trThinks[2].localPosition	= new Vector3(-49.0f, -112.0f, 0);
				trThinks[2].localEulerAngles= new Vector3(0.0f, 0.0f, 150.0f);
			}
		}
	}

	/// <summary>
	/// Reparents each seat's GUI avatar, and for three and four players its bubble, under slot
	/// transforms at avaPoses/&lt;numPls&gt;/&lt;slot&gt;. In this method GetAva takes the seat
	/// number, and slot 1 gets the local seat; for example, with four players and myPos 3, slots 1
	/// to 4 receive seats 3, 4, 1 and 2. Returns early if UI Root has no avaPoses child.
	/// </summary>
	protected void SetAvasPos(int myPos, int numPls)
	{
		if(trThinks.Length==0)
		{
			if(_panelGames==null)
			{
				_panelGames	= GameObject.FindGameObjectWithTag("panelGames");
			}
			// If the panelGames tag is missing, _panelGames stays null and this line throws, so
			// the panel must exist before the first call with an empty array.
			trThinks 	= new Transform[] { _panelGames.transform.FindChild("thinks_1"),
								   	_panelGames.transform.FindChild("thinks_2"),
								   	_panelGames.transform.FindChild("thinks_3"),
									_panelGames.transform.FindChild("thinks_4") };
		}
		GameObject 	go 						= GameObject.FindGameObjectWithTag("UI Root");
		Transform   trsParent				= go.transform.FindChild("avaPoses");
		if(trsParent==null)
			return;

		Transform   trs;
		// The "2" layout must exist, since the two-player branch dereferences it without a check.
		Transform		tr					= trsParent.FindChild("2");

		// With two players, seat 1 always goes to place "1" and seat 2 to place "2", whatever
		// myPos is, and the bubbles are not moved.
		if(numPls==2)
		{
			Transform 	trPosition 			= tr.FindChild("1");
			Transform	trAvaChildren		= GetAva(1);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= new Vector3(-48.7f, 22.0f);
			
			trPosition 						= tr.FindChild("2");
			trAvaChildren					= GetAva(2);
			// Only the second place is checked for null; the first is used directly.
			if(trPosition!=null)
			{
				trAvaChildren.parent		= trPosition;
				trAvaChildren.localPosition	= new Vector3(48.7f, 22.0f);
			}
		}
		
		// Looked up whatever numPls is, but used only in the three-player branches below.
		trs									= trsParent.FindChild("3");
		if(numPls==3 && myPos==1)
		{
			Transform 	trPosition 			= trs.FindChild("1");
			Transform	trAvaChildren		= GetAva(1);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			// The local avatar's "trump" child is pushed 150 to the side; other avatars get it 60
			// below.
			trAvaChildren.FindChild("trump").localPosition = new Vector3(150.0f, 0.0f, 0.0f);
			trThinks[0].parent 				= trPosition;
			trThinks[0].localPosition		= new Vector3(0, 200.0f, 0);
			
			trPosition 						= trs.FindChild("2");
			trAvaChildren					= GetAva(2);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[1].parent 				= trPosition;
			trThinks[1].localPosition		= new Vector3(39.0f, -125.0f, 0);
			// The bubble on slot 2 sits at (39, -125), tilted 25 degrees; the one on the last slot
			// sits at (-50, -125), tilted -25.
			trThinks[1].localEulerAngles	= new Vector3(0.0f, 0.0f, 25.0f);

			trPosition 						= trs.FindChild("3");
			trAvaChildren					= GetAva(3);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[2].parent 				= trPosition;
			trThinks[2].localPosition		= new Vector3(-50.0f, -125.0f, 0);
			trThinks[2].localEulerAngles	= new Vector3(0.0f, 0.0f, -25.0f);
		}
		else if(numPls==3 && myPos==2)
		{
			Transform 	trPosition 			= trs.FindChild("1");
			Transform	trAvaChildren		= GetAva(2);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(150.0f, 0.0f, 0.0f);
			trThinks[1].parent 				= trPosition;
			trThinks[1].localPosition		= new Vector3(0, 200.0f, 0);
			
			trPosition 						= trs.FindChild("2");
			trAvaChildren					= GetAva(3);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[2].parent 				= trPosition;
			trThinks[2].localPosition		= new Vector3(39.0f, -125.0f, 0);
			trThinks[2].localEulerAngles	= new Vector3(0.0f, 0.0f, 25.0f);
			
			trPosition 						= trs.FindChild("3");
			trAvaChildren					= GetAva(1);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[0].parent 				= trPosition;
			trThinks[0].localPosition		= new Vector3(-50.0f, -125.0f, 0);
			trThinks[0].localEulerAngles	= new Vector3(0.0f, 0.0f, -25.0f);
		}
		else if(numPls==3 && myPos==3)
		{
			Transform 	trPosition 			= trs.FindChild("1");
			Transform	trAvaChildren		= GetAva(3);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(150.0f, 0.0f, 0.0f);
			trThinks[2].parent 				= trPosition;
			trThinks[2].localPosition		= new Vector3(0, 200.0f, 0);
			
			trPosition 						= trs.FindChild("2");
			trAvaChildren					= GetAva(1);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[0].parent 				= trPosition;
			trThinks[0].localPosition		= new Vector3(39.0f, -125.0f, 0);
			trThinks[0].localEulerAngles	= new Vector3(0.0f, 0.0f, 25.0f);
			
			trPosition 						= trs.FindChild("3");
			trAvaChildren					= GetAva(2);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[1].parent 				= trPosition;
			trThinks[1].localPosition		= new Vector3(-50.0f, -125.0f, 0);
			trThinks[1].localEulerAngles	= new Vector3(0.0f, 0.0f, -25.0f);
		}
		
		trs 								= trsParent.FindChild("4");
		if(numPls==4 && myPos==1)
		{
			Transform 	trPosition 			= trs.FindChild("1");
			Transform	trAvaChildren		= GetAva(1);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(150.0f, 0.0f, 0.0f);
			trThinks[0].parent 				= trPosition;
			trThinks[0].localPosition		= new Vector3(0, 200.0f, 0);
			
			trPosition 						= trs.FindChild("2");
			trAvaChildren					= GetAva(2);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[1].parent 				= trPosition;
			trThinks[1].localPosition		= new Vector3(39.0f, -125.0f, 0);
			trThinks[1].localEulerAngles	= new Vector3(0.0f, 0.0f, 25.0f);
			
			trPosition 						= trs.FindChild("3");
			trAvaChildren					= GetAva(3);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[2].parent 				= trPosition;
			// In four-player layouts the slot 3 bubble is centred below its avatar, and its
			// rotation is not set here, so it keeps whatever local rotation it already had.
			trThinks[2].localPosition		= new Vector3(0.0f, -125.0f, 0);
			
			trPosition 						= trs.FindChild("4");
			trAvaChildren					= GetAva(4);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[3].parent 				= trPosition;
			trThinks[3].localPosition		= new Vector3(-50.0f, -125.0f, 0);
			trThinks[3].localEulerAngles	= new Vector3(0.0f, 0.0f, -25.0f);
		}
		else if(numPls==4 && myPos==2)
		{
			Transform 	trPosition 			= trs.FindChild("1");
			Transform	trAvaChildren		= GetAva(2);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(150.0f, 0.0f, 0.0f);
			trThinks[1].parent 				= trPosition;
			trThinks[1].localPosition		= new Vector3(0, 200.0f, 0);
			
			trPosition 						= trs.FindChild("2");
			trAvaChildren					= GetAva(3);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[2].parent 				= trPosition;
			trThinks[2].localPosition		= new Vector3(39.0f, -125.0f, 0);
			trThinks[2].localEulerAngles	= new Vector3(0.0f, 0.0f, 25.0f);

			trPosition 						= trs.FindChild("3");
			trAvaChildren					= GetAva(4);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[3].parent 				= trPosition;
			trThinks[3].localPosition		= new Vector3(0.0f, -125.0f, 0);
			
			trPosition 						= trs.FindChild("4");
			trAvaChildren					= GetAva(1);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[0].parent 				= trPosition;
			trThinks[0].localPosition		= new Vector3(-50.0f, -125.0f, 0);
			trThinks[0].localEulerAngles	= new Vector3(0.0f, 0.0f, -25.0f);
		}
		else if(numPls==4 && myPos==3)
		{
			Transform 	trPosition 			= trs.FindChild("1");
			Transform	trAvaChildren		= GetAva(3);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(150.0f, 0.0f, 0.0f);
			trThinks[2].parent 				= trPosition;
			trThinks[2].localPosition		= new Vector3(0, 200.0f, 0);
			
			trPosition 						= trs.FindChild("2");
			trAvaChildren					= GetAva(4);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[3].parent 				= trPosition;
			trThinks[3].localPosition		= new Vector3(39.0f, -125.0f, 0);
			trThinks[3].localEulerAngles	= new Vector3(0.0f, 0.0f, 25.0f);
			
			trPosition 						= trs.FindChild("3");
			trAvaChildren					= GetAva(1);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[0].parent 				= trPosition;
			trThinks[0].localPosition		= new Vector3(0.0f, -125.0f, 0);
			
			trPosition 						= trs.FindChild("4");
			trAvaChildren					= GetAva(2);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[1].parent 				= trPosition;
			trThinks[1].localPosition		= new Vector3(-50.0f, -125.0f, 0);
			trThinks[1].localEulerAngles	= new Vector3(0.0f, 0.0f, -25.0f);
		}
		else if(numPls==4 && myPos==4)
		{
			Transform 	trPosition 			= trs.FindChild("1");
			Transform	trAvaChildren		= GetAva(4);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(150.0f, 0.0f, 0.0f);
			trThinks[3].parent 				= trPosition;
			trThinks[3].localPosition		= new Vector3(0, 200.0f, 0);
			
			trPosition 						= trs.FindChild("2");
			trAvaChildren					= GetAva(1);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[0].parent 				= trPosition;
			trThinks[0].localPosition		= new Vector3(39.0f, -125.0f, 0);
			trThinks[0].localEulerAngles	= new Vector3(0.0f, 0.0f, 25.0f);
			
			trPosition 						= trs.FindChild("3");
			trAvaChildren					= GetAva(2);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[1].parent 				= trPosition;
			trThinks[1].localPosition		= new Vector3(0.0f, -125.0f, 0);
			
			trPosition 						= trs.FindChild("4");
			trAvaChildren					= GetAva(3);
			trAvaChildren.parent			= trPosition;
			trAvaChildren.localPosition 	= Vector3.zero;
			trAvaChildren.FindChild("trump").localPosition = new Vector3(0.0f, -60.0f, 0.0f);
			trThinks[2].parent 				= trPosition;
			trThinks[2].localPosition		= new Vector3(-50.0f, -125.0f, 0);
			trThinks[2].localEulerAngles	= new Vector3(0.0f, 0.0f, -25.0f);
		}
	}
	
	/// <summary>
	/// Looks up the GUI again when needed, like OnResize. Returns null if no GUI exists or avaPos
	/// is outside 1 to 4, and SetAvasPos uses the result without checking it. It fetches
	/// GameGuiBase again from _gameGUI rather than reading _gGUI.
	/// </summary>
	protected Transform GetAva(int avaPos)
	{
		if(_gameGUI==null)
		{
			GameObject go				= GameObject.FindGameObjectWithTag("GUI");
			if(go!=null)
			{
				_gameGUI				= go.transform.FindChild("GameGUI").gameObject;
				_gGUI					= _gameGUI.GetComponent<GameGuiBase>();
				_gGUI._currGame			= this;
			}
		}
		if(_gameGUI==null)
		{
			return null;
		}
		GameGuiBase gGUI					= _gameGUI.GetComponent<GameGuiBase>();
		Transform 	tr						= null;
		if(avaPos==1)
			tr								= gGUI.trAva_01;
		else if(avaPos==2)
			tr								= gGUI.trAva_02;
		else if(avaPos==3)
			tr								= gGUI.trAva_03;
		else if(avaPos==4)
			tr								= gGUI.trAva_04;

		return tr;
	}
		
	/// <summary>
	/// Has an empty body, so calling it has no effect.
	/// </summary>
	public void GetAvasPos(Transform tr, int pos, int myPos, int numPls) {}

	/// <summary>
	/// Projects a world point through Camera.main to viewport space, then through NGUI's camera to
	/// pixels, and scales by manualHeight/Screen.height into UI units. For example, with
	/// manualHeight 720 on a 1080-pixel screen, kH is 0.667 and pixel (960, 540) becomes (640,
	/// 360); z is set to 0.
	/// </summary>
	public Vector3 WorldToScreenPoint(Vector3 pointPos, Vector3 avaPos)
	{
		Vector3 viewportPoint		= Camera.main.WorldToViewportPoint(pointPos);
		Vector3 screenPoint			= UICamera.mainCamera.ViewportToScreenPoint(viewportPoint);
		// Needs an object tagged "UI Root" with a UIRoot component; it is looked up on every call.
		UIRoot uiRoot				= GameObject.FindGameObjectWithTag("UI Root").GetComponent<UIRoot>();
		float kH					= (float)uiRoot.manualHeight/(float)Screen.height;
		Vector3 pointOnScreen		= new Vector3(screenPoint.x*kH, screenPoint.y*kH, 0);
		return pointOnScreen;
	}

	/// <summary>
	/// Tracks frame rate before the input check, so _fps keeps updating even while GUI input blocks
	/// GameLateUpdate.
	/// </summary>
	void LateUpdate()
	{
		// When deltaTime is 0, as with timeScale 0, this is infinite, so it takes the over-20
		// branch and _fps becomes infinity.
		float current 		= 1.0f/Time.deltaTime;
		// A low reading is skipped on the frame that arms the deadline, then taken on the next low
		// frame before it, which disarms it again. In a run of frames under 20 fps, _fps is
		// therefore updated every other frame; a reading of exactly 20 matches no branch.
		if(current<20.0f && timerFps>Time.time)
		{
			_fps			= current;
			timerFps		= -1.0f;
		}
		else if(current<20.0f && timerFps<0.0f)
		{
			// Arms the deadline ten seconds ahead without touching _fps.
			timerFps		= Time.time + 10.0f;
		}
		else if(current>20.0f)
		{
			_fps			= current;
			timerFps		= -1.0f;
		}
		
		// While NguiInput.inputGUI is set, the subclass's per-frame logic is skipped.
		if(NguiInput.inputGUI)
			return;

		GameLateUpdate();
	}

	/// <summary>
	/// Changes neither isGuest nor isPlayer, so flags set by an earlier RunAs call remain.
	/// </summary>
	public void RunAsRestore(string strState)
	{
		_strStartState				= strState;
		enterStatus					= ENTER_STATUS.Restore;
	}

	/// <summary>
	/// Does not clear isGuest, so calling this after RunAsGuest leaves both flags true.
	/// </summary>
	public void RunAsHistory(string strState)
	{
		isPlayer					= true;
		_strStartState				= strState;
		enterStatus					= ENTER_STATUS.History;
	}

	/// <summary>
	/// Does not clear isPlayer set by an earlier RunAsHistory.
	/// </summary>
	public void RunAsGuest(string strState)
	{
		isGuest						= true;
		_strStartState				= strState;
		enterStatus					= ENTER_STATUS.Guest;
	}

	/// <summary>
	/// Filled from the panelGames tag in Awake or SetAvasPos and used only to find the thinks_1 to
	/// thinks_4 children.
	/// </summary>
	protected GameObject _panelGames;
}
