/*
 * Event payload carrying the device that was just added.
 */
using DiverOffice.BLEAdapter.Schema;

namespace DiverField.BLEAdapter.Events
{
    public class DeviceAddedEventArgs
    {
        public WatcherDevice Device { get; set; }
    }
}
