/*
 * Shows a private conversation with one user, identified by _idUser. Show sets that user, resets
 * the message list when the user changes and starts ReadPrivateMsgs, which asks NetworkManager for
 * the conversation every second. BeforeShow stops any poller that was started by name. Each reply
 * is parsed into UIPrivateChatMessage bubbles, skipping ids already shown, and the view then
 * scrolls to the last message. Sending also goes through NetworkManager, and no bubble is added
 * locally.
 */
using DarkTonic.MasterAudio;
using Pathfinding.Serialization.JsonFx;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using System.Linq;

/// <summary>
/// One chat bubble. A UIResizeSpriteRelativeToLabel sizes the background to the text, and the
/// widget height is then derived from that background so a UITable can stack the bubbles.
/// </summary>
[ExecuteInEditMode]
public class UIPrivateChatMessage : MonoBehaviour
{
    /// <summary>
    /// Server message id, used by IsMessageInPrivate to skip messages that are already shown.
    /// </summary>
    public int     _id;

    public UIWidget    widget;

    public UILabel     lbl_nick;
    public UILabel     lbl_message;
    public UILabel     lblTime;
    public UISprite    message_bg;
    public UIResizeSpriteRelativeToLabel msgResizer;

    const int MaxLabelWidth = 560;
    public Align align;
    public enum Align { left, right }

    public void SetNick(string nick, bool isVisible)
    {
        this.lbl_nick.text = nick;

        if (isVisible)
        {
            this.lbl_nick.gameObject.SetActive(true);
            // With the nick visible, the message label sits 10 units below the nick's bottom. For
            // example, a nick at y -8 with height 24 puts the message at -42.
            this.lbl_message.transform.ChangeLocalPosY(this.lbl_nick.transform.localPosition.y - this.lbl_nick.height - 10);
        }
        else
        {
            this.lbl_nick.gameObject.SetActive(false);
            // With the nick hidden, the message label moves up to -5, and an anchored widget's top
            // offset becomes -7, so repeated-sender bubbles pack closer together.
            this.lbl_message.transform.ChangeLocalPosY(-5);
            if (this.widget.topAnchor.target != null)
            {
                this.widget.topAnchor.Set(this.widget.topAnchor.target, 0, -7);
                this.widget.UpdateAnchors();
            }
        }
    }

    public void SetMessage(string text)
    {
        this.lbl_message.text = text;

        UpdateSizes();
    }

    [ContextMenu("UpdateSizes")]
    public void UpdateSizes()
    {
        // The resizer runs first so that message_bg already fits the new text. The height then
        // spans from the widget origin to the background's bottom: a background at y -30 with
        // height 80 gives 110.
        this.msgResizer.Update();
        this.widget.height = (int)Mathf.Abs(this.message_bg.transform.localPosition.y) + this.message_bg.height;
    }

    void OnNickClicked()
    {
        Debug.Log("UIPrivateChatMessage nick clicked");
    }

    public void OnClick()
    {
        Debug.Log("UIPrivateChatMessage clicked");
    }
}

public class UIScreenPrivateChat : UIScreen
{
    public static UIScreenPrivateChat runtime;

    public UILabel      lbl_playerInfo_name;
	public UITexture    texture_playerInfo_avatar;
    public UISprite     sprite_ico_online;

    public List<UIPrivateChatMessage>   messages = new List<UIPrivateChatMessage>();
    public UILabel      totalMessagesCount;

    public GameObject   prefab_msg_left;
    public GameObject   prefab_msg_right;
    public UIPanel      scrollPanel;
    public UIScrollView scroll;
    public UITable      Table;
    public UIInput      input;

    /// <summary>
    /// -1 means no user is selected. Show ignores -1, and BtnSendMsg_Clicked does nothing while it
    /// is set.
    /// </summary>
    private int _idUser = -1;

    protected override void Awake()
    {
        base.Awake();

        runtime = this;
        _idUser = -1;
    }

    #region Базовые функции, переопределяем их

    public override void BeforeShow()
    {
        AndroidGoogleAnalytics.Instance.SendView("Chat: private");
        Analytics.CustomEvent("Chat: private");

        base.BeforeShow();
        // StopCoroutine with a string stops only coroutines started with the same string, which is
        // why Show starts ReadPrivateMsgs by name.
        StopCoroutine("ReadPrivateMsgs");
    }

    public void Show(bool immediate, int idNick)
    {
        if (idNick == -1)
            return;
        base.Show(immediate);
        // Only a different user resets the conversation. Reopening the same user keeps the
        // existing bubbles, and the poll adds only unseen ids.
        if (idNick != _idUser)
        {
            _idUser = idNick;

            Table.transform.Clear();
            messages.Clear();
            AvaData user = UIScreenManager.runtime._mManager.GetAvaData(_idUser);
            // With an empty login, the header keeps the previous user's name and avatar.
            if (!string.IsNullOrEmpty(user.login))
            {
                lbl_playerInfo_name.text = user.login;
                texture_playerInfo_avatar.mainTexture = user.textureAva;
                sprite_ico_online.gameObject.SetActive(false);
            }
        }
        StartCoroutine("ReadPrivateMsgs");
    }

    public void Show(bool immediate, string playerNick)
    {
        Debug.Log("some one call :" + playerNick);
    }

    IEnumerator ReadPrivateMsgs()
    {
        // Polling also ends by itself once _idUser is not positive.
        while (_idUser > 0)
        {
            NetworkManager.Instance.MessagesReadFromPl(ReadUsedMsgses,_idUser);
            yield return new WaitForSeconds(1);
        }
    }

    void ReadUsedMsgses(object sender, AnswerWebParams wwwGet)
    {
        // Replies shorter than two characters count as no messages and blank the total.
        if(wwwGet.text.Length < 2)
        {
            totalMessagesCount.text = string.Empty;
            return;
        }
        // Reply format: messages are separated by ';' and fields by '<!>'. Field 0 is the message
        // id, 1 the sender id, 2 the nick, 4 the time and 5 the text.
        string[] temp = wwwGet.text.Split(';');
        bool bNeedTableReposition = false;
        foreach (string textxMassage in temp)
        {

            string[] onemsg = textxMassage.Split(new string[]{"<!>"}, System.StringSplitOptions.None);
            int id;
            // Pieces whose first field is not an integer are skipped, such as the empty piece left
            // after a trailing ';'.
            if (int.TryParse(onemsg[0], out id)) //id
                if(!IsMessageInPrivate(id))
                {
                    int of = int.Parse(onemsg[1]);

                    // Messages whose sender id differs from _idUser use the left-aligned prefab;
                    // the others use the right-aligned one.
                    UIPrivateChatMessage newMessage = AddMessage(of != _idUser);

                    string nick = onemsg[2];
                    // The new bubble is already last in the list, so Count - 2 is the previous
                    // bubble. The nick is hidden when it repeats that bubble's nick, and it is
                    // always shown on the first bubble.
                    bool isNickVisible = messages.Count > 1 && messages[messages.Count - 2].lbl_nick.text == nick ? false : true;
                    newMessage.SetNick(nick, isNickVisible);

                    newMessage.SetMessage(onemsg[5]);
                    newMessage.lblTime.text = onemsg[4]; //время
                    newMessage._id = id;
                   

                    bNeedTableReposition = true;
                }
        }
        // The view scrolls only when something was added, so polls with no new messages leave it
        // where the user left it.
        if(bNeedTableReposition)
            CenterOnLastMessage();
    }

    private bool IsMessageInPrivate(int id)
    {
        return messages.Any(mess => (mess._id == id));
    }

    #endregion

    UIPrivateChatMessage AddMessage(bool isLeftAligned)
    {
        GameObject prefab = isLeftAligned ? prefab_msg_left : prefab_msg_right;

        UIPrivateChatMessage newMessage = Instantiate(prefab).GetComponent<UIPrivateChatMessage>();

        newMessage.transform.parent = Table.transform;
        newMessage.transform.localPosition = Vector3.zero;
        newMessage.transform.localScale = Vector3.one;
        UIWidget itemWidget = newMessage.GetComponent<UIWidget>();
        // Same 17-unit side inset as the messages screen rows; cleared top and bottom anchors let
        // the table stack the bubbles.
        itemWidget.leftAnchor.Set(this.scroll.transform, 0f, 17f);
        itemWidget.rightAnchor.Set(this.scroll.transform, 1f, -17f);
        itemWidget.topAnchor.target = null;
        itemWidget.bottomAnchor.target = null;
        
        messages.Add(newMessage);

        return newMessage;
    }

    public void BtnSendMsg_Clicked()
    {
        if (_idUser != -1)
        {
            AndroidGoogleAnalytics.Instance.SendEvent("Message", "CreateMsg", "send");
            Analytics.CustomEvent("Message", new Dictionary<string, object>
                            {
                                {"CreateMsg", "send"},
                            });

            // No bubble is added here, so the sent text appears only when a later poll returns it.
            // The input is cleared without waiting for the reply.
            NetworkManager.Instance.MessagesSendMsg(MessagesSending, _idUser, input.value);
            input.value = string.Empty;
            SoundManager.Instance.ClickOn();
        }
    }

    void MessagesSending(object sender, AnswerWebParams wwwGet)
    {
        // Any reply other than "ok" is only logged.
        if (wwwGet.text != "ok") Debug.Log("can't send private msg: " + wwwGet.text);
    }

// Sub functions

    void CenterOnLastMessage()
    {
        Table.Reposition();
        scroll.ResetPosition();

        // A vertical drag amount of 1 is the bottom end of the scroll range, where the newest
        // bubble sits.
        scroll.SetDragAmount(0, 1, false);

        // The total counts the table's children rather than the messages list.
        int messagesCount = Table.GetChildList().Count;
        totalMessagesCount.text = messagesCount == 0 ? string.Empty : "Всего сообщений: " + messagesCount.ToString();
    }

	[ContextMenu("add opp msg")]
	public void TEMP_AddOppMsg()
	{
		UIPrivateChatMessage newMessage = AddMessage(true);
		
		string textxMassage = "Hi!";
		// Random.Range is called again at each loop check, so the bound can change between
		// iterations.
		for(int i = 0; i < Random.Range(0, 20); i++)
		{
			textxMassage += " lorem ipsum ";
		}
		
		string nick = lbl_playerInfo_name.text;
		// Same nick-hiding rule as in ReadUsedMsgses, using the displayed player name as the nick.
		bool isNickVisible = messages.Count > 1 && messages[messages.Count - 2].lbl_nick.text == nick ? false : true;
		
		newMessage.SetNick(nick, isNickVisible);
		newMessage.SetMessage(textxMassage);
		
		CenterOnLastMessage();
	}

// Общие функции

    public override void BackButtonClicked()
    {
        base.BackButtonClicked();
    }
}
