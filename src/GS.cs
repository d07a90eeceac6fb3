using DG.Tweening;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Persistent global state: server URL, variant prefixes, popup prefabs and the saved login.
/// DontDestroyOnLoad keeps it alive across scene changes.
/// </summary>
public class GS : MonoBehaviour
{
    public static GS instance;

    public string URL;
    public string URLEndPoint;
    public string eventStartPoint;

    public GameObject InternetAlertPopup;
    public GameObject timeoutPopupPrefab;

    public QuitPopup quitPopup;

    /// <summary>
    /// Must be assigned, for example as a serialized field, before Awake: LoadLoginData and
    /// SaveLoginData write into it without creating it.
    /// </summary>
    public LoginData loginData;
    public string savedLoginJson = "";

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(this.gameObject);
        // Runs in Awake so savedLoginJson is filled before DashManager.Start checks it. This
        // relies on GS waking first.
        LoadLoginData();

        Debug.Log("PERSISTENT PATH = " + Application.persistentDataPath);
    }

    /// <summary>
    /// Two Escape presses less than 0.4 s apart send the app to the background instead of quitting
    /// it.
    /// </summary>
    private float doublePressDelay = 0.4f;
    private float lastBackPressTime = 0f;

    void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (Time.time - lastBackPressTime < doublePressDelay)
            {
                Application.runInBackground = true;

                // The Android Java bridge only works on an Android player, so other builds skip it.
#if UNITY_ANDROID && !UNITY_EDITOR
                AndroidJavaObject currentActivity = null;
                using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                }
                currentActivity.Call<bool>("moveTaskToBack", true);
                currentActivity.Dispose();
#endif
            }
            else
            {
                lastBackPressTime = Time.time;
            }
        }
        if (Input.GetKeyDown(KeyCode.F11))
        {
            if (Screen.fullScreen)
            {
                Screen.fullScreenMode = FullScreenMode.Windowed;
                Screen.fullScreen = false;
            }
            else
            {
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
                Screen.fullScreen = true;
            }
        }
    }


    public bool IsInternetAvailable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public void ShowInternetAlert(Transform InternetAlertPopup)
    {
        Instantiate(InternetAlertPopup, this.transform);
    }

    // ---------------------------------------------------
    // SAVE LOGIN DATA
    // ---------------------------------------------------
    public void SaveLoginData(string email, string token)
    {
        LoginData data = new LoginData();
        Debug.Log("email =>" + email);
        data.email = loginData.email = email;
        data.token = loginData.token = token;

        // savedLoginJson is kept in step with the file, so a non-empty value always means a login
        // exists.
        savedLoginJson = JsonUtility.ToJson(data);

        string savePath = Application.persistentDataPath + "/login.json";
        // Stored as plain JSON in persistentDataPath/login.json. WriteAllText overwrites any
        // earlier login.
        File.WriteAllText(savePath, savedLoginJson);

        Debug.Log("🔥 JSON SAVED");
    }

    // ---------------------------------------------------
    // CLEAR LOGIN DATA
    // ---------------------------------------------------
    public void ClearLoginData()
    {
        savedLoginJson = "";

        string path = Application.persistentDataPath + "/login.json";
        if (File.Exists(path))
        {
            File.Delete(path);
            Debug.Log("🗑️ Login JSON Deleted!");
        }
    }

    // ---------------------------------------------------
    // LOAD LOGIN DATA FROM JSON FILE
    // ---------------------------------------------------
    public void LoadLoginData()
    {
        string path = Application.persistentDataPath + "/login.json";

        if (File.Exists(path))
        {
            string json = File.ReadAllText(path);
            savedLoginJson = json;

            // Fields missing from the file come back null. A malformed file can make FromJson
            // throw inside Awake.
            LoginData data = JsonUtility.FromJson<LoginData>(json);
            loginData.email = data.email;
            loginData.token = data.token;

            Debug.Log("📌 Email Loaded = " + loginData.email);
        }
        else
        {
            Debug.Log("⚠ login.json not found");
        }
    }
}
