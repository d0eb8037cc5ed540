using System;
using System.Threading;
using log4net;

namespace MelmeFen.Utils
{
    /// <summary>
    /// A background job that calls its callback every interval until the token is cancelled or the
    /// job is disposed. Runs never overlap: the next wait starts when a run has finished.
    /// </summary>
    public class TimerJob : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(TimerJob));

        private readonly Action<CancellationToken> _callback;
        private readonly int _intervalMs;
        private readonly CancellationTokenSource _cts;
        private readonly Timer _timer;
        private readonly object _sync = new object();
        private bool _disposed;

        public TimerJob(string name, string description, int intervalMs, CancellationToken cancellationToken, Action<CancellationToken> callback)
        {
            Name = name;
            Description = description;
            _intervalMs = intervalMs;
            _callback = callback;
            _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            _timer = new Timer(OnTick, null, Timeout.Infinite, Timeout.Infinite);
            _cts.Token.Register(Dispose);
            lock (_sync)
            {
                if (!_disposed)
                    _timer.Change(intervalMs, Timeout.Infinite);
            }
        }

        public string Name { get; }

        public string Description { get; }

        private void OnTick(object state)
        {
            var token = _cts.Token;
            if (token.IsCancellationRequested)
                return;
            try
            {
                _callback(token);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                _log.Error($"Timer job '{Name}' failed", ex);
            }
            lock (_sync)
            {
                if (!_disposed)
                    _timer.Change(_intervalMs, Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_disposed)
                    return;
                _disposed = true;
                _timer.Dispose();
            }
            try
            {
                _cts.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
