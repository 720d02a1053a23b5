/*
 * Holds the choice as three strings (interactable identifier, parameter title, value) and redraws
 * both dropdowns and the value field from them in Show, which initializing, loading stored data
 * and picking a dropdown option all go through; a typed value only updates Value. The candidate
 * interactables come from the relation in the protected Initialize, and Show reads them, so
 * Initialize has to run before any Show; the chosen interactable itself is looked up in the global
 * EchoCreate list. Subclasses only decide what a change means, through OnChanged.
 */
using System.Collections.Generic;
using System.Linq;
using Echo.Scenario;
using TMPro;
using UnityEngine;

namespace Echo.Create.UI
{
    /// <summary>
    /// A row of a relation about a parameter of an interactable: it offers the relation's
    /// interactables, the chosen one's configurable parameters and an input for the value. The
    /// value input's change event is wired to OnValueChanged.
    /// </summary>
    public abstract class RelationParameterListEntry : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown _interactableDropdown;
        [SerializeField] private TMP_Dropdown _parameterDropdown;
        [SerializeField] private CreateDynamicInputField _valueField;

        /// <summary>
        /// Options of the interactable dropdown in the same order, so a dropdown index maps
        /// straight into this array.
        /// </summary>
        private InteractableData[] _interactables;
        /// <summary>
        /// Configurable parameters of the current interactable, rebuilt by each Show; empty when
        /// the interactable has none, so parameter indexes always refer to this list.
        /// </summary>
        private List<ParameterData> _parameters;

        protected RelationListEntry Relation { get; private set; }
        protected string InteractableIdentifier { get; private set; }
        protected string ParameterTitle { get; private set; }
        protected string Value { get; private set; }

        protected virtual void OnEnable()
        {
            _interactableDropdown.onValueChanged.AddListener(OnInteractableChosen);
            _parameterDropdown.onValueChanged.AddListener(OnParameterChosen);
            _valueField.MediaBrowserButtonPressed += OpenMediaBrowser;
        }

        protected virtual void OnDisable()
        {
            _interactableDropdown.onValueChanged.RemoveListener(OnInteractableChosen);
            _parameterDropdown.onValueChanged.RemoveListener(OnParameterChosen);
            _valueField.MediaBrowserButtonPressed -= OpenMediaBrowser;
        }

        protected void Initialize(RelationListEntry relation, InteractableData interactable, ParameterData parameter)
        {
            Relation = relation;
            _interactables = relation.GetAvailableInteractables();
            Show(interactable.interactableIdentifier, parameter?.title, string.Empty);
        }

        /// <summary>
        /// Shows the choice without raising a change; an unknown parameter falls back to the
        /// interactable's first configurable one.
        /// </summary>
        protected void Show(string interactableIdentifier, string parameterTitle, string value)
        {
            InteractableData interactable = EchoCreate.interactables.GetInteractableByIdentifier(interactableIdentifier);
            _parameters = interactable.HasParameters() ? interactable.interactableContent.parameters.Where(ParameterUtility.GetConfigurable).ToList() : new List<ParameterData>();
            // With no configurable parameters, parameter stays null, so ParameterTitle becomes
            // null and the value field keeps its previous setup and text.
            ParameterData parameter = _parameters.Find(p => p.title == parameterTitle) ?? _parameters.FirstOrDefault();
            InteractableIdentifier = interactableIdentifier;
            ParameterTitle = parameter?.title;
            Value = value;

            // FindIndex gives -1 when the identifier is not among the relation's interactables,
            // and that index is passed to the dropdown as it is.
            SetOptions(_interactableDropdown, _interactables.Select(i => i.interactableContent.title), System.Array.FindIndex(_interactables, i => i.interactableIdentifier == interactableIdentifier));
            SetOptions(_parameterDropdown, _parameters.Select(p => p.title), _parameters.IndexOf(parameter));
            if (parameter != null)
            {
                _valueField.Initialize(parameter, ParameterUtility.GetDataType(parameter));
                _valueField.SetTextWithoutNotify(value);
            }
        }

        private static void SetOptions(TMP_Dropdown dropdown, IEnumerable<string> options, int index)
        {
            dropdown.ClearOptions();
            dropdown.AddOptions(options.ToList());
            dropdown.SetValueWithoutNotify(index);
        }

        private void OnInteractableChosen(int index)
        {
            // Choosing another interactable resets the parameter to its first configurable one and
            // clears the value, since the old title and value belonged to a different
            // interactable.
            Show(_interactables[index].interactableIdentifier, null, string.Empty);
            OnChanged();
        }

        private void OnParameterChosen(int index)
        {
            // A new parameter clears the value, because its data type and input configuration may
            // differ.
            Show(InteractableIdentifier, _parameters[index].title, string.Empty);
            OnChanged();
        }

        public void OnValueChanged(string value)
        {
            Value = value;
            OnChanged();
        }

        private void OpenMediaBrowser()
        {
            Relation.OpenMediaBrowser();
        }

        public void OnMediaBrowserExited()
        {
            _valueField.OnMediaBrowserExited();
        }

        protected abstract void OnChanged();
    }
}
