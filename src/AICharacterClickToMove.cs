/*
 * When the app is focused and click-to-move is on, each left-mouse release casts a ray from the
 * main camera through the cursor and sends the NavMeshAgent to the hit point.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;

[RequireComponent(typeof(NavMeshAgent))]
public class AICharacterClickToMove : MonoBehaviour
{
    [SerializeField] private bool useClickToMove;
    private NavMeshAgent _agent;

    void Start()
    {
        _agent = GetComponent<NavMeshAgent>();
    }
        
    void Update()
    {
        // No clicks are read while the agent is off the NavMesh.
        if (!_agent.isOnNavMesh)
            return;
        ClickToMove();
    }

    private void ClickToMove()
    {
        if (Application.isFocused && Mouse.current.leftButton.wasReleasedThisFrame)
        {
            if (useClickToMove)
            {
                RaycastHit hit;

                if (Physics.Raycast(Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue()), out hit)
                    && _agent != null)
                {
                    _agent.SetDestination(hit.point);
                }
            }
        }
    }
}
