/*
 * Event data whose GetCheckPercentage calls the stored delegate each time, so the value is read
 * live, not captured.
 */
using System;

namespace MelmeFen.Realtime
{
    public class QueueBusyEventArgs
    {
        private readonly Func<double> _getCheckPercentage;

        internal QueueBusyEventArgs(Func<double> getCheckPercentage)
        {
            _getCheckPercentage = getCheckPercentage;
        }

        /// <returns>Percentage</returns>
        public double GetCheckPercentage()
        {
            return _getCheckPercentage.Invoke();
        }
    }
}
