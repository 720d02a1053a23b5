/*
 * A toggle-backed tile that holds one ModelData and a thumbnail. It forwards selection to the
 * EnvironmentSelectionUIManager among its parents, which it finds on each enable.
 */
using Echo.Scenario;
using Unity.XR.Oculus;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.My.UI
{
    public class EnvironmentTile : MonoBehaviour
    {
        [Header("Tile Components")]
        [SerializeField] private Image _environmentThumbnail;
        [SerializeField] private Toggle _toggle;
        private EnvironmentSelectionUIManager _environmentSelectionUIManager;

        public ModelData Data { get; private set; }

        private void OnEnable()
        {
            _environmentSelectionUIManager = GetComponentInParent<EnvironmentSelectionUIManager>();
        }

        public void SelectEnvironment()
        {
            _environmentSelectionUIManager.SelectEnvironment(this);
        }

        public void SetThumbnail(Sprite thumbnail)
        {
            _environmentThumbnail.sprite = thumbnail;
        }

        public void SetData(ModelData model)
        {
            Data = model;
        }

        /// <summary>
        /// A false result means the toggle was already on and no change event will fire, so the
        /// caller applies the selection itself.
        /// </summary>
        public bool Select()
        {
            if (_toggle.isOn)
            {
                return false;
            }

            _toggle.isOn = true;
            return true;
        }
    }
}
