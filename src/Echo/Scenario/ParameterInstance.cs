using System;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    /// <summary>
    /// A parameter of an interactable in a scenario being played, with its current value, held in
    /// the parameter's data type. The scenario's value is the last one the scenario set (a default,
    /// its own or one received); a user's or simulated value stands in front of it until the
    /// scenario sets another or the change is taken back. A user's input enters the scenario on
    /// its next tick, and only while the parameter runs.
    /// </summary>
    public class ParameterInstance
    {
        public event Action<ParameterInstance, ChangeType> Changed;
        public event Action<ParameterInstance> ChangeCanceled;

        private JValue _value;
        private JValue _scenarioValue;
        private JValue _input;
        private bool _isRunning = true;

        public ParameterInstance(ParameterData data)
        {
            Data = data;
            Reset();
        }

        public ParameterData Data { get; }

        public string Title => Data.title;

        /// <summary>
        /// Set when the guide extended this parameter over the network.
        /// </summary>
        public bool IsNetworkExtended { get; set; }

        public JValue GetCurrentJValue()
        {
            return _value;
        }

        public void Input(JToken value)
        {
            if (_isRunning)
            {
                _input = ToJValue(value);
            }
        }

        public void Update()
        {
            if (_input == null)
            {
                return;
            }

            JValue input = _input;
            _input = null;
            SetValue(input, ChangeType.USER_VALUE);
        }

        public void SetValue(JToken value, ChangeType changeType)
        {
            _value = ToJValue(value);
            if (changeType != ChangeType.USER_VALUE && !changeType.IsLocalChange())
            {
                _scenarioValue = _value;
            }

            Changed?.Invoke(this, changeType);
        }

        /// <summary>
        /// A value the scenario set elsewhere (on the guide); it is not raised again.
        /// </summary>
        public void Receive(JToken value)
        {
            _value = _scenarioValue = ToJValue(value);
        }

        /// <summary>
        /// Calls off the user's change: the value goes back to the scenario's.
        /// </summary>
        public void CancelChange()
        {
            Revert();
            ChangeCanceled?.Invoke(this);
        }

        /// <summary>
        /// Takes back a user's or simulated value quietly.
        /// </summary>
        public void Revert()
        {
            _input = null;
            _value = _scenarioValue;
        }

        /// <summary>
        /// Paused, the parameter takes no new input but keeps the one pending; stopped, it drops it.
        /// </summary>
        public void SetRunning(bool isRunning, bool keepInput = true)
        {
            _isRunning = isRunning;
            _input = keepInput ? _input : null;
        }

        /// <summary>
        /// Back to the default value of its type (false, 0 or empty), running.
        /// </summary>
        public void Reset()
        {
            _value = _scenarioValue = ToJValue(null);
            _input = null;
            _isRunning = true;
        }

        private JValue ToJValue(JToken value)
        {
            bool none = value == null || value.Type == JTokenType.Null;
            return ParameterUtility.GetDataType(Data) switch
            {
                ParameterDataType.BOOLEAN => new JValue(!none && value.ToObject<bool>()),
                ParameterDataType.FLOAT => new JValue(none ? 0f : value.ToObject<float>()),
                ParameterDataType.INT => new JValue(none ? 0 : value.ToObject<int>()),
                _ => new JValue(none ? string.Empty : value.ToString()),
            };
        }
    }
}
