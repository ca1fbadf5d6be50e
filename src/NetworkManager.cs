/*
 * Wraps the game's HTTP API in one persistent singleton. Each public method starts a coroutine
 * that posts a WWWForm with api and func fields, usually with the hash from MainManager, to
 * GlobalData.URL. It waits for the reply and passes its text, sometimes prefixed with request
 * values, to the caller's handler in AnswerWebParams. Failed requests are only logged, so a
 * handler runs only after a reply with no error. The random-search and table methods share
 * _typeRandomGame, _typeTableGame, _timerRandomGame and _checkGame: a successful join records a
 * tid, the exit calls reset it to -1, and GameChecking polls games_check until a result arrives or
 * an exit clears _checkGame.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// All requests run as coroutines on this component, so they run only while this object is alive
/// and enabled. DontDestroyOnLoad in Awake keeps that object, and its running requests, across
/// scene loads.
/// </summary>
public class NetworkManager : MonoBehaviour
{
    /// <summary>
    /// Supplies the request hash, the player's own id, logging, avatar loading and the _baseGame
    /// check in GameChecking. Start looks it up by tag. Coroutines that need it either end at once
    /// or poll once a second until it is set.
    /// </summary>
    private MainManager _mManager;
    /// <summary>
    /// Counts the games_check replies that were neither a result nor ended by _baseGame. For
    /// example, three such replies in a row give 3. It is reset to 0 when a search starts, restarts
    /// or ends, and GetTimerOfRandomGame exposes it.
    /// </summary>
    private float _timerRandomGame;
    /// <summary>
    /// The tid sent with games_go for the pending random search, or -1 when there is none.
    /// PlayRandomGame, TableAdding and TableJoining use it to decide whether a games_exit must be
    /// sent first.
    /// </summary>
    private int _typeRandomGame = -1;
    /// <summary>
    /// The game type of the table the player created or joined, or -1 when not at a table. It holds
    /// no table id, so table exits take the sid from the caller.
    /// </summary>
    private int _typeTableGame = -1;
    /// <summary>
    /// True while a GameChecking loop should keep polling. Any exit method sets it false, and the
    /// loop sees that at its next check and ends.
    /// </summary>
    private bool _checkGame;
    /// <summary>
    /// Number of the newest GameChecking loop; an older one ends at its next check.
    /// </summary>
    private int _checkNumber;
    /// <summary>
    /// Sent as lid with each get_chat request. It is updated from the last record of each usable
    /// reply, and ChatLidReset sets it back to 0.
    /// </summary>
    private int _lid;

    /// <summary>
    /// Set in Awake. If more than one instance wakes, the last one to wake is the one stored here.
    /// </summary>
    public static NetworkManager Instance { get; private set; }

    /// <summary>
    /// Every call of this handler passes this manager as sender. AnswerWebParams.text holds the
    /// reply text, which some methods prefix with request values such as a position or an id.
    /// </summary>
    public delegate void NewRequestEventHandler(object sender, AnswerWebParams sendParams);
    /// <summary>
    /// Used only by the UserGetInfo path. The Transform passed in is handed back unchanged with the
    /// reply, so the caller can route the answer to a specific scene object.
    /// </summary>
    public delegate void NewRequestObjectHandler(object sender, AnswerWebParams sendParams, Transform trObject);



    private void Awake()
    {
        // Set in Awake rather than Start, so other components can reach Instance from their own
        // Start.
        Instance = this;
        DontDestroyOnLoad(this);
    }

    private void Start()
    {
        // Only searches when no manager has been set yet. If no object carries the MainManager
        // tag, the field stays null, and the coroutines that wait for it keep polling.
        if (_mManager == null)
        {
            var objManager = GameObject.FindGameObjectWithTag("MainManager");
            if (objManager != null)
                _mManager = objManager.GetComponent<MainManager>();
        }
    }

    //------------------------------------------------------ AUTH
    public void Authorization(NewRequestEventHandler funcAction)
    {
        StartCoroutine(AuthGet(funcAction));
    }
    /// <summary>
    /// Three gates run in order, each polling once a second: MainManager found, then client online,
    /// then a non-empty hash. Only then is the user/auth request sent. The hash is read again when
    /// the form is built.
    /// </summary>
    private IEnumerator AuthGet(NewRequestEventHandler funcAction)
    {
        // Проверка наличия MainManager
        while (_mManager == null)
            yield return new WaitForSeconds(1);

        while (!GlobalData.isOnLine)
            yield return new WaitForSeconds(1);

        // Проверка наличия hash ключа
        while (string.IsNullOrEmpty(_mManager.GetHash()))
            yield return new WaitForSeconds(1);

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "auth");
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        // Yielding the WWW suspends the coroutine until the request completes. A non-null error
        // means the request failed, and the handler is then skipped.
        yield return www;

        if (www.error != null)
        {
            Debug.Log("auth=" + www.error);
        }
        else
        {
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        // Dispose runs after the handler. The reply string has already been copied into
        // AnswerWebParams, so the handler does not depend on the WWW object.
        www.Dispose();
    }

    //------------------------------------------------------ USER
    public void IsUserAdmin(NewRequestEventHandler funcAction)
    {
        StartCoroutine(UserAdmin(funcAction));
    }
    /// <summary>
    /// Uses the same three gates as AuthGet (manager, online, hash) before sending user/is_admin.
    /// The raw reply goes to the handler.
    /// </summary>
    private IEnumerator UserAdmin(NewRequestEventHandler funcAction)
    {
        // Проверка наличия MainManager
        while (_mManager == null)
            yield return new WaitForSeconds(1);

        while (!GlobalData.isOnLine)
            yield return new WaitForSeconds(1);

        // Проверка наличия hash ключа
        while (string.IsNullOrEmpty(_mManager.GetHash()))
            yield return new WaitForSeconds(1);

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "is_admin");
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("is_admin=" + www.error);
        }
        else
        {
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    public void GetUserInfo(NewRequestEventHandler funcAction)
    {
        StartCoroutine(UserInfo(funcAction));
    }

    /// <summary>
    /// Overload without an id. It waits for manager, online state and hash before sending user/info
    /// for the current user.
    /// </summary>
    private IEnumerator UserInfo(NewRequestEventHandler funcAction)
    {
        // Проверка наличия MainManager
        while (_mManager == null)
            yield return new WaitForSeconds(1);

        while (!GlobalData.isOnLine)
            yield return new WaitForSeconds(1);

        // Проверка наличия hash ключа
        while (string.IsNullOrEmpty(_mManager.GetHash()))
            yield return new WaitForSeconds(1);

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "info");
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("info_profile=" + www.error);
        }
        else
        {
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    public void UserGetInfo(NewRequestObjectHandler funcAction, int id, Transform tr, int posPl)
    {
        // An id of 0 is ignored: no request is made and the handler is never called.
        if (id == 0) return;
        StartCoroutine(UserInfo(funcAction, id, tr, posPl));
    }

    /// <summary>
    /// Unlike the overload without an id, this one waits only for MainManager. It does not wait for
    /// online state or a hash, so the hash field may be empty when it is sent.
    /// </summary>
    private IEnumerator UserInfo(NewRequestObjectHandler funcAction, int id, Transform tr, int posPl)
    {
        // Проверка наличия MainManager
        while (_mManager == null)
            yield return new WaitForSeconds(1);

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "user_info");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", id);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("info_profile=" + www.error);
        }
        else
        {
            // The position and id are prefixed to the reply with ';'. For example, posPl 2, id 15
            // and reply "x" give "2;15;x".
            string textResult = posPl + ";" + id + ";" + www.text;
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = textResult }, tr);
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    public void GetNumUsersOnLine(NewRequestEventHandler funcAction)
    {
        StartCoroutine(GetNumPlayers(funcAction));
    }
    private IEnumerator GetNumPlayers(NewRequestEventHandler funcAction)
    {
        // Поиск пользователей на сайте
        if (!GlobalData.isOnLine) yield break;

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "online");
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("online Error: " + www.error);
        }
        else
        {
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    public void GameInfo(NewRequestEventHandler funcAction, int tid)
    {
        StartCoroutine(RunningGameInfo(funcAction, tid));
    }

    private IEnumerator RunningGameInfo(NewRequestEventHandler funcAction, int tid)
    {
        // Ends at once without MainManager instead of waiting for it.
        if (_mManager == null) yield break;

        var form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", "main");
        form.AddField("func", "games_info");
        form.AddField("tid", tid);
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("games_info=" + www.error);
        }
        else if (www.text.Length > 0)
        {
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    public void NumPlayersInGames(NewRequestEventHandler funcAction)
    {
        StartCoroutine(PlayersInGames(funcAction));
    }

    private IEnumerator PlayersInGames(NewRequestEventHandler funcAction)
    {
        if (_mManager == null)
            yield break;

        // When offline nothing is sent and the handler is not called.
        if (GlobalData.isOnLine)
        {
            var form = new WWWForm();
            form.AddField("api", "games");
            form.AddField("api_2", "main");
            form.AddField("func", "games_players");
            form.AddField("hash", _mManager.GetHash());

            WWW www = new WWW(GlobalData.URL, form);
            yield return www;

            if (www.error != null)
            {
                Debug.Log("games_players=" + www.error);
            }
            else if (www.text.Length > 0)
            {
                if (funcAction != null)
                {
                    funcAction(this, new AnswerWebParams() { text = www.text });
                }
                else
                {
                    Debug.Log("funcAction is null");
                }
            }
            www.Dispose();
        }
    }

    public void CheckBonus(NewRequestEventHandler funcAction)
    {
        StartCoroutine(CheckingBonus(funcAction));
    }

    /// <summary>
    /// Ends at once without a manager, but waits once a second for the hash before sending
    /// user/bonus. Its errors go to MainManager.AddLogs instead of the Unity console.
    /// </summary>
    private IEnumerator CheckingBonus(NewRequestEventHandler funcAction)
    {
        // Проверка наличия MainManager
        if (_mManager == null)
            yield break;

        // Проверка наличия hash ключа
        while (string.IsNullOrEmpty(_mManager.GetHash()))
            yield return new WaitForSeconds(1);

        // Отправка запроса
        var form = new WWWForm();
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
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Chooses by state. With no search and no table it starts a fresh search. With a pending
    /// search it exits that one and starts again with GlobalData.game_ss_type. With only a table
    /// recorded (_typeRandomGame -1, _typeTableGame not -1) nothing happens and the handler is
    /// never called.
    /// </summary>
    public void PlayRandomGame(NewRequestEventHandler funcAction, string bet, int numPl = 2)
    {
        if (_typeRandomGame == -1 && _typeTableGame == -1)
        {
            StartCoroutine(PlayingRandomGame(funcAction, numPl, bet));
        }
        else if (_typeRandomGame != -1)
        {
            StartCoroutine(CancelOneRandomGameAndRunAnother(funcAction, GlobalData.game_ss_type, numPl, bet));
        }
    }

    public void PayRandomGameCanselTable(NewRequestEventHandler funcAction, int idTable, string bet, int numPl = 2)
    {
        // Always goes through CancelTableGameAndRunRandom. When no table is recorded, that method
        // falls back to PlayRandomGame.
        StartCoroutine(CancelTableGameAndRunRandom(funcAction, idTable, GlobalData.game_ss_type, numPl, bet));
    }

    private IEnumerator PlayingRandomGame(NewRequestEventHandler funcAction, int numPl, string bet)
    {
        if (_mManager == null)
            yield break;

        // The counter restarts for the new search before any wait or request.
        _timerRandomGame = 0;

        // If a search is still pending, games_exit is sent first. This loop polls once a second
        // until CancelGameRandom resets _typeRandomGame, so games_go goes out only after the old
        // search is cleared.
        if (_typeRandomGame != -1)
        {
            StartCoroutine(CancelGameRandom(null));
            while (_typeRandomGame != -1)
            {
                yield return new WaitForSeconds(1);
                Debug.Log("waiting: CancelGameRandom");
            }
        }

        // The tid is read from GlobalData when the request is built, not when PlayRandomGame was
        // called.
        var type = GlobalData.game_ss_type;
        var form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", "main");
        form.AddField("func", "games_go");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("tid", type);
        form.AddField("cp", numPl);
        form.AddField("chips", bet);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("info_profile=" + www.error);
        }
        else
        {
            // Only the exact reply "ok" records the search. Any other text leaves _typeRandomGame
            // unchanged but is still passed to the handler.
            if (www.text == "ok")
                _typeRandomGame = type;

            // Reset even when the reply was not "ok".
            _timerRandomGame = 0;

            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    public void CancelRandomGame(NewRequestEventHandler funcAction)
    {
        StartCoroutine(CancelGameRandom(funcAction));
    }

    private IEnumerator CancelGameRandom(NewRequestEventHandler funcAction)
    {
        if (_mManager == null)
            yield break;

        // With no pending search it logs and ends without a request and without calling the
        // handler. Callers waiting for _typeRandomGame to become -1 therefore see it at once.
        if (_typeRandomGame == -1)
        {
            Debug.Log("CancelGameRandom: _typeRandomGame = -1");
            yield break;
        }

        var form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", "main");
        form.AddField("func", "games_exit");
        form.AddField("tid", _typeRandomGame);
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("games_exit=" + www.error);
        }
        else
        {
            // The state is cleared only after games_exit succeeds. On a request error everything
            // stays as it was, so TableAdding and TableJoining see the search still pending and
            // stop.
            _timerRandomGame = 0;
            _typeRandomGame = -1;
            // Clearing _checkGame ends any running GameChecking loop at its next check.
            _checkGame = false;

            StopCoroutine("GameCheckStart");
            Debug.Log("stop GameCheckStart");

            // The handler runs after the state is cleared, at the end of the current frame.
            yield return new WaitForEndOfFrame();
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("CancelGameRandom: funcAction is null");
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Sends games_exit for the current search and then games_go for gameType. The second request
    /// goes out only if the first had no error. If games_exit fails, the state is unchanged and the
    /// handler is never called.
    /// </summary>
    private IEnumerator CancelOneRandomGameAndRunAnother(NewRequestEventHandler funcAction, int gameType, int numPl, string bet)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();

        form.AddField("api", "games");
        form.AddField("api_2", "main");
        form.AddField("func", "games_exit");
        // The tid sent here is the old pending search, not gameType.
        form.AddField("tid", _typeRandomGame);
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("CancelOneRandomGameAndRunAnother: " + www.error);
            www.Dispose();
        }
        else
        {
            _checkGame = false;

            StopCoroutine("GameCheckStart");
            Debug.Log("stop GameCheckStart");

            yield return new WaitForEndOfFrame();

            _timerRandomGame = 0;

            www.Dispose();

            // The new type is stored before games_go is sent, so _typeRandomGame holds gameType
            // whatever the games_go reply turns out to be.
            _typeRandomGame = gameType;

            form = new WWWForm();
            form.AddField("api", "games");
            form.AddField("api_2", "main");
            form.AddField("func", "games_go");
            form.AddField("hash", _mManager.GetHash());
            form.AddField("tid", _typeRandomGame);
            form.AddField("cp", numPl);
            form.AddField("chips", bet);

            www = new WWW(GlobalData.URL, form);
            yield return www;

            if (www.error != null)
            {
                Debug.Log("info_profile=" + www.error);
            }
            else
            {
                // The counter is reset a second time after the games_go reply, matching
                // PlayingRandomGame.
                _timerRandomGame = 0;

                if (funcAction != null)
                {
                    funcAction(this, new AnswerWebParams() { text = www.text });
                }
                else
                {
                    Debug.Log("funcAction is null");
                }
            }

            www.Dispose();
        }
    }

    /// <summary>
    /// Leaves the table given by idTable with stols/exit, then starts a random search of type
    /// willRandomGame with games_go. The search starts only if the exit had no error.
    /// </summary>
    private IEnumerator CancelTableGameAndRunRandom(NewRequestEventHandler funcAction, int idTable, int willRandomGame, int numPl, string bet)
    {
        if (_mManager == null)
            yield break;

        // With no table recorded, control passes to PlayRandomGame, which sees _typeTableGame -1
        // and either starts a fresh search or restarts the pending one. The first part of that
        // runs before this coroutine ends.
        if (_typeTableGame == -1)
        {
            Debug.Log("_typeTableGame = -1");
            PlayRandomGame(funcAction, bet, numPl);
            yield break;
        }

        var form = new WWWForm();
        form.AddField("api", "stols");
        form.AddField("func", "exit");
        form.AddField("hash", _mManager.GetHash());
        // The sid comes from the caller, because _typeTableGame holds only the game type.
        form.AddField("sid", idTable);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("stols exit: " + www.error);
            www.Dispose();
        }
        else
        {
            // Ends any GameChecking loop for the table at its next check.
            _checkGame = false;

            StopCoroutine("GameCheckStart");
            Debug.Log("stop GameCheckStart");

            yield return new WaitForEndOfFrame();

            // The table is forgotten and the new search type is recorded before games_go is sent,
            // so both fields change even if games_go later fails.
            _typeTableGame = -1;
            _typeRandomGame = willRandomGame;

            www.Dispose();

            form = new WWWForm();
            form.AddField("api", "games");
            form.AddField("api_2", "main");
            form.AddField("func", "games_go");
            form.AddField("hash", _mManager.GetHash());
            form.AddField("tid", _typeRandomGame);
            form.AddField("cp", numPl);
            form.AddField("chips", bet);

            www = new WWW(GlobalData.URL, form);
            yield return www;

            if (www.error != null)
            {
                Debug.Log("games_go=" + www.error);
            }
            else
            {
                _timerRandomGame = 0;
                if (funcAction != null)
                {
                    funcAction(this, new AnswerWebParams() { text = www.text });
                }
                else
                {
                    Debug.Log("funcAction is null");
                }
            }
            www.Dispose();
        }
    }

    /// <summary>
    /// Despite the name, it returns the tid of the pending random search, or -1 when none is
    /// pending. Callers compare the result with -1.
    /// </summary>
    public int IsRunRandomGame()
    {
        return _typeRandomGame;
    }

    /// <summary>
    /// Returns the recorded table game type, or -1 when not at a table.
    /// </summary>
    public int IsTableGameType()
    {
        return _typeTableGame;
    }

    /// <summary>
    /// Returns the number of pending games_check replies counted by GameChecking.
    /// </summary>
    public float GetTimerOfRandomGame()
    {
        return _timerRandomGame;
    }

    /// <summary>
    /// Records a table type without any request. Passing -1 marks the player as not at a table,
    /// which lets TableAddNew and the first branch of PlayRandomGame proceed.
    /// </summary>
    public void SaveTableType(int type)
    {
        _typeTableGame = type;
    }

    public void GameCheck(NewRequestEventHandler funcAction, int tid, float waitTime)
    {
        // The first games_check is sent only after one waitTime delay, and each later one after
        // another delay of the same length.
        StartCoroutine(GameChecking(funcAction, tid, waitTime));
    }

    public bool IsGameChecking()
    {
        // True from the start of GameChecking until a result, a network error, _baseGame or an
        // exit method clears it.
        return _checkGame;
    }

    /// <summary>
    /// Sets the shared _checkGame flag on entry. A second GameCheck takes over from one already
    /// running, which ends after its wait.
    /// </summary>
    private IEnumerator GameChecking(NewRequestEventHandler funcAction, int tid, float waitTime)
    {
        _checkGame = true;
        int check = ++_checkNumber;
        Debug.Log("run GameCheckStart");

        // Both conditions are tested again right after each wait, because an exit call or a newer
        // GameCheck may have run during the delay.
        while (_checkGame && check == _checkNumber)
        {
            yield return new WaitForSeconds(waitTime);
            if (!_checkGame || check != _checkNumber)
                yield break;

            var form = new WWWForm();
            form.AddField("api", "games");
            form.AddField("api_2", "main");
            form.AddField("func", "games_check");
            form.AddField("hash", _mManager.GetHash());
            form.AddField("tid", tid);

            WWW www = new WWW(GlobalData.URL, form);
            yield return www;

            // A network error ends the loop and resets the counter. _typeRandomGame and
            // _typeTableGame keep their values.
            if (www.error != null)
            {
                _checkGame = false;
                _timerRandomGame = 0;
                Debug.Log("games_check=" + www.error + " tid=" + tid);
            }
            else
            {
                // A result goes to the handler with the tid appended. For example, tid 3 with
                // reply "ok" gives "ok;3", and reply "-1" gives "-1;3".
                if (www.text == "ok" || www.text == "-1")
                {
                    string text = www.text + ";" + tid;
                    if (funcAction != null)
                    {
                        funcAction(this, new AnswerWebParams() { text = text });
                    }
                    else
                    {
                        Debug.Log("funcAction is null");
                    }

                    // The state is reset after the handler returns, so IsRunRandomGame and
                    // IsTableGameType still return the old values inside the handler.
                    _checkGame = false;
                    _timerRandomGame = 0;
                    _typeRandomGame = -1;
                    _typeTableGame = -1;
                }
                else if (_mManager._baseGame != null)
                {
                    _checkGame = false;
                    _timerRandomGame = 0;
                    _typeRandomGame = -1;
                    _typeTableGame = -1;
                }
                else
                {
                    // Any other reply counts as one more pending check. With waitTime 2, about six
                    // seconds of polling gives 3.
                    _timerRandomGame++;
                }
            }
            www.Dispose();
        }
    }

    // Список столов
    public void ReadTablesList(NewRequestEventHandler funcAction, int typeGame)
    {
        StartCoroutine(ReadingTablesList(funcAction, typeGame));
    }

    /// <summary>
    /// Ends at once without a manager. Otherwise it posts stols/list for the given game type and
    /// passes the reply through unchanged.
    /// </summary>
    private IEnumerator ReadingTablesList(NewRequestEventHandler funcAction, int typeGame)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "stols");
        form.AddField("func", "list");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("tid", typeGame);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("stols list:(" + typeGame + ") :" + www.error);
        }
        else
        {
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Добавить новый стол
    public void TableAddNew(NewRequestEventHandler funcAction, int typeGame, int playersAmount, string bet)
    {
        // Ignored while a table is recorded, so a second create is never sent. The handler is not
        // called in that case.
        if (_typeTableGame == -1)
        {
            StartCoroutine(TableAdding(funcAction, typeGame, playersAmount, bet));
        }
    }

    private IEnumerator TableAdding(NewRequestEventHandler funcAction, int typeGame, int playersAmount, string bet)
    {
        if (_mManager == null)
            yield break;

        if (_typeRandomGame != -1)
        {
            // Yielding the started coroutine waits until CancelGameRandom finishes. If the search
            // is still pending afterwards, the exit failed, and the table is not created.
            yield return StartCoroutine(CancelGameRandom(null));
            if (_typeRandomGame != -1)
                yield break;
        }

        var form = new WWWForm();
        form.AddField("api", "stols");
        form.AddField("func", "create");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("tid", typeGame);
        form.AddField("cp", playersAmount);
        form.AddField("chips", bet);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("stols create:(" + typeGame + ") :" + www.error);
        }
        else
        {
            // Only the first comma field is compared. For a reply such as "ok,..." the type is
            // recorded; a reply without a comma is compared whole. The full reply is passed to the
            // handler either way.
            string[] mGameData = www.text.Split(',');
            if (mGameData[0] == "ok")
                _typeTableGame = typeGame;

            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Присоединиться к столу
    public void TableJoin(NewRequestEventHandler funcAction, int typeGame, int idTable)
    {
        // No check on _typeTableGame here, unlike TableAddNew, so a join is attempted even when a
        // table is already recorded.
        StartCoroutine(TableJoining(funcAction, typeGame, idTable));
    }

    private IEnumerator TableJoining(NewRequestEventHandler funcAction, int typeGame, int idTable)
    {
        if (_mManager == null)
            yield break;

        // A pending random search must be exited before joining. This waits for the exit and
        // stops if _typeRandomGame is still not -1 after it.
        if (_typeRandomGame != -1)
        {
            yield return StartCoroutine(CancelGameRandom(null));
            if (_typeRandomGame != -1)
                yield break;
        }

        var form = new WWWForm();
        form.AddField("api", "stols");
        form.AddField("func", "add");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("sid", idTable);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("add=" + www.error);
        }
        else
        {
            // Only the exact reply "ok" records the table type.
            if (www.text == "ok")
                _typeTableGame = typeGame;

            if (funcAction != null)
            {
                // The table id is appended after a comma. For example, reply "ok" for table 12
                // gives "ok,12".
                funcAction(this, new AnswerWebParams() { text = www.text + "," + idTable });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Выход из стола
    public void TableExit(NewRequestEventHandler funcAction, int idTable)
    {
        StartCoroutine(TableExiting(funcAction, idTable));
    }

    /// <summary>
    /// Posts stols/exit for the given table. Only on success does it forget the recorded table type
    /// and end any games_check polling.
    /// </summary>
    private IEnumerator TableExiting(NewRequestEventHandler funcAction, int idTable)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "stols");
        form.AddField("func", "exit");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("sid", idTable);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("stols exit: " + www.error);
        }
        else
        {
            // Only the table state is cleared. A pending random search, if any, stays recorded.
            _typeTableGame = -1;
            _checkGame = false;

            StopCoroutine("GameCheckStart");
            Debug.Log("stop GameCheckStart");

            yield return new WaitForEndOfFrame();
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Запуск игры как гость
    public void RunGuest(NewRequestEventHandler funcAction, int typeGame, int idGame)
    {
        StartCoroutine(RunningAsGuest(funcAction, typeGame, idGame));
    }

    private IEnumerator RunningAsGuest(NewRequestEventHandler funcAction, int typeGame, int idGame)
    {
        // No MainManager check is made before the hash is read. The game type goes in api_2 as a
        // number, not a fixed name as in the other games requests.
        var form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", typeGame);
        form.AddField("func", "init_guest");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("gid", idGame);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("init_guest:(" + idGame + ") :" + www.error);
        }
        else
        {
            if (funcAction != null)
            {
                // The game id is appended after '<'. For example, idGame 40 gives the reply
                // followed by "<40".
                funcAction(this, new AnswerWebParams() { text = www.text + "<" + idGame });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Попытка войти в игру , если происходило прерывания интернета
    public void TryReturnToGame(NewRequestEventHandler funcAction)
    {
        StartCoroutine(TryingReturnToGame(funcAction));
    }

    /// <summary>
    /// Asks for user/auth_info. A non-empty reply fills GlobalData.game_ss_type and game_ss_idnt
    /// before the handler runs. An empty reply changes nothing and skips the handler.
    /// </summary>
    private IEnumerator TryingReturnToGame(NewRequestEventHandler funcAction)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "auth_info");
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("auth_info=" + www.error);
        }
        else
        {
            if (www.text.Length > 0)
            {
                // The reply must have at least three comma fields, with integers at indexes 1 and
                // 2. Otherwise indexing or int.Parse throws before the handler and before Dispose.
                var arrInfo = www.text.Split(',');
                GlobalData.game_ss_type = int.Parse(arrInfo[1]);
                GlobalData.game_ss_idnt = int.Parse(arrInfo[2]);

                if (funcAction != null)
                {
                    funcAction(this, new AnswerWebParams() { text = www.text });
                }
                else
                {
                    Debug.Log("funcAction is null");
                }
            }
        }
        www.Dispose();
    }

    // Попытка прочитать историю игры
    public void TryRunGameHistory(NewRequestEventHandler funcAction)
    {
        StartCoroutine(TryingRunGameHistory(funcAction));
    }
    /// <summary>
    /// Reads GlobalData.game_ss_type and game_ss_idnt, the values TryReturnToGame stores, so those
    /// must be set before this is called.
    /// </summary>
    private IEnumerator TryingRunGameHistory(NewRequestEventHandler funcAction)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", GlobalData.game_ss_type);
        form.AddField("func", "init_history");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("gid", GlobalData.game_ss_idnt);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("init_history:(" + GlobalData.game_ss_idnt + ") :" + www.error);
        }
        else
        {
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Получение информации о других игроках
    public void GetPlayerInfo(NewRequestEventHandler funcAction, int posPl)
    {
        StartCoroutine(PlayerInfo(funcAction, posPl));
    }

    private IEnumerator PlayerInfo(NewRequestEventHandler funcAction, int posPl)
    {
        if (_mManager == null)
            yield break;

        // Polls every half second until a game id is known, so the info request always carries a
        // non-zero gid.
        while (GlobalData.game_ss_idnt == 0)
            yield return new WaitForSeconds(0.5f);

        var form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", "dop");
        form.AddField("func", "info");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("tid", GlobalData.game_ss_type);
        form.AddField("gid", GlobalData.game_ss_idnt);
        form.AddField("u", posPl);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("games_exit=" + www.error);
        }
        else if (funcAction != null)
        {
            // The position is prefixed with a comma. For example, posPl 1 and reply "x" give
            // "1,x". A failed request is logged and the handler is not called.
            string strText = posPl + "," + www.text;
            funcAction(this, new AnswerWebParams() { text = strText });
        }
        else
        {
            Debug.Log("funcAction is null");
        }
        www.Dispose();
    }

    // Очистка активной игры
    public void GameExit(NewRequestEventHandler funcAction)
    {
        StartCoroutine(GameCheckingEnd(funcAction));
    }

    /// <summary>
    /// Uses the current GlobalData game type and id for the games exit request. Unlike the search
    /// and table exits, it changes none of this manager's fields.
    /// </summary>
    private IEnumerator GameCheckingEnd(NewRequestEventHandler funcAction)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", GlobalData.game_ss_type);
        form.AddField("func", "exit");
        form.AddField("gid", GlobalData.game_ss_idnt);
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("game_exit_query Error: " + www.error);
        }
        else
        {
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Получение информации для доски профиля игрока
    public void LoadProfileInfo(NewRequestEventHandler funcAction, int guid, int posPl)
    {
        Debug.Log("NetworkManager: run LoadProfileInfo");
        StartCoroutine(LoadingProfileInfo(funcAction, guid, posPl));
    }
    /// <summary>
    /// In-game profile. Waits while offline (a game starts before its first user/update reply). The
    /// callback gets "posPl;id;reply", e.g. "1;15;...".
    /// </summary>
    private IEnumerator LoadingProfileInfo(NewRequestEventHandler funcAction, int id, int posPl)
    {
        // There is no MainManager check before the hash is read.
        while (!GlobalData.isOnLine)
            yield return new WaitForSeconds(1);

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "info_profile");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", id);
        form.AddField("gid", GlobalData.game_ss_idnt);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("info_profile=" + www.error);
        }
        else
        {
            string text = posPl + ";" + id + ";" + www.text;
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
        Debug.Log("NetworkManager: end LoadProfileInfo");
    }

    // Получение информации для доски профиля игрока вне игры
    public void LoadProfileInfo(NewRequestEventHandler funcAction, int id)
    {
        StartCoroutine(LoadingProfileInfo(funcAction, id));
    }

    /// <summary>
    /// Overload for profiles outside a game. An id of -1 skips the request. The current
    /// GlobalData.game_ss_idnt is still sent as gid, and the reply is prefixed as "id;reply", for
    /// example "15;x".
    /// </summary>
    private IEnumerator LoadingProfileInfo(NewRequestEventHandler funcAction, int id)
    {
        if (id == -1) yield break;

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "info_profile");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", id);
        form.AddField("gid", GlobalData.game_ss_idnt);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("info_profile=" + www.error);
        }
        else
        {
            string text = id + ";" + www.text;
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Запуск ожидания информации об аватарке
    public void LoadingAvaTable(int idUser, UITexture ava)
    {
        StartCoroutine(LoadingInfo(idUser, ava));
    }

    /// <summary>
    /// Sends user/user_info and hands two fields of the reply to MainManager.LoadAva for the given
    /// UITexture. No handler is involved.
    /// </summary>
    private IEnumerator LoadingInfo(int id, UITexture ava)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "user_info");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", id);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("info_profile=" + www.error);
        }
        else
        {
            // The reply is split on ';'. For "x;y", LoadAva gets y, the id, x, false and the
            // texture. A reply with fewer than two fields loads nothing.
            string[] arr = www.text.Split(';');
            if (arr.Length > 1)
            {
                _mManager.LoadAva(arr[1], id, arr[0], false, ava);
            }
        }
        www.Dispose();
    }

    // Читаем статистику игрока
    public void ReadStatistic(NewRequestEventHandler funcAction, int idUser, int idGame)
    {
        StartCoroutine(ReadingStatistic(funcAction, idUser, idGame));
    }

    private IEnumerator ReadingStatistic(NewRequestEventHandler funcAction, int idUser, int idGame)
    {
        // An id of -1 ends without a request or handler call. There is no MainManager check before
        // the hash is read.
        if (idUser == -1)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "info_profile_stat");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", idUser);
        form.AddField("tid", idGame);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("info_profile_stat=" + www.error);
        }
        else
        {
            if (funcAction != null)
                funcAction(this, new AnswerWebParams() { text = www.text });
            else
                Debug.Log("funcAction is null");
        }
        www.Dispose();
    }

    // Читаем достижения игрока
    public void ReadAchievements(NewRequestEventHandler funcAction, int idUser, int idGame)
    {
        StartCoroutine(ReadingAchievements(funcAction, idUser, idGame));
    }

    private IEnumerator ReadingAchievements(NewRequestEventHandler funcAction, int idUser, int idGame)
    {
        // Same guard as ReadingStatistic: an id of -1 means no request, and MainManager is not
        // checked.
        if (idUser == -1)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "info_profile_achievements");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", idUser);
        form.AddField("tid", idGame);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("info_profile_achievements=" + www.error);
        }
        else
        {
            if (funcAction != null)
                funcAction(this, new AnswerWebParams() { text = www.text });
            else
                Debug.Log("funcAction is null");
        }
        www.Dispose();
    }

    // Читаем историю игры игрока
    public void ReadGameHistory(NewRequestEventHandler funcAction, int idUser, int idGame)
    {
        StartCoroutine(ReadingHistory(funcAction, idUser, idGame));
    }

    private IEnumerator ReadingHistory(NewRequestEventHandler funcAction, int idUser, int idGame)
    {
        // Unlike the statistic and achievement reads, this one has no -1 guard on idUser, only the
        // MainManager check.
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "users_games_list");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", idUser);
        form.AddField("tid", idGame);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("users_games_list=" + www.error);
        }
        else
        {
            if (funcAction != null)
                funcAction(this, new AnswerWebParams() { text = www.text });
            else
                Debug.Log("funcAction is null");
        }
        www.Dispose();
    }

    // Читаем чат
    public void ChatRead(NewRequestEventHandler funcAction, bool bMainChat, int chatType)
    {
        StartCoroutine(ChatReading(funcAction, bMainChat, chatType));
    }

    private IEnumerator ChatReading(NewRequestEventHandler funcAction, bool bMainChat, int chatType)
    {
        if (_mManager == null)
            yield break;

        // When offline nothing is sent and _lid stays as it is.
        if (!GlobalData.isOnLine)
            yield break;

        // The main chat sends gt 0 and gid chatType. A game chat sends gt as the current game type
        // and gid as the current game id. For example, bMainChat false with type 3 and game 77
        // sends gt 3 and gid 77.
        int gid = bMainChat ? 0 : GlobalData.game_ss_idnt;
        chatType = bMainChat ? chatType : GlobalData.game_ss_type;

        var form = new WWWForm();
        form.AddField("api", "chat");
        form.AddField("func", "get_chat");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("lid", _lid);
        form.AddField("gt", bMainChat ? gid : chatType);
        form.AddField("gid", bMainChat ? chatType : gid);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("get_chat=" + www.error);
        }
        else
        {
            // "not" and the empty reply both mean nothing to show. Neither updates _lid nor
            // reaches the handler.
            if (www.text != "not" && www.text != string.Empty)
            {
                var mMsgs = www.text.Split('|');
                // A reply without any '|' is logged as an error and dropped.
                if (mMsgs.Length < 2)
                {
                    Debug.Log("get_chat error: " + www.text);
                    www.Dispose();
                    yield break;
                }

                // The records are separated by '|' and the reply ends with a separator, so Length
                // - 2 is the last record. For "a|b|c|" the split gives four parts, and index 2
                // selects "c". With only two parts, index 1 is used.
                var mLastMsg = mMsgs[Math.Max(1, mMsgs.Length - 2)].Split(';');
                // The first ';' field of the last record becomes the new _lid. If it is not an
                // integer, TryParse sets _lid to 0, so the next read starts from 0.
                int.TryParse(mLastMsg[0], out _lid);
                if (funcAction != null)
                {
                    funcAction(this, new AnswerWebParams { text = www.text });
                }
                else
                {
                    Debug.Log("funcAction is null");
                }
            }
        }
        www.Dispose();
    }

    public void ChatLidReset()
    {
        // The next ChatRead then sends lid 0.
        _lid = 0;
    }

    public void ChatPeopleGet(NewRequestEventHandler funcAction, int indexShow = 1)
    {
        StartCoroutine(ChatPeopleGetting(funcAction, indexShow));
    }

    private IEnumerator ChatPeopleGetting(NewRequestEventHandler funcAction, int indexShow)
    {
        if (_mManager == null)
            yield break;

        if (!GlobalData.isOnLine)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "chat");
        form.AddField("func", "get_chat_list");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("list", indexShow);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("get=" + www.error);
        }
        else
        {
            // As in ChatReading, "not" and the empty reply are dropped without calling the
            // handler.
            if (www.text != "not" && www.text != string.Empty)
            {
                if (funcAction != null)
                {
                    funcAction(this, new AnswerWebParams { text = www.text });
                }
                else
                {
                    Debug.Log("funcAction is null");
                }
            }
        }
        www.Dispose();
    }

    // Написать сообщение игрока
    public void ChatSendMsg(string txt, bool bMainChat, int chatType)
    {
        StartCoroutine(SendingMsg(txt, bMainChat, chatType));
    }

    /// <summary>
    /// Posts a message and reports no result. Errors are only logged. It uses the same gt and gid
    /// mapping as ChatReading, but does not check online state first.
    /// </summary>
    private IEnumerator SendingMsg(string txt, bool bMainChat, int chatType)
    {
        if (_mManager == null)
            yield break;

        int gid = bMainChat ? 0 : GlobalData.game_ss_idnt;
        chatType = bMainChat ? chatType : GlobalData.game_ss_type;

        var form = new WWWForm();
        form.AddField("api", "chat");
        form.AddField("func", "add_chat");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("text", txt);
        form.AddField("gt", bMainChat ? gid : chatType);
        form.AddField("gid", bMainChat ? chatType : gid);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("add_chat=" + www.error);
        }
        www.Dispose();
    }

    // Запрос бесплатных фишек
    public void FishkaGetFree(NewRequestEventHandler funcAction, int typeReguest)
    {
        Debug.Log("FishkaGetFree");
        StartCoroutine(FishkaCheckingFree(funcAction, typeReguest));
    }

    private IEnumerator FishkaCheckingFree(NewRequestEventHandler funcAction, int typeReguest)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "shop");
        form.AddField("func", "bonus");
        form.AddField("type", typeReguest);
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("bonus:(" + typeReguest + ") :" + www.error);
        }
        else
        {
            if (funcAction != null)
            {
                // The requested type is prefixed with ';'. For example, type 2 and reply "x" give
                // "2;x".
                funcAction(this, new AnswerWebParams() { text = typeReguest + ";" + www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
        Debug.Log("NetworkManager: FishkaGetFree is end");
    }

    // Покупка энергии
    public void BuyEnergy(NetworkManager.NewRequestEventHandler funcAction, string price)
    {
        StartCoroutine(BuyingEnergy(funcAction, price));
    }

    private IEnumerator BuyingEnergy(NetworkManager.NewRequestEventHandler funcAction, string price)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "shop");
        form.AddField("func", "shop_energy");
        form.AddField("price", price);
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("shop_energy_query=" + www.error);
        }
        else
        {
            // The handler never sees the raw reply. Reply "nm" selects the failure text, and any
            // other reply selects the success text.
            string text = www.text == "nm" ? "Покупка НЕ прошла!" : "Покупка прошла успешно!";
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Покупка Про аккунта
    public void BuyPro(NewRequestEventHandler funcAction, string pro)
    {
        StartCoroutine(BuyingPro(funcAction, pro));
    }

    private IEnumerator BuyingPro(NewRequestEventHandler funcAction, string pro)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "shop");
        form.AddField("func", "shop_pro");
        form.AddField("price", pro);
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("shop_pro_query=" + www.error);
        }
        else
        {
            string text = www.text == "nm" ? "Покупка НЕ прошла!" : "Покупка прошла успешно!";

            if (funcAction != null)
            {
                // Unlike BuyingEnergy, the raw reply is kept and the chosen text is appended after
                // ';'.
                funcAction(this, new AnswerWebParams() { text = www.text + ";" + text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Читаем список подарков
    public void GiftsReadAll(NewRequestEventHandler funcAction, int cat, float startDelay)
    {
        StartCoroutine(GiftsReadingAll(funcAction, cat, startDelay));
    }

    private IEnumerator GiftsReadingAll(NewRequestEventHandler funcAction, int cat, float startDelay)
    {
        // Waits once a second for the manager and then for the hash, unlike most methods, which
        // end when the manager is missing.
        while (_mManager == null)
            yield return new WaitForSeconds(1);

        while (string.IsNullOrEmpty(_mManager.GetHash()))
            yield return new WaitForSeconds(1);

        // The extra delay runs only after manager and hash are ready, so startDelay is counted
        // from that point.
        yield return new WaitForSeconds(startDelay);

        var form = new WWWForm();
        form.AddField("api", "gifts");
        form.AddField("func", "get_items_list");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("cat", cat);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        // An empty error string also counts as success here, and an empty reply is not passed on.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("get_items_list=" + www.error);
        }
        else if (www.text.Length > 0)
        {
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Отсылка подарка
    public void GiftSend(NewRequestEventHandler funcAction, int idGift, int idUserTo, string text)
    {
        StartCoroutine(GiftSending(funcAction, idGift, idUserTo, text));
    }

    private IEnumerator GiftSending(NewRequestEventHandler funcAction, int idGift, int idUserTo, string text)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "gifts");
        form.AddField("func", "add_item");
        form.AddField("gid", idGift);
        form.AddField("uid", idUserTo);
        form.AddField("text", text);
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("add_item=" + www.error);
        }
        else
        {
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Получение списка подарков игрока
    public void GiftUserRead(NewRequestEventHandler funcAction, int idUser)
    {
        StartCoroutine(GiftUserReading(funcAction, idUser));
    }

    private IEnumerator GiftUserReading(NewRequestEventHandler funcAction, int idUser)
    {
        // Ids below 1 are skipped without a request.
        if (_mManager == null || idUser < 1)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "gifts");
        form.AddField("func", "get_items");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("uid", idUser);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("get_items=" + www.error);
        }
        else
        {
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Список друзей
    public void FriendsRead(NewRequestEventHandler funcAction)
    {
        StartCoroutine(FriendReading(funcAction));
    }

    private IEnumerator FriendReading(NewRequestEventHandler funcAction)
    {
        if (_mManager == null)
            yield break;


        var form = new WWWForm();
        form.AddField("api", "chat");
        form.AddField("func", "get_footer_list");
        form.AddField("hash", _mManager.GetHash());
        // The list, gid and online values are fixed for this request. No caller argument changes
        // them.
        form.AddField("list", 2);
        form.AddField("gid", 0);
        form.AddField("online", 0);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("get_footer_list=" + www.error);
        }
        else
        {
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Удалить друга
    public void FriendRemove(NewRequestEventHandler funcAction, int idUser)
    {
        StartCoroutine(FriendRemoving(funcAction, idUser));
    }

    private IEnumerator FriendRemoving(NewRequestEventHandler funcAction, int idUser)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "friends_del");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", idUser);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("friends_del=" + www.error);
        }
        else
        {
            // The target id is prefixed with ';', for example "15;x", so the handler knows which
            // user the reply is about.
            string strAnswer = idUser + ";" + www.text;

            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = strAnswer });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Добавить в друзья
    public void FriendAdd(NewRequestEventHandler funcAction, int idUser)
    {
        StartCoroutine(FriendAdding(funcAction, idUser));
    }

    private IEnumerator FriendAdding(NewRequestEventHandler funcAction, int idUser)
    {
        // Adding yourself is ignored. Nothing is sent, and the handler is not called.
        if (_mManager == null || idUser == _mManager._myId)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "friends_add");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", idUser);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("friends_add=" + www.error);
        }
        else
        {
            string strAnswer = idUser + ";" + www.text;
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = strAnswer });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Проверка, является ли игрок другом
    public void FriendIs(NewRequestEventHandler funcAction, int idUser)
    {
        StartCoroutine(FriendIsCheking(funcAction, idUser));
    }

    private IEnumerator FriendIsCheking(NewRequestEventHandler funcAction, int id)
    {
        // As in FriendAdding, a check on your own id is skipped without a request.
        if (_mManager == null || id == _mManager._myId)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "friends_isset");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("guid", id);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("friends_isset=" + www.error);
        }
        else
        {
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Список сообщений
    public void MessagesReadAll(NewRequestEventHandler funcAction)
    {
        StartCoroutine(MessagesReading(funcAction));
    }

    private IEnumerator MessagesReading(NewRequestEventHandler funcAction)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "message");
        form.AddField("func", "get_list");
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("get_list: " + www.error);
        }
        else
        {
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Читаем сообщения с игроком
    public void MessagesReadFromPl(NewRequestEventHandler funcAction, int idPlayer)
    {
        StartCoroutine(MessagesReadingFromPl(funcAction, idPlayer));
    }

    private IEnumerator MessagesReadingFromPl(NewRequestEventHandler funcAction, int idPlayer)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "message");
        form.AddField("func", "get_user_list");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("uid", idPlayer);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("get_list: " + www.error);
        }
        else
        {
            // Unlike the other methods, a missing handler is not logged.
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
        }
        www.Dispose();
    }

    // Отсылка сообщения
    public void MessagesSendMsg(NewRequestEventHandler funcAction, int idPlayer, string strText)
    {
        StartCoroutine(MessagesSending(funcAction, idPlayer, strText));
    }

    private IEnumerator MessagesSending(NewRequestEventHandler funcAction, int idPlayer, string strText)
    {
        // An empty text is never sent. The handler is not called in that case.
        if (_mManager == null || string.IsNullOrEmpty(strText))
            yield break;

        // Polls every 1.5 seconds until online, so a message written while offline goes out once
        // the connection returns.
        while (!GlobalData.isOnLine)
            yield return new WaitForSeconds(1.5f);

        var form = new WWWForm();
        form.AddField("api", "message");
        form.AddField("func", "add_item");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("uid", idPlayer);
        form.AddField("text", strText);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("add_item=" + www.error);
        }
        else
        {
            if (funcAction != null)
            {
                funcAction(this, new AnswerWebParams() { text = www.text });
            }
            else
            {
                Debug.Log("funcAction is null");
            }
        }
        www.Dispose();
    }

    // Проверка поступления новых сообщений
    public void MessagesNotifications(NewRequestEventHandler funcAction)
    {
        StartCoroutine(MessagesNotificationsCheking(funcAction));
    }
    private IEnumerator MessagesNotificationsCheking(NewRequestEventHandler funcAction)
    {
        // Ends without a request when offline or when the manager is missing.
        if (!GlobalData.isOnLine || _mManager == null)
            yield break;


        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "message_count");
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("get_message_count Error: " + www.error);
        }
        else
        {
            if (www.text.Length > 0)
            {
                if (funcAction != null)
                {
                    funcAction(this, new AnswerWebParams() { text = www.text });
                }
                else
                {
                    Debug.Log("funcAction is null");
                }
            }
        }

        www.Dispose();
    }

    // регистрация нового юзера
    public void RegistrNewUser(NewRequestEventHandler funcAction, string nick, string email, string pass)
    {
        StartCoroutine(RegistrationNewUser(funcAction, nick, email, pass));
    }

    /// <summary>
    /// The registration form carries no hash, only the login, mail and password fields. MainManager
    /// must still exist for the request to be sent.
    /// </summary>
    private IEnumerator RegistrationNewUser(NewRequestEventHandler funcAction, string nick, string email, string pass)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "glid_reg");
        form.AddField("login", nick);
        form.AddField("mail", email);
        form.AddField("password", pass);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("games_players=" + www.error);
        }
        else
        {
            if (www.text.Length > 0)
            {
                if (funcAction != null)
                {
                    funcAction(this, new AnswerWebParams() { text = www.text });
                }
                else
                {
                    Debug.Log("funcAction is null");
                }
            }
        }
        www.Dispose();
    }

    // Вход по логину и паролю
    public void EnterUser(NewRequestEventHandler funcAction, string email, string pass)
    {
        StartCoroutine(EntringUser(funcAction, email, pass));
    }

    /// <summary>
    /// Mail and password login. No hash is sent, and an empty reply does not reach the handler.
    /// </summary>
    private IEnumerator EntringUser(NewRequestEventHandler funcAction, string email, string pass)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "glid_auth");
        form.AddField("mail", email);
        form.AddField("password", pass);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("games_players=" + www.error);
        }
        else
        {
            if (www.text.Length > 0)
            {
                if (funcAction != null)
                {
                    funcAction(this, new AnswerWebParams() { text = www.text });
                }
                else
                {
                    Debug.Log("funcAction is null");
                }
            }
        }
        www.Dispose();
    }

    // Вход по Вк
    public void EnterVk(NewRequestEventHandler funcAction, string code)
    {
        StartCoroutine(EntringVk(funcAction, code));
    }
    private IEnumerator EntringVk(NewRequestEventHandler funcAction, string code)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "vk_auth");
        form.AddField("code", code);

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("games_players=" + www.error);
        }
        else
        {
            if (www.text.Length > 0)
            {
                string result = www.text;
                // Only the exact reply "error" gets the code appended. For example, code "c" gives
                // "error,c"; any other reply is passed unchanged.
                if (result == "error")
                {
                    result = www.text + "," + code;
                }
                if (funcAction != null)
                {
                    funcAction(this, new AnswerWebParams() { text = result });
                }
                else
                {
                    Debug.Log("funcAction is null");
                }
            }
        }
        www.Dispose();
    }

    // Выход из аккаунта
    public void AccountExit()
    {
        StartCoroutine(AccountExiting());
    }

    /// <summary>
    /// Fire-and-forget logout. There is no handler, errors are only logged, and no field of this
    /// manager is reset.
    /// </summary>
    private IEnumerator AccountExiting()
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "glid_exit");
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("games_players=" + www.error);
        }
        www.Dispose();
    }

    // Получение топа игроков
    public void GetTop(NewRequestEventHandler funcAction, int typeGame, int typeTop)
    {
        StartCoroutine(GettingTop(funcAction, typeGame, typeTop));
    }

    private IEnumerator GettingTop(NewRequestEventHandler funcAction, int typeGame, int typeTop)
    {
        if (_mManager == null)
            yield break;

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "user_top");
        form.AddField("tid", typeGame);
        form.AddField("list", typeTop);
        form.AddField("hash", _mManager.GetHash());

        WWW www = new WWW(GlobalData.URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("GetTop=" + www.error);
        }
        else
        {
            if (www.text.Length > 0)
            {
                // The requested list type is prefixed with a comma. For example, typeTop 1 and
                // reply "x" give "1,x", so the handler can tell the lists apart.
                string result = typeTop + "," + www.text;
                if (funcAction != null)
                {
                    funcAction(this, new AnswerWebParams() { text = result });
                }
                else
                {
                    Debug.Log("funcAction is null");
                }
            }
        }
        www.Dispose();
    }
}
