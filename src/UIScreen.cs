/*
 * Base for screens: Show, Hide and Back hand the work to the shared screen manager, while Awake,
 * Start, BeforeShow and BeforeHide are empty hooks for subclasses. A screen counts as open when
 * its own game object is active, whatever its parents' state.
 */
using System.Collections.Generic;
using UnityEngine;
public abstract class UIScreen : MonoBehaviour
{
    public string screenName;
    public bool isLandscape;
    public List<UITweener> tweens_showHide;
    protected virtual void Awake()
    {

    }

    public virtual void Start()
    {

    }

    [ContextMenu("Show")]
    public virtual void Show(bool immediate = false)
    {
        UIScreenManager.runtime.Show(this, immediate);
    }

    [ContextMenu("Hide")]
    public virtual void Hide(bool immediate = false)
    {
        UIScreenManager.runtime.Hide(this, immediate);
    }

    public virtual void BeforeHide()
    {
    }
    public virtual void BeforeShow()
    {
    }

    public virtual void BackButtonClicked()
    {
        UIScreenManager.runtime.Back();
    }

    public bool IsOpen()
    {
        return gameObject.activeSelf;
    }
}
