using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Mobile message poller (UIScreenManager._Messager): while switched on and online it reads the
/// unread count (user/message_count) and the conversation list (message/get_list) into
/// UIScreenMessages, one row per sender named by the sender id. Games switch it off.
/// </summary>
public class Messager : MonoBehaviour
{
    public float delayTime = 10f;

    private bool _checking;

    void Start()
    {
        CheckMsgs(true);
    }

    public void CheckMsgs(bool on)
    {
        _checking = on;
        StopAllCoroutines();
        if (on)
        {
            StartCoroutine(Checking());
        }
    }

    IEnumerator Checking()
    {
        while (_checking)
        {
            if (GlobalData.isOnLine && NetworkManager.Instance != null && UIScreenMessages.runtime != null)
            {
                NetworkManager.Instance.MessagesNotifications(SetCount);
                NetworkManager.Instance.MessagesReadAll(ReadMessages);
            }
            yield return new WaitForSeconds(delayTime);
        }
    }

    private void SetCount(object sender, AnswerWebParams sendparams)
    {
        int count;
        if (int.TryParse(sendparams.text.Trim(), out count))
        {
            UIScreenMessages.runtime._numNotif.text = count.ToString();
            UIScreenMessages.runtime.UpdateMessagesCount();
        }
    }

    /// <summary>
    /// Records are split on ';' and fields on "&lt;!&gt;": id, sender id, login, avatar path,
    /// date, text and, from 8 fields on, the unread count at index 7.
    /// </summary>
    private void ReadMessages(object sender, AnswerWebParams sendparams)
    {
        UIScreenMessages screen = UIScreenMessages.runtime;
        int unused;
        // The counters parse this label; until the first count arrives it reads 0.
        if (!int.TryParse(screen._numNotif.text, out unused))
        {
            screen._numNotif.text = "0";
        }
        foreach (string record in sendparams.text.Split(';'))
        {
            string[] part = record.Split(new[] { "<!>" }, StringSplitOptions.None);
            int idMess, idFrom;
            if (part.Length < 6 || !int.TryParse(part[0], out idMess) || !int.TryParse(part[1], out idFrom))
            {
                continue;
            }
            MessagesTableItem item = screen.messagesItems.FirstOrDefault(a => a._idFrom == idFrom);
            int count = 0;
            if (part.Length > 7)
            {
                int.TryParse(part[7], out count);
            }
            // A row with no new message takes only the unread count (0 once it is read).
            if (item != null && item._idMess == idMess)
            {
                item.msgCount = count;
                continue;
            }
            if (item == null)
            {
                item = screen.AddMessageItem();
                item.name = idFrom.ToString();
                item._idFrom = idFrom;
                MainManager mManager = UIScreenManager.runtime._mManager;
                Texture2D ava = mManager.GetAva(idFrom);
                if (ava != null)
                {
                    item.texture_ava.mainTexture = ava;
                }
                else
                {
                    mManager.LoadAva(part[3], idFrom, part[2], false, item.texture_ava);
                }
            }
            item._idMess = idMess;
            item.userName = part[2];
            item.time = part[4];
            item.message = part[5];
            item.msgCount = count;
            SoundManager.Instance.NewMessage();
        }
        screen.UpdateMessagesCount();
    }
}
