/*
 * Keeps the scrollable list of tournament rows, one grid child per tournament, with each row's
 * data stored in its GameObject name as four comma-separated fields: tournament id, game type,
 * then two counts shown as field 3 over field 2. Rows are added, removed and filtered by type
 * here, and refreshed from server "get_list" replies through RefreshInfo, which passes every
 * update on to TournamentPage.RefreshTour. Clicking a row expands it with a detail prefab named
 * "full". activeItem and hoverItem remember the open and highlighted rows so the next click can
 * undo them first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TournamentList : MonoBehaviour {
	public Transform panelTourn;
	public GameObject itemTnmInList;
	public GameObject itemTournament;

	
	public UIGrid _tableGride;
	public UISmartGrid _grideSmart;
	public UIScrollBar _tableScrollBar;
	public UIScrollView _tableScroll;
	/// <summary>
	/// Row whose "full" panel is open; set only when OpenNewItem finishes and cleared by
	/// CloseActiveitem.
	/// </summary>
	public Transform activeItem;
	public Transform hoverItem;
	private MainManager _mManager;
	/// <summary>
	/// Set in Awake, so the last instance to wake is the one TournamentPage reaches.
	/// </summary>
	private static TournamentList instance;
	public static TournamentList Instance {
		get {
			return instance;
		}
	}

	void Awake() {
		instance = this;
	}	
	private void Start () {
		if(_mManager==null){
			GameObject objManager = GameObject.FindGameObjectWithTag("MainManager");
			if(objManager!=null){_mManager = objManager.GetComponent<MainManager>();}	
		}
		_grideSmart.ItemSize = UISmartGrid.ItemSizeType.Dynamic;
		_grideSmart.Direction = UISmartGrid.DirectionType.Vertical;
		_grideSmart.Alignement = UISmartGrid.AlignementType.LeftOrTop;
		_grideSmart.Reposition();
		_tableScroll.ResetPosition();
	}
	/// <summary>
	/// data holds the tournament id and the two counts. Example: id 5 with data {"17","8","3"}
	/// gives the row name "17,5,8,3" and the count label "3/8". Ids 1 to 20 each get a fixed title,
	/// and any other id keeps the prefab's title text.
	/// </summary>
	public void AddNewTournament(int id, string[] data){
		GameObject newIT = NGUITools.AddChild(_grideSmart.gameObject, itemTnmInList);
		newIT.name = data[0]+","+id+","+data[1]+","+data[2];
		UILabel txtGameName = newIT.transform.FindChild("txtNameTour").GetComponent<UILabel>();		
		newIT.transform.FindChild("txtNumPls").GetComponent<UILabel>().text = data[2]+"/"+data[1];
		
		if(id == 1){
			txtGameName.text = "Турнир по шахматам";
		}else if(id == 2){
			txtGameName.text = "Турнир по шахматам-поддавкам";
		}else if(id == 3){
			txtGameName.text = "Турнир по шашкам";
		}else if(id == 4){
			txtGameName.text = "Турнир по шашкам-поддавкам на";
		}else if(id == 5){
			txtGameName.text = "Турнир по шашкам 2х ходовым на";
		}else if(id == 6){
			txtGameName.text = "Турнир по уголкам";
		}else if(id == 7){
			txtGameName.text = "Турнир по коротким нардам";
		}else if(id == 8){
			txtGameName.text = "Турнир по длинным нардам на";
		}else if(id == 9){
			txtGameName.text = "Турнир по дураку";
		}else if(id == 10){
			txtGameName.text = "Турнир по дураку подкидному";
		}else if(id == 11){
			txtGameName.text = "Турнир по деберц";
		}else if(id == 12){
			txtGameName.text = "Турнир по белоту";
		}else if(id == 13){
			txtGameName.text = "Турнир по бриджу";
		}else if(id == 14){
			txtGameName.text = "Турнир по тысячи";
		}else if(id == 15){
			txtGameName.text = "Турнир по кингу на";
		}else if(id == 16){
			txtGameName.text = "Турнир по маджонку";
		}else if(id == 17){
			txtGameName.text = "Турнир по реверси";
		}else if(id == 18){
			txtGameName.text = "Турнир по домино";
		}else if(id == 19){
			txtGameName.text = "Турнир по преферансу";
		}else if(id == 20){
			txtGameName.text = "Турнир по ананасу";
		}
		_grideSmart.Reposition();
		_tableScroll.ResetPosition();
	}
	//----------------
	public void RefreshInfo(int trnType, string strName){
		List<Transform> trs = _grideSmart.GetChildList();
		for(int i=0; i<trs.Count; i++){
			string[] currInfo = trs[i].name.Split(',');
			string[] curr 	  = strName.Split(',');
			if(currInfo[0] == curr[0]){
				trs[i].name = curr[0] + "," + trnType.ToString() + "," +curr[1]+","+curr[2];
				trs[i].FindChild("txtNumPls").GetComponent<UILabel>().text = curr[2]+"/"+curr[1];
				//full
				if(activeItem!=null){
					string[] activeInfo = activeItem.name.Split(',');
					if(activeInfo[0] == curr[0]){
						activeItem.FindChild("full").FindChild("btnEnter").FindChild("txtPlsReg").GetComponent<UILabel>().text = curr[2]+"/"+curr[1];
						activeItem.FindChild("full").FindChild("btnRegistration").FindChild("txt").GetComponent<UILabel>().text = (int.Parse(activeInfo[0]) == _mManager._tournIdSitAndPlay ? "Отказаться" : "Регистрация");	
					}
				}
				break;
			}
		}
		TournamentPage.Instance.RefreshTour(trnType, strName);
	}
	//----------------
	public void CheckTournament(int idType){
		if(GlobalData.IsGameInWorking(idType)){return;}
		StartCoroutine(checkTournament(idType));
	}
	/// <summary>
	/// Only tournaments that were already rows when the request started are refreshed. Unknown ids
	/// in the reply are skipped, and no rows are added or removed here.
	/// </summary>
	IEnumerator checkTournament(int idType){
		List<Transform> trs =_grideSmart.GetChildList(); 
		WWWForm form = new WWWForm();
		form.AddField("api","tournaments");
		form.AddField("func","get_list");
		form.AddField("tid", idType);
		form.AddField("hash",_mManager.GetHash());
		WWW www = new WWW(GlobalData.URL, form);
		yield return www;
		if(!string.IsNullOrEmpty(www.error)){
			Debug.Log("get_list="+www.error);
		}else{
			string[] strTours = www.text.Split(';');
			foreach(string tour in strTours){
				string[] data = tour.Split(',');
				foreach(Transform tr in trs){
					string[] currInfo = tr.name.Split(',');
					if(currInfo[0] == data[0]){
						RefreshInfo(idType, tour);
						break;
					}
				}
			}
		}
	}
	//----------------
	public void RemoveTournament(string strId){
		List<Transform> trList = _grideSmart.GetChildList();
		Transform trItem = null;
		foreach(Transform tr in trList){
			if(tr.name == strId){trItem = tr; break;}
		}
		if(trItem==null){
			Debug.Log("can't del tournament: "+strId);
			return;
		}
		Destroy(trItem.gameObject);
		_grideSmart.Reposition();
		_tableScroll.ResetPosition();
	}
	//----------------
	public void ChangeTourType(string strType, bool val){
		List<Transform> trList = _grideSmart.GetChildList();
		for(int i=0; i<trList.Count; i++){
			string[] currInfo = trList[i].name.Split(',');
			if(currInfo[1] == strType){
				trList[i].gameObject.SetActive(val);
			}
		}
		_grideSmart.Reposition();
		_tableScroll.ResetPosition();
	}
	//----------------
	public void ShowTournamentDetail(string strId){
		List<Transform> trList = _grideSmart.GetChildList();
		Transform trItem = null;
		foreach(Transform tr in trList){
			if(tr.name == strId){trItem = tr; break;}
		}
		if(hoverItem != null){itemHoverOut(hoverItem);}
		if(activeItem != null){StartCoroutine(CloseActiveitem());}
		// activeItem is still set here, because CloseActiveitem runs only up to its first yield
		// before clearing it.
		if(activeItem != null && activeItem.name == strId){
			return;
		}
		float coef 	  = (activeItem!=null? 0.2f : 0);
		StartCoroutine(OpenNewItem(trItem, coef));
	}
	/// <summary>
	/// Matches field 1 parsed as an int, and includes hidden rows; TournamentPage builds its list
	/// from this.
	/// </summary>
	public List<Transform> GetTournaments(int iType){
		List<Transform> txns = _grideSmart.GetChildList();
		List<Transform> lstTxns = new List<Transform>();
		foreach(Transform tr in txns){
			string[] info = tr.name.Split(',');
			int id = int.Parse(info[1]);
			if(id == iType){
				lstTxns.Add(tr);
			}
		}			
		return lstTxns;
	}
	/// <summary>
	/// Lifts the existing children to y 5, then adds the panel at y 20. UpdatePosition keeps the
	/// current scroll place. activeItem is set only after a further 0.2 s, so a click during that
	/// time finds no open row.
	/// </summary>
	IEnumerator OpenNewItem(Transform trItem, float wait){		
		yield return new WaitForSeconds(wait);
		foreach(Transform tr in trItem){
			tr.localPosition = new Vector3(tr.localPosition.x, 5, 0);
		}

		GameObject goFull = NGUITools.AddChild(trItem.gameObject, itemTournament);
		goFull.name = "full";
		string[] info = trItem.name.Split(',');
		goFull.transform.FindChild("txtNumPls").GetComponent<UILabel>().text = info[2];
		goFull.transform.FindChild("btnEnter").FindChild("txtPlsReg").GetComponent<UILabel>().text = info[3]+"/"+info[2];
		if(int.Parse(info[0]) == _mManager._tournIdSitAndPlay){
			goFull.transform.FindChild("btnRegistration").FindChild("txt").GetComponent<UILabel>().text = "Отказаться";
		}
		goFull.transform.localPosition = new Vector3(0, 20, 0);
		trItem.FindChild("border").gameObject.SetActive(false);
		_grideSmart.Reposition();
		_tableScroll.UpdatePosition();
		yield return new WaitForSeconds(0.2f);
		activeItem = trItem;
	}
	/// <summary>
	/// Plays the panel's scale tween backwards and waits 0.2 s for it. Then it moves the children
	/// back to y 0, restores the border at y -20 and destroys the panel.
	/// </summary>
	IEnumerator CloseActiveitem(){	
		Transform full = activeItem.FindChild("full");
		full.GetComponent<TweenScale>().PlayReverse();
		yield return new WaitForSeconds(0.2f);
		foreach(Transform tr in activeItem){
			tr.localPosition = new Vector3(tr.localPosition.x, 0, 0);
		}
		activeItem.FindChild("border").gameObject.SetActive(true);
		activeItem.FindChild("border").localPosition = new Vector3(0, -20, 0);
		Destroy(full.gameObject);
		activeItem = null;
		_grideSmart.Reposition();
	}
	//--------------
	public void itemHoverOn(Transform trItem){
		// Byte values 248, 184 and 31 are scaled to Unity's 0 to 1 colour range.
		trItem.FindChild("txtTime").GetComponent<UILabel>().color = new Color(248.0f/255.0f, 184.0f/255.0f,31.0f/255.0f,1.0f);
		trItem.FindChild("txtNameTour").GetComponent<UILabel>().color = new Color(248.0f/255.0f, 184.0f/255.0f,31.0f/255.0f,1.0f);
		trItem.FindChild("txtNumPls").GetComponent<UILabel>().color = new Color(248.0f/255.0f, 184.0f/255.0f,31.0f/255.0f,1.0f);
		hoverItem = trItem;
	}
	public void itemHoverOut(Transform trItem){
		trItem.FindChild("txtTime").GetComponent<UILabel>().color = Color.white;
		trItem.FindChild("txtNameTour").GetComponent<UILabel>().color = Color.white;
		trItem.FindChild("txtNumPls").GetComponent<UILabel>().color = Color.white;
		hoverItem = null;
	}
}
