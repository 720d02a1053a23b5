namespace Echo.Shared.Player
{
    /// <summary>
    /// The desktop control schemes, from the one that needs no device to the richest. The order
    /// matters: DesktopPlayerController steps down it to a scheme whose devices are present.
    /// </summary>
    public enum DesktopPlayerControls
    {
        NONE,
        MOUSE,
        MOUSE_CAMERA_DRAG,
        KEYBOARD_AND_MOUSE,
    }
}
