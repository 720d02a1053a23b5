// Stand-in for UnityEngine.InputSystem: the current keyboard and mouse, and input actions the host presses, releases or performs.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        static Keyboard() => EngineLoop.Resetting += () => current = new Keyboard();

        /// <summary>The keyboard in use; the host sets null to play a machine without one.</summary>
        public static Keyboard current { get; set; } = new Keyboard();

        public ButtonControl ctrlKey { get; } = new ButtonControl();
        public ButtonControl tabKey { get; } = new ButtonControl();
        public ButtonControl enterKey { get; } = new ButtonControl();
        public ButtonControl numpadEnterKey { get; } = new ButtonControl();
        public ButtonControl wKey { get; } = new ButtonControl();
        public ButtonControl aKey { get; } = new ButtonControl();
        public ButtonControl sKey { get; } = new ButtonControl();
        public ButtonControl dKey { get; } = new ButtonControl();
    }

    public class Mouse
    {
        static Mouse() => EngineLoop.Resetting += () => current = new Mouse();

        /// <summary>The mouse in use; the host sets null to play a machine without one.</summary>
        public static Mouse current { get; set; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();

        /// <summary>How far the pointer moved in the frame, in pixels; the host sets it.</summary>
        public Vector2Control delta { get; } = new Vector2Control();

        /// <summary>The pointer in screen pixels, from the bottom-left corner.</summary>
        public Vector2Control position { get; } = new Vector2Control();
    }

    /// <summary>An action the host drives while it is enabled (a disabled action ignores the host); frame checks count the next frame the loop runs.</summary>
    [Serializable]
    public class InputAction
    {
        private bool _pressed;
        private long _pressFrame = -1;
        private long _releaseFrame = -1;

        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable() => enabled = true;

        /// <summary>An action held down when disabled is cancelled.</summary>
        public void Disable()
        {
            Release();
            enabled = false;
        }

        public bool WasPressedThisFrame() => _pressFrame == EngineLoop.Frame;

        public bool WasReleasedThisFrame() => _releaseFrame == EngineLoop.Frame;

        /// <summary>Host: presses the control bound to the action: started, then performed.</summary>
        public void Press()
        {
            if (!enabled || _pressed) return;
            _pressed = true;
            _pressFrame = EngineLoop.Frame + 1;
            started?.Invoke(new CallbackContext());
            Perform();
        }

        /// <summary>Host: lets the control go: canceled.</summary>
        public void Release()
        {
            if (!enabled || !_pressed) return;
            _pressed = false;
            _releaseFrame = EngineLoop.Frame + 1;
            canceled?.Invoke(new CallbackContext());
        }

        /// <summary>Host: performs the action (raises performed).</summary>
        public void Perform()
        {
            if (enabled) performed?.Invoke(new CallbackContext());
        }

        public struct CallbackContext { }
    }

    public class InputActionReference : ScriptableObject
    {
        [SerializeField] private InputAction m_Action;

        public InputAction action => m_Action;

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.m_Action = action;
            return reference;
        }
    }

    [Serializable]
    public struct InputActionProperty
    {
        [SerializeField] private InputAction m_Action;

        public InputActionProperty(InputAction action) => m_Action = action;

        public InputAction action => m_Action;
    }
}
