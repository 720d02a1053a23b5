namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// One of the angles a snapping rotary knob stops at.
    /// </summary>
    public readonly struct AngleSnapValue
    {
        public AngleSnapValue(string id, float angle)
        {
            Id = id;
            Angle = angle;
        }

        public string Id { get; }
        public float Angle { get; }
    }
}
