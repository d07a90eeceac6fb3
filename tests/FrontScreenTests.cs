/*
 * Tests the front screens: the splash and its offline alert, registering, logging in and out,
 * deleting the account, closing the app and picking a game variant. Most tests either boot with
 * Start or begin logged in through LogIn. They then type, click and wait through Run commands, and
 * check the screen dump, field texts, recorded messages or the saved login file. A login file
 * written by hand with a stale token is used to make server calls fail. Server.Register provides
 * an existing account whose password is secret1.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 1-10: splash, register, log in, account, choose the game.</summary>
public class FrontScreenTests : GameTest
{
    public FrontScreenTests(Server server) : base(server) { }

    [Fact]
    public void Splash_FillsTheBarThenLoadsDash_KeepingGsAndSound()
    {
        // Builds the host directly, and the splash is then sampled at fixed waits.
        host = new Host();
        Run("wait 0.5");
        float half = Get<Slider>("LoadingBar").value;
        // Half a second in, the bar is expected to be partly but not fully filled.
        Assert.InRange(half, 0.2f, 0.9f);
        Run("wait 0.8");
        Assert.Contains("AccountInput", Screen);
        Assert.DoesNotContain("LoadingBar", Screen);
        // GS and SoundManager must live on the same object and still exist after the dash scene
        // loads.
        Assert.True(GS.instance != null && SoundManager.instance.gameObject == GS.instance.gameObject);
    }

    [Fact]
    public void Splash_Offline_ReconnectShakesUntilTheNetworkIsBack()
    {
        host = new Host();
        // With the network off, the alert appears within 1.2 seconds.
        Run("net off", "wait 1.2");
        Assert.Contains("AlertMessage: No internet connection!", Screen);
        Run("click ReconnectButton");
        // The reconnect button is disabled right after a click, so repeated clicks cannot stack
        // retries.
        Assert.False(Get<Button>("ReconnectButton").interactable);
        Run("wait 1");
        // While still offline, the retry leaves the loading bar showing.
        Assert.Contains("LoadingBar", Screen);
        Run("net on", "click ReconnectButton", "wait 0.5");
        // Once the network is back, the popup's clone is destroyed within half a second.
        Assert.DoesNotContain(Engine.Objects, o => o.name == "InternetAlertPopup(Clone)");
        Run("wait 1");
        Assert.Contains("AccountInput", Screen);
    }

    [Fact]
    public void Register_SavesTheLoginAndShowsTheProfile_ThenTheSameEmailIsRefused()
    {
        // Six hex characters of a new GUID give each run an email the server has not seen before.
        string email = "r" + System.Guid.NewGuid().ToString("N").Substring(0, 6) + "@t.io";
        string[] form = { "click RegisterButton", "type MobileInput 9876543210", "type EmailInput " + email,
            "type RegPasswordInput secret1", "type ConfirmPasswordInput secret1", "click SignUpButton" };
        Start();
        Run(form);
        // A new account is expected to start with 1000 coins.
        Assert.True(Until(() => Text("LoggedIDText") == email && Get<TMPro.TMP_Text>("CoinsText").text == "1000"), Screen);
        string saved = File.ReadAllText(LoginFile);
        Assert.Contains(email, saved);
        // The saved file holds both the email and the session token that later starts reuse.
        Assert.Contains(GS.instance.loginData.token, saved);

        // Removing the login file makes the next Start show the login page again, so the same form
        // can resubmit an email that is now taken.
        File.Delete(LoginFile);
        Start();
        Run(form);
        Assert.True(Until(() => Text("EmailError") == "Email already exists!"), Screen);
        Run("click BackButton");
        Assert.Contains("AccountInput", Screen);
        // Going back leaves the register form and returns to the login fields.
        Assert.DoesNotContain("MobileInput", Screen);
    }

    [Fact]
    public void Register_ShowsEveryFieldsOwnErrorTogether()
    {
        Start();
        // Submitting an empty form shows all four errors at once rather than stopping at the
        // first.
        Run("click RegisterButton", "click SignUpButton");
        Assert.Equal("Please enter mobile number", Text("MobileError"));
        Assert.Equal("Please enter email ID", Text("EmailError"));
        Assert.Equal("Please enter password", Text("RegPasswordError"));
        Assert.Equal("Please enter confirm password", Text("ConfirmPasswordError"));
        // Each value just misses its rule: 9 digits, a domain with no dot, 5 characters, and a
        // confirmation that differs. KeypadEnter submits like the button.
        Run("type MobileInput 123456789", "type EmailInput a@b", "type RegPasswordInput 12345", "type ConfirmPasswordInput 12346", "key KeypadEnter");
        Assert.Equal("Please enter 10-digit mobile number", Text("MobileError"));
        Assert.Equal("Please enter valid email ID", Text("EmailError"));
        Assert.Equal("Please enter atleast 6 characters password", Text("RegPasswordError"));
        Assert.Equal("Password must be match", Text("ConfirmPasswordError"));
    }

    [Fact]
    public void LogIn_WithKeypadEnter_SavesTheLoginAndShowsTheProfile()
    {
        string email = Server.Register();
        Start();
        // secret1 is the password behind the email Server.Register returns.
        Run("type AccountInput " + email, "type PasswordInput secret1", "key KeypadEnter");
        Assert.True(Until(() => Text("LoggedIDText") == email), Screen);
        Assert.Contains(email, File.ReadAllText(LoginFile));
        Assert.False(Obj("LoginPage").activeSelf);
    }

    [Fact]
    public void LogIn_ChecksEmailAndPasswordBeforeSending()
    {
        Start();
        Run("click EnterButton");
        Assert.Equal("Please enter email ID", Text("AccountError"));
        Assert.Equal("Please enter password", Text("PasswordError"));
        Run("type AccountInput nobody", "type PasswordInput 12345", "click EnterButton");
        Assert.Equal("Please enter valid email ID", Text("AccountError"));
        Assert.Equal("Please enter atleast 6 characters password", Text("PasswordError"));
        // Both fields fail local checks, so no login request is ever recorded.
        Assert.Equal(0, Count("LOGIN"));
    }

    [Fact]
    public void LogIn_WrongPasswordToastsAndUnknownEmailShowsUnderTheField()
    {
        string email = Server.Register();
        Start();
        Run("type AccountInput " + email, "type PasswordInput wrong99", "click EnterButton");
        // A wrong password gives a toast and saves no login.
        Assert.True(Until(() => Screen.Contains("Toast: Invalid password")), Screen);
        Assert.False(File.Exists(LoginFile));
        Run("type AccountInput nobody@t.io", "type PasswordInput secret1", "click EnterButton");
        // An unknown email is reported under the field, and the login page stays open.
        Assert.True(Until(() => Text("AccountError") == "User not found"), Screen);
        Assert.True(Obj("LoginPage").activeSelf);
    }

    [Fact]
    public void StayLoggedIn_ALaterStartSkipsTheLoginPage()
    {
        // LogIn leaves a saved login behind, so a fresh Start goes straight to the profile.
        string email = LogIn();
        Start();
        Assert.True(Until(() => Text("LoggedIDText") == email), Screen);
        Assert.False(Obj("LoginPage").activeSelf);
    }

    [Fact]
    public void ShowHidePassword_EyeButtonsSwitchTheFieldAndTheSprite()
    {
        Start();
        Run("type PasswordInput secret1");
        // The seven characters of secret1 show as seven asterisks while masked.
        Assert.Contains("PasswordInput [input Password]: *******", Screen);
        Run("click PasswordEyeButton");
        Assert.Contains("PasswordInput [input Standard]: secret1", Screen);
        Assert.Contains("PasswordEyeButton [button] eye_open", Screen);
        // A second click masks the login field again. The confirm button is clicked twice and so
        // ends masked, while the register password field, clicked once, stays visible.
        Run("click PasswordEyeButton", "click RegisterButton", "click RegPasswordEyeButton", "click ConfirmPasswordEyeButton", "click ConfirmPasswordEyeButton");
        Assert.Contains("PasswordInput [input Password]", Screen);
        Assert.Contains("RegPasswordInput [input Standard]", Screen);
        Assert.Contains("RegPasswordEyeButton [button] eye_open", Screen);
        Assert.Contains("ConfirmPasswordInput [input Password]", Screen);
        Assert.Contains("ConfirmPasswordEyeButton [button] eye_close", Screen);
    }

    [Fact]
    public void TimeoutPopup_AFailedProfileFetchShowsItAndRetryFetchesAgain()
    {
        // The stale token makes the profile fetch fail, which brings up the timeout popup.
        File.WriteAllText(LoginFile, "{\"email\":\"old@t.io\",\"token\":\"stale\"}");
        Start();
        Assert.True(Until(() => Screen.Contains("TimeoutMessage: Request Timed Out!")), Screen);
        // Taking the failure count before retrying lets a rise prove that the retry sent a new
        // fetch.
        int failures = Count("LOGIN FAILED");
        Run("wait 1", "click RetryButton");
        Assert.True(Until(() => Count("LOGIN FAILED") > failures), Screen);
        Assert.True(Until(() => Screen.Contains("TimeoutMessage")), Screen);
    }

    [Fact]
    public void LogOut_NoClosesThePopup_YesClearsTheLogin()
    {
        LogIn();
        // Waits a second for the logout popup to appear.
        Run("click LogoutButton", "wait 1");
        Assert.Contains("QuitMessage: Are you sure you want to logout?", Screen);
        Run("click NoButton", "wait 0.8");
        Assert.DoesNotContain("QuitMessage", Screen);
        // Answering No keeps the saved login.
        Assert.True(File.Exists(LoginFile));
        Run("click LogoutButton", "wait 1", "click YesButton", "wait 0.5");
        Assert.False(File.Exists(LoginFile));
        Assert.True(Obj("LoginPage").activeSelf);
    }

    [Fact]
    public void DeleteAccount_ClearsTheLoginAndTheAccountCanNoLongerLogIn()
    {
        string email = LogIn();
        Run("click DeleteAccountButton", "wait 1");
        Assert.Contains("Are you sure you want to delete this account?", Screen);
        Run("click YesButton");
        // A successful delete clears the login file and returns to the login page.
        Assert.True(Until(() => Obj("LoginPage").activeSelf && !File.Exists(LoginFile)), Screen);
        Run("type AccountInput " + email, "type PasswordInput secret1", "click EnterButton");
        // The same credentials are then refused as an unknown user.
        Assert.True(Until(() => Text("AccountError") == "User not found"), Screen);
    }

    [Fact]
    public void DeleteAccount_AFailedDeleteKeepsTheLogin()
    {
        // The stale token makes the delete request fail.
        File.WriteAllText(LoginFile, "{\"email\":\"old@t.io\",\"token\":\"stale\"}");
        Start();
        Run("click DeleteAccountButton", "wait 1", "click YesButton");
        WaitFor("ACCOUNT DELETE FAILED");
        Assert.True(File.Exists(LoginFile));
        // After the failure, both the login and the profile screen remain.
        Assert.False(Obj("LoginPage").activeSelf);
    }

    [Fact]
    public void CloseTheApp_YesQuits()
    {
        Start();
        Run("click CloseButton", "wait 1");
        Assert.Contains("Are you sure you want to close the app?", Screen);
        Run("click YesButton");
        // Yes starts quitting within two seconds.
        Assert.True(Until(() => Engine.Quitting, 2));
    }

    [Fact]
    public void ChooseTheGame_MovesTheCheckmarkAndPlaysThatVariant()
    {
        LogIn();
        Run("click LuckySpin1Button");
        Assert.True(Obj("LuckySpin1Checkmark").activeSelf);
        Assert.False(Obj("LuckySpinCheckmark").activeSelf);
        Run("click PlayButton", "wait 0.5");
        // The chosen variant sets the prefix used for its events. Its balance request goes to the
        // lt1 path, recorded once.
        Assert.Equal("lt1-", GS.instance.eventStartPoint);
        Assert.Equal(1, Count("lt1/api/users/winning-balance"));
        // The round loop then starts for that variant.
        WaitFor("New Round");
    }
}
