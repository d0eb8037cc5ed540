using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace PRITENOTextObjectModel
{
    /// <summary>
    /// An <see cref="ITaskRunner"/> over a dispatcher. Work asked for on the dispatcher's own thread runs at once.
    /// </summary>
    public class DispatcherTaskRunner : ITaskRunner
    {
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
            if (!Dispatcher.CheckAccess())
            {
                return Dispatcher.InvokeAsync(func, DispatcherPriority.Normal, cancellationToken).Task;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return Task.FromCanceled<T>(cancellationToken);
            }

            try
            {
                return Task.FromResult(func());
            }
            catch (OperationCanceledException)
            {
                return Task.FromCanceled<T>(cancellationToken.IsCancellationRequested ? cancellationToken : new CancellationToken(true));
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        public void VerifyAccess()
        {
            Dispatcher.VerifyAccess();
        }
    }
}
