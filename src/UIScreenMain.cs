/*
 * Runs the main menu screen. Awake builds the card and table game lists and labels the type
 * buttons with their sizes, and Start fills the roulette with card games and finds MainManager by
 * tag. Each OnEnable starts three polling coroutines, and the looping ones run while _bLooping is
 * true, which OnDisable clears. Authorization answers are split on commas and profile answers on
 * semicolons; the first profile answer also triggers one bonus check, which ClearData re-arms. The
 * toolbar buttons toggle the profile, chat and statistics screens behind the _canClickBtn lock,
 * which Wait1Sec later restores through ClickBtnEnable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

using UnityEngine.Analytics;

public class UIScreenMain : UIScreen
{
    // static fields
    public static  UIScreenMain runtime;

    // private fields
    private MainManager _mManager;

    // public visible variables
    public UILabel txtVersion; //!< Версия программы для публикации на устройстве.
    public UIScreenBonus BonusPage; //!< Экран "Суперприз".
    public UILabel txtNumGamers; //!< Количество игроков online.


    public UILabel lbl_playerName;
    public UILabel lbl_playerName_Pro;
    public UILabel lbl_playerGold;
    public UILabel lbl_playerEnergy;
    public UITexture tex_playerAvatar;
    public UISprite _energyIco;

    public UITexture _ava;
    public Texture _avaDefault;
    public UISprite AvaBorder;

    public GameRoulette roulette;

    /// <summary>
    /// Gates the polling loops; true from OnEnable until OnDisable.
    /// </summary>
    private bool _bLooping = false;
    private bool _proAcc = false;
    /// <summary>
    /// True once a bonus check has been requested, so SetMyProfileInfo asks only once until
    /// ClearData resets it.
    /// </summary>
    private bool _isBonusChecking = false;

    public List<GameRow_TypeButton> gameTypesBtns;
    public Dictionary<GameRow_TypeButton.GameType, List<GameRouletteItemInfo>> gamesByType = new Dictionary<GameRow_TypeButton.GameType, List<GameRouletteItemInfo>>();

    private bool _canClickBtn = true;

    protected override void Awake()
    {
        base.Awake();
        runtime = this;


        var cardGames = new List<GameRouletteItemInfo>()
        {
            new GameRouletteItemInfo("Дурак\nклассический", "gameIcon_9", GlobalData.GAME_TYPE.FoolClassic, 0, GameRow_TypeButton.GameType.Card, true),
            new GameRouletteItemInfo("Дурак\nпереводной", "gameIcon_9", GlobalData.GAME_TYPE.FoolTransfer, 0, GameRow_TypeButton.GameType.Card, true),
            new GameRouletteItemInfo("Деберц", "gameIcon_11", GlobalData.GAME_TYPE.Deberch, 0, GameRow_TypeButton.GameType.Card, true),
            new GameRouletteItemInfo("Белот", "gameIcon_12", GlobalData.GAME_TYPE.Belot, 0, GameRow_TypeButton.GameType.Card, true),
            new GameRouletteItemInfo("Бридж", "gameIcon_13", GlobalData.GAME_TYPE.Bridge, 0, GameRow_TypeButton.GameType.Card, false),
            new GameRouletteItemInfo("Тысяча", "gameIcon_14", GlobalData.GAME_TYPE.Thousand, 0, GameRow_TypeButton.GameType.Card, false),
            new GameRouletteItemInfo("Кинг", "gameIcon_15", GlobalData.GAME_TYPE.King, 0, GameRow_TypeButton.GameType.Card, true),
            new GameRouletteItemInfo("Преферанс", "gameIcon_19", GlobalData.GAME_TYPE.Preference, 0, GameRow_TypeButton.GameType.Card, false),
            new GameRouletteItemInfo("Ананс", "gameIcon_20", GlobalData.GAME_TYPE.Pineapple, 0, GameRow_TypeButton.GameType.Card, false),
        };

        var tableGames = new List<GameRouletteItemInfo>()
        {
            new GameRouletteItemInfo("Шахматы", "gameIcon_1", GlobalData.GAME_TYPE.Chess, 0, GameRow_TypeButton.GameType.Table, true),
            new GameRouletteItemInfo("Шахматы\nподдавки", "gameIcon_1", GlobalData.GAME_TYPE.ChessGiveaway, 0, GameRow_TypeButton.GameType.Table, true),
            new GameRouletteItemInfo("Шашки", "gameIcon_3", GlobalData.GAME_TYPE.Checkers, 0, GameRow_TypeButton.GameType.Table, true),
            new GameRouletteItemInfo("Шашки\nподдавки", "gameIcon_3", GlobalData.GAME_TYPE.CheckersGiveaway, 0, GameRow_TypeButton.GameType.Table, true),
            new GameRouletteItemInfo("Шашки\nдвух-ходовые", "gameIcon_3", GlobalData.GAME_TYPE.CheckersTwoSteps, 0, GameRow_TypeButton.GameType.Table, true),
            new GameRouletteItemInfo("Уголки", "gameIcon_6", GlobalData.GAME_TYPE.Corners, 0, GameRow_TypeButton.GameType.Table, true),
            new GameRouletteItemInfo("Нарды\nкороткие", "gameIcon_7", GlobalData.GAME_TYPE.BackgammonShort, 0, GameRow_TypeButton.GameType.Table, true),
            new GameRouletteItemInfo("Нарды\nдлинные", "gameIcon_7", GlobalData.GAME_TYPE.Backgammon, 0, GameRow_TypeButton.GameType.Table, true),
            new GameRouletteItemInfo("Домино", "gameIcon_18", GlobalData.GAME_TYPE.Domino, 0, GameRow_TypeButton.GameType.Table, true),
            new GameRouletteItemInfo("Маджонг", "gameIcon_16", GlobalData.GAME_TYPE.Mahjong, 0, GameRow_TypeButton.GameType.Table, false),
            new GameRouletteItemInfo("Реверси", "gameIcon_17", GlobalData.GAME_TYPE.Reversi, 0, GameRow_TypeButton.GameType.Table, true),
        };

        gamesByType.Add(GameRow_TypeButton.GameType.Card,  cardGames);
        gamesByType.Add(GameRow_TypeButton.GameType.Table, tableGames);

        // Each type button gets the size of its list, here 9 card games and 11 table games.
        gameTypesBtns.Where(a => a.type == GameRow_TypeButton.GameType.Card).Do(a => a.UpdateInfo(cardGames.Count));
        gameTypesBtns.Where(a => a.type == GameRow_TypeButton.GameType.Table).Do(a => a.UpdateInfo(tableGames.Count));
    }

    /// <summary>
    /// Обработка события Start.
    /// </summary>
    public override void Start()
    {
        txtVersion.text = "v. " + GlobalData._version;
        base.Start();
        // Starts on the card category: the card button is selected, every other button deselected,
        // and the roulette loaded with card games to match.
        gameTypesBtns.Do(a => { if ( a.type == GameRow_TypeButton.GameType.Card ) a.Select();  else a.Deselect(); });
        GameTypeButtonClicked(GameRow_TypeButton.GameType.Card);

        GameObject tmp = GameObject.FindGameObjectWithTag("MainManager");
        // If no object carries the MainManager tag, _mManager stays null and UserInfo and
        // UpdateUserInfo do nothing.
        if (tmp != null)
        {
          _mManager = tmp.GetComponent<MainManager>();
        }
    }

    /// <summary>
    /// Обработка события OnEnable.
    /// </summary>
    private void OnEnable()
    {
        AndroidGoogleAnalytics.Instance.SendView("Main Page");
        Analytics.CustomEvent("Main Page", null);
        this._bLooping = true;
        _canClickBtn = true;
        // Unity calls OnEnable before Start on first activation, and each coroutine waits its
        // delay (3, 1 and 2 seconds) before its first request.
        StartCoroutine(GetNumPlayers(3.0f));
        StartCoroutine(UserInfo(1f));
        StartCoroutine(NumPlayersInGames(2.0f));
    }

    /// <summary>
    /// Returns the screen to a logged-out state: default avatar, bonus check re-armed, no message
    /// items or contacts, blank labels and the non-PRO border.
    /// </summary>
    public void ClearData()
    {
        _ava.mainTexture = _avaDefault;
        _isBonusChecking = false;

        List<Transform> temp = UIScreenMessages.runtime.messagesItems_grid.GetAllChildList();
        // Destroys every child GameObject of messagesItems_parent; Unity's Destroy takes effect at
        // the end of the frame.
        foreach (Transform item in UIScreenMessages.runtime.messagesItems_parent)
        {
          Destroy(item.gameObject);
        }
        temp.Clear();
        UIScreenMessages.runtime.messagesItems.Clear();

        UIScreenContacts.runtime.ClearContacts();

        lbl_playerName.text = string.Empty;
        lbl_playerName_Pro.text = string.Empty;
        // With _proAcc false, the next profile answer with PRO days reapplies the PRO label and
        // border, because SetMyProfileInfo only updates them when the state flips.
        _proAcc = false;
        AvaBorder.spriteName = "user_add";
        lbl_playerGold.text = string.Empty;
        lbl_playerEnergy.text = string.Empty;
    }
    

    /// <summary>
    /// Обработка события OnDisable.
    /// </summary>
    private void OnDisable()
    {
        this._bLooping = false;
    }

    /// <summary>
    /// Подпрограмма получения информации о пользователе и обновления её на экране.
    /// </summary>
    /// <param name="delayTime"> Задержка перед обновлением.</param>
    /// <returns>IEnumerator</returns>
    IEnumerator UserInfo(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        
        if (_mManager != null)
        {
            // An id of 0 means the user is not yet authorized, so authorization is requested and
            // Authorization starts the profile polling itself.
            if (_mManager._myId == 0)
            {
                NetworkManager.Instance.Authorization(Authorization);
            }
            else if (gameObject.activeSelf)
            {
                StartCoroutine(ReadMyProfile(10f));
            }
        }
    }

    /// <summary>
    /// Запрос об авторизации пользователя.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="wwwGet">Ответ сервера, содержащий информацию об авторизации пользователя.</param>
    private void Authorization(object sender, AnswerWebParams wwwGet)
    {
        // Expects the status "ok" first, then the login, then the avatar path; any other first
        // field leaves everything unchanged.
        string[] users = wwwGet.text.Split(',');
        if (users[0] == "ok")
        {
            // сохранение имени пользователя
            this.lbl_playerName.text = users[1]; 
            GlobalData.user_login = this._mManager._myLogin = users[1];

            GlobalData.pathAva = users[2];

            // сохранение аватарки текущего пользователя
            _mManager.LoadAva(users[2], _mManager._myId, users[1], false, _ava);
            _mManager.AdminChecking();

            // One immediate profile read, then polling every 10 seconds while the screen is
            // active, then a check whether an unfinished game can be resumed.
            NetworkManager.Instance.GetUserInfo(SetMyProfileInfo);
            if (gameObject.activeSelf)
            {
                StartCoroutine(ReadMyProfile(10f));
            }
            NetworkManager.Instance.TryReturnToGame(TryReturnToGame);
        }
    }

    /// <summary>
    /// Подпрограмма чтения профиля пользователя.
    /// </summary>
    /// <param name="delayTime">Задержка обращения к серверу за информацией о пользователе.</param>
    /// <returns>IEnumerator</returns>
    IEnumerator ReadMyProfile(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        // Waits before the first read and between reads; the loop ends on its next pass after
        // OnDisable clears _bLooping.
        while (_bLooping)
        {
            NetworkManager.Instance.GetUserInfo(SetMyProfileInfo);
            yield return new WaitForSeconds(delayTime);
        }
    }

    public void UpdateUserInfo()
    {
        // Skipped until MainManager is found and the user has a nonzero id.
        if (_mManager == null || _mManager._myId == 0)
        {
          return;
        }

        NetworkManager.Instance.GetUserInfo(SetMyProfileInfo);
    }

    /// <summary>
    /// Установка полученной информации о профиле пользователя.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="wwwGet">Ответ сервера, содержащий информацию о профиле пользователя.</param>
    void SetMyProfileInfo(object sender, AnswerWebParams wwwGet)
    {
        var answerParams = wwwGet.text.Split(';');
        // A single field means the answer carries no profile. Otherwise fields 3 to 6 are gold,
        // energy, PRO days and the user id, so at least seven fields are needed.
        if (answerParams.Length == 1)
        {
          return;
        }

        this._mManager._myId = int.Parse(answerParams[6]);
        this.lbl_playerGold.text = answerParams[3];
        this.lbl_playerEnergy.text = answerParams[4];

        var proAccDays = int.Parse(answerParams[5]);
        // проверка аккаунта_Про
        var isPlayerPro = proAccDays > -1;
        // The label and border are rewritten only when the PRO state changes.
        if (_proAcc != isPlayerPro)
        {
            _proAcc = isPlayerPro;
            this.lbl_playerName_Pro.text = _proAcc ? "PRO" : string.Empty;
            AvaBorder.spriteName = _proAcc ? "ava_canvas" : "user_add";
        }

        // проверка наличия суперприза
        if (!_isBonusChecking)
        {
          NetworkManager.Instance.CheckBonus(PlayerBonus);
          _isBonusChecking = true;
        }
    }

    /// <summary>
    /// Определяет, играет ли пользователь при Pro-аккаунте.
    /// </summary>
    /// <returns>true, если пользователь играет при PRO-аккаунте, иначе false.</returns>
    public bool IsPlayerPro()
    {
        return this._proAcc;
    }

    /// <summary>
    /// Подпрограмма чтения количества пользователей.
    /// </summary>
    /// <param name="delayTime">Задержка обращения к серверу за информацией о пользователе.</param>
    /// <returns>IEnumerator</returns>
    IEnumerator GetNumPlayers(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        while (this._bLooping)
        {
            NetworkManager.Instance.GetNumUsersOnLine(SetNumPlayers);
            yield return new WaitForSeconds(delayTime);
        }
    }

    /// <summary>
    /// Установка количества пользователей online. 
    /// </summary>
    /// <param name="sendparams">Ответ сервера, содержащий количество пользователей online.</param>
    void SetNumPlayers(object sender, AnswerWebParams sendparams)
    {
        txtNumGamers.text = sendparams.text;
    }

    /// <summary>
    /// Проверка возможности возвращения в игру.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="wwwGet">Ответ сервера о возможности возвращения в игру.</param>
    void TryReturnToGame(object sender, AnswerWebParams wwwGet)
    {
        // Any non-empty answer means a game can be restored.
        if (wwwGet.text.Length > 0)
        {
            StartCoroutine(RestoreGame());
        }
    }

    /// <summary>
    /// Подпрограмма, для восстановления игры.
    /// </summary>
    /// <returns></returns>
    IEnumerator RestoreGame()
    {
        // Posts the stored game type and id with the session hash. A non-empty reply is the game
        // state, which is passed to RunGame in Restore mode after the main and common screens are
        // hidden.
        var form = new WWWForm();
        form.AddField("api", "games");
        form.AddField("api_2", GlobalData.game_ss_type);
        form.AddField("func", "init_restart");
        form.AddField("hash", _mManager.GetHash());
        form.AddField("gid", GlobalData.game_ss_idnt);
        
        WWW www = new WWW(GlobalData.URL, form);
        
        yield return www;
        
        if (www.error != null)
        {
          Debug.Log("init_restart:(" + GlobalData.game_ss_idnt + ") :" + www.error);
        }
        else
        {
          Debug.Log("init_restart=" + www.text);
          if (www.text.Length > 0)
          {
              _mManager.requestGameID = GlobalData.game_ss_type;
              UIScreenManager.runtime.Hide("Main");
              UIScreenManager.runtime.CommonScreen.gameObject.SetActive(false);
              UIScreenManager.runtime.CommonScreen.SetActive(false);
              _mManager.RunGame(_mManager.requestGameID, www.text, BaseGame.ENTER_STATUS.Restore);
          }
        }
        
        // Runs on both the error and success paths, after the reply has been read.
        www.Dispose();
    }
    
    /// <summary>
    /// Подпрограмма-ожидания для запроса количества пользователей в играх.
    /// </summary>
    /// <param name="delayTime">Продолжительность задержки.</param>
    /// <returns></returns>
    IEnumerator NumPlayersInGames(float delayTime)
    {
        
        yield return new WaitForSeconds(delayTime);
        while (_bLooping)
        {
            // Counts are requested only once a user id is known.
            if (_mManager._myId != 0)
            {
                NetworkManager.Instance.NumPlayersInGames(PlayersInGames);
            }
            yield return new WaitForSeconds(delayTime);
        }
    }

    /// <summary>
    /// Выполняется при получении ответа о количестве пользователей в играх.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="sendparams">Ответ от сервера.</param>
    void PlayersInGames(object sender, AnswerWebParams sendparams)
    {
        var counts = sendparams.text.Split(';');

        // Entry i-1 holds the count for game id i: "4;0;7" gives ids 1, 2 and 3 the counts 4, 0
        // and 7.
        for (int i = 1; i < counts.Length + 1; i++)
        {
            var count = int.Parse(counts[i-1]);

            this.roulette.UpdateItemInfo(GlobalData.GetGameTypeById(i), count);
        }
    }

    private void PlayerBonus(object sender, AnswerWebParams sendparams)
    {
        // A numeric answer is a bonus amount, shown on the bonus page with its sound. Any other
        // answer shows the super bonus view, except to admins.
        if (GlobalData.IsNumber(sendparams.text))
        {
          var iBonus = int.Parse(sendparams.text);
          BonusPage.CreateContent(iBonus);
          UIScreenManager.runtime.Show(BonusPage);
          SoundManager.Instance.GetBonus();
        }
        else if (!_mManager.IsAdmin())
        {
          BonusPage.ShowSuperBonus();
        }
    }

    /// <summary>
    /// Выбрана покупка пакета с рекламой.
    /// </summary>
    public void BtnBuy_Clicked()
    {
        UIScreenShop.runtime.PreSelectIdCancel();
        UIScreenShop.runtime.Show();
        SoundManager.Instance.ClickOn();
    }

    private void ClickBtnEnable()
    {
        _canClickBtn = true;
    }

    /// <summary>
    /// Выбрана кнопка аватарки слева вверху.
    /// </summary>
    public void BtnMale_Clicked()
    {
        if ( !this._canClickBtn ) {
            return;
        }

        // Acts as a toggle: if the user's own profile is already shown it goes back, otherwise it
        // opens that profile and copies the displayed name into it.
        bool isProfileOpen = UIScreenProfile.runtime.IsOpen() && UIScreenProfile.runtime.curProfileIsSelf;
        if ( isProfileOpen ) {
            UIScreenProfile.runtime.BackButtonClicked();
        } else  {
            UIScreenProfile.runtime.ShowMyProfile();
            UIScreenProfile.runtime.lbl_playerInfo_name.text = this.lbl_playerName.text;
        }

        UIScreenManager.runtime.Wait1Sec(ClickBtnEnable);

        SoundManager.Instance.ClickOn();
    }

    /// <summary>
    /// Выбрана кнопка, для перехода в экран глобального чата.
    /// </summary>
    public void BtnChatClicked()
    {
        if ( !this._canClickBtn ) {
            return;
        }

        UIScreen chatScreen = UIScreenChat.runtime;
        // Chat counts as open only when it is the manager's current screen.
        bool isChatOpen = UIScreenManager.runtime.currentScreen == chatScreen;

        if (isChatOpen) {
            UIScreenChat.runtime.BackButtonClicked();
        } else {
            UIScreenChat.runtime.Show();
        }
        
        // Stays locked until Wait1Sec calls ClickBtnEnable.
        this._canClickBtn = false;
        UIScreenManager.runtime.Wait1Sec(ClickBtnEnable);

        SoundManager.Instance.ClickOn();
    }

    public void BtnOpenMsgs()
    {
        UIScreenMessages.runtime.Show();
        SoundManager.Instance.ClickOn();
    }

    /// <summary>
    /// Выбрана кнопка Настройки, для перехода в экран Настроек.
    /// </summary>
    public void BtnGear_Clicked()
    {   
        if ( !this._canClickBtn ) {
            return;
        }

        // Toggles the statistics screen the same way the avatar button toggles the profile.
        if ( UIScreenStatistics.runtime.IsOpen() ) {
            UIScreenStatistics.runtime.BackButtonClicked();
        } else {
            UIScreenStatistics.runtime.Show();
        }

        UIScreenManager.runtime.Wait1Sec(ClickBtnEnable);
        
        SoundManager.Instance.ClickOn();
    }

    public void GameTypeButtonClicked(GameRow_TypeButton.GameType gameType)
    {
        // Replaces the roulette contents with the chosen category's list. Only Card and Table have
        // lists, so any other type throws KeyNotFoundException.
        roulette.ClearItems();
        roulette.AddItems(gamesByType[gameType]);
    }

    /// <summary>
    /// Only plays the click sound; the roulette is not changed here.
    /// </summary>
    public void BtnCardGames_Clicked()
    {
        SoundManager.Instance.ClickOn();
    }

    public void BtnTableGames_Clicked()
    {
        SoundManager.Instance.ClickOn();
    }

    /// <summary>
    /// Opens the user's own profile without toggling and copies the name label; unlike
    /// BtnMale_Clicked, it ignores the click lock.
    /// </summary>
    public void ShowCurrentPlayerInfo()
    {
        UIScreenProfile.runtime.ShowMyProfile();
        UIScreenProfile.runtime.lbl_playerInfo_name.text = lbl_playerName.text;
    }

}
