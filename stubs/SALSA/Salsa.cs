// Stand-in for the SALSA lip-sync suite (CrazyMinnow.SALSA): Salsa's analysis hooks and the Eyes gaze settings, as plain state.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CrazyMinnow.SALSA
{
    /// <summary>Lip sync: reads a loudness either from its own analyzer or from an external one.</summary>
    public class Salsa : MonoBehaviour
    {
        public bool useExternalAnalysis;

        /// <summary>Supplies the loudness when useExternalAnalysis is set.</summary>
        public Func<float> getExternalAnalysis;

        /// <summary>Loudness of a sample buffer, reading every interleave-th sample: their root mean square.</summary>
        public Func<int, float[], float> audioAnalyzer = (interleave, buffer) =>
        {
            double sum = 0;
            int count = 0;
            for (int i = 0; i < buffer.Length; i += Math.Max(1, interleave), count++) sum += buffer[i] * buffer[i];
            return count == 0 ? 0f : (float)Math.Sqrt(sum / count);
        };
    }

    /// <summary>Gaze: the look target and the affinity (the share of time spent looking at it).</summary>
    public class Eyes : MonoBehaviour
    {
        public Transform lookTarget;
        public bool useAffinity;
        public float affinityPercentage;
        public Vector2 affinityTimerRange;
        public List<EyesExpression> headBones = new List<EyesExpression>();
    }

    /// <summary>One head bone set: the transforms it turns.</summary>
    [Serializable]
    public class EyesExpression
    {
        public List<Transform> trans = new List<Transform>();
    }
}
