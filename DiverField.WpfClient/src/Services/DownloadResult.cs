/*
 * Outcome of a download: the parsed series, DAT file name, raw bytes, graph, error text and
 * completion and cancellation flags.
 */
using DiverField.Core.Domain;

namespace DiverField.WpfClient.Services
{
    public class DownloadResult
    {
        public DataSeries DataSeries { get; set; }
        public string DatFileName { get; set; }
        public string Error { get; set; }
        public DataSeriesGraph Graph { get; set; }
        public bool IsCompleted { get; set; }
        /// <summary>
        /// Success depends only on Error, so a null, empty or whitespace error counts as success.
        /// </summary>
        public bool IsSuccess => string.IsNullOrWhiteSpace(Error);
        public byte[] RawData { get; set; }
        public bool IsCancelled { get; set; }
    }
}
