/*
 * Exports a logger data file as fixed-layout text, one file for each of the first two channels
 * only. Each file names a location, a parameter code and a time notation before its data section.
 * The first channel's identification code decides between air data and water data, with channel 0
 * as pressure and channel 1 as temperature. Measurements can be limited to those strictly newer
 * than a given time, and every file gets the same filtered set. The path overload writes those files
 * under their proposed names into the directory path and reports success as a boolean instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using ALTALIX.Diver.DataFormats;
using ALTALIX.Diver.Interfaces;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Exporters
{
    public class DATToCIWExporter : IDatFileExporter
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private enum ParameterCode
        {
            AirTemperature, BaroPressure, WaterTemperature, WaterPressure
        }

        public string FormatName
        {
            get { return "CIW"; }
        }

        public bool Export(DatFile file, string path)
        {
            bool result = false;

            try
            {
                foreach (ExportResult exportResult in this.Export(file))
                {
                    exportResult.Stream.SaveAsFile(Path.Combine(path, exportResult.FileNameProposal));
                }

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
            // A cloned invariant culture with a point as decimal separator and no group separator
            // fixes how every number and date below is written.
            CultureInfo ci = CultureInfo.InvariantCulture;

            ci = (CultureInfo)ci.Clone();
            ci.NumberFormat.NumberDecimalSeparator = ".";
            ci.NumberFormat.NumberGroupSeparator = "";

            List<ExportResult> results = new List<ExportResult>();

            var measurement = measurementNewerThan.HasValue ? file.Measurements.Where(x => x.DateTime > measurementNewerThan.Value).ToList() : file.Measurements;

            // Reading Channels[0] requires at least one channel; a code starting with DXT-BARO
            // means baro pressure and air temperature, anything else water pressure and water
            // temperature.
            bool isBroDiver = file.Channels[0].IdentificationCode.StartsWith("DXT-BARO");


            // It iterate over the channels. Only 2 channels will be exported. But it will be included for the future 
            // when there are more units
            for (int channelIndex = 0; channelIndex < file.Channels.Length; channelIndex++)
            {
                ParameterCode parameter;

                switch (channelIndex)
                {
                    case 0:
                        parameter = isBroDiver ? ParameterCode.BaroPressure : ParameterCode.WaterPressure;
                        break;
                    case 1:
                        parameter = isBroDiver ? ParameterCode.AirTemperature : ParameterCode.WaterTemperature;
                        break;
                    // Channels past the second produce no file.
                    default:
                        continue;
                }

                string parameterString;

                switch (parameter)
                {
                    case ParameterCode.AirTemperature:
                        parameterString = "LT";
                        break;
                    case ParameterCode.BaroPressure:
                        parameterString = "P";
                        break;
                    case ParameterCode.WaterTemperature:
                        parameterString = "WT";
                        break;
                    case ParameterCode.WaterPressure:
                        parameterString = "GO";
                        break;
                    default:
                        throw new InvalidOperationException(string.Format("Not supported parameter `{0}`", parameter));
                }

                MemoryStream ms = new MemoryStream();
                StreamWriter sw = new StreamWriter(ms);

                // Header lines in order: location, parameter code, a fixed UTC+1 notation, the
                // column caption, the [data] marker and the count of lines that follow. Timestamps
                // are written as stored, without conversion.
                sw.WriteLine(string.Format("Locatie: {0}", file.LocationCode));
                sw.WriteLine(string.Format("CIWparameter: {0}", parameterString));
                sw.WriteLine(string.Format("Tijdnotatie: {0}", "UTC+1"));
                sw.WriteLine(string.Format("Datum Tijd Meetwaarde"));
                sw.WriteLine(string.Format("[data]"));
                sw.WriteLine(string.Format("{0}", measurement.Count));


                foreach (Measurement item in measurement)
                {
                    sw.Write(string.Format("{0}", item.DateTime.ToString("dd/MM/yyyy HH:mm:ss ", ci)));
                    // Each value is cut to at most 10 characters and then right-padded with '0' to
                    // exactly 10, behind a decimal point it gets when it has none, e.g. 12.5 becomes
                    // 12.5000000, 1000 becomes 1000.00000 and 1234.567891234 becomes 1234.56789; an
                    // empty string becomes 0.00000000.
                    string value = item.Values[channelIndex].ToString("", ci);
                    value = value.Length > 10 ? value.Remove(10) : value;

                    if (value.Length == 0)
                    {
                        value = "0";
                    }

                    if (value.Length < 10 && !value.Contains("."))
                    {
                        value += ".";
                    }

                    sw.Write(value.PadRight(10, '0'));
                    sw.WriteLine();
                }

                // The writer is flushed but not disposed, because disposing it would close the
                // memory stream returned in the result; rewinding lets the consumer read from the
                // start.
                sw.Flush();

                ms.Position = 0;

                // The proposed name joins location, parameter code, serial number and the current
                // local time to the millisecond; LastExportedMeasurementPoint is the newest
                // exported timestamp, or null when no measurement was exported.
                results.Add(new ExportResult()
                {
                    Format = this.FormatName,
                    Stream = ms,
                    FileNameProposal = string.Format("{0}_{1}_{2}_{3}.txt", file.LocationCode, parameterString, file.RealSerialNumber, DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture)),
                    LastExportedMeasurementPoint = measurement.Count > 0 ? (DateTime?)measurement.Max(x => x.DateTime) : null,
                });
            }

            return results;
        }
    }
}
