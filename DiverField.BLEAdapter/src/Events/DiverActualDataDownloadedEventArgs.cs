/*
 * Event payload holding the actual-data response as raw text.
 */
namespace DiverField.BLEAdapter.Events
{
    public class DiverActualDataDownloadedEventArgs
    {
        public string ActualDataResponse { get; set; }
    }
}
