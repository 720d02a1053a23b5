namespace Echo.Scenario.Extension
{
    /// <summary>
    /// An object of the scene, such as a grabbable, that the other synchronized parts refer to by
    /// its identifier.
    /// </summary>
    public class TransformSynchronizationProvider : SynchronizationProvider
    {
    }
}
