/*
 * Runs a polling chat panel. While enabled, a coroutine posts get_chat once a second with the
 * newest message id and the selected chat type, and InsertItem turns the reply into prefab rows in
 * an NGUI table. _lid and _chatType are shared by polling, sending and the type popup. Changing
 * the type clears the rows and resets _lid to 0, so the next poll starts over. Keystrokes land in
 * a standard InputField whose text is mirrored into the NGUI input, where Return either focuses
 * the input or sends. Screen-size changes start a delayed resize that recomputes row sizes and
 * raises the static OnResizeAction event.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ChatPage : MonoBehaviour
{
	// menadger
	private MainManager _mManager;
	// messsage id
	private int _lid;

	public delegate void ResizeAction();
	/// <summary>
	/// Raised by OnResize only when bResize is true. ChatPeoplePart subscribes to it to reposition
	/// its own grid.
	/// </summary>
	public static event ResizeAction OnResizeAction;
	private Vector2 lastScreenSize;

	// item prefab
	public GameObject _ItemPrefab;
	// Grid
	public UITable _tableGride;
	public UIScrollBar _tableScrollBar;
	public UIScrollView _tableScroll;
	public UIInput input;
	/// <summary>
	/// Loop condition for ReadChat. Clearing it in OnDisable ends the polling loop after its
	/// current wait.
	/// </summary>
	private bool _bReadChat = true;

	// indikator visible
	private GameGUI _gameGUI;

	// menu chat type
	public UIPopupList _popupChat;
	// chat type
	private int _chatType;
	// flag new chat
	public bool main_chat = true;

	// standart keyboard vars
	public InputField InputStandart;
	/// <summary>
	/// InputStandart is the field that actually receives typing; ValueChangeCheck copies its text
	/// into input, which is what SendMsg reads.
	/// </summary>
	public GameObject EventSystemStandart;
	public GameObject CanvasStandart;

	// get chat type
	public int GetChatType()
	{
		return _chatType;
	}

	// enable_start() - при загрузке сцены
	void OnEnable()
	{
		// create MainManager
		if (_mManager == null)
		{
			GameObject mManager = GameObject.FindGameObjectWithTag("MainManager");
			if (mManager != null)
				_mManager = mManager.GetComponent<MainManager>();
		}
		// The 0.3 s delay lets the layout settle before rows are resized. bResize false skips
		// raising OnResizeAction on enable.
		StartCoroutine(OnResize(0.3f, false));
		_bReadChat = true;
		// Polling starts after 1.5 s. ReadChat ends at once if no MainManager was found.
		StartCoroutine(ReadChat(1.5f));
	}

	// onDisable()
	void OnDisable()
	{
		_bReadChat = false;
		StopCoroutine("ReadChat");
	}
	// wOnChangeChatType()
	public void OnChangeChatType(string value)
	{
		// get type selected
		int index = _popupChat.items.IndexOf(value);
		// IndexOf returns -1 for a value not in the popup, which leaves chatType at -1 and still
		// clears the table if it differs.
		int chatType = -1;

		// Maps the popup position to the type sent to the server; for example, index 1 gives 3.
		// The mapping is not in order, so a new popup entry needs its own case.
		switch (index)
		{
			case 0:
				chatType = 0;
				break;
			case 1:
				chatType = 3;
				break;
			case 2:
				chatType = 1;
				break;
			case 3:
				chatType = 6;
				break;
			case 4:
				chatType = 8;
				break;
			case 5:
				chatType = 17;
				break;
			case 6:
				chatType = 11;
				break;
			case 7:
				chatType = 12;
				break;
			case 8:
				chatType = 18;
				break;
			case 9:
				chatType = 13;
				break;
			case 10:
				chatType = 15;
				break;
			case 11:
				chatType = 19;
				break;
			case 12:
				chatType = 20;
				break;
			case 13:
				chatType = 14;
				break;
			case 14:
				chatType = 16;
				break;
			case 15:
				chatType = 9;
				break;
		}
		// Only a real change clears the table, so reselecting the current entry keeps the loaded
		// messages.
		if (chatType != _chatType)
		{
			_chatType = chatType;
			// clear item
			List<Transform> items = _tableGride.GetChildFullList();
			foreach (Transform child in items)
			{
				if (child != null)
					if (child.gameObject != null)
						Destroy(child.gameObject);
			}
			items.Clear();
			// reposition
			_tableGride.Reposition();
			_tableScroll.ResetPosition();
			_tableScrollBar.value = 1;
			// With lid back at 0, the next poll asks for the new type's messages from the start.
			// ReadChat also drops any reply still in flight for the old type or lid.
			_lid = 0;
		}
	}
	// OnClickChatType()
	public void OnClickChatType()
	{
		// sound
		if(_popupChat.IsOpen)
			SoundManager.Instance.OpenList();
	}

	// start() - при загрузке сцены
	void Start()
	{
		// create MainManager
		if (_mManager == null)
		{
			GameObject mManager = GameObject.FindGameObjectWithTag("MainManager");
			if (mManager != null)
				_mManager = mManager.GetComponent<MainManager>();
		}
		// In-game chat only: finds the GameGUI indicator under the GUI-tagged object and takes the
		// chat type from GlobalData instead of the popup.
		if (!main_chat)
		{
			GameObject gui = GameObject.FindGameObjectWithTag("GUI"); ;
			if (gui != null)
			{
				Transform trGameGUI = gui.transform.FindChild("GameGUI");
				if (trGameGUI != null)
					_gameGUI = trGameGUI.GetComponent<GameGUI>();
			}
			_chatType = GlobalData.game_ss_type;
		}
		_bReadChat = true;
		lastScreenSize = new Vector2(Screen.width, Screen.height);
		// Every edit of the standard field is mirrored into the NGUI input.
		InputStandart.onValueChange.AddListener((string str) => { ValueChangeCheck(); });
    }

	private void LateUpdate()
	{
		Vector2 currentScreenSize = new Vector2(Screen.width, Screen.height);
		// A size change starts an immediate resize that also raises OnResizeAction.
		if (lastScreenSize != currentScreenSize)
		{
			lastScreenSize = currentScreenSize;
			StartCoroutine(OnResize(0f, true));
		}

		// Keyboard handling is skipped while offline or while either modal message window is open.
		if (!GlobalData.isOnLine)
			return;
		bool block = MessagerPage.Instance._modalMessages.activeSelf
                     || MessagerPage.Instance._modalMessageShort.activeSelf;
        if (!block)
        {
            // A Return while the input is unfocused only focuses it. A Return while it is focused
            // sends its text.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                if (!input.isSelected)
                {
                    input.isSelected = true;
                }
                else if (input.isSelected)
                {
                    SendMsg();
                }
            }

            if (Input.anyKeyDown)
            {
                if (input.isSelected)
                {
                    // For any key pressed while focused, the standard field is re-activated and
                    // mirrored. Backspace also trims the last character here when the text is not
                    // empty.
                    if (Input.GetKey(KeyCode.Backspace) && InputStandart.text.Length > 0)
                    {
                        // if standart keyboard using
                        InputStandart.text = InputStandart.text.Remove(InputStandart.text.Length - 1);
                        ValueChangeCheck();
                    }
                    else
                    {
                        ValueChangeCheck();
                    }
                }
            }
        }
    }

	private void ValueChangeCheck()
	{
		InputStandart.ActivateInputField();
		input.value = InputStandart.text;
	}

	// read chat msg
    private IEnumerator ReadChat(float delayTime)
    {
        if (_mManager == null)
            yield break;
        // delay
        yield return new WaitForSeconds(delayTime);
        // loop
        while (_bReadChat)
        {
            if (GlobalData.isOnLine)
            {
                // Main chat sends gid 0. In-game chat uses GlobalData.game_ss_idnt and sends
                // nothing while that id is 0.
                int gid = (main_chat ? 0 : GlobalData.game_ss_idnt);
                bool bCheck = main_chat || gid != 0;
                // check have gID
                if (bCheck)
                {
                    WWWForm form = new WWWForm();
                    form.AddField("api", "chat");
                    form.AddField("func", "get_chat");
                    form.AddField("hash", _mManager.GetHash());
                    form.AddField("lid", _lid);
                    // gt and gid swap roles with main_chat. Main chat sends gt=0 and gid=chat
                    // type; in-game chat sends gt=chat type and gid=game id.
                    form.AddField("gt", (main_chat ? gid : _chatType));
                    form.AddField("gid", (main_chat ? _chatType : gid));

                    // Type and lid are captured before the request. A reply arriving after the
                    // user switched type, or after _lid moved, is discarded, and a body of "not"
                    // or an empty body inserts nothing.
                    int reqType = _chatType;
                    int reqLid = _lid;
                    WWW www = new WWW(GlobalData.URL, form);
                    yield return www;
                    if (www.error != null)
                        Debug.Log("get_chat=" + www.error);
                    else
                    {
                        // insert items
                        if (www.text != "not" && www.text != string.Empty && reqType == _chatType && reqLid == _lid)
                        {
                            InsertItem(www.text);
                        }
                    }
                    www.Dispose();
                }
            }
            // Waits one second between polls, including while offline or without a game id.
            yield return new WaitForSeconds(1f);
        }
    }
    // insert item
    private void InsertItem(string items)
    {
        // Records are split on '|' and the first and last pieces are skipped. Fields split on ';'
        // are read as: 0 message id, 1 time, 2 login, 3 text, 4 avatar path, 5 user id. For
        // example, "x|5;10:30;bob;hi;a.png;7|" yields one row from the middle record.
        string[] records = items.Split('|');
        for (int i = 1; i < records.Length - 1; i++)
        {
            string[] parameters = records[i].Split(';');

            GameObject item = NGUITools.AddChild(_tableGride.gameObject, _ItemPrefab);
            item.name = parameters[5];
            item.transform.FindChild("login").GetComponent<UILabel>().text = parameters[2] + (!main_chat ? " :" : string.Empty);
            item.transform.FindChild("text").GetComponent<UILabel>().text = parameters[3];
            if (main_chat)
                item.transform.FindChild("time").GetComponent<UILabel>().text = parameters[1];
            // resize item
            UISprite sprChat = item.GetComponent<UISprite>();
            UIPanel panelSv = _tableScroll.GetComponent<UIPanel>();
            sprChat.width = (int)panelSv.GetViewSize().x - 2;
            // resize item if text more width
            UILabel txtChat = item.transform.FindChild("text").GetComponent<UILabel>();
            // get correct width
            txtChat.width = sprChat.width - (main_chat ? 55 : 58);
            // Text width is estimated at 8 pixels per character, and each line adds 14 pixels.
            // With 100 characters and a 300-wide label, widthTxt is 800, which gives 800/300 = 2
            // plus 1 for the remainder. That is 3 lines, so 42 pixels are added to both the sprite
            // and the label.
            int widthTxt = parameters[3].Length*8;
            if (widthTxt > txtChat.width + txtChat.height/14 - 1)
            {
                int numStrs = widthTxt/txtChat.width + (widthTxt%txtChat.width > 0 ? 1 : 0);
                sprChat.height = sprChat.height + numStrs*14;
                txtChat.height = txtChat.height + numStrs*14;
            }

            // after if(resize), because may be resized
            int idUser = int.Parse(parameters[5]);
            // _lid takes each record's id in turn, so after the loop it holds the last record's id
            // for the next poll. A non-numeric id makes int.Parse throw and stops the insert
            // partway.
            _lid = int.Parse(parameters[0]);
            // set login color if chat end game
            if (!main_chat)
            {
                if (idUser == _mManager._myId)
                    item.transform.FindChild("login").gameObject.GetComponent<UILabel>().color = Color.black;
                else
                    item.transform.FindChild("login").gameObject.GetComponent<UILabel>().color = Color.blue;
            }
            // set avatar
            Transform trAvatar = item.transform.FindChild("ava");
            if (trAvatar != null)
            {
                // A cached avatar from MainManager is used directly. Otherwise LoadAva downloads
                // it and adds it to the cache.
                Texture2D bufAva = _mManager.GetAva(idUser);
                if (bufAva == null)
                    StartCoroutine(LoadAva(parameters[4], idUser, parameters[2], trAvatar));
                else
                {
                    // set ava
                    UITexture bufTxt = trAvatar.GetComponent<UITexture>();
                    bufTxt.mainTexture = bufAva;
                    bufTxt.MakePixelPerfect();
                }
            }
            // In-game chat notifies the GameGUI indicator once per inserted message.
            if (!main_chat && _gameGUI != null)
            {
                _gameGUI.PanelChatNeedShow();
                _gameGUI.NewChatMessage();
            }
        }
        _tableGride.Reposition();
        _tableScroll.ResetPosition();
        // After layout, a bar near 0 is pushed to 1; any other position is kept.
        if (_tableScrollBar.value < 0.1f)
            _tableScrollBar.value = 1;
        _tableGride.repositionNow = true;
    }
    // resize main chat
    public void OnResizeChat()
    {
        StartCoroutine(OnResize(0f, true));
    }
    public void OnResizeChat(float delayTime)
    {
        StartCoroutine(OnResize(delayTime, true));
    }
    private IEnumerator OnResize(float delayTime, bool bResize)
    {
        // Both null checks run after the wait because the page may have been destroyed meanwhile.
        yield return new WaitForSeconds(delayTime);
        // if called in page off
        if (_tableScroll == null)
            yield break;
        if (OnResizeAction != null && bResize)
            OnResizeAction();
        // if ocde off
        if (_tableGride == null)
            yield break;
        StartCoroutine(ResizeMainChat());
    }
    // resize MAIN CHAT
    private IEnumerator ResizeMainChat()
    {
        // Recomputes every row from its current text with InsertItem's estimate, but sets heights
        // absolutely. A 3-line text gives label height 42 and sprite height 50+28=78 in main chat,
        // or 18+28=46 in game. An empty text gives label height 0 and sprite height 36.
        yield return new WaitForSeconds(0.1f);
        List<Transform> trs = _tableGride.GetChildList();
        for (int i = 0; i < trs.Count; i++)
        {
            UISprite sprItem = trs[i].GetComponent<UISprite>();
            UIPanel panelSv = _tableScroll.GetComponent<UIPanel>();
            sprItem.width = (int)panelSv.GetViewSize().x - 2;
            UILabel txtBar = trs[i].FindChild("text").GetComponent<UILabel>();
            txtBar.width = sprItem.width - (main_chat ? 55 : 58);
            int widthTxt = txtBar.text.Length * 8;
            int numStrs = widthTxt / txtBar.width + (widthTxt % txtBar.width > 0 ? 1 : 0);
            txtBar.height = numStrs * 14;
            int newSizeBar = txtBar.height - 14;
            sprItem.height = (main_chat ? 50 : 18) + newSizeBar;
        }
        // The second wait lets the new sizes apply before the table is repositioned.
        yield return new WaitForSeconds(0.1f);
        _tableGride.Reposition();
        _tableScroll.ResetPosition();
        if (_tableScrollBar.value < 0.1f)
            _tableScrollBar.value = 1;
        _tableGride.repositionNow = true;
    }

    // load ava from url
    private IEnumerator LoadAva(string path, int idUser, string login, Transform trTexture)
    {
        // Without an avatar path, the row keeps the prefab's texture.
        if (string.IsNullOrEmpty(path))
            yield break;

        string url = GlobalData.URL2 + path;
        WWW www = new WWW(url);
        yield return www;
        if (www.error != null)
            Debug.Log("ava: " + www.error);
        else
        {
            // LoadImageIntoTexture replaces the 100x100 size with the downloaded image's size, and
            // MakePixelPerfect then sizes the widget to it.
            Texture2D texAva = new Texture2D(100, 100);
            www.LoadImageIntoTexture(texAva);
            UITexture txtAva = trTexture.GetComponent<UITexture>();
            txtAva.mainTexture = texAva;
            txtAva.MakePixelPerfect();
            // Cached in MainManager, so later messages from the same user skip the download.
            _mManager.AddAvaItem(idUser, path, login, texAva);
        }
        www.Dispose();
    }

    // SendMsg
    public void SendMsg()
    {
        // Empty text or an offline state sends nothing but still updates the indicator. The input
        // is cleared at once, without waiting for the server.
        if (input.value.Length > 0 && IsCanSend())
        {
            // send to server
            StartCoroutine(SendingMessage(input.value));
            // clear of input
            InputStandart.text = string.Empty;
            input.value = string.Empty;
        }
        // set new state of indikator
        if (_gameGUI != null)
            _gameGUI.PanelChatNeedShow();
    }

    // sending message
    private IEnumerator SendingMessage(string txt)
    {
        if (_mManager == null)
            yield break;
        int gid = (main_chat ? 0 : GlobalData.game_ss_idnt);
        // send message
        WWWForm form = new WWWForm();
        form.AddField("api", "chat");
        form.AddField("func", "add_chat");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("text", txt);
        form.AddField("gt", (main_chat ? gid : _chatType));
        // Uses the same gt/gid swap as ReadChat. Nothing is inserted locally; the table grows only
        // through ReadChat.
        form.AddField("gid", (main_chat ? _chatType : gid));
        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("add_chat=" + www.error);
        }
        www.Dispose();
    }

    // is can chat
    private bool IsCanSend()
	{
		return _mManager != null && GlobalData.isOnLine;
	}
}
