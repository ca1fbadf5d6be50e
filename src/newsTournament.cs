/*
 * Keeps a grid of tournament items in step with the server. After 3 seconds, and then every 180
 * seconds, while online and not on the WebPlaying page, it requests the list for each tournament
 * type 1 to 20 that is not in play. It adds a grid child and a TournamentList entry for each
 * unseen record, refreshes known ones, and removes children of that type the reply no longer
 * lists. Child names hold "id,tid,field1,field2", which both matching and removal read back.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class newsTournament : MonoBehaviour {
	//LOBBY
	public GameObject _ItemPrefab;
	
	public UIGrid _tableGride;
	public UIScrollBar _tableScrollBar;
	public UIScrollView _tableScroll;
	
	public List<GameObject> _items = new List<GameObject>();
	
	//PRIVATE
	private MainManager _mManager;
	
	bool _bOpen = false;
	
	// Use this for initialization
	void Start () {
		GameObject go = GameObject.FindGameObjectWithTag("MainManager");
		if(go!=null) {
			_mManager = go.GetComponent<MainManager>();
		}
		
		if (_mManager != null) {
			StartCoroutine(ReadTournaments());
		}
		// The loop condition is first checked after the 3 second wait, so setting the flag after
		// StartCoroutine still lets the loop run.
		_bOpen = true;
	}
	
	IEnumerator ReadTournaments () {
		yield return new WaitForSeconds(3.0f);
		while(_bOpen) {
			if(GlobalData.isOnLine && _mManager._page != GlobalData.PAGES.WebPlaying) {
				List<Transform> trsBefore = _tableGride.GetChildList();
				bool bChanged = false;
				// Collects every child matched or created in this pass across all types; the
				// removal step treats only these as still listed.
				List<Transform> ListInUse = new List<Transform>();
				for(int tourn_id = 1; tourn_id <= 20; tourn_id ++) {
					if(GlobalData.IsGameInWorking(tourn_id)) continue;
					
					WWWForm form = new WWWForm();
					form.AddField("api", "tournaments");
					form.AddField("func", "get_list");
					form.AddField("tid", tourn_id);
					form.AddField("hash", _mManager.GetHash());
               		WWW wwwGet = new WWW(GlobalData.URL, form);
					yield return wwwGet;
				
					if(wwwGet.error != null){
						Debug.Log("get_list="+wwwGet.error);
					}else{
						if(wwwGet.text.Length > 0) {
							// A reply is records separated by ';' with fields separated by ',';
							// each record needs at least three fields, since fields 0 to 2 are
							// read. For tid 3 and record "15,2,a" the child is named "15,3,2,a".
							string[] tournaments = wwwGet.text.Split(';'); 
							foreach (string tournament in tournaments) {
								string[] oneTourn = tournament.Split(',');
								bool bNew = true;
								string nameItem = oneTourn[0]+","+tourn_id.ToString()+","+oneTourn[1]+","+oneTourn[2];
								foreach (Transform trServ in trsBefore) {
									string[] infStrServ = trServ.name.Split(',');//id, tid, cre, st
									// Only the first field is compared, against the snapshot taken
									// before this type's request, so a child with the same id
									// under any type counts as a match and is refreshed instead of
									// duplicated.
									if(infStrServ[0] == oneTourn[0]) {
										bNew = false;
										
										TournamentList.Instance.RefreshInfo(tourn_id,tournament);
										ListInUse.Add(trServ);
										break;
									}
								}
								if(bNew) {
									TournamentList.Instance.AddNewTournament(tourn_id, oneTourn);
									GameObject go = NGUITools.AddChild(_tableGride.gameObject, _ItemPrefab);
									go.name = nameItem;
									UILabel txtTourn = go.transform.FindChild("txtTourn").GetComponent<UILabel>();
									bChanged = true;
									ListInUse.Add(go.transform);
									// The caption is picked by tourn_id and ends with the record's
									// second field followed by "х".
									if(tourn_id == 1) {
										txtTourn.text = "Турнир по шахматам на "+oneTourn[1]+"х";
									} else if(tourn_id == 2) {
										txtTourn.text = "Турнир по шахматам-под. на "+oneTourn[1]+"х";
									} else if(tourn_id == 3) {
										txtTourn.text = "Турнир по шашкам на "+oneTourn[1]+"х";
									} else if(tourn_id == 4) {
										txtTourn.text = "Турнир по шашкам-под. на "+oneTourn[1]+"х";
									} else if(tourn_id == 5) {
										txtTourn.text = "Турнир по 2х шашкам на "+oneTourn[1]+"х";
									} else if(tourn_id == 6) {
										txtTourn.text = "Турнир по уголкам на "+oneTourn[1]+"х";
									} else if(tourn_id == 7) {
										txtTourn.text = "Турнир по кор.нардам на "+oneTourn[1]+"х";
									} else if(tourn_id == 8) {
										txtTourn.text = "Турнир по дл.нардам на "+oneTourn[1]+"х";
									} else if(tourn_id == 9) {
										txtTourn.text = "Турнир по дураку на "+oneTourn[1]+"х";
									} else if(tourn_id == 10) {
										txtTourn.text = "Турнир по дураку п. на "+oneTourn[1]+"х";
									} else if(tourn_id == 11) {
										txtTourn.text = "Турнир по деберцу на "+oneTourn[1]+"х";
									} else if(tourn_id == 12) {
										txtTourn.text = "Турнир по белоту на "+oneTourn[1]+"х";
									} else if(tourn_id == 13) {
										txtTourn.text = "Турнир по бриджу на "+oneTourn[1]+"х";
									} else if(tourn_id == 14) {
										txtTourn.text = "Турнир по тысячи на "+oneTourn[1]+"х";
									} else if(tourn_id == 15) {
										txtTourn.text = "Турнир по кингу на "+oneTourn[1]+"х";
									} else if(tourn_id == 16) {
										txtTourn.text = "Турнир по маджонку на "+oneTourn[1]+"х";
									} else if(tourn_id == 17) {
										txtTourn.text = "Турнир по реверси на "+oneTourn[1]+"х";
									} else if(tourn_id == 18) {
										txtTourn.text = "Турнир по домино на "+oneTourn[1]+"х";
									} else if(tourn_id == 19) {
										txtTourn.text = "Турнир по преферансу на "+oneTourn[1]+"х";
									} else if(tourn_id == 20) {
										txtTourn.text = "Турнир по ананасу на "+oneTourn[1]+"х";
									}
								}
							}
						}
					}
					// Re-reading the children includes items just added, so the count check below
					// compares against the current grid.
					trsBefore = _tableGride.GetChildList();
					if (wwwGet.error == null && ListInUse.Count != trsBefore.Count) {
						for(int i = 0; i < trsBefore.Count; i++) {
							bool bFound = false;
							Transform tr = trsBefore[i];
							
							if (tr != null) {
								string[] infTr = tr.name.Split(',');//id, tid, cre, st
								// A child is kept if its name has fewer than two fields, belongs
								// to another type, or was listed this pass. For example, if tid 3
								// showed child "12,3,..." and the reply lists only id 15, child 12
								// is removed from TournamentList and destroyed. An empty reply
								// without error removes every child of that type once the counts
								// differ.
								if (infTr.Length < 2 || infTr[1] != tourn_id.ToString() || ListInUse.Contains(tr)) {
									bFound = true;
								}
					
								if (bFound) 
									continue;
								
								TournamentList.Instance.RemoveTournament(tr.name);
								Destroy(tr.gameObject);
								
								bChanged = true;
							}
						}
					}
				}
				// The grid is repositioned and the scroll reset once per pass, after all twenty
				// types, and only if something was added or removed.
				if(bChanged) {
					_tableGride.Reposition();
					_tableScroll.ResetPosition();
				}
			}
			yield return new WaitForSeconds(180.0f);
			Debug.Log ("ReadTournaments()");
		}
	}
}
