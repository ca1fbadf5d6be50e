/*
 * Chat screen that builds message rows under a table and holds lines received while hidden until
 * the next show. It also opens a popup for a clicked nick and handles private-message prefixes,
 * room selection and sending. Each row's GameObject name holds the sender id, which NickClicked
 * and the popup buttons parse back. A private target is kept in _privateMsgTo together with a bold
 * prefix in the input, and OnInputChanged drops both once the prefix is edited away. _Chating
 * holds the main-chat flag and room type, which steer row clicks, the back button and sending.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;

public class UIScreenChat : UIScreen
{
    public static UIScreenChat runtime;

    public UIChatMessage prefab_msg;
	public UIScrollView scroll;
    public UITable Table;
    public UIInput input;

    public GameObject go_popup;
    public UILabel popup_lbl_nick;
    public GameObject popup_ico_online;
    public GameObject popupAvatarIco;
    public UITexture popup_avatar;
    
    UIChatMessage selectedMsg;

    string _privateMsgTo = null;

    public UIPanel chatSelect_panel;
    public UIPopupList chatSelect_dropdown;
    public UISprite btnChatList_ico;
    public UILabel lbl_caption;

    /// <summary>
    /// Prefix put before a private message; for example, nick "abc" gives "[b]to [abc][/b]:".
    /// </summary>
    public readonly string private_msg_template = "[b]to [{0}][/b]:";

    protected override void Awake()
    {
        base.Awake();
        runtime = this;
    }

    public override void Start()
    {
        base.Start();
       
        // The caption starts as the first room in the dropdown, so the item list must not be
        // empty.
        lbl_caption.text = chatSelect_dropdown.items[0];
    }

    /// <summary>
    /// Lines received while the screen was not shown, each a ';'-separated record.
    /// </summary>
    public List<string> _preMsg;
    public bool _PreFirstMsg = true;
    public override void BeforeShow()
    {
        SA_Singleton<AndroidGoogleAnalytics>.Instance.SendView("Chat Page");
        Analytics.CustomEvent("Chat Page", null);
        base.BeforeShow();
        _isPanelOpen = true;

        PreMsgSet();
    }

    public override void BeforeHide()
    {
        input.value = string.Empty;
        _privateMsgTo = null;
        _isPanelOpen = false;
    }

    private bool _isPanelOpen = false;
    public bool IsChatOpen()
    {
        return _isPanelOpen;
    }

    private int numComboGame = 0;
    public Chating _Chating;
    public void ChatNumPeople(int num)
    {
        // numComboGame is the room index last chosen in ChatSelectionChanged, and 0 until then.
        lbl_caption.text = "[b]" + chatSelect_dropdown.items[numComboGame] + "[/b], игроков: " + num;
    }

    public void PreMsgSave(string txt)
    {
        _preMsg.Add(txt);
    }

    private void PreMsgSet()
    {
        if (_preMsg.Count == 0)
            return;

        foreach (string txt in _preMsg)
        {
            // Fields used: 1 is the time text, 2 the nick, 3 the message and 5 the sender id, so
            // each record needs at least six fields.
            string[] txt_arr = txt.Split(new char[] { ';' });
            string nick = txt_arr[2];
            AddMessage(txt_arr[5], nick, txt_arr[3], txt_arr[1]);
        }
        // The queue is cleared only after every line is added, then the view jumps to the newest
        // message.
        _preMsg.Clear();
        CenterOnLastMessage();
        _Chating.NotificationHide();
    }

    public void ClearMsgs()
    {
        _preMsg.Clear();
        _PreFirstMsg = false;
        _Chating.NotificationHide();
    }

    public void AddMessage(string idUser, string login, string text, string timer)
    {
        // Each message is a new prefab instance parented to the table; CenterOnLastMessage lays
        // the table out later.
        UIChatMessage item = GameObject.Instantiate(prefab_msg.gameObject).GetComponent<UIChatMessage>();

		item.transform.parent = Table.transform;
        item.transform.localPosition = Vector3.zero;
        item.transform.localScale = Vector3.one;
        // The sender id becomes the row name, which int.Parse reads back on a nick click, so it
        // must be numeric text.
        item.name = idUser;

        // Anchoring to the scroll view with a 20-unit margin on each side keeps the row width in
        // step with the view.
        item.widget.leftAnchor.Set(scroll.transform, 0, 20);
        item.widget.rightAnchor.Set(scroll.transform, 1, -20);
		item.lbl_message.rightAnchor.Set(scroll.transform, 1, -20);
        
        item.lbl_nick.text = login;
        item.lbl_message.text = text;
        // The timer argument is written into the private-nick label.
        item.lbl_private_nick.text = timer;

        Transform t = item.transform;
        // Outside the main chat the row's collider is turned off, so the row gets no clicks there.
        if (!_Chating._mainChat && t != null)
            t.GetComponent<BoxCollider>().enabled = false;
    }

    public void CenterOnLastMessage()
    {
        // While the screen is hidden, layout is left to _Chating. Otherwise the table is
        // repositioned and the view scrolled to the bottom.
        if (!gameObject.activeSelf)
        {
            _Chating.RepositionMsges();
        }
        else
        {
            Table.Reposition();
            scroll.ResetPosition();
            scroll.SetDragAmount(0, 1, false);
        }
    }

    string userInfo = string.Empty;
    public void NickClicked(UIChatMessage msg)
    {
        _privateMsgTo = null;
        selectedMsg = msg;
        SoundManager.Instance.ClickOn();

        // The profile request is answered asynchronously through ReadUsedInfo. A cached avatar
        // shows at once; without one, the placeholder icon stays active, which tells ReadUsedInfo
        // to download the avatar.
        int id = int.Parse(msg.name);
        NetworkManager.Instance.LoadProfileInfo(ReadUsedInfo, id);
        
        Texture2D tex = UIScreenManager.runtime._mManager.GetAva(id);
        if (tex != null)
        {
            popup_avatar.mainTexture = tex;
        }
        popupAvatarIco.SetActive(tex == null);

        popup_lbl_nick.text = msg.lbl_nick.text;
        go_popup.SetActive(true);
        
    }

    //Запрос с инфой о игроке
    public UISprite UserInfoBorder;
    private void ReadUsedInfo(object sender, AnswerWebParams wwwGet)
    {
        userInfo = wwwGet.text;
        string[] req = userInfo.Split(new char[] { ';' });
        // A reply with no ';' separator counts as no data. The fields used are 0 id, 1 login, 2
        // avatar path, and 6 and 7 flags.
        if (req.Length == 1) return;

        if (popupAvatarIco.activeSelf)
        {
            int idAva = int.Parse(req[0]);
            StartCoroutine(LoadAva(req[2], idAva, req[1]));
        }

        // Field 6 equal to "1" picks one border sprite, and any other value the other; any field 7
        // but "0" shows the online icon.
        UserInfoBorder.spriteName = req[6] == "1" ? "ava_canvas" : "user_add";
        popup_ico_online.SetActive(req[7] != "0");
    }

    IEnumerator LoadAva(string path, int idUser, string login)
    {
        // An empty path means there is nothing to download.
        if (string.IsNullOrEmpty(path)) yield break;

        string url = GlobalData.URL2 + path;
        WWW www = new WWW(url);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("loadAva: error: " + www.error + " url=" + url);
        }
        else
        {
            UITexture txtAva = popup_avatar;

            // The 100x100 size is only a start; LoadImageIntoTexture resizes the texture to the
            // downloaded image.
            Texture2D texture = new Texture2D(100, 100);
            www.LoadImageIntoTexture(texture);
            txtAva.mainTexture = texture;
            popupAvatarIco.SetActive(false);
            // Caching the avatar lets the next NickClicked for this user show it without a
            // download.
            UIScreenManager.runtime._mManager.AddAvaItem(idUser, path, login, texture);
        }
        www.Dispose();
    }

    public void BtnProfile_clicked()
    {
		// Needs selectedMsg from NickClicked, since HidePopup clears it. Another user's profile is
		// built from userInfo, the last profile reply received.
		int uid = int.Parse(selectedMsg.name);

        if (uid == UIScreenManager.runtime._mManager._myId)
        {
            UIScreenProfile.runtime.ShowMyProfile();
        }
        else
        {
            UIScreenProfile.runtime.ShowPlayer(userInfo);
        }

        HidePopup();
    }

    public void BtnPrivateChat()
    {
        int uid = int.Parse(selectedMsg.name);
        // A private chat with oneself is not opened.
        if (uid == UIScreenManager.runtime._mManager._myId) return;

        HidePopup();
        UIScreenPrivateChat.runtime.Show(false, uid);
    }

    public void HidePopup()
    {
        selectedMsg = null;
        popup_ico_online.SetActive(false);
        go_popup.SetActive(false);
        SoundManager.Instance.ClickOn();
    }

    public void BtnPrivate_clicked()
    {
        // The earlier prefix is removed before the new one is added, so only one target prefix
        // stays in the input.
        if (_privateMsgTo != null)
        {
            input.value = input.value.Replace(string.Format(private_msg_template, _privateMsgTo), string.Empty);
        }

        _privateMsgTo = selectedMsg.lbl_nick.text;

        // Encoding is enabled so the [b] markup in the prefix renders as bold.
        input.label.supportEncoding = true;
        input.selectAllTextOnFocus = false;
        input.value = string.Format(private_msg_template, _privateMsgTo) + input.value;
        // The caret goes to the end of the text.
        input.selectionStart = input.value.Length;
        input.selectionEnd = input.value.Length;

        HidePopup();

        input.isSelected = true;

        SoundManager.Instance.ClickOn();
    }

    public void BtnCopy_clicked()
    {
        // The nick is appended with a space on each side.
        input.value = input.value + " " + selectedMsg.lbl_nick.text + " ";
        HidePopup();
    }

    public void OnInputChanged()
    {
        // Once the input no longer starts with the exact prefix, private mode ends and the remains
        // are stripped. For example, deleting "[b]" from "[b]to [abc][/b]: hi" leaves "to [abc]:
        // hi".
        if (_privateMsgTo != null && !input.value.StartsWith(string.Format(private_msg_template, _privateMsgTo)))
        {
            string template = string.Format(private_msg_template, _privateMsgTo);
            _privateMsgTo = null;
            input.value = input.value.Replace(template, string.Empty)
                .Replace("[b]", string.Empty)
                .Replace("[/b]", string.Empty);
        }
    }

    public override void BackButtonClicked()
    {
        // The main chat uses the base back behaviour; the game chat hides and returns to the card
        // screen.
        if (_Chating._mainChat)
        {
            base.BackButtonClicked();
        }
        else
        {
            Hide();
            UIScreenCards.runtime.Show(false);
            UIScreenCards.runtime.ChatClose();
            UIScreenManager.runtime.IsGameRoorExist();
        }
    }

    public void ChatSelectionChanged()
    {
        // The dropdown position maps to a room type through the fixed table below; a position
        // outside 0..15 gives -1.
        int selected = chatSelect_dropdown.items.IndexOf(chatSelect_dropdown.value);

        int type = -1;
        if (selected == 0)
            type = 0;//main everyone (Все игры)
        else if (selected == 1)
            type = 3; //lido (Лидо)
        else if (selected == 2)
            type = 1; //root (Рут)
        else if (selected == 3)
            type = 6; //horses (Скачки)
        else if (selected == 4)
            type = 8; //wolf (Волк)
        else if (selected == 5)
            type = 17;//durak (Дурак)
        else if (selected == 6)
            type = 11;//tysiach
        else if (selected == 7)
            type = 12;//klabor
        else if (selected == 8)
            type = 18;//klabor244
        else if (selected == 9)
            type = 13;//twelve
        else if (selected == 10)
            type = 15;//poleinyi
        else if (selected == 11)
            type = 19;//BURKOZEL
        else if (selected == 12)
            type = 20;//BELKA
        else if (selected == 13)
            type = 14;//dunduk
        else if (selected == 14)
            type = 16;//fan-tan
        else if (selected == 15)
            type = 9; //videopoker

        // Only a real room change stores the index for the caption, clears the rows and calls
        // ChatLidReset.
        if (type != _Chating._chatType)
        {
            numComboGame = selected;

            _Chating._chatType = type;
            lbl_caption.text = chatSelect_dropdown.value;

            Table.transform.Clear();
            NetworkManager.Instance.ChatLidReset();
        }

        BtnChatList_Clicked();
    }

    public void BtnChatList_Clicked()
    {
        // The panel's visibility decides whether the list opens or closes, and the panel needs a
        // child named "shadow".
        if (!chatSelect_panel.gameObject.activeSelf)
        {
            chatSelect_panel.gameObject.SetActive(true);
            chatSelect_panel.transform.FindChild("shadow").gameObject.SetActive(true);
            chatSelect_dropdown.Show();
            btnChatList_ico.spriteName = "close";
            SoundManager.Instance.OpenList();
        }
        else
        {
            chatSelect_dropdown.CloseSelf();
            chatSelect_panel.gameObject.SetActive(false);
            chatSelect_panel.transform.FindChild("shadow").gameObject.SetActive(false);
            btnChatList_ico.spriteName = "chat_list";
        }
    }

    public void BtnSendMsg_Clicked()
    {
        // The whole input is sent, including any private prefix, and only when online and not
        // empty. Afterwards the input and the private target are cleared.
        if (GlobalData.isOnLine && input.value.Length > 0)
        {

            SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("Chat Page", "CreateMsg", _Chating._mainChat ? "mainChat" : "gameChat");
            Analytics.CustomEvent("Chat Page", new Dictionary<string, object>() { { "CreateMsg", _Chating._mainChat ? "mainChat" : "gameChat" } });
            
            NetworkManager.Instance.ChatSendMsg(input.value, _Chating._mainChat, _Chating._chatType);
            input.value = string.Empty;
            _privateMsgTo = null;
        }
    }
}
