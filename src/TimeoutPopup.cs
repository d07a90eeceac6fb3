/*
 * Animates a retry popup with DOTween. On Start it hides the dimmer, panel and button. It then
 * fades the dimmer in while a sequence bounces the panel past full size, settles it, waits and
 * pops the button in. Clicking retry punches the button, calls onRetry, then shrinks everything
 * and destroys the popup's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TimeoutPopup : MonoBehaviour
{
    [Header("UI")]
    public CanvasGroup backgroundDimmer;
    public RectTransform panel;
    public RectTransform retryButtonTransform;
    public Button retryButton;
    public Text messageText;              // Or TMP_Text

    [Header("Animation Settings")]
    public float fadeDuration = 0.35f;
    public float popupBounce = 1.2f;
    public float popupBounceDuration = 0.35f;
    public float buttonAppearDelay = 0.15f;
    public float buttonAppearDuration = 0.25f;
    public float punchScale = 0.25f;

    public System.Action onRetry;

    /// <summary>
    /// Scales start at zero so the DOScale tweens in ShowPopup grow from nothing.
    /// </summary>
    private void Start()
    {
        // Prepare starting states
        backgroundDimmer.alpha = 0f;
        panel.localScale = Vector3.zero;
        retryButtonTransform.localScale = Vector3.zero;

        retryButton.onClick.AddListener(() =>
        {
            retryButtonTransform.DOPunchScale(new Vector3(punchScale, punchScale, 0), 0.25f, 8, .8f);
            onRetry?.Invoke();
            HidePopup();
        });

        ShowPopup();
    }

    public void SetMessage(string msg)
    {
        messageText.text = msg;
    }

    // ---------------------------
    // POP-IN ANIMATION
    // ---------------------------
    private void ShowPopup()
    {
        // Kill(this) stops tweens whose target is this component, which here is the show sequence;
        // the dimmer fade targets the CanvasGroup.
        DOTween.Kill(this);

        // Background fade-in
        backgroundDimmer.DOFade(1, fadeDuration);

        // Panel — quick bounce
        Sequence seq = DOTween.Sequence()
            .SetTarget(this);

        // With defaults the panel overshoots to 1.2 over 0.35 s and settles to 1 in 0.15 s. After
        // a further 0.15 s wait the button grows, finishing at 0.9 s.
        seq.Append(
            panel.DOScale(popupBounce, popupBounceDuration)
                 .SetEase(Ease.OutBack)
        );

        seq.Append(
            panel.DOScale(1f, 0.15f)
                 .SetEase(Ease.OutQuart)
        );

        // Retry button appears after delay
        seq.AppendInterval(buttonAppearDelay);
        seq.Append(
            retryButtonTransform.DOScale(1f, buttonAppearDuration)
                               .SetEase(Ease.OutBack)
        );
    }

    // ---------------------------
    // FADE-OUT ANIMATION
    // ---------------------------
    private void HidePopup()
    {
        DOTween.Kill(this);

        backgroundDimmer.DOFade(0, fadeDuration);
        panel.DOScale(0, 0.22f).SetEase(Ease.InBack);
        retryButtonTransform.DOScale(0, 0.18f).SetEase(Ease.InBack);

        // The 0.25 s delay outlasts the 0.22 s panel shrink and the 0.18 s button shrink.
        Destroy(gameObject, 0.25f);
    }
}
