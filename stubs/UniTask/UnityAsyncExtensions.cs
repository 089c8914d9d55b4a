// Stand-in for UniTask's Unity and Addressables integration (Cysharp.Threading.Tasks): awaiting AsyncOperation,
// UnityWebRequestAsyncOperation (a failed request throws UnityWebRequestException) and Addressables handles (a failed
// handle throws its OperationException), ToUniTask with progress and cancellation (cancelling aborts the request),
// AttachExternalCancellation, WithCancellation and GetCancellationTokenOnDestroy.
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Cysharp.Threading.Tasks
{
    public class UnityWebRequestException : Exception
    {
        string _message;

        public UnityWebRequestException(UnityWebRequest unityWebRequest)
        {
            UnityWebRequest = unityWebRequest;
            Result = unityWebRequest.result;
            Error = unityWebRequest.error;
            ResponseCode = unityWebRequest.responseCode;
            if (unityWebRequest.downloadHandler is DownloadHandlerBuffer buffer) Text = buffer.text;
        }

        public UnityWebRequest UnityWebRequest { get; }
        public UnityWebRequest.Result Result { get; }
        public string Error { get; }
        public string Text { get; }
        public long ResponseCode { get; }
        public override string Message => _message ??= string.IsNullOrWhiteSpace(Text) ? Error : Error + Environment.NewLine + Text;
    }

    public static class UniTaskExtensions
    {
        public static UniTask AttachExternalCancellation(this UniTask task, CancellationToken cancellationToken)
            => new UniTask(Attach(task.AsTask(), new TaskCompletionSource<bool>(), cancellationToken));

        public static UniTask<T> AttachExternalCancellation<T>(this UniTask<T> task, CancellationToken cancellationToken)
            => new UniTask<T>(Attach(task.AsTask(), new TaskCompletionSource<T>(), cancellationToken));

        // The awaiting code stops at cancellation; the awaited work itself goes on.
        static Task<T> Attach<T>(Task task, TaskCompletionSource<T> target, CancellationToken cancellationToken)
        {
            var registration = cancellationToken.Register(() => target.TrySetCanceled(cancellationToken));
            task.ContinueWith(t => { registration.Dispose(); CopyTo(t, target); }, TaskContinuationOptions.ExecuteSynchronously);
            return target.Task;
        }

        internal static void CopyTo<T>(Task from, TaskCompletionSource<T> to, Func<T> result = null)
        {
            if (from.IsFaulted) to.TrySetException(from.Exception.InnerExceptions);
            else if (from.IsCanceled) to.TrySetCanceled();
            else to.TrySetResult(result != null ? result() : from is Task<T> typed ? typed.Result : default);
        }

        public static CancellationToken GetCancellationTokenOnDestroy(this MonoBehaviour monoBehaviour) => monoBehaviour.destroyCancellationToken;
    }

    public static class UnityAsyncExtensions
    {
        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation)
        {
            var source = new TaskCompletionSource<bool>();
            asyncOperation.completed += _ => source.TrySetResult(true); // runs at once when already done
            return new UniTask(source.Task).GetAwaiter();
        }

        public static UniTask<UnityWebRequest>.Awaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation)
            => asyncOperation.ToUniTask().GetAwaiter();

        public static UniTask<UnityWebRequest> AttachExternalCancellation(this UnityWebRequestAsyncOperation asyncOperation, CancellationToken cancellationToken)
            => asyncOperation.ToUniTask().AttachExternalCancellation(cancellationToken);

        // Reports asyncOperation.progress each frame; cancelling aborts the request and throws OperationCanceledException.
        public static UniTask<UnityWebRequest> ToUniTask(this UnityWebRequestAsyncOperation asyncOperation, IProgress<float> progress = null,
            PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var request = asyncOperation.webRequest;
            var source = new TaskCompletionSource<UnityWebRequest>();
            if (cancellationToken.IsCancellationRequested)
            {
                request.Abort();
                source.TrySetCanceled(cancellationToken);
                return new UniTask<UnityWebRequest>(source.Task);
            }
            asyncOperation.completed += _ =>
            {
                if (request.result == UnityWebRequest.Result.Success) source.TrySetResult(request);
                else source.TrySetException(new UnityWebRequestException(request));
            };
            if (cancellationToken.CanBeCanceled)
            {
                // as UniTask does: the request is aborted at once, on the thread that cancels
                var registration = cancellationToken.Register(() => { request.Abort(); source.TrySetCanceled(cancellationToken); });
                source.Task.ContinueWith(_ => registration.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
            }
            // The timing argument is never used: progress is polled through PlayerLoopRunner
            // whatever PlayerLoopTiming is passed, while UniTask reports progress at the timing
            // asked for.
            if (!source.Task.IsCompleted && progress != null)
                PlayerLoopRunner.Add(() =>
                {
                    if (source.Task.IsCompleted) return true;
                    progress.Report(asyncOperation.progress);
                    return false;
                });
            return new UniTask<UnityWebRequest>(source.Task);
        }
    }

    public static class AddressablesAsyncExtensions
    {
        public static UniTask.Awaiter GetAwaiter(this AsyncOperationHandle handle)
            => new UniTask(handle.Operation?.Completion ?? Task.CompletedTask).GetAwaiter();

        public static UniTask<T>.Awaiter GetAwaiter<T>(this AsyncOperationHandle<T> handle) => ToUniTask(handle).GetAwaiter();

        public static UniTask<T> WithCancellation<T>(this AsyncOperationHandle<T> handle, CancellationToken cancellationToken)
            => ToUniTask(handle).AttachExternalCancellation(cancellationToken);

        static UniTask<T> ToUniTask<T>(AsyncOperationHandle<T> handle)
        {
            if (handle.Operation == null) return default;
            var source = new TaskCompletionSource<T>();
            handle.Operation.Completion.ContinueWith(t => UniTaskExtensions.CopyTo(t, source, () => (T)handle.Operation.Result), TaskContinuationOptions.ExecuteSynchronously);
            return new UniTask<T>(source.Task);
        }
    }
}
