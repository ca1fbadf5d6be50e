/*
 * Drives one row of the profile history table. It switches between two visual states for selection
 * and sends select, deselect and watch clicks to UIScreenProfile.runtime, passing either the row
 * itself or a session id taken from its GameObject name.
 */
using UnityEngine;

public class Profile_HistoryTableItem : MonoBehaviour
{
    public UILabel      lbl_num;
    public UILabel      lbl_dateTime;
    public UILabel      lbl_score;
    public UILabel      lbl_status;

    public GameObject   state_normal;
    public GameObject   state_selected;

    private UIWidget    _widget;
    public UIWidget     widget
    {
        get
        {
            if (_widget == null)
            {
                _widget = GetComponent<UIWidget>();
            }
            return _widget;
        }
    }

    public bool isSelected
    {
        get { return state_selected.activeSelf; }
        // state_normal and state_selected are always set opposite to each other, so exactly one of
        // them is active after any assignment.
        set
        {
            state_selected.SetActive(value);
            state_normal.SetActive(!value);
        }
    }

    public void SelectMessage()
    {
        UIScreenProfile.runtime.SelectHistoryItem(this);
    }

    public void DeselectMessage()
    {
        UIScreenProfile.runtime.DeselectHistoryItem(this);
    }

    public void WatchBtnClicked()
    {
        // The GameObject name must be the session id written as an integer, or int.Parse throws
        // FormatException.
        int SessionId = int.Parse(name);
        UIScreenProfile.runtime.TryPlayGameHistory(SessionId);
    }
}
