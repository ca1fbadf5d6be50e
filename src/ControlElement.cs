/*
 * Shows a text label on a background sprite, optionally flipped vertically, and deactivates itself
 * once _timerView seconds pass, checked every frame.
 */
using UnityEngine;
using DG.Tweening;

public class ControlElement : MonoBehaviour
{
    public UISprite _back;
    public UILabel _txt;

    public float _timerView;
    float timer;

    public void Show(string text, bool bVertFlip)
    {
		_back.flip = bVertFlip ? UIBasicSprite.Flip.Vertically : UIBasicSprite.Flip.Nothing;

        _txt.text = text;

        gameObject.SetActive(true);

        // Stores an absolute deadline: if shown at time 10 with _timerView 3, Update hides it once
        // Time.time passes 13.
        timer = Time.time + _timerView;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (Time.time > timer)
            Hide();
    }
}
