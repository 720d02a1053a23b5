using System;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Fades the player's view to black and back.
    /// </summary>
    public class ScreenFade : MonoBehaviour
    {
        [SerializeField] private float _fadeDuration = 0.5f;

        /// <summary>
        /// 0 when the view is clear, 1 when it is black.
        /// </summary>
        public float Opacity { get; private set; }

        /// <param name="fadeIn">True to clear the view, false to fade it to black.</param>
        /// <param name="instant">Whether it changes at once instead of over the fade duration.</param>
        /// <param name="onComplete">Runs once the fade is done.</param>
        public void FadeScreen(bool fadeIn, bool instant = false, Action onComplete = null)
        {
            LeanTween.cancel(gameObject);
            float target = fadeIn ? 0f : 1f;
            if (instant)
            {
                Opacity = target;
                onComplete?.Invoke();
                return;
            }

            LeanTween.value(gameObject, opacity => Opacity = opacity, Opacity, target, _fadeDuration).setOnComplete(() => onComplete?.Invoke());
        }
    }
}
