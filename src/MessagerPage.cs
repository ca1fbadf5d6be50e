/*
 * Runs a singleton messaging screen with two parts: a sliding full panel that shows a conversation
 * list, a one-to-one chat or notifications, and a small popup for sending a short message to one
 * chosen player. Opening the full panel starts ReadAllMessages, which polls the server every 10
 * seconds for as long as _bUpdateMessages is true. Picking a conversation through GoToChar stops
 * that loop and starts ReadChatFromPl, which polls every second while _bOpenChat is true. Server
 * replies are records separated by ';' with fields separated by "<!>"; they are skipped by id if
 * already held in _messages or _privateMesses, and each new one becomes an NGUI row whose avatar
 * comes from MainManager's cache or from a loadAva download. Both panels send text through the
 * SendMessage coroutine, and the popup tracks its recipient in _selId and _selName.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MessagerPage : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is only usable once this component has awoken; if several instances
    /// awake, the last one is kept.
    /// </summary>
    public static MessagerPage Instance { get; private set; }

    public GameObject _itemMsgCommon;
    public UITable _grideMsgCommon;
    public UIScrollBar _scrollBarMsgCommon;
    public UIScrollView _viewMsgCommon;
    public GameObject _modalMessages;
    /// <summary>
    /// True while the chat view is shown; it is the loop condition of ReadChatFromPl and gates the
    /// chat keyboard handling in LateUpdate.
    /// </summary>
    private bool _bOpenChat = false;

    public GameObject _itemMsgChat;
    public UITable _grideMsgChat;
    public UIScrollBar _scrollBarMsgChat;
    public UIScrollView _viewMsgChat;
    /// <summary>
    /// Loop condition of ReadAllMessages and also the guard in ShowMsgList that keeps a second
    /// polling loop from starting; ClothFullPanel and GoToChar clear it.
    /// </summary>
    private bool _bUpdateMessages = false;

    /// <summary>
    /// One entry per row under _grideMsgCommon, used to skip message ids already shown;
    /// ClearMessages empties both together.
    /// </summary>
    private List<Message> _messages;
    /// <summary>
    /// Messages of the open chat, kept only so ReadChatFromPl can skip ids it has already drawn.
    /// </summary>
    private List<Message> _privateMesses;

	public UIInput _txtFullMess;
    /// <summary>
    /// Unity input field whose text ValueChangeCheck copies into _txtFullMess.
    /// </summary>
    public InputField InputStandart;
    public enum OpenFrom
    {
        No,
        Profile,
        Error
    };

    /// <summary>
    /// User whose chat is open; -1 means none, and SendFullMessage sends nothing while it is -1.
    /// </summary>
    private int _idUser = -1;
    /// <summary>
    /// Recipient of the short popup; -1 means not yet resolved, and LateUpdate and
    /// MsgShortSetPlayer branch on it.
    /// </summary>
    private int _selId = -1;
    private string _selName = string.Empty;

    public GameObject _modalMessageShort;
    private TweenScale _tweenSMScale;
    private TweenPosition _tweenSMPos;
    /// <summary>
    /// True while the popup is closing, so FinishTweenMsg knows to hide it once the tween ends.
    /// </summary>
    private bool _toggleTweenSM = false;

    public UIPopupList _userNameList;
    public UIInput _userNameFull;
    public UILabel _txtShortMess;

    public Transform btnCallToAdmin;

    public GameGUI _gameGUI;

    public int _numNotifs = 0;

    private TweenPosition _tweenPos;
    /// <summary>
    /// True during a closing slide, so TweenPosFinish can tell a finished close from a finished
    /// open.
    /// </summary>
    private bool _bOpenClose = false;
    private MainManager _mManager;

    /// <summary>
    /// The lists are made here, before Start, so that ClearMessages and the coroutines never see
    /// them unset.
    /// </summary>
    void Awake()
    {
        Instance = this;

        _messages = new List<Message>();
    	_privateMesses = new List<Message>();
    }
    void Start()
    {
        // If no object has this tag, _mManager stays null and the coroutines and TryFindLogin stop
        // early.
        GameObject goManager = GameObject.FindGameObjectWithTag("MainManager");
        if (goManager != null)
            _mManager = goManager.GetComponent<MainManager>();

        _tweenPos = _modalMessages.GetComponent<TweenPosition>();

        // Submitting the login field resolves the typed name into _selId through CheckLogin.
        EventDelegate.Set(_userNameFull.onSubmit, new EventDelegate.Callback(CheckLogin));

        _tweenSMScale = _modalMessageShort.GetComponent<TweenScale>();
        _tweenSMPos = _modalMessageShort.GetComponent<TweenPosition>();

        // Every edit of the Unity field is mirrored into the NGUI input.
        InputStandart.onValueChange.AddListener((a) => ValueChangeCheck());
    }

    void OnDestroy()
    {
        // Drops the listener added in Start.
        InputStandart.onValueChange.RemoveAllListeners();
    }

    /// <summary>
    /// Slides the panel from wherever it is to the right screen edge. Because _bOpenClose is set,
    /// TweenPosFinish clears the list and hides the panel once the slide ends.
    /// </summary>
    public void ClothFullPanel()
    {
        ProfilePage.Instance.BackTween();
        _bOpenClose = true;
        _tweenPos.ResetToBeginning();
        _tweenPos.from = _modalMessages.transform.position;
        _tweenPos.to = new Vector3(Screen.width, 0, 0);
        _tweenPos.PlayForward();

        _txtFullMess.value = string.Empty;
        InputStandart.text = string.Empty;

        // Clearing both flags ends both polling loops at their next condition check; resetting
        // _idUser stops SendFullMessage from sending.
        _bUpdateMessages = false;
        _bOpenChat = false;
        _idUser = -1;
    }

    /// <summary>
    /// Puts the panel at the right edge and tweens it to the origin; ShowMsgList then starts list
    /// polling if it is not already running.
    /// </summary>
    public void OpenFullPanel()
    {
        _bOpenClose = false;
        _modalMessages.transform.position = new Vector3(Screen.width, 0, 0);
        _tweenPos.from = new Vector3(Screen.width, 0, 0);
        _tweenPos.to = Vector3.zero;
        _tweenPos.PlayForward();

        ProfilePage.Instance.MoveToEnd();
        ShowMsgList();
        _modalMessages.SetActive(true);
    }

    /// <summary>
    /// Handles the end of the panel slide: after an open it only disables the tween, and after a
    /// close it also clears rows, hides the panel and rewinds the tween.
    /// </summary>
    public void TweenPosFinish()
    {
        _tweenPos.enabled = false;
        if (_bOpenClose)
        {
            ClearMessages();
            _modalMessages.SetActive(false);
            _bOpenClose = false;
            _tweenPos.ResetToBeginning();
        }
    }

    public bool IsMessageFullOpen()
    {
        return _modalMessages.activeSelf;
    }

    public void BackTween()
    {
        _tweenPos.PlayReverse();
    }

    public void ActivateModalMessage()
    {
        ShowMsgList();
    }

    public void ActivateModalMessageShort()
    {
        ReadPlayers();
    }

    /// <summary>
    /// Leaves _bUpdateMessages as it is, so list polling keeps running behind the notifications
    /// view.
    /// </summary>
    public void ShowNotifications()
    {
        _bOpenChat = false;
        _modalMessages.transform.FindChild("allMessages").gameObject.SetActive(false);
        _modalMessages.transform.FindChild("sendMessage").gameObject.SetActive(false);
        _modalMessages.transform.FindChild("notifications").gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the conversation list and fills the own avatar in the send section, either from the
    /// cache or by download.
    /// </summary>
    public void ShowMsgList()
    {
        _bOpenChat = false;
        _modalMessages.transform.FindChild("notifications").gameObject.SetActive(false);
        _modalMessages.transform.FindChild("sendMessage").gameObject.SetActive(false);
        _modalMessages.transform.FindChild("allMessages").gameObject.SetActive(true);

        Texture2D text2D = _mManager.GetAva(_mManager._myId);
        if (text2D == null)
        {
            // Passes id -1 and an empty login, so loadAva draws the picture without adding it to
            // the cache.
            StartCoroutine(loadAva(GlobalData.pathAva, -1, string.Empty, _modalMessages.transform.FindChild("sendMessage").FindChild("myAva").gameObject));
        }
        else
        {
            UITexture txtAva = _modalMessages.transform.FindChild("sendMessage").FindChild("myAva").FindChild("ava").GetComponent<UITexture>();
            txtAva.mainTexture = text2D;
        }

        // Only the first call while polling is off starts the loop; later calls just switch the
        // view. The rows are cleared first so the new loop rebuilds every entry.
        if (!_bUpdateMessages)
        {
            _bUpdateMessages = true;
            ClearMessages();
            StartCoroutine(ReadAllMessages());
        }
    }

    /// <summary>
    /// The argument is a row name such as "42,bob,3" as built in ReadAllMessages; SelectFullMessage
    /// takes 42 as the user and "bob" as the shown login.
    /// </summary>
    public void GoToChar(string str)
    {
        _modalMessages.transform.FindChild("sendMessage").gameObject.SetActive(true);
        _modalMessages.transform.FindChild("allMessages").gameObject.SetActive(false);
        _modalMessages.transform.FindChild("notifications").gameObject.SetActive(false);

        List<Transform> lsTr = _grideMsgChat.GetChildList();
        for (int i = 0; i < lsTr.Count; ++i)
            Destroy(lsTr[i].gameObject, 0.1f);
        lsTr.Clear();
        _grideMsgChat.Reposition();
        _viewMsgChat.ResetPosition();
        // Resets the chat scroll bar to 1 so a new conversation does not keep the previous chat's
        // scroll position.
        _scrollBarMsgChat.value = 1f;
        _bOpenChat = true;

        // Stops list polling while the chat is open; because the flag is false again, ShowMsgList
        // will restart it later.
        _bUpdateMessages = false;
        SelectFullMessage(str);
        StartCoroutine(ReadChatFromPl());
    }

    private bool IsHaveMessage(int id)
    {
        return _messages.Any((mess) => mess.idMess == id);
    }

    /// <summary>
    /// Each pass posts get_list, turns unseen records into rows and waits 10 seconds. Record fields
    /// are: 0 message id, 1 sender id, 2 login, 3 avatar path, 4 date, 5 text, and an optional 7
    /// count. Replies of two characters or fewer count as empty.
    /// </summary>
    IEnumerator ReadAllMessages()
    {
        if (_mManager == null)
            yield break;

        while(_bUpdateMessages)
        {
            WWWForm form = new WWWForm();
            form.AddField("api", "message");
            form.AddField("func", "get_list");
            form.AddField("hash", _mManager.GetHash());

            WWW www = new WWW(GlobalData.URL, form);
            yield return www;

            bool bNewMesg = false;

            if (www.error != null)
            {
                Debug.Log("get_list=" + www.error);
            }
            else if (www.text.Length > 2)
            {
                string[] messes = www.text.Split(';');
                foreach (string mess in messes)
                {
                    string[] part = mess.Split(new string[]{"<!>"}, System.StringSplitOptions.None);

                    int id = -1;
                    // Pieces whose first field is not an integer, such as an empty piece after a
                    // trailing ';', are skipped. Ids already in _messages are skipped so that rows
                    // are not repeated across polls.
                    if (int.TryParse(part[0], out id) && !IsHaveMessage(id)) // есть новые сообщения
                    {
                        SoundManager.Instance.NewMessage();

                        Message newMes = new Message();
                        newMes.idMess = id;
						newMes.msg = part[5];
                        newMes.idFrom = int.Parse(part[1]);
                        newMes.login = part[2];
                        newMes.pathToAva = part[3];
                        newMes.date = part[4];
                        // The count is read only when the record has at least 8 fields; otherwise
                        // it is 0.
                        newMes.countMsg = part.Length > 7 ? int.Parse(part[7]) : 0;
                        newMes.bNew = true;
                        _messages.Add(newMes);

						bNewMesg = true;
                        GameObject goItem = NGUITools.AddChild(_grideMsgCommon.gameObject, _itemMsgCommon);
                        // The name is "sender,login,position", which GoToChar later splits on
                        // commas. For example, sender 42 with login bob as the third message gives
                        // "42,bob,3".
                        goItem.name = newMes.idFrom + "," + newMes.login + "," + _messages.Count;

                        Texture2D text2D = _mManager.GetAva(newMes.idFrom);
                        if (text2D != null) // если есть аватарка пользователя
                        {
                            UITexture txtAva = goItem.transform.FindChild("ava").GetComponent<UITexture>();
                            txtAva.mainTexture = text2D;
                        }
                        else // если нет аватарки пользователя
                        {
                            StartCoroutine(loadAva(newMes.pathToAva, newMes.idFrom, newMes.login, goItem));
                        }

                        goItem.transform.FindChild("login").GetComponent<UILabel>().text = newMes.login;
                        UILabel label = goItem.transform.FindChild("text").GetComponent<UILabel>();

                        // "[br]" is turned into a newline only in texts longer than 112
                        // characters; shorter texts keep the marker as it is.
                        if (newMes.msg.Length > 112)
                        {
                            var isContains = newMes.msg.Contains("[br]");
                            if (isContains)
                            {
                                newMes.msg = newMes.msg.Replace("[br]", "\n");
                            }
                        }
						
                        goItem.transform.FindChild("text").GetComponent<UILabel>().text = newMes.msg;
                        // The row grows by the label height beyond 42, and always by at least 10.
                        // For example, a label of 60 adds 18, and a label of 45 gives 3, which is
                        // raised to 10.
                        goItem.GetComponent<UISprite>().height += label.height - 42 < 10 ? 10 : label.height - 42;

                        goItem.transform.FindChild("txtNum").GetComponent<UILabel>().text = newMes.countMsg.ToString();
                    }
                }
            }
            www.Dispose();

            // Rows are laid out again only when this pass added something.
            if (bNewMesg)
            {
                _grideMsgCommon.Reposition();
                _viewMsgCommon.ResetPosition();
            }
            // The loop condition is checked only after this wait, so clearing the flag stops
            // polling within about 10 seconds.
            yield return new WaitForSeconds(10f);
            
        }
    }

    /// <summary>
    /// Removes every list row and empties _messages, so the next poll treats every message as new
    /// again.
    /// </summary>
    public void ClearMessages()
    {
        List<Transform> lsTr = _grideMsgCommon.GetChildList();
        foreach (Transform tr in lsTr)
        {
            Destroy(tr.gameObject);
        }
        lsTr.Clear();
        for (int i = 0; i < _messages.Count; ++i )
        {
            _messages[i] = null;
        }

        _messages.Clear();
    }

    private bool IsMessageInPrivate(int id)
    {
    	return _privateMesses.Any((mess) => mess.idMess == id);
    }

    /// <summary>
    /// Posts get_user_list for _idUser once a second while the chat is open. Unlike the list,
    /// "[br]" is always replaced, the count is set to -1, and the view is updated rather than
    /// reset.
    /// </summary>
    IEnumerator ReadChatFromPl()
    {
        if (_mManager == null)
            yield break;

        while (_bOpenChat)
        {
            WWWForm form = new WWWForm();
            form.AddField("api", "message");
            form.AddField("func", "get_user_list");
            form.AddField("hash", _mManager.GetHash());
            form.AddField("uid", _idUser);

            WWW www = new WWW(GlobalData.URL, form);
            yield return www;

            bool bNewMsg = false;

            if (www.error != null)
            {
                Debug.Log("get_user_list=" + www.error);
            }
            else if (www.text.Length > 2)
            {
                string[] messes = www.text.Split(';');
                foreach (string mess in messes)
                {
                    string[] part = mess.Split(new string[]{"<!>"}, System.StringSplitOptions.None);

                    int id;
                    // Pieces without an integer id, such as the empty piece after a final ';', are
                    // ignored.
                    if (!int.TryParse(part[0], out id))
                        continue;
                    int idFrom = int.Parse(part[1]);

                    if (!IsMessageInPrivate(id))
                    {
                        Debug.Log("newMes from:" + part[1] + " login:" + part[2] + " uid=" + _idUser);
                        // наши личные сообщения 
                        Message newMes = new Message();
                        newMes.idMess = id;
						newMes.msg = part[5];
						newMes.msg = newMes.msg.Replace("[br]", "\n");
                        newMes.idFrom = idFrom;
                        newMes.login = part[2];
                        newMes.pathToAva = part[3];
                        newMes.date = part[4];
                        newMes.countMsg = -1;
                        newMes.bNew = false;
                        _privateMesses.Add(newMes);
                        CreateChatMsg(newMes);
                        bNewMsg = true;
                    }
                }
            }
            www.Dispose();
            
            if (bNewMsg)
            {
                _grideMsgChat.Reposition();
                _viewMsgChat.UpdatePosition();
            }
            yield return new WaitForSeconds(1f);
            Debug.Log("ReadChatFromPl()");
        }
    }
    
    /// <summary>
    /// Needs at least two comma-separated parts; otherwise it logs and changes nothing. Emptying
    /// _privateMesses makes the next chat poll redraw the whole conversation.
    /// </summary>
    public void SelectFullMessage(string str)
    {
        string[] selected = str.Split(',');

        if (selected.Length < 2)
        {
            Debug.Log("bed msg in SelectFullMessage: " + str);
            return;
        }
        _idUser = int.Parse(selected[0]);

        _privateMesses.Clear();
        _grideMsgChat.Reposition();
        _viewMsgChat.ResetPosition();

        Transform trSendMess = _modalMessages.transform.FindChild("sendMessage");
        trSendMess.FindChild("txtLogin").GetComponent<UILabel>().text = selected[1];
        UITexture txtAva = trSendMess.FindChild("ava").GetComponent<UITexture>();
        // The avatar is taken from the cache only; on a cache miss the texture is set to whatever
        // GetAva returned.
        txtAva.mainTexture = _mManager.GetAva(_idUser);
    }
    
    /// <summary>
    /// Adds one chat row. Rows grow only when the label is taller than 34: a label of 50 adds 16,
    /// and one of 30 leaves the row unchanged.
    /// </summary>
    private void CreateChatMsg(Message msg)
    {
        GameObject goItem = NGUITools.AddChild(_grideMsgChat.gameObject, _itemMsgChat);
        
        goItem.transform.FindChild("login").GetComponent<UILabel>().text = msg.login;
        goItem.transform.FindChild("date").GetComponent<UILabel>().text = msg.date;
        
        UILabel label = goItem.transform.FindChild("text").GetComponent<UILabel>();
        label.text = msg.msg;
        if (label.height > 34)
            goItem.GetComponent<UISprite>().height += label.height - 34;
        
        Texture2D text2D = _mManager.GetAva(msg.idFrom);
        if (text2D == null)
        {
            StartCoroutine(loadAva(msg.pathToAva, msg.idFrom, msg.login, goItem));
        }
        else
        {
            UITexture txtAva = goItem.transform.FindChild("ava").GetComponent<UITexture>();
            txtAva.mainTexture = text2D;
        }
    }
    
    /// <summary>
    /// Needs an open chat and non-empty text; the input is cleared only after the server answers
    /// "ok".
    /// </summary>
    public void SendFullMessage()
    {
        if (_idUser == -1 || _txtFullMess.value.Length == 0 )
        {
            return;
        }
        StartCoroutine(SendMessage(_txtFullMess.value, _idUser, true));
    }

    /// <summary>
    /// With OpenFrom.No neither branch runs, so the popup opens with its previous recipient. The
    /// backDack state set here is overridden at once by TweenOpenShortMsg and restored by
    /// FinishTweenMsg.
    /// </summary>
    public void OpenShortMsg(int idPlayer, OpenFrom from)
    {
        if (_mManager != null && _mManager._page == GlobalData.PAGES.MainMenu)
        {
            _modalMessageShort.transform.FindChild("backDack").gameObject.SetActive(true);
        }
        else
            _modalMessageShort.transform.FindChild("backDack").gameObject.SetActive(false);

        _modalMessageShort.transform.FindChild("back").FindChild("InputTXT").GetComponent<UIInput>().value = string.Empty;

        if (from == OpenFrom.Profile)
        {
            // Profile branch: the recipient name becomes GlobalData.plLogin and the avatar is
            // copied from the profile panel; _selId is left unchanged.
            _tweenSMPos.from = new Vector3(-170, 120, 0);
            Transform trModal = _modalMessageShort.transform.FindChild("back").FindChild("backUsers");
            trModal.FindChild("txt").GetComponent<UILabel>().text = GlobalData.plLogin;
            _userNameFull.value = _selName = GlobalData.plLogin;
            trModal.FindChild("ava").GetComponent<UITexture>().mainTexture = ProfilePage.Instance._modalProfile.transform.FindChild("ava").FindChild("avaTexture").
                                        GetComponent<UITexture>().mainTexture;
            SetVisibleItems(true);
        }
        else if (from == OpenFrom.Error)
        {

            // modify pos for show
            if (btnCallToAdmin == null)
            {
                _tweenSMPos.from = new Vector3(-170f, 120f, 0f);
            }
            else
            {
                // The popup grows from 30 units left of the call-to-admin button, or from the
                // fixed point when no button is set.
                _tweenSMPos.from = new Vector3(btnCallToAdmin.localPosition.x - 30, btnCallToAdmin.localPosition.y, 0f);
            }

            _selId = idPlayer;
            UserData user = _mManager.GetUser(idPlayer);
            Transform trInBackUsers = _modalMessageShort.transform.FindChild("back").FindChild("backUsers");
            trInBackUsers.FindChild("txt").GetComponent<UILabel>().text = user.login;
            _userNameFull.value = _selName = user.login;
            Texture2D text2D = _mManager.GetAva(_selId);
            if (text2D == null)
            {
                // Id -1 and an empty login keep this download out of the cache.
                StartCoroutine(loadAva(user.strAvaPath, -1, string.Empty, trInBackUsers.gameObject));
            }
            else
            {
                trInBackUsers.FindChild("ava").GetComponent<UITexture>().mainTexture = text2D;
            }
            SetVisibleItems(true);
        }
        TweenOpenShortMsg();
    }

    /// <summary>
    /// Clears the closing flag so that FinishTweenMsg keeps the popup visible after opening.
    /// </summary>
    public void TweenOpenShortMsg()
    {
        _toggleTweenSM = false;
        _modalMessageShort.transform.FindChild("backDack").gameObject.SetActive(false);
        _modalMessageShort.SetActive(true);
        _tweenSMScale.PlayForward();
        _tweenSMPos.PlayForward();
    }

    /// <summary>
    /// Plays both tweens backwards; FinishTweenMsg hides the popup once they end.
    /// </summary>
    public void TweenCloseShortMsg()
    {
        _toggleTweenSM = true;
        _modalMessageShort.transform.FindChild("backDack").gameObject.SetActive(false);
        _tweenSMScale.PlayReverse();
        _tweenSMPos.PlayReverse();
    }

    /// <summary>
    /// Hides the popup only after a close, then shows backDack again and resets the flag.
    /// </summary>
    public void FinishTweenMsg()
    {
        if (_toggleTweenSM)
            _modalMessageShort.SetActive(false);

        _modalMessageShort.transform.FindChild("backDack").gameObject.SetActive(true);
        _toggleTweenSM = false;
    }

    public void SelUserToSend(string str)
    {
        _selName = str;
    }

    /// <summary>
    /// Forgets the recipient and switches the popup back to name entry.
    /// </summary>
    public void MsgShortCancelPlayer()
    {
        _selId = -1;
        _selName = string.Empty;
        _userNameFull.value = string.Empty;
        SetVisibleItems(false);
    }

    /// <summary>
    /// true shows the chosen-recipient controls and hides name entry; false does the opposite, so
    /// exactly one of the two groups is visible.
    /// </summary>
    private void SetVisibleItems(bool bAvaOrInput)
    {
        Transform trBackUsers = _modalMessageShort.transform.FindChild("back").FindChild("backUsers");
        if (bAvaOrInput) // true - аватарку, false - поле ввода
        {
            trBackUsers.FindChild("backAva").gameObject.SetActive(true);
            trBackUsers.FindChild("backText").gameObject.SetActive(true);
            trBackUsers.FindChild("txt").gameObject.SetActive(true);
            trBackUsers.FindChild("ava").gameObject.SetActive(true);
            trBackUsers.FindChild("btnDelPlayer").gameObject.SetActive(true);
            trBackUsers.FindChild("InputName").gameObject.SetActive(false);
            trBackUsers.FindChild("btnEnterUser").gameObject.SetActive(false);
        }
        else
        {
            trBackUsers.FindChild("backAva").gameObject.SetActive(false);
            trBackUsers.FindChild("backText").gameObject.SetActive(false);
            trBackUsers.FindChild("txt").gameObject.SetActive(false);
            trBackUsers.FindChild("ava").gameObject.SetActive(false);
            trBackUsers.FindChild("btnDelPlayer").gameObject.SetActive(false);
            trBackUsers.FindChild("InputName").gameObject.SetActive(true);
            trBackUsers.FindChild("btnEnterUser").gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// When no id is set, tries the typed login first. If that still fails, it logs and stops;
    /// otherwise it loads the profile and shows the recipient view.
    /// </summary>
    public void MsgShortSetPlayer()
    {
        if (_selId == -1)
        {
            CheckLogin();
        }
        
        if (_selId == -1)
        {
            Debug.Log("can't find user by nick:" + _userNameFull.value);
            return;
        }
        StartCoroutine(LoadUserInfo(_selId));
        SetVisibleItems(true);
    }

    /// <summary>
    /// Sets the recipient id directly, so the login lookup is skipped.
    /// </summary>
    public void MsgShortSetPlayer(int id)
    {
        _selId = id;
        MsgShortSetPlayer();
    }

    /// <summary>
    /// Reply fields split on ';': 0 is the login and 1 is the avatar path. The login becomes both
    /// the shown name and _selName.
    /// </summary>
    private IEnumerator LoadUserInfo(int id)
    {
        if (_mManager == null || id == -1)
        {
            if (id == -1)
                Debug.Log("id == -1");
            yield break;
        }
        
        WWWForm form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "info_profile");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", id);
        form.AddField("gid", GlobalData.game_ss_idnt);
        
        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("info_profile=" + www.error);
        }
        else 
        {
            string[] result = www.text.Split(';');
            Transform trBackUsers = _modalMessageShort.transform.FindChild("back").FindChild("backUsers");
            trBackUsers.FindChild("txt").GetComponent<UILabel>().text = result[0];
			_userNameFull.value = _selName = result[0];
            Texture2D userAva = _mManager.GetAva(id);
            
            if (userAva != null)
            {
				trBackUsers.FindChild("ava").GetComponent<UITexture>().mainTexture = userAva;
            }
            else
            {
                StartCoroutine(loadAva(result[1], id, result[0], trBackUsers.gameObject));
            }
        }
        www.Dispose();

    }
    
    /// <summary>
    /// idUser starts as _selId. When it is known and a game GUI exists, a player in _plsInfo whose
    /// nick equals _selName overrides it. When no id is known, the name is looked up. If the id is
    /// still -1, nothing is sent and the popup stays open.
    /// </summary>
    public void SendShortMessage()
    {
        if (_selName.Length == 0)
        {
            Debug.Log("SendShortMessage: _selName = 0");
            return;
        }
        
        int idUser = (_selId != -1) ? _selId : -1;
        
        if (idUser != -1 && _gameGUI != null)
        {
            foreach (GameGuiBase.PlayerInfo pl in _gameGUI._plsInfo)
            {
                if (pl.nick == _selName)
                {
                    idUser = pl.idPlayer;
                    break;
                }
            }
        }
        
        if (idUser == -1)
        {
            TryFindLogin(_selName);
            idUser = (_selId != -1) ? _selId : -1;
        }
        
        if (idUser != -1)
        {
            StartCoroutine(SendMessage(_txtShortMess.text, idUser, false));
            _txtShortMess.text = string.Empty;
            TweenCloseShortMsg();
        }
    }
    
    /// <summary>
    /// LateUpdate handles keys only while the popup or the chat is open.
    /// </summary>
    void LateUpdate()
    {
        // With the popup open and an id set, Return re-runs MsgShortSetPlayer only while the name
        // field is visible.
        if (_modalMessageShort.activeSelf && _selId != -1)
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                Transform trBackusers = _modalMessageShort.transform.FindChild("back").FindChild("backUsers");
                if(trBackusers.FindChild("InputName").gameObject.activeSelf)
                    MsgShortSetPlayer();
            }
        }

        if (_bOpenChat)
        {
            // In chat, the first Return focuses the field and the next one sends.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                if (_txtFullMess.isSelected == true)
                    SendFullMessage();
                else
                    _txtFullMess.isSelected = true;
            }

            if (Input.anyKeyDown && _txtFullMess.isSelected)
            {
                // Backspace trims InputStandart directly, and then its text is copied into the
                // NGUI field.
                if (Input.GetKey(KeyCode.Backspace) && InputStandart.text.Length > 0)
                {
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
    
    /// <summary>
    /// Keeps the Unity field focused so typing continues there, then copies its text into the NGUI
    /// input.
    /// </summary>
    void ValueChangeCheck()
    {
        InputStandart.ActivateInputField();
        _txtFullMess.value = InputStandart.text;
    }

    /// <summary>
    /// Waits in 1.5 second steps until GlobalData.isOnLine is set, then posts add_item. Only a
    /// reply of exactly "ok" counts as success; in the full view it also clears and refocuses the
    /// input.
    /// </summary>
    IEnumerator SendMessage(string text, int uId, bool bFull)
    {
        if (_mManager == null)
        {
            yield break;
        }

        while( !GlobalData.isOnLine )
        {
            yield return new WaitForSeconds(1.5f);
            Debug.Log("SendMessage()");
        }
            

        WWWForm form = new WWWForm();
        form.AddField("api", "message");
        form.AddField("func", "add_item");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("uid", uId);
        form.AddField("text", text);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("add_item=" + www.error);
        }
        else 
        {
            if (www.text == "ok")
            {
                if (bFull == true)
                {
                    InputStandart.text = string.Empty;
                    _txtFullMess.value = string.Empty;
                    _txtFullMess.isSelected = true;
                }
                Debug.Log("add_item send success");
                SoundManager.Instance.SendMessage();
            }
            else
                Debug.Log( "add_item=" + www.text );
        }
        www.Dispose();
    }

    /// <summary>
    /// Fills the popup dropdown with the nicks of game players, leaving out entries whose id is -1.
    /// </summary>
    private void ReadPlayers()
    {
        _userNameList.items.Clear();
        foreach (GameGuiBase.PlayerInfo info in _gameGUI._plsInfo.Where((info) => info.idPlayer != -1))
        {
           _userNameList.items.Add(info.nick);
        }
    }

    private void CheckLogin()
    {
        TryFindLogin(_userNameFull.value);
    }

    /// <summary>
    /// A result of 0 from GetIdByLogin is treated as no match: the recipient is cleared and the
    /// text turns gray. On a match the text is white, focus is dropped, and _selName is taken from
    /// the input field, not from the argument.
    /// </summary>
    public void TryFindLogin(string str)
    {
        if (_mManager == null)
        {
            _selId = -1;
            _userNameFull.activeTextColor = Color.gray;
            return;
        }

        int id = _mManager.GetIdByLogin(str);
        Color col;
        if (id == 0)
        {
            col = Color.gray;
            _selId = -1;

        }
        else
        {
            _selId = id;
            col = Color.white;
        }

        _userNameFull.activeTextColor = col;
        if (_selId != -1)
        {
            _userNameFull.RemoveFocus();
            _selName = _userNameFull.value;
        }
    }

    /// <summary>
    /// Downloads the picture from GlobalData.URL2 plus the path into a texture sized to the target
    /// "ava" child. It is cached only when a login is given, so calls with an empty login skip the
    /// cache.
    /// </summary>
    IEnumerator loadAva(string path, int idUser, string login, GameObject item)
    {
        if(string.IsNullOrEmpty(path))
            yield break;

        string url = GlobalData.URL2 + path;
        WWW www = new WWW(url);
        yield return www;
        
        if (www.error != null)
        {
            Debug.Log("ava: " + www.error);
        }
        else
        {
            UITexture txtAva = item.transform.FindChild("ava").GetComponent<UITexture>();
            Texture2D text2D = new Texture2D(txtAva.width, txtAva.height);
            www.LoadImageIntoTexture(text2D);
            txtAva.mainTexture = text2D;
            if (login.Length > 0)
                _mManager.AddAvaItem(idUser, path, login, text2D);
        }
        www.Dispose();
    }
}
