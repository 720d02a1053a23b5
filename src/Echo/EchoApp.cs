using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// The app object: it creates the shared systems its app type needs and answers the static
    /// questions the other scripts ask about the running app.
    /// </summary>
    public class EchoApp : MonoBehaviour
    {
        /// <summary>
        /// The systems of each app type, in the order they are created.
        /// </summary>
        private static readonly Dictionary<EchoAppType, Type[]> SystemsPerAppType = new()
        {
            { EchoAppType.EXPLORE, Array.Empty<Type>() },
            { EchoAppType.GUIDE, Array.Empty<Type>() },
            { EchoAppType.CREATE, Array.Empty<Type>() },
            { EchoAppType.MY_ECHO, Array.Empty<Type>() },
        };

        [SerializeField] private EchoAppType _appType;

        private static EchoApp _instance;
        private readonly List<EchoSystem> _systems = new();

        private void Awake()
        {
            _instance = this;

            // The systems are added while their object is inactive, so every Awake runs after all
            // of them exist and can look the others up.
            var systemsObject = new GameObject("Systems");
            systemsObject.SetActive(false);
            systemsObject.transform.SetParent(transform);
            if (SystemsPerAppType.TryGetValue(_appType, out Type[] systemTypes))
            {
                foreach (Type systemType in systemTypes)
                {
                    _systems.Add((EchoSystem)systemsObject.AddComponent(systemType));
                }
            }
            systemsObject.SetActive(true);
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Gets the running app's system of type T (or of a subclass of T).
        /// </summary>
        /// <param name="required">Whether a missing system is logged as an error.</param>
        /// <returns>Null when the app has no such system or is not running.</returns>
        public static T GetSharedSystem<T>(bool required = true) where T : EchoSystem
        {
            T system = _instance == null ? null : _instance._systems.OfType<T>().FirstOrDefault();
            if (system == null && required)
            {
                Debug.LogError($"[{nameof(EchoApp)}] There is no shared system of type {typeof(T).Name}.");
            }
            return system;
        }

        public static EchoAppType GetAppType()
        {
            return _instance == null ? EchoAppType.UNKNOWN : _instance._appType;
        }

        public static bool HasCommandLineArgument(string argument)
        {
            return Environment.GetCommandLineArgs().Contains(argument);
        }
    }
}
