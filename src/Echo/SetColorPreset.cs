/*
 * Applies a colour from a shared preset system to an Image and/or TMP_Text on the same object.
 * While enabled, it reapplies that colour whenever the system raises ColorChanged. The system is
 * fetched in Awake and again in OnValidate. Enabling, validating or changing the Color property
 * all end in SetColor, which calls the virtual OnSetColor. The toggle subclass picks between an on
 * and an off preset instead of the single one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo
{ 
    public class SetColorPreset : MonoBehaviour
    {
        [SerializeField]
        private ColorPresetSystem.ColorTypes color;

        public ColorPresetSystem.ColorTypes Color
        {
            get => color;
            set {
                // Skip equal values so that setting the same preset does not repaint.
                if (color == value) {
                    return;
                }
                color = value;
                SetColor();
            }
        }
        
        protected Image _image;
        protected TMP_Text _text;

        protected ColorPresetSystem _system;
        
        private void Awake()
        {
            _image = GetComponent<Image>();
            _text = GetComponent<TMP_Text>();
            _system = EchoApp.GetSharedSystem<ColorPresetSystem>(false);
        }

        public void SetColor()
        {
            OnSetColor();
        }

        protected virtual void OnSetColor()
        {
            if (_image != null)
            {
                _image.color = _system.GetPresetColor(color);
            }
                
            if (_text)
            {
                _text.color = _system.GetPresetColor(color);
            }
        }
        
        private void OnEnable()
        {
            // Without a preset system, nothing is painted and no handler is subscribed.
            if (_system == null)
            {
                return;
            }
            
            SetColor();

            // Paired with the unsubscribe in OnDisable so that a disabled object stops reacting to
            // colour changes.
            _system.ColorChanged += SetColor;
        }

        private void OnDisable()
        {
            if (_system == null)
            {
                return;
            }
            _system.ColorChanged -= SetColor;
        }

        private void OnValidate()
        {
            _system = EchoApp.GetSharedSystem<ColorPresetSystem>(false);

            if (_system != null)
            {
                SetColor();
            }
        }
    }
    
    public class SetColorPresetToggle : SetColorPreset
    {
        [SerializeField]
        private ColorPresetSystem.ColorTypes onColor;
        [SerializeField]
        private ColorPresetSystem.ColorTypes offColor;

        public bool isOn;

        protected override void OnSetColor()
        {
            if (_image != null)
            {
                _image.color = _system.GetPresetColor(isOn ? onColor : offColor);
            }
                
            if (_text)
            {
                _text.color = _system.GetPresetColor(isOn ? onColor : offColor);
            }
        }

        public void Toggle(bool on)
        {
            isOn = on;
            // Without a system, only isOn is stored; the colour is applied on the next SetColor.
            if (_system != null)
            {
                SetColor();
            }
        }
    }
}
