/*
 * Tests for the play screen drive the game through scripted commands, such as clicks, key presses
 * and waits, and then check on-screen text, button sprites, the wheel manager's bet list and
 * logged lines. Most tests log in, enter play, and wait for "New Round" before betting, because
 * bets only count while a round is open. A few write PlayerPrefs "CurrentBetAmount" before
 * clicking PlayButton, so the screen opens with that stake. The test server from the base class
 * can be stopped and restarted to exercise reconnection.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 11-20: bets, rounds, wheel, winnings, previous bid, exit, reconnect.</summary>
public class PlayScreenTests : GameTest
{
    public PlayScreenTests(Server server) : base(server) { }

    /// <summary>
    /// Read through the PlayManager singleton on every access, so it always follows the current
    /// play instance.
    /// </summary>
    static WheelManager Wheel => PlayManager.instance.wheelManager;

    /// <summary>
    /// Tests use the sprite name to tell selected ("green") from unselected ("yellow") number
    /// buttons.
    /// </summary>
    static string Sprite(string button) => Get<Button>(button).image.sprite.name;

    [Fact]
    public void EnterPlay_LoadingUntilBalancesArrive_ThenTheSocketWelcomes()
    {
        LogIn();
        Run("click PlayButton");
        // The loading page must already show shortly after the click, before the welcome message
        // arrives.
        Assert.True(Until(() => Obj("LoadingPage").activeSelf, 1));
        WaitFor("Welcome message received");
        Assert.True(Until(() => !Obj("LoadingPage").activeSelf));
        Assert.Equal("1000", Text("Coins"));
        Assert.Equal("0", Text("WinningCoins"));
        Assert.Equal(1, Count("Connected to Socket.IO server"));
    }

    [Fact]
    public void BetAmount_TapIncreaseDecreaseAndOk()
    {
        Play();
        Run("click SelectBetButton", "wait 0.1");
        // Expects one active cloned button for each entry in Scenes.BetAmounts.
        Assert.Equal(Scenes.BetAmounts.Length, Engine.Objects.Count(o => o.name == "BetAmountButton(Clone)" && o.activeInHierarchy));
        Run("click 50");
        // After choosing 50, the second child of the amount row is the highlighted one.
        Assert.Equal("green", Obj("BetAmountButtons").transform.Children.Select(c => c.gameObject.GetComponent<Image>().sprite.name).ElementAt(1));
        Assert.Equal("50", Text("BetPickerLabel"));
        // Two steps up and one step down leave the label one step above 50, which must read 100.
        Run("click IncreaseButton", "click IncreaseButton", "click DecreaseButton");
        Assert.Equal("100", Text("BetPickerLabel"));
        Run("click BetPickerOkButton");
        Assert.Equal("100", Text("BetAmount"));
        Assert.False(Obj("BetPicker").activeSelf);
        Assert.Equal(100, PlayerPrefs.GetInt("CurrentBetAmount"));
    }

    /// <summary>Below the minimum, between two amounts, and at either end.</summary>
    [Theory]
    [InlineData(1, "IncreaseButton", "10")]
    [InlineData(30, "IncreaseButton", "1000")]
    [InlineData(30, "DecreaseButton", "30")]
    [InlineData(1000, "IncreaseButton", "1000")]
    [InlineData(10, "DecreaseButton", "10")]
    public void BetAmount_StepRules(int start, string button, string result)
    {
        LogIn();
        // Written before entering play so the picker starts from this value. Cases: 1 is below the
        // minimum and steps up to 10; 30 is not an offered amount, so it rises to 1000 but cannot
        // step down; 1000 and 10 stay clamped at the ends.
        PlayerPrefs.SetInt("CurrentBetAmount", start);
        Run("click PlayButton", "wait 0.2", "click SelectBetButton", "click " + button);
        Assert.Equal(result, Text("BetPickerLabel"));
    }

    [Fact]
    public void BetOnNumbers_ButtonAndKeypadAddTheChip_KeypadIgnoredWhenClosed()
    {
        var play = Play();
        WaitFor("New Round");
        // The button and Keypad3 each add one chip to 3, giving stake 2; Keypad5 gives stake 1 and
        // the total is 2 + 1 = 3.
        Run("click Bet3", "key Keypad3", "key Keypad5");
        Assert.Equal("2", Text("Stake3"));
        Assert.Equal("1", Text("Stake5"));
        Assert.Equal("3", Text("TotalBet"));
        Assert.Equal("green", Sprite("Bet3"));
        Assert.Equal(new[] { (3, 2), (5, 1) }, Wheel.betDatas.Select(b => (b.bidNumber, b.amount)));
        // Once the bidding window closes, the keypad must no longer add stakes, so Stake7 stays 0.
        Assert.True(Until(() => !play.isCanBet));
        Run("key Keypad7");
        Assert.Equal("0", Text("Stake7"));
    }

    [Fact]
    public void Cancel_ClearsSelectionStakesAndColours()
    {
        Play();
        WaitFor("New Round");
        Run("click Bet1", "click Bet8");
        Assert.Equal(2, Wheel.betDatas.Count);
        Run("click CancelButton");
        Assert.Empty(Wheel.betDatas);
        Assert.Equal("0", Text("Stake1"));
        Assert.Equal("0", Text("TotalBet"));
        Assert.Equal("yellow", Sprite("Bet8"));
    }

    [Fact]
    public void PlaceBet_EmptyToasts_ThenTheServersMessageLocksTheBet()
    {
        Play();
        WaitFor("New Round");
        // With nothing selected, OK only shows a toast and sends no bid.
        Run("click OkButton");
        Assert.Contains("Toast: Please select at least one bet!", Screen);
        Run("click Bet6", "click OkButton");
        // An accepted bid of 1 takes the balance from 1000 to 999, disables the chosen number and
        // clears the local selection.
        Assert.True(Until(() => Text("Coins") == "999"), Screen);
        Assert.Contains("Toast: Bid placed successfully", Screen);
        Assert.Equal("Bid placed successfully", Text("BetPickerError"));
        Assert.False(Get<Button>("Bet6").interactable);
        Assert.Empty(Wheel.betDatas);
    }

    [Fact]
    public void PlaceBet_ARefusedBidKeepsTheSelection()
    {
        LogIn();
        // A stake of 1000 tapped twice on 2 makes 2000, more than the 1000 coins, so the server
        // refuses it and the selection and balance stay unchanged.
        PlayerPrefs.SetInt("CurrentBetAmount", 1000);
        Run("click PlayButton");
        WaitFor("New Round");
        Run("click Bet2", "click Bet2", "click OkButton");
        WaitFor("Insufficient coins");
        Assert.Equal(2000, Wheel.betDatas.Single().amount);
        Assert.Equal("green", Sprite("Bet2"));
        Assert.Equal("1000", Text("Coins"));
    }

    [Fact]
    public void Rounds_TimerClosingAutosubmitWheelAndNewRound_InTheSecondVariant()
    {
        var play = Play("LuckySpin1Button");
        WaitFor("New Round");
        WaitFor("Sound: second");
        Assert.NotEqual("", Text("Timer"));
        Run("click Bet2");
        // A selected but unsent bet goes out automatically when betting closes.
        WaitFor("Phase: autosubmit");
        Assert.False(play.isCanBet);
        WaitFor("BID SUCCESS");
        Assert.False(Get<Button>("Bet5").interactable);
        WaitFor("Wheel Result = " + Server.WinningNumber);
        // Checks the wheel's resting z angle to one decimal place.
        Assert.Equal(162f, Obj("WheelImage").transform.localEulerAngles.z, 1);
        Assert.True(play.isCanBet);
        Assert.True(Get<Button>("Bet5").interactable);
        Assert.Equal(Server.WinningNumber.ToString(), Text("LastWin0"));
        Assert.Equal("yellow", Sprite("Bet2"));
    }

    [Fact]
    public void WinAndTake_WinningBalanceAndSound_ThenTakeClaims()
    {
        LogIn();
        // A stake of 10 on the winning number yields 90 winnings; taking them gives 1000 − 10 + 90
        // = 1080 coins.
        PlayerPrefs.SetInt("CurrentBetAmount", 10);
        Run("click PlayButton");
        WaitFor("New Round");
        Run("click Bet" + Server.WinningNumber, "click OkButton");
        WaitFor("You Won!");
        Assert.True(Until(() => Text("WinningCoins") == "90"), Screen);
        Assert.Equal(1, Count("Sound: win"));
        Run("click TakeButton");
        Assert.True(Until(() => Text("Coins") == "1080"), Screen);
        Run("key Space");
        WaitFor("CLAIM SUCCESS");
    }

    [Fact]
    public void PreviousBid_ShownAfterARoundWithABid_ReplaysThoseNumbers()
    {
        var play = Play();
        WaitFor("New Round");
        Run("click Bet7", "click OkButton");
        // After a round with a bid, the previous-bid button replaces OK.
        WaitFor("IsCheckLastBid: True");
        Assert.True(Obj("PreviousBidButton").activeSelf);
        Assert.False(Obj("OkButton").activeSelf);
        Run("click PreviousBidButton");
        Assert.True(Until(() => Text("Stake7") == "1"), Screen);
        Assert.Equal("green", Sprite("Bet7"));
        // The same answer again (as after a reconnect) does not add the bid twice
        play.socketManager.GetUserLastBid();
        WaitFor("Last Bid Response Parsed");
        // Single fails if the repeated answer duplicated number 7.
        Assert.Equal(7, Wheel.betDatas.Single().bidNumber);
        Run("click OkButton");
        WaitFor("BID SUCCESS");
    }

    [Fact]
    public void Exit_ConfirmLoadsDashAndClosesTheSocket()
    {
        Play();
        Run("click ExitButton", "wait 1");
        Assert.Contains("QuitMessage: Are you sure you want to exit the game?", Screen);
        Run("click YesButton", "wait 0.5");
        // Leaving the scene must close the socket exactly once, and the dashboard then shows the
        // logged-in email.
        Assert.Equal(1, Count("OnDestroy → Closing socket"));
        Assert.True(Until(() => Text("LoggedIDText") == GS.instance.loginData.email), Screen);
    }

    [Fact]
    public void Reconnect_LoadingWhileTheServerIsDown_ThenDataFetchedAgain()
    {
        var play = Play();
        server.Stop();
        // Stopping the server is logged as one disconnect and brings back the loading page.
        Assert.True(Until(() => Count("Disconnected from Socket.IO server") == 1));
        Assert.True(Until(() => Obj("LoadingPage").activeSelf, 2));
        // SocketIOClient reports a reconnection only after a failed attempt, so stay down past the first one
        Run("wait 2");
        server.Start();
        WaitFor("Data refreshed after reconnect", 20);
        Assert.False(Obj("LoadingPage").activeSelf);
        // After reconnecting, the last bid and the current phase are each fetched exactly once.
        Assert.True(Until(() => Count("userLastBidResponse JSON") == 1));
        Assert.True(Until(() => Count("Current Phase") == 1));
        // The phase name is the text after "→ " in the latest phase line, and betting must be open
        // exactly when it is "bidding".
        string phase = Engine.Log.Last(l => l.Contains("Current Phase")).Split("→ ")[1];
        Assert.Equal(phase == "bidding", play.isCanBet);
        // A manual disconnect holds: nothing connects again
        int connected = Count("Connected to Socket.IO server");
        // After a disconnect requested by the client, three seconds pass with no new connection
        // logged.
        play.socketManager.Disconnect();
        Run("wait 3");
        Assert.Equal(connected, Count("Connected to Socket.IO server"));
    }
}
