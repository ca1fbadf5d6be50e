/*
 * Drives a friends list panel: opening it slides the panel down from above the screen with a
 * position tween and fetches the list from the server, then rebuilds grid rows from the
 * semicolon-separated reply. Row buttons pass a friend id string to messaging, the gift shop or
 * removal, and a removal refetches the list once the server replies "ok". TweenPosFinish reads
 * _bOpenClose to decide whether to hide this panel or the profile panel, so each open or close
 * sets that flag before playing the tween. Server calls need the MainManager found by tag in
 * Start; without it they return at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FriendListPage : MonoBehaviour
{
	
	public GameObject modalFriends;	
	
	private MainManager _mManager;
	
	private static FriendListPage instance;
	public static FriendListPage Instance { 	get{ return instance;} }	
	
	public GameObject _itemFriendPrefab;
	public UIGrid _grideFriend;
	public UIScrollBar _scrollBarFriend;
	public UIScrollView _viewFriend;
	
	public UILabel txtNumFriends;
	
	private TweenPosition _tweenPos;
	
	/// <summary>
	/// True while the running tween is a close, false while it is an open.
	/// </summary>
	private bool _bOpenClose = false;
	
	
	//============	

	void Awake () 
	{
		instance = this;
	}

	//============
	
	public bool IsOpen()
	{
		if(modalFriends==null)
			return false;
		return modalFriends.activeSelf;
		
	}	
	
	void Start () 
	{
		if(_mManager==null)
		{
			GameObject manObj = GameObject.FindGameObjectWithTag("MainManager");
			if(manObj!=null)
				_mManager = manObj.GetComponent<MainManager>();
		}
		
		// OnShow, BackTween and OnClose all use _tweenPos, so they rely on Start having run with
		// modalFriends assigned.
		_tweenPos = modalFriends.GetComponent<TweenPosition>();
	}

	//============	
	
	public void OnShow()
	{
		if(ProfilePage.Instance.IsOpen())
			ProfilePage.Instance.MoveToEnd();

		StartCoroutine(ReadPeople());

		//==
		_bOpenClose = false;
		// The panel starts one screen height above the origin and tweens down to zero.
		modalFriends.transform.position = new Vector3(0, Screen.height, 0);
		_tweenPos.ResetToBeginning();
		_tweenPos.from = new Vector3(0, Screen.height, 0);
		_tweenPos.to = Vector3.zero;
		_tweenPos.PlayForward();

		//==
		
		SoundManager.Instance.OpenWindow();
		modalFriends.SetActive(true);
	}
	
	//=========	

	public void BackTween()
	{
		_bOpenClose = true;
		_tweenPos.ResetToBeginning();
		_tweenPos.from = modalFriends.transform.position;
		_tweenPos.to = new Vector3(0, Screen.height, 0);
		_tweenPos.PlayForward();
	}
	
	public void OnClose()
	{
		// The profile panel is reactivated before this panel slides away, because finishing an
		// open hides it in TweenPosFinish.
		ProfilePage.Instance._modalProfile.SetActive(true);
		if(ProfilePage.Instance.IsOpen())
		{
			ProfilePage.Instance.BackTween();
		}		
		
		
		_bOpenClose = true;
		_tweenPos.ResetToBeginning();
		_tweenPos.from = modalFriends.transform.position;
		_tweenPos.to = new Vector3(0, Screen.height, 0);
		_tweenPos.PlayForward();
	}

	/// <summary>
	/// After a close, this hides the panel and clears the flag; after an open, it hides the profile
	/// panel underneath.
	/// </summary>
	public void TweenPosFinish()
	{
		_tweenPos.enabled = false;
		if(_bOpenClose)
		{
			modalFriends.SetActive(false);
			_bOpenClose = false;
			_tweenPos.ResetToBeginning();	
		}
		else
		{
			ProfilePage.Instance._modalProfile.SetActive(false);	
		}		
	}
	
	//=========	

	public void MsgFromFriend(string strId,Transform trBtnMsg)
	{
		// int.Parse throws if the id string is not a whole number.
		int idFriend = int.Parse(strId);
		
	   	TweenPosition _tweenPosMsgSh = MessagerPage.Instance._modalMessageShort.GetComponent<TweenPosition>();

	   	// The short message starts at the button's x and at half its parent's y plus 100; for
	   	// example, a parent y of -300 gives -50.
	   	_tweenPosMsgSh.from = new Vector3(trBtnMsg.localPosition.x ,(trBtnMsg.parent.localPosition.y/2)+100);	   	
		Debug.Log("twPos="+_tweenPosMsgSh.from.ToString());
	
		MessagerPage.Instance.MsgShortSetPlayer(idFriend);
		MessagerPage.Instance.OpenShortMsg(idFriend,MessagerPage.OpenFrom.No);
	}

	//=======
	
	public void GiftFromFriend(string strId)
	{
		int idFriend = int.Parse(strId);
		ShopPage.Instance._pageGift.SetUser(idFriend);
		ShopPage.Instance.OpenShopGiftFirst();
	}

	//=======
	
	public void RemoveFriend(string strId)
	{
		int idFriend = int.Parse(strId);
		StartCoroutine(RemoveFriend(idFriend));
	}

	IEnumerator RemoveFriend(int id)
	{
		if(_mManager==null)
			yield break;
		
		WWWForm form = new WWWForm();
		form.AddField("api", "user");
		form.AddField("func", "friends_del");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("guid", id);
	   	WWW www = new WWW(GlobalData.URL, form);
		yield return www;
		// Only the exact reply "ok" triggers a refetch; any other text is logged.
		if(www.error!=null)
		{
			Debug.Log("friends_del="+www.error);
		}			
		else
		if(www.text != "ok")
		{
			Debug.Log("not work: friends_del="+id);
		}
		else
		if(www.text == "ok")
		{
			StartCoroutine(ReadPeople());
		}
		www.Dispose();		
	}

	//=======		
	
	IEnumerator ReadPeople()
	{
		if(_mManager==null)
			yield break;
		
		
		WWWForm form = new WWWForm();
		form.AddField("api", "chat");
		form.AddField("func", "get_footer_list");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("list", 2);
		form.AddField("gid", 0);
		form.AddField("online", 0);
	   	WWW www = new WWW(GlobalData.URL, form);
		yield return www;
		if(www.error!=null)
		{
			Debug.Log("get="+www.error);
		}	
		else
		if(www.text != "not" && www.text != string.Empty)
		{
			List<Transform> trs = _grideFriend.GetChildList();
			// Each entry reads as id, login and avatar path separated by commas, and the count
			// label shows the number of entries.
			string[] temp = www.text.Split(';');
			txtNumFriends.text = temp.Length.ToString();
			
			int index = 0;
			bool bNeedRepos = false;
			foreach(string str in temp)
			{
				string[] mess = str.Split(',');
				int idUser = int.Parse(mess[0]); 
				GameObject item = null;
				// Existing rows are reused in order by index; a new row is added only when the
				// entries outnumber the rows.
				if(index<trs.Count)
				{
					item = trs[index].gameObject;
				}
				else
				{					
					item = NGUITools.AddChild (_grideFriend.gameObject, _itemFriendPrefab);	
					bNeedRepos = true;
				}
	
				// Each row's name holds the user id, so a row that already shows the same id at
				// this index keeps its login and avatar.
				if(mess[0]!=item.name)
				{
					item.name = mess[0];						

					item.transform.FindChild("login").GetComponent<UILabel>().text = mess[1];
				
					Texture2D txAva = _mManager.GetAva(idUser);
					if(txAva!=null)
					{						
						item.transform.FindChild("ava").GetComponent<UITexture>().mainTexture = txAva;	
					}
					else
					{
						// When the manager has no cached avatar, the row is filled later by
						// LoadAva.
						StartCoroutine(LoadAva(mess[2],idUser,mess[1],item));	
					}											
				}
				
				// If the grid has more rows than entries, the trailing extras are removed; for
				// example, five rows and three entries drop the last two.
				if(trs.Count>temp.Length)
				{
					int diff = trs.Count-temp.Length;
					for(int a=0;a<diff;a++)
					{
						_grideFriend.RemoveChild(trs[trs.Count-1-a].transform);
						Destroy(trs[trs.Count-1-a].gameObject);						
					}
					bNeedRepos = true;
				}
				
				if(bNeedRepos)
				{
					_grideFriend.Reposition();	
					_viewFriend.ResetPosition();
				}	
								
				index++;
			}	
			
		}
		else
		{
			// No friends left ("not" or an empty reply): the old rows and count go.
			foreach(Transform tr in _grideFriend.GetChildList())
				Destroy(tr.gameObject);
			txtNumFriends.text = "0";
		}
	}	
	
	IEnumerator LoadAva(string path,int idUser,string login,GameObject item)
	{
		if(string.IsNullOrEmpty(path))
			yield break;
		
		string url = GlobalData.URL2+path;
		WWW www = new WWW(url);
		yield return www;
		if(www.error!=null)
		{
			Debug.Log("ava: "+www.error);
		}	
		else
		{
			// LoadImageIntoTexture resizes the texture to the downloaded image, so 50 by 50 is
			// only the starting size.
			Texture2D txAva = new Texture2D(50, 50);
			www.LoadImageIntoTexture(txAva);
			
			UITexture txtAva = item.transform.FindChild("ava").GetComponent<UITexture>();
			txtAva.mainTexture = txAva;	
			
			// The texture is cached in the manager, so a later rebuild takes it from GetAva
			// instead of downloading it again.
			_mManager.AddAvaItem(idUser,path,login,txAva);
		}
		www.Dispose();
	}
	
}
