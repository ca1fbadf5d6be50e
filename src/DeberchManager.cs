using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class DeberchManager : BaseGame {

    public GameObject _prefabPos01Player, _prefabPos02Player, _prefabPos03Player, _prefabPos04Player, _prefabPosCenter, _prefabPosCenter2, _prefabPosKoloda, _prefabSortCards, _prefabDeck;

    public int numPlayers = 2, currPlayer = 1;
    private int _lid = -1;
    Transform _pos01Pl, _pos02Pl, _pos03Pl, _pos04Pl, _posCenter, _posKoloda;
    Deck _deck;
    public string strTrump = string.Empty;
    public string trumpTable = string.Empty;
    Transform trIconTrump, trPasOrPlay, trMenuSelectShuit, trBella, trLastStake;
    UILabel[] txtCount;
    private Transform _trExchange7, _trReSetAgain, _trClaimText;
    private MainManager _mManager;
    private int numGames;
    private int idMatch;
    private List<Combo> combos = new List<Combo>();
    private string _lastStep;
    private Transform _trMyPl;
    public bool myGoing = false, _playing = false;
    private Card _selMyCard, _throwCard, _exchangeCard;
    private bool _firstMyStep = true, _bBella = false, _bYesCombo = false, _bEndChain = true, _bRestarting = false, _pendingCombo = false;
    private bool waitingStep;
    private float nextTimerHit;
    private RaycastHit hInfo;
    private Camera _cameraGui2D;
    public List<GameObject> _allObjects;
    private int _numCardsCenter;

    public override void ResizeScene() {
        if ((_cameraGui2D != null) && (numPlayers > 2)) {
            ScaleUsersPos();
        }
    }

    private void InitAsPlayer() {
        string[] strData = _strStartState.Split('|');
        string[] strPlusUsers = strData[0].Split(',');
        numPlayers = int.Parse(strPlusUsers[0]);
        currPlayer = 1;
        for (int i = 1; i < strPlusUsers.Length - 1; i++) {
            if (int.Parse(strPlusUsers[i]) == GlobalData.playerId) {
                currPlayer = i;
            }
        }
        _gGUI.SetMySelf(1, numPlayers);
        for (int i = 1; i < numPlayers + 1; i++) {
            _gGUI.GetUserInfo(i);
        }
        _gGUI.HideLeftAvas(numPlayers);
        SetAvasPos(1, numPlayers);
        _gGUI.InitCounts(numPlayers);
        _gGUI.ChangeTipOnExit();
        _lid = 0;
        GlobalData.game_3d_click = false;
        StartCoroutine(ReadAllSteps());
    }

    private IEnumerator ReadAllSteps() {
        WWWForm form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", "11");
        form.AddField("func", "do_wait");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("gid", GlobalData.game_ss_idnt);
        form.AddField("lid", _lid);
        WWW wwwData = new WWW(GlobalData.URL, form);
        yield return wwwData;
        if (!String.IsNullOrEmpty(wwwData.error)) {
            Debug.Log("do_wait: " + wwwData.error);
        } else {
            _mManager.AddLogs("do_wait(0)=" + wwwData.text);
            _strStartState = wwwData.text;
            StartCoroutine(StepByStep());
        }
        wwwData.Dispose();
    }

    private IEnumerator StepByStep() {
        yield return new WaitForSeconds(1.0f);
        string[] strList = _strStartState.Split('\n');
        for (int i = 0; i < strList.Length; i++) {
            StartCoroutine(ReadHod(strList[i]));
            yield return new WaitForSeconds(1.5f);
            if (strList[i].Contains("start_game")) {
                yield return new WaitForSeconds(3.0f);
                _bEndChain = true;
            } else if (strList[i].Contains("dop_cards")) {
                yield return new WaitForSeconds(2.0f);
                _bEndChain = true;
            } else if (strList[i].Contains("combo")) {
                yield return new WaitForSeconds(4.0f);
                _bEndChain = true;
            }
        }
    }

    private void RunGuest() {
        GlobalData.game_3d_click = false;
        idMatch = GlobalData.game_ss_idnt;
        currPlayer = -1;
        _gGUI.ChangeTipOnExit();
        string[] strData = _strStartState.Split('|');
        string[] _posUsers = strData[0].Split(',');
        numPlayers = int.Parse(_posUsers[0]);
        _gGUI.SetNumPlayers(numPlayers);
        int nextPlGuest = int.Parse(_posUsers[_posUsers.Length - 1]);
        SendNextPlToGUI(nextPlGuest);
        _gGUI.SetMySelf(1, numPlayers);
        for (int i = 1; i < numPlayers + 1; i++) {
            _gGUI.GetUserInfo(i);
        }
        _gGUI.HideLeftAvas(numPlayers);
        SetAvasPos(1, numPlayers);
        StartGame();
        SetViewCamera();
        string[] strStakes = strData[3].Split(';');
        string strNumCounts = string.Empty;
        for (int i = 0; i < strStakes.Length; i++) {
            strNumCounts += strStakes[i];
            strNumCounts += i < strStakes.Length - 1 ? "," : string.Empty;
        }
        _gGUI.InitCounts(numPlayers, strNumCounts);
        LoadState(_strStartState, nextPlGuest);
        _playing = true;
        _bEndChain = true;
        StartCoroutine(WaitAnswer(1.0f));
    }

    private void LoadState(string strState, int nextPl) {
        ScaleUsersPos();
        string[] strData = strState.Split('|');
        _lid = int.Parse(strData[2]);
        string[] strPoses = strData[4].Split(';');
        Card[] cardsCenter = _posCenter.GetComponentsInChildren<Card>();
        foreach (Card crd in cardsCenter) {
            crd.tr.parent = _posKoloda.FindChild("all");
            crd.tr.localPosition = new Vector3(0, crd.tr.localPosition.y, 0);
        }
        string[] usePos = strData[4].Split(',');
        int getLeft = int.Parse(usePos[0]);
        GameObject goTest = new GameObject("left");
        if (getLeft == 2) {
            if (strPoses[1].Length > 0) {
                string[] leftCards = strPoses[1].Split(',');
                foreach (string leftCrd in leftCards) {
                    FindFrom whereFrom = FindFrom.No;
                    Card crdLeft = FindCard(leftCrd, ref whereFrom);
                    crdLeft.tr.parent = goTest.transform;
                    crdLeft.bBolvanka = false;
                }
            }
        } else if (nextPl == currPlayer) {
            if (usePos[1] == "1") {
                StartCoroutine(MenuPassOrPlay(0.0f, true));
            } else if (usePos[1] == "2") {
                trumpTable = usePos[2][0].ToString();
                StartCoroutine(MenuSelectShuit(0.0f, true));
            }
        }
        int colSt = (getLeft == 2) ? 1 : 0;
        for (int h = colSt + 1; h < (numPlayers + colSt + 1); h++) {
            int h2 = h - colSt;
            Transform trPls = GetTr(h2);
            Card[] cardsPl = _posKoloda.GetComponentsInChildren<Card>();
            string[] lCards = strPoses[h].Split(',');
            for (int j = 0; j < lCards.Length; j++) {
                cardsPl[j].tr.parent = trPls;
                cardsPl[j].tr.localPosition = new Vector3(0f, 1f, 0f);
                if ((numPlayers > 2) && (h2 != currPlayer)) {
                    cardsPl[j].tr.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                }
            }
            HandingOutMobileCorrectins();
            StartCoroutine(LayOutCardsDelay(0.5f, h2, false));
            if (h2 == currPlayer) {
                SetMyCards(lCards);
                StartCoroutine(ShowMyCards(1.2f, currPlayer));
            }
        }
        string[] usePass = strPoses[0].Split(',');
        if (usePass[0] == "2") {
            for (int i = 1; i < (numPlayers + 1); i++) {
                Transform _trPlUse = (i == 1) ? _pos01Pl : _pos02Pl;
                if (i == 3) {
                    _trPlUse = _pos03Pl;
                } else if (i == 4) {
                    _trPlUse = _pos04Pl;
                }
                Transform trStakePls = _trPlUse.FindChild("stake");
                if (strPoses[i + 5].Length > 0) {
                    string[] passCards = strPoses[i + 5].Split(',');
                    Card[] cardsLastStake = _posKoloda.transform.GetComponentsInChildren<Card>();
					
                    for (int j = 0; j < passCards.Length; j++) {
                        cardsLastStake[j].tr.parent = trStakePls;
                        trStakePls.gameObject.SetActive(true);
						
                        Sequence mb = DOTween.Sequence();
                        mb.Append(cardsLastStake[j].tr.DOLocalRotate(vRotZ360, 0.2f));
                        mb.Append(cardsLastStake[j].tr.DOLocalMove(vZero, 0.3f));
                        mb.Append(cardsLastStake[j].tr.DOScale(vOne, 0.3f));
                    }
                }
            }
		}
        if (usePass[0] != "1") {
            StartCoroutine(ShowLastStake(1.0f));
        }
        if (getLeft == 2) {
            Card[] cardsLeft = goTest.transform.GetComponentsInChildren<Card>();
            for (int i = 0, pl = 0; i < cardsLeft.Length; i++) {
                pl++;
                if (pl == currPlayer) {
                    pl++;
                }
                DoStep(cardsLeft[i], pl);
            }
        }
        Destroy(goTest);
        cardsCenter = _posKoloda.GetComponentsInChildren<Card>();
        bool bShowTrump = (cardsCenter.Length > 0) ? true : false;
        if ((usePass[0] == "1") && (usePass.Length >= 3)) {
            strTrump = usePass[2];
            if (bShowTrump) {
                StartCoroutine(ShowTrump(1.1f));
            }
        } else if (usePass[0] == "2") {
            strTrump = usePass[1];
            if (bShowTrump) {
                StartCoroutine(ShowTrump(1.1f));
            }
            trumpTable = usePass[3];
            ShowTrumpInGui();
        }
    }

    private void ReloadGame() {
        string[] strData = _strStartState.Split('|');
        string[] strPlusUsers = strData[0].Split(',');
        numPlayers = int.Parse(strPlusUsers[0]);
        _gGUI.SetNumPlayers(numPlayers);
        for (int i = 1; i < strPlusUsers.Length - 1; i++) {
            if (_mManager._myId == int.Parse(strPlusUsers[i])) {
                currPlayer = i; break;
            }
        }
        idMatch = GlobalData.game_ss_idnt;
        GlobalData.game_u = currPlayer;
        GlobalData.game_numPls = numPlayers;
        _gGUI.SetNumPlayers(numPlayers);
        _gGUI.SetMySelf(currPlayer, numPlayers);
        for (int i = 1; i < strPlusUsers.Length - 1; i++) {
            _gGUI.GetUserInfo(i);
        }
        _gGUI.HideLeftAvas(numPlayers);
        string[] strStakes = strData[3].Split(';');
        string strNumCounts = string.Empty;
        for (int i = 0; i < strStakes.Length; i++) {
            strNumCounts += strStakes[i];
            strNumCounts += (i < strStakes.Length - 1) ? "," : string.Empty;
        }
        _gGUI.InitCounts(numPlayers, strNumCounts);
        StartGame();
        SetViewCamera();
        int nextPl = int.Parse(strPlusUsers[strPlusUsers.Length - 1]);
        SendNextPlToGUI(nextPl);
        Transform _trPl = GetTr(currPlayer);
        _trMyPl = _trPl.parent.transform;
        LoadState(_strStartState, nextPl);
        if (currPlayer == nextPl) {
            myGoing = true;
        }
        _playing = true;
        _bEndChain = true;
        GlobalData.game_3d_click = true;
        enterStatus = ENTER_STATUS.Player;
        StartCoroutine(WaitAnswer(1.0f));
    }

    private IEnumerator InitGameData(float waitTime) {
        yield return new WaitForSeconds(waitTime);
        
        WWWForm form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", "11");
        form.AddField("func", "init");
        form.AddField("hash", _mManager.GetHash());
        WWW wwwData = new WWW(GlobalData.URL, form);
        yield return wwwData;
        if (!String.IsNullOrEmpty(wwwData.error)) {
            _mManager.AddLogs("init: " + wwwData.error);
        } else {
            if (wwwData.text.Length > 3) {
                _mManager.AddLogs("init: " + wwwData.text);
                string[] str = wwwData.text.Split(new Char[] { ';' });
                currPlayer = int.Parse(str[0]);
                numPlayers = int.Parse(str[2]);
                myGoing = false;
                idMatch = int.Parse(str[1]);
                GlobalData.game_ss_type = 11;
                GlobalData.game_ss_idnt = idMatch;
                GlobalData.game_u = currPlayer;
                GlobalData.game_numPls = numPlayers;
                GlobalData.game_3d_click = true;
                _playing = true;
                GameObject goGUI = GameObject.FindGameObjectWithTag("GUI");
                if (goGUI != null) {
                    GameGuiBase gameGUI = goGUI.transform.Find("GameGUI").GetComponent<GameGuiBase>();
                    gameGUI.SetMySelf(currPlayer, numPlayers);
                    for (int i = 1; i < numPlayers + 1; i++) {
                        gameGUI.GetUserInfo(i);
                    }
                    gameGUI.InitCounts(numPlayers);
                    gameGUI.HideLeftAvas(numPlayers);
                }
                StartCoroutine(WaitAnswer(1.0f));
            }
        }
        wwwData.Dispose();
    }

    private IEnumerator WaitAnswer(float waitTime) {
        while (_playing) {
            yield return new WaitForSeconds(waitTime);
            WWWForm form = new WWWForm();
            form.AddField("api", "games");
            form.AddField("api_2", "11");
            form.AddField("func", "do_wait");
            form.AddField("hash", _mManager.GetHash());
            form.AddField("gid", idMatch);
            form.AddField("lid", _lid);
            WWW wwwData = new WWW(GlobalData.URL, form);
            yield return wwwData;
            if (!String.IsNullOrEmpty(wwwData.error)) {
                _mManager.AddLogs("do_wait: " + wwwData.error);
            } else {
                if ((wwwData.text.Length > 3) && (wwwData.text != _lastStep)) {
                    _lastStep = wwwData.text; _mManager.AddLogs("do_wait:" + wwwData.text);
                    string[] strList = _lastStep.Split('\n');
                    foreach (string str in strList) {
                        StartCoroutine(ReadHod(str));
                        yield return new WaitForSeconds(1.0f);
						
                        while (waitingStep) {
                            yield return new WaitForSeconds(0.25f);
                        }
                    }
                }
            }
            wwwData.Dispose();
        }
    }

	private IEnumerator SendDoHod(string strHod, Action funcAction) {
        if (_mManager == null) {
            yield break;
        }
        GlobalData.game_3d_click = false;
        while (_playing) {
            WWWForm form = new WWWForm();
            form.AddField("api", "games");
            form.AddField("api_2", "11");
            form.AddField("func", "do_hod");
            form.AddField("hash", _mManager.GetHash());
            form.AddField("gid", idMatch);
            form.AddField("hod", strHod);
            WWW wwwData = new WWW(GlobalData.URL, form);
            yield return wwwData;
            if (!String.IsNullOrEmpty(wwwData.error)) {
                _mManager.AddLogs("do_hod: " + wwwData.error);
                wwwData.Dispose();
            } else {
                if (wwwData.text.Length > 0) {
                    if (wwwData.text == "ok") {
                        if (funcAction != null) {
                            funcAction();
                        }
                        if (_throwCard != null) {
                            StartCoroutine(LayOutCardsDelay(0.2f, currPlayer, true));
                            _throwCard = null;
                        }
                    } else {
                        StartCoroutine(TakeCardBack(_throwCard, currPlayer));
                        _throwCard = null;
                        myGoing = true;
                    }
                    _mManager.AddLogs("do_hod: " + wwwData.text + " send:" + strHod);
                    wwwData.Dispose();
                    break;
                }
            }
            yield return new WaitForSeconds(1.0f);
        }
        if (!isGuest && !isPlayer) {
            GlobalData.game_3d_click = true;
        }
    }

    private IEnumerator ReadHod(string strData) {
        if ((this == null) || (!this.gameObject)) {
            yield break;
        }
        if ((_mManager == null) && (!this._mManager)) {
            yield break;
        }
        if (strData.Length < 2) {
            yield break;
        }
        string[] strAllLog = strData.Split(';');
        int getLid = int.Parse(strAllLog[0]);
        if (getLid <= _lid) {
            _mManager.AddLogs("!lids!: getLid=" + getLid + " _lid=" + _lid);
            yield break;
        } else {
            _lid = getLid;
        }
        int posPl = int.Parse(strAllLog[1]);
        int nextPl = GlobalData.IsNumber(strAllLog[3]) ? int.Parse(strAllLog[3]) : 0;
        SendNextPlToGUI(nextPl);
        CheckBoforeFistStep(nextPl);
        if (_pendingCombo && (currPlayer == nextPl) && (!_trExchange7.gameObject.activeSelf) && (!_trReSetAgain.gameObject.activeSelf)) {
            _pendingCombo = false;
            _bYesCombo = true;
            GlobalData.game_3d_click = false;
            trBella.gameObject.SetActive(true);
        }
        if (posPl == 0) {
            string[] step = strAllLog[2].Split(',');
            if (step[0] == "start_game") {
                waitingStep = true;
                yield return new WaitForSeconds(((numGames == 0) || isPlayer) ? 0.1f : 3.0f);
                RestartGame(nextPl, strAllLog[2]);
                yield break;
            } else if ((step[0] == "chet") || (step[0] == "chet_end")) {
                string[] lStake = step[1].Split('-');
                string counts = string.Empty;
                for (int i = 0; i < lStake.Length; i++) {
                    counts += lStake[i];
                    counts += (i < lStake.Length - 1) ? "," : string.Empty;
                }
                if (step[0] == "chet") {
                    SendToGuiChet(counts, true);
                } else {
                    _gGUI.GameStatusCounts(counts);
                }
            } else if (step[0] == "hod") {
                if ((step[1] == "2") && (step[2] == "start") && (nextPl == currPlayer)) {
                    StartCoroutine(MenuSelectShuit(0.0f, true));
                }
            } else if (step[0] == "v") {
                int _posMenu = int.Parse(step[1]);
                txtCount[_posMenu - 1].text = step[2];
                StartCoroutine(ToStake(1.5f, _posMenu));
                yield return new WaitForSeconds(2.5f);
                _bEndChain = true;
            } else if (step[0] == "opencard") {
                Card[] crdColoda = _posKoloda.FindChild("all").GetComponentsInChildren<Card>();
                for (int i = 1; i < step.Length; i++) {
                    FindFrom _wFromOC = FindFrom.No;
                    Card fndOC = FindCard(step[i], ref _wFromOC);
                    SwappingCards(crdColoda[i - 1], fndOC);
                    fndOC.tr.DOLocalMove(vZero, 0.2f);
                    fndOC.tr.DOLocalRotate(new Vector3(0, fndOC.tr.localEulerAngles.y, 180), 0.5f);
                }
            } else if (step[0] == "end_game") {
                int status = int.Parse(step[1]);
                _gGUI.GameStatusShow(status);
                for (int i = 2; i < step.Length; i++) {
                    _gGUI.PrizesSet(i - 1, numPlayers, step[i]);
                }
                yield break;
            }
        }
        string[] useParams = strAllLog[2].Split(',');
        if (useParams[0] == "hod") {
            if (useParams[1] == "1") {
                if (useParams[2] == "n_a") {
                    ShowPassOrPlayMsg(posPl, useParams[2]);
                    if (nextPl == currPlayer) {
                        StartCoroutine(MenuPassOrPlay(0.0f, true));
                    }
                } else {
                    ShowPassOrPlayMsg(posPl, useParams[2]);
                    if (useParams[2].Length > 1) {
                        if (currPlayer != posPl) {
                            FindFrom findF = FindFrom.No;
                            _exchangeCard = FindCard(useParams[2], ref findF);
                        }
                        trumpTable = _exchangeCard.GetTrumpForServer();
                    } else {
                        trumpTable = useParams[2];
                    }
                    StartCoroutine(MenuPassOrPlay(0.0f, false));
                    ShowTrumpInGui();
                }
            } else if (useParams[1] == "2") {
                if ((useParams[2] == "n_a") || (useParams[2] == "start")) {
                    ShowPassOrPlayMsg(posPl, useParams[2]);
                    if (nextPl == currPlayer) {
                        StartCoroutine(MenuSelectShuit(0.0f, true));
                    }
                } else {
                    ShowPassOrPlayMsg(posPl, useParams[2]);
                    trumpTable = useParams[2];
                    ShowTrumpInGui();
                }
            } else if (useParams[1] == "3") {
                if ((posPl != currPlayer) || isPlayer || isGuest) {
                    while (!_bEndChain) {
                        yield return new WaitForSeconds(0.2f);
                    }
                    _numCardsCenter++;
                    FindFrom _wFrom = FindFrom.No;
                    Card findC = FindCard(useParams[2], ref _wFrom);
                    if (findC == null) {
                        _mManager.AddLogs("can't find card: " + useParams[2]);
                        yield break;
                    } else if (_wFrom == FindFrom.Center) {
                        _mManager.AddLogs("card on a table: " + useParams[2]);
                        _bEndChain = true;
                    } else if (_wFrom != (FindFrom)posPl) {
                        Transform trFrom = GetTr(posPl);
                        Card swapCard = GetBolvanka(trFrom);
                        SwappingCards(swapCard, findC);
                        findC.bBolvanka = false;
                        DoStep(findC, posPl);
                    } else {
                        findC.bBolvanka = false;
                        DoStep(findC, posPl);
                    }
                    SoundManager.Instance.PlaySound(_gGUI.clips[1]);
                    if ((useParams.Length == 4) && (useParams[3] == "b") && (!isPlayer) && (!isGuest)) {
                        trThinks[posPl - 1].GetComponent<ControlElement>().Show("Белла", !GlobalData.IsMobile);
                    }
                } else {
                    _throwCard = null;
                }
                yield return new WaitForSeconds(1.0f);
            } else if (useParams[1] == "4") {
                if (useParams[2] == "1") {
                    if (isGuest || isPlayer) {
                        yield break;
                    }
                    trBella.FindChild("txt").GetComponent<UILabel>().text = ("Объявить терц?");
                    if (nextPl == currPlayer) {
                        _bYesCombo = true;
                        _pendingCombo = false;
                        GlobalData.game_3d_click = false;
                        trBella.gameObject.SetActive(true);
                    } else {
                        _pendingCombo = true;
                    }
                } else if (useParams[2] == "2") {
                    if (isGuest || isPlayer) {
                        yield break;
                    }
                    trBella.FindChild("txt").GetComponent<UILabel>().text = ("Объявить берц?");
                    if (nextPl == currPlayer) {
                        _pendingCombo = false;
                        _bYesCombo = true;
                        GlobalData.game_3d_click = false;
                        trBella.gameObject.SetActive(true);
                    } else {
                        _pendingCombo = true;
                    }
                }
            }
        } else if (useParams[0] == "dop_cards") {
            int numDopCads = useParams.Length - 1;
            string[] dopCadrs = new string[numDopCads];
            for (int j = 0; j < numDopCads; j++) {
                dopCadrs[j] = useParams[j + 1];
            }
            StartCoroutine(Additive(dopCadrs, numDopCads, nextPl));
        } else if (useParams[0] == "combo") {
            while (!_bEndChain) {
                yield return new WaitForSeconds(0.2f);
            }
            waitingStep = true;
            Debug.Log("combos:" + useParams[0]);
            string[] sTypes = useParams[useParams.Length - 1].Split('-');
            GlobalData.CARD[] cTypes = null;
            int k = 0;
            for (int i = 1; i < useParams.Length - 1; i++) {
                string[] resCombs = useParams[i].Split(',');
                foreach (string rCmb in resCombs) {
                    string[] allResCards = rCmb.Split('-');
                    cTypes = new GlobalData.CARD[allResCards.Length];
                    int j = 0;
                    foreach (string crds in allResCards) {
                        cTypes[j] = ParseCard(crds);
                        j++;
                    }
                    if (k < (sTypes.Length)) {
                        Combo combo = new Combo(ref cTypes, posPl);
                        combo.type = int.Parse(sTypes[k]);
                        k++;
                        combos.Add(combo);
                    }
                }
            }
            StartCoroutine(ShowCombos(2.0f, nextPl));
            yield return new WaitForSeconds(3.5f);
        } else if (useParams[0] == "newgame") {
            _trClaimText.gameObject.SetActive(true);
            _trClaimText.FindChild("txt").GetComponent<UILabel>().text = (useParams[1] == "8") ? "Перераздача у игрока 4ре восьмёрки" : "Перераздача у игрока 4ре семёрки";
        } else if (useParams[0] == "replace") {
            Make_7s_Exchange(posPl, useParams[1]);
        }
        waitingStep = false;
        if (nextPl == currPlayer) {
            myGoing = true;
        }
    }

    private void ShowPassOrPlayMsg(int numPl, string strMsg) {
        if (numPl == 0) {
            return;
        }
        if (GlobalData.IsMobile) {
            trThinks[numPl - 1].Find("txt").localEulerAngles = new Vector3(0, 0, ((numPl == currPlayer) || isGuest) ? 0 : -180);
            trThinks[numPl - 1].GetComponent<ControlElement>().Show((strMsg == "n_a" || strMsg == "start") ? "Пас" : "Играю!", false);
        } else {
            trThinks[numPl - 1].GetComponent<ControlElement>().Show((strMsg == "n_a" || strMsg == "start") ? "Пас" : "Играю!", (numPl == currPlayer) ? false : true);
        }        
    }
    
	public override void GameLateUpdate() {
        if (!_playing || !GlobalData.game_3d_click || (_camera == null)) {
            return;
        }
        bool Fire2 = Input.GetButton("Fire2");
        bool Fire1 = Input.GetButton("Fire1");
        if (Fire1 || Fire2) {
            if (Time.time > nextTimerHit) {
                Ray GetScreenRay = _camera.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(GetScreenRay, out hInfo, 300)) {
                    Card card = hInfo.collider.gameObject.GetComponent<Card>();
                    if (!IsMyCard(card)) {
                        return;
                    }
                    nextTimerHit = Time.time + 0.25f;
                    if (Fire1) {
                        if ((_selMyCard == null) || (_selMyCard.name != card.name)) {
                            if (_selMyCard != null) {
                                SelectCard(_selMyCard.tr.localPosition.z - 4, _selMyCard);
                            }
                            _selMyCard = card;
                            _selMyCard.SaveState();
                            SelectCard(card.tr.localPosition.z + 4, card);
                            return;
                        }
                    }
                    if (Fire1 && (_selMyCard != null) && (_selMyCard._type == card._type) && myGoing && _bEndChain) {
                        DoStep(_selMyCard, currPlayer);
                        _selMyCard = null;
                        if (_mManager != null) {
                            myGoing = false;
                            if (_bBella && IsShowBella(_throwCard)) {
                                nextTimerHit = Time.time + 0.3f;
                                return;
                            }
                            StartCoroutine(SendDoHod(_throwCard._type.ToString(), null));
                        }
                    }
                }
                if (Fire2 && (_selMyCard != null)) {
                    SelectCard(_selMyCard.tr.localPosition.z - 4, _selMyCard);
                    _selMyCard = null;
                }
            }
        }
    }

    private void SelectCard(float posZ, Card card) {
        _bEndChain = false;
        card.tr.DOLocalMoveZ(posZ, 0.2f).OnComplete(EndChain);
    }

    private void DoStep(Card card, int toPl) {
        card.tr.parent = _posCenter;
        int myPl = (enterStatus == ENTER_STATUS.Guest) ? 1 : currPlayer;
        int myFrom = GetAvaPos(toPl);
        if ((numPlayers == 2) && (myPl == 1)) {
            if (toPl == myPl) {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(_v06, 0.3f);
            } else {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(v9, 0.3f);
            }
        }
        else if ((numPlayers == 2) && (myPl == 2)) {
            if (toPl == myPl) {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(new Vector3(0, -180, 180), 0.25f);
                card.tr.DOLocalMove(v9, 0.3f);
            } else {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(_v06, 0.3f);
            }
        } else if (numPlayers == 3) {
            if (myFrom == 1) {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.5f);
                card.tr.DOLocalMove(v_47, 0.3f);
            } else if (myFrom == 2) {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(new Vector3(0, 120, 180), 0.25f);
                card.tr.DOLocalMove(_v496, 0.3f);
            } else if (myFrom == 3) {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(new Vector3(0, -120, 180), 0.25f);
                card.tr.DOLocalMove(v496, 0.3f);
            }
        } else {
            if (myFrom == 1) {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(v_68, 0.3f);
            } else if (myFrom == 2) {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(new Vector3(0, -60, 180), 0.25f);
                card.tr.DOLocalMove(_v751, 0.3f);
            } else if (myFrom == 3) {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                card.tr.DOLocalMove(_vZ1, 0.3f);
            } else if (myFrom == 4) {
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalRotate(new Vector3(0, 60, 180), 0.25f);
                card.tr.DOLocalMove(new Vector3(7.51f, 0, -0.9f), 0.3f);
            }
        }
        if (toPl == currPlayer) {
            SoundManager.Instance.PlaySound(_gGUI.clips[1]);
        }
        _throwCard = card;
        if ((toPl != currPlayer) || isPlayer || isGuest) {
            StartCoroutine(LayOutCardsDelay(0.2f, toPl, true));
        }
    }

    private void DoStepShot(Card card, int toPl) {
        card.tr.DOKill(false);
        card.tr.parent = _posCenter;
        card.tr.localScale = vOne;
        float yy = _numCardsCenter * 0.2f;
        float vXX = (toPl == currPlayer) ? 0 : UnityEngine.Random.Range(-0.5f, 0.51f);
        int _dw02PL = (numPlayers == 2) ? 1 : -1;
        float vYY = (toPl == currPlayer) ? _dw02PL : UnityEngine.Random.Range(-0.5f, 0.51f);
        vXX += _numCardsCenter * 1.25f;
        card.tr.localPosition = new Vector3(vXX, yy, vYY);
        float vRotMy = card.tr.localRotation.y + UnityEngine.Random.Range(-1, 1);
        card.tr.localEulerAngles = new Vector3(0, vRotMy, 180);
        _numCardsCenter++;
        _throwCard = card;
        if (toPl > 0) {
            StartCoroutine(LayOutCardsDelay(0.2f, toPl, true));
        }
    }
    
    private void ShowTrumpInGui() {
        trIconTrump.gameObject.SetActive(true);
        UISprite spTrump = trIconTrump.FindChild("diamonds").GetComponent<UISprite>();
        if (trumpTable == "c") {
            spTrump.spriteName = GlobalData.strIconTrumps[1];
        } else if (trumpTable == "d") {
            spTrump.spriteName = GlobalData.strIconTrumps[2];
        } else if (trumpTable == "h") {
            spTrump.spriteName = GlobalData.strIconTrumps[3];
        } else if (trumpTable == "s") {
            spTrump.spriteName = GlobalData.strIconTrumps[0];
        }
    }

    public void Pass() {
        StartCoroutine(SendDoHod("n_a", null));
    }
    
    public void PlayInMenuPassOrPlay() {
        StartCoroutine(SendDoHod(trumpTable, null));
    }

    public void PlayInMenuSelectShuit(string str) {
        if (str == "iconPeaks") {
            trumpTable = "s";
        }
        if (str == "iconClubs") {
            trumpTable = "c";
        }
        if (str == "iconDiamonds") {
            trumpTable = "d";
        }
        if (str == "iconHearts") {
            trumpTable = "h";
        }
        StartCoroutine(SendDoHod(trumpTable, null));
    }
    
    public void PlayWithExchange() {
        StartCoroutine(SendDoHod(_exchangeCard._type.ToString(), null));
    }
    
    private IEnumerator MenuPassOrPlay(float waitTime, bool state) {
        if (isPlayer || isGuest) {
            yield break;
        }
        yield return new WaitForSeconds(waitTime);
        if (!bUsedPanelPassOrPlay && state) {
            trPasOrPlay.gameObject.SetActive(true);
            bUsedPanelPassOrPlay = true;
        }
    }

    bool bUsedPanelPassOrPlay = false;
    bool bUsedSelectShuit = false;
    
    private IEnumerator MenuSelectShuit(float waitTime, bool state) {
        if (isPlayer || isGuest) {
            yield break;
        }
        yield return new WaitForSeconds(waitTime);
        if (!bUsedSelectShuit && state) {
            string[] strTrumps = new string[3];
            if (trumpTable == "s") {
                strTrumps[0] = "iconDiamonds";
                strTrumps[1] = "iconClubs";
                strTrumps[2] = "iconHearts";
            } else if (trumpTable == "c") {
                strTrumps[0] = "iconDiamonds";
                strTrumps[1] = "iconPeaks";
                strTrumps[2] = "iconHearts";
            } else if (trumpTable == "d") {
                strTrumps[0] = "iconClubs";
                strTrumps[1] = "iconHearts";
                strTrumps[2] = "iconPeaks";
            } else if (trumpTable == "h") {
                strTrumps[0] = "iconClubs";
                strTrumps[1] = "iconDiamonds";
                strTrumps[2] = "iconPeaks";
            }
            trMenuSelectShuit.gameObject.SetActive(true);
            trMenuSelectShuit.FindChild("btn_01").GetComponent<UISprite>().spriteName = strTrumps[0];
            trMenuSelectShuit.FindChild("btn_01").GetComponent<UIButton>().normalSprite = strTrumps[0];
            trMenuSelectShuit.FindChild("btn_02").GetComponent<UISprite>().spriteName = strTrumps[1];
            trMenuSelectShuit.FindChild("btn_02").GetComponent<UIButton>().normalSprite = strTrumps[1];
            trMenuSelectShuit.FindChild("btn_03").GetComponent<UISprite>().spriteName = strTrumps[2];
            trMenuSelectShuit.FindChild("btn_03").GetComponent<UIButton>().normalSprite = strTrumps[2];
            bUsedSelectShuit = true;
        }
    }

    private IEnumerator TestAdditive(float startDelay) {
        yield return new WaitForSeconds(startDelay);
        trMenuSelectShuit.gameObject.SetActive(true);
        string[] strHod;
        strHod = new string[] { "hod", "c_k", "c_a" };
        Transform tr = GetTr(currPlayer);
        Card[] allCards = tr.GetComponentsInChildren<Card>();
        int numDop = strHod.Length - 1;
        int sum = numDop + allCards.Length;
        string[] cards = new string[sum];
        for (int i = 0; i < numDop; i++) {
            cards[i] = strHod[i + 1];
        }
        for (int i = 0; i < allCards.Length; i++) {
            cards[numDop + i] = allCards[i].gameObject.name;
        }
        StartCoroutine(Additive(cards, numDop, currPlayer));
    }

    private IEnumerator TestCombo(float startDelay, string[] strHod, int numPlayer) {
        yield return new WaitForSeconds(startDelay);
        string[] comboTypes = strHod[2].Split(new char[] { '-' });
        for (int k = 1; k < strHod.Length - 1; k++) {
            string[] strCombos = strHod[k].Split(new char[] { ',' });
            GlobalData.CARD[] cTypes = null;
            int numTypes = 0;
            foreach (string strCombo in strCombos) {
                string[] strElems = strCombo.Split(new char[] { '-' });
                cTypes = new GlobalData.CARD[strElems.Length];
                int j = 0;
                foreach (string crdName in strElems) {
                    cTypes[j] = ParseCard(crdName);
                    j++;
                }
                Combo combo = new Combo(ref cTypes, numPlayer);
                combo.type = int.Parse(comboTypes[numTypes]);
                numTypes++;
                combos.Add(combo);
            }
        }
        StartCoroutine(ShowCombos(0, numPlayer));
    }

    void Start() {
        GameObject goMainManager = GameObject.FindGameObjectWithTag("MainManager");
        if (goMainManager != null) {
            _mManager = goMainManager.GetComponent<MainManager>();
        }
        gameObject.name = "Deberch";
        if (_gGUI == null) {
            GameObject goGUI = GameObject.FindGameObjectWithTag("GUI");
            _gGUI = goGUI.transform.Find("GameGUI").GetComponent<GameGuiBase>();
        }
        _gGUI._currGame = this;
        GameObject goPanelGame = GameObject.FindGameObjectWithTag("panelGames");
        if (goPanelGame != null) {
            trIconTrump = goPanelGame.transform.Find("trumps");
            trPasOrPlay = goPanelGame.transform.Find(GlobalData.IsMobile ? "PasOrPlayMob" : "PasOrPlay");
            trMenuSelectShuit = goPanelGame.transform.Find(GlobalData.IsMobile ? "MenuSelectShuitMob" : "MenuSelectShuit");
            trBella = goPanelGame.transform.Find("ClaimBella");
            trLastStake = goPanelGame.transform.Find("lastStake");
            _trExchange7 = goPanelGame.transform.Find("Exchange7");
            _trReSetAgain = goPanelGame.transform.Find("ReSetAgain");
            _trClaimText = goPanelGame.transform.Find("ClaimText");
            txtCount = new UILabel[4];
            txtCount[0] = _gGUI.trAva_01.transform.Find("txtCount").GetComponent<UILabel>();
            txtCount[1] = _gGUI.trAva_02.transform.Find("txtCount").GetComponent<UILabel>();
            txtCount[2] = _gGUI.trAva_03.transform.Find("txtCount").GetComponent<UILabel>();
            txtCount[3] = _gGUI.trAva_04.transform.Find("txtCount").GetComponent<UILabel>();
        }
        if (goMainManager == null) {
            StartGame();
            myGoing = _playing = true;
            GlobalData.game_3d_click = true;
            SetViewCamera();
            string[] testDop = { "d_a", "d_k", "d_q", "c_a", "c_k", "c_q", "c_j" };
            StartCoroutine(ChainHandingOut(testDop, currPlayer));
            StartCoroutine(TestCombo(5.0f,
                new string[]{
                    "combo", "d_a-d_k-d_q,c_a-c_k-c_q-c_j","1-2"
                },
                1
            ));
        }
        if (_mManager != null) {
#if !UNITY_WEBPLAYER
if (enterStatus == ENTER_STATUS.Player) {
				StartCoroutine(InitGameData(0.1f));
            } else
#endif
            if (enterStatus == ENTER_STATUS.Guest) {
                RunGuest();
            } else if (enterStatus == ENTER_STATUS.History) {
                InitAsPlayer();
            } else if (enterStatus == ENTER_STATUS.Restore) {
                ReloadGame();
            }
        }

        if (GlobalData.IsMobile) {
            GameObject goCameraBack = GameObject.FindGameObjectWithTag("BackgroundCamera");
            if (goCameraBack != null) {
                BackTextureGUI bgTxtGUI = goCameraBack.transform.Find("backTexture").GetComponent<BackTextureGUI>();
                bgTxtGUI.SetTexture(0);
                goCameraBack.GetComponent<Camera>().enabled = true;
            }
        }
        HidePreloader();
        Resources.UnloadUnusedAssets();
    }

    public override void StartGame() {
        if (_camera == null) {
            _camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        }
        if (_camera2d == null) {
            _camera2d = GameObject.FindGameObjectWithTag("GameCamera2D").GetComponent<Camera>();
        }
        if (_cameraGui2D == null) {
            _cameraGui2D = GameObject.FindGameObjectWithTag("Camera2D").GetComponent<Camera>();
        }
        if (_pos01Pl == null) {
            _pos01Pl = Instantiate(_prefabPos01Player).transform;
            _pos01Pl.name = "pl01";
            GameObject goSortCards = (GameObject)Instantiate(_prefabSortCards);
            goSortCards.name = "sort";
            goSortCards.transform.parent = _pos01Pl;
            _allObjects.Add(_pos01Pl.gameObject);
        }
        if (_pos02Pl == null) {
            _pos02Pl = Instantiate(_prefabPos02Player).transform;
            _pos02Pl.name = "pl02";
            GameObject goSortCards = (GameObject)Instantiate(_prefabSortCards);
            goSortCards.name = "sort";
            goSortCards.transform.parent = _pos02Pl;
			_allObjects.Add(_pos02Pl.gameObject);
        }
        if (_pos03Pl == null) {
            _pos03Pl = Instantiate(_prefabPos03Player).transform;
            _pos03Pl.name = "pl03";
            GameObject goSortCards = (GameObject)Instantiate(_prefabSortCards);
            goSortCards.name = "sort";
            goSortCards.transform.parent = _pos03Pl;
            _allObjects.Add(_pos03Pl.gameObject);
        }
        if (_pos04Pl == null) {
            _pos04Pl = Instantiate(_prefabPos04Player).transform;
            _pos04Pl.name = "pl04";
            GameObject goSortCards = (GameObject)Instantiate(_prefabSortCards);
            goSortCards.name = "sort";
            goSortCards.transform.parent = _pos04Pl;
            _allObjects.Add(_pos04Pl.gameObject);
        }
        if (_posCenter == null) {
            _posCenter = Instantiate((numPlayers == 2 || GlobalData.IsMobile) ? _prefabPosCenter : _prefabPosCenter2).transform;
            _posCenter.name = "posCenter";
            _allObjects.Add(_posCenter.gameObject);
        }
        if (_posKoloda == null) {
            _posKoloda = Instantiate(_prefabPosKoloda).transform;
            _posKoloda.name = "posKoloda";
            _allObjects.Add(_posKoloda.gameObject);
        }
        _pos01Pl.FindChild("stake").gameObject.SetActive(false);
        _pos02Pl.FindChild("stake").gameObject.SetActive(false);
        _pos03Pl.FindChild("stake").gameObject.SetActive(false);
        _pos04Pl.FindChild("stake").gameObject.SetActive(false);
        if (numPlayers > 2) {
            SetUsersPos();
            _posKoloda.position = new Vector3(_posKoloda.position.x, _posKoloda.position.y, -924.5f);
            if (GlobalData.IsMobile) {
                float posZ = 0;
                if ((numPlayers == 2) && (currPlayer == 1)) {
                    posZ = -883.96f;
                } else if ((numPlayers == 2) && (currPlayer == 2)) {
                    posZ = -889.0f;
                } else {
                    posZ = -914.0f;
                }
                _posCenter.position = new Vector3(692.63f, _posCenter.position.y, posZ);
                _posCenter.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.3f);
            }
        } else if ((numPlayers == 2) && (currPlayer == 2)) {
            _posKoloda.position = new Vector3(709.16f, _posKoloda.position.y, -886.8f);
            _posKoloda.eulerAngles = new Vector3(0, -180, 0);
            Vector3 vTr = trThinks[0].localPosition;
            trThinks[0].localPosition = trThinks[1].localPosition;
            trThinks[1].localPosition = vTr;
            if (GlobalData.IsMobile) {
                _posCenter.position = new Vector3(692.63f, _posCenter.position.y, -898.0f);
                _posCenter.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.3f);
                txtCount[0] = _gGUI.trAva_02.transform.Find("txtCount").GetComponent<UILabel>();
                txtCount[1] = _gGUI.trAva_01.transform.Find("txtCount").GetComponent<UILabel>();
            }
        }
        if (numPlayers == 2) {
            if (GlobalData.IsMobile) {
                for (int i = 0; i < numPlayers; i++) {
                    FullAvasPosOnly(i + 1, currPlayer, numPlayers);
                }
            }
            SetAvasPos(currPlayer, numPlayers);
        }
        if (_deck == null) {
            GameObject goDeck = Instantiate(_prefabDeck);
            _deck = goDeck.GetComponent<Deck>();
            _allObjects.Add(goDeck);
        }
        _deck.CreateCards();
        _posCenter.localScale = GlobalData.IsMobile ? new Vector3(1.2f, 1, 1.2f) : vOne;
        float vYs = 0;
        int dep = LayerMask.NameToLayer("Default");
        for (int i = 0; i < _deck.Cards.Count; i++) {
            Card card = _deck.Cards[i];
            card.tr.DOKill(false);
            card.tr.parent = _posCenter;
            card.tr.FindChild("img").gameObject.layer = dep;
            card.tr.eulerAngles = vZero;
            card.tr.localScale = vOne;
            card.tr.localPosition = new Vector3(0f, vYs, 0f);
            vYs += 0.02f;
        }
    }
    
    private void SetViewCamera() {
        _camera.gameObject.SetActive(true);
        _camera2d.gameObject.SetActive(false);
        if (numPlayers == 2) {
            if (currPlayer == 2) {
				_camera.transform.position = new Vector3(693.65f, 184.0f, -890.8f);
				_camera.transform.rotation = Quaternion.Euler(90.0f, 180.0f, 0.0f);
            } else if (currPlayer == 1 || isGuest || isPlayer) {
                _camera.transform.position = new Vector3(693.65f, 184.0f, -891.35f);
				_camera.transform.rotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);
                _pos01Pl.position = new Vector3(_pos01Pl.position.x, _pos01Pl.position.y, -904.93f);
            }
            _camera.orthographic = true;
            _camera.orthographicSize = 20f;
        } else {
			if (_camera == null) {
				_camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
			}
            _camera.enabled = true;
			_camera.transform.rotation = Quaternion.Euler(90, 0, 0);
            _camera.orthographic = true;
            _camera.orthographicSize = 20;
        }
    }
    
    public override void ClearGameDataEndExit(bool bGoToMenu) {
        DG.Tweening.DOTween.Clear(false);
    }

    public override void EndGame() {
        if (_camera != null) {
            _camera.gameObject.SetActive(true);
        }
        if (_camera2d != null) {
            _camera2d.gameObject.SetActive(true);
        }
    }

    protected override void DestroyData() {
        _playing = false;
        foreach (var go in _allObjects) {
            Destroy(go);
        }
        _allObjects.Clear();
        if (trIconTrump != null) {
            trIconTrump.gameObject.SetActive(false);
        }
        if (trPasOrPlay != null) {
            trPasOrPlay.gameObject.SetActive(false);
            trMenuSelectShuit.gameObject.SetActive(false);
            trBella.gameObject.SetActive(false);
            trLastStake.gameObject.SetActive(false);
            _trExchange7.gameObject.SetActive(false);
            _trReSetAgain.gameObject.SetActive(false);
            _trClaimText.gameObject.SetActive(false);
            txtCount[0].text = string.Empty;
            txtCount[1].text = string.Empty;
            txtCount[2].text = string.Empty;
            txtCount[3].text = string.Empty;
        }
        if (GlobalData.IsMobile) {
            if (numPlayers > 2) {
                UIWidget usePos = _gGUI.trAva_03.GetComponent<UIWidget>();
                usePos.leftAnchor = new UIRect.AnchorPoint(-160.0f);
                usePos.bottomAnchor = new UIRect.AnchorPoint(-198.0f);
                usePos.rightAnchor = new UIRect.AnchorPoint(185.0f);
                usePos.topAnchor = new UIRect.AnchorPoint(-104.0f);
                usePos = _gGUI.trAva_04.GetComponent<UIWidget>();
                usePos.leftAnchor = new UIRect.AnchorPoint(145.0f);
                usePos.bottomAnchor = new UIRect.AnchorPoint(-198.0f);
                usePos.rightAnchor = new UIRect.AnchorPoint(-115.0f);
                usePos.topAnchor = new UIRect.AnchorPoint(-104.0f);
            }
        }
        EndGame();
        Destroy(this.gameObject, 0.2f);
        Resources.UnloadUnusedAssets();
    }

    private void RestartGame(int nextPl, string strHod) {
        myGoing = false;
        strTrump = string.Empty;
        trumpTable = string.Empty;
        _selMyCard = null;
        _throwCard = null;
        _exchangeCard = null;
        bUsedPanelPassOrPlay = bUsedSelectShuit = false;
        _bBella = _bYesCombo = _pendingCombo = false;
        trIconTrump.gameObject.SetActive(false);
        trLastStake.gameObject.SetActive(false);
        for (int i = 0; i < 4; i++) {
            txtCount[i].text = string.Empty;
        }
        combos.Clear();
        numGames++;
        ClearGameDataEndExit(false);
        StartGame();
        SetViewCamera();
        string[] usDt = strHod.Split(new char[] { ',' });
        string[] cards = new string[usDt.Length - 2];
        for (int i = 0; i < cards.Length; i++) {
            cards[i] = usDt[i + 1];
        }
        strTrump = usDt[usDt.Length - 1];
        trumpTable = strTrump[0].ToString();
        if (isGuest) {
            waitingStep = false;
        }
        _bEndChain = true;
        StartCoroutine(ChainHandingOut(cards, nextPl));
    }

    private IEnumerator ChainHandingOut(string[] cards, int nextPl) {
        _bRestarting = true;
        ScaleUsersPos();
        StartCoroutine(HandingOut(0f, cards.Length, _posCenter, true));
        yield return new WaitForSeconds(2.5f);
        while (!_bEndChain) {
            yield return new WaitForSeconds(0.2f);
        }
        _bEndChain = false;
        if (!isGuest) {
            SetMyCards(cards);
            yield return new WaitForSeconds(0.2f);
        }
        HandingOutMobileCorrectins();
        for (int i = 0; i < numPlayers; i++) {
            LayOutCards(i + 1, false);
        }
        StartCoroutine(MoveLeftToColoda(0.2f));
        yield return new WaitForSeconds(0.3f);
        while (!_bEndChain) {
            yield return new WaitForSeconds(0.2f);
        }
        _bEndChain = false;
        StartCoroutine(ShowTrump(0.0f));
        yield return new WaitForSeconds(0.2f);
        while (!_bEndChain) {
            yield return new WaitForSeconds(0.2f);
        }
        _bEndChain = false;
        StartCoroutine(ShowMyCards(0.2f, currPlayer));
        _bRestarting = false;
        if (nextPl == currPlayer) {
            StartCoroutine(MenuPassOrPlay(0.5f, true));
        }
    }
    
    private void HandingOutMobileCorrectins() {
        if (!GlobalData.IsMobile) {
            return;
        }
        for (int z = 1; z < numPlayers + 1; z++) {
            Transform trUse = GetTr(z);
            trUse.DOScale((currPlayer == z) ? new Vector3(2.0f, 2.0f, 2.0f) : new Vector3(0.4f, 0.4f, 0.4f), 0.3f);
        }
        Vector3 vMoveD = _cameraGui2D.WorldToScreenPoint(trIconTrump.position);
        Vector3 vMakeC = _camera.ScreenToWorldPoint(new Vector3(vMoveD.x, vMoveD.y, 0));
        _posKoloda.position = new Vector3(vMakeC.x, 110.0f, vMakeC.z);
        _posKoloda.localScale = vOne;
    }

    private IEnumerator ShowCombos(float startDelay, int nextPl) {
        myGoing = false;
        _bEndChain = false;
        yield return new WaitForSeconds(startDelay);
        List<Card> cards = new List<Card>();
        while (combos.Count > 0) {
            Combo combo = combos[0];
            cards.Clear();
            Transform tr = GetTr(combo.posPl);
            bool isMy = (combo.posPl == currPlayer) ? true : false;
            Card[] cardsPl = tr.GetComponentsInChildren<Card>();
            if (combo.posPl != currPlayer) {
                foreach (GlobalData.CARD cardType in combo.cardType) {
                    FindFrom from = FindFrom.No;
                    Card needCard = FindCard(cardType, ref from);
                    Card bolvanka = GetBolvanka(tr);
                    if (from != FindFrom.LastStake) {
                        if (SwappingCards(bolvanka, needCard)) {
                            needCard.bBolvanka = false;
                            cards.Add(needCard);
                        }
                    }
                }
            } else {
                foreach (GlobalData.CARD cardType in combo.cardType) {
                    foreach (Card card in cardsPl) {
                        if (card._type == cardType) {
                            cards.Add(card);
                            break;
                        }
                    }
                }
            }
            float numX = -(cards.Count / 2 * 5.4f);
            Debug.Log("cards.Count=" + cards.Count);
            for (int i = 0; i < cards.Count; i++) {
                Card card = cards[i];
                card.tr.parent = _posCenter;
                card.tr.DOScale(vOne, 0.2f);
                card.tr.DOLocalMove(new Vector3(numX, 0, 0), 0.3f);
                card.tr.DOLocalRotate(vRotZ180, 0.25f);
                numX += 5.0f;
            }
            string strKombo = (combo.type == 1) ? "Терц" : (combo.type == 2) ? "Берц" : (combo.type == 3) ? "Квинта" : (combo.type == 4) ? "Рамка" : "???";
            trThinks[combo.posPl - 1].GetComponent<ControlElement>().Show(strKombo, (GlobalData.IsMobile || (combo.posPl == currPlayer)) ? false : true);
            SoundManager.Instance.PlaySound(_gGUI.clips[3]);
            yield return new WaitForSeconds((cards.Count <= 3) ? 3.0f : 4.0f);
            for (int i = 0; i < cards.Count; i++) {
                cards[i].tr.parent = tr;
                cards[i].tr.DOScale(GlobalData.IsMobile ? vOne : (!isMy ? tr.localScale : vOne), 0.25f);
                if (((combo.posPl != currPlayer) || isPlayer || isGuest)) {
                    cards[i].bBolvanka = true;
                    cards[i].HideCard();
                }
            }
            StartCoroutine(LayOutCardsDelay(0f, combo.posPl, false));
            cardsPl = null;
            if (combos.Count > 1) {
                yield return new WaitForSeconds(0.55f);
            }
            combos.RemoveAt(0);
        }
        yield return new WaitForSeconds(1.5f);
        _bEndChain = true;
        if (currPlayer == nextPl) {
            myGoing = true;
        }
    }

    private IEnumerator Additive(string[] cards, int numDop, int nextPl) {
        if (numDop == 4) {
            StartCoroutine(HandingOut(0f, 2, _posKoloda, false));
            StartCoroutine(HandingOut(0.5f, 2, _posKoloda, true));
        } else {
            StartCoroutine(HandingOut(0.0f, numDop, _posKoloda, true));
        }
        yield return new WaitForSeconds(1.0f);
        while (!_bEndChain) {
            yield return new WaitForSeconds(0.2f);
        }
        _bEndChain = false;
        if (!isGuest && !isPlayer) {
            SetMyCards(cards);
            yield return new WaitForSeconds(0.2f);
        }
        for (int i = 0; i < numPlayers; i++) {
            LayOutCards(i + 1, true);
        }
        yield return new WaitForSeconds(0.2f);
        while (!_bEndChain) {
            yield return new WaitForSeconds(0.2f);
        }
        StartCoroutine(ShowMyCards(0.0f, currPlayer));
        StartCoroutine(ShowLastStake(1.0f));
        CheckBella();
        _firstMyStep = false;
        CheckBoforeFistStep(nextPl);
    }

    private void CheckBoforeFistStep(int nextPl) {
        if (!_firstMyStep && (currPlayer == nextPl) && !isGuest && !isPlayer) {
            Debug.Log("fist: currPlayer=" + currPlayer + " nextPl=" + nextPl);
            if (!CheckReSetAgain()) {
                MakeCheck7();
            }
            _firstMyStep = true;
        }
    }
    
    private string GetParentName(Card card) {
        string parName = string.Empty;
        if (card.tr.parent.transform.parent != null) {
            parName = card.tr.parent.transform.parent.name;
        } else if (card.tr.parent != null) {
            parName = card.tr.parent.name;
        }
        return parName;
    }
    
    private void SwapMyCards(Transform toMy, string crdName) {
        GlobalData.CARD cardType = ParseCard(crdName);
        Card fCard = _deck.GetCard32(cardType);
        if (fCard == null) {
            string errStr = "swapping is error on: " + crdName + " for:" + toMy.parent.name;
            _mManager.AddLogs(errStr);
            Debug.Log(errStr);
            return;
        }
        Debug.Log("SwapMyCards: crdName=" + crdName + " cardType=" + cardType + " fCard._type=" + fCard._type);
        string parName = GetParentName(fCard);
        if (parName == toMy.parent.name) {
            fCard.bBolvanka = false;
            return;
        }
        Card swapCard = GetBolvanka(toMy);
        if ((fCard == null) || (swapCard == null)) {
            if (fCard == null) {
                string err_01 = "findCard == null: swapCard=" + swapCard.name + " need card=" + crdName;
                _mManager.AddLogs(err_01);
                Debug.Log(err_01);
            } else if (swapCard == null) {
                string err_02 = "swapCard == null: findCard=" + fCard.name + " need card=" + crdName;
                _mManager.AddLogs(err_02);
                Debug.Log(err_02);
            }
        }
        SwappingCards(fCard, swapCard);
        fCard.bBolvanka = false;
    }
    
    private bool SwappingCards(Card from, Card to) {
        if ((from == null) || (to == null)) {
            if (_mManager != null) {
                string strLg = "empy in swapping: " + ((from == null) ? "from=null to:" + to.name : "to=null from:" + from.name);
                _mManager.AddLogs(strLg);
                Debug.Log(strLg);
            } else {
                Debug.Log("empy in swapping: " + ((from == null) ? "from=null to:" + to.name : "to=null from:" + from.name));
            }
            return false;
        }
        Transform tr = from.tr.parent;
        Vector3 pos = new Vector3(from.tr.localPosition.x, from.tr.localPosition.y, from.tr.localPosition.z);
        Vector3 scl = new Vector3(from.tr.localScale.x, from.tr.localScale.y, from.tr.localScale.z);
        Quaternion rot = from.tr.localRotation;
        bool bShow = from.bShow;
        from.tr.parent = to.tr.parent;
        from.tr.localPosition = to.tr.localPosition;
        from.tr.localRotation = to.tr.localRotation;
        from.tr.localScale = to.tr.localScale;
        from.bShow = to.bShow;
        to.tr.parent = tr;
        to.tr.localPosition = pos;
        to.tr.localRotation = rot;
        to.tr.localScale = scl;
        to.bShow = bShow;
        return true;
    }
    
    private Card FindCard(string crdName, ref FindFrom from) {
        GlobalData.CARD cardType = ParseCard(crdName);
        return FindCard(cardType, ref from);
    }
    
    private Card FindCard(GlobalData.CARD cardType, ref FindFrom from) {
        Card fCard = _deck.GetCard32(cardType);
        Transform tParent = fCard.tr.parent;
        if (tParent.parent == null) {
            from = FindFrom.Center;
        } else if (tParent.parent.name == _posKoloda.name) {
            from = FindFrom.Koloda;
        } else if (tParent.parent.name == _pos01Pl.name) {
            from = FindFrom.Player_01;
        } else if (tParent.parent.name == _pos02Pl.name) {
            from = FindFrom.Player_02;
        } else if (tParent.parent.name == _pos03Pl.name) {
            from = FindFrom.Player_03;
        } else if (tParent.parent.name == _pos04Pl.name) {
            from = FindFrom.Player_04;
        } else {
            from = FindFrom.LastStake;
            Debug.Log("FindCard: " + tParent.parent.name);
        }
        Debug.Log("FindCard: cardType=" + cardType + " fCard._type=" + fCard._type + " parent=" + (tParent.parent == null ? "Center" : tParent.parent.name));
        return fCard;
    }
    
    private Card GetBolvanka(Transform from) {
        Card lastCrd = null;
        Card[] colPl = from.GetComponentsInChildren<Card>();
        if (colPl != null) {
            for (int i = colPl.Length - 1; i > -1; i--) {
                Card ccrd = colPl[i];
                if (ccrd.bBolvanka) {
                    lastCrd = ccrd;
                    break;
                }
            }
        }
        colPl = null;
        return lastCrd;
    }
    
    private void SetMyCards(string[] cards) {
        if (currPlayer > 0) {
            Transform tr = GetTr(currPlayer);
            _trMyPl = tr.parent.transform;
            for (int i = 0; i < cards.Length; i++) {
                if (cards[i] != "n_a") {
                    SwapMyCards(tr, cards[i]);
                }
            }
            EndChain();
        }
    }
    
    private bool IsMyCard(Card card) {
        bool isMy = false;
        if ((card == null) || (_trMyPl == null)) {
            return isMy;
        }
        Transform tr = card.tr.parent.transform.parent;
        if (tr == null) {
            return isMy;
        }
        if ((tr.name == _trMyPl.name) && (card.transform.parent.name == "all")) {
            isMy = true;
        }
        return isMy;
    }
    
    private IEnumerator ShowMyCards(float delayTime, int myPos) {
        if (isPlayer || isGuest) {
            _bEndChain = true;
            yield break;
        }
        yield return new WaitForSeconds(delayTime);
        Transform tr = GetTr(myPos);
        Card[] cards = tr.GetComponentsInChildren<Card>();
        for (int i = 0; i < cards.Length; i++) {
            Card card = cards[i];
            if (!card.bShow) {
                if (i == (cards.Length - 1)) {
                    card.tr.DOLocalRotate(new Vector3(card.tr.localEulerAngles.x, card.tr.localEulerAngles.y, 180), 0.3f).OnComplete(EndChain);
                } else {
                    card.tr.DOLocalRotate(new Vector3(card.tr.localEulerAngles.x, card.tr.localEulerAngles.y, 180), 0.3f);
                }
                card.bShow = true;
            }
        }
        cards = null;
    }
    
    private IEnumerator HandingOut(float startDelay, int numCards, Transform trFrom, bool last) {
        yield return new WaitForSeconds(startDelay);
        if (last) {
            _bEndChain = false;
        }
        Transform[] trs = new Transform[numPlayers];
        trs[0] = GetTr(1);
        trs[1] = GetTr(2);
        if (numPlayers > 2) {
            trs[2] = GetTr(3);
        }
        if (numPlayers == 4) {
            trs[3] = GetTr(4);
        }
        SoundManager.Instance.PlaySound(_gGUI.clips[0]);
        Card[] cards = trFrom.GetComponentsInChildren<Card>();
        int numCard = 0;
        float delay = 0;
        int index = 1;
        if (cards.Length > 0) {
            for (int i = 0; i < numCards; i++) {
                int length = 1;
                for (int pl = 0; pl < numPlayers; pl++) {
                    Transform tr = trs[pl];
                    bool isMy = ((currPlayer == (pl + 1)) && !isPlayer && !isGuest) ? true : false;
                    bool bLast = (last && (length == trs.Length) && (index == numCards)) ? true : false;
                    if (cards[numCard].bShow) {
                        cards[numCard].HideCard();
                        cards[numCard].bShow = false;
                    }
                    MoveCardToPlayer(tr, cards[numCard], delay, isMy, bLast);
                    numCard++; length++;
                }
                index++; delay += 0.2f;
            }
        } else {
            _bEndChain = true;
        }
    }
    
    private IEnumerator TakeCardBack(Card card, int posPl) {
        nextTimerHit = Time.time + 0.55f;
        yield return new WaitForSeconds(0.30f);
        if (card == null) {
            yield break;
        }
        SoundManager.Instance.PlaySound02(_gGUI.clips[1]);
        _numCardsCenter--;
        Transform tr = GetTr(posPl);
        bool isMy = (posPl == currPlayer) ? true : false;
        card.tr.parent = tr;
        card.tr.DOKill(false);
        card.tr.DOLocalMove(card.oldPos, 0.25f);
        card.tr.DOScale(GlobalData.IsMobile ? vOne : (!isMy ? tr.localScale : vOne), 0.2f);
        card.tr.DOLocalRotate(card.oldRot, 0.2f);
        _selMyCard = null;
    }
    
    private void MoveCardToPlayer(Transform tr, Card card, float delay, bool bMy, bool last) {
        card.tr.parent = tr;
        Sequence sequence = DOTween.Sequence();
        sequence.AppendInterval(delay);
        sequence.Append(card.tr.DOScale(GlobalData.IsMobile ? vOne : (!bMy ? tr.localScale : vOne), 0.5f));
        sequence.Append(card.tr.DOLocalMove(vYOne, 0.5f));
        if (last) {
            sequence.OnComplete(EndChain);
        }
    }
    
    private IEnumerator LayOutCardsDelay(float delayTime, int posPl, bool last) {
        yield return new WaitForSeconds(delayTime);
        LayOutCards(posPl, last);
    }

    private float LayOutCards(int posPl, bool last) {
        Transform _trSortCards = (posPl == 1) ? _pos01Pl : _pos02Pl;
        if (posPl == 3) {
            _trSortCards = _pos03Pl;
        } else if (posPl == 4) {
            _trSortCards = _pos04Pl;
        }
        Transform tr = GetTr(posPl);
        Card[] cards = tr.GetComponentsInChildren<Card>();
        Transform trParent = _trSortCards.Find("sort").Find(("" + cards.Length));
        int length = 1;
        float delay = 0;
        if (GlobalData.IsMobile) {
            if (posPl == currPlayer) {
                List<Card> _myCrds = cards.ToList();
                _deck.SortingCards(_myCrds, 0, _myCrds.Count - 1);
                _selMyCard = null;
                cards = _myCrds.ToArray();
            }
            int hMinus = (cards.Length % 2 == 0) ? cards.Length / 2 : (cards.Length - 1) / 2 + 1;
            float vBeta1 = (cards.Length > 11) ? (11 - cards.Length) * 0.2f : 0;
            float xOnt = 0;
            float yOnt = 0;
            float zOnt = 0;
            float vOnt = 0;
            for (int i = hMinus - 1; i >= 0; i--) {
                Card card = cards[i];
                Sequence mySequence = DOTween.Sequence();
                mySequence.Append(card.tr.DOLocalRotate(new Vector3(0, vOnt, card.tr.localEulerAngles.z), 0.3f));
                mySequence.Append(card.tr.DOLocalMove(new Vector3(xOnt, yOnt, zOnt), 0.2f));
                xOnt -= 2.7f + vBeta1 - ((posPl == currPlayer) ? 0 : cards.Length * 0.2f);
                yOnt -= 0.1f;
                zOnt -= (posPl == currPlayer) ? 0.35f : 0.2f;
                vOnt -= 3 - (hMinus - i) * 0.5f;
                delay += 0.1f;
            }
            xOnt = yOnt = zOnt = vOnt = 0;
            for (int i = hMinus; i < cards.Length; i++) {
                xOnt += 2.7f + vBeta1 - ((posPl == currPlayer) ? 0 : cards.Length * 0.2f);
                yOnt += 0.1f;
                zOnt -= (posPl == currPlayer) ? 0.35f : 0.2f;
                vOnt += 3 + (hMinus - i) * 0.5f;
                Card card = cards[i];
                Sequence mySequence = DOTween.Sequence();
                mySequence.Append(card.tr.DOLocalRotate(new Vector3(0, vOnt, card.tr.localEulerAngles.z), 0.3f));
                mySequence.Append(card.tr.DOLocalMove(new Vector3(xOnt, yOnt, zOnt), 0.2f));
                delay += 0.1f;
            }
            EndChain();
            return delay + 0.3f;
        }
        if (posPl == currPlayer) {
            List<Card> _myCrds = new List<Card>();
            foreach (Card crd in cards) {
                _myCrds.Add(crd);
            }
            _deck.SortingCards(_myCrds, 0, _myCrds.Count - 1);
            _selMyCard = null;
            for (int i = 0; i < _myCrds.Count; i++) {
                Card card = _myCrds[i];
                bool conLast = ((length == cards.Length) && last) ? true : false;
                Transform tParent = trParent.Find(("" + length));
                if (conLast) {
					card.tr.DOLocalRotate(new Vector3(0, tParent.localEulerAngles.y, card.tr.localEulerAngles.z), 0.2f);
                    card.tr.DOLocalMove(tParent.localPosition, 0.2f).OnComplete(EndChain);
                } else {
                    card.tr.DOLocalRotate(new Vector3(0, tParent.localEulerAngles.y, card.tr.localEulerAngles.z), 0.2f);
                    card.tr.DOLocalMove(tParent.localPosition, 0.2f);
                }
                delay += 0.1f;
                length++;
            }
            if (_myCrds.Count == 0 && last) {
                EndChain();
            }
            cards = null;
            _myCrds.Clear();
        } else {
            for (int i = 0; i < cards.Length; i++) {
                Card card = cards[i];
                bool conLast = ((length == cards.Length) && last) ? true : false;
                Transform tParent = trParent.Find(("" + length));
				if (conLast) {
					card.tr.DOLocalMove(tParent.localPosition, 0.2f);
					card.tr.DOLocalRotate(new Vector3(0.0f, tParent.localEulerAngles.y, card.tr.localEulerAngles.z), 0.3f).OnComplete(EndChain);
                } else {
					card.tr.DOLocalMove(tParent.localPosition, 0.2f);
					card.tr.DOLocalRotate(new Vector3(0.0f, tParent.localEulerAngles.y, card.tr.localEulerAngles.z), 0.3f);
                }
                delay += 0.1f;
                length++;
            }
            if (cards.Length == 0 && last) {
                EndChain();
            }
            cards = null;
        }
        return (delay + 0.3f);
    }

    private IEnumerator MoveLeftToColoda(float delayTime) {
        yield return new WaitForSeconds(delayTime);
        Card[] leftCards = _posCenter.GetComponentsInChildren<Card>();
        for (int i = 0; i < leftCards.Length; i++) {
            leftCards[i].tr.parent = _posKoloda.FindChild("all");
        }
        int index = 1;
        int max = leftCards.Length;
        foreach (Card card in leftCards) {
            Sequence mySequence = DOTween.Sequence();
            mySequence.Append(card.tr.DOLocalMove(new Vector3(0f, card.tr.localPosition.y, 0f), 0.5f));
            if (index == max) {
                mySequence.OnComplete(EndChain);
            }
            index++;
        }
    }
    
    private IEnumerator ShowTrump(float delayTime) {
        yield return new WaitForSeconds(delayTime);
        FindFrom from = FindFrom.No;
        Card needCard = FindCard(strTrump, ref from);
        Card[] leftCards = _posKoloda.FindChild("all").GetComponentsInChildren<Card>();
        SwappingCards(leftCards[0], needCard);
        Transform trTrump = _posKoloda.FindChild("trump");
        needCard.tr.parent = trTrump;
        Sequence mySequence = DOTween.Sequence();
        mySequence.Append(needCard.tr.DOLocalMove(vZero, 0.2f));
        mySequence.Append(needCard.tr.DOLocalRotate(new Vector3(0, 270, 180), 0.3f));
        mySequence.OnComplete(EndChain);
        needCard.bShow = true;
        trumpTable = needCard.GetTrumpForServer();
        leftCards = null;
    }

    private bool IsShowBella(Card card) {
        if (!_bBella || card == null || isGuest || isPlayer) {
            return false;
        }
        bool show = false;
        if (card._cadrType == GlobalData.CARD_SIMPLE.Queen || card._cadrType == GlobalData.CARD_SIMPLE.King) {
            GlobalData.CARD_SUIT sBella = Card.GetSuit(trumpTable);
            if (card._suit == sBella) {
                trBella.gameObject.SetActive(true);
                GlobalData.game_3d_click = false;
                show = true;
            }
        }
        return show;
    }

	private void CheckBella()
	{
		if (currPlayer == -1)
		{
			return;
		}

		GlobalData.CARD_SUIT bellaSuit = Card.GetSuit(trumpTable);

		bool isKing = false;
		bool isQueen = false;

		Card[] cards = _trMyPl.GetComponentsInChildren<Card>();
		foreach (Card card in cards) {
			if (card._suit == bellaSuit && card._cadrType == GlobalData.CARD_SIMPLE.Queen) {
				isQueen = true;
			} else if (card._suit == bellaSuit && card._cadrType == GlobalData.CARD_SIMPLE.King) {
				isKing = true;
			}
			if (isQueen && isKing) {
				break;
			}
		}

		if (isQueen && isKing) {
			_bBella = true;
		}
	}

    public void BellaMessage(bool state) {
        if (_bYesCombo) {
            if (state) {
                StartCoroutine(SendDoHod("combo", null));
            }
            _bYesCombo = false;
            trBella.FindChild("txt").GetComponent<UILabel>().text = ("Объявить Беллу?");
            GlobalData.game_3d_click = true;
        } else if (_bBella) {
            if (state) {
                trThinks[currPlayer - 1].GetComponent<ControlElement>().Show("Белла!", false);
                myGoing = false;
                StartCoroutine(SendDoHod(_throwCard._type + "," + "b", new Action(RemoveBella)));
            } else {
                StartCoroutine(SendDoHod(_throwCard._type.ToString(), null));
            }
            nextTimerHit = Time.time + 0.5f;
            GlobalData.game_3d_click = false;
        } else {
            GlobalData.game_3d_click = true;
        }
    }
    
    private void RemoveBella() {
        _bBella = false;
    }
    
    private IEnumerator ShowLastStake(float delayTime) {
        yield return new WaitForSeconds(delayTime);
        trLastStake.gameObject.SetActive(true);
    }
    
    private IEnumerator SetLastStake(float delayTime, Card[] cards) {
        yield return new WaitForSeconds(delayTime);
        Card[] cardsOld = trLastStake.GetComponentsInChildren<Card>();
        if (cardsOld != null && cardsOld.Length > 0) {
            for (int i = 0; i < cardsOld.Length; i++) {
                Card card = cardsOld[i];
                Sequence mySequence = DOTween.Sequence();
                mySequence.Append(card.tr.DOLocalMove(new Vector3(149f, -12.0f, 0f), 0.2f));
                mySequence.AppendInterval(0.1f);
                mySequence.Append(card.tr.DOLocalRotate(vZero, 0.1f));
            }
        }
        yield return new WaitForSeconds(0.3f);
        int layer = LayerMask.NameToLayer("2D UI");
        Vector3 vRot90 = new Vector3(90, 0, 0);
        for (int i = 0; i < cards.Length; i++) {
            Card card = cards[i];
            card.tr.SetParent(trLastStake);
            card.tr.FindChild("img").gameObject.layer = layer;
            card.tr.localEulerAngles = vRot90;
            card.tr.localPosition = new Vector3(149f, -12.0f, 0f);
            card.tr.DOKill(false);
            Sequence mySequence = DOTween.Sequence();
            mySequence.AppendInterval(0.1f);
            if (cards.Length == 4) {
                card.tr.localScale = new Vector3(10.0f, 1.0f, 11.0f);
                if (i == 0) {
                    mySequence.Append(card.tr.DOLocalMove(new Vector3(-84f, -12.0f, 0f), 0.3f));
                }
                if (i == 1) {
                    mySequence.Append(card.tr.DOLocalMove(new Vector3(-27f, -12.0f, 0f), 0.3f));
                }
                if (i == 2) {
                    mySequence.Append(card.tr.DOLocalMove(new Vector3(31f, -12.0f, 0f), 0.3f));
                }
                if (i == 3) {
                    mySequence.Append(card.tr.DOLocalMove(new Vector3(89f, -12.0f, 0f), 0.3f));
                }
            } else if (cards.Length == 3) {
                card.tr.localScale = new Vector3(12.0f, 1.0f, 12.0f);
                if (i == 0) {
                    mySequence.Append(card.tr.DOLocalMove(new Vector3(-68f, -12.0f, 0f), 0.3f));
                }
                if (i == 1) {
                    mySequence.Append(card.tr.DOLocalMove(new Vector3(0f, -12.0f, 0f), 0.3f));
                }
                if (i == 2) {
                    mySequence.Append(card.tr.DOLocalMove(new Vector3(68f, -12.0f, 0f), 0.3f));
                }
             } else if (cards.Length == 2) {
                    card.tr.localScale = new Vector3(12.0f, 1.0f, 12.0f);
                    if (i == 0) {
                        mySequence.Append(card.tr.DOLocalMove(new Vector3(-33f, -12.0f, 0f), 0.3f));
                    }
                    if (i == 1) {
                        mySequence.Append(card.tr.DOLocalMove(new Vector3(34f, -12.0f, 0f), 0.3f));
                    }
            }
        }
    }

    private void Make_7s_Exchange(int posPl, string c7) {
        Transform _trMy = GetTr(posPl);
        Card trump = _posKoloda.FindChild("trump").GetComponentsInChildren<Card>()[0];
        bool isMy = ((posPl == currPlayer) && !isPlayer && !isGuest) ? true : false;
        if ((posPl == 1) || (posPl == 2)) {
            iTween.RotateTo(trump.gameObject, iTween.Hash("y", 0, "z", isMy ? 180 : 0, "delay", 0.05f, "time", 0.2f));
        }
        trump.tr.parent = _trMy;
        trump.tr.DOScale((GlobalData.IsMobile ? vOne : (!isMy ? _trMy.localScale : vOne)), 0.25f);
        if (posPl != currPlayer) {
            trump.HideCard();
        }
        StartCoroutine(LayOutCardsDelay(0.2f, posPl, true));
        if (_exchangeCard == null) {
            FindFrom _ffFrom = FindFrom.No;
            _exchangeCard = FindCard(c7, ref _ffFrom);
            if (_exchangeCard == null) {
                _mManager.AddLogs("can't find card: " + c7);
            } else if ((int)_ffFrom != posPl) {
                Transform pTr = GetTr(posPl);
                Card swapCard = GetBolvanka(pTr);
                SwappingCards(swapCard, _exchangeCard);
            }
        }
        if (_exchangeCard != null) {
            _exchangeCard.tr.parent = _posKoloda.FindChild("trump");
            _exchangeCard.bShow = true;
            _exchangeCard.tr.DOScale(vOne, 0.6f);
            _exchangeCard.tr.DOLocalRotate(new Vector3(0, 270, 180), 0.6f);
            _exchangeCard.tr.DOLocalMove(vZero, 0.8f).OnComplete(EndChain);
        }
        if (!isGuest && !isPlayer) {
            GlobalData.game_3d_click = true;
        }
    }

    private void MakeCheck7() {
        if (numPlayers != 4) {
            if (Check7Exchange()) {
                _trExchange7.gameObject.SetActive(true);
                GlobalData.game_3d_click = false;
            }
        }
    }
    
    private bool Check7Exchange() {
        bool can7Exchange = false;
        Card[] arCard = _posKoloda.FindChild("trump").GetComponentsInChildren<Card>();
        GlobalData.CARD_SUIT koloda7 = arCard[0]._suit;
        GlobalData.CARD_SUIT svaha = Card.GetSuit(trumpTable);

        Transform pl_M = GetTr(currPlayer);
        Card[] my_cards = pl_M.GetComponentsInChildren<Card>();
        foreach (Card crd in my_cards) {
            if ((crd._suit == koloda7) && (crd._suit == svaha) && (crd._cadrType == GlobalData.CARD_SIMPLE._7)) {
                _exchangeCard = crd; can7Exchange = true;
                break;
            }
        }
        return can7Exchange;
    }
    
    public override void Change7() {
        StartCoroutine(SendDoHod("replace", null));
        _trExchange7.gameObject.SetActive(false);
    }
    
    public override void CanselChange7() {
        StartCoroutine(SendDoHod("notreplace", null));
        _trExchange7.gameObject.SetActive(false);
        GlobalData.game_3d_click = true;
    }
    
    private bool CheckReSetAgain() {
        bool check = false;
        Transform _pos_04 = GetTr(currPlayer);
        Card[] my_cards = _pos_04.GetComponentsInChildren<Card>();
        int num_7 = my_cards.Count(card => card._cadrType == GlobalData.CARD_SIMPLE._7);
        if (num_7 == 4) {
            check = true;
            _trReSetAgain.gameObject.SetActive(true);
            GlobalData.game_3d_click = false;
        }
        return check;
    }

    public override void ReSetCards() {
        StartCoroutine(SendDoHod("newgame", null));
        _trReSetAgain.gameObject.SetActive(false);
    }

    public override void CanselReSetCards() {
        _trReSetAgain.gameObject.SetActive(false);
        GlobalData.game_3d_click = true;
        MakeCheck7();
    }

    private void EndChain() {
        _bEndChain = true;
        if (!_bRestarting) {
            waitingStep = false;
        }
    }

    private Transform GetTr(int posPl) {
        Transform _pl = (posPl == 1) ? _pos01Pl : _pos02Pl;
        if (posPl == 3) {
            _pl = _pos03Pl;
        } else if (posPl == 4) {
            _pl = _pos04Pl;
        }
        Transform _tr = _pl.Find("all");
        return _tr;
    }

    private void SetUsersPos() {
        int u = isGuest ? 1 : currPlayer;
        if (GlobalData.IsMobile) {
            if ((numPlayers == 3 || numPlayers == 4) && currPlayer == 1) {
                _pos01Pl.position = new Vector3(694.24f, 123.00f, -934.0f);
            }
            if ((numPlayers == 3 || numPlayers == 4) && currPlayer == 2) {
                _pos02Pl.position = new Vector3(694.24f, 123.00f, -934.0f);
                _pos02Pl.Find("all").localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
            }
            if ((numPlayers == 3 || numPlayers == 4) && currPlayer == 3) {
                _pos03Pl.position = new Vector3(694.24f, 123.00f, -934.0f);
                _pos03Pl.Find("all").localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
            }
            if ((numPlayers == 4) && currPlayer == 4) {
                _pos04Pl.position = new Vector3(694.24f, 123.00f, -934.0f);
                _pos04Pl.Find("all").localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
            }
            for (int i = 0; i < numPlayers; i++) {
                FullAvasPosOnly(i + 1, u, numPlayers);
            }
        } else {
            Transform[] colPls = new Transform[numPlayers];
            colPls[0] = _pos01Pl;
            colPls[1] = _pos02Pl;
            if (numPlayers > 2) {
                colPls[2] = _pos03Pl;
            }
            if (numPlayers == 4) {
                colPls[3] = _pos04Pl;
            }
            int j = 1;
            foreach (Transform _pl in colPls) {
                GetPlayerPosOnCards(_pl, j, u, numPlayers);
                j++;
            }
            SetAvasPos(u, numPlayers);
        }
    }

	private void ScaleUsersPos() {
		Transform[] colPls = new Transform[numPlayers];
		colPls[0] = _pos01Pl;
		colPls[1] = _pos02Pl;
		if (numPlayers > 2) {
			colPls[2] = _pos03Pl;
		}
		if (numPlayers == 4) {
			colPls[3] = _pos04Pl;
		}
		
        int u = isGuest ? 1 : currPlayer;
        if (GlobalData.IsMobile) {
            if (numPlayers == 2) {
                Vector3 vMinus = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
                Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(vMinus.x, vMinus.y, 3));
                if (u == 1) {
                    _pos02Pl.position = new Vector3(_v3s.x + 0.5f, _v3s.y, _v3s.z - 2.6f);
                } else {
                    _pos01Pl.position = new Vector3(_v3s.x - 0.5f, _v3s.y, _v3s.z + 2.6f);
                }
            } else if ((numPlayers == 3) && (u == 1)) {
                Vector3 mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                Vector3 actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos02Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
                mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos03Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                _pos03Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
            } else if ((numPlayers == 3) && (u == 2)) {
                Vector3 mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                Vector3 actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos01Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
                _pos01Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos03Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                _pos03Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
            } else if ((numPlayers == 3) && (u == 3)) {
                Vector3 mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                Vector3 actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos01Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
                _pos01Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos02Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                _pos02Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
            } else if ((numPlayers == 4) && (u == 1)) {
                Vector3 mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                Vector3 actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos02Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                _pos02Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
                mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
                actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos03Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                _pos03Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
                mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos04Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                _pos04Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
            } else if ((numPlayers == 4) && (u == 2)) {
                Vector3 mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                Vector3 actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos01Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                _pos01Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
                mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos03Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                _pos03Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
                mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
                actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos04Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                _pos04Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
            } else if ((numPlayers == 4) && (u == 3)) {
                Vector3 mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
                Vector3 actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos01Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                _pos01Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
                mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos02Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                _pos02Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
                mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos04Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                _pos04Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
            } else if ((numPlayers == 4) && (u == 4)) {
                Vector3 mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_03.position);
                Vector3 actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos01Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                _pos01Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
                mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_02.position);
                actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos02Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                _pos02Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
                mG = _cameraGui2D.WorldToScreenPoint(_gGUI.trAva_04.position);
                actO = _camera.ScreenToWorldPoint(new Vector3(mG.x, mG.y, 3));
                _pos03Pl.Find("all").localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                _pos03Pl.position = new Vector3(actO.x + 0.5f, actO.y, actO.z - 2.6f);
            }
        } else {
            GameObject goUIRoot = GameObject.FindGameObjectWithTag("UI Root");
            Transform trAvaPoses = goUIRoot.transform.Find("avaPoses");
            Transform trPos4Ava = trAvaPoses.Find("4");
            Transform trPos3Ava = trAvaPoses.Find("3");
            int mX = 1;
            for (int i = 0; i < colPls.Length; i++) {
                Transform _pl = colPls[i];
                if (numPlayers == 4 && u == 1) {
                    if (mX == 2) {
                        Transform _team = trPos4Ava.Find("2");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x + 10, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(3.0f, -10.0f, 3.59f);
                        txtCount[1].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 3) {
                        Transform _team = trPos4Ava.Find("3");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(3.0f, -10.0f, 3.0f);
                        txtCount[2].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 4) {
                        Transform _team = trPos4Ava.Find("4");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x - 10, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(-3.79f, -10.0f, 3.63f);
                        txtCount[3].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 1) {
                        _pl.Find("stake").localPosition = new Vector3(-7.21f, -10.0f, 4.37f);
                        txtCount[0].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    }
                } else if (numPlayers == 4 && u == 2) {
                    if (mX == 1) {
                        Transform _team = trPos4Ava.Find("4");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x - 10, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(-3.79f, -10.0f, 3.63f);
                        txtCount[0].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 3) {
                        Transform _team = trPos4Ava.Find("2");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x + 10, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(3.0f, -10.0f, 3.59f);
                        txtCount[2].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 4) {
                        Transform _team = trPos4Ava.Find("3");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(3.0f, -10.0f, 3.0f);
                        txtCount[3].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 2) {
                        _pl.Find("stake").localPosition = new Vector3(-7.21f, -10.0f, 4.37f);
                        txtCount[1].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    }
                } else if (numPlayers == 4 && u == 3) {
                    if (mX == 1) {
                        Transform _team = trPos4Ava.Find("3");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(3.0f, -10.0f, 3.0f);
                        txtCount[0].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 2) {
                        Transform _team = trPos4Ava.Find("4");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x + 10, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(-3.79f, -10.0f, 3.63f);
                        txtCount[1].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 4) {
                        Transform _team = trPos4Ava.Find("2");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x - 10, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(3.0f, -10.0f, 3.59f);
                        txtCount[3].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 3) {
                        _pl.Find("stake").localPosition = new Vector3(-7.21f, -10.0f, 4.37f);
                        txtCount[2].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    }
                } else if ((numPlayers == 4) && (u == 4)) {
                    if (mX == 1) {
                        Transform _team = trPos4Ava.Find("2");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x - 10, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(3.0f, -10.0f, 3.59f);
                        txtCount[0].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 2) {
                        Transform _team = trPos4Ava.Find("3");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(3.0f, -10.0f, 3.0f);
                        txtCount[1].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 3) {
                        Transform _team = trPos4Ava.Find("4");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x + 10, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(-3.79f, -10.0f, 3.63f);
                        txtCount[2].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 4) {
                        _pl.Find("stake").localPosition = new Vector3(-7.21f, -10.0f, 4.37f);
                        txtCount[3].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    }
                } else if (numPlayers == 3 && u == 1) {
                    if (mX == 2) {
                        Transform _team = trPos3Ava.Find("2");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x + 10, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(2.96f, -10.0f, 3.13f);
                        txtCount[1].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 3) {
                        Transform _team = trPos3Ava.Find("3");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x - 10, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(-3.08f, -10.0f, 3.47f);
                        txtCount[2].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 1) {
                        _pl.Find("stake").localPosition = new Vector3(-7.21f, -10.0f, 4.37f);
                        txtCount[0].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    }
                } else if (numPlayers == 3 && u == 2) {
                    if (mX == 1) {
                        Transform _team = trPos3Ava.Find("3");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x - 10, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(-3.71f, -10.0f, 3.59f);
                        txtCount[0].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 3) {
                        Transform _team = trPos3Ava.Find("2");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x + 10, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(3.17f, -10.0f, 3.59f);
                        txtCount[2].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 2) {
                        _pl.Find("stake").localPosition = new Vector3(-7.21f, -10.0f, 4.37f);
                        txtCount[1].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    }
                } else if (numPlayers == 3 && u == 3) {
                    if (mX == 1) {
                        Transform _team = trPos3Ava.Find("2");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x + 10, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(3.17f, -10.0f, 3.59f);
                        txtCount[0].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 2) {
                        Transform _team = trPos3Ava.Find("3");
                        Vector3 _v = _cameraGui2D.WorldToScreenPoint(_team.position);
                        Vector3 _v3s = _camera.ScreenToWorldPoint(new Vector3(_v.x - 10, _v.y - 50, 3));
                        _pl.position = new Vector3(_v3s.x, _pl.position.y, _v3s.z);
                        _pl.Find("stake").localPosition = new Vector3(-3.71f, -10.0f, 3.59f);
                        txtCount[1].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    } else if (mX == 3) {
                        _pl.Find("stake").localPosition = new Vector3(-7.21f, -10.0f, 4.37f);
                        txtCount[2].transform.position = GlobalData.Get2dPos(_camera, _pl.Find("stake").TransformPoint(vZero), _cameraGui2D);
                    }
                }
                mX++;
            }
        }
    }
    
    private IEnumerator ToStake(float delayTime, int toPl) {
        Card[] cards = _posCenter.GetComponentsInChildren<Card>();
        yield return new WaitForSeconds(0.3f);
        Transform trPos = (toPl == 1) ? _pos01Pl : _pos02Pl;
        if (toPl == 3) {
            trPos = _pos03Pl;
        } else if (toPl == 4) {
            trPos = _pos04Pl;
        }
        Transform trStake = trPos.FindChild("stake");
        if (!trStake.gameObject.activeSelf) {
            trStake.gameObject.GetComponent<Renderer>().enabled = false;
            trStake.gameObject.SetActive(true);
        }
		
        for (int i = 0; i < cards.Length; i++) {
            cards[i].tr.parent = trStake;
        }
        yield return new WaitForSeconds(delayTime - 0.3f);
        SoundManager.Instance.PlaySound(_gGUI.clips[2]);
		
        for (int i = 0; i < cards.Length; i++) {
            Card card = cards[i];
            card.bShow = false;
            Sequence mySequence = DOTween.Sequence();
            mySequence.Append(card.tr.DOLocalRotate(vRotZ360, 0.2f));
            mySequence.Append(card.tr.DOLocalMove(vZero, 0.3f));
            mySequence.Append(card.tr.DOScale(vOne, 0.3f));
        }
        StartCoroutine(SetLastStake(1.0f, cards));
        yield return new WaitForSeconds(0.7f);
        trStake.gameObject.GetComponent<Renderer>().enabled = true;
    }
    
    private void DoStake(int toPl) {
        Transform _trPos = (toPl == 1) ? _pos01Pl : _pos02Pl;
        if (toPl == 3) {
            _trPos = _pos03Pl;
        } else if (toPl == 4) {
            _trPos = _pos04Pl;
        }
        Transform trStake = _trPos.FindChild("stake");
        if (!trStake.gameObject.activeSelf) {
            trStake.gameObject.GetComponent<Renderer>().enabled = false;
        }
        Card[] cards = _posCenter.GetComponentsInChildren<Card>();
        for (int i = 0; i < cards.Length; i++) {
            Card card = cards[i];
            card.tr.parent = trStake;
            card.bShow = false;
            Sequence mySequence = DOTween.Sequence();
            mySequence.Append(card.tr.DOLocalRotate(vRotZ360, 0.2f));
            mySequence.Append(card.tr.DOLocalMove(vZero, 0.3f));
            mySequence.Append(card.tr.DOScale(vOne, 0.3f));
        }
        StartCoroutine(SetLastStake(1.0f, cards));
        _numCardsCenter = 0;
        trStake.gameObject.GetComponent<Renderer>().enabled = true;
    }

	private readonly Vector3 _v06 = new Vector3(0f, 0f, 0.6f);
	private readonly Vector3 v9 = new Vector3(0f, 0f, 8f);
	
	private readonly Vector3 v_47 = new Vector3(0f, 0f, -4.7f);
	private readonly Vector3 v_68 = new Vector3(0f, 0f, -6.8f);
	private readonly Vector3 _v496 = new Vector3(-6.4f, 0f, 1.03f);
	private readonly Vector3 v496 = new Vector3(6.4f, 0f, 1.03f);
	private readonly Vector3 _v751 = new Vector3(-7.51f, 0f, -0.91f);
	private readonly Vector3 _vZ1 = new Vector3(0f, 0f, 1f);
}
