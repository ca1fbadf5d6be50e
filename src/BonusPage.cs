/*
 * Shows a daily-bonus panel that slides in from the top of the screen. Start looks up the object
 * tagged MainManager and, unless its page is WebPlaying, runs a coroutine. The coroutine waits
 * until the manager has a hash, posts a bonus request with it, and on a numeric reply stores the
 * day and calls Open. Open and Cloth drive the same TweenPosition, and _bOpenClose records which
 * direction is running so that TweenPosFinish hides the panel only after a close.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class AnimItem
{
    public Vector2 savePos;
    public GameObject go;
}

public class BonusPage : MonoBehaviour {
    public static BonusPage Instance { get; private set; }

    public GameObject _bonusPage;
    public Transform trBonusDay1;
    public Transform trBonusDay2;
    public Transform trBonusDay3;
    public Transform trBonusDay4;
    public Transform trBonusDay5;

    MainManager _mManager;
    TweenPosition _tweenPos;
    bool _bOpenClose = false;
    /// <summary>
    /// A value of -1 means no bonus day has arrived yet, so Open skips SetBonus.
    /// </summary>
    int _day = -1;

    // Use this for initialization
    void Awake()
    {
        // Assigned in Awake so that other scripts can reach the instance before any Start runs.
        Instance = this;
    }
    void Start () {
        GameObject goMainManager = GameObject.FindGameObjectWithTag("MainManager");
        if (goMainManager != null)
        {
            _mManager = goMainManager.GetComponent<MainManager>();
        }
        _tweenPos = _bonusPage.GetComponent<TweenPosition>();
        // No request is made when no manager was found or the manager's page is WebPlaying.
        if (_mManager != null && _mManager._page != GlobalData.PAGES.WebPlaying)
        {
            StartCoroutine(GetBonus(1f));
        }
    }

    public void Open()
    {
        // Clearing the flag keeps TweenPosFinish from hiding the panel when the slide-in ends.
        _bOpenClose = false;
        // The panel starts one screen height up and slides down to the origin.
        _bonusPage.transform.position = new Vector3(0, Screen.height, 0);
        _tweenPos.from = new Vector3(0, Screen.height, 0);
        _tweenPos.to = new Vector3(0, 0, 0);
        _tweenPos.PlayForward();

        SoundManager.Instance.OpenWindow();
        _bonusPage.SetActive(true);
        
        if (_day != -1)
        {
            SetBonus(_day);
        }
    }

    public void Cloth()
    {
        _bOpenClose = true;
        _tweenPos.ResetToBeginning();
        // Starting from the current position lets a close begin partway through an open.
        _tweenPos.from = _bonusPage.transform.position;
        _tweenPos.to = new Vector3(0, Screen.height, 0);
        _tweenPos.PlayForward();
    }

    public void TweenPosFinish()
    {
        _tweenPos.enabled = false;
        if (_bOpenClose)
        {
            _bonusPage.SetActive(false);
            _bOpenClose = false;
            _tweenPos.ResetToBeginning();
        }
    }

    IEnumerator GetBonus(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);

        if (_mManager == null)
        {
            yield break;
        }
        // Polls every delayTime seconds and does not stop while the hash stays empty.
        while (string.IsNullOrEmpty(_mManager.GetHash()))
        {
            yield return new WaitForSeconds(delayTime);
        }

        WWWForm form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "bonus");
        form.AddField("hash", _mManager.GetHash());
        WWW www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            _mManager.AddLogs("bonus=" + www.error);
        }
        else
        {
            if (www.text != string.Empty)
            {
                // A reply that is not a number is only logged, and the panel stays closed.
                if (GlobalData.IsNumber(www.text))
                {
                    _day = int.Parse(www.text);
                    SoundManager.Instance.GetBonus();
                    Open();
                }
                else
                {
                    Debug.Log("bonus=" + www.text);
                }
            }
        }
        
        www.Dispose();
    }
    void SetBonus(int day)
    {
        // Example with day 3: days 1 and 2 turn on "Get" and keep "off" active, day 3 turns on
        // "On" and hides "off", and days 4 and 5 are left untouched.
        if (day >= 1)
        {
            trBonusDay1.FindChild(day == 1 ? "On" : "Get").gameObject.SetActive(true);
            trBonusDay1.FindChild("off").gameObject.SetActive(!(day == 1));
        }
        if (day >= 2)
        {
            trBonusDay2.FindChild(day == 2 ? "On" : "Get").gameObject.SetActive(true);
            trBonusDay2.FindChild("off").gameObject.SetActive(!(day == 2));
        }
        if (day >= 3)
        {
            trBonusDay3.FindChild(day == 3 ? "On" : "Get").gameObject.SetActive(true);
            trBonusDay3.FindChild("off").gameObject.SetActive(!(day == 3));
        }
        if (day >= 4)
        {
            trBonusDay4.FindChild(day == 4 ? "On" : "Get").gameObject.SetActive(true);
            trBonusDay4.FindChild("off").gameObject.SetActive(!(day == 4));
        }
        if (day >= 5)
        {
            trBonusDay5.FindChild(day == 5 ? "On" : "Get").gameObject.SetActive(true);
            trBonusDay5.FindChild("off").gameObject.SetActive(!(day == 5));
        }
    }
    public void InviteFriends()
    {
        // Calls the hosting page's JavaScript function of that name.
        Application.ExternalCall("u_invote");
    }
}
