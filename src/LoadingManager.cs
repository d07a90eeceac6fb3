/*
 * Shows an animated "Loading" label while its object is enabled, cycling one to three dots every
 * 0.4 s. OnEnable and OnDisable call ShowLoading and HideLoading, and the loading flag both guards
 * against a second coroutine and ends the loop.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class LoadingManager : MonoBehaviour
{
    public static LoadingManager instance;
    public TMP_Text loadingText;

    private bool loading;

    void Awake()
    {
        instance = this;
        // OnEnable runs right after Awake on an enabled object, so the label reappears at once.
        loadingText.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        ShowLoading();
    }

    void OnDisable()
    {
        HideLoading();
    }

    public void ShowLoading()
    {
        // Prevents a second dot coroutine when ShowLoading is called while one is already running.
        if (loading) return;

        loading = true;
        loadingText.gameObject.SetActive(true);

        StartCoroutine(AnimateDots());
    }

    public void HideLoading()
    {
        loading = false;
        loadingText.gameObject.SetActive(false);
        // A coroutine still waiting would run on beside the next ShowLoading's.
        StopAllCoroutines();
    }

    IEnumerator AnimateDots()
    {
        int dotCount = 0;

        while (loading)
        {
            dotCount++;
            // Counts 1, 2, 3, then wraps to 1: "Loading.", "Loading..", "Loading...".
            if (dotCount > 3) dotCount = 1;

            loadingText.text = "Loading" + new string('.', dotCount);

            yield return new WaitForSeconds(0.4f);
        }
    }
}
