/*
 * Runs a guided tour over the main menu. A panel slides down from above the screen and shows a
 * welcome box. Each accepted NextStep call then advances _currState by one: it fades out the
 * previous arrow and caption, puts the previously highlighted control back under its saved parent,
 * moves the next control under _trShow with its collider off, and fades in that control's arrow
 * and caption. A single TweenPosition drives both the open and the close slide, and TweenPosFinish
 * reads _bOpenClose to decide whether to start the first step or to hide everything and return
 * whichever control the current state has borrowed. trOldParent holds only one saved parent, so
 * each step must return the current control before it borrows the next one. _canNext blocks
 * overlapping steps while a step's coroutine is waiting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialPage : MonoBehaviour {

    /// <summary>
    /// Set in Awake, so if more than one TutorialPage wakes, the last one wins. Other scripts reach
    /// the tour through Instance.
    /// </summary>
    static TutorialPage instance;

    public Transform trPanel;
    /// <summary>
    /// Taken from trPanel in Start. It is reused for both directions: OnOpen and OnClose rewrite
    /// its from and to before each play.
    /// </summary>
    TweenPosition _tweenPos;

    /// <summary>
    /// Parent that the highlighted control is moved under for the length of its step. The control
    /// then belongs to the tour's hierarchy instead of its usual one.
    /// </summary>
    public Transform _trShow;    
    /// <summary>
    /// Single slot for the original parent of whichever control is currently under _trShow. Each
    /// step overwrites it right after returning the previous control, and the close path in
    /// TweenPosFinish uses it to put back the control that matches _currState.
    /// </summary>
    Transform trOldParent;

    public UIToggle btnCheckHello;
    public UIToggle btnCheckInfo;
    /// <summary>
    /// Tour position. 0 means not started, 1 means the welcome box is up, 2 to 18 mean one control
    /// is borrowed and arrow (state - 1) is visible, and 19 means the closing message is up.
    /// nextStep matches on it exactly, so any value above 18 makes a step do nothing.
    /// </summary>
    public byte _currState = 0;
    public Transform _trInfo;
    /// <summary>
    /// Arrow k is shown only while _currState is k + 1. For example, _trArrow01 belongs to state 2
    /// (btnCards) and _trArrow17 to state 18 (btnToMain).
    /// </summary>
    public Transform _trArrow01, _trArrow02, _trArrow03, _trArrow04, _trArrow05, _trArrow06, _trArrow07, _trArrow08, _trArrow09, _trArrow10, _trArrow11, _trArrow12, _trArrow13, _trArrow14, _trArrow15, _trArrow16, _trArrow17;
    /// <summary>
    /// btnCards is borrowed in state 2 and btnTableGame in state 3. cardGames and tableGames are
    /// the two game lists that those steps switch between.
    /// </summary>
    public Transform btnCards, cardGames, btnTableGame, tableGames;
    /// <summary>
    /// Controls borrowed in states 4 through 18, in the order listed here. wMailScreenConf and
    /// wSoundMusicScreen are groups whose named child buttons get their colliders and tints changed
    /// one by one.
    /// </summary>
    public Transform upBtnShop, upBtnHelp, backAva,imgHeart, imgDelp, imgEnergy, btnShop, wMailScreenConf, wSoundMusicScreen, trAnygame, btnRandom, btnTables, btnTurnaments, btnChampionat, btnToMain;

    /// <summary>
    /// True while the panel is closed or closing. OnOpen runs only when it is true, and
    /// TweenPosFinish uses it to tell the end of a close slide from the end of an open slide.
    /// </summary>
    bool _bOpenClose = true;

    /// <summary>
    /// Step gate. A running step sets it false and sets it back to true after its last wait, so
    /// NextStep clicks that arrive mid-transition are dropped instead of starting a second
    /// coroutine on the same state.
    /// </summary>
    bool _canNext = true;

    /// <summary>
    /// Returns null until some TutorialPage has run Awake.
    /// </summary>
    public static TutorialPage Instance {
        get {
            return instance;
        }
    }

    void Awake() {
        instance = this;
    }

    /// <summary>
    /// Every arrow starts hidden. An arrow only appears when its step fades it in, and the close
    /// path hides all of them again.
    /// </summary>
    void Start () {
        _tweenPos = trPanel.GetComponent<TweenPosition>();
        _trArrow01.gameObject.SetActive(false);
        _trArrow02.gameObject.SetActive(false);
        _trArrow03.gameObject.SetActive(false);
        _trArrow04.gameObject.SetActive(false);
        _trArrow05.gameObject.SetActive(false);
        _trArrow06.gameObject.SetActive(false);
        _trArrow07.gameObject.SetActive(false);
        _trArrow08.gameObject.SetActive(false);
        _trArrow09.gameObject.SetActive(false);
        _trArrow10.gameObject.SetActive(false);
        _trArrow11.gameObject.SetActive(false);
        _trArrow12.gameObject.SetActive(false);
        _trArrow13.gameObject.SetActive(false);
        _trArrow14.gameObject.SetActive(false);
        _trArrow15.gameObject.SetActive(false);
        _trArrow16.gameObject.SetActive(false);
        _trArrow17.gameObject.SetActive(false);
    }

    /// <summary>
    /// Begins the slide-in and resets the tour to state 0 with the welcome box showing. The tour
    /// itself starts when the slide ends and TweenPosFinish runs with _bOpenClose false.
    /// </summary>
    public void OnOpen() {
        // Ignores a second open while the panel is open or opening, so the tour state is not reset
        // under a running tour.
        if (!_bOpenClose) return;
        _bOpenClose = false;
        // Starts one screen height above the origin; on a 768-pixel-high screen the tween runs
        // from (0, 768, 0) to (0, 0, 0).
        _tweenPos.from = new Vector3(0f, Screen.height, 0f);
        _tweenPos.to = new Vector3(0f, 0f, 0f);
        _tweenPos.PlayForward();

        // Syncs both "don't show" toggles with the stored setting every time the panel opens.
        ReadCheckHello();
        _currState = 0;
        _canNext = true;
        trPanel.FindChild("panelHello").gameObject.SetActive(true);

        trPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Slides the panel back up. The real cleanup happens in TweenPosFinish, which sees _bOpenClose
    /// true when this tween ends.
    /// </summary>
    public void OnClose() {
        _bOpenClose = true;
        // Rewinds the tween before new endpoints are set, so PlayForward runs the close slide from
        // its start and not from the end of the open slide.
        _tweenPos.ResetToBeginning();
        // Starts from where the panel is now, so a close during the open slide continues from the
        // current spot instead of jumping.
        _tweenPos.from = trPanel.position;
        _tweenPos.to = new Vector3(0f, Screen.height, 0f);
        _tweenPos.PlayForward();
    }
        
    /// <summary>
    /// Runs at the end of either slide. On a close it hides the panel, the caption and all arrows,
    /// returns the borrowed control and restores the welcome texts. On an open it runs nextStep
    /// once, which moves state 0 to 1, so the first NextStep from the player fades out the welcome
    /// box.
    /// </summary>
    public void TweenPosFinish() {
        _tweenPos.enabled = false;
        // True means this was the close slide, because OnClose sets the flag and OnOpen clears it.
        if (_bOpenClose) {
            trPanel.gameObject.SetActive(false);
            _tweenPos.ResetToBeginning();
            // Resets the welcome box alpha in case a fade left it partly transparent, so the next
            // open shows it at full opacity.
            trPanel.FindChild("panelHello").GetComponent<UIWidget>().alpha = 1;
            trPanel.FindChild("panelHello").gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            _trArrow01.gameObject.SetActive(false);
            _trArrow02.gameObject.SetActive(false);
            _trArrow03.gameObject.SetActive(false);
            _trArrow04.gameObject.SetActive(false);
            _trArrow05.gameObject.SetActive(false);
            _trArrow06.gameObject.SetActive(false);
            _trArrow07.gameObject.SetActive(false);
            _trArrow08.gameObject.SetActive(false);
            _trArrow09.gameObject.SetActive(false);
            _trArrow10.gameObject.SetActive(false);
            _trArrow11.gameObject.SetActive(false);
            _trArrow12.gameObject.SetActive(false);
            _trArrow13.gameObject.SetActive(false);
            _trArrow14.gameObject.SetActive(false);
            _trArrow15.gameObject.SetActive(false);
            _trArrow16.gameObject.SetActive(false);
            _trArrow17.gameObject.SetActive(false);

            // Runs on every close, so a tour closed after state 13 has switched to a game screen
            // still returns to the games list.
            MainMenuPage.Instance.ShowGamesList();

            //восстановить возможные изменения
            if (_currState == 2) {
                btnCards.gameObject.SetActive(false);
                btnCards.parent = trOldParent;
                btnCards.GetComponent<BoxCollider>().enabled = true;
                btnCards.gameObject.SetActive(true);
            } else if (_currState == 3) {
                btnTableGame.gameObject.SetActive(false);
                btnTableGame.parent = trOldParent;
                btnTableGame.GetComponent<BoxCollider>().enabled = true;
                btnTableGame.gameObject.SetActive(true);
            } else if (_currState == 4) {
                upBtnShop.gameObject.SetActive(false);
                upBtnShop.parent = trOldParent;
                upBtnShop.GetComponent<BoxCollider>().enabled = true;
                upBtnShop.GetComponent<UISprite>().color = Color.white;
                upBtnShop.gameObject.SetActive(true);
            } else if (_currState == 5) {
                upBtnHelp.gameObject.SetActive(false);
                upBtnHelp.parent = trOldParent;
                upBtnHelp.GetComponent<BoxCollider>().enabled = true;
                upBtnHelp.gameObject.SetActive(true);
                upBtnHelp.GetComponent<UISprite>().color = Color.white;
            } else if (_currState == 6) {
                backAva.gameObject.SetActive(false);
                backAva.parent = trOldParent;
                backAva.GetComponent<BoxCollider>().enabled = true;
                backAva.gameObject.SetActive(true);
                backAva.GetComponent<UISprite>().color = Color.white;
            } else if (_currState == 7) {
                imgHeart.gameObject.SetActive(false);
                imgHeart.parent = trOldParent;
                // imgHeart, imgDelp and imgEnergy have their colliders left untouched by their
                // steps, so only the parent and tint are restored here.
                imgHeart.gameObject.SetActive(true);
                imgHeart.GetComponent<UISprite>().color = Color.white;
            } else if (_currState == 8) {
                imgDelp.gameObject.SetActive(false);
                imgDelp.parent = trOldParent;
                imgDelp.gameObject.SetActive(true);
                imgDelp.GetComponent<UISprite>().color = Color.white;
            } else if (_currState == 9) {
                imgEnergy.gameObject.SetActive(false);
                imgEnergy.parent = trOldParent;
                imgEnergy.gameObject.SetActive(true);
                imgEnergy.GetComponent<UISprite>().color = Color.white;
            } else if (_currState == 10) {
                btnShop.gameObject.SetActive(false);
                btnShop.parent = trOldParent;
                btnShop.GetComponent<BoxCollider>().enabled = true;
                btnShop.gameObject.SetActive(true);
                btnShop.GetComponent<UISprite>().color = Color.white;
            } else if (_currState == 11) {
                wMailScreenConf.gameObject.SetActive(false);
                wMailScreenConf.parent = trOldParent;
                // For the grouped widgets the colliders are on the named children, so each child
                // is re-enabled by name.
                wMailScreenConf.transform.FindChild("btnScreenShort").GetComponent<BoxCollider>().enabled = true;
                wMailScreenConf.transform.FindChild("btnMail").GetComponent<BoxCollider>().enabled = true;
                wMailScreenConf.transform.FindChild("btnConfig").GetComponent<BoxCollider>().enabled = true;
                wMailScreenConf.gameObject.SetActive(true);
            } else if (_currState == 12) {
                wSoundMusicScreen.gameObject.SetActive(false);
                wSoundMusicScreen.parent = trOldParent;
                wSoundMusicScreen.transform.FindChild("btnSound").GetComponent<BoxCollider>().enabled = true;
                wSoundMusicScreen.transform.FindChild("btnMusic").GetComponent<BoxCollider>().enabled = true;
                wSoundMusicScreen.transform.FindChild("btnResize").GetComponent<BoxCollider>().enabled = true;
                wSoundMusicScreen.gameObject.SetActive(true);
            } else if (_currState == 13) {
                trAnygame.gameObject.SetActive(false);
                trAnygame.parent = trOldParent;
                trAnygame.gameObject.SetActive(true);
                trAnygame.GetComponent<BoxCollider>().enabled = true;
                trAnygame.GetComponent<UISprite>().color = Color.white;
            } else if (_currState == 14) {
                btnRandom.gameObject.SetActive(false);
                btnRandom.parent = trOldParent;
                btnRandom.gameObject.SetActive(true);
                btnRandom.GetComponent<BoxCollider>().enabled = true;
                btnRandom.GetComponent<UISprite>().color = Color.white;
            } else if (_currState == 15) {
                btnTables.gameObject.SetActive(false);
                btnTables.parent = trOldParent;
                btnTables.gameObject.SetActive(true);
                btnTables.GetComponent<BoxCollider>().enabled = true;
                btnTables.GetComponent<UISprite>().color = Color.white;
            } else if (_currState == 16) {
                btnTurnaments.gameObject.SetActive(false);
                btnTurnaments.parent = trOldParent;
                btnTurnaments.gameObject.SetActive(true);
                btnTurnaments.GetComponent<BoxCollider>().enabled = true;
                btnTurnaments.GetComponent<UISprite>().color = Color.white;
            } else if (_currState == 17) {
                btnChampionat.gameObject.SetActive(false);
                btnChampionat.parent = trOldParent;
                btnChampionat.gameObject.SetActive(true);
                btnChampionat.GetComponent<BoxCollider>().enabled = true;
                btnChampionat.GetComponent<UISprite>().color = Color.white;
            } else if (_currState == 18) {
                btnToMain.gameObject.SetActive(false);
                btnToMain.parent = trOldParent;
                btnToMain.gameObject.SetActive(true);
                btnToMain.GetComponent<BoxCollider>().enabled = true;
                btnToMain.GetComponent<UISprite>().color = Color.white;
            }

            // State 18 replaced the welcome texts with the closing message and swapped the
            // buttons. They are put back here so the next OnOpen starts with the welcome box
            // again.
            trPanel.FindChild("panelHello").FindChild("txtTitle").GetComponent<UILabel>().text = "Добро пожаловать";
            trPanel.FindChild("panelHello").FindChild("txt").GetComponent<UILabel>().text = "Приветствуем Вас в игровом клубе Карточных и Настольных игр. Это ваш первый запуск и мы будем рады рассказать и показать Вам, как и что у нас тут устроено. Благодарим за проявленный интерес и желаем Вам приятной игры!";
            trPanel.FindChild("panelHello").FindChild("btnNext").gameObject.SetActive(true);
            trPanel.FindChild("panelHello").FindChild("btnClose").gameObject.SetActive(false);
            // Undoes the downward shifts of states 12 and 13. From this position the caption goes
            // to y 36 after state 12 and to y -64 after state 13.
            _trInfo.localPosition = new Vector3(-1f, 76f, 0f);
            trPanel.FindChild("panelHello").localPosition = new Vector3(-8f, 50f, 0f);

        }
        else {
            // Open slide finished, so start the tour. At _currState 0 this only shows the welcome
            // box and moves to state 1, and it bypasses the _canNext check.
            StartCoroutine(nextStep());
        }
    }    

    /// <summary>
    /// Lowers alpha by speed, then waits delay seconds, until alpha is no longer positive. With
    /// 0.05 and 0.1 that is about ten steps, roughly 0.5 s. With 0.03 and 0.25 it is exactly four
    /// steps (1, 0.75, 0.5, 0.25, 0), about 0.12 s. It runs on this component, not on the widget's
    /// object.
    /// </summary>
    IEnumerator fadeToZero(UIWidget widget, float delay, float speed) {
        while (widget.alpha > 0) {
            widget.alpha -= speed;
            yield return new WaitForSeconds(delay);
            Debug.Log("fadeToZero");
        }
        // Pins alpha at exactly 0 whatever the last subtraction left, for example a value slightly
        // below 0.
        widget.alpha = 0f;
        yield return null;
    }

    /// <summary>
    /// Raises alpha by 0.1 every 0.05 s until it reaches 1, so a fade from 0 takes about ten steps,
    /// roughly 0.5 s. Alpha is then pinned to exactly 1.
    /// </summary>
    IEnumerator fadeToOne(UIWidget widget) {
        while (widget.alpha < 1) {            
            widget.alpha += 0.1f;
            yield return new WaitForSeconds(0.05f);
            Debug.Log("fadeToOne");
        }
        widget.alpha = 1f;
        yield return null;
    }

    /// <summary>
    /// Checked means 1 and unchecked means 0 for SettingPage.SetHelp. Both toggles are set to the
    /// same value so the welcome box and the caption always show the same choice.
    /// </summary>
    public void DontShowTipsOnPanelInfo(bool value) {
        btnCheckInfo.value = value;
        btnCheckHello.value = value;
        SettingPage.Instance.SetHelp((byte)(value ? 1 : 0));
    }    

    /// <summary>
    /// Same body as DontShowTipsOnPanelInfo with the two toggle writes swapped. Either toggle
    /// drives both toggles and the stored setting.
    /// </summary>
    public void DontShowTipsOnPanelHello(bool value) {
        btnCheckHello.value = value;
        btnCheckInfo.value = value;
        SettingPage.Instance.SetHelp((byte)(value ? 1 : 0));
    }

    /// <summary>
    /// Public entry for advancing the tour. It is ignored while a step is still running because
    /// _canNext is false.
    /// </summary>
    public void NextStep() {
        if (_canNext) {
            StartCoroutine(nextStep());
        }
    }

    /// <summary>
    /// One branch per state. Each branch from 2 to 17 first returns the control borrowed for the
    /// current state, fades out its arrow and caption, and waits 0.2 s. It then borrows the next
    /// control, increments _currState and fades in the next arrow and caption.
    /// </summary>
    IEnumerator nextStep() {
        // Only advances to state 1. TweenPosFinish calls this right after the open slide, so by
        // the time the player clicks Next the tour is at state 1.
        if (_currState == 0) {            
            trPanel.FindChild("panelHello").gameObject.SetActive(true);
            _currState++;
        }
        else if (_currState == 1) {
            _canNext = false;
            // Only 0.2 s of the fade runs before the box is forced back to alpha 1 and hidden. At
            // 0.1 per 0.05 s that is about four steps, so the box is near 0.6 alpha when it
            // disappears.
            StartCoroutine(fadeToZero(trPanel.FindChild("panelHello").GetComponent<UIWidget>(),0.050f,0.1f));
            yield return new WaitForSeconds(0.2f);
            // Alpha goes back to 1 before the box is deactivated, so the box is opaque the next
            // time it is shown.
            trPanel.FindChild("panelHello").GetComponent<UIWidget>().alpha = 1;
            trPanel.FindChild("panelHello").gameObject.SetActive(false);
            yield return new WaitForSeconds(0.2f);
            // Alpha is set to 0 before the arrow is activated and fadeToOne starts, so the arrow
            // never appears at full opacity for a frame.
            _trArrow01.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow01.GetComponent<UIWidget>()));
            _trArrow01.gameObject.SetActive(true);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Это раздел с Карточными играми"; 
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);           
            //смена родителя
            btnCards.gameObject.SetActive(false);
            // Saves the original parent before the move. The state 2 branch and the close path
            // both depend on this slot.
            trOldParent = btnCards.parent;
            btnCards.parent = _trShow;
            // With the collider off, the highlighted button cannot be clicked during the tour.
            btnCards.GetComponent<BoxCollider>().enabled = false;
            // The object is switched off before the parent change and back on after it, so its
            // widgets are re-enabled under the new parent. Every borrow and return below follows
            // the same pattern.
            btnCards.gameObject.SetActive(true);
            cardGames.gameObject.SetActive(true);
            cardGames.gameObject.SetActive(false);
            // The table games button and its list are also made active here, so both sections are
            // visible when the card section is highlighted.
            btnTableGame.gameObject.SetActive(true);
            tableGames.gameObject.SetActive(true);

            _currState++;
            // Unlike the later steps, this branch reopens the gate at once, with no trailing wait.
            _canNext = true;
        }
        else if (_currState == 2) {
            // State 2: return btnCards, then borrow btnTableGame with arrow 2.
            _canNext = false;
            //восстановить родителя
            btnCards.gameObject.SetActive(false);
            btnCards.parent = trOldParent;
            btnCards.GetComponent<BoxCollider>().enabled = true;
            btnCards.gameObject.SetActive(true);
            StartCoroutine(fadeToZero(_trArrow01.GetComponent<UIWidget>(), 0.05f, 0.1f));
            // The caption fades faster than the arrow: four steps of 0.25 take about 0.12 s, so
            // the caption is already at 0 when the 0.2 s wait ends.
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            // The arrow is forced back to alpha 1 and hidden after the wait, whatever its fade has
            // reached by then.
            _trArrow01.GetComponent<UIWidget>().alpha = 1f;
            _trArrow01.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);            
            //смена родителя                  
            btnTableGame.gameObject.SetActive(false);
            trOldParent = btnTableGame.parent;
            btnTableGame.parent = _trShow;
            btnTableGame.GetComponent<BoxCollider>().enabled = false;
            btnTableGame.gameObject.SetActive(true);
            // Switches the visible list from card games to table games to match the new highlight.
            cardGames.gameObject.SetActive(false);
            tableGames.gameObject.SetActive(true);
            _currState++;
            _trArrow02.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow02.GetComponent<UIWidget>()));
            _trArrow02.gameObject.SetActive(true);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Это раздел с Настольные играми";
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true); 
            // The trailing wait lets the new fades get about four steps in (alpha near 0.4) before
            // another NextStep is accepted.
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 3) {
            // State 3: return btnTableGame, then borrow upBtnShop with arrow 3.
            _canNext = false;
            //восстановить родителя
            btnTableGame.gameObject.SetActive(false);
            btnTableGame.parent = trOldParent;
            btnTableGame.GetComponent<BoxCollider>().enabled = true;
            btnTableGame.gameObject.SetActive(true);
            StartCoroutine(fadeToZero(_trArrow02.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow02.GetComponent<UIWidget>().alpha = 1f;
            _trArrow02.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            //смена родителя
            upBtnShop.gameObject.SetActive(false);
            trOldParent = upBtnShop.parent;
            upBtnShop.parent = _trShow;
            upBtnShop.GetComponent<BoxCollider>().enabled = false;            
            upBtnShop.gameObject.SetActive(true);
            // Resets the sprite tint to white, clearing any tint the button had when it was moved.
            upBtnShop.GetComponent<UISprite>().color = Color.white;
            _currState++;
            _trArrow03.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow03.GetComponent<UIWidget>()));
            _trArrow03.gameObject.SetActive(true);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Тут Вы можете приобрести Фишки, Золотые монеты и аккаунт PRO " +
                "Аккаунт PRO дает возможность играть сколько угодно в игры!  У Вас открывает доступ ко всем турнирам на период действия аккаунта Pro!";
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 4) {
            // State 4: return upBtnShop, then borrow upBtnHelp with arrow 4.
            _canNext = false;
            //восстановить родителя
            upBtnShop.gameObject.SetActive(false);
            upBtnShop.parent = trOldParent;
            upBtnShop.GetComponent<BoxCollider>().enabled = true;
            upBtnShop.GetComponent<UISprite>().color = Color.white;
            upBtnShop.gameObject.SetActive(true);
            StartCoroutine(fadeToZero(_trArrow03.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow03.GetComponent<UIWidget>().alpha = 1f;
            _trArrow03.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            //смена родителя
            upBtnHelp.gameObject.SetActive(false);
            trOldParent = upBtnHelp.parent;
            upBtnHelp.parent = _trShow;
            upBtnHelp.GetComponent<BoxCollider>().enabled = false;
            upBtnHelp.gameObject.SetActive(true);
            upBtnHelp.GetComponent<UISprite>().color = Color.white;
            _currState++;
            _trArrow04.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow04.GetComponent<UIWidget>()));
            _trArrow04.gameObject.SetActive(true);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Тут Вы можете ознакомиться с правилами игр, узнать о правилах клуба и подписаться в нашу группу.";
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 5) {
            // State 5: return upBtnHelp, then borrow backAva with arrow 5.
            _canNext = false;
            //восстановить родителя
            upBtnHelp.gameObject.SetActive(false);
            upBtnHelp.parent = trOldParent;
            upBtnHelp.GetComponent<BoxCollider>().enabled = true;
            upBtnHelp.GetComponent<UISprite>().color = Color.white;
            upBtnHelp.gameObject.SetActive(true);
            StartCoroutine(fadeToZero(_trArrow04.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow04.GetComponent<UIWidget>().alpha = 1f;
            _trArrow04.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            //смена родителя
            backAva.gameObject.SetActive(false);
            trOldParent = backAva.parent;
            backAva.parent = _trShow;
            backAva.GetComponent<BoxCollider>().enabled = false;
            backAva.gameObject.SetActive(true);
            backAva.GetComponent<UISprite>().color = Color.white;
            _currState++;
            _trArrow05.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow05.GetComponent<UIWidget>()));
            _trArrow05.gameObject.SetActive(true);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Кликнув на аватар Вы перейдете на профиль игрока, можете ознакомиться с его статистикой, " +
                "добавить в приятели, написать ему сообщение и увидеть его достижения с историей в конкретных играх.";
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 6) {
            // State 6: return backAva, then borrow imgHeart with arrow 6.
            _canNext = false;
            //восстановить родителя
            backAva.gameObject.SetActive(false);
            backAva.parent = trOldParent;
            backAva.GetComponent<BoxCollider>().enabled = true;
            backAva.gameObject.SetActive(true);
            backAva.GetComponent<UISprite>().color = Color.white;
            StartCoroutine(fadeToZero(_trArrow05.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow05.GetComponent<UIWidget>().alpha = 1f;
            _trArrow05.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            //смена родителя
            imgHeart.gameObject.SetActive(false);
            trOldParent = imgHeart.parent;
            imgHeart.parent = _trShow;
            // Only the parent and tint change for imgHeart; its collider is not touched, and the
            // state 7 return matches that.
            imgHeart.gameObject.SetActive(true);
            imgHeart.GetComponent<UISprite>().color = Color.white;
            _currState++;
            _trArrow06.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow06.GetComponent<UIWidget>()));
            _trArrow06.gameObject.SetActive(true);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Лайки - это признания в игровом клубе. Чем больше у Вас лайков, тем Вы авторитетнее ;)";
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 7) {
            // State 7: return imgHeart, then borrow imgDelp with arrow 7.
            _canNext = false;
            //восстановить родителя
            imgHeart.gameObject.SetActive(false);
            imgHeart.parent = trOldParent;
            imgHeart.gameObject.SetActive(true);
            imgHeart.GetComponent<UISprite>().color = Color.white;
            StartCoroutine(fadeToZero(_trArrow06.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow06.GetComponent<UIWidget>().alpha = 1f;
            _trArrow06.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            //смена родителя
            imgDelp.gameObject.SetActive(false);
            trOldParent = imgDelp.parent;
            imgDelp.parent = _trShow;
            imgDelp.gameObject.SetActive(true);
            imgDelp.GetComponent<UISprite>().color = Color.white;
            _currState++;
            _trArrow07.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow07.GetComponent<UIWidget>()));
            _trArrow07.gameObject.SetActive(true);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Игровая валюта дает возможность Вам покупать фишки и PRO аккаунт, а так же делать взносы для премиальных турниров.";
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 8) {
            // State 8: return imgDelp, then borrow imgEnergy with arrow 8.
            _canNext = false;
            //восстановить родителя
            imgDelp.gameObject.SetActive(false);
            imgDelp.parent = trOldParent;
            imgDelp.gameObject.SetActive(true);
            imgDelp.GetComponent<UISprite>().color = Color.white;
            StartCoroutine(fadeToZero(_trArrow07.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow07.GetComponent<UIWidget>().alpha = 1f;
            _trArrow07.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            //смена родителя
            imgEnergy.gameObject.SetActive(false);
            trOldParent = imgEnergy.parent;
            imgEnergy.parent = _trShow;
            imgEnergy.gameObject.SetActive(true);
            imgEnergy.GetComponent<UISprite>().color = Color.white;
            _currState++;
            _trArrow08.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow08.GetComponent<UIWidget>()));
            _trArrow08.gameObject.SetActive(true);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Фишки, используются для ставок в игре. Можно получить за победу над игроком или в магазине.";
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 9) {
            // State 9: return imgEnergy, then borrow btnShop with arrow 9.
            _canNext = false;
            //восстановить родителя
            imgEnergy.gameObject.SetActive(false);
            imgEnergy.parent = trOldParent;
            imgEnergy.gameObject.SetActive(true);
            imgEnergy.GetComponent<UISprite>().color = Color.white;
            StartCoroutine(fadeToZero(_trArrow08.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow08.GetComponent<UIWidget>().alpha = 1f;
            _trArrow08.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            //смена родителя
            btnShop.gameObject.SetActive(false);
            trOldParent = btnShop.parent;
            btnShop.parent = _trShow;
            btnShop.GetComponent<BoxCollider>().enabled = false;
            btnShop.gameObject.SetActive(true);
            btnShop.GetComponent<UISprite>().color = Color.white;
            _currState++;
            _trArrow09.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow09.GetComponent<UIWidget>()));
            _trArrow09.gameObject.SetActive(true);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Тут Вы можете приобрести Фишки, Золотые монеты и аккаунт PRO " +
                "Аккаунт PRO дает возможность играть сколько угодно в игры!  У Вас открывает доступ ко всем турнирам на период действия аккаунта Pro!";
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 10) {
            // State 10: return btnShop, then borrow the wMailScreenConf group with arrow 10.
            _canNext = false;
            //восстановить родителя
            btnShop.gameObject.SetActive(false);
            btnShop.parent = trOldParent;
            btnShop.gameObject.SetActive(true);
            btnShop.GetComponent<BoxCollider>().enabled = true;
            btnShop.GetComponent<UISprite>().color = Color.white;
            StartCoroutine(fadeToZero(_trArrow09.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow09.GetComponent<UIWidget>().alpha = 1f;
            _trArrow09.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            //смена родителя
            wMailScreenConf.gameObject.SetActive(false);
            trOldParent = wMailScreenConf.parent;
            wMailScreenConf.parent = _trShow;
            // The group is moved as a whole, but its three named children have their colliders
            // turned off one by one. The state 11 branch and the close path re-enable the same
            // three by name.
            wMailScreenConf.transform.FindChild("btnScreenShort").GetComponent<BoxCollider>().enabled = false;
            wMailScreenConf.transform.FindChild("btnMail").GetComponent<BoxCollider>().enabled = false;
            wMailScreenConf.transform.FindChild("btnConfig").GetComponent<BoxCollider>().enabled = false;
            wMailScreenConf.gameObject.SetActive(true);
            // Tints are reset after reactivation, on the children rather than on the group.
            wMailScreenConf.transform.FindChild("btnScreenShort").GetComponent<UISprite>().color = Color.white;
            wMailScreenConf.transform.FindChild("btnMail").GetComponent<UISprite>().color = Color.white;
            wMailScreenConf.transform.FindChild("btnConfig").GetComponent<UISprite>().color = Color.white;
            _currState++;
            _trArrow10.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow10.GetComponent<UIWidget>()));
            _trArrow10.gameObject.SetActive(true);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Раздел: почты, снимок экрана, настройки";
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 11) {
            // State 11: return wMailScreenConf, then borrow the wSoundMusicScreen group with arrow
            // 11.
            _canNext = false;
            //восстановить родителя
            wMailScreenConf.gameObject.SetActive(false);
            wMailScreenConf.parent = trOldParent;
            wMailScreenConf.transform.FindChild("btnScreenShort").GetComponent<BoxCollider>().enabled = true;
            wMailScreenConf.transform.FindChild("btnMail").GetComponent<BoxCollider>().enabled = true;
            wMailScreenConf.transform.FindChild("btnConfig").GetComponent<BoxCollider>().enabled = true;
            wMailScreenConf.gameObject.SetActive(true);
            StartCoroutine(fadeToZero(_trArrow10.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow10.GetComponent<UIWidget>().alpha = 1f;
            _trArrow10.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            //смена родителя
            wSoundMusicScreen.gameObject.SetActive(false);
            trOldParent = wSoundMusicScreen.parent;
            wSoundMusicScreen.parent = _trShow;
            // Same per-child collider pattern as the mail group, with the children named btnSound,
            // btnMusic and btnResize.
            wSoundMusicScreen.transform.FindChild("btnSound").GetComponent<BoxCollider>().enabled = false;
            wSoundMusicScreen.transform.FindChild("btnMusic").GetComponent<BoxCollider>().enabled = false;
            wSoundMusicScreen.transform.FindChild("btnResize").GetComponent<BoxCollider>().enabled = false;
            wSoundMusicScreen.gameObject.SetActive(true);
            wSoundMusicScreen.transform.FindChild("btnSound").GetComponent<UISprite>().color = Color.white;
            wSoundMusicScreen.transform.FindChild("btnMusic").GetComponent<UISprite>().color = Color.white;
            wSoundMusicScreen.transform.FindChild("btnResize").GetComponent<UISprite>().color = Color.white;

            _currState++;
            _trArrow11.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow11.GetComponent<UIWidget>()));
            _trArrow11.gameObject.SetActive(true);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Раздел: мелодия, звук, полный экран";
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 12) {
            // State 12: return wSoundMusicScreen, then borrow trAnygame with arrow 12.
            _canNext = false;
            //восстановить родителя
            wSoundMusicScreen.gameObject.SetActive(false);
            wSoundMusicScreen.parent = trOldParent;
            wSoundMusicScreen.transform.FindChild("btnSound").GetComponent<BoxCollider>().enabled = true;
            wSoundMusicScreen.transform.FindChild("btnMusic").GetComponent<BoxCollider>().enabled = true;
            wSoundMusicScreen.transform.FindChild("btnResize").GetComponent<BoxCollider>().enabled = true;
            wSoundMusicScreen.gameObject.SetActive(true);
            StartCoroutine(fadeToZero(_trArrow11.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow11.GetComponent<UIWidget>().alpha = 1f;
            _trArrow11.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            //смена родителя
            trAnygame.gameObject.SetActive(false);
            trOldParent = trAnygame.parent;
            trAnygame.parent = _trShow;            
            trAnygame.gameObject.SetActive(true);
            trAnygame.GetComponent<BoxCollider>().enabled = false;
            trAnygame.GetComponent<UISprite>().color = Color.white;
            _currState++;
            _trArrow12.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow12.GetComponent<UIWidget>()));
            _trArrow12.gameObject.SetActive(true);
            // Moves the caption 40 units down from wherever it is now. The shift accumulates with
            // the one in state 13 and is undone only by the close path.
            _trInfo.localPosition = new Vector3(_trInfo.localPosition.x, _trInfo.localPosition.y - 40f, 0f);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Давайте, перейдём в раздел игры? Кликнув на инонку игры"; 
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 13)
        {
            // State 13: return trAnygame, switch the menu to a game screen, then borrow btnRandom
            // with arrow 13.
            _canNext = false;          
            //восстановить родителя
            trAnygame.gameObject.SetActive(false);
            trAnygame.parent = trOldParent;
            trAnygame.gameObject.SetActive(true);
            trAnygame.GetComponent<BoxCollider>().enabled = true;
            trAnygame.GetComponent<UISprite>().color = Color.white;
            StartCoroutine(fadeToZero(_trArrow12.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow12.GetComponent<UIWidget>().alpha = 1f;
            _trArrow12.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            // Hides the tour's backdrop sprite while the menu changes screens and waits 0.4 s
            // before showing it again.
            trPanel.FindChild("back").GetComponent<UISprite>().enabled = false;
            yield return new WaitForSeconds(0.2f);
            // Opens a game screen with the argument "1", so the controls borrowed in states 14 to
            // 18 are the ones on that screen.
            MainMenuPage.Instance.OnClickGame("1");
            yield return new WaitForSeconds(0.4f);
            trPanel.FindChild("back").GetComponent<UISprite>().enabled = true;
            //смена родителя
            btnRandom.gameObject.SetActive(false);
            trOldParent = btnRandom.parent;
            btnRandom.parent = _trShow;
            btnRandom.gameObject.SetActive(true);
            btnRandom.GetComponent<BoxCollider>().enabled = false;
            btnRandom.GetComponent<UISprite>().color = Color.white;
            _currState++;
            _trArrow13.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow13.GetComponent<UIWidget>()));
            _trArrow13.gameObject.SetActive(true);
            // A further 100-unit drop, for 140 in total since state 12. From y 76 the caption ends
            // at -64.
            _trInfo.localPosition = new Vector3(_trInfo.localPosition.x, _trInfo.localPosition.y - 100f, 0f);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Случайная - играть быструю игру со случайным противником ";
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 14) {
            // State 14: return btnRandom, then borrow btnTables with arrow 14.
            _canNext = false;
            //восстановить родителя
            btnRandom.gameObject.SetActive(false);
            btnRandom.parent = trOldParent;
            btnRandom.gameObject.SetActive(true);
            btnRandom.GetComponent<BoxCollider>().enabled = true;
            btnRandom.GetComponent<UISprite>().color = Color.white;
            StartCoroutine(fadeToZero(_trArrow13.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow13.GetComponent<UIWidget>().alpha = 1f;
            _trArrow13.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            //смена родителя
            btnTables.gameObject.SetActive(false);
            trOldParent = btnTables.parent;
            btnTables.parent = _trShow;
            btnTables.gameObject.SetActive(true);
            btnTables.GetComponent<BoxCollider>().enabled = false;
            btnTables.GetComponent<UISprite>().color = Color.white;
            _currState++;
            _trArrow14.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow14.GetComponent<UIWidget>()));
            _trArrow14.gameObject.SetActive(true);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Столы - здесь можно посмотреть любую игру, создать свой новый стол или присоединиться к уже созданной игре.";
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 15) {
            // State 15: return btnTables, then borrow btnTurnaments with arrow 15.
            _canNext = false;
            //восстановить родителя
            btnTables.gameObject.SetActive(false);
            btnTables.parent = trOldParent;
            btnTables.gameObject.SetActive(true);
            btnTables.GetComponent<BoxCollider>().enabled = true;
            btnTables.GetComponent<UISprite>().color = Color.white;
            StartCoroutine(fadeToZero(_trArrow14.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow14.GetComponent<UIWidget>().alpha = 1f;
            _trArrow14.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            //смена родителя
            btnTurnaments.gameObject.SetActive(false);
            trOldParent = btnTurnaments.parent;
            btnTurnaments.parent = _trShow;
            btnTurnaments.gameObject.SetActive(true);
            btnTurnaments.GetComponent<BoxCollider>().enabled = false;
            btnTurnaments.GetComponent<UISprite>().color = Color.white;
            _currState++;
            _trArrow15.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow15.GetComponent<UIWidget>()));
            _trArrow15.gameObject.SetActive(true);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Турниры - раздел, где можно принять участие в турнире по конкретной игре";
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 16) {
            // State 16: return btnTurnaments, then borrow btnChampionat with arrow 16.
            _canNext = false;
            //восстановить родителя
            btnTurnaments.gameObject.SetActive(false);
            btnTurnaments.parent = trOldParent;
            btnTurnaments.gameObject.SetActive(true);
            btnTurnaments.GetComponent<BoxCollider>().enabled = true;
            btnTurnaments.GetComponent<UISprite>().color = Color.white;
            StartCoroutine(fadeToZero(_trArrow15.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow15.GetComponent<UIWidget>().alpha = 1f;
            _trArrow15.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            //смена родителя
            btnChampionat.gameObject.SetActive(false);
            trOldParent = btnChampionat.parent;
            btnChampionat.parent = _trShow;
            btnChampionat.gameObject.SetActive(true);
            btnChampionat.GetComponent<BoxCollider>().enabled = false;
            btnChampionat.GetComponent<UISprite>().color = Color.white;
            _currState++;
            _trArrow16.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow16.GetComponent<UIWidget>()));
            _trArrow16.gameObject.SetActive(true);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Чемпионат - находится в разработке";
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 17) {
            // State 17: return btnChampionat, then borrow btnToMain with arrow 17.
            _canNext = false;
            //восстановить родителя
            btnChampionat.gameObject.SetActive(false);
            btnChampionat.parent = trOldParent;
            btnChampionat.gameObject.SetActive(true);
            btnChampionat.GetComponent<BoxCollider>().enabled = true;
            btnChampionat.GetComponent<UISprite>().color = Color.white;
            StartCoroutine(fadeToZero(_trArrow16.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow16.GetComponent<UIWidget>().alpha = 1f;
            _trArrow16.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            //смена родителя
            btnToMain.gameObject.SetActive(false);
            trOldParent = btnToMain.parent;
            btnToMain.parent = _trShow;
            btnToMain.gameObject.SetActive(true);
            btnToMain.GetComponent<BoxCollider>().enabled = false;
            btnToMain.GetComponent<UISprite>().color = Color.white;
            _currState++;
            _trArrow17.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trArrow17.GetComponent<UIWidget>()));
            _trArrow17.gameObject.SetActive(true);
            _trInfo.FindChild("txt").GetComponent<UILabel>().text = "Возврат на основное окно";
            _trInfo.GetComponent<UIWidget>().alpha = 0f;
            StartCoroutine(fadeToOne(_trInfo.GetComponent<UIWidget>()));
            _trInfo.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            _canNext = true;
        }
        else if (_currState == 18) {
            // Last step. It fades out the final arrow and caption before returning btnToMain, and
            // borrows nothing new, so the tour ends at state 19 with no control under _trShow.
            _canNext = false;            
            StartCoroutine(fadeToZero(_trArrow17.GetComponent<UIWidget>(), 0.05f, 0.1f));
            StartCoroutine(fadeToZero(_trInfo.GetComponent<UIWidget>(), 0.03f, 0.25f));
            yield return new WaitForSeconds(0.2f);
            _trArrow17.GetComponent<UIWidget>().alpha = 1f;
            _trArrow17.gameObject.SetActive(false);
            _trInfo.gameObject.SetActive(false);
            //восстановить родителя
            btnToMain.gameObject.SetActive(false);
            btnToMain.parent = trOldParent;
            btnToMain.gameObject.SetActive(true);
            btnToMain.GetComponent<BoxCollider>().enabled = true;
            btnToMain.GetComponent<UISprite>().color = Color.white;
            // State 19 matches no branch here or in the close path, so later NextStep calls only
            // yield, and closing restores nothing extra.
            _currState++;
            trPanel.FindChild("back").GetComponent<UISprite>().enabled = false;
            yield return new WaitForSeconds(0.2f);
            // Goes back to the games list behind the hidden backdrop, undoing the screen switch
            // made in state 13.
            MainMenuPage.Instance.ShowGamesList();            
            yield return new WaitForSeconds(0.4f);
            trPanel.FindChild("back").GetComponent<UISprite>().enabled = true;
            // The welcome box is reused for the closing message and fades in at 0.1 per 0.05 s.
            StartCoroutine(fadeToOne(trPanel.FindChild("panelHello").GetComponent<UIWidget>()));
            trPanel.FindChild("panelHello").gameObject.SetActive(true);
            trPanel.FindChild("panelHello").FindChild("txtTitle").GetComponent<UILabel>().text = "Обучение пришло к концу";
            trPanel.FindChild("panelHello").FindChild("txt").GetComponent<UILabel>().text = "Спасибо, что досмотрели до конца. Желаем Вам победы в играх.";
            // Leaves only the close button on offer. TweenPosFinish swaps the buttons back on
            // close.
            trPanel.FindChild("panelHello").FindChild("btnNext").gameObject.SetActive(false);
            trPanel.FindChild("panelHello").FindChild("btnClose").gameObject.SetActive(true);
            trPanel.gameObject.SetActive(true);
            // Reopens the gate, but no branch handles state 19, so a further step changes nothing.
            _canNext = true;
        }
        yield return null;
    }

    /// <summary>
    /// Called by OnOpen. A stored value of 0 leaves both toggles unchecked; any other value checks
    /// both.
    /// </summary>
    void ReadCheckHello() {
        byte b = SettingPage.Instance.GetStartHelp();
        btnCheckHello.value = b == 0 ? false : true;
        btnCheckInfo.value = b == 0 ? false : true;
    }
}
