using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace MelmeFen.Utils
{
    /// <summary>
    /// Office calls the add-in on its main thread without a synchronization context, so a plain await
    /// there continues on the thread pool. WithUIContext makes the continuation run on the thread that
    /// awaited (its context or dispatcher), or else on the Office main thread.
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
                void Complete(object _)
                {
                    var previous = SynchronizationContext.Current;
                    SynchronizationContext.SetSynchronizationContext(context);
                    try
                    {
                        if (t.IsCanceled)
                            tcs.TrySetCanceled();
                        else if (t.IsFaulted)
                            tcs.TrySetException(t.Exception.InnerExceptions);
                        else
                            tcs.TrySetResult(getResult((TTask)t));
                    }
                    finally
                    {
                        SynchronizationContext.SetSynchronizationContext(previous);
                    }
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
            var current = SynchronizationContext.Current;
            if (current != null && current.GetType() != typeof(SynchronizationContext))
                return current;
            var dispatcher = Dispatcher.FromThread(Thread.CurrentThread) ?? TaskRunner.Instance.Dispatcher;
            return dispatcher == null ? null : new DispatcherSynchronizationContext(dispatcher);
        }
    }
}
