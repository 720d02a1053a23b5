/*
 * Drains an Image fill from full to empty over duration seconds with a LeanTween value tween, then
 * raises onComplete.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TimedElement : MonoBehaviour
{
    [SerializeField] private float duration = 5.0f;
    [SerializeField] private Image bar;
    [SerializeField] private UnityEvent onComplete;

    public void StartTimer()
    {
        LeanTween.value(gameObject, UpdateTimer, 1f, 0f, duration).setOnComplete(OnComplete);
    }

    private void UpdateTimer(float value)
    {
        // The bar is optional; without it the timer still runs and onComplete still fires.
        if (bar)
        {
            bar.fillAmount = value;
        }
    }
    
    private void OnComplete()
    {
        onComplete?.Invoke();
    }
}
