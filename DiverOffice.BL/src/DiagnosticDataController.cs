/*
 * Reads the lifetime diagnostic memory from a connected logger, turns it into daily min/max series
 * for battery voltage, temperature and relative humidity, and writes them as a CSV table.
 * GetDiagnosticLifetimeData fills a byte array and a calibration date. ParseDiagnosticDataToList
 * splits the array into 8192-byte blocks, one per series, and dates each sample from the
 * calibration date. WriteDiagnosticDataToCsv then lays the series out as columns with one row per
 * day.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using CsvHelper;

namespace DiverOffice.BL
{
    public class DiagnosticDataController
    {
        /// <summary>
        /// Created lazily by GetInstance with no locking; the class holds no other state.
        /// </summary>
        static DiagnosticDataController diagnosticDataController;
        /// <summary>
        /// Says where one series lives and how its raw bytes scale: SequenceNumber picks the
        /// 8192-byte block, and each byte becomes byte / Divisor + Offset.
        /// </summary>
        private class DiagnosticParameter
        {
            public string Name;
            public int SequenceNumber;
            public double Offset; // divide by Divisor and add offset to get that parameter
            public double Divisor;
            
            public DiagnosticParameter(string name, int sequenceNumber, double divisor, double offset)
            {
                Name = name;
                SequenceNumber = sequenceNumber;
                Divisor = divisor;
                Offset = offset;
            }
        }

        public class DataPoint
        {
            public DateTime Timestamp;
            public double Value;

            public DataPoint(DateTime timestamp, double value)
            {
                Timestamp = timestamp;
                Value = value;
            }
        }

        public static DiagnosticDataController GetInstance()
        {
            if (diagnosticDataController == null)
            {
                diagnosticDataController = new DiagnosticDataController();
            }
            return diagnosticDataController;
        }

        public bool GetDiagnosticLifetimeData(out byte[] diagnosticData, out DateTime calibrationDate)
        {
            // Values handed back when the logger type is not supported: an empty array and today's
            // date.
            diagnosticData = new byte[] { };
            int retry = 0;
            bool result = false;
            calibrationDate = DateTime.Now.Date;

            try
            {
                LoggerController loggerController = LoggerController.GetInstance();
                loggerController.GetTypeIDLoggerUnchangableInfoAndInitialLoggerConnection();

                // Only these logger types are read; any other connected logger gives false before
                // the diagnostic memory is touched.
                if (!(loggerController.Is19TDDiver() || loggerController.Is21TDDiver() || loggerController.Is19WithTypeID14() || loggerController.Is24CTDDiver()))
                {
                    return false;
                }

                calibrationDate = loggerController.ReadCalibrationDate();

                int memoryBlockSize = loggerController.GetMemoryBlockSize();

                // At most two read attempts; the attempt number is passed on to the read, and the
                // array from the last attempt is what the out parameter holds.
                while (!result && retry < 2)
                {
                    result = loggerController.ReadDiagnosticLifetimeData(memoryBlockSize, out diagnosticData, retry);
                    ++retry;
                }

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public Dictionary<string, List<DataPoint>> ParseDiagnosticDataToList(byte[] diagnosticData, DateTime calibrationDate)
        {
            Dictionary<string, List<DataPoint>> allTimeSeries = new Dictionary<string, List<DataPoint>>();

            // Worked example: a raw byte of 200 in block 0 gives 200 / 100 + 1.5 = 3.5 for
            // battery_voltage_max, and 100 in block 2 gives 100 / 2 - 30 = 20 for temperature_max.
            // Blocks 0 to 5 are read, so a full inventory needs 6 * 8192 = 49152 bytes.
            DiagnosticParameter[] diagnosticParameters = {
                new DiagnosticParameter("battery_voltage_min", 1, 100, 1.5),
                new DiagnosticParameter("battery_voltage_max", 0, 100, 1.5),
                new DiagnosticParameter("temperature_min", 3, 2, -30),
                new DiagnosticParameter("temperature_max", 2, 2, -30),
                new DiagnosticParameter("relative_humidity_min", 5, 2.5, 0),
                new DiagnosticParameter("relative_humidity_max", 4, 2.5, 0)
            };

            // The day count comes from block 0 alone: it is the position of the first 0xFF byte,
            // or 8192 when there is none, and every series uses that same count.
            int inventoryIndex = FindFf(diagnosticData.SubArray(0, 8 * 256 * 4));

            foreach (DiagnosticParameter diagnosticParameter in diagnosticParameters)
            {
                List<DataPoint> timeSeries = new List<DataPoint>(); 

                for (int i = 0; i < inventoryIndex; ++i)
                {
                    double value = diagnosticData[i + diagnosticParameter.SequenceNumber * 8192] / diagnosticParameter.Divisor + diagnosticParameter.Offset;
                    // Sample i is dated i days after the calibration date.
                    DataPoint dataPoint = new DataPoint(calibrationDate.AddDays(i), value);

                    timeSeries.Add(dataPoint);
                }

                allTimeSeries.Add(diagnosticParameter.Name, timeSeries);
            }

            return allTimeSeries;
        }

        private int FindFf(byte[] byteArray)
        {
            int i = 0;

            while (i < (32 * 256) && (byteArray[i] != 0xFF))
            {
                ++i;
            }

            return i;
        }

        /// <summary>
        /// Overwrites the file in Encoding.Default and returns true whenever no exception is
        /// thrown. The header and the rows both follow the dictionary's enumeration order of keys.
        /// </summary>
        public static bool WriteDiagnosticDataToCsv(Dictionary<string, List<DataPoint>> allTimeSeries, string csvFilename)
        {
            List<string> parameterNames = new List<string>();

            foreach (KeyValuePair<string, List<DataPoint>> entry in allTimeSeries)
            {
                parameterNames.Add(entry.Key.ToString());
            }

            string fileName = csvFilename;
            using (StreamWriter file = new StreamWriter(fileName, false, Encoding.Default))
            {
                var csv = new CsvWriter(file, CultureInfo.CurrentCulture, false);
                WriteHeaderCsvFileForDiagnosticData(parameterNames, csv);
                WriteDiagnosticDataRecord(parameterNames, allTimeSeries, csv);
            }
            return true;
        }

        static void WriteHeaderCsvFileForDiagnosticData(List<string> parameterNames, CsvWriter csv)
        {
            csv.WriteField("date");

            foreach (string param in parameterNames)
            {
                csv.WriteField(param);
            }
            csv.NextRecord();
        }

        static void WriteDiagnosticDataRecord(List<string> parameterNames, Dictionary<string, List<DataPoint>> allTimeSeries, CsvWriter csv)
        {
            // The row count and the dates come from the first series, so every other series needs
            // at least as many points. This holds for dictionaries from ParseDiagnosticDataToList,
            // where all series share one length. An empty dictionary makes ElementAt(0) throw.
            int minMeasurements = allTimeSeries.Values.ElementAt(0).Count;

            for (int i = 0; i < minMeasurements; i++)
            {
                // Dates use the current culture's short date pattern.
                csv.WriteField(allTimeSeries.Values.ElementAt(0)[i].Timestamp.ToShortDateString());
                foreach (string key in parameterNames)
                {
                    List<DataPoint> timeSeriesParam = allTimeSeries[key];
                    // Two decimals in the current culture, the same culture the CsvWriter was
                    // given for its delimiter.
                    csv.WriteField(timeSeriesParam[i].Value.ToString("F2"));
                }
                csv.NextRecord();
            }
        }
    }
}
