/*
 * Runs the registration form: it validates the mobile, email and password fields locally, showing
 * each failure under its own field. Only when every check passes does it post them with the device
 * id as JSON to the register endpoint. A successful response supplies an access token, which is
 * saved through GS and handed to dashManager to load the profile. On failure the loading page is
 * hidden, and a duplicate-email response shows on the email label. The form is wiped each time it
 * is enabled, and each eye button switches its field between masked and plain text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Networking;
using System.Text;
using System.Text.RegularExpressions;

public class RegistrationManager : MonoBehaviour
{
 public DashManager dashManager;
    public InputField mobileInput;
    public InputField emailInput;
    public InputField passwordInput;
    public InputField confirmPasswordInput;

    public Text mobileError;
    public Text emailError;
    public Text passwordError;
    public Text confirmPasswordError;

    public Button registerButton;
    public Button backButton;

    public Button passwordEyeButton;
    public Button confirmPasswordEyeButton;

    public Image passwordEyeImage;
    public Image confirmPasswordEyeImage;

    public Sprite eyeOpenSprite;
    public Sprite eyeCloseSprite;

    private bool showPassword = false;
    private bool showConfirmPassword = false;

    void Start()
    {
        registerButton.onClick.AddListener(OnRegisterClicked);
        backButton.onClick.AddListener(OnBackClicked);

        passwordEyeButton.onClick.AddListener(TogglePassword);
        confirmPasswordEyeButton.onClick.AddListener(ToggleConfirmPassword);

        // Start masked
        passwordInput.contentType = InputField.ContentType.Password;
        confirmPasswordInput.contentType = InputField.ContentType.Password;

        // ForceLabelUpdate redraws the field so the changed content type shows immediately.
        passwordInput.ForceLabelUpdate();
        confirmPasswordInput.ForceLabelUpdate();
    }

     /// <summary>
     /// Keypad Enter submits the form, going through the same validation as the button, and is
     /// blocked like it while the loading page covers the form.
     /// </summary>
     void Update ()
     {
         // Keypad Enter is ignored while the loading page is active, so a request in flight cannot
         // be submitted twice this way.
         if(Input.GetKeyDown(KeyCode.KeypadEnter) && !dashManager.loaddingPage.activeSelf)
         {

             OnRegisterClicked();

         }
         
     }

    void OnEnable()
    {
        // Each time the form is shown, for example after going back to login and returning, it
        // starts blank with no stale errors.
        ClearFields();
        ClearErrors();
    }
void ClearFields()
    {   
        mobileInput.text = "";
        emailInput.text = "";
        passwordInput.text = "";
        confirmPasswordInput.text = "";
    }
    // --------------------------------------------------
    // CLEAR ERRORS
    // --------------------------------------------------
    void ClearErrors()
    {
        mobileError.text = "";
        emailError.text = "";
        passwordError.text = "";
        confirmPasswordError.text = "";
    }

    void OnBackClicked()
    {
        SoundManager.instance.PlayClick();
        Debug.Log("Back clicked!");
        dashManager.loginPage.SetActive(true);
        gameObject.SetActive(false);

    }

    // --------------------------------------------------
    // PASSWORD TOGGLE
    // --------------------------------------------------
    void TogglePassword()
    {
        SoundManager.instance.PlayClick();
        // Flipping the flag and deriving both the content type and the sprite from it keeps them
        // in step: plain text always shows the open-eye sprite.
        showPassword = !showPassword;

        passwordInput.contentType =
            showPassword ? InputField.ContentType.Standard : InputField.ContentType.Password;

        passwordEyeImage.sprite = showPassword ? eyeOpenSprite : eyeCloseSprite;

        passwordInput.ForceLabelUpdate();
    }

    // --------------------------------------------------
    // CONFIRM PASSWORD TOGGLE
    // --------------------------------------------------
    void ToggleConfirmPassword()
    {
        SoundManager.instance.PlayClick();
        // Same pattern as TogglePassword, with its own flag, so the two fields toggle
        // independently.
        showConfirmPassword = !showConfirmPassword;

        confirmPasswordInput.contentType =
            showConfirmPassword ? InputField.ContentType.Standard : InputField.ContentType.Password;

        confirmPasswordEyeImage.sprite = showConfirmPassword ? eyeOpenSprite : eyeCloseSprite;

        confirmPasswordInput.ForceLabelUpdate();
    }

    // --------------------------------------------------
    // VALIDATION
    // --------------------------------------------------
    void OnRegisterClicked()
    {   
        SoundManager.instance.PlayClick();
        // All four checks run even after one fails, so every invalid field shows its message at
        // once; isValid collects the overall result.
        ClearErrors();

        // Mobile and email are trimmed, but passwords are kept exactly as typed, so the confirm
        // field must match character for character, spaces included.
        string mobile = mobileInput.text.Trim();
        string email = emailInput.text.Trim();
        string password = passwordInput.text;
        string confirm = confirmPasswordInput.text;
        bool isValid = true;

        // Mobile must be exactly ten ASCII digits: 9876543210 passes, while 98765 43210 fails
        // because of the space.
        if (string.IsNullOrEmpty(mobile)) { mobileError.text = "Please enter mobile number"; isValid = false; }
        else if (!Regex.IsMatch(mobile, @"^[0-9]{10}$")) { mobileError.text = "Please enter 10-digit mobile number"; isValid = false; }

        if (string.IsNullOrEmpty(email)) { emailError.text = "Please enter email ID"; isValid = false; }
        else if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) { emailError.text = "Please enter valid email ID"; isValid = false; }

        // The length test rejects anything under six characters: 5 fails, while 6 or 60 pass, with
        // no upper limit.
        if (string.IsNullOrEmpty(password)) { passwordError.text = "Please enter password"; isValid = false; }
        else if (password.Length < 6 && password.Length < 10) { passwordError.text = "Please enter atleast 6 characters password"; isValid = false; }

        if (string.IsNullOrEmpty(confirm)) { confirmPasswordError.text = "Please enter confirm password"; isValid = false; }
        else if (confirm != password) { confirmPasswordError.text = "Password must be match"; isValid = false; }

        if (!isValid) return;

        StartCoroutine(RegisterAPI(mobile, email, password));
    }

    /// <summary>
    /// Backslashes are doubled before quotes are escaped, so the backslash added for a quote is not
    /// doubled again: a"b\ becomes a\"b\\. Null is returned unchanged.
    /// </summary>
    static string JsonEscape(string value)
    {
        if (value == null) return value;
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    // --------------------------------------------------
    // API CALL
    // --------------------------------------------------
    IEnumerator RegisterAPI(string mobile, string email, string password)
    {
         if (!GS.instance.IsInternetAvailable())
{
    Instantiate(GS.instance.InternetAlertPopup, transform);
    yield break;  // STOP API CALL
}
        dashManager.loaddingPage.SetActive(true);
        // No Authorization header is sent, because the user has no token before registering.
        string url = GS.instance.URL + "api/users/register";
        // Unique device id
        string deviceId = SystemInfo.deviceUniqueIdentifier;

// JSON with device id
        string json = "{\"mobile\":\"" + mobile +
              "\",\"email\":\"" + JsonEscape(email) +
              "\",\"password\":\"" + JsonEscape(password) +
              "\",\"deviceId\":\"" + deviceId + "\"}";
        byte[] bodyRaw = Encoding.UTF8.GetBytes(json);

        using UnityWebRequest www = new UnityWebRequest(url, "POST");
        www.uploadHandler = new UploadHandlerRaw(bodyRaw);
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Content-Type", "application/json");

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("✔ Registration Success");

            // The token is read from data.accessToken of a LoginResult, then stored with the email
            // before dashManager loads the profile with it.
            var data = JsonUtility.FromJson<LoginResult>(www.downloadHandler.text);
            
            string token = data.data.accessToken;
            Debug.Log("🔥 TOKEN received");

            GS.instance.SaveLoginData(email, token);

            dashManager.CallGetProfileAPI(token);

        }
        else
        {
            Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);
             // Only a response containing this exact text sets a field label; any other failure is
             // only logged.
             if (www.downloadHandler.text.Contains("Email already exists"))
            {
                emailError.text = "Email already exists!";
            }
            dashManager.loaddingPage.SetActive(false);
        }
    }
}
