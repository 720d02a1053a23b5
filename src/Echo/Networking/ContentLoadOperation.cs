/*
 * Runs a queue of OperationBase instances one after another and exposes the run as a Unity yield
 * instruction. Callers add operations, optionally call Localize, then call Start; each operation
 * receives the table when it is started. Overall progress counts finished operations plus the
 * active one's fraction, divided by the number added. A failure clears the queue and raises
 * Failed. Finishing the last operation sets IsDone and raises Finished.
 */
using System;
using System.Collections.Generic;
using Echo.Shared.Api;
using UnityEngine;
using UnityEngine.Localization;

namespace Echo.Networking {
    public class ContentLoadOperation : CustomYieldInstruction {
        private readonly Queue<OperationBase> _operationQueue = new ();

        private OperationBase _activeOperation;
        private LocalizedStringTable _stringTable;
        public bool IsDone { get; private set; }
        public float PercentageComplete { get; private set; }
        /// <summary>
        /// The value is also false before Start, so yielding an unstarted instance returns at once.
        /// </summary>
        public override bool keepWaiting => _activeOperation != null;
        public int OperationsCompleted { get; private set; }
        public int OperationsAdded { get; private set; }

        public event Action<float> PercentageChanged;
        public event Action<string> OperationChanged;
        public event Action<string> OperationStatusChanged;
        public event Action<string> Failed;
        public event Action Finished;

        public void AddOperation(OperationBase operation) {
            _operationQueue.Enqueue(operation);
            // This count is never lowered and serves as the denominator for the overall
            // percentage.
            OperationsAdded++;
        }

        /// <summary>
        /// Only the first operation is dequeued here; the rest are started from
        /// OnOperationFinished.
        /// </summary>
        public void Start() {
            if (_activeOperation == null) {
                if (_operationQueue.TryDequeue(out var operation)) {
                    StartOperation(operation);
                }
                else {
                    Debug.LogError("Cannot start while the operation queue is empty.");
                }
            }
            else {
                Debug.LogError("Cannot start while the operation is already active.");
            }
        }

        public void Localize(LocalizedStringTable table) {
            _stringTable = table;
        }

        private void StartOperation(OperationBase operation) {
            _activeOperation = operation;
            // Without a prior Localize call this passes null, and OperationBase.Start then builds
            // sub-operations immediately, so any that call GetLocalizedString throw.
            _activeOperation.Localize(_stringTable);
            // Failures are heard from the start, so a string table that fails to load ends the
            // run too; the other events only after Initialized, once the sub-operations are built.
            _activeOperation.Failed += OnOperationFailed;
            _activeOperation.Initialized += () => {
                SubscribeToActiveOperationEvents();
                OperationChanged?.Invoke(_activeOperation.OperationName);
            };
            _activeOperation.Start();
        }

        private void OnOperationFinished() {
            OperationsCompleted++;

            if (_operationQueue.Count != 0) {
                // Handlers are detached from the finished operation before the next one starts, so
                // its later events no longer reach this run.
                UnSubscribeFromActiveOperationEvents();

                OperationBase nextOperation = _operationQueue.Dequeue();
                StartOperation(nextOperation);
            }
            else {
                // Clearing the active operation is what ends keepWaiting.
                _activeOperation = null;
                IsDone = true;
                Finished?.Invoke();
            }
        }

        private void OnOperationStatusChanged(string newStatus) {
            OperationStatusChanged?.Invoke(newStatus);
        }

        private void OnOperationPercentageChanged(float newPercentage) {
            // For example, with 3 operations added, 1 completed and the active one at 0.5, the
            // result is (1 + 0.5) / 3 = 0.5.
            PercentageComplete = (OperationsCompleted + newPercentage) / OperationsAdded;
            PercentageChanged?.Invoke(PercentageComplete);
        }

        /// <summary>
        /// IsDone stays false, so callers learn of a failure only through the Failed event.
        /// </summary>
        private void OnOperationFailed(string reason) {
            _activeOperation = null;
            _operationQueue.Clear();
            Failed?.Invoke(reason);
        }

        private void SubscribeToActiveOperationEvents() {
            _activeOperation.Finished += OnOperationFinished;
            _activeOperation.StatusChanged += OnOperationStatusChanged;
            _activeOperation.PercentageChanged += OnOperationPercentageChanged;
        }

        private void UnSubscribeFromActiveOperationEvents() {
            _activeOperation.Finished -= OnOperationFinished;
            _activeOperation.StatusChanged -= OnOperationStatusChanged;
            _activeOperation.PercentageChanged -= OnOperationPercentageChanged;
            _activeOperation.Failed -= OnOperationFailed;
        }
    }
}
