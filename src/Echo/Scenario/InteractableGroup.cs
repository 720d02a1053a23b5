using System;

namespace Echo.Scenario
{
    /// <summary>
    /// A folder of the interactable library.
    /// </summary>
    [Serializable]
    public struct InteractableGroup
    {
        public int id;
        public InteractableGroupContent groupContent;
    }

    [Serializable]
    public class InteractableGroupContent
    {
        public string name;
        public bool usesGroupImage;
        public string imageFileName;
    }
}
