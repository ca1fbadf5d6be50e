/*
 * Runs the messages screen, which keeps two NGUI grids of MessagesTableItem rows, one for messages
 * and one for notifications, plus an add-user panel. Rows are created from prefabs, anchored to
 * the width of their scroll view and kept in lists. Each add or remove refreshes the matching
 * count labels. The message counts combine the sum of every row's msgCount with the number in the
 * _numNotif label. The add-user panel is toggled by FindNewPlayer and filled from the AvaData list
 * of UIScreenManager.runtime._mManager, skipping users already shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using System.Linq;
using Pathfinding.Serialization.JsonFx;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using System;
using UnityEngine.Analytics;

public class UIScreenMessages : UIScreen 
{
	/// <summary>
	/// Set in Awake to the instance that awoke last.
	/// </summary>
	public static UIScreenMessages runtime;

    /// <summary>
    /// Format for the top label: {0} receives the sum of the rows' msgCount values plus the
    /// new-message count.
    /// </summary>
    public const string TopFriendsCountTemplate = "Всего {0} сообщения";
    /// <summary>
    /// Appended only when the new-message count is nonzero. The bracketed hex codes are NGUI colour
    /// tags that tint the text and then switch back to white.
    /// </summary>
    public const string TopRequestsCountTemplate = "    [66D42D]+{0} новых[FFFFFF]";

    public UILabel          lbl_top_friendsCount;

    public GameObject       prefab_MessageItem;
	public Transform        messagesItems_parent;
    public UIGrid           messagesItems_grid;
    public UIScrollView     messagesItems_scroll;

    public UILabel          lbl_newMessagesCount;

	public List<MessagesTableItem> messagesItems;

    /// <summary>
    /// Its text is read as the new-message count by UpdateMessagesCount and UpdateTopMessagesCount,
    /// so it must hold an integer or int.Parse throws.
    /// </summary>
    public UILabel          _numNotif;

    public GameObject       prefab_NotificationsItem;
	public Transform        notificationsItems_parent;
    public UIGrid           notificationsItems_grid;
    public UIScrollView     notificationsItems_scroll;

    public UILabel          lbl_newNotificationsCount;

    public List<MessagesTableItem> notificationsItems;

    public Texture2D TEMP_NOTIFICATION_ICO, TEMP_NOTIFICATION_ICO_HALLO;

    /********************/
    /* Инвайт*/
    public GameObject goUserSelect;
    public GameObject prefabAddUser;
    public UIGrid gridAddUser;
    public UIScrollView scrollAddUser;
    public List<MsgUserSelectGridItem> itemsAddUser;
    public List<UITweener> tweensAddUser;
    /********************/

    // Unity functions

	public override void Start () 
	{
        base.Start();

        // Only the notification badge is refreshed here; the message badge changes only when a
        // message row is added or removed.
        UpdateNotificationsCount();
    }

    protected override void Awake()
    {
        base.Awake();

        runtime = this;
    }

    void OnEnable()
    {
        AndroidGoogleAnalytics.Instance.SendView("Messages");
        Analytics.CustomEvent("Messages");

        // Lays out the grid at once for the current state, then sets repositionNow so it is laid
        // out again on its next update as well.
        messagesItems_grid.Reposition();
        messagesItems_scroll.ResetPosition();
        messagesItems_grid.repositionNow = true;
    }
	
    // Sub functions
	
	public MessagesTableItem AddMessageItem()
	{
        GameObject newItem = Instantiate(prefab_MessageItem) as GameObject;

        newItem.transform.parent =  messagesItems_parent;
		newItem.transform.localPosition = Vector3.zero;
        newItem.transform.localScale    = Vector3.one;

        UIWidget itemWidget = newItem.GetComponent<UIWidget>();
        // Left and right edges follow the scroll view with a 17-unit inset on each side. Top and
        // bottom anchors are cleared so that only the grid sets the row's vertical position.
        itemWidget.leftAnchor.Set(this.messagesItems_scroll.transform, 0f, 17f);
        itemWidget.rightAnchor.Set(this.messagesItems_scroll.transform, 1f, -17f);
        itemWidget.topAnchor.target = null;
        itemWidget.bottomAnchor.target = null;

        // Deferred: the grid repositions once on its next update rather than after every added
        // row.
        this.messagesItems_grid.repositionNow = true;
        
        MessagesTableItem itemInstance = newItem.GetComponent<MessagesTableItem>();
        messagesItems.Add(itemInstance);

        UpdateMessagesCount();

        return itemInstance;
	}

    public void RemoveMessageItem(MessagesTableItem item)
    {
        this.messagesItems.Remove(item);
        Destroy(item.gameObject);
        this.messagesItems_grid.repositionNow = true;
        
        UpdateMessagesCount();
    }

    public MessagesTableItem AddNotificationItem()
	{
		GameObject newItem = Instantiate(prefab_NotificationsItem) as GameObject;
		
		newItem.transform.parent = this.notificationsItems_parent;
		newItem.transform.localPosition = Vector3.zero;
		newItem.transform.localScale = Vector3.one;

        UIWidget itemWidget = newItem.GetComponent<UIWidget>();
        itemWidget.leftAnchor.Set(this.notificationsItems_scroll.transform, 0f, 17f);
        itemWidget.rightAnchor.Set(this.notificationsItems_scroll.transform, 1f, -17f);
        itemWidget.topAnchor.target = null;
        itemWidget.bottomAnchor.target = null;
        
        // Unlike message rows, notification rows are laid out at once, and the scroll snaps back
        // to its start.
        notificationsItems_grid.Reposition();
        notificationsItems_scroll.ResetPosition();

        MessagesTableItem itemInstance = newItem.GetComponent<MessagesTableItem>();
        notificationsItems.Add(itemInstance);

        UpdateNotificationsCount();

        return itemInstance;
    }

    public void RemoveNotificationItem(MessagesTableItem item)
    {
        this.notificationsItems.Remove(item);
        Destroy(item.gameObject);
        this.notificationsItems_grid.repositionNow = true;    
        UpdateNotificationsCount();
    }

    public void UpdateMessagesCount()
    {
        // Throws FormatException if _numNotif.text is not an integer.
        int countNewNot = int.Parse(_numNotif.text);

        lbl_newMessagesCount.text = _numNotif.text;
        // The badge's parent object is hidden when there are no new messages.
        this.lbl_newMessagesCount.transform.parent.gameObject.SetActive(countNewNot != 0);
        UpdateTopMessagesCount(messagesItems.Sum(a => a.msgCount));
    }

    public void UpdateNotificationsCount()
    {
        // Every row in notificationsItems counts, so the badge goes down only when a row is
        // removed.
        int newNotificationsCount = notificationsItems.Count;

        this.lbl_newNotificationsCount.text = newNotificationsCount.ToString();
        this.lbl_newNotificationsCount.transform.parent.gameObject.SetActive(newNotificationsCount != 0);
    }

    /// <summary>
    /// Example: rows with msgCount 3 and 4 and _numNotif showing 2 give the template filled with 9,
    /// followed by the coloured +2 suffix. With 0 new messages the suffix is left off.
    /// </summary>
    private void UpdateTopMessagesCount(int totalMsges)
    {
        int newMessages = Int32.Parse(_numNotif.text);

        this.lbl_top_friendsCount.text = string.Format(TopFriendsCountTemplate, totalMsges + newMessages);
        if (newMessages != 0)
        {
            this.lbl_top_friendsCount.text += string.Format(TopRequestsCountTemplate, newMessages);
        }
    }

    public override void BackButtonClicked()
    {
        base.BackButtonClicked();
    }

    #region Поиск новых игроков
    public void FindNewPlayer()
    {
        // The method toggles the panel, so calling it while the panel is open closes it.
        if (!this.goUserSelect.activeSelf)
        {
            // If friends have not been read yet, FriendsReadAllAddCallMsges is called instead of
            // filling the list here.
            if (!UIScreenContacts.runtime.IsFriendsRead())
                UIScreenContacts.runtime.FriendsReadAllAddCallMsges();
            else FullMsgUsers();
            OpenAddUserPanel();
            // When this component is disabled, the grid is flagged at once instead of after the
            // delay.
            if (this.enabled) StartCoroutine(Waiting1Sec());
            else this.gridAddUser.repositionNow = true;
        }
        else
        {
            CloseAddUserPanel();
        }
    }

    /// <summary>
    ///Ждем когда анимация прокрутится и обновим расположение ячеек
    /// </summary>
    /// <returns></returns>
    IEnumerator Waiting1Sec()
    {
        yield return new WaitForSeconds(1.5f);

        this.gridAddUser.repositionNow = true;
    }

    public void FullMsgUsers()
    {
        // bClear is true only when rows already exist. In that case each user is checked against
        // the row names, which hold user ids, so repeated calls add only new users.
        bool bClear = itemsAddUser.Count != 0;

        foreach (var user in UIScreenManager.runtime._mManager.GetAvaDatas())
        {
            // Every row's name must parse as an int, or this throws.
            if (bClear && itemsAddUser.Any(userHave => (int.Parse(userHave.name) == user.id)))
                continue;
            var item = AddUser();
            // The name stores the user id so that the duplicate check above can find the row.
            item.gameObject.name = user.id.ToString();
            item.lbl_name.text = user.login;
            item.avatar.mainTexture = user.textureAva;
        }
        UserReposition();
    }

    private MsgUserSelectGridItem AddUser()
    {
        GameObject newItem = Instantiate(prefabAddUser) as GameObject;
        newItem.transform.parent = this.gridAddUser.transform;
        newItem.transform.localScale = Vector3.one;

        UIWidget itemWidget = newItem.GetComponent<UIWidget>();
        itemWidget.leftAnchor.Set(this.scrollAddUser.transform, 0f, 17f);
        itemWidget.rightAnchor.Set(this.scrollAddUser.transform, 1f, -17f);
        itemWidget.topAnchor.target = null;
        itemWidget.bottomAnchor.target = null;
        
        MsgUserSelectGridItem itemInstance = newItem.GetComponent<MsgUserSelectGridItem>();
        this.itemsAddUser.Add(itemInstance);

        return itemInstance;
    }

	void UserReposition()
	{
        this.gridAddUser.repositionNow = true;
        // Moves the view back to the start of both axes after the list has changed.
        this.scrollAddUser.SetDragAmount(0f, 0f, true);
    }

	void OpenAddUserPanel()
	{
        this.goUserSelect.SetActive(true);
        if (this.tweensAddUser.Count > 0)
        {
            // Clears any deactivate callback left by CloseAddUserPanel, so a pending close does
            // not hide the panel after it reopens.
            this.tweensAddUser[0].onFinished = new List<EventDelegate>();
            this.tweensAddUser.ForEach(a => a.PlayForward());
            this.gridAddUser.repositionNow = true;
        }
    }

    public void CloseAddUserPanel()
	{
        if (!this.goUserSelect.activeSelf)
            return;
        if (this.tweensAddUser.Count > 0)
        {
            // Only the first tweener's finish deactivates the panel, once the reverse animation
            // ends. Without tweeners the panel is hidden at once.
            this.tweensAddUser[0].onFinished = new List<EventDelegate>() { new EventDelegate(() => {this.goUserSelect.SetActive(false); }) };
     		this.tweensAddUser.ForEach(a => a.PlayReverse());
        }
        else this.goUserSelect.SetActive(false);
    }
    #endregion
}
