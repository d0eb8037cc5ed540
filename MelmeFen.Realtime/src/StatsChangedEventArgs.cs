using System;

namespace MelmeFen.Realtime
{
    /// <summary>
    /// Event args for the <see cref="AbstractCheckQueue.ReportsChanged"/> event.
    /// </summary>
    public class StatsChangedEventArgs : EventArgs
    {
        public static readonly StatsChangedEventArgs Empty = new StatsChangedEventArgs();
    }
}
