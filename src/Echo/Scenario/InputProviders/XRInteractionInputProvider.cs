using Echo.Scenario.Extension;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Input from an interaction made with a held item: started, performed each frame, ended.
    /// </summary>
    public abstract class XRInteractionInputProvider : InputProvider<XRInteractionState>
    {
        public abstract override void OverrideState(XRInteractionState newValue);

        protected void OnInteractionStarted(ParameterInputSource source) => InvokeStateChanged(XRInteractionState.Started, source);

        protected void OnInteractionPerformed(ParameterInputSource source) => InvokeStateChanged(XRInteractionState.Performed, source);

        protected void OnInteractionEnded(ParameterInputSource source) => InvokeStateChanged(XRInteractionState.Ended, source);
    }
}
