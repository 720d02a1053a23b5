using System;
using System.Collections.Generic;
using Echo.AI;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    /// <summary>
    /// An interactable of the scenario being played: its data, the component in the scene and the
    /// instances of its parameters, whose changes it raises as change JSON.
    /// </summary>
    public class InteractableInstance
    {
        public event Action<JObject> ParameterChanged;
        public event Action<JObject> ParameterCanceledFieldChange;

        private readonly InteractableData _data;
        private readonly List<ParameterInstance> _parameters = new List<ParameterInstance>();
        private int _controllerActorNumber = -1;

        public InteractableInstance(InteractableData data, InteractableComponent component)
        {
            _data = data;
            Component = component;
            foreach (ParameterData parameterData in data.interactableContent?.parameters ?? new List<ParameterData>())
            {
                var parameter = new ParameterInstance(parameterData);
                parameter.Changed += OnParameterChanged;
                parameter.ChangeCanceled += OnParameterChangeCanceled;
                _parameters.Add(parameter);
            }
        }

        public InteractableComponent Component { get; }

        public string Identifier => _data.interactableIdentifier;

        public string Title => _data.interactableContent.title;

        public string Description => _data.interactableContent.meta.description;

        /// <summary>
        /// The actions AI characters may take on it.
        /// </summary>
        public AICharacterActionType AIInteraction => _data.interactableContent.meta.aiInteraction;

        public ParameterController Controller { get; private set; }

        /// <returns>
        /// An instance of the component's interactable in the loaded catalogue; null when the
        /// catalogue does not hold it.
        /// </returns>
        public static InteractableInstance FromComponent(InteractableComponent component)
        {
            InteractableData data = EchoApp.GetSharedSystem<InteractableSystem>().GetInteractableByIdentifier(component.Identifier);
            return data.IsValid() ? new InteractableInstance(data, component) : null;
        }

        /// <summary>
        /// Makes this the instance of its component, played by the given app.
        /// </summary>
        public void Link(ParameterController controller)
        {
            Controller = controller;
            Component.Instance = this;
        }

        /// <summary>
        /// The parameters start from their defaults, and their changes are the given player's.
        /// </summary>
        public void InitializeParametersForParticipant(int controllerActorNumber)
        {
            _controllerActorNumber = controllerActorNumber;
            ReInitializeParametersForParticipant();
        }

        public void ReInitializeParametersForParticipant()
        {
            _parameters.ForEach(parameter => parameter.Reset());
        }

        /// <summary>
        /// Sets every parameter to its default as the scenario's initialization, raising each change.
        /// </summary>
        public void InitializeDefaultValues()
        {
            _parameters.ForEach(parameter => parameter.SetValue(null, ChangeType.SCENARIO_INITIALIZED_DEFAULT_VALUE));
        }

        public ParameterInstance GetParameter(string title)
        {
            return _parameters.Find(parameter => parameter.Title == title);
        }

        public void Update()
        {
            _parameters.ForEach(parameter => parameter.Update());
        }

        public void PauseParameters()
        {
            _parameters.ForEach(parameter => parameter.SetRunning(false));
        }

        public void ContinueParameters()
        {
            _parameters.ForEach(parameter => parameter.SetRunning(true));
        }

        public void StopParameters()
        {
            _parameters.ForEach(parameter => parameter.SetRunning(false, false));
        }

        public void OnParameterUpdateReceivedForParticipant(ChangeInfo change)
        {
            GetParameter(change.parameterTitle)?.Receive(change.value);
        }

        private void OnParameterChanged(ParameterInstance parameter, ChangeType changeType)
        {
            ParameterChanged?.Invoke(JObject.FromObject(new ChangeInfo
            {
                interactableIdentifier = Identifier,
                parameterTitle = parameter.Title,
                value = parameter.GetCurrentJValue(),
                changeType = changeType,
                ownerActorNumber = _controllerActorNumber,
            }));
        }

        private void OnParameterChangeCanceled(ParameterInstance parameter)
        {
            ParameterCanceledFieldChange?.Invoke(JObject.FromObject(new ChangeCancelationInfo
            {
                interactableIdentifier = Identifier,
                parameterTitle = parameter.Title,
                value = parameter.GetCurrentJValue(),
            }));
        }
    }
}
