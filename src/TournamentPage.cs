/*
 * Runs the tournament screen: a list of description rows copied from TournamentList for the
 * current game type, the join and leave requests, and a 4- or 8-player bracket filled from
 * "get_info" replies. The tournament the player is registered in is kept in
 * MainManager._tournIdSitAndPlay, with -1 meaning none. TournamentComeIn uses it to choose join,
 * leave, or leave-then-join. A successful request updates that state, relabels the row's button
 * and calls TournamentList.CheckTournament, whose replies come back here through RefreshTour.
 * SetTournamentData fills the bracket slots with logins and avatars, caching avatars it loads in
 * MainManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public struct Tournament{
	public int id;
	public int maxPlayer;
	public int currentPl;
	public GameObject item;
	public Tournament (int id){
		this.id = -1;
		this.maxPlayer = 0;
		this.currentPl = 0;
		this.item = null;
	}
}
public class TournamentPage : MonoBehaviour{
	/// <summary>
	/// Set in Awake; TournamentList and other screens reach the page through Instance.
	/// </summary>
	private static TournamentPage instance;
	public static TournamentPage Instance {
		get {
			return instance;
		}
	}

	void Awake() {
		instance = this;
	}	
	/// <summary>
	/// Last bracket string applied. SetTournamentData clears the slots only when a new string
	/// differs from a non-empty one.
	/// </summary>
	private string prevString = string.Empty;
	public Transform trEveryWeek;
	public Transform trTournamentLists;
	public Transform trInTournament;
	public GameObject _itemDescTour;
	public List<Tournament> _tourns;
	public UIGrid tourGrid;
	public UIScrollView tourScrollView;
	public UIScrollBar tourScrollBar;
	
	public GameObject _itemTournament_4;
	public GameObject _itemTournament_8;
	/// <summary>
	/// Bracket in use, either found under trInTournament or created by AddTournamentTable; null
	/// means there is none.
	/// </summary>
	GameObject        _itemTour;
	
	public 	GameObject 		modalWinLoss;
	private MainManager 	_mManager;
	//---------------------------------
	public void SetManager(MainManager manager){
		_mManager = manager;
	}
	//---------------------------------
	void Start()
	{
		GameObject objManager = GameObject.FindGameObjectWithTag("MainManager");
		if(objManager!=null){
			_mManager = objManager.GetComponent<MainManager>();
			// When a registration is already held, the screen opens on that tournament's game
			// type.
			if(_mManager._tournIdSitAndPlay != -1){
				GlobalData.game_ss_type = _mManager._tournGameType;
			}	
		}
		_tourns = new List<Tournament>();
	}
	//---------------------------------
	public void ShowList(){
		HideAll();
		trEveryWeek.gameObject.SetActive(false);
		trTournamentLists.gameObject.SetActive(true);
	}
	//---------------------------------
	public void ShowEveryWeek(){
		HideAll();
		trEveryWeek.gameObject.SetActive(true);
		trTournamentLists.gameObject.SetActive(false);
	}
	//---------------------------------
	public void HideAll(){
		ClearAllTournaments();
		trInTournament.gameObject.SetActive(false);		
		ReadTournamentList();
	}
	//---------------------------------
	void ReadTournamentList(){
		List<Transform> trTnm = TournamentList.Instance.GetTournaments(GlobalData.game_ss_type);
		foreach(Transform trItem in trTnm){
			GameObject goFull = NGUITools.AddChild(tourGrid.gameObject, _itemDescTour);
			goFull.name = trItem.name;
			string[] info = trItem.name.Split(',');
			goFull.transform.FindChild("txtNumPls").GetComponent<UILabel>().text = info[2];
			goFull.transform.FindChild("btnEnter").FindChild("txtPlsReg").GetComponent<UILabel>().text = info[3]+"/"+info[2];
			if(int.Parse(info[0]) == _mManager._tournIdSitAndPlay){
				goFull.transform.FindChild("btnRegistration").FindChild("txt").GetComponent<UILabel>().text = "Отказаться";
				goFull.transform.FindChild("btnEnter").gameObject.SetActive(true);
			}
			
		}
		tourGrid.Reposition();
		tourScrollView.ResetPosition();
	}
	//---------------------------------
	public void RefreshTour(int trnType, string strName){		
		List<Transform> trTnm = tourGrid.GetChildList();
		for(int i=0; i<trTnm.Count; i++){
			string[] currInfo = trTnm[i].name.Split(',');
			string[] curr 	  = strName.Split(',');
			if(currInfo[0] == curr[0]){
				trTnm[i].name = curr[0] + "," + trnType.ToString() + "," +curr[1]+","+curr[2];
				trTnm[i].FindChild("btnEnter").FindChild("txtPlsReg").GetComponent<UILabel>().text = curr[2]+"/"+curr[1];		
				trTnm[i].FindChild("btnRegistration").FindChild("txt").GetComponent<UILabel>().text = (int.Parse(currInfo[0]) == _mManager._tournIdSitAndPlay ? "Отказаться" : "Регистрация");	
			}
		}	
	}
	//---------------------------------
	void ClearAllTournaments(){
		List<Transform> trTmn = tourGrid.GetChildList(); 
		for(int i=0; i<trTmn.Count; i++){
			trTmn[i].parent = null;
			Destroy(trTmn[i].gameObject);
		}
		// The rows are taken off the grid first, as Destroy waits for the end of the frame, so a
		// list refilled in the same frame does not count them.
		trTmn.Clear();
		tourGrid.Reposition();
		tourScrollView.ResetPosition();
		tourScrollBar.value = 0;
	}
	//--------------
	public void TournamentComeIn(string strId, Transform tour){
		string[] info = strId.Split(',');
		int curID 	  = int.Parse(info[0]);
		int iType 	  = int.Parse(info[1]);
		GlobalData.game_ss_type = iType;
		_mManager._tournGameType = iType;
		if(_mManager._tournIdSitAndPlay == -1){
			StartCoroutine(tournamentComeIn(curID, tour));			
		}else if(_mManager._tournIdSitAndPlay == curID){
			StartCoroutine(tournamentExit(tour));
		}else if(_mManager._tournIdSitAndPlay != curID && _mManager._tournIdSitAndPlay != -1){
			List<Transform> trTmn = tourGrid.GetChildList();
			Transform trOld = null;
			foreach(Transform trt in trTmn){
				string[] currInfo = trt.name.Split(',');
				if(int.Parse(currInfo[0]) == _mManager._tournIdSitAndPlay){trOld = trt; break;}
			}
			StartCoroutine(ExitFromOneAndEnterToAnotheTournament(curID, trOld, tour));
		}	
	}
	//--------------
	IEnumerator ExitFromOneAndEnterToAnotheTournament(int newId, Transform oldTour, Transform newTour){
		StartCoroutine(tournamentExit(oldTour));		
		yield return new WaitForSeconds(0.5f);
		while(_mManager._tournIdSitAndPlay!=-1){
			yield return new WaitForSeconds(0.2f);			
			Debug.Log("ExitFromOneAndEnterToAnotheTournament");
		}
		StartCoroutine(tournamentComeIn(newId, newTour));
	}
	//--------------
	IEnumerator tournamentComeIn(int id, Transform tour){
		WWWForm form = new WWWForm();	
		form.AddField("api","tournaments");
		form.AddField("func","go");
		form.AddField("tid", id);
		form.AddField("hash",_mManager.GetHash());
		WWW www = new WWW(GlobalData.URL, form);
		yield return www;
		if(www.error!=null){				
			Debug.Log("go="+www.error);
		}else{
			Debug.Log("go="+www.text);
			if(www.text == "ok"){
				_mManager._tournIdSitAndPlay = id;
				_mManager._tournGameType     = GlobalData.game_ss_type;
				tour.FindChild("btnRegistration").FindChild("txt").GetComponent<UILabel>().text = "Отказаться";
				TournamentList.Instance.CheckTournament(_mManager._tournGameType);
				PreLoadGame.Instance.TournamentCheck();
				PreLoadGame.Instance.TournamentGetInfo();
			}
		}
		www.Dispose();		
	}
	//--------------
	IEnumerator tournamentExit(Transform tour){
		WWWForm form = new WWWForm();
		form.AddField("api","tournaments");
		form.AddField("func","exit");
		form.AddField("hash",_mManager.GetHash());
		form.AddField("tid", _mManager._tournIdSitAndPlay);
		WWW wwwWait = new WWW(GlobalData.URL, form);
		yield return wwwWait;
		if(wwwWait.error != null){
			Debug.Log("tournaments check Error: "+wwwWait.error);
		}else{
			if(wwwWait.text == "ok"){
				if(tour != null)
					tour.FindChild("btnRegistration").FindChild("txt").GetComponent<UILabel>().text = "Регистрация";	
				// Called before the ids are reset so it still gets the old game type. Its reply
				// arrives after the reset, so the refreshed labels read as unregistered.
				TournamentList.Instance.CheckTournament(_mManager._tournGameType);			
				_mManager._tournIdSitAndPlay = -1;
				_mManager._tournGameType     = -1;
			}else{
				Debug.Log("tournaments exit: "+wwwWait.text);
			}
		}
		wwwWait.Dispose();
	}
	//--------------
	public void TournamentGetInfo(string strId){
		StartCoroutine(tournamentGetInfo(strId));
	}
	//--------------
	IEnumerator tournamentGetInfo(string strId){
		string[] strInfo = strId.Split(',');
		int id 		     = int.Parse(strInfo[0]);
		trTournamentLists.gameObject.SetActive(false);
		trInTournament.gameObject.SetActive(true);
		trInTournament.FindChild("tour_4").gameObject.SetActive(false);
		trInTournament.FindChild("tour_8").gameObject.SetActive(false);
		WWWForm form = new WWWForm();
		form.AddField("api","tournaments");
		form.AddField("func","get_info");
		form.AddField("hash",_mManager.GetHash());
		form.AddField("tid",id);		
		WWW www = new WWW(GlobalData.URL, form);
		yield return www;
		if(www.error!=null){				
			Debug.Log("tournaments get_info Error: "+www.error);
			yield break;
		}		
		if(www.text.Length > 0){SetTournamentData(www.text);}
	}
	//--------------
	public void SetTournamentData(string strData){
		Debug.Log("get_info="+strData);
		string[] data   = strData.Split(';');
		string[] tourIF = data[0].Split(',');
		int maxPl = int.Parse(tourIF[0]);
		int currPl = 0;
		
		// Only sizes 4 and 8 select a bracket, and a null _itemTour ends the update.
		if(maxPl == 4){
			_itemTour = trInTournament.FindChild("tour_4").gameObject;
		}else if(maxPl == 8){
			_itemTour = trInTournament.FindChild("tour_8").gameObject;
		}
		if(_itemTour==null){return;}
		_itemTour.SetActive(true);
		int isWin = int.Parse(tourIF[1]);
		// The result window opens when the winner field is this player and the window is not
		// already showing.
		if(isWin == _mManager._myId && !modalWinLoss.activeSelf){
			ShowWinLoss(isWin, 0, 0);
		}
		
		// Old logins and avatars are cleared only when the data changed, so a repeated identical
		// poll leaves the slots as they are.
		if(prevString.Length > 0 && prevString != strData){
			if(maxPl == 4){
				Transform trEl = _itemTour.transform.FindChild("pl_left_02");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_left_03");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_right_02");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_right_03");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_left_01");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_right_01");
				ClearElem(trEl);
			}else if(maxPl == 8){
				Transform trEl = _itemTour.transform.FindChild("pl_left_04");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_left_05");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_left_06");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_left_07");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_right_04");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_right_05");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_right_06");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_right_07");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_left_02");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_left_03");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_right_02");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_right_03");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_left_01");
				ClearElem(trEl);
				trEl = _itemTour.transform.FindChild("pl_right_01");
				ClearElem(trEl);
			}	
		}
		prevString = strData;
		for(int i=1;i<data.Length;i++){
			string[] pair = data[i].Split('|');
			foreach(string strIDs in pair){
				string[] plsIds = strIDs.Split(',');
				for(int k=0; k<2;k++){
					int id = int.Parse(plsIds[k]);
					// Zero entries take no slot. An unknown user still advances currPl, so later
					// players keep their positions.
					if(id!=0){
						UserData currUser = _mManager.GetUser(id);
						if(currUser.id == -1){
							_mManager.AddLogs("can't find user"+id+" for tournament!");
							currPl++;
							continue;
						}
						Transform trUser = null;
						if(maxPl == 4){
							if(currPl==0){
								trUser = _itemTour.transform.FindChild("pl_left_02");
							}else if(currPl==1){
								trUser = _itemTour.transform.FindChild("pl_left_03");
							}else if(currPl==2){
								trUser = _itemTour.transform.FindChild("pl_right_02");
							}else if(currPl==3){
								trUser = _itemTour.transform.FindChild("pl_right_03");
							}else if(currPl==4){
								trUser = _itemTour.transform.FindChild("pl_left_01");
							}else if(currPl==5){
								trUser = _itemTour.transform.FindChild("pl_right_01");
							}
							currPl++;
						}else if(maxPl == 8){
							if(currPl==0){
								trUser = _itemTour.transform.FindChild("pl_left_04");
							}else if(currPl==1){
								trUser = _itemTour.transform.FindChild("pl_left_05");
							}else if(currPl==2){
								trUser = _itemTour.transform.FindChild("pl_left_06");
							}else if(currPl==3){
								trUser = _itemTour.transform.FindChild("pl_left_07");
							}else if(currPl==4){
								trUser = _itemTour.transform.FindChild("pl_right_04");
							}else if(currPl==5){
								trUser = _itemTour.transform.FindChild("pl_right_05");
							}else if(currPl==6){
								trUser = _itemTour.transform.FindChild("pl_right_06");
							}else if(currPl==7){
								trUser = _itemTour.transform.FindChild("pl_right_07");
							}else if(currPl==8){
								trUser = _itemTour.transform.FindChild("pl_left_02");
							}else if(currPl==9){
								trUser = _itemTour.transform.FindChild("pl_left_03");
							}else if(currPl==10){
								trUser = _itemTour.transform.FindChild("pl_right_02");
							}else if(currPl==11){
								trUser = _itemTour.transform.FindChild("pl_right_03");
							}else if(currPl==12){
								trUser = _itemTour.transform.FindChild("pl_left_01");
							}else if(currPl==13){
								trUser = _itemTour.transform.FindChild("pl_right_01");
							}
							currPl++;
						}
						// A count past the slot table leaves trUser null; it is logged and
						// skipped.
						if(trUser==null){
							_mManager.AddLogs("Error: trUser = null, currentPl="+currPl);
							continue;
						}
						trUser.FindChild("loginTXT").GetComponent<UILabel>().text = currUser.login;
						Texture2D text2D = _mManager.GetAva(currUser.id);	
						// The avatar object is renamed to the user id. A cached texture is shown
						// at once; otherwise loadAva fetches it.
						GameObject txtAva = trUser.GetComponent<InfoId>()._itemAva;	
						txtAva.name = currUser.id.ToString();
						if(text2D!=null){
							UITexture ut = txtAva.GetComponent<UITexture>();
							ut.mainTexture = text2D;
							ut.MakePixelPerfect();
						}else{			
							StartCoroutine(loadAva(currUser.strAvaPath, currUser.id, currUser.login, txtAva));
						}
					}
				}
			}
		}
	}
	//--------------
	void ClearElem(Transform trEl){
		trEl.FindChild("loginTXT").GetComponent<UILabel>().text = "{login}";
		UITexture ut = trEl.GetComponent<InfoId>()._itemAva.GetComponent<UITexture>();
		ut.mainTexture = null;
		ut.MarkAsChanged();		
	}
	//--------------
	public void AddTournamentTable(int maxPl){
		GameObject prefabTour = (maxPl == 4? _itemTournament_4 : _itemTournament_8);
		_itemTour = NGUITools.AddChild(tourGrid.gameObject, prefabTour);
		prevString = string.Empty;
		tourGrid.Reposition();
		tourScrollView.ResetPosition();
		tourScrollBar.value = (maxPl == 4? 1 : 0.5f);
	}
	//--------------
	public void RemoveTournamentTable(){
		if(_itemTour==null){return;}
		tourGrid.RemoveChild(_itemTour.transform);
		tourGrid.Reposition();
		tourScrollView.ResetPosition();
		Destroy(_itemTour);
		_itemTour = null;
		prevString = string.Empty;
	}
	//--------------
	public bool IsItemTournament(){
		if(_itemTour == null){return false;}
		return true;
	}
	//--------------
	public void ShowWinLoss(int idWin, int idSec, int idFird){
		bool isWin = (_mManager._myId == idWin || _mManager._myId == idSec || _mManager._myId == idFird? true : false );
		if(isWin){
			modalWinLoss.transform.FindChild("txtOnLogo").GetComponent<UILabel>().text = "Победа!";	
		}else{
			modalWinLoss.transform.FindChild("txtOnLogo").GetComponent<UILabel>().text = "Поражение!";	
		}
		modalWinLoss.SetActive(true);
	}
	//--------------
	IEnumerator loadAva(string path, int idUser, string login, GameObject item){
		string url = GlobalData.URL2+path;
		WWW www = new WWW(url);					
		yield return www;
		if (www.error != null) {
			Debug.Log("ava: "+ www.error);
		}else{
			Texture2D text2D = new Texture2D(50,50);
			www.LoadImageIntoTexture(text2D);
			
			UITexture ut = item.GetComponent<UITexture>();
			ut.mainTexture = text2D;
			ut.MakePixelPerfect();
			_mManager.AddAvaItem(idUser, path, login, text2D);
		}
		www.Dispose();
	}
}
