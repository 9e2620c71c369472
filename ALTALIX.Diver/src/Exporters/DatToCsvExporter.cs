/*
 * Exports a logger data file as comma-separated text with every field in double quotes. A header
 * names serial number, location code, timestamp and one column per channel with its code and unit.
 * One row per measurement follows. The path overload writes that output to a new file and reports
 * success as a boolean instead of throwing.
 */
using log4net;
using ALTALIX.Diver.DataFormats;
using ALTALIX.Diver.Interfaces;
using ALTALIX.Diver.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ALTALIX.Diver.Exporters
{
    public class DatToCsvExporter : IDatFileExporter
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const char SEPERATOR_CHAR = ',';

        public string FormatName
        {
            get { return "CSV"; }
        }

        public bool Export(DatFile file, string path)
        {
            bool result = false;

            try
            {
                // SaveAsFile runs without overwrite, so an existing file or directory at path
                // makes this fail; the error is logged and false returned.
                this.Export(file).First().Stream.SaveAsFile(path);
                result = true;
            }
            catch (Exception exc)
            {
                log.Error(string.Format("Error during exporting to {0} format", this.FormatName), exc);
            }

            return result;
        }

        public List<ExportResult> Export(DatFile file, DateTime? measurementNewerThan = null)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            StreamWriter sw = new StreamWriter(ms);

            sw.Write('\"' + "SERIAL NUMBER" + '\"');
            sw.Write(SEPERATOR_CHAR);
            sw.Write('\"' + "LOCATION CODE" + '\"');
            sw.Write(SEPERATOR_CHAR);
            sw.Write('\"' + "TIMESTAMP" + '\"');

            // Write the header
            for (int i = 0; i < file.Channels.Length; i++)
            {
                ChannelInfo channel = file.Channels[i];

                sw.Write(SEPERATOR_CHAR);
                sw.Write('\"' + string.Format("{0} in {1}", channel.IdentificationCode, channel.ReferenceUnit) + '\"');
            }

            sw.WriteLine();

            // Each row prints item.Values in order, so the columns line up with the header only
            // when every measurement has one value per channel.
            foreach (var item in file.Measurements)
            {
                sw.Write('\"' + string.Format("{0}", file.RealSerialNumber) + '\"');
                sw.Write(SEPERATOR_CHAR);
                sw.Write('\"' + string.Format("{0}", file.LocationCode) + '\"');
                sw.Write(SEPERATOR_CHAR);
                // Timestamps and values use the current culture, so the date layout and decimal
                // separator depend on the machine's settings.
                sw.Write('\"' + string.Format("{0}", item.DateTime) + '\"');

                foreach (var value in item.Values)
                {
                    sw.Write(SEPERATOR_CHAR);
                    sw.Write('\"' + string.Format("{0}", value) + '\"');
                }

                sw.WriteLine();
            }

            sw.Flush();
            ms.Position = 0;

            return new List<ExportResult>() { new ExportResult() { Format = this.FormatName, Stream = ms } };
        }
    }
}
