// Stand-in for the VR Interaction Framework's physical controls and input (namespace BNG): lever, button, hinge, controller bindings and the UI pointer; the host raises their events as a hand would.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BNG
{
    public enum ControllerBinding { LeftGrip, RightGrip }

    public class Lever : MonoBehaviour
    {
        public float MinimumXRotation = -45f;
        public float MaximumXRotation = 45f;
        public UnityEvent onLeverDown = new UnityEvent();
        public UnityEvent onLeverUp = new UnityEvent();

        /// <summary>Turns the lever to the angle about its local x axis.</summary>
        public void SetLeverAngle(float angle) => transform.localRotation = Quaternion.Euler(angle, 0f, 0f);
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onButtonDown = new UnityEvent();
        public UnityEvent onButtonUp = new UnityEvent();
    }

    public class HingeHelper : MonoBehaviour
    {
        public bool SnapToDegrees;
        public float SnapDegrees = 5f;
        public UnityEvent<float> onHingeChange = new UnityEvent<float>();
        public UnityEvent<float> onHingeSnapChange = new UnityEvent<float>();

        /// <summary>Reports a new snapped angle to the snap listeners.</summary>
        public void OnSnapChange(float yAngle) => onHingeSnapChange.Invoke(yAngle);
    }

    public class InputBridge : MonoBehaviour
    {
        private static InputBridge s_Instance;
        private readonly HashSet<ControllerBinding> _held = new HashSet<ControllerBinding>();

        /// <summary>The scene's bridge, made on first use if the scene has none.</summary>
        public static InputBridge Instance => s_Instance != null ? s_Instance : s_Instance = new GameObject("InputBridge").AddComponent<InputBridge>();

        private void Awake() => s_Instance = this;

        public bool GetControllerBindingValue(ControllerBinding binding) => _held.Contains(binding);

        /// <summary>Host: holds down or lets go of a controller input.</summary>
        public void SetControllerBindingValue(ControllerBinding binding, bool held)
        {
            if (held) _held.Add(binding);
            else _held.Remove(binding);
        }
    }

    public class UIPointer : MonoBehaviour
    {
        /// <summary>Where the pointer's ray meets the UI, in world space; the host sets it as the controller aims.</summary>
        public Vector3 CurrentCursorPosition { get; set; }
    }
}
