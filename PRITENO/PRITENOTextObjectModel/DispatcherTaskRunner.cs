/*
 * Wraps a WPF Dispatcher so callers get a Task for work run on its thread. InvokeAsync runs the
 * delegate inline when the caller already has access, and otherwise posts it through BeginInvoke.
 * In both cases Run settles the TaskCompletionSource, so cancellation and exceptions become a
 * canceled or faulted task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace PRITENOTextObjectModel
{
    /// <summary>
    /// An <see cref="ITaskRunner"/> over a dispatcher. Work asked for on the dispatcher's own thread runs at once, other work is queued on it.
    /// </summary>
    public class DispatcherTaskRunner : ITaskRunner
    {
        /// <summary>
        /// One cached runner per thread, because Dispatcher.CurrentDispatcher also belongs to the
        /// calling thread and creates a dispatcher for a thread that has none.
        /// </summary>
        [ThreadStatic]
        private static DispatcherTaskRunner _forCurrentThread;

        public DispatcherTaskRunner(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        /// <summary>
        /// The runner of the calling thread's dispatcher.
        /// </summary>
        public static DispatcherTaskRunner ForCurrentThread =>
            _forCurrentThread ?? (_forCurrentThread = new DispatcherTaskRunner(Dispatcher.CurrentDispatcher));

        public Dispatcher Dispatcher { get; }

        public virtual void BeginInvoke(Action action)
        {
            Dispatcher.BeginInvoke(action);
        }

        public Task InvokeAsync(Action action, CancellationToken cancellationToken = default)
        {
            return InvokeAsync<object>(() =>
            {
                action();
                return null;
            }, cancellationToken);
        }

        public Task<T> InvokeAsync<T>(Func<T> func, CancellationToken cancellationToken = default)
        {
            // Continuations run asynchronously, so code awaiting the task does not run inside
            // SetResult on the dispatcher thread.
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (Dispatcher.CheckAccess())
            {
                Run(func, cancellationToken, completion);
            }
            else
            {
                // This goes through the virtual BeginInvoke, so a subclass that overrides it also
                // changes how queued work is posted.
                BeginInvoke(() => Run(func, cancellationToken, completion));
            }

            return completion.Task;
        }

        private static void Run<T>(Func<T> func, CancellationToken cancellationToken, TaskCompletionSource<T> completion)
        {
            // The token is checked only once, before the delegate starts; a later cancellation
            // counts only if the delegate throws OperationCanceledException itself.
            if (cancellationToken.IsCancellationRequested)
            {
                completion.SetCanceled();
                return;
            }

            try
            {
                completion.SetResult(func());
            }
            catch (OperationCanceledException)
            {
                completion.SetCanceled();
            }
            catch (Exception e)
            {
                completion.SetException(e);
            }
        }

        public void VerifyAccess()
        {
            Dispatcher.VerifyAccess();
        }
    }
}
