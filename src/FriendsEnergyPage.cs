/*
 * Slides a friends panel in from above the screen, fills its grid from a server list and slides it
 * back out. OnOpen starts the tween and the ReadPeople request. OnClose reverses the tween, and
 * TweenPosFinish hides the panel only when the finished slide was a close. ReadPeople reuses
 * existing grid rows by position and takes avatars from the MainManager cache, downloading them
 * with loadAva when they are absent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FriendsEnergyPage : MonoBehaviour {

	public Transform trPanel;
	private TweenPosition _tweenPos;
	
	/// <summary>
	/// True while a close slide runs, so TweenPosFinish knows to hide the panel and reset the
	/// tween.
	/// </summary>
	private bool _bOpenClose = false;
	
	//--	
	private MainManager _mManager;
	
	public GameObject _itemFriendPrefab;
	public UIGrid _grideFriend;
	public UIScrollView _viewFriend;	
	
	//============
	
	void Start () 
	{
		_tweenPos = trPanel.GetComponent<TweenPosition>();
		// MainManager is found by tag; if none exists, ReadPeople returns without requesting
		// anything.
		if(_mManager==null)
		{
			GameObject manObj = GameObject.FindGameObjectWithTag("MainManager");
			if(manObj!=null)
				_mManager = manObj.GetComponent<MainManager>();
		}
			
	}
	
	//============
	public void OnOpen()
	{
		_bOpenClose = false;
		_tweenPos.from = new Vector3(0, Screen.height, 0);
		_tweenPos.to = Vector3.zero;
		_tweenPos.PlayForward();

		StartCoroutine(ReadPeople());

		//==
		trPanel.gameObject.SetActive(true);
		
	}
	
	//============
	
	public void OnClose()
	{
		_bOpenClose = true;
		_tweenPos.ResetToBeginning();
		// The close slide starts from the panel's current position, so it begins wherever the
		// panel is.
		_tweenPos.from = trPanel.position;
		_tweenPos.to = new Vector3(0, Screen.height, 0);
		_tweenPos.PlayForward();
	}

	//============	
	public void TweenPosFinish()
	{
		_tweenPos.enabled = false;
		if(_bOpenClose)
		{
			trPanel.gameObject.SetActive(false);
			_bOpenClose = false;
			_tweenPos.ResetToBeginning();	
		}			
	}	
	
	//===================
	public void OnScroll(string elementName)
	{
		// Arrow buttons scroll the friend list by 18 units left or right; any other name is
		// ignored.
		if(elementName=="arrowL")
		{
			_viewFriend.Scroll(-18.0f);
		}
		else
		if(elementName=="arrowR")
		{
			_viewFriend.Scroll(18.0f);
		}
	}

	//============	
	
	public void ArskFriends()
	{
		OnClose();	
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
		form.AddField("list", 1);
		form.AddField("gid", 0);
		form.AddField("online", 0);
	   	WWW www = new WWW(GlobalData.URL, form);
		yield return www;
		if(!string.IsNullOrEmpty(www.error))
		{
			Debug.Log("get="+www.error);
		}	
		else
		if(www.text != "not" && www.text != string.Empty)
		{
			List<Transform> trs = _grideFriend.GetChildList();			
			string[] temp = www.text.Split(';');
			
			int index = 0;
			bool bNeedRepos = false;
			
			foreach(string str in temp)
			{
				string[] mess = str.Split(',');
				int idUser = int.Parse(mess[0]); 
				GameObject item = null;
				if(index<trs.Count)
				{
					item = trs[index].gameObject;
				}
				else
				{					
					item = NGUITools.AddChild (_grideFriend.gameObject, _itemFriendPrefab);	
					bNeedRepos = true;
				}
	
				// A row is refilled only when its name differs from the entry's id, so unchanged
				// rows keep their avatar and toggle state.
				if(mess[0]!=item.name)
				{
					item.name = mess[0];						
					
					item.transform.FindChild("login").GetComponent<UILabel>().text = mess[1];
					item.transform.FindChild("btnCheck01").GetComponent<UIToggle>().value = false;
					
					Texture2D txAva = _mManager.GetAva(idUser);
					if(txAva!=null)
					{						
						item.transform.FindChild("ava").GetComponent<UITexture>().mainTexture = txAva;	
					}
					else
					{
						StartCoroutine(loadAva(mess[2],idUser,mess[1],item));	
					}											
				}
				
				// With 5 rows and 3 entries, diff is 2, so the last two rows are removed from the
				// grid and destroyed.
				if(trs.Count>temp.Length)
				{
					int diff = trs.Count-temp.Length;
					for(int a=0;a<diff;a++)
					{
						_grideFriend.RemoveChild(trs[trs.Count-1-a].transform);
						Destroy(trs[trs.Count-1-a].gameObject);						
					}
					bNeedRepos=true;
				}
				
				if(bNeedRepos)
				{
					_grideFriend.Reposition();	
					_viewFriend.ResetPosition();
				}
				index++;
			}				
			
		}
	}		
	IEnumerator loadAva(string path,int idUser,string login,GameObject item)
	{
		// An empty path leaves the row's avatar untouched. A downloaded texture is shown on the
		// row and added to MainManager's cache, so later ReadPeople calls use it without
		// downloading.
		if(string.IsNullOrEmpty(path))
			yield break;
		
		string url = GlobalData.URL2+path;
		WWW www = new WWW(url);
		yield return www;
		if(!string.IsNullOrEmpty(www.error))
		{
			Debug.Log("ava: "+www.error);
		}	
		else
		{
			// LoadImageIntoTexture replaces the 32x32 placeholder size with the image's own size.
			Texture2D txAva = new Texture2D(32, 32);
			www.LoadImageIntoTexture(txAva);
			
			UITexture txtAva = item.transform.FindChild("ava").GetComponent<UITexture>();
			txtAva.mainTexture = txAva;	

			_mManager.AddAvaItem(idUser,path,login,txAva);			
		}
		www.Dispose();
	}	
}
