// The social part of the menu scenes: chat, people online, messages, friends and contacts of both builds,
// with the prefabs their lists copy and the badges whose parents the code shows and hides.
using UnityEngine;

public static partial class Scenes
{
    /// <summary>The chat rooms of both builds' room lists, in the order the code maps to chat types.</summary>
    public static readonly string[] ChatRooms =
    {
        "Все игры", "Лидо", "Рут", "Скачки", "Волк", "Дурак", "Тысяча", "Клабор", "Клабор 24", "Двенадцать",
        "Полейный", "Бур-козел", "Белка", "Дундук", "Фан-тан", "Видеопокер",
    };

    /// <summary>
    /// Builds the social screens of both builds in code by creating named children and wiring their
    /// fields and event handlers. The helpers at the top set up recurring pieces: a room list
    /// filled from ChatRooms, an input paired with its label, a tween that stays stopped until
    /// played, and a count label under a badge node. WebSocial wires the chat page's room list, the
    /// messager's full and short modals, the friend list with its row prefab, and the energy page.
    /// MobileSocial builds the standing chat feed and then the chat, private chat, messages and
    /// contacts screens, along with the row prefabs their grids and tables copy.
    /// </summary>
    static UIPopupList ChatRoomList(Transform parent, string name)
    {
        UIPopupList list = Add<UIPopupList>(parent, name);
        list.items.AddRange(ChatRooms);
        // The value is set after the items are filled, so the list starts on the first room;
        // callers attach their onChange handlers only after this returns.
        list.value = ChatRooms[0];
        return list;
    }

    /// <summary>An input with the label that shows its text.</summary>
    static UIInput InputWithLabel(Transform parent, string name)
    {
        UIInput input = Add<UIInput>(parent, name);
        // The label becomes a child of the input and is stored in input.label; some callers keep
        // only this label.
        input.label = Add<UILabel>(input.transform, "label");
        return input;
    }

    /// <summary>A tween that waits to be played and calls target.method when it ends.</summary>
    static T IdleTween<T>(GameObject go, MonoBehaviour target, string method) where T : UITweener
    {
        T tween = go.AddComponent<T>();
        // A UITweener runs while enabled, so disabling it here keeps the tween from playing the
        // moment it is created; playing it later enables it again.
        tween.enabled = false;
        // With a null target no finish handler is added; several tweens below rely on this because
        // nothing should run when they end.
        if (target != null) tween.onFinished.Add(new EventDelegate(target, method));
        return tween;
    }

    /// <summary>A label under a badge object that the code shows while the count is not 0.</summary>
    static UILabel BadgeLabel(Transform parent, string badge, string label)
    {
        // Only the label is returned, so callers reach the badge node through the label's parent
        // when they show or hide it.
        return Add<UILabel>(Node(parent, badge).transform, label);
    }

    /// <summary>
    /// Fills the web build's pages; the chat, messager and root objects come from the scene, while
    /// the friend and energy pages are created here.
    /// </summary>
    static partial void WebSocial(WebScene scene)
    {
        ChatPage chat = scene.Chat;
        chat._popupChat = ChatRoomList(chat.transform, "_popupChat");
        EventDelegate room = new EventDelegate(chat, "OnChangeChatType");
        // Binding the parameter to the popup's "value" hands OnChangeChatType the selected room
        // string each time the selection changes.
        room.parameters[0] = new EventDelegate.Parameter(chat._popupChat, "value");
        chat._popupChat.onChange.Add(room);

        Add<ChatPeoplePart>(scene.Gui.transform, "ChatPeoplePart");

        MessagerPage messager = scene.Messager;
        // The chained assignment makes the local and the field the same object, so everything
        // added under full lands in the modal the page shows.
        GameObject full = messager._modalMessages = Node(messager.transform, "_modalMessages");
        // The modal starts hidden, and its position tween calls TweenPosFinish when a slide ends.
        full.SetActive(false);
        IdleTween<TweenPosition>(full, messager, "TweenPosFinish");
        messager._grideMsgCommon = Add<UITable>(Node(full.transform, "allMessages").transform, "_grideMsgCommon");
        // The notifications node is created for layout only and is not stored in any field.
        Node(full.transform, "notifications");
        Transform talk = Node(full.transform, "sendMessage").transform;
        messager._grideMsgChat = Add<UITable>(talk, "_grideMsgChat");
        messager._txtFullMess = InputWithLabel(talk, "_txtFullMess");
        GameObject popup = messager._modalMessageShort = Node(messager.transform, "_modalMessageShort");
        popup.SetActive(false);
        IdleTween<TweenScale>(popup, messager, "FinishTweenMsg");
        // The popup carries two tweens: the scale tween reports its end through FinishTweenMsg,
        // and the position tween has no handler.
        IdleTween<TweenPosition>(popup, null, null);
        Transform back = Node(popup.transform, "back").transform;
        // Only the label of this input is kept, so the short message text is read and written
        // through the label alone.
        messager._txtShortMess = InputWithLabel(back, "InputTXT").label;
        messager._userNameFull = InputWithLabel(Node(back, "backUsers").transform, "InputName");
        // A typed or filled-in login is looked up as it changes.
        EventDelegate login = new EventDelegate(messager._userNameFull.gameObject.AddComponent<Events>(), "OnChangeInputLogin");
        // The handler receives the login input's current text as its single argument.
        login.parameters[0] = new EventDelegate.Parameter(messager._userNameFull, "value");
        messager._userNameFull.onChange.Add(login);

        // The call-to-admin button: its Events open the short popup addressed to the administration.
        messager.btnCallToAdmin = Add<Events>(messager.transform, "btnCallToAdmin").transform;

        // Same pattern as the other pages: a hidden modal with a slide tween, plus a grid that
        // gets one copy of the row prefab per friend.
        FriendListPage friends = Add<FriendListPage>(scene.Gui.transform, "FriendListPage");
        friends.modalFriends = Node(friends.transform, "modalFriends");
        friends.modalFriends.SetActive(false);
        IdleTween<TweenPosition>(friends.modalFriends, friends, "TweenPosFinish");
        friends._grideFriend = Add<UIGrid>(friends.modalFriends.transform, "_grideFriend");
        // A friend's row (named by the friend's id) with the message button that the short popup grows from.
        GameObject item = friends._itemFriendPrefab = Prefab<UIWidget>("FriendItem").gameObject;
        Add<UILabel>(item.transform, "login");
        Add<UITexture>(item.transform, "ava");
        // The message button opens the short popup for the row's friend (Events.MsgFromFriend: the row's name, the button).
        Events msg = Add<Events>(item.transform, "btnMsg");
        EventDelegate write = new EventDelegate(msg, "MsgFromFriend");
        // The first argument is the row object's name property, so the handler receives whatever
        // name the row carries.
        write.parameters[0] = new EventDelegate.Parameter(item, "name");
        // A null field passes the button's Transform itself rather than one of its members.
        write.parameters[1] = new EventDelegate.Parameter(msg.transform, null);
        // The UIButton on the message button is what turns a click into the call.
        msg.gameObject.AddComponent<UIButton>().onClick.Add(write);
        // The friend count label sits inside the modal, so it is hidden and shown together with
        // the list.
        friends.txtNumFriends = Add<UILabel>(friends.modalFriends.transform, "txtNumFriends");

        FriendsEnergyPage energy = Add<FriendsEnergyPage>(scene.Gui.transform, "FriendsEnergyPage");
        energy.trPanel = Node(energy.transform, "trPanel").transform;
        energy.trPanel.gameObject.SetActive(false);
        IdleTween<TweenPosition>(energy.trPanel.gameObject, energy, "TweenPosFinish");
        // The grid sits under trPanel, so the list hides and slides with the panel.
        energy._grideFriend = Add<UIGrid>(energy.trPanel, "_grideFriend");
    }

    /// <summary>
    /// Fills the mobile build's screens; each one gets a screenName string and the prefabs its
    /// lists copy.
    /// </summary>
    static partial void MobileSocial(MobileScene scene)
    {
        // The chat feed keeps reading while the chat screen is hidden, so it sits beside the screens.
        Chating feed = Add<Chating>(scene.UIRoot.transform, "Chating");
        feed.notMainChatNum = Add<UILabel>(feed.transform, "notMainChatNum");
        // The unread count label gets an alpha tween with no finish handler, which stays stopped
        // until played.
        feed.notTweenTweenAlpha = IdleTween<TweenAlpha>(feed.notMainChatNum.gameObject, null, null);

        UIScreenChat chat = scene.Chat;
        chat.screenName = "Chat";
        // The chat screen shares the feed object built above instead of owning its own.
        chat._Chating = feed;
        chat.chatSelect_panel = Add<UIPanel>(chat.transform, "chatSelect_panel");
        chat.chatSelect_panel.gameObject.SetActive(false);
        // The room dropdown lives inside chatSelect_panel, which starts hidden, so the dropdown
        // shows only while that panel is visible.
        chat.chatSelect_dropdown = ChatRoomList(chat.chatSelect_panel.transform, "chatSelect_dropdown");
        // Unlike the web room list, this handler gets no parameter.
        chat.chatSelect_dropdown.onChange.Add(new EventDelegate(chat, "ChatSelectionChanged"));
        chat.Table = Add<UITable>(chat.transform, "Table");
        chat.input = InputWithLabel(chat.transform, "input");
        chat.input.onChange.Add(new EventDelegate(chat, "OnInputChanged"));
        chat.go_popup = Node(chat.transform, "go_popup");
        chat.go_popup.SetActive(false);
        chat.popup_lbl_nick = Add<UILabel>(chat.go_popup.transform, "popup_lbl_nick");
        chat.popup_avatar = Add<UITexture>(chat.go_popup.transform, "popup_avatar");
        chat.UserInfoBorder = Add<UISprite>(chat.go_popup.transform, "UserInfoBorder");
        chat.popupAvatarIco = Node(chat.go_popup.transform, "popupAvatarIco");
        chat.popup_ico_online = Node(chat.go_popup.transform, "popup_ico_online");
        // Each incoming chat line is a copy of this prefab, and its own UIWidget is stored in
        // line.widget.
        UIChatMessage line = chat.prefab_msg = Prefab<UIChatMessage>("msg");
        line.widget = line.gameObject.AddComponent<UIWidget>();
        line.lbl_nick = Add<UILabel>(line.transform, "lbl_nick");
        line.lbl_message = Add<UILabel>(line.transform, "lbl_message");
        line.lbl_private_nick = Add<UILabel>(line.transform, "lbl_time");

        UIScreenPrivateChat talk = scene.PrivateChat;
        talk.screenName = "PrivateChat";
        // Both sides of the private chat come from the same helper and differ only in their prefab
        // name.
        talk.prefab_msg_left = PrivateLinePrefab("msg_left");
        talk.prefab_msg_right = PrivateLinePrefab("msg_right");
        talk.Table = Add<UITable>(talk.transform, "Table");
        talk.input = InputWithLabel(talk.transform, "input");

        UIScreenMessages messages = scene.Messages;
        messages.screenName = "Messages";
        messages.messagesItems_grid = Add<UIGrid>(messages.transform, "messagesItems_grid");
        // The items' parent is the grid's own transform, so copied rows become children of the
        // grid.
        messages.messagesItems_parent = messages.messagesItems_grid.transform;
        messages.lbl_newMessagesCount = BadgeLabel(messages.transform, "newMessages", "lbl_newMessagesCount");
        messages.lbl_newNotificationsCount = BadgeLabel(messages.transform, "newNotifications", "lbl_newNotificationsCount");
        MessagesTableItem row = Prefab<MessagesTableItem>("MessageItem");
        row.gameObject.AddComponent<UIWidget>();
        row.lbl_name = Add<UILabel>(row.transform, "lbl_name");
        row.lbl_time = Add<UILabel>(row.transform, "lbl_time");
        row.lbl_message = Add<UILabel>(row.transform, "lbl_message");
        // Each message row has its own count badge, built the same way as the two screen badges
        // above.
        row.lbl_msgCount = BadgeLabel(row.transform, "msgCount", "lbl_msgCount");
        row.texture_ava = Add<UITexture>(row.transform, "texture_ava");
        // The screen keeps the prefab's GameObject, not the MessagesTableItem component.
        messages.prefab_MessageItem = row.gameObject;
        messages.goUserSelect = Node(messages.transform, "goUserSelect");
        messages.goUserSelect.SetActive(false);
        messages.gridAddUser = Add<UIGrid>(messages.goUserSelect.transform, "gridAddUser");
        // The add-user picker fills gridAddUser, which lives under goUserSelect and starts hidden,
        // with copies of this prefab.
        MsgUserSelectGridItem pick = Prefab<MsgUserSelectGridItem>("AddUser");
        pick.gameObject.AddComponent<UIWidget>();
        pick.lbl_name = Add<UILabel>(pick.transform, "lbl_name");
        pick.avatar = Add<UITexture>(pick.transform, "avatar");
        messages.prefabAddUser = pick.gameObject;

        UIScreenContacts contacts = scene.Contacts;
        contacts.screenName = "Contacts";
        contacts.friendsItems_grid = Add<UIGrid>(contacts.transform, "friendsItems_grid");
        contacts.friendsItems_parent = contacts.friendsItems_grid.transform;
        FriendsTableItem friend = Prefab<FriendsTableItem>("FriendsItem");
        friend.gameObject.AddComponent<UIWidget>();
        // The row's content slides aside to show the delete button.
        Transform content = Add<UIWidget>(friend.transform, "content").transform;
        // The tween moves only the content child, so panel_deleteBtn, a direct child of the row,
        // stays in place while the name and avatar slide off it.
        friend.tweenPos = IdleTween<TweenPosition>(content.gameObject, null, null);
        friend.lbl_name = Add<UILabel>(content, "lbl_name");
        friend.texture_ava = Add<UITexture>(content, "texture_ava");
        friend.panel_deleteBtn = Add<UIPanel>(friend.transform, "panel_deleteBtn");
        Button(friend.panel_deleteBtn.transform, "btnDelete", friend, "BtnDeleteClicked");
        // As with the message rows, the screen stores the prefab's GameObject.
        contacts.prefab_FriendsItem = friend.gameObject;
    }

    /// <summary>A private chat line: nick, text and time over a background sized to the text.</summary>
    static GameObject PrivateLinePrefab(string name)
    {
        UIPrivateChatMessage line = Prefab<UIPrivateChatMessage>(name);
        line.widget = line.gameObject.AddComponent<UIWidget>();
        line.lbl_nick = Add<UILabel>(line.transform, "lbl_nick");
        line.lbl_message = Add<UILabel>(line.transform, "lbl_message");
        line.lblTime = Add<UILabel>(line.transform, "lblTime");
        // The resizer sits on the message_bg child, and its targetLabel points at the message
        // label, so the background is sized from the message text.
        line.msgResizer = Add<UIResizeSpriteRelativeToLabel>(line.transform, "message_bg");
        line.msgResizer.targetLabel = line.lbl_message;
        // message_bg is read from the resizer's own object, so that object has to carry a UISprite
        // for the field to be set.
        line.message_bg = line.msgResizer.GetComponent<UISprite>();
        return line.gameObject;
    }
}
