/*
 * Keeps the player's session (id, login, session hash, admin flag) and caches of users, avatars
 * and gift textures, and drives the switch between the menu and a running game. Awake makes this
 * object survive scene loads, so every coroutine started here keeps running across LoadLevelAsync
 * calls. A background loop posts the hash to the server and writes the result to
 * GlobalData.isOnLine; several other coroutines wait on that flag, on _hash or on _myId before
 * they act. Games start through RunGame, then PlayGame, then GoToPage: on mobile a prefab is taken
 * from UIScreenManager and instantiated after the MobilePlaying scene loads. On the web an asset
 * bundle is fetched through CachingLoad and the prefab is read either from the cached container
 * (ReadBungles) or by asynchronous load (BundleActiveReady, then LoadObjects), before
 * RunGameFromBundle loads the WebPlaying scene.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.CrashLog;
using System.Collections.Generic;
using UnityEngine.Analytics;
using System.Linq;
using System;

public class MainManager : MonoBehaviour
{
    public int requestGameID = -1;
    /// <summary>
    /// Current screen. It is set by GoToPage for the main menu, by the empty-scene coroutine, by
    /// WebRestoreFromGame and by RunGameFromBundle; the mobile game path does not set it.
    /// </summary>
    public GlobalData.PAGES _page;
    public bool _tabCardsOrTable;
    /// <summary>
    /// Game chosen by PlayGame; GoToPage reads it after its delay to pick the prefab or bundle.
    /// </summary>
    public GlobalData.GAME_TYPE _game;
    public int _tournIdSitAndPlay = -1;
    public int _tournGameType = -1;
    /// <summary>
    /// Game component of the most recently instantiated game prefab; EndGame clears and destroys
    /// it.
    /// </summary>
    public BaseGame _baseGame;
    /// <summary>
    /// Zero until the own id is known; InitUnityCrashReport waits for a value of at least 1.
    /// </summary>
    public int _myId;
    public string _myLogin;
    /// <summary>
    /// Session hash sent with every server request. Empty means no session: CheckIsOnLine keeps
    /// calling the page while it is empty, and the IsOnLine loop refuses to start.
    /// </summary>
    string _hash = string.Empty;
    bool _IsAdmin;
    LogsPage _logs;
    /// <summary>
    /// True while an IsOnLine polling loop is meant to run; a loop also exits when this is cleared.
    /// </summary>
    bool _loopOnLine;
    /// <summary>
    /// Generation counter. Each new loop takes the next number and runs only while it still holds
    /// the latest one, so at most one loop keeps polling.
    /// </summary>
    int _loopNumber;

    /// <summary>
    /// Filled only by ReadingIds, which clears it and rebuilds it from each successful users_list
    /// reply.
    /// </summary>
    readonly List<UserData> _users = new List<UserData>();
    /// <summary>
    /// Lookups take the first entry with a matching id. AddAvaItem rejects duplicates, but
    /// AddNewAvaData does not.
    /// </summary>
    readonly List<AvaData> _avas = new List<AvaData>();
    /// <summary>
    /// No duplicate check; lookups by id or name return the earliest added texture.
    /// </summary>
    readonly List<GiftData> _gifts = new List<GiftData>();
    
    string _baseUrl = string.Empty;
    /// <summary>
    /// Label that shows load percent. Update writes to it while _request is also set; GoToPage and
    /// WebPrepareGameScene rebind it to the preloader label of the current scene.
    /// </summary>
    UILabel _txtPercent;
    /// <summary>
    /// Asynchronous asset load in progress, set by LoadObjects and cleared when it finishes, so
    /// Update stops writing progress.
    /// </summary>
    AssetBundleRequest _request;
    /// <summary>
    /// Launch parameters saved by GoToPage when the bundle is not ready yet; BundleActiveReady
    /// replays them.
    /// </summary>
    public BungleInfo _BungleInfo;

    /// <summary>
    /// DontDestroyOnLoad keeps this manager, its caches and its coroutines alive through every
    /// scene change below. runInBackground lets the polling continue while the window has no focus.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad(this);

        Application.targetFrameRate = 30;
        Application.runInBackground = true;
        DOTween.Init(true, true, LogBehaviour.ErrorsOnly);
        _myId = 0;
        _hash = string.Empty;

        // Only these four player platforms count as mobile; every other platform, WebGL included,
        // takes the web paths in Start and PlayGame.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer ||
           Application.platform == RuntimePlatform.WP8Player || Application.platform == RuntimePlatform.BlackBerryPlayer)
            GlobalData.IsMobile = true;
        else
            GlobalData.IsMobile = false;
    }

    /// <summary>
    /// On web builds the hosting page is told the player has loaded, and that call is repeated
    /// until a hash arrives. On every platform, crash reporting starts once the own id is set.
    /// </summary>
    void Start()
    {
        if (!GlobalData.IsMobile)
        {
            Application.ExternalCall("u_load", "ok");
            StartCoroutine(CheckIsOnLine());
        }
        StartCoroutine(InitUnityCrashReport());
    }

    /// <summary>
    /// Resets the session fields only. The caches and any running online loop are left as they are;
    /// the loop reads _hash on each pass.
    /// </summary>
    public void ClearProfile()
    {
        _myId = 0;
        _hash = string.Empty;
        _IsAdmin = false;
    }

    /// <summary>
    /// After an initial 3 s, calls u_load every 2 s until _hash becomes non-empty through set_hash
    /// or SetHash. If a hash already exists at the first check, no further call is made.
    /// </summary>
    IEnumerator CheckIsOnLine()
    {
        yield return new WaitForSeconds(3);
        while (_hash.Length == 0)
        {
            Application.ExternalCall("u_load", "ok");
            yield return new WaitForSeconds(2);
            Debug.Log("CheckIsOnLine");
        }
    }

    void LateUpdate()
    {

    }

    /// <summary>
    /// Progress runs from 0 to 1 and is truncated to a whole percent; for example, 0.437 shows
    /// "43%".
    /// </summary>
    void Update()
    {
        if (_request != null && _txtPercent != null)
            _txtPercent.text = (int)(_request.progress * 100f) + "%";
    }

    /// <summary>
    /// Polls every 3 s until _myId is at least 1, then registers crash reporting with the build
    /// version and a tag built from the id and the login separated by a space, for example "42
    /// player".
    /// </summary>
    IEnumerator InitUnityCrashReport()
    {
        yield return new WaitForSeconds(3);
        while (_myId < 1)
        {
            yield return new WaitForSeconds(3);
        }
        CrashReporting.Init("YOUR_CRASH_REPORTING_APP_ID", GlobalData._version, _myId + " " + _myLogin);
    }
    #region Gifts

    /// <summary>
    /// Returns the texture of the first gift stored with this id, or null. LoadingGift stores gifts
    /// under the user id it was given.
    /// </summary>
    public Texture2D GetGift(int id)
    {
        return _gifts.Where(gift => gift.id == id).Select(gift => gift.texture).FirstOrDefault();
    }

    /// <summary>
    /// Returns the texture of the first gift with exactly this name, or null.
    /// </summary>
    public Texture2D GetGift(string nameGift)
    {
        return _gifts.Where(gift => gift.nameGift == nameGift).Select(gift => gift.texture).FirstOrDefault();
    }

    /// <summary>
    /// Appends without checking for an existing id or name, so a repeated add is stored but hidden
    /// behind the earlier entry.
    /// </summary>
    public void AddGift(int id, string nameGift, Texture2D texture)
    {
        var data = new GiftData
        {
            id = id,
            nameGift = nameGift,
            texture = texture
        };
        _gifts.Add(data);
    }
    #endregion
    #region Logs

    /// <summary>
    /// Registers the page that receives log lines; passing null turns logging off.
    /// </summary>
    public void SetLogs(LogsPage page)
    {
        _logs = page;
    }

    /// <summary>
    /// Lines are dropped, not queued, while no logs page is registered.
    /// </summary>
    public void AddLogs(string str)
    {
        if (_logs != null)
            _logs.AddLogs(str);
    }
    #endregion
    #region ava

    /// <summary>
    /// Id 0 means "no user" and always yields null. Otherwise this returns the first cached texture
    /// for the id, or null when none is cached.
    /// </summary>
    public Texture2D GetAva(int id)
    {
        if (id == 0)
            return null;
        return _avas.Where(ava => ava.id == id).Select(ava => ava.textureAva).FirstOrDefault();
    }

    /// <summary>
    /// Called by LoadAva2 after each successful download; the texture is stored as given, unscaled.
    /// </summary>
    public void AddAvaItem(int id, string path, string login, Texture2D texture)
    {
        // Only the first avatar for an id is kept. Later downloads for the same id are dropped, and so
        // is id 0 (no user: the own avatar loads before the own id is known).
        var avaFind = id == 0 || _avas.Any(avaF => avaF.id == id);
        if (avaFind)
            return;
        var data = new AvaData
        {
            id = id,
            login = login,
            pathToAva = path,
            textureAva = texture
        };
        _avas.Add(data);
    }

    /// <summary>
    /// Unlike AddAvaItem, this adds even when the id is already present, and stores a blank 100x100
    /// texture. If it runs first, later AddAvaItem calls for the same id are dropped, and GetAva
    /// keeps returning this texture.
    /// </summary>
    public AvaData AddNewAvaData(int id, string path, string login)
    {
        Debug.Log("AddAvaItem: " + id);
        var data = new AvaData
        {
            id = id,
            login = login,
            pathToAva = path,
            textureAva = new Texture2D(100, 100)
        };
        _avas.Add(data);
        return data;
    }
    /// <summary>
    /// Returns the live list, not a copy; a caller that changes it changes the cache.
    /// </summary>
    public List<AvaData> GetAvaDatas()
    {
        return _avas;
    }

    public AvaData GetAvaData(int id)
    {
        return _avas.Where(ava => ava.id == id).FirstOrDefault();
    }
    
    public void ReadAllIds()
    {
        StartCoroutine(ReadingIds());
    }

    /// <summary>
    /// Waits 4 s, then polls every 2 s until GlobalData.isOnLine is true, and only then posts
    /// users_list with the current hash. On error, _users keeps its old contents.
    /// </summary>
    IEnumerator ReadingIds()
    {
        yield return new WaitForSeconds(4.0f);
        while (!GlobalData.isOnLine)
        {
            yield return new WaitForSeconds(2f);
            Debug.Log("ReadingIds");
        }

        var form = new WWWForm();
        form.AddField("api", "user");
        form.AddField("func", "users_list");
        form.AddField("hash", GetHash());

        var www = new WWW(GlobalData.URL, form);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("users_list: " + www.error);
        } else
        {
            _users.Clear();
            // Each server record is separated by ';' and its fields by ','. The empty record left
            // by a trailing ';' and a record with fewer than three fields are skipped.
            var lines = www.text.Split(new [] {';'}, StringSplitOptions.RemoveEmptyEntries);
            foreach(var line in lines)
            {
                // Fields are taken by position: id, login, avatar path. A record such as
                // "12,name,/a.png" gives id 12. Extra fields are ignored, and a non-numeric id
                // makes int.Parse throw, ending the coroutine.
                var elements = line.Split(new [] {','});
                if (elements.Length < 3)
                    continue;
                var newData = new UserData
                {
                    id = int.Parse(elements[0]),
                    login = elements[1],
                    strAvaPath = elements[2]
                };
                _users.Add(newData);
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Returns the first user with this id. When there is none, it returns a UserData built with
    /// -1, so callers must check the id rather than test for null.
    /// </summary>
    public UserData GetUser(int id)
    {
        var data = new UserData(-1);
        foreach (var user in _users.Where(ud => ud.id == id))
        {
            data = user;
            break;
        }
        return data;
    }
    public List<UserData> GetUsers()
    {
        return _users;
    }

    /// <summary>
    /// Exact, case-sensitive login match. Returns 0 when no user has that login, the same value
    /// used elsewhere for "no user".
    /// </summary>
    public int GetIdByLogin(string login)
    {
        Debug.Log("GetIdByLogin: " + login);
        var id = 0;
        foreach (var data in _users.Where(data => data.login == login))
        {
            id = data.id;
            break;
        }
        return id;
    }
    #endregion
    #region IsOnLine, Admin
    /// <summary>
    /// Null or empty hashes are ignored, so a live session is not cleared here. A non-empty hash is
    /// stored and polling starts with a 15 s interval; if a loop is already running, the new
    /// coroutine exits at once.
    /// </summary>
    public void set_hash(string hsh)
    {
        if (string.IsNullOrEmpty(hsh))
            return;
        
        _hash = hsh;
        StartCoroutine(IsOnLine(15));
    }

    /// <summary>
    /// Restarts polling after PlayGame stopped it; it is called by both game start paths.
    /// </summary>
    public void start_IsOnLine()
    {
        StartCoroutine(IsOnLine(15));
    }

    /// <summary>
    /// Reports whether a polling loop is flagged as running, not whether the server answered; that
    /// answer is in GlobalData.isOnLine.
    /// </summary>
    public bool IsOnLine()
    {
        return _loopOnLine;
    }

    /// <summary>
    /// Posts "update" with the hash, then waits: waitTime seconds while the server answers, 1 s
    /// after an error or an empty reply. For example, with 15: a non-empty reply waits 15 s, an
    /// empty one sets the flag offline and retries after 1 s.
    /// </summary>
    IEnumerator IsOnLine(float waitTime)
    {
        if (_loopOnLine)
            yield break;

        _loopOnLine = true;
        // A loop stopped by PlayGame ends after its wait even when a newer loop has set the flag again.
        int loop = ++_loopNumber;

        // The flag is cleared again so that a later set_hash or start_IsOnLine can start a loop
        // once a hash exists.
        if (string.IsNullOrEmpty(_hash))
        {
            Debug.Log("_hash is empty");
            _loopOnLine = false;
            yield break;
        }

        var startWaitTimer = waitTime;

        // The loop ends when PlayGame clears _loopOnLine, or when a newer loop has taken a higher
        // number.
        while (_loopOnLine && loop == _loopNumber)
        {
            var formUpdate = new WWWForm();
            formUpdate.AddField("api", "user");
            formUpdate.AddField("func", "update");
            formUpdate.AddField("hash", _hash);

            var wwwUpdate = new WWW(GlobalData.URL, formUpdate);
            yield return wwwUpdate;
            if (wwwUpdate.error != null)
            {
                Debug.Log("wwwUpdate: " + wwwUpdate.error);
                GlobalData.isOnLine = false;
                waitTime = 1f;
            }
            else
            {
                // Any non-empty body counts as online; its content is not inspected.
                GlobalData.isOnLine = wwwUpdate.text.Length > 0 ? true : false;
                waitTime = GlobalData.isOnLine ? startWaitTimer : 1.0f;
            }
            wwwUpdate.Dispose();

            yield return new WaitForSeconds(waitTime);
            Debug.Log("IsOnLine");

        }
    }

    public void AdminChecking()
    {
        StartCoroutine(IsAdminTest());
    }

    /// <summary>
    /// Polls every second until the player is online, then asks is_admin. Only the exact reply "1"
    /// grants admin; any other reply revokes it, and a request error leaves the previous value.
    /// </summary>
    IEnumerator IsAdminTest()
    {
        while (!GlobalData.isOnLine)
        {
            yield return new WaitForSeconds(1f);
            Debug.Log("IsAdminTest");
        }
        
        var form1 = new WWWForm();
        form1.AddField("api", "user");
        form1.AddField("func", "is_admin");
        form1.AddField("hash", GetHash());
            
        var www = new WWW(GlobalData.URL, form1);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("is_admin=" + www.error);
        }
        else
        {
            _IsAdmin = www.text == "1";
        }
        www.Dispose();
    }

    public bool IsAdmin()
    {
        return _IsAdmin;
    }

    public string GetHash()
    {
        return _hash;
    }
    /// <summary>
    /// Unlike set_hash, this accepts an empty value and does not start polling.
    /// </summary>
    public void SetHash(string hsh)
    {
        _hash = hsh;
    }
    #endregion

    /// <summary>
    /// Maps the server's numeric game type to GAME_TYPE and starts it at once (delay 0); for
    /// example, 17 starts Reversi. An id not listed here does nothing.
    /// </summary>
    public void RunGame(int idType, string strGuestData, BaseGame.ENTER_STATUS entrStatus)
    {
        if (idType == 1) PlayGame(GlobalData.GAME_TYPE.Chess, 0, strGuestData, entrStatus);
        else if (idType == 2) PlayGame(GlobalData.GAME_TYPE.ChessGiveaway, 0, strGuestData, entrStatus);
        else if (idType == 3) PlayGame(GlobalData.GAME_TYPE.Checkers, 0, strGuestData, entrStatus);
        else if (idType == 4) PlayGame(GlobalData.GAME_TYPE.CheckersGiveaway, 0, strGuestData, entrStatus);
        else if (idType == 5) PlayGame(GlobalData.GAME_TYPE.CheckersTwoSteps, 0, strGuestData, entrStatus);
        else if (idType == 17) PlayGame(GlobalData.GAME_TYPE.Reversi, 0, strGuestData, entrStatus);
        else if (idType == 6) PlayGame(GlobalData.GAME_TYPE.Corners, 0, strGuestData, entrStatus);
        else if (idType == 7) PlayGame(GlobalData.GAME_TYPE.BackgammonShort, 0, strGuestData, entrStatus);
        else if (idType == 8) PlayGame(GlobalData.GAME_TYPE.Backgammon, 0, strGuestData, entrStatus);
        else if (idType == 9) PlayGame(GlobalData.GAME_TYPE.FoolClassic, 0, strGuestData, entrStatus);
        else if (idType == 10) PlayGame(GlobalData.GAME_TYPE.FoolTransfer, 0, strGuestData, entrStatus);
        else if (idType == 18) PlayGame(GlobalData.GAME_TYPE.Domino, 0, strGuestData, entrStatus);
        else if (idType == 11) PlayGame(GlobalData.GAME_TYPE.Deberch, 0, strGuestData, entrStatus);
        else if (idType == 12) PlayGame(GlobalData.GAME_TYPE.Belot, 0, strGuestData, entrStatus);
        else if (idType == 16) PlayGame(GlobalData.GAME_TYPE.Mahjong, 0, strGuestData, entrStatus);       
        else if (idType == 14) PlayGame(GlobalData.GAME_TYPE.Thousand, 0, strGuestData, entrStatus);
        else if (idType == 20) PlayGame(GlobalData.GAME_TYPE.Pineapple, 0, strGuestData, entrStatus);
        else if (idType == 19) PlayGame(GlobalData.GAME_TYPE.Preference, 0, strGuestData, entrStatus);
        else if (idType == 15) PlayGame(GlobalData.GAME_TYPE.King, 0, strGuestData, entrStatus);
        else if (idType == 13) PlayGame(GlobalData.GAME_TYPE.Bridge, 0, strGuestData, entrStatus);
    }

    /// <summary>
    /// Stops online polling before leaving the menu: the running IsOnLine loop exits after its
    /// current wait, and the game start paths call start_IsOnLine again. The target page depends
    /// only on the platform.
    /// </summary>
    public void PlayGame(GlobalData.GAME_TYPE gType, float waitTime, string startData, BaseGame.ENTER_STATUS entrStatus)
    {
        _game = gType;
        GlobalData.isOnLine = false;
        _loopOnLine = false;

        var page = GlobalData.IsMobile ? GlobalData.PAGES.PlayingMobile : GlobalData.PAGES.WebPlaying;
        StartCoroutine(GoToPage(page, waitTime, startData, entrStatus));
    }

    /// <summary>
    /// Waits waitTime seconds, then branches on the page; any other page value only finishes.
    /// </summary>
    public IEnumerator GoToPage(GlobalData.PAGES page, float waitTime, string startData, BaseGame.ENTER_STATUS entrStatus)
    {
        yield return new WaitForSeconds(waitTime);

        // Returning to the menu loads the MainMenu scene, rebinds the percent label to that
        // scene's preloader and hides the preloader.
        if (page == GlobalData.PAGES.MainMenu)//back to menu from web or ios game
        {
            _page = page;
            var async = Application.LoadLevelAsync("MainMenu");
            yield return async;
            if (async.isDone)
            {
                var uiRoot = GameObject.FindGameObjectWithTag("UI Root");
                _txtPercent = uiRoot.transform.FindChild("panelPreloader/txtPercent").GetComponent<UILabel>();
                var trPreloader = uiRoot.transform.FindChild("panelPreloader");
                trPreloader.gameObject.SetActive(false);
                yield break;
            }
        }
        else if (page == GlobalData.PAGES.PlayingMobile)
        {
            // The index into PrebabGames is fixed per game and differs from RunGame's ids (Reversi
            // is type 17 but slot 10), so that list must keep this order.
            GameObject gamePrefab = null;
            if (_game == GlobalData.GAME_TYPE.Chess)
                gamePrefab = UIScreenManager.runtime.PrebabGames[0];
            else if (_game == GlobalData.GAME_TYPE.ChessGiveaway)
                gamePrefab = UIScreenManager.runtime.PrebabGames[1];
            else if (_game == GlobalData.GAME_TYPE.Checkers)
                gamePrefab = UIScreenManager.runtime.PrebabGames[2];
            else if (_game == GlobalData.GAME_TYPE.CheckersGiveaway)
                gamePrefab = UIScreenManager.runtime.PrebabGames[3];
            else if (_game == GlobalData.GAME_TYPE.CheckersTwoSteps)
                gamePrefab = UIScreenManager.runtime.PrebabGames[4];
            else if (_game == GlobalData.GAME_TYPE.Corners)
                gamePrefab = UIScreenManager.runtime.PrebabGames[5];
            else if (_game == GlobalData.GAME_TYPE.Domino)
                gamePrefab = UIScreenManager.runtime.PrebabGames[6];
            else if (_game == GlobalData.GAME_TYPE.Mahjong)
                gamePrefab = UIScreenManager.runtime.PrebabGames[7];
            else if (_game == GlobalData.GAME_TYPE.Backgammon)
                gamePrefab = UIScreenManager.runtime.PrebabGames[8];
            else if (_game == GlobalData.GAME_TYPE.BackgammonShort)
                gamePrefab = UIScreenManager.runtime.PrebabGames[9];
            else if (_game == GlobalData.GAME_TYPE.Reversi)
                gamePrefab = UIScreenManager.runtime.PrebabGames[10];
            else if(_game == GlobalData.GAME_TYPE.Belot)
                gamePrefab = UIScreenManager.runtime.PrebabGames[11];
            else if(_game == GlobalData.GAME_TYPE.Bridge)
                gamePrefab = UIScreenManager.runtime.PrebabGames[12];
            else if (_game == GlobalData.GAME_TYPE.Deberch)
                gamePrefab = UIScreenManager.runtime.PrebabGames[13];
            else if (_game == GlobalData.GAME_TYPE.FoolClassic)
                gamePrefab = UIScreenManager.runtime.PrebabGames[14];
            else if (_game == GlobalData.GAME_TYPE.FoolTransfer)
                gamePrefab = UIScreenManager.runtime.PrebabGames[15];
            else if (_game == GlobalData.GAME_TYPE.King)
                gamePrefab = UIScreenManager.runtime.PrebabGames[16];
            else if (_game == GlobalData.GAME_TYPE.Pineapple)
                gamePrefab = UIScreenManager.runtime.PrebabGames[17];
            else if (_game == GlobalData.GAME_TYPE.Preference)
                gamePrefab = UIScreenManager.runtime.PrebabGames[18];
            else if (_game == GlobalData.GAME_TYPE.Thousand)
                gamePrefab = UIScreenManager.runtime.PrebabGames[19];

            // An unmapped game type ends the coroutine with an exception before any screen is
            // hidden or any scene is loaded.
            if (gamePrefab == null)
                throw new Exception("Game prefab is null!");

            // Both analytics events are sent before the scene load, so a launch is recorded even
            // if loading fails afterwards.
            SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("RunGame", _game.ToString(), entrStatus.ToString(), startData, DateTime.UtcNow.ToString());

            var dic = new Dictionary<string, object>()
            {
                {"type", _game.ToString()},
                {"Status", entrStatus.ToString()},
                {"time", DateTime.UtcNow.ToString()}
            };
            Analytics.CustomEvent("RunGame", dic);

            // Menu screens, message checks and random ads are switched off and game chat is
            // switched on before MobilePlaying replaces the scene.
            UIScreenManager.runtime.HideAll();
            UIScreenManager.runtime._Messager.CheckMsgs(false);
            UIScreenChat.runtime._Chating.ChatGameOn();
            UIScreenGameInfo.runtime.StopRandomAds();

            var async = Application.LoadLevelAsync("MobilePlaying");
            yield return async;
            if (async.isDone)
            {
                // The new scene must contain an object tagged GameGUI with a GameGuiBase, whose
                // chat notification is handed to the chat before the game is created.
                var gameGui = GameObject.FindGameObjectWithTag("GameGUI");
                UIScreenChat.runtime._Chating.GameChatsetNotification(gameGui.GetComponent<GameGuiBase>()._chatNotification);
                RunMobileGame(gamePrefab, startData, entrStatus);
            }
        }
        else if (page == GlobalData.PAGES.WebPlaying) //run web3d
        {
            // Hides the menu chat and buttons and shows the preloader at 0% while the bundle
            // downloads.
            WebPrepareGameScene(true);

            var bundleName = "";
            var version = 1;

            // Several games share one bundle; each bundle has its own cache version from
            // GlobalData. A game not listed keeps an empty name and version 1.
            if (_game == GlobalData.GAME_TYPE.Chess || _game == GlobalData.GAME_TYPE.Checkers || 
                _game == GlobalData.GAME_TYPE.CheckersGiveaway || _game == GlobalData.GAME_TYPE.ChessGiveaway || 
                _game == GlobalData.GAME_TYPE.Corners || _game == GlobalData.GAME_TYPE.CheckersTwoSteps)
            {
                bundleName = "chesscheckerscorner.unity3d";
                version = GlobalData.verChessCheckersCorner;
            }
            else if (_game == GlobalData.GAME_TYPE.Reversi) 
            {
                bundleName = "reversi.unity3d";
                version = GlobalData.verReversi;
            }
            else if (_game == GlobalData.GAME_TYPE.Backgammon || _game == GlobalData.GAME_TYPE.BackgammonShort)
            {
                bundleName = "nards.unity3d";
                version = GlobalData.verNards;
            }
            else if (_game == GlobalData.GAME_TYPE.FoolClassic || _game == GlobalData.GAME_TYPE.FoolTransfer ||
                     _game == GlobalData.GAME_TYPE.Deberch || _game == GlobalData.GAME_TYPE.Belot || _game == GlobalData.GAME_TYPE.Thousand || 
                     _game == GlobalData.GAME_TYPE.Pineapple || _game == GlobalData.GAME_TYPE.Preference || _game == GlobalData.GAME_TYPE.King || 
                     _game == GlobalData.GAME_TYPE.Bridge)
            {
                bundleName = "cards.unity3d";
                version = GlobalData.verCards;
            }
            else if (_game == GlobalData.GAME_TYPE.Domino)
            {
                bundleName = "domino.unity3d";
                version = GlobalData.verDomino;
            }
            else if (_game == GlobalData.GAME_TYPE.Mahjong)
            {
                bundleName = "mahjong.unity3d";
                version = GlobalData.verMahjong;
            }

            // WebGL builds fetch bundles from "/www/"; other web players fetch them from
            // "/www/UnityPlaer/".
            var strPath = Application.platform == RuntimePlatform.WebGLPlayer ? "/www/" : "/www/UnityPlaer/";
            _baseUrl = GlobalData.URL2 + strPath + bundleName;
            Debug.Log("baseURL=" + _baseUrl);

            // Saved so BundleActiveReady can finish the launch if the bundle is not ready yet.
            _BungleInfo.gameType = _game;
            _BungleInfo.bundleName = bundleName;
            _BungleInfo.startData = startData;
            _BungleInfo.entrStatus = entrStatus;
            // When DownloadAndCache reports the bundle as available, the prefab is read from the
            // container now; otherwise the launch waits for BundleActiveReady.
            var bIsLoad = CachingLoad.Instance.DownloadAndCache(_baseUrl, bundleName, version);
            if (bIsLoad)
                ReadBungles(_game, bundleName, startData, entrStatus);
        }
        yield return null;
    }

    /// <summary>
    /// Does nothing without a running game. The game clears its own data first; only then is its
    /// object destroyed.
    /// </summary>
    public void EndGame()
    {
        if (_baseGame == null)
            return;

        _baseGame.ClearGameDataEndExit(true);
        if (_baseGame.gameObject != null)
            Destroy(_baseGame.gameObject);
    }

    public void GoToEmptyScene()
    {
        StartCoroutine(GotoPlayScreenNoGames(false));
    }

    public void GoToEmptySceneFromWeb()
    {
        StartCoroutine(GotoPlayScreenNoGames(true));
    }
    /// <summary>
    /// Loads the empty scene. Only the web variant then rebuilds the menu panels that
    /// WebPrepareGameScene(false) hid.
    /// </summary>
    IEnumerator GotoPlayScreenNoGames(bool fromWeb)
    {
        _page = GlobalData.PAGES.EmptyScene;
        var async = Application.LoadLevelAsync("EmptyScene");
        yield return async;
        if (async.isDone && fromWeb)
        {
            WebRestoreFromGame();
        }
        yield return null;
    }
    /// <summary>
    /// Deactivates every child of the panel root, then re-enables the menu panels at full alpha and
    /// hides the preloader. panelTables only gets its alpha reset and stays inactive. The chat page
    /// switched off by WebPrepareGameScene(true) is switched back on here.
    /// </summary>
    void WebRestoreFromGame()
    {
        _page = GlobalData.PAGES.MainMenu;
        var goTransRoot = GameObject.FindGameObjectWithTag("UI_RootPanels").transform;
        foreach (Transform tr in goTransRoot)
            tr.gameObject.SetActive(false);

        var panelUpTr = goTransRoot.FindChild("panelUp");
        panelUpTr.gameObject.SetActive(true);
        var panelUpPanel = panelUpTr.GetComponent<UIPanel>();
        panelUpPanel.alpha = 1.0f;
        panelUpTr.FindChild("back/icoDelphin").gameObject.SetActive(true);

        goTransRoot.FindChild("_Camera").gameObject.SetActive(true);
        goTransRoot.FindChild("panelProfile").gameObject.SetActive(true);
        goTransRoot.FindChild("panelProfile").GetComponent<UIPanel>().alpha = 1.0f;
        goTransRoot.FindChild("panelDown").gameObject.SetActive(true);
        goTransRoot.FindChild("panelDown").GetComponent<UIPanel>().alpha = 1.0f;
        goTransRoot.FindChild("panelGame").gameObject.SetActive(true);
        goTransRoot.FindChild("panelGame").GetComponent<UIPanel>().alpha = 1.0f;
        goTransRoot.FindChild("panelGame/listGames").gameObject.SetActive(true);
        goTransRoot.FindChild("back").gameObject.SetActive(true);
        goTransRoot.FindChild("panelTables").GetComponent<UIPanel>().alpha = 1.0f;
        goTransRoot.FindChild("panelPreloader").gameObject.SetActive(false);

        //enable chat panel
        var goChat = GameObject.FindGameObjectWithTag("GuiMenuController").transform.FindChild("ChatPage").GetComponent<ChatPage>();
        goChat.CanvasStandart.SetActive(true);
        goChat.EventSystemStandart.SetActive(true);
        goChat.gameObject.SetActive(true);


    }

    /// <summary>
    /// With true, before a bundle game loads: hides the chat and the menu action buttons and shows
    /// the preloader at 0%. With false, after the game scene has loaded: hides the preloader and
    /// the menu panels, leaves panelUp visible without its icon, and re-enables the buttons hidden
    /// by the true branch so the menu is complete when it returns.
    /// </summary>
    void WebPrepareGameScene(bool state)
    {
        var goUniRoot = GameObject.FindGameObjectWithTag("UI_RootPanels");
        var trRootPanels = goUniRoot.transform;
        if (state)
        {
            //disable chat panel
            var emptyScreen = GameObject.FindGameObjectWithTag("GuiMenuController").transform.FindChild("ChatPage").GetComponent<ChatPage>();
            emptyScreen.CanvasStandart.SetActive(false);
            emptyScreen.EventSystemStandart.SetActive(false);
            emptyScreen.gameObject.SetActive(false);
            
            //panelUp back
            var trBack = trRootPanels.FindChild("back");
            trBack.FindChild("btnQuest").gameObject.SetActive(false);
            trBack.FindChild("btnCallToAdmin").gameObject.SetActive(false);
            //panelPreload
            var trPreload = trRootPanels.FindChild("panelPreload");
            trPreload.FindChild("btnRandom").gameObject.SetActive(false);
            trPreload.FindChild("btnChampionat").gameObject.SetActive(false);
            trPreload.FindChild("btnTurnaments").gameObject.SetActive(false);
            trPreload.FindChild("btnTables").gameObject.SetActive(false);
            //panelPreloader
            var trPreloader = trRootPanels.FindChild("panelPreloader");
            _txtPercent = trPreloader.FindChild("txtPercent").GetComponent<UILabel>();
            _txtPercent.text = "0%";
            trPreloader.gameObject.SetActive(true);
        }
        else
        {
            var trPreloader = trRootPanels.FindChild("panelPreloader");
            trPreloader.gameObject.SetActive(false);
            PreLoadGame.Instance.ClosePreLoad();
            TablesPage.Instance.tabNewGame.FindChild("randomGame/imageFind").gameObject.SetActive(false);
            TablesPage.Instance.tabNewGame.FindChild("randomGame/txt").gameObject.SetActive(false);
            trRootPanels.FindChild("panelPreload").gameObject.SetActive(false);
            //panelUp
            var ppUp = trRootPanels.FindChild("panelUp").GetComponent<UIPanel>();
            ppUp.gameObject.SetActive(true);
            ppUp.alpha = 1.0f;
            ppUp.transform.FindChild("back/icoDelphin").gameObject.SetActive(false);
            //panelProfile
            var ppProfile = trRootPanels.FindChild("panelProfile").GetComponent<UIPanel>();
            ppProfile.gameObject.SetActive(false);
            ppProfile.alpha = 1.0f;
            //panelDown
            var ppDown = trRootPanels.FindChild("panelDown").GetComponent<UIPanel>();
            ppDown.gameObject.SetActive(false);
            ppDown.alpha = 1.0f;
            //panelGame
            var ppGames = trRootPanels.FindChild("panelGame").GetComponent<UIPanel>();
            ppGames.gameObject.SetActive(false);
            ppGames.alpha = 1.0f;
            //panelTables
            var ppTables = trRootPanels.FindChild("panelTables").GetComponent<UIPanel>();
            ppTables.gameObject.SetActive(false);
            ppTables.alpha = 1.0f;
            //back
            var trBack = trRootPanels.FindChild("back");
            trBack.gameObject.SetActive(false);
            trBack.FindChild("btnQuest").gameObject.SetActive(true);
            trBack.FindChild("btnCallToAdmin").gameObject.SetActive(true);
            //panelPreload
            var trPreload = trRootPanels.FindChild("panelPreload");
            trPreload.FindChild("btnRandom").gameObject.SetActive(true);
            trPreload.FindChild("btnChampionat").gameObject.SetActive(true);
            trPreload.FindChild("btnTurnaments").gameObject.SetActive(true);
            trPreload.FindChild("btnTables").gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Polling restarts even when the prefab is null. The game is instantiated at the origin and
    /// started according to entrStatus; any other status creates the game without starting it. The
    /// common screen is hidden only after a successful instantiate.
    /// </summary>
    private void RunMobileGame(GameObject gamePrefab, string startData, BaseGame.ENTER_STATUS entrStatus)
    {
        GlobalData.game_3d_click = false;
        start_IsOnLine();
        if (gamePrefab == null)
        {
            Debug.Log("gamePrefab = null");
            return;
        }
        var go = Instantiate(gamePrefab, Vector3.zero, Quaternion.identity) as GameObject;
        if (go != null)
        {
            _baseGame = go.GetComponent<BaseGame>();
            _baseGame._showAs2D = GlobalData.showAs2D;

            if (entrStatus == BaseGame.ENTER_STATUS.History)
                _baseGame.RunAsHistory(startData);
            else if (entrStatus == BaseGame.ENTER_STATUS.Guest)
                _baseGame.RunAsGuest(startData);
            else if (entrStatus == BaseGame.ENTER_STATUS.Restore)
                _baseGame.RunAsRestore(startData);

            UIScreenManager.runtime.CommonScreen.SetActive(false);
        }
    }

    /// <summary>
    /// Loads the WebPlaying scene, restarts polling and starts the game as on mobile. Only then
    /// does it close the preloader and hide the menu panels; a null prefab returns before that
    /// step, so the preloader stays visible.
    /// </summary>
    IEnumerator RunGameFromBundle(GameObject gamePrefab, string startData, BaseGame.ENTER_STATUS entrStatus)
    {
        GlobalData.game_3d_click = false;

        _page = GlobalData.PAGES.WebPlaying;
        var async = Application.LoadLevelAsync("WebPlaying");
        yield return async;
        if (async.isDone)
        {
            start_IsOnLine();
            if (gamePrefab == null)
            {
                Debug.Log("fromBundles: gamePrefab = null");
                yield break;
            }
            var goGame = Instantiate(gamePrefab, Vector3.zero, Quaternion.identity) as GameObject;
            if (goGame != null)
            {
                _baseGame = goGame.GetComponent<BaseGame>();
                _baseGame._showAs2D = GlobalData.showAs2D;
                if (entrStatus == BaseGame.ENTER_STATUS.History)
                    _baseGame.RunAsHistory(startData);
                else if (entrStatus == BaseGame.ENTER_STATUS.Guest)
                    _baseGame.RunAsGuest(startData);
                else if (entrStatus == BaseGame.ENTER_STATUS.Restore)
                    _baseGame.RunAsRestore(startData);
            }
            else
                Debug.Log("goGame is empty!");

            WebPrepareGameScene(false);
        }
        yield return null;
    }
    #region Load parts
   
    /// <summary>
    /// Looks in the cached container for an object named after either the bundle or the game's
    /// manager; for example, Checkers looks for "CheckersManager" in chesscheckerscorner.unity3d.
    /// On no match the launch stops with only a log line.
    /// </summary>
    void ReadBungles(GlobalData.GAME_TYPE gameType, string bundleName, string startData, BaseGame.ENTER_STATUS entrStatus)
    {
        var objectName = GetObjectName(gameType);
        var asset = CachingLoad.Instance.GetAssetBundle(bundleName);
        var gamePrefab = asset.objectList.FirstOrDefault(go => go.name == bundleName || go.name == objectName);
        if (gamePrefab != null)
        {
            Debug.Log("ReadBungles: name=" + gamePrefab.name + " status=" + entrStatus.ToString());
            StartCoroutine(RunGameFromBundle(gamePrefab, startData, entrStatus));
        }
        else
            Debug.Log("ReadBungles can't find bundle: " + bundleName);
    }

    public void BundleActiveReady()
    {
        StartCoroutine(LoadObjects(_BungleInfo.gameType, _BungleInfo.bundleName, _BungleInfo.startData, _BungleInfo.entrStatus));
    }
    
    /// <summary>
    /// Loads the game's own prefab asynchronously from the active bundle, and Update shows its
    /// progress through _request. A missing prefab throws. A missing container stops the launch.
    /// </summary>
    IEnumerator LoadObjects(GlobalData.GAME_TYPE gameType, string bundleName, string startData, BaseGame.ENTER_STATUS entrStatus)
    {
        //1. loading first part
        var objectName = GetObjectName(gameType);

        // Load the object asynchronously
        _request = CachingLoad.Instance._bundleActive.LoadAssetAsync(objectName, typeof(GameObject));
        yield return _request;
        // Get the reference to the loaded object
        var gamePrefab = _request.asset as GameObject;
        if (gamePrefab == null)
        {
            Debug.Log("loadObjects: gamePrefab = null");
            throw new ArgumentNullException("bundleName");
        }
        var asset = CachingLoad.Instance.GetAssetBundle(bundleName);
        if (asset == null)
        {
            Debug.Log("AssetBundleContainer is null");
            yield break;
        }

        String[] arrayParts = null;
        // The loaded prefab is renamed to its manager name so that ReadBungles and LoadOtherParts
        // can find it in objectList by name. Multi-game bundles also list their sibling prefabs in
        // arrayParts; single-game bundles leave it null.
        if (bundleName == "chesscheckerscorner.unity3d")
        {
            arrayParts = new String[] {"ChessManager", "ChessGiveawayManager", "CheckersManager", "CheckersGiveawayManager", "CheckersTwoStepsManager", "CornersManager" };
            if (gameType == GlobalData.GAME_TYPE.Chess) gamePrefab.name = "ChessManager";
            else if (gameType == GlobalData.GAME_TYPE.ChessGiveaway) gamePrefab.name = "ChessGiveawayManager";
            else if (gameType == GlobalData.GAME_TYPE.Checkers) gamePrefab.name = "CheckersManager";
            else if (gameType == GlobalData.GAME_TYPE.CheckersGiveaway) gamePrefab.name = "CheckersGiveawayManager";
            else if (gameType == GlobalData.GAME_TYPE.CheckersTwoSteps) gamePrefab.name = "CheckersTwoStepsManager";
            else if (gameType == GlobalData.GAME_TYPE.Corners) gamePrefab.name = "CornersManager";
        }
        else if (bundleName == "reversi.unity3d")
        {
            gamePrefab.name = "Reversi";
        }
        else if (bundleName == "nards.unity3d")
        {
            arrayParts = new String[] { "BackgammonLongManager", "BackgammonShortManager" };
            if (gameType == GlobalData.GAME_TYPE.Backgammon) gamePrefab.name = "BackgammonLongManager";
            else if (gameType == GlobalData.GAME_TYPE.BackgammonShort) gamePrefab.name = "BackgammonShortManager";
        }
        else if (bundleName == "cards.unity3d") 
        {
            arrayParts = new String[] { "FoolClassic", "FoolTransfer", "Deberch", "Belot", "Bridge", "Thousand", "King", "Preference", "Pineapple" };
            if (gameType == GlobalData.GAME_TYPE.FoolClassic) gamePrefab.name = "FoolClassic";
            else if (gameType == GlobalData.GAME_TYPE.FoolTransfer) gamePrefab.name = "FoolTransfer";
            else if (gameType == GlobalData.GAME_TYPE.Deberch) gamePrefab.name = "Deberch";
            else if (gameType == GlobalData.GAME_TYPE.Belot) gamePrefab.name = "Belot";
            else if (gameType == GlobalData.GAME_TYPE.Bridge) gamePrefab.name = "Bridge";
            else if (gameType == GlobalData.GAME_TYPE.Thousand) gamePrefab.name = "Thousand";
            else if (gameType == GlobalData.GAME_TYPE.King) gamePrefab.name = "King";
            else if (gameType == GlobalData.GAME_TYPE.Preference) gamePrefab.name = "Preference";
            else if (gameType == GlobalData.GAME_TYPE.Pineapple) gamePrefab.name = "Pineapple";
        }
        else if (bundleName == "domino.unity3d")
        {
            gamePrefab.name = "Domino";
        }
        else if (bundleName == "mahjong.unity3d")
        {
            gamePrefab.name = "Mahjong";
        }

        // The game starts at once; the sibling prefabs load afterwards in the background.
        asset.objectList.Add(gamePrefab);

        StartCoroutine(RunGameFromBundle(gamePrefab, startData, entrStatus));
        StartCoroutine(LoadOtherParts(arrayParts, asset));
        // Clearing _request stops Update from overwriting the label with a finished load's 100%.
        if (_request.isDone)
            _request = null;
    }
    /// <summary>
    /// The names must match the object names used inside the bundles and in LoadObjects. Any type
    /// not listed, including an unknown one, maps to "Pineapple".
    /// </summary>
    private string GetObjectName(GlobalData.GAME_TYPE gameType)
    {
        var objectName = gameType == GlobalData.GAME_TYPE.Chess ? "ChessManager" :
                        gameType == GlobalData.GAME_TYPE.ChessGiveaway ? "ChessGiveawayManager" :
                        gameType == GlobalData.GAME_TYPE.Checkers ? "CheckersManager" :
                        gameType == GlobalData.GAME_TYPE.CheckersGiveaway ? "CheckersGiveawayManager" :
                        gameType == GlobalData.GAME_TYPE.CheckersTwoSteps ? "CheckersTwoStepsManager" :
                        gameType == GlobalData.GAME_TYPE.Corners ? "CornersManager" :
                        gameType == GlobalData.GAME_TYPE.BackgammonShort ? "BackgammonShortManager" :
                        gameType == GlobalData.GAME_TYPE.Backgammon ? "BackgammonLongManager" :
                        gameType == GlobalData.GAME_TYPE.FoolClassic ? "FoolClassic":
                        gameType == GlobalData.GAME_TYPE.FoolTransfer ? "FoolTransfer":
                        gameType == GlobalData.GAME_TYPE.Deberch ? "Deberch" :
                        gameType == GlobalData.GAME_TYPE.Belot ? "Belot" :
                        gameType == GlobalData.GAME_TYPE.Bridge ? "Bridge" :
                        gameType == GlobalData.GAME_TYPE.Thousand ? "Thousand" :
                        gameType == GlobalData.GAME_TYPE.King ? "King" :
                        gameType == GlobalData.GAME_TYPE.Mahjong ? "Mahjong" :
                        gameType == GlobalData.GAME_TYPE.Reversi ? "Reversi" :
                        gameType == GlobalData.GAME_TYPE.Domino ? "Domino" :
                        gameType == GlobalData.GAME_TYPE.Preference ? "Preference" : "Pineapple";
        return objectName;
    }
    /// <summary>
    /// Returns at once for single-game bundles. Otherwise it waits 30 s so the started game is not
    /// slowed, then loads each sibling prefab not yet in the container, one at a time, renaming
    /// each one so later name lookups succeed. A part that fails to load is skipped.
    /// </summary>
    IEnumerator LoadOtherParts(String[] arrayParts, AssetBundleContainer asset)
    {
        if (arrayParts == null)
            yield break;

        yield return new WaitForSeconds(30f);

        foreach (var objectName in arrayParts)
        {
            var name1 = objectName;
            var isHave = asset.objectList.Any(go => go.name == name1);
            if (!isHave)
            {
                var request = CachingLoad.Instance._bundleActive.LoadAssetAsync(objectName, typeof(GameObject));
                yield return request;
                var gamePrefab = request.asset as GameObject;
                if (gamePrefab != null)
                {
                    gamePrefab.name = objectName;
                    asset.objectList.Add(gamePrefab);
                }
            }
        }
    }

    #endregion

    #region Load ava, gifts
    public void LoadAva(string path, int idUser, string login, UITexture ava, Texture2D pTexture2D)
    {
        StartCoroutine(LoadingAva(path, idUser, login, ava, pTexture2D));
    }

    /// <summary>
    /// Downloads into the caller's texture and, if a widget is given, shows it; an empty path does
    /// nothing. Nothing is added to the avatar cache.
    /// </summary>
    IEnumerator LoadingAva(string path, int idUser, string login, UITexture ava, Texture2D pTexture2D)
    {
        Debug.Log("LoadingAva=" + login);
        if (string.IsNullOrEmpty(path))
            yield break;
        var url = GlobalData.URL2 + path;
        var wwwAva = new WWW(url);

        yield return wwwAva;
        if (wwwAva.error != null)
        {
            Debug.Log("ava: " + wwwAva.error);
        }
        else
        {
            // LoadImageIntoTexture replaces the texture's contents and size with the downloaded
            // image.
            wwwAva.LoadImageIntoTexture(pTexture2D);

            if (ava != null)
                ava.mainTexture = pTexture2D;
        }
        wwwAva.Dispose();
    }

    public void LoadAva(string path, int idUser, string login, bool inProfile, UITexture txtAva)
    {
        StartCoroutine(LoadAva2(path, idUser, login,inProfile, txtAva));
    }

    /// <summary>
    /// Downloads an avatar into a new texture, shows it on the widget and offers it to the cache.
    /// In profile view, a copy scaled to the widget's size is displayed while the unscaled texture
    /// is cached. AddAvaItem drops it if the id is 0 or already cached.
    /// </summary>
    IEnumerator LoadAva2(string path, int idUser, string login, bool inProfile, UITexture txtAva)
    {
        if (string.IsNullOrEmpty(path))
            yield break;
        var url = GlobalData.URL2 + path;
        var wwwAva = new WWW(url);

        yield return wwwAva;
        if (wwwAva.error != null)
        {
            Debug.Log("loadAva: error: " + wwwAva.error + " url=" + url);
        }
        else
        {
            var text2D = new Texture2D(100, 100);
            wwwAva.LoadImageIntoTexture(text2D);
            if (inProfile)
            {
                txtAva.mainTexture = Image.scaleTexture(text2D, txtAva.width, txtAva.height);
                AddAvaItem(idUser, path, login, text2D);
            }
            else
            {
                txtAva.mainTexture = text2D;
                AddAvaItem(idUser, path, login, text2D);
            }
        }
        wwwAva.Dispose();
    }

    public void LoadGift(String path, int idUser, GameObject item, String nameGift)
    {
        StartCoroutine(LoadingGift(path, idUser, item, nameGift));
    }

    /// <summary>
    /// The item must have a "texture2d" child with a UITexture and an "icon" child. After the
    /// download, the image is shown at its own pixel size, the icon is hidden and the texture is
    /// cached under the user id and gift name. On a download error the item is left unchanged.
    /// </summary>
    IEnumerator LoadingGift(String path, int idUser, GameObject item, String nameGift)
    {
        if (string.IsNullOrEmpty(path))
            yield break;
        var url = GlobalData.URL2 + path;
        var wwwGift = new WWW(url);

        yield return wwwGift;
        if (wwwGift.error != null)
        {
            Debug.Log("ava: " + wwwGift.error + " url=" + url);
        }
        else
        {
            var text2d = new Texture2D(100, 100);
            wwwGift.LoadImageIntoTexture(text2d);
            var txtAva = item.transform.FindChild("texture2d").GetComponent<UITexture>();
            txtAva.mainTexture = text2d;
            txtAva.MakePixelPerfect();
            item.transform.FindChild("icon").gameObject.SetActive(false);
            AddGift(idUser, nameGift, text2d);
        }
        wwwGift.Dispose();
    }
    #endregion
}
