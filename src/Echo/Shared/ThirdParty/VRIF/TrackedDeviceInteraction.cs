namespace Echo.Shared.ThirdParty.VRIF
{
    /// <summary>
    /// What a tracked hand controller is busy with.
    /// </summary>
    public enum TrackedDeviceInteraction
    {
        NONE,
        HELD_ITEM_INTERACTION,
    }
}
