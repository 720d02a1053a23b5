using System;
using System.Collections.Generic;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Collection of utility methods for Unity's Transform in Echo.
    /// </summary>
    public static class TransformUtility
    {
        /// <summary>
        /// Gets the first parent transform that has the specific tag.
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="tag"></param>
        public static Transform GetParentWithTag(this Transform transform, string tag)
        {
            // The walk starts at the immediate parent, so the transform's own tag is never
            // matched; returns null once the root is passed.
            var parent = transform.parent;
            while (parent != null)
            {
                if (parent.CompareTag(tag))
                {
                    return parent;
                }
                parent = parent.parent;
            }

            return null;
        }
        
        /// <summary>
        /// Gets the index of the current active transform as its siblings.
        /// </summary>
        /// <param name="transform"></param>
        /// <returns>-1 if <paramref name="transform"/> does not have a parent.</returns>
        public static int GetActiveSiblingIndex(this Transform transform)
        {
            // Counts only active siblings before this one, so inactive ones earlier in the list do
            // not shift the result. For children [A active, B inactive, C], C gets index 1.
            int index = 0;
            var parentTransform = transform.parent;
            if (parentTransform == null)
            {
                return -1;
            }
            for (int i = 0; i < parentTransform.childCount; i++)
            {
                var child = parentTransform.GetChild(i);
                if (child == transform)
                {
                    return index;
                }

                // activeSelf ignores whether the parent chain is active, so this counts siblings
                // switched on locally even under an inactive ancestor.
                if (child.gameObject.activeSelf)
                {
                    index++;
                }
            }

            // Reached only if the transform is not found among its parent's children.
            return -1;
        }
        
        /// <summary>
        /// Gets the first sibling transform that is currently active.
        /// </summary>
        /// <param name="transform"></param>
        /// <returns>To itself if no other transform is active.</returns>
        public static Transform GetFirstActiveSibling(this Transform transform)
        {
            // Assumes a parent exists; a root transform has no parent here and the loop would
            // throw.
            var siblingIndex = transform.GetSiblingIndex();
            var parentTransform = transform.parent;
            for (int i = 0; i < parentTransform.childCount; i++)
            {
                var child = parentTransform.GetChild(i);
                if (siblingIndex == i)
                {
                    continue;
                }
                if (child.gameObject.activeSelf)
                {
                    return child;
                }
            }
            
            // Falling back to the transform itself means callers always get a non-null result,
            // even when every other sibling is inactive.
            return transform;
        }

        public static void ParentAndPosition(this Transform transform, Transform newParent)
        {
            // SetParent keeps world position by default, so the local pose is reset afterwards to
            // snap onto the new parent's origin.
            transform.SetParent(newParent);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Checks whether a transform's parent contains a specific component.
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="component"></param>
        /// <typeparam name="T"></typeparam>
        public static bool IsParentedBy<T>(this Transform transform, T component) where T : Component
        {
            // GetComponentInParent also checks the transform itself, so a component on the same
            // object counts as a parent here.
            var componentInParent = transform.GetComponentInParent<T>();
            if (componentInParent == null)
            {
                return false;
            }

            return component == componentInParent;
        }
        
        /// <summary>
        /// Populates the given list with all child component of type T starting from the specified index.
        /// </summary>
        /// <param name="list">The list to populate.</param>
        /// <param name="parent">The parent transform from which to retrieve children.</param>
        /// <param name="startIndex">The child index to start from.</param>
        /// <param name="stopAtFirstNull">Whether to stop after hitting a null value.</param>
        /// <typeparam name="T">The type of component to search for on each child.</typeparam>
        /// <exception cref="ArgumentOutOfRangeException">If the given start index is greater than the parenting childCount.</exception>
        public static void PopulateWithChildrenOf<T>(this List<T> list, Transform parent, int startIndex = 0,
            bool stopAtFirstNull = true) where T : Component
        {
            // An empty parent is rejected too, since any start index would be out of range there.
            if (startIndex >= parent.childCount || parent.childCount == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(startIndex));
            }
            
            for (int i = startIndex; i < parent.childCount; i++)
            {
                var component = parent.GetChild(i).GetComponent<T>();
                var hasComponent = component != null;
                if (hasComponent)
                {
                    list.Add(component);
                }
                
                // With stopAtFirstNull, the first child lacking T ends the scan, so later children
                // are never added even if they have T.
                if (!hasComponent && stopAtFirstNull)
                {
                    break;
                }
            }
        }

        public static bool IsLookingAt(Transform transform, Transform target, float margin)
        {
            float angleOffset = GetLookAtAngle(transform, target);
            
            // Margin is in degrees, as returned by Vector3.Angle (0 to 180).
            return angleOffset <= margin;
        }

        public static float GetLookAtAngle(this Transform transform, Transform target)
        {
            // If both positions coincide, the direction normalizes to zero and the angle comes out
            // as 0, so the check passes.
            Vector3 directionToTarget = (target.position - transform.position).normalized;

            // Get the angle between the avatar's forward vector and the direction to the target
            return Vector3.Angle(transform.forward, directionToTarget);
        }
    }
}
