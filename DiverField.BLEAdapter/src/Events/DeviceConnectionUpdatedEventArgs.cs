/*
 * Event payload type for a connection update; it holds no data.
 */
using DiverOffice.BLEAdapter.Schema;

namespace DiverField.BLEAdapter.Events
{
    public class DeviceConnectionUpdatedEventArgs
    {
    }
}
