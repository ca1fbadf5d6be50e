/*
 * Chat line widget that sizes itself to its text. The nick label shrinks to its printed width, up
 * to maxNickWidth. The height follows the message background and grows to fit the private block
 * when the message is private.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIChatMessage : MonoBehaviour {

    public UIWidget widget;
    public UILabel lbl_nick;
    public UILabel lbl_message;
    public UISprite message_bg;
    public UIWidget widget_private;
    public UILabel lbl_private_nick;
    public UIResizeSpriteRelativeToLabel msgResizer;

    public bool isPrivate = false;
    public int maxNickWidth;

    public void SetNick(string nick)
    {
        lbl_nick.text = nick;
        checkSizes();
    }

    public void SetMessage(string text)
    {
        lbl_message.text = text;
        // The background resize runs first, so checkSizes reads the new message_bg height.
        msgResizer.Update();
        checkSizes();
    }

    public void SetIsPrivate(bool bPrivate, string nick)
    {
        isPrivate = bPrivate;
        widget_private.gameObject.SetActive(bPrivate);
        lbl_private_nick.text = nick ?? string.Empty;
    }

    [ContextMenu("CheckSizes")]
    public void checkSizes ()
    {
        // The label is set to full width and its text reassigned, then narrowed to the printed
        // width plus one; for example, a 60-pixel nick with a maximum of 150 ends at width 61.
        lbl_nick.width = maxNickWidth;
        lbl_nick.text = lbl_nick.text;

        if (lbl_nick.printedSize.x < maxNickWidth)
        {
            lbl_nick.width = (int)lbl_nick.printedSize.x + 1;
        }
        widget.height = message_bg.height;

        if (isPrivate)
        {
            // The private block's lower edge is its distance from the origin plus its height; for
            // example, y=-40 and height 30 need a height of 70.
            int tmp = Mathf.Abs((int)widget_private.transform.localPosition.y) + widget_private.height;
            widget.height = Mathf.Max(widget.height, tmp);
        }
    }

    void OnNickClicked()
    {
        UIScreenChat.runtime.NickClicked(this);
    }

    public void OnClick()
    {
        Debug.Log("UIChatMessage clicked");
    }
}
