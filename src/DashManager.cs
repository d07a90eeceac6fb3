/*
 * Runs the dashboard. On Start it shows the login page when GS holds no saved login; otherwise it
 * fetches the profile with the saved token and types the email and coin count into the UI. The
 * game buttons pick one of two variants, and Play writes that variant's prefixes into GS before
 * loading the Play scene. The logout and delete buttons open the quit popup flagged for that
 * action, and both the logout and the delete request clear the saved login and reopen the login
 * page. A failed request opens a timeout popup whose retry runs that request again.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DashManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it points at the most recently woken DashManager.
    /// </summary>
    public static DashManager instance;

    [Header("TMP Text Elements")]
    public UnityEngine.UI.Text loggedIDText;
    public TMPro.TMP_Text coinsText;

    [Header("Buttons")]
    public Button LuckySpinButton;
    public Button LuckySpin1Button;
    public Button logoutButton;
    public Button delateAccountButton;
    public Button playButton;

    [Header("Selection Checkmarks")]
    public GameObject luckySpinCheckmark;
    public GameObject luckySpin1Checkmark;
    /// <summary>
    /// Shared overlay shown while a request runs; LoginManager also reads it to block keypad
    /// submits during a request.
    /// </summary>
    public GameObject loaddingPage;

    [Header("Panels")]
    public GameObject loginPage;
    public GameObject registrationPage;

    private int selectedGame; // 0 = LuckySpin, 1 = LuckySpin1

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // Button click registrations
        LuckySpinButton.onClick.AddListener(OnLuckySpinSelected);
        LuckySpin1Button.onClick.AddListener(OnLuckySpin1Selected);
        playButton.onClick.AddListener(OnPlayButtonClicked);
        logoutButton.onClick.AddListener(OnLogoutClicked);
        delateAccountButton.onClick.AddListener(OnDelateAccountClicked);
        // Defaults to the first game, matching the checkmarks set just below, so Play works before
        // any choice is made.
        selectedGame = 0;

        if (luckySpinCheckmark != null)
        {
            luckySpinCheckmark.SetActive(true);
        }
        if (luckySpin1Checkmark != null)
        {
            luckySpin1Checkmark.SetActive(false);
        }

        // GS fills savedLoginJson from login.json in its Awake; an empty string means nothing is
        // stored, so the user must sign in.
        if (string.IsNullOrEmpty(GS.instance.savedLoginJson))
        {
            loginPage.SetActive(true);
        }
        else
        {
            // The token comes from the same file, which GS loads into loginData.
            CallGetProfileAPI(GS.instance.loginData.token);
        }
    }

    public void CallGetProfileAPI(string token)
    {
        StartCoroutine(GetProfileAPI(token));
    }

    IEnumerator GetProfileAPI(string token)
    {
        // Checked before the loading page is shown, so an offline start shows only the internet
        // alert, parented under the dashboard.
        if (!GS.instance.IsInternetAvailable())
        {
            Instantiate(GS.instance.InternetAlertPopup, transform);
            yield break;
        }

        string url = GS.instance.URL + "api/users/profile";
        loaddingPage.SetActive(true);
        // An empty token sends the user to the login page and deactivates this dashboard object,
        // hiding the overlay again on the way out.
        if (string.IsNullOrEmpty(token))
        {
            Debug.LogError("❌ No token found!");
            loginPage.SetActive(true);
            this.gameObject.SetActive(false);
            loaddingPage.SetActive(false);
            yield break;
        }

        using UnityWebRequest www = UnityWebRequest.Get(url);
        // The profile endpoint takes the token as a bearer header.
        www.SetRequestHeader("Authorization", "Bearer " + token);

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("✔ PROFILE SUCCESS → " + www.downloadHandler.text);

            ProfileResponse res = JsonUtility.FromJson<ProfileResponse>(www.downloadHandler.text);
            // Email and coins are typed at the same time, one character every 0.03 to 0.25 s; a
            // 10-character email takes roughly 0.3 to 2.5 s.
            StartCoroutine(TypeWriter(loggedIDText, res.data.user.email, 0.03f, 0.25f));
            StartCoroutine(TypeWriter(coinsText, res.data.user.coins.ToString(), 0.03f, 0.25f));

            // Hiding both pages reveals the dashboard, whether the fetch followed a saved login or
            // a fresh sign-in.
            registrationPage.SetActive(false);
            loginPage.SetActive(false);
        }
        else if (www.result == UnityWebRequest.Result.ConnectionError ||
                 www.result == UnityWebRequest.Result.ProtocolError)
        {
            // Only connection and HTTP errors land here; any other non-success result goes
            // straight to hiding the overlay with no popup.
            Debug.LogError("❌ LOGIN FAILED → " + www.error);

            // Both branches show the same popup. Its retry re-runs the profile fetch.
            if (www.error.Contains("timed out"))
            {
                // Show timeout popup
                ShowTimeoutPopup();
            }
            else
            {
                // Handle other network errors
                ShowTimeoutPopup();
            }

            Debug.LogError("❌ LOGIN FAILED → " + www.error);
            Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);
        }
        // Reached after success and after either failure branch, so the overlay comes down
        // whenever a request has been sent.
        loaddingPage.SetActive(false);
    }

    /// <summary>
    /// Clears the target, then adds one character at a time with a random wait between minSpeed and
    /// maxSpeed seconds; an empty string leaves the text blank and ends at once.
    /// </summary>
    IEnumerator TypeWriter(TMP_Text uiText, string fullText, float minSpeed = 0.05f, float maxSpeed = 0.25f)
    {
        uiText.text = "";
        foreach (char c in fullText)
        {
            uiText.text += c;
            float delay = Random.Range(minSpeed, maxSpeed);
            yield return new WaitForSeconds(delay);
        }
    }
    /// <summary>
    /// The same typing loop for legacy UI Text, which the email label uses.
    /// </summary>
    IEnumerator TypeWriter(UnityEngine.UI.Text uiText, string fullText, float minSpeed = 0.05f, float maxSpeed = 0.25f)
    {
        uiText.text = "";
        foreach (char c in fullText)
        {
            uiText.text += c;
            float delay = Random.Range(minSpeed, maxSpeed);
            yield return new WaitForSeconds(delay);
        }
    }
    // --------------------------
    // BUTTON RESPONSES
    // --------------------------
    void OnDelateAccountClicked()
    {
        SoundManager.instance.PlayClick();
        // The popup is parented under the dashboard, and the flag marks which action it stands
        // for.
        QuitPopup popup = Instantiate(GS.instance.quitPopup, transform);
        popup.isDelateAccount = true;
    }
    /// <summary>
    /// Starts the delete request; it is also the retry action handed to the timeout popup when a
    /// deletion fails.
    /// </summary>
    public void DelateAccount()
    {
        Debug.Log("DELETE ACCOUNT CALLED");
        StartCoroutine(DeleteMyAccountAPI(GS.instance.loginData.token));
    }
    IEnumerator DeleteMyAccountAPI(string token)
    {
        string url = GS.instance.URL + "api/users/me";
        Debug.Log("DELETE ACCOUNT URL → " + url);

        loaddingPage.SetActive(true);

        // Unlike the profile fetch, a missing token here only hides the overlay and leaves the
        // dashboard visible.
        if (string.IsNullOrEmpty(token))
        {
            Debug.LogError("❌ No token found!");
            loaddingPage.SetActive(false);
            yield break;
        }

        using UnityWebRequest www = UnityWebRequest.Delete(url);
        www.SetRequestHeader("Authorization", "Bearer " + token);

        yield return www.SendWebRequest();

        // Wiping the login in GS removes both the in-memory string and login.json, so the next
        // launch opens the login page instead of reusing this token.
        if (www.result == UnityWebRequest.Result.Success)
        {
            // Clear account from local cache
            GS.instance.ClearLoginData();

            // Clear any stored token in PlayerPrefs
            PlayerPrefs.DeleteKey("token");
            // Writes the PlayerPrefs removal to disk now rather than at quit.
            PlayerPrefs.Save();

            // Show login page
            loginPage.SetActive(true);

            Debug.Log("🟢 User account soft-deleted successfully.");
        }
        else
        {
            Debug.LogError("❌ ACCOUNT DELETE FAILED → " + www.error);

            // Every failure, not only a timeout, shows the timeout popup, and its retry deletes
            // again.
            if (www.error.Contains("timed out"))
            {
                // Show timeout popup
                ShowTimeoutPopup(DelateAccount);
            }
            else
            {
                // Handle other network errors
                ShowTimeoutPopup(DelateAccount);
            }
        }

        loaddingPage.SetActive(false);
    }

    // --------------------------
    // LOGOUT
    // --------------------------
    void OnLogoutClicked()
    {
        SoundManager.instance.PlayClick();
        QuitPopup popup = Instantiate(GS.instance.quitPopup, transform);
        popup.isLogout = true;
    }
    /// <summary>
    /// Local only, with no server call. Clearing the saved login also makes the next launch open
    /// the login page.
    /// </summary>
    public void LogOut()
    {
        Debug.Log("LOGGED OUT");
        GS.instance.ClearLoginData();
        loginPage.SetActive(true);
    }

    // --------------------------
    // GAME SELECTION
    // --------------------------
    void OnLuckySpinSelected()
    {
        SoundManager.instance.PlayClick();
        // Each selection sets the index and flips both checkmarks so that only the chosen one
        // shows, skipping any checkmark that is not assigned.
        selectedGame = 0;

        if (luckySpinCheckmark != null)
        {
            luckySpinCheckmark.SetActive(true);
        }
        if (luckySpin1Checkmark != null)
        {
            luckySpin1Checkmark.SetActive(false);
        }

        Debug.Log("LuckySpin Selected");
    }

    void OnLuckySpin1Selected()
    {
        SoundManager.instance.PlayClick();
        selectedGame = 1;

        if (luckySpin1Checkmark != null)
        {
            luckySpin1Checkmark.SetActive(true);
        }
        if (luckySpinCheckmark != null)
        {
            luckySpinCheckmark.SetActive(false);
        }

        Debug.Log("LuckySpin1 Selected");
    }

    void OnPlayButtonClicked()
    {
        SoundManager.instance.PlayClick();

        if (selectedGame == -1)
        {
            Debug.LogWarning("No game selected! Please select a game first.");
            return;
        }

        // Empty prefixes choose the first game, and lt1- and lt1/ choose the second. GS survives
        // scene loads, so these values are still there in the Play scene.
        if (selectedGame == 0)
        {
            GS.instance.eventStartPoint = "";
            GS.instance.URLEndPoint = "";
            Debug.Log("Playing LuckySpin");
        }
        else if (selectedGame == 1)
        {
            GS.instance.eventStartPoint = "lt1-";
            GS.instance.URLEndPoint = "lt1/";
            Debug.Log("Playing LuckySpin1");
        }
        // Loaded by name, so a scene called Play must be in the build.
        SceneManager.LoadScene("Play");
    }

    private void ShowTimeoutPopup(System.Action retry = null)
    {
        // The prefab must carry a TimeoutPopup component.
        GameObject popupObj = Instantiate(GS.instance.timeoutPopupPrefab, transform);
        TimeoutPopup popup = popupObj.GetComponent<TimeoutPopup>();
        popup.SetMessage("Request Timed Out!\nPlease check your internet and try again.");
        // Retry reads the token at click time, not when the popup was created. Without a retry of
        // its own, it fetches the profile.
        popup.onRetry = retry ?? (() => { CallGetProfileAPI(GS.instance.loginData.token); });
    }
}

/// <summary>
/// The stored shape of login.json: GS.SaveLoginData writes it and LoadLoginData reads it back.
/// </summary>
[System.Serializable]
public class LoginData
{
    public string email;
    public string token;
}

/// <summary>
/// JsonUtility maps reply keys onto these fields by name; the dashboard reads only data.user.email
/// and data.user.coins.
/// </summary>
[System.Serializable]
public class ProfileResponse
{
    public int statusCode;
    public int status;
    public string message;
    public ProfileData data;
}

[System.Serializable]
public class ProfileData
{
    public ProfileUser user;
}

[System.Serializable]
public class ProfileUser
{
    /// <summary>
    /// The field name must match the reply's key exactly for JsonUtility to fill it.
    /// </summary>
    public string _id;
    public string accnumber;
    public string email;
    public string mobile;
    public int coins;
}
