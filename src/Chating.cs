/*
 * Polls the chat server on timers and routes each batch of received messages either into the open
 * chat screen or into unread notifications. Start launches two loops: one reads messages once the
 * player id is set, and the other fetches the online-people count. ChatNormalOn and ChatGameOn
 * flip the shared mode flag _mainChat. That flag decides which chat is read and how unread
 * messages are signalled: a number badge in main mode, a pulsing icon in game mode. The icon
 * captured in Start is restored by ChatNormalOn after GameChatsetNotification has replaced it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Chating : MonoBehaviour
{
    public int _chatType;

    public TweenAlpha notTweenTweenAlpha;

    public UILabel notMainChatNum;

    public TweenScale _icoGameNot;
    /// <summary>
    /// Copy of the inspector-assigned icon taken in Start, so ChatNormalOn can put it back after
    /// GameChatsetNotification swaps in an in-game icon.
    /// </summary>
    private TweenScale _saveMainIco;

    /// <summary>
    /// Guards GameNotifiaction so only one pulse loop is started; clearing it lets the running loop
    /// end after its current wait.
    /// </summary>
    private bool _isNotificationInGame = false;

    public GameObject ChatMainLable;
    public GameObject ChatMainBtnList;
    public GameObject ChatPlayingLable;
    public GameObject ChatPlayingBack;

    public bool _bReadChat = true;

    /// <summary>
    /// чат главный - то обновлять большое окно, если он закрыт - нотификации
    /// </summary>
    public bool _mainChat = true;

    private void Start()
    {
        _saveMainIco = _icoGameNot;

        StartCoroutine(ReadChat(5.0f));
        StartCoroutine(ChatGetPeople(10.0f));
    }

    public void ChatGameOn()
    {
        _mainChat = false;
        UIScreenChat.runtime.ClearMsgs();
        UIScreenChat.runtime.isLandscape = true;
        // Game mode anchors the chat background bottom at 214, while normal mode uses 384.
        UIScreenChat.runtime.gameObject.transform.FindChild("Container").FindChild("back").GetComponent<UIWidget>().bottomAnchor.absolute = 214;

        UIScreenChat.runtime.Table.transform.Clear();
        UIScreenChat.runtime.HidePopup();

        NetworkManager.Instance.ChatLidReset();

        _isNotificationInGame = false; 
        StopCoroutine(GameNotifiaction());

        ChatMainLable.SetActive(false);
        ChatMainBtnList.SetActive(false);

        ChatPlayingLable.SetActive(true);
        ChatPlayingBack.SetActive(true);
    }

    public void ChatNormalOn()
    {
        _mainChat = true;
        UIScreenChat.runtime.ClearMsgs();
        UIScreenChat.runtime.isLandscape = false;
        UIScreenChat.runtime._PreFirstMsg = true;
        UIScreenChat.runtime.gameObject.transform.FindChild("Container").FindChild("back").GetComponent<UIWidget>().bottomAnchor.absolute = 384;

        UIScreenChat.runtime.Table.transform.Clear();
        NetworkManager.Instance.ChatLidReset();

        _isNotificationInGame = false;
        StopCoroutine(GameNotifiaction());
        _icoGameNot = _saveMainIco;

        ChatMainLable.SetActive(true);
        ChatMainBtnList.SetActive(true);

        ChatPlayingLable.SetActive(false);
        ChatPlayingBack.SetActive(false);
    }

    public void GameChatsetNotification(Transform tr)
    {
        _icoGameNot = tr.GetComponent<TweenScale>();
        _icoGameNot.transform.localScale = Vector3.one;
    }

    IEnumerator ReadChat(float delayTime)
    {
        yield return new WaitForSeconds(1f);
        // Reading starts only once the player id is at least 1, checked every 2 seconds after a 1
        // second start delay.
        while (UIScreenManager.runtime._mManager._myId < 1)
        {
            yield return new WaitForSeconds(2f);
        }

        while (_bReadChat)
        {
            NetworkManager.Instance.ChatRead(RecieveNewMsgs, _mainChat, _chatType);
            // Polls every second while the chat screen is open, otherwise every delayTime seconds
            // (5 when started from Start).
            if (UIScreenChat.runtime.IsOpen())
            {
                yield return new WaitForSeconds(1f);
            }
            else
            {
                yield return new WaitForSeconds(delayTime);
            }
            Debug.Log("ReadChat");
        }
    }

    private IEnumerator ChatGetPeople(float delayTime)
    {
        yield return new WaitForSeconds(3f);
        while (_bReadChat)
        {
            // The people count is requested only in main mode with a nonzero id, every delayTime
            // seconds (10 from Start) after a 3 second start delay.
            if (UIScreenManager.runtime._mManager._myId != 0 && _mainChat)
            {
                NetworkManager.Instance.ChatPeopleGet(ChatPeople, 1);
            }
            yield return new WaitForSeconds(delayTime);
            Debug.Log("ChatGetPeople");
        }
    }

    void RecieveNewMsgs(object sender, AnswerWebParams sendparams)
    {
        
        // The first and last '|'-separated pieces are skipped, so for "h|m1|m2|" only m1 and m2
        // are handled. Each message is ';'-separated and needs at least six fields for the indexes
        // used below.
        string[] arrMsges = sendparams.text.Split('|');
        
        bool bNeedRepos = false;
        for (int i = 1; i < arrMsges.Length - 1; i++)
        {
            if (UIScreenChat.runtime.IsChatOpen())
            {				
                string[] param = arrMsges[i].Split(';');

                UIScreenChat.runtime.AddMessage(param[5], param[2], param[3], param[1]);				

                bNeedRepos = true;
            }
            else
            {
                UIScreenChat.runtime.PreMsgSave(arrMsges[i]);
                if (_mainChat)
                {
                    // The first batch after ChatNormalOn sets _PreFirstMsg is stored without
                    // raising the badge; later batches show the stored unread count.
                    if (UIScreenChat.runtime._PreFirstMsg)
                    {
                        UIScreenChat.runtime._PreFirstMsg = false;
                    }
                    else
                    {
                        int unread = UIScreenChat.runtime._preMsg.Count;
                        if (unread > 0)
                        {
                            notMainChatNum.text = unread.ToString();
                            notTweenTweenAlpha.PlayForward();
                        }
                    }
                }
                else
                {
                    // In game mode the pulse loop is started once and keeps running until
                    // NotificationHide or a mode switch clears the flag.
                    if (!_isNotificationInGame)
                    {
                        _isNotificationInGame = true;
                        StartCoroutine(GameNotifiaction());
                    }
                }
            }
        }
        // Centering happens once per batch rather than once per message.
        if (UIScreenChat.runtime.IsChatOpen() && bNeedRepos)
        {
            UIScreenChat.runtime.CenterOnLastMessage();
        }
    }

    public void RepositionMsges()
    {
        StartCoroutine(RepositioningMsges());
    }

    private IEnumerator RepositioningMsges()
    {
        // Waits in 0.3 second steps for the chat to open, then waits another 0.1 seconds before
        // laying out the table and setting a vertical drag amount of 1.
        while (!UIScreenChat.runtime.IsChatOpen())
        {
            yield return new WaitForSeconds(0.3f);
            Debug.Log("RepositioningMsges");
        }
        yield return new WaitForSeconds(0.1f);
        UIScreenChat.runtime.Table.Reposition();
        UIScreenChat.runtime.scroll.ResetPosition();
        UIScreenChat.runtime.scroll.SetDragAmount(0f, 1f, false);

    }

    public void NotificationHide()
    {
        if (_mainChat)
        {
            notMainChatNum.text = string.Empty;
            notTweenTweenAlpha.PlayReverse();
        }
        else
        {
            // Clearing the flag lets the pulse loop end after its current 3 second wait, and the
            // scale reset returns the icon to normal size at once.
            _isNotificationInGame = false;
            _icoGameNot.ResetToBeginning();
            _icoGameNot.transform.localScale = Vector3.one;
        }
    }
    
    IEnumerator GameNotifiaction()
	{
		// Each cycle plays the icon tween forward, holds for 3 seconds and then resets it; a
		// missing icon ends the loop.
		while(_isNotificationInGame)
		{
            if (_icoGameNot == null)
                yield break;

			_icoGameNot.PlayForward ();
            yield return new WaitForSeconds(3f);
			_icoGameNot.ResetToBeginning ();		
			Debug.Log("GameNotifiaction");
		}

        if (_icoGameNot != null)
            _icoGameNot.ResetToBeginning ();
	}    

    void ChatPeople(object sender, AnswerWebParams sendparams)
    {
        if (sendparams.text.Length > 0)
        {
            // The people count is the number of ';'-separated entries, so "a;b;c" gives 3; empty
            // text leaves the count unchanged.
            string[] arrMsges = sendparams.text.Split(';');
            UIScreenChat.runtime.ChatNumPeople(arrMsges.Length);
        }
    }
}
