/*
 * A contacts screen that keeps a friends list and a requests list of instantiated rows in step
 * with server replies. Friends are fetched through NetworkManager with FriendsRead as the
 * callback. FriendsRead parses the reply, adds rows for new ids, removes rows whose ids are gone,
 * and may then refresh the shop or messages screen depending on a one-shot flag the caller set.
 * Add and remove requests change rows only when the reply carries the id and "ok". Each row's
 * GameObject name holds the user id, which lookups parse back to an int.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIScreenContacts : UIScreen
{
    public const string TopFriendsCountTemplate = "Всего друзей: {0}";
    /// <summary>
    /// NGUI colour tags draw the request count green and then reset to white; the leading spaces
    /// separate it from the friend count.
    /// </summary>
    public const string TopRequestsCountTemplate = "    [66D42D]+{0} новых[FFFFFF]";
	/// <summary>
	/// Set in Awake; other screens reach this instance through it.
	/// </summary>
	public static UIScreenContacts runtime;
	public UILabel lbl_top_friendsCount;
	/// <summary>
	/// True once a non-empty friends reply has been parsed. ClearContacts resets it, and Start
	/// checks it to avoid a second fetch.
	/// </summary>
	bool _isReadingFriends;
	/// <summary>
	/// One-shot flags set just before a fetch and consumed at the end of FriendsRead.
	/// </summary>
	bool _bCallBackShops;
	bool _bCallBackMsges;

	public GameObject prefab_RequestsItem;
	public Transform requestsItems_parent;
	public UIGrid requestsItems_grid;
	public UIScrollView requestsItems_scroll;
	public List<RequestsTableItem> requestsItems;
	public UILabel lbl_requestsCount;

	public GameObject prefab_FriendsItem;
	public Transform friendsItems_parent;
	public UIGrid friendsItems_grid;
	public UIScrollView friendsItems_scroll;
	public List<FriendsTableItem> friendsItems;

	protected override void Awake()
	{
		base.Awake();
		runtime = this;
	}

	public override void Start()
	{
		base.Start();
		// Start fetches only if no friends reply has been parsed yet.
		if (!_isReadingFriends)
		NetworkManager.Instance.FriendsRead(FriendsRead);
    }

	public override void Show(bool immediate = false)
    {
		SA_Singleton<AndroidGoogleAnalytics>.Instance.SendView("User contacts");
		UnityEngine.Analytics.Analytics.CustomEvent("User contacts");

        base.Show(immediate);
		// On every show, the friends grid is queued to re-layout and scrolled back to the top.
		friendsItems_grid.repositionNow = true;
		friendsItems_scroll.SetDragAmount(0, 0, true);
	}

    #region Friends

    public void ClearContacts() {
		var children1 = friendsItems_grid.GetAllChildList();
        // Every child under each parent is destroyed and the tracked lists are emptied. Resetting
        // _isReadingFriends lets a later Start fetch again.
        foreach (Transform tr in friendsItems_parent) {
            Destroy(tr.gameObject);
		}
        children1.Clear();
        friendsItems.Clear();
		_isReadingFriends = false;

		var children2 = requestsItems_grid.GetAllChildList();
        foreach (Transform tr in requestsItems_parent) {
            Destroy(tr.gameObject);
		}
        children2.Clear();
        requestsItems.Clear();
	}

	public bool IsFriendsRead() {
		return _isReadingFriends;
	}

	public void FriendsReadAllAddCallShops() {
		_bCallBackShops = true;
		NetworkManager.Instance.FriendsRead(FriendsRead);
	}

	public void FriendsReadAllAddCallMsges() {
		_bCallBackMsges = true;
		NetworkManager.Instance.FriendsRead(FriendsRead);
	}

	void FriendsRead(object sender, AnswerWebParams wwwGet)
    {   
		// A reply of "not" or an empty reply leaves the rows and flags untouched, so a pending
		// callback flag stays set until a later successful read.
		if (wwwGet.text == "not" || wwwGet.text.Length == 0)
			return;
		_isReadingFriends = true;
		// The existing rows are snapshotted before any additions, so rows created below are not
		// checked in the removal pass.
		var children = friendsItems_grid.GetChildList();
		// Entries are split on ';' and fields on ','. Field 0 is the id, field 1 the name, and
		// field 2 goes to avatar loading; "5,Ann,a;7,Bob,b" yields ids 5 and 7. A malformed id
		// makes int.Parse throw.
		string[] usersText = wwwGet.text.Split(';');
		List<int> loadedsUser = new List<int>();
		foreach (string userInfo in usersText) {
			string[] userKeys = userInfo.Split(',');
			int idUser = int.Parse(userKeys[0]);
			loadedsUser.Add(idUser);
			bool isContains = children.Any(friend => int.Parse(friend.name) == idUser);
			if (!isContains) {
				var itemTable = AddFriendItem();
				itemTable.name = idUser.ToString();
				itemTable.userName = userKeys[1];
                // A cached avatar is used directly. Otherwise avatar data is registered and a load
                // is started into this row's texture.
                Texture2D tx = UIScreenManager.runtime._mManager.GetAva(idUser);
                if (tx != null)
					itemTable.texture_ava.mainTexture = tx;
				else {
					AvaData data = UIScreenManager.runtime._mManager.AddNewAvaData(idUser, userKeys[2], userKeys[1]);
					UIScreenManager.runtime._mManager.LoadAva(userKeys[2], idUser, userKeys[1], itemTable.texture_ava, data.textureAva);
                }
            }
		}
			// Snapshot rows whose id is missing from the reply are removed. With rows 5 and 9 and
			// a reply of 5 and 7, row 7 is added and row 9 removed.
			for (int i = 0; i < children.Count; i++) {
				int currId = int.Parse(children[i].name);
				bool isHave = loadedsUser.Any(idNeed => currId == idNeed);
				if (!isHave) {
					RemoveFriendItem(children[i].GetComponent<FriendsTableItem>());
				}
			}
        friendsItems_grid.Reposition();
        friendsItems_scroll.SetDragAmount(0, 0, true);

        // Only one follow-up runs per reply. If both flags are set, the messages refresh waits for
        // the next successful read.
        if (_bCallBackShops)
		{
			UIScreenShop.runtime.FullGiftUsers();
			_bCallBackShops = false;
		}
		else if (_bCallBackMsges) {
			UIScreenMessages.runtime.FullMsgUsers();
			_bCallBackMsges = false;
        }
    }
	#endregion

	public void TryFriendAdd(int id) {
		NetworkManager.Instance.FriendAdd(FriendAdding, id);
	}

	void FriendAdding(object sender, AnswerWebParams wwwGet) {
		// The expected reply is "id;ok"; a reply with fewer than two fields is ignored.
		string[] args = wwwGet.text.Split(';');
		if (args.Length <= 1)
			return;
		if(args[1] == "ok") {
			int idUser = int.Parse(args[0]);
			var user = UIScreenManager.runtime._mManager.GetAvaData(idUser);
			// A row is added only when cached avatar data for the id has a non-empty login, and it
			// reuses that cached texture.
			if (!string.IsNullOrEmpty(user.login)) {
				var itemTable = AddFriendItem();
				itemTable.name = idUser.ToString();
				itemTable.userName = user.login;
				itemTable.texture_ava.mainTexture = user.textureAva;
			}
		}
	}

	public FriendsTableItem AddFriendItem()
    {
		GameObject childItem = Instantiate(prefab_FriendsItem) as GameObject;
        childItem.transform.parent = friendsItems_parent;
        childItem.transform.localPosition = Vector3.zero;
        childItem.transform.localScale = Vector3.one;
        UIWidget table = childItem.GetComponent<UIWidget>();
		// The row stretches horizontally to the scroll view with 17-unit insets on each side. Its
		// vertical anchors are cleared so the grid controls its position.
		table.leftAnchor.Set(friendsItems_scroll.transform, 0, 17);
		table.rightAnchor.Set(friendsItems_scroll.transform, 1, -17);
        table.topAnchor.target = null;
        table.bottomAnchor.target = null;

        FriendsTableItem newItem = childItem.GetComponent<FriendsTableItem>();
        friendsItems.Add(newItem);
		UpdateTopFriendsCount();
		return newItem;
    }

	public void TryRemoveFriendItem(FriendsTableItem item) {
		// The row name is parsed as the user id, and the local row stays until the server confirms
		// the removal.
		NetworkManager.Instance.FriendRemove(FriendsRemoving, int.Parse(item.name));
	}
	
	void FriendsRemoving(object sender, AnswerWebParams wwwGet) {
		string[] args = wwwGet.text.Split(';');
		if (args.Length <= 1)
			return;
		if (args[1] == "ok")
		{
			int id = int.Parse(args[0]);
			// break stops after the first match. Removing from friendsItems while still
			// enumerating it would invalidate the enumerator.
			foreach (var user in friendsItems.Where(friend => int.Parse(friend.name) == id))
			{
				RemoveFriendItem(user);
				break;
			}
		}
	}

	/// <summary>
	/// Removes a matching row locally without contacting the server.
	/// </summary>
	public void FriendRemove(int idUser) {
        foreach (var user in friendsItems.Where(friend => int.Parse(friend.name) == idUser))
		{
			RemoveFriendItem(user);
			break;
		}
	}

    void RemoveFriendItem(FriendsTableItem item)
    {
        friendsItems.Remove(item);
        Destroy(item.gameObject);

        UpdateTopFriendsCount();
        // repositionNow defers layout to the grid's next update, unlike the immediate Reposition
        // in FriendsRead.
        friendsItems_grid.repositionNow = true;
		friendsItems_scroll.SetDragAmount(0, 0, true);
	}

	RequestsTableItem AddRequestItem()
	{
		GameObject childItem = Instantiate(prefab_RequestsItem) as GameObject;
        childItem.transform.parent = requestsItems_parent;
        childItem.transform.localPosition = Vector3.zero;
        childItem.transform.localScale = Vector3.one;
		UIWidget table = childItem.GetComponent<UIWidget>();
		table.leftAnchor.Set(requestsItems_scroll.transform, 0, 17);
		table.rightAnchor.Set(requestsItems_scroll.transform, 1, -17);
		table.topAnchor.target = null;
		table.bottomAnchor.target = null;
		// Requests are laid out at once and the scroll is reset on each add.
		requestsItems_grid.Reposition();
		requestsItems_scroll.ResetPosition();

        RequestsTableItem newItem = childItem.GetComponent<RequestsTableItem>();
        requestsItems.Add(newItem);
		UpdateRequestsCount();
		return newItem;
    }

    public void RemoveRequestItem(RequestsTableItem item)
	{
		requestsItems.Remove(item);
        Destroy(item.gameObject);
		requestsItems_grid.repositionNow = true;
		UpdateRequestsCount();
    }

	public void UpdateRequestsCount()
	{
		lbl_requestsCount.text = requestsItems.Count.ToString();
		// The badge's parent is hidden when there are no requests, and the header is refreshed as
		// well.
		lbl_requestsCount.transform.parent.gameObject.SetActive(requestsItems.Count != 0);
        UpdateTopFriendsCount();
	}

    private void UpdateTopFriendsCount()
    {
        lbl_top_friendsCount.text = string.Format(TopFriendsCountTemplate, friendsItems.Count);
        // With 12 friends and 3 requests, the header reads "Всего друзей: 12" followed by a green
        // "+3 новых".
        if (requestsItems.Count != 0)
            lbl_top_friendsCount.text += string.Format(TopRequestsCountTemplate, requestsItems.Count);
    }

	public override void BackButtonClicked()
	{
        base.BackButtonClicked();
	}
}
