using Echo.Scenario.Extension;
using Echo.Scenario.State;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Input from a button that is pressed, held and released.
    /// </summary>
    public abstract class ButtonInputProvider : InputProvider<ButtonState>
    {
        protected void InvokePressEvent(ParameterInputSource source) => InvokeStateChanged(ButtonState.Pressed, source);

        protected void InvokeHeldEvent(ParameterInputSource source) => InvokeStateChanged(ButtonState.Held, source);

        protected void InvokeReleaseEvent(ParameterInputSource source) => InvokeStateChanged(ButtonState.Released, source);
    }
}
