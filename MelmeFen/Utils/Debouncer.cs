using System;
using System.Threading;

namespace MelmeFen.Utils
{
    /// <summary>
    /// Runs an action once calls have stopped for the given time: every call replaces the pending
    /// action and restarts the wait. The action runs on a thread-pool thread.
    /// </summary>
    public class Debouncer : IDisposable
    {
        private readonly object _sync = new object();
        private Timer _timer;
        private Action<object> _action;
        private object _param;
        private int _generation;
        private bool _disposed;

        public void Debounce(int milliseconds, Action<object> action, object param = null)
        {
            lock (_sync)
            {
                if (_disposed)
                    return;
                _action = action;
                _param = param;
                var generation = ++_generation;
                _timer?.Dispose();
                _timer = new Timer(_ => Fire(generation), null, milliseconds, Timeout.Infinite);
            }
        }

        private void Fire(int generation)
        {
            Action<object> action;
            object param;
            lock (_sync)
            {
                if (_disposed || generation != _generation)
                    return;
                action = _action;
                param = _param;
                _action = null;
                _param = null;
                _timer?.Dispose();
                _timer = null;
            }
            action?.Invoke(param);
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _disposed = true;
                _action = null;
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
