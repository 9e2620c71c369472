/*
 * Finds every exporter class in the assembly that defines IDatFileExporter and creates one
 * instance of each on construction. Export requests are then routed to them by format name,
 * ignoring case. The DAT format needs no exporter and returns the file's own stream.
 */
using ALTALIX.Diver.DataFormats;
using ALTALIX.Diver.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ALTALIX.Diver.Exporters
{
    public class DatFileExportManager
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private Dictionary<string, IDatFileExporter> loadedExporters;

        public DatFileExportManager()
        {
            this.Load();
        }

        private void Load()
        {
            var type = typeof(IDatFileExporter);
            // Abstract classes also pass this filter; creating them fails and is logged like any
            // other failure, without stopping the rest.
            var types = Assembly.GetAssembly(type).GetTypes().Where(x => type.IsAssignableFrom(x) && x.IsClass).ToList();

            if (loadedExporters == null)
            {
                loadedExporters = new Dictionary<string, IDatFileExporter>();
            }

            foreach (Type itemType in types)
            {
                try
                {
                    IDatFileExporter item = (IDatFileExporter)Activator.CreateInstance(itemType);

                    // Keys are upper-cased, as Export does with its argument, so lookups ignore
                    // case; for a duplicate name the first exporter registered stays.
                    string key = item.FormatName.ToUpper();

                    if (loadedExporters.ContainsKey(key))
                    {
                        log.Warn(string.Format("The format {0} is already registered and therefor ignored", key));
                    }
                    else
                    {
                        loadedExporters.Add(key, item);
                    }
                }
                catch (Exception exc)
                {
                    log.Error(string.Format("An error occured during the loading of export type {0}", itemType.Name), exc);
                }
            }
        }

        public List<ExportResult> Export(DatFile file, string format, DateTime? measurementNewerThan = null)
        {
            format = format.ToUpper();

            // The DAT result carries no file name proposal or last measurement point, and
            // measurementNewerThan isn't applied to it.
            if (format == "DAT")
            {
                return new List<ExportResult>() { new ExportResult() { Format = format, Stream = file.GetStream() } };
            }

            if (!loadedExporters.ContainsKey(format))
            {
                throw new NotSupportedException(string.Format("The format {0} is not supported", format));
            }

            return loadedExporters[format].Export(file, measurementNewerThan);
        }
    }
}
