/*
 * Passes a handler the user's premium state before and after a change. Either value may be null,
 * because IsPremium is null until details load.
 */
using System;

namespace MelmeFen
{
    public class IsPremiumChangedEventArgs : EventArgs
    {
        public IsPremiumChangedEventArgs(bool? oldValue, bool? newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public bool? OldValue { get; }

        public bool? NewValue { get; }
    }
}
