// Stand-in for UnityEngine.InputSystem.Controls: a button and a 2D value whose state the host sets; a press or release counts for the next frame the loop runs.
namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private long _pressFrame = -1;
        private long _releaseFrame = -1;

        public bool isPressed { get; private set; }

        public bool wasPressedThisFrame => _pressFrame == EngineLoop.Frame;

        public bool wasReleasedThisFrame => _releaseFrame == EngineLoop.Frame;

        /// <summary>Host: pushes the button down.</summary>
        public void Press()
        {
            if (isPressed) return;
            isPressed = true;
            _pressFrame = EngineLoop.Frame + 1;
        }

        /// <summary>Host: lets the button go.</summary>
        public void Release()
        {
            if (!isPressed) return;
            isPressed = false;
            _releaseFrame = EngineLoop.Frame + 1;
        }
    }

    public class Vector2Control
    {
        private Vector2 _value;

        public Vector2 ReadValue() => _value;

        /// <summary>Host: sets the value.</summary>
        public void SetValue(Vector2 value) => _value = value;
    }
}
