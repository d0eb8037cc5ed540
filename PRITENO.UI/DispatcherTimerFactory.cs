/*
 * Wraps WPF's DispatcherTimer behind IDispatcherTimer, so callers get a disposable timer whose
 * Tick reports the wrapper as sender. The adapter forwards Interval and IsEnabled to the inner
 * timer until Dispose. Dispose stops the timer, detaches the handler and drops it, after which any
 * property access throws ObjectDisposedException.
 */
using System;
using System.Windows.Threading;

namespace PRITENO.UI;

public interface IDispatcherTimer : IDisposable
{
    TimeSpan Interval { get; set; }

    bool IsEnabled { get; set; }

    event EventHandler Tick;
}

public static class DispatcherTimerFactory
{
    /// <summary>
    /// A stopped timer on the current thread's dispatcher.
    /// </summary>
    public static IDispatcherTimer CreateTimer(DispatcherPriority priority)
    {
        return new DispatcherTimerAdapter(new DispatcherTimer(priority));
    }

    private sealed class DispatcherTimerAdapter : IDispatcherTimer
    {
        private DispatcherTimer _timer;

        public DispatcherTimerAdapter(DispatcherTimer timer)
        {
            _timer = timer;
            _timer.Tick += OnTick;
        }

        public TimeSpan Interval
        {
            get => Timer.Interval;
            set => Timer.Interval = value;
        }

        public bool IsEnabled
        {
            get => Timer.IsEnabled;
            set => Timer.IsEnabled = value;
        }

        public event EventHandler Tick;

        public void Dispose()
        {
            // A second Dispose returns here because the timer is already dropped.
            if (_timer == null)
                return;
            _timer.Stop();
            _timer.Tick -= OnTick;
            _timer = null;
        }

        private DispatcherTimer Timer => _timer ?? throw new ObjectDisposedException(nameof(IDispatcherTimer));

        /// <summary>
        /// Re-raises with this adapter as sender instead of the inner DispatcherTimer.
        /// </summary>
        private void OnTick(object sender, EventArgs e) => Tick?.Invoke(this, e);
    }
}
