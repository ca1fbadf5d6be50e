/*
 * Row of the friends list that shows a name and reveals or hides a delete button when swiped
 * sideways. Its buttons pass the GameObject name, parsed as a user id, to other screens. Showing
 * and hiding share one position tween, and each call sets its from/to relative to half the widget
 * width. A call refuses to start while the tween is still enabled, so overlapping swipes are
 * dropped.
 */
using UnityEngine;

public class FriendsTableItem : MonoBehaviour
{
    /// <summary>
    /// Minimum horizontal drag per event, in pixels, before a swipe counts.
    /// </summary>
    public const int SlideDeltaX = 20;

    public UITexture texture_ava;
    public UILabel lbl_name;

    public TweenPosition tweenPos;
    public UIPanel panel_deleteBtn;

    private string _userName;
    public string userName
    {
        get
        {
            return _userName;
        }
        set
        {
            _userName = value;
            // The value must not be null, since ToString is called on it before the label is
            // updated.
            lbl_name.text = _userName.ToString();            
        }
    }

    void Start()
    {
        panel_deleteBtn.gameObject.SetActive(false);
    }

    void OnDrag(Vector2 delta)
    {
        // Drags shorter than SlideDeltaX, or more vertical than horizontal, are ignored. For
        // example, delta (-25, 10) opens the button and delta (-25, 30) does nothing.
        if (Mathf.Abs(delta.x) < SlideDeltaX || Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
            return;
        
        if (Mathf.Sign(delta.x) > 0 )//right
            HideDeleteBtn();
        else //left
            ShowDeleteBtn();
    }

    private void ShowDeleteBtn()
    {
        Debug.Log("ShowDeleteBtn");
        // An enabled tween means a slide is still running.
        if (tweenPos.enabled) return;

        UIWidget widget = tweenPos.GetComponent<UIWidget>();

        tweenPos.from = new Vector3(widget.localSize.x / 2, 0, 0);
        // The row slides 129 units left from half its width; with a width of 400 it moves from
        // x=200 to x=71.
        tweenPos.to = new Vector3(tweenPos.from.x - 129, 0, 0);

        if (Mathf.Approximately(widget.transform.localPosition.x, tweenPos.to.x))
            return;

        // Drops any hide callback left from an earlier close, so the button is not deactivated
        // after this open finishes.
        tweenPos.onFinished = new System.Collections.Generic.List<EventDelegate>();

        panel_deleteBtn.gameObject.SetActive(true);
        panel_deleteBtn.alpha = 1;

        tweenPos.ResetToBeginning();
        tweenPos.PlayForward();
    }

    private void HideDeleteBtn()
    {
        Debug.Log("HideDeleteBtn");
        if (tweenPos.enabled) return;

        UIWidget widget = tweenPos.GetComponent<UIWidget>();

        tweenPos.to = new Vector3(widget.localSize.x / 2, 0, 0);
        // Reverse of the open slide: from the shifted position back to half the width.
        tweenPos.from = new Vector3(tweenPos.to.x - 129, 0, 0);

        Vector3 tmpWidgetPos = widget.transform.localPosition;
        if (Mathf.Approximately(tmpWidgetPos.x, tweenPos.to.x))
            return;

        // The button panel is hidden only once the slide back ends, and the callback then removes
        // itself.
        tweenPos.onFinished = new System.Collections.Generic.List<EventDelegate>()
            { new EventDelegate(() =>
                    {
                        panel_deleteBtn.alpha = 0;
                        panel_deleteBtn.gameObject.SetActive(false);
                        tweenPos.onFinished = new System.Collections.Generic.List<EventDelegate>();
                    }
                )
            };

        tweenPos.ResetToBeginning();
        tweenPos.PlayForward();
    }

    public void BtnDeleteClicked()
    {
        Debug.Log("BtnDeleteClicked " + userName);
        UIScreenContacts.runtime.TryRemoveFriendItem(this);
    }

    public void BtnMessageClicked()
    {
        int id = -1;
        // The GameObject name holds the user id; if it does not parse, nothing happens. A message
        // to one's own id opens the general messages screen instead of a private chat.
        if (int.TryParse(name, out id))
        {
            if(id == -1 || UIScreenManager.runtime._mManager._myId == id)
                UIScreenMessages.runtime.Show(false);
            else
                UIScreenPrivateChat.runtime.Show(false, id);
        }
    }

    public void BtnPresentClicked()
    {
        // Unlike BtnMessageClicked, this uses int.Parse, which throws if the name is not a number.
        UIScreenShop.runtime.OpenGiftPage(int.Parse(name));
    }

    public void BtnShowProfile()
    {
        UIScreenProfile.runtime.ShowPlayerProfile(int.Parse(this.gameObject.name));
    }

    public void ShowInfo()
    {
        UIScreenProfile.runtime.lbl_playerInfo_name.text = _userName;
    }
}
