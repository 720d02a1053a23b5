/*
 * Shows its Image only when ConnectionSystem reports no connection. The check runs once per
 * enable, so a change while enabled is not reflected.
 */
using UnityEngine;
using UnityEngine.UI;

public class OfflineIndicator : MonoBehaviour
{
    private Echo.ConnectionSystem _connectionSystem;

    private void Awake()
    {
        _connectionSystem = Echo.EchoApp.GetSharedSystem<Echo.ConnectionSystem>();
    }

    private void OnEnable()
    {
        Image mainImage = GetComponent<Image>();
        mainImage.enabled = !_connectionSystem.HasConnection;
    }
}
