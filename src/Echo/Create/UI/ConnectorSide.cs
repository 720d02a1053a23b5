namespace Echo.Create.UI
{
    /// <summary>
    /// The side of a graph node a relation connector sits on.
    /// </summary>
    public enum ConnectorSide
    {
        TOP,
        RIGHT,
        BOTTOM,
        LEFT,
    }
}
