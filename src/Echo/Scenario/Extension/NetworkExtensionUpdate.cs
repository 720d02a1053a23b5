namespace Echo.Scenario.Extension
{
    /// <summary>
    /// The kind of change a network extension shares, sent as a byte.
    /// </summary>
    public enum NetworkExtensionUpdate : byte
    {
        SNAP_ZONE_SNAP,
        SNAP_ZONE_DETACH,
    }
}
