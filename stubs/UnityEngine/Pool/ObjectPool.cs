// Stand-in for UnityEngine.Pool: a stack-based object pool that hands back the last released object first.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        T Get();

        void Release(T element);
    }

    public class ObjectPool<T> : IObjectPool<T> where T : class
    {
        private readonly Stack<T> _inactive;
        private readonly Func<T> _createFunc;
        private readonly Action<T> _actionOnGet;
        private readonly Action<T> _actionOnRelease;
        private readonly Action<T> _actionOnDestroy;
        private readonly bool _collectionCheck;
        private readonly int _maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
            bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            // The constructor here accepts a null createFunc and a maxSize of zero or less, while
            // Unity's constructor throws for both.
            _inactive = new Stack<T>(defaultCapacity);
            _createFunc = createFunc;
            _actionOnGet = actionOnGet;
            _actionOnRelease = actionOnRelease;
            _actionOnDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck;
            _maxSize = maxSize;
        }

        public T Get()
        {
            T element = _inactive.Count == 0 ? _createFunc() : _inactive.Pop();
            _actionOnGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (_collectionCheck && _inactive.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            _actionOnRelease?.Invoke(element);
            if (_inactive.Count < _maxSize) _inactive.Push(element);
            else _actionOnDestroy?.Invoke(element);
        }
    }
}
