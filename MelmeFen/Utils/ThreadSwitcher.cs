using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using PRITENOTextObjectModel;

namespace MelmeFen.Utils
{
    /// <summary>
    /// Awaitables that move the rest of an async method to another thread:
    /// <c>await ThreadSwitcher.ResumeForeground()</c> continues on the Office main thread,
    /// <c>await ThreadSwitcher.ResumeBackground()</c> on the thread pool.
    /// </summary>
    public static class ThreadSwitcher
    {
        public static DispatcherSwitchAwaitable ResumeForeground()
        {
            return new DispatcherSwitchAwaitable(TaskRunner.Instance.Dispatcher, DispatcherPriority.Normal);
        }

        public static DispatcherSwitchAwaitable ResumeForeground(DispatcherPriority priority)
        {
            return new DispatcherSwitchAwaitable(TaskRunner.Instance.Dispatcher, priority);
        }

        public static DispatcherSwitchAwaitable SwitchTo(ITaskRunner taskRunner, DispatcherPriority priority)
        {
            return new DispatcherSwitchAwaitable(taskRunner.Dispatcher, priority);
        }

        public static ThreadPoolSwitchAwaitable ResumeBackground() => new ThreadPoolSwitchAwaitable();

        public readonly struct DispatcherSwitchAwaitable : INotifyCompletion
        {
            private readonly Dispatcher _dispatcher;
            private readonly DispatcherPriority _priority;

            public DispatcherSwitchAwaitable(Dispatcher dispatcher, DispatcherPriority priority)
            {
                _dispatcher = dispatcher ?? throw new InvalidOperationException("No dispatcher to switch to.");
                _priority = priority;
            }

            public DispatcherSwitchAwaitable GetAwaiter() => this;

            public bool IsCompleted => _dispatcher.CheckAccess();

            public void OnCompleted(Action continuation) => _dispatcher.BeginInvoke(_priority, continuation);

            public void GetResult()
            {
            }
        }

        public readonly struct ThreadPoolSwitchAwaitable : INotifyCompletion
        {
            public ThreadPoolSwitchAwaitable GetAwaiter() => this;

            public bool IsCompleted => Thread.CurrentThread.IsThreadPoolThread && SynchronizationContext.Current == null;

            public void OnCompleted(Action continuation) => ThreadPool.QueueUserWorkItem(_ => continuation());

            public void GetResult()
            {
            }
        }
    }
}
