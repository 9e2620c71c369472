/*
 * Event payload pairing a command string with downloaded header bytes.
 */
namespace DiverField.BLEAdapter.Events
{
    public class DiverHeaderDownloadedEventArgs
    {
        public string Command { get; set; }
        public byte[] HeaderData { get; set; }
    }
}
