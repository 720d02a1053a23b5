using System.Collections;
using UnityEngine;

namespace Echo.AI
{
    public partial class AIActionBehaviour
    {
        /// <summary>
        /// Walks to the point first when the target is not in view, then points at it for the
        /// pointing duration.
        /// </summary>
        private IEnumerator PointActionRoutine(Vector3 position, bool requiresTurnAround)
        {
            if (requiresTurnAround)
            {
                _navMeshAgent.isStopped = false;
                _navMeshAgent.SetDestination(position);
                yield return new WaitUntil(() => _navMeshAgent.remainingDistance <= _navMeshAgent.stoppingDistance);
            }

            _animator.SetBool(PointAnimationId, true);
            yield return WaitFor.Seconds(_pointingDuration);
            _animator.SetBool(PointAnimationId, false);
            _pointingRoutine = null;
        }
    }
}
