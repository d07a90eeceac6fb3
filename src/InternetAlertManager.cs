/*
 * Animated offline popup that starts hidden, then fades in its dimmer and bounces its panel and
 * reconnect button into view as soon as it starts. Pressing reconnect punches the button and
 * checks reachability again. If a network is reachable, the popup animates out, invokes
 * OnReconnectSuccess and destroys itself. Otherwise the button shakes and stays disabled until the
 * shake ends.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class InternetAlertManager : MonoBehaviour
{
    /// <summary>
    /// Null unless a caller assigns it; the ?.Invoke below then skips it.
    /// </summary>
    public Action OnReconnectSuccess;

    [Header("UI References")]
    public CanvasGroup backgroundDimmer;
    public RectTransform popupPanel;
    public RectTransform reconnectButtonTransform;
    public Button reconnectButton;

    [Header("Animation Settings")]
    public float fadeDuration = 0.35f;

    public float popupBounce = 1.2f;
    public float popupBounceDuration = 0.35f;

    public float buttonAppearDelay = 0.15f;
    public float buttonAppearDuration = 0.25f;

    public float punchScale = 0.25f;

    private void Start()
    {
        backgroundDimmer.alpha = 0f;
        popupPanel.localScale = Vector3.zero;
        reconnectButtonTransform.localScale = Vector3.zero;

        reconnectButton.onClick.AddListener(() =>
        {
            reconnectButtonTransform
                .DOPunchScale(new Vector3(punchScale, punchScale, 0f), 0.25f, 8, 0.8f);

            // Reachability only reports whether a network route exists; the popup makes no request
            // of its own.
            if (IsInternetAvailable())
            {
                HidePopup();
                OnReconnectSuccess?.Invoke();
            }
            else
            {
                // Disabled during the 0.3 s shake so that repeated taps cannot stack shakes; it is
                // enabled again on completion.
                reconnectButton.interactable = false;

                reconnectButtonTransform.localScale = Vector3.one;
                reconnectButtonTransform
                    .DOShakePosition(0.3f, 10f, 20, 90, false, true, ShakeRandomnessMode.Full)
                    .OnComplete(() =>
                    {
                        reconnectButton.interactable = true;
                    });
            }
        });

        ShowPopup();
    }

    public bool IsInternetAvailable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public void ShowPopup()
    {
        // Kill(this) stops only tweens whose target is this component, such as the sequence below;
        // the dimmer fade and the hide tweens target other objects.
        DOTween.Kill(this);

        backgroundDimmer.DOFade(1f, fadeDuration);

        popupPanel.localScale = Vector3.zero;
        reconnectButtonTransform.localScale = Vector3.zero;

        // With the defaults the panel reaches scale 1.2 at 0.35 s and settles to 1 at 0.5 s.
        Sequence seq = DOTween.Sequence().SetTarget(this);

        seq.Append(
            popupPanel.DOScale(popupBounce, popupBounceDuration)
                     .SetEase(Ease.OutBack)
        );

        seq.Append(
            popupPanel.DOScale(1f, 0.15f)
                     .SetEase(Ease.OutQuart)
        );

        seq.AppendInterval(buttonAppearDelay);

        // Join starts this tween together with the interval just appended, so the button grows
        // from 0.5 s to 0.75 s.
        seq.Join(
            reconnectButtonTransform.DOScale(1f, buttonAppearDuration)
                                    .SetEase(Ease.OutBack)
        );
    }

    public void HidePopup()
    {
        DOTween.Kill(this);

        backgroundDimmer.DOFade(0f, fadeDuration);

        popupPanel.DOScale(0f, 0.22f)
                  .SetEase(Ease.InBack);

        reconnectButtonTransform.DOScale(0f, 0.18f)
                                .SetEase(Ease.InBack);

        // Gone just after the longest scale-out (0.22 s), so no hidden popup is left behind.
        Destroy(gameObject, 0.25f);
    }
}
