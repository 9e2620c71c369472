/*
 * Writes a CSV of monitoring-point settings for field use: a header row followed by one record for
 * each location, in array order. The file is written as UTF-16 (Encoding.Unicode) with
 * current-culture formatting, and any existing file is overwritten. Length values are converted
 * from each location's stored units into the application's current length unit before they are
 * written, matching the unit named in the headers.
 */
using CsvHelper;
using System.Globalization;
using System.IO;
using System.Text;

namespace DiverOffice.BL
{
    public class ExportLocationData
    {
        /// <summary>
        /// Returns true once writing completes; I/O and conversion failures surface as exceptions
        /// rather than as false. The unit suffix is built once: if the GuiName is "m", it is "
        /// (m)".
        /// </summary>
        public static bool WriteLocationDataToCsvFileForDiverField(Location[] locations, string csvFilename)
        {
            string str = " (" + ApplicationUnitController.GetInstance().CurrentApplicationUnits.LengthUnit.GuiName + ")";
            // Passing false for append replaces an existing file; CsvWriter's leaveOpen argument
            // is false, so disposing the CsvWriter also closes the stream writer.
            using (StreamWriter streamWriter = new StreamWriter(csvFilename, false, Encoding.Unicode))
            {
                using (CsvWriter csvWriter = new CsvWriter(streamWriter, CultureInfo.CurrentCulture, false))
                {
                    ExportLocationData.WriteHeaderCsvFileForDiverField(str, csvWriter);
                    Location[] locationArray = locations;
                    for (int i = 0; i < (int)locationArray.Length; i++)
                    {
                        ExportLocationData.WriteLocationRecordForDiverField(csvWriter, locationArray[i]);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// This writes nine columns, whose order must match the fields written in
        /// WriteLocationRecordForDiverField. Only the three length columns get the unit suffix; the
        /// time-difference column is labelled in minutes.
        /// </summary>
        private static void WriteHeaderCsvFileForDiverField(string lengthUnit, CsvWriter csv)
        {
            csv.WriteField(AppStrings.appMonitoringPoint);
            csv.WriteField(AppStrings.appDiverFieldSequenceNumber);
            csv.WriteField(AppStrings.appCableLength + lengthUnit);
            csv.WriteField(AppStrings.appTopOfCasing + lengthUnit);
            csv.WriteField(AppStrings.appDiverFieldAction);
            csv.WriteField(AppStrings.appDiverFieldRecordInterval);
            csv.WriteField(AppStrings.appDiverFieldInstructions);
            csv.WriteField(string.Concat(AppStrings.appMaxDifferenceBetweenManualMeasurementAndDiver, lengthUnit));
            csv.WriteField(string.Concat(AppStrings.appMaxDifferenceBetweenDiverAndProjectTime, " (", AppStrings.appSampleRateUnitMinute, ")"));
            csv.NextRecord();
        }

        private static void WriteLocationRecordForDiverField(CsvWriter csv, Location location)
        {
            // All three units start as the current length unit. The first is the target unit for
            // every length column. The second is the source unit for cable length and top of
            // casing, replaced by LengthUnitID when that is set. The third is the source unit for
            // the max-difference column, replaced by DiverFieldLengthUnitID when that is set.
            ApplicationUnit currentLengthUnit = ApplicationUnitController.GetInstance().CurrentApplicationUnits.LengthUnit;
            ApplicationUnit unitByUnitIdParameterType = ApplicationUnitController.GetInstance().CurrentApplicationUnits.LengthUnit;
            ApplicationUnit currentLengthUnit2 = ApplicationUnitController.GetInstance().CurrentApplicationUnits.LengthUnit;
            double? nullable;
            int? lengthUnitID = location.LengthUnitID;
            if (lengthUnitID.HasValue)
            {
                ApplicationUnitController instance = ApplicationUnitController.GetInstance();
                lengthUnitID = location.LengthUnitID;
                unitByUnitIdParameterType = instance.GetUnitByUnitIdParameterType(lengthUnitID.Value, ParameterType.Length);
            }
            lengthUnitID = location.DiverFieldLengthUnitID;
            if (lengthUnitID.HasValue)
            {
                ApplicationUnitController applicationUnitController = ApplicationUnitController.GetInstance();
                lengthUnitID = location.DiverFieldLengthUnitID;
                currentLengthUnit2 = applicationUnitController.GetUnitByUnitIdParameterType(lengthUnitID.Value, ParameterType.Length);
            }
            // The flag chooses the calculated cable length or the stored one; if the chosen value
            // is missing, nullable stays null before conversion.
            if (location.UseCalculatedCableLength)
            {
                double? value = location.CalculatedCableLength?.Value;
                nullable = (value.HasValue ? new double?(value.GetValueOrDefault()) : new double?());
            }
            else
            {
                double? value2 = location.CableLength?.Value;
                nullable = (value2.HasValue ? new double?(value2.GetValueOrDefault()) : new double?());
            }
            csv.WriteField(location.Name);
            csv.WriteField<int?>(location?.DiverFieldSequenceNumber);
            // Cable length and top of casing share the location's length unit as their source
            // unit.
            csv.WriteField<double?>(UnitConvertWrapper.ConvertLength(nullable, unitByUnitIdParameterType.ExportName, currentLengthUnit.ExportName));
            double? nullable1 = location.TopOfCasing?.Value;
            csv.WriteField<double?>(UnitConvertWrapper.ConvertLength(nullable1.HasValue ? new double?(nullable1.GetValueOrDefault()) : new double?(), unitByUnitIdParameterType.ExportName, currentLengthUnit.ExportName));
            csv.WriteField(location.DiverFieldActionDiver.ToString());
            csv.WriteField(location.DiverFieldSampleRate?.ToString());
            csv.WriteField(location.DiverFieldInstructions.ToString());
            double? value3 = location.DiverFieldMaxManualMeasurementAndDiverDifference?.Value;
            // This column converts from the DiverField unit, not from the location's length unit.
            csv.WriteField<double?>(UnitConvertWrapper.ConvertLength(value3.HasValue ? new double?(value3.GetValueOrDefault()) : new double?(), currentLengthUnit2.ExportName, currentLengthUnit.ExportName));
            // The time difference is written as stored, with no unit conversion.
            csv.WriteField<double?>(location?.DiverFieldMaxProjectTimeAndDiverTimeDifference);
            csv.NextRecord();
        }
    }
}
