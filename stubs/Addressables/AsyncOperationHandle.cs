// Stand-in for Addressables' ResourceManagement types (UnityEngine.ResourceManagement.*): operation handles and their
// status, download status, SceneInstance, SceneReleaseMode and the operation exceptions. An operation completes on the
// main thread; a failed one logs its exception, as the ResourceManager's default exception handler does.
using System;
using System.Threading.Tasks;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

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

    // The operation behind a handle. Completion faults when the operation fails (UniTask's await throws then).
    internal sealed class ResourceOperation
    {
        readonly TaskCompletionSource<object> _done = new TaskCompletionSource<object>();
        public AsyncOperationStatus Status;
        public object Result;
        public bool Released;
        public DownloadStatus Download;

        public Task<object> Completion => _done.Task;
        public bool IsDone => _done.Task.IsCompleted;

        public void Succeed(object result)
        {
            Result = result;
            Status = AsyncOperationStatus.Succeeded;
            Download.IsDone = true;
            _done.TrySetResult(result);
        }

        public void Fail(Exception error)
        {
            Status = AsyncOperationStatus.Failed;
            Download.IsDone = true;
            Debug.LogException(error);
            _done.TrySetException(error);
        }

        // Completes in the next frame on the main thread.
        public static ResourceOperation Later(Action<ResourceOperation> complete)
        {
            var op = new ResourceOperation();
            PlayerLoopHost.Post(() => complete(op));
            return op;
        }

        public ResourceOperation Valid() => !Released ? this : throw new Exception("Attempting to use an invalid operation handle");
    }

    public readonly struct AsyncOperationHandle
    {
        internal readonly ResourceOperation Operation;
        internal AsyncOperationHandle(ResourceOperation operation) { Operation = operation; }

        public AsyncOperationStatus Status => Operation.Valid().Status;
        public bool IsDone => Operation.Valid().IsDone;
        public DownloadStatus GetDownloadStatus() => Operation.Valid().Download;
        // Like Addressables' Task: ends with the result, or with null when the operation failed.
        public Task<object> Task
        {
            get { var op = Operation.Valid(); return op.Completion.ContinueWith(_ => op.Result, TaskContinuationOptions.ExecuteSynchronously); }
        }
    }

    public readonly struct AsyncOperationHandle<TObject>
    {
        internal readonly ResourceOperation Operation;
        internal AsyncOperationHandle(ResourceOperation operation) { Operation = operation; }

        public TObject Result => Operation.Valid().Result is TObject r ? r : default;
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public enum SceneReleaseMode { ReleaseSceneWhenSceneUnloaded, OnlyReleaseSceneOnHandleRelease }

    public struct SceneInstance
    {
        readonly AsyncOperation _operation;
        internal SceneInstance(AsyncOperation operation) { _operation = operation; }

        public Scene Scene => _operation.Scene; // set by the scene load

        public AsyncOperation ActivateAsync()
        {
            _operation.allowSceneActivation = true;
            return _operation;
        }
    }
}

namespace UnityEngine.ResourceManagement.Exceptions
{
    public class OperationException : Exception
    {
        public OperationException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    public class RemoteProviderException : OperationException
    {
        public RemoteProviderException(string message, UnityWebRequest request)
            : base($"{message}\nUnityWebRequest result : {request.result} : {request.error}\nResponseCode : {request.responseCode}\nMethod : {request.method}\nurl : {request.url}") { }
    }
}
