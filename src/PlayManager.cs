/*
 * Drives the betting screen of a wheel game: it wires the screen's buttons and keypad keys, sends
 * the selected bets to the server, lets the player claim pending winnings, and refreshes the coin
 * and winning-balance labels from REST calls. Bets are collected in wheelManager.betDatas and
 * posted as one JSON batch, and a successful post clears that list, locks the bet controls and
 * refreshes the profile. Each request runs as a coroutine that first checks connectivity and then
 * sends the bearer token. The profile and winning-balance calls end by re-enabling the take button
 * and hiding the loading page. Round timing, results and previous bids reach this class from
 * outside through its public methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PlayManager : MonoBehaviour
{
    /// <summary>
    /// Awake sets this to the most recently awakened PlayManager, so other scripts can reach the
    /// screen without holding a reference.
    /// </summary>
    public static PlayManager instance;

    public Text timerText;
    public Text totleCoins;
    public Text winningCoinsText;
    
    internal int currentTimer;
    internal bool isTimerRunning;
    public int timerStartValue = 5;
    internal bool isWheelSpinning = false;
    /// <summary>
    /// Update reads this to decide whether keypad digits select bet numbers, and a successful bid
    /// post sets it back to false.
    /// </summary>
    public bool isCanBet = false;
    public WheelManager wheelManager;
    public List<Button> betValueButtons = new List<Button>();
    public List<Text> lastWinRounds = new List<Text>();
    public SelectBetManager SelectBetUI;
    public Text BetText;

    public bool isBet = false;

    [Header("Buttons")]
    public Button takeButton;
    public Button betOkButton;
    public Button selectBetButton;
    public Button cancelBetButton;
    public Button previousBidButton;
    public Button exitButton;

    public GameObject loaddingPage;
    
    public SocketManager socketManager;   // assign in inspector

    void Awake()
    {
        instance = this;
    }
    
    void Start()
    {
       // The loading page stays up and the take button stays disabled until either startup request
       // (profile or winning balance) finishes, because both of them hide the page and enable the
       // button.
       loaddingPage.SetActive(true);
        takeButton.interactable = false;
        takeButton.onClick.AddListener(OnTakeClicked);

        betOkButton.onClick.AddListener(BetOk);
        selectBetButton.onClick.AddListener(SelectBet);
        cancelBetButton.onClick.AddListener(CancelBet);
        previousBidButton.onClick.AddListener(CheckPreviousBid);
        exitButton.onClick.AddListener(OnExitClicked);

        // Shows the stored bet amount, defaulting to 1 when nothing has been saved under that key.
        BetText.text = PlayerPrefs.GetInt("CurrentBetAmount", 1).ToString();
        StartCoroutine(GetProfileAPI(GS.instance.loginData.token));
        CallWinningBalanceAPI();
    }


    void Update()
    {
        if (Input.anyKeyDown)
        {
            if (isCanBet)
            {
                // Keypad0 to Keypad9 are consecutive KeyCode values, so adding i maps keypad key i
                // to bet number i: for example, Keypad7 selects 7.
                for (int i = 0; i <= 9; i++)
                {
                    if (Input.GetKeyDown(KeyCode.Keypad0 + i))
                        wheelManager.SelectBETNum(i);
                }
            }

            // Space claims winnings even when betting is closed, but not while the take button is
            // disabled, so a pending claim is not sent again.
            if (Input.GetKeyDown(KeyCode.Space) && takeButton.interactable)
            {
                OnTakeClicked();
            }
        }
    }


    public void SpinCompleted()
    {
        isWheelSpinning = false;
    }

    public void SelectBet()
    {
        SoundManager.instance.PlayClick();
        SelectBetUI.gameObject.SetActive(true);
    }

    public void CancelBet()
    {
        SoundManager.instance.PlayClick();
        // Cancelling is purely local: the pending list and the button highlights are reset, and
        // nothing is sent to the server.
        wheelManager.betDatas.Clear();
        wheelManager.ResetAllButtonColor();
    }

    public void BetOk()
    {   
        SoundManager.instance.PlayClick();
        // An empty selection is stopped here with a toast, before any request or loading page.
        if (wheelManager.betDatas.Count <= 0)
        {   
            EasyUI.Toast.Toast.Show("Please select at least one bet!", 1.5f);
            Debug.LogWarning("⚠ Bet Amount should be greater than 0");
            return;
        }
        CallPlaceBid();
    }


    public void CallPlaceBid()
    {
        // Repeats the non-empty check so that callers outside BetOk cannot post an empty batch.
        if (wheelManager.betDatas.Count > 0)
        {
            StartCoroutine(PlaceBidAPI(GS.instance.loginData.token));
        }
    }


    public void CheckPreviousBid()
    {
        SoundManager.instance.PlayClick();
        Debug.Log("Check Previous Bid Clicked");
        // Swaps the previous-bid button for an enabled OK button, then asks socketManager for the
        // user's last bid.
        betOkButton.gameObject.SetActive(true);
        previousBidButton.gameObject.SetActive(false);
        betOkButton.interactable = true;
        socketManager.GetUserLastBid();
    }


    /// <summary>
    /// JsonUtility cannot serialize a bare list as the top-level value, so the bets go out wrapped
    /// as {"bids":[...]}.
    /// </summary>
    [Serializable]
    public class BetListWrapper
    {
        public List<BetData> bids;
    }


    public IEnumerator PlaceBidAPI(string token)
    {
        if (!GS.instance.IsInternetAvailable())
        {
            Instantiate(GS.instance.InternetAlertPopup, transform);
            yield break;
        }

        loaddingPage.SetActive(true);
        string url = GS.instance.URL + GS.instance.URLEndPoint + "api/bid";

        // Every pending bet goes into this single request.
        string json = JsonUtility.ToJson(new BetListWrapper
        {
            bids = wheelManager.betDatas
        });
        Debug.Log("📤 Sending JSON → " + json);

        byte[] bodyRaw = Encoding.UTF8.GetBytes(json);

        using UnityWebRequest www = new UnityWebRequest(url, "POST");
        www.uploadHandler = new UploadHandlerRaw(bodyRaw);
        www.downloadHandler = new DownloadHandlerBuffer();

        www.SetRequestHeader("Content-Type", "application/json");
        www.SetRequestHeader("Authorization", "Bearer " + token);

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("✔ BID SUCCESS → " + www.downloadHandler.text);

            string responseText = www.downloadHandler.text;

            // Takes the toast text by plain string search: the text between "message":" and the
            // next quote. For example, {"message":"Bid placed"} yields Bid placed.
            int start = responseText.IndexOf("\"message\":\"") + "\"message\":\"".Length;
            int end = responseText.IndexOf("\"", start);
            string msg = responseText.Substring(start, end - start);

          
            EasyUI.Toast.Toast.Show(msg, 1.5f);        // 1.5 sec toast


            SelectBetUI.errorText.text = msg;    // UI me bhi dikhana

            // After a successful post, the bet controls lock, the local list empties and keypad
            // selection stops. The profile refresh then updates the coin total and hides the
            // loading page.
            ManageBetButtons(false);
            wheelManager.betDatas.Clear();
            isCanBet = false;
            StartCoroutine(GetProfileAPI(GS.instance.loginData.token));
        }
        else
        {
            Debug.LogError("❌ BID FAILED → " + www.error);

            Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);

            string responseText = www.downloadHandler.text;

            // For a 400 response, the same key search runs but guards against a missing key or
            // closing quote; the message is only logged.
            if (www.responseCode == 400)
            {
                string serverMsg = "";

                // Extract message from JSON { "message": "...", "details": "..." }
                string key = "\"message\":\"";
                int startIndex = responseText.IndexOf(key);

                if (startIndex != -1)
                {
                    startIndex += key.Length;
                    int endIndex = responseText.IndexOf("\"", startIndex);
                    if (endIndex != -1)
                    {
                        serverMsg = responseText.Substring(startIndex, endIndex - startIndex);
                    }
                }

                Debug.Log("⚠️ SERVER ERROR (400) → " + serverMsg);

            }

            // Only the failure path hides the loading page here; on success, GetProfileAPI hides
            // it when it finishes.
            loaddingPage.SetActive(false);
        }
    }
    /// <summary>
    /// Writes interactable only where it differs. The cancel button is switched together with the
    /// OK button, keyed on the OK button's current state.
    /// </summary>
    public void ManageBetButtons(bool interactable)
    {
        // Enable/disable bet value buttons safely
        for (int i = 0; i < betValueButtons.Count; i++)
        {
            if (betValueButtons[i].interactable != interactable)
                betValueButtons[i].interactable = interactable;
        }
        if (betOkButton.interactable != interactable)
        {
            betOkButton.interactable = interactable;
            cancelBetButton.interactable = interactable;
        }
    }

    public void OnExitClicked()
    {   
        SoundManager.instance.PlayClick();

            // isExit makes the popup's yes button load the Dash scene rather than quit the app.
            QuitPopup popup =  Instantiate(GS.instance.quitPopup, this.transform);
        popup.isExit = true;
    }
    public void OnTakeClicked()
    {   
        SoundManager.instance.PlayClick();
        StartCoroutine(ClaimWinningsAPI(GS.instance.loginData.token));
    }
    /// <summary>
    /// Disables the take button before sending, so clicks or Space presses during the request
    /// cannot start another claim. On success the button stays off until the profile and
    /// winning-balance refreshes re-enable it; on failure it is re-enabled at once.
    /// </summary>
    IEnumerator ClaimWinningsAPI(string token)
    {
        if (!GS.instance.IsInternetAvailable())
        {
            Instantiate(GS.instance.InternetAlertPopup, transform);
            yield break;  // STOP API CALL
        }
        
        loaddingPage.SetActive(true);
        takeButton.interactable = false;
        if (string.IsNullOrEmpty(token))
        {
            Debug.LogError("❌ No token found!");
            yield break;
        }

        string url = GS.instance.URL + GS.instance.URLEndPoint + "api/users/claim-winnings";


        using UnityWebRequest www = UnityWebRequest.PostWwwForm(url, "");
        www.SetRequestHeader("Authorization", "Bearer " + token);

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("✔ CLAIM SUCCESS → " + www.downloadHandler.text);
            StartCoroutine(GetProfileAPI(token));
            CallWinningBalanceAPI();

        }
        else
        {
            Debug.LogError("❌ CLAIM FAILED → " + www.error);
            Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);
            takeButton.interactable = true;
            loaddingPage.SetActive(false);
        }

    }
    IEnumerator GetProfileAPI(string token)
    {
        if (!GS.instance.IsInternetAvailable())
        {
            Instantiate(GS.instance.InternetAlertPopup, transform);
            yield break;  // STOP API CALL
        }

        // Unlike the other endpoints in this class, this URL does not include URLEndPoint.
        string url = GS.instance.URL + "api/users/profile";

        using UnityWebRequest www = UnityWebRequest.Get(url);
        www.SetRequestHeader("Authorization", "Bearer " + token);

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("✔ PROFILE SUCCESS → " + www.downloadHandler.text);
            ProfileResponse data = JsonUtility.FromJson<ProfileResponse>(www.downloadHandler.text);
             // Reads the coin total from the nested data.data.user.coins path of the
             // ProfileResponse.
             totleCoins.text = data.data.user.coins.ToString();
        }
        else
        {
            Debug.LogError("❌ PROFILE FAILED → " + www.error);
            Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);
        }
        // Runs after both success and failure, so the take button and loading page recover even
        // when the profile call fails.
        takeButton.interactable = true;
        loaddingPage.SetActive(false);
    }


    public void UpdateServerTimer(int serverTimeLeft)
    {
        // The label shows the server's remaining time exactly as received; nothing here counts
        // down locally.
        timerText.text = serverTimeLeft.ToString();
    }



    public void StartNewRound(int roundNumber, int timeLeft)
    {
        Debug.Log("🆕 NEW ROUND STARTED → Round: " + roundNumber + "  TimeLeft: " + timeLeft);
        UpdateServerTimer(timeLeft);
    }

    public void OnRoundResult(int winningNumber)
    {
        Debug.Log("🏆 ROUND RESULT → Winning Number: " + winningNumber);
    }

    public void CallWinningBalanceAPI()
    {
        Debug.Log("Calling Winning Balance API...");
        StartCoroutine(GetWinningBalanceAPI(GS.instance.loginData.token));
    }


    IEnumerator GetWinningBalanceAPI(string token)
    {
        if (!GS.instance.IsInternetAvailable())
        {
            Instantiate(GS.instance.InternetAlertPopup, transform);
            yield break;
        }

        Debug.Log("🌀 Fetching Winning Balance from Server...");
    
        string url = GS.instance.URL + GS.instance.URLEndPoint + "api/users/winning-balance";
        Debug.Log("urlurlurl" + url);

        using UnityWebRequest www = UnityWebRequest.Get(url);
        www.SetRequestHeader("Authorization", "Bearer " + token);

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("✔ WINNING BALANCE SUCCESS → " + www.downloadHandler.text);

            // API JSON parse
            WinningBalanceResponse data = JsonUtility.FromJson<WinningBalanceResponse>(www.downloadHandler.text);
            // The pending winnings are shown in the compact form produced by FormatNumber.
            winningCoinsText.text = FormatNumber(data.data.pendingWinningCoins);
        }
        else
        {
            Debug.LogError("❌ WINNING BALANCE FAILED → " + www.error);
            Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);

        }

        takeButton.interactable = true;
        loaddingPage.SetActive(false);
    }


    /// <summary>
    /// Picks the largest suffix whose threshold the value reaches and formats with at most one
    /// decimal. For example, 25300 gives 25.3K, 2500000 gives 2.5M and 3000000000 gives 3B. Values
    /// below 10000, such as 9999, are printed in full, because K starts at 10000 rather than 1000.
    /// </summary>
    public static string FormatNumber(long num)
    {
        if (num >= 1000000000)
        {
            return (num / 1000000000f).ToString("0.#") + "B";
        }
        else if (num >= 1000000)
        {
            return (num / 1000000f).ToString("0.#") + "M";
        }

        else if (num >= 10000)
        {
            return (num / 1000f).ToString("0.#") + "K";
        }

        return num.ToString();
    }
    
    
    public void PreviousBetsHighlight(int[] numbers)
    {
        // Each number is passed to SelectBETNum in array order, and an empty array changes
        // nothing.
        foreach (int num in numbers)
        {
            Debug.Log("🔵 Previous Bid Number = " + num);
            wheelManager.SelectBETNum(num);
        }
    }


}
