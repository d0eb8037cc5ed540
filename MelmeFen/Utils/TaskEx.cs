using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace MelmeFen.Utils
{
    public static class TaskEx
    {
        public static Task CompletedTask => Task.CompletedTask;

        /// <summary>
        /// Ends with <see cref="OperationCanceledException"/> as soon as the token fires, leaving the task to run on.
        /// </summary>
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            await WhenFirst(task, cancellationToken, null).ConfigureAwait(false);
            return await task.ConfigureAwait(false);
        }

        public static async Task WithCancellation(this Task task, CancellationToken cancellationToken)
        {
            await WhenFirst(task, cancellationToken, null).ConfigureAwait(false);
            await task.ConfigureAwait(false);
        }

        /// <summary>
        /// Ends with <see cref="TimeoutException"/> when the task has not finished within the timeout.
        /// </summary>
        public static async Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout)
        {
            await WhenFirst(task, CancellationToken.None, timeout).ConfigureAwait(false);
            return await task.ConfigureAwait(false);
        }

        public static async Task TimeoutAfter(this Task task, TimeSpan timeout)
        {
            await WhenFirst(task, CancellationToken.None, timeout).ConfigureAwait(false);
            await task.ConfigureAwait(false);
        }

        private static async Task WhenFirst(Task task, CancellationToken cancellationToken, TimeSpan? timeout)
        {
            if (task.IsCompleted)
                return;
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                var delay = Task.Delay(timeout ?? Timeout.InfiniteTimeSpan, cts.Token);
                var first = await Task.WhenAny(task, delay).ConfigureAwait(false);
                cts.Cancel();
                if (first == task)
                    return;
                cancellationToken.ThrowIfCancellationRequested();
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Starts the action on the thread pool with the caller's culture and UI culture.
        /// </summary>
        public static Task StartNewWithPersistedCulture(this TaskFactory factory, Action action)
        {
            var culture = CultureInfo.CurrentCulture;
            var uiCulture = CultureInfo.CurrentUICulture;
            return factory.StartNew(() =>
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                action();
            });
        }
    }
}
