using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gift page of the web shop (tab 4; tag "GiftsPage"). Fills the shop's gift grid from the server
/// catalogue (gifts/get_items_list, categories 1-3, as on mobile), keeps the chosen gift and
/// receiver, and sends the gift with gifts/add_item. Both requests go through NetworkManager.
/// </summary>
public class GiftsPage : MonoBehaviour
{
    /// <summary>
    /// A gift button: UIButton and UISprite for ShopPage.SelectGoods, children check, sel,
    /// texture2d, icon (for MainManager.LoadGift) and price (UILabel). It is named by the gift id.
    /// </summary>
    public GameObject _itemGiftPrefab;
    /// <summary>The receiver's login; white when it names a known user, gray when not.</summary>
    public UIInput _inputLogin;
    public UILabel _txtInfo;

    MainManager _mManager;
    int _idUser = -1;
    int _idGift = -1;
    readonly HashSet<int> _shownGifts = new HashSet<int>();
    float _timerInfo;
    bool _bInfo;

    void Update()
    {
        if (_bInfo && Time.time > _timerInfo)
        {
            _txtInfo.gameObject.SetActive(false);
            _bInfo = false;
        }
    }

    /// <summary>
    /// SetUser can come before this page has ever been active, so the manager is looked up here.
    /// </summary>
    MainManager Manager()
    {
        if (_mManager == null)
        {
            GameObject go = GameObject.FindGameObjectWithTag("MainManager");
            if (go != null)
                _mManager = go.GetComponent<MainManager>();
        }
        return _mManager;
    }

    /// <summary>
    /// Rebuilds the gift grid from the catalogue. The chosen receiver is kept (FriendListPage sets
    /// it before the shop opens); the chosen gift is not.
    /// </summary>
    public void OnShowPanel()
    {
        ShopPage.Instance._tableGiftGride.transform.Clear();
        _shownGifts.Clear();
        _idGift = -1;
        for (int cat = 1; cat <= 3; cat++)
            NetworkManager.Instance.GiftsReadAll(GiftsRead, cat, (cat - 1) * 0.3f);
    }

    /// <summary>
    /// Records "id,name,price,imagePath" separated by ';'. A gift already in the grid (a second
    /// OnShowPanel while the first answers are on their way) is not added again.
    /// </summary>
    void GiftsRead(object sender, AnswerWebParams wwwGet)
    {
        UIGrid grid = ShopPage.Instance._tableGiftGride;
        foreach (string record in wwwGet.text.Split(';'))
        {
            string[] data = record.Split(',');
            if (data.Length < 4)
                continue;
            int id = int.Parse(data[0]);
            if (!_shownGifts.Add(id))
                continue;

            GameObject item = NGUITools.AddChild(grid.gameObject, _itemGiftPrefab);
            item.name = data[0];
            item.transform.FindChild("price").GetComponent<UILabel>().text = data[2];
            Texture2D tex = Manager().GetGift(id);
            if (tex != null)
            {
                item.transform.FindChild("texture2d").GetComponent<UITexture>().mainTexture = tex;
                item.transform.FindChild("icon").gameObject.SetActive(false);
            }
            else
            {
                Manager().LoadGift(data[3], id, item, data[1]);
            }
        }
        grid.Reposition();
    }

    public void OnClickOnGift(string id)
    {
        _idGift = int.Parse(id);
    }

    /// <summary>
    /// The gift button selected in the shop (ShopPage.OnPressBuy) is sent.
    /// </summary>
    public void SendGift(Transform trGift)
    {
        OnClickOnGift(trGift.name);
        OnClickSendGift();
    }

    public void SetUser(int id)
    {
        _idUser = id;
        SetUser();
    }

    /// <summary>
    /// With no receiver chosen, the typed login is looked up first; a found receiver's login is put
    /// in the input.
    /// </summary>
    public void SetUser()
    {
        if (_idUser < 1)
            TryFindLogin(_inputLogin.value);
        if (_idUser < 1)
        {
            Debug.Log("GiftsPage: can't find user by nick: " + _inputLogin.value);
            return;
        }
        string login = FindLogin(_idUser);
        if (!string.IsNullOrEmpty(login))
            _inputLogin.value = login;
        _inputLogin.activeTextColor = Color.white;
    }

    /// <summary>
    /// Looks the login up in the users list, then in the avatar cache (friends, chat, tables).
    /// </summary>
    public void TryFindLogin(string login)
    {
        int id = -1;
        MainManager mm = Manager();
        if (mm != null && !string.IsNullOrEmpty(login))
        {
            id = mm.GetIdByLogin(login);
            if (id < 1)
            {
                AvaData ava = mm.GetAvaDatas().Find(a => a.login == login);
                id = ava != null ? ava.id : -1;
            }
        }
        _idUser = id < 1 ? -1 : id;
        _inputLogin.activeTextColor = _idUser == -1 ? Color.gray : Color.white;
    }

    string FindLogin(int id)
    {
        MainManager mm = Manager();
        if (mm == null)
            return null;
        AvaData ava = mm.GetAvaData(id);
        if (ava != null)
            return ava.login;
        UserData user = mm.GetUser(id);
        return user.id == -1 ? null : user.login;
    }

    public void OnClickSendGift()
    {
        if (_idGift < 1)
        {
            ShowInfo("Подарок не выбран!");
            return;
        }
        if (_idUser < 1)
            SetUser();
        if (_idUser < 1)
        {
            ShowInfo("Получатель не найден!");
            return;
        }
        NetworkManager.Instance.GiftSend(GiftSend, _idGift, _idUser, string.Empty);
    }

    void GiftSend(object sender, AnswerWebParams wwwGet)
    {
        if (wwwGet.text == "ok")
        {
            ShowInfo("Подарок отправлен успешно");
            ShopPage.Instance.CanselSelGood();
            _idGift = -1;
            SoundManager.Instance.SendMessage();
        }
        else if (wwwGet.text == "not_money")
        {
            ShowInfo("Недостаточно дельфинов!");
        }
        else
        {
            ShowInfo("Ошибка.Подарок не отправлен!");
            Debug.Log("sendGift error: " + wwwGet.text);
        }
    }

    void ShowInfo(string text)
    {
        _txtInfo.text = text;
        _txtInfo.gameObject.SetActive(true);
        _timerInfo = Time.time + 1.5f;
        _bInfo = true;
    }
}
