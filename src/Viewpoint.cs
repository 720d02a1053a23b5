/*
 * Endlessly bounces m_Arrow along its local Y axis with an eased ping-pong tween.
 */
using UnityEngine;

public class Viewpoint : MonoBehaviour
{
    public GameObject m_Arrow;
    public float m_BounceSpeed = 1f;

    void Start()
    {
        LeanTween.moveLocalY(m_Arrow, 0.125f, m_BounceSpeed).setLoopPingPong().setEaseInOutQuad();
    }
}
