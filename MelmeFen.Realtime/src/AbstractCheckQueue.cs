/*
 * Keeps an ordered list of changed document blocks under a lock and checks them one at a time
 * through the subclass's CheckBlockAsync. Start sets the running flag and starts processing; Pause
 * ends the loop after the current block, and Stop also empties the list. The _processing flag lets
 * only one loop run at a time. A loop raises OnQueueBusy with a progress callback and, if it ends
 * with nothing left, resets the pass counters, calls QueueDrained and raises OnQueueEmpty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelmeFen.Realtime
{
    /// <summary>
    /// A queue of changed blocks checked one after the other while the queue runs.
    /// </summary>
    public abstract class AbstractCheckQueue : IDisposable
    {
        /// <summary>
        /// Also the lock guarding _processing and the two pass counters.
        /// </summary>
        private readonly List<IDocumentBlock> _queue = new List<IDocumentBlock>();
        private bool _running;
        private bool _processing;
        /// <summary>
        /// _queuedInPass counts distinct blocks added during a pass and _checkedInPass counts
        /// blocks checked; both reset to zero when the queue drains.
        /// </summary>
        private int _queuedInPass;
        private int _checkedInPass;

        public event EventHandler OnQueueEmpty;

        public event EventHandler<QueueBusyEventArgs> OnQueueBusy;

        public event EventHandler<StatsChangedEventArgs> ReportsChanged;

        public bool IsRunning => _running;

        /// <summary>Runs the queue, checking the blocks queued while it was paused.</summary>
        public void Start()
        {
            _running = true;
            ProcessQueuedChanges();
        }

        public void Pause()
        {
            _running = false;
        }

        public void Stop()
        {
            _running = false;
            lock (_queue)
            {
                _queue.Clear();
            }
        }

        public bool QueueEmpty()
        {
            lock (_queue)
            {
                return _queue.Count == 0 && !_processing;
            }
        }

        protected void Enqueue(IDocumentBlock block, BlockPriority priority)
        {
            lock (_queue)
            {
                var index = _queue.IndexOf(block);
                if (index >= 0)
                {
                    // The block is already queued, so a normal-priority request leaves its place
                    // unchanged and does not count it twice.
                    if (priority != BlockPriority.HighPriority)
                    {
                        return;
                    }
                    _queue.RemoveAt(index);
                }
                else
                {
                    // Counted only when the block is new, so moving a queued block to the front
                    // does not raise the total.
                    _queuedInPass++;
                }

                if (priority == BlockPriority.HighPriority)
                {
                    _queue.Insert(0, block);
                }
                else
                {
                    _queue.Add(block);
                }
            }
        }

        protected void Dequeue(IDocumentBlock block)
        {
            lock (_queue)
            {
                _queue.Remove(block);
            }
        }

        public void ProcessQueuedChanges()
        {
            // Starts the async loop without waiting for it.
            _ = ProcessQueuedChangesAsync();
        }

        /// <summary>
        /// Checks queued blocks until the queue is empty or paused; raises OnQueueBusy first and OnQueueEmpty when done.
        /// </summary>
        public async Task ProcessQueuedChangesAsync()
        {
            lock (_queue)
            {
                // Returns at once when paused, already looping or empty, so a second caller never
                // starts a parallel loop.
                if (!_running || _processing || _queue.Count == 0)
                {
                    return;
                }
                _processing = true;
            }

            OnQueueBusy?.Invoke(this, new QueueBusyEventArgs(GetCheckPercentage));
            try
            {
                // _running is read on each round, so Pause or Stop ends the loop after the block
                // in hand.
                while (_running && TryDequeue(out var block))
                {
                    await CheckBlockAsync(block);
                    lock (_queue)
                    {
                        // Counted after each check, including checks that return early.
                        _checkedInPass++;
                    }
                }
            }
            finally
            {
                // Cleared even when a check throws, so a later call can start a new loop.
                lock (_queue)
                {
                    _processing = false;
                }
            }

            // Checked again because blocks may have arrived during the last check; if any remain,
            // as after Pause, the counters are kept so that progress carries on.
            if (QueueEmpty())
            {
                lock (_queue)
                {
                    _queuedInPass = _checkedInPass = 0;
                }
                QueueDrained();
                OnQueueEmpty?.Invoke(this, EventArgs.Empty);
            }
        }

        protected abstract Task CheckBlockAsync(IDocumentBlock block);

        protected virtual void QueueDrained()
        {
        }

        protected void RaiseReportsChanged()
        {
            ReportsChanged?.Invoke(this, StatsChangedEventArgs.Empty);
        }

        private bool TryDequeue(out IDocumentBlock block)
        {
            lock (_queue)
            {
                block = _queue.Count > 0 ? _queue[0] : null;
                if (block != null)
                {
                    _queue.RemoveAt(0);
                }
                return block != null;
            }
        }

        private double GetCheckPercentage()
        {
            lock (_queue)
            {
                // With 3 blocks checked out of 4 queued this gives 75; when nothing has been
                // queued it reports 100.
                return _queuedInPass == 0 ? 100 : 100.0 * _checkedInPass / _queuedInPass;
            }
        }

        public virtual void Dispose()
        {
            // Disposing stops and clears the queue; a loop that is waiting on a check ends the
            // next time it reads _running.
            Stop();
        }
    }
}
