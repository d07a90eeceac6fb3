/*
 * Builds each scene's objects in code when the engine asks for a scene by name, setting every
 * reference the game scripts expect to be assigned. The engine holds back Awake and OnEnable until
 * a builder returns, so all fields are in place before any script runs. Splash also creates the GS
 * object and a hidden, persistent Prefabs root holding popup and bet-button templates. BuildPlay
 * reads the bet-button template that BuildSplash stored in a static field, so Splash has to be
 * built before Play.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the game's scenes in code, doing the wiring that Unity keeps in the scene files. Art
/// and sounds are blank placeholders with names.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// SelectBetManager is given this same array instance, so a change made through either
    /// reference shows in both.
    /// </summary>
    public static readonly int[] BetAmounts = { 10, 50, 100, 500, 1000 };
    /// <summary>
    /// This is set only by BuildSplash and is null until then; BuildPlay calls GetComponent on it,
    /// so it throws if Play is built before Splash has ever been built.
    /// </summary>
    static GameObject betAmountButtonPrefab;

    /// <summary>
    /// An unknown name only logs an error. The previous scene's non-persistent roots are already
    /// gone by then, so only persistent objects remain.
    /// </summary>
    public static void Build(string name)
    {
        switch (name)
        {
            case "Splash": BuildSplash(); break;
            case "Dash": BuildDash(); break;
            case "Play": BuildPlay(); break;
            case "DropdownSample": BuildDropdownSample(); break;
            default: Debug.LogError("Scene '" + name + "' is not in the build"); break;
        }
    }

    /// <summary>
    /// A null parent makes a root, which the next scene load destroys unless it is marked
    /// persistent. Passing active false makes the object and everything under it inactive in the
    /// hierarchy.
    /// </summary>
    static GameObject Obj(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Each call makes a new named object carrying just one component besides its transform.
    /// </summary>
    static T Add<T>(string name, Transform parent, bool active = true) where T : Component, new() => Obj(name, parent, active).AddComponent<T>();

    static Text Label(string name, Transform parent, string text = "")
    {
        var t = Add<Text>(name, parent);
        t.text = text;
        return t;
    }

    /// <summary>
    /// The Image goes on before the Button, so Button.image finds it through GetComponent, and Show
    /// can print the button's sprite name.
    /// </summary>
    static Button Btn(string name, Transform parent, string sprite = "button", bool active = true)
    {
        var go = Obj(name, parent, active);
        go.AddComponent<Image>().sprite = new Sprite(sprite);
        return go.AddComponent<Button>();
    }

    /// <summary>
    /// The Action is wrapped in a lambda because onClick takes a UnityAction, a different delegate
    /// type.
    /// </summary>
    static Button Btn(string name, Transform parent, Action onClick)
    {
        var b = Btn(name, parent);
        b.onClick.AddListener(() => onClick());
        return b;
    }

    static GameObject Picture(string name, Transform parent, string sprite)
    {
        var image = Add<Image>(name, parent);
        image.sprite = new Sprite(sprite);
        return image.gameObject;
    }

    static InputField Input(string name, Transform parent) => Add<InputField>(name, parent);

    /// <summary>
    /// Only non-public instance fields are searched. If no field has that name, GetField yields
    /// null and the call throws.
    /// </summary>
    static void SetPrivate(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// The page starts inactive, so its LoadingManager gets no Awake or OnEnable until something
    /// activates it.
    /// </summary>
    static LoadingManager LoadingPage(Transform parent)
    {
        var page = Obj("LoadingPage", parent, false);
        var loading = page.AddComponent<LoadingManager>();
        loading.loadingText = Add<TextMeshProUGUI>("LoadingText", page.transform);
        return loading;
    }

    /// <summary>Dimmer and panel of a popup; the panel holds the message and buttons.</summary>
    static (CanvasGroup dimmer, RectTransform panel) Popup(GameObject root)
    {
        // The panel cast holds because every GameObject built with the public constructor gets a
        // RectTransform as its transform.
        var dimmer = Add<CanvasGroup>("Dimmer", root.transform);
        var panel = (RectTransform)Obj("Panel", root.transform).transform;
        return (dimmer, panel);
    }

    // ------------------------------------------------------------------ Splash
    public static void BuildSplash()
    {
        // Prefabs is an inactive root marked persistent. Its contents survive scene loads as
        // templates, and their scripts never wake here. Clones keep each template's own active
        // flag, which is true.
        var prefabs = Obj("Prefabs", null, false);
        UnityEngine.Object.DontDestroyOnLoad(prefabs);

        // The alert, timeout and quit popups are handed to GS below as templates, not shown here.
        var alert = Obj("InternetAlertPopup", prefabs.transform);
        var alertManager = alert.AddComponent<InternetAlertManager>();
        (alertManager.backgroundDimmer, alertManager.popupPanel) = Popup(alert);
        Label("AlertMessage", alertManager.popupPanel, "No internet connection!");
        alertManager.reconnectButton = Btn("ReconnectButton", alertManager.popupPanel);
        // The button's transform is stored separately as a RectTransform so the popup script can
        // move or scale it.
        alertManager.reconnectButtonTransform = (RectTransform)alertManager.reconnectButton.transform;

        var timeout = Obj("TimeoutPopup", prefabs.transform);
        var timeoutPopup = timeout.AddComponent<TimeoutPopup>();
        (timeoutPopup.backgroundDimmer, timeoutPopup.panel) = Popup(timeout);
        timeoutPopup.messageText = Label("TimeoutMessage", timeoutPopup.panel);
        timeoutPopup.retryButton = Btn("RetryButton", timeoutPopup.panel);
        timeoutPopup.retryButtonTransform = (RectTransform)timeoutPopup.retryButton.transform;

        var quit = Obj("QuitPopup", prefabs.transform);
        var quitPopup = quit.AddComponent<QuitPopup>();
        (quitPopup.backgroundDimmer, quitPopup.popupPanel) = Popup(quit);
        quitPopup.messageText = Label("QuitMessage", quitPopup.popupPanel);
        quitPopup.yesButton = Btn("YesButton", quitPopup.popupPanel);
        quitPopup.yesButtonTransform = (RectTransform)quitPopup.yesButton.transform;
        quitPopup.noButton = Btn("NoButton", quitPopup.popupPanel);
        quitPopup.noButtonTransform = (RectTransform)quitPopup.noButton.transform;

        // The SelectButtonManager points at its own button and label. Instantiate remaps such
        // references, so each clone gets its own parts instead of the template's.
        var betButton = Btn("BetAmountButton", prefabs.transform, "yellow");
        var select = betButton.gameObject.AddComponent<SelectButtonManager>();
        select.btn = betButton;
        select.betAmountText = Label("BetAmountText", betButton.transform);
        betAmountButtonPrefab = betButton.gameObject;

        // GS is an active root made in code. It wakes together with the rest of the scene once the
        // build returns. GAME_SERVER_URL overrides the local default address.
        var gs = new GameObject("GS");
        var source = gs.AddComponent<AudioSource>();
        var state = gs.AddComponent<GS>();
        state.URL = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://localhost:3000/";
        state.InternetAlertPopup = alert;
        state.timeoutPopupPrefab = timeout;
        state.quitPopup = quitPopup;
        // SoundManager plays through the AudioSource on the same object. The clips are named
        // placeholders, so playing one just logs its name.
        var sound = gs.AddComponent<SoundManager>();
        sound.sfxSource = source;
        sound.buttonOff = new AudioClip("buttonOff");
        sound.click = new AudioClip("click");
        sound.newRound = new AudioClip("newRound");
        sound.second = new AudioClip("second");
        sound.spinner = new AudioClip("spinner");
        sound.win = new AudioClip("win");

        // Splash's slider is handed to SplashManager as its loading bar.
        var splash = Obj("Splash", null);
        Label("Title", splash.transform, "Lucky Spin");
        splash.AddComponent<SplashManager>().loadingBar = Add<Slider>("LoadingBar", splash.transform);
    }

    // ------------------------------------------------------------------ Dash
    public static void BuildDash()
    {
        // Every Dash object hangs under this root, so the next scene load removes them all
        // together.
        var canvas = Obj("DashCanvas", null).transform;

        var dashObj = Obj("Dash", canvas);
        var dash = dashObj.AddComponent<DashManager>();
        dash.loggedIDText = Label("LoggedIDText", dashObj.transform);
        dash.coinsText = Add<TextMeshProUGUI>("CoinsText", dashObj.transform);
        dash.LuckySpinButton = Btn("LuckySpinButton", dashObj.transform);
        dash.luckySpinCheckmark = Picture("LuckySpinCheckmark", dashObj.transform, "checkmark");
        dash.LuckySpin1Button = Btn("LuckySpin1Button", dashObj.transform);
        dash.luckySpin1Checkmark = Picture("LuckySpin1Checkmark", dashObj.transform, "checkmark");
        dash.playButton = Btn("PlayButton", dashObj.transform);
        dash.logoutButton = Btn("LogoutButton", dashObj.transform);
        dash.delateAccountButton = Btn("DeleteAccountButton", dashObj.transform);

        // Login and registration share this pair of sprites. Each eye button starts on the
        // closed-eye sprite, and its image is the one the scripts swap.
        var eyeOpen = new Sprite("eye_open");
        var eyeClose = new Sprite("eye_close");

        // Both pages are created, inactive, before either manager is wired, so LoginManager's
        // Registration_Page and the DashManager fields point at the same two objects.
        var loginObj = Obj("LoginPage", canvas, false);
        var registrationObj = Obj("RegistrationPage", canvas, false);
        dash.loginPage = loginObj;
        dash.registrationPage = registrationObj;

        var login = loginObj.AddComponent<LoginManager>();
        login.dashManager = dash;
        login.accountInput = Input("AccountInput", loginObj.transform);
        login.accountErrorText = Label("AccountError", loginObj.transform);
        login.passwordInput = Input("PasswordInput", loginObj.transform);
        login.passwordErrorText = Label("PasswordError", loginObj.transform);
        login.passwordEyeButton = Btn("PasswordEyeButton", loginObj.transform, "eye_close");
        login.passwordEyeImage = login.passwordEyeButton.image;
        login.eyeOpenSprite = eyeOpen;
        login.eyeCloseSprite = eyeClose;
        login.enterButton = Btn("EnterButton", loginObj.transform);
        login.registerButton = Btn("RegisterButton", loginObj.transform);
        login.closeButton = Btn("CloseButton", loginObj.transform);
        login.Registration_Page = registrationObj;

        var reg = registrationObj.AddComponent<RegistrationManager>();
        var r = registrationObj.transform;
        reg.dashManager = dash;
        reg.mobileInput = Input("MobileInput", r);
        reg.mobileError = Label("MobileError", r);
        reg.emailInput = Input("EmailInput", r);
        reg.emailError = Label("EmailError", r);
        reg.passwordInput = Input("RegPasswordInput", r);
        reg.passwordError = Label("RegPasswordError", r);
        reg.passwordEyeButton = Btn("RegPasswordEyeButton", r, "eye_close");
        reg.passwordEyeImage = reg.passwordEyeButton.image;
        reg.confirmPasswordInput = Input("ConfirmPasswordInput", r);
        reg.confirmPasswordError = Label("ConfirmPasswordError", r);
        reg.confirmPasswordEyeButton = Btn("ConfirmPasswordEyeButton", r, "eye_close");
        reg.confirmPasswordEyeImage = reg.confirmPasswordEyeButton.image;
        reg.eyeOpenSprite = eyeOpen;
        reg.eyeCloseSprite = eyeClose;
        reg.registerButton = Btn("SignUpButton", r);
        reg.backButton = Btn("BackButton", r);

        // The loading page is added last, starting inactive, and DashManager keeps its object.
        dash.loaddingPage = LoadingPage(canvas).gameObject;
    }

    // ------------------------------------------------------------------ Play
    public static void BuildPlay()
    {
        var canvas = Obj("PlayCanvas", null).transform;
        var green = new Sprite("green");
        var yellow = new Sprite("yellow");

        // The labels are given to PlayManager directly, so the scene relies on these fields rather
        // than on names.
        var play = Obj("Play", canvas).AddComponent<PlayManager>();
        var p = play.transform;
        play.totleCoins = Label("Coins", p);
        play.winningCoinsText = Label("WinningCoins", p);
        play.timerText = Label("Timer", p);
        play.BetText = Label("BetAmount", p);

        // Everything the wheel shows or owns is parented under its object, including the ten bet
        // buttons and their stake labels.
        var wheel = Obj("Wheel", p).AddComponent<WheelManager>();
        play.wheelManager = wheel;
        wheel.wheelObject = Picture("WheelImage", wheel.transform, "wheel");
        wheel.pointer = Picture("Pointer", wheel.transform, "pointer");
        wheel.curruntCoins = Label("WheelCoins", wheel.transform);
        wheel.GreenBtn = green;
        wheel.YellowBtn = yellow;
        // The ten passes build bets 0 to 9. Index i in BetButtons, betValueButtons and
        // betAmountText always belongs to the same number.
        for (int i = 0; i <= 9; i++)
        {
            // Each click lambda captures its own copy of i. Capturing i itself would make every
            // button see 10, its value after the loop.
            int number = i;
            var button = Btn("Bet" + i, wheel.transform, () => wheel.SelectBETNum(number));
            // The default "button" sprite from Btn is replaced by the shared yellow sprite
            // instance that WheelManager also holds.
            button.image.sprite = yellow;
            wheel.BetButtons.Add(button);
            play.betValueButtons.Add(button);
            wheel.betAmountText.Add(Label("Stake" + i, wheel.transform, "0"));
        }
        wheel.totleBetAmountText = Label("TotalBet", wheel.transform, "0");
        // Ten win-history labels, LastWin0 to LastWin9, in order.
        for (int i = 0; i < 10; i++) play.lastWinRounds.Add(Label("LastWin" + i, p));

        play.selectBetButton = Btn("SelectBetButton", p);
        play.betOkButton = Btn("OkButton", p);
        // PreviousBidButton starts inactive, unlike the other buttons in the row.
        play.previousBidButton = Btn("PreviousBidButton", p, "button", false);
        play.cancelBetButton = Btn("CancelButton", p);
        play.takeButton = Btn("TakeButton", p);
        play.exitButton = Btn("ExitButton", p);

        // The picker starts hidden. It is given the bet amounts, both managers and the two colour
        // sprites.
        var picker = Obj("BetPicker", canvas, false);
        var select = picker.AddComponent<SelectBetManager>();
        play.SelectBetUI = select;
        select.betAmount = BetAmounts;
        select.wheelManager = wheel;
        select.playManager = play;
        select.greenBtn = green;
        select.yellowBtn = yellow;
        // This is the persistent template's own Button from Splash, not a copy.
        select.selectBetButton = betAmountButtonPrefab.GetComponent<Button>();
        select.betLabel = Label("BetPickerLabel", picker.transform);
        select.errorText = Label("BetPickerError", picker.transform);
        select.buttonParent = Obj("BetAmountButtons", picker.transform).transform;
        // These method groups bind to this picker instance, so the three buttons act on this
        // SelectBetManager only.
        Btn("DecreaseButton", picker.transform, select.DecreaseBet);
        Btn("IncreaseButton", picker.transform, select.IncreaseBet);
        Btn("BetPickerOkButton", picker.transform, select.OK);

        // PlayManager gets its own loading page, separate from the Dash one.
        play.loaddingPage = LoadingPage(canvas).gameObject;
        // The socket object is active, and its manager holds a back reference to PlayManager.
        play.socketManager = Obj("Socket", canvas).AddComponent<SocketManager>();
        play.socketManager.playManager = play;
    }

    // ------------------------------------------------------------------ TextMesh Pro's sample
    public static void BuildDropdownSample()
    {
        var root = Obj("DropdownSample", null);
        var sample = root.AddComponent<DropdownSample>();
        // SetPrivate sees only non-public fields, so these names have to match DropdownSample's
        // non-public fields exactly.
        SetPrivate(sample, "text", Add<TextMeshProUGUI>("SelectedText", root.transform));
        SetPrivate(sample, "dropdownWithoutPlaceholder", Add<TMP_Dropdown>("Dropdown", root.transform));
        var withPlaceholder = Add<TMP_Dropdown>("DropdownWithPlaceholder", root.transform);
        // This dropdown starts at -1, unlike the other one, which keeps its default.
        withPlaceholder.value = -1;
        SetPrivate(sample, "dropdownWithPlaceholder", withPlaceholder);
        Btn("SubmitButton", root.transform, sample.OnButtonClick);
    }
}
