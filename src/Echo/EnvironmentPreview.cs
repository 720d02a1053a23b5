/*
 * Applies one of several serialised environment presets to a shared material by setting its cube
 * map texture and rotation. It remembers the last non-default model identifier, so the choice can
 * be reapplied after the default has been shown.
 */
using System.Linq;
using UnityEngine;

namespace Echo
{
    public class EnvironmentPreview : MonoBehaviour
    {
        [Header("Materials")]
        [SerializeField]
        private Material _environmentMaterial;

        [Header("Textures")]
        [SerializeField]
        private EnvironmentPreset[] _environmentPresets;

        private string _currentModelId;

        private const string TEXTURE_PROPERTY_NAME = "_Tex";

        public void SelectEnvironment(string modelIdentifier)
        {
            // A null or empty identifier picks the first preset; otherwise the first preset whose
            // modelId matches is used.
            EnvironmentPreset targetEnvironment = string.IsNullOrEmpty(modelIdentifier) ? _environmentPresets[0] : _environmentPresets.FirstOrDefault(e => e.modelId == modelIdentifier);
            _environmentMaterial.SetTexture(TEXTURE_PROPERTY_NAME, targetEnvironment.cubeMap);
            _environmentMaterial.SetFloat("_Rotation", targetEnvironment.rotation);
            // Only non-default picks are remembered, so ShowDefaultEnvironment leaves the stored
            // choice in place for RestoreSelectedEnvironment.
            if (!targetEnvironment.IsDefault())
            {
                _currentModelId = modelIdentifier;
            }
        }

        public void ShowDefaultEnvironment()
        {
            SelectEnvironment(string.Empty);
        }

        public void RestoreSelectedEnvironment()
        {
            SelectEnvironment(_currentModelId);
        }

        [System.Serializable]
        private struct EnvironmentPreset
        {
            public string modelId;
            public Cubemap cubeMap;
            public int rotation;

            public readonly bool IsDefault()
            {
                return string.IsNullOrEmpty(modelId);
            }
        }
    }
}
