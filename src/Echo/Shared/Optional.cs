using System;
using UnityEngine;

namespace Echo.Shared
{
    /// <summary>
    /// A value that may be absent: an enabled flag with a value, serialisable in the inspector.
    /// A null or destroyed object counts as absent.
    /// </summary>
    [Serializable]
    public struct Optional<T>
    {
        [SerializeField] private bool _enabled;
        [SerializeField] private T _value;

        public Optional(T value)
        {
            _enabled = true;
            _value = value;
        }

        public bool HasValue => _enabled && _value is not null && !(_value is UnityEngine.Object unityObject && unityObject == null);

        public T Value => _value;

        public static Optional<T> None()
        {
            return default;
        }

        public static implicit operator Optional<T>(T value)
        {
            return new Optional<T>(value);
        }
    }
}
