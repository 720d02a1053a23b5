using System;
using System.Collections.Generic;
using Echo.AI;

namespace Echo.Scenario
{
    [Serializable]
    public class InteractableContent
    {
        public string title;
        public string imageFileName;
        public List<ParameterData> parameters;
        public InteractableMetaData meta;
    }

    [Serializable]
    public struct InteractableMetaData
    {
        public string description;
        /// <summary>
        /// The actions AI characters may take on the interactable.
        /// </summary>
        public AICharacterActionType aiInteraction;
    }
}
