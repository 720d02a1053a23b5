/*
 * Provides the base for a step-by-step operation. Subclasses register named actions in
 * LoadSubOperations, Start runs them one at a time, and each action ends its step by calling
 * OnSuccess or OnFailed. When Localize has set a table, Start first loads it asynchronously so
 * that names and error texts can be resolved; without a table, registration happens at once.
 * Progress is the share of steps completed, and the status is the current step name with optional
 * detail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Echo.Shared.Api;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;

namespace Echo.Networking {
    public abstract class OperationBase {
        protected readonly UserInOrganization _user;
        /// <summary>
        /// Keys are display names, so registering a duplicate name throws.
        /// </summary>
        private readonly Dictionary<string, Action> _subOperations = new ();
        private readonly Queue<KeyValuePair<string, Action>> _operationQueue;

        private int _operationCount;
        private string _currentSubOperationName;
        private LocalizedStringTable _localizedStringTable;
        private StringTable _loadedTable;
        public abstract string OperationName { get; }

        public event Action Initialized;
        public event Action Finished;
        public event Action<string> StatusChanged;
        public event Action<float> PercentageChanged;
        public event Action<string> Failed;

        protected OperationBase(UserInOrganization user) {
            _user = user;
            _operationQueue = new Queue<KeyValuePair<string, Action>>();
        }

        /// <summary>
        /// Without a table, Initialized and the first step run synchronously inside Start; with a
        /// table, they run from the load callback. If a subclass registers nothing, Dequeue on the
        /// empty queue throws.
        /// </summary>
        public void Start() {
            if (_localizedStringTable == null) {
                LoadSubOperations();
                EnqueueSubOperations();
                Initialized?.Invoke();
                StartNextOperation();
            }
            else {
                _localizedStringTable.GetTableAsync().Completed += OnTableLoadedOnStart;
            }
        }

        private void OnTableLoadedOnStart(AsyncOperationHandle<StringTable> operation) {
            // A failed table load raises Failed before Initialized, so listeners that attach only
            // on Initialized do not hear about it.
            if (operation.Status == AsyncOperationStatus.Failed) {
                Failed?.Invoke("Failed to load the string table.");
                return;
            }

            _loadedTable = operation.Result;

            LoadSubOperations();
            EnqueueSubOperations();
            Initialized?.Invoke();
            StartNextOperation();
        }

        protected abstract void LoadSubOperations();

        public void Localize(LocalizedStringTable table) {
            _localizedStringTable = table;
        }

        /// <summary>
        /// This is usable only once the table has loaded, which means from LoadSubOperations
        /// onward. It throws when no table is set, when the table has not loaded yet, or when the
        /// key is unknown.
        /// </summary>
        protected string GetLocalizedString(string key) {
            if (_localizedStringTable == null) {
                throw new InvalidOperationException("Operation is not localized yet. Use the Localize function.");
            }

            if (_loadedTable == null) {
                throw new InvalidOperationException("String table is not loaded yet.");
            }

            var stringRef = _loadedTable.GetEntry(key);
            if (stringRef == null) {
                throw new InvalidOperationException($"Key {key} not found in the string table.");
            }

            return stringRef.GetLocalizedString();
        }

        protected void AddSubOperation(string name, Action action) {
            _subOperations.Add(name, action);
        }

        private void EnqueueSubOperations() {
            // The queue follows the dictionary's enumeration order.
            var newTuples = _subOperations.ToArray(); 

            foreach (var tuple in newTuples) {
                _operationQueue.Enqueue(tuple);
            }

            // This fixed count is the denominator for the per-step percentage.
            _operationCount = _operationQueue.Count;
        }

        /// <summary>
        /// Progress is reported before the next step starts, so the step that just succeeded is
        /// counted as complete.
        /// </summary>
        protected void OnSuccess() {
            SignalPercentageChangeInternal();

            if (_operationQueue.Count != 0) {
                StartNextOperation();
            }
            else {
                Finished?.Invoke();
            }
        }

        /// <summary>
        /// Runs a step on a shared system: the step ends as the system reports, and fails with the
        /// text of errorKey when the system is missing or reports an error.
        /// </summary>
        protected void RunOnSystem<T>(string errorKey, Action<T, Action<RequestResult>> run) where T : EchoSystem {
            T system = EchoApp.GetSharedSystem<T>();
            if (system == null) {
                OnFailed(GetLocalizedString(errorKey));
                return;
            }

            // The step ends only when run invokes this callback, and each invocation calls either
            // OnSuccess or OnFailed.
            run(system, result => {
                if (result.success) {
                    OnSuccess();
                }
                else {
                    OnFailed(GetLocalizedString(errorKey));
                }
            });
        }

        protected void OnFailed(string reason) {
            // Clearing the queue leaves no further steps to be started.
            _operationQueue.Clear();
            Failed?.Invoke(reason);
        }

        protected void SignalSubOperationUpdate(string update) {
            // For example, the name "Downloading" and the update "1.00 / 2.00 MB" produce
            // "Downloading 1.00 / 2.00 MB".
            var combinedString = $"{_currentSubOperationName} {update}";
            StatusChanged?.Invoke(combinedString);
        }
        
        protected void SignalPercentageChange(float percentage) {
            PercentageChanged?.Invoke(percentage);
        }

        private void SignalSubOperationChanged(string newSubOperationName) {
            _currentSubOperationName = newSubOperationName;
            StatusChanged?.Invoke(_currentSubOperationName);
        }

        private void SignalPercentageChangeInternal() {
            // With 4 steps, the running step has already been dequeued, so after the first
            // succeeds 3 remain and the value is (4 - 3) / 4 = 0.25; after the last succeeds it is
            // 1.0.
            var newPercentage = (_operationCount - (float)_operationQueue.Count) / _operationCount;
            SignalPercentageChange(newPercentage);
        }

        private void StartNextOperation() {
            // The step is dequeued before its action runs, which is why the percentage counts it
            // as done once it succeeds.
            var tuple = _operationQueue.Dequeue();
            var operationName = tuple.Key;
            var action = tuple.Value;

            SignalSubOperationChanged(operationName);
            action();
        }
    }
}
