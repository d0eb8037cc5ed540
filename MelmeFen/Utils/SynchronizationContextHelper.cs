using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace MelmeFen.Utils
{
    /// <summary>
    /// Office calls the add-in on its main thread without a synchronization context, so a plain await
    /// there continues on the thread pool. WithUIContext makes the continuation run on the thread that
    /// awaited (its dispatcher or context), or else on the Office main thread.
    /// </summary>
    public static class SynchronizationContextHelper
    {
        public static Task WithUIContext(this Task task)
        {
            return WithUIContextCore(task, t =>
            {
                t.GetAwaiter().GetResult();
                return (object)null;
            });
        }

        public static Task<T> WithUIContext<T>(this Task<T> task)
        {
            return WithUIContextCore(task, t => t.GetAwaiter().GetResult());
        }

        private static Task<T> WithUIContextCore<TTask, T>(TTask task, Func<TTask, T> getResult) where TTask : Task
        {
            var context = GetUIContext();
            var tcs = new TaskCompletionSource<T>();
            task.ContinueWith(t =>
            {
                // Completing here runs a context-free await's continuation inline, on this thread.
                void Complete(object _)
                {
                    if (t.IsCanceled)
                        tcs.TrySetCanceled();
                    else if (t.IsFaulted)
                        tcs.TrySetException(t.Exception.InnerExceptions);
                    else
                        tcs.TrySetResult(getResult((TTask)t));
                }

                if (context == null)
                    Complete(null);
                else
                    context.Post(Complete, null);
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            return tcs.Task;
        }

        private static SynchronizationContext GetUIContext()
        {
            var dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            if (dispatcher != null)
                return new DispatcherContext(dispatcher);
            var current = SynchronizationContext.Current;
            if (current != null && current.GetType() != typeof(SynchronizationContext))
                return current;
            dispatcher = TaskRunner.Instance.Dispatcher;
            return dispatcher == null ? null : new DispatcherContext(dispatcher);
        }

        /// <summary>
        /// Posts to a dispatcher's queue.
        /// </summary>
        private sealed class DispatcherContext : SynchronizationContext
        {
            private readonly Dispatcher _dispatcher;

            public DispatcherContext(Dispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => d(state)));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_dispatcher.CheckAccess())
                    d(state);
                else
                    _dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => d(state)));
            }

            public override SynchronizationContext CreateCopy() => new DispatcherContext(_dispatcher);
        }
    }
}
