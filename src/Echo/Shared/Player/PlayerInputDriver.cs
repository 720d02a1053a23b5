using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo.Shared.Player
{
    /// <summary>
    /// Moves the desktop player for one control scheme. DesktopPlayerController creates it and calls
    /// its lifecycle by hand. This base moves nothing: it is the NONE scheme.
    /// </summary>
    public class PlayerInputDriver
    {
        private const float MAX_PITCH = 80f;

        protected Transform Player { get; private set; }
        protected Camera Camera { get; private set; }
        protected PlayerInputControlOptions Options { get; private set; }

        public static PlayerInputDriver Create(DesktopPlayerControls controls, PlayerInputControlOptions options)
        {
            PlayerInputDriver driver = controls switch
            {
                DesktopPlayerControls.KEYBOARD_AND_MOUSE => new KeyboardAndMouseInputDriver(),
                DesktopPlayerControls.MOUSE_CAMERA_DRAG => new MouseCameraDragInputDriver(),
                DesktopPlayerControls.MOUSE => new MouseInputDriver(),
                _ => new PlayerInputDriver(),
            };
            driver.Options = options;
            return driver;
        }

        /// <summary>
        /// Keyboard and mouse need both devices, the mouse schemes a mouse, and NONE nothing.
        /// </summary>
        public static bool HasRequiredDevices(DesktopPlayerControls controls)
        {
            return controls switch
            {
                DesktopPlayerControls.NONE => true,
                DesktopPlayerControls.KEYBOARD_AND_MOUSE => Keyboard.current != null && Mouse.current != null,
                _ => Mouse.current != null,
            };
        }

        public void OnAwake(Transform player, Camera camera)
        {
            Player = player;
            Camera = camera;
        }

        public virtual void OnEnable() { }

        public virtual void OnDisable() { }

        public virtual void OnDestroy() { }

        public virtual void OnUpdate(Transform player) { }

        public virtual void OnLateUpdate(Transform player) { }

        public virtual void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            Player.SetPositionAndRotation(position, rotation);
        }

        /// <summary>
        /// Levels the camera again.
        /// </summary>
        public virtual void Reset()
        {
            Camera.transform.localRotation = Quaternion.identity;
        }

        public void OverrideInputControlOptions(PlayerInputControlOptions options)
        {
            Options = options;
        }

        /// <summary>
        /// Turns the player about the vertical axis and tilts the camera, which stops short of
        /// looking straight up or down.
        /// </summary>
        protected void Look(Transform player, Vector2 mouseDelta)
        {
            Vector2 angles = mouseDelta * Options.lookSensitivity;
            player.rotation = Quaternion.Euler(0f, angles.x, 0f) * player.rotation;
            float pitch = Camera.transform.localEulerAngles.x;
            pitch = (pitch > 180f ? pitch - 360f : pitch) - angles.y;
            Camera.transform.localRotation = Quaternion.Euler(Mathf.Clamp(pitch, -MAX_PITCH, MAX_PITCH), 0f, 0f);
        }
    }
}
