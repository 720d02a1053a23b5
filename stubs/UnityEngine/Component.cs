// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the engine messages, enabled state and coroutines.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject.transform;

        public override string name
        {
            get => m_GameObject.name;
            set => m_GameObject.name = value;
        }

        public string tag
        {
            get => m_GameObject.tag;
            set => m_GameObject.tag = value;
        }

        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public Component GetComponent(System.Type type) => m_GameObject.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);

        /// <summary>The object became active in the hierarchy (or the component was added to an active one).</summary>
        internal virtual void OnActivated()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                Messages.Send(this, "Awake");
            }
        }

        internal virtual void OnDeactivated() { }

        internal void DestroyComponent(bool wasActive)
        {
            if (m_Destroyed) return;
            if (wasActive) OnDeactivated();
            if (m_Awoken) Messages.Send(this, "OnDestroy");
            m_Destroyed = true;
            if (this is MonoBehaviour behaviour)
            {
                EngineLoop.Unregister(behaviour);
                behaviour.CancelDestroyToken();
            }
        }

        internal override void DestroyNow()
        {
            if (this is Transform)
            {
                m_GameObject.DestroyNow();
                return;
            }

            DestroyComponent(m_GameObject.activeInHierarchy);
            m_GameObject.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        /// <summary>True between OnEnable and OnDisable.</summary>
        internal bool m_EnabledCalled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!m_GameObject.activeInHierarchy || !m_Awoken) return;
                if (value) CallOnEnable();
                else CallOnDisable();
            }
        }

        public bool isActiveAndEnabled => !m_Destroyed && m_Enabled && m_GameObject.activeInHierarchy;

        internal override void OnActivated()
        {
            base.OnActivated();
            if (m_Enabled && !m_Destroyed && m_GameObject.activeInHierarchy) CallOnEnable();
        }

        internal override void OnDeactivated()
        {
            if (m_Enabled) CallOnDisable();
        }

        private void CallOnEnable()
        {
            if (m_EnabledCalled) return;
            m_EnabledCalled = true;
            Messages.Send(this, "OnEnable");
        }

        private void CallOnDisable()
        {
            if (!m_EnabledCalled) return;
            m_EnabledCalled = false;
            Messages.Send(this, "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;
        private System.Threading.CancellationTokenSource _destroyed;

        /// <summary>Cancelled when the behaviour is destroyed.</summary>
        public System.Threading.CancellationToken destroyCancellationToken => (_destroyed ??= new System.Threading.CancellationTokenSource()).Token;

        internal void CancelDestroyToken() => _destroyed?.Cancel();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }

            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutine(this, routine);

        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutine(this, routine);

        public void StopAllCoroutines() => EngineLoop.StopAllCoroutines(this);

        internal override void OnDeactivated()
        {
            base.OnDeactivated();
            EngineLoop.StopAllCoroutines(this);
        }
    }
}
