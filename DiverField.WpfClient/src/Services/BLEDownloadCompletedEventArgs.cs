/*
 * Event payload that hands the result of a finished BLE download to subscribers.
 */
using System;

namespace DiverField.WpfClient.Services
{
    public class BLEDownloadCompletedEventArgs : EventArgs
    {
        public DownloadResult DownloadResult { get; set; }
    }
}
