/*
 * Keeps a scrolling strip of people on the main page in step with the server, and drives the tab
 * buttons that choose which list it shows. A polling loop started from Start or OnEnable calls
 * ReadingPeople every few seconds. ReadingPeople posts the selected list id and the all/online
 * flag, then hands the reply to ParsingString. ParsingString reuses, adds or removes item objects
 * to match the reply and fills names and avatars from MainManager's cache or through LoadAva.
 * onClickDownList and AllOrOnline change the tab state and force an immediate reload with the grid
 * hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class DownListOnMainPage : MonoBehaviour
{
/// <summary>
/// Found by tag in Start. If no such object exists it stays null, and the polling loop ends before
/// its first request.
/// </summary>
private MainManager _mManager;
public ChatPage _chatPage;
public PreLoadGame _preLoadPage;
public ChatPeoplePart _peoplePage;
	
public GameObject _ItemPrefab;
public UIGrid _tableGride;
public UIScrollView _tableScroll;
/// <summary>
/// Item objects in the order of the last reply: index i shows record i, and each item's name is the
/// user id it currently displays.
/// </summary>
public List<GameObject> _items = new List<GameObject>();
	
public UIButton btnDown01, btnDown02, btnDown03, 
				btnDown04, btnDown05, btnDown06;
public GameObject btnDown04_01, btnDown04_02;

	/// <summary>
	/// List id sent as "list". It is 0 until the first selection; then 1–3 mean btnDown01–03, 4 and
	/// 5 the two sub-buttons of btnDown04, 6 btnDown05 and 7 btnDown06.
	/// </summary>
	int _currentBtnPress;
	/// <summary>
	/// Sent as "online": 0 for everyone, 1 for online only. Every tab change resets it to 0 to
	/// match the "all" sub-button that TurnOnBtns highlights.
	/// </summary>
	int _online;
	bool _bReadPeople = true;

	void Start ()
	{
		GameObject mMobj = GameObject.FindGameObjectWithTag("MainManager");
	if(mMobj != null)
		_mManager = mMobj.GetComponent<MainManager>();
		
	StartCoroutine(ReadPeople(5f));
		
	// Because _currentBtnPress is still 0, the btnDown01 branch of onClickDownList has no earlier
	// tab to restore.
	StartCoroutine(ClickDownList(btnDown01.name, 1f));
	}
	
	void OnEnable() 
	{
	ChatPage.OnResizeAction += OnResize;
	_bReadPeople = true;	
	// On the first activation OnEnable runs before Start, so _mManager is still null here and only
	// Start launches the loop. Later re-enables launch it from here.
	if(_mManager != null)
	StartCoroutine(ReadPeople(5f));
	}

	void OnDisable() 
	{
	ChatPage.OnResizeAction -= OnResize;
	_bReadPeople = false;
	}

	void OnResize()
	{
		if(_tableGride == null)
		return;

	_tableGride.Reposition();
	_tableScroll.ResetPosition();
	}
	
	public void OnScroll(string elementName)
	{		
		// Any other element name scrolls nothing but still plays the click sound.
		if(elementName == "arrowL")
		{	
		_tableScroll.Scroll(0.265f);
		}
		else if(elementName == "arrowR")
		{	
		_tableScroll.Scroll(-0.265f);
		}
	SoundManager.Instance.ClickOn();
	}

	/// <summary>
	/// Polls every delayTime seconds while the component is enabled. OnDisable ends the loop;
	/// OnEnable starts it again.
	/// </summary>
	IEnumerator ReadPeople(float delayTime)
	{
		yield return new WaitForSeconds(delayTime);
		
		if(_mManager == null)
		yield break;
	
		while(_bReadPeople)
		{
		// While the page is WebPlaying no request is made, but the loop keeps waiting and
		// checking.
		if(_mManager._page != GlobalData.PAGES.WebPlaying)
		StartCoroutine(ReadingPeople(false));

		yield return new WaitForSeconds(delayTime);
		Debug.Log("ReadPeople()");
		}
	}

	IEnumerator ReadingPeople(bool isHide)
	{
		yield return new WaitForSeconds(0.4f);

		// When isHide is set, the grid is hidden while the request is in flight and shown again on
		// every path below.
		if(isHide)
		_tableGride.gameObject.SetActive(false);
	
	if(GlobalData.isOnLine)
	{
		WWWForm form = new WWWForm();
		form.AddField("api", "chat");
		form.AddField("func", "get_footer_list");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("list", _currentBtnPress);
		// The game type is sent while the preload page is open; otherwise the chat page's current
		// type is sent.
		form.AddField("gid", _preLoadPage.IsOpen() ? GlobalData.game_ss_type : _chatPage.GetChatType());
		form.AddField("online", _online);
		WWW www = new WWW(GlobalData.URL, form);
		yield return www;
		
		if(isHide)
		_tableGride.gameObject.SetActive(true);

		if(www.error != null)
		{
		Debug.Log("get="+www.error);	
		}
		else
		{
		// A reply of "not" leaves the shown items untouched, while an empty body removes them all.
		if(www.text != "not" && www.text != String.Empty)
		{
		ParsingString(www.text);
		}

		if(www.text.Length == 0)
		ClearItems();
		}

		www.Dispose();
	}
	else if(isHide)
	_tableGride.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// The reply is records separated by ';', each being "id,name,avatarPath". For example,
	/// "12,Ann,a/12.png;40,Bob," yields two records, and Bob's empty path makes LoadAva return at
	/// once.
	/// </summary>
	void ParsingString(string strAnswer)
	{
	string[] strtxt = strAnswer.Split(";"[0]);
	
	bool isReposit = false;
	int i = 0;
		
	foreach(string txt in strtxt)
	{
	string[] nametxt = txt.Split(","[0]);
	
	// int.Parse throws on a non-numeric first field, so the whole update stops at that record.
	int idUs = int.Parse(nametxt[0]);
	
	GameObject item = null;
	
	// Slots are reused by position, so only records beyond the current item count create new
	// prefab instances.
	if(i < _items.Count)
	{
	item = _items[i];
	}
	else
	{	
	item = NGUITools.AddChild(_tableGride.gameObject, _ItemPrefab);
	_items.Add(item);	
	isReposit = true;
	}

	// An item whose name already equals the id is left alone, so a reply with the same users in
	// the same order changes no labels or textures.
	if(nametxt[0] != item.name)
	{
	item.name = nametxt[0];
	item.transform.FindChild("txt").GetComponent<UILabel>().text = nametxt[1];
		
	// The cached texture is used if MainManager has one; otherwise the avatar is downloaded and
	// LoadAva fills this item later.
	Texture2D tAva = _mManager.GetAva(idUs);

	if(tAva != null)
	{
	item.transform.FindChild("ava").GetComponent<UITexture>().mainTexture = tAva;
	}
	else
	{	
	StartCoroutine(LoadAva(nametxt[2], idUs, nametxt[1], item));
	}
	}

	// Surplus items are removed from the end. For example, 5 items and 3 records give d = 2,
	// removing items 4 and 3. After that the counts match, so later passes do nothing here.
	if(_items.Count > strtxt.Length)
	{
	int d = _items.Count-strtxt.Length;

	for(int k=0; k<d; k++)
	{
	_tableGride.RemoveChild(_items[_items.Count-1].transform);
	Destroy(_items[_items.Count-1].gameObject);
	_items.RemoveAt(_items.Count-1);	
	}
	
	isReposit = true;
	}
	
	// The grid is relaid out only after items were added or removed.
	if(isReposit && _tableScroll != null)
	{
		_tableGride.Reposition();
		_tableScroll.ResetPosition();
	}
		
	i++;
	}
	}

	/// <summary>
	/// Items are deactivated first, then detached from the grid and destroyed.
	/// </summary>
	void ClearItems()
	{
	foreach(GameObject item in _items)
	item.SetActive(false);
	
	for(int i=0; i<_items.Count; i++)
	{
		_tableGride.RemoveChild(_items[i].transform);
		Destroy(_items[i].gameObject);
		_items.RemoveAt(i);
		// RemoveAt shifts the rest down, so i-- keeps the loop at index 0 until the list is empty.
		i--;
	}
	}

	/// <summary>
	/// Handles the "all"/"online" sub-buttons of the current tab. It highlights the pressed one,
	/// dims its sibling, sets _online and reloads.
	/// </summary>
	public void AllOrOnline(UIButton btn)
	{	
	Transform tr = null;

	string strOther = string.Empty;

	if(btn.name == "all")
	{
	btn.normalSprite = "plashka_06";
	btn.transform.GetComponent<UISprite>().depth = 2;

	_online = 0;
	strOther = "online";
	}
	else if(btn.name == "online")
	{
	btn.normalSprite = "plashka_06";
	btn.transform.GetComponent<UISprite>().depth = 2;
		
	_online = 1;
	strOther = "all";
	}
	
	// Only tabs 1, 2, 3, 6 and 7 carry all/online children. For 4 and 5, tr stays null and no
	// sibling is dimmed.
	if(_currentBtnPress == 1)
	tr = btnDown01.transform.FindChild(strOther);
	else if(_currentBtnPress == 2)
	tr = btnDown02.transform.FindChild(strOther);
	else if(_currentBtnPress == 3)
	tr = btnDown03.transform.FindChild(strOther);
	else if(_currentBtnPress == 6)
	tr = btnDown05.transform.FindChild(strOther);
	else if(_currentBtnPress == 7)
	tr = btnDown06.transform.FindChild(strOther);
	
	if(tr != null)
	{
	tr.GetComponent<UIButton>().normalSprite = "plashka_07";
	tr.GetComponent<UISprite>().depth = 1;
	}

	StartCoroutine(ReadingPeople(true));
	}
	
	/// <summary>
	/// Hides every tab's sub-buttons, then selects btnName after delayTime seconds.
	/// </summary>
	IEnumerator ClickDownList(string btnName, float delayTime)
	{
	//turn off buttons
	btnDown01.transform.FindChild("all").gameObject.SetActive(false);
	btnDown01.transform.FindChild("online").gameObject.SetActive(false);
	
	btnDown02.transform.FindChild("all").gameObject.SetActive(false);
	btnDown02.transform.FindChild("online").gameObject.SetActive(false);
	
	btnDown03.transform.FindChild("all").gameObject.SetActive(false);
	btnDown03.transform.FindChild("online").gameObject.SetActive(false);
	
	btnDown04.transform.FindChild("btnDown04_01").gameObject.SetActive(false);
	btnDown04.transform.FindChild("btnDown04_02").gameObject.SetActive(false);

	btnDown05.transform.FindChild("all").gameObject.SetActive(false);
	btnDown05.transform.FindChild("online").gameObject.SetActive(false);

	btnDown06.transform.FindChild("all").gameObject.SetActive(false);
	btnDown06.transform.FindChild("online").gameObject.SetActive(false);
	
	yield return new WaitForSeconds(delayTime);

	onClickDownList(btnName);
	}
	
	/// <summary>
	/// Switches the selected tab. The previous tab gets back its resting depth, hover and normal
	/// sprites, and its sub-buttons are hidden. The new tab shows its disabledSprite, moves to
	/// depth 15 and gets its sub-buttons turned on. Clicking the already selected tab changes no
	/// state.
	/// </summary>
	public void onClickDownList(string btnName)
	{
	Transform tr = null;
	
	//id=1,текущий,все чаты
	if(btnName == btnDown01.name)	
	{
	if(_currentBtnPress != 1)
	{
	UIButton btn = null;
	
	// Each tab has a fixed resting depth, lower than the selected depth of 15, so the selected tab
	// draws above its neighbours.
	if(_currentBtnPress == 2)
	{
	btn = btnDown02;
	btnDown02.transform.GetComponent<UISprite>().depth = 8;
	btnDown02.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 3)
	{
	btn = btnDown03;
	btnDown03.transform.GetComponent<UISprite>().depth = 7;
	btnDown03.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 6)
	{
	btn = btnDown05;
	btnDown05.transform.GetComponent<UISprite>().depth = 5;
	btnDown05.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 7)
	{
	btn = btnDown06;
	btnDown06.transform.GetComponent<UISprite>().depth = 4;
	btnDown06.hoverSprite = "plashkaOver_03";
	}
	// Ids 4 and 5 both belong to btnDown04, whose sub-buttons are named differently from
	// "all"/"online", so they are handled separately.
	if(_currentBtnPress == 4 || _currentBtnPress == 5)
	{
	btnDown04.normalSprite = "plashkaOver_04";
	btnDown04.transform.GetComponent<UISprite>().depth = 6;
	btnDown04.hoverSprite = "plashkaOver_03";
	btnDown04.transform.FindChild("btnDown04_01").gameObject.SetActive(false);
	btnDown04.transform.FindChild("btnDown04_02").gameObject.SetActive(false);
	}
	else if(btn != null)
	{
	btn.normalSprite = "plashkaOver_04";
	btn.transform.FindChild("all").gameObject.SetActive(false);
	btn.transform.FindChild("online").gameObject.SetActive(false);
	}

	_currentBtnPress = 1;
	_online = 0;
		
	btnDown01.normalSprite = btnDown01.disabledSprite;
	btnDown01.hoverSprite = btnDown01.disabledSprite;
	btnDown01.transform.GetComponent<UISprite>().depth = 15;
	
	tr = btnDown01.transform;
	}
	}
	//id=2,все чаты
	else if(btnName == btnDown02.name)	
	{
	if(_currentBtnPress != 2)
	{
	UIButton btn = null;
	
	if(_currentBtnPress == 1)
	{
	btn = btnDown01;
	btnDown01.transform.GetComponent<UISprite>().depth = 9;
	btnDown01.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 3)
	{
	btn = btnDown03;
	btnDown03.transform.GetComponent<UISprite>().depth = 7;
	btnDown03.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 6)
	{
	btn = btnDown05;
	btnDown05.transform.GetComponent<UISprite>().depth = 5;
	btnDown05.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 7)
	{
	btn = btnDown06;
	btnDown06.transform.GetComponent<UISprite>().depth = 4;
	btnDown06.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 4 || _currentBtnPress == 5)
	{
	btnDown04.normalSprite = "plashkaOver_04";
	btnDown04.transform.GetComponent<UISprite>().depth = 6;
	btnDown04.hoverSprite = "plashkaOver_03";
	btnDown04.transform.FindChild("btnDown04_01").gameObject.SetActive(false);
	btnDown04.transform.FindChild("btnDown04_02").gameObject.SetActive(false);
	}
	else if(btn != null)
	{
	btn.normalSprite = "plashkaOver_04";
	btn.transform.FindChild("all").gameObject.SetActive(false);
	btn.transform.FindChild("online").gameObject.SetActive(false);
	}
		
	_currentBtnPress = 2;
	_online = 0;
			
	btnDown02.normalSprite = btnDown02.disabledSprite;
	btnDown02.hoverSprite = btnDown02.disabledSprite;
	btnDown02.transform.GetComponent<UISprite>().depth = 15;	
	
	tr = btnDown02.transform;
	}
	}	
	//id=3,октрытый чат
	else if(btnName == btnDown03.name)	
	{
	if(_currentBtnPress != 3)
	{
	UIButton btn = null;
	
	if(_currentBtnPress == 1)
	{
	btn = btnDown01;
	btnDown01.transform.GetComponent<UISprite>().depth = 9;
	btnDown01.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 2)
	{
	btn = btnDown02;
	btnDown02.transform.GetComponent<UISprite>().depth = 8;
	btnDown02.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 6)
	{
	btn = btnDown05;
	btnDown05.transform.GetComponent<UISprite>().depth = 5;
	btnDown05.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 7)
	{
	btn = btnDown06;
	btnDown06.transform.GetComponent<UISprite>().depth = 4;
	btnDown06.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 4 || _currentBtnPress == 5)
	{
	btnDown04.normalSprite = "plashkaOver_04";
	btnDown04.transform.GetComponent<UISprite>().depth = 6;
	btnDown04.hoverSprite = "plashkaOver_03";
	btnDown04.transform.FindChild("btnDown04_01").gameObject.SetActive(false);
	btnDown04.transform.FindChild("btnDown04_02").gameObject.SetActive(false);
	}
	else if(btn != null)
	{
	btn.normalSprite = "plashkaOver_04";
	btn.transform.FindChild("all").gameObject.SetActive(false);
	btn.transform.FindChild("online").gameObject.SetActive(false);
	}
		
	_currentBtnPress = 3;
	_online = 0;
			
	btnDown03.normalSprite = btnDown03.disabledSprite;
	btnDown03.hoverSprite = btnDown03.disabledSprite;
	btnDown03.transform.GetComponent<UISprite>().depth = 15;	
	
	tr = btnDown03.transform;
	}
	}
	//id=4,общий рейтинг
	else if(btnName == btnDown04.name || btnName == btnDown04_01.name)	
	{
	if(_currentBtnPress != 4)
	{
	UIButton btn = null;
	
	if(_currentBtnPress == 1)
	{
	btn = btnDown01;
	btnDown01.transform.GetComponent<UISprite>().depth = 9;
	btnDown01.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 2)
	{
	btn = btnDown02;
	btnDown02.transform.GetComponent<UISprite>().depth = 8;
	btnDown02.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 3)
	{
	btn = btnDown03;
	btnDown03.transform.GetComponent<UISprite>().depth = 7;
	btnDown03.hoverSprite = "plashkaOver_03";	
	}
	if(_currentBtnPress == 6)
	{
	btn = btnDown05;
	btnDown05.transform.GetComponent<UISprite>().depth = 5;
	btnDown05.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 7)
	{
	btn = btnDown06;
	btnDown06.transform.GetComponent<UISprite>().depth = 4;
	btnDown06.hoverSprite = "plashkaOver_03";
	}
	// Coming from id 5 restores nothing, because that state lives on btnDown04 itself.
	if(btn != null)	
	{
	btn.normalSprite = "plashkaOver_04";
	btn.transform.FindChild("all").gameObject.SetActive(false);
	btn.transform.FindChild("online").gameObject.SetActive(false);
	}
		
	_currentBtnPress = 4;
	btnDown04.transform.GetComponent<UISprite>().depth = 15;
	btnDown04.hoverSprite = btnDown04.disabledSprite;
	_online = 0;

	// tr stays null in this branch, so the all/online sub-buttons are not turned on for tab 4.
	StartCoroutine(TurnOnBtns(btnDown04.transform, "btnDown04_01", "btnDown04_02"));

	// The main sprite is switched only when the tab itself was clicked. A sub-button click from id
	// 5 keeps the tab's current sprite.
	if(btnName == btnDown04.name)
	{
	btnDown04.normalSprite = btnDown04.disabledSprite;
	}
	}
	}
	//id=5,звезды
	else if(btnName == btnDown04_02.name)
	{
	// Only swaps the highlight between btnDown04's two sub-buttons. _online keeps its value, and
	// no tab sound plays because TurnOnBtns is not started.
	if(_currentBtnPress != 5)
	{
	btnDown04.transform.FindChild("btnDown04_02").GetComponent<UIButton>().normalSprite = "plashka_06";
	btnDown04.transform.FindChild("btnDown04_02").GetComponent<UISprite>().depth = 2;
	btnDown04.transform.FindChild("btnDown04_01").GetComponent<UIButton>().normalSprite = "plashka_07";;
	btnDown04.transform.FindChild("btnDown04_01").GetComponent<UISprite>().depth = 1;

	_currentBtnPress = 5;
	}		
	}
	//id=6,последние посетители
	else if(btnName == btnDown05.name)	
	{
	if(_currentBtnPress != 6)
	{
	UIButton btn = null;
	
	if(_currentBtnPress == 1)
	{
	btn = btnDown01;
	btnDown01.transform.GetComponent<UISprite>().depth = 9;
	btnDown01.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 2)
	{
	btn = btnDown02;
	btnDown02.transform.GetComponent<UISprite>().depth = 8;
	btnDown02.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 3)
	{
	btn = btnDown03;
	btnDown03.transform.GetComponent<UISprite>().depth = 7;
	btnDown03.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 7)
	{
	btn = btnDown06;
	// Here btnDown06 goes back to depth 11, while the other branches give it 4.
	btnDown06.transform.GetComponent<UISprite>().depth = 11;
	btnDown06.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 4 || _currentBtnPress == 5)
	{
	btnDown04.normalSprite = "plashkaOver_04";
	btnDown04.transform.GetComponent<UISprite>().depth = 6;
	btnDown04.hoverSprite = "plashkaOver_03";
	btnDown04.transform.FindChild("btnDown04_01").gameObject.SetActive(false);
	btnDown04.transform.FindChild("btnDown04_02").gameObject.SetActive(false);
	}
	else if(btn != null)
	{
	btn.normalSprite = "plashkaOver_04";
	btn.transform.FindChild("all").gameObject.SetActive(false);
	btn.transform.FindChild("online").gameObject.SetActive(false);
	}
		
	_currentBtnPress = 6;
	_online = 0;
			
	btnDown05.normalSprite = btnDown05.disabledSprite;
	btnDown05.hoverSprite = btnDown05.disabledSprite;
	btnDown05.transform.GetComponent<UISprite>().depth = 15;	
	
	tr = btnDown05.transform;
	}
	}
	//id=7,подарки
	else if(btnName == btnDown06.name)	
	{
	if(_currentBtnPress != 7)
	{
	UIButton btn = null;
	
	if(_currentBtnPress == 1)
	{
	btn = btnDown01;
	btnDown01.transform.GetComponent<UISprite>().depth = 9;
	btnDown01.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 2)
	{
	btn = btnDown02;
	btnDown02.transform.GetComponent<UISprite>().depth = 8;
	btnDown02.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 3)
	{
	btn = btnDown03;
	btnDown03.transform.GetComponent<UISprite>().depth = 7;
	btnDown03.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 6)
	{
	btn = btnDown05;
	btnDown05.transform.GetComponent<UISprite>().depth = 5;
	btnDown05.hoverSprite = "plashkaOver_03";
	}
	if(_currentBtnPress == 4 || _currentBtnPress == 5)
	{
	btnDown04.normalSprite = "plashkaOver_04";
	btnDown04.transform.GetComponent<UISprite>().depth = 6;
	btnDown04.hoverSprite = "plashkaOver_03";
	btnDown04.transform.FindChild("btnDown04_01").gameObject.SetActive(false);
	btnDown04.transform.FindChild("btnDown04_02").gameObject.SetActive(false);
	}
	else if(btn != null)
	{
	btn.normalSprite = "plashkaOver_04";
	btn.transform.FindChild("all").gameObject.SetActive(false);
	btn.transform.FindChild("online").gameObject.SetActive(false);
	}
		
	_currentBtnPress = 7;
	_online = 0;
			
	btnDown06.normalSprite = btnDown06.disabledSprite;
	// This tab's hover sprite is cleared rather than set to its disabledSprite.
	btnDown06.hoverSprite = null;
	btnDown06.transform.GetComponent<UISprite>().depth = 15;	
	
	tr = btnDown06.transform;
	}
	}

	// This runs even when the clicked tab was already selected, so a repeated click still reloads
	// the list.
	StartCoroutine(ReadingPeople(true));

	if(tr != null)
	StartCoroutine(TurnOnBtns(tr, "all", "online"));
	}
	
	
	/// <summary>
	/// Activates the two named children, then after a short wait highlights the first (plashka_06,
	/// depth 2) and dims the second (plashka_07, depth 1).
	/// </summary>
	IEnumerator TurnOnBtns(Transform trOn, string strBtn01, string strBtn02)
	{
	trOn.FindChild(strBtn01).gameObject.SetActive(true);
	trOn.FindChild(strBtn02).gameObject.SetActive(true);

	yield return new WaitForSeconds(0.02f);
	
	trOn.FindChild(strBtn01).GetComponent<UIButton>().normalSprite = "plashka_06";
	trOn.FindChild(strBtn01).GetComponent<UISprite>().depth = 2;
	trOn.FindChild(strBtn02).GetComponent<UIButton>().normalSprite = "plashka_07";;
	trOn.FindChild(strBtn02).GetComponent<UISprite>().depth = 1;

	SoundManager.Instance.ClickTab();
	}

	/// <summary>
	/// Downloads an avatar from URL2 + path into the given item, then stores it in MainManager's
	/// cache so later passes can find it with GetAva.
	/// </summary>
	IEnumerator LoadAva(string path, int idUser, string login, GameObject item)
	{
	if(string.IsNullOrEmpty(path))
	yield break;

	string url = GlobalData.URL2 + path;
	WWW www = new WWW(url);
	yield return www;
	
	if(www.error != null)
	{
	Debug.Log("ava: " + www.error);
	}
	else
	{
	// 50x50 is only the starting size. LoadImageIntoTexture resizes the texture to the downloaded
	// image.
	Texture2D tAva = new Texture2D(50, 50);
	www.LoadImageIntoTexture(tAva);
	
	UITexture itemTurtle = item.transform.FindChild("ava").GetComponent<UITexture>();
	itemTurtle.mainTexture = tAva;	
	
	_mManager.AddAvaItem(idUser, path, login, tAva);
	}
	
	www.Dispose();
	}
}
