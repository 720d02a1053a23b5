// Stand-in for Unity's ResourceManagement operation handles: status, result, progress, Completed, Task and WaitForCompletion.
using System;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;

        public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : IsDone ? 1f : 0f;
    }

    /// <summary>The operation behind a handle; the stand-in that runs it reports progress and completes it.</summary>
    public class AsyncOp
    {
        private readonly TaskCompletionSource<object> _task = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        internal Action m_Completed;

        public AsyncOperationStatus Status { get; private set; }
        public object Result { get; private set; }
        public Exception OperationException { get; private set; }
        public DownloadStatus Download;
        public bool IsDone => Status != AsyncOperationStatus.None;
        internal Task<object> Task => _task.Task;

        public void Succeed(object result)
        {
            Result = result;
            Download.IsDone = true;
            Download.DownloadedBytes = Download.TotalBytes;
            Status = AsyncOperationStatus.Succeeded;
            _task.TrySetResult(result);
            m_Completed?.Invoke();
        }

        public void Fail(string error)
        {
            OperationException = new Exception(error);
            Download.IsDone = true;
            Status = AsyncOperationStatus.Failed;
            _task.TrySetResult(null);
            m_Completed?.Invoke();
        }

        /// <summary>Runs the main-thread loop until the operation is done (Unity blocks the same way).</summary>
        internal void Wait()
        {
            while (!IsDone) EngineLoop.Step();
        }
    }

    public struct AsyncOperationHandle
    {
        internal readonly AsyncOp m_Op;

        public AsyncOperationHandle(AsyncOp op) => m_Op = op;

        public bool IsDone => m_Op.IsDone;
        public AsyncOperationStatus Status => m_Op.Status;
        public object Result => m_Op.Result;
        public Exception OperationException => m_Op.OperationException;
        public DownloadStatus GetDownloadStatus() => m_Op.Download;

        public event Action<AsyncOperationHandle> Completed
        {
            add
            {
                AsyncOperationHandle self = this;
                if (m_Op.IsDone) value(self);
                else m_Op.m_Completed += () => value(self);
            }
            // Removing a Completed handler does nothing in this stub, so a handler once added
            // always runs on completion; Unity's handle removes the callback from the operation.
            remove { }
        }
    }

    public struct AsyncOperationHandle<T>
    {
        internal readonly AsyncOp m_Op;

        public AsyncOperationHandle(AsyncOp op) => m_Op = op;

        public bool IsDone => m_Op.IsDone;
        public AsyncOperationStatus Status => m_Op.Status;
        public T Result => m_Op.Result is T t ? t : default;
        public Exception OperationException => m_Op.OperationException;
        public Task<T> Task => m_Op.Task.ContinueWith(t => t.Result is T r ? r : default, TaskScheduler.Default);

        public T WaitForCompletion()
        {
            m_Op.Wait();
            return Result;
        }

        public event Action<AsyncOperationHandle<T>> Completed
        {
            add
            {
                AsyncOperationHandle<T> self = this;
                if (m_Op.IsDone) value(self);
                else m_Op.m_Completed += () => value(self);
            }
            remove { }
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<T> handle) => new AsyncOperationHandle(handle.m_Op);
    }
}
