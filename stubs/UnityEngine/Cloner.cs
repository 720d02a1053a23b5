// Stand-in for Unity's Instantiate: clones a hierarchy with its components and serialized fields, re-pointing references inside the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CreateShell(sourceObject, map);
            root.name = sourceObject.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component source && !(source is Transform)) CopyFields(source, pair.Value, map, 0);
            }

            root.transform.SetParent(parent, false);
            if (position.HasValue)
            {
                root.transform.SetPositionAndRotation(position.Value, rotation ?? Quaternion.identity);
            }
            else if (worldPositionStays && parent != null)
            {
                root.transform.SetPositionAndRotation(sourceObject.transform.position, sourceObject.transform.rotation);
            }

            root.SetActive(sourceObject.activeSelf);
            return original is GameObject ? root : (Object)map[original];
        }

        /// <summary>Creates the objects and components without running any engine message; the root starts inactive.</summary>
        private static GameObject CreateShell(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.m_ActiveSelf = false;
            map[source] = go;
            if (source.transform is RectTransform sourceRect)
            {
                var rect = (RectTransform)go.AddComponentInternal(typeof(RectTransform), false);
                rect.anchorMin = sourceRect.anchorMin;
                rect.anchorMax = sourceRect.anchorMax;
                rect.pivot = sourceRect.pivot;
                rect.m_SizeDelta = sourceRect.m_SizeDelta;
            }

            go.transform.CopyPoseFrom(source.transform);
            map[source.transform] = go.transform;
            foreach (Component component in source.m_Components)
            {
                if (component is Transform || component.m_Destroyed) continue;
                Component clone = go.AddComponentInternal(component.GetType(), false);
                if (component is Behaviour behaviour) ((Behaviour)clone).m_Enabled = behaviour.m_Enabled;
                map[component] = clone;
            }

            foreach (Transform child in source.transform.m_Children)
            {
                GameObject childClone = CreateShell(child.gameObject, map);
                childClone.m_ActiveSelf = child.gameObject.m_ActiveSelf;
                childClone.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(childClone.transform);
            }

            return go;
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsLiteral || field.IsNotSerialized || field.IsInitOnly) return false;
            if (typeof(Delegate).IsAssignableFrom(field.FieldType)) return false;
            return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(Flags))
                {
                    if (IsSerialized(field)) field.SetValue(target, CloneValue(field.GetValue(source), map, depth));
                }
            }
        }

        private static object CloneValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            Type type = value.GetType();
            if (value is Object unityObject) return map.TryGetValue(unityObject, out object mapped) ? mapped : unityObject;
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) return value;
            if (depth > 10) return null;
            if (value is UnityEventBase unityEvent) return unityEvent.CloneWith(target => map.TryGetValue(target, out object m) ? m : target);
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }

            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CloneValue(item, map, depth + 1));
                return copy;
            }

            if (!type.IsValueType && !type.IsDefined(typeof(SerializableAttribute), false)) return value;
            object clone = type.IsValueType ? value : RuntimeHelpers.GetUninitializedObject(type);
            if (type.IsValueType) clone = RuntimeHelpers.GetObjectValue(value);
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(Flags))
                {
                    if (field.IsStatic || field.IsLiteral) continue;
                    object fieldValue = field.GetValue(value);
                    field.SetValue(clone, IsSerialized(field) || type.IsValueType ? CloneValue(fieldValue, map, depth + 1) : fieldValue);
                }
            }

            return clone;
        }
    }
}
