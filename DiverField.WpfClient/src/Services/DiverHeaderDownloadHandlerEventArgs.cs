/*
 * Event payload that gives a diver header download handler its device monitor, logger, download
 * context and cancellation token.
 */
using System;
using DiverField.BLECommunicator;
using DiverOffice.BL;
using System.Threading;

namespace DiverField.WpfClient.Services
{
    public class DiverHeaderDownloadHandlerEventArgs : EventArgs
    {
        public BLEDeviceMonitor BLEDeviceMonitor { get; set; }
        public Logger Logger { get; set; }
        public DownloadContext DownloadContext { get; set; }
        public CancellationToken CancellationToken { get; set; }
    }
}
