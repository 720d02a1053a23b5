/*
 * Base for every node that can be dragged on the scenario editor canvas. Awake caches its
 * transform, canvas, connectors and menu manager. Initialize must then supply the data entry and
 * the editor manager, because selection, removal, connector setup and the end of a drag all use
 * them. InitializeFromCreationData rebuilds saved relations through the connector on each recorded
 * side. Selection opens an information page chosen by the entry type. Removal passes through an
 * optional confirm popup. Dragging keeps an unsnapped position, shows it snapped to a 25-unit
 * grid, and stores the final position in the builder.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// This class represents all elements that can be dragged around on the node UI <br/>
    /// Subclasses will add editable properties <br/>
    /// Each <c>CreateNodeBase</c> has a corresponding <c>CreateDataEntry</c>
    /// containing the values to be saved to the database.
    /// </summary>
    public abstract class CreateNodeBase : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// These are collected once in Awake from child objects; GetComponentsInChildren leaves out
        /// inactive children by default.
        /// </summary>
        public CreateRelationConnector[] Connectors { get; private set; }
        protected ScenarioEditorUIManager ScenarioEditorUIManager { get; private set; }

        public CreateDataEntry DataEntry { get; private set; }

        [SerializeField]
        [Header("Base UI")]
        GameObject _removeButton;

        [SerializeField]
        Toggle _toggle;

        public RectTransform RectTransform
        {
            get { return _rectTransform; }
        }

        public bool IsMoving { get; private set; }

        protected abstract LocalizedString RemovalPopupTitle { get; }
        protected abstract LocalizedString RemovalPopupText { get; }

        RectTransform _rectTransform;
        Canvas _canvas;

        protected CreateMenuManager _createMenuManager;

        Vector2 _gridSize = new Vector2(25, 25);
        /// <summary>
        /// Unsnapped drag position. Keeping it separate means small deltas are not lost to
        /// rounding: moves of 10 units per event leave the node in place until the total passes
        /// 12.5.
        /// </summary>
        Vector2 _rawPos;

        protected virtual void Awake()
        {
            // The cast throws if the node is not on a RectTransform.
            _rectTransform = (RectTransform)transform;
            _canvas = GetComponentInParent<Canvas>();
            Connectors = GetComponentsInChildren<CreateRelationConnector>();
            // The menu manager supplies the popup used for removal.
            _createMenuManager = GetComponentInParent<CreateMenuManager>();
        }

        protected virtual void Start()
        {
            // Listening starts in Start, so toggle changes before then are not handled.
            _toggle.onValueChanged.AddListener(SelectNode);
            _removeButton.SetActive(false);
        }

        public virtual void Initialize(CreateDataEntry entry, ScenarioEditorUIManager manager)
        {
            DataEntry = entry;
            ScenarioEditorUIManager = manager;

            // With a shared group, selecting one node deselects the others.
            _toggle.group = ScenarioEditorUIManager.ToggleGroup;

            foreach (CreateRelationConnector connector in Connectors)
            {
                connector.Initialize(manager);
            }
        }

        /// <summary>
        /// Called after all new nodes have been created and are ready to connect.
        /// </summary>
        public void InitializeFromCreationData()
        {
            InitializeConnectorsFromCreationData();
        }

        void InitializeConnectorsFromCreationData()
        {
            // Nodes without connectors skip the builder lookup.
            if (Connectors.Length == 0) return;

            foreach (var data in ScenarioEditorUIManager.NodeEditor.builder.GetRelationCreationDataForParent(DataEntry.Identifier))
            {
                // The stored connector index is cast to ConnectorSide to find the matching
                // connector.
                GetConnectorAtSide((ConnectorSide)data.parentConnector).InitializeFromCreationData(data);
            }
        }

        /// <summary>
        /// Returns the first connector on the given side, or null when none matches.
        /// </summary>
        public CreateRelationConnector GetConnectorAtSide(ConnectorSide side)
        {
            foreach (CreateRelationConnector connector in Connectors)
            {
                if (connector.Side == side) return connector;
            }
            return null;
        }

        /// <summary>
        /// Called when this node is confirmed to be the new selected node. <br/>
        /// Propagates to subclasses for other information pages
        /// </summary>
        /// <param name="selected"></param>
        public void SelectNode(bool selected)
        {
            // Toggle changes are ignored while the node is being dragged.
            if (IsMoving) return;
            if (selected)
            {
                ScenarioEditorUIManager.NodeEditor.SetSelectedNode(this);
            }
            _removeButton.SetActive(selected);

            // Only these entry types open a page; for any other type only the remove button
            // changes.
            switch (DataEntry)
            {
                case InteractableCreateDataEntry:
                    ScenarioEditorUIManager.OpenInteractableInformationPage(selected);
                    break;
                case RelationLinkDataEntry:
                    ScenarioEditorUIManager.OpenRelationLinkInformationPage(selected);
                    break;
                case AICharacterCreateDataEntry:
                    ScenarioEditorUIManager.OpenCharacterInformationPage(selected);
                    break;
            }
        }
        /// <summary>
        /// Remove from graph first, then call base function to delete object.
        /// </summary>
        public virtual void RemoveNode()
        {
            OnRemoveBaseNode();
        }

        /// <summary>
        /// Called when Remove Node method is called.
        /// </summary>
        void OnRemoveBaseNode()
        {
            Popup popup = _createMenuManager.defaultPopup;

            if(popup != null)
            {
                //open the page
                popup.OpenWithLocalizedText(RemovalPopupTitle, RemovalPopupText, true);
                // The popup clears its handlers when it opens and closes, so only this request's
                // confirm removes the node.
                popup.onButtonConfirm += ConfirmRemoveNode;

            }
            else // You got lucky. just wipe without popup
            {
                Debug.Log("Popup not found");
                ConfirmRemoveNode();
            }
        }
        void ConfirmRemoveNode()
        {
            // Subclasses run their cleanup before the node is deselected and its relations are
            // cleared.
            OnBeforeRemoval();

            //remove it
            SelectNode(false);
            // After the node is deselected, which closes its page and hides the button, its
            // relations are cleared before the editor removes the node.
            foreach(CreateRelationConnector connector in Connectors)
            {
                connector.ClearRelations();
            }
            ScenarioEditorUIManager.NodeEditor.RemoveNode(this);
        }

        protected virtual void OnBeforeRemoval()
        {

        }

        #region IPointerDownHandler
        public void OnPointerDown(PointerEventData eventData)
        {

        }
        #endregion

        #region IBeginDragHandler
        public void OnBeginDrag(PointerEventData eventData)
        {
            // Setting IsMoving makes SelectNode ignore toggles for the rest of the drag.
            IsMoving = true;
            _rawPos = _rectTransform.anchoredPosition;
        }

        #endregion

        #region IDragHandler
        public void OnDrag(PointerEventData eventData)
        {
            // Screen pixels are divided by the canvas scale to give canvas units, so at a scale of
            // 2 a move of 20 pixels becomes 10 units.
            _rawPos += eventData.delta / _canvas.scaleFactor;
            _rectTransform.anchoredPosition = SnapToGrid(_rawPos);
        }
        #endregion

        #region IEndDragHandler
        public void OnEndDrag(PointerEventData eventData)
        {
            IsMoving = false;
            _rectTransform.anchoredPosition = SnapToGrid(_rawPos);

            // The position is saved only when the drag ends, not on every move.
            ScenarioEditorUIManager.NodeEditor.builder.UpdateNodePosition(DataEntry, _rectTransform.anchoredPosition);
        }
        #endregion

        #region IPointerEnterHandler
        public void OnPointerEnter(PointerEventData eventData)
        {

        }
        #endregion

        #region IPointerExitHandler
        public void OnPointerExit(PointerEventData eventData)
        {

        }
        #endregion

        Vector2 SnapToGrid(Vector2 pos)
        {
            Vector2 origin = Vector2.zero;
            // For example, x = 37 gives 1.48, which rounds to 1 and snaps to 25, while x = 38
            // gives 1.52 and snaps to 50. Mathf.Round rounds halves to even, so x = 12.5 snaps to
            // 0.
            float snappedX = Mathf.Round((pos.x - origin.x) / _gridSize.x) * _gridSize.x + origin.x;
            float snappedY = Mathf.Round((pos.y - origin.y) / _gridSize.y) * _gridSize.y + origin.y;
            return new Vector2(snappedX, snappedY);
        }
    }

}
