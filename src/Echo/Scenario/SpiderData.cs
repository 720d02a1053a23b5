using System;

namespace Echo.Scenario
{
    /// <summary>
    /// A relation link placed in a scenario: a node that links several interactables.
    /// </summary>
    [Serializable]
    public struct SpiderData
    {
        public string spiderIdentifier;
        public SpiderContent spiderContent;
    }

    [Serializable]
    public class SpiderContent
    {
        public string title;
    }
}
