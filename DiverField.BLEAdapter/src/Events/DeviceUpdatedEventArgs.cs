/*
 * Event payload carrying the device whose details were updated.
 */
using DiverOffice.BLEAdapter.Schema;

namespace DiverField.BLEAdapter.Events
{
    public class DeviceUpdatedEventArgs
    {
        public WatcherDevice Device { get; set; }
    }
}
