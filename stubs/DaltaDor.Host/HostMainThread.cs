// Stand-in for the phone's main (UI) thread: app code runs one piece at a time under one lock,
// with this context current, so `await` comes back to it. It counts the app's async void
// handlers that have not finished and the continuations queued, so the host can wait for them.
using System;
using System.Threading;

namespace DaltaDor.Host
{
    public class HostMainThread : SynchronizationContext
    {
        private readonly object _lock = new object();
        private int _busy;

        // True when no async void handler is running and no continuation is queued.
        public bool IsIdle => Volatile.Read(ref _busy) == 0;

        public override void OperationStarted() => Interlocked.Increment(ref _busy);

        public override void OperationCompleted() => Interlocked.Decrement(ref _busy);

        public override void Post(SendOrPostCallback callback, object state)
        {
            Interlocked.Increment(ref _busy);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                TryRun(() => callback(state));
                Interlocked.Decrement(ref _busy);
            });
        }

        public override void Send(SendOrPostCallback callback, object state) => Run(() => callback(state));

        public override SynchronizationContext CreateCopy() => this;

        // Runs the action on the main thread; its exceptions reach the caller.
        public void Run(Action action)
        {
            lock (_lock)
            {
                var previous = Current;
                SetSynchronizationContext(this);
                try
                {
                    action();
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            }
        }

        public T Run<T>(Func<T> func)
        {
            var result = default(T);
            Run(() => { result = func(); });
            return result;
        }

        // Runs the action on the main thread; an exception is reported as the phone would crash on it.
        public bool TryRun(Action action)
        {
            try
            {
                Run(action);
                return true;
            }
            catch (Exception exception)
            {
                Phone.Report(exception);
                return false;
            }
        }
    }
}
