/*
 * Keeps one CancellationTokenSource for the latest run. Each Start cancels the previous run's
 * token under the lock and then runs the function with a fresh token. When a run ends, it clears
 * the shared field only if no newer run has replaced it. Dispose cancels and disposes whatever
 * source is current.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BrideDor.Utils
{
    /// <summary>
    /// Runs an operation. If the operation is started again, the previous
    /// operation is cancelled. If an operation is cancelled, the caller does not get a
    /// <see cref="OperationCanceledException"/>; they get a normal end to the operation.
    /// </summary>
    public class SelfCancelRestartOperation : IDisposable
    {
        private readonly Func<CancellationToken, Task> _function;
        /// <summary>
        /// The source of the newest run, or null when no run is in progress; it is read and written
        /// only under _lock.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="SelfCancelRestartOperation"/> class.
        /// </summary>
        /// <param name="function">The async operation to run. It is in charge of
        /// any thread-jumps it does internally.</param>
        public SelfCancelRestartOperation(Func<CancellationToken, Task> function)
        {
            _function = function ?? throw new ArgumentNullException(nameof(function));
        }

        /// <summary>Starts the process.</summary>
        /// <remarks>Caller is responsible for jumping back to their required synchronization context
        /// in the event that they need to.</remarks>
        public async Task Start()
        {
            CancellationTokenSource newCts;
            lock (_lock)
            {
                var oldCts = _cts;
                if (oldCts != null)
                {
                    try
                    {
                        // Cancel rethrows exceptions from callbacks registered on the token; these
                        // are swallowed so the new run still starts.
                        oldCts.Cancel();
                    }
                    catch
                    {
                        // nothing much we can do here
                    }
                }

                newCts = new CancellationTokenSource();
                _cts = newCts;
            }

            try
            {
                // ConfigureAwait(false) lets the finally block run on a thread-pool thread.
                // Exceptions other than cancellation still reach the caller.
                await _function(newCts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // do nothing
            }
            finally
            {
                lock (_lock)
                {
                    // This stops an older run from clearing a newer run's source. For example, run
                    // A starts, then run B replaces _cts; when A finishes, _cts is B's source and
                    // stays set.
                    if (_cts == newCts)
                    {
                        _cts = null;
                    }
                }
            }
        }

        /// <summary>
        /// If a process is in progress, cancel it.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                var cts = _cts;
                // The field is cleared before the source is disposed, so a run that finishes later
                // sees a mismatch in its finally block and leaves the field alone.
                _cts = null;
                if (cts != null)
                {
                    try
                    {
                        cts.Cancel();
                    }
                    catch
                    {
                    }

                    cts.Dispose();
                }
            }
        }
    }
}
