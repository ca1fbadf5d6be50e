/*
 * Exercises chat, the online list, messages, friends and contacts on both builds by driving the
 * player through the start's commands against the server run by the base class. A web test boots
 * with a player hash through WebBoot, and a mobile test signs in through the loader with SignIn.
 * Each test then issues commands with Do and reads the scene back through Names, Lines, Text and
 * Shown. Server traffic is checked through the request lines written to Log. Other players act
 * either by posting forms straight to the server with Post or by running a second process with
 * OtherPlayer.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Chat, people online, messages, friends and contacts of both builds.</summary>
public class SocialTests : PlayerTest
{
    /// <summary>
    /// Paths starting at GuiMenuController belong to the web build and paths under UI Root to the
    /// mobile build; the tests append child names to these prefixes.
    /// </summary>
    const string WebChat = "GuiMenuController/ChatPage", Messager = "GuiMenuController/MessagerPage";
    /// <summary>
    /// Short is built from Messager, so moving the messenger page moves the short-message popup
    /// path with it.
    /// </summary>
    const string Short = Messager + "/_modalMessageShort", Friends = "GuiMenuController/FriendListPage/modalFriends";
    const string Chat = "UI Root/Chat", Feed = "UI Root/Chating", Talk = "UI Root/PrivateChat";
    const string Messages = "UI Root/Messages", Contacts = "UI Root/Contacts";

    /// <summary>
    /// Boots the mobile build and signs in by calling the loader's own methods. The 12 second wait
    /// lets what TryEnter starts run before the test's next command.
    /// </summary>
    void SignIn(string mail, string password)
    {
        Boot(true);
        Do("call UI Root/Loader UIScreenLoader.EnterMail " + mail, "call UI Root/Loader UIScreenLoader.EnterPass " + password,
           "call UI Root/Loader UIScreenLoader.TryEnter", "wait 12");
    }

    /// <summary>
    /// Boot on the web already runs the host for 10.5 seconds; the extra 6 seconds bring the start
    /// to 16.5 seconds before the first assertion.
    /// </summary>
    void WebBoot(string hash = "hash_tester")
    {
        Boot(false, hash);
        Do("wait 6");
    }

    /// <summary>The active children's names.</summary>
    static string[] Names(string path)
    {
        // Enumerating a Transform yields only its direct children, in sibling order. Filtering on
        // activeSelf drops a row that is switched off by its own flag. The grids name their rows
        // by player id, so this usually gives a list of ids, such as 3 and 4 for the two senders
        // of the web chat room.
        return Commands.Find(path).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();
    }

    /// <summary>One label's text in each row of a list.</summary>
    static string[] Lines(string list, string label)
    {
        // Unlike Names, this keeps inactive rows. Every row must have the named child, or the
        // GetComponent call fails on the missing transform.
        return Commands.Find(list).transform.Cast<Transform>().Select(t => t.Find(label).GetComponent<UILabel>().text).ToArray();
    }

    /// <summary>What another player's program posts to the server.</summary>
    static string Post(string hash, string api, string func, params string[] fields)
    {
        // Builds the same form fields the game sends: api and func pick the server call, and hash
        // picks the acting player.
        WWWForm form = new WWWForm();
        form.AddField("api", api);
        form.AddField("func", func);
        form.AddField("hash", hash);
        // Extra fields come as name and value pairs. With fields uid, 2, text, x the loop adds
        // uid=2 at i=0 and text=x at i=2. An odd last name has no value and is skipped, because
        // i+1 is then not below the length.
        for (int i = 0; i + 1 < fields.Length; i += 2) form.AddField(fields[i], fields[i + 1]);
        // Posts to GlobalData.URL, and every test calls this only after a boot. The reply text is
        // returned, but no test in this class reads it.
        return new WWW(GlobalData.URL, form).text;
    }

    /// <summary>The other player: a second program of the start against the same server, fed commands on
    /// its input; gives what it printed.</summary>
    string OtherPlayer(string build, params string[] commands)
    {
        // A prefs file of its own keeps the second process from reading or overwriting the test's
        // saved settings.
        string prefs = Path.GetTempFileName();
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        // ArgumentList passes each item as one argument, so a server URL or temp path with spaces
        // needs no quoting. dotnet runs the test assembly's Program with the build name, the
        // server URL and the prefs file.
        foreach (string arg in new[] { typeof(Program).Assembly.Location, build, "--server", Server.Url, "--prefs", prefs }) start.ArgumentList.Add(arg);
        using (Process player = Process.Start(start))
        {
            // Draining stderr asynchronously and discarding it stops the child from blocking on a
            // full error pipe while this thread waits in ReadToEnd on stdout.
            player.ErrorDataReceived += (s, e) => { };
            player.BeginErrorReadLine();
            foreach (string line in commands) player.StandardInput.WriteLine(line);
            // Closing stdin ends the command script. ReadToEnd returns only once the child closes
            // its output, so the program has to finish after its last command.
            player.StandardInput.Close();
            string output = player.StandardOutput.ReadToEnd();
            player.WaitForExit();
            File.Delete(prefs);
            return output;
        }
    }

    // ------------------------------------------------------------------ two players

    [Fact]
    public void TwoPlayersSeeEachOthersChatLinesPrivateMessagesAndFriendship()
    {
        // The web player, on hash_tester, posts a room line, opens profile 2 and sends it a short
        // message, all before the mobile player starts. That way the guest's first reads already
        // contain them.
        WebBoot();
        Do("type " + WebChat + "/InputStandart Привет всем от Tester", "call " + WebChat + " ChatPage.SendMsg",
           "call GuiMenuController/ProfilePage ProfilePage.onClickAva 2", "wait 2", "call GuiMenuController/ProfilePage ProfilePage.MsgButton",
           "wait 1", "type " + Short + "/back/InputTXT Guest, привет!", "call " + Messager + " MessagerPage.SendShortMessage", "wait 2");

        // The guest signs in on the mobile build, dumps the room and its private chat, answers in
        // both and adds player 1 from its profile. Its printed dumps show each label as a name
        // followed by the quoted text.
        string guest = OtherPlayer("mobile",
            "call UI Root/Loader UIScreenLoader.EnterMail guest@example.com", "call UI Root/Loader UIScreenLoader.EnterPass guest1234",
            "call UI Root/Loader UIScreenLoader.TryEnter", "wait 12", "call UI Root/Main UIScreenMain.BtnChatClicked", "wait 3",
            "dump " + Chat + "/Table", "type " + Chat + "/input Привет из мобильного", "call " + Chat + " UIScreenChat.BtnSendMsg_Clicked",
            "call UI Root/Main UIScreenMain.BtnOpenMsgs", "click " + Messages + "/messagesItems_grid/1", "wait 3", "dump " + Talk + "/Table",
            "type " + Talk + "/input Привет, Tester!", "call " + Talk + " UIScreenPrivateChat.BtnSendMsg_Clicked",
            "call " + Contacts + " UIScreenContacts.Show False", "call UI Root/Profile UIScreenProfile.ShowPlayerProfile 1", "wait 2",
            "call UI Root/Profile UIScreenProfile.BtnAddClicked",
            "wait 2", "dump " + Contacts + "/friendsItems_grid");
        // Checks that the guest's dumps contain the web player's room line, the short message and
        // the web player's name.
        Assert.Contains("lbl_message \"Привет всем от Tester\"", guest);
        Assert.Contains("lbl_message \"Guest, привет!\"", guest);
        Assert.Contains("lbl_name \"Tester\"", guest);

        // GoToChar takes the comma-joined name that the messenger list gives its rows, as the
        // names checked in MessengerListsConversationsOpensOneAndSendsInIt show.
        Do("wait 3", "call GuiMenuController/UpPanel UpPage.OnOpenMess", "wait 2", "call " + Messager + " MessagerPage.GoToChar 2,Guest,1", "wait 2");
        Assert.Equal("Привет из мобильного", Lines(WebChat + "/_tableGride", "text").Last());
        Assert.Equal(new[] { "Guest, привет!", "Привет, Tester!" }, Lines(Messager + "/_modalMessages/sendMessage/_grideMsgChat", "text"));
        Do("call GuiMenuController/FriendListPage FriendListPage.OnShow", "wait 2");
        // Player 2 now appears after the two seeded friends 3 and 4, and the counter reads 3. A
        // friend add made on the guest's side therefore also shows in the web player's list.
        Assert.Equal(new[] { "3", "4", "2" }, Names(Friends + "/_grideFriend"));
        Assert.Equal("3", Text(Friends + "/txtNumFriends"));
    }

    [Fact]
    public void EmptyMessagesAndUnknownRecipientsSendNothing()
    {
        WebBoot();
        // Sends an empty room line, then picks a recipient by a login that matches no one, then
        // sends an empty full message. None of these may reach the server.
        Do("call " + WebChat + " ChatPage.SendMsg", "call GuiMenuController/ProfilePage ProfilePage.onClickAva 2", "wait 2",
           "call GuiMenuController/ProfilePage ProfilePage.MsgButton", "wait 1", "call " + Messager + " MessagerPage.MsgShortCancelPlayer",
           "type " + Short + "/back/backUsers/InputName Nobody", "type " + Short + "/back/InputTXT Кто здесь?",
           "call " + Messager + " MessagerPage.SendShortMessage", "wait 2");
        // A recipient that can't be found leaves the popup open and keeps the typed text in its
        // input.
        Assert.True(Shown(Short));
        Assert.Equal("Кто здесь?", Text(Short + "/back/InputTXT/label"));
        Do("call " + Messager + " MessagerPage.GoToChar 4,Anna,2", "call " + Messager + " MessagerPage.SendFullMessage", "wait 1");

        // Host.Reset lets the same test boot the other build. The GameServer is not restarted, so
        // its records stay as the web steps left them.
        Host.Reset();
        SignIn("guest@example.com", "guest1234");
        Do("call UI Root/Main UIScreenMain.BtnChatClicked", "call " + Chat + " UIScreenChat.BtnSendMsg_Clicked",
           "call UI Root/Main UIScreenMain.BtnOpenMsgs", "click " + Messages + "/messagesItems_grid/3", "wait 1",
           "call " + Talk + " UIScreenPrivateChat.BtnSendMsg_Clicked", "wait 2");
        // Neither the web steps nor the mobile ones may have logged a chat post or a message post.
        Assert.DoesNotContain("add_chat", Log.ToString());
        Assert.DoesNotContain("add_item", Log.ToString());
    }

    // ------------------------------------------------------------------ web

    [Fact]
    public void WebChatShowsTheRoomAndSendsOnTheSecondReturn()
    {
        WebBoot();
        // Chat rows are named by the sender's id; the seeded room has one line each from players 3
        // and 4.
        Assert.Equal(new[] { "3", "4" }, Names(WebChat + "/_tableGride"));
        Assert.Equal(new[] { "Ivan Petrov", "Anna" }, Lines(WebChat + "/_tableGride", "login"));
        Assert.Equal(new[] { "12:30", "12:31" }, Lines(WebChat + "/_tableGride", "time"));

        // The first Return doesn't send: after 0.1 s the grid still has its two rows. Only the
        // second Return sends the input.
        Do("type " + WebChat + "/InputStandart Всем привет из веба", "key Return", "wait 0.1");
        Assert.Equal(2, Names(WebChat + "/_tableGride").Length);
        Do("key Return", "wait 2");
        // The sent line appears as row 1, the sender's own id, after the server read, and the
        // input is cleared.
        Assert.Equal(new[] { "3", "4", "1" }, Names(WebChat + "/_tableGride"));
        Assert.Equal("Всем привет из веба", Lines(WebChat + "/_tableGride", "text")[2]);
        Assert.Equal("", Commands.Find(WebChat + "/input").GetComponent<UIInput>().value);
    }

    [Fact]
    public void WebChatRoomListClearsTheFeedAndReadsTheChosenRoom()
    {
        WebBoot();
        // Choosing a room clears the feed and reads only that room, so the one line just sent is
        // the only row.
        Do("type " + WebChat + "/_popupChat Дурак", "type " + WebChat + "/InputStandart Кто в дурака?", "call " + WebChat + " ChatPage.SendMsg", "wait 2");
        Assert.Equal(new[] { "Кто в дурака?" }, Lines(WebChat + "/_tableGride", "text"));
        Do("type " + WebChat + "/_popupChat Все игры", "wait 2");
        // Going back to the all-games room shows the seeded line followed by the line sent in the
        // other room.
        Assert.Equal(new[] { "Всем привет", "Кто в дурака?" }, Lines(WebChat + "/_tableGride", "text"));
    }

    [Fact]
    public void ResizingTheWindowResizesTheChatLines()
    {
        WebBoot();
        // A 100-character line, so that a resize changes how it wraps.
        Do("type " + WebChat + "/InputStandart " + new string('a', 100), "call " + WebChat + " ChatPage.SendMsg", "wait 2");
        try
        {
            Do("call GuiMenuController/UpPanel UpPage.Resize", "wait 1", "call GuiMenuController/UpPanel UpPage.Resize", "wait 1");
            Transform line = Commands.Find(WebChat + "/_tableGride/1").transform;
            // After two resizes, row 1's label is 703 wide and 28 high, and its background sprite
            // is 64 high.
            Assert.Equal(new[] { 703, 28, 64 }, new[] { line.Find("text").GetComponent<UILabel>().width,
                line.Find("text").GetComponent<UILabel>().height, line.GetComponent<UISprite>().height });
        }
        finally
        {
            // Runs even when an assertion fails, so the window is left at 1280 by 720.
            Screen.SetResolution(1280, 720, false);
        }
    }

    [Fact]
    public void PeopleOnlineShowTheChosenTab()
    {
        WebBoot();
        const string people = "GuiMenuController/ChatPeoplePart";
        // The online list includes the player himself, id 1, ahead of players 3 and 4.
        Assert.Equal(new[] { "1", "3", "4" }, Names(people + "/_tableGride"));
        Assert.Equal(new[] { "Tester", "Ivan Petrov", "Anna" }, Lines(people + "/_tableGride", "login"));

        // The friends tab leaves only friends 3 and 4 and switches the tab button to its On
        // sprite. The command tab then brings back all three players.
        Do("call " + people + " ChatPeoplePart.onClickBtnFriends", "wait 1");
        Assert.Equal(new[] { "3", "4" }, Names(people + "/_tableGride"));
        Assert.Equal("btnBack_05On", Commands.Find(people + "/_btnFriends").GetComponent<UIButton>().normalSprite);
        Do("call " + people + " ChatPeoplePart.onClickBtnCommand", "wait 1");
        Assert.Equal(new[] { "1", "3", "4" }, Names(people + "/_tableGride"));
    }

    [Fact]
    public void MessengerListsConversationsOpensOneAndSendsInIt()
    {
        WebBoot();
        Do("call GuiMenuController/UpPanel UpPage.OnOpenMess", "wait 2");
        string list = Messager + "/_modalMessages/allMessages/_grideMsgCommon";
        // Conversation rows are named by a comma-joined string; GoToChar below takes the same
        // string.
        Assert.Equal(new[] { "3,Ivan Petrov,1", "4,Anna,2" }, Names(list));
        Assert.Equal(new[] { "Давай", "Спасибо за игру" }, Lines(list, "text"));
        Assert.Equal(new[] { "1", "1" }, Lines(list, "txtNum"));

        // As in the room chat, only the second Return sends the typed line.
        Do("call " + Messager + " MessagerPage.GoToChar 4,Anna,2", "wait 2", "type " + Messager + "/InputStandart Спасибо, Анна",
           "key Return", "wait 0.1", "key Return", "wait 2");
        string talk = Messager + "/_modalMessages/sendMessage";
        // Opening a conversation hides the list. The talk shows the partner's line followed by the
        // one just sent, and the full-message label is left empty.
        Assert.False(Shown(Messager + "/_modalMessages/allMessages"));
        Assert.Equal("Anna", Text(talk + "/txtLogin"));
        Assert.Equal(new[] { "Anna", "Tester" }, Lines(talk + "/_grideMsgChat", "login"));
        Assert.Equal(new[] { "Спасибо за игру", "Спасибо, Анна" }, Lines(talk + "/_grideMsgChat", "text"));
        Assert.Equal("", Text(talk + "/_txtFullMess/label"));

        // ClothFullPanel hides the whole messages modal, not just the open conversation.
        Do("call " + Messager + " MessagerPage.ClothFullPanel", "wait 2");
        Assert.False(Shown(Messager + "/_modalMessages"));
    }

    [Fact]
    public void ShortMessagePopupFindsTheRecipientByLoginOrFromAFriendsRow()
    {
        WebBoot();
        Do("call GuiMenuController/FriendListPage FriendListPage.OnShow", "wait 2");
        // The message button in friend row 4 opens the short popup with that friend already chosen
        // as recipient.
        Do("click " + Friends + "/_grideFriend/4/btnMsg", "wait 2");
        Assert.Equal("Anna", Text(Short + "/back/backUsers/txt"));
        Do("type " + Short + "/back/InputTXT Ещё партию?", "call " + Messager + " MessagerPage.SendShortMessage", "wait 2");
        Assert.False(Shown(Short));

        // SendError first switches the popup to the administration account. MsgShortCancelPlayer
        // then drops that recipient so a login can be typed and resolved, here to id 3.
        Do("call " + Messager + "/btnCallToAdmin Events.SendError", "wait 1", "call " + Messager + " MessagerPage.MsgShortCancelPlayer",
           "type " + Short + "/back/backUsers/InputName Ivan Petrov", "type " + Short + "/back/InputTXT Сыграем?",
           "call " + Messager + " MessagerPage.SendShortMessage", "wait 2");
        Assert.False(Shown(Short));
        // Each server call is logged as api/func followed by its fields and the reply, so these
        // lines show which id each message went to.
        Assert.Contains("message/add_item hash=hash_tester uid=4 text=Ещё партию? -> ok", Log.ToString());
        Assert.Contains("message/add_item hash=hash_tester uid=3 text=Сыграем? -> ok", Log.ToString());
    }

    [Fact]
    public void CallingTheAdministrationWritesToItsAccount()
    {
        WebBoot();
        Do("call " + Messager + "/btnCallToAdmin Events.SendError", "wait 1");
        // The administration's account shows as the recipient, and its message is logged with
        // uid=33.
        Assert.Equal("Administration", Text(Short + "/back/backUsers/txt"));
        Do("type " + Short + "/back/InputTXT Игра зависла", "call " + Messager + " MessagerPage.SendShortMessage", "wait 2");
        Assert.False(Shown(Short));
        Assert.Contains("message/add_item hash=hash_tester uid=33 text=Игра зависла -> ok", Log.ToString());
    }

    [Fact]
    public void FriendListCountsFriendsRemovesThemAndHandsOneToTheGiftShop()
    {
        WebBoot();
        Do("call GuiMenuController/FriendListPage FriendListPage.OnShow", "wait 2");
        Assert.True(Shown(Friends));
        // The web player starts with friends 3 and 4, and the counter follows every change below.
        Assert.Equal(new[] { "Ivan Petrov", "Anna" }, Lines(Friends + "/_grideFriend", "login"));
        Assert.Equal("2", Text(Friends + "/txtNumFriends"));

        Do("call GuiMenuController/FriendListPage FriendListPage.RemoveFriend 4", "wait 2");
        Assert.Equal(new[] { "3" }, Names(Friends + "/_grideFriend"));
        Assert.Equal("1", Text(Friends + "/txtNumFriends"));

        // GiftFromFriend opens the shop. Removing friend 3 afterwards still empties the list and
        // brings the counter to 0.
        Do("call GuiMenuController/FriendListPage FriendListPage.GiftFromFriend 3", "wait 2");
        Assert.True(Shown("GuiMenuController/ShopPage/_trShop"));
        Do("call GuiMenuController/FriendListPage FriendListPage.RemoveFriend 3", "wait 2");
        Assert.Empty(Names(Friends + "/_grideFriend"));
        Assert.Equal("0", Text(Friends + "/txtNumFriends"));
        Do("call GuiMenuController/FriendListPage FriendListPage.OnClose", "wait 2");
        Assert.False(Shown(Friends));
    }

    [Fact]
    public void EnergyPopupListsPlayersWithTheirBoxesUnchecked()
    {
        WebBoot();
        Do("call GuiMenuController/FriendsEnergyPage FriendsEnergyPage.OnOpen", "wait 2");
        string grid = "GuiMenuController/FriendsEnergyPage/trPanel/_grideFriend";
        // The energy popup lists every online player, the player himself included, and each check
        // box starts unchecked.
        Assert.Equal(new[] { "Tester", "Ivan Petrov", "Anna" }, Lines(grid, "login"));
        Assert.False(Commands.Find(grid + "/3/btnCheck01").GetComponent<UIToggle>().value);
        // ArskFriends closes the panel.
        Do("call GuiMenuController/FriendsEnergyPage FriendsEnergyPage.ArskFriends", "wait 2");
        Assert.False(Shown("GuiMenuController/FriendsEnergyPage/trPanel"));
    }

    [Fact]
    public void GameChatReadsAndSendsInTheGamesRoomAndTheTopPanelWritesToAPlayer()
    {
        // hash_anna boots a player who is in a game. The extra 10 seconds let the game's chat
        // panel read its room.
        WebBoot("hash_anna");
        Do("wait 10");
        const string chat = "GUI/GameGUI/panelChat/chat";
        // Logins in the game chat carry a trailing " :".
        Assert.Equal(new[] { "Ivan Petrov :" }, Lines(chat + "/_tableGride", "login"));
        Assert.Equal(new[] { "Удачи" }, Lines(chat + "/_tableGride", "text"));
        Do("type " + chat + "/InputStandart Спасибо", "call " + chat + " ChatPage.SendMsg", "wait 2");
        Assert.Equal(new[] { "Ivan Petrov :", "Anna :" }, Lines(chat + "/_tableGride", "login"));
        // The line is posted with the game's room, gt=9 and gid=500, rather than the main room's 0
        // and 0 seen in the posts below.
        Assert.Contains("chat/add_chat hash=hash_anna text=Спасибо gt=9 gid=500 -> ok", Log.ToString());

        // The short popup can also be addressed by typing a login after opening it from the top
        // panel.
        Do("call GuiMenuController/UpPanel UpPage.OnOpenMess", "wait 1", "type " + Short + "/back/backUsers/InputName Ivan Petrov",
           "type " + Short + "/back/InputTXT Удачи и тебе", "call " + Messager + " MessagerPage.SendShortMessage", "wait 2");
        Assert.False(Shown(Short));
        Assert.Contains("message/add_item hash=hash_anna uid=3 text=Удачи и тебе -> ok", Log.ToString());
    }

    // ------------------------------------------------------------------ mobile

    [Fact]
    public void MobileChatQueuesLinesWhileClosedAndShowsThemOnOpen()
    {
        SignIn("guest@example.com", "guest1234");
        // While the chat screen is closed, the table stays empty and only the counter shows the 2
        // queued lines.
        Assert.Equal("2", Text(Feed + "/notMainChatNum"));
        Assert.Empty(Names(Chat + "/Table"));

        // Opening the chat puts the queued lines in the table and clears the counter. The caption
        // carries the room name and the count of 3 players.
        Do("call UI Root/Main UIScreenMain.BtnChatClicked", "wait 3");
        Assert.Equal(new[] { "3", "4" }, Names(Chat + "/Table"));
        Assert.Equal(new[] { "Всем привет", "Кто в дурака?" }, Lines(Chat + "/Table", "lbl_message"));
        Assert.Equal("", Text(Feed + "/notMainChatNum"));
        Assert.Equal("[b]Все игры[/b], игроков: 3", Text(Chat + "/lbl_caption"));
    }

    [Fact]
    public void MobileChatSendsTheInputAndShowsItOnTheNextRead()
    {
        SignIn("guest@example.com", "guest1234");
        Do("call UI Root/Main UIScreenMain.BtnChatClicked", "type " + Chat + "/input Всем удачи", "call " + Chat + " UIScreenChat.BtnSendMsg_Clicked", "wait 3");
        // The sent line comes back on the next read as row 2, the guest's own id, after the two
        // seeded rows.
        Assert.Equal(new[] { "3", "4", "2" }, Names(Chat + "/Table"));
        Assert.Equal("Всем удачи", Lines(Chat + "/Table", "lbl_message")[2]);
        Assert.Equal("", Commands.Find(Chat + "/input").GetComponent<UIInput>().value);
    }

    [Fact]
    public void MobileChatRoomListSwitchesTheFeedToTheChosenRoom()
    {
        SignIn("guest@example.com", "guest1234");
        // Opening the room list shows the selection panel and switches the list icon to the close
        // sprite.
        Do("call UI Root/Main UIScreenMain.BtnChatClicked", "wait 2", "call " + Chat + " UIScreenChat.BtnChatList_Clicked");
        Assert.True(Shown(Chat + "/chatSelect_panel"));
        Assert.Equal("close", Commands.Find(Chat + "/btnChatList_ico").GetComponent<UISprite>().spriteName);

        Do("type " + Chat + "/chatSelect_panel/chatSelect_dropdown Дурак", "type " + Chat + "/input Кто в дурака со мной?",
           "call " + Chat + " UIScreenChat.BtnSendMsg_Clicked", "wait 3");
        // After a room is picked and a line is sent, the panel is hidden, the feed shows only that
        // room's line, and the caption holds just the room name.
        Assert.False(Shown(Chat + "/chatSelect_panel"));
        Assert.Equal(new[] { "Кто в дурака со мной?" }, Lines(Chat + "/Table", "lbl_message"));
        Assert.Equal("Дурак", Text(Chat + "/lbl_caption"));
    }

    [Fact]
    public void TappingANickOpensItsPopupForReplyCopyAndPrivateChat()
    {
        SignIn("guest@example.com", "guest1234");
        // Tapping the nick in row 4 opens its popup, which shows the add-user border and the
        // online icon.
        Do("call UI Root/Main UIScreenMain.BtnChatClicked", "wait 2", "call " + Chat + "/Table/4 UIChatMessage.OnNickClicked", "wait 1");
        Assert.Equal("Anna", Text(Chat + "/go_popup/popup_lbl_nick"));
        Assert.Equal("user_add", Commands.Find(Chat + "/go_popup/UserInfoBorder").GetComponent<UISprite>().spriteName);
        Assert.True(Shown(Chat + "/go_popup/popup_ico_online"));

        // The private button closes the popup and starts the input with the addressed prefix in
        // bold markup.
        Do("call " + Chat + " UIScreenChat.BtnPrivate_clicked");
        Assert.False(Shown(Chat + "/go_popup"));
        Assert.Equal("[b]to [Anna][/b]:", Text(Chat + "/input/label"));
        Do("type " + Chat + "/input [b]to [Anna]: привет");
        // Typed text that starts with the bold tag shows without it.
        Assert.Equal("to [Anna]: привет", Text(Chat + "/input/label"));

        // Copy appends row 3's nick and a space to what is already in the input.
        Do("call " + Chat + "/Table/3 UIChatMessage.OnNickClicked", "wait 1", "call " + Chat + " UIScreenChat.BtnCopy_clicked");
        Assert.Equal("to [Anna]: привет Ivan Petrov ", Text(Chat + "/input/label"));
        // From the same popup, PrivateChat opens the private talk with that player and Profile
        // opens the profile screen.
        Do("call " + Chat + "/Table/3 UIChatMessage.OnNickClicked", "wait 1", "call " + Chat + " UIScreenChat.BtnPrivateChat", "wait 2");
        Assert.True(Shown(Talk));
        Assert.Equal("Ivan Petrov", Text(Talk + "/lbl_playerInfo_name"));
        Do("call " + Chat + "/Table/4 UIChatMessage.OnNickClicked", "wait 1", "call " + Chat + " UIScreenChat.BtnProfile_clicked", "wait 2");
        Assert.True(Shown("UI Root/Profile"));
        Assert.Equal("Anna", Text("UI Root/Profile/lbl_playerInfo_name"));
    }

    [Fact]
    public void MobileChatSwitchesToTheGamesRoomAndBack()
    {
        SignIn("anna@example.com", "annapass1");
        // This account is in a game. After the extra 8 seconds the room label switches to the
        // playing room and the main-room counter is empty.
        Do("wait 8");
        Assert.True(Shown(Feed + "/ChatPlayingLable"));
        Assert.False(Shown(Feed + "/ChatMainLable"));
        Assert.Equal("", Text(Feed + "/notMainChatNum"));

        Do("call GUI/GameGUI GameGuiMobile.ChatOn", "wait 2");
        Assert.Equal(new[] { "Удачи" }, Lines(Chat + "/Table", "lbl_message"));
        // In the game room a row's collider is off, so its nick can't be tapped.
        Assert.False(Commands.Find(Chat + "/Table/3").GetComponent<BoxCollider>().enabled);

        // Leaving the game brings back the main room label, empties the table and shows the 2
        // main-room lines as unread again.
        Do("call GUI/GameGUI GameGuiMobile.GameExit", "wait 8");
        Assert.True(Shown(Feed + "/ChatMainLable"));
        Assert.Empty(Names(Chat + "/Table"));
        Assert.Equal("2", Text(Feed + "/notMainChatNum"));
    }

    [Fact]
    public void PrivateChatShowsEachMessageOnceAndSendsTheInput()
    {
        SignIn("guest@example.com", "guest1234");
        Do("call UI Root/Main UIScreenMain.BtnOpenMsgs", "click " + Messages + "/messagesItems_grid/3", "wait 3");
        // Private rows are named after their prefab clone, so the single message shows as one
        // msg_right(Clone).
        Assert.Equal(new[] { "msg_right(Clone)" }, Names(Talk + "/Table"));
        Assert.Equal("Всего сообщений: 1", Text(Talk + "/totalMessagesCount"));

        Do("type " + Talk + "/input Привет, Иван", "call " + Talk + " UIScreenPrivateChat.BtnSendMsg_Clicked", "wait 3");
        // After sending, the table holds the received line and the sent one once each, with
        // matching nicks, and the total becomes 2.
        Assert.Equal(new[] { "Hello", "Привет, Иван" }, Lines(Talk + "/Table", "lbl_message"));
        Assert.Equal(new[] { "Ivan Petrov", "Guest" }, Lines(Talk + "/Table", "lbl_nick"));
        Assert.Equal("Всего сообщений: 2", Text(Talk + "/totalMessagesCount"));
    }

    [Fact]
    public void MessagesListsConversationsMarksThemReadOnASwipeAndPicksANewOne()
    {
        SignIn("guest@example.com", "guest1234");
        Do("call UI Root/Main UIScreenMain.BtnOpenMsgs", "wait 1");
        string row = Messages + "/messagesItems_grid/3";
        // Row 3 shows the sender, the last text and an unread count of 1; the top label counts the
        // messages and the new ones.
        Assert.Equal(new[] { "Ivan Petrov", "Hello", "1" }, new[] { Text(row + "/lbl_name"), Text(row + "/lbl_message"), Text(row + "/msgCount/lbl_msgCount") });
        Assert.Equal("Всего 2 сообщения    [66D42D]+1 новых[FFFFFF]", Text(Messages + "/lbl_top_friendsCount"));

        // A 10 px drag keeps the unread count. A 40 px drag, followed by 11 seconds, hides it
        // along with the new-messages mark and sets the top label to 0.
        Do("drag " + row + " 10 0");
        Assert.True(Shown(row + "/msgCount"));
        Do("drag " + row + " 40 5", "wait 11");
        Assert.False(Shown(row + "/msgCount"));
        Assert.False(Shown(Messages + "/newMessages"));
        Assert.Equal("Всего 0 сообщения", Text(Messages + "/lbl_top_friendsCount"));

        // FindNewPlayer lists players to write to, and tapping one closes the picker and opens a
        // private chat with that player.
        Do("call " + Messages + " UIScreenMessages.FindNewPlayer", "wait 2");
        Assert.Contains("3", Names(Messages + "/goUserSelect/gridAddUser"));
        Do("click " + Messages + "/goUserSelect/gridAddUser/3", "wait 2");
        Assert.False(Shown(Messages + "/goUserSelect"));
        Assert.Equal("Ivan Petrov", Text(Talk + "/lbl_playerInfo_name"));
    }

    [Fact]
    public void ContactsListFriendsAddsFromAProfileAndDeletes()
    {
        SignIn("guest@example.com", "guest1234");
        Do("call " + Contacts + " UIScreenContacts.Show False", "wait 1");
        // The guest starts with one contact, player 3.
        Assert.Equal(new[] { "3" }, Names(Contacts + "/friendsItems_grid"));
        Assert.Equal("Всего друзей: 1", Text(Contacts + "/lbl_top_friendsCount"));

        // Adding player 1 from its profile appends that player's row after the existing one.
        Do("call UI Root/Profile UIScreenProfile.ShowPlayerProfile 1", "wait 2", "call UI Root/Profile UIScreenProfile.BtnAddClicked", "wait 2");
        Assert.Equal(new[] { "3", "1" }, Names(Contacts + "/friendsItems_grid"));
        Assert.Equal("Tester", Text(Contacts + "/friendsItems_grid/1/content/lbl_name"));

        // A 30 px drag to the left reveals the row's delete button.
        Do("drag " + Contacts + "/friendsItems_grid/3 -30 0", "wait 1");
        Assert.True(Shown(Contacts + "/friendsItems_grid/3/panel_deleteBtn"));
        Do("click " + Contacts + "/friendsItems_grid/3/panel_deleteBtn/btnDelete", "wait 1");
        Assert.Equal(new[] { "1" }, Names(Contacts + "/friendsItems_grid"));
        // Only player 1 is left, and the counter reads 1.
        Assert.Equal("Всего друзей: 1", Text(Contacts + "/lbl_top_friendsCount"));

        // The remaining row's buttons open a private chat, the profile and the shop for that
        // contact.
        Do("call " + Contacts + "/friendsItems_grid/1 FriendsTableItem.BtnMessageClicked", "wait 2");
        Assert.Equal("Tester", Text(Talk + "/lbl_playerInfo_name"));
        Do("call " + Contacts + "/friendsItems_grid/1 FriendsTableItem.BtnShowProfile", "wait 2");
        Assert.Equal("Tester", Text("UI Root/Profile/lbl_playerInfo_name"));
        Do("call " + Contacts + "/friendsItems_grid/1 FriendsTableItem.BtnPresentClicked", "wait 1");
        Assert.True(Shown("UI Root/Shop"));
    }

    // ------------------------------------------------------------------ rules

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ChatRecordsShowOnceAndTheNextReadAsksAfterTheLastOne(bool mobile)
    {
        // On mobile the chat screen is opened first; on the web it is on the menu from the start.
        if (mobile)
        {
            SignIn("guest@example.com", "guest1234");
            Do("call UI Root/Main UIScreenMain.BtnChatClicked");
        }
        else WebBoot();
        // Player 3 posts two lines to the main room, gt=0 and gid=0, while the player is already
        // reading it.
        Post("hash_ivan", "chat", "add_chat", "text", "Раз", "gt", "0", "gid", "0");
        Post("hash_ivan", "chat", "add_chat", "text", "Два", "gt", "0", "gid", "0");
        Do("wait 4");
        // The new lines follow the two seeded lines, with no line shown twice.
        Assert.Equal(new[] { "Всем привет", "Кто в дурака?", "Раз", "Два" },
            mobile ? Lines(Chat + "/Table", "lbl_message") : Lines(WebChat + "/_tableGride", "text"));
        // Some later read must have asked with lid=5 and been answered "not".
        Assert.Contains("lid=5 gt=0 gid=0 -> not", Log.ToString());
    }

    /// <summary>
    /// Indexed like Scenes.ChatRooms: the room at index 1 is expected to give chat type 3, and the
    /// room at index 4 type 8.
    /// </summary>
    static readonly int[] RoomTypes = { 0, 3, 1, 6, 8, 17, 11, 12, 18, 13, 15, 19, 20, 14, 16, 9 };

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ChatRoomsMapToTheServersChatTypes(bool mobile)
    {
        // Neither build signs in or waits here; only the room lists' type mapping is checked.
        Boot(mobile);
        string list = mobile ? Chat + "/chatSelect_panel/chatSelect_dropdown" : WebChat + "/_popupChat";
        // Rooms are chosen in reverse order, with a room name that is not in the list chosen last.
        foreach (string room in Scenes.ChatRooms.Reverse().Append("Шахматы"))
        {
            Do("type " + list + " " + room);
            // The mobile build keeps the type on the static UIScreenChat.runtime, while the web
            // build asks its ChatPage.
            int type = mobile ? UIScreenChat.runtime._Chating._chatType : Commands.Find(WebChat).GetComponent<ChatPage>().GetChatType();
            // IndexOf gives -1 for the unlisted room, which can't index RoomTypes, so that room is
            // checked against -1 first.
            Assert.Equal(room == "Шахматы" ? -1 : RoomTypes[System.Array.IndexOf(Scenes.ChatRooms, room)], type);
        }
    }

    [Fact]
    public void UnreadChatLinesCountFromTheSecondAndClearOnOpen()
    {
        SignIn("guest@example.com", "guest1234");
        // Two main-room lines are unread after sign-in; one more post raises the counter to 3
        // within 6 seconds.
        Assert.Equal("2", Text(Feed + "/notMainChatNum"));
        Post("hash_ivan", "chat", "add_chat", "text", "Есть кто?", "gt", "0", "gid", "0");
        Do("wait 6");
        Assert.Equal("3", Text(Feed + "/notMainChatNum"));
        Do("call UI Root/Main UIScreenMain.BtnChatClicked", "wait 1");
        // Opening the chat shows all three lines and clears the counter.
        Assert.Equal(3, Names(Chat + "/Table").Length);
        Assert.Equal("", Text(Feed + "/notMainChatNum"));
    }

    [Fact]
    public void MessageRecordsUpdateTheSendersRowOnMobileAndAddARowOnTheWeb()
    {
        SignIn("guest@example.com", "guest1234");
        // Player 3 writes to id 2, the guest, while the guest's conversation with player 3 already
        // exists.
        Post("hash_ivan", "message", "add_item", "uid", "2", "text", "Как дела?");
        Do("wait 10");
        string row = Messages + "/messagesItems_grid/3";
        // The grid still has just row 3, whose text changes to the new line and whose count rises
        // to 2.
        Assert.Equal(new[] { "3" }, Names(Messages + "/messagesItems_grid"));
        Assert.Equal(new[] { "Как дела?", "2" }, new[] { Text(row + "/lbl_message"), Text(row + "/msgCount/lbl_msgCount") });

        Host.Reset();
        WebBoot();
        string longText = "Длинное[br]" + new string('a', 110);
        // The web player gets a short message containing [br] and a long one containing [br] and
        // 110 more characters.
        Post("hash_anna", "message", "add_item", "uid", "1", "text", "Короткое[br]");
        Post("hash_ivan", "message", "add_item", "uid", "1", "text", longText);
        Do("call GuiMenuController/UpPanel UpPage.OnOpenMess", "wait 2");
        string list = Messager + "/_modalMessages/allMessages/_grideMsgCommon";
        // Player 3's row comes first, and only its long text has [br] turned into a line break;
        // the short text keeps it as typed. Both rows count 2.
        Assert.Equal(new[] { longText.Replace("[br]", "\n"), "Короткое[br]" }, Lines(list, "text"));
        Assert.Equal(new[] { "2", "2" }, Lines(list, "txtNum"));
    }

    [Fact]
    public void ContactsAddUnknownFriendsAndDropMissingOnesOnTheNextRead()
    {
        SignIn("petr@example.com", "petrpass1");
        // The signed-in player adds players 1 and 4 from their profiles, so the contacts show 1
        // and 4.
        Do("call " + Contacts + " UIScreenContacts.Show False", "call UI Root/Profile UIScreenProfile.ShowPlayerProfile 1", "wait 2",
           "call UI Root/Profile UIScreenProfile.BtnAddClicked", "call UI Root/Profile UIScreenProfile.ShowPlayerProfile 4", "wait 2",
           "call UI Root/Profile UIScreenProfile.BtnAddClicked", "wait 2");
        Assert.Equal(new[] { "1", "4" }, Names(Contacts + "/friendsItems_grid"));

        // From player 4's side the friendship with guid 12 is removed, and from player 3's side
        // one with guid 12 is added.
        Post("hash_anna", "user", "friends_del", "guid", "12");
        Post("hash_ivan", "user", "friends_add", "guid", "12");
        // Opening the messages and FindNewPlayer lead to a fresh read. That read drops 4, adds 3
        // and sets the counter to 2, and the picker also offers player 3.
        Do("call UI Root/Main UIScreenMain.BtnOpenMsgs", "call " + Messages + " UIScreenMessages.FindNewPlayer", "wait 2");
        Assert.Equal(new[] { "1", "3" }, Names(Contacts + "/friendsItems_grid"));
        Assert.Equal("Всего друзей: 2", Text(Contacts + "/lbl_top_friendsCount"));
        Assert.Contains("3", Names(Messages + "/goUserSelect/gridAddUser"));
    }
}
