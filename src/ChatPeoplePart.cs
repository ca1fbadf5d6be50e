/*
 * Shows a people list in an NGUI grid, chosen by three tabs whose index 1, 2 or 3 is sent as the
 * list field of get_chat_list. While enabled, a coroutine re-requests the list every 5 seconds
 * except on the WebPlaying page, and each tab click requests it at once. ParsingString reuses the
 * pooled rows in _items in order, adds rows when the reply is longer, and trims extra rows from
 * the end, so rows are updated in place. It also repositions the grid when ChatPage raises
 * OnResizeAction.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
public class ChatPeoplePart : MonoBehaviour 
{
	// menadger
	private MainManager _mManager;
	// person prefab
	public GameObject _ItemPrefab;
	// grid
	public UIGrid _tableGride;
	public UIScrollBar _tableScrollBar;
	public UIScrollView _tableScroll;
	// btns
	public UIButton _btnAll;
	public UIButton _btnFriends;
	public UIButton _btnCommand;
	// item peoples
	public List<GameObject> _items = new List<GameObject>();
	// show index list 1=all, 2=frends, 3=command
	private int _indexShow = 1; 
	// flag read online
	private bool _bReadPeople = true;

	// getListOnline
	public int GetListOnline()
	{
		// Returns 0 for the first tab and 1 for either of the others.
		if (_indexShow == 1)
			return 0;
		return 1;
	}

	// onClickBtnAll
	public void onClickBtnAll()
	{
		if (_indexShow == 1)
			return;
		// The chosen tab gets depth 6 so it draws on top. The tab it replaces drops back to 5 for
		// friends or 4 for the other two.
		if (_indexShow == 2)
			_btnFriends.transform.GetComponent<UISprite>().depth = 5;
		else if (_indexShow == 3)
			_btnCommand.transform.GetComponent<UISprite>().depth = 4;
		_btnAll.transform.GetComponent<UISprite>().depth = 6;
		_indexShow = 1;
		_btnAll.normalSprite = "btnBack_04On";
		_btnFriends.normalSprite = "btnBack_05Off";
		_btnCommand.normalSprite = "btnBack_04Off";
		// clear grid
		_tableGride.GetChildList().Clear();
		// Requests the new list immediately instead of waiting for the next poll.
		StartCoroutine(Reading());
		// sound
		SoundManager.Instance.ClickTab();
	}
	// onClickBtnFriends
	public void onClickBtnFriends()
	{
		if (_indexShow == 2)
			return;
		if (_indexShow == 1)
			_btnAll.transform.GetComponent<UISprite>().depth = 4;
		else if (_indexShow == 3)
			_btnCommand.transform.GetComponent<UISprite>().depth = 4;
		_btnFriends.transform.GetComponent<UISprite>().depth = 6;
		_indexShow = 2;
		_btnFriends.normalSprite = "btnBack_05On";
		_btnAll.normalSprite = "btnBack_04Off";
		_btnCommand.normalSprite = "btnBack_04Off";
		// clear grid
		_tableGride.GetChildList().Clear();
		StartCoroutine(Reading());
		// sound
		SoundManager.Instance.ClickTab();
	}
	// onClickBtnCommand
	public void onClickBtnCommand()
	{
		if (_indexShow == 3)
			return;
		if (_indexShow == 1)
			_btnAll.transform.GetComponent<UISprite>().depth = 4;
		else if (_indexShow == 2)
			_btnFriends.transform.GetComponent<UISprite>().depth = 5;
		_btnCommand.transform.GetComponent<UISprite>().depth = 6;
		_indexShow = 3;
		_btnAll.normalSprite = "btnBack_04Off";
		_btnFriends.normalSprite = "btnBack_05Off";
		_btnCommand.normalSprite = "btnBack_04On";
		// clear grid
		_tableGride.GetChildList().Clear();
		StartCoroutine(Reading());
		// sound
		SoundManager.Instance.ClickTab();
	}

	// start() - при загрузке сцены
	private void Start()
	{
		// create MainManager
		GameObject mManager = GameObject.FindGameObjectWithTag("MainManager");
		if (mManager != null)
			_mManager = mManager.GetComponent<MainManager>();
		// onClickBtnAll
		onClickBtnAll();
		// read online users
		StartCoroutine(ReadPeople(3.1f));
	}

	void OnEnable()
	{
		// Subscribed only while enabled, so a disabled panel ignores resizes.
		ChatPage.OnResizeAction += OnResize;
		// read online users
		_bReadPeople = true;
		// On the first enable _mManager is still null because OnEnable runs before Start, so Start
		// begins polling then. Later enables restart polling here.
		if (_mManager != null)
			StartCoroutine(ReadPeople(3.1f));
	}

	void OnDisable()
	{
		ChatPage.OnResizeAction -= OnResize;
		_bReadPeople = false;
	}

	void OnResize() 
	{ 
		if (_tableGride != null) 
		{  
			_tableGride.Reposition(); 
			_tableScroll.ResetPosition(); 
		} 
	}

	// read online users
	private System.Collections.IEnumerator ReadPeople(float delayTime)
	{
		// delay
		yield return new WaitForSeconds(delayTime);
		// if off page
		if (_mManager == null)
			yield break;
		while(_bReadPeople)
		{
			// Starts a new Reading every 5 s, whether or not the previous one has finished.
			if (_mManager._page != GlobalData.PAGES.WebPlaying)
				StartCoroutine(Reading());
			yield return new WaitForSeconds(5f);
		}
	}
	// reding
	private System.Collections.IEnumerator Reading()
	{
		if (GlobalData.isOnLine)
		{
			WWWForm form = new WWWForm();
			form.AddField("api", "chat");
			form.AddField("func", "get_chat_list");
			form.AddField("hash", _mManager.GetHash());
			form.AddField("list", _indexShow);
			WWW www = new WWW(GlobalData.URL, form);
			yield return www;
			if (www.error != null)
				Debug.Log("get=" + www.error);
			else
			{
				// A reply other than "not" or empty is parsed. An empty body clears every row,
				// while "not" leaves the rows unchanged.
				if (www.text != "not" && www.text != string.Empty)
					ParsingString(www.text, true);
				else if (www.text.Length == 0) // no people
				{
					ClearItems();
				}
			}
			www.Dispose();
		}
	}

	// parsing this string
	private void ParsingString(string strAnswer, bool bAdd)
	{
		// create new items
		string[] records = strAnswer.Split(';');
		// shift index
		int shiftIndex = 0;
		// flag reding
		bool bFlag = false;
		// People are separated by ';', and each is "id,name,avatarPath". For example,
		// "7,bob,a.png;9,ann," gives two rows.
		foreach (string line in records)
		{
			string[] parameters = line.Split(',');
			int idUser = int.Parse(parameters[0]); // id
			string nameUser = parameters[1]; // name
			string path = parameters[2]; // ava

			GameObject item = null;
			// Record i reuses pooled row i. A new prefab row is added only when the pool runs out.
			if (shiftIndex < _items.Count)
				item = _items[shiftIndex];
			else if (bAdd)
			{
				item = NGUITools.AddChild(_tableGride.gameObject, _ItemPrefab);
				_items.Add(item);
				bFlag = true;
			}


			// check for bAdd & name
			if (bAdd && parameters[0] != item.name)
			{
				item.transform.FindChild("login").GetComponent<UILabel>().text = nameUser;
				item.name = parameters[0];
				// set avatar
				Texture2D bufAva = _mManager.GetAva(idUser);
				if (bufAva != null)
				{
					UITexture bufTxt = item.transform.FindChild("ava").GetComponent<UITexture>();
					// Cached avatars are scaled to 32x32 before display.
					bufTxt.mainTexture = Image.scaleTexture(bufAva, 32, 32);
				}
				else
					StartCoroutine(LoadAva(path, idUser, parameters[1], item));
			}


			// remove old transforms? 
			if (_items.Count > records.Length)
			{
				// Runs on the first record, trimming from the end. For example, 5 pooled rows and
				// 3 records remove the last 2. Later records then see equal counts.
				int amountFor = _items.Count - records.Length;
				for (int i = 0; i < amountFor; i++)
				{
					_tableGride.RemoveChild(_items[_items.Count - 1].transform);
					Destroy(_items[_items.Count - 1].gameObject);
					_items.RemoveAt(_items.Count - 1);
				}
				bFlag = true;
			}
			// Repositions only when rows were added or removed.
			if (bFlag)
			{
				_tableGride.Reposition();
				_tableScroll.ResetPosition();
			}
			shiftIndex++;
		}
	}

	// ClearItems
	private void ClearItems()
	{
		// Empties the pool and destroys every grid child, so the next reply builds fresh rows.
		_items.Clear();

		List<Transform> items = _tableGride.GetChildList();
		foreach (Transform child in items)
			Destroy(child.gameObject);
		items.Clear();
	}

	// load ava from url
	private System.Collections.IEnumerator LoadAva(string path, int idUser, string login, GameObject item)
	{
		if (string.IsNullOrEmpty(path))
			yield break;

		string url = GlobalData.URL2 + path;
		WWW www = new WWW(url);
		yield return www;
		if (www.error != null)
		{
			Debug.Log("Ava: " + www.error + " url=" + url);
		}
		else
		{
			UITexture txtAva = item.transform.FindChild("ava").GetComponent<UITexture>();
			// The texture starts at the avatar widget's size before the downloaded image is loaded
			// into it.
			Texture2D texAva = new Texture2D(txtAva.width, txtAva.height);
			www.LoadImageIntoTexture(texAva);
			txtAva.mainTexture = texAva;
			_mManager.AddAvaItem(idUser, path, login, texAva);
		}
		www.Dispose();
	}	
}
