/*
 * Row of the friend-request list. Dismiss removes the row, and Accept removes it and then adds a
 * friends row carrying the same name.
 */
using UnityEngine;

public class RequestsTableItem : MonoBehaviour
{
    public UILabel lbl_name;
    public UITexture texture_ava;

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
            // The value must not be null, since ToString is called on it.
            lbl_name.text = _userName.ToString();
        }
    }

    public void BtnDismissClicked()
    {
        Debug.Log("BtnDismissClicked " + userName);
        UIScreenContacts.runtime.RemoveRequestItem(this);
    }

    public void BtnAcceptClicked()
    {
        Debug.Log("BtnAcceptClicked " + userName);
        UIScreenContacts.runtime.RemoveRequestItem(this);

        // The name is still read from this object after the removal call, and copied to the new
        // friend row.
        FriendsTableItem newFriend = UIScreenContacts.runtime.AddFriendItem();
        newFriend.userName = userName;
    }

    public void ShowInfo()
    {
        UIScreenProfile.runtime.lbl_playerInfo_name.text = _userName;
    }
}
