using System;
using System.Collections;
using UnityEngine;

namespace Echo.Create.UI
{
    /// <summary>
    /// The list of the selected node's relations; each row is a RelationListEntry, numbered by its
    /// position.
    /// </summary>
    public class CreateRelationEditor : MonoBehaviour
    {
        [SerializeField] private CreateNodeEditor _nodeEditor;

        /// <summary>
        /// The relation's position among the shown relations of its node, which is also its index
        /// in the builder.
        /// </summary>
        public int GetNumberInSameRelationList(RelationListEntry entry)
        {
            return TransformUtility.GetActiveSiblingIndex(entry.transform);
        }

        public void RemoveRelation(RelationListEntry entry)
        {
            _nodeEditor.builder.GetRelations(entry.RelationIdentifier).RemoveAt(GetNumberInSameRelationList(entry));
            entry.gameObject.SetActive(false);
            Destroy(entry.gameObject);
            foreach (RelationListEntry other in entry.transform.parent.GetComponentsInChildren<RelationListEntry>())
            {
                other.SetRelationTitle();
            }
        }

        /// <summary>
        /// Runs the task on the next frame, once the layout has taken the latest changes.
        /// </summary>
        public void ScheduleTaskAfterFrame(Action task)
        {
            StartCoroutine(RunAfterFrame(task));
        }

        private static IEnumerator RunAfterFrame(Action task)
        {
            yield return null;
            task();
        }
    }
}
