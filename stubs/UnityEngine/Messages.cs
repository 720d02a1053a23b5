// Stand-in for the engine's message dispatch: finds Awake, Start, Update... on a script by name, as Unity does.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private static readonly ConcurrentDictionary<(Type, string, Type), MethodInfo> s_Methods = new();

        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The most derived method of that name (any visibility) taking no argument, or one of the given type.</summary>
        internal static MethodInfo Find(Type type, string message, Type argumentType = null)
        {
            return s_Methods.GetOrAdd((type, message, argumentType), key =>
            {
                for (Type t = key.Item1; t != null && t != typeof(Component) && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    foreach (MethodInfo method in t.GetMethods(Flags))
                    {
                        if (method.Name != key.Item2) continue;
                        ParameterInfo[] parameters = method.GetParameters();
                        if (key.Item3 == null ? parameters.Length == 0 : parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(key.Item3))
                        {
                            return method;
                        }
                    }
                }

                return null;
            });
        }

        /// <summary>Calls the message on the component, or on every component of its object; exceptions are logged, as the engine does.</summary>
        internal static void Send(Object component, string message, bool toWholeObject = false, object argument = null)
        {
            if (toWholeObject)
            {
                foreach (Component c in ((Component)component).gameObject.m_Components.ToArray())
                {
                    if (c.m_Awoken && !c.m_Destroyed) Send(c, message, false, argument);
                }

                return;
            }

            MethodInfo method = Find(component.GetType(), message, argument?.GetType());
            if (method == null) return;
            try
            {
                object result = method.Invoke(component, argument == null ? null : new[] { argument });
                if (result is IEnumerator routine && component is MonoBehaviour behaviour) behaviour.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }
}
