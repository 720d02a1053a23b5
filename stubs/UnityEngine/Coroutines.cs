// Stand-in for Unity's coroutine types: Coroutine, the yield instructions and AsyncOperation, resumed by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Waiting;
        internal long m_YieldFrame;
        internal double m_ResumeTime;
        internal bool m_Done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>A yield that keeps the coroutine waiting, checked once a frame, while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate) => _predicate = predicate;

        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate) => _predicate = predicate;

        public override bool keepWaiting => _predicate();
    }

    /// <summary>An operation that finishes on a later frame; coroutines yielding it resume once isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private bool _isDone;
        private Action<AsyncOperation> _completed;

        public bool isDone => _isDone;

        public float progress { get; protected internal set; }


        public event Action<AsyncOperation> completed
        {
            add
            {
                if (_isDone) value(this);
                else _completed += value;
            }
            remove => _completed -= value;
        }

        /// <summary>Marks the operation done and raises completed (called by the stand-in that runs it).</summary>
        protected internal void Complete()
        {
            if (_isDone) return;
            progress = 1f;
            _isDone = true;
            _completed?.Invoke(this);
        }
    }
}
