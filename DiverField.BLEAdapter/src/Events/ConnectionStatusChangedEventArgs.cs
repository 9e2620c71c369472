/*
 * Event payload that reports whether a connection is now up.
 */
using System;

namespace DiverField.BLEAdapter.Events
{
    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}
