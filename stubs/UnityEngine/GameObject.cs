// Stand-in for UnityEngine.GameObject: components, active state with the engine messages, tags and component lookups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AddComponentInternal(typeof(Transform), false);
            EngineLoop.Register(this);
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform => (Transform)m_Components[0];

        public GameObject gameObject => this;

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public SceneManagement.Scene scene { get; internal set; }

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy => !m_Destroyed && m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tagToCompare) => tag == tagToCompare;

        /// <summary>The first active object with the tag, or null.</summary>
        public static GameObject FindWithTag(string tag) => EngineLoop.AllGameObjects().FirstOrDefault(go => go.activeInHierarchy && go.tag == tag);

        public void SetActive(bool value)
        {
            // A destroyed object ignores the call here, whereas Unity throws
            // MissingReferenceException when SetActive is called on a destroyed GameObject.
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            if (wasActive != activeInHierarchy)
            {
                PropagateActivation(activeInHierarchy);
            }
        }

        /// <summary>Runs Awake/OnEnable or OnDisable on this object and the children that follow its state.</summary>
        internal void PropagateActivation(bool active)
        {
            foreach (Component component in m_Components.ToArray())
            {
                if (component.m_Destroyed) continue;
                if (active) component.OnActivated();
                else component.OnDeactivated();
            }

            foreach (Transform child in transform.m_Children.ToArray())
            {
                if (child.gameObject.m_ActiveSelf) child.gameObject.PropagateActivation(active);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1 })
                {
                    if (required != null && GetComponent(required) == null) AddComponent(required);
                }
            }

            return AddComponentInternal(componentType, true);
        }

        internal Component AddComponentInternal(Type componentType, bool activate)
        {
            if (componentType == typeof(RectTransform) && m_Components.Count > 0 && !(transform is RectTransform))
            {
                return Transform.ReplaceWithRectTransform(this);
            }

            var component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            if (component is MonoBehaviour behaviour) EngineLoop.Register(behaviour);
            if (activate && activeInHierarchy) component.OnActivated();
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        private void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            result.AddRange(GetComponents<T>());
            foreach (Transform child in transform.m_Children.ToArray())
            {
                child.gameObject.CollectInChildren(result, includeInactive);
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.GetComponents<T>());
            }

            return result.ToArray();
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            foreach (Transform child in transform.m_Children.ToArray())
            {
                child.gameObject.DestroyNow();
            }

            bool wasActive = activeInHierarchy;
            foreach (Component component in m_Components.ToArray())
            {
                component.DestroyComponent(wasActive);
            }

            transform.parent?.m_Children.Remove(transform);
            base.DestroyNow();
            EngineLoop.Unregister(this);
        }
    }
}
