/*
 * Drives one row of the messages or notifications list. Property setters push values straight into
 * their NGUI labels. A horizontal drag either marks the row read or slides it off and asks
 * UIScreenMessages to remove it, and a click opens a private chat. Both the drag and click paths
 * parse the GameObject's name as the other user's numeric id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MessagesTableItem : MonoBehaviour
{
    public const int SlideDeltaX = 20;

    public Messages_SliderItem.Type type;
    public UILabel lbl_name;
    public UILabel lbl_time;
    public UILabel lbl_message;
    public UILabel lbl_msgCount;
    public UISprite ico_online;
    public UITexture texture_ava;
    public bool canBeRemoved;

    private string _userName;
    private string _time;
    private string _message;
    private int _msgCount;
    public int _idMess;
    public int _idFrom;
    /// <summary>
    /// Set once the removal slide starts and never cleared here, so later drags on the same row are
    /// ignored.
    /// </summary>
    private TweenPosition _tweenPosRemove;

    public string userName
    {
        get { return _userName; }
        set { _userName = value; lbl_name.text = _userName;  }
    }

    public string time
    {
        get { return _time; }
        set { _time = value; lbl_time.text = _time;  }
    }

    public string message
    {
        get { return _message; }
        set { _message = value; lbl_message.text = _message;  }
    }

    public int msgCount
    {
        get { return _msgCount; }
        set
        {
          _msgCount = value;
          this.lbl_msgCount.text = _msgCount.ToString();
          // The badge's parent is shown only for a nonzero count, and the message label's right
          // edge moves in from -20 to -70 to leave room for it.
          lbl_msgCount.transform.parent.gameObject.SetActive(_msgCount != 0);
          this.lbl_message.rightAnchor.absolute = _msgCount == 0 ? -20 : -70;
        }
    }

    private void OnDrag( Vector2 delta )
    {
        if ( _tweenPosRemove != null ) {
            return;
        }

        // Only a mostly horizontal rightward drag of at least SlideDeltaX per event counts: delta
        // (25, 10) passes, (15, 0) and (25, 30) do not.
        if ( delta.x < SlideDeltaX || Mathf.Abs(delta.y) > Mathf.Abs(delta.x) ) {
            return;
        }

        // Rows that cannot be removed treat the swipe as mark-read: zero the badge, refresh both
        // screen counters and report the numeric name to the server.
        if (!canBeRemoved) {
            msgCount = 0;
            UIScreenMessages.runtime.UpdateMessagesCount();
            UIScreenMessages.runtime.UpdateNotificationsCount();
            int val;
            if (Int32.TryParse(name, out val))
            {
                NetworkManager.Instance.MessagesReadFromPl(null, val);
            }
            return;
        } 

        Vector3 to;
        Vector2 bounds = GetComponent<UIWidget>().localSize;
        // The target lies past the row's right edge: a 400-wide widget slides to x = 600 over 0.3
        // seconds and keeps its y.
        float nx = bounds.x * 1.5f;
        Vector3 pos = transform.localPosition;
        to = new Vector3(nx,
                         pos.y,
                         0);

        _tweenPosRemove = TweenPosition.Begin(gameObject, 0.3f, to);
        // When the slide ends, the row is removed from the list matching its type.
        _tweenPosRemove.onFinished = new List<EventDelegate>() {
            new EventDelegate(() => {
                if (type == Messages_SliderItem.Type.Messages) {
                    UIScreenMessages.runtime.RemoveMessageItem( this );
                } else if (type == Messages_SliderItem.Type.Notifications) {
                    UIScreenMessages.runtime.RemoveNotificationItem( this );
                }
            })
        };
    }

    private void OnClick()
    {
        int val;
        if (Int32.TryParse(name, out val))
        {
            UIScreenMessages.runtime.CloseAddUserPanel();
            UIScreenPrivateChat.runtime.Show(false, val);
            return;
        }
    }
}
