/*
 * Runs the mobile in-game HUD for card and domino tables. It places server seat numbers onto the
 * four avatar slots trAva_01..trAva_04 relative to the local seat, fills names, avatars and card
 * or bone counters, and marks whose turn it is through UIScreenCards. SetNumPlayers and SetMySelf
 * must run first, because they store _numPlayers and _myPos and lay out the slots. Later
 * NetworkManager callbacks (SetUserInfo, LoadUserInfo) add each player to _plsInfo and fill the
 * slots, and GameCounts waits until _plsInfo holds every player before it builds the score table.
 * Avatars come from MainManager's cache or are downloaded by the LoadAva coroutines, and GameExit
 * tears the table down only when the server's exit reply arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameGuiMobile : GameGuiBase
{
	/// <summary>
	/// Found through the "MainManager" tag and stays null if no such object exists. SetMySelf tries
	/// the lookup again, and most other methods dereference it without a check.
	/// </summary>
	private MainManager _mManager;
	private int _numPlayers;
	/// <summary>
	/// Local player's server seat, 1-based (1..4). It is the reference point for every seat-to-slot
	/// mapping below.
	/// </summary>
	private int _myPos;
	public GameObject _panelGiveUp;
	public GameObject btnOnOffLogs;
	public GameObject _panelCount;
	/// <summary>
	/// Layout position of the score panel. It is captured in OnEnable and again each time the panel
	/// is hidden, so ShowPanelCount can slide the panel back to where it was.
	/// </summary>
	private Vector2 _saveCountPos;
	public CountPart _countPart;
	public GameObject _darkScreen;

	/// <summary>
	/// Unity calls Start after the first OnEnable, so _saveCountPos is already captured here.
	/// _plsInfo starts empty for this table.
	/// </summary>
	private void Start()
	{
		var goMain = GameObject.FindGameObjectWithTag("MainManager");
		if (goMain != null) {
			_mManager = goMain.GetComponent<MainManager>();
		}
		_plsInfo = new List<PlayerInfo>();
		// The short-circuit skips IsAdmin when no MainManager was found, and in that case the log
		// toggle button stays hidden.
		btnOnOffLogs.SetActive(_mManager != null && _mManager.IsAdmin());
	}

	private void OnEnable()
	{
		_saveCountPos = new Vector2(_panelCount.transform.localPosition.x, _panelCount.transform.localPosition.y);
	}

	/// <summary>
	/// Shows only the prize slots named "&lt;count&gt;_&lt;seat&gt;" for this player count. For
	/// example, 3 activates 3_1..3_3 and hides the 2_x and 4_x slots. Counts outside 2..4 leave the
	/// prize panel as it was.
	/// </summary>
	public override void SetNumPlayers(int numPls)
	{
		_numPlayers = numPls;
		var prizes = _panelEnd.FindChild("prizes");
		if (_numPlayers == 2) {
			prizes.FindChild("2_1").gameObject.SetActive(true);
			prizes.FindChild("2_2").gameObject.SetActive(true);
			prizes.FindChild("3_1").gameObject.SetActive(false);
			prizes.FindChild("3_2").gameObject.SetActive(false);
			prizes.FindChild("3_3").gameObject.SetActive(false);
			prizes.FindChild("4_1").gameObject.SetActive(false);
			prizes.FindChild("4_2").gameObject.SetActive(false);
			prizes.FindChild("4_3").gameObject.SetActive(false);
			prizes.FindChild("4_4").gameObject.SetActive(false);
		} else if (_numPlayers == 3) {
			prizes.FindChild("2_1").gameObject.SetActive(false);
			prizes.FindChild("2_2").gameObject.SetActive(false);
			prizes.FindChild("3_1").gameObject.SetActive(true);
			prizes.FindChild("3_2").gameObject.SetActive(true);
			prizes.FindChild("3_3").gameObject.SetActive(true);
			prizes.FindChild("4_1").gameObject.SetActive(false);
			prizes.FindChild("4_2").gameObject.SetActive(false);
			prizes.FindChild("4_3").gameObject.SetActive(false);
			prizes.FindChild("4_4").gameObject.SetActive(false);
		} else if (_numPlayers == 4) {
			prizes.FindChild("2_1").gameObject.SetActive(false);
			prizes.FindChild("2_2").gameObject.SetActive(false);
			prizes.FindChild("3_1").gameObject.SetActive(false);
			prizes.FindChild("3_2").gameObject.SetActive(false);
			prizes.FindChild("3_3").gameObject.SetActive(false);
			prizes.FindChild("4_1").gameObject.SetActive(true);
			prizes.FindChild("4_2").gameObject.SetActive(true);
			prizes.FindChild("4_3").gameObject.SetActive(true);
			prizes.FindChild("4_4").gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Lays out the avatar slots for the local player. _numPlayers and _myPos are stored before the
	/// MainManager check, so they are set even when the method returns early.
	/// </summary>
	public override void SetMySelf(int posPl, int numPls)
	{
		_numPlayers = numPls;
		_myPos = posPl;
		bool isGuest = _currGame.isGuest;

		if (_mManager == null) {
			var goMain = GameObject.FindGameObjectWithTag("MainManager");
			if (goMain != null) {
				_mManager = goMain.GetComponent<MainManager>();
			}
		}

		if (_mManager == null) {
			return;
		}

		_countPart.ClearAvatars();

		// Slot names are reset to "1".."4" on each call because later steps rename slots to "my",
		// "opp_2", "opp_3" or a user id, and those names would otherwise carry over from a
		// previous table.
		trAva_01.name = "1";
		trAva_02.name = "2";
		trAva_03.name = "3";
		trAva_04.name = "4";
		Transform mySelf = null;
		// Two-player card games use slots 01 (self) and 02 (opponent). Any other 2-player game
		// uses slot 03 for self, hidden for Domino, and slot 04 for the opponent.
		if (numPls == 2) {
			if (_mManager._game == GlobalData.GAME_TYPE.FoolTransfer ||
				_mManager._game == GlobalData.GAME_TYPE.FoolClassic ||
				_mManager._game == GlobalData.GAME_TYPE.Belot ||
				_mManager._game == GlobalData.GAME_TYPE.Deberch
				) {
				// With 2 players in a card game the local player uses slot 01, which is
				// named "my" for non-guests.
				trAva_01.name = isGuest ? "1" : "my";
				mySelf = trAva_01;
				trAva_02.FindChild("bonesCount").gameObject.SetActive(false);
				trAva_02.FindChild("timer").FindChild("bg").GetComponent<UISprite>().fillAmount = 0f;
				trAva_01.gameObject.SetActive(true);
				trAva_02.gameObject.SetActive(true);
				trAva_03.gameObject.SetActive(false);
				trAva_04.gameObject.SetActive(false);
			} else {
				// For a non-guest, login and avatar go straight into slot 03. A cache miss is
				// downloaded from the local user's GlobalData.pathAva.
				if (isGuest == false) {
					trAva_03.FindChild("txtLogin").GetComponent<UILabel>().text = GlobalData.user_login;
					Texture2D texture = _mManager.GetAva(_mManager._myId);
					var avaMyUi = trAva_03.FindChild("timer").FindChild("avatar").FindChild("MaskedPanel").FindChild("avatar").GetComponent<UITexture>();
					if (texture != null) {
						avaMyUi.mainTexture = texture;
					} else {
						StartCoroutine(LoadAva(GlobalData.pathAva, avaMyUi));
					}
					trAva_03.name = "my";
				}
				trAva_03.FindChild("bonesCount").gameObject.SetActive(false);
				mySelf = trAva_03;
				trAva_03.gameObject.SetActive(_mManager._game != GlobalData.GAME_TYPE.Domino);
				trAva_04.gameObject.SetActive(true);
			}
		} else if (numPls == 3) {
			// Three players: self in 01, slot 02 unused, opponents in 03 and 04. Their timers and
			// logins are blanked until SetUserInfo fills them, and bone counters appear only for
			// Domino.
			mySelf = trAva_01;
			trAva_02.gameObject.SetActive(false);
			trAva_03.FindChild("timer").FindChild("bg").GetComponent<UISprite>().fillAmount = 0f;
			trAva_03.FindChild("txtLogin").GetComponent<UILabel>().text = string.Empty;
			trAva_03.name = "opp_2";
			trAva_03.gameObject.SetActive(true);
			trAva_04.FindChild("timer").FindChild("bg").GetComponent<UISprite>().fillAmount = 0f;
			trAva_04.FindChild("txtLogin").GetComponent<UILabel>().text = string.Empty;
			trAva_04.name = "opp_3";
			trAva_04.gameObject.SetActive(true);
			var isDomino = _mManager._game == GlobalData.GAME_TYPE.Domino;
			trAva_03.FindChild("bonesCount").gameObject.SetActive(isDomino);
			trAva_04.FindChild("bonesCount").gameObject.SetActive(isDomino);
		} else if (numPls == 4) {
			mySelf = trAva_01;
			trAva_02.gameObject.SetActive(true);
			trAva_03.gameObject.SetActive(true);
			trAva_04.gameObject.SetActive(true);
			var isDomino = _mManager._game == GlobalData.GAME_TYPE.Domino;
			trAva_02.FindChild("bonesCount").gameObject.SetActive(isDomino);
			trAva_03.FindChild("bonesCount").gameObject.SetActive(isDomino);
			trAva_04.FindChild("bonesCount").gameObject.SetActive(isDomino);
		}
		// Runs for every branch. In the 2-player non-card layout, slot 01 is therefore also
		// renamed "my" for a non-guest, even though the local player sits in slot 03.
		trAva_01.name = isGuest ? "1" : "my";
		// The own avatar goes to three widgets: the seat slot, the score-table row and the
		// end-panel prize. A cache hit shares one texture, and a miss starts one download that
		// fills all three.
		if (isGuest == false && mySelf != null) {
			var avaUi = mySelf.FindChild("timer").FindChild("avatar").FindChild("MaskedPanel").FindChild("avatar").GetComponent<UITexture>();
			var avaPrizeUi = GetAvaPrize(_panelEnd, posPl, _numPlayers);
			var avaCountUi = _countPart.GetAvaCount(posPl, _numPlayers);
			var texture = _mManager.GetAva(_mManager._myId);
			if (texture != null) {
				if (avaUi != null) {
					avaUi.mainTexture = texture;
				}
				if (avaCountUi != null) {
					avaCountUi.mainTexture = texture;
				}
				if (avaPrizeUi != null) {
					avaPrizeUi.mainTexture = texture;
				}
			} else {
				StartCoroutine(LoadAva(GlobalData.pathAva, avaUi, avaCountUi, avaPrizeUi));
			}
		}
	}

	/// <summary>
	/// If slot 01 is not assigned yet, WaitingInit polls every 0.5 s before sending the request.
	/// The server reply is handled by SetUserInfo.
	/// </summary>
	public override void GetUserInfo(int posPl)
	{
		if (trAva_01 == null) {
			StartCoroutine(WaitingInit(posPl));
		} else {
			NetworkManager.Instance.GetPlayerInfo(SetUserInfo, posPl);
		}
	}

	private IEnumerator WaitingInit(int posPl)
	{
		while (trAva_01 == null) {
			yield return new WaitForSeconds(0.5f);
		}
		NetworkManager.Instance.GetPlayerInfo(SetUserInfo, posPl);
	}

	/// <summary>
	/// The reply is comma-separated as seat,nick,avatarPath,uid. For example, "2,nick,path,57"
	/// gives seat 2 and uid 57. If the uid does not parse, nothing is recorded.
	/// </summary>
	private void SetUserInfo(object sender, AnswerWebParams sendparams)
	{
		string[] text = sendparams.text.Split(new[] { ',' });
		int posPl = int.Parse(text[0]);
		int uid = -1;
		if (int.TryParse(text[3], out uid) == false) {
			Debug.Log("can't parse: " + sendparams.text);
			return;
		}

		var info = new PlayerInfo();
		// An empty nick is stored as "AI" for the score table, while the seat label below still
		// shows the raw empty text[1].
		info.nick = text[1].Length == 0 ? "AI" : text[1];
		info.idPlayer = int.Parse(text[3]);
		info.posPl = posPl;
		// The player is added before the own-seat return below, so the local player still counts
		// toward the total that GameCounts waits for.
		_plsInfo.Add(info);
		// A non-guest at the table, not watching a replay (isPlayer), gets no avatar for their own seat.
		if (posPl == _myPos && _currGame.isGuest == false && _currGame.isPlayer == false) {
			return;
		}

		bool transfer = _mManager._game == GlobalData.GAME_TYPE.FoolTransfer ||
						_mManager._game == GlobalData.GAME_TYPE.FoolClassic ||
						_mManager._game == GlobalData.GAME_TYPE.Belot ||
						_mManager._game == GlobalData.GAME_TYPE.Deberch;

		// Two players: the opponent goes in slot 02 for Domino and the card games, otherwise in
		// slot 04. The counter shows its icon for Domino and only the number for card games.
		if (_numPlayers == 2) {
			var trAva = _mManager._game == GlobalData.GAME_TYPE.Domino || transfer ? trAva_02 : trAva_04;
			if (_mManager._game == GlobalData.GAME_TYPE.Domino) {
				if (trAva == null) {
					Debug.Log("trAva == null");
					return;
				}
				var trBonesCount = trAva.FindChild("bonesCount");
				trBonesCount.FindChild("txtNum").GetComponent<UILabel>().text = string.Empty;
				trBonesCount.FindChild("ico").gameObject.SetActive(true);
				trBonesCount.gameObject.SetActive(true);
			} else if (transfer) {
				if (trAva == null) {
					Debug.Log("trAva == null");
					return;
				}
				var trBonesCount = trAva.FindChild("bonesCount");
				trBonesCount.FindChild("txtNum").GetComponent<UILabel>().text = string.Empty;
				trBonesCount.FindChild("ico").gameObject.SetActive(false);
				trBonesCount.gameObject.SetActive(true);
			}
			trAva.FindChild("timer").FindChild("bg").GetComponent<UISprite>().fillAmount = 0f;
			// The slot's name becomes the uid text. Label and name are written before the avatar
			// is fetched.
			trAva.name = text[3];
			trAva.FindChild("txtLogin").GetComponent<UILabel>().text = text[1];
			var texture = _mManager.GetAva(uid);
			
			var uiAva = trAva.FindChild("timer").FindChild("avatar").FindChild("MaskedPanel").FindChild("avatar").GetComponent<UITexture>();
			// The score-row and prize avatars are looked up by server seat, not by slot.
			var uiAvaCount = _countPart.GetAvaCount(posPl, _numPlayers);
			var avaPrizeUi = GetAvaPrize(_panelEnd, posPl, _numPlayers);
			trAva.gameObject.SetActive(true);
			if (texture != null) {
				uiAva.mainTexture = texture;
				if (uiAvaCount != null) {
					uiAvaCount.mainTexture = uiAva.mainTexture;
				}
				if (avaPrizeUi != null) {
					avaPrizeUi.mainTexture = uiAva.mainTexture;
				}
			} else {
				StartCoroutine(LoadAva(text[2], uiAva, uiAvaCount, avaPrizeUi));
			}
		} else if (_numPlayers == 3) {
			// Three players: the seat after mine (wrapping 3→1) goes to slot 03 and the one after
			// that to slot 04. For example, with _myPos 2, seat 3 goes to 03 and seat 1 to 04. If
			// _myPos is outside 1..3, slot 01 is used.
			var trAva = trAva_01;
			if (_myPos == 1) {
				if (posPl == 2) {
					trAva = trAva_03;
				} else {
					trAva = trAva_04;
				}
			} else if (_myPos == 2) {
				if (posPl == 1) {
					trAva = trAva_04;
				} else {
					trAva = trAva_03;
				}
			} else if (_myPos == 3) {
				if (posPl == 1) {
					trAva = trAva_03;
				} else {
					trAva = trAva_04;
				}
			}
			if (_mManager._game == GlobalData.GAME_TYPE.Domino) {
				var trBonesCount = trAva.FindChild("bonesCount");
				if (trBonesCount != null) {
					trBonesCount.FindChild("txtNum").GetComponent<UILabel>().text = string.Empty;
					trBonesCount.FindChild("ico").gameObject.SetActive(true);
					trBonesCount.gameObject.SetActive(true);
				}
			}
			else if (transfer) {
				var trBonesCount = trAva.FindChild("bonesCount");
				if (trBonesCount != null) {
					trBonesCount.FindChild("txtNum").GetComponent<UILabel>().text = string.Empty;
					trBonesCount.FindChild("ico").gameObject.SetActive(false);
					trBonesCount.gameObject.SetActive(true);
				}
			}
			trAva.FindChild("timer").FindChild("bg").GetComponent<UISprite>().fillAmount = 0f;
			trAva.name = text[3];
			trAva.FindChild("txtLogin").GetComponent<UILabel>().text = text[1];
			var texture = _mManager.GetAva(uid);

			var uiAva = trAva.FindChild("timer").FindChild("avatar").FindChild("MaskedPanel").FindChild("avatar").GetComponent<UITexture>();
			var uiAvaCount = _countPart.GetAvaCount(posPl, _numPlayers);
			var avaPrizeUi = GetAvaPrize(_panelEnd, posPl, _numPlayers);
			// Clears the previous image so an old avatar is not shown while the download runs.
			uiAva.mainTexture = null;
			if (texture != null) {
				uiAva.mainTexture = texture;
				if (uiAvaCount != null) {
					uiAvaCount.mainTexture = uiAva.mainTexture;
				}
				if (avaPrizeUi != null) {
					avaPrizeUi.mainTexture = uiAva.mainTexture;
				}
			} else {
				StartCoroutine(LoadAva(text[2], uiAva, uiAvaCount, avaPrizeUi));
			}
		} else if (_numPlayers == 4) {
			// Four players: the next seat goes to slot 03, the seat opposite (two ahead) to slot
			// 02, and the previous seat to slot 04. For example, with _myPos 3, seat 4 goes to 03,
			// seat 1 to 02 and seat 2 to 04. Only Domino turns the counter on here; the card-game
			// branch exists only for 2 and 3 players.
			var trAva = trAva_01;
			if (_myPos == 1) {
				if (posPl == 2) {
					trAva = trAva_03;
				} else if (posPl == 3) {
					trAva = trAva_02;
				} else {
					trAva = trAva_04;
				}
			} else if (_myPos == 2) {
				if (posPl == 1) {
					trAva = trAva_04;
				} else if (posPl == 3) {
					trAva = trAva_03;
				} else {
					trAva = trAva_02;
				}
			} else if (_myPos == 3) {
				if (posPl == 1) {
					trAva = trAva_02;
				} else if (posPl == 2) {
					trAva = trAva_04;
				} else {
					trAva = trAva_03;
				}
			} else if (_myPos == 4) {
				if (posPl == 1) {
					trAva = trAva_03;
				} else if (posPl == 2) {
					trAva = trAva_02;
				} else {
					trAva = trAva_04;
				}
			}
			if (_mManager._game == GlobalData.GAME_TYPE.Domino) {
				var trBonesCount = trAva.FindChild("bonesCount");
				if (trBonesCount != null) {
					trBonesCount.FindChild("txtNum").GetComponent<UILabel>().text = string.Empty;
					trBonesCount.FindChild("ico").gameObject.SetActive(true);
					trBonesCount.gameObject.SetActive(true);
				}
			}
			trAva.FindChild("timer").FindChild("bg").GetComponent<UISprite>().fillAmount = 0f;
			trAva.name = text[3];
			trAva.FindChild("txtLogin").GetComponent<UILabel>().text = text[1];
			var texture = _mManager.GetAva(uid);
			
			var uiAva = trAva.FindChild("timer").FindChild("avatar").FindChild("MaskedPanel").FindChild("avatar").GetComponent<UITexture>();
			var uiAvaCount = _countPart.GetAvaCount(posPl, _numPlayers);
			var avaPrizeUi = GetAvaPrize(_panelEnd, posPl, _numPlayers);

			if (texture != null) {
				uiAva.mainTexture = texture;
				if (uiAvaCount != null) {
					uiAvaCount.mainTexture = uiAva.mainTexture;
				}
				if (avaPrizeUi != null) {
					avaPrizeUi.mainTexture = uiAva.mainTexture;
				}
			} else {
				StartCoroutine(LoadAva(text[2], uiAva, uiAvaCount, avaPrizeUi));
			}
		}
	}

	/// <summary>
	/// Writes a player's remaining cards or bones into the counter of the slot chosen by the same
	/// seat mapping as SetUserInfo. With two players, any seat other than mine is written to slot
	/// 02.
	/// </summary>
	public override void SetUserAmount(int posPl, int numBones)
	{
		if (_numPlayers == 2) {
			if (posPl != _myPos) {
				trAva_02.FindChild("bonesCount").FindChild("txtNum").GetComponent<UILabel>().text = numBones.ToString();
			}
		} else if (_numPlayers == 3 && _myPos == 1) {
			var trAva = posPl == 2 ? trAva_03 : trAva_04;
			trAva.FindChild("bonesCount").FindChild("txtNum").GetComponent<UILabel>().text = numBones.ToString();
		} else if (_numPlayers == 3 && _myPos == 2) {
			var trAva = posPl == 1 ? trAva_04 : trAva_03;
			trAva.FindChild("bonesCount").FindChild("txtNum").GetComponent<UILabel>().text = numBones.ToString();
		} else if (_numPlayers == 3 && _myPos == 3) {
			var trAva = posPl == 1 ? trAva_03 : trAva_04;
			trAva.FindChild("bonesCount").FindChild("txtNum").GetComponent<UILabel>().text = numBones.ToString();
		} else if (_numPlayers == 4 && _myPos == 1) {
			Transform trAva;
			if (posPl == 2) {
				trAva = trAva_03;
			} else if (posPl == 3) {
				trAva = trAva_02;
			} else {
				trAva = trAva_04;
			}
			trAva.FindChild("bonesCount").FindChild("txtNum").GetComponent<UILabel>().text = numBones.ToString();
		} else if (_numPlayers == 4 && _myPos == 2) {
			Transform trAva;
			if (posPl == 1) {
				trAva = trAva_04;
			} else if (posPl == 3) {
				trAva = trAva_03;
			} else {
				trAva = trAva_02;
			}
			trAva.FindChild("bonesCount").FindChild("txtNum").GetComponent<UILabel>().text = numBones.ToString();
		} else if (_numPlayers == 4 && _myPos == 3) {
			Transform trAva;
			if (posPl == 1) {
				trAva = trAva_02;
			} else if (posPl == 2) {
				trAva = trAva_04;
			} else {
				trAva = trAva_03;
			}
			trAva.FindChild("bonesCount").FindChild("txtNum").GetComponent<UILabel>().text = numBones.ToString();
		} else if (_numPlayers == 4 && _myPos == 4) {
			Transform trAva;
			if (posPl == 1) {
				trAva = trAva_03;
			} else if (posPl == 2) {
				trAva = trAva_02;
			} else {
				trAva = trAva_04;
			}
			trAva.FindChild("bonesCount").FindChild("txtNum").GetComponent<UILabel>().text = numBones.ToString();
		}
	}

	/// <summary>
	/// Card games keep both 2-player slots. For other games the slot left unused by SetUserInfo is
	/// hidden: 04 for Domino, 02 otherwise.
	/// </summary>
	public override void HideLeftAvas(int numPls)
	{
		if (_mManager == null) {
			return;
		}

		if (_mManager._game == GlobalData.GAME_TYPE.FoolTransfer
			|| _mManager._game == GlobalData.GAME_TYPE.FoolClassic
			|| _mManager._game == GlobalData.GAME_TYPE.Deberch
			|| _mManager._game == GlobalData.GAME_TYPE.Belot) {
			return;
		}

		if (numPls == 2) {
			if (_mManager._game == GlobalData.GAME_TYPE.Domino) {
				trAva_04.gameObject.SetActive(false);
			} else {
				trAva_02.gameObject.SetActive(false);
			}
		}

		// Если игра одиночная то эта функция вызывается непосредственно перед выбором
		// игрока, чтобы не он не дергался. Поэтому имен нигде нет, нужно сбросить прошлого
		UIScreenCards.runtime.ResetPrevOpponent();
	}

	/// <summary>
	/// Shows the end panel, but only while the card screen is visible. sid 0 shows plain end text,
	/// 1 win, 2 loss, 3 draw. The draw case keeps whatever state icon was set before and plays the
	/// loss sound.
	/// </summary>
	public override void GameStatusShow(int sid)
	{
		if (_panelEnd == null) {
			return;
		}
		if (UIScreenCards.runtime.IsShow() == false) {
			return;
		}
		_panelEnd.gameObject.SetActive(true);
		_darkScreen.SetActive(true);
		_panelEnd.FindChild("txtEnd").gameObject.SetActive(false);
		// Blocks clicks on the 3D table while the end panel is open.
		GlobalData.game_3d_click = false;

		if (sid == 0) {
			_panelEnd.FindChild("gs_stat").gameObject.SetActive(false);
			_panelEnd.FindChild("txtEnd").gameObject.SetActive(true);
		} else if (sid == 1) {
			_panelEnd.FindChild("gs_stat").FindChild("txt").GetComponent<UILabel>().text = "Победа!";
			_panelEnd.FindChild("gs_stat").FindChild("imgState").GetComponent<UISprite>().spriteName = "icoWin";
			_panelEnd.FindChild("gs_stat").gameObject.SetActive(true);
			SoundManager.Instance.GameWin();
		} else if (sid == 2) {
			_panelEnd.FindChild("gs_stat").FindChild("txt").GetComponent<UILabel>().text = "Поражение";
			_panelEnd.FindChild("gs_stat").FindChild("imgState").GetComponent<UISprite>().spriteName = "icoLoose";
			_panelEnd.FindChild("gs_stat").gameObject.SetActive(true);
			SoundManager.Instance.GameLose();
		} else if (sid == 3) {
			_panelEnd.FindChild("gs_stat").FindChild("txt").GetComponent<UILabel>().text = "Ничья!";
			_panelEnd.FindChild("gs_stat").gameObject.SetActive(true);
			SoundManager.Instance.GameLose();
		}
	}

	/// <summary>
	/// counts holds one score per seat in seat order, for example "12,7" for two players. The
	/// branch follows how many players are in _plsInfo, not _numPlayers, and only the first word of
	/// each nick is shown.
	/// </summary>
	public override void GameStatusCounts(string counts)
	{
		string[] text = counts.Split(new[] { ',' });
		if (_plsInfo.Count == 2) {
			var nick01 = GetPlayerInfo(1).nick.Split(new[] { ' ' });
			_panelEnd.FindChild("prizes").FindChild("2_1").FindChild("txtName").GetComponent<UILabel>().text = nick01[0];
			var nick02 = GetPlayerInfo(2).nick.Split(new[] { ' ' });
			_panelEnd.FindChild("prizes").FindChild("2_2").FindChild("txtName").GetComponent<UILabel>().text = nick02[0];
			var panelCountItem = _panelEnd.FindChild("prizes").FindChild("countItem2");
			panelCountItem.gameObject.SetActive(true);
			panelCountItem.FindChild("chet_1").GetComponent<UILabel>().text = text[0];
			panelCountItem.FindChild("chet_2").GetComponent<UILabel>().text = text[1];
		} else if (_plsInfo.Count == 3) {
			var nick01 = GetPlayerInfo(1).nick.Split(new[] { ' ' });
			_panelEnd.FindChild("prizes").FindChild("3_1").FindChild("txtName").GetComponent<UILabel>().text = nick01[0];
			var nick02 = GetPlayerInfo(2).nick.Split(new[] { ' ' });
			_panelEnd.FindChild("prizes").FindChild("3_2").FindChild("txtName").GetComponent<UILabel>().text = nick02[0];
			var nick03 = GetPlayerInfo(3).nick.Split(new[] { ' ' });
			_panelEnd.FindChild("prizes").FindChild("3_3").FindChild("txtName").GetComponent<UILabel>().text = nick03[0];
			var panelCountItem = _panelEnd.FindChild("prizes").FindChild("countItem3");
			panelCountItem.gameObject.SetActive(true);
			panelCountItem.FindChild("chet_1").GetComponent<UILabel>().text = text[0];
			panelCountItem.FindChild("chet_2").GetComponent<UILabel>().text = text[1];
			panelCountItem.FindChild("chet_3").GetComponent<UILabel>().text = text[2];
		} else if (_plsInfo.Count == 4) {
			var nick01 = GetPlayerInfo(1).nick.Split(new[] { ' ' });
			_panelEnd.FindChild("prizes").FindChild("4_1").FindChild("txtName").GetComponent<UILabel>().text = nick01[0];
			var nick02 = GetPlayerInfo(2).nick.Split(new[] { ' ' });
			_panelEnd.FindChild("prizes").FindChild("4_2").FindChild("txtName").GetComponent<UILabel>().text = nick02[0];
			var nick03 = GetPlayerInfo(3).nick.Split(new[] { ' ' });
			_panelEnd.FindChild("prizes").FindChild("4_3").FindChild("txtName").GetComponent<UILabel>().text = nick03[0];
			var nick04 = GetPlayerInfo(4).nick.Split(new[] { ' ' });
			_panelEnd.FindChild("prizes").FindChild("4_4").FindChild("txtName").GetComponent<UILabel>().text = nick04[0];
			var panelCountItem = _panelEnd.FindChild("prizes").FindChild("countItem4");
			panelCountItem.gameObject.SetActive(true);
			panelCountItem.FindChild("chet_1").GetComponent<UILabel>().text = text[0];
			panelCountItem.FindChild("chet_2").GetComponent<UILabel>().text = text[1];
			panelCountItem.FindChild("chet_3").GetComponent<UILabel>().text = text[2];
			panelCountItem.FindChild("chet_4").GetComponent<UILabel>().text = text[3];
		}
	}

	/// <summary>
	/// Downloads GlobalData.URL2 + path and shows it on one widget. An empty path does nothing and
	/// a failed request only logs. The Texture2D is created at the widget's size, but
	/// LoadImageIntoTexture replaces that size with the image's own.
	/// </summary>
	private IEnumerator LoadAva(string path, UITexture uiAva)
	{
		if (string.IsNullOrEmpty(path)) {
			yield break;
		}
		string url = GlobalData.URL2 + path;

		WWW www = new WWW(url);
		yield return www;
		if (www.error != null) {
			Debug.Log("can't load ava, path=" + url);
		}
		else {
			var avaOrig = new Texture2D(uiAva.width, uiAva.height);
			www.LoadImageIntoTexture(avaOrig);
			uiAva.mainTexture = avaOrig;
		}
		www.Dispose();
	}

	/// <summary>
	/// Same download as above, but one texture is shared by two widgets. The path argument comes
	/// last here.
	/// </summary>
	private IEnumerator LoadAva(UITexture uiAva, UITexture uiAva2, string path)
	{
		if (string.IsNullOrEmpty(path)) {
			yield break;
		}

		string url = GlobalData.URL2 + path;

		WWW www = new WWW(url);
		yield return www;
		if (www.error != null) {
			Debug.Log("can't load ava, path=" + url);
		}
		else {
			var avaOrig = new Texture2D(uiAva.width, uiAva.height);
			www.LoadImageIntoTexture(avaOrig);
			uiAva.mainTexture = avaOrig;
			uiAva2.mainTexture = avaOrig;
		}
		www.Dispose();
	}

	/// <summary>
	/// Download for up to three widgets, each of which may be null and is then skipped. All of them
	/// end up sharing the single downloaded texture.
	/// </summary>
	private IEnumerator LoadAva(string path, UITexture uiAva, UITexture avaCount, UITexture avaPrize)
	{
		if (string.IsNullOrEmpty(path)) {
			yield break;
		}

		string url = GlobalData.URL2 + path;

		WWW www = new WWW(url);
		yield return www;
		if (www.error != null) {
			Debug.Log("can't load ava, path=" + url);
		}
		else {
			var avaOrig = new Texture2D(100, 100);
			www.LoadImageIntoTexture(avaOrig);
			if (avaCount != null) {
				if (avaCount.mainTexture == null) {
					avaCount.mainTexture = new Texture2D(100, 100);
				}
				avaCount.mainTexture = avaOrig;
			}
			if (avaPrize != null) {
				avaPrize.mainTexture = avaOrig;
			}
			if (uiAva != null) {
				uiAva.mainTexture = avaOrig;
			}
		}
		www.Dispose();
	}

	/// <summary>
	/// Translates seat u into curOpponentInd for UIScreenCards. Index 0 is the next seat (slot 03),
	/// 1 the seat opposite (slot 02) and 2 the previous seat (slot 04), which matches the slots
	/// SetUserInfo fills.
	/// </summary>
	public override void SetActivePlayer(int u)
	{
		if (_myPos == u) {
			UIScreenCards.runtime.ChangeTurnState(UIScreenCards.TurnState.Player);
		} else {
			if (_numPlayers == 2) {
				if (_mManager._game == GlobalData.GAME_TYPE.FoolTransfer
					|| _mManager._game == GlobalData.GAME_TYPE.FoolClassic
					|| _mManager._game == GlobalData.GAME_TYPE.Domino
					|| _mManager._game == GlobalData.GAME_TYPE.Belot
					|| _mManager._game == GlobalData.GAME_TYPE.Deberch
					) {
					// Two players: 1 for the games that put the opponent in slot 02, and 2 for
					// those that use slot 04.
					UIScreenCards.runtime.curOpponentInd = 1;
				} else {
					UIScreenCards.runtime.curOpponentInd = 2;
				}
				UIScreenCards.runtime.ChangeTurnState(UIScreenCards.TurnState.Opponent);
			} else if (_numPlayers == 3) {
				if (_myPos == 1) {
					UIScreenCards.runtime.curOpponentInd = (u == 2 ? 0 : u - 1);
				} else if (_myPos == 2) {
					UIScreenCards.runtime.curOpponentInd = (u == 1 ? 2 : 0);
				} else if (_myPos == 3) {
					UIScreenCards.runtime.curOpponentInd = (u == 1 ? 0 : 2);
				}
				UIScreenCards.runtime.ChangeTurnState(UIScreenCards.TurnState.Opponent);
			} else if (_numPlayers == 4) {
				if (_myPos == 1) {
					// For example, with _myPos 1, u = 2 gives 0, u = 3 gives 1 and u = 4 gives 2.
					UIScreenCards.runtime.curOpponentInd = u - 2;
				} else if (_myPos == 2) {
					UIScreenCards.runtime.curOpponentInd = (u == 1 ? 2 : (u == 3 ? 0 : 1));
				} else if (_myPos == 3) {
					UIScreenCards.runtime.curOpponentInd = (u == 4 ? 0 : (u == 2 ? 2 : 1));
				} else if (_myPos == 4) {
					UIScreenCards.runtime.curOpponentInd = (u == 1 ? 0 : (u == 2 ? 1 : 2));
				}
				UIScreenCards.runtime.ChangeTurnState(UIScreenCards.TurnState.Opponent);
			}
		}
	}

	/// <summary>
	/// Several seats can act at once. Timers restart first, and isMine tells TurnOnMany whether the
	/// local seat is among pls.
	/// </summary>
	public override void SetActivePlayer(int[] pls)
	{
		UIScreenCards.runtime.RestartTimers();
		var isMine = pls.Any(pl => pl == _myPos);
		UIScreenCards.runtime.TurnOnMany(pls, isMine, _myPos, _numPlayers);
	}

	public override void SetAvaGreen(int pl)
	{
		// Seat 0 means no one, so every frame is turned off.
		if (pl == 0) {
			UIScreenCards.runtime.TurnOffAll();
		} else {
			UIScreenCards.runtime.FrameSetGreen(pl, pl == _myPos, _myPos, _numPlayers);
		}
	}

	/// <summary>
	/// Requests a profile for idUser at seat posPl. The private overload below handles the reply.
	/// </summary>
	public override void LoadUserInfo(int idUser, int posPl)
	{
		NetworkManager.Instance.LoadProfileInfo(LoadUserInfo, idUser, posPl);
	}

	/// <summary>
	/// Reply format is "seat;uid;nick;avatarPath", separated by ';'. Every seat is recorded for the
	/// score panel; only 2-player tables are placed: seat 1 goes to slot 02 and any other seat to slot 04.
	/// </summary>
	private void LoadUserInfo(object sender, AnswerWebParams sendparams)
	{
		string[] datas = sendparams.text.Split(new[] { ';' });
		if (datas.Length < 2) {
			return;
		}
		int posPl = int.Parse(datas[0]);
		int uid = int.Parse(datas[1]);
		var info = new PlayerInfo();
		info.nick = datas[2].Length == 0 ? "AI" : datas[2];
		info.idPlayer = uid;
		info.posPl = posPl;
		_plsInfo.Add(info);
		Transform trAva = null;
		if (_numPlayers == 2) {
			trAva = posPl == 1 ? trAva_02 : trAva_04;
		}

		if (trAva == null) {
			Debug.Log("trAva is null");
			return;
		}
		trAva.FindChild("txtLogin").GetComponent<UILabel>().text = datas[2];
		// As in SetUserInfo, the slot is renamed to the uid text.
		trAva.name = datas[1];
		var uiAva = trAva.FindChild("timer").FindChild("avatar").FindChild("MaskedPanel").FindChild("avatar").GetComponent<UITexture>();
		var texture = _mManager.GetAva(uid);
		if (texture != null) {
			uiAva.mainTexture = texture;
		} else {
			// Null count and prize widgets, so only the seat avatar is set from datas[3].
			StartCoroutine(LoadAva(datas[3], uiAva, null, null));
		}
	}

	/// <summary>
	/// Does nothing if the dialog is already open, and blocks 3D table clicks while it is open.
	/// </summary>
	public override void GiveUpShow()
	{
		if (_panelGiveUp.activeSelf) {
			return;
		}
		_panelGiveUp.SetActive(true);
		GlobalData.game_3d_click = false;
	}

	public void GiveUpCancel()
	{
		_panelGiveUp.SetActive(false);
		// Table clicks come back only for someone who entered as a Player, so spectators stay
		// blocked.
		GlobalData.game_3d_click = _currGame.enterStatus == BaseGame.ENTER_STATUS.Player;
	}

	public void GiveUpYes()
	{
		// Only sends the request. The scene is torn down later in GameExitQuery when the server
		// replies.
		GameExit();
		_panelGiveUp.SetActive(false);
	}

	public override void GameExit()
	{
		NetworkManager.Instance.GameExit(GameExitQuery);
	}

	/// <summary>
	/// Runs on the exit reply. It hides the game panels, refreshes user info and messages, and
	/// returns chat to normal mode. A non-pro, non-admin user gets an interstitial ad. Then it
	/// shows the main page, loads the empty scene and drops MainManager's reference to the game
	/// last.
	/// </summary>
	private void GameExitQuery(object sender, AnswerWebParams sendparams)
	{
		Debug.Log("exit: " + sendparams.text);

		if (_panelCount != null) {
			_panelCount.SetActive(false);
		}
		if (_panelGiveUp != null) {
			_panelGiveUp.SetActive(false);
		}
		_currGame.gameObject.SetActive(false);
		_panelEnd.gameObject.SetActive(false);
		_darkScreen.SetActive(false);

		UIScreenMain.runtime.UpdateUserInfo();

		if (!UIScreenMain.runtime.IsPlayerPro() && !UIScreenManager.runtime._mManager.IsAdmin()) {
			GoogleMobileAd.StartInterstitialAd();
		}

		UIScreenManager.runtime._Messager.CheckMsgs(true);
		UIScreenChat.runtime._Chating.ChatNormalOn();

		UIScreenManager.runtime.ShowMainPage(false);
		UIScreenManager.runtime.SetGameRoot(null);
		_mManager.GoToEmptyScene();
		_mManager._baseGame = null;
	}

	/// <summary>
	/// Blocks table clicks while chat is open. ChatOff restores them only for a Player.
	/// </summary>
	public void ChatOn()
	{
		GlobalData.game_3d_click = false;
		UIScreenMain.runtime.BtnChatClicked();
	}

	public void ChatOff()
	{
		GlobalData.game_3d_click = _currGame.enterStatus == BaseGame.ENTER_STATUS.Player;
	}

	/// <summary>
	/// userName must parse as a positive user id other than the local user's. Names such as "my" or
	/// "opp_2" fail the parse and nothing opens.
	/// </summary>
	public void ProfileOpen(string userName)
	{
		if (UIScreenManager.runtime == null || UIScreenManager.runtime._mManager == null) {
			return;
		}
		var idUser = -1;
		if (int.TryParse(userName, out idUser)
			&& idUser != UIScreenManager.runtime._mManager._myId
			&& idUser > 0) {
			// Show profile page
			UIScreenProfile.runtime.ShowPlayerProfile(idUser);
			// The game UI root is handed to UIScreenManager and hidden while the profile screen is
			// shown.
			UIScreenManager.runtime.SetGameRoot(UI_RootGame);
			UI_RootGame.SetActive(false);
		}
	}

	/// <summary>
	/// The overloads differ only in delay (2 s by default) and in an optional score row to add once
	/// the table is built.
	/// </summary>
	public override void InitCounts(int numPls)
	{
		StartCoroutine(GameCounts(numPls, 2f, string.Empty));
	}

	public override void InitCounts(int numPls, float delay)
	{
		StartCoroutine(GameCounts(numPls, delay, string.Empty));
	}

	public override void InitCounts(int numPls, string count)
	{
		StartCoroutine(GameCounts(numPls, 2f, count));
	}

	/// <summary>
	/// Waits delay, then polls every 3 s until _plsInfo holds exactly numPls entries, so every
	/// seat's info has arrived. It then adds the header row from the first word of each nick in
	/// seat order. A non-empty count is added next and shown through SetCountOfGame.
	/// </summary>
	private IEnumerator GameCounts(int numPls, float delay, string count)
	{
		yield return new WaitForSeconds(delay);
		while (numPls != _plsInfo.Count) {
			yield return new WaitForSeconds(3f);
		}
		if (_plsInfo.Count == 2) {
			var arrayNick01 = GetPlayerInfo(1).nick.Split(new[] { ' ' });
			var arrayNick02 = GetPlayerInfo(2).nick.Split(new[] { ' ' });
			_countPart.AddCount(arrayNick01[0], arrayNick02[0]);
		} else if (_plsInfo.Count == 3) {
			var arrayNick01 = GetPlayerInfo(1).nick.Split(new[] { ' ' });
			var arrayNick02 = GetPlayerInfo(2).nick.Split(new[] { ' ' });
			var arrayNick03 = GetPlayerInfo(3).nick.Split(new[] { ' ' });
			_countPart.AddCount(arrayNick01[0], arrayNick02[0], arrayNick03[0]);
		} else if (_plsInfo.Count == 4) {
			var arrayNick01 = GetPlayerInfo(1).nick.Split(new[] { ' ' });
			var arrayNick02 = GetPlayerInfo(2).nick.Split(new[] { ' ' });
			var arrayNick03 = GetPlayerInfo(3).nick.Split(new[] { ' ' });
			var arrayNick04 = GetPlayerInfo(4).nick.Split(new[] { ' ' });
			_countPart.AddCount(arrayNick01[0], arrayNick02[0], arrayNick03[0], arrayNick04[0]);
		}
		if (count.Length != 0) {
			SetCountOfGame(count, true);
		}
	}

	/// <summary>
	/// Returns the first entry recorded for seat pos, so on duplicates the earliest reply wins. If
	/// no entry exists, it returns a new PlayerInfo(-1).
	/// </summary>
	private PlayerInfo GetPlayerInfo(int pos)
	{
		var info = new PlayerInfo(-1);
		foreach (var playerInfo in _plsInfo.Where(playerInfo => playerInfo.posPl == pos)) {
			info = playerInfo;
			break;
		}
		return info;
	}

	/// <summary>
	/// Toggles the score panel. Showing it re-lays the grid and slides to the saved position.
	/// Hiding it first saves the current position, then slides to y = -600, and MoveScaleObject
	/// deactivates the panel afterwards.
	/// </summary>
	public void ShowPanelCount()
	{
		if (_panelCount.activeSelf == false) {
			_panelCount.SetActive(true);
			_countPart._tableGride.repositionNow = true;
			StartCoroutine(MoveScaleObject(_panelCount, _saveCountPos.x, _saveCountPos.y, 0f, false));
		} else {
			_saveCountPos = new Vector2(_panelCount.transform.localPosition.x, _panelCount.transform.localPosition.y);
			StartCoroutine(MoveScaleObject(_panelCount, _saveCountPos.x, -600f, 0f, true));
		}
	}

	/// <summary>
	/// Adds one row with 2, 3 or 4 comma-separated values; other counts add nothing. The panel is
	/// opened only when showCounts is true and it is currently hidden, so a visible panel is never
	/// toggled shut from here.
	/// </summary>
	public override void SetCountOfGame(string count, bool showCounts = true)
	{
		var members = count.Split(new[] { ',' });
		if (members.Length == 4) {
			_countPart.AddCount(members[0], members[1], members[2], members[3]);
		} else if (members.Length == 3) {
			_countPart.AddCount(members[0], members[1], members[2]);
		} else if (members.Length == 2) {
			_countPart.AddCount(members[0], members[1]);
		}
		if (!showCounts || _panelCount.activeSelf) {
			return;
		}
		ShowPanelCount();
	}

	/// <summary>
	/// Tweens obj in local space over 0.25 s. When bHide is set, it waits delay + 0.25 s so the
	/// slide finishes before deactivation, for example 0.25 s with delay 0. The object deactivated
	/// is always _panelCount, not obj.
	/// </summary>
	private IEnumerator MoveScaleObject(GameObject obj, float posX, float posY, float delay, bool bHide)
	{
		iTween.MoveTo(obj, iTween.Hash("x", posX, "y", posY, "islocal", true, "time", 0.25f, "delay", delay, "easetype", "easeOutBack"));
		if (bHide == true) {
			yield return new WaitForSeconds(delay + 0.25f);
			_panelCount.SetActive(false);
		}
		yield return null;
	}
}
