/*
 * Result of a connection attempt, holding device identity, connection and error state, messages
 * and the time of connection.
 */
namespace DiverField.BLEAdapter.Schema
{
    public class ConnectionResult
    {
        public string DeviceId { get; set; }
        public string Name { get; set; }
        public bool IsConnected { get; set; }
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
        public string DemoText { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public System.DateTime ConnectedTime { get; set; }
    }
}
