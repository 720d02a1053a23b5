/*
 * Shows and hides a UI object by tweening its CanvasGroup alpha with LeanTween, optionally
 * deactivating the GameObject once hidden. IsEnabled holds the requested state rather than the
 * current alpha. Repeated calls in the same direction are therefore ignored while a fade runs, and
 * a call in the other direction cancels the running tween.
 */
using Echo.Shared;
using UnityEngine;

public class FadeableElement : MonoBehaviour
{
    [Header("Visibility Settings")]
    [SerializeField] private float fadeDuration = 0.25f;
    [SerializeField] private bool deactivateOnDisable = true;

    /// <summary>
    /// Cached reference for the CanvasGroup component
    /// </summary>
    private Optional<CanvasGroup> _canvasGroup;
    /// <summary>
    /// Looks the component up again whenever the cached value is not set, for example when used
    /// before Awake has run.
    /// </summary>
    private CanvasGroup CanvasGroup
    {
        get
        {
            if (_canvasGroup.HasValue == false)
                _canvasGroup = GetComponent<CanvasGroup>();

            return _canvasGroup.Value;
        }
    }

    /// <summary>
    /// Tracks active state.
    /// </summary>
    public bool IsEnabled { get; private set; }

    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    private void OnEnable()
    {
        // An active object with alpha 0 counts as hidden, so the first Enable fades it in.
        IsEnabled = gameObject.activeInHierarchy && CanvasGroup.alpha > 0;
    }

    public void Toggle()
    {
        // The parameterless toggle always fades, and when enabling it starts with no delay.
        Toggle(!IsEnabled, false);
    }

    public void Toggle(bool enable, bool instant)
    {
        if (enable)
        {
            // Passes zero delay, while Enable(bool) uses fadeDuration as its delay. With the
            // default 0.25 s, Enable(false) starts fading after 0.25 s and is fully visible at 0.5
            // s.
            Enable(instant, 0f);
        }
        else
        {
            Disable(instant);
        }
    }

    public void Enable(bool instant)
    {
        Enable(instant, fadeDuration);
    }

    public void Enable(bool instant, float delay)
    {
        if (!IsEnabled)
        {
            LeanTween.cancel(gameObject);

            if (instant)
            {
                gameObject.SetActive(true);
                CanvasGroup.alpha = 1;
            }
            else
            {
                // Only an inactive object is reset to alpha 0; an active one fades up from its
                // current alpha, so reversing a half-finished fade-out continues smoothly.
                if (!gameObject.activeInHierarchy)
                {
                    gameObject.SetActive(true);
                    CanvasGroup.alpha = 0;
                }

                LeanTween.alphaCanvas(CanvasGroup, 1, fadeDuration).setDelay(delay).setOnComplete(OnEnabled);
            }

            IsEnabled = true;
        }
    }

    public void Disable(bool instant)
    {
        if (IsEnabled)
        {
            LeanTween.cancel(gameObject);

            if (instant)
            {
                CanvasGroup.alpha = 0;

                if (deactivateOnDisable)
                    gameObject.SetActive(false);
            }
            else
            {
                // The object stays active during the fade; OnDisabled deactivates it afterwards
                // only if deactivateOnDisable is set.
                LeanTween.alphaCanvas(CanvasGroup, 0, fadeDuration).setOnComplete(OnDisabled);
            }

            IsEnabled = false;
        }
    }

    private void OnEnabled()
    {
    }

    private void OnDisabled()
    {
        if (deactivateOnDisable)
            gameObject.SetActive(false);
    }
}
