/*
 * Shows a confirmation dialog that animates in with DOTween and, on yes, runs one of four actions
 * chosen by the isExit, isClose, isLogout and isDelateAccount flags. The flags are checked in that
 * order, so the first one set wins. Start reads them both for the action and for the message, so
 * the creator must set them right after Instantiate, as PlayManager.OnExitClicked does. The no
 * button plays a punch and then hides and destroys the popup.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class QuitPopup : MonoBehaviour
{
    [Header("UI References")]
    public CanvasGroup backgroundDimmer;
    public RectTransform popupPanel;
    public RectTransform yesButtonTransform;
    public Button yesButton;
    public RectTransform noButtonTransform;
    public Button noButton;
    public Text messageText;

    [Header("Animation Settings")]
    public float fadeDuration = 0.35f;
    public float popupBounce = 1.2f;
    public float popupBounceDuration = 0.35f;
    public float buttonAppearDelay = 0.15f;
    public float buttonAppearDuration = 0.25f;
    public float punchScale = 0.25f;

    public bool isExit=false;
    public bool isClose=false;
public bool isLogout = false;
public bool isDelateAccount = false;

    /// <summary>
    /// Everything starts transparent and at zero scale, so ShowPopup grows the dialog from nothing.
    /// </summary>
    private void Start()
    {
        // Initial states
        backgroundDimmer.alpha = 0f;
        popupPanel.localScale = Vector3.zero;
        yesButtonTransform.localScale = Vector3.zero;
        noButtonTransform.localScale = Vector3.zero;

        // Button Listeners
        yesButton.onClick.AddListener(() =>
        {
            if (isExit)
            {
                SceneManager.LoadScene("Dash");
            }
            else if (isClose)
            {
                // Disables yes, completes any running tween on it and resets its scale, so the
                // punch starts from full size and a second press cannot stack. The app quits only
                // when the punch ends.
                yesButton.interactable = false;
                yesButtonTransform.DOKill(true);
                yesButtonTransform.localScale = Vector3.one;

                yesButtonTransform.DOPunchScale(new Vector3(punchScale, punchScale, 0f), 0.25f, 8, 0.8f)
                    .OnComplete(() =>
                    {
                        Application.Quit();
                    });
            }
            else if (isLogout)
            {
                // Logout and delete act only when DashManager.instance exists; otherwise the popup
                // stays open and nothing happens.
                if (DashManager.instance != null)
                {
                    DashManager.instance.LogOut();
                    HidePopup();
                }
            }
            else if (isDelateAccount)
            {
                Debug.Log("Delete Account confirmed.");
                if (DashManager.instance != null)
                {
                    Debug.Log("Calling DelateAccount from DashManager.");
                    DashManager.instance.DelateAccount();
                    HidePopup();
                }
            }
        });

        noButton.onClick.AddListener(OnNoClicked);

        // Animate pop-up entry
        ShowPopup();

        // Customize message
        if (isExit) messageText.text = "Are you sure you want to exit the game?";
        else if (isClose) messageText.text = "Are you sure you want to close the app?";
        else if (isLogout) messageText.text = "Are you sure you want to logout?";
        else if (isDelateAccount) messageText.text = "Are you sure you want to delete this account?";
    }

    void OnNoClicked()
    {
        // Same guard as the yes punch: the button locks and its scale resets before the punch, and
        // hiding waits for the punch to finish.
        noButton.interactable = false;

        noButtonTransform.DOKill(true);
        noButtonTransform.localScale = Vector3.one;

        noButtonTransform.DOPunchScale(new Vector3(punchScale, punchScale, 0f), 0.25f, 8, 0.8f)
            .OnComplete(() =>
            {
                HidePopup();
            });
    }

    /// <summary>
    /// Smooth pop-up show: fade background + bounce popup + buttons appear
    /// </summary>
    public void ShowPopup()
    {
        // Kills only tweens targeted at this component, which is the sequence built below; the
        // fade and scale tweens are targeted at their own objects.
        DOTween.Kill(this, false);
        backgroundDimmer.DOFade(1f, fadeDuration);

        popupPanel.localScale = Vector3.zero;
        yesButtonTransform.localScale = Vector3.zero;
        noButtonTransform.localScale = Vector3.zero;

        var seq = DOTween.Sequence().SetTarget(this);

        // With the default values, the panel overshoots to 1.2 scale in 0.35 s and then settles to
        // 1 in 0.15 s.
        seq.Append(
            popupPanel.DOScale(popupBounce, popupBounceDuration)
                .SetEase(Ease.OutBack)
        );

        seq.Append(
            popupPanel.DOScale(1f, 0.15f)
                .SetEase(Ease.OutQuart)
        );

        seq.AppendInterval(buttonAppearDelay);

        seq.Join(
            yesButtonTransform.DOScale(1f, buttonAppearDuration)
                .SetEase(Ease.OutBack)
        );

        seq.Join(
            noButtonTransform.DOScale(1f, buttonAppearDuration)
                .SetEase(Ease.OutBack)
        );
    }

    /// <summary>
    /// Smooth hide animation
    /// </summary>
    public void HidePopup()
    {
        // The object is destroyed 0.25 s later, just after the 0.22 s panel shrink ends.
        DOTween.Kill(this, false);

        backgroundDimmer.DOFade(0f, fadeDuration);

        popupPanel.DOScale(0f, 0.22f).SetEase(Ease.InBack);
        yesButtonTransform.DOScale(0f, 0.18f).SetEase(Ease.InBack);
        noButtonTransform.DOScale(0f, 0.18f).SetEase(Ease.InBack);

        Destroy(gameObject, 0.25f);
    }
}
