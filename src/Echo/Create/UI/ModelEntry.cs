using System;
using Echo.Scenario;
using UnityEngine;

namespace Echo.Create.UI
{
    /// <summary>
    /// A model as a tile shows it: its data and its picture.
    /// </summary>
    [Serializable]
    public class ModelEntry
    {
        public ModelData data;
        public Texture2D thumbnail;
    }
}
