using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace MelmeFen.Utils
{
    /// <summary>
    /// Runs work on the Office main thread, through the dispatcher of that thread.
    /// The add-in's start calls <see cref="Start"/> on the main thread; until then nothing can be marshalled.
    /// </summary>
    public class TaskRunner
    {
        public static TaskRunner Instance { get; } = new TaskRunner();

        private TaskRunner()
        {
        }

        public Dispatcher Dispatcher { get; private set; }

        public bool IsStarted => Dispatcher != null;

        /// <summary>
        /// Binds the runner to the calling thread's dispatcher (the Office main thread).
        /// </summary>
        public void Start()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        public bool CheckAccess() => Dispatcher != null && Dispatcher.CheckAccess();

        public void VerifyAccess()
        {
            if (Dispatcher == null)
                throw new InvalidOperationException("The task runner has not been started.");
            Dispatcher.VerifyAccess();
        }

        /// <summary>
        /// Queues the action on the main thread. When the runner is not started it throws, or
        /// drops the action when <paramref name="throwIfNotStarted"/> is false.
        /// </summary>
        public void BeginInvoke(Action action, bool throwIfNotStarted = true)
        {
            if (!EnsureStarted(throwIfNotStarted))
                return;
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Runs the action on the main thread: at once when already there, else queued.
        /// </summary>
        public Task RunInWordMainThreadAsync(Action action, bool throwIfNotStarted = true)
        {
            return RunInWordMainThreadAsync<object>(() =>
            {
                action();
                return null;
            }, throwIfNotStarted);
        }

        public Task<T> RunInWordMainThreadAsync<T>(Func<T> func, bool throwIfNotStarted = true)
        {
            if (!EnsureStarted(throwIfNotStarted))
                return Task.FromResult(default(T));
            if (Dispatcher.CheckAccess())
            {
                try
                {
                    return Task.FromResult(func());
                }
                catch (Exception e)
                {
                    return Task.FromException<T>(e);
                }
            }
            var tcs = new TaskCompletionSource<T>();
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            }));
            return tcs.Task;
        }

        /// <summary>
        /// Awaiting it lets the main thread's queued work run, then continues on the main thread.
        /// </summary>
        public DispatcherYieldAwaitable Yield()
        {
            EnsureStarted(true);
            return new DispatcherYieldAwaitable(Dispatcher, DispatcherPriority.Background);
        }

        private bool EnsureStarted(bool throwIfNotStarted)
        {
            if (Dispatcher != null && !Dispatcher.HasShutdownStarted)
                return true;
            if (throwIfNotStarted)
                throw new InvalidOperationException("The task runner has not been started.");
            return false;
        }
    }

    /// <summary>
    /// An awaitable that continues on the given dispatcher, always through its queue, at the given priority.
    /// </summary>
    public readonly struct DispatcherYieldAwaitable
    {
        private readonly Dispatcher _dispatcher;
        private readonly DispatcherPriority _priority;

        public DispatcherYieldAwaitable(Dispatcher dispatcher, DispatcherPriority priority)
        {
            _dispatcher = dispatcher;
            _priority = priority;
        }

        public Awaiter GetAwaiter() => new Awaiter(_dispatcher, _priority);

        public readonly struct Awaiter : INotifyCompletion
        {
            private readonly Dispatcher _dispatcher;
            private readonly DispatcherPriority _priority;

            public Awaiter(Dispatcher dispatcher, DispatcherPriority priority)
            {
                _dispatcher = dispatcher;
                _priority = priority;
            }

            public bool IsCompleted => false;

            public void OnCompleted(Action continuation) => _dispatcher.BeginInvoke(_priority, continuation);

            public void GetResult()
            {
            }
        }
    }
}
