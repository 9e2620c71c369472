/*
 * Carries one exported output: its format name, content stream, proposed file name and the newest
 * measurement time it contains.
 */
using System;
using System.IO;

namespace ALTALIX.Diver.Exporters
{
    public class ExportResult
    {
        public string Format { get; set; }
        public Stream Stream { get; set; }

        /// <summary>
        /// Gets the filename sugestion for the File.
        /// </summary>
        public string FileNameProposal { get; set; }
        public DateTime? LastExportedMeasurementPoint { get; set; }
    }
}
