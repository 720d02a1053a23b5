// Stand-in for UnityEngine.Object: identity, names, "fake null" after Destroy, Instantiate, Destroy and object lookups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        private static int s_NextInstanceId;
        private readonly int _instanceId = ++s_NextInstanceId;
        private string _name = string.Empty;
        internal bool m_Destroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public int GetInstanceID() => _instanceId;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => _instanceId;

        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        internal virtual void DestroyNow()
        {
            m_Destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Clone(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Clone(original, parent, true, position, rotation);

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);

        /// <summary>
        /// The sort mode is ignored here, so results come in scene-walk order; Unity orders them by
        /// instance ID when InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => FindAll<T>(false).ToArray();

        private static IEnumerable<T> FindAll<T>(bool includeInactive) where T : Object
        {
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (typeof(T) == typeof(GameObject))
                {
                    if (includeInactive || go.activeInHierarchy) yield return go as T;
                    continue;
                }

                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is T t && !c.m_Destroyed) yield return t;
                }
            }
        }
    }
}
