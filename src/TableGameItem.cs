/*
 * A list row for a game table. Each property setter stores the value and at once rewrites its
 * label. The players label reads "current/max" and is rebuilt by either count setter. The play
 * button only logs the table number, and OnClick opens a player profile for a numeric id.
 */
using UnityEngine;

public class TableGameItem : MonoBehaviour
{
    public enum State
    {
        Free,
    }

    public UILabel lbl_tableNum;
    public UILabel lbl_state;
    public UILabel lbl_price;
    public UILabel lbl_playersCount;


    int _tableNum;
    State _state;
    int _price;
    int _playersCount;
    int _maxPlayersCount;

    public int tableNum
    {
        get { return _tableNum; }
        set
        {
            _tableNum = value;
            // A table number of 7 is shown as "#7".
            lbl_tableNum.text = "#" + _tableNum.ToString();
        }
    }

    public State state
    {
        get { return _state; }
        set
        {
            _state = value;
            switch (_state)
            {
                case State.Free:
                    // Free gets a fixed literal, and any other state value falls back to its enum
                    // name.
                    lbl_state.text = "Свободная";
                    break;

                default:
                    lbl_state.text = _state.ToString();
                    break;
            }
        }
    }

    public int price
    {
        get { return _price; }
        set
        {
            _price = value;
            lbl_price.text = _price.ToString();
        }
    }

    public int playersCount
    {
        get { return _playersCount; }
        set
        {
            _playersCount = value;
            // This label depends on two fields, so both setters rebuild it. For example, setting
            // playersCount to 3 before maxPlayersCount shows "3/0" until the max is assigned.
            lbl_playersCount.text = string.Format("{0}/{1}", _playersCount, _maxPlayersCount);
        }
    }

    public int maxPlayersCount
    {
        get { return _maxPlayersCount; }
        set
        {
            _maxPlayersCount = value;
            lbl_playersCount.text = string.Format("{0}/{1}", _playersCount, _maxPlayersCount);
        }
    }

    public void BtnPlayClicked()
    {
        Debug.Log(string.Format("TableGameItemClicked(#{0})", _tableNum));
    }

    public void OnClick(string idName)
    {
        // "-1" is rejected before parsing, and text that is not an integer fails TryParse, so
        // neither opens a profile.
        if (idName == "-1")
            return;
        int parseId;
        if (int.TryParse(idName, out parseId))
        {
            UIScreenProfile.runtime.ShowPlayerProfile(parseId);
        }
    }
}
