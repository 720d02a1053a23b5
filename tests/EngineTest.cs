using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Echo.Tests
{
    /// <summary>
    /// Base of the tests: each starts from a clean engine, and builds its objects as a scene would.
    /// </summary>
    public abstract class EngineTest
    {
        protected EngineTest()
        {
            EngineLoop.Reset();
        }

        /// <summary>An inactive object, so its components' fields can be set before Awake runs.</summary>
        protected static GameObject NewObject(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>Adds a component and sets its serialized fields, given as name/value pairs.</summary>
        protected static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            var component = go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                EngineLoop.SetSerializedField(component, (string)fields[i], fields[i + 1]);
            }
            return component;
        }
    }
}
