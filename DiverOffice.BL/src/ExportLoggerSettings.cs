/*
 * Exports logger settings to a CSV file: a header row, then one row for each
 * LocationLoggerSettings entry in list order. Each row's monitoring-point name is looked up from
 * the matching Location. Output is UTF-16 with current-culture formatting, and any existing file
 * is replaced. Status text is localised through AppStrings, and entries whose LoggerSettingsID is
 * -1 keep only the name, serial number, record interval and last download time.
 */
using CsvHelper;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DiverOffice.BL
{
    public class ExportLoggerSettings
    {
        /// <summary>
        /// Row order follows locationsLoggerSettings, not locations; locations is used only to look
        /// up names.
        /// </summary>
        public static bool WriteDiverSettingsPerLocation(List<Location> locations, List<LocationLoggerSettings> locationsLoggerSettings, string csvFilename)
        {
            using (StreamWriter streamWriter = new StreamWriter(csvFilename, false, Encoding.Unicode))
            {
                using (CsvWriter csvWriter = new CsvWriter(streamWriter, CultureInfo.CurrentCulture, false))
                {
                    ExportLoggerSettings.WriteHeaderCsvFile(csvWriter);
                    foreach (LocationLoggerSettings locationLoggerSetting in locationsLoggerSettings)
                    {
                        ExportLoggerSettings.WriteLoggerSettingsForLocation(csvWriter, locations, locationLoggerSetting);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Eight header columns, in the same order as the fields written in
        /// WriteLoggerSettingsForLocation.
        /// </summary>
        private static void WriteHeaderCsvFile(CsvWriter csv)
        {
            csv.WriteField(AppStrings.appMonitoringPoint);
            csv.WriteField(AppStrings.appQuickProgramSettingsSerialNumber);
            csv.WriteField(AppStrings.appStatus);
            csv.WriteField(AppStrings.appQuickProgramSettingsStartTime);
            csv.WriteField(AppStrings.appQuickProgramSettingsRecordInterval);
            csv.WriteField(AppStrings.appSamplesTaken);
            csv.WriteField(AppStrings.appLastUpdate);
            csv.WriteField(AppStrings.appLastDataDownload);
            csv.NextRecord();
        }

        private static void WriteLoggerSettingsForLocation(CsvWriter csv, List<Location> locations, LocationLoggerSettings locationLoggerSettings)
        {
            // The samples column reads "taken / capacity", for example "120 / 4000"; for Unknown
            // status it is "?".
            string value = (locationLoggerSettings.Status == LoggerStatus.Unknown ? "?" : string.Format("{0} / {1}", locationLoggerSettings.SamplesTaken.ToString(), locationLoggerSettings.Capacity));
            // Dates use the current culture's "G" pattern, the short date plus the long time.
            string value2 = locationLoggerSettings.StartTime.ToString("G", CultureInfo.CurrentCulture);
            string value3 = locationLoggerSettings.DateTimeLastUpdate.ToString("G", CultureInfo.CurrentCulture);
            string value4 = locationLoggerSettings.DateTimeLastDataDownload.ToString("G", CultureInfo.CurrentCulture);
            string value5 = ExportLoggerSettings.SetStatusInLocalLanguage(locationLoggerSettings);
            // When LoggerSettingsID is -1, start time, last update, status and samples are
            // blanked; the record interval and the last download time are still written.
            if (locationLoggerSettings.LoggerSettingsID == -1)
            {
                value2 = string.Empty;
                value3 = string.Empty;
                value5 = string.Empty;
                value = string.Empty;
            }
            // Find returns null when no location has this ID, and reading .Name then throws, so
            // every LocationId in the settings needs a matching location.
            csv.WriteField(locations.Find((Location x) => x.ID == locationLoggerSettings.LocationId).Name);
            csv.WriteField(locationLoggerSettings.SerialNumber);
            csv.WriteField(value5);
            csv.WriteField(value2);
            csv.WriteField(locationLoggerSettings.SampleRate);
            csv.WriteField(value);
            csv.WriteField(value3);
            csv.WriteField(value4);
            csv.NextRecord();
        }

        /// <summary>
        /// Maps the status to its AppStrings label; Unknown and any unlisted value give appUnknown.
        /// </summary>
        private static string SetStatusInLocalLanguage(LocationLoggerSettings locationLoggerSettings)
        {
            string appUnknown;
            switch (locationLoggerSettings.Status)
            {
                case LoggerStatus.FutureStart:
                    {
                        appUnknown = AppStrings.appLblLoggerStatusFutureStart;
                        break;
                    }
                case LoggerStatus.Started:
                    {
                        appUnknown = AppStrings.appLblLoggerStatusStarted;
                        break;
                    }
                case LoggerStatus.Stopped:
                    {
                        appUnknown = AppStrings.appLblLoggerStatusStopped;
                        break;
                    }
                case LoggerStatus.Unknown:
                default:
                    {
                        appUnknown = AppStrings.appUnknown;
                        break;
                    }
            }
            return appUnknown;
        }
    }
}
