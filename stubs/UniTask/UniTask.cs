// Stand-in for UniTask (UniRx.Async): async return types whose continuations run on the engine
// stand-in's frame loop, with the waits that the game calls (Delay, DelayFrame, WaitWhile,
// WaitUntil, WhenAll) and awaiting of AsyncOperation and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace UniRx.Async
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly Task task;
        public UniTask(Task task) { this.task = task; }
        internal Task AsTask() { return task ?? Task.CompletedTask; }
        /// <summary>
        /// Returns a Task awaiter, where UniTask returns its own awaiter type.
        /// </summary>
        public TaskAwaiter GetAwaiter() { return AsTask().GetAwaiter(); }

        /// <summary>Completes once the frame loop's clock has moved on by the delay.</summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming timing = PlayerLoopTiming.Update)
        {
            // The timing argument is ignored; UniTask checks the wait at that step of its player
            // loop.
            float until = (ignoreTimeScale ? Time.unscaledTime : Time.time) + millisecondsDelay / 1000f;
            return WaitUntil(() => (ignoreTimeScale ? Time.unscaledTime : Time.time) >= until);
        }
        public static UniTask Delay(TimeSpan delay, bool ignoreTimeScale = false) { return Delay((int)delay.TotalMilliseconds, ignoreTimeScale); }
        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming timing = PlayerLoopTiming.Update)
        {
            // The timing argument is ignored here as well.
            int until = Time.frameCount + delayFrameCount;
            return WaitUntil(() => Time.frameCount >= until);
        }
        public static UniTask WaitUntil(Func<bool> predicate)
        {
            var source = new TaskCompletionSource<bool>();
            Engine.WaitFor(predicate, () => source.TrySetResult(true));
            return new UniTask(source.Task);
        }
        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update) { return WaitUntil(() => !predicate()); }

        public static UniTask WhenAll(params UniTask[] tasks) { return new UniTask(Task.WhenAll(tasks.Select(t => t.AsTask()))); }
        public static UniTask WhenAll(IEnumerable<UniTask> tasks) { return WhenAll(tasks.ToArray()); }
        public static UniTask<T[]> WhenAll<T>(params UniTask<T>[] tasks) { return new UniTask<T[]>(Task.WhenAll(tasks.Select(t => t.AsTask()))); }
        public static UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks) { return WhenAll(tasks.ToArray()); }
        public static async UniTask<(T1, T2, T3)> WhenAll<T1, T2, T3>(UniTask<T1> task1, UniTask<T2> task2, UniTask<T3> task3)
        {
            await Task.WhenAll(task1.AsTask(), task2.AsTask(), task3.AsTask());
            return (await task1, await task2, await task3);
        }
    }

    /// <summary>The frame loop's step at which a wait is checked; the loop checks once a frame.</summary>
    public enum PlayerLoopTiming { Update }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Task<T> task;
        readonly T value;
        public UniTask(Task<T> task) { this.task = task; value = default(T); }
        public UniTask(T value) { task = null; this.value = value; }
        internal Task<T> AsTask() { return task ?? Task.FromResult(value); }
        public TaskAwaiter<T> GetAwaiter() { return AsTask().GetAwaiter(); }
        public bool IsCompleted { get { return task == null || task.IsCompleted; } }
        public static implicit operator UniTask(UniTask<T> t) { return new UniTask(t.AsTask()); }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder builder;
        public static AsyncUniTaskMethodBuilder Create() { return new AsyncUniTaskMethodBuilder { builder = AsyncTaskMethodBuilder.Create() }; }
        public UniTask Task { get { return new UniTask(builder.Task); } }
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine { builder.Start(ref stateMachine); }
        public void SetStateMachine(IAsyncStateMachine stateMachine) { builder.SetStateMachine(stateMachine); }
        public void SetResult() { builder.SetResult(); }
        /// <summary>As UniTask does, a fault that nobody awaits is logged rather than lost.</summary>
        public void SetException(Exception exception) { Debug.LogException(exception); builder.SetException(exception); }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine { builder.AwaitOnCompleted(ref awaiter, ref stateMachine); }
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine { builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine); }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        AsyncTaskMethodBuilder<T> builder;
        public static AsyncUniTaskMethodBuilder<T> Create() { return new AsyncUniTaskMethodBuilder<T> { builder = AsyncTaskMethodBuilder<T>.Create() }; }
        public UniTask<T> Task { get { return new UniTask<T>(builder.Task); } }
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine { builder.Start(ref stateMachine); }
        public void SetStateMachine(IAsyncStateMachine stateMachine) { builder.SetStateMachine(stateMachine); }
        public void SetResult(T result) { builder.SetResult(result); }
        /// <summary>
        /// Every fault is logged the moment it is set, even one that is awaited; UniTask reports
        /// only faults that nobody observes.
        /// </summary>
        public void SetException(Exception exception) { Debug.LogException(exception); builder.SetException(exception); }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine { builder.AwaitOnCompleted(ref awaiter, ref stateMachine); }
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine { builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine); }
    }

    public static class UnityAsyncExtensions
    {
        /// <summary>Awaiting an AsyncOperation continues on the frame after it is done.</summary>
        public static TaskAwaiter GetAwaiter(this AsyncOperation operation)
        {
            return UniTask.WaitUntil(() => operation.isDone).GetAwaiter();
        }

        /// <summary>Awaiting an enumerator runs it as a coroutine on a hidden runner.</summary>
        public static TaskAwaiter GetAwaiter(this IEnumerator enumerator)
        {
            var runner = CoroutineRunner.Instance;
            var routine = runner.StartCoroutine(enumerator);
            return UniTask.WaitUntil(() => routine.routine.done).GetAwaiter();
        }

        sealed class CoroutineRunner : MonoBehaviour
        {
            static CoroutineRunner instance;
            public static CoroutineRunner Instance
            {
                get
                {
                    if (instance == null)
                    {
                        var go = new GameObject("UniTask CoroutineRunner");
                        DontDestroyOnLoad(go);
                        instance = go.AddComponent<CoroutineRunner>();
                    }
                    return instance;
                }
            }
        }
    }
}
