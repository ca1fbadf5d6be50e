using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mobile screen stack: Show puts a screen on top, Hide and Back take it off. The screens live
/// under the same root as the manager and are all active at load, so that their Awake sets their
/// runtime fields; Start hides them and shows the loader.
/// </summary>
public class UIScreenManager : MonoBehaviour
{
    public static UIScreenManager runtime;

    public MainManager _mManager;
    public Messager _Messager;
    public GooglePlayMarket _GooglePlayMarket;
    /// <summary>Background and top bar shared by the portrait screens.</summary>
    public GameObject CommonScreen;
    /// <summary>Game prefabs in the order MainManager.GoToPage indexes them.</summary>
    public List<GameObject> PrebabGames;
    public UIScreen currentScreen;

    private readonly List<UIScreen> _stack = new List<UIScreen>();
    private readonly List<UIScreen> _screens = new List<UIScreen>();
    // Game UI hidden while a profile is shown over a game; given back when the stack empties.
    private GameObject _gameRoot;

    void Awake()
    {
        runtime = this;
        _screens.AddRange(transform.root.GetComponentsInChildren<UIScreen>(true));
        FindMainManager();
    }

    void Start()
    {
        FindMainManager();
        foreach (UIScreen screen in _screens)
        {
            if (screen != UIScreenLoader.runtime)
            {
                screen.gameObject.SetActive(false);
            }
        }
        Show(UIScreenLoader.runtime, true);
    }

    private void FindMainManager()
    {
        if (_mManager != null)
        {
            return;
        }
        GameObject go = GameObject.FindGameObjectWithTag("MainManager");
        if (go != null)
        {
            _mManager = go.GetComponent<MainManager>();
        }
    }

    public void Show(UIScreen screen, bool immediate = false)
    {
        if (screen == null)
        {
            return;
        }
        if (!_screens.Contains(screen))
        {
            _screens.Add(screen);
        }
        _stack.Remove(screen);
        _stack.Add(screen);
        currentScreen = screen;

        // The shared background goes before the screen wakes, so a screen's OnEnable can still
        // switch it off (the bonus and card screens do).
        SetOrientation(screen.isLandscape);
        if (CommonScreen != null)
        {
            CommonScreen.SetActive(!screen.isLandscape);
        }
        screen.gameObject.SetActive(true);
        screen.BeforeShow();

        foreach (UITweener tw in screen.tweens_showHide)
        {
            if (immediate)
            {
                tw.Sample(1f, true);
                tw.enabled = false;
            }
            else
            {
                tw.ResetToBeginning();
                tw.PlayForward();
            }
        }
    }

    public void Hide(UIScreen screen, bool immediate = false)
    {
        if (screen == null || (!_stack.Contains(screen) && !screen.gameObject.activeSelf))
        {
            return;
        }
        screen.BeforeHide();
        _stack.Remove(screen);
        currentScreen = _stack.Count > 0 ? _stack[_stack.Count - 1] : null;

        if (immediate || screen.tweens_showHide.Count == 0)
        {
            foreach (UITweener tw in screen.tweens_showHide)
            {
                tw.Sample(0f, true);
                tw.enabled = false;
            }
            screen.gameObject.SetActive(false);
            return;
        }
        screen.tweens_showHide.ForEach(tw => tw.PlayReverse());
        StartCoroutine(DeactivateAfterTweens(screen));
    }

    /// <summary>
    /// Hides the screen whose screenName matches, e.g. "Main" or "Profile".
    /// </summary>
    public void Hide(string screenName, bool immediate = false)
    {
        Hide(_screens.Find(a => a != null && a.screenName == screenName), immediate);
    }

    IEnumerator DeactivateAfterTweens(UIScreen screen)
    {
        while (screen.tweens_showHide.Exists(tw => tw.enabled))
        {
            yield return null;
        }
        // Shown again while the tweens ran back: it stays.
        if (!_stack.Contains(screen))
        {
            screen.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Takes the top screen off. The lobby and the loader stay: there is nothing under them.
    /// </summary>
    public void Back()
    {
        if (currentScreen == null || currentScreen == UIScreenMain.runtime || currentScreen == UIScreenLoader.runtime)
        {
            return;
        }
        Hide(currentScreen);
    }

    public void HideAll()
    {
        while (_stack.Count > 0)
        {
            Hide(_stack[_stack.Count - 1], true);
        }
    }

    /// <summary>
    /// True when no screen is shown; the game UI hidden for a profile then comes back.
    /// </summary>
    public bool CheckStackEmpty()
    {
        if (_stack.Count > 0)
        {
            return false;
        }
        IsGameRoorExist();
        return true;
    }

    public void SetGameRoot(GameObject root)
    {
        _gameRoot = root;
    }

    /// <summary>
    /// True while a game UI is registered; it is made active again.
    /// </summary>
    public bool IsGameRoorExist()
    {
        if (_gameRoot == null)
        {
            return false;
        }
        _gameRoot.SetActive(true);
        return true;
    }

    /// <summary>
    /// Back to the lobby alone, as after a game.
    /// </summary>
    public void ShowMainPage(bool immediate)
    {
        HideAll();
        Show(UIScreenMain.runtime, immediate);
    }

    public void QuitFromMenu()
    {
        Application.Quit();
    }

    /// <summary>
    /// Logged out: the session and the lobby data are cleared and the loader is shown again.
    /// </summary>
    public void StartNewAccount()
    {
        _mManager.ClearProfile();
        UIScreenMain.runtime.ClearData();
        HideAll();
        Show(UIScreenLoader.runtime, false);
    }

    public void SwitchToLandscape()
    {
        SetOrientation(true);
    }

    private void SetOrientation(bool landscape)
    {
        Screen.orientation = landscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
    }

    /// <summary>
    /// Calls back after one second, e.g. to unlock a button.
    /// </summary>
    public void Wait1Sec(Action callback)
    {
        StartCoroutine(Waiting1Sec(callback));
    }

    IEnumerator Waiting1Sec(Action callback)
    {
        yield return new WaitForSeconds(1f);
        callback();
    }
}
