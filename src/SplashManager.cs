/*
 * Fills a splash loading bar and then loads the Dash scene. Without internet, the load coroutine
 * only starts once the alert popup's reconnect callback fires.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplashManager : MonoBehaviour
{
    public Slider loadingBar;  // Slider reference

    void Start()
    {
        if (GS.instance.IsInternetAvailable())
        {
            StartCoroutine(LoadAfterRandomTime());
        }
        else
        {
            var popup = Instantiate(GS.instance.InternetAlertPopup, transform);
            popup.GetComponent<InternetAlertManager>().OnReconnectSuccess = () =>
            {
                StartCoroutine(LoadAfterRandomTime());
            };
        }
    }

    IEnumerator LoadAfterRandomTime()
    {
        float waitTime = UnityEngine.Random.Range(5f, 10f);
        waitTime = 1f;// For Testing
        float timer = 0f;

        // The bar shows timer / waitTime; with waitTime 1 and 0.25 s elapsed it reads 0.25, and
        // the scene loads once timer reaches 1.
        while (timer < waitTime)
        {
            timer += Time.deltaTime;

            if (loadingBar != null)
                loadingBar.value = timer / waitTime;

            yield return null;
        }
        SceneManager.LoadScene("Dash");
    }
}
