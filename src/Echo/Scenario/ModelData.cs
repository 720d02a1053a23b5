using System;

namespace Echo.Scenario
{
    /// <summary>
    /// An environment (3D or 2D model) scenarios take place in. A 3D model lists its 2D versions as
    /// variants, which are models of their own too. default(ModelData) stands for "none".
    /// </summary>
    [Serializable]
    public struct ModelData
    {
        public string modelIdentifier;
        public ModelContent modelContent;

        public bool Is2D()
        {
            return modelContent.modelType == "2D";
        }

        public bool HasVariants()
        {
            return modelContent.variants != null && modelContent.variants.Length > 0;
        }
    }

    [Serializable]
    public struct ModelContent
    {
        public string title;
        public string description;
        public string imageFileName;
        /// <summary>
        /// "3D" or "2D".
        /// </summary>
        public string modelType;
        public ModelVariant[] variants;
    }

    [Serializable]
    public struct ModelVariant
    {
        public string modelIdentifier;
    }
}
