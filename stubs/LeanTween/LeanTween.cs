// Stand-in for the LeanTween tween library: tweens run on virtual time from a hidden runner object and call their completion at the end value.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    internal GameObject m_Target;
    internal Func<Action<float>> m_Begin;
    internal Action<float> m_Apply;
    internal float m_Time;
    internal float m_Delay;
    internal float m_Elapsed;
    internal bool m_PingPong;
    internal bool m_Reversed;
    internal Func<float, float> m_Ease = t => t;
    internal Action m_OnComplete;

    public LTDescr setDelay(float delay)
    {
        m_Delay = delay;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        m_OnComplete = onComplete;
        return this;
    }

    public LTDescr setLoopPingPong()
    {
        m_PingPong = true;
        return this;
    }

    public LTDescr setEaseInOutQuad()
    {
        m_Ease = t => t < 0.5f ? 2f * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 2) / 2f;
        return this;
    }

    /// <summary>Advances by one frame; true when the tween has finished.</summary>
    internal bool Tick(float deltaTime)
    {
        if (m_Target == null) return true;
        if (m_Delay > 0f)
        {
            m_Delay -= deltaTime;
            if (m_Delay > 1e-6f) return false;
            m_Delay = 0f;
            return false;
        }

        m_Apply ??= m_Begin();
        m_Elapsed += deltaTime;
        float t = m_Time <= 0f ? 1f : Math.Min(1f, m_Elapsed / m_Time);
        m_Apply(m_Ease(m_Reversed ? 1f - t : t));
        if (t < 1f) return false;
        if (m_PingPong)
        {
            m_Reversed = !m_Reversed;
            m_Elapsed = 0f;
            return false;
        }

        m_OnComplete?.Invoke();
        return true;
    }
}

public static class LeanTween
{
    private static readonly List<LTDescr> s_Tweens = new List<LTDescr>();
    private static LeanTweenRunner s_Runner;

    static LeanTween() => EngineLoop.Resetting += () => s_Tweens.Clear();

    private static LTDescr Add(GameObject target, float time, Func<Action<float>> begin)
    {
        if (s_Runner == null)
        {
            s_Runner = new GameObject("~LeanTween").AddComponent<LeanTweenRunner>();
        }

        var tween = new LTDescr { m_Target = target, m_Time = time, m_Begin = begin };
        s_Tweens.Add(tween);
        return tween;
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
        => Add(canvasGroup.gameObject, time, () =>
        {
            float from = canvasGroup.alpha;
            return t => canvasGroup.alpha = from + (to - from) * t;
        });

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
        => Add(gameObject, time, () => t => callOnUpdate(from + (to - from) * t));

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
        => Add(gameObject, time, () =>
        {
            float from = gameObject.transform.localPosition.y;
            return t =>
            {
                Vector3 p = gameObject.transform.localPosition;
                gameObject.transform.localPosition = new Vector3(p.x, from + (to - from) * t, p.z);
            };
        });

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
        => Add(gameObject, time, () =>
        {
            Vector3 from = gameObject.transform.localPosition;
            return t => gameObject.transform.localPosition = from + (to - from) * t;
        });

    /// <summary>Stops every tween on the object without completing it.</summary>
    public static void cancel(GameObject gameObject) => s_Tweens.RemoveAll(tween => tween.m_Target == gameObject);

    internal static void Update()
    {
        foreach (LTDescr tween in s_Tweens.ToArray())
        {
            if (s_Tweens.Contains(tween) && tween.Tick(Time.deltaTime)) s_Tweens.Remove(tween);
        }
    }
}

internal class LeanTweenRunner : MonoBehaviour
{
    private void Update() => LeanTween.Update();
}
