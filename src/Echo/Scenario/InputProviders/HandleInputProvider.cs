using Echo.Scenario.Extension;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Input from a handle, such as a lever, that is pushed to its minimum or its maximum.
    /// </summary>
    public abstract class HandleInputProvider : InputProvider<HandleState>
    {
        public abstract override void OverrideState(HandleState newValue);

        protected void InvokeOnMinEvent(ParameterInputSource source) => InvokeStateChanged(HandleState.AtMin, source);

        protected void InvokeOnMaxEvent(ParameterInputSource source) => InvokeStateChanged(HandleState.AtMax, source);
    }
}
