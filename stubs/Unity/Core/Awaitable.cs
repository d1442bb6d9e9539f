// Stand-in for UnityEngine.Awaitable: NextFrameAsync and WaitForSecondsAsync resume from the frame loop; async Awaitable<T> methods.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Awaitable : INotifyCompletion
    {
        static readonly List<(Awaitable a, int frame, float at)> waiting = new List<(Awaitable, int, float)>();
        Action continuation;
        public bool IsCompleted { get; protected set; }

        public static Awaitable NextFrameAsync()
        {
            var a = new Awaitable();
            waiting.Add((a, Time.frameCount + 1, 0f));
            return a;
        }
        public static Awaitable WaitForSecondsAsync(float seconds)
        {
            var a = new Awaitable();
            // Unity's version also takes an optional cancellation token, so a wait here can't be
            // cancelled.
            waiting.Add((a, 0, Time.time + seconds));
            return a;
        }
        internal static void RunDue()
        {
            foreach (var w in waiting.ToArray())
                if (w.frame > 0 ? Time.frameCount >= w.frame : Time.time >= w.at - 1e-5f)
                {
                    waiting.Remove(w);
                    w.a.Complete();
                }
        }
        internal static void Clear() => waiting.Clear();

        protected void Complete()
        {
            IsCompleted = true;
            var c = continuation;
            continuation = null;
            c?.Invoke();
        }
        public Awaitable GetAwaiter() => this;
        public void GetResult() { }
        public void OnCompleted(Action c)
        {
            if (IsCompleted) c();
            else continuation += c;
        }
    }

    [AsyncMethodBuilder(typeof(AwaitableMethodBuilder<>))]
    public class Awaitable<T> : Awaitable
    {
        T result;
        Exception error;
        internal void SetResult(T value) { result = value; Complete(); }
        internal void SetException(Exception e) { error = e; Complete(); }
        public new Awaitable<T> GetAwaiter() => this;
        public new T GetResult()
        {
            if (error != null) throw error;
            return result;
        }
    }

    public struct AwaitableMethodBuilder<T>
    {
        Awaitable<T> task;
        IAsyncStateMachine machine;
        public static AwaitableMethodBuilder<T> Create() => new AwaitableMethodBuilder<T> { task = new Awaitable<T>() };
        public Awaitable<T> Task => task;
        public void Start<TSM>(ref TSM stateMachine) where TSM : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) => machine = stateMachine;
        public void SetResult(T result) => task.SetResult(result);
        public void SetException(Exception exception)
        {
            Debug.LogException(exception);
            task.SetException(exception);
        }
        public void AwaitOnCompleted<TA, TSM>(ref TA awaiter, ref TSM stateMachine) where TA : INotifyCompletion where TSM : IAsyncStateMachine
        {
            if (machine == null)
            {
                machine = stateMachine;
                machine.SetStateMachine(machine);
            }
            awaiter.OnCompleted(machine.MoveNext);
        }
        public void AwaitUnsafeOnCompleted<TA, TSM>(ref TA awaiter, ref TSM stateMachine) where TA : ICriticalNotifyCompletion where TSM : IAsyncStateMachine
            => AwaitOnCompleted(ref awaiter, ref stateMachine);
    }
}
