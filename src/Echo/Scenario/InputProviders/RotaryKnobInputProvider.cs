using Echo.Scenario.Extension;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Input from a knob that turns smoothly, reporting its angle, or stops at snap angles.
    /// </summary>
    public abstract class RotaryKnobInputProvider : InputProvider<float>
    {
        public abstract bool IsSmooth { get; }

        public abstract override void OverrideState(float newValue);

        public abstract AngleSnapValue[] GetAngleSnapValues();

        /// <summary>
        /// The snap angles are told apart by their index, counted from the knob's minimum.
        /// </summary>
        protected string GetSnapValueId(int index) => index.ToString();

        protected void InvokeOnUpdate(float angle, ParameterInputSource source) => InvokeStateChanged(angle, source);
    }
}
