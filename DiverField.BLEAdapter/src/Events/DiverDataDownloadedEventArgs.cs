/*
 * Event payload pairing a command string with the bytes it downloaded.
 */
namespace DiverField.BLEAdapter.Events
{
    public class DiverDataDownloadedEventArgs
    {
        public string Command { get; set; }
        public byte[] DiverData { get; set; }
    }
}
