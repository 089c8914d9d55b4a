// Stand-in for UniTask (Cysharp.Threading.Tasks): UniTask, UniTask<T>, UniTaskVoid and the completion sources, built on
// System.Threading.Tasks. As with UniTask, an awaiting method goes on where the awaited work completes (no context
// capture); the timing helpers (Delay, DelayFrame, Yield, WaitUntil, SwitchToMainThread) are stepped in
// PlayerLoopHost.Update, on the main thread, so code after them runs on the main thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Unlike UniTask, whose PlayerLoopTiming names many player-loop stages, only Update exists
    /// here, and every timing argument below is ignored. Delay, DelayFrame, Yield and WaitUntil all
    /// hand a check to PlayerLoopRunner, which tests it on each PlayerLoopHost.Update until it
    /// reports done, is cancelled or throws.
    /// </summary>
    public enum PlayerLoopTiming { Update }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Task _task;
        internal UniTask(Task task) { _task = task; }
        internal Task AsTask() => _task ?? Task.CompletedTask;

        public static UniTask CompletedTask => default;
        public Awaiter GetAwaiter() => new Awaiter(AsTask());

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Task _task;
            internal Awaiter(Task task) { _task = task; }
            public bool IsCompleted => _task.IsCompleted;
            public void GetResult() => _task.ConfigureAwait(false).GetAwaiter().GetResult();
            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => Continuation.Run(_task, continuation);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);

        // The project never changes Time.timeScale, so scaled and unscaled delays both follow the clock.
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var clock = Stopwatch.StartNew();
            return PlayerLoopRunner.Until(() => clock.Elapsed >= delayTimeSpan, cancellationToken);
        }

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int left = delayFrameCount;
            return PlayerLoopRunner.Until(() => --left <= 0, cancellationToken);
        }

        public static UniTask Yield() => PlayerLoopRunner.Until(() => true, default);
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken) => PlayerLoopRunner.Until(() => true, cancellationToken);

        // Goes on on the main thread: at once when already there, else in the next Update.
        public static UniTask SwitchToMainThread(CancellationToken cancellationToken = default)
            => Thread.CurrentThread.ManagedThreadId == PlayerLoopHost.MainThreadId ? CompletedTask : Yield(PlayerLoopTiming.Update, cancellationToken);

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => PlayerLoopRunner.Until(predicate, cancellationToken);

        // Runs action on the thread pool; with configureAwait the awaiting code goes on on the main thread.
        public static UniTask RunOnThreadPool(Func<UniTask> action, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested) return new UniTask(Task.FromCanceled(cancellationToken));
            Task work = Task.Run(() => action().AsTask(), cancellationToken);
            if (!configureAwait) return new UniTask(work);
            var back = new TaskCompletionSource<bool>();
            work.ContinueWith(t => PlayerLoopHost.Post(() => UniTaskExtensions.CopyTo(t, back)), TaskContinuationOptions.ExecuteSynchronously);
            return new UniTask(back.Task);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Task<T> _task;
        internal UniTask(Task<T> task) { _task = task; }
        internal Task<T> AsTask() => _task ?? Task.FromResult(default(T));

        public Awaiter GetAwaiter() => new Awaiter(AsTask());

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Task<T> _task;
            internal Awaiter(Task<T> task) { _task = task; }
            public bool IsCompleted => _task.IsCompleted;
            public T GetResult() => _task.ConfigureAwait(false).GetAwaiter().GetResult();
            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => Continuation.Run(_task, continuation);
        }
    }

    // Fire-and-forget async method: an exception it ends with is logged (cancellation is ignored), as UniTask does.
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    /// <summary>
    /// Only TrySetResult is offered, unlike UniTask's completion source, which can also be failed
    /// or cancelled through TrySetException and TrySetCanceled; a task taken from one here can only
    /// succeed or stay pending.
    /// </summary>
    public class UniTaskCompletionSource
    {
        readonly TaskCompletionSource<bool> _source = new TaskCompletionSource<bool>();
        public UniTask Task => new UniTask(_source.Task);
        public bool TrySetResult() => _source.TrySetResult(true);
    }

    /// <summary>
    /// As with the untyped source above, TrySetException and TrySetCanceled are absent here, unlike
    /// UniTask, so the task only ever completes with a result.
    /// </summary>
    public class UniTaskCompletionSource<T>
    {
        readonly TaskCompletionSource<T> _source = new TaskCompletionSource<T>();
        public UniTask<T> Task => new UniTask<T>(_source.Task);
        public bool TrySetResult(T result) => _source.TrySetResult(result);
    }

    internal static class Continuation
    {
        // Runs the continuation on the thread that completes the task, even on the main thread (where Task's own awaiter
        // would hand it to the thread pool because of the main-thread SynchronizationContext).
        internal static void Run(Task task, Action continuation)
            => task.ContinueWith(_ => continuation(), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }

    // Steps registered on PlayerLoopHost.Update until they report that they are finished.
    internal static class PlayerLoopRunner
    {
        static readonly List<Func<bool>> s_steps = new List<Func<bool>>();
        static readonly List<Func<bool>> s_added = new List<Func<bool>>();

        static PlayerLoopRunner() { PlayerLoopHost.Update += Run; }

        internal static void Add(Func<bool> step) { lock (s_added) s_added.Add(step); }

        // A task that completes in the first Update in which done() is true (or is cancelled there).
        internal static UniTask Until(Func<bool> done, CancellationToken cancellationToken)
        {
            var source = new TaskCompletionSource<bool>();
            Add(() =>
            {
                if (cancellationToken.IsCancellationRequested) { source.TrySetCanceled(cancellationToken); return true; }
                bool finished;
                try { finished = done(); }
                catch (Exception e) { source.TrySetException(e); return true; }
                if (finished) source.TrySetResult(true);
                return finished;
            });
            return new UniTask(source.Task);
        }

        static void Run()
        {
            lock (s_added) { s_steps.AddRange(s_added); s_added.Clear(); }
            s_steps.RemoveAll(step =>
            {
                try { return step(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); return true; }
            });
        }
    }
}

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder _builder;
        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { _builder = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(_builder.Task);
        public void SetResult() => _builder.SetResult();
        public void SetException(Exception exception) => _builder.SetException(exception);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        AsyncTaskMethodBuilder<T> _builder;
        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { _builder = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(_builder.Task);
        public void SetResult(T result) => _builder.SetResult(result);
        public void SetException(Exception exception) => _builder.SetException(exception);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        AsyncTaskMethodBuilder _builder; // only schedules the continuations; its task is never looked at
        public static AsyncUniTaskVoidMethodBuilder Create() => new AsyncUniTaskVoidMethodBuilder { _builder = AsyncTaskMethodBuilder.Create() };
        public UniTaskVoid Task => default;
        public void SetResult() { }
        public void SetException(Exception exception)
        {
            if (exception is OperationCanceledException) return;
            if (Thread.CurrentThread.ManagedThreadId == PlayerLoopHost.MainThreadId) UnityEngine.Debug.LogException(exception);
            else PlayerLoopHost.Post(() => UnityEngine.Debug.LogException(exception));
        }
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}

namespace Cysharp.Threading.Tasks.Linq
{
    // The callers import this namespace; none of its operators is called.
    public static class UniTaskAsyncEnumerable { }
}
