/*
 * Event payload carrying the device that was just removed.
 */
using DiverOffice.BLEAdapter.Schema;

namespace DiverField.BLEAdapter.Events
{
    public class DeviceRemovedEventArgs
    {
        public WatcherDevice Device { get; set; }
    }
}
