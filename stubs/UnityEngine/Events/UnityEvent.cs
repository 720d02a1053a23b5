// Stand-in for UnityEngine.Events: UnityEvent with listeners (a clone re-points listeners that target objects inside it).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only runtime listeners exist here. There are no persistent calls set in the Inspector,
        /// unlike Unity's UnityEventBase, which invokes both kinds.
        /// </summary>
        internal readonly List<Delegate> m_Calls = new List<Delegate>();


        protected void AddCall(Delegate call) => m_Calls.Add(call);

        /// <summary>
        /// List.Remove drops only the first equal delegate, so a listener added twice stays once.
        /// Unity's RemoveListener removes every runtime call with the same target and method.
        /// </summary>
        protected void RemoveCall(Delegate call) => m_Calls.Remove(call);

        protected Delegate[] Calls => m_Calls.ToArray();

        internal UnityEventBase CloneWith(Func<object, object> remapTarget)
        {
            var clone = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (Delegate call in m_Calls)
            {
                object target = call.Target == null ? null : remapTarget(call.Target);
                clone.m_Calls.Add(ReferenceEquals(target, call.Target) ? call : Delegate.CreateDelegate(call.GetType(), target, call.Method));
            }

            return clone;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);

        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            foreach (Delegate call in Calls) ((UnityAction)call)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Calls) ((UnityAction<T0>)call)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);

        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate call in Calls) ((UnityAction<T0, T1>)call)(arg0, arg1);
        }
    }
}
