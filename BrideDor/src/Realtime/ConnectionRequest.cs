/*
 * Stamps each request with its UTC start time and reports it as slow once more than 20 seconds
 * have passed since then.
 */
using System;

namespace BrideDor.Realtime
{
    internal class ConnectionRequest
    {
        public ConnectionRequest() => 
            Started = DateTime.UtcNow;

        public DateTime Started { get; set; }

        public bool IsSlow() => 
            (DateTime.UtcNow - Started).TotalSeconds > 20;
    }
}
