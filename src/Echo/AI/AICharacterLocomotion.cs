using UnityEngine;
using UnityEngine.AI;
using CrazyMinnow.SALSA;

namespace Echo.AI
{
    [RequireComponent(typeof(Animator))]
    public class AICharacterLocomotion : MonoBehaviour
    {
        private float _velocitySmoothingTime = 0.1f;

        private NavMeshAgent _agent;
        private Transform _agentTransform;
        private Animator _animator;
        private Eyes _salsaEyes;

        private Vector2 _velocity;
        private Vector2 _smoothDeltaPosition;
        private Vector2 _filteredVelocity;
        private Vector2 _velocitySmoothingVelocity;
        private bool _isMoving;
        private GameObject _lookTargetObject;
        private Vector3 _previousDestination;

        private void Awake()
        {
            _agent = GetComponentInParent<NavMeshAgent>();
            _animator = GetComponent<Animator>();
            _salsaEyes = GetComponent<Eyes>();
            // The agent may sit on a parent, so it moves _agentTransform instead of this
            // Animator's own transform.
            _agentTransform = _agent.transform;

            // The animator drives the motion while the agent only plans it; OnAnimatorMove then
            // writes the root motion back to the agent.
            _animator.applyRootMotion = true;
            _agent.updatePosition = false;
            _agent.updateRotation = true;
        }

        private void Update()
        {
            // While the agent is off the mesh, remainingDistance and nextPosition cannot be used,
            // so everything is skipped.
            if (!_agent.isOnNavMesh)
            {
                return;
            }
            
            SyncAnimatorAndAgent();
            LookAtTarget();
        }

        private void SyncAnimatorAndAgent()
        {
            Vector3 worldDeltaPosition = _agent.nextPosition - transform.position;
            
            // Decompose motion in world space to local space
            float dx = Vector3.Dot(transform.right, worldDeltaPosition);
            float dy = Vector3.Dot(transform.forward, worldDeltaPosition);
            Vector2 deltaPosition2D = new Vector2(dx, dy);

            // Evaluate current movement according to agent; a paused frame (no time passed) keeps
            // the last velocity.
            if (Time.deltaTime > 0f)
                _velocity = deltaPosition2D / Time.deltaTime;
            
            // Smooth the velocity to avoid jittery movement
            _filteredVelocity = Vector2.SmoothDamp(_filteredVelocity, _velocity, ref _velocitySmoothingVelocity,
                _velocitySmoothingTime);
            
            // Calculate clamped values for animation based on normalized speed
            float normalizedSpeed = _agent.speed;
            // Forward is clamped to at least 0, so backward motion shows as standing rather than
            // walking backwards.
            float normalizedForward = Mathf.Clamp(_filteredVelocity.y / normalizedSpeed, 0.0f, 1.0f);
            float normalizedTurn = Mathf.Clamp(_filteredVelocity.x / normalizedSpeed, -1.0f, 1.0f);
            
            // Check if we're actually moving (prevent rotation-only or stuck detection)
            _isMoving = _filteredVelocity.magnitude > 0.5f && _agent.remainingDistance > _agent.stoppingDistance;
            
            // Update animation parameters
            _animator.SetBool("Move", _isMoving);
            _animator.SetFloat("Forward", normalizedForward);
            _animator.SetFloat("Turn", normalizedTurn);
        }

        private void LookAtTarget()
        {
            if (_lookTargetObject == null)
            {
                // The look target is created once per character and reused for every later
                // destination.
                _lookTargetObject = new GameObject("LookTargetObject_" + gameObject.name);
            }

            // Gaze is updated only when the destination changes and the agent still has distance
            // left to cover.
            if (_agent.destination == _previousDestination || _agent.remainingDistance <= _agent.stoppingDistance)
            {
                return;
            }
            
            // Set the look target slightly behind the destination, otherwise they would be looking too far downwards due to 
            // the position being on the floor, and not taking the head height of the actor into account
            Vector3 destination = _agent.destination;
            Vector3 position = transform.position;
            Vector3 agentToDestinationDirection = (destination - position).normalized;
            
            // Create the "articial" destination, which is slightly behind the actual destination
            float behindDestinationOffsetDistance = 0.5f;
            // Example: with offset 0.5, the look point sits 0.5 m past the destination along the
            // walking direction.
            Vector3 lookDirection = -agentToDestinationDirection * behindDestinationOffsetDistance;
            
            // Calculate the height of the actor's eyes
            float headYHeight = _animator.GetBoneTransform(HumanBodyBones.LeftEye).position.y;
            
            // Calculate where they should look towards (behind the actual destination)
            Vector3 headPosition = new Vector3(
                destination.x - lookDirection.x,
                headYHeight,
                destination.z - lookDirection.z
            );
            
            _lookTargetObject.transform.position = headPosition;
            
            _salsaEyes.lookTarget = _lookTargetObject.transform;
            // Stored so the same destination is not processed again every frame.
            _previousDestination = _agent.destination;
        }

        private void OnDestroy()
        {
            // The look target is not parented to the character, so it goes with it here.
            Destroy(_lookTargetObject);
        }

        private void OnAnimatorMove()
        {
            // Update position to agent position
            Vector3 position = _animator.rootPosition;
            // Height comes from the agent, not from root motion, so the character follows NavMesh
            // slopes and steps.
            position.y = _agent.nextPosition.y;
            _agentTransform.position = position;

            // Update rotation to agent position
            _agentTransform.rotation = _agent.transform.rotation;
            
            // Ensure we don't drift away from the NavMesh
            _agent.nextPosition = position;
        }
    }
}
