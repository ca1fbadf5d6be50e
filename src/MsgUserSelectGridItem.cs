/*
 * Clicking parses the GameObject's name as a user id, closes the add-user panel and opens a
 * private chat with that user.
 */
using UnityEngine;

public class MsgUserSelectGridItem : MonoBehaviour
{
    public UILabel lbl_name;
    public UITexture avatar;

    private void OnClick()
    {
        int val;
        if (int.TryParse(gameObject.name, out val))
        {
            UIScreenMessages.runtime.CloseAddUserPanel();
            UIScreenPrivateChat.runtime.Show(false, val);
        }
    }
}
