/*
 * Event payload for a diver connection check, giving the device id, a connected flag and an
 * E1StatusCodes result.
 */
namespace DiverField.BLEAdapter.Events
{
    public enum E1StatusCodes
    {
        DiverAndDXTConnected,
        DXTCableNotConnected,
        DXTCableConnectedDiverNotConnected,
        DXTCableLeakageCurrent,
        ErrorResponse
    }

    public class DiverConnectedEventArgs
    {
        public string DeviceId { get; set; }
        public bool IsConnected { get; set; }

        /// <summary>
        /// Left unset, this reads as DiverAndDXTConnected, the enum's first member.
        /// </summary>
        public E1StatusCodes E1StatusCode { get; set; }
    }
}
