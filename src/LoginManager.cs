/*
 * Runs the login form. Enter, on the button or the keypad, checks the email's shape and the
 * password's length locally, then posts both as JSON to the login endpoint. On success the access
 * token is saved through GS and passed to DashManager's profile fetch, which hides the login page
 * once the profile arrives. Rejections show the server's message in a toast or under the email
 * field. The dashboard's loading page covers the form during the request, and the form clears
 * itself whenever it is enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

[System.Serializable]
public class LoginResult
{
    public int statusCode;
    public int status;
    public string message;

    public LoginResultData data;
}

[System.Serializable]
public class LoginResultData
{
    /// <summary>
    /// Filled only when the reply's data object has an accessToken key.
    /// </summary>
    public string accessToken;
}

public class LoginManager : MonoBehaviour
{
    public DashManager dashManager;
    public InputField accountInput;
    public InputField passwordInput;

    public Text accountErrorText;
    public Text passwordErrorText;


    public Button registerButton;
    public Button enterButton;
    public Button closeButton;

    public GameObject Registration_Page;

    public Button passwordEyeButton;
    public Image passwordEyeImage;
    public Sprite eyeOpenSprite;
    public Sprite eyeCloseSprite;

    /// <summary>
    /// Starts false to match the Password content type set in Start.
    /// </summary>
    private bool showPassword = false;

    void Start()
    {
        enterButton.onClick.AddListener(OnEnterClicked);
        registerButton.onClick.AddListener(OnRegisterClicked);
        closeButton.onClick.AddListener(OnCloseClicked);
        passwordEyeButton.onClick.AddListener(TogglePassword);

        passwordInput.contentType = InputField.ContentType.Password;
        // Refreshes the displayed text so the new content type takes effect at once.
        passwordInput.ForceLabelUpdate();
    }

    void Update()
    {
        // Only the keypad Enter key submits; the main Return key does not. Like the button, it is
        // blocked while the loading page covers the form.
        if (Input.GetKeyDown(KeyCode.KeypadEnter) && !dashManager.loaddingPage.activeSelf)
        {
            OnEnterClicked();
        }
    }

    /// <summary>
    /// OnEnable also runs before Start, so the form is empty on first show and again after every
    /// return, such as after logout.
    /// </summary>
    void OnEnable()
    {
        ClearFields();
        ClearErrors();
    }

    void ClearFields()
    {
        accountInput.text = "";
        passwordInput.text = "";
    }

    void ClearErrors()
    {
        accountErrorText.text = "";
        passwordErrorText.text = "";
    }

    // -------------------------------
    // REGISTER PAGE OPEN
    // -------------------------------
    void OnRegisterClicked()
    {
        SoundManager.instance.PlayClick();
        // The login page hides itself before the registration page opens.
        this.gameObject.SetActive(false);
        Registration_Page.SetActive(true);
    }

    void OnCloseClicked()
    {
        SoundManager.instance.PlayClick();
        QuitPopup popup = Instantiate(GS.instance.quitPopup, transform);
        popup.isClose = true;
    }

    void TogglePassword()
    {
        SoundManager.instance.PlayClick();
        showPassword = !showPassword;

        passwordInput.contentType = showPassword
            ? InputField.ContentType.Standard
            : InputField.ContentType.Password;

        passwordEyeImage.sprite = showPassword ? eyeOpenSprite : eyeCloseSprite;

        passwordInput.ForceLabelUpdate();
    }

    void OnEnterClicked()
    {
        SoundManager.instance.PlayClick();

        ClearErrors();

        string email = accountInput.text;
        string password = passwordInput.text;

        bool isValid = true;

        if (string.IsNullOrEmpty(email))
        {
            accountErrorText.text = "Please enter email ID";
            isValid = false;
        }
        else if (!System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
        {
            accountErrorText.text = "Please enter valid email ID";
            isValid = false;
        }

        if (string.IsNullOrEmpty(password))
        {
            passwordErrorText.text = "Please enter password";
            isValid = false;
        }
        else if (password.Length < 6 && password.Length < 10)
        {
            passwordErrorText.text = "Please enter atleast 6 characters password";
            isValid = false;
        }

        // Both checks run before this return, so both error messages can show at once.
        if (!isValid)
        {
            return;
        }

        Debug.Log("email = " + email);
        StartCoroutine(LoginAPI(email, password));
    }

    static string JsonEscape(string value)
    {
        // Backslashes are doubled before quotes are escaped, so a"b becomes a\"b with no extra
        // backslash; null becomes an empty string.
        return value == null ? "" : value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    // --------------------------------
    // API CALL TO LOGIN
    // --------------------------------
    IEnumerator LoginAPI(string email, string password)
    {
        // Checked before the overlay is shown, so being offline shows only the internet alert.
        if (!GS.instance.IsInternetAvailable())
        {
            Instantiate(GS.instance.InternetAlertPopup, transform);
            yield break;
        }
        dashManager.loaddingPage.SetActive(true);
        string url = GS.instance.URL + "api/users/login";

        // JSON body
        string jsonBody = "{\"email\":\"" + JsonEscape(email) +
                          "\",\"password\":\"" + JsonEscape(password) + "\"}";

        byte[] body = System.Text.Encoding.UTF8.GetBytes(jsonBody);

        // Create request
        using UnityWebRequest www = new UnityWebRequest(url, "POST");
        www.uploadHandler = new UploadHandlerRaw(body);
        // This constructor creates no handlers, so the body upload and the buffered reply text
        // both need handlers set here.
        www.downloadHandler = new DownloadHandlerBuffer();

        www.SetRequestHeader("Content-Type", "application/json");

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("✔ LOGIN SUCCESS");

            LoginResult res = JsonUtility.FromJson<LoginResult>(www.downloadHandler.text);
            // A success reply with status 0 and statusCode 200 counts as a rejection: its message
            // is shown as a toast and the form stays open.
            if (res.status == 0 && res.statusCode == 200)
            {
                string raw = www.downloadHandler.text;

                string msgResult = "Something went wrong!";
                int index = raw.IndexOf("\"message\":");

                if (index != -1)
                {
                    // For {"message":"Bad"} the key starts at 1, so the search starts at 11 and
                    // finds the opening quote there; start is 12, end is 15, and the result is
                    // "Bad".
                    int start = raw.IndexOf("\"", index + 10) + 1;
                    int end = raw.IndexOf("\"", start);
                    msgResult = raw.Substring(start, end - start);
                }
                EasyUI.Toast.Toast.Show(msgResult, 3f);
                dashManager.loaddingPage.SetActive(false);
                yield break;
            }
            else
            {
                string token = res.data.accessToken;
                Debug.Log("email = " + email);

                // GS → Save path
                GS.instance.SaveLoginData(email, token);
                // The overlay stays up here; the profile fetch shows it again and hides it when
                // that request ends.
                dashManager.CallGetProfileAPI(token);
            }

        }
        else
        {
            // Any non-success result lands here, including HTTP error codes, whose body the
            // download handler still holds.
            Debug.LogError("❌ LOGIN FAILED → " + www.error);
            Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);

            // Extract message manually (no JsonUtility needed)
            string raw = www.downloadHandler.text;
            string msgResult = "Something went wrong!";

            int index = raw.IndexOf("\"message\":");
            if (index != -1)
            {
                int start = raw.IndexOf("\"", index + 10) + 1;
                int end = raw.IndexOf("\"", start);
                msgResult = raw.Substring(start, end - start);
            }

            // Server messages are shown under the email field, whichever input caused them.
            accountErrorText.text = msgResult;
            dashManager.loaddingPage.SetActive(false);
        }
    }
}
