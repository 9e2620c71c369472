/*
 * Exports manual measurements for the given locations to one CSV file with monitoring point,
 * date-time and value columns. For each location it loads the measurement table from the
 * ManualMeasurementController singleton and converts it to application units in place. It then
 * writes one row for each DataRow that is not marked deleted.
 */
using CsvHelper;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

namespace DiverOffice.BL
{
    public class ExportManualMeasurement
    {
        public static bool WriteManualMeasurementsToCsvFile(Location[] locations, string csvFilename)
        {
            ManualMeasurementController instance = ManualMeasurementController.GetInstance();
            // The value header takes its unit label from the controller's LengthUnit.
            string str = " (" + instance.LengthUnit.GuiName + ")";
            using (StreamWriter streamWriter = new StreamWriter(csvFilename, false, Encoding.Unicode))
            {
                using (CsvWriter csvWriter = new CsvWriter(streamWriter, CultureInfo.CurrentCulture, false))
                {
                    csvWriter.WriteField(AppStrings.appMonitoringPoint);
                    csvWriter.WriteField(AppStrings.appDateTime);
                    csvWriter.WriteField(string.Concat(AppStrings.appValue, str));
                    csvWriter.NextRecord();
                    Location[] locationArray = locations;
                    for (int i = 0; i < (int)locationArray.Length; i++)
                    {
                        Location location = locationArray[i];
                        DataTable manualMeasurement = instance.GetManualMeasurement(location.ID);
                        // The conversion modifies the table in place before any row is read, so
                        // the written values are the converted ones.
                        instance.ConvertValuesToApplicationUnits(manualMeasurement);
                        foreach (DataRow row in manualMeasurement.Rows)
                        {
                            // Rows in the Deleted state are skipped; reading their current values
                            // would throw DeletedRowInaccessibleException.
                            if (row.RowState == DataRowState.Deleted)
                            {
                                continue;
                            }
                            csvWriter.WriteField(location.Name);
                            csvWriter.WriteField(row["date_time"]);
                            csvWriter.WriteField(row["measurement_value"]);
                            csvWriter.NextRecord();
                        }
                    }
                }
            }
            return true;
        }
    }
}
