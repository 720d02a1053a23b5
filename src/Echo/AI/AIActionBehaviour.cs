/*
 * Turns actions parsed from the AI conversation into visible behaviour: pointing at, highlighting
 * or explaining an interactable from the scenario, named by its title. Awake subscribes to the
 * conversation behaviour's ResponseActionProcessed event, and OnResponseActionProcessed parses the
 * action name and hands it to a handler. The handler looks up the interactable and starts a
 * coroutine. Each action's Coroutine field doubles as its busy flag, and IsBusy is true while any
 * of them is non-null. OnInitialize must run before an explain action, because it sets the message
 * board that the explain routine polls. OnStopBehaviour stops whichever actions are active.
 */
using System;
using System.Collections;
using static System.StringComparison;
using System.Threading;
using System.Threading.Tasks;
using Echo.AI;
using Echo.Scenario;
using OpenAI.Assistants;
using UnityEngine;
using UnityEngine.AI;
using Utils;

namespace Echo.AI
{
    public partial class AIActionBehaviour : MonoBehaviour, IAICharacterBehaviour
    {
        /// <summary>
        /// The name is hashed once, so Animator calls can pass an int instead of the string.
        /// </summary>
        protected static readonly int PointAnimationId = Animator.StringToHash("Point");

        /// <summary>
        /// _pointingTurnDistance is both how far toward the target RunPointActionOnTarget steps and
        /// the radius it samples the NavMesh within around that point.
        /// </summary>
        [Header("Pointing")]
        [SerializeField] 
        private float _pointingTurnDistance = 1.0f;
        [SerializeField] 
        private float _pointingDuration = 4.0f;

        /// <summary>
        /// _highlightDuration is the number of seconds HighlightActionRoutine waits before
        /// destroying its Outline, and _highlightOutlineWidth is copied onto each new Outline.
        /// </summary>
        [Header("Highlighting")]
        [SerializeField]
        private float _highlightDuration = 4.0f;
        [SerializeField]
        private float _highlightOutlineWidth = 5.0f;

        // Character specific components
        private AICharacterComponent _characterComponent;
        private AIConversationBehaviour _conversationBehaviour;
        /// <summary>
        /// Set in OnInitialize from the shared AIChatSystem, not in Awake, so it is null until the
        /// skin has been initialized.
        /// </summary>
        private AIChatMessageBoard _chatMessageBoard;
        
        // Scene specific components
        private IScenarioDataProvider _scenarioDataProvider;
        /// <summary>
        /// Taken from the skin in OnInitialize, not from this GameObject.
        /// </summary>
        protected Animator _animator;
        private NavMeshAgent _navMeshAgent;

        // Action coroutines
        private Coroutine _pointingRoutine;
        /// <summary>
        /// These fields are what IsHighlighting and IsExplaining test, so a routine counts as
        /// running until its field is set back to null.
        /// </summary>
        private Coroutine _highlightActionRoutine;
        private Coroutine _explainActionRoutine;

        // Action objects
        private Outline _highlightOutline;

        // Cancellation
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Tolerance passed to TransformUtility.IsLookingAt. When the character is not looking at
        /// the target within it, the point routine is told to turn around.
        /// </summary>
        private const float LOOK_AT_MARGIN = 10.0f;

        public bool IsBusy => IsPointing || IsHighlighting || IsExplaining;
        /// <summary>
        /// Always false, because this behaviour needs no setup that callers must wait for.
        /// </summary>
        public bool IsInitializing => false;

        private bool IsPointing => _pointingRoutine != null;
        private bool IsHighlighting => _highlightActionRoutine != null;
        private bool IsExplaining => _explainActionRoutine != null;

        /// <summary>
        /// NavMeshAgent, AICharacterComponent and AIConversationBehaviour must be on the same
        /// GameObject. The subscription dereferences the conversation behaviour straight away.
        /// </summary>
        protected virtual void Awake()
        {
            _navMeshAgent = GetComponent<NavMeshAgent>();
            _characterComponent = GetComponent<AICharacterComponent>();
            _conversationBehaviour = GetComponent<AIConversationBehaviour>();

            _conversationBehaviour.ResponseActionProcessed += OnResponseActionProcessed;
        }

        public void OnInitialize(GameObject skin)
        {
            _animator = skin.GetComponent<Animator>();
            
            AIChatSystem chatSystem = EchoApp.GetSharedSystem<AIChatSystem>(false);
            _chatMessageBoard = chatSystem.MessageBoard;
        }

        public void OnConversationStart(PlayerConversationBehaviour player) { }

        public void OnConversationEnd() { }

        /// <summary>
        /// Only active actions are cleaned up, and each CleanupCoroutine call clears its field, so
        /// IsBusy becomes false afterwards.
        /// </summary>
        public void OnStopBehaviour()
        {
            // Every active action is stopped: pointing, highlighting and explaining.
            if (IsPointing)
            {
                MonoBehaviourUtility.CleanupCoroutine(this, ref _pointingRoutine);
                
                // Halts any movement that the point routine started on the agent.
                _navMeshAgent.isStopped = true;
            }
            
            if (IsHighlighting)
            {
                MonoBehaviourUtility.CleanupCoroutine(this, ref _highlightActionRoutine);

                if (_highlightOutline is not null)
                {
                    // Remove the outline
                    MonoBehaviourUtility.Destroy(_highlightOutline);
                }
            }
            
            if (IsExplaining)
            {
                MonoBehaviourUtility.CleanupCoroutine(this, ref _explainActionRoutine);
                // Stopping the coroutine does not stop the explanation Task it started, so the
                // token is cancelled as well.
                _cancellationTokenSource?.Cancel();
            }
        }

        /// <summary>
        /// The name is upper-cased before parsing, so "point" becomes "POINT" and matches POINT. A
        /// name that fails to parse is logged and dropped. A parsed value that matches none of the
        /// three cases, such as NONE or a comma-separated list like "POINT, HIGHLIGHT" that
        /// Enum.TryParse combines into one value, does nothing.
        /// </summary>
        protected virtual void OnResponseActionProcessed(AICharacterAction action)
        {
            string actionName = action.action.ToUpperInvariant();
            if (!Enum.TryParse(typeof(AICharacterActionType), actionName, out object actionDataType))
            {
                Debug.LogError($"Failed to parse action {action.action}.");
                return;
            }
            
            switch ((AICharacterActionType)actionDataType)
            {
                case AICharacterActionType.POINT:
                    OnPointActionProcessed(action);
                    break;
                case AICharacterActionType.HIGHLIGHT:
                    OnHighlightActionProcessed(action);
                    break;
                case AICharacterActionType.EXPLAIN:
                    OnExplainActionProcessed(action);
                    break;
                
            }
        }

        protected void OnPointActionProcessed(AICharacterAction action)
        {
            InteractableComponent component = GetComponentFromActionObjectName(action.objectName);

            if (component == null)
            {
                Debug.LogError($"Failed to find component for interactable with name {action.objectName}.");
                return;
            }
            
            RunPointActionOnTarget(component);
        }

        /// <summary>
        /// Picks a NavMesh point one step toward the target and starts the point routine there. For
        /// example, with the character at (0,0,0), the target at (5,0,0) and a distance of 1, it
        /// samples around (1,0,0) within radius 1 on all areas (~0). If no point is found, it logs
        /// and the character does not move.
        /// </summary>
        private void RunPointActionOnTarget(InteractableComponent target)
        {
            Transform characterTransform = _navMeshAgent.transform;
            Transform targetTransform = target.transform;
            Vector3 characterPosition = characterTransform.position;
            
            // Calculate the direction towards the object
            Vector3 directionTowardsObject = (targetTransform.position - characterPosition).normalized;
            
            // Position close to the object facing it
            if (!NavMesh.SamplePosition(characterPosition + directionTowardsObject * _pointingTurnDistance, out NavMeshHit navMeshHit, _pointingTurnDistance, ~0))
            {
                Debug.LogError($"Failed to find a valid position to point at {target.name}.");
                return;
            }

            // True when the character does not already face the target within LOOK_AT_MARGIN.
            bool requiresTurnAround = !TransformUtility.IsLookingAt(characterTransform, targetTransform, LOOK_AT_MARGIN);
            
            _pointingRoutine = StartCoroutine(PointActionRoutine(navMeshHit.position, requiresTurnAround));
        }

        protected void OnHighlightActionProcessed(AICharacterAction action)
        {
            InteractableComponent component = GetComponentFromActionObjectName(action.objectName);

            if (component == null)
            {
                Debug.LogError($"Failed to find component for interactable with name {action.objectName}.");
                return;
            }
            
            RunHighlightActionOnTarget(component);
        }

        protected void OnExplainActionProcessed(AICharacterAction action)
        {
            InteractableComponent component = GetComponentFromActionObjectName(action.objectName);

            if (component == null)
            {
                Debug.LogError($"Failed to find component for interactable with name {action.objectName}.");
                return;
            }
            
            RunExplainAction(component);
        }

        /// <summary>
        /// If there is no processor, the request is dropped without logging.
        /// </summary>
        private void RunExplainAction(InteractableComponent target)
        {
            // Retrieve the conversation processor to handle the explanation
            ConversationProcessor processor = _conversationBehaviour.Processor;
            if (processor == null)
            {
                return;
            }
            
            // A newer explanation replaces one still running, which is stopped with its task.
            MonoBehaviourUtility.CleanupCoroutine(this, ref _explainActionRoutine);
            _cancellationTokenSource?.Cancel();
            // The linked token source is recreated inside the routine, not here.
            _explainActionRoutine = StartCoroutine(ExplainActionRoutine(target, processor));
        }

        private void RunHighlightActionOnTarget(InteractableComponent target)
        {
            _highlightActionRoutine = StartCoroutine(HighlightActionRoutine(target));
        }

        private IEnumerator HighlightActionRoutine(InteractableComponent target)
        {
            // A fresh Outline is added on every highlight, and each routine removes its own. A
            // second highlight started before the first ends takes over the fields.
            Outline outline = _highlightOutline = target.gameObject.AddComponent<Outline>();
            _highlightOutline.OutlineColor = AIChatSystem.DefaultAITextColor;
            _highlightOutline.OutlineMode = Outline.Mode.OutlineAll;
            _highlightOutline.OutlineWidth = _highlightOutlineWidth;
            
            yield return WaitFor.Seconds(_highlightDuration);
            
            Destroy(outline);
            // Only the routine that still owns the fields clears them. An older routine that a
            // newer highlight replaced removes just its own outline, so IsHighlighting stays true
            // until the newest highlight ends.
            if (_highlightOutline != outline)
            {
                yield break;
            }

            _highlightOutline = null;
            _highlightActionRoutine = null;
        }

        /// <summary>
        /// Waits for displayed text and any late reaction to finish first, so the explanation
        /// follows them in the chat.
        /// </summary>
        private IEnumerator ExplainActionRoutine(InteractableComponent target, ConversationProcessor processor)
        {
            // Wait until all text is displayed
            while (_chatMessageBoard.HasPendingPartialText || _conversationBehaviour.IsGivingLateReaction)
            {
                yield return null;
            }
            
            // Run the conversation processor until it's finished
            _cancellationTokenSource?.Dispose();
            // Linking to destroyCancellationToken also cancels the run when this component is
            // destroyed. The previous source was already cancelled by RunExplainAction or
            // OnStopBehaviour, and it is disposed here.
            _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(destroyCancellationToken);
            AssistantResponse assistantData = _characterComponent.AssistantData;
            ExplanationRunner runner = processor.GetInteractableExplainer(assistantData, target, _characterComponent);
            // With no runner, an already completed task lets the routine go straight to waiting
            // for text.
            Task explanationTask = runner?.Run(_cancellationTokenSource.Token) ?? Task.CompletedTask;

            // IsCompleted is also true for faulted or cancelled tasks, so the loop ends in every
            // one of those cases.
            while (!explanationTask.IsCompleted)
            {
                yield return null;
            }
            
            // Wait until the content is fully read
            while (_chatMessageBoard.HasPendingPartialText)
            {
                yield return null;
            }
            
            // The field is cleared only here, so IsExplaining stays true through all three waits.
            _explainActionRoutine = null;
        }

        /// <summary>
        /// Returns the first interactable whose Title equals objectName under ordinal,
        /// case-insensitive comparison and whose AIInteraction is not NONE. It returns null when
        /// none matches.
        /// </summary>
        private InteractableComponent GetComponentFromActionObjectName(string objectName)
        {
            if (_scenarioDataProvider == null)
            {
                // Resolved on the first lookup and cached afterwards.
                _scenarioDataProvider = Echo.Shared.TaggedGameObjects.Provider.GetComponent<IScenarioDataProvider>(true);
            }

            foreach (InteractableInstance data in _scenarioDataProvider.GetInteractables())
            {
                // Skip interactables that don't allow AI interaction
                if (data.AIInteraction == AICharacterActionType.NONE)
                {
                    continue;
                }
                
                if (!string.Equals(data.Title, objectName, OrdinalIgnoreCase))
                {
                    continue;
                }

                return data.Component;
            }

            // Failed to find an interactable
            return null;
        }
    }
}
