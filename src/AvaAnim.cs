using UnityEngine;

/// <summary>
/// Turn timer of a web game avatar (GameGUI trAva_01..04): the fill of the "timer" child's sprite
/// runs from full to empty over the turn. GameGUI shows and hides that child; hiding it stops the
/// count. The own avatar uses the "our_timer" sprite, as the mobile table does.
/// </summary>
public class AvaAnim : MonoBehaviour
{
    Transform _trTimer;
    UISprite _sprTimer;
    float _turnTime;
    float _timeLeft;
    bool _running;

    void FindTimer()
    {
        if (_trTimer != null)
            return;
        _trTimer = transform.FindChild("timer");
        _sprTimer = _trTimer.GetComponent<UISprite>();
    }

    public void SetAsMyAva()
    {
        FindTimer();
        _sprTimer.spriteName = "our_timer";
    }

    /// <summary>
    /// Starts the count from a full timer; a call during a count starts it again.
    /// </summary>
    public void TurnOnTimer(int seconds)
    {
        FindTimer();
        _turnTime = Mathf.Max(1, seconds);
        _timeLeft = _turnTime;
        _sprTimer.fillAmount = 1f;
        _running = true;
    }

    void Update()
    {
        if (!_running)
            return;
        if (!_trTimer.gameObject.activeSelf)
        {
            _running = false;
            return;
        }
        _timeLeft -= Time.deltaTime;
        if (_timeLeft <= 0f)
        {
            _timeLeft = 0f;
            _running = false;
        }
        _sprTimer.fillAmount = _timeLeft / _turnTime;
    }
}
