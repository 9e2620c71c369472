using ALTALIX.Diver.DataFormats;
using ALTALIX.Diver.Exporters;
using System;
using System.Collections.Generic;

namespace ALTALIX.Diver.Interfaces
{
    /// <summary>
    /// Interface for a dat file exporter.
    /// </summary>
    public interface IDatFileExporter
    {
        /// <summary>
        /// Name of the format to export.
        /// </summary>
        string FormatName { get; }

        /// <summary>
        /// Export the provided dat file.
        /// </summary>
        /// <param name="file">dat file.</param>
        /// <param name="path">output directory where export need to be created.</param>
        bool Export(DatFile file, string path);

        /// <summary>
        /// Export the measurements of the DatFile given.
        /// </summary>
        /// <param name="file">dat file.</param>
        /// <param name="measurementNewerThan">optional parameter to specify start date (last date export is now, measuremetn newer than X) </param>
        /// <returns></returns>
        List<ExportResult> Export(DatFile file, DateTime? measurementNewerThan);
    }
}
