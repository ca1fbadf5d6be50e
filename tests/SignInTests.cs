/*
 * Drives the game's screens through scripted command strings passed to Do, then reads labels and
 * visibility to check sign-in by mail, by guest, by VK code and by registration, and leaving the
 * account. Each test calls Boot first, then issues "call", "type" and "wait" commands in order,
 * and asserts only after a wait. Boot(false) leads to the MainMenu labels, and Boot(true) leads to
 * the Loader screen under UI Root.
 */
using Xunit;

/// <summary>Signing in on both builds, and leaving the account.</summary>
public class SignInTests : PlayerTest
{
    /// <summary>
    /// Root path of the loader screen, joined with child names such as "/_errorEnter" and used as
    /// the target of loader calls.
    /// </summary>
    const string Loader = "UI Root/Loader";

    [Fact]
    public void WebMenuShowsThePlayerFromThePageHash()
    {
        Boot(false);
        Do("wait 6");
        Assert.True(GlobalData.isOnLine);
        Assert.Equal(new[] { "1500", "3", "250", "1500" },
            new[] { Text("MainMenu/_rateTXT"), Text("MainMenu/_heatTXT"), Text("MainMenu/_dolphinNumTXT"), Text("MainMenu/_energyNumTXT") });
        Assert.Equal("3", Text("GuiMenuController/UpPanel/_txtCommonPlayers"));
        Assert.True(Shown("GuiMenuController/UpPanel/trMessNotif"));
        Assert.Equal("2", Text("GuiMenuController/UpPanel/trMessNotif/txt"));
        // Every request goes out under the page's session.
        Assert.DoesNotContain("auth_error", Log.ToString());
    }

    /// <summary>
    /// Enters mail, then password, then tries to enter, so TryEnter sees both fields filled; the
    /// final wait lets the resulting screen appear before the caller asserts.
    /// </summary>
    void SignIn(string mail, string password)
    {
        Do("call " + Loader + " UIScreenLoader.EnterMail " + mail, "call " + Loader + " UIScreenLoader.EnterPass " + password,
           "call " + Loader + " UIScreenLoader.TryEnter", "wait 3");
    }

    [Fact]
    public void MobileSignInShowsTheMainScreen()
    {
        Boot(true);
        Do("wait 1");
        SignIn("tester@example.com", "tester123");
        Assert.True(Shown("UI Root/Main"));
        Assert.False(Shown(Loader));
        Assert.Equal(new[] { "Tester", "250", "1500" },
            new[] { Text("UI Root/Main/lbl_playerName"), Text("UI Root/Main/lbl_playerGold"), Text("UI Root/Main/lbl_playerEnergy") });
        // The avatar texture must be loaded by this point, and its width is checked at 50.
        Assert.Equal(50, Commands.Find("UI Root/Main/_ava").GetComponent<UITexture>().mainTexture.width);
    }

    [Fact]
    public void WrongPasswordShowsTheError()
    {
        Boot(true);
        SignIn("guest@example.com", "not-the-password");
        Assert.Equal("Не подходит логин/пароль", Text(Loader + "/_errorEnter"));
        Assert.True(Shown(Loader));
    }

    [Fact]
    public void RegistrationReportsAMailInUseThenSignsTheNewPlayerIn()
    {
        Boot(true);
        // Nick, mail and password are set before TryRegistration, and the mail is one that an
        // earlier sign-in test already uses.
        Do("call " + Loader + " UIScreenLoader.RegistrationChangeNick Petya", "call " + Loader + " UIScreenLoader.RegistrationChangeMail guest@example.com",
           "call " + Loader + " UIScreenLoader.RegistrationChangePass newpass12", "call " + Loader + " UIScreenLoader.TryRegistration", "wait 1");
        Assert.Equal("Почта уже используется", Text(Loader + "/_errorRegMail"));
        // Only the mail is changed here; the nick and password set above carry over into the
        // second registration attempt.
        Do("call " + Loader + " UIScreenLoader.RegistrationChangeMail petya@example.com", "call " + Loader + " UIScreenLoader.TryRegistration", "wait 3");
        Assert.Equal("Petya", Text("UI Root/Main/lbl_playerName"));
    }

    [Fact]
    public void GuestAndVkEnterWithoutAPassword()
    {
        Boot(true);
        Do("call " + Loader + " UIScreenLoader.BtnGuestClicked", "wait 3");
        Assert.Equal("Guest", Text("UI Root/Main/lbl_playerName"));

        // Leaves the guest account through the profile actions popup, then signs in through VK by
        // passing a code instead of a password.
        Do("call UI Root/Main UIScreenMain.BtnMale_Clicked", "wait 2", "type UI Root/Profile/popup_profile_actions Сменить аккаунт", "wait 1",
           "call " + Loader + " UIScreenLoader.BtnVKClicked", "call " + Loader + " UIScreenLoader.VkCode vk-code-ivan", "wait 3");
        Assert.Equal("Ivan Petrov", Text("UI Root/Main/lbl_playerName"));
    }

    [Fact]
    public void LeavingTheAccountReturnsToTheLoaderThatOffersTheSavedLogin()
    {
        Boot(true);
        SignIn("guest@example.com", "guest1234");
        Do("call UI Root/Main UIScreenMain.BtnMale_Clicked", "wait 2", "type UI Root/Profile/popup_profile_actions Сменить аккаунт", "wait 2");
        Assert.True(Shown(Loader));
        Assert.False(Shown("UI Root/Main"));
        // After leaving, the loader offers the mail of the account that was just left.
        Assert.Equal("Войти как... guest@example.com", Text(Loader + "/_txtEnterAs"));

        // Signing back in through the offered login needs no mail or password to be entered again.
        Do("call " + Loader + " UIScreenLoader.EnterAsShow btnEnterAs", "wait 3");
        Assert.Equal("Guest", Text("UI Root/Main/lbl_playerName"));
    }
}
