using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Base of the shared systems that EchoApp creates for its app type and hands out through
    /// EchoApp.GetSharedSystem. It declares no engine messages of its own, so each system keeps its
    /// own Awake, OnEnable and so on.
    /// </summary>
    public abstract class EchoSystem : MonoBehaviour
    {
    }
}
