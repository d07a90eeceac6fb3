/*
 * Keeps a Socket.IO connection to the game server and turns its events into changes on the play
 * screen. Start builds the socket with a login token, registers one handler per event (each name
 * is eventStartPoint plus a suffix), and only then connects. Handlers parse the first payload
 * value into the data classes below and enqueue a closure instead of touching Unity objects.
 * Update runs those closures on the main thread, where PlayManager, its wheelManager and
 * SoundManager change. A disconnect shows the loading page; welcome or a reconnect hides it, and a
 * reconnect also re-requests the winners list and the user's last bids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SocketIOClient;
using SocketIOClient.Newtonsoft.Json;
using System.Collections.Concurrent;

/// <summary>
/// Payload of the timerUpdate event; its timeLeft drives the on-screen countdown.
/// </summary>
[Serializable]
public class TimerData
{
    public int roundNumber;
    public string phase;
    public int timeLeft;
    public string status;
    public string winningNumber;
}

/// <summary>
/// Payload of phaseChange; phase is compared against fixed strings to decide whether betting
/// closes.
/// </summary>
[Serializable]
public class PhaseChangeData
{
    public int roundNumber;
    public string phase;
    public int duration;
}

/// <summary>
/// Payload of the playSpin event; winningNumber is an int here and is handed straight to the wheel.
/// </summary>
[Serializable]
public class WinnerPreviewData
{
    public int roundNumber;
    public int winningNumber;
    public string phase;
    public int timeLeft;
    public string timestamp;
}

/// <summary>
/// Payload of roundResult, which is only logged; winningNumber is read as a string here.
/// </summary>
[Serializable]
public class RoundResultData
{
    public int roundNumber;
    public string winningNumber;
    public string winningColor;
    public int multiplier;
}

/// <summary>
/// Payload of newRound; lastTenWinners is written to the last-win labels by position, and
/// isCheckLastBid decides whether the previous-bid button appears.
/// </summary>
[Serializable]
public class NewRoundData
{
    public int roundNumber;
    public string phase;
    public int duration;
    public int[] lastTenWinners;
    public bool isCheckLastBid;
}

[System.Serializable]
public class LastTenWinnersData
{
    public int[] lastTenWinners;
    public string fetchedAt;
    public string currentPhase;
    public int count;
}

/// <summary>
/// Wrapper of the lastTenWinners reply: the useful fields sit under data, where currentPhase sets
/// whether betting is open.
/// </summary>
[System.Serializable]
public class LastTenWinnersResponse
{
    public bool success;
    public LastTenWinnersData data;
    public string timestamp;
}
/// <summary>
/// One stored bid; bidNumber doubles as an index into the bet buttons and the amount labels.
/// </summary>
[System.Serializable]
public class BidEntry
{
    public int bidNumber;
    public int amount;
}

[System.Serializable]
public class UserLastBidData_New
{
    public List<BidEntry> bids;
    public bool hasLastBid;
}

/// <summary>
/// Reply to getUserLastBid; each entry in data.bids is restored as a placed bet.
/// </summary>
[System.Serializable]
public class UserLastBidResponse_New
{
    public bool success;
    public string message;
    public UserLastBidData_New data;
}

/// <summary>
/// Payload of balanceUpdate; the handler reads data.type and the coin fields, and a type of
/// round_won starts the win flow.
/// </summary>
[Serializable]
public class BalanceUpdateData
{
    public bool success;
    public string message;
    public BalanceData data;
    public string timestamp;
}

[Serializable]
public class BalanceData
{
    public long coins;
    public long pendingWinningCoins;
    public long totalBalance;

    public long rewardAmount;
    public int roundWinningNumber;
    public bool isManualWinner;

    public string type;
    public long winningAmount;
    public long winningEntries;
}




public class SocketManager : MonoBehaviour
{
    /// <summary>
    /// Null until Start builds it, and set back to null once OnDestroy or OnApplicationQuit
    /// disposes it, which is why the public methods test it first.
    /// </summary>
    private SocketIOUnity socket;

    /// <summary>
    /// Bridge from socket callbacks to the main thread: callbacks enqueue closures, and Update
    /// dequeues them in the same first-in, first-out order.
    /// </summary>
    private readonly ConcurrentQueue<Action> mainThreadActions = new ConcurrentQueue<Action>();

    public PlayManager playManager;

    /// <summary>
    /// Inspector-visible copies of payloads; the playSpin handler stores its data in
    /// debugWinnerPreview, and newRound copies its winners list into debugNewRound.
    /// </summary>
    [Header("DEBUG DATA (See in Inspector)")]

    [SerializeField] private TimerData debugTimerData;
    [SerializeField] private PhaseChangeData debugPhaseData;
    [SerializeField] private WinnerPreviewData debugWinnerPreview;
    [SerializeField] private RoundResultData debugRoundResult;
    [SerializeField] private NewRoundData debugNewRound;

    /// <summary>
    /// Declared async void so Unity can call it. A failure of the first connection is caught and
    /// logged rather than thrown into Unity.
    /// </summary>
    async void Start()
    {

        Uri uri = new Uri(GS.instance.URL);

        // WebSocket transport only, with automatic reconnection up to 9999 attempts spaced 2000 ms
        // apart, and the login token sent in the handshake auth object.
        socket = new SocketIOUnity(uri,
            new SocketIOOptions
            {
                Transport = SocketIOClient.Transport.TransportProtocol.WebSocket,

                Reconnection = true,              
                ReconnectionAttempts = 9999,       
                ReconnectionDelay = 2000,

                Auth = new System.Collections.Generic.Dictionary<string, object>
                {
                { "token", GS.instance.loginData.token }
                }
            },
            SocketIOUnity.UnityThreadScope.Update);




        // Newtonsoft maps payload JSON onto the data classes by field name, which every
        // GetValue<T> call below depends on.
        socket.JsonSerializer = new NewtonsoftJsonSerializer();


        socket.OnConnected += (sender, e) =>
        {
            Debug.Log("🟢 Connected to Socket.IO server!");
        };

        socket.OnDisconnected += (sender, e) =>
        {
            Debug.Log("🔴 Disconnected from Socket.IO server: " + e);

            // The loading page covers the game until welcome or OnReconnected hides it.
            // SocketIOClient reconnects by itself after a lost transport; a second ConnectAsync
            // would race it, so only a session the server ended is connected again here.
            mainThreadActions.Enqueue(() =>
            {
                playManager.loaddingPage.SetActive(true);

                Debug.Log("📡 Attempting auto reconnect...");
                // e is the reason string; the comparison picks out the server-initiated disconnect
                // from other reasons.
                if (e == DisconnectReason.IOServerDisconnect)
                    socket.ConnectAsync();
            });
        };


        // attempt is the number of the reconnect attempt that succeeded. The refresh requests go
        // out from the main thread. Their replies come back through the lastTenWinners and
        // userLastBidResponse handlers registered below, which restore the betting state, the
        // winner labels and the placed bids.
        socket.OnReconnected += (sender, attempt) =>
        {
            Debug.Log($"🟢 Reconnected to Socket.IO server! Attempt → {attempt}");

            mainThreadActions.Enqueue(() =>
            {              

                if (playManager != null)
                {
                    playManager.loaddingPage.SetActive(false);
                }

                string getLastTenEvent = $"{GS.instance.eventStartPoint}lastTenWinners";
                socket.Emit(getLastTenEvent);

                string getUserLastBid = $"{GS.instance.eventStartPoint}getUserLastBid";
                socket.Emit(getUserLastBid);

                Debug.Log("♻ Data refreshed after reconnect");
            });
        };

        socket.OnError += (sender, e) =>
        {
            Debug.LogError("❌ Socket.IO Error: " + e);
        };

        string welcomeEvent = $"{GS.instance.eventStartPoint}welcome";

        // The payload is only logged. The one effect is hiding the loading page if it is showing.
        socket.On(welcomeEvent, response =>
        {
            string jsonString = response.GetValue(0).ToString();
            Debug.Log("🎉 welcome: " + jsonString);

            mainThreadActions.Enqueue(() =>
            {
                Debug.Log("🟢 Welcome message received in main thread");

                if (playManager.loaddingPage.activeSelf)
                {
                    playManager.loaddingPage.SetActive(false);
                }
            });
        });


        string timerUpdateEvent = $"{GS.instance.eventStartPoint}timerUpdate";
        // Each message sets the timer from timeLeft and plays the tick sound.
        socket.On(timerUpdateEvent, (response) =>
        {
            string jsonString = response.GetValue(0).ToString();

            try
            {
                // Parsing happens before anything is queued and inside try, so a malformed payload
                // is logged and no closure is enqueued.
                var data = response.GetValue<TimerData>(0);

                mainThreadActions.Enqueue(() =>
                {
                    playManager.UpdateServerTimer(data.timeLeft);
                    SoundManager.instance.PlaySecond();
                    Debug.Log($"⏱Phase Changed: Round {data.roundNumber}, Phase: {data.phase}, Duration: {data.phase}");
                });

            }
            catch (Exception e)
            {
                Debug.LogError("❌ TimerUpdate Parse Error: " + e.Message);
            }
        });

        string winnerPreviewEvent = $"{GS.instance.eventStartPoint}playSpin";
        // playSpin carries the winning number. It is stored on wheelManager before Spin is called,
        // and the spinner sound starts in the same step.
        socket.On(winnerPreviewEvent, response =>
        {
            string jsonString = response.GetValue(0).ToString();
            Debug.Log("🎯 winnerPreview JSON → " + jsonString);

            try
            {
                var data = response.GetValue<WinnerPreviewData>(0);

                debugWinnerPreview = data;

                mainThreadActions.Enqueue(() =>
                {
                    Debug.Log($"🎯 WinnerPreview: Round {data.roundNumber}, Winning Number: {data.winningNumber}");

                    SoundManager.instance.PlaySpinner();

                    playManager.wheelManager.wheelResulVal = data.winningNumber;

                    playManager.wheelManager.Spin();
                });
            }
            catch (Exception e)
            {
                Debug.LogError("❌ WinnerPreview Parse Error: " + e.Message);
            }
        });



        string roundResultEvent = $"{GS.instance.eventStartPoint}roundResult";
        // Only logged; this handler changes no game state.
        socket.On(roundResultEvent, response =>
        {
            string jsonString = response.GetValue(0).ToString();
            Debug.Log("🏆 roundResult JSON → " + jsonString);

            try
            {
                var data = response.GetValue<RoundResultData>(0);

                mainThreadActions.Enqueue(() =>
                {
                    Debug.Log($"🏆 Round Result: Round {data.roundNumber}, Winning Number: {data.winningNumber}, Color: {data.winningColor}, Multiplier: {data.multiplier}");
                });
            }
            catch (Exception e)
            {
                Debug.LogError("❌ RoundResult Parse Error: " + e.Message);
            }
        });



        string newRoundEvent = $"{GS.instance.eventStartPoint}newRound";
        // Reopens betting for a new round: bet buttons are enabled, isCanBet is set, wheel button
        // colours are reset, and the winner labels are refreshed.
        socket.On(newRoundEvent, response =>
        {
            string jsonString = response.GetValue(0).ToString();
            Debug.Log("🔄 newRound JSON → " + jsonString);

            try
            {
                var data = response.GetValue<NewRoundData>(0);

                mainThreadActions.Enqueue(() =>
                {
                    Debug.Log($"🔄 New Round: Round {data.roundNumber}, Phase: {data.phase}, Duration: {data.duration}, IsCheckLastBid: {data.isCheckLastBid}");
                    SoundManager.instance.PlayNewRound();

                    playManager.ManageBetButtons(true);

                    playManager.isCanBet = true;

                    playManager.wheelManager.ResetAllButtonColor();

                    debugNewRound.lastTenWinners = data.lastTenWinners;

                    // The previous-bid button replaces the OK button only when the server reports
                    // a last bid; phaseChange swaps them back when betting closes.
                    if (data.isCheckLastBid)
                    {
                        playManager.previousBidButton.gameObject.SetActive(true);
                        playManager.betOkButton.gameObject.SetActive(false);
                    }

                    foreach (var item in data.lastTenWinners)
                    {
                        Debug.Log("Winner: " + item);
                    }

                    // 🔹 Update Last Win Rounds (Main Thread)
                    for (int i = 0; i < data.lastTenWinners.Length; i++)
                    {
                        // Label i gets the i-th winner; for example, lastTenWinners [5, 12] writes
                        // 5 to label 0 and 12 to label 1.
                        playManager.lastWinRounds[i].text = data.lastTenWinners[i].ToString();
                    }
                });
            }
            catch (Exception e)
            {
                Debug.LogError("❌ NewRound Parse Error: " + e.Message);
            }
        });



        string lastTenWinnersEvent = $"{GS.instance.eventStartPoint}lastTenWinners";
        // Reply to the lastTenWinners request sent after a reconnect; it brings the client up to
        // the server's current phase as well as the winners list.
        socket.On(lastTenWinnersEvent, response =>
        {
            string jsonString = response.GetValue(0).ToString();
            Debug.Log("📥 lastTenWinners JSON → " + jsonString);

            try
            {
                var res = response.GetValue<LastTenWinnersResponse>(0);

                mainThreadActions.Enqueue(() =>
                {
                    if (playManager == null)
                    {
                        Debug.LogError("❌ playManager is NULL");
                        return;
                    }

                    var winners = res.data.lastTenWinners;

                    Debug.Log("🟢 Current Phase → " + res.data.currentPhase);

                    // Four phases close betting and bidding opens it; any other phase string
                    // leaves isCanBet and the buttons as they were.
                    if (res.data.currentPhase == "calculating" || res.data.currentPhase == "playSpin" || res.data.currentPhase == "hold" || res.data.currentPhase == "autosubmit")
                    {
                        playManager.isCanBet = false;
                        playManager.ManageBetButtons(false);
                    }
                    else if(res.data.currentPhase == "bidding")
                    {
                        playManager.isCanBet = true;
                        playManager.ManageBetButtons(true);
                    }


                    for (int i = 0; i < winners.Length; i++)
                    {
                        // Stops at the label count; for example, ten winners with eight labels
                        // fill only the first eight.
                        if (i >= playManager.lastWinRounds.Count)
                            break;

                        playManager.lastWinRounds[i].text = winners[i].ToString();
                    }

                });
            }
            catch (Exception e)
            {
                Debug.LogError("❌ lastTenWinners Parse Error → " + e.Message);
            }
        });



        string phaseChangeEvent =$"{GS.instance.eventStartPoint}phaseChange";
        // Only the four closing phases act here; reopening betting is left to newRound.
        socket.On(phaseChangeEvent, response =>
        {
            string jsonString = response.GetValue(0).ToString();
            Debug.Log("🔄 phaseChange JSON → " + jsonString);

            try
            {
                var data = response.GetValue<PhaseChangeData>(0);

                mainThreadActions.Enqueue(() =>
                {
                    Debug.Log($"🔄 Phase Changed: Round {data.roundNumber}, Phase: {data.phase}, Duration: {data.duration}");

                    if (data.phase == "calculating" || data.phase == "playSpin" || data.phase == "hold" || data.phase == "autosubmit")
                    {
                        playManager.isCanBet = false;

                        playManager.previousBidButton.gameObject.SetActive(false);
                        playManager.betOkButton.gameObject.SetActive(true);

                        // On autosubmit the pending bids are sent through CallPlaceBid before the
                        // bet buttons are disabled.
                        if (data.phase == "autosubmit")
                        {
                            SoundManager.instance.PlayButtonOff();

                            playManager.CallPlaceBid();
                        }

                        playManager.ManageBetButtons(false);
                       
                    }
                   
                });
            }
            catch (Exception e)
            {
                Debug.LogError("❌ PhaseChange Parse Error: " + e.Message);
            }
        });



        string balanceUpdateEvent = $"{GS.instance.eventStartPoint}balanceUpdate";
        // Every update is logged, but only type round_won acts: it asks PlayManager to fetch the
        // winning balance and plays the win sound.
        socket.On(balanceUpdateEvent, response =>
        {
            string jsonString = response.GetValue(0).ToString();
            Debug.Log("💰 balanceUpdate JSON → " + jsonString);

            try
            {
                var balanceUpdate = response.GetValue<BalanceUpdateData>(0);

                mainThreadActions.Enqueue(() =>
                {
                    Debug.Log($"💰 Balance Updated → Coins: {balanceUpdate.data.coins}, Total: {balanceUpdate.data.totalBalance}");



                    if (balanceUpdate.data.type == "round_won")
                    {
                        Debug.Log("🎉 You Won! Reward: " + balanceUpdate.data.rewardAmount);

                        playManager.CallWinningBalanceAPI();

                        SoundManager.instance.PlayWin();
                    }
                });
            }
            catch (Exception e)
            {
                Debug.LogError("❌ balanceUpdate Parse Error: " + e.Message);
            }
        });




        string userLastBidEvent = $"{GS.instance.eventStartPoint}userLastBidResponse";
        // Restores the user's previous bids. Each entry colours its number's button green, shows
        // the amount on the wheel label and is stored in betDatas.
        socket.On(userLastBidEvent, response =>
        {
            string jsonString = response.GetValue(0).ToString();
            Debug.Log("📥 userLastBidResponse JSON → " + jsonString);

            try
            {
                var res = response.GetValue<UserLastBidResponse_New>(0);

                mainThreadActions.Enqueue(() =>
                {
                    Debug.Log("🔥 Last Bid Response Parsed");

                    var bids = res.data.bids;

                    Debug.Log("➡ Bid Entries:");
                    foreach (var b in bids)
                    {
                        Debug.Log("Number: " + b.bidNumber + " | Amount: " + b.amount);

                        // bidNumber is used directly as the index into both betValueButtons and
                        // betAmountText.
                        playManager.betValueButtons[b.bidNumber].image.sprite = playManager.wheelManager.GreenBtn;

                        playManager.wheelManager.betAmountText[b.bidNumber].text = b.amount.ToString();

                        BetData newBet = new BetData();
                        newBet.bidNumber = b.bidNumber;
                        newBet.amount = b.amount;

                        // Replaces any entry for the same number, so a repeated response does not
                        // add the same bids again.
                        playManager.wheelManager.betDatas.RemoveAll(x => x.bidNumber == b.bidNumber);
                        playManager.wheelManager.betDatas.Add(newBet);
                    }

                });
            }
            catch (Exception e)
            {
                Debug.LogError("❌ userLastBidResponse Parse Error → " + e.Message);
            }
        });







        // Connects only after every handler is registered, so the handlers are in place before any
        // event can arrive.
        try
        {
            await socket.ConnectAsync();
        }
        catch (Exception e)
        {
            Debug.LogError("❌ Connection failed: " + e.Message);
        }
    }
    /// <summary>
    /// Requests the user's last bids; the answer arrives as userLastBidResponse and is handled
    /// above. Does nothing before Start builds the socket or after it is disposed.
    /// </summary>
    public void GetUserLastBid()
    {
        if (socket == null)
        {
            Debug.LogError("❌ Socket is NULL!");
            return;
        }

        Debug.Log("📤 Sending getUserLastBid...");
        string getUserLastBid =$"{GS.instance.eventStartPoint}getUserLastBid";
        socket.Emit(getUserLastBid);
    }

    /// <summary>
    /// Only logs each number; it changes no bet state.
    /// </summary>
    public void SetPreviousBids(int[] numbers)
    {
        foreach (var n in numbers)
        {
            Debug.Log("🔵 Previous Bid Number = " + n);
        }
    }

    /// <summary>
    /// Runs every queued closure each frame, in arrival order; a closure queued while the loop is
    /// draining also runs in the same frame.
    /// </summary>
    void Update()
    {
        while (mainThreadActions.TryDequeue(out Action action))
            action?.Invoke();
    }

    /// <summary>
    /// Disconnects only a connected socket. Errors are logged here, since an async void method
    /// cannot pass them to its caller.
    /// </summary>
    public async void Disconnect()
    {
        try
        {
            if (socket != null && socket.Connected)
            {
                await socket.DisconnectAsync();
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("⚠️ Manual disconnect error: " + e.Message);
        }
    }

    /// <summary>
    /// Connects only when the socket exists and is not connected, so it does nothing before Start
    /// or after disposal.
    /// </summary>
    public async void Connect()
    {
        try
        {
            if (socket != null && !socket.Connected)
            {
                await socket.ConnectAsync();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("❌ Manual connection failed: " + e.Message);
        }
    }




    /// <summary>
    /// Disconnects if the socket is still connected, then disposes it and clears the field, so the
    /// public methods see null afterwards.
    /// </summary>
    private async void OnDestroy()
    {
        try
        {
            if (socket != null)
            {
                Debug.Log("🔴 OnDestroy → Closing socket");

                if (socket.Connected)
                {
                    await socket.DisconnectAsync();
                }

                socket.Dispose();
                socket = null;
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("⚠️ Socket close error (OnDestroy): " + e.Message);
        }
    }

    /// <summary>
    /// Same shutdown as OnDestroy, run when the application quits.
    /// </summary>
    private async void OnApplicationQuit()
    {
        try
        {
            if (socket != null)
            {
                if (socket.Connected)
                {
                    Debug.Log("🔴 OnApplicationQuit → Closing socket");
                    await socket.DisconnectAsync();
                }

                socket.Dispose();
                socket = null;
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("⚠️ Socket close error (OnApplicationQuit): " + e.Message);
        }
    }
}
